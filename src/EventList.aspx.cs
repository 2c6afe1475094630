/*
 * Renders and edits one session's heat schedule as an ASP.NET page backed by an ODBC database.
 * Each request opens a connection. Page_Load then either runs the action named in the hidden
 * EventArg field against the posted heat and group selection and re-renders, or, on the first
 * request, fills the session list and draws it. ShowSession copies the session's visible dbheat
 * rows into a temporary adminheat table and builds tblList rows from it, with row and cell IDs
 * that the client script uses for selection. Grouping, moving, splitting and floor assignment
 * rewrite wcurord ordering values, uidgroup and flag bits in dbheat and the uidgp of dbentry rows,
 * often through a temporary bldtbl table and a @t1 counter variable. Hidden fields carry state
 * both ways: szSelHeat, szSelGrp, EventTgt and RowSel come in, and RowSel, szWarning and the
 * display settings go back out.
 */
using System;
using System.Data.Odbc;
using System.Data;
using System.Drawing;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Text.RegularExpressions;
using System.Collections;
using System.Linq;

namespace Onsite_Server
{
   public partial class EventList : System.Web.UI.Page
   {
      /// <summary>
      /// Pixel width used for every judge column, for the spacer cells in headerwidth above them
      /// and for the expand/collapse header cell.
      /// </summary>
      private const int jColWidth = 22;
      /// <summary>
      /// Floor badge colors, indexed by the floor number held in bits 20-23 of a heat's flags. The
      /// letter shown is 'A' plus that number minus one, so floor 1 shows A on DarkViolet and floor
      /// 2 shows B on DarkSeaGreen.
      /// </summary>
      Color[] rgFloorColor = new Color[] {Color.Black, Color.DarkViolet, Color.DarkSeaGreen, Color.DarkRed, Color.DarkBlue, Color.DarkKhaki, Color.DarkGray, Color.DeepPink};


      /// <summary>
      /// In-memory copy of one selected heat, used by the grouping and floor-splitting passes.
      /// FillList fills it, and QuickGroup updates uidgroup and cCouples as heats are pooled, so
      /// the cCouples of a pool's first heat grows into the pooled total.
      /// </summary>
      class objHeat
      {
         /// <summary>
         /// Full heat id. Its low byte serves as the style key that QuickGroup compares between
         /// heats.
         /// </summary>
         public UInt64 uidheat;
         public UInt32 uidgroup;
         /// <summary>
         /// Couple count of the heat, taken from wccouples. It is summed against the floor limits
         /// when pooling and splitting.
         /// </summary>
         public UInt32 cCouples;
         public UInt32 wcurord;
         public String szDances = "";
      }

      /// <summary>
      /// Copies of the hidden fields fShowEntDet, szSelCurEvt and fSelCurEvt. SetGlobals refreshes
      /// them, so methods that read them call SetGlobals first.
      /// </summary>
      private Boolean m_fShowEntDet;
      private String m_szSelCurEvt = "";
      private Boolean m_fSelCurEvt;
      /// <summary>
      /// One connection per page instance. GetOpenCon opens it and Page_Unload closes it; most
      /// other methods use the field directly and rely on Page_Load having opened it.
      /// </summary>
      private OdbcConnection odbcCon = null;
      /// <summary>
      /// Heats loaded by FillList, with m_cHeats counting the filled slots. The array can be longer
      /// than m_cHeats because it is sized from the selection string, not from the query result.
      /// </summary>
      private objHeat[] listHeat;

      private int m_cHeats;
      private UInt32[] rgsty = new UInt32[12];
      /// <summary>
      /// Number of style changes found across the sorted selection during QuickGroup. It is reset
      /// at the start of each call.
      /// </summary>
      private int csty = 0;

      /// <summary>
      /// A hidden flag counts as true for any value other than "0", including an empty value.
      /// </summary>
      protected void SetGlobals()
      {
         m_fShowEntDet = (fShowEntDet.Value != "0");
         m_szSelCurEvt = szSelCurEvt.Value;
         m_fSelCurEvt = (fSelCurEvt.Value != "0");
      }

      /// <summary>
      /// Keeps only hex digits, x, X, commas and plus signs, so "0x1A, 0x2B;" becomes "0x1A,0x2B",
      /// and null becomes an empty string. The action methods build their SQL id lists from values
      /// in this form.
      /// </summary>
      private static String SafeIdList(String szIds)
      {
         return Regex.Replace(szIds ?? "", "[^0-9A-Fa-fxX,+]", "");
      }

      /// <summary>
      /// Returns the page connection. A new one is created from Global.conEvent and opened when
      /// none exists or the current one is not open. If opening fails, the browser is redirected to
      /// ../default.aspx and the response ends instead of the method returning.
      /// </summary>
      private OdbcConnection GetOpenCon()
      {
         if ((odbcCon == null) || (odbcCon.State != ConnectionState.Open))
         {
            // A connection that exists but is not open is closed before it is replaced.
            if (odbcCon != null)
               odbcCon.Close();
            odbcCon = Global.conEvent();
            try
            {
               odbcCon.Open();
            }
            catch (Exception e)
            {
               Response.Redirect("../default.aspx");
            }
         }

         return odbcCon;
      }

      /// <summary>
      /// Closes the page connection at the end of the request. The temporary tables created on it
      /// are session-scoped in the database, so they are not shared with other requests.
      /// </summary>
      protected void Page_Unload(Object sender, EventArgs e)
      {
         if (odbcCon != null)
            odbcCon.Close();
      }
      /// <summary>
      /// Configures the page from query string switches, then takes one of three paths. It runs a
      /// posted action followed by ShowSession, or it wires the client handlers and calls LoadPage
      /// on the first request, or it re-renders when a postback finds the table empty.
      /// </summary>
      protected void Page_Load(Object sender, EventArgs e)
      {
         // Cleared on every request. Only FindCurrent sets it again, so a current-event selection
         // lasts only for the request that made it.
         szSelCurEvt.Value = "";

         GetOpenCon();

         tblList.Attributes.Add("cellpadding", "0px");
         tblList.Attributes.Add("cellspacing", "0px");
         lblonly.Attributes.Add("cellpadding", "0px");
         lblonly.Attributes.Add("cellspacing", "0px");
         // The table handlers suppress the browser's default press behavior and reset the client
         // variable iMouseDown on release, both on the table and on the form.
         tblList.Attributes.Add("onmousedown", "return(false)");
         tblList.Attributes.Add("onmouseup", "iMouseDown=-1;return(false)");
         EvtList.Attributes.Add("onmouseup", "iMouseDown=-1;return(false)");

         btnPost.ToolTip = "Inform others on the local network of schedule updates.";
         btnActive.ToolTip = "Jump to the current event.";
         thShowHide.ToolTip = chkShowHidden.ToolTip = "Show/Hide finished events.";

         // The current-event flag is reset before any action can run; FindCurrent is the only
         // method here that sets it to 1.
         fSelCurEvt.Value = "0";
         chkShowHidden.Visible = false;
         // Query string switches choose the page mode. fSchedule enables the selection scripts and
         // cut/paste controls, fShowEntDet turns on entry detail, fShowFinished exposes the
         // show-hidden checkbox and start number box, and fShowOfficials adds the judge columns.
         if (Request.QueryString["fSchedule"] == "1")
         {
            selScripts.Visible = true;
            CutPasteGroup.Visible = true;
            scrollonactive.Visible = false;
         }

         if (Request.QueryString["fShowEntDet"] == "1")
         {
            fShowEntDet.Value = "1";
            m_fShowEntDet = true;
         }

         if (Request.QueryString["fShowFinished"] == "1")
         {

            chkShowHidden.Visible = true;
         }
         else
         {
            chkShowHidden.Visible = false;
            thShowHide.BackColor = Color.Goldenrod;
         }
         StartNo.Visible = chkShowHidden.Visible;

         if (Request.QueryString["fShowOfficials"] == "1")
         {
            officialScripts.Visible = true;
            ShowDetBtn.Visible = true;
            cellMod.BackColor = Color.Yellow;
            // The up arrow is set only on the first request, so a postback keeps whatever state
            // ExpComp has toggled.
            if (!IsPostBack)
               ListExp.Value = "↑";
         }
         else
         {
            btnClc.Attributes.Add("onclick", "ToTop()");
            btnClc.Attributes.Add("value", "Top");
            btnClc.Attributes.Add("title", "Jump to top of schedule list");
            ShowQABtn.Visible = true;
         }

         // iRowSel from the query string seeds RowSel, which ShowSession reads as the hex id of
         // the heat to select.
         if (Request.QueryString["iRowSel"] != null)
            RowSel.Value = Request.QueryString["iRowSel"];

         // Every action name handled below is at least four characters long, so a shorter EventArg
         // means no action. A longer name that matches none of them, such as HideFinish or
         // ShowHideEntry posted by the checkbox handlers, goes straight to re-rendering.
         if (EventArg.Value.Length > 3)
         {
            // All selection fields pass through SafeIdList before any action reads them.
            szSelHeat.Value = SafeIdList(szSelHeat.Value);
            szSelGrp.Value = SafeIdList(szSelGrp.Value);
            EventTgt.Value = SafeIdList(EventTgt.Value);
            RowSel.Value = SafeIdList(RowSel.Value);

            if (EventArg.Value.CompareTo("Move") == 0)
               MoveHeats();
            else if (EventArg.Value.CompareTo("Group") == 0)
               GroupHeats();
            else if (EventArg.Value.CompareTo("GroupQ") == 0)
               QuickGroup();
            else if (EventArg.Value.CompareTo("UnGroup") == 0)
               UnGroupHeats();
            else if (EventArg.Value.CompareTo("PanelInsert") == 0)
               InsertPanel(RowSel.Value);
            else if (EventArg.Value.CompareTo("ExpComp") == 0)
               ExpComp();
            else if (EventArg.Value.CompareTo("FloorAssign") == 0)
               AssignFloor();
            else if (EventArg.Value.CompareTo("Peoples") == 0)
               Peoples();
            else if (EventArg.Value.CompareTo("OpenMark") == 0)
               OpenMark();
            else if (EventArg.Value.CompareTo("Finish") == 0)
               FinishHeats();
            else if (EventArg.Value.CompareTo("CombineRes") == 0)
               CombineResults();
            else if (EventArg.Value.CompareTo("ShowActive") == 0)
               FindCurrent();
            else if (EventArg.Value.CompareTo("Active") == 0)
               ToggleActive();
            else if (EventArg.Value.CompareTo("ClearMarks") == 0)
               ClearMarks();
            else if (EventArg.Value.CompareTo("Recalc") == 0)
               Global.SchedRecalc(uint.Parse(lstSessions.SelectedValue));
            else if (EventArg.Value.CompareTo("SplitEvent") == 0)
               SplitEvent(RowSel.Value);
            // The session is re-rendered after every action, so the table shows the new order,
            // groups and flags.
            ShowSession(lstSessions.SelectedValue);
         }
         else if (!IsPostBack)
         {
            // First request only: the client calls selSave before each post, and the session and
            // row-count drop-downs submit the form as soon as they change.
            btnActive.Attributes.Add("onclick", "selSave();PostCallBack('ShowActive', '0')");
            btnPost.Text = "";

            chkShowHidden.Attributes.Add("onclick", "selSave();PostCallBack('HideFinish', '0');");
            chkShowEntry.Attributes.Add("onclick", "selSave();PostCallBack('ShowHideEntry', '0');");
            cHeatShow.Attributes.Add("onchange", "selSave();document.forms[0].submit()");
            lstSessions.Attributes.Add("onchange", "selSave();document.forms[0].submit()");
            // The Clear Marks control appears only when bit 512 of the hex number after the first
            // five characters of the Priv cookie is set. For example, a tail of 0200 has that bit
            // set.
            if (CutPasteGroup.Visible)
               ClrMrks.Visible = ((Int32.Parse(HttpContext.Current.Request.Cookies["Priv"].Value.Substring(5), System.Globalization.NumberStyles.HexNumber) & 512) != 0);

            LoadPage(sender, e);
         }
         else if (tblList.Rows.Count == 0)
            ShowSession(lstSessions.SelectedValue);
         // NoSelScripts always shows the opposite of selScripts. On later postbacks without an
         // action, the table is rebuilt only when it has no rows.
         NoSelScripts.Visible = !selScripts.Visible;
         // Clearing EventArg keeps the same action from running again on the next postback.
         EventArg.Value = "";
      }

