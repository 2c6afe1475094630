/*
 * Runs the staff report pages, heat printing, solo sheets, prize checks and the check register
 * against a live database, using an HTTP Browser helper. Most tests call Seed first; the register
 * tests call Register instead. Seed deletes and then reinserts competitors 10001-10005, five
 * heats, their entries, two judges and judge checksum rows, so tests can run in any order and more
 * than once. Assertions check the rendered HTML, or its visible text from Text, and also the rows
 * the pages write back. Field reads input values and Num reads competitor numbers.
 */
using System.Net;
using System.Text.RegularExpressions;
using Xunit;

namespace Onsite.Tests;

// Reports/*, Common/PrintHeat, solosheets, printChecks and CheckReg/*. Ids 10000-10999, heats of session 10
// with age byte 0x1A.
public class ReportsTests : IClassFixture<FreshDatabase>
{
    /// <summary>
    /// These are the uidheat values Seed inserts. ProAm has the prize values '(100)(50)', two
    /// placed couples and the checksum log rows. AmW is the single-dance W heat whose only entry is
    /// checked in as 16. AmC is the C heat. Solo is the 'S' heat. Rot is the heat with fRotate=1.
    /// </summary>
    const long ProAm = 0x801A2810, AmW = 0x401A2810, AmC = 0x401A2820, Solo = 0x801A2890, Rot = 0x401A2830;

    /// <summary>
    /// Runs the statements one by one through Db.Exec, in the given order. Seed depends on this
    /// order, because its deletes must finish before its inserts.
    /// </summary>
    static void Sql(params string[] statements)
    {
        foreach (var s in statements) Db.Exec(s);
    }

    /// <summary>Five competitors, five heats, their entries, two judges and their checksum rows.</summary>
    static void Seed()
    {
        // The deletes cover only this file's id ranges, the five heat ids, the age band 0x1A and
        // the two checksum heat ids, so other test data is left alone. The age band 0x1A spans
        // ages 19 to 99, and competitor 10001's birthdate makes them a child; the registrar test
        // depends on that. The entries give ProAm couples placed first and second with per-judge
        // marks. They also give Rot two rotation values and give the AmW entry fCheckin 16, which
        // the missing-entries printout uses. The logging rows store one checksum per judge for
        // heat 1001.
        Sql("DELETE FROM dbcomp WHERE lidno BETWEEN 10000 AND 10999",
            "DELETE FROM dbentry WHERE lidlead BETWEEN 10000 AND 10999 OR lidfollow BETWEEN 10000 AND 10999",
            "DELETE FROM dbheat WHERE uidheat IN (0x801A2810,0x401A2810,0x401A2820,0x801A2890,0x401A2830)",
            "DELETE FROM dbofficial WHERE wid BETWEEN 10000 AND 10999",
            "DELETE FROM logging WHERE szheatid IN ('801A2810','401A2810')",
            "DELETE FROM mpbid_age WHERE bid=0x1A",
            "INSERT INTO mpbid_age (bid,szlabel,szShort,wmin,wmax) VALUES (0x1A,'R10 Adult','R10A',19,99)",
            "INSERT INTO dbcomp (lidno,szfirst,szlast,szschool,chType,szNotes,ffees,dbirthdate) VALUES (10001,'Ann','Zed','Star','A','Needs badge',1,'2016-05-01'),"
            + "(10002,'Bob','Pro','Star','P','',0,'1900-01-01'),(10003,'Cy','Able','Moon','A','',0,'1990-01-01'),(10004,'Di','Follow','Moon','A','',0,'1990-01-01'),(10005,'Ed','Teach','Moon','P','',0,'1900-01-01')",
            "INSERT INTO dbheat (uidheat,wcurses,wheatno,szDances,wcurord,szJudges,szPrizeVal,llocktime,wccouples,fRotate,fRun) VALUES "
            + "(0x801A2810,10,1001,'WT',1,'10,11','(100)(50)',36000,2,0,0),(0x401A2810,10,1002,'W',2,'10,11','',37800,1,0,2),"
            + "(0x401A2820,10,1003,'C',3,'10,11','',39600,1,0,0),(0x801A2890,10,1004,'S',4,'10,11','',41400,1,0,0),(0x401A2830,10,1005,'WT',5,'10,11','',43200,2,1,0)",
            "INSERT INTO dbentry (uidht,uidgp,lidlead,lidfollow,wcno,iPlace,adjMarks,fCheckin,lrotation) VALUES "
            + "(0x801A2810,0x801A2810,10002,10001,500,1,'1221',0,0),(0x801A2810,0x801A2810,10003,10005,100,2,'2112',0,0),"
            + "(0x401A2810,0x401A2810,10001,10004,108,1,'',16,0),(0x401A2820,0x401A2820,10003,10004,100,0,'',0,0),"
            + "(0x801A2890,0x801A2890,10005,10001,0,0,'',0,0),(0x401A2830,0x401A2830,10001,10004,108,0,'',1,201),(0x401A2830,0x401A2830,10003,10004,100,0,'',1,102)",
            "INSERT INTO dbofficial (wid,wjid,szfirst,szlast,szRole) VALUES (10001,10,'Jay','Judge','Judge'),(10002,11,'Kay','Judge','Judge')",
            "INSERT INTO logging (wheatno,jid,chdance,szheatid,szmarks) VALUES (1001,10,'chksum','801A2810','A1B2'),(1001,11,'chksum','801A2810','C3D4')");
    }

    /// <summary>
    /// Logs in as Setup before opening the page. The staff actions (numbering, registrar list, top
    /// awards, check register) post through this session. Tests that only read a page use a plain
    /// new Browser() without logging in.
    /// </summary>
    static Browser Staff(string page)
    {
        var b = new Browser();
        b.Login("Setup");
        b.Get(page);
        return b;
    }

