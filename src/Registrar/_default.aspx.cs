/*
 * Drives a registrar management page over an ODBC connection to the event database. Every request
 * passes through Page_Load, which checks credentials and sets cookies. First loads also reset the
 * account and lead/follow selection cookies to 0. Control events then run maintenance updates
 * (check-in reset, account cleanup, competitor data fill) or the membership repair flow:
 * lstFeds_Changed lists competitors without a valid membership for the chosen federation,
 * lstInvalid_Changed offers replacement ids for one of them, and btnUpdateMemb_Click applies the
 * choice and refreshes the list. GetHTML renders the current lstInvalid contents as a printable
 * table, and all queries share one lazily opened connection that Page_Unload closes.
 */
using System;
using System.Data.Odbc;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;

namespace Onsite_Server.Registrar {
	public partial class _default : System.Web.UI.Page {
		/// <summary>
		/// Connection shared by every handler in a request; it is created and opened only through
		/// GetOpenCon and closed in Page_Unload.
		/// </summary>
		OdbcConnection odbcCon;

		/// <summary>
		/// Returns an open connection, creating a new one when none exists or the current one is
		/// not open, so a handler that closed it (as btnUpdateMemb_Click does) gets a fresh one on
		/// the next call. If opening fails the request is redirected to the site's default page
		/// instead.
		/// </summary>
		private OdbcConnection GetOpenCon() {
			if (odbcCon == null || (odbcCon.State != System.Data.ConnectionState.Open)) {
				if (odbcCon != null)
					odbcCon.Close();
				odbcCon = Global.conEvent();
				try {
					odbcCon.Open();
				} catch { Response.Redirect("../default.aspx"); }
			}
			return odbcCon;
		}
    
		protected void Page_Unload(object sender, EventArgs e) {
			if (odbcCon != null)
				odbcCon.Close();
		}

		protected void ClearCheckin(Object sender, EventArgs e) {
			// Clears check-in state for the whole event in two unconditional updates: every
			// entry's fcheckin and every competitor's fcheck go to zero, reusing one command for
			// both.
			OdbcCommand cmd = new OdbcCommand("UPDATE dbentry SET fcheckin=0", GetOpenCon());
			cmd.ExecuteNonQuery();
			cmd.CommandText = "UPDATE dbcomp SET fcheck = 0";
			cmd.ExecuteNonQuery();
		}

		protected void Page_Load(object sender, EventArgs e) {
			Global.VerifyCreds(32);
			Global.SetCookie("Manage", "1");
			// First load only: resets the account and lead/follow selection cookies to 0 so pages
			// reading them start with nothing chosen, and restores the price checkbox from its
			// cookie.
			if (!IsPostBack) {
				Global.SetCookie("EventID", Global.szEvt());
				Global.SetCookie("AcctID", "0");
				Global.SetCookie("lidLead", "0");
				Global.SetCookie("lidFollow", "0");
				Global.SetCookie("fSchoolReqd", "0");
				Global.SetCookie("fSingleParticipant", "0");
				if (Request.Cookies["ShowPrice"] != null)
					this.chkPrice.Checked = Request.Cookies["ShowPrice"].Value == "1";
				Global.SetCookie("Manage", "1");
				lstFeds.Visible = false;
				ListDBClean.Attributes.Add("onChange", "if (!lstDBChgSel()){return}");
				lstMembs.Attributes.Add("onselectedindexchanged", "lstToTxtMemb()");
			}
			// Written on every request so the cookie follows the checkbox after each postback; on
			// a first load without a ShowPrice cookie it records the checkbox's default.
			Global.SetCookie("ShowPrice", this.chkPrice.Checked ? "1" : "0");
		}

