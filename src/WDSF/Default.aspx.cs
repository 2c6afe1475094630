/*
 * Links heats, officials and couples in the local event database to WDSF API records, then pushes
 * officials, couple participants and round-by-round results to the linked API competition. On the
 * first request it adds the IDSFID columns if they are missing and fills the local lists. A
 * postback with the login panel showing builds the API client from the typed credentials and keeps
 * them in hidden fields. Every later postback rebuilds the client from those fields and calls
 * FillRegistered before the clicked control's handler runs. The selected heat's dbheat.IDSFID
 * names the API competition, whose status the handlers set to PreRegistering, Registering,
 * RegistrationClosed, Processing or Closed. GetOpenCon opens one ODBC connection per request when
 * first needed, and Page_Unload closes it and disposes the client.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Odbc;
using System.Linq;
using System.Text;
using System.Web;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;

namespace Onsite_Server.WDSF {
    public class Default : System.Web.UI.Page {
        protected System.Web.UI.HtmlControls.HtmlForm form1;
        protected System.Web.UI.WebControls.PlaceHolder LoginForm;
        protected System.Web.UI.WebControls.TextBox WDSFUser;
        protected System.Web.UI.WebControls.TextBox WDSFPass;
        protected System.Web.UI.WebControls.Button btnLogin;
        protected System.Web.UI.WebControls.PlaceHolder Worksheet;
        protected System.Web.UI.WebControls.Button btnInit;
        /// <summary>
        /// Each local list of officials, couples or heats is paired with a list of WDSF matches
        /// built from API searches; the link handlers write the chosen match's id into the local
        /// row selected in the paired list.
        /// </summary>
        protected System.Web.UI.WebControls.DropDownList lstOfficials;
        protected System.Web.UI.WebControls.DropDownList lstWDSFoffic;
        protected System.Web.UI.WebControls.DropDownList lstCompetitor;
        protected System.Web.UI.WebControls.DropDownList lstWDSFComp;
        protected System.Web.UI.HtmlControls.HtmlTableRow ShowSingles;
        protected System.Web.UI.WebControls.DropDownList lstAge;
        /// <summary>
        /// Lead and follow lists share one layout: index 0 is a prompt, index 1 is the no-match
        /// entry with an empty value, and API matches start at index 2 with the person's MIN as
        /// value. btnCreateCpl tests SelectedIndex against 0 and 1 on that basis.
        /// </summary>
        protected System.Web.UI.WebControls.DropDownList lstSingleLead;
        protected System.Web.UI.WebControls.DropDownList lstSingleFollow;
        protected System.Web.UI.WebControls.DropDownList lstEvents;
        protected System.Web.UI.WebControls.DropDownList lstWDSFEvent;
        protected System.Web.UI.WebControls.TextBox txtFilter;
        /// <summary>
        /// Read-only views of what the linked API competition holds: couples as start number, name
        /// and country, and officials as name and nationality. FillRegistered rebuilds both.
        /// </summary>
        protected System.Web.UI.WebControls.ListBox lstCompReg;
        protected System.Web.UI.WebControls.Button btnLoadCpl;
        protected System.Web.UI.WebControls.ListBox lstOfficReg;
        protected System.Web.UI.WebControls.Button btnLoadOfc;
        protected System.Web.UI.WebControls.Button btnUpload;
        protected System.Web.UI.WebControls.Button btnClose;
        protected System.Web.UI.WebControls.PlaceHolder errBox;
        protected System.Web.UI.WebControls.Label lblError;
        /// <summary>
        /// MIN numbers typed in the page for the no-match case. btnCreateCpl parses HisMinNumber
        /// and HerMinNumber and treats an unparsable or non-positive value as no MIN, while
        /// btnOfficialLink uses OfcMinNumber whenever it is not "0".
        /// </summary>
        protected System.Web.UI.WebControls.HiddenField HisMinNumber;
        protected System.Web.UI.WebControls.HiddenField HerMinNumber;
        protected System.Web.UI.WebControls.HiddenField OfcMinNumber;
        /// <summary>
        /// Credentials entered at login, round-tripped so each later postback can construct a new
        /// API client without asking again; both are blanked when that construction fails.
        /// </summary>
        protected System.Web.UI.WebControls.HiddenField UserID;
        protected System.Web.UI.WebControls.HiddenField PassID;
        /// <summary>
        /// Set to "Login failed" when building the client throws.
        /// </summary>
        protected System.Web.UI.WebControls.HiddenField szAlert;

        /// <summary>
        /// Static, so one client reference is shared by every request in the application. Each
        /// postback overwrites it with a newly built client, and Page_Unload disposes whichever
        /// client the field holds at that moment.
        /// </summary>
        static Wdsf.Api.Client.Client apiClient;
        /// <summary>
        /// Per-request copy of the selected heat's dbheat.IDSFID. FillRegistered sets it during
        /// Page_Load, and CloseComp and the start of UploadResults depend on that, because page
        /// fields do not survive between requests.
        /// </summary>
        int idsfEventId;
        /// <summary>
        /// Cached per request by GetOpenCon. Every query in the page shares it, so each data reader
        /// is closed before the next command runs on it.
        /// </summary>
        OdbcConnection odbcCon;

        /// <summary>
        /// Turns the hex text that FillEvents stores as list values (from hex(uidheat)) back into
        /// the numeric key: "44000102" gives 0x44000102, which is 1140850946. Non-hex text, such as
        /// a placeholder item's value, throws FormatException, so most callers first check
        /// SelectedIndex &gt; 0.
        /// </summary>
        private static long HeatId(string sHex) {
            return Int64.Parse(sHex, System.Globalization.NumberStyles.HexNumber);
        }

        /// <summary>
        /// Reuses the cached connection while it is open; otherwise it closes any stale one, gets a
        /// new one from Global.conEvent and opens it. If opening fails, the response is redirected
        /// up one level, and Response.Redirect ends the request by throwing, so the caller does not
        /// go on with an unopened connection.
        /// </summary>
        private OdbcConnection GetOpenCon() {
            if (odbcCon == null || odbcCon.State != ConnectionState.Open) {
                if (odbcCon != null)
                    odbcCon.Close();
                odbcCon = Global.conEvent();
                try {
                    odbcCon.Open();
                }
                catch {
                    Response.Redirect("../default.aspx");
                }
            }
            return odbcCon;
        }

        /// <summary>
        /// Runs after the page has rendered, so every handler's reads and writes are finished
        /// before the connection is closed and the client is disposed.
        /// </summary>
        protected void Page_Unload(object sender, EventArgs e) {
            if (odbcCon != null) {
                odbcCon.Close();
            }
            if (apiClient != null)
                apiClient.Dispose();
        }

        protected void Page_Load(object sender, EventArgs e) {

            // Called before any branch, so every request, first load or postback, goes through it
            // before touching the database or the API.
            Global.VerifyCreds(0x2a0);

            // First request: InitDB must run before the fills because their queries read IDSFID
            // columns it may have to add. FillEvents(0) selects the placeholder heat, so the
            // FillRegistered calls it triggers find no heat and do nothing.
            if (!IsPostBack) {
                LoginForm.Visible = true;
                Worksheet.Visible = false;
                InitDB();
                FillAdjudicators();
                FillCompetitors();
                FillEvents(0);
                FillRegistered();
            }

            else if (LoginForm.Visible) {
                // Both fields must be filled; otherwise the postback leaves the login panel
                // showing with no message.
                if (WDSFUser.Text.Length > 0 && WDSFPass.Text.Length > 0) {
                    apiClient = null;
                    try {
                        // Constructing the client against the Demo endpoint is the credential
                        // check. A throw shows the alert and keeps the login panel; success swaps
                        // panels and loads the API competitions for the event's dates.
                        apiClient = new Wdsf.Api.Client.Client(WDSFUser.Text, WDSFPass.Text, Wdsf.Api.Client.WdsfEndpoint.Demo);
                    }
                    catch {
                        szAlert.Value = "Login failed";
                        return;
                    }
                    // Kept in hidden fields because the worksheet branch below rebuilds the client
                    // from them on every later postback.
                    UserID.Value = WDSFUser.Text;
                    PassID.Value = WDSFPass.Text;
                    LoginForm.Visible = false;
                    Worksheet.Visible = true;
                    FillWDSFEvents();
                }
            }

            else {
                // Worksheet postback: the client is rebuilt from the stored credentials first, and
                // FillRegistered then sets idsfEventId and refreshes the API lists. ASP.NET runs
                // Page_Load before the clicked control's event handler, so handlers see these
                // values.
                apiClient = null;
                try {
                    apiClient = new Wdsf.Api.Client.Client(UserID.Value, PassID.Value, Wdsf.Api.Client.WdsfEndpoint.Demo);
                }
                catch {
                    // On failure the stored credentials are dropped and the login panel returns,
                    // so the next postback takes the login branch.
                    szAlert.Value = "Login failed";
                    LoginForm.Visible = true;
                    Worksheet.Visible = false;
                    UserID.Value = "";
                    PassID.Value = "";
                    return;
                }


                FillRegistered();
            }
        }

        /// <summary>
        /// Prepares the local schema for linking. The count query only decides whether to show a
        /// message; the method does not return afterwards, so the column checks still run.
        /// </summary>
        protected void InitDB() {
            // uidheat & 0xFF000000 = 0x44000000 keeps heats whose top byte is 0x44; FillEvents
            // uses the same mask on heats and FillCompetitors on entries.
            OdbcCommand q = new OdbcCommand("SELECT COUNT(*) FROM dbheat WHERE uidheat&0xFF000000=0x44000000", GetOpenCon());
            if (q.ExecuteScalar().ToString() == "0") {
                // Setting the form's inner HTML replaces its child controls, so the browser gets
                // only this sentence in place of the form's contents.
                form1.InnerHtml = "WDSF events are not scheduled for " + Global.szEvt();
            }

            // The Priv cookie's text after its first five characters is read as hex. For
            // "ABCDE3FF", iAccess is 0x3FF, bit 0x200 is set and the four action buttons stay
            // visible; "ABCDE1FF" gives 0x1FF and hides them.
            int iAccess = Int32.Parse(System.Web.HttpContext.Current.Request.Cookies["Priv"].Value.Substring(5), System.Globalization.NumberStyles.HexNumber);

            if ((iAccess & 0x200) == 0) {
                btnLoadCpl.Visible = btnLoadOfc.Visible = btnUpload.Visible = btnClose.Visible = false;
            }

            // DESCRIBE with a column name returns a row only when that column exists, so HasRows
            // false means the column must be added. Each reader is closed before the command is
            // reused on the same connection.
            q.CommandText = "DESCRIBE dbofficial IDSFID";
            OdbcDataReader odr = q.ExecuteReader();
            if (!odr.HasRows) {
                odr.Close();
                // Officials get a numeric IDSFID holding a MIN, plus a country. Both columns have
                // defaults, so existing rows stay valid.
                q.CommandText = "ALTER TABLE dbofficial ADD COLUMN IDSFID INTEGER UNSIGNED NOT NULL DEFAULT 0, " +
                    "ADD COLUMN IDSFCOUNTRY VARCHAR(45) NOT NULL DEFAULT '' AFTER IDSFID";
                q.ExecuteNonQuery();
            } else {
                odr.Close();
            }

            q.CommandText = "DESCRIBE dbcomp IDSFID";
            odr = q.ExecuteReader();
            if (!odr.HasRows) {
                odr.Close();
                // Couple ids are kept as text on dbcomp, unlike the integer IDSFID on dbofficial
                // and dbheat; btnInitLinks later keeps only values containing '-'.
                q.CommandText = "ALTER TABLE dbcomp ADD COLUMN IDSFID VARCHAR(45) NOT NULL DEFAULT ''";
                q.ExecuteNonQuery();
            } else {
                odr.Close();
            }

            q.CommandText = "DESCRIBE dbheat IDSFID";
            odr = q.ExecuteReader();
            if (!odr.HasRows) {
                odr.Close();
                // Holds the linked API competition id; 0 means the heat is not linked, and
                // FillEvents shows no suffix for it.
                q.CommandText = "ALTER TABLE dbheat ADD COLUMN IDSFID INTEGER UNSIGNED NOT NULL DEFAULT 0";
                q.ExecuteNonQuery();
            } else {
                odr.Close();
            }
        }

        protected void FillAdjudicators() {
            // List text is "Last, First - MIN", or ends in " - " when unlinked; btnOfficialSel
            // cuts it at the first comma. Rows whose szrole is Adjudicator or contains "chair" are
            // listed. In MySQL, IDSFID/IDSFID is NULL for 0 and 1 otherwise, and NULL sorts first
            // in ascending order, so unlinked officials come before linked ones, each group in
            // wjid order.
            OdbcCommand q = new OdbcCommand("SELECT wid, concat(szlast,', ', szFirst, ' - ', if(IDSFID=0,'', IDSFID)) " +
                "FROM dbofficial WHERE szrole='Adjudicator' OR (INSTR(szrole,'chair')>0) ORDER BY IDSFID/IDSFID, wjid",
                GetOpenCon());
            OdbcDataReader odr = q.ExecuteReader();
            lstOfficials.Items.Clear();
            lstOfficials.Items.Add("Select event official");
            while (odr.Read()) {
                // Value is the official's wid, the key btnOfficialLink updates.
                lstOfficials.Items.Add(new ListItem(odr.GetString(1), "" + odr.GetInt64(0)));
            }
            odr.Close();
        }

        protected void FillCompetitors() {
            // Pairs each entry's lead and follow dbcomp rows through dbentry for entries masked as
            // in InitDB. Text reads "HisLast, HisFirst,   HerLast, HerFirst - coupleId", and the
            // value is the lead's lidno, so a couple link is stored on the lead's row.
            // btnCompetitorSel and btnCreateCpl parse this text by its first comma, the ",  "
            // separator and " - ", so the format must stay in step with them.
            OdbcCommand q = new OdbcCommand("SELECT distinct him.lidno, concat(him.szlast,', ', him.szFirst, ',   ', " +
                "her.szlast,', ',her.szfirst,' - ', if(him.IDSFID='','', him.IDSFID)) " +
                "FROM dbcomp as him, dbcomp as her, dbentry WHERE uidht&0xFF000000 = 0x44000000 AND him.lidno=lidlead " +
                "AND her.lidno=lidfollow ORDER BY him.IDSFID, him.szlast, him.szfirst",
                GetOpenCon());
            OdbcDataReader odr = q.ExecuteReader();
            lstCompetitor.Items.Clear();
            lstCompetitor.Items.Add("Select registered couple");
            while (odr.Read()) {
                lstCompetitor.Items.Add(new ListItem(odr.GetString(1), "" + odr.GetInt64(0)));
            }
            odr.Close();
        }

        protected void FillEvents(int SelInd) {
            // Value is hex(uidheat), which HeatId decodes back. Text is the event description plus
            // " - IDSFID" when the heat is linked, and SelectWDSFEvent searches for that suffix.
            OdbcCommand q = new OdbcCommand("SELECT hex(uidheat), IDSFID FROM dbheat WHERE uidheat&0xFF000000=0x44000000 " +
                "ORDER BY IDSFID, uidheat", GetOpenCon());
            OdbcDataReader odr = q.ExecuteReader();
            lstEvents.Items.Clear();
            lstEvents.Items.Add("Select competition");
            while (odr.Read()) {
                string sss = odr.GetString(0);
                string extra = "";
                if (odr.GetInt64(1) != 0)
                    extra = " - " + odr.GetInt64(1);
                lstEvents.Items.Add(new ListItem(Global.GetEventDesc(sss, false, false) + extra, odr.GetString(0)));
            }
            odr.Close();
            if (lstEvents.Items.Count >= 0) {
                // SelInd restores a selection after a rebuild, as btnEventLink uses it. Calling
                // SelectWDSFEvent directly re-syncs the API list and the registered lists to the
                // selected heat.
                lstEvents.SelectedIndex = SelInd;
                SelectWDSFEvent(null, null);
            }
        }

        /// <summary>
        /// Runs only when a real heat is selected. Any exception from the API calls falls into the
        /// empty catch, leaving the buttons and lists as they were before the call.
        /// </summary>
        protected void FillRegistered() {
            if (lstEvents.SelectedIndex > 0) {
                string sId = lstEvents.SelectedValue;
                OdbcCommand q = new OdbcCommand("", GetOpenCon());
                q.CommandText = "SELECT IDSFID FROM dbheat WHERE uidheat=?";
                q.Parameters.AddWithValue("@uidheat", HeatId(sId));
                // The stored id is read through its text form and kept in idsfEventId for the
                // later handlers of this request.
                idsfEventId = Int32.Parse(q.ExecuteScalar().ToString());
                try {
                    Wdsf.Api.Client.Models.CompetitionDetail c = apiClient.GetCompetition(idsfEventId);
                    // Buttons follow the remote status: Close is enabled only while "Processing",
                    // Upload while "Registering" or "Processing", and btnLoadCpl and btnLoadOfc
                    // whenever the competition could be fetched.
                    btnLoadCpl.Enabled = btnLoadOfc.Enabled = true;
                    btnClose.Enabled = (c.Status.CompareTo("Processing") == 0);
                    btnUpload.Enabled = ((c.Status.CompareTo("Registering") == 0) || btnClose.Enabled);
                    IList<Wdsf.Api.Client.Models.Official> oo = apiClient.GetOfficials(c.Id);
                    lstOfficReg.Items.Clear();
                    if (oo.Count != 0) {
                        foreach (Wdsf.Api.Client.Models.Official o in oo) {
                            lstOfficReg.Items.Add(o.Name + " - " + o.Nationality);
                        }
                    }
                    IList<Wdsf.Api.Client.Models.ParticipantCouple> cc = apiClient.GetCoupleParticipants(c.Id);
                    lstCompReg.Items.Clear();
                    if (cc.Count != 0) {
                        foreach (Wdsf.Api.Client.Models.ParticipantCouple p in cc) {
                            lstCompReg.Items.Add(p.StartNumber + " " + p.Couple + " " + p.Country);
                        }
                    }
                }
                catch ( Exception ex ) {
                    // no issue
                    
                }
            }
        }

        /// <summary>
        /// Handler for the location filter; reruns the API search with the current txtFilter text.
        /// </summary>
        protected void FilterEvents(object sender, EventArgs e) {
            FillWDSFEvents();
        }

        protected void FillWDSFEvents() {
            // Reads the current event's start and end from _pelvito.gdbevent and widens them by
            // one day on each side, formatted as year-month-day, to bound the API search. With no
            // row for the event, the API list is left untouched.
            OdbcCommand q = new OdbcCommand("SELECT DATE_FORMAT(DATE_SUB(dstart, INTERVAL 1 DAY),'%Y-%m-%d'), DATE_FORMAT(DATE_ADD(dend,INTERVAL 1 DAY),'%Y-%m-%d') " +
                "FROM _pelvito.gdbevent WHERE szid='" + Global.szEvt() + "'", GetOpenCon());
            OdbcDataReader odr = q.ExecuteReader();
            if (odr.Read()) {
                Dictionary<string, string> searchParameters = new Dictionary<string, string>();
                if (txtFilter.Text.Length > 0)
                    searchParameters.Add("location", txtFilter.Text);
                searchParameters.Add("from", odr.GetString(0));
                searchParameters.Add("to", odr.GetString(1));
                // Item text is "Name Id " and the value is the id, so SelectWDSFEvent can find an
                // id inside the text.
                IList<Wdsf.Api.Client.Models.Competition> competitions = apiClient.GetCompetitions(searchParameters);
                lstWDSFEvent.Items.Clear();
                foreach (Wdsf.Api.Client.Models.Competition c in competitions) {
                    lstWDSFEvent.Items.Add(new ListItem(c.Name + " " + c.Id + " ", "" + c.Id));
                }
            }
            odr.Close();
        }

        /// <summary>
        /// Matches the local heat's " - IDSFID" suffix against the API list. For text ending in " -
        /// 4567" it looks for "4567" past the start of each item's text and selects the first hit.
        /// Unlinked heats leave the API selection as it was, and FillRegistered then refreshes the
        /// lists for the heat.
        /// </summary>
        protected void SelectWDSFEvent(object sender, EventArgs e) {
            if (lstEvents.SelectedItem.Text.IndexOf(" - ") > 0) {
                string sDesc = lstEvents.SelectedItem.Text;
                sDesc = sDesc.Substring(sDesc.IndexOf(" - ") + 3);
                for (int d = 0; d < lstWDSFEvent.Items.Count; d++) {
                    if (lstWDSFEvent.Items[d].Text.IndexOf(sDesc) > 0) {
                        lstWDSFEvent.SelectedIndex = d;
                        break;
                    }
                }
            }
            FillRegistered();
        }

        /// <summary>
        /// Stores the chosen API competition id on the selected heat, then sets that competition's
        /// status to PreRegistering. The database update runs first, so an API failure after it
        /// leaves the local link in place; all failures are swallowed. FillEvents then rebuilds the
        /// heat list at the same index so the new suffix appears.
        /// </summary>
        protected void btnEventLink(object sender, EventArgs e) {
            try {
                OdbcCommand q = new OdbcCommand("UPDATE dbheat SET IDSFID=? WHERE uidheat=?", GetOpenCon());
                q.Parameters.AddWithValue("@idsfid", lstWDSFEvent.SelectedValue);
                q.Parameters.AddWithValue("@uidheat", HeatId(lstEvents.SelectedValue));
                q.ExecuteNonQuery();
                Wdsf.Api.Client.Models.CompetitionDetail c = apiClient.GetCompetition(Int32.Parse(lstWDSFEvent.SelectedValue));
                c.Status = "PreRegistering";
                apiClient.UpdateCompetition(c);
                FillEvents(lstEvents.SelectedIndex);
            }
            catch {

            }
        }

        /// <summary>
        /// Searches API persons of type Adjudicator or Chairman by the text before the first comma:
        /// "Smith, Ann - " searches "Smith". If the selection has no comma, as with the prompt
        /// item, Substring throws before the list is cleared, and the catch leaves the list
        /// unchanged.
        /// </summary>
        protected void btnOfficialSel(object sender, EventArgs e) {
            try {
                int iCheckName = lstOfficials.SelectedItem.Text.IndexOf(",");
                Dictionary<string, string> nameSearch = new Dictionary<string, string>();
                nameSearch.Add("name", lstOfficials.SelectedItem.Text.Substring(0, iCheckName));
                nameSearch.Add("type", "Adjudicator,Chairman");
                lstWDSFoffic.Items.Clear();
                // Index 0 is a prompt with an empty value and index 1 a no-match entry valued "0".
                // Matches follow, valued "Min,Country" for btnOfficialLink to split.
                lstWDSFoffic.Items.Add(new ListItem("Select correct match", ""));
                lstWDSFoffic.Items.Add(new ListItem(lstOfficials.SelectedItem.Text.Substring(0, iCheckName) + " - NO NAME MATCH, ENTER MIN", "0"));
                IList<Wdsf.Api.Client.Models.Person> persons = apiClient.GetPersons(nameSearch);
                foreach (Wdsf.Api.Client.Models.Person p in persons) {
                    lstWDSFoffic.Items.Add(new ListItem(p.Name, p.Min + "," + p.Country));
                }
            }
            catch {

            }
        }

        /// <summary>
        /// OdbcCommand binds ? markers by position, so the command text and the AddWithValue calls
        /// must stay in the same order: IDSFID, then IDSFCOUNTRY when present, then wid.
        /// </summary>
        protected void btnOfficialLink(object sender, EventArgs e) {
            try {
                OdbcCommand q = new OdbcCommand("", GetOpenCon());
                string sMin = lstWDSFoffic.SelectedValue;
                q.CommandText = "UPDATE dbofficial SET IDSFID=?";
                // Any OfcMinNumber other than "0" is stored as the MIN as it stands, and the
                // country is left alone. Otherwise the selected match value is split, so
                // "12345678,Germany" stores 12345678 and Germany. A value without a comma, such as
                // the prompt's or the no-match "0", makes Substring throw, and nothing is written.
                if (OfcMinNumber.Value != "0")
                    q.Parameters.AddWithValue("@idsfid", OfcMinNumber.Value);
                else {
                    q.CommandText += ", IDSFCOUNTRY=? ";
                    q.Parameters.AddWithValue("@idsfid", sMin.Substring(0, sMin.IndexOf(",")));
                    q.Parameters.AddWithValue("@country", sMin.Substring(sMin.IndexOf(",") + 1));
                }
                q.CommandText += " WHERE wid=?";
                q.Parameters.AddWithValue("@wid", lstOfficials.SelectedValue);
                HisMinNumber.Value = lstOfficials.SelectedValue;
                q.ExecuteNonQuery();
                FillAdjudicators();
            }
            catch {

            }
        }

        /// <summary>
        /// Runs three API searches for the selected couple: couples by the lead's surname, persons
        /// by the lead's surname, then persons by the follow's surname. From "Smith, John,   Doe,
        /// Jane - " the lead surname is the text before the first comma; the follow part is taken
        /// after the ",  " separator and cut at its next comma. A selection without a comma, such
        /// as the prompt, throws after the three lists are cleared, so they stay empty.
        /// </summary>
        protected void btnCompetitorSel(object sender, EventArgs e) {
            try {
                lstWDSFComp.Items.Clear();
                lstSingleLead.Items.Clear();
                lstSingleFollow.Items.Clear();
                Dictionary<string, string> nameSearch = new Dictionary<string, string>();
                string sName = lstCompetitor.SelectedItem.Text;
                sName = sName.Substring(0, sName.IndexOf(","));
                nameSearch.Add("name", sName);
                IList<Wdsf.Api.Client.Models.Couple> c = apiClient.GetCouples(nameSearch);
                foreach (Wdsf.Api.Client.Models.Couple cc in c) {
                    // Value "Id,Country" is split by btnCompetitorLink and, when a save fails, by
                    // btnCreateCpl.
                    lstWDSFComp.Items.Add(new ListItem(cc.Name + " " + cc.Country + " " + cc.Id, cc.Id + "," + cc.Country));
                }
                nameSearch.Clear();
                lstSingleLead.Items.Add("Select Lead - choose matched if possible");
                sName = lstCompetitor.SelectedItem.Text;
                // The no-match text keeps the full lead name before ",  ", e.g. "Smith, John - NO
                // NAME MATCH, ENTER MIN"; btnCreateCpl later cuts it at " - " and sends "Smith,
                // John" as an unknown name.
                lstSingleLead.Items.Add(new ListItem(sName.Substring(0, sName.IndexOf(",  ")) + " - NO NAME MATCH, ENTER MIN", ""));
                sName = sName.Substring(0, sName.IndexOf(","));
                nameSearch.Add("name", sName);
                IList<Wdsf.Api.Client.Models.Person> p = apiClient.GetPersons(nameSearch);
                foreach (Wdsf.Api.Client.Models.Person pp in p) {
                    // Person values are bare MINs, which btnCreateCpl parses with Int32.Parse.
                    lstSingleLead.Items.Add(new ListItem(pp.Name + " " + pp.Country + " " + pp.Min, "" + pp.Min));
                }

                sName = lstCompetitor.SelectedItem.Text;

                nameSearch.Clear();
                lstSingleFollow.Items.Add("Select Follow - choose matched if possible");
                sName = lstCompetitor.SelectedItem.Text;
                lstSingleFollow.Items.Add(new ListItem(sName.Substring(sName.IndexOf(",  ") + 2) + " - NO NAME MATCH, ENTER MIN", ""));
                sName = sName.Substring(sName.IndexOf(",  ") + 2);
                sName = sName.Substring(0, sName.IndexOf(","));
                nameSearch.Add("name", sName);
                IList<Wdsf.Api.Client.Models.Person> ps = apiClient.GetPersons(nameSearch);
                foreach (Wdsf.Api.Client.Models.Person pp in ps) {
                    lstSingleFollow.Items.Add(new ListItem(pp.Name + " " + pp.Country + " " + pp.Min, "" + pp.Min));
                }
            }
            catch {

            }
        }

        /// <summary>
        /// Stores the chosen API couple id and its country on the lead's dbcomp row, the lidno used
        /// as the list value. Unlike the other link handlers it has no try block, so an exception
        /// here leaves the handler.
        /// </summary>
        protected void btnCompetitorLink(object sender, EventArgs e) {
            OdbcCommand q = new OdbcCommand("", GetOpenCon());
            string sCouple = lstWDSFComp.SelectedValue;
            q.CommandText = "UPDATE dbcomp SET IDSFID=?, szcountry=? WHERE lidno=?";
            q.Parameters.AddWithValue("@idsfid", sCouple.Substring(0, sCouple.IndexOf(",")));
            q.Parameters.AddWithValue("@country", sCouple.Substring(sCouple.IndexOf(",") + 1));
            q.Parameters.AddWithValue("@lidno", lstCompetitor.SelectedValue);
            q.ExecuteNonQuery();
            FillCompetitors();
        }

        /// <summary>
        /// Bulk linking. It first copies idWDSF from _pelvito.subscribers into dbcomp.IDSFID by
        /// matching lidno to widno. Then, for each couple, it searches API couples by the pair of
        /// stored ids, falling back to the joined names, and writes each result to the lead's row,
        /// so with several results the last one written stays. An exception stops the loops, but
        /// both local lists are still refreshed at the end.
        /// </summary>
        protected void btnInitLinks(object sender, EventArgs e) {
            Dictionary<string, string> nameSearch = new Dictionary<string, string>();
            OdbcCommand q = new OdbcCommand("UPDATE dbcomp, _pelvito.subscribers SET IDSFID=idWDSF WHERE lidno=widno AND !IsNull(idWDSF)", GetOpenCon());
            OdbcCommand qq = new OdbcCommand("", GetOpenCon());
            OdbcDataReader odr = null;
            q.ExecuteNonQuery();
            qq.CommandText = "SELECT distinct him.lidno, concat(him.szlast,', ', him.szFirst, ',  ', her.szlast,', ',her.szfirst), " +
                " him.IDSFID, her.IDSFID FROM dbcomp as him, dbcomp as her, dbentry WHERE uidht&0xFF000000 = 0x44000000 AND him.lidno=lidlead " +
                "AND her.lidno=lidfollow ORDER BY him.IDSFID, him.szlast, him.szfirst";
            odr = qq.ExecuteReader();
            try {
                while (odr.Read()) {
                    nameSearch.Clear();
                    // The "min" search sends both stored ids joined by a comma, lead first; the
                    // name fallback sends the list text, which here has no id suffix.
                    nameSearch.Add("min", odr.GetString(2) + "," + odr.GetString(3));
                    IList<Wdsf.Api.Client.Models.Couple> c = apiClient.GetCouples(nameSearch);
                    if (c.Count == 0) {
                        nameSearch.Clear();
                        nameSearch.Add("name", odr.GetString(1));
                        c = apiClient.GetCouples(nameSearch);
                    }
                    if (c.Count > 0) {
                        foreach (Wdsf.Api.Client.Models.Couple cc in c) {
                            q.Parameters.Clear();
                            q.CommandText = "UPDATE dbcomp SET IDSFID=?, szcountry=? WHERE lidno=?";
                            q.Parameters.AddWithValue("@idsfid", cc.Id);
                            // Single quotes are removed from the country before it is stored.
                            q.Parameters.AddWithValue("@country", cc.Country.Replace("'", ""));
                            q.Parameters.AddWithValue("@lidno", odr.GetInt64(0));
                            q.ExecuteNonQuery();
                        }
                    }
                }
                odr.Close();
                q.Parameters.Clear();
                // Clears every couple IDSFID that has no '-', which drops values copied from
                // subscribers unless they contain one.
                q.CommandText = "UPDATE dbcomp SET IDSFID='' WHERE INSTR(IDSFID,'-')=0";
                q.ExecuteNonQuery();

                // Only rows whose role is exactly Adjudicator are matched here, unlike
                // FillAdjudicators, which also lists chair roles. Names go out as "Last, First",
                // and as with couples the last API result written wins.
                qq.CommandText = "SELECT wid, concat(szlast,', ', szFirst), IDSFID " +
                "FROM dbofficial WHERE szrole='Adjudicator' ORDER BY IDSFID/IDSFID, wjid";
                odr = qq.ExecuteReader();
                while (odr.Read()) {
                    // Each official's name is appended to lblError as it is processed.
                    lblError.Text += odr.GetString(1) + "<br>";
                    nameSearch.Clear();
                    nameSearch.Add("name", odr.GetString(1));
                    IList<Wdsf.Api.Client.Models.Person> p = apiClient.GetPersons(nameSearch);
                    if (p.Count > 0) {
                        foreach (Wdsf.Api.Client.Models.Person pp in p) {
                            q.Parameters.Clear();
                            q.CommandText = "UPDATE dbofficial SET IDSFID=?, IDSFCOUNTRY=? WHERE wid=?";
                            q.Parameters.AddWithValue("@idsfid", "" + pp.Min);
                            q.Parameters.AddWithValue("@country", pp.Country);
                            q.Parameters.AddWithValue("@wid", odr.GetInt64(0));
                            q.ExecuteNonQuery();
                        }
                    }
                }
                odr.Close();
            }
            catch {
            }
            FillCompetitors();
            FillAdjudicators();
        }

        /// <summary>
        /// Creates a couple on the API from the selected local couple and the chosen or typed lead
        /// and follow. The name is the list text before " - ", e.g. "Smith, John,   Doe, Jane", and
        /// lstAge supplies the age group unless a resolved person replaces it. The follow is
        /// resolved first and the lead second, so when both resolve, the lead's country and age
        /// group win.
        /// </summary>
        protected void btnCreateCpl(object sender, EventArgs e) {
            lblError.Text = "";
            string sName = lstCompetitor.SelectedItem.Text;
            Wdsf.Api.Client.Models.CoupleDetail c = new Wdsf.Api.Client.Models.CoupleDetail();
            c.Country = "";
            c.Status = "ACTIVE";
            c.Division = "General";
            c.AgeGroup = lstAge.SelectedItem.Text;
            c.Name = sName.Substring(0, sName.IndexOf(" - "));
            try {

                // Both lists must be past their prompt; index 1 means no match was chosen, and
                // index 2 or above is an API person.
                if (lstSingleFollow.SelectedIndex > 0 && lstSingleLead.SelectedIndex > 0) {
                    if (lstSingleFollow.SelectedIndex > 1) {
                        Wdsf.Api.Client.Models.PersonDetail p = apiClient.GetPerson(Int32.Parse(lstSingleFollow.SelectedItem.Value));
                        c.WomanMinSpecified = true;
                        c.WomanMin = p.Min;
                        c.Country = p.Country;
                        c.AgeGroup = p.AgeGroup;
                    }
                    else {
                        // For a no-match follow, a positive typed MIN is looked up. If the lookup
                        // throws, the unknown name is sent together with that MIN; with no usable
                        // MIN, only the unknown name is sent.
                        int min = 0;
                        try {
                            min = Int32.Parse(HerMinNumber.Value);
                        }
                        catch { }
                        if (min > 0 ) {
                            try { 
                                Wdsf.Api.Client.Models.PersonDetail p = apiClient.GetPerson(min);
                                c.WomanMinSpecified = true;
                                c.WomanMin = p.Min;
                                c.Country = p.Country;
                                c.AgeGroup = p.AgeGroup;
                            }
                            catch {
                                sName = lstSingleFollow.SelectedItem.Text;
                                c.UnknownWomanName = sName.Substring(0, sName.IndexOf(" - "));
                                c.WomanMin = min;
                                c.UnknownWomanNameSpecified = true;
                                c.WomanMinSpecified = true;
                            }
                        }
                        else {
                            sName = lstSingleFollow.SelectedItem.Text;
                            c.UnknownWomanName = sName.Substring(0, sName.IndexOf(" - "));
                            c.UnknownWomanNameSpecified = true;
                            c.WomanMinSpecified = false;
                        }
                    }
                    if (lstSingleLead.SelectedIndex > 1) {
                        Wdsf.Api.Client.Models.PersonDetail p = apiClient.GetPerson(Int32.Parse(lstSingleLead.SelectedItem.Value));
                        c.ManMinSpecified = true;
                        c.ManMin = p.Min;
                        c.Country = p.Country;
                        c.AgeGroup = p.AgeGroup;
                    }
                    else {
                        // Same three cases as for the follow, using HisMinNumber; a resolved
                        // lead's name is also appended to lblError.
                        int min = 0;
                        try {
                            min = Int32.Parse(HisMinNumber.Value);
                        }
                        catch { }
                        if (min > 0) {
                            try {
                                Wdsf.Api.Client.Models.PersonDetail p = apiClient.GetPerson(min);
                                c.ManMinSpecified = true;
                                c.ManMin = p.Min;
                                c.Country = p.Country;
                                c.AgeGroup = p.AgeGroup;
                                lblError.Text += p.Name + "<br>";
                            }
                            catch {
                                sName = lstSingleLead.SelectedItem.Text;
                                c.UnknownManName = sName.Substring(0, sName.IndexOf(" - "));
                                c.ManMin = min;
                                c.UnknownManNameSpecified = true;
                                c.ManMinSpecified = true;
                            }
                        } else {
                            sName = lstSingleLead.SelectedItem.Text;
                            c.UnknownManName = sName.Substring(0, sName.IndexOf(" - "));
                            c.UnknownManNameSpecified = true;
                            c.ManMinSpecified = false;
                        }
                    }

                    // Country falls back to the lead's dbcomp.szCountry, then to "United States"
                    // when neither the API people nor the database supply one.
                    if (c.Country == "") {
                        OdbcCommand q = new OdbcCommand("SELECT szCountry FROM dbcomp WHERE lidno=?", GetOpenCon());
                        q.Parameters.AddWithValue("@lidno", lstCompetitor.SelectedValue);
                        try {
                            c.Country = q.ExecuteScalar().ToString();
                        }
                        catch { }
                        if (c.Country == "") {
                            c.Country = "United States";
                        }
                    }

                    if (lblError.Text.Length > 0) {
                        errBox.Visible = true;
                    }
                    // A failed save is retried as an update of the couple chosen in lstWDSFComp,
                    // whose value starts with its id. Only if that also fails is the first
                    // exception's inner text, after its first 41 characters, reported.
                    try {
                        apiClient.SaveCouple(c);
                    }
                    catch (Exception exc) {
                        string sCouple = lstWDSFComp.SelectedValue;
                        c.Id = sCouple.Substring(0, sCouple.IndexOf(","));
                        try {
                            apiClient.UpdateCouple(c);
                        }
                        catch {
                            lblError.Text += "ERROR: " + exc.InnerException.ToString().Substring(41) + "<br>";
                            errBox.Visible = true;
                        }
                    }
                    // Re-runs the searches so the lists show the couple just created or updated.
                    btnCompetitorSel(sender, e);
                }
                else {
                    lblError.Text = "Must select individuals to create couple";
                    errBox.Visible = true;
                }

            }
            catch {

            }
        }

        /// <summary>
        /// Replaces the API officials of the linked competition with the heat's judges. It reads
        /// IDSFID and the szJudges list of wjid numbers, deletes every official the competition
        /// has, adds one Adjudicator per judge in wjid order, adds the first WDSF Chair as
        /// Chairman, then sets the status to Registering. Failed single saves are collected in
        /// lblError; any other exception ends the run with its inner exception text.
        /// </summary>
        protected void SendOfficials(object sender, EventArgs e) {
            if (lstEvents.SelectedIndex > 0) {
                try {
                    int iCnt = 0;
                    string sID = lstEvents.SelectedValue;
                    string szJudges = "";
                    OdbcCommand q = new OdbcCommand("", GetOpenCon());
                    q.CommandText = "SELECT IDSFID, szJudges FROM dbheat WHERE uidheat=?";
                    q.Parameters.AddWithValue("@uidheat", HeatId(sID));
                    OdbcDataReader odr = q.ExecuteReader();
                    if (odr.Read()) {
                        idsfEventId = odr.GetInt32(0);
                        szJudges = odr.GetString(1);
                    }
                    else {
                        // With no heat row nothing is sent, and FillRegistered is skipped as well.
                        return;
                    }
                    odr.Close();
                    lblError.Text = "";
                    errBox.Visible = false;
                    Wdsf.Api.Client.Models.CompetitionDetail c = null;
                    try {
                        c = apiClient.GetCompetition(idsfEventId);
                    }
                    catch (Exception exc) {
                        lblError.Text += "ERROR: " + exc.Message + "<br>";
                        errBox.Visible = true;
                        return;
                    }

                    // Existing officials are deleted first, so a repeated send does not add
                    // duplicates.
                    IList<Wdsf.Api.Client.Models.Official> oo = apiClient.GetOfficials(c.Id);
                    foreach (Wdsf.Api.Client.Models.Official o in oo) {
                        apiClient.DeleteOfficial(o.Id);
                    }


                    q.Parameters.Clear();
                    q.CommandText = "SELECT IDSFID, wjid FROM dbofficial WHERE wjid in (" + szJudges + ") order by wjid";
                    odr = q.ExecuteReader();
                    while (odr.Read()) {
                        // The adjudicator letter comes from wjid counting from 10: wjid 10 gives
                        // 'A' (65 + 0) and 12 gives 'C'. UploadResults maps officials back to wjid
                        // through the same letter.
                        Wdsf.Api.Client.Models.OfficialDetail o = new Wdsf.Api.Client.Models.OfficialDetail {
                            CompetitionId = c.Id,
                            Min = odr.GetInt32(0),
                            Task = "Adjudicator",
                            AdjudicatorChar = ((char)(65 + (odr.GetInt32(1) - 10))).ToString()
                        };
                        iCnt++;
                        try {
                            apiClient.SaveOfficial(o);
                        }
                        catch (Exception exc) {
                            lblError.Text += exc.InnerException.ToString().Substring(41) +
                                " " + o.AdjudicatorChar + "<br>";
                        }
                    }
                    odr.Close();
                    // Only the first row is read, so at most one Chairman is added; the IDSFID
                    // filter skips officials without a MIN.
                    q.CommandText = "SELECT IDSFID, wjid FROM dbofficial WHERE IDSFID!=0 AND INSTR(szrole,'WDSF Chair')>0";
                    odr = q.ExecuteReader();
                    if (odr.Read()) {
                        Wdsf.Api.Client.Models.OfficialDetail o = new Wdsf.Api.Client.Models.OfficialDetail {
                            CompetitionId = c.Id,
                            Min = odr.GetInt32(0),
                            Task = "Chairman"
                        };
                        iCnt++;
                        try {
                            apiClient.SaveOfficial(o);
                        }
                        catch (Exception exc) {
                            lblError.Text += exc.InnerException.ToString().Substring(41) +
                                " " + o.AdjudicatorChar + "<br>";
                        }
                    }
                    odr.Close();

                    c.Status = "Registering";
                    if (!apiClient.UpdateCompetition(c)) {
                        lblError.Text += "Update Competition Registering Failed <br>";
                    }
                }
                catch (Exception exc) {
                    lblError.Text += "" + exc.InnerException + "<br>";
                }
                if (lblError.Text.Length > 0) {
                    errBox.Visible = true;
                }
                FillRegistered();
            }
        }

        /// <summary>
        /// Replaces the API couple participants of the linked competition with the heat's entries.
        /// Each entry's lead dbcomp row supplies the couple id, and wcno becomes the start number;
        /// entries whose lead has an empty IDSFID are skipped without a message. The status is then
        /// set to Registering.
        /// </summary>
        protected void SendCouples(object sender, EventArgs e) {
            if (lstEvents.SelectedIndex > 0) {
                try {
                    int iCnt = 0;
                    string sID = lstEvents.SelectedValue;
                    OdbcCommand q = new OdbcCommand("", GetOpenCon());
                    q.CommandText = "SELECT IDSFID, szJudges FROM dbheat WHERE uidheat=?";
                    q.Parameters.AddWithValue("@uidheat", HeatId(sID));
                    OdbcDataReader odr = q.ExecuteReader();
                    if (odr.Read()) {
                        idsfEventId = odr.GetInt32(0);
                    }
                    else {
                        return;
                    }
                    odr.Close();
                    lblError.Text = "";
                    errBox.Visible = false;
                    Wdsf.Api.Client.Models.CompetitionDetail c = null;
                    try {
                        c = apiClient.GetCompetition(idsfEventId);
                    }
                    catch (Exception exc) {
                        lblError.Text += "ERROR: " + exc.Message.ToString() + "<br>";
                        errBox.Visible = true;
                        return;
                    }

                    // Deleting every participant first keeps repeated sends from adding duplicates
                    // and drops couples no longer entered.
                    IList<Wdsf.Api.Client.Models.ParticipantCouple> cc = apiClient.GetCoupleParticipants(c.Id);
                    foreach (Wdsf.Api.Client.Models.ParticipantCouple p in cc) {
                        apiClient.DeleteCoupleParticipant(p.Id);
                    }

                    q.Parameters.Clear();
                    q.CommandText = "SELECT IDSFID, wcno FROM dbentry, dbcomp WHERE lidlead=lidno " +
                        "AND uidht=? ORDER BY wcno";
                    q.Parameters.AddWithValue("@uidht", HeatId(sID));
                    odr = q.ExecuteReader();
                    Wdsf.Api.Client.Models.CoupleDetail couple = null;
                    while (odr.Read()) {
                        try {
                            // A failure to fetch or save one couple is noted in lblError, and the
                            // loop moves on to the next entry.
                            if (odr.GetString(0).Length > 0) {
                                couple = apiClient.GetCouple(odr.GetString(0));
                                Wdsf.Api.Client.Models.ParticipantCoupleDetail pc = new Wdsf.Api.Client.Models.ParticipantCoupleDetail {
                                    CompetitionId = c.Id,
                                    CoupleId = couple.Id,
                                    StartNumber = odr.GetInt32(1),
                                };
                                iCnt++;
                                try {
                                    apiClient.SaveCoupleParticipant(pc);
                                }
                                catch (Exception exc) {
                                    lblError.Text += exc.InnerException.ToString().Substring(41) +
                                        " " + pc.StartNumber + "<br>";
                                }
                            }
                        }
                        catch (Exception exc) {
                            lblError.Text += exc.InnerException.ToString().Substring(41) +
                                        " " + odr.GetString(0) + "<br>";
                        }
                    }
                    foreach (Wdsf.Api.Client.Models.ParticipantCouple p in apiClient.GetCoupleParticipants(c.Id)) {
                        Wdsf.Api.Client.Models.ParticipantCoupleDetail pc = apiClient.GetCoupleParticipant(p.Id);
                        pc.Rounds.Clear();
                    }
                    odr.Close();

                    c.Status = "Registering";
                    if (!apiClient.UpdateCompetition(c)) {
                        lblError.Text += "Update Competition Registering Failed <br>";
                    }
                }
                catch (Exception exc) {
                    lblError.Text += "" + exc.InnerException + "<br>";
                }
                if (lblError.Text.Length > 0) {
                    errBox.Visible = true;
                }
                FillRegistered();
            }
        }

        /// <summary>
        /// Maps a one-letter dance code to the dance name sent to the API. 'F' and 'S' depend on
        /// fAmer: 'S' gives "SWING" when it is true and "SAMBA" when it is false. Any unlisted code
        /// gives "Other".
        /// </summary>
        public string chDanceToStr(char ch, bool fAmer) {
            string sss = "";
            switch (ch) {
                case 'W': sss = "WALTZ"; break;
                case 'T': sss = "TANGO"; break;
                case 'V': sss = "VIENNESE WALTZ"; break;
                case 'F': sss = (fAmer) ? "FOXTROT" : "SLOW FOXTROT"; break;
                case 'Q': sss = "QUICKSTEP"; break;
                case 'C': sss = "CHA CHA CHA"; break;
                case 'R': sss = "RUMBA"; break;
                case 'J': sss = "JIVE"; break;
                case 'S': sss = fAmer ? "SWING" : "SAMBA"; break;
                case 'P': sss = "PASO DOBLE"; break;
                case 'B': sss = "BOLERO"; break;
                case 'M': sss = "MAMBO"; break;
                default: sss = "Other"; break;
            }
            return sss;
        }

        /// <summary>
        /// Sets the linked competition to Closed using idsfEventId as FillRegistered set it during
        /// this request's Page_Load, so the heat selected when the page was posted decides which
        /// competition is closed.
        /// </summary>
        protected void CloseComp(object sender, EventArgs e) {
            Wdsf.Api.Client.Models.CompetitionDetail c = apiClient.GetCompetition(idsfEventId);
            c.Status = "Closed";
            lblError.Text = "";
            try {
                // A false return is reported with the client's LastApiMessage; a thrown exception
                // replaces the whole error text.
                if (!apiClient.UpdateCompetition(c)) {
                    lblError.Text += apiClient.LastApiMessage + "<br>";
                }
            }
            catch (Exception exc) {
                lblError.Text = exc.InnerException.ToString();
            }
            if (lblError.Text.Length > 0) {
                errBox.Visible = true;
            }
        }

        /// <summary>
        /// Uploads the selected heat's results to the linked competition. It reads the heat's
        /// judges, dances, round count and flags, maps each judge to an API official id through a
        /// temporary EVID column, and numbers rounds through a temporary iRnd column on dbentry. It
        /// then closes registration, rebuilds every participant's rounds and scores, drops the
        /// temporary columns and sets the status to Processing.
        /// </summary>
        protected void UploadResults(object sender, EventArgs e) {
            if (lstEvents.SelectedIndex > 0) {

                // Heat variables
                string sID = lstEvents.SelectedValue;
                string szJudges = "";
                bool maxed = false;
                uint uidheat = 0;
                string szdances = "";
                string szdancesFinal = "";
                int iDanceCount = 0;
                int iJudges = 0;
                int cRounds = 0;
                bool fAmer = false;

                OdbcCommand q = new OdbcCommand("", GetOpenCon());
                // Fetched with the idsfEventId that FillRegistered set during Page_Load. The heat
                // row read below overwrites that field, but this competition object is already
                // loaded.
                Wdsf.Api.Client.Models.CompetitionDetail c = apiClient.GetCompetition(idsfEventId);
                lblError.Text = "";

                q.CommandText = "SELECT (fflags&0x3)!=0, szJudges, szdances, cRounds, uidheat, uidbase, IDSFID FROM dbheat WHERE uidheat=?";
                q.Parameters.AddWithValue("@uidheat", HeatId(sID));
                OdbcDataReader odr = q.ExecuteReader();
                if (odr.Read()) {
                    // maxed is true when either of the two low bits of fflags is set; it changes
                    // how non-final rounds are named further down.
                    maxed = odr.GetBoolean(0);
                    // Spaces are removed so the judge count works on the bare list. n two-digit
                    // wjid values with commas take 3n-1 characters, so (3n-1+2)/3 is n; "10,11,12"
                    // gives (8+2)/3 = 3.
                    szJudges = odr.GetString(1).Replace(" ", "");
                    szdancesFinal = szdances = odr.GetString(2);
                    cRounds = odr.GetInt32(3);
                    // A heat stored with 0 rounds is treated as a single round, which is then the
                    // final.
                    if (cRounds == 0)
                        cRounds = 1;
                    uidheat = (uint)odr.GetInt64(4);
                    // Values below 0xFFFFFF are replaced with uidbase before fAmer is taken from
                    // bits 0xF0, where 0x30 or 0x40 selects the alternate names in chDanceToStr.
                    if (uidheat < 0xFFFFFF) {
                        uidheat = (uint)odr.GetInt64(5);
                    }
                    fAmer = (uidheat & 0xF0) == 0x30 || (uidheat & 0xF0) == 0x40;

                    iDanceCount = szdances.Length;
                    iJudges = (szJudges.Length + 2) / 3;
                    idsfEventId = odr.GetInt32(6);
                }
                else {
                    lblError.Text = "Error getting Heat Information - Make sure heat is linked";
                    errBox.Visible = true;
                    return;
                }
                odr.Close();
                // With more than one round, the selected heat is the base: the final's dances come
                // from the heat with this uidbase and iRound 0, while szdances keeps the selected
                // heat's list for earlier rounds.
                if (cRounds > 1) {
                    q.CommandText = "SELECT szdances FROM dbheat WHERE uidbase=? AND iRound=0";
                    q.Parameters.Clear();
                    q.Parameters.AddWithValue("@uidbase", HeatId(sID));
                    szdancesFinal = q.ExecuteScalar().ToString();
                }
                q.Parameters.Clear();

                // Lookup WDSF IDs for judges
                IList<Wdsf.Api.Client.Models.Official> oo = apiClient.GetOfficials(c.Id);
                // Indexed by position in the heat's judge list. iidsf holds wjid - 10, the judge's
                // zero-based letter, and iOffID holds the API official id; both have room for 30
                // judges.
                int[] iidsf = new int[30];
                int[] iOffID = new int[30];
                int iCnt;
                if (oo.Count != 0) {
                    // EVID is a scratch column: the add may fail when the column already exists,
                    // and the column is dropped again after the read below.
                    q.CommandText = "ALTER TABLE dbofficial ADD COLUMN `EVID` INTEGER UNSIGNED NOT NULL AFTER `IDSFCOUNTRY`";
                    try {
                        q.ExecuteNonQuery();
                    }
                    catch { }
                    foreach (Wdsf.Api.Client.Models.Official o in oo) {
                        // The letter after '(' in the official's name maps back to wjid: "(C)"
                        // gives 'C' - 'A' + 10 = 12. When the character after '(' is ')', there is
                        // no letter, and the official is skipped.
                        string type = o.Name;
                        type = type.Substring(type.IndexOf('(') + 1, 1);
                        if (type.IndexOf(')') < 0) {
                            int index = (int)(type[0] - 'A' + 10);
                            q.CommandText = "UPDATE dbofficial SET EVID=" + o.Id + " WHERE wjid=" + index;
                            q.ExecuteNonQuery();
                        }
                    }
                }
                // Rows come back in wjid order. iidsf[j] later selects the judge's block in
                // adjmarks, and iOffID[j] is the official the score is credited to.
                q.CommandText = "SELECT wjid-10, EVID FROM dbofficial WHERE wjid IN (" + szJudges + ") ORDER BY wjid";
                odr = q.ExecuteReader();
                iCnt = 0;
                while (odr.Read()) {
                    iidsf[iCnt] = odr.GetInt32(0);
                    iOffID[iCnt] = odr.GetInt32(1);
                    iCnt++;
                }
                odr.Close();
                q.CommandText = "ALTER TABLE dbofficial DROP COLUMN `EVID`";
                try {
                    q.ExecuteNonQuery();
                }
                catch { }

                // iRnd numbers each entry's round within the heat as crounds - iround. With 3
                // rounds the final (iround 0) gets 3 and the row with iround 2 gets 1; a heat with
                // crounds 0 gets 1. Entries of the base heat and of every heat with this uidbase
                // are updated.
                q.CommandText = "DESCRIBE dbentry iRnd";
                odr = q.ExecuteReader();
                if (!odr.HasRows) {
                    odr.Close();
                    q.CommandText = "ALTER TABLE dbentry ADD COLUMN iRnd INTEGER UNSIGNED NOT NULL DEFAULT 0";
                    q.ExecuteNonQuery();
                }
                else {
                    odr.Close();
                }
                q.CommandText = "UPDATE dbentry, dbheat SET iRnd = if(crounds=0,1,(crounds-iround)) " +
                    "WHERE uidht=uidheat and (uidheat=? OR uidbase=?)";
                q.Parameters.AddWithValue("@uidheat", HeatId(sID));
                q.Parameters.AddWithValue("@uidbase", HeatId(sID));
                q.ExecuteNonQuery();
                q.Parameters.Clear();

                // Registration is closed before participant results are written, and the status
                // moves to Processing only after all participants are updated.
                c.Status = "RegistrationClosed";
                if (!apiClient.UpdateCompetition(c)) {
                    lblError.Text += "Update Competition Registration Closed Failed <br>";
                }

                IList<Wdsf.Api.Client.Models.ParticipantCouple> cc = apiClient.GetCoupleParticipants(c.Id);
                foreach (Wdsf.Api.Client.Models.ParticipantCouple p in cc) {
                    Wdsf.Api.Client.Models.ParticipantCoupleDetail pc = apiClient.GetCoupleParticipant(p.Id);
                    string sRound, szRank;
                    pc.Rounds.Clear();
                    iCnt = 0;
                    // Entries are matched by start number alone. The iRnd != 0 filter keeps those
                    // the update above numbered, and when the column was just added with default 0
                    // that means only this heat's entries. Rows come in round order.
                    q.CommandText = "SELECT iPlace, iRnd, adjmarks, wcno, fcheckin FROM dbentry WHERE wcno='" + pc.StartNumber + "' AND iRnd!=0" +
                        "  ORDER BY iRnd";
                    odr = q.ExecuteReader();
                    // A participant with no numbered entry is reported as Noshow with no rounds.
                    if (!odr.HasRows) {
                        pc.Status = "Noshow";
                    }
                    else {
                        while (odr.Read()) {
                            // iCnt counts rounds: it is advanced once per entry row and then set
                            // to that row's iRnd, so the inner loop below fills any rounds the
                            // couple skipped.
                            iCnt++;
                            int iPlacement = odr.GetInt32(0);
                            int ifinalRnd = odr.GetInt32(1);
                            long fFlags = odr.GetInt64(4);
                            bool fWDX = (fFlags & 0x0010) != 0; // bit 4 is ELIM
                            // The low three bits of fcheckin give the reason: bit value 4 means
                            // Withdrawn, 1 or 2 means Excused, and none means Noshow.
                            fFlags = fFlags & 0x00000007;
                            long fDNFlags = fFlags;
                            sRound = "";
                            // Rounds between the last one written and this row's round get a
                            // placeholder in which every judge marks the couple in every dance.
                            // With 3 rounds, entries with iRnd 1 and 3 write round 1 with real
                            // marks, a placeholder for round 2, then the final.
                            while(iCnt < ifinalRnd) {
                                sRound = "" + iCnt;
                                // With maxed set, round 2 is named "R" and later rounds shift down
                                // by one, giving 1, R, 2, 3 and so on; the final is always "F".
                                if (maxed) {
                                    if (iCnt == 2)
                                        sRound = "R";
                                    else if (iCnt > 2) {
                                        sRound = "" + (iCnt - 1);
                                    }
                                }
                                Wdsf.Api.Client.Models.Round r1 = new Wdsf.Api.Client.Models.Round {
                                    Name = sRound
                                };
                                for (int i = 0; i < szdances.Length; i++) {
                                    Wdsf.Api.Client.Models.Dance d = new Wdsf.Api.Client.Models.Dance {
                                        Name = chDanceToStr(szdances[i], fAmer)
                                    };
                                    for (int j = 0; j < iJudges; j++) {
                                        Wdsf.Api.Client.Models.MarkScore m = new Wdsf.Api.Client.Models.MarkScore {
                                            IsSet = true,
                                            OfficialId = iOffID[j]
                                        };
                                        d.Scores.Add(m);
                                    }
                                    r1.Dances.Add(d);
                                }
                                // A withdrawn, excused or absent entry sets the participant's
                                // status instead of adding the round.
                                if (fWDX) {
                                    if ((fDNFlags & 4) != 0) {
                                        pc.Status = "Withdrawn";
                                    }
                                    else if ((fDNFlags & 3) != 0) {
                                        pc.Status = "Excused";
                                    }
                                    else {
                                        pc.Status = "Noshow";
                                    }
                                }
                                else {
                                    pc.Rounds.Add(r1);
                                }
                                iCnt++;
                            }

                            sRound = "" + ifinalRnd;
                            if (ifinalRnd == cRounds) {
                                sRound = "F";
                            }
                            else if (maxed) {
                                if (ifinalRnd == 2)
                                    sRound = "R";
                                else if (ifinalRnd > 2) {
                                    sRound = "" + (ifinalRnd - 1);
                                }
                            }
                            Wdsf.Api.Client.Models.Round r = new Wdsf.Api.Client.Models.Round {
                                Name = sRound
                            };
                            szRank = odr.GetString(2); // Get adjmarks as end of mapping for dances, judges

                            for (int i = 0; i < szdances.Length; i++) {
                                Wdsf.Api.Client.Models.Dance d = new Wdsf.Api.Client.Models.Dance();

                                // The final uses the final heat's dance list at the same
                                // positions, so that list needs at least as many codes as
                                // szdances.
                                if (sRound == "F") {
                                    d.Name = chDanceToStr(szdancesFinal[i], fAmer);
                                }
                                else {
                                    d.Name = chDanceToStr(szdances[i], fAmer);
                                }
                                for (int j = 0; j < iJudges; j++) {
                                    // adjmarks holds one character per judge letter and dance: the
                                    // judge's block iidsf[j] times the dance count, plus the dance
                                    // index. With 3 dances, judge C (iidsf 2) in dance 1 reads
                                    // character 2*3+1 = 7.
                                    int ji = iidsf[j] * iDanceCount + i;
                                    // In the final, each character is a one-digit rank; in earlier
                                    // rounds, '1' means the judge marked the couple, and any other
                                    // character adds no score.
                                    if (sRound == "F") {
                                        Wdsf.Api.Client.Models.FinalScore m = new Wdsf.Api.Client.Models.FinalScore {
                                            Rank = Int32.Parse(szRank[ji].ToString()),
                                            OfficialId = iOffID[j]
                                        };
                                        d.Scores.Add(m);
                                    }
                                    else {
                                        if (szRank[ji] == '1') {
                                            Wdsf.Api.Client.Models.MarkScore m = new Wdsf.Api.Client.Models.MarkScore {
                                                OfficialId = iOffID[j]
                                            };
                                            d.Scores.Add(m);
                                        }
                                    }
                                }
                                r.Dances.Add(d);
                            }
                            if (fWDX) {
                                if ((fDNFlags & 4) != 0) {
                                    pc.Status = "Withdrawn";
                                }
                                else if ((fDNFlags & 3) != 0) {
                                    pc.Status = "Excused";
                                }
                                else {
                                    pc.Status = "Noshow";
                                }
                            }
                            else {
                                pc.Rounds.Add(r);
                            }
                            // Moves iCnt to this row's round so the next row's gap filling starts
                            // after it. A non-zero placement sets the rank, and a later row's
                            // placement replaces an earlier one.
                            iCnt = ifinalRnd;
                            if (iPlacement != 0)
                                pc.Rank = "" + iPlacement;
                        }
                    }
                    odr.Close();
                    // Each participant is updated even when its rounds are empty; a false return
                    // is reported with the client's message.
                    if (!apiClient.UpdateCoupleParticipant(pc)) {
                        lblError.Text += "Update Couple failed: " + pc.StartNumber
                            + " " + apiClient.LastApiMessage + "<br>";
                    }
                }

                // iRnd is a scratch column for this upload only; a failed drop is ignored.
                q.CommandText = "ALTER TABLE dbentry DROP COLUMN iRnd";
                try {
                    q.ExecuteNonQuery();
                }
                catch { }
                // Close becomes available only when the Processing update succeeds.
                c.Status = "Processing";
                if (!apiClient.UpdateCompetition(c)) {
                    lblError.Text += "Update Competition Processing Failed <br>" + apiClient.LastApiMessage + "<br>";
                }
                else {
                    btnClose.Enabled = true;
                }
                if (lblError.Text.Length > 0) {
                    errBox.Visible = true;
                }
            }
        }
    }
}
