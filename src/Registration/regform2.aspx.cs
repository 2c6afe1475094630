/*
 * Runs the registration page where an account holder, or a manager when the Manage cookie is "1",
 * edits account details, picks lead and follow competitors, reviews entries, tickets and payments,
 * and starts an online card payment. Page_Load reads the event row into fields, sets up validators
 * and cookies on the first load, and routes script postbacks by their __EVENTTARGET value.
 * LoadAllInfo rebuilds the competitor lists, then lstSaleItemsFill fills entries, tickets and
 * payments, whose running totals in the m_ fields become the amount due stored in szTotDue.
 * Payment_Click later sends that amount to the event's configured card service. The queries in
 * this class share one lazily opened ODBC connection from GetOpenCon and identify the account by
 * the AcctID cookie.
 */
using System;
using System.Security;
using System.Text;
using PELVITOLib;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using System.Text.RegularExpressions;
using System.Data;
using System.Data.SqlClient;
using System.Data.Odbc;
using System.Security.Cryptography;

namespace Onsite_Server.Registration
{
    /// <summary>
    /// Fields live for one request only; anything that must survive a postback is kept in cookies
    /// (AcctID, lidLead, lidFollow, fSingleParticipant) or in hidden fields such as szCompSel,
    /// fCheckedExist and szTotDue.
    /// </summary>
    public class regform2 : System.Web.UI.Page
    {
        // the form keys of a postback's target and argument, which System.Web keeps internal
        const string postEventSourceID = "__EVENTTARGET";
        const string postEventArgumentID = "__EVENTARGUMENT";
        /// <summary>
        /// Year the event ends, read from YEAR(dend); lstEntriesFill subtracts competitors' birth
        /// years from it to test age limits, and a value of 0 switches those tests off.
        /// </summary>
        int m_endYear;
        /// <summary>
        /// Row holder used while building ticket and payment list items; only the text from
        /// ToString reaches the list box, while the numeric fields carry ids and amounts during the
        /// build.
        /// </summary>
        private class listObj
        {
            public uint iVal;
            public uint mId;
            public uint lId;
            /// <summary>
            /// Joins value, detail and note with single spaces, so a payment row becomes
            /// "&lt;date&gt; &lt;description&gt; &lt;amount&gt;"; szSes is not part of the text.
            /// </summary>
            public override string ToString()
            {
                return szVal + " " + szDet + " " + szNote;
            }
            public string szVal = "";
            public string szDet = "";
            public string szNote = "";
            public string szSes = "";
            public listObj(string sz, string szD)
            {
                szVal = sz; szDet = szD;
            }

            public listObj(uint v, string sz)
            {
                iVal = v; szVal = sz;
            }
            public listObj(uint v, string sz, uint ip)
            {
                iVal = v; szVal = sz; mId = ip;
            }
            /// <summary>
            /// Form used by both list fills: ticket rows pass sale id, amount due, 0 and text,
            /// while payment rows pass owner id, payment id, 0 and the received date.
            /// </summary>
            public listObj(uint v, uint m, uint l, string sz)
            {
                iVal = v; mId = m; lId = l; szVal = sz;
            }
            public listObj(uint v, uint m, uint l, string sz, string szs)
            {
                iVal = v; mId = m; lId = l; szVal = sz; szSes = szs;
            }
        }

        /// <summary>
        /// Currency symbol placed before every displayed amount; Page_Load replaces it with the
        /// event's szCurrency when the event row is found.
        /// </summary>
        private string szCrncy = "$";

        /// <summary>
        /// Indexed by the event start's DAYOFWEEK (1 for Sunday up to 7 for Saturday) plus a sale's
        /// iroom value. The three leading "NA" slots make an iroom of 2 land on the start day, e.g.
        /// a Sunday start (1) plus 2 gives index 3, "Sun"; the table reaches index 15.
        /// </summary>
        private string[] rgszWkDay = { "NA", "NA", "NA", "Sun", "Mon", "Tue", "Wed", "Thu", "Fri", "Sat", "Sun", "Mon", "Tue", "Wed", "Thu", "Fri" };

        /// <summary>
        /// Event start as text, overwritten from the event row in Page_Load.
        /// </summary>
        private string dStart = "1900-01-01";

        /// <summary>
        /// Id of the competitor saved during this request; lstCompFill adds it with OR lidno=, so
        /// the new row is listed even if another account owns it.
        /// </summary>
        private string lidnoTmp = "0";

        int tixDue = 0;
        /// <summary>
        /// Running totals rebuilt on each fill: m_RegTot by lstCompFill, m_feeTot by
        /// lstEntriesFill, m_tixTot by lstTicketsFill and m_pmtTot by lstPaymentsFill;
        /// lstSaleItemsFill combines them into the amount due.
        /// </summary>
        int m_feeTot = 0, m_RegTot = 0, m_tixTot = 0, m_pmtTot = 0;
        bool fSchedLocked, fEntryClosed;
        /// <summary>
        /// Card convenience fee as a percentage of the amount due, read from wccconfee.
        /// </summary>
        float wConvFee = 0.0F;
        /// <summary>
        /// When true, list text and subtotal labels leave out prices and the discount calculations
        /// are skipped.
        /// </summary>
        bool fHidePrice = false;
        /// <summary>
        /// Competitor id found by CheckForExisting; while non-zero, lstCompFill lists that
        /// competitor as well and places it into an empty lead or follow selection. Page_Load
        /// clears it on every request.
        /// </summary>
        uint widInsertOutside = 0;

        /// <summary>
        /// Connection shared by every query in the request; opened on demand by GetOpenCon and
        /// closed in Page_Unload.
        /// </summary>
        private OdbcConnection odbcCon;

        protected HtmlHead HEAD1;
        protected Literal Csslink;
        protected HtmlForm form1;
        protected Panel primaryForm;
        protected HtmlTableRow TitleBar;
        protected Label lblEvent;
        protected Image imgHeader;
        protected Label txAccountNo;
        protected Button btnShowAcct;
        protected TextBox edFirstName;
        protected RegularExpressionValidator ExprName1;
        protected RequiredFieldValidator reqActFirst;
        protected TextBox edLastName;
        protected RegularExpressionValidator ExprName2;
        protected RequiredFieldValidator reqActLast;
        protected TextBox edEmail;
        protected PlaceHolder ShowHideAcct;
        protected TextBox edAddress;
        protected RegularExpressionValidator ExprTxt3;
        protected Label lblStudio;
        protected TextBox edStudio;
        protected RegularExpressionValidator ExprTxt4;
        protected DropDownList lstStudio;
        protected TextBox edCity;
        protected RegularExpressionValidator ExprTxt5;
        protected TextBox edState;
        protected RegularExpressionValidator ExprTxt6;
        protected TextBox edZip;
        protected RegularExpressionValidator ExprTxt7;
        protected TextBox edCountry;
        protected RegularExpressionValidator ExprTxt8;
        protected TextBox edPhone;
        protected RegularExpressionValidator ExprPh1;
        protected PlaceHolder rowNotes;
        protected TextBox edNotes;
        protected RegularExpressionValidator ExprTxt9;
        protected PlaceHolder lblDisc;
        protected TextBox editDisc;
        protected RegularExpressionValidator ExprNum1;
        protected Button btnSave;
        protected Button btnNew;
        protected Label lblPwd1;
        protected TextBox edPwd1;
        protected Button btnCheckin;
        protected Label lblPwd2;
        protected TextBox edPwd2;
        protected Button btnMultiFunc;
        protected Button btnEmailOpt;
        protected PlaceHolder HideDuringAcctCreate;
        protected PlaceHolder HideForTixOnly;
        protected Button btnNewComp;
        protected Label lblLead;
        protected DropDownList lstLComp;
        protected Label lblLNote;
        protected Button btnModLead;
        protected Button btnDelLead;
        protected Label lblFollow;
        protected DropDownList lstFComp;
        protected Label lblFNote;
        protected Button btnModFollow;
        protected Button btnDelFollow;
        protected PlaceHolder EventEntryRows;
        protected Label lblES;
        protected PlaceHolder ShowHideEventSelect;
        protected Label lblEntries;
        protected PlaceHolder EntryClosed;
        protected PlaceHolder ShowHideEntries;
        protected Label lblEntcount;
        protected DropDownList lstEntryChg;
        protected Button btnEntryChg;
        protected DropDownList lstSortEnt;
        /// <summary>
        /// Text typed for a manager's entry change (new follow, lead, account or fee), filled by
        /// page script before the EntChange postback.
        /// </summary>
        protected HiddenField txtEntryChg;
        protected ListBox lstEntries;
        protected HtmlTableCell lblStep5;
        protected Label lblTix;
        protected PlaceHolder ShowHideTix;
        protected PlaceHolder TicketsClosed;
        protected PlaceHolder TicketOrderRow;
        protected DropDownList lstTixChg;
        protected HiddenField txtTixChg;
        protected Button btnTixChg;
        protected ListBox lstTickets;
        protected HtmlTableCell lblStep6;
        protected PlaceHolder ShowHidePayments;
        protected PlaceHolder pnlMasterPay;
        protected TextBox edPmtDesc;
        protected TextBox edPmtAmt;
        protected Button btnPmtAdd;
        protected DropDownList lstPmtChg;
        protected HiddenField txtPmtChg;
        protected ListBox lstPayments;
        protected Label lblSummary;
        protected PlaceHolder ShowHideSummary;
        protected Label lblSubTix;
        protected Label lblSubRegFee;
        protected Label lblSubEntry;
        protected Label lblAcctTotal;
        protected Label lblAcctDisc;
        protected Label lblSubPmt;
        protected Label totdue;
        protected Label lblPmtAmt;
        protected HtmlTableRow lrowConvFee;
        protected Label lblConvFee;
        protected PlaceHolder ShowHSBtn;
        protected ImageButton btnPayment;
        protected HtmlTableRow InfoRow;
        protected HtmlTableRow AcctAddendRow;
        protected HtmlTableCell AcctAddendCell;
        protected HtmlTableRow infoReqSch;
        protected Panel AcctSupplement;
        protected CheckBox chkSpect;
        protected CheckBox chkPro;
        protected CheckBox chkAmateur;
        protected CheckBox chkProAm;
        protected CheckBox chkNational;
        protected CheckBox chkCollege;
        protected CheckBox chkNWR;
        protected CheckBox chkNCR;
        protected CheckBox chkNER;
        protected CheckBox chkSWR;
        protected CheckBox chkSCR;
        protected CheckBox chkSER;
        protected CheckBox chkWCR;
        protected CheckBox chkECR;
        protected CheckBox chkNWN;
        protected CheckBox chkNCN;
        protected CheckBox chkNEN;
        protected CheckBox chkSWN;
        protected CheckBox chkSCN;
        protected CheckBox chkSEN;
        protected CheckBox chkWCN;
        protected CheckBox chkECN;
        protected PlaceHolder acctMemb;
        protected DropDownList lstMembSel;
        protected Panel NewComp;
        protected HyperLink compLnk;
        protected TextBox edRIN;
        protected RegularExpressionValidator ExprNum4;
        protected Button btnVerify;
        protected TextBox edNewEmail;
        protected Label lblTBAInfo;
        protected DropDownList lstRIN;
        protected PlaceHolder Opt3Block;
        protected Label lblWhatsNext;
        protected TextBox txtFirstNew;
        protected TextBox txtLastNew;
        protected Button RINRequest;
        protected Label lblCompFirst;
        protected Label lblCompLast;
        protected DropDownList lstAPT;
        protected Label lblCompCity;
        protected Label lblCompState;
        protected HiddenField RINassoc;
        protected HiddenField RINemail;
        protected TextBox edCompEmail;
        protected Label lblCompSchool;
        protected Button btnOverride;
        protected Button btnCancelNew;
        protected Label lblRINFound;
        protected Button btnSaveNew;
        protected Panel CompForm;
        protected Label lblCompType;
        protected TextBox edCidNo;
        protected RegularExpressionValidator ExprNum2;
        protected Button btnUpdateMemb;
        protected TextBox edRegFee;
        protected RegularExpressionValidator ExprNum3;
        protected Label lblBirth;
        protected Button btnCompNo;
        protected Label lblCFirst;
        protected TextBox edCFirst;
        protected RegularExpressionValidator ExprName3;
        protected Label lblCLast;
        protected TextBox edCLast;
        protected RegularExpressionValidator ExprName4;
        protected DropDownList CPA;
        protected TextBox edCCity;
        protected RegularExpressionValidator ExprTxt11;
        protected Label lblState;
        protected TextBox edCState;
        protected RegularExpressionValidator ExprTxt12;
        protected Label lblZip;
        protected TextBox edCZip;
        protected RegularExpressionValidator ExprTxt13;
        protected PlaceHolder rowCountry;
        protected TextBox edCCountry;
        protected RegularExpressionValidator ExprTxt14;
        protected TextBox edStudio0;
        protected RegularExpressionValidator ExprTxt15;
        protected DropDownList lstStudio0;
        protected HtmlGenericControl divMoveComp;
        protected TextBox edMoveComp;
        protected RegularExpressionValidator ExprNum5;
        protected TextBox edCEmail;
        protected TextBox edCNick;
        protected RegularExpressionValidator ExprTxt17;
        protected TextBox edCNotes;
        protected RegularExpressionValidator ExprTxt18;
        protected PlaceHolder RowUpdateMemb;
        protected DropDownList lstMembType;
        protected TextBox txtMembNo;
        protected Button btnUpdMemb;
        protected Button btnCancelComp;
        protected Label lblCompFound;
        protected Button btnSaveComp;
        /// <summary>
        /// Hex text for the Div, Age and Skl entry changes; its length tells EntryChg which byte of
        /// the heat id it carries.
        /// </summary>
        protected HiddenField entryChgVal;
        protected HiddenField returnErr;
        protected HiddenField membPrev;
        /// <summary>
        /// Competitor edit mode: "x" for none, "L" or "F" for a new lead or follow, "M" for
        /// modifying. After a save the id is appended, e.g. "L1234", and lstCompFill reads that to
        /// select competitor 1234.
        /// </summary>
        protected HiddenField szCompSel;
        protected HiddenField updParent;
        protected HiddenField edCompNo;
        protected HiddenField chgMembNo;
        /// <summary>
        /// Amount due in "n2" format written by lstSaleItemsFill; Payment_Click reads it back on
        /// the payment postback, so it already includes the convenience fee.
        /// </summary>
        protected HiddenField szTotDue;
        /// <summary>
        /// "1" after CheckForExisting has run, so the next SaveComp click skips the name check;
        /// saves and cancels set it back to "0".
        /// </summary>
        protected HiddenField fCheckedExist;
        protected HiddenField divEntHt;
        /// <summary>
        /// When not "0" it holds a subscriber id to import directly; Page_Load then skips the
        /// first-load list fill and NewDancer imports that id.
        /// </summary>
        protected HiddenField CreateFromMembership;
        protected HiddenField fShowHLP;
        /// <summary>
        /// "1" when the event accepts online payments; lstSaleItemsFill requires it before showing
        /// the pay button to visitors.
        /// </summary>
        protected HiddenField fShowPmt;