		// perform any db cleanup chosen
		protected void DataClean(Object sender, EventArgs e) {
			// Index 0 is the no-action entry; other indexes map to the cases below, and an index
			// with no case does nothing.
			if (ListDBClean.SelectedIndex > 0) {
				OdbcCommand cmd = new OdbcCommand("", GetOpenCon());
				switch (ListDBClean.SelectedIndex) {
				case 1: // remove unreferenced accts
					// Marks every account with the high bit, then each of the next four updates
					// rewrites fflags through a mask lacking that bit for accounts owning a sale,
					// competitor, payment or entry; only accounts still marked afterwards are
					// deleted, so the delete has to come last.
					cmd.CommandText = "update dbacct set fflags=fflags|0x80000000";
					cmd.ExecuteNonQuery();
					cmd.CommandText = "update dbacct, dbsale set fflags=fflags&0x70000000 where lacctid=lsown";
					cmd.ExecuteNonQuery();
					cmd.CommandText = "update dbacct, dbcomp set fflags=fflags&0x70000000 where lacctid=lcown";
					cmd.ExecuteNonQuery();
					cmd.CommandText = "update dbacct, dbpayment set fflags=fflags&0x70000000 where lacctid=lpown";
					cmd.ExecuteNonQuery();
					cmd.CommandText = "update dbacct, dbentry set  fflags=fflags&0x70000000  where lacctid=leown";
					cmd.ExecuteNonQuery();
					cmd.CommandText = "delete from dbacct where fflags&0x80000000!=0";
					cmd.ExecuteNonQuery();
					break;
				// Copies the owning account's studio name into szschool for each competitor linked
				// to an account, whatever szschool held before; city and state below are only
				// filled where the competitor's value is the empty string.
				case 2:
					// populate school with studio if school missing & perform data clean
					cmd.CommandText = "update dbcomp, dbacct set szschool=szstudioname where lcown=lacctid";
					cmd.ExecuteNonQuery();
					cmd.CommandText = "update dbcomp, dbacct set dbcomp.szcity=dbacct.szcity where "+
						"lcown=lacctid and dbcomp.szcity=''";
					cmd.ExecuteNonQuery();
					cmd.CommandText = "update dbcomp, dbacct set dbcomp.szstate=dbacct.szstate where "+
						"lcown=lacctid and dbcomp.szstate=''";
					cmd.ExecuteNonQuery();
					// Upper-cases state for all competitors, including the ones filled just above.
					cmd.CommandText = "update dbcomp set szstate=upper(szstate)";
					cmd.ExecuteNonQuery();
					break;
				}
			}
			// Returns the list to its no-action entry so a cleanup runs only when chosen again.
			ListDBClean.SelectedIndex = 0;
		}

		protected void lstFeds_Changed(Object sender, EventArgs e) {
			// Hides the print, instruction and update controls until a federation is chosen and
			// lstInvalid is rebuilt.
			btnPrintI.Visible = instMemb.Visible = instRIN.Visible = btnUpdateMemb.Visible = false;
			if (lstFeds.SelectedIndex > 0) {
				string flg = "";
				// tbl is the text between the table list and the filter; WDSF adds dbentry to the
				// join and limits it to entries passing the uidht test in which the competitor
				// leads or follows.
				string tbl = " WHERE ";
				switch (lstFeds.SelectedValue) {
				case "1": // AAU
					flg = "0x3000000";
					break;
				case "2": // USA Dance
					flg = "0x3";
					break;
				case "3": // WDSF only compares against membership in applicable divisions.
					flg = "0x300";
					tbl = ", dbentry WHERE (uidht&0xFF000000 = 0x44000000 AND (lidlead=lidno OR lidfollow=lidno)) AND ";
					break;
				}
				// this uses a power lookup table that user must update on an ongoing basis
				// if user fails to update, then results are technically correct but only to the
				// point of her update of the db.
				OdbcCommand cmd = new OdbcCommand(
					"SELECT distinct(lidno), concat(dbcomp.szLast,', ', dbcomp.szFirst) as name, "+
					" cast(lidno as char) as idno FROM _pelvito.subscribers, dbcomp "+
					tbl+" ((lidno=widno AND fMembval&"+flg+"=0) OR dbcomp.lidno<100000000)"+
					" GROUP BY lidno ORDER BY length(idno) desc, name ", 
					GetOpenCon());

				// Rows come from competitors matched by id to a subscriber whose flag bits in flg
				// are all zero, plus any competitor whose lidno is below 100000000 (for example
				// 12345) whatever its subscriber data. Ordering by id length puts nine-digit ids
				// before shorter ones, which GetHTML relies on to place its second header.
				OdbcDataReader dr = cmd.ExecuteReader();
				lstInvalid.Items.Clear();
				lstInvalid.Items.Add(new ListItem("Select one to update", "0"));
				while (dr.Read())
					lstInvalid.Items.Add(new ListItem(dr.GetString(1)+", "+dr.GetString(2), dr.GetString(2)));
				dr.Close();
				Membership.Visible = true;
				btnPrintI.Visible = true;
			} else
				Membership.Visible = false;
		}	

