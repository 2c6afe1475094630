/*
 * Exercises the judge pads, the pad controller and the server's event streams against seeded rows
 * of session 9. The constructor calls Dispose first, so rows left by a failed run are removed,
 * then seeds labels, two judges, a session row with five heats and their entries, and two jpadlist
 * rows. Helpers read a hidden input from a page, one mark character from dbentry.adjmarks, or
 * jpadlist columns by position. Browser(ip) and EventStream bind to 127.0.0.x, so the server tells
 * pads apart by caller address. Stream tests open the stream, fire a trigger until its headers
 * arrive, then read lines with Next.
 */
using System.Net;
using System.Text.RegularExpressions;
using Xunit;

namespace Onsite.Tests;

/// <summary>Judge pads (Pad/*), the pad controller (Controler/*) and the event streams (ComPadInit, EventStatInit).
/// Pads 90-95 are clients bound to 127.0.0.90-95; judges 90 and 91; heats of session 9.</summary>
public class PadTests : IDisposable, IClassFixture<FreshDatabase>
{
    /// <summary>
    /// The heat ids as hex text, the form that the pages' queries and the logging and evtstatus
    /// tables use.
    /// </summary>
    const string Recall = "99099110", Final = "99099210", Single = "99099310", Grp1 = "99099410", Grp2 = "99099510";
    /// <summary>
    /// The same five ids as 0x literals, for SQL IN lists.
    /// </summary>
    const string Heats = "0x99099110,0x99099210,0x99099310,0x99099410,0x99099510";

    public PadTests()
    {
        // Clearing first lets the seed run even after a test that ended without cleaning up.
        Dispose();
        // INSERT IGNORE keeps any existing label row, so reseeding doesn't fail on a duplicate
        // key.
        Db.Exec("INSERT IGNORE INTO mpbid_div (bid,szlabel,szShort) VALUES (0x99,'Div Nine','D9')");
        Db.Exec("INSERT IGNORE INTO mpbid_age (bid,szlabel,szShort) VALUES (9,'Age Nine','A9')");
        Db.Exec("INSERT IGNORE INTO mpbid_skl (bid,szlabel) VALUES (0x91,'Skill A'),(0x92,'Skill B'),(0x93,'Skill C'),(0x94,'Skill D'),(0x95,'Skill E')");
        Db.Exec("INSERT IGNORE INTO mpbid_sty (bid,szlabel) VALUES (0x10,'Standard')");
        // wjid 90 and 91 are the judge numbers that the pads, panels and mark positions use; wid
        // is the official's own row id.
        Db.Exec("INSERT INTO dbofficial (wid,wjid,szfirst,szlast,szRole) VALUES (9001,90,'Ann','Judgenine','Adjudicator'),(9002,91,'Bob','Judgeone','Adjudicator')");
        // Row 9 is the session (notes "Session Nine"). Heat 901 is round 1 of 2 with two dances,
        // 902 a one-dance final with three couples and 903 a single couple. Grp1 and Grp2 share
        // uidgroup 9904 and heat number 904; Grp2 dances only W and has judge 90 alone.
        Db.Exec("INSERT INTO dbheat (uidheat,wcurses,szdances,szjudges,wheatno,iRound,cRounds,sznotes,uidgroup,frun,llocktime,ltime,wccouples) VALUES " +
            "(9,9,'','',0,0,0,'Session Nine',0,1,36000,36000,0),(0x99099110,9,'WT','90,91',901,1,2,'',0,1,36100,36100,4)," +
            "(0x99099210,9,'W','90,91',902,0,1,'',0,1,36200,36200,3),(0x99099310,9,'W','90,91',903,0,1,'',0,1,36300,36300,1)," +
            "(0x99099410,9,'WT','90,91',904,0,1,'',9904,1,0,0,2),(0x99099510,9,'W','90',904,0,1,'',9904,1,0,0,1)");
        // 200 zeros give every mark position one character, so Mark reads "0" before anything is
        // stored; the group entries start with empty marks.
        Db.Exec("INSERT INTO dbentry (uidht,uidgp,wcno,lidlead,fcheckin,adjmarks) VALUES " +
            "(0x99099110,0,901,9001,1,REPEAT('0',200)),(0x99099110,0,902,9002,1,REPEAT('0',200)),(0x99099110,0,903,9003,1,REPEAT('0',200)),(0x99099110,0,904,9004,1,REPEAT('0',200))," +
            "(0x99099210,0,911,9011,1,REPEAT('0',200)),(0x99099210,0,912,9012,1,REPEAT('0',200)),(0x99099210,0,913,9013,1,REPEAT('0',200))," +
            "(0x99099310,0,921,9021,1,REPEAT('0',200)),(0x99099410,9904,941,9041,1,''),(0x99099410,9904,942,9042,1,''),(0x99099510,9904,951,9051,1,'')");
        // Pad 90 starts with judge 90 live on the final at dance 0; pad 91 has no current judge,
        // only judge 91 queued as next.
        Db.Exec("INSERT INTO jpadlist (szPadId,iCurJudge,szCurJudge,szCurHeatId,iCurDance,szCurDances,szCurHeatLbl,iNextJudge,szNextJudge) VALUES " +
            "('90',90,'90) Judgenine','99099210',0,'W','[902] Final',0,''),('91',0,'','',0,'','',91,'91) Judgeone')");
    }

