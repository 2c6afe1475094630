namespace Onsite_Server.Common
{
    public partial class OfficialsSched
    {
        protected global::System.Web.UI.HtmlControls.HtmlForm form1;
    }
}
