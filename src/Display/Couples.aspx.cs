/*
 * Renders the entries of the heat flagged in dbheat (frun bit 0x1000 set) on a display page, in
 * one of two tables. The first request only stores that heat's couple count in the cCouples hidden
 * field. On postback, Page_Load compares that count, with docHeight and docWidth, to the space
 * available. It then calls either Names, which lists each couple's number and names per heat, or
 * Numbers, which packs bare couple numbers into a grid. Both use the connection GetOpenCon opens
 * in Page_Load and Page_Unload closes, and share the floor colour table.
 */
using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Drawing;

using System.Data;
using System.Data.Odbc;
using System.Globalization;
using PELVITOLib;

namespace Onsite_Server.Display
{
    public partial class Couples : System.Web.UI.Page
    {
        /// <summary>
        /// Filter clause that Names builds for its second dbheat query: either one heat matched by
        /// its hex id, or every heat of its group.
        /// </summary>
        private string m_szFilt = "";
        /// <summary>
        /// Hex id of the flagged heat as read by Names; it is used to build m_szFilt.
        /// </summary>
        private string m_szHeatId;
        /// <summary>
        /// Opened by GetOpenCon. Numbers and Names use this field directly, so GetOpenCon must run
        /// before either of them.
        /// </summary>
        private OdbcConnection odbcCon;
        /// <summary>
        /// Indexed by floor number: index 0 is for no floor, 1 for floor A, 2 for floor B, and so
        /// on up to index 7.
        /// </summary>
        private Color []rgFloorColor = { Color.Black, Color.DarkViolet, Color.DarkSeaGreen, Color.DarkRed, Color.DeepPink, Color.DarkBlue, Color.DarkKhaki, Color.DarkGray };

