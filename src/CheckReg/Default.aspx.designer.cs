namespace Onsite_Server.CheckReg {
	public partial class Default {
		protected global::System.Web.UI.HtmlControls.HtmlHead		Head1;
		protected global::System.Web.UI.HtmlControls.HtmlForm		form1;
		protected global::System.Web.UI.WebControls.TextBox		ChkNo;
		protected global::System.Web.UI.WebControls.TextBox		ChkDate;
		protected global::System.Web.UI.WebControls.TextBox		ChkTo;
		protected global::System.Web.UI.WebControls.TextBox		ChkFor;
		protected global::System.Web.UI.WebControls.TextBox		ChkAmt;
		protected global::System.Web.UI.WebControls.Button		Button1;
		protected global::System.Web.UI.WebControls.Button		Button2;
		protected global::System.Web.UI.WebControls.Button		Button3;
		protected global::System.Web.UI.WebControls.SqlDataSource	DSChecks;
		protected global::System.Web.UI.WebControls.GridView		DGChecks;
		protected global::System.Web.UI.WebControls.Button		Button4;
		protected global::System.Web.UI.WebControls.HiddenField	szMsg;
		protected global::System.Web.UI.WebControls.HiddenField	SeatScrollPos;
		protected global::System.Web.UI.WebControls.HiddenField	szWhoRet;
		protected global::System.Web.UI.WebControls.HiddenField	szForRet;
		protected global::System.Web.UI.WebControls.HiddenField	szAmtRet;
		protected global::System.Web.UI.WebControls.HiddenField	szDateRet;
	}
}
