/*
 * Runs a cascading ticket picker (package, then seating, session, section, then a seat count or a
 * competitor) and books the choice by lowering seat availability in dbtix and adding a dbsale row.
 * All queries share one lazily opened ODBC connection and one reused command and reader. Each fill
 * method clears every list below it and returns early unless all lists above it have a real
 * selection; index 0 of every list is a placeholder, so SelectedIndex < 1 means "nothing chosen".
 * A cookie keeps the last chosen indexes so a fresh visit can rebuild the chain in order.
 */
using System;
using System.Data;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;
using System.Data.Odbc;
using System.Globalization;

namespace Onsite_Server.Register
{
    public partial class accttix : System.Web.UI.Page
    {
        /// <summary>
        /// Reused by every query; each method overwrites CommandText and clears Parameters so
        /// values from an earlier query are not bound to the next one.
        /// </summary>
        private OdbcCommand           cmd;
        /// <summary>
        /// Holds the current reader; each method closes it before the shared command runs again.
        /// </summary>
        private OdbcDataReader        rs;
        private OdbcConnection        odbcCon;

        /// <summary>
        /// Reuses the connection while it is open; otherwise closes any stale one, builds a new one
        /// from Global.conEvent() and opens it, redirecting to ../default.aspx if opening fails.
        /// </summary>
        private OdbcConnection GetOpenCon()
        {
            if (odbcCon == null || odbcCon.State != System.Data.ConnectionState.Open)
            {
                if (odbcCon != null)
                    odbcCon.Close();

                odbcCon = Global.conEvent();
                try { odbcCon.Open(); }
                catch { Response.Redirect("../default.aspx"); }
            }
            return (odbcCon);
        }
        /// <summary>
        /// Turns a comma list of session numbers into an SQL IN list by parsing every part as a
        /// long and printing it again, e.g. "3, 5" gives "3,5"; an empty or non-numeric part throws
        /// FormatException and an out-of-range part throws OverflowException.
        /// </summary>
        private static string SessionInList(string szSess)
        {
            string[] szParts = szSess.Split(',');
            for (int i = 0; i < szParts.Length; i++)
                szParts[i] = long.Parse(szParts[i].Trim(), CultureInfo.InvariantCulture).ToString(CultureInfo.InvariantCulture);
            return string.Join(",", szParts);
        }
        protected void Page_Unload(object sender, EventArgs e)
        {
            if (odbcCon != null)
                odbcCon.Close();
        }
        /// <summary>
        /// The command is built on every request because event handlers that run after Page_Load
        /// use it.
        /// </summary>
        protected void Page_Load(object sender, EventArgs e)
        {
            cmd = new OdbcCommand("", GetOpenCon());

            if (!Page.IsPostBack)
            {
                lstPackagesFill();
                // The cookie holds four list indexes, e.g. "2,1,3,4" for package, seating, session
                // and section; each index is applied before the next fill, because every fill
                // reads the selection of the lists above it.
                if (Request.Cookies["O2CMTixSel"] != null)
                {
                    try
                    {
                        // Any missing part or bad number throws, and the empty catch leaves the
                        // lists restored only up to that point.
                        string[] szLastSel = Request.Cookies["O2CMTixSel"].Value.Split(new char[] { ',' });
                        int iSel = int.Parse(szLastSel[0]);
                        if (iSel < lstPackage.Items.Count)
                            lstPackage.SelectedIndex = iSel;
                        lstSeatingFill(sender, e);
                        iSel = int.Parse(szLastSel[1]);
                        if (iSel < lstSeating.Items.Count)
                            lstSeating.SelectedIndex = iSel;
                        lstSessionFill(sender, e);
                        iSel = int.Parse(szLastSel[2]);
                        if (iSel < lstSession.Items.Count)
                            lstSession.SelectedIndex = iSel;
                        lstSectionFill(sender, e);
                        iSel = int.Parse(szLastSel[3]);
                        if (iSel < lstSection.Items.Count)
                            lstSection.SelectedIndex = iSel;
                        lstCountFill(sender, e);
                    }
                    catch { }
                }
            }
            else
            {
                // On postback the section choice comes from the SectId hidden field rather than
                // the dropdown's own posted state.
                try { lstSection.SelectedIndex = int.Parse(SectId.Value); }
                catch { }
                // Saves the selections as posted, before any change handler runs, so the next
                // fresh load can restore them.
                Response.Cookies["O2CMTixSel"].Value =
                    lstPackage.SelectedIndex + "," + lstSeating.SelectedIndex + "," +
                    lstSession.SelectedIndex + "," + SectId.Value;
            }
        }
        /************************************************************************
        * lstPackagesFill()
        ************************************************************************/
        public void lstPackagesFill()
        {
            btnAddTix.Enabled = pnlReqInfo.Visible = pnlHotelInfo.Visible = false;

            // Only wsectno=0 rows define packages; unless the Manage cookie is exactly "1", rows
            // whose fPass has both the 0x2 and 0x8 bits set are left out.
            cmd.CommandText = "SELECT DISTINCT szpackage FROM dbtix where wsectno=0 ";
            if ("1" != Request.Cookies["Manage"].Value)
            {
                cmd.CommandText += "AND fPass&0xA!=0xA ";
            }
            cmd.CommandText += "ORDER BY wsort, szpackage, szsectid, wcost Desc";

            rs = cmd.ExecuteReader();

            lstPackage.Items.Clear();
            lstSeating.Items.Clear();
            lstSession.Items.Clear();
            lstSection.Items.Clear();
            // "-1" marks that no section is chosen.
            SectId.Value = "-1";
            lstCount.Items.Clear();

            // The placeholder at index 0 is why every later check uses SelectedIndex < 1.
            lstPackage.Items.Add("Select Package");
            while (rs.Read())
            {
                lstPackage.Items.Add(rs.GetString(0));
            }
            rs.Close();
            btnAddTix.Enabled = false;

            // Section and count changes also call the page's client-side OnSelChg script.
            lstSection.Attributes.Add("onchange", "OnSelChg()");
            lstCount.Attributes.Add("onchange", "OnSelChg()");
        }
        /************************************************************************
        * lstSeatingFill()
        ************************************************************************/
        public void lstSeatingFill(object sender, EventArgs e)
        {
            // Clearing happens before the guard, so returning to the placeholder still empties
            // every list below.
            lstSeating.Items.Clear();
            lstSession.Items.Clear();
            lstSection.Items.Clear();
            SectId.Value = "-1";
            lstCount.Items.Clear();
            lblPriceEa.Text = lblSubtotal.Text = "";

            if (lstPackage.SelectedIndex < 1)
                return;

            btnAddTix.Enabled = pnlReqInfo.Visible = pnlHotelInfo.Visible = false;

            cmd.CommandText = "SELECT DISTINCT szsectid FROM dbtix WHERE szpackage=? ";
            cmd.CommandText += "ORDER BY wsort, szpackage, szsectid, wcost DESC";
            // ODBC binds "?" markers by position, so the order of AddWithValue calls must match
            // the SQL; the "@" names are not used for matching.
            cmd.Parameters.Clear();
            cmd.Parameters.AddWithValue("@package", lstPackage.SelectedItem.Text);

            rs = cmd.ExecuteReader();

            lstSeating.Items.Add("Select Seating");
            while (rs.Read())
            {
                lstSeating.Items.Add(rs.GetString(0));
            }
            rs.Close();
            cmd.Parameters.Clear();
        }
        /************************************************************************
        * lstSessionFill()
        ************************************************************************/
        public void lstSessionFill(object sender, EventArgs e)
        {
            lstSession.Items.Clear();
            lstSection.Items.Clear();
            SectId.Value = "-1";
            lstCount.Items.Clear();
            lblPriceEa.Text = lblSubtotal.Text = "";

            if (lstSeating.SelectedIndex < 1 ||
                lstPackage.SelectedIndex < 1)
                return;

            // Maps heat ids below 255 to their notes, used to label single-session items.
            string[] sessList;
            sessList = new string[255];
            cmd.CommandText =
                "SELECT uidheat, sznotes FROM dbheat WHERE uidheat < " + 255;
            rs = cmd.ExecuteReader();
            while (rs.Read())
            {
                sessList[rs.GetInt64(0)] = rs.GetString(1);
            }
            rs.Close();

            pnlHotelInfo.Visible = pnlReqInfo.Visible = false;
            // The item value packs fPass, croom and fdbl as "fPass, croom, fdbl", which
            // lstSectionFill and AddTixInfo later split at the commas.
            cmd.CommandText =
                "SELECT DISTINCT szsession, concat(fPass,', ', croom,', ', fdbl) FROM dbtix ";
            cmd.CommandText +=
                "WHERE szsectid=? AND " +
                " szpackage=? ";
            cmd.CommandText += "ORDER BY wsort, szsession";
            cmd.Parameters.Clear();
            cmd.Parameters.AddWithValue("@sectid", lstSeating.SelectedItem.Text);
            cmd.Parameters.AddWithValue("@package", lstPackage.SelectedItem.Text);


            rs = cmd.ExecuteReader();

            lstSession.Items.Add("Select Session");
            string szSess;
            int i = 0;
            while (rs.Read())
            {
                ++i;
                szSess = rs.GetString(0);
                // Only a single session number gets a label, e.g. "12" with note "Finals" becomes
                // "12) Finals"; a list like "3,5", a non-number or an id outside 0–254 is left as
                // it is.
                if (szSess.IndexOf(',') < 0)
                {
                    try
                    {
                        szSess = szSess + ") " + sessList[int.Parse(szSess)];
                    }
                    catch { }
                }
                // Appending the running count makes each item's value differ even when two
                // sessions share fPass, croom and fdbl, e.g. "2, 3, 1  4".
                lstSession.Items.Add(new ListItem(szSess, rs.GetString(1) + "  " + i));
            }
            rs.Close();
            cmd.Parameters.Clear();
        }
        /************************************************************************
        * lstSectionFill()
        ************************************************************************/
        public void lstSectionFill(object sender, EventArgs e)
        {
            lstSection.Items.Clear();
            lstCount.Items.Clear();
            lblPriceEa.Text = lblSubtotal.Text = "";
            pnlHotelInfo.Visible = pnlReqInfo.Visible = false;

            if (lstSession.SelectedIndex < 1 ||
                lstSeating.SelectedIndex < 1 ||
                lstPackage.SelectedIndex < 1)
                return;

            string szSst = lstSession.SelectedValue;
            // For the value "2, 3, 1  4", iLead is 2 (fPass) and nHotel is 3 after the first comma
            // is cut off; int.Parse accepts the leading space.
            int iLead = int.Parse(szSst.Substring(0, szSst.IndexOf(",")));

            szSst = szSst.Substring(szSst.IndexOf(",") + 1);

            int nHotel = int.Parse(szSst.Substring(0, szSst.IndexOf(",")));

            if (nHotel > 0)
            {
                // MySQL DAYOFWEEK runs from 1 = Sunday to 7 = Saturday, so subtracting 1 gives the
                // weekday before the event starts, and the day count includes both ends.
                cmd.CommandText = "SELECT DAYOFWEEK(dstart)-1, DATEDIFF(dend,dstart)+1 from " +
                    "_pelvito.gdbevent WHERE szid=?";
                cmd.Parameters.Clear();
                cmd.Parameters.AddWithValue("@event", Global.szEvt());
                rs = cmd.ExecuteReader();
                if (rs.Read())
                {
                    string[] szDays;
                    int nDays = rs.GetInt32(1);
                    int iDay = (int)rs.GetInt64(0);
                    szDays = new string[nDays + 2];
                    // A result of 0 means the event starts on Sunday, so the day before is
                    // Saturday (7).
                    if (iDay == 0)
                        iDay = 7;
                    // Lists weekday names from the day before the start to the day after the end;
                    // a Friday–Sunday event gives Thursday, Friday, Saturday, Sunday, Monday.
                    for (int i = 0; i < (nDays + 2); i++)
                    {
                        switch (iDay)
                        {
                            case 1: szDays[i] = "Sunday"; break;
                            case 2: szDays[i] = "Monday"; break;
                            case 3: szDays[i] = "Tuesday"; break;
                            case 4: szDays[i] = "Wednesday"; break;
                            case 5: szDays[i] = "Thursday"; break;
                            case 6: szDays[i] = "Friday"; break;
                            case 7: szDays[i] = "Saturday"; break;
                            default: szDays[i] = "ERR"; break;
                        }
                        if (++iDay > 7)
                            iDay = 1;
                    }
                    rs.Close();
                    // Reads one character two places past the comma; for the remainder " 3, 1  4"
                    // that is '1' (fdbl), so only its first digit counts.
                    int nOcc = int.Parse(szSst.Substring(szSst.IndexOf(",") + 2, 1));

                    lblHotel.Text = "INCLUDES: " + nHotel + " hotel nights " +
                        (nOcc != 0 ? "Double" : "Single") + " occupancy starting:";
                    lstStartDay.Items.Clear();
                    // Only start days that leave room for every night are offered: 5 names and 2
                    // nights give 4 choices, and at least 1 is always offered.
                    int nOpt = szDays.Length - nHotel + 1;
                    if (nOpt < 1)
                        nOpt = 1;
                    for (int i = 0; i < nOpt; i++)
                    {
                        lstStartDay.Items.Add(szDays[i]);
                    }
                    lstStartDay.SelectedIndex = 0;
                    lblHotel.Visible = pnlHotelInfo.Visible = lstStartDay.Visible = true;
                }
            }
            string szSess = lstSession.SelectedItem.Text;
            // Cuts the label back to the session number, e.g. "12) Finals" becomes "12".
            if (szSess.IndexOf(')') > 0)
                        szSess = szSess.Substring(0,szSess.IndexOf(')')); 
            cmd.CommandText =
                "SELECT DISTINCT wsectno FROM dbtix WHERE " +
                " szsectid=? " +
                " AND szsession IN (" + SessionInList(szSess) + ") AND wsectno>0 ORDER BY wsectno";
            cmd.Parameters.Clear();
            cmd.Parameters.AddWithValue("@sectid", lstSeating.SelectedItem.Text);

            rs = cmd.ExecuteReader();
            lstSection.Items.Add("Select Section");
            while (rs.Read())
            {
                // Each section item carries the session's fPass as its value, which later acts as
                // a set of bit flags.
                lstSection.Items.Add(new ListItem(rs.GetString(0), iLead.ToString()));
            }
            rs.Close();
            cmd.Parameters.Clear();

        }
        /************************************************************************
        * lstCountFill()
        ************************************************************************/
        public void lstCountFill(object sender, EventArgs e)
        {
            // Kept so the count or competitor choice survives when the list is rebuilt.
            int iSel = lstCount.SelectedIndex;

            lstCount.Items.Clear();
            lblPriceEa.Text = lblSubtotal.Text = "";
            btnAddTix.Enabled = pnlReqInfo.Visible = false;

            if (lstSession.SelectedIndex < 1 ||
                lstSeating.SelectedIndex < 1 || lstPackage.SelectedIndex < 1 ||
                lstSection.SelectedIndex < 1)
                return;

            int iPrice = 0;
            string szReq = "";

            string szSess = lstSession.SelectedItem.Text;
            if (szSess.IndexOf(')') > 0)
                szSess = szSess.Substring(0, szSess.IndexOf(')'));
            // The price and the required-info prompt come from the row with wsectno=0 for this
            // seating, package and session.
            cmd.CommandText =
                "SELECT wcost, szReq FROM dbtix WHERE " +
                    "szsectid=? AND " +
                    "szpackage=? AND " +
                    "szsession =? AND wsectno=0 ";
            cmd.Parameters.Clear();
            cmd.Parameters.AddWithValue("@sectid", lstSeating.SelectedItem.Text);
            cmd.Parameters.AddWithValue("@package", lstPackage.SelectedItem.Text);
            cmd.Parameters.AddWithValue("@session", szSess);
            rs = cmd.ExecuteReader();
            if (rs.Read())
            {
                iPrice = rs.GetInt32(0);
                szReq = rs.GetString(1);
            }
            if (szReq.Length > 0)
            {
                lblReqInfo.Text = "Please Enter " + szReq + ": ";
                pnlReqInfo.Visible = true;
            }
            lblPriceEa.Text = "$" + iPrice + " Each";
            lblSubtotal.Text = "";
            rs.Close();
            cmd.Parameters.Clear();

            // Values above 1 are sold per named competitor; 0 or 1 is sold by seat count.
            int iSect = int.Parse(lstSection.SelectedValue);
            if (iSect > 1) // Section requires specific dancer
            {
                lstCount.Items.Add("Select Competitor");

                string szType = "";
                // 0x2 excludes type 'P' and 0x8 allows only 'P'; when both bits are set, 0x8 wins
                // because it is applied last.
                if ((iSect & 0x0002) != 0)
                    szType = " AND chType!='P' ";
                if ((iSect & 0x0008) != 0)
                    szType = " AND chType='P' ";

                int i;
                // The "(Non-Competitor)" item has value "0".
                if ((iSect & 4) != 0 || "1" == Request.Cookies["Manage"].Value)
                {
                    i = lstCount.Items.Count;
                    lstCount.Items.Add("(Non-Competitor)");
                    lstCount.Items[i].Value = "0";
                    if (("1" == Request.Cookies["Manage"].Value) && 
                        ((iSect & 0x000A) == 0x000A)) // manager can request pro on adults
                        szType = "";
                }

                // Dropping first means a temporary table left behind on this session's connection
                // cannot make the CREATE fail.
                cmd.CommandText = "DROP TEMPORARY TABLE IF EXISTS tmptbl";
                cmd.ExecuteNonQuery();
                cmd.CommandText = "CREATE TEMPORARY TABLE tmptbl (`lId` INTEGER UNSIGNED NOT NULL DEFAULT 0," +
                                                          "`szName`  VARCHAR(100) NOT NULL DEFAULT ''," +
                                                          "`chRes` CHAR(10) NOT NULL DEFAULT '  ', " +
                                                          "`ffee` INTEGER NOT NULL)";
                cmd.ExecuteNonQuery();
                // Gathers the leads and follows of entries owned by the account plus competitors
                // owned by it; UNION merges identical rows.
                cmd.CommandText = "INSERT INTO tmptbl (lId, szName,ffee) ";
                cmd.CommandText += "(select distinct lidlead, concat(szlast,', ', szfirst), ffees from dbentry, dbcomp " +
                                    "where leown=?" + szType + " AND lidno=lidlead order by szlast, szfirst) UNION ";
                cmd.CommandText += "(select distinct lidfollow, concat(szlast,', ', szfirst), ffees from dbentry, dbcomp " +
                                    "where leown=?" + szType + " AND lidno=lidfollow  order by szlast, szfirst) UNION ";
                cmd.CommandText += "(select distinct lidno, concat(szlast,', ', szfirst), ffees from dbcomp " +
                                    "where lcown=?" + szType + " order by szlast, szfirst)";
                // All three markers take the AcctID cookie, one per subquery.
                cmd.Parameters.Clear();
                cmd.Parameters.AddWithValue("@leadown", Request.Cookies["AcctID"].Value);
                cmd.Parameters.AddWithValue("@followown", Request.Cookies["AcctID"].Value);
                cmd.Parameters.AddWithValue("@compown", Request.Cookies["AcctID"].Value);
                cmd.ExecuteNonQuery();
                cmd.Parameters.Clear();

                // Marks anyone whose id appears between spaces in any sale's member list, the same
                // " id " form AddTixInfo writes.
                cmd.CommandText = "UPDATE tmptbl, dbsale SET chRes=' - Rsvd' WHERE INSTR(szmemblist,concat(' ',lid,' '))>0";
                cmd.ExecuteNonQuery();

                // Runs after the reserved marking, so anyone with a fee shows as paid even if also
                // reserved.
                cmd.CommandText = "UPDATE tmptbl SET chRes=' -Paid' WHERE ffee!=0";
                cmd.ExecuteNonQuery();

                // Sorting on the marker puts unmarked names first, then " - Rsvd", then " -Paid".
                cmd.CommandText = "SELECT lid, concat(szName, chRes) FROM tmptbl order by chRes, szName";
                rs = cmd.ExecuteReader();

                while (rs.Read())
                {
                    i = lstCount.Items.Count;
                    lstCount.Items.Add(rs.GetString(1));
                    lstCount.Items[i].Value = rs.GetInt64(0) + "";
                }
                rs.Close();

                cmd.CommandText = "DROP TEMPORARY TABLE IF EXISTS tmptbl";
                cmd.ExecuteNonQuery();

                // A competitor ticket is one unit, so the subtotal is the unit price.
                lblSubtotal.Text = "$" + iPrice;
            }
            else
            {
                lstCount.Items.Add("Select Count");

                // Takes the smallest availability across every listed session, since a booking
                // takes a seat in each; e.g. 10 and 4 seats give 4.
                cmd.CommandText = 
                    "SELECT min(cavail) FROM  dbtix WHERE fPass=0 " + 
                    "AND szsectid=? " +
                    "AND wsectno=? " +
                    "AND szsession IN (" + SessionInList(szSess) + ")";
                cmd.Parameters.Clear();
                cmd.Parameters.AddWithValue("@sectid", lstSeating.SelectedItem.Text);
                cmd.Parameters.AddWithValue("@sectno", lstSection.SelectedItem.Text);
                rs = cmd.ExecuteReader();
                if (rs.Read())
                {
                    int nAvail = (int)rs.GetInt64(0);
                    // Offers counts 1 up to the available seats, at most 50; zero or fewer
                    // available leaves only the placeholder.
                    for (int i = 1; (i <= nAvail) && (i < 51); i++)
                    {
                        lstCount.Items.Add(i + "");
                    }
                }
            }
            // The placeholder's value stores the unit price, which lstCountSelected and AddTixInfo
            // read back.
            lstCount.Items[0].Value = iPrice + "";
            rs.Close();
            cmd.Parameters.Clear();

            // The old choice is restored only if it still fits the rebuilt list.
            if (iSel < lstCount.Items.Count)
                lstCount.SelectedIndex = iSel;
        }
        /************************************************************************
        * lstCountSelected()
        ************************************************************************/
        public void lstCountSelected(object sender, EventArgs e)
        {
            if (lstCount.SelectedIndex < 1)
                return;
            int iSect = int.Parse(lstSection.SelectedValue);
            int iPrice = int.Parse(lstCount.Items[0].Value);
            if (iSect > 1)
            {
                lblSubtotal.Text = "$" + (iPrice);
            }
            else
            {
                // For count lists the index equals the count, so index 3 at 25 gives $75.
                lblSubtotal.Text = "$" + (lstCount.SelectedIndex * iPrice);
            }
            if (lstCount.SelectedIndex > 0)
                btnAddTix.Enabled = true;
         }
        /************************************************************************
        * AddTixInfo()
        ************************************************************************/
        public void AddTixInfo(object sender, EventArgs e)
        {
            if (lstSeating.SelectedIndex < 1 || 
                lstSession.SelectedIndex < 1 || 
                lstSection.SelectedIndex < 1 ||
                lstCount.SelectedIndex < 1)
                return;

            string szPack = lstPackage.SelectedItem.Text;
            string szSeat = lstSeating.SelectedItem.Text;
            string szSect = lstSection.SelectedItem.Text;
            string szSess = lstSession.SelectedItem.Text;
            string szMembs = "";
            int iCount;
            // Index 0, the day before the event, is stored as 1.
            int iStart = lstStartDay.SelectedIndex + 1;

            if (szSess.IndexOf(')') > 0)
                        szSess = szSess.Substring(0,szSess.IndexOf(')')); 
            
            string szSst = lstSession.SelectedValue;
            szSst = szSst.Substring(szSst.IndexOf(",") + 1);
            // Parses hotel nights and occupancy from the session value the same way lstSectionFill
            // does.
            int iHotel = int.Parse(szSst.Substring(0, szSst.IndexOf(",")));
            int nOcc = int.Parse(szSst.Substring(szSst.IndexOf(",") + 2, 1));

            if (int.Parse(lstSection.SelectedValue) > 1)
            {
                // The competitor id is wrapped in spaces so the reserved-marking search in
                // lstCountFill can find it.
                szMembs = " " + lstCount.SelectedValue + " ";
                iCount = 1;
            }
            else
            {
                iCount = lstCount.SelectedIndex;
            }
            // The unit price comes from the count list's placeholder value, set by lstCountFill.
            int iTotal = int.Parse(lstCount.Items[0].Value) * iCount;
            string szNote = "";
            if (pnlReqInfo.Visible)
            {
                szNote = edReqInfo.Text;
            }
            // Takes seats in every session of the ticket; any failure here is shown as a shortage
            // and stops the method before a sale row is added.
            cmd.CommandText =
                "UPDATE dbtix SET cAvail=cAvail-" + iCount +
                " WHERE szsectid=? AND wsectno=? " +
                "AND szsession IN (" + SessionInList(szSess) + ")";
            cmd.Parameters.Clear();
            cmd.Parameters.AddWithValue("@sectid", szSeat);
            cmd.Parameters.AddWithValue("@sectno", szSect);
            try
            {
                cmd.ExecuteNonQuery();
            }
            catch 
            {
                szMsg.Value="Not enough seats available for this reservation. Please try fewer seats, or a different section";
                return;
            }

            // The thirteen "?" markers are bound by position, so the AddWithValue calls below must
            // stay in column order.
            cmd.CommandText =
                "INSERT INTO dbsale (dstamp,lsown,szsectid,szpackage,wsectno,szsession," +
                "cseats,wsubtotal,wpmtdue,szmemblist,croom,fdbl,iroom, sznote) VALUES " +
                "(CurDate(),?,?,?,?,?,?,?,?,?,?,?,?,?)";
            cmd.Parameters.Clear();
            cmd.Parameters.AddWithValue("@own", Request.Cookies["AcctID"].Value);
            cmd.Parameters.AddWithValue("@sectid", szSeat);
            cmd.Parameters.AddWithValue("@package", szPack);
            cmd.Parameters.AddWithValue("@sectno", szSect);
            cmd.Parameters.AddWithValue("@session", szSess);
            cmd.Parameters.AddWithValue("@seats", iCount.ToString());
            cmd.Parameters.AddWithValue("@subtotal", iTotal.ToString());
            cmd.Parameters.AddWithValue("@due", iTotal.ToString());
            cmd.Parameters.AddWithValue("@members", szMembs);
            cmd.Parameters.AddWithValue("@room", iHotel.ToString());
            cmd.Parameters.AddWithValue("@double", nOcc.ToString());
            cmd.Parameters.AddWithValue("@startday", iStart.ToString());
            // Single quotes in the note are replaced with backticks before it is stored.
            cmd.Parameters.AddWithValue("@note", szNote.Replace("'","`"));
            cmd.ExecuteNonQuery();
            cmd.Parameters.Clear();

            // Tells the page's client side that the booking was saved.
            fPostBack.Value = "1";
        }
    }
}
