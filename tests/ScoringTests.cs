/*
 * Runs the scoring pages end to end against the database: each test writes heats and couples
 * straight into dbheat and dbentry with Heat and Couples, calls Skating, ScoresheetDB or the
 * Common/Manual pages through Browser, then reads back places, marks and heat columns with Placed,
 * Wcnos, Marks and Col. Heat first clears the heat, its entries and any heat built on it, so tests
 * that share an id can run in any order. Within a marks string each judge's characters hold one
 * per dance, so for "WT" the Tango mark of judge slot j sits at index 2j+1.
 */
using System.Text.RegularExpressions;
using Xunit;

namespace Onsite.Tests;

/// <summary>Scoring: ScoresheetDB, Skating (calculation and recall tie), Common/Manual and Manual2.
/// Heats of session 8: 0x0108nn01 (skill byte nn per test), rounds 0x08E2nn; couples 8xx (leads 8nnn);
/// officials 8001-8002. Marks: one character per judge slot (wjid-10) and dance, judge by judge.</summary>
public class ScoringTests : IClassFixture<FreshDatabase>
{
    /// <summary>
    /// H(3) = 0x01080001 + 0x300 = 0x01080301; n lands in the skill byte, so an n above 255 would
    /// spill into the byte above it.
    /// </summary>
    static long H(int n) => 0x01080001 + (n << 8);
    static long R(int n) => 0x08E200 + n;

    /// <summary>A heat whose dances are all marked done (a next round, uidBase set, is not yet run).</summary>
    static void Heat(long id, string dances, string judges, int round = 0, int recall = 0, int fflags = 0, long uidBase = 0, int curord = 0)
    {
        // Entries go first: the subquery finds heats built on this one through dbheat, and the
        // next statement deletes those rows.
        Db.Exec("DELETE FROM dbentry WHERE uidht=? OR uidht IN (SELECT uidheat FROM dbheat WHERE uidBase=?)", id, id);
        Db.Exec("DELETE FROM dbheat WHERE uidheat=? OR uidBase=?", id, id);
        // The conditional binds looser than |, so a next round gets frun 1 and any other heat gets
        // 1 plus one bit per dance from bit 2 up: "W" gives 5 and "WT" gives 1|4|8 = 13. cRounds
        // is set to iRound.
        Db.Exec("INSERT INTO dbheat (uidheat,uidBase,wcurses,wcurord,szdances,szjudges,iRound,cRounds,wcrecall,fflags,frun,wheatno) VALUES (?,?,8,?,?,?,?,?,?,?,?,800)",
            id, uidBase, curord, dances, judges, round, round, recall, fflags, uidBase > 0 ? 1 : 1 | (((1 << dances.Length) - 1) << 2));
    }

    /// <summary>Couples "wcno:marks,…", checked in; the lead is 8000+wcno.</summary>
    static void Couples(long heat, string couples, int fcheckin = 1)
    {
        // "131:" stores empty marks; an item without a colon makes p[1] throw.
        foreach (var c in couples.Split(','))
        {
            var p = c.Split(':');
            // The follower is 8500+wcno, so couple 101 pairs lead 8101 with follower 8601, the ids
            // Scoresheet names.
            Db.Exec("INSERT INTO dbentry (uidht,uidgp,lidlead,lidfollow,wcno,fcheckin,adjmarks) VALUES (?,?,?,?,?,?,?)",
                heat, heat, 8000 + int.Parse(p[0]), 8500 + int.Parse(p[0]), int.Parse(p[0]), fcheckin, p[1]);
        }
    }

    static string Calc(long heat)
    {
        // Skating takes the decimal id as uidheat=…, while the other pages take hex; the places
        // are then read straight from dbentry.
        new Browser().Get("Skating.aspx?calc=1&szHeatId=uidheat=" + heat);
        return Placed(heat);
    }

    /// <summary>
    /// Couples left unplaced show 0, as in "51:0 52:0".
    /// </summary>
    static string Placed(long heat) => string.Join(" ", Db.Rows("SELECT wcno, iplace FROM dbentry WHERE uidht=? ORDER BY wcno", heat).Select(r => r[0] + ":" + r[1]));

