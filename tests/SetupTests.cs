/*
 * Drives the event's admin web pages end to end with a Browser session and checks the database
 * rows each action writes, using the shared FreshDatabase fixture. Each test logs in through At,
 * posts form fields or postbacks, and then reads the results back with Db queries or by scraping
 * the returned HTML with the Options, Rows and Field helpers. Rows the tests create use the
 * 4-suffixed ids and names so that Dispose and per-test deletes can remove them. Tests that change
 * shared event settings or ticket rows snapshot those values first and restore them in a finally
 * block. Within a test, later posts reuse the same Browser, so the order of posts matters.
 */
using System.Net;
using System.Text.RegularExpressions;
using Xunit;

namespace Onsite.Tests;

/// <summary>Login landing, SysMenu, Setup, Package, Debug, errorlog, cleanup, Confirm and Chair.
/// Rows: ids 4001-4099, session 4 (dbheat uidheat 4), heat numbers 49xx, judge 49, pad 204, names ending in 4.</summary>
public class SetupTests : IDisposable, IClassFixture<FreshDatabase>
{
    /// <summary>
    /// Table and filter for the one event row, appended after the schema prefix, so every settings
    /// query reads and writes the same row.
    /// </summary>
    static readonly string Evt = "gdbevent WHERE szid='dem'";

    /// <summary>
    /// xUnit builds a new instance for each test and calls Dispose after it, so these deletes run
    /// after every test in the class.
    /// </summary>
    public void Dispose()   // judges and the session change what other pages count
    {
        // The ranges match the 4001-4099 ids and the uidheat 4 session that the tests insert. The
        // LIKE patterns catch names such as RingSect4, BoxSect4 and GoldPkg4.
        Db.Exec("DELETE FROM dbofficial WHERE wid BETWEEN 4001 AND 4099");
        Db.Exec("DELETE FROM dbheat WHERE uidheat=4");
        // Unlike PackagePage's delete, this one has no wsectno condition.
        Db.Exec("DELETE FROM dbtix WHERE szsectid LIKE '%Sect4' OR szpackage LIKE '%Pkg4'");
    }

    /// <summary>
    /// Returns a Browser logged in for the named page and, if a path is given, fetches that path as
    /// well. For example, At("Setup", "Debug/Debug.aspx") logs in through Setup and then opens the
    /// debug page.
    /// </summary>
    static Browser At(string page, string path = null)
    {
        var b = new Browser();
        b.Login(page);
        if (path != null) b.Get(path);
        return b;
    }

    /// <summary>
    /// Reads a named form field from the last response. It gives null when the page has no such
    /// field.
    /// </summary>
    static string Field(Browser b, string name) => Browser.Form(b.Html).GetValueOrDefault(name);

    /// <summary>
    /// Returns the decoded text of each option in the select with the given id, in page order. The
    /// non-greedy singleline pattern stops at the first closing select tag. If no select matches,
    /// the list is empty. An option with tags inside it is skipped, because [^&lt;]* cannot cross
    /// them.
    /// </summary>
    static List<string> Options(string html, string id)
    {
        var sel = Regex.Match(html, "<select[^>]*id=\"" + id + "\"[^>]*>(.*?)</select>", RegexOptions.Singleline).Groups[1].Value;
        return Regex.Matches(sel, "<option[^>]*>([^<]*)</option>").Select(m => WebUtility.HtmlDecode(m.Groups[1].Value)).ToList();
    }

    /// <summary>
    /// Scrapes the table with the given id into one string array per row, skipping the first tr as
    /// the header. Each cell has its inner tags stripped, entities decoded and whitespace trimmed.
    /// A missing table yields an empty list.
    /// </summary>
    static List<string[]> Rows(string html, string id)
    {
        var t = Regex.Match(html, "<table[^>]*id=\"" + id + "\".*?</table>", RegexOptions.Singleline).Value;
        return Regex.Matches(t, "<tr[^>]*>(.*?)</tr>", RegexOptions.Singleline).Skip(1)
            .Select(r => Regex.Matches(r.Groups[1].Value, "<td[^>]*>(.*?)</td>", RegexOptions.Singleline)
                .Select(c => WebUtility.HtmlDecode(Regex.Replace(c.Groups[1].Value, "<[^>]+>", "")).Trim()).ToArray()).ToList();
    }

    /// <summary>
    /// The query must return exactly one row, since Single throws on zero rows or on several. Every
    /// column becomes a string, and a null becomes an empty string.
    /// </summary>
    static string[] Row(string sql, params object[] args) => Db.Rows(sql, args).Single().Select(v => Convert.ToString(v)).ToArray();

    /// <summary>
    /// Reads the event's fflags word as a long so that single bits can be masked out.
    /// </summary>
    static long Flags() => Convert.ToInt64(Db.Scalar("SELECT fflags FROM _pelvito." + Evt));

    // ---------------- login page and menu ----------------

    [Fact]
    public void LoginWithoutTheBitIsSentBackWithTheWarning()
    {
        // Recreates the login on each run so its password and priv are known. The assertions below
        // show that priv 0x28 lacks Setup access.
        Db.Exec("DELETE FROM dblogin WHERE szuser='menu4'");
        Db.Exec("INSERT INTO dblogin (szuser,szpwd,priv) VALUES ('menu4','menu4pw',0x28)");
        var b = new Browser();
        b.Login("Setup", "menu4", "menu4pw");
        // The refusal puts Warn=2 in the query string along with the warning text. The footer date
        // is matched by pattern, not by a fixed value.
        Assert.Contains("Warn=2", b.Url.Query);
        Assert.Contains("does not have access to Setup Page", b.Html);
        Assert.Matches("Last Updated: \\d+/\\d+/\\d{4}", b.Html);
    }

    [Fact]
    public void LandingListOpensThePackagePage()
    {
        var b = At("Package");
        // btnLockSeat shows that the Package form itself rendered.
        Assert.EndsWith("/Package/", b.Url.AbsolutePath);
        Assert.Contains("btnLockSeat", b.Html);
    }

