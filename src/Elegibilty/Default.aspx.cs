/*
 * Runs administrator reports and bulk updates that check competitor membership for one event's
 * result tables and carry qualifying couples into the usx database. A handler that takes an event
 * ID splits it into a three-character database name and a year suffix, which picks the
 * r{year}dbcomp, r{year}dbentry and r{year}dbheat tables. PreCheck and CollectAll drop and re-add
 * scratch columns, fill them with joins against _pelvito.subscribers, report competitors without a
 * valid membership, then drop the columns again. CollectAll also renumbers places and writes to
 * usx. ConvertMemb and Natl_Lookup let the user repair a competitor number and then rerun
 * PreCheck.
 */
using System;
using System.Linq;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Data.Odbc;

namespace Onsite_Server.Elegibilty
{
    public partial class Default : System.Web.UI.Page
    {
        /// <summary>
        /// Runs on every request, postbacks included, so form1 is hidden each time the page
        /// renders.
        /// </summary>
        protected void Page_Load(object sender, EventArgs e)
        {
            form1.Visible= false;
        }

        /// <summary>
        /// Returns true when every character is a letter, digit, underscore or dollar sign; an
        /// empty string also returns true. Callers apply it to the year suffix before they
        /// concatenate that suffix into table names such as r23dbcomp.
        /// </summary>
        private static bool IsIdentifierText(string s)
        {
            return s.All(c => char.IsLetterOrDigit(c) || c == '_' || c == '$');
        }

        /// <summary>
        /// Appends to Treasures, without clearing it first, one pre-built HTML line for each
        /// lead/follow pair in usx whose ffees are equal and above 2 and whose szNotes match. Pairs
        /// with the highest ffees come first.
        /// </summary>
        protected void DumpTier( object sender, EventArgs e)
        {
            OdbcCommand cmd = new OdbcCommand("",Global.conEvent());
            cmd.CommandText = "SELECT distinct concat('<span class=t1n>',him.ffees,') ',him.szlast,', ',him.szfirst,' & ',her.szlast,', ',her.szfirst,' - <span class=t2n>',him.szNotes,'</span>') FROM dbcomp as him, dbcomp as her, dbentry " +
            "WHERE him.ffees>2 AND her.ffees=him.ffees AND her.sznotes=him.sznotes AND him.lidno=lidlead AND her.lidno=lidfollow ORDER BY him.ffees desc, him.szLast, him.szfirst";
            // The connection is opened before ChangeDatabase because the switch needs an open
            // connection; the query names unqualified tables, so they resolve in usx.
            cmd.Connection.Open();
            cmd.Connection.ChangeDatabase("usx");
            OdbcDataReader r = cmd.ExecuteReader();

            while (r.Read())
                Treasures.Text += r.GetString(0) + "<br>";
            r.Close();
            cmd.Connection.Close();
        }

        /// <summary>
        /// Lists usa entries that have no matching usx entry, using fcheckin as a scratch marker.
        /// Every row is cleared to 0, rows with a usx row of the same uidht, lidlead and lidfollow
        /// are set to 1, and the rows still at 0 are reported.
        /// </summary>
        protected void DumpUnqual(object sender, EventArgs e)
        {
            OdbcCommand cmd = new OdbcCommand("",Global.conEvent());
            cmd.Connection.Open();
            cmd.Connection.ChangeDatabase("usa");

            cmd.CommandText = "UPDATE usa.dbentry SET fcheckin=0";
            cmd.ExecuteNonQuery();
            cmd.CommandText = "UPDATE usa.dbentry as ae, usx.dbentry as xe SET ae.fcheckin=1 WHERE ae.uidht=xe.uidht AND ae.lidlead=xe.lidlead AND ae.lidfollow=xe.lidfollow ";
            cmd.ExecuteNonQuery();
            // uidht is split into four bytes, high to low, and each byte is matched against the
            // bid of mpbid_div, mpbid_age, mpbid_skl and mpbid_sty to build the event label. Only
            // heats whose top byte is 0x40 and whose low byte is below 72 are listed.
            cmd.CommandText = "SELECT concat(him.szfirst,' ',him.szlast,', ',her.szfirst,' ', her.szlast), cast(concat(iv.szlabel,' ',ie.szlabel, ' ',il.szlabel, ' ',iy.szlabel) as char) FROM dbentry, dbcomp AS him, dbcomp AS her, " +
                    "mpbid_div as iv, mpbid_age as ie, mpbid_skl as il, mpbid_sty as iy WHERE fcheckin=0 AND him.lidno=lidlead AND her.lidno=lidfollow AND uidht&0xFF000000=0x40000000 " +
                    " AND uidht&0xFF<72 " +
                    " and (uidht>>24)&0xFF = iv.bid " +
                    "  and (uidht>>16)&0xFF = ie.bid " +
                    "  and (uidht>>8)&0xFF = il.bid " +
                    "  and uidht&0xFF = iy.bid ORDER BY him.szlast, him.szfirst";
            OdbcDataReader r = cmd.ExecuteReader();
            Treasures.CssClass = "t1n";
            int nCount = 0;
            while(r.Read())
            {
                Treasures.Text += r.GetString(0) + " " +  r.GetString(1) + "<br>";
                nCount++;
            }
            r.Close();
            Treasures.Text += "Total Count: " + nCount;
            // Clears the marker again, so every usa.dbentry row ends with fcheckin 0, whatever it
            // held before this handler ran.
            cmd.CommandText = "UPDATE usa.dbentry SET fcheckin=0";
            cmd.ExecuteNonQuery();

            cmd.Connection.Close();
        }

