/*
 * Lets an account pick tickets through a chain of drop-down lists (package, seating, session,
 * section, then competitor or count) and records the purchase. Each Fill method clears every list
 * below its own and refills it from dbtix using the selections above, so they must run in that
 * order. All of them share the cmd and rs fields on one connection opened on demand. Page_Load
 * replays the indexes saved in the PELVITOTixSel cookie on first load and rewrites them on
 * postback, and AddTixInfo lowers seats left in dbtix and inserts a dbsale row.
 */
using System;
using System.Data;
using System.Linq;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Data.Odbc;

namespace Onsite_Server
{
    namespace Registration
    {
        public partial class accttix : System.Web.UI.Page
        {
            /// <summary>
            /// Shared by all the fill methods and AddTixInfo, which is why most of them clear
            /// Parameters after each query.
            /// </summary>
            private OdbcCommand cmd;
            private OdbcDataReader rs;
            private OdbcConnection odbcCon;

            /// <summary>
            /// Reuses the open connection; otherwise closes any stale one, opens a new one from
            /// Global.conEvent(), and redirects to ../default.aspx if opening throws.
            /// </summary>
            protected OdbcConnection GetOpenCon()
            {
                if( odbcCon == null || odbcCon.State != System.Data.ConnectionState.Open )
                {
                    if( odbcCon != null ) odbcCon.Close();
                    odbcCon = Global.conEvent();       // DB connect on the fly
                    try {
                        odbcCon.Open();
                    } catch
                    {
                        Response.Redirect("../default.aspx");
                    }
                }
                return odbcCon;
            }
            protected void Page_Unload( object sender, EventArgs e )
            {
                if( odbcCon != null ) odbcCon.Close();
            }
            /// <summary>
            /// Binds an integer when the trimmed text parses, so " 12" goes in as 12; any other
            /// text is bound as the original string.
            /// </summary>
            private void AddNumParam( String szName, String szVal )
            {
                int n;
                if( Int32.TryParse(szVal.Trim(), out n) ) cmd.Parameters.AddWithValue(szName, n);
                else cmd.Parameters.AddWithValue(szName, szVal);
            }
            private String AddListParams( String szList )
            {
                String[] parts = szList.Split(',');
                String szMarks = "";
                for( int i = 0; i < parts.Length; i++ )
                {
                    AddNumParam("@s" + i, parts[i]);
                    szMarks += (i > 0 ? ",?" : "?");
                }
                return szMarks;
            }
            protected void Page_Load(object sender, EventArgs e)
            {
                cmd = new OdbcCommand("", GetOpenCon());

                if( !Page.IsPostBack )
                {
                    lstPackagesFill();
                    // Replays the four saved indexes in order, filling each list only after the
                    // one above it is set; out-of-range indexes are ignored, and a missing or bad
                    // part throws so the catch leaves the remaining lists unfilled.
                    if( Request.Cookies["PELVITOTixSel"] != null )
                    {  // Attempt to initialize to prev selections
                        try {
                            String[] szSel = Request.Cookies["PELVITOTixSel"].Value.Split(',');
                            int sel = Int32.Parse(szSel[0]);
                            if( sel < lstPackage.Items.Count ) lstPackage.SelectedIndex = sel;
                            lstSeatingFill(sender, e);
                            sel = Int32.Parse(szSel[1]);
                            if( sel < lstSeating.Items.Count  ) lstSeating.SelectedIndex = sel;
                            lstSessionFill(sender, e);
                            sel = Int32.Parse(szSel[2]);
                            if( sel < lstSession.Items.Count  ) lstSession.SelectedIndex = sel;
                            lstSectionFill(sender, e);
                            sel = Int32.Parse(szSel[3]);
                            if( sel < lstSection.Items.Count  ) lstSection.SelectedIndex = sel;
                            lstCountFill(sender, e);
                        } catch{ }
                    }

                    ExprTxt1.ValidationExpression = Global.szTextExpr;
                    ExprTxt1.ErrorMessage = "Text Only";
                }
                else
                {
                    // On postback the section choice is restored from the hidden SectId field,
                    // then the cookie is rewritten with the package, seating and session indexes
                    // plus that section index.
                    try {lstSection.SelectedIndex = Int32.Parse(SectId.Value);}
                    catch{}
                    Response.Cookies["PELVITOTixSel"].Value = lstPackage.SelectedIndex + "," + lstSeating.SelectedIndex + "," 
                         + lstSession.SelectedIndex + "," + SectId.Value;
                }
            }
            // ------------------------------ package list loaded at start -------------
            public void lstPackagesFill()
            {
                btnAddTix.Enabled = pnlReqInfo.Visible = pnlHotelInfo.Visible = false;
                // need to get seating plan names for package names defined
                cmd.CommandText = "SELECT DISTINCT szpackage FROM dbtix where wsectno=0 ";
                // Unless the Manage cookie is "1", packages whose fPass has both bits 2 and 8 set
                // (0xA) are left out.
                if( "1" != Request.Cookies["Manage"].Value ) cmd.CommandText += "AND fPass&0xA!=0xA ";
                cmd.CommandText += "ORDER BY wsort, szpackage, szsectid, wcost Desc";
                rs = cmd.ExecuteReader();                            //  Package Select ------------
                lstPackage.Items.Clear();
                lstSeating.Items.Clear();
                lstSession.Items.Clear();
                lstSection.Items.Clear();
                // "-1" marks that no section is chosen.
                SectId.Value = "-1";
                lstCount.Items.Clear();
                lstPackage.Items.Add("Select Package");
                while( rs.Read() )
                {
                    lstPackage.Items.Add( rs.GetString(0) );
                }
                rs.Close();
                btnAddTix.Enabled = false;
                // Section and count changes call the page's OnSelChg script.
                lstSection.Attributes.Add("onchange", "OnSelChg()");
                lstCount.Attributes.Add("onchange", "OnSelChg()");
            }
            public void lstSeatingFill( object sender, EventArgs e )
            {
                lstSeating.Items.Clear();           // ensure blank if errors
                lstSession.Items.Clear();           // ensure blank if errors
                lstSection.Items.Clear();           // ensure blank if errors
                SectId.Value = "-1";
                lstCount.Items.Clear();             // ensure blank if errors
                lblPriceEa.Text = lblSubtotal.Text = "";
                // Index 0 is the "Select Package" prompt, so nothing below is filled until a real
                // package is chosen.
                if( lstPackage.SelectedIndex < 1 ) return;
                btnAddTix.Enabled = pnlReqInfo.Visible = pnlHotelInfo.Visible = false;
                // need to get seating plan names for package names defined
                cmd.CommandText = "SELECT DISTINCT szsectid FROM dbtix WHERE szpackage=? ";
                cmd.CommandText += "ORDER BY wsort, szpackage, szsectid, wcost DESC";
                cmd.Parameters.Clear();
                cmd.Parameters.AddWithValue("@pkg", lstPackage.SelectedItem.Text);
                rs = cmd.ExecuteReader();                            //  Seating Plan ------------
                lstSeating.Items.Add("Select Seating");
                while( rs.Read() )
                {
                    lstSeating.Items.Add( rs.GetString(0) );
                }
                rs.Close();
                cmd.Parameters.Clear();
            }
            public void lstSessionFill(object sender, EventArgs e)
            {
                lstSession.Items.Clear();           // ensure blank if errors
                lstSection.Items.Clear();           // ensure blank if errors
                SectId.Value = "-1";
                lstCount.Items.Clear();             // ensure blank if errors
                lblPriceEa.Text = lblSubtotal.Text = "";
                if( lstSeating.SelectedIndex < 1 || lstPackage.SelectedIndex < 1 ) return;
                // build list of hotel nights from integers
                String[] szHeat = new String[255];
                cmd.CommandText = "SELECT uidheat, sznotes FROM dbheat WHERE uidheat < " + 255;
                rs = cmd.ExecuteReader();            //  Hotel Nights names ------------
                while(rs.Read())
                    szHeat[rs.GetInt64(0)] = rs.GetString(1);
                rs.Close();

                pnlHotelInfo.Visible = pnlReqInfo.Visible = false;
                // Each session item's value packs fPass, croom and fdbl as "fPass, croom, fdbl"
                // followed by two spaces and a running index, e.g. "2, 3, 1  4"; later methods
                // parse it by position.
                cmd.CommandText = "SELECT DISTINCT szsession, concat(fPass,', ', croom,', ', fdbl) FROM dbtix ";
                cmd.CommandText += "WHERE szsectid=? AND  szpackage=? ";
                cmd.CommandText += "ORDER BY wsort, szsession";
                cmd.Parameters.Clear();
                cmd.Parameters.AddWithValue("@seat", lstSeating.SelectedItem.Text);
                cmd.Parameters.AddWithValue("@pkg", lstPackage.SelectedItem.Text);
                rs = cmd.ExecuteReader();            //  Session ------------
                lstSession.Items.Add("Select Session");
                int ix = 0;
                while( rs.Read() )
                {
                    ix++;
                    String szsess = rs.GetString(0);
                    // A session with no comma is read as one heat number and labelled "n) notes";
                    // text before ")" is later cut back out as the session key. A value that does
                    // not parse keeps its plain text.
                    if( szsess.IndexOf(',') < 0 )
                    {    // hotel night
                        try {
                            szsess = szsess + ") " + szHeat[Int32.Parse(szsess)];
                        }
                        catch{}
                    }
                    lstSession.Items.Add(new ListItem(szsess, rs.GetString(1) +"  " +ix));
                }
                rs.Close();
                cmd.Parameters.Clear();
            }
            public void lstSectionFill(object sender, EventArgs e)
            {
                lstSection.Items.Clear();           // ensure blank if errors
                lstCount.Items.Clear();             // ensure blank if errors
                lblPriceEa.Text =  lblSubtotal.Text = "";
                pnlReqInfo.Visible = pnlHotelInfo.Visible = false;
                if( lstSession.SelectedIndex < 1 || lstSeating.SelectedIndex < 1 || lstPackage.SelectedIndex < 1 ) return;
                // For "2, 3, 1  4" this takes 2 (the fPass part) as ix and 3 as the hotel night
                // count, since Int32.Parse allows the leading space; ix becomes every section
                // item's value and is read back as fBits.
                String szSel = lstSession.SelectedValue;
                int ix = Int32.Parse(szSel.Substring(0, szSel.IndexOf(",")));
                szSel = szSel.Substring(szSel.IndexOf(",")+1);
                int nHotel = Int32.Parse(szSel.Substring(0, szSel.IndexOf(",")));
                if( nHotel > 0 )
                {   // Build a set of combo box entries - deep coding
                    // Reads dstart's weekday as MySQL's DAYOFWEEK (Sunday = 1) minus one, and the
                    // event length in days as the inclusive date span.
                    cmd.CommandText = "SELECT DAYOFWEEK(dstart)-1, DATEDIFF(dend,dstart)+1 from _pelvito.gdbevent WHERE szid='" + Global.szEvt() +"'";
                    rs = cmd.ExecuteReader();            //  Date Select ------------
                    if( rs.Read() )
                    {
                        String[] days;
                        int nNights = Convert.ToInt32(rs.GetValue(1));
                        int nFirstDay = Convert.ToInt32(rs.GetValue(0));

                        days = new String[nNights+2];
                        // Zero becomes 7, so names start one day before dstart: a Monday start
                        // gives 1 and the list begins with "Sunday". The two extra slots hold that
                        // leading day and the day after the event.
                        if( nFirstDay == 0 ) nFirstDay = 7;
                        for( int i = 0; i < (nNights + 2); i++ )
                        {
                            switch ( nFirstDay )
                            {
                                case 1: days[i] = "Sunday"; break;
                                case 2: days[i] = "Monday"; break;
                                case 3: days[i] = "Tuesday"; break;
                                case 4: days[i] = "Wednesday"; break;
                                case 5: days[i] = "Thursday"; break;
                                case 6: days[i] = "Friday"; break;
                                case 7: days[i] = "Saturday"; break;
                                default: 
                                    days[i] = "ERR"; break;
                            }
                            if(++nFirstDay > 7 ) nFirstDay = 1;
                        }
                        rs.Close();
                        // Skips ", " after the croom part and reads one digit of fdbl; any nonzero
                        // digit means double occupancy.
                        int nFDB = Int32.Parse(szSel.Substring(szSel.IndexOf(",")+2, 1));
                        lblHotel.Text = "INCLUDES: " + nHotel + " hotel nights " + (nFDB != 0 ? "Double" : "Single") + " occupancy starting:";
                        lstStartDay.Items.Clear();
                        // Start days stop where the stay would run past the list: 5 names with 2
                        // nights give 4 start days, and at least one day is always listed.
                        int nStartMax = days.Length - nHotel + 1;
                        if( nStartMax < 1 ) nStartMax = 1;
                        for( int i = 0; i < nStartMax; i++ )
                        {
                            lstStartDay.Items.Add(days[i]);
                        }
                        lstStartDay.SelectedIndex = 0;
                        lblHotel.Visible = pnlHotelInfo.Visible = lstStartDay.Visible = true;
                    }
                }
                // The ") notes" label is cut off so only the session key, a single number or a
                // comma list, is bound.
                String szSect = lstSession.SelectedItem.Text;
                if( szSect.IndexOf(')') > 0 )
                    szSect = szSect.Substring(0, szSect.IndexOf(')'));
                cmd.Parameters.Clear();
                cmd.Parameters.AddWithValue("@seat", lstSeating.SelectedItem.Text);
                // @seat is added before AddListParams runs while the string is built, keeping the
                // ? order; rows with wsectno 0, which lstCountFill reads for the price, are
                // excluded.
                cmd.CommandText = "SELECT DISTINCT wsectno FROM dbtix WHERE  szsectid=? AND szsession IN ("+ AddListParams(szSect) +") AND wsectno>0 ORDER BY wsectno";
                rs = cmd.ExecuteReader();                            //  Section ------------
                lstSection.Items.Add("Select Section");
                while( rs.Read() )
                {
                    lstSection.Items.Add( new ListItem(rs.GetString(0), "" + ix) );
                }
                rs.Close();
                cmd.Parameters.Clear();
            }
            public void lstCountFill( object sender, EventArgs e )
            {
                // Remembers the current choice so it can be restored after the rebuild when it is
                // still in range.
                int nIndx = lstCount.SelectedIndex;
                lstCount.Items.Clear();             // ensure blank if errors
                lblPriceEa.Text =  lblSubtotal.Text = "";
                btnAddTix.Enabled = pnlReqInfo.Visible = false;
                if( lstSession.SelectedIndex < 1 || lstSeating.SelectedIndex < 1 || lstPackage.SelectedIndex < 1 || lstSection.SelectedIndex < 1 ) return;

                int price = 0;
                String szSect = lstSession.SelectedItem.Text;     // retrieve FK list, may be hotel nights
                if( szSect.IndexOf(')') > 0 )
                    szSect = szSect.Substring(0, szSect.IndexOf(')'));
                // The wsectno 0 row for this seating, package and session gives the unit price and
                // any szReq prompt.
                cmd.CommandText = "SELECT wcost, szReq FROM dbtix WHERE szsectid=? AND szpackage=? AND szsession =? AND wsectno=0 ";
                cmd.Parameters.Clear();
                cmd.Parameters.AddWithValue("@seat", lstSeating.SelectedItem.Text);
                cmd.Parameters.AddWithValue("@pkg", lstPackage.SelectedItem.Text);
                cmd.Parameters.AddWithValue("@sess", szSect);
                rs = cmd.ExecuteReader();                     //  Get Price & other single item info -----
                String szReq = "";
                if( rs.Read() )
                {   price = rs.GetInt32(0);
                    szReq = rs.GetString(1);
                }
                if( szReq.Length > 0 )
                {   lblReqInfo.Text = "Please Enter " + szReq + ": ";
                    pnlReqInfo.Visible = true;
                }
                lblPriceEa.Text = "$" + price + " Each";
                lblSubtotal.Text = "";
                rs.Close();
                cmd.Parameters.Clear();

                // The section value is the session's fPass number; above 1 the item is sold per
                // competitor, otherwise by count.
                int fBits = Int32.Parse(lstSection.SelectedValue);
                if( fBits > 1 )
                {   // non-'free' item
                    lstCount.Items.Add("Select Competitor");
                    String szClass = "";
                    // Bit 2 keeps non-'P' types and bit 8 keeps type 'P'; if both are set the bit
                    // 8 filter wins unless a manager clears it below.
                    if((fBits & 2) != 0 ) szClass = " AND chType!='P' ";  // adult only
                    if((fBits & 8) != 0 ) szClass = " AND chType='P' ";   // pro only

                    // Bit 4, or the Manage cookie being "1", adds a Non-Competitor choice with
                    // value 0.
                    if((fBits & 4) !=0 || "1" == Request.Cookies["Manage"].Value )
                    {
                        int i = lstCount.Items.Count;
                        lstCount.Items.Add("(Non-Competitor)");
                        lstCount.Items[i].Value = "0";
                        if(  "1" == Request.Cookies["Manage"].Value )
                            if((fBits & 10) == 10 ) szClass = "";   // override qualifiers if manager and adult & pro enabled
                    }
                    // The temporary table gathers competitors who lead or follow in the account's
                    // entries plus those the account owns directly; UNION drops repeated rows.
                    cmd.CommandText = "DROP TEMPORARY TABLE IF EXISTS tmptbl";
                    cmd.ExecuteNonQuery();
                    cmd.CommandText = "CREATE TEMPORARY TABLE tmptbl (`lId` INTEGER UNSIGNED NOT NULL DEFAULT 0,`szName`  VARCHAR(100) NOT NULL DEFAULT '',`chRes` CHAR(10) NOT NULL DEFAULT '  ', `ffee` INTEGER NOT NULL)";
                    cmd.ExecuteNonQuery();
                    cmd.CommandText = "INSERT INTO tmptbl (lId, szName,ffee) ";
                    cmd.CommandText += "(select distinct lidlead, concat(szlast,', ', szfirst), ffees from dbentry, dbcomp where leown=?" + szClass+ " AND lidno=lidlead order by szlast, szfirst) UNION ";
                    cmd.CommandText += "(select distinct lidfollow, concat(szlast,', ', szfirst), ffees from dbentry, dbcomp where leown=?" + szClass+ " AND lidno=lidfollow  order by szlast, szfirst) UNION ";
                    cmd.CommandText += "(select distinct lidno, concat(szlast,', ', szfirst), ffees from dbcomp where lcown=?" + szClass+ " order by szlast, szfirst)";
                    cmd.Parameters.Clear();
                    // The same AcctID is bound to all three owner placeholders.
                    for( int n = 0; n < 3; n++ )
                        cmd.Parameters.AddWithValue("@acct" + n, Request.Cookies["AcctID"].Value);
                    cmd.ExecuteNonQuery(); 
                    cmd.Parameters.Clear();
                    // Anyone whose id appears space-delimited in a sale's member list is marked
                    // reserved; then anyone with nonzero fees is marked paid, overwriting that
                    // mark.
                    cmd.CommandText = "UPDATE tmptbl, dbsale SET chRes=' - Rsvd' WHERE INSTR(szmemblist,concat(' ',lid,' '))>0";
                    cmd.ExecuteNonQuery();
                    cmd.CommandText = "UPDATE tmptbl SET chRes=' -Paid' WHERE ffee!=0" ;
                    cmd.ExecuteNonQuery();
                    cmd.CommandText = "SELECT lid, concat(szName, chRes) FROM tmptbl order by chRes, szName" ;
                    rs = cmd.ExecuteReader();                            //  Competitors ------------
                    while( rs.Read() )
                    {
                        int i = lstCount.Items.Count;
                        lstCount.Items.Add(rs.GetString(1));
                        lstCount.Items[i].Value = "" + rs.GetValue(0);
                    }
                    rs.Close();
                    cmd.CommandText = "DROP TEMPORARY TABLE IF EXISTS tmptbl";
                    cmd.ExecuteNonQuery();
                    lblSubtotal.Text = "$" + price;
                } else
                {
                    lstCount.Items.Add("Select Count");
                    cmd.Parameters.Clear();
                    cmd.Parameters.AddWithValue("@seat", lstSeating.SelectedItem.Text);
                    AddNumParam("@sectno", lstSection.SelectedItem.Text);
                    // Seats available is the smallest cavail among the listed sessions, so a count
                    // must fit every one of them.
                    cmd.CommandText = "SELECT min(cavail) FROM  dbtix WHERE fPass=0 AND szsectid=? AND wsectno=? AND szsession IN (" + AddListParams(szSect) +")";
                    rs = cmd.ExecuteReader();                            //  Free Item ---------------
                    if( rs.Read() )
                    {
                        int i, cnt = Convert.ToInt32(rs.GetValue(0));
                        for( i = 1; i <= cnt; i++ )
                        {
                            // The list offers at most 50.
                            if( i > 50 ) break;
                            lstCount.Items.Add("" + i);
                        }
                    }
                }
                // Item 0's value carries the unit price for lstCountSelected and AddTixInfo.
                lstCount.Items[0].Value = ""+ price;
                rs.Close();
                cmd.Parameters.Clear();
                if( nIndx < lstCount.Items.Count ) lstCount.SelectedIndex = nIndx;
            }

