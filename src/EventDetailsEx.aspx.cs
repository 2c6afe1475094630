/*
 * Shows and edits one heat's details, keyed by a hex heat id from the query string. That id is
 * filtered to hex digits and then written after 0x into each SQL statement. Page_Load opens the
 * shared ODBC connection and, on a postback, toggles a dance-finished bit. It then reads the heat
 * row and fills in entry counts, recall settings and a row of dance radio buttons. The button
 * handlers run after Page_Load on the same connection. btnSetRecall builds per-couple rotation
 * codes with the nested comparers and writes them to entries, while RemoveEmpty and MakeFinal
 * change heat rows and raise the RefreshList flag.
 */
using System;
using System.Data;
using System.Collections;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;
using System.Data.Odbc;

namespace Onsite_Server
{
    public partial class EventDetailsEx : System.Web.UI.Page
    {
        /// <summary>
        /// Shared by the handlers of one request: Page_Load opens it through GetOpenCon before any
        /// button handler runs, and Page_Unload closes it.
        /// </summary>
        OdbcConnection odbcCon;
        /// <summary>
        /// Builds one code per registered couple holding its heat number for five rounds, two
        /// decimal digits per round with round 0 lowest. Example without rotation, noHeat=2 and 3
        /// couples: round 0 gives 1,2,1, and after five rounds the codes are 101010101, 202020202,
        /// 101010101. The codes are then written onto checked-in entries in wcno order, and the
        /// heat's flight, recall and rotate settings are stored.
        /// </summary>
        protected void btnSetRecall(Object sender, EventArgs e)
        {
            IComparer ics = new AscendSort();
            IComparer cs = new FirstSort();
            IComparer rds = new RandSort();
            Random rd = new Random();

            string szHeat = heatId.Value;
            int noHeat = int.Parse(editHeats.Text);
            int recall = int.Parse(editRecall.Text);
            int noCouple = int.Parse(cCplReg.Text);
            uint inc, place = 1;
            uint[] couples = new uint[noCouple];
            OdbcCommand odbcUp;

            // When noHeat is zero or less the loop is skipped and every code stays 0.
            if (noHeat > 0) for (int i = 0; i < 5; ++i)
            {
                // With rotation each round starts at a random heat between 1 and noHeat, so
                // couples are not dealt into the same heats every round.
                if (chkRotate.Checked) inc = (uint)rd.Next(noHeat) + 1; else inc = 1;
                for (int j = 0; j < noCouple; ++j, ++inc)
                {
                    // Wraps the heat number back to 1 after noHeat so couples are dealt
                    // round-robin.
                    if (inc > noHeat) inc = 1;
                    couples[j] += inc * place;
                } // end of for
                // Sorting ascending after each round reorders couples by their codes so far, so
                // the next round's deal follows that order rather than the original slot order.
                if (chkRotate.Checked) Array.Sort(couples, ics);
                place *= 100; //100x than previous round
            } // end of for

            // The final order decides which entry gets which code: random with rotation, otherwise
            // by the round-0 heat number (value % 100).
            if (chkRotate.Checked)
                Array.Sort(couples, rds);
            else
                Array.Sort(couples, cs);

            // Disable all assigned couples
            odbcUp = new OdbcCommand("UPDATE dbentry SET lrotation=0 WHERE uidht=0x" + szHeat, odbcCon);
            // Clearing first is needed because each later update only picks entries whose
            // lRotation is still 0.
            Global.ExecuteNonQuery(odbcUp);
            for (int j = 0; j < noCouple; ++j)
            {
                // Each statement gives the code to the single lowest-wcno entry that is checked
                // in, has bit 0x10 of fCheckin clear and is still unassigned; this filter matches
                // the count in cCplReg that sized the array, and updates beyond the eligible
                // entries change nothing.
                odbcUp.CommandText = "UPDATE dbentry SET lrotation=" + couples[j] + " WHERE uidht=0x" + szHeat + " AND lRotation=0 AND fCheckin>0 AND fCheckin&0x10=0 ORDER BY wcno LIMIT 1";
                Global.ExecuteNonQuery(odbcUp);
            }
            //preset the information
            odbcUp.CommandText = "UPDATE dbheat SET wcFlight=" + noHeat +
                ", wcRecall=" + recall +
                ", frotate=" + (chkRotate.Checked ? noHeat : 0) +
                " WHERE uidheat=0x" + szHeat;
            // frotate stores the heat count when rotating and 0 otherwise; Page_Load reads any
            // value above 0 back as the rotate checkbox.
            Global.ExecuteNonQuery(odbcUp);
        }

