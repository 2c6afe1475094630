/*
 * Tests scheduling and the running order on session 7: timing settings, grouping, revert,
 * recalculated times, the lock, the running-order actions, event and heat details, judge panels,
 * breaks, quick add, couple edits, duplicate checks and entry lists. xUnit builds a new instance
 * for each test. The constructor first calls Dispose to remove leftovers, then seeds a session
 * row, four heats, six competitors and their entries; Dispose removes them again after the test.
 * N, S, Group and Time read single values, and Hidden reads a hidden input. Open, Schedule and Act
 * post forms the way the pages' own scripts do. Some tests drive a real browser through Selenium
 * to check what the pages carry over on the client side.
 */
using System.Net;
using System.Text.RegularExpressions;
using Xunit;

namespace Onsite.Tests;

/// <summary>Scheduling and the running order: Schedule/*, EventList, event and heat details, judges, breaks,
/// quick entry, couples, entry lists. Session 7; heats 0x77001xx-0x77004xx (div 7, age 0x70); competitors,
/// officials 7000-7999; judges 71-73.</summary>
public class ScheduleTests : IDisposable, IClassFixture<FreshDatabase>
{
    /// <summary>
    /// W1 has couples 701 and 702. W2 has 701 and 703, T2 has 702 and F2 has 703. So W2 and T2
    /// share no dancer, and F2 shares lead 7005 with W2.
    /// </summary>
    const long W1 = 0x7700101, W2 = 0x7700102, T2 = 0x7700202, F2 = 0x7700302;   // WTF multi-dance, three single dances
    /// <summary>
    /// This WHERE fragment matches every dbheat row this file can create. That covers the session
    /// row 7, any row in session 7, rounds whose uidbase lies in the heat range, the heat range
    /// itself and combined heats at 0xEE000000 and above in session 7.
    /// </summary>
    const string Own = "(uidheat=7 OR wcurses=7 OR uidbase BETWEEN 0x7700000 AND 0x77FFFFF OR uidheat BETWEEN 0x7700000 AND 0x77FFFFF OR (uidheat>=0xEE000000 AND wcurses=7))";

    public ScheduleTests()
    {
        // Clears rows left by an earlier run that failed before it could clean up, so the inserts
        // below do not clash.
        Dispose();
        // INSERT IGNORE keeps existing style rows as they are and adds only the missing ones.
        Db.Exec("INSERT IGNORE INTO mpbid_sty (bid,szlabel) VALUES (1,'G7 style'),(2,'G7 style')");   // the style bytes of this file's heats
        // The session row's columns hold the schedule boxes. ltime 36000 is the start. stime 60 is
        // single, etime 90 multi, wcsecadj 120 solo, crounds 6 heat, iround 6 group and wpkgdisc 1
        // floors. The save test checks this mapping through the order "45,75,100,5,4,2".
        Db.Exec("INSERT INTO dbheat (uidheat,wcurses,wdefses,sznotes,ltime,stime,etime,wcsecadj,crounds,iround,wpkgdisc) VALUES (7,7,7,'G7 Session',36000,60,90,120,6,6,1)");
        // The four heats get consecutive current and default run orders in the order W1, W2, T2,
        // F2, and frun 1.
        Db.Exec("INSERT INTO dbheat (uidheat,wcurses,wdefses,wcurord,wdeford,szdances,frun) VALUES " +
            "(?,7,7,458746,458746,'WTF',1),(?,7,7,458747,458747,'W',1),(?,7,7,458748,458748,'T',1),(?,7,7,458749,458749,'F',1)", W1, W2, T2, F2);
        // Only the leads get competitor numbers (701 to 703), and each entry's wcno repeats its
        // lead's number.
        Db.Exec("INSERT INTO dbcomp (lidno,szFirst,szLast,wcompno) VALUES (7001,'Al','Lead7a',701),(7002,'Bo','Follow7a',0),(7003,'Cy','Lead7b',702)," +
            "(7004,'Di','Follow7b',0),(7005,'Ed','Lead7c',703),(7006,'Fa','Follow7c',0)");
        // Each pair of parameters is uidht and uidgp, both set to the heat's own id, so no entry
        // starts out grouped.
        Db.Exec("INSERT INTO dbentry (uidht,uidgp,lidlead,lidfollow,wcno,fcheckin) VALUES (?,?,7001,7002,701,0),(?,?,7003,7004,702,0)," +
            "(?,?,7001,7002,701,0),(?,?,7005,7006,703,0),(?,?,7003,7004,702,0),(?,?,7005,7006,703,0)", W1, W1, W1, W1, W2, W2, W2, W2, T2, T2, F2, F2);
    }

    public void Dispose()
    {
        // Entries are removed by lead range or by heat range, which also covers entries whose lead
        // was force-added outside 7000-7999.
        Db.Exec("DELETE FROM dbentry WHERE lidlead BETWEEN 7000 AND 7999 OR uidht BETWEEN 0x7700000 AND 0x77FFFFF");
        // Also removes break rows (ids below 0xFFFF) whose notes start with G7.
        Db.Exec("DELETE FROM dbheat WHERE " + Own + " OR (uidheat<0xFFFF AND sznotes LIKE 'G7%')");
        // Also removes the placeholder competitor that the force-add test creates for number 7798.
        Db.Exec("DELETE FROM dbcomp WHERE lidno BETWEEN 7000 AND 7999 OR (szlast LIKE 'zUnknown%' AND szfirst='7798')");
        // Officials are removed from the event database and, over a separate connection, from
        // _pelvito.
        Db.Exec("DELETE FROM dbofficial WHERE wid BETWEEN 7000 AND 7999");
        using var c = Db.Open("_pelvito");
        new System.Data.Odbc.OdbcCommand("DELETE FROM gdbofficial WHERE wid BETWEEN 7000 AND 7999", c).ExecuteNonQuery();
    }

    /// <summary>
    /// A missing row reads as -1, so "no row" can be told apart from a stored 0.
    /// </summary>
    static long N(string sql, params object[] args) => Convert.ToInt64(Db.Scalar(sql, args) ?? -1);
    static string S(string sql, params object[] args) => Convert.ToString(Db.Scalar(sql, args));
    static long Group(long hid) => N("SELECT uidgroup FROM dbheat WHERE uidheat=?", hid);
    static long Time(long hid) => N("SELECT ltime FROM dbheat WHERE uidheat=?", hid);

