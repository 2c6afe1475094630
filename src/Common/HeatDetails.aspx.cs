/*
 * Shows and edits one row of the dbheat table over ODBC, and builds the extra round rows linked to
 * it through uidBase. Page_Load opens one connection through GetOpenCon, fills the form from the
 * row on the first request and keeps its ids in hidden fields. The button handlers SaveSettings,
 * DeleteEmpty and GenerateRounds reuse that connection, and Page_Unload closes it. GenerateRounds
 * seeds the m_NextRound and m_NextBreak counters from the table before calling CalcRounds, which
 * inserts, deletes and renumbers round rows using those counters for new ids. All SQL is built as
 * text, with user values passed through SqlNumber, SqlHex or SqlText.
 */
namespace Onsite_Server.Common
{
    using System;
    using System.Data;
    using System.Data.Odbc;
    using System.Web;
    using System.Web.UI;
    using System.Web.UI.HtmlControls;
    using System.Web.UI.WebControls;

    /// <summary>
    /// The queries rely on uidheat ranges: Part 2 rows lie between 0xff and 0xffff, round rows
    /// between 0x1ffff and 0xffffff, and rows at or above 0xffffff are treated as their own base.
    /// </summary>
    public class HeatDetails : Page
    {
        /// <summary>
        /// Opened in Page_Load through GetOpenCon and closed in Page_Unload; the handlers and
        /// CalcRounds build their commands on it directly, so they depend on Page_Load having run
        /// first.
        /// </summary>
        private OdbcConnection odbcCon;
        /// <summary>
        /// Next free uidheat for a Part 2 row: GenerateRounds sets it to one past the largest id in
        /// [0xff, 0xffff), or to 0x100 if there is none, and CalcRounds advances it after each
        /// insert.
        /// </summary>
        private uint m_NextBreak;
        /// <summary>
        /// Next free uidheat for a round row, seeded the same way from the range [0x1ffff,
        /// 0xffffff) and defaulting to 0x20000.
        /// </summary>
        private uint m_NextRound;
        protected Button btnDelEmpty;
        protected Button btnGenRound;
        protected Button btnSaveSettings;
        protected TextBox brkDesc;
        protected TableHeaderCell brkDelBtn;
        protected TextBox brkMin;
        protected TableHeaderCell brkModBtn;
        protected RadioButton brkPrivate;
        protected RadioButton brkPublic;
        protected RadioButton adjClear;
        protected RadioButton adjzero;
        protected RadioButton adjmins;
        protected RadioButton adjplus;
        protected CheckBox chk8Cpl;
        protected CheckBox chkHeader;
        protected CheckBox chkRepechage;
        protected CheckBox chkSecond;
        protected Table detTable;
        protected RadioButton genAllEvent;
        protected RadioButton genThisEvent;
        protected HtmlForm form1;
        protected TableHeaderCell lblHeat;
        /// <summary>
        /// These hidden fields are written by Page_Load on the first request and read by the
        /// handlers on postback, so they still hold the loaded heat's dances, number, session and
        /// base id.
        /// </summary>
        protected HiddenField m_szDances;
        protected HiddenField m_wHeatNo;
        protected HiddenField m_iSesCur;
        protected HiddenField m_uidheat;
        protected RegularExpressionValidator RegularExpressionValidator1;
        protected PlaceHolder reloadSes;
        /// <summary>
        /// Raw hid query value; every query that uses it prefixes 0x and passes it through SqlHex.
        /// </summary>
        protected HiddenField szHeatId;
        /// <summary>
        /// GenerateRounds stores the text of the split-heat insert here.
        /// </summary>
        protected HiddenField szMsg;
        protected TableCell TableHeaderCell1;
        protected TextBox txtCHeats;
        protected TextBox txtCRecall;
        protected TextBox txtDances;
        protected TextBox txtHeatNo;
        protected TextBox txtNotes;
        protected TextBox txtSch1;
        protected TextBox txtSch2;
        protected TextBox txtSch3;
        protected TextBox txtSch4;
        protected TextBox txtSch5;
        protected TextBox txtSch6;
        protected TextBox txtSch7;
        protected TextBox txtSch8;
        protected TextBox txtTimeAdj;

        /// <summary>
        /// Returns the canonical decimal form of a value that parses as a long, or an empty string
        /// otherwise, so " 42" gives "42" and "abc" gives "". Callers that write "0" +
        /// SqlNumber(...) then send 042 (read as 42), or 0 when the text was not a number.
        /// </summary>
        private static string SqlNumber(string value)
        {
            long lNumber;
            if (!long.TryParse(value, out lNumber))
            {
                return "";
            }
            return lNumber.ToString();
        }

        /// <summary>
        /// Returns the value unchanged only when every character is a hex digit; null, or any other
        /// character, gives an empty string. Callers prefix 0x to the result.
        /// </summary>
        private static string SqlHex(string value)
        {
            if (value == null)
            {
                return "";
            }
            foreach (char ch in value)
            {
                if (!Uri.IsHexDigit(ch))
                {
                    return "";
                }
            }
            return value;
        }