      /// <summary>
      /// Fills the session drop-down from dbheat rows with uidheat below 0xFF, using "id) notes" as
      /// the text and the id as the value. It then chooses a starting session and renders it.
      /// </summary>
      protected void LoadPage(System.Object sender, EventArgs e)
      {
         SetGlobals();
         OdbcCommand odbcCmd = new OdbcCommand("SELECT cast(uidheat as signed), concat(uidheat,') ',szNotes) FROM dbheat WHERE uidheat<0xFF", odbcCon);
         OdbcDataReader rdr = odbcCmd.ExecuteReader();

         while (rdr.Read())
            lstSessions.Items.Add(new ListItem(rdr.GetString(1), rdr.GetInt64(0) + ""));
         rdr.Close();

         // Finds the lowest wcurses among rows above 0x1FFFF that have frun of at least 1 and bit
         // 0x2 clear. The list index is that number minus one, so session 3 selects the third
         // entry. When no row qualifies, the scalar holds no number, parsing fails and the first
         // entry stays selected.
         odbcCmd.CommandText = "SELECT min(wcurses) FROM dbheat WHERE uidheat>0x1FFFF AND frun>=1 AND frun&0x2=0";
         int n_jump = 0;
         try
         {
            n_jump = int.Parse(odbcCmd.ExecuteScalar().ToString()) - 1;
         }
         catch { }

         lstSessions.SelectedIndex = n_jump;


         // CLines picks the row-limit option by index, and setSes picks the session by number,
         // overriding the computed choice.
         if (Request.QueryString["CLines"] != null)
            cHeatShow.SelectedIndex = int.Parse(Request.QueryString["CLines"]);
         if (Request.QueryString["setSes"] != null)
         {
            lstSessions.SelectedIndex = int.Parse(Request.QueryString["setSes"]) - 1;
            ShowSession(lstSessions.SelectedValue);
         }
         else
            ShowSession(lstSessions.SelectedValue);
      }

