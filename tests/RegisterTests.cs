using System.Net;
using System.Text.RegularExpressions;
using Xunit;

namespace Onsite.Tests;

/// <summary>Competitor accounts (Register/*) and the registrar's desk (Registrar/*).</summary>
public class RegisterTests : IClassFixture<FreshDatabase>
{
    /// <summary>
    /// This address is the gdbacct email and also the username that LogIn posts, so it must belong
    /// to account 6001 alone.
    /// </summary>
    const string Email = "ann6001@example.com";
    /// <summary>
    /// MLead is seeded with a future expiry and a USA Dance id, and MFollow with an old expiry and
    /// a NULL id. The lapsed-membership test depends on that split.
    /// </summary>
    const long Lead = 6001, Follow = 6002, MLead = 100006001, MFollow = 100006002;   // membership ids are >= 100000000

    // account 6001 (login ann6001/pw6001) owning a couple, two competitors with memberships, and two
    // dances of division/age/skill 0xE6 in session 6
    static void Setup()
    {
        // The first block writes through an explicit ODBC connection to the "_pelvito" database,
        // while the rest goes through Db.Exec on the default database.
        using (var c = Db.Open("_pelvito"))
        {
            // Each insert is preceded by a delete, so reruns never hit duplicate keys. Deleting by
            // email as well keeps Email unique, so the login resolves to 6001.
            Run(c, "DELETE FROM gdbacct WHERE lacctid=6001 OR szEmail=?", Email);
            Run(c, "INSERT INTO gdbacct (lacctid, szFirst, szLast, szEmail, szPwd) VALUES (6001,'Ann','Reg',?,'pw6001')", Email);
            Run(c, "DELETE FROM subscribers WHERE widno IN (?,?)", MLead, MFollow);
            Run(c, "INSERT INTO subscribers (widno, szFirst, szLast, idUSADance, deUSADance) VALUES (?,'Max','Memb6','11','2099-12-31'),(?,'Eve','Expired6',NULL,'1999-01-01')", MLead, MFollow);
        }
        Db.Exec("INSERT IGNORE INTO mpbid_div (bid, szlabel) VALUES (0xE6,'Div6')");
        Db.Exec("UPDATE mpbid_div SET fHidden=0, fMembReq=3 WHERE bid=0xE6");
        Db.Exec("INSERT IGNORE INTO mpbid_age (bid, szlabel) VALUES (0xE6,'Age6')");
        Db.Exec("UPDATE mpbid_age SET wmin=0 WHERE bid=0xE6");
        Db.Exec("INSERT IGNORE INTO mpbid_skl (bid, szlabel) VALUES (0xE6,'Skl6')");
        Db.Exec("DELETE FROM dbacct WHERE lacctid BETWEEN 6001 AND 6009");
        Db.Exec("INSERT INTO dbacct (lacctid, szfirst, szlast) VALUES (6001,'Ann','Reg')");
        Db.Exec("DELETE FROM dbcomp WHERE lidno BETWEEN 6001 AND 6009 OR lidno IN (?,?)", MLead, MFollow);
        Db.Exec("INSERT INTO dbcomp (lidno, lcown, szFirst, szLast) VALUES (6001,6001,'Al','Lead6'),(6002,6001,'Fay','Follow6'),(?,6001,'Max','Memb6'),(?,6001,'Eve','Expired6')", MLead, MFollow);
        // uidht>>8=0xE6E6E6 matches every id from 0xE6E6E600 to 0xE6E6E6FF. That covers the three
        // seeded heats and the 0xE6E6E681 solo heat that a test creates.
        Db.Exec("DELETE FROM dbentry WHERE leown BETWEEN 6001 AND 6009 OR uidht>>8=0xE6E6E6");
        Db.Exec("DELETE FROM dbheat WHERE uidheat>>8=0xE6E6E6");
        // Heat 01 costs 25, heat 02 costs 30 and the 80 solo template costs 50. All three are in
        // session 6, with heat numbers 61 to 63.
        Db.Exec("INSERT INTO dbheat (uidheat, szdances, wfees, wdefses, wcurses, wheatno, frun) VALUES (0xE6E6E601,'W',25,6,6,61,1),(0xE6E6E602,'T',30,6,6,62,1),(0xE6E6E680,'Solo',50,6,6,63,1)");
        Db.Exec("DELETE FROM dbpayment WHERE lpown BETWEEN 6001 AND 6009");
        Db.Exec("DELETE FROM dbsale WHERE lsown BETWEEN 6001 AND 6009");
    }

