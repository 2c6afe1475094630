/*
 * Builds an HTML financial summary of accounts by adding up entry fees, registration fees, ticket
 * sales and payments in a per-connection memory temporary table, then writing one row per account
 * and a totals row into form1. GetOpenCon opens one connection that all statements share, and
 * Page_Unload closes it. The temporary table is dropped, created, filled, collapsed to one row per
 * account, then given discounts, names and an order before the display queries read it. The query
 * string due=1 limits the output to nonzero balances.
 */
using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;
using System.Data.Odbc;
using System.Data;

namespace Onsite_Server.Reports
{
    public partial class finsum : System.Web.UI.Page
    {
        /// <summary>
        /// The temporary table exists only in this connection's session, so every statement on the
        /// page has to run on it.
        /// </summary>
        OdbcConnection odbcCon = null;

        OdbcConnection GetOpenCon()
        {
            // A connection that is missing or not open is replaced with a new one from
            // Global.conEvent.
            if (odbcCon == null || odbcCon.State != System.Data.ConnectionState.Open)
            {
                if(odbcCon != null)
                    odbcCon.Close();
                odbcCon = Global.conEvent();
                try
                {
                    odbcCon.Open();
                }
                catch
                {
                    // If opening fails, the request is sent to the site's default page.
                    Response.Redirect("../default.aspx");
                }
            }
            return odbcCon;
        }
        protected void Page_Unload(object sender, EventArgs e)
        {
            if (odbcCon != null)
                odbcCon.Close();
        }

