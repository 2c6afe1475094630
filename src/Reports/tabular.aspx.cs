/*
 * Renders a report as an HTML table inside form1. The title, SQL text and format code are looked
 * up in _pelvito.gdbreport by the repno query value, except repno -1, which uses built-in SQL that
 * ranks schools by competitor count. The SQL text is split on semicolons: each statement before
 * the last runs for its side effects, and the final one is read and rendered. Format 0 prints a
 * section-header message, 1 groups rows under headings from the first column, 2 adds a column-name
 * header row, and any other value renders like 2 without that row.
 */
using System;
using System.Data;
using System.Web.UI;
using System.Data.Odbc;

namespace Onsite_Server.Reports
{
    public partial class tabular : System.Web.UI.Page
    {
        /// <summary>
        /// One connection per request, opened by GetOpenCon and closed in Page_Unload.
        /// </summary>
        OdbcConnection odbcCon = null;

        /// <summary>
        /// Reuses the connection while it is open, otherwise opens one from Global.conEvent and
        /// redirects to the default page if Open fails. No database switch happens here, so the
        /// lookup names its schema explicitly.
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
        protected void Page_Unload(object sender, EventArgs e)
        {
            if (odbcCon != null)
                odbcCon.Close();
        }

        protected void Page_Load(object sender, EventArgs e)
        {
            // Get the Request Variables
            string repno = Request.QueryString["repno"];
            string sztitle = "", szsql = "";
            int iFmt = 0;
            // This command is reused later for the report SQL, so its parameter is cleared once
            // the lookup is done.
            OdbcCommand odbcCmd = new OdbcCommand("SELECT szDesc,szQuery, wFormat FROM _pelvito.gdbreport WHERE wid=?", GetOpenCon());
            odbcCmd.Parameters.AddWithValue("@wid", repno);

            OdbcDataReader odbcReader;

            // A temporary table collects competitor counts per szschool, and the last statement
            // lists non-empty schools by count, highest first. The table exists only on this
            // connection, so all three statements run through odbcCmd in order.
            if (repno == "-1")
            {
                /** School points calc */
                sztitle = "Top Awards - Top School Participation";

                // SQL for School Participation
                szsql = "";
                szsql += "CREATE TEMPORARY TABLE SchoolPts(`school` VARCHAR(100) NOT NULL DEFAULT '',`Count` INTEGER UNSIGNED NOT NULL DEFAULT 0);";
                szsql += "INSERT INTO SchoolPts (school, Count) SELECT szschool, count(*) from dbcomp group by szschool;";
                szsql += "SELECT School, Count  FROM SchoolPts WHERE School!='' ORDER BY count DESC";
                iFmt = 2;
 
            }
            else
            {
                try
                {
                    // A missing row leaves the title and SQL empty and iFmt at 0. An empty szQuery
                    // also forces iFmt 0, so the entry shows as a section header.
                    odbcReader = odbcCmd.ExecuteReader(CommandBehavior.SingleRow);
                    if (odbcReader.Read())
                    {
                        sztitle = (odbcReader.GetString(0));
                        szsql = (odbcReader.GetString(1));
                        iFmt = (odbcReader.GetInt32(2));

                        if (szsql == "")
                            iFmt = 0;
                    }
                    odbcReader.Close();
                }
                catch
                {
                    // Any lookup error leaves the page without report output.
                    return;
                }
            }
            odbcCmd.Parameters.Clear();

            /** Don't feed it trash */
            try
            {
                // A repno that int.Parse rejects, including a missing one, stops here before
                // anything is written to form1.
                if (int.Parse(repno) > 91)
                    int.Parse(repno);
            }
            catch
            {
                return;
            }

            form1.InnerHtml = "<div align=center><span class=h1>" + Global.szTitl() + "</span><br><span class=h4>" + sztitle + "</span></div>";
            try
            {
                if (iFmt == 0)
                    form1.InnerHtml += sztitle + " is not a report, but a section header!!!";
                else
                {
                    // Line breaks become spaces, so multi-line stored SQL splits only on ';'.
                    szsql = szsql.Replace("\r\n", " ");

                    // check if need to read file
                    if (szsql.IndexOf("READFILE") >= 0)
                    {
                        // SQL containing READFILE is not run. Clearing szsql skips both the
                        // statement loop and the table output.
                        form1.InnerHtml += "Not doing any readfile Reports here";
                        szsql = "";
                    }
                    else if (szsql.IndexOf("REQUEST") == 0)
                    {
                        String szWhat = szsql.Substring(0, szsql.IndexOf(';'));
                        szsql = szsql.Substring(szsql.IndexOf(';') + 1);
                        String szWith = (Request.QueryString["repText"] ?? "").Replace("\\", "\\\\").Replace("'", "''");
                        szsql = szsql.Replace("<replace>", szWith);
                    }
                    // SQL Command Replacements
                    szsql = szsql.Replace("__currentdb__", Global.szEvt());

                    // Statements run in order; for example, 'A;B;SELECT C' runs A, then B, and
                    // leaves SELECT C to read. SQL that ends in ';' leaves an empty remainder, so
                    // no table is printed.
                    while (szsql.IndexOf(';') > 0)
                    {
                        odbcCmd.CommandText = szsql.Substring(0, szsql.IndexOf(';'));
                        szsql = szsql.Substring(szsql.IndexOf(';') + 1);
                        odbcCmd.ExecuteNonQuery();
                    }

                    if (szsql != "")
                    {
                        odbcCmd.CommandText = szsql;
                        odbcReader = odbcCmd.ExecuteReader();
                        String szSec = "";

                        form1.InnerHtml += "<table>";


                        // Header Setup
                        if (odbcReader.HasRows && iFmt == 2)
                        {
                            form1.InnerHtml += "<tr>";
                            // One header cell per visible column, using the result's field names.
                            int iVis = odbcReader.VisibleFieldCount;
                            for (int i = 0; i < iVis; i++)
                            {
                                form1.InnerHtml += "<td>" + odbcReader.GetName(i) + "</td>";
                            }
                            form1.InnerHtml += "</tr>\r\n";
                        }

                        while (odbcReader.Read())
                        {
                            form1.InnerHtml += "<tr>";
                            // The first two columns are read as strings. A two-cell heading row is
                            // emitted whenever column 0 differs from the previous row, then column
                            // 1 goes in an indented cell. Example: rows (A,x), (A,y), (B,z) give
                            // heading A over x and y, then heading B over z.
                            if (iFmt == 1)
                            {
                                //Get the Section String
                                String szl = (odbcReader.GetString(0));

                                //Check if current section
                                if (szSec != szl)
                                {
                                    szSec = szl;
                                    form1.InnerHtml += "<td colspan=2><b>" + szl + "</b></td></tr><tr>";
                                }
                                form1.InnerHtml += "<td width=40></td><td>" + (odbcReader.GetString(1)) + "</td>";

                            }
                            else
                            { // Normal Format
                                int iVis = odbcReader.VisibleFieldCount;
                                for (int i = 0; i < iVis; i++)
                                {
                                    // Tabs inside a value become cell boundaries, so 'a\tb'
                                    // renders as two cells, a and b.
                                    form1.InnerHtml += "<td>" + (odbcReader.GetString(i)).Replace("\t", "</td><td>") + "</td>";
                                }
                            }
                            form1.InnerHtml += "</tr>\r\n";
                        }
                        form1.InnerHtml += "</table>";
                        odbcReader.Close();
                    }
                }
            }
            catch (Exception r)
            {
                // Any failure while running or rendering appends an error block with the
                // HTML-encoded message after whatever output was already written.
                form1.InnerHtml += "<div align=center><span class=h1>Error Generating Report!!!</span><br><span class=h4>" + Server.HtmlEncode(r.Message) + "</span></div>";
            }
        }
    }
}
