// Test helpers: a browser-like client for the running site, and the event database.
using System.Data.Odbc;
using System.Net;
using System.Text.RegularExpressions;

[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace Onsite.Tests;

/// <summary>A browser session: keeps cookies, remembers the last page, and posts its form back with the
/// page's own hidden fields and current values, as the page's script would.</summary>
public class Browser
{
    public const string Root = "http://127.0.0.1:8080/";
    public readonly CookieContainer Cookies = new CookieContainer();
    readonly HttpClient http;
    public string Html = "";
    public Uri Url;
    public HttpStatusCode Status;

    public Browser(string localAddress = null)
    {
        var handler = new SocketsHttpHandler { CookieContainer = Cookies, AllowAutoRedirect = true };
        if (localAddress != null)   // a pad: a client bound to another loopback address
            handler.ConnectCallback = async (ctx, ct) =>
            {
                var s = new System.Net.Sockets.Socket(System.Net.Sockets.SocketType.Stream, System.Net.Sockets.ProtocolType.Tcp);
                s.Bind(new IPEndPoint(IPAddress.Parse(localAddress), 0));
                await s.ConnectAsync(ctx.DnsEndPoint, ct);
                return new System.Net.Sockets.NetworkStream(s, true);
            };
        http = new HttpClient(handler) { BaseAddress = new Uri(Root), Timeout = TimeSpan.FromSeconds(120) };
    }

    public string Get(string path)
    {
        return Send(new HttpRequestMessage(HttpMethod.Get, path));
    }

    /// <summary>Posts the last page's form back: its fields as they stand, changed by <paramref name="fields"/>
    /// (a null value removes a field).</summary>
    public string Post(params (string, string)[] fields)
    {
        var form = Form(Html);
        foreach (var (k, v) in fields)
        {
            if (v == null) form.Remove(k); else form[k] = v;
        }
        var action = Regex.Match(Html, "<form[^>]*action=\"([^\"]*)\"", RegexOptions.IgnoreCase);
        var target = action.Success ? new Uri(Url, WebUtility.HtmlDecode(action.Groups[1].Value)) : Url;
        return PostTo(target.ToString(), form);
    }

    /// <summary>A postback as __doPostBack(target, argument) makes it.</summary>
    public string PostBack(string target, string argument = "", params (string, string)[] fields)
    {
        return Post(fields.Concat(new[] { ("__EVENTTARGET", target), ("__EVENTARGUMENT", argument) }).ToArray());
    }

    public string PostTo(string path, Dictionary<string, string> form)
    {
        var req = new HttpRequestMessage(HttpMethod.Post, path) { Content = new FormUrlEncodedContent(form) };
        return Send(req);
    }

    string Send(HttpRequestMessage req)
    {
        var resp = http.Send(req);
        Status = resp.StatusCode;
        Url = resp.RequestMessage.RequestUri;
        Html = resp.Content.ReadAsStringAsync().Result;
        return Html;
    }

    public string Cookie(string name)
    {
        return Cookies.GetCookies(new Uri(Root))[name]?.Value;
    }

    /// <summary>Logs in through the login page with the seeded user and goes to the chosen part.</summary>
    public string Login(string page = "Setup", string user = "admin", string password = "admin")
    {
        Get("Default.aspx");
        return Post(("edUsername", user), ("edPwd1", password), ("gotopage", page), ("Button1", "Login"));
    }

    /// <summary>The fields a browser would send for the page's first form: inputs (no buttons, checked boxes
    /// only), selected options and text areas.</summary>
    public static Dictionary<string, string> Form(string html)
    {
        var form = new Dictionary<string, string>();
        foreach (Match m in Regex.Matches(html, "<input\\b[^>]*>", RegexOptions.IgnoreCase))
        {
            string name = Attr(m.Value, "name"), type = (Attr(m.Value, "type") ?? "text").ToLower();
            if (name == null || type == "submit" || type == "button" || type == "image" || type == "reset") continue;
            if ((type == "checkbox" || type == "radio") && !Regex.IsMatch(m.Value, "\\bchecked\\b", RegexOptions.IgnoreCase)) continue;
            form[name] = Attr(m.Value, "value") ?? (type == "checkbox" || type == "radio" ? "on" : "");
        }
        foreach (Match m in Regex.Matches(html, "<select\\b([^>]*)>(.*?)</select>", RegexOptions.IgnoreCase | RegexOptions.Singleline))
        {
            string name = Attr(m.Groups[1].Value, "name");
            if (name == null) continue;
            var options = Regex.Matches(m.Groups[2].Value, "<option\\b([^>]*)>(.*?)</option>", RegexOptions.IgnoreCase | RegexOptions.Singleline);
            var chosen = options.FirstOrDefault(o => Regex.IsMatch(o.Groups[1].Value, "\\bselected\\b", RegexOptions.IgnoreCase)) ?? options.FirstOrDefault();
            if (chosen != null) form[name] = Attr(chosen.Groups[1].Value, "value") ?? WebUtility.HtmlDecode(chosen.Groups[2].Value);
        }
        foreach (Match m in Regex.Matches(html, "<textarea\\b([^>]*)>(.*?)</textarea>", RegexOptions.IgnoreCase | RegexOptions.Singleline))
        {
            string name = Attr(m.Groups[1].Value, "name");
            if (name != null) form[name] = WebUtility.HtmlDecode(m.Groups[2].Value.TrimStart('\r', '\n'));
        }
        return form;
    }

    static string Attr(string tag, string name)
    {
        var m = Regex.Match(tag, "\\b" + name + "\\s*=\\s*(\"([^\"]*)\"|'([^']*)')", RegexOptions.IgnoreCase);
        return m.Success ? WebUtility.HtmlDecode(m.Groups[2].Success ? m.Groups[2].Value : m.Groups[3].Value) : null;
    }
}

/// <summary>The checkout's folders, found from the test assembly's place (tests/bin/...).</summary>
public static class Folders
{
    public static readonly string Top = Path.GetFullPath(Path.Combine(AppContext.BaseDirectory, "..", "..", "..", ".."));
    public static readonly string Mail = Path.Combine(Top, "src", "App_Data", "mail");
}

/// <summary>Each test class starts on the schema and seed alone and on a site started anew on them, as the
/// start command gives them (a site restarted while the databases were reloading would not find its event).</summary>
public class FreshDatabase
{
    public FreshDatabase()
    {
        var p = System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo("bash", "scripts/start.sh --fresh")
            { WorkingDirectory = Folders.Top, RedirectStandardOutput = true });
        p.StandardOutput.ReadToEnd();
        p.WaitForExit();
        if (p.ExitCode != 0) throw new Exception("the site could not be started on fresh databases");
    }
}

