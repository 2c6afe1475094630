namespace Onsite_Server.Display
{
    public partial class Couples
    {
        protected global::System.Web.UI.HtmlControls.HtmlHead Head1;

        protected global::System.Web.UI.HtmlControls.HtmlForm form1;

        protected global::System.Web.UI.WebControls.Table tblNames;

        protected global::System.Web.UI.WebControls.Table tblNums;

        protected global::System.Web.UI.WebControls.HiddenField docHeight;

        protected global::System.Web.UI.WebControls.HiddenField docWidth;

        protected global::System.Web.UI.WebControls.HiddenField cCouples;
    }
}
