namespace Onsite_Server.common {
	public partial class SimpleList {
		protected global::System.Web.UI.WebControls.Panel			slPanel;
		protected global::System.Web.UI.WebControls.Table			ListTable;
		protected global::System.Web.UI.WebControls.HiddenField	lstChk;
		protected global::System.Web.UI.WebControls.HiddenField	fSingleSel;
		protected global::System.Web.UI.WebControls.HiddenField	ScrollPos;
	}
}
