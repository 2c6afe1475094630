namespace Onsite_Server.Registrar {

	public partial class acctsel {
		protected global::System.Web.UI.HtmlControls.HtmlForm form1;
		protected global::System.Web.UI.WebControls.DropDownList lstAccount;
		protected global::System.Web.UI.WebControls.DropDownList lstOrderBy;
		protected global::System.Web.UI.WebControls.CheckBox chkBalDue;
		protected global::System.Web.UI.WebControls.TextBox editBalDue;
		protected global::System.Web.UI.WebControls.CheckBox chkModAfter;
		protected global::System.Web.UI.WebControls.TextBox txtYear;
		protected global::System.Web.UI.WebControls.TextBox txtMon;
		protected global::System.Web.UI.WebControls.TextBox txtDay;
		protected global::System.Web.UI.WebControls.CheckBox chkChgReview;
		protected global::System.Web.UI.WebControls.CheckBox chkOnline;
		protected global::System.Web.UI.WebControls.CheckBox chkPlacements;
		protected global::System.Web.UI.WebControls.CheckBox chkMedal;
		protected global::System.Web.UI.HtmlControls.HtmlGenericControl divComp;
		protected global::System.Web.UI.WebControls.CheckBoxList lstComp;
		protected global::System.Web.UI.WebControls.PlaceHolder SSheet;
		protected global::System.Web.UI.WebControls.CheckBoxList lstPart;
		protected global::System.Web.UI.WebControls.HiddenField ScrPosRef;
		protected global::System.Web.UI.WebControls.HiddenField CurSel;
		protected global::System.Web.UI.WebControls.HiddenField CurVal;
		protected global::System.Web.UI.WebControls.HiddenField fUpdReg;
		protected global::System.Web.UI.WebControls.HiddenField lidLSel;
		protected global::System.Web.UI.WebControls.HiddenField lidFSel;
		protected global::System.Web.UI.WebControls.HiddenField szSelName;
		protected global::System.Web.UI.WebControls.HiddenField lidFrom;
		protected global::System.Web.UI.WebControls.HiddenField lidTo;
		protected global::System.Web.UI.WebControls.HiddenField testfld;
	}
}