    /// <summary>
    /// ODBC parameters are positional, so the "?" name is ignored and args must appear in the same
    /// order as the placeholders in sql.
    /// </summary>
    static void Run(System.Data.Odbc.OdbcConnection c, string sql, params object[] args)
    {
        using var cmd = new System.Data.Odbc.OdbcCommand(sql, c);
        foreach (var a in args) cmd.Parameters.AddWithValue("?", a);
        cmd.ExecuteNonQuery();
    }

    /// <summary>
    /// Opens the login page for event 'dem' before posting to it. A wrong or empty password is
    /// passed in by the refusal and mail tests.
    /// </summary>
    static Browser LogIn(string password = "pw6001")
    {
        var b = new Browser();
        b.Get("Register/default.aspx?event=dem");
        b.Post(("edUsername", Email), ("edPwd1", password), ("btnLogin", "Login"));
        return b;
    }

    /// <summary>
    /// Logs in through Browser.Login as "Setup" and lands on the registrar desk. The desk test
    /// shows that this sets the Manage cookie to 1.
    /// </summary>
    static Browser Staff()
    {
        var b = new Browser();
        b.Login("Setup");
        b.Get("Registrar/");
        return b;
    }

    /// <summary>
    /// Finds the element whose id and name both equal id and returns its decoded value attribute.
    /// It returns "" when the value is absent or no such element exists; for example,
    /// value="a&amp;amp;b" gives "a&amp;b".
    /// </summary>
    static string Field(Browser b, string id) => WebUtility.HtmlDecode(Regex.Match(b.Html, "id=\"" + id + "\" name=\"" + id + "\"(?: value=\"([^\"]*)\")?").Groups[1].Value);
    /// <summary>
    /// Returns the decoded text up to the first '&lt;' after the warningtext element, or "" when
    /// the page has none.
    /// </summary>
    static string Warning(Browser b) => WebUtility.HtmlDecode(Regex.Match(b.Html, "id=\"warningtext\">([^<]*)").Groups[1].Value);
    /// <summary>
    /// Converts the scalar result to a long; a null result becomes 0.
    /// </summary>
    static long Count(string sql, params object[] args) => Convert.ToInt64(Db.Scalar(sql, args));

    /// <summary>
    /// Reads the .eml files newest first and returns the first one addressed to addr, so a rerun
    /// sees its latest mail. It returns "" when nothing matches.
    /// </summary>
    static string MailTo(string addr)
    {
        var f = new DirectoryInfo(Folders.Mail).GetFiles("*.eml")
            .OrderByDescending(x => x.LastWriteTimeUtc).Select(x => File.ReadAllText(x.FullName))
            .FirstOrDefault(t => t.Contains("To: " + addr));
        return f ?? "";
    }

    [Fact]
    public void LoginPageShowsTheEventsTitleOrganiserAndPicture()
    {
        using (var c = Db.Open("_pelvito"))
        {
            // Event e61 has a picture URL in szTitleClr, while e62 has an empty one.
            Run(c, "DELETE FROM gdbevent WHERE szid IN ('e61','e62')");
            Run(c, "INSERT INTO gdbevent (szid, szTitle, szEmail, szTitleClr) VALUES ('e61','Ball Six','org6@example.com','https://pics.example/six.jpg'),('e62','Plain Six','org6@example.com','')");
        }
        var b = new Browser();
        // The ",x" suffix shows that only the part before the comma is taken as the event id.
        b.Get("Register/default.aspx?event=e62,x");
        Assert.Contains(">Plain Six</span>", b.Html);
        Assert.Contains("href=\"mailto:org6@example.com?subject=Plain Six (e62)\"", b.Html);
        b.Get("Register/default.aspx?event=e61");
        Assert.Contains("src=\"https://pics.example/six.jpg\"", b.Html);
        // When a picture is set, it replaces the title span.
        Assert.DoesNotContain("Ball Six</span>", b.Html);

        // An unknown id gives a warning. With no event parameter at all, the page shows an error
        // and disables the login button.
        b.Get("Register/default.aspx?event=zz9");
        Assert.Equal("Event does not exist or EventID is invalid", Warning(b));
        b.Get("Register/default.aspx");
        Assert.Contains("Invalid Event Reference", b.Html);
        Assert.Matches("name=\"btnLogin\"[^>]*disabled", b.Html);
    }

