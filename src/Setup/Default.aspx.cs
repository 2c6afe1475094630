/*
 * Backs the event setup page: it loads one event's settings, its staff logins and its panel of
 * officials into web controls, and each button handler writes one part back with ODBC commands.
 * Every handler takes the same lazily opened connection from GetOpenCon, and Page_Unload closes it
 * at the end of the request. Login privileges and event options are stored as bit masks, with one
 * checkbox per bit, decoded in UserSel and fillForms and rebuilt in AddUser, UpdateUser and
 * SaveAllClick. Officials are drawn from a shared table of people on record into the event's
 * panel, where adjudicators carry a running number (wjid) starting at 10.
 */
using System;
using System.Runtime.Serialization.Json;
using System.Data;
using System.Data.Odbc;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;
using System.Security.Cryptography;
using System.Text;

using RestSharp;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using System.Linq;
using System.Net.Mime;
using System.Net.Mail;

using PELVITOLib;

namespace Onsite_Server.Setup
{
    public partial class Default : System.Web.UI.Page
    {

        /// <summary>
        /// Shared by every handler within one request so that each command in that request runs on
        /// the same connection.
        /// </summary>
        OdbcConnection odbcCon;
        /// <summary>
        /// Returns the cached connection if it is open; otherwise it closes any stale one, builds a
        /// new one from Global.conEvent and opens it. If opening fails, the response is redirected
        /// to the site root, which ends the response instead of returning an unopened connection.
        /// </summary>
        private OdbcConnection GetOpenCon() {
            if (odbcCon == null || odbcCon.State != System.Data.ConnectionState.Open) {
                if (odbcCon != null) {
                    odbcCon.Close();
                }
                odbcCon = Global.conEvent();
                try {
                    odbcCon.Open();
                } catch {
                    Response.Redirect("../default.aspx");
                }
            }
            return (odbcCon);
        }
        /// <summary>
        /// Closes the connection opened by GetOpenCon once the page has finished processing.
        /// </summary>
        protected void Page_Unload(object sender, EventArgs e) {
            if (odbcCon != null) {
                odbcCon.Close();
            }
        }

        protected void Page_Load(object sender, EventArgs e)
        {
            // Runs before any control is touched, so every request, postbacks included, passes
            // this check with level 2.
            Global.VerifyCreds(2);
            // Cleared on every request so that a message from an earlier action is not shown
            // again.
            szMsg.Value ="";
            if (!IsPostBack) {
                fillForms();
                btnAddOff.Visible = OSHide1.Visible = btnUpdEmail.Visible = false;
                FeeSumm.Visible = false;
                // btnSeq ends up visible exactly when btnEdOff is hidden, which is the case when
                // Global.fLock() is true.
                if (Global.fLock()) {
                    btnEdOff.Visible = false;
                }
                btnSeq.Visible = !btnEdOff.Visible;
            }
        }

