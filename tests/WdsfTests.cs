/*
 * Drives WDSF/Default.aspx through a Browser session and checks what ends up in the JSON store and
 * the event database. xUnit builds a new instance for each test, so the constructor and Dispose
 * run around every test, while FreshDatabase starts the site on fresh databases once for the
 * class. The constructor clears old data, writes the store files and inserts one heat with its
 * final, four couples, three officials and their entries. Page and Linked give a session that is
 * logged in and, for Linked, has the heat chosen. Each test posts the page's buttons and then
 * reads back store files, table rows or the returned HTML.
 */
using System.Text.Json;
using System.Text.RegularExpressions;
using Xunit;

namespace Onsite.Tests;

/// <summary>WDSF/Default.aspx against the WDSF stand-in's store (src/App_Data/wdsf: its shipped users.json, and JSON files each test writes
/// and removes). A WDSF heat of session 12 in two rounds: 0x44400C02 (round 1) and 0x0C4402 (final); couples
/// 121-124 (leads 12001, 12003, ...); judges 32 and 33 (letters W, X: mark slots 22 and 23, two dances each)
/// and a WDSF chair.</summary>
public class WdsfTests : IDisposable, IClassFixture<FreshDatabase>
{
    /// <summary>
    /// Heat is the round-1 row and the id the entries and cleanup refer to; Final's dbheat row has
    /// uidbase set to Heat.
    /// </summary>
    const long Heat = 0x44400C02, Final = 0x0C4402;
    /// <summary>
    /// Heat written the way the event list's option values show it; it is posted as lstEvents to
    /// choose the heat.
    /// </summary>
    const string Hex = "44400C02";
    /// <summary>
    /// The store files the tests write or read; Cleanup deletes each of them.
    /// </summary>
    static readonly string[] Files = { "competitions", "persons", "couples", "officials", "participants" };

    static string Store() => Path.Combine(Folders.Top, "src", "App_Data", "wdsf");

    static void Write(string file, string json) => File.WriteAllText(Path.Combine(Store(), file + ".json"), json);

    static JsonElement Read(string file) => JsonDocument.Parse(File.ReadAllText(Path.Combine(Store(), file + ".json"))).RootElement;

    /// <summary>
    /// Reads the competitions file fresh on each call and returns the Status of the entry with that
    /// Id; First throws if no such entry exists.
    /// </summary>
    static string Status(int id) => Read("competitions").EnumerateArray().First(c => c.GetProperty("Id").GetInt32() == id).GetProperty("Status").GetString();

    /// <summary>Recall marks: judge W then X, each "waltz tango"; the final's marks are places.</summary>
    static string Marks(string wx) => new string('0', 44) + wx;

