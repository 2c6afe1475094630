namespace Onsite_Server.Register
{
    public partial class Default
    {
        protected global::System.Web.UI.HtmlControls.HtmlHead Head1;
        protected global::System.Web.UI.HtmlControls.HtmlForm form1;
        protected global::System.Web.UI.HtmlControls.HtmlTableRow TitleBar;
        protected global::System.Web.UI.WebControls.Label szTitle;
        protected global::System.Web.UI.WebControls.Image imgHeader;
        protected global::System.Web.UI.HtmlControls.HtmlTableRow warningrow;
        protected global::System.Web.UI.HtmlControls.HtmlTableCell warningtext;
        protected global::System.Web.UI.WebControls.TextBox edUsername;
        protected global::System.Web.UI.WebControls.TextBox edPwd1;
        protected global::System.Web.UI.WebControls.Button btnLogin;
        protected global::System.Web.UI.WebControls.TextBox edFirst;
        protected global::System.Web.UI.WebControls.TextBox edLast;
        protected global::System.Web.UI.WebControls.TextBox NewEmail;
        protected global::System.Web.UI.WebControls.TextBox NewPwd1;
        protected global::System.Web.UI.WebControls.TextBox NewPwd2;
        protected global::System.Web.UI.WebControls.Button btnNew;
        protected global::System.Web.UI.WebControls.HyperLink OrgEmail;
        protected global::System.Web.UI.WebControls.Image Image1;
        protected global::System.Web.UI.WebControls.Literal NewSpot;
        protected global::System.Web.UI.WebControls.HiddenField edEventid;
    }
}