        /// <summary>
        /// Prepares text for a single-quoted SQL literal by doubling backslashes and single quotes,
        /// so O'Neil becomes O''Neil. Null gives an empty string.
        /// </summary>
        private static string SqlText(string value)
        {
            if (value == null)
            {
                return "";
            }
            return value.Replace("\\", "\\\\").Replace("'", "''");
        }

        /// <summary>
        /// Reuses the page connection while it is open; otherwise it closes the old object, gets a
        /// new one from Global.conEvent and opens it.
        /// </summary>
        private OdbcConnection GetOpenCon()
        {
            if ((this.odbcCon == null) || (this.odbcCon.State != ConnectionState.Open))
            {
                if (this.odbcCon != null)
                {
                    this.odbcCon.Close();
                }
                this.odbcCon = Global.conEvent();
                try
                {
                    this.odbcCon.Open();
                }
                catch
                {
                    // If the open fails, the request goes to the default page; Response.Redirect
                    // ends the response, so callers never receive an unopened connection.
                    base.Response.Redirect("../default.aspx");
                }
            }
            return this.odbcCon;
        }

        /// <summary>
        /// Runs after the response is rendered and releases the one connection that every handler
        /// on this page shared.
        /// </summary>
        protected void Page_Unload(object sender, EventArgs e)
        {
            if (this.odbcCon != null)
            {
                this.odbcCon.Close();
            }
        }