    /// <summary>
    /// Reads an input by id and returns its decoded value. It returns "" when the input or its
    /// value is missing, because failed matches have empty groups.
    /// </summary>
    static string Hidden(string html, string id)
    {
        var m = Regex.Match(html, "<input[^>]*id=\"" + id + "\"[^>]*>");
        var v = Regex.Match(m.Value, "value=\"([^\"]*)\"");
        return WebUtility.HtmlDecode(v.Groups[1].Value);
    }

    /// <summary>
    /// Logs in with the default account, opens the page and fails at once if it does not load.
    /// </summary>
    static Browser Open(string page)
    {
        var b = new Browser();
        b.Login();
        b.Get(page);
        Assert.Equal(HttpStatusCode.OK, b.Status);
        return b;
    }

    // the schedule page's boxes, as the page's script carries them over from the running order
    static readonly (string, string)[] Settings = { ("txtSingle", "60"), ("txtMulti", "90"), ("txtSolo", "120"), ("txtHeat", "6"),
        ("txtGrp", "6"), ("txtCFloor", "1"), ("iCurSes", "7"), ("heatIdCur", "0"), ("szAlert", "") };

    /// <summary>
    /// The test's fields come after the default boxes in the posted list.
    /// </summary>
    static string Schedule(Browser b, params (string, string)[] fields) => b.Post(Settings.Concat(fields).ToArray());

    // EventList's PostCallBack: action, target, selection
    static string Act(Browser b, string arg, string tgt = "", string heats = "", string groups = "", string row = "")
    {
        // szWarning is always posted empty, so any warning read afterwards comes from this action.
        b.Post(("lstSessions", "7"), ("EventArg", arg), ("EventTgt", tgt), ("szSelHeat", heats), ("szSelGrp", groups), ("RowSel", row), ("szWarning", ""));
        Assert.Equal(HttpStatusCode.OK, b.Status);
        return b.Html;
    }

    // ---- Schedule/default.aspx

    [Fact]
    public void ScheduleSavesSessionTimingSettings()
    {
        var b = Open("Schedule/default.aspx");
        // __EVENTTARGET txtSingle copies the postback the page makes when that box changes, which
        // saves the boxes on the session row.
        b.Post(Settings.Concat(new[] { ("txtSingle", "45"), ("txtMulti", "75"), ("txtSolo", "100"), ("txtHeat", "5"), ("txtGrp", "4"), ("txtCFloor", "2"),
            ("__EVENTTARGET", "txtSingle"), ("__EVENTARGUMENT", "") }).ToArray());
        // The boxes land in the session row's columns, in the order described for the
        // constructor's insert.
        var row = Db.Rows("SELECT stime,etime,wcsecadj,crounds,iround,wpkgdisc FROM dbheat WHERE uidheat=7")[0];
        Assert.Equal("45,75,100,5,4,2", string.Join(",", row));
    }

    [Fact]
    public void BestGroupingGroupsSingleDanceHeatsWithNoSharedDancer()
    {
        var b = Open("Schedule/default.aspx");
        // the multi-dance heat in the selection is left out of a single-dance grouping
        Schedule(b, ("szSelHeat", "0x7700101,0x7700102,0x7700202,0x7700302,"), ("btnBestGroup", "Best Grouping"));
        Assert.Equal(HttpStatusCode.OK, b.Status);
        // A group id above zero means W2 was grouped.
        Assert.True(Group(W2) > 0);
        Assert.Equal(Group(W2), Group(T2));
        Assert.Equal(0, Group(F2));                       // shares Lead7c with the W heat
        Assert.Equal(0, Group(W1));
        Assert.Equal(Group(W2), N("SELECT uidgp FROM dbentry WHERE uidht=? AND lidlead=7003", T2));
        // W1 has three dances at 90 s each, so W2 starts at 36000 + 270 = 36270.
        Assert.Equal(36000 + 3 * 90, Time(W2));           // after the WTF heat; the grouped pair runs at one time
        // The grouped pair shares one 60 s slot, so F2 starts at 36330.
        Assert.Equal(Time(W2) + 60, Time(F2));
    }

    [Fact]
    public void CompetitorGroupingGroupsAndReportsTotals()
    {
        var b = Open("Schedule/default.aspx");
        Schedule(b, ("szSelHeat", "0x7700102,0x7700202,0x7700302,"), ("btnCompGroup", "x"));
        Assert.Equal(Group(W2), Group(T2));
        Assert.True(Group(W2) > 0);
        Assert.Equal(0, Group(F2));
        // The alert reports the totals for the three selected heats.
        Assert.Contains("Total Heats: 3 MaxCouples: 6", Hidden(b.Html, "szAlert"));
    }

    [Fact]
    public void GroupingRefusesAFloorCountOutOfRange()
    {
        var b = Open("Schedule/default.aspx");
        Schedule(b, ("txtCFloor", "9"), ("szSelHeat", "0x7700102,0x7700202,"), ("btnBestGroup", "x"));
        // A floor count of 9 is refused with this message.
        Assert.Equal("Count of Floors must be BETWEEN 0 and 8", Hidden(b.Html, "szAlert"));
        // Nothing is grouped after the refusal.
        Assert.Equal(0, Group(W2));
    }

    [Fact]
    public void RevertRestoresTheSessionAndDropsItsBreaks()
    {
        // Moves T2 into group 300, to another run order and to a fixed time, so revert has
        // something to undo.
        Db.Exec("UPDATE dbheat SET uidgroup=300, wcurord=458760, ltime=40000 WHERE uidheat=?", T2);
        // A break row in session 7 that revert must delete.
        Db.Exec("INSERT INTO dbheat (uidheat,wcurses,wdefses,wcurord,sznotes,wcsecadj,frun) VALUES (0x7007,7,7,458747,'G7 break',300,1)");
        var b = Open("Schedule/default.aspx");
        Schedule(b, ("btnRev", "Revert"));
        Assert.Equal(0, Group(T2));
        Assert.Equal(0, Time(T2));
        // T2's current order goes back to its default order, 458748.
        Assert.Equal(458748, N("SELECT wcurord FROM dbheat WHERE uidheat=?", T2));
        Assert.Equal(0, N("SELECT count(*) FROM dbheat WHERE uidheat=0x7007"));
        // Revert leaves run flags as they were.
        Assert.Equal(1, N("SELECT frun FROM dbheat WHERE uidheat=?", T2));
    }