    [Fact]
    public void AccountLoginOpensTheAccountPage()
    {
        Setup();
        // Clearing earlier login records makes the count below exactly 1.
        Db.Exec("DELETE FROM _pelvito.gdblogin WHERE szUser=?", Email);
        var b = LogIn();
        // A successful login redirects to regform2. AcctID carries the account id, and Manage is 0
        // for a competitor login.
        Assert.Equal("/Registration/regform2.aspx", b.Url.AbsolutePath);
        Assert.Equal(HttpStatusCode.OK, b.Status);
        Assert.Equal("6001", b.Cookie("AcctID"));
        Assert.Equal("0", b.Cookie("Manage"));
        Assert.Equal(1L, Count("SELECT count(*) FROM _pelvito.gdblogin WHERE szUser=? AND szEvent='dem'", Email));
    }

    [Fact]
    public void LoginRefusesAWrongPasswordOrAnUnknownUser()
    {
        Setup();
        var b = LogIn("wrong");
        Assert.Equal("Password is not correct", Warning(b));
        // A failed login leaves the AcctID cookie at "0".
        Assert.Equal("0", b.Cookie("AcctID"));
        // After the failure the browser is still on the login page, so it can post again without
        // another Get.
        b.Post(("edUsername", "nobody6@example.com"), ("edPwd1", "x"), ("btnLogin", "Login"));
        Assert.Equal("Username 'nobody6@example.com' was not found.", Warning(b));
    }

    [Fact]
    public void EmptyPasswordMailsTheStoredOne()
    {
        Setup();
        // An empty password makes the page mail the stored one instead of logging in.
        var b = LogIn("");
        Assert.Equal("Your existing password is being emailed to: " + Email, Warning(b));
        Assert.Contains("which is: pw6001", MailTo(Email));
    }

    [Fact]
    public void NewAccountIsHeldForConfirmationAndMailed()
    {
        const string mail = "new6003@example.com";
        // Removes any pending or existing account for the address, so the create is not refused as
        // a duplicate.
        Db.Exec("DELETE FROM _pelvito.toconfirm WHERE szEmail=?", mail);
        Db.Exec("DELETE FROM _pelvito.gdbacct WHERE szEmail=?", mail);
        var b = new Browser();
        b.Get("Register/default.aspx?event=dem");
        // The address is typed with capitals, yet the lookups below use lowercase, so the stored
        // address is expected in lowercase.
        b.Post(("edFirst", "Bo"), ("edLast", "New"), ("NewEmail", "New6003@Example.com"), ("NewPwd1", "pw3"), ("btnNew", "Create Account"));
        Assert.StartsWith("Check your email", Warning(b));
        var row = Db.Rows("SELECT szValidate, szPwd, szFirst, szLast, szSchool FROM _pelvito.toconfirm WHERE szEmail=?", mail).Single();
        // szValidate is skipped because the key is generated. The rest must match the form, with
        // szSchool set to "---".
        Assert.Equal(new object[] { "pw3", "Bo", "New", "---" }, row.Skip(1));
        // The key in the mailed link must equal the stored szValidate. Opening the link moves the
        // account into gdbacct with its password.
        var link = Regex.Match(MailTo(mail), "https://admin.eventreg.example/(confirm.aspx\\?ky=[^']*)'").Groups[1].Value;
        Assert.Equal("confirm.aspx?ky=" + row[0] + "&em=" + mail, link);
        new Browser().Get(link);
        Assert.Equal("pw3", Db.Scalar("SELECT szPwd FROM _pelvito.gdbacct WHERE szEmail=?", mail));

        // The same page is reused to check the two refusals: a malformed address, and an address
        // that already has an account.
        b.Post(("NewEmail", "not-an-email"), ("btnNew", "Create Account"));
        Assert.Equal("Email is  incorrect format.", Warning(b));
        b.Post(("NewEmail", Email), ("btnNew", "Create Account"));
        Assert.Equal("Account already exists. Please request password.", Warning(b));
    }