        /// <summary>
        /// Sets frun to 0 only for a heat with no rounds and no couples; similar conditions make
        /// Page_Load show the row that offers this action.
        /// </summary>
        protected void RemoveEmpty(Object sender, EventArgs e)
        {
            Global.ExecuteNonQuery(new OdbcCommand("UPDATE dbheat set frun=0 WHERE uidheat=0x" + heatId.Value + " AND iround=0 AND cRounds=0 AND wccouples=0", odbcCon));
            // Refresh the list
            RefreshList.Value = "YES";
        }

        /// <summary>
        /// Turns a heat on the first of two rounds into a final: the update matches only when none
        /// of frun bits 2 to 11 (the per-dance finished flags) are set, iround is 1, crounds is 2
        /// and the id is above 0xFFFFFF.
        /// </summary>
        protected void MakeFinal(Object sender, EventArgs e)
        {
            OdbcCommand odbcUp = new OdbcCommand("UPDATE dbheat SET iRound=0, cRounds=0, wcRecall=0, wcFlight=0, frotate=0 WHERE uidheat=0x" + heatId.Value +
                " AND fRun&0xFFC=0 AND iround=1 AND crounds=2 AND uidheat>16777215 ", odbcCon);
            // Rows whose uidbase is this heat and whose id is below 16777215 are deleted only
            // after the update matched, so a heat that fails the checks keeps them.
            if (Global.ExecuteNonQuery(odbcUp) > 0)
            {
                odbcUp.CommandText = "DELETE FROM dbheat WHERE uidbase=0x" + heatId.Value + " AND uidheat<16777215";
                Global.ExecuteNonQuery(odbcUp);
            }
            RefreshList.Value = "YES";
        }

        /// <summary>
        /// Reuses the field when it is already open; otherwise closes any stale connection and
        /// opens a new one. On failure Response.Redirect ends the request, so callers go on only
        /// with an open connection.
        /// </summary>
        OdbcConnection GetOpenCon()
        {
            if (odbcCon == null || odbcCon.State != ConnectionState.Open)
            {
                if (odbcCon != null) odbcCon.Close();
                odbcCon = Global.conEvent();
                try { odbcCon.Open(); }
                catch
                {
                    Response.Redirect("../default.aspx");
                }
            }
            return odbcCon;
        }

        /// <summary>
        /// Keeps only hex digits so the result can follow 0x inside SQL text; for example "1a-2Z"
        /// becomes "1a2", and null becomes empty.
        /// </summary>
        static string HexOnly(string value)
        {
            if (value == null) return "";
            System.Text.StringBuilder sb = new System.Text.StringBuilder(value.Length);
            foreach (char c in value)
                if (Uri.IsHexDigit(c)) sb.Append(c);
            return sb.ToString();
        }

        protected void Page_Unload(object sender, EventArgs e)
        {
            if (odbcCon != null) odbcCon.Close();
        }

