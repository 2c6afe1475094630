/*
 * Builds an HTML accounting report for one account, or for one competitor of that account when the
 * query string carries lidComp, and writes it straight to the response. Page_Load drives
 * everything. It opens four ODBC commands on the one connection that GetOpenCon keeps, reads the
 * event row and then the account row. It appends a financial summary, ticket and hotel lists, a
 * per-competitor cost table and per-person entry listings to one string, which is written at the
 * end. The helpers getAge, checkAge and sumErr run their own queries on cmd3 and cmd4 and depend
 * on fields that Page_Load sets before calling them. Page_Unload closes the connection after the
 * page is done.
 */
using System;
using System.Data.Odbc;
using System.Web;
using System.Linq;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;

namespace Onsite_Server.Register
{
    /// <summary>
    /// Page whose whole output is produced by Response.Write in Page_Load; the connection, the
    /// commands and the event settings are kept in fields so the helper methods can share them.
    /// </summary>
    public class acctreport : System.Web.UI.Page
    {
        /// <summary>
        /// Never changed in the code shown, so per-person entry listings and page breaks are always
        /// produced.
        /// </summary>
        private bool fListEntries = true;
        /// <summary>
        /// Set to the account's balance (costs minus discounts minus payments), and only when the
        /// whole account is reported.
        /// </summary>
        private int wPmtDue;
        /// <summary>
        /// Competitor filter taken from the query string; 0 means the whole account is reported.
        /// </summary>
        private uint lidComp = 0;
        private string EventID = "";
        /// <summary>
        /// cMaxSkl and m_endYear come from the event row; cMaxSkl of 0 turns off the skill-level
        /// check in sumErr, and m_endYear is the year getAge measures ages against.
        /// </summary>
        private int m_endMonth, m_endYear, cMaxSkl;
        /// <summary>
        /// HTML fragments concatenated into the report: szH1 to szH3 and szBS open styled spans,
        /// szTE closes a span with a line break, szHE closes a span without one, and szPg forces a
        /// printed page break.
        /// </summary>
        private string szH1 = "<span style='FONT-WEIGHT:bold; FONT-SIZE:16pt; FONT-FAMILY:Times,Georgia,serif;'>";
        private string szH2 = "<span style='FONT-WEIGHT:bold; FONT-SIZE:12pt; FONT-FAMILY:Times,Georgia,serif;'>";
        private string szH3 = "<span style='FONT-WEIGHT:bold; FONT-SIZE:12pt; FONT-FAMILY:Helvetica,Arial,sans-serif; TEXT-DECORATION: underline'>";
        private string szBS = "<span style='FONT-SIZE:10pt; FONT-FAMILY:Helvetica,Arial,sans-serif;'>";
        private string szTE = "</span><br>\n";
        private string szHE = "</span>";
        private string szTab = "&nbsp;&nbsp;&nbsp;&nbsp;&nbsp;";
        private string szLE = "<br>\n";
        private string szPg = "<div style='page-break-before: always'>&nbsp</div>";
        /// <summary>
        /// Default currency prefix, replaced by the event's currency once the event row is read.
        /// </summary>
        private string szCrncy = "$";
        /// <summary>
        /// Four commands on one connection so that nested loops never reuse a command whose reader
        /// is still open: cmd runs the outer queries, cmd2 the per-competitor ones, cmd3 getAge and
        /// the event lists, cmd4 checkAge, sumErr and partner names.
        /// </summary>
        private OdbcCommand cmd;
        private OdbcCommand cmd2;
        private OdbcCommand cmd3;
        private OdbcCommand cmd4;
        private OdbcDataReader rs;
        OdbcConnection odbcCon;
        //--------------------------------------
        // GetOpenCon
        //--------------------------------------
        private OdbcConnection GetOpenCon()
        {
            // Reuses the cached connection while it is open; otherwise any stale connection is
            // closed and a new one is made and opened.
            if (odbcCon == null || odbcCon.State != System.Data.ConnectionState.Open)
            {
                if (odbcCon != null)
                    odbcCon.Close();

                odbcCon = Global.conEvent();
                try
                {
                    odbcCon.Open();
                }
                catch
                {
                    // Response.Redirect with a single argument ends the request, so a failed open
                    // never returns an unopened connection to the caller.
                    Response.Redirect("../default.aspx");
                }
            }
            return odbcCon;
        }


        /// <summary>
        /// Closes the shared connection after the page has run, whichever path Page_Load took.
        /// </summary>
        protected void Page_Unload(Object sender, EventArgs e)
        {
            if (odbcCon != null)
                odbcCon.Close();
        }

        /// <summary>
        /// Top 8 bits of a heat id, e.g. 0x12345678 gives 0x12.
        /// </summary>
        public uint bDiv(uint hid)
        {
            return hid >> 24;
        }
        /// <summary>
        /// Bits 16 to 23 of a heat id, e.g. 0x12345678 gives 0x34; checkAge uses this value as the
        /// bid key into mpbid_age.
        /// </summary>
        public uint bAge(uint hid)
        {
            return (hid >> 16) & 255;
        }
        /// <summary>
        /// Returns an empty string for every hid.
        /// </summary>
        public string GetStyle(uint hid)
        {
            return "";
        }

