/*
 * Serves the pad-list page for an event's judging pads, kept in the jpadlist table. Each request
 * first runs any command posted in the EventTgt and EventArg form fields. These commands add or
 * remove pads, assign judges and set the next heat, then re-sort the table. It then renders every
 * pad as a table row, followed by an add row. SetNextEvent and PadNextEvent use the connection
 * that Page_Load opens through GetOpenCon, so they must only run after that call. Changes are
 * pushed to the pads through Global.SendPadMessage, either to one pad or to 999 for all of them.
 */
using System;
using System.Data;
using System.Text;
using System.Drawing;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Collections.Generic;
using System.Data.Odbc;
using System.Text.RegularExpressions;

namespace Onsite_Server.Controler
{
    public partial class Padlist : System.Web.UI.Page
    {
        /// <summary>
        /// One connection per page instance, shared by every method here. GetOpenCon creates and
        /// opens it, and Page_Unload closes it.
        /// </summary>
        private OdbcConnection odbcCon;

        /// <summary>
        /// Returns the cached connection when it is already open; otherwise it closes any stale one
        /// and opens a fresh one from Global.conEvent. If the open fails, the browser is redirected
        /// to the default page instead of getting an error.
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

        /// <summary>
        /// Closes the shared connection at the end of the request, whether or not a command or the
        /// rendering failed.
        /// </summary>
        protected void Page_Unload(object sender, EventArgs e)
        {
            if (odbcCon != null) odbcCon.Close();
        }

        /// <summary>
        /// Accepts only hex digits and throws FormatException on anything else. An empty string
        /// passes. Callers ignore the return value and use the check as a guard before splicing the
        /// id after "0x" in SQL.
        /// </summary>
        private static string HexId(string s)
        {
            foreach (char c in s)
            {
                if (!Uri.IsHexDigit(c)) throw new FormatException("Invalid heat id");
            }
            return s;
        }

