namespace Onsite_Server.Registrar {

	public partial class _default {
		protected global::System.Web.UI.HtmlControls.HtmlForm form1;
		protected global::System.Web.UI.WebControls.Button btnReset;
		protected global::System.Web.UI.WebControls.CheckBox chkPrice;
		protected global::System.Web.UI.WebControls.DropDownList ListDBClean;
		protected global::System.Web.UI.WebControls.DropDownList lstFeds;
		protected global::System.Web.UI.WebControls.PlaceHolder Membership;
		protected global::System.Web.UI.WebControls.DropDownList lstInvalid;
		protected global::System.Web.UI.WebControls.PlaceHolder btnPrintI;
		protected global::System.Web.UI.HtmlControls.HtmlGenericControl instRIN;
		protected global::System.Web.UI.WebControls.DropDownList lstRINs;
		protected global::System.Web.UI.HtmlControls.HtmlGenericControl instMemb;
		protected global::System.Web.UI.WebControls.DropDownList lstMembs;
		protected global::System.Web.UI.WebControls.TextBox txtMemb;
		protected global::System.Web.UI.WebControls.Button btnUpdateMemb;
		protected global::System.Web.UI.WebControls.Label lblNoUpdate;
		protected global::System.Web.UI.WebControls.HiddenField szAlert;
		protected global::System.Web.UI.WebControls.HiddenField lstInval;
	}
}
