/*
 * Integration tests drive the registration web pages over HTTP and check both the returned HTML
 * and the database rows the pages write. Setup first deletes every row in the reserved ranges
 * (accounts 5000–5999, members 105000000–105000999, the heats whose ids shift right by 8 to
 * 0x555555, 0x555655 or 0x475555, and section Sec5). It then seeds two accounts, three competitors
 * and two heats, so each test must call it before adding its own rows. Staff, Public and Account
 * return a logged-in Browser session on a chosen account and couple. Tests post controls on that
 * session and then query the tables. Tests that change the shared event 'dem' or a division flag
 * put the old values back in a finally block.
 */
using System.Net;
using System.Text.RegularExpressions;
using Xunit;

namespace Onsite.Tests;

/// <summary>Staff and account registration: Registration/regform2, acctEntry, acctreport, accttix, EntryCheck.</summary>
public class RegistrationTests : IClassFixture<FreshDatabase>
{
    /// <summary>
    /// Both values lie inside 105000000–105000999, which Setup deletes from dbcomp and the
    /// subscribers table, so a test that inserts them never finds a leftover row.
    /// </summary>
    const long M1 = 105000001, M2 = 105000002;   // central members
    /// <summary>
    /// Read once when the class loads; NewMail compares this folder's file list before and after an
    /// action.
    /// </summary>
    static readonly string Mail = Folders.Mail;

    // accounts 5001 (Ann, three competitors) and 5002; heats 0x55555501 (W, $25) and 0x55555502 (T, $30)
    static void Setup()
    {
        // The deletes come before the inserts at the end of Setup, so the fixed ids 5001–5003 and
        // heats 501/502 are inserted into ranges that have just been emptied.
        Db.Exec("DELETE FROM dbacct WHERE lacctid BETWEEN 5000 AND 5999");
        Db.Exec("DELETE FROM dbcomp WHERE lidno BETWEEN 5000 AND 5999 OR lidno BETWEEN 105000000 AND 105000999 OR lcown BETWEEN 5000 AND 5999");
        // Shifting uidht right by 8 drops its low byte, so every heat that shares the top three
        // bytes matches: 0x55555501 >> 8 = 0x555555, 0x55565501 >> 8 = 0x555655, 0x47555501 >> 8 =
        // 0x475555, which covers each heat id the tests insert.
        Db.Exec("DELETE FROM dbentry WHERE leown BETWEEN 5000 AND 5999 OR uidht>>8 IN (0x555555,0x555655,0x475555)");
        Db.Exec("DELETE FROM dbheat WHERE uidheat>>8 IN (0x555555,0x555655,0x475555)");
        Db.Exec("DELETE FROM dbsale WHERE lsown BETWEEN 5000 AND 5999");
        Db.Exec("DELETE FROM dbpayment WHERE lpown BETWEEN 5000 AND 5999");
        Db.Exec("DELETE FROM dbtix WHERE szsectid='Sec5'");
        // The szSchool condition also removes members the tests create through the pages, which
        // store the account's email in szSchool rather than a membership id in the range.
        Db.Exec("DELETE FROM _pelvito.subscribers WHERE widno BETWEEN 105000000 AND 105000999 OR szSchool LIKE '%@reg5.example'");
        Db.Exec("DELETE FROM _pelvito.gdbacct WHERE lacctid BETWEEN 5000 AND 5999");
        Db.Exec("DELETE FROM _pelvito.toconfirm WHERE szEmail LIKE '%@reg5.example'");
        // INSERT IGNORE leaves an existing 0x55 division untouched, so the UPDATE after it is what
        // resets fHidden and fMembReq, which the membership tests change.
        Db.Exec("INSERT IGNORE INTO mpbid_div (bid, szlabel) VALUES (0x55,'Div5')");
        Db.Exec("UPDATE mpbid_div SET fHidden=0, fMembReq=0 WHERE bid=0x55");
        // Age 0x56 exists only as the target of the age-move test.
        Db.Exec("INSERT IGNORE INTO mpbid_age (bid, szlabel, wmin, wmax) VALUES (0x55,'Age5',0,999),(0x56,'Age5b',0,999)");
        // AccountStatementShowsTotalsDiscountAndEntries raises wmin to 19 and does not reset it,
        // so every Setup puts it back to 0.
        Db.Exec("UPDATE mpbid_age SET wmin=0 WHERE bid=0x55");
        Db.Exec("INSERT IGNORE INTO mpbid_skl (bid, szlabel) VALUES (0x55,'Skl5')");
        // Account 5002 gets no competitors, entries or payments, which is why the reconcile test
        // is offered a delete for it.
        Db.Exec("INSERT INTO dbacct (lacctid, szfirst, szlast, szemail, szstudioName) VALUES (5001,'Ann','Acct','ann@reg5.example','Studio5'),(5002,'Bob','Other','bob@reg5.example','')");
        // All three competitors belong to 5001. The account-wide check-in test expects 3 from the
        // sum of their fcheck values.
        Db.Exec("INSERT INTO dbcomp (lidno, lcown, szfirst, szlast, chType, dbirthdate) VALUES (5001,5001,'Lee','Lead','A','1990-01-01'),(5002,5001,'Fay','Follow','A','1991-01-01'),(5003,5001,'Sam','Spare','A','1992-01-01')");
        // The heat numbers 501 and 502 show up as [501] and [502] on the entry page and statement.
        // The fees 25 and 30 are the amounts acctEntry copies into new entries.
        Db.Exec("INSERT INTO dbheat (uidheat, wcurses, szdances, wfees, wheatno) VALUES (0x55555501,5,'W',25,501),(0x55555502,5,'T',30,502)");
    }

    /// <summary>
    /// uidgp is set to the heat id itself, so each entry counts as a group of one. The defaults
    /// (account 5001, fee 25) match heat 0x55555501.
    /// </summary>
    static void Entry(long heat, int lead, int follow, int acct = 5001, int fee = 25) =>
        Db.Exec("INSERT INTO dbentry (uidht, uidgp, lidlead, lidfollow, leown, weventfee) VALUES (?,?,?,?,?,?)", heat, heat, lead, follow, acct, fee);

    /// <summary>
    /// The email is stored through Encrypt, so a page lookup by plain email finds the row. City
    /// 'Town' and birth year 1995 come back in StaffAddsCompetitorByMembershipNumber. The default
    /// deUsa date is in the past, while the membership test passes a 2099 date for the member that
    /// should pass.
    /// </summary>
    static void Member(long id, string first, string last, string email = "", string school = "", string deUsa = "2000-01-01") =>
        Db.Exec("INSERT INTO _pelvito.subscribers (widno, szFirst, szLast, szCity, szEmail, szSchool, chType, wBYear, deUSADance) VALUES (?,?,?,'Town',?,?,'A',1995,?)",
            id, first, last, Encrypt(email), school, deUsa);

    // the stand-in's cipher with key 6, as subscribers.szEmail stores it
    static string Encrypt(string s) => new string(s.Select(c => c >= 'a' && c <= 'z' ? (char)('a' + (c - 'a' + 6) % 26)
        : c >= 'A' && c <= 'Z' ? (char)('A' + (c - 'A' + 6) % 26) : c >= '0' && c <= '9' ? (char)('0' + (c - '0' + 6) % 10) : c).ToArray());

    // staff pick the account in the registrar's account list
    static Browser Staff(int acct = 5001)
    {
        // The session starts as registrar staff and then selects the account, so the registration
        // pages open on it. The first test shows this when edFirstName comes back as 5001's first
        // name.
        var b = new Browser();
        b.Login();
        b.Get("Registrar/acctsel.aspx");
        // The selection is sent as a postback of lstAccount with the account id as its value.
        b.PostBack("lstAccount", "", ("lstAccount", acct.ToString()));
        return b;
    }