    [Fact]
    public void ScheduleFromTheMenuWorksOnTheSessionPickedInItsRunningOrder()
    {
        // Session 1's single timing, so the test can show later that typing saved only on session
        // 7.
        long first = N("SELECT stime FROM dbheat WHERE uidheat=1");   // the demo session
        using var c = new Chrome();
        c.Login();
        c.Open("Common/SysMenu.aspx");
        c.Click("#SelectPage option[value='../Schedule']");
        // Picking session 7 in the running order is what loads its timings into the schedule
        // boxes.
        c.Submit("#lstSessions option[value='7']", "#SSheet");
        string[] boxes = { "iCurSes", "txtSingle", "txtMulti", "txtSolo", "txtHeat", "txtGrp", "txtCFloor" };
        string Boxes() => string.Join(",", boxes.Select(id => c.Find("#" + id).GetDomProperty("value")));
        // The boxes fill in on the client side, so the test waits for session 7's seeded values.
        c.Until(() => Boxes() == "7,60,90,120,6,6,1", "session 7's timings in the boxes");

        var single = c.Find("#txtSingle");
        // Selects the box's text so that typing replaces it; the Tab that follows fires the change
        // that saves it.
        single.SendKeys(OpenQA.Selenium.Keys.Control + "a");
        single.SendKeys("45" + OpenQA.Selenium.Keys.Tab);
        c.Until(() => N("SELECT stime FROM dbheat WHERE uidheat=7") == 45, "the typed timing saved on session 7");
        // Session 1's timing is unchanged.
        Assert.Equal(first, N("SELECT stime FROM dbheat WHERE uidheat=1"));
        c.Until(() => Boxes() == "7,45,90,120,6,6,1", "the running order again");

        // Ticks all four heats, the multi-dance W1 included.
        void Select() { foreach (var h in new[] { W1, W2, T2, F2 }) c.Click($"[selid='0x{h:X}']", "#SSheet"); }
        Select();
        c.Submit("#btnBestGroup");
        Assert.True(Group(W2) > 0);
        Assert.Equal(Group(W2), Group(T2));
        Assert.Equal(0, Group(F2));

        // After each submit, the test waits for the boxes to show session 7 again before it ticks
        // heats.
        c.Until(() => Boxes().StartsWith("7,"), "the running order again");
        c.Submit("#btnRev");
        Assert.Equal(0, Group(W2));

        c.Until(() => Boxes().StartsWith("7,"), "the running order again");
        Select();
        c.Submit("#btnCompGroup");
        // W1 is ticked this time, so the total is 4, not the 3 in the posted test.
        Assert.Contains("Total Heats: 4 MaxCouples: 6", c.Alert());
        Assert.Equal(Group(W2), Group(T2));
    }

    // ---- sessdetails, recalc and the timing rules

    [Fact]
    public void SessionDetailsShowsAndSavesNameAndStart()
    {
        var b = Open("Schedule/sessdetails.aspx?Ses=7");
        Assert.Contains("value=\"G7 Session\"", b.Html);
        // The start 36000 shows as hour 10.
        Assert.Matches("<option selected=\"selected\" value=\"36000\">10</option>", b.Html);
        // The start is the sum of the chosen values: 7200 + 1800 + 43200 = 52200, which is 14 ×
        // 3600 + 1800.
        b.Post(("txtNotes", "G7 Evening"), ("SelHour", "7200"), ("SelMin", "1800"), ("SelAP", "43200"), ("btnSave", "Save"));
        // wCurSes reads "X" after the save.
        Assert.Equal("X", Hidden(b.Html, "wCurSes"));
        Assert.Equal("G7 Evening", S("SELECT sznotes FROM dbheat WHERE uidheat=7"));
        Assert.Equal(14 * 3600 + 1800, N("SELECT ltime FROM dbheat WHERE uidheat=7"));
    }

    [Fact]
    public void RecalcTimesDancesFlightsBreaksAndSolos()
    {
        // W1: 3 dances x 90s; W2 (single dance): 60s; break: its own 300s; T2 two flights: 2 x 60s; solo: 3 couples x 120s
        Db.Exec("INSERT INTO dbheat (uidheat,wcurses,wcurord,sznotes,wcsecadj,frun) VALUES (0x7007,7,458748,'G7 break',300,1)");
        // T2 and F2 move one place later, after the break.
        Db.Exec("UPDATE dbheat SET wcurord=wcurord+1 WHERE uidheat IN (?,?)", T2, F2);
        Db.Exec("UPDATE dbheat SET wcflight=2 WHERE uidheat=?", T2);
        // A solo heat ('#') with three couples, the last in the session.
        Db.Exec("INSERT INTO dbheat (uidheat,wcurses,wcurord,szdances,frun) VALUES (0x7700401,7,458751,'#',1)");
        Db.Exec("INSERT INTO dbentry (uidht,lidlead,lidfollow) VALUES (0x7700401,7001,7002),(0x7700401,7003,7004),(0x7700401,7005,7006)");
        // Worked times: W1 36000. W2 36000 + 270 = 36270. Break 36270 + 60 = 36330. T2 36330 + 300
        // = 36630. F2 36630 + 120 = 36750. Solo 36750 + 60 = 36810.
        var b = Open("Schedule/recalc.aspx?ses=7");
        Assert.Equal(36000, Time(W1));
        Assert.Equal(36270, Time(W2));
        Assert.Equal(36330, Time(0x7007));
        Assert.Equal(36630, Time(T2));
        Assert.Equal(36750, Time(F2));
        Assert.Equal(36810, Time(0x7700401));
        // Heat numbers run on without a gap from W1 to W2.
        Assert.Equal(N("SELECT wheatno FROM dbheat WHERE uidheat=?", W1) + 1, N("SELECT wheatno FROM dbheat WHERE uidheat=?", W2));
        // The solo heat's couple count is updated to its three entries.
        Assert.Equal(3, N("SELECT wccouples FROM dbheat WHERE uidheat=0x7700401"));
        b.Get("Schedule/recalc.aspx");                     // no session: the page fails
        // Without a ses parameter, the page returns a server error.
        Assert.Equal(HttpStatusCode.InternalServerError, b.Status);
    }

