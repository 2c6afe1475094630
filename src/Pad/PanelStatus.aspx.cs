/*
 * Tracks judge pads starting and finishing each dance of a heat in evtStatus, and pushes
 * server-sent-event messages ("data: X:...") to status clients stored in Global.m_rgResponseStat.
 * A request with dstamp just deletes that evtStatus row. A start request creates the row with the
 * judge lists or removes the judge from szJudgesStart. A finish request removes the judge from
 * szJudgesFinish; once that list is empty, it sets the dance's bit in dbheat.fRun and sends a
 * recalc message. Each request that does not throw then calls BroadcastPanelStatus. The static
 * fInBC flags are shared by all requests and make a broadcast return at once while another of the
 * same kind is running. One connection per page is opened lazily by GetOpenCon and closed in
 * Page_Unload.
 */
using System;
using System.Collections.Generic;
using System.Web;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;

namespace Onsite_Server.Pad
{
    public class PanelStatus : Page
    {
        /// <summary>
        /// These are static, so they are shared by every request in the application, and a
        /// broadcast that meets a set flag is dropped rather than delayed.
        /// </summary>
        private static bool fInBCRecalc, fInBCEvent, fInBCPanel;
        private System.Data.Odbc.OdbcConnection odbcCon;
        protected HtmlHead Head1;
        protected HtmlForm statform;
        protected HiddenField GoSuccess;

        // Broadcast to Windows applet that brackets need to be recalced
        private void BroadcastRecalcEvent(string szFilt, int iPad)
        {
            if (fInBCRecalc) return;
            fInBCRecalc = true;
            try
            {
                // m_rgiPadCtrl maps a pad number to the slot of its controlling client; 0 means no
                // controller, and nothing is sent. The message looks like "data: C:uidgroup=0xAB".
                int iPadControl = Global.m_rgiPadCtrl[iPad];
                if (iPadControl != 0)
                {
                    if (Global.m_rgResponseStat[iPadControl] != null && Global.m_rgResponseStat[iPadControl].IsClientConnected)
                    {

                        Global.m_rgResponseStat[iPadControl].Write("data: C:" + szFilt + "\n\n");
                        Global.m_rgResponseStat[iPadControl].Flush();
                    }
                }
            }
            catch (Exception ex)
            {
                fInBCRecalc = false;
                Global.WriteSystemLog(ex);
            }
            fInBCRecalc = false;
        }

        // Broadcast a special heat status to all deck captains, change colour on next list
        private void BroadcastEventStatus(string szHeatId)
        {
            if (fInBCEvent) return;
            fInBCEvent = true;
            // This scans slots 1 to 255, and only clients whose preference string contains 'E'
            // receive the heat id. The try sits inside the loop, so one failing client does not
            // stop the rest.
            for (int iStat = 1; iStat < 256; iStat++)
            {
                if (Global.m_rgszStatPref[iStat] != null && Global.m_rgszStatPref[iStat].IndexOf('E') >= 0)
                {
                    try
                    {
                        if (Global.m_rgResponseStat[iStat] != null && Global.m_rgResponseStat[iStat].IsClientConnected)
                        {
                            Global.m_rgResponseStat[iStat].Write("data: E:" + szHeatId + "\n\n");
                            Global.m_rgResponseStat[iStat].Flush();
                        }
                    }
                    catch (Exception ex)
                    {
                        fInBCEvent = false;
                        Global.WriteSystemLog(ex);
                    }
                }
            }

            // The heat is passed to Global.DCUpdate as "active" after the loop, whether or not any
            // client was sent a message.
            Global.DCUpdate("active", szHeatId);

            fInBCEvent = false;
        }