        /// <summary>
        /// Rebuilds the login list and tries to keep the current selection by position.
        /// </summary>
        protected void fillUser()
        {
            OdbcCommand cmdselect = new OdbcCommand("", GetOpenCon());
            cmdselect.CommandText = "SELECT szUser, priv FROM dblogin ORDER BY szUser";

            OdbcDataReader drselect = cmdselect.ExecuteReader();
            // Read before Clear, because Clear resets the selection.
            int itemindex = ExUser.SelectedIndex;
            ExUser.Items.Clear();
            int v = 0;
            while (drselect.Read()) {
                string s = drselect.GetString(0);
                // Names that pass the email check are left out of the list.
                if (!Global.IsValidEmail(s)) {
                    // Each value is "priv-counter", for example "2-0" and then "2-1" for two users
                    // who both have privilege 2, so the values stay distinct. UpdateUser reads the
                    // "1-" prefix from this value.
                    ExUser.Items.Add(new ListItem(s, drselect.GetInt32(1) + "-" + v++));
                }
            }
            drselect.Close();
            // If the list has shrunk, for example after a delete, and the old index is past the
            // end, the default selection is kept.
            if (itemindex < ExUser.Items.Count) {
                ExUser.SelectedIndex = itemindex;
            }
        }
        /// <summary>
        /// Loads the selected login into the edit boxes and decodes its privilege mask into the
        /// checkboxes.
        /// </summary>
        protected void UserSel(object sender, EventArgs e)
        {
            OdbcCommand cmdselect = new OdbcCommand("", GetOpenCon());

            if (ExUser.Items.Count == 0)
                return;
            cmdselect.CommandText = "SELECT szUser, szPwd, priv FROM dblogin WHERE szUser=?";
            cmdselect.Parameters.AddWithValue("@szUser", ExUser.SelectedItem.Text);
            OdbcDataReader drselect = cmdselect.ExecuteReader();
            if (drselect.Read())
            {
                // A stored privilege of 1 is shown as 65535, which sets every bit below 0x10000,
                // so all twelve checkboxes appear checked, and its password box is masked.
                uint priv = (uint)drselect.GetInt32(2);
                if (priv == 1)
                {
                    txtUPass.TextMode = TextBoxMode.Password;
                    priv = 65535;
                }
                else
                {
                    txtUPass.TextMode = TextBoxMode.SingleLine;
                }
                chkSetup.Checked = (priv & 2) != 0;
                chkBuild.Checked = (priv & 4) != 0;
                chkTix.Checked = (priv & 8) != 0;
                chkFin.Checked = (priv & 32768) != 0;
                chkReg.Checked = (priv & 32) != 0;
                chkSched.Checked = (priv & 64) != 0;
                chkReport.Checked = (priv & 1024) != 0;
                chkEmail.Checked = (priv & 4096) != 0;
                chkChair.Checked = (priv & 128) != 0;
                chkAlt1.Checked = (priv & 256) != 0;
                chkAlt2.Checked = (priv & 16384) != 0;
                chkScrut.Checked = (priv & 512) != 0;

                txtUName.Text = drselect.GetString(0);
                txtUPass.Text = drselect.GetString(1);
            }
            drselect.Close();
        }
        protected void DeleteUser(object sender, EventArgs e)
        {
            OdbcCommand cmdselect = new OdbcCommand("", GetOpenCon());

            cmdselect.CommandText = "DELETE FROM dblogin WHERE szUser=?";
            cmdselect.Parameters.AddWithValue("@szUser", ExUser.SelectedItem.Text);
            cmdselect.ExecuteNonQuery();

            fillUser();
        }
        /// <summary>
        /// Builds the privilege mask from the checkboxes, using the same bits that UserSel decodes.
        /// For example, Setup and Report checked give 2 | 1024 = 1026.
        /// </summary>
        protected void AddUser(object sender, EventArgs e)
        {
            OdbcCommand cmd = new OdbcCommand("", GetOpenCon());
            int pv = 0;
            if (chkSetup.Checked)
                pv |= 2;
            if (chkBuild.Checked)
                pv |= 4;
            if (chkTix.Checked)
                pv |= 8;
            if (chkReg.Checked)
                pv |= 32;
            if (chkFin.Checked)
                pv |= 32768;
            if (chkSched.Checked)
                pv |= 64;
            if (chkReport.Checked)
                pv |= 1024;
            if (chkEmail.Checked)
                pv |= 4096;
            if (chkChair.Checked)
                pv |= 128;
            if (chkAlt1.Checked)
                pv |= 0x100;
            if (chkAlt2.Checked)
                pv |= 0x4000;
            if (chkScrut.Checked)
                pv |= 0x200;
            szMsg.Value = "";

            // Validation only appends messages; the insert below runs only when no message was
            // added.
            if (txtUPass.Text.Length < 4) {
                szMsg.Value += "Password To Short<br>";
            }

            if (pv == 0) {
                szMsg.Value += "No Privileges selected<br>";
            }

            // ODBC parameters are positional, so they must be added in the same order as the ?
            // marks, name and then password. INSERT IGNORE skips a row that the table's keys
            // reject and raises no error.
            cmd.CommandText = "INSERT IGNORE INTO dblogin (szUser, szPwd, priv) VALUES (?, ?, " + pv + ")";
            cmd.Parameters.AddWithValue("@szUser", Global.szAsciiOnly(txtUName.Text));
            cmd.Parameters.AddWithValue("@szPwd", Global.szAsciiOnly(txtUPass.Text));
            if (szMsg.Value.Length == 0) {
                cmd.ExecuteNonQuery();
            }
            // Refreshes the list and reloads whichever entry is selected, which may be a different
            // user from the one just added.
            fillUser();
            UserSel(null, null);
        }
        /// <summary>
        /// Writes the checkbox mask back to the selected login. A login whose list value starts
        /// with "1-" is always stored as 1, whatever is checked.
        /// </summary>
        protected void UpdateUser(object sender, EventArgs e)
        {
            OdbcCommand cmd = new OdbcCommand("", GetOpenCon());
            int pv = 0;
            if (chkSetup.Checked)
                pv |= 2;
            if (chkBuild.Checked)
                pv |= 4;
            if (chkTix.Checked)
                pv |= 8;
            if (chkReg.Checked)
                pv |= 32;
            if (chkFin.Checked)
                pv |= 32768;
            if (chkSched.Checked)
                pv |= 64;
            if (chkReport.Checked)
                pv |= 1024;
            if (chkEmail.Checked)
                pv |= 4096;
            if (chkChair.Checked)
                pv |= 128;
            if (chkAlt1.Checked)
                pv |= 0x100;
            if (chkAlt2.Checked)
                pv |= 0x4000;
            if (chkScrut.Checked)
                pv |= 0x200;

            cmd.CommandText = "UPDATE dblogin SET ";
            if (ExUser.SelectedValue.Substring(0,2) == "1-") {
                pv = 1;
            }
            // Passwords of three characters or fewer leave the stored password unchanged, so a
            // blank box updates only the privileges. This matches the four-character minimum in
            // AddUser.
            if (txtUPass.Text.Length > 3) {
                cmd.CommandText += "szPwd=?, priv=" + pv;
                cmd.Parameters.AddWithValue("@szPwd", Global.szAsciiOnly(txtUPass.Text));
            } else {
                cmd.CommandText += "priv=" + pv;
            }
            cmd.CommandText += " WHERE szuser=?";
            // Added after the password parameter so the positional ? marks line up in both
            // branches.
            cmd.Parameters.AddWithValue("@szUser", ExUser.SelectedItem.Text);

            cmd.ExecuteNonQuery();

            fillUser();
            UserSel(null, null);
        }

