/*
 * Writes printable HTML sheets of a competitor's heats: scheduled entries with times and partners,
 * or places and scores when fPlc or fMdl is "true". Page_Load renders one sheet for lidComp, or
 * one per competitor whose lcown matches acctno ("ALL" means every competitor), with page breaks
 * between sheets. SingleSheet streams table rows straight to Response, looking up partner names as
 * it goes. GetPlacement turns a place and couple count into a medal name from rgszMedal in medal
 * mode. Failures in Page_Load are swallowed, so the output just stops.
 */
using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Data.Odbc;

namespace Onsite_Server.Registrar
{
    public class heatlist : System.Web.UI.Page
    {
        private OdbcConnection odbcCon = null;
        /// <summary>
        /// Set per request in Page_Load. fMedal implies fPlace, and both are forced off for "ALL".
        /// </summary>
        private bool fPlace;
        private bool fMedal;

        private OdbcConnection GetOpenCon()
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
                    Response.Redirect("../default.aspx");           // Test connection string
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
            // Only the exact string "true" turns a mode on.
            fMedal = Request.QueryString["fMdl"] != null && Request.QueryString["fMdl"] == "true";
            fPlace = fMedal || (Request.QueryString["fPlc"] != null && Request.QueryString["fPlc"] == "true");

            if (Request.QueryString["acctno"] != null)
            {
                try
                {
                    string szWhere = "";
                    // For one account, competitors are filtered by owner. In placement mode they
                    // are also limited to chtype 'a'.
                    if( Request.QueryString["acctno"] != "ALL")
                    {
                        szWhere = "WHERE lcown=?";
                        if (fPlace)
                            szWhere += " AND chtype='a'";
                    }
                    else
                    {
                        fPlace = fMedal = false;
                    }

                    // Competitors with a positive wcompno come first, each group sorted by last
                    // name then first name.
                    OdbcCommand odbcC = new OdbcCommand("SELECT lidno FROM dbcomp " + szWhere + " order by wcompno>0 desc, szlast , szfirst", GetOpenCon());
                    if (szWhere.Length > 0)
                        odbcC.Parameters.AddWithValue("lcown", Request.QueryString["acctno"]);
                    OdbcDataReader odbcDR = odbcC.ExecuteReader();
                    // Reads the next row before writing a break, so breaks go between sheets and
                    // never after the last one. For example, three competitors get two breaks.
                    if( odbcDR.Read())
                    {
                        do
                        {
                            SingleSheet((int) odbcDR.GetInt64(0));
                            if (!odbcDR.Read())
                                break;
                            Response.Write("<p style='page-break-after:always;'></p>");
                        }
                        while( true );
                    }
                    odbcDR.Close();
                }
                catch { }
            }
            else
            {
                try
                {
                    // A missing or non-numeric lidComp makes int.Parse throw. The empty catch then
                    // leaves a blank page.
                    SingleSheet(int.Parse(Request.QueryString["lidComp"]));
                }
                catch { }
            }
        }