    /// <summary>
    /// Runs before every test.
    /// </summary>
    public WdsfTests()
    {
        // Cleanup runs first so rows and files left by an earlier run cannot collide with the
        // inserts below.
        Cleanup();
        Directory.CreateDirectory(Store());
        // on the event's first and last day, and a year after it
        var days = Db.Rows("SELECT DATE_FORMAT(dstart,'%Y-%m-%d'), DATE_FORMAT(dend,'%Y-%m-%d'), DATE_FORMAT(DATE_ADD(dend, INTERVAL 1 YEAR),'%Y-%m-%d') FROM _pelvito.gdbevent WHERE szid='dem'")[0];
        // Competition 1203 falls a year after the event, so the list in
        // RefusedLoginShowsLoginFailedAndALoginListsTheCompetitionsOfTheEventsDates shows only
        // 1201 and 1202.
        Write("competitions", $$"""
            [{"Id":1201,"Name":"Open Adult Standard","Location":"Boston","Date":"{{days[0]}}","Status":"Planned"},
             {"Id":1202,"Name":"Open Adult Latin","Location":"Paris","Date":"{{days[1]}}","Status":"Planned"},
             {"Id":1203,"Name":"Later Open","Location":"Boston","Date":"{{days[2]}}","Status":"Planned"}]
            """);
        Write("persons", """
            [{"Min":1201001,"Name":"John","Surname":"Smith","Country":"Germany","Type":"Adjudicator"},
             {"Min":1201002,"Name":"Anna","Surname":"Doe","Country":"Italy","Type":"Adjudicator,Chairman"},
             {"Min":1201003,"Name":"Carl","Surname":"Brown","Country":"Austria","Type":"Chairman"},
             {"Min":1202001,"Name":"Adam","Surname":"Leadone","Country":"Spain","AgeGroup":"Adult","Type":"Athlete"},
             {"Min":1202002,"Name":"Eve","Surname":"Followone","Country":"Spain","AgeGroup":"Adult","Type":"Athlete"},
             {"Min":1202003,"Name":"Bob","Surname":"Leadtwo","Country":"France","AgeGroup":"Adult","Type":"Athlete"},
             {"Min":1202004,"Name":"Cora","Surname":"Followtwo","Country":"France","AgeGroup":"Youth","Type":"Athlete"}]
            """);
        // Team Peru's ManMin 1202005 has no entry in persons; LinkAllUsesTheMembersWdsfIdsAndNames
        // links lead 12005 to it through that member id.
        Write("couples", """
            [{"Id":"rls-1201","Name":"Adam Leadone - Eve Followone","Country":"Spain","ManMin":1202001,"ManMinSpecified":true,"WomanMin":1202002,"WomanMinSpecified":true},
             {"Id":"rls-1209","Name":"Team Peru","Country":"Peru","ManMin":1202005,"ManMinSpecified":true,"WomanMin":1202006,"WomanMinSpecified":true}]
            """);
        // The parameters fill the three ? marks in order: the round-1 id, then the final's id with
        // Heat as its uidbase.
        Db.Exec("INSERT INTO dbheat (uidheat,uidbase,wcurses,szdances,szjudges,iRound,cRounds,wcrecall,wheatno) VALUES (?,0,12,'WT','32, 33',1,2,2,1201),(?,?,12,'WT','32, 33',0,2,0,1201)",
            Heat, Final, Heat);
        // Leads carry the couple numbers 121 to 124; follows have wcompno 0. Lead and follow ids
        // are consecutive, matching what Entry computes.
        Db.Exec("INSERT INTO dbcomp (lidno,wcompno,szfirst,szlast) VALUES (12001,121,'Adam','Leadone'),(12002,0,'Eve','Followone'),(12003,122,'Bob','Leadtwo'),(12004,0,'Cora','Followtwo'),(12005,123,'Dan','Leadthree'),(12006,0,'Fay','Followthree'),(12007,124,'Gus','Leadfour'),(12008,0,'Hal','Followfour')");
        // Only the two adjudicators have judge ids (32, 33); the chair's wjid is 0.
        Db.Exec("INSERT INTO dbofficial (wid,wjid,szfirst,szlast,szRole) VALUES (12001,32,'John','Smith','Adjudicator'),(12002,33,'Anna','Doe','Adjudicator'),(12003,0,'Carl','Brown','WDSF Chair')");
        // round 1: 121 and 122 recalled, 123 out in 3rd place, 124 withdrawn; the final: 121 first, 122 second
        Entry(Heat, 121, 1, 0, Marks("1111"));
        // Example: Marks("1011") means W recalls for the waltz but not the tango, and X recalls
        // for both, so the upload gives 122 WALTZ[1,2] TANGO[2].
        Entry(Heat, 122, 1, 0, Marks("1011"));
        Entry(Heat, 123, 1, 3, Marks("0001"));
        // fcheckin 0x14 is the value that UploadSendsEliminatedPlacesAndAbsences expects to show
        // as Withdrawn.
        Entry(Heat, 124, 0x14, 0, Marks("0000"));
        // In the final the four characters are places: "1112" puts 121 first in all marks except
        // X's tango, where it is second.
        Entry(Final, 121, 1, 1, Marks("1112"));
        Entry(Final, 122, 1, 2, Marks("2221"));
    }

    /// <summary>
    /// Works out the couple's ids from its number: wcno 121 gives lead 12001 and follow 12002, and
    /// 124 gives 12007 and 12008. Both uidht and uidgp get the heat id.
    /// </summary>
    static void Entry(long heat, int wcno, int fcheckin, int place, string marks) =>
        Db.Exec("INSERT INTO dbentry (uidht,uidgp,lidlead,lidfollow,wcno,fcheckin,iplace,adjmarks) VALUES (?,?,?,?,?,?,?,?)",
            heat, heat, 12000 + 2 * (wcno - 120) - 1, 12000 + 2 * (wcno - 120), wcno, fcheckin, place, marks);

