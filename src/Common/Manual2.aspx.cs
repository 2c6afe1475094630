/*
 * Shows and saves manually entered judges' marks for one heat, identified by the hex id in hid.
 * Each request reads the heat's judges, dances and round, and stops with a message for solos,
 * missing judges or no checked-in couples. On postback, the results field holds one line per
 * couple in couple-number order, and it is merged into each entry's adjmarks string, either for
 * one dance or for all of them. Every request then rebuilds one table per dance from adjmarks,
 * with cells that the client script edits through SetFocus or Toggle and posts back through
 * SaveResults.
 */
using System;
using System.Text.RegularExpressions;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using System.Data;
using System.Data.Odbc;

namespace Onsite_Server.Common
{
    public partial class Manual2 : System.Web.UI.Page
    {
        /// <summary>
        /// One couple's number and its adjmarks string.
        /// </summary>
        public struct sMarks
        {
            public int wcno;
            public string szMarks;
        }
        /// <summary>
        /// Page connection, opened by GetOpenCon and closed in Page_Unload.
        /// </summary>
        OdbcConnection odbcCon;
        protected OdbcConnection GetOpenCon()
        {
            // If odbcCon is not open, close it and open a new one.
            if (odbcCon == null || odbcCon.State != ConnectionState.Open)
            {
                if (odbcCon != null) odbcCon.Close();
                odbcCon = Global.conEvent();
                try { odbcCon.Open(); }
                catch { Response.Redirect("../default.aspx"); }
            }
            return odbcCon;
        }

        protected void Page_Unload(object sender, EventArgs e)
        {
            if (odbcCon != null) odbcCon.Close();
        }

