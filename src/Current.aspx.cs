/*
 * Shows the heat or group of heats that is currently running, sized to the browser window. On the
 * first request, Page_Load stores the running heat's wccouples value in the cCouples hidden field.
 * On a postback, Page_Load reads the posted window size from docHeight and docWidth and calls
 * ListIt, which lays out the cells and fills tblNames. With more than 12 checked-in entries,
 * tblNames becomes a square-ish grid of entry numbers; otherwise it lists each heat, with floor
 * headings, number badges, names and optional location text. The connection is opened through
 * GetOpenCon before ListIt uses the odbcCon field directly, and Page_Unload closes it.
 */
using System;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Data.Odbc;
using System.Web.UI.WebControls;
using System.Drawing;

namespace Onsite_Server
{
    namespace Display 
    {
        public class Current: Page {
            /// <summary>
            /// Connection shared by every query on the page; ListIt reads this field directly, so
            /// GetOpenCon must have run earlier in the same request.
            /// </summary>
            OdbcConnection odbcCon = null;
            /// <summary>
            /// m_szHeatId holds the running heat's id as hex text, and m_szFilt is the SQL
            /// condition that ListIt builds from it and reuses in every later query.
            /// </summary>
            private string m_szHeatId, m_szFilt = "";

            protected HtmlHead Head1;
            protected HtmlForm form1;
            protected Table tblLayout;
            protected TableCell cellHeatNo;
            protected HtmlGenericControl hnoText;
            protected TableCell cellTitle;
            protected HtmlGenericControl titleText;
            protected TableCell cellNames;
            protected Table tblNames;
            protected TableCell cellMR;
            protected TableCell cellML;
            protected TableCell cellEvent;
            protected HiddenField docHeight;
            protected HiddenField docWidth;
            protected HiddenField cCouples;