        /// <summary>
        /// Replaces an old competitor number, read from txtRIN, with a newly chosen one, then
        /// reruns PreCheck so the report reflects the change.
        /// </summary>
        protected void ConvertMemb(object sender, EventArgs e) 
        {
            string szOldRin = txtRIN.Text;
            string szNewRin = lstNatL.SelectedValue;

            // In this branch the new number comes from lstOptRIN; otherwise it comes from lstNatL
            // and the update is handed to Global.USAD_Update.
            if (fShift.Value == "yes")  // if shifting to main usa event
            {
                string szOldNo = txtRIN.Text;
                string szNewNo = lstOptRIN.SelectedValue;

                Messages.Text = "";
                // The event ID needs at least five characters. The first three name the database,
                // and the rest, e.g. "23" in "abc23", must pass IsIdentifierText before it is
                // spliced into r23dbcomp and r23dbentry.
                if (eventID.Text.Length < 5 || !IsIdentifierText(eventID.Text.Substring(3)))
                    Messages.Text = "Event Id is of improper format";
                else
                {
                     string szBase = eventID.Text.Substring(0, 3);
                    string szYear = eventID.Text.Substring(3);
                    OdbcCommand cmdBase = new OdbcCommand("SELECT count(*) FROM _pelvito.ndbusadance WHERE widno=?", Global.conBase());
                    cmdBase.Connection.Open();
                    // An unknown database name ends the handler here, with the connection closed,
                    // before any update runs.
                    try { cmdBase.Connection.ChangeDatabase(szBase); }
                    catch { Messages.Text = "Event Database '" + szBase + "' does not exist"; cmdBase.Connection.Close(); return; }

                    // ODBC binds ? placeholders by position, not by name, so newno must be added
                    // before oldno to match SET and then WHERE; the same two parameters serve all
                    // three statements below.
                    cmdBase.Parameters.AddWithValue("newno", szNewNo);
                    cmdBase.Parameters.AddWithValue("oldno", szOldNo);
                    // UPDATE IGNORE skips rows whose change would collide with an existing key
                    // instead of failing. The number is rewritten in dbcomp and in both partner
                    // columns of dbentry.
                    cmdBase.CommandText = "UPDATE IGNORE r" + szYear + "dbcomp SET lidno=? WHERE lidno=?";
                    cmdBase.ExecuteNonQuery();
                    cmdBase.CommandText = "UPDATE IGNORE r" + szYear + "dbentry SET lidlead=? WHERE lidlead=?";
                    cmdBase.ExecuteNonQuery();
                    cmdBase.CommandText = "UPDATE IGNORE r" + szYear + "dbentry SET lidfollow=? WHERE lidfollow=?";
                    cmdBase.ExecuteNonQuery();
                    cmdBase.Connection.Close();
                }
            }
            else
            {
                Global.USAD_Update(szOldRin, szNewRin);
            }
            // Clears the lookup inputs, then calls PreCheck with null arguments, which it does not
            // read.
            txtNatL.Text = "";
            lstNatL.Items.Clear();
            lstOptRIN.Items.Clear();
            PreCheck(null, null);
        }
        /// <summary>
        /// For one event's result tables, reports the competitors without a valid membership and
        /// the entries they placed in, then counts the entries that would qualify at the percentage
        /// in qperc. The scratch columns are removed again before the handler ends.
        /// </summary>
        protected void PreCheck(object sender, EventArgs e)
        {
            float fQuo = 0f;

            try
            {
                // qperc is a percentage turned into a fraction, e.g. "40" becomes 0.4; any parse
                // failure stops here with a message.
                fQuo = float.Parse(qperc.Text) / 100.0f;
            }
            catch
            {
                Messages.Text = "Percent Qualified is of improper format";
                return;
            }

            Messages.Text = "";
            if (eventID.Text.Length < 5 || !IsIdentifierText(eventID.Text.Substring(3)))
                Messages.Text = "Event Id is of improper format";
            else
            {
                string szBase = eventID.Text.Substring(0, 3);
                string szYear = eventID.Text.Substring(3);
                OdbcCommand cmdBase = new OdbcCommand("",Global.conBase());
                cmdBase.Connection.Open();
                // A failed switch only records a message. The probe below still runs against the
                // current database, and a failure there replaces that message.
                try { cmdBase.Connection.ChangeDatabase(szBase); }
                catch { Messages.Text = "Event Database '" + szBase + "' does not exist"; }

                try
                {
                    cmdBase.CommandText = "SELECT count(*) from r" + szYear + "dbcomp";
                    cmdBase.ExecuteScalar();
                }
                catch (Exception v)
                {
                    Messages.Text = "Results for '20" + szYear + "' do not exist<br>" +  v.Message;
                }

                // All schema and data work happens only when neither check left a message.
                if(Messages.Text.Length==0)
                {
                    try
                    {
                        // Scratch columns are dropped first, with errors ignored when they do not
                        // exist, so each run starts from freshly added columns filled with 0.
                        cmdBase.CommandText = "ALTER TABLE r" + szYear + "dbcomp DROP COLUMN fVc";
                        try { cmdBase.ExecuteNonQuery(); }
                        catch { }
                        cmdBase.CommandText = "ALTER TABLE r" + szYear + "dbentry DROP COLUMN fVe, DROP COLUMN uidbs, DROP COLUMN iPlc";
                        try { cmdBase.ExecuteNonQuery(); }
                        catch { }
                        cmdBase.CommandText = "ALTER TABLE r" + szYear + "dbheat DROP COLUMN wcCpl";
                        try { cmdBase.ExecuteNonQuery(); }
                        catch { }

                        // A failure while re-adding columns is swallowed; an update that needs a
                        // missing column then fails inside the next try block.
                        cmdBase.CommandText = "ALTER TABLE r" + szYear + "dbcomp ADD COLUMN fVc INTEGER UNSIGNED NOT NULL DEFAULT 0";
                        cmdBase.ExecuteNonQuery();
                        cmdBase.CommandText = "ALTER TABLE r" + szYear + "dbentry ADD COLUMN fVe INTEGER UNSIGNED NOT NULL DEFAULT 0 AFTER fDisq";
                        cmdBase.ExecuteNonQuery();
                        cmdBase.CommandText = "ALTER TABLE r" + szYear + "dbentry ADD COLUMN uidbs INTEGER UNSIGNED NOT NULL DEFAULT 0 AFTER fDisq";
                        cmdBase.ExecuteNonQuery();
                        cmdBase.CommandText = "ALTER TABLE r" + szYear + "dbentry ADD COLUMN iPlc INTEGER UNSIGNED NOT NULL DEFAULT 0 AFTER fDisq";
                        cmdBase.ExecuteNonQuery();
                        cmdBase.CommandText = "ALTER TABLE r" + szYear + "dbheat ADD COLUMN wcCpl INTEGER UNSIGNED NOT NULL DEFAULT 0";
                        cmdBase.ExecuteNonQuery();

                    }
                    catch { }

                    try
                    {


                        // fVc becomes 1 for each competitor whose lidno matches a subscriber widno
                        // with either of the low two fmembval bits set; all other competitors stay
                        // at 0.
                        cmdBase.CommandText = "UPDATE r" + szYear + "dbcomp, _pelvito.subscribers SET fVc=1 WHERE lidno=widno and ((fmembval&3)!=0)";
                        cmdBase.ExecuteNonQuery();

                        // uidbs takes the heat's uidbase. The exception is an entry whose own
                        // uidht lies strictly between 0xFFFFFF and 0xFFFFFFFF, which keeps uidht
                        // itself.
                        cmdBase.CommandText = "UPDATE r" + szYear + "dbentry, r" + szYear + "dbheat SET uidbs=uidbase WHERE uidht=uidheat";
                        cmdBase.ExecuteNonQuery();
                        cmdBase.CommandText = "UPDATE r" + szYear + "dbentry SET uidbs=uidht WHERE uidht>0xFFFFFF AND uidht<0xFFFFFFFF";
                        cmdBase.ExecuteNonQuery();

                        // fVe gains one for a valid lead and one for a valid follow, so fVe>1
                        // marks entries where both partners are valid.
                        cmdBase.CommandText = "UPDATE r" + szYear + "dbentry, r" + szYear + "dbcomp SET fVe=fVe+1 WHERE lidno=lidlead AND fVc>0";
                        cmdBase.ExecuteNonQuery();
                        cmdBase.CommandText = "UPDATE r" + szYear + "dbentry, r" + szYear + "dbcomp SET fVe=fVe+1 WHERE lidno=lidfollow AND fVc>0";
                        cmdBase.ExecuteNonQuery();

                        // heatcount is rebuilt on each run. For each uidht above 0xFFFFFF it holds
                        // the number of entries with both partners valid, and that count is copied
                        // to wcCpl of every dbheat row whose uidheat or uidbase equals it.
                        cmdBase.CommandText = "DROP TABLE IF EXISTS heatcount";
                        cmdBase.ExecuteNonQuery();
                        cmdBase.CommandText = "CREATE Temporary TABLE heatcount ( `hid` BIGINT(20) UNSIGNED NOT NULL DEFAULT 0, `ccpl` INTEGER UNSIGNED NOT NULL DEFAULT 0)";
                        cmdBase.ExecuteNonQuery();
                        cmdBase.CommandText = "INSERT INTO heatcount SELECT uidht, COUNT(uidht) FROM r" + szYear + "dbentry, r" + szYear + "dbheat WHERE uidht>0xFFFFFF AND uidheat=uidht AND fVe>1";
                        cmdBase.CommandText += " GROUP BY uidht";
                        cmdBase.ExecuteNonQuery();
                        cmdBase.CommandText = "UPDATE r" + szYear + "dbheat, heatcount SET wcCpl=ccpl WHERE uidheat=hid or uidbase=hid";
                        cmdBase.ExecuteNonQuery();
                        cmdBase.CommandText = "DROP TABLE IF EXISTS heatcount";
                        cmdBase.ExecuteNonQuery();

                        // Each competitor with fVc 0, in name order, gets a nested query over
                        // their placed entries in checked-in heats with bit 0x10 clear. The label
                        // comes from the four bytes of uidht, or of uidbs when uidht is below
                        // 0xFFFFFF, and the query keeps only mpbid_div byte 0x40 and the listed
                        // mpbid_age bytes.
                        cmdBase.CommandText = "SELECT lidno, concat(szlast,', ',szfirst, ' - ', szState), szFirst, szLast FROM r" + szYear + "dbcomp WHERE fVc=0 order by szlast, szfirst";
                        OdbcDataReader r = cmdBase.ExecuteReader();
                        OdbcCommand cmd = new OdbcCommand("", cmdBase.Connection);
                        while (r.Read())
                        {

                            cmd.CommandText = "SELECT cast(concat(iv.szlabel,' ',ie.szlabel, ' ',il.szlabel, ' ',iy.szlabel) as char) as event,  cast(concat(iplace,' of ',wcCpl,') ',his.szfirst,' ',his.szlast,', ',her.szfirst,' ',her.szlast) as char) as couple "
                            + "FROM r" + szYear + "dbentry as ev, r" + szYear + "dbcomp as his, r" + szYear + "dbcomp as her, r" + szYear + "dbheat as ht, mpbid_div as iv, mpbid_age as ie, mpbid_skl as il, mpbid_sty as iy "
                            + "WHERE his.lidno=lidlead and her.lidno=lidfollow and (lidlead=" + r.GetInt64(0) + " OR lidfollow=" + r.GetInt64(0) + ") and uidht=uidheat and (fCheckin&0x10=0 and fCheckin>0) and (iPlace>0) and (if (uidht<0xFFFFFF,uidbs,uidht)>>24)&0xFF = iv.bid and (if (uidht<0xFFFFFF,uidbs,uidht)>>16)&0xFF = ie.bid and (if (uidht<0xFFFFFF,uidbs,uidht)>>8)&0xFF = il.bid and (if (uidht<0xFFFFFF,uidbs,uidht))&0xFF = iy.bid and iv.bid=0x40 and ie.bid in (0x23, 0x25, 0x2A,0x2B, 0x2F, 0x42, 0x43, 0x44, 0x45) "
                            + "ORDER BY wheatno, uidht, iplace, wcno";

                            OdbcDataReader t = cmd.ExecuteReader();
                            // A competitor heading is written only when matching entries exist.
                            // Its onclick calls SetFields with lidno and the URI-escaped last and
                            // first names, and each entry line reads "place of wcCpl) names"
                            // followed by the event label.
                            if (t.HasRows)
                            {
                                Messages.Text += "<a href='#' onclick=SetFields('" + r.GetInt64(0) + "','" + Uri.EscapeUriString(r.GetString(3)) + "','" + Uri.EscapeUriString(r.GetString(2))  + "')>" + r.GetString(1) + "</a> Has no or invalid USA Dance membership on file with PELVITO and is entered in:<br>";
                            }
                            while (t.Read())
                                Messages.Text += "&nbsp;&nbsp;&nbsp;&nbsp;" + t.GetString(1) + "&nbsp;&nbsp;" + t.GetString(0) + "<br>";
                            t.Close();

                        }
                        r.Close();

                        // Counts entries whose base heat exists in usx.dbheat, whose partners are
                        // both valid, and whose place falls within the cutoff. In heats under four
                        // couples every placed entry passes; otherwise iplace must be at most
                        // Round(wccpl*fQuo), so 10 couples at 0.4 admit places 1 to 4.
                        cmdBase.CommandText = "SELECT count(*) FROM r" + szYear + "dbentry, r" + szYear + "dbheat WHERE iPlace>0 AND uidbs IN (SELECT uidheat FROM usx.dbheat) AND uidbs=uidheat AND (wccpl<4 OR iplace<=Round(wccpl*" + fQuo.ToString("F2") + ")) AND fVE>1 ORDER BY iplace ASC";
                        Messages.Text += "Entries: " + cmdBase.ExecuteScalar().ToString() + "<br>";
                    }
                    catch(Exception r)
                    {
                        // Any failure replaces the whole report with the error and the statement
                        // that raised it.
                        Messages.Text = r.Message + "<br>" + cmdBase.CommandText;
                    }

                    // The scratch columns are dropped whether or not the work above succeeded.
                    cmdBase.CommandText = "ALTER TABLE r" + szYear + "dbcomp DROP COLUMN fVc";
                    try { cmdBase.ExecuteNonQuery(); }
                    catch { }
                    cmdBase.CommandText = "ALTER TABLE r" + szYear + "dbentry DROP COLUMN fVe, DROP COLUMN uidbs, DROP COLUMN iPlc";
                    try { cmdBase.ExecuteNonQuery(); }
                    catch { }
                    cmdBase.CommandText = "ALTER TABLE r" + szYear + "dbheat DROP COLUMN wcCpl";
                    try { cmdBase.ExecuteNonQuery(); }
                    catch { }
                }
                cmdBase.Connection.Close();
            }
            // The lookup inputs are cleared on every path that gets past the percentage check.
            txtNatL.Text = "";
            lstNatL.Items.Clear();
            lstOptRIN.Items.Clear();
        }