        /// <summary>
        /// Makes the round rows under base heat uidheat match the number of rounds implied by
        /// cEntries. It adds rows from m_NextRound (and m_NextBreak for two-part events), or
        /// deletes rows not yet run, then rewrites iround, crounds and the flags, and returns the
        /// extra-round count. iAdjust shifts the count by one; a value of 2 or more forces zero
        /// rounds.
        /// </summary>
        protected int CalcRounds(uint uidheat, int cEntries, int iAdjust, bool fRepechage)
        {
            int wRndOrd;
            int cRnds = 0;
            int iRound = 0;
            int wCurSes = 0;
            int wCurOrd = 0;
            int wHeatNo = 0;
            string szHeatDances = "";
            string szJudges = "";
            string szPrizeVal = "";
            string szHeatNotes = "";
            string szHexId = "";
            OdbcCommand cmd = new OdbcCommand("", this.odbcCon);
            // The last column is the hex of uidbase for round rows and the heat's own id for base
            // rows; Global.GetEventDesc uses it below.
            cmd.CommandText = "select fRun, wHeatNo, wcurses, wcurord, iround, szDances, uidheat, szjudges, uidBase, szPrizeVal, szNotes, IF(uidheat<" + 0xffffffU + ",hex(uidbase),hex(uidheat)) from  dbheat  WHERE uidheat=" + uidheat + " LIMIT 1";
            OdbcDataReader rdrHeat = cmd.ExecuteReader();
            // A row with fRun equal to 2 is not read, so every field keeps its empty or zero
            // default.
            if (rdrHeat.Read() && (2L != rdrHeat.GetInt64(0)))
            {
                wHeatNo = (int) rdrHeat.GetInt64(1);
                wCurSes = (int) rdrHeat.GetInt64(2);
                wCurOrd = (int) rdrHeat.GetInt64(3);
                iRound = (int) rdrHeat.GetInt64(4);
                szHeatDances = rdrHeat.GetString(5);
                szJudges = rdrHeat.GetString(7);
                rdrHeat.GetInt64(8);
                szPrizeVal = rdrHeat.GetString(9);
                szHeatNotes = rdrHeat.GetString(10);
                szHexId = rdrHeat.GetString(11);
            }
            rdrHeat.Close();
            // Rounds are counted as ceil(log2(ceil(n - floor(n/6)) / 6)) + iAdjust. For 30
            // entries: 30 - 5 = 25, 25/6 ≈ 4.17, log2 ≈ 2.06, giving 3. For 8 entries: 7/6 gives
            // 1. For 7 entries: 6/6 gives log2 of 1, which is 0.
            if ((cEntries > 0) && (iAdjust < 2))
            {
                cRnds = ((int) Math.Ceiling(Math.Log(Math.Ceiling(((double) cEntries) - Math.Floor((double) (((double) cEntries) / 6.0))) / 6.0, 2.0))) + iAdjust;
                if (fRepechage)
                {
                    cRnds++;
                }
            }
            // Two-part events are recognised by a low byte of 80 or 81. They get a Part 2 row
            // beside every round and are rebuilt even when the round count is unchanged.
            bool fTwoPart = ((uidheat & 0xff) == 80L) || ((uidheat & 0xff) == 0x51L);
            if ((iRound != cRnds) || fTwoPart)
            {
                // Deletes the Part 2 rows of the heat held in the hidden m_uidheat field, not of
                // the uidheat argument.
                if (fTwoPart && this.adjClear.Checked)
                {
                    cmd.CommandText = "DELETE FROM dbheat WHERE uidheat>=" + 0xffU + " AND uidheat<" + 0xffffU + " AND uidBase=" + SqlNumber(this.m_uidheat.Value);
                    Global.ExecuteNonQuery(cmd);
                }
                // Shrinking case. With iRound 3 and cRnds 1, cRndsDel is 2: round rows with iround
                // 0 or 1 that have not been run (fRun < 2) are deleted, and the remaining rows
                // shift down by 2. A negative cRnds skips this step.
                if (cRnds < iRound)
                {
                    if (cRnds >= 0)
                    {
                        int cRndsDel = iRound - cRnds;
                        iRound = cRnds;
                        cmd.CommandText = "DELETE FROM dbheat WHERE uidheat>=" + 0xffU + " AND fRun<2 AND iround <" + cRndsDel + " AND uidBase=" + uidheat;
                        Global.ExecuteNonQuery(cmd);
                        if (cRnds == 0)
                        {
                            // With no rounds left, -1 makes the crounds written below 0, and -1 is
                            // also the value returned.
                            cRnds = -1;
                        }
                        cmd.CommandText = "UPDATE dbheat set iround=iround-" + cRndsDel + ", crounds=" + (cRnds + 1) + " where uidBase=" + uidheat;
                        Global.ExecuteNonQuery(cmd);
                    }
                }
                else if (!this.adjClear.Checked)
                {
                    // Every new row copies the base heat's dances, prize values, session, heat
                    // number and judges. It takes uidBase from the argument and starts with fRun
                    // 1; uidheat, wcurord, iround and notes are appended for each row.
                    string szDances = "INSERT INTO dbheat (szDances, szprizeval, wcurses, uidBase, fRun, wHeatNo, szjudges, uidheat, wcurord, iround, sznotes ) VALUES (";
                    szDances = szDances + "'" + SqlText(szHeatDances) + "','" + SqlText(szPrizeVal) + "', " + wCurSes + ", " + uidheat + ", 1, " + wHeatNo + ", '" + SqlText(szJudges) + "', ";
                    string szNotes = "";
                    int iRndOffset = 0;
                    if (fTwoPart)
                    {
                        szNotes = Global.GetEventDesc(szHexId, false, false);
                        // Keeps only the event description after its first ']' as the Part 2 note.
                        szNotes = SqlText(szNotes.Substring(szNotes.IndexOf(']') + 1));
                        wRndOrd = (wCurOrd + (cRnds * 2)) + 1;
                    }
                    else
                    {
                        // Ordinary case, with iRound 1 and cRnds 3: existing linked rows gain 2 in
                        // iround, iRndOffset becomes 1, and the new rows get iround 0 and 1. Their
                        // order positions start at wCurOrd + 3 and count down.
                        wRndOrd = wCurOrd + cRnds;
                        iRndOffset = cRnds - iRound;
                        cmd.CommandText = "UPDATE dbheat SET iround=iround+" + iRndOffset + " WHERE uidBase=" + uidheat;
                        Global.ExecuteNonQuery(cmd);
                        iRndOffset = iRound;
                    }
                    // Moves later heats in the same session down by cRnds places, so the new rows
                    // fit after the base heat.
                    cmd.CommandText = "UPDATE dbheat SET wcurOrd=wcurord+" + cRnds + " WHERE wcurord>" + wCurOrd + " and wcurses=" + wCurSes;
                    Global.ExecuteNonQuery(cmd);
                    // Each pass inserts one round row (preceded, for two-part events, by its Part
                    // 2 row) and decrements wRndOrd. The base heat keeps the earliest position,
                    // and iround 0 ends up at the highest position.
                    while (iRound < cRnds)
                    {
                        if (fTwoPart)
                        {
                            cmd.CommandText = szDances + this.m_NextBreak + "," + wRndOrd + ", " + iRound + ",'" + szNotes + " " + Global.GetSzRound(iRound, cRnds, 0) + " Part 2')";
                            Global.ExecuteNonQuery(cmd);
                            this.m_NextBreak++;
                            wRndOrd--;
                        }
                        cmd.CommandText = szDances + this.m_NextRound + "," + wRndOrd + ", " + (iRound - iRndOffset) + ",'" + SqlText(szHeatNotes) + "')";
                        Global.ExecuteNonQuery(cmd);
                        wRndOrd--;
                        iRound++;
                        this.m_NextRound++;
                    }
                    // One more Part 2 row for the round that the base heat itself plays.
                    if (fTwoPart)
                    {
                        cmd.CommandText = szDances + this.m_NextBreak + "," + wRndOrd + ", " + iRound + ",'" + szNotes + " " + Global.GetSzRound(iRound, cRnds, 0) + " Part 2')";
                        Global.ExecuteNonQuery(cmd);
                        this.m_NextBreak++;
                    }
                }
                // The base row's iround becomes the number of rounds that follow it. The two low
                // flag bits are cleared, and uidBase points to itself so the next update includes
                // it.
                cmd.CommandText = "UPDATE dbheat SET iround=" + iRound + ", fflags=(fflags&" + 0xfffffcU + "), uidBase=" + uidheat + " WHERE uidheat =" + uidheat;
                Global.ExecuteNonQuery(cmd);
                // crounds is the total round count including the base heat, so cRnds 2 is stored
                // as 3.
                cmd.CommandText = "UPDATE dbheat SET crounds=" + (cRnds + 1) + ", fflags=(fflags&" + 0xfffffcU + ") WHERE uidBase =" + uidheat;
                Global.ExecuteNonQuery(cmd);
                // With repechage on, flag bit 1 marks the base heat and bit 2 marks the round just
                // after it (iround one below the base's).
                if (fRepechage)
                {
                    cmd.CommandText = "UPDATE dbheat SET fflags=(fflags|" + 1 + ") WHERE uidheat =" + uidheat;
                    Global.ExecuteNonQuery(cmd);
                    cmd.CommandText = "UPDATE dbheat SET fflags=(fflags|" + 2 + ") WHERE iround=" + (iRound - 1) + " AND uidBase =" + uidheat;
                    Global.ExecuteNonQuery(cmd);
                }
                if (fTwoPart)
                {
                    // Part 2 rows, which lie below 0x1ffff, are each set to a single round with
                    // the base's heat number and dances.
                    cmd.CommandText = "UPDATE dbheat SET crounds=1,iround=0,wheatno=" + wHeatNo + ",szDances='" + SqlText(szHeatDances) + "' WHERE uidheat <" + 0x1ffffUL + " AND uidBase=" + uidheat;
                    Global.ExecuteNonQuery(cmd);
                }
            }
            return cRnds;
        }

