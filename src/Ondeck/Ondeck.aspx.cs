/*
 * Backs the on-deck page, whose only server-side step is hiding the msgScripts placeholder on each
 * load so it is not rendered.
 */
using System;

namespace Onsite_Server.Ondeck
{
    public class _default : System.Web.UI.Page
    {
        protected System.Web.UI.HtmlControls.HtmlForm form1;
        protected System.Web.UI.WebControls.HiddenField fOnDeck;
        protected System.Web.UI.WebControls.PlaceHolder idScripts;
        protected System.Web.UI.WebControls.PlaceHolder msgScripts;

        protected void Page_Load(object sender, EventArgs e)
        {
            msgScripts.Visible = false;
        }
    }
}
