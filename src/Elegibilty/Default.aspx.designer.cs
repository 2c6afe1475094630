namespace Onsite_Server.Elegibilty
{
    public partial class Default
    {
        protected global::System.Web.UI.HtmlControls.HtmlForm form1;
        protected global::System.Web.UI.HtmlControls.HtmlGenericControl divImport;
        protected global::System.Web.UI.WebControls.TextBox eventID;
        protected global::System.Web.UI.WebControls.TextBox qperc;
        protected global::System.Web.UI.WebControls.TextBox txtNatL;
        protected global::System.Web.UI.WebControls.TextBox txtRIN;
        protected global::System.Web.UI.WebControls.DropDownList lstNatL;
        protected global::System.Web.UI.WebControls.DropDownList lstOptRIN;
        protected global::System.Web.UI.WebControls.Label Messages;
        protected global::System.Web.UI.WebControls.Label Treasures;
        protected global::System.Web.UI.WebControls.Label szError;
        protected global::System.Web.UI.WebControls.HiddenField txtFirst;
        protected global::System.Web.UI.WebControls.HiddenField fShift;
    }
}
