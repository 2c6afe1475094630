/*
 * Renders print views for heats read over ODBC: schedules, entry lists, placements, heat
 * assignments, judge sheets, results by couple and checksum sign-off pages. On the first GET,
 * Page_Load copies the hid, sel and iDnc query values into hidden fields and shows the tool button
 * panels that suit them. Each button posts back to one handler, which reads those hidden fields,
 * builds SQL from them and fills a Table or writes raw HTML into form1. Every handler depends on
 * Page_Load having run first in the same request, because Page_Load re-filters the hidden fields
 * and creates the shared cmd. GetOpenCon supplies the one connection that all queries share, and
 * Page_Unload closes it.
 */
using System;
using System.Data;
using System.Linq;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Xml.Linq;
using System.Data.Odbc;
using System.Drawing;

namespace Onsite_Server.Common
{
    public class PrintHeat : System.Web.UI.Page
    {
        /// <summary>
        /// The request's single connection. GetOpenCon creates and opens it on first use, and
        /// Page_Unload closes it, so every command on the page runs over this one connection.
        /// </summary>
        OdbcConnection odbcCon;
        /// <summary>
        /// Created anew in Page_Load on every request, including postbacks, so the handlers that
        /// use it can count on it existing. Each of those handlers replaces its CommandText before
        /// running a query.
        /// </summary>
        OdbcCommand cmd;
        protected HtmlForm form1;
        protected Label lblhead;
        protected PlaceHolder phbtnssel;
        protected Button btnSchEnt;
        protected PlaceHolder phbtnsheat;
        protected PlaceHolder phbtnsrot;
        protected PlaceHolder phbtnsoth;
        protected PlaceHolder phprint;
        protected Table tblFull;
        protected Table tblByComp;
        protected Table tblByHeat;
        /// <summary>
        /// Holds only hex digits, with no 0x prefix. Queries place it after a literal "0x" to form
        /// a hex literal, and GetEventDesc and the logging lookup receive the bare text.
        /// </summary>
        protected HiddenField szhid;
        /// <summary>
        /// A comma-separated list of 0x-prefixed ids, usually with a trailing comma, such as
        /// "0x1A,0x2B,". It is used as an SQL IN list, split on commas, or rewritten into quoted
        /// strings, depending on the handler.
        /// </summary>
        protected HiddenField szsel;
        /// <summary>
        /// Passed through without filtering. JudgeSheets parses it as an int and uses it as the
        /// index of the dance letter.
        /// </summary>
        protected HiddenField idnc;

        /// <summary>
        /// Returns the open connection, or replaces it when it is null or not open. A stale
        /// connection is closed before a new one is taken from Global.conEvent. If Open throws, the
        /// one-argument Response.Redirect sends the browser to the default page and ends the
        /// request, so callers never get the unopened connection back.
        /// </summary>
        private OdbcConnection GetOpenCon()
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
        /// Runs at the end of every request and closes the shared connection, which also ends any
        /// reader still open on it.
        /// </summary>
        protected void Page_Unload(object sender, EventArgs e)
        {
            if (odbcCon != null)
                odbcCon.Close();
        }

        /// <summary>
        /// Keeps only the characters that Uri.IsHexDigit accepts (0-9, a-f, A-F). For example,
        /// "1A2;x" becomes "1A2". Null becomes an empty string, so the Length checks in Page_Load
        /// still work.
        /// </summary>
        private static string HexOnly(string s)
        {
            if (s == null) return "";
            System.Text.StringBuilder sb = new System.Text.StringBuilder();
            foreach (char c in s)
                if (Uri.IsHexDigit(c)) sb.Append(c);
            return sb.ToString();
        }

        /// <summary>
        /// Like HexOnly, but it also keeps x, X and commas, so an id list keeps its form. For
        /// example, "0x1A, 0x2B;" becomes "0x1A,0x2B" because the space and the semicolon are
        /// dropped.
        /// </summary>
        private static string HexList(string s)
        {
            if (s == null) return "";
            System.Text.StringBuilder sb = new System.Text.StringBuilder();
            foreach (char c in s)
                if (Uri.IsHexDigit(c) || c == 'x' || c == 'X' || c == ',') sb.Append(c);
            return sb.ToString();
        }

        protected void Page_Load(object sender, EventArgs e)
        {
            // Created before any postback handler fires, since ASP.NET raises Load before control
            // events. Handlers that use cmd rely on this order.
            cmd = new OdbcCommand("", GetOpenCon());
            if (!IsPostBack)
            {
                //show tools 
                Title = "Print Tools";
                szhid.Value = HexOnly(Request.QueryString["hid"]);
                szsel.Value = HexList(Request.QueryString["sel"]);
                idnc.Value = Request.QueryString["iDnc"];
                // A heat id needs more than four hex digits before the heat tools appear, so
                // "1A2B" hides them. The frotate query then shows the rotation tools for any value
                // whose text is not "0".
                if (szhid.Value.Length > 4)
                {
                    phbtnsheat.Visible = true;
                    cmd.CommandText = "SELECT frotate FROM dbheat WHERE uidheat=0x" + szhid.Value;
                    if (cmd.ExecuteScalar().ToString() != "0")
                        phbtnsrot.Visible = true;
                }
                // A selection list of at least two characters shows the selection tools.
                if (szsel.Value.Length > 1)
                {
                    phbtnssel.Visible = true;
                }
                phbtnsoth.Visible = true;
                phprint.Visible = false;
            }
            else
            { //show print stuff
                // Posted hidden values come back from the browser, so the same character filters
                // run again before any handler puts them into SQL text.
                szhid.Value = HexOnly(szhid.Value);
                szsel.Value = HexList(szsel.Value);
                phprint.Visible = true;
                // A postback switches the page into print mode: the print placeholder shows and
                // all four tool panels are hidden.
                phbtnssel.Visible = phbtnsheat.Visible = phbtnsrot.Visible = phbtnsoth.Visible = false;
            }

        }