        /// <summary>
        /// Returns the request's connection, replacing it when it is missing or not open. If Open
        /// throws, the visitor is redirected to the default page, and Response.Redirect ends the
        /// response there, so callers do not continue with a closed connection.
        /// </summary>
        private OdbcConnection GetOpenCon()
        {
            if (odbcCon == null || odbcCon.State != ConnectionState.Open)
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
                catch
                {
                    Response.Redirect("../default.aspx");
                }
            }
            return odbcCon;
        }
        /// <summary>
        /// Closes the connection at the end of each request; the next request builds a fresh one
        /// through GetOpenCon.
        /// </summary>
        protected void Page_Unload(object sender, EventArgs e)
        {
            if (odbcCon != null)
                odbcCon.Close();
            fCheckedExist.Value = "0";
        }
        // Some control setup depending on number of competitors and archived or not.
        protected void Page_Load(object sender, EventArgs e)
        {
            // An AcctID cookie is required; when it is missing, or its value is not an unsigned
            // integer, Response.Redirect ends the request before any query runs.
            if (Request.Cookies["AcctID"] == null)
            {
                Response.Redirect("default.aspx");
            }
            uint lAcctId;
            if (!UInt32.TryParse(Request.Cookies["AcctID"].Value, out lAcctId))
            {
                Response.Redirect("default.aspx");
            }
            // Writes the parsed number back into the request cookie, so the many later reads that
            // put the cookie into query text see plain digits, e.g. " 042" becomes "42".
            Request.Cookies["AcctID"].Value = lAcctId.ToString();
            widInsertOutside = 0;

            string szLogo = "", szMsg = "";
            Int64 flag, fEventBits = 0;
            // One row for the event named by the EventID cookie. Columns used below: 0 state, 1
            // zip, 2 start, 3 flag bits, 4 account message, 5 end year, 6 fee percent, 7 currency,
            // 8 title, 9 card service code, 10 logo, 11 '1' once the end date has passed, 12
            // ticket-only message.
            OdbcCommand comm = new OdbcCommand("SELECT szState, szZip, dStart, fflags, szAcctAddend, YEAR(dend), wccconfee, szCurrency, sztitle, szccservice, szTitleClr, if(Current_Date()>dEnd,'1',''), sztixaddend FROM _pelvito.gdbevent WHERE szid=?", GetOpenCon());
            comm.Parameters.AddWithValue("@szid", Request.Cookies["EventID"].Value);
            OdbcDataReader rdr = comm.ExecuteReader(CommandBehavior.SingleRow);

            if (rdr.Read())
            {


                {
                    lblState.Text = rdr.GetString(0);
                    lblZip.Text = rdr.GetString(1);
                    dStart = rdr.GetString(2);
                    // The flag bits go into both flag and fEventBits; fEventBits decides the
                    // cookies set on the first load below.
                    fEventBits = flag = Convert.ToInt64(rdr.GetValue(3));
                    m_endYear = rdr.GetInt32(5);
                    wConvFee = rdr.GetFloat(6);
                    szCrncy = rdr.GetString(7);
                    // Entry forms count as closed when the fForms bit is clear.
                    fEntryClosed = (flag & (long)fWebState.fForms) == 0;

                    lblEvent.Text = "Welcome to " + rdr.GetString(8);
                    // Managers get no logo and may edit the registration fee; visitors keep the
                    // fee box disabled.
                    if ("1" != Request.Cookies["Manage"].Value)
                    {
                        szLogo = rdr.GetString(10);
                    }
                    else
                    {
                        edRegFee.Enabled = true;
                    }
                    // Ticket-only visitors see the ticket message (column 12) instead of the
                    // account message (column 4).
                    if ("1" != Request.Cookies["TixOnly"].Value)
                    {
                        szMsg = rdr.GetString(4);
                    }
                    else
                    {
                        szMsg = rdr.GetString(12);
                    }

                    btnPayment.AlternateText = "";
                    // The service code becomes the pay button's alternate text; an unknown code
                    // leaves the text empty, which keeps the button hidden in lstSaleItemsFill.
                    switch (rdr.GetString(9))
                    {
                        case "AUTHORIZE":
                            btnPayment.AlternateText = "Authorize.Net Gateway";
                            break;
                        case "PAYPAL":
                            btnPayment.AlternateText = "Paypal Gateway";
                            break;
                        case "ADWEBPAY":
                            btnPayment.AlternateText = "Access Dance WebPay";
                            break;
                        case "MONERIS":
                            btnPayment.AlternateText = "Moneris Gateway";
                            break;
                        case "CQRPAY":
                            btnPayment.AlternateText = "CQRPAY Gateway";
                            break;
                        case "OTHER":
                            btnPayment.AlternateText = "Alternate Gateway";
                            break;
                        default: break;
                    }
                    // Holds '1' once the event has ended and is empty otherwise; the page script
                    // reads it from the hidden field.
                    fShowHLP.Value = rdr.GetString(11);
                }
            }
            rdr.Close();
            // Removes the event id parameter so comm can run the parameterless school query later
            // in this method.
            comm.Parameters.Clear();

            // Validator patterns, attributes, cookies and the first list fill are set only on the
            // initial request; on postbacks the controls keep them through view state.
            if (Page.IsPostBack == false)
            {
                // Renders the fee box as a number input.
                edRegFee.Attributes["type"] = "number";
                ExprName1.ValidationExpression = Global.szNameExpr;
                ExprName1.ErrorMessage = "Text Only";
                ExprName2.ValidationExpression = Global.szNameExpr;
                ExprName2.ErrorMessage = "Text Only";
                ExprName3.ValidationExpression = Global.szNameExpr;
                ExprName3.ErrorMessage = "Text Only";
                ExprName4.ValidationExpression = Global.szNameExpr;
                ExprName4.ErrorMessage = "Text Only";
                ExprTxt3.ValidationExpression = Global.szTextExpr;
                ExprTxt3.ErrorMessage = "Text Only";
                ExprTxt4.ValidationExpression = Global.szTextExpr;
                ExprTxt4.ErrorMessage = "Text Only";
                ExprTxt5.ValidationExpression = Global.szTextExpr;
                ExprTxt5.ErrorMessage = "Text Only";
                ExprTxt6.ValidationExpression = Global.szTextExpr;
                ExprTxt6.ErrorMessage = "Text Only";
                ExprTxt7.ValidationExpression = Global.szTextExpr;
                ExprTxt7.ErrorMessage = "Text Only";
                ExprTxt8.ValidationExpression = Global.szTextExpr;
                ExprTxt8.ErrorMessage = "Text Only";
                ExprTxt9.ValidationExpression = Global.szTextExpr;
                ExprTxt9.ErrorMessage = "Text Only";
                ExprTxt11.ValidationExpression = Global.szTextExpr;
                ExprTxt11.ErrorMessage = "Text Only";
                ExprTxt12.ValidationExpression = Global.szTextExpr;
                ExprTxt12.ErrorMessage = "Text Only";
                ExprTxt13.ValidationExpression = Global.szTextExpr;
                ExprTxt13.ErrorMessage = "Text Only";
                ExprTxt14.ValidationExpression = Global.szTextExpr;
                ExprTxt14.ErrorMessage = "Text Only";
                ExprTxt15.ValidationExpression = Global.szTextExpr;
                ExprTxt15.ErrorMessage = "Text Only";
                ExprTxt17.ValidationExpression = Global.szTextExpr;
                ExprTxt17.ErrorMessage = "Text Only";
                ExprTxt18.ValidationExpression = Global.szTextExpr;
                ExprTxt18.ErrorMessage = "Text Only";

                ExprPh1.ValidationExpression = Global.szPhoneExpr;
                ExprPh1.ErrorMessage = "Incorrect Phone Number";

                ExprNum1.ValidationExpression = Global.szIntExpr;
                ExprNum1.ErrorMessage = "Number Only";
                ExprNum2.ValidationExpression = Global.szIntExpr;
                ExprNum2.ErrorMessage = "Number Only";
                ExprNum3.ValidationExpression = Global.szIntExpr;
                ExprNum3.ErrorMessage = "Number Only";
                ExprNum4.ValidationExpression = Global.szIntExpr;
                ExprNum4.ErrorMessage = "Number Only";
                ExprNum5.ValidationExpression = Global.szIntExpr;
                ExprNum5.ErrorMessage = "Number Only";
                edFirstName.Attributes.Add("autocapitalize", "words");
                edLastName.Attributes.Add("autocapitalize", "words");
                edAddress.Attributes.Add("autocapitalize", "words");
                edCity.Attributes.Add("autocapitalize", "words");
                edState.Attributes.Add("autocapitalize", "words");
                edCountry.Attributes.Add("autocapitalize", "words");

                edCompEmail.Attributes.Add("autocapitalize", "off");
                edCFirst.Attributes.Add("autocapitalize", "words");
                edCLast.Attributes.Add("autocapitalize", "words");
                edCNick.Attributes.Add("autocapitalize", "words");
                edCCity.Attributes.Add("autocapitalize", "words");
                edCState.Attributes.Add("autocapitalize", "words");
                edCCountry.Attributes.Add("autocapitalize", "words");
                edCEmail.Attributes.Add("autocapitalize", "off");

                // Managers and visitors get different style sheets; the visitor form is also
                // pinned near the top-left corner.
                if ("1" == Request.Cookies["Manage"].Value)
                {
                    Csslink.Text = "<link rel=\"stylesheet\" type=\"text/css\" href=\"compdb.css?v=1.1\">";
                    AcctSupplement.Visible = false;
                    btnOverride.Visible = true;
                }
                else
                {
                    Csslink.Text = "<link rel=\"stylesheet\" type=\"text/css\" href=\"compdb2.css?v=1.1\">";
                    form1.Style.Add("top", "5px");
                    form1.Style.Add("left", "5px");
                    btnOverride.Visible = false;
                }

                // A non-empty account or ticket message is placed as raw HTML in the addendum row.
                if (szMsg.Length > 0)
                {
                    AcctAddendRow.Visible = true;
                    InfoRow.Visible = true;
                    AcctAddendCell.InnerHtml = szMsg;
                }
                btnPayment.Visible = false;

                // Visitors get the event switches as cookies read by later code and by the page:
                // ShowPrice, Locked and fSchoolReqd; fShowPmt decides whether the pay button may
                // appear.
                if ("1" != Request.Cookies["Manage"].Value)
                {
                    Global.SetCookie("ShowPrice", (fEventBits & (long)fWebState.fHidePrice) == 0 ? "1" : "0");
                    Global.SetCookie("Locked", (fEventBits & (long)fWebState.fLock) != 0 ? "1" : "0");
                    Global.SetCookie("fSchoolReqd", (fEventBits & (long)fWebState.fReqSch) != 0 ? "1" : "0");
                    fShowPmt.Value = (fEventBits & (long)fWebState.fPay) != 0 ? "1" : "";
                    if ((fEventBits & (long)fWebState.fPay) == 0)
                    {
                        // Without the fPay bit the summary states that online payments are closed.
                        lblSummary.Text = "Online payments not accepted at this time";
                    }
                    if ("1" != Request.Cookies["TixOnly"].Value)
                    {
                        ShowHSBtn.Visible = true;
                    }
                    // An absolute http or https address replaces the text title with the logo; the
                    // literal "none" hides the title bar; any other value keeps the text title.
                    if (ValidUrl(szLogo))
                    {
                        lblEvent.Visible = false;
                        imgHeader.Visible = true;
                        imgHeader.ImageUrl = szLogo;
                    }
                    else if (szLogo.CompareTo("none") == 0)
                    {
                        TitleBar.Visible = false;
                    }
                }
                lstEntries.Attributes.Add("style", "resize:vertical");
                lstTickets.Attributes.Add("style", "resize:vertical");
                lstPayments.Attributes.Add("style", "resize:vertical");
                fSchedLocked = Global.fLock();
                // Resets the competitor cookies; lstCompFill falls back to lidLead and lidFollow
                // when the lists give no usable selection.
                Global.SetCookie("fSingleParticipant", szMsg = "0");
                Global.SetCookie("lidLead", szMsg = "0");
                Global.SetCookie("lidFollow", szMsg = "0");

                // A lidL or lidF query value other than "0" preselects that competitor through its
                // cookie.
                if (Request.QueryString["lidL"] != null && Request.QueryString["lidL"] != "0")
                {
                    lstLComp.SelectedIndex = -1;
                    Global.SetCookie("lidLead", szMsg = Request.QueryString["lidL"].ToString());
                }
                if (Request.QueryString["lidF"] != null && Request.QueryString["lidF"] != "0")
                {
                    lstFComp.SelectedIndex = -1;
                    Global.SetCookie("lidFollow", szMsg = Request.QueryString["lidF"].ToString());
                }
                lidnoTmp = "0";
                btnUpdateMemb.Visible = pnlMasterPay.Visible = btnNew.Visible = true;

                if ("1" == Request.Cookies["Manage"].Value)
                {
                    btnCheckin.Visible = true;
                }

                // The account name fields are not required here and the password fields stay
                // hidden.
                reqActFirst.Enabled = reqActLast.Enabled = false;
                lblPwd1.Visible = lblPwd2.Visible = edPwd1.Visible = edPwd2.Visible = false;
                // While CreateFromMembership holds an id, the lists are not filled on this load.
                if (CreateFromMembership.Value.CompareTo("0") == 0)
                {
                    // School choices merge account studio names with competitor schools; UNION
                    // removes duplicates and the result is sorted.
                    comm.CommandText = "SELECT DISTINCT szstudioname AS school FROM dbacct UNION SELECT DISTINCT szschool AS school FROM dbcomp ORDER BY school";
                    rdr = comm.ExecuteReader();
                    lstStudio.Items.Clear();
                    lstStudio0.Items.Clear();
                    while (rdr.Read())
                    {
                        lstStudio.Items.Add(rdr.GetString(0));
                        lstStudio0.Items.Add(rdr.GetString(0));
                    }
                    rdr.Close();
                    lstStudio.Attributes.Add("onChange", "lstStudioSelected();");
                    lstStudio0.Attributes.Add("onChange", "lstStudio0Selected();");

                    if ("1" == Request.Cookies["Manage"].Value)
                    {
                        // Managers' change lists call page script that fills the matching hidden
                        // field before posting back.
                        lstEntryChg.Attributes.Add("onChange", "lstEntChgSel();");
                        lstTixChg.Attributes.Add("onChange", "lstTixChgSel();");
                        lstPmtChg.Attributes.Add("onChange", "lstPmtChgSel();");
                        btnCompNo.Attributes.Add("onChange", "compNoChanged();");
                    }
                    edCidNo.Attributes.Add("onChange", "cidNoChanged();");
                    lstPayments.SelectionMode = ListSelectionMode.Single;
                    lstTickets.SelectionMode = ListSelectionMode.Multiple;
                    lstEntries.SelectionMode = ListSelectionMode.Multiple;
                    // First full fill; true lets LoadAllInfo relabel the manager's multi-function
                    // button.
                    LoadAllInfo(true);
                }
            }

            // Ticket-only visitors skip the competitor and entry steps, so the remaining steps are
            // renumbered 2 and 3.
            if ("1" == Request.Cookies["TixOnly"].Value)
            {
                HideForTixOnly.Visible = false;
                lblStep5.InnerText = "Step 2";
                lblStep6.InnerText = "Step 3";
            }

            // While the competitor form is open, none of the list-based handling below runs.
            if (!CompForm.Visible)
            {
                // fSingleParticipant "2" and "1" both disable the follow side; "1" also relabels
                // the name fields as team and routine. Any other value enables both sides.
                if (Request.Cookies["fSingleParticipant"].Value == "2")
                {
                    edCidNo.Enabled = btnDelFollow.Enabled = btnModFollow.Enabled = lblFollow.Enabled = lstFComp.Enabled = false;
                    lblLead.Text = "Lead:";
                    lblCFirst.Text = "First:";
                    lblCLast.Text = "Last:";
                    lblCompType.Text = "team";
                }
                else if (Request.Cookies["fSingleParticipant"].Value == "1")
                {
                    edCidNo.Enabled = btnDelFollow.Enabled = btnModFollow.Enabled = lblFollow.Enabled = lstFComp.Enabled = false;
                    lblLead.Text = "Team:";
                    lblCFirst.Text = "Team:";
                    lblCLast.Text = "Routine:";
                    lblCompType.Text = "competitor";
                }
                else
                {
                    edCidNo.Enabled = btnDelFollow.Enabled = btnModFollow.Enabled = lblFollow.Enabled = lstFComp.Enabled = true;
                    lblLead.Text = "Lead:";
                    lblCFirst.Text = "First:";
                    lblCLast.Text = "Last:";
                    lblCompType.Text = "competitor";
                }

                // Script postbacks name an action in __EVENTTARGET and pass its data in
                // __EVENTARGUMENT.
                if (Request.Form[postEventSourceID] != null && Request.Form[postEventSourceID].ToString().Length > 0)
                {
                    string str = Request.Form[postEventSourceID];

                    // InsertOutsideF and InsertOutsideL force one competitor into the follow or
                    // lead list; the argument is parsed as a 64-bit integer and cast to uint, so
                    // non-numeric text throws.
                    if (str.CompareTo("InsertOutsideF") == 0)
                    {
                        lstCompForceF((uint)Int64.Parse(Request.Form[postEventArgumentID]));
                    }
                    if (str.CompareTo("InsertOutsideL") == 0)
                    {
                        lstCompForceL((uint)Int64.Parse(Request.Form[postEventArgumentID]));
                    }
                    else if (Request.Form[postEventSourceID].ToString().CompareTo("AcctEntry") == 0)
                    {
                        LoadAllInfo(false);
                    }
                    else if (Request.Form[postEventSourceID].ToString().CompareTo("AcctTix") == 0)
                    {
                        LoadAllInfo(false);
                    }
                    else if (Request.Form[postEventSourceID].ToString().CompareTo("edEmail") == 0)
                    {
                        // edEmail posts back during account creation so the form can be prefilled
                        // from the shared account table.
                        CheckNationalEmail();
                    }
                    else if (Request.Form[postEventSourceID].ToString().CompareTo("PmtChange") == 0)
                    {
                        // Applies the chosen payment change, then resets the change list to its
                        // first option.
                        PaymentChg();
                        lstPmtChg.SelectedIndex = 0;
                    }
                    else if (Request.Form[postEventSourceID].ToString().CompareTo("PkgChange") == 0)
                    {
                        // Ticket and entry changes work the same way, resetting their lists
                        // afterwards.
                        TicketsChg(null, null);
                        lstTixChg.SelectedIndex = 0;
                    }
                    else if (Request.Form[postEventSourceID].ToString().CompareTo("EntChange") == 0)
                    {
                        EntryChg(null, null);
                        lstEntryChg.SelectedIndex = 0;
                    }
                }
                // Runs after any action above so visibility reflects the lists just rebuilt.
                ShowHideItems();
            }
        }

        /// <summary>
        /// Sets section visibility for visitors only; managers see every section. Index 0 of each
        /// competitor list is the placeholder, so index 0 means nothing was chosen.
        /// </summary>
        void ShowHideItems()
        {
            OdbcCommand comm = new OdbcCommand("", GetOpenCon());

            //show or hide items depending on competitors selected
            if ("1" != Request.Cookies["Manage"].Value)
            {
                // The account details block starts collapsed on the first load; btnShowAcct_Click
                // toggles it afterwards.
                if (!IsPostBack)
                    ShowHideAcct.Visible = false;
                // Event selection needs both a lead and a follow; the same person may be chosen
                // for both.
                if (lstFComp.SelectedIndex != 0 && lstLComp.SelectedIndex != 0)
                {
                    ShowHideEventSelect.Visible = true;
                    lblES.Text = "Select each category below to describe the event (s) to be entered.";
                    lblES.ForeColor = System.Drawing.Color.Black;
                }
                else
                {
                    ShowHideEventSelect.Visible = false;
                    lblES.Text = "Select competitors for both lead and follow above. Can be the same person if dancing single or team events.";
                    lblES.ForeColor = System.Drawing.Color.Red;
                }

                // The entries list shows as soon as one side is chosen.
                if (lstFComp.SelectedIndex == 0 && lstLComp.SelectedIndex == 0)
                {
                    ShowHideEntries.Visible = false;
                    lblEntries.ForeColor = System.Drawing.Color.Red;
                }
                else
                {
                    ShowHideEntries.Visible = true;
                    lblEntries.ForeColor = System.Drawing.Color.Black;
                }
                // Ticket sales show only when some dbtix row has wsectno 0 and a positive fPass.
                comm.CommandText = "SELECT count(*) FROM dbtix WHERE wsectno=0 AND fPass>0";
                if (comm.ExecuteScalar().ToString() == "0")
                {
                    ShowHideTix.Visible = false;
                    lblTix.Text = "Ticket sales not available online for this event";
                }

                // The payments section shows only when the account has payments.
                ShowHidePayments.Visible = (lstPayments.Items.Count != 0);
            }
        }

        /// <summary>
        /// True only for absolute http or https addresses; relative paths, empty strings and other
        /// schemes give false.
        /// </summary>
        bool ValidUrl(string url)
        {
            Uri result;
            return Uri.TryCreate(url, UriKind.Absolute, out result)
                && (result.Scheme == Uri.UriSchemeHttp || result.Scheme == Uri.UriSchemeHttps);
        }

        /// <summary>
        /// Sends the payer to the event's card service with the amount in szTotDue. The AUTHORIZE
        /// branch writes an auto-submitting form; the other branches build a URL that managers open
        /// in a new window and visitors are redirected to. With no service configured nothing
        /// happens.
        /// </summary>
        protected void Payment_Click(Object sender, ImageClickEventArgs e)
        {
            // Reads the card settings; szccpwd serves as the fingerprint key, currency code or
            // merchant value depending on the service.
            OdbcCommand comm = new OdbcCommand("SELECT wccconfee, sztitle" +
                        ", szccservice,  szccaccount, szccpwd, szccheader, szccfooter, szaltpaylink FROM _pelvito.gdbevent WHERE szid=?", GetOpenCon());
            comm.Parameters.AddWithValue("@szid", Request.Cookies["EventID"].Value);
            OdbcDataReader rdr = comm.ExecuteReader();
            string EventName = "", szService = "", szAccount = "", szPwd = "", szCCHeader = "", szCCFooter = "", szAltLink="";

            if (rdr.Read())
            {
                EventName = rdr.GetString(1);
                szService = rdr.GetString(2);
                szAccount = rdr.GetString(3);
                szPwd = rdr.GetString(4);
                szCCHeader = rdr.GetString(5);
                szCCFooter = rdr.GetString(6);
                szAltLink = rdr.GetString(7);
            }
            rdr.Close();

            if (szService.Length == 0)
                return;

            string szFirst = edFirstName.Text;
            string szLast = edLastName.Text;
            string szEmail = edEmail.Text;
            string szStreet = edAddress.Text;
            string szCity = edCity.Text;
            string szState = edState.Text;
            string szZip = edZip.Text;
            string szCountry = edCountry.Text;

            String acctNo = Request.Cookies["AcctID"].Value;
            String szEvent = Global.szEvt();
            String szPhone = edPhone.Text;

            // The amount already includes the convenience fee and carries "n2" formatting from
            // lstSaleItemsFill.
            String szTotDue = szTotDue = this.szTotDue.Value;

            DateTime date = DateTime.Now;

            // Packs the last year digit, day of year, hour and minute into one number: year digit
            // 4, day 45, 13:07 gives (4*1000+45)=4045, then 404513, then 40451307. The largest
            // value, 93662359, fits a uint.
            uint wUID = (uint)(((date.Year % 10 * 1000 + date.DayOfYear) * 100 + date.Hour) * 100 + date.Minute);

            StringBuilder html = new StringBuilder();
            if (szService.CompareTo("AUTHORIZE") == 0)
            {
                string dateTime = date.ToString("yyyyMMddhhmmss");
                // Random sequence number from 0 to 999 for the fingerprint.
                string seqNum = new Random().Next(0, 1000).ToString();
                // Unix time in whole seconds, posted as x_fp_timestamp.
                TimeSpan diff = DateTime.UtcNow - new DateTime(1970, 1, 1, 0, 0, 0, 0);
                string timeStamp = ((int)diff.TotalSeconds).ToString();
                // Fingerprint over login, sequence, timestamp and amount joined by ^ with a
                // trailing ^, keyed by szccpwd; the same four values are posted below, so they
                // must match character for character, e.g. amount "103.50" in both.
                string key = HMAC_MD5(szPwd, szAccount + "^" + seqNum + "^" + timeStamp + "^" + szTotDue + "^");

                html.Append("<HTML><HEAD></HEAD><BODY>");
                html.Append(
                 "<form id='paybtn' action='https://secure.authorize.net/gateway/transact.dll' method=post>\n");
                // Free-text values are XML-escaped so quotes in names cannot break the
                // single-quoted attributes.
                html.Append("<input type=hidden name='x_first_name' id='x_first_name' value='" + SecurityElement.Escape(szFirst) + "'>\n");
                html.Append("<input type=hidden name='x_last_name' id='x_last_name' value='" + SecurityElement.Escape(szLast) + "'>\n");

                html.Append("<input type=hidden name='x_address' id='x_address' value='" + SecurityElement.Escape(szStreet) + "'>\n");
                html.Append("<input type=hidden name='x_city' id='x_city' value='" + SecurityElement.Escape(szCity) + "'>\n");
                html.Append("<input type=hidden name='x_state' id='x_state' value='" + SecurityElement.Escape(szState) + "'>\n");
                html.Append("<input type=hidden name='x_zip' id='x_zip' value='" + SecurityElement.Escape(szZip) + "'>\n");
                html.Append("<input type=hidden name='x_phone' id='x_phone' value='" + SecurityElement.Escape(szPhone) + "'>\n");
                html.Append("<input type=hidden name='x_email' id='x_email' value='" + SecurityElement.Escape(szEmail) + "'>\n");

                html.Append("<input type=hidden name='x_cust_id' id='x_cust_id' value='" + acctNo + "'>\n");
                html.Append("<input type=hidden name='x_invoice_num' id='x_invoice_num' value='" + Global.szEvt() + '.' + acctNo + "'>\n");

                html.Append("<input type=hidden name='x_description' id='x_description' value='" + SecurityElement.Escape(EventName) + " Entry Fees and Tickets'>\n");
                html.Append("<input type=hidden name='x_login' id='x_login' value='" + szAccount + "'>\n");
                html.Append("<input type=hidden name='x_amount' id='x_amount' value='" + szTotDue + "'>\n");
                html.Append("<input type=hidden name='x_fp_sequence' id='x_fp_sequence' value='" + seqNum + "'>\n");
                html.Append("<input type=hidden name='x_fp_timestamp' id='x_fp_timestamp' value='" + timeStamp + "'>\n");
                html.Append("<input type=hidden name='x_fp_hash' id='x_fp_hash' value='" + key + "'>\n");
                html.Append("<input type=hidden name='x_show_form' id='x_show_form' value='PAYMENT_FORM'>\n");
                html.Append("<input type=hidden name='x_email_customer' id='x_email_customer' value='TRUE'>\n");
                html.Append("<input type=hidden name='x_relay_response' id='x_relay_response' value='TRUE'>\n");
                html.Append("<input type=hidden name='x_color_background' id='x_color_background' value=white>\n");
                try
                {
                    html.Append("<input type=hidden name='x_header_html_payment_form' id='x_header_html_payment_form' value='" + SecurityElement.Escape(EventName) + "'>\n");
                    html.Append("<input type=hidden name='x_footer_html_payment_form' id='x_footer_html_payment_form' value='" + SecurityElement.Escape(szCCHeader) + "'>\n");
                }
                finally { }
                html.Append("<input type=hidden name='x_header2_html_payment_form' id='x_header_html_payment_form' value='Entry Fees and Tickets'>\n");
                html.Append("<input type=hidden name='x_footer2_html_payment_form' id='x_footer_html_payment_form' value='Safe and Secure Payment with Authorize.Net'>\n");
                html.Append("<input type=hidden name='x_relay_url' id='x_relay_url' value='https://www.pelvito.com/forms/paymodules/anrelay.asp'>\n");

                // Every # written so far becomes "No." before the form is closed.
                html.Replace("#", "No.");
                html.Append(
                 "</form>");
                // The script submits the form as soon as the browser reads it, so the payer lands
                // on the payment form directly.
                html.Append("<script language='JavaScript'>document.getElementById('paybtn').submit()</script>");
              
                html.Append("</BODY></HTML>");
                // Writes the page and returns before the redirect at the end of the method.
                Response.Write(html);
                return;
            }
            else if (szService.CompareTo("PAYPAL") == 0)
            {
                html.Append("https://www.paypal.com/cgi-bin/webscr?cmd=_xclick");
                html.Append("&first_name=" + szFirst);
                html.Append("&last_name=" + szLast);
                html.Append("&address1=" + szStreet);
                html.Append("&city=" + szCity);
                html.Append("&state=" + szState);
                html.Append("&zip=" + szZip);
                html.Append("&email=" + szEmail);
                // Only the name and address part is scanned for #, because invoice, amount and the
                // rest are appended afterwards.
                html.Replace("#", "No.");
                html.Append("&invoice=" + Global.szEvt() + "." + acctNo + "." + wUID);
                html.Append("&item_name=" + EventName + " Entry Fees and Tickets");
                html.Append("&business=" + szAccount);
                // Group separators from "n2" are removed, e.g. "1,250.00" becomes "1250.00".
                html.Append("&amount=" + szTotDue.Replace(",", ""));
                html.Append("&custom=" + szTotDue.Replace(",", ""));
                html.Append("&no_shipping=1");
                // For this service szccpwd carries the currency code.
                html.Append("&currency_code=" + szPwd);
                html.Append("&no_note=1");
                html.Append("&notify_url=https://www.pelvito.com/forms/paymodules/pprelay.aspx");
            }
            else if (szService.CompareTo("ADWEBPAY") == 0)
            {
                html.Append("ADWebPay.aspx?");
                html.Append("business=" + szAccount);
                html.Append("&invoice=" + Global.szEvt() + "." + acctNo + "." + wUID);
                html.Append("&first_name=" + szFirst);
                html.Append("&last_name=" + szLast);
                html.Append("&address1=" + szStreet);
                html.Append("&city=" + szCity);
                html.Append("&state=" + szState);
                html.Append("&zip=" + szZip);
                html.Append("&email=" + szEmail);
                html.Append("&item_name=" + EventName + " Entry Fees and Tickets");
                html.Append("&amount=" + szTotDue);
                html.Append("&private_key=" + szPwd);
                html.Append("&return_url=http://test.pelvito.com/registration/ADWebPay.aspx");
            }
            else if (szService.CompareTo("MONERIS") == 0)
            {
                html.Append("https://www3.moneris.com/HPPDP/index.php");
                html.Append("?bill_first_name=" + szFirst);
                html.Append("&bill_last_name=" + szLast);
                html.Append("&bill_address_one=" + szStreet);
                html.Append("&bill_city=" + szCity);
                html.Append("&bill_state_or_province=" + szState);
                html.Append("&bill_country=" + szCountry);
                html.Append("&bill_postal_code=" + szZip);
                html.Append("&rvar_addr=" + szStreet);
                html.Append("&rvar_city=" + szCity);
                html.Append("&rvar_state=" + szState);
                html.Append("&rvar_zip=" + szZip);
                html.Append("&bill_phone=" + szPhone);
                html.Append("&email=" + szEmail);
                html.Append("&rvar_id=" + szEvent + "." + acctNo);
                html.Append("&cust_id=" + szEvent + "." + acctNo);
                html.Append("&order_id=" + Global.szEvt() + "." + acctNo + "." + wUID);
                html.Append("&ps_store_id=" + szAccount);
                html.Append("&hpp_key=" + szPwd);
                html.Append("&charge_total=" + szTotDue);
            }
            else if (szService.CompareTo("CQRPAY") == 0)
            {
                
                string szSubject = "Entry Fees and Tickets: " + EventName;
                // The subject is cut to 45 characters.
                if(szSubject.Length > 45)
                {  szSubject = szSubject.Substring(0,45);}

                html.Append("https://www.cqrpay.ca/CQRPaymentEntry.asp");
                html.Append("?MerchID=" + szAccount);
                html.Append("&idCQRMerchants=" + szPwd);
                // Removing the point sends the amount in cents, e.g. "103.50" becomes "10350".
                html.Append("&CPTransAmt=" + szTotDue.Replace(".", ""));
                html.Append("&CPRoutingData=" + szEvent + "." + wUID + "," + acctNo);
                html.Append("&CPUserRefNum=" + acctNo);
                html.Append("&CPTransType=1");
                
                html.Append("&MerchCurrency=CAD");
                html.Append("&MerchTransSubject=" + szSubject);
                html.Append("&MerchGoodURL='https://www.pelvito.com/forms/paymodules/cqrelay.asp'");
                html.Append("&MerchBadUrl='https://www.pelvito.com/forms/paymodules/cqrelay.asp'");

            }
            else if (szService.CompareTo("OTHER") == 0)
            {
                String szTmpDet = szAltLink; // could contain http link with parameter substitution
                // Both amount placeholders receive the same total, which includes the convenience
                // fee.
                szTmpDet = szTmpDet.Replace("<ccAmt>", szTotDue);
                szTmpDet = szTmpDet.Replace("<subTotal>", szTotDue);
                szTmpDet = szTmpDet.Replace("<account>", Global.szEvt() + "." + acctNo);
                szTmpDet = szTmpDet.Replace("<first>", szFirst);
                szTmpDet = szTmpDet.Replace("<last>", szLast);
                szTmpDet = szTmpDet.Replace("<address>", szStreet);
                szTmpDet = szTmpDet.Replace("<city>", szCity);
                szTmpDet = szTmpDet.Replace("<state>", szState);
                szTmpDet = szTmpDet.Replace("<zip>", szZip);
                szTmpDet = szTmpDet.Replace("<phone>", szPhone);
                szTmpDet = szTmpDet.Replace("<email>", szEmail);
                // The <date> placeholder gets today's date as year.month.day.
                szTmpDet = szTmpDet.Replace("<date>", System.DateTime.Now.ToString("yyyy.MM.dd"));
                // The filled template replaces the builder's contents.
                html.Clear();
                html.Append(szTmpDet);
            }
            // Managers get a new window so the registration page stays open; visitors are
            // redirected and the response ends.
            if ("1" == Request.Cookies["Manage"].Value)
            {
                Response.Write("<script>window.open('" + html.ToString() + "','_blank')</script>");
            }
            else
            {
                Response.Redirect(html.ToString(), true);
            }
        }

