/*
 * Renders a printable HTML page of prize checks for one heat, given as a hex id in the query
 * string, and adds a payment row for each check it writes. Page_Load reads the heat's prize
 * string, GetCashVals splits it into per-place amounts, and a second query lists placed entries in
 * place order. Each entry fills the szCheckTbl template, with amounts formatted by SzNumAmount and
 * SzTextAmount. All queries share the one connection held by GetOpenCon, which Page_Unload closes,
 * and a repeated place number adds a tie alert at the end.
 */
using System;
using System.Data.Odbc;
using System.ServiceModel;
using System.Web;
using System.Web.UI;
using RestSharp;
using Newtonsoft.Json;
using System.Data;

namespace Onsite_Server.Common
{
public class printChecks : System.Web.UI.Page
{
	/// <summary>
	/// Check layout in points: a main block at the top, then two shorter blocks at 233pt and 470pt
	/// that repeat date, payee, dollars and description. Page_Load uses Replace, which swaps every
	/// occurrence of each placeholder, so all three blocks get filled. The "$txtDollars" stubs
	/// therefore print as, for example, "$25.00".
	/// </summary>
	static private string szCheckTbl = "<div style='position:relative; top:54pt; left:60pt; width:460pt; height:620pt;'>"
	 +"<div style='position:absolute; top:0pt;   left:396pt;'>txtDate</div>"
	 +"<div style='position:absolute; top:32pt;  left:0pt;  '>txtWho</div>"
	 +"<div style='position:absolute; top:32pt;  left:396pt;'>txtDollars</div>"
	 +"<div style='position:absolute; top:58pt;  left:0pt;  '>txtAmount</div>"
	 +"<div style='position:absolute; top:120pt; left:0pt;  '>txtFor</div>"
	 +"<div style='position:absolute; top:233pt; left:396pt;'>txtDate</div>"
	 +"<div style='position:absolute; top:265pt; left:0pt;  '>txtWho</div>" 
	 +"<div style='position:absolute; top:265pt; left:396pt;'>$txtDollars</div>" 
	 +"<div style='position:absolute; top:290pt; left:0pt;  '>txtFor</div>"
	 +"<div style='position:absolute; top:470pt; left:396pt;'>txtDate</div>"
	 +"<div style='position:absolute; top:500pt; left:0pt;  '>txtWho</div>" 
	 +"<div style='position:absolute; top:500pt; left:396pt;'>$txtDollars</div>" 
	 +"<div style='position:absolute; top:526pt; left:0pt;  '>txtFor</div>" 
	 +"</div>"; 

    /// <summary>
    /// Prize amount per place, indexed by place minus one; cCash holds the index of the last amount
    /// that GetCashVals parsed, or -1 when none was found.
    /// </summary>
    private int[] rgCashVals = new int[8];
    private int cCash = 0;
	/// <summary>
	/// Looked up as rgszPlace[iPlace-1], so place 1 maps to "1st".
	/// </summary>
	static private string[] rgszPlace = {"1st", "2nd", "3rd", "4th", "5th", "6th", "7th", "8th" };