        /// <summary>
        /// Fills the two pickers that ConvertMemb reads: lstNatL from ndbusadance and lstOptRIN
        /// from subscribers.
        /// </summary>
        protected void Natl_Lookup(object sender, EventArgs e) 
        {
            OdbcCommand cmd = new OdbcCommand("", Global.conEvent());
            cmd.Connection.Open();
            cmd.Connection.ChangeDatabase("_pelvito");

            lstNatL.Items.Clear();
            // With two or more characters in txtNatL, lists rows whose szlast starts with that
            // text, since INSTR returns 1 only for a match at the first position. Each item shows
            // the name, state, widno and expiry as yy-mm-dd, with widno as its value.
            if (txtNatL.Text.Length >= 2)
            {
                cmd.CommandText = "SELECT concat(szLast, ', ', szfirst, ' (',szState,') ',widno,' exp: ',DATE_FORMAT(dexpire,'%y-%m-%d')), widno FROM ndbusadance";
                cmd.CommandText += " WHERE INSTR(szlast,?)=1 order by szlast, szfirst";
                cmd.Parameters.AddWithValue("last", txtNatL.Text);

                OdbcDataReader r = cmd.ExecuteReader();
                lstNatL.Items.Clear();
                while (r.Read())
                    lstNatL.Items.Add(new ListItem(r.GetString(0), r.GetString(1)));
                r.Close();
            }
            // Runs only when txtRIN has exactly nine characters, and matches subscribers on the
            // exact first name from txtFirst and the last name from txtNatL.
            if (txtRIN.Text.Length == 9)
            {
                lstOptRIN.Items.Clear();
                cmd.CommandText = "SELECT cast(widno as char), cast(idUSADance as char) FROM _pelvito.subscribers WHERE szFirst=? AND szlast=?";
                // The earlier last-name parameter must be cleared, since ODBC binds by position
                // and that parameter would otherwise fill the first ?.
                cmd.Parameters.Clear();
                cmd.Parameters.AddWithValue("first", txtFirst.Value);
                cmd.Parameters.AddWithValue("last", txtNatL.Text);

                OdbcDataReader r = cmd.ExecuteReader();
                while (r.Read())
                {
                    // A row whose values cannot be read as strings, such as a null, is skipped
                    // instead of stopping the list.
                    try { lstOptRIN.Items.Add(new ListItem(r.GetString(0) + ": " + r.GetString(1), r.GetString(0))); }
                    catch {}
                }
                r.Close();
            }

            cmd.Connection.Close();
        }

