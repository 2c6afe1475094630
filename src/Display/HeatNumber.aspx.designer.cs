namespace Onsite_Server.Display
{
    public partial class HeatNumber
    {
        protected global::System.Web.UI.HtmlControls.HtmlForm form1;
        protected global::System.Web.UI.WebControls.TableCell lblheatno;
        protected global::System.Web.UI.WebControls.TableCell logo;
        protected global::System.Web.UI.WebControls.HiddenField docHeight;
    }
}
