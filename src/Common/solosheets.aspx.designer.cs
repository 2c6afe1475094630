namespace Onsite_Server.Common
{
    public partial class solosheets
    {
        protected global::System.Web.UI.HtmlControls.HtmlForm form1;
    }
}