        /// <summary>
        /// Adds one row to tblFull for each entry in heat hid. Each row has an empty two-column
        /// indent cell and a three-column cell reading "number) lead first last, follow first
        /// last". The dbcomp table is joined twice: him by lidlead and her by lidfollow. The method
        /// uses its own command, so it leaves cmd.CommandText, whose reader SimpleSched is still
        /// reading, unchanged.
        /// </summary>
        private void ListEntries(string hid)
        {
            OdbcCommand cmdm = new OdbcCommand("SELECT concat(wcno,') ',him.szfirst,' ', him.szlast,', ',her.szfirst,' ', her.szlast)  FROM dbentry, dbcomp AS him, dbcomp AS her WHERE uidht=0x" + hid + " AND lidlead=him.lidno AND lidfollow=her.lidno", GetOpenCon());
            TableRow dr;
            TableCell dc;
            OdbcDataReader dr1;

            dr1 = cmdm.ExecuteReader();
            while (dr1.Read())
            {
                dr = new TableRow();
                dc = new TableCell();
                dc.ColumnSpan = 2;
                dc.Font.Size = FontUnit.Point(9);
                dr.Cells.Add(dc);
                dc = new TableCell();
                dc.ColumnSpan = 3;
                dc.Text = HttpUtility.HtmlEncode(dr1.GetString(0));
                dc.Font.Size = FontUnit.Point(9);
                dr.Cells.Add(dc);
                tblFull.Rows.Add(dr);
            }
            dr1.Close();
        }
        /// <summary>
        /// Lists the selected heats in wcurord order in tblFull. A row that continues the same
        /// nonzero uidgroup as the row before it is indented instead of showing a time. When the
        /// clicked button is the entry-schedule button, each heat's entries follow it.
        /// </summary>
        protected void SimpleSched(object sender, EventArgs e)
        {
            Title = ((Button)sender).Text;
            // Compares button captions, not object references, so any button whose text equals
            // btnSchEnt's text also lists the entries.
            bool bOrgAlso = (((Button)sender).Text.CompareTo(btnSchEnt.Text) == 0);
            TableRow dr;
            TableCell dc;
            // The time column takes llocktime modulo 86400 seconds and formats it as a 12-hour
            // hour plus minutes. For example, 131400 mod 86400 = 45000 s, which gives "12:30".
            // TrimEnd removes the trailing comma so the IN list parses.
            cmd.CommandText = "SELECT hex(uidheat), uidgroup, TIME_FORMAT(SEC_TO_TIME(mod(llocktime,86400)),'%l:%i') FROM dbheat WHERE uidheat IN ("
                        + szsel.Value.TrimEnd(',') + ") ORDER BY wcurord";
            // Zero means no group has been seen yet. Consecutive rows in group 0 are therefore
            // never indented. For groups 5, 5, 7, only the second 5 is indented.
            int groupid = 0;
            OdbcDataReader dr1 = cmd.ExecuteReader();

            while (dr1.Read())
            {
                dr = new TableRow();
                bool bsame = ((groupid != 0) && (dr1.GetInt32(1) == groupid));
                groupid = (int)dr1.GetInt32(1);
                // A grouped row gets an empty first cell in place of the time and passes true as
                // GetEventDesc's second argument.
                if (bsame)
                {
                    //add indent colspan for +1
                    dc = new TableCell();
                    dr.Cells.Add(dc);
                    dc = new TableCell();
                    dc.ColumnSpan = 4;
                    dc.Text += Global.GetEventDesc(dr1.GetString(0), true, false);
                    dr.Cells.Add(dc);
                    tblFull.Rows.Add(dr);
                    if (bOrgAlso) ListEntries(dr1.GetString(0));
                }
                else
                {
                    dc = new TableCell();
                    dc.Text = dr1.GetString(2) + " ";
                    dr.Cells.Add(dc);
                    dc = new TableCell();
                    dc.ColumnSpan = 4;
                    dc.Text += Global.GetEventDesc(dr1.GetString(0), false, false);
                    dr.Cells.Add(dc);
                    tblFull.Rows.Add(dr);
                    if (bOrgAlso) ListEntries(dr1.GetString(0));
                }
            }
            dr1.Close();
            lblhead.Text = ((Button)sender).Text;
            tblFull.Visible = true;
        }
        /// <summary>
        /// Lists the entries of the highlighted heat whose fCheckin has bit 16 clear and whose
        /// iPlace is 0, ordered by number. Each row has five cells: a blank, the number, the lead's
        /// name, the follow's name, and the lead's state, country and school joined together.
        /// </summary>
        protected void EntriesOnly(object sender, EventArgs e)
        {
            Title = ((Button)sender).Text;
            TableRow dr;
            TableCell dc;

            cmd.CommandText = "SELECT wcno, concat(him.szfirst,' ', him.szlast), concat(her.szfirst,' ', her.szlast), concat(him.szstate,' ', him.szcountry,' ', him.szschool), Length(adjMarks)>0 FROM dbentry, dbcomp AS him, dbcomp AS her "
                + "WHERE uidht=0x" + szhid.Value
                + "  AND fCheckin&16=0 AND iPlace=0 AND lidlead=him.lidno AND lidfollow=her.lidno order by wcno";
            bool bRecalls = false;

            OdbcDataReader dr1 = cmd.ExecuteReader();

            while (dr1.Read())
            {
                dr = new TableRow();
                dc = new TableCell();
                dc.Text = "";
                dr.Cells.Add(dc);
                dc = new TableCell();
                dc.Text = dr1.GetString(0);
                dr.Cells.Add(dc);
                dc = new TableCell();
                dc.Text = HttpUtility.HtmlEncode(dr1.GetString(1));
                dr.Cells.Add(dc);
                dc = new TableCell();
                dc.Text = HttpUtility.HtmlEncode(dr1.GetString(2));
                dr.Cells.Add(dc);
                dc = new TableCell();
                dc.Text = HttpUtility.HtmlEncode(dr1.GetString(3));
                dr.Cells.Add(dc);
                // Column 4 is true when the entry's adjMarks is not empty. If any row has marks,
                // the heading reads "Recalls from" instead of "Couples Dancing".
                if (dr1.GetBoolean(4)) bRecalls = true;
                tblFull.Rows.Add(dr);
            }
            dr1.Close();
            lblhead.Text = (bRecalls ? "Recalls from " : "Couples Dancing ") + Global.GetEventDesc(szhid.Value, false, false);
            tblFull.Visible = true;
        }
        /// <summary>
        /// Lists the entries of the highlighted heat whose fCheckin has bit 16 set, with the same
        /// five-cell layout as EntriesOnly. The query has no ORDER BY, so the database decides the
        /// row order.
        /// </summary>
        protected void MECouples(object sender, EventArgs e)
        {
            Title = ((Button)sender).Text;
            cmd.CommandText = "SELECT wcno, concat(him.szfirst,' ', him.szlast), concat(her.szfirst,' ', her.szlast), concat(him.szstate,' ', him.szcountry,' ', him.szschool) "
                + "FROM dbentry, dbcomp AS him, dbcomp AS her WHERE uidht=0x" + szhid.Value
                + " AND lidlead=him.lidno AND lidfollow=her.lidno AND fcheckin&16!=0";

            TableRow dr;
            TableCell dc;

            OdbcDataReader dr1 = cmd.ExecuteReader();

            while (dr1.Read())
            {
                dr = new TableRow();
                dc = new TableCell();
                dc.Text = "";
                dr.Cells.Add(dc);
                dc = new TableCell();
                dc.Text = dr1.GetString(0);
                dr.Cells.Add(dc);
                dc = new TableCell();
                dc.Text = HttpUtility.HtmlEncode(dr1.GetString(1));
                dr.Cells.Add(dc);
                dc = new TableCell();
                dc.Text = HttpUtility.HtmlEncode(dr1.GetString(2));
                dr.Cells.Add(dc);
                dc = new TableCell();
                dc.Text = HttpUtility.HtmlEncode(dr1.GetString(3));
                dr.Cells.Add(dc);
                tblFull.Rows.Add(dr);
            }
            dr1.Close();
            lblhead.Text = "Missing/Excused Entries: " + Global.GetEventDesc(szhid.Value, false, false);
            tblFull.Visible = true;
        }
        /// <summary>
        /// For each id in the selection, adds a header row with the event description, then one row
        /// per entry with a nonzero iPlace in descending place order, then a blank spacer row.
        /// </summary>
        protected void PlacedCouples(object sender, EventArgs e)
        {
            Title = ((Button)sender).Text;
            lblhead.Text = "Placements: ";
            TableRow tr;
            TableCell tc;
            OdbcDataReader dr;
            // For "0x1A,0x2B,", the trimmed split gives "0x1A" and "0x2B". Substring(2) strips the
            // 0x for GetEventDesc, while the SQL uses the full text as a hex literal.
            foreach (string szE in szsel.Value.TrimEnd(',').Split(','))
            {
                tr = new TableHeaderRow();
                tc = new TableHeaderCell();
                tc.ColumnSpan = 5;
                tc.Text = Global.GetEventDesc(szE.Substring(2), false, false);
                tr.Cells.Add(tc);
                tblFull.Rows.Add(tr);

                // The numbers are cast to char so that GetString can read them.
                cmd.CommandText = "SELECT cast(wcno as char), concat(him.szfirst,' ', him.szlast), concat(her.szfirst,' ', her.szlast), concat(him.szstate,' ', him.szcountry,' ', him.szschool), cast(iPlace as char) "
                    + "FROM dbentry, dbcomp AS him, dbcomp AS her WHERE uidht=" + szE
                    + " AND lidlead=him.lidno AND lidfollow=her.lidno AND iPlace!=0 ORDER BY iPlace Desc";
                dr = cmd.ExecuteReader();

                while (dr.Read())
                {
                    tr = new TableRow();
                    tc = new TableCell();
                    tc.Text = dr.GetString(4) + ")";
                    tr.Cells.Add(tc);
                    tc = new TableCell();
                    tc.Text = dr.GetString(0);
                    tr.Cells.Add(tc);
                    tc = new TableCell();
                    tc.Text = HttpUtility.HtmlEncode(dr.GetString(1));
                    tr.Cells.Add(tc);
                    tc = new TableCell();
                    tc.Text = HttpUtility.HtmlEncode(dr.GetString(2));
                    tr.Cells.Add(tc);
                    tc = new TableCell();
                    tc.Text = HttpUtility.HtmlEncode(dr.GetString(3));
                    tr.Cells.Add(tc);
                    tblFull.Rows.Add(tr);
                }
                dr.Close();
                tr = new TableRow();
                tc = new TableCell();
                tc.ColumnSpan = 5;
                // A non-breaking space keeps the empty spacer row from collapsing.
                tc.Text = "&nbsp;"; ;
                tr.Cells.Add(tc);
                tblFull.Rows.Add(tr);
            }
            tblFull.Visible = true;
        }