    [Fact]
    public void EntryAddsTheCoupleToTheChosenDance()
    {
        Setup();
        var b = LogIn();
        b.Get("Register/acctEntry.aspx");
        // Choosing division 0xE6 has to fill the dance list with the seeded heats before anything
        // can be entered.
        b.PostBack("lstDiv", "", ("lstDiv", "0xE6"));
        Assert.Contains("value=\"0xE6E6E602\"", b.Html);
        // The lead and follow ids go in as one comma-joined postback argument.
        b.PostBack("btnAddEntry", Lead + "," + Follow, ("lstStyle", "0xE6E6E602"));
        Assert.Equal("1", Field(b, "fPostBack"));
        var e = Db.Rows("SELECT lidlead, lidfollow, uidgp, wfeedue, weventfee, fweb FROM dbentry WHERE uidht=0xE6E6E602 AND leown=6001").Single();
        // Both fees are 30, taken from heat 02. uidgp equals the heat id, and fweb is 1 for a web
        // entry.
        Assert.Equal(new long[] { Lead, Follow, 0xE6E6E602, 30, 30, 1 }, e.Select(Convert.ToInt64));
        Assert.Equal(1L, Count("SELECT frun FROM dbheat WHERE uidheat=0xE6E6E602"));

        // Entering the same couple again is refused. Posting "0,0" with no dance produces all
        // three messages, and the entry count stays at 1.
        b.PostBack("btnAddEntry", Lead + "," + Follow, ("lstStyle", "0xE6E6E602"));
        Assert.StartsWith("Competitor(s) already entered in:", Field(b, "szMsg"));
        b.PostBack("btnAddEntry", "0,0", ("lstStyle", null));
        Assert.Equal("Please Select/Create a Lead\nPlease Select/Create a Follow\nPlease Select an event to enter \n", Field(b, "szMsg"));
        Assert.Equal(1L, Count("SELECT count(*) FROM dbentry WHERE leown=6001"));
    }

    [Fact]
    public void SoloEntryGetsItsOwnHeatWithTheDescription()
    {
        Setup();
        var b = LogIn();
        b.Get("Register/acctEntry.aspx");
        b.PostBack("lstDiv", "", ("lstDiv", "0xE6"));
        // Choosing the 0x80 solo heat reveals the description box.
        b.PostBack("lstStyle", "2", ("lstStyle", "0xE6E6E680"));
        Assert.Contains("id=\"edSoloText\"", b.Html);
        b.PostBack("btnAddEntry", Lead + "," + Follow, ("lstStyle", "0xE6E6E680"), ("edSoloText", "Tango Show"));
        // The solo entry gets a new heat, 0xE6E6E681, that holds the description in sznotes. The
        // entry carries the template's fee of 50.
        Assert.Equal("Tango Show", Db.Scalar("SELECT sznotes FROM dbheat WHERE uidheat=0xE6E6E681"));
        Assert.Equal(50L, Count("SELECT wfeedue FROM dbentry WHERE uidht=0xE6E6E681 AND lidlead=?", Lead));
    }

    [Fact]
    public void LapsedMembershipStopsTheEntryAndTheFixPanelRecordsTheNumber()
    {
        Setup();
        var b = LogIn();
        b.Get("Register/acctEntry.aspx");
        b.PostBack("lstDiv", "", ("lstDiv", "0xE6"));
        // Division 0xE6 has fMembReq set. MFollow's lapsed membership opens the fix panel, shows
        // MLead as OK and adds no entry.
        b.PostBack("btnAddEntry", MLead + "," + MFollow, ("lstStyle", "0xE6E6E601"));
        Assert.Contains("id=\"divFixMemb\"", b.Html);
        Assert.Contains("id=\"lblFollow\">Eve<", b.Html);
        Assert.Contains("id=\"tdUSAL\">OK<", b.Html);
        Assert.Equal(0L, Count("SELECT count(*) FROM dbentry WHERE leown=6001"));

        // The number posted in the panel is written to the follow's subscribers row.
        b.Post(("txtUSAF", "4242"), ("btnUSAF", "Fix"));
        Assert.Equal("4242", Db.Scalar("SELECT idUSADance FROM _pelvito.subscribers WHERE widno=?", MFollow));
        b.Post(("btnCloseMemb", "Close"));
        Assert.DoesNotContain("id=\"divFixMemb\"", b.Html);
    }

