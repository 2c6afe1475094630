/*
 * Produces a printable officials' schedule as HTML written into form1. On the first request it
 * renders, for each session, a grid of heats against official ids that marks which official judges
 * each heat, then a list of officials, then one page per official built by PersonalSched. Before
 * the grid query, session rows (ids below 0xFF) get wcurord 0 and frun 1, so they pass its filter
 * and sort ahead of heats with the same wcurses; afterwards they get uidheat*0xFFFF. PersonalSched
 * opens its own connection and uses GetEventDesc on it for heat labels.
 */
using System;
using System.Data;
using System.Data.Odbc;
using System.Web;
using System.Web.UI;
using System.Web.UI.HtmlControls;

namespace Onsite_Server.Common
{
    public partial class OfficialsSched : System.Web.UI.Page
    {
        /// <summary>
        /// Page connection, opened by GetOpenCon and closed in Page_Unload.
        /// </summary>
        OdbcConnection odbcCon;
        protected OdbcConnection GetOpenCon()
        {
            // If odbcCon is not open, close it and open a new one.
            if (odbcCon == null || odbcCon.State != ConnectionState.Open)
            {
                if (odbcCon != null) odbcCon.Close();
                odbcCon = Global.conEvent();
                try { odbcCon.Open(); }
                catch { Response.Redirect("../default.aspx"); }
            }
            return odbcCon;
        }

        protected void Page_Unload(object sender, EventArgs e)
        {
            if (odbcCon != null) odbcCon.Close();
        }