    /// <summary>
    /// Also runs after every test through Dispose.
    /// </summary>
    static void Cleanup()
    {
        foreach (var f in Files)
            File.Delete(Path.Combine(Store(), f + ".json"));
        // Entries are deleted before their heats, and only the two test heats are touched.
        Db.Exec("DELETE FROM dbentry WHERE uidht IN (?,?)", Heat, Final);
        Db.Exec("DELETE FROM dbheat WHERE uidheat IN (?,?)", Heat, Final);
        // The ranges cover every id the tests insert, including 12009 and 12010, which Entry
        // computes for couple 125.
        Db.Exec("DELETE FROM dbcomp WHERE lidno BETWEEN 12000 AND 12999");
        Db.Exec("DELETE FROM dbofficial WHERE wid BETWEEN 12000 AND 12999");
        Db.Exec("DELETE FROM _pelvito.subscribers WHERE widno BETWEEN 12000 AND 12999");
    }

    public void Dispose() => Cleanup();

    /// <summary>Logged in to the site and to the WDSF API.</summary>
    static Browser Page()
    {
        var b = new Browser();
        b.Login();
        b.Get("WDSF/");
        b.Post(("WDSFUser", "onsite"), ("WDSFPass", "onsite"), ("btnLogin", "Login"));
        return b;
    }

    /// <summary>The heat chosen in the event list, linked to competition 1201 with the given status.</summary>
    static Browser Linked(string status = "Registering")
    {
        // Links the heat to competition 1201 in the database. The next line replaces the
        // competitions file with that one competition, so the status the page sees is the one
        // passed in.
        Db.Exec("UPDATE dbheat SET IDSFID=1201 WHERE uidheat=?", Heat);
        Write("competitions", "[{\"Id\":1201,\"Name\":\"Open\",\"Location\":\"Boston\",\"Status\":\"" + status + "\"}]");
        var b = Page();
        // Posts lstEvents as the postback target with the heat's value, just as choosing it in the
        // event list would.
        b.PostBack("lstEvents", "", ("lstEvents", Hex));
        return b;
    }

    static string Options(Browser b, string list)
    {
        // Takes the first select with that name and joins its options as value=text separated by
        // "|", HTML-decoded. Example: "1201=Open Adult Standard 1201 |1202=Open Adult Latin 1202
        // ". The match is case-sensitive, so it relies on the markup using lower-case names.
        var m = Regex.Match(b.Html, "<select[^>]*name=\"" + list + "\"[^>]*>(.*?)</select>", RegexOptions.Singleline);
        return string.Join("|", Regex.Matches(m.Groups[1].Value, "<option[^>]*value=\"([^\"]*)\"[^>]*>(.*?)</option>")
            .Select(o => System.Net.WebUtility.HtmlDecode(o.Groups[1].Value + "=" + o.Groups[2].Value)));
    }

    /// <summary>
    /// Returns the inner HTML of the lblError span, including any &lt;br&gt;; it is empty when
    /// there is no such span.
    /// </summary>
    static string Error(Browser b) => Regex.Match(b.Html, "id=\"lblError\"[^>]*>(.*?)</span>", RegexOptions.Singleline).Groups[1].Value;

    /// <summary>
    /// True unless the input with that name carries disabled; a button missing from the page also
    /// counts as enabled, so tests use DoesNotContain to check for absence.
    /// </summary>
    static bool Enabled(Browser b, string button) => !Regex.IsMatch(b.Html, "<input[^>]*name=\"" + button + "\"[^>]*disabled");

    /// <summary>
    /// Single throws unless exactly one row comes back; the columns are joined with spaces, so a
    /// null or empty column becomes an empty word, as in "1201002 ".
    /// </summary>
    static string Row(string sql, params object[] args) => string.Join(" ", Db.Rows(sql, args).Single());

    // ---- jobs ----