    [Fact]
    public void StaffEntryGoesInDespiteTheMembershipWithAWarning()
    {
        Setup();
        var b = Staff();
        b.Get("Registrar/acctsel.aspx");
        // The staff user first selects account 6001 and then uses the same competitor entry page.
        b.PostBack("lstAccount", "", ("lstAccount", "6001"));
        b.Get("Register/acctEntry.aspx");
        b.PostBack("lstDiv", "", ("lstDiv", "0xE6"));
        b.PostBack("btnAddEntry", MLead + "," + MFollow, ("lstStyle", "0xE6E6E601"));
        Assert.Contains("Entry will be added", Field(b, "szMsg"));
        // The entry is added in spite of the membership, with the fcheckin value asserted here.
        Assert.Equal(3L, Count("SELECT fcheckin FROM dbentry WHERE uidht=0xE6E6E601 AND lidlead=? AND leown=6001", MLead));
    }

    [Fact]
    public void StatementShowsFeesPaymentsAndTheAmountDue()
    {
        Setup();
        // The asserts expect fees of 55 (25+30), a 10% discount line of 5 and 30 due after the 20
        // payment.
        Db.Exec("INSERT INTO dbentry (uidht, uidgp, lidlead, lidfollow, leown, weventfee, wfeedue) VALUES (0xE6E6E601,0xE6E6E601,6001,6002,6001,25,25),(0xE6E6E602,0xE6E6E602,6001,6002,6001,30,30)");
        Db.Exec("INSERT INTO dbpayment (lpown, wamount, drecieved, szdesc) VALUES (6001,20,'2026-01-01','Check 6')");
        Db.Exec("UPDATE dbacct SET wdiscount=10 WHERE lacctid=6001");
        Db.Exec("UPDATE dbcomp SET dbirthdate='1990-01-01' WHERE lidno=6001");
        Db.Exec("UPDATE mpbid_age SET wmin=19 WHERE bid=0xE6");   // Al is 10 in the event's year 2000
        var b = LogIn();
        b.Get("Register/acctreport.aspx");
        // Tags become spaces so the text can be matched across markup, which is why the patterns
        // use \s+.
        var t = Regex.Replace(b.Html, "<[^>]+>", " ");
        Assert.Matches(@"Entry Fees Total:\s+\$55", t);
        Assert.Contains("Check 6 $20.00", t);
        Assert.Matches(@"Account Discount Applied \(10%\):\s+-\$5", t);
        Assert.Matches(@"Amount Due:\s+\$30", t);
        Assert.Contains("Entered With: Fay Follow6", t);
        Assert.Contains("CHECK AGE REQ.", t);
    }

    static void TicketRows(int avail)
    {
        // Section 0 holds the cost of 40 with no seats, and section 1 holds the available seats.
        // Two seats therefore give 80, and 3 available drops to 1.
        Db.Exec("DELETE FROM dbtix WHERE szpackage='Pkg6'");
        Db.Exec("INSERT INTO dbtix (szpackage, szsectid, wsectno, szsession, fpass, wcost, cavail) VALUES ('Pkg6','Floor6',0,'6',0,40,0),('Pkg6','Floor6',1,'6',0,0,?)", avail);
    }

    /// <summary>
    /// Each list is posted in turn, and the session value is the exact option text the page offers.
    /// </summary>
    static Browser ChooseTickets(string count)
    {
        var b = LogIn();
        b.Get("Register/accttix.aspx");
        b.PostBack("lstPackage", "", ("lstPackage", "Pkg6"));
        b.PostBack("lstSeating", "", ("lstSeating", "Floor6"));
        b.PostBack("lstSession", "", ("lstSession", "0, 0, 0  1"));
        b.PostBack("lstSection", "", ("lstSection", "0"), ("SectId", "1"));
        b.PostBack("lstCount", "", ("lstCount", count));
        return b;
    }