    // the account's holder logs in on the public login page
    static Browser Public(int acct)
    {
        // INSERT IGNORE keeps a central row a test inserted first with its own email, and the
        // UPDATE sets the password in both cases. The login name is read back from that row, so it
        // is the test's email when one existed and acct plus the suffix otherwise.
        Db.Exec("INSERT IGNORE INTO _pelvito.gdbacct (lacctid, szEmail) VALUES (?,?)", acct, acct + "@login5.example");
        Db.Exec("UPDATE _pelvito.gdbacct SET szPwd='pw5' WHERE lacctid=?", acct);
        var b = new Browser();
        // The public login page is opened for event 'dem', the same event the payment tests
        // reconfigure.
        b.Get("Register/default.aspx?event=dem");
        b.Post(("edUsername", One("SELECT szEmail FROM _pelvito.gdbacct WHERE lacctid=?", acct).ToString()), ("edPwd1", "pw5"), ("btnLogin", "Login"));
        return b;
    }

    /// <summary>
    /// Defaults pick the couple Setup creates (5001 leads, 5002 follows) on account 5001.
    /// </summary>
    static Browser Account(int lead = 5001, int follow = 5002)
    {
        var b = Staff();
        b.Get("Registration/regform2.aspx");
        // Lead is chosen before follow. ChoosingLeadAndFollowListsTheirEntries shows both ending
        // up in the lidLead and lidFollow cookies.
        b.PostBack("lstLComp", "", ("lstLComp", lead.ToString()));
        b.PostBack("lstFComp", "", ("lstFComp", follow.ToString()));
        return b;
    }

    /// <summary>
    /// Finds the first input tag whose id attribute equals id and returns its HTML-decoded value.
    /// When either the tag or its value attribute is absent, the failed match's group is empty, so
    /// the result is "" rather than null.
    /// </summary>
    static string Field(string html, string id)
    {
        var tag = Regex.Match(html, "<input[^>]*id=\"" + id + "\"[^>]*>").Value;
        return WebUtility.HtmlDecode(Regex.Match(tag, "value=\"([^\"]*)\"").Groups[1].Value);
    }

    /// <summary>
    /// Forwards to Db.Scalar. Tests use the result both as a value and, through
    /// Assert.Null/NotNull, to check whether a row exists.
    /// </summary>
    static object One(string sql, params object[] args) => Db.Scalar(sql, args);

    /// <summary>
    /// With no mail folder yet, the snapshot is an empty set, so every file present after the
    /// action counts as new.
    /// </summary>
    static string[] NewMail(Action act)
    {
        var before = Directory.Exists(Mail) ? Directory.GetFiles(Mail).ToHashSet() : new HashSet<string>();
        act();
        // The returned strings are whole file contents, so callers search them for header lines
        // and body text.
        return Directory.GetFiles(Mail).Where(f => !before.Contains(f)).Select(File.ReadAllText).ToArray();
    }

    // ---- regform2: the account

    [Fact]
    public void StaffOpensAccountWithCompetitorsEntriesAndTotals()
    {
        Setup();
        // A $25 entry plus a $10 cash payment should show on the page as "Entries: $25" and
        // "Payments: $10".
        Entry(0x55555501, 5001, 5002);
        Db.Exec("INSERT INTO dbpayment (lpown, wamount, szdesc, drecieved) VALUES (5001, 10, 'Cash5', NOW())");
        var b = Staff();
        b.Get("Registration/regform2.aspx");
        Assert.Equal(HttpStatusCode.OK, b.Status);
        Assert.Equal("Ann", Field(b.Html, "edFirstName"));
        // Competitor 5003 has no entries but is still listed, formatted as last name, first name
        // and then the id in brackets.
        Assert.Contains("Spare, Sam (5003)", b.Html);
        Assert.Contains("Entries: $25", b.Html);
        Assert.Contains("Payments: $10", b.Html);
        Assert.Contains("Cash5", b.Html);
        // An account with entries and a payment offers reconciling. Compare the empty account 5002
        // below, which is offered deletion instead.
        Assert.Equal("Mark Account Reconciled", Field(b.Html, "btnMultiFunc"));
    }

    [Fact]
    public void StaffCreatesAnAccountFromTheRegistrationPage()
    {
        // No Setup here. The new row is found by its unique last name, and its id is whatever the
        // page assigns.
        var b = new Browser();
        b.Login();
        b.Get("Registrar/");
        // The registrar page hosts regform2 in an iframe named regform, which is why the other
        // tests load regform2 directly.
        Assert.Contains("<iframe name=\"regform\" src=\"../Registration/regform2.aspx\"", b.Html);
        b.Get("Registration/regform2.aspx");
        b.Post(("btnNew", "Create New Account"));
        // Leaving the discount box out must still store wdiscount 0, as the query below requires.
        b.Post(("edFirstName", "Dana"), ("edLastName", "New5"), ("btnSave", "Save"));   // no discount typed
        Assert.Equal(HttpStatusCode.OK, b.Status);
        // After saving, the AcctID cookie holds the new account's id.
        Assert.Equal(b.Cookie("AcctID"), One("SELECT lacctid FROM dbacct WHERE szlast='New5' AND wdiscount=0").ToString());
    }

    [Fact]
    public void SaveAccountDetailsUpdatesAccountAndStudioOfItsCompetitors()
    {
        Setup();
        var b = Staff();
        b.Get("Registration/regform2.aspx");
        // Saving writes the account fields and also copies the studio to the account's
        // competitors, checked here on competitor 5003.
        b.Post(("edFirstName", "Anne"), ("edPhone", "555-0105"), ("edStudio", "Newstudio"), ("editDisc", "10"), ("btnSave", "Save"));
        Assert.Equal("Anne 555-0105 Newstudio 10", string.Join(" ", Db.Rows("SELECT szfirst, szphone, szstudioName, wdiscount FROM dbacct WHERE lacctid=5001").Single()));
        Assert.Equal("Newstudio", One("SELECT szschool FROM dbcomp WHERE lidno=5003"));
        // An emptied discount box stores 0, so "10" becomes "0" in the second row read.
        b.Post(("edPhone", "555-0106"), ("editDisc", ""), ("btnSave", "Save"));   // the discount box emptied
        Assert.Equal("555-0106 0", string.Join(" ", Db.Rows("SELECT szphone, wdiscount FROM dbacct WHERE lacctid=5001").Single()));
    }

    [Fact]
    public void NewAccountIsPrefilledFromTheCentralAccountByEmail()
    {
        Setup();
        // Account 5005 exists only in the central table. Typing its email on a new account fills
        // the form, and saving keeps the central id.
        Db.Exec("INSERT INTO _pelvito.gdbacct (lacctid, szFirst, szLast, szEmail, szcity) VALUES (5005,'Cen','Tral','cen@reg5.example','Ctown')");
        var b = Staff();
        b.Get("Registration/regform2.aspx");
        b.Post(("btnNew", "Create New Account"));
        // Once a new account is started, btnNew turns into Cancel.
        Assert.Equal("Cancel", Field(b.Html, "btnNew"));
        // The lookup happens on the postback of the email field, before any save.
        b.PostBack("edEmail", "", ("edEmail", "cen@reg5.example"));
        Assert.Equal("Ctown", Field(b.Html, "edCity"));
        b.Post(("btnSave", "Save"));
        Assert.Equal("Cen", One("SELECT szfirst FROM dbacct WHERE lacctid=5005"));
        Assert.Equal("5005", b.Cookie("AcctID"));
        // The hidden updParent field carries the saved account's id back to the page.
        Assert.Equal("5005", Field(b.Html, "updParent"));
    }