    [Fact]
    public void RefusedLoginShowsLoginFailedAndALoginListsTheCompetitionsOfTheEventsDates()
    {
        var b = new Browser();
        b.Login();
        b.Get("WDSF/");
        b.Post(("WDSFUser", "onsite"), ("WDSFPass", "wrong"), ("btnLogin", "Login"));
        // The failed sign-in shows in the szAlert field, and the password box stays on the page.
        Assert.Matches("id=\"szAlert\"[^>]*value=\"Login failed\"", b.Html);
        Assert.Contains("WDSFPass", b.Html);
        // Post sends the page's fields as they stand, so WDSFUser keeps its value; only the
        // password, the button and the emptied alert field change.
        b.Post(("WDSFPass", "onsite"), ("btnLogin", "Login"), ("szAlert", ""));
        Assert.DoesNotContain("WDSFPass", b.Html);
        Assert.Equal("1201=Open Adult Standard 1201 |1202=Open Adult Latin 1202 ", Options(b, "lstWDSFEvent"));
    }

    [Fact]
    public void FirstVisitAddsTheLinkColumnsAndLoadsTheLists()
    {
        // Drops the link columns if they exist, so the visit below has to add them again.
        if (Db.Rows("SHOW COLUMNS FROM dbofficial LIKE 'IDSFCOUNTRY'").Count > 0)
            Db.Exec("ALTER TABLE dbofficial DROP COLUMN IDSFID, DROP COLUMN IDSFCOUNTRY");
        var b = new Browser();
        b.Login();
        b.Get("WDSF/");
        Assert.Single(Db.Rows("SHOW COLUMNS FROM dbofficial LIKE 'IDSFCOUNTRY'"));
        b.Post(("WDSFUser", "onsite"), ("WDSFPass", "onsite"), ("btnLogin", "Login"));   // the lists show after the login
        Assert.Contains("value=\"" + Hex + "\"", b.Html);
        Assert.Contains("12002=Doe, Anna - ", Options(b, "lstOfficials"));
        Assert.Contains("12003=Leadtwo, Bob,   Followtwo, Cora - ", Options(b, "lstCompetitor"));
    }

    [Fact]
    public void LinkingAHeatToACompetitionFoundByPlaceSetsItsIdAndPreRegisters()
    {
        var b = Page();
        b.PostBack("lstEvents", "", ("lstEvents", Hex));
        // The filter matches the competition's Location; only 1202 is in Paris.
        b.Post(("txtFilter", "Paris"), ("cmdFilter", "Filter"));
        Assert.Equal("1202=Open Adult Latin 1202 ", Options(b, "lstWDSFEvent"));
        // Linking stores the competition id on the heat and moves that competition to
        // PreRegistering in the store.
        b.Post(("lstWDSFEvent", "1202"), ("cmdEventLink", "Link"));
        Assert.Equal("1202", Row("SELECT IDSFID FROM dbheat WHERE uidheat=?", Heat));
        Assert.Equal("PreRegistering", Status(1202));
        Assert.Contains(" - 1202</option>", b.Html);
    }

    [Fact]
    public void OfficialsAreLinkedToAMatchedPersonOrToATypedMin()
    {
        var b = Page();
        b.PostBack("lstOfficials", "", ("lstOfficials", "12001"));
        // Option 0 stands for "no name match" and the matched person's value is "MIN,country";
        // choosing 0 takes the MIN from OfcMinNumber.
        Assert.Equal("=Select correct match|0=Smith - NO NAME MATCH, ENTER MIN|1201001,Germany=John Smith", Options(b, "lstWDSFoffic"));
        b.Post(("lstWDSFoffic", "1201001,Germany"), ("cmdOfficialLink", "Link"));
        b.PostBack("lstOfficials", "", ("lstOfficials", "12002"));
        b.Post(("lstWDSFoffic", "0"), ("OfcMinNumber", "1201002"), ("cmdOfficialLink", "Link"));
        Assert.Equal("1201001 Germany", Row("SELECT IDSFID, IDSFCOUNTRY FROM dbofficial WHERE wid=12001"));
        // A MIN typed in by hand is stored without a country.
        Assert.Equal("1201002 ", Row("SELECT IDSFID, IDSFCOUNTRY FROM dbofficial WHERE wid=12002"));
    }