    /// <summary>
    /// Turns a page into its visible text, so assertions like "10:00 [1001]" can match whatever
    /// markup surrounds them.
    /// </summary>
    static string Text(string html)
    {
        // Removes script and style blocks first. Without this their contents would survive as text
        // once the tags are stripped. Singleline lets .*? span line breaks.
        html = Regex.Replace(html, "<script.*?</script>|<style.*?</style>", "", RegexOptions.Singleline);
        // Each tag becomes a space and each run of whitespace becomes one space. Entities are
        // decoded last, so an encoded '<' in the text is never mistaken for a tag.
        return WebUtility.HtmlDecode(Regex.Replace(Regex.Replace(html, "<[^>]+>", " "), "\\s+", " "));
    }

    /// <summary>
    /// Finds the first input tag whose id attribute is exactly the given id, then reads its value
    /// attribute. The id goes into the pattern unescaped.
    /// </summary>
    static string Field(Browser b, string id)
    {
        var m = Regex.Match(b.Html, "<input[^>]*id=\"" + id + "\"[^>]*>");
        var v = Regex.Match(m.Value, "value=\"([^\"]*)\"");
        // A missing tag or value gives "", because a failed Match has an empty Value. The value is
        // HTML-decoded so it compares with plain text.
        return v.Success ? WebUtility.HtmlDecode(v.Groups[1].Value) : "";
    }

    /// <summary>
    /// Reads the competitor number (wcompno) stored for an internal id; the numbering tests compare
    /// it with ranges and with entry numbers.
    /// </summary>
    static long Num(long lidno) => Convert.ToInt64(Db.Scalar("SELECT wcompno FROM dbcomp WHERE lidno=?", lidno));

    // ---------------- Reports/default.aspx and tabular.aspx ----------------

    static void Reports()
    {
        using var con = Db.Open("_pelvito");
        // The delete runs before the insert on the same connection, so running Reports again does
        // not leave duplicate report ids.
        foreach (var s in new[] {
            "DELETE FROM gdbreport WHERE wid BETWEEN 10000 AND 10999",
            "INSERT INTO gdbreport (wid,szDesc,szQuery,wFormat) VALUES (10001,'---- R10 Section','',0),"
            + "(10002,'R10 By school','SELECT szschool, concat(szlast,'', '',szfirst) FROM dbcomp WHERE lidno BETWEEN 10001 AND 10005 ORDER BY szschool, szlast',1),"
            + "(10003,'R10 Find','REQUEST Last name to find;SELECT lidno, szfirst FROM __currentdb__.dbcomp WHERE szlast=''<replace>''',2),"
            + "(10004,'R10 Sneaky','SELECT READFILE(''x'')',2)" })
            new System.Data.Odbc.OdbcCommand(s, con).ExecuteNonQuery();
    }

    [Fact]
    public void StoredReportIsListedAndOpensWithTheValueItAsksFor()
    {
        Seed();
        Reports();
        var b = Staff("Reports/");
        // A section header is listed under its plain id.
        Assert.Contains("<option value=\"10001\">---- R10 Section</option>", b.Html);
        // A report that asks for input puts its prompt after '&' in the option value, and its
        // label gets a number in front.
        Assert.Matches("<option value=\"10003&amp;Last name to find\">\\d+\\) R10 Find</option>", b.Html);
        b.Get("Reports/tabular.aspx?repno=10003&repText=Zed");
        // The first table row holds the column names.
        Assert.Contains("<tr><td>lidno</td><td>szfirst</td></tr>", b.Html);
        Assert.Contains("<tr><td>10001</td><td>Ann</td></tr>", b.Html);
    }

    [Fact]
    public void TabularReportFormatsAndRefusals()
    {
        Seed();
        Reports();
        var b = new Browser();
        b.Get("Reports/tabular.aspx?repno=10002");   // grouped on the first column
        // Format 1 starts each new value in the first column with a bold row that spans two
        // columns. Rows under it are indented by an empty cell 40 wide, and the other columns are
        // joined into one cell.
        Assert.Contains("<td colspan=2><b>Moon</b></td></tr><tr><td width=40></td><td>Able, Cy</td>", b.Html);
        b.Get("Reports/tabular.aspx?repno=10001");
        // A definition with an empty query returns this message instead of a table.
        Assert.Contains("---- R10 Section is not a report, but a section header!!!", b.Html);
        b.Get("Reports/tabular.aspx?repno=10004");
        // A query containing READFILE is refused with this text.
        Assert.Contains("Not doing any readfile Reports here", b.Html);
        b.Get("Reports/tabular.aspx?repno=10003&repText=O'Brien");   // the quote is doubled, not an SQL error
        Assert.DoesNotContain("Error Generating Report", b.Html);
        // With repno=-1 the page runs a built-in report; one of its rows pairs the school Moon
        // with a number.
        b.Get("Reports/tabular.aspx?repno=-1");
        Assert.Matches("<tr><td>Moon</td><td>\\d+</td></tr>", b.Html);
    }