      /// <summary>
      /// Rebuilds tblList for session szSes in four steps. It reads the session settings into
      /// hidden fields, adds header and judge columns, and fills the temporary adminheat table with
      /// the visible heats. It then walks that table to emit one row per heat, an extra header row
      /// per group, and optionally one row per couple.
      /// </summary>
      protected void ShowSession(String szSes)
      {
         String szSession = szSes;
         TableRow objRow;
         TableRow objHead = new TableRow();
         tblList.Rows.Clear();
         TableCell objCell;

         int iJudge = 0;
         SetGlobals();
         // RowSel arrives holding the hex id of the heat to select. It leaves holding the table
         // row index of that heat, or 0 if the heat was not rendered.
         String szSelHeats = RowSel.Value;
         RowSel.Value = "0";


         OdbcCommand odbcCmd = new OdbcCommand("", odbcCon);
         OdbcDataReader rdr;
         // The down arrow in ListExp means the expanded judge-panel view, which narrows the
         // listing query further below.
         Boolean fListExp = ListExp.Value == "↓";
                  //Set up column headers
         odbcCmd.CommandText = "SELECT stime, etime, wcsecadj, crounds, iround, if(wpkgdisc=0,1,wpkgdisc) FROM dbheat WHERE uidheat=" + szSes;
         // The session row feeds hidden fields for the client: stime, etime and wcsecadj as times,
         // crounds and iround as ccHeat and ccFinal, and wpkgdisc as the split count, with 0
         // turned into 1. GroupHeats later reads ccFinal as the per-floor couple limit.
         rdr = odbcCmd.ExecuteReader(CommandBehavior.SingleRow);
       
         if (rdr.Read())
         {
            csSingle.Value = rdr.GetString(0);
            csMulti.Value = rdr.GetString(1);
            csSolo.Value = rdr.GetString(2);
            ccHeat.Value = rdr.GetString(3);
            ccFinal.Value = rdr.GetString(4);
            cSplitFl.Value = rdr.GetString(5);

            // With more than one floor, the selector lists Floor and None (both value 0) and then
            // letters starting at A with values starting at 1, so a count of 3 offers A=1, B=2 and
            // C=3. Its value reaches AssignFloor through szSelGrp.
            byte ts = byte.Parse(cSplitFl.Value);
            selFloor.Visible = ts > 1;
            if (selFloor.Visible)
            {
               selFloor.Items.Clear();
               selFloor.Items.Add(new ListItem("Floor", "0"));
               selFloor.Items.Add(new ListItem("None", "0"));
               for (byte bfloor = 0; bfloor < ts; bfloor++)
               {
                  char bname = (char)((int)'A' + bfloor);
                  selFloor.Items.Add(new ListItem(bname.ToString(), (bfloor + 1).ToString()));
               }
               selFloor.Attributes.Add("onchange", "FloorAssign()");
            }
         }
         rdr.Close();

         // An invisible first row fixes the column widths. Its six cells total 534 pixels, and in
         // officials mode one extra jColWidth cell per judge, plus one for the expand cell, is
         // added.
         objCell = new TableCell();
         objCell.CssClass = "thh0";
         objCell.Width = 30;
         objHead.Cells.Add(objCell);

         objCell = new TableCell();
         objCell.CssClass = "thh0";
         objCell.Width = 40;
         objHead.Cells.Add(objCell);

         objCell = new TableCell();
         objCell.CssClass = "thh0";
         objCell.Width = 89;
         objHead.Cells.Add(objCell);

         objCell = new TableCell();
         objCell.CssClass = "thh0";
         objCell.Width = 15;
         objHead.Cells.Add(objCell);

         objCell = new TableCell();
         objCell.CssClass = "thh0";
         objCell.Width = 330;
         objCell.ID = "evtLbl";
         objHead.Cells.Add(objCell);

         objCell = new TableCell();
         objCell.CssClass = "thh0";
         objCell.Width = 30;
         objHead.Cells.Add(objCell);

         objHead.CssClass = "thh0";
          objHead.Height = 0;


         // headerwidth gets one spacer here and one per judge in the loop below, each jColWidth
         // wide.
         TableCell objC = new TableCell();
         objC.Width = jColWidth;
         objC.Height = 0;
         objC.CssClass = "thh0";
         headerwidth.Cells.Add(objC);
         //Setup Officials
         if (officialScripts.Visible)
         {
            // Each official with wjid above 9 gets a two-row header cell with the id digits and
            // initials stacked. Cell IDs run JH10, JH11 and so on by position, not by wjid, and
            // the background class alternates between even and odd positions.
            odbcCmd.CommandText = "SELECT concat('<span class=sml><b>',LEFT(wjid,1),'<br>',RIGHT(wjid,1),'</b><br>',LEFT(szfirst,1),'<br>',LEFT(szlast,1),'</span>'),concat(wjid,') ',szfirst,' ',szlast) FROM dbofficial WHERE wjid>9 ORDER BY wjid";
            rdr = odbcCmd.ExecuteReader();
            while (rdr.Read())
            {
               objCell = new TableCell();
               objCell.Width = jColWidth;


               objC = new TableCell();
               objC.Width = jColWidth;
               objC.Height = 0;
               objC.CssClass = "thh0";
               headerwidth.Cells.Add(objC);

               objCell.RowSpan = 2;
               objCell.ID = "JH" + (iJudge + 10);
               if (iJudge % 2 != 1)
                  objCell.CssClass = "thJY";
               else
                  objCell.CssClass = "thJD";

               objCell.Text = rdr.GetString(0);
               // The full "id) first last" label is embedded in a quoted script argument, so it
               // goes through JavaScriptStringEncode.
               objCell.Attributes.Add("onmousedown", "jMdn('" + HttpUtility.JavaScriptStringEncode(rdr.GetString(1)) + "')");
               objCell.Attributes.Add("onmouseup", "jMup('')");
               HeaderRow.Cells.Add(objCell);
               iJudge++;
            }
            rdr.Close();

            //add expand/collapse cell
            objCell = new TableHeaderCell();
            objCell.Width = jColWidth;
            objCell.RowSpan = 2;
            objCell.BackColor = Color.LightGray;
            objCell.ForeColor = Color.Black;
            objCell.BorderStyle = BorderStyle.Outset;
            objCell.BorderWidth = 2;
            objCell.Attributes.Add("cursor", "pointer");
            objCell.Style.Add("text-align", "center");
            objCell.Text = ListExp.Value;
            objCell.Attributes.Add("onclick", "ExpComp()");
            HeaderRow.Cells.Add(objCell);


            // Officials tells the client how many judge columns each heat row carries.
            Officials.Value = "" + iJudge;

            for (int ic = 0; ic < iJudge + 1; ic++)
            {
               objCell = new TableCell();
               objCell.CssClass = "thh0";
               objCell.Width = jColWidth;
               objHead.Cells.Add(objCell);
            }
         }
         tblList.Rows.Add(objHead);  //First row - present in all lists


         // There are three row styles. rowA and rowB alternate between successive new headers of
         // heats whose frun is 1, and rowF marks rows whose frun is above 1. The Color values only
         // track which of rowA or rowB was used last.
         Color clrAlt = Color.FromArgb(255, 255,204);
         String szAlt = "#FFFFCC";
         String szRow = "rowA";

         Color clrAltG = Color.FromArgb(221, 255, 221);
         String szAltG = "#DDFFDD";
         String szRowG = "rowB";

         Color clrFin = Color.FromArgb(170, 170, 170);
         String szAltF = "#AAAAAA";
         String szRowF = "rowF";

         Color clrBack = clrAlt;
         string szBack = szRow;

         // Entry counts indexed directly by group id. The array stays null when the listing has no
         // group in range.
         UInt32[] jcsty = null;

         // adminheat is dropped and recreated on each render, so it holds only the rows for this
         // listing.
         odbcCmd.CommandText = "DROP Temporary TABLE IF EXISTS adminheat";
         odbcCmd.ExecuteNonQuery();

         odbcCmd.CommandText = "CREATE Temporary TABLE adminheat (";
         odbcCmd.CommandText += "`hno` INTEGER UNSIGNED NOT NULL DEFAULT 0, ";
         odbcCmd.CommandText += "`time` VARCHAR(100) NOT NULL, ";
         odbcCmd.CommandText += "`event` VARCHAR(300) NOT NULL, ";
         odbcCmd.CommandText += "`frun` INTEGER UNSIGNED NOT NULL DEFAULT 0, ";
         odbcCmd.CommandText += "`uidht` VARCHAR(20) NOT NULL, ";
         odbcCmd.CommandText += "`dances` VARCHAR(25) NOT NULL, ";
         odbcCmd.CommandText += "`uidgp` INTEGER UNSIGNED NOT NULL DEFAULT 0, ";
         odbcCmd.CommandText += "`judges` VARCHAR(100) NOT NULL, ";
         odbcCmd.CommandText += "`uidbs` bigint(20) unsigned NOT NULL DEFAULT 0, ";
         odbcCmd.CommandText += "`ltime` VARCHAR(100) NOT NULL, ";
         odbcCmd.CommandText += "`wccpl` INTEGER UNSIGNED NOT NULL DEFAULT 0,";
         odbcCmd.CommandText += "`wcrnd` INTEGER UNSIGNED NOT NULL DEFAULT 0,";
         odbcCmd.CommandText += "`wirnd` INTEGER UNSIGNED NOT NULL DEFAULT 0,";
         odbcCmd.CommandText += "`wflag` INTEGER UNSIGNED NOT NULL DEFAULT 0,";
         odbcCmd.CommandText += "`sznote` VARCHAR(255) NOT NULL,";
         odbcCmd.CommandText += "`szSchol` VARCHAR(5) NOT NULL)";
         odbcCmd.ExecuteNonQuery();

         String szq = "INSERT INTO adminheat ";
         // Each inserted row formats ltime and llocktime as h:mm of the day, using seconds modulo
         // 86400, so 49500 gives 1:45. The notes are wrapped in a span whose class is N followed
         // by iround and crounds and whose abbr is wcsecadj in whole minutes rounded up, so 90
         // seconds gives 2. The last column is " $" for round-0 rows that have a prize value.
         szq += "SELECT wHeatNo, TIME_FORMAT(SEC_TO_TIME(mod(ltime,86400)),'%l:%i'),";
         szq += "concat('<span class=N',iround,crounds,' abbr=',CEILING(wcsecadj/60),'>',szNotes,'</span>'), fRun, cast(hex(uidheat) as char), szDances, uidgroup, szJudges, uidbase, ";
         szq += "if(llocktime>0,TIME_FORMAT(SEC_TO_TIME(mod(llocktime,86400)),'%l:%i'),''), wccouples, crounds, iround, fFlags, szNotes, if(szprizeval!='' AND iround=0,' $','') ";
         szq += "FROM dbheat as ht ";
         szq += "WHERE fRun>0 and wcurses=" + szSession + " and uidheat>0xFF ";

         // Outside detail mode, a heat is hidden when frun has bit 0x2 set or has the bit at
         // position length(szDances)+1 set. For the dances "WTF" that position is 4, so frun
         // values containing 16 are hidden.
         if (m_fShowEntDet)
         {  //Detail entry list - only what is needed
            // The expanded detail view keeps only judge-panel rows and heats above 0x1FFFF that
            // have judges and frun exactly 1. Otherwise, when the hide box is shown and unchecked,
            // rows with frun bit 0x2 are dropped.
            if (fListExp)
               szq += " AND ((fflags&" + (uint)fheat.fJudgePanel + " !=0) OR(uidheat>0x1FFFF AND szJudges!='' AND fRun=1)) ";
            else if ((chkShowHidden.Visible == true) && (chkShowHidden.Checked == false))
               szq += "and (fRun&0x2)=0 ";
         }
         else
         {
            //we are adding in run again - need to do something so heats that should not be seen are hidden
            szq += "and ((frun>>(length(szDances)+1))&1)=0 and (fRun&0x2)=0 ";
         }




         // A non-numeric start number becomes 0 and is written back into the box, which leaves the
         // start filter off.
         int dtop = 0;
         try
         {
            dtop = int.Parse(StartNo.Text);

         }
         catch { }
         StartNo.Text = "" + dtop;
         // A positive start number is turned into the wcurord of the first heat whose wheatno is
         // at least that number, and the listing begins there. If that lookup yields nothing, the
         // filter becomes wcurord>=0.
         if (dtop > 0)
         {
            odbcCmd.CommandText = "SELECT wcurord FROM dbheat WHERE wheatno>=" + dtop + " ORDER BY wcurord LIMIT 1";
            dtop = 0;
            try
            {
               dtop = int.Parse(odbcCmd.ExecuteScalar().ToString());
            }
            catch { }
            szq += " AND wcurord>=" + dtop;

         }

         // Rows are stored ordered by session and then wcurord, and the selected value of
         // cHeatShow limits how many are stored.
         szq += " order by wcurses, wcurord LIMIT " + cHeatShow.SelectedValue;




         odbcCmd.CommandText = szq;
         odbcCmd.ExecuteNonQuery();

         //get the # entries + last entry in a heat
         odbcCmd.CommandText = "SELECT MIN(uidgp), MAX(uidgp) FROM adminheat WHERE uidgp>0 AND uidgp<0xFFFF";
         // Counts dbentry rows per uidgp for the group ids in this listing between 1 and 0xFFFE.
         // The array is sized to the largest group id plus 5 and indexed by id, so group 300 with
         // 6 entries sets jcsty[300] to 6.
         rdr = odbcCmd.ExecuteReader();
         if (rdr.Read() && !rdr.IsDBNull(0) && !rdr.IsDBNull(1))
         {
            jcsty = new UInt32[rdr.GetInt64(1) + 5];
            odbcCmd.CommandText = "SELECT uidgp, count(uidgp) FROM dbentry WHERE uidgp>=" + rdr.GetInt64(0) + " AND uidgp<=" + rdr.GetInt64(1) + " GROUP BY uidgp";
            rdr.Close();
            rdr = odbcCmd.ExecuteReader();
            while (rdr.Read())
               jcsty[(int)rdr.GetInt64(0)] = (UInt32)rdr.GetInt32(1);
         }
         rdr.Close();



         // Column positions used below: 0 is the heat number, 3 is frun (read into iRound), 4 is
         // the hex id, 6 the group, 7 the base id, 10 crounds, 11 couples, 12 iround, 13 the
         // flags, 14 the notes and 15 the prize marker.
         odbcCmd.CommandText = "SELECT hno, time, event, frun, uidht, dances, uidgp, uidbs, ltime, judges, wcrnd, wccpl, wirnd, wflag, sznote, szSchol FROM adminheat";

         rdr = odbcCmd.ExecuteReader();

         int iRow = 1;
         UInt32 iGroup = 1;
         int iPl = 0;

         // The selection strings get a leading space, or a leading space and comma, so that any
         // real match is at index 1 or later. This lets the IndexOf(...) > 0 tests below accept
         // the first id in a list.
         String szSHI = " " + szSelHeat.Value;
         String szGH = " ," + szSelGrp.Value;
         String szPrev = "";

         while (rdr.Read())
         {
            Int32 iRound = rdr.GetInt32(3);
            int iGroupRow = 0;
            UInt32 icGroup = (UInt32)rdr.GetInt32(6);
            // A new header row starts when the group id differs from the previous row's or when
            // the heat is ungrouped, so consecutive members of one group share one header.
            Boolean fBaseChange = (icGroup != iGroup) || (icGroup == 0);
            String szbkgd = rdr.GetString(4);
            String desc = rdr.GetString(5);
            UInt64 uidbs = (UInt64)rdr.GetInt64(7);
            UInt32 crounds = (UInt32)rdr.GetInt64(10);
            int ccouples = (int)rdr.GetInt64(11);
            UInt32 jcrnd = (UInt32)rdr.GetInt64(12);
            UInt32 wflag = (UInt32)rdr.GetInt64(13);
            string szScullNote = rdr.GetString(15);


            iGroup = icGroup;
            if (iRound > 1)
            {
               clrBack = clrFin;
               szBack = szRowF;
            }

            if (fBaseChange)
            {
               if (iRound == 1)
               {
                  if (clrBack == clrAlt)
                  {
                     clrBack = clrAltG;
                     szBack = szRowG;
                  }
                  else
                  {
                     clrBack = clrAlt;
                     szBack = szRow;
                  }
               }
               // iPl is the table index of the first row of the current heat or group. Every row
               // under it stores that index in its abbr attribute.
               iPl = iRow;
               objHead = new TableHeaderRow();
               objHead.Attributes.Add("HeatId", szbkgd);
               if (crounds != 0)
                  objHead.Attributes.Add("BaseId", "" + uidbs);
               else
                  objHead.Attributes.Add("BaseId", "0");
               objHead.Attributes.Add("onclick", "cClk(" + iRow + ")");   //row of control 
               if (selScripts.Visible)
                  objHead.Attributes.Add("gHead", "0");

               objHead.CssClass = szBack;
               objHead.ID = "Row" + iRow;        //# heats selected

               objCell = new TableHeaderCell();
               // The P and O letters come from flag bits 0x40000 and 0x80000 and appear only when
               // iround is 0.
               if (((wflag & 0xC0000) != 0) && (jcrnd==0)) 
               {
                  objCell.CssClass = "smlPO";
                  if ((wflag & 0x40000) != 0)
                     objCell.Text += "P";
                  if ((wflag & 0x80000) != 0)
                     objCell.Text += "O";
               }
               else
                   objCell.Text = "&nbsp;";

               // A row whose hex id equals the id passed in RowSel becomes the selected row,
               // except when FindCurrent asked for the current event.
               if ((szbkgd.CompareTo(szSelHeats) == 0) && (m_fSelCurEvt==false))
               {
                  RowSel.Value = "" + iRow;
               }


               // frun above 0x1000 gives the cell class thR and, when FindCurrent asked for it,
               // makes this the selected row. Bit 0x2 gives class thB and the grey finished style,
               // and any other frun above 2 is also shown grey.
               if (iRound > 0x1000)
               {
                  objCell.CssClass = "thR";
                  if (m_fSelCurEvt)
                     RowSel.Value = "" + iRow;
               }
               else if ((iRound & 0x2) != 0)
               {
                  clrBack = Color.FromArgb(170, 170, 170);
                  objHead.CssClass = szRowF;
                  objCell.CssClass = "thB";
               }
               else if (iRound > 2)
               {
                  clrBack = Color.FromArgb(170, 170, 170);
                  objHead.CssClass = szRowF;
               }

               objCell.ID = "R" + iRow + "C0";

               // In schedule mode, each first cell carries selection state. It is checked and
               // highlighted when its heat id or group appears in the posted selection, it gets
               // mouse handlers keyed by row index, and selId holds the group number or the
               // 0x-prefixed heat id.
               if (selScripts.Visible)
               {
                  if ((szSHI.IndexOf("0x" + szbkgd) > 0) || (szGH.IndexOf("," + icGroup + ",")  > 0))
                  {
                     objCell.Attributes.Add("checked", "true");
                     objCell.BackColor = Color.FromArgb(255, 204, 170);
                  }
                  else
                     objCell.Attributes.Add("checked", "false");
                  objCell.Attributes.Add("onmousedown", "mDown('" + iRow + "')");
                  objCell.Attributes.Add("onmouseover", "mOver('" + iRow + "')");
                  objCell.Attributes.Add("onmouseout", "mOut('" + iRow + "')");
                  objCell.Attributes.Add("onmouseup", "mUp('" + iRow + "')");
                  if (icGroup != 0)
                     objCell.Attributes.Add("selId", "" + icGroup);
                  else
                     objCell.Attributes.Add("selId", "0x" + szbkgd);
               }


               objHead.Cells.Add(objCell);
               objCell = new TableHeaderCell();
               // The heat number is shown in brackets only when it is positive.
               if (rdr.GetInt64(0) > 0)
                  objCell.Text = "[" + rdr.GetInt64(0) + "]";


               objCell.Attributes.Add("abbr", iPl + "");
               objCell.ID = "R" + iRow + "C1";

               objHead.Cells.Add(objCell);
               objCell = new TableHeaderCell();
               objCell.Font.Size = 9;
               objCell.Text = rdr.GetString(1);
               // The lock time is appended only when Global.fLock() returns true and the row has a
               // lock time.
               if (Global.fLock() && (rdr.GetString(8).Length > 0))
                  objCell.Text = objCell.Text + " (" + rdr.GetString(8) + ")";
               objHead.Cells.Add(objCell);
            }
            else
            {
               // Members after the first in a group get a plain row whose second cell spans two
               // columns, so it lines up under the three header cells.
               objHead = new TableRow();
               objHead.Attributes.Add("HeatId", szbkgd);
               if (crounds != 0)
                  objHead.Attributes.Add("BaseId", "" + uidbs);
               else
                  objHead.Attributes.Add("BaseId", "0");
               objHead.Attributes.Add("onclick", "cClk(" + iRow + ")");   //row of control 

               objHead.CssClass = szBack;
               objHead.ID = "Row" + iRow;        //# heats selected


               objCell = new TableCell();
               if ((szbkgd.CompareTo(szSelHeats) == 0) && (m_fSelCurEvt == false))
               {
                  RowSel.Value = "" + iRow;
               }


               if (iRound > 0x1000)
               {
                  objCell.CssClass = "thR";
               }
               else if ((iRound & 0x2) != 0)
               {
                  objCell.CssClass = "thB";
               }
               objCell.ID = "R" + iRow + "C0";
               if (selScripts.Visible)
               {
                  if ((szSHI.IndexOf("0x" + szbkgd) > 0) || (szGH.IndexOf("," + icGroup + ",") > 0) )
                  {
                     objCell.Attributes.Add("checked", "true");
                     objCell.BackColor = Color.FromArgb(255, 204, 170);
                  }
                  else
                     objCell.Attributes.Add("checked", "false");
                  objCell.Attributes.Add("onmousedown", "mDown('" + iRow + "')");
                  objCell.Attributes.Add("onmouseover", "mOver('" + iRow + "')");
                  objCell.Attributes.Add("onmouseout", "mOut('" + iRow + "')");
                  objCell.Attributes.Add("onmouseup", "mUp('" + iRow + "')");
                  objCell.Attributes.Add("selId", "0x" + szbkgd);

               }
               objHead.Cells.Add(objCell);

               objCell = new TableCell();
               objCell.ColumnSpan = 2;
               objCell.Attributes.Add("abbr", iPl + "");
               objCell.ID = "R" + iRow + "C1";
               objHead.Cells.Add(objCell);
            }

            if (desc.Length > 0)
               desc = " (" + desc + ")";

            // For a grouped heat, the header cells describe the group, and the heat itself
            // continues on a new row with its own selection cell.
            if (fBaseChange)
            {
               objCell = new TableHeaderCell();
               if (icGroup != 0)
               {
                  // The style name comes from the base id for heat ids shorter than eight hex
                  // digits and from the heat id otherwise. szPrev keeps this group's description
                  // so later members can be compared with it.
                  objCell.Text += "GROUP: " + ((szbkgd.Length<8) ? Global.GetStyle(uidbs) : Global.GetStyle(szbkgd)) + desc + " ";
                  szPrev = desc;
                  objCell.ColumnSpan = 2;
                  objCell.ID = "R" + iRow + "C3";


                  objHead.Cells.Add(objCell);


                  objCell = new TableHeaderCell();
                  // The group's entry count from jcsty is right-aligned and gets a red asterisk
                  // when it is above 8.
                  if ((jcsty != null) && (jcsty[icGroup] != 0))
                  {
                     objCell.Style.Add("text-align", "Right");
                     if (jcsty[icGroup] > 8)
                     {
                        objCell.ForeColor = Color.Red;
                        objCell.Text += "*";
                     }
                     objCell.Text += jcsty[icGroup];
                  }
                  objHead.Cells.Add(objCell);

                  if (selScripts.Visible)
                  {
                     objHead.Attributes.Add("gHead", "" + icGroup);
                  }




                  // The group header row is added on its own, and its index is kept in iGroupRow
                  // so that filler cells for the judge columns can be appended to it later. The
                  // heat then gets a new row at the next index.
                  iGroupRow = tblList.Rows.Add(objHead);
                  iRow++;
                  objHead = new TableRow();
                  objHead.Attributes.Add("onclick", "cClk(" + iRow + ")");   //row of control 
                  objHead.Attributes.Add("HeatId", szbkgd);
                  if (crounds != 0)
                     objHead.Attributes.Add("BaseId", "" + uidbs);
                  else
                     objHead.Attributes.Add("BaseId", "0");
                  if (selScripts.Visible)
                  {
                     objHead.Attributes.Add("gHead", "0");
                  }

                  if (iRound > 1)
                     objHead.CssClass = szRowF;
                  else
                     objHead.CssClass = szBack;


                  objHead.ID = "Row" + iRow;


                  objCell = new TableCell();
                  objCell.ID = "R" + iRow + "C0";

                  if ((szbkgd.CompareTo(szSelHeats) == 0) && (m_fSelCurEvt==false))
                  {
                     RowSel.Value = "" + iRow;
                  }

                  if (iRound > 0x1000)
                  {
                     objCell.BackColor = Color.Red;
                  }
                  else if ((iRound & 0x2) != 0)
                  {
                     objCell.BackColor = Color.Black;
                  }
                  if (selScripts.Visible)
                  {
                     if ((szSHI.IndexOf("0x" + szbkgd) > 0) || (szGH.IndexOf("," + icGroup + ",") > 0) )
                     {
                        objCell.Attributes.Add("checked", "true");
                        objCell.BackColor = Color.FromArgb(255, 204, 170);
                     }
                     else
                        objCell.Attributes.Add("checked", "false");

                     objCell.Attributes.Add("onmousedown", "mDown('" + iRow + "')");
                     objCell.Attributes.Add("onmouseover", "mOver('" + iRow + "')");
                     objCell.Attributes.Add("onmouseout", "mOut('" + iRow + "')");
                     objCell.Attributes.Add("onmouseup", "mUp('" + iRow + "')");
                     objCell.Attributes.Add("selId", "0x" + szbkgd);


                  }
                  objHead.Cells.Add(objCell);

                  objCell = new TableCell();
                  // A heat with floor bits gets a separate floor cell, so its spacer spans two
                  // columns instead of three.
                  if ((wflag & 0x00F00000) != 0)
                     objCell.ColumnSpan = 2;
                  else
                     objCell.ColumnSpan = 3;
                  objCell.Attributes.Add("abbr", iPl + "");
                  objCell.ID = "R" + iRow + "C1";
                  objHead.Cells.Add(objCell);

                  objCell = new TableCell();
                  if ((wflag & 0x00F00000) != 0)
                  {
                     objCell.ID = "R" + iRow + "C2";
                     objCell.ForeColor = Color.White;
                     objCell.Font.Bold = true;
                     // The floor number is bits 20-23 of the flags. A flag value of 0x00200000
                     // gives 2 and shows " B" on rgFloorColor[2].
                     UInt16 t = (UInt16)((wflag & 0x00F00000) >> 20);
                     objCell.BackColor = rgFloorColor[t];

                     objCell.Text = "&nbsp;" + (char)((int)'A' + t - 1);
                     objHead.Cells.Add(objCell);
                  }
                  objCell = new TableCell();
               }
               else
               {
                  // An ungrouped heat has no count or floor cell, so its description cell spans
                  // two columns.
                  szPrev = "";
                  objCell.ColumnSpan = 2;
               }
            }
            else
            {
               objCell = new TableCell();
               if (icGroup != 0)
               {
                  if ((wflag & 0x00F00000) > 0)
                  {
                     objCell.ForeColor = Color.White;
                     objCell.Font.Bold = true;
                     UInt16 t = (UInt16)((wflag & 0x00F00000) >> 20);
                     objCell.BackColor = rgFloorColor[t];

                     objCell.Text = "&nbsp;" + (char)((int)'A' + t - 1);
                  }
                  objHead.Cells.Add(objCell);
                  objCell = new TableCell();
               }
               else
                  objCell.ColumnSpan = 2;
            }
            // The hex id string is parsed back into a number to decide the description. Ids below
            // 131071 show the stored span HTML, and larger ids are described by
            // Global.GetEventDesc.
            UInt64 xlbkgd = (UInt64)long.Parse(szbkgd, System.Globalization.NumberStyles.HexNumber);

            if (xlbkgd < 131071)
            {
               objCell.Text = rdr.GetString(2);
            }
            else
            {
               // A group member whose description differs from its group's first description is
               // shown in red.
               if ((szPrev != "") && (szPrev.CompareTo(desc) != 0))
                  desc = "<font color='red'>" + desc + "</font>";

               objCell.Text = Global.GetEventDesc(szbkgd, true, false, (int)rdr.GetInt64(12), (int)crounds, (int)wflag, rdr.GetString(14), (UInt32)uidbs, (int)rdr.GetInt64(0)) + desc;
               if (szScullNote.Length > 0)
                  objCell.Text += "<font color='red'>" + szScullNote + "</font>";
            }
            objCell.ID = "R" + iRow + "C3";

            objHead.Cells.Add(objCell);


            objCell = new TableCell();
            if (ccouples > 0)
            {
               objCell.Style.Add("text-align", "right");
               objCell.Text = "" + ccouples;
            }
            objHead.Cells.Add(objCell);

            if (selScripts.Visible)
            {
               objHead.Attributes.Add("gHead", "0");
               if (xlbkgd < 131071)
                  objHead.Attributes.Add("gHead", "X");
            }

            if (officialScripts.Visible)
            {
               int iCols = 10;
               // The judge count is the number of non-space, non-comma characters divided by two.
               // For " 10,12,15 " that is 6 characters, which gives 3.
               String szjudges = " " + rdr.GetString(9) + " ";
               objCell = new TableCell();
               objCell.CssClass = "button";
               objCell.Width = 18;
               objCell.Text = "&nbsp;" + (szjudges.Replace(" ", "").Replace(",", "").Length >> 1);
               objCell.Attributes.Add("onclick", "aClk(" + iRow + ")");
               objCell.Attributes.Add("fdirty", "0");
               objCell.ID = "R" + iRow + "JA";
               objHead.Cells.Add(objCell);

               // The separate group header row gets one filler cell for each cell added to the
               // heat row, so both rows have the same number of columns.
               if (iGroupRow > 0)
               {
                  TableCell t = new TableCell();
                  t.Text = "&nbsp;";
                  tblList.Rows[iGroupRow].Cells.Add(t);
               }
               for (int ic = 0; ic < iJudge; ic++)
               {
                  objCell = new TableCell();
                  objCell.CssClass = "jdgA";
                  objCell.ID = "R" + iRow + "J" + iCols;
                  objCell.Attributes.Add("onclick", "jClk(" + iRow + "," + iCols + ")");
                  objCell.Text = "";
                  String szs = "" + iCols;
                  // A judge column shows X when its number appears past index 0 in the
                  // space-padded judges list. Column numbers start at 10, like the JH header IDs.
                  if (szjudges.IndexOf(szs) > 0)
                     objCell.Text = "X";

                  // Even judge columns use the row's class name with a P suffix.
                  if (iCols % 2 != 1)
                     objCell.CssClass = szBack + "P";

                  if (iGroupRow > 0)
                  {
                     TableCell t = new TableCell();
                     t.Text = "&nbsp;";
                     tblList.Rows[iGroupRow].Cells.Add(t);
                  }
                  objHead.Cells.Add(objCell);
                  iCols++;
               }
            }
            tblList.Rows.Add(objHead);
            iRow++;

            if (chkShowEntry.Checked)
            {
               // Couple rows are listed only when the entry box is checked, and only for heats
               // with frun bit 0x1000, frun exactly 1, or while in detail mode.
               if (((iRound & 0x1000) != 0) || (iRound == 1) || (m_fShowEntDet))
               {
                  // One row is produced per couple in the heat, ordered by number and then leader
                  // surname, with the leader and follower ids returned as hex strings.
                  OdbcCommand odbc2 = new OdbcCommand("SELECT cast(concat(wcno,'] ',his.szfirst,' ',his.szlast,' , ',her.szfirst,' ',her.szlast) as char), cast(hex(lidlead) as char),cast(hex(lidfollow) as char)  FROM dbentry, dbcomp as his, dbcomp as her WHERE lidlead=his.lidno AND lidfollow=her.lidno and uidht=0x" + szbkgd + " ORDER BY wcno, his.szlast", odbcCmd.Connection);
                  OdbcDataReader rdr2 = odbc2.ExecuteReader();
                  while (rdr2.Read())
                  {
                     objHead = new TableRow();
                     // The row ID combines the heat id and the leader's hex id, and eClk receives
                     // that ID when the name is clicked.
                     objHead.ID = "H" + szbkgd + "I" + rdr2.GetString(1);
                     objHead.Attributes.Add("HId", szbkgd);
                     objHead.Attributes.Add("HisId", rdr2.GetString(1));
                     objHead.Attributes.Add("HerId", rdr2.GetString(2));
                     if (selScripts.Visible)
                        objHead.Attributes.Add("gHead", "0");
                     objHead.BackColor = Color.White;
                     objHead.ForeColor = Color.Black;
                     objCell = new TableCell();
                     objCell.ColumnSpan = 4;
                     objCell.ID = "R" + iRow + "C1";
                     objCell.Attributes.Add("abbr", iPl + "");
                     objCell.BackColor = Color.White;
                     objHead.Cells.Add(objCell);

                     objCell = new TableCell();
                     objCell.Text = rdr2.GetString(0);
                     objCell.Attributes.Add("onclick", "eClk('" + objHead.ID + "')");
                     objHead.Cells.Add(objCell);


                     tblList.Rows.Add(objHead);
                     iRow++;

                  }
                  rdr2.Close();


               }
            }


         }
         rdr.Close();

      }