        protected void Page_Load(object sender, EventArgs e)
        {
            GetOpenCon();
            // Cleared on every request, so only a handler running later in this request can raise
            // the refresh flag.
            RefreshList.Value = "";

            // An id of exactly "0" after filtering hides the details table and stops.
            heatId.Value = HexOnly(Request.QueryString["hid"]);
            if (heatId.Value == "0") 
            { 
                tblInfo.Visible = false; 
                return; 
            }
            string szHeat = heatId.Value;

            tblInfo.Visible = true;
            lblTitle.Text = HttpUtility.HtmlEncode(Request.QueryString["szEvTitle"]);
            bool reload = false;

            // A postback carrying a dance index in finishDance toggles that dance's finished bit.
            // Index plus 2 picks the bit, so dance 3 flips 1<<5 (0x20) and bits 0 and 1 are never
            // touched. The field is then reset to -1 and the details are reloaded.
            if (IsPostBack && finishDance.Value != "-1")
            {
                OdbcCommand odbcUp = new OdbcCommand("", odbcCon);
                int field = int.Parse(finishDance.Value) + 2;
                odbcUp.CommandText = "UPDATE dbheat SET frun=frun^(1<<" + field + ") ";
                odbcUp.CommandText += "WHERE uidheat=0x" + heatId.Value;
                Global.ExecuteNonQuery(odbcUp);

                finishDance.Value = "-1";
                reload = true;
            }

            if (!IsPostBack || reload)
            {
                OdbcCommand odbcSel = new OdbcCommand("", odbcCon);
                ulong noCouple = 0;
                OdbcDataReader odbcRd;
                string szQueryCommon = "", szQuery = "", szEvtid = "", szJudges, szLabel = "", szDances = "";
                uint futureRun = 0;
                int iTable, szPrizeVal;
                tblInfo.Attributes.Add("cellpadding", "1px");
                tblInfo.Attributes.Add("cellspacing", "0px");
                //get the entry against the heat
                rowRecall.Visible = false;
                rowDeleteEmpty.Visible = false;
                rowCouples.Visible = false;
                rowlbl.Visible = true;
                cellScholarship.Text = "";
                btnMkFinal.Visible = false;
                // Ids longer than six hex digits join the style table on the id's low byte to
                // fetch a label, while shorter ids take an empty label. The reader below reads by
                // column index, so the column order matters; column 7 counts the '(' characters in
                // szPrizeVal.
                if (szHeat.Length > 6) // a heat
                    odbcSel.CommandText = "SELECT  wcRecall, wcflight, fRotate, szJudges, frun, szdances, iround, length(szPrizeVal)-length(REPLACE(szPrizeVal,'(','')) , crounds, cast(uidbase as unsigned), uidgroup, cast(hex(uidheat) as char), szLabel, wccouples FROM dbheat, mpbid_sty WHERE uidheat=0x" + heatId.Value + " AND bid=uidheat&0xFF";
                else
                    odbcSel.CommandText = "SELECT  wcRecall, wcflight, fRotate, szJudges, frun, szdances, iround, length(szPrizeVal)-length(REPLACE(szPrizeVal,'(','')) , crounds, cast(uidbase as unsigned), uidgroup, cast(hex(uidheat) as char), '', wccouples FROM dbheat, mpbid_sty WHERE uidheat=0x" + heatId.Value; // dummy sty
                odbcRd = odbcSel.ExecuteReader(CommandBehavior.SingleRow);
                if (odbcRd.Read()) // found
                {
                    szQueryCommon = "uidht=0x" + heatId.Value;
                    szQuery = "";
                    // Couple counts and their labels are shown only for ids longer than four hex
                    // digits.
                    rowCouples.Visible = rowlbl.Visible = (szHeat.Length > 4);
                    szJudges = odbcRd.GetString(3);
                    szLabel = odbcRd.GetString(12);

                    // For a heat id of fewer than seven hex digits noCouple takes uidbase;
                    // otherwise it is the heat id's own numeric value. It is compared with 131071
                    // and 16777215 below to choose branches.
                    szEvtid = odbcRd.GetString(11);
                    if (szEvtid.Length < 7)
                        noCouple = (ulong)odbcRd.GetDecimal(9);
                    else
                        noCouple = ulong.Parse(heatId.Value, System.Globalization.NumberStyles.HexNumber);

                    // Round settings are offered only for a heat in a round above 0 whose noCouple
                    // exceeds 131071. Otherwise a group id switches the counts to the group, and a
                    // round-0 heat with no couples and an 8-digit id offers removal.
                    if ((iTable = (int)odbcRd.GetInt64(6)) > 0 && noCouple > 131071) // semi final
                    {
                        int recall = (int)odbcRd.GetInt64(0);
                        // Without a stored recall, the default is the larger of 6 x 2^(iround-1)
                        // and half the couples rounded up. Example: iround 2 with 30 couples gives
                        // max(12, 15) = 15; iround 1 with 8 couples gives max(6, 4) = 6.
                        if (recall == 0) recall = Math.Max((int)(Math.Pow(2, iTable - 1) * 6), (int)Math.Ceiling(odbcRd.GetInt64(13) / 2.0));

                        rowRecall.Visible = true;

                        // Matches MakeFinal's crounds=2 condition, so the button appears only
                        // where that update can succeed on this check.
                        if (odbcRd.GetInt64(8) == 2) // final round to be completed
                            btnMkFinal.Visible = true;

                        editHeats.Text = "" + odbcRd.GetInt64(1);
                        editRecall.Text = "" + recall;
                        chkRotate.Checked = (odbcRd.GetInt64(2) > 0);
                    }
                    else if (odbcRd.GetInt64(10) > 0)
                        szQueryCommon = "uidgp=" + odbcRd.GetInt64(10);
                    else if ((odbcRd.GetInt64(13)) == 0 && iTable == 0 && szEvtid.Length == 8)
                        rowDeleteEmpty.Visible = true;

                    szQuery = "SELECT count(distinct(uidht)) FROM dbentry WHERE " + szQueryCommon;

                    // The figure shown is how many '(' characters szPrizeVal holds.
                    if ((szPrizeVal = (int)odbcRd.GetInt64(7)) > 0)
                        cellScholarship.Text = "$$$ - " + odbcRd.GetInt64(7);

                    szDances = odbcRd.GetString(5);
                    futureRun = (uint)odbcRd.GetInt64(4);
                } // end if (odbcRd.Read())
                odbcRd.Close();

                // Check if dances has been split
                int field = -1;
                // Bit 0x1000 of frun marks a split heat; the dance currently running is then read
                // from evtstatus and highlighted below. If no heat row was found, futureRun is 0
                // and this step is skipped.
                if ((futureRun & 0x1000) != 0)
                {
                    odbcSel.CommandText = "SELECT iDance FROM evtstatus WHERE szHeatId='" + szEvtid + "'";
                    odbcRd = odbcSel.ExecuteReader(CommandBehavior.SingleResult);
                    if (odbcRd.Read())
                        field = odbcRd.GetInt32(0);
                    odbcRd.Close();
                }

                // Drops the split flag and the two low bits, leaving one finished flag per dance.
                // Example: frun 0x1014 gives 0x014>>2 = 0x5, so dances 0 and 2 are shown finished.
                futureRun = (futureRun & 0xFFF) >> 2;

                // Registered means fCheckin above 0 with bit 16 clear, the same set btnSetRecall
                // assigns codes to; on-deck also needs fCheckin of at least 4.
                if (szQueryCommon.Length > 0 && szHeat.Length > 4)
                {
                    odbcSel.CommandText = "SELECT count(*) FROM dbentry WHERE " + szQueryCommon;
                    cCplTot.Text = odbcSel.ExecuteScalar().ToString();

                    odbcSel.CommandText = "SELECT count(*) FROM dbentry WHERE fCheckin>0 AND fCheckin&16=0 AND " + szQueryCommon;
                    cCplReg.Text = odbcSel.ExecuteScalar().ToString();

                    odbcSel.CommandText = "SELECT count(*) FROM dbentry WHERE fCheckin>=4 AND fCheckin&16=0 AND " + szQueryCommon;
                    cCplOnd.Text = odbcSel.ExecuteScalar().ToString();

                    if (szQuery.Length > 0) // Community Group
                    {
                        odbcSel.CommandText = szQuery;
                        lblcEvent.Text = odbcSel.ExecuteScalar().ToString();
                    }
                }

                // start to setup the dance sequence table
                int iCol = 0;
                // Only a noCouple above 16777215 gets a dance row. Without a dance string, a
                // single radio with the style label stands in and the method returns.
                if (szDances.Length == 0 && noCouple > 16777215)
                {
                    TableRow row = new TableRow();
                    TableCell tc = new TableCell();
                    tc.HorizontalAlign = HorizontalAlign.Center;
                    tc.Text = "<input type=radio id=dnc name=dnc" + iCol + " />&nbsp;" + szLabel;
                    tc.ColumnSpan = 10;
                    row.Cells.Add(tc);
                    tblInfo.Rows.Add(row);
                    return;
                }
                else if (noCouple > 16777215)
                {
                    TableRow row = new TableRow();

                    for (iCol = 0; iCol < szDances.Length; ++iCol)
                    {
                        string dnc = szDances[iCol] + "";
                        TableCell tc = new TableCell();
                        // The running dance from evtstatus takes tdA, which wins over the finished
                        // style tdD.
                        if (iCol == field)
                            tc.CssClass = "tdA";
                        else if (((futureRun >> iCol) & 0x01) > 0)
                            tc.CssClass = "tdD";
                        tc.HorizontalAlign = HorizontalAlign.Left;
                        tc.Wrap = false;
                        tc.Style.Add("text-align", "left");
                        tc.Height = 16;
                        // Each character of szDances is one dance. The radio's value and the
                        // markDance argument are its index, the same index the finishDance
                        // postback toggles.
                        tc.Text = "<input type=radio style='height:16px; vertical-align:middle' name='danceSel' id='danceSel" + iCol + "' value='" + iCol + "' ondblclick='markDance(" + iCol + ")' />&nbsp;" + dnc;
                        row.Cells.Add(tc);
                    }
                    tblInfo.Rows.Add(row);
                } // end of else if

            } // end if (!IsPostBack)
        } // end of Page_Load

