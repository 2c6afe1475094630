/*
 * Serves heat and marking data as bracketed JSON-style text for the event named by Global.szEvt(),
 * over an ODBC connection cached in a field and closed on unload. With a "current" query value it
 * describes the heat whose frun has bit 4096 set and lists that heat's couples. Otherwise it needs
 * "heat" and "dance" values, turns a dance letter into its position, and reads the heat's judge
 * list and dance count. With "cno" it then writes each judge's mark for that couple and dance,
 * taken from the entry's adjmarks string.
 */
using System;
using System.Security.Cryptography;
using System.Web;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Newtonsoft.Json.Linq;
using RestSharp;
using System.Data.Odbc;

namespace Onsite_Server.Reports
{
    public class OpenMark : System.Web.UI.Page
    {
        /// <summary>
        /// Shared by GetOpenCon and Page_Unload, so each request opens at most one connection and
        /// releases it at unload.
        /// </summary>
        private OdbcConnection odbcCon;
        /// <summary>
        /// Reuses the cached connection while it is open; otherwise opens a new one whose DATABASE
        /// is the event id. If the open fails, the response is redirected to the default page.
        /// </summary>
        private OdbcConnection GetOpenCon(String szEvent)
        {
            if (odbcCon == null || odbcCon.State != System.Data.ConnectionState.Open)
            {
                if (odbcCon != null) odbcCon.Close();
                odbcCon = new OdbcConnection(Global.szDbConnect() + "; DATABASE=" + szEvent);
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
        /// Runs at the end of every request, including the paths that return early after
        /// ErrorResponse.
        /// </summary>
        protected void Page_Unload(object sender, EventArgs e)
        {
            if (odbcCon != null) odbcCon.Close();
        }
        /// <summary>
        /// The message is inserted as given, inside a one-element bracketed array.
        /// </summary>
        protected void ErrorResponse(String szErr)
        {
            Response.Write("[\n{Error:" + szErr + "}]");
        }
        protected void Page_Load(object sender, EventArgs e)
        {
            String szEvent="", szHeatId="", szDance="", szCNo="", szJNo="";
            int iCoupleCt = 0;

            szEvent = Global.szEvt();
            Response.Cookies["EventID"].Value = szEvent;

            OdbcCommand cmd = new OdbcCommand("", GetOpenCon(szEvent));
            OdbcDataReader reader;
            String[] rgszJudge;

            if (Request.QueryString["current"] != null)
            {
                String szIDs = "";

                // Only the first matching row is read. The ids are cast to hex text so the next
                // query can use them as 0x literals.
                cmd.CommandText = "SELECT cast(hex(uidheat) as char), cast(hex(uidbase) as char), wheatno, szdances FROM dbheat WHERE frun & " + 4096u + "!=0";
                reader = cmd.ExecuteReader();
                if (reader.Read())
                {
                    String szHtId = reader.GetString(0);
                    // Built now but run only after this reader is closed, because both queries
                    // share one command and connection.
                    szIDs =
                        "SELECT wcno, concat(him.szfirst,' ',him.szlast,', ',her.szfirst,' ',her.szlast)  " +
                        "FROM dbentry, dbcomp as him, dbcomp as her WHERE him.lidno=lidlead AND her.lidno=lidfollow AND uidht=0x" + szHtId + " ORDER BY wcno";
                        
                    Response.Write("[{");
                    Response.Write("heatId:\"" + szHtId + "\",");
                    Response.Write("heatNo:\"" + reader.GetInt64(2) + "\",");
                    Response.Write("desc:\"");
                    // With fewer than 8 hex characters the base id describes the heat. Characters
                    // 0-1 give the division, 2-3 the age and 4-5 the skill, so at least six
                    // characters are needed.
                    if (szHtId.Length < 8)          // this is actually baseId field
                        szHtId = reader.GetString(1);          // use baseId
                    String szStyle = Global.GetStyle(szHtId);
                    String szSkill = Global.GetSkill(szHtId.Substring(4,2));
                    String szAge = Global.GetAge(szHtId.Substring(2, 2));
                    String szDiv = Global.GetDiv(szHtId.Substring(0, 2));
                    String szRslt = szDiv + " " + szAge + " " + szSkill + " " + szStyle;
                    Response.Write(szRslt.Replace("*", "") + "\",");
                    Response.Write("dances:\"" + reader.GetString(3) + "\"");
                    Response.Write("}");
                }
                else
                {
                    ErrorResponse("NoEvent");
                    return;
                }
                reader.Close();

                cmd.CommandText = szIDs;
                reader = cmd.ExecuteReader();
                while (reader.Read())
                {
                    // Couple objects follow the heat object in the same array, ordered by couple
                    // number.
                    Response.Write(",{couple:\"" + reader.GetInt32(0) + "\", name:\"" + reader.GetString(1) + "\" }");
                }
                Response.Write("]");
                reader.Close();
                return;
            }
            else if (Request.QueryString["heat"] != null)
            {
                szHeatId = Request.QueryString["heat"];
            }
            else
            {
                ErrorResponse("Need Heat ID");
                return;
            }
            if (Request.QueryString["dance"] != null)
            {
                szDance = Request.QueryString["dance"];
            }
            else
            {
                ErrorResponse("Need Dance ID");
                return;
            }

            // A first character above '9' means a dance letter rather than a number. Only that
            // first character is looked up.
            if ((szDance[0] > '9'))     // passed a letter, need to convert
            {
                // POSITION returns the letter's 1-based place in szDances, or 0 if it is absent.
                // For example, dances "WTF" and letter 'T' give 2. CONV turns the hex heat id into
                // the decimal uidheat.
                cmd.CommandText = "SELECT POSITION(? IN szDances) FROM dbheat WHERE uidheat=CONV(?,16,10)";
                cmd.Parameters.AddWithValue("@dance", szDance[0].ToString());
                cmd.Parameters.AddWithValue("@heat", szHeatId);
                try
                {
                    szDance = cmd.ExecuteScalar().ToString();
                }
                catch
                {
                    ErrorResponse("Dance Index Failed");
                    return;
                }
            }

            // Drops the two parameters the letter lookup may have added, so only the new
            // placeholders are bound.
            cmd.Parameters.Clear();
            // The length of szDances, read into iCoupleCt, is the number of marks each judge has
            // in adjmarks.
            cmd.CommandText = "SELECT szJudges, length(szDances) FROM dbheat WHERE uidheat=CONV(?,16,10)";
            cmd.Parameters.AddWithValue("@heat", szHeatId);
            try
            {
                reader = cmd.ExecuteReader();
                reader.Read();
                // Spaces are removed before splitting, so "10, 11,12" becomes "10", "11" and "12".
                rgszJudge = reader.GetString(0).Replace(" ", "").Split(',');
                iCoupleCt = reader.GetInt32(1);
                reader.Close();
            }
            catch
            {
                ErrorResponse("Judges or Dances Improperly Defined");
                return;
            }
            
            
            if (Request.QueryString["cno"] != null)
            {
                szCNo = Request.QueryString["cno"];
                String szMarks = "";
                cmd.Parameters.Clear();
                cmd.CommandText = "SELECT adjmarks FROM dbentry WHERE uidht=CONV(?,16,10) AND wcno=?";
                cmd.Parameters.AddWithValue("@heat", szHeatId);
                cmd.Parameters.AddWithValue("@cno", szCNo);
                try
                {
                    szMarks = cmd.ExecuteScalar().ToString();
                }
                catch
                {
                    ErrorResponse("No Marks for Couple");
                    return;
                }

                int idxJudge = 0, idxDance = 0, iMark = 0;
                // The heat and couple values are HTML-encoded here because they come straight from
                // the query string.
                Response.Write("[{heatid:\"" + HttpUtility.HtmlEncode(szHeatId) + "\", couple:\"" + HttpUtility.HtmlEncode(szCNo) + "\" }");
                try
                {
                    foreach (String szCheckJudge in rgszJudge)
                    {
                        // Judge numbers start at 10, and adjmarks holds one digit per dance in a
                        // block for each judge. For example, with 3 dances, judge 11 and dance 2
                        // the index is 1*3+1 = 4.
                        idxJudge = int.Parse(szCheckJudge)-10;
                        idxDance = int.Parse(szDance)-1;
                        iMark = Int32.Parse(szMarks[idxJudge * iCoupleCt + idxDance].ToString());
                        Response.Write(",{idJudge:\"" + szCheckJudge + "\",iScore:\"" + iMark + "\"}");
                    }
                    Response.Write("]");
                }
                catch
                {
                    // The header object has already been written, so this text follows it in the
                    // same response.
                    ErrorResponse("No Marks for Couple");
                }
                return;
            }
            else if (Request.QueryString["jno"] != null)
            {
                // The judge number is read, but this branch returns without writing any output.
                szJNo = Request.QueryString["jno"];
                return;
            }
            else
            {
                ErrorResponse("Need Judge or Competitor ID");
                return;
            }
        }
    }
}