		protected void lstInvalid_Changed(Object sender, EventArgs e) {
			instMemb.Visible = instRIN.Visible = btnUpdateMemb.Visible = 
					lblNoUpdate.Visible = false;
			lstMembs.Items.Clear();
			lstMembs.Visible = false;
			lstRINs.Items.Clear();
			// Index 0 is the placeholder item; nothing is looked up for it.
			if (lstInvalid.SelectedIndex < 1)
				return;

			// record data we're trying to find
			string oldRIN = lstInvalid.SelectedValue;
			// name[0] is the last name and name[1] the first name, each trimmed before binding
			// below.
			string [] name = lstInvalid.SelectedItem.Text.Split(',');
			string fld = "";

			// find other records with similar name
			switch (lstFeds.SelectedValue) {
			case "1": // AAU
				fld = "idAAU";
				break;
			case "2": // USA Dance
				fld = "idUSADance";
				break;
			case "3": // WDSF
				fld = "idWDSF";
				break;
			}

			// Looks up subscribers with exactly the same first and last name and returns their id
			// and the federation membership column chosen above.
			OdbcCommand cmd = new OdbcCommand("SELECT cast(widno as char), cast("+fld+" as char) FROM _pelvito.subscribers WHERE "+
				"szFirst = ? AND szlast = ?", GetOpenCon());
			// ODBC binds the ? markers by position, so the first-name parameter has to be added
			// first.
			cmd.Parameters.AddWithValue("@szFirst", name[1].Trim());
			cmd.Parameters.AddWithValue("@szLast", name[0].Trim());

			// add to list of possible new RINs
			this.lstRINs.Items.Clear();
			this.lstRINs.Items.Add(new ListItem("Select one to use for update", "0"));
			OdbcDataReader dr = cmd.ExecuteReader();
			while (dr.Read()) {
				// A row whose membership value can't be read as a string, such as a null column,
				// is skipped by the empty catch rather than ending the list.
				try {
					this.lstRINs.Items.Add(new ListItem(lstInvalid.SelectedItem.Text + " (" + dr.GetString(0) + ")"+" : "+dr.GetString(1), dr.GetString(0)));
				} catch { }
			}
			dr.Close();

			// customize for any of the special display cases
			if (lstRINs.Items.Count > 1)
				instRIN.Visible = true;

			// A nine-digit id also enables manual entry of a membership number; shorter ids only
			// get the replacement list.
			if (oldRIN.Length == 9) {	// manually enter other membership records
				instMemb.Visible = true;
				// add to list of possible membership numbers from matching names in usa dance db
				if (fld.CompareTo("idUSADance") == 0) {
					// The command keeps its two parameters, so this query's placeholders bind to
					// the same first and last name.
					cmd.CommandText = "SELECT concat(szLast, ', ', szfirst, ' (',szState,') ',widno,' exp: ',"+
						"DATE_FORMAT(dexpire,'%y-%m-%d')), cast(widno as char) FROM _pelvito.ndbusadance";
					cmd.CommandText+=" WHERE szFirst = ? AND szlast = ?"+
						" order by szlast, szfirst";
					dr = cmd.ExecuteReader();
					// The "Possible Matches..." header, with value 0, is added only when at least
					// one row comes back.
					if (dr.HasRows) {
						this.lstMembs.Items.Add(new ListItem("Possible Matches...", "0"));
						this.lstMembs.Visible = true;
					}
					while (dr.Read()) {
						this.lstMembs.Items.Add(new ListItem(dr.GetString(0), dr.GetString(1)));
					}
					dr.Close();
				}
			}
			// The update button shows when either a replacement id or manual entry is offered;
			// otherwise lblNoUpdate is shown instead.
			btnUpdateMemb.Visible = (instRIN.Visible || instMemb.Visible);
			lblNoUpdate.Visible = !btnUpdateMemb.Visible;
		}