        /// <summary>
        /// Builds one HTML table row for each of the three most recent evtStatus rows (newest
        /// dstamp first).
        /// </summary>
        private string szJudgeActivity()
        {
            string szOut = "";
            System.Data.Odbc.OdbcCommand odbcCommand = new System.Data.Odbc.OdbcCommand(
                  "SELECT cast(concat(wHeat,']</b></td><td width=15px><b>',chDance) as char), szJudgesStart, szJudgesFinish, cast(dstamp as unsigned) FROM evtStatus ORDER BY dstamp DESC LIMIT 3", GetOpenCon());
            System.Data.Odbc.OdbcDataReader odbcDr = odbcCommand.ExecuteReader();
            while (odbcDr.Read())
            {
                // Every judge still in szJudgesFinish (not yet finished) starts as a lime cell,
                // and the loop then turns each judge still in szJudgesStart (not yet started)
                // white. With finish ",1,2,3" and start ",3", judges 1 and 2 are lime, 3 is white,
                // and finished judges have no cell.
                string szTemp = odbcDr.GetString(2).Trim(new char[] { ',' });
                szTemp = "<td style='text-align:center; background-color:Lime'>" + szTemp.Replace(",", "</td><td style='text-align:center; background-color:Lime'>") + "</td><td></td>";
                // A trailing comma is added so every judge ends in one. Each pass takes the text
                // before the first comma and drops through it, so the loop ends when the string is
                // empty. An empty start list leaves "," (length 1), and the loop never runs.
                for (string szLeft = odbcDr.GetString(1).Trim(new char[] { ',' }) + ","; szLeft.Length > 1; szLeft = szLeft.Substring(szLeft.IndexOf(',') + 1))
                {
                    string szJudge = szLeft.Substring(0, szLeft.IndexOf(','));
                    szTemp = szTemp.Replace(":Lime'>" + szJudge, ":White'>" + szJudge);
                }
                // The idtime attribute carries the row's dstamp as an integer.
                szOut += "<tr idtime=" + odbcDr.GetInt64(3) + " szFmtRep><td width=40px style='text-align:center'><b> [" + odbcDr.GetString(0) + "</b></td>" + szTemp + "</tr>";
            }
            return szOut;
        }