    static string Wcnos(long heat) => string.Join(",", Db.Rows("SELECT wcno FROM dbentry WHERE uidht=? ORDER BY wcno", heat).Select(r => r[0]));

    /// <summary>
    /// The column name goes into the query text, so only column names belong in col.
    /// </summary>
    static long Col(string col, long heat) => Convert.ToInt64(Db.Scalar("SELECT " + col + " FROM dbheat WHERE uidheat=?", heat));

    // ---- Skating: finals placed by the skating system ----

    [Theory]
    [InlineData("majority of firsts", "10, 11, 12, 13, 14", "21:12223,22:21112,23:33331", "21:2 22:1 23:3")]
    [InlineData("rule 6: greater majority", "10, 11, 12, 13, 14", "91:11223,92:22112,93:33331,94:44444", "91:2 92:1 93:3 94:4")]
    [InlineData("rule 7: lower sum of the majority", "10, 11, 12, 13, 14", "21:12234,22:21143,23:33311,24:44422", "21:2 22:1 23:3 24:4")]
    [InlineData("rule 8: full tie shares the place", "10, 11, 12, 13", "81:1122,82:2211,83:3333", "81:1 82:1 83:3")]
    [InlineData("scratched judge 11's marks are ignored", "10, 12, 13", "31:1312,32:2121,33:3233", "31:1 32:2 33:3")]
    public void OneDanceFinalIsPlacedByMajorities(string rule, string judges, string marks, string places)
    {
        // With judge 11 scratched, couple 31 ("1312") counts 1, 1 and 2 from judges 10, 12 and 13,
        // a majority of firsts; the 3 in slot 1 would leave it two firsts of four, short of a
        // majority of 3.
        Heat(H(3), "W", judges);
        Couples(H(3), marks);
        // Rule 8 row: 81 and 82 each have two firsts and four marks of 2 or better, both summing
        // 6, so they share 1st and 83 takes 3rd.
        Assert.True(places == Calc(H(3)), rule + ": " + Placed(H(3)));
    }

    [Theory]
    [InlineData("rule 9: lowest sum of places", "WT", "51:131313,52:212121,53:323232", "51:2 52:1 53:3")]
    [InlineData("rule 10: most places at or above the place", "WTF", "51:222222222,52:114114114,53:331331331,54:443443443", "51:2 52:1 53:3 54:4")]
    [InlineData("rule 10: then the lower sum of those places", "WTF", "61:311311311,62:232232232,63:124124124,64:443443443", "61:1 62:3 63:2 64:4")]
    [InlineData("rule 11: all marks as one dance", "WT", "71:121222,72:212111,73:333333", "71:2 72:1 73:3")]
    public void ManyDanceFinalBreaksTiesByRules9To11(string rule, string dances, string marks, string places)
    {
        // Rule 11 row: 71 wins the Waltz (1,1,2) and 72 the Tango (1,1,1), a tie on totals and on
        // rule 10; all six marks together give 72 four firsts, a majority of 4.
        Heat(H(4), dances, "10, 11, 12");
        Couples(H(4), marks);
        Assert.True(places == Calc(H(4)), rule + ": " + Placed(H(4)));
        // The page is expected to note the deciding rule in sznotes of the couple it lifted.
        if (rule.StartsWith("rule 11"))
            Assert.Contains("R11", (string)Db.Scalar("SELECT sznotes FROM dbentry WHERE uidht=? AND wcno=72", H(4)));
    }

    [Fact]
    public void CalcSkipsAHeatWhoseDancesAreNotAllMarkedDone()
    {
        Heat(H(5), "WT", "10, 11, 12");
        Couples(H(5), "51:121212,52:212121");
        // 5 is 1|4, so the Tango bit 8 is unset and both couples keep place 0.
        Db.Exec("UPDATE dbheat SET frun=5 WHERE uidheat=?", H(5));   // only the first dance done
        Assert.Equal("51:0 52:0", Calc(H(5)));
    }