    public void Dispose()
    {
        // szPadId is text, so it is cast to a number; the range 90 to 149 also catches pads that
        // tests add, such as 92 and those AutoAssign inserts.
        Db.Exec("DELETE FROM jpadlist WHERE cast(szPadId as unsigned) BETWEEN 90 AND 149");
        Db.Exec("DELETE FROM dbofficial WHERE wid IN (9001,9002)");
        Db.Exec("DELETE FROM dbheat WHERE uidheat IN (9," + Heats + ")");
        Db.Exec("DELETE FROM dbentry WHERE uidht IN (" + Heats + ")");
        // logging and evtstatus key heats by hex text, not by the numeric uid.
        Db.Exec("DELETE FROM logging WHERE szheatid IN ('99099110','99099210','99099310')");
        Db.Exec("DELETE FROM evtstatus WHERE szHeatId IN ('99099110','99099210','99099310')");
    }

    static string Hidden(string html, string id)
    {
        // The value attribute is optional, so an input with no value after its id, or no such
        // input at all, yields an empty string; entities are decoded, so "90) Ann Judgenine" comes
        // back readable.
        var m = Regex.Match(html, "id=\"" + id + "\"[^>]*?(value=\"([^\"]*)\")?\\s*/>");
        return WebUtility.HtmlDecode(m.Groups[2].Value);
    }

    static string Mark(string heat, int wcno, int pos)
    {
        // CONV turns the hex heat id into the numeric uidht, and SUBSTRING counts from 1, so pos
        // is the mark number as the pages count it: pos 81 reads the 81st character.
        return (string)Db.Scalar("SELECT SUBSTRING(adjmarks,?,1) FROM dbentry WHERE uidht=CONV(?,16,10) AND wcno=?", pos, heat, wcno);
    }

    static Browser Controller(string ip = null)
    {
        // The controller browser keeps its session, and later Command posts land on the same
        // padlist page.
        var b = new Browser(ip);
        b.Get("Controler/padlist.aspx");
        return b;
    }

    static void Command(Browser b, string tgt, string arg)
    {
        // Posts a command the way the page's script does: the target names the action and the
        // argument carries its data.
        b.Post(("EventTgt", tgt), ("EventArg", arg));
    }

    /// <summary>Pad's event stream, open: compad's pings reach it once the server holds it.</summary>
    static EventStream PadStream(int pad)
    {
        // The stream binds to 127.0.0.<pad> and names the same pad in CallerIP.
        var s = new EventStream("127.0.0." + pad, "Pad/ComPadInit.aspx?CallerIP=" + pad);
        var b = new Browser();
        // compad's "open" message is resent until the stream's headers arrive, since the first
        // send may come before the server holds the stream.
        EventStream.Trigger(() => b.Get("Controler/compad.aspx?iTgt=" + pad + "&szMsg=open"), s);
        return s;
    }

    static object[] Pad(string pad)
    {
        // Positions used by the tests: 0 iCurJudge, 1 szCurHeatId, 2 iNextJudge, 4 szNextHeatId, 5
        // iNextDance, 6 szNextDances, 7 szNextHeatLbl, 8 iDefJudge, 9 iFloor. Indexing [0] throws
        // when the pad has no row.
        return Db.Rows("SELECT iCurJudge, szCurHeatId, iNextJudge, szNextJudge, szNextHeatId, iNextDance, szNextDances, szNextHeatLbl, iDefJudge, iFloor FROM jpadlist WHERE szPadId=?", pad)[0];
    }

    // ---------- the pad's pages ----------

    [Fact]
    public void PadHomeShowsItsJudgeHeatAndMarkPosition()
    {
        var html = new Browser("127.0.0.90").Get("Pad/");
        Assert.Equal("90", Hidden(html, "szMyIP"));
        Assert.Equal("90) Ann Judgenine", Hidden(html, "szCurJudge"));
        Assert.Equal(Final, Hidden(html, "szCurHeatId"));
        Assert.Equal("true", Hidden(html, "fRunFinal"));
        Assert.Equal("81", Hidden(html, "iCurMark"));   // (90-10)*1 dance + dance 0 + 1
    }

    [Fact]
    public void PadWithoutCurrentJudgeShowsNextJudgeAndUnknownPadIsNotRegistered()
    {
        var html = new Browser("127.0.0.91").Get("Pad/");
        Assert.Equal("91) Bob Judgeone", Hidden(html, "szCurJudge"));
        Assert.Equal("intro", Hidden(html, "fRunFinal"));
        Assert.Equal("", Hidden(html, "iCurMark"));

        // No jpadlist row exists for 94, so the page reports it unregistered and names no judge.
        html = new Browser("127.0.0.94").Get("Pad/");
        Assert.Equal("Not Registered: 94", Hidden(html, "szMyIP"));
        Assert.Equal("", Hidden(html, "szCurJudge"));
    }

