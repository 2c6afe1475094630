/*
 * Reassigns a member number. Given idFrom and idTo in the query string, it rewrites references to
 * the old number in the competitor and entry tables and in the sale member lists. Each update goes
 * through Global.ExecuteNonQuery on one command, and its positional parameters are rebuilt between
 * the id columns and the space-padded list.
 */
using System;
using System.Security.Cryptography;
using System.Web;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Newtonsoft.Json.Linq;
using RestSharp;
using System.Drawing.Printing;
using System.Data.Odbc;

namespace Onsite_Server.Reports
{
    public class MembConv : System.Web.UI.Page
    {
        private OdbcConnection odbcCon;
        protected System.Web.UI.HtmlControls.HtmlForm form1;
        private OdbcConnection GetOpenCon()
        {
            if (odbcCon == null || odbcCon.State != System.Data.ConnectionState.Open)
            {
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
        protected void Page_Unload(object sender, EventArgs e) { if (odbcCon != null) odbcCon.Close(); }
        protected void Page_Load(object sender, EventArgs e)
        {
            // Both values must be present, since a missing idFrom leaves szFr null and the
            // CompareTo call throws; equal ids skip every update.
            String szFr = Request.QueryString["idFrom"];
            String szTo = Request.QueryString["idTo"];

            if (szFr.CompareTo(szTo) != 0)
            {
                OdbcCommand cmd = new OdbcCommand("", GetOpenCon());
                // ODBC binds ? by position, so @to is added first to match SET and @fr second to
                // match WHERE; the same pair serves all three updates.
                cmd.Parameters.AddWithValue("@to", szTo);
                cmd.Parameters.AddWithValue("@fr", szFr);
                // In MySQL, UPDATE IGNORE skips a row whose change would break a unique key
                // instead of failing the whole statement.
                cmd.CommandText = "UPDATE IGNORE dbcomp SET lidno=? WHERE lidno=?";
                Global.ExecuteNonQuery(cmd);
                cmd.CommandText = "UPDATE IGNORE dbentry SET lidlead=? WHERE lidlead=?";
                Global.ExecuteNonQuery(cmd);
                cmd.CommandText = "UPDATE IGNORE dbentry SET lidfollow=? WHERE lidfollow=?";
                Global.ExecuteNonQuery(cmd);
                cmd.Parameters.Clear();
                // Padding with spaces changes only whole ids: with idFrom 12, " 12 " matches in "
                // 5 12 30 " but not inside " 112 ". The order flips to from, to for REPLACE.
                cmd.Parameters.AddWithValue("@fr", " " + szFr + " ");
                cmd.Parameters.AddWithValue("@to", " " + szTo + " ");
                cmd.CommandText = "UPDATE IGNORE dbsale SET szmemblist=REPLACE(szmemblist,?,?)";
                Global.ExecuteNonQuery(cmd);
            }
        }
    }
}