    [Fact]
    public void RatingFinalScoresTheSingleCouple()
    {
        // One couple with one mark per judge; the test expects place 1 and notes that begin with a
        // space before "Score:".
        Heat(H(12), "W", "10, 11", fflags: 0x20000);
        Couples(H(12), "121:57");
        Assert.Equal("121:1", Calc(H(12)));
        Assert.StartsWith(" Score:", (string)Db.Scalar("SELECT sznotes FROM dbentry WHERE uidht=?", H(12)));
    }

    // ---- Skating: preliminary rounds ----

    [Fact]
    public void RecallRoundCarriesTheTopCouplesToTheNextRound()
    {
        Heat(H(10), "W", "10, 11, 12", round: 1, recall: 3);
        Heat(R(10), "W", "10, 11, 12", uidBase: H(10));
        // Crosses per couple: 811 and 812 have 3, 813 has 2, 814 and 816 have 1, 815 has 0, so
        // exactly three lead and no tie cuts the recall.
        Couples(H(10), "811:111,812:111,813:110,814:001,815:000,816:100");
        Couples(H(10), "817:111", 0x11);   // scratched
        Calc(H(10));
        Assert.Equal("811,812,813", Wcnos(R(10)));
        // Carried couples must each have all three low fcheckin bits set; 817 stays out despite
        // three crosses.
        Assert.Equal(7, Convert.ToInt32(Db.Scalar("SELECT min(fcheckin&7) FROM dbentry WHERE uidht=?", R(10))));
        Assert.Equal(3, Col("wccouples", R(10)));
        // Recalled couples keep place 0; 814 and 816 share 4th for 4th–5th and 815 is 6th.
        Assert.Equal("811:0 812:0 813:0 814:4 815:6 816:4 817:0", Placed(H(10)));
        Assert.Equal("4", Db.Scalar("SELECT sznotes FROM dbentry WHERE uidht=? AND wcno=814", H(10)));
    }

    [Fact]
    public void RecallTieWaitsForTheChosenCut()
    {
        Heat(H(11), "W", "10, 11, 12", round: 1, recall: 3);
        Heat(R(11), "W", "10, 11, 12", uidBase: H(11));
        // 813 ("110") and 814 ("011") both have two crosses, so a recall of 3 would split a tie.
        Couples(H(11), "811:111,812:111,813:110,814:011,815:000,816:100");
        Calc(H(11));
        Assert.Equal("", Wcnos(R(11)));   // 813 and 814 tie for the third recall

        var b = new Browser();
        // The page offers cutting above the tie (2) or below it (4), shown as chkMin and chkMax
        // labels.
        b.Get("Skating.aspx?szHeatId=" + H(11).ToString("X"));
        Assert.Contains("for=\"chkMin\">2<", b.Html);
        Assert.Contains("for=\"chkMax\">4<", b.Html);
        // Choosing 2 recalls 811 and 812, stores 2 as wcrecall and places the tied 813 and 814
        // 3rd; 816 with one cross is 5th.
        b.Post(("rcl", "chkMin"), ("recallOK", "OK"));
        Assert.Equal("811,812", Wcnos(R(11)));
        Assert.Equal(2, Col("wcrecall", H(11)));
        Assert.Equal("811:0 812:0 813:3 814:3 815:6 816:5", Placed(H(11)));
    }

    [Fact]
    public void RecallTieWithAnAddedRoundInsertsANewFinal()
    {
        // Heat's cleanup also removes the final this test inserts, since that heat's uidBase is
        // H(11).
        Heat(H(11), "W", "10, 11, 12", round: 1, recall: 3);
        Heat(R(11), "W", "10, 11, 12", uidBase: H(11));
        Heat(H(9), "W", "10");   // another heat of the event
        Couples(H(11), "811:111,812:111,813:110,814:011,815:000,816:100,817:000");   // the cut lies one couple lower
        var b = new Browser();
        b.Get("Skating.aspx?szHeatId=" + H(11).ToString("X"));
        // No Calc runs first; chkMax recalls four and chkRound adds a round, so H(11) becomes
        // round 2 and R(11) round 1.
        b.Post(("rcl", "chkMax"), ("chkRound", "on"), ("recallOK", "OK"));
        Assert.Equal("811,812,813,814", Wcnos(R(11)));
        Assert.Equal(2, Col("iRound", H(11)));
        Assert.Equal(1, Col("iRound", R(11)));
        // Exactly one new heat built on H(11) has round 0, the inserted final; the other heat of
        // the event keeps its round.
        Assert.Equal(1L, Db.Scalar("SELECT count(*) FROM dbheat WHERE uidBase=? AND iRound=0", H(11)));
        Assert.Equal(0, Col("iRound", H(9)));
    }