        /// <summary>
        /// Writes the heat given by uidheat as the next event for every pad whose next judge sits
        /// on that heat, then tells all pads to refresh. A negative iDance means: pick the first
        /// dance not yet flagged as run. Any exception is written to the system log and not
        /// rethrown.
        /// </summary>
        protected void SetNextEvent(string uidheat, int iDance)
        {
            try
            {
                OdbcCommand cmd = new OdbcCommand("", odbcCon);
                OdbcCommand Upd = new OdbcCommand("", odbcCon);
                OdbcDataReader rdr;
                long fl;

                HexId(uidheat);

                //check for name
                if (uidheat.Length < 5)
                {
                    // Ids shorter than 5 hex digits take this reduced query. It yields only the
                    // judges, an empty label and dances, a dance mask of 0 and a floor of 0.
                    cmd.CommandText = "SELECT szJudges, '', '', 0, hex(uidheat), 0 FROM dbheat WHERE uidheat=0x" + uidheat;
                }
                else
                {
                    // Extracts the 3-bit field in bits 20–22 of fflags. The group id is returned
                    // only when that field is nonzero, so "0" means the heat is handled on its
                    // own. For example, fflags 0x00300000 gives 3, so the group id comes back.
                    cmd.CommandText = "SELECT if(((fflags>>20)&0x7)!=0,uidgroup,0) FROM dbheat WHERE uidheat=0x" + uidheat;
                    string grp = cmd.ExecuteScalar().ToString();
                    if (grp != "0")
                    {
                        // For a grouped heat, every heat in the group is selected, so each row can
                        // update the pads of its own judges.
                        cmd.CommandText =
                            "SELECT distinct(szJudges), "+
                            "cast(concat('[',cast(wHeatNo as char),'] ') as char), szDances, (fRun&0xFFF)>>2, hex(uidheat), (fflags>>20)&0x7 "+ 
                            "FROM dbheat WHERE uidgroup=" + grp;
                    }
                    else
                    {
                        cmd.CommandText =
                            "SELECT szJudges, "+
                            "cast(concat('[',cast(wHeatNo as char),'] ') as char), szDances, (fRun&0xFFF)>>2, hex(uidheat), (fflags>>20)&0x7 "+ 
                            "FROM dbheat WHERE uidheat=0x" + uidheat;
                    }
                }
                // Columns read below: 0 judges, 1 "[heatno] " prefix, 2 dances, 3 run mask, 4 hex
                // heat id, 5 floor field.
                rdr = cmd.ExecuteReader();
                while (rdr.Read())
                {
                    // uidheat is replaced by each row's own hex id, so in a group every pad gets
                    // the id of the heat it actually judges.
                    uidheat = rdr.GetString(4); 
                    string label = rdr.GetString(1) + Onsite_Server.Global.GetEventDesc(uidheat, true, false);
                    string dance = rdr.GetString(2);
                    string Judge = rdr.GetString(0);
                    // This 3-bit field from fflags is what gets stored in the pad's iFloor.
                    fl = rdr.GetInt64(5);

                    // Only the first row scans. Once iDance is set it is no longer negative, so
                    // later rows of a group reuse the dance index found for the first row.
                    if (iDance < 0)
                    {
                        // Scan for the first dance not yet flagged
                        uint dances = Convert.ToUInt32(rdr.GetValue(3));
                        // The mask is fRun's low 12 bits shifted right by 2, so bit i marks dance
                        // i. For example, fRun 0x1C gives mask 0x7: bits 0–2 are set and iDance
                        // stops at 3.
                        iDance = 0;
                        while (((dances >> iDance) & 0x1) != 0) iDance++;
                    }

                    Upd.Parameters.Clear();
                    // A judges string of 2 characters or fewer counts as blank. Otherwise it is
                    // spliced as-is into the IN (...) list, so it has to be text that SQL accepts
                    // as a list of judge numbers.
                    if (Judge.Length > 2)
                    {
                        // Non-blank 
                        Upd.CommandText = "UPDATE jpadlist "
                        + "SET szNextHeatId=?, "
                        + "szNextHeatLbl=?, "
                        + "szNextDances=?, "
                        + "iNextDance=" + iDance + ", "
                        + "iFloor=" + fl + " "
                        + "WHERE iNextJudge IN (" + Judge + ")";
                        // Parameters are positional for ODBC, so these three must be added in the
                        // same order as the ? marks above.
                        Upd.Parameters.AddWithValue("szNextHeatId", uidheat);
                        Upd.Parameters.AddWithValue("szNextHeatLbl", label);
                        Upd.Parameters.AddWithValue("szNextDances", dance);
                        Upd.ExecuteNonQuery();
                    }
                    else
                    {
                        // Blank entry
                        Upd.CommandText = "UPDATE jpadlist "
                        + "SET szNextHeatId='0', szNextHeatLbl='', szNextDances=' ', iFloor=0 "
                        + "WHERE iCurJudge=0 AND iNextJudge=0";
                        // For a blank judge list, only pads with no current and no next judge are
                        // cleared.
                        Upd.ExecuteNonQuery();
                    }
                }
                // The reader is closed before the broadcast. On an exception it stays open until
                // the connection is closed at unload.
                rdr.Close();

                // Notify all the pads that a change happened
                Onsite_Server.Global.SendPadMessage(999, "1");
            }
            catch (Exception ex)
            {
                Onsite_Server.Global.WriteSystemLog(ex);
            }
        }

