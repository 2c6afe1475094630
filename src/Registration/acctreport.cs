/*
 * Builds an HTML accounting report for one account, or for one competitor within it, by querying
 * the event database over ODBC and writing the page through Response.Write. Page_Load drives the
 * whole process: it opens four commands on one shared connection, then reads the event row and
 * then the account row. It then appends a financial summary, ticket and hotel lists, a
 * per-competitor cost table and per-competitor entry listings into one string, which it writes at
 * the end. The helpers getAge, checkAge and sumErr run their own queries on cmd3 and cmd4, so
 * Page_Load must create those commands before any helper runs. Page_Unload closes the connection.
 */
namespace Onsite_Server.Registration
{
   using System;
   using System.Data;
   using System.Data.Odbc;
   using System.Web.UI;

   /// <summary>
   /// Page class whose fields are filled during Page_Load; each request builds its report from
   /// scratch in a new page instance.
   /// </summary>
   public class acctreport : System.Web.UI.Page
   {

      //----  Page Data elements

      private bool fListEntries = true;                         // change to false if you don't want everyone's entries displayed 

      /// <summary>
      /// Read from the EventID cookie and bound as the parameter of the event query.
      /// </summary>
      private string EventID = "";
      /// <summary>
      /// HTML fragments used to build the report: szH1 to szH3 and szBS open styled spans, which
      /// szTE closes with a line break and szHE closes without one. szTab indents by five
      /// non-breaking spaces, and szPg forces a printer page break.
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
      /// Default currency prefix, replaced from the event row when one is found; it is also spliced
      /// into SQL string literals to build formatted price text.
      /// </summary>
      private string szCrncy = "$";

      /// <summary>
      /// Amount due, assigned in the payment section, which runs only for whole-account reports.
      /// </summary>
      private int wPmtDue;
      /// <summary>
      /// Competitor id from the lidComp query value; 0 reports the whole account.
      /// </summary>
      private uint lidComp;
      /// <summary>
      /// Year and month of the event start; getAge computes ages as of m_endYear.
      /// </summary>
      private int m_endMonth;
      private int m_endYear;
      /// <summary>
      /// Maximum skill levels taken from the event row; sumErr returns an empty string when this is
      /// 0.
      /// </summary>
      private int cMaxSkl;
      /// <summary>
      /// cmd and cmd2 drive the outer and inner result loops in Page_Load, cmd3 serves getAge and
      /// the entry detail query, and cmd4 serves checkAge, sumErr and the partner-name lookup, all
      /// on the shared connection.
      /// </summary>
      private OdbcCommand cmd,  cmd2,  cmd3,  cmd4;
      private OdbcDataReader rs;
      private OdbcConnection odbcCon;

      /// <summary>
      /// Returns the shared connection, replacing it with a new one from Global.conEvent when it is
      /// missing or not open; if opening fails, the request is redirected to the site default page.
      /// Page_Load calls it four times, so normally only the first call creates the connection.
      /// </summary>
      private OdbcConnection GetOpenCon()          // special case
      {
         if ((odbcCon == null) || (odbcCon.State != System.Data.ConnectionState.Open))
         {
            // A connection that exists but is not open is closed before it is replaced.
            if (odbcCon != null) odbcCon.Close();
            odbcCon = Global.conEvent();
            try
            {
               odbcCon.Open();
            }
            catch
            {
               Response.Redirect("../default.aspx");
            }
         }
         return odbcCon;
      }

      /// <summary>
      /// Closes the shared connection once the page has been rendered.
      /// </summary>
      protected void Page_Unload(object sender, System.EventArgs e) { if (odbcCon != null) odbcCon.Close(); }

      /// <summary>
      /// Top eight bits of a heat id, for example 0x12345678 gives 0x12.
      /// </summary>
      public uint bDiv(uint hid) { return (hid >> 24); }                                      // start bit for age divisions

      /// <summary>
      /// Bits 16 to 23 of a heat id, for example 0x12345678 gives 0x34; checkAge uses it as the bid
      /// key into mpbid_age.
      /// </summary>
      public uint bAge(uint hid) { return ((hid >> 16) & 0xFF); }                             // age division identifier bits

      /// <summary>
      /// Returns an empty string for any id; sumErr appends this result for each offending group.
      /// </summary>
      public string GetStyle(uint hid)
      {
         return ("");
      }

      /// <summary>
      /// Returns "CHECK AGE REQ." when an age from 1 to 99 falls outside the wmin to wmax range
      /// stored for the heat's bAge bracket, and an empty string otherwise. Ages outside that
      /// range, including the 0 that getAge returns, skip the check. Example: age 17 against a
      /// bracket row of 18 to 35 yields the warning.
      /// </summary>
      public string checkAge(int membAge, bool fGents, uint hid)
      {
         string sz = "";
         OdbcDataReader r;

         // Skips the check when bit 0x10000000 is set on a call with fGents false, or bit
         // 0x08000000 is set on a call with fGents true; && binds tighter than ||, so the two
         // tests are independent.
         if ((hid & 0x10000000u) != 0 && !fGents || (hid & 0x08000000u) != 0 && fGents) return ("");


         // The query text is set even for out-of-range ages but runs only inside the range test.
         cmd4.CommandText = "SELECT wmin, wmax FROM mpbid_age WHERE bid=" + bAge(hid);
         if ((membAge > 0) && (membAge < 100))
         {
            // SingleRow reads only the first bracket row; when no row exists, no warning is
            // produced.
            r = cmd4.ExecuteReader(CommandBehavior.SingleRow);
            if (r.Read())
            {
               long lAgeMin = r.GetInt64(0);
               long lAgeMax = r.GetInt64(1);

               if ((membAge > lAgeMax) || (membAge < lAgeMin)) sz = "CHECK AGE REQ.";
            }
            r.Close();
         }
         return sz;
      }

