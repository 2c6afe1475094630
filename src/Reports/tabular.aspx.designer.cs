namespace Onsite_Server.Reports
{
    public partial class tabular
    {
        protected global::System.Web.UI.HtmlControls.HtmlGenericControl form1;
    }
}
