namespace Onsite_Server.Common
{
    public partial class Manual2
    {
        protected global::System.Web.UI.HtmlControls.HtmlForm form1;
        protected global::System.Web.UI.WebControls.TableHeaderCell lblHeat;
        protected global::System.Web.UI.WebControls.Label szMsg;
        protected global::System.Web.UI.WebControls.HiddenField cCouples;
        protected global::System.Web.UI.WebControls.HiddenField iDance;
        protected global::System.Web.UI.WebControls.HiddenField szHID;
        protected global::System.Web.UI.WebControls.HiddenField results;
        protected global::System.Web.UI.WebControls.PlaceHolder scriptFinal;
        protected global::System.Web.UI.WebControls.PlaceHolder scriptRound;
    }
}
