/*
 * Emcee page that, on each load, checks credentials through Global.VerifyCreds with 256 and hides
 * the msgScripts placeholder; the other controls are left as declared.
 */
using System;
using System.Data.Odbc;
using System.Web;
using System.Web.SessionState;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;


namespace Onsite_Server.Emcee
{
	public class _default : System.Web.UI.Page
	{
        protected HtmlForm emceeForm;
        protected HiddenField fOnDeck;
        protected HiddenField HiliteCur;
        protected PlaceHolder idScripts;
        protected PlaceHolder msgScripts;

        protected void Page_Load(object sender, System.EventArgs e)
        {
            Global.VerifyCreds(256);
            msgScripts.Visible = false;
        }
    }
}