    [Fact]
    public void SysMenuListsOnlyThePagesTheBitsAllowAndItemsOpen()
    {
        Db.Exec("DELETE FROM dblogin WHERE szuser='menu4'");
        Db.Exec("INSERT INTO dblogin (szuser,szpwd,priv) VALUES ('menu4','menu4pw',0x28)");
        var b = new Browser();
        b.Login("Package", "menu4", "menu4pw");
        b.Get("Common/SysMenu.aspx");
        // Collects the value attribute of every option on the menu page. The entries are relative
        // paths such as ../Package.
        var items = Regex.Matches(b.Html, "<option[^>]*value=\"([^\"]*)\"").Select(m => m.Groups[1].Value).ToList();
        Assert.Contains("../Package", items);
        Assert.Contains("../Registrar", items);
        Assert.DoesNotContain("../Setup", items);
        Assert.DoesNotContain("../Chair", items);
        Assert.Contains("GoToPage()", b.Html);
        // Fetching an item's path relative to Common must return 200 and land on the Package
        // folder.
        b.Get("Common/../Package");
        Assert.Equal(HttpStatusCode.OK, b.Status);
        Assert.EndsWith("/Package/", b.Url.AbsolutePath);
    }

    // ---------------- Setup: event settings ----------------

    [Fact]
    public void SaveAllWritesTheSettingsAndKeepsTheBitsItDoesNotOwn()
    {
        // Snapshots every column the post can change, in the same order as the restore UPDATE's
        // placeholders, so old can be passed straight back as its arguments.
        var old = Db.Rows("SELECT szTitle, szLocation, cMaxTot, wPCDiscA, szacctaddend, dstart, dend, fflags FROM _pelvito." + Evt)[0];
        // Sets bit 0x40000 first so the test can show that Save All leaves it alone.
        Db.Exec("UPDATE _pelvito.gdbevent SET fflags=fflags|0x40000 WHERE szid='dem'");
        try
        {
            var b = At("Setup");
            // A null value is how these tests leave a box unticked, as the chkSaveComp test shows
            // by clearing its bit that way.
            b.Post(("eventTitle", "Spring Ball 4"), ("eventLoc", "Hall 4"), ("wTotal", "7"), ("wPCDiscA", "12"),
                ("AcctAdd", "it's text"), ("dateStart", "03/14/2027"), ("dateEnd", "03/16/2027"),
                ("chkEntry", "on"), ("chkPublish", "on"), ("chkAccount", null), ("rate", "rdoRate"), ("SaveAll", "Save All"));
            // The apostrophe comes back as a backtick. Only the start date is compared; dateEnd is
            // restored but not checked.
            Assert.Equal(new[] { "Spring Ball 4", "Hall 4", "7", "12", "it`s text", "2027-03-14" },
                Row("SELECT szTitle, szLocation, cMaxTot, wPCDiscA, szacctaddend, DATE_FORMAT(dstart,'%Y-%m-%d') FROM _pelvito." + Evt));
            long fl = Flags();
            // Masking with 0x9003 keeps four bits. A result of 0x9001 means bits 0x8000, 0x1000
            // and 0x1 are set and 0x2 is clear.
            Assert.Equal(0x9001L, fl & 0x9003);                                        // the boxes and the rate radio
            Assert.Equal((long)old[7] & 0xFF000000L, fl & 0xFF000000L);               // start-up still finds the event
            Assert.Equal(0x40000L, fl & 0x40000);                                      // save-competitor-numbers kept
            Assert.Equal("Spring Ball 4", Field(b, "eventTitle"));                    // the form is reloaded
        }
        finally
        {
            // Restores the snapshot, which also puts bit 0x40000 back the way it was before the
            // test.
            Db.Exec("UPDATE _pelvito.gdbevent SET szTitle=?, szLocation=?, cMaxTot=?, wPCDiscA=?, szacctaddend=?, dstart=?, dend=?, fflags=? WHERE szid='dem'", old);
        }
    }

    [Fact]
    public void SaveCompetitorNumbersSwitchSetsAndClearsItsBit()
    {
        // Snapshots the whole flag word, so the finally block restores any other bit the switch
        // might change as well as this one.
        long old = Flags();
        try
        {
            Db.Exec("UPDATE _pelvito.gdbevent SET fflags=fflags&~0x40000 WHERE szid='dem'");
            var b = At("Setup");
            // PostBack names chkSaveComp as the event target with an empty argument. The stored
            // bit changes at once, with no Save All.
            b.PostBack("chkSaveComp", "", ("chkSaveComp", "on"));
            Assert.Equal(0x40000L, Flags() & 0x40000);
            b.PostBack("chkSaveComp", "", ("chkSaveComp", null));
            Assert.Equal(0L, Flags() & 0x40000);
        }
        finally
        {
            Db.Exec("UPDATE _pelvito.gdbevent SET fflags=? WHERE szid='dem'", old);
        }
    }

    [Fact]
    public void MerchantSettingsAreSavedAndABlankServiceClearsThem()
    {
        var b = At("Setup");
        // The merchant button saves the three values into the service, account and password
        // columns.
        b.Post(("lstMerch", "PP"), ("txtMerchID", "acct4"), ("txtMerchAlt", "key4"), ("btnSaveMerch", "Save Merchant"));
        Assert.Equal(new[] { "PP", "acct4", "key4" }, Row("SELECT szccservice, szccaccount, szccpwd FROM _pelvito." + Evt));
        // With a blank service, the account and key posted alongside it are dropped too. Row turns
        // NULL into an empty string, so either stored form passes.
        b.Post(("lstMerch", ""), ("txtMerchID", "acct4"), ("txtMerchAlt", "key4"), ("btnSaveMerch", "Save Merchant"));
        Assert.Equal(new[] { "", "", "" }, Row("SELECT szccservice, szccaccount, szccpwd FROM _pelvito." + Evt));
    }