        /// <summary>
        /// Fills tblByHeat with, for each dance of the highlighted heat, a bold title row followed
        /// by one row per heat number listing the entry numbers in that heat.
        /// </summary>
        protected void HeatsOnly(object sender, EventArgs e)
        {
            Title = ((Button)sender).Text;
            TableRow dr;
            TableCell dc;
            string szDances = "";
            long dwc = 0;
            // The second column is uidbase when uidheat is below 0xFFFFFF and uidheat otherwise.
            // It is read into dwc and passed to chDanceToStr as a uint.
            cmd.CommandText = "SELECT szDances, if(uidheat<0xFFFFFF, uidbase, uidheat) FROM dbheat WHERE uidheat=0x" + szhid.Value;

            OdbcDataReader dr1 = cmd.ExecuteReader();
            if (dr1.Read())
            {
                szDances = dr1.GetString(0);
                dwc = dr1.GetInt64(1);
            }
            dr1.Close();

            // lrotation packs two decimal digits per dance: dance a in the units, b in the
            // hundreds, c in the ten-thousands and so on. For 30201, a=1, b=2, c=3. Each SELECT
            // also tags its rows with a key from 'a' to 'e', so ordering by dance follows the
            // position in szDances rather than the letters themselves. The fCheckin test keeps
            // rows with a nonzero value and no bits set other than 0x08 and those below it. For
            // example, 9 passes and 16 fails.
            if (szDances.Length > 0)
                cmd.CommandText = "SELECT wcno,'" + szDances[0]
                + "', lrotation%100 as heat,                   'a' as dance FROM dbentry WHERE uidht=0x" + szhid.Value
                + "  AND fCheckin>0 AND (fCheckin&(~0x08)) <0x08 ";
            if (szDances.Length > 1)
                cmd.CommandText += "union SELECT wcno,'" + szDances[1]
                + "', (lrotation/100)%100 as heat,       'b' as dance FROM dbentry WHERE uidht=0x" + szhid.Value
                + "  AND fCheckin>0 AND (fCheckin&(~0x08)) <0x08  ";
            if (szDances.Length > 2)
                cmd.CommandText += "union SELECT wcno,'" + szDances[2]
                + "', (lrotation/10000)%100 as heat,     'c' as dance FROM dbentry WHERE uidht=0x" + szhid.Value
                + "  AND fCheckin>0 AND (fCheckin&(~0x08)) <0x08  ";
            if (szDances.Length > 3)
                cmd.CommandText += "union SELECT wcno,'" + szDances[3]
                + "', (lrotation/1000000)%100 as heat,   'd' as dance FROM dbentry WHERE uidht=0x" + szhid.Value
                + "  AND fCheckin>0 AND (fCheckin&(~0x08)) <0x08  ";
            if (szDances.Length > 4)
                cmd.CommandText += "union SELECT wcno,'" + szDances[4]
                + "', (lrotation/100000000)%100 as heat, 'e' as dance FROM dbentry WHERE uidht=0x" + szhid.Value
                + "  AND fCheckin>0 AND (fCheckin&(~0x08)) <0x08 ";
            cmd.CommandText += "order by dance, heat, wcno"; ;

            dr1 = cmd.ExecuteReader();
            string lastdance = "";
            int iheat = 0;
            // One pending row is built up. A dance change flushes it and starts a 16-column title
            // cell. A heat change flushes again and starts a row holding the heat number. Each
            // entry adds one cell. For (a,1,101), (a,1,102), (a,2,103) the output is: a title row,
            // then "1 101 102", then "2 103".
            dr = new TableRow();
            while (dr1.Read())
            {
                dc = new TableCell();
                if (dr1.GetString(1) != lastdance)
                {
                    lastdance = dr1.GetString(1);
                    // Setting -1 forces a new heat row after each title, even when the heat number
                    // matches the last heat of the previous dance.
                    iheat = -1;
                    if (dr.Cells.Count > 0)
                    {
                        tblByHeat.Rows.Add(dr);
                        dr = new TableRow();
                    }
                    dc.ColumnSpan = 16;
                    dc.Text = Global.chDanceToStr(lastdance[0], (uint)dwc);
                    dc.Font.Bold = true;
                    dc.Font.Size = FontUnit.Point(12);
                    dr.Cells.Add(dc);
                    dc = new TableCell();
                }
                if (iheat != dr1.GetInt32(2))
                {
                    if (dr.Cells.Count > 0)
                    {
                        tblByHeat.Rows.Add(dr);
                        dr = new TableRow();
                    }
                    iheat = dr1.GetInt32(2);
                    dc.Text = "" + iheat;
                    dr.Cells.Add(dc);
                    dc = new TableCell();
                }
                dc.Text = "" + dr1.GetInt64(0);
                dr.Cells.Add(dc);
            }
            // Flushes the last pending row, which the loop only adds when the dance or heat
            // changes.
            if (dr.Cells.Count > 0)
            {
                tblByHeat.Rows.Add(dr);
            }
            dr1.Close();
            lblhead.Text = "Heats for: " + Global.GetEventDesc(szhid.Value, false, false);
            tblByHeat.Visible = true;
        }
        /// <summary>
        /// Fills tblByComp as a grid: a header with "###" and one column per dance letter, then one
        /// row per entry giving its heat number in each dance. Even-numbered rows, starting with
        /// the first, get a light grey background.
        /// </summary>
        protected void HeatsByCompetitor(object sender, EventArgs e)
        {
            Title = ((Button)sender).Text;
            cmd.CommandText = "SELECT szDances FROM dbheat WHERE uidheat=0x" + szhid.Value;
            TableRow dr;
            TableCell dc;
            string szDances = cmd.ExecuteScalar().ToString();
            int lDCount = szDances.Length;

            dr = new TableRow();

            dc = new TableCell();
            dc.Text = "###";
            dc.Width = Unit.Pixel(80);
            dc.Font.Size = FontUnit.Point(22);
            dc.HorizontalAlign = HorizontalAlign.Left;
            dr.Cells.Add(dc);
            for (int i = 0; i < lDCount; i++)
            {
                dc = new TableCell();
                dc.Text = szDances[i] + "";
                dc.Width = Unit.Pixel(80);
                dc.Font.Size = FontUnit.Point(22);
                dc.Font.Bold = true;
                dc.HorizontalAlign = HorizontalAlign.Center;
                dr.Cells.Add(dc);
            }
            tblByComp.Rows.Add(dr);
            cmd.CommandText = "SELECT wcno, lrotation FROM dbentry WHERE uidht=0x" + szhid.Value
                + " AND fCheckin>0 AND (fCheckin&(~8)) <8 ORDER BY wcno";
            OdbcDataReader dr1 = cmd.ExecuteReader();
            uint colorchg = 0;
            while (dr1.Read())
            {
                dr = new TableRow();
                dr.Font.Bold = true;

                dc = new TableCell();
                dc.Text = "" + dr1.GetInt64(0);
                dc.Font.Size = FontUnit.Point(22);
                dc.HorizontalAlign = HorizontalAlign.Left;
                dr.Cells.Add(dc);

                // The heat for dance i is (iRot / 100^i) % 100. For iRot 30201, dance 1 gives
                // (30201/100)%100 = 2.
                uint iRot = (uint)dr1.GetInt64(1);
                int iMult = 1;
                for (int i = 0; i < lDCount; i++)
                {
                    // After the fifth dance, iMult*100 passes the int range and wraps in unchecked
                    // arithmetic to 1410065408. That is still above 100000000, so at i=5 it
                    // restarts at 1, and dances six onward reuse the digits of dances one onward.
                    if ((i > 4) && (iMult > 100000000))
                        iMult = 1;
                    dc = new TableCell();
                    dc.HorizontalAlign = HorizontalAlign.Center;
                    dc.Text = "" + ((iRot / iMult) % 100);
                    dc.Font.Size = FontUnit.Point(20);
                    dr.Cells.Add(dc);
                    iMult *= 100;
                }
                // Rows 0, 2, 4 and so on turn grey. The mask keeps the counter within 30 bits.
                if ((colorchg & 0x1) == 0)
                    dr.BackColor = Color.LightGray;
                colorchg = (colorchg + 1)&0x3FFFFFFF;
                dr.Height = Unit.Pixel(24);
                tblByComp.Rows.Add(dr);
            }
            lblhead.Text = "Heat Assignments: " + Global.GetEventDesc(szhid.Value, false, false);
            tblByComp.Visible = true;
        }

