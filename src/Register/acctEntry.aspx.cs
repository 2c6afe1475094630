/*
 * Code-behind for a page that adds competition entries for a lead and follow under the account in
 * the AcctID cookie. Four cascading lists narrow the choice: division, then age, then skill, each
 * filled from the bit fields of dbheat.uidheat, and finally the heats (dances) at that skill.
 * Selections are saved in cookies and restored on later loads. AddEntry inserts entry rows after
 * FVerifyMembership checks the required memberships in a temporary table. btnFix_Click lets the
 * user correct a membership number and re-runs that check. Every query shares one ODBC connection,
 * command and reader through the page fields.
 */
using System;
using System.IO;
using System.Configuration;
using System.Data;
using System.Data.Odbc;
using System.Net;
using System.Net.Mail;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;

namespace Onsite_Server.Register
{
	public class acctEntry : Page
	{
		// the form keys of a postback's target and argument, which System.Web keeps internal
		const string postEventSourceID = "__EVENTTARGET";
		const string postEventArgumentID = "__EVENTARGUMENT";
		/// <summary>
		/// Account id from the AcctID cookie; it is written as leown on every entry row, and
		/// AddEntry's pending-row filters use it.
		/// </summary>
		private String AcctID;
		/// <summary>
		/// Schedule lock flag from Global.fLock(). When set, FEventOpen checks the heat's state and
		/// AddEntry looks up the heat's group id.
		/// </summary>
		private Boolean fSchedLocked;
		/// <summary>
		/// One command and one reader are shared by all methods. Each query replaces CommandText,
		/// so a reader must be closed before the next query runs.
		/// </summary>
		private OdbcCommand cmd = null;
		private OdbcDataReader rs = null;
		private OdbcConnection odbcCon = null;
		protected System.Web.UI.HtmlControls.HtmlForm entform;
		protected DropDownList lstDiv, lstAge, lstSkill;
		protected Button btnAddEntry;
		protected Panel MultiInstr, SoloDesc;
		protected Label lblInstr;
		protected TextBox edSoloText;
		protected RegularExpressionValidator ExprTxt1;
		protected HtmlTableCell pnlStyle, EntryListCell;
		protected ListBox lstStyle;
		protected HtmlGenericControl divFixMemb;
		protected Button btnCloseMemb;
		protected HiddenField bidCheck;
		protected Label lblLead, lblLLast;
		protected HiddenField rinLead;
		protected Label
			lblFollow, lblFLast;
		protected HiddenField rinFollow;
		protected TableRow trUSA;
		protected TableCell tdUSAL;
		protected TextBox txtUSAL;
		protected Button btnUSAL;
		protected RegularExpressionValidator ExprNum1, ExprTxt2;
		protected TableCell tdUSAF;
		protected TextBox txtUSAF;
		protected Button btnUSAF;
		protected RegularExpressionValidator ExprNum2, ExprTxt3;
		protected TableRow trCDS;
		protected TableCell tdCDSL, tdCDSF;
		protected TableRow trWDSF;
		protected TableCell tdWDSFL;
		protected TextBox txtWDSFL;
		protected Button btnWDSFL;
		protected RegularExpressionValidator ExprNum3;
		protected TableCell tdWDSFF;
		protected TextBox txtWDSFF;
		protected Button btnWDSFF;
		protected RegularExpressionValidator ExprNum4;
		protected TableRow trNDCA;
		protected TableCell tdNDCAL;
		protected TextBox txtNDCAL;
		protected Button btnNDCAL;
		protected RegularExpressionValidator ExprNum7;
		protected TableCell tdNDCAF;
		protected TextBox txtNDCAF;
		protected Button btnNDCAF;
		protected RegularExpressionValidator ExprNum8;
		protected TableRow trCDF;
		protected TableCell tdCDFL;
		protected TextBox txtCDFL;
		protected Button btnCDFL;
		protected RegularExpressionValidator ExprNum9;
		protected TableCell tdCDFF;
		protected TextBox txtCDFF;
		protected Button btnCDFF;
		protected RegularExpressionValidator ExprNum10;
		protected TableRow trWDC;
		protected TableCell tdWDCL;
		protected TextBox txtWDCL;
		protected Button btnWDCL;
		protected RegularExpressionValidator ExprNum5;
		protected TableCell tdWDCF;
		protected TextBox txtWDCF;
		protected Button btnWDCF;
		protected RegularExpressionValidator ExprNum6;
		protected TableRow trAAU;
		protected TableCell tdAAUL;
		protected TextBox txtAAUL;
		protected Button btnAAUL;
		protected TableCell tdAAUF;
		protected TextBox txtAAUF;
		protected Button btnAAUF;

		protected HiddenField fPostBack, szErrorFld, szMsg, LstStySel, StyleSelected;