    [Fact]
    public void PublicLinksCarryTheEventId()
    {
        // Both public links end with event=dem, the same szid the Evt filter uses.
        var b = At("Setup");
        Assert.Contains("href=\"https://register.pelvito.example?event=dem\"", b.Html);
        Assert.Contains("href=\"http://results.pelvito.example?event=dem\"", b.Html);
    }

    // ---------------- Setup: event logins ----------------

    static (string, string)[] NoBoxes(Browser b) =>
        Browser.Form(b.Html).Keys.Where(k => Regex.IsMatch(k, "^chk(Setup|Build|Tix|Fin|Reg|Report|Sched|Email|Chair|Alt1|Alt2|Scrut)$"))
            .Select(k => (k, (string)null)).ToArray();

    [Fact]
    public void EventLoginsAreAddedUpdatedAndDeleted()
    {
        // Removes a login left over from an earlier run; Dispose never touches dblogin.
        Db.Exec("DELETE FROM dblogin WHERE szuser='desk4'");
        var b = At("Setup");
        // NoBoxes unticks every privilege box on the page, so only chkReg and chkSched are set.
        // The stored priv is then 96.
        b.Post(NoBoxes(b).Concat(new[] { ("txtUName", "desk4"), ("txtUPass", "pass4"), ("chkReg", "on"), ("chkSched", "on"), ("btnAddUser", "Add") }).ToArray());
        Assert.Equal(new[] { "pass4", "96" }, Row("SELECT szpwd, priv FROM dblogin WHERE szuser='desk4'"));
        // The login's list value starts with its priv and a dash, such as 96-..., and that value
        // is what selecting it posts back.
        var item = Regex.Match(b.Html, "<option[^>]*value=\"([^\"]*)\">desk4<").Groups[1].Value;
        Assert.StartsWith("96-", item);

        // Selecting the login through its list postback refills the name and the boxes from the
        // stored row.
        b.PostBack("ExUser", "", ("ExUser", item));
        Assert.Equal("desk4", Field(b, "txtUName"));
        Assert.Equal("on", Field(b, "chkReg"));
        b.Post(("txtUPass", "ab"), ("chkChair", "on"), ("btnUpdUser", "Update"));          // short password: kept
        // Adding chkChair raises priv from 96 to 224, a rise of 128. The two-character password
        // leaves szpwd as pass4.
        Assert.Equal(new[] { "pass4", "224" }, Row("SELECT szpwd, priv FROM dblogin WHERE szuser='desk4'"));
        // A password of four or more characters is long enough to replace the stored one.
        b.Post(("txtUPass", "newpass4"), ("btnUpdUser", "Update"));
        Assert.Equal("newpass4", Db.Scalar("SELECT szpwd FROM dblogin WHERE szuser='desk4'"));

        // Delete is posted with no name field of its own, and afterwards the desk4 row is gone.
        b.Post(("btnDelUser", "Delete"));
        Assert.Equal(0L, Convert.ToInt64(Db.Scalar("SELECT count(*) FROM dblogin WHERE szuser='desk4'")));
    }

    [Fact]
    public void NewLoginNeedsAFourCharacterPasswordAndAPrivilege()
    {
        Db.Exec("DELETE FROM dblogin WHERE szuser='desk4'");
        var b = At("Setup");
        // A three-character password gets this message, spelled as the page spells it.
        b.Post(NoBoxes(b).Concat(new[] { ("txtUName", "desk4"), ("txtUPass", "abc"), ("chkReg", "on"), ("btnAddUser", "Add") }).ToArray());
        Assert.Contains("Password To Short", b.Html);
        // Four characters pass the length check, but with every box unticked the add is refused.
        b.Post(NoBoxes(b).Concat(new[] { ("txtUName", "desk4"), ("txtUPass", "abcd"), ("btnAddUser", "Add") }).ToArray());
        Assert.Contains("No Privileges selected", b.Html);
        Assert.Equal(0L, Convert.ToInt64(Db.Scalar("SELECT count(*) FROM dblogin WHERE szuser='desk4'")));
    }

    // ---------------- Setup: officials ----------------

    static void Roster()
    {
        // Clears these ids from both the event panel and the shared roster, plus any roster row
        // with the Zeta4 surname, so the three inserts cannot collide.
        Db.Exec("DELETE FROM dbofficial WHERE wid BETWEEN 4001 AND 4099");
        Db.Exec("DELETE FROM _pelvito.gdbofficial WHERE wid BETWEEN 4001 AND 4099 OR szlast='Zeta4'");
        Db.Exec("INSERT INTO _pelvito.gdbofficial (wid,szfirst,szlast) VALUES (4001,'Ann','Zeta4'),(4002,'Bob','Zeta4'),(4003,'Cy','Zeta4')");
    }

    /// <summary>
    /// Panel option texts filtered to this test's Zeta4 officials, so other panel entries cannot
    /// change the counts.
    /// </summary>
    static List<string> Panel(Browser b) => Options(b.Html, "lstPanel").Where(s => s.Contains("Zeta4")).ToList();

