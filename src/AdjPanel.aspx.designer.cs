namespace Onsite_Server
{
    public partial class AdjPanel
    {
        protected global::System.Web.UI.HtmlControls.HtmlForm form1;
        protected global::System.Web.UI.WebControls.Label lblTime;
        protected global::System.Web.UI.WebControls.DropDownList lstCur;
        protected global::System.Web.UI.WebControls.Label lblXch;
        protected global::System.Web.UI.WebControls.DropDownList lstXch;
        protected global::System.Web.UI.WebControls.HiddenField mnAdj;
    }
}