    [Fact]
    public void AssignNumbersByGroupOrderAndSkippedNumbers()
    {
        Seed();
        var b = Staff("Reports/");
        // Clears numbers first, so the assignment starts from all zeros.
        b.Post(("clrNum", "Clear Numbers"));
        // Group A numbers start at 100 and group B at 500. The excluded list "101, x" skips 101
        // and also contains a non-numeric item, which must not fail the page. rdoPro puts
        // professionals in group B and rdoAlph orders each group by name.
        b.Post(("txtGrpA", "100"), ("txtGrpB", "500"), ("txtExcl", "101, x"), ("grpB", "rdoPro"), ("ord", "rdoAlph"), ("genNum", "Assign Numbers"));
        Assert.Equal(HttpStatusCode.OK, b.Status);
        Assert.InRange(Num(10002), 500, 599);             // the pro lead: group B
        Assert.InRange(Num(10003), 100, 499);             // amateur leads: group A, alphabetical
        // Alphabetical order puts Able (10003) before Zed (10001), so 10003 gets the lower number.
        Assert.True(Num(10003) < Num(10001));
        Assert.Equal(0L, Num(10004));                      // only leads get numbers
        // The excluded number 101 is never given out.
        Assert.Equal(0L, Convert.ToInt64(Db.Scalar("SELECT count(*) FROM dbcomp WHERE wcompno=101")));
        // No competitor number is shared by two competitors.
        Assert.Equal(0L, Convert.ToInt64(Db.Scalar("SELECT count(*) FROM (SELECT wcompno FROM dbcomp WHERE wcompno>0 GROUP BY wcompno HAVING count(*)>1) d")));
        // Entries take their lead's new number; here it is checked on competitor 10001's AmW
        // entry.
        Assert.Equal(Num(10001), Convert.ToInt64(Db.Scalar("SELECT wcno FROM dbentry WHERE uidht=? AND lidlead=10001", AmW)));
        // Numbering leaves the competitor type unchanged.
        Assert.Equal("A", Db.Scalar("SELECT chType FROM dbcomp WHERE lidno=10003"));
        // The two starting numbers are saved on the event row 'dem' in _pelvito as "A,B".
        Assert.Equal("100,500", Db.Scalar("SELECT concat(cnoA,',',cnoB) FROM _pelvito.gdbevent WHERE szid='dem'"));
    }

    [Fact]
    public void ClearNumbersZeroesCompetitorsAndEntries()
    {
        Seed();
        var b = Staff("Reports/");
        b.Post(("clrNum", "Clear Numbers"));
        // Clearing zeroes the number of the professional lead, who held none after Seed anyway.
        Assert.Equal(0L, Num(10002));
        // It also zeroes the wcno of every entry this file owns, including the seeded 500, 108 and
        // 100.
        Assert.Equal(0L, Convert.ToInt64(Db.Scalar("SELECT count(*) FROM dbentry WHERE wcno!=0 AND lidlead BETWEEN 10000 AND 10999")));
    }

    [Fact]
    public void RegistrarListIsWrittenAsRtfAndLinked()
    {
        Seed();
        // Competitor 10001 gets number 108, so the list can show it next to the name.
        Sql("UPDATE dbcomp SET wcompno=108 WHERE lidno=10001");
        var b = Staff("Reports/");
        // This post writes an RTF file under Docs and links it with a backslash path.
        b.Post(("btnLbl", "Registrar List"));
        Assert.Contains("href=\"Docs\\Registrar_dem.rtf\"", b.Html);
        // The page's alert tells the user to download the file.
        Assert.Contains("DOWNLOAD LABELS", Field(b, "szAlert"));
        b.Get("Reports/Docs/Registrar_dem.rtf");
        Assert.StartsWith("{\\rtf1", b.Html);
        // ffees=1 prints as Paid and ffees=0 as NOT PAID; the partner line shows the follower's
        // pass.
        Assert.Contains("Zed, Ann (108) -  Pass: Paid", b.Html);
        Assert.Contains("Dancing With: Follow, Di Pass: NOT PAID", b.Html);
        // Competitor notes are printed in italics.
        Assert.Contains("{\\i Needs badge }", b.Html);
        Assert.Contains("CHECK AGE REQ.", b.Html);   // a ten-year-old in an adult heat
    }

    /// <summary>
    /// Fills point-table rows 1 to 6. Row k gives 10k, 8k and 6k points for the first three places
    /// and 0 for places 4 to 8, and sets PE to 1 and PR to 2. Row 2 gives the 20 and 16 that the
    /// pro-am test expects. The delete first makes the table the same on every run.
    /// </summary>
    static void PointTable()
    {
        Sql("DELETE FROM dbtoptbl WHERE xkey BETWEEN 1 AND 6");
        for (int k = 1; k <= 6; k++)
            Db.Exec("INSERT INTO dbtoptbl (xkey,p1,p2,p3,p4,p5,p6,p7,p8,NC,PE,PR) VALUES (?,?,?,?,0,0,0,0,0,0,1,2)", k, 10 * k, 8 * k, 6 * k);
    }

    [Fact]
    public void TopAwardPointsAreCalculatedAndShownInTheGrid()
    {
        Seed();
        PointTable();
        var b = Staff("Reports/");
        // chkPtPA limits the calc to pro-am heats; with no style chosen, the label reads "All
        // Levels".
        b.Post(("chkPtPA", "on"), ("btnTopCalc", "Calculate Top Awards"));
        Assert.Equal("All Levels", Field(b, "TopLbl"));
        // Pro-am two-dance heat: 1st = 20 + 1 per entry, 2nd = 16 + 1
        Assert.Equal(21L, Convert.ToInt64(Db.Scalar("SELECT PointSum FROM dbcomp WHERE lidno=10001")));
        // Competitor 10003 led the second-place ProAm couple: 16 + 1 = 17.
        Assert.Equal(17L, Convert.ToInt64(Db.Scalar("SELECT PointSum FROM dbcomp WHERE lidno=10003")));
        // The grid row gives first name, last name, school and point sum.
        Assert.Contains("<td>Ann</td><td>Zed</td><td>Star</td><td>21</td>", b.Html);
        // After the calc, the heat's couple count is 2, matching its two entries.
        Assert.Equal(2L, Convert.ToInt64(Db.Scalar("SELECT wccouples FROM dbheat WHERE uidheat=?", ProAm)));
    }