        protected void SingleSheet(int idComp)
        {
            // Id of the partner last looked up. Consecutive heats with the same partner reuse
            // szPartner without another query.
            long lidLstLast=0;      //Previous lead in list
            OdbcCommand odbcC = new OdbcCommand("", GetOpenCon());
            // A separate command serves the partner lookups issued while odbcResult is still being
            // read.
            OdbcCommand odbcC2 = new OdbcCommand("", GetOpenCon());

            Response.Write("<table>" + 
                "<tr>" +
                "<td width=10px></td>" +
                "<td width=60px></td>" +
                "<td width=90px></td>" +
                "<td></td>" +
                "</tr>");

            // Produces "number) last, first - school", with the number part present only when
            // wcompno > 0.
            odbcC.CommandText = "SELECT cast(concat(if(wCompNo >0,concat(wcompno,') '),' '),szlast,', ',szfirst,' - ',szschool) as char) FROM dbcomp " +
            				"WHERE lidno="+ idComp;
            Response.Write("<tr><td colspan=4 align='left'>"  + 
                ((this.fPlace) ? "Scores" : "Entries") + 
                " For:&nbsp <b>" + HttpUtility.HtmlEncode(odbcC.ExecuteScalar().ToString()) + "</b></td></tr>");

            // Column 0 is ready-made HTML: an empty cell, the locked time, and an open cell
            // holding the estimate in parentheses, built from seconds values.
            odbcC.CommandText = "SELECT cast(concat('<td></td><td>',TIME_FORMAT(SEC_TO_TIME(llocktime),'%l:%i %p'),'</td><td>(',TIME_FORMAT(SEC_TO_TIME(ltime),'%l:%i'),') ') as char), ";   //0
            odbcC.CommandText += "cast(hex(uidht) as char), ";          //1
            odbcC.CommandText += "lidlead, lidfollow, lidlead=" + idComp + ", szdances, ";     //5
            odbcC.CommandText += "uidht&0xFF, dbheat.sznotes, wcurses, wheatno, (fflags>>20)&0xF, frun, iPlace, wccouples, dbentry.sznotes, replace(adjmarks,'0','') ";  //15

            odbcC.CommandText += "FROM dbentry, dbheat ";
            // Placement mode keeps placed rows with frun > 1, while entry mode keeps frun = 1.
            // Rows are ordered by wcurses (column 8) and then wcurord.
            odbcC.CommandText += "WHERE (lidlead=" + idComp + " OR lidfollow=" + idComp + ") and uidht = uidheat AND " +
                "uidht>" + ((this.fPlace) ? 131071 : 16777215) + 
                ((this.fPlace) ? " AND iPlace>0 AND frun>1" : " AND frun=1");
            odbcC.CommandText += " order by wcurses, wcurord";

            string szPartner = "";
            OdbcDataReader odbcResult = odbcC.ExecuteReader();
            int fLastNum = 0;
            string szWarn = "";
            while (odbcResult.Read())
            {
                odbcC2.CommandText = "";
                // Column 4 is true when this competitor leads. The partner is then the follower,
                // shown without a number; otherwise the leader is shown with their number.
                if (odbcResult.GetBoolean(4))
                {
                    if (lidLstLast != odbcResult.GetInt64(3))
                    {
                        lidLstLast = odbcResult.GetInt64(3);
                        odbcC2.CommandText = "SELECT cast(concat(szlast,', ',szfirst) as char) FROM dbcomp " +
                            "WHERE lidno=" + lidLstLast;
                    }
                }
                else
                {
                    if (lidLstLast != odbcResult.GetInt64(2))
                    {
                        lidLstLast = odbcResult.GetInt64(2);
                        odbcC2.CommandText = "SELECT cast(concat(wcompno,') ',szlast,', ',szfirst) as char) FROM dbcomp " +
                             "WHERE lidno=" + lidLstLast;
                    }
                }
                if( odbcC2.CommandText.Length > 0)
                    szPartner = HttpUtility.HtmlEncode(odbcC2.ExecuteScalar().ToString());

                long wcurses = odbcResult.GetInt64(6);
                string szEvt = odbcResult.GetString(7);

                int wNum = odbcResult.GetInt32(8);
                // Rows arrive sorted by wcurses, so each session header is written once, and only
                // in entry mode.
                if( wNum != fLastNum)
                {
                    fLastNum = wNum;
                    if ( !fPlace)
                        Response.Write("<tr><td width=15px></td><td colspan=2><b>Session:" + 
                        		fLastNum + "</b></td><td></td></tr>");
                }
                string heat = Global.GetEventDesc( odbcResult.GetString(1), true, false);
                string szType = odbcResult.GetString(5);
                // The dances column is appended only when it is longer than one character.
                if( szType.Length > 1)
                    heat += "(" + HttpUtility.HtmlEncode(szType) + ") ";

                string szSchedMarks = "";       
                if( fPlace)
                {
                    if (odbcResult.GetInt64(12) <= 0)           //iPlace
                        continue;                   // Don't show if they didn't place.
                    string szMark = odbcResult.GetString(14);
                    // The text after "Score:" is shown only for heats without a dance list.
                    // Substring(nScore + 7) skips "Score:" and one more character, so "Score:
                    // 87.5" shows "87.5".
                    int nScore = szMark.IndexOf("Score:");
                    if( nScore >= 0 && szType.Length < 2)
                    {
                        // Zeros were already stripped in SQL. A bar is put before each digit and
                        // the first one dropped, so "312" becomes "|3|1|2", then "3|1|2", then
                        // "[3|1|2]". Empty marks give "[]".
                        string szJudge = System.Text.RegularExpressions.Regex.Replace(odbcResult.GetString(15), "[0123456789]", 
                            m => string.Format("|{0}", m.Value) );
                        if (szJudge.Length > 1)
                            szJudge = szJudge.Substring(1);
                        szJudge = "[" + szJudge + "]";
                        szSchedMarks = "<td>" + HttpUtility.HtmlEncode(szMark.Substring(nScore + 7)) + "</td><td>" + HttpUtility.HtmlEncode(szJudge) + "</td>";
                        szWarn = "Values in []'s are individual judges marks separated by | ";
                    }
                    else
                        szSchedMarks = "<td colspan=2 >&nbsp;" +
                            GetPlacement(odbcResult.GetInt64(12), odbcResult.GetInt64(13), heat) + "</td>";

                    szSchedMarks += "<td>[" + odbcResult.GetInt64(9) + "] ";
                }
                else
                {
                    // A nonzero value maps 1 to A, 2 to B and so on. For example, heat 12 with
                    // value 2 prints "[12:B]".
                    byte bFinal = (byte) odbcResult.GetInt64(10);
                    String szCrs = "";
                    if (bFinal > 0)
                        szCrs = ":"+((char) (65 + (bFinal - 1)));
                    szSchedMarks = "[" + odbcResult.GetInt64(9) + szCrs + "] ";
                }

                if( !fPlace)
                    Response.Write( odbcResult.GetString(0));       //Time...
                Response.Write("</td><td>" + szSchedMarks + heat);
                if( !fPlace)
                    Response.Write(  " with: " + szPartner);
                Response.Write( "</td></tr>");
            }
			odbcResult.Close();
            Response.Write("</table>");

            if (szWarn.Length > 0)
                Response.Write("<br><b>NOTE:</b>" + szWarn + "<br>");

            // Entry sheets get the schedule note. Placement sheets get the results link only when
            // at least one score row was shown.
            if(!fPlace)
                Response.Write("PLEASE NOTE: Times in () are estimate based on changes after program printing.<br>" + 
                   "<b>Check https://live.schedule.example for current schedule.</b><br>");
            else if(szWarn.Length > 0)
                Response.Write("FULL RESULTS may be found  <a href='http://results.schedule.example/?event=" + Global.szEvt() + "'>here</a><br>");
        }


