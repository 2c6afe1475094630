/*
 * Drives the site's display screens (floor, emcee, on-deck and music) through the Browser helper
 * against seeded rows of session 11 and checks the words they render. xUnit builds a new instance
 * for each fact, so the constructor wipes and reseeds the session before every test, and a test
 * may change frun freely. Show copies a page's two-step load, a GET and then a post of the window
 * size, because several screens draw their lists only after that post. Text strips scripts and
 * tags so that asserts match visible words. The last two tests hold an event stream open with
 * their own HttpClient while pages are fetched.
 */
using System.Net;
using System.Text.RegularExpressions;
using Xunit;

namespace Onsite.Tests;

/// <summary>The floor, emcee, on-deck and music screens: session 11, competitors 11001-11008.</summary>
public class DisplayTests : IClassFixture<FreshDatabase>
{
    // 1101 is on the floor (floor A), 1102 comes next (floor B), then a break and the round 1103;
    // couple 114 is scratched and 115 not checked in.
    public DisplayTests()
    {
        // Deleting by session and by id range first makes the seed repeatable: rows left by an
        // earlier test or run would otherwise clash with the same keys inserted below.
        Db.Exec("DELETE FROM dbheat WHERE wcurses=11");
        Db.Exec("DELETE FROM dbentry WHERE lidlead BETWEEN 11000 AND 11999");
        Db.Exec("DELETE FROM dbcomp WHERE lidno BETWEEN 11000 AND 11999");
        Db.Exec("DELETE FROM evtstatus WHERE szHeatId='4040301B'");
        // The mask clears only bit 0x1000 and keeps every other bit, so heat 1101 (frun 0x1001
        // below) is the one row that has it.
        Db.Exec("UPDATE dbheat SET frun=frun&~0x1000 WHERE frun&0x1000!=0");   // one heat on the floor: ours
        // Carl Cedar is the only competitor of type 'P', which ResByComp's pro-am check needs; Gus
        // Gum and Hal Hazel have an empty city and state.
        Db.Exec("INSERT INTO dbcomp (lidno,szfirst,szlast,chType,szCity,szState) VALUES (11001,'Adam','Ash','A','Austin','TX')," +
                "(11002,'Beth','Birch','A','Boston','MA'),(11003,'Carl','Cedar','P','Chicago','IL'),(11004,'Dora','Dogwood','A','Denver','CO')," +
                "(11005,'Ed','Elm','A','Erie','PA'),(11006,'Fay','Fir','A','Fresno','CA'),(11007,'Gus','Gum','A','',''),(11008,'Hal','Hazel','A','','')");
        // The rows run in wcurord 1 to 4. The break has heat number 0 and its text in szNotes.
        // Round 1103 points back to 1102 through uidbase and is round 1 of 2, which Recalls prints
        // as Semi-Final. ltime counts seconds: 41400 / 3600 = 11.5, which is the "11:30AM" that
        // the Recalls test expects, and 36000 is 10:00AM.
        Db.Exec("INSERT INTO dbheat (uidheat,uidbase,wcurses,wcurord,wheatno,szDances,szNotes,fRun,fFlags,iRound,cRounds,wccouples,ltime) VALUES " +
                "(0x4040301B,0,11,1,1101,'W','',0x1001,0x100000,0,0,3,36000),(0x4040381B,0,11,2,1102,'WT','',1,0x200000,0,0,2,37800)," +
                "(0xB11,0,11,3,0,'','Lunch break',1,0,0,0,0,39600),(0xB10001,0x4040381B,11,4,1103,'WT','',1,0,1,2,2,41400)");
        // Each tuple is lead, follow, couple number, fCheckin; per the class comment, 0x11 marks
        // couple 114 as scratched and 0 leaves 115 not checked in, and the screens must hide both.
        Entries("0x4040301B", (11001, 11002, 111, 1), (11003, 11004, 112, 1), (11005, 11006, 113, 1), (11007, 11008, 114, 0x11), (11007, 11006, 115, 0));
        Entries("0x4040381B", (11001, 11002, 121, 1), (11005, 11006, 122, 1), (11007, 11008, 123, 0x11));
        Entries("0xB10001", (11001, 11002, 121, 1), (11005, 11006, 122, 1));
        // Heat 1101 is a final (iRound 0), and the Couples test expects a final to show this note.
        Db.Exec("UPDATE dbentry SET szNotes='Note A' WHERE uidht=0x4040301B AND wcno=111");
    }