    [Fact]
    public void TopAwardStyleFilterAndGridBeforeACalc()
    {
        Seed();
        PointTable();
        var b = Staff("Reports/");
        // Style 0x20 adds its name to the label. No seeded heat counts under it, so competitor
        // 10001 gets no points.
        b.Post(("chkPtPA", "on"), ("lstPtSty", "0x20"), ("btnTopCalc", "Calculate Top Awards"));
        Assert.Equal("All LevelsLatin", Field(b, "TopLbl"));
        Assert.Equal(0L, Convert.ToInt64(Db.Scalar("SELECT PointSum FROM dbcomp WHERE lidno=10001")));
        // a later post that is not a calc neither shows the grid nor fails when the points are gone
        Sql("ALTER TABLE dbcomp DROP COLUMN IF EXISTS PointSum");
        b.Get("Reports/");
        Assert.Equal(HttpStatusCode.OK, b.Status);
        // The grid is drawn only after a calc post.
        Assert.DoesNotContain("id=\"topTable\"", b.Html);
    }

    [Fact]
    public void VoucherPrintsTheTopAmateursAfterACalc()
    {
        Seed();
        PointTable();
        // The calc runs first in a staff session, so point sums exist when the voucher page reads
        // them.
        Staff("Reports/").Post(("chkPtPA", "on"), ("btnTopCalc", "Calculate Top Awards"));
        var b = new Browser();
        b.Get("Reports/Voucher.aspx");
        Assert.Equal(HttpStatusCode.OK, b.Status);
        // The amateur with the highest points gets a voucher under their full name.
        Assert.Contains(">Ann Zed</div>", b.Html);
        Assert.DoesNotContain(">Bob Pro</div>", b.Html);   // pros get no voucher
        Assert.DoesNotContain("Student12a", b.Html);
    }

    // ---------------- stats, finsum, MemConv, OpenMark ----------------

    static Dictionary<string, string> Labels(Browser b) =>
        Regex.Matches(b.Html, "<span id=\"(lblc\\w+)\">([^<]*)</span>").ToDictionary(m => m.Groups[1].Value, m => m.Groups[2].Value);

    [Fact]
    public void StatsCountThisYearAndAnArchivedYearWithFilters()
    {
        Seed();
        // Registers an archived year '9910' in _results._dinfo and builds r9910dbentry with
        // dbentry's layout. Its five entries sit in three heat ids: three in 0x401A2810, one in
        // 0x201A2810 and one in 0x401A2820.
        Sql("DELETE FROM _results._dinfo WHERE iddate='9910'", "INSERT INTO _results._dinfo (dbbase,iddate,version) VALUES ('dem','9910',3)",
            "DROP TABLE IF EXISTS r9910dbentry", "CREATE TABLE r9910dbentry LIKE dbentry",
            "INSERT INTO r9910dbentry (uidht,uidgp,lidlead,lidfollow) VALUES (0x401A2810,1,1,2),(0x401A2810,2,3,4),(0x401A2810,3,5,6),(0x201A2810,4,7,8),(0x401A2820,5,1,2)");
        var b = new Browser();
        b.Get("Reports/stats.aspx");
        // The current year's entry count must equal the count of dbentry rows whose uidht is above
        // 0xFFFFFF.
        Assert.Equal(Db.Scalar("SELECT count(uidht) FROM dbentry WHERE uidht>0xFFFFFF").ToString(), Labels(b)["lblcEntries"]);
        // The archived year shows up as an option with the value '9910'.
        Assert.Contains("<option value=\"9910\">2099.10</option>", b.Html);
        // Choosing the archived year posts back and recounts from r9910dbentry.
        b.PostBack("lstSzYear", "", ("lstSzYear", "9910"));
        var l = Labels(b);
        // All five archived rows count as entries.
        Assert.Equal(("5", "3", "1", "0"), (l["lblcEntries"], l["lblcFirst"], l["lblcThird"], l["lblcFourth"]));
        b.PostBack("chkAmateur", "", ("chkAmateur", "on"));   // the pro heat drops out
        l = Labels(b);
        // Only four of the five archived entries stay under the amateur filter.
        Assert.Equal(("4", "2"), (l["lblcTotal"], l["lblcFirst"]));
    }

    [Fact]
    public void FinancialSummaryListsAccountsAndBalancesDue()
    {
        Seed();
        // Competitors 10001 and 10002 each get an account. Every entry they lead is owned by them
        // and carries a fee of 40. Competitor 10002 has one payment of 40.
        Sql("DELETE FROM dbacct WHERE lacctid BETWEEN 10000 AND 10999", "DELETE FROM dbpayment WHERE lpown BETWEEN 10000 AND 10999",
            "INSERT INTO dbacct (lacctid,szfirst,szlast) VALUES (10001,'Ann','Zed'),(10002,'Bob','Pro')",
            "UPDATE dbentry SET leown=lidlead, weventFee=40 WHERE lidlead IN (10001,10002)",
            "INSERT INTO dbpayment (lpown,wamount) VALUES (10002,40)");
        var b = new Browser();
        b.Get("Reports/finsum.aspx");
        // Competitor 10001 leads the AmW and Rot entries: 2 × 40 = 80 billed and nothing paid.
        Assert.Contains("<tr><td>Ann</td><td>Zed</td><td>10001</td><td align=right>80.00</td>", b.Html);
        // Competitor 10002 leads one ProAm entry: 40 billed, 40 paid, 0 due.
        Assert.Contains("<tr><td>Bob</td><td>Pro</td><td>10002</td><td align=right>40.00</td><td align=right>0.00</td><td align=right>0.00</td><td align=right>0.00</td><td align=right>40.00</td><td align=right>40.00</td><td align=right>0.00</td></tr>", b.Html);
        // due=1 lists only accounts that still owe money, so 10001 (80 due) appears and 10002 (0
        // due) does not.
        b.Get("Reports/finsum.aspx?due=1");
        Assert.Contains("Balance Due", b.Html);
        Assert.Contains("<td>Zed</td>", b.Html);
        Assert.DoesNotContain("<td>Pro</td>", b.Html);
    }