    [Fact]
    public void RecallStoreMarksRecalledCouplesAndShowsChecksum()
    {
        var b = new Browser("127.0.0.90");
        // judge 90, dance 0 of a 2-dance heat: mark (90-10)*2+0+1 = 161
        b.Get("Pad/SheetRecallStore.aspx?mrk=161&hid=" + Recall + "&rec=901,903,&log=" + Uri.EscapeDataString("901,90,'" + Recall + "','W'"));
        // The checksum line starts with the heat number, 901.
        Assert.Matches("id=\"chkSumVal\">901:\\d+<", b.Html);
        // "901,903," sets a 1 at mark 161 for the ticked couples and leaves the others at 0.
        Assert.Equal(new[] { "1", "0", "1", "0" }, new[] { 901, 902, 903, 904 }.Select(c => Mark(Recall, c, 161)));
        // The log row records the ticked couples without the trailing comma, under the dance named
        // in the log prefix.
        Assert.Equal("901,903", Db.Scalar("SELECT szmarks FROM logging WHERE szheatid=? AND jid=90 AND chdance='W'", Recall));
        Assert.NotNull(Db.Scalar("SELECT szmarks FROM logging WHERE szheatid=? AND jid=90 AND chdance='chksum'", Recall));

        // a recall list of under 3 characters stores nothing
        b.Get("Pad/SheetRecallStore.aspx?mrk=162&hid=" + Recall + "&rec=9&log=" + Uri.EscapeDataString("901,90,'" + Recall + "','T'"));
        Assert.Equal("0", Mark(Recall, 901, 162));
    }

    [Fact]
    public void RecallSheetOfARoundListsCouplesAndItsTicksAreStored()
    {
        // Pad 93 gets judge 91 live on the recall round at dance 1; wcrecall=2 is the recall count
        // the sheet must show, and 904 is taken off the check-in list.
        Db.Exec("INSERT INTO jpadlist (szPadId,iCurJudge,szCurHeatId,iCurDance) VALUES ('93',91,?,1)", Recall);
        Db.Exec("UPDATE dbheat SET wcrecall=2 WHERE uidheat=0x99099110");
        Db.Exec("UPDATE dbentry SET fcheckin=0 WHERE uidht=0x99099110 AND wcno=904");
        var b = new Browser("127.0.0.93");
        Assert.Equal("false", Hidden(b.Get("Pad/"), "fRunFinal"));
        Assert.Contains("'SheetRecall.aspx?uidht=' + v('szCurHeatId') + '&ijdg=' + v('iCurJudge') + '&idnc=' + v('iCurDance')", b.Html);

        var html = b.Get("Pad/SheetRecall.aspx?uidht=" + Recall + "&ijdg=91&idnc=1");
        Assert.Equal("164", Hidden(html, "iMark"));   // (91-10)*2 dances + dance 1 + 1
        Assert.Contains(">Tango<", html);
        Assert.Contains("id=\"cRecall\">2<", html);
        // Only checked-in couples are listed, each starting unticked (abbr 0).
        Assert.Equal(new[] { "901", "902", "903" }, Regex.Matches(html, "id=\"Cpl(\\d+)\" abbr=\"0\"").Select(m => m.Groups[1].Value));

        // the script sends the ticked couples with the sheet's mark and log prefix
        b.Get("Pad/SheetRecallStore.aspx?mrk=164&hid=" + Recall + "&rec=901,903,&log=" + Uri.EscapeDataString(Hidden(html, "szLogging")));
        Assert.Matches("id=\"chkSumVal\">901:\\d+<", b.Html);
        Assert.Equal(new[] { "1", "0", "1" }, new[] { 901, 902, 903 }.Select(c => Mark(Recall, c, 164)));
        Assert.Equal("901,903", Db.Scalar("SELECT szmarks FROM logging WHERE szheatid=? AND jid=91 AND chdance='1'", Recall));
        html = b.Get("Pad/SheetRecall.aspx?uidht=" + Recall + "&ijdg=91&idnc=1");
        // Reopening the sheet shows the stored marks again as each couple's abbr.
        Assert.Equal(new[] { "1", "0", "1" }, Regex.Matches(html, "id=\"Cpl\\d+\" abbr=\"(\\d)\"").Select(m => m.Groups[1].Value));
    }

    [Fact]
    public void FinalFrameListsHeatDanceAndCouples()
    {
        var html = new Browser("127.0.0.90").Get("Pad/Final.aspx?uidht=" + Final + "&idnc=0&ijdg=90");
        // A plain final holds one heat in FinalID0 with its three couples.
        Assert.Equal(Final, Hidden(html, "FinalID0"));
        Assert.Equal("1", Hidden(html, "hcHeats"));
        Assert.Equal("3", Hidden(html, "hcCouples"));
        Assert.Equal("Waltz", Hidden(html, "szDance"));
        Assert.Contains("Div Nine", Hidden(html, "szEvent"));
    }

    [Fact]
    public void FinalFrameOfGroupHoldsHeatsThatHaveTheDance()
    {
        var b = new Browser("127.0.0.90");
        var html = b.Get("Pad/Final.aspx?uidht=" + Grp1 + "&idnc=0&ijdg=90");
        // Both heats of group 9904 dance W, so the frame holds both and counts 2 + 1 = 3 couples.
        Assert.Equal(new[] { Grp1, Grp2 }, new[] { Hidden(html, "FinalID0"), Hidden(html, "FinalID1") });
        Assert.Equal("2", Hidden(html, "hcHeats"));
        Assert.Equal("3", Hidden(html, "hcCouples"));
        Assert.EndsWith("Multiple Events", Hidden(html, "szEvent"));

        html = b.Get("Pad/Final.aspx?uidht=" + Grp1 + "&idnc=1&ijdg=90");   // Tango: only the first heat dances it
        Assert.Equal("Tango", Hidden(html, "szDance"));
        Assert.Equal("", Hidden(html, "FinalID1"));
    }