    [Fact]
    public void PublicAccountIsCopiedFromCentralAndSavesEmailPreferences()
    {
        Setup();
        // The account exists only centrally. Simply loading regform2 as the holder must create the
        // local dbacct row.
        Db.Exec("INSERT INTO _pelvito.gdbacct (lacctid, szFirst, szLast, szEmail, szcity) VALUES (5006,'Pub','Lic','pub@reg5.example','Ptown')");
        var b = Public(5006);
        b.Get("Registration/regform2.aspx");
        Assert.Equal("Pub Ptown", string.Join(" ", Db.Rows("SELECT szfirst, szcity FROM dbacct WHERE lacctid=5006").Single()));
        b.Post(("btnShowAcct", "Account Details"));
        Assert.Equal("pub@reg5.example", Field(b.Html, "edEmail"));
        // Two option boxes are checked. The expected stored value is 0x1 + 0x2 + 0x40 = 0x43 (67).
        b.Post(("chkPro", "on"), ("chkNWR", "on"), ("btnEmailOpt", "Save"));
        Assert.Equal(0x1L + 0x2 + 0x40, Convert.ToInt64(One("SELECT fEmailOpt FROM _pelvito.gdbacct WHERE lacctid=5006")));
    }

    [Fact]
    public void ChoosingLeadAndFollowListsTheirEntries()
    {
        Setup();
        // Lead 5001 has one entry with 5002 and one with 5003, so only the first belongs to the
        // chosen couple.
        Entry(0x55555501, 5001, 5002);
        Entry(0x55555502, 5001, 5003, fee: 30);
        var b = Account(5001, 5002);
        // Entry list values are filter strings of the form "uidht=… AND lidlead=…". Later tests
        // post those strings back as lstEntries.
        Assert.Contains("uidht=0x55555501 AND lidlead=5001", b.Html);
        Assert.DoesNotContain("uidht=0x55555502", b.Html);
        Assert.Equal("5001", b.Cookie("lidLead"));
        Assert.Equal("5002", b.Cookie("lidFollow"));
        // When the lead has entries, btnDelLead's label includes "Account" instead of offering a
        // delete.
        Assert.Contains("Account", Regex.Match(b.Html, "<input[^>]*id=\"btnDelLead\"[^>]*>").Value);  // has entries: summary instead of delete
    }

    [Fact]
    public void PublicPickOfAnAssociatedMemberCopiesItIntoTheEvent()
    {
        Setup();
        // The member counts as associated because its szSchool holds the account's email. The list
        // marks such members with "**" before the id.
        Db.Exec("INSERT INTO _pelvito.gdbacct (lacctid, szFirst, szLast, szEmail) VALUES (5001,'Ann','Acct','ann@reg5.example')");
        Member(M1, "Kid", "Assoc", school: "ann@reg5.example");
        var b = Public(5001);
        b.Get("Registration/regform2.aspx");
        Assert.Contains("Assoc, Kid **(" + M1 + ")", b.Html);
        b.PostBack("lstLComp", "", ("lstLComp", M1.ToString()));
        // Picking the associated member as lead copies it into dbcomp, owned by account 5001.
        Assert.Equal(5001, Convert.ToInt32(One("SELECT lcown FROM dbcomp WHERE lidno=?", M1)));
    }

    // ---- regform2: adding a competitor from the central member list

    [Fact]
    public void StaffAddsCompetitorByMembershipNumber()
    {
        Setup();
        Member(M1, "Mem", "Ber");
        var b = Staff();
        b.Get("Registration/regform2.aspx");
        b.Post(("btnNewComp", "New"));
        // 105000999 lies in the cleared range but is never inserted, so the lookup fails.
        b.Post(("edRIN", "105000999"), ("btnVerify", "Verify"));
        Assert.Contains("Competitor Not found", b.Html);
        b.Post(("edRIN", M1.ToString()), ("btnVerify", "Verify"));
        b.Post(("btnSaveNew", "Save"));
        var row = Db.Rows("SELECT lcown, szfirst, szcity, YEAR(dbirthdate) FROM dbcomp WHERE lidno=?", M1).Single();
        // The saved competitor takes its city and birth year from the member row that Member
        // wrote.
        Assert.Equal("5001 Mem Town 1995", string.Join(" ", row));
    }

    [Fact]
    public void PublicAddFromCentralListMailsTheMember()
    {
        Setup();
        Db.Exec("INSERT INTO _pelvito.gdbacct (lacctid, szFirst, szLast, szEmail) VALUES (5001,'Ann','Acct','ann@reg5.example')");
        Member(M1, "Mem", "Ber", email: "mem@reg5.example");
        var b = Public(5001);
        b.Get("Registration/regform2.aspx");
        b.Post(("btnNewComp", "New"));
        b.Post(("edRIN", M1.ToString()), ("btnVerify", "Verify"));
        // Only mail written during the save is collected.
        var mail = NewMail(() => b.Post(("btnSaveNew", "Save")));
        // The confirmation text comes back in the hidden returnErr field, not as an error.
        Assert.Contains("An email has been sent to mem@reg5.example", Field(b.Html, "returnErr"));
        Assert.Contains(mail, m => m.Contains("To: mem@reg5.example") && m.Contains("has entered Mem Ber"));
        Assert.NotNull(One("SELECT lidno FROM dbcomp WHERE lidno=? AND lcown=5001", M1));
    }

    [Fact]
    public void AddCompetitorFromTheMembersOfAnEmail()
    {
        Setup();
        // Both members share one email, so entering that email lists both of them for picking.
        Member(M1, "Mem", "Ber", email: "fam@reg5.example");
        Member(M2, "Kid", "Ber", email: "fam@reg5.example");
        var b = Staff();
        b.Get("Registration/regform2.aspx");
        b.Post(("btnNewComp", "New"));
        b.Post(("edNewEmail", "fam@reg5.example"));
        Assert.Contains("Ber, Kid", b.Html);
        // RINRequest reads "Add new RIN" when the email already has members.
        // RequestRinSendsTheConfirmationMail shows "Request RIN" when it has none.
        Assert.Equal("Add new RIN", Field(b.Html, "RINRequest"));
        b.Post(("lstRIN", M2.ToString()));
        b.Post(("btnSaveNew", "Save"));
        Assert.Equal("Kid", One("SELECT szfirst FROM dbcomp WHERE lidno=? AND lcown=5001", M2));
    }

    [Fact]
    public void AddNewRinToAnEmailCreatesTheCentralMember()
    {
        Setup();
        Member(M1, "Mem", "Ber", email: "fam@reg5.example");
        var b = Staff();
        b.Get("Registration/regform2.aspx");
        b.Post(("btnNewComp", "New"));
        b.Post(("edNewEmail", "fam@reg5.example"));
        // An empty first name is refused before any member is created.
        b.Post(("txtFirstNew", ""), ("RINRequest", "Add new RIN"));
        Assert.Contains("Please enter both First and Last Names", Field(b.Html, "returnErr"));
        // Only a first name is posted here. The assertion expects the last name of the email's
        // existing member.
        b.Post(("txtFirstNew", "Tot"), ("RINRequest", "Add new RIN"));
        // The new member is stored with the encrypted email and with the account's email in
        // szSchool, the same link that marks associated members.
        var id = One("SELECT widno FROM _pelvito.subscribers WHERE szFirst='Tot' AND szLast='Ber' AND szEmail=? AND szSchool='ann@reg5.example'", Encrypt("fam@reg5.example"));
        Assert.NotNull(id);
        Assert.Contains("value=\"" + id + "\"", b.Html);   // now offered in the member list
    }