        /// <summary>
        /// HMAC-MD5 of the ASCII value keyed by the ASCII key, as lowercase hex. Each byte gives
        /// two digits, e.g. 0x0A becomes "0a" through PadLeft, so the result has 32 characters.
        /// </summary>
        private string HMAC_MD5(string key, string value)
        {
            byte[] keyValue = new ASCIIEncoding().GetBytes(key);
            byte[] data = new ASCIIEncoding().GetBytes(value);
            HMACMD5 hmac = new HMACMD5(keyValue);
            byte[] hash = hmac.ComputeHash(data);
            string hashVal = "";
            for (int i = 0; i < hash.Length; i++) hashVal += hash[i].ToString("x").PadLeft(2, '0');
            return hashVal;
        }

        /// <summary>
        /// Builds a heat label from its 32-bit id, given as a hex literal: the top byte selects the
        /// mpbid_div label, the next the mpbid_age label, the next the mpbid_skl label and the low
        /// byte the mpbid_sty label. A low byte of 0x80 or more also matches style row 0x80. For
        /// 0x01020304 the lookups are 1, 2, 3 and 4.
        /// </summary>
        public string GetHeatString(string heatId)
        {
            OdbcCommand comm = new OdbcCommand("", GetOpenCon());
            string szText;
            string query = "SELECT mpbid_div.szlabel, mpbid_age.szlabel, concat( mpbid_skl.szlabel,' ', mpbid_sty.szlabel) ";
            query += " FROM mpbid_div,mpbid_age,mpbid_skl,mpbid_sty ";
            query += " WHERE mpbid_div.bid=(" + heatId + ">>24)&0xFF ";
            query += " AND mpbid_age.bid=(" + heatId + ">>16)&0xFF ";
            query += " AND mpbid_skl.bid=(" + heatId + ">>8)&0xFF ";
            query += " AND (mpbid_sty.bid=" + heatId + "&0xFF OR (mpbid_sty.bid=0x80 AND (" + heatId + "&0xFF)>=0x80))";

            comm.CommandText = query;
            OdbcDataReader rdr = comm.ExecuteReader(CommandBehavior.SingleRow);
            szText = "";
            if (rdr.Read())
            {
                // Empty division and age labels are skipped to avoid double spaces; the
                // skill-and-style part always ends with a space. No matching row gives an empty
                // string.
                if (rdr.GetString(0) != "")
                    szText += rdr.GetString(0) + ' ';
                if (rdr.GetString(1) != "")
                    szText += rdr.GetString(1) + ' ';
                szText += rdr.GetString(2) + ' ';
            }
            rdr.Close();
            return szText;
        }

        /// <summary>
        /// Reassigns the competitor in edCidNo to the account typed in edMoveComp; database errors
        /// are swallowed and the row count is not checked.
        /// </summary>
        public void MoveCompAcct(object Sender, EventArgs e)
        {
            OdbcCommand comm = new OdbcCommand("", GetOpenCon());
            int iReturn = 0;
            try
            {
                comm.CommandText = "UPDATE dbcomp SET lcown=? WHERE lidno=?";
                comm.Parameters.AddWithValue("@lcown", edMoveComp.Text);
                comm.Parameters.AddWithValue("@lidno", edCidNo.Text);
                iReturn = comm.ExecuteNonQuery();
            }
            catch { }
        }

        /// <summary>
        /// Rebuilds the page: competitor lists first, then entries, tickets, payments and totals,
        /// then the account form. szCompSel is reset to "x" so lstCompFill keeps the current
        /// selections instead of a pending L or F id.
        /// </summary>
        public void LoadAllInfo(Boolean fAcctChange)
        {
            szCompSel.Value = "x";
            lstCompFill();
            lstSaleItemsFill();
            Boolean fEntry = FillAcctInfo();
            // Only managers, and only when the account may have changed, get the button
            // relabelled; ReconcileAcct chooses its action by this label.
            if ("1" == Request.Cookies["Manage"].Value && (fAcctChange))
            {
                // Account 0 offers the orphan search; FillAcctInfo returns true when the account
                // owns nothing, which offers deletion.
                if (Int32.Parse("0" + Request.Cookies["AcctID"].Value) == 0)
                {
                    btnMultiFunc.Text = "Find Orphaned Items";
                }
                else if (!fEntry)
                {
                    btnMultiFunc.Text = "Mark Account Reconciled";
                }
                else
                {
                    btnMultiFunc.Text = "Delete Empty Account";
                }


            }
        }

        /// <summary>
        /// Fills the account form and reports whether the account owns nothing: it returns false at
        /// the first competitor, entry, sale or payment owned by the AcctID cookie, and true
        /// otherwise.
        /// </summary>
        public bool FillAcctInfo()
        {
            OdbcCommand comm = new OdbcCommand("", GetOpenCon());

            // Fields are cleared first, so a missing account row leaves the form showing Master.
            txAccountNo.Text = edAddress.Text = edCity.Text = edState.Text = edZip.Text = edEmail.Text = edPhone.Text = edStudio.Text = edCountry.Text = edNotes.Text = "";
            edFirstName.Text = edLastName.Text = "Master";
            // For visitors, the event's account row is copied from the shared gdbacct table on the
            // first visit; once it exists nothing is copied.
            if ("1" != Request.Cookies["Manage"].Value)
            {
                comm.CommandText = "SELECT lacctid FROM dbacct WHERE lacctid=" + Request.Cookies["AcctID"].Value;
                OdbcDataReader rdr = comm.ExecuteReader(CommandBehavior.SingleRow);
                if (rdr.Read()) { }
                else
                {
                    rdr.Close();
                    comm.CommandText = "INSERT INTO dbacct (lacctid, szfirst, szlast, szaddress, szcity, szstate, szzip, szphone, szemail, szstudioName, szcountry) " +
                      "SELECT lacctid, szfirst, szlast, szaddress, szcity, szstate, szzip, szphone, szemail, szstudioName, szcountry " +
                      "FROM _pelvito.gdbacct WHERE lacctid=" + Request.Cookies["AcctID"].Value;
                    comm.ExecuteNonQuery();
                }
                rdr.Close();
            }
            UInt32 flags = 0;
            // Email preference bits come from the shared account row and feed the check boxes
            // below; with no row they stay 0.
            if ("1" != Request.Cookies["Manage"].Value)
            {
                comm.CommandText = "SELECT fEmailOpt, szIdList from _pelvito.gdbacct WHERE lacctid=" + Request.Cookies["AcctID"].Value;
                OdbcDataReader rdr = comm.ExecuteReader();
                if (rdr.Read())
                {
                    flags = (uint)Convert.ToInt64(rdr.GetValue(0));
                    string szEml = rdr.GetString(1);
                }
                rdr.Close();
            }


            comm.CommandText = "SELECT szfirst, szlast, szaddress, szcity, szstate, szzip, szphone, szemail, szstudioName, szcountry, sznotes, wdiscount FROM dbacct WHERE lacctid=" + Request.Cookies["AcctID"].Value;
            OdbcDataReader rdr2 = comm.ExecuteReader(CommandBehavior.SingleRow);
            if (rdr2.Read())
            {
                txAccountNo.Text = Request.Cookies["AcctID"].Value;
                edFirstName.Text = rdr2.IsDBNull(0) ? "" : rdr2.GetString(0);
                edLastName.Text = rdr2.IsDBNull(1) ? "" : rdr2.GetString(1);
                edAddress.Text = rdr2.IsDBNull(2) ? "" : rdr2.GetString(2);
                edCity.Text = rdr2.IsDBNull(3) ? "" : rdr2.GetString(3);
                edState.Text = rdr2.IsDBNull(4) ? "" : rdr2.GetString(4);
                edZip.Text = rdr2.IsDBNull(5) ? "" : rdr2.GetString(5);
                edPhone.Text = rdr2.IsDBNull(6) ? "" : rdr2.GetString(6);
                edEmail.Text = rdr2.IsDBNull(7) ? "" : rdr2.GetString(7);
                edStudio.Text = rdr2.IsDBNull(8) ? "" : rdr2.GetString(8);
                edCountry.Text = rdr2.IsDBNull(9) ? "" : rdr2.GetString(9);
                // Single quotes in notes are shown as back quotes, matching how SaveAcctInfo
                // stores them.
                edNotes.Text = (rdr2.IsDBNull(10) ? "" : rdr2.GetString(10)).Replace("'", "`");
                // A NULL discount leaves the box empty.
                editDisc.Text = rdr2.IsDBNull(11) ? "" : "" + Convert.ToInt64(rdr2.GetValue(11));
                // When the event requires a school and the studio has fewer than two characters,
                // the studio label switches to the required style and the notice row appears.
                if (edStudio.Text.Length < 2 && Request.Cookies["fSchoolReqd"].Value == "1")
                {
                    lblStudio.CssClass = "t2r";
                    infoReqSch.Visible = true;
                    InfoRow.Visible = true;
                }
                else
                {
                    lblStudio.CssClass = "t2n";
                    infoReqSch.Visible = false;
                }


                if ("1" != Request.Cookies["Manage"].Value)
                {
                    // Visitors cannot edit discount or notes, and a zero discount hides the
                    // discount label.
                    editDisc.Enabled = edNotes.Enabled = false;
                    if (editDisc.Text == "0")
                        lblAcctDisc.Text = "";
                    // Each check box mirrors one bit of the stored preference mask.
                    chkPro.Checked = (flags & (uint)USArel.Email.Pro) != 0;
                    chkAmateur.Checked = (flags & (uint)USArel.Email.Amateur) != 0;
                    chkProAm.Checked = (flags & (uint)USArel.Email.ProAm) != 0;
                    chkNational.Checked = (flags & (uint)USArel.Email.National) != 0;
                    chkCollege.Checked = (flags & (uint)USArel.Email.College) != 0;

                    chkSpect.Checked = (flags & (uint)USArel.Email.Spect) != 0;
                    chkNWR.Checked = (flags & (uint)USArel.Email.NWR) != 0;
                    chkNCR.Checked = (flags & (uint)USArel.Email.NCR) != 0;
                    chkNER.Checked = (flags & (uint)USArel.Email.NER) != 0;
                    chkSWR.Checked = (flags & (uint)USArel.Email.SWR) != 0;
                    chkSCR.Checked = (flags & (uint)USArel.Email.SCR) != 0;
                    chkSER.Checked = (flags & (uint)USArel.Email.SER) != 0;
                    chkWCR.Checked = (flags & (uint)USArel.Email.WCR) != 0;
                    chkECR.Checked = (flags & (uint)USArel.Email.ECR) != 0;
                    chkNWN.Checked = (flags & (uint)USArel.Email.NWN) != 0;
                    chkNCN.Checked = (flags & (uint)USArel.Email.NCN) != 0;
                    chkNEN.Checked = (flags & (uint)USArel.Email.NEN) != 0;

                    chkSWN.Checked = (flags & (uint)USArel.Email.SWN) != 0;
                    chkSCN.Checked = (flags & (uint)USArel.Email.SCN) != 0;
                    chkSEN.Checked = (flags & (uint)USArel.Email.SEN) != 0;
                    chkWCN.Checked = (flags & (uint)USArel.Email.WCN) != 0;
                    chkECN.Checked = (flags & (uint)USArel.Email.ECN) != 0;
                }
            }
            else
            {
                // No account row: the form shows Master and the AcctID cookie is set to 0 for
                // later requests.
                txAccountNo.Text = "Master";
                Global.SetCookie("AcctID", "0");
                lblStudio.CssClass = "t2n";
                infoReqSch.Visible = false;
            }
            rdr2.Close();

            // The four ownership counts run in order and stop at the first owned item.
            comm.CommandText = "SELECT count(*) FROM dbcomp WHERE lcown=" + Request.Cookies["AcctID"].Value;
            if (comm.ExecuteScalar().ToString().CompareTo("0") != 0)
                return false;
            comm.CommandText = "SELECT count(*) FROM dbentry WHERE leown=" + Request.Cookies["AcctID"].Value;
            if (comm.ExecuteScalar().ToString().CompareTo("0") != 0)
                return false;
            comm.CommandText = "SELECT count(*) FROM dbsale WHERE lsown=" + Request.Cookies["AcctID"].Value;
            if (comm.ExecuteScalar().ToString().CompareTo("0") != 0)
                return false;
            comm.CommandText = "SELECT count(*) FROM dbpayment WHERE lpown=" + Request.Cookies["AcctID"].Value;
            if (comm.ExecuteScalar().ToString().CompareTo("0") != 0)
                return false;
            return true;
        }

        /// <summary>
        /// Replaces the lead list with the placeholder and competitor wIdNo, selected; an unknown
        /// id leaves just the placeholder. Its placeholder value is "0", unlike the "-1" used by
        /// lstCompFill.
        /// </summary>
        public void lstCompForceL(uint wIdNo)
        {
            lstLComp.Items.Clear();
            lstLComp.Items.Add(new ListItem(" ** Select Gentleman competitor (Lead) or click NEW button to create record", "0"));
            OdbcCommand comm = new OdbcCommand("SELECT distinct cast(lidno as char) as idno, " +
                "cast(concat(if (wcompno > 0,concat(wcompno, ') '),''),szlast,', ',szfirst,' (',lidno,') ',if (chType = 'P','PRO','')) as char) as fname FROM dbcomp WHERE lidno=" + wIdNo, GetOpenCon());
            OdbcDataReader rdr = comm.ExecuteReader();
            if (rdr.Read())
            {
                lstLComp.Items.Add(new ListItem(rdr.GetString(1), rdr.GetString(0)));
                lstLComp.Items[1].Selected = true;
            }
            rdr.Close();
        }

        /// <summary>
        /// Follow-side twin of lstCompForceL.
        /// </summary>
        public void lstCompForceF(uint wIdNo)
        {
            lstFComp.Items.Clear();
            lstFComp.Items.Add(new ListItem(" ** Select Lady competitor (Follow) or click NEW button to create record", "0"));
            OdbcCommand comm = new OdbcCommand("SELECT distinct cast(lidno as char) as idno, " +
                "cast(concat(if (wcompno > 0,concat(wcompno, ') '),''),szlast,', ',szfirst,' (',lidno,') ',if (chType = 'P','PRO','')) as char) as fname FROM dbcomp WHERE lidno=" + wIdNo, GetOpenCon());
            OdbcDataReader rdr = comm.ExecuteReader();
            if (rdr.Read())
            {
                lstFComp.Items.Add(new ListItem(rdr.GetString(1), rdr.GetString(0)));
                lstFComp.Items[1].Selected = true;
            }
            rdr.Close();
        }