		/// <summary>
		/// Returns the page's shared connection, opening it only when it is null or not Open. A
		/// connection in any other state is closed and replaced with a new one from
		/// Global.conEvent(). If the open fails, the request is redirected to the site root.
		/// </summary>
		private OdbcConnection GetOpenCon()
		{
			if ((odbcCon == null) || (odbcCon.State != ConnectionState.Open))
			{
				//
				// Open Connection if not Open
				//
				if (odbcCon != null)
					odbcCon.Close();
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
		/// Closes the shared connection at the end of every request, so each request opens its own.
		/// </summary>
		protected void Page_Unload(Object sender, EventArgs e)
		{
			if (odbcCon != null)
				odbcCon.Close();
		}

		/// <summary>
		/// Reads the cookies that drive the page, then either builds the lists on the first load or
		/// saves the current list positions on postback. On every load it then sets the
		/// single-participant cookie, the solo panel, and any selection passed in a postback of
		/// lstStyle.
		/// </summary>
		protected void Page_Load(Object sender, EventArgs e)
		{
			//
			// Setup this database connection
			//
			cmd = new OdbcCommand("SELECT szState, szZip, dStart, fflags, szAcctAddend, YEAR(dend), wccconfee FROM _pelvito.gdbevent WHERE szid='" + Global.szEvt()
				+ "'", GetOpenCon());

			// The AcctID cookie must be present; without it, reading Value throws.
			AcctID = Request.Cookies["AcctID"].Value;
			fSchedLocked = Global.fLock();

			LstStySel.Value = "";

			if (Request.Cookies["PELVITOStyleSel"] != null)
				LstStySel.Value = Request.Cookies["PELVITOStyleSel"].Value;

			if (!Page.IsPostBack)
			{
				lblInstr.Text = "You can select multiple items from 'Dances' with multiple clicks.";

				lblInstr.CssClass = "t2b";

				//
				// Fill Clean List Boxes
				//
				lstDiv.Items.Clear();
				lstAge.Items.Clear();
				lstSkill.Items.Clear();
				lstStyle.Items.Clear();

				//
				// Show/Hide Hidden
				//
				cmd.CommandText = "SELECT distinct CAST(hex(bid) AS CHAR), szlabel " +
									"FROM mpbid_div, dbheat WHERE uidheat>>24 = bid " +
									" AND bid<0xEE ";
				if ("1" != Request.Cookies["Manage"].Value)
					cmd.CommandText += " AND fHidden=0 ";

				cmd.CommandText += " ORDER BY uisort";

				rs = cmd.ExecuteReader();
				// Entry 0 is a placeholder with value "0x00". The other values are "0x" plus the
				// hex id, for example "0x22"; lstAgeFill appends to these values.
				lstDiv.Items.Add("Select Division");
				lstDiv.Items[0].Value = "0x00";
				while (rs.Read())
				{
					int at = lstDiv.Items.Count;
					lstDiv.Items.Add(rs.GetString(1));
					lstDiv.Items[at].Value = "0x" + rs.GetString(0);
				}

				rs.Close();

				pnlStyle.Attributes.Add("onClick", "setButtonState();");
				lstDiv.Attributes.Add("onchange", "SetTeamLabels()");

				// PELVITOEventSel holds the saved "division,age,skill" indexes, for example
				// "2,1,3". Each index is applied only if it exists, and each fill builds the next
				// list before its index is tried. A malformed cookie is ignored by the empty
				// catch.
				if (Request.Cookies["PELVITOEventSel"] != null)
				{
					try
					{
						String[] aSel = Request.Cookies["PELVITOEventSel"].Value.Split(',');

						int at = Int32.Parse(aSel[0]);
						if (at < lstDiv.Items.Count)
						{
							lstDiv.SelectedIndex = at;
							lstAgeFill(sender, e);

							at = Int32.Parse(aSel[1]);

							if (at < lstAge.Items.Count)
							{
								lstAge.SelectedIndex = at;
								lstSklFill(sender, e);

								at = Int32.Parse(aSel[2]);

								if (at < lstSkill.Items.Count)
								{
									lstSkill.SelectedIndex = (at);
									lstStyFill(sender, e);
								}
							}
						}
					}
					catch { }
				}
				else if (lstDiv.Items.Count == 2)
				{
					lstDiv.SelectedIndex = 1;
					lstAgeFill(null, null);
				}

				// Users who are not managers get a full-width dance list, and the entry list cell
				// is emptied.
				if (Request.Cookies["Manage"].Value != "1")
				{
					pnlStyle.Width = "697px";
					lstStyle.Style.Add("width", "697px");
					EntryListCell.Width = "0px";
					EntryListCell.InnerHtml = "";
				}

				ExprTxt1.ValidationExpression = Global.szTextExpr;
				ExprTxt1.ErrorMessage = "Text Only";

				ExprTxt2.ValidationExpression = Global.szTextExpr;
				ExprTxt2.ErrorMessage = "Text Only";

				ExprTxt3.ValidationExpression = Global.szTextExpr;
				ExprTxt3.ErrorMessage = "Text Only";

				ExprNum1.ValidationExpression = Global.szIntExpr;
				ExprNum1.ErrorMessage = "Number Only";

				ExprNum2.ValidationExpression = Global.szIntExpr;
				ExprNum2.ErrorMessage = "Number Only";


				ExprNum3.ValidationExpression = Global.szIntExpr;
				ExprNum3.ErrorMessage = "Number Only";

				ExprNum4.ValidationExpression = Global.szIntExpr;
				ExprNum4.ErrorMessage = "Number Only";


				ExprNum5.ValidationExpression = Global.szIntExpr;
				ExprNum5.ErrorMessage = "Number Only";

				ExprNum6.ValidationExpression = Global.szIntExpr;
				ExprNum6.ErrorMessage = "Number Only";


				ExprNum7.ValidationExpression = Global.szIntExpr;
				ExprNum7.ErrorMessage = "Number Only";

				ExprNum8.ValidationExpression = Global.szIntExpr;
				ExprNum8.ErrorMessage = "Number Only";


				ExprNum9.ValidationExpression = Global.szIntExpr;
				ExprNum9.ErrorMessage = "Number Only";

				ExprNum10.ValidationExpression = Global.szIntExpr;
				ExprNum10.ErrorMessage = "Number Only";
			}
			else
			{
				// Saves the list positions on every postback, so the next first load can restore
				// them.
				Response.Cookies["PELVITOEventSel"].Value = lstDiv.SelectedIndex + "," + lstAge.SelectedIndex + "," + lstSkill.SelectedIndex;
			}
			//
			// Update Cookies to reflect this selection
			//
			int iIndex = 0;
			// Substring search over concatenated ids: a division in the first string sets 1 and
			// one in the second sets 2. The placeholder "0x00" matches neither, which leaves 0.
			// AddEntry treats a value of 1 or 2 as a single participant.
			if ("0x220x420x43".IndexOf(lstDiv.SelectedValue) >= 0)
				iIndex = 1;  //Team
			if ("0x470x4A0x52".IndexOf(lstDiv.SelectedValue) >= 0)
				iIndex = 2;  //Rep

			Global.SetCookie("fSingleParticipant", iIndex + "");

			//
			// Check for Solo Items
			//
			SoloDesc.Visible = false;
			// Style values are "0x" plus 8 hex digits, so Substring(8) is the low byte. lstStyFill
			// sorts by that byte and caps it at 0x80, so a solo item ("80") can only be last.
			iIndex = lstStyle.Items.Count - 1;
			if (iIndex >= 0)
			{
				if (lstStyle.Items[iIndex].Value.Substring(8).CompareTo("80") == 0)
				{
					SoloDesc.Visible = lstStyle.Items[iIndex].Selected;
					if (SoloDesc.Visible)
						lstStyle.Items[iIndex].Selected = true;
				}
				//
				// Check for List Box Switch
				//
				if ((Request.Form[postEventSourceID] != null) && (Request.Form[postEventSourceID].ToString().CompareTo("lstStyle") == 0))
				{
					iIndex = Int32.Parse(Request.Form[postEventArgumentID]);
					if (iIndex >= 0)
					{
						lstStyle.ClearSelection();
						lstStyle.Items[iIndex].Selected = true;
					}
					Response.Cookies["PELVITOStyleSel"].Value = null;
					LstStySel.Value = "";
				}
			}
			MultiInstr.Visible = !SoloDesc.Visible;
		}       // --- End of Sub Page_Load ---

		/// <summary>
		/// Division change handler: it drops the saved dance selection before refilling, so earlier
		/// picks are not reapplied to another division.
		/// </summary>
		public void NewDivSel(Object sender, EventArgs e)
		{
			Response.Cookies["PELVITOStyleSel"].Value = null;
			StyleSelected.Value = "";
			lstAgeFill(sender, e);
		}

		/// <summary>
		/// Rebuilds the age list for the chosen division and clears skills and dances. Choosing the
		/// placeholder (index 0) only clears the lists.
		/// </summary>
		public void lstAgeFill(Object sender, EventArgs e)
		{
			lstAge.Items.Clear();
			if (lstDiv.SelectedIndex < 1)
			{
				lstSkill.Items.Clear();
				lstStyle.Items.Clear();
				return;
			}

			lblInstr.Text = "";

			String szDiv = lstDiv.SelectedValue;

			// Age ids are bits 16 to 23 of uidheat. Only ages below 0xF0 in the chosen division
			// are taken.
			cmd.CommandText = "SELECT distinct hex(bid), szlabel, wmin, wmax " +
				"FROM mpbid_age, dbheat WHERE (uidheat>>16)&0xFF=bid " +
				"AND (uidheat>>24)=" + szDiv + " AND bid<0xF0 ORDER BY uisort";

			rs = cmd.ExecuteReader();
			lstSkill.Items.Clear();
			lstStyle.Items.Clear();

			lstAge.Items.Add("Select Age");
			lstAge.Items[0].Value = "0";
			while (rs.Read())
			{
				String szTemp = rs.GetString(1);
				// Each value is the division value plus the two-digit age id, for example "0x22" +
				// "05" = "0x2205", which fits the uidheat>>16 comparison in lstSklFill.
				String szBid = rs.GetString(0).PadLeft(2, '0');
				if (szTemp == "")
					szTemp = "Open (All Ages)";

				else
				{
					int nLow, nHigh;

					nLow = rs.GetInt32(2);
					nHigh = rs.GetInt32(3);
					// A range is shown unless it is 0 to 500 or wider. For example, wmin 6 and
					// wmax 12 give "label 6-12", and wmin 19 and wmax 999 give "label 19+". An
					// empty label becomes the open category.
					if ((nLow > 0) || (nHigh < 500))
					{
						szTemp += " " + nLow;
						if (nHigh > 500)
							szTemp += "+";
						else
							szTemp += "-" + nHigh;
					}
				}

				int at = lstAge.Items.Count;
				lstAge.Items.Add(szTemp);
				lstAge.Items[at].Value = szDiv + szBid;
			}

			rs.Close();
			// A single real age is selected automatically, and the cascade continues to skills.
			if (lstAge.Items.Count == 2)
			{
				lstAge.SelectedIndex = 1;
				lstSklFill(null, null);
			}

		}

		/// <summary>
		/// Rebuilds the skill list for the chosen age, the same way the age list is built. Each
		/// value is the age value plus the skill id's hex, for example "0x2205" + "03" =
		/// "0x220503".
		/// </summary>
		public void lstSklFill(Object sender, EventArgs e)
		{
			lstSkill.Items.Clear();


			if (lstAge.SelectedIndex < 1)
			{
				lstStyle.Items.Clear();
				return;
			}

			String szAge = lstAge.SelectedValue;

			cmd.CommandText = "SELECT distinct hex(bid), szlabel " +
				"FROM mpbid_skl, dbheat WHERE (uidheat>>8)&0xFF=bid " +
				"AND uidheat>>16=" + szAge + " and bid<0xF0 ORDER BY uisort";
			rs = cmd.ExecuteReader();
			lstStyle.Items.Clear();

			lstSkill.Items.Add("Select Skill");
			lstSkill.Items[0].Value = "0";
			while (rs.Read())
			{
				int at = lstSkill.Items.Count;
				lstSkill.Items.Add(rs.GetString(1));
				lstSkill.Items[at].Value = szAge + rs.GetString(0);
			}
			rs.Close();

			// A single real skill is selected automatically, and the dance list is filled.
			if (lstSkill.Items.Count == 2)
			{
				lstSkill.SelectedIndex = 1;
				lstStyFill(null, null);
			}
		}

		/// <summary>
		/// Lists every heat under the chosen skill whose low byte is at most 0x80. Each value is
		/// "0x" plus hex(uidheat), and the label shows either the schedule or the session. Items
		/// whose two-hex-digit suffix appears in the PELVITOStyleSel cookie are reselected.
		/// </summary>
		public void lstStyFill(Object sender, EventArgs e)
		{
			lstStyle.Items.Clear();

			SoloDesc.Visible = false;
			lblInstr.Text = "You can select multiple items from 'Dances' with multiple clicks.";
			lblInstr.CssClass = "t2b";

			if (lstSkill.SelectedIndex < 1)
			{
				return;
			}

			String szSkill = lstSkill.SelectedValue;
			String szSel = "";

			//
			// Check for Saved Dance Selection
			//
			if (Request.Cookies["PELVITOStyleSel"] != null)
				szSel = Request.Cookies["PELVITOStyleSel"].Value;

			// The time column takes ltime modulo 86400 seconds, that is, the time of day, and
			// formats it as 12-hour hh:mm.
			cmd.CommandText = "SELECT distinct hex(uidheat), uidheat&0xFF, szdances, wfees, wheatno, wcurses, TIME_FORMAT(SEC_TO_TIME(mod(ltime,86400)),'%h:%i'), wdefses " +
				" FROM dbheat " +
				" WHERE  uidheat>>8=" + szSkill +
				" AND uidheat&0xFF<=0x80" +
				" ORDER BY uidheat&0xFF ";

			rs = cmd.ExecuteReader();

			while (rs.Read())
			{
				long nFlags = rs.GetInt64(1);

				String szId = rs.GetString(2);

				String szStyle = rs.GetString(0);

				String szDis = "";
				// A nonzero heat number means the heat is scheduled. An example label is "S:2 [14]
				// 09:30 - " followed by the style text. Otherwise the label shows "(Session n)"
				// and the style text.
				if (rs.GetInt64(4) != 0)
				{
					//
					// Event is SCHEDULED
					//
					szDis = "S:" + rs.GetInt64(5) + " [" + rs.GetInt64(4) + "] " + rs.GetString(6) + " - " + Global.GetStyle(szStyle);
				}
				else
				{
					//
					// Session System
					//
					szDis = "(Session " + rs.GetInt64(7) + ") " + Global.GetStyle(szStyle);
				}

				if (nFlags < 128)
				{
					//
					// Check for new 2004-style TEAM Event  - 2010 this is all teams, not new style..it's 2nd name space for dance labels...
					//
					if ((nFlags & 0x0F) < (0x08))
						szDis += " (" + szId + ")";
				}

				nFlags = rs.GetInt64(3);
				// A positive fee is appended, for example " $25".
				if (nFlags > 0)
					szDis += " $" + nFlags;

				lstStyle.Items.Add(new ListItem(szDis, "0x" + szStyle));

				//
				// Check for Saved Dance Selection
				//
				try
				{
					// szStyle carries no "0x", so Substring(6) gives the last two hex digits of an
					// 8-digit id. The cookie written by AddEntry looks like "|01|03|", so a match
					// always sits past index 0. StyleSelected keeps the index of the first match
					// only.
					if (szStyle.Length > 7)
					{
						if (szSel.IndexOf(szStyle.Substring(6)) > 0)
						{
							int x = (lstStyle.Items.Count - 1);
							if (StyleSelected.Value == "")
								StyleSelected.Value = x + "";
							lstStyle.Items[x].Selected = true;
						}
					}
				}
				catch { }
			}

			rs.Close();
		}	// --- End of Sub  lstStyFill ---

		/// <summary>
		/// Returns true at once when the schedule is not locked, and false when no dance is
		/// selected. Otherwise it reads the heat's state and returns false only for a finished heat
		/// (frun above 1). A full final, round or group only writes a warning to lblInstr and still
		/// returns true.
		/// </summary>
		private Boolean FEventOpen()
		{
			//
			// Check for lifting lock
			///
			if (!fSchedLocked)
				return true;

			//
			// And Event Is Scheduled
			//
			int itemAt = lstStyle.SelectedIndex;
			if (itemAt < 0)
			{
				//
				// Not a valid Heat
				//
				return false;
			}


			//
			// Check HEAT STATE
			//
			Boolean fOk = true;
			//
			String szID = lstStyle.Items[itemAt].Value;
			cmd.CommandText = "SELECT iround, uidgroup, frun, wcurses, wcflight " +
				"FROM dbheat WHERE uidheat=" + szID;

			rs = cmd.ExecuteReader();
			if (rs.Read())
			{
				//
				// That heat does exists
				//
				UInt32 nRd = (uint)rs.GetInt64(0);
				UInt32 nHt = (uint)rs.GetInt64(1);
				UInt32 nSt = (uint)rs.GetInt64(2);
				UInt32 nCr = (uint)rs.GetInt64(3);
				UInt32 nNx = (uint)rs.GetInt64(4);

				rs.Close();

				if (nSt > 1)
				{
					lblInstr.Text = "Heat Finished - No More Entries Allowed";
					fOk = false;
				}
				else
				{

					if (nSt == 0)
						lblInstr.Text = "This event is not scheduled.";

					else if (nHt == 0)
					{
						//
						// Straight Session - 1st Round
						//
						cmd.CommandText = "SELECT count(*) FROM dbentry WHERE uidht=" + szID;
						// Prefixing "0" makes an empty scalar parse as 0.
						nSt = UInt32.Parse("0" + cmd.ExecuteScalar().ToString());
						//
						// Get Heats
						//
						cmd.CommandText = "SELECT crounds FROM dbheat WHERE uidheat=" + nCr;
						nCr = UInt32.Parse("0" + cmd.ExecuteScalar().ToString());
						//
						// Check For Final
						//
						if (nRd == 0)
						{
							// A final (round 0) counts as full at 8 or more entries.
							if (nSt > 7)
							{
								lblInstr.Text = "Final is full with " + nSt + " couples.";
							}
						}
						else
						{
							//
							// First Round Setting
							//
							if (nNx == 0)
								nNx = nSt / (nCr + 1) + 1;
							if (nSt > (nCr * nNx))
							{
								lblInstr.Text = "First round is full with " + nSt + " couples in " + nNx + " heats";
							}
						}
					}
					else
					{
						//
						// Grouped and Couple Count....
						//
						cmd.CommandText = "SELECT count(*), count(distinct uidht) FROM dbentry " +
							" where uidgp=" + nHt;
						rs = cmd.ExecuteReader(CommandBehavior.SingleRow);
						if (rs.Read())
						{
							nSt = (uint)rs.GetInt32(0);
							nCr = (uint)rs.GetInt32(1);
							// A grouped heat counts as full when twice the couples plus the
							// competitions reach 22; for example, 10 couples in 2 competitions
							// gives 22.
							if ((nSt * 2 + nCr) >= 22)
							{
								lblInstr.Text = "Grouped heat is full with " + nSt + " couples in " + nCr + " competitions";
							}
						}

					}	// --- End of If - else Straight - else Grouped ---

					//
					// Finish Off Message - If any
					//
					fOk = true;
					if (lblInstr.Text.Length > 0)
						lblInstr.Text += "<br>PLEASE check with chairman before adding";
				}		// --- End of IF - Else Final - Else Started 1st Round - Must be 2 Round ---
			}			// --- If RS.Read ---

			return fOk;
		}


		/// <summary>
		/// Builds a validity mask for one subscriber in sub2. Each membership column yields 1 when
		/// its expiry date is later than dateEnd. Times 3 and masked with 3, that becomes 0 or 3,
		/// placed in its own 4-bit slot. For example, valid first and third columns give 0x303. The
		/// mask is then stored in fMembVal. dateEnd must be set first; FVerifyMembership does this.
		/// </summary>
		protected void sub2Update(String szRIN, OdbcCommand cmd)
		{
			UInt64 nType = 0;
			//
			// Update the sub2 data first
			//
			cmd.CommandText = "SELECT deUSADance>'" + dateEnd +
				"', deCDS>'" + dateEnd + "'" +
				", deWDSF>'" + dateEnd + "'" +
				", deNDCA>'" + dateEnd + "'" +
				", deCDF>'" + dateEnd + "'" +
				", deWDC>'" + dateEnd + "'" +
				", deAAU>'" + dateEnd + "'" +
				" FROM sub2 WHERE widno=" + szRIN;

			OdbcDataReader r1 = cmd.ExecuteReader();
			if (r1.Read())
			{
				nType = (UInt64)r1.GetInt16(0) * 3u & 3u;
				nType ^= ((UInt64)r1.GetInt16(1) * 3u & 3u) << 4;
				nType ^= ((UInt64)r1.GetInt16(2) * 3u & 3u) << 8;
				nType ^= ((UInt64)r1.GetInt16(3) * 3u & 3u) << 12;
				nType ^= ((UInt64)r1.GetInt16(4) * 3u & 3u) << 16;
				nType ^= ((UInt64)r1.GetInt16(5) * 3u & 3u) << 20;
				nType ^= ((UInt64)r1.GetInt16(6) * 3u & 3u) << 24;
			}
			r1.Close();
			cmd.CommandText = "UPDATE sub2 SET fMembVal=" + nType + " WHERE widno=" + szRIN;
			cmd.ExecuteNonQuery();
		}



		/// <summary>
		/// Event end date as yyyy-mm-dd. FVerifyMembership sets it before calling sub2Update, which
		/// compares expiry dates against it.
		/// </summary>
		String dateEnd = "";

		/// <summary>
		/// Returns an empty string when no problem is found. Otherwise it returns a message naming
		/// the competitors whose required memberships are not valid through the event end, and it
		/// shows the matching fix rows. ids below 100000000 on both sides skip the check. The ids
		/// and the division are kept in hidden fields for btnFix_Click.
		/// </summary>
		private String FVerifyMembership(String szBid, String idLead, String idFollow)
		{
			String szHTML = "";

			Int64 nLead = Int64.Parse(idLead);
			Int64 nFollow = Int64.Parse(idFollow);

			if ((nLead < 100000000) && (nFollow < 100000000))
				return ("");

			cmd.CommandText = "SELECT szLabel, fMembReq " +
				"FROM mpbid_div WHERE bid=" + Convert.ToInt32(szBid, 16);
			OdbcDataReader myReader = cmd.ExecuteReader();
			myReader.Read();
			String szLabel = myReader.GetString(0);
			// fMembReq is a mask in the same 3-per-4-bit layout that sub2Update builds. A value of
			// 0 means the division requires no membership.
			UInt64 nType = (UInt64)myReader.GetDouble(1);

			myReader.Close();
			if (nType != 0)
			{
				rinLead.Value = idLead;
				rinFollow.Value = idFollow;
				bidCheck.Value = szBid;

				//
				// Get Event End Date
				//
				cmd.CommandText = "SELECT DATE_FORMAT(dend,'%Y-%m-%d') " +
						" FROM _pelvito.gdbevent WHERE szid='" + Global.szEvt() + "'";
				dateEnd = cmd.ExecuteScalar().ToString();

				//
				// Table Already Created
				//
				cmd.CommandText = "CREATE TEMPORARY TABLE IF NOT EXISTS sub2 LIKE _pelvito.subscribers";
				cmd.ExecuteNonQuery();
				//
				// Table Needs to be Cleaned Out since it's Temporary and Static
				//
				cmd.CommandText = "DELETE FROM sub2";
				cmd.ExecuteNonQuery();
				//
				// Insert COntestant Information
				//
				cmd.CommandText = "INSERT INTO sub2 SELECT * " +
					"FROM _pelvito.subscribers WHERE widno IN (" + idLead + "," + idFollow + ")";
				cmd.ExecuteNonQuery();
				//
				// Fix Data
				//
				sub2Update(idLead, cmd);
				sub2Update(idFollow, cmd);


				// The first name comes back empty when any required membership bit is valid. For
				// example, with nType 0x3 and fMembVal 0x300, the AND is 0, so the name comes back
				// and marks the person as failing.
				String szLeadCmd = "SELECT if ((fMembVal & " + nType + ") != 0,'',szFirst), szlast, " +
						"IFNULL(idUSADance,'0'), IFNULL(idCDS,'0'), IFNULL(idWDSF,'0'), " +
						"IFNULL(idNDCA,'0'), IFNULL(idCDF,'0'), IFNULL(idWDC,'0'), IFNULL(idAAU,'0') FROM sub2" +
					" WHERE widno=" + idLead;
				String szFollowCmd = "SELECT if ((fMembVal & " + nType + ") != 0,'',szFirst), szlast, " +
					"IFNULL(idUSADance,'0'), IFNULL(idCDS,'0'), IFNULL(idWDSF,'0'), " +
						"IFNULL(idNDCA,'0'), IFNULL(idCDF,'0'), IFNULL(idWDC,'0'), IFNULL(idAAU,'0') FROM sub2 " +
					" WHERE widno=" + idFollow;

				String szLeadFirst = "";
				String szLeadLast = "";
				String szFollowFirst = "";
				String szFollowLast = "";

				try
				{
					if (nLead > 100000000)
					{
						cmd.CommandText = szLeadCmd;
						myReader = cmd.ExecuteReader();
						myReader.Read();

						szLeadFirst = myReader.GetString(0);
						szLeadLast = myReader.GetString(1);

						// A failing person gets their name and their current membership numbers
						// loaded into the fix form. A passing person gets "OK" in each cell.
						if (szLeadFirst.Length > 0)
						{
							lblLead.Text = szLeadFirst;
							lblLLast.Text = szLeadLast;

							txtUSAL.Text = myReader.GetString(2);
							txtWDSFL.Text = myReader.GetString(4);
							txtNDCAL.Text = myReader.GetString(5);
							txtCDFL.Text = myReader.GetString(6);
							txtWDCL.Text = myReader.GetString(7);
							txtAAUL.Text = myReader.GetString(8);
						}
						else
						{
							tdUSAL.Text = "OK";
							tdCDSL.Text = "OK";
							tdWDSFL.Text = "OK";
							tdNDCAL.Text = "OK";
							tdCDFL.Text = "OK";
							tdWDCL.Text = "OK";
							tdAAUL.Text = "OK";
						}
						myReader.Close();
					}
					//
					// Follow
					//
					if (nFollow > 100000000)
					{
						cmd.CommandText = szFollowCmd;
						myReader = cmd.ExecuteReader();
						myReader.Read();

						szFollowFirst = myReader.GetString(0);
						szFollowLast = myReader.GetString(1);
						if (szFollowFirst.Length > 0)
						{
							lblFollow.Text = szFollowFirst;
							lblFLast.Text = szFollowLast;
							txtUSAF.Text = myReader.GetString(2);
							txtWDSFF.Text = myReader.GetString(4);
							txtNDCAF.Text = myReader.GetString(5);
							txtCDFF.Text = myReader.GetString(6);
							txtWDCF.Text = myReader.GetString(7);
							txtAAUF.Text = myReader.GetString(8);


						}
						else
						{
							tdUSAF.Text = "OK";
							tdCDSF.Text = "OK";
							tdWDSFF.Text = "OK";
							tdNDCAF.Text = "OK";
							tdCDFF.Text = "OK";
							tdWDCF.Text = "OK";
							tdAAUF.Text = "OK";
						}

						myReader.Close();
					}
				}
				catch (Exception exc)
				{
					szHTML = "ErrorX: " + exc.Message;
				}


				if ((szLeadFirst.Length > 0) || (szFollowFirst.Length > 0))
				{
					if (szLeadFirst.Length > 0)
					{
						szHTML += szLeadFirst;
						if (szFollowFirst.Length > 0)
							szHTML += " AND " + szFollowFirst;
					}
					else if (szFollowFirst.Length > 0)
						szHTML += szFollowFirst;

					szHTML += " - Membership(s) ON RECORD WITH PELVITO are INCORRECT or expire by " + dateEnd + "\n";


					// Only the rows for organizations whose 2-bit field is set in the division's
					// mask are shown.
					if ((nType & 3) != 0)
						trUSA.Visible = true;
					else
						trUSA.Visible = false;
					if ((nType & (3u << 4)) != 0)
						trCDS.Visible = true;
					else
						trCDS.Visible = false;
					if ((nType & (3u << 8)) != 0)
						trWDSF.Visible = true;
					else
						trWDSF.Visible = false;
					if ((nType & (3u << 12)) != 0)
						trNDCA.Visible = true;
					else
						trNDCA.Visible = false;
					if ((nType & (3u << 16)) != 0)
						trCDF.Visible = true;
					else
						trCDF.Visible = false;
					if ((nType & (3u << 20)) != 0)
						trWDC.Visible = true;
					else
						trWDC.Visible = false;
					if ((nType & (3u << 24)) != 0)
						trAAU.Visible = true;
					else
						trAAU.Visible = false;
				}

				myReader.Close();
				// sub2 is dropped at the end, so each check starts from a fresh copy.
				cmd.CommandText = "DROP TABLE IF EXISTS sub2";
				cmd.ExecuteNonQuery();
			}

			// The fix panel opens only for users who are not managers.
			if ((szHTML.Length > 0) &&
				(Request.Cookies["Manage"].Value != "1"))
				divFixMemb.Visible = true;

			return szHTML;
		}

		/// <summary>
		/// Event handler that adds entries. The postback argument carries "leadId,followId". Single
		/// participants use the first id for both. Rows are inserted with wfeedue -1 as a pending
		/// marker and then completed in two updates limited to this account and pair. If an error
		/// occurs, pending rows are deleted.
		/// </summary>
		public void AddEntry(object sender, System.EventArgs e)
		{
			//
			// Are they Single Participant..
			//
			Boolean fSingle = (Request.Cookies["fSingleParticipant"].Value == "1") ||
				(Request.Cookies["fSingleParticipant"].Value == "2");

			szMsg.Value = "";

			//
			// We will have two IDs from the Previous Page
			// One for LEAD and one for FOLLOW
			//
			String lid = "";
			String fid = "";
			if (fSingle)
			{
				lid = Request.Form[postEventArgumentID].ToString();
				if (lid.IndexOf(',') > 0)
				{
					lid = lid.Split(',')[0];
				}
				fid = lid;
			}
			else
			{
				String[] szTemp = Request.Form[postEventArgumentID].ToString().Split(',');
				lid = szTemp[0];
				fid = szTemp[1];
			}

			//
			// Check that either ID is Actually Populated
			//
			if (Int32.Parse(lid) < 1)
			{
				szMsg.Value += "Please Select/Create a Lead\n";
			}
			if ((Int32.Parse(fid) < 1) && !fSingle)
			{
				szMsg.Value += "Please Select/Create a Follow\n";
			}


			//
			// Check Events are Selected
			//
			if (lstStyle.SelectedIndex < 0)
			{
				szMsg.Value += "Please Select an event to enter \n";
			}

			if (szMsg.Value.Length > 0)
				return;

			String szHeat = lstStyle.SelectedValue;
			// Characters 2 and 3 of a value like "0x22050301" are the division byte, which
			// FVerifyMembership looks up in mpbid_div.
			String szRetVal = FVerifyMembership(szHeat.Substring(2, 2), lid, fid);

			if (szRetVal.Length > 0)
			{
				// A membership problem stops users who are not managers. Managers go on, with the
				// problem text kept as a warning.
				if ("1" == Request.Cookies["Manage"].Value)
				{
					divFixMemb.Visible = false;
					szMsg.Value = szRetVal + "Entry will be added - Registrar must be aware of implications and proceed accordingly";
				}
				else
					return;
			}

			String szStyles = "|";
			//
			// Now Add Entries
			//

			try
			{
				//
				// Check Styles
				//
				if ((lstStyle.SelectedIndex < 0) || (lid.CompareTo("0") == 0))
				{
					return;
				}

				String szCmdPart1 = "INSERT HIGH_PRIORITY IGNORE INTO dbentry (wfeedue, lidlead, lidfollow, leown, uidht, uidgp, fweb, dStamp) " +
										" VALUES (-1," + lid + "," + fid + "," + Int64.Parse(AcctID) + ",";
				//
				// Check for Solo
				//
				if (szHeat.Substring(8) == "80")
				{
					//
					// Clean up ID ...
					//
					String szNewCmd = "80";
					cmd.CommandText = "SELECT hex(max(uidheat&0xFF)+1) FROM dbheat WHERE (uidheat&0xFFFFFF00)=(" + szHeat +
							"&0xFFFFFF00)";
					rs = cmd.ExecuteReader(CommandBehavior.SingleRow);
					if (rs.Read())
					{
						if (rs.GetString(0) != null)
							szNewCmd = rs.GetString(0);
					}
					rs.Close();

					// Ordinal string comparison of hex digits: no new heat is made once the next
					// byte would reach F0.
					if (szNewCmd.CompareTo("F0") < 0)
					{
						cmd.CommandText = "SELECT cast(concat('(',wfees,',',wpkgdisc,',',wdefses,',',wdeford,',',wcurses,',',fflags,',', wsegment,',') as char) " +
							"FROM dbheat WHERE uidheat=" + szHeat;
						String szHeadCmd = "INSERT INTO dbheat (wfees,wpkgdisc,wdefses,wdeford,wcurses,fflags,wsegment,szdances,uidheat,sznotes) VALUES " + cmd.ExecuteScalar().ToString();
						szHeat = szHeat.Substring(0, 8) + szNewCmd;
						cmd.CommandText = szHeadCmd + "' '," + szHeat + ",'" + Global.szAsciiOnly(edSoloText.Text) + "')";
						Global.ExecuteNonQuery(cmd);

						//
						// Add Entry
						//
						cmd.CommandText = szCmdPart1 + szHeat + "," + szHeat + ",0, Now())";
						Global.ExecuteNonQuery(cmd);
					}

					SoloDesc.Visible = false;
					MultiInstr.Visible = true;
				}
				else
				{
					int iLen = lstStyle.Items.Count;
					String szError = "";
					//
					// For Each List Box... Create Entry
					//
					for (int i = 0; i < iLen; i++)
					{
						if (lstStyle.Items[i].Selected)
						{
							//
							// Add This Item
							//
							szHeat = lstStyle.Items[i].Value;

							// Heats whose id has all bits of 0xB2000000 set get a copy, placed one
							// step above 2^32 past the highest existing copy with the same low 32
							// bits. The entry goes into that copy, with the copy's own id as its
							// group.
							if ((Convert.ToUInt64(lstStyle.Items[i].Value.Substring(2), 16) & 0xB2000000L) == 0xB2000000L)
							{
								//
								// Add Extra Heat
								//
								cmd.CommandText = "SELECT hex(max(uidheat+0x100000000)) FROM dbheat WHERE " +
									"(uidheat&0xFFFFFFFF)=" + szHeat;
								String szIDNum = "0x" + cmd.ExecuteScalar().ToString();

								cmd.CommandText = "SELECT cast(concat('(',wfees,',',wpkgdisc,',',wdefses,',',wdeford,',',wcurses,',',fflags,',',wsegment,',1,1,\\'',szdances,'\\',') as char) " +
									"FROM dbheat WHERE uidheat=" + szHeat;
								String szHeadCmd = "INSERT INTO dbheat (wfees,wpkgdisc,wdefses,wdeford,wcurses,fflags,wsegment,wccouples,frun,szdances,uidheat) VALUES " + cmd.ExecuteScalar().ToString();

								cmd.CommandText = szHeadCmd + szIDNum + ")";
								Global.ExecuteNonQuery(cmd);

								cmd.CommandText = szCmdPart1 + szIDNum + "," + szIDNum + ",0, Now())";
								Global.ExecuteNonQuery(cmd);
							}
							else
							{
								String szGroupID = szHeat;
								// Under the schedule lock, an entry joins the heat's uidgroup; a
								// group of 0 falls back to the heat itself.
								if (fSchedLocked)
								{
									cmd.CommandText = "SELECT cast(hex(uidgroup) as char) " +
										"FROM dbheat WHERE uidheat=" + szHeat;
									szGroupID = "0x" + cmd.ExecuteScalar();

									if (szGroupID.CompareTo("0x0") == 0)
										szGroupID = szHeat;
								}

								cmd.CommandText = szCmdPart1 + szHeat + "," + szGroupID + ",0, Now())";
								// INSERT IGNORE affects 0 rows when the row is skipped, for
								// example on a duplicate key. Such heats are listed in the
								// "already entered" message.
								if (Global.ExecuteNonQuery(cmd) == 0)
								{
									szError += Global.GetEventDesc(szHeat.Substring(2), true, false) + "\n";
								}
							}

							// Collects the two-digit suffix of each entered heat, for example
							// "|01|03|"; lstStyFill reads this back to reselect the dances.
							szStyles += szHeat.Substring(8) + "|";
						}
					}

					Response.Cookies["PELVITOStyleSel"].Value = szStyles;

					if (szError.Length > 0)
						szMsg.Value = "Competitor(s) already entered in:\n" + szError;
				}

				//
				// fchecked in the fcheckin...
				//
				cmd.CommandText = "SELECT wcompno FROM dbcomp WHERE lidno=" + lid;
				if ("1" != Request.Cookies["Manage"].Value)
				{
					// Copies fees and exception flags from the heat into the pending rows. Web
					// entries are marked with fweb=1, and manager entries set the low two fcheckin
					// bits instead.
					cmd.CommandText = "UPDATE dbentry, dbheat " +
						" SET wfeedue=wfees, weventfee=wfees, fexcept=fflags&0x700, fweb=1, " +
						" fRun=fRun|1, wcno=" + cmd.ExecuteScalar().ToString() +
						" WHERE uidht=uidheat AND wfeedue=-1";
				}
				else
				{
					cmd.CommandText = "UPDATE dbentry, dbheat " +
						" SET wfeedue=wfees, weventfee=wfees, fexcept=fflags&0x700, " +
						" fcheckin=fcheckin|" + 3 + ", " +
						" fRun=fRun|1, wcno=" + cmd.ExecuteScalar().ToString() +
						" WHERE uidht=uidheat AND wfeedue=-1";
				}
				String szPending = " AND dbentry.leown=" + Int64.Parse(AcctID) + " AND dbentry.lidlead=" + lid + " AND dbentry.lidfollow=" + fid;
				cmd.CommandText += szPending;
				Global.ExecuteNonQuery(cmd);

				// Pending rows that the join did not match are set to fee 0, so no -1 markers
				// remain.
				cmd.CommandText = "UPDATE dbentry SET wfeedue=0 WHERE wfeedue=-1" + szPending;
				Global.ExecuteNonQuery(cmd);

				fPostBack.Value = "1";

			}
			catch (Exception exc)
			{
				Global.WriteSystemLog(exc);
				szMsg.Value += "Entry could not be completed: " + exc.Message + "\n";
				try
				{
					// Removes this pair's pending rows left by the failed insert. Any error in
					// that cleanup is ignored.
					cmd.Parameters.Clear();
					cmd.CommandText = "DELETE FROM dbentry WHERE wfeedue=-1 AND lidlead=" + lid + " AND lidfollow=" + fid + " AND leown=" + Int64.Parse(AcctID);
					Global.ExecuteNonQuery(cmd);
				}
				catch { }
			}

		}	// --- End of Sub AddEntry ---


		protected void btnCloseMemb_Click(System.Object sender, System.EventArgs e)
		{
			divFixMemb.Visible = false;
		}

		/// <summary>
		/// Handles every membership fix button. An id such as "btnUSAL" becomes "USAL": the last
		/// letter picks lead or follow, "txtUSAL" supplies the number, and the rest names the
		/// column ("USA" maps to USADance; "WDSFF" gives WDSF). The column name is built from the
		/// button id, while the values are passed as parameters.
		/// </summary>
		protected void btnFix_Click(System.Object sender, System.EventArgs e)
		{
			String szBtnFLD = "";
			szBtnFLD = ((Button)sender).ID;
			szBtnFLD = szBtnFLD.Substring(3);

			char c = szBtnFLD[szBtnFLD.Length - 1];
			String szRIN = "";
			String szLname = "";
			if (c == 'F')
			{
				szRIN = rinFollow.Value; szLname = lblFLast.Text;
			}
			else if (c == 'L')
			{
				szRIN = rinLead.Value; szLname = lblLLast.Text;
			}

			String szMemNo = ((TextBox)this.FindControl("txt" + szBtnFLD)).Text;

			String szColName = szBtnFLD.Substring(0, szBtnFLD.Length - 1);
			if (szColName == "USA")
				szColName = "USADance";
			if (szMemNo.Length > 0)
			{
				OdbcCommand cmdUpd = new OdbcCommand("UPDATE _pelvito.subscribers " +
				"SET id" + szColName + "=? WHERE widNo =?", GetOpenCon());
				cmdUpd.Parameters.AddWithValue("@memno", szMemNo);
				cmdUpd.Parameters.AddWithValue("@rin", szRIN);
				try
				{
					cmdUpd.ExecuteNonQuery();
					// A fixed mask with the first, second, third and seventh 2-bit fields set is
					// sent with the recheck request. Failures in the update or the request are
					// ignored.
					UInt64 nType = 3 | (3u << 4) | (3u << 8) | (3u << 24);

					WebRequest.Create("http://competitor.pelvito.example/ReCheck.aspx?idno=" + szRIN + "&lreq=" + nType + "&szlast=" + szLname).GetResponse();
				}
				catch
				{
				}
				cmdUpd.CommandText = "SELECT id" + szColName + " FROM _pelvito.subscribers WHERE widno=?";
				cmdUpd.Parameters.Clear();
				cmdUpd.Parameters.AddWithValue("@rin", szRIN);

				// If the column is still NULL after the recheck, the number was not accepted, and
				// the user is told why it may have failed.
				if (cmdUpd.ExecuteScalar().GetType() == typeof(System.DBNull))
				{
					szMsg.Value = "Membership number not validated by " + szColName + "\nPossible Issues are:\n";

					szMsg.Value += "1) Name doesn't match with " + szColName +
						" \n2) " + szColName + " Number is incorrect " +
						" \n3) " + szColName + " Number aready in use";
				}
			}

			divFixMemb.Visible = false;
			// Re-runs the check with the values saved in the hidden fields, which refreshes the
			// names, OK cells and visible rows.
			FVerifyMembership(bidCheck.Value, rinLead.Value, rinFollow.Value);

		}	// --- End of btnFix_Click ---

	}

}
