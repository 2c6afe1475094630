namespace Onsite_Server.Common
{
    public partial class ModCpl
    {
        protected global::System.Web.UI.HtmlControls.HtmlForm form1;
        protected global::System.Web.UI.WebControls.Label lblDesc;
        protected global::System.Web.UI.WebControls.PlaceHolder showDrop;
        protected global::System.Web.UI.WebControls.PlaceHolder showBye;
        protected global::System.Web.UI.WebControls.TextBox editCompNo;
        protected global::System.Web.UI.WebControls.TextBox editLady;
        protected global::System.Web.UI.WebControls.RegularExpressionValidator ExprRINL;
        protected global::System.Web.UI.WebControls.PlaceHolder showPlace;
        protected global::System.Web.UI.WebControls.TextBox editPlace;
        protected global::System.Web.UI.WebControls.RegularExpressionValidator RegularExpressionValidator1;
        protected global::System.Web.UI.WebControls.TextBox editNote;
        protected global::System.Web.UI.WebControls.DropDownList PenType;
        protected global::System.Web.UI.WebControls.DropDownList PenAmt;
        protected global::System.Web.UI.WebControls.DropDownList PenTgt;
        protected global::System.Web.UI.WebControls.HiddenField szComm;
        protected global::System.Web.UI.WebControls.HiddenField iRound;
    }
}
