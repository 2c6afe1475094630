/*
 * Runs a web page where an account holder picks a division, age, skill and one or more heats from
 * cascading lists, then enters a lead and follow (or one participant) into those heats. Page_Load
 * fills the division list and restores earlier picks from cookies. lstAgeFill, lstSklFill and
 * lstStyFill each clear the lists below them and refill from the next byte of the packed heat id,
 * moving on by themselves when only one choice remains. AddEntry checks the chosen people and runs
 * FVerifyMembership, then inserts pending entry rows marked with a fee of -1 and settles them in a
 * second update. One lazily opened ODBC connection serves all queries, most of them through one
 * shared command object. A Manage cookie of "1" shows hidden divisions and lets entries through
 * despite membership problems.
 */
using System;
using System.Data;
using System.Web;
using System.Web.SessionState;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using System.Data.Odbc;

namespace Onsite_Server.Registration
{
	/// <summary>
	/// Code-behind for the entry page; its protected control fields are bound by ID to the page
	/// markup, and the handlers below share the cmd/rs pair and the connection.
	/// </summary>
	public class acctEntry : System.Web.UI.Page
    {        
		// the form keys of a postback's target and argument, which System.Web keeps internal
		const string postEventSourceID = "__EVENTTARGET";
		const string postEventArgumentID = "__EVENTARGUMENT";
        /// <summary>
        /// Account number from the AcctID cookie; parsed with long.Parse when it is written into
        /// entry rows and into their cleanup filters.
        /// </summary>
        private string AcctID = "";         
        /// <summary>
        /// Event end date as yyyy-mm-dd, loaded by FVerifyMembership before it calls sub2Update,
        /// which compares each membership expiry against it.
        /// </summary>
        private string dateEnd = "";
        /// <summary>
        /// Copied from Global.fLock on each load; when set, FEventOpen checks capacity and AddEntry
        /// files entries under the heat's uidgroup.
        /// </summary>
        private bool fSchedLocked = false;

        /// <summary>
        /// Reused by nearly every method; its CommandText is overwritten before each statement, so
        /// a method that still needs an earlier result must read it before issuing the next query.
        /// </summary>
        private OdbcCommand cmd;
        private OdbcDataReader rs;
        
        /// <summary>
        /// Opened on first use by GetOpenCon and closed in Page_Unload.
        /// </summary>
        private OdbcConnection odbcCon = null;

        protected HtmlForm entform;
        protected DropDownList lstDiv;
        protected DropDownList lstAge;
        protected DropDownList lstSkill;
        protected System.Web.UI.WebControls.Button btnAddEntry;
        protected Panel MultiInstr;
        protected System.Web.UI.WebControls.Label lblInstr;
        protected Panel SoloDesc;
        protected TextBox edSoloText;
        protected RegularExpressionValidator ExprTxt1;
        protected HtmlTableCell pnlStyle;
        protected ListBox lstStyle;
        protected HtmlTableCell EntryListCell;
        protected HtmlGenericControl divFixMemb;
        protected System.Web.UI.WebControls.Button btnCloseMemb;
        /// <summary>
        /// bidCheck, rinLead and rinFollow keep the division byte and the two person numbers from
        /// the last membership check, so btnFix_Click can rerun that check on a later postback.
        /// </summary>
        protected HiddenField bidCheck;
        protected System.Web.UI.WebControls.Label lblLead;
        protected System.Web.UI.WebControls.Label lblLLast;
        protected HiddenField rinLead;
        protected System.Web.UI.WebControls.Label lblFollow;
        protected System.Web.UI.WebControls.Label lblFLast;
        protected HiddenField rinFollow;
        /// <summary>
        /// Each tr row pairs a lead cell and a follow cell for one membership kind;
        /// FVerifyMembership shows a row only when the division's requirement mask has bits in that
        /// kind's nibble.
        /// </summary>
        protected TableRow trUSA;
        protected TableCell tdUSAL;
        protected TextBox txtUSAL;
        protected System.Web.UI.WebControls.Button btnUSAL;
        protected RegularExpressionValidator ExprNum1;
        protected TableCell tdUSAF;
        protected TextBox txtUSAF;
        protected System.Web.UI.WebControls.Button btnUSAF;
        protected RegularExpressionValidator ExprNum2;
        protected TableRow trCDS;
        protected TableCell tdCDSL;
        protected TableCell tdCDSF;
        protected TableRow trWDSF;
        protected TableCell tdWDSFL;
        protected TextBox txtWDSFL;
        protected System.Web.UI.WebControls.Button btnWDSFL;
        protected RegularExpressionValidator ExprNum3;
        protected TableCell tdWDSFF;
        protected TextBox txtWDSFF;
        protected System.Web.UI.WebControls.Button btnWDSFF;
        protected RegularExpressionValidator ExprNum4;
        protected TableRow trNDCA;
        protected TableCell tdNDCAL;
        protected TextBox txtNDCAL;
        protected System.Web.UI.WebControls.Button btnNDCAL;
        protected RegularExpressionValidator ExprNum7;
        protected TableCell tdNDCAF;
        protected TextBox txtNDCAF;
        protected System.Web.UI.WebControls.Button btnNDCAF;
        protected RegularExpressionValidator ExprNum8;
        protected TableRow trCDF;
        protected TableCell tdCDFL;
        protected TextBox txtCDFL;
        protected System.Web.UI.WebControls.Button btnCDFL;
        protected RegularExpressionValidator ExprNum9;
        protected TableCell tdCDFF;
        protected TextBox txtCDFF;
        protected System.Web.UI.WebControls.Button btnCDFF;
        protected RegularExpressionValidator ExprNum10;
        protected TableRow trWDC;
        protected TableCell tdWDCL;
        protected TextBox txtWDCL;
        protected System.Web.UI.WebControls.Button btnWDCL;
        protected RegularExpressionValidator ExprNum5;
        protected TableCell tdWDCF;
        protected TextBox txtWDCF;
        protected System.Web.UI.WebControls.Button btnWDCF;
        protected RegularExpressionValidator ExprNum6;
        protected TableRow trAAU;
        protected TableCell tdAAUL;
        protected TextBox txtAAUL;
        protected System.Web.UI.WebControls.Button btnAAU;
        protected RegularExpressionValidator ExprTxt2;
        protected TableCell tdAAUF;
        protected TextBox txtAAUF;
        protected System.Web.UI.WebControls.Button btnAAUF;
        protected RegularExpressionValidator ExprTxt3;
        /// <summary>
        /// fPostBack becomes "1" after a successful AddEntry; szMsg collects validation and result
        /// text; LstStySel mirrors the style-selection cookie; StyleSelected holds the index of the
        /// first heat lstStyFill reselected.
        /// </summary>
        protected HiddenField fPostBack;
        protected HiddenField szErrorFld;
        protected HiddenField szMsg;
        protected HiddenField LstStySel;
        protected HiddenField StyleSelected;