        /// <summary>
        /// Has two phases. First, the judge-activity table goes to every client whose preference
        /// contains 'P'. Second, the calling pad's current and next assignment goes to its control
        /// client, if the pad's own slot asks for 'U'.
        /// </summary>
        private void BroadcastPanelStatus(string szMyIp)
        {
            if (fInBCPanel) return;
            fInBCPanel = true;

            // Broadcast Judge Panel Status
            string szOut;
            int iBcIp;
            int iStat = 0;
            try
            {
                szOut = szJudgeActivity();
                // The pad number is left-padded to three digits, so "7" becomes "007"; it parses
                // to 7 and is later prefixed to the U message.
                szMyIp = szMyIp.PadLeft(3, '0');
                iBcIp = int.Parse(szMyIp);
                for (iStat = 1; iStat < 256; iStat++)
                {
                    if (Global.m_rgszStatPref[iStat] != null &&
                        Global.m_rgszStatPref[iStat].IndexOf('P') >= 0 &&
                        Global.m_rgResponseStat[iStat] != null && Global.m_rgResponseStat[iStat].IsClientConnected)
                        Global.m_rgResponseStat[iStat].Write("data: P:" + szOut + "\n\n");
                }
            }
            catch (Exception ex)
            {
                fInBCPanel = false;
                Global.WriteSystemLog(ex);
                return;
            }

            // Broadcast user panel status update
            try
            {
                // A pad number of 0 (as on the dstamp path) skips this phase. Otherwise the pad's
                // own slot is checked for 'U', then mapped through m_rgiPadCtrl to a controller
                // slot that must lie between 1 and 255.
                if (iBcIp != 0 && Global.m_rgszStatPref[iBcIp] != null && Global.m_rgszStatPref[iBcIp].IndexOf('U') >= 0)
                {
                    iBcIp = Global.m_rgiPadCtrl[iBcIp];
                    if (iBcIp > 0 && iBcIp < 256 && Global.m_rgResponseStat[iBcIp] != null)
                    {
                        System.Data.Odbc.OdbcCommand odbcCommand = new System.Data.Odbc.OdbcCommand(
                "SELECT substring(szCurJudge,1,20), szCurHeatLbl, szCurDances, substring(szNextJudge,1,20),  substring(szNextHeatLbl,1,32), szNextDances, iCurDance, iNextDance FROM jpadlist WHERE szPadId='" + int.Parse(szMyIp) + "'", GetOpenCon());
                        System.Data.Odbc.OdbcDataReader odbcDr = odbcCommand.ExecuteReader(System.Data.CommandBehavior.SingleRow);
                        szOut = "";
                        if (odbcDr.Read())
                        {
                            szOut = odbcDr.GetString(0) + " " + odbcDr.GetString(1);
                            // Everything after the first ']' is dropped, so "J1 [12] Open" becomes
                            // "J1 [12] ". If there is no ']', IndexOf returns -1 and the string is
                            // emptied before the space.
                            szOut = szOut.Remove(szOut.IndexOf(']') + 1) + " ";
                            // Shows the letter of the current dance at index iCurDance. For
                            // example, dances "WTF" with iCurDance 1 give "T".
                            if (odbcDr.GetString(2).Length > 0) szOut += " <b>" + odbcDr.GetString(2)[(int)odbcDr.GetInt64(6)] + "</b>";
                            szOut = szOut + "|" + odbcDr.GetString(3);
                            szOut = szOut + "|" + odbcDr.GetString(4);
                            // The next-dance letter is added only when iNextDance is inside the
                            // szNextDances string.
                            if (odbcDr.GetString(5).Length > 0 && odbcDr.GetInt64(7) < odbcDr.GetString(5).Length) szOut += " <b>" + odbcDr.GetString(5)[(int)odbcDr.GetInt64(7)] + "</b>";
                        }
                        if (Global.m_rgResponseStat[iBcIp].IsClientConnected)
                        {
                            // The message is the three-digit pad number followed by "current|next
                            // judge|next heat label", with the dance letters in bold.
                            Global.m_rgResponseStat[iBcIp].Write("data: U:" + szMyIp + szOut + " \n\n");
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                fInBCPanel = false;
                Global.WriteSystemLog(ex);
            }
            fInBCPanel = false;
        }

        /// <summary>
        /// Reuses the page's connection while it is open. Otherwise it closes the stale one, builds
        /// a new one from Global.conEvent, and redirects to the default page if opening fails.
        /// </summary>
        private System.Data.Odbc.OdbcConnection GetOpenCon()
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
                catch (Exception)
                {
                    Response.Redirect("../default.aspx");
                }
            }
            return odbcCon;
        }
        protected void Page_Unload(object sender, EventArgs e)
        {
            if (odbcCon != null)
            {
                odbcCon.Close();
            }

        }

        protected void Page_Load(object sender, EventArgs e)
        {
            try
            {
                string szMyIp = "0";
                System.Data.Odbc.OdbcCommand odbcCommand = new System.Data.Odbc.OdbcCommand("", GetOpenCon());

                // Only this branch binds a parameter. It removes one status row, and the request
                // still ends with the panel broadcast, using pad "0".
                if (Request.QueryString["dstamp"] != null)
                {
                    odbcCommand.CommandText = "DELETE FROM evtstatus WHERE dstamp=?";
                    odbcCommand.Parameters.AddWithValue("@dstamp", Request.QueryString["dstamp"]);
                    odbcCommand.ExecuteNonQuery();
                }
                else
                {
                    string szHeatId = Request.QueryString["uidht"];
                    string szJudgeActivity = Request.QueryString["ijdg"];
                    if (!Skating.IsHexId(szHeatId)) throw new ArgumentException("uidht");
                    // Backslashes and single quotes are doubled so the judge text can sit inside
                    // the quoted SQL literals below.
                    szJudgeActivity = (szJudgeActivity ?? "").Replace("\\", "\\\\").Replace("'", "''");
                    szMyIp = Request.QueryString["szMyIp"];
                    int iDanceNo = int.Parse(Request.QueryString["idnc"]);


                    // Judge is done with a heat, need to update evtStatus, if all done, commit to dbheat fRun and broadcast
                    if ((Request.QueryString["fin"] != null)) // When a judge says FIN
                    {
                        // Delete instances of this judge in the DB
                        odbcCommand.CommandText = "UPDATE evtStatus SET szJudgesFinish=REPLACE(szJudgesFinish,',"
                            + szJudgeActivity + "','') WHERE szHeatId='" + szHeatId + "'  AND iDance=" + iDanceNo;
                        odbcCommand.ExecuteNonQuery();

                        // Get a character count and see if any judges had entries
                        odbcCommand.CommandText = "SELECT length(szJudgesFinish) FROM evtStatus WHERE szHeatId='" + szHeatId + "'  AND iDance=" + iDanceNo;
                        object objResult = odbcCommand.ExecuteScalar();
                        // No row, or an empty finish list, means every judge has finished this
                        // dance.
                        if (objResult == null || objResult.ToString().CompareTo("0") == 0)
                        {
                            // If none, commit to fFlag in EDB and Remove references to this Dance
                            odbcCommand.CommandText = "SELECT cast(hex(uidgroup) as char), length(szDances), frun FROM dbheat WHERE uidheat=0x" + szHeatId;
                            System.Data.Odbc.OdbcDataReader odbcDr1 = odbcCommand.ExecuteReader();
                            odbcDr1.Read();
                            string szGroupId = odbcDr1.GetString(0);
                            UInt32 iMaxDances = (UInt32)odbcDr1.GetInt32(1);
                            // Each dance has its own fRun bit, at iDanceNo+2: dance 0 sets 0x4,
                            // and dance 1 sets 0x8.
                            UInt32 fRun = ((UInt32)odbcDr1.GetInt32(2)) | ((UInt32)(1 << (iDanceNo + 2)));
                            odbcDr1.Close();

                            string WhereClause = "uidheat=0x" + szHeatId; // Default to this Heat
                            // A hex uidgroup of "0" means the heat is not grouped. Otherwise every
                            // heat in the group gets the same fRun.
                            if (szGroupId.CompareTo("0") != 0)
                            {
                                WhereClause = "uidgroup=0x" + szGroupId; //Group Heat
                            }

                            // When Global.fAuto1D() is on and the heat has a single dance, bit 0x2
                            // is also set.
                            if (Global.fAuto1D() && iMaxDances == 1)
                            {
                                fRun = fRun | 0x2;
                            }

                            odbcCommand.CommandText = "UPDATE dbheat SET fRun=" + fRun + " WHERE " + WhereClause;
                            Global.ExecuteNonQuery(odbcCommand);

                            // The status row is removed before the recalc broadcast, which sends
                            // the same WHERE filter to the pad's controller.
                            odbcCommand.CommandText = "DELETE FROM evtStatus WHERE szHeatId='" + szHeatId + "'  AND iDance=" + iDanceNo;
                            odbcCommand.ExecuteNonQuery();
                            BroadcastRecalcEvent(WhereClause, int.Parse(szMyIp));
                        }
                        // This is set on every finish request, including those where other judges
                        // are still outstanding.
                        GoSuccess.Value = "1";
                    }
                    else  //When a judge starts tabulating, start effort to get result back
                    {
                        // Pad the marks with 0 up to one mark per judge and dance
                        odbcCommand.CommandText = "UPDATE dbentry, dbheat SET adjmarks=concat(adjmarks, REPEAT('0',(" + Global.cJudges() + "*length(szdances))-length(adjmarks))) " +
                        "WHERE uidheat=0x" + szHeatId + " AND (uidht=uidheat OR uidgp=uidgroup) AND LENGTH(adjmarks)<(" + Global.cJudges() + "*length(szdances))";
                        Global.ExecuteNonQuery(odbcCommand);


                        // ExecuteNonQuery returns 0 when INSERT IGNORE adds nothing.
                        odbcCommand.CommandText = "INSERT IGNORE INTO evtStatus (szHeatId,iDance) VALUES ('" + szHeatId + "'," + iDanceNo + ")";
                        if (odbcCommand.ExecuteNonQuery() == 0) // A row existed, remove the judge's number
                        {
                            odbcCommand.CommandText = "UPDATE evtStatus SET szJudgesStart=REPLACE(szJudgesStart,',"
                                    + szJudgeActivity + "','') WHERE szHeatId='" + szHeatId + "'  AND iDance=" + iDanceNo;
                            odbcCommand.ExecuteNonQuery();

                            odbcCommand.CommandText = "SELECT length(szJudgesStart) FROM evtStatus WHERE szHeatId='" + szHeatId + "'  AND iDance=" + iDanceNo;
                            // An empty start list means every listed judge has now started this
                            // dance.
                            if (odbcCommand.ExecuteScalar().ToString().CompareTo("0") == 0)  //Clear both judges list to 0 so that the event can come on again
                            {
                                //Reset Heat's frun
                                odbcCommand.CommandText = "UPDATE dbheat SET frun=frun&0xFFF";
                                Global.ExecuteNonQuery(odbcCommand);

                                //Update judge timestamp
                                odbcCommand.CommandText = "SELECT cast(hex(uidgroup) as char) FROM dbheat WHERE uidheat=0x" + szHeatId;
                                string strClearTime = "";
                                // Only dance 0 also stamps stime and ltime, using
                                // time_to_sec(now()), which is seconds since midnight.
                                if (iDanceNo == 0)
                                {
                                    //Update judge timestamp
                                    strClearTime = ", stime=time_to_sec(now()), ltime=time_to_sec(now())";
                                }
                                string szGroupId = odbcCommand.ExecuteScalar().ToString();
                                if (szGroupId.CompareTo("0") != 0)
                                {
                                    odbcCommand.CommandText = "UPDATE dbheat SET fRun=fRun|0x1000" + strClearTime + " WHERE uidgroup=0x" + szGroupId;
                                }
                                else
                                {
                                    odbcCommand.CommandText = "UPDATE dbheat SET fRun=fRun|0x1000" + strClearTime + "  WHERE uidheat=0x" + szHeatId;
                                }
                                Global.ExecuteNonQuery(odbcCommand);

                                // Broadcast special event change status
                                BroadcastEventStatus("0x" + szHeatId);

                                //Remind Live Sentinal to check brackets for inclusion
                                Global.LiveSentinalProcess();
                            }
                        }
                        else // new row was inserted, get the current and next dance strings and prep the output
                        {
                            // SQL SUBSTRING is 1-based, so dance 0 reads the first letter of
                            // szDances.
                            odbcCommand.CommandText = "SELECT SUBSTRING(szDances," + (iDanceNo + 1) + ",1),cast(wheatno as char) FROM dbheat WHERE uidheat=0x" + szHeatId;
                            string szChDance = "";
                            string szWHeat = "0";
                            System.Data.Odbc.OdbcDataReader odbcDr = odbcCommand.ExecuteReader();
                            if (odbcDr.Read())
                            {
                                szChDance = odbcDr.GetString(0);
                                szWHeat = odbcDr.GetString(1);
                            }
                            odbcDr.Close();
                            //Set the Dance Letter and the heat for reference
                            odbcCommand.CommandText = "UPDATE evtStatus set chDance='" + szChDance + "', wheat=" + szWHeat + " WHERE szHeatId='" + szHeatId + "' and iDance=" + iDanceNo;
                            odbcCommand.ExecuteNonQuery();
                            // This joins the event database's dbheat. szJudgesFinish becomes ","
                            // plus the heat's judge list with spaces removed, so "1, 2, 3" becomes
                            // ",1,2,3". szJudgesStart is set to a REPLACE of szJudgesFinish
                            // without this judge.
                            odbcCommand.CommandText = "UPDATE evtStatus,"+ Global.szEvt()+".dbheat SET szJudgesFinish=concat(',',REPLACE(szJudges,' ','')), szJudgesStart=REPLACE(szJudgesFinish,',"
                                + szJudgeActivity + "','') WHERE szHeatId='" + szHeatId + "'  AND iDance=" + iDanceNo + " AND uidheat=0x" + szHeatId;
                            odbcCommand.ExecuteNonQuery();
                        }
                    }
                }
                // Runs after every branch. A pad number that is not numeric makes it throw, and
                // the catch below logs it.
                BroadcastPanelStatus(szMyIp);
            }
            catch (System.Exception ex)
            {
                Global.WriteSystemLog(ex);
            }
        }
    }
}
