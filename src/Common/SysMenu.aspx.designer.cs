namespace Onsite_Server.Common
{
    public partial class SysMenu
    {
        protected global::System.Web.UI.HtmlControls.HtmlForm formOnsite;
        protected global::System.Web.UI.WebControls.DropDownList SelectPage;
    }
}