    [Fact]
    public void MemberConversionRenumbersCompetitorEntriesAndTickets()
    {
        Seed();
        // Competitor 10006 leads one entry and follows in another, and is one of three ids in a
        // sale's space-padded member list.
        Sql("DELETE FROM dbcomp WHERE lidno IN (10006,10007)", "DELETE FROM dbsale WHERE lsown=10006",
            "INSERT INTO dbcomp (lidno,szfirst,szlast) VALUES (10006,'Old','Number')",
            "INSERT INTO dbentry (uidht,uidgp,lidlead,lidfollow) VALUES (0x401A2820,1,10006,10004),(0x401A2810,1,10003,10006)",
            "INSERT INTO dbsale (lsown,szmemblist) VALUES (10006,' 10001 10006 10004 ')");
        // Moves everything from id 10006 to id 10007.
        new Browser().Get("Reports/MemConv.aspx?idFrom=10006&idTo=10007");
        // The competitor row itself now carries the new id.
        Assert.Equal("Old", Db.Scalar("SELECT szfirst FROM dbcomp WHERE lidno=10007"));
        // Both the lead and the follow entry now point at 10007.
        Assert.Equal(2L, Convert.ToInt64(Db.Scalar("SELECT count(*) FROM dbentry WHERE lidlead=10007 OR lidfollow=10007")));
        // Only the matching token in the member list changes; the ids on either side stay as they
        // were.
        Assert.Equal(" 10001 10007 10004 ", Db.Scalar("SELECT szmemblist FROM dbsale WHERE lsown=10006"));
    }

    [Fact]
    public void OpenMarkShowsTheActiveHeatAndItsCouples()
    {
        Seed();
        // Clears the 4096 bit on every heat, then sets it only on ProAm, so exactly one heat is
        // active.
        Sql("UPDATE dbheat SET fRun=fRun&~4096 WHERE fRun&4096", "UPDATE dbheat SET fRun=4096 WHERE uidheat=0x801A2810");
        var b = new Browser();
        b.Get("Reports/OpenMark.aspx?current=1");
        // The reply is a list in script syntax: the active heat's hex id and heat number, then its
        // description and dances.
        Assert.StartsWith("[{heatId:\"801A2810\",heatNo:\"1001\",desc:\"", b.Html);
        // Each couple is listed by number, with the lead's name and then the follow's.
        Assert.Contains("dances:\"WT\"},{couple:\"100\", name:\"Cy Able, Ed Teach\" },{couple:\"500\", name:\"Bob Pro, Ann Zed\" }]", b.Html);
        Sql("UPDATE dbheat SET fRun=0 WHERE uidheat=0x801A2810");
        b.Get("Reports/OpenMark.aspx?current=1");
        // With no heat active, the page answers with this error object.
        Assert.Contains("{Error:NoEvent}", b.Html);
    }

    [Fact]
    public void OpenMarkGivesOneCouplesMarksPerJudge()
    {
        Seed();
        var b = new Browser();
        b.Get("Reports/OpenMark.aspx?heat=801A2810&dance=2&cno=500");
        // adjMarks has one character per judge for each dance, grouped by dance and in panel order
        // '10,11'. For couple 500 the marks are '1221'. Dance 1 is "12" and dance 2 is "21", so
        // judge 10 gave 2 and judge 11 gave 1.
        Assert.Equal("[{heatid:\"801A2810\", couple:\"500\" },{idJudge:\"10\",iScore:\"2\"},{idJudge:\"11\",iScore:\"1\"}]", b.Html.Trim());
        b.Get("Reports/OpenMark.aspx?heat=801A2810&dance=T&cno=100");   // a dance letter
        // T is the second letter of 'WT', so dance 2 is read. Couple 100's marks are '2112', so
        // its dance 2 is "12".
        Assert.Contains("{idJudge:\"10\",iScore:\"1\"},{idJudge:\"11\",iScore:\"2\"}]", b.Html);
        b.Get("Reports/OpenMark.aspx?heat=801A2810&dance=1&cno=999");
        // A couple number with no entry in the heat gives this error.
        Assert.Contains("{Error:No Marks for Couple}", b.Html);
        b.Get("Reports/OpenMark.aspx?heat=801A2810&cno=500");
        // Leaving out the dance parameter gives this error.
        Assert.Contains("{Error:Need Dance ID}", b.Html);
    }

    // ---------------- Common/PrintHeat.aspx ----------------

    static string Print(string query, string button)
    {
        // Opens the print page with the given query, finds the named button's value and fails if
        // the button is missing. It then posts that button and returns the visible text.
        var b = new Browser();
        b.Get("Common/PrintHeat.aspx?" + query);
        var m = Regex.Match(b.Html, "name=\"" + button + "\" value=\"([^\"]*)\"");
        Assert.True(m.Success, button + " is not offered");
        // The value is HTML-decoded, because the page renders it encoded and the post must send
        // the plain caption.
        b.Post((button, WebUtility.HtmlDecode(m.Groups[1].Value)));
        Assert.Equal(HttpStatusCode.OK, b.Status);
        return Text(b.Html);
    }

    /// <summary>
    /// ProAm is the highlighted heat. The selection lists three heat ids with a trailing comma, and
    /// all three share the judge panel '10,11'.
    /// </summary>
    const string Sel = "hid=801A2810&sel=0x801A2810,0x401A2810,0x401A2820,&iDnc=0";

