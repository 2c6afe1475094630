/*
 * Serves two pad pages from the event database. PadIntro shows header and footer text from the
 * query string. When a judge id (jId) is present, a logo click posts back and ShowSched replaces
 * the intro with that judge's schedule, using GetEventDesc to label events. ComPadInit parks its
 * own Response in the Global.m_rgResponsePad slot chosen by CallerIP as an unbuffered event
 * stream, then holds the request open while the pad stays connected so other code can write to it.
 */
using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using System.Data;
using System.Data.Odbc;
using System.Drawing;
using System.Collections.Generic;
using System.Text;
using System.Security.Cryptography;
using System.Runtime.Serialization.Json;
using System.Xml.Serialization;
using Wdsf.Api.Client;
using System.ServiceModel;
using System.Net.Sockets;
using System.Threading;

namespace Onsite_Server.Pad
{
    public class PadIntro : System.Web.UI.Page
    {
        protected HtmlForm form1;
        protected HtmlGenericControl IntroDiv;
        protected Label lblTop;
        protected System.Web.UI.WebControls.Image imgLogo;
        protected Label lblBtm;
        protected HtmlGenericControl SchedDiv;
        protected HiddenField EventArg;

        protected void Page_Load(object sender, EventArgs e)
        {
            // Query text is HTML-encoded so it shows literally; the logo only gets an onclick when
            // a judge id is present.
            if (!IsPostBack)
            {
                lblTop.Text = HttpUtility.HtmlEncode(Request.QueryString["szTop"]);
                lblBtm.Text = HttpUtility.HtmlEncode(Request.QueryString["szBtm"]);
                if (Request.QueryString["jId"] != null)
                {
                    imgLogo.Attributes.Add("onclick", "PostCallBack('Schedule')");
                }
                else
                {
                    imgLogo.Attributes.Remove("onclick");
                }
            }
            else
            {
                // Acts only when client script posted "Schedule" in EventArg and jId is still in
                // the query string; other postbacks change nothing.
                if (EventArg.Value.Length > 3 && EventArg.Value.CompareTo("Schedule") == 0)
                {
                    if (Request.QueryString["jId"] != null)
                    {
                        this.ShowSched(Request.QueryString["jId"]);
                    }
                }
            }
        }

        /// <summary>
        /// Labels a heat from its hex id on the caller's open connection. Ids under 5 characters
        /// return sznotes, longer ones "[wHeatNo] iv-label iy-label". For ids under 8 characters
        /// the byte lookups read uidbase instead; for "86D1C020" byte 0x86 is matched to iv.bid and
        /// 0x20 to iy.bid. No row gives "".
        /// </summary>
        string GetEventDesc(string szHeatId, OdbcConnection conEvt)
        {
            string szSQL = "";
            string szUid = "0x" + szHeatId;
            int iEvent = 0;

            if (szHeatId.Length < 8)
                szUid = "uidbase";

            if (szHeatId.Length < 5)
            {
                szSQL += "SELECT sznotes, ";
            }
            else
            {
                szSQL += "SELECT cast(concat('[',wHeatNo,'] ',iv.szlabel,' ',iy.szlabel) as char) as event, ";
            }

            szSQL += "iRound, cRounds, fFlags  ";

            szSQL += "FROM ";
            szSQL += "dbheat as ht, ";
            szSQL += "mpbid_div as iv, mpbid_sty as iy ";
            szSQL += "WHERE uidheat=0x" + szHeatId + " ";

            szSQL += "and ((" + szUid + ")>>24)&0xFF = iv.bid ";
            if (iEvent == 0)
                szSQL += "and (" + szUid + ")&0xFF = iy.bid ";

            OdbcCommand sqCom = new OdbcCommand("", conEvt);
            sqCom.CommandText = szSQL;
            OdbcDataReader sqRet = sqCom.ExecuteReader();
            if (sqRet.Read())
            {
                szSQL = sqRet.GetString(0);
                // iRound, cRounds and fFlags go to Global.GetSzRound to fill the "XXXRNDXXX"
                // placeholder.
                szSQL = szSQL.Replace("XXXRNDXXX", Global.GetSzRound(sqRet.GetInt32(1), sqRet.GetInt32(2), (UInt32)sqRet.GetInt32(3)));
            }
            else
            {
                szSQL = "";
            }
            sqRet.Close();
            return szSQL;
        }

