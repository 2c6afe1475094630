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
	public partial class Default : System.Web.UI.Page {
		private int		chknum;
		private double	chkam;
		private	string	szdate		= "";
		OdbcCommand		cmdInsert;

		private OdbcConnection odbcCon;
		/// <summary>
		/// Returns this page's connection, reopening it if it was never made or has stopped being
		/// open; if opening fails, the user is sent to the site's root page.
		/// </summary>
		private OdbcConnection GetOpenCon() {
			if( (odbcCon == null) || (odbcCon.State != System.Data.ConnectionState.Open) ) {
				if( odbcCon != null )
					odbcCon.Close();
				odbcCon		= Global.conEvent();
				try {
					odbcCon.Open();
				} catch {
					Response.Redirect( "../default.aspx" );
				}
			}
			return	odbcCon;
		}

		protected void Page_Unload( object sender, EventArgs e ) {
			if ( odbcCon != null )
				odbcCon.Close();
		}


		//***************************************************************
		//		Page_Load()
		//===============================================================
		//	This function sets up the SQL, Opens the database, and
		//	fill in the form fields intially.
		//===============================================================
		protected void Page_Load(object sender, EventArgs e) {
			Global.VerifyCreds(32768L);

			OdbcCommand cmd		= new OdbcCommand("", 	this.GetOpenCon());

			// The grid's data source uses the same connection string as this page's ODBC
			// connection.
			DSChecks.ConnectionString	= cmd.Connection.ConnectionString;

			// wamount holds the check number for printed checks (see PrintCheck). The next number
			// is one past the highest, so a maximum of 1041 prefills 1042.
			cmd.CommandText	= "SELECT MAX(wamount) FROM dbpayment WHERE lpown IN (1,2,3)";
			if( !IsPostBack )
				try {
					// With no matching rows, MAX returns NULL and its text is empty, so Parse
					// throws and the box keeps its current value.
					int i = Int32.Parse(cmd.ExecuteScalar().ToString()) + 1;
					ChkNo.Text	= i.ToString();
				} catch {}
			// The default date comes from the database server's clock, already in yyyy-mm-dd form.
			cmd.CommandText	= "SELECT DATE_FORMAT(CURDATE(),'%Y-%m-%d')";
			if( !IsPostBack )
				ChkDate.Text	= cmd.ExecuteScalar().ToString();
			// The return fields are cleared on every request, so they carry check data only in the
			// response to the PrintCheck postback that fills them.
			szWhoRet.Value		="";
			szForRet.Value		="";
			szAmtRet.Value		="";
			szDateRet.Value		="";
		}


		//***************************************************************
		//		MassageFields()
		//===============================================================
		//	this function is called by the RecordPayment() and PrintCheck()
		//	functions to update certain 	fields in the form.  
		//===============================================================
		protected bool MassageFields() {
			//	verify that chk num is num field
			try {
				// Each failed parse appends a line to szMsg. The insert is built only when szMsg
				// is empty, so any text already in it also blocks the insert.
				chknum	= Int32.Parse( ChkNo.Text );
			} catch{ szMsg.Value += "Check Number must be numeric value only \r\n"; }
			//	verify that chk no amount is num field
			try {
				chkam	= Double.Parse( ChkAmt.Text );
			} catch{ szMsg.Value += "Amount must be numeric value only \r\n"; }
			//	verify and make sure the date field is a date
			try {
				DateTime dt	= DateTime.Parse( ChkDate.Text );
				// Normalises the date to yyyy-mm-dd with month and day padded to two digits; month
				// 3 and day 7 give "-03-07".
				szdate		= dt.Year + "-" + dt.Month.ToString().PadLeft(2,'0') + "-" + dt.Day.ToString().PadLeft(2,'0');
			} catch	{ szMsg.Value += "Cannot parse date value entered \r\n"; }

			if( szMsg.Value.Length == 0 ) {
				// The statement is left unfinished. Each caller appends the wamount and lpown
				// values and the closing parenthesis.
				cmdInsert	= new OdbcCommand( "INSERT INTO dbpayment (drecieved,szdesc,szCategory,damount,wamount,lpown) VALUES ('", this.GetOpenCon() );
				cmdInsert.CommandText	+= szdate + "',?,?," + chkam + ",";
				cmdInsert.Parameters.AddWithValue( "@szdesc", ChkTo.Text );
				cmdInsert.Parameters.AddWithValue( "@szCategory", ChkFor.Text );
				return true;
			}
			return false;
		}


		//***************************************************************
		//		RecordPayment()
		//===============================================================
		//	This function is called by the Record Payment button on
		//	the form.  The function opens the connection to the
		//	MYSQL database, adds the text fields from the form, then
		//	executes a SQL Query.
		//===============================================================
		protected void RecordPayment(object sender, EventArgs e) {
			if( MassageFields() ) {
				// lpown 3 rows are listed as Additional Income in Summary; wamount is 0 because
				// there is no check number.
				cmdInsert.CommandText	+= "0,3)";
				cmdInsert.ExecuteNonQuery();
				DGChecks.DataBind();
			}
		}


		//***************************************************************
		//		RecordExpense()
		//===============================================================
		//	This function is called by the Record Expense button on the
		//	form.  The function opens the connection to the
		//	MYSQL database, adds the text fields from the form, then
		//	executes a SQL Query.
		//===============================================================
		protected void RecordExpense(object sender, EventArgs e) {
			if( MassageFields() ) {
				// lpown 2 rows are listed under Additional Checks and Expenses in Summary.
				cmdInsert.CommandText	+= "0,2)";
				cmdInsert.ExecuteNonQuery();
				DGChecks.DataBind();
			}
		}


		//***************************************************************
		//		PrintCheck()
		//===============================================================
		//	This function is called by the Print Check button on the form.
		// The function opens the connection to the MYSQL database,
		//	adds the text fields from the form, then	executes a SQL
		//	Query.
		//===============================================================
		protected void PrintCheck(object sender, EventArgs e) {
			if(  MassageFields() ) {
				// The check number is stored in wamount with lpown 1; these rows are listed under
				// Checks Printed in Summary.
				cmdInsert.CommandText	+= chknum + ",1)";
				cmdInsert.ExecuteNonQuery();
				DGChecks.DataBind();

				// These are set only after a successful insert, and Page_Load clears them on the
				// next request.
				szWhoRet.Value	= ChkTo.Text;
				szForRet.Value	= ChkFor.Text;
				szDateRet.Value	= szdate;
				szAmtRet.Value	= chkam.ToString();
				// Advances the number so consecutive checks are numbered in sequence.
				ChkNo.Text	= (chknum + 1).ToString();
			}
		}

		protected void Summary( object sender, EventArgs e ) {
			Response.Redirect( "Summary.aspx" );
		}


		//***************************************************************
		//		OnDGUpdating()
		//===============================================================
		//	This function uses a mysql update command to update any
		//	fields and sets them to the value entered into the text
		//	box in the check register before the record is updated in the
		//	database.  This is called by the OnRowUpdating subroutine in
		//	the DataGridView element located in the form.
		//===============================================================
		protected void OnDGUpdating(Object source, GridViewUpdateEventArgs e) {
			// damount defaults to "0". Surrounding parentheses are trimmed, so "(12.50)" is saved
			// as "12.50".
			string szAmt	= "0";
			if ( e.NewValues[4] != null ) {
				szAmt 	= e.NewValues[4].ToString();
				szAmt 	= szAmt.Trim( new char[] {'('}).Trim( new char[]{')'});
			}

			// ODBC parameters bind by position, not by name, so the AddWithValue calls must stay
			// in the same order as the ? marks.
			OdbcCommand cmd		= new OdbcCommand(
						"UPDATE dbpayment SET "
						+ "  wamount=?"
						+ ",drecieved=?"
						+ ",szdesc=?"
						+ ",szCategory=?"
						+ ",damount=?"
						+ " WHERE wpaymentid=?",
						GetOpenCon()
						);
			cmd.Parameters.AddWithValue( "@wamount",	e.NewValues[0] == null ? "0" : e.NewValues[0].ToString() );
			cmd.Parameters.AddWithValue( "@drecieved",	e.NewValues[1] == null ? ""  : e.NewValues[1].ToString() );
			cmd.Parameters.AddWithValue( "@szdesc",		e.NewValues[2] == null ? ""  : e.NewValues[2].ToString() );
			cmd.Parameters.AddWithValue( "@szCategory",	e.NewValues[3] == null ? ""  : e.NewValues[3].ToString() );
			cmd.Parameters.AddWithValue( "@damount",	szAmt );
			// The first data key of the edited row identifies the record.
			cmd.Parameters.AddWithValue( "@wpaymentid",	e.Keys[0] );
			cmd.ExecuteNonQuery();
		}


		//***************************************************************
		//		OnRowDataBound()
		//===============================================================
		//	This function is called when a row in the grid gets databound.
		//	If the row is a datarow, then it set the onclick parameter for
		//	the LinkButton to an alert asking the user if they really want
		//	to delete the entry. 
		//===============================================================
		protected void OnRowDataBound(Object source, GridViewRowEventArgs e) {
			// The description is JavaScript-encoded so quotes in it cannot end the confirm string.
			// If the user cancels the confirm, the postback does not happen.
			if( e.Row.RowType == DataControlRowType.DataRow && e.Row.FindControl("DelButton") != null ) {
					((LinkButton)e.Row.FindControl("DelButton")).Attributes.Add("onclick", 
					"javascript:return confirm('Are you sure you want to delete this record: \\r\\n" 
					+ HttpUtility.JavaScriptStringEncode( Convert.ToString( DataBinder.Eval(e.Row.DataItem, "szdesc") ) )
  					+ "')");
			}

		}
	}
}