        /// <summary>
        /// Rebuilds both competitor lists from one set of rows: competitors owned by the account
        /// plus lidnoTmp and widInsertOutside, then competitors of other accounts used in this
        /// account's entries, then subscribers linked to the account email or school, marked with
        /// **. It restores selections, shows the selected competitors' notes and sums registration
        /// fees into m_RegTot.
        /// </summary>
        public void lstCompFill()
        {
            string szTmp = "";
            String selectL = lstLComp.SelectedValue;
            String selectF = lstFComp.SelectedValue;

            // Values shorter than two characters, such as "0" or an empty string, fall back to the
            // lidLead and lidFollow cookies; the two-character "-1" placeholder does not.
            if (selectL.Length < 2)
            {
                selectL = Request.Cookies["lidLead"].Value;
            }
            if (selectF.Length < 2)
            {
                selectF = Request.Cookies["lidFollow"].Value;
            }
            lstLComp.Items.Clear();
            lstFComp.Items.Clear();
            lstLComp.Items.Add(new ListItem(" ** Select Gentleman competitor (Lead) or click NEW button to create record", "0"));
            lstFComp.Items.Add(new ListItem(" ** Select Lady competitor (Follow) or click NEW button to create record", "0"));
            // Both placeholders get "-1", so lstEntriesFill can tell "nothing chosen" and
            // Int32.Parse still succeeds.
            lstLComp.Items[0].Value = lstFComp.Items[0].Value = "-1";

            // A pending save in szCompSel takes priority: "L1234" selects 1234 as lead, "F1234" as
            // follow, while "x" or "M..." change nothing. The value must be non-empty because its
            // first character is read.
            if (szCompSel.Value[0] == 'L')
            {
                selectL = szCompSel.Value.Substring(1);
            }
            if (szCompSel.Value[0] == 'F')
            {
                selectF = szCompSel.Value.Substring(1);
            }

            szTmp += "(SELECT distinct cast(lidno as char) as idno," +
                         " cast(concat(if(wcompno>0,concat(wcompno,') '),''),szlast,', ',szfirst,' (',lidno,') ',if(chType='P','PRO ',' '),if(wRegFee>0,concat('Registration Fee: $',wRegFee),'') ) as char) as fname " +
                         "FROM dbcomp WHERE lcown=" + Request.Cookies["AcctID"].Value + " OR lidno=" + lidnoTmp;

            // A competitor found by name is added to the query and placed as lead when selectL is
            // shorter than two characters, otherwise as follow when selectF is; the choice goes
            // into the response cookie.
            if (widInsertOutside != 0)
            {
                szTmp += " OR lidno=" + widInsertOutside;
                if (selectL.Length < 2)
                {
                    selectL = "" + widInsertOutside;
                    Response.Cookies["lidLead"].Value = selectL;
                }
                else if (selectF.Length < 2)
                {
                    selectF = "" + widInsertOutside;
                    Response.Cookies["lidFollow"].Value = selectF;
                }
            }
            // The second SELECT lists competitors owned by other accounts but used as lead or
            // follow in this account's entries, labelled Multiple Accounts.
            szTmp += " ) UNION";

            szTmp += "(SELECT distinct cast(lidno as char) as idno, cast(concat(if(wcompno>0,concat(wcompno,') '),''),szlast,', ',szfirst,' (',lidno,') ',if(chType='P','PRO ',' '),'Multiple Accounts') as char) as fname FROM dbcomp, dbentry WHERE " +
                "(lcown!=" + Request.Cookies["AcctID"].Value + " AND leown=" + Request.Cookies["AcctID"].Value + " AND (lidno=lidfollow OR lidno=lidlead))) " +
                         "ORDER by fname ";

            OdbcCommand comm = new OdbcCommand(szTmp, GetOpenCon());
            OdbcDataReader rdr = comm.ExecuteReader();
            string idAry = "";
            Boolean fMaster = false;
            Boolean fSel = false;
            while (rdr.Read())
            {
                // Ids pass through Int32.Parse with a leading "0" so an empty value becomes 0 and
                // leading zeros drop, e.g. "00123" becomes "123", matching the selection strings.
                string szOpt = "" + Int32.Parse("0" + rdr.GetString(0));
                // idAry collects the listed ids so the subscriber query below can leave them out.
                idAry += szOpt + ",";
                int index = lstLComp.Items.Count;
                lstLComp.Items.Add(new ListItem(rdr.GetString(1), szOpt));
                // Only the first matching row is selected on each side, since one id can return
                // under two labels.
                if (!fMaster && szOpt.CompareTo(selectL) == 0)
                {
                    fMaster = lstLComp.Items[index].Selected = true;
                }

                index = lstFComp.Items.Count;
                lstFComp.Items.Add(new ListItem(rdr.GetString(1), szOpt));
                if (!fSel && szOpt.CompareTo(selectF) == 0)
                {
                    fSel = lstFComp.Items[index].Selected = true;
                }
            }
            rdr.Close();
            comm.CommandText = "SELECT szEmail FROM dbacct WHERE lacctid=" + Request.Cookies["AcctID"].Value;
            string szEmail = "";
            rdr = comm.ExecuteReader();
            if (rdr.Read())
            {
                szEmail = rdr.GetString(0);
            }
            rdr.Close();
            // Without an account email no subscriber rows are added.
            if (szEmail.Length > 0)
            {
                // Closes the trailing comma, e.g. "12,34," becomes "12,34,0", so NOT IN stays
                // valid even when nothing was listed.
                idAry += "0";
                comm.CommandText = "(SELECT cast(widno as char) as widno, cast(concat(szlast,', ',szfirst,' **(',widno,') ') as char) as fname FROM _pelvito.subscribers WHERE szemail=?" +
                    " AND  widno NOT IN (" + idAry + ") ORDER BY szlast, szfirst) ";

                comm.CommandText += "UNION (SELECT cast(widno as char) as widno, cast(concat(szlast,', ',szfirst,' **(',widno,') ') as char) as fname FROM _pelvito.subscribers WHERE szschool= ?" +
                    " AND  widno NOT IN (" + idAry + ") ORDER BY szlast, szfirst) ";
                // Subscriber emails are compared in their encrypted form, while szschool is
                // compared with the plain account email; the two ? placeholders are filled in this
                // order.
                comm.Parameters.AddWithValue("@email", PELVITOEncrypt.Encrypt(szEmail, 6));
                comm.Parameters.AddWithValue("@school", szEmail);

                rdr = comm.ExecuteReader();
                // A header item with value "0" separates the subscribers; its text also contains
                // "**".
                if (rdr.HasRows)
                {
                    lstLComp.Items.Add(new ListItem("**  Competitors associated with this account", "0"));
                    lstFComp.Items.Add(new ListItem("**  Competitors associated with this account", "0"));
                    while (rdr.Read())
                    {
                        string szOpt = "" + Int32.Parse("0" + rdr.GetString(0));
                        lstLComp.Items.Add(new ListItem(rdr.GetString(1), szOpt));
                        lstFComp.Items.Add(new ListItem(rdr.GetString(1), szOpt));
                    }
                }
                rdr.Close();
                comm.Parameters.Clear();
            }
            lblLNote.Text = lblFNote.Text = "";
            if (lstLComp.SelectedIndex > 0)
            {
                comm.CommandText = "SELECT sznotes FROM dbcomp WHERE lidno=" + lstLComp.SelectedValue;
                lblLNote.Text = comm.ExecuteScalar().ToString().Replace("'", "`");
            }
            if (lstFComp.SelectedIndex > 0)
            {
                comm.CommandText = "SELECT sznotes FROM dbcomp WHERE lidno=" + lstFComp.SelectedValue;
                lblFNote.Text = comm.ExecuteScalar().ToString().Replace("'", "`");
            }

            // SUM gives NULL when the account owns no competitors; parsing the empty text throws
            // and m_RegTot stays 0.
            comm.CommandText = "SELECT sum(wRegFee) FROM dbcomp WHERE lcown=" + Request.Cookies["AcctID"].Value;
            m_RegTot = 0;
            try
            {
                m_RegTot = Int32.Parse(comm.ExecuteScalar().ToString());
            }
            catch { }
            if (!fHidePrice)
            {
                lblSubRegFee.Text = "Registration Fees: " + szCrncy + m_RegTot;
            }
        }

        /// <summary>
        /// Refreshes the entries list for the chosen lead and follow, importing subscriber picks
        /// into dbcomp first. m_feeTot is summed over every entry the account owns, not only the
        /// listed ones.
        /// </summary>
        public void lstEntriesFill()
        {
            int wCount = 0;
            OdbcCommand comm = new OdbcCommand("", GetOpenCon());
            // Stores the selections so the next request can restore them.
            Global.SetCookie("lidLead", lstLComp.SelectedValue ?? "");
            Global.SetCookie("lidFollow", lstFComp.SelectedValue ?? "");
            OdbcDataReader rdr;
            // An item whose text contains "**" is a subscriber; INSERT IGNORE copies it into
            // dbcomp for this account with a birth date built from wBYear and the fee from
            // GetRegFee, leaving an existing id untouched.
            if (lstLComp.SelectedItem.Text.Contains("**"))
            {
                string szIdNo = lstLComp.SelectedValue;
                comm.CommandText = "INSERT IGNORE INTO dbcomp (lcown, lidno, szfirst, szlast, szcity, szstate, szcountry, chtype, dbirthdate, szemail, wRegFee, szSchool) " +
                    "SELECT '" + Request.Cookies["AcctID"].Value + "', widno, szfirst, szlast, szcity, szstate, szCountry, chType, concat(wBYear,'-12-30'),?," +
                    GetRegFee(szIdNo) + ",? FROM _pelvito.subscribers WHERE widno = " + szIdNo;
                comm.Parameters.AddWithValue("@email", edEmail.Text);
                comm.Parameters.AddWithValue("@school", edStudio.Text);
                comm.ExecuteNonQuery();
                comm.Parameters.Clear();
            }
            if (lstFComp.SelectedItem.Text.Contains("**"))
            {
                String szIdNo = lstFComp.SelectedValue;
                comm.CommandText = "INSERT IGNORE INTO dbcomp (lcown, lidno, szfirst, szlast, szcity, szstate, szcountry, chtype, dbirthdate, szemail, wRegFee, szSchool) " +
                    "SELECT '" + Request.Cookies["AcctID"].Value + "', widno, szfirst, szlast, szcity, szstate, szCountry, chType, concat(wBYear,'-12-30'),?," + 
                    GetRegFee(szIdNo) + ",? FROM _pelvito.subscribers WHERE widno = " + szIdNo;
                comm.Parameters.AddWithValue("@email", edEmail.Text);
                comm.Parameters.AddWithValue("@school", edStudio.Text);
                comm.ExecuteNonQuery();
                comm.Parameters.Clear();
            }
            // For a chosen lead its notes are shown, and when it appears in an entry or in a
            // sale's member list the delete button becomes an Account button that opens a summary
            // instead.
            if (Int32.Parse(lstLComp.SelectedValue) > 0)
            {
 
                comm.CommandText = "SELECT sznotes FROM dbcomp WHERE lidno=" + lstLComp.SelectedValue;
                lblLNote.Text = comm.ExecuteScalar().ToString().Replace("'", "`");
                comm.CommandText = "SELECT count(*) FROM dbentry WHERE lidlead=" + lstLComp.SelectedValue + " OR lidfollow=" + lstLComp.SelectedValue;
                int iCount = Int32.Parse("0" + comm.ExecuteScalar().ToString());
                if (iCount == 0)
                {
                    // szmemblist holds ids padded with spaces, so matching ' id ' finds 123
                    // without matching 1234.
                    comm.CommandText = "SELECT count(*) FROM dbsale WHERE INSTR(szmemblist,' " + lstLComp.SelectedValue + " ')";
                    iCount += Int32.Parse("0" + comm.ExecuteScalar().ToString());
                }
                if (iCount != 0)
                {
                    btnDelLead.Text = "Account";
                    btnDelLead.OnClientClick = "AcctSummary(" + lstLComp.SelectedValue + ")";
                }
            }
            if (Int32.Parse(lstFComp.SelectedValue) > 0)
            {
                comm.CommandText = "SELECT sznotes FROM dbcomp WHERE lidno=" + lstFComp.SelectedValue;
                lblFNote.Text = comm.ExecuteScalar().ToString().Replace("'", "`");

                comm.CommandText = "SELECT count(*) FROM dbentry WHERE lidlead=" + lstFComp.SelectedValue + " OR lidfollow=" + lstFComp.SelectedValue;
                int iCount = Int32.Parse("0" + comm.ExecuteScalar().ToString());
                if (iCount == 0)
                {
                    comm.CommandText = "SELECT count(*) FROM dbsale WHERE INSTR(szmemblist,' " + lstFComp.SelectedValue + " ')";
                    iCount += Int32.Parse("0" + comm.ExecuteScalar().ToString());
                }
                if (iCount != 0)
                {
                    btnDelFollow.Text = "Account";
                    btnDelFollow.OnClientClick = "AcctSummary(" + lstFComp.SelectedValue + ")";
                }
            }
            lstEntries.Items.Clear();
            // Runs unless both lists hold their "-1" placeholder.
            if (lstLComp.SelectedValue != "-1" || lstFComp.SelectedValue != "-1")
            {
                // uidht must exceed 0xFFFFFF, so its top byte is non-zero; mpbid_age is joined on
                // byte 2 of uidht. Ages are the end year minus the birth year for chType 'A' and 0
                // for other types.
                comm.CommandText = "SELECT distinct cast(hex(uidht) as char), lidlead, lidfollow, weventfee, cast(concat(DATE_FORMAT(dbentry.dstamp,'(%c/%d) ')," +
                    "him.szfirst,' ',him.szlast) as char), cast(concat(' & ',her.szfirst,' ',her.szlast) as char), " +
                    "'na', " +
                    "wheatno, if(him.chtype!='A',0,(" + m_endYear + "-YEAR(him.dbirthdate))), if(her.chtype!='A',0,(" + m_endYear + "-YEAR(her.dbirthdate))), wmin, wmax, fcheckin, " +
                    "if(llocktime!=0,TIME_FORMAT(SEC_TO_TIME(llocktime),'%h:%i'),''), wcurses, szdances, uidheat&0xFF, leown " +
                    "FROM dbentry, dbheat, mpbid_age, dbcomp as him, dbcomp as her " +
                    "WHERE (uidht > " + (UInt32)0xFFFFFF + " ) AND him.lidno=lidlead AND her.lidno=lidfollow AND (((uidht>>16)&0xFF)=bid) AND (uidht=uidheat) ";
                // Managers see only entries owned by the selected account; visitors see every
                // entry of the chosen competitors.
                if ("1" == Request.Cookies["Manage"].Value)
                    comm.CommandText += "AND leown=" + Request.Cookies["AcctID"].Value + " ";

                if (lstLComp.SelectedIndex > 0)
                    comm.CommandText += " AND lidlead=" + lstLComp.SelectedValue;
                if (lstFComp.SelectedIndex > 0)
                    comm.CommandText += " AND lidfollow=" + lstFComp.SelectedValue;

                // Sort 0 orders by names, 1 by wcurses and wcurord, 2 by the mpbid_skl byte then
                // names, 3 by the style byte then names; an unknown value falls back to 0.
                switch (lstSortEnt.SelectedValue)
                {
                    default:
                    case "0": comm.CommandText += " ORDER BY him.szlast, him.szfirst, her.szlast, her.szfirst, wcurses, wcurord "; break;
                    case "1": comm.CommandText += " ORDER BY wcurses, wcurord, him.szlast, him.szfirst, her.szlast, her.szfirst "; break;
                    case "2": comm.CommandText += " ORDER BY uidht&0xFF00, him.szlast, him.szfirst, her.szlast, her.szfirst, wcurses, wcurord "; break;
                    case "3": comm.CommandText += " ORDER BY uidht&0xFF, him.szlast, him.szfirst, her.szlast, her.szfirst, wcurses, wcurord "; break;
                }


                rdr = comm.ExecuteReader();

                if (rdr.HasRows)
                {
                    while (rdr.Read())
                    {
                        wCount += 1;
                        // hex() returns digits without a prefix, so "0x" is added for use in SQL.
                        string szHTid = "0x" + rdr.GetString(0);
                        int iLead = rdr.GetInt32(1);
                        int iFollow = rdr.GetInt32(2);
                        int wFee = (int)Convert.ToInt64(rdr.GetValue(3));
                        string szNote = rdr.GetString(4);
                        int heatNo = rdr.GetInt32(7), ageL = rdr.GetInt32(8), ageF = rdr.GetInt32(9), ageMin = rdr.GetInt32(10), ageMax = rdr.GetInt32(11), wFlag = rdr.GetInt32(12);
                        // The fScr bit marks a scratched entry, drawn struck through below.
                        bool fOff = (wFlag & (int)fEntry.fScr) != 0;
                        string szResult = rdr.GetString(13);
                        string szEntNote = rdr.GetString(15);
                        int min = (int)Convert.ToInt64(rdr.GetValue(16));
                        uint wownerno = (uint)Convert.ToInt64(rdr.GetValue(17));

                        // Age warnings apply only with a known end year and an age from 1 to 99;
                        // with wmin 16 and wmax 18, a lead aged 15 gets " *AGE*".
                        if (m_endYear != 0)
                        {
                            if (ageL > 0 && ageL < 100)
                                if (ageL > ageMax || ageL < ageMin)
                                    szNote += " *AGE*";
                        }
                        // Column 5 is " & follow name", placed between the lead and follow age
                        // checks.
                        szNote += rdr.GetString(5);
                        if (m_endYear != 0)
                        {
                            if (ageF > 0 && ageF < 100)
                                if (ageF > ageMax || ageF < ageMin)
                                    szNote += " *AGE*";
                        }
                        szNote += " - ";
                        szNote += "S:" + Convert.ToInt64(rdr.GetValue(14)) + ' ';
                        if (heatNo > 0)
                            szNote += "[" + heatNo + "] ";
                        if (szResult.Length > 0)
                            szNote = szNote + "(" + szResult + ") ";
                        szNote += GetHeatString(szHTid);
                        // A style byte at or above iStyles.fSolo adds the heat's notes; otherwise,
                        // when bits 1 to 3 of the style byte are clear, the entry's dances are
                        // added in parentheses.
                        if (min >= iStyles.fSolo)
                        {
                            OdbcCommand commTmp = new OdbcCommand("SELECT sznotes FROM dbheat WHERE uidheat=" + szHTid, GetOpenCon());
                            szNote += commTmp.ExecuteScalar().ToString().Replace("'", "`");
                        }
                        else if ((min & 0x0E) == 0)
                        {
                            szNote += "(" + szEntNote + ")";
                        }
                        if (wFee > 0 && !fHidePrice)
                        {
                            szNote += " Fee: " + szCrncy + wFee;
                        }
                        // Managers see the owner in asterisks when an entry belongs to another
                        // account.
                        if ("1" == Request.Cookies["Manage"].Value && wownerno.ToString().CompareTo(Request.Cookies["AcctID"].Value) != 0)
                        {
                            szNote = "*" + wownerno + "* " + szNote;
                        }

                        ListItem li = new ListItem();
                        li.Text = szNote;
                        if (fOff)
                        {
                            li.Attributes.Add("style", "text-decoration:line-through");
                        }
                        int index = lstEntries.Items.Count;
                        // The item value is a ready SQL condition that EntryChg appends to its
                        // statements; the visitor form also demands ownership, e.g.
                        // "uidht=0x01020304 AND lidlead=55 AND leown=300010".
                        if ("1" != Request.Cookies["Manage"].Value)
                        {
                            li.Value = "uidht=" + szHTid + " AND lidlead=" + iLead + " AND leown=" + Request.Cookies["AcctID"].Value;
                        }
                        else
                        {
                            li.Value = "uidht=" + szHTid + " AND lidlead=" + iLead;
                        }
                        lstEntries.Items.Add(li);
                    }
                }
                rdr.Close();
            }
            comm.CommandText = "SELECT sum(weventfee) FROM dbentry WHERE leown=" + Request.Cookies["AcctID"].Value;
            m_feeTot = 0;
            try
            {
                m_feeTot = Int32.Parse(comm.ExecuteScalar().ToString());
            }
            catch { }
            if (!fHidePrice)
            {
                lblSubEntry.Text = "Entries: " + szCrncy + m_feeTot;
            }
            lblEntcount.Text = "" + wCount;
        }