      /// <summary>
      /// Flips ListExp between the up and down arrows. ShowSession reads the down arrow as the
      /// expanded judge-panel view, and Page_Load sets the up arrow only on the first request.
      /// </summary>
      protected void ExpComp()
      {
         //Change true/false 
         String cur = ListExp.Value;
         if (cur == "↑")
            ListExp.Value = "↓";
         else
            ListExp.Value = "↑";
      }

      /// <summary>
      /// Finds the first heat in wcurord order with frun bit 0x1000 set. If there is none, it takes
      /// the first visible heat above idRange.Segments. It flags the result for selection and
      /// switches the session list to that heat's session.
      /// </summary>
      protected void FindCurrent()
      {
         OdbcCommand odbcCmd = new OdbcCommand("SELECT wcurses, cast(hex(uidheat) as char) FROM dbheat WHERE frun&0x1000 !=0 ORDER by wcurord LIMIT 1", odbcCon);

         OdbcDataReader rdr = odbcCmd.ExecuteReader();
         UInt32 ity;
         //make sure that it can be selected on list
         if (!rdr.Read())
         {
            rdr.Close();
            // The fallback applies the same length(szDances)+1 bit test that ShowSession uses to
            // hide heats.
            odbcCmd.CommandText = "SELECT wcurses, cast(hex(uidheat) as char) FROM  dbheat WHERE uidheat>" + idRange.Segments + " AND fRun>0 AND ((frun>>(length(szDances)+1))&1)=0 ORDER BY wcurord LIMIT 1";
            rdr = odbcCmd.ExecuteReader();
            if (!rdr.Read())
            {
               rdr.Close();
               return;
            }

         }

         ity = (UInt32)rdr.GetInt64(0);
         fSelCurEvt.Value = "1";
         szSelCurEvt.Value = rdr.GetString(1);
         rdr.Close();

         // The session list is assumed to hold sessions 1, 2, 3 in order, so session n is index
         // n-1.
         lstSessions.SelectedIndex = (int)ity - 1;

      }
      /// <summary>
      /// Calls Global.SetCCouples for the newly selected session before rendering it.
      /// </summary>
      protected void ChangeSession(System.Object sender, EventArgs e)
      {
         SetGlobals();
         Global.SetCCouples(lstSessions.SelectedValue);
         ShowSession(lstSessions.SelectedValue);


      }

      protected void HideFinished(System.Object sender, EventArgs e)
      {
         SetGlobals();
         ShowSession(lstSessions.SelectedValue);

      }

      protected void ShowEntry(System.Object sender, EventArgs e)
      {
         SetGlobals();
         ShowSession(lstSessions.SelectedItem.Value);

      }

      /// <summary>
      /// Inserts a 'Judging Panel' row at the position of heat szHid. Rows at or after that
      /// position in the same session are pushed down by one. The new row copies the heat's lock
      /// time into both ltime and llocktime. When szHid matches no row, session 1, position 0 and a
      /// lock time of 0 are used.
      /// </summary>
      protected void InsertPanel(String szHid)
      {
         int lockTime;
         int iCur;
         int iSession;

         OdbcCommand odbcCmd = new OdbcCommand("SELECT wcurord,wcurses,llocktime FROM dbheat WHERE uidheat=0x" + szHid, odbcCon);
         iSession = 1;
         iCur = 0;
         lockTime = 0;
         OdbcDataReader rdr = odbcCmd.ExecuteReader();
         if (rdr.Read())
         {
            iSession = (int)rdr.GetInt64(1);
            iCur = (int)rdr.GetInt64(0);
            lockTime = (int)rdr.GetInt64(2);

         }
         rdr.Close();


         odbcCmd.CommandText = "UPDATE dbheat SET wcurord=wcurord+1 WHERE wcurses=" + iSession + " AND wcurord>=" + iCur;
         Global.ExecuteNonQuery(odbcCmd);


         // The new id is one past the largest id below 0xFFFF but never less than 0x100, so if the
         // largest such id is 0x1A4, the panel gets 0x1A5.
         odbcCmd.CommandText = "SELECT GREATEST(max(uidheat)+1, 0x100) FROM dbheat WHERE uidheat<0xFFFF";
         odbcCmd.CommandText = "INSERT INTO dbheat (uidheat, sznotes, wcsecadj, iround, crounds, fflags, wcurord, wcurses, frun, ltime, llocktime) VALUES (" + odbcCmd.ExecuteScalar().ToString() + ",'Judging Panel',0,1,0,0x80, " + iCur + ", " + iSession + ", 1,"+lockTime+","+lockTime+")";
         Global.ExecuteNonQuery(odbcCmd);

      }

