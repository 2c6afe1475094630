/*
 * Builds the navigation dropdown on the first request for a user with a Priv cookie. It reads hex
 * privilege bits from the cookie value after its first five characters. Each bit adds one menu
 * entry, while Music, On Deck, Display, Help and Log Out are always added. A WDSF entry is added
 * when the user holds certain bits and the event database has matching heats.
 */
using System;
using System.Data.Odbc;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;

namespace Onsite_Server.Common
{
    public partial class SysMenu : System.Web.UI.Page
    {
        protected void Page_Load(object sender, EventArgs e)
        {
            if (!IsPostBack && HttpContext.Current.Request.Cookies["Priv"] != null)
            {
                string szPriv = HttpContext.Current.Request.Cookies["Priv"].Value;
                if (szPriv == null)
                {
                    // A cookie without a value sends the user back to the start page with Warn=0.
                    HttpContext.Current.Response.Redirect("../default.aspx?Warn=0");

                }
                // Skips five characters and reads the rest as hex. For example, a suffix of "0460"
                // gives 0x400|0x40|0x20, which offers Reports, Schedule and Registration.
                int iPriv = int.Parse(szPriv.Substring(5), System.Globalization.NumberStyles.HexNumber);

                // Selecting an item runs the client GoToPage function, which uses the item's
                // value.
                SelectPage.Attributes.Add("onchange", " GoToPage()");

                // The first item has an empty value, so it leads nowhere.
                SelectPage.Items.Add(new ListItem("Go To Page", ""));
                if ((iPriv & 0x20) != 0)
                {
                    SelectPage.Items.Add(new ListItem("a) Registration", "../Registrar"));
                }
                if ((iPriv & 0x40) != 0)
                {
                    SelectPage.Items.Add(new ListItem("b) Schedule", "../Schedule"));
                }
                if ((iPriv & 0x0400) != 0)
                {
                    SelectPage.Items.Add(new ListItem("c) Reports", "../Reports"));
                }
                if ((iPriv & 0x80) != 0)
                {
                    SelectPage.Items.Add(new ListItem("d) Chairman", "../Chair"));
                }
                if ((iPriv & 0x04) != 0)
                {
                    SelectPage.Items.Add(new ListItem("e) Define Events", "../Build"));
                }
                if ((iPriv & 0x02) != 0)
                {
                    SelectPage.Items.Add(new ListItem("f) Initial Setup", "../Setup"));
                }
                if ((iPriv & 0x08) != 0)
                {
                        SelectPage.Items.Add(new ListItem("g) Packages", "../Package"));
                }
                if ((iPriv & 0x8000) != 0)
                {
                    SelectPage.Items.Add(new ListItem("h) Check Register", "../CheckReg"));
                    }
                if ((iPriv & 0x0100) != 0)
                {
                    SelectPage.Items.Add(new ListItem("i) EmCee", "../Emcee"));
                }
                SelectPage.Items.Add(new ListItem("j) Music", "../Music"));
                SelectPage.Items.Add(new ListItem("k) On Deck", "../Ondeck"));
                    SelectPage.Items.Add(new ListItem("l) Display", "../Display"));
                if ((iPriv & 0x0200) != 0)
                    {
                    SelectPage.Items.Add(new ListItem("n) Onsite Tools", "../Startup"));
                    }
                // 0x02A0 combines the bits for Onsite Tools (0x200), Chairman (0x80) and
                // Registration (0x20). Any one of them allows the check below.
                if( (iPriv & 0x02A0) != 0 )
                {
                    // Uses its own connection, opened and closed around this one count of heats
                    // whose top byte is 0x44.
                    OdbcCommand dc = new OdbcCommand("SELECT count(*) FROM dbheat WHERE uidheat&0xFF000000=0x44000000", Global.conEvent());
                    dc.Connection.Open();
                    // Compares the count as a string with "0".
                    if (dc.ExecuteScalar().ToString().CompareTo("0") != 0)
                    {
                        SelectPage.Items.Add(new ListItem("WDSF Tools", "../WDSF"));
                    }
                    dc.Connection.Close();
                }
                // These two values are plain words rather than "../" paths.
                SelectPage.Items.Add(new ListItem("p) Help", "Help"));
                SelectPage.Items.Add(new ListItem("q) Log Out", "LogOut"));
            }
        }
    }
}
