/*
 * Replaces the whole form content with a fixed notice on every load and hides the scripts
 * placeholder, so no pad controls appear.
 */
using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Data.Odbc;

namespace Onsite_Server.Controler
{
    public partial class _default : System.Web.UI.Page
    {
        protected void Page_Load(object sender, EventArgs e)
        {
            form1.InnerHtml = "Pad control page is Not Available Online or for Standalone version";
            idScripts.Visible = false;
        }
    }
}
