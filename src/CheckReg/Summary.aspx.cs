/*
 * Writes a four-column HTML summary of dbpayment directly to the response. The income section
 * shows the total of lpown values above 100, the itemized and total lpown 3 rows, then a combined
 * total. The expense section lists lpown 1 rows, then lpown 2 rows, and closes with their total.
 * In Default.aspx.cs, PrintCheck stores lpown 1 with the check number in wamount, RecordExpense
 * stores 2 and RecordPayment stores 3, both with wamount 0. One command and one connection from
 * Global.conEvent serve every query, and the connection is closed at the end.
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

namespace Onsite_Server.CheckReg {
    public partial class Summary : System.Web.UI.Page {
		//***************************************************************
		//		Page_Load()
		//===============================================================
		//	this function sends a printable Summary of all entries in
		//	the check register back to the client. 
		//***************************************************************
		protected void Page_Load( object sender, EventArgs e ) {
			Global.VerifyCreds( 32768L );

			OdbcCommand		cmd		= new OdbcCommand( "", Global.conEvent() );
			OdbcDataReader	reader;
			cmd.Connection.Open();

			// This row of four empty cells sets the column count that later colspan values rely
			// on.
			Response.Write( "<table><tr><td></td><td></td><td></td><td></td></tr>" );
			Response.Write( "<tr><td  colspan=4 align=center><b>INCOME</b></td></tr>" );
			// FORMAT(x,2) gives two decimals. SUM over no rows is NULL, which comes back as
			// DBNull, whose ToString is empty, so the cell shows only "$".
			cmd.CommandText	= "SELECT FORMAT(sum(wamount),2) FROM dbPayment WHERE lpown>100";
			Response.Write( "<tr><td colspan=3><b>Account Income - See Account Summary</b></td><td align=right>$"
					+ cmd.ExecuteScalar().ToString()
					+ "</td></tr>" );
			Response.Write( "<tr><td colspan=4><b>Additional Income</b></td></tr>" );
			// Text columns from the database are HTML-encoded before writing, while the FORMAT
			// amount strings are written as they are.
			cmd.CommandText	= "SELECT szDesc, FORMAT(damount,2)  FROM dbpayment WHERE lpown=3 order by drecieved";
			reader	= cmd.ExecuteReader();
			while ( reader.Read() ) {
				Response.Write( "<tr><td></td><td colspan=2>"
						+ HttpUtility.HtmlEncode( reader.GetString(0) )
						+ "</td><td align=right>$"
						+ reader.GetString(1)
						+ "</td></tr>");
			}
			// Each reader is closed before the shared command runs its next query on the same
			// connection.
			reader.Close();
			cmd.CommandText	= "SELECT FORMAT(sum(damount),2) FROM dbPayment WHERE lpown=3";
			Response.Write( "<tr><td></td><td colspan=2 ><b>Total Additional Income</b></td><td align=right>$"
					+ cmd.ExecuteScalar().ToString()
					+ "</td></tr>" );
			// Adds damount and wamount over every row with lpown above 2, so this figure covers
			// the lpown 3 rows and the lpown values above 100.
			cmd.CommandText	= "SELECT FORMAT(sum(damount+wamount),2) FROM dbPayment WHERE lpown>2";
			Response.Write( "<tr><td colspan=2><td align=right><b>Total  Income</b></td><td align=right><b>$"
					+ cmd.ExecuteScalar().ToString()
					+ "</b></td></tr>" );
			Response.Write( "<tr><td colspan=4 align=center><b>EXPENSES</b></td></tr>" );
			Response.Write( "<tr><td colspan=4 ><b>Checks Printed</b></td></tr>" );
			Response.Write( "<tr style='font-weight:bold'><td align=center>Num.</td><td align=center>To</td><td align=center>Note</td><td align=center>Amount</td></tr>" );
			// Shows a blank number when wamount is 0, and the check number stored by PrintCheck
			// otherwise.
			cmd.CommandText	= "SELECT if(wamount=0,'',wamount),szDesc,szCategory, FORMAT(damount,2)  FROM dbpayment WHERE lpown=1 order by drecieved";
			reader	= cmd.ExecuteReader();
			while ( reader.Read() ) {
				Response.Write( "<tr><td>"
						+ reader.GetString(0)
						+ "</td><td>"
						+ HttpUtility.HtmlEncode( reader.GetString(1) )
						+ "</td><td>"
						+ HttpUtility.HtmlEncode( reader.GetString(2) )
						+ "</td><td align=right>$"
						+ reader.GetString(3)
						+ "</td></tr>" );
			}
			reader.Close();
			Response.Write( "<tr><td colspan=4><b>Additional Checks and Expenses</b></td></tr>" );
			Response.Write( "<tr style='font-weight:bold'><td align=center></td><td align=center>To</td><td align=center>Note</td><td align=center>Amount</td></tr>" );
			// Same layout as printed checks; RecordExpense stores wamount 0, so this number column
			// is blank for those rows.
			cmd.CommandText	= "SELECT concat(if(wamount=0,'',wamount)), szDesc, szCategory, FORMAT(damount,2)  FROM dbpayment WHERE lpown=2 order by drecieved";
			reader	= cmd.ExecuteReader();
			while ( reader.Read() ) {
				Response.Write( "<tr><td>"
						+ reader.GetString(0)
						+ "</td><td>"
						+ HttpUtility.HtmlEncode( reader.GetString(1) )
						+ "</td><td>"
						+ HttpUtility.HtmlEncode( reader.GetString(2) )
						+ "</td><td align=right>$"
						+ reader.GetString(3)
						+ "</td></tr>" );
			}
			reader.Close();

			// The expense total counts only damount and covers both the printed-check rows and the
			// expense rows.
			cmd.CommandText	= "SELECT FORMAT(sum(damount),2) FROM dbPayment WHERE lpown=1 OR lpown=2";
			Response.Write( "<tr><td colspan=2></td><td align=right><b>Total  Expenses</b></td><td align=right> <b>$"
					+ cmd.ExecuteScalar().ToString() + "</b></td></tr>" );
			Response.Write( "</table>" );
			cmd.Connection.Close();
		}
	}
}