    [Fact]
    public void RequestRinSendsTheConfirmationMail()
    {
        Setup();
        var b = Staff();
        b.Get("Registration/regform2.aspx");
        b.Post(("btnNewComp", "New"));
        b.Post(("edNewEmail", "nina@reg5.example"));
        Assert.Equal("Request RIN", Field(b.Html, "RINRequest"));
        // With no members on the email, the request writes a toconfirm row instead of a member.
        var mail = NewMail(() => b.Post(("txtFirstNew", "Nina"), ("txtLastNew", "New"), ("RINRequest", "Request RIN")));
        var key = (string)One("SELECT szValidate FROM _pelvito.toconfirm WHERE szEmail='nina@reg5.example' AND szFirst='Nina' AND szSchool='ann@reg5.example'");
        Assert.NotNull(key);
        // The mailed link must carry the szValidate key from that row.
        Assert.Contains(mail, m => m.Contains("To: nina@reg5.example") && m.Contains("Confirm.aspx?ky=" + key));
    }

    // ---- regform2: staff competitor records

    [Fact]
    public void StaffCreatesHouseNumberCompetitor()
    {
        Setup();
        var b = Staff();
        b.Get("Registration/regform2.aspx");
        b.Post(("btnNewComp", "New"));
        // House Number fills edCidNo with a generated id above 90000000, outside the membership
        // range.
        b.Post(("btnOverride", "House Number"));
        var id = Field(b.Html, "edCidNo");
        Assert.True(long.Parse(id) > 90000000);
        b.Post(("edCFirst", "Hal"), ("edCLast", "House"), ("edCCity", "Hx"), ("btnSaveComp", "Save"));
        Assert.Equal("Hal House Hx 5001", string.Join(" ", Db.Rows("SELECT szfirst, szlast, szcity, lcown FROM dbcomp WHERE lidno=?", id).Single()));
    }

    [Fact]
    public void StaffEditsCompetitorAndSetsItsBibNumber()
    {
        Setup();
        // Competitor 5009 on account 5002 already holds bib 77, so giving 77 to 5001 triggers the
        // warning but is still applied.
        Db.Exec("INSERT INTO dbcomp (lidno, lcown, szfirst, szlast, wcompno) VALUES (5009,5002,'Bib','Holder',77)");
        Entry(0x55555501, 5001, 5002);
        var b = Account();
        b.Post(("btnModLead", "Modify"));
        Assert.Equal("Lee", Field(b.Html, "edCFirst"));
        b.Post(("edCompNo", "77"), ("btnCompNo", "0"));
        Assert.Contains("WARNING: Competition number: 77 is also assigned to Bib Holder", b.Html);
        // The bib number is also copied into wcno on the lead's entry.
        Assert.Equal(77, Convert.ToInt32(One("SELECT wcno FROM dbentry WHERE lidlead=5001")));
        b.Post(("edCFirst", "Leon"), ("edCNotes", "note5"), ("btnSaveComp", "Save"));
        Assert.Equal("Leon note5 77", string.Join(" ", Db.Rows("SELECT szfirst, sznotes, wcompno FROM dbcomp WHERE lidno=5001").Single()));
    }

    [Fact]
    public void StaffRenumbersCompetitorEverywhere()
    {
        Setup();
        Entry(0x55555501, 5003, 5002);
        // The sale's member list is a space-padded id list. Renumbering must rewrite ' 5003 ' to '
        // 5004 '.
        Db.Exec("INSERT INTO dbsale (lsown, szmemblist) VALUES (5001, ' 5003 ')");
        var b = Account(5003, 5002);
        b.Post(("btnModLead", "Modify"));
        // Renumbering changes the id in dbcomp, dbentry and dbsale, as the three checks below
        // show.
        b.Post(("chgMembNo", "5004"), ("btnUpdateMemb", "Renumber"));
        Assert.Contains("Changed from 5003 to 5004.", b.Html);
        Assert.NotNull(One("SELECT lidno FROM dbcomp WHERE lidno=5004"));
        Assert.Equal(5004, Convert.ToInt32(One("SELECT lidlead FROM dbentry WHERE leown=5001")));
        Assert.Equal(" 5004 ", One("SELECT szmemblist FROM dbsale WHERE lsown=5001"));
    }

    [Fact]
    public void StaffMovesCompetitorToAnotherAccount()
    {
        Setup();
        var b = Account(5003, 5002);
        b.Post(("btnModLead", "Modify"));
        // Saving with edMoveComp set reassigns the competitor's owning account.
        b.Post(("edMoveComp", "5002"), ("btnSaveComp", "Save"));
        Assert.Equal(5002, Convert.ToInt32(One("SELECT lcown FROM dbcomp WHERE lidno=5003")));
    }

    [Fact]
    public void FederationNumberIsSetOnlyWhenNoneIsOnRecord()
    {
        Setup();
        Member(M1, "Fed", "Member");
        // An existing idUSADance of 111 must survive a later attempt to set it.
        Db.Exec("UPDATE _pelvito.subscribers SET idUSADance='111' WHERE widno=?", M1);
        Db.Exec("INSERT INTO dbcomp (lidno, lcown, szfirst, szlast) VALUES (?,5001,'Fed','Member')", M1);
        var b = Account((int)M1, 5002);
        b.Post(("btnModLead", "Modify"));
        // Type 2 writes idWDSF 98765. Type 1 with 22222 is ignored because idUSADance is already
        // set, giving "98765 111".
        b.Post(("lstMembType", "2"), ("txtMembNo", "98765"), ("btnUpdMemb", "Set Membership"));
        b.Post(("lstMembType", "1"), ("txtMembNo", "22222"), ("btnUpdMemb", "Set Membership"));
        Assert.Equal("98765 111", string.Join(" ", Db.Rows("SELECT idWDSF, idUSADance FROM _pelvito.subscribers WHERE widno=?", M1).Single()));
    }

    [Fact]
    public void OnlyCompetitorsWithoutEntriesAreDeleted()
    {
        Setup();
        Entry(0x55555501, 5001, 5002);
        var b = Account(5003, 5002);
        // 5003 has no entries, so Delete removes it.
        b.Post(("btnDelLead", "Delete"));
        Assert.Null(One("SELECT lidno FROM dbcomp WHERE lidno=5003"));
        b.PostBack("lstLComp", "", ("lstLComp", "5001"));
        // 5001 has an entry, so its button reads Account, and posting it leaves the row in place.
        b.Post(("btnDelLead", "Account"));
        Assert.NotNull(One("SELECT lidno FROM dbcomp WHERE lidno=5001"));
    }

    // ---- regform2: entries, tickets, payments, totals

    [Fact]
    public void StaffChangesFeeScratchAndDeletesEntries()
    {
        Setup();
        Entry(0x55555501, 5001, 5002);
        Entry(0x55555502, 5001, 5002, fee: 30);
        var b = Account();
        // Each change is a postback of EntChange with the entry's filter string, an action code
        // and a value.
        b.PostBack("EntChange", "", ("lstEntries", "uidht=0x55555501 AND lidlead=5001"), ("lstEntryChg", "Due"), ("txtEntryChg", "40"));
        b.PostBack("EntChange", "", ("lstEntries", "uidht=0x55555501 AND lidlead=5001"), ("lstEntryChg", "Scr"), ("txtEntryChg", ""));
        // "Due" sets the fee to 40. "Scr" sets the 16 bit of fcheckin, so the row reads "40 16".
        Assert.Equal("40 16", string.Join(" ", Db.Rows("SELECT weventfee, fcheckin&16 FROM dbentry WHERE uidht=0x55555501 AND leown=5001").Single()));
        Assert.Contains("text-decoration:line-through", b.Html);
        // "Del" removes only the entry named by the filter.
        b.PostBack("EntChange", "", ("lstEntries", "uidht=0x55555502 AND lidlead=5001"), ("lstEntryChg", "Del"), ("txtEntryChg", ""));
        Assert.Null(One("SELECT uidht FROM dbentry WHERE uidht=0x55555502 AND leown=5001"));
    }

