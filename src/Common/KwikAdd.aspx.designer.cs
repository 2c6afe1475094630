namespace Onsite_Server.Common
{
    public partial class KwikAdd
    {
        protected global::System.Web.UI.HtmlControls.HtmlForm form1;
        protected global::System.Web.UI.WebControls.Label lblTitle;
        protected global::System.Web.UI.WebControls.Label lblx;
        protected global::System.Web.UI.WebControls.TextBox editCompNo;
        protected global::System.Web.UI.WebControls.Button btnOK;
        protected global::System.Web.UI.WebControls.Label lblA;
        protected global::System.Web.UI.WebControls.Label lblLead;
        protected global::System.Web.UI.WebControls.Label lblB;
        protected global::System.Web.UI.WebControls.DropDownList lstFollow;
        protected global::System.Web.UI.WebControls.Button btnAdd;
        protected global::System.Web.UI.WebControls.Button btnFAdd;
        protected global::System.Web.UI.WebControls.HiddenField szWarning;
        protected global::System.Web.UI.WebControls.HiddenField szHeatId;
    }
}