    [Fact]
    public void CouplesAreFoundByTheLeadsNameAndLinked()
    {
        var b = Page();
        b.PostBack("lstCompetitor", "", ("lstCompetitor", "12001"));
        // The couple is found by the lead's name; the single-person lists offer the matching
        // athletes by their MIN.
        Assert.Equal("rls-1201,Spain=Adam Leadone - Eve Followone Spain rls-1201", Options(b, "lstWDSFComp"));
        Assert.EndsWith("1202001=Adam Leadone Spain 1202001", Options(b, "lstSingleLead"));
        Assert.EndsWith("1202002=Eve Followone Spain 1202002", Options(b, "lstSingleFollow"));
        b.Post(("lstWDSFComp", "rls-1201,Spain"), ("cmdCompetitorLink", "Link"));
        Assert.Equal("rls-1201 Spain", Row("SELECT IDSFID, szcountry FROM dbcomp WHERE lidno=12001"));
    }

    [Fact]
    public void LinkAllUsesTheMembersWdsfIdsAndNames()
    {
        // Member records: 12005 and 12006 carry Team Peru's MINs, and 12007 carries a MIN that
        // belongs to no couple.
        Db.Exec("INSERT INTO _pelvito.subscribers (widno,idWDSF) VALUES (12005,'1202005'),(12006,'1202006'),(12007,'999')");
        var b = Page();
        b.Post(("btnInit", "Link"));
        Assert.Equal("rls-1201 rls-1209", string.Join(" ", Db.Rows("SELECT IDSFID FROM dbcomp WHERE lidno IN (12001,12005) ORDER BY lidno").Select(r => r[0])));
        Assert.Equal("", Row("SELECT IDSFID FROM dbcomp WHERE lidno=12007"));   // a MIN that is no couple's is cleared
        Assert.Equal("1201002 Italy", Row("SELECT IDSFID, IDSFCOUNTRY FROM dbofficial WHERE wid=12002"));
    }

    [Fact]
    public void ACoupleIsCreatedFromTheChosenSinglesAndRefusedWithoutThem()
    {
        var b = Page();
        b.PostBack("lstCompetitor", "", ("lstCompetitor", "12003"));
        // With no singles chosen, Create is refused and the page shows the error below.
        b.Post(("cmdCreateCpl", "Create"));
        Assert.Equal("Must select individuals to create couple", Error(b));
        b.Post(("lstSingleLead", "1202003"), ("lstSingleFollow", "1202004"), ("lstAge", "Adult"), ("cmdCreateCpl", "Create"));
        // The new couple is the last entry in the couples file; its name is built from the event's
        // names, not the WDSF ones.
        var c = Read("couples").EnumerateArray().Last();
        Assert.Equal("Leadtwo, Bob,   Followtwo, Cora 1202003 1202004 France Adult",
            string.Join(" ", new[] { "Name", "ManMin", "WomanMin", "Country", "AgeGroup" }.Select(k => c.GetProperty(k).ToString())));
        Assert.Equal("rls-1210,France=Leadtwo, Bob,   Followtwo, Cora France rls-1210", Options(b, "lstWDSFComp"));
    }

    [Fact]
    public void SendingOfficialsRegistersTheJudgesWithTheirLettersAndTheChair()
    {
        // Gives each official the MIN of its person: 12001 + 1189000 = 1201001, 12002 + 1189000 =
        // 1201002, 12003 + 1189000 = 1201003.
        Db.Exec("UPDATE dbofficial SET IDSFID=wid+1189000 WHERE wid BETWEEN 12001 AND 12003");
        // An earlier registration of 1201003 as judge Q; the assertion below shows it is replaced,
        // so the chair ends up with no letter.
        Write("officials", """[{"Id":7,"CompetitionId":1201,"Min":1201003,"Task":"Adjudicator","AdjudicatorChar":"Q"}]""");
        var b = Linked("PreRegistering");
        b.Post(("btnLoadOfc", "Send"));
        Assert.Equal("1201001 Adjudicator W|1201002 Adjudicator X|1201003 Chairman ",
            string.Join("|", Read("officials").EnumerateArray().Select(o => o.GetProperty("Min") + " " + o.GetProperty("Task") + " " + o.GetProperty("AdjudicatorChar"))));
        Assert.Equal("Registering", Status(1201));
        Assert.Equal("John Smith (W) - Germany=John Smith (W) - Germany|Anna Doe (X) - Italy=Anna Doe (X) - Italy|Carl Brown () - Austria=Carl Brown () - Austria",
            Options(b, "lstOfficReg"));
    }