    [Fact]
    public void PlacementGridStoresPlacesAndShowsThemAgain()
    {
        var b = new Browser("127.0.0.90");
        var html = b.Get("Pad/FinalDef.aspx?uidht=" + Final + "&idnc=0&ijdg=90");
        // One placement row per checked-in couple, and mark 81 is (90-10) + 0 + 1 for a one-dance
        // heat.
        Assert.Equal("3", Hidden(html, "cRowsD"));
        Assert.Equal("81", Hidden(html, "iMark"));
        foreach (var c in new[] { "911", "912", "913" }) Assert.Matches("id=\"Cpl\\d\"[^>]*>" + c + "<", html);
        Assert.Contains("id=\"Plc3\"", html);

        // Each PlcN names the couple given place N, so 912 is first, 911 second and 913 third.
        b.Get("Pad/FinalDefStore.aspx?hid=" + Final + "&imrk=81&cPlc=4&Plc1=912&Plc2=911&Plc3=913&szLogPrefix="
            + Uri.EscapeDataString("902,90,'W','" + Final + "'"));
        Assert.Matches("id=\"chkSumVal\">902:\\d+<", b.Html);
        // Marks are read back in couple order: 911 has 2, 912 has 1, 913 has 3.
        Assert.Equal(new[] { "2", "1", "3" }, new[] { 911, 912, 913 }.Select(c => Mark(Final, c, 81)));
        Assert.Equal("1-912, 2-911, 3-913, ", Db.Scalar("SELECT szmarks FROM logging WHERE szheatid=? AND chdance='W'", Final));

        html = b.Get("Pad/FinalDef.aspx?uidht=" + Final + "&idnc=0&ijdg=90");
        // After storing, the grid lists each place with its couple in couple order, and no couple
        // cell is left unplaced.
        Assert.Equal("Plc2,911,Plc1,912,Plc3,913,", Hidden(html, "szMovePlc"));
        Assert.DoesNotMatch("id=\"Cpl\\d\"[^>]*>91\\d<", html);

        html = b.Get("Pad/FinalDef.aspx?uidht=" + Single + "&idnc=0&ijdg=90");   // one couple, one place
        Assert.Equal("1", Hidden(html, "cRowsD"));
        Assert.DoesNotContain("id=\"Plc2\"", html);
    }

    [Fact]
    public void RatingSheetStoresTheRatingAndShowsItChecked()
    {
        var b = new Browser("127.0.0.90");
        b.Get("Pad/SheetFinalRateStore.aspx?mrk=81&rnk=7&hid=" + Single + "&cpl=921&szLogPrefix=" + Uri.EscapeDataString("903,90,'W','" + Single + "'"));
        // The rating lands at the judge's mark position as a single character.
        Assert.Equal("7", Mark(Single, 921, 81));
        // Storing a rating also sets bit 0x20000 in the heat's fflags.
        Assert.Equal(0x20000L, Convert.ToInt64(Db.Scalar("SELECT fflags&0x20000 FROM dbheat WHERE uidheat=0x99099310")));
        Assert.Equal("921-7", Db.Scalar("SELECT szmarks FROM logging WHERE szheatid=?", Single));

        var html = b.Get("Pad/SheetFinalRate.aspx?uidht=" + Single + "&idnc=0&ijdg=90");
        Assert.Contains("id=\"compNo\">921<", html);
        // Reopening the sheet checks the stored rating and no other.
        Assert.Matches("id=\"v7\"[^>]*checked", html);
        Assert.DoesNotMatch("id=\"v6\"[^>]*checked", html);

        Db.Exec("UPDATE dbentry SET fcheckin=0 WHERE uidht=0x99099310");
        html = b.Get("Pad/SheetFinalRate.aspx?uidht=" + Single + "&idnc=0&ijdg=90");   // no couple checked in: no rating row
        Assert.DoesNotContain("id=\"compNo\"", html);
    }

    [Fact]
    public void IntroShowsCaptionsAndTheJudgesScheduleOnLogoTap()
    {
        var b = new Browser("127.0.0.90");
        // The top caption carries markup, which must come back encoded; jId names the judge whose
        // schedule the logo shows.
        b.Get("Pad/PadIntro.aspx?szTop=" + Uri.EscapeDataString("Welcome <b>") + "&szBtm=Judges&jId=90");
        Assert.Contains("Welcome &lt;b&gt;", b.Html);
        Assert.Matches("id=\"imgLogo\"[^>]*PostCallBack", b.Html);
        b.Post(("EventArg", "Schedule"));
        // The Schedule postback swaps the intro for judge 90's heats, labelled from the seeded
        // session note, division and style.
        Assert.Contains("Your Upcoming Schedule", b.Html);
        Assert.Contains("Session Nine", b.Html);
        Assert.Contains("Div Nine Standard", b.Html);
        Assert.DoesNotContain("id=\"IntroDiv\"", b.Html);

        b.Get("Pad/PadIntro.aspx?szTop=A&szBtm=B");   // no judge: the logo does nothing
        Assert.DoesNotMatch("id=\"imgLogo\"[^>]*PostCallBack", b.Html);
    }