      /// <summary>
      /// Moves the selected heats and all members of the selected groups so that they sit in order
      /// just before the target heat or group, in the target's session. Rows after the insertion
      /// point are pushed down to make room.
      /// </summary>
      protected void MoveHeats()
      {
         String szh = szSelHeat.Value;
         String szg = szSelGrp.Value;
         String szt = EventTgt.Value;

         SetGlobals();




         // A leading plus on the target is stripped and the selected row index is reset.
         if (szt.IndexOf('+') >= 0)
         {
            szt = szt.Substring(1);
            RowSel.Value = "0";
         }

         int iIndex = -1;
         int iSes = 1;
         // A target starting with 0x names a heat, and anything else is read as a group number.
         // The insertion point is the smallest wcurord among the target's rows with frun of at
         // least 1.
         if ((szt.Length > 2) && (szt.Substring(0, 2).CompareTo("0x") == 0))
            szt = "uidheat=" + szt;
         else
            szt = "uidgroup=" + szt;

         OdbcCommand odbcCmd = new OdbcCommand("SELECT min(wcurord), wcurses FROM dbheat WHERE frun>=1 AND " + szt, odbcCon);
         try
         {
            OdbcDataReader rdr = odbcCmd.ExecuteReader();
            if (rdr.Read())
            {
               iIndex = (int)rdr.GetInt64(0);
               iSes = (int)rdr.GetInt64(1);
            }
            rdr.Close();
         }
         catch { }

         // Nothing moves when the target has no such row, because iIndex stays -1.
         if (iIndex >= 0)
         {
            szh = szh.Trim(new char[] { ',' });

            odbcCmd.CommandText = "DROP TABLE IF EXISTS bldtbl";
            Global.ExecuteNonQuery(odbcCmd);


            odbcCmd.CommandText = "CREATE TEMPORARY TABLE bldtbl (heatid BigInt(20) UNSIGNED NOT NULL DEFAULT 0,curord INTEGER(10) UNSIGNED NOT NULL DEFAULT 0)";
            Global.ExecuteNonQuery(odbcCmd);

            if (szh.Length > 0)
            {
               // Each id becomes its own VALUES tuple, so "0x1A,0x2B" becomes (0x1A),(0x2B).
               odbcCmd.CommandText = "INSERT INTO bldtbl (heatid) VALUES (" + szh.Replace(",", "),(") + ")";
               Global.ExecuteNonQuery(odbcCmd);

            }
            if (szg.Length > 0)
            {
               odbcCmd.CommandText = "INSERT INTO bldtbl SELECT cast(uidheat as signed), wcurord FROM dbheat WHERE uidgroup!=0 AND uidgroup in (" + szg.Trim(new char[] { ',' }) + ")";
               Global.ExecuteNonQuery(odbcCmd);

            }
            odbcCmd.CommandText = "UPDATE bldtbl, dbheat SET curord=wcurord WHERE heatid=uidheat";
            Global.ExecuteNonQuery(odbcCmd);

            // The moved rows are renumbered iIndex+1, iIndex+2 and so on in their current order,
            // with @t1 as a running counter.
            odbcCmd.CommandText = "SET @t1:=" + iIndex + ";";
            Global.ExecuteNonQuery(odbcCmd);

            odbcCmd.CommandText = "UPDATE bldtbl SET curord=@t1:=(@t1+1) ORDER BY curord";
            Global.ExecuteNonQuery(odbcCmd);

            odbcCmd.CommandText = "SELECT count(*) FROM bldtbl";
            // Every session row at or after iIndex is pushed down by the move count plus one. With
            // iIndex 10 and three moved heats, the moved rows become 11-13 and a row that was at
            // 10 becomes 14.
            odbcCmd.CommandText = "UPDATE dbheat SET wcurord=(wcurord+" + odbcCmd.ExecuteScalar().ToString() + "+1) WHERE wcurses=" + iSes + " AND wcurord>=" + iIndex;
            Global.ExecuteNonQuery(odbcCmd);

            //update empty moves as orignal data will be gone
            odbcCmd.CommandText = "UPDATE dbheat,bldtbl SET wcurord=curord, wcurses=" + iSes + " WHERE uidheat=heatid";
            // The moved rows take their new positions and the target's session, so this also moves
            // heats between sessions.
            Global.ExecuteNonQuery(odbcCmd);

            odbcCmd.CommandText = "DROP TABLE IF EXISTS bldtbl";
            Global.ExecuteNonQuery(odbcCmd);
         }

      }


      /// <summary>
      /// Loads the selected heats into listHeat, ordered by the low byte of their id. Only heats
      /// with frun exactly 1, ids above 16777215, uidheat&amp;142 nonzero and a low byte below 0x80
      /// are included. uidgroup is set to the literal 0 for every heat loaded, and m_cHeats ends as
      /// the number loaded.
      /// </summary>
      private void FillList()
      {
         OdbcCommand odbcCmd = new OdbcCommand("", GetOpenCon());
         OdbcDataReader rdr = null;

         m_cHeats = 0;
         if (szSelHeat.Value.Length > 3)
         {
            //sort selected 
            String szz = szSelHeat.Value;
            // Splitting "0x1A,0x2B," on x gives three parts, one more than the number of ids, so
            // the array always has room for every id.
            listHeat = new objHeat[szz.Split('x').Count()];

            odbcCmd.CommandText = "SELECT cast(uidheat as unsigned), 0, wccouples, wcurord, szDances FROM dbheat WHERE frun=1 AND uidheat in (" + szSelHeat.Value.Trim(new char[] { ',' }) + ") AND uidheat >16777215 AND uidheat&142!=0 AND uidheat&0xFF<0x80  ORDER BY uidheat&0xFF";
            rdr = odbcCmd.ExecuteReader();
            while (rdr.Read())
            {
               listHeat[m_cHeats] = new objHeat();
               // The id is cast to unsigned in SQL, so it is read as a decimal value.
               listHeat[m_cHeats].uidheat = (UInt64)rdr.GetDecimal(0);
               listHeat[m_cHeats].uidgroup = (UInt32)rdr.GetInt32(1);
               listHeat[m_cHeats].cCouples = (UInt32)rdr.GetInt32(2);
               listHeat[m_cHeats].wcurord = (UInt32)rdr.GetInt32(3);
               listHeat[m_cHeats].szDances = rdr.GetString(4);
               m_cHeats++;
            }
         }


      }


      /// <summary>
      /// Automatically groups the selected heats and places them after the target heat. Going
      /// through the heats in style order, each ungrouped base heat collects later heats of the
      /// same style whose couples share no competitor with the pool, up to a couple limit. Then, if
      /// there are several floors, each group's heats are spread across the floors. Finally, the
      /// grouped heats are renumbered contiguously, the entries' uidgp is set to the group id, and
      /// the schedule is recalculated.
      /// </summary>
      protected void QuickGroup()
      {
         String szx;

         String szh = szSelHeat.Value;
         String szt = EventTgt.Value;


         csty = 0;
         String szquery;

         objHeat hbase;
         UInt32 iIndex = 0;
         UInt32 iSes = 1;
         UInt32 igPool = 0;
         UInt32 igroup = 1;
         UInt32 iSplit = UInt32.Parse(cSplitFl.Value);


         // Missing selection or target is reported through szWarning, and the method returns
         // without changes.
         if (szh.Length < 3)
            szWarning.Value = "Select events to group/r/n";
         if (szt.Length == 0)
            szWarning.Value += "Destination must be hilited";

         if (szWarning.Value.Length > 0)
            return;

         OdbcCommand odbcCmd = new OdbcCommand("SELECT wcurord, wcurses, szJudges FROM dbheat WHERE uidheat= " + szt, GetOpenCon());
         OdbcDataReader rdr;

         try
         {
            rdr = odbcCmd.ExecuteReader();
            if (rdr.Read())
            {
               iIndex = (UInt32)rdr.GetInt64(0); //after last event in last session
               iSes = (UInt32)rdr.GetInt64(1);
               szx = rdr.GetString(2);
            }
            rdr.Close();
         }
         catch { }


         Global.SetCCouples("" + iSes);
         FillList();
         //szquery is the base query for checking if heats have the same couple
         szquery = "SELECT count(*) ";
         // The conflict query counts entry pairs in which any leader or follower of one heat also
         // dances, in either role, in the other heats. A count of 0 means no competitor would
         // appear twice.
         szquery += "FROM dbentry as xp1, dbentry as xp2 ";
         szquery += "WHERE (xp1.lidlead = xp2.lidlead OR xp1.lidfollow=xp2.lidfollow OR xp1.lidfollow = xp2.lidlead OR xp1.lidlead=xp2.lidfollow) AND ";


         // jround comes from the session row, whose uidheat equals the session number. The pool
         // limit is that value times the number of floors, so jround 6 with two floors allows 12
         // couples. saveLast is seven times the floors, and it caps how many heats one pool
         // checks.
         odbcCmd.CommandText = "SELECT iround FROM dbheat WHERE uidheat=" + iSes;
         UInt32 jround = (UInt32)int.Parse(odbcCmd.ExecuteScalar().ToString());
         //maximum # of couples on the floor in each split
         UInt32 iScaleC = jround * iSplit;

         //evaluate only a small number of heats in each grouping.
         UInt32 saveLast = iSplit * 7;

         //Get last group ID
         odbcCmd.CommandText = "SELECT MAX(uidgroup) FROM dbheat WHERE uidgroup<" + 65535;; 
         // Group ids continue from the largest below 65535 but start at no less than 255. A
         // maximum of 300 gives 301, and a maximum of 10 gives 255.
         igroup = (uint)(Int32.Parse(odbcCmd.ExecuteScalar().ToString())+1);
         if (igroup < 255) igroup = 255;

         igPool = igroup;

         if (m_cHeats != 0)
         {
            //assign group id to all similar heat
            UInt32 ustyl = (UInt32)listHeat[0].uidheat & 0xFF;
            //determine number of styles
            for (int tt=0; tt<m_cHeats; tt++)
            {
               // csty counts how many times the low byte changes along the sorted list, so three
               // styles give 2.
               UInt32 would = (UInt32)listHeat[tt].uidheat;
               if (ustyl != (would & 0xFF))
               {
                  ustyl = (would & 0xFF);
                  csty++;
               }
            }

            ustyl = (UInt32)listHeat[0].uidheat & 0xFF;
            try
            {
               //clear viability flag
               odbcCmd.CommandText = "UPDATE dbheat SET fflags=fflags&0x7FFFFFFF";
               // Bit 0x80000000 marks each heat this call groups. It is cleared on all rows here
               // and again at the end, and the final renumbering touches only marked rows.
               odbcCmd.ExecuteNonQuery();
               //Move the events out of our way...
               odbcCmd.CommandText = "UPDATE dbheat SET wcurord=wcurord+" + (m_cHeats  + 20) + " WHERE uidheat>" + 0xFF + " AND wcurord>" + iIndex + " AND wCurses=" + iSes;
               // Rows after the target are pushed down by the heat count plus 20, which leaves a
               // gap for the renumbering below.
               odbcCmd.ExecuteNonQuery();

               for (int it = 0; it < m_cHeats; it++)
               {
                  //get the heat that we are considering
                  hbase = listHeat[it];

                  UInt32 juidStyle = (UInt32)hbase.uidheat & 0xFF;

                  //check if style has changed
                  if (juidStyle != ustyl)
                  {
                     // Each new style starts from igPool, which is one higher than the previous
                     // style's start, so styles get interleaved ids.
                     igPool++;
                     igroup = igPool;
                     ustyl = juidStyle;
                  }
                  int jHeat = it + 1;


                  // Only ungrouped heats above 0xFFFFFF act as a pool base. A base with more than
                  // 7 couples is grouped alone and starts no pool.
                  if ((hbase.uidgroup == 0)&&(hbase.uidheat>0xFFFFFF))
                  {

                     //List of heats to check. 
                     String szqx = hbase.uidheat+"";



                     //We can pool several together assuming we don't find conflicting entries

                     //put a limit on number in a heat
                     if (hbase.cCouples > 7)
                     {
                        //Put this one alone
                        odbcCmd.CommandText = "UPDATE dbheat SET fflags=fflags|0x80000000, uidgroup=" + igroup+" WHERE uidgroup=0 AND uidheat=" +hbase.uidheat;
                        odbcCmd.ExecuteNonQuery();

                        listHeat[it].uidgroup = hbase.uidgroup = igroup;

                     }
                     else
                     {

                        // iCheck counts the heats in the pool, including the base. When the next
                        // heat is of a different style and the pool is still just the base, the
                        // base is grouped alone before the scan stops.
                        int iCheck = 1;
                        while (jHeat < m_cHeats)   //Heats to test against
                        {
                           objHeat testHeat = listHeat[jHeat];
                           if (((UInt32)testHeat.uidheat & 0xFF) != juidStyle)
                           {
                              if ((iCheck == 1) && (hbase.uidgroup == 0) && (testHeat.uidgroup == 0))
                              {
                                 //Put this one alone - and other standing alone
                                 odbcCmd.CommandText = "UPDATE dbheat SET fflags=fflags|0x80000000, uidgroup=" + igroup + " WHERE uidheat=" + hbase.uidheat;
                                 odbcCmd.ExecuteNonQuery();
                                 listHeat[it].uidgroup = hbase.uidgroup = igroup;

                              }
                              break;
                           }

                           //Next heats 
                           if (testHeat.uidgroup == 0)
                           {
                              //check for style compatible -
                              UInt32 nextGroupSize = (uint)testHeat.cCouples;
                              // A candidate joins only if it is ungrouped, has fewer than 8
                              // couples, has the same style, the pool holds fewer than saveLast
                              // heats, and the combined couples stay within iScaleC.
                              if (((nextGroupSize < 8) && (((UInt32)testHeat.uidheat & 0xFF) == juidStyle)) && ((iCheck < saveLast) && (hbase.cCouples + nextGroupSize <= iScaleC)))  //only do 7 check IDS
                              {
                                 //possible violations
                                 odbcCmd.CommandText = szquery + "xp1.uidht =" + testHeat.uidheat + " AND xp2.uidht IN (" + szqx + ")";
                                 // After a join, the candidate's id is appended to szqx, so later
                                 // candidates are checked against every heat already pooled.
                                 if (UInt32.Parse(odbcCmd.ExecuteScalar().ToString()) == 0)
                                 {
                                    hbase.cCouples += nextGroupSize;
                                    iCheck++;

                                    if (hbase.uidgroup == 0)
                                    {
                                       listHeat[it].uidgroup = hbase.uidgroup = igroup;
                                       odbcCmd.CommandText = "UPDATE dbheat SET fflags=fflags|0x80000000, uidgroup=" + igroup + " WHERE uidheat=" + hbase.uidheat; ;
                                       odbcCmd.ExecuteNonQuery();
                                    }

                                    odbcCmd.CommandText = "UPDATE dbheat SET fflags=fflags|0x80000000, uidgroup=" + igroup + " WHERE uidheat=" + testHeat.uidheat;
                                    odbcCmd.ExecuteNonQuery();
                                    listHeat[jHeat].uidgroup = testHeat.uidgroup = igroup;

                                    szqx += "," + testHeat.uidheat;

                                 }
                              }

                           }


                           jHeat++;
                        }


                        // After a pool, the id advances by csty+1. With csty 2, the first style's
                        // pools take 255, 258, 261 and so on, while the next style starts at 256.
                        igroup += (UInt32)(csty+1);
                     }
                  }
               }
            } catch(Exception e) {    Global.WriteSystemLog(e);  }
            
            //Split the heats amongst the available floors
            if (iSplit > 1)
            {
               // The list is reloaded so that the floor split works from the heats as currently
               // stored.
               FillList();

               UInt32 jheat = 0;
               while (jheat < m_cHeats)
               {
                  //assuming that all of the heats have same # of couples
                  UInt32 jcpl = 0;
                  UInt32 jcpl1 = 0;
                  UInt32 jcpl2 = 0;
                  UInt32 ichunk = 1; //
                  UInt32 jend = jheat; //last event for this group...
                  //Find the group size
                  for (UInt32 jr = jheat; jr < m_cHeats; jr++)
                  {
                     // Each run of adjacent entries with the same uidgroup is treated as one
                     // group, and its couples are summed into jcpl.
                     if (listHeat[jr].uidgroup != listHeat[jheat].uidgroup)
                        break;
                     jcpl += listHeat[jr].cCouples;
                     jend++;
                  }
                  //calculate the cutoff for next...
                  if (jcpl> jround)
                     jcpl2 = jcpl / iSplit;
                  else
                     jcpl2 = jround;

                  // Heats are given floor numbers in list order. The count moves to the next floor
                  // when the running total passes the cutoff, and it stops at the last floor. With
                  // four heats of 5 couples, two floors and jround 6, the total is 20 and the
                  // cutoff is 10, so the floors come out as 1, 1, 2, 2.
                  while (jheat < jend)
                  {
                     jcpl1 += listHeat[jheat].cCouples;
                     if (jcpl1 > jcpl2)
                     {
                        ichunk++;
                        if (ichunk >= iSplit)
                           ichunk = iSplit;
                        jcpl1 = 0;
                     }
                     // The floor number is shifted into bits 20-23 after the fheat.idFloor bits
                     // are cleared.
                     odbcCmd.CommandText = "UPDATE dbheat SET fflags=(fFlags&(~" + (UInt32)fheat.idFloor + "))|" + (ichunk<<20) + " WHERE uidheat=" + listHeat[jheat].uidheat;
                     odbcCmd.ExecuteNonQuery();

                     jheat++;
                  }
               }

            }




         }


         //all heats at this point have group id - adjust order so that they are contiguous
         odbcCmd.CommandText = "SET @t1:=" + iIndex;
         // The marked heats are renumbered from the target position by group, then floor bits,
         // then the id's top byte, then couples in descending order, so each group's heats become
         // contiguous.
         odbcCmd.ExecuteNonQuery();

         odbcCmd.CommandText = "UPDATE dbheat SET wcurord=(@t1:=(@t1+1)) WHERE frun!=0 AND fflags&0x80000000!=0 AND wcurses=" + iSes + " order by uidgroup, fflags&"+(UInt32)fheat.idFloor+", uidheat&0xFF000000, wccouples desc";
         odbcCmd.ExecuteNonQuery();

         //now events are moved around - we need to mark every entry (it is now based on groups...)
         odbcCmd.CommandText = "UPDATE dbentry SET uidgp=uidht";
         // Every entry's uidgp is reset to its own heat first, and the next statement overrides it
         // with the group id for grouped heats.
         odbcCmd.ExecuteNonQuery();

         //When couple not dancing in heat THEY ARE NOT COUNTED being in earlier heat: this query will always be checked - 
         //apply it to group at the end
         odbcCmd.CommandText = "UPDATE IGNORE dbentry, dbheat SET uidgp=uidgroup WHERE uidht=uidheat and uidgroup!=0";
         odbcCmd.ExecuteNonQuery();


         odbcCmd.CommandText = "UPDATE dbheat SET fflags=fflags&0x7FFFFFFF";
         odbcCmd.ExecuteNonQuery();
         // The viability marks are cleared before Global.SchedRecalc recalculates the target
         // session.
         Global.SchedRecalc(iSes);
         return;
         
      }