    [Fact]
    public void OfficialsAreAddedToThePanelWithTheirRole()
    {
        Roster();
        var b = At("Setup");
        Assert.DoesNotContain("btnOffCreate", b.Html);   // the roster's buttons that the code hides
        Assert.DoesNotContain("btnOffEmail", b.Html);
        // Choosing a roster entry posts back with lstPanel unselected. The page then fills the
        // name fields from the roster row.
        b.PostBack("lstPELVITO", "", ("lstPELVITO", "4001"), ("lstPanel", null));
        Assert.Equal("Ann", Field(b, "offFirst"));
        Assert.Equal("Zeta4", Field(b, "offLast"));
        b.Post(("lstPELVITO", "4001"), ("lstPanel", null), ("offRole", "Adjudicator"), ("btnAddPanel", "Add to panel"));
        b.Post(("lstPELVITO", "4002"), ("lstPanel", null), ("offRole", "Adjudicator"), ("btnAddPanel", "Add to panel"));
        b.Post(("lstPELVITO", "4003"), ("lstPanel", null), ("offRole", "Deck Captain"), ("btnAddPanel", "Add to panel"));
        // Holds each official's wjid, ordered by wid: index 0 and 1 are the two adjudicators and
        // index 2 is the deck captain.
        var j = Db.Rows("SELECT wid, wjid FROM dbofficial WHERE wid BETWEEN 4001 AND 4003 ORDER BY wid").Select(r => Convert.ToInt64(r[1])).ToList();
        // Adjudicators get consecutive judge numbers from 10 upward, and the deck captain gets 0.
        Assert.True(j[0] >= 10);
        Assert.Equal(j[0] + 1, j[1]);
        Assert.Equal(0L, j[2]);
        // Panel text reads "number) last, first - role", and a wjid of 0 shows as --.
        Assert.Contains("--) Zeta4, Cy - Deck Captain", Panel(b));
        Assert.Contains(j[1] + ") Zeta4, Bob - Adjudicator", Panel(b));
    }

    [Fact]
    public void AddingToThePanelNeedsARosterChoiceAndARole()
    {
        Roster();
        var b = At("Setup");
        // Each post lacks one of the two inputs, and neither may add a row.
        b.Post(("lstPELVITO", "4001"), ("lstPanel", null), ("offRole", ""), ("btnAddPanel", "Add to panel"));
        Assert.Contains("Please enter a role", b.Html);
        b.Post(("lstPELVITO", null), ("lstPanel", null), ("offRole", "Adjudicator"), ("btnAddPanel", "Add to panel"));
        Assert.Contains("must be selected", b.Html);
        Assert.Equal(0L, Convert.ToInt64(Db.Scalar("SELECT count(*) FROM dbofficial WHERE wid BETWEEN 4001 AND 4099")));
    }

    [Fact]
    public void PanelOfficialsMoveUpAndDownAndAreDeleted()
    {
        Roster();
        // Numbers the judges 100 above the highest existing wjid so they sort after every other
        // official. For example, a max of 12 gives 112 and 113.
        long top = Convert.ToInt64(Db.Scalar("SELECT COALESCE(max(wjid),0) FROM dbofficial")) + 100;
        Db.Exec("INSERT INTO dbofficial (wid,wjid,szlast,szfirst,szRole) VALUES (4001,?,'Zeta4','Ann','Adjudicator'),(4002,?,'Zeta4','Bob','Adjudicator')", top, top + 1);
        var b = At("Setup");
        // Up on 4002 swaps its wjid with the entry above it, giving 4002 top and 4001 top+1.
        b.Post(("lstPanel", "4002"), ("lstPELVITO", null), ("btnOffUp", "Up"));
        Assert.Equal(top, Convert.ToInt64(Db.Scalar("SELECT wjid FROM dbofficial WHERE wid=4002")));
        Assert.Equal(top + 1, Convert.ToInt64(Db.Scalar("SELECT wjid FROM dbofficial WHERE wid=4001")));
        Assert.Equal(new[] { top + ") Zeta4, Bob - Adjudicator", top + 1 + ") Zeta4, Ann - Adjudicator" }, Panel(b));
        // Down moves 4002 back to top+1.
        b.Post(("lstPanel", "4002"), ("lstPELVITO", null), ("btnOffDown", "Down"));
        Assert.Equal(top + 1, Convert.ToInt64(Db.Scalar("SELECT wjid FROM dbofficial WHERE wid=4002")));
        // Deleting 4001 leaves only 4002 in the id range and one Zeta4 entry on the panel.
        b.Post(("lstPanel", "4001"), ("lstPELVITO", null), ("btnOffDel", "Delete"));
        Assert.Equal(new[] { "4002" }, Row("SELECT wid FROM dbofficial WHERE wid BETWEEN 4001 AND 4099"));
        Assert.Single(Panel(b));
    }

    // ---------------- Package ----------------

    static Browser PackagePage()
    {
        // INSERT IGNORE leaves any existing row for uidheat 4 as it is, so every package test can
        // call this.
        Db.Exec("INSERT IGNORE INTO dbheat (uidheat,wcurses) VALUES (4,4)");
        // Removes only rows with wsectno >= 0. Negative section numbers hold the fee and lock
        // rows, which these tests snapshot or reset on their own.
        Db.Exec("DELETE FROM dbtix WHERE wsectno>=0 AND (szsectid LIKE '%Sect4' OR szpackage LIKE '%Pkg4')");
        return At("Package");
    }

    /// <summary>
    /// Index of session 4 in the seat session list, or -1 if it is missing. Created rows store this
    /// index as szsession, so if the list reads 1,2,3,4 they store 3.
    /// </summary>
    static int Session4(Browser b) => Options(b.Html, "lstSeatSes").IndexOf("4");

    [Fact]
    public void CompetitorFeesAreSaved()
    {
        // Snapshots the three fee rows at wsectno -5 to -3; the finally block restores them by
        // section number.
        var old = Db.Rows("SELECT wsectno, szpackage, wcost, wsort FROM dbtix WHERE wsectno BETWEEN -5 AND -3");
        var b = PackagePage();
        try
        {
            b.Post(("txtYouthAge", "16"), ("txtYouthFee", "25"), ("txtYouthDesc", "Youth 4"), ("txtAdultFee", "40"),
                ("txtAdultDesc", "Adult 4"), ("txtProFee", "60"), ("txtProDesc", "Pro 4"), ("btnCompFee", "Save Fees"));
            // Descending order gives youth at -3, adult at -4 and pro at -5. The youth age 16 is
            // stored as wsort on all three rows.
            var r = Db.Rows("SELECT concat_ws(' ', szpackage, wcost, wsort) FROM dbtix WHERE wsectno BETWEEN -5 AND -3 ORDER BY wsectno DESC").Select(x => x[0]);
            Assert.Equal(new[] { "Youth 4 25 16", "Adult 4 40 16", "Pro 4 60 16" }, r);
            // A fresh GET still shows the saved description, so the fields are loaded from the
            // database.
            b.Get("Package/");
            Assert.Equal("Adult 4", Field(b, "txtAdultDesc"));
        }
        finally
        {
            foreach (var o in old) Db.Exec("UPDATE dbtix SET szpackage=?, wcost=?, wsort=? WHERE wsectno=?", o[1], o[2], o[3], o[0]);
        }
    }

