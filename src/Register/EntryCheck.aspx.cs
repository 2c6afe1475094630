/*
 * Checks whether the lead and follow whose ids come from the lidLead and lidFollow cookies can be
 * added to the heat named by the szItem query value, and shows the reason in lblErr when they
 * cannot. Page_Load reads the heat row first. When Global.fLock() is true it then checks the
 * schedule state and capacity. Last, it counts existing entries for either person in the heat or
 * its group. GetOpenCon opens the connection lazily on first use, and Page_Unload closes it at the
 * end of the request.
 */
using System;
using System.Data.Odbc;
using System.Text.RegularExpressions;
using System.Web;

namespace Onsite_Server.Register
{
    public partial class EntryCheck : System.Web.UI.Page
    {
        /// <summary>
        /// Null until the first query; shared by GetOpenCon and Page_Unload.
        /// </summary>
        OdbcConnection odbcCon;
        /// <summary>
        /// Reuses an open connection and otherwise replaces it with a fresh one from
        /// Global.conEvent; if opening fails the request is redirected to the default page.
        /// </summary>
        private OdbcConnection GetOpenCon()
        {
            if (odbcCon == null || odbcCon.State != System.Data.ConnectionState.Open)
            {
                if (odbcCon != null)
                    odbcCon.Close();
                odbcCon = Global.conEvent();
                try { odbcCon.Open(); }
                catch { Response.Redirect("../default.aspx"); }
            }
            return odbcCon;
        }

        protected void Page_Unload(object sender, EventArgs e)
        {
            if (odbcCon != null)
                odbcCon.Close();
        }

        protected void Page_Load(object sender, EventArgs e)
        {
            // Defaults are set first, so a missing cookie leaves an id of "0" and an early return
            // leaves hid empty.
            hid.Value = "";
            lidl.Value = "0";
            lidf.Value = "0";
            lblErr.Text = "";
            if (Request.Cookies["lidLead"] != null) lidl.Value = Request.Cookies["lidLead"].Value;
            if (Request.Cookies["lidFollow"] != null) lidf.Value = Request.Cookies["lidFollow"].Value;
	        Response.Cookies["PELVITOStyleSel"].Value = null;
            Global.SetCCouples("");

            string szItem = Request.QueryString["szItem"];
            // Only a whole decimal integer (optionally negative) or a 0x hex literal, with
            // surrounding spaces, gets past here; anything else returns before any query.
            if (szItem == null || !Regex.IsMatch(szItem, "^\\s*(0[xX][0-9A-Fa-f]+|-?[0-9]+)\\s*$"))
                return;

            OdbcCommand cmd = new OdbcCommand("", GetOpenCon());
            cmd.CommandText = "SELECT frun, iround, wccouples, uidgroup FROM dbheat WHERE uidheat=" + szItem;
            OdbcDataReader rdr = cmd.ExecuteReader(System.Data.CommandBehavior.SingleRow);
            // If no heat matches, hid stays empty and no message is set.
            if (rdr.Read())
            {
                hid.Value = szItem;
                int run = rdr.GetInt32(0);
                int iround = rdr.GetInt32(1);
                int nCpl = rdr.GetInt32(2);
                int uidGrp = rdr.GetInt32(3);
                // f is the filter for the duplicate checks: every heat of the group when uidGrp >
                // 0, for example "uidht IN (SELECT uidheat FROM dbheat WHERE uidgroup=5)",
                // otherwise just this heat.
                string f = uidGrp > 0 ? "uidht IN (SELECT uidheat FROM dbheat WHERE uidgroup=" + uidGrp + ")" : "uidht=" + hid.Value;
                // The reader is closed before cmd is reused for the count queries.
                rdr.Close();

                if (Global.fLock())
                {
                    // Only frun 1 passes; 0 and values above 1 set an error. The limit is
                    // 7*2^iround, so iround 0 allows up to 6 couples and iround 2 up to 27.
                    if (run == 0) lblErr.Text = "Event is not scheduled  - check with Chairman before Adding";
                    else if (run > 1) lblErr.Text = "*Event is finished or in progress - DO NOT ADD.";
                    else if (nCpl >= 7*(int)Math.Pow(2, iround)) lblErr.Text = "First round FULL (" + nCpl + ") - check with Chairman before Adding";
                    else if (uidGrp > 0)
                    {
                        // For grouped heats, entries are recounted across the group: 8 entries in
                        // 5 heats gives 8*2+5 = 21 and passes, while 9 entries gives 23 and
                        // blocks.
                        cmd.CommandText = "SELECT count(*) FROM dbentry WHERE uidgp=" + uidGrp;
                        nCpl = int.Parse(cmd.ExecuteScalar().ToString());
                        cmd.CommandText = "SELECT count(*) FROM dbheat WHERE uidgroup=" + uidGrp;
                        int nGroups = int.Parse(cmd.ExecuteScalar().ToString());
                        if (nCpl * 2 + nGroups >= 22)
                            lblErr.Text = "Grouped Heats Full (" + nCpl + " in " + nGroups + ")- check with Chairman before Adding";
                        // From here the duplicate checks match entries by group id instead of by
                        // heat.
                        f = "uidgp=" + uidGrp;
                    }
                }

                if (lblErr.Text.Length == 0)
                {
                    long lidLead, lidFollow;
                    // TryParse leaves 0 when a cookie value is not a number.
                    long.TryParse(lidl.Value, out lidLead);
                    long.TryParse(lidf.Value, out lidFollow);
                    // A person counts as already entered in either role, so each id is tested
                    // against both columns.
                    cmd.CommandText = "SELECT count(*) FROM dbentry WHERE " + f + " AND (lidlead=" + lidLead + " OR lidfollow=" + lidLead + ")";
                    if (int.Parse(cmd.ExecuteScalar().ToString()) != 0)
                        lblErr.Text = "*Lead is already entered in heat or group";
                    else
                    {
                        cmd.CommandText = "SELECT count(*) FROM dbentry WHERE " + f + " AND (lidlead=" + lidFollow + " OR lidfollow=" + lidFollow + ")";
                        if (int.Parse(cmd.ExecuteScalar().ToString()) != 0)
                            lblErr.Text = "*Follow is already entered in heat or group";
                    }
                }

                // With no error the warning block is hidden; otherwise the cookie ids are appended
                // HTML-encoded because they come from the client.
                if (lblErr.Text.Length == 0)
                    divWarn.Visible = false;
                else lblErr.Text += " " + HttpUtility.HtmlEncode(lidl.Value) + " " + HttpUtility.HtmlEncode(lidf.Value);
            }
        }
    }
}