        /// <summary>
        /// Sets frun to 0 on the heat given by hid and reveals the reload placeholder so the
        /// session view is refreshed.
        /// </summary>
        protected void DeleteEmpty(object sender, EventArgs e)
        {
            OdbcCommand cmd = new OdbcCommand("", this.odbcCon);
            cmd.CommandText = "UPDATE dbheat SET frun=0 WHERE uidheat=0x" + SqlHex(this.szHeatId.Value);
            Global.ExecuteNonQuery(cmd);
            this.reloadSes.Visible = true;
        }

        /// <summary>
        /// Handles the round-generation form in one of three modes: second heat, this event only,
        /// or all events in the session. It seeds the id counters from the table first because
        /// CalcRounds reads them for every insert.
        /// </summary>
        protected void GenerateRounds(object sender, EventArgs e)
        {
            bool fRepechage = false;
            this.m_NextRound = (uint) 0x20000;
            this.m_NextBreak = (uint) 0x100;
            OdbcCommand cmd = new OdbcCommand("", this.odbcCon);
            OdbcCommand cmdUpdate = new OdbcCommand("", this.odbcCon);
            // One past the largest round-row id, so new round rows never reuse an existing
            // uidheat.
            cmd.CommandText = "select max(uidheat) from dbheat where uidheat>=" + 0x1ffffUL + " AND uidheat < " + 0xffffffU;
            object oScalar = cmd.ExecuteScalar();
            if (oScalar != DBNull.Value)
            {
                this.m_NextRound = uint.Parse(oScalar.ToString()) + 1;
            }
            cmd.CommandText = "select max(uidheat) from dbheat where uidheat>=" + 0xffU + " AND uidheat < " + 0xffffU;
            oScalar = cmd.ExecuteScalar();
            if (oScalar != DBNull.Value)
            {
                this.m_NextBreak = uint.Parse(oScalar.ToString()) + 1;
            }
            // Second-heat mode. Heats whose top bit is set are split in two; other heats get a
            // separate second-chance heat.
            if (this.chkSecond.Checked)
            {
                uint uidNew;
                uint uidSplit;
                uint cCouples;
                uint uidSplitHeat;
                uint uidheat = (uint) long.Parse(this.m_uidheat.Value);
                cmd.CommandText = "SELECT wcurord, wfees, wpkgdisc, wSegment FROM dbheat WHERE uidheat=" + uidheat;
                uint wCurOrd = 0;
                uint wFees = 0;
                uint wPkgDisc = 0;
                uint wSegment = 0;
                OdbcDataReader rdr = cmd.ExecuteReader();
                if (rdr.Read())
                {
                    wCurOrd = (uint) rdr.GetInt64(0);
                    wFees = (uint) rdr.GetInt64(1);
                    wPkgDisc = (uint) rdr.GetInt64(2);
                    wSegment = (uint) rdr.GetInt64(3);
                }
                rdr.Close();
                // The top byte selects the bit that is OR-ed into the id: above 0x86 it is
                // 0x1000000, 0x81 gives 0x4000000 and 0x85 gives 0x2000000, and any other value is
                // used as the mask unchanged. Example: 0x81000123 with 0x4000000 becomes
                // 0x85000123.
                if ((uidheat & 0x80000000L) != 0L)
                {
                    uidSplit = (uidheat >> 0x18) & 0xff;
                    if (uidSplit > 0x86)
                    {
                        uidSplit = 0x1000000;
                    }
                    else if (uidSplit == 0x81)
                    {
                        uidSplit = 0x4000000;
                    }
                    else if (uidSplit == 0x85)
                    {
                        uidSplit = 0x2000000;
                    }
                    cmd.CommandText = "SELECT count(*) FROM dbentry WHERE uidht=" + uidheat;
                    cCouples = (uint) long.Parse(cmd.ExecuteScalar().ToString());
                    cmd.CommandText = "SELECT max(uidgroup+1) FROM dbheat";
                    // A new group number one past the largest in use; both the original and the
                    // split heat are put into it.
                    uidNew = (uint) long.Parse(cmd.ExecuteScalar().ToString());
                    uidSplitHeat = uidheat | uidSplit;
                    // The split heat copies the order, fees, segment and package discount of the
                    // original and takes its session from the hidden field.
                    cmd.CommandText = "INSERT IGNORE INTO dbheat (szDances, wcurses, wdefses, wcurord, uidheat, uidgroup, wfees, wSegment, wpkgdisc, fRun,  sznotes) VALUES (";
                    cmd.CommandText = cmd.CommandText + "'" + SqlText(this.m_szDances.Value) + "', " + SqlNumber(this.m_iSesCur.Value) + ", " + SqlNumber(this.m_iSesCur.Value) + ", " + wCurOrd + ", " + uidSplitHeat + ", " + uidNew + ", " + wFees + ", " + wSegment + ", " + wPkgDisc + ", 1, 'Split off for Event')";
                    this.szMsg.Value = cmd.CommandText;
                    cmd.ExecuteNonQuery();
                    cmd.CommandText = "UPDATE dbheat SET uidgroup=" + uidNew + " WHERE uidheat=" + uidheat;
                    cmd.ExecuteNonQuery();
                    cmd.CommandText = "UPDATE dbentry SET uidgp = " + uidNew + " WHERE uidht=" + uidheat;
                    cmd.ExecuteNonQuery();
                    // Moves a random half of the original's entries into the split heat; integer
                    // division means 7 couples move 3.
                    cmd.CommandText = "UPDATE dbentry SET uidht=uidht|" + uidSplit + " WHERE uidht=" + uidheat + " ORDER BY RAND() LIMIT " + (cCouples / 2);
                    cmd.ExecuteNonQuery();
                }
                else
                {
                    uint wHeatNo = (uint) long.Parse(this.m_wHeatNo.Value);
                    cmd.CommandText = "SELECT max(wHeatNo) FROM dbheat";
                    oScalar = cmd.ExecuteScalar();
                    // The value read from the hidden field is replaced by one past the largest
                    // heat number in the table.
                    wHeatNo = (uint) (int.Parse(oScalar.ToString()) + 1);
                    // The second-chance heat's id is the original id plus 0x5000000.
                    uidNew = uidheat + ((uint) 0x5000000);
                    cmd.CommandText = "INSERT IGNORE INTO dbheat (szDances, wcurses, uidheat, wHeatNo, wsegment, fRun,  sznotes) VALUES (";
                    cmd.CommandText = cmd.CommandText + "'" + SqlText(this.m_szDances.Value) + "', " + SqlNumber(this.m_iSesCur.Value) + ", " + uidNew + ", " + wHeatNo + ", " + wSegment + ", 1, 'Second Chance for heat [" + SqlText(this.m_wHeatNo.Value) + "]')";
                    // Any failure in this block is caught and ignored, so statements that already
                    // ran are not undone.
                    try
                    {
                        int cEntries = 0;
                        string szCnt = "INSERT IGNORE INTO dbentry (uidht, uidgp, fCheckin, wcno, lidlead, lidfollow) VALUES ";
                        Global.ExecuteNonQuery(cmd);
                        // Builds one multi-row insert that copies every entry with a nonzero
                        // iplace into the new heat, with check-in 6. The Substring below removes
                        // the trailing comma.
                        cmd.CommandText = "SELECT cast(concat('(" + uidNew + "," + uidNew + ",6,',wcno,',',lidlead,',',lidfollow,')') as char) FROM dbentry where uidht=" + SqlNumber(this.m_uidheat.Value) + " AND iplace !=0 ";
                        rdr = cmd.ExecuteReader();
                        while (rdr.Read())
                        {
                            szCnt = szCnt + rdr.GetString(0) + ",";
                            cEntries++;
                        }
                        rdr.Close();
                        cmd.CommandText = szCnt.Substring(0, szCnt.Length - 1);
                        Global.ExecuteNonQuery(cmd);
                        // Creates rounds for the new heat from the copied entry count, with no
                        // adjustment and no repechage.
                        this.CalcRounds(uidNew, cEntries, 0, fRepechage);
                        // Gives each second-chance round the same order position as the original's
                        // round with the same iround.
                        cmd.CommandText = "UPDATE dbheat as h1, dbheat as h2 SET h2.wcurOrd=h1.wcurOrd, h2.sznotes='Second Chance for heat [" + SqlText(this.m_wHeatNo.Value) + "]' where h1.uidBase=" + SqlNumber(this.m_uidheat.Value) + " AND h2.uidBase=" + uidNew + " AND h2.iround = h1.iround";
                        Global.ExecuteNonQuery(cmd);
                    }
                    catch
                    {
                    }
                }
            }
            else if (this.genThisEvent.Checked)
            {
                // Clear maps to 99, which is 2 or more, so CalcRounds computes zero rounds and
                // removes rounds rather than adding them.
                int iAdjust = 0;
                if (this.adjplus.Checked)
                {
                    iAdjust = 1;
                }
                else if (this.adjmins.Checked)
                {
                    iAdjust = -1;
                }
                else if (this.adjClear.Checked)
                {
                    iAdjust = 99;
                }
                fRepechage = this.chkRepechage.Checked;
                cmd.CommandText = "select count(*) from  dbentry WHERE uidht=" + SqlNumber(this.m_uidheat.Value);
                if (Global.fLock())
                {
                    // When Global.fLock is true, only entries with fCheckin from 1 to 7 are
                    // counted.
                    cmd.CommandText += " AND fcheckin!=0 && fCheckin<" + 8;
                }
                oScalar = cmd.ExecuteScalar();
                this.CalcRounds((uint) long.Parse(this.m_uidheat.Value), (int) long.Parse(oScalar.ToString()), iAdjust, fRepechage);
            }
            else if (this.genAllEvent.Checked)
            {
                // Lists every heat in the current session that has entries, with its entry count,
                // largest first. Updates go through cmdUpdate because this reader holds cmd.
                cmd.CommandText = "select distinct uidht, count(*) as cnt from  dbentry, dbheat where uidht=uidheat and wcurses=" + SqlNumber(this.m_iSesCur.Value) + " group by uidht order by cnt DESC";
                OdbcDataReader rdrEvents = cmd.ExecuteReader();
                while (rdrEvents.Read())
                {
                    int cRnds = (int) rdrEvents.GetInt64(1);
                    ulong uidheat = ulong.Parse(rdrEvents.GetValue(0).ToString());
                    // Events with fewer than 8 entries (9 when chk8Cpl is checked) lose all round
                    // rows and are reset to iround 0; larger ones go through CalcRounds.
                    if (cRnds < (this.chk8Cpl.Checked ? 9 : 8))
                    {
                        cmdUpdate.CommandText = "DELETE FROM dbheat WHERE uidBase= " + uidheat + " AND uidheat > " + 0x1ffffU + " AND uidheat < " + 0xffffffU;
                        Global.ExecuteNonQuery(cmdUpdate);
                        cmdUpdate.CommandText = "UPDATE dbheat set iround=0 WHERE uidheat=" + uidheat;
                        Global.ExecuteNonQuery(cmdUpdate);
                    }
                    else
                    {
                        this.CalcRounds((uint) uidheat, cRnds, 0, false);
                    }
                }
                rdrEvents.Close();
            }
            // Shows the reload placeholder so the session view picks up the changed rows.
            this.reloadSes.Visible = true;
        }