    [Fact]
    public void TicketsAreBoughtFromTheChosenSection()
    {
        Setup();
        TicketRows(3);
        var b = ChooseTickets("2");
        Assert.Contains("id=\"lblSubtotal\">$80<", b.Html);
        b.Post(("btnAddTix", "Add"));
        Assert.Equal("1", Field(b, "fPostBack"));
        var s = Db.Rows("SELECT szpackage, szsectid, wsectno, szsession, cseats, wsubtotal FROM dbsale WHERE lsown=6001").Single();
        Assert.Equal(new object[] { "Pkg6", "Floor6", "1", "6", "2", "80" }, s.Select(x => x.ToString()));
        Assert.Equal(1L, Count("SELECT cavail FROM dbtix WHERE szpackage='Pkg6' AND wsectno=1"));
    }

    [Fact]
    public void ASoldOutSectionSaysNotEnoughSeats()
    {
        Setup();
        TicketRows(2);
        var b = ChooseTickets("2");
        // Availability is cut to 1 only after the choice is made, so the seat check has to happen
        // when Add is pressed.
        Db.Exec("UPDATE dbtix SET cavail=1 WHERE szpackage='Pkg6' AND wsectno=1");
        b.Post(("btnAddTix", "Add"));
        Assert.StartsWith("Not enough seats", Field(b, "szMsg"));
        Assert.Equal(0L, Count("SELECT count(*) FROM dbsale WHERE lsown=6001"));
    }

    [Fact]
    public void HeatSheetsListEachCompetitorsHeatsAndPlaces()
    {
        Setup();
        // One entry is seeded, and both the competitor and the registrar heat lists must render it
        // the same way.
        Db.Exec("INSERT INTO dbentry (uidht, uidgp, lidlead, lidfollow, leown) VALUES (0xE6E6E601,0xE6E6E601,6001,6002,6001)");
        foreach (var page in new[] { "Register", "Registrar" })
        {
            var b = new Browser();
            var t = Regex.Replace(b.Get(page + "/heatlist.aspx?acctno=6001"), "<[^>]+>", " ");
            // The optional "n) " group lets a numbered or unnumbered name match.
            Assert.Matches(@"Entries For:&nbsp\s+(\d+\) )?Lead6, Al - \s+Session:6.*\[61\] .* with: Follow6, Fay", t);
            Assert.Matches(@"Entries For:&nbsp\s+(\d+\) )?Follow6, Fay - ", t);
            Assert.Matches(@"with: (\d+\) )?Lead6, Al", b.Get(page + "/heatlist.aspx?lidComp=6002"));
        }
        // Places appear once the heat has the frun and wccouples values set here and fPlc=true
        // switches the page to scores.
        Db.Exec("UPDATE dbentry SET iPlace=2 WHERE uidht=0xE6E6E601 AND lidlead=6001");
        Db.Exec("UPDATE dbheat SET frun=2, wccouples=5 WHERE uidheat=0xE6E6E601");
        var p = new Browser().Get("Registrar/heatlist.aspx?lidComp=6001&fPlc=true");
        Assert.Contains("Scores For:", p);
        Assert.Matches(@"&nbsp;2</td><td>\[61\]", p);
    }

    [Fact]
    public void EntryCheckWarnsWhenAPartnerIsAlreadyInTheHeat()
    {
        Setup();
        Db.Exec("INSERT INTO dbentry (uidht, uidgp, lidlead, lidfollow, leown) VALUES (0xE6E6E601,0xE6E6E601,6001,6002,6001)");
        string Check(string lead, string follow, string heat = "0xE6E6E601")
        {
            var b = new Browser();
            b.Cookies.Add(new Cookie("lidLead", lead, "/", "127.0.0.1"));
            b.Cookies.Add(new Cookie("lidFollow", follow, "/", "127.0.0.1"));
            b.Get("Register/EntryCheck.aspx?szItem=" + heat);
            return Regex.Match(b.Html, "id=\"lblErr\">([^<]*)").Groups[1].Value;
        }
        // 6002 is the follow in the existing entry, yet it is still flagged when checked as lead,
        // so either role counts. The message lists both ids checked.
        Assert.Equal("*Lead is already entered in heat or group 6002 6005", Check("6002", "6005"));
        Assert.Equal("*Follow is already entered in heat or group 6005 6001", Check("6005", "6001"));
        // Neither competitor is in the heat, so no error text is returned.
        Assert.Equal("", Check("6005", "6006"));
        Db.Exec("UPDATE dbheat SET uidgroup=6666 WHERE uidheat IN (0xE6E6E601,0xE6E6E602)");   // grouped, schedule unlocked
        Assert.StartsWith("*Lead is already entered", Check("6002", "6005"));
        // Once the heats share a uidgroup, an entry in one heat of the group also blocks the other
        // heat.
        Assert.StartsWith("*Lead is already entered", Check("6002", "6005", "0xE6E6E602"));   // the entry in the other heat of the group
    }