        /// <summary>
        /// Writes one HTML sheet per judge, per heat sharing the highlighted heat's judge list, and
        /// per dance into form1.InnerHtml. Setting InnerHtml replaces the form's child controls.
        /// Each sheet is a grid of entry numbers sized to fit the page. In recall mode it covers
        /// only dance iDnc and marks each entry with that judge's recorded mark.
        /// </summary>
        protected void JudgeSheets(object sender, EventArgs e)
        {
            Title = ((Button)sender).Text;
            // The grid width iWidth is three quarters of 1280, which is 960 pixels.
            int iMaxWidth = 1280; //size of a page not including margins
            int iWidth = iMaxWidth * 3 / 4;

            int iDnc = int.Parse(idnc.Value);
            string u = "0x" + szhid.Value;
            string ue = szsel.Value.Trim(',');

            OdbcCommand cmdm = new OdbcCommand("", GetOpenCon());
            OdbcDataReader drm;

            OdbcCommand cmd1 = new OdbcCommand("", GetOpenCon());
            OdbcDataReader dr1;

            OdbcCommand cmd2 = new OdbcCommand("", GetOpenCon());
            OdbcDataReader dr2;

            string Judges = "";

            int lRound = 0;
            cmd1.CommandText = "SELECT szJudges, frun FROM dbheat WHERE uidheat=" + u;
            dr1 = cmd1.ExecuteReader();
            if (dr1.Read())
            {
                Judges = dr1.GetString(0);
                // The result is nonzero only when bit iDnc+2 of frun is set. For frun 20 (binary
                // 10100) and iDnc 2: 20>>2 = 5, and 5 & 4 = 4, which selects recall mode. With
                // iDnc 1, 5 & 2 = 0.
                lRound = (dr1.GetInt32(1) >> 2) & (1 << iDnc);
            }
            dr1.Close();

            // A judge list shorter than two characters replaces the whole form with a message and
            // stops.
            if (Judges.Length < 2)
            {
                form1.InnerHtml = "Highlighted event has no judges assigned";
                return;
            }

            // Outside recall mode, every selected heat above 0x1FFFF is covered, in run order. In
            // recall mode, only the highlighted heat is. The iRound=0 column is read as the final
            // flag.
            if (lRound == 0)
                cmd1.CommandText = "SELECT szDances, hex(uidheat), szJudges, iRound=0, frun, wccouples, uidgroup, if(uidheat<0xFFFFFF, uidbase, uidheat) "
                    + "FROM dbheat WHERE uidheat IN (" + ue + ") AND uidheat>0x1FFFF ORDER BY wcurord";
            else
                cmd1.CommandText = "SELECT szDances, hex(uidheat), szJudges, iRound=0, frun, wccouples, uidgroup, if(uidheat<0xFFFFFF, uidbase, uidheat) "
                    + "FROM dbheat WHERE uidheat=" + u;

            form1.InnerHtml = "";
            // szJudges goes into the query unchanged as an IN list of wjid values.
            cmdm.CommandText = "SELECT concat(wjid,') ', szfirst,' ',szlast), wjid FROM dbofficial WHERE wjid IN (" + Judges + ") ORDER BY wjid";

            drm = cmdm.ExecuteReader();
            while (drm.Read())
            {
                string jname = HttpUtility.HtmlEncode(drm.GetString(0));
                // The judge's wjid minus 10 is the judge's block index inside adjmarks, used in
                // the offset calculation below.
                int lJudge = drm.GetInt32(1) - 10; //pointer in adjmarks for judge iDnc
                
                /*
                 This is a big mess thanks to recalls.
                 We need to track multi-heat, but still want to show the judges entries
                    1. only judges entries
                    2. might not be complete
                    3. need to show event and multi-heat events
                    4. possible recalls requirements affect multi-heat layout 
                    
                     I'm also assuming one small row for the header
                 */

                dr1 = cmd1.ExecuteReader();
                while (dr1.Read())
                {
                    // Requires an exact text match with the highlighted heat's judge list. For
                    // example, "11,12" does not match "12,11".
                    if (Judges != dr1.GetString(2)) continue;

                    string szDances = dr1.GetString(0);
                    // The number of dance letters, which is also the block stride of each judge in
                    // adjmarks.
                    long lEntriesEst = szDances.Length; //actual number of entries
                    string heatid = dr1.GetString(1);  //heat id to load for non results
                    bool bFinal = dr1.GetBoolean(3);  //for final don't allow recalls 
                    int lCouples = dr1.GetInt32(5); //couples per unit
                    int lAdd = 0; //how many more couples
                    int iGr = dr1.GetInt32(6);
                    long dwc = dr1.GetInt32(7);

                    // lAcross starts as the heat's own wccouples. The group sum found below
                    // changes only lCouples, which the non-final layout then uses.
                    int lAcross = lCouples;
                    int lDown = 1;
                    int lHtH = 0; //how tall and wide
                    int lHtWR = 0; //how wide/tall
                    int lWkr = 1;

                    string ftr = @"iPlace";

                    // For a heat in a group, the group's total couples replace lCouples, and lAdd
                    // becomes the number of other heats in the group.
                    if (iGr != 0)
                    { //if in a scrutiny group get correct lCouples
                        cmd2.CommandText = "SELECT sum(wcCouples), count(*) FROM dbheat WHERE uidgroup=" +iGr;
                        dr2 = cmd2.ExecuteReader();
                        if (dr2.Read())
                        {
                            lCouples = dr2.GetInt32(0);
                            lAdd = dr2.GetInt32(1)-1;
                        }
                        dr2.Close();
                    }

                    // The non-final grid uses floor(sqrt(couples)) cells per row (lDown), and
                    // lAcross grows until the grid holds every couple. For 14 couples: lDown=3,
                    // lAcross=4, 12<14 so 5. Then lHtH = 960/3 = 320, lHtWR = 1190/5 = 238 capped
                    // to 160, and the font is min(128, 80) = 80.
                    if (!bFinal)
                    {
                        lDown = (int)Math.Sqrt((double)lCouples);
                        lAcross = (int)lCouples / lDown;
                        for (; lDown * lAcross < lCouples; lAcross++) ;
                    }
                    lAcross += lAdd;
                    lHtH = iWidth / lDown;
                    lHtWR = (iMaxWidth - 90) / lAcross;
                    if (lHtWR > 160) lHtWR = 160;
                    // A final keeps one cell per row, and each cell is made twice as wide as the
                    // row height.
                    if (bFinal)  //special rules for final
                        lHtH = lHtWR * 2;
                    int lFntSize = Math.Min((int)(lHtH*0.4),(int)(lHtWR*0.5));

                    if (lRound > 0) //need judges markings for recalls
                    {
                        // Picks the one adjmarks character for this judge and dance, at the
                        // 1-based position lJudge*dances + iDnc + 1. For wjid 12, three dances and
                        // iDnc 1, that is 2*3+1+1 = 8. Only the chosen dance letter is kept, so
                        // one sheet is printed per heat.
                        ftr = "substring(adjmarks," + (lJudge * lEntriesEst + iDnc + 1) + ",1)";
                        szDances = szDances[iDnc] + ""; //limit letters to checked dance
                    }
                    // The grouped query returns each entry's heat id so that the sheet can add a
                    // subheading when the heat changes. The single-heat query returns a literal
                    // 'x' in that column.
                    if (iGr != 0)
                    { //if in a scrutiny group do secondary query of just group id
                        cmd2.CommandText = "SELECT cast(wcno as char), hex(uidht), " + ftr + " FROM dbentry, dbheat WHERE uidgroup=" + iGr
                            + " AND uidht=uidheat AND fCheckin>0 AND (fCheckin&(~0x08)) <0x08 order by wcurord, wcno";
                    }
                    else
                        cmd2.CommandText = "SELECT cast(wcno as char), 'x', " + ftr + " FROM dbentry WHERE uidht=0x" + heatid
                            + "  AND fCheckin>0 AND (fCheckin&(~0x08)) <0x08 order by wcno";

                    // Each dance gets a table: a sizing row of lDown empty cells, each lHtH wide,
                    // then three 30-pixel title rows for the event title, the judge's name and the
                    // event with its dance.
                    foreach (char d in szDances)
                    {
                        string heatid2 = heatid;
                        form1.InnerHtml += "<table width='" + iWidth + "px'>\n<tr>";
                        for (int i = 0; i < lDown; i++)
                        {
                            form1.InnerHtml += "<td width="+lHtH+"px></td>";
                        }
                        form1.InnerHtml += "</tr><tr height=30px><th style='text-align:center' colspan=" + lDown + ">"
                                    + Global.szEvtTitle() + "</th></tr>\n";
                        form1.InnerHtml += "<tr height=30px><th style='text-align:center' colspan=" + lDown + ">"
                                    + jname + "</th></tr>\n";
                        form1.InnerHtml += "<tr height=30px><th style='text-align:center' colspan=" + lDown + ">"
                                    + Global.GetEventDesc(heatid, false, false) + " - " + Global.chDanceToStr(d,(uint)dwc) + "</th></tr>\n";
                        lWkr = 1;
                        dr2 = cmd2.ExecuteReader();
                        while (dr2.Read())
                        {
                            // In a group, a change of heat id adds a subheading and restarts the
                            // column count, so each heat's numbers start on a fresh row.
                            if (dr2.GetString(1) != "x")
                            {
                                if (heatid2 != dr2.GetString(1))
                                { //new heat in combined group
                                    form1.InnerHtml += "</tr><tr height=30px><th style='text-align:center' colspan=" + lDown + ">"
                                        + Global.GetEventDesc(dr2.GetString(1), false, false) + " - "+ Global.chDanceToStr(d,(uint)dwc)+"</th></tr>\n";
                                    heatid2 = dr2.GetString(1);
                                    lWkr = 1;
                                }
                            }
                            // Closes the row once lDown cells are written. The next cell then
                            // opens a new row of height lHtWR.
                            if (lWkr > lDown)
                            {
                                form1.InnerHtml += "</tr>";
                                lWkr = 1;
                            }
                            if (lWkr == 1)
                                form1.InnerHtml += "<tr height=" + lHtWR + "px style='font-size:"+lFntSize+"px'>";

                            string s = dr2.GetString(0);
                            string mark = "";
                            if (lRound > 0)
                                mark = HttpUtility.HtmlEncode(dr2.GetString(2));
                            // The cell text depends on the mode. In a final with marks, it is
                            // "mark-number". In a final without marks, underscores pad it to five
                            // characters, so "23" becomes "___23". Outside a final without marks,
                            // the padding is to four characters. Outside a final with marks, only
                            // the mark "1" gets the rec class.
                            if (bFinal)
                            {
                                if (lRound > 0)
                                {
                                    s = mark + "-<b>" + s + "</b>";
                                }
                                else
                                {
                                    s = new String('_', 5-s.Length) + "<b>" + s + "</b>";
                                }
                            }
                            else
                            {
                                if (lRound > 0)
                                {
                                    if (mark == "1")
                                        s = "<b class='rec'>" + s + "</b>";
                                }
                                else
                                {
                                    s = new String('_', 4-s.Length) + "<b>" + s + "</b>";
                                }
                            }

                            form1.InnerHtml += "<td class='tn'>" + s + "</td>";
                            lWkr++;
                        }
                        dr2.Close();
                        form1.InnerHtml += "</tr></table>";
                    }
                    // Skips exactly lAdd rows of the heat list. These are the other group members
                    // only when they come directly after this heat in wcurord order, since the
                    // grouped query has already printed them.
                    while (lAdd-- > 0)
                        dr1.Read(); // skip past to next dance group
                }
                dr1.Close();
            }
            drm.Close();
        }
        /// <summary>
        /// Builds one HTML block for the highlighted heat, with entry numbers laid out by dance and
        /// then by heat, and a JudgeNameHere placeholder. It then writes one copy per judge into
        /// form1, replacing the placeholder with that judge's number and name.
        /// </summary>
        protected void JudgeSheetsX(object sender, EventArgs e)
        {
            Title = ((Button)sender).Text;
            string szDances = "";
            string szJudges = "";
            string html = "";
            OdbcDataReader dr;
            OdbcCommand cmd = new OdbcCommand("", GetOpenCon());
            long dwc = 0;
            string lastdance = "";
            int iheat = 1;
            int icol = 1;
            // Reads the same dance letters and chDanceToStr id as HeatsOnly, plus the judge list.
            cmd.CommandText = "SELECT szDances, if(uidheat<0xFFFFFF, uidbase, uidheat), szJudges, iRound=0 FROM dbheat WHERE uidheat=0x" + szhid.Value;

            dr = cmd.ExecuteReader();
            if (dr.Read())
            {
                szDances = dr.GetString(0);
                dwc = dr.GetInt64(1);
                szJudges = dr.GetString(2);
                bool bFinal = dr.GetBoolean(3);
            }
            dr.Close();

            // A judge list of two characters or fewer produces no output, and the form keeps its
            // controls.
            if (szJudges.Length > 2)
            {
                // The same per-dance union query as HeatsOnly: two decimal digits of lrotation per
                // dance, with 'a' to 'e' keys that keep szDances order.
                if (szDances.Length > 0)
                    cmd.CommandText = "SELECT wcno,'" + szDances[0]
                        + "',  lrotation%100 as heat,            'a' as dance FROM dbentry WHERE uidht=0x" + szhid.Value
                        + "  AND fCheckin>0 AND (fCheckin&(~0x08)) <0x08 ";
                if (szDances.Length > 1)
                    cmd.CommandText += "union SELECT wcno,'" + szDances[1]
                        + "', (lrotation/100)%100 as heat,       'b' as dance FROM dbentry WHERE uidht=0x" + szhid.Value
                        + "  AND fCheckin>0 AND (fCheckin&(~0x08)) <0x08 ";
                if (szDances.Length > 2)
                    cmd.CommandText += "union SELECT wcno,'" + szDances[2]
                        + "', (lrotation/10000)%100 as heat,     'c' as dance FROM dbentry WHERE uidht=0x" + szhid.Value
                        + "  AND fCheckin>0 AND (fCheckin&(~0x08)) <0x08 ";
                if (szDances.Length > 3)
                    cmd.CommandText += "union SELECT wcno,'" + szDances[3]
                        + "', (lrotation/1000000)%100 as heat,   'd' as dance FROM dbentry WHERE uidht=0x" + szhid.Value
                        + "  AND fCheckin>0 AND (fCheckin&(~0x08)) <0x08 ";
                if (szDances.Length > 4)
                    cmd.CommandText += "union SELECT wcno,'" + szDances[4]
                        + "', (lrotation/100000000)%100 as heat, 'e' as dance FROM dbentry WHERE uidht=0x" + szhid.Value
                        + "  AND fCheckin>0 AND (fCheckin&(~0x08)) <0x08 ";
                cmd.CommandText += "order by dance, heat, wcno"; ;

                dr = cmd.ExecuteReader();
                while (dr.Read())
                {
                    // A new dance closes the previous table and opens a new one. It adds a title
                    // row, the placeholder row, and a sizing row of 24 alternating 5-pixel and
                    // 60-pixel cells. Each entry then fills one pair: a blank 'tb' cell and a 'tn'
                    // number cell.
                    if (dr.GetString(1) != lastdance)
                    {
                        if (lastdance != "")
                            html += "</table>";
                        lastdance = dr.GetString(1);
                        html += "<table width='1000px'>\n<tr height=60px><th style='text-align:center' colspan=12>"
                            + Global.GetEventDesc(szhid.Value, false, false) + "-" + Global.chDanceToStr(lastdance[0], (uint)dwc) + "</th></tr>\n";
                        html += "<tr height=60px><th style='text-align:center'colspan=24>JudgeNameHere:</th></tr><br>\n";
                        html += "<tr><td width='5px'><td width='60px'><td width='5px'><td width='60px'><td width='5px'><td width='60px'>"
                            + "<td width='5px'><td width='60px'><td width='5px'>"
                            + "<td width='60px'><td width='5px'><td width='60px'><td width='5px'><td width='60px'><td width='5px'><td width='60px'>"
                            + "<td width='5px'><td width='60px'><td width='5px'><td width='60px'><td width='5px'><td width='60px'><td width='5px'><td width='60px'></tr>";
                        html += "<tr>";
                        icol = 1;
                        iheat = 1;
                    }
                    else if (iheat != dr.GetInt32(2))
                    {
                        icol = 1;
                        iheat = dr.GetInt32(2);
                        if (iheat != 0)
                            html += "</tr><tr><td colspan=12><hr></td></tr><tr>";
                    }
                    else if (icol > 12)
                    {
                        html += "</tr><tr>";
                        icol = 0;
                    }
                    html += "<td class='tb'>&nbsp;</td><td class='tn'>" 
                        + dr.GetInt64(0) + "</td>";
                    icol++;
                }
                html += "</table>";
                dr.Close();
                form1.InnerHtml = "";

                // Each judge row appends another copy of the whole template, so the output holds
                // one set of tables per judge, in wjid order.
                cmd.CommandText = "SELECT concat(wjid,') ', szfirst,' ',szlast) FROM dbofficial WHERE wjid IN ("
                    + szJudges + ") ORDER BY wjid";
                dr = cmd.ExecuteReader();
                while (dr.Read())
                {
                    form1.InnerHtml += html.Replace("JudgeNameHere:", HttpUtility.HtmlEncode(dr.GetString(0)));
                }
                lblhead.Text = "Heats for: " + Global.GetEventDesc(szhid.Value, false, false);
                tblByHeat.Visible = true;
            }
        }