    // ---- ScoresheetDB ----

    static void Scoresheet(long heat)
    {
        Heat(heat, "W", "10, 11, 12");
        // Only judges 10–12 sit, so the fourth mark is unread; 101 has two firsts of three for 1st
        // and 102 needs its three marks of 2 or better for 2nd.
        Couples(heat, "101:1121,102:2212,103:3333");
        Db.Exec("DELETE FROM dbcomp WHERE lidno IN (8101,8102,8103,8601,8602,8603)");
        Db.Exec("INSERT INTO dbcomp (lidno,szFirst,szLast) VALUES (8101,'Al','Lead'),(8102,'Cy','Lead'),(8103,'Ed','Lead'),(8601,'Bea','Follow'),(8602,'Di','Follow'),(8603,'Flo','Follow')");
        Db.Exec("DELETE FROM dbofficial WHERE wid IN (8001,8002)");
        // Both officials get judge id 0; only their wid keys and roles tell them apart in the
        // signing posts below.
        Db.Exec("INSERT INTO dbofficial (wjid,wid,szFirst,szLast,szRole) VALUES (0,8001,'Carl','Chairman','Chairman'),(0,8002,'Sue','Scrut','Scrutineer')");
    }

    [Fact]
    public void ScoresheetShowsMarksAndResultsAndTakesTheChairmansKey()
    {
        Scoresheet(H(1));
        var url = "ScoresheetDB.aspx?szHeatId=" + H(1).ToString("X8");
        var b = new Browser();
        b.Get(url);
        // The page is served without login but leaves out the summary.
        Assert.DoesNotContain("Summary", b.Html);   // not logged in
        b.Login();
        b.Get(url);
        Assert.Contains("Summary", b.Html);
        Assert.Contains("<td>102</td><td>2</td><td>&nbsp;</td><td>2</td><td>2</td>", b.Html);   // dance place, total, result
        Assert.Contains("<td>101</td><td>Al Lead</td><td>Bea Follow</td>", b.Html);

        // Only a Chairman's wid is accepted as the chair key, so wIdChair stays 0.
        b.Post(("txtChair", "8002"), ("ChairSign", "Chair Verified"));   // the scrutineer's key is no chairman's
        Assert.Equal(0, Col("wIdChair", H(1)));
        b.Post(("txtChair", "8001"), ("ChairSign", "Chair Verified"));
        Assert.Equal(8001, Col("wIdChair", H(1)));
        Assert.Contains("Carl Chairman", b.Html);
        b.Post(("txtScrut", "8002"), ("ScrutSign", "Scrutineer Verified"));
        Assert.Equal(8002, Col("wIdScrut", H(1)));
    }