    [Fact]
    public void RegistrarDeskTogglesPricesAndResetsCheckIns()
    {
        Setup();
        Db.Exec("INSERT INTO dbentry (uidht, uidgp, lidlead, lidfollow, leown, fcheckin) VALUES (0xE6E6E601,0xE6E6E601,6001,6002,6001,3)");
        Db.Exec("UPDATE dbcomp SET fcheck=1 WHERE lidno=6001");
        var b = new Browser();
        b.Get("Registrar/");
        // Without a login the desk redirects with Warn=32.
        Assert.Equal("/default.aspx?Warn=32", b.Url.PathAndQuery);
        b = Staff();
        Assert.Equal("1", b.Cookie("Manage"));
        // Unchecking chkPrice sets the ShowPrice cookie to 0.
        b.PostBack("chkPrice", "", ("chkPrice", null));
        Assert.Equal("0", b.Cookie("ShowPrice"));
        b.Post(("btnReset", "Reset all check-ins"));
        Assert.Equal(0L, Count("SELECT fcheckin FROM dbentry WHERE leown=6001"));
        Assert.Equal(0L, Count("SELECT fcheck FROM dbcomp WHERE lidno=6001"));
    }

    [Fact]
    public void RegistrarCleanUpsDropUnusedAccountsAndTidyCompetitors()
    {
        Setup();
        // Account 6002 owns no competitors, while 6003 owns one and has studio, city and a
        // lowercase state.
        Db.Exec("INSERT INTO dbacct (lacctid, szfirst, szlast, szstudioname, szcity, szstate) VALUES (6002,'Un','Used6','','',''),(6003,'Stu','Dio6','Studio Six','Reno','nv')");
        Db.Exec("INSERT INTO dbcomp (lidno, lcown, szfirst, szlast, szschool, szcity, szstate) VALUES (6003,6003,'Cy','Comp6','Old','','ca')");
        var b = Staff();
        // Clean-up 1 removes 6002 and keeps 6001 and 6003.
        b.PostBack("ListDBClean", "", ("ListDBClean", "1"));
        Assert.Equal(new long[] { 6001, 6003 }, Db.Rows("SELECT lacctid FROM dbacct WHERE lacctid BETWEEN 6001 AND 6009 ORDER BY 1").Select(r => Convert.ToInt64(r[0])));
        // Clean-up 2 replaces the school and empty city with the owner account's values and
        // uppercases the competitor's own "ca".
        b.PostBack("ListDBClean", "", ("ListDBClean", "2"));
        Assert.Equal(new object[] { "Studio Six", "Reno", "CA" }, Db.Rows("SELECT szschool, szcity, szstate FROM dbcomp WHERE lidno=6003").Single());
    }

