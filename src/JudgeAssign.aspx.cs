/*
 * Stores judge lists for a batch of heats given wholly in the query string. cEvt gives the count,
 * and each hidN and listN pair sets szJudges on heat N and on every heat whose uidbase is that
 * heat.
 */
using System;
using System.Data;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;
using System.Data.Odbc;

namespace Onsite_Server
{
    public partial class JudgeAssign : System.Web.UI.Page
    {
        private OdbcConnection odbcCon; 
        /// <summary>
        /// Returns the open field connection, or opens a new one and redirects to the start page on
        /// failure.
        /// </summary>
        OdbcConnection GetOpenCon()
        {
            if (odbcCon == null || odbcCon.State != ConnectionState.Open)
            {
                if (odbcCon != null) odbcCon.Close();
                odbcCon = Global.conEvent();
                try { odbcCon.Open(); }
                catch
                {
                    Response.Redirect("../default.aspx");
                }
            }
            return odbcCon;
        }

        static string HexOnly(string value)
        {
            if (value == null) return "";
            System.Text.StringBuilder sb = new System.Text.StringBuilder(value.Length);
            foreach (char c in value)
                if (Uri.IsHexDigit(c)) sb.Append(c);
            return sb.ToString();
        }

        protected void Page_Unload(object sender, EventArgs e)
        {
            if (odbcCon != null) odbcCon.Close();
        }

        protected void Page_Load(object sender, EventArgs e)
        {
            OdbcCommand odbcUp = new OdbcCommand("", GetOpenCon());
            int no = int.Parse(Request.QueryString["cEvt"]);
            // Items are numbered from 1 to cEvt. The judge list is bound as a parameter, and a
            // missing list stores an empty string.
            for (int i = 1; i <= no; ++i)
            {
                string hid = HexOnly(Request.QueryString["hid" + i]);
                // The command is reused, so the previous item's parameter is cleared before this
                // item's single positional value is added.
                odbcUp.Parameters.Clear();
                odbcUp.Parameters.AddWithValue("szJudges", Request.QueryString["list" + i] ?? "");
                // Heats with frun bit 0x1000 set, the split flag EventDetailsEx reads, are left
                // unchanged.
                odbcUp.CommandText = "UPDATE dbheat SET szJudges=? WHERE (uidheat=0x" + hid + " OR uidbase=0x" + hid + ")AND (frun&0x1000)=0";
                Global.ExecuteNonQuery(odbcUp);
            }
        }
}
}