        protected void Page_Load(object sender, EventArgs e)
        {
            if (IsPostBack == false)
            {
                Title = "Officials Schedule";
                // Header snippet repeated before each session's grid, holding the event title from
                // the gdbevent table and the print time.
                OdbcCommand cmdEntrants = new OdbcCommand("SELECT concat('<h3>',sztitle,'</h3>','<h5>Judges Schedule Printed: ', DATE_FORMAT(NOW(),'%m-%d-%y %I:%i%p'),'</h5>') FROM _pelvito.gdbevent WHERE szid='" + Global.szEvt() + "'", GetOpenCon());
                string szEventDesc = cmdEntrants.ExecuteScalar().ToString();
                string szHdr1 = " cellpadding=0 cellspacing=0 style='border-top:solid 1px black; border-right:solid 1px black;'>";
                szHdr1 += "<tr><td style='width:65px'></td><td style='width:275px; border-left:none'><b>Event</b></td><td style='width:5px; border-left:none'>&nbsp;</td>";
                // Starts at 9 and ends at 9 plus the number of officials with wjid above 9; the
                // grid loop below tests ids 10 up to this value.
                int cJudges = 9;
                cmdEntrants.CommandText =
                    "SELECT concat('<b>',LEFT(wjid,1),'<br>',RIGHT(wjid,1),'</b><br>',LEFT(szfirst,1),'<br>',LEFT(szlast,1)),concat(wjid,') ',szfirst,' ',szlast) FROM dbofficial WHERE wjid>9 ORDER BY wjid";
                OdbcDataReader rdr = cmdEntrants.ExecuteReader();
                while (rdr.Read())
                {
                    // Each header cell stacks the id's two digits and the official's initials
                    // vertically.
                    szHdr1 += "<td width=15 >" + rdr.GetString(0) + "</td>";
                    cJudges++;
                }
                rdr.Close();
                // szHdr1 begins with the table's remaining attributes, so this completes the
                // opening tag. The width is 345 plus 15 per official, so 4 officials give 405.
                szHdr1 = "<table  width=" + (345 + ((cJudges - 9) * 15)) + szHdr1 + "</tr>";

                cmdEntrants.CommandText = "UPDATE dbheat SET wcurord=0, frun=1 WHERE uidheat<0xFF";
                cmdEntrants.ExecuteNonQuery();
                cmdEntrants.CommandText =
                    "SELECT TIME_FORMAT(SEC_TO_TIME(mod(llocktime,86400)),'%h:%i %p'), "
                    + " cast(hex(uidheat) as char), sznotes, szJudges "
                    + " FROM dbheat "
                    + " WHERE (frun>0 AND LENGTH(szJudges)>0) OR uidheat<0xFF order by wcurses, wcurord";
                rdr = cmdEntrants.ExecuteReader();
                string szTitle = "";
                while (!rdr.IsClosed && rdr.Read())
                {
                    string szStart = rdr.GetString(0);
                    string szHID = rdr.GetString(1);
                    string szDesc = rdr.GetString(2);
                    // Padding with spaces means a found judge id is never at index 0, so IndexOf >
                    // 0 below is a plain presence test.
                    string szDesc2 = " " + rdr.GetString(3) + " ";
                    // Ids of one or two hex digits are session rows. Each starts a new grid,
                    // closing the previous one unless this is session 1, and resets szTitle so the
                    // next heat prints.
                    if (szHID.Length < 3)
                    {
                        if (szHID != "1") form1.InnerHtml += "</table><br>";
                        form1.InnerHtml += szEventDesc;
                        form1.InnerHtml += szHdr1.Replace("Event", szDesc);
                        szTitle = "";
                    }
                    else if (szDesc2.CompareTo(szTitle) != 0)
                    {
                        form1.InnerHtml += "<tr>";
                        form1.InnerHtml += "<td style='text-align:left'>" + szStart + "</td>";
                        // Ids under five hex digits are labelled with their notes, longer ones by
                        // Global.GetEventDesc.
                        if (szHID.Length < 5) form1.InnerHtml += "<td style='text-align:left'>" + szDesc + "</td>";
                        else form1.InnerHtml += "<td style='text-align:left'>" + Global.GetEventDesc(szHID, true, false) + "</td>";
                        form1.InnerHtml += "<td style='border-left:none'></td>";
                        for (int x = 10; x <= cJudges; x++)
                        {
                            string szJ = "" + x;
                            if (szDesc2.IndexOf(szJ) > 0) form1.InnerHtml += "<td>X</td>";
                            else form1.InnerHtml += "<td> </td>";
                        }
                        form1.InnerHtml += "</tr>";
                        szTitle = szDesc2;
                    }
                }
                form1.InnerHtml += "</table>";
                rdr.Close();
                cmdEntrants.CommandText = "SELECT concat(wjid,') ',szlast,', ',szfirst,'<br>'), wjid, '<br>' FROM dbofficial WHERE wjid>9 ORDER BY wjid";
                rdr = cmdEntrants.ExecuteReader();
                string szScheds;
                szScheds = "";
                form1.InnerHtml += "<h3 >Event Judges</h3>";
                while (rdr.Read())
                {
                    form1.InnerHtml += rdr.GetString(0) + rdr.GetString(2);
                    // Personal schedules are gathered separately and appended after the full judge
                    // list.
                    szScheds += PersonalSched(rdr.GetInt32(1), rdr.GetString(0));
                  }
                rdr.Close();
                form1.InnerHtml += szScheds;
                cmdEntrants.CommandText = "UPDATE dbheat SET wcurord=uidheat*0xFFFF WHERE uidheat<0xFF";
                cmdEntrants.ExecuteNonQuery();

            }
        }
        /// <summary>
        /// Returns the label for one heat. When the id has fewer than five hex digits, the label is
        /// its notes; otherwise it is "[heat number] division style", with division from bits 24-31
        /// and style from bits 0-7 of the heat id, or of uidbase when the id has fewer than eight
        /// hex digits. Returns empty when no row matches.
        /// </summary>
        private string GetEventDesc(string szHeatId, OdbcConnection conEvt)
        {
            string retval = "";
            string szHidQuery = "0x" + szHeatId;
            int fFollow = 0;
            if (szHeatId.Length < 8) szHidQuery = "uidbase";
            if (szHeatId.Length < 5)
            {
                retval += "SELECT sznotes, ";
            }
            else
            {
                retval += "SELECT cast(concat('[',wHeatNo,'] ',iv.szlabel,' ',iy.szlabel) as char) as event, ";
            }
            retval += "iRound, cRounds, fFlags  ";
            retval += "FROM ";
            retval += "dbheat as ht, ";
            retval += "mpbid_div as iv, mpbid_sty as iy ";
            retval += "WHERE uidheat=0x" + szHeatId + " ";
            retval += "and ((" + szHidQuery + ")>>24)&0xFF = iv.bid ";
            if (fFollow == 0)
                retval += "and (" + szHidQuery + ")&0xFF = iy.bid ";
            OdbcCommand cmdRounds = new OdbcCommand("", conEvt) {CommandText = retval};
            OdbcDataReader rdr = cmdRounds.ExecuteReader();
            if (rdr.Read())
            {
                retval = rdr.GetString(0);
            }
            else retval = "";
            rdr.Close();
            return retval;
        }

