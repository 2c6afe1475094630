namespace Onsite_Server
{
    public partial class Default
    {
        protected global::System.Web.UI.HtmlControls.HtmlForm form1;
        protected global::System.Web.UI.HtmlControls.HtmlTableCell LogoRow;
        protected global::System.Web.UI.WebControls.Image Image1;
        protected global::System.Web.UI.HtmlControls.HtmlTableCell versiontext;
        protected global::System.Web.UI.HtmlControls.HtmlTableRow warningrow;
        protected global::System.Web.UI.HtmlControls.HtmlTableCell warningtext;
        protected global::System.Web.UI.WebControls.PlaceHolder ReqEventId;
        protected global::System.Web.UI.WebControls.TextBox edEventid;
        protected global::System.Web.UI.WebControls.TextBox edUsername;
        protected global::System.Web.UI.WebControls.TextBox edPwd1;
        protected global::System.Web.UI.WebControls.DropDownList gotopage;
        protected global::System.Web.UI.WebControls.Button Button1;
        protected global::System.Web.UI.WebControls.PlaceHolder phNotice;
    }
}