    [Fact]
    public void StaffChangesPartnerSwapsAndMovesEntries()
    {
        Setup();
        Entry(0x55555501, 5001, 5002);
        Entry(0x55555502, 5001, 5002, fee: 30);
        var b = Account();
        // "Swp" exchanges lead and follow: 5001/5002 becomes 5002/5001.
        b.PostBack("EntChange", "", ("lstEntries", "uidht=0x55555502 AND lidlead=5001"), ("lstEntryChg", "Swp"), ("txtEntryChg", ""));
        Assert.Equal("5002 5001", string.Join(" ", Db.Rows("SELECT lidlead, lidfollow FROM dbentry WHERE uidht=0x55555502").Single()));
        // The first follow change names a competitor that does not exist. Only the final follow is
        // checked after the second change.
        b.PostBack("EntChange", "", ("lstEntries", "uidht=0x55555501 AND lidlead=5001"), ("lstEntryChg", "Flw"), ("txtEntryChg", "5999"));  // no such competitor
        b.PostBack("EntChange", "", ("lstEntries", "uidht=0x55555501 AND lidlead=5001"), ("lstEntryChg", "Flw"), ("txtEntryChg", "5003"));
        Assert.Equal(5003, Convert.ToInt32(One("SELECT lidfollow FROM dbentry WHERE uidht=0x55555501")));
        // A new session selects the couple 5001/5003 because the entry's follow is now 5003.
        b = Account(5001, 5003);
        b.PostBack("EntChange", "", ("lstEntries", "uidht=0x55555501 AND lidlead=5001"), ("lstEntryChg", "Move"), ("txtEntryChg", "5002"));
        Assert.Equal(5002, Convert.ToInt32(One("SELECT leown FROM dbentry WHERE uidht=0x55555501")));
    }

    [Fact]
    public void StaffMovesEntryToAnotherAgeWhereThatHeatExists()
    {
        Setup();
        Db.Exec("INSERT INTO dbheat (uidheat, wcurses, szdances) VALUES (0x55565501,5,'W')");
        Entry(0x55555501, 5001, 5002);
        Entry(0x55555502, 5001, 5002, fee: 30);
        var b = Account();
        // Heat 0x55555501 has a counterpart under age 0x56 (0x55565501), so it moves there.
        b.PostBack("EntChange", "", ("lstEntries", "uidht=0x55555501 AND lidlead=5001"), ("lstEntryChg", "Age"), ("entryChgVal", "0x0056"));
        // No 0x55565502 heat exists, so this entry stays in 0x55555502, and the ordered ids read
        // 55555502, 55565501.
        b.PostBack("EntChange", "", ("lstEntries", "uidht=0x55555502 AND lidlead=5001"), ("lstEntryChg", "Age"), ("entryChgVal", "0x0056"));
        Assert.Equal(new[] { "55555502", "55565501" }, Db.Rows("SELECT hex(uidht) FROM dbentry WHERE leown=5001 ORDER BY uidht").Select(r => (string)r[0]).ToArray());
    }

    [Fact]
    public void StaffChangesTicketsAndDeleteReturnsTheSeats()
    {
        Setup();
        // The section has 8 seats free while the sale holds 2 of them.
        Db.Exec("INSERT INTO dbtix (szsectid, wsectno, szsession, szpackage, cavail) VALUES ('Sec5',1,'1','Pkg5',8)");
        Db.Exec("INSERT INTO dbsale (lsown, szpackage, szsectid, wsectno, szsession, cseats, wsubtotal, wpmtdue, szmemblist) VALUES (5001,'Pkg5','Sec5',1,'1',2,50,50,' 5001 ')");
        var sale = One("SELECT saleid FROM dbsale WHERE lsown=5001").ToString();
        var b = Staff();
        b.Get("Registration/regform2.aspx");
        // "Due" sets the subtotal to 45. "Paid" then clears wpmtdue and sets ffees on the
        // competitor in the sale's member list.
        b.PostBack("PkgChange", "", ("lstTickets", sale), ("lstTixChg", "Due"), ("txtTixChg", "45"));
        b.PostBack("PkgChange", "", ("lstTickets", sale), ("lstTixChg", "Paid"), ("txtTixChg", ""));
        Assert.Equal("45 0", string.Join(" ", Db.Rows("SELECT wsubtotal, wpmtdue FROM dbsale WHERE saleid=?", sale).Single()));
        Assert.Equal(1, Convert.ToInt32(One("SELECT ffees FROM dbcomp WHERE lidno=5001")));
        Assert.Contains("Tickets: $45", b.Html);
        b.PostBack("PkgChange", "", ("lstTickets", sale), ("lstTixChg", "Del"), ("txtTixChg", ""));
        Assert.Null(One("SELECT saleid FROM dbsale WHERE saleid=?", sale));
        // Deleting the sale returns its 2 seats (8 → 10) and clears ffees again.
        Assert.Equal("10 0", string.Join(" ", One("SELECT cavail FROM dbtix WHERE szsectid='Sec5'"), One("SELECT ffees FROM dbcomp WHERE lidno=5001")));
    }

    [Fact]
    public void CouplesPackageDiscountsTheirEntriesAndIsPaidAndDeletedForBoth()
    {
        Setup();
        Entry(0x55555502, 5001, 5002, fee: 30);
        // The couple's only entry costs 30, so 20% off gives the -$6 the statement must show.
        Db.Exec("INSERT INTO dbtix (szsectid, wsectno, szsession, szpackage, cseat, cavail, fpass) VALUES ('Sec5',1,'1','Pkg5',20,0,1)");   // 20% off the couple's entries
        Db.Exec("INSERT INTO dbsale (lsown, szpackage, szsectid, wsectno, szsession, cseats, wsubtotal, wpmtdue, szmemblist) VALUES (5001,'Pkg5','Sec5',1,'1',2,100,100,' 5001 5002 ')");
        var sale = One("SELECT saleid FROM dbsale WHERE lsown=5001").ToString();
        var b = Staff();
        // Tags are replaced by spaces, so \s+ can match across table cells.
        Assert.Matches("Package Discounts Applied:\\s+-\\$6", Regex.Replace(b.Get("Registration/acctreport.aspx"), "<[^>]+>", " "));
        b.Get("Registration/regform2.aspx");
        Assert.Contains("Lead, Lee (5001) Follow, Fay (5002)", b.Html);
        b.PostBack("PkgChange", "", ("lstTickets", sale), ("lstTixChg", "Paid"), ("txtTixChg", ""));
        // The member list ' 5001 5002 ' names both competitors, so "Paid" sets ffees on both and
        // the sum is 2.
        Assert.Equal(2, Convert.ToInt32(One("SELECT sum(ffees) FROM dbcomp WHERE lidno IN (5001,5002)")));
        b.PostBack("PkgChange", "", ("lstTickets", sale), ("lstTixChg", "Del"), ("txtTixChg", ""));
        Assert.Equal(0, Convert.ToInt32(One("SELECT sum(ffees) FROM dbcomp WHERE lidno IN (5001,5002)")));
    }

