/*
 * Renders a page for printing a check straight to the response, with no page markup involved.
 * Page_Load reads payee, memo, date and amount from the query string and fills szCheckTbl, a
 * template of absolutely positioned divs with three blocks on one letter-size page. SzNumAmount
 * writes the amount as digits in every block. SzTextAmount writes it in words in the top block
 * only. Text values are HTML-encoded before insertion, while the amount is parsed as a double and
 * rendered by the two helpers.
 */
using System;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;

namespace Onsite_Server.CheckReg {
    public partial class PrintCheck : System.Web.UI.Page {
        /// <summary>
        /// Placeholders are plain words swapped by string.Replace, which replaces every occurrence,
        /// so each of txtDate, txtWho, txtFor and txtDollars fills all three blocks; the blocks sit
        /// at top offsets 0, 233 and 470pt.
        /// </summary>
        private string szCheckTbl =
            "<div style='position:relative; top:54pt; left:60pt; width:460pt; height:620pt;'>"
				+ "<div style='position:absolute; top:0pt;   left:400pt;'>txtDate</div>"
				+ "<div style='position:absolute; top:32pt;  left:0pt;  '>txtWho</div>"
				+ "<div style='position:absolute; top:32pt;  left:400pt;'>txtDollars</div>"
				+ "<div style='position:absolute; top:58pt;  left:0pt;  '>txtAmount</div>"
				+ "<div style='position:absolute; top:120pt; left:0pt;  '>txtFor</div>"

				+ "<div style='position:absolute; top:233pt; left:400pt;'>txtDate</div>"
				+ "<div style='position:absolute; top:265pt; left:0pt;  '>txtWho</div>"
				+ "<div style='position:absolute; top:265pt; left:400pt;'>$txtDollars</div>"
				+ "<div style='position:absolute; top:290pt; left:0pt;  '>txtFor</div>"

				+ "<div style='position:absolute; top:470pt; left:400pt;'>txtDate</div>"
				+ "<div style='position:absolute; top:500pt; left:0pt;  '>txtWho</div>"
				+ "<div style='position:absolute; top:500pt; left:400pt;'>$txtDollars</div>"
				+ "<div style='position:absolute; top:526pt; left:0pt;  '>txtFor</div>"
			+ "</div>";


		//***************************************************************
		//		SzTextAmount()
		//===============================================================
		//	This function takes a double randam converts it to text.
		//***************************************************************
		private string SzTextAmount( double lAmt ) {
			// The cast truncates to whole dollars, and the cents are the rounded remainder, so
			// 1234.56 gives wDol 1234 and wCent 56.
			uint		wDol	= (uint)lAmt;
			uint		wCent	= (uint)Math.Round(lAmt * 100 - wDol * 100);
			string		szOut	= "";
			string		szCent	= "no";

			// Zero cents reads "no", and other values get two digits, so 7 becomes "07" and 56
			// stays "56".
			if ( wCent > 9 )
				szCent	= wCent.ToString();
			else if ( wCent > 0 )
				szCent	= "0" + wCent;

			// Keeps only the thousands multiple, so 1234 gives 1000 and "ONE THOUSAND ". Values of
			// 11000 and above hit the default case.
			switch ( wDol - wDol % 1000 ) {
				case 1000:	szOut += "ONE THOUSAND ";	break;
				case 2000:	szOut += "TWO THOUSAND ";	break;
				case 3000:	szOut += "THREE THOUSAND ";	break;
				case 4000:	szOut += "FOUR THOUSAND ";	break;
				case 5000:	szOut += "FIVE THOUSAND ";	break;
				case 6000:	szOut += "SIX THOUSAND ";	break;
				case 7000:	szOut += "SEVEN THOUSAND ";	break;
				case 8000:	szOut += "EIGHT THOUSAND ";	break;
				case 9000:	szOut += "NINE THOUSAND ";	break;
				case 10000:	szOut += "TEN THOUSAND ";	break;
				default:
					if ( wDol >= 1000 ) {
						// The default case spells wDol/1000 by recursion and cuts the " and
						// no/100" suffix off that result, so 25000 gives "TWENTY FIVE " plus
						// "THOUSAND ".
						string szTh = SzTextAmount( wDol / 1000 );
						szOut += szTh.Substring( 0, szTh.Length - " and no/100".Length ) + "THOUSAND ";
					}	break;
			}
			// Drops the thousands, so 1234 leaves 234.
			wDol	%= 1000;

			// Takes the hundreds multiple, so 234 gives 200 and "TWO HUNDRED ".
			switch ( wDol - wDol % 100 ) {
				case 100:	szOut += "ONE HUNDRED ";	break;
				case 200:	szOut += "TWO HUNDRED ";	break;
				case 300:	szOut += "THREE HUNDRED ";	break;
				case 400:	szOut += "FOUR HUNDRED ";	break;
				case 500:	szOut += "FIVE HUNDRED ";	break;
				case 600:	szOut += "SIX HUNDRED ";	break;
				case 700:	szOut += "SEVEN HUNDRED ";	break;
				case 800:	szOut += "EIGHT HUNDRED ";	break;
				case 900:	szOut += "NINE HUNDRED ";	break;
			}
			// Leaves the last two digits, so 234 gives 34.
			wDol	%= 100;

			// 34 gives 30 and "THIRTY ". For 10 to 19 the inner switch spells the whole word and
			// zeroes wDol, so the ones switch below adds nothing; 13 gives only "THIRTEEN ".
			switch ( wDol - wDol % 10 ) {
				case 10:
					switch ( wDol ) {
						case 10:	szOut += "TEN ";		wDol = 0;	break;
						case 11:	szOut += "ELEVEN ";		wDol = 0;	break;
						case 12:	szOut += "TWELVE ";		wDol = 0;	break;
						case 13:	szOut += "THIRTEEN ";	wDol = 0;	break;
						case 14:	szOut += "FOURTEEN ";	wDol = 0;	break;
						case 15:	szOut += "FIFTEEN ";	wDol = 0;	break;
						case 16:	szOut += "SIXTEEN ";	wDol = 0;	break;
						case 17:	szOut += "SEVENTEEN ";	wDol = 0;	break;
						case 18:	szOut += "EIGHTEEN ";	wDol = 0;	break;
						case 19:	szOut += "NINETEEN ";	wDol = 0;	break;
					}	break;
				case 20:	szOut += "TWENTY ";		break;
				case 30:	szOut += "THIRTY ";		break;
				case 40:	szOut += "FOURTY ";		break;
				case 50:	szOut += "FIFTY ";		break;
				case 60:	szOut += "SIXTY ";		break;
				case 70:	szOut += "SEVENTY ";	break;
				case 80:	szOut += "EIGHTY ";		break;
				case 90:	szOut += "NINETY ";		break;
			}

			// A ones digit of 0 adds no word, so an amount under one dollar produces only the
			// suffix.
			switch ( wDol % 10 ) {
				case 1:		szOut += "ONE ";		break;
				case 2:		szOut += "TWO ";		break;
				case 3:		szOut += "THREE ";		break;
				case 4:		szOut += "FOUR ";		break;
				case 5:		szOut += "FIVE ";		break;
				case 6:		szOut += "SIX ";		break;
				case 7:		szOut += "SEVEN ";		break;
				case 8:		szOut += "EIGHT ";		break;
				case 9:		szOut += "NINE ";		break;
			}
			// Each word carries a trailing space, so 1234.56 yields "ONE THOUSAND TWO HUNDRED
			// THIRTY FOUR  and 56/100", with two spaces before "and".
			szOut	+= " and " + szCent + "/100";
			return szOut;
		}


