namespace Onsite_Server.Display
{
    public partial class Recalls
    {
        protected global::System.Web.UI.HtmlControls.HtmlHead Head1;

        protected global::System.Web.UI.HtmlControls.HtmlForm form1;

        protected global::System.Web.UI.WebControls.Table tblLayout;

        protected global::System.Web.UI.WebControls.TableCell cellTitle;

        protected global::System.Web.UI.HtmlControls.HtmlGenericControl titleText;

        protected global::System.Web.UI.WebControls.TableCell cellNames;

        protected global::System.Web.UI.WebControls.Table listTbl;

        protected global::System.Web.UI.WebControls.TableCell cellEvent;

        protected global::System.Web.UI.WebControls.HiddenField docWidth;

        protected global::System.Web.UI.WebControls.HiddenField docHeight;

        protected global::System.Web.UI.WebControls.HiddenField cCouples;
    }
}
