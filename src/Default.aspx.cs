/*
 * Serves the login page. On load it shows the build time, turns a Warn query value into a message
 * naming the refused privilege, and on first load fills the destination list and the remembered
 * username. On login it looks up the event in the shared database to read its flags and title. It
 * then either accepts a master login or checks the user's password against that event's own login
 * table. A successful login runs ProcessMgrLogin, which writes the event, user, privilege string
 * and title into response cookies, and then redirects to the page chosen in gotopage.
 */
using System;
using System.Data;
using System.Linq;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Xml.Linq;
using System.Collections.Generic;
using System.Web.SessionState;
using RestSharp;
using System.Data.Odbc;

using Newtonsoft.Json;
using PELVITOLib;


namespace Onsite_Server
{
    public partial class Default : System.Web.UI.Page
    {
        /// <summary>
        /// Per-request values that OnLogin sets and ProcessMgrLogin reads when it writes cookies. A
        /// new page instance is built for each request, so these values don't carry over between
        /// requests.
        /// </summary>
        String pwd1 = "";
        String EventID = "";
        String UserID = "";
        String szPriv = "";
        String szTitle = "";
        String szLock = "";

        protected void Page_Load(object sender, EventArgs e)
        {
            // Login state travels in cookies, so a session that doesn't use cookies is sent to a
            // notice page.
            if (Session.CookieMode != HttpCookieMode.UseCookies)
                Response.Redirect("cookiesoff.htm");

            warningrow.Visible = false;
            DateTime sv = Global.RetrieveLinkerTimestamp();
            versiontext.InnerHtml = "Last Updated: " + sv.ToShortDateString() + " " + sv.ToShortTimeString();

            if (Request.QueryString["Warn"] != null)
            {
                warningrow.Visible = true;
                // Warn holds a privilege flag value, and int.Parse throws on a non-numeric value.
                // For example, Warn equal to loginPriv.fReg shows Registrar, and a value that
                // matches no flag shows Other.
                int lidreason = int.Parse(Request.QueryString["Warn"].ToString());
                String strreason = "";

                if (lidreason == loginPriv.fBuild)
                    strreason = "Event Build";
                else if (lidreason == loginPriv.fChair)
                    strreason = "Chairman";
                else if (lidreason == loginPriv.fChecks)
                    strreason = "Check Writing";
                else if (lidreason == loginPriv.fEmail)
                    strreason = "Email";
                else if (lidreason == loginPriv.fEmCee)
                    strreason = "Emcee";
                else if (lidreason == loginPriv.fFinance)
                    strreason = "Financial";
                else if (lidreason == loginPriv.fOfficials)
                    strreason = "Officials";
                else if (lidreason == loginPriv.fReg)
                    strreason = "Registrar";
                else if (lidreason == loginPriv.fReports)
                    strreason = "Reports";
                else if (lidreason == loginPriv.fSched)
                    strreason = "Schedule";
                else if (lidreason == loginPriv.fScrut)
                    strreason = "Scrutineer";
                else if (lidreason == loginPriv.fSetup)
                    strreason = "Setup";
                else if (lidreason == loginPriv.fTicket)
                    strreason = "Ticket Build";
                else
                    strreason = "Other";

                warningtext.InnerHtml =
                        "This login does not have access to "
                        + strreason + " Page<br>Session may have timed out, or login doesn't provide access";
            }

            // Items are added only on the first load, not on postback.
            if (!Page.IsPostBack)
            {
                gotopage.Items.Add(new ListItem("f) Initial Setup", "Setup"));
                gotopage.Items.Add(new ListItem("g) Packages", "Package"));
                gotopage.Items.Add(new ListItem("i) Emcee", "emcee"));
                gotopage.Items.Add(new ListItem("j) Music", "music"));
                gotopage.Items.Add(new ListItem("k) On Deck", "ondeck"));
                gotopage.Items.Add(new ListItem("l) Display", "display"));
                gotopage.Items.Add(new ListItem("n) Onsite Tools", "startup"));

                if (HttpContext.Current.Request.Url.AbsoluteUri.Contains("danceos"))
                {
                    Image1.ImageUrl = "danceos.jpg";
                    phNotice.Visible = false;
                }
                if (HttpContext.Current.Request.Url.Host == "demo.example")
                {
                    edUsername.Text = "SampleUser";
                    edPwd1.Text = "SamplePwd";
                    edPwd1.TextMode = TextBoxMode.SingleLine;
                }
                // The password goes into the value attribute because a password-mode TextBox does
                // not render its Text.
                if (Request.Cookies["UserID"] != null)
                    edUsername.Text = Request.Cookies["UserID"].Value;
                if (Request.Cookies["pwd1"] != null)
                    edPwd1.Attributes.Add("value", Request.Cookies["pwd1"].Value);

                // This clears only the outgoing cookie collection; the request cookies read above
                // are unchanged.
                Response.Cookies.Clear();
                // The is value selects an entry by index, so it must fall within the seven items
                // added above or the setter throws.
                if (Request.QueryString["is"] != null)
                    gotopage.SelectedIndex = int.Parse(Request.QueryString["is"]);
            }
        }