    [Fact]
    public void PanelStatusTracksJudgesStartAndFinishOfADance()
    {
        var pad = new Browser("127.0.0.90");
        string q = "Pad/PanelStatus.aspx?uidht=" + Final + "&idnc=0";
        // After judge 90 starts, szJudgesStart holds only ",91", the judge still to start, while
        // szJudgesFinish still lists both.
        pad.Get(q + "&ijdg=90&szMyIp=90");
        Assert.Equal(new object[] { ",91", ",90,91", "W" }, Db.Rows("SELECT szJudgesStart, szJudgesFinish, chDance FROM evtstatus WHERE szHeatId=?", Final)[0]);
        pad.Get(q + "&ijdg=91&szMyIp=91");
        // Once the last judge starts, bit 0x1000 puts the heat on the floor.
        Assert.Equal(0x1000L, Convert.ToInt64(Db.Scalar("SELECT frun&0x1000 FROM dbheat WHERE uidheat=0x99099210")));

        pad.Get(q + "&ijdg=90&szMyIp=90&fin=1");
        // One judge finishing is not enough: bit 4, dance 0 done, stays clear until both have
        // finished.
        Assert.Equal(0L, Convert.ToInt64(Db.Scalar("SELECT frun&4 FROM dbheat WHERE uidheat=0x99099210")));
        pad.Get(q + "&ijdg=91&szMyIp=91&fin=1");
        Assert.Equal("1", Hidden(pad.Html, "GoSuccess"));
        Assert.Equal(4L, Convert.ToInt64(Db.Scalar("SELECT frun&4 FROM dbheat WHERE uidheat=0x99099210")));   // dance 0 done
        // After the last finish, the page reports success, the dance is marked done and the
        // evtstatus row is removed.
        Assert.Equal(0L, Convert.ToInt64(Db.Scalar("SELECT count(*) FROM evtstatus WHERE szHeatId=?", Final)));
    }

    // ---------- the event streams ----------

    [Fact]
    public void StatusScreenHearsPanelActivityStartAndRecalc()
    {
        // The controller opened from .95 makes that address the one that hears recalc notices, so
        // the status stream binds to .95 too.
        Controller("127.0.0.95");   // the controller at .95 is the recalc target of the listed pads
        // prefs "EP" asks for start (E:) and panel (P:) events; the C: line also arrives because
        // .95 is the recalc target.
        using var stat = new EventStream("127.0.0.95", "EventStatInit.aspx?prefs=EP");
        EventStream.Trigger(() => new Browser().Get("Pad/PanelStatus.aspx?dstamp=0"), stat);
        Assert.NotNull(stat.Next("P:"));

        var pad = new Browser("127.0.0.90");
        string q = "Pad/PanelStatus.aspx?uidht=" + Final + "&idnc=0";
        pad.Get(q + "&ijdg=90&szMyIp=90");
        Assert.NotNull(stat.Next("P:", "[902]"));
        pad.Get(q + "&ijdg=91&szMyIp=91");
        // The second judge's start puts the heat on the floor, which sends E: with the heat's uid.
        Assert.Equal("data: E:0x" + Final, stat.Next("E:"));
        pad.Get(q + "&ijdg=90&szMyIp=90&fin=1");
        pad.Get(q + "&ijdg=91&szMyIp=91&fin=1");
        // Both finishes complete the dance, which sends a recalc for the heat.
        Assert.Equal("data: C:uidheat=0x" + Final, stat.Next("C:"));
    }

    [Fact]
    public void RecallAnswerInSkatingReachesScreensListeningForRecalls()
    {
        // prefs "PR" asks for panel and recall events; the PanelStatus trigger only serves to open
        // the stream.
        using var stat = new EventStream("127.0.0.96", "EventStatInit.aspx?prefs=PR");
        EventStream.Trigger(() => new Browser().Get("Pad/PanelStatus.aspx?dstamp=0"), stat);
        Db.Exec("UPDATE dbheat SET wcrecall=2 WHERE uidheat=0x99099110");
        var b = new Browser();
        b.Get("Skating.aspx?szHeatId=" + Recall);
        // Accepting the recalls of a round that has wcrecall set sends "R:H" to recall listeners.
        b.Post(("recallOK", "OK"));
        Assert.Equal("data: R:H", stat.Next("R:"));
    }

    [Fact]
    public void ComPadSendsAMessageToOnePadStream()
    {
        using var s90 = PadStream(90);
        // The message is URL-decoded and sent to pad 90's stream as one data line.
        new Browser().Get("Controler/compad.aspx?iTgt=90&szMsg=Hello%2090");
        Assert.Equal("data: Hello 90", s90.Next("Hello"));
    }

