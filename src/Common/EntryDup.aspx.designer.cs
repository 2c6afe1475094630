namespace Onsite_Server.Common
{
    public partial class EntryDup
    {
        protected global::System.Web.UI.HtmlControls.HtmlForm form1;
        protected global::System.Web.UI.WebControls.HiddenField szHeats;
        protected global::System.Web.UI.WebControls.HiddenField szOpen;
    }
}