            /// <summary>
            /// Reuses the connection only while it is open; otherwise it closes the stale one,
            /// creates a new one from Global.conEvent and opens it, redirecting to the default page
            /// (which ends the request) if opening fails.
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
            /// Runs at the end of every request, so each request's connection is released even when
            /// ListIt returned early.
            /// </summary>
            protected void Page_Unload(object sender, EventArgs e)
            {
                if (odbcCon != null)
                    odbcCon.Close();
            }
            private System.Drawing.Color[] rgFloorColor = new Color[]
                                    {Color.Black, Color.DarkViolet, Color.DarkGreen, Color.DarkRed, Color.DeepPink, Color.DarkBlue, Color.DarkKhaki, Color.DarkGray };
            /// <summary>
            /// wHt and wWd come from Page_Load, already clamped to at least 600x800 and with 28
            /// taken off the height; for example 600 gives wHt 572, so iHeight 372, and width 800
            /// gives iWidth 530.
            /// </summary>
            protected void ListIt(int wHt, int wWd)
            {
                bool fNewEvent = true;
                string szTitle = "";

                int l = 0;
                int iHeight = wHt - 200;
                int iWidth = wWd - 270;

                OdbcCommand mycommand8 = new OdbcCommand("", odbcCon);

                // Without the logo file, the event title goes in a 50px cell and the 100px not
                // used by a logo is given to the names area; with the logo, 150px is reserved.
                if (!System.IO.File.Exists("c:\\inetpub\\wwwroot\\display\\CurrentLogo.jpg"))
                {
                    cellEvent.Text = Global.szTitl();
                    cellEvent.Height = Unit.Pixel(50);
                    iHeight += 100;
                }
                else
                    cellEvent.Height = Unit.Pixel(150);

                cellMR.Height = cellNames.Height = Unit.Pixel(iHeight);
                cellML.Height = Unit.Pixel(iHeight - 120);

                cellTitle.Style.Add("Padding", "5px");
                cellTitle.Width = cellNames.Width = Unit.Pixel(iWidth);

                // Selects the heat whose frun has the 0x1000 bit set, but only the first row is
                // read; column 8 is the id as hex text, later used as a 0x literal in m_szFilt.
                mycommand8.CommandText = "SELECT cast(uidheat as signed), uidgroup, wcurord, szDances, frun, wheatno, iround, wcflight,  cast(hex(uidheat) as char) FROM dbheat WHERE frun&0x1000!=0";

                OdbcDataReader odbcDR = mycommand8.ExecuteReader();
                if (odbcDR.Read())
                {
                    long lidheat = odbcDR.GetInt64(0);
                    m_szHeatId = odbcDR.GetString(8);
                    hnoText.InnerHtml = odbcDR.GetInt64(5) + "";
                    cellHeatNo.BackColor = Color.White;
                    cellHeatNo.Style.Add("padding", "5px");
                    cellHeatNo.Style.Add("border-spacing", "20px");
                    cellHeatNo.Style.Add("border-radius", "20px");
                    cellHeatNo.Style.Add("border", "5px outset");

                    string szDances = odbcDR.GetString(3);
                    Int64 lwcurord = odbcDR.GetInt64(2);
                    Int64 frun = odbcDR.GetInt64(4);
                    Int64 lHeatFlight = odbcDR.GetInt64(7);
                    uint lidgroup = (uint)odbcDR.GetInt64(1);
                    ulong wcurses = (ulong)odbcDR.GetInt64(6);

                    // By default the filter matches the single running heat.
                    m_szFilt = "uidheat=0x" + m_szHeatId;

                    // A nonzero group widens the filter to every heat in the group and collapses
                    // the title cell; fNewEvent stays true, so list mode gives each heat its own
                    // title row.
                    if (lidgroup != 0)
                    {
                        m_szFilt = "uidgroup=" + lidgroup;
                        cellTitle.Height = Unit.Pixel(0);
                        cellNames.Height = Unit.Pixel(iHeight - 40);
                    }
                    else
                    {
                        // Keeps only the text after the first ']' when that bracket is not at
                        // position 0, e.g. "[12] Waltz" becomes "Waltz" after trimming; fNewEvent
                        // is then cleared so no per-heat titles repeat it.
                        szTitle = Global.GetEventDesc(m_szHeatId, false, false);
                        if (szTitle.IndexOf(']') > 0)
                            szTitle = szTitle.Substring(szTitle.IndexOf(']') + 1);
                        szTitle = szTitle.Trim();

                        titleText.InnerHtml = szTitle;
                        cellTitle.Height = Unit.Pixel(40);
                        cellNames.Height = Unit.Pixel(iHeight - 80);

                        fNewEvent = false;
                    }
                    // The reader must be closed before the same command object is reused for the
                    // count.
                    odbcDR.Close();

                    // Counts entries with a nonzero fCheckin whose 16 bit is clear; the same check
                    // is repeated in both later entry queries.
                    mycommand8.CommandText = "SELECT count(*) from dbentry, dbheat WHERE uidht=uidheat and " + m_szFilt +
                            " AND fCheckin!=0 AND fCheckin&" + 16 + "=0 ";

                    l = int.Parse(mycommand8.ExecuteScalar().ToString());
                    // With no such entries the names table stays empty.
                    if (l == 0)
                        return;

                    // Grid mode: iCols is the floor of the square root and iRows is rounded up to
                    // cover all entries, e.g. l=13 gives 3 columns and 4 rows, then 3*4<13 raises
                    // rows to 5; l=20 gives exactly 4x5.
                    if (l > 12)
                    {
                        int iCols = (int)Math.Sqrt(l);
                        int iRows = l / iCols;
                        if (iCols * iRows < l)
                            iRows++;

                        // Each cell gets its share of the area minus 25px of spacing, never below
                        // 12px.
                        int wColWidth = iWidth / iCols - 25;
                        int wRowHeight = iHeight / iRows - 25;

                        if (wRowHeight < 12)
                            wRowHeight = 12;
                        if (wColWidth < 12)
                            wColWidth = 12;
                        int c1 = 0;

                        TableRow tr = null;
                        TableCell tc = null;

                        c1 = 0;

                        tblNames.Style.Add("border-spacing", "10px");

                        mycommand8.CommandText = "SELECT cast(wCno as char) FROM dbEntry, dbheat WHERE uidht=uidheat AND " + m_szFilt + " AND fCheckin!=0 AND fCheckin&" + 16 + "=0  Order by wcno";
                        odbcDR = mycommand8.ExecuteReader();

                        tr = new TableRow();

                        while (odbcDR.Read())
                        {
                            // A full row is appended and a fresh one started, so each row holds
                            // iCols numbers.
                            if (c1 >= iCols)
                            {
                                if (tr != null)
                                    tblNames.Rows.Add(tr);

                                tr = new TableRow();
                                c1 = 0;
                            }

                            tc = new TableCell();
                            tc.Text = odbcDR.GetString(0);
                            tc.Width = Unit.Pixel(wColWidth);
                            tc.Height = Unit.Pixel(wRowHeight);
                            tc.HorizontalAlign = HorizontalAlign.Center;
                            tc.VerticalAlign = VerticalAlign.Middle;
                            tc.CssClass = "tc0";


                            tc.Height = Unit.Pixel(wRowHeight);

                            // The font is 80% of the row height in points, capped at 50; a 40px
                            // row gives 32pt.
                            int wRowH = (int)(wRowHeight * 0.8);
                            if (wRowH > 50)
                                wRowH = 50;

                            tc.Style.Add("font-size", wRowH + "pt");

                            tr.Cells.Add(tc);
                            c1++;
                        }
                        if (c1 > 0)   // dump the last row
                        {
                            tblNames.Rows.Add(tr);
                            return;
                        }
                    }
                    else
                    {
                        // List mode: the height is split evenly between entries, capped at 70px,
                        // e.g. 372/6-5 = 57.
                        int wRowHeight = iHeight / l - 5;
                        if (wRowHeight > 70)
                            wRowHeight = 70;

                        // A zero-height first row fixes the two-column structure and the 70px
                        // width of the number column.
                        TableRow tr = new TableRow();
                        TableCell tc = new TableCell();
                        tc.Height = Unit.Pixel(0);
                        tc.Width = Unit.Pixel(70);

                        tr.Cells.Add(tc);
                        tc = new TableCell();
                        tc.Height = Unit.Pixel(0);
                        tr.Cells.Add(tc);

                        tr.Height = Unit.Pixel(0);

                        tblNames.Rows.Add(tr);
                        
                        // Reads every heat matching the filter, ordered by the masked floor bits,
                        // then longest szDances, most couples and wcurord; column 10 is the masked
                        // flag value and column 2 the hex id used for descriptions.
                        mycommand8.CommandText = "SELECT cast(uidheat as signed), 'style', cast(hex(uidheat) as char), uidgroup, ";
                        mycommand8.CommandText += "cast(wHeatNo as char), cast(hex(uidheat) as char), szNotes, iRound, szDances, wccouples, fflags&" + 0x0F00000;
                        mycommand8.CommandText += " FROM dbheat as ht "; 
                        mycommand8.CommandText += "WHERE " + m_szFilt + " ";
                        mycommand8.CommandText += "ORDER BY fflags&" + 0x0F00000 + ", length(szDances) desc, wccouples desc, wcurord";

                        odbcDR = mycommand8.ExecuteReader();
                        szDances = "";
                        Int64 cflag2 = 0;
                        TableRow dr3;
                        TableCell td;

                        while (odbcDR.Read()) {
                            // cflag2 starts at 0, so a floor heading is added whenever the masked
                            // value changes, but not before heats whose value is 0.
                            if (cflag2 != odbcDR.GetInt64(10))
                            {
                                cflag2 = odbcDR.GetInt64(10);

                                dr3 = new TableRow();
                                td = new TableCell();
                                td.Font.Bold = true;

                                // Bits 20-22 give the floor, shown as a letter from 'A': a masked
                                // value of 0x200000 gives lFloor 2 and "Floor: B".
                                Int64 lFloor = (cflag2 >> 20) & 0x07;
                                td.ForeColor = Color.Black;
                                td.Text = "Floor: " + (char)((Int64)'A' + lFloor - 1) + " --------";
                                td.ColumnSpan = 2;
                                td.Height = Unit.Pixel(20);
                                td.Style.Add("font-size", "16pt");
                                dr3.Cells.Add(td);
                                tblNames.Rows.Add(dr3);
                            }
                            string szEventDesc = odbcDR.GetString(2);
                            // Only in group mode: one title row per heat, keeping the text after
                            // "] ", so "[12] Waltz" gives "Waltz"; without a ']' only the first
                            // character is dropped.
                            if (fNewEvent)
                            {
                                dr3 = new TableRow();
                                td = new TableCell();
                                td.Font.Bold = true;
                                td.Font.Name = "serif";
                                td.Font.Size = new FontUnit(14);
                                td.ForeColor = Color.Black;

                                cellTitle.Height = Unit.Pixel(20);

                                szTitle = Global.GetEventDesc(szEventDesc, false, false);
                                td.Text = szTitle.Substring(szTitle.IndexOf(']') + 2);
                                if (szDances == "")
                                    szDances = odbcDR.GetString(8);

                                td.ColumnSpan = 2;
                                dr3.Cells.Add(td);
                                tblNames.Rows.Add(dr3);
                            }

                            // Get all heats..
                            ulong idHeat = (ulong)odbcDR.GetInt64(0);
                            // A separate command is needed because odbcDR still holds the heat
                            // list while this heat's entries are read.
                            OdbcCommand mycommand9 = new OdbcCommand("", mycommand8.Connection);
                            mycommand9.CommandText = "SELECT cast(wcno as char), concat(his.szfirst,' ',his.szlast), ";
                            // The second name is empty when lead and follow are the same
                            // competitor, which leaves the cell text ending in " / ".
                            mycommand9.CommandText += "if(lidlead!=lidfollow, concat(her.szfirst, ' ',her.szlast),''), ";
                            mycommand9.CommandText += "his.szCity,his.szState,his.szCountry,his.szSchool ";
                            mycommand9.CommandText += "FROM dbentry, dbcomp AS his, dbcomp AS her ";
                            mycommand9.CommandText += "WHERE uidht=" + idHeat + " AND his.lidno = lidlead AND her.lidno=lidfollow  AND fcheckin>0 AND fcheckin&" + 16 + "=0 ORDER BY wcno";
                            OdbcDataReader odbcDR2 = mycommand9.ExecuteReader();

                            tblNames.Style.Add("border-spacing", "5px");
                            // Each entry becomes one row: a dark number badge and a light cell
                            // with HTML-encoded names and location.
                            while (odbcDR2.Read())
                            {
                                dr3 = new TableRow();
                                dr3.Height = Unit.Pixel(wRowHeight);

                                td = new TableCell();

                                td.BackColor = Color.DarkBlue;
                                td.ForeColor = Color.White;
                                td.Style.Add("padding", "5px");
                                td.Style.Add("text-align", "center");
                                td.Style.Add("border-radius", "10px");
                                td.Text = odbcDR2.GetString(0);
                                td.Style.Add("font-size", "18pt");
                                td.Font.Bold = true;
                                td.Width = Unit.Pixel(70);
                                dr3.Cells.Add(td);

                                td = new TableCell();
                                td.Text = "<b>" + Server.HtmlEncode(odbcDR2.GetString(1)) + " / " + Server.HtmlEncode(odbcDR2.GetString(2)) + "</b>";
                                string szLoc = "";

                                // Location parts are chosen by the Global display switches; each
                                // part except school is followed by ", ".
                                if (Global.m_fDisp_City)
                                    szLoc += odbcDR2.GetString(3) + ", ";
                                if (Global.m_fDisp_State)
                                    szLoc += odbcDR2.GetString(4) + ", ";
                                if (Global.m_fDisp_Country)
                                    szLoc += odbcDR2.GetString(5) + ", ";
                                if (Global.m_fDisp_School)
                                    szLoc += odbcDR2.GetString(6);


                                if (szLoc.Length > 0)
                                {
                                    // Spaces are trimmed before commas, so "Paris, TX, " becomes
                                    // "Paris, TX," and then "Paris, TX".
                                    szLoc = szLoc.TrimEnd(new char[] { ' ' });
                                    szLoc = szLoc.TrimEnd(new char[] { ',' });

                                    td.Text += " - " + Server.HtmlEncode(szLoc);
                                }
                                td.BackColor = Color.LightYellow;
                                td.ForeColor = Color.Black;
                                td.Style.Add("padding", "5px");
                                td.Style.Add("border-radius", "10px");
                                td.Style.Add("font-size", "18pt");
                                dr3.Cells.Add(td);
                                tblNames.Rows.Add(dr3);
                            }
                            odbcDR2.Close();
                        }
                        odbcDR.Close();
                    }
                }
            }
            /// <summary>
            /// Opens the connection before anything else, because ListIt uses the odbcCon field
            /// instead of calling GetOpenCon.
            /// </summary>
            protected void Page_Load(object sender, EventArgs e)
            {
                OdbcCommand odbcCmd = null;
                odbcCmd = new OdbcCommand("", GetOpenCon());

                if (IsPostBack)
                {
                    // int.Parse throws if the posted field is empty or not numeric; the size is
                    // clamped to at least 600x800 before layout.
                    int wHt = int.Parse(docHeight.Value);
                    if (wHt < 600)
                        wHt = 600;
                    int wWd = int.Parse(docWidth.Value);
                    if (wWd < 800)
                        wWd = 800;
                    ListIt(wHt-28, wWd);
                }
                else
                {
                    // When no heat is running, ExecuteScalar returns null and ToString throws; the
                    // empty catch leaves cCouples unchanged.
                    odbcCmd.CommandText = "SELECT wccouples FROM dbheat WHERE frun&0x1000!=0";
                    try
                    {
                        this.cCouples.Value = odbcCmd.ExecuteScalar().ToString();
                    }
                    catch
                    {
                    }
                }
            }
        }
    }
}
