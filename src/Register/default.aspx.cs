/*
 * Runs the registration and login page for one event, named by the event query value. On a first
 * visit it clears and resets the session cookies, then reads the event's title, organizer email
 * and header setting to brand the page. Sign-up stores an unconfirmed account and emails a
 * confirmation link. Login checks the event's closed flag, the account and the password, writes
 * the cookies read later and sends the user to the registration form. Every handler reports
 * problems through warningtext and shows warningrow only when that text is not empty.
 */
using System;


using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Net.Mail;
using System.Text;
using PELVITOLib;
using System.Data.Odbc;

namespace Onsite_Server.Register
{
    public partial class Default : System.Web.UI.Page
    {
        /************************************************************************
        * Page_Load()
        ************************************************************************/
        protected void Page_Load(object sender, EventArgs e)
        {
            // Response.Redirect ends the response here, so nothing below runs when the session
            // does not use cookies.
            if (Session.CookieMode != HttpCookieMode.UseCookies)
            {
                Response.Redirect("cookiesoff.htm");
            }
            // Each request starts with the warning hidden and empty; the handlers turn it back on
            // only if they set text.
            warningrow.Visible = false;
            warningtext.InnerText = "";

            if (!IsPostBack)
            {
                // Fresh visit, need to clear all out 
                clearCookies();
                Response.Cookies["szTitle"].Value = "";
                // Requests whose URL contains this text get a different logo and hide the NewSpot
                // control; all others get the default logo.
                if (HttpContext.Current.Request.Url.AbsoluteUri.Contains("garratix"))
                {
                    Image1.ImageUrl = "garratix.jpg";
                    NewSpot.Visible = false;
                }
                else
                    Image1.ImageUrl = "o2cmlogo.jpg";

                // A missing event value, or one shorter than 3 characters, disables login and
                // stops before any database work.
                if ((Request.QueryString["event"] == null) || (Request.QueryString["event"].Length < 3))
                {
                    btnLogin.Enabled = false;
                    szTitle.Text = "Invalid Event Reference";
                    return;
                }
                // Only the text before the first comma is kept as the event id, so "abc,2" becomes
                // "abc".
                edEventid.Value = Request.QueryString["event"].Split(new char[] { ',' })[0];

                OdbcCommand cmdEvent = new OdbcCommand("", Global.conEvent());

                cmdEvent.Connection.Open();
                // gdbevent lives in the _pelvito database, so the connection switches there before
                // querying.
                cmdEvent.Connection.ChangeDatabase("_pelvito");
                cmdEvent.CommandText = "SELECT szTitle, szemail, szTitleClr FROM gdbevent WHERE szid=?";
                // ODBC binds "?" placeholders by position, so the order in which parameters are
                // added matters, not their names.
                cmdEvent.Parameters.AddWithValue("@event", edEventid.Value);
                OdbcDataReader rs = cmdEvent.ExecuteReader();

                if (rs.Read())
                {
                    // One value is written both to the szTitle cookie and to the title label.
                    Response.Cookies["szTitle"].Value = szTitle.Text = rs.GetString(0);
                    // The mailto link's subject is built from the event title and the id, for
                    // example "Spring Ball (abc)".
                    OrgEmail.NavigateUrl = "mailto:" + rs.GetString(1) + "?subject=" + rs.GetString(0) +
                        " (" + edEventid.Value + ")";
                    string szClr = rs.GetString(2);

                    // szTitleClr has three cases. An http or https URL replaces the title text
                    // with that image. The exact value "none" hides the whole title bar. Any other
                    // value leaves the text title showing.
                    if (ValidUrl(szClr))
                    {
                        szTitle.Visible = false;
                        imgHeader.Visible = true;
                        imgHeader.ImageUrl = szClr;
                    }
                    else
                        if (szClr.CompareTo("none") == 0)
                        TitleBar.Visible = false;
                }
                else
                {
                    warningtext.InnerText = "Event does not exist or EventID is invalid";
                    warningrow.Visible = true;
                }
                rs.Close();
                cmdEvent.Connection.Close();
            }
        }
        private bool ValidUrl(string url)
        {
            Uri uriResult;
            bool result = Uri.TryCreate(url, UriKind.Absolute, out uriResult)
                && (uriResult.Scheme == Uri.UriSchemeHttp || uriResult.Scheme == Uri.UriSchemeHttps);
            return result;
        }
        private void clearCookies()
        {
            // Cookies already added to this response are dropped first, so the defaults below
            // replace them rather than adding to them.
            Response.Cookies.Clear();
            Response.Cookies["EventID"].Value = edEventid.Value;
            // EventID, UserID and AcctID get a 30-minute expiry. The cookies below have no expiry
            // set, which makes them browser-session cookies.
            Response.Cookies["EventID"].Expires = DateTime.Now.Add(new TimeSpan(0, 0, 30, 0, 0));
            Response.Cookies["UserID"].Value = "";
            Response.Cookies["UserID"].Expires = DateTime.Now.Add(new TimeSpan(0, 0, 30, 0, 0));
            Response.Cookies["AcctID"].Value = "0";
            Response.Cookies["AcctID"].Expires = DateTime.Now.Add(new TimeSpan(0, 0, 30, 0, 0));
            Response.Cookies["O2CMTixSel"].Value = null;
            Response.Cookies["O2CMEventSel"].Value = null;
            Response.Cookies["lidLead"].Value = "0";
            Response.Cookies["lidFollow"].Value = "0";
            Response.Cookies["fSingleParticipant"].Value = "0";
            Response.Cookies["Manage"].Value = "0";
            Response.Cookies["ShowPrice"].Value = "1";
            Global.SetCookie("TixOnly", "0");
            Response.Cookies["Locked"].Value = "0";
            Response.Cookies["fSchoolReqd"].Value = "0";
        }
        /// <summary>
        /// The account is not created directly. A pending row goes into toconfirm, and the
        /// confirmation email carries the key that ties the link to that row.
        /// </summary>
        public void NewAccount(object sender, EventArgs e)
        {
            warningtext.InnerText = "";
            if (Global.IsValidEmail(NewEmail.Text))
            {
                // The email is lowercased before both the lookup and the insert, so the pending
                // row and the existing-account check use the same form.
                string szUser = NewEmail.Text.ToLower();
                string szPass = NewPwd1.Text;
                // Format "d" begins with 8 hex digits before the first hyphen, so a GUID
                // "3f2504e0-4f89-…" gives the key "3f2504e0".
                string szValidate = System.Guid.NewGuid().ToString("d").Substring(0, 8);
                string szLast = Global.szAsciiOnly(edLast.Text);
                string szFirst = Global.szAsciiOnly(edFirst.Text);
                OdbcCommand cmdLib = new OdbcCommand("SELECT * FROM _pelvito.gdbacct WHERE szEmail=? ",
                    new OdbcConnection(Global.szDbConnect() + "; DATABASE=_pelvito"));
                cmdLib.Parameters.AddWithValue("@email", szUser);
                cmdLib.Connection.Open();
                OdbcDataReader rs = cmdLib.ExecuteReader();
                // Any existing gdbacct row with this email stops sign-up; only the warning is set.
                if (rs.Read())
                {
                    warningtext.InnerText = "Account already exists. Please request password.";
                    rs.Close();
                }
                else
                {
                    rs.Close();
                    // INSERT IGNORE skips a row that would break a unique key and reports 0
                    // affected rows, which the next check treats as a failure.
                    cmdLib.CommandText = "INSERT IGNORE INTO toconfirm " +
                    "(szEmail, szPwd, szValidate, szFirst, szLast, szSchool) VALUES " +
                    "(?,?,?,?,?,'---') ";
                    cmdLib.Parameters.Clear();
                    cmdLib.Parameters.AddWithValue("@email", szUser);
                    cmdLib.Parameters.AddWithValue("@pwd", szPass);
                    cmdLib.Parameters.AddWithValue("@validate", szValidate);
                    cmdLib.Parameters.AddWithValue("@first", szFirst);
                    cmdLib.Parameters.AddWithValue("@last", szLast);

                    if (cmdLib.ExecuteNonQuery() == 0)
                    {
                        warningtext.InnerText = "Error recording new account. Please try again.";
                    }
                    else
                    {
                        // The new row's unq is read back by email plus key and passed to
                        // EmailConfirm for inclusion in the message.
                        cmdLib.CommandText =
                            "select unq from toconfirm where szEmail=? and szValidate=?";
                        cmdLib.Parameters.Clear();
                        cmdLib.Parameters.AddWithValue("@email", szUser);
                        cmdLib.Parameters.AddWithValue("@validate", szValidate);
                        EmailConfirm(szUser, szFirst + " " + szLast, szValidate, cmdLib.ExecuteScalar().ToString());

                        warningtext.InnerText =
                            "Check your email from 'support@eventreg.example' for a confirmation link. Once you have confirmed you are real, you can log in. " +
                            "\nPlease check junk or spam folders. You should recieve the email within 24 hours.";

                        // The login fields are filled with the new email and password.
                        edUsername.Text = szUser;
                        edPwd1.Text = szPass;
                    }
                }
            }
            else
            {
                warningtext.InnerText = "Email is  incorrect format.";
            }
            if (warningtext.InnerText.Length != 0)
                warningrow.Visible=true;                
        }
        public void OnLogin(object sender, EventArgs e)
        {
            // The password is read from the raw form post and becomes "" if the field is absent.
            // An empty password later triggers the password email instead of a login.
            string szPass = Request.Form["edPwd1"] ?? "";
            OdbcDataReader rs;
            // All session cookies are reset before each attempt, so a failed login leaves no
            // earlier user or account values behind.
            clearCookies();

            warningrow.Visible = false;
            warningtext.InnerText = "";
            // The host is uppercased before the check, so any host containing "tickets." in any
            // case sets TixOnly to "1" after the reset.
            if (HttpContext.Current.Request.Url.Host.ToUpper().Contains("TICKETS."))
                Global.SetCookie("TixOnly", "1");
            OdbcCommand cmdEvent = new OdbcCommand("", Global.conEvent());

            cmdEvent.Connection.Open();
            cmdEvent.Connection.ChangeDatabase("_pelvito");
            cmdEvent.CommandText = "SELECT fflags FROM gdbevent WHERE szid=?";
            cmdEvent.Parameters.AddWithValue("@event", edEventid.Value);
            rs = cmdEvent.ExecuteReader();
            if (rs.Read())
            {
                // fflags bit 0x0800 is read as the event's closed flag.
                bool fClosed = (rs.GetInt64(0) & 0x0800) != 0;
                rs.Close();
                // After this switch, unqualified tables such as dbacct resolve in the database
                // named by the event id, while gdbacct stays qualified with _pelvito.
                cmdEvent.Connection.ChangeDatabase(edEventid.Value);

                if (!fClosed)
                {
                    cmdEvent.CommandText = "SELECT szpwd, lacctid " +
                        "FROM _pelvito.gdbacct WHERE szemail=?";
                }
                else // if is closed, lets see if email address was ever invited here
                {
                    // For a closed event, the join keeps only accounts whose lacctid also has a
                    // row in this event's dbacct.
                    cmdEvent.CommandText = "SELECT ga.szpwd, ga.lacctid " +
                        " FROM _pelvito.gdbacct AS ga, dbacct AS la" +
                        " WHERE ga.lacctid=la.lacctid AND ga.szemail=?";
                }
                cmdEvent.Parameters.Clear();
                cmdEvent.Parameters.AddWithValue("@email", edUsername.Text);
                rs = cmdEvent.ExecuteReader();
                if (rs.Read())
                {
                    string szDbPass = rs.GetString(0);
                    // A login succeeds only when the stored password equals the typed one exactly.
                    if (szDbPass.CompareTo(szPass) == 0)
                    {
                        Response.Cookies["EventID"].Value = edEventid.Value;
                        Response.Cookies["UserID"].Value = edUsername.Text;
                        // lacctid is turned into text by concatenating it with "".
                        Response.Cookies["AcctID"].Value = rs.GetInt64(1) + "";
                        rs.Close();
                        // One gdblogin row is recorded per successful login, with the user and the
                        // event.
                        cmdEvent.CommandText = "INSERT INTO _pelvito.gdblogin (szUser, szEvent) VALUES (?,?)";
                        cmdEvent.Parameters.Clear();
                        cmdEvent.Parameters.AddWithValue("@user", edUsername.Text);
                        cmdEvent.Parameters.AddWithValue("@event", edEventid.Value);
                        cmdEvent.ExecuteNonQuery();

                        // ProcessLogin redirects, which ends the request here.
                        ProcessLogin();
                    }
                    else if (szPass.CompareTo("") == 0) // email the password
                    {
                        EmailPass(edUsername.Text, szDbPass);
                        warningtext.InnerText = "Your existing password is being emailed to: " + edUsername.Text;
                    }
                    else
                        warningtext.InnerText = "Password is not correct";
                    rs.Close();
                }
                else
                {
                    rs.Close();
                    if (fClosed)
                        warningtext.InnerText += "Username '" + edUsername.Text +
                    "' is not allowed access in this closed event, contact the organizer for more information";
                    else
                      warningtext.InnerText += "Username '" + edUsername.Text + "' was not found.";
                }
            }
            else
                warningtext.InnerText = "Event ID is not recognized";
            rs.Close();
            cmdEvent.Connection.Close();

            // Every failure branch above sets text, so the warning row appears for any outcome
            // that did not redirect.
            if (warningtext.InnerText.Length > 0)
                warningrow.Visible = true;

        }
        /************************************************************************
        * EmailPass()
        ************************************************************************/
        protected void EmailPass(string szUser, string szPass)
        {
            string szEmailBody;
            // The email address serves both as the greeting name and as the recipient.
            szEmailBody = "Hello " + szUser + "\n\n" +
                          "As per your request, you are receiving the password " +
                          "associated with " + szUser + " which is: " + szPass + "\n\n" +
                          "For your security, it is reccomended that you log in immediately " +
                          "and change your password.\n\nThis email is not monitored. For support, contact support@eventreg.example";

            MailMessage mail = new MailMessage("mailer@eventreg.example", szUser, "Your Request from EventReg", szEmailBody)
            {
                IsBodyHtml = true
            };
            // Sending is left to the SMTP client that PELVITOMail provides. A send failure
            // surfaces as an exception from Send.
            SmtpClient client = PELVITOMail.GetClientGMail();
            client.Send(mail);
        }
        /************************************************************************
        * EmailConfirm()
        ************************************************************************/
        protected void EmailConfirm(string szUser, string szName, string szValidate, string szUnq)
        {
            string szEmailBody;

            // The link passes the key as ky and the email as em. The pending row's unq is appended
            // at the end as "ID:".
            szEmailBody =
"<div style='font-family:Arial,san-serif; font-size:10pt'>" +
"<div style='text-align:left'> <img alt='EventReg Logo' src='https://admin.eventreg.example/logo.jpg' width='160' height='88'/></div>" +
"Thank you " + szName + " for registering with EventReg<br /><br />" +
"You recently created a new registration account at register.eventreg.example.<br />" +
"Please click the following link to confirm your registration.<br />" +
"<a href='https://admin.eventreg.example/confirm.aspx?ky=" + szValidate + "&em=" + szUser + "'>Click to Confirm your EventReg Registration account</a><br>" +
"<br>This email is not monitored. For support, contact support@eventreg.example<br>" +
"ID:" + szUnq;
            MailMessage mail = new MailMessage("mailer@eventreg.example", szUser, "Your Request from EventReg", szEmailBody)
            {
                IsBodyHtml = true
            };
            SmtpClient client = PELVITOMail.GetClientGMail();
            client.Send(mail);
        }
        /************************************************************************
        * ProcessLogin()
        ************************************************************************/
        protected void ProcessLogin()
        {
            // This path is relative to the Register folder, so it leads to the sibling
            // Registration folder.
            Response.Redirect("../Registration/regform2.aspx");
        }
    }
}