        /// <summary>
        /// Lists the account's ticket sales by saleid with member names and notes, summing
        /// wsubtotal into m_tixTot and wpmtdue into tixDue. The first query reads the event's start
        /// weekday for the room-night text.
        /// </summary>
        public void lstTicketsFill()
        {
            string szTmp = "";
            OdbcCommand comm = new OdbcCommand("", GetOpenCon());
            comm.CommandText = "SELECT cast(DAYOFWEEK(dstart) as signed), szEmail from _pelvito.gdbevent WHERE szid='" + Global.szEvt() + "'";
            OdbcDataReader rdr = comm.ExecuteReader();
            // The event row is expected to exist; GetString below throws if no row was read.
            rdr.Read();
            {

                String szEmail = rdr.GetString(1);

                int iWeek = (int)Convert.ToInt64(rdr.GetValue(0));
                rdr.Close();

                if (fHidePrice)
                {
                    comm.CommandText = "Select saleid, cast(concat(DATE_FORMAT(dstamp,'(%c/%d) '),'(',cSeats,') ',szpackage,' ',szsectid,', Sec:',wsectno,' Ses:',szsession) as char), ";
                }
                else
                {
                    comm.CommandText = "Select saleid, cast(concat(DATE_FORMAT(dstamp,'(%c/%d) '),'(',cSeats,') ',szpackage,' ',szsectid,', Sec:',wsectno,' Ses:',szsession,',  Subtotal: " + szCrncy + "',wsubtotal) as char), ";

                }

                // Columns 2 to 8 are amount due, member list, subtotal, note, nights, double flag
                // and iroom.
                comm.CommandText += " wpmtdue, szmemblist, wsubtotal, sznote, croom, fdbl, iroom FROM dbsale WHERE lsown=" + Request.Cookies["AcctID"].Value;
                comm.CommandText += " ORDER BY saleId";
                lstTickets.Items.Clear();
                rdr = comm.ExecuteReader();
                m_tixTot = tixDue = 0;
                while (rdr.Read())
                {
                    m_tixTot += (int)Convert.ToInt64(rdr.GetValue(4));
                    if (Convert.ToInt64(rdr.GetValue(2)) > 0)
                    {
                        tixDue += (int)Convert.ToInt64(rdr.GetValue(2));
                        szTmp = rdr.GetString(1);
                        if (!fHidePrice)
                        {
                            szTmp += " DUE: " + szCrncy + Convert.ToInt64(rdr.GetValue(2));
                        }
                    }

                    szTmp = rdr.GetString(1);
                    // Room sales show croom nights, Double or Single from fdbl, and the start day
                    // from rgszWkDay[start weekday + iroom].
                    if (rdr.GetInt32(6) > 0)
                    {
                        szTmp += ", " + rdr.GetInt32(6) + " Nights (" + ((rdr.GetInt32(7) > 0) ? "Double" : "Single") + ") Starting: " + rgszWkDay[iWeek + rdr.GetInt32(8)] + ", ";
                    }
                    // mId holds the amount due, and 0 there marks the sale as paid.
                    listObj li = new listObj((uint)Convert.ToInt64(rdr.GetValue(0)), (uint)Convert.ToInt64(rdr.GetValue(2)), 0, szTmp);
                    if (rdr.GetString(3).Length > 2)
                    {
                        // A member list such as " 12 34 " is trimmed and joined with commas,
                        // "12,34", to fetch the member names.
                        OdbcDataReader rdr2 = new OdbcCommand("", GetOpenCon()) { CommandText = "SELECT cast(concat(szlast,', ',szfirst,' (',lidno,')') as char) FROM dbcomp WHERE lidNo IN (" + rdr.GetString(3).Trim().Replace(' ', ',') + ")" }.ExecuteReader();
                        while (rdr2.Read())
                            li.szDet += rdr2.GetString(0) + ' ';
                    }
                    li.szNote = "";
                    if (li.mId == 0)
                        li.szNote = "*PAID ";
                    if (rdr.GetString(5).Length > 0)
                        li.szNote += rdr.GetString(5);

                    int index = lstTickets.Items.Count;
                    lstTickets.Items.Add(new ListItem(li.ToString(), "" + Convert.ToInt64(rdr.GetValue(0))));
                }
                rdr.Close();
                if (!fHidePrice)
                {
                    lblSubTix.Text = "Tickets: " + szCrncy + m_tixTot;
                }
            }
        }
        /// <summary>
        /// Lists payments by received date as "date description amount", with wpaymentId as the
        /// item value, and sums wamount into m_pmtTot; the amount text is empty while prices are
        /// hidden.
        /// </summary>
        public void lstPaymentsFill()
        {
            OdbcCommand comm = new OdbcCommand("", GetOpenCon());
            if (fHidePrice)
            {
                comm.CommandText = "Select DATE_FORMAT(drecieved,'%Y-%m-%d'),szDesc,'',lpown,wpaymentId,wamount from dbpayment ";
            }
            else
            {
                comm.CommandText = "Select DATE_FORMAT(drecieved,'%Y-%m-%d'),szDesc,concat('" + szCrncy + "',FORMAT(wamount,2)),lpown,wpaymentId,wamount from dbpayment ";
            }
            comm.CommandText += "WHERE lpown=" + Request.Cookies["AcctID"].Value;
            comm.CommandText += " ORDER BY drecieved ";
            lstPayments.Items.Clear();
            OdbcDataReader rdr = comm.ExecuteReader();
            m_pmtTot = 0;
            while (rdr.Read())
            {

                m_pmtTot += (int)Convert.ToInt64(rdr.GetValue(5));
                listObj li = new listObj((uint)Convert.ToInt64(rdr.GetValue(3)), (uint)Convert.ToInt64(rdr.GetValue(4)), 0, rdr.GetString(0));
                li.szDet += rdr.GetString(1);
                li.szNote = rdr.GetString(2);
                int index = lstPayments.Items.Count;
                lstPayments.Items.Add(new ListItem(li.ToString(), "" + Convert.ToInt64(rdr.GetValue(4))));
            }
            rdr.Close();
            if (!fHidePrice)
            {
                lblSubPmt.Text = "Payments: " + szCrncy + m_pmtTot;
            }
        }

        /// <summary>
        /// Selection handler for the competitor lists. A subscriber pick ("**") is imported from
        /// the lead side, else from the follow side, one side per postback, and the lists are
        /// rebuilt. Otherwise the notes are cleared and the sale lists refreshed, unless a
        /// membership import is pending.
        /// </summary>
        public void lstEntriesFill(object Sender, EventArgs e)
        {
            OdbcCommand comm = new OdbcCommand("", GetOpenCon());

            Global.SetCookie("lidLead", lstLComp.SelectedValue ?? "");
            Global.SetCookie("lidFollow", lstFComp.SelectedValue ?? "");

            if (lstLComp.SelectedItem.Text.Contains("**"))
            {
                string szIdNo = lstLComp.SelectedValue;
                comm.CommandText = "INSERT IGNORE INTO dbcomp (lcown, lidno, szfirst, szlast, szcity, szstate, szcountry, chtype, dbirthdate, szemail, wRegFee, szSchool) " +
                    "SELECT '" + Request.Cookies["AcctID"].Value + "', widno, szfirst, szlast, szcity, szstate, szCountry, chType, concat(wBYear,'-12-30'),?," +  GetRegFee(szIdNo)+ ",? FROM _pelvito.subscribers WHERE widno = " + szIdNo;
                comm.Parameters.AddWithValue("@email", edEmail.Text);
                comm.Parameters.AddWithValue("@school", edStudio.Text);
                comm.ExecuteNonQuery();
                // lstCompFill re-reads the lists, so the imported row now shows as an owned
                // competitor.
                lstCompFill();
            }
            else if (lstFComp.SelectedItem.Text.Contains("**"))
            {
                string szIdNo = lstFComp.SelectedValue;
                comm.CommandText = "INSERT IGNORE INTO dbcomp (lcown, lidno, szfirst, szlast, szcity, szstate, szcountry, chtype, dbirthdate, szemail, wRegFee, szSchool) " +
                    "SELECT '" + Request.Cookies["AcctID"].Value + "', widno, szfirst, szlast, szcity, szstate, szCountry, chType, concat(wBYear,'-12-30'),?," + GetRegFee(szIdNo) + ",? FROM _pelvito.subscribers WHERE widno = " + szIdNo;
                comm.Parameters.AddWithValue("@email", edEmail.Text);
                comm.Parameters.AddWithValue("@school", edStudio.Text);
                comm.ExecuteNonQuery();
                lstCompFill();
            }
            else
            {
                lblLNote.Text = lblFNote.Text = "";
                if (CreateFromMembership.Value.CompareTo("0") == 0)
                    lstSaleItemsFill();
            }
        }

        /// <summary>
        /// Fills entries, tickets and payments, then computes the amount due. m_RegTot must already
        /// be set by lstCompFill in this request, as LoadAllInfo does; otherwise it counts as 0.
        /// </summary>
        public void lstSaleItemsFill()
        {
            lstEntriesFill();
            lstTicketsFill();
            lstPaymentsFill();
            int acctDisc = 0, pkgDisc = 0;
            if (!fHidePrice)
            {
                // Account and package discounts are computed by shared helpers for the AcctID
                // account.
                acctDisc = Global.CalcAcctDisc(UInt32.Parse("0" + Request.Cookies["AcctID"].Value), GetOpenCon());
                pkgDisc = Global.CalcPkgDisc(0, UInt32.Parse("0" + Request.Cookies["AcctID"].Value), GetOpenCon());
            }

            if (pkgDisc + acctDisc != 0)
            {
                lblAcctDisc.Text = "Discounts: " + szCrncy + (pkgDisc + acctDisc);
            }
            else
                lblAcctDisc.Text = "";

            // Example: entries 100, tickets 50 and fees 25 give 175; minus payments 75 and no
            // discount gives 100 due; a 3.5 percent fee adds 3.5, so szTotDue becomes "103.50".
            float ftot = m_feeTot + m_tixTot + m_RegTot;
            float pmtdue = ftot - m_pmtTot - pkgDisc - acctDisc;
            float convfee = (pmtdue * wConvFee) / 100;
            lblPmtAmt.Text = pmtdue + "";
            if (pmtdue > 0)
            {
                totdue.ForeColor = lblPmtAmt.ForeColor = System.Drawing.Color.Red;
            }
            if (ftot > 0)
            {
                lblAcctTotal.Text = "Account Total: $" + ftot;
            }

            if (convfee > 0 && !fHidePrice)
            {
                lblConvFee.Text = "A " + wConvFee.ToString("n2") + "% convenience fee of " + szCrncy + convfee.ToString("n2") + " will be added to credit card payments";
                lrowConvFee.Visible = true;
            }

            pmtdue += convfee;
            // "n2" follows the current culture, so large amounts may carry group separators, which
            // Payment_Click removes for some services.
            szTotDue.Value = pmtdue.ToString("n2");
            // The pay button needs an amount due, a known card service and either manager rights
            // or fShowPmt "1".
            btnPayment.Visible = pmtdue > 0 && btnPayment.AlternateText.Length > 0 && ("1" == Request.Cookies["Manage"].Value || fShowPmt.Value == "1");
        }

        /// <summary>
        /// Saves the account form. During creation (btnNew reads "Cancel") or for managers, it
        /// first makes sure the dbacct row exists, choosing a new id when the number reads "New";
        /// then it writes every field and copies the studio name to the account's competitors.
        /// </summary>
        public void SaveAcctInfo(Object Sender, EventArgs e)
        {
            if (txAccountNo.Text.CompareTo("Master") == 0)
                return;
            int acctId = 0;
            OdbcCommand comm = new OdbcCommand("", GetOpenCon());
            HideDuringAcctCreate.Visible = true;
            if (btnNew.Text == "Cancel" || "1" == Request.Cookies["Manage"].Value)
            {
                if (txAccountNo.Text.CompareTo("New") == 0)
                {
                    // New ids follow the largest existing one, floored at 300000: a maximum of
                    // 300512 gives 300513, and an empty table makes the parse fail, giving 300001.
                    comm.CommandText = "SELECT MAX(lacctid) FROM dbacct";
                    try
                    {
                        acctId = Int32.Parse(comm.ExecuteScalar().ToString());
                    }
                    catch { }
                    if (acctId < 300000)
                        acctId = 300000;
                    acctId++;
                }
                else
                {
                    acctId = Int32.Parse(txAccountNo.Text);
                }
                // INSERT IGNORE keeps an existing row, such as one matched by CheckNationalEmail.
                comm.CommandText = "INSERT IGNORE INTO dbacct (lacctid, szemail) values (" + acctId + ",?)";
                comm.Parameters.AddWithValue("@email", edEmail.Text);
                Global.ExecuteNonQuery(comm);
                comm.Parameters.Clear();
                btnNew.Text = "Create New Account";
                Global.SetCookie("AcctID", "" + acctId);

                // updParent tells the manager's parent page which account was saved.
                if ("1" == Request.Cookies["Manage"].Value)
                    updParent.Value = "" + acctId;
            }
            else
            {
                acctId = Int32.Parse(Request.Cookies["AcctID"].Value);
            }
            if (acctId != 0)
            {
                String str;
                // Notes are cut to 255 characters before saving.
                if (edNotes.Text.Length > 255)
                {
                    edNotes.Text = edNotes.Text.Substring(0, 255);
                }
                str = "UPDATE dbacct SET ";
                // Free text is reduced to ASCII and single quotes become back quotes before going
                // into the statement; the discount is passed as a parameter.
                str += "szfirst ='" + Global.szAsciiOnly(edFirstName.Text).Replace("'", "`") + "', ";
                str += "szlast ='" + Global.szAsciiOnly(edLastName.Text).Replace("'", "`") + "', ";
                str += "szaddress ='" + Global.szAsciiOnly(edAddress.Text).Replace("'", "`") + "', ";
                str += "szcity ='" + Global.szAsciiOnly(edCity.Text).Replace("'", "`") + "', ";
                str += "szstate ='" + Global.szAsciiOnly(edState.Text).Replace("'", "`") + "', ";
                str += "szzip ='" + Global.szAsciiOnly(edZip.Text).Replace("'", "`") + "', ";
                str += "szemail ='" + edEmail.Text.Replace("'", "`") + "', ";
                str += "szphone ='" + edPhone.Text.Replace("'", "`") + "', ";
                str += "szstudioname ='" + Global.szAsciiOnly(edStudio.Text).Replace("'", "`") + "', ";
                str += "szcountry ='" + Global.szAsciiOnly(edCountry.Text).Replace("'", "`") + "', ";
                str += "sznotes ='" + Global.szAsciiOnly(edNotes.Text).Replace("'", "`") + "', ";
                str += "wdiscount=?";

                str += " WHERE lacctid=" + acctId;
                comm.CommandText = str;
                comm.Parameters.AddWithValue("@disc", editDisc.Text);
                comm.ExecuteNonQuery();
                comm.Parameters.Clear();
                // Every competitor of the account takes the account's studio name as its school.
                comm.CommandText = "update dbcomp set szschool='"+ Global.szAsciiOnly(edStudio.Text).Replace("'", "`") + "' where lcown=" + acctId;
                comm.ExecuteNonQuery();
            }
            // Both the request and response cookies get the id, so LoadAllInfo below and later
            // requests use it.
            Request.Cookies["AcctID"].Value = "" + acctId;
            Global.SetCookie("AcctID", "" + acctId);
            if (edStudio.Text.Length < 2 && Request.Cookies["fSchoolReqd"].Value == "1")
            {
                lblStudio.CssClass = "t2r";
                infoReqSch.Visible = true;
            }
            else
            {
                lblStudio.CssClass = "t2n";
                infoReqSch.Visible = false;
            }

            LoadAllInfo(true);
        }

        /// <summary>
        /// During account creation, looks up the typed email in the shared gdbacct table and on a
        /// match fills the form and sets the account number to that id, so SaveAcctInfo reuses it
        /// instead of making a new one.
        /// </summary>
        private void CheckNationalEmail()
        {
            OdbcCommand comm = new OdbcCommand("", GetOpenCon());
            if (btnNew.Text == "Cancel")
            {
                comm.CommandText = "SELECT szfirst, szlast, szaddress, szcity, szstate, szzip, szphone, szstudioName, szcountry, cast(lacctid as char) FROM _pelvito.gdbacct WHERE szemail=?";
                comm.Parameters.AddWithValue("@email", edEmail.Text);
                OdbcDataReader rdr = comm.ExecuteReader(CommandBehavior.SingleRow);
                if (rdr.Read())
                {
                    txAccountNo.Text = edFirstName.Text = edLastName.Text = edAddress.Text = edCity.Text = edState.Text = edZip.Text = edPhone.Text = edStudio.Text = edCountry.Text = edNotes.Text = "";

                    edFirstName.Text = rdr.GetString(0);
                    edLastName.Text = rdr.GetString(1);
                    edAddress.Text = rdr.GetString(2);
                    edCity.Text = rdr.GetString(3);
                    edState.Text = rdr.GetString(4);
                    edZip.Text = rdr.GetString(5);
                    edPhone.Text = rdr.GetString(6);
                    edStudio.Text = rdr.GetString(7);
                    edCountry.Text = rdr.GetString(8);
                    txAccountNo.Text = rdr.GetString(9);
                }
                rdr.Close();
            }

        }

        /// <summary>
        /// Toggles account creation: the first click clears the form and lists and marks the number
        /// "New"; the second click, labelled "Cancel", reloads the current account.
        /// </summary>
        public void CreateNewAcct(Object Sender, EventArgs e)
        {
            if (btnNew.Text == "Cancel")
            {
                btnNew.Text = "Create New Account";
                LoadAllInfo(true);
                edEmail.AutoPostBack = false;
                HideDuringAcctCreate.Visible = true;
                return;
            }
            else
            {
                txAccountNo.Text = "New";
                edFirstName.Text = edLastName.Text = edAddress.Text = edCity.Text = edState.Text = edZip.Text = edPhone.Text = edEmail.Text = edStudio.Text = edCountry.Text = edNotes.Text = "";
                btnNew.Text = "Cancel";
                lstTickets.Items.Clear();
                lstEntries.Items.Clear();
                lstPayments.Items.Clear();
                HideDuringAcctCreate.Visible = false;
            }
        }

        /// <summary>
        /// Manager action behind btnMultiFunc. For account 0 it inserts placeholder accounts for
        /// owner ids found in entries, competitors, sales and payments (payments only above 100),
        /// and INSERT IGNORE skips ids that already have accounts. Otherwise it stamps dReconcile,
        /// and when the button reads "Delete Empty Account" it removes the account and releases its
        /// competitors to owner 0.
        /// </summary>
        public void ReconcileAcct(Object Sender, EventArgs e)
        {
            OdbcCommand comm = new OdbcCommand("UPDATE dbacct SET dReconcile=NOW() WHERE lacctid=" + Request.Cookies["AcctID"].Value, GetOpenCon());
            if ("1" == Request.Cookies["Manage"].Value)
            {
                if (Int32.Parse("0" + Request.Cookies["AcctID"].Value) == 0)
                {
                    comm.CommandText = "INSERT IGNORE dbacct (lacctid, szfirst, szlast, szPhone) SELECT leown,' account',' misplaced','' FROM dbentry where leown > 0";
                    comm.ExecuteNonQuery();
                    comm.CommandText = "INSERT IGNORE dbacct (lacctid, szfirst, szlast, szPhone) SELECT lcown,' account',' misplaced','' FROM dbcomp WHERE lcown > 0";
                    comm.ExecuteNonQuery();
                    comm.CommandText = "INSERT IGNORE dbacct (lacctid, szfirst, szlast, szPhone) SELECT lsown,' account',' misplaced','' FROM dbsale WHERE lsown > 0";
                    comm.ExecuteNonQuery();
                    comm.CommandText = "INSERT IGNORE dbacct (lacctid, szfirst, szlast, szPhone) SELECT lpown,' account',' misplaced','' FROM dbpayment where lpown > 100";
                }
                // For account 0 this runs the last insert above, since CommandText was replaced;
                // for other accounts it runs the dReconcile update.
                comm.ExecuteNonQuery();
                if (btnMultiFunc.Text.CompareTo("Delete Empty Account") == 0)
                {
                    comm.CommandText = "DELETE FROM dbacct WHERE lacctid=" + Request.Cookies["AcctID"].Value;
                    comm.ExecuteNonQuery();
                    comm.CommandText = "UPDATE dbcomp SET lcown=0 WHERE lcown=" + Request.Cookies["AcctID"].Value;
                    comm.ExecuteNonQuery();

                    Global.SetCookie("AcctID", "0");
                    LoadAllInfo(true);
                }
            }
        }

        /// <summary>
        /// Marks every competitor of the account as checked in and sets both check-in bits on every
        /// entry it owns, then flags the parent page to refresh.
        /// </summary>
        public void CheckinAll(Object Sender, EventArgs e)
        {
            OdbcCommand comm = new OdbcCommand("", GetOpenCon());
            comm.CommandText = "UPDATE dbcomp SET fcheck=1 WHERE lcown=" + Request.Cookies["AcctID"].Value;
            Global.ExecuteNonQuery(comm);
            comm.CommandText = "UPDATE dbentry SET fcheckin=" + (UInt32)(fEntry.fHim | fEntry.fHer) + " WHERE leown=" + Request.Cookies["AcctID"].Value;
            Global.ExecuteNonQuery(comm);
            updParent.Value = "1";
        }

        /// <summary>
        /// Deletes the selected sale and returns its seats; visitors cannot delete a sale whose
        /// text contains "REQ". Seats go back to dbtix rows with the sale's section id and number
        /// within its session list, which szsession holds as an SQL IN list; members of the sale
        /// get fFees cleared.
        /// </summary>
        public void DelTicket()
        {
            if ("1" != Request.Cookies["Manage"].Value && lstTickets.SelectedItem.Text.Contains("REQ"))
            {
                returnErr.Value = "Cannot delete a REQuired ticket";
                return;
            }
            string szTmp = "", szSub = "";
            string szSale = lstTickets.SelectedValue;
            OdbcCommand comm = new OdbcCommand("", GetOpenCon());
            comm.CommandText = "SELECT szsectid, wsectno, szsession, cseats, szmemblist  FROM dbsale WHERE saleid=" + szSale;
            OdbcDataReader rdr = comm.ExecuteReader();
            if (rdr.Read())
            {
                szTmp = rdr.GetString(4);
                szSub = "UPDATE dbtix SET cavail=cavail+" + Convert.ToInt64(rdr.GetValue(3)) + " WHERE szsectid='" + rdr.GetString(0) + "' AND wsectno=" + Convert.ToInt64(rdr.GetValue(1)) + " AND szsession IN (" + rdr.GetString(2) + ")";
            }
            rdr.Close();
            // Nothing is changed when the sale no longer exists.
            if (szSub.Length > 0)
            {
                comm.CommandText = szSub;
                Global.ExecuteNonQuery(comm);
                comm.CommandText = "DELETE FROM dbsale WHERE saleid=" + szSale;
                Global.ExecuteNonQuery(comm);
            }
            if (szTmp.Length > 2)
            {
                comm.CommandText = "UPDATE dbcomp SET fFees=0 WHERE lidno in(" + szTmp.Trim().Replace(' ', ',') + ")";
                Global.ExecuteNonQuery(comm);
            }
            LoadAllInfo(false);
        }

        /// <summary>
        /// Records a manual payment for the account with the current time; a non-integer amount
        /// resets the box to 0 and saves nothing.
        /// </summary>
        public void SavePmtInfo(Object Sender, EventArgs e)
        {
            int iAmt;
            if (Int32.TryParse(edPmtAmt.Text, out iAmt))
            {
                OdbcCommand comm = new OdbcCommand("", GetOpenCon());
                comm.CommandText = "INSERT into dbpayment (lpown, wamount, szdesc, drecieved) VALUES (" + Request.Cookies["AcctID"].Value + "," + iAmt + ",'" + edPmtDesc.Text.Replace("'", "`") + "',NOW())";
                Global.ExecuteNonQuery(comm);
                LoadAllInfo(true);
                edPmtAmt.Text = edPmtDesc.Text = "";

            }
            else
                edPmtAmt.Text = "0";
            LoadAllInfo(false);
        }