        /// <summary>
        /// Returns "CHECK AGE REQ." when a known age falls outside the age range stored for the
        /// heat; fGents selects which flag bit excuses the check. Uses cmd4, so Page_Load must have
        /// created it first.
        /// </summary>
        public string checkAge(int membAge, bool fGents, uint hid)
        {
            OdbcDataReader rsAge;
            string szErr = "";

            uint sty = bDiv(hid);
            // With fGents true, bit 0x08000000 set skips the check; with fGents false, bit
            // 0x10000000 set skips it.
            if ((((hid & 0x10000000) != 0) && !fGents) || (((hid & 0x08000000) != 0) && fGents))
                return "";

            cmd4.CommandText = "SELECT wmin, wmax FROM mpbid_age WHERE bid=" + bAge(hid);
            // Ages of 0 (no birth date or not type 'A', see getAge) and ages of 100 or more are
            // not checked and give an empty result.
            if ((membAge > 0) && (membAge < 100))
            {
                rsAge = cmd4.ExecuteReader(System.Data.CommandBehavior.SingleRow);
                if (rsAge.Read())
                {
                    long wMin = rsAge.GetInt64(0);
                    long wMax = rsAge.GetInt64(1);
                    // E.g. with a stored range of 18 to 35, age 40 or age 16 gives the warning and
                    // age 25 gives none.
                    if ((membAge > wMax) || (membAge < wMin))
                        szErr = "CHECK AGE REQ.";
                }
                rsAge.Close();
            }
            return szErr;
        }