        protected void FillPanel() {
        
            FillPanel(0);
        }
        /// <summary>
        /// Fills the event panel list and the on-record list, and selects the item whose value
        /// equals wid in each list. The parameterless overload passes 0.
        /// </summary>
        protected void FillPanel(int wid) {

            OdbcCommand cmd = new OdbcCommand("", GetOpenCon());
            // Officials with no number show "--", for example "--) Last, First - Role", and
            // because the list is sorted by wjid, those with wjid 0 come before the numbered
            // adjudicators.
            cmd.CommandText = "SELECT wid, concat(if(wjid!=0,wjid,'--'),') ',szLast, ', ',szfirst,' - ', szRole) FROM dbofficial ORDER BY wjid, szLast, szfirst";
            OdbcDataReader dr = cmd.ExecuteReader();
            lstPanel.Items.Clear();
            while (dr.Read()) {
                lstPanel.Items.Add(new ListItem(dr.GetString(1), "" + dr.GetInt64(0)));
                if (wid == dr.GetInt64(0)) {
                    lstPanel.SelectedIndex = lstPanel.Items.Count - 1;
                }
            }
            dr.Close();
            // The third column is placed on each item as its id attribute.
            cmd.CommandText = "SELECT wid, concat(szLast, ', ',szfirst), '' FROM _pelvito.gdbofficial ORDER BY szlast, szfirst";
            dr = cmd.ExecuteReader();
            lstPELVITO.Items.Clear();
            while (dr.Read()) {
                string s = dr.GetString(2);
                ListItem li = new ListItem(dr.GetString(1), "" + dr.GetInt64(0));
                li.Attributes.Add("id", s);
                lstPELVITO.Items.Add(li);
                if (wid == dr.GetInt64(0)) {
                    lstPELVITO.SelectedIndex = lstPELVITO.Items.Count - 1;
                }
            }
            dr.Close();
        }
        /// <summary>
        /// Copies the selected on-record official into the event panel with the role that was typed
        /// in.
        /// </summary>
        protected void AddToPanel(object sender, EventArgs e) {
            if (lstPELVITO.SelectedIndex < 0) {
                szMsg.Value += "An official from the 'On Record' must be selected\r\n";
            }
            if (offRole.Text.Length == 0) {
                szMsg.Value += "Please enter a role for the official\r\nNOTE: 'Adjudicator' MUST be entered if you wish them to judge";
            }
            if (szMsg.Value.Length > 0) {
                return;
            }
            OdbcCommand cmd = new OdbcCommand("", GetOpenCon());
            cmd.CommandText = "SELECT max(wjid) FROM dbofficial";
            int wjid = 0;
            // Only the exact role "Adjudicator" gets a number, which is max(wjid)+1 and never
            // below 10. If the table has no rows, the max comes back empty, the parse throws and
            // is caught, and the number becomes 10. A max of 12 gives 13.
            if (offRole.Text == "Adjudicator") {
                try {
                    wjid = int.Parse(cmd.ExecuteScalar().ToString()) + 1;
                } catch {  }
                if (wjid < 10) {
                    wjid = 10;
                }
            }
            cmd.CommandText = "INSERT INTO dbofficial (wid, szlast, szfirst, szRole, wjid) VALUES ";
            cmd.CommandText += "(?, ?, ?, ?," + wjid + ")";
            // The display text is "Last, First", so it is split at the first ", " only; text
            // without a comma gives an empty first name.
            string[] names = lstPELVITO.SelectedItem.Text.Split(new string[] { ", " }, 2, StringSplitOptions.None);
            cmd.Parameters.AddWithValue("@wid", lstPELVITO.SelectedValue);
            cmd.Parameters.AddWithValue("@szlast", names[0]);
            cmd.Parameters.AddWithValue("@szfirst", names.Length > 1 ? names[1] : "");
            cmd.Parameters.AddWithValue("@szRole", offRole.Text);
            cmd.ExecuteNonQuery();
            if (wjid > 0) {
                // Stores the number minus 8, so the first adjudicator, number 10, gives 2, and
                // number 13 gives 5.
                Global.mcJudges = (uint)(wjid - 8);
            }
            FillPanel();
        }
        protected void offUp(object sender, EventArgs e) {
            offMove("<", "DESC");
        }
        protected void offDown(object sender, EventArgs e) {
            offMove(">", "");
        }
        /// <summary>
        /// Removes the selected panel entry by wid. The numbers of the remaining adjudicators are
        /// not changed.
        /// </summary>
        protected void offDel(object sender, EventArgs e) {
            if (lstPanel.SelectedIndex < 0) {
                return;
            }
            OdbcCommand cmd = new OdbcCommand("DELETE FROM dbofficial WHERE wid=?", GetOpenCon());
            cmd.Parameters.AddWithValue("@wid", lstPanel.SelectedValue);
            cmd.ExecuteNonQuery();
            FillPanel();
        }
        // swaps the selected adjudicator's number with the next one above (<) or below (>)
        private void offMove(string szCmp, string szOrder) {
            if (lstPanel.SelectedIndex < 0) {
                return;
            }
            string wid = lstPanel.SelectedValue;
            // p is the selected official and o is any other numbered official on the requested
            // side. For "<" with DESC this picks the closest lower number, and for ">" in
            // ascending order the closest higher one. An official whose wjid is 0 matches no row,
            // so nothing moves.
            OdbcCommand cmd = new OdbcCommand("SELECT o.wid, o.wjid, p.wjid FROM dbofficial o, dbofficial p WHERE p.wid=? AND p.wjid!=0 AND o.wjid!=0 AND o.wjid" + szCmp + "p.wjid ORDER BY o.wjid " + szOrder + " LIMIT 1", GetOpenCon());
            cmd.Parameters.AddWithValue("@wid", wid);
            OdbcDataReader dr = cmd.ExecuteReader();
            if (dr.Read()) {
                // Pairs of values (new wjid, target wid): the selected official takes the
                // neighbour's number, and the neighbour takes the selected official's number. For
                // example, selected 12 and neighbour 11 become 11 and 12.
                object[] rg = { dr.GetInt32(1), wid, dr.GetInt32(2), dr.GetInt64(0) };
                // The reader is closed first because the same command and connection are reused
                // for the updates.
                dr.Close();
                cmd.CommandText = "UPDATE dbofficial SET wjid=? WHERE wid=?";
                for (int i = 0; i < 4; i += 2) {
                    cmd.Parameters.Clear();
                    cmd.Parameters.AddWithValue("@wjid", rg[i]);
                    cmd.Parameters.AddWithValue("@wid", rg[i + 1]);
                    cmd.ExecuteNonQuery();
                }
            }
            dr.Close();
            // Rebuilds the lists and keeps the moved official selected.
            FillPanel(int.Parse(wid));
        }
        /// <summary>
        /// Renumbers all adjudicators as 10, 11, 12 and so on, in their current wjid order, closing
        /// any gaps left by deletions.
        /// </summary>
        protected void OffSeq(object sender, EventArgs e) {

            // The MySQL user variable lives for the length of the connection, so this statement
            // and the update have to run on the same open connection, which GetOpenCon provides.
            OdbcCommand cmd = new OdbcCommand("SET @t1:=9;", GetOpenCon());
            cmd.ExecuteNonQuery();

            cmd.CommandText = "UPDATE dbofficial SET wjid=(@t1:=(@t1+1)) WHERE szrole='Adjudicator' ORDER BY wjid ";
            cmd.ExecuteNonQuery();
        }