    [Fact]
    public void PublicUserDeletesOwnEntriesAndTicketsButNotRequiredOnes()
    {
        Setup();
        Db.Exec("INSERT INTO _pelvito.gdbacct (lacctid, szFirst, szLast, szEmail) VALUES (5001,'Ann','Acct','ann@reg5.example')");
        // The package name starts with REQ, which the public page refuses to delete.
        Db.Exec("INSERT INTO dbtix (szsectid, wsectno, szsession, szpackage, cavail, fpass) VALUES ('Sec5',0,'1','REQ Pkg5',10,1)");  // tickets sold online
        Db.Exec("INSERT INTO dbsale (lsown, szpackage, szsectid, wsectno, szsession, cseats, wsubtotal) VALUES (5001,'REQ Pkg5','Sec5',1,'1',1,25)");
        Entry(0x55555501, 5001, 5002);
        var b = Public(5001);
        b.Get("Registration/regform2.aspx");
        b.Post(("lstTickets", One("SELECT saleid FROM dbsale WHERE lsown=5001").ToString()), ("btnTixChg", "Delete"));
        Assert.Equal("Cannot delete a REQuired ticket", Field(b.Html, "returnErr"));
        Assert.NotNull(One("SELECT saleid FROM dbsale WHERE lsown=5001"));
        b.PostBack("lstLComp", "", ("lstLComp", "5001"));
        b.PostBack("lstFComp", "", ("lstFComp", "5002"));
        // Public entry filters also include leown, which limits the delete to the holder's own
        // entries.
        b.Post(("lstEntries", "uidht=0x55555501 AND lidlead=5001 AND leown=5001"), ("btnEntryChg", "Delete"));
        Assert.Null(One("SELECT uidht FROM dbentry WHERE leown=5001"));
    }

    [Fact]
    public void StaffAddsAndChangesPayments()
    {
        Setup();
        var b = Staff();
        b.Get("Registration/regform2.aspx");
        // A non-numeric amount resets the amount box to 0.
        b.Post(("edPmtDesc", "Bad"), ("edPmtAmt", "abc"), ("btnPmtAdd", "Add Payment"));
        Assert.Equal("0", Field(b.Html, "edPmtAmt"));
        b.Post(("edPmtDesc", "Cash"), ("edPmtAmt", "20"), ("btnPmtAdd", "Add Payment"));
        var pid = One("SELECT wpaymentid FROM dbpayment WHERE lpown=5001 AND wamount=20").ToString();
        Assert.Contains("Payments: $20", b.Html);
        // "Note" replaces the description and "Move" changes the owning account. Both apply to the
        // same payment id.
        b.PostBack("PmtChange", "", ("lstPayments", pid), ("lstPmtChg", "Note"), ("txtPmtChg", "Cheque"));
        b.PostBack("PmtChange", "", ("lstPayments", pid), ("lstPmtChg", "Move"), ("txtPmtChg", "5002"));
        Assert.Equal("5002 Cheque", string.Join(" ", Db.Rows("SELECT lpown, szdesc FROM dbpayment WHERE wpaymentid=?", pid).Single()));
        // The payment now belongs to 5002, so deleting it needs a session on that account.
        b = Staff(5002);
        b.Get("Registration/regform2.aspx");
        b.PostBack("PmtChange", "", ("lstPayments", pid), ("lstPmtChg", "Del"), ("txtPmtChg", ""));
        Assert.Null(One("SELECT wpaymentid FROM dbpayment WHERE wpaymentid=?", pid));
    }

    [Fact]
    public void OnlinePaymentHandsTheTotalDueToTheGateway()
    {
        Setup();
        // Due is 100 − 20 = 80, the amount each gateway form must carry.
        Entry(0x55555501, 5001, 5002, fee: 100);
        Db.Exec("INSERT INTO dbpayment (lpown, wamount, szdesc, drecieved) VALUES (5001, 20, 'Cash', NOW())");
        // The event's gateway settings are saved so the finally block can put them back for other
        // tests.
        var saved = Db.Rows("SELECT szccservice, szccaccount, szccpwd, wccconfee FROM _pelvito.gdbevent WHERE szid='dem'").Single();
        try
        {
            // With wccconfee at 0, the expected amount is exactly the 80.00 due.
            Db.Exec("UPDATE _pelvito.gdbevent SET szccservice='AUTHORIZE', szccaccount='login5', szccpwd='key5', wccconfee=0 WHERE szid='dem'");
            var b = Staff();
            b.Get("Registration/regform2.aspx");
            Assert.Contains("id=\"btnPayment\"", b.Html);
            // The payment button is an image button, so the click is posted as .x/.y coordinates.
            b.Post(("btnPayment.x", "1"), ("btnPayment.y", "1"));
            Assert.Contains("action='https://secure.authorize.net/gateway/transact.dll'", b.Html);
            Assert.Contains("name='x_amount' id='x_amount' value='80.00'", b.Html);
            Assert.Contains("name='x_login' id='x_login' value='login5'", b.Html);
            // The same session reloads the page after the gateway changes, before paying again.
            Db.Exec("UPDATE _pelvito.gdbevent SET szccservice='PAYPAL' WHERE szid='dem'");
            b.Get("Registration/regform2.aspx");
            b.Post(("btnPayment.x", "1"), ("btnPayment.y", "1"));
            Assert.Contains("window.open('https://www.paypal.com/cgi-bin/webscr?cmd=_xclick", b.Html);
            Assert.Contains("&amount=80.00&", b.Html);
        }
        finally
        {
            // Runs even when an assertion fails, so the shared event row is restored.
            Db.Exec("UPDATE _pelvito.gdbevent SET szccservice=?, szccaccount=?, szccpwd=?, wccconfee=? WHERE szid='dem'", saved);
        }
    }

    [Fact]
    public void PaymentButtonIsHiddenWithoutGatewayOrAmountDue()
    {
        Setup();
        var saved = One("SELECT szccservice FROM _pelvito.gdbevent WHERE szid='dem'");
        try
        {
            // First case: an amount is due but no gateway is set.
            Db.Exec("UPDATE _pelvito.gdbevent SET szccservice='' WHERE szid='dem'");
            Entry(0x55555501, 5001, 5002);
            var b = Staff();
            b.Get("Registration/regform2.aspx");
            Assert.DoesNotContain("id=\"btnPayment\"", b.Html);
            // Second case: a gateway is set but nothing is due, since no entries or payments
            // remain.
            Db.Exec("UPDATE _pelvito.gdbevent SET szccservice='PAYPAL' WHERE szid='dem'");
            Db.Exec("DELETE FROM dbentry WHERE leown=5001");
            b.Get("Registration/regform2.aspx");
            Assert.DoesNotContain("id=\"btnPayment\"", b.Html);
        }
        finally
        {
            Db.Exec("UPDATE _pelvito.gdbevent SET szccservice=? WHERE szid='dem'", saved);
        }
    }

    [Fact]
    public void StaffChecksInTheWholeAccount()
    {
        Setup();
        Entry(0x55555501, 5001, 5002);
        var b = Staff();
        b.Get("Registration/regform2.aspx");
        b.Post(("btnCheckin", "Check In All"));
        // All three of 5001's competitors are checked in, so the sum is 3, and the entry's
        // fcheckin is expected to be 3.
        Assert.Equal(3, Convert.ToInt32(One("SELECT SUM(fcheck) FROM dbcomp WHERE lcown=5001")));
        Assert.Equal(3, Convert.ToInt32(One("SELECT fcheckin FROM dbentry WHERE leown=5001")));
    }

