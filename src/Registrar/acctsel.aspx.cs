/*
 * Serves a registrar page that picks an account and its competitors and, while Global.fLock() is
 * true, records check-in. Page_Load builds one shared command, dispatches custom postbacks named
 * in __EVENTTARGET (LstCompSel or UpdateMemb) to lstCompSelected or UpdateMemb, seeds fields from
 * cookies and today's date on first load, and then always calls lstAcctFill. lstAcctFill rebuilds
 * lstAccount with optional filters that temporarily add columns to dbacct, then rebuilds lstComp.
 * The chosen account and lead/follow ids travel between requests in the AcctID, lidLead and
 * lidFollow cookies and in hidden fields such as fUpdReg, lidLSel and lidFSel.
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
	public partial class acctsel : System.Web.UI.Page {
		// the form keys of a postback's target and argument, which System.Web keeps internal
		const string postEventSourceID = "__EVENTTARGET";
		const string postEventArgumentID = "__EVENTARGUMENT";
		/// <summary>
		/// Created in Page_Load on the shared connection and reused by every method, each of which
		/// overwrites CommandText before executing.
		/// </summary>
		OdbcCommand cmd;
		OdbcConnection odbcCon;

		/// <summary>
		/// Account currently chosen, as its id text; "0" matches the Master item. lstCompSelected
		/// and lstAcctSelected overwrite it, and lstAcctFill uses it to reselect the account after
		/// rebuilding the list.
		/// </summary>
		string AcctID = "0";
		int iCurSel = -1;
		/// <summary>
		/// Static, so one lock is shared by every request in this process; lstAcctFill adds and
		/// drops columns on dbacct, and the lock keeps two fills here from doing so at the same
		/// time.
		/// </summary>
		static readonly object acctFillLock = new object();

		/// <summary>
		/// Lazily opens or replaces the connection when it is missing or not open; a failed open
		/// redirects to the site's default page.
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

		protected void Page_Load(object sender, EventArgs e) {
			cmd = new OdbcCommand("", GetOpenCon());

			// Set to 1 on every request; lstAcctSelected may change it to 0 and lstPartSelected to
			// 2 later in the same request.
			fUpdReg.Value = "1";
			if (lstAccount.SelectedIndex >= 0)
				AcctID = lstAccount.SelectedValue;

			// see if any of the Registrants have been selected
			string ctl = Request.Form[postEventSourceID];	// the controll id of this post-back
			// Prefixing "0" lets an empty or missing argument parse as 0: "" becomes "0", and "12"
			// becomes "012", which parses as 12.
			if (ctl != null) {
				if (ctl.CompareTo("LstCompSel") == 0)
					lstCompSelected(Int32.Parse("0" + Request.Form[postEventArgumentID]));
				else if (ctl.CompareTo("UpdateMemb") == 0)
					UpdateMemb(Int32.Parse("0" + lidFrom.Value), Int32.Parse("0" + lidTo.Value));
			}
			// First load only: the account and lead/follow ids come from their cookies, and the
			// date filter boxes start at today.
			if (!IsPostBack) {
				if (Request.Cookies["AcctID"] != null)
					AcctID = Request.Cookies["AcctID"].Value;
				if (Request.Cookies["lidFollow"] != null)
					lidFSel.Value = Request.Cookies["lidFollow"].Value;
				if (Request.Cookies["lidLead"] != null)
					lidLSel.Value = Request.Cookies["lidLead"].Value;
				txtYear.Text = System.DateTime.Today.Year.ToString();
				txtMon.Text = System.DateTime.Today.Month.ToString();
				txtDay.Text = System.DateTime.Today.Day.ToString();
			}

			// With check-in enabled the SSheet section is shown and the competitor box is made
			// shorter to leave room for it.
			if (Global.fLock()) {
				SSheet.Visible = true;
				divComp.Style.Add("height", "180px");
			} else
				divComp.Style.Add("height", "204px");

			// Runs on every request, so both lists reflect current database rows, including
			// changes made by the dispatch above.
			lstAcctFill(null, null);
		}

		protected void UpdateMemb(int iFrom, int iTo) {
			// Called from Page_Load right after cmd is created with empty text, so the append
			// yields just this statement. The three updates move the id from iFrom to iTo in the
			// competitor row and in entries where it leads or follows; IGNORE skips rows whose
			// change would break a unique key.
			cmd.CommandText += "UPDATE IGNORE dbcomp SET lidno="+iTo+" WHERE lidno="+iFrom;
			Global.ExecuteNonQuery(cmd);
			cmd.CommandText = "UPDATE IGNORE dbentry SET lidlead="+iTo+" WHERE lidlead="+iFrom;
			Global.ExecuteNonQuery(cmd);
			cmd.CommandText = "UPDATE IGNORE dbentry SET lidfollow="+iTo+" WHERE lidfollow="+iFrom;
			Global.ExecuteNonQuery(cmd);
			// CurSel holds the lstComp index of the item being changed; its value becomes the new
			// id before the item is reselected, so the lookups use iTo.
			lstComp.Items[Int32.Parse("0"+CurSel.Value)].Value = ""+iTo;
			lstCompSelected(Int32.Parse("0"+CurSel.Value));
		}
		public void lstCompSelected(int index) {
			string lid = lstComp.Items[index].Value;

			Response.Cookies["COMPSELECT"].Value = lid;
			// Leads show a parenthesised competitor number in lstComp, or "()" when they have none
			// (see lstAcctFill), so a '(' marks the item as a lead; anything else is stored as the
			// follow.
			if (lstComp.Items[index].Text.IndexOf('(') > 0)
				Global.SetCookie("lidLead", lidLSel.Value = lid);
			else
				Global.SetCookie("lidFollow", lidFSel.Value = lid);

			// determine acctid of participant
			cmd.CommandText = "SELECT lcown FROM dbcomp WHERE lidno="+lid;
			// ExecuteScalar returns null when no competitor row matches, so ToString throws and
			// the method returns before touching the account or check-in state.
			try {
				AcctID = cmd.ExecuteScalar().ToString();
			} catch { return; }
			// If the account is not in the current filtered list, FindByValue returns null,
			// IndexOf gives -1 and the list is left with no selection.
			lstAccount.SelectedIndex = lstAccount.Items.IndexOf(lstAccount.Items.FindByValue(AcctID));
			fUpdReg.Value = "1";
			Global.SetCookie("AcctID", AcctID);

			// With check-in enabled, the item's checked state goes to fcheck and is mirrored into
			// each entry's fcheckin: the fHim bit where this competitor leads, the fHer bit where
			// they follow. s ends in "(" for OR or "(~" for AND-NOT, and the closing parenthesis
			// follows the bit value, so other bits are kept.
			if (Global.fLock()) {
				bool fCheckIn = lstComp.Items[index].Selected;
				cmd.CommandText = "UPDATE dbcomp set fcheck="+(fCheckIn?"1":"0")+" WHERE lidno="+lid;
				Global.ExecuteNonQuery(cmd);
				string s = "";
				if (fCheckIn)
					s = "UPDATE dbentry set fcheckin=fcheckin|(";
				else
					s = "UPDATE dbentry set fcheckin=fcheckin&(~";

				cmd.CommandText = s + (uint)fEntry.fHim +") WHERE lidlead="+lid;
				Global.ExecuteNonQuery(cmd);
				cmd.CommandText = s + (uint)fEntry.fHer +") WHERE lidfollow="+lid;
				Global.ExecuteNonQuery(cmd);
			}

			// collect participant info
			lstPart.Items.Clear();

			// get follows
			cmd.CommandText = "SELECT distinct concat(szLast,', ',szfirst), cast(lidno as char), fcheck=1 "+
				"FROM dbcomp, dbentry WHERE lidlead="+lid+" and lidfollow=lidno ORDER BY szlast, szfirst";
			// Each group gets a bold header item with value 1, added only when its query returns
			// rows; members are checked when their fcheck is 1.
			OdbcDataReader dr = cmd.ExecuteReader();
			if (dr.HasRows) {
				ListItem li = new ListItem("<b>Follows:</b>", "1");
				li.Selected = false;
				lstPart.Items.Add(li);
				while (dr.Read()) {
					li = new ListItem(dr.GetString(0), dr.GetString(1));
					li.Selected = dr.GetBoolean(2);
					lstPart.Items.Add(li);
				}
			}
			dr.Close();

			// get leads
			cmd.CommandText = "SELECT distinct concat(szLast,', ',szfirst,if(wcompno>0,concat(' (',wcompno,')'),'()')), cast(lidno as char), fcheck=1 "+
				"FROM dbcomp, dbentry WHERE lidfollow="+lid+" and lidlead=lidno ORDER BY szlast, szfirst";
			// Leads are listed with "(number)" or "()" after the name, which lstPartSelected uses
			// to tell them from follows.
			dr = cmd.ExecuteReader();
			if (dr.HasRows) {
				ListItem li = new ListItem("<b>Leads:</b>", "1");
				li.Selected = false;
				lstPart.Items.Add(li);
				while (dr.Read()) {
					li = new ListItem(dr.GetString(0), dr.GetString(1));
					li.Selected = dr.GetBoolean(2);
					lstPart.Items.Add(li);
				}
			}
			dr.Close();
		}

		public void lstAcctSelected(Object sender, EventArgs e) {
			// A new account choice drops any lead or follow picked before it.
			Global.SetCookie("lidLead", "0");
			Global.SetCookie("lidFollow", "0");
			AcctID = lstAccount.SelectedValue;
			// Reselecting the account already held in the cookie sets fUpdReg to 0; a different
			// account leaves the 1 set in Page_Load.
			if (AcctID.CompareTo(Request.Cookies["AcctID"].Value) == 0)
				fUpdReg.Value = "0";
			Global.SetCookie("AcctID", AcctID);
		}

		public void lstPartSelected(Object sender, EventArgs e) {
			// Any failure, such as a missing or non-numeric event target, is swallowed by the
			// empty catch and leaves fUpdReg at its earlier value.
			try {
				// A CheckBoxList item posts back under its list's name plus '$' and the item
				// index, so "lstPart$3" gives index 3.
				string [] ctl = Request.Form[postEventSourceID].Split(new char[]{'$'});
				int index = Int32.Parse(ctl[ctl.Length-1]);
				string lid = lstPart.Items[index].Value;
				lidLSel.Value = lidFSel.Value = "0";
				// The same '(' test as lstCompSelected decides lead versus follow; the other
				// hidden id is reset to 0.
				if (lstPart.Items[index].Text.IndexOf('(') > 0)
					lidLSel.Value = lid;
				else
					lidFSel.Value = lid;

				// Same check-in write as lstCompSelected, for the ticked or unticked participant.
				if (Global.fLock()) {
					bool fCheckIn = lstPart.Items[index].Selected;
					cmd.CommandText = "UPDATE dbcomp set fcheck="+(fCheckIn?"1":"0")+" WHERE lidno="+lid;
					Global.ExecuteNonQuery(cmd);
					string s = "";
					if (fCheckIn)
						s = "UPDATE dbentry set fcheckin=fcheckin|(";
					else
						s = "UPDATE dbentry set fcheckin=fcheckin&(~";

					cmd.CommandText = s + (uint)fEntry.fHim +") WHERE lidlead="+lid;
					Global.ExecuteNonQuery(cmd);
					cmd.CommandText = s + (uint)fEntry.fHer +") WHERE lidfollow="+lid;
					Global.ExecuteNonQuery(cmd);
				}
				fUpdReg.Value = "2";
			} catch { }
		}

		// called whenever any of the lstAccount list refresh controls change
		public void lstAcctFill(Object sender, EventArgs e) {
			lock (acctFillLock) {
			// cs collects the WHERE conditions; each filter adds " AND " first when something is
			// already in it.
			string cs = "";
		
			// add datetime filter
			if (this.chkModAfter.Checked || this.chkChgReview.Checked) {
				// Each filter drops its helper column first, ignoring the error when it is absent,
				// so a column left from an earlier failed fill does not block the ADD below.
				try {
					cmd.CommandText = "ALTER TABLE dbacct DROP COLUMN fMod ";
					cmd.ExecuteNonQuery();
				} catch { 
				}
				int iYear, iMon, iDay;
				Int32.TryParse(this.txtYear.Text, out iYear);
				Int32.TryParse(this.txtMon.Text, out iMon);
				Int32.TryParse(this.txtDay.Text, out iDay);
				// Parts are not zero-padded and a box that fails to parse gives 0; for example,
				// month 3 is written as "-3-".
				string szTm = iYear+"-"+iMon+"-"+iDay;
				cmd.CommandText = "ALTER TABLE dbacct ADD COLUMN fMod DATETIME NOT NULL DEFAULT '2009-01-01' ";
				cmd.ExecuteNonQuery();
				// fMod starts at the column default, and each of the three updates, from entries,
				// sales and then payments, writes a stamp only when it is later than the current
				// value.
				cmd.CommandText = "UPDATE dbacct, dbentry SET fMod=dbentry.dstamp WHERE leown=lacctid AND dbentry.dstamp>fMod";
				cmd.ExecuteNonQuery();
				cmd.CommandText = "UPDATE dbacct, dbsale SET fMod=dbsale.dstamp WHERE lsown=lacctid AND dbsale.dstamp>fMod";
				cmd.ExecuteNonQuery();
				cmd.CommandText = "UPDATE dbacct, dbpayment SET fMod=drecieved WHERE lpown=lacctid AND drecieved>fMod";
				cmd.ExecuteNonQuery();
				if (cs.Length > 0)
					cs += " AND ";
				if (this.chkModAfter.Checked) {
					// With both boxes ticked the condition is fMod after the typed date OR fMod >
					// dReconcile; with only the review box it is the dReconcile test alone.
					cs += "(fMod > '"+szTm+"'";
					if (this.chkChgReview.Checked)
						cs += "OR fMod > dReconcile";
					cs += ") ";
				} else if (this.chkChgReview.Checked)
					cs += "fMod > dReconcile ";
			}

			// add balance filter
			if (this.chkBalDue.Checked) {
				try {
					cmd.CommandText = "ALTER TABLE dbacct DROP COLUMN fDue ";
					cmd.ExecuteNonQuery();
				} catch { 
				}
				cmd.CommandText = "DROP TEMPORARY TABLE IF EXISTS bldtbl";
				cmd.ExecuteNonQuery();
				cmd.CommandText = "CREATE TEMPORARY TABLE bldtbl (`id` INTEGER UNSIGNED NOT NULL DEFAULT 0, "+
				"`fn`  VARCHAR(30),`ln`  VARCHAR(30),`fee` INTEGER UNSIGNED NOT NULL DEFAULT 0,"+
				"`tix` INTEGER UNSIGNED NOT NULL DEFAULT 0,`pmt` INTEGER UNSIGNED NOT NULL DEFAULT 0)";
				cmd.ExecuteNonQuery();
				// bldtbl gets separate rows per owner for entry fees, ticket sales and payments;
				// bldtbl2 then sums them per id into a signed total, e.g. fees 100 plus tickets 40
				// minus payments 150 gives -10, which the signed column can hold.
				cmd.CommandText = "INSERT INTO bldtbl (id,fee) SELECT leown, sum(weventfee) from dbentry group by leown";
				cmd.ExecuteNonQuery();
				cmd.CommandText = "INSERT INTO bldtbl (id,tix) SELECT lsown, sum(wsubtotal) from dbsale group by lsown";
				cmd.ExecuteNonQuery();
				cmd.CommandText = "INSERT INTO bldtbl (id,pmt) SELECT lpown, sum(wamount) from dbpayment group by lpown";
				cmd.ExecuteNonQuery();
				cmd.CommandText = "DROP TEMPORARY TABLE IF EXISTS bldtbl2";
				cmd.ExecuteNonQuery();
				cmd.CommandText = "CREATE TEMPORARY TABLE bldtbl2 (`id` INTEGER UNSIGNED NOT NULL DEFAULT 0, "+
				"`tot` INTEGER SIGNED NOT NULL DEFAULT 0,`disc` INTEGER UNSIGNED NOT NULL DEFAULT 0)";
				cmd.ExecuteNonQuery();
				cmd.CommandText = "INSERT INTO bldtbl2 (id,tot) SELECT id, sum(fee)+sum(tix)-sum(pmt) from bldtbl group by id";
				cmd.ExecuteNonQuery();
				cmd.CommandText = "DROP TEMPORARY TABLE IF EXISTS bldtbl";
				cmd.ExecuteNonQuery();
				// fDue stays 0 for accounts with no row in bldtbl2.
				cmd.CommandText = "ALTER TABLE dbacct ADD COLUMN fDue INTEGER NOT NULL DEFAULT 0 ";
				cmd.ExecuteNonQuery();
				cmd.CommandText = "UPDATE dbacct, bldtbl2 SET fDue=tot WHERE id=lacctid ";
				cmd.ExecuteNonQuery();
				cmd.CommandText = "DROP TEMPORARY TABLE IF EXISTS bldtbl2";
				cmd.ExecuteNonQuery();
				if (cs.Length > 0)
					cs += " AND ";
				int iBalDue;
				Int32.TryParse(this.editBalDue.Text, out iBalDue);
				// The literal 0 is joined to the typed amount: 25 gives "fDue > 025", which
				// compares as 25; an empty or unparsable box gives "fDue > 00".
				cs += "fDue > 0" + iBalDue + " ";
			}

			// add online filter
			if (this.chkOnline.Checked) {
				try {
					cmd.CommandText = "ALTER TABLE dbacct DROP COLUMN fWebA ";
					cmd.ExecuteNonQuery();
				} catch { 
				}
				cmd.CommandText = "ALTER TABLE dbacct ADD COLUMN fWebA INTEGER NOT NULL DEFAULT 0 ";
				cmd.ExecuteNonQuery();
				// Accounts pass this filter when the update leaves fWebA nonzero from their
				// entries' fWeb values.
				cmd.CommandText = "UPDATE dbacct, dbentry SET fWebA=fWebA+fWeb WHERE leown=lacctid";
				cmd.ExecuteNonQuery();
				if (cs.Length > 0)
					cs += " AND ";
				cs += " fWebA !=0 ";
			}

			// add WHERE clause
			if (cs.Length > 0)
				cs = "WHERE "+cs;

			// final formatting requires original dates up to here...
			string oq = "concat(szlast,', ',szfirst,' (',lacctid,')')";
			// The display text follows the sort choice, while the ORDER BY clause takes the list
			// item's value as SQL text.
			if (this.lstOrderBy.SelectedIndex == 1)
				oq = "concat(lacctid,' - ',szlast,', ',szfirst)";
			else if (this.lstOrderBy.SelectedIndex == 2)
				oq = "concat(szStudioname,' - ',szlast,', ',szfirst)";

			cmd.CommandText = "SELECT "+oq+", cast(lacctid as char) FROM dbacct "+cs+" ORDER by "+this.lstOrderBy.SelectedValue;
			OdbcDataReader dr = cmd.ExecuteReader();

			this.lstAccount.Items.Clear();
			// Master, with value 0, is always first; the item whose id equals AcctID is marked
			// selected.
			this.lstAccount.Items.Add("Master");
			this.lstAccount.Items[0].Value = "0";
			while (dr.Read()) {
				ListItem li = new ListItem(dr.GetString(0), dr.GetString(1));
				li.Selected = AcctID.CompareTo(dr.GetString(1)) == 0;
				this.lstAccount.Items.Add(li);
			}
			dr.Close();

			// regs list
			cmd.CommandText = "UPDATE dbcomp, dbentry SET wcompno=99999 WHERE wcompno=0 AND lidlead=lidno";
			cmd.ExecuteNonQuery();
			cmd.CommandText = "SELECT cast(concat(szLast,', ',szfirst,if(wcompno>0,concat(' (',if(wcompno=99999,'',wcompno),')'),'')) as char), "+
				"lidno , fcheck=1, lidno "+
				"FROM dbcomp ORDER BY szlast, szfirst";

			this.lstComp.Items.Clear();
			dr = cmd.ExecuteReader();
			while (dr.Read()) {
				// align with lidno column
				string lid = ""+dr.GetInt64(1);
				// The value is the id; the span carries the item's index and id for client script,
				// and the onclick passes the same index to lstCompInvert.
				ListItem li = new ListItem("<span id='lcspan_"+lstComp.Items.Count+"' atr='"+lid+"' >"+dr.GetString(0)+"</span>", lid);
				li.Selected = dr.GetBoolean(2);
				li.Attributes.Add("onclick", "lstCompInvert('" + lstComp.Items.Count + "')");
				if (iCurSel > 0 && iCurSel == dr.GetInt32(3)) {
					CurSel.Value = "" + lstComp.Items.Count;
					ScrPosRef.Value = "" + (lstComp.Items.Count * 23);
				}
				this.lstComp.Items.Add(li);
			}
			dr.Close();
			// Restores the 99999 markers to 0 once the reader is closed, so the marker does not
			// remain after a completed fill.
			cmd.CommandText = "UPDATE dbcomp SET wcompno=0 WHERE wcompno=99999";
			cmd.ExecuteNonQuery();

			// leave no drop state artifacts
			try {cmd.CommandText = "ALTER TABLE dbacct DROP COLUMN fDue ";
			// Drops all three helper columns so dbacct is left without them; the catches ignore
			// columns that were never added.
			cmd.ExecuteNonQuery();} catch {}
			try {cmd.CommandText = "ALTER TABLE dbacct DROP COLUMN fWebA ";
			cmd.ExecuteNonQuery();} catch {}
			try {cmd.CommandText = "ALTER TABLE dbacct DROP COLUMN fMod ";
			cmd.ExecuteNonQuery();} catch {}
			}
		}
		public void chkModChanged(Object sender, EventArgs e) {
			lstAcctFill(null, null);
		}
	}
}