        /// <summary>
        /// Applies the manager's ticket change to each selected sale from the first selected index
        /// to the end; visitors can only delete. Move and Due build an UPDATE prefix to which each
        /// saleid is appended, while Note, Paid and Del do their own work.
        /// </summary>
        public void TicketsChg(Object Sender, EventArgs e)
        {
            if (lstTickets.SelectedIndex < 0)
                return;
            string szSale = lstTickets.SelectedValue;
            int iSale = lstTickets.SelectedIndex, iReturn = 0;
            if (iSale < 0)
                return;
            if ("1" == Request.Cookies["Manage"].Value)
            {
                int iTmp = 0;
                string sql = "";
                OdbcCommand comm = new OdbcCommand("", GetOpenCon());
                switch (lstTixChg.SelectedValue)
                {
                    case "Move":
                        // Move checks the target account: a missing row makes ExecuteScalar return
                        // null, so ToString throws and the error is reported. The text must equal
                        // the stored id, so "012" parses to 12 but fails to match "12" and nothing
                        // moves.
                        if (Int32.TryParse(txtTixChg.Value, out iTmp))
                        {
                            comm.CommandText = "SELECT lacctid FROM dbacct WHERE lacctid=" + iTmp;
                            try
                            {
                                if (comm.ExecuteScalar().ToString().CompareTo(txtTixChg.Value) == 0)
                                    sql = "UPDATE dbsale SET lsown=" + iTmp + " where saleid=";
                            }
                            catch
                            {
                                returnErr.Value = "Invalid account number: " + iTmp;
                            }
                        }
                        break;
                    case "Due":
                        if (Int32.TryParse(txtTixChg.Value, out iTmp))
                            sql = "UPDATE dbsale SET wsubtotal=" + iTmp + ", wpmtdue=" + iTmp + " where saleid=";
                        break;
                    case "Note":
                        // Notes longer than 250 characters are cut to 240, and only the sale at
                        // SelectedValue gets the note.
                        if (txtTixChg.Value.Length > 250)
                            txtTixChg.Value = txtTixChg.Value.Substring(0, 240);
                        comm.CommandText = "UPDATE dbsale SET szNote='" + txtTixChg.Value.Replace("'", "`") + "' where saleid=" + lstTickets.SelectedValue;
                        Global.ExecuteNonQuery(comm);
                        sql = "";
                        lstSaleItemsFill();
                        break;
                    case "Paid":
                        try
                        {
                            // Paid prefixes the sale description to each member's notes, sets
                            // their fFees to 1 and sets the sale's amount due to 0.
                            for (int i = lstTickets.Items.Count; iSale < i; iSale++)
                                if (lstTickets.Items[iSale].Selected)
                                {
                                    szSale = lstTickets.Items[iSale].Value;
                                    OdbcCommand comm2 = new OdbcCommand("SELECT szmemblist, cast(concat(szsectid,' ',szpackage,': Ses:',szsession,', Sect:',wsectno,'.') as char) FROM dbsale WHERE saleid=" + szSale, GetOpenCon());
                                    OdbcDataReader rdr = comm2.ExecuteReader();
                                    if (rdr.Read() && rdr.GetString(0).Length > 0)
                                    {
                                        comm.CommandText = "UPDATE dbcomp SET ffees=1, sznotes=concat('" + rdr.GetString(1) + " ',sznotes) WHERE lidno IN (" + rdr.GetString(0).Trim().Replace(' ', ',') + ")";
                                        Global.ExecuteNonQuery(comm);
                                    }
                                    rdr.Close();

                                    comm.CommandText = "UPDATE dbsale SET wpmtdue=0 WHERE saleid=" + szSale;
                                    Global.ExecuteNonQuery(comm);
                                }
                            lstSaleItemsFill();
                        }
                        catch (Exception ex)
                        {
                            Global.WriteSystemLog(ex);
                            returnErr.Value = ex.Message;
                        }
                        sql = "";
                        break;
                    case "Del":
                        DelTicket();
                        lstSaleItemsFill();
                        sql = "";
                        break;
                    default:
                        break;
                }
                try
                {
                    if (sql.Length > 0)
                    {
                        // The stored prefix is completed with each selected sale's id; the
                        // affected row counts are summed in iReturn.
                        for (int i = lstTickets.Items.Count; iSale < i; iSale++)
                            if (lstTickets.Items[iSale].Selected)
                            {
                                comm.CommandText = sql + lstTickets.Items[iSale].Value;
                                iReturn += Global.ExecuteNonQuery(comm);
                            }
                        lstSaleItemsFill();
                    }
                }
                catch (Exception ex)
                {
                    Global.WriteSystemLog(ex);
                    returnErr.Value = ex.Message;
                }
                lstTixChg.SelectedIndex = 0;
            }
            else if (this.btnTixChg.Visible)
            {
                // Visitors can only delete the selected ticket, and only while the change button
                // is shown.
                DelTicket();
                lstSaleItemsFill();
            }
            LoadAllInfo(false);
        }

        /// <summary>
        /// Manager change for the one selected payment: Move checks the target account as
        /// TicketsChg does, Note replaces the description and Del deletes the row.
        /// </summary>
        public void PaymentChg()
        {
            if (lstPayments.SelectedIndex < 0)
                return;
            int iTmp = 0;
            string sql = "", szPay = lstPayments.SelectedValue;
            OdbcCommand comm = new OdbcCommand("", GetOpenCon());
            switch (lstPmtChg.SelectedValue)
            {
                case "Move":
                    if (Int32.TryParse(txtPmtChg.Value, out iTmp))
                    {
                        comm.CommandText = "SELECT lacctid FROM dbacct WHERE lacctid=" + iTmp;
                        try
                        {
                            if (comm.ExecuteScalar().ToString().CompareTo(txtPmtChg.Value) == 0)
                                sql = "UPDATE dbpayment SET lpown=" + iTmp + " where wpaymentid=" + lstPayments.SelectedValue;
                        }
                        catch
                        {
                            returnErr.Value = "Invalid account number: " + iTmp;
                        }
                    }
                    break;
                case "Note":
                    sql = "UPDATE dbpayment SET szDesc='" + txtPmtChg.Value.Replace("'", "`") + "' where wpaymentid=" + lstPayments.SelectedValue;
                    break;
                case "Del":
                    sql = "DELETE from dbpayment WHERE wpaymentId=" + lstPayments.SelectedValue;
                    break;
                default:
                    break;
            }
            if (sql.Length > 0)
            {
                comm.CommandText = sql;
                Global.ExecuteNonQuery(comm);
                LoadAllInfo(false);
            }
            this.lstPmtChg.SelectedIndex = 0;
        }

        /// <summary>
        /// Applies the change list action to every selected entry from the first selected index on.
        /// Each action builds szChk, a statement prefix ending in WHERE or AND, to which the item's
        /// condition from lstEntriesFill is appended. Visitors can only delete their own entries
        /// with empty adjmarks.
        /// </summary>
        public void EntryChg(Object Sender, EventArgs e)
        {
            int sel = lstEntries.SelectedIndex, iReturn = 0;
            if (sel < 0)
                return;
            Boolean fDel = false;
            // Statements that include this prefix touch only entries whose adjmarks is empty.
            string szMarks = "adjmarks='' AND";
            string szChk = "", szVal = "";
            returnErr.Value = "";
            OdbcCommand comm = new OdbcCommand("", GetOpenCon());
            if ("1" == Request.Cookies["Manage"].Value)
            {
                int iTmp = 0;
                if (lstEntryChg.SelectedValue.CompareTo("Del") == 0)
                {
                    szChk = "DELETE FROM dbentry WHERE adjmarks='' AND ";
                    fDel = true;
                }
                else if (lstEntryChg.SelectedValue.CompareTo("Scr") == 0)
                {
                    // Scr flips the scratch bit, so a second Scr restores the entry.
                    szChk = "UPDATE dbentry SET fcheckin=fcheckin^" + (uint)fEntry.fScr + " WHERE " + szMarks + " ";
                }
                else if (lstEntryChg.SelectedValue.CompareTo("Div") == 0)
                {
                    // Div takes a four-character value such as "0x1A", giving "0x1A000000", and
                    // replaces the top byte of uidht. The join needs the resulting heat to exist
                    // in dbheat, which gets bit 31 of fflags set, and uidgp takes that heat's
                    // group or its id.
                    szVal = entryChgVal.Value;
                    if (szVal.Length == 4)
                    {
                        szVal = "0x" + szVal.Substring(2, 2) + "000000";
                        szChk = "UPDATE IGNORE dbentry, dbheat SET dbheat.fflags=dbheat.fflags|0x80000000, uidht=(uidht&0x00FFFFFF)|" + szVal + ", uidgp = if(uidgroup=0,uidheat, uidgroup) WHERE " + szMarks + " uidheat = (uidht&0x00FFFFFF)|" + szVal + " AND ";
                    }
                }
                else if (lstEntryChg.SelectedValue.CompareTo("Age") == 0)
                {
                    // Age takes six characters such as "0x0003", giving "0x00030000", and replaces
                    // byte 2 in the same way.
                    szVal = entryChgVal.Value;
                    if (szVal.Length == 6)
                    {
                        szVal = "0x00" + szVal.Substring(4, 2) + "0000";
                        szChk = "UPDATE IGNORE dbentry, dbheat SET dbheat.fflags=dbheat.fflags|0x80000000, uidht=(uidht&0xFF00FFFF)|" + szVal + ", uidgp = if(uidgroup=0,uidheat, uidgroup) WHERE " + szMarks + " uidheat = (uidht&0xFF00FFFF)|" + szVal + " AND ";
                    }
                }
                else if (lstEntryChg.SelectedValue.CompareTo("Skl") == 0)
                {
                    // Skl takes eight characters such as "0x000004", giving "0x00000400", and
                    // replaces byte 1.
                    szVal = entryChgVal.Value;
                    if (szVal.Length == 8)
                    {
                        szVal = "0x0000" + szVal.Substring(6, 2) + "00";
                        szChk = "UPDATE IGNORE dbentry, dbheat SET dbheat.fflags=dbheat.fflags|0x80000000, uidht=(uidht&0xFFFF00FF)|" + szVal + ", uidgp = if(uidgroup=0,uidheat, uidgroup) WHERE " + szMarks + " uidheat = (uidht&0xFFFF00FF)|" + szVal + " AND ";
                    }
                }
                else if (lstEntryChg.SelectedValue.CompareTo("Flw") == 0)
                {
                    // Flw checks that the new follow exists, then has SQL build the SET clause
                    // from the first selected entry: lead 5, follow 9 and new follow 12 give " SET
                    // lidfollow=12 WHERE lidlead=5 AND lidfollow=9", so only selected entries with
                    // that pair change.
                    if (Int32.TryParse(txtEntryChg.Value, out iTmp))
                    {
                        comm.CommandText = "SELECT count(*) FROM dbcomp WHERE lidno=" + iTmp;
                        if (Convert.ToInt32(comm.ExecuteScalar()) == 0)
                        {
                            lstEntryChg.SelectedIndex = 0;
                            return;
                        }
                        comm.CommandText = "SELECT cast(concat(' SET lidfollow='," + iTmp + ",' WHERE lidlead=',lidlead,' AND lidfollow=',lidfollow) as char) FROM dbentry WHERE " + lstEntries.Items[sel].Value;
                        szChk = "UPDATE IGNORE dbentry " + comm.ExecuteScalar().ToString() + " AND ";
                    }
                }
                else if (lstEntryChg.SelectedValue.CompareTo("Lea") == 0)
                {
                    // Lea builds the matching clause for a new lead.
                    if (Int32.TryParse(txtEntryChg.Value, out iTmp))
                    {
                        comm.CommandText = "SELECT count(*) FROM dbcomp WHERE lidno=" + iTmp;
                        if (Convert.ToInt32(comm.ExecuteScalar()) == 0)
                        {
                            lstEntryChg.SelectedIndex = 0;
                            return;
                        }
                        comm.CommandText = "SELECT cast(concat(' SET lidlead='," + iTmp + ",' WHERE lidlead=',lidlead,' AND lidfollow=',lidfollow) as char) FROM dbentry WHERE " + lstEntries.Items[sel].Value;
                        szChk = "UPDATE IGNORE dbentry " + comm.ExecuteScalar().ToString() + " AND ";
                    }
                }
                else if (Int32.TryParse(txtEntryChg.Value, out iTmp))
                {
                    switch (lstEntryChg.SelectedValue)
                    {
                        case "Move":
                            comm.CommandText = "SELECT count(*) FROM dbacct WHERE lacctid=" + iTmp;
                            if (Convert.ToInt32(comm.ExecuteScalar()) == 0)
                            {
                                lstEntryChg.SelectedIndex = 0;
                                return;
                            }
                            comm.CommandText = "SELECT lacctid FROM dbacct WHERE lacctid=" + iTmp;
                            try
                            {
                                if (comm.ExecuteScalar().ToString().CompareTo(txtEntryChg.Value) == 0)
                                    szChk = "UPDATE dbentry SET leown=" + iTmp + " WHERE ";
                            }
                            catch
                            {
                                returnErr.Value = "Invalid account number: " + iTmp;
                            }
                            break;
                        case "Due":
                            szChk = "UPDATE dbentry SET weventfee=" + iTmp + " WHERE ";
                            break;
                        default:
                            break;
                    }
                }

                else if (lstEntryChg.SelectedValue.CompareTo("Swp") == 0)
                {
                    comm.CommandText = "SELECT cast(concat(' SET lidlead=',lidfollow,', lidfollow=',lidlead,' WHERE lidlead=',lidlead,' AND lidfollow=',lidfollow) as char) FROM dbentry WHERE " + lstEntries.Items[sel].Value;
                    szChk = "UPDATE dbentry " + comm.ExecuteScalar().ToString() + " AND ";
                }
            }
            else if (this.btnEntryChg.Visible)
            {
                // Visitors delete their own selected entries, limited to empty adjmarks.
                szChk = "DELETE FROM dbentry WHERE " + szMarks + " leown=" + Request.Cookies["AcctID"].Value + " AND ";
                fDel = true;
            }
            try
            {
                if (szChk.Length > 0)
                {
                    int sl = lstEntries.Items.Count;
                    // iReturn adds each statement's row count minus one, so it stays 0 when each
                    // statement touched exactly one row and goes negative when one touched none,
                    // e.g. a row skipped by UPDATE IGNORE.
                    for (iReturn = 0; sel < sl; sel++)
                        if (lstEntries.Items[sel].Selected)
                        {
                            comm.CommandText = szChk + lstEntries.Items[sel].Value;
                            iReturn += Global.ExecuteNonQuery(comm);
                            iReturn--;
                            if (fDel)
                            {
                                // After a delete, characters 6 to 15 of an eight-digit condition
                                // are the "0x"-prefixed heat id; when its last two hex digits sort
                                // after "80", the heat row is removed as well.
                                string szTmp = lstEntries.Items[sel].Value.Substring(6, 10);
                                if (szTmp.Substring(8).CompareTo("80") > 0)
                                {
                                    comm.CommandText = "DELETE FROM dbheat where uidheat=" + szTmp;
                                    Global.ExecuteNonQuery(comm);
                                }
                            }
                        }
                    if (szVal.Length == 10) // Need to recalculate all group ids, unsaved flag is now meaningless
                    {
                        // Heats marked with bit 31 and not yet run get bit 0 of frun set and the
                        // mark cleared.
                        comm.CommandText = "UPDATE dbheat SET frun=frun|1, fflags=fflags&0x7FFFFFFF WHERE frun=0 AND fflags&0x80000000!=0";
                        comm.ExecuteNonQuery();
                        if (iReturn < 0)
                        {
                            returnErr.Value = "Not all conversions completed. Check for entry or group conflict";
                        }
                    }
                    lstSaleItemsFill();
                }
            }
            catch (Exception ex)
            {
                Global.WriteSystemLog(ex);
                returnErr.Value = ex.Message;
            }
            this.lstEntryChg.SelectedIndex = 0;
        }

        public void DeleteLead(Object Sender, EventArgs e)
        {
            // Index 0 is the placeholder, so nothing is deleted without a real choice.
            if (lstLComp.SelectedIndex > 0)
                DeleteComp(UInt32.Parse(lstLComp.SelectedValue));
        }
        public void DeleteFollow(Object Sender, EventArgs e)
        {
            if (lstFComp.SelectedIndex > 0)
                DeleteComp(UInt32.Parse(lstFComp.SelectedValue));
        }

        /// <summary>
        /// Deletes a competitor only when no entry uses it as lead or follow; otherwise nothing
        /// happens. Visitors may delete only competitors their account owns.
        /// </summary>
        public void DeleteComp(UInt32 lidComp)
        {
            OdbcCommand comm = new OdbcCommand("", GetOpenCon());
            comm.CommandText = "SELECT count(*) FROM dbentry WHERE lidlead=" + lidComp + " OR lidfollow=" + lidComp;
            if ((comm.ExecuteScalar().ToString()).CompareTo("0") == 0)
            {
                comm.CommandText = "DELETE FROM dbcomp WHERE lidno=" + lidComp;
                // conditional deletion only affects account checked competitor.
                if ("1" != Request.Cookies["Manage"].Value)
                {
                    comm.CommandText = comm.CommandText + " AND lcown=" + Request.Cookies["AcctID"].Value;
                }
                Global.ExecuteNonQuery(comm);
                szCompSel.Value = "x";
                LoadAllInfo(false);
            }
        }

        /// <summary>
        /// Prefills the competitor form for a new record: the id is max(lidno)+1, or 1 for an empty
        /// table since NULL reads as "" and the "0" prefix parses it to 0; location, email and
        /// school come from the account form.
        /// </summary>
        public void xFillCompInfoDefault()
        {
            OdbcCommand comm = new OdbcCommand("", GetOpenCon());
            comm.CommandText = "SELECT max(lidno) FROM dbcomp";
            lstStudio0.SelectedIndex = 0;
            int idnoMax = Int32.Parse("0" + comm.ExecuteScalar().ToString());
            edCidNo.Text = "" + (idnoMax + 1);
            btnCompNo.Text = "0";
            edCFirst.Text = "";
            edCLast.Text = "";
            edCCity.Text = edCity.Text;
            edCState.Text = edState.Text;
            edCZip.Text = edZip.Text;
            edCCountry.Text = edCountry.Text;
            edCEmail.Text = edEmail.Text;
            edStudio0.Text = edStudio.Text;
        }

        /// <summary>
        /// Renumbers a competitor from membPrev to chgMembNo across dbcomp, entry leads and
        /// follows, and sale member lists; both numbers must parse and be non-zero. UPDATE IGNORE
        /// skips rows where the new number would collide.
        /// </summary>
        public void UpdateMemb(Object Sender, EventArgs e)
        {
            lblCompFound.Text = "";
            if (membPrev.Value.CompareTo(chgMembNo.Value) != 0)
            {
                int newVal = 0, oldVal = 0;
                if (Int32.TryParse("" + chgMembNo.Value, out newVal)
                    && Int32.TryParse("" + membPrev.Value, out oldVal) && oldVal != 0 && newVal != 0)
                {
                    OdbcCommand comm = new OdbcCommand("", GetOpenCon());
                    comm.CommandText = "UPDATE IGNORE dbcomp SET lidno=" + newVal + " WHERE lidno=" + oldVal;
                    Global.ExecuteNonQuery(comm);
                    comm.CommandText = "UPDATE IGNORE dbentry SET lidlead=" + newVal + " WHERE lidlead=" + oldVal;
                    Global.ExecuteNonQuery(comm);
                    comm.CommandText = "UPDATE IGNORE dbentry SET lidfollow=" + newVal + " WHERE lidfollow=" + oldVal;
                    Global.ExecuteNonQuery(comm);
                    // Padding with spaces keeps the replace exact: old 123 and new 456 turn " 12
                    // 123 " into " 12 456 " without touching 1234.
                    comm.CommandText = "UPDATE IGNORE dbsale SET szmemblist=REPLACE(szmemblist,' " + oldVal + " ',' " + newVal + " ')";
                    Global.ExecuteNonQuery(comm);
                    lstCompFill();
                    // edCidNo still holds the old number here, so the message reads old to new.
                    lblCompFound.Text = "Changed from " + edCidNo.Text + " to " + chgMembNo.Value + ".";
                    edCidNo.Text = membPrev.Value = "" + newVal;
                }
            }
        }

        /// <summary>
        /// Opens the competitor form on competitor lidno; a manager's lookup is limited to the
        /// selected account. If no row matches, the main form comes back. For managers it also
        /// proposes the next competitor number of the same type in edCompNo.
        /// </summary>
        public void ModComp(long lidno)
        {
            edCidNo.Enabled = false;
            szCompSel.Value = "M";
            this.primaryForm.Visible = false;
            this.CompForm.Visible = true;
            char chCPA = ' ';
            OdbcCommand comm = new OdbcCommand("", GetOpenCon());
            comm.CommandText = "SELECT lidno, szFirst, szLast, szAddress, szCity, szState, szZip, szCountry, szEmail, szPhone, szNick, chType, wcompno, szNotes, DATE_FORMAT(dbirthdate,'%Y-%m-%d'), szschool, wRegFee FROM dbcomp WHERE lidno="
                + lidno;
            if ("1" == Request.Cookies["Manage"].Value)
            {
                comm.CommandText = comm.CommandText + " AND lcown=" + Request.Cookies["AcctID"].Value;
            }
            OdbcDataReader rdr = comm.ExecuteReader(CommandBehavior.SingleRow);
            if (rdr.Read())
            {
                membPrev.Value = edCidNo.Text = rdr.GetString(0).Replace("'", "`");
                edCFirst.Text = Global.szAsciiOnly(rdr.GetString(1));
                edCLast.Text = Global.szAsciiOnly(rdr.GetString(2));
                edCCity.Text = Global.szAsciiOnly(rdr.GetString(4));
                edCState.Text = Global.szAsciiOnly(rdr.GetString(5));
                edCZip.Text = Global.szAsciiOnly(rdr.GetString(6));
                edCCountry.Text = Global.szAsciiOnly(rdr.GetString(7));
                edCEmail.Text = Global.szAsciiOnly(rdr.GetString(8));
                edCNick.Text = Global.szAsciiOnly(rdr.GetString(10));
                // Type 'P' selects the second CPA option; any other type selects the first.
                chCPA = rdr.GetChar(11);
                if (chCPA == 'P')
                {
                    CPA.SelectedIndex = 1;
                }
                else
                {
                    CPA.SelectedIndex = 0;
                }
                btnCompNo.Text = "" + rdr.GetInt32(12);
                if ("1" == Request.Cookies["Manage"].Value)
                {
                    btnUpdateMemb.Visible = true;
                    edCNotes.Text = Global.szAsciiOnly(rdr.GetString(13));
                    lblBirth.Text = rdr.GetString(14);
                }
                edStudio0.Text = Global.szAsciiOnly(rdr.GetString(15));
                edRegFee.Text ="" + rdr.GetInt32(16);
            }
            else
            {
                this.primaryForm.Visible = true;
                this.CompForm.Visible = false;
            }
            rdr.Close();
            if (CompForm.Visible && "1" == Request.Cookies["Manage"].Value)
            {
                // MAX(wcompno)+1 among competitors of the same chType; with none it is NULL, read
                // back as an empty string.
                comm.CommandText = "SELECT MAX(wcompno)+1 FROM dbcomp WHERE chtype='" + chCPA + "'";
                edCompNo.Value = comm.ExecuteScalar().ToString();
            }
        }