      /// <summary>
      /// Groups the member's entries, as lead or follow and excluding rows with fExcept bit 0x200,
      /// by uidht masked with 0x00FF0070. In each group it counts distinct values under the wider
      /// mask 0x00FFFF70 and reports each group whose count exceeds cMaxSkl. Example: with cMaxSkl
      /// 2, a group holding three distinct masked ids produces "Exceeded 2 skill levels for: "
      /// followed by the GetStyle text for that group.
      /// </summary>
      public string sumErr(uint lidNo)
      {
         string sz = "";
         OdbcDataReader r;

         if (cMaxSkl > 0)          // might be zero when module is disabled
         {
            // how many broken age bracket levels are you in?
            cmd4.CommandText = "SELECT uidht&0x00FF0070, count(distinct(uidht&0x00FFFF70)), uidht " +
                "FROM dbentry WHERE (fExcept&0x200 = 0) AND (lidlead=" + lidNo + " OR lidfollow=" + lidNo + ")  GROUP BY uidht&0x00FF0070";
            r = cmd4.ExecuteReader();
            while (r.Read())
            {
               if (r.GetInt64(1) > cMaxSkl)
               {
                  // The first offending group writes the heading, and each later group adds a
                  // comma separator before its text.
                  if (sz != "") sz += ", ";
                  else sz = "Exceeded " + cMaxSkl + " skill levels for: ";
                  // The third column is one raw uidht from the group, passed to GetStyle as that
                  // group's representative.
                  uint hidFault = (uint)r.GetInt64(2);
                  sz += GetStyle(hidFault);
               }
            }
            r.Close();
         }
         return sz;
      }


      /// <summary>
      /// Computes age as the event start year minus the birth year for members of type 'A', and 0
      /// for other types; month and day are ignored. Any failure, including no matching row, where
      /// ExecuteScalar gives null and ToString throws, also yields 0.
      /// </summary>
      public int getAge(uint idno)                 // use registration database for birthdate as needed
      {
         try
         {
            cmd3.CommandText =
                "SELECT cast(if(chType!='A',0, " + m_endYear + "-YEAR(dbirthdate)) as unsigned) FROM dbcomp WHERE lidno=" + idno;

            return int.Parse(cmd3.ExecuteScalar().ToString());
         }
         catch { }
         return 0;
      }