        /// <summary>
        /// Opens the connection, sets the title and client-side checks on every request, and fills
        /// the form from the heat row only on the first request.
        /// </summary>
        protected void Page_Load(object sender, EventArgs e)
        {
            this.GetOpenCon();
            string szHid = base.Request.QueryString["hid"];
            // A hid of 0 means no event is selected; the label becomes clickable only when a close
            // parameter is present.
            if (szHid == "0")
            {
                this.lblHeat.Text = "Event Not Selected";
                if (base.Request.QueryString["close"] != null)
                {
                    this.lblHeat.Attributes.Add("onclick", "parent.ShowDetails()");
                    this.lblHeat.Style.Add("text-decoration", "underline overline");
                }
            }
            else
            {
                // The title comes from the query string and is HTML-encoded before being shown.
                this.lblHeat.Text = HttpUtility.HtmlEncode(base.Request.QueryString["szTitle"]);
                this.lblHeat.Attributes.Add("onclick", "parent.ShowDetails()");
                if (base.Request.QueryString["close"] != null)
                {
                    this.lblHeat.Style.Add("text-decoration", "underline overline");
                }
            }
            this.szHeatId.Value = szHid;
            // Client-side limit of 250 characters on notes; SaveSettings separately truncates to
            // 255.
            this.txtNotes.Attributes.Add("onKeyPress", "return(this.value.length<250);");
            this.txtSch1.Attributes.Add("onchange", "numcheck('txtSch1','Scholarship 1st')");
            this.txtSch2.Attributes.Add("onchange", "numcheck('txtSch2','Scholarship 2nd')");
            this.txtSch3.Attributes.Add("onchange", "numcheck('txtSch3','Scholarship 3rd')");
            this.txtSch4.Attributes.Add("onchange", "numcheck('txtSch4','Scholarship 4th')");
            this.txtSch5.Attributes.Add("onchange", "numcheck('txtSch5','Scholarship 5th')");
            this.txtSch6.Attributes.Add("onchange", "numcheck('txtSch6','Scholarship 6th')");
            this.txtSch7.Attributes.Add("onchange", "numcheck('txtSch7','Scholarship 7th')");
            this.txtSch8.Attributes.Add("onchange", "numcheck('txtSch8','Scholarship 8th')");
            this.txtHeatNo.Attributes.Add("onchange", "numcheck('txtHeatNo','heat number')");
            this.txtCHeats.Attributes.Add("onchange", "numcheck('txtCHeats','number of heats')");
            this.txtCRecall.Attributes.Add("onchange", "numcheck('txtCRecall','couples recalled')");
            // The all-events option is hidden whenever Global.fLock is true.
            if (Global.fLock())
            {
                this.genAllEvent.Visible = false;
            }
            if (!base.IsPostBack)
            {
                OdbcCommand cmd = new OdbcCommand("", this.odbcCon);
                // Column 7 is uidbase for round and Part 2 rows and uidheat otherwise, so
                // m_uidheat always names the base heat. Column 3 is the time adjustment in whole
                // minutes.
                cmd.CommandText = "SELECT szNotes, wHeatNo, szDances, TRUNCATE(wcsecAdj/60,0), wcflight, wcrecall, szPrizeVal, IF(uidheat<" + 0xffffffU + ",uidbase,uidheat), wcurses, cast(uidheat as signed), cast(uidbase as char), iround, crounds, wcsecadj, wccouples ";
                cmd.CommandText = cmd.CommandText + "FROM dbheat WHERE uidheat=0x" + SqlHex(this.szHeatId.Value);
                OdbcDataReader rdrHeat = cmd.ExecuteReader(CommandBehavior.SingleRow);
                if (rdrHeat.Read())
                {
                    this.txtNotes.Text = rdrHeat.GetString(0);
                    this.m_wHeatNo.Value = rdrHeat.GetInt64(1).ToString();
                    this.txtHeatNo.Text = rdrHeat.GetInt64(1).ToString();
                    this.txtDances.Text = rdrHeat.GetString(2);
                    this.m_szDances.Value = this.txtDances.Text;
                    this.txtTimeAdj.Text = rdrHeat.GetInt64(3).ToString();
                    this.txtCHeats.Text = rdrHeat.GetInt64(4).ToString();
                    this.txtCRecall.Text = rdrHeat.GetInt64(5).ToString();
                    this.m_uidheat.Value = rdrHeat.GetInt64(7).ToString();
                    this.m_iSesCur.Value = rdrHeat.GetInt64(8).ToString();
                    // The delete-empty button appears only when couples, iround and crounds are
                    // all 0.
                    this.btnDelEmpty.Visible = (rdrHeat.GetInt64(14) == 0L) && ((rdrHeat.GetInt64(11) == 0L) && (rdrHeat.GetInt64(12) == 0L));
                    // A row below 0x1ffff with uidbase 0 is treated as a break. For a break,
                    // iround marks it private, crounds is shown as the header checkbox, and
                    // wcsecadj is converted from seconds to minutes.
                    if ((((ulong) rdrHeat.GetInt64(9)) < 0x1ffffL) && (rdrHeat.GetString(10) == "0"))
                    {
                        this.brkDesc.Text = this.txtNotes.Text;
                        this.brkPublic.Checked = this.brkPrivate.Checked = false;
                        if (rdrHeat.GetInt64(11) != 0L)
                        {
                            this.brkPrivate.Checked = true;
                        }
                        else
                        {
                            this.brkPublic.Checked = true;
                        }
                        this.chkHeader.Checked = rdrHeat.GetInt64(12) != 0L;
                        this.brkMin.Text = (rdrHeat.GetInt32(13) / 60).ToString();
                    }
                    else
                    {
                        this.brkModBtn.Text = "";
                        this.brkDelBtn.Text = "";
                    }
                    string szPrizeVal = rdrHeat.GetString(6);
                    // Prize values are stored as "(500)(250)". Each step takes the text between
                    // the opening character and the first ')' and drops that pair: "500" goes to
                    // box 1, then "250" to box 2, and the empty remainder stops the parsing.
                    if (szPrizeVal.Length > 1)
                    {
                        this.txtSch1.Text = szPrizeVal.Substring(1, szPrizeVal.IndexOf(')') - 1);
                        szPrizeVal = szPrizeVal.Substring(szPrizeVal.IndexOf(")") + 1);
                    }
                    if (szPrizeVal.Length > 1)
                    {
                        this.txtSch2.Text = szPrizeVal.Substring(1, szPrizeVal.IndexOf(')') - 1);
                        szPrizeVal = szPrizeVal.Substring(szPrizeVal.IndexOf(")") + 1);
                    }
                    if (szPrizeVal.Length > 1)
                    {
                        this.txtSch3.Text = szPrizeVal.Substring(1, szPrizeVal.IndexOf(')') - 1);
                        szPrizeVal = szPrizeVal.Substring(szPrizeVal.IndexOf(")") + 1);
                    }
                    if (szPrizeVal.Length > 1)
                    {
                        this.txtSch4.Text = szPrizeVal.Substring(1, szPrizeVal.IndexOf(')') - 1);
                        szPrizeVal = szPrizeVal.Substring(szPrizeVal.IndexOf(")") + 1);
                    }
                    if (szPrizeVal.Length > 1)
                    {
                        this.txtSch5.Text = szPrizeVal.Substring(1, szPrizeVal.IndexOf(')') - 1);
                        szPrizeVal = szPrizeVal.Substring(szPrizeVal.IndexOf(")") + 1);
                    }
                    if (szPrizeVal.Length > 1)
                    {
                        this.txtSch6.Text = szPrizeVal.Substring(1, szPrizeVal.IndexOf(')') - 1);
                        szPrizeVal = szPrizeVal.Substring(szPrizeVal.IndexOf(")") + 1);
                    }
                    if (szPrizeVal.Length > 1)
                    {
                        this.txtSch7.Text = szPrizeVal.Substring(1, szPrizeVal.IndexOf(')') - 1);
                        szPrizeVal = szPrizeVal.Substring(szPrizeVal.IndexOf(")") + 1);
                    }
                    if (szPrizeVal.Length > 1)
                    {
                        this.txtSch8.Text = szPrizeVal.Substring(1, szPrizeVal.IndexOf(')') - 1);
                    }
                }
                rdrHeat.Close();
                cmd.CommandText = "SELECT wpkgDisc FROM dbheat WHERE uidheat=" + this.m_iSesCur.Value;
                // The round-option script runs whenever either generation choice changes.
                this.genAllEvent.Attributes.Add("onchange", "SetRndOpts()");
                this.genThisEvent.Attributes.Add("onchange", "SetRndOpts()");
            }
        }