        /// <summary>
        /// Returns the shared connection, replacing it when it is missing or not open. If opening
        /// fails, the response redirects to the default page, and Response.Redirect ends the
        /// request by default, so callers never go on with a closed connection.
        /// </summary>
        private OdbcConnection GetOpenCon()
        {
            if (odbcCon == null || odbcCon.State != ConnectionState.Open) {
                if (odbcCon != null) odbcCon.Close();
                odbcCon = Global.conEvent();
                try {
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
        /// Closes the shared connection at the end of each request; GetOpenCon opens a fresh one on
        /// the next request.
        /// </summary>
        protected void Page_Unload(object sender, System.EventArgs e)
        {
            if (odbcCon != null) odbcCon.Close();
        }


        /// <summary>
        /// Builds the shared command and reads the account and lock state. On first load it fills
        /// the division list and restores earlier picks; on a postback it saves the current list
        /// indices instead. It then sets the single-participant cookie and the misc-solo panel on
        /// every request.
        /// </summary>
        protected void Page_Load(object sender, System.EventArgs e)
        {
            // The command is bound to the open connection here so later methods can reuse it; each
            // of them replaces its text before running a query.
            cmd = new OdbcCommand("SELECT szState, szZip, dStart, fflags, szAcctAddend, YEAR(dend), wccconfee FROM _pelvito.gdbevent WHERE szid='" + Global.szEvt() + "'", GetOpenCon());
            // The AcctID cookie must be present; AddEntry parses this value as a long.
            AcctID = Request.Cookies["AcctID"].Value ?? "";
            fSchedLocked = Global.fLock();
            // LstStySel starts empty and takes the style-selection cookie when the browser sent
            // one.
            LstStySel.Value="";
            if ( Request.Cookies["PELVITOStyleSel"] != null )
                LstStySel.Value = Request.Cookies["PELVITOStyleSel"].Value;

            if (!this.Page.IsPostBack)
            {
                lblInstr.Text = "You can select multiple items from 'Dances' with multiple clicks.";
                lblInstr.CssClass = "t2b";

                lstDiv.Items.Clear();
                lstAge.Items.Clear();
                lstSkill.Items.Clear();
                lstStyle.Items.Clear();

                // Lists each division that has at least one heat: the top byte of uidheat is the
                // division bid, and bids at or above 0xEE are left out. The bid comes back as hex
                // text so the item value is "0x" + hex; for example, bid 34 gives "0x22".
                cmd.CommandText = "SELECT distinct CAST(hex(bid) AS CHAR), szlabel FROM mpbid_div, dbheat "
                    + "WHERE uidheat>>24 = bid  AND bid<0xEE ";
                // Unless the Manage cookie is "1", divisions flagged fHidden are filtered out.
                if ("1" != Request.Cookies["Manage"].Value) cmd.CommandText += " AND fHidden=0 ";
                cmd.CommandText += " ORDER BY uisort";

                rs = cmd.ExecuteReader();
                // Placeholder at index 0 with value "0x00"; the fill methods treat a SelectedIndex
                // below 1 as no choice.
                lstDiv.Items.Add("Select Division");
                lstDiv.Items[0].Value = "0x00";

                while (rs.Read())
                {
                    int iNew = lstDiv.Items.Count;
                    lstDiv.Items.Add(rs.GetString(1));
                    lstDiv.Items[iNew].Value = "0x" + rs.GetString(0);
                }
                rs.Close();

                pnlStyle.Attributes.Add("onClick", "setButtonState();");

                lstDiv.Attributes.Add("onchange", "SetTeamLabels()");


                // The saved-selection cookie holds three indices, such as "2,1,3": division 2 is
                // selected and ages are filled, then age 1 and skills, then skill 3 and styles.
                // Each index is applied only if it fits the list just filled, and a malformed or
                // short cookie is swallowed by the empty catch, keeping whatever was set so far.
                if ( Request.Cookies[ "PELVITOEventSel" ] != null ) {
                    try {
                        string[] astrField = Request.Cookies[ "PELVITOEventSel" ].Value.Split( ',' );
                        int idx = int.Parse( astrField[ 0 ] );
                        if ( idx < lstDiv.Items.Count ) {
                            lstDiv.SelectedIndex = idx;
                            lstAgeFill( sender, e );
                            idx = int.Parse( astrField[ 1 ] );
                            if ( idx < lstAge.Items.Count ) {
                                lstAge.SelectedIndex = idx;
                                lstSklFill( sender, e );
                                idx = int.Parse( astrField[ 2 ] );
                                if ( idx < lstSkill.Items.Count ) {
                                    lstSkill.SelectedIndex = idx;
                                    lstStyFill( sender, e );
                                }
                            }
                        }
                    }
                    catch { }
                }
                else if ( lstDiv.Items.Count == 2 ) {
                    //only one entry
                    lstDiv.SelectedIndex = 1;
                    // With no saved selection and just one real division besides the placeholder,
                    // that division is picked and the ages filled; null arguments are fine because
                    // lstAgeFill never reads them.
                    lstAgeFill( null, null );
                }

                // Non-manager view: the style list spans the whole row and the entry-list cell is
                // emptied.
                if ("1" != Request.Cookies["Manage"].Value)
                {
                    pnlStyle.Width = "697px";
                    lstStyle.Style.Add("width", "697px");
                    EntryListCell.Width = "0px";
                    EntryListCell.InnerHtml = "";
                }
                
                // The validator patterns come from Global, so each text box and number box on this
                // form uses the same shared rule.
                ExprTxt1.ValidationExpression = Global.szTextExpr; ExprTxt1.ErrorMessage = "Text Only";
                ExprTxt2.ValidationExpression = Global.szTextExpr; ExprTxt2.ErrorMessage = "Text Only";
                ExprTxt3.ValidationExpression = Global.szTextExpr; ExprTxt3.ErrorMessage = "Text Only";

                ExprNum1.ValidationExpression = Global.szIntExpr; ExprNum1.ErrorMessage = "Number Only";
                ExprNum2.ValidationExpression = Global.szIntExpr; ExprNum2.ErrorMessage = "Number Only";
                ExprNum3.ValidationExpression = Global.szIntExpr; ExprNum3.ErrorMessage = "Number Only";
                ExprNum4.ValidationExpression = Global.szIntExpr; ExprNum4.ErrorMessage = "Number Only";
                ExprNum5.ValidationExpression = Global.szIntExpr; ExprNum5.ErrorMessage = "Number Only";
                ExprNum6.ValidationExpression = Global.szIntExpr; ExprNum6.ErrorMessage = "Number Only";
                ExprNum7.ValidationExpression = Global.szIntExpr; ExprNum7.ErrorMessage = "Number Only";
                ExprNum8.ValidationExpression = Global.szIntExpr; ExprNum8.ErrorMessage = "Number Only";
                ExprNum9.ValidationExpression = Global.szIntExpr; ExprNum9.ErrorMessage = "Number Only";
                ExprNum10.ValidationExpression = Global.szIntExpr; ExprNum10.ErrorMessage = "Number Only";
            } else {
                // On a postback, the current division, age and skill indices are saved in the same
                // comma format that the restore code above parses on the next first load.
                Response.Cookies[ "PELVITOEventSel" ].Value = lstDiv.SelectedIndex + ","
                    + lstAge.SelectedIndex + ","
                    + lstSkill.SelectedIndex;
            }
            
            // fSingle is 1 or 2 when the selected division value occurs in the matching string
            // (for example, "0x42" is found in the first string and gives 1), and 0 otherwise.
            // AddEntry reads the cookie on the next postback to decide whether a follow is needed.
            int fSingle = 0;
            if ("0x220x420x43".IndexOf(lstDiv.SelectedValue) >= 0) fSingle = 1;
            if ("0x470x4A0x52".IndexOf(lstDiv.SelectedValue) >= 0) fSingle = 2;
            Global.SetCookie("fSingleParticipant", fSingle + "");

            SoloDesc.Visible = false;
            // The misc-solo text box shows only when the last heat ends in "80" (characters 8-9 of
            // its "0x" value) and that heat is selected. The instructions panel takes the opposite
            // visibility at the end.
            int i=lstStyle.Items.Count-1;
            if ( i >=0 ) {
                if (lstStyle.Items[i].Value.Substring(8).CompareTo("80") == 0) {
                    //Misc Solo listed
                    SoloDesc.Visible = lstStyle.Items[i].Selected;
                    if ( SoloDesc.Visible ) {
                        lstStyle.Items[i].Selected = true;
                    }
                }
                // When the postback came from the style list, the event argument is the index to
                // reselect: the selection is narrowed to that one heat, and the saved style cookie
                // and its mirror are cleared. A negative index leaves the selection as posted.
                if ( Request.Form[postEventSourceID] != null 
                    && Request.Form[postEventSourceID].ToString().CompareTo("lstStyle") == 0) {
                    //restore selection after post back
                    i = int.Parse(Request.Form[postEventArgumentID] ?? "");
                    if ( i >= 0 ) {
                        lstStyle.ClearSelection();
                        lstStyle.Items[i].Selected = true;
                    }
                    Response.Cookies ["PELVITOStyleSel"].Value = null;
                    LstStySel.Value = "";
               }
            }
            MultiInstr.Visible = !SoloDesc.Visible;
        }
        
        /// <summary>
        /// Handler for a change of division: clears the saved style picks so lstStyFill will not
        /// reselect old heats, then refills the ages.
        /// </summary>
        public void NewDivSel(object sender, System.EventArgs e)
        {
            Response.Cookies [ "PELVITOStyleSel"].Value = null;
            StyleSelected.Value="";
            lstAgeFill(sender, e);
        }
        
        /// <summary>
        /// Refills the age list for the chosen division and empties the skill and style lists below
        /// it; with the placeholder selected it just empties all three. Each item value is the
        /// division value plus the two-digit age byte, so "0x22" and age hex "4" give "0x2204",
        /// which lstSklFill compares with uidheat&gt;&gt;16.
        /// </summary>
        public void lstAgeFill(object sender, System.EventArgs e)
        {
            lstAge.Items.Clear();

            if (lstDiv.SelectedIndex < 1)
            {
                lstSkill.Items.Clear();
                lstStyle.Items.Clear();
                return;
            }
            lblInstr.Text = "";
            
            string szBid = lstDiv.SelectedValue;

            // Ages come from the second byte of uidheat among heats whose top byte is the chosen
            // division; age bids at or above 0xF0 are skipped.
            cmd.CommandText = "SELECT distinct hex(bid), szlabel, wmin, wmax FROM mpbid_age, dbheat "
                + "WHERE (uidheat>>16)&0xFF=bid AND (uidheat>>24)=" + szBid + " AND bid<0xF0 "
                + " ORDER BY uisort";
            
            rs = cmd.ExecuteReader();

            lstSkill.Items.Clear();
            lstStyle.Items.Clear();

            lstAge.Items.Add("Select Age");
            lstAge.Items[0].Value = "0";

            while (rs.Read())
            {
                string szLabel = rs.GetString(1);
                string szBid2 = rs.GetString(0).PadLeft(2, '0');
                // An empty label is shown as the open age group.
                if ( szLabel == "" ) {
                    szLabel = "Open (All Ages)";
                    if ( szBid2 == "1" ) szBid2 = "01";
                }
                else {
                    // The wmin/wmax range is appended only when it narrows the group: 35 and 999
                    // give " 35+", and 0 and 12 give " 0-12"; 0 with a maximum of 500 or more adds
                    // nothing.
                    int w1 = rs.GetInt32(2);
                    int w2 = rs.GetInt32(3);
                    if ( w1 > 0 || w2 < 500 ) {
                        szLabel += " " + w1;
                        if (w2 > 500) szLabel += "+";
                        else szLabel += "-" + w2;
                    }
                }
                int i = lstAge.Items.Count;
                lstAge.Items.Add(szLabel);
                lstAge.Items[i].Value = szBid + szBid2;
            }
            rs.Close();

            // A single real age is picked automatically, and the cascade continues to the skills.
            if (lstAge.Items.Count == 2)
            {
                lstAge.SelectedIndex = 1;
                lstSklFill(null, null);
            }
        }

        /// <summary>
        /// Refills the skill list for the chosen age value and clears the styles; the placeholder
        /// empties both. Skill values append the hex skill byte, so "0x2204" with "10" gives
        /// "0x220410", which lstStyFill matches against uidheat&gt;&gt;8. A single skill is picked
        /// and its styles filled at once.
        /// </summary>
        public void lstSklFill(object sender, System.EventArgs e)
        {
            lstSkill.Items.Clear();
            if (lstAge.SelectedIndex < 1)
            {
                lstStyle.Items.Clear();
                return;
            }

            string szAge = lstAge.SelectedValue;

            cmd.CommandText = "SELECT distinct hex(bid), szlabel FROM mpbid_skl, dbheat "
                + "WHERE (uidheat>>8)&0xFF=bid AND uidheat>>16=" + szAge + " and bid<0xF0 "
                + " ORDER BY uisort";

            rs = cmd.ExecuteReader();

            lstStyle.Items.Clear();

            lstSkill.Items.Add("Select Skill");
            lstSkill.Items[0].Value = "0";

            while (rs.Read()) {
                int i = lstSkill.Items.Count;
                lstSkill.Items.Add(rs.GetString(1));
                lstSkill.Items [i].Value = szAge + rs.GetString(0);
            }
            rs.Close();

            if (lstSkill.Items.Count == 2) {
                lstSkill.SelectedIndex = 1;
                lstStyFill(null, null);
            }
        }
        
                            
        /// <summary>
        /// Refills the heat list for the chosen skill after resetting the solo panel and the
        /// instruction text. Each item value is "0x" + hex(uidheat). Heats whose last two hex
        /// digits appear in the saved style cookie are reselected, and the first such index is kept
        /// in StyleSelected.
        /// </summary>
        public void lstStyFill(object sender, System.EventArgs e)
        {
            lstStyle.Items.Clear();
            SoloDesc.Visible = false;
            lblInstr.Text = "You can select multiple items from 'Dances' with multiple clicks.";
            lblInstr.CssClass = "t2b";

            if (lstSkill.SelectedIndex < 1)
            {
                return;
            }

            string szSkill = lstSkill.SelectedValue;
            string szStySel = "";
            if (Request.Cookies[ "PELVITOStyleSel"] != null) szStySel = Request.Cookies [ "PELVITOStyleSel"].Value;

            // Heats under the skill prefix with a low byte up to 0x80 are listed in low-byte
            // order, together with fees, heat number, sessions and a 12-hour clock time taken from
            // ltime modulo one day.
            cmd.CommandText = "SELECT distinct hex(uidheat), uidheat&0xFF, szdances, wfees, wheatno, wcurses, "
                + " TIME_FORMAT(SEC_TO_TIME(mod(ltime,86400)),'%h:%i'), wdefses "
                + " FROM dbheat "
                + " WHERE  uidheat>>8=" + szSkill + " AND uidheat&0xFF<=0x80 ORDER BY uidheat&0xFF ";

            rs=cmd.ExecuteReader();

            while (rs.Read())
            {
                long scrm = rs.GetInt64(1);
                string szDance = rs.GetString(2);
                string szValue = rs.GetString(0);
                string szLabel = "";
                // A numbered heat is labelled "S:<wcurses> [<wheatno>] <time> - <style>", and one
                // without a number shows its default session. The dances are appended when the low
                // byte is under 128 and its low nibble is under 8, and a positive fee is appended
                // as " $<fee>".
                if (rs.GetInt64(4)!=0) szLabel = "S:"+ rs.GetInt64(5) + " [" + rs.GetInt64(4) + "] " + rs.GetString(6)+" - "+Global.GetStyle(szValue);
                else szLabel = "(Session " + rs.GetInt64(7) + ") " + Global.GetStyle(szValue);
                if (scrm < 128 && (scrm & 0xf) < 8) szLabel += " (" + szDance + ")";
                long jcols = rs.GetInt64(3);
                if (jcols > 0) szLabel += " $" + jcols;
                lstStyle.Items.Add(new ListItem(szLabel, "0x" + szValue));
                try {
                    // With the cookie "|01|03|", heat "22430103" has Substring(6) "03", found at
                    // index 4, so it is reselected; the cookie is built with a leading "|", so a
                    // real match never sits at 0.
                    if ( szValue.Length > 7 && szStySel.IndexOf( szValue.Substring(6) ) > 0 ) {
                        int idx = lstStyle.Items.Count - 1;
                        if ( StyleSelected.Value == "" )
                            StyleSelected.Value = "" + idx;
                        lstStyle.Items[idx].Selected = true;                    
                    }
                }
                catch { }
            }
            rs.Close();
        }


        /// <summary>
        /// Decides whether the selected heat still takes entries: an unlocked schedule always
        /// passes, and no selection fails. Only a heat whose frun is above 1 returns false. The
        /// capacity checks below only write warnings into lblInstr and still return true.
        /// </summary>
        private bool FEventOpen()
        {
            if (!fSchedLocked) return true;

            int iSel = lstStyle.SelectedIndex;
            if (iSel < 0) return false;

            bool fOpen = true;

            string szHt = lstStyle.Items[iSel].Value;

            cmd.CommandText = "SELECT iround, uidgroup, frun, wcurses, wcflight FROM dbheat WHERE uidheat=" + szHt;

            rs = cmd.ExecuteReader();
            if (rs.Read())
            {
                // frun and wFinal are reused below, for an entry count and a round count.
                uint iRound = (uint)(rs.GetInt64(0));
                uint uidGp = (uint)(rs.GetInt64(1));
                uint frun = (uint)(rs.GetInt64(2));
                uint wFinal = (uint)(rs.GetInt64(3));
                uint wcf = (uint)(rs.GetInt64(4));

                rs.Close();
                if (frun > 1)
                {
                    this.lblInstr.Text = "Heat Finished - No More Entries Allowed";
                    fOpen = false;
                }
                else {

                    if (frun==0) {
                        this.lblInstr.Text = "This event is not scheduled.";
                    }
                    else if (uidGp == 0) {

                        // Ungrouped heat: frun becomes the number of entries and wFinal the
                        // crounds of the heat whose id is wcurses. A final (iRound 0) warns above
                        // 7 entries. Otherwise wcf defaults to count/(rounds+1)+1: 20 entries and
                        // 2 rounds give 20/3+1 = 7 heats, and 20 > 2*7 triggers the warning.
                        cmd.CommandText = "SELECT count(*) FROM dbentry WHERE uidht=" + szHt;
                        // "0" is prefixed so that an empty scalar text parses as 0.
                        frun = uint.Parse("0" + cmd.ExecuteScalar().ToString());

                        cmd.CommandText = "SELECT crounds FROM dbheat WHERE uidheat=" + wFinal;
                        wFinal = uint.Parse("0" + cmd.ExecuteScalar().ToString());

                        if (iRound == 0) {
                            if (frun > 7)
                                this.lblInstr.Text = "Final is full with " + frun + " couples.";

                        }
                        else {
                            if ( wcf == 0 ) wcf = frun / (wFinal + 1) + 1;
                            if (frun > wFinal * wcf)
                                this.lblInstr.Text = "First round is full with " + frun + " couples in " + wcf + " heats";
                        }
                    }
                    else {
                        // Grouped heat: counts the entries and the distinct heats in the group; 10
                        // entries over 2 heats give 10*2+2 = 22, which reaches the limit and
                        // warns.
                        cmd.CommandText = "SELECT count(*), count(distinct uidht) FROM dbentry "
                            + " where uidgp=" + uidGp;
                        rs = cmd.ExecuteReader(CommandBehavior.SingleRow);
                        if ( rs.Read() ) {
                            frun = (uint) rs.GetInt32(0);
                            uint tm = (uint) rs.GetInt32(1);
                            if ( frun * 2 + tm >= 22 ) {
                                this.lblInstr.Text = "Grouped heat is full with " + frun + " couples in " + tm + " competitions";
                            }
                        }
                    }
                    // Any warning gets a request to check before adding, but the heat stays open.
                    fOpen = true;
                    if ( this.lblInstr.Text.Length > 0 )
                        this.lblInstr.Text += "<br>PLEASE check with chairman before adding";
                }
            }

            return fOpen;
        }

        /// <summary>
        /// Builds a membership bitmask for one person in the temporary sub2 table and writes it to
        /// that row's fMembVal. Each of the seven expiry comparisons with dateEnd gives 0 or 1;
        /// multiplied by 3 and masked with 3 it becomes 0 or 3, placed in its own nibble at bits 0,
        /// 4, … 24. Current first and third memberships give 0x303. A person with no sub2 row gets
        /// 0.
        /// </summary>
        protected void sub2Update(string szRIN, OdbcCommand cmd) {
            ulong fMembVal = 0;
            cmd.CommandText = "SELECT deUSADance>'" + dateEnd + "'"
                + ",deCDS>'"+dateEnd+"',deWDSF>'"+dateEnd+"',deNDCA>'"+dateEnd+"'"
                + ",deCDF>'"+dateEnd+"',deWDC>'"+dateEnd+"',deAAU>'"+dateEnd+"'"
                + " FROM sub2 WHERE widno=" + szRIN;
            OdbcDataReader rs = cmd.ExecuteReader();
            if ( rs.Read() ) {
                fMembVal ^= (ulong) rs.GetInt16(0) * 3 & 3;
                fMembVal ^= ((ulong) rs.GetInt16(1) * 3 & 3) << 4;
                fMembVal ^= ((ulong) rs.GetInt16(2) * 3 & 3) << 8;
                fMembVal ^= ((ulong) rs.GetInt16(3) * 3 & 3) << 12;
                fMembVal ^= ((ulong) rs.GetInt16(4) * 3 & 3) << 16;
                fMembVal ^= ((ulong) rs.GetInt16(5) * 3 & 3) << 20;
                fMembVal ^= ((ulong) rs.GetInt16(6) * 3 & 3) << 24;
            }
            rs.Close();
            cmd.CommandText = "UPDATE sub2 SET fMembVal=" + fMembVal + " WHERE widno=" + szRIN;
            cmd.ExecuteNonQuery();
        }
                
        /// <summary>
        /// Returns a message naming whichever of lead and follow lacks a required current
        /// membership, or an empty string. Numbers below 100000000 are not checked, and if both are
        /// below it returns at once. A zero fMembReq mask for the division also skips the check.
        /// Otherwise both subscriber rows are copied into sub2, scored by sub2Update, and each
        /// checked person's row is compared with the mask.
        /// </summary>
        private string FVerifyMembership(string szBid, string idLead, string idFollow)
        {
            string szOut = "";
            long nidLead = long.Parse(idLead);
            long nidFollow = long.Parse(idFollow);
            if (nidLead < 100000000L && nidFollow < 100000000L) return "";

            // szBid is two hex digits, converted to the numeric bid for the lookup.
            cmd.CommandText = "SELECT szLabel, fMembReq FROM mpbid_div WHERE bid=" + Convert.ToUInt64(szBid, 16);
            OdbcDataReader rs = cmd.ExecuteReader();
            rs.Read();
            string szDivLabel = rs.GetString(0);
            ulong fMembVal = (ulong)rs.GetDouble(1);
            rs.Close();
            if ( fMembVal != 0 ) {
                // The ids and the division are kept in hidden fields so btnFix_Click can rerun
                // this check later.
                rinLead.Value = idLead;
                rinFollow.Value = idFollow;
                bidCheck.Value = szBid;

                cmd.CommandText = "SELECT DATE_FORMAT(dend,'%Y-%m-%d')  FROM _pelvito.gdbevent WHERE szid='" + Global.szEvt() + "'";
                dateEnd = cmd.ExecuteScalar().ToString();

                // sub2 is a temporary copy of the two subscriber rows on this connection; it is
                // emptied first in case it already exists, and dropped at the end.
                cmd.CommandText = "CREATE TEMPORARY TABLE IF NOT EXISTS sub2 LIKE _pelvito.subscribers";
                cmd.ExecuteNonQuery();
                cmd.CommandText = "DELETE FROM sub2";
                cmd.ExecuteNonQuery();
                cmd.CommandText = "INSERT INTO sub2 SELECT * FROM _pelvito.subscribers WHERE widno IN (" + idLead + "," + idFollow + ")";
                cmd.ExecuteNonQuery();

                sub2Update(idLead, cmd);
                sub2Update(idFollow, cmd);        

                // The first column comes back blank when any bit of the division mask is also set
                // in the person's score, so one current required membership counts as passing.
                // Missing member numbers come back as '0'.
                string szChkLead = "SELECT if ((fMembVal & "+ fMembVal + ") != 0,'',szFirst), szlast"
                    + ", IFNULL(idUSADance,'0'), IFNULL(idCDS,'0'), IFNULL(idWDSF,'0'), IFNULL(idNDCA,'0')"
                    + ", IFNULL(idCDF,'0'), IFNULL(idWDC,'0'), IFNULL(idAAU,'0') FROM sub2 WHERE widno=" + idLead;
                string szChkFollow = "SELECT if ((fMembVal & " + fMembVal + ") != 0,'',szFirst), szlast"
                    + ", IFNULL(idUSADance,'0'), IFNULL(idCDS,'0'), IFNULL(idWDSF,'0'), IFNULL(idNDCA,'0')"
                    + ", IFNULL(idCDF,'0'), IFNULL(idWDC,'0'), IFNULL(idAAU,'0') FROM sub2 WHERE widno=" + idFollow;

                string szLastL = "", szLastF = "";
                string szLastL2 = "", szLastF2 = "";

                try
                {
                    if (nidLead > 100000000L)
                    {

                        cmd.CommandText = szChkLead;
                        rs = cmd.ExecuteReader();
                        rs.Read();

                        szLastL = rs.GetString(0);
                        szLastL2 = rs.GetString(1);
                        // A non-empty first name means no required membership is current: the
                        // names and stored numbers fill the fix panel for correction. The CDS
                        // number is read but not shown, because that row has no text boxes.
                        if (szLastL.Length > 0)
                        {
                            this.lblLead.Text = szLastL;
                            this.lblLLast.Text = szLastL2;

                            this.txtUSAL.Text = rs.GetString(2);
                            this.txtWDSFL.Text = rs.GetString(4);
                            this.txtNDCAL.Text = rs.GetString(5);
                            this.txtCDFL.Text = rs.GetString(6);
                            this.txtWDCL.Text = rs.GetString(7);
                            this.txtAAUL.Text = rs.GetString(8);
                        }
                        else
                        {
                            // Passing person: each membership cell reads OK in place of its
                            // editor.
                            this.tdUSAL.Text = "OK";
                            this.tdCDSL.Text = "OK";
                            this.tdWDSFL.Text = "OK";
                            this.tdNDCAL.Text = "OK";
                            this.tdCDFL.Text = "OK";
                            this.tdWDCL.Text = "OK";
                            this.tdAAUL.Text = "OK";
                        }
                        rs.Close();
                    }

                    if (nidFollow > 100000000L)
                    {
                        cmd.CommandText = szChkFollow;
                        rs = cmd.ExecuteReader();
                        rs.Read();
                        szLastF = rs.GetString(0);
                        szLastF2 = rs.GetString(1);
                        if (szLastF.Length > 0)
                        {
                            this.lblFollow.Text = szLastF;
                            this.lblFLast.Text = szLastF2;

                            this.txtUSAF.Text = rs.GetString(2);
                            this.txtWDSFF.Text = rs.GetString(4);
                            this.txtNDCAF.Text = rs.GetString(5);
                            this.txtCDFF.Text = rs.GetString(6);
                            this.txtWDCF.Text = rs.GetString(7);
                            this.txtAAUF.Text = rs.GetString(8);
                        }
                        else
                        {
                            this.tdUSAF.Text = "OK";
                            this.tdCDSF.Text = "OK";
                            this.tdWDSFF.Text = "OK";
                            this.tdNDCAF.Text = "OK";
                            this.tdCDFF.Text = "OK";
                            this.tdWDCF.Text = "OK";
                            this.tdAAUF.Text = "OK";
                        }
                        rs.Close();
                    }
                }
                catch (Exception e)
                {
                    // A failure leaves a non-empty error message, which still opens the fix panel
                    // for non-managers below.
                    szOut = "ErrorX: " + e.Message;
                }

                // Builds "<lead> AND <follow> - Membership(s) …" from whichever first names came
                // back. It then shows the panel row of each membership kind whose nibble is set in
                // the division's requirement mask.
                if (szLastL.Length > 0 || szLastF.Length > 0)
                {
                    if (szLastL.Length > 0)
                    {
                        szOut += szLastL;
                        if (szLastF.Length > 0)
                            szOut += " AND " + szLastF;
                    }
                    else if (szLastF.Length > 0)
                        szOut += szLastF;
                     szOut = szOut + " - Membership(s) ON RECORD WITH PELVITO are INCORRECT or expire by " + dateEnd + "\n";

                    // fMembVal here is the division's requirement mask, not a person's score; a
                    // mask of 0x30, for example, shows only the CDS row.
                    if ((fMembVal & 0x03) != 0 ) {
                        this.trUSA.Visible = true;
                    } else this.trUSA.Visible = false;

                    if ((fMembVal & 0x30) != 0)
                    {
                        this.trCDS.Visible = true;
                    }
                    else this.trCDS.Visible = false;

                    if ((fMembVal & 0x300) != 0)
                    {
                        this.trWDSF.Visible = true;
                    }
                    else this.trWDSF.Visible = false;

                    if ((fMembVal & 0x3000) != 0)
                    {
                        this.trNDCA.Visible = true;
                    }
                    else this.trNDCA.Visible = false;

                    if ( (fMembVal & 0x30000) != 0 ) {
                        this.trCDF.Visible = true;
                    } else this.trCDF.Visible = false;

                    if ((fMembVal & 0x300000) != 0)
                    {
                        this.trWDC.Visible = true;
                    }
                    else this.trWDC.Visible = false;

                    if ((fMembVal & 0x3000000) != 0)
                    {
                        this.trAAU.Visible = true;
                    }
                    else this.trAAU.Visible = false;

                }
                rs.Close();

                // Dropped so the next call starts from a fresh copy of the subscriber rows.
                cmd.CommandText = "DROP TABLE IF EXISTS sub2";
                cmd.ExecuteNonQuery();
            }
            // Non-managers see the fix panel whenever there is a message; managers do not.
            if ( szOut.Length > 0 && "1" != Request.Cookies["Manage"].Value)
            {
                this.divFixMemb.Visible = true;
            }

            return szOut;
        }
		
		/// <summary>
		/// Handles the add-entry postback. The event argument carries "lead,follow" person numbers;
		/// for a single-participant division only the first is used, and it doubles as follow.
		/// After input checks and the membership check, it inserts one pending entry per selected
		/// heat (or a new misc-solo heat), then prices and confirms the pending rows.
		/// </summary>
		public void AddEntry(Object sender, System.EventArgs e)
		{
            // Relies on the cookie Page_Load wrote for the division that was selected when the
            // page was rendered.
            bool fSinglePartEvent = (Request.Cookies["fSingleParticipant"].Value == "1"
                || Request.Cookies["fSingleParticipant"].Value == "2" );
            szMsg.Value = "";
            string idLead = "", idFollow = "";

            if (fSinglePartEvent) {
                idLead = Request.Form[postEventArgumentID].ToString();
                if ( idLead.IndexOf(',') > 0 ) {
                    idLead = idLead.Split(',')[0];
                }
                idFollow = idLead;
            }
            else
            {
                string[] sztmp = Request.Form[postEventArgumentID].ToString().Split(',');
                idLead = sztmp[0];
                idFollow = sztmp[1];
            }

            // Numbers below 1 mean nobody was chosen; each problem adds a line to szMsg, and any
            // line stops the method.
            if (int.Parse(idLead) < 1)
            {
                szMsg.Value += "Please Select/Create a Lead\n";
            }
            if (int.Parse(idFollow) < 1 && !fSinglePartEvent )
            {
                szMsg.Value += "Please Select/Create a Follow\n";
            }
            if (lstStyle.SelectedIndex < 0)
            {
                szMsg.Value += "Please Select an event to enter \n";
            }

            if (szMsg.Value.Length > 0)
            {
                return;
            }

            // szHt is "0x" plus the hex heat id; characters 2-3 are passed as the division byte,
            // so "0x22430180" gives "22".
            string szHt = lstStyle.SelectedValue;

            string szMemb = this.FVerifyMembership(szHt.Substring(2, 2), idLead, idFollow);
            // A membership problem stops non-managers here, with the fix panel already visible.
            // For managers the panel is hidden, and the message is kept as a warning while the
            // entry goes ahead.
            if (szMemb.Length > 0)
            {
                 if ("1" == Request.Cookies["Manage"].Value)
                {
                    this.divFixMemb.Visible = false;
                    szMsg.Value = szMemb + "Entry will be added - Registrar must be aware of implications and proceed accordingly";
                }
                else return;
            }

            // Collects the last two hex digits of each heat entered, such as "|01|03|", saved in
            // the style cookie so lstStyFill can reselect them.
            string szSelctedMisc = "|";
                        
            try
            {
                if (lstStyle.SelectedIndex < 0 || idLead.CompareTo("0")==0) return;
                
                // Entry rows start with wfeedue -1, marking them as pending for the fee update
                // after the loop and for cleanup on failure. IGNORE turns a duplicate-key insert
                // into a no-op.
                string szEntry = "INSERT HIGH_PRIORITY IGNORE INTO dbentry (wfeedue, lidlead, lidfollow, leown, uidht, uidgp, fweb, dStamp) VALUES (-1,"
                    + idLead + "," + idFollow + "," + long.Parse(AcctID) + ",";

                // A misc-solo heat (low byte "80") serves as a template. The next low byte under
                // the same 24-bit prefix is found (existing …80 and …81 give "82"), a copy of the
                // template's fees and settings is inserted there with the solo text as its notes,
                // and then the entry is added. Nothing is added once that byte would reach F0.
                if ( szHt.Substring(8) == "80" ) {
                    string szIdxMisc = "80";
                    cmd.CommandText = "SELECT hex(max(uidheat&0xFF)+1) FROM dbheat WHERE (uidheat&0xFFFFFF00)=(" + szHt + "&0xFFFFFF00)";
                    rs = cmd.ExecuteReader(CommandBehavior.SingleRow);
                    if ( rs.Read() ) {
                        szIdxMisc = rs.GetString(0) ?? "";
                    }
                    rs.Close();
                    if ( szIdxMisc.CompareTo( "F0" ) < 0 ) {
                        string szSqlHt;
                        // The concatenated columns form the start of a VALUES list ending in a
                        // comma; szdances ' ', the new heat id and a parameter for the notes are
                        // appended to it.
                        cmd.CommandText = "SELECT cast(concat('(',wfees,',',wpkgdisc,',',wdefses,',',wdeford,',',wcurses,',',fflags,',',"
                            + " wsegment,',') as char) "
                            + " FROM dbheat WHERE uidheat=" + szHt;
                        szSqlHt = "INSERT INTO dbheat (wfees,wpkgdisc,wdefses,wdeford,wcurses,fflags,wsegment,szdances,uidheat,sznotes) VALUES "
                            + cmd.ExecuteScalar().ToString();
                        szHt = szHt.Substring(0, 8) + szIdxMisc;
                        cmd.CommandText = szSqlHt + "' '," + szHt + ",?)";
                        // The solo text goes in as a parameter after Global.szAsciiOnly; the
                        // parameters must be cleared before the command is reused for the plain
                        // entry insert.
                        cmd.Parameters.AddWithValue("sznotes", Global.szAsciiOnly(edSoloText.Text));
                        Global.ExecuteNonQuery(cmd);
                        cmd.Parameters.Clear();
                        cmd.CommandText = szEntry + szHt + "," + szHt + ",0, Now())";
                        Global.ExecuteNonQuery(cmd);
                        Global.DCUpdate("entry", szHt);
                    }
                    // make text field disappear once entered.
                    SoloDesc.Visible = false;
                    MultiInstr.Visible = true;
                }
                else {
                    int l = lstStyle.Items.Count;
                    string szMsg1 = "";
                    for (int i = 0; i < l; i++) {
                        if (lstStyle.Items[i].Selected) {
                            szHt = lstStyle.Items [i].Value;
                            // Heat ids containing each bit of 0xB202C000 get a fresh heat per
                            // entry: the largest id with the same low 32 bits plus 0x100000000, so
                            // the first copy of heat X is X+0x100000000 and the next
                            // X+0x200000000. The copy keeps fees, settings and dances, with
                            // wccouples and frun set to 1.
                            if ((ulong.Parse(lstStyle.Items [i].Value.Substring(2), System.Globalization.NumberStyles.HexNumber)
                                & 0xB202C000) == 0xB202C000)
                            {
                                // Calculate new heat id
                                cmd.CommandText = "SELECT hex(max(uidheat+0x100000000)) FROM dbheat WHERE (uidheat&0xFFFFFFFF)=" + szHt;
                                string szNewHt = "0x" + cmd.ExecuteScalar().ToString();
                                string szSqlHt;
                                cmd.CommandText = "SELECT cast(concat('(',wfees,',',wpkgdisc,',',wdefses,',',wdeford,',',wcurses,',',"
                                    + "fflags,',',wsegment,',1,1,\\'',szdances,'\\',') as char) "
                                    + " FROM dbheat WHERE uidheat=" + szHt;
                                szSqlHt = "INSERT INTO dbheat (wfees,wpkgdisc,wdefses,wdeford,wcurses,fflags,wsegment,wccouples,frun,szdances,uidheat) VALUES "
                                    + cmd.ExecuteScalar().ToString();
                                cmd.CommandText = szSqlHt + szNewHt + ")";
                                Global.ExecuteNonQuery(cmd);
                                cmd.CommandText = szEntry + szNewHt + "," + szNewHt + ",0, Now())";
                                Global.ExecuteNonQuery(cmd);
                                Global.DCUpdate("entry", szNewHt);
                            }
                            else {
                                // Otherwise the entry joins the existing heat; with the schedule
                                // locked it is filed under the heat's uidgroup, falling back to
                                // the heat itself when that is zero.
                                string szGroup = szHt;
                                if ( fSchedLocked ) {
                                    cmd.CommandText = "SELECT cast(hex(uidgroup) as char) FROM dbheat WHERE uidheat=" + szHt;
                                    szGroup = "0x" + cmd.ExecuteScalar().ToString();
                                    if ( szGroup.CompareTo("0x0") == 0 ) szGroup = szHt;
                                }
                                cmd.CommandText = szEntry + szHt + "," + szGroup + ",0, Now())";
                                // A result of 0 is taken as an insert skipped by IGNORE, so the
                                // heat is listed as already entered; otherwise Global.DCUpdate is
                                // told about the entry.
                                if ( Global.ExecuteNonQuery(cmd) == 0 ) {
                                    szMsg1 += Global.GetEventDesc( szHt.Substring(2), true, false) + "\n";
                                }
                                else {
                                    Global.DCUpdate("entry", szHt); 
                                }
                            }

                            szSelctedMisc += szHt.Substring(8) + "|";
                        }
                    }

                    // Replaces the style cookie with the heats just handled so they stay selected
                    // after the reload.
                    Response.Cookies [ "PELVITOStyleSel"].Value = szSelctedMisc;

                    if ( szMsg1.Length > 0 ) {
                        szMsg.Value = "Competitor(s) already entered in:\n" + szMsg1;
                    }
                }
                
                // ExecuteScalar below runs while CommandText is still this SELECT, because it is
                // evaluated while the UPDATE string is being built, before the assignment; the
                // competitor number it finds becomes wcno.
                cmd.CommandText = "SELECT wcompno FROM dbcomp WHERE lidno=" + idLead;
                // Web users' rows get fweb=1, and managers' rows get check-in bits 3 instead. Both
                // copy the heat fee into the entry, keep fflags&0x700 as fexcept and set bit 1 of
                // the heat's fRun.
                if ("1" != Request.Cookies["Manage"].Value)
                {
                    cmd.CommandText = "UPDATE dbentry, dbheat  SET wfeedue=wfees, weventfee=wfees, fexcept=fflags&0x700, fweb=1, fRun=fRun|1, wcno="
                        + cmd.ExecuteScalar().ToString() + " WHERE uidht=uidheat AND wfeedue=-1";
                }
                else {
                    cmd.CommandText = "UPDATE dbentry, dbheat  SET wfeedue=wfees, weventfee=wfees, fexcept=fflags&0x700, "
                        + " fcheckin=fcheckin|" + 3u
                        + ", fRun=fRun|1, wcno="
                        + cmd.ExecuteScalar().ToString() + " WHERE uidht=uidheat AND wfeedue=-1";        
                }
                // Limits both updates to this account's pending rows for this couple, so other
                // users' pending rows are not touched.
                string szPending = " AND dbentry.lidlead=" + idLead + " AND dbentry.lidfollow=" + idFollow + " AND dbentry.leown=" + long.Parse(AcctID);
                cmd.CommandText += szPending;
                Global.ExecuteNonQuery(cmd);
                // Pending rows the join did not match are set to fee 0, so none stay at -1.
                cmd.CommandText = "UPDATE dbentry SET wfeedue=0 WHERE wfeedue=-1" + szPending;
                Global.ExecuteNonQuery(cmd);

                // Set to "1" only after every statement above has succeeded.
                fPostBack.Value = "1";
            }
            catch (Exception ex)
            {
                // On any failure the error is logged and shown, and this couple's pending rows are
                // deleted so none stay half-entered. Parameters are cleared first in case the misc
                // branch left one, and errors in the cleanup are swallowed.
                Global.WriteSystemLog(ex);
                szMsg.Value += "Entry could not be completed: " + ex.Message + "\n";
                try {
                    cmd.Parameters.Clear();
                    cmd.CommandText = "DELETE FROM dbentry WHERE wfeedue=-1 AND lidlead=" + idLead + " AND lidfollow=" + idFollow + " AND leown=" + long.Parse(AcctID);
                    Global.ExecuteNonQuery(cmd);
                } catch { }
            }
        }


        /// <summary>
        /// Hides the membership fix panel without changing any data.
        /// </summary>
        protected void btnCloseMemb_Click(Object sender, System.EventArgs e)
        {
            this.divFixMemb.Visible = false;
        }

        /// <summary>
        /// Shared handler for the membership fix buttons. The button ID without "btn" names the
        /// text box and person: "btnWDSFL" gives "WDSFL", meaning the lead, box txtWDSFL and column
        /// idWDSF; "btnAAU" has no suffix and is treated as "AAUL". The number is stored, a recheck
        /// request is sent, and a still-null column produces a message listing likely causes.
        /// </summary>
        protected void btnFix_Click(Object sender, System.EventArgs e)
        {
            string szFld = "";
            szFld = ((Button)sender).ID; //text field modified
            szFld = szFld.Substring(3);
            if (szFld == "AAU") szFld = "AAUL";
            char idx = szFld[szFld.Length - 1];
            string idno = "";
            string szLast = "";

            // A suffix other than F or L leaves idno empty.
            if (idx == 'F')
            {
                idno = this.rinFollow.Value;
                szLast = this.lblFLast.Text;
            }
            else if (idx == 'L')
            {
                idno = this.rinLead.Value;
                szLast = this.lblLLast.Text;
            }

            string szID = ((TextBox)this.FindControl("txt" + szFld)).Text;
            string szDB = szFld.Substring(0, szFld.Length - 1);
            // USA maps to the idUSADance column; the other names are used as they are.
            if (szDB == "USA") szDB = "USADance";

            if (szID.Length > 0)
            {
                // Only the value and the person number are parameters; the column name comes from
                // the button ID.
                System.Data.Odbc.OdbcCommand cmd = new OdbcCommand ( "UPDATE _pelvito.subscribers SET id" + szDB + "=? WHERE widNo =?", this.GetOpenCon());
                cmd.Parameters.AddWithValue("id", szID);
                cmd.Parameters.AddWithValue("widno", idno);
                try {
                    cmd.ExecuteNonQuery();
                    // The recheck request sends a fixed mask and the person's last name; any
                    // failure here, including in the update above, is ignored, and the response is
                    // not read.
                    ulong fMembVal = 0x3000333;
 
                    System.Net.HttpWebRequest wReq 
                        = (System.Net.HttpWebRequest) System.Net.WebRequest.Create ( 
                        "http://competitor.example/ReCheck.aspx?idno=" + idno + "&lreq=" + fMembVal + "&szlast=" + szLast);
                    System.Net.HttpWebResponse wRes = (System.Net.HttpWebResponse) wReq.GetResponse();
                } catch {}
                cmd.Parameters.Clear();
                cmd.CommandText = "SELECT id" + szDB + " FROM _pelvito.subscribers WHERE widno=?";
                cmd.Parameters.AddWithValue("widno", idno);
                // A column still DBNull after the recheck is reported as not validated, together
                // with the likely causes.
                if (cmd.ExecuteScalar().GetType() == typeof(System.DBNull))
                {
                    szMsg.Value = "Membership number not validated by " + szDB + "\nPossible Issues are:\n"
                        + "1) Name doesn't match with "+szDB+" \n2) "+szDB+" Number is incorrect \n3) "+szDB+" Number aready in use";
                }
            }

            this.divFixMemb.Visible = false;
            // Hides the panel first, then reruns the check with the ids saved by the last
            // FVerifyMembership call, which shows the panel again if problems remain; the returned
            // message is discarded.
            FVerifyMembership(this.bidCheck.Value, this.rinLead.Value, this.rinFollow.Value);
        }
    }
}