    [Fact]
    public void SeatingAndPackagesLockAndUnlockTogether()
    {
        var b = PackagePage();
        // Starts with both lock rows unlocked, then reloads so the buttons show their Lock
        // captions.
        Db.Exec("UPDATE dbtix SET fpass=0 WHERE wsectno IN (-1,-2)");
        b.Get("Package/");
        // Lists fpass for section -1 and then -2. The assertions show that -1 is the seating lock
        // and -2 the package lock.
        Func<string> locks = () => (string)Db.Scalar("SELECT group_concat(fpass ORDER BY wsectno DESC) FROM dbtix WHERE wsectno IN (-1,-2)");
        try
        {
            b.Post(("btnLockSeat", "Lock Seating"));
            Assert.Equal("1,0", locks());
            // While seating is locked, the seating table is hidden but the package table still
            // shows.
            Assert.DoesNotContain("id=\"tblSeating\"", b.Html);
            Assert.Contains("id=\"tblPackage\"", b.Html);
            b.Post(("btnLockSeat", "Unlock Seating"));
            b.Post(("btnLockPkg", "Lock Packages"));                   // locking packages locks seats too
            Assert.Equal("1,1", locks());
            Assert.Contains("value=\"Unlock Packages\"", b.Html);
            Assert.Contains("Packages are locked", b.Html);
            b.Post(("btnLockSeat", "Unlock Seating"));                 // unlocking seats unlocks packages
            Assert.Equal("0,0", locks());
            Assert.Contains("id=\"tblPackage\"", b.Html);
        }
        finally
        {
            Db.Exec("UPDATE dbtix SET fpass=0 WHERE wsectno IN (-1,-2)");
        }
    }

    [Fact]
    public void SeatSectionsAreCreatedPerSession()
    {
        var b = PackagePage();
        // Both validation messages appear together for a non-numeric section count and an empty
        // label.
        b.Post(("txtCSects", "x"), ("txtSeatLbl", ""), ("txtCSeats", "10"), ("btnCreateSeat", "Create Seating"));
        Assert.Contains("Sections must be numeric", b.Html);
        Assert.Contains("Seat Description must be entered", b.Html);
        int s = Session4(b);
        // Creates sections 1 and 2 with ten seats each, all available, both stored under session
        // index s.
        b.Post(("txtCSects", "2"), ("txtSeatLbl", "RingSect4"), ("txtCSeats", "10"), ("lstSeatSes", "4"), ("btnCreateSeat", "Create Seating"));
        var r = Db.Rows("SELECT concat_ws(' ', wsectno, szsession, cseat, cavail) FROM dbtix WHERE szsectid='RingSect4' ORDER BY wsectno").Select(x => x[0]);
        Assert.Equal(new[] { "1 " + s + " 10 10", "2 " + s + " 10 10" }, r);
        Assert.Contains("RingSect4", Options(b.Html, "lstPkgSeat"));
        // Column 1 of the DGSeats grid holds the section label.
        Assert.Equal(2, Rows(b.Html, "DGSeats").Count(x => x[1] == "RingSect4"));
    }

    [Fact]
    public void PackageIsCreatedWithItsSessionsAndFlags()
    {
        var b = PackagePage();
        b.Post(("txtCSects", "1"), ("txtSeatLbl", "RingSect4"), ("txtCSeats", "5"), ("lstSeatSes", "4"), ("btnCreateSeat", "Create Seating"));
        // A non-numeric hotel-night count and an empty description each give their own message.
        b.Post(("txtPkgDesc", ""), ("lstPkgSeat", "RingSect4"), ("txtCHotel", "two"), ("txtPkgCost", "150"), ("Button1", "Create Package"));
        Assert.Contains("Hotel Nights must be numeric", b.Html);
        Assert.Contains("Ticket Description must be entered", b.Html);
        int s = Session4(b);
        // Only chkPkgPro among the three type boxes is ticked. The package row lands at wsectno 0
        // with fpass 9.
        b.Post(("txtPkgDesc", "GoldPkg4"), ("lstPkgSeat", "RingSect4"), ("lstPkgSes", "4"), ("txtCHotel", "2"), ("chkHotelDbl", "on"),
            ("chkPkgPro", "on"), ("chkPkgAm", null), ("chkPkgSpec", null), ("txtPkgRqd", "ID"), ("txtPkgCost", "150"), ("Button1", "Create Package"));
        // s + "" turns the index into a string to match Row's converted columns.
        Assert.Equal(new[] { s + "", "RingSect4", "2", "1", "150", "ID", "9" },
            Row("SELECT szsession, szsectid, croom, fdbl, wcost, szreq, fpass FROM dbtix WHERE szpackage='GoldPkg4' AND wsectno=0"));
        Assert.Contains(Rows(b.Html, "DGPackage"), x => x[1] == "GoldPkg4");
    }

    /// <summary>
    /// Puts row i into edit mode with an Edit$i postback and returns that row's control prefix. The
    /// first data row is ctl02, so i 0 gives DGSeats$ctl02$ and i 11 gives DGSeats$ctl13$.
    /// </summary>
    static string EditRow(Browser b, string grid, int i)
    {
        b.PostBack(grid, "Edit$" + i);
        return grid + "$ctl" + (i + 2).ToString("00") + "$";
    }