    /// <summary>
    /// The heat id goes into the SQL text as a hex literal, for both uidgp and uidht; the other
    /// four values bind to the ? marks in the order lead, follow, number, check-in.
    /// </summary>
    static void Entries(string heat, params (int lead, int follow, int no, int checkin)[] rows)
    {
        foreach (var r in rows)
            Db.Exec("INSERT INTO dbentry (uidgp,uidht,lidlead,lidfollow,wcno,fCheckin) VALUES (" + heat + "," + heat + ",?,?,?,?)", r.lead, r.follow, r.no, r.checkin);
    }

    /// <summary>Opens a display as a browser does: the first GET, then its script posts the window size.</summary>
    static Browser Show(string path, int width = 1200, int height = 900)
    {
        // Both steps must answer OK: the GET renders the page's script, and the post carries the
        // size that the server uses to lay out the rows.
        var b = new Browser();
        b.Get(path);
        Assert.Equal(HttpStatusCode.OK, b.Status);
        b.Post(("docWidth", width.ToString()), ("docHeight", height.ToString()));
        Assert.Equal(HttpStatusCode.OK, b.Status);
        return b;
    }

    /// <summary>
    /// Scripts go first so their source can't leak into the text. Tags become spaces so that
    /// neighbouring cells don't merge, entities are decoded, and runs of white space shrink to one
    /// space: "&lt;td&gt;121&lt;/td&gt;&lt;td&gt;BB&lt;/td&gt;" gives " 121 BB ".
    /// </summary>
    static string Text(string html) =>
        Regex.Replace(WebUtility.HtmlDecode(Regex.Replace(Regex.Replace(html, "(?s)<script.*?</script>", ""), "<[^>]+>", " ")), "\\s+", " ");

    [Fact]
    public void SelectorShowsTheChosenDisplay()
    {
        var b = new Browser();
        b.Get("display");
        // A bare "display" lands on selector 0; choosing Recalls.aspx comes back as sel=4 with
        // that option selected.
        Assert.EndsWith("default.aspx?sel=0", b.Url.PathAndQuery);
        b.Post(("selDisplay", "Recalls.aspx"));
        Assert.EndsWith("default.aspx?sel=4", b.Url.PathAndQuery);
        Assert.Contains("selected=\"selected\" value=\"Recalls.aspx\"", b.Html);
        Assert.Contains("getElementById('display').src = document.getElementById('selDisplay').value", b.Html);
    }

    [Fact]
    public void EveryChoiceAndEveryFrameOfTheScreensOpens()
    {
        var b = new Browser();
        b.Login("emcee");
        foreach (var screen in new[] { "Display/default.aspx?sel=0", "Display/Single.aspx", "Display/ThreeRight.aspx", "emcee/", "ondeck/", "music/", "Music/Mobile.aspx" })
        {
            b.Get(screen);
            var page = b.Url;
            // Each option value and iframe src is resolved against the URL the page actually
            // landed on, because the links are relative; the assert message names both the screen
            // and the link that failed.
            var links = Regex.Matches(b.Html, "<(?:option|iframe)[^>]*(?:value|src)=\"([^\"]+)\"").Select(m => m.Groups[1].Value).ToList();
            Assert.NotEmpty(links);
            foreach (var link in links)
            {
                b.Get(new Uri(page, link).ToString());
                Assert.True(b.Status == HttpStatusCode.OK && !b.Html.Contains("Exception"), screen + " -> " + link);
            }
        }
    }

    [Fact]
    public void BasicListsTheComingHeatsOnceTheWidthIsPosted()
    {
        var b = new Browser();
        b.Get("Display/Basic.aspx");
        // Before any width has been posted, Basic lists no heats.
        Assert.DoesNotContain("[1102]", b.Html);
        b.Post(("docWidth", "1200"));
        var text = Text(b.Html);
        Assert.Contains("[1102] Amateur Adult Gold Standard (WT)", text);
        Assert.Matches("Flr: B\\s+Ad G\\s+121\\s+BB\\s+122", text);
        Assert.Contains("Lunch break", text);
        Assert.Contains("colspan=\"20\"", b.Html);   // 1200 px: 20 columns
        // Couple 123 is scratched (0x11) in heat 1102, so it must not appear beside 121 and 122.
        Assert.DoesNotContain(">123<", b.Html);
    }

