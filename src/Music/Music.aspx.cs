/*
 * Two page classes, Default and Mobile, back the music pages. Each hides its msgScripts
 * placeholder on every load and has no other server-side logic.
 */
using System;
using System.Web;

namespace Onsite_Server.Music
{
    public class Default : System.Web.UI.Page
    {
        protected System.Web.UI.HtmlControls.HtmlHead Head1;
        protected System.Web.UI.HtmlControls.HtmlForm emceeForm;
        protected System.Web.UI.WebControls.HiddenField fOnDeck;
        protected System.Web.UI.WebControls.PlaceHolder idScripts;
        protected System.Web.UI.WebControls.PlaceHolder msgScripts;

        protected void Page_Load(object sender, EventArgs e)
        {
            // Set on every request, postbacks included, so the placeholder's content is never
            // rendered.
            msgScripts.Visible = false;
        }
    }
    public class Mobile : System.Web.UI.Page
    {
        protected System.Web.UI.HtmlControls.HtmlHead Head1;
        protected System.Web.UI.HtmlControls.HtmlForm musicForm;
        protected System.Web.UI.WebControls.HiddenField fOnDeck;
        protected System.Web.UI.WebControls.PlaceHolder idScripts;
        protected System.Web.UI.WebControls.PlaceHolder msgScripts;

        protected void Page_Load(object sender, EventArgs e)
        {
            msgScripts.Visible = false;
        }
    }
}
