/*
 * Lists the heats coming up next in the current session as rows of entry numbers, sized to the
 * browser window. Every request sets the time label; only a postback, which carries the window
 * size, calls ListEvents. ListEvents finds the session, publishes it through Global.SetCCouples
 * and walks the upcoming heats in order. It adds a header row for each heat or group and then
 * fills cell rows through the shared m_tr field, either directly or through insertEvent. The
 * fields m_tr, rowHeight and iFloorCur carry state between ListEvents and insertEvent, so
 * rowHeight and m_tr must be set before insertEvent runs.
 */
using System;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Data.Odbc;
using System.Web.UI.WebControls;
using System.Drawing;

namespace Onsite_Server
{
    namespace Display  {
        public class Upcoming: Page {
            OdbcConnection odbcCon = null;

            protected HtmlHead Head1;
            protected HtmlForm form1;
            protected Table tblLayout;
            protected TableCell cellTitle;
            protected HtmlGenericControl titleText;
            protected TableCell cellTime;
            protected HtmlGenericControl lblTime;
            protected TableCell cellNames;
            protected Table listTbl;
            protected TableRow rowLogo;
            protected TableCell cellEvent;
            protected HiddenField docWidth;
            protected HiddenField docHeight;
            protected HiddenField cCouples;

            /// <summary>
            /// Reuses the connection while it is open; otherwise it recreates and opens one through
            /// Global.conEvent, redirecting to the default page (which ends the request) if opening
            /// fails.
            /// </summary>
            OdbcConnection GetOpenCon()
            {
                if (odbcCon == null || odbcCon.State != System.Data.ConnectionState.Open)
                {
                    if (odbcCon != null)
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
            /// Closes the request's connection at the end of each request.
            /// </summary>
            protected void Page_Unload(object sender, EventArgs e)
            {
                if (odbcCon != null)
                {
                    odbcCon.Close();
                }
            }

            protected void Page_Load(object sender, EventArgs e)
            {
                if (IsPostBack)
                {
                    this.GetOpenCon();
                    // int.Parse throws on a missing or non-numeric value; the size is clamped to
                    // at least 600x800 and 48 is taken off the height.
                    int wHt = int.Parse(docHeight.Value);
                    if (wHt < 600)
                        wHt = 600;
                    int wWd = int.Parse(docWidth.Value);
                    if (wWd < 800)
                        wWd = 800;
                    ListEvents(wHt - 48, wWd);
                }
                lblTime.InnerHtml = "Time<br>" + DateTime.Now.ToString("h:mm");
            }
            private System.Drawing.Color[] rgFloorColor = new Color[]
                                                    {Color.Black, Color.DarkViolet, Color.DarkSeaGreen, Color.DarkRed, Color.DeepPink, Color.DarkBlue, Color.DarkKhaki, Color.DarkGray };

            /// <summary>
            /// m_tr is the row currently being filled with cells; callers create it, and
            /// insertEvent may replace it when it fills up.
            /// </summary>
            TableRow m_tr;
            /// <summary>
            /// Set once per ListEvents call before any row is created.
            /// </summary>
            int rowHeight;

            /// <summary>
            /// Reads the checked-in entries of heat wHeat, giving each entry's number and the
            /// upper-case initials of the follower's first and last names, e.g. "Anna Lee" gives
            /// "AL".
            /// </summary>
            public void insertEvent(long wHeat, bool fInitial = false)
            {
                OdbcCommand cmdCurHeat = new OdbcCommand("SELECT cast(wcno as char), cast(UPPER(concat(substring(szfirst,1,1),substring(szlast,1,1))) as char) FROM dbentry, dbcomp " +
                                                       "WHERE uidht=" + wHeat + " AND lidfollow=lidno AND fCheckin>0 AND fcheckin&"+16 + "=0 " +
                                                       "ORDER BY wcno", GetOpenCon());
                OdbcDataReader drcurrent = cmdCurHeat.ExecuteReader();

                while (drcurrent.Read())
                {
                    // Once m_tr holds 18 cells it is appended and a new row started, so no row
                    // exceeds the 18 columns spanned by the headers; the last partial row is left
                    // for the caller to append.
                    if (m_tr.Cells.Count > 17)
                    {
                        listTbl.Rows.Add(m_tr);
                        m_tr = new TableRow();
                        m_tr.Height = Unit.Pixel(rowHeight);
                    }
                    TableCell thisCell = new TableCell();
                    thisCell.Text = drcurrent.GetString(0);
                    // With fInitial the initials are HTML-encoded and added in bold after the
                    // number, and the cell switches to class td2.
                    if (fInitial)
                    {
                        thisCell.Text += "&nbsp;<b class=tdi>" + Server.HtmlEncode(drcurrent.GetString(1)) + "</b>";
                        thisCell.CssClass = "td2";
                    }
                    m_tr.Cells.Add(thisCell);
                }
                drcurrent.Close();
            }
            /// <summary>
            /// Last floor that received a label; it is reset at the start of each listing and kept
            /// across groups, so a label appears only when the floor changes.
            /// </summary>
            long iFloorCur = 0;

            /// <summary>
            /// iRows caps the table at 15 rows and sets rowHeight; for example 552 gives iHeight
            /// 352, plus 100 without a logo, so rowHeight 452/15 = 30.
            /// </summary>
            protected void ListEvents(int wHt, int wWd)
            {
                OdbcCommand odbcCmd = new OdbcCommand("", GetOpenCon());
                OdbcDataReader odbcDR;

                int wcurses = 0;
                int iCols = 18, iRows = 15;
                int iHeight = wHt - 200;
                int iWidth = wWd - 60;


                if(!System.IO.File.Exists("c:\\inetpub\\wwwroot\\display\\CurrentLogo.jpg"))
                {
                    cellEvent.Text = Global.szTitl();
                    rowLogo.Height = cellEvent.Height = Unit.Pixel(50);
                    iHeight = iHeight + 100;
                } else
                    rowLogo.Height = cellEvent.Height = Unit.Pixel(150);

                rowHeight = iHeight / iRows;
                cellNames.Height = Unit.Pixel(iHeight);
                cellTitle.Style.Add("Padding", "5px");
                
                cellNames.Width = Unit.Pixel(iWidth);
                cellTitle.Width = Unit.Pixel(iWidth - 60);

                
                // frun desc puts a running heat, which has the 0x1000 bit and so a larger frun,
                // ahead of heats with frun=1; its wcurses picks the session. If no row exists, the
                // catch leaves wcurses at 0 and Global is not updated.
                odbcCmd.CommandText = "SELECT wcurses FROM dbheat WHERE (frun&0x1000 !=0) OR frun=1 ORDER BY frun desc, wcurses LIMIT 1 ";
                try
                {
                    wcurses = int.Parse(odbcCmd.ExecuteScalar().ToString());
                    Global.SetCCouples(wcurses + "");
                }
                catch
                {
                }
                TableRow dr = null;
                long lidLastGroup = -1;
                iFloorCur = 0;

                // Only heats with frun=1 in that session are read, at most 100, in wcurord order;
                // ids up to 0xFF and from 0xFFFF to 0x1FFFF are excluded, and column 7 wraps
                // szNotes in a span whose class is N followed by iround and crounds.
                odbcCmd.CommandText = "SELECT wheatno, uidgroup,  hex(uidbase), hex(uidheat), uidheat, uidbase, szDances, cast(concat('<span class=N',iround,crounds,'>',szNotes,'</span>') as char) FROM dbheat WHERE uidheat>0xFF AND (uidheat<0xFFFF OR uidheat>0x1FFFF) AND frun=1 AND wcurses=" + wcurses + " ORDER BY wcurord LIMIT 100";

                odbcDR = odbcCmd.ExecuteReader();

                // The row limit is checked only before each heat, so one heat's rows can take the
                // table past 15.
                while (odbcDR.Read() && listTbl.Rows.Count < iRows)
                {
                    Int64 numHeatNo = odbcDR.GetInt64(0);
                    Int64 lidGroup = odbcDR.GetInt64(1);
                    string szIdBase = odbcDR.GetString(2);
                    string szIdHeat = odbcDR.GetString(3);
                    Int64 lidevent = odbcDR.GetInt64(4);
                    Int64 lidBase = odbcDR.GetInt64(5);
                    string szStyle = odbcDR.GetString(6);
                    string szNotes = odbcDR.GetString(7);

                    dr = new TableRow();

                    TableHeaderCell th = new TableHeaderCell();
                    th.ColumnSpan = iCols;
                    th.CssClass = "tc0";
                    // Ids below 65535 are note rows; a note is skipped when its markup contains
                    // "class=N1" or its text, markup included, is longer than 80 characters.
                    if (lidevent < 65535)
                    {
                        th.Text = szNotes;
                        if (th.Text.IndexOf("class=N1") > 0 || th.Text.Length > 80)
                            continue;
                    }
                    else if (lidevent > 131071)
                    {
                        // Within a group, the header is written only for the first consecutive
                        // heat of that group, tracked by lidLastGroup; ids above 0xFFFFFF take
                        // their style from the heat id, and smaller ids from the base id.
                        if (lidGroup != 0)
                        {
                            if (lidGroup != lidLastGroup)
                            {
                                th.Text = "[" + numHeatNo + "] ";
                                if(lidevent>0xFFFFFF)
                                    th.Text += "GROUP: " + Global.GetStyle(szIdHeat) + " " + szStyle;
                                else
                                    th.Text += "GROUP: " + Global.GetStyle(szIdBase) + " " + szStyle;
                            }
                        }
                        else
                            th.Text += Global.GetEventDesc(szIdHeat, false, false) + " " + szStyle;
                    }

                    // Rows whose header text stays empty, such as later heats of a group already
                    // shown, are not added.
                    if (th.Text.Length > 0)
                        dr.Cells.Add(th);

                    if (dr.Cells.Count > 0)
                        listTbl.Rows.Add(dr);

                    if (lidevent > 131071)
                    {
                        if (lidGroup != 0)
                        {
                            if (lidGroup != lidLastGroup)
                            {
                                m_tr = new TableRow();
                                m_tr.Height = Unit.Pixel(rowHeight);
                                // Lists every heat in the group ordered by floor, then wcurord;
                                // iFloor is computed in SQL and read back as a decimal.
                                OdbcCommand oc = new OdbcCommand("SELECT uidheat, uidbase, (fflags>>20)&0xF as iFloor, szDances FROM dbheat " +
                                                                "WHERE uidgroup=" + lidGroup + " ORDER BY iFloor, wcurord", GetOpenCon());

                                OdbcDataReader dr3 = oc.ExecuteReader();

                                while (dr3.Read())
                                {
                                    Int64 idheat = dr3.GetInt64(0);
                                    Int64 idbase = dr3.GetInt64(1);
                                    Int64 lFloor = (Int64)dr3.GetDecimal(2);
                                    string szStyle3 = dr3.GetString(3);

                                    // An entry's initials are shown when bit 0x80000000 is set in
                                    // either id and the dance text is shorter than two characters.
                                    bool fSplit = ((idheat | idbase) & 0x80000000L) != 0 && szStyle3.Length < 2;

                                    TableCell td = new TableCell();

                                    // Print a floor change indication if needed..
                                    if (lFloor != iFloorCur)
                                    {
                                        // A floor label for floors above 1 first closes the
                                        // current row if it holds cells, so each later floor
                                        // starts on its own row; a label for floor 3 reads "Flr:
                                        // C".
                                        if (lFloor > 1)
                                        {
                                            if (m_tr.Cells.Count > 0)
                                                listTbl.Rows.Add(m_tr);
                                            m_tr = new TableRow();
                                            m_tr.Height = Unit.Pixel(rowHeight);
                                        }
                                        td = new TableCell();
                                        td.Text = "Flr: " + (char)((byte)'A' + (lFloor - 1));
                                        td.CssClass = "td2";
                                        td.ForeColor = rgFloorColor[lFloor];
                                        m_tr.Cells.Add(td);
                                        iFloorCur = lFloor;
                                    }

                                    td = new TableCell();
                                    // Bits 8-23 of the heat id go to SzSkill, e.g. 0x123456 gives
                                    // 0x1234.
                                    td.Text = SzSkill((int)((idheat >> 8) & 0xFFFF));
                                    td.CssClass = "tds";
                                    m_tr.Cells.Add(td);

                                    // The dance text is shown only when it differs from the
                                    // group's header style.
                                    if (szStyle3 != szStyle)
                                    {
                                        td = new TableCell();
                                        td.Text = szStyle3;
                                        td.CssClass = "tdd";
                                        m_tr.Cells.Add(td);
                                    }

                                    insertEvent(idheat, fSplit);
                                }
                                dr3.Close();

                                lidLastGroup = lidGroup;
                            }
                        }
                        else
                        {
                            // An ungrouped heat starts a fresh row and fills it through
                            // insertEvent, using the same initials rule as group members.
                            m_tr = new TableRow();
                            m_tr.Height = Unit.Pixel(rowHeight);
                            insertEvent(lidevent, (((lidevent | lidBase) & 0x80000000) != 0) && szStyle.Length < 2);
                        }
                        // Appends the last, partly filled row that insertEvent leaves behind.
                        if (m_tr.Cells.Count > 0)
                            listTbl.Rows.Add(m_tr);
                    }
                }
            }
            /// <summary>
            /// The high byte of hid goes to Global.GetShortAge and the low byte is mapped to an
            /// abbreviation, joined by a space when the age text is not empty; e.g. 0x1234 sends
            /// 0x12 to GetShortAge and maps 0x34 to "S". A low byte not in the table returns an
            /// empty string, discarding the age text too.
            /// </summary>
            string SzSkill(int hid) {
                string szRet = "";
                szRet += Global.GetShortAge(hid>>8);
                if (szRet.Length > 0)
                    szRet = szRet + " ";
               switch (hid & 0xFF)
               {
                   case 0x20: szRet += "N"; break;
                   case 0x21: szRet += "N"; break;

                   case 0x28: szRet += "B"; break;
                   case 0x29: szRet += "B"; break;
                   case 0x2A: szRet += "B"; break;
                   case 0x2B: szRet += "B"; break;
                   case 0x2C: szRet += "B"; break;
                   case 0x2D: szRet += "B"; break;

                   case 0x30: szRet += "S"; break;
                   case 0x31: szRet += "S"; break;
                   case 0x32: szRet += "S"; break;
                   case 0x33: szRet += "S"; break;
                   case 0x34: szRet += "S"; break;
                   case 0x35: szRet += "S"; break;

                   case 0x38: szRet += "G"; break;
                   case 0x39: szRet += "G"; break;
                   case 0x3A: szRet += "G"; break;
                   case 0x3B: szRet += "G"; break;
                   case 0x3C: szRet += "G"; break;
                   case 0x3D: szRet += "G"; break;

                   case 0x3e: szRet += "O"; break;
                   case 0x3f: szRet += "O"; break;

                   case 0x68: szRet += "B"; break;

                   case 0x70: szRet += "S"; break;
                   case 0x71: szRet += "S"; break;

                   case 0x78: szRet += "G"; break;
                   case 0x79: szRet += "G"; break;
                   
                   case 0x80: szRet += "N"; break;
                   case 0x81: szRet += "N"; break;

                   case 0x82: szRet += "PC"; break;
                   case 0x83: szRet += "PC"; break;

                   case 0x84: szRet += "RS"; break;
                   case 0x85: szRet += "OP"; break;
                   case 0x86: szRet += "CH"; break;
                   case 0x87: szRet += "CH"; break;
                   case 0xc0: szRet += "OP"; break;
                   default: szRet = ""; break;
                }
                return szRet;
            }
        }
    }
}