        public void OnLogin(object sender, EventArgs e)
        {
            long fFlags = 0;

            // clear access cookies
            Response.Cookies["O2CMTixSel"].Value = null;
            Response.Cookies["O2CMEventSel"].Value = null;

            // The event ID comes from Global, not from the form.
            EventID = Global.szEvt();

            // The startup destination is opened without any login check.
            if (gotopage.SelectedValue == "startup")
                Response.Redirect(gotopage.SelectedValue);
            else
            {
                UserID = edUsername.Text;

                // The password is read from the raw form post, and a missing field becomes an
                // empty string.
                pwd1 = Request.Form["edPwd1"] ?? "";

                Response.Cookies.Clear();
                OdbcDataReader odr;
                OdbcCommand odb = new OdbcCommand("", Global.conBase());
                odb.Connection.Open();
                odb.Connection.ChangeDatabase("_pelvito");
                // ODBC binds parameters by position at each ?, so the parameter name is not used
                // for matching.
                odb.CommandText = "SELECT szid, fflags, szTitle FROM gdbevent WHERE szid=?";
                odb.Parameters.AddWithValue("@szid", EventID);
                odr = odb.ExecuteReader();

                if (odr.Read())
                {
                    fFlags = odr.GetInt64(1);
                    szTitle = odr.GetString(2);
                    odr.Close();
                    // szLock is 1 when the event's fLock bit is set, else 0.
                    szLock = ((fFlags & (long)fWebState.fLock) == 0) ? "0" : "1";

                    // A master login skips the per-event password check and gets the same
                    // privilege string as a full admin. Response.Redirect ends the request, so the
                    // code below does not run in that case.
                    if (PELVITOLogin.fMasterLogin(UserID, pwd1))
                    {
                        // MSO Machine Access
                        szPriv = EventID + "0xFFFF";
                        ProcessMgrLogin(fFlags);
                        Global.SetCookie("SuperUser", "1");
                        Response.Redirect(gotopage.SelectedValue);
                    }

                    // Each event has its own database, named by the event ID, that holds its
                    // dblogin table. The parameters are cleared so the earlier szid value is not
                    // bound as well.
                    odb.Connection.ChangeDatabase(EventID);
                    // hex(priv) returns the privilege bits as a hex string, so they can be
                    // appended after 0x.
                    odb.CommandText = "SELECT szpwd, hex(priv) FROM dblogin WHERE szuser=?";
                    odb.Parameters.Clear();
                    odb.Parameters.AddWithValue("@szuser", UserID);
                    odr = odb.ExecuteReader();

                    if (odr.Read())
                    {
                        String szDbPwd = odr.GetString(0);

                        // The stored password is decrypted only when the user ID is an email
                        // address; otherwise it is compared as stored.
                        if (Global.IsValidEmail(UserID))
                            szDbPwd = PELVITOEncrypt.Decrypt(szDbPwd, 5);

                        if (szDbPwd.CompareTo(pwd1) == 0)
                        {
                            szPriv = odr.GetString(1);

                            // For example, EventID abc with hex priv 1A gives abc0x1A, while a
                            // stored value of exactly 1 gives abc0xFFFF.
                            if (szPriv.CompareTo("1") == 0)	//allow privilege admin all access
                                szPriv = EventID + "0xFFFF";
                            else
                                szPriv = EventID + "0x" + szPriv;

                            ProcessMgrLogin(fFlags);
                            Response.Redirect(gotopage.SelectedValue);
                        }
                        else
                            Response.Write("Password is not correct");
                    }
                    else
                        Response.Write("Username is not recognized");
                }
                else
                    Response.Write("Event ID is not recognized");

                // Reached only when no redirect happened, that is, after one of the error messages
                // was written.
                odr.Close();
                odb.Connection.Close();
            }
        }

        /// <summary>
        /// Writes the login result into response cookies for later pages. It must run after
        /// EventID, UserID, szPriv and szTitle have been set.
        /// </summary>
        void ProcessMgrLogin(long fFlags)
        {
            // Clearing first drops anything already queued in the response before the login
            // cookies are written.
            Response.Cookies.Clear();

            Response.Cookies.Remove("ChairID");
            Response.Cookies.Remove("ScrutID");

            Response.Cookies["EventID"].Value = EventID;
            Response.Cookies["UserID"].Value = UserID;
            // Expiring pwd1 in the past makes the browser delete any password cookie saved
            // earlier.
            Response.Cookies["pwd1"].Expires = DateTime.Now.AddDays(-1);  // the password is not kept in the browser
            Response.Cookies["Priv"].Value = szPriv;
            Response.Cookies["szTitle"].Value = szTitle;

            // A manager login starts with no account or participant selected, with each of these
            // set to 0, and with Manage set to 1.
            Response.Cookies["AcctID"].Value = "0";
            Response.Cookies["lidLead"].Value = "0";
            Response.Cookies["lidFollow"].Value = "0";
            Response.Cookies["fSchoolReqd"].Value = "0";
            Response.Cookies["fSingleParticipant"].Value = "0";

            Response.Cookies["Manage"].Value = "1";

            // TixOnly, ChairID and ScrutID are written through Global.SetCookie rather than
            // directly on the response collection.
            Global.SetCookie("TixOnly", "0");
            Response.Cookies["ShowPrice"].Value = "1";

            Global.SetCookie("ChairID", "");
            Global.SetCookie("ScrutID", "");
        }
    }
}