    [Fact]
    public void SendingCouplesRegistersTheLinkedCouplesWithTheirNumbers()
    {
        Db.Exec("UPDATE dbcomp SET IDSFID='rls-1201' WHERE lidno=12001");
        // A couple registered earlier that is not linked in the event; after sending, only
        // rls-1201 is left.
        Write("participants", """[{"Id":5,"CompetitionId":1201,"CoupleId":"rls-1209","StartNumber":9}]""");
        var b = Linked("PreRegistering");
        b.Post(("btnLoadCpl", "Send"));
        Assert.Equal("1201 rls-1201 121", string.Join("|", Read("participants").EnumerateArray().Select(p => p.GetProperty("CompetitionId") + " " + p.GetProperty("CoupleId") + " " + p.GetProperty("StartNumber"))));
        Assert.Equal("Registering", Status(1201));
        Assert.Contains("121 Adam Leadone - Eve Followone Spain", Options(b, "lstCompReg"));
    }

    /// <summary>Two judges (W is official 1, X official 2) and two couples: the recall marks and final places of
    /// the event database land in the store, round by round.</summary>
    [Fact]
    public void UploadSendsTheRecallsFinalMarksAndPlacesOfEachCouple()
    {
        // Official Ids 1 and 2 are the OfficialId values that Results prints.
        Write("officials", """
            [{"Id":1,"CompetitionId":1201,"Min":1201001,"Task":"Adjudicator","AdjudicatorChar":"W"},
             {"Id":2,"CompetitionId":1201,"Min":1201002,"Task":"Adjudicator","AdjudicatorChar":"X"},
             {"Id":3,"CompetitionId":1201,"Min":1201003,"Task":"Chairman"}]
            """);
        Write("participants", """
            [{"Id":1,"CompetitionId":1201,"CoupleId":"rls-1201","StartNumber":121},
             {"Id":2,"CompetitionId":1201,"CoupleId":"rls-1202","StartNumber":122}]
            """);
        // Linked defaults to Registering, the status in which Upload is offered.
        var b = Linked();
        b.Post(("btnUpload", "Upload"));
        Assert.Equal(
            "121 rank 1: 1 WALTZ[1,2] TANGO[1,2]; F WALTZ[1=1,2=1] TANGO[1=1,2=2]|" +
            "122 rank 2: 1 WALTZ[1,2] TANGO[2]; F WALTZ[1=2,2=2] TANGO[1=2,2=1]", Results());
        Assert.Equal("Processing", Status(1201));
        Assert.True(Enabled(b, "btnClose"));
        // After the upload no iRnd column is left on dbentry and no EVID column on dbofficial.
        Assert.Empty(Db.Rows("SHOW COLUMNS FROM dbentry LIKE 'iRnd'"));
        Assert.Empty(Db.Rows("SHOW COLUMNS FROM dbofficial LIKE 'EVID'"));
    }

    [Fact]
    public void UploadSendsEliminatedPlacesAndAbsences()
    {
        // Couple 125 is marked with fcheckin 0x11, which the upload reports as Excused. Couple 126
        // is registered but has no entry at all, and shows as Noshow.
        Entry(Heat, 125, 0x11, 0, Marks("0000"));
        Write("officials", """[{"Id":1,"CompetitionId":1201,"Min":1201001,"Task":"Adjudicator","AdjudicatorChar":"W"},{"Id":2,"CompetitionId":1201,"Min":1201002,"Task":"Adjudicator","AdjudicatorChar":"X"}]""");
        Write("participants", """
            [{"Id":3,"CompetitionId":1201,"CoupleId":"rls-1203","StartNumber":123},
             {"Id":4,"CompetitionId":1201,"CoupleId":"rls-1204","StartNumber":124},
             {"Id":5,"CompetitionId":1201,"CoupleId":"rls-1205","StartNumber":125},
             {"Id":6,"CompetitionId":1201,"CoupleId":"rls-1206","StartNumber":126}]
            """);
        var b = Linked();
        b.Post(("btnUpload", "Upload"));
        // Couple 123's "0001" is recalled only by X in the tango, and it ranks 3rd from its place
        // in the heat.
        Assert.Equal("123 rank 3: 1 WALTZ[] TANGO[2]|124 Withdrawn:|125 Excused:|126 Noshow:", Results());
    }