      /// <summary>
      /// Groups the selected heats with the target heat, which joins the target's group or a new
      /// one, and places them at the target's position. Heats of another style are dropped with a
      /// warning. Entry conflicts, too many couples or mixed dances are reported through szWarning.
      /// With several floors, the heats are also split across floors and reordered by floor.
      /// </summary>
      protected void GroupHeats()
      {
         String szh = szSelHeat.Value;
         String szt = EventTgt.Value;
         String szw;

         int iIndex = -1;
         int iGId = -1;
         int iSes = 1;
         int wStyle = 0;
         int iJudge = 0;

         szw = "";

         SetGlobals();

         UInt32 iSplit = uint.Parse(cSplitFl.Value);
         UInt32 ifloorMax = UInt32.Parse(ccFinal.Value);

         // The style is the 0xF0 bits of the heat id for ids above 0xFFFFFF and of the base id
         // otherwise. The target's heat number and judges are copied to every grouped heat.
         OdbcCommand odbcCmd = new OdbcCommand("SELECT wcurord, wcurses, uidgroup, if(uidheat>0xFFFFFF,uidheat&0xF0, uidbase&0xF0), wheatno, szJudges FROM dbheat WHERE uidheat=" + szt, odbcCon);
         try
         {
            OdbcDataReader rdr = odbcCmd.ExecuteReader();
            if (rdr.Read())
            {
               iIndex = (int)rdr.GetInt64(0); //after last event in last session
               iSes = (int)rdr.GetInt64(1);
               iGId = (int)rdr.GetInt64(2);
               wStyle = (int)rdr.GetInt64(3);
               iJudge = (int)rdr.GetInt64(4);
               szw = rdr.GetString(5);
            }
            rdr.Close();
         }
         catch { }

         if (iIndex >= 0)
         {

            // An ungrouped target gets a new group id, one past the largest existing uidgroup.
            if (iGId == 0)
            {
               odbcCmd.CommandText = "SELECT max(uidgroup)+1 FROM dbheat";
               iGId = int.Parse(odbcCmd.ExecuteScalar().ToString());
            }

            // The target id is appended to the selection, and the unique key on heatid with INSERT
            // IGNORE drops it if it is already selected.
            szh += szt;

            odbcCmd.CommandText = "DROP TABLE IF EXISTS bldtbl";
            Global.ExecuteNonQuery(odbcCmd);


            odbcCmd.CommandText = "CREATE TEMPORARY TABLE bldtbl (heatid BIGINT(20) UNSIGNED NOT NULL DEFAULT 0,curord INTEGER(10) UNSIGNED NOT NULL DEFAULT 0,ccpl INTEGER(10) UNSIGNED NOT NULL DEFAULT 0,szdnc VARCHAR(20) NOT NULL DEFAULT '', uidbs BIGINT(20) UNSIGNED NOT NULL DEFAULT 0,UNIQUE KEY uniquePr (heatid))";
            Global.ExecuteNonQuery(odbcCmd);

            if (szh.Length > 0)
            {
               odbcCmd.CommandText = "INSERT IGNORE INTO bldtbl (heatid) VALUES (" + szh.Replace(",", "),(") + ")";
               Global.ExecuteNonQuery(odbcCmd);

               odbcCmd.CommandText = "UPDATE bldtbl SET uidbs=heatid";
               Global.ExecuteNonQuery(odbcCmd);

               // For heat ids below 0xFFFFFF, the style check uses the base id instead of the heat
               // id.
               odbcCmd.CommandText = "UPDATE bldtbl, dbheat SET uidbs=uidbase WHERE heatid<0xFFFFFF AND heatid=uidheat";
               Global.ExecuteNonQuery(odbcCmd);


            }

            /* NEW ERROR TRAPPING - check styles as well. They would need to be same style */
            odbcCmd.CommandText = "DELETE FROM bldtbl WHERE uidbs&0xF0 != " + wStyle;
            // Any heat whose style bits differ from the target's is removed, and the number
            // removed decides whether the warning appears.
            if (Global.ExecuteNonQuery(odbcCmd) > 0)
               szWarning.Value += "Some events were not grouped. Verify:\n All events must be of same style\n\n";


            odbcCmd.CommandText = "SELECT count(distinct(heatid)) FROM bldtbl";

            int iCheck;
            iCheck = int.Parse(odbcCmd.ExecuteScalar().ToString());
            // Grouping happens only when at least two distinct heats remain.
            if (iCheck > 1)
            {

               try
               {
                  // Entries are moved to the group first. If any statement in this block throws,
                  // the catch restores each entry's uidgp to its heat's group or heat id and
                  // records the conflict warning.
                  odbcCmd.CommandText = "UPDATE dbentry, bldtbl SET uidgp=" + iGId + " WHERE uidht=heatid";
                  Global.ExecuteNonQuery(odbcCmd);

                  odbcCmd.CommandText = "UPDATE bldtbl, dbheat SET curord=wcurord, ccpl=wccouples, szdnc=szDances WHERE heatid=uidheat";
                  Global.ExecuteNonQuery(odbcCmd);

                  odbcCmd.CommandText = "SELECT sum(ccpl) FROM bldtbl";
                  UInt32 uCouples = UInt32.Parse(odbcCmd.ExecuteScalar().ToString());
                  UInt32 maxCouples = ifloorMax * iSplit;
                  // The couple warning compares the sum against ccFinal times the number of
                  // floors. With ccFinal 8 and two floors, 17 couples triggers it.
                  if (uCouples > maxCouples)
                  {
                     szWarning.Value += "WARNING: excessive number of couples on the floor " + uCouples + " > " + ifloorMax + " "+iSplit+"\n\n";

                  }

                  odbcCmd.CommandText = "SELECT count(distinct szdnc) FROM bldtbl";
                  if (int.Parse(odbcCmd.ExecuteScalar().ToString()) > 1)
                  {
                     szWarning.Value += "WARNING: Dances are mismatched - be sure order of dances will work for scrutineering pads\n\n";

                  }



                  odbcCmd.CommandText = "SET @t1:=" + iIndex + ";";
                  Global.ExecuteNonQuery(odbcCmd);

                  odbcCmd.CommandText = "UPDATE bldtbl SET curord=@t1:=(@t1+1) ORDER BY curord";
                  Global.ExecuteNonQuery(odbcCmd);
                  // This uses the same shifting as MoveHeats: with iIndex 10 and three heats, the
                  // heats become 11-13 and the rest of the session moves down by four.
                  odbcCmd.CommandText = "UPDATE dbheat SET wcurord=(wcurord+" + iCheck + "+1) WHERE wcurses=" + iSes + " AND wcurord>=" + iIndex;
                  Global.ExecuteNonQuery(odbcCmd);

                  // The grouped heats take their new positions, the session, the group id, the
                  // target's heat number and the target's judges.
                  odbcCmd.CommandText = "UPDATE dbheat,bldtbl SET wcurord=curord, wcurses=" + iSes + ", uidgroup=" + iGId + ", wheatno=" + iJudge + ", szJudges='"+szw+"' WHERE uidheat=heatid";
                  Global.ExecuteNonQuery(odbcCmd);
               }
               catch
               {
                  odbcCmd.CommandText = "UPDATE IGNORE dbentry, dbheat SET uidgp=IF(uidgroup=0,uidheat,uidgroup) WHERE uidht=uidheat";
                  Global.ExecuteNonQuery(odbcCmd);
                  szWarning.Value += "Entry Conflict in grouping: One or more competitors would be in same heat twice.\n\n";

               }
               odbcCmd.CommandText = "DROP TABLE IF EXISTS bldtbl";
               Global.ExecuteNonQuery(odbcCmd);

               // The floor split works like the one in QuickGroup but uses ccFinal as the cutoff.
               // Afterwards, the selected heats, without the target, are renumbered from iIndex+1
               // ordered by floor bits and then wcurord.
               if (iSplit > 1)
               {
                  FillList();
                  //assuming that all of the heats have same # of couples
                  UInt32 jheat = 0;
                  while (jheat < m_cHeats)
                  {
                     UInt32 jcpl = 0;
                     UInt32 jcpl1 = 0;
                     UInt32 jcpl2 = 0;
                     UInt32 ichunk = 1; //
                     UInt32 jend = jheat; //last event for this group...
                                          //Find the group size
                     for (UInt32 jr = jheat; jr < m_cHeats; jr++)
                     {
                        if (listHeat[jr].uidgroup != listHeat[jheat].uidgroup)
                           break;
                        jcpl += listHeat[jr].cCouples;
                        jend++;
                     }
                     //calculate the cutoff for next...
                     if (jcpl > ifloorMax)
                        jcpl2 = jcpl / iSplit;
                     else
                        jcpl2 = ifloorMax;

                     while (jheat < jend)
                     {
                        jcpl1 += listHeat[jheat].cCouples;
                        if (jcpl1 > jcpl2)
                        {
                           ichunk++;
                           if (ichunk >= iSplit)
                              ichunk = iSplit;
                           jcpl1 = 0;
                        }
                        odbcCmd.CommandText = "UPDATE dbheat SET fflags=(fFlags&(~" + (UInt32)fheat.idFloor + "))|" + (ichunk << 20) + " WHERE uidheat=" + listHeat[jheat].uidheat;
                        odbcCmd.ExecuteNonQuery();

                        jheat++;
                     }
                  }
                  odbcCmd.CommandText = "SET @t1:=" + iIndex + ";";
                  Global.ExecuteNonQuery(odbcCmd);

                  odbcCmd.CommandText = "UPDATE dbheat SET wcurord=@t1:=(@t1+1) WHERE uidheat IN (" + szSelHeat.Value.Trim(new char[] { ',' }) + ") ORDER BY (fFlags&(" + (UInt32)fheat.idFloor + ")), wcurord";
                  Global.ExecuteNonQuery(odbcCmd);

               }

            }
            else
               szWarning.Value += "Did not group single event\n\n";
         }

         EventArg.Value = "";

      }