    [Fact]
    public void AllPadsToIntroResetsEveryPadAndTellsTheirStreams()
    {
        var c = Controller();   // sets the pad range from the list
        using var s90 = PadStream(90);
        using var s91 = PadStream(91);
        Command(c, "AllPadsToIntro", "");
        // Every pad stream gets the intro code "3".
        Assert.Equal("data: 3", s90.Next("3"));
        Assert.Equal("data: 3", s91.Next("3"));
        var p90 = Pad("90");
        // Pad 90 loses its current judge and heat, and that judge becomes its next one.
        Assert.Equal(0, Convert.ToInt32(p90[0]));
        Assert.Equal("0", p90[1]);
        Assert.Equal(90, Convert.ToInt32(p90[2]));   // the current judge becomes the next one
    }

    [Fact]
    public void AssignJudgeToPadUpdatesListAndTellsThePad()
    {
        var c = Controller();
        // AddPad makes a jpadlist row for 92, and the list shows it.
        Command(c, "AddPad", "92");
        Assert.Contains("menuShowPad(92,", c.Html);
        using var s92 = PadStream(92);
        // The argument is the SET and WHERE text that the controller's script builds; the pad
        // hears "1".
        Command(c, "AssignPadJudge", "iNextJudge=90, szNextJudge='90) Judgenine' WHERE szPadID='92'");
        Assert.Equal("data: 1", s92.Next("1"));
        Assert.Equal(90, Convert.ToInt32(Pad("92")[2]));
        // The list cell id pads the pad number to three digits.
        Assert.Matches("id=\"NJ092\"[^>]*>.*Judgenine", c.Html);
    }

    [Fact]
    public void APadLivePastItsHeatsLastDanceStillListsEveryPad()
    {
        // Bit 4 marks dance 0, the heat's only dance, as done.
        Db.Exec("UPDATE dbheat SET frun=frun|4 WHERE uidheat=0x" + Single);   // its one dance is marked
        var c = Controller();
        // The argument is pad, heat, dance; -1 lets the server pick the dance after the last done
        // one, here 1, past the end.
        Command(c, "PadNextEvent", "90," + Single + ",-1");
        Command(c, "AssignPadJudge", "iCurJudge=iNextJudge, szCurJudge=szNextJudge, szCurHeatId=szNextHeatId, szCurHeatLbl=szNextHeatLbl, "
            + "szCurDances=szNextDances, iCurDance=iNextDance WHERE szPadID='90'");
        // Copying next into current carries dance 1 over; the list must still draw, pad 91
        // included.
        Assert.Equal(1, Convert.ToInt32(Db.Scalar("SELECT iCurDance FROM jpadlist WHERE szPadId='90'")));
        Assert.Contains("menuShowPad(91,", c.Html);
    }

    [Fact]
    public void PuttingAPadsNextJudgeAndHeatLiveLetsItMarkTheHeat()
    {
        var c = Controller();
        Command(c, "AddPad", "92");
        Command(c, "AssignPadJudge", "iNextJudge=91, szNextJudge='91) Judgeone' WHERE szPadID='92'");
        Command(c, "PadNextEvent", "92," + Final + ",-1");
        var pad = new Browser("127.0.0.92");
        // A pad with only a next heat stays on the intro.
        Assert.Equal("intro", Hidden(pad.Get("Pad/"), "fRunFinal"));   // only next: nothing to mark yet

        // the pad menu's "Next live" button, as the view's script sends it
        Assert.Contains("&PadLive=Next+live", c.Html);
        Command(c, "AssignPadJudge", "iCurJudge=iNextJudge, szCurJudge=szNextJudge, szCurHeatId=szNextHeatId, szCurHeatLbl=szNextHeatLbl, "
            + "szCurDances=szNextDances, iCurDance=iNextDance WHERE szPadID='92'");
        var html = pad.Get("Pad/");
        Assert.Equal("91) Bob Judgeone", Hidden(html, "szCurJudge"));
        Assert.Equal(Final, Hidden(html, "szCurHeatId"));
        Assert.Equal("true", Hidden(html, "fRunFinal"));
        Assert.Equal("82", Hidden(html, "iCurMark"));   // (91-10)*1 dance + dance 0 + 1

        pad.Get("Pad/FinalDefStore.aspx?hid=" + Final + "&imrk=82&cPlc=4&Plc1=913&Plc2=912&Plc3=911&szLogPrefix="
            + Uri.EscapeDataString("902,91,'W','" + Final + "'"));
        Assert.Equal(new[] { "3", "2", "1" }, new[] { 911, 912, 913 }.Select(n => Mark(Final, n, 82)));
    }