    [Fact]
    public void PrintHeatOffersTheButtonsItsQueryAllows()
    {
        Seed();
        var b = new Browser();
        b.Get("Common/PrintHeat.aspx?hid=801A2810");
        Assert.Contains("name=\"btnEntries\"", b.Html);
        Assert.DoesNotContain("name=\"btnHeatsOnly\"", b.Html);   // no rotation
        Assert.DoesNotContain("name=\"btnSch\"", b.Html);         // no selection
        // The rotation heat, when it is also selected, offers both the heats-only and the schedule
        // buttons.
        b.Get("Common/PrintHeat.aspx?hid=401A2830&sel=0x401A2830,");
        Assert.Contains("name=\"btnHeatsOnly\"", b.Html);
        Assert.Contains("name=\"btnSch\"", b.Html);
    }

    [Fact]
    public void PrintSimpleScheduleWithAndWithoutEntries()
    {
        Seed();
        var t = Print(Sel, "btnSch");
        // llocktime is seconds after midnight: 36000 prints as 10:00 and 37800 as 10:30.
        Assert.Contains("10:00 [1001]", t);
        Assert.Contains("10:30 [1002]", t);
        // The plain schedule leaves out couples.
        Assert.DoesNotContain("Bob Pro", t);
        t = Print(Sel, "btnSchEnt");
        Assert.Contains("10:00 [1001]", t);
        // With entries, each couple is printed as "number) lead, follow".
        Assert.Contains("500) Bob Pro, Ann Zed", t);
        Assert.Contains("108) Ann Zed, Di Follow", t);
    }

    [Fact]
    public void PrintEntriesOnlyMissingAndPlacedCouples()
    {
        Seed();
        var t = Print("hid=401A2820", "btnEntries");
        Assert.Contains("Couples Dancing [1003]", t);
        // The entries-only list shows number, lead and follow, without punctuation.
        Assert.Contains("100 Cy Able Di Follow", t);
        t = Print("hid=401A2810", "btnMissing");
        Assert.Contains("Missing/Excused Entries: [1002]", t);
        // The AmW entry's fCheckin of 16 puts it on the missing/excused list.
        Assert.Contains("108 Ann Zed Di Follow", t);
        t = Print(Sel, "btnPlaced");
        // Placed couples show their iPlace first, then number and names.
        Assert.Contains("2) 100 Cy Able Ed Teach", t);
        Assert.Contains("1) 500 Bob Pro Ann Zed", t);
    }

    [Fact]
    public void PrintRotationHeatsByDanceAndByCompetitor()
    {
        Seed();
        var t = Print("hid=401A2830", "btnHeatsOnly");
        Assert.Contains("1 108 2 100", t);   // first dance: heat 1 number 108, heat 2 number 100
        Assert.Contains("1 100 2 108", t);
        t = Print("hid=401A2830", "btnHeatsByComp");
        // In the by-competitor layout, number 100 comes first.
        Assert.Contains("100 2 1 108 1 2", t);
        t = Print("hid=401A2830", "btnJudgeSheetsX");
        // Rotation judge sheets name each judge of the panel '10,11'.
        Assert.Contains("10) Jay Judge", t);
        Assert.Contains("11) Kay Judge", t);
    }

    [Fact]
    public void PrintJudgesSheetsForHeatsWithTheSamePanel()
    {
        Seed();
        var t = Print(Sel, "btnJudgeSheets");
        // Two dances in the ProAm heat plus one each in the W and C heats make four sheets per
        // judge.
        Assert.Equal(4, Regex.Matches(t, "10\\) Jay Judge").Count);   // one sheet per dance of the three heats with the same panel
        Assert.Equal(4, Regex.Matches(t, "11\\) Kay Judge").Count);
        // Heat 1003's sheet carries its number and the word Amateur.
        Assert.Contains("[1003] Amateur", t);
        Sql("UPDATE dbheat SET szJudges='' WHERE uidheat=0x801A2810");
        // Clearing the highlighted heat's panel gives this message instead of sheets.
        Assert.Contains("Highlighted event has no judges assigned", Print(Sel, "btnJudgeSheets"));
    }

    [Fact]
    public void PrintResultsByCompetitorAndChecksums()
    {
        Seed();
        var t = Print("hid=401A2810&sel=0x401A2810,", "btnResByComp");
        // The AmW entry's iPlace 1 prints as "1st".
        Assert.Contains("108) Ann Zed, Di Follow 1st - 1,", t);
        t = Print(Sel, "btnEvtChkSum");
        // Each judge of heat 1001 is followed by their logged checksum, in panel order.
        Assert.Contains("10) Jay Judge A1B2 11) Kay Judge C3D4", t);
        t = Print(Sel, "btnJudgeChkSum");
        // The per-judge printout heads each judge's list with the heat number.
        Assert.Contains("10) Jay Judge [1001]", t);
        Assert.Contains("C3D4", t);
    }

    // ---------------- solosheets, printChecks ----------------

    [Fact]
    public void SoloSheetsPrintOneSheetPerJudge()
    {
        Seed();
        var b = new Browser();
        // This page takes hid with a 0x prefix, unlike the print pages above.
        b.Get("Common/solosheets.aspx?hid=0x801A2890");
        var t = Text(b.Html);
        // The solo entry's follow prints as the student and its lead as the teacher.
        Assert.Contains("Student: Ann Zed", t);
        Assert.Contains("Teacher: Ed Teach", t);
        // Each sheet names one judge of the panel '10,11'; the other judge's name appears on a
        // signature line.
        Assert.Contains("Judge: 10) Judge", t);
        Assert.Contains("Kay Judge: ____", t);
    }

