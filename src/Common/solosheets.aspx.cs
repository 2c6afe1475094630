/*
 * Renders printable solo score sheets for the comma-separated heat ids in "hid". It first gathers
 * the judge lists of those heats. It then builds one table per entry in running order, for heats
 * whose low id byte is above 0x80, with the judge placeholders left in. Finally it writes the
 * whole set once per official, with the placeholders replaced, into form1.
 */
using System;
using System.Data;
using System.Data.Odbc;
using System.Text.RegularExpressions;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;

namespace Onsite_Server.Common
{
    public partial class solosheets : System.Web.UI.Page
    {
        private OdbcConnection odbcCon = null;
        /// <summary>
        /// Returns the open page connection, or opens a new one and redirects to the start page if
        /// that fails.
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
                    Response.Redirect("../default.aspx");
                }
            }
            return odbcCon;
        }

        protected void Page_Unload( object sender, EventArgs e )
        {
            if( odbcCon != null )
            {
                odbcCon.Close();
            }
        }

        /// <summary>
        /// Keeps only the comma-separated parts that parse as integers. For example, ",3,5,,x,3"
        /// becomes "3,5,3", and duplicates are kept.
        /// </summary>
        private static string SqlIntList(string sz)
        {
            string szList = "";
            foreach (string szPart in (sz ?? "").Split(','))
            {
                long l;
                if (long.TryParse(szPart.Trim(), out l))
                    szList += (szList.Length > 0 ? "," : "") + l;
            }
            return szList;
        }

        protected void Page_Load(object sender, EventArgs e)
        {
            string hids = Request.QueryString["hid"];
            string szJudges = "";
            // Keeps hex digits, x and commas, then trims commas from the ends. For example,
            // "0x1A2, 0x1B3;" becomes "0x1A2,0x1B3".
            string szHidList = Regex.Replace(hids, "[^0-9A-Fa-fxX,]", "").Trim(new char[] {','});

            // Each heat's judge list is appended after a comma, so the lists merge into one string
            // for SqlIntList.
            OdbcCommand cmd = new OdbcCommand("SELECT DISTINCT szJudges FROM dbheat WHERE uidheat IN (" + szHidList + ")", GetOpenCon());
            string szJudgeIds = "";
            OdbcDataReader drJudges = cmd.ExecuteReader();
            while (drJudges.Read())
            {
                if (!drJudges.IsDBNull(0))
                    szJudgeIds += "," + drJudges.GetString(0);
            }
            drJudges.Close();
            // "her" is the follow and "him" is the lead, each prefixed Student or Teacher by
            // chType.
            cmd.CommandText = "SELECT hex(uidht), concat(if(her.chType='A','Student: ','Teacher: '),her.szFirst,' ',her.szLast) , concat(if(him.chType='A','Student: ','Teacher: '),him.szFirst,' ',him.szLast) "+
                "FROM dbentry, dbcomp AS him, dbcomp AS her, dbheat WHERE uidht IN (" + szHidList + ") AND uidht=uidheat AND (uidht&0xFF>0x80) AND him.lidno=lidlead AND her.lidno=lidfollow order by wcurord";
            OdbcDataReader dr = cmd.ExecuteReader();
            while (dr.Read())
            {
                szJudges += "<table width=100%>\n<tr height=30px><th colspan=3>" + Global.GetEventDesc(dr.GetString( 0 ), false, false) + "</th></tr>\n";
                string szLeadName, szFollowName;
                szLeadName = HttpUtility.HtmlEncode(dr.GetString(1));
                szFollowName = HttpUtility.HtmlEncode(dr.GetString(2));
                // When the lead is a teacher, the follow is printed on the first row beside the
                // judge line.
                if (szLeadName.IndexOf("Teacher") >= 0)
                {
                    szJudges += "<tr height=30px><td width=200px>" + szFollowName + "</td><td>&nbsp;</td><td width=200px>Judge: JudgeIDHere</td></tr>\n";
                    szJudges += "<tr height=30px><td>" + szLeadName + "</td><td>&nbsp;</td><td>Score: _____________</td></tr>\n";
                }
                else {
                    szJudges += "<tr height=30px><td width=200px>" + szLeadName + "</td><td>&nbsp;</td><td width=200px>Judge: JudgeIDHere</td></tr>\n";
                    szJudges += "<tr height=30px><td>" + szFollowName + "</td><td>&nbsp;</td><td>Score: _____________</td></tr>\n";
                }
                // The tall blank row leaves space for written comments.
                szJudges+="<tr height=600px><td colspan=3>&nbsp;</td></tr>\n";
                szJudges += "<tr height=30px><td></td><td style='text-align:right'>JudgeNameHere:</td><td>_____________________________</td></tr></table><br>\n";
                }
            dr.Close();
            // Clears the form, so with no judges the page ends empty.
            form1.InnerHtml = "";
            szJudgeIds = SqlIntList(szJudgeIds);
            if (szJudgeIds.Length == 0)
                return;
            cmd.CommandText = "SELECT concat(wjid,') ',szlast), concat(szfirst,' ',szlast) FROM dbofficial WHERE wjid IN (" + szJudgeIds + ") ORDER BY wjid";
            dr = cmd.ExecuteReader();
            while (dr.Read())
            {
                // Each official gets a full copy of the sheets, in wjid order, with the ID and
                // name placeholders replaced by encoded values.
                form1.InnerHtml += szJudges.Replace("JudgeIDHere", HttpUtility.HtmlEncode(dr.GetString(0))).Replace("JudgeNameHere", HttpUtility.HtmlEncode(dr.GetString(1)));
            }
        }
    }
}