        /// <summary>
        /// Compares numerically by parsing both values' text as Int64; used to order codes
        /// ascending between rounds.
        /// </summary>
        public class AscendSort : IComparer
        {
            int IComparer.Compare(Object x, Object y)
            {
                if (x.Equals(y)) return 0;
                if (Int64.Parse(x.ToString()) > Int64.Parse(y.ToString()))
                    return 1;
                else
                    return -1;
            }
        }
        /// <summary>
        /// Compares only the last two decimal digits, the round-0 heat number, so codes with the
        /// same first heat end up together.
        /// </summary>
        public class FirstSort : IComparer
        {
            int IComparer.Compare(Object x, Object y)
            {
                if (x.Equals(y)) return 0;
                if (Int64.Parse(x.ToString()) % 100 > Int64.Parse(y.ToString()) % 100)
                    return 1;
                else
                    return -1;
            }
        }
        /// <summary>
        /// Orders values by a random key drawn once per value, so the order is random but stays
        /// consistent within one sort.
        /// </summary>
        public class RandSort : IComparer
        {
            private Random rd = new Random();
            /// <summary>
            /// Caches one random key per distinct value so that repeated comparisons of a value
            /// agree; btnSetRecall creates a fresh instance on each click.
            /// </summary>
            private Hashtable keys = new Hashtable();
            int IComparer.Compare(Object x, Object y)
            {
                if (x.Equals(y)) return 0;
                int c = Key(x).CompareTo(Key(y));
                if (c != 0) return c;
                // Equal random keys fall back to numeric order.
                return Int64.Parse(x.ToString()).CompareTo(Int64.Parse(y.ToString()));
            }
            private double Key(Object o)
            {
                if (!keys.ContainsKey(o)) keys[o] = rd.NextDouble();
                return (double)keys[o];
            }
        }
    }
}