		//***************************************************************
		//		SzNumAmount()
		//===============================================================
		//	This function takes a double in xxx.xx format and converts it
		//	to a string of xxx.xx format
		//***************************************************************
		private string SzNumAmount( double lAmt ) {
			// Uses the same dollar and cent split as SzTextAmount, so 1234.5 gives 1234 and 50.
			uint	wDol	= (uint)lAmt;
			uint	wCent	= (uint)Math.Round(lAmt * 100 - wDol * 100);
			string	szCent;

			// Cents below ten, zero included, get a leading zero, so 3.07 gives "3.07" and 12.0
			// gives "12.00".
			if ( wCent > 9 )
				szCent = wCent.ToString();
			else
				szCent = "0" + wCent;
			return wDol + "." + szCent;
		}


		//***************************************************************
		//		Page_Load()
		//===============================================================
		//	This function is called when the page is loaded. It 
		//	simply prints the page to the users screen. It assumes
		//	that the string has been passed to the user from printcheck.aspx
		//***************************************************************
		protected void Page_Load(object sender, EventArgs e) {
			Global.VerifyCreds(32768L);
			// The @page rule sets letter size with zero margins, so the pt offsets in szCheckTbl
			// line up with the edges of the paper.
			Response.Write( "<!DOCTYPE html>\n" );
			Response.Write( "<html>\n" );
			Response.Write( "<head >\n" );
			Response.Write( "    <title></title>\n" );
			Response.Write( "    <style type='text/css'>\n" );
			Response.Write( "        @page {size:8.5in 11in; margin: 0pt 0pt 0pt 0pt;}\n" );
			Response.Write( "        table {table-layout:fixed; padding:0px; border:none; empty-cells:show }\n" );
			Response.Write( "        td    {font-size: 11pt; font-family: serif, Times Roman; overflow:hidden; white-space:nowrap; border:none; padding:0px;}\n" );
			Response.Write( "    </style>\n" );
			Response.Write( "</head>\n" );
			
			Response.Write( "<body>\n");
			// Double.Parse throws if szAmt is missing or not numeric, and the page then fails
			// before any check body is written.
			double		lAmt = Double.Parse( Request.QueryString["szAmt"] );
			// Only the top block contains txtAmount, so the amount in words appears once while the
			// other fields repeat in all three blocks.
			Response.Write( szCheckTbl
					.Replace( "txtWho",		HttpUtility.HtmlEncode( Request.QueryString["szWho"] ) )
					.Replace( "txtFor",		HttpUtility.HtmlEncode( Request.QueryString["szFor"] ) )
					.Replace( "txtDate",	HttpUtility.HtmlEncode( Request.QueryString["szDate"] ) )
					.Replace( "txtDollars",	SzNumAmount( lAmt ) )
					.Replace( "txtAmount",	SzTextAmount( lAmt ) )
				);
			Response.Write( "</body>\n" );
			Response.Write( "</html>\n" );
		}
	}
}
