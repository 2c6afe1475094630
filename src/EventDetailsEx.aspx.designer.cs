namespace Onsite_Server
{
    public partial class EventDetailsEx
    {
        protected global::System.Web.UI.HtmlControls.HtmlForm detForm;
        protected global::System.Web.UI.WebControls.Label lblTitle;
        protected global::System.Web.UI.WebControls.Table tblInfo;
        protected global::System.Web.UI.WebControls.TableHeaderRow rowlbl;
        protected global::System.Web.UI.WebControls.TableHeaderCell lCplOnd;
        protected global::System.Web.UI.WebControls.TableHeaderCell lCplReg;
        protected global::System.Web.UI.WebControls.TableHeaderCell lCplTot;
        protected global::System.Web.UI.WebControls.TableHeaderCell lcEvt;
        protected global::System.Web.UI.WebControls.TableRow rowCouples;
        protected global::System.Web.UI.WebControls.TableCell cCplOnd;
        protected global::System.Web.UI.WebControls.TableCell cCplReg;
        protected global::System.Web.UI.WebControls.TableCell cCplTot;
        protected global::System.Web.UI.WebControls.TableCell lblcEvent;
        protected global::System.Web.UI.WebControls.TableCell cellScholarship;
        protected global::System.Web.UI.WebControls.TableRow rowDeleteEmpty;
        protected global::System.Web.UI.WebControls.TableRow rowRecall;
        protected global::System.Web.UI.WebControls.TextBox editRecall;
        protected global::System.Web.UI.WebControls.TextBox editHeats;
        protected global::System.Web.UI.WebControls.CheckBox chkRotate;
        protected global::System.Web.UI.WebControls.Button btnMkFinal;
        protected global::System.Web.UI.WebControls.HiddenField heatId;
        protected global::System.Web.UI.WebControls.HiddenField finishDance;
        protected global::System.Web.UI.WebControls.HiddenField RefreshList;
    }
}