    [Fact]
    public void SeatRowsAreEditedRenamedAndDeleted()
    {
        var b = PackagePage();
        b.Post(("txtCSects", "2"), ("txtSeatLbl", "RingSect4"), ("txtCSeats", "10"), ("lstSeatSes", "4"), ("btnCreateSeat", "Create Seating"));
        // Finds section 2 of RingSect4 by its label and section-number columns. The index is also
        // the grid row number EditRow needs.
        int i = Rows(b.Html, "DGSeats").FindIndex(x => x[1] == "RingSect4" && x[2] == "2");
        var p = EditRow(b, "DGSeats", i);
        // Posting the row's ctl00 control saves the edit. ctl04 and ctl05 carry the seat count and
        // the available count.
        b.PostBack(p + "ctl00", "", (p + "ctl04", "8"), (p + "ctl05", "5"));
        Assert.Equal(new[] { "8", "5" }, Row("SELECT cseat, cavail FROM dbtix WHERE szsectid='RingSect4' AND wsectno=2"));
        // Section 1 keeps ten seats, so the count edit touches only the edited row.
        Assert.Equal(new[] { "10", "10" }, Row("SELECT cseat, cavail FROM dbtix WHERE szsectid='RingSect4' AND wsectno=1"));

        p = EditRow(b, "DGSeats", i);
        // Changing the label in ctl03 renames both sections of the group, not just the edited row.
        b.PostBack(p + "ctl00", "", (p + "ctl03", "BoxSect4"));
        Assert.Equal(2L, Convert.ToInt64(Db.Scalar("SELECT count(*) FROM dbtix WHERE szsectid='BoxSect4'")));

        i = Rows(b.Html, "DGSeats").FindIndex(x => x[1] == "BoxSect4" && x[2] == "1");
        // Builds the Delete button name with the same ctl numbering as EditRow; only section 1 is
        // removed.
        b.PostBack("DGSeats$ctl" + (i + 2).ToString("00") + "$DelButton");
        Assert.Equal(new[] { "2" }, Row("SELECT wsectno FROM dbtix WHERE szsectid='BoxSect4'"));
    }

    [Fact]
    public void PackageRowsAreEditedRenamedAndDeleted()
    {
        var b = PackagePage();
        b.Post(("txtCSects", "1"), ("txtSeatLbl", "RingSect4"), ("txtCSeats", "5"), ("lstSeatSes", "4"), ("btnCreateSeat", "Create Seating"));
        b.Post(("txtPkgDesc", "GoldPkg4"), ("lstPkgSeat", "RingSect4"), ("lstPkgSes", "4"), ("txtCHotel", "2"), ("chkHotelDbl", "on"),
            ("chkPkgPro", "on"), ("txtPkgRqd", ""), ("txtPkgCost", "150"), ("Button1", "Create Package"));
        int i = Rows(b.Html, "DGPackage").FindIndex(x => x[1] == "GoldPkg4");
        var p = EditRow(b, "DGPackage", i);
        // Clears ctl05 and ctl11, ticks ctl10, sets ctl12 to 3 and posts a 30-character
        // requirement.
        b.PostBack(p + "ctl00", "", (p + "ctl06", "175"), (p + "ctl05", null), (p + "ctl10", "on"), (p + "ctl11", null),
            (p + "ctl12", "3"), (p + "ctl13", new string('R', 30)));
        // croom is not posted and stays 2. szreq is cut to 25 characters.
        Assert.Equal(new[] { "2", "0", "175", "3", "3", new string('R', 25) },
            Row("SELECT croom, fdbl, wcost, fpass, wsort, szreq FROM dbtix WHERE szpackage='GoldPkg4'"));

        p = EditRow(b, "DGPackage", i);
        // Renaming the description moves the single package row to SilverPkg4.
        b.PostBack(p + "ctl00", "", (p + "ctl03", "SilverPkg4"));
        Assert.Equal(1L, Convert.ToInt64(Db.Scalar("SELECT count(*) FROM dbtix WHERE szpackage='SilverPkg4'")));

        i = Rows(b.Html, "DGPackage").FindIndex(x => x[1] == "SilverPkg4");
        b.PostBack("DGPackage$ctl" + (i + 2).ToString("00") + "$DelButton");
        Assert.Equal(0L, Convert.ToInt64(Db.Scalar("SELECT count(*) FROM dbtix WHERE szpackage='SilverPkg4'")));
    }

    [Fact]
    public void ClearPackagesThenClearAllEmptyTheGrids()
    {
        // The snapshot SELECT and the restore INSERT share this column list, so the values line up
        // by position.
        const string cols = "szsectid,wsectno,szsession,szpackage,cseat,cavail,fpass,croom,fdbl,wcost,szreq,wsort";
        var b = PackagePage();
        var others = Db.Rows("SELECT " + cols + " FROM dbtix WHERE wsectno>=0");   // put back afterwards
        try
        {
            b.Post(("txtCSects", "1"), ("txtSeatLbl", "RingSect4"), ("txtCSeats", "5"), ("lstSeatSes", "4"), ("btnCreateSeat", "Create Seating"));
            b.Post(("txtPkgDesc", "GoldPkg4"), ("lstPkgSeat", "RingSect4"), ("lstPkgSes", "4"), ("txtCHotel", "0"), ("txtPkgCost", "1"), ("Button1", "Create Package"));
            // Clear Packages removes every wsectno 0 row but keeps the seat section.
            b.Post(("btnClearPkg", "Clear Packages"));
            Assert.Equal(0L, Convert.ToInt64(Db.Scalar("SELECT count(*) FROM dbtix WHERE wsectno=0")));
            Assert.Equal(1L, Convert.ToInt64(Db.Scalar("SELECT count(*) FROM dbtix WHERE szsectid='RingSect4'")));
            b.Post(("btnClearAll", "Clear All"));
            Assert.Equal(0L, Convert.ToInt64(Db.Scalar("SELECT count(*) FROM dbtix WHERE wsectno>=0")));
            // Clear All keeps the negative-numbered rows, which include the two lock rows -1 and
            // -2.
            Assert.True(Convert.ToInt64(Db.Scalar("SELECT count(*) FROM dbtix WHERE wsectno<0")) >= 2);
            Assert.DoesNotContain(Rows(b.Html, "DGSeats"), x => x[1] == "RingSect4");
        }
        finally
        {
            // INSERT IGNORE skips any row that would duplicate an existing key.
            foreach (var o in others)
                Db.Exec("INSERT IGNORE INTO dbtix (" + cols + ") VALUES (?,?,?,?,?,?,?,?,?,?,?,?)", o);
        }
    }

