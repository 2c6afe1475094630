using System.Data.Odbc;
using System.Diagnostics;
using System.Net;
using Xunit;

namespace Onsite.Tests;

/// <summary>Live posting: changes made through the pages are queued in changelog and replayed on the online
/// results server (its stand-in: a second MariaDB on port 3307) when EventList's "post now" (Active) wakes
/// the live sentinel.</summary>
public class LiveTests : IDisposable, IClassFixture<FreshDatabase>
{
    const long Heat = 0x0D0D0120;

    public LiveTests()
    {
        Db.Exec("DELETE FROM dbheat WHERE uidheat=? OR uidheat=13", Heat);
        Db.Exec("INSERT INTO dbheat (uidheat, wcurses, wdefses, sznotes, ltime) VALUES (13, 13, 13, 'Live session', 36000)");
        Db.Exec("INSERT INTO dbheat (uidheat, wcurses, wcurord, frun, szDances) VALUES (?, 13, 851968, 1, 'W')", Heat);
        Db.Exec("DELETE FROM changelog");
        Run("mysqladmin", "-h127.0.0.1 -P3307 -uroot shutdown");   // the start command copies the event anew when it starts the server
        SetLive(true);
    }

    public void Dispose()
    {
        SetLive(false);
        Db.Exec("DELETE FROM changelog");
        Db.Exec("DELETE FROM dbheat WHERE uidheat=? OR uidheat=13", Heat);
    }

    // sets the event's live flag as start-up reads it, then restarts the site with the start command
    static void SetLive(bool fOn)
    {
        using (var c = Db.Open("_pelvito"))
            new OdbcCommand("UPDATE gdbevent SET fflags=" + (fOn ? "fflags|0x00100000" : "fflags&~0x00100000") + " WHERE szid='dem'", c).ExecuteNonQuery();
        Run("bash", Path.Combine(Folders.Top, "scripts", "start.sh"));
    }

    static void Run(string file, string args)
    {
        var p = Process.Start(new ProcessStartInfo(file, args) { RedirectStandardOutput = true, RedirectStandardError = true });
        p.StandardOutput.ReadToEnd();
        p.WaitForExit();
    }

    static object Online(string sql)
    {
        using var c = new OdbcConnection("Driver={MySQL ODBC 5.1 Driver}; SERVER=127.0.0.1; PORT=3307; UID=root; DATABASE=dem");
        c.Open();
        var v = new OdbcCommand(sql, c).ExecuteScalar();
        return v == DBNull.Value ? null : v;
    }

    static void PostNow()
    {
        var b = new Browser();
        b.Login();
        b.Get("EventList.aspx?fSchedule=1");
        b.Post(("lstSessions", "13"), ("EventArg", "Active"), ("EventTgt", "0x" + Heat.ToString("X")), ("szSelHeat", ""), ("szSelGrp", ""), ("RowSel", ""));
        Assert.Equal(HttpStatusCode.OK, b.Status);
    }

    static bool Within(int seconds, Func<bool> test)
    {
        for (int i = 0; i < seconds * 2; i++)
        {
            if (test()) return true;
            Thread.Sleep(500);
        }
        return test();
    }

    [Fact]
    public void ChangeReachesTheOnlineCopyAndAStoppedServerKeepsTheQueue()
    {
        // a judge panel saved with a ? parameter, then Active toggles the heat's active bit (1 -> 4097) and wakes the sentinel
        var b = new Browser();
        b.Login();
        b.Get("JudgeAssign.aspx?cEvt=1&hid1=" + Heat.ToString("X") + "&list1=71,72");
        Assert.Contains("UPDATE dbheat SET szJudges='71,72' WHERE (uidheat=0x" + Heat.ToString("X"),
            Db.Rows("SELECT szQuery FROM changelog").Select(r => (string)r[0]).FirstOrDefault());
        PostNow();
        Assert.True(Within(20, () => Convert.ToInt64(Online("SELECT frun FROM dbheat WHERE uidheat=" + Heat)) == 4097
            && Convert.ToInt64(Db.Scalar("SELECT count(*) FROM changelog")) == 0), "the change did not reach the online copy");
        Assert.Equal("71,72", Online("SELECT szJudges FROM dbheat WHERE uidheat=" + Heat));

        Run("mysqladmin", "-h127.0.0.1 -P3307 -uroot shutdown");
        Db.Exec("DELETE FROM _pelvito.errorlog WHERE szError LIKE 'Live Post Failed%'");
        PostNow();
        Assert.True(Within(20, () => Convert.ToInt64(Db.Scalar("SELECT count(*) FROM _pelvito.errorlog WHERE szError LIKE 'Live Post Failed%'")) > 0));
        Assert.Contains("UPDATE dbheat SET frun=frun^4096 WHERE uidheat=0x" + Heat.ToString("X"),
            Db.Rows("SELECT szQuery FROM changelog").Select(r => (string)r[0]));
    }
}