        /// <summary>
        /// Reads the highlighted heat's session and running order. It then lists every placed entry
        /// in single-dance heats that are at or after that point in the same session and pass the
        /// iround and fRun tests. Rows are grouped by couple: each couple gets a bold name line, a
        /// tally of places 1 to 8 and one line per placement.
        /// </summary>
        protected void ResByComp(object sender, EventArgs e)
        {
            // Counts how often each place from 1 to 8 occurs for the current couple. Index 0 is
            // never used because iplace is above 0.
            int[] co = new int[9];
            string s;
            OdbcCommand cmd1;
            OdbcDataReader dr1;
            for (int i = 0; i < 9; i++) co[i] = 0;
            form1.InnerHtml = "";
            s = szhid.Value;
            cmd1 = new OdbcCommand("", GetOpenCon());
            cmd1.CommandText = "SELECT wcurses, wcurord FROM dbheat WHERE uidheat=0x" + s;
            dr1 = cmd1.ExecuteReader();
            // With no row for the highlighted heat, the form is left empty.
            if (!dr1.Read()) return;
            cmd1.CommandText = "SELECT hex(uidht), lidlead, lidfollow, iplace, wheatno, wcno, concat(him.szfirst,' ',him.szlast), him.chtype, "
                + " concat(her.szfirst,' ',her.szlast), her.chtype, uidgroup, dbentry.sznotes ";
            cmd1.CommandText += "FROM dbentry, dbheat, dbcomp as him, dbcomp as her ";
            cmd1.CommandText += "WHERE iplace >0 AND uidheat=uidht AND fRun>1 AND iround=0 AND length(szDances)=1 "
                + " AND wcurses=" + dr1.GetInt64(0) + " AND wcurord>=" + dr1.GetInt64(1)
                + " AND him.lidNo = lidlead AND her.lidNo = lidfollow ";
            // The sort keeps a couple's rows next to each other whenever their names set them
            // apart. The loop starts a new block whenever the lead or follow id changes between
            // consecutive rows.
            cmd1.CommandText += "ORDER BY him.chtype desc, her.szlast, her.szfirst, her.chtype, him.szlast, him.szfirst, iplace, uidht&0xFF";
            dr1.Close();
            dr1 = cmd1.ExecuteReader();
            int lFirst = 0, couple = 0;
            string html1 = "", html2 = "", html3 = "";
            while (dr1.Read())
            {
                // lFirst is still 0 only before the first row, which opens the first couple's
                // heading without printing anything.
                if (lFirst == 0)
                {
                    lFirst = (int)dr1.GetInt64(2);
                    couple = (int)dr1.GetInt64(1);
                    html2 = "<b>";
                    // When the lead's chtype starts with "P" and the follow's with "A", the
                    // follow's name comes first. Otherwise the lead's name comes first.
                    if ((dr1.GetString(7).Substring(0, 1) == "P") && (dr1.GetString(9).Substring(0, 1) == "A"))
                        html2 += dr1.GetInt64(5) + ") " + HttpUtility.HtmlEncode(dr1.GetString(8)) + ", " + HttpUtility.HtmlEncode(dr1.GetString(6));
                    else
                        html2 += dr1.GetInt64(5) + ") " + HttpUtility.HtmlEncode(dr1.GetString(6)) + ", " + HttpUtility.HtmlEncode(dr1.GetString(8));
                    html2 += "</b>";
                }
                else if ((lFirst != (int)dr1.GetInt64(2)) || (couple != (int)dr1.GetInt64(1)))
                {
                    html3 = " ";
                    // Builds the tally text. For example, co[1]=2 and co[3]=1 give " 1st - 2,
                    // 3rd - 1,   ". Places with a zero count are left out.
                    for (int i = 1; i < 9; i++)
                    {
                        if (co[i] > 0)
                        {
                            html3 += i;
                            switch (i)
                            {
                                case 1: html3 += "st"; break;
                                case 2: html3 += "nd"; break;
                                case 3: html3 += "rd"; break;
                                default: html3 += "th"; break;
                            }
                            html3 += " - " + co[i] + ",   ";
                        }
                    }
                    if (html2.Length != 0)
                        form1.InnerHtml += html2 + html3 + "<br>" + html1 + "<br>";
                    lFirst = (int)dr1.GetInt64(2);
                    couple = (int)dr1.GetInt64(1);
                    html2 = "<b>";
                    if ((dr1.GetString(7).Substring(0, 1) == "P") && (dr1.GetString(9).Substring(0, 1) == "A"))
                        html2 += dr1.GetInt64(5) + ") " + HttpUtility.HtmlEncode(dr1.GetString(8)) + ", " + HttpUtility.HtmlEncode(dr1.GetString(6));
                    else
                        html2 += dr1.GetInt64(5) + ") " + HttpUtility.HtmlEncode(dr1.GetString(6)) + ", " + HttpUtility.HtmlEncode(dr1.GetString(8));
                    html2 += "</b>";
                    html1 = html3 = "";
                    for (int i = 0; i < 9; i++) co[i] = 0;
                }
                // Places 9 and above are still listed, but they are not added to the tally.
                int r = (int)dr1.GetInt64(3);
                if (r < 9) co[r]++;
                html1 += "&nbsp;&nbsp;&nbsp;&nbsp;" + r + ") " + Global.GetEventDesc(dr1.GetString(0), true, false) +
                    "<br>";
            }
            // Writes out the last couple, since the loop only writes a block when the next couple
            // begins.
            html3 = " ";
            for (int i = 1; i < 9; i++)
            {
                if (co[i] > 0)
                {
                    html3 += i;
                    switch (i)
                    {
                        case 1: html3 += "st"; break;
                        case 2: html3 += "nd"; break;
                        case 3: html3 += "rd"; break;
                        default: html3 += "th"; break;
                    }
                    html3 += " - " + co[i] + ",   ";
                }
            }
            if (html2.Length != 0)
                form1.InnerHtml += html2 + html3 + "<br>" + html1 + "<br>";
            dr1.Close();
        }