        /// <summary>
        /// Sets or clears the next event on a single pad, then notifies only that pad. uidheat "0"
        /// clears the pad's next heat, label, dances and dance index. Errors are logged, not
        /// rethrown.
        /// </summary>
        protected void PadNextEvent(string iPad, string uidheat, int iDance)
        {
            try
            {
                OdbcCommand cmd = new OdbcCommand("", odbcCon);

                if (uidheat == "0")
                {
                   // Blank entry, clear all
                   cmd.CommandText = "UPDATE jpadlist "
                   + "SET szNextHeatId='0', szNextHeatLbl='', szNextDances='', iNextDance=0 "
                   + "WHERE szPadId=?";
                   // iPad is a pad id string. A null becomes an empty string, which matches no pad
                   // row.
                   cmd.Parameters.AddWithValue("szPadId", iPad ?? "");
                }
                else
                {
                    // Same short-id split as in SetNextEvent. Short ids use szNotes as the label
                    // and an empty dance list.
                    HexId(uidheat);
                    //check for name
                    if (uidheat.Length < 5)
                    {
                        cmd.CommandText = "SELECT szNotes, '',szJudges,0 FROM dbheat WHERE uidheat=0x" + uidheat;
                    }
                    else
                    {
                        // The ? inside concat receives the event description, so the label reads
                        // "[heatno] description".
                        cmd.CommandText =
                         "SELECT "+
                         " cast(concat('[',cast(wHeatNo as char),'] ',?) as char), szDances ,szJudges, (fRun&0xFFF)>>2 "+
                         "FROM dbheat "+
                         "WHERE uidheat=0x" + uidheat;
                        cmd.Parameters.AddWithValue("szDesc", Onsite_Server.Global.GetEventDesc(uidheat, true, false) ?? "");
                    }

                    OdbcDataReader rdr = cmd.ExecuteReader();

                    if (rdr.Read())
                    {
                        string label = rdr.GetString(0);
                        string dance = rdr.GetString(1) ?? "";

                        // Same scan as in SetNextEvent. Column 3 is the (fRun&0xFFF)>>2 mask, and
                        // the first clear bit gives the dance index.
                        if (iDance < 0)
                        {
                            // Scan for the first dance not yet flagged
                            uint dnc = (uint)rdr.GetInt64(3);
                            iDance = 0;
                            while (((dnc >> iDance) & 0x1) != 0) iDance++;
                        }

                        // The same command object is reused for the update. Its parameters are
                        // cleared so the description parameter from the SELECT isn't bound to the
                        // first ? of the UPDATE.
                        cmd.Parameters.Clear();
                        cmd.CommandText = "UPDATE jpadlist "
                        + "SET szNextHeatId=?, "
                        + "szNextHeatLbl=?, "
                        + "szNextDances=?, "
                        + "iNextDance=" + iDance + " "
                        + "WHERE szPadId=?";
                        cmd.Parameters.AddWithValue("szNextHeatId", uidheat);
                        cmd.Parameters.AddWithValue("szNextHeatLbl", label);
                        cmd.Parameters.AddWithValue("szNextDances", dance);
                        cmd.Parameters.AddWithValue("szPadId", iPad ?? "");
                    }
                    // The reader is closed before the update runs on the same connection.
                    rdr.Close();
                }
                // Runs either the clearing UPDATE built above or the per-pad UPDATE prepared
                // inside the read branch.
                cmd.ExecuteNonQuery();

                // Notify just the pad
                Onsite_Server.Global.SendPadMessage(Int32.Parse(iPad), "1");
            }
            catch (Exception ex)
            {
                Onsite_Server.Global.WriteSystemLog(ex);
            }
        }

