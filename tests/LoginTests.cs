/*
 * Tests sign-in through Browser.Login against the seeded event: a seeded user lands in the chosen
 * folder with a Priv cookie and no password cookie, and the running order opens on session 1. A
 * wrong password and an unknown user each get their own message.
 */
using Xunit;

namespace Onsite.Tests;

public class LoginTests : IClassFixture<FreshDatabase>
{
    [Fact]
    public void SeededUserReachesTheChosenPageWithPrivCookie()
    {
        var b = new Browser();
        b.Login("Setup");
        Assert.EndsWith("/Setup/", b.Url.AbsolutePath);
        Assert.Equal(System.Net.HttpStatusCode.OK, b.Status);
        Assert.Equal("dem0xFFFF", b.Cookie("Priv"));
        Assert.Null(b.Cookie("pwd1"));   // the password stays out of the browser's cookies
    }

    [Fact]
    public void FreshSiteOpensTheRunningOrderOnTheDemoSession()
    {
        var b = new Browser();
        b.Login("Setup");
        b.Get("EventList.aspx");
        Assert.Equal(System.Net.HttpStatusCode.OK, b.Status);
        Assert.Contains("<option selected=\"selected\" value=\"1\">1) Saturday Afternoon</option>", b.Html);
    }

    [Fact]
    public void WrongPasswordIsRefused()
    {
        var b = new Browser();
        // Login's second and third arguments are the user and password.
        b.Login("Setup", "admin", "wrong");
        Assert.Contains("Password is not correct", b.Html);
        Assert.Null(b.Cookie("Priv"));
    }

    [Fact]
    public void UnknownUserIsRefused()
    {
        var b = new Browser();
        b.Login("Setup", "nobody", "admin");
        Assert.Contains("Username is not recognized", b.Html);
    }
}