        /// <summary>
        /// Adds a new person to the shared on-record table and selects that person in the list.
        /// </summary>
        protected void offCreate(object sender, EventArgs e) {
            offFirst.Text = Global.szAsciiOnly(offFirst.Text);
            offLast.Text = Global.szAsciiOnly(offLast.Text);

            // INSERT IGNORE means an insert the table's keys reject adds nothing, and the lookup
            // below still finds a row with the same names.
            OdbcCommand cmd = new OdbcCommand("INSERT IGNORE INTO _pelvito.gdbofficial (szfirst, szlast) VALUES(?, ?)", GetOpenCon());
            cmd.Parameters.AddWithValue("@szfirst", offFirst.Text);
            cmd.Parameters.AddWithValue("@szlast", offLast.Text);
            cmd.ExecuteNonQuery();

            // The two name parameters added above are still attached and match this query's ?
            // marks in the same order.
            cmd.CommandText = "SELECT wid FROM _pelvito.gdbofficial WHERE szfirst=? AND szlast=?";
            int newwid = int.Parse(cmd.ExecuteScalar().ToString());

            FillPanel(newwid);
        }
        /// <summary>
        /// Saves a new email address for the selected on-record official and mails that official
        /// their login details.
        /// </summary>
        protected void offUpdate(object sender, EventArgs e) {

            string s = offEmail.Text;
            if (!Global.IsValidEmail(s)) {
                szMsg.Value = "Invalid Email Address: " + s;
                return;
            }

            OdbcCommand cmd = new OdbcCommand("", GetOpenCon());
            string wid = lstPELVITO.SelectedValue;
            cmd.CommandText = "SELECT szemail FROM _pelvito.gdbofficial WHERE wid=?";
            cmd.Parameters.AddWithValue("@wid", wid);
            string oldemail = "";
            // A missing row or an empty value leaves oldemail as an empty string, and in that case
            // no copy goes to an old address.
            try {
                oldemail = cmd.ExecuteScalar().ToString();
            } catch { }

            string fromEmail = "";
            string toEmail = "";
            string subj = "Your login for the PELVITO Officials Page";
            string body = "";
            try {
                cmd.CommandText = "UPDATE _pelvito.gdbofficial SET szemail=? WHERE wid=?";
                cmd.Parameters.Clear();
                cmd.Parameters.AddWithValue("@szemail", offEmail.Text);
                cmd.Parameters.AddWithValue("@wid", wid);
                cmd.ExecuteNonQuery();

                // send email to user ...
                cmd.CommandText = "SELECT concat(szfirst,' ', szlast), szemail, szpwd FROM _pelvito.gdbofficial WHERE wid=?";
                cmd.Parameters.Clear();
                cmd.Parameters.AddWithValue("@wid", wid);
                // Reads the name, the stored email and the stored password after the update, so
                // the message goes to the address that was just saved.
                OdbcDataReader dr = cmd.ExecuteReader(CommandBehavior.SingleRow);
                dr.Read();
                fromEmail = "noreply@pelvito.example";
                toEmail = dr.GetString(1);
                MailMessage email = new MailMessage(fromEmail, toEmail, subj, "");
                email.IsBodyHtml = true;
                body = "Hello " + dr.GetString(0) + "<br><br>";
                body += "This is to inform you that the email address to access your PELVITO Officials Biography and photo has been updated<br><br>";

                if (oldemail.Length > 0 && Global.IsValidEmail(oldemail)) {
                    body += "From: " + oldemail + "<br><br>";
                    // The old address, when it is a valid one, gets the same message as a second
                    // recipient.
                    email.To.Add(oldemail);
                }
                body += "To: " + dr.GetString(1) + "<br><br>";
                // The stored password is decrypted with the Decrypt helper before it is placed in
                // the body.
                body += "With Password: " + PELVITOEncrypt.Decrypt(dr.GetString(2), 5) + "<br><br>";
                body += "For your security, please log in to <a href='https://officials.pelvito.example/default.aspx'>https://officials.pelvito.example</a> and change your password as soon as possible<br><br>";
                body += "At this website, you will be able to update your biography, credentials and photo that are presented on the PELVITO Website <br><br>";
                body += "You will also find a listing of PELVITO managed events that you are scheduled to officate in along with judging schedule if available. <br><br>";
                // The footer names the event, the event id and the value of the UserID cookie of
                // the person making the change.
                body += "<br><br><br>This update was processed through the event: " + this.eventTitle.Text + " (" + Global.szEvt() + ") by the login of: " + Request.Cookies["UserID"].Value + "<br><br>This email is not monitored. For support, contact support@pelvito.example";

                email.Body = body;

                PELVITOMail.GetClientGMail().Send(email);

            } catch (Exception f) {
                szMsg.Value = f.Message + "\n" + fromEmail + "\n" + toEmail + "\n" + subj;
            }
        }