    // ---------------- Debug ----------------

    [Fact]
    public void OpenStatusStreamIsListedAndDropped()
    {
        using var s = new System.Net.Sockets.Socket(System.Net.Sockets.SocketType.Stream, System.Net.Sockets.ProtocolType.Tcp);
        s.Bind(new IPEndPoint(IPAddress.Parse("127.0.0.204"), 0));
        s.Connect("127.0.0.1", 8080);
        s.Send(System.Text.Encoding.ASCII.GetBytes("GET /EventStatInit.aspx?prefs=h4 HTTP/1.1\r\nHost: 127.0.0.1:8080\r\n\r\n"));
        var b = At("Setup");
        // Polls up to 50 times at 200 ms, about ten seconds, until the entry appears.
        for (int n = 0; n < 50 && !b.Html.Contains("IP: 204,"); n++)
        {
            Thread.Sleep(200);
            b.Get("Debug/Debug.aspx");
        }
        // The entry shows the last octet, a status and the prefs value h4 from the query string,
        // next to a Kill call for that IP.
        Assert.Contains("Kill(\"Request\",204)'>IP: 204, Status: True, Prefs: h4", b.Html);
        // Posting the type and the IP drops the stream, and the reloaded page no longer lists it.
        b.Post(("chType", "Request"), ("ipAddr", "204"));
        Assert.DoesNotContain("IP: 204,", b.Html);
    }

    /// <summary>
    /// Column 0 holds the heat number and column 4 the marks.
    /// </summary>
    static List<string[]> Log(Browser b) => Rows(b.Html, "tblLog");

    [Fact]
    public void MarksLogIsFilteredByHeatAndJudge()
    {
        Db.Exec("DELETE FROM logging WHERE wHeatNo BETWEEN 4900 AND 4999");
        Db.Exec("DELETE FROM dbofficial WHERE wid=4010");
        // Judge 49 is on the panel as wid 4010. The log rows include one from judge 48 and one
        // from heat 4902.
        Db.Exec("INSERT INTO dbofficial (wid,wjid,szLast,szFirst,szRole) VALUES (4010,49,'Judge4','Jo','Adjudicator')");
        Db.Exec("INSERT INTO logging (wHeatNo,jId,chDance,szHeatId,szMarks) VALUES (4901,49,'W','0','1234'),(4901,48,'T','0','4321'),(4902,49,'F','0','5555')");
        var b = At("Setup", "Debug/Debug.aspx");
        // With no filter posted, the table is empty.
        Assert.Empty(Log(b));
        b.Post(("wHeatNo", "4901"), ("btnShow", "Show"));
        // The heat filter alone returns both judges' rows, with judge 48's row first.
        Assert.Equal(new[] { "4321", "1234" }, Log(b).Select(r => r[4]));
        b.Post(("wHeatNo", "4901"), ("lJudge", "49"), ("btnShow", "Show"));
        Assert.Equal(new[] { "1234" }, Log(b).Select(r => r[4]));
        b.Post(("wHeatNo", ""), ("lJudge", "49"), ("btnShow", "Show"));
        // With the heat blank, only the judge filter applies. Rows outside heats 49xx are dropped
        // and the rest sorted before comparing.
        Assert.Equal(new[] { "1234", "5555" }, Log(b).Where(r => r[0].StartsWith("49")).Select(r => r[4]).OrderBy(x => x));
    }

    [Fact]
    public void PurgeDropsOnlyLogRowsOlderThanFourHours()
    {
        Db.Exec("DELETE FROM logging WHERE wHeatNo BETWEEN 4900 AND 4999");
        // One row is stamped now and one five hours back, one on each side of the four-hour
        // cutoff.
        Db.Exec("INSERT INTO logging (wHeatNo,jId,chDance,szHeatId,szMarks,dstamp) VALUES (4903,49,'W','0','1',now()),(4904,49,'W','0','2',now() - INTERVAL 5 HOUR)");
        var b = At("Setup", "Debug/Debug.aspx");
        b.Post(("btnDelLog", "Purge"));
        // Row needs exactly one surviving 49xx row, so 4904 is gone and 4903 is kept.
        Assert.Equal(new[] { "4903" }, Row("SELECT wHeatNo FROM logging WHERE wHeatNo BETWEEN 4900 AND 4999"));
    }

    [Fact]
    public void QuickPickButtonSwitchesItsState()
    {
        var b = At("Setup", "Debug/Debug.aspx");
        b.Post(("btnQuickPick", "x"));
        // The pattern matches either caption. The test needs only that two presses give one of
        // each, whatever the starting state.
        var first = Regex.Match(b.Html, "value=\"(Turn QuikPik O\\w+)\"").Groups[1].Value;
        b.Post(("btnQuickPick", "x"));
        var second = Regex.Match(b.Html, "value=\"(Turn QuikPik O\\w+)\"").Groups[1].Value;
        Assert.Equal(new[] { "Turn QuikPik OFF", "Turn QuikPik ON" }.OrderBy(x => x), new[] { first, second }.OrderBy(x => x));
    }

    // ---------------- error log, cleanup, Confirm, Chair ----------------