    [Fact]
    public void StaffReconcilesAnAccountAndDeletesAnEmptyOne()
    {
        Setup();
        var b = Staff();
        b.Get("Registration/regform2.aspx");
        // dReconcile must be set within the last day.
        b.Post(("btnMultiFunc", "Mark Account Reconciled"));
        Assert.True(Convert.ToDateTime(One("SELECT dReconcile FROM dbacct WHERE lacctid=5001")) > DateTime.Now.AddDays(-1));
        b = Staff(5002);
        b.Get("Registration/regform2.aspx");
        // Account 5002 has nothing on it, so the same button offers deletion.
        Assert.Equal("Delete Empty Account", Field(b.Html, "btnMultiFunc"));
        b.Post(("btnMultiFunc", "Delete Empty Account"));
        Assert.Null(One("SELECT lacctid FROM dbacct WHERE lacctid=5002"));
        // After the delete, the AcctID cookie is reset to 0.
        Assert.Equal("0", b.Cookie("AcctID"));
    }

    [Fact]
    public void ChildPagePostbackRefreshesEntriesAndTickets()
    {
        Setup();
        var b = Account();
        // The entry and sale are inserted after the page is already loaded.
        Entry(0x55555502, 5001, 5002, fee: 30);
        Db.Exec("INSERT INTO dbsale (lsown, szpackage, szsectid, wsectno, szsession, cseats, wsubtotal) VALUES (5001,'Pkg5','Sec5',1,'1',1,25)");
        // A postback targeting AcctEntry (and then AcctTix) makes the page re-read entries and
        // tickets.
        b.PostBack("AcctEntry");
        Assert.Contains("uidht=0x55555502 AND lidlead=5001", b.Html);
        Assert.Contains("Entries: $30", b.Html);
        b.PostBack("AcctTix");
        Assert.Contains("Tickets: $25", b.Html);
    }

    // ---- acctEntry

    static Browser EntryPage(Browser b)
    {
        b.Get("Registration/acctEntry.aspx");
        // Choosing division 0x55 (Div5 from Setup) on acctEntry.
        b.PostBack("lstDiv", "", ("lstDiv", "0x55"));
        return b;
    }

    [Fact]
    public void AcctEntryCascadesAndEntersTheCoupleInEachChosenDance()
    {
        Setup();
        var b = EntryPage(Account());
        // The division choice cascades: skill Skl5 (value 0x555555) becomes selected and heat 501
        // is listed.
        Assert.Contains("<option selected=\"selected\" value=\"0x555555\">Skl5</option>", b.Html);
        Assert.Contains("[501]", b.Html);
        var form = Browser.Form(b.Html);
        form["__EVENTTARGET"] = "btnAddEntry";
        form["__EVENTARGUMENT"] = "5001,5002";
        // The form is built by hand so lstStyle appears twice, once per heat, and both dances are
        // added in one post using the session's cookies.
        var content = new FormUrlEncodedContent(form.Where(f => f.Key != "lstStyle").Append(new("lstStyle", "0x55555501")).Append(new("lstStyle", "0x55555502")));
        using var http = new HttpClient(new HttpClientHandler { CookieContainer = b.Cookies });
        var html = http.PostAsync(b.Url, content).Result.Content.ReadAsStringAsync().Result;
        // fPostBack=1 in the reply is how the page signals the account page to refresh.
        Assert.Contains("id=\"fPostBack\" name=\"fPostBack\" value=\"1\"", html);
        // Each new entry takes its heat's fee, so ordered by uidht they read 25 and 30.
        Assert.Equal("25 30", string.Join(" ", Db.Rows("SELECT weventfee FROM dbentry WHERE leown=5001 AND lidlead=5001 AND lidfollow=5002 ORDER BY uidht").Select(r => r[0])));
    }

    [Fact]
    public void TeamDivisionLeavesTheFollowOffWhenTheAccountRefreshes()
    {
        Setup();
        Db.Exec("INSERT INTO dbheat (uidheat, wcurses, szdances, wfees, wheatno) VALUES (0x47555501,5,'W',25,503)");
        var b = Account();
        // The account page and its URL are kept so they can be restored after visiting acctEntry.
        var (page, url) = (b.Html, b.Url);
        b.Get("Registration/acctEntry.aspx");
        // Choosing division 0x47 on acctEntry is what the account page then reacts to.
        b.PostBack("lstDiv", "", ("lstDiv", "0x47"));   // Representative: one team per entry
        (b.Html, b.Url) = (page, url);
        // The AcctEntry postback goes back to regform2, and regform2 now disables the follow list.
        b.PostBack("AcctEntry");
        Assert.Matches("<select name=\"lstFComp\"[^>]*class=\"aspNetDisabled\"", b.Html);
    }

    [Fact]
    public void AcctEntryReportsMissingLeadAndDuplicates()
    {
        Setup();
        Entry(0x55555501, 5001, 5002);
        var b = EntryPage(Account());
        // A lead id of 0 is refused with a message.
        b.PostBack("btnAddEntry", "0,5002", ("lstStyle", "0x55555501"));
        Assert.Contains("Please Select/Create a Lead", Field(b.Html, "szMsg"));
        // Re-entering the couple in heat 501 is reported as a duplicate, and the entry count stays
        // 1.
        b.PostBack("btnAddEntry", "5001,5002", ("lstStyle", "0x55555501"));
        Assert.Contains("Competitor(s) already entered in:", Field(b.Html, "szMsg"));
        Assert.Equal(1, Convert.ToInt32(One("SELECT COUNT(*) FROM dbentry WHERE uidht=0x55555501")));
    }

    [Fact]
    public void MembershipCheckRefusesPublicEntryUntilFixedAndWarnsStaff()
    {
        Setup();
        // The member created with the 2099 USA Dance date counts as current. The other keeps the
        // default 2000 date.
        Member(M1, "Mem", "Ber", deUsa: "2099-01-01");
        Member(M2, "Old", "Card");
        Db.Exec("INSERT INTO dbcomp (lidno, lcown, szfirst, szlast) VALUES (?,5001,'Mem','Ber'),(?,5001,'Old','Card')", M1, M2);
        // The flag is restored in finally and also by Setup.
        Db.Exec("UPDATE mpbid_div SET fMembReq=3 WHERE bid=0x55");
        try
        {
            var b = EntryPage(Public(5001));
            b.PostBack("btnAddEntry", M1 + "," + M2, ("lstStyle", "0x55555501"));
            // The public entry is refused and a form to update the follow's membership number
            // appears instead.
            Assert.Contains("id=\"divFixMemb\"", b.Html);
            Assert.Contains("<span id=\"lblFollow\">Old</span>", b.Html);
            Assert.Null(One("SELECT uidht FROM dbentry WHERE lidfollow=?", M2));
            // The number posted through that form is written to the follow's idUSADance.
            b.Post(("txtUSAF", "12345"), ("btnUSAF", "Fix"));
            Assert.Equal("12345", One("SELECT idUSADance FROM _pelvito.subscribers WHERE widno=?", M2));
            b = EntryPage(Account());
            b.PostBack("btnAddEntry", M1 + "," + M2, ("lstStyle", "0x55555501"));
            // On the staff session the same couple's entry reports that it will be added, and the
            // row appears.
            Assert.Contains("Entry will be added", Field(b.Html, "szMsg"));
            Assert.NotNull(One("SELECT uidht FROM dbentry WHERE lidfollow=?", M2));
        }
        finally
        {
            Db.Exec("UPDATE mpbid_div SET fMembReq=0 WHERE bid=0x55");
        }
    }

