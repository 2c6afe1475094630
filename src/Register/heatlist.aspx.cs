/*
 * Writes HTML sheets straight to the response, listing either a competitor's upcoming entries or,
 * in results mode, their scores and placements. Page_Load sets the fPlace and fMedal flags from
 * the query string. It then calls SingleSheet for one competitor (lidComp) or for every competitor
 * of an account (acctno), putting page breaks between sheets. SingleSheet writes one table per
 * competitor from a join of entries and heats. It looks up each partner's name only when the
 * partner changes, and uses GetPlacement to turn a place into medal text.
 */
using System;
using System.Data.Odbc;
using System.Text;
using System.Text.RegularExpressions;
using System.Web;

namespace Onsite_Server.Register
{
    public partial class heatlist : System.Web.UI.Page
    {
        OdbcConnection odbcCon;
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

        /// <summary>
        /// Results mode; also turned on whenever fMedal is set.
        /// </summary>
        private bool fPlace;
        private bool fMedal;
        protected void Page_Load(object sender, EventArgs e)
        {
            // Only the exact text "true" enables either flag.
            fMedal = Request.QueryString["fMdl"] != null && Request.QueryString["fMdl"]=="true";
            fPlace = fMedal || (Request.QueryString["fPlc"] != null && Request.QueryString["fPlc"]=="true");
            if (Request.QueryString["acctno"] != null)
            {
                try
                {
                    string f = "";
                    // A numeric acctno limits the list to that owner, and in results mode to
                    // chtype 'a' as well; "ALL" lists everyone and forces both flags off.
                    if (Request.QueryString["acctno"] != "ALL")
                    {
                        // A non-numeric acctno throws here; the empty catch leaves the page with
                        // whatever was already written.
                        f = "WHERE lcown=" + long.Parse(Request.QueryString["acctno"]);
                        if (fPlace)
                            f += " AND chtype='a'";
                    }
                    else fPlace = fMedal = false;
                    // Competitors with a wcompno above 0 come first, then the rest, each sorted by
                    // last and first name.
                    OdbcCommand cmd = new OdbcCommand("SELECT lidno FROM dbcomp " + f + " order by wcompno>0 desc, szlast , szfirst", GetOpenCon());
                    OdbcDataReader rdr = cmd.ExecuteReader();
                    if (rdr.Read())
                    {
                        do
                        {
                            SingleSheet((int)rdr.GetInt64(0));
                            // Reading ahead before writing the break puts breaks only between
                            // sheets, never after the last one.
                            if (rdr.Read())
                                Response.Write("<p style='page-break-after:always;'></p>");
                            else break;
                        } while (true);
                    }
                    rdr.Close();
                }
                catch { }
            }
            else
            {
                try
                {
                    // A missing or non-numeric lidComp throws and the page stays empty.
                    int idComp = int.Parse(Request.QueryString["lidComp"]);
                    SingleSheet(idComp);
                }
                catch { }
            }
        }