        /// <summary>
        /// Starts adding a competitor as lead. A pending membership id is imported at once;
        /// otherwise the new-competitor panel opens with a registration link prefilled with the
        /// account name and email, and saving stays disabled until CheckRIN finds the id.
        /// </summary>
        public void NewDancer(Object Sender, EventArgs e)
        {
            szCompSel.Value = "L";
            if (CreateFromMembership.Value.CompareTo("0") != 0)
            {
                CreateCompFromRIN(CreateFromMembership.Value);
                return;
            }
            string szURL = "my.pelvito.com";
            // The request's host decides which registration site the link points to.
            if(HttpContext.Current.Request.Url.AbsoluteUri.Contains("garratix"))
            {
                szURL = "my.garratix.net";
            }
            edCompEmail.Text = edEmail.Text;
            lblCompLast.Text = edStudio.Text;
            lblCompFirst.Text = lblCompLast.Text = lblCompCity.Text = lblCompState.Text = "";
            primaryForm.Visible = false;


            compLnk.Text = szURL;
            compLnk.NavigateUrl = "https://" + szURL + "/Account/Register?first=" + edFirstName.Text + "&last=" + edLastName.Text + "&email=" + edEmail.Text;
            NewComp.Visible = true;
            btnSaveNew.Enabled = false;
        }

        public void ModLead(Object Sender, EventArgs e)
        {
            if (lstLComp.SelectedIndex > 0)
            {
                szCompSel.Value = "L";
                // Opens the selected lead for editing in L mode.
                ModComp(Int32.Parse(lstLComp.SelectedValue));
            }
        }

        /// <summary>
        /// Creates a blank competitor for the account with the next id in the 90000001 to 99999999
        /// block, e.g. a largest id of 90000017 gives 90000018 and none gives 90000001, then opens
        /// it for editing; CancelComp deletes it again if it is left blank and unused.
        /// </summary>
        public void CreateOverride(Object Sender, EventArgs e)
        {
            OdbcCommand comm = new OdbcCommand("SELECT cast(MAX(lidno+1) as char) FROM dbcomp WHERE lidno>90000000 and lidno<100000000", GetOpenCon());
            long widno = 90000001;
            OdbcDataReader rdr = comm.ExecuteReader();
            if (rdr.Read())
            {
                if (!rdr.IsDBNull(0))
                {
                    widno = Int64.Parse(rdr.GetString(0));
                }
            }
            rdr.Close();
            comm.CommandText = "INSERT INTO dbcomp (lcown,lidno) VALUES (" + Request.Cookies["AcctID"].Value + "," + widno + ")";
            comm.ExecuteNonQuery();

            NewComp.Visible = false;

            ModComp(widno);

        }

        public void ModFollow(Object Sender, EventArgs e)
        {
            if (lstFComp.SelectedIndex > 0)
            {
                // Opens the selected follow for editing in F mode.
                szCompSel.Value = "F";
                ModComp(Int32.Parse(lstFComp.SelectedValue));
            }
        }

        /// <summary>
        /// Looks up the typed id in dbcomp and on a match copies type, names and location into the
        /// form; empty text parses as 0 through the "0" prefix.
        /// </summary>
        public void CheckExisting(Object Sender, EventArgs e)
        {
            int iTmp = 0;
            lblCompFound.Text = "";
            if (Int32.TryParse("0" + edCidNo.Text, out iTmp))
            {
                OdbcCommand comm = new OdbcCommand("SELECT cast(chType as char), szfirst, szlast, szcity, szstate, szzip, szcountry FROM dbcomp WHERE lidno = " + iTmp, GetOpenCon());
                OdbcDataReader rdr = comm.ExecuteReader(CommandBehavior.SingleRow);
                if (rdr.Read())
                {
                    lblCompFound.Text = "Competitor found in event Database by number.<br>(SAVE) will link competitor to this account.";
                    if (rdr.GetChar(0) == 'P')
                    {
                        CPA.SelectedIndex = 1;
                    }
                    else
                    {
                        CPA.SelectedIndex = 0;
                    }
                    edCFirst.Text = rdr.GetString(1);
                    edCLast.Text = rdr.GetString(2);
                    edCCity.Text = rdr.GetString(3);
                    edCState.Text = rdr.GetString(4);
                    edCZip.Text = rdr.GetString(5);
                    edCCountry.Text = rdr.GetString(6);
                    btnSaveComp.Focus();
                }
                rdr.Close();
            }
        }

        public void CheckCompNo(Object Sender, EventArgs e)
        {
            lblCompFound.Text = "";
            int iTmp = 0;
            if (Int32.TryParse("0" + edCompNo.Value, out iTmp) && iTmp >= 0)
            {
                OdbcCommand comm = new OdbcCommand("", GetOpenCon());
                comm.CommandText = "SELECT concat(szfirst,' ',szlast) FROM dbcomp WHERE wcompno = " + iTmp;
                OdbcDataReader rdr = comm.ExecuteReader(CommandBehavior.SingleRow);
                if (rdr.Read())
                {
                    if (iTmp > 0)
                        lblCompFound.Text = "WARNING: Competition number: " + iTmp + " is also assigned to " + rdr.GetString(0);
                }
                rdr.Close();
                comm.CommandText = "UPDATE dbcomp SET wcompno=" + iTmp + " WHERE lidno=?";
                comm.Parameters.AddWithValue("@lidno", edCidNo.Text);
                Global.ExecuteNonQuery(comm);
                comm.CommandText = "UPDATE dbentry SET wcno=" + iTmp + " WHERE lidlead=?";
                Global.ExecuteNonQuery(comm);
                btnCompNo.Text = "" + iTmp;
            }
        }

        // returns true if this needs to be called with a click the second time
        protected bool CheckForExisting(Object Sender, EventArgs e)
        {
            lblCompFound.Text = "";
            // Marks the check as done, so the next SaveComp proceeds even when this call stops the
            // current one.
            fCheckedExist.Value = "1";
            bool rtn = false;
            if (edCFirst.Text.Length > 0 && edCLast.Text.Length > 0)
            {
                OdbcCommand comm = new OdbcCommand("", GetOpenCon());
                // Names are matched in their ASCII-only form, as SaveComp stores them.
                comm.CommandText = "SELECT cast(chType as char), szfirst, szlast, szcity, szstate, szzip, szcountry, cast(lidno as char) FROM dbcomp WHERE szfirst=? AND szlast=?";
                comm.Parameters.AddWithValue("@first", Global.szAsciiOnly(edCFirst.Text));
                comm.Parameters.AddWithValue("@last", Global.szAsciiOnly(edCLast.Text));
                OdbcDataReader rdr = comm.ExecuteReader(CommandBehavior.SingleRow);
                if (rdr.Read())
                {
                    if (rdr.GetChar(0) == 'P')
                        CPA.SelectedIndex = 1;
                    else
                        CPA.SelectedIndex = 0;
                    edCFirst.Text = rdr.GetString(1);
                    edCLast.Text = rdr.GetString(2);
                    edCCity.Text = rdr.GetString(3);
                    edCState.Text = rdr.GetString(4);
                    edCZip.Text = rdr.GetString(5);
                    edCCountry.Text = rdr.GetString(6);
                    edCidNo.Text = rdr.GetString(7);

                    // lblCompFound was cleared above, so any match sets the message and returns
                    // true.
                    if (lblCompFound.Text.Length == 0)
                    {
                        lblCompFound.Text = "Competitor found in event Database by First and Last Name Match.<br>";
                        if ("1" == Request.Cookies["Manage"].Value)
                        {
                            this.lblCompFound.Text += "Hold the Shift key and click on '<b>" + edCLast.Text + ", " + edCFirst.Text + "</b>' in the competitors list to temporarily insert into this account.<br>";
                        }
                        else
                        {
                            this.lblCompFound.Text += "(SAVE) will link competitor to this account.<br>";
                        }
                        lblCompFound.Text += "If this is truly someone else, [Cancel] and make a spell change, (perhaps add an initial).";
                        rtn = true;
                    }
                    // The found id goes to widInsertOutside for lstCompFill in this request.
                    widInsertOutside = UInt32.Parse(edCidNo.Text);
                }
                rdr.Close();
            }
            return rtn;
        }

        /// <summary>
        /// Imports subscriber szRIN into dbcomp for the current account with the competitor email,
        /// account studio and fee from GetRegFee; INSERT IGNORE keeps an existing row.
        /// </summary>
        public void CreateCompFromRIN(String szRIN)
        {
            OdbcCommand comm = new OdbcCommand("", GetOpenCon());
            comm.CommandText = "INSERT IGNORE INTO dbcomp (lcown, lidno, szfirst, szlast, szcity, szstate, szcountry, chtype, dbirthdate, szemail, wRegFee, szSchool) " +
                "SELECT '" + Request.Cookies["AcctID"].Value + "', widno, szfirst, szlast, szcity, szstate, szCountry, chType, concat(wBYear,'-12-30'),?," +
                GetRegFee(szRIN) + ",? FROM _pelvito.subscribers WHERE widno = ?";
            comm.Parameters.AddWithValue("@email", edCompEmail.Text);
            comm.Parameters.AddWithValue("@school", edStudio.Text);
            comm.Parameters.AddWithValue("@widno", szRIN);
            comm.ExecuteNonQuery();
            Global.DCUpdate("comp", szRIN);
        }

        /// <summary>
        /// Picks the registration fee for a subscriber from the event's fee rows and returns 0 when
        /// any lookup fails.
        /// </summary>
        protected int GetRegFee(string szIdNo)
        {
            Int32 cost = 0;
            try
            {
                // Fee rows are dbtix rows with wsectno below -2, read from -3 downward; the first
                // row's wsort serves as a threshold.
                OdbcCommand comm = new OdbcCommand("SELECT wsectno, wsort, wcost FROM dbtix WHERE wsectno<-2 ORDER BY wsectno DESC", GetOpenCon());
                OdbcDataReader rdr = comm.ExecuteReader();
                if (rdr.Read())
                {
                    OdbcCommand comm2 = new OdbcCommand("SELECT YEAR(dStart) FROM _pelvito.gdbevent WHERE szid='" + Global.szEvt() + "'", GetOpenCon());
                    // The second column is the current year minus the event's start year.
                    comm2.CommandText = "SELECT chType, YEAR(now())-" + comm2.ExecuteScalar().ToString() + " FROM _pelvito.subscribers WHERE widno=?";
                    comm2.Parameters.AddWithValue("@widno", szIdNo);
                    OdbcDataReader rdr2 = comm2.ExecuteReader();
                    if (rdr2.Read())
                    {
                        // Type 'P' takes the third row's cost; otherwise a value below the first
                        // row's wsort takes the first row's cost and any other the second row's.
                        // Missing rows throw and leave 0.
                        if (rdr2.GetChar(0) == 'P')
                        {
                            rdr.Read();
                            rdr.Read();
                            cost = (int)rdr.GetInt32(2);
                        }
                        else if (rdr2.GetInt32(1) < rdr.GetInt32(1))
                        {
                            cost = (int)rdr.GetInt32(2);
                        }
                        else
                        {
                            rdr.Read();
                            cost = (int)rdr.GetInt32(2);
                        }
                    }
                    rdr2.Close();
                    rdr.Close();
                }
            }
            catch { }
            return cost;
        }
        /// <summary>
        /// Saves the competitor form. New competitors first pass the name check; then managers
        /// adding a competitor insert a full row, and every other case updates the existing one,
        /// visitors only their own. Afterwards the main form returns and the lists reload with the
        /// saved competitor selected.
        /// </summary>
        public void SaveComp(Object Sender, EventArgs e)
        {
            // The first click for a new competitor runs the name check; a match stops the save so
            // the message can be read, and fCheckedExist lets the next click through.
            if (szCompSel.Value != "M" && this.fCheckedExist.Value == "0")
            {
                if (CheckForExisting(Sender, e))
                    return;
            }
            fCheckedExist.Value = "0";

            int iTmp;
            Boolean update = false;
            if (Int32.TryParse(edCidNo.Text, out iTmp))
            {
                OdbcCommand comm = new OdbcCommand("", GetOpenCon());
                // INSERT IGNORE makes update false when the id already exists, so no list refresh
                // or DCUpdate follows.
                if (szCompSel.Value[0] != 'M' && "1" == Request.Cookies["Manage"].Value)
                {
                    if (szCompSel.Value[0] == 'F') { Global.SetCookie("lidFollow", edCidNo.Text); }
                    else if (szCompSel.Value[0] == 'L') { Global.SetCookie("lidLead", edCidNo.Text); }
                    comm.CommandText = "INSERT IGNORE INTO dbcomp (lidno, szFirst, szLast, szCity, szState, szZip, szCountry, szEmail, szNick, szschool, wcompno, chType, szNotes, wRegFee, lcown) VALUES ('";
                    comm.CommandText = comm.CommandText + Global.szAsciiOnly(edCidNo.Text).Replace("'", "`") + "','";
                    comm.CommandText = comm.CommandText + Global.szAsciiOnly(edCFirst.Text).Replace("'", "`") + "','";
                    comm.CommandText = comm.CommandText + Global.szAsciiOnly(edCLast.Text).Replace("'", "`") + "','";
                    comm.CommandText = comm.CommandText + Global.szAsciiOnly(edCCity.Text).Replace("'", "`") + "','";
                    comm.CommandText = comm.CommandText + Global.szAsciiOnly(edCState.Text).Replace("'", "`") + "','";
                    comm.CommandText = comm.CommandText + Global.szAsciiOnly(edCZip.Text).Replace("'", "`") + "','";
                    comm.CommandText = comm.CommandText + Global.szAsciiOnly(edCCountry.Text).Replace("'", "`") + "','";
                    comm.CommandText = comm.CommandText + edCEmail.Text.Replace("'", "`") + "','";
                    comm.CommandText = comm.CommandText + Global.szAsciiOnly(edCNick.Text).Replace("'", "`") + "','";
                    comm.CommandText = comm.CommandText + Global.szAsciiOnly(edStudio0.Text).Replace("'", "`") + "','";
                    comm.CommandText = comm.CommandText + Global.szAsciiOnly(btnCompNo.Text).Replace("'", "`") + "','";
                    comm.CommandText = comm.CommandText + CPA.SelectedValue + "', '";
                    comm.CommandText = comm.CommandText + Global.szAsciiOnly(edCNotes.Text) + "', ";
                    comm.CommandText = comm.CommandText + edRegFee.Text + ", ";
                    comm.CommandText = comm.CommandText + Request.Cookies["AcctID"].Value + ")";

                    update = (Global.ExecuteNonQuery(comm) != 0);

                }
                else
                {
                    comm.CommandText = "UPDATE dbcomp SET ";
                    // Only managers may change names, number, notes and fee.
                    if ("1" == Request.Cookies["Manage"].Value)
                    {
                        comm.CommandText = comm.CommandText + "szFirst='" + Global.szAsciiOnly(edCFirst.Text).Replace("'", "`") + "', ";
                        comm.CommandText = comm.CommandText + "szLast='" + Global.szAsciiOnly(edCLast.Text).Replace("'", "`") + "', ";
                        comm.CommandText = comm.CommandText + "wCompNo='" + btnCompNo.Text.Replace("'", "`") + "', ";
                        comm.CommandText = comm.CommandText + "szNotes='" + Global.szAsciiOnly(edCNotes.Text).Replace("'", "`") + "', ";
                        comm.CommandText = comm.CommandText + "wRegFee=" + edRegFee.Text + ", ";
                    }

                    comm.CommandText = comm.CommandText + "szCity='" + Global.szAsciiOnly(edCCity.Text).Replace("'", "`") + "', ";
                    comm.CommandText = comm.CommandText + "szState='" + Global.szAsciiOnly(edCState.Text).Replace("'", "`") + "', ";
                    comm.CommandText = comm.CommandText + "szZip='" + Global.szAsciiOnly(edCZip.Text).Replace("'", "`") + "', ";
                    comm.CommandText = comm.CommandText + "szCountry='" + Global.szAsciiOnly(edCCountry.Text).Replace("'", "`") + "', ";
                    comm.CommandText = comm.CommandText + "szEmail='" + edCEmail.Text.Replace("'", "`") + "', ";
                    comm.CommandText = comm.CommandText + "szschool='" + Global.szAsciiOnly(edStudio0.Text).Replace("'", "`") + "', ";
                    comm.CommandText = comm.CommandText + "szNick='" + Global.szAsciiOnly(edCNick.Text).Replace("'", "`") + "', ";
                    comm.CommandText = comm.CommandText + "chType='" + CPA.SelectedValue + "' ";
                    comm.CommandText = comm.CommandText + "WHERE lidno=" + edCidNo.Text.Replace("'", "`");
                    if ("1" != Request.Cookies["Manage"].Value)
                    {
                        comm.CommandText = comm.CommandText + " AND lcown=" + Request.Cookies["AcctID"].Value;
                    }
                    Global.ExecuteNonQuery(comm);
                }
                // lidnoTmp and the id appended to szCompSel make lstCompFill list and select the
                // saved competitor.
                lidnoTmp = edCidNo.Text;
                szCompSel.Value = szCompSel.Value + edCidNo.Text;
                if (update)
                {
                    lstCompFill();
                }
                btnUpdateMemb.Visible = false;
                this.primaryForm.Visible = true;
                this.CompForm.Visible = false;
                edCidNo.Enabled = true;
                lblCompFound.Text = "";
                if ("1" == Request.Cookies["Manage"].Value)
                {
                    edCFirst.Enabled = edCLast.Enabled = true;
                    // The manager's parent page is told to refresh when no new row was inserted.
                    if (!update)
                        updParent.Value = "1";
                }
                LoadAllInfo(false);
                if (update)
                {
                    Global.DCUpdate("comp", lidnoTmp);
                }

            }
        }

        /// <summary>
        /// Closes the competitor form. For managers, a short id whose record has no name and no
        /// entries is deleted, such as the blank row made by CreateOverride.
        /// </summary>
        public void CancelComp(Object Sender, EventArgs e)
        {
            btnUpdateMemb.Visible = false;
            this.primaryForm.Visible = true;
            this.CompForm.Visible = false;
            edCidNo.Enabled = true;
            if ("1" == Request.Cookies["Manage"].Value)
            {
                if (edCidNo.Text.Length < 9)
                {
                    OdbcCommand comm = new OdbcCommand("SELECT concat(szFirst, szLast) FROM dbcomp WHERE lidno=?", GetOpenCon());
                    comm.Parameters.AddWithValue("@lidno", edCidNo.Text);
                    // concat of NULL names gives NULL, which reads back as an empty string.
                    if (comm.ExecuteScalar().ToString() == "")
                    {
                        comm.CommandText = "SELECT count(*) FROM dbentry WHERE lidlead=? OR lidfollow=?";
                        // Both ? placeholders take the same id, so a second parameter is added,
                        // then removed for the single-placeholder delete.
                        comm.Parameters.AddWithValue("@lidno2", edCidNo.Text);
                        if (comm.ExecuteScalar().ToString() == "0")
                        {
                            comm.Parameters.RemoveAt(1);
                            comm.CommandText = "DELETE FROM dbComp WHERE lidno=?";
                            comm.ExecuteNonQuery();
                        }
                    }
                }
                edCFirst.Enabled = edCLast.Enabled = true;
            }
            fCheckedExist.Value = "0";
            lblCompFound.Text = "";
        }

        /// <summary>
        /// Builds the preference mask from the check boxes and stores it on the shared account row
        /// for the AcctID account.
        /// </summary>
        public void SaveEmailOpt(object Sender, EventArgs e)
        {
            UInt32 bits = 0;
            if (chkSpect.Checked)
            {
                bits ^= (uint)USArel.Email.Spect;
            }
            bits |= (uint)USArel.Email.Spect;
            if (chkPro.Checked)
            {
                bits |= (uint)USArel.Email.Pro;
            }
            if (chkAmateur.Checked)
            {
                bits |= (uint)USArel.Email.Amateur;
            }
            if (chkProAm.Checked)
            {
                bits |= (uint)USArel.Email.ProAm;
            }
            if (chkNational.Checked)
            {
                bits |= (uint)USArel.Email.National;
            }
            if (chkCollege.Checked)
            {
                bits |= (uint)USArel.Email.College;
            }
            if (chkNWR.Checked)
            {
                bits |= (uint)USArel.Email.NWR;
            }
            if (chkNCR.Checked)
            {
                bits |= (uint)USArel.Email.NCR;
            }
            if (chkNER.Checked)
            {
                bits |= (uint)USArel.Email.NER;
            }
            if (chkSWR.Checked)
            {
                bits |= (uint)USArel.Email.SWR;
            }
            if (chkSCR.Checked)
            {
                bits |= (uint)USArel.Email.SCR;
            }
            if (chkSER.Checked)
            {
                bits |= (uint)USArel.Email.SER;
            }
            if (chkWCR.Checked)
            {
                bits |= (uint)USArel.Email.WCR;
            }
            if (chkECR.Checked)
            {
                bits |= (uint)USArel.Email.ECR;
            }
            if (chkNWN.Checked)
            {
                bits |= (uint)USArel.Email.NWN;
            }
            if (chkNCN.Checked)
            {
                bits |= (uint)USArel.Email.NCN;
            }
            if (chkNEN.Checked)
            {
                bits |= (uint)USArel.Email.NEN;
            }
            if (chkSWN.Checked)
            {
                bits |= (uint)USArel.Email.SWN;
            }
            if (chkSCN.Checked)
            {
                bits |= (uint)USArel.Email.SCN;
            }
            if (chkSEN.Checked)
            {
                bits |= (uint)USArel.Email.SEN;
            }
            if (chkWCN.Checked)
            {
                bits |= (uint)USArel.Email.WCN;
            }
            if (chkECN.Checked)
            {
                bits |= (uint)USArel.Email.ECN;
            }

            OdbcCommand comm = new OdbcCommand("", GetOpenCon());
            comm.CommandText = "UPDATE _pelvito.gdbacct SET fEmailOpt = " + bits + " WHERE lacctid=" + Request.Cookies["AcctID"].Value;
            comm.ExecuteNonQuery();

        }