    [Fact]
    public void ErrorLogListsNewestFirstAndClears()
    {
        // Snapshots the whole log; the finally block reinserts it in case the clear removes those
        // rows.
        var others = Db.Rows("SELECT szError, dstamp FROM _pelvito.errorlog");
        // Timestamps a minute either side of now fix the expected order. The angle brackets check
        // that the text is HTML-encoded.
        Db.Exec("INSERT INTO _pelvito.errorlog (szError,dstamp) VALUES ('older <err4>', now() - INTERVAL 1 MINUTE),('newer err4', now() + INTERVAL 1 MINUTE)");
        try
        {
            var b = new Browser();
            b.Get("errorlog.aspx");
            // Newest first means the newer entry appears earlier in the page.
            int newer = b.Html.IndexOf("newer err4"), older = b.Html.IndexOf("older &lt;err4&gt;");
            Assert.True(newer >= 0 && older > newer);
            // A bare post with no fields clears the log.
            b.Post();
            Assert.DoesNotContain("err4", b.Html);
            Assert.Equal(0L, Convert.ToInt64(Db.Scalar("SELECT count(*) FROM _pelvito.errorlog WHERE szError LIKE '%err4%'")));
        }
        finally
        {
            // Removes the test rows in case an assertion failed before the clear.
            Db.Exec("DELETE FROM _pelvito.errorlog WHERE szError LIKE '%err4%'");
            foreach (var o in others) Db.Exec("INSERT INTO _pelvito.errorlog (szError,dstamp) VALUES (?,?)", o);
        }
    }

    [Fact]
    public void CleanupMergesSpellingsAcrossAccountsAndCompetitors()
    {
        Db.Exec("DELETE FROM dbacct WHERE lacctid BETWEEN 4001 AND 4099");
        Db.Exec("DELETE FROM dbcomp WHERE lidno BETWEEN 4001 AND 4099");
        // Between them, the two accounts and two competitors spell the studio three ways.
        Db.Exec("INSERT INTO dbacct (lacctid,szstudioname) VALUES (4001,'Star Dance4'),(4002,'StarDance4')");
        Db.Exec("INSERT INTO dbcomp (lidno,szSchool) VALUES (4001,'Star Dnce4'),(4002,'StarDance4')");
        var b = At("Setup", "cleanup.aspx");
        // Choosing szstudioname lists the distinct spellings from both tables. StarDance4 occurs
        // in each table but is listed once, so there are three.
        b.PostBack("selField", "", ("selField", "szstudioname"), ("lstFrom", null));
        Assert.Equal(new[] { "Star Dance4", "Star Dnce4", "StarDance4" }, Options(b.Html, "lstFrom").Where(x => x.StartsWith("Star") && x.EndsWith("4")));
        // Converting StarDance4 to Star Dance4 rewrites it in both tables. Star Dnce4 was not
        // selected, so it stays.
        b.Post(("lstFrom", "StarDance4"), ("txtTo", "Star Dance4"), ("btnConvert", "Convert"));
        Assert.Equal(new[] { "Star Dance4", "Star Dnce4" }, Options(b.Html, "lstFrom").Where(x => x.StartsWith("Star") && x.EndsWith("4")));
        Assert.Equal("Star Dance4", Db.Scalar("SELECT szstudioname FROM dbacct WHERE lacctid=4002"));
        Assert.Equal("Star Dance4", Db.Scalar("SELECT szSchool FROM dbcomp WHERE lidno=4002"));
        Assert.Equal("Star Dnce4", Db.Scalar("SELECT szSchool FROM dbcomp WHERE lidno=4001"));
    }

    [Fact]
    public void ConfirmLinkCreatesTheAccountOnce()
    {
        // Clears both the pending and the confirmed rows for this address.
        Db.Exec("DELETE FROM _pelvito.toconfirm WHERE szEmail='new4@x.example'");
        Db.Exec("DELETE FROM _pelvito.gdbacct WHERE szEmail='new4@x.example'");
        Db.Exec("INSERT INTO _pelvito.toconfirm (szFirst,szLast,szEmail,szPwd,szValidate) VALUES ('Nia','Four','new4@x.example','pw4','key4abc')");
        var b = new Browser();
        // em and ky must match the pending row's email and szValidate value.
        b.Get("Confirm.aspx?em=new4@x.example&ky=key4abc");
        Assert.Contains("Your account is confirmed", b.Html);
        Assert.DoesNotContain("not valid", b.Html);
        // Row turns NULL into an empty string, so an empty or NULL szidlist both pass.
        Assert.Equal(new[] { "Nia", "Four", "pw4", "" }, Row("SELECT szFirst, szLast, szPwd, szidlist FROM _pelvito.gdbacct WHERE szEmail='new4@x.example'"));
        // The pending row is deleted, so the second visit with the same link is refused.
        Assert.Equal(0L, Convert.ToInt64(Db.Scalar("SELECT count(*) FROM _pelvito.toconfirm WHERE szEmail='new4@x.example'")));

        b.Get("Confirm.aspx?em=new4@x.example&ky=key4abc");
        Assert.Contains("not valid", b.Html);
        Assert.DoesNotContain("Your account is confirmed", b.Html);
    }

    [Fact]
    public void ChairPageCarriesTheJudgeCount()
    {
        Db.Exec("DELETE FROM dbofficial WHERE wid BETWEEN 4001 AND 4099");
        // Two panel rows, one with wjid 0; only the nonzero one counts as a judge.
        Db.Exec("INSERT INTO dbofficial (wid,wjid,szLast,szFirst,szRole) VALUES (4011,0,'Zeta4','Cy','Deck Captain'),(4012,48,'Zeta4','Di','Adjudicator')");
        var b = At("Setup", "Chair/");
        // Counts over the whole table, so other officials in the fixture are included. For
        // example, three existing judges plus 4012 gives 4.
        var n = Convert.ToInt64(Db.Scalar("SELECT count(*) FROM dbofficial WHERE wjid!=0"));
        Assert.Equal(n + "", Field(b, "cJdg"));
    }
}
