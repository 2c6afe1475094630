namespace Onsite_Server.Controler
{
    public partial class Padlist
    {
        protected global::System.Web.UI.HtmlControls.HtmlForm padForm;
        protected global::System.Web.UI.WebControls.Table tblPadList;
        protected global::System.Web.UI.WebControls.HiddenField curHeat;
        protected global::System.Web.UI.WebControls.HiddenField curDance;
        protected global::System.Web.UI.WebControls.HiddenField EventTgt;
        protected global::System.Web.UI.WebControls.HiddenField EventArg;
        protected global::System.Web.UI.WebControls.HiddenField szAlert;
    }
}
