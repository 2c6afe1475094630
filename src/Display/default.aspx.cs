/*
 * Keeps the display choice in the query string: a first request without sel redirects to sel=0,
 * one with sel selects that list index, and every postback redirects to the URL for the index now
 * chosen.
 */
using System;
using System.Data.Odbc;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using System.Web;

namespace Onsite_Server.Display
{
	public class _default : System.Web.UI.Page
	{
		protected HtmlHead Head1;
		protected HtmlForm form1;
		protected DropDownList selDisplay;
		protected HiddenField szAlert;
		protected PlaceHolder idScripts;
		protected PlaceHolder msgScript;
		protected PlaceHolder noMsgScript;

		protected void Page_Load(object sender, EventArgs e)
		{
			noMsgScript.Visible = true;
			msgScript.Visible = false;

			if (!IsPostBack)
			{
				// A non-numeric sel makes int.Parse throw.
				if (Request.QueryString["sel"] != null)
					selDisplay.SelectedIndex = int.Parse(Request.QueryString["sel"].ToString());
				else
					Response.Redirect("default.aspx?sel=0");
			}
			else
				Response.Redirect("default.aspx?sel=" + selDisplay.SelectedIndex);
		}
	}
}
