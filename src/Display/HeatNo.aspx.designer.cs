namespace Onsite_Server.Display
{
    public partial class HeatNo
    {
        protected global::System.Web.UI.HtmlControls.HtmlForm form1;

        protected global::System.Web.UI.WebControls.Label lblheatno;

        protected global::System.Web.UI.WebControls.Label lblTime;
    }
}