/// <summary>The event's database (dem) as the site sees it, for each test's own rows and checks.</summary>
public static class Db
{
    public const string Event = "dem";

    public static OdbcConnection Open(string database = Event)
    {
        var con = new OdbcConnection("Driver={MySQL ODBC 5.1 Driver}; SERVER=localhost; UID=root; DATABASE=" + database);
        con.Open();
        return con;
    }

    /// <summary>Runs a statement with ? parameters; returns the rows changed.</summary>
    public static int Exec(string sql, params object[] args)
    {
        using var con = Open();
        using var cmd = Command(con, sql, args);
        return cmd.ExecuteNonQuery();
    }

    public static object Scalar(string sql, params object[] args)
    {
        using var con = Open();
        using var cmd = Command(con, sql, args);
        var v = cmd.ExecuteScalar();
        return v == DBNull.Value ? null : v;
    }

    public static List<object[]> Rows(string sql, params object[] args)
    {
        using var con = Open();
        using var cmd = Command(con, sql, args);
        using var rd = cmd.ExecuteReader();
        var rows = new List<object[]>();
        while (rd.Read())
        {
            var row = new object[rd.FieldCount];
            rd.GetValues(row);
            rows.Add(row);
        }
        return rows;
    }

    static OdbcCommand Command(OdbcConnection con, string sql, object[] args)
    {
        var cmd = new OdbcCommand(sql, con);
        foreach (var a in args) cmd.Parameters.AddWithValue("?", a);
        return cmd;
    }
}

