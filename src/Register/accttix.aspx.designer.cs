namespace Onsite_Server.Register
{
    public partial class accttix
    {
        protected global::System.Web.UI.HtmlControls.HtmlForm TixSelForm;
        protected global::System.Web.UI.WebControls.DropDownList lstPackage;
        protected global::System.Web.UI.WebControls.DropDownList lstSeating;
        protected global::System.Web.UI.WebControls.DropDownList lstSession;
        protected global::System.Web.UI.WebControls.DropDownList lstSection;
        protected global::System.Web.UI.WebControls.DropDownList lstCount;
        protected global::System.Web.UI.WebControls.Panel pnlReqInfo;
        protected global::System.Web.UI.WebControls.Label lblReqInfo;
        protected global::System.Web.UI.WebControls.TextBox edReqInfo;
        protected global::System.Web.UI.WebControls.RegularExpressionValidator ExprTxt1;
        protected global::System.Web.UI.WebControls.Panel pnlHotelInfo;
        protected global::System.Web.UI.WebControls.Label lblHotel;
        protected global::System.Web.UI.WebControls.DropDownList lstStartDay;
        protected global::System.Web.UI.WebControls.Label lblPriceEa;
        protected global::System.Web.UI.WebControls.Label lblSubtotal;
        protected global::System.Web.UI.WebControls.Button btnAddTix;
        protected global::System.Web.UI.WebControls.HiddenField fPostBack;
        protected global::System.Web.UI.WebControls.HiddenField SectId;
        protected global::System.Web.UI.WebControls.HiddenField szMsg;
    }
}