    [Fact]
    public void ClosingSetsTheCompetitionClosed()
    {
        // The Close button is checked before it is posted.
        var b = Linked("Processing");
        Assert.True(Enabled(b, "btnClose"));
        b.Post(("btnClose", "Close"));
        Assert.Equal("Closed", Status(1201));
    }

    /// <summary>Each participant as "no rank r: round dance[official or official=place] ...".</summary>
    static string Results() => string.Join("|", Read("participants").EnumerateArray().Select(p =>
        p.GetProperty("StartNumber") + " " + (p.GetProperty("Status").GetString() ?? "rank " + p.GetProperty("Rank")) + ":" +
        string.Join(";", p.GetProperty("Rounds").EnumerateArray().Select(r => " " + r.GetProperty("Name") + " " +
            string.Join(" ", r.GetProperty("Dances").EnumerateArray().Select(d => d.GetProperty("Name") + "[" +
                string.Join(",", d.GetProperty("Scores").EnumerateArray().Select(s => s.GetProperty("OfficialId") +
                    (s.TryGetProperty("Rank", out var k) ? "=" + k : s.GetProperty("IsSet").GetBoolean() ? "" : "?"))) + "]"))))));

    // ---- rules and error paths ----

    [Fact]
    public void UploadAndCloseAreOfferedByTheCompetitionsStatus()
    {
        // PreRegistering offers only the two send buttons; Registering adds Upload but not Close.
        var b = Linked("PreRegistering");
        Assert.True(Enabled(b, "btnLoadOfc") && Enabled(b, "btnLoadCpl"));
        Assert.False(Enabled(b, "btnUpload") || Enabled(b, "btnClose"));
        b = Linked("Registering");
        Assert.True(Enabled(b, "btnUpload"));
        Assert.False(Enabled(b, "btnClose"));
    }

    [Fact]
    public void OnlyAScrutineerMaySendAndOthersAreSentAway()
    {
        // Clears these logins first so the insert below cannot collide with rows left by an
        // earlier run.
        Db.Exec("DELETE FROM dblogin WHERE szuser IN ('chair11','setup11')");
        Db.Exec("INSERT INTO dblogin (szuser,szpwd,priv) VALUES ('chair11','chair11pw',0x80),('setup11','setup11pw',0x02)");
        var b = new Browser();
        b.Login("Setup", "chair11", "chair11pw");
        b.Get("WDSF/");
        b.Post(("WDSFUser", "onsite"), ("WDSFPass", "onsite"), ("btnLogin", "Login"));
        // This login sees the event list but none of the send or upload buttons.
        Assert.Contains("lstEvents", b.Html);
        Assert.DoesNotContain("btnLoadOfc", b.Html);
        Assert.DoesNotContain("btnUpload", b.Html);
        b = new Browser();
        b.Login("Setup", "setup11", "setup11pw");
        b.Get("WDSF/");
        // This login is sent away from the page, with a warning code in the query string.
        Assert.Contains("Warn=672", b.Url.Query);
    }

    [Fact]
    public void SendingShowsWhatTheServiceRefused()
    {
        // Only 12001 gets a MIN, so X is sent with MIN 0, which the service refuses.
        Db.Exec("UPDATE dbofficial SET IDSFID=1201001 WHERE wid=12001");   // judge X (12002) has no MIN
        var b = Linked("PreRegistering");
        b.Post(("btnLoadOfc", "Send"));
        Assert.Equal("Person with MIN 0 not found X<br>", Error(b));
        // The store keeps only the official that was accepted.
        Assert.Single(Read("officials").EnumerateArray());
        // Unlinking the heat makes the couples request name competition 0, which the service
        // reports as not found.
        Db.Exec("UPDATE dbheat SET IDSFID=0 WHERE uidheat=?", Heat);
        b.Post(("btnLoadCpl", "Send"));
        Assert.Equal("ERROR: Competition 0 not found<br>", Error(b));
    }
}