      /// <summary>
      /// Builds the report body into szMsg and writes it after the head; the head and the large
      /// account heading are written directly once the account row is found. The AcctID cookie
      /// selects the account, and an optional lidComp query value narrows the report to one
      /// competitor and sets fMasterAccount. When no account row exists, only the closing BODY and
      /// HTML tags are written.
      /// </summary>
      protected void Page_Load(System.Object sender, System.EventArgs e)
      {
         string Query = Request.QueryString["mail"];

         // All four commands share the one connection; GetOpenCon opens it only on the first call.
         cmd = new OdbcCommand("", GetOpenCon()); cmd2 = new OdbcCommand("", GetOpenCon());
         cmd3 = new OdbcCommand("", GetOpenCon());
         cmd4 = new OdbcCommand("", GetOpenCon());

         string szTitle = "", szName, szEmail = "", szMsg = "";
         string szBasicHTML;
         bool fShowPrice = true;
         bool fMasterAccount = false;
         // value used by account individual summary
         int wDiscTotal = 0;
         int wDiscount = 0;
         int wDiscPct = 0;
         int wDiscTicks = 0;
         int wKioskCost = 0;
         int wPkgFee = 0;
         OdbcDataReader rsSub;

         EventID = Request.Cookies["EventID"].Value != null ? Request.Cookies["EventID"].Value : "";

         // Prefixing "0" lets an empty cookie value parse: "" becomes "0" and gives 0, while "42"
         // becomes "042" and gives 42.
         uint lacctid = uint.Parse("0" + Request.Cookies["AcctID"].Value);      // 0 = orphans + house accounts

         // The result switches the entry listing between heat and time details and session-only
         // details, and also controls the competitor number prefix on each name.
         bool fLocker = Global.fLock();                                  // check once

         lidComp = 0;                    // 0 means not an individual listing
         if (Request.QueryString["lidComp"] != null)
         {
            fMasterAccount = true;                                     // show the summary/information elements
            // The same "0" prefix rule applies; a lidComp of "0" parses to 0, yet fMasterAccount
            // stays true.
            lidComp = uint.Parse("0" + Request.QueryString["lidComp"]);
         }

         // Falls back to the current time when no event row is found; this value is used only for
         // hotel arrival and departure dates.
         DateTime dtEventStart = DateTime.Now;

         // Data on the Event to start
         cmd.CommandText = "SELECT cMaxSkl, szTitle, szCurrency, YEAR(dstart), MONTH(dstart), DAYOFMONTH(dstart), szEmail FROM _pelvito.gdbevent WHERE szid=?";
         // The event id is bound as a parameter, while the other queries in this method build
         // their values into the text.
         cmd.Parameters.AddWithValue("@szid", EventID);
         rs = cmd.ExecuteReader();
         if (rs.Read())
         {
            cMaxSkl = rs.GetInt32(0);
            szTitle = rs.GetString(1); szCrncy = rs.GetString(2);
            // The start date is built from separate year, month and day columns, and m_endYear
            // takes the same year for getAge.
            dtEventStart = new DateTime(rs.GetInt32(3), rs.GetInt32(4), rs.GetInt32(5));
            szEmail = rs.GetString(6);
            m_endYear = rs.GetInt32(3); m_endMonth = rs.GetInt32(4);
         }
         rs.Close();
         // Cleared because cmd is reused for later queries that have no placeholders.
         cmd.Parameters.Clear();

         // Prices are shown unless the ShowPrice cookie value is exactly "0".
         if (Request.Cookies["ShowPrice"] != null)
         {
            if (Request.Cookies["ShowPrice"].Value == "0") fShowPrice = false;
         }

         // For account 0, a placeholder account row is created so the account query finds a row:
         // it is inserted as 99999999, renumbered to 0, and deleted at the end of the report. The
         // IGNORE forms let the request continue when either row already exists.
         if (lacctid == 0)
         {
            // make sure there is a master account
            cmd.CommandText = "INSERT IGNORE INTO dbacct (lacctid,szFirst, szLast, szPhone, szNotes) " +
                "VALUES (99999999,'Master','Master','','Master') ";
            cmd.ExecuteNonQuery();
            cmd.CommandText = "UPDATE IGNORE dbacct SET lacctid=0 WHERE lacctid=99999999 and szlast='Master'";
            cmd.ExecuteNonQuery();
         }

         // Later reads depend on this column order: first 0, last 1, address 2, city 3, state 4,
         // zip 5, phone 6, email 7, studio 8 and discount percent 9.
         cmd.CommandText = "SELECT szfirst, szlast, szaddress, szcity, szstate, szzip, szphone, szemail, szstudioName, wdiscount FROM dbacct where lacctid =" + lacctid;

         rs = cmd.ExecuteReader();

         if (rs.Read())
         {
            Response.Write("<!DOCTYPE html PUBLIC '-//W3C//DTD XHTML 1.0 Transitional//EN' 'http://www.w3.org/TR/xhtml1/DTD/xhtml1-transitional.dtd'>\n");
            Response.Write("<HTML>\n");
            Response.Write("<HEAD>\n");

            szBasicHTML = szTitle + " Accounting for: " + rs.GetString(1) + ", " + rs.GetString(0) + " (" + lacctid + ") " + "School:" + rs.GetString(8);
            Response.Write("<title>" + Server.HtmlEncode(szBasicHTML) + "</title>\n");
            Response.Write("<link rel='stylesheet' href='compdb.css'>\n");
            Response.Write("</HEAD>\n");
            Response.Write("<BODY class=t1n>\n");

            // big letters
            Response.Write(szH1 + "Account:" + Server.HtmlEncode(rs.GetString(1)) + ", " + Server.HtmlEncode(rs.GetString(0)) + " (" + lacctid + ")" + szTE);

            szMsg += "<br>" + szH2 + "Contact Information: " + szTE;
            szMsg += szBS + szTab + Server.HtmlEncode(rs.GetString(2)) + szTE;
            szMsg += szBS + szTab + Server.HtmlEncode(rs.GetString(3)) + "," + Server.HtmlEncode(rs.GetString(4)) + "," + Server.HtmlEncode(rs.GetString(5)) + szTE;
            // szName holds the account email address.
            szName = rs.GetString(7);
            szMsg += szBS + szTab + "Phone: " + Server.HtmlEncode(rs.GetString(6)) + " Email: " + Server.HtmlEncode(szName) + szTE;
            szMsg += szBS + szTab + "Studio: " + Server.HtmlEncode(rs.GetString(8)) + szTE;
            // A non-empty account email replaces the event email read earlier.
            if (rs.GetString(7).Length > 0)
            {
               szEmail = rs.GetString(7);
            }
            wDiscPct = (int)rs.GetInt64(9);
            // Closed here because cmd is reused for every query that follows.
            rs.Close();

            // The financial summary, ticket lists and competitor table appear when prices are
            // shown, and also for whole-account reports even with prices hidden. Only a
            // single-competitor report with prices hidden skips straight to a line break.
            if ((fShowPrice) || (!fMasterAccount))
            {
               // Entry fees for the account, limited to the competitor's lead or follow entries
               // when lidComp is set; the count test avoids parsing a NULL sum when no rows match.
               cmd.CommandText = "SELECT FLOOR(SUM(weventfee)), count(*) FROM dbentry WHERE leown=" + lacctid;
               if (lidComp != 0)
               {
                  cmd.CommandText += " AND (lidlead=" + lidComp + " OR lidfollow=" + lidComp + ")";
               }
               rs = cmd.ExecuteReader();
               if ((rs.Read()) && (rs.GetInt32(1) > 0))
               {
                  // At this point wDiscTicks holds the entry fee total.
                  wDiscTicks = int.Parse(rs.GetValue(0).ToString());
               }
               rs.Close();

               cmd.CommandText = "SELECT FLOOR(SUM(wsubtotal)), count(*) FROM dbsale WHERE lsown=" + lacctid;
               if (lidComp != 0)
               {
                  // Members are matched by searching for the id with a space on each side, so ' 12
                  // ' matches ' 5 12 7 ' but not ' 112 '.
                  cmd.CommandText += " AND INSTR(szmemblist,' " + lidComp + " ')";
               }
               rs = cmd.ExecuteReader();
               wKioskCost = 0;
               if ((rs.Read()) && (rs.GetInt32(1) > 0))
               {
                  wKioskCost = int.Parse(rs.GetValue(0).ToString());
               }
               rs.Close();

               cmd.CommandText = "SELECT sum(wRegFee) FROM dbComp WHERE lcown=" + lacctid;
               if (lidComp != 0)
               {
                  cmd.CommandText += " AND lidno=" + lidComp;
               }
               Object o = cmd.ExecuteScalar();
               wPkgFee = 0;
               // SUM gives NULL when no member rows match, which arrives as DBNull and leaves the
               // fee at 0.
               if (DBNull.Value != o)
               {
                  wPkgFee = Convert.ToInt32(o);
               }

               // $$$ CALL FULL ACCESS METHODS IN GLOBAL
               wDiscount = Global.CalcPkgDisc((int)lidComp, lacctid, cmd.Connection);
               wDiscTotal = 0;
               if (lidComp == 0)          // don't do web discount for a specific member
               {
                  wDiscTotal = Global.CalcAcctDisc(lacctid, cmd.Connection);
               }
               szMsg += "<br><table cellpadding=1 cellspacing=1 >";
               szMsg += "<tr> <td colspan=4>" + szH2 + "Financial Summary:" + szHE + "</td></tr>";

               szMsg += "<tr> <td width=30px></td> <td width=30px></td>" + " <td>Ticket Purchase Total:</td><td align=right width=70px>" + szCrncy + wKioskCost + "</td></tr>";

               szMsg += "<tr> <td></td> <td></td>" + " <td>Entry Fees Total:</td><td align=right>" + szCrncy + wDiscTicks + "</td></tr>";

               szMsg += "<tr> <td></td> <td></td>" + " <td>Registration Fees Total:</td><td align=right>" + szCrncy + wPkgFee + "</td></tr>";

               // Total costs add tickets, entry fees and registration fees, for example 40 + 120 +
               // 50 = 190.
               szMsg += "<tr> <td></td> <td colspan=2><b>Total costs:</b></td><td align=right>" + szCrncy + (wDiscTicks + wKioskCost + wPkgFee) + szLE + "</td></tr>";

               szMsg += "<tr> <td></td> <td></td>" + " <td>Package Discounts Applied:</td><td align=right> -" + szCrncy + wDiscount + "</td></tr>";

               // Both discount lines show the same amount, wDiscTotal, and only the label differs,
               // chosen by whether the account has a percentage.
               if (wDiscPct > 0)
               {   // Account Manager Discount
                  szMsg += "<tr> <td></td> <td></td>" + " <td>Account Discount Applied (" + wDiscPct + "%):</td><td align=right> -" + szCrncy + wDiscTotal + "</td></tr>";
               }
               else if (wDiscTotal > 0)
               {   // Internet entry fee discount for new accounts
                  szMsg += "<tr> <td></td> <td></td>" + " <td>Online Entry Discount:</td><td align=right> -" + szCrncy + wDiscTotal + "</td></tr>";
               }
               // wDiscount now holds package plus account discounts, and Account Total subtracts
               // it from the costs, for example 190 − (20 + 10) = 160.
               wDiscount += wDiscTotal;
               szMsg += "<tr> <td></td> <td colspan=2><b>Total Discounts:</b></td><td align=right> -" + szCrncy + wDiscount + szLE + "</td></tr>";
               szMsg += "<tr> <td></td> <td colspan=2><b>Account Total:</b></td><td align=right> " + szCrncy + (wDiscTicks + wKioskCost + wPkgFee - wDiscount) + "</td></tr>";

               int wPaid = 0;
               // Payments and the amount due are listed only for whole-account reports.
               if (!fMasterAccount)
               {
                  // Payment text is formatted in SQL by appending '.00' to the whole amount, and
                  // wamount is read again as a number for the total.
                  cmd.CommandText = "Select cast(concat(DATE_FORMAT(drecieved,'%b %D, %Y'),' ',szdesc,' " + szCrncy + "',wamount,'.00') as char), wamount " +
                      " from dbpayment where lpown=" + lacctid;

                  rs = cmd.ExecuteReader();
                  if (rs.HasRows)
                  {   // clumped together
                     // Total available
                     szMsg += "<tr><td></td><td colspan=2><b>Payments received:</b> </td></tr>";
                  }

                  while (rs.Read())
                  {
                     szMsg += "<tr><td></td><td></td><td>" + Server.HtmlEncode(rs.GetString(0)) + "</td></tr>";
                     wPaid += (int)rs.GetInt64(1);
                  }
                  rs.Close();

                  szMsg += "<tr><td></td><td colspan=2> <b>Payments Total:</td><td align=right>" + szCrncy + wPaid + "</b></td></tr>";

                  // Due equals costs minus discounts minus payments and is also stored in wPmtDue;
                  // for example, 160 − 200 = −40 prints a refund of 40, while 0 prints an Amount
                  // Due of 0.
                  int wDue = (wPmtDue = wDiscTicks + wKioskCost + wPkgFee - wDiscount - wPaid);
                  if (wDue < 0)
                  {
                     szMsg += "<tr><td></td><td colspan=2><b>Refund:</b></td><td align=right>" + szCrncy + (-wDue) + "</td></tr>";
                  }
                  else if (wDue >= 0) // show 0 total for when packages are priced $0.00
                  {
                     szMsg += "<tr><td></td><td colspan=2><b>Amount Due:</b></td><td align=right>" + szCrncy + wDue + "</td></tr>";
                  }
               }
               szMsg += "</table>";

               // loop through all of the kiosk sales

               cmd.CommandText = "SELECT cast(concat(cSeats,' ', cast(concat(szsectid,' ',wsectno,' ',szpackage) as char),' Ses: ',szsession,' " + szCrncy + "',wsubtotal,'.00 - ',sznote, DATE_FORMAT(dstamp,' (%c//%e) ')) as char), wsubtotal, szmemblist, saleid ";

               cmd.CommandText += "FROM dbsale WHERE lsown=" + lacctid + " ";
               if (lidComp != 0)
               {
                  cmd.CommandText += " AND INSTR(szmemblist,' " + lidComp + " ')";
               }
               // Sales with shorter member lists come first, then sales are ordered by time stamp.
               cmd.CommandText += "ORDER BY length(szmemblist), dstamp";

               rs = cmd.ExecuteReader();
               if (rs.HasRows)
               {
                  szMsg += "<br>" + szH2 + "Non-Competitor Tickets Ordered:" + szTE;

                  while (rs.Read())
                  {
                     int id;
                     // Only sales whose trimmed member list parses to 0 print as non-competitor
                     // tickets: ' 0 ' gives 0 and prints, ' 12 ' gives 12 and is skipped, and ' 3
                     // 4 ' fails to parse and is skipped.
                     if (int.TryParse("0" + rs.GetString(2).Trim(), out id) && id == 0)
                     {
                        szMsg += szBS + szTab + Server.HtmlEncode(rs.GetString(0)) + szTE;
                     }
                  }
               }
               rs.Close();

               // Non-competitor hotel packages appear only on whole-account reports and include
               // only sales with nights and the member list ' 0 '.
               if (lidComp == 0)
               {
                  cmd.CommandText = "SELECT croom, iroom, wsubtotal, sznote, fdbl " +
                      "FROM dbsale WHERE lsown=" + lacctid + " AND croom >0 AND szmemblist=' 0 '";
                  rs = cmd.ExecuteReader();
                  if (rs.HasRows)
                  {
                     szMsg += "<br>" + szH2 + "Non-Competitor Packages w/Hotel:" + szTE;

                     szMsg += "<table><tr><td>NAME/NOTE</td><td width=100px>Arrive</td><td width=100px>Depart</td><td width=70px>Cost</td><tr>";

                     while (rs.Read())
                     {

                        string szarr = "--";
                        string szdep = "--";
                        string szdbl = "";
                        // A non-zero fdbl labels the row "(Double)".
                        if (rs.GetInt64(4) != 0)
                        {
                           szdbl = "(Double)";
                        }

                        int nnights = (int)rs.GetInt64(0);

                        // Arrival is the event start plus iroom minus 2 days, and departure adds
                        // croom nights; for example, iroom 3 and croom 2 with an event starting on
                        // the 10th give an arrival on the 11th and a departure on the 13th.
                        DateTime d = dtEventStart;
                        d = d.AddDays(((int)rs.GetInt64(1) - 2));
                        szarr = d.ToShortDateString();
                        // Keeps the text before the last slash, which drops a trailing year from
                        // the short date.
                        szarr = szarr.Substring(0, szarr.LastIndexOf('/'));
                        d = d.AddDays(nnights);
                        szdep = d.ToShortDateString();
                        szdep = szdep.Substring(0, szdep.LastIndexOf('/'));
                        szMsg += "<tr><td>" + Server.HtmlEncode(rs.GetString(3)) + " " + szdbl + "</td><td>" + szarr + "</td><td>" + szdep + "</td><td>" + szCrncy + rs.GetInt64(2) + "</td><tr>";
                     }
                     szMsg += "</Table>";
                  }
                  rs.Close();
               }

               // With lidComp set, lists the chosen member owned by the account. Otherwise it
               // lists members owned by the account plus members who are lead or follow on the
               // account's entries with uidht above 0x00FFFFFF, and DISTINCT collapses the join
               // rows to one per member.
               cmd.CommandText = "SELECT distinct concat(szfirst,' ', szlast), lidno, wcompno, wregfee, szSchool, chtype ";

               if (lidComp != 0)
               {   // get the individual fee and the individual comp number
                  cmd.CommandText += "FROM dbcomp, dbentry WHERE lidno=" + lidComp + " AND lcown=" + lacctid + " ";
               }
               else
               {
                  cmd.CommandText += "FROM dbcomp, dbentry WHERE lcown=" + lacctid + " OR (leown=" + lacctid +
                       " AND (lidlead=lidno OR lidfollow=lidno) AND uidht >" + 0x00FFFFFFu + ") ";
               }
               // Ordered by member type, then by last and first name.
               cmd.CommandText += " ORDER BY chType, szlast, szfirst";

               rs = cmd.ExecuteReader();
               if (rs.HasRows)
               {
                  szMsg += "<br>" + szH2 + "Competitor Summary:" + szTE;

                  szMsg += "<table><tr><td width=180px>NAME</td>" +
                      "<td width=70px>Arrive</td><td width=70px>Depart</td>" +
                      "<td width=70px align=right>Reg Fee</td><td width=70px align=right>Packages</td>" +
                      "<td width=70px align=center># Entries</td><td width=70px align=right>Entries</td>" +
                      "<td width=70px align=right>Total Cost</td><tr>";

                  while (rs.Read())
                  {
                     uint wTotal = 0;
                     string szRegFee = szCrncy + rs.GetInt32(3);
                     string szArr = "--";
                     string szDep = "--";
                     string szTix = "--";
                     // compno holds the member's lidno here, not the wcompno column.
                     uint compno = (uint)rs.GetInt64(1);

                     cmd2.CommandText = "SELECT count(*) FROM dbentry WHERE leown=" + lacctid +
                               " AND (lidlead=" + compno + " OR lidfollow=" + compno + ")";
                     // Counts every account entry in which the member is lead or follow, with no
                     // uidht filter, for the # Entries column.
                     uint nevents = (uint)int.Parse(cmd2.ExecuteScalar().ToString());

                     // how many packages were found for this competitor
                     cmd2.CommandText = "SELECT sum(croom), min(iroom), sum(wsubtotal) " +
                         "FROM dbsale WHERE lsown=" + lacctid + " AND INSTR(szMembList,' " + compno + " ')>0";

                     // Sums nights and package costs over every sale naming this member; the
                     // aggregate row always exists, and NULL sums become empty strings that the
                     // "0" prefix turns into 0.
                     rsSub = cmd2.ExecuteReader();
                     if (rsSub.Read())
                     {
                        int ptot = int.Parse("0" + rsSub.GetValue(2).ToString());
                        wTotal += (uint)ptot;
                        szTix = szCrncy + ptot;
                        int nnights = int.Parse("0" + rsSub.GetValue(0).ToString());

                        // Arrival and departure print only when some package has nights, and
                        // arrival uses the smallest iroom.
                        if (nnights > 0)
                        {
                           DateTime darr = dtEventStart;
                           darr = darr.AddDays(int.Parse("0" + rsSub.GetValue(1).ToString()) - 2);
                           szArr = darr.ToShortDateString();
                           szArr = szArr.Substring(0, szArr.LastIndexOf('/'));
                           darr = darr.AddDays(nnights);
                           szDep = darr.ToShortDateString();
                           szDep = szDep.Substring(0, szDep.LastIndexOf('/'));
                        }
                     }
                     rsSub.Close();

                     // Counts only the part of each fee above wfeedue, for example a weventfee of
                     // 30 with wfeedue 10 adds 20, while 10 with 15 adds 0.
                     cmd2.CommandText = "SELECT sum(if(weventfee>wfeedue,weventfee-wfeedue,0)) FROM dbentry WHERE (lidlead=" + compno;
                     // For type 'P' members on whole-account reports, only lead entries whose top
                     // five uidht bits equal 0x20000000 count. Otherwise the member's lead entries
                     // count, plus follow entries with bit 0x40000000 clear. Either branch closes
                     // the parenthesis opened before lidlead.
                     if ((lidComp == 0) && (rs.GetChar(5) == 'P'))
                     {
                        cmd2.CommandText += " AND (uidht&" + 0xF8000000u + ")=" + 0x20000000u + " )";
                     }
                     else
                     {
                        cmd2.CommandText += " OR (lidfollow=" + compno + " AND uidht&" + 0x40000000u + "=0 ))";
                     }

                     // Appended after that closing parenthesis, so the account and uidht limits
                     // apply to lead and follow rows alike.
                     cmd2.CommandText += " AND leown=" + lacctid + " and uidht>" + 0x00FFFFFFu;

                     uint wEntries = 0;
                     rsSub = cmd2.ExecuteReader();
                     // IsDBNull covers the no-match case where SUM is NULL.
                     if (rsSub.Read() && !rsSub.IsDBNull(0))
                     {
                        wEntries = (uint)int.Parse("0" + rsSub.GetValue(0).ToString());
                        wTotal += wEntries;
                     }
                     rsSub.Close();

                     // The row total is packages plus entries; the registration fee is shown in
                     // its own column but is not added into wTotal.
                     szMsg += "<tr><td>" + Server.HtmlEncode(rs.GetString(0)) + "</td><td>" + szArr + "</td><td>" + szDep + "</td><td align=right>" +
                             szRegFee + "</td><td align=right>"+szTix+"</td><td align=center>" + nevents + "</td><td align=right>"+szCrncy + wEntries + "</td><td align=right>"+szCrncy+wTotal+"</td><tr>";

                  }

                  szMsg += "</Table><br>";
               }
               rs.Close();
            }
            else
            {
               szMsg += "<br>";
            }


            // A second pass over the members prints per-member details. For a single competitor it
            // also requires matching entries with uidht above 0x00FFFFFF, so a member without such
            // entries gets no section.
            cmd.CommandText = "SELECT distinct concat(szfirst,' ', szlast), lidno, wcompno, wRegFee, szSchool, chType ";

            if (lidComp != 0)
            {   // only entries
                cmd.CommandText += "FROM dbcomp, dbentry WHERE lcown=" + lacctid + " AND lidno=" + lidComp +
                    " AND leown=" + lacctid + " AND (lidlead=lidno OR lidfollow=lidno) AND uidht >" + 0x00FFFFFFu + " ";
            }
            else
            {
               cmd.CommandText += "FROM dbcomp, dbentry WHERE  lcown=" + lacctid + " OR (leown=" + lacctid +
                   " AND (lidlead=lidno OR lidfollow=lidno) AND uidht >" + 0x00FFFFFFu + ") ";
            }
            cmd.CommandText += " ORDER BY chType, szlast, szfirst";

            rs = cmd.ExecuteReader();
            while (rs.Read())
            {
               int wFee = rs.GetInt32(3);

               // Each member starts on a new printed page only in whole-account reports with entry
               // listing on.
               if (fListEntries && (!fMasterAccount)) szMsg += szPg;

               int wSubtotal = 0;
               uint lidno = (uint)rs.GetInt64(1);

               // The competitor number and ") " prefix the name when fLocker is set and the number
               // text compares greater than "0" as a string, so "0" and empty text are left out.
               if (fLocker && (rs.GetValue(2).ToString()).CompareTo("0") > 0)
                  szMsg += szBS + szH3 + rs.GetValue(2).ToString() + ") ";
               else
                  szMsg += szBS + szH3 + "";

               szMsg += Server.HtmlEncode(rs.GetString(0)) + szHE + " (" + Server.HtmlEncode(rs.GetChar(5).ToString()) + ") - " + Server.HtmlEncode(rs.GetString(4)) + szTE;

               // With prices hidden, the price text is left out of the SQL concatenation, leaving
               // only the '- ' before the note.
               cmd2.CommandText = "SELECT cast(concat(cSeats,' ', cast(concat(szsectid,' ',wsectno,' ',szpackage) as char),' Ses: ',szsession,' " + (fShowPrice ? szCrncy + "',wsubtotal,'.00 " : "") + "- ',sznote) as char), wsubtotal, szmemblist ";

               // lookup the pacakges for this dancer
               cmd2.CommandText += "FROM dbsale WHERE lsown=" + lacctid + " AND INSTR(szMembList,' " + lidno + " ')>0";

               rsSub = cmd2.ExecuteReader();
               if (rsSub.HasRows)
               {
                  szMsg += szBS + szTab + "<b>Tickets/Packages Ordered:</b>" + szLE;
                  while (rsSub.Read())
                  {
                     szMsg += szTab + szTab + Server.HtmlEncode(rsSub.GetString(0)) + szLE;
                     if (fShowPrice)
                     {
                        // The ticket subtotal grows only when prices are shown, so otherwise it
                        // stays 0.
                        wSubtotal += (int)rsSub.GetInt64(1);
                     }
                  }
                  szMsg += szTE;
               }
               rsSub.Close();

               if (fListEntries)
               {
                  // bd is this member's age and is used for every entry row, while bc is
                  // recomputed for each partner.
                  int bd = getAge(lidno);

                  int bc = 0;
                  // Returns one row per distinct lead and follow pair involving the member, so
                  // each partner gets its own group of entries.
                  cmd2.CommandText = "SELECT DISTINCT lidlead, lidfollow FROM dbentry WHERE leown=" + lacctid + " AND (lidlead=" + lidno + " OR lidFollow=" + lidno + ") " +
                      "AND uidht >" + 0x00FFFFFFu + "  ORDER BY lidlead, uidht&0xE0000000";

                  rsSub = cmd2.ExecuteReader();

                  if (rsSub.HasRows)
                  {   // true if at least one entry
                     int wTotalFees = 0;
                     int wTotalDiscount = 0;

                     szMsg += szBS;
                     string sz = sumErr(lidno);             // closer look if they are exceeding max level
                     if (sz != "")
                     {
                        szMsg += szTab + "<b>" + sz + "</b>" + szLE;
                     }

                     while (rsSub.Read())
                     {
                        uint compno = (uint)rsSub.GetInt64(1);    // get the other one

                        string selarg =
                            "SELECT cast(hex(uidht) as char), weventfee, " +
                            "DATE_FORMAT(dstamp,' (%c/%e) ') , wfeedue, uidht, wfees, szdances, ";

                        if (fLocker)        // this is lockdown or after lock
                        {
                           selarg += "cast(concat('S:',wcurses,', H:',wheatno,', ',TIME_FORMAT(SEC_TO_TIME(ltime),'%l:%i %p'),if(ltime!=llocktime,'*',''),' ') as char) ";
                        }
                        else
                        {
                           selarg += "cast(concat('Session: ',wcurses,' ') as char) ";
                        }
                        selarg +=
                            "FROM dbentry, dbheat WHERE uidht=uidheat AND lidlead=";

                        // When the follow column differs from the member, the member is the lead
                        // and compno is the partner; otherwise the member is the follow and the
                        // partner comes from the lead column. A member paired with itself takes
                        // the follow branch.
                        if (compno != (uint)lidno)
                        {
                           selarg += lidno + " AND lidfollow=" + compno;                        // dancing as a lead

                           // suppress showing scratched entries if this is a specific competitor summary for embedding as a link
                           if ((!fMasterAccount) && (lidComp == 0) && (rs.GetChar(5) == 'P'))
                           {
                              // On whole-account reports, type 'P' members acting as lead see only
                              // rows whose masked top five bits are below 0x80000000.
                              selarg += " AND (uidheat&" + 0xF8000000u + ")< " + 0x80000000u;
                           }

                        }
                        else
                        {
                           compno = (uint)rsSub.GetInt64(0);                       // dancing as a follow so find the lead number
                           selarg += compno + " AND lidfollow=" + lidno;

                           // suppress showing scratched entries if this is a specific competitor summary for embedding as a link
                           if ((!fMasterAccount) && (lidComp == 0))
                           {
                              if (rs.GetChar(5) == 'P')
                              {
                                 // Emptying selarg skips the entry query for this pair, while the
                                 // partner name and warnings still print; later appends start with
                                 // " AND", so the SELECT test below fails.
                                 selarg = "";
                              }
                              else
                              {
                                 // Otherwise, only rows whose top three bits equal 0x80000000 or
                                 // whose top byte is in the listed set are kept.
                                 selarg += " AND (uidheat&0xE0000000=0x80000000 OR (((uidheat&0xFF000000)>>24) IN (0x47,0x4A,0x52,0xB1))) ";
                              }
                           }
                        }

                        selarg += " AND leown=" + lacctid + " and uidht> " + 0x00FFFFFFu;

                        if (fLocker)
                        {
                           // With fLocker set, entries follow their session and the order within
                           // it; otherwise they follow session and heat id.
                           selarg += " order by wcurses, wcurord";
                        }
                        else
                        {
                           selarg += " order by wcurses, uidheat";
                        }

                        // The partner's age, checked against each entry as the fGents false case.
                        bc = getAge(compno);

                        // we are either showing the lead of the follow by the time we get here so look it up
                        cmd4.CommandText = "SELECT concat(szfirst, ' ',szlast) FROM dbcomp WHERE lidno=" + compno;

                        OdbcDataReader rs2 = cmd4.ExecuteReader();

                        if (rs2.Read())
                        {
                           szMsg += szTab + "<b>Entered With: " + Server.HtmlEncode(rs2.GetString(0)) + "</b>" + szLE;
                        }
                        rs2.Close();

                        // Warnings are computed for the pair's follow column, which is the partner
                        // when the member leads and the member itself when it follows.
                        sz = sumErr((uint)rsSub.GetInt64(1));
                        if (sz != "")
                        {
                           szMsg += szTab + szTab + "<b>" + sz + "</b>" + szLE;
                        }

                        if (selarg.Substring(0, 6).CompareTo("SELECT") == 0)
                        {
                           cmd3.CommandText = selarg;

                           OdbcDataReader r = cmd3.ExecuteReader();
                           while (r.Read())
                           {
                              string szA = checkAge(bd, true, (uint)r.GetInt64(4));      // open flag for a follow or lead - does not carry because double has 2 ages
                              szA += " " + checkAge(bc, false, (uint)r.GetInt64(4));     // may help someone spot a problem after they made one
                              string szT = r.GetString(2);
                              if (szA.Length > 0)
                              {
                                 szA = " <b>" + szA + "</b>";               // mark these differently
                              }

                              string szSubTotal = "";

                              // Rows with positive wfees add their weventfee to the fee total and
                              // their wfeedue to the discount total.
                              if (r.GetInt64(5) > 0)      // scratched entries no charge
                              {
                                 szSubTotal = " (" + Server.HtmlEncode(r.GetString(6)) + ")" + szTab;
                                 if (fShowPrice)
                                 {
                                    szSubTotal += szCrncy + r.GetInt64(1) + " ";
                                 }
                                 wTotalFees += (int)r.GetInt64(1);
                                 wTotalDiscount += r.GetInt32(3);            // find the total account discount
                              }

                              szMsg += szTab + szTab + Server.HtmlEncode(r.GetString(7));
                              // The hex form of uidht is passed to Global.GetEventDesc, and its
                              // text sits between the schedule text and the fees.
                              szMsg += Global.GetEventDesc(r.GetString(0), false, false) + szSubTotal + szA + szT + szLE;
                              ++wDiscTicks;
                           }
                           r.Close();
                        }
                        szMsg += szLE;
                     }        // end competitor has multiple partners

                     // Per-member totals appear only when prices are shown.
                     if (fShowPrice)
                     {
                        szMsg += szTab + "<b>Competitor Subtotals: </b>" + szLE;

                        if (wSubtotal > 0)
                        {
                           szMsg += szTab + szTab + "Total Tickets: " + szTab + szCrncy + wSubtotal + szLE;
                        }

                        if (wTotalFees > 0)
                        {
                           szMsg += szTab + szTab + "Total Fees: " + szTab + szCrncy + wTotalFees + szLE;
                        }

                        if (wFee > 0)
                           szMsg += szTab + szTab + "Registration Fee: " + szTab + szCrncy + wFee + szLE;

                        if (wTotalDiscount > 0)
                        {
                           szMsg += szTab + szTab + "Total Discounts: " + szTab + "(" + szCrncy + wTotalDiscount + ")" + szLE;
                        }

                        // wTotalDiscount is reused as the member total of tickets plus
                        // registration plus fees minus discounts, for example 30 + 50 + 60 − 20 =
                        // 120.
                        wTotalDiscount = (int)(wSubtotal + wFee + wTotalFees - wTotalDiscount);

                        if (wTotalDiscount > 0)            // can be zero when a refund is in the database
                        {
                           szMsg += szTab + szTab + "<b>Total: " + szTab + szCrncy + wTotalDiscount + "</b>" + szLE;
                        }
                     }
                     // The asterisk note refers to times that differ from llocktime in the entry
                     // query and prints only when fLocker is set.
                     if (fLocker)
                     {
                        if (fLocker)
                        {
                           szMsg += szTab + "PLEASE NOTE: * indicates time change from printed program" + szLE;
                        }
                        else
                        {
                           szMsg += szTab + "PLEASE NOTE: Event times are not finalized as of this report" + szLE;
                        }

                     }
                     szMsg += szTE;
                  }  // end if dancer has entries

                  rsSub.Close();
               }             // fListEntries
            }
            rs.Close();

            // Removes the placeholder row added before the account query, so it exists only while
            // this report runs.
            if (lacctid == 0)
            {   // always delete the master account
                cmd.CommandText = "DELETE FROM dbacct WHERE lacctid=0";
                cmd.ExecuteNonQuery();
            }
         }     // end of one dancing
         else
         {
            // With no account row, no head is written and szMsg stays empty.
            rs.Close();
         }

         // All accumulated report HTML is written at once, after the head and heading.
         Response.Write(szMsg);

         
         Response.Write("</BODY>\n");
         Response.Write("</HTML>\n");
      }                          // end Page_Load
   }
}
