/*
 * Serves a diagnostics page that lists the stored client responses in Global's status and pad
 * slots, lets the user close one, shows and prunes rows of the logging table, and toggles the
 * shared QuickPick flag. Page_Load runs first on every request. It applies any pending close
 * request from the hidden fields, renders the slot lists, and creates the command that DelLog
 * later reuses. It also fills the judge list on the first visit and builds the log table when a
 * filter is set. GetOpenCon opens the ODBC connection lazily, and Page_Unload closes it.
 */
using System;
using System.Data.Odbc;
using System.Linq;
using System.Web.UI;
using System.Web.UI.WebControls;

namespace Onsite_Server.Debug
{
    public class _default : System.Web.UI.Page
    {
        /// <summary>
        /// Created in Page_Load and reused by DelLog; on a postback ASP.NET runs Page_Load before
        /// control event handlers, so cmd is already set when DelLog runs.
        /// </summary>
        private OdbcCommand cmd;
        /// <summary>
        /// Per-request connection cached by GetOpenCon and closed in Page_Unload.
        /// </summary>
        private OdbcConnection odbcCon;
        protected System.Web.UI.HtmlControls.HtmlForm form1;
        protected Table tblListeners;
        protected TableCell statusInfo;
        protected TableCell padInfo;
        protected TableCell ctrlInfo;
        protected Label lblChgLogErr;
        protected Button btnQuickPick;
        protected DropDownList cSend;
        protected DropDownList lJudge;
        protected TextBox wHeatNo;
        protected Button btnDelLog;
        protected Table tblLog;
        /// <summary>
        /// chType and ipAddr carry a pending close request on postback: the kind ("Request" or
        /// "Pad") and the slot index, which Page_Load consumes and clears.
        /// </summary>
        protected HiddenField chType;
        protected HiddenField ipAddr;
        protected PlaceHolder idScripts;
        /// <summary>
        /// Returns the cached connection, or replaces it with a fresh one from Global.conEvent when
        /// it is missing or not open. If opening fails, the user is redirected to ../default.aspx,
        /// and Response.Redirect ends the response.
        /// </summary>
        private OdbcConnection GetOpenCon()
        {
            if (odbcCon == null || odbcCon.State != System.Data.ConnectionState.Open)
            {
                // The stale connection is closed before its reference is replaced, so it does not
                // stay open unreferenced.
                if (odbcCon != null) odbcCon.Close();
                odbcCon = Global.conEvent();
                try
                {
                    odbcCon.Open();
                }
                catch
                {
                    Response.Redirect(@"../default.aspx");
                }
            }
            return odbcCon;
        }
        /// <summary>
        /// Runs when the page finishes, so the connection opened by GetOpenCon is closed at the end
        /// of each request.
        /// </summary>
        protected void Page_Unload(object sender, EventArgs e)
        {
            if (odbcCon != null) odbcCon.Close();
        }
        protected void DelLog(object sender, EventArgs e)
        {
            cmd.Parameters.Clear();
            cmd.CommandText = "DELETE from logging WHERE TIME_TO_SEC(timediff(now(),dstamp)) > 14400 ";
            cmd.ExecuteNonQuery();
        }
        protected void Page_Load(object sender, EventArgs e)
        {
            // Credentials are checked before any state is shown or changed.
            Global.VerifyCreds(512);
            string szStat, szPad, szJSON;
            String szSt;
            int iPfx;
            OdbcDataReader reader;

            szStat = "";
            // The pad list is headed by the shared pad range limits.
            szPad = "Min: " + Global.iPadMin + " Max: " + Global.iPadMax + "<br>";
            szJSON = "";

            // dispose of unused ports
            if (chType.Value != "")
            {
                // ipAddr holds the slot number from the clicked link; a non-numeric value makes
                // Parse throw.
                int iKillID = System.Int32.Parse(ipAddr.Value);
                if (chType.Value == "Request")
                {
                    // Closing the stored response and nulling the slot removes it from the listing
                    // built just below.
                    if (Global.m_rgResponseStat[iKillID] != null) Global.m_rgResponseStat[iKillID].Close();
                    Global.m_rgResponseStat[iKillID] = null;
                    Global.m_rgszStatPref[iKillID] = "";
                }
                else if (chType.Value == "Pad")
                {
                    if (Global.m_rgResponsePad[iKillID] != null) Global.m_rgResponsePad[iKillID].Close();
                    Global.m_rgResponsePad[iKillID] = null;
                    Global.m_rgiPadCtrl[iKillID] = 0;
                }
                // Clearing the field stops the same close from being applied again on the next
                // postback.
                chType.Value = "";
            }
            // Walks 256 slots and renders a link for each occupied one, showing its
            // client-connected state; each link calls the page's Kill script with the kind and
            // slot number.
            for (int i = 0; i < 256; i++)
            {
                if (Global.m_rgResponseStat[i] != null)
                {
                    szStat = szStat +
                        "<a href='#' onclick='Kill(\"Request\"," + i + ")'>IP: " + i + ", Status: " + Global.m_rgResponseStat[i].IsClientConnected.ToString() + ", Prefs: " + Global.m_rgszStatPref[i] +
                        "</a><br>";
                }
                if (Global.m_rgResponsePad[i] != null)
                {
                    szPad = szPad +
                        "<a href='#' onclick='Kill(\"Pad\"," + i + ")'>IP: " + i + ", Status: " + Global.m_rgResponsePad[i].IsClientConnected.ToString() + ", Controller: " + Global.m_rgiPadCtrl[i] +
                        "</a><br>";
                }
            }            
            statusInfo.Text = szStat;
            padInfo.Text = szPad;
            ctrlInfo.Text = szJSON;

            // Created after the slot listing and before postback event handlers run, so DelLog
            // finds it ready.
            cmd = new OdbcCommand("", GetOpenCon());

            // The judge list is filled only on the first visit, and postbacks keep the earlier
            // items and selection. The leading "ALL" item has an empty value, which means no judge
            // filter.
            if (!IsPostBack)
            {
                cmd.CommandText = "SELECT concat(wjid,') ',szlast,', ',szfirst), wjid FROM dbofficial WHERE szrole='Adjudicator' ORDER BY wjid";
                lJudge.Items.Clear();
                lJudge.Items.Add(new ListItem("ALL", ""));
                reader = cmd.ExecuteReader();
                while (reader.Read())
                {
                    lJudge.Items.Add(new ListItem(reader.GetString(0), reader.GetString(1)));
                }
                reader.Close();
            }

            cmd.CommandText = "SELECT wHeatNo, szHeatId, chDance, jId, szMarks, dstamp FROM logging ";

            // An empty cSend value builds a filter from judge and heat; any other cSend value is
            // appended to the query text as it stands.
            szSt = cSend.SelectedValue;
            if (szSt.Length == 0)               // "ALL" (Blank) for Send was selected
            {
                szSt = "";
                if (lJudge.SelectedValue.Length > 0)       // anything but "ALL" selected
                {
                    // ODBC binds ? markers by position, so the parameter name is not used.
                    szSt += "jid=?";
                    cmd.Parameters.AddWithValue("@jid", lJudge.SelectedValue);
                }
                // Prefixing "0" makes an empty box parse to 0 (no heat filter) and turns "12" into
                // 012 = 12; non-digit text throws FormatException.
                iPfx = System.Int32.Parse("0" + wHeatNo.Text);
                if (iPfx > 0)
                {
                    // Judge plus heat 12 gives " WHERE jid=? AND wHeatNo=12", heat alone gives "
                    // WHERE  wHeatNo=12 ORDER BY wHeatno DESC, jId, dstamp DESC", and judge alone
                    // gives " WHERE jid=?".
                    if (szSt.Length > 0)
                        szSt += " AND wHeatNo=" + iPfx;
                    else
                        szSt += " wHeatNo=" + iPfx + " ORDER BY wHeatno DESC, jId, dstamp DESC";
                }
                if (szSt.Length > 0)            // something was speciifed to search with
                    szSt = " WHERE " + szSt;
            }

            // With no filter and no cSend value the log table stays empty; otherwise a header row
            // goes in before the matching rows.
            if (szSt.Length > 0)
            {
                TableRow row = new TableRow();
                TableCell cell = new TableCell();
                cell.Text = "Heat #";
                cell.Width = 50;
                row.Cells.Add(cell);
                cell = new TableCell();
                cell.Text = "Event";
                cell.Width = 200;
                row.Cells.Add(cell);
                cell = new TableCell();
                cell.Text = "Dance";
                cell.Width = 50;
                row.Cells.Add(cell);
                cell = new TableCell();
                cell.Text = "Judge";
                cell.Width = 50;
                row.Cells.Add(cell);
                cell = new TableCell();
                cell.Text = "Marks";
                row.Cells.Add(cell);

                tblLog.Rows.Add(row);

                cmd.CommandText += szSt;
                reader = cmd.ExecuteReader();

                while (reader.Read())
                {
                    row = new TableRow();
                    cell = new TableCell();
                    cell.Text = reader.GetString(0);
                    row.Cells.Add(cell);
                    cell = new TableCell();
                    // Global.GetEventDesc turns the event id into a description, and the wrapping
                    // div clips it to one 200px line.
                    cell.Text = "<div style='width:200px; overflow:hidden; white-space:nowrap'>" + Global.GetEventDesc(reader.GetString(1), true, false) + "</div>";
                    row.Cells.Add(cell);
                    cell = new TableCell();
                    cell.Text = reader.GetString(2);
                    row.Cells.Add(cell);
                    cell = new TableCell();
                    cell.Text = reader.GetString(3);
                    row.Cells.Add(cell);
                    cell = new TableCell();
                    cell.Text = reader.GetString(4);
                    row.Cells.Add(cell);

                    tblLog.Rows.Add(row);
                }
                reader.Close();
            }


        }
        /// <summary>
        /// Flips the application-wide QuickPick flag, shared by every request; the button text
        /// names what the next click will do, so after switching off it reads "Turn QuikPik ON".
        /// </summary>
        protected void btnQP(object sender, EventArgs e)
        {
            if (Global.fQuickPick == true)
            {
                Global.fQuickPick = false;
                btnQuickPick.Text = "Turn QuikPik ON";
            }
            else
            {
                Global.fQuickPick = true;
                btnQuickPick.Text = "Turn QuikPik OFF";
            }
        }
    }
}