      protected void UnGroupHeats()
      {
         OdbcCommand odbcCmd = new OdbcCommand("", odbcCon);

         // The selection is used in order of priority: selected heats first, then selected groups,
         // then the target taken as a group number. Each case clears the group id and floor bits
         // and points the entries back at their own heat.
         String szh = szSelHeat.Value.Trim(new char[] { ',' });
         String szt = EventTgt.Value;
         SetGlobals();
         String szg = szSelGrp.Value.Trim(new char[] { ',' });

         if (szh.Length > 0)
         {
            odbcCmd.CommandText = "UPDATE dbheat SET uidgroup=0, fflags=(fFlags&(~" + (UInt32)fheat.idFloor + ")) WHERE uidheat in (" + szh + ")";
            Global.ExecuteNonQuery(odbcCmd);

            odbcCmd.CommandText = "UPDATE dbentry SET uidgp=uidht WHERE uidht in (" + szh + ")";
            Global.ExecuteNonQuery(odbcCmd);
         }
         else if (szg.Length > 0)
         {
            odbcCmd.CommandText = "UPDATE dbheat SET uidgroup=0, fflags=(fFlags&(~" + (UInt32)fheat.idFloor + ")) WHERE uidgroup in (" + szg + ")";
            Global.ExecuteNonQuery(odbcCmd);

            odbcCmd.CommandText = "UPDATE dbentry SET uidgp=uidht WHERE uidgp in (" + szg + ")";
            Global.ExecuteNonQuery(odbcCmd);
         }
         else if (szt.Length > 0)
         {
            odbcCmd.CommandText = "UPDATE dbheat SET uidgroup=0, fflags=(fFlags&(~" + (UInt32)fheat.idFloor + ")) WHERE uidgroup=" + szt;
            Global.ExecuteNonQuery(odbcCmd);

            odbcCmd.CommandText = "UPDATE dbentry SET uidgp=uidht WHERE uidgp=" + szt;
            Global.ExecuteNonQuery(odbcCmd);
         }

      }

      /// <summary>
      /// Sets the floor number from the selector in bits 20-23 of the selected heats. If the number
      /// is not 0, each affected group is then renumbered from its first position, ordered by
      /// floor.
      /// </summary>
      protected void AssignFloor()
      {
         String szh = szSelHeat.Value;

         OdbcCommand odbcCmd = new OdbcCommand("", odbcCon);

         SetGlobals();
         szh = szh.Trim(new char[] { ',' });
         String szt = EventTgt.Value;
         if (szh.Length > 0)
         {
            try
            {
               // szSelGrp carries the floor number here, not a group list. None and Floor both
               // send 0, which clears the floor bits and skips the reordering. Any exception,
               // including a value that is not a byte, ends the method.
               byte t = byte.Parse(szSelGrp.Value);
               odbcCmd.CommandText = "UPDATE dbheat SET fflags=(fflags&0xFF0FFFFF)|(" + t + "<<20) WHERE uidheat IN (" + szh + ")";
               Global.ExecuteNonQuery(odbcCmd);
               //insert the group heats after current....
               //This part will pull heats to the top, but need to compare group id
               odbcCmd.CommandText = "SELECT uidgroup FROM dbheat WHERE uidheat in (" + szh  + ") order by wcurord";
               // Group ids are collected in schedule order, so a group with several selected heats
               // is renumbered once for each of them.
               OdbcDataReader rdr = odbcCmd.ExecuteReader();
               System.Collections.ArrayList items = new System.Collections.ArrayList();
               while ( rdr.Read())
               {
                  items.Add(rdr.GetString(0));
               }
               rdr.Close();
               if (t > 0)
               {
                  foreach (String grp in items)
                  {
                     if (grp != "0")
                     {
                        odbcCmd.CommandText = "SELECT min(wcurord)-1 FROM dbheat WHERE uidgroup =" + grp;
                        // @t1 starts one below the group's smallest wcurord, so the group keeps
                        // its starting position while its rows are ordered by floor bits.
                        odbcCmd.CommandText = "SET @t1:=" + odbcCmd.ExecuteScalar().ToString() + ";";
                        Global.ExecuteNonQuery(odbcCmd);

                        odbcCmd.CommandText = "UPDATE dbheat SET wcurord=(@t1:=(@t1+1)) WHERE uidgroup = " + grp + " ORDER BY uidgroup, (fflags&0x00F00000) ";
                        Global.ExecuteNonQuery(odbcCmd);
                     }
                  }
               }

            } catch {}
         }
      }

      /// <summary>
      /// Toggles the fheat.fPeoples flag on the target heat, so posting twice restores the original
      /// value.
      /// </summary>
      protected void Peoples()
      {
         OdbcCommand odbcCmd = new OdbcCommand("", odbcCon);
         odbcCmd.CommandText = "UPDATE dbheat SET fflags=fflags^"+(UInt32)fheat.fPeoples + " WHERE  uidheat=" + EventTgt.Value;
         Global.ExecuteNonQuery(odbcCmd);

      }
      /// <summary>
      /// Toggles the fheat.fOpenMark flag on the target heat.
      /// </summary>
      protected void OpenMark()
      {
         OdbcCommand odbcCmd = new OdbcCommand("", odbcCon);
         odbcCmd.CommandText = "UPDATE dbheat SET fflags=fflags^" + (UInt32)fheat.fOpenMark + " WHERE uidheat=" + EventTgt.Value;
         Global.ExecuteNonQuery(odbcCmd);
      }

      /// <summary>
      /// Expands heat szHid into one new row per round and dance, placed directly after it in the
      /// same session, and copies its couples into every row of the first round.
      /// </summary>
      protected void SplitEvent(String szHid)
      {
         OdbcCommand odbcCmd = new OdbcCommand("SELECT crounds FROM dbheat WHERE uidheat=0x" + szHid, odbcCon);
         // When crounds is 0, the round count is derived from the entry count. With 24 entries: 24
         // minus floor(24/6) is 20, 20/6 rounded up is 4, log2 of 4 is 2, plus 1 gives 3 rounds.
         // With 6 entries the result is 1 round.
         int iRounds = Int32.Parse(string.Concat("0",odbcCmd.ExecuteScalar()));
         if (iRounds == 0)
         {
            odbcCmd.CommandText = "SELECT count(*) FROM dbentry WHERE uidht=0x" + szHid;
            iRounds = Int32.Parse("0" + odbcCmd.ExecuteScalar().ToString());
            iRounds = (int)(Math.Ceiling(Math.Log(Math.Ceiling((iRounds - Math.Floor((double)iRounds / 6)) / 6), 2))) + 1;
         }


         // Rows of this base that were created earlier, still have frun below 2 and hold a single
         // dance are deleted, so splitting again replaces them.
         odbcCmd.CommandText = "DELETE FROM dbheat WHERE fRun<2 AND length(szDances)<2 AND uidBase=0x"+szHid;
         odbcCmd.ExecuteNonQuery();
         
         String szDances = "";
         String szJudges = "";
               
         int iWcurord = 0;
         int iWcurses=0;
         
         odbcCmd.CommandText = "SELECT cast(concat('$',szjudges,'$,',wcurses,',',wheatno,',',uidheat,',1') as char),szdances,wcurord, wcurses  FROM dbheat WHERE uidheat=0x"+szHid;
         OdbcDataReader rdr = odbcCmd.ExecuteReader();

         if (rdr.Read())
         {
            szJudges = rdr.GetString(0);
            // The $ markers become quotes, so the string reads 'judges',session,heatno,baseid,1
            // and fills the first five insert columns: szjudges, wcurses, wheatno, uidBase and
            // frun=1.
            szJudges = szJudges.Replace("$", "'");
            szDances = rdr.GetString(1);
            iWcurord = (int)rdr.GetInt64(2);
            iWcurses = (int)rdr.GetInt64(3);
         }

         rdr.Close();

         odbcCmd.CommandText = "SELECT MAX(uidheat) FROM dbheat WHERE uidheat>" + "131071" + " AND uidheat<" + "16777215";
         // New ids continue from the largest id between 131071 and 16777215. When there is none,
         // the concatenated "0" parses to 0, so the start is 1, which becomes 0x20000.
         Int64 iNext = Int64.Parse(string.Concat("0" , odbcCmd.ExecuteScalar())) + 1;

         // Later rows in the session are pushed down by (rounds+1) times the number of dances, so
         // three rounds of three dances move them by 12.
         odbcCmd.CommandText = "UPDATE dbheat SET wcurOrd=wcurord+" + (iRounds + 1) * szDances.Length + " WHERE wcurses=" + iWcurses + " AND wcurord >" + iWcurord;
         odbcCmd.ExecuteNonQuery();
         if (iNext == 1)
            iNext = 0x20000;
         
         iWcurord++;

         OdbcCommand odbcCmd2 = new OdbcCommand("", odbcCon);
         // Rounds are inserted from the highest down, with iround set to rounds minus one, down to
         // 0. Each dance gets its own row with a single-character szdances and consecutive ids and
         // positions.
         for (int ic = iRounds; ic > 0; ic--)
         {
            for (int jc = 0; jc < szDances.Length; jc++)
            {
               odbcCmd2.CommandText = "INSERT INTO dbheat (szjudges, wcurses, wheatno, uidBase, frun, wcurord, uidheat, szdances, iround, crounds) values (" + szJudges;
               odbcCmd2.CommandText += ","+iWcurord+","+iNext+",'" + szDances[jc] + "'," + (ic - 1) + "," + iRounds + ")";
               odbcCmd2.ExecuteNonQuery();
               // Any entries already stored under the new id are removed, and only the first round
               // inserted gets a copy of the original heat's couples.
               odbcCmd2.CommandText = "DELETE FROM DBENTRY WHERE uidht = " + iNext;
               odbcCmd2.ExecuteNonQuery();
               if (ic == iRounds)
               {
                  odbcCmd2.CommandText = "INSERT INTO dbentry (uidht, uidgp, lidlead, lidfollow, wcno, leown, fcheckin, szFormation, adjMarks) SELECT " + iNext + "," + iNext + ",lidlead, lidfollow, wcno, leown, fcheckin, szFormation, adjMarks FROM dbentry WHERE uidht=0x" + szHid;
                  odbcCmd2.ExecuteNonQuery();

               }
               iNext++;
               iWcurord++;

            }
         }
      }

