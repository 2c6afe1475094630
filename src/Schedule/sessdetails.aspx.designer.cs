namespace Onsite_Server.Schedule
{
    public partial class SessionDetails
    {
        protected global::System.Web.UI.HtmlControls.HtmlForm form1;
        protected global::System.Web.UI.WebControls.Table detTable;
        protected global::System.Web.UI.WebControls.TextBox txtNotes;
        protected global::System.Web.UI.WebControls.DropDownList SelHour;
        protected global::System.Web.UI.WebControls.DropDownList SelMin;
        protected global::System.Web.UI.WebControls.DropDownList SelAP;
        protected global::System.Web.UI.WebControls.HiddenField wCurSes;
    }
}