        /// <summary>
        /// Writes the form back to the heat given by hid, then copies its notes to every round row
        /// linked to it.
        /// </summary>
        protected void SaveSettings(object sender, EventArgs e)
        {
            OdbcCommand cmd = new OdbcCommand("", this.odbcCon);
            string szPrizeVal = "";
            string szNotes = Global.szAsciiOnly(this.txtNotes.Text);
            // Notes are kept to ASCII and at most 255 characters.
            if (szNotes.Length > 0xff)
            {
                szNotes = szNotes.Substring(0, 0xff);
            }
            // "0" is prefixed so an empty box parses as 0 and is skipped; text that is not digits
            // makes int.Parse throw. Skipped boxes close up, so 500, empty, 300 is saved as
            // "(500)(300)" and 300 reloads into box 2.
            if (int.Parse("0" + this.txtSch1.Text) > 0)
            {
                szPrizeVal = szPrizeVal + "(" + this.txtSch1.Text + ")";
            }
            if (int.Parse("0" + this.txtSch2.Text) > 0)
            {
                szPrizeVal = szPrizeVal + "(" + this.txtSch2.Text + ")";
            }
            if (int.Parse("0" + this.txtSch3.Text) > 0)
            {
                szPrizeVal = szPrizeVal + "(" + this.txtSch3.Text + ")";
            }
            if (int.Parse("0" + this.txtSch4.Text) > 0)
            {
                szPrizeVal = szPrizeVal + "(" + this.txtSch4.Text + ")";
            }
            if (int.Parse("0" + this.txtSch5.Text) > 0)
            {
                szPrizeVal = szPrizeVal + "(" + this.txtSch5.Text + ")";
            }
            if (int.Parse("0" + this.txtSch6.Text) > 0)
            {
                szPrizeVal = szPrizeVal + "(" + this.txtSch6.Text + ")";
            }
            if (int.Parse("0" + this.txtSch7.Text) > 0)
            {
                szPrizeVal = szPrizeVal + "(" + this.txtSch7.Text + ")";
            }
            if (int.Parse("0" + this.txtSch8.Text) > 0)
            {
                szPrizeVal = szPrizeVal + "(" + this.txtSch8.Text + ")";
            }
            cmd.CommandText = "UPDATE dbheat SET ";
            cmd.CommandText = cmd.CommandText + "szNotes='" + SqlText(szNotes) + "', ";
            cmd.CommandText = cmd.CommandText + "wHeatNo=0" + SqlNumber(this.txtHeatNo.Text) + ", ";
            // Apostrophes in dances become backticks before escaping.
            cmd.CommandText = cmd.CommandText + "szDances='" + SqlText(this.txtDances.Text.Replace("'", "`")) + "', ";
            // The time adjustment is entered in minutes and stored in seconds.
            cmd.CommandText = cmd.CommandText + "wcsecAdj=(0" + SqlNumber(this.txtTimeAdj.Text) + "*60), ";
            cmd.CommandText = cmd.CommandText + "wcflight=0" + SqlNumber(this.txtCHeats.Text) + ", ";
            cmd.CommandText = cmd.CommandText + "wcrecall=0" + SqlNumber(this.txtCRecall.Text) + ", ";
            cmd.CommandText = cmd.CommandText + "szprizeval='" + szPrizeVal + "' ";
            cmd.CommandText = cmd.CommandText + "WHERE uidheat=0x" + SqlHex(this.szHeatId.Value);
            Global.ExecuteNonQuery(cmd);
            cmd.CommandText = "UPDATE dbheat SET ";
            // cmdRoundNotes is the same command object as cmd, not a copy.
            OdbcCommand cmdRoundNotes = cmd;
            // Only round rows above 0x1ffff whose uidbase is this heat receive the notes; rows
            // with uidbase 0 are excluded.
            cmdRoundNotes.CommandText = cmdRoundNotes.CommandText + "szNotes='" + SqlText(szNotes) + "' WHERE uidheat>" + 0x1ffffUL + " AND uidbase!=0 AND uidbase=0x" + SqlHex(this.szHeatId.Value);
            Global.ExecuteNonQuery(cmd);
        }
    }
}