        /// <summary>
        /// Reuses the connection while it is open. Otherwise it closes any stale one, gets a new
        /// one from Global.conEvent and opens it; if opening fails, the browser is sent to the
        /// default page.
        /// </summary>
        private OdbcConnection GetOpenCon()
        {
            if (odbcCon == null || odbcCon.State != ConnectionState.Open)
            {
                if ( odbcCon != null)
                    odbcCon.Close();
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
        /// Releases the connection that GetOpenCon opened for this request.
        /// </summary>
        protected void Page_Unload(object sender, EventArgs e)
        {
            if ( odbcCon != null)
                odbcCon.Close();
        }

        /// <summary>
        /// Fills tblNums with a grid of cCols cells per row. Each heat gets a full-width header
        /// row, followed by rows whose first cell is a skill label or a blank and whose other cells
        /// are couple numbers. Heats sharing a group are merged under one header, with each further
        /// heat adding a floor cell and a skill cell inline.
        /// </summary>
        protected void Numbers(int cCols)
        {
            tblNames.Visible = false;
            tblNums.Visible = true;
            tblNums.Rows.Clear();

            OdbcCommand odbcCmd = new OdbcCommand("", odbcCon);

            // Finds the flagged heat. Its uidgroup decides whether the entry query below is
            // limited to that heat or spans its whole group.
            odbcCmd.CommandText = "SELECT uidheat, uidgroup FROM dbheat WHERE frun&0x1000!=0";
            OdbcDataReader dbReader = odbcCmd.ExecuteReader();
            if (dbReader.Read())
            {
                // Both queries return the same columns: 0 couple number text, 1 heat number, 2
                // group, 3 hex base id, 4 hex heat id, 5 heat id, 6 follower initials, 9 frun, 10
                // rounds, 11 dances, 12 base id, and 13 floor taken from bits 20-23 of fflags.
                // Only checked-in entries with the 16 bit of fcheckin clear are kept.
                if (dbReader.GetInt64(1) == 0)
                    odbcCmd.CommandText = "SELECT cast(wcno as char) as wc, wheatno, uidgroup, hex(uidbase), hex(uidheat), uidheat, cast(UPPER(concat(substring(szfirst,1,1),substring(szlast,1,1))) as char), wcurord, wcno, frun, crounds, szDances, uidbase, (fflags>>20)&0xF FROM dbentry, dbheat, dbcomp WHERE uidht=uidheat AND lidfollow=lidno  AND uidheat=" + dbReader.GetValue(0).ToString() + " AND fcheckin>0 AND fcheckin&" + 16 + "=0  order by wcurord, wcno";
                else
                    odbcCmd.CommandText = "SELECT cast(wcno as char) as wc, wheatno, uidgroup, hex(uidbase), hex(uidheat), uidheat, cast(UPPER(concat(substring(szfirst,1,1),substring(szlast,1,1))) as char), wcurord, wcno, frun, crounds, szDances, uidbase, (fflags>>20)&0xF FROM dbentry, dbheat, dbcomp WHERE uidht=uidheat AND lidfollow=lidno  AND  uidgroup=" + dbReader.GetValue(1).ToString() + " AND fcheckin>0 AND fcheckin&" + 16 + "=0  order by wcurord, wcno";
            }
            else
                return;
            // The first reader is closed before the command is reused for the entry query.
            dbReader.Close();

            dbReader = odbcCmd.ExecuteReader();
            // If there are no checked-in entries, tblNums is left empty.
            if (!dbReader.HasRows)
                return;
            TableRow tr = null;
            TableCell td;
            ulong uSkill;
            ulong uHeat;
            // lOldBase holds the previous row's group and lOldbase the previous row's heat id.
            // Together they tell another heat of the same group apart from an unrelated new heat.
            Int64 lOldBase = -1;
            ulong lOldbase = 0;

            Int64 iFloor;
            char chFlor;
            // Floor of the last floor cell written, so that a floor label appears only when the
            // floor changes.
            Int64 lLastfloor = 0;

            while (dbReader.Read())
            {
                // The ids are read as text and parsed so they can be held as ulong for the bit
                // shifts below.
                uSkill = (ulong)decimal.Parse(dbReader.GetValue(12).ToString());
                uHeat = (ulong)decimal.Parse(dbReader.GetValue(5).ToString());

                iFloor = dbReader.GetInt64(13);
                // Floor 1 maps to 'A', floor 2 to 'B', and so on.
                chFlor = (char)((int)'A' + (byte)(iFloor - 1));

                string szUno = dbReader.GetString(0);
                Int64 lAbaseNo = dbReader.GetInt64(1);
                Int64 lGroupNo = dbReader.GetInt64(2);
                string szFlags = dbReader.GetString(4);

                // Initials shown after a couple number in small blue bold text, when iScrT and
                // iRound allow it below.
                string szNR = "<b style='font-size: 8pt; color:blue'>" + dbReader.GetValue(6).ToString() + "</b>";
                // For heat ids below 0xFFFFFF, this value is replaced just below by the same 0x8E
                // bits of the hex base id.
                Int32 iScrT = (int)(uHeat & 0x8E);
                Int32 iEleminated = (int)dbReader.GetInt64(9) & 0x1000;
                Int32 iRound = (int)dbReader.GetInt64(10);
                string szDance = " (" + dbReader.GetString(11) + ")";
                // The dance suffix is dropped when the dance list has fewer than two characters;
                // for example, an empty list gives " ()", which has length 3.
                if (szDance.Length < 5)
                    szDance = "";
                if (uHeat < 0xFFFFFF)
                    iScrT = (Int32.Parse(dbReader.GetString(3), System.Globalization.NumberStyles.HexNumber)) & 0x8E;
                // This row has the same non-zero group as the previous row but a different heat.
                // Instead of getting its own header, the heat is appended to the current row as a
                // floor cell (if the floor changed) and a skill cell.
                if ((lGroupNo != 0) && (lGroupNo == lOldBase) && (uHeat != lOldbase))
                {
                    td = new TableCell();

                    if (iFloor != lLastfloor)
                    {
                        td.Text = " Flr: " + chFlor.ToString();
                        td.BackColor = rgFloorColor[iFloor];
                        td.ForeColor = System.Drawing.Color.White;
                        td.HorizontalAlign = HorizontalAlign.Center;

                        lLastfloor = iFloor;

                        // When the new floor is above 1, the current row is flushed so that the
                        // new floor's label starts a fresh row.
                        if (lLastfloor > 1)
                        {
                            tblNums.Rows.Add(tr);
                            tr = new TableRow();
                        }

                        tr.Cells.Add(td);

                        td = new TableCell();
                    }

                    // Heat ids above 0xFFFFFF carry the skill code in their own bits 8-23;
                    // otherwise the code comes from the same bits of the base id. For example,
                    // heat id 0x1053000 gives code 0x0530.
                    if (uHeat > 0xFFFFFF)
                        td.Text = SzSkill((int)((uHeat >> 8) & 0xFFFF));
                    else
                        td.Text = SzSkill((int)((uSkill >> 8) & 0xFFFF));

                    tr.Cells.Add(td);
                }
                else if (uHeat != lOldbase)
                {
                    // A new heat: the row built so far is flushed, and a header row spanning all
                    // cCols columns is started.
                    if (tr != null)
                        tblNums.Rows.Add(tr);
                    tr = new TableRow();
                    TableHeaderCell th = new TableHeaderCell();
                    th.ColumnSpan = cCols;

                    // The header is red when this heat's frun has its 0x1000 bit set.
                    if (iEleminated != 0)
                        th.ForeColor = System.Drawing.Color.Red;

                    // For ids below 0x1FFFF, the header text comes from the initials column. A row
                    // whose text contains "class=N1" is skipped; because the old markers are not
                    // updated, the next row of this heat goes through this branch again.
                    if (uHeat < 0x1FFFF)
                    {
                        th.Text = dbReader.GetString(6);
                        if (th.Text.IndexOf("class=N1") > 0)
                            continue;
                    }
                    else
                    {
                        th.Font.Size = new FontUnit(14);

                        // Grouped heats show their heat number in brackets ahead of the event
                        // description.
                        if (lGroupNo != 0)
                            th.Text += "[" + lAbaseNo + "] ";
                        th.Text = th.Text + Global.GetEventDesc(szFlags, false, lGroupNo != 0) + szDance;
                    }
                    tr.Cells.Add(th);
                    tblNums.Rows.Add(tr);

                    tr = new TableRow();

                    // The first row under a header gets a floor cell and a skill cell when the
                    // floor differs from the last one shown.
                    if ((iFloor != lLastfloor) && (iFloor > 0))
                    {
                        td = new TableCell();

                        td.Text = " Flr: " + chFlor.ToString();
                        td.BackColor = rgFloorColor[iFloor];
                        td.ForeColor = System.Drawing.Color.White;
                        td.HorizontalAlign = HorizontalAlign.Center;

                        lLastfloor = iFloor;

                        tr.Cells.Add(td);

                        td = new TableCell();

                        if (uHeat > 0xFFFFFF)
                            td.Text = SzSkill((int)((uHeat >> 8) & 0xFFFF));
                        else
                            td.Text = SzSkill((int)((uSkill >> 8) & 0xFFFF));

                        tr.Cells.Add(td);
                    }

                    // Rows with an empty couple number add only the header, and the old markers
                    // stay unchanged.
                    if (szUno == "") continue;
                }
                // The markers are updated only for rows that reach this point, that is, rows that
                // will place a couple number.
                lOldBase = lGroupNo;
                lOldbase = uHeat;

                // The row wraps once it holds cCols cells, counting the label cell.
                if (tr.Cells.Count == cCols)
                {
                    tblNums.Rows.Add(tr);
                    tr = new TableRow();
                }

                // Each grid row starts with a label cell: the skill for grouped heats whose id
                // exceeds 0xFFFFFF, otherwise a blank. This makes couple numbers line up from the
                // second column.
                if (tr.Cells.Count == 0)
                {
                    td = new TableCell();
                    if ((lGroupNo != 0) && (uHeat > 0xFFFFFF))
                        td.Text = SzSkill((int)((uHeat >> 8) & 0xFFFF));
                    else
                        td.Text = "&nbsp;";
                    tr.Cells.Add(td);
                }

                td = new TableCell();
                td.Text = szUno ?? "";

                // Initials are shown only when iScrT is non-zero and the heat has fewer than two
                // rounds.
                if ((iScrT != 0) && (iRound < 2)) 
                    td.Text += szNR;

                tr.Cells.Add(td);
            }
            // A row that holds only its label cell is not added.
            if (tr.Cells.Count > 1)
                tblNums.Rows.Add(tr);

            dbReader.Close();
        }
        /// <summary>
        /// Builds a green bold label from a 16-bit code: the high byte goes to Global.GetShortAge
        /// and the low byte picks one letter. For example, 0x0530 gives the GetShortAge(5) text, a
        /// space if that text is not empty, then "S".
        /// </summary>
        private string SzSkill(int hid)
        {
            string sz = "";
            sz += Global.GetShortAge(hid >> 8);
            if (sz.Length > 0)
                sz += " ";

            sz = "<b style='font-size: 8pt; color:green;'>" + sz;
            // Each letter covers one or more small code ranges; for example, 0x28-0x2D and 0x68
            // give "B", while 0x30-0x35 and 0x70-0x71 give "S".
            switch (hid & 0xff)
            {
                case 0x20: sz += "N"; break;       case 0x21: sz += "N"; break;
                
                case 0x28: sz += "B"; break; case 0x29: sz += "B"; break;
                case 0x2A: sz += "B"; break; case 0x2B: sz += "B"; break;
                case 0x2C: sz += "B"; break; case 0x2D: sz += "B"; break;

                case 0x30: sz += "S"; break; case 0x31: sz += "S"; break;
                case 0x32: sz += "S"; break; case 0x33: sz += "S"; break;
                case 0x34: sz += "S"; break; case 0x35: sz += "S"; break;

                case 0x38: sz += "G"; break; case 0x39: sz += "G"; break;
                case 0x3A: sz += "G"; break; case 0x3B: sz += "G"; break;
                case 0x3C: sz += "G"; break; case 0x3D: sz += "G"; break;

                case 0x3E: sz += "O"; break; case 0x3f: sz += "O"; break;

                case 0x68: sz += "B"; break;

                case 0x70: sz += "S"; break; case 0x71: sz += "S"; break;

                case 0x78: sz += "G"; break; case 0x79: sz += "G"; break;

                case 0x80: sz += "N"; break; case 0x81: sz += "N"; break;

                case 0x82: sz += "P"; break; case 0x83: sz += "P"; break;

                case 0x84: sz += "R"; break;
                case 0x85: sz += "O"; break;

                case 0x86: sz += "C"; break; case 0x87: sz += "C"; break;

                case 0xC0: sz += "O"; break;

                // An unknown low byte drops both the age text and the opening tag, so only the
                // closing tag is returned.
                default:
                    sz = "";
                    break;
            }

            sz += "</b>";
            return sz;
        }
        /// <summary>
        /// Fills tblNames with one block per heat, covering the flagged heat's whole group or that
        /// heat alone, ordered by floor. Each block has a floor line when the floor changes, a red
        /// event header, and one row per checked-in couple showing its number and both names.
        /// </summary>
        protected void Names()
        {
            tblNames.Visible = true;
            tblNums.Visible = false;

            int cPairs = 0;

            OdbcCommand odbcCmd = new OdbcCommand("", odbcCon);

            odbcCmd.CommandText = "SELECT cast(uidheat as signed), uidgroup, wcurord, szDances, frun, wheatno, iround, wcflight,  cast(hex(uidheat) as char) FROM dbheat WHERE frun&0x1000!=0";

            OdbcDataReader dbReader = odbcCmd.ExecuteReader();

            if (dbReader.Read())
            {
                long lLastHeat = dbReader.GetInt64(0);
                m_szHeatId = dbReader.GetString(8);

                TableRow tr;
                TableCell td;
                string szDances = dbReader.GetString(3);
                Int64 lCount = dbReader.GetInt64(2);
                Int64 lFlag = dbReader.GetInt64(4);
                Int64 lHeatNo = dbReader.GetInt64(7);
                uint uGid = (uint)dbReader.GetInt64(1);
                // A round value of 0 is treated as a final: rotation headings are left out, but
                // entry notes are shown.
                bool bFinal = dbReader.GetInt64(6) == 0;
                uint uFinalHeat = 0;

                // Filter for the heat list: the single heat matched by hex literal, or the whole
                // group when uidgroup is non-zero.
                m_szFilt = "uidheat=0x" + m_szHeatId;
                if (uGid != 0)
                    m_szFilt = "uidgroup=" + uGid;

                dbReader.Close();

                odbcCmd.CommandText = "SELECT cast(uidheat as signed), 'style', cast(hex(uidheat) as char), uidgroup, ";
                odbcCmd.CommandText += "cast(wHeatNo as char), cast(hex(uidheat) as char), szNotes, iRound, szDances, wccouples, fflags&" + 0xF00000;
                odbcCmd.CommandText += " FROM dbheat as ht ";
                odbcCmd.CommandText += "WHERE " + m_szFilt + " ";
                // Sorting by the floor bits of fflags first keeps each floor's heats together for
                // the floor lines below; within a floor, longer dance lists and larger fields come
                // first.
                odbcCmd.CommandText += "ORDER BY fflags&" + 0xF00000 + ", length(szDances) desc, wccouples desc, wcurord";

                dbReader = odbcCmd.ExecuteReader();
                szDances = "";
                Int64 LastFloor = 0;

                while (dbReader.Read())
                {
                    // Column 10 is fflags masked to bits 20-23, and a floor line is emitted
                    // whenever it changes. Because LastFloor starts at 0, heats with no floor bits
                    // get no floor line.
                    if (LastFloor != dbReader.GetInt64(10))
                    {
                        LastFloor = dbReader.GetInt64(10);

                        tr = new TableRow();

                        td = new TableCell();
                        td.Font.Bold = true;
                        // For example, a masked value of 0x200000 gives floor 2, shown as 'B' in
                        // DarkSeaGreen.
                        Int64 floor = (LastFloor >> 20) & 0x7;
                        td.ForeColor = rgFloorColor[floor];
                        td.Text = "Floor: " + ((char)('A' + (char)floor - 1)).ToString() + " --------";
                        td.ColumnSpan = 5;
                        tr.Cells.Add(td);
                        tblNames.Rows.Add(tr);
                    }
                    string szFlag = dbReader.GetString(2);

                    tr = new TableRow();

                    TableHeaderCell th = new TableHeaderCell();
                    th.Font.Bold = true;
                    th.Font.Name = "serif";
                    th.Font.Size = new FontUnit(14);
                    th.ForeColor = System.Drawing.Color.Red;
                    // The header is built from the heat id in hex.
                    th.Text = Global.GetEventDesc(szFlag, false, false);

                    if (szDances == "")
                        szDances = dbReader.GetString(8);

                    th.ColumnSpan = 5;
                    tr.Cells.Add(th);
                    tblNames.Rows.Add(tr);

                    ulong lHeatId = (ulong)dbReader.GetInt64(0);
                    OdbcCommand odbcCmd2 = new OdbcCommand("", odbcCmd.Connection);

                    // For each heat, the query returns the lead and follow names (the follow is
                    // blank when it is the same person), the rotation lrotation%100 in column 7
                    // and the entry notes in column 12. It keeps checked-in entries with the 16
                    // bit of fcheckin clear, ordered by rotation and then couple number.
                    odbcCmd2.CommandText = "SELECT cast(concat(wcno,'] ') as char), concat(his.szfirst,' ',his.szlast), ";
                    odbcCmd2.CommandText += "if(lidlead!=lidfollow, concat(her.szfirst, ' ',her.szlast),''), ";
                    odbcCmd2.CommandText += "fcheckin, lidlead, lidfollow, iPlace ";
                    odbcCmd2.CommandText += ", lrotation%100 as rotate, 0 ";
                    odbcCmd2.CommandText += ", ((his.chType!=her.chType)&& her.chType=\'A\'), ";
                    odbcCmd2.CommandText += "concat(his.szschool,' - ',his.szCity,', ',his.szState,', ',his.szCountry), ";
                    odbcCmd2.CommandText += "concat(her.szschool,' - ',her.szCity,', ',her.szState,', ',her.szCountry) ";
                    odbcCmd2.CommandText += ", dbentry.szNotes ";
                    odbcCmd2.CommandText += "FROM dbentry, dbcomp AS his, dbcomp AS her ";
                    odbcCmd2.CommandText += "WHERE uidht=" + lHeatId + " AND his.lidno = lidlead AND her.lidno=lidfollow  AND fcheckin>0 AND fcheckin&" + 16 + "=0 ORDER BY ";
                    odbcCmd2.CommandText += "rotate, ";
                    odbcCmd2.CommandText += "wcno";

                    OdbcDataReader dbReader2 = odbcCmd2.ExecuteReader();
                    while (dbReader2.Read())
                    {
                        cPairs++;

                        // Outside finals, a "=== Heat n ===" line precedes each change of rotation
                        // value. uFinalHeat starts at 0 and persists across heats, so rotation 0
                        // at the start, or a heat opening with the previous heat's last value,
                        // gets no line.
                        if (!bFinal)
                        {
                            uint uRpt = (uint)dbReader2.GetInt64(7);

                            if (uRpt != uFinalHeat)
                            {
                                // echo report heat number
                                tr = new TableRow();

                                td = new TableCell();
                                td.ColumnSpan = 5;
                                td.HorizontalAlign = HorizontalAlign.Center;
                                td.Font.Bold = true;

                                uFinalHeat = uRpt;
                                td.Text = "=== Heat " + uFinalHeat + " ===";
                                tr.Cells.Add(td);
                                tblNames.Rows.Add(tr);
                            }
                        }

                        bool bNat = dbReader2.GetBoolean(9);
                        tr = new TableRow();
                        tr.Style.Add("color", "#000000");
                        td = new TableCell();
                        tr.Cells.Add(td);
                        td = new TableCell();
                        td.Font.Bold = true;
                        td.Text = dbReader2.GetString(0);
                        tr.Cells.Add(td);
                        td = new TableCell();
                        td.Font.Bold = true;
                        // For solo entries the follow name is an empty string, which leaves a
                        // trailing comma.
                        td.Text = dbReader2.GetString(1) + ", " + dbReader2.GetString(2);
                        tr.Cells.Add(td);
                        tblNames.Rows.Add(tr);

                        // In finals, non-empty entry notes get their own indented, smaller row
                        // under the couple.
                        if (bFinal && dbReader2.GetString(12).Length > 0)
                        {
                            tr = new TableRow();
                            td = new TableCell();
                            td.ColumnSpan = 2;
                            td.Text = "&nbsp";
                            tr.Cells.Add(td);
                            td = new TableCell();
                            td.Font.Size = FontUnit.Point(9);
                            td.Font.Bold = false;
                            td.Text = "&nbsp;&nbsp;&nbsp;&nbsp;" + dbReader2.GetString(12);
                            tr.Cells.Add(td);
                            tblNames.Rows.Add(tr);
                        }
                    }
                    dbReader2.Close();
                }
                dbReader.Close();
            }
        }

        protected void Page_Load(object sender, EventArgs e)
        {
            // The connection is opened here, before either branch runs, because Numbers and Names
            // rely on it.
            GetOpenCon();

            if ( IsPostBack)
            {
                // These values come from the hidden fields posted back; int.Parse throws if any of
                // them is empty or not a number.
                int iHt = int.Parse(docHeight.Value);
                int iWd = int.Parse(docWidth.Value);
                int iCp = int.Parse(cCouples.Value);

                // Numbers is used when the window is under 100 pixels high, or when there are more
                // couples than 25-pixel rows fit below a 30-pixel margin. For example, a height of
                // 730 fits 28 rows, so 30 couples at width 1200 give a Numbers grid of 20 columns.
                if ( iHt < 100 ||  iCp > (iHt-30)/25)
                    Numbers(iWd/60);
                else
                    Names();

            }
            else
            {

                OdbcCommand odbcCmd = new OdbcCommand("", odbcCon);
                odbcCmd.CommandText = "SELECT wccouples FROM dbheat WHERE frun&0x1000!=0";

                try
                {
                    // With no flagged heat, ExecuteScalar returns null and ToString throws; the
                    // empty catch then leaves cCouples unchanged.
                    cCouples.Value = odbcCmd.ExecuteScalar().ToString() ?? "";
                }
                catch {};
            }

        }
    }
}