    [Fact]
    public void ValidNdcaMembershipLetsThePublicEnter()
    {
        Setup();
        Member(M1, "Nd", "Lead");
        Member(M2, "Nd", "Follow");
        // Both members hold an NDCA date in 2099, and the division flag is 0x3000.
        Db.Exec("UPDATE _pelvito.subscribers SET deNDCA='2099-01-01' WHERE widno IN (?,?)", M1, M2);
        Db.Exec("INSERT INTO dbcomp (lidno, lcown, szfirst, szlast) VALUES (?,5001,'Nd','Lead'),(?,5001,'Nd','Follow')", M1, M2);
        Db.Exec("UPDATE mpbid_div SET fMembReq=0x3000 WHERE bid=0x55");
        try
        {
            var b = EntryPage(Public(5001));
            b.PostBack("btnAddEntry", M1 + "," + M2, ("lstStyle", "0x55555501"));
            Assert.DoesNotContain("id=\"divFixMemb\"", b.Html);
            Assert.NotNull(One("SELECT uidht FROM dbentry WHERE lidfollow=?", M2));
        }
        finally
        {
            Db.Exec("UPDATE mpbid_div SET fMembReq=0 WHERE bid=0x55");
        }
    }

    // ---- acctreport, accttix, EntryCheck

    [Fact]
    public void AccountStatementShowsTotalsDiscountAndEntries()
    {
        Setup();
        // Entries 30 plus tickets 20 make 50; a 10% discount takes off 5, leaving $45 due.
        Db.Exec("UPDATE dbacct SET wdiscount=10 WHERE lacctid=5001");
        Db.Exec("UPDATE mpbid_age SET wmin=19 WHERE bid=0x55");   // the couple, born 1990 and 1991, is too young in the event's year 2000
        Entry(0x55555502, 5001, 5002, fee: 30);
        Db.Exec("INSERT INTO dbsale (lsown, szpackage, szsectid, wsectno, szsession, cseats, wsubtotal) VALUES (5001,'Pkg5','Sec5',1,'1',1,20)");
        var b = Staff();
        var html = Regex.Replace(b.Get("Registration/acctreport.aspx"), "<[^>]+>", " ");
        Assert.Contains("Accounting for: Acct, Ann (5001)", html);
        Assert.Matches("Entry Fees Total:\\s+\\$30", html);
        Assert.Matches("Account Discount Applied \\(10%\\):\\s+-\\$5", html);
        Assert.Matches("Amount Due:\\s+\\$45", html);
        Assert.Contains("[502]", html);   // the entry's heat (the site reads the labels of its category once, at start)
        Assert.Contains("CHECK AGE REQ.", html);
    }

    [Fact]
    public void CompetitorSummaryShowsOnlyThatCompetitor()
    {
        Setup();
        Entry(0x55555502, 5001, 5002, fee: 30);
        Entry(0x55555501, 5003, 5002, fee: 25);
        var b = Staff();
        // With lidComp only 5003's entry counts: $25, no 5001 entry, and no payments section.
        var html = Regex.Replace(b.Get("Registration/acctreport.aspx?lidComp=5003"), "<[^>]+>", " ");
        Assert.Matches("Entry Fees Total:\\s+\\$25", html);
        Assert.Contains("Sam Spare", html);
        Assert.DoesNotContain("Lee Lead", html);
        Assert.DoesNotContain("Payments Total", html);
    }

    [Fact]
    public void AcctTixAddsTicketsAndTakesTheSeats()
    {
        Setup();
        // Two sections of 10 seats at 25 each, so 2 seats cost $50.
        Db.Exec("INSERT INTO dbtix (szsectid, wsectno, szsession, szpackage, cavail, fpass, wcost) VALUES ('Sec5',0,'1','Pkg5',10,0,25),('Sec5',1,'1','Pkg5',10,0,25)");
        var b = Staff();
        b.Get("accttix.aspx");
        b.PostBack("lstPackage", "", ("lstPackage", "Pkg5"));
        b.PostBack("lstSeating", "", ("lstSeating", "Sec5"));
        // Each list is posted in order because every choice fills the next one.
        b.PostBack("lstSession", "", ("lstSession", "0, 0, 0  1"));
        b.PostBack("lstSection", "", ("lstSection", "0"), ("SectId", "1"));
        b.PostBack("lstCount", "", ("lstCount", "2"), ("SectId", "1"));
        Assert.Contains("$50", b.Html);
        b.Post(("btnAddTix", "Add to Account"));
        Assert.Contains("id=\"fPostBack\" name=\"fPostBack\" value=\"1\"", b.Html);
        Assert.Equal("Pkg5 Sec5 2 50", string.Join(" ", Db.Rows("SELECT szpackage, szsectid, cseats, wsubtotal FROM dbsale WHERE lsown=5001").Single()));
        // Only section 1, the one chosen, drops from 10 to 8.
        Assert.Equal(8, Convert.ToInt32(One("SELECT cavail FROM dbtix WHERE szsectid='Sec5' AND wsectno=1")));
    }

    [Fact]
    public void AcctTixOffersHotelStartDaysForARoomPackage()
    {
        Setup();
        // croom 2 and fdbl 1 appear on the page as "2 hotel nights Double occupancy".
        Db.Exec("INSERT INTO dbtix (szsectid, wsectno, szsession, szpackage, cavail, fpass, wcost, croom, fdbl) VALUES ('Sec5',0,'1','Hotel5',10,0,200,2,1),('Sec5',1,'1','Hotel5',10,0,200,2,1)");
        var b = Staff();
        b.Get("accttix.aspx");
        b.PostBack("lstPackage", "", ("lstPackage", "Hotel5"));
        b.PostBack("lstSeating", "", ("lstSeating", "Sec5"));
        b.PostBack("lstSession", "", ("lstSession", "0, 2, 1  1"));
        Assert.Contains("INCLUDES: 2 hotel nights Double occupancy starting:", b.Html);
        // A start-day list must appear with a day name already selected.
        Assert.Matches("<select name=\"lstStartDay\"[^>]*>\\s*<option selected=\"selected\" value=\"\\w+day\">", b.Html);
    }

    [Fact]
    public void EntryCheckWarnsWhenLeadOrFollowIsAlreadyInTheHeat()
    {
        Setup();
        Entry(0x55555501, 5001, 5002);
        var b = Staff();
        // Three cases: the lead is already in the heat, the follow is, or neither is. Competitor
        // 5009 does not exist.
        foreach (var (lead, follow, warn) in new[] { ("5001", "5003", "*Lead is already entered"), ("5003", "5002", "*Follow is already entered"), ("5003", "5009", null) })
        {
            // Each Add replaces the previous pass's cookie with the same name, domain and path.
            b.Cookies.Add(new Cookie("lidLead", lead, "/", "127.0.0.1"));
            b.Cookies.Add(new Cookie("lidFollow", follow, "/", "127.0.0.1"));
            b.Get("EntryCheck.aspx?szItem=" + 0x55555501);
            if (warn == null) Assert.DoesNotContain("divWarn", b.Html);
            else Assert.Contains(warn, b.Html);
        }
        // The two heats share uidgroup 5555, so an entry in either one counts for both.
        Db.Exec("UPDATE dbheat SET uidgroup=5555 WHERE uidheat IN (0x55555501,0x55555502)");   // grouped, schedule unlocked
        // lidFollow still holds 5009 from the last loop pass, so only the lead can trigger the
        // warning.
        b.Cookies.Add(new Cookie("lidLead", "5001", "/", "127.0.0.1"));
        b.Get("EntryCheck.aspx?szItem=" + 0x55555501);
        Assert.Contains("*Lead is already entered", b.Html);   // lead 5001's entry in the heat itself
        b.Get("EntryCheck.aspx?szItem=" + 0x55555502);
        Assert.Contains("*Lead is already entered", b.Html);   // and in the other heat of the group
    }
}