    [Fact]
    public void PrizeChecksArePrintedAndRecordedInTheRegister()
    {
        Seed();
        // Removes earlier check rows for heat 1001, so the count below covers only this print.
        Sql("DELETE FROM dbpayment WHERE lpown=1 AND szCategory LIKE '%[1001]%'");
        var b = new Browser();
        b.Get("Common/printChecks.aspx?hid=801A2810");
        var t = Text(b.Html);
        Assert.Contains("Ann Zed $100.00 1st Place - [1001]", t);   // pro-am: the amateur is paid
        // The second prize of 50 is written out in words on its check.
        Assert.Contains("FIFTY and no/100", t);
        // Each printed check is recorded in the register, owned by lpown 1 and with a category
        // that contains the heat number in brackets.
        var rows = Db.Rows("SELECT szdesc, damount FROM dbpayment WHERE lpown=1 AND szCategory LIKE '%[1001]%' ORDER BY damount DESC");
        Assert.Equal(2, rows.Count);
        Assert.Equal(("Ann Zed", 100m), ((string)rows[0][0], (decimal)rows[0][1]));
        // The second-place couple's lead is the amateur, so the second check goes to the lead.
        Assert.Equal(("Cy Able", 50m), ((string)rows[1][0], (decimal)rows[1][1]));
    }

    [Fact]
    public void PrizeChecksStopAtTheLastPaidPlaceAfterATie()
    {
        Seed();
        // The 100 couple is moved to first place, tied with the 500 couple, and a third couple is
        // added in third place.
        Sql("DELETE FROM dbpayment WHERE lpown=1 AND szCategory LIKE '%[1001]%'",
            "UPDATE dbentry SET iPlace=1 WHERE uidht=0x801A2810 AND wcno=100",
            "INSERT INTO dbentry (uidht,uidgp,lidlead,lidfollow,wcno,iPlace,adjMarks,fCheckin) VALUES (0x801A2810,0x801A2810,10005,10004,101,3,'',0)");
        var t = Text(new Browser().Get("Common/printChecks.aspx?hid=801A2810"));
        // '(100)(50)' pays only two prizes. The two couples tied for first use both, so third
        // place gets no check.
        Assert.DoesNotContain("3rd Place", t);   // two prizes, shared by the tie for 1st
        // Exactly two checks are recorded, one for each couple tied for first.
        Assert.Equal(2L, Convert.ToInt64(Db.Scalar("SELECT count(*) FROM dbpayment WHERE lpown=1 AND szCategory LIKE '%[1001]%'")));
    }

    // ---------------- CheckReg ----------------

    static Browser Register()
    {
        // Removes this file's register rows: categories that start with "R10 " and the 'R10first'
        // seed row.
        Sql("DELETE FROM dbpayment WHERE szCategory LIKE 'R10 %' OR szCategory='R10first'");
        // an earlier check, so that the page offers the next check number (an empty register leaves it to the user)
        Sql("INSERT INTO dbpayment (lpown, wamount, szdesc, szCategory) VALUES (1, 10000, 'R10', 'R10first')");
        // The register is a staff page, so it opens in a logged-in session.
        return Staff("CheckReg/");
    }

    /// <summary>
    /// Lists this file's register rows in id order: owner code, check number, payee, amount, date
    /// received as yyyy-mm-dd, and id. Tests read them by these indices.
    /// </summary>
    static List<object[]> Own() =>
        Db.Rows("SELECT lpown, wamount, szdesc, damount, DATE_FORMAT(drecieved,'%Y-%m-%d'), wpaymentId FROM dbpayment WHERE szCategory LIKE 'R10 %' ORDER BY wpaymentId");

    [Fact]
    public void RecordPaymentReceived()
    {
        var b = Register();
        b.Post(("ChkTo", "Sponsor"), ("ChkFor", "R10 donation"), ("ChkAmt", "100.50"), ("Button1", "Record Payment"));
        var r = Assert.Single(Own());
        // A received payment is stored with owner code 3 and check number 0.
        Assert.Equal((3L, 0L, "Sponsor", 100.50m), ((long)r[0], (long)r[1], (string)r[2], (decimal)r[3]));
        Assert.Contains("<td>Sponsor</td><td>R10 donation</td><td>100.50</td>", b.Html);
    }

    [Fact]
    public void RecordExpense()
    {
        var b = Register();
        b.Post(("ChkTo", "Caterer"), ("ChkFor", "R10 lunch"), ("ChkAmt", "75.25"), ("Button2", "Record Expense"));
        var r = Assert.Single(Own());
        // An expense is stored with owner code 2.
        Assert.Equal((2L, "Caterer", 75.25m), ((long)r[0], (string)r[2], (decimal)r[3]));
        Assert.Contains("<td>Caterer</td><td>R10 lunch</td><td>75.25</td>", b.Html);
    }