        protected void SingleSheet(int idComp)
        {
            string lstRnd;
            long lidLast = 0;
            OdbcCommand cmd = new OdbcCommand("", GetOpenCon());
            OdbcCommand cmdN = new OdbcCommand("", GetOpenCon());
            // The first row only fixes the widths of the four columns.
            Response.Write("<table><tr><td width=10px></td><td width=60px></td><td width=90px></td><td></td></tr>");
            cmd.CommandText = "SELECT cast(concat(if(wCompNo >0,concat(wcompno,') '),' '),szlast,', ',szfirst,' - ',szschool) as char) FROM dbcomp WHERE lidno=" + idComp;
            Response.Write("<tr><td colspan=4 align='left'>" + (fPlace ? "Scores" : "Entries") + " For:&nbsp <b>" + HttpUtility.HtmlEncode(cmd.ExecuteScalar().ToString()) + "</b></td></tr>");
            // Column 4 is true when idComp is the lead, which picks the partner column. Results
            // mode keeps placed rows with frun > 1 and uidht above 131071; entries mode keeps frun
            // = 1 and uidht above 16777215. Rows come in session order.
            cmd.CommandText = "SELECT cast(concat('<td></td><td>',TIME_FORMAT(SEC_TO_TIME(llocktime),'%l:%i %p'),'</td><td>(',TIME_FORMAT(SEC_TO_TIME(ltime),'%l:%i'),') ') as char), cast(hex(uidht) as char), lidlead, lidfollow, lidlead=" + idComp + ", szdances, uidht&0xFF, dbheat.sznotes, wcurses, wheatno, (fflags>>20)&0xF, frun, iPlace, wccouples, dbentry.sznotes, replace(adjmarks,'0','') " +
                "FROM dbentry, dbheat " +
                "WHERE (lidlead=" + idComp + " OR lidfollow=" + idComp + ") and uidht = uidheat AND uidht>" + (fPlace ? (131071 + " AND iPlace>0 AND frun>1") : (16777215 + " AND frun=1")) +
                " order by wcurses, wcurord";
            lstRnd = "";
            OdbcDataReader rdr = cmd.ExecuteReader();
            int lastSession = 0;
	    string notes="";
            while (rdr.Read())
            {
                cmdN.CommandText = "";
                // The partner is the follow when idComp leads, otherwise the lead, whose name also
                // carries the competitor number. lstRnd keeps the last name looked up, so
                // consecutive rows with the same partner need no query.
                if (rdr.GetBoolean(4))
                {
                    if (lidLast != rdr.GetInt64(3))
                    {
                        lidLast = rdr.GetInt64(3);
                        cmdN.CommandText = "SELECT cast(concat(szlast,', ',szfirst) as char) FROM dbcomp WHERE lidno=" + lidLast;
                    }
                }
                else if (lidLast != rdr.GetInt64(2))
                {
                    lidLast = rdr.GetInt64(2);
                    cmdN.CommandText = "SELECT cast(concat(wcompno,') ',szlast,', ',szfirst) as char) FROM dbcomp WHERE lidno=" + lidLast;
                }
                if (cmdN.CommandText.Length > 0)
                    lstRnd = cmdN.ExecuteScalar().ToString();
                long Divisions = rdr.GetInt64(6);
                string desc = rdr.GetString(7);
                int session = rdr.GetInt32(8);
                // Starting lastSession at 0 makes the first session print a header; headers appear
                // only in entries mode.
                if (session != lastSession)
                {
                    lastSession = session;
                    if (!fPlace)
                        Response.Write("<tr><td width=15px></td><td colspan=2><b>Session:"+lastSession+"</b></td><td></td></tr>");
                }
                string szDesc = Global.GetEventDesc(rdr.GetString(1), true, false);
                string szAdd = rdr.GetString(5);
		// Dances longer than one character are appended to the description in parentheses.
		if (szAdd.Length > 1)
                    szDesc = szDesc + "(" + HttpUtility.HtmlEncode(szAdd) + ") ";
                string szPlace="";
                if (fPlace)
                {
		    if (rdr.GetInt64(12) <= 0)
			continue;
		    string score = rdr.GetString(14);
		    int k;
		    // When the entry notes hold "Score:" and no dances were appended, the text from 7
		    // characters past "Score:" is shown along with the judges' marks. The query strips
		    // zeros from adjmarks, and each digit gets a "|" with the first one dropped, so "352"
		    // becomes "[3|5|2]".
		    if ((k = score.IndexOf("Score:")) >= 0 && szAdd.Length < 2)
                    {
                        string r ="";
			r = Regex.Replace(rdr.GetString(15), "[0123456789]", m => string.Format("|{0}", m.Value));
			if (r.Length > 1) r = r.Substring(1);
                      	r = "["+r+"]";
                        szPlace = "<td>" + HttpUtility.HtmlEncode(score.Substring(k+7)) + "</td><td>"+HttpUtility.HtmlEncode(r)+"</td>";
			notes="Values in []'s are individual judges marks separated by | ";
		    }
                    else
                        szPlace = "<td colspan=2 >&nbsp;" + GetPlacement(rdr.GetInt64(12), rdr.GetInt64(13), szDesc) + "</td>";
                    // The heat number is written in brackets at the start of a new cell.
                    szPlace +="<td>["+rdr.GetInt64(9)+"] ";
		}
                else
                {
                    // Bits 20 to 23 of fflags; a nonzero value becomes a letter, so heat 12 with
                    // value 2 gives "[12:B] ".
                    byte nOverrideOfficial = (byte)rdr.GetInt64(10);
                    if (nOverrideOfficial > 0) szPlace = ":" + (char)('A' + (nOverrideOfficial-1));
                    szPlace = "[" + rdr.GetInt64(9) + szPlace + "] ";
                }
                // In entries mode column 0 supplies the leading cells with lock time and estimated
                // time; results mode starts with the place cells instead.
                if(!fPlace)
                    Response.Write(rdr.GetString(0));
                Response.Write("</td><td>" + szPlace + szDesc);
                if (!fPlace)
                    Response.Write(" with: " + HttpUtility.HtmlEncode(lstRnd));
                Response.Write("</td></tr>");
            }
            rdr.Close();
            Response.Write("</table>");
	// The judges-marks note and the results link are written only if some row showed a score.
	if (notes.Length > 0)
		Response.Write("<br><b>NOTE:</b>" + notes + "<br>");
            if (!fPlace)
            {
                Response.Write("PLEASE NOTE: Times in () are estimate based on changes after program printing.<br><b>Check https://live.example for current schedule.</b><br>");
            }
            else
            {
		if (notes.Length > 0)
                    Response.Write("FULL RESULTS may be found" + "  <a href='http://results.example/?event=" + Global.szEvt() + "'>here</a><br>");
            }
        }

        /// <summary>
        /// Rows are indexed by couples in the heat minus 1 and columns by place minus 1, both
        /// capped at 8; empty text means no medal for that place.
        /// </summary>
        string[,] rgszMedal = {{"Gold","Silver","Bronze","","","","",""},
            { "Gold","Silver", "Bronze","","","","",""},
            { "Gold","Silver", "Bronze","","","","",""},
            { "Gold w/Honors","Gold","Silver","Bronze","","", "",""},
            { "Gold w/Honors","Gold", "Silver", "Silver", "Bronze", "", "", ""},
            { "Gold w/Honors","Gold", "Silver", "Silver", "Bronze","Bronze","",""},
            { "Gold w/Honors","Gold","Gold", "Silver", "Silver", "Bronze","Bronze", ""},
            { "Gold w/Honors","Gold","Gold", "Silver", "Silver", "Silver", "Bronze","Bronze"}
        };

        protected string GetPlacement(long iPlace, long cCpl, string szEvent)
        {
            // Returns a plain place number unless medal mode is on, the description contains
            // "Closed", and it has no "(" past its first character, so events with dances appended
            // get numbers.
            if (cCpl < 1 || iPlace < 1) return "";
            if (!fMedal || szEvent.IndexOf("Closed") < 0 || szEvent.IndexOf("(") > 0) return "" + iPlace;
	    // Capping means 10 couples at place 9 reads row 8, column 8, which is "Bronze"; 3 couples
	    // at place 2 reads "Silver".
	    if (iPlace > 8) iPlace = 8;
	    if (cCpl > 8) cCpl = 8;
            return rgszMedal[cCpl-1, iPlace-1];
        }
    }
}