        /// <summary>
        /// Builds one official's page. Consecutive heats the official judges within a session
        /// become one row, running from the first heat's start to the start of the next heat they
        /// do not judge, or to E.O.S. at the session's end. A session's header is emitted only once
        /// one of its heats produces a row.
        /// </summary>
        protected string PersonalSched(int wJid, string szName)
        {
            string retval = "";
            // Runs on its own connection, opened here and closed at the end, while Page_Load's
            // reader over officials is still open on the page's connection.
            OdbcCommand odbcTime = new OdbcCommand("SELECT DATE_FORMAT(NOW(),'%m-%d-%y %I:%i%p')", Global.conEvent());
            odbcTime.Connection.Open();
            string szTime = "Printed: " + odbcTime.ExecuteScalar().ToString();
            retval = "<h3 style='page-break-before:always'>Schedule for " + szName + "</h3>";
            string szTable = "<table width='525px' cellpadding='0' cellspacing='0' style='border-top:solid 1px black; border-right:solid 1px black; page-break-after:unset'>\n"
                + "<tr><td style='width:75px;border-top:double 5px black'>Start</td><td style='width:75px;border-top:double 5px black'>End</td>"
                + "<td style='width:300px;border-top:double 5px black'><b>Session</b></td>"
                + "<td style='width:75px;border-top:double 5px black'>Current*</td></tr>\n";
            string szRow = "<tr><td>TStart</td><td>TEnd</td>"
                + "<td style='text-align:left;overflow:hidden'>Event</td>"
                + "<td>TCur</td></tr>\n";
            string szSession = "";
            OdbcCommand cmdEntrants = odbcTime;
            // Column 4 tells whether wJid occurs anywhere in the heat's judges string. Times are
            // taken as seconds within the day, so llocktime 90000 gives 3600, shown as 01:00 AM.
            cmdEntrants.CommandText = "SELECT TIME_FORMAT(SEC_TO_TIME(mod(llocktime,86400)),'%h:%i %p'), "
                + "  cast(hex(uidheat) AS CHAR), szNotes, szJudges, INSTR(szJudges, '" + wJid + "') > 0,TIME_FORMAT(SEC_TO_TIME(mod(ltime,86400)),'%h:%i %p') "
                + " FROM dbheat ";
            // Keeps session rows plus running heats that either have flag 128 set or have an id
            // above 0x1FFFF, assigned judges and a lock time.
            cmdEntrants.CommandText += "WHERE uidheat<0xFF OR (fRun=1 AND (fflags&" + 128 + " !=0 OR "
                + "(uidheat>0x1FFFF AND szJudges!='' and llocktime>0))) ";
            cmdEntrants.CommandText += "ORDER BY wcurses, llocktime, uidheat ASC";
            OdbcDataReader rdrEvents = cmdEntrants.ExecuteReader();
            string szThis = "";
            while (rdrEvents.Read())
            {
                string szStart = rdrEvents.GetString(0);
                string szHID = rdrEvents.GetString(1);
                string szDesc = rdrEvents.GetString(2);
                string szJudges = rdrEvents.GetString(3);
                // A session row closes any open row with E.O.S. and holds the new session's table
                // header in szSession until a row needs it.
                if (szHID.Length < 3)
                {
                    if (szThis != "")
                    {
                        if (szSession.Length > 0)
                        {
                            retval += szSession;
                            szSession = "";
                        }
                        retval += szThis.Replace("TEnd", "E.O.S.");
                    }
                    szSession = szTable.Replace("Session", szDesc);
                    szThis = "";
                }
                else
                {
                    // When the official's run ends, the open row ends at this heat's start.
                    if (!rdrEvents.GetBoolean(4) && szThis != "")
                    {
                        szThis = szThis.Replace("TEnd", szStart);
                        retval += szThis;
                        szThis = "";
                    }
                    // When a run begins, any pending session header is emitted, then a row is
                    // opened with this heat's start, its label, and ltime as Current.
                    if (rdrEvents.GetBoolean(4) && szThis == "")
                    {
                        if (szSession.Length > 0)
                        {
                            retval += szSession;
                            szSession = "";
                        }
                        string szJudgeDesc = szDesc;
                        if (szHID.Length > 4)
                        {
                            szJudgeDesc = GetEventDesc(szHID, cmdEntrants.Connection);
                        }
                        szThis = szRow.Replace("TStart", szStart).Replace("Event", szJudgeDesc).Replace("TCur", rdrEvents.GetString(5));
                    }
                }
            }
            // Closes the last open row at the end of the schedule.
            if (szThis != "") retval += szThis.Replace("TEnd", "E.O.S.");
            rdrEvents.Close();
            cmdEntrants.Connection.Close();
            retval = retval + "</table><br>" +
                    "*Current time is an indicator of any changes in the schedule.<br>" +
                    "Check with the chair before adjusting your personal time.<br>" + szTime;
            return retval;
        }
    }
}