        /// <summary>
        /// Rows arrive ordered by wcurses, lock time and id; a hex id under 3 characters is a
        /// session row. Each run of consecutive heats the judge is on becomes one table row, from
        /// the first heat's time to the next heat without the judge, or "E.O.S." when a session or
        /// the list ends.
        /// </summary>
        protected void ShowSched(string wJid)
        {
            IntroDiv.Visible = false;
            SchedDiv.Style.Add("z-index", "2");
            OdbcCommand sqCom = new OdbcCommand("", Global.conEvent());
            sqCom.Connection.Open();

            SchedDiv.InnerHtml = "<h4>Your Upcoming Schedule</h4>";
            string szHdr = "<table width='525px' cellpadding='0' cellspacing='0' " +
                "style='border-top:solid 1px black; border-right:solid 1px black;'>\n" +
                "<tr><td style='width:75px;border-top:double 5px black'>Start</td>" +
                "<td style='width:75px;border-top:double 5px black'>End</td>" +
                "<td style='width:300px;border-top:double 5px black'><b>Session</b></td>" +
                "<td style='width:75px;border-top:double 5px black'>Current*</td></tr>\n";
            // TStart, TEnd, Event and TCur are placeholders; TEnd stays until the row closes.
            string szEvent = "<tr><td>TStart</td><td>TEnd</td>" +
                "<td style='text-align:left;overflow:hidden'>Event</td><td>TCur</td></tr>\n";
            string szSess = "";

            // Times are seconds taken modulo 86400, so 30600 formats as 08:30 AM; INSTR matches
            // the judge id anywhere in szJudges.
            sqCom.CommandText = "SELECT TIME_FORMAT(SEC_TO_TIME(mod(llocktime,86400)),'%h:%i %p'), "
                                + "cast(hex(uidheat) AS CHAR), szNotes, szJudges, INSTR(szJudges, ?"
                                + ") > 0,TIME_FORMAT(SEC_TO_TIME(mod(ltime,86400)),'%h:%i %p') FROM dbheat ";
            sqCom.Parameters.AddWithValue("@jid", wJid);
            sqCom.CommandText += "WHERE uidheat<0xFF OR (fRun=1 AND (fflags&" + 128
                + " !=0 OR (uidheat>0x1FFFF AND szJudges!='' and llocktime>0))) ";
            sqCom.CommandText += "ORDER BY wcurses, llocktime, uidheat ASC";

            OdbcDataReader sqRet = sqCom.ExecuteReader();
            string szSchPart = "";
            while (sqRet.Read())
            {
                string time = sqRet.GetString(0);
                string type = sqRet.GetString(1);
                string notes = sqRet.GetString(2);
                string judges = sqRet.GetString(3);

                // A new session flushes a still-pending header and ends any open row with
                // "E.O.S.".
                if (type.Length < 3)       // have a session
                {
                    if (szSchPart != "")
                    {
                        if (szSess.Length > 0)
                        {
                            SchedDiv.InnerHtml += szSess;
                            szSess = "";
                        }
                        SchedDiv.InnerHtml += szSchPart.Replace("TEnd", "E.O.S.");
                    }
                    // The header waits for the judge's first heat, so it is overwritten unseen for
                    // sessions where the judge has none.
                    szSess = szHdr.Replace("Session", notes);
                    szSchPart = "";
                }
                else          // not a session
                {
                    // A heat without this judge closes the open row, using this heat's time as its
                    // end.
                    if (sqRet.GetBoolean(4) == false)           // not for this judge
                    {
                        if (szSchPart != "")                    // not for this judge
                        {
                            szSchPart = szSchPart.Replace("TEnd", time);
                            SchedDiv.InnerHtml += szSchPart;
                            szSchPart = "";
                        }
                    }
                    else if (szSchPart == "")                // for this judge
                    {
                        // Only the first heat of a run opens a row; later consecutive heats for
                        // the judge just extend it.
                        if (szSess.Length > 0)
                        {
                            SchedDiv.InnerHtml += szSess;
                            szSess = "";
                        }

                        // Ids longer than 4 characters get GetEventDesc labels, shorter ones their
                        // notes; TCur takes column 5.
                        string sstr = notes;
                        if (type.Length > 4)
                        {
                            sstr = GetEventDesc(type, sqCom.Connection);
                        }
                        szSchPart = szEvent.Replace("TStart", time).Replace("Event", sstr).Replace("TCur", sqRet.GetString(5));
                    }
                }
            }
            if (szSchPart != "")
            {
                SchedDiv.InnerHtml += szSchPart.Replace("TEnd", "E.O.S.");
            }

            sqRet.Close();
            sqCom.Connection.Close();

            SchedDiv.InnerHtml += "</table><br>*Current time is an indicator of any changes in the schedule." +
                "<br>Check with the chair before adjusting your personal time.";
        }
    }

    /// <summary>
    /// CallerIP must parse as an index into Global.m_rgResponsePad; the stored Response is sent
    /// unbuffered and uncached so writes reach the pad at once.
    /// </summary>
    public class ComPadInit : System.Web.UI.Page
    {
        protected void Page_Load(object sender, EventArgs e)
        {
            try
            {
                int iPad = Int32.Parse(Request.QueryString["CallerIP"]);

                Global.m_rgResponsePad[iPad] = Response;

                Global.m_rgResponsePad[iPad].ContentType = "text/event-stream";
                Global.m_rgResponsePad[iPad].CacheControl = "no-cache";
                Global.m_rgResponsePad[iPad].Buffer = false;

                // maintain the session
                while (Response.IsClientConnected)
                {
                    // Holds the request thread, checking every 91 seconds, so the stored Response
                    // stays live until the pad disconnects; any exception ends the request
                    // silently.
                    System.Threading.Thread.Sleep(91000);
                }
            }
            catch { }    //just eat any exceptions    
        }
    }
}