            public void lstCountSelected(object sender, EventArgs e)
            {
                if( lstCount.SelectedIndex < 1 ) return;
                int fBits = Int32.Parse(lstSection.SelectedValue);
                // Count items sit at index n for count n, so the subtotal is index × price: 3 at
                // $40 gives $120. A competitor item costs one unit price.
                int price = Int32.Parse(lstCount.Items[0].Value);
                if( fBits > 1 )
                    lblSubtotal.Text = "$" + price;
                else
                    lblSubtotal.Text =  "$" + (lstCount.SelectedIndex * price);

                if( lstCount.SelectedIndex > 0 )
                    btnAddTix.Enabled = true;
            }
            public void AddTixInfo(object sender, EventArgs e)
            {
                if( lstSeating.SelectedIndex < 1 || lstSession.SelectedIndex < 1 || lstSection.SelectedIndex < 1 || lstCount.SelectedIndex < 1 )
                {
                    return;
                }
                // get needed string values since we can't count on control values being there later
                String szPackage = lstPackage.SelectedItem.Text;
                String szSect = lstSeating.SelectedItem.Text;
                String szSectn = lstSection.SelectedItem.Text;
                String szSess =  lstSession.SelectedItem.Text;
                String szMembList = "";
                int nCount = lstCount.SelectedIndex;
                // The chosen start day is stored 1-based in iroom.
                int ndbl = lstStartDay.SelectedIndex + 1;
                if( szSess.IndexOf(')') > 0 )
                    szSess = szSess.Substring(0, szSess.IndexOf(')'));
                // Reverse lookup the key indices
                String szSel = lstSession.SelectedValue;
                szSel = szSel.Substring(szSel.IndexOf(",") + 1);
                int nKHotel = Int32.Parse(szSel.Substring(0, szSel.IndexOf(",")));
                int nKdbl = Int32.Parse(szSel.Substring(szSel.IndexOf(",") + 2, 1));
                // For competitor items the member list holds the chosen id wrapped in spaces, the
                // form the reserved-marker search matches, and the count is forced to 1.
                if( Int32.Parse(lstSection.SelectedValue) > 1 )
                {
                    szMembList = " " + lstCount.SelectedValue + " ";
                    nCount = 1;
                }
                int price = Int32.Parse(lstCount.Items[0].Value);
                int total = price * nCount;      // printed info may not check out at times (like adding additional paid item. oh well)

                String szReqInfo = "";
                if( pnlReqInfo.Visible == true ) szReqInfo = edReqInfo.Text;
                cmd.Parameters.Clear();
                cmd.Parameters.AddWithValue("@seat", szSect);
                AddNumParam("@sectno", szSectn);
                // The count is written into the SQL; any exception from this update is reported as
                // too few seats and no sale row is inserted.
                cmd.CommandText = "UPDATE dbtix SET cAvail=cAvail-"+ nCount +" WHERE szsectid=? AND wsectno=? AND szsession IN ("+ AddListParams(szSess) +")";
                //updating dbtix

                try {
                    cmd.ExecuteNonQuery();
                } catch {
                    cmd.Parameters.Clear();
                    szMsg.Value = "Not enough seats available for this reservation. Please try fewer seats, or a different section";
                    return;
                }
                cmd.Parameters.Clear();

                // Records the sale with today's date and the AcctID owner, with subtotal and
                // amount due both set to price × count, plus the hotel nights, occupancy digit and
                // start day.
                cmd.CommandText = "INSERT INTO dbsale (dstamp,lsown,szsectid,szpackage,wsectno,szsession,cseats,wsubtotal,wpmtdue,szmemblist,croom,fdbl,iroom, sznote) "
                        +"VALUES (CurDate(),?,?,?,?,?,'" + nCount+"','" 
                        +total + "','" +total + "',?,'" + nKHotel + "','" + nKdbl+ "','" + ndbl + "',?)";
                cmd.Parameters.Clear();
                cmd.Parameters.AddWithValue("@own", Request.Cookies["AcctID"].Value);
                cmd.Parameters.AddWithValue("@seat", szSect);
                cmd.Parameters.AddWithValue("@pkg", szPackage);
                cmd.Parameters.AddWithValue("@sectno", szSectn);
                cmd.Parameters.AddWithValue("@sess", szSess);
                cmd.Parameters.AddWithValue("@memb", szMembList);
                // Apostrophes in the note become backticks.
                cmd.Parameters.AddWithValue("@note", szReqInfo.Replace("'", "`"));
                    cmd.ExecuteNonQuery();
                cmd.Parameters.Clear();
                // Set to "1" only after the sale row is inserted.
                fPostBack.Value = "1";
            }

        }
    }
}