        /// <summary>
        /// Builds a sign-off table for the highlighted heat. It shows one row per judge with the
        /// checksum stored in logging under chdance 'chksum', followed by a signature row for each
        /// official whose role is in the listed set.
        /// </summary>
        protected void EventCheckSum(object sender, EventArgs e)
        {
            string szDances = "";
            string html = "";
            OdbcDataReader dr;
            OdbcCommand cmdm = new OdbcCommand("", GetOpenCon());

            cmdm.CommandText = "SELECT szJudges FROM dbheat WHERE uidheat=0x" + szhid.Value;
            // szDances here receives the heat's szJudges value, which becomes the judge IN list
            // below.
            szDances = cmdm.ExecuteScalar().ToString();
            html = "";

            html += "<table>\n<tr><th style='text-align:center' colspan=3>"
                        + Global.szTitl() + "</th></tr>\n";
            html += "<tr height=60px><th style='text-align:center' colspan=3>"
                + Global.GetEventDesc(szhid.Value, false, false) + "</th></tr>\n";
            html += "<tr height=60px><td width=300px>Judge</td><td width=90px>CheckSum</td><td width=340px>Signature</td></tr>\n";
            // szheatid is compared as a quoted string against the bare hex text, without a 0x
            // prefix. A judge with no matching logging row gets no row.
            cmdm.CommandText = "SELECT concat(wjid,') ', szfirst,' ',szlast), szmarks FROM dbofficial, logging WHERE wjid IN ("
                + szDances + ") AND  jid=wjid AND szheatid='"+ szhid.Value 
                +"' AND chdance='chksum' ORDER BY wjid";

            dr = cmdm.ExecuteReader();
            while (dr.Read())
            {
                html += "<tr height=40px><td width=300px>" + HttpUtility.HtmlEncode(dr.GetString(0)) + "</td><td  width=90px>" 
                    + HttpUtility.HtmlEncode(dr.GetString(1)) + "</td><td width=340px style='border-bottom: 1px solid black'></td></tr>\n";
            }
            dr.Close();
            cmdm.CommandText = "SELECT concat(szRole,': ', szfirst, ' ', szlast) FROM dbofficial WHERE szrole in ('chairman','WDSF chair','scrutineer')";
            dr = cmdm.ExecuteReader();
            while (dr.Read())
            {
                html += "<tr height=40px><td width=300px colspan=2>" + HttpUtility.HtmlEncode(dr.GetString(0)) + "</td><td style='border-bottom: 1px solid black'>&nbsp;</td></tr>\n";
            }
            dr.Close();
            html += "</table>";

            // Replaces the form's content with the finished table.
            form1.InnerHtml = html;

        }

