/*
 * Builds an HTML report of placements for each couple, starting from the heat named in the query
 * string and covering that heat and later heats of its session. Page_Load reads the heat's session
 * and order, then runs one joined query over entries, heats and both partners' competitor rows.
 * Rows for one leader-follower pair come out adjacent and are grouped: each group gets a bold
 * header, a tally of places 1 to 8 and one line per placed heat, appended to form1. GetOpenCon
 * lazily opens the shared connection and Page_Unload closes it.
 */
using System;
using System.Data;
using System.Data.Odbc;
using System.Web;
using System.Web.SessionState;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;

namespace Onsite_Server.Emcee
{
	public class ResByComp : System.Web.UI.Page
	{
        #region Private Members
        /// <summary>
        /// Shared by GetOpenCon and Page_Unload; null until GetOpenCon first runs.
        /// </summary>
        private OdbcConnection  odbcCon = null;
        #endregion

        protected HtmlForm form1;

        /// <summary>
        /// Reuses the cached connection while open; otherwise closes any stale one, opens a new one
        /// from Global.conEvent, and redirects to ../default.aspx if Open throws.
        /// </summary>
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
                    Response.Redirect("../default.aspx");
                }
            }
            return odbcCon;
        }


        protected void Page_Unload(object sender, System.EventArgs e)
        {
            if (odbcCon != null)
                odbcCon.Close();
        }

		protected void Page_Load(object sender, System.EventArgs e)
		{
            // Result counts per place for the current couple, indexed by place; index 0 stays
            // unused since the query keeps only iplace > 0, and places 9 and above are not
            // counted.
            int[]				aPlace = new int[9];
            string				szHeatId;
            OdbcCommand			dcmdSel;
            OdbcDataReader		odrAns;
            // iCompNo holds the follower id (column 2) and iHt the leader id (column 1) of the
            // current group; iCompNo of 0 means no row has been read yet.
            int					iCompNo = 0;
            int					iHt = 0;
            string				szRes = "";
            string				szDesc = "";
            string				szPlaceDescripts = "";
            int					iPlaceNo;
            int					i;

            for (i = 0; i < 9; i++)
            {
                aPlace[i] = 0;
            }

            szHeatId = Request.QueryString["szHeatId"];
            // Only hex digits pass because the value is spliced after "0x" into the SQL; a missing
            // or non-hex id gives an empty page.
            if (string.IsNullOrEmpty(szHeatId) || !System.Text.RegularExpressions.Regex.IsMatch(szHeatId, "^[0-9A-Fa-f]+$"))
            {
                return;
            }

            dcmdSel = new OdbcCommand("", GetOpenCon());
            dcmdSel.CommandText = "SELECT wcurses, wcurord FROM dbheat WHERE uidheat=0x" + szHeatId;

            odrAns = dcmdSel.ExecuteReader();
            if (!odrAns.Read())
            {
                return;
            }
            // The first reader's two values are copied into this text before that reader is closed
            // below.
            dcmdSel.CommandText = "SELECT hex(uidht), lidlead, lidfollow, iplace, wheatno, wcno, concat(him.szfirst,' ',him.szlast), him.chtype,  concat(her.szfirst,' ',her.szlast), her.chtype, uidgroup, dbentry.sznotes ";
            dcmdSel.CommandText += "FROM dbentry, dbheat, dbcomp as him, dbcomp as her ";
            // Keeps placed entries in heats of the same session (wcurses) at or after the selected
            // heat's order, with fRun above 1, round 0 and one dance.
            dcmdSel.CommandText += "WHERE iplace >0 AND uidheat=uidht AND fRun>1 AND iround=0 AND length(szDances)=1 AND wcurses=" + odrAns.GetInt64(0) + " AND wcurord>=" + odrAns.GetInt64(1) + " ";
            dcmdSel.CommandText += "AND him.lidNo = lidlead AND her.lidNo = lidfollow ";
            // Sorting on partner names keeps each couple's rows adjacent, which the group-change
            // test in the loop relies on.
            dcmdSel.CommandText += "ORDER BY him.chtype desc, her.szlast, her.szfirst, her.chtype, him.szlast, him.szfirst, iplace, uidht&0xFF";
            odrAns.Close();
            odrAns = dcmdSel.ExecuteReader();
            while (odrAns.Read())
            {
                if (iCompNo == 0)
                {
                    iCompNo = (int)odrAns.GetInt64(2);
                    iHt = (int)odrAns.GetInt64(1);
                    szDesc = "<b>";
                    // If the leader's type starts with P and the follower's with A, the follower
                    // is named first, e.g. "12) Ann Lee, Tom Roe"; column 5 is the prefix.
                    if (odrAns.GetString(7) [0] == 'P' && odrAns.GetString(9)[0] == 'A')
                    {
                        szDesc += odrAns.GetInt64(5) + ") " + HttpUtility.HtmlEncode(odrAns.GetString(8)) + ", " + HttpUtility.HtmlEncode(odrAns.GetString(6));
                    }
                    else
                    {
                        szDesc += odrAns.GetInt64(5) + ") " + HttpUtility.HtmlEncode(odrAns.GetString(6)) + ", " + HttpUtility.HtmlEncode(odrAns.GetString(8));
                    }
                    szDesc += "</b>";
                }
                else if (iCompNo != (int)odrAns.GetInt64(2) || iHt != (int)odrAns.GetInt64(1))
                {
                    szPlaceDescripts = " ";
                    for (i = 1; i < 9; i++)
                    {
                        if (aPlace[i] > 0)
                        {
                            // E.g. aPlace[1]=2 and aPlace[3]=1 give " 1st - 2,   3rd - 1,   ";
                            // places 4 to 8 take "th".
                            szPlaceDescripts += i;
                            switch (i)
                            {
                                case 1:
                                    szPlaceDescripts += "st";
                                    break;
                                case 2:
                                    szPlaceDescripts += "nd";
                                    break;
                                case 3:
                                    szPlaceDescripts += "rd";
                                    break;
                                default:
                                    szPlaceDescripts += "th";
                                    break;
                            }
                            szPlaceDescripts += " - " + aPlace[i] + ",   ";
                        }
                    }
                    if (szDesc.Length > 0)
                        form1.InnerHtml += szDesc + szPlaceDescripts + "<br>" + szRes + "<br>";
                    iCompNo = (int)odrAns.GetInt64(2);
                    iHt = (int)odrAns.GetInt64(1);
                    szDesc = "<b>";
                    if (odrAns.GetString(7)[0] == 'P' && odrAns.GetString(9)[0] == 'A')
                    {
                        szDesc += odrAns.GetInt64(5) + ") " + HttpUtility.HtmlEncode(odrAns.GetString(8)) + ", " + HttpUtility.HtmlEncode(odrAns.GetString(6));
                    }
                    else
                    {
                        szDesc += odrAns.GetInt64(5) + ") " + HttpUtility.HtmlEncode(odrAns.GetString(6)) + ", " + HttpUtility.HtmlEncode(odrAns.GetString(8));
                    }
                    szDesc += "</b>";
                    szRes = szPlaceDescripts = "";
                    for (i = 0; i < 9; i++)
                    {
                        aPlace[i] = 0;
                    }
                }

                iPlaceNo = (int)odrAns.GetInt64(3);
                if (iPlaceNo < 9)
                    aPlace[iPlaceNo]++;
                // Every placed row is listed, including places 9 and above.
                szRes += "&nbsp;&nbsp;&nbsp;&nbsp;" + iPlaceNo + ") " + Global.GetEventDesc(odrAns.GetString(0), true, false) + "<br>";
            }
            // Writes the last group; with no rows szDesc stays empty and nothing is output.
            szPlaceDescripts = " ";
            for (i = 1; i < 9; i++)
            {
                if (aPlace[i] > 0)
                {
                    szPlaceDescripts += i;
                    switch (i)
                    {
                        case 1:
                            szPlaceDescripts += "st";
                            break;
                        case 2:
                            szPlaceDescripts += "nd";
                            break;
                        case 3:
                            szPlaceDescripts += "rd";
                            break;
                        default:
                            szPlaceDescripts += "th";
                            break;
                    }
                    szPlaceDescripts += " - " + aPlace[i] + ",   ";
                }
            }
            if (szDesc.Length > 0)
                form1.InnerHtml += szDesc + szPlaceDescripts + "<br>" + szRes + "<br>";
            odrAns.Close();
        }
    }
}