        /// <summary>
        /// The row is the couple count minus one and the column is the place minus one, both capped
        /// at 8. Five couples with 3rd place gives row 4, column 2, which is "Silver".
        /// </summary>
        string[,] rgszMedal = {
            { "Gold", "Silver", "Bronze", "", "", "", "", "" },      //IF 1
            { "Gold", "Silver", "Bronze", "", "", "", "", "" },      //IF 2
            { "Gold", "Silver", "Bronze", "", "", "", "", "" },      //IF 3
            { "Gold w/Honors", "Gold", "Silver", "Bronze", "", "", "", "" },     // IF 4
            { "Gold w/Honors", "Gold", "Silver", "Silver", "Bronze", "", "", "" },     // IF 5
            { "Gold w/Honors", "Gold", "Silver", "Silver", "Bronze", "Bronze", "", "" },     // IF 6
            { "Gold w/Honors", "Gold", "Gold", "Silver", "Silver", "Bronze", "Bronze", "" },     // IF 7
            { "Gold w/Honors", "Gold", "Gold", "Silver", "Silver", "Silver", "Bronze", "Bronze" }     // IF 8
            };
        /// <summary>
        /// Returns "" for a place or couple count below 1. Outside medal mode, or when the event
        /// text lacks "Closed" or has "(" after its first character, it returns the bare number.
        /// Places past a row's entries give "": 4th of 3 couples gives row 2, column 3, which is
        /// "". Place 10 of 10 is capped to 8 of 8 and gives "Bronze".
        /// </summary>
        protected string GetPlacement(long iPlace, long cCpl,string szEvent)
        {
            if (cCpl < 1 || iPlace < 1)
                return "";
            if (!fMedal || szEvent.IndexOf("Closed") < 0 || szEvent.IndexOf("(") > 0)
                return iPlace + "";
            if (iPlace > 8) iPlace = 8;
            if (cCpl > 8) cCpl = 8;
            return rgszMedal[cCpl - 1, iPlace - 1];
        }
    }
}
