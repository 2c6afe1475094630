/*
 * Lists upcoming heats on a display page. Each heat is a header with its event, dances and
 * approximate time, followed by rows of couple numbers, 18 to a row. On postback, Page_Load sizes
 * the layout from the docHeight and docWidth hidden fields and calls ListEvents, which reads the
 * heats and calls insertEvent for each one. The two methods share m_tr, the row being filled, and
 * rowHeight.
 */
using System;
using System.Linq;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.IO;
using System.Drawing;

using System.Data;
using System.Data.Odbc;
using PELVITOLib;

namespace Onsite_Server.Display
{
    public partial class Recalls : System.Web.UI.Page
    {
        private OdbcConnection odbcCon;

        private Color[] rgFloorColor = { Color.Black, Color.DarkViolet, Color.DarkSeaGreen, Color.DarkRed, Color.DeepPink, Color.DarkBlue, Color.DarkKhaki, Color.DarkGray };
        private OdbcConnection GetOpenCon()
        {
            if (odbcCon == null || odbcCon.State != ConnectionState.Open)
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
        protected void Page_Unload(object sender, EventArgs e)
        {
            if (odbcCon != null)
                odbcCon.Close();
        }

        /// <summary>
        /// The row currently receiving couple numbers. ListEvents creates it for each heat, and
        /// insertEvent replaces it when it fills.
        /// </summary>
        TableRow m_tr;
        /// <summary>
        /// Pixel height of each number row, set by ListEvents before insertEvent runs.
        /// </summary>
        int rowHeight;

        protected void Page_Load(object sender, EventArgs e)
        {
            // Nothing is listed on the first request; the hidden size fields are read only on
            // postback.
            if (IsPostBack)
            {
                GetOpenCon();

                int wHt = int.Parse(docHeight.Value);
                // Sizes are clamped to at least 600 by 800, and 48 pixels are taken off the height
                // before it is passed on.
                if (wHt < 600)
                    wHt = 600;

                int wWd = int.Parse(docWidth.Value);
                if (wWd < 800)
                    wWd = 800;

                ListEvents(wHt - 48, wWd);
            }
        }
        /// <summary>
        /// Appends the heat's couple numbers, in number order, to m_tr. Before the 19th cell it
        /// flushes the row to listTbl and starts a new one, so each full row holds 18 numbers.
        /// </summary>
        public void insertEvent(Int64 wHeat)
        {
            OdbcCommand cmd = new OdbcCommand("SELECT cast(wcno as char) FROM dbentry WHERE uidht=" + wHeat + "  ORDER BY wcno", GetOpenCon());
            OdbcDataReader dr = cmd.ExecuteReader();

            TableCell tc;
            while (dr.Read())
            {
                if (m_tr.Cells.Count > 17)
                {
                    listTbl.Rows.Add(m_tr);
                    m_tr = new TableRow();
                    m_tr.Height = Unit.Pixel(rowHeight);
                }
                tc = new TableCell();
                tc.Text = dr.GetString(0);
                m_tr.Cells.Add(tc);
            }
            dr.Close();
        }

        protected void ListEvents(int wHt, int wWd)
        {
            OdbcCommand cmd = new OdbcCommand("", GetOpenCon());

            // get the num couples completed...
            OdbcDataReader dr;
            int nCouples = 0;

            int AthCols = 18;
            int RowsSpanned = 15;

            int Heigtht = wHt - 200;
            int Width = wWd - 60;
            int colWidth = Width / AthCols;

            // Without the logo file, the title text fills a 50-pixel event cell and the 100 pixels
            // saved go to the names area; with the logo, the cell is 150 pixels.
            if (!File.Exists("c:\\inetpub\\wwwroot\\display\\CurrentLogo.jpg"))
            {
                cellEvent.Text = Global.szTitl();
                cellEvent.Height = Unit.Pixel(50);
                Heigtht += 100;
            }
            else
            {
                cellEvent.Height = Unit.Pixel(150);
            }

            // For example, docHeight 900 gives wHt 852 and Heigtht 652; without the logo this
            // grows to 752, so rowHeight is 752/15 = 50 pixels.
            rowHeight = Heigtht / RowsSpanned;

            cellNames.Height = Unit.Pixel(Heigtht);
            cellTitle.Style.Add("Padding", "5px");
           
            cellTitle.Width = cellNames.Width = Unit.Pixel(Width);

            // Sorting frun in descending order puts a flagged heat (frun at least 0x1000) ahead of
            // heats with frun 1, whose lowest wcurses is used otherwise.
            cmd.CommandText = "SELECT wcurses FROM dbheat WHERE (frun&0x1000 !=0) OR frun=1 ORDER BY frun desc, wcurses LIMIT 1 ";

            // Global.SetCCouples is given the count and then the count plus one. If the read
            // fails, nCouples stays 0, so the wcurses filter below starts from 0.
            try { nCouples = int.Parse(cmd.ExecuteScalar().ToString()); Global.SetCCouples(nCouples + ""); Global.SetCCouples((nCouples + 1) + ""); }
            catch { }

            TableRow tr = null;

            // Selects heats with ids between 0x1FFFF and 0xFFFFFF, frun 1, at least one couple and
            // wcurses not below nCouples, in running order, at most 100.
            cmd.CommandText = "SELECT wheatno, hex(uidbase), hex(uidheat), uidheat, uidbase, "
                + "szDances, TIME_FORMAT(SEC_TO_TIME(ltime),'%I:%i%p') "
                + "FROM dbheat WHERE uidheat>0x1FFFF AND uidheat<0xFFFFFF AND frun=1 AND wccouples>0 AND wcurses>=" + nCouples +
                " ORDER BY wcurord LIMIT 100";

            dr = cmd.ExecuteReader();

            // Stops taking new heats once listTbl has 15 rows. Headers and number rows both count,
            // and a heat already started is finished, so the table can end up with more than 15
            // rows.
            while (dr.Read() && listTbl.Rows.Count < RowsSpanned)
            {
                Int64 wHeatno = dr.GetInt64(0);
                string szBase = dr.GetString(1);
                string szFlags = dr.GetString(2);
                Int64 wHeat = dr.GetInt64(3);
                Int64 wdbase = dr.GetInt64(4);
                string szDances = dr.GetString(5);
                string szTime = dr.GetString(6);

                tr = new TableRow();

                TableHeaderCell th = new TableHeaderCell();
                th.ColumnSpan = AthCols;
                th.CssClass = "tc0";

                if (wHeat > 0x1FFFF)
                {
                    th.Text += Global.GetEventDesc(szFlags, false, false) + " " + szDances;
                    if  (th.Text.Length > 0)
                    {
                        th.Text += " ( approx: " + szTime + " ) ";
                        tr.Cells.Add(th);
                    }

                    if ( tr.Cells.Count > 0 )
                        listTbl.Rows.Add(tr);

                    // -------   Athlets in the heat --------------------
                    {
                        // Each heat gets a fresh m_tr. The last partial row is added here, because
                        // insertEvent only flushes full rows.
                        m_tr = new TableRow();
                        m_tr.Height = Unit.Pixel(rowHeight);
                        insertEvent(wHeat);
                        if (m_tr.Cells.Count > 0)
                            listTbl.Rows.Add(m_tr);
                    }
                 }
            }
        } 
    }
}
