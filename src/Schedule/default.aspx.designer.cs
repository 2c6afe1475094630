namespace Onsite_Server.Schedule
{
    public partial class _default
    {
        protected global::System.Web.UI.HtmlControls.HtmlForm form1;
        protected global::System.Web.UI.HtmlControls.HtmlGenericControl timeset;
        protected global::System.Web.UI.WebControls.TextBox txtSingle;
        protected global::System.Web.UI.WebControls.RegularExpressionValidator RegExS;
        protected global::System.Web.UI.WebControls.TextBox txtMulti;
        protected global::System.Web.UI.WebControls.RegularExpressionValidator RegExM;
        protected global::System.Web.UI.WebControls.TextBox txtSolo;
        protected global::System.Web.UI.WebControls.RegularExpressionValidator RegExO;
        protected global::System.Web.UI.WebControls.TextBox txtHeat;
        protected global::System.Web.UI.WebControls.RegularExpressionValidator RegExH;
        protected global::System.Web.UI.WebControls.TextBox txtGrp;
        protected global::System.Web.UI.WebControls.TextBox txtCFloor;
        protected global::System.Web.UI.HtmlControls.HtmlGenericControl Scheduling;
        protected global::System.Web.UI.WebControls.Button btnBestGroup;
        protected global::System.Web.UI.WebControls.Button btnCompGroup;
        protected global::System.Web.UI.WebControls.Button btnRev;
        protected global::System.Web.UI.WebControls.Button btnLock;
        protected global::System.Web.UI.HtmlControls.HtmlGenericControl LockBtnDiv;
        protected global::System.Web.UI.HtmlControls.HtmlGenericControl SSheetDiv;
        protected global::System.Web.UI.WebControls.HiddenField heatIdCur;
        protected global::System.Web.UI.WebControls.HiddenField iCurSes;
        protected global::System.Web.UI.WebControls.HiddenField iRowSel;
        protected global::System.Web.UI.WebControls.HiddenField ScrollPos;
        protected global::System.Web.UI.WebControls.HiddenField szSelHeat;
        protected global::System.Web.UI.WebControls.HiddenField szAlert;
        protected global::System.Web.UI.WebControls.HiddenField ScrPosRef;
        protected global::System.Web.UI.WebControls.HiddenField cLinesShow;
        protected global::System.Web.UI.WebControls.HiddenField szLogout;
    }
}