    [Fact]
    public void PrintCheckRecordsTheOfferedOrTypedNumberAndOpensThePrintPage()
    {
        var b = Register();
        var offered = long.Parse(Field(b, "ChkNo"));
        // The offered check number is the highest wamount among owner codes 1 to 3, plus one. The
        // seeded 10000 makes it at least 10001.
        Assert.Equal(Convert.ToInt64(Db.Scalar("SELECT max(wamount) FROM dbpayment WHERE lpown IN (1,2,3)")) + 1, offered);
        b.Post(("ChkTo", "Band"), ("ChkFor", "R10 music"), ("ChkAmt", "1200"), ("Button3", "Print Check"));
        var r = Assert.Single(Own());
        // A printed check is stored with owner code 1 and the offered number.
        Assert.Equal((1L, offered, "Band", 1200m), ((long)r[0], (long)r[1], (string)r[2], (decimal)r[3]));
        // The page hands payee, purpose and amount back in hidden fields for the print page.
        Assert.Equal(("Band", "R10 music", "1200"), (Field(b, "szWhoRet"), Field(b, "szForRet"), Field(b, "szAmtRet")));
        // After printing, the page offers the next number.
        Assert.Equal((offered + 1).ToString(), Field(b, "ChkNo"));
        // The print page reads its fields from the query string, with the date taken from the
        // page's returned date field.
        b.Get("CheckReg/PrintCheck.aspx?szWho=Band&szFor=R10%20music&szAmt=1200&szDate=" + Field(b, "szDateRet"));
        var t = Text(b.Html);
        // 1200 is written out in words on the check.
        Assert.Contains("ONE THOUSAND TWO HUNDRED", t);
        Assert.Contains("Band $1200.00 R10 music", t);
        b.Get("CheckReg/PrintCheck.aspx?szWho=Band&szFor=R10%20tour&szAmt=12500&szDate=12/14/2026");
        // 12500 is written out in words, with no cents.
        Assert.Contains("TWELVE THOUSAND FIVE HUNDRED and no/100", Text(b.Html));

        b.Get("CheckReg/");
        // A check number typed by the user replaces the offered one.
        b.Post(("ChkNo", "1077"), ("ChkTo", "Hall"), ("ChkFor", "R10 hall"), ("ChkAmt", "300"), ("Button3", "Print Check"));
        // The new row is the second of this file's rows in id order.
        Assert.Equal(1077L, (long)Own()[1][1]);
    }

    [Fact]
    public void RegisterRefusesBadAmountsAndDates()
    {
        var b = Register();
        b.Post(("ChkTo", "X"), ("ChkFor", "R10 bad"), ("ChkAmt", "abc"), ("Button1", "Record Payment"));
        // Non-numeric amounts are refused with this message.
        Assert.Contains("Amount must be numeric", Field(b, "szMsg"));
        // Emptying szMsg on each post means any message comes from that post alone.
        b.Post(("szMsg", ""), ("ChkDate", "not a date"), ("ChkAmt", "5"), ("Button2", "Record Expense"));
        // An unreadable date is refused with this message.
        Assert.Contains("Cannot parse date", Field(b, "szMsg"));
        b.Post(("szMsg", ""), ("ChkNo", "12a"), ("ChkDate", "2026-03-04"), ("Button3", "Print Check"));
        // A non-numeric check number is refused with this message.
        Assert.Contains("Check Number must be numeric", Field(b, "szMsg"));
        // None of the refused posts saved a row.
        Assert.Empty(Own());
        b.Post(("szMsg", ""), ("ChkNo", "10001"), ("Button2", "Record Expense"));   // a typed date is kept
        Assert.Equal("2026-03-04", Assert.Single(Own())[4]);
    }

    [Fact]
    public void EditARegisterRow()
    {
        var b = Register();
        b.Post(("ChkTo", "Hotel"), ("ChkFor", "R10 rent"), ("ChkAmt", "250"), ("Button2", "Record Expense"));
        // The id of the new row, to show that an edit keeps the same row.
        var id = (int)Own()[0][5];
        // Finds each Edit link together with the third cell of its row, and takes the row index of
        // the one whose third cell holds the payee Hotel.
        var row = Regex.Matches(b.Html, "__doPostBack\\(&#39;DGChecks&#39;,&#39;Edit\\$(\\d+)&#39;\\)\">Edit</a></td><td>[^<]*</td><td>[^<]*</td><td>([^<]*)</td>")
            .First(m => m.Groups[2].Value == "Hotel").Groups[1].Value;
        // Puts that row into edit mode.
        b.PostBack("DGChecks", "Edit$" + row);
        var names = Regex.Matches(b.Html, "name=\"(DGChecks\\$ctl\\d+\\$ctl\\d+)\"").Select(m => m.Groups[1].Value).ToList();
        // The edit row has five named inputs.
        Assert.Equal(5, names.Count);
        // Input 1 holds the date, 2 the payee and 4 the amount; an amount in parentheses is saved
        // as 260.
        b.PostBack("DGChecks", "Update$" + row, (names[1], "2026-01-02"), (names[2], "Grand Hotel"), (names[4], "(260.00)"));
        var r = Assert.Single(Own());
        // The same row id now carries the new payee, amount and date.
        Assert.Equal((id, "Grand Hotel", 260m, "2026-01-02"), ((int)r[5], (string)r[2], (decimal)r[3], (string)r[4]));
    }

    [Fact]
    public void DeleteARegisterRow()
    {
        var b = Register();
        b.Post(("ChkTo", "Mistake"), ("ChkFor", "R10 oops"), ("ChkAmt", "1"), ("Button2", "Record Expense"));
        // The delete button's confirm script names the payee. The match captures the button's
        // control name so it can be posted back.
        var del = Regex.Match(b.Html, "Are you sure you want to delete this record: \\\\r\\\\nMistake[^>]*__doPostBack\\(&#39;([^&]*DelButton)&#39;");
        Assert.True(del.Success);
        b.PostBack(del.Groups[1].Value);
        Assert.Empty(Own());
        // The grid no longer shows the deleted payee.
        Assert.DoesNotContain("<td>Mistake</td>", b.Html);
    }

    [Fact]
    public void SummaryButtonShowsTheRegisterSummary()
    {
        var b = Register();
        b.Post(("ChkTo", "Sponsor"), ("ChkFor", "R10 gift"), ("ChkAmt", "30"), ("Button1", "Record Payment"));
        // The Summary button moves the browser to Summary.aspx.
        b.Post(("Button4", "Summary"));
        Assert.EndsWith("/CheckReg/Summary.aspx", b.Url.AbsolutePath);
        var t = Text(b.Html);
        // A recorded payment appears under additional income, with its payee and amount.
        Assert.Contains("Additional Income Sponsor $30.00", t);
        Assert.Contains("Total Expenses", t);
    }
}