      //set the run flag
      protected void ToggleActive()
      {
         // Clears bit 4096 and every higher frun bit on all heats outside the target and its
         // group, then toggles bit 4096 on the target heat, or on the whole group when it has one.
         // Afterwards, at most the target heat or its group carries the bit. Global.DCUpdate and
         // Global.LiveSentinalProcess are then called.
         OdbcCommand odbcCmd = new OdbcCommand("", odbcCon);
         odbcCmd.CommandText = "SELECT uidgroup FROM dbheat WHERE uidheat=" + EventTgt.Value;
         String grp = odbcCmd.ExecuteScalar().ToString();

         odbcCmd.CommandText = "UPDATE dbheat SET frun=frun&0xFFF WHERE uidheat!=" + EventTgt.Value + ((grp == "0") ? "" : " AND uidgroup!=" + grp);
         Global.ExecuteNonQuery(odbcCmd);
         if (grp == "0")
         {
            odbcCmd.CommandText = "UPDATE dbheat SET frun=frun^4096 WHERE uidheat=" + EventTgt.Value;
            Global.ExecuteNonQuery(odbcCmd);
         }
         else
         {
            odbcCmd.CommandText = "UPDATE dbheat SET frun=frun^4096 WHERE uidgroup=" + grp;
            Global.ExecuteNonQuery(odbcCmd);
         }
         Global.DCUpdate("active", EventTgt.Value);

         Global.LiveSentinalProcess();

      }

      /// <summary>
      /// Resets the target heat to frun 1 with both times at 0, and clears marks, places and notes
      /// from its entries.
      /// </summary>
      protected void ClearMarks()
      {
         OdbcCommand odbcCmd = new OdbcCommand("", odbcCon);
         odbcCmd.CommandText = "UPDATE dbheat SET frun=1, etime=0, stime=0 WHERE uidheat=" + EventTgt.Value;
         Global.ExecuteNonQuery(odbcCmd);
         odbcCmd.CommandText = "UPDATE dbentry SET adjmarks='', iPlace=0, sznotes='' WHERE uidht=" + EventTgt.Value;
         Global.ExecuteNonQuery(odbcCmd);

      }

      /// <summary>
      /// Resets start and end times and copies llocktime into ltime for every heat above
      /// idRange.Segments with frun below 2, and for the target heat as well.
      /// </summary>
      protected void ClearTime()
      {
         OdbcCommand odbcCmd = new OdbcCommand("", odbcCon);
         odbcCmd.CommandText = "UPDATE dbheat SET stime=0, ltime=llocktime, etime=0 WHERE (frun<2 and uidheat>" + idRange.Segments + ") OR uidheat=" + EventTgt.Value;
         Global.ExecuteNonQuery(odbcCmd);

      }


      /// <summary>
      /// Builds a combined result heat from the finished results of the selected heats and all
      /// heats sharing their base ids. It keeps only the couples placed in every result, ranks them
      /// per dance from their recorded scores, and stores those ranks as the entries' adjMarks.
      /// </summary>
      protected void CombineResults()
      {
         String szh = szSelHeat.Value;
         String szt = "";
         String szw = "";
         Int64 hid = 0;
         int iCT = 0;
         String szq;


         OdbcCommand odbcCmd = new OdbcCommand("", odbcCon);
         SetGlobals();
         szh = szh.Trim(new char[] { ',' });
         if (szh.Length > 0)
         {
            //get list of heat id's selected
            odbcCmd.CommandText = "SELECT distinct(if(uidbase>uidheat, hex(uidbase),hex(uidheat))) FROM dbheat WHERE uidheat IN (" + szh + ")";
            // Each selected heat is reduced to the larger of its base id and its own id, and only
            // hex strings longer than six characters are kept.
            OdbcDataReader rdr = odbcCmd.ExecuteReader();
            while (rdr.Read())
            {
               if (rdr.GetString(0).Length > 6)
                  szt = szt + "0x" + rdr.GetString(0) + ",";

            }
            rdr.Close();
            szt = szt.Trim(new char[] { ',' });

            // All heats below 0xFFFFFF that have one of those bases are added, ordered by dances.
            odbcCmd.CommandText = "SELECT distinct hex(uidheat) FROM dbheat WHERE uidbase IN (" + szt + ") AND uidheat<0xFFFFFF order by szdances";
            szh = "";
            rdr = odbcCmd.ExecuteReader();
            while (rdr.Read())
            {
               szh = szh + "0x" + rdr.GetString(0) + ",";
            }
            rdr.Close();


            //szt = Base IDs
            //szh = all events

            odbcCmd.CommandText = "SELECT distinct cast(if(uidbase>uidheat,uidbase,uidheat) as signed) as hid, szdances FROM dbheat WHERE uidheat IN (" + szh + szt + ") AND (fRun>1 && (fRun!=3)) ORDER BY szDances ";
            // Only results with frun above 1 and not equal to 3 count. iCT is the number of such
            // rows, and szw joins their dance strings, so iLen is the total number of dance
            // characters.
            rdr = odbcCmd.ExecuteReader();
            szWarning.Value = "";
            iCT = 0;
            while (rdr.Read())
            {
               szw += rdr.GetString(1);
               // The new id uses the last row's low 24 bits under 0xEE. For 0x3412A1 this gives
               // 0xEE3412A1, and because bits 0xF0 are 0xA0 and the low byte is not 97, the low
               // byte becomes 113, giving 0xEE341271.
               hid = 0xEE000000 | (rdr.GetInt64(0) & 0xFFFFFF);
               iCT++;
            }
            rdr.Close();

            int iLen = szw.Length;
            if (((hid & 0xF0) < 48) || ((hid & 0xFF) == 97))
               hid = ((hid & 0xFFFFFF00) | 97);
            else
               hid = ((hid & 0xFFFFFF00) | 113);


            //clear any old entries in dbheat and dbentry
            odbcCmd.CommandText = "DELETE FROM dbheat WHERE uidheat="+hid;
            odbcCmd.ExecuteNonQuery();



            // frun is 2 to the power iLen+2, minus 3, so three dances give 29. The heat is placed
            // at the target's session with wcurord one below the target's, or at session 1 with
            // position 0 when the target is not found.
            szq = "INSERT IGNORE INTO dbheat (fRun, szjudges, uidheat, szdances, wcurses, wcurord) VALUES (" + (Math.Pow(2, iLen + 2) - 3) + ",'10'," + hid + ",'" + szw + "',";
            odbcCmd.CommandText = "SELECT concat (wcurses,',', wcurord-1,')') from dbheat WHERE uidheat = " + EventTgt.Value;
            rdr = odbcCmd.ExecuteReader();
            if (rdr.Read())
               szq += rdr.GetString(0);
            else
               szq += "1,0)";
            rdr.Close();
            odbcCmd.CommandText = szq;
            odbcCmd.ExecuteNonQuery();

            odbcCmd.CommandText = "DELETE FROM dbentry WHERE uidht=" + hid;
            odbcCmd.ExecuteNonQuery();

            odbcCmd.CommandText = "SELECT if(uidbase>uidheat, hex(uidbase),hex(uidheat)) as hid, wcno, lidlead, lidfollow, cast(concat(REPLACE(REPLACE(dbentry.sznotes,', R10',''),', R11',''),',') as char), iplace, szdances FROM dbentry, dbheat WHERE uidht IN (" + szh + szt + ") AND iPlace>0 AND uidht=uidheat order by szdances, hid ";

            // One row is read per placed couple per result. Multi-dance results contribute their
            // notes with the R10 and R11 markers removed, and single-dance results contribute
            // their place, each followed by a comma.
            rdr = odbcCmd.ExecuteReader();
            OdbcCommand odbcs1 = new OdbcCommand("", odbcCon);
            OdbcCommand odbcs2 = new OdbcCommand("", odbcCon);


            // New entries start with fCheckin 7 and iplace 1. Here iplace counts how many results
            // the couple has appeared in.
            szq = "INSERT INTO dbentry (uidht, uidgp, fCheckin, iplace, szFormation, adjmarks, wcno, lidlead, lidfollow, sznotes) VALUES (" + hid + "," + hid + ",7,1,'','',";

            while (rdr.Read())
            {
               odbcs1.CommandText = szq + rdr.GetInt32(1) + "," + rdr.GetInt64(2) + "," + rdr.GetInt64(3) ;
               odbcs2.CommandText = "UPDATE dbentry SET iplace=iplace+1, sznotes=concat(sznotes,' ";
               if (rdr.GetString(6).Length > 1)
               {
                  odbcs1.CommandText = odbcs1.CommandText + ",'" + rdr.GetString(4) + "')";
                  odbcs2.CommandText = odbcs2.CommandText + rdr.GetString(4) + "')";
               }
               else
               {

                  odbcs1.CommandText += ",'" + rdr.GetInt64(5) + ",')";
                  odbcs2.CommandText += rdr.GetInt64(5) + ",')";
               }

               odbcs2.CommandText += " WHERE uidht=" + hid + " AND lidlead=" + rdr.GetInt64(2) + " AND lidfollow=" + rdr.GetInt64(3);

               // If inserting the couple throws, the existing row is updated instead: iplace goes
               // up by one and this result's values are appended to sznotes.
               try
               {
                  odbcs1.ExecuteNonQuery();
               }
               catch
               {
                  odbcs2.ExecuteNonQuery();
               }
            }
            rdr.Close(); 

            //clear the extra entries
            odbcCmd.CommandText = "DELETE FROM dbentry WHERE uidht=" + hid + " AND iPlace<" + iCT;
            // Couples seen in fewer than iCT results are removed. With three results, a couple
            // placed in only two of them is dropped.
            odbcCmd.ExecuteNonQuery();

            odbcCmd.CommandText = "SELECT count(*) FROM dbentry  WHERE uidht=" + hid;
            int iComp = int.Parse(odbcCmd.ExecuteScalar().ToString());
            // Row 0 of iPoints holds couple numbers and rows 1 to iLen hold scores times ten, one
            // column per couple.
            int[][] iPoints = new int[iLen + 3][];
            for (int itx = 0; itx < iLen + 3; itx++)
               iPoints[itx] = new int[iComp];


            //Important to keep stuff the same as stored in the database - and allow judges to see what crosses they got..
            odbcCmd.CommandText = "SELECT wcno, sznotes FROM dbentry WHERE uidht = " + hid + " ORDER BY wcno";
            rdr = odbcCmd.ExecuteReader();
            int jt = 0;
            while (rdr.Read())
            {
               String szs = rdr.GetString(1) + " ";
               // Empty fields between commas count as 0. The trailing space keeps the last field
               // followed by a comma and text, so "2,1.5,3, " yields 20, 15 and 30.
               szs = szs.Replace(",,", ",0,");
               iPoints[0][jt] = (int)rdr.GetInt64(0);
               for (int it = 0; it < iLen; it++)
               {
                  String szt1 = szs.Substring(0, szs.IndexOf(','));
                  iPoints[it + 1][jt] = (int)(float.Parse(szt1) * 10);
                  szs = szs.Substring(szs.IndexOf(',', 1) + 1);

               }

               jt++;
            }
            rdr.Close();
            int jVal = 0;
            int iPrev = 0;
            for (int jReplace = 1; jReplace <= iLen; jReplace++)
            {
               // Sorting a dance's scores carries the couple numbers along. Equal scores share a
               // rank, and the next rank skips ahead, so scores 10, 20, 20, 30 become ranks 1, 2,
               // 2, 4.
               Array.Sort(iPoints[jReplace], iPoints[0]);
               iPrev = iPoints[jReplace][0];
               jVal = 1;

               for (int ic = 0; ic < iComp; ic++)
               {
                  if (iPoints[jReplace][ic] != iPrev)
                     jVal = ic + 1;
                  iPrev = iPoints[jReplace][ic];
                  iPoints[jReplace][ic] = jVal;
               }

               // Sorting back by couple number restores the order read with ORDER BY wcno, so row
               // 0 and the other dance rows stay aligned.
               Array.Sort(iPoints[0], iPoints[jReplace]);
            }


            String sq1 = "UPDATE dbentry SET iPlace=0, sznotes='', adjMarks='";
            for (int ic = 0; ic < iComp; ic++)
            {
               String sq0 = "";
               for (int ie = 1; ie <= iLen; ie++)
               {
                  // Each rank becomes one character starting from '0', so rank 3 is stored as '3',
                  // one character per dance in order.
                  sq0 += ((char)(48 + (byte)iPoints[ie][ic])).ToString();
               }
               odbcCmd.CommandText = sq1 + sq0 + "' WHERE uidht = " + hid + " AND wcno=" + iPoints[0][ic];
               odbcCmd.ExecuteNonQuery();
            }

         }


      }

      /// <summary>
      /// Toggles frun bit 0x2 on the selected heats, or on every heat in the selected groups when
      /// no heats are selected. ShowSession hides heats with that bit set unless the finished rows
      /// are being shown.
      /// </summary>
      protected void FinishHeats()
      {
         String szh = szSelHeat.Value;
         String szg = szSelGrp.Value;

         OdbcCommand odbcCmd = new OdbcCommand("", odbcCon);
         SetGlobals();
         szh = szh.Trim(new char[] { ',' });
         szg = szg.Trim(new char[] { ',' });
         if (szh.Length > 0)
         {
            odbcCmd.CommandText = "UPDATE dbheat SET frun=frun^0x2 WHERE uidheat IN (" + szh + ")";
            Global.ExecuteNonQuery(odbcCmd);

         }
         else if (szg.Length > 0)
         {
            odbcCmd.CommandText = "UPDATE dbheat SET frun=frun^0x2 WHERE uidgroup IN (" + szg + ")";
            Global.ExecuteNonQuery(odbcCmd);
         }
      }
   }
}
