/*
 * Shows the details of one heat, named by the hex id in the hid query value, as a table of recall
 * numbers, couple counts and per-dance cells. On the first request Page_Load reads one dbheat row,
 * then, when needed, the current dance from evtstatus and several counts from dbentry. All of
 * these run through one command on the connection that GetOpenCon caches in odbcCon, and
 * Page_Unload closes that connection. The dance cells are built from the seeding string and a
 * number map derived from the heat, with the current dance and dropped dances marked by CSS class.
 */
using System;
using System.Data;
using System.Data.Odbc;
using System.Globalization;
using System.Text.RegularExpressions;
using System.Web.UI;
using System.Web.UI.WebControls;

namespace Onsite_Server
{
    public class EventDetails : System.Web.UI.Page
    {
        OdbcConnection odbcCon;

        protected System.Web.UI.HtmlControls.HtmlHead Head1;
        protected System.Web.UI.HtmlControls.HtmlForm detForm;
        protected Label lblTitle;
        protected Table tblInfo;
        protected TableRow rowCouples;
        protected TableHeaderCell lCplOnd;
        protected TableCell cCplOnd;
        protected TableHeaderCell lCplReg;
        protected TableCell cCplReg;
        protected TableHeaderCell lCplTot;
        protected TableCell cCplTot;
        protected TableHeaderCell lcEvt;
        protected TableCell lblcEvent;
        protected TableHeaderCell cellScholarship;
        protected TableCell judgeCell;
        protected TableRow rowRecall;
        protected Label lblRecall;
        protected Label lblHeats;
        protected Label lblRotate;
        protected HiddenField heatId;

        /// <summary>
        /// Reuses the cached connection while it is open; otherwise closes any stale one, takes a
        /// new one from Global.conEvent and opens it. If opening fails, Response.Redirect ends the
        /// request, so the caller does not go on with an unopened connection.
        /// </summary>
        OdbcConnection GetOpenCon()
        {
            if (null == odbcCon || odbcCon.State != System.Data.ConnectionState.Open)
            {
                if (null != odbcCon) odbcCon.Close();
                odbcCon = Global.conEvent();
                try
                {
                    odbcCon.Open();
                }
                catch
                {
                    Response.Redirect("../default.aspx");
                }
            }
            return odbcCon;
        }

        /// <summary>
        /// Commands made on the cached connection are not disposed, so this close is what releases
        /// it at the end of each request.
        /// </summary>
        protected void Page_Unload(object sender, EventArgs e)
        {
            if (null != odbcCon) odbcCon.Close();
        }

