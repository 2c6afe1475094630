/*
 * Builds a clickable list of adjudicators for the pad named in the query string, leaving out any
 * judge already set as some pad's next judge. One ODBC connection is opened lazily through
 * GetOpenCon, reused for both queries and closed at unload. Each row calls PadAssigned on the
 * parent frame with the judge id, name and pad. Errors are logged, and the table is then left
 * partly or wholly empty.
 */
using System;
using System.Data;
using System.Text;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Data.Odbc;

namespace Onsite_Server.Controler
{
    public partial class JudgeSelect : System.Web.UI.Page
    {
        private OdbcConnection odbcCon;

        /// <summary>
        /// Returns the cached connection while it is open. Otherwise it closes any stale one,
        /// creates a new one and opens it, redirecting to the default page if the open fails.
        /// </summary>
        private OdbcConnection GetOpenCon()
        {
            if (odbcCon == null || (odbcCon.State != System.Data.ConnectionState.Open))
            {
                if( odbcCon != null ) odbcCon.Close();
                odbcCon = Onsite_Server.Global.conEvent();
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
            if (odbcCon != null) odbcCon.Close();
        }

        protected void Page_Load(object sender, EventArgs e)
        {
            try
            {
                OdbcCommand cmd = GetOpenCon().CreateCommand();

                // Load off next pad and active judges
                string pad = Request.QueryString["iPad"] ?? "";
                padId.Text = HttpUtility.HtmlEncode(pad);

                // Set up query with active judge for exclusion
                string excl = "";

                // The ids read here are joined into the exclusion list, which is closed with "0)".
                // For example, next judges 3 and 7 give "3,7,0)". The trailing 0 keeps the IN list
                // well formed when no pad has a next judge.
                cmd.CommandText = "SELECT cast(iNextJudge as char) FROM jpadlist where iNextJudge>0";
                OdbcDataReader rdr = cmd.ExecuteReader();
                while (rdr.Read())
                {
                    excl += rdr.GetString(0) + ",";
                }
                excl += "0)";
                rdr.Close();

                // Build a list of judges from dbOfficial
                cmd.CommandText =
                "SELECT cast(concat(wjid,') ',szlast) as char), cast(wjid as char) FROM dbofficial WHERE szRole='Adjudicator' " +
                " AND not (wjid in (" + excl + ")" + "ORDER BY wjid";

                // The closing parenthesis of the IN clause comes from the end of excl, not from
                // this query text.
                rdr = cmd.ExecuteReader();
                while (rdr.Read())
                {
                    string Name = rdr.GetString(0);
                  string ID = rdr.GetString(1);

                    // <tr><td>Judge</td></tr>
                    TableCell tc = new TableCell();
                    TableRow tr = new TableRow();
                    // Rows get an "mi" prefix on the judge id so the mover and mout handlers can
                    // find each row by its id.
                    tr.ID = "mi" + ID;
                    tr.Attributes.Add("onmouseover", "mover('mi" + ID + "')");
                    tr.Attributes.Add("onmouseout", "mout('mi" + ID + "')");
                    // Name and pad are encoded so they fit inside single-quoted script string
                    // literals.
                    tr.Attributes.Add("onclick", "parent.PadAssigned('" + ID + "','"+HttpUtility.JavaScriptStringEncode(Name)+"','" + HttpUtility.JavaScriptStringEncode(pad) + "')");

                    tc.Text = Name;
                    tr.Cells.Add(tc);
                    ListJudges.Rows.Add(tr);
                }
                rdr.Close();
            }
            catch(Exception ex)
            {
                Onsite_Server.Global.WriteSystemLog(ex);
            }
        }
    }
}
