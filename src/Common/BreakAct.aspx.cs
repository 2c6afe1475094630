/*
 * Handles one change to a dbheat row per request, chosen by the "opt" query value. "D" deletes a
 * row, "I" inserts a new row at the running-order slot of an existing row, and "C" rewrites the
 * notes, time and round fields of a row. The other query values are parsed after the "D" branch
 * returns. One connection per request is opened by GetOpenCon and closed in Page_Unload.
 */
using System;
using System.Data;
using System.Text.RegularExpressions;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Data.Odbc;

namespace Onsite_Server.Common
{
    public partial class BreakAct : System.Web.UI.Page
    {
        private OdbcConnection odbcCon = null;
        /// <summary>
        /// Returns the page's shared connection, replacing it whenever it is missing or not open. A
        /// stale connection is closed before a new one is made by Global.conEvent.
        /// </summary>
        private OdbcConnection GetOpenCon()
        {
            if (odbcCon == null || odbcCon.State != System.Data.ConnectionState.Open)
            {
                if (odbcCon != null)
                {
                    odbcCon.Close();
                }
                odbcCon = Global.conEvent();
                try
                {
                    odbcCon.Open();
                }
                catch
                {
                    // Response.Redirect ends the request, so when the open fails the caller does
                    // not continue with an unopened connection.
                    Response.Redirect("../default.aspx");
                }
            }
            return odbcCon;
        }

        /// <summary>
        /// Keeps only hex digits so the id can follow a literal 0x prefix, e.g. "1a-2G" becomes
        /// "1a2".
        /// </summary>
        private static string SqlHex(string sz)
        {
            return Regex.Replace(sz ?? "", "[^0-9A-Fa-f]", "");
        }

        /// <summary>
        /// Closes the connection GetOpenCon may have opened earlier in the same request.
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
            OdbcCommand cmd = new OdbcCommand("", GetOpenCon());

            string szOpt = Request.QueryString["opt"];
            string szHid = Request.QueryString["hid"];

            if (szOpt == "D")
            {
                // Limits the delete to ids above 0xFF and below 0xFFFF, the range that the "I"
                // branch allocates from.
                cmd.CommandText = "DELETE FROM dbheat WHERE uidheat=0x" + SqlHex(szHid) + " AND uidheat<0xFFFF AND uidheat>0xFF";
                Global.ExecuteNonQuery(cmd);
                return;
            }
            int iTime = 0;
            try
            {
                // A missing or non-numeric "tim" leaves iTime at 0.
                iTime = int.Parse(Request.QueryString["tim"]);
            }
            catch { }
            // Converts minutes to seconds before storing in wcsecadj, e.g. tim=5 gives 300.
            iTime *= 60;
            string szSring = Global.szAsciiOnly(Request.QueryString["txt"]);
            // The "0" prefix makes a missing parameter parse as 0, e.g. "3" becomes "03", which is
            // 3.
            int iRnd = int.Parse("0" + Request.QueryString["pub"]);
            int iHdr = int.Parse("0" + Request.QueryString["hdr"]);

            if (szOpt == "I")
            {
                int iSession = 1;
                int iord = 0;
                // Reads the running order and session of the reference row. If no row matches,
                // session 1 and order 0 are kept.
                cmd.CommandText = "SELECT wcurord,wcurses FROM dbheat WHERE uidheat=0x" + SqlHex(szHid);
                OdbcDataReader dr = cmd.ExecuteReader();
                if (dr.Read())
                {
                    iSession = (int)dr.GetInt64(1);
                    iord = (int)dr.GetInt64(0);
                }
                dr.Close();
                // Moves every row in that session at or after the reference order down one place,
                // including the reference row itself, so the new row can take the freed slot. For
                // example, rows at orders 4, 5 and 6 become 5, 6 and 7, and the insert uses 4.
                cmd.CommandText = "UPDATE dbheat SET wcurord=wcurord+1 WHERE wcurses=" + iSession + " AND wcurord>="+ iord;
                Global.ExecuteNonQuery(cmd);

                // The next id is one past the largest id below 0xFFFF.
                cmd.CommandText = "SELECT max(uidheat)+1 FROM dbheat WHERE uidheat<" + 0xFFFF;
                uint uidHt = uint.Parse(cmd.ExecuteScalar().ToString());
                // Raises the id to the floor of the range, e.g. a maximum of 0x80 gives 0x81,
                // which becomes 0x100.
                if (uidHt < 0x100) uidHt = 0x100;
                cmd.CommandText = "INSERT INTO dbheat (uidheat, sznotes, wcsecadj, iround, crounds, wcurord, wcurses, frun) "
                    +"VALUES (" + uidHt + ",?,(" + iTime + ")," + iRnd + "," + iHdr + ", "+iord+", "+iSession+", 1)";
                cmd.Parameters.Clear();
                // The note is bound to the single ? marker, with single quotes turned into
                // backticks.
                cmd.Parameters.AddWithValue("@sznotes", szSring.Replace("'", "`"));
                Global.ExecuteNonQuery(cmd);
                return;
            }
            if (szOpt == "C")
            {
                // The parameter is bound here, and the remaining SET terms and WHERE clause are
                // appended after it. ODBC matches ? markers by position, so only one marker may
                // appear in the finished text.
                cmd.CommandText = "UPDATE dbheat SET sznotes=?, wcsecadj=(" + iTime + "), ";
                cmd.Parameters.Clear();
                cmd.Parameters.AddWithValue("@sznotes", szSring.Replace("'", "`"));
                cmd.CommandText += "iround=" + iRnd + ", crounds=" + iHdr + " ";
                cmd.CommandText += "WHERE uidheat=0x" + SqlHex(szHid);
                Global.ExecuteNonQuery(cmd);
            }
        }
    }
}