    [Fact]
    public void ArchivedScoresheetReadsThatDatesTables()
    {
        Scoresheet(H(2));
        var t = new[] { "dbheat", "dbentry", "dbcomp", "dbofficial" };
        foreach (var s in t)
            Db.Exec("DROP TABLE IF EXISTS r8arch_" + s);
        try
        {
            foreach (var s in t)
                Db.Exec("CREATE TABLE r8arch_" + s + " LIKE " + s);
            Db.Exec("INSERT INTO r8arch_dbheat SELECT * FROM dbheat WHERE uidheat=?", H(2));
            Db.Exec("INSERT INTO r8arch_dbentry SELECT * FROM dbentry WHERE uidht=?", H(2));
            // Marks are swapped in the copy so the archived page shows results the live tables
            // cannot give: 101 gets all 3s.
            Db.Exec("UPDATE r8arch_dbentry SET adjmarks=IF(wcno=101,'3333',IF(wcno=103,'1121','2212'))");
            Db.Exec("INSERT INTO r8arch_dbcomp (lidno,szFirst,szLast) VALUES (8101,'Old','One'),(8601,'Old','Two')");
            var b = new Browser();
            b.Login();
            // szDate=8arch_ makes the page read the r8arch_ tables, where 8101 and 8601 carry
            // other names.
            b.Get("ScoresheetDB.aspx?szHeatId=" + H(2).ToString("X8") + "&szEvent=dem&szDate=8arch_");
            Assert.Contains("<td>101</td><td>Old One</td><td>Old Two</td>", b.Html);
            Assert.Contains("<td>101</td><td>3</td><td>3</td><td>3</td>", b.Html);   // the archived marks
        }
        finally
        {
            // finally drops the copies even when an assertion fails, so later tests see no archive
            // tables.
            foreach (var s in t)
                Db.Exec("DROP TABLE IF EXISTS r8arch_" + s);
        }
    }

    // ---- Common/Manual ----

    static string Cell(string html, string id) => Regex.Match(html, "id=\"" + id + "\"[^>]*>([^<]*)<").Groups[1].Value;

    /// <summary>
    /// Like Cell, returns "" when nothing matches; value must come after id in the same tag.
    /// </summary>
    static string Hidden(string html, string id) => Regex.Match(html, "id=\"" + id + "\"[^>]*value=\"([^\"]*)\"").Groups[1].Value;

    static string Marks(long heat, int wcno) => (string)Db.Scalar("SELECT adjmarks FROM dbentry WHERE uidht=? AND wcno=?", heat, wcno);

    [Fact]
    public void ManualSavesAllDancesThenOneDance()
    {
        Heat(H(13), "WT", "10, 11, 12");
        Couples(H(13), "131:,132:");
        // frun 1 marks no dance done, so saving Tango below sets only its bit: 1|8 = 9.
        Db.Exec("UPDATE dbheat SET frun=1 WHERE uidheat=?", H(13));
        var b = new Browser();
        b.Get("Common/Manual.aspx?hid=" + H(13).ToString("X"));
        // Page is expected to pad the couple list with a 0 at each end.
        Assert.Equal("0,131,132,0", Hidden(b.Html, "lstNums"));
        // SaveResults(0): couple 131 placed 1st by every judge in both dances
        b.Post(("results", "131,111111:132,222222"), ("iDance", "0"));
        Assert.Equal("111111", Marks(H(13), 131));
        Assert.Equal("131", Cell(b.Html, "0100000"));   // Tango, judge 10, place 1
        // SaveResults(2): only the Tango marks change, and Tango is marked done
        b.Post(("results", "131,929292:132,191919"), ("iDance", "2"));
        // Only Tango places (odd indices) are taken from "929292": 131 goes from 111111 to 121212
        // and the 9s are ignored.
        Assert.Equal("121212", Marks(H(13), 131));
        Assert.Equal(9, Col("frun", H(13)));
        // An unreadable post sets szMsg and leaves stored marks as they were.
        b.Post(("results", "x,1"), ("iDance", "0"));
        Assert.NotEqual("", Hidden(b.Html, "szMsg"));
        Assert.Equal("121212", Marks(H(13), 131));
    }

