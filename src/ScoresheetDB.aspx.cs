/*
 * Renders a heat's judging marks, results, competitors and officials as ASP.NET tables, and
 * records chair and scrutineer sign-off. Page_Load reads the query string and picks one of two
 * paths. With a single heat id, it fills a Skating instance, then calls ShowMarks and
 * ShowParticipants, then adds sign-off panels; their buttons post back to Chair_Click or
 * Scrut_Click, which write the official's id into dbheat and reload. With ALL, IND or SEL, it
 * lists every matching heat, calling ShowMarks and ShowCouples for each. The field sk must be
 * calculated before the rendering helpers read it. odbcCon is opened lazily by GetOpenCon and
 * closed in Page_Unload.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Odbc;
using System.Drawing;
using System.Text.RegularExpressions;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;

namespace Onsite_Server
{
	public class Scoresheet : System.Web.UI.Page
	{
		/// <summary>
		/// Flag bit tested against sk.m_fHeat; when set, marks render as numeric scores with a
		/// Score column instead of places, recall marks and totals.
		/// </summary>
		const uint			SCORE_RATING = 0x20000;

		/// <summary>
		/// Shared by every method during one request; opened on demand by GetOpenCon and closed in
		/// Page_Unload.
		/// </summary>
		OdbcConnection		odbcCon;
		Skating				sk;
		/// <summary>
		/// Set to true only on the multi-heat path; while false, ShowMarks appends two spacer rows
		/// under each table it builds.
		/// </summary>
		bool				fMultiple;

		/// <summary>
		/// Every table, label and panel this page builds is appended here, in the order it is
		/// created, so call order fixes the page layout.
		/// </summary>
		protected HtmlForm		formDisplay;
		/// <summary>
		/// Carries "0x" plus the heat id through the postback, so Chair_Click and Scrut_Click know
		/// which dbheat row to update.
		/// </summary>
		protected HiddenField	uidheat;
		protected Label			heatTitle;
		/// <summary>
		/// Read by the click handlers; Page_Load removes both declared boxes from formDisplay
		/// before adding dynamic boxes that use the same IDs.
		/// </summary>
		protected TextBox		txtScrut;
		protected TextBox		txtChair;

		/// <summary>
		/// Reuses the cached connection while it is Open; otherwise it closes any stale instance,
		/// gets a new one from Global.conEvent and opens it.
		/// </summary>
		protected OdbcConnection GetOpenCon()
		{
			if (odbcCon == null  ||  odbcCon.State != ConnectionState.Open)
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
					// If the connection cannot be opened, Response.Redirect(string) ends the
					// response here, so callers never receive an unopened connection.
					Response.Redirect("../default.aspx");
				}	
			}

			return odbcCon;
		}

		/// <summary>
		/// Turns any input into a decimal integer string before it is concatenated into SQL. For
		/// example, "0042" gives "42", " 7" gives "7" (surrounding whitespace is allowed), and
		/// "12abc" gives "0".
		/// </summary>
		static string SafeId(string szValue)
		{
			int id;
			return int.TryParse(szValue, out id) ? id.ToString() : "0";
		}

		/// <summary>
		/// Pairs with GetOpenCon; it runs at the end of each request, including a request that
		/// ended with a redirect from the click handlers.
		/// </summary>
		protected void Page_Unload(object sender, EventArgs e)
		{
			if (odbcCon != null)
				odbcCon.Close();
		}

		protected void Page_Load(object sender, EventArgs e)
		{
			Global.VerifyCreds(640L);

			string szEvent = "";
			string szHeatId = "";
			string szDiv = "";
			OdbcCommand cmd = null;
			OdbcDataReader dbr = null;

			if (Request.QueryString["szEvent"] != null)
				szEvent = Request.QueryString["szEvent"];

			// Keeps only letters, digits and commas; the commas let the SEL mode pass an id list.
			// For example, "1a,2b;--" becomes "1a,2b".
			if (Request.QueryString["szHeatId"] != null)
				szHeatId = Regex.Replace(Request.QueryString["szHeatId"], "[^0-9A-Za-z,]", "");

			// Removes the markup-declared key boxes; a box is only re-created below when no
			// matching cookie is present.
			formDisplay.Controls.Remove(txtChair);
			formDisplay.Controls.Remove(txtScrut);

			// Builds the table-name prefix used by the rendering helpers. For example, szDate
			// "A1_b!" gives "rA1_b". Without both szEvent and szDate, the prefix stays empty and
			// unprefixed tables are used. The heat-list queries below always use unprefixed
			// tables.
			if (szEvent != "" && Request.QueryString["szDate"] != null)
				szDiv = "r" + Regex.Replace(Request.QueryString["szDate"], "[^0-9A-Za-z_]", "");

			// Opens the connection up front, because the single-heat branch passes odbcCon
			// directly to CalcDisplay.
			GetOpenCon();

			// Checks ALL first, so szHeatId "ALL" wins over any szEvent. IND selects heats in
			// which the id in szHeatId dances as lead or follow. SEL takes a comma list, trimmed
			// at both ends (",12,34," becomes "12,34"). All three queries return the same four
			// columns (hex heat id, label prefix, chair id, scrut id) that the loop below reads by
			// position. Only ALL fills the prefix: ltime 37800 seconds renders as "10:30 AM",
			// followed by llocktime in parentheses.
			if (szHeatId.CompareTo("ALL") == 0)
				cmd = new OdbcCommand(@"SELECT hex(uidheat),cast(concat(TIME_FORMAT(SEC_TO_TIME(ltime),'%l:%i %p'),'&nbsp;(',TIME_FORMAT(SEC_TO_TIME(llocktime),'%l:%i'),') ') as char), wIdChair, wIdScrut FROM dbheat WHERE uidheat>"+131071u+
										" AND frun>3 AND wccouples>0 ORDER BY wcurses, wcurord ", GetOpenCon());
			else if (szEvent.CompareTo("IND") == 0)
				cmd = new OdbcCommand("SELECT hex(uidht),'', wIdChair, wIdScrut FROM dbheat, dbentry WHERE (lidlead="+szHeatId+" OR lidfollow="+szHeatId+")"+
										"  AND uidht=uidheat AND frun>3 AND wccouples>0 ORDER BY wcurses, wcurord ", GetOpenCon());
			else if (szEvent.CompareTo("SEL") == 0)
				cmd = new OdbcCommand("SELECT hex(uidheat),'', wIdChair, wIdScrut FROM dbheat WHERE uidheat>"+131071u+
										" AND uidheat IN ("+szHeatId.Trim(new char[] {','})+") AND frun>3 AND wccouples>0 ORDER BY wcurses, wcurord ", GetOpenCon());

			else
			{
				// Single-heat path. CalcDisplay must run before ShowMarks and ShowParticipants,
				// because both read the fields it fills; ShowParticipants also uses sk.m_szJ for
				// its officials query.
				sk = new Skating();

				uidheat.Value = "0x" + szHeatId;
				heatTitle.Text = Global.GetEventDesc(szHeatId, false, false);

				sk.CalcDisplay(szHeatId, szDiv, odbcCon);

				ShowMarks();

				ShowParticipants(szHeatId, szDiv, odbcCon);

				// Reads this heat's sign-off state; a zero id means that role has not yet verified
				// the sheet.
				cmd = new OdbcCommand("SELECT wIdChair, wIdScrut FROM dbheat WHERE uidheat=0x"+szHeatId, GetOpenCon());
				dbr = cmd.ExecuteReader();

				if (dbr.Read())
				{
					int idChair = dbr.GetInt32(0);
					int idScrut = dbr.GetInt32(1);

					// The reader is closed before cmd is reused for the name lookups below, which
					// run on the same connection.
					dbr.Close();

					Panel		pnl = new Panel();
					Button		btn = new Button();
					TextBox		txtbx = new TextBox();
					Label		lbl = new Label();

					// For an unsigned chair, shows the verify button plus either a key box (no
					// cookie) or the cookie holder's name. For a signed chair, shows the recorded
					// name. If no official row matches, ExecuteScalar returns null, ToString
					// throws, and the catch leaves the name out.
					if (idChair == 0)
					{
						btn.ID = "ChairSign";
						btn.Text = "Chair Verified";
						btn.Click += new EventHandler(Chair_Click);
						btn.Width = Unit.Pixel(150);
						btn.UseSubmitBehavior = true;
						
						pnl.Controls.Add(btn);

						lbl.Width = Unit.Pixel(150);
						lbl.CssClass = "lb1";

						if (Request.Cookies["ChairID"] == null  ||  Request.Cookies["ChairID"].Value == "")
						{
							lbl.Text = "&nbsp;Enter Chair Key ";
							pnl.Controls.Add(lbl);

							txtbx.ID = "txtChair";
							// Limits the key typed in the browser to four characters; Chair_Click
							// still parses whatever text arrives.
							txtbx.MaxLength = 4;
							txtbx.TextMode = TextBoxMode.SingleLine;
							txtbx.Width = Unit.Pixel(60);

							pnl.Controls.Add(txtbx);
						}
						else
						{
							// The cookie value is passed through SafeId, so a non-numeric cookie
							// looks up wid 0.
							cmd.CommandText = "SELECT concat(szFirst, ' ', szlast) FROM dbofficial WHERE wid=" + SafeId(Request.Cookies["ChairID"].Value);

							try
							{
								lbl.Text = "&nbsp;" + cmd.ExecuteScalar().ToString();
								pnl.Controls.Add(lbl);
							}
							catch
							{}
						}
					}
					else
					{
						lbl = new Label();
						lbl.Text = "Chair:&nbsp;";
						lbl.CssClass = "lb1";
						pnl.Controls.Add(lbl);

						lbl = new Label();
						lbl.Width = Unit.Pixel(250);
						lbl.CssClass = "sig1";
						pnl.Controls.Add(lbl);

						cmd.CommandText = "SELECT concat(szFirst, ' ', szlast) FROM dbofficial WHERE wid=" + idChair;

						try
						{
							lbl.Text = cmd.ExecuteScalar().ToString();
							pnl.Controls.Add(lbl);
						}
						catch
						{}
					}

					// Panels are added after the marks and participant tables, so the sign-off
					// lines appear at the foot of the sheet.
					formDisplay.Controls.Add(pnl);

					pnl = new Panel();

					// Mirrors the chair logic for the scrutineer, using the ScrutID cookie, the
					// txtScrut box and the sig2 style.
					if (idScrut == 0)
					{
						btn = new Button();
						btn.ID = "ScrutSign";
						btn.Text = "Scrutineer Verified";
						btn.Click += new EventHandler(Scrut_Click);
						btn.Width = Unit.Pixel(150);
						btn.UseSubmitBehavior = true;

						pnl.Controls.Add(btn);

						lbl = new Label();
						lbl.Width = Unit.Pixel(150);
						lbl.CssClass = "lb1";

						if (Request.Cookies["ScrutID"] == null  ||  Request.Cookies["ScrutID"].Value == "")
						{
							lbl.Text = "&nbsp;Enter Scrutineer Key ";
							pnl.Controls.Add(lbl);

							txtbx = new TextBox();
							txtbx.ID = "txtScrut";
							txtbx.MaxLength = 4;
							txtbx.TextMode = TextBoxMode.SingleLine;
							txtbx.Width = Unit.Pixel(60);

							pnl.Controls.Add(txtbx);
						}
						else
						{
							// Same SafeId guard as the chair branch before the cookie value
							// reaches SQL.
							cmd.CommandText = "SELECT concat(szFirst, ' ', szlast) FROM dbofficial WHERE wid=" + SafeId(Request.Cookies["ScrutID"].Value);

							try
							{
								lbl.Text = "&nbsp;" + cmd.ExecuteScalar().ToString();
								pnl.Controls.Add(lbl);
							}
							catch
							{}
						}
					}
					else
					{
						lbl = new Label();
						lbl.Text = "Scrutineer:&nbsp;";
						lbl.CssClass = "lb1";
						pnl.Controls.Add(lbl);

						lbl = new Label();
						lbl.Width = Unit.Pixel(250);
						lbl.CssClass = "sig2";

						cmd.CommandText = "SELECT concat(szFirst, ' ', szlast) FROM dbofficial WHERE wid=" + idScrut;
						try
						{
							lbl.Text = cmd.ExecuteScalar().ToString();
							pnl.Controls.Add(lbl);
						}
						catch
						{}
					}

					formDisplay.Controls.Add(pnl);
				}

				// Returns here so the single-heat path never reaches the multi-heat listing below.
				sk.Dispose();

				return;
			}

			heatTitle.Text = Global.szTitl();

			Global.SetCCouples("");

			// Must be set before the first ShowMarks call, so the single-heat spacer rows are left
			// out of the long listing.
			fMultiple = true;

			// Lists every official once, ahead of all heats, rather than once per heat as
			// ShowParticipants does.
			ShowAllOfficials(szDiv, odbcCon);

			dbr = cmd.ExecuteReader();

			String		szIdHeat;

			// Each row describes one heat. Its tables are appended in this order: a heading label,
			// the mark tables, the couples table, the sign-off names, and then a break.
			while (dbr.Read())
			{
				szIdHeat = dbr.GetString(0);

				int idChair = dbr.GetInt32(2);
				int idScrut = dbr.GetInt32(3);


				// A fresh Skating instance is used for each heat and disposed of once that heat's
				// tables are built, so ShowMarks never sees a previous heat's data.
				sk = new Skating();

				Label		lbl = new Label();

				// Column 1 is the time prefix for ALL and an empty string for IND and SEL.
				lbl.Text = dbr.GetString(1) + Global.GetEventDesc(szIdHeat, false, false);
				formDisplay.Controls.Add(lbl);

				sk.CalcDisplay(szIdHeat, szDiv, odbcCon);

				ShowMarks();

				ShowCouples(szIdHeat, szDiv, odbcCon);			

				sk.Dispose();

				Panel		pnl;

				// Only officials who have already signed are shown here; this listing has no
				// buttons. If the name lookup fails, the label falls back to the raw id, so a
				// missing wid 17 shows "17".
				OdbcCommand	lcmd = new OdbcCommand("", GetOpenCon());

				if (idChair > 0)
				{
					lcmd.CommandText = "SELECT concat(szFirst, ' ', szlast) FROM dbofficial WHERE wid=" + idChair;

					lbl = new Label();
					pnl = new Panel();

					lbl.Text = "Chair:&nbsp;";
					lbl.CssClass = "lb1";
					pnl.Controls.Add(lbl);

					lbl = new Label();
					lbl.Width = Unit.Pixel(250);
					lbl.CssClass = "sig1";
					pnl.Controls.Add(lbl);
						
					try
					{
						lbl.Text = lcmd.ExecuteScalar().ToString();
					}
					catch
					{
						lbl.Text = "" + idChair;
					}

					pnl.Controls.Add(lbl);

					formDisplay.Controls.Add(pnl);
				}

				if (idScrut > 0)
				{
					lcmd.CommandText = "SELECT concat(szFirst, ' ', szlast) FROM dbofficial WHERE wid=" + idScrut;

					lbl = new Label();
					pnl = new Panel();

					lbl.Text = "Scrutineer:&nbsp;";
					lbl.CssClass = "lb1";
					pnl.Controls.Add(lbl);

					lbl = new Label();
					lbl.Width = Unit.Pixel(250);
					lbl.CssClass = "sig2";
					try
					{
						lbl.Text = lcmd.ExecuteScalar().ToString();
					}
					catch
					{
						lbl.Text = "" + idScrut;
					}

					pnl.Controls.Add(lbl);

					formDisplay.Controls.Add(pnl);
				}

				// Separates this heat's block from the next heat's heading.
				lbl = new Label();
				lbl.Text = "<br>";

				formDisplay.Controls.Add(lbl);
			}

			dbr.Close();
		}

		/// <summary>
		/// Runs after Page_Load on postback. An existing ScrutID cookie is trusted as the id.
		/// Otherwise the typed key must match a dbofficial row whose szRole equals 'Scrutineer',
		/// and on success a 30-minute cookie is set. A parse failure or no match leaves "0",
		/// nothing is written, and the page Page_Load already built is returned.
		/// </summary>
		void Scrut_Click(Object sender, EventArgs e)
		{
			OdbcCommand	cmd = new OdbcCommand("", GetOpenCon());

			string		szScrut = "0";

			if (Request.Cookies["ScrutID"] != null  &&  Request.Cookies["ScrutID"].Value != "")
				szScrut = SafeId(Request.Cookies["ScrutID"].Value);
			else 
			{
				// Response.Cookies.Get creates the cookie in the response if it is absent, and the
				// past expiry tells the browser to drop any stored copy.
				Response.Cookies.Get("ScrutID").Expires = DateTime.Now.AddDays(-1);

				try
				{
					// int.Parse normalizes the text, so " 42" becomes "42"; non-numeric text
					// throws into the catch below.
					szScrut = int.Parse(txtScrut.Text).ToString();
					cmd.CommandText = "SELECT count(*) FROM dbofficial WHERE wid=" + szScrut + " AND szRole='Scrutineer'";
					if (cmd.ExecuteScalar().ToString() != "0")
					{
						HttpCookie scrutcookie = new HttpCookie("ScrutID", szScrut);
						scrutcookie.Expires = DateTime.Now.AddMinutes(30);
						Response.Cookies.Add(scrutcookie);
					}
					else
						szScrut = "0";
				}
				catch
				{
					szScrut = "0";
				}
			}

			if (szScrut != "0")
			{
				// The filter keeps the "0x" prefix because x is a letter, so "0x1A2B" stays
				// unchanged and acts as a hex literal in the WHERE clause.
				cmd.CommandText = "UPDATE dbheat SET wIdScrut=" + szScrut + " WHERE uidheat=" + Regex.Replace(uidheat.Value, "[^0-9A-Za-z]", "");
				cmd.ExecuteNonQuery();

				// Reloading the same URL makes Page_Load run again, so the new id shows as a
				// signed name instead of a button.
				Response.Redirect(Request.RawUrl);
			}
		}

		/// <summary>
		/// Same flow as Scrut_Click for the chair. The role test here is
		/// INSTR(szRole,'Chair')&gt;0, so any role containing "Chair" qualifies, while the
		/// scrutineer check needs an exact match.
		/// </summary>
		void Chair_Click(Object sender, EventArgs e)
		{
			OdbcCommand	cmd = new OdbcCommand("", GetOpenCon());

			string		szChair = "0";

			if (Request.Cookies["ChairID"] != null  &&  Request.Cookies["ChairID"].Value != "")
				szChair = SafeId(Request.Cookies["ChairID"].Value);
			else 
			{
				Response.Cookies.Get("ChairID").Expires = DateTime.Now.AddDays(-1);

				try
				{
					szChair = int.Parse(txtChair.Text).ToString();
					cmd.CommandText = "SELECT count(*) FROM dbofficial WHERE wid=" + szChair + " AND INSTR(szRole,'Chair')>0";
					if (cmd.ExecuteScalar().ToString() != "0")
					{
						HttpCookie chaircookie = new HttpCookie("ChairID", szChair);
						chaircookie.Expires = DateTime.Now.AddMinutes(30);
						Response.Cookies.Add(chaircookie);
					}
					else
						szChair = "0";
				}
				catch
				{
					szChair = "0";
				}
			}

			if (szChair != "0")
			{	
				cmd.CommandText = "UPDATE dbheat SET wIdChair=" + szChair + " WHERE uidheat=" + Regex.Replace(uidheat.Value, "[^0-9A-Za-z]", "");
				cmd.ExecuteNonQuery();

				Response.Redirect(Request.RawUrl);
			}
		}


		/// <summary>
		/// Builds one table per dance, followed by a Summary table for a final round (m_iRound 0)
		/// that is not a rating heat. Each table has a title row, a header row of judge labels, and
		/// one row per couple.
		/// </summary>
		protected void ShowMarks()
		{
			Table			tbl;
			TableRow		tr;
			TableCell		tc;
			// Declared outside the dance loop, so counts carry over from one dance table to the
			// next: a couple with 3 marks in each of two dances shows 3, then 6.
			int[]			rgLocked = new int[sk.m_cCpl];

			for (int i=0; i < sk.m_cDance; i++)
			{
				tbl = new Table();
				tbl.Attributes.Add("cellpadding", "0px");
				tbl.Attributes.Add("cellspacing", "0px");

				tr = new TableRow();
				tc = new TableCell();

				tc.CssClass = "th1";
				tr.CssClass = "th1";
				// Passes m_uidBase when m_uidheat is below 16777215, and the heat's own id
				// otherwise.
				tc.Text = Global.chDanceToStr(sk.m_szDances[i], (uint)(sk.m_uidheat<16777215 ? sk.m_uidBase : sk.m_uidheat));
				tr.Cells.Add(tc);

				// Matches the header cell count. In a final, that is the label, the judges, a
				// spacer, "1", "1-2" through "1-n", and "P". In other rounds, it is the label, the
				// judges, a spacer and one total. For example, 5 judges and 6 couples give a span
				// of 14 in a final and 8 otherwise.
				if (sk.m_iRound == 0)
					tc.ColumnSpan = sk.m_cJudge + sk.m_cCpl + 3;
				else
					tc.ColumnSpan = sk.m_cJudge + 3;

				tbl.Rows.Add(tr);
				tr = new TableRow();
				tr.BackColor = Color.LightGray;

				tc = new TableCell();
				tc.Text = "&nbsp;";
				tc.Width = 50;
				tc.BackColor = Color.LightGray;

				tr.Cells.Add(tc);

				for (int j=0; j < sk.m_cJudge; j++)
				{
					tc = new TableCell();
					tc.Text = sk.m_szJudgePr[j] + "";

					tc.Width = 30;
					tc.Font.Size = 8;
					tc.Font.Bold = true;
					tc.HorizontalAlign = HorizontalAlign.Center;
					tc.BackColor = Color.LightGray;

					tr.Cells.Add(tc);
				}

				tc = new TableCell();
				tc.Text = "&nbsp;";
				tc.Width = 10;
				tc.BackColor = Color.LightGray;
				tr.Cells.Add(tc);

				if (sk.m_iRound == 0  &&  (sk.m_fHeat & SCORE_RATING) == 0)
				{
					tc = new TableCell();
					tc.Text = "1";
					tc.Width = 30;
					tc.Font.Size = 8;
					tc.Font.Bold = true;
					tc.HorizontalAlign = HorizontalAlign.Center;
					tc.BackColor = Color.LightGray;

					tr.Cells.Add(tc);

					for (int k=1; k < sk.m_cCpl; k++)
					{
						tc = new TableCell();
						tc.Text = 1 + "-" + (k+1);
						tc.Width = 30;
						tc.Font.Size = 8;
						tc.Font.Bold = true;
						tc.HorizontalAlign = HorizontalAlign.Center;
						tc.BackColor = Color.LightGray;

						tr.Cells.Add(tc);
					}

					tc = new TableCell();
					tc.Text = "P";
					tc.Width = 30;
					tc.Font.Size = 8;
					tc.Font.Bold = true;
					tc.HorizontalAlign = HorizontalAlign.Center;
					tc.BackColor = Color.LightGray;

					tr.Cells.Add(tc);
				}
				else
				{
					tc = new TableCell();
					if ((sk.m_fHeat & SCORE_RATING) != 0)
						tc.Text = "Score";
					else
						tc.Text = "Tot.";

					tc.Font.Size = 8;
					tc.Font.Bold = true;

					tc.Width = 50;
					tc.HorizontalAlign = HorizontalAlign.Right;
					tc.BackColor = Color.LightGray;
					tr.Cells.Add(tc);
				}

				tbl.Rows.Add(tr);

				for (int j=0; j < sk.m_cCpl; j++)
				{	
					tr = new TableRow();

					tc = new TableCell();
					tc.Text = sk.rgCompNo[j] + "";
					tr.Cells.Add(tc);

					for (int k=0; k < sk.m_cJudge; k++)
					{
						tc = new TableCell();

						// Each couple's mark row is grouped judge by judge, with all dances for
						// one judge together. For example, with 3 dances, judge slot 2 in dance 1
						// reads index 3*2+1 = 7.
						char	b = (char)sk.rgrgbMarks[j][sk.m_cDance * sk.rgiJudge[k] + i];

						if ((sk.m_fHeat & SCORE_RATING) != 0)
						{
							// Prefixing "0" turns the mark character into a number, so '3' gives
							// 3, and the score is wRateBase plus two increments of flRateInc.
							float	fScore = Global.wRateBase + (int.Parse("0" + b) - 1) * Global.flRateInc;
							tc.Text = fScore.ToString("##0.00")+"&nbsp;";
						}
						else
						{
							// A '0' mark shows as '-'. In a non-final round, any other mark is
							// hidden as 'X' and counted toward that couple's total; in a final,
							// the place digit is shown.
							if (b == '0')
								b = '-';
            
							if (sk.m_iRound != 0  &&  b != '-')
							{
								b = 'X';
								rgLocked[j]++;
							}
							
							tc.Text = b + "";
						}

						tr.Cells.Add(tc);
					}				

					tc = new TableCell();
					tc.Text = "&nbsp;";
					tr.Cells.Add(tc);
     
					// The trailing cells differ by heat type: a rating heat shows
					// m_rgFinalSum[0][i]; a final shows the place-count grid; other rounds show
					// the running count.
					if ((sk.m_fHeat & SCORE_RATING) != 0)
					{
						tc = new TableCell();
						tc.Text = sk.m_rgFinalSum[0][i] + "";
						tr.Cells.Add(tc);
					}
					else if (sk.m_iRound == 0)
					{
						bool b = false;

						// Fills one cell for each header column (cCpl+1). Slot [0] is a count and
						// slot [1] a superscript sum. Cells stay blank until the first positive
						// count, and later zero cells show "-". For example, counts 0,3,0 render
						// as blank, "3", "-".
						for (int k=0; k<sk.m_cCpl+1; k++) 
						{
							tc = new TableCell();

							float	fScore = sk.dcmFinal[i][j][k][0];

							if (fScore > 0) 
							{
								tc.Text = fScore + "";
								b = true;
							}
							else if (b)
							tc.Text = "-";

							fScore = sk.dcmFinal[i][j][k][1];
							if (fScore > 0)
								tc.Text += "<sup>(" + fScore + ")</sup>";
        
							tr.Cells.Add(tc);
						}
					}
					else
					{
						tc = new TableCell();
						// A grey total cell marks a couple whose rgRecall entry is 1.
						if (sk.rgRecall[j] == 1)
							tc.BackColor = Color.LightGray;

						tc.Text = rgLocked[j] + "";
						tr.Cells.Add(tc);
					}

					// Values of 3 or less carry no annotation. Bits 0-1 give the type: 1 Syllabus,
					// 2 Costume, 3 Other. After a 2-bit shift, each dance i has its own 2-bit
					// level at bit (i+1)*2, with bits 0-1 as the fallback when that level is 0.
					// For example, 0x36 gives Costume; the shifted value 13 yields level 3
					// ("*Warn") for dance 0, and for dance 1 a zero that falls back to level 1
					// ("*Inf").
					if (sk.rgfDQ[j] > 3)
					{
						uint dqinfo = sk.rgfDQ[j];
						string		szDQTyp = "";
						uint msbs = (dqinfo & 3);
						
						switch (msbs)
						{
							case 1: szDQTyp = "Syllabus"; break;
							case 2: szDQTyp = "Costume"; break;
							case 3: szDQTyp = "Other"; break;
						}


						// shift dqinfo down by 2
						dqinfo >>= 2;
						uint lsbs = (dqinfo >> ((i+1)*2)) & 3;

						if (lsbs == 0)
							lsbs = dqinfo & 3;

						tc = new TableCell();
						switch (lsbs)
						{
							case 3: tc.Text = "*Warn:-"+szDQTyp; break;	// warn
							case 2: tc.Text = "*Inf:-"+szDQTyp; break;		// info
							case 1: tc.Text = "*Inf:-"+szDQTyp; break;		// info
							// A zero level after the fallback still warns when the type is
							// Costume; for any other type, the cell is added empty.
							case 0: if (msbs == 2) tc.Text = "*Warn:-"+szDQTyp; break;
						}
						tr.Cells.Add(tc);

					}

					tbl.Rows.Add(tr);
				}

				// Only on the single-heat page, adds blank rows under each table.
				if (!fMultiple)
				{
					tr = new TableRow();
					tc = new TableCell();
					tc.Text = "&nbsp;";
					tr.Cells.Add(tc);
					
					tbl.Rows.Add(tr);

					tr = new TableRow();
					tc = new TableCell();
					tc.ColumnSpan = 3;
					tc.Text = "&nbsp";
					tr.Cells.Add(tc);
					
					tbl.Rows.Add(tr);
				}

				formDisplay.Controls.Add(tbl);
			}

			// The summary reads m_rgFinalSum rows. Index j < cDance holds dance places, cDance
			// holds the result, cDance+1 the total, and value pairs run from cDance+2 up to
			// iOffsetRule. Row m_cCpl holds the rule labels for the header.
			if (sk.m_iRound == 0  &&  (sk.m_fHeat & SCORE_RATING) == 0)
			{
				tbl = new Table();
				tbl.Attributes.Add("cellpadding", "0px");
				tbl.Attributes.Add("cellspacing", "0px");

				// For example, 3 dances and iOffsetRule 9 give a title span of 3+4+3 = 10.
				int len = sk.m_cDance + 4 + (sk.iOffsetRule - sk.m_cDance)/2;
				tr = new TableRow();
				tc = new TableCell();

				tc.CssClass = "th1";
				tc.Text = "Summary";
				tc.ColumnSpan = len;

				tr.Cells.Add(tc);
				tbl.Rows.Add(tr);

				tr = new TableRow();
				tr.BackColor = Color.LightGray;

				tc = new TableCell();
				tc.Text = "&nbsp;";
				tc.Width = 50;
				tc.BackColor = Color.LightGray;

				tr.Cells.Add(tc);

				for (int i=0; i < sk.m_cDance; i++)
				{
					tc = new TableCell();
					tc.Font.Bold = true;
					tc.Text = sk.m_szDances[i] + "";
					tc.Width = 30;
					tc.BackColor = Color.LightGray;
					tr.Cells.Add(tc);
				}

				tc = new TableCell();
				tc.Text = "&nbsp;";
				tc.Width = 10;
				tc.BackColor = Color.LightGray;
				tr.Cells.Add(tc);

				tc = new TableCell();
				tc.Text = "Tot.";
				tc.Font.Bold = true;
				tc.Width = 40;
				tc.BackColor = Color.LightGray;

				tr.Cells.Add(tc);

				for (int j=sk.m_cDance+2; j<sk.iOffsetRule; j += 2)
				{
					tc = new TableCell();
					tc.Width = 40;
					tc.Font.Bold = true;
					// A rule column gets the "R" label only when its header value exceeds 9, with
					// the next slot shown in parentheses when positive; otherwise the header cell
					// stays blank.
					if (sk.m_rgFinalSum[sk.m_cCpl][j]> 9)
					{
						tc.Text = "R" + sk.m_rgFinalSum[sk.m_cCpl][j];
						if (sk.m_rgFinalSum[sk.m_cCpl][j+1] > 0)
							tc.Text += "(" + sk.m_rgFinalSum[sk.m_cCpl][j+1] + ")";
					}
					tc.BackColor = Color.LightGray;
					tr.Cells.Add(tc);
				}

				tc = new TableCell();
				tc.Text = "Res.";
				tc.Font.Bold = true;
				tc.Width = 40;
				tc.BackColor = Color.LightGray;

				tr.Cells.Add(tc);

				tbl.Rows.Add(tr);


				for (int i=0; i < sk.m_cCpl; i++)
				{	
					tr = new TableRow();

					tc = new TableCell();
					tc.Text = sk.rgCompNo[i] + "";
					tr.Cells.Add(tc);

					for (int j=0; j < sk.m_cDance; j++)
					{
						tc = new TableCell();

						if (sk.m_rgFinalSum[i][j] == 0)
							tc.Text = "-";
						else
							tc.Text = sk.m_rgFinalSum[i][j] + "";

						tr.Cells.Add(tc);
					}
					
					tc = new TableCell();
					tc.Text = "&nbsp;";
					tr.Cells.Add(tc);

					tc = new TableCell();
					// A total of 100 renders as "-" and also zeroes the result slot in sk's data,
					// so the Res. cell below shows "-" too.
					if (sk.m_rgFinalSum[i][sk.m_cDance + 1] == 100)
					{
						tc.Text = "-";
						sk.m_rgFinalSum[i][sk.m_cDance] = 0;
					}
					else
						tc.Text = "" + sk.m_rgFinalSum[i][sk.m_cDance + 1];

					tr.Cells.Add(tc);

					// Negative values leave the pair's cell empty, while zero is shown; the
					// superscript appears only when the second slot is also non-negative.
					for (int j=sk.m_cDance + 2; j<sk.iOffsetRule; j += 2)
					{
						tc = new TableCell();
						if (sk.m_rgFinalSum[i][j] >= 0)
						{
							tc.Text = "" + sk.m_rgFinalSum[i][j];
							if (sk.m_rgFinalSum[i][j+1] >= 0)
								tc.Text += "<sup>(" + sk.m_rgFinalSum[i][j+1] + ")</sup>";
						}
						tr.Cells.Add(tc);
					}

					tc = new TableCell();
					// A zero result, including one cleared by the total-100 case above, renders as
					// "-".
					if (sk.m_rgFinalSum[i][sk.m_cDance] == 0)
						tc.Text = "-";
					else
						tc.Text = "" + sk.m_rgFinalSum[i][sk.m_cDance];

					tr.Cells.Add(tc);

					tbl.Rows.Add(tr);
				}

				if (!fMultiple)
				{
					tr = new TableRow();
					tc = new TableCell();
					tc.Text = "&nbsp;";
					tr.Cells.Add(tc);
					
					tbl.Rows.Add(tr);

					tr = new TableRow();
					tc = new TableCell();
					tc.ColumnSpan = 3;
					tc.Text = "&nbsp";
					tr.Cells.Add(tc);
					
					tbl.Rows.Add(tr);
				}
				
				formDisplay.Controls.Add(tbl);
			}
		}


		/// <summary>
		/// Lists the couples entered in one heat, ordered by iPlace and then by couple number, in
		/// tables prefixed by iddate. The table ends with a blank spacer row, and unlike
		/// ShowParticipants it adds no officials list.
		/// </summary>
		protected void ShowCouples(string szHeatId, string iddate, OdbcConnection con)
		{
			String		strCmd;
			
			strCmd = "SELECT cast(wcno as char),concat(him.szfirst,' ', him.szlast),concat(her.szfirst,' ',her.szlast), him.szState ";
			strCmd = strCmd + "FROM "+iddate+"dbentry, "+iddate+"dbcomp as him, "+iddate+"dbcomp as her ";
			// szHeatId is spliced in after "0x", so it must be the hex id string taken from the
			// heat query or the query string.
			strCmd = strCmd + "WHERE uidht=0x" + szHeatId  + " AND him.lidno=lidlead AND her.lidNo=lidfollow ";
			strCmd += "ORDER BY iPlace, wcno";

			Table					tbl = new Table();
			tbl.Attributes.Add("cellpadding", "0px");
			tbl.Attributes.Add("cellspacing", "0px");

			TableHeaderRow		hdr = new TableHeaderRow();
			TableHeaderCell		hc = new TableHeaderCell();

			hc.Width = 50;
			hc.Text = "#";
			hdr.Cells.Add(hc);

			hc = new TableHeaderCell();
			hc.Width = 200;
			hc.Text = "Lead";
			hdr.Cells.Add(hc);

			hc = new TableHeaderCell();
			hc.Width = 200;
			hc.Text = "Follow";
			hdr.Cells.Add(hc);

			tbl.Rows.Add(hdr);

			TableRow		tr = null;
			TableCell		tc = null;	

			OdbcCommand		cmd = new OdbcCommand(strCmd, con);
			OdbcDataReader	dbr = cmd.ExecuteReader();
		
			// Columns 0-2 fill the number, lead and follow cells; column 3 is not read.
			while (dbr.Read()) 
			{
				tr = new TableRow();
				
				tc = new TableCell();
				tc.Text = dbr.GetString(0);
				tr.Cells.Add(tc);

				tc = new TableCell();
				tc.Text = dbr.GetString(1);
				tr.Cells.Add(tc);

				tc = new TableCell();
				tc.Text = dbr.GetString(2);
				tr.Cells.Add(tc);

				tbl.Rows.Add(tr);
			}

			dbr.Close();

			tr = new TableRow();
			tc = new TableCell();
			tc.ColumnSpan = 3;
			tc.Text = "&nbsp";
			tr.Cells.Add(tc);

			tbl.Rows.Add(tr);
		
			formDisplay.Controls.Add(tbl);
		}

		/// <summary>
		/// Builds one table with two sections. The first lists numbered officials (wjid not 0) by
		/// id. The second, under a Role/Official header, lists officials with wjid 0 by role. A
		/// failing query is swallowed, leaving that section with its header only.
		/// </summary>
		protected void ShowAllOfficials(string iddate, OdbcConnection con)
		{
			TableHeaderRow		hdrOfficials = new TableHeaderRow();
			TableHeaderCell		hc = new TableHeaderCell();

			Table				tblOfficials = new Table();
			TableRow			tr = null;
			TableCell			tc = null;
			OdbcCommand			cmd =new OdbcCommand("", con);

			tblOfficials.Attributes.Add("cellpadding", "0px");
			tblOfficials.Attributes.Add("cellspacing", "0px");

			hdrOfficials = new TableHeaderRow();

			hc = new TableHeaderCell();
			hc.Width = 100;
			hc.Text = "ID";
			hdrOfficials.Cells.Add(hc);

			hc = new TableHeaderCell();
			hc.Width = 400;
			hc.Text = "Official";
			hdrOfficials.Cells.Add(hc);

			tblOfficials.Rows.Add(hdrOfficials);
	
			cmd.CommandText = "SELECT cast(wjid as char),concat(szfirst,' ', szlast) ";
			cmd.CommandText = cmd.CommandText + "FROM "+iddate+"dbofficial WHERE wjid !=0 ORDER BY wjid";

			OdbcDataReader		dbr;

			try
			{
				dbr = cmd.ExecuteReader();
			
				while (dbr.Read()) 
				{
					tr = new TableRow();
			
					tc = new TableCell();
					tc.Text = dbr.GetString(0);
					tr.Cells.Add(tc);

					tc = new TableCell();
					tc.Text = dbr.GetString(1);
					tr.Cells.Add(tc);
					tblOfficials.Rows.Add(tr);

				}

				dbr.Close();
			}
			catch
			{
			}


			tr = new TableRow();
			tc = new TableCell();
			tc.ColumnSpan = 3;
			tc.Text = "&nbsp";
			tr.Cells.Add(tc);

			tblOfficials.Rows.Add(tr);

			hdrOfficials = new TableHeaderRow();

			hc = new TableHeaderCell();
			hc.Text = "Role";
			hdrOfficials.Cells.Add(hc);

			hc = new TableHeaderCell();
			hc.Text = "Official";
			hdrOfficials.Cells.Add(hc);

			tblOfficials.Rows.Add(hdrOfficials);
	
			// Reuses the same command; the first reader has been closed by this point whenever its
			// query succeeded.
			cmd.CommandText = "SELECT cast(szRole as char),concat(szfirst,' ', szlast) ";
			cmd.CommandText = cmd.CommandText + "FROM "+iddate+"dbofficial WHERE wjid=0 ORDER BY wjid";

			try
			{
				dbr = cmd.ExecuteReader();
			
				while (dbr.Read()) 
				{
					tr = new TableRow();
			
					tc = new TableCell();
					tc.Text = dbr.GetString(0);
					tr.Cells.Add(tc);

					tc = new TableCell();
					tc.Text = dbr.GetString(1);
					tr.Cells.Add(tc);
					tblOfficials.Rows.Add(tr);
				}

				dbr.Close();
			}
			catch
			{}


			tr = new TableRow();
			tc = new TableCell();
			tc.ColumnSpan = 3;
			tc.Text = "&nbsp";
			tr.Cells.Add(tc);

			tblOfficials.Rows.Add(tr);


			formDisplay.Controls.Add(tblOfficials);
		}



		/// <summary>
		/// Single-heat version of the listing: the same competitor table as ShowCouples, followed
		/// by an officials table limited to the ids in sk.m_szJ. CalcDisplay must have filled
		/// sk.m_szJ before this call.
		/// </summary>
		protected void ShowParticipants(string szHeatId, string iddate, OdbcConnection con)
		{
			OdbcCommand		cmd = null;
			OdbcDataReader	dbr = null;
			
			string strCmd;
			
			strCmd = "SELECT cast(wcno as char),concat(him.szfirst,' ', him.szlast),concat(her.szfirst,' ',her.szlast), him.szState ";
			strCmd = strCmd + "FROM "+iddate+"dbentry, "+iddate+"dbcomp as him, "+iddate+"dbcomp as her ";
			strCmd = strCmd + "WHERE uidht=0x" + szHeatId  + " AND him.lidno=lidlead AND her.lidNo=lidfollow ";
			strCmd += "ORDER BY iPlace, wcno";

			Table					tblCompetitors = new Table();
			tblCompetitors.Attributes.Add("cellpadding", "0px");
			tblCompetitors.Attributes.Add("cellspacing", "0px");

			TableHeaderRow		hdrCompetitors = new TableHeaderRow();
			TableHeaderCell		hc = new TableHeaderCell();


			hc.Width = 50;
			hc.Text = "#";
			hdrCompetitors.Cells.Add(hc);

			hc = new TableHeaderCell();
			hc.Width = 200;
			hc.Text = "Lead";
			hdrCompetitors.Cells.Add(hc);

			hc = new TableHeaderCell();
			hc.Width = 200;
			hc.Text = "Follow";
			hdrCompetitors.Cells.Add(hc);

			tblCompetitors.Rows.Add(hdrCompetitors);

			TableRow		tr = null;
			TableCell		tc = null;	
				
			cmd = new OdbcCommand(strCmd, con);
			dbr = cmd.ExecuteReader();
		
			while (dbr.Read()) 
			{
				tr = new TableRow();
				
				tc = new TableCell();
				tc.Text = dbr.GetString(0);
				tr.Cells.Add(tc);

				tc = new TableCell();
				tc.Text = dbr.GetString(1);
				tr.Cells.Add(tc);

				tc = new TableCell();
				tc.Text = dbr.GetString(2);
				tr.Cells.Add(tc);

				tblCompetitors.Rows.Add(tr);
			}

			dbr.Close();

			tr = new TableRow();
			tc = new TableCell();
			tc.ColumnSpan = 3;
			tc.Text = "&nbsp";
			tr.Cells.Add(tc);

			tblCompetitors.Rows.Add(tr);
			formDisplay.Controls.Add(tblCompetitors);

			Table					tblOfficials = new Table();

			TableHeaderRow		hdrOfficials;
			TableHeaderCell		hcOfficials;

			tblOfficials.Attributes.Add("cellpadding", "0px");
			tblOfficials.Attributes.Add("cellspacing", "0px");

			hdrOfficials = new TableHeaderRow();

			hcOfficials = new TableHeaderCell();
			hcOfficials.Width = 50;
			hcOfficials.Text = "ID";
			hdrOfficials.Cells.Add(hcOfficials);

			hcOfficials = new TableHeaderCell();
			hcOfficials.Width = 200;
			hcOfficials.Text = "Official";
			hdrOfficials.Cells.Add(hcOfficials);

			tblOfficials.Rows.Add(hdrOfficials);
	
			cmd.CommandText = "SELECT cast(wjid as char),concat(szfirst,' ', szlast) ";
			cmd.CommandText = cmd.CommandText + "FROM "+iddate+"dbofficial WHERE wjid in (" + sk.m_szJ +") ORDER BY wjid";
	

			// A query failure is swallowed, so the officials table is still added, showing only
			// its header row.
			try
			{
				dbr = cmd.ExecuteReader();
			
				while (dbr.Read()) 
				{
					tr = new TableRow();
					
					tc = new TableCell();
					tc.Text = dbr.GetString(0);
					tr.Cells.Add(tc);

					tc = new TableCell();
					tc.Text = dbr.GetString(1);
					tr.Cells.Add(tc);

					tblOfficials.Rows.Add(tr);
				}

				dbr.Close();
			}
			catch
			{}


			formDisplay.Controls.Add(tblOfficials);			
		}
	}
}