    [Fact]
    public void CouplesShowsTheHeatOnTheFloorByNameOrByNumber()
    {
        var text = Text(Show("Display/Couples.aspx").Html);
        Assert.Contains("[1101] Amateur Adult Silver Standard", text);
        Assert.Contains("111] Adam Ash, Beth Birch", text);
        Assert.Contains("Note A", text);   // a final shows the entry's notes
        Assert.DoesNotContain("114]", text);
        Assert.DoesNotContain("115]", text);

        text = Text(Show("Display/Couples.aspx", 600, 90).Html);   // too low for names: numbers
        Assert.Matches("Flr: A\\s+Ad S\\s+111\\s+BB\\s+112\\s+DD\\s+113", text);
        Assert.DoesNotContain("Adam Ash", text);
    }

    [Fact]
    public void CouplesShowsNothingBetweenHeatsAndTheHeatOnceItIsOnTheFloor()
    {
        // frun=1 drops the floor bit, so no heat is on the floor and Couples has nothing to show.
        Db.Exec("UPDATE dbheat SET frun=1 WHERE uidheat=0x4040301B");
        var b = Show("Display/Couples.aspx");
        Assert.DoesNotContain("Adam Ash", b.Html);
        Db.Exec("UPDATE dbheat SET frun=0x1001 WHERE uidheat=0x4040301B");
        // The size is posted by hand here because Show would create a new Browser rather than
        // reload the existing one.
        b.Get("Display/Couples.aspx");
        b.Post(("docWidth", "1200"), ("docHeight", "900"));
        Assert.Contains("111] Adam Ash, Beth Birch", Text(b.Html));
    }

    [Fact]
    public void RecallsListsTheComingRoundsWithTheirCouples()
    {
        var text = Text(Show("Display/Recalls.aspx").Html);
        // 1103 is the only round with a following round, so it is the one listed, at its ltime of
        // 41400 seconds.
        Assert.Contains("[1103] Amateur Adult Gold Standard Semi-Final WT ( approx: 11:30AM )", text);
        Assert.Matches("\\)\\s+121\\s+122", text);
        Assert.DoesNotContain("[1102]", text);
    }

    [Fact]
    public void HeatNoShowsTheHeatOnTheFloorOrDashes()
    {
        var b = new Browser();
        b.Get("Display/HeatNo.aspx");
        // HeatNo needs no size post: the first GET already shows the heat and its time.
        Assert.Contains(">1101<", b.Html);
        Assert.Contains("Time: ", b.Html);
        Db.Exec("UPDATE dbheat SET frun=1 WHERE uidheat=0x4040301B");
        b.Get("Display/HeatNo.aspx");
        Assert.Contains(">--<", b.Html);
    }

    [Fact]
    public void HeatNumberShowsOnTheFirstVisitAndFitsThePostedHeight()
    {
        var b = new Browser();
        b.Get("Display/HeatNumber.aspx");
        Assert.Equal(HttpStatusCode.OK, b.Status);
        Assert.Matches(">\\s*1101\\s*<", b.Html);
        b.Post(("docHeight", "1000"));
        Assert.Contains("height:925px", b.Html);   // no logo: the title takes 75 px
    }

    [Fact]
    public void CurrentShowsTheHeatWithNamesOrANumberGrid()
    {
        var text = Text(Show("Current.aspx").Html);
        Assert.Contains("1101", text);
        Assert.Contains("Amateur Adult Silver Standard", text);
        Assert.Contains("Adam Ash / Beth Birch - TX", text);
        Assert.DoesNotContain("Gus Gum", text);

        // The ten extra entries use competitor ids that have no dbcomp row; they only raise the
        // number of couples until Current switches to the number grid.
        for (int i = 0; i < 10; i++)   // 13 couples: numbers only
            Db.Exec("INSERT INTO dbentry (uidgp,uidht,lidlead,lidfollow,wcno,fCheckin) VALUES (0x4040301B,0x4040301B,?,?,?,1)", 11100 + i, 11100 + i, 140 + i);
        text = Text(Show("Current.aspx").Html);
        Assert.Matches("111\\s+112\\s+113\\s+140", text);
        Assert.DoesNotContain("Adam Ash", text);
    }