        /// <summary>
        /// Loads the chosen on-record official into the edit boxes used by offCreate and offUpdate.
        /// </summary>
        protected void offSelect(object sender, EventArgs e) {

            OdbcCommand com = new OdbcCommand("SELECT szlast, szfirst, '' FROM _pelvito.gdbOfficial WHERE wid=?", GetOpenCon());
            com.Parameters.AddWithValue("@wid", lstPELVITO.SelectedValue);
            OdbcDataReader dr = com.ExecuteReader();
            if (dr.Read()) {
                offLast.Text = dr.GetString(0);
                offFirst.Text = dr.GetString(1);
                offEmail.Text = dr.GetString(2);
            }
            dr.Close();
        }

        /// <summary>
        /// Saves the card-processing settings for the current event. Choosing the empty service
        /// clears the stored account and password.
        /// </summary>
        protected void SaveMerch(object sender, EventArgs e) {
            OdbcCommand cmd = new OdbcCommand("", GetOpenCon());
            cmd.CommandText = "UPDATE _pelvito.gdbevent SET ";
            cmd.CommandText += "szccservice=?,";
            cmd.Parameters.AddWithValue("@szccservice", lstMerch.SelectedValue);
            if (lstMerch.SelectedValue.Length == 0) {
                cmd.CommandText += "szccaccount='',szccpwd='' ";
            } else {
                cmd.CommandText += "szccaccount=?,";
                cmd.Parameters.AddWithValue("@szccaccount", txtMerchID.Text);
                cmd.CommandText += "szccpwd=? ";
                cmd.Parameters.AddWithValue("@szccpwd", txtMerchAlt.Text);
            }
            // The event id is added last, matching the position of its ? mark after whichever
            // branch ran.
            cmd.CommandText += "WHERE szid=?";
            cmd.Parameters.AddWithValue("@szid", Global.szEvt());
            cmd.ExecuteNonQuery();
        }
        /// <summary>
        /// Loads the current event into the form. Most text goes straight into boxes, and the
        /// fflags bits are decoded one by one into checkboxes, which SaveAllClick encodes again
        /// with the same bits.
        /// </summary>
        protected void fillForms()
       {
            long fflags = 0;
            OdbcCommand cmd = new OdbcCommand("SELECT szTitle, szLocation, szEmail, szWebSite, DATE_FORMAT(dstart,'%m/%d/%Y'), DATE_FORMAT(dend,'%m/%d/%Y'), fflags, cMaxTot, cMaxAge, cMaxSkl, wPCDiscA, wCEDiscA, wPCDiscB, wCEDiscB, wPCDiscC, wCEDiscC, wccconfee, szentryaddend, szacctaddend, sztixaddend, szaltpaylink, szccheader, szccfooter, wRateBase, flRateInc, szTitleClr, dend<CURDATE(), dstart FROM _pelvito.gdbevent  WHERE szid=?", GetOpenCon());
            cmd.Parameters.AddWithValue("@szid", Global.szEvt());
            OdbcDataReader dr = cmd.ExecuteReader();
            if (dr.Read())
            {
                eventTitle.Text = Global.szAsciiOnly(dr.GetString(0));
                eventLoc.Text = Global.szAsciiOnly(dr.GetString(1));
                contactEmail.Text = dr.GetString(2);
                contactWeb.Text = dr.GetString(3);
                dateStart.Text = dr.GetString(4);
                dateEnd.Text = dr.GetString(5);
                wTotal.Text = "" + dr.GetInt32(7);
                wAge.Text = "" + dr.GetInt32(8);
                wSkill.Text = "" + dr.GetInt32(9);
                fflags = dr.GetInt64(6);
                wPCDiscA.Text = dr.GetString(10);
                wCEDiscA.Text = dr.GetString(11);
                wPCDiscB.Text = dr.GetString(12);
                wCEDiscB.Text = dr.GetString(13);
                wPCDiscC.Text = dr.GetString(14);
                wCEDiscC.Text = dr.GetString(15);
                // Shown with two decimal places, for example 2.5 shows as "2.50".
                wCCConFee.Text = dr.GetFloat(16).ToString("n2");
                AcctAdd.Text = Global.szAsciiOnly(dr.GetString(18));
                TixAdd.Text = Global.szAsciiOnly(dr.GetString(19));
                CCLinkAdd.Text = dr.GetString(20);
                RcptHdr.Text = dr.GetString(21);
                RcptFtr.Text = dr.GetString(22);
                txtBase.Text = "" + dr.GetInt32(23);
                txtInc.Text = "" + dr.GetFloat(24);
                txtHeader.Text = dr.GetString(25);

                dr.GetBoolean(26);
                dr.GetDate(27);

                chkEntry.Checked = (fflags & 1) != 0;
                chkAccount.Checked = (fflags & 2) != 0;
                chkPayment.Checked = (fflags & 4) != 0;
                chkShowEntry.Checked = (fflags & 8) != 0;
                chkShowTime.Checked = (fflags & 16) != 0;
                chkShowSchool.Checked = (fflags & 0x20) != 0;
                chkHideOff.Checked = (fflags & 0x10000) != 0;
                chkSchool.Checked = (fflags & 256) != 0;
                chkShowCompetitor.Checked = (fflags & 512) != 0;
                chkHidePrice.Checked = (fflags & 1024) != 0;
                chkRestrictAcct.Checked = (fflags & 0x800) != 0;
                rdoRate.Checked = (fflags & 0x1000) != 0;
                chkPublish.Checked = (fflags & 0x8000) != 0;
                chkSaveComp.Checked = (fflags & 0x40000) != 0;
            }
            dr.Close();

            cmd.Parameters.Clear();
            // The dbtix row with section number -2 holds the ticket checkbox setting.
            cmd.CommandText = "Select fpass from dbtix WHERE wsectno=-2";
            dr = cmd.ExecuteReader(CommandBehavior.SingleRow);
            if (dr.Read()) {
                chkTicket.Checked = dr.GetInt32(0) != 0;
            }
            dr.Close();
            // Reloads the login list, the selected login and both official lists, so a full
            // refresh comes from this one call.
            fillUser();
            UserSel(null, null);
            FillPanel();

            string eType = Global.szEvt();
            // When the request URL contains the alternate host marker, the links point to that
            // domain set; otherwise they point to the default set. Each link uses the event id as
            // its query value.
            if (HttpContext.Current.Request.Url.AbsoluteUri.Contains("garratix")) {
                lnkEntForm.NavigateUrl = lnkEntForm.Text = "https://register.garratix.example?event=" + eType;
                lnkSchedForm.NavigateUrl = lnkSchedForm.Text = "http://schedule.garratix.example?event=" + eType;
                lnkEntList.NavigateUrl = lnkEntList.Text = "http://entries.garratix.example?event=" + eType;
                lnkOfficial.NavigateUrl = lnkOfficial.Text = "http://panel.garratix.example?event=" + eType;
                lnkResults.NavigateUrl = lnkResults.Text = "http://results.garratix.example?event=" + eType;
                lnkStats.NavigateUrl = lnkStats.Text = "https://admin.garratix.example/reports/stats.aspx?event=" + eType;
            } else {
                lnkEntForm.NavigateUrl = lnkEntForm.Text = "https://register.pelvito.example?event=" + eType;
                lnkSchedForm.NavigateUrl = lnkSchedForm.Text = "http://schedule.pelvito.example?event=" + eType;
                lnkEntList.NavigateUrl = lnkEntList.Text = "http://entries.pelvito.example?event=" + eType;
                lnkOfficial.NavigateUrl = lnkOfficial.Text = "http://panel.pelvito.example?event=" + eType;
                lnkResults.NavigateUrl = lnkResults.Text = "http://results.pelvito.example?event=" + eType;
                lnkStats.NavigateUrl = lnkStats.Text = "https://admin.pelvito.example/reports/stats.aspx?event=" + eType;
            }
            tblPayment.Visible = false;

        }
        /// <summary>
        /// Saves every field of the event form in one UPDATE and then reloads the form.
        /// </summary>
        protected void SaveAllClick(object sender, EventArgs e) {

            OdbcCommand cmd = new OdbcCommand("", GetOpenCon());
            // The mask 0x19F3F covers bits 0x1 to 0x20, 0x100 to 0x1000, 0x8000 and 0x10000, so
            // those are cleared and then set again from the checkboxes. Every other stored bit,
            // including 0x40 and 0x40000, is kept as it was.
            cmd.CommandText = "SELECT fflags&~0x19F3F FROM _pelvito.gdbevent WHERE szid=?";
            cmd.Parameters.AddWithValue("@szid", Global.szEvt());
            uint fl = uint.Parse(cmd.ExecuteScalar().ToString());
            cmd.Parameters.Clear();

            string sql = "UPDATE _pelvito.gdbevent SET ";
            sql += "szTitle = ?, ";
            cmd.Parameters.AddWithValue("@szTitle", Global.szAsciiOnly(eventTitle.Text));
            sql += "szLocation = ?, ";
            cmd.Parameters.AddWithValue("@szLocation", Global.szAsciiOnly(eventLoc.Text));
            sql += "szEmail = ?, ";
            cmd.Parameters.AddWithValue("@szEmail", contactEmail.Text);
            sql += "szWebSite = ?, ";
            cmd.Parameters.AddWithValue("@szWebSite", contactWeb.Text);

            // The start date is written with zero-padded month and day, while the end date below
            // is not: month 3 and day 5 give "03-05" for the start and "3-5" for the end.
            DateTime dt = DateTime.Parse(dateStart.Text);
            string s = dt.Year + "-" + dt.Month.ToString("00") + "-" + dt.Day.ToString("00");
            sql += "dstart = '" + s + "', ";
            dt = DateTime.Parse(dateEnd.Text);
            s = dt.Year + "-" + dt.Month + "-" + dt.Day;
            sql += "dend = '" + s + "', ";

            // Putting "0" in front turns an empty box into 0 and "12" into "012", which parses as
            // 12. A leading minus sign makes the parse throw.
            sql += "cMaxTot = '" + int.Parse("0"+wTotal.Text) + "', ";
            sql += "cMaxAge = '" + int.Parse("0"+wAge.Text) + "', ";
            sql += "cMaxSkl = '" + int.Parse("0"+wSkill.Text) + "', ";
            sql += "wPCDiscA = '" + int.Parse("0"+wPCDiscA.Text) + "', ";
            sql += "wPCDiscB = '" + int.Parse("0"+wPCDiscB.Text) + "', ";
            sql += "wPCDiscC = '" + int.Parse("0"+wPCDiscC.Text) + "', ";
            sql += "wCEDiscA = '" + int.Parse("0"+wCEDiscA.Text) + "', ";
            sql += "wCEDiscB = '" + int.Parse("0"+wCEDiscB.Text) + "', ";
            sql += "wCEDiscC = '" + int.Parse("0"+wCEDiscC.Text) + "', ";
            sql += "wRateBase='" + int.Parse("0" + txtBase.Text) + "', ";
            sql += "flRateInc='" + float.Parse("0" + txtInc.Text) + "', ";
            sql += "wccconfee = '" + float.Parse("0" + wCCConFee.Text) + "', ";
            sql += "szacctaddend=?, ";
            // The string fields are sent as positional parameters, so their order here has to
            // follow their order in the SQL text. Apostrophes are replaced with backticks before
            // saving.
            cmd.Parameters.AddWithValue("@szacctaddend", Global.szAsciiOnly(AcctAdd.Text).Replace("'","`"));
            sql += "sztixaddend=?, ";
            cmd.Parameters.AddWithValue("@sztixaddend", Global.szAsciiOnly(TixAdd.Text).Replace("'","`"));
            sql += "szaltpaylink=?, ";
            cmd.Parameters.AddWithValue("@szaltpaylink", CCLinkAdd.Text.Replace("'","`"));
            sql += "szccheader=?, ";
            cmd.Parameters.AddWithValue("@szccheader", Global.szAsciiOnly(RcptHdr.Text).Replace("'","`"));
            sql += "szccfooter=?, ";
            cmd.Parameters.AddWithValue("@szccfooter", Global.szAsciiOnly(RcptFtr.Text).Replace("'", "`"));
            sql += "szTitleClr=?, ";
            cmd.Parameters.AddWithValue("@szTitleClr", txtHeader.Text.Replace("'", "`"));
           
            if (chkEntry.Checked) fl |= (UInt32)1;
            if (chkAccount.Checked) fl |= 2;
            if (chkPayment.Checked) fl |= 4;
            if (chkShowEntry.Checked) fl |= 8;
            if (chkShowTime.Checked) fl |= 16;
            if (chkShowSchool.Checked) fl |= 0x20;
            if (chkHideOff.Checked) fl |= 0x10000;
            if (chkSchool.Checked) fl |= 256;
            if (chkShowCompetitor.Checked) fl |= 512;
            if (chkHidePrice.Checked) fl |= 1024;
            if (chkRestrictAcct.Checked) fl |= 0x800;
            if (rdoRate.Checked) fl |= 0x1000;
            if (chkPublish.Checked) fl |= 0x8000;
            if (chkSaveComp.Checked) fl |= 0x40000;
            // When Global.fLock() is true, bit 0x40 is added as well; it is never cleared here.
            if (Global.fLock()) fl |= 0x40;

            sql += "fflags = '" + fl + "' ";

            sql += "WHERE szid=?";
            cmd.Parameters.AddWithValue("@szid", Global.szEvt());

            cmd.CommandText = sql;
            cmd.ExecuteNonQuery();

            cmd.Parameters.Clear();
            // Stores the ticket checkbox in the same dbtix row that fillForms reads.
            cmd.CommandText = "UPDATE dbtix SET fPass="+(chkTicket.Checked ? "1" : "0")+" WHERE wsectno=-2";
            cmd.ExecuteNonQuery();
            fillForms();

        }

        /// <summary>
        /// Writes bit 0x40000 (262144) straight to the event row when the checkbox changes, setting
        /// it with OR when checked and clearing it with AND NOT when unchecked. SaveAllClick does
        /// not clear this bit, so this handler is where it gets cleared.
        /// </summary>
        protected void chkSaveComp_CheckedChanged(object sender, EventArgs e) {
            string sFlag = "& ~" + 262144;
            if (chkSaveComp.Checked) {
                sFlag = "|" + 262144;
            }
            OdbcCommand cmd = new OdbcCommand("UPDATE _pelvito.gdbevent SET fflags=fflags"+sFlag +" WHERE szid=?", GetOpenCon());
            cmd.Parameters.AddWithValue("@szid", Global.szEvt());
            cmd.ExecuteNonQuery();

            cmd.CommandText = "SELECT fflags&0x40000 FROM _pelvito.gdbevent WHERE szid=?";
            int.Parse(cmd.ExecuteScalar().ToString());
        }
    }
}