    [Fact]
    public void LockedScheduleKeepsHeatNumbersAndFixedTimes()
    {
        // Each heat number is 700 plus a nibble of its id. For W2 0x7700102, shifting right by 8
        // gives 0x77001 and masking 0xF gives 1, so 701; W1 also gets 701, T2 702 and F2 703. Only
        // F2 gets the fixed scheduled time 50000.
        Db.Exec("UPDATE dbheat SET wheatno=700+(uidheat>>8&0xF), stime=IF(uidheat=?,50000,0) WHERE wcurses=7 AND uidheat>0xFFFFFF", F2);
        // T2 is marked not to run.
        Db.Exec("UPDATE dbheat SET frun=0 WHERE uidheat=?", T2);
        try
        {
            // The lock is cleared again in the finally block, so a failed assertion cannot leave
            // later tests running against a locked site.
            SetLock(true);
            var b = Open("Schedule/default.aspx");
            Assert.DoesNotContain("btnBestGroup", b.Html);     // grouping tools are hidden while locked
            b.Get("Schedule/recalc.aspx?ses=7");
            Assert.Equal(0, N("SELECT frun FROM dbheat WHERE uidheat=?", T2));   // run flags are left alone
            // Under the lock, W2 keeps its stored number.
            Assert.Equal(701, N("SELECT wheatno FROM dbheat WHERE uidheat=?", W2));
            Assert.Equal(703, N("SELECT wheatno FROM dbheat WHERE uidheat=?", F2));
            // W2's time is still 36000 plus W1's 270 seconds.
            Assert.Equal(36270, Time(W2));
            Assert.Equal(50000, Time(F2));                    // its scheduled time wins
        }
        finally
        {
            SetLock(false);
        }
    }