		protected void btnUpdateMemb_Click(Object sender, EventArgs e) {
			string oldID = lstInvalid.SelectedValue;
			// A chosen replacement id takes priority over any text typed in txtMemb.
			if (lstRINs.SelectedIndex > 0) {
				string newID = lstRINs.SelectedValue;
				OdbcCommand cmd = new OdbcCommand("SELECT count(*) FROM dbcomp WHERE widno="+newID, GetOpenCon());

				// replace RIN nums 
				cmd.CommandText = "UPDATE IGNORE dbcomp SET lidno="+newID+" WHERE lidno="+oldID;
				// With the two updates below, moves the old id to the new one in the competitor
				// row and in every entry where it leads or follows; IGNORE makes MySQL skip rows
				// whose change would break a unique key instead of failing.
				cmd.ExecuteNonQuery();
				cmd.CommandText = "UPDATE IGNORE dbentry SET lidlead="+newID+" WHERE lidlead="+oldID;
				cmd.ExecuteNonQuery();
				cmd.CommandText = "UPDATE IGNORE dbentry SET lidfollow="+newID+" WHERE lidfollow="+oldID;
				cmd.ExecuteNonQuery();
				// The refresh below still gets a connection because GetOpenCon opens a new one
				// when this one is closed.
				cmd.Connection.Close();
				// Rebuilds lstInvalid so the repaired competitor drops out if it now passes the
				// filter.
				lstFeds_Changed(null, null);
			} else if (txtMemb.Text.Length > 0) {
				// Typed numbers go to the Global update routine for the chosen federation,
				// followed by the same refresh; the box is cleared afterwards whatever the
				// federation.
				switch (lstFeds.SelectedValue) {
				// call functions to update appropriate fed database
				case "1": // AAU
					Global.AAU_Update(oldID, txtMemb.Text);
					lstFeds_Changed(null, null);
					break;
				case "2": // USA Dance
					Global.USAD_Update(oldID, txtMemb.Text);
					lstFeds_Changed(null, null);
					break;
				case "3": // WDSF
					Global.WDSF_Update(oldID, txtMemb.Text);
					lstFeds_Changed(null, null);
					break;
				}
				txtMemb.Text = "";
			}
		}

		// generic until switch below...
		public string GetHTML() {
			// The count includes the placeholder item, so the loop below starts at 1.
			int cInvalid = this.lstInvalid.Items.Count;
			string szFed = "";
			switch (this.lstFeds.SelectedValue) {
			case "1":
				szFed = "AAU ";
				break;
			case "2":
				szFed = "USA Dance ";
				break;
			case "3":
				szFed = "WDSF ";
				break;
			}
			string szHTML = "<html><head><title>Invalid "+szFed+"Memberships</title></head> <body><table> ";
			szHTML += "<tr><th width=150>Last</th><th width=150>First</th><th width=150>RIN #</th></tr> ";
			bool found0RIN = false;
			for (int index = 1; index < cInvalid; index++) {
				string [] szNm = this.lstInvalid.Items[index].Text.Split(',');
				// Because lstInvalid lists nine-digit ids first, the first id shorter than nine
				// characters starts the second section: for "Smith, Ann, 123456789" then "Doe, Jo,
				// 12345" the NON RIN header is written once, just before the Doe row.
				if (!found0RIN && szNm[2].Trim().Length < 9) {
					szHTML += "<tr><th width=150>Last</th><th width=150>First</th><th width=150>NON RIN #</th></tr> ";
					found0RIN = true;
				}
				szHTML += "<tr><td>"+szNm[0].Trim()+"</td><td>"+szNm[1].Trim()+"</td><td>"+szNm[2].Trim()+"</td></tr> ";			}
			szHTML += "</table></body></html>";
			return szHTML;
		}
	}
}