        /// <summary>
        /// Runs the PreCheck pass with stricter rules, then writes qualifying results into usx:
        /// entries, competitors, history, and each competitor's ffees and szNotes.
        /// </summary>
        protected void CollectAll(object sender, EventArgs e)
        {
            Messages.Text = "";
            float fQuo = 0f;

            try
            {
                fQuo = float.Parse(qperc.Text) / 100.0f;
            }
            catch
            {
                Messages.Text = "Percent Qualified is of improper format";
                return;
            }

            // Unlike PreCheck, a malformed event ID returns here before any connection is opened.
            if (eventID.Text.Length < 5 || !IsIdentifierText(eventID.Text.Substring(3)))
            { 
                Messages.Text = "Event Id is of improper format";
                return;
            }

            string szBase = eventID.Text.Substring(0, 3);
            string szYear = eventID.Text.Substring(3);
            OdbcCommand cmdBase = new OdbcCommand("", Global.conBase());
            cmdBase.Connection.Open();
            try { cmdBase.Connection.ChangeDatabase(szBase); }
            catch { Messages.Text = "Event Database '" + szBase + "' does not exist"; }

            try
            {
                // The rows are not read; the query only probes for the table, and a failure means
                // the year's tables are absent.
                cmdBase.CommandText = "SELECT * from r" + szYear + "dbcomp";
                cmdBase.ExecuteNonQuery();
            }
            catch
            {
                Messages.Text = "Results for '20" + szYear + "' do not exist";
            }

            if (Messages.Text.Length == 0)
            {
                try
                {
                    cmdBase.CommandText = "ALTER TABLE r" + szYear + "dbcomp DROP COLUMN fVc";
                    try { cmdBase.ExecuteNonQuery(); }
                    catch { }
                    cmdBase.CommandText = "ALTER TABLE r" + szYear + "dbentry DROP COLUMN fVe, DROP COLUMN uidbs, DROP COLUMN iPlc";
                    try { cmdBase.ExecuteNonQuery(); }
                    catch { }
                    cmdBase.CommandText = "ALTER TABLE r" + szYear + "dbheat DROP COLUMN wcCpl";
                    try { cmdBase.ExecuteNonQuery(); }
                    catch { }

                    cmdBase.CommandText = "ALTER TABLE r" + szYear + "dbcomp ADD COLUMN fVc INTEGER UNSIGNED NOT NULL DEFAULT 0";
                    cmdBase.ExecuteNonQuery();
                    cmdBase.CommandText = "ALTER TABLE r" + szYear + "dbentry ADD COLUMN fVe INTEGER UNSIGNED NOT NULL DEFAULT 0 AFTER fDisq";
                    cmdBase.ExecuteNonQuery();
                    cmdBase.CommandText = "ALTER TABLE r" + szYear + "dbentry ADD COLUMN uidbs INTEGER UNSIGNED NOT NULL DEFAULT 0 AFTER fDisq";
                    cmdBase.ExecuteNonQuery();
                    cmdBase.CommandText = "ALTER TABLE r" + szYear + "dbentry ADD COLUMN iPlc INTEGER UNSIGNED NOT NULL DEFAULT 0 AFTER fDisq";
                    cmdBase.ExecuteNonQuery();
                    cmdBase.CommandText = "ALTER TABLE r" + szYear + "dbheat ADD COLUMN wcCpl INTEGER UNSIGNED NOT NULL DEFAULT 0";
                    cmdBase.ExecuteNonQuery();
                }
                catch { }

                try
                {
                    cmdBase.CommandText = "UPDATE r" + szYear + "dbcomp, _pelvito.subscribers SET fVc=1 WHERE lidno=widno and ((fMembVal&3) !=0)";
                    cmdBase.ExecuteNonQuery();

                    cmdBase.CommandText = "UPDATE r" + szYear + "dbentry, r" + szYear + "dbheat SET uidbs=uidbase WHERE uidht=uidheat";
                    cmdBase.ExecuteNonQuery();
                    cmdBase.CommandText = "UPDATE r" + szYear + "dbentry SET uidbs=uidht WHERE uidht>0xFFFFFF AND uidht<0xFFFFFFFF";
                    cmdBase.ExecuteNonQuery();

                    // Valid competitors who appear in at least one entry with fcheckin bit 16
                    // clear are raised to fVc 2. Only competitors with fVc>1 are written to
                    // usx.dbcomp and credited below.
                    cmdBase.CommandText = "UPDATE r" + szYear + "dbcomp, r" + szYear + "dbentry SET fVc=2 WHERE (lidno=lidlead OR lidno=lidfollow) AND fcheckin&16=0 AND fVc=1";
                    cmdBase.ExecuteNonQuery();

                    cmdBase.CommandText = "UPDATE r" + szYear + "dbentry, r" + szYear + "dbcomp SET fVe=fVe+1 WHERE lidno=lidlead AND fVc>0";
                    cmdBase.ExecuteNonQuery();
                    cmdBase.CommandText = "UPDATE r" + szYear + "dbentry, r" + szYear + "dbcomp SET fVe=fVe+1 WHERE lidno=lidfollow AND fVc>0";
                    cmdBase.ExecuteNonQuery();

                    cmdBase.CommandText = "DROP TABLE IF EXISTS heatcount";
                    cmdBase.ExecuteNonQuery();
                    cmdBase.CommandText = "CREATE Temporary TABLE heatcount ( `hid` BIGINT(20) UNSIGNED NOT NULL DEFAULT 0, `ccpl` INTEGER UNSIGNED NOT NULL DEFAULT 0)";
                    cmdBase.ExecuteNonQuery();
                    // Unlike PreCheck, the couple count per heat also leaves out entries with
                    // fcheckin bit 16 set.
                    cmdBase.CommandText = "INSERT INTO heatcount SELECT uidht, COUNT(uidht) FROM r" + szYear + "dbentry, r" + szYear + "dbheat WHERE uidht>0xFFFFFF AND uidheat=uidht AND (fcheckin&16)=0 AND fVe>1";
                    cmdBase.CommandText += " GROUP BY uidht";
                    cmdBase.ExecuteNonQuery();
                    cmdBase.CommandText = "UPDATE r" + szYear + "dbheat, heatcount SET wcCpl=ccpl WHERE uidheat=hid or uidbase=hid";
                    cmdBase.ExecuteNonQuery();
                    cmdBase.CommandText = "DROP TABLE IF EXISTS heatcount";
                    cmdBase.ExecuteNonQuery();

                    // Gives the same report as PreCheck, but unsorted, without links, and with
                    // lidno shown in the heading.
                    cmdBase.CommandText = "SELECT lidno, concat(szlast,', ',szfirst) FROM r" + szYear + "dbcomp WHERE fVc=0";
                    OdbcDataReader r = cmdBase.ExecuteReader();
                    OdbcCommand cmd = new OdbcCommand("", cmdBase.Connection);
                    while (r.Read())
                    {

                        cmd.CommandText = "SELECT cast(concat(iv.szlabel,' ',ie.szlabel, ' ',il.szlabel, ' ',iy.szlabel) as char) as event,  cast(concat(iplace,' of ',wcCpl,') ',his.szfirst,' ',his.szlast,', ',her.szfirst,' ',her.szlast) as char) as couple "
                        + "FROM r" + szYear + "dbentry as ev, r" + szYear + "dbcomp as his, r" + szYear + "dbcomp as her, r" + szYear + "dbheat as ht, mpbid_div as iv, mpbid_age as ie, mpbid_skl as il, mpbid_sty as iy "
                        + "WHERE his.lidno=lidlead and her.lidno=lidfollow and (lidlead=" + r.GetInt64(0) + " OR lidfollow=" + r.GetInt64(0) + ") and uidht=uidheat and (fCheckin&0x10=0 and fCheckin>0) and (iPlace>0) and (if (uidht<0xFFFFFF,uidbs,uidht)>>24)&0xFF = iv.bid and (if (uidht<0xFFFFFF,uidbs,uidht)>>16)&0xFF = ie.bid and (if (uidht<0xFFFFFF,uidbs,uidht)>>8)&0xFF = il.bid and (if (uidht<0xFFFFFF,uidbs,uidht))&0xFF = iy.bid and iv.bid=0x40 and ie.bid in (0x23, 0x25, 0x2A,0x2B, 0x2F, 0x42, 0x43, 0x44, 0x45) "
                        + "ORDER BY wheatno, uidht, iplace, wcno";

                        OdbcDataReader t = cmd.ExecuteReader();
                        if (t.HasRows)
                        {
                            Messages.Text += r.GetString(1) + " Has invalid USA Dance membership number (" + r.GetInt64(0) + ") and is entered in:<br>";
                        }
                        while (t.Read())
                            Messages.Text += "&nbsp;&nbsp;&nbsp;&nbsp;" + t.GetString(1) + "&nbsp;&nbsp;" + t.GetString(0) + "<br>";
                        t.Close();

                    }
                    r.Close();
                    // iPlc starts as a copy of iPlace and is then renumbered so that invalid
                    // couples do not take up places.
                    cmdBase.CommandText = "UPDATE r" + szYear + "dbentry SET iPlc=iPlace";
                    cmdBase.ExecuteNonQuery();

                    // For each heat above 0xFFFFFF, every placed entry without both partners valid
                    // is visited in place order. When no other entry shares that place, each entry
                    // in the same uidbs group with a worse iPlace and an iPlc above 1 moves up
                    // one. For example, places 1 to 5 with an invalid couple at 2 become 1, 0, 2,
                    // 3, 4; a tied place shifts nothing.
                    cmd.CommandText = "SELECT uidheat from r" + szYear + "dbheat WHERE uidheat>0xFFFFFF";
                    r = cmd.ExecuteReader();
                    OdbcCommand cmdExe = new OdbcCommand("", cmd.Connection);
                    while (r.Read())
                    {
                        UInt64 ix = (UInt64)r.GetInt64(0);

                        cmdBase.CommandText = "SELECT iPlace FROM r" + szYear + "dbentry WHERE uidbs=" + ix + " and iPlace>0  AND fVE<2 order by iPlace";
                        OdbcDataReader cmdRead = cmdBase.ExecuteReader();
                        while (cmdRead.Read())
                        {
                            cmdExe.CommandText = "SELECT count(*) from r" + szYear + "dbentry WHERE uidbs=" + ix + " and iPlace=" + cmdRead.GetInt64(0);
                            if (int.Parse(cmdExe.ExecuteScalar().ToString()) <= 1)
                            {
                                cmdExe.CommandText = "UPDATE  r" + szYear + "dbentry SET iPlc=iPlc-1 WHERE uidbs=" + ix + " and iPlc>1 and iPlace>" + cmdRead.GetInt64(0);
                                cmdExe.ExecuteNonQuery();
                            }
                        }
                        cmdRead.Close();

                        // Invalid couples then get iPlc 0, which keeps them out of the usx.dbentry
                        // insert.
                        cmdExe.CommandText = "UPDATE  r" + szYear + "dbentry SET iPlc=0 WHERE uidbs=" + ix + " AND fVE<2";
                        cmdExe.ExecuteNonQuery();

                    }
                    r.Close();

                    // An entry already recorded in usx.dbhist for the same base heat, lead and
                    // follow gets iPlc 1, the best place, before the cutoff is applied.
                    cmdBase.CommandText = "UPDATE r" + szYear + "dbentry, usx.dbhist SET iPlc=1 WHERE uidbs=uidh AND lidlead=lidl AND lidfollow=lidf ";
                    cmdBase.ExecuteNonQuery();

                    // The single ? takes the database name, so szNotes reads like "abc 2 of 10".
                    // Both uidht and uidgp take uidbs, the cutoff matches PreCheck's but uses the
                    // renumbered iPlc, and INSERT IGNORE skips rows that would duplicate a key.
                    cmdBase.Parameters.Clear();
                    cmdBase.Parameters.AddWithValue("base", szBase);
                    cmdBase.CommandText = "INSERT IGNORE INTO usx.dbentry (wcno, uidht, uidgp, lidlead, lidfollow, sznotes) SELECT wcno, uidbs, uidbs, lidlead, lidfollow, concat(?,' ',iPlc,' of ',wccpl) FROM r" + szYear + "dbentry, r" + szYear + "dbheat WHERE iPlc>0 AND uidheat IN (SELECT uidheat FROM usx.dbheat) AND uidbs=uidheat AND (wccpl<4 OR iPlc<=Round(wccpl*" + fQuo.ToString("F2") + ")) AND fVE>1 ORDER BY iplace ASC";
                    cmdBase.ExecuteNonQuery();
                    cmdBase.Parameters.Clear();

                    // Adds competitors with fVc>1 who appear in any usx.dbentry row; INSERT IGNORE
                    // skips key duplicates.
                    cmdBase.CommandText = "INSERT IGNORE INTO usx.dbcomp (lidno, szlast, szfirst) SELECT lidno, szlast, szfirst FROM usx.dbentry, r" + szYear + "dbcomp WHERE (lidno=lidlead OR lidno=lidfollow) AND fVc>1 ";
                    cmdBase.ExecuteNonQuery();

                    cmdBase.Parameters.AddWithValue("base", szBase);
                    // History records every entry with both partners valid in a heat known to
                    // usx.dbheat, whether or not it qualified, tagged with the database name.
                    cmdBase.CommandText = "INSERT IGNORE INTO usx.dbhist (uidh, lidl, lidf, sznotes) SELECT uidht, lidlead, lidfollow, ?  FROM r" + szYear + "dbentry WHERE uidht IN (SELECT uidheat FROM usx.dbheat)  AND fVE>1 ";
                    cmdBase.ExecuteNonQuery();
                    cmdBase.Parameters.Clear();

                    // Each competitor with fVc>1 gets ffees raised by one and the database name
                    // appended to szNotes; DumpTier lists the pairs whose ffees exceed 2.
                    cmdBase.Parameters.AddWithValue("base", szBase);
                    cmdBase.CommandText = "UPDATE usx.dbcomp as nat, r" + szYear + "dbcomp as evt SET ffees=ffees+1, szNotes=concat(sznotes,' ',?) WHERE evt.lidno=nat.lidno AND fVc>1";
                    cmdBase.ExecuteNonQuery();
                    cmdBase.Parameters.Clear();
                }
                catch (Exception e1)
                {
                    // On failure the report is replaced by the error and the statement that raised
                    // it; the scratch columns are still dropped below.
                    Messages.Text = e1.Message + "<br>" + cmdBase.CommandText;
                }

                cmdBase.CommandText = "ALTER TABLE r" + szYear + "dbcomp DROP COLUMN fVc";
                try { cmdBase.ExecuteNonQuery(); }
                catch { }
                cmdBase.CommandText = "ALTER TABLE r" + szYear + "dbentry DROP COLUMN fVe, DROP COLUMN uidbs, DROP COLUMN iPlc";
                try { cmdBase.ExecuteNonQuery(); }
                catch { }
                cmdBase.CommandText = "ALTER TABLE r" + szYear + "dbheat DROP COLUMN wcCpl";
                try { cmdBase.ExecuteNonQuery(); }
                catch { }
            }
            cmdBase.Connection.Close();

        }
    }
}