        protected void Page_Load(object sender, EventArgs e)
        {
            form1.InnerHtml = "\t<table width=875px class=t2n><tr><td colspan=8 class=t1b align=center>Account Financial Summary";


            bool bDue = false;
            // A missing parameter becomes an empty string, so only the exact value "1" turns on
            // the filter.
            if ((Request.QueryString["due"] ?? "") == "1")
            {
                bDue = true;
                form1.InnerHtml += " - Balance Due";
            }
            form1.InnerHtml += "<span class=t2n><br></span></td></tr><tr class=t2b><td width=100px >First</td><td width=100px >Last</td><td width=80px >Account #</td><td width=85px align=right>Entry Fees</td><td width=85px align=right>Reg. Fees</td><td width=85px align=right>Tickets</td><td width=85px align=right>Discounts</td><td width=85px align=right>Total Due</td><td width=85px align=right>Payments</td><td width=85px align=right>Balance</td></tr>";

            OdbcCommand odbcCmd = new OdbcCommand("", GetOpenCon());

            //Fees on Entries made by Account
            odbcCmd.CommandText = "DROP TEMPORARY TABLE IF EXISTS bldtbl";
            odbcCmd.ExecuteNonQuery();

            odbcCmd.CommandText = "CREATE TEMPORARY TABLE bldtbl (`id` INTEGER UNSIGNED NOT NULL DEFAULT 0, `fn`  VARCHAR(30) NOT NULL DEFAULT '',`ln`  VARCHAR(30) NOT NULL DEFAULT '',`reg` INTEGER NOT NULL DEFAULT 0,`fee` INTEGER NOT NULL DEFAULT 0,`tix` INTEGER NOT NULL DEFAULT 0,`pmt` INTEGER NOT NULL DEFAULT 0,`disc` INTEGER NOT NULL DEFAULT 0,`bal` INTEGER NOT NULL DEFAULT 0) ENGINE=Memory";
            odbcCmd.ExecuteNonQuery();

            // Each of these inserts adds its own rows, with one amount filled and the rest left at
            // 0; for example, account 7 with entries totalling 40 and a payment of 25 gives rows
            // (7, fee=40) and (7, pmt=25).
            odbcCmd.CommandText = "INSERT INTO bldtbl (id,fee) SELECT leown, sum(weventfee) from dbentry group by leown";
            odbcCmd.ExecuteNonQuery();

            //Reg Fees on competitors made by Account
            odbcCmd.CommandText = "INSERT INTO bldtbl (id,reg) SELECT lcown, sum(wRegFee) from dbcomp group by lcown";
            odbcCmd.ExecuteNonQuery();

            // Tickets purchased by Account
            odbcCmd.CommandText = "INSERT INTO bldtbl (id,tix) SELECT lsown, sum(wsubtotal) from dbsale group by lsown";
            odbcCmd.ExecuteNonQuery();

            // Payments made by Account
            odbcCmd.CommandText = "INSERT INTO bldtbl (id,pmt) SELECT lpown, sum(wamount) from dbpayment group by lpown";
            odbcCmd.ExecuteNonQuery();

            // Merges the partial rows into one 'Master' row per id, so account 7 becomes (7,
            // 'Master', fee=40, pmt=25).
            odbcCmd.CommandText = "INSERT INTO bldtbl (id,fn,fee,reg,tix,pmt) SELECT id,'Master', sum(fee), sum(reg), sum(tix), sum(pmt) from bldtbl where fn!='Master' group by id";
            odbcCmd.ExecuteNonQuery();

            // Removes the partial rows and any id below 3.
            odbcCmd.CommandText = "DELETE FROM bldtbl WHERE fn!='Master' OR id<3";
            odbcCmd.ExecuteNonQuery();

            odbcCmd.CommandText = "UPDATE bldtbl,dbacct SET disc=wdiscount WHERE lacctid=id";
            odbcCmd.ExecuteNonQuery();

            OdbcDataReader ds;
            // A second command runs the updates while the reader on odbcCmd is still open on the
            // same connection.
            OdbcCommand odbcCmd2 = new OdbcCommand("", GetOpenCon());
            odbcCmd.CommandText = "Select Id FROM bldtbl";
            ds = odbcCmd.ExecuteReader();

            while (ds.Read())
            {
                int id = ds.GetInt32(0);
                // Replaces disc with the package discount plus the account discount that Global
                // computes for the id.
                odbcCmd2.CommandText = "UPDATE bldtbl SET disc=" + (Global.CalcPkgDisc(0, (uint)id, odbcCmd.Connection) + Global.CalcAcctDisc((uint)id, odbcCmd.Connection)) + " WHERE id=" + id;
                odbcCmd2.ExecuteNonQuery();

            }
            ds.Close();

            // fee due needs to be zero for total to work later.
            odbcCmd.CommandText = "Update dbentry SET wfeedue=0";
            Global.ExecuteNonQuery(odbcCmd);

            // Final touches
            odbcCmd.CommandText = "UPDATE bldtbl,dbacct SET fn=szfirst, ln=szlast, bal=(fee+reg+tix-pmt-disc) WHERE id=lacctid";
            // The balance is fee+reg+tix-pmt-disc; for example, 40+0+0-25-5 gives 10.
            odbcCmd.ExecuteNonQuery();

            // Alphabetize it
            odbcCmd.CommandText = "ALTER TABLE bldtbl ORDER BY ln, fn";
            // Sets the stored row order, so the unfiltered query, which has no ORDER BY, lists
            // rows by last name and then first name.
            odbcCmd.ExecuteNonQuery();

            // Display it
            odbcCmd.CommandText = @"SELECT cast(concat('<tr><td>',REPLACE(REPLACE(fn,'&','&amp;'),'<','&lt;'),'</td><td>',REPLACE(REPLACE(ln,'&','&amp;'),'<','&lt;'),'</td><td>',id,'</td><td align=right>',fee,'.00</td><td align=right>',reg,'.00</td><td align=right>',tix,'.00</td><td align=right>',disc,'.00</td><td align=right>',(fee+reg+tix-disc),'.00</td><td align=right>',pmt,'.00</td><td align=right>',bal,'.00','</td></tr>') as char)  FROM bldtbl ";
            // bal/ABS(bal) is 1 for an amount owed and -1 for a credit, so accounts that owe come
            // before credits, each group in alphabetical order.
            if (bDue)
                odbcCmd.CommandText += " WHERE bal!=0 ORDER BY (bal/ABS(bal)) desc, ln, fn";
            // The SQL escapes & and < in names before building the markup, and adds ".00" after
            // the whole-number amounts.
            ds = odbcCmd.ExecuteReader();
            while (ds.Read())
            {
                if (!ds.IsDBNull(0))
                    form1.InnerHtml += ds.GetString(0) + "\r\n";
            }
            ds.Close();
            // Uses the same bal filter, so the totals match the rows shown.
            odbcCmd.CommandText = @"SELECT cast(concat('<tr><td colspan=3 align=right class=t2b style=""border-top: black solid"">Total:</td><td align=right style=""border-top: black solid"">',sum(fee),'.00</td><td align=right style=""border-top: black solid"">',sum(reg),'.00</td><td align=right style=""border-top: black solid"">',sum(tix),'.00</td><td align=right style=""border-top: black solid"">',sum(disc),'.00</td><td align=right style=""border-top: black solid"">',(sum(fee)+sum(reg)+sum(tix)-sum(disc)),'.00</td><td align=right style=""border-top: black solid"">',sum(pmt),'.00</td><td align=right style=""border-top: black solid"">',sum(bal),'.00','</td></tr>') as char)  FROM bldtbl ";
            if (bDue)
                odbcCmd.CommandText += " WHERE bal!=0";
            ds = odbcCmd.ExecuteReader();
            // When no rows match, the sums are NULL, so concat gives NULL and no totals row is
            // written.
            if (ds.Read() && !ds.IsDBNull(0))
                form1.InnerHtml += ds.GetString(0) + "\r\n";
            ds.Close();
            form1.InnerHtml += "</table>";

            // Drops the table once it has been read; the DROP at the start deals with a table
            // already on the connection.
            odbcCmd.CommandText = "DROP TEMPORARY TABLE IF EXISTS bldtbl";
            odbcCmd.ExecuteNonQuery();
        }
    }
}