/// <summary>Headless Chromium (Debian's chromium and chromedriver) for jobs that run through a page's own script:
/// it runs the script, frames and cookies as a user's browser does.</summary>
public sealed class Chrome : IDisposable
{
    public readonly OpenQA.Selenium.Chrome.ChromeDriver Driver;
    readonly string profile = Directory.CreateTempSubdirectory("onsite-chrome").FullName;

    public Chrome()
    {
        // an alert stays open until the test reads it
        var options = new OpenQA.Selenium.Chrome.ChromeOptions { BinaryLocation = "/usr/bin/chromium", UnhandledPromptBehavior = OpenQA.Selenium.UnhandledPromptBehavior.Ignore };
        options.AddArguments("--headless", "--no-sandbox", "--disable-gpu", "--disable-quic", "--no-first-run", "--disable-background-networking",
            "--disable-component-update", "--disable-sync", "--user-data-dir=" + profile);
        Driver = new OpenQA.Selenium.Chrome.ChromeDriver(OpenQA.Selenium.Chrome.ChromeDriverService.CreateDefaultService("/usr/bin", "chromedriver"), options);
    }

    public void Open(string path) => Driver.Navigate().GoToUrl(Browser.Root + path);

    /// <summary>Logs in through the login page with the seeded user.</summary>
    public void Login()
    {
        Open("Default.aspx");
        Driver.FindElement(OpenQA.Selenium.By.Id("edUsername")).SendKeys("admin");
        Driver.FindElement(OpenQA.Selenium.By.Id("edPwd1")).SendKeys("admin");
        Submit("#Button1");
    }

    /// <summary>An element of the page, or of the frame that the selector <paramref name="frame"/> finds.</summary>
    public OpenQA.Selenium.IWebElement Find(string css, string frame = null)
    {
        OpenQA.Selenium.IWebElement found = null;
        Until(() =>
        {
            Driver.SwitchTo().DefaultContent();
            if (frame != null)
                Driver.SwitchTo().Frame(Driver.FindElement(OpenQA.Selenium.By.CssSelector(frame)));
            found = Driver.FindElement(OpenQA.Selenium.By.CssSelector(css));
            return true;
        }, css);
        return found;
    }

    public void Click(string css, string frame = null) => Find(css, frame).Click();

    /// <summary>Clicks what posts the page (or the frame) and waits until the new one is there.</summary>
    public void Submit(string css, string frame = null)
    {
        var old = Find("html", frame);
        Click(css, frame);
        Until(() => Stale(old), "the page after " + css);
    }

    static bool Stale(OpenQA.Selenium.IWebElement e)
    {
        try { return e.TagName == null; }
        catch (OpenQA.Selenium.StaleElementReferenceException) { return true; }
        catch (OpenQA.Selenium.UnhandledAlertException) { return true; }   // the new page's alert
    }

    /// <summary>The text of the alert that the page shows, which is then closed.</summary>
    public string Alert()
    {
        string text = null;
        Until(() => { var a = Driver.SwitchTo().Alert(); text = a.Text; a.Accept(); return true; }, "an alert");
        return text;
    }

    /// <summary>Waits until the condition holds (a page or frame loading after a click).</summary>
    public void Until(Func<bool> condition, string what)
    {
        for (var until = DateTime.UtcNow.AddSeconds(20); !Try(condition); Thread.Sleep(100))
            if (DateTime.UtcNow > until) throw new TimeoutException(what);
    }

    static bool Try(Func<bool> condition)
    {
        try { return condition(); } catch (OpenQA.Selenium.WebDriverException) { return false; }
    }

    public void Dispose()
    {
        Driver.Quit();
        Directory.Delete(profile, true);
    }
}
