namespace Onsite_Server.Reports
{
    public partial class finsum
    {
        protected global::System.Web.UI.HtmlControls.HtmlForm form2;
        protected global::System.Web.UI.HtmlControls.HtmlGenericControl form1;
        protected global::System.Web.UI.WebControls.HiddenField szAlert;
        protected global::System.Web.UI.HtmlControls.HtmlGenericControl msg;
    }
}
