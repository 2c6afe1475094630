namespace Onsite_Server.Chair {
	public partial class _default {
		protected global::System.Web.UI.HtmlControls.HtmlHead		Head1;
		protected global::System.Web.UI.HtmlControls.HtmlForm		form1;
		protected global::System.Web.UI.WebControls.HiddenField	fOnDeck;
		protected global::System.Web.UI.WebControls.HiddenField	cPads;
		protected global::System.Web.UI.WebControls.HiddenField	cJdg;
		protected global::System.Web.UI.WebControls.HiddenField	altHeight;
		protected global::System.Web.UI.WebControls.HiddenField	ScrPosRef;
		protected global::System.Web.UI.WebControls.HiddenField	cLinesShow;
		protected global::System.Web.UI.WebControls.PlaceHolder	menOnsite;
		protected global::System.Web.UI.WebControls.PlaceHolder	scriptOnsite;
	}
}
