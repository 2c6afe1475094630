namespace Onsite_Server.Controler
{
    public partial class JudgeSelect
    {
        protected global::System.Web.UI.WebControls.Label padId;
        protected global::System.Web.UI.HtmlControls.HtmlForm divScroll;
        protected global::System.Web.UI.WebControls.Table ListJudges;
    }
}