	private OdbcConnection odbcCon;
    /// <summary>
    /// Reuses the page's connection while it is open and otherwise replaces it with a fresh one
    /// from Global.conEvent; if opening fails, the request is redirected to the default page.
    /// </summary>
    private OdbcConnection GetOpenCon()
    {
        if (odbcCon == null || odbcCon.State != System.Data.ConnectionState.Open)
        {
            if (odbcCon != null)
            {
                odbcCon.Close();
            }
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
    protected void Page_Unload(object sender, EventArgs e)
    {
        if (odbcCon != null)
        {
            odbcCon.Close();
        }
    }

	/// <summary>
	/// Parses a string of parenthesised integers such as "(100)(50)": the first ')' at index 4
	/// gives Substring(1,3) = "100", the rest "(50)" gives "50", and then no ')' is left, so it
	/// returns with cCash = 1. A string with no ')' leaves cCash at -1, which Page_Load treats as
	/// no prizes.
	/// </summary>
	private void GetCashVals(String szVal)
	{
		int			ich;

		cCash = -1;
		rgCashVals.Initialize();
		if ((ich = szVal.IndexOf(')')) < 0)
			return;
		for (cCash = 0; cCash < 8; cCash++)
		{
			rgCashVals[cCash] = int.Parse(szVal.Substring(1, ich-1));
			szVal = szVal.Substring(ich+1);
			if ((ich = szVal.IndexOf(')')) < 0)
				return ;
		}
	}
	
	/// <summary>
	/// Spells a dollar amount in capitals for the check body, for example 1234.50 gives "ONE
	/// THOUSAND TWO HUNDRED THIRTY FOUR  and 50/100". Zero cents give "no/100", and cents below 10
	/// are zero-padded.
	/// </summary>
	private String SzTextAmount(double lAmt)
	{
		 uint ll = (uint)lAmt;
		 uint lCent = (uint)(lAmt * 100.0 - ((uint)lAmt * 100));
		String szTAmt = "";
		String szCent = "no";
	 
		if (lCent> 9)
			szCent = lCent.ToString();			
		else if (lCent > 0)
			szCent = "0" + lCent.ToString();	


		switch (ll - (ll % 1000))
		{
		case 1000:
			szTAmt = "ONE THOUSAND ";
			break;
		case 2000:
			szTAmt = "TWO THOUSAND ";
			break;
		case 3000:
			szTAmt = "THREE THOUSAND ";
			break;
		case 4000:
			szTAmt = "FOUR THOUSAND ";
			break;
		case 5000:
			szTAmt = "FIVE THOUSAND ";
			break;
		case 6000:
			szTAmt = "SIX THOUSAND ";
			break;
		case 7000:
			szTAmt = "SEVEN THOUSAND ";
			break;
		case 8000:
			szTAmt = "EIGHT THOUSAND ";
			break;
		case 9000:
			szTAmt = "NINE THOUSAND ";
			break;
		case 10000:
			szTAmt = "TEN THOUSAND ";
			break;
		default:
			// Amounts of 11000 and above spell the thousands by calling this method on the whole
			// thousands and removing its trailing " and no/100". For example, 12000 recurses on
			// 12, giving "TWELVE  and no/100", which is trimmed to "TWELVE " before "THOUSAND " is
			// added.
			if (ll >= 1000)
			{
				String szTh = SzTextAmount(ll / 1000);
				szTAmt = szTh.Substring(0, szTh.Length - " and no/100".Length) + "THOUSAND ";
			}
			break;
		}
		ll = ll % 1000;
		switch (ll - (ll % 100))
		{
		case 100:
			szTAmt += "ONE HUNDRED ";
			break;
		case 200:
			szTAmt += "TWO HUNDRED ";
			break;
		case 300:
			szTAmt += "THREE HUNDRED ";
			break;
		case 400:
			szTAmt += "FOUR HUNDRED ";
			break;
		case 500:
			szTAmt += "FIVE HUNDRED ";
			break;
		case 600:
			szTAmt += "SIX HUNDRED ";
			break;
		case 700:
			szTAmt += "SEVEN HUNDRED ";
			break;
		case 800:
			szTAmt += "EIGHT HUNDRED ";
			break;
		case 900:
			szTAmt += "NINE HUNDRED ";
			break;
		}
		ll = ll % 100;
		switch (ll - (ll % 10))
		{
		// Ten to nineteen have their own words, so ll is cleared to keep the ones switch below
		// from adding a second digit word.
		case 10:
			switch (ll)
			{
			case 10:
				szTAmt += "TEN ";
				ll = 0;
				break;
			case 11:
				szTAmt += "ELEVEN ";
				ll = 0;
				break;
			case 12:
				szTAmt += "TWELVE ";
				ll = 0;
				break;
			case 13:
				szTAmt += "THIRTEEN ";
				ll = 0;
				break;
			case 14:
				szTAmt += "FOURTEEN ";
				ll = 0;
				break;
			case 15:
				szTAmt += "FIFTEEN ";
				ll = 0;
				break;
			case 16:
				szTAmt += "SIXTEEN ";
				ll = 0;
				break;
			case 17:
				szTAmt += "SEVENTEEN ";
				ll = 0;
				break;
			case 18:
				szTAmt += "EIGHTEEN ";
				ll = 0;
				break;
			case 19:
				szTAmt += "NINETEEN ";
				ll = 0;
				break;
			}
			break;
		case 20:
			szTAmt += "TWENTY ";
			break;
		case 30:
			szTAmt += "THIRTY ";
			break;
		case 40:
			szTAmt += "FORTY ";
			break;
		case 50:
			szTAmt += "FIFTY ";
			break;
		case 60:
			szTAmt += "SIXTY ";
			break;
		case 70:
			szTAmt += "SEVENTY ";
			break;
		case 80:
			szTAmt += "EIGHTY ";
			break;
		case 90:
			szTAmt += "NINETY ";
			break;
		}
		switch (ll % 10)
		{
		case 1:
			szTAmt += "ONE ";
			break;
		case 2:
			szTAmt += "TWO ";
			break;
		case 3:
			szTAmt += "THREE ";
			break;
		case 4:
			szTAmt += "FOUR ";
			break;
		case 5:
			szTAmt += "FIVE ";
			break;
		case 6:
			szTAmt += "SIX ";
			break;
		case 7:
			szTAmt += "SEVEN ";
			break;
		case 8:
			szTAmt += "EIGHT ";
			break;
		case 9:
			szTAmt += "NINE ";
			break;
		}
		szTAmt += " and " + szCent + "/100";	
		return szTAmt;
	}
	/// <summary>
	/// Formats the amount as whole dollars, a dot and two cent digits, for example 25 gives "25.00"
	/// and 7.05 gives "7.05". The result is printed on the check and also passed into the payment
	/// INSERT as its numeric amount.
	/// </summary>
	private String SzNumAmount(double lAmt)
	{
		 uint ll = (uint)lAmt;
		 uint cents = (uint)(lAmt * 100.0 - ((uint)lAmt * 100));
		 String szAmt = "";
	 
		if (cents > 9)
			szAmt = cents.ToString();
		else 
			szAmt = "0" + cents.ToString();

		return ll.ToString() + "." + szAmt;

	}

    protected void Page_Load(object sender, EventArgs e)
    {
        String szHid = Request.QueryString["hid"];

		// The id must be at least five characters, all hex digits, because it is placed after "0x"
		// as a literal in each query below.
		if (szHid == null || szHid.Length < 5)
		{
			Response.Write("Invalid Check Writer Call");
			return;
		}
		foreach (char ch in szHid)
		{
			if (!Uri.IsHexDigit(ch))
			{
				Response.Write("Invalid Check Writer Call");
				return;
			}
		}
		Response.Write("<!DOCTYPE html>\n");
		Response.Write("<html>\n");
		Response.Write("<head runat='server'>\n");
		Response.Write("    <title></title>\n");
		Response.Write("    <style type='text/css'>\n");
		Response.Write("        @page {size:8.5in 11in; margin: 0pt 0pt 0pt 0pt;}\n");
		Response.Write("        table {table-layout:fixed; padding:0px; border:none; empty-cells:show }\n");
		Response.Write("        td    {font-size: 11pt; font-family: serif, Times Roman; overflow:hidden; white-space:nowrap; border:none; padding:0px;}\n");
		Response.Write("    </style>\n");
		Response.Write("</head>\n"); 
		Response.Write("<body>\n");
		bool	fTieIn = false;
		// Fetches the heat's prize string together with the larger of its base and heat ids.
		OdbcCommand	odbcCmd = new OdbcCommand("SELECT szPrizeVal, if(uidbase>uidheat,uidbase,uidheat) FROM dbheat WHERE uidheat=0x" + szHid, GetOpenCon());
		OdbcDataReader	odbcRd = odbcCmd.ExecuteReader();

		if (odbcRd.Read())
		{
			GetCashVals(odbcRd.GetString(0));
			long	lBaseId = odbcRd.GetInt64(1);

			// The reader is closed before the same command object is given new text and run again.
			odbcRd.Close();
				
			if (cCash >= 0)
			{

				String		szSQL;

				// When the high bit of the base id is set, one name per entry is listed, filtered
				// to chtype 'A'. Otherwise lead and follow names are joined with " or ".
				if ((lBaseId & 0x80000000) != 0)
				{
					szSQL = "SELECT iPlace, concat(szFirst,' ',szLast) "
					  + "FROM dbentry, dbcomp   WHERE uidht = 0x" + szHid + " AND iPlace>0" 
					  + " AND (lidno=lidlead OR lidno=lidfollow) AND chtype='A'" 
					  + " ORDER BY iPlace asc";
				}
				else
				{
					szSQL = "SELECT iPlace, concat(his.szFirst,' ',his.szLast,' or ',her.szFirst,' ',her.szlast) "
					  + "FROM dbentry, dbcomp as his, dbcomp as her "
					  + "WHERE uidht = 0x" + szHid + " AND iPlace>0" 
					  + " AND his.lidno=lidlead AND her.lidno=lidfollow"
					  + " ORDER BY iPlace asc";
				}
				odbcCmd.CommandText = szSQL;
				odbcRd = odbcCmd.ExecuteReader();

				bool	fCont =	odbcRd.Read();

				int		iPl = 0;

				while (fCont)
				{
					// Rows come in ascending place order, so a place equal to the previous one
					// means two entries share it.
					if (iPl == odbcRd.GetInt32(0))
					{
						fTieIn = true;

					}
					iPl = odbcRd.GetInt32(0);
					String szFor = rgszPlace[iPl-1] + " Place - " + Global.GetEventDesc(szHid, false, false);
					String szWho = odbcRd.GetString(1);
					String szDate = DateTime.Now.ToShortDateString();

					String szDollars = SzNumAmount(rgCashVals[iPl-1]);
					String szAmount =  SzTextAmount(rgCashVals[iPl-1]);
				
					Response.Write(szCheckTbl.Replace("txtWho",HttpUtility.HtmlEncode(szWho)).Replace("txtFor",HttpUtility.HtmlEncode(szFor)).Replace("txtDate", HttpUtility.HtmlEncode(szDate)).Replace("txtDollars", szDollars).Replace("txtAmount", szAmount));

					// Each check printed is also written to dbpayment, using the check's dollars,
					// payee and description.
					OdbcCommand	insertCmd = new OdbcCommand("INSERT INTO dbpayment (lpown,damount,szdesc,szCategory,drecieved) VALUES ( 1," + szDollars + ",?,?,NOW())", GetOpenCon());
					insertCmd.Parameters.AddWithValue("szdesc", szWho);
					insertCmd.Parameters.AddWithValue("szCategory", szFor);
					insertCmd.ExecuteNonQuery();

					// Checks continue only while the next row's place is no more than cCash+1, the
					// number of parsed prize amounts. A page break goes only between checks, so
					// none follows the last.
					fCont = odbcRd.Read() && odbcRd.GetInt32(0) <= cCash + 1;

					if (fCont)
						Response.Write("<div style='page-break-after:always;'></div>");
				}	
			}
		}

		odbcRd.Close();
		if (fTieIn)
		{
			Response.Write("<script language=javascript type='text/javascript'>\n");
			Response.Write("    alert('Tie in prize event: Check cash values before printing')\n");
			Response.Write("</script>\n");
		}
		Response.Write("</body>\n"); 
		Response.Write("</html>\n"); 
   }
}
}