        /// <summary>
        /// Runs the posted command, if any, then rebuilds tblPadList from jpadlist. Everything is
        /// inside one try block, so any exception stops the rest of the page build and is only
        /// logged.
        /// </summary>
        protected void Page_Load(object sender, EventArgs e)
        {
            try
            {
                OdbcConnection Conn = GetOpenCon();

                // Build a list of the active pads.  Each pad contains the current activity judge and event
                // as well as a place to specify the next activity judge and event.

                tblPadList.Attributes.Add("cellpadding", "2px");
                tblPadList.Attributes.Add("cellspacing", "0px");

                Color Even = Color.White;
                Color Odd = Color.FromArgb(221, 221, 221);
                // BGND starts at Odd because each row flips it before use, so the first data row
                // is white.
                Color BGND = Odd;

                // Build header
                TableHeaderRow thr = new TableHeaderRow();
                TableHeaderCell thc;

                OdbcCommand cmd = new OdbcCommand("", Conn);

                /* Track most recent pad to ping judge
                 * this is used if the judge failed to ping in response
                 * to the next event being communicated to the pad
                 * */
                string raddr = Request.ServerVariables["REMOTE_ADDR"];
                // Keeps only the text after the last dot of the client address. For an address
                // ending in ".42", irad becomes 42. An address with no dot keeps the whole string,
                // its parse fails, and irad stays 0.
                raddr = raddr.Substring(raddr.LastIndexOf('.') + 1);
                int irad = 0;
                try
                {
                    // The leading "0" makes an empty remainder parse as 0 instead of throwing.
                    irad = Int32.Parse("0" + raddr);
                }
                catch { }

                if (Request.Form["EventTgt"] != null && (Request.Form["EventTgt"].ToString().Length > 0) )
                {
                    // We saw an update command, parse it
                    string szTgt = Request.Form["EventTgt"].ToString();
                    string szArg = Request.Form["EventArg"];
                    string szSQL = "";
                    
                    bool pingall = false;
                    // Both hidden fields are blanked so the re-rendered page doesn't resubmit the
                    // same command on its next post.
                    EventTgt.Value = "";
                    EventArg.Value = "";

                    if (szTgt.CompareTo("SetNextEvent") == 0)
                    {
                        // The argument is "heatid,dance". For example, "1A2B3,-1" sets heat 1A2B3
                        // with automatic dance selection. If the comma is missing, Substring
                        // throws, and the outer catch ends the page build.
                        SetNextEvent(szArg.Substring(0, szArg.IndexOf(',')),
                           Int32.Parse(szArg.Substring(szArg.IndexOf(',') + 1)));
                        szSQL = "";
                    }
                    else if (szTgt.CompareTo("PadNextEvent") == 0)
                    {
                        // The argument is "pad,heatid,dance", for example "101,1A2B3,2". The pad
                        // is split off first, and the rest is parsed like a SetNextEvent argument.
                        string iPad = szArg.Substring(0, szArg.IndexOf(','));
                        szArg = szArg.Substring(szArg.IndexOf(',') + 1);
                        PadNextEvent(iPad,
                        szArg.Substring(0, szArg.IndexOf(',')), 
                              Int32.Parse(szArg.Substring(szArg.IndexOf(',') + 1)));
                        szSQL = "";
                    }
                    else if (szTgt.CompareTo("RemovePad") == 0)
                    {
                        // INSERT/DELETE IGNORE is MySQL syntax that suppresses errors such as a
                        // missing row or a duplicate key.
                        szSQL = "DELETE IGNORE FROM jpadlist WHERE szpadid=?";
                        cmd.Parameters.AddWithValue("szPadId", szArg ?? "");
                        // Drops the pad's open response channel and control slot in Global. A
                        // non-numeric id, an out-of-range index or a null entry is swallowed, so
                        // the DELETE below still runs.
                        try
                        {
                            int TgtPad = Int32.Parse(szArg);
                            Onsite_Server.Global.m_rgResponsePad[TgtPad].Close();
                            Onsite_Server.Global.m_rgResponsePad[TgtPad] = null;
                            Onsite_Server.Global.m_rgiPadCtrl[TgtPad] = 0;
                        }
                        catch
                        { }
                    }
                    else if (szTgt.CompareTo("ChangeFloor") == 0)
                    {
                         //This only changes to 0
                         szSQL = "UPDATE jpadlist SET iFloor=0 WHERE szPadId=?";
                         cmd.Parameters.AddWithValue("szPadId", szArg ?? "");
                    }
                    else if (szTgt.CompareTo("AddPad") == 0)
                    {
                        // Adding an existing pad id is silently skipped because of IGNORE.
                        szSQL = "INSERT IGNORE INTO jpadlist (szPadId) VALUES (?)";
                        cmd.Parameters.AddWithValue("szPadId", szArg ?? "");
                    }
                    else if (szTgt.CompareTo("ClearPadList") == 0)
                    {
                        // Clears the next judge on every pad. pingall makes the shared tail
                        // broadcast a refresh to all pads.
                        szSQL = "UPDATE jpadlist SET iNextJudge=0, szNextJudge='' ";
                        pingall = true;
                    }
                    else if (szTgt.CompareTo("ClearEventList") == 0)
                    {
                        szSQL = "UPDATE jpadlist SET szNextHeatId='', szNextDances='', iNextDance=0, szNextHeatLbl='', iFloor=0 ";
                        pingall = true;
                    }
                    else if (szTgt.CompareTo("AllPadsToIntro") == 0)
                    {
                        // For each pad, the next judge becomes the current judge when one is set
                        // and differs from the default; otherwise it becomes the default. With
                        // current 7 and default 3, next is 7. With current 0 or 3, next is 3.
                        // Current and next heats are emptied.
                        cmd.CommandText =
                            "UPDATE jpadlist " +
                            "SET szCurHeatId='0', szCurHeatLbl='', icurDance=0, szCurDances='', " +
                            " iNextJudge = if(icurjudge!=0 AND icurjudge!=idefjudge,icurjudge,idefjudge), "+
                            " szNextJudge= if(icurjudge!=0 AND icurjudge!=idefjudge,szcurjudge,szdefjudge), " +
                            " iCurJudge=0, szCurJudge='', " +
                            " szNextHeatId='', szNextDances='', iNextDance=0, szNextHeatLbl='' ";
                        cmd.ExecuteNonQuery();

                        // Every row of evtstatus is removed. szSQL stays empty, so the shared
                        // re-sort and broadcast below are skipped, and this branch sends its own
                        // message "3".
                        cmd.CommandText = "DELETE FROM evtstatus";
                        cmd.ExecuteNonQuery();

                        // Notify all the pads that a change happened
                        Onsite_Server.Global.SendPadMessage(999, "3");
                    }
                    else if (szTgt.CompareTo("DefaultAssign") == 0)
                    {
                        //This only changes to default
                        szSQL = "UPDATE jpadlist SET iNextJudge=iDefJudge, szNextJudge=szDefJudge WHERE szPadId=?";
                        cmd.Parameters.AddWithValue("szPadId", szArg ?? "");
                    }
                    else if (szTgt.CompareTo("AssignDefPad") == 0)
                    {
                        szSQL = "";
                        // S saves the next judges as defaults, C clears the defaults, and R copies
                        // the defaults back to next. Any other letter leaves szSQL empty, so
                        // nothing is written.
                        switch (szArg)
                        {
                            case "S":  //Save all                               
                                szSQL = "UPDATE jpadlist SET iDefJudge=iNextJudge, szDefJudge=szNextJudge";
                                break;
                            case "C":  //Clear back to Unassigned
                                szSQL = "UPDATE jpadlist SET iDefJudge=0, szDefJudge=''";
                                break;
                            case "R":  //Restore last defaults
                                szSQL = "UPDATE jpadlist SET iNextJudge=iDefJudge, szNextJudge=szDefJudge";
                                break;
                            case "A":  //Auto-assign "name/padxxx format sorts the judge names (Padxxx do not exist...)
                                cmd.CommandText = "SELECT count(*) FROM jpadlist WHERE iNextJudge!=0";
                                // Auto-assign only runs when no pad has a next judge, so it never
                                // overwrites an assignment in progress.
                                if (Int32.Parse(cmd.ExecuteScalar().ToString()) == 0)
                                {
                                    // Sort the pads and filter off any unassigned judges (wjid==0)
                                    cmd.CommandText = "ALTER TABLE jpadlist ORDER BY szPadID";
                                    cmd.ExecuteNonQuery();

                                    OdbcDataReader rdr = new OdbcCommand("", Conn)
                                     { CommandText = "SELECT wjid, szlast FROM dbofficial WHERE wjid!=0 ORDER BY wjid" }.ExecuteReader();
                                    while (rdr.Read())
                                    {
                                        cmd.Parameters.Clear();
                                        // Each official fills exactly one pad still at
                                        // iDefJudge=0. Officials beyond the number of pads update
                                        // nothing. Official 4 gets a label of "4) " followed by
                                        // their last name.
                                        cmd.CommandText = "UPDATE jpadlist SET iDefJudge=" + rdr.GetInt32(0) + ", " +
                                            "szDefJudge=? " + "WHERE iDefJudge=0 LIMIT 1";
                                        cmd.Parameters.AddWithValue("szDefJudge", rdr.GetInt32(0) + ") " + rdr.GetString(1));
                                        cmd.ExecuteNonQuery();
                                    }
                                    rdr.Close();

                                    // Copy the auto-assign back to the next records
                                    szSQL = "UPDATE jpadlist SET iNextJudge=iDefJudge, szNextJudge=szDefJudge";

                                    cmd.Parameters.Clear();
                                }
                                break;
                        }
                        // pingall is set for every AssignDefPad letter, but a broadcast only
                        // happens when szSQL is non-empty.
                        pingall = true;
                    }
                    else if (szTgt.CompareTo("AssignPadJudge") == 0)
                    {
                        //This only changes to the indicated judge: the judge picked for the pad, or its next one made live
                        string szSet = szArg.Remove(szArg.IndexOf(" WHERE szPadID="));
                        // The argument is "<set clause> WHERE szPadID='<id>'". The offset 9 skips
                        // "szPadID=" plus the opening quote. For example, "iNextJudge=5,
                        // szNextJudge='5) Name' WHERE szPadID='101'" yields set "iNextJudge=5,
                        // szNextJudge='5) Name'" and pad "101".
                        szArg = szArg.Substring(szArg.IndexOf("szPadID=") + 9).Replace("'", "");
                        // Only two set clauses are accepted: this judge-pick form, with a numeric
                        // id and a quoted label, and the exact promote-next-to-current clause
                        // below. Any other text writes nothing.
                        Match mPick = Regex.Match(szSet, "^iNextJudge=([0-9]+), szNextJudge='(.*)'$");
                        if (mPick.Success)
                        {
                            szSQL = "UPDATE jpadlist SET iNextJudge=" + mPick.Groups[1].Value + ", szNextJudge=? WHERE szPadID=?";
                            // The label arrives SQL-quoted, so doubled quotes are turned back into
                            // single ones before being bound as a parameter.
                            cmd.Parameters.AddWithValue("szNextJudge", mPick.Groups[2].Value.Replace("''", "'"));
                            cmd.Parameters.AddWithValue("szPadID", szArg);
                        }
                        else if (szSet == "iCurJudge=iNextJudge, szCurJudge=szNextJudge, szCurHeatId=szNextHeatId, szCurHeatLbl=szNextHeatLbl, szCurDances=szNextDances, iCurDance=iNextDance")
                        {
                            szSQL = "UPDATE jpadlist SET " + szSet + " WHERE szPadID=?";
                            cmd.Parameters.AddWithValue("szPadID", szArg);
                        }
                        // The pad is pinged even when the clause matched neither form. A
                        // non-numeric pad id throws and ends the page build.
                        Onsite_Server.Global.SendPadMessage(Int32.Parse(szArg.Replace("'", "")), "1");
                    }
                    else if (szTgt.CompareTo("ClearPadAssn") == 0)
                    {
                        //This only changes to the next indicated judge
                        cmd.CommandText =
                            "UPDATE jpadlist " +
                            "SET szCurHeatId='0', szCurHeatLbl='', icurDance=0, szCurDances='', " +
                            " iNextJudge = if(icurjudge!=0 AND icurjudge!=idefjudge,icurjudge,idefjudge), "+
                            " szNextJudge= if(icurjudge!=0 AND icurjudge!=idefjudge,szcurjudge,szdefjudge), " +
                            " iCurJudge=0, szCurJudge='', " +
                            " szNextHeatId='', szNextDances='', iNextDance=0, szNextHeatLbl='' WHERE szPadId=?";
                        cmd.Parameters.AddWithValue("szPadId", szArg ?? "");
                        cmd.ExecuteNonQuery();
                        cmd.Parameters.Clear();
                        // The pad gets message "3", the same one AllPadsToIntro sends to all pads.
                        // The update has already run before this parse.
                        Onsite_Server.Global.SendPadMessage(Int32.Parse(szArg.Replace("'", "`")), "3");
                    }

                    // Every command that left a statement in szSQL runs it, then re-sorts the
                    // table physically by pad id. Branches that did their own work set szSQL to ""
                    // and skip this.
                    if (szSQL != "")
                    {
                        cmd.CommandText = szSQL;
                        cmd.ExecuteNonQuery();
                        cmd.Parameters.Clear();
                        cmd.CommandText = "ALTER TABLE jpadlist ORDER BY szPadId";
                        cmd.ExecuteNonQuery();
                        if (pingall)
                        {
                            // Notify all the pads that a change happened
                            Onsite_Server.Global.SendPadMessage(999, "1");
                        }
                    }
                }

                // Header row deails
                thc = new TableHeaderCell();
                // The header has five cells. "Next Event" spans two columns, for six columns in
                // all, which the data rows and the add row match.
                thc.Width = 36;
                thc.Text = "Pad";
                thc.BorderStyle = BorderStyle.Solid;
                thc.BorderWidth = 1;
                thc.Style.Add("cursor", "pointer");
                thc.Attributes.Add("onclick", "window.location.reload()");
                thr.Cells.Add(thc);

                thc = new TableHeaderCell();
                thc.Width = 25;
                thc.Text = "S";
                thc.BorderStyle = BorderStyle.Solid;
                thc.BorderWidth = 1;
                thc.Style.Add("cursor", "pointer");
                // The S header calls PadCheck with 999, the same all-pads id used by
                // SendPadMessage.
                thc.Attributes.Add("onclick", "PadCheck(999)");
                thr.Cells.Add(thc);

                thc = new TableHeaderCell();
                thc.Width = 150;
                thc.Text = "Current Activity";
                thc.BorderStyle = BorderStyle.Solid;
                thc.BorderWidth = 1;
                thc.Style.Add("cursor", "pointer");
                thc.Attributes.Add("onclick", "menuShow('menuCurrent')");
                thr.Cells.Add(thc);

                thc = new TableHeaderCell();
                thc.Width = 105;
                thc.Text = "Judge";
                thc.BorderStyle = BorderStyle.Solid;
                thc.BorderWidth = 1;
                thc.Style.Add("cursor", "pointer");
                thc.Attributes.Add("onclick", "menuShow('menuJudges')");
                thr.Cells.Add(thc);

                thc = new TableHeaderCell();
                thc.Width = 212;
                thc.ColumnSpan = 2;
                thc.Text = "Next Event";
                thc.BorderStyle = BorderStyle.Solid;
                thc.BorderWidth = 1;
                thc.Style.Add("cursor", "pointer");
                thc.Attributes.Add("onclick", "menuShow('menuNext')");
                thr.Cells.Add(thc);

                tblPadList.Rows.Add(thr);

                string pad = "";
                string drow = "";

                // The next judge label is cut to 20 characters with its first 3 in bold. Rows are
                // ordered by floor, then pad id.
                cmd.CommandText = 
                    "SELECT szPadId, iCurJudge,  substring(szCurJudge,1,20), szCurHeatId, szCurHeatLbl, szCurDances, "+
                    "iNextJudge, concat('<b>',substring(szNextJudge,1,3),'</b>',substring(szNextJudge,4,17)), szNextHeatId, "+
                    "substring(szNextHeatLbl,1,32), szNextDances, iFloor, iCurDance, iNextDance "+
                    "FROM jpadlist order by iFloor, szPadId";

                OdbcDataReader rdr1 = cmd.ExecuteReader();
                drow = "";
                int nrow = 0;
                while ( rdr1.Read() )
                {
                    TableRow tr = new TableRow();
                    // Alternates the row colour by flipping BGND between the two shades.
                    if (BGND == Odd)
                    {
                        BGND = Even;
                    }
                    else
                    {
                        BGND = Odd;
                    }

                    tr.BackColor = BGND;
                    nrow++;

                    TableCell tc = new TableCell();
                    drow = tc.Text = rdr1.GetString(0);
                    tc.BorderStyle = BorderStyle.Solid;
                    tc.BorderWidth = 1;
                    tc.Style.Add("cursor", "pointer");
                    // drow is placed unquoted into the script call, so pad ids are expected to be
                    // numeric.
                    tc.Attributes.Add("onclick", "menuShowPad(" + drow + "," + nrow + ")");
                    tc.HorizontalAlign = HorizontalAlign.Center;
                    tr.Cells.Add(tc);

                    // Save the ID number
                    Onsite_Server.Global.m_rgiPadCtrl[Int32.Parse(drow)] = irad;

                    tc = new TableCell();
                    tc.HorizontalAlign = HorizontalAlign.Center;
                    tc.Text = rdr1.GetByte(11) + "";
                    // Cell ids use the pad id padded to 3 digits, so pad 7 gets S007, CA007, NJ007
                    // and NH007.
                    tc.ID = "S" + drow.PadLeft(3,'0');
                    tc.BorderStyle = BorderStyle.Solid;
                    tc.BorderWidth = 1;
                    tc.Style.Add("cursor", "pointer");
                    tc.Attributes.Add("onclick", "PadCheck('" + drow.PadLeft(3, '0') + "')");
                    tr.Cells.Add(tc);

                    tc = new TableCell();
                    // Joins the current judge and heat label, then keeps text only up to the first
                    // ']'. For example, "[12] Waltz" keeps "[12]". Without a ']', Remove(0) leaves
                    // just a space.
                    pad = rdr1.GetString(2) + " " + rdr1.GetString(4);
                    pad = pad.Remove(pad.IndexOf(']')+1) + " ";
                    tc.Text = pad;
                    tc.ID = "CA" + drow.PadLeft(3,'0');
                    // Adds the current dance letter in bold when iCurDance is within szCurDances.
                    // For example, dances "ABC" with index 1 shows " <b>B</b>".
                    if (rdr1.GetString(5).Length > rdr1.GetInt64(12))
                        tc.Text += " <b>" + rdr1.GetString(5)[(int)rdr1.GetInt64(12)] + "</b>";
                    tc.Attributes.Add("abbr", rdr1.GetInt32(1) + "");  // Judge
                    tc.BorderStyle = BorderStyle.Solid;
                    tc.BorderWidth = 1;
                    tr.Cells.Add(tc);

                    tc = new TableCell();
                    tc.BorderStyle = BorderStyle.Solid;
                    tc.BorderWidth = 1;
                    tc.Style.Add("cursor", "pointer");
                    tc.ID = "NJ" + drow.PadLeft(3, '0');
                    tc.Text = rdr1.GetString(7);
                    tc.Attributes.Add("abbr", rdr1.GetInt32(6) + "");  // Judge
                    tc.Attributes.Add("onclick", "AssignPadJudge(" + drow + ")");
                    tr.Cells.Add(tc);

                    tc = new TableCell();
                    tc.Width = 195;
                    // The abbr attribute carries the next heat id, which the click handlers can
                    // read from the cell.
                    tc.Attributes.Add("abbr", rdr1.GetString(8));  // Heat ID
                    tc.BorderStyle = BorderStyle.Solid;
                    tc.BorderWidth = 1;
                    tc.ID = "NH" + drow.PadLeft(3, '0');
                    tc.Style.Add("cursor", "pointer");
                    tc.Text = rdr1.GetString(9);
                    // Same bold dance letter as the current activity, here taken from szNextDances
                    // at iNextDance.
                    if (rdr1.GetString(10).Length > 0 && rdr1.GetInt64(13) < rdr1.GetString(10).Length )
                        tc.Text += " <b>" + rdr1.GetString(10)[(int)rdr1.GetInt64(13)] + "</b>";
                    tc.Attributes.Add("onclick", "PadNextEvent(" + drow + ")");
                    tr.Cells.Add(tc);

                    tc = new TableCell();
                    tc.Attributes.Add("abbr", rdr1.GetString(8));  // Heat ID
                    tc.BorderStyle = BorderStyle.Solid;
                    tc.BorderWidth = 1;
                    tc.Style.Add("cursor", "pointer");
                    tc.Text = "X";
                    tc.HorizontalAlign = HorizontalAlign.Center;
                    // The X cell lets the page clear just this pad's next event.
                    tc.Attributes.Add("onclick", "ClearNextEvent(" + drow + ")");
                    tr.Cells.Add(tc);

                    tblPadList.Rows.Add(tr);
                }
                rdr1.Close();

                // The add row proposes one more than the highest numeric pad id, or 100 when the
                // table is empty and min returns NULL.
                int iAdd = 100;
                cmd.CommandText = "SELECT  min(cast(szPadId as unsigned)),max(cast(szPadId as unsigned)) FROM jpadlist";
                rdr1 = cmd.ExecuteReader();
                if (rdr1.Read() && !rdr1.IsDBNull(0))
                {
                    // Publishes the pad id range in Global for use outside this page.
                    Onsite_Server.Global.iPadMin = Int32.Parse(rdr1.GetValue(0).ToString());
                    Onsite_Server.Global.iPadMax = Int32.Parse(rdr1.GetValue(1).ToString());
                    iAdd = Onsite_Server.Global.iPadMax + 1;
                }
                rdr1.Close();

                TableRow ta = new TableRow();
                ta.BackColor = Color.FromArgb(0,187,0);
                ta.Attributes.Add("onclick", "AddPad(" + iAdd+ ")");
                TableCell ca = new TableCell();
                ca.Text = "<b>(Add)</b>";
                ca.HorizontalAlign = HorizontalAlign.Center;
                ta.Cells.Add(ca);
                // Five empty cells pad the add row out to the table's six columns.
                ca = new TableCell();
                ta.Cells.Add(ca);
                ca = new TableCell();
                ta.Cells.Add(ca);
                ca = new TableCell();
                ta.Cells.Add(ca);
                ca = new TableCell();
                ta.Cells.Add(ca);
                ca = new TableCell();
                ta.Cells.Add(ca);
                tblPadList.Rows.Add(ta);
            }
            catch (Exception ex)
            {
                // Any failure in command handling or rendering is only logged. The page is still
                // served, with whatever rows were built before the failure.
                Onsite_Server.Global.WriteSystemLog(ex);
            }
        }
    }
}
