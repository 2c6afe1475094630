/*
 * Display page code-behind whose empty load handler adds no server-side behaviour.
 */
using System;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using System.Web;

namespace Onsite_Server.Display
{
	public class Single : System.Web.UI.Page
	{
		protected void Page_Load(object sender, EventArgs e)
		{

		}
	}
}
