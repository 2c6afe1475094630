namespace Onsite_Server
{
    public partial class JudgeAssign
    {
        protected global::System.Web.UI.HtmlControls.HtmlHead Head1;
    }
}