        protected void Page_Load(object sender, EventArgs e)
        {
            int[] iJudges;
            int iCouples = 0;
            int x, y;
            bool fFinal;
            sMarks[] rgsMarks = null;
            string szJlabel;
            string szHid = Request.QueryString["hid"];
            lblHeat.Text = Global.GetEventDesc(szHid, false, false);
            if (szHid == null || !Regex.IsMatch(szHid, "^[0-9A-Fa-f]+$")) return;
            // For heats whose id is below 16777215, the row's uidbase is used as the base id,
            // otherwise the heat id itself; iround 0 marks a final.
            OdbcCommand cmdEntrants = new OdbcCommand("SELECT szJudges, szDances, if(uidheat<16777215,uidbase, uidheat), iround, wcurord, wcurses FROM dbheat WHERE uidheat=0x" + szHid, GetOpenCon());
            OdbcDataReader rdr = cmdEntrants.ExecuteReader();
            // When no heat matches, the page is left with only the label set.
            if (rdr.Read() == false) return;
            int iCur, iThis;
            // Judges are stored as two-digit numbers. With spaces removed and a trailing comma
            // added, each takes three characters, so "10, 12,15" becomes "10,12,15," and iJudgesC
            // is 9/3 = 3.
            szJlabel = rdr.GetString(0).Replace(" ","") + ",";
            string szRDances = rdr.GetString(1);
            uint uidbase = (uint)rdr.GetInt64(2);
            bool fRound = rdr.GetInt64(3) == 0;
            iCur = (int)rdr.GetInt64(4);
            iThis = (int)rdr.GetInt64(5);
            // Base ids whose low byte is above 128 are treated as solos.
            bool fSolo = ((uidbase & 0xFF) <= 128)?false:true;
            rdr.Close();
            int iLengthDance = szRDances.Length;
            int iJudgesC = szJlabel.Length / 3;
            if (iJudgesC == 0)
            {
                // When this heat has no judges, the judges of the nearest earlier heat in the same
                // session (highest wcurord below the current one) are copied and saved to this
                // heat.
                cmdEntrants.CommandText = "SELECT szJudges FROM dbheat WHERE wcurses=" + iThis + " and wcurord<" + iCur + " ORDER BY wcurord DESC LIMIT 1";
                rdr = cmdEntrants.ExecuteReader();
                if (rdr.Read())
                {
                    szJlabel = rdr.GetString(0);
                    rdr.Close();
                    OdbcCommand cmdJudges = new OdbcCommand("UPDATE dbheat SET szjudges=? WHERE uidheat=0x" + szHid, GetOpenCon());
                    cmdJudges.Parameters.AddWithValue("@szjudges", szJlabel);
                    cmdJudges.ExecuteNonQuery();
                    szJlabel = szJlabel.Replace(" ", "") + ",";
                    iJudgesC = szJlabel.Length / 3;
                }
                if (iJudgesC == 0)
                {
                    lblHeat.Text = "<b>Judges Not Assigned</b>";
                    return;
                }
            }
            iJudges = new int[iJudgesC];
            fFinal = fRound;
            scriptFinal.Visible = fFinal;
            scriptRound.Visible = !fFinal;

            if (fSolo)
            {
                lblHeat.Text = "<b>This Form Not For Solos</b>";
                return;
            }
            //Build The Judge Correlation String
            for (x = 0; x < iJudgesC; x++)
            {
                // Converts judge numbers to zero-based slots by subtracting 10, so judge 12 uses
                // slot 2; the slots locate each judge's block in adjmarks.
                iJudges[x] = Int32.Parse(szJlabel.Substring(x * 3, 2)) - 10;
            }
            cmdEntrants.CommandText = "SELECT count(wcno) FROM dbentry WHERE uidht=0x" + szHid;
            iCouples = Int32.Parse(cmdEntrants.ExecuteScalar().ToString());
            if (iCouples == 0)
            {
                lblHeat.Text = "<b>Couples not checked in</b>";
                return;
            }
            rgsMarks = new sMarks[iCouples];
            if (IsPostBack)
            {
                int fPad;
                // A positive value is the 1-based dance whose column is saved; 0 saves all dances.
                int iDance = Int32.Parse(this.iDance.Value);

                // Couples are read in wcno order, matching the line order of the posted results.
                cmdEntrants.CommandText = "Select wcno FROM dbentry WHERE uidht=0x" + szHid + " ORDER BY wcno";
                rdr = cmdEntrants.ExecuteReader();
                x = 0;
                while (rdr.Read())
                {
                    rgsMarks[x].wcno = rdr.GetInt32(0);
                    x++;
                }
                rdr.Close();
                string szResults = results.Value;
                if (fFinal == false)
                {
                    // Round results arrive as X and - and are stored as 1 and 0; final results
                    // keep their characters.
                    szResults = szResults.Replace('X', '1');
                    szResults = szResults.Replace('-', '0');
                }

                for (x = 0; x < iCouples; x++)
                {
                    // Each couple's line is dance-major: the character for dance d and judge j
                    // sits at d*iJudgesC + j. The text must have a newline after every couple's
                    // line.
                    string line = szResults.Substring(0, szResults.IndexOf('\n'));
                    uint JudgeCount = 0;
                    JudgeCount = Global.cJudges(); // Use the max and not the actual because sometimes the actual is smaller. Always want to blank those out.
                    long lrgs_Length = (iLengthDance + 2) * JudgeCount; // Use 2 extra so that zeros can be forced the end... avoids overshooting.
                    // adjmarks is judge-major, with each judge slot holding iLengthDance
                    // characters; with 3 dances, the mark of slot 2 for zero-based dance 1 is at
                    // 3*2+1 = 7.
                    char[] rgchMarks = new char[lrgs_Length];
                    String szMarks1;
                    
                    if (iDance > 0)
                    {
                        try
                        {
                            cmdEntrants.CommandText = "SELECT adjmarks FROM dbentry WHERE wcno = " + rgsMarks[x].wcno + " and uidht = 0x" + szHid;
                            // Starts from the stored marks padded with '0', so other dances keep
                            // their values and only column iDance-1 is overwritten. Errors in this
                            // block are ignored.
                            rgchMarks = Convert.ToString(cmdEntrants.ExecuteScalar()).PadRight((int)lrgs_Length, '0').ToCharArray();
                            y = iDance - 1;
                            for (fPad = 0; fPad < iJudgesC; fPad++)
                            {
                                rgchMarks[iLengthDance * iJudges[fPad] + y] = line[(y * iJudgesC) + fPad];
                            }
                        }
                        catch { }
                    }
                    else
                    {
                        // Saving all dances rebuilds the string from zeros, so positions of judges
                        // not on this heat are cleared.
                        for (int I = 0; I < lrgs_Length; I++)
                            rgchMarks[I] = '0';

                        for (int I = 0; I < iLengthDance; I++)
                            for (int J = 0; J < iJudgesC; J++)
                                rgchMarks[iLengthDance * iJudges[J] + I] = line[(I * iJudgesC) + J];
                    }
                    szMarks1 = new String(rgchMarks);
                    cmdEntrants.CommandText = "UPDATE dbentry SET ";
                    // Backslashes and single quotes are doubled before the marks go into the SQL
                    // literal.
                    cmdEntrants.CommandText += "adjmarks='" + szMarks1.Replace("\\", "\\\\").Replace("'", "''") + "' WHERE wcno=" + rgsMarks[x].wcno + " and uidht=0x" + szHid;
                    Global.ExecuteNonQuery(cmdEntrants);
                    if (iDance > 0)
                    {
                        int iDone = 1 << (iDance + 1); // the 1 needs to skip the scratch bit.
                        cmdEntrants.CommandText = "UPDATE dbheat SET frun=frun|" + iDone + " WHERE uidheat=0x" + szHid;
                        Global.ExecuteNonQuery(cmdEntrants);
                    }
                    // Drops the consumed line so the next couple reads from the start.
                    szResults = szResults.Substring(szResults.IndexOf('\n') + 1);
                }
            }

            cmdEntrants.CommandText = "Select wcno, adjmarks FROM dbentry WHERE uidht=0x" + szHid + " ORDER BY wcno";
            rdr = cmdEntrants.ExecuteReader();
            rgsMarks = null;
            rgsMarks = new sMarks[iCouples];
            x = 0;
            while (rdr.Read())
            {
                rgsMarks[x].wcno = rdr.GetInt32(0);
                // Pads stored marks with '0' to (iLengthDance+2) times the last judge's slot. A
                // cell index past the string is caught below, and its couple, judge and dance
                // indexes are listed in szMsg.
                rgsMarks[x].szMarks = rdr.GetString(1).PadRight((iLengthDance + 2) * iJudges[iJudgesC - 1], '0');
                x++;
            }
            rdr.Close();
            for (int iD = 0; iD < iLengthDance; iD++)
            {
                Table t1 = new Table();
                TableRow tr = new TableRow();
                TableHeaderCell tc = new TableHeaderCell();
                tc.Text = Global.chDanceToStr(szRDances[iD], uidbase);
                // Clicking a dance header calls the client SaveResults with the 1-based dance
                // number, which comes back as iDance on postback.
                tc.Attributes.Add("onclick", "SaveResults(" + (iD + 1) + ")");
                tc.BorderColor = System.Drawing.Color.DarkGray;
                tc.BorderStyle = BorderStyle.Outset;
                tc.BorderWidth = 4;
                tc.BackColor = System.Drawing.Color.LightGray;
                t1.ID = "Dance_" + iD;
                tc.Font.Bold = true;
                tc.ColumnSpan = iJudgesC + 1;
                tc.Font.Size = FontUnit.Point(12);
                tr.Cells.Add(tc);
                t1.Rows.Add(tr);
                tr = new TableRow();
                tc = new TableHeaderCell();
                tc.Width = 40;
                tr.Cells.Add(tc);
                for (int iJ = 0; iJ < iJudgesC; iJ++ )
                {
                    tc = new TableHeaderCell();
                    tc.Text = "" + (iJudges[iJ] + 10);
                    tc.Width = 30;
                    tc.Font.Bold = true;
                    tr.Cells.Add(tc);
                }
                t1.Rows.Add(tr);
                for (int iC = 0; iC < iCouples; iC++)
                {
                    tr = new TableRow();
                    tc = new TableHeaderCell();
                    tc.Text = "" + rgsMarks[iC].wcno;
                    tc.Font.Bold = true;
                    tc.HorizontalAlign = HorizontalAlign.Left;
                    tr.ID = "D" + iD + "C" + tc.Text;
                    tr.Cells.Add(tc);
                    for (int iJ = 0; iJ < iJudgesC; iJ++)
                    {
                        TableCell tcx = new TableCell();
                        // Cell ids pack the dance, judge and couple indexes into two, two and
                        // three digits; dance 1, judge 2, couple 5 gives 0102005.
                        String szID = "" + iC;
                        szID = szID.PadLeft(3, '0');
                        szID = "" + iJ + szID;
                        szID = szID.PadLeft(5, '0');
                        szID = "" + iD + szID;
                        szID = szID.PadLeft(7, '0');
                        tcx.ID = szID;
                        try
                        {
                            if (fFinal)
                            {
                                // Finals show the stored character as it is; rounds show X for 1
                                // and - for anything else.
                                tcx.Text = "" + rgsMarks[iC].szMarks[(iLengthDance * iJudges[iJ]) + iD];
                                tcx.Attributes.Add("onclick", "SetFocus('" + szID + "')");
                            }
                            else
                            {
                                if (rgsMarks[iC].szMarks[(iLengthDance * iJudges[iJ]) + iD] == '1') tcx.Text = "X";
                                else tcx.Text = "-";
                                tcx.Attributes.Add("onclick", "Toggle('" + szID + "')");
                            }
                        }
                        catch
                        {
                            szMsg.Text += iC + " " + iJ + " " + iD + "<br>";
                        }
                        tr.Cells.Add(tcx);
                    }
                    t1.Rows.Add(tr);
                }
                // Tables are inserted from position 3 of the form's controls, one per dance in
                // order.
                form1.Controls.AddAt(iD + 3, t1);
                cCouples.Value = "" + (iCouples + 49); // Offset to guarantee no error cell codes in the table
            }
        }
    }
}
