namespace Onsite_Server.Controler
{
    public partial class _default
    {
        protected global::System.Web.UI.HtmlControls.HtmlForm form1;
        protected global::System.Web.UI.WebControls.HiddenField EventTgt;
        protected global::System.Web.UI.WebControls.HiddenField EventArg;
        protected global::System.Web.UI.WebControls.HiddenField cPads;
        protected global::System.Web.UI.WebControls.HiddenField cJdg;
        protected global::System.Web.UI.WebControls.HiddenField altTop;
        protected global::System.Web.UI.WebControls.HiddenField altLeft;
        protected global::System.Web.UI.WebControls.HiddenField altHeight;
        protected global::System.Web.UI.WebControls.HiddenField szHeatPrev;
        protected global::System.Web.UI.WebControls.HiddenField szRecalcId;
        protected global::System.Web.UI.WebControls.HiddenField ScrPosRef;
        protected global::System.Web.UI.WebControls.HiddenField cLinesShow;
        protected global::System.Web.UI.WebControls.PlaceHolder idScripts;
        protected global::System.Web.UI.WebControls.PlaceHolder menOnsite;
        protected global::System.Web.UI.WebControls.PlaceHolder idDebug;
    }
}