        // --------------------------------------
        // Return a string of error messages about skill level exceedances
        // --------------------------------------
        public string sumErr(uint lidNo)
        {
            string szErrs = "";
            //checking member max skill sums
            if (cMaxSkl > 0)
            {
                cmd4.CommandText = "SELECT uidht&0x00FF0070, count(distinct(uidht&0x00FFFF70)), uidht FROM dbentry WHERE (fExcept&0x200 = 0) AND (" +
                   "lidlead=" + lidNo + " OR lidfollow=" + lidNo + ")  " +
                   "GROUP BY uidht&0x00FF0070";
                OdbcDataReader rs = cmd4.ExecuteReader();
                while (rs.Read())
                {
                    if (rs.GetInt64(1) > cMaxSkl)
                    {
                        // The first group that exceeds the limit writes the heading and later ones
                        // add a comma first, e.g. cMaxSkl 2 with counts of 3 and 4 gives "Exceeded
                        // 2 skill levels for: " followed by two GetStyle texts joined by ", ".
                        if (szErrs != "")
                            szErrs += ", ";
                        else
                            szErrs = "Exceeded " + cMaxSkl + " skill levels for: ";
                        uint hid = (uint)rs.GetInt64(2);
                        szErrs += GetStyle(hid);
                    }
                }
                rs.Close();
            }
            return szErrs;
        }
        // --------------------------------------
        // getAge(int idno)
        //	return the age of idno in the event's year (0 unless chType is 'A')
        // --------------------------------------
        public int getAge(uint idno)
        {

            cmd3.CommandText = "SELECT if(chType!='A',0, " + m_endYear + "-YEAR(dbirthdate)) FROM dbcomp WHERE lidno=" + idno;
            int iAge;
            // A missing row or a NULL becomes "" and fails to parse, so TryParse leaves iAge at 0.
            int.TryParse("" + cmd3.ExecuteScalar(), out iAge);
            return iAge;
        }
        //--------------------------------------
        // Page Load
        //--------------------------------------
        protected void Page_Load(object sender, EventArgs e)
        {
            string mail = Request.QueryString["mail"];

            // All four commands share the connection from GetOpenCon; the first call opens it and
            // the later calls reuse it.
            cmd = new OdbcCommand("", GetOpenCon());
            cmd2 = new OdbcCommand("", GetOpenCon());
            cmd3 = new OdbcCommand("", GetOpenCon());
            cmd4 = new OdbcCommand("", GetOpenCon());

            string name = "";
            string szTitle = "";

            string szEmail = "";
            string szMail = "";
            bool fPrice = true;
            bool singleComp = false;
            int wDiscount = 0, wDiscPct = 0, wAcctDisc = 0, wTix = 0, wRegFee=0;

            EventID = Request.Cookies["EventID"].Value ?? "";
            // Prefixing "0" lets an empty cookie value parse as 0, and "123" parses as "0123",
            // which is 123.
            uint lidAcct = uint.Parse("0" + Request.Cookies["AcctID"].Value);
            // When true, the report shows competitor numbers, session, heat and time with a '*'
            // mark where the time changed, orders events by wcurord, and prints the time-change
            // note.
            bool fAllowEventChg = Global.fLock();
            lidComp = 0;
            if (Request.QueryString["lidComp"] != null)
            {
                // Any lidComp value in the query string switches the report to single-competitor
                // mode, even one that parses to 0.
                singleComp = true;
                lidComp = uint.Parse("0" + Request.QueryString["lidComp"]);
            }

            DateTime d;

            //--------------------------
            // Fetch info about this event
            //--------------------------
            d = DateTime.Now;

            cmd.CommandText = "SELECT cMaxSkl, szTitle, szCurrency, YEAR(dstart), MONTH(dstart), DAYOFMONTH(dstart), szEmail FROM _pelvito.gdbevent WHERE szid=?";
            // The event id is the only value in this page bound as a parameter; the parameters are
            // cleared afterward because cmd is reused for unparameterised queries.
            cmd.Parameters.AddWithValue("@szid", EventID);
            rs = cmd.ExecuteReader();
            if (rs.Read())
            {
                cMaxSkl = rs.GetInt32(0);
                szTitle = rs.GetString(1);
                szCrncy = rs.GetString(2);
                // d is the event's start date; hotel arrival and departure dates are calculated as
                // offsets from it.
                d = new DateTime(rs.GetInt32(3), rs.GetInt32(4), rs.GetInt32(5));
                string szEmail2 = rs.GetString(6);
                m_endYear = rs.GetInt32(3);
                m_endMonth = rs.GetInt32(4);
            }
            rs.Close();
            cmd.Parameters.Clear();

            if ((Request.Cookies["ShowPrice"] != null) && (Request.Cookies["ShowPrice"].Value == "0"))
                fPrice = false;

            //-----------------------
            // Start report
            //------------------------
            cmd.CommandText = "SELECT szfirst, szlast, szaddress, szcity, szstate, szzip, szphone, szemail, szstudioName,wdiscount " +
                              "FROM dbacct where lacctid =" + lidAcct;
            rs = cmd.ExecuteReader();
            // The HTML head, title and body tag are written only when the account row exists;
            // otherwise the response carries just the closing BODY and HTML tags.
            if (rs.Read())
            {
                Response.Write("<!DOCTYPE html PUBLIC '-//W3C//DTD XHTML 1.0 Transitional//EN' 'http://www.w3.org/TR/xhtml1/DTD/xhtml1-transitional.dtd'>\n");
                Response.Write("<HTML>\n");
                Response.Write("<HEAD>\n");

                name = szTitle + " Accounting for: " + rs.GetString(1) + ", " + rs.GetString(0) + " (" + lidAcct + ")" +
                    " School:" + rs.GetString(8);
                Response.Write("<title>" + Server.HtmlEncode(name) + "</title>\n");
                Response.Write("<link rel='stylesheet' href='compdb.css'>\n");
                Response.Write("</HEAD>\n");
                Response.Write("<BODY class=t1n>\n");

                Response.Write(szH1 + "Account:" + Server.HtmlEncode(rs.GetString(1)) + ", " + Server.HtmlEncode(rs.GetString(0)) + " (" + lidAcct + ")" + szTE);

                szMail += "<br>" + szH2 + "Contact Information: " + szTE;
                szMail += szBS + szTab + Server.HtmlEncode(rs.GetString(2)) + szTE;
                szMail += szBS + szTab + Server.HtmlEncode(rs.GetString(3)) + "," + Server.HtmlEncode(rs.GetString(4)) + "," + Server.HtmlEncode(rs.GetString(5)) + szTE;
                szEmail = rs.GetString(7);
                szMail += szBS + szTab + "Phone: " + Server.HtmlEncode(rs.GetString(6)) + " Email: " + Server.HtmlEncode(szEmail) + szTE;
                szMail += szBS + szTab + "Studio: " + Server.HtmlEncode(rs.GetString(8)) + szTE;
                // Account discount percentage; it only decides the label of the account discount
                // line, while the amount itself comes from Global.CalcAcctDisc.
                wDiscPct = (int)rs.GetInt64(9);
                rs.Close();

                //--------------------------------------
                // Calc Financial summary
                //---------------------------------------
                if (fPrice || !singleComp)
                {
                    cmd.CommandText = "SELECT FLOOR(SUM(weventfee)), count(*) FROM dbentry WHERE leown=" + lidAcct;
                    if (lidComp != 0)
                        cmd.CommandText += " AND (lidlead=" + lidComp + " OR lidfollow=" + lidComp + ")";
                    rs = cmd.ExecuteReader();
                    int wEvtFees = 0;
                    // SUM over no rows gives NULL, so the total is parsed only when the count
                    // column is above 0 and otherwise stays 0.
                    if (rs.Read() && (rs.GetInt32(1) > 0))
                        wEvtFees = int.Parse(rs.GetValue(0).ToString());
                    rs.Close();

                    cmd.CommandText = "SELECT FLOOR(SUM(wsubtotal)), count(*) FROM dbsale WHERE lsown=" + lidAcct;
                    if (lidComp != 0)
                        cmd.CommandText += " AND INSTR(szmemblist,' " + lidComp + " ')";
                    rs = cmd.ExecuteReader();
                    wTix = 0;
                    if (rs.Read() && (rs.GetInt32(1) > 0))
                        wTix = int.Parse(rs.GetValue(0).ToString());
                    rs.Close();

                    cmd.CommandText = "SELECT sum(wRegFee) FROM dbComp WHERE lcown=" + lidAcct;
                    if (lidComp != 0)
                        cmd.CommandText += " AND lidno=" + lidComp;
                    Object obj = cmd.ExecuteScalar();
                    wRegFee = 0;
                    // ExecuteScalar returns DBNull when no competitor row matches, and the fee
                    // then stays 0.
                    if (System.DBNull.Value != obj)
                        wRegFee = Convert.ToInt32(obj);

                    // Package discount is computed for the competitor filter, with 0 meaning the
                    // whole account; the account discount only applies when the whole account is
                    // reported.
                    wDiscount = Global.CalcPkgDisc((int)lidComp, lidAcct, cmd.Connection);

                    wAcctDisc = 0;
                    if (lidComp == 0)
                        wAcctDisc = Global.CalcAcctDisc(lidAcct, cmd.Connection);

                    szMail += "<br><table cellpadding=1 cellspacing=1 >";
                    szMail += "<tr> <td colspan=4>" + szH2 + "Financial Summary:" + szHE + "</td></tr>";
                    szMail += "<tr> <td width=30px></td> <td width=30px></td> <td>Ticket Purchase Total:</td><td align=right width=70px>" + szCrncy + wTix + "</td></tr>";
                    szMail += "<tr> <td></td> <td></td> <td>Entry Fees Total:</td><td align=right>" + szCrncy + wEvtFees + "</td></tr>";
                    szMail += "<tr> <td></td> <td></td> <td>Registration Fees Total:</td><td align=right>" + szCrncy + wRegFee + "</td></tr>";
                    szMail += "<tr> <td></td> <td colspan=2><b>Total costs:</b></td><td align=right>" + szCrncy + (wEvtFees + wTix + wRegFee) + szLE + "</td></tr>";
                    szMail += "<tr> <td></td> <td></td> <td>Package Discounts Applied:</td><td align=right> -" + szCrncy + wDiscount + "</td></tr>";
                    // A positive percentage labels the account discount with that percentage;
                    // otherwise a non-zero amount is shown as an online entry discount.
                    if (wDiscPct > 0)
                        szMail += "<tr> <td></td> <td></td> <td>Account Discount Applied (" + wDiscPct + "%):</td><td align=right> -" + szCrncy + wAcctDisc + "</td></tr>";
                    else  if (wAcctDisc > 0)
                        szMail += "<tr> <td></td> <td></td> <td>Online Entry Discount:</td><td align=right> -" + szCrncy + wAcctDisc + "</td></tr>";

                      // Folds the account discount into the package discount so that the totals
                      // below subtract both. E.g. fees 100, tickets 50 and registration 20 cost
                      // 170; a package discount of 10 plus an account discount of 15 gives total
                      // discounts of 25 and an account total of 145.
                      wDiscount += wAcctDisc;
                    szMail += "<tr> <td></td> <td colspan=2><b>Total Discounts:</b></td><td align=right> -" + szCrncy + wDiscount + szLE + "</td></tr>";
                    szMail += "<tr> <td></td> <td colspan=2><b>Account Total:</b></td><td align=right> " + szCrncy + (wEvtFees + wTix + wRegFee - wDiscount) + "</td></tr>";
                    int wPmt = 0;
                    // Payments belong to the whole account, so they and the balance are left out
                    // of single-competitor reports.
                    if (!singleComp)
                    {
                        cmd.CommandText = "Select cast(concat(DATE_FORMAT(drecieved,'%b %D, %Y'),' '," +
                            "szdesc,' " + szCrncy + "',wamount,'.00') as char), wamount " +
                            " from dbpayment where lpown=" + lidAcct;
                        rs = cmd.ExecuteReader();
                        if (rs.HasRows)
                            szMail += "<tr><td></td><td colspan=2><b>Payments received:</b> </td></tr>";
                        while (rs.Read())
                        {
                            szMail += "<tr><td></td><td></td><td>" + rs.GetString(0) + "</td></tr>";
                            wPmt += (int)rs.GetInt64(1);
                        }
                        rs.Close();
                        szMail += "<tr><td></td><td colspan=2> <b>Payments Total:</td><td align=right>" + szCrncy + wPmt + "</b></td></tr>";
                        // Continuing the example, payments of 100 leave 45 due, while payments of
                        // 200 give wDue of -55, shown as a refund of 55.
                        int wDue = wPmtDue = wEvtFees + wTix + wRegFee - wDiscount - wPmt;
                        if (wDue < 0)
                            szMail += "<tr><td></td><td colspan=2><b>Refund:</b></td><td align=right>" + szCrncy + (-wDue) + "</td></tr>";
                        else  if (wDue >= 0)
                            szMail += "<tr><td></td><td colspan=2><b>Amount Due:</b></td><td align=right>" + szCrncy + (wDue) + "</td></tr>";
                    }

                    szMail += "</table>";

                    //----------------------------
                    // Non-competitor tickets
                    //----------------------------
                    cmd.CommandText = "SELECT cast(concat(cSeats,' ', cast(concat(szsectid,' ',wsectno,' ',szpackage) as char),' Ses: ',szsession,' " + szCrncy +
                        "',wsubtotal,'.00 - ',sznote, DATE_FORMAT(dstamp,' (%c//%e) ')) as char), wsubtotal, szmemblist, saleid ";
                    cmd.CommandText += "FROM dbsale WHERE lsown=" + lidAcct + " ";
                    if (lidComp != 0)
                        cmd.CommandText += " AND INSTR(szmemblist,' " + lidComp + " ')";
                    cmd.CommandText += "ORDER BY length(szmemblist), dstamp";
                    rs = cmd.ExecuteReader();
                    if (rs.HasRows)
                    {
                        szMail += "<br>" + szH2 + "Non-Competitor Tickets Ordered:" + szTE;
                        while (rs.Read())
                        {
                            int membNo;
                            // "0" plus the trimmed list parses to 0 for a list of just "0", which
                            // is printed; " 12 " parses to 12 and a list like " 12 34 " fails to
                            // parse, so neither is printed.
                            if (int.TryParse("0" + rs.GetString(2).Trim(), out membNo) && membNo == 0)
                                szMail += szBS + szTab + rs.GetString(0) + szTE;
                        }
                    }
                    rs.Close();

                    //----------------------------
                    // Non-competitor hotel packages
                    //----------------------------
                    if (lidComp == 0)
                    {
                        cmd.CommandText = "SELECT croom, iroom, wsubtotal, sznote, fdbl ";
                        cmd.CommandText += "FROM dbsale WHERE lsown=" + lidAcct + " AND croom >0 AND szmemblist=' 0 '";
                        rs = cmd.ExecuteReader();
                        if (rs.HasRows)
                        {
                            szMail += "<br>" + szH2 + "Non-Competitor Packages w/Hotel:" + szTE;
                            szMail += "<table><tr><td>NAME/NOTE</td><td width=100px>Arrive</td><td width=100px>Depart</td><td width=70px>Cost</td><tr>";
                            while (rs.Read())
                            {
                                string szStart = "--";
                                string szEnd = "--";
                                string szDbl = "";
                                if (rs.GetInt64(4) != 0)
                                    szDbl = "(Double)";
                                int cNights = (int)rs.GetInt64(0);
                                DateTime d1 = d;
                                // Arrival is the event start plus iroom minus 2 days, and
                                // departure is arrival plus croom nights; e.g. iroom 1 and croom 3
                                // give arrival one day before the start and departure two days
                                // after it.
                                d1 = d1.AddDays((int)rs.GetInt64(1) - 2);
                                szStart = d1.ToShortDateString();
                                // Keeps the short date text up to its last '/', so a
                                // month/day/year string is cut to month/day.
                                szStart = szStart.Substring(0, szStart.LastIndexOf('/'));
                                d1 = d1.AddDays(cNights);
                                szEnd = d1.ToShortDateString();
                                szEnd = szEnd.Substring(0, szEnd.LastIndexOf('/'));
                                szMail += "<tr><td>" + rs.GetString(3) + " " + szDbl + "</td><td>" + szStart + "</td><td>" + szEnd +
                                    "</td><td>" + szCrncy + rs.GetInt64(2) + "</td><tr>";
                            }
                            szMail += "</Table>";
                        }
                        rs.Close();
                    }

                    //--------------------------------------------
                    // Competitor list
                    //--------------------------------------------
                    cmd.CommandText = "SELECT distinct concat(szfirst,' ', szlast), lidno, wcompno, wregfee, szSchool, chtype ";
                    if (lidComp != 0)
                        cmd.CommandText += "FROM dbcomp, dbentry WHERE lidno=" + lidComp + " AND lcown=" + lidAcct + " ";
                    else
                        cmd.CommandText += "FROM dbcomp, dbentry WHERE lcown=" + lidAcct + " OR (leown=" + lidAcct + " AND (lidlead=lidno OR lidfollow=lidno) AND uidht >" + 0x00FFFFFF +") ";

                    cmd.CommandText += " ORDER BY chType, szlast, szfirst";
                    rs = cmd.ExecuteReader();
                   if (rs.HasRows)
                        {
                        szMail += "<br>" + szH2 + "Competitor Summary:" + szTE;

                        szMail += "<table><tr><td width=180px>NAME</td><td width=70px>Arrive</td><td width=70px>Depart</td><td width=70px align=right>Reg Fee</td><td width=70px align=right>Packages</td><td width=70px align=center># Entries</td><td width=70px align=right>Entries</td><td width=70px align=right>Total Cost</td><tr>";
                        while (rs.Read())
                        {
                            int hotelStart, hotelEnd;
                            DateTime d1;
                            int Tix = 0;
                            string szRegFee = szCrncy + rs.GetInt32(3);
                            string szStart = "--";
                            string szEnd = "--";
                            string szTicket = "--";
                            uint lidNo = (uint)rs.GetInt64(1);

                            cmd2.CommandText = "SELECT count(*) FROM dbentry WHERE leown=" + lidAcct +
                                " AND (lidlead=" + lidNo + " OR lidfollow=" + lidNo + ")";

                            // Counts the competitor's entries made by this account, whether the
                            // competitor leads or follows.
                            uint cEntries = (uint)int.Parse(cmd2.ExecuteScalar().ToString());

                            cmd2.CommandText = "SELECT sum(croom), min(iroom), sum(wsubtotal) ";
                            // Sums the rooms, earliest room day and subtotals of every sale of
                            // this account that names the competitor.
                            cmd2.CommandText += "FROM dbsale WHERE lsown=" + lidAcct + " AND INSTR(szMembList,' " + lidNo + " ')>0";
                            OdbcDataReader rsSaleP = cmd2.ExecuteReader();
                            if (rsSaleP.Read())
                            {
                                // Prefixing "0" makes a NULL sum (no sales) parse as 0.
                                int x = int.Parse("0" + rsSaleP.GetValue(2).ToString());
                                Tix += x;
                                szTicket = szCrncy + x;

                                hotelEnd = int.Parse("0" + rsSaleP.GetValue(0).ToString());

                                // Dates are computed only when some room was booked; otherwise
                                // Arrive and Depart stay "--".
                                if (hotelEnd > 0)
                                {
                                    hotelStart = int.Parse("0" + rsSaleP.GetValue(1).ToString());
                                    d1 = d;
                                    d1 = d1.AddDays(hotelStart - 2);
                                    szStart = d1.ToShortDateString();
                                    szStart = szStart.Substring(0, szStart.LastIndexOf('/'));
                                    d1 = d1.AddDays(hotelEnd);
                                    szEnd = d1.ToShortDateString();
                                    szEnd = szEnd.Substring(0, szEnd.LastIndexOf('/'));
                                }
                            }
                            rsSaleP.Close();

                            // Sums only the part of each entry fee above its fee due. For type 'P'
                            // in whole-account view, only lead entries whose top five uidht bits
                            // equal 0x20000000 count; otherwise lead entries and follow entries
                            // with bit 0x40000000 clear are counted.
                            cmd2.CommandText = "SELECT sum(if(weventfee>wfeedue,weventfee-wfeedue,0)) FROM dbentry WHERE (lidlead=" + lidNo;
                            if ((lidComp == 0) && (rs.GetChar(5) == 'P'))
                                cmd2.CommandText += " AND (uidht&" + 0xF8000000 + ")=" + 0x20000000 + " )";  // partnerships
                            else
                                cmd2.CommandText += " OR (lidfollow=" + lidNo + " AND uidht&" + 0x40000000 + "=0 ))";
                            cmd2.CommandText += " AND leown=" + lidAcct + " and uidht>" + 0x00FFFFFF;

                            int wFee = 0;
                            OdbcDataReader rs2 = cmd2.ExecuteReader();
                            if (rs2.Read() && !rs2.IsDBNull(0))
                            {
                                wFee = int.Parse("0" + rs2.GetValue(0).ToString());
                                Tix += wFee;
                            }
                            rs2.Close();
                            // The Total Cost column is packages plus entry fees (Tix); the
                            // registration fee shown in its own column is not added to it.
                            szMail += "<tr><td>" + rs.GetString(0) + "</td><td>" + szStart + "</td><td>" +
                                szEnd + "</td><td align=right>" + szRegFee + "</td><td align=right>" + szTicket +
                                "</td><td align=center>" + cEntries + "</td><td align=right>" + szCrncy + wFee +
                                "</td><td align=right>" + szCrncy + Tix + "</td><tr>";
                        }

                        szMail += "</Table><br>";
                    }

                    rs.Close();
                }
                else
                    szMail += "<br>";

                //------------------------
                // Register people
                //------------------------
                cmd.CommandText = "SELECT distinct concat(szfirst,' ', szlast), lidno, wcompno, wRegFee, szSchool, chType ";
                if (lidComp != 0)
                    cmd.CommandText += "FROM dbcomp, dbentry WHERE lcown=" + lidAcct + " AND lidno=" + lidComp +
                        " AND leown=" + lidAcct + " AND (lidlead=lidno OR lidfollow=lidno) AND uidht >" + 0x00FFFFFF + " ";
                else
                    cmd.CommandText += "FROM dbcomp, dbentry WHERE  lcown=" + lidAcct + " OR (leown=" + lidAcct +
                        " AND (lidlead=lidno OR lidfollow=lidno) AND uidht >" + 0x00FFFFFF +") ";

                cmd.CommandText += " ORDER BY chType, szlast, szfirst";
                rs = cmd.ExecuteReader();

                while (rs.Read())
                {
                    // wRegFee is reused here as the current person's registration fee, after its
                    // use in the financial summary.
                    wRegFee = rs.GetInt32(3);
                    // A forced page break before each person, left out in single-competitor mode.
                    if (fListEntries && !singleComp)
                        szMail += szPg;

                    uint entryTotal = 0;
                    uint lidNo = (uint)rs.GetInt64(1);

                    string szDupe = rs.GetValue(2).ToString();
                    // The competitor number is printed as a prefix only when event changes are
                    // allowed and the number text sorts after "0".
                    if (fAllowEventChg && szDupe.CompareTo("0") > 0)
                        szMail += szBS + szH3 + szDupe + ") ";
                    else
                        szMail += szBS + szH3;
                    szMail += Server.HtmlEncode(rs.GetString(0)) + szHE + " (" + rs.GetChar(5) + ") - " + Server.HtmlEncode(rs.GetString(4)) + szTE;

                    // The price part of the sale text is included only when prices are shown, and
                    // entryTotal likewise sums subtotals only then.
                    cmd2.CommandText = "SELECT cast(concat(cSeats,' ', cast(concat(szsectid,' ',wsectno,' ',szpackage) as char),' Ses: ',szsession,' " +
                        (fPrice ? (szCrncy + "',wsubtotal,'.00 "): "") +"- ',sznote) as char), wsubtotal, szmemblist ";
                    cmd2.CommandText += "FROM dbsale WHERE lsown=" + lidAcct + " AND INSTR(szMembList,' " + lidNo + " ')>0";
                    OdbcDataReader rsSale = cmd2.ExecuteReader();
                    if (rsSale.HasRows)
                    {
                        szMail += szBS + szTab + "<b>Tickets/Packages Ordered:</b>" + szLE;
                        while (rsSale.Read())
                        {
                            szMail += szTab + szTab + rsSale.GetString(0) + szLE;
                          if (fPrice)
                            entryTotal += (uint)rsSale.GetInt64(1);
                        }

                        szMail += szTE;
                    }
                    rsSale.Close();

                    if (fListEntries)
                    {
                        // The member's age; checkAge gets it for every event of this person.
                        int BC = getAge(lidNo);
                        int wEvents = 0;

                        // One row per distinct lead/follow pair involving the member; the ORDER BY
                        // puts pairs where the member leads in order of lead id.
                        cmd2.CommandText = "SELECT DISTINCT lidlead, lidfollow FROM dbentry WHERE leown=" + lidAcct + " AND (lidlead=" + lidNo +
                           " OR lidFollow=" + lidNo + ") AND uidht >" + 0x00FFFFFF + "  ORDER BY lidlead, uidht&0xE0000000";
                        OdbcDataReader rs2 = cmd2.ExecuteReader();
                        if (rs2.HasRows)
                        {
                            int wFee = 0;
                            int wFeeDue = 0;
                            szMail += szBS;

                            //----Check for Skill level issues

                            string szErrs = sumErr(lidNo);
                            if (szErrs != "")
                                szMail += szTab + "<b>" + szErrs + "</b>" + szLE;

                            while (rs2.Read())
                            {
                                // The follow column is the partner when the member leads; when it
                                // equals the member, the lead column is the partner instead.
                                uint partnerID = (uint)rs2.GetInt64(1);

                                string szEvt = "SELECT cast(hex(uidht) as char), weventfee, DATE_FORMAT(dstamp,' (%c/%e) ') , wfeedue, uidht, wfees, szdances, ";
                                if (fAllowEventChg)
                                    szEvt += "cast(concat('S:',wcurses,', H:',wheatno,', ',TIME_FORMAT(SEC_TO_TIME(ltime),'%l:%i %p'),if(ltime!=llocktime,'*',''),' ') as char) ";
                                else
                                    szEvt += "cast(concat('Session: ',wcurses,' ') as char) ";
                                szEvt += "FROM dbentry, dbheat WHERE uidht=uidheat AND lidlead=";
                                if (partnerID != lidNo)
                                {
                                    szEvt += lidNo + " AND lidfollow=" + partnerID;
                                    // exclude partnership duplicate requests
                                    if (!singleComp && lidComp == 0 && rs.GetChar(5) == 'P')
                                        szEvt += " AND (uidheat&" + 0xF8000000 + ")< " + 0x80000000;
                                }
                                else
                                {
                                    partnerID = (uint)rs2.GetInt64(0);
                                    szEvt += partnerID + " AND lidfollow=" + lidNo;
                                    if (!singleComp && lidComp == 0)
                                        if (rs.GetChar(5) == 'P')
                                            szEvt = "";  // skip follower only records for partners 
                                        else
                                            szEvt += " AND (uidheat&0xE0000000= 0x80000000 OR uidheat&0xFF000000>0xB1000000)";
                                }
                                szEvt += " AND leown=" + lidAcct + " and uidht> " + 0x00FFFFFF;
                                if (fAllowEventChg)
                                    szEvt += " order by wcurses, wcurord";
                                else
                                    szEvt += " order by wcurses, uidheat";

                                // Runs on cmd3 before the event reader opens on cmd3, so this call
                                // must stay ahead of ExecuteReader below.
                                int pAge = getAge(partnerID);

                                //---Print who entry is being done with:
                                cmd4.CommandText = "SELECT concat(szfirst, ' ',szlast) FROM dbcomp WHERE lidno=" + partnerID;

                                OdbcDataReader rsName = cmd4.ExecuteReader();
                                if (rsName.Read())
                                    szMail += szTab + "<b>Entered With: " + Server.HtmlEncode(rsName.GetString(0)) + "</b>" + szLE;
                                rsName.Close();

                                //---Check partner for skill level issues

                                szErrs = sumErr((uint)rs2.GetInt64(1));
                                if (szErrs != "")
                                    szMail += szTab + szTab + "<b>" + szErrs + "</b>" + szLE;

                                //---Print out each event in db
                                if (szEvt.Substring(0, 6).CompareTo("SELECT") == 0)
                                {
                                    cmd3.CommandText = szEvt;
                                    OdbcDataReader rsEvt = cmd3.ExecuteReader();
                                    while (rsEvt.Read())
                                    {
                                        // The member is checked with fGents true and the partner
                                        // with fGents false, both against the same heat id in
                                        // column 4.
                                        string szMatch = checkAge(BC, true, (uint)rsEvt.GetInt64(4));
                                        szMatch += " " + checkAge(pAge, false, (uint)rsEvt.GetInt64(4));
                                        string szHtm = rsEvt.GetString(2);
                                        if (szMatch.Length > 0)
                                            szMatch = " <b>" + szMatch + "</b>";

                                        string szFee = "";
                                        // Only entries with wfees above 0 show their dances and
                                        // price and add to the fee and discount totals.
                                        if (rsEvt.GetInt64(5) > 0)
                                        {
                                            szFee = " (" + rsEvt.GetString(6) + ")" + szTab;
                                            if (fPrice)
                                                szFee += szCrncy + rsEvt.GetInt64(1) + " ";
                                            wFee += (int)rsEvt.GetInt64(1);
                                            wFeeDue += rsEvt.GetInt32(3);
                                        }

                                        szMail += szTab + szTab + rsEvt.GetString(7);
                                        // Each line is the session/heat text, the event
                                        // description decoded from the hex uidht, the fee, any age
                                        // warning and the entry's date stamp.
                                        szMail += Global.GetEventDesc(rsEvt.GetString(0), false, false) + szFee + szMatch + szHtm + szLE;
                                        wEvents++;
                                    }
                                    rsEvt.Close();
                                }
                                szMail += szLE;
                            }
                            if (fPrice)
                            {
                                szMail += szTab + "<b>Competitor Subtotals: </b>" + szLE;
                                if (entryTotal > 0)
                                    szMail += szTab + szTab + "Total Tickets: " + szTab + szCrncy + entryTotal + szLE;
                                if (wFee > 0)
                                    szMail += szTab + szTab + "Total Fees: " + szTab + szCrncy + wFee + szLE;
                                if (wRegFee > 0)
                                    szMail += szTab + szTab + "Registration Fee: " + szTab + szCrncy + wRegFee + szLE;
                                if (wFeeDue > 0)
                                    szMail += szTab + szTab + "Total Discounts: " + szTab + "(" + szCrncy + wFeeDue + ")" + szLE;
                                // Reuses wFeeDue for the person's total: tickets plus registration
                                // plus fees minus discounts, e.g. 40 + 20 + 60 - 10 = 110; a total
                                // of 0 or below is not printed.
                                wFeeDue = (int)(entryTotal + wRegFee + wFee - wFeeDue);
                                if (wFeeDue > 0)
                                    szMail += szTab + szTab + "<b>Total: " + szTab + szCrncy + wFeeDue + "</b>" + szLE;
                            }
                            if (fAllowEventChg)
                                szMail += szTab + "PLEASE NOTE: * indicates time change from printed program" + szLE;
                            szMail += szTE;
                        }
                        rs2.Close();
                    }
                }
                rs.Close();
            }
            else
                rs.Close();

            // All collected HTML is written in one call after every reader has been closed.
            Response.Write(szMail);

            Response.Write("</BODY>\n");
            Response.Write("</HTML>\n");
        }
    }
}