    [Fact]
    public void NextEventGoesToOnePadOrToEveryPadOfItsJudges()
    {
        var c = Controller();
        // frun 1|4 marks dance 0 done, so -1 picks dance 1.
        Db.Exec("UPDATE dbheat SET frun=1|4 WHERE uidheat=0x99099110");   // dance 0 done: the next is dance 1
        Command(c, "PadNextEvent", "91," + Recall + ",-1");
        var p = Pad("91");
        // The pad's next heat, dance and dance list come from the recall heat, and its label names
        // the round.
        Assert.Equal(new object[] { Recall, 1, "WT" }, new object[] { p[4], Convert.ToInt32(p[5]), p[6] });
        Assert.Contains("Semi-Final", (string)p[7]);

        Command(c, "PadNextEvent", "91,0,0");   // the X cell clears it
        Assert.Equal("0", Pad("91")[4]);

        // With judge 90 as pad 90's next judge, both pads hold judges of the final's panel.
        Db.Exec("UPDATE jpadlist SET iNextJudge=90 WHERE szPadId='90'");
        // SetNextEvent takes heat and dance and sets that next heat on every pad whose next judge
        // is on the heat's panel.
        Command(c, "SetNextEvent", Final + ",-1");
        Assert.Equal(Final, Pad("90")[4]);
        Assert.Equal(Final, Pad("91")[4]);
        Assert.Contains("[902]", c.Html);

        Db.Exec("UPDATE dbheat SET szjudges='90,91' WHERE uidheat=9");   // a session with its panel
        // With a panel, the session row can be sent as well: both pads get its id "9" and its
        // notes as the label.
        Command(c, "SetNextEvent", "9,-1");
        foreach (var pad in new[] { "90", "91" })
            Assert.Equal(new object[] { "9", "Session Nine" }, new[] { Pad(pad)[4], Pad(pad)[7] });
    }

    [Fact]
    public void DefaultJudgesAreSavedRestoredAndCleared()
    {
        var c = Controller();
        // "S" saves each pad's next judge as its default: pad 91 next 91 gives default 91.
        Command(c, "AssignDefPad", "S");
        Assert.Equal(91, Convert.ToInt32(Pad("91")[8]));
        Command(c, "ClearPadList", "");
        Assert.Equal(0, Convert.ToInt32(Pad("91")[2]));
        // DefaultAssign restores the default of the one pad named.
        Command(c, "DefaultAssign", "91");
        Assert.Equal(91, Convert.ToInt32(Pad("91")[2]));
        Command(c, "ClearPadList", "");
        // "R" restores the defaults of every pad.
        Command(c, "AssignDefPad", "R");
        Assert.Equal(91, Convert.ToInt32(Pad("91")[2]));
        // "C" clears the defaults.
        Command(c, "AssignDefPad", "C");
        Assert.Equal(0, Convert.ToInt32(Pad("91")[8]));
    }

    [Fact]
    public void AutoAssignGivesEachJudgeOnePad()
    {
        var c = Controller();
        Db.Exec("UPDATE jpadlist SET iNextJudge=0, iDefJudge=0");
        // Every official with a judge number counts, which can include judges that other seed data
        // adds.
        int judges = Convert.ToInt32(Db.Scalar("SELECT count(*) FROM dbofficial WHERE wjid!=0"));
        int pads = Convert.ToInt32(Db.Scalar("SELECT count(*) FROM jpadlist"));
        // Pads are added from 92 until there is at least one more pad than judges, so a spare pad
        // remains.
        for (int i = 92; pads <= judges; i++, pads++) Db.Exec("INSERT INTO jpadlist (szPadId) VALUES (?)", i.ToString());
        Command(c, "AssignDefPad", "A");
        Assert.Equal(1L, Convert.ToInt64(Db.Scalar("SELECT count(*) FROM jpadlist WHERE iDefJudge=91")));
        Assert.Equal(1L, Convert.ToInt64(Db.Scalar("SELECT count(*) FROM jpadlist WHERE iNextJudge=90")));
        // After "A", each judge has one pad and every pad left over has no default.
        Assert.Equal(pads - judges, Convert.ToInt32(Db.Scalar("SELECT count(*) FROM jpadlist WHERE iDefJudge=0")));
    }

    [Fact]
    public void ReleasingAPadSendsItToIntroAndRemovingItClosesItsStream()
    {
        var c = Controller();
        Db.Exec("UPDATE jpadlist SET iFloor=2 WHERE szPadId='90'");
        // ChangeFloor on pad 90 takes its floor from 2 to 0.
        Command(c, "ChangeFloor", "90");
        Assert.Equal(0, Convert.ToInt32(Pad("90")[9]));

        using (var s90 = PadStream(90))
        {
            // Sending pad 90 back to intro resets its current judge and heat and sends "3" to its
            // stream.
            Command(c, "ClearPadAssn", "90");
            Assert.Equal("data: 3", s90.Next("3"));
        }
        var p = Pad("90");
        Assert.Equal(new object[] { 0, "0", 90 }, new object[] { Convert.ToInt32(p[0]), p[1], Convert.ToInt32(p[2]) });

        using var s91 = PadStream(91);
        Command(c, "RemovePad", "91");
        // Removing a pad ends its stream within 5 seconds, deletes its row and drops it from the
        // list.
        Assert.True(s91.Ended());
        Assert.Empty(Db.Rows("SELECT * FROM jpadlist WHERE szPadId='91'"));
        Assert.DoesNotContain("menuShowPad(91,", c.Html);
    }

    [Fact]
    public void JudgeSelectListsAdjudicatorsWithoutANextPad()
    {
        var html = new Browser().Get("Controler/judgeselect.aspx?iPad=92");
        // Judge 90 is next on no pad, so judgeselect offers it with a call that gives judge and
        // pad to the parent page.
        Assert.Contains("parent.PadAssigned(&#39;90&#39;,&#39;90) Judgenine&#39;,&#39;92&#39;)", html);
        Assert.DoesNotContain("91) Judgeone", html);   // pad 91 has judge 91 next
    }