    static void SetLock(bool fLock)
    {
        // Sets or clears bit 0x40 in the flags of event 'dem'.
        using (var c = Db.Open("_pelvito"))
            new System.Data.Odbc.OdbcCommand("UPDATE gdbevent SET fflags=" + (fLock ? "fflags|0x40" : "fflags&~0x40") + " WHERE szid='dem'", c).ExecuteNonQuery();
        // the start command restarts the site, and start-up reads the lock again
        System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo("bash", "scripts/start.sh") { WorkingDirectory = Folders.Top, RedirectStandardOutput = true }).WaitForExit();
        // Polls the schedule page once a second for up to 90 seconds, until the grouping button is
        // present exactly when the lock is off. If the time runs out, it returns without failing.
        using var http = new HttpClient { BaseAddress = new Uri(Browser.Root), Timeout = TimeSpan.FromSeconds(10) };
        for (var until = DateTime.UtcNow.AddSeconds(90); DateTime.UtcNow < until; Thread.Sleep(1000))
        {
            try
            {
                var html = http.GetStringAsync("Schedule/default.aspx").Result;
                if (html.Contains("btnBestGroup") != fLock) return;
            }
            catch (AggregateException) { }
        }
    }

    // ---- EventList.aspx

    [Fact]
    public void RunningOrderShowsSessionWithItsOptions()
    {
        // A judge for the officials column.
        Db.Exec("INSERT INTO dbofficial (wjid,wid,szFirst,szLast) VALUES (71,7001,'Ann','Judge7a')");
        // fSchedule adds the cut/paste and start-number controls.
        var b = Open("EventList.aspx?fSchedule=1&fShowFinished=1");
        b.Post(("lstSessions", "7"));
        Assert.Contains("HeatId=\"7700102\"", b.Html);
        Assert.Contains("id=\"CutPasteGroup\"", b.Html);
        Assert.Contains("id=\"StartNo\"", b.Html);
        // Without fSchedule those controls are gone, while the officials and entry-detail options
        // add their rows.
        b.Get("EventList.aspx?fShowOfficials=1&fShowEntDet=1");
        b.Post(("lstSessions", "7"));
        Assert.Contains("Judge7a", b.Html);
        Assert.Contains("eClk(", b.Html);                      // entry detail rows
        Assert.DoesNotContain("id=\"CutPasteGroup\"", b.Html);
    }

    [Fact]
    public void MoveAndGroupAndUngroupHeats()
    {
        var b = Open("EventList.aspx?fSchedule=1");
        // With W1 as target and F2 selected, F2 moves ahead of W1.
        Act(b, "Move", "0x7700101", "0x7700302,");
        Assert.True(N("SELECT wcurord FROM dbheat WHERE uidheat=?", F2) < N("SELECT wcurord FROM dbheat WHERE uidheat=?", W1));
        // T2 joins W2's group, and T2's entries take the group id as uidgp.
        Act(b, "Group", "0x7700102", "0x7700202,");
        Assert.True(Group(W2) > 0);
        Assert.Equal(Group(W2), Group(T2));
        Assert.Equal(Group(T2), N("SELECT uidgp FROM dbentry WHERE uidht=?", T2));
        // Ungrouping a heat sets its entries' uidgp back to the heat's own id.
        Act(b, "UnGroup", "", "0x7700202,");
        Assert.Equal(0, Group(T2));
        Assert.Equal(T2, N("SELECT uidgp FROM dbentry WHERE uidht=?", T2));
        // Ungrouping by group id takes the group from the groups list, which ends with a comma.
        Act(b, "UnGroup", "", "", Group(W2) + ",");
        Assert.Equal(0, Group(W2));
    }

    [Fact]
    public void GroupWarnsWhenNothingElseIsSelected()
    {
        var b = Open("EventList.aspx?fSchedule=1");
        // Grouping with no selection gives this warning.
        Act(b, "Group", "0x7700102", "");
        Assert.Contains("Did not group single event", Hidden(b.Html, "szWarning"));
        // GroupQ without a hilited target gives this warning.
        Act(b, "GroupQ", "", "0x7700102,");
        Assert.Contains("Destination must be hilited", Hidden(b.Html, "szWarning"));
    }

    [Fact]
    public void PanelInsertAddsAJudgingPanelRowBeforeTheHeat()
    {
        var b = Open("EventList.aspx?fSchedule=1");
        // The row argument is the heat id in hex without 0x.
        Act(b, "PanelInsert", "", "", "", "7700202");
        var id = N("SELECT uidheat FROM dbheat WHERE sznotes='Judging Panel' AND wcurses=7");
        // The new panel row gets an id in the range used for breaks.
        Assert.InRange(id, 0x100, 0xFFFE);                     // a break-range id, not a session
        // The panel row's flags are 0x80.
        Assert.Equal(0x80, N("SELECT fflags FROM dbheat WHERE uidheat=?", id));
        // It takes the run order just before T2.
        Assert.Equal(N("SELECT wcurord FROM dbheat WHERE uidheat=?", id) + 1, N("SELECT wcurord FROM dbheat WHERE uidheat=?", T2));
        Db.Exec("UPDATE dbheat SET sznotes='G7 panel' WHERE uidheat=?", id);
    }

    [Fact]
    public void FloorsFinishAndActiveGroup()
    {
        var b = Open("EventList.aspx?fSchedule=1");
        // The groups argument "2" sets 0x200000 in the flags of each selected heat.
        Act(b, "FloorAssign", "", "0x7700102,0x7700202,", "2");
        Assert.Equal(0x200000, N("SELECT fflags FROM dbheat WHERE uidheat=?", T2));
        Act(b, "Finish", "", "0x7700302,");
        // Finish sets frun to 3.
        Assert.Equal(3, N("SELECT frun FROM dbheat WHERE uidheat=?", F2));
        Db.Exec("UPDATE dbheat SET uidgroup=7777 WHERE uidheat IN (?,?)", W2, T2);
        Act(b, "Active", "0x7700202");
        // 0x1001 is frun 1 with the 4096 active bit; W2 gets it because it shares T2's group.
        Assert.Equal(0x1001, N("SELECT frun FROM dbheat WHERE uidheat=?", W2));     // the whole group is active
        Act(b, "Active", "0x7700202");
        Assert.Equal(0, N("SELECT count(*) FROM dbheat WHERE uidgroup=7777 AND frun&4096"));   // and off again as one
        Act(b, "ShowActive", "0");
        Act(b, "ExpComp", "0");
        // ExpComp toggles the list arrow between up and down.
        Assert.Equal("↑", Hidden(b.Html, "ListExp"));
        Act(b, "ExpComp", "0");
        Assert.Equal("↓", Hidden(b.Html, "ListExp"));
    }

    [Fact]
    public void SplitEventMakesSingleDanceRoundsAndRecalcTimesThem()
    {
        var b = Open("EventList.aspx?fSchedule=1");
        // Splitting W1 makes one round per dance, each with uidbase W1.
        Act(b, "SplitEvent", "", "", "", "7700101");
        var rows = Db.Rows("SELECT szdances, uidheat FROM dbheat WHERE uidbase=? ORDER BY wcurord", W1);
        Assert.Equal("W,T,F", string.Join(",", rows.Select(r => r[0])));
        Assert.All(rows, r => Assert.InRange(Convert.ToInt64(r[1]), 0x20000, 0xFFFFFE));
        // Every round copies both of W1's entries.
        Assert.Equal(2, N("SELECT count(*) FROM dbentry WHERE uidht=?", rows[2][1]));
        Act(b, "Recalc", "0");
        // 36000 + 270 for W1 itself, plus 90 for the W round, gives the T round's start.
        Assert.Equal(36000 + 3 * 90 + 90, Time(Convert.ToInt64(rows[1][1])));   // after the heat itself and the W round
    }

    // the running order in a browser: its buttons act on the clicked row and the ticked heats
    static Chrome RunningOrder(string options = "")
    {
        // Logs in, opens the running order with scheduling plus the given options, and picks
        // session 7.
        var c = new Chrome();
        c.Login();
        c.Open("EventList.aspx?fSchedule=1" + options);
        c.Submit("#lstSessions option[value='7']");
        return c;
    }

    /// <summary>
    /// Rows are found by heat id in hex without 0x, and tick boxes by hex with 0x.
    /// </summary>
    static void ClickRow(Chrome c, long heat) => c.Click($"tr[heatid='{heat:X}']");

    static void Tick(Chrome c, params long[] heats)
    {
        foreach (var h in heats)
            c.Click($"[selid='0x{h:X}']");
    }

    /// <summary>
    /// Buttons are found by their caption.
    /// </summary>
    static void Press(Chrome c, string button) => c.Submit($"input[value='{button}']");

    [Fact]
    public void RunningOrderButtonsActOnTheClickedRow()
    {
        // Nonzero times and stored marks on T2 give Clear marks something to reset.
        Db.Exec("UPDATE dbheat SET stime=5, etime=6 WHERE uidheat=?", T2);
        Db.Exec("UPDATE dbentry SET adjmarks='1111', iplace=1, sznotes='1,' WHERE uidht=?", T2);
        using var c = RunningOrder();
        Tick(c, W2, T2, F2);
        ClickRow(c, W1);
        // With W1 clicked, W2 and T2 are grouped. F2 stays out because it shares a lead with W2.
        Press(c, "Quick group");
        Assert.True(Group(W2) > 0);
        Assert.Equal(Group(W2), Group(T2));
        Assert.Equal(0, Group(F2));

        ClickRow(c, W1);
        Press(c, "Peoples");
        // Peoples sets 0x40000 in W1's flags.
        Assert.Equal(0x40000, N("SELECT fflags FROM dbheat WHERE uidheat=?", W1));
        Press(c, "Open");                                       // the row stays hilited
        // Open adds 0x80000 to the same row, giving 0xC0000.
        Assert.Equal(0xC0000, N("SELECT fflags FROM dbheat WHERE uidheat=?", W1));

        ClickRow(c, F2);
        Press(c, "Active");
        Assert.Equal(0x1001, N("SELECT frun FROM dbheat WHERE uidheat=?", F2));
        ClickRow(c, T2);
        Press(c, "Clear marks");
        // Clear marks keeps frun 1 and zeroes the two times.
        Assert.Equal("1,0,0", string.Join(",", Db.Rows("SELECT frun,stime,etime FROM dbheat WHERE uidheat=?", T2)[0]));
        // Marks and notes become empty and the place goes to 0.
        Assert.Equal("|0|", string.Join("|", Db.Rows("SELECT adjmarks,iplace,sznotes FROM dbentry WHERE uidht=?", T2)[0]));
    }

    [Fact]
    public void CombineBuildsOneHeatFromTheTickedFinishedHeats()
    {
        // T2 now holds couples 701 and 703.
        Db.Exec("INSERT INTO dbentry (uidht,uidgp,lidlead,lidfollow,wcno) VALUES (?,?,7001,7002,701),(?,?,7005,7006,703)", T2, T2, T2, T2);
        // With couple 702 removed, W2 and T2 have the same two couples.
        Db.Exec("DELETE FROM dbentry WHERE uidht=? AND lidlead=7003", T2);
        // In W2, lead 7001 is first and 7005 second; in T2 these places are swapped.
        Db.Exec("UPDATE dbentry SET iplace=IF(lidlead=7001,1,2), sznotes=IF(lidlead=7001,'1,1,2','2,2,1') WHERE uidht=?", W2);
        Db.Exec("UPDATE dbentry SET iplace=IF(lidlead=7001,2,1), sznotes=IF(lidlead=7001,'2,2,2','1,1,1') WHERE uidht=?", T2);
        using var c = RunningOrder("&fShowEntDet=1&fShowFinished=1");
        // The heats are finished after the page loaded, so they become visible only after the next
        // submit.
        Db.Exec("UPDATE dbheat SET frun=2 WHERE uidheat IN (?,?)", W2, T2);   // finished after the session was picked
        // Shows the finished heats so they can be ticked.
        c.Submit("#chkShowHidden");                             // the finished heats shown
        Tick(c, W2, T2);
        ClickRow(c, F2);
        Press(c, "Combine");
        var hid = N("SELECT uidheat FROM dbheat WHERE uidheat>=0xEE000000 AND wcurses=7");
        Assert.Equal(0xEE700161, hid);
        // The combined heat's dances run T then W.
        Assert.Equal("TW", S("SELECT szdances FROM dbheat WHERE uidheat=?", hid));
        // Lead 7001 placed 2nd in T and 1st in W, so its marks read "21".
        Assert.Equal("21", S("SELECT adjmarks FROM dbentry WHERE uidht=? AND lidlead=7001", hid));
        Assert.Equal("12", S("SELECT adjmarks FROM dbentry WHERE uidht=? AND lidlead=7005", hid));
    }

    // ---- EventDetails, EventDetailsEx, HeatDetails

    [Fact]
    public void EventDetailsShowsCoupleCounts()
    {
        // The 7001 couple is checked in as 7 and the other couple as 1.
        Db.Exec("UPDATE dbentry SET fcheckin=IF(lidlead=7001,7,1) WHERE uidht=?", W1);
        Db.Exec("UPDATE dbheat SET wheatno=71, szprizeval='(100)' WHERE uidheat=?", W1);
        var b = Open("EventDetails.aspx?hid=7700101&szEvTitle=G7%20Waltz");
        Assert.Contains("[71] G7 Waltz", b.Html);
        // One couple counts in cCplOnd and both count in cCplReg.
        Assert.Matches("id=\"cCplOnd\">1<", b.Html);
        Assert.Matches("id=\"cCplReg\">2<", b.Html);
        // The prize value '(100)' shows as $$$$.
        Assert.Contains("$$$$", b.Html);
        b.Get("EventDetails.aspx?hid=0");
        // With hid=0 the info table is left out.
        Assert.DoesNotContain("tblInfo", b.Html);
    }

    [Fact]
    public void EventDetailsExSetsRecallFinishesDancesAndMakesFinal()
    {
        Db.Exec("UPDATE dbentry SET fcheckin=7 WHERE uidht=?", W1);
        // W1 becomes round 1 of 2 with two couples.
        Db.Exec("UPDATE dbheat SET iround=1, crounds=2, wccouples=2 WHERE uidheat=?", W1);
        // A later round 0x7707 based on W1, which making a final must delete.
        Db.Exec("INSERT INTO dbheat (uidheat,uidbase,wcurses,crounds,frun,szdances) VALUES (0x7707,?,7,2,1,'WTF')", W1);
        var b = Open("EventDetailsEx.aspx?hid=7700101&szEvTitle=G7");
        Assert.Contains("markDance(2)", b.Html);
        b.Post(("editRecall", "1"), ("editHeats", "2"), ("btnRecall", "Set"));
        // One recall and two heats give each entry a rotation value, listed here in couple-number
        // order.
        Assert.Equal("101010101,202020202", string.Join(",", Db.Rows("SELECT lrotation FROM dbentry WHERE uidht=? ORDER BY wcno", W1).Select(r => r[0])));
        // wcflight becomes 2 and wcrecall 1.
        Assert.Equal("2,1", string.Join(",", Db.Rows("SELECT wcflight,wcrecall FROM dbheat WHERE uidheat=?", W1)[0]));
        b.Post(("finishDance", "1"));
        // Finishing dance 1 turns frun 1 into 9.
        Assert.Equal(9, N("SELECT frun FROM dbheat WHERE uidheat=?", W1));
        b.Post(("btnMkFinal", "x"));                           // a finished dance: not made final
        Assert.Equal(1, N("SELECT iround FROM dbheat WHERE uidheat=?", W1));
        Db.Exec("UPDATE dbheat SET frun=1 WHERE uidheat=?", W1);
        b.Post(("btnMkFinal", "x"));
        // The made final asks the running order to refresh.
        Assert.Equal("YES", Hidden(b.Html, "RefreshList"));
        // W1 becomes round 0.
        Assert.Equal(0, N("SELECT iround FROM dbheat WHERE uidheat=?", W1));
        // The later round 0x7707 is gone.
        Assert.Equal(0, N("SELECT count(*) FROM dbheat WHERE uidheat=0x7707"));
        b.Post(("btnDelEmpty", "x"));                          // has couples: stays
        Assert.Equal(1, N("SELECT frun FROM dbheat WHERE uidheat=?", W1));
        Db.Exec("UPDATE dbheat SET wccouples=0 WHERE uidheat=?", W1);
        b.Post(("btnDelEmpty", "x"));
        // Once its couple count is 0, the heat is removed from the run (frun 0).
        Assert.Equal(0, N("SELECT frun FROM dbheat WHERE uidheat=?", W1));
    }

    [Fact]
    public void HeatDetailsSavesGeneratesRoundsAndRemovesEmpty()
    {
        // A two-dance heat with number 77, run order after F2.
        Db.Exec("INSERT INTO dbheat (uidheat,wcurses,wdefses,wcurord,szdances,frun,wheatno) VALUES (0x7700402,7,7,458751,'WT',1,77)");
        // Thirteen couples, with leads and numbers starting at 7100 and 800.
        Db.Exec("INSERT INTO dbentry (uidht,uidgp,lidlead,lidfollow,wcno) VALUES " +
            string.Join(",", Enumerable.Range(0, 13).Select(i => $"(0x7700402,0x7700402,{7100 + i},{7200 + i},{800 + i})")));
        var b = Open("Common/HeatDetails.aspx?hid=7700402&szTitle=G7");
        Assert.Contains("value=\"77\"", b.Html);
        // A time adjustment of 2 is stored as 120 seconds, and the two prize boxes become
        // '(100)(50)'.
        b.Post(("txtNotes", "G7 notes"), ("txtHeatNo", "78"), ("txtTimeAdj", "2"), ("txtCHeats", "2"), ("txtCRecall", "6"), ("txtSch1", "100"), ("txtSch2", "50"), ("btnSaveSettings", "Save"));
        Assert.Equal("G7 notes,78,120,2,6,(100)(50)", string.Join(",", Db.Rows("SELECT sznotes,wheatno,wcsecadj,wcflight,wcrecall,szprizeval FROM dbheat WHERE uidheat=0x7700402")[0]));
        b.Post(("btnGenRound", "Generate"));                   // 13 couples: one round before the final
        Assert.Contains("parent.ShowSession", b.Html);
        // The heat becomes round 1 of 2.
        Assert.Equal("1,2", string.Join(",", Db.Rows("SELECT iround,crounds FROM dbheat WHERE uidheat=0x7700402")[0]));
        // A round row below 0xFFFFFF is created with uidbase set to the heat. It is round 0 of 2
        // and copies the notes.
        Assert.Equal("0,2,G7 notes", string.Join(",", Db.Rows("SELECT iround,crounds,sznotes FROM dbheat WHERE uidbase=0x7700402 AND uidheat<0xFFFFFF")[0]));
        b.Post(("adj", "adjClear"), ("btnGenRound", "Generate"));
        // adjClear with Generate removes the round again.
        Assert.Equal(0, N("SELECT count(*) FROM dbheat WHERE uidbase=0x7700402 AND uidheat<0xFFFFFF"));
        b.Post(("btnDelEmpty", "x"));
        // Delete-empty takes this heat out of the run.
        Assert.Equal(0, N("SELECT frun FROM dbheat WHERE uidheat=0x7700402"));
    }

    // ---- judges

    [Fact]
    public void JudgePanelsAreSavedAndTheChangesShown()
    {
        Db.Exec("INSERT INTO dbofficial (wjid,wid,szFirst,szLast) VALUES (71,7001,'Ann','Judge7a'),(72,7002,'Ben','Judge7b'),(73,7003,'Cat','Judge7c')");
        // Official records in _pelvito carry each judge's origin, which the panel list shows.
        using (var c = Db.Open("_pelvito"))
            new System.Data.Odbc.OdbcCommand("INSERT INTO gdbofficial (wid,szfirst,szlast,szFrom) VALUES (7001,'Ann','Judge7a','Boston'),(7002,'Ben','Judge7b','Paris'),(7003,'Cat','Judge7c','Rome')", c).ExecuteNonQuery();
        // A round based on W2, which must take W2's panel.
        Db.Exec("INSERT INTO dbheat (uidheat,uidbase,wcurses,frun) VALUES (0x7707,?,7,1)", W2);
        // Two heats and their panels are passed in one request: W1 gets 71,72 and W2 gets 72,73.
        var b = Open("JudgeAssign.aspx?cEvt=2&hid1=7700101&list1=71,72&hid2=7700102&list2=72,73");
        Assert.Equal("71,72", S("SELECT szjudges FROM dbheat WHERE uidheat=?", W1));
        Assert.Equal("72,73", S("SELECT szjudges FROM dbheat WHERE uidheat=0x7707"));   // its rounds too
        b.Get("AdjPanel.aspx?hid=7700102");
        var items = Regex.Matches(b.Html, "<option[^>]*>([^<]*)</option>").Select(m => m.Groups[1].Value).ToList();
        Assert.Contains("73) Cat Judge7c - Rome", items);
        // After three leading options, the list compares W2's panel with W1's: 71 goes off, 73
        // comes on and 72 stays.
        Assert.Equal(new[] { "---- OFF ----", "71) Ann Judge7a", "---- ON ----", "73) Cat Judge7c", "---- STAY ----", "72) Ben Judge7b" }, items.Skip(3));
        b.Get("Common/OfficialsSched.aspx");
        Assert.Contains("Judges Schedule Printed", b.Html);
        Assert.Contains("G7 Session", b.Html);
        // The officials schedule lists session 7 and its judges, by number and name.
        Assert.Contains("71) Judge7a, Ann", b.Html);
    }

    // ---- breaks, quick entry, couples, duplicates, entry lists

    [Fact]
    public void BreaksAreAddedChangedAndDeleted()
    {
        // Inserts a 15-minute public break before T2.
        var b = Open("Common/BreakAct.aspx?opt=I&hid=7700202&tim=15&txt=G7%20Lunch&pub=1&hdr=0");
        var id = N("SELECT uidheat FROM dbheat WHERE sznotes='G7 Lunch'");
        Assert.InRange(id, 0x100, 0xFFFE);
        // 15 min = 900 s. pub=1 is stored as iround 1 and hdr=0 as crounds 0. The break takes T2's
        // order 458748.
        Assert.Equal("900,1,0,458748,1", string.Join(",", Db.Rows("SELECT wcsecadj,iround,crounds,wcurord,frun FROM dbheat WHERE uidheat=?", id)[0]));
        // T2 moves one place later.
        Assert.Equal(458749, N("SELECT wcurord FROM dbheat WHERE uidheat=?", T2));
        // The change request addresses the break by its hex id.
        b.Get($"Common/BreakAct.aspx?opt=C&hid={id:X}&tim=20&txt=G7%20Dinner&pub=0&hdr=1");
        // 20 min = 1200 s; pub=0 gives iround 0 and hdr=1 gives crounds 1.
        Assert.Equal("G7 Dinner,1200,0,1", string.Join(",", Db.Rows("SELECT sznotes,wcsecadj,iround,crounds FROM dbheat WHERE uidheat=?", id)[0]));
        b.Get("Common/BreakAct.aspx?opt=D&hid=7700202");       // not a break: kept
        Assert.Equal(1, N("SELECT count(*) FROM dbheat WHERE uidheat=?", T2));
        b.Get($"Common/BreakAct.aspx?opt=D&hid={id:X}");
        Assert.Equal(0, N("SELECT count(*) FROM dbheat WHERE uidheat=?", id));
    }

    [Fact]
    public void QuickAddFindsTheLeadAndAddsTheCouple()
    {
        var b = Open("Common/KwikAdd.aspx?hid=7700302&desc=G7");
        // Text that is not a number is refused.
        b.Post(("editCompNo", "abc"), ("btnOK", "OK"));
        Assert.Equal("abc is not a valid competitor number", Hidden(b.Html, "szWarning"));
        // A number that no competitor has is refused.
        b.Post(("editCompNo", "7799"), ("btnOK", "OK"));
        Assert.Equal("Competitor number 7799 not found", Hidden(b.Html, "szWarning"));
        Assert.DoesNotContain("btnFAdd", b.Html);              // force add is for the master only
        // Number 701 finds lead 7001 and offers followers.
        b.Post(("editCompNo", "701"), ("btnOK", "OK"));
        Assert.Contains(">Bo Follow7a</option>", b.Html);
        b.Post(("lstFollow", "7002"), ("btnAdd", "Add"));
        // "-1" in szWarning marks success.
        Assert.Equal("-1", Hidden(b.Html, "szWarning"));
        // The new F2 entry takes the lead's number and fcheckin 7.
        Assert.Equal("7002,701,7", string.Join(",", Db.Rows("SELECT lidfollow,wcno,fcheckin FROM dbentry WHERE uidht=? AND lidlead=7001", F2)[0]));
    }

    [Fact]
    public void MasterForceAddsAnUnknownNumber()
    {
        var b = Open("Common/KwikAdd.aspx?hid=7700302&desc=G7&fMaster=1");
        b.Post(("editCompNo", "7798"), ("btnOK", "OK"));
        // The master mode offers a force add for the unknown number.
        Assert.Contains("btnFAdd", b.Html);
        b.Post(("btnFAdd", "Force add"));
        Assert.Equal("-1", Hidden(b.Html, "szWarning"));
        // A force add creates a placeholder lead whose first name is the number.
        var lead = N("SELECT lidno FROM dbcomp WHERE szfirst='7798' AND szlast='zUnknown_Lead'");
        Assert.Equal(7798, N("SELECT wcno FROM dbentry WHERE uidht=? AND lidlead=?", F2, lead));
        // The entry is deleted here by the new lead's id.
        Db.Exec("DELETE FROM dbentry WHERE lidlead=?", lead);
    }

    [Fact]
    public void ModifyCoupleChangesTheEntry()
    {
        var page = $"Common/ModCpl.aspx?hid={W1}&lidno=7001&desc=G7";
        var b = Open(page);
        Assert.Contains("value=\"7002\"", b.Html);
        Assert.Contains(">F</option>", b.Html);
        // Each action reloads the page and posts its fields together with the command in szComm.
        void Do(string comm, params (string, string)[] f) { b.Get(page); b.Post(f.Append(("szComm", comm)).ToArray()); }
        Do("Scratch");
        Do("Number", ("editCompNo", "711"));
        Do("Lady", ("editLady", "7006"));
        Do("Note", ("editNote", "late"));
        Do("Penalty", ("PenType", "1"), ("PenAmt", "2"), ("PenTgt", "40"));
        // "-1" in szComm marks success.
        Assert.Equal("-1", Hidden(b.Html, "szComm"));
        // After the five actions, the entry shows fcheckin 16, the new number, the new follower,
        // the note and fdisq 129.
        Assert.Equal("16,711,7006,late,129", string.Join(",", Db.Rows("SELECT fcheckin,wcno,lidfollow,sznotes,fdisq FROM dbentry WHERE uidht=? AND lidlead=7001", W1)[0]));
        // The heat's flags become 0x60.
        Assert.Equal(0x60, N("SELECT fflags FROM dbheat WHERE uidheat=?", W1));
        Do("Lady", ("editLady", "7999"));                      // no such competitor
        Assert.StartsWith("Error modifying record", Hidden(b.Html, "szComm"));
        Do("Drop");
        // Drop removes the entry.
        Assert.Equal(0, N("SELECT count(*) FROM dbentry WHERE uidht=? AND lidlead=7001", W1));
    }

    [Fact]
    public void DuplicateEntriesAreFoundAcrossTheSession()
    {
        var b = Open("Common/EntryDup.aspx?szHid=7700102&szSes=7");
        // W2 shares a dancer with W1 (701) and with F2 (703); T2 shares none, so it is not listed.
        Assert.Equal("|7700101|7700302|", Hidden(b.Html, "szHeats"));
        b.Get("Common/EntryDup.aspx?szHid=7700102&szSes=7&fOpen=1");
        // fOpen=1 is echoed back in szOpen.
        Assert.Equal("1", Hidden(b.Html, "szOpen"));
        Assert.DoesNotContain("|7700302|", Hidden(b.Html, "szHeats"));   // shares a dancer
    }

    [Fact]
    public void EntryListShowsCouplesAndChecksThemIn()
    {
        var b = Open("EntryList.aspx?hid=7700101");
        Assert.Contains("Lead7a", b.Html);
        // The check link carries a filter made of the decimal heat id and the lead.
        Assert.Contains($"checkit('{W1} AND lidlead=7001')", WebUtility.HtmlDecode(b.Html));
        b.Post(("EventTgt", "check"), ("EventArg", $"{W1} AND lidlead=7001"));
        // Checking in sets fcheckin to 4.
        Assert.Equal(4, N("SELECT fcheckin FROM dbentry WHERE uidht=? AND lidlead=7001", W1));
        b.Post(("EventTgt", "check"), ("EventArg", "1 OR 1=1"));     // not a plain filter: ignored
        Assert.Equal(0, N("SELECT fcheckin FROM dbentry WHERE uidht=? AND lidlead=7003", W1));
        b.Post(("EventTgt", "scratch"), ("EventArg", $"{W1} AND lidlead=7003"));
        // Scratching sets fcheckin to 16.
        Assert.Equal(16, N("SELECT fcheckin FROM dbentry WHERE uidht=? AND lidlead=7003", W1));
        b.Post(("EventTgt", "clearcheck"), ("EventArg", "uidheat=0x7700101"));
        // clearcheck with a uidheat filter resets the check-ins in that heat.
        Assert.Equal(0, N("SELECT fcheckin FROM dbentry WHERE uidht=? AND lidlead=7001", W1));
        b.Post(("EventTgt", "dropcpl"), ("EventArg", $"{W1} AND lidlead=7003"));
        // dropcpl deletes the 7003 couple and leaves one entry.
        Assert.Equal(1, N("SELECT count(*) FROM dbentry WHERE uidht=?", W1));
        Db.Exec("UPDATE dbheat SET uidgroup=7777 WHERE uidheat=?", W1);
        b.Post(("EventTgt", "ungroup"), ("EventArg", "7700101"));
        // ungroup takes the heat id in hex and clears its group.
        Assert.Equal(0, Group(W1));
    }

    [Fact]
    public void EntryListModesShowTheirControls()
    {
        var b = Open("EntryList.aspx?hid=7700101&fAll=1&fMaster=1");
        // fAll and fMaster add the modify and quick-add links.
        Assert.Contains("Modify(", b.Html);
        Assert.Contains("KwikAdd(", b.Html);
        b.Get("EntryList.aspx?hid=7700101&noNP=1");
        // noNP adds a drop link for each couple.
        Assert.Contains($"dropcpl('{W1} AND lidlead=7001'", WebUtility.HtmlDecode(b.Html));
        b.Get("EntryList.aspx?hid=7700101&fListOnly=1");
        // fListOnly leaves out the check-in links and the clear button.
        Assert.DoesNotContain("checkit('", WebUtility.HtmlDecode(b.Html));
        Assert.DoesNotContain("btnClearChk", b.Html);
    }
}