    [Fact]
    public void ManualRecallRoundAndSolo()
    {
        Heat(H(14), "W", "10, 11, 12, 13", round: 1, recall: 2);
        Couples(H(14), "141:1100,142:0110,143:1011");
        var b = new Browser();
        b.Get("Common/Manual.aspx?hid=" + H(14).ToString("X"));
        // Judge 10 crossed 141 and 143, so its second recall cell holds 143.
        Assert.Equal("143", Cell(b.Html, "0000001"));   // judge 10's second recall
        b.Post(("results", "141,1111:142,0000:143,1111"), ("iDance", "1"));
        Assert.Equal("1111", Marks(H(14), 143));

        // Adding 0x80 gives the solo heat an id outside H's pattern.
        long solo = H(15) + 0x80;
        Heat(solo, "#", "10, 11");
        Couples(solo, "151:");
        b.Get("Common/Manual.aspx?hid=" + solo.ToString("X"));
        Assert.Contains("id=\"D0C151\"", b.Html);
        b.Post(("results", "151,085090"), ("SoloAvg", "87.5"), ("SoloPlc", "11"), ("iDance", "1"));
        // Two three-digit judge scores, 085 and 090, average 87.5; that average times 100 lands in
        // lrotation as 8750.
        Assert.Equal("1|Score: 87.5|8750|085090", string.Join("|", Db.Rows("SELECT iplace, sznotes, lrotation, adjmarks FROM dbentry WHERE uidht=?", solo)[0]));
    }

    [Fact]
    public void ManualTakesThePreviousHeatsJudgesOrSaysWhatIsMissing()
    {
        Heat(H(16), "W", "10, 11", curord: 900);
        // An empty judge list is expected to be filled from the heat just before in the session
        // order: 900 before 901.
        Heat(H(17), "W", "", curord: 901);
        Couples(H(17), "171:");
        var b = new Browser();
        b.Get("Common/Manual.aspx?hid=" + H(17).ToString("X"));
        Assert.Equal("10, 11", Db.Scalar("SELECT szjudges FROM dbheat WHERE uidheat=?", H(17)));
        // With curord 0 no earlier heat exists to copy from.
        Heat(H(17), "W", "");   // first of the session
        Couples(H(17), "171:");
        b.Get("Common/Manual.aspx?hid=" + H(17).ToString("X"));
        Assert.Contains("Judges Not Assigned", b.Html);
        // Heat deletes couple 171 and none is added back, so the heat has no checked-in couples.
        Heat(H(17), "W", "10, 11", curord: 901);
        b.Get("Common/Manual.aspx?hid=" + H(17).ToString("X"));
        Assert.Contains("Couples not checked in", b.Html);
    }

    // ---- Common/Manual2 ----

    [Fact]
    public void Manual2SavesRecallCrossesAndFinalDigits()
    {
        Heat(H(18), "W", "10, 11, 12", round: 1, recall: 2);
        Couples(H(18), "181:000,182:000,183:000");
        var b = new Browser();
        b.Get("Common/Manual2.aspx?hid=" + H(18).ToString("X"));
        Assert.Equal("-", Cell(b.Html, "0000000"));
        // Each line is one couple in wcno order, one character per judge: "X-X" stores 181 as 101
        // and "---" leaves 183 at 000.
        b.Post(("results", "X-X\nXXX\n---\n"), ("iDance", "1"));
        Assert.StartsWith("101", Marks(H(18), 181));
        Assert.StartsWith("111", Marks(H(18), 182));
        Assert.Equal("X", Cell(b.Html, "0002000"));

        Heat(H(19), "WT", "10, 11");
        Couples(H(19), "191:1111,192:2222");
        Db.Exec("UPDATE dbheat SET frun=1 WHERE uidheat=?", H(19));
        b.Get("Common/Manual2.aspx?hid=" + H(19).ToString("X"));
        // Lines use the marks layout and only Tango characters are kept: 191's "1221" gives Tango
        // 2 and 1, turning 1111 into 1211.
        b.Post(("results", "1221\n2112\n"), ("iDance", "2"));   // Tango: judge 10 swaps
        Assert.StartsWith("1211", Marks(H(19), 191));
        Assert.Equal(9, Col("frun", H(19)));

        // The solo id of ManualRecallRoundAndSolo is rebuilt, clearing its saved entry.
        Heat(H(15) + 0x80, "#", "10, 11");
        Couples(H(15) + 0x80, "151:");
        b.Get("Common/Manual2.aspx?hid=" + (H(15) + 0x80).ToString("X"));
        Assert.Contains("This Form Not For Solos", b.Html);
    }
}