    [Fact]
    public void AccountListFiltersAndSelectsTheAccountForRegform2()
    {
        Setup();
        Db.Exec("INSERT INTO dbacct (lacctid, szfirst, szlast) VALUES (6003,'Paid','Up6')");
        Db.Exec("INSERT INTO dbentry (uidht, uidgp, lidlead, lidfollow, leown, weventfee, fweb) VALUES (0xE6E6E601,0xE6E6E601,6001,6002,6001,25,1)");
        var b = Staff();
        b.Get("Registrar/acctsel.aspx");
        Assert.Contains("value=\"6003\">Up6, Paid (6003)", b.Html);
        // With a 10 threshold, 6001, which has 25 in fees, is listed and 6003, which has no
        // entries, is not. The online filter keeps 6001 through its fweb=1 entry.
        b.PostBack("chkBalDue", "", ("chkBalDue", "on"), ("editBalDue", "10"));
        Assert.Contains("value=\"6001\"", b.Html);
        Assert.DoesNotContain("value=\"6003\"", b.Html);
        b.PostBack("chkBalDue", "", ("chkBalDue", null), ("chkOnline", "on"));
        Assert.Contains("value=\"6001\"", b.Html);
        Assert.DoesNotContain("value=\"6003\"", b.Html);
        // Ordering by lacctid switches the label to "id - Last, First".
        b.PostBack("chkOnline", "", ("chkOnline", null), ("lstOrderBy", "lacctid"));
        Assert.Contains("value=\"6003\">6003 - Up6, Paid", b.Html);

        b.PostBack("lstAccount", "", ("lstAccount", "6003"));
        Assert.Equal("6003", b.Cookie("AcctID"));
        Assert.Equal("1", Field(b, "fUpdReg"));
        Assert.Contains("href=\"../Registration/regform2.aspx\" target=\"regform\"", b.Html);
        Assert.Empty(Db.Rows("SHOW COLUMNS FROM dbacct WHERE Field IN ('fMod','fDue','fWebA')"));
    }

    /// <summary>
    /// Returns the n of the lcspan_n element whose atr attribute is the competitor id, or "" if
    /// there is none.
    /// </summary>
    static string Index(Browser b, long lid) => Regex.Match(b.Html, "id='lcspan_(\\d+)' atr='" + lid + "'").Groups[1].Value;

    [Fact]
    public void PickingACompetitorSelectsTheOwnerAndListsPartners()
    {
        Setup();
        Db.Exec("INSERT INTO dbentry (uidht, uidgp, lidlead, lidfollow, leown) VALUES (0xE6E6E601,0xE6E6E601,6001,6002,6001)");
        var b = Staff();
        b.Get("Registrar/acctsel.aspx");
        var i = Index(b, Lead);
        // Picking the lead sets lidLead, selects the owning account and lists the follow as a
        // partner.
        b.PostBack("LstCompSel", i, ("CurSel", i));
        Assert.Equal("6001", b.Cookie("lidLead"));
        Assert.Equal("6001", b.Cookie("AcctID"));
        Assert.Contains("<option selected=\"selected\" value=\"6001\">", b.Html);
        Assert.Contains("<label for=\"lstPart_1\">Follow6, Fay</label>", b.Html);

        b.PostBack("lstPart$1", "", ("lstPart$1", "6002"));
        Assert.Equal("6002", Field(b, "lidFSel"));
        Assert.Equal("2", Field(b, "fUpdReg"));
    }

    [Fact]
    public void RenumberingMovesTheCompetitorAndTheirEntries()
    {
        Setup();
        // Frees id 6008 so the renumber has a clear target.
        Db.Exec("DELETE FROM dbcomp WHERE lidno=6008");
        Db.Exec("INSERT INTO dbentry (uidht, uidgp, lidlead, lidfollow, leown) VALUES (0xE6E6E601,0xE6E6E601,6001,6002,6001)");
        var b = Staff();
        b.Get("Registrar/acctsel.aspx");
        var i = Index(b, Follow);
        // Renumbering 6002 to 6008 moves the dbcomp row, the lidfollow of the entry and the
        // lidFollow cookie.
        b.PostBack("UpdateMemb", "", ("lidFrom", "6002"), ("lidTo", "6008"), ("CurSel", i));
        Assert.Equal(1L, Count("SELECT count(*) FROM dbcomp WHERE lidno=6008 AND szLast='Follow6'"));
        Assert.Equal(6008L, Count("SELECT lidfollow FROM dbentry WHERE leown=6001"));
        Assert.Equal("6008", b.Cookie("lidFollow"));
    }

    [Fact]
    public void EligibilityPageKeepsItsFormHidden()
    {
        var b = new Browser();
        // The path is spelled as the site serves it.
        b.Get("Elegibilty/");
        Assert.Equal(HttpStatusCode.OK, b.Status);
        Assert.Contains("<title>", b.Html);
        Assert.DoesNotContain("<form", b.Html);
    }
}