    [Fact]
    public void UpcomingListsTheComingHeatsAndGroupsByFloor()
    {
        // Both new heats share heat number 1106 and uidgroup, so Upcoming prints one GROUP heading
        // with a floor line for each heat, and the fFlags values match the floor A and floor B
        // that the asserts expect.
        Db.Exec("INSERT INTO dbheat (uidheat,wcurses,wcurord,wheatno,szDances,fRun,fFlags,uidgroup,wccouples) VALUES " +
                "(0x8040301B,11,6,1106,'W',1,0x100000,0xB11,1),(0x8040381B,11,7,1106,'W',1,0x200000,0xB11,1)");
        Entries("0x8040301B", (11003, 11004, 131, 1));
        Entries("0x8040381B", (11003, 11002, 132, 1));
        var text = Text(Show("Upcoming.aspx").Html);
        Assert.Matches("\\[1102\\] Amateur Adult Gold Standard WT\\s+121\\s+122\\s", text);
        Assert.Contains("Lunch break", text);
        Assert.Matches("\\[1106\\] GROUP: Standard W\\s+Flr: A\\s+Ad S\\s+131\\s+DD\\s+Flr: B\\s+Ad G\\s+132\\s+BB", text);
        Assert.Contains("Time", text);
    }

    [Fact]
    public void EmceeNeedsItsPrivilegeAndShowsTheFloorAndResults()
    {
        var b = new Browser();
        b.Login("emcee");
        Assert.EndsWith("/emcee/", b.Url.AbsolutePath);
        Assert.Contains("src=\"../Current.aspx\"", b.Html);
        Assert.Contains("new EventSource('../EventStatInit.aspx?prefs=E')", b.Html);
        Assert.Contains("'ResByComp.aspx?szHeatId=' + id", b.Html);

        Db.Exec("DELETE FROM dblogin WHERE szuser='setup9'");
        // The user is written fresh with priv 0x02 only, which the test expects to be refused by
        // emcee/ and sent back with a warning.
        Db.Exec("INSERT INTO dblogin (szuser,szpwd,priv) VALUES ('setup9','setup9pw',0x02)");
        var c = new Browser();
        c.Login("Setup", "setup9", "setup9pw");
        c.Get("emcee/");
        Assert.EndsWith("default.aspx?Warn=256", c.Url.PathAndQuery);
    }

    [Fact]
    public void ResByCompListsEachCouplesPlacesFromTheHeatOn()
    {
        Db.Exec("UPDATE dbheat SET frun=2 WHERE uidheat=0x4040301B");
        // Only checked-in couples get places. iPlace = wcno-110 gives 111 first, 112 second and
        // 113 third in 1101; in 1105, wcno-109 gives 111 second and 112 third, which yields "1st -
        // 1, 2nd - 1" and "2nd - 1, 3rd - 1".
        Db.Exec("UPDATE dbentry SET iPlace=wcno-110 WHERE uidht=0x4040301B AND fCheckin=1");
        Db.Exec("INSERT INTO dbheat (uidheat,wcurses,wcurord,wheatno,szDances,fRun) VALUES (0x4040281C,11,5,1105,'T',2)");
        Entries("0x4040281C", (11001, 11002, 111, 1), (11003, 11004, 112, 1));
        Db.Exec("UPDATE dbentry SET iPlace=wcno-109 WHERE uidht=0x4040281C");
        var b = new Browser();
        var text = Text(b.Get("Emcee/ResByComp.aspx?szHeatId=4040301B"));
        Assert.Contains("111) Adam Ash, Beth Birch 1st - 1, 2nd - 1,", text);
        Assert.Contains("112) Dora Dogwood, Carl Cedar 2nd - 1, 3rd - 1,", text);   // pro-am: the amateur first
        Assert.Contains("1) Am Ad Silver Standard", text);
        Assert.Contains("113) Ed Elm", text);
        // Couple 113 dances only in 1101 (wcurord 1), so a listing that starts from 1105 (wcurord
        // 5) leaves it out.
        Assert.DoesNotContain("113)", Text(b.Get("Emcee/ResByComp.aspx?szHeatId=4040281C")));   // from the later heat on
        Assert.DoesNotContain("<b>", b.Get("Emcee/ResByComp.aspx?szHeatId=zz"));
    }