        /// <summary>
        /// Removes the selected id from the comma list, then collapses the gaps: removing "22" from
        /// "11,22,33" leaves "11,,33", which becomes "11,33"; leading or trailing commas are
        /// trimmed. FillAcctInfo then reloads the form.
        /// </summary>
        public void RemoveMemb(object Sender, EventArgs e)
        {
            OdbcCommand comm = new OdbcCommand("", GetOpenCon());
            string szMemb = lstMembSel.SelectedValue;

            comm.CommandText = "UPDATE _pelvito.gdbacct SET szidList=REPLACE(szidList,'" + szMemb + "','') WHERE lacctid=" + Request.Cookies["AcctID"].Value;
            comm.ExecuteNonQuery();
            comm.CommandText = "UPDATE _pelvito.gdbacct SET szidList=REPLACE(szidList,', ,',',') WHERE lacctid=" + Request.Cookies["AcctID"].Value;
            comm.ExecuteNonQuery();
            comm.CommandText = "UPDATE _pelvito.gdbacct SET szidList=TRIM(',' FROM REPLACE(szidList,',,',',')) WHERE lacctid=" + Request.Cookies["AcctID"].Value;
            comm.ExecuteNonQuery();
            FillAcctInfo();
        }

        /// <summary>
        /// Looks up the typed RIN among subscribers; a match fills the labels, keeps school and
        /// encrypted email in hidden fields and enables saving, while a miss or a non-number sets
        /// the message that SaveNew checks.
        /// </summary>
        protected void CheckRIN(Object Sender, EventArgs e)
        {
            lblRINFound.Text = "";
            lblCompFirst.Text = lblCompLast.Text = "";
            btnSaveNew.Enabled = false;
            UInt64 ui64;
            if (UInt64.TryParse("0" + edRIN.Text, out ui64))
            {
                OdbcCommand comm = new OdbcCommand("SELECT szfirst, szlast, szCity, szState, szSchool, szEmail FROM _pelvito.subscribers WHERE widno = " + ui64, GetOpenCon());
                OdbcDataReader rdr = comm.ExecuteReader(CommandBehavior.SingleRow);
                if (rdr.Read())
                {
                    lblCompFirst.Text = rdr.GetString(0);
                    lblCompLast.Text = rdr.GetString(1);
                    lblCompCity.Text = rdr.GetString(2);
                    lblCompState.Text = rdr.GetString(3);
                    lblCompSchool.Text = edStudio.Text;
                    this.RINassoc.Value = rdr.GetString(4);
                    this.RINemail.Value = rdr.GetString(5);
                    btnSaveNew.Enabled = true;
                    btnSaveNew.Focus();
                }
                else
                {
                    lblRINFound.Text = "Competitor Not found";
                }
                rdr.Close();
            }
            else
            {
                lblRINFound.Text = "RIN Format Error";
            }

        }

        /// <summary>
        /// Fills the subscriber choice list for an email, or for a manager a last name, marking
        /// those already used in entries.
        /// </summary>
        protected void GetRINfromEmail(Object Sender, EventArgs e)
        {
            // lstTbl is a temporary table tied to this connection and rebuilt on each search.
            OdbcCommand comm = new OdbcCommand("DROP TABLE IF EXISTS lstTbl", GetOpenCon());
            comm.ExecuteNonQuery();
            comm.CommandText = "CREATE TEMPORARY TABLE lstTbl (widno BIGINT(20) UNSIGNED, szName VARCHAR(100), cUsed INT(10))";
            comm.ExecuteNonQuery();
            comm.CommandText = "INSERT INTO lstTbl SELECT widno, concat(szlast, ', ',szfirst";
            // A valid email is matched in encrypted form, a manager's other text as a last name
            // with the state added to the label, and anything else matches only the stored value
            // 'a'.
            if (Global.IsValidEmail(edNewEmail.Text))
            {
                comm.CommandText = comm.CommandText + "), 0 FROM _pelvito.subscribers WHERE szEmail = '" + PELVITOEncrypt.Encrypt(edNewEmail.Text, 6) + "'";
            }
            else if ("1" == Request.Cookies["Manage"].Value) // manager search by lastname
            {
                comm.CommandText = comm.CommandText + ",', ',szState), 0 FROM _pelvito.subscribers WHERE szLast = ?";
                comm.Parameters.AddWithValue("@last", edNewEmail.Text);
            }
            else
            {
                comm.CommandText = comm.CommandText + "), 0 FROM _pelvito.subscribers WHERE szEmail = 'a'";
            }
            comm.ExecuteNonQuery();
            comm.Parameters.Clear();
            // Marks subscribers used as lead or follow in any entry; the list shows them as
            // "(registered)".
            comm.CommandText = "UPDATE lstTbl, dbentry SET cUsed=cUsed+1 where lidlead = widno OR lidfollow=widno ";
            comm.ExecuteNonQuery();
            comm.CommandText = "SELECT cast(widno as CHAR), if(cUsed>0,concat(szName,' (registered)'),szName) FROM lstTbl";
            OdbcDataReader rdr = comm.ExecuteReader();
            this.lstRIN.Visible = false;
            lblTBAInfo.Visible = !lstRIN.Visible;
            lstRIN.Items.Clear();
            Opt3Block.Visible = true;
            if (rdr.HasRows)
            {
                this.lstRIN.Visible = true;
                lblTBAInfo.Visible = !lstRIN.Visible;
                lstRIN.Items.Add(new ListItem("Select Dancer", "0"));
                string szTmp = "";
                while (rdr.Read())
                {
                    szTmp = rdr.GetString(1);
                    lstRIN.Items.Add(new ListItem(szTmp, rdr.GetString(0) ?? ""));
                }
                lblWhatsNext.Text = "Add new RIN to email account";
                // The last listed name up to its comma becomes the fixed last name for a new RIN,
                // e.g. "Smith, Ann" gives "Smith".
                txtLastNew.Text = szTmp.Substring(0, szTmp.IndexOf(','));
                txtFirstNew.Text = "";
                txtLastNew.Enabled = false;
                RINRequest.Text = "Add new RIN";

            }
            else
            {
                txtLastNew.Enabled = true;
                txtLastNew.Text = txtFirstNew.Text = "";
                lblWhatsNext.Text = "Send email to create and confirm RIN";
                RINRequest.Text = "Request RIN";

            }
            rdr.Close();
        }

        /// <summary>
        /// Validates both emails and names, then either requests a confirmed RIN or adds one at
        /// once, depending on the button text GetRINfromEmail set.
        /// </summary>
        protected void RINRequest_Click(Object Sender, EventArgs e)
        {
            string szEmail = edNewEmail.Text.ToLower();
            string szLast = Global.szAsciiOnly(txtLastNew.Text);
            string szFirst = Global.szAsciiOnly(txtFirstNew.Text);
            string szSchool = edEmail.Text;
            if (!Global.IsValidEmail(szEmail))
            {

                returnErr.Value = "Need valid email address in option 2: " + szEmail + " is invalid";
                return;
            }
            else if (!Global.IsValidEmail(szSchool))
            {

                returnErr.Value = "Need account email address: " + szSchool + " is invalid";
                return;
            }
            if (szFirst.Length == 0 || szLast.Length == 0)
            {
                returnErr.Value = "Please enter both First and Last Names";
                return;
            }
            if (((Button)Sender).Text == "Request RIN")
            {
                CreateUser(szEmail, szFirst, szLast, szSchool);
            }
            else
            {
                AddUser(szEmail, szFirst, szLast, szSchool);
            }
        }


        protected void lstRIN_SelectedIndexChanged(object Sender, EventArgs e)
        {
            // Copies the chosen id into the RIN box and runs the same lookup as typing it.
            edRIN.Text = this.lstRIN.SelectedValue;
            CheckRIN(null, null);
        }

        /// <summary>
        /// Sends an HTML mail with a confirmation link built relative to the current page, carrying
        /// the key and the URL-encoded email, plus the unq id of the queued request.
        /// </summary>
        protected void SendEmail(string szEmail, string szValidate, string szName, string szUnq)
        {
            string szLink = new Uri(Request.Url, "../Confirm.aspx?ky=" + szValidate + "&em=" + HttpUtility.UrlEncode(szEmail)).ToString();
            System.Net.Mail.MailMessage mail = new System.Net.Mail.MailMessage("mailer@eventreg.example", szEmail, "Your Request from EventReg",
                "Hello " + szName + "<br /><br />A competitor record (RIN) was requested for you by " + edFirstName.Text + " " + edLastName.Text + " (" + edEmail.Text + ").<br />" +
                "Please click the following link to confirm:<br /><a href='" + szLink + "'>" + szLink + "</a><br /><br />ID:" + szUnq) { IsBodyHtml = true };
            PELVITOMail.GetClientGMail().Send(mail);
        }

        /// <summary>
        /// Queues a RIN for confirmation: an 8-character key, the first group of a new GUID, is
        /// stored with the names in toconfirm, the row's unq is read back by email and key, and the
        /// mail is sent.
        /// </summary>
        protected void CreateUser(string szEmail, string szFirst, string szLast, string szSchool)
        {
            string szValidate = System.Guid.NewGuid().ToString("d").Substring(0, 8);
            OdbcCommand comm = new OdbcCommand("INSERT INTO _pelvito.toconfirm (szEmail, szPwd, szValidate, szFirst, szLast, szSchool) VALUES (?,'',?,?,?,?)", GetOpenCon());
            comm.Parameters.AddWithValue("@email", szEmail);
            comm.Parameters.AddWithValue("@validate", szValidate);
            comm.Parameters.AddWithValue("@first", szFirst);
            comm.Parameters.AddWithValue("@last", szLast);
            comm.Parameters.AddWithValue("@school", szSchool);
            comm.ExecuteNonQuery();
            comm.CommandText = "SELECT unq FROM _pelvito.toconfirm WHERE szEmail=? AND szValidate=?";
            comm.Parameters.Clear();
            comm.Parameters.AddWithValue("@email", szEmail);
            comm.Parameters.AddWithValue("@validate", szValidate);
            SendEmail(szEmail, szValidate, szFirst + " " + szLast, comm.ExecuteScalar().ToString());
            returnErr.Value = "An email has been sent to " + szEmail + " to confirm the new RIN for " + szFirst + " " + szLast;
        }

        /// <summary>
        /// Adds a subscriber at once with the next widno, or 100000001 when the table is empty,
        /// storing the email encrypted, then refreshes the choice list.
        /// </summary>
        protected void AddUser(string szEmail, string szFirst, string szLast, string szSchool)
        {
            OdbcCommand comm = new OdbcCommand("INSERT INTO _pelvito.subscribers (widno, szFirst, szLast, szEmail, szSchool) " +
                "SELECT IFNULL(MAX(widno),100000000)+1,?,?,?,? FROM _pelvito.subscribers", GetOpenCon());
            comm.Parameters.AddWithValue("@first", szFirst);
            comm.Parameters.AddWithValue("@last", szLast);
            comm.Parameters.AddWithValue("@email", PELVITOEncrypt.Encrypt(szEmail, 6));
            comm.Parameters.AddWithValue("@school", szSchool);
            comm.ExecuteNonQuery();
            GetRINfromEmail(null, null);
            returnErr.Value = "New RIN added for " + szFirst + " " + szLast + " to " + szEmail;
        }

        /// <summary>
        /// Tells the subscriber by email that this account entered them; an address that fails
        /// validation after decryption sends nothing.
        /// </summary>
        protected void EmailWarning()
        {
            string szTo = PELVITOEncrypt.Decrypt(RINemail.Value, 6);
            if (!Global.IsValidEmail(szTo))
                return;
            System.Net.Mail.MailMessage mail = new System.Net.Mail.MailMessage("mailer@eventreg.example", szTo, "Entered in " + Global.szTitl(),
                edFirstName.Text + " " + edLastName.Text + " (" + edEmail.Text + ") has entered " + lblCompFirst.Text + " " + lblCompLast.Text + " in " + Global.szTitl() + ".");
            PELVITOMail.GetClientGMail().Send(mail);
        }
        /// <summary>
        /// Links the subscriber in edRIN to the account as a competitor, selects it on the pending
        /// side and reloads the page.
        /// </summary>
        protected void SaveNew(Object Sender, EventArgs e)
        {
            // Re-reads the subscriber first; any not-found or format message stops the save.
            CheckRIN(null, null);
            if (lblRINFound.Text.Length != 0)
                return;
            OdbcCommand comm = new OdbcCommand("", GetOpenCon());
            if (szCompSel.Value[0] == 'F') { Global.SetCookie("lidFollow", edRIN.Text); }
            else if (szCompSel.Value[0] == 'L') { Global.SetCookie("lidLead", edRIN.Text); }
            comm.CommandText = "INSERT IGNORE INTO dbcomp (lidno, szFirst, szLast, szCity, szState, szschool, wcompno, chType, szemail, lcown ) VALUES ('";
            comm.CommandText = comm.CommandText + edRIN.Text + "',?,?,?,?,?,'";
            comm.CommandText = comm.CommandText + btnCompNo.Text + "','";
            comm.CommandText = comm.CommandText + lstAPT.SelectedValue + "', ?, ";
            comm.CommandText = comm.CommandText + Request.Cookies["AcctID"].Value + ")";
            comm.Parameters.AddWithValue("@first", lblCompFirst.Text);
            comm.Parameters.AddWithValue("@last", lblCompLast.Text);
            comm.Parameters.AddWithValue("@city", lblCompCity.Text);
            comm.Parameters.AddWithValue("@state", lblCompState.Text);
            comm.Parameters.AddWithValue("@school", lblCompSchool.Text);
            comm.Parameters.AddWithValue("@email", edCompEmail.Text);
            Boolean update = (Global.ExecuteNonQuery(comm) != 0);
            comm.Parameters.Clear();
            lidnoTmp = edRIN.Text;
            szCompSel.Value = szCompSel.Value + edRIN.Text;
            if (update)
            {
                lstCompFill();
            }
            // Country, birth date and type are copied from the subscriber row after the insert.
            comm.CommandText = "UPDATE dbcomp,_pelvito.subscribers AS sub SET dbcomp.szCountry=sub.szCountry, dbirthdate=concat(wbyear,'-12-30'), dbcomp.chType=sub.chtype where lidno=widno and lidno=" + edRIN.Text;
            comm.ExecuteNonQuery();
            // Visitors trigger a notice to the subscriber's email.
            if ("1" != Request.Cookies["Manage"].Value)
            {
                EmailWarning();
                returnErr.Value = "An email has been sent to " + PELVITOEncrypt.Decrypt(RINemail.Value, 6) + " informing them you have entered " + lblCompFirst.Text + " " + lblCompLast.Text + " in this event";
            }
            primaryForm.Visible = true;
            lblRINFound.Text = "";
            CompForm.Visible = NewComp.Visible = Opt3Block.Visible = lstRIN.Visible = false;
            lblTBAInfo.Visible = !lstRIN.Visible;
            edRIN.Enabled = true;
            fCheckedExist.Value = "0";
            lblCompFound.Text = "";
            LoadAllInfo(false);
        }
        /// <summary>
        /// Closes the new-competitor panels without saving and resets the name-check state.
        /// </summary>
        protected void CancelNew(Object Sender, EventArgs e)
        {
            primaryForm.Visible = true;
            lblRINFound.Text = "";
            CompForm.Visible = NewComp.Visible = Opt3Block.Visible = lstRIN.Visible = false;
            lblTBAInfo.Visible = !lstRIN.Visible;
            edRIN.Enabled = true;
            fCheckedExist.Value = "0";
            lblCompFound.Text = "";
        }

        protected void btnShowAcct_Click(object sender, EventArgs e)
        {
            // Toggles the account details block that ShowHideItems hides on the first load.
            this.ShowHideAcct.Visible = !(this.ShowHideAcct.Visible);

        }

        /// <summary>
        /// Each of the seven membership date tests gives 0 or 1; multiplied by 3 and masked to two
        /// bits that is 0 or 3, placed every 4 bits from bit 0 to bit 24. Only tests 0 and 2 true
        /// gives 0x303, which is 771.
        /// </summary>
        protected void MembUpdate(string szRIN)
        {
            OdbcCommand comm = new OdbcCommand("", GetOpenCon());
            UInt64 uiMemb = 0;

            comm.CommandText = "SELECT deUSADance>'2015-01-01', deCDS>'2015-01-01', deWDSF>'2015-01-01', deNDCA>'2015-01-01', deCDF>'2015-01-01', deWDC>'2015-01-01', deAAU>'2015-01-01' FROM " +
                "_pelvito.subscribers WHERE widno=" + szRIN;
            OdbcDataReader rdr = comm.ExecuteReader();
            if (rdr.Read())
            {
                uiMemb ^= (((UInt64)rdr.GetInt16(0)) * 3) & 0x03;
                uiMemb ^= ((((UInt64)rdr.GetInt16(1)) * 3) & 0x03) << 4;
                uiMemb ^= ((((UInt64)rdr.GetInt16(2)) * 3) & 0x03) << 8;
                uiMemb ^= ((((UInt64)rdr.GetInt16(3)) * 3) & 0x03) << 12;
                uiMemb ^= ((((UInt64)rdr.GetInt16(4)) * 3) & 0x03) << 16;
                uiMemb ^= ((((UInt64)rdr.GetInt16(5)) * 3) & 0x03) << 20;
                uiMemb ^= ((((UInt64)rdr.GetInt16(6)) * 3) & 0x03) << 24;
            }
            rdr.Close();
            comm.CommandText = "UPDATE _pelvito.subscribers SET fMembVal=" + uiMemb + " WHERE widno=" + szRIN;
            comm.ExecuteNonQuery();
        }

        /// <summary>
        /// Stores idUSADance for the subscriber only while it is still NULL; an existing id is kept
        /// and errors are ignored.
        /// </summary>
        protected void USAD_Insert(string szRIN, string NewId)
        {
            OdbcCommand comm = new OdbcCommand("SELECT idUSADance FROM _pelvito.subscribers WHERE widno=" + szRIN, GetOpenCon());

            try
            {
                OdbcDataReader rdr = comm.ExecuteReader();

                if (rdr.Read() && rdr.IsDBNull(0))
                {
                    rdr.Close();
                    comm.CommandText = "UPDATE _pelvito.subscribers SET idUSADance=? WHERE widno=" + szRIN;
                    comm.Parameters.AddWithValue("@id", NewId);
                    comm.ExecuteNonQuery();
                }
            }
            catch
            {
            }

        }

        /// <summary>
        /// Same rule for idWDSF.
        /// </summary>
        protected void WDSF_Insert(string szRIN, string NewId)
        {
            OdbcCommand comm = new OdbcCommand("SELECT idWDSF FROM _pelvito.subscribers WHERE widno=" + szRIN, GetOpenCon());
            try
            {
                OdbcDataReader rdr = comm.ExecuteReader();

                if (rdr.Read() && rdr.IsDBNull(0))
                {
                    rdr.Close();
                    comm.CommandText = "UPDATE _pelvito.subscribers SET idWDSF=? WHERE widno=" + szRIN;
                    comm.Parameters.AddWithValue("@id", NewId);
                    comm.ExecuteNonQuery();
                }
            }
            catch
            {
            }

        }

        /// <summary>
        /// Same rule for idAAU.
        /// </summary>
        protected void AAU_Insert(string szRIN, string NewId)
        {
            OdbcCommand comm = new OdbcCommand("SELECT idAAU FROM _pelvito.subscribers WHERE widno=" + szRIN, GetOpenCon());
            try
            {
                OdbcDataReader rdr = comm.ExecuteReader();

                if (rdr.Read() && rdr.IsDBNull(0))
                {
                    rdr.Close();
                    comm.CommandText = "UPDATE _pelvito.subscribers SET idAAU=? WHERE widno=" + szRIN;
                    comm.Parameters.AddWithValue("@id", NewId);
                    comm.ExecuteNonQuery();
                }
            }
            catch
            {
            }

        }

        /// <summary>
        /// With the membership row shown and more than three characters typed, stores the number
        /// under type "1", "2" or "3"; other values do nothing.
        /// </summary>
        protected void btnUpdMemb_Click(object sender, EventArgs e)
        {
            if (this.RowUpdateMemb.Visible && this.txtMembNo.Text.Length > 3)
            {
                string szRIN = this.edCidNo.Text;
                string idDance = this.lstMembType.SelectedValue;
                switch (idDance)
                {
                    case "1":
                        USAD_Insert(szRIN, txtMembNo.Text);
                        return;
                    case "2":
                        WDSF_Insert(szRIN, txtMembNo.Text);
                        return;
                    case "3":
                        AAU_Insert(szRIN, txtMembNo.Text);
                        return;
                    default:
                        break;
                }
            }
        }
    }
}
