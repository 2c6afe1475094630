namespace Onsite_Server.Register
{
    public partial class EntryCheck
    {
        protected global::System.Web.UI.HtmlControls.HtmlForm form1;
        protected global::System.Web.UI.HtmlControls.HtmlGenericControl divWarn;
        protected global::System.Web.UI.WebControls.Label lblErr;
        protected global::System.Web.UI.WebControls.HiddenField hid;
        protected global::System.Web.UI.WebControls.HiddenField lidl;
        protected global::System.Web.UI.WebControls.HiddenField lidf;
    }
}
