namespace Onsite_Server.Controler
{
    public partial class PadMenu
    {
        protected global::System.Web.UI.HtmlControls.HtmlForm form1;
        protected global::System.Web.UI.WebControls.Label evTitle;
        protected global::System.Web.UI.WebControls.Table TblMenu;
    }
}