        /// <summary>
        /// For the selected heats, prints one table per judge listing each heat's description
        /// beside that judge's stored checksum.
        /// </summary>
        protected void JudgeCheckSum(object sender, EventArgs e)
        {
            string html = "";

            OdbcDataReader dr;
            OdbcCommand cmdm = new OdbcCommand("", GetOpenCon());

            int jid = 0;

            // A selection shorter than two characters returns and leaves the output unchanged.
            if (szsel.Value.Length < 2) return;
            string instr = szsel.Value;
            // Turns the 0x list into quoted strings. "0x1A,0x2B," becomes "0x1A'0x2B'", then
            // ",'1A','2B'", and finally "'1A','2B'". The quotes balance only when every id starts
            // with a lowercase "0x" and the list ends with a comma.
            instr = instr.Replace(",", "'");
            instr = instr.Replace("0x", ",'");
            instr = instr.Substring(1);

            cmdm.CommandText = "SELECT cast(concat(wjid,') ', szfirst,' ',szlast) as char), wjid, szheatid, szmarks FROM dbofficial, logging WHERE jid=wjid and chdance='chksum' and szheatid IN ("
                + instr + ") order by wjid, wheatno";
            dr = cmdm.ExecuteReader();
            while (dr.Read())
            {
                // Rows come sorted by wjid, so a change of judge closes the previous table, unless
                // it is the first, and opens a new one with the title and the judge's name.
                int curjid = dr.GetInt32(1);
                if (curjid != jid)
                {
                    if (jid != 0)
                        html += "</table>";
                    html += "<table>\n<tr><th style='text-align:center' colspan=2>"
                                + Global.szTitl() + "</th></tr>\n";
                    html += "<tr height=60px><th style='text-align:center' colspan=2>"
                        + HttpUtility.HtmlEncode(dr.GetString(0)) + "</th></tr>\n";
                    jid = curjid;
                }
                html += "<tr height=30px><td width=500px>" + Global.GetEventDesc(dr.GetString(2), false, false) + "</td><td  width=90px>"
                    + HttpUtility.HtmlEncode(dr.GetString(3)) + "</td></tr>\n";
            }
            // Closes the last table. With no rows, the output is just this closing tag.
            html += "</table>";
            form1.InnerHtml = html;
        }
    }
}
