namespace Onsite_Server
{
   public partial class EventList
   {
      protected global::System.Web.UI.HtmlControls.HtmlHead Head1;
      protected global::System.Web.UI.WebControls.PlaceHolder scrollonactive;
      protected global::System.Web.UI.WebControls.PlaceHolder officialScripts;
      protected global::System.Web.UI.WebControls.PlaceHolder NoSelScripts;
      protected global::System.Web.UI.WebControls.PlaceHolder selScripts;
      protected global::System.Web.UI.HtmlControls.HtmlForm EvtList;
      protected global::System.Web.UI.WebControls.Table lblonly;
      protected global::System.Web.UI.WebControls.TableRow headerwidth;
      protected global::System.Web.UI.WebControls.TableHeaderRow HeaderRow;
      protected global::System.Web.UI.WebControls.TableHeaderCell thShowHide;
      protected global::System.Web.UI.WebControls.CheckBox chkShowHidden;
      protected global::System.Web.UI.WebControls.TableHeaderCell btnActive;
      protected global::System.Web.UI.WebControls.CheckBox chkShowEntry;
      protected global::System.Web.UI.WebControls.DropDownList lstSessions;
      protected global::System.Web.UI.WebControls.DropDownList cHeatShow;
      protected global::System.Web.UI.WebControls.TextBox StartNo;
      protected global::System.Web.UI.HtmlControls.HtmlInputButton btnClc;
      protected global::System.Web.UI.WebControls.TableHeaderRow CutPasteGroup;
      protected global::System.Web.UI.WebControls.TableHeaderCell btnPost;
      protected global::System.Web.UI.WebControls.TableHeaderCell cellMod;
      protected global::System.Web.UI.WebControls.PlaceHolder ShowDetBtn;
      protected global::System.Web.UI.WebControls.PlaceHolder menOnsite;
      protected global::System.Web.UI.HtmlControls.HtmlGenericControl ClrMrks;
      protected global::System.Web.UI.WebControls.PlaceHolder ShowQABtn;
      protected global::System.Web.UI.WebControls.DropDownList selFloor;
      protected global::System.Web.UI.WebControls.Table tblList;
      protected global::System.Web.UI.WebControls.HiddenField szSelHeat;
      protected global::System.Web.UI.WebControls.HiddenField szSelGrp;
      protected global::System.Web.UI.WebControls.HiddenField EventArg;
      protected global::System.Web.UI.WebControls.HiddenField EventTgt;
      protected global::System.Web.UI.WebControls.HiddenField szWarning;
      protected global::System.Web.UI.WebControls.HiddenField Officials;
      protected global::System.Web.UI.WebControls.HiddenField RowSel;
      protected global::System.Web.UI.WebControls.HiddenField fShowEntDet;
      protected global::System.Web.UI.WebControls.HiddenField szSelCurEvt;
      protected global::System.Web.UI.WebControls.HiddenField fSelCurEvt;
      protected global::System.Web.UI.WebControls.HiddenField ScrPosRef;
      protected global::System.Web.UI.WebControls.HiddenField fSelUsed;
      protected global::System.Web.UI.WebControls.HiddenField ccFinal;
      protected global::System.Web.UI.WebControls.HiddenField ccHeat;
      protected global::System.Web.UI.WebControls.HiddenField cSplitFl;
      protected global::System.Web.UI.WebControls.HiddenField csSingle;
      protected global::System.Web.UI.WebControls.HiddenField csMulti;
      protected global::System.Web.UI.WebControls.HiddenField csSolo;
      protected global::System.Web.UI.WebControls.HiddenField ListExp;
   }
}