        protected void Page_Load(object sender, EventArgs e)
        {
            string hid;
            heatId.Value = hid = Request.QueryString["hid"];

            // The value "0" hides the table and returns before any query runs.
            if ("0" == hid) // all-685                              // mix display
            {
                tblInfo.Visible = false;
                return;
            }
            tblInfo.Visible = true;
            if (!IsPostBack)
            {
                OdbcCommand odbC = new OdbcCommand("", GetOpenCon()); // no way to dispose, closed when page ends
                tblInfo.Attributes.Add("cellpadding", "1px");
                tblInfo.Attributes.Add("cellspacing", "0px");

                rowRecall.Visible = false;
                rowCouples.Visible = false;
                cellScholarship.Text = ""; // "Blank" - no event scholarship

                OdbcDataReader odbR;

                string cpl = "";
                string sql = "";
                ulong charmap = 0;
                string svDance = "";
                string heatNo = "";
                string seedDances = "";
                uint fHeat = 0;

                // The id is pasted into the SQL as a 0x literal, so anything other than one or
                // more hex digits, including an empty value, returns with the optional rows still
                // hidden.
                if (!Regex.IsMatch(hid, "^[0-9A-Fa-f]+$")) return; // heat id must be hex

                // Ids longer than six hex digits also join mpbid_sty on their low byte, so
                // 1A2B3C4D matches bid 0x4D, and column 12 becomes szLabel; shorter ids get an
                // empty string there. Both queries return the same 14 columns in the same order,
                // which the reader uses by index.
                if (hid.Length > 6)  // all-785                          // mix dispaly only, no floor/group parent
                {
                    odbC.CommandText = "SELECT " +
                        "wcRecall, wcflight, fRotate, szJudges, frun, szdances, iround, length(szprizeval),crounds, " +
                        "cast(uidbase as unsigned), uidgroup, cast(hex(uidheat) as char), szLabel, wheatno " +
                        "FROM dbheat, mpbid_sty WHERE uidheat=0x" + hid + " AND bid=uidheat&0xFF";
                }
                else // normal all-812
                {
                    odbC.CommandText = "SELECT " +
                        "wcRecall, wcflight, fRotate, szJudges, frun, szdances, iround, length(szprizeval),crounds, " +
                        "cast(uidbase as unsigned), uidgroup, cast(hex(uidheat) as char), '', wheatno " +
                        "FROM dbheat WHERE uidheat=0x" + hid;
                }

                // Columns by index: 0 wcRecall, 1 wcflight, 2 fRotate, 3 szJudges, 4 frun, 5
                // szdances, 6 iround, 7 prize text length, 9 uidbase, 10 uidgroup, 11 heat id in
                // hex, 12 label, 13 wheatno. With no row, every value below keeps its default, and
                // neither counts nor dance cells are produced.
                odbR = odbC.ExecuteReader(CommandBehavior.SingleRow);
                if (odbR.Read())
                {
                    lblTitle.Text = '[' + odbR.GetString(13) + "] " + Server.HtmlEncode(Request.QueryString["szEvTitle"]);

                    // Counts default to the entries of this heat; the couples row appears only for
                    // ids longer than four hex digits, which matches the count condition below.
                    cpl = "uidht=0x" + hid;
                    rowCouples.Visible = hid.Length > 4;
                    String j = odbR.GetString(3);
                    // A round number above zero shows the recall row instead. Only without rounds
                    // does a positive uidgroup widen the filter to the parent group, so the
                    // distinct-heat count in sql then covers that whole group.
                    if (odbR.GetInt64(6) > 0) // has recall
                    {
                        rowRecall.Visible = true;
                        lblHeats.Text = "" + odbR.GetInt64(1);
                        lblRecall.Text = "" + odbR.GetInt64(0);
                        lblRotate.Visible = odbR.GetInt64(2) > 0;
                    }
                    else if (odbR.GetInt64(10) > 0) // have parent
                    {
                        cpl = "uidgp=" + odbR.GetInt64(10); // parent
                    }
                    sql = "SELECT count(distinct(uidht)) FROM dbentry WHERE " + cpl;

                    if (Convert.ToInt64(odbR.GetValue(7)) > 0) // has prize
                    {
                        cellScholarship.Text = "$$$$";
                    }
                    // heatNo takes column 12, the label, which is empty for short ids; svDance
                    // takes the heat id as hex text.
                    heatNo = odbR.GetString(12);
                    svDance = odbR.GetString(11);
                    // Ids of up to six hex digits take the map from uidbase. Longer ones use the
                    // heat id itself, so 1A2B3C4D gives 0x1A2B3C4D, which is above 0xFFFFFF and
                    // enables the dance cells below.
                    if (svDance.Length < 7)
                    {
                        charmap = (ulong)odbR.GetDecimal(9); // decimal can't cast directly to ulong
                    }
                    else
                    {
                        charmap = ulong.Parse(svDance, NumberStyles.HexNumber);
                    }
                    seedDances = odbR.GetString(5); // dances in seeding
                    fHeat = (uint)odbR.GetInt64(4);
                }
                odbR.Close();

                int i = -1;
                // Only an active heat, whose frun has bit 0x1000 set, looks up its current dance;
                // otherwise i stays -1 and no cell gets the awarding style. The parameter is
                // cleared because the later count queries have no markers.
                if (0 < (fHeat & (uint)fheat.fActive))
                {
                    odbC.CommandText = "SELECT iDance FROM evtstatus WHERE szHeatId=?";
                    odbC.Parameters.AddWithValue("hid", svDance);
                    odbR = odbC.ExecuteReader(CommandBehavior.SingleResult);
                    if (odbR.Read())
                    {
                        i = odbR.GetInt32(0); // iDance;
                    }
                    odbR.Close();
                    odbC.Parameters.Clear();
                }
                // Keeps bits 2 to 11, shifted down so that bit n now flags dance n. For frun
                // 0x1014 this gives 0x5, marking dances 0 and 2 as off the floor; the active bit
                // is removed by the mask.
                fHeat = (fHeat & 0xFFF) >> 2; //drop, nosync, rotate, andsofortu ==> on floor, infArea, fSkl, fAge, fMax

                // Counts total entries, checked-in entries (fCheckin above zero) and entries with
                // fCheckin of at least 4, the last two excluding those with the fScr bit set.
                // These run only after a heat row was found, since cpl is otherwise empty.
                if (cpl.Length > 0 && hid.Length > 4) // do heat count estimation,  heat must not be distinct count
                {
                    odbC.CommandText = "SELECT count(*) FROM dbentry WHERE " + cpl;
                    cCplTot.Text = odbC.ExecuteScalar().ToString();
                    odbC.CommandText = "SELECT count(*) FROM dbentry WHERE fCheckin>0 AND fCheckin&" + (uint)fEntry.fScr + "=0 AND " + cpl;
                    cCplReg.Text = odbC.ExecuteScalar().ToString();
                    odbC.CommandText = "SELECT count(*) FROM dbentry WHERE fCheckin>=4 AND fCheckin&" + ((uint)fEntry.fScr) + "=0 AND " + cpl;
                    cCplOnd.Text = odbC.ExecuteScalar().ToString();
                    if (sql.Length > 0)
                    {
                        odbC.CommandText = sql;
                        lblcEvent.Text = odbC.ExecuteScalar().ToString();
                    }
                }

                TableRow row;
                TableCell cell;
                int j2 = 0;

                // Without a seeding string, one centred cell spanning ten columns shows the label,
                // and the page build ends here.
                if (seedDances.Length == 0 && charmap > 0xffffff) // have no dance seeding, for all dances
                {
                    row = new TableRow(); cell = new TableCell();
                    cell.HorizontalAlign = HorizontalAlign.Center;
                    cell.Text = heatNo;
                    cell.ColumnSpan = 10; // max is 10 dances for now
                    row.Cells.Add(cell);
                    tblInfo.Rows.Add(row);
                    return;
                }
                // Adds one two-column cell per seeding character. The row breaks before index 5,
                // so dances 0 to 4 fill the first row and the rest a second. A map of 0xFFFFFF or
                // less draws no dance cells.
                if (charmap > 0xffffff) // have seeding dances, not ballroom all dances
                {
                    row = new TableRow(); j2 = 0;

                    for (; j2 < seedDances.Length; j2++)
                    {
                        if (5 == j2) { tblInfo.Rows.Add(row); row = new TableRow(); } // new row on 6 dances

                        // Only the low 32 bits of the map are passed.
                        string szDisp = Global.chDanceToStr(seedDances[j2], (uint)charmap);// read individual dance seeding string

                        cell = new TableCell();
                        cell.ColumnSpan = 2;
                        // When both apply, the current dance's style takes precedence over the
                        // dropped style.
                        if (j2 == i) // awarding dance display yellow
                        {
                            cell.CssClass = "tdA"; // Toward Awarding
                        }
                        else if (1 == (fHeat >> j2 & 1)) // off floor
                        {
                            cell.CssClass = "tdD"; // Drop;
                        }
                        cell.HorizontalAlign = HorizontalAlign.Left;
                        cell.Wrap = false; //no wrapping
                        cell.Style.Add("text-align", "left"); // 4.0
                        cell.Text = szDisp;
                        row.Cells.Add(cell);
                    }
                    tblInfo.Rows.Add(row);
                }
            }
        }
    }
}