    [Fact]
    public void PadMenuBuildsButtonsFromTheQuery()
    {
        // Each query key with a button text becomes a button that calls the parent's
        // MessageHandler with that key; lblInfo becomes an info row and SendMsg a message box.
        var html = new Browser().Get("Controler/padmenu.aspx?t=Pad+90&ClearPadAssn=Back+to+intro&lblInfo=Info+row&SendMsg=Message:");
        Assert.Contains(">Pad 90<", html);
        Assert.Matches("value=\"Back to intro\"[^>]*parent.MessageHandler\\(&#39;ClearPadAssn&#39;,&#39;&#39;\\)", html);
        Assert.Contains("Info row", html);
        Assert.Contains("id=\"TxtMsg\"", html);
    }

    [Fact]
    public void ControlerHomeSaysItIsNotAvailable()
    {
        var html = new Browser().Get("Controler/");
        // The controller's home page only shows this notice and no command form.
        Assert.Contains("Pad control page is Not Available Online or for Standalone version", html);
        Assert.DoesNotContain("EventTgt", html);
    }
}

/// <summary>An open event stream, read as a pad or status screen bound to its own address would.</summary>
sealed class EventStream : IDisposable
{
    /// <summary>
    /// The client is owned by this stream and is disposed with it.
    /// </summary>
    readonly HttpClient http;
    /// <summary>
    /// Every request and read is cancelled after 30 seconds at most, so a stream left open can't
    /// hang the test run.
    /// </summary>
    readonly CancellationTokenSource cts = new CancellationTokenSource(TimeSpan.FromSeconds(30));
    readonly Task<HttpResponseMessage> resp;
    /// <summary>
    /// The reader is made on the first Next or Ended and kept, so later calls go on from the same
    /// place in the stream.
    /// </summary>
    StreamReader rd;

    public EventStream(string ip, string path)
    {
        var handler = new SocketsHttpHandler
        {
            ConnectCallback = async (ctx, ct) =>
            {
                var s = new System.Net.Sockets.Socket(System.Net.Sockets.SocketType.Stream, System.Net.Sockets.ProtocolType.Tcp);
                // Binding to the given address with port 0 makes the server see that address as
                // the caller, with a port the system picks.
                s.Bind(new IPEndPoint(IPAddress.Parse(ip), 0));
                await s.ConnectAsync(ctx.DnsEndPoint, ct);
                return new System.Net.Sockets.NetworkStream(s, true);
            }
        };
        // The timeout is infinite because the response body never ends by itself; the 30-second
        // token bounds it instead.
        http = new HttpClient(handler) { BaseAddress = new Uri(Browser.Root), Timeout = Timeout.InfiniteTimeSpan };
        // ResponseHeadersRead makes the task finish when the headers come, without waiting for a
        // body that stays open.
        resp = http.GetAsync(path, HttpCompletionOption.ResponseHeadersRead, cts.Token);
    }

    /// <summary>The stream's headers came: the server wrote its first event.</summary>
    public bool Open => resp.IsCompletedSuccessfully;

    /// <summary>The next "data: &lt;prefix&gt;..." line (holding <paramref name="part"/>) within 5 seconds, or null
    /// (timeout or end of stream).</summary>
    public string Next(string prefix, string part = "")
    {
        // One 5-second deadline covers both waiting for the headers and reading lines.
        var until = DateTime.UtcNow.AddSeconds(5);
        if (!resp.Wait(5000)) return null;
        rd ??= new StreamReader(resp.Result.Content.ReadAsStream());
        while (DateTime.UtcNow < until)
        {
            var line = rd.ReadLineAsync(cts.Token).AsTask();
            // A read that misses the deadline, or the end of the stream (null), gives null.
            if (!line.Wait(until - DateTime.UtcNow) || line.Result == null) return null;
            // Lines that don't match, such as other event prefixes or pings, are skipped until a
            // matching one comes.
            if (line.Result.StartsWith("data: " + prefix) && line.Result.Contains(part)) return line.Result;
        }
        return null;
    }

    /// <summary>The server ends the stream within 5 seconds.</summary>
    public bool Ended()
    {
        // Without headers within 5 seconds the stream can't be shown to have ended.
        if (!resp.Wait(5000)) return false;
        rd ??= new StreamReader(resp.Result.Content.ReadAsStream());
        var until = DateTime.UtcNow.AddSeconds(5);
        while (DateTime.UtcNow < until)
        {
            var line = rd.ReadLineAsync(cts.Token).AsTask();
            if (!line.Wait(until - DateTime.UtcNow)) return false;
            // Only the end of the stream (null) counts; any lines that come first are skipped.
            if (line.Result == null) return true;
        }
        return false;
    }

    /// <summary>Runs the trigger until every stream is open (the first send may come before the server holds it).</summary>
    public static void Trigger(Action send, params EventStream[] streams)
    {
        // At most 25 tries 200 ms apart, about 5 seconds; the loop stops as soon as every stream
        // is open, and it reports nothing if some never open, in which case a later Next returns
        // null.
        for (int i = 0; i < 25 && !streams.All(s => s.Open); i++)
        {
            send();
            Thread.Sleep(200);
        }
    }

    public void Dispose()
    {
        // Cancelling first stops the pending request and any read before the client goes.
        cts.Cancel();
        http.Dispose();
    }
}