    [Fact]
    public void LoginLandsOnTheLowerCaseFolders()
    {
        foreach (var (folder, mark) in new[] { ("music", "id=\"emceeForm\""), ("ondeck", "src=\"../Upcoming.aspx\""), ("display", "id=\"selDisplay\"") })
        {
            var b = new Browser();
            b.Login(folder);
            Assert.Equal(HttpStatusCode.OK, b.Status);
            Assert.StartsWith("/" + folder + "/", b.Url.AbsolutePath);
            Assert.Contains(mark, b.Html);
        }
    }

    [Fact]
    public async Task AnOpenStreamHoldsUpNoOtherPageOfItsBrowser()
    {
        var b = new Browser();
        b.Login("emcee");
        Assert.NotNull(b.Cookie("ASP.NET_SessionId"));
        // The HttpClient shares the browser's cookie container, so each stream request carries the
        // same ASP.NET_SessionId as the page requests that follow.
        using var http = new HttpClient(new SocketsHttpHandler { CookieContainer = b.Cookies }) { BaseAddress = new Uri(Browser.Root) };
        using var cts = new CancellationTokenSource(TimeSpan.FromSeconds(30));
        foreach (var stream in new[] { "EventStatInit.aspx?prefs=E", "Pad/ComPadInit.aspx?CallerIP=1" })
        {
            var listening = http.GetAsync(stream, HttpCompletionOption.ResponseHeadersRead, cts.Token);
            await Task.Delay(1500);
            var watch = System.Diagnostics.Stopwatch.StartNew();
            b.Get("Current.aspx");
            b.Post(("docWidth", "1200"), ("docHeight", "900"));
            // The page must still answer within 5 seconds while the stream is open.
            Assert.True(watch.Elapsed < TimeSpan.FromSeconds(5), stream + " held up the page");
            Assert.Contains("1101", Text(b.Html));
            // The stream may still be pending or may have ended well; only a faulted or cancelled
            // request fails the test.
            Assert.False(listening.IsCompleted && !listening.IsCompletedSuccessfully);
        }
        cts.Cancel();
    }

    [Fact]
    public async Task OnDeckStreamHearsAHeatGoOnTheFloor()
    {
        var b = new Browser();
        b.Get("ondeck/");
        var stream = new Uri(b.Url, Regex.Match(b.Html, "new EventSource\\('([^']+)'\\)").Groups[1].Value);
        Db.Exec("UPDATE dbheat SET frun=1 WHERE uidheat=0x4040301B");
        Db.Exec("INSERT INTO evtstatus (szHeatId,iDance,szJudgesStart) VALUES ('4040301B',0,',7')");

        var handler = new SocketsHttpHandler
        {
            ConnectCallback = async (ctx, ct) =>
            {
                var s = new System.Net.Sockets.Socket(System.Net.Sockets.SocketType.Stream, System.Net.Sockets.ProtocolType.Tcp);
                s.Bind(new IPEndPoint(IPAddress.Parse("127.0.0.211"), 0));
                await s.ConnectAsync(ctx.DnsEndPoint, ct);
                return new System.Net.Sockets.NetworkStream(s, true);
            }
        };
        using var http = new HttpClient(handler);
        using var cts = new CancellationTokenSource(TimeSpan.FromSeconds(30));
        var listening = http.GetAsync(stream, HttpCompletionOption.ResponseHeadersRead, cts.Token);
        await Task.Delay(2000);
        // The evtstatus row inserted above lists ",7" as the judges still to start, so this call
        // by judge 7 is the one that should raise the event.
        new Browser().Get("Pad/PanelStatus.aspx?uidht=4040301B&ijdg=7&szMyIp=5&idnc=0");   // the last judge starts

        using var reader = new StreamReader(await (await listening).Content.ReadAsStreamAsync());
        // The first line on the stream must be that event, with no earlier data line before it.
        Assert.Equal("data: E:0x4040301B", await reader.ReadLineAsync());
        cts.Cancel();
        Db.Exec("DELETE FROM evtstatus WHERE szHeatId='4040301B'");
    }
}
