/*
 * Builds a page that lists the couples entered in one heat, or in every heat of its group, from
 * the dbheat, dbentry and dbcomp tables over ODBC. Page_Load first runs any action posted through
 * the EventTgt and EventArg hidden fields, such as toggling scratch or check-in bits, dropping a
 * couple, ungrouping or recalculating. It then reads the heat header and, for the first dance, the
 * entrants of the neighbouring heats, and finally writes header, heat and couple rows into
 * tblInfo. SetIndicators colours name cells from the check-in bits and from the two neighbour
 * lists that Page_Load fills first. GetOpenCon opens one connection per request, and Page_Unload
 * closes it.
 */
namespace Onsite_Server
{
	using System;
	using System.Collections;
	using System.Data.Odbc;
	using System.Text.RegularExpressions;

	using System.Web;
	using System.Web.UI;
	using System.Web.UI.WebControls;
	using System.Drawing;

	/// <summary>
	///		Summary description for EntryList.
	/// </summary>
	public class EntryList : System.Web.UI.Page {
        //
        //
        //
        protected System.Web.UI.WebControls.PlaceHolder shortStyle;
        protected System.Web.UI.HtmlControls.HtmlForm evtCpl;
        /// <summary>
        /// When checked, each couple that is not scratched gets an extra row with the text of entry
        /// column 11. Its onclick submits the form so the change shows at once.
        /// </summary>
        protected System.Web.UI.WebControls.CheckBox ChkFrom;
        protected System.Web.UI.HtmlControls.HtmlTableCell ExpCont;
        protected System.Web.UI.WebControls.Label lblEventNum;
        protected System.Web.UI.WebControls.Label lblCCouples;
        protected System.Web.UI.WebControls.PlaceHolder ShowAll;
        protected System.Web.UI.WebControls.Button btnRecalc;
        protected System.Web.UI.WebControls.PlaceHolder ShowClear;
        protected System.Web.UI.WebControls.Button btnClearChk;
        protected System.Web.UI.WebControls.TableHeaderRow DanceRow;
        protected System.Web.UI.WebControls.TableHeaderCell DanceSel;
        /// <summary>
        /// Only the first m_cDances of these ten radio buttons are made visible, so no more than
        /// ten dances can be selected.
        /// </summary>
        protected System.Web.UI.WebControls.RadioButton dance0;
        protected System.Web.UI.WebControls.RadioButton dance1;
        protected System.Web.UI.WebControls.RadioButton dance2;
        protected System.Web.UI.WebControls.RadioButton dance3;
        protected System.Web.UI.WebControls.RadioButton dance4;
        protected System.Web.UI.WebControls.RadioButton dance5;
        protected System.Web.UI.WebControls.RadioButton dance6;
        protected System.Web.UI.WebControls.RadioButton dance7;
        protected System.Web.UI.WebControls.RadioButton dance8;
        protected System.Web.UI.WebControls.RadioButton dance9;
        protected System.Web.UI.WebControls.Label lblNotes;
        protected System.Web.UI.WebControls.Table tblInfo;
        protected System.Web.UI.WebControls.TableRow TableRow1;
        protected System.Web.UI.WebControls.PlaceHolder showNP;
        /// <summary>
        /// EventTgt names a client action and EventArg holds its argument. Page_Load reads both
        /// from Request.Form on every request.
        /// </summary>
        protected System.Web.UI.WebControls.HiddenField EventTgt;
        protected System.Web.UI.WebControls.HiddenField EventArg;
        protected System.Web.UI.WebControls.HiddenField szIdRetry;
        /// <summary>
        /// Holds the heat or group filter that each load writes. The recalc action reads it back on
        /// the next post and uses it only if IsSimpleFilter accepts it.
        /// </summary>
        protected System.Web.UI.WebControls.HiddenField szFiltSave;
        protected System.Web.UI.WebControls.HiddenField orgTop;
        protected System.Web.UI.WebControls.HiddenField orgLeft;
        protected System.Web.UI.WebControls.HiddenField orgHeight;
        protected System.Web.UI.WebControls.HiddenField ScrollPos;
        protected System.Web.UI.WebControls.HiddenField szMsg;
        /// <summary>
        /// Receives the text returned by Skating.CalcExtern for the recalc action.
        /// </summary>
        protected System.Web.UI.WebControls.HiddenField szRecall;
		//
		//
		//
		#region INTERNAL VARIABLES
		// filters
		string m_szHeatId;

        //
        string m_szFilt = "";
		bool m_fMaster;
		/// <summary>
		/// True when the frun bit chosen by the dance count is set, or when the uidheat test in
		/// Page_Load holds. It turns off check-in colouring, dance selectors and click handlers.
		/// </summary>
		bool m_fDone;
		bool m_fShowAll;
		/// <summary>
		/// True when iround is 0. Rotation heat subheader rows are then never written.
		/// </summary>
		bool m_fFinal;
		/// <summary>
		/// Hides the Add, Scratch and check-in click handlers. Registrar mode forces it to true
		/// while rows are rendered.
		/// </summary>
		bool m_fListOnly;
        /// <summary>
        /// Holds lidlead and lidfollow values, boxed as Int64, from the nearest earlier heat
        /// outside this group. ArrayList.Contains compares with Equals, so any lookup must pass a
        /// long.
        /// </summary>
        System.Collections.ArrayList m_rgInPrev = new ArrayList();
        System.Collections.ArrayList m_rgInNext = new ArrayList();

        /// <summary>
        /// Indexed by bits 20 to 22 of fflags. Eight entries cover every value that the &amp;7 mask
        /// can give.
        /// </summary>
        System.Drawing.Color[] rgFloorColor = new Color[] { Color.Black, Color.DarkViolet, Color.DarkSeaGreen,
            Color.DarkRed, Color.DeepPink, Color.DarkBlue, Color.DarkKhaki, Color.DarkGray };

		/// <summary>
		/// Copied from frotate. A nonzero value enables the dance selectors and reads the per-dance
		/// rotation digits.
		/// </summary>
		uint m_rotate;
		/// <summary>
		/// Copied from wcflight and compared with each entry's rotation heat for the previous
		/// dance.
		/// </summary>
		uint m_heats;
		/// <summary>
		/// One character of szDances per dance, so "WTF" gives 3.
		/// </summary>
		uint m_cDances;
		/// <summary>
		/// Nonzero means the heat belongs to a group, and the list then covers every heat with this
		/// uidgroup.
		/// </summary>
		uint m_uidgroup;
        /// <summary>
        /// The uidheat of the heat row currently being rendered. Entry queries and client script
        /// arguments use it.
        /// </summary>
        UInt64 m_uidheat;
		/// <summary>
		/// Index of the selected dance radio button. A value of 0 means either the first dance or
		/// no rotation.
		/// </summary>
		uint m_iCurDance;
        /// <summary>
        /// The last rotation heat number that got a subheader row. It is reset for each heat.
        /// </summary>
        uint m_iCurHeat;
        bool m_fRegistrar;

        private OdbcConnection odbcCon = null;

        /// <summary>
        /// Accepts one or more hex digits without a 0x prefix. It checks the hid value and the
        /// ungroup argument.
        /// </summary>
        private static readonly Regex rxHexId = new Regex("^[0-9A-Fa-f]+$");
        /// <summary>
        /// Accepts one or more name=value terms joined by " AND ", where each value is 0x hex or an
        /// optionally negative decimal. "uidht=12 AND lidlead=7" matches, but "uidht=12 OR 1=1"
        /// does not.
        /// </summary>
        private static readonly Regex rxFilter = new Regex(@"^[A-Za-z_]+=(0x[0-9A-Fa-f]+|-?\d+)( AND [A-Za-z_]+=(0x[0-9A-Fa-f]+|-?\d+))*$");

		#endregion
		//
		//
		//
        private static bool IsSimpleFilter(string szFilt)
        {
            // A null argument returns false before any match is tried.
            return szFilt != null && rxFilter.IsMatch(szFilt);
        }

        /// <summary>
        /// Colours one name cell from the check-in bits the caller passes in: bit 2 plus bit 0 for
        /// the leader or bit 1 for the follower. Checked in with no person bit gives blue; not
        /// checked in with a person bit gives red; neither gives grey; checked in with a person bit
        /// leaves the colour alone. Finished heats get no marking.
        /// </summary>
        private void SetIndicators(long lidno, uint fcheck, TableCell tc)
        {
            if (!m_fDone)
            {
                // For example, fcheck=5 is checked in with bit 0 set, so no colour is set.
                // fcheck=1 gives red, and fcheck=0 gives grey.
                if ((fcheck & 4) != 0)
                { // checked in flag set
                  // no flags (couple present, judges not marked), then queued
                    if ((fcheck & 3) == 0)
                        tc.ForeColor = Color.FromArgb(0, 0, 255);
                }
                else
                  if ((fcheck & 3) != 0)
                    tc.ForeColor = Color.FromArgb(255, 0, 0);
                else tc.ForeColor = Color.FromArgb(164, 164, 164);

                // The tdGr class marks a person from the previous heat, and underline marks one
                // entered in the next heat. Both can apply to the same cell.
                if (m_rgInPrev.Contains(lidno))
                    tc.CssClass = "tdGr";
                if (m_rgInNext.Contains(lidno))
                    tc.Style.Add("text-decoration", "underline");
            }
        }


        /// <summary>
        /// Reuses the cached connection while it is open. Otherwise it closes the old one, takes a
        /// new one from Global.conEvent and opens it. If Open throws, the user is sent to
        /// ../default.aspx, and the one-argument Response.Redirect ends the request there.
        /// </summary>
        private OdbcConnection GetOpenCon()
        {
            if (odbcCon == null || odbcCon.State != System.Data.ConnectionState.Open)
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
                    Response.Redirect("../default.aspx");
                }

            }
            return odbcCon;

        }

        /// <summary>
        /// Closes the one connection that every command in this request shared.
        /// </summary>
        protected void Page_Unload(object sender, System.EventArgs e)
        {
            if (odbcCon != null)
                odbcCon.Close();

        }

		//
		//
		//
		protected void Page_Load(object sender, System.EventArgs e) {
            // The connection is opened first so that posted actions and all later queries run on
            // it.
            OdbcConnection con = GetOpenCon();
            
            // hid must be bare hex because it is appended after "0x" in the queries. Any other
            // value is replaced by "0".
            m_szHeatId = Request.QueryString["hid"];
            if (m_szHeatId != null && !rxHexId.IsMatch(m_szHeatId))
                m_szHeatId = "0";
			// Only the presence of the key matters; its value is ignored, so "?fAll=" also turns
			// the flag on.
			m_fShowAll |= (Request.QueryString["fAll"] != null);
			m_fMaster |= (Request.QueryString["fMaster"] != null);
			m_fListOnly = (Request.QueryString["fListOnly"] != null);

			ShowAll.Visible = m_fShowAll;
			// The clear panel shows only when the show-all panel is hidden and the page is not
			// list-only.
			ShowClear.Visible = !ShowAll.Visible && !m_fListOnly;

			int cCps = 0;
			bool fuScratch = true;

			if (m_fMaster)
				ExpCont.Attributes.Add("class", "tdGB");

            m_fRegistrar = (Request.QueryString["noNP"] != null);
            showNP.Visible = !m_fRegistrar;
            shortStyle.Visible = m_fRegistrar;

            ChkFrom.Attributes.Add("onclick", "document.forms[0].submit()");

			//
			//
			// processing form events
			OdbcCommand scratch = new OdbcCommand("", con);

			// A non-empty EventTgt runs exactly one action before any rows are read, so the list
			// already reflects the change.
			if (Request.Form["EventTgt"] != null && ((string)Request.Form["EventTgt"]).Length > 0) {
				scratch.CommandText = "";
				string szTag = Request.Form["EventTgt"];
				string szArg = Request.Form["EventArg"];
				if (szTag.CompareTo("scratch") == 0) {
                    // Client scripts post arguments such as "4660 AND lidlead=12", which become
                    // "uidht=4660 AND lidlead=12" and pass rxFilter. XOR toggles bit 0x10, so
                    // posting the same scratch twice restores the entry.
                    if (IsSimpleFilter("uidht=" + szArg))
                        scratch.CommandText = "UPDATE dbentry SET fcheckin=fcheckin^0x10 WHERE uidht=" + szArg;
				} else if (szTag.CompareTo("dropcpl") == 0) {
                    // Deletes only entries whose adjmarks is empty.
                    if (IsSimpleFilter("uidht=" + szArg))
                        scratch.CommandText = "DELETE FROM dbentry WHERE uidht=" + szArg + " AND adjmarks=''";
				} else if (szTag.CompareTo("ungroup") == 0) {
                    // Runs two statements. The first clears the heat's uidgroup at once, and the
                    // second, which sets dbentry.uidgp back to uidht, runs in the shared step
                    // below.
                    if (szArg != null && rxHexId.IsMatch(szArg)) {
                        scratch.CommandText = "UPDATE dbheat SET uidgroup=0 WHERE uidheat=0x" + szArg;
                        Global.ExecuteNonQuery(scratch);
                        scratch.CommandText = "UPDATE dbentry SET uidgp=uidht WHERE uidht=0x" + szArg;
                    }
				} else if (szTag.CompareTo("recalc") == 0) {
                    // Uses the filter saved on the previous render rather than EventArg. No SQL is
                    // queued, so the shared step below runs nothing.
                    if (IsSimpleFilter(szFiltSave.Value)) {
                        Skating skate = new Skating();
                        szRecall.Value = skate.CalcExtern(szFiltSave.Value);
                    }
				} else if (szTag.CompareTo("clearcheck") == 0) {
                    // The argument is a filter such as "uidheat=0x1A2B". The text is renamed
                    // because dbentry uses uidht, and &0xFB clears only bit 0x04.
                    if (IsSimpleFilter(szArg))
                        scratch.CommandText = "UPDATE dbentry SET fcheckin=fcheckin&0xFB WHERE " + szArg.Replace("uidheat", "uidht");
				} else if (szTag.CompareTo("check") == 0) {
                    // Toggles the check-in bit 0x04 for the matched entry.
                    if (IsSimpleFilter("uidht=" + szArg))
                        scratch.CommandText = "UPDATE dbentry SET fcheckin=fcheckin^0x04 WHERE uidht=" + szArg;
				}
                // The command stays empty for recalc, for unknown tags and for arguments that
                // failed their check.
                if (scratch.CommandText.Length > 0)
                    Global.ExecuteNonQuery(scratch);
			}
			//
			//
			// get header information
            scratch.CommandText = "SELECT cast(uidheat as signed), uidgroup, wcurord, szDances, frun, wheatno, iround, ";
            // Columns: 0 uidheat, 1 uidgroup, 2 wcurord, 3 szDances, 4 frun, 5 wheatno, 6 iround,
            // 7 wcflight, 8 frotate, 9 crounds-iround, 10 sznotes, 11 fflags bit 17 as a boolean,
            // 12 wccouples, 13 fflags bit 18 as a boolean.
            scratch.CommandText += "wcflight, frotate, crounds-iround, sznotes, fflags&" + 131072;
            scratch.CommandText += "!=0,wccouples, fflags&" + 262144 + "!=0 " + " FROM dbheat WHERE uidheat=0x" + m_szHeatId;
			OdbcDataReader r = scratch.ExecuteReader();

			// With no matching heat row nothing is rendered, and the count label later shows 0
			// couples unless a button is visible.
			if (r.Read()) {
                UInt64 uidheat = (UInt64)r.GetInt64(0);
                // Heats with ids below 0x1FFFF show only their notes. The return also skips the
                // button setup at the end.
                if (uidheat < 0x1FFFF) {
                    lblNotes.Text = r.GetString(10);
                    r.Close();
                    return;
                }
				string szDances = r.GetString(3);

				uint icurord = (uint)r.GetInt64(2);

				// The local named crounds holds frun (column 4).
				int crounds = (int)r.GetInt64(4);

				m_cDances = (uint)szDances.Length;
				m_heats = (uint)r.GetInt64(7);
				m_rotate = (uint)r.GetInt64(8);
				//
				//
				/* save group for other accesses */
				m_uidgroup = (uint)r.GetInt64(1);

                // The clear-check button shows only when crounds-iround is greater than 1.
                btnClearChk.Visible = (r.GetInt64(9) > 1);
                m_fFinal = (r.GetInt64(6) == 0);
				// The shift binds tighter than &. With 3 dances this tests bit 4 of frun, so
				// frun=0x10 marks the heat as done.
				m_fDone = ((crounds >> ((int)m_cDances + 1) & 1) == 1);
                m_fDone = m_fDone || (uidheat > 0xffffff && ((uidheat & 0xff) > 0x80));

				m_szFilt = "uidheat=0x" + m_szHeatId;

				// Extra rows apply only in show-all mode, and only when there is more than one
				// dance, fflags bit 17 is set, or a uidheat bit test holds.
				bool fExtraInfo = m_fShowAll && (r.GetString(3).Length > 1 || r.GetBoolean(11) || uidheat > 0xffffff && ((uidheat & 0xff) > 0x80 || (uidheat & 0xb1b10000) == 0xb1b10000));
                bool fShowPrize = fExtraInfo && r.GetBoolean(13);

                int maxPeopleVoted = 0;
				//
				// handle grouped heats
				if (m_uidgroup != 0) {
                    // The group filter replaces the single-heat filter for the heat query below
                    // and for the saved filter.
                    m_szFilt = "uidgroup=" + m_uidgroup;
                }

				// save filter for resetting scoring
                szFiltSave.Value = m_szFilt;
                // Read before Close, because the reader is reused afterwards.
                lblEventNum.Text = "" + r.GetInt64(5);
                r.Close();

                // max(wpc) is taken for this heat only, even when it is grouped. A failed query or
                // a NULL result, whose ToString gives "" so int.Parse throws, turns prize display
                // off.
                if (fShowPrize)
                {
                    try
                    {
                        scratch.CommandText = "SELECT max(wpc) FROM dbentry WHERE uidht=0x" + m_szHeatId;
                        maxPeopleVoted = int.Parse(scratch.ExecuteScalar().ToString());
                    }
                    catch
                    {
                        fShowPrize = false;
                    }
                }
				//
				//
				//
				if (!m_fRegistrar) {
					// Reset here and then set from whichever dance radio button came back checked.
					m_iCurDance = 0;
					if (!m_fDone) {
						if (m_rotate > 0) {
							//
							//
							// set up dance selectors
							for (int i = 0; i < (int)m_cDances; i++) {
								switch (i) {
								case 0:
									dance0.Text = szDances[i] + "&nbsp;&nbsp;";
									dance0.Visible = true;
									// The selected button gets no onclick; clicking any other one
									// submits the form.
									if (dance0.Checked)
										m_iCurDance = 0;
									else
										dance0.Attributes.Add("onclick", "document.forms[0].submit()");
									break;
								case 1:
									dance1.Text = szDances[i] + "&nbsp;&nbsp;";
									dance1.Visible = true;
									if (dance1.Checked)
										m_iCurDance = 1;
									else
										dance1.Attributes.Add("onclick", "document.forms[0].submit()");
									break;
								case 2:
									dance2.Text = szDances[i] + "&nbsp;&nbsp;";
									dance2.Visible = true;
									if (dance2.Checked)
										m_iCurDance = 2;
									else
										dance2.Attributes.Add("onclick", "document.forms[0].submit()");
									break;
								case 3:
									dance3.Text = szDances[i] + "&nbsp;&nbsp;";
									dance3.Visible = true;
									if (dance3.Checked)
										m_iCurDance = 3;
									else
										dance3.Attributes.Add("onclick", "document.forms[0].submit()");
									break;
								case 4:
									dance4.Text = szDances[i] + "&nbsp;&nbsp;";
									dance4.Visible = true;
									if (dance4.Checked)
										m_iCurDance = 4;
									else
										dance4.Attributes.Add("onclick", "document.forms[0].submit()");
									break;
								case 5:
									dance5.Text = szDances[i] + "&nbsp;&nbsp;";
									dance5.Visible = true;
									if (dance5.Checked)
										m_iCurDance = 5;
									else
										dance5.Attributes.Add("onclick", "document.forms[0].submit()");
									break;
								case 6:
									dance6.Text = szDances[i] + "&nbsp;&nbsp;";
									dance6.Visible = true;
									if (dance6.Checked)
										m_iCurDance = 6;
									else
										dance6.Attributes.Add("onclick", "document.forms[0].submit()");
									break;
								case 7:
									dance7.Text = szDances[i] + "&nbsp;&nbsp;";
									dance7.Visible = true;
									if (dance7.Checked)
										m_iCurDance = 7;
									else
										dance7.Attributes.Add("onclick", "document.forms[0].submit()");
									break;
								case 8:
									dance8.Text = szDances[i] + "&nbsp;&nbsp;";
									dance8.Visible = true;
									if (dance8.Checked)
										m_iCurDance = 8;
									else
										dance8.Attributes.Add("onclick", "document.forms[0].submit()");
									break;
								case 9:
									dance9.Text = szDances[i] + "&nbsp;&nbsp;";
									dance9.Visible = true;
									if (dance9.Checked)
										m_iCurDance = 9;
									else
										dance9.Attributes.Add("onclick", "document.forms[0].submit()");
									break;
								}
							}
							//
							// default to the first dance
							if (m_iCurDance == 0)
								dance0.Checked = true;

							DanceRow.Visible = true;
						}
						//
						// collect those ceded to next round
						//
						// NOTE only when we are not filtering per dance
						if (m_iCurDance == 0) {
							m_rgInPrev.Clear();
							scratch.CommandText = "SELECT uidgroup, cast(uidheat as signed) FROM dbheat WHERE wcurord<" + icurord + " ";
							if (m_uidgroup != 0)
								scratch.CommandText += "AND uidgroup != " + m_uidgroup + " ";
							scratch.CommandText += "ORDER BY wcurord DESC LIMIT 1";
							r = scratch.ExecuteReader();
							if (r.Read()) {
								scratch.CommandText = "SELECT lidlead, lidfollow FROM dbentry WHERE ";
								if (r.GetInt64(0) != 0)
									scratch.CommandText += "uidgp=" + r.GetInt64(0);
								else
									scratch.CommandText += "uidht=" + r.GetInt64(1);
								// The reader must be closed before the same command runs its next
								// query.
								r.Close();
								r = scratch.ExecuteReader();
								while (r.Read()) {
									m_rgInPrev.Add(r.GetInt64(0));
									m_rgInPrev.Add(r.GetInt64(1));
								}
							}
							r.Close();

							m_rgInNext.Clear();
							// Mirrors the previous-heat lookup with the smallest wcurord above the
							// current one.
							scratch.CommandText = "SELECT uidgroup, cast(uidheat as signed) FROM dbheat WHERE wcurord>" + icurord + " ";
							if (m_uidgroup != 0)
								scratch.CommandText += "AND uidgroup != " + m_uidgroup + " ";
							scratch.CommandText += "ORDER BY wcurord ASC LIMIT 1";
							r = scratch.ExecuteReader();
							if (r.Read()) {
								scratch.CommandText = "SELECT lidlead, lidfollow FROM dbentry WHERE ";
								if (r.GetInt64(0) != 0)
									scratch.CommandText += "uidgp=" + r.GetInt64(0);
								else
									scratch.CommandText += "uidht=" + r.GetString(1);
								r.Close();
								r = scratch.ExecuteReader();
								while (r.Read()) {
									m_rgInNext.Add(r.GetInt64(0));
									m_rgInNext.Add(r.GetInt64(1));
								}
							}
							r.Close();
						}
					}
				}
				//
				// Get ready to display the events in the event package
				//
				scratch.CommandText = "SELECT cast(uidheat as signed), 'style', cast(hex(uidheat) as char), uidgroup, ";
                scratch.CommandText += "cast(wHeatNo as char), cast(hex(uidheat) as char), szNotes, iRound, szDances, wccouples, ";
                scratch.CommandText += "fflags&" + 15728640 + ", szPrizeVal ";
				scratch.CommandText += " FROM dbheat as ht ";
				scratch.CommandText += "WHERE " + m_szFilt + " ";
                scratch.CommandText += "ORDER BY fflags&" + 15728640 + ", length(szDances) desc, wccouples desc, wcurord";
				r = scratch.ExecuteReader();
                String szLastDance = "";
                long lCurStyle = 0;
                long cStyleEntries = 0;
                TableCell tcInfo = null;

				while (r.Read()) {
                    // A new floor header starts whenever column 10 changes, and the previous
                    // header gets its couple count first. Because lCurStyle starts at 0, heats
                    // whose value is 0 get no header.
                    if (lCurStyle != r.GetInt64(10))
                    {
                        lCurStyle = r.GetInt64(10);
                        if (tcInfo != null)
                            tcInfo.Text += " " + cStyleEntries + " Couples";
                        cStyleEntries = 0;

                        TableRow tr = new TableRow();
                        
                        tcInfo = new TableCell();
                        tcInfo.Font.Bold = true;

                        // For example, 0x200000 gives lFloor 2, which is DarkSeaGreen and letter
                        // 'B'. The &7 mask drops bit 23 for the colour, but that bit still
                        // separates groups.
                        long lFloor = (lCurStyle >> 20) & 7;
                        tcInfo.ForeColor = rgFloorColor[lFloor];
                        tcInfo.Text = "Floor: " + ((char)('A' + lFloor - 1)).ToString() + " --------";
                        tcInfo.ColumnSpan = 5;
                        tr.Cells.Add(tcInfo);
                        tblInfo.Rows.Add(tr);
                    }
					//
					String szLongInfo = r.GetString(2);

					TableRow tr2 = new TableRow();
					TableCell tc = new TableCell();
					tc.Font.Bold = true;
					tc.Text = Global.GetEventDesc(szLongInfo, false, false);
					// Text up to the first ']' is removed. A ']' at position 0 is left in place.
					int idx = tc.Text.IndexOf(']');
					if (idx > 0)
						tc.Text = tc.Text.Substring(idx + 1);
					//
					// check for style change
					if (szLastDance == "")
						szLastDance = r.GetString(8);
					//
					if (m_fMaster && (crounds > 1)) {
						UInt64 uidht = (UInt64)r.GetInt64(0);
						if ((uidht > 0x1FFFF && uidht < 0xFFFFFF) || (uidht & 0xff) < 0x80) {
							String javabut = "'gbtn'";
							if (szLastDance.CompareTo(r.GetString(8)) != 0) {
								tc.Text += " (" + r.GetString(8) + ")";
								javabut = "'rbtn'";
							}
							tc.Text = "<input id='GoScore' type='button' class=" + javabut + "  style='font-size:8pt;' value='&nbsp;" + tc.Text
									  + "&nbsp;' onclick=\"parent.ShowScoreSheet('" + szLongInfo + "')\" >";
						}
					} else if (szLastDance.CompareTo(r.GetString(8)) != 0)
						tc.Text += " <font color='red'>(" + r.GetString(8) + ")</font>";
					//
					// final modification of string
					if (m_fRegistrar) {
						tc.ColumnSpan = 4;
						tc.Text += " -" + r.GetInt64(9);
						tr2.Cells.Add(tc);
						//
						tc = new TableCell();
						if (m_uidgroup != 0 && !m_fDone) {
							tc.Attributes.Add("onclick", "Ungroup('" + szLongInfo + "','" + Global.GetEventDesc(szLongInfo, false, false) + "')");
							tc.CssClass = "ybtn";
							tc.Text = "UnGroup";
						}
						tr2.Cells.Add(tc);

						m_fListOnly = true;
					} else {
						// The Add cell appears only for unfinished heats whose hex id is longer
						// than 7 characters, or in master mode.
						if (!m_fDone && (szLongInfo.Length > 7 || m_fMaster)) {
							tc.ColumnSpan = 4;
							tc.Style.Add("overflow", "hidden");
							tc.Style.Add("white-space", "normal");
							tr2.Cells.Add(tc);

							tc.CssClass = "th";
							tc = new TableCell();
							if (!m_fListOnly) {
								tc.Attributes.Add("onclick", "KwikAdd('" + szLongInfo + "','" + Global.GetEventDesc(szLongInfo, false, false) + "','" + m_fMaster.ToString() + "')");
								tc.CssClass = "ybtn";
								tc.Text = "Add";
							}
							tr2.Cells.Add(tc);
						} else {
							tc.ColumnSpan = 5;
							tr2.Cells.Add(tc);
						}
					}
					tblInfo.Rows.Add(tr2);
					if (m_fShowAll) {
						String s = r.GetString(6);
						if (s.Length > 0) {
							s = s.Replace("\n", "<br>");
							tr2 = new TableRow();
							tc = new TableCell();
							tc.Text = s;
							tc.ForeColor = System.Drawing.Color.Blue;
							tc.ColumnSpan = 5;
							tc.Style.Add("overflow", "hidden");
							tc.Style.Add("white-space", "normal");
							tr2.Cells.Add(tc);
							tblInfo.Rows.Add(tr2);
						}
						s = r.GetString(11);
						if (s.Length > 0) {
							// For example, "(100)(50)" becomes "(100),(50)", then "#100,#50", and
							// after the regex replacements "1-$100,2-$50". A '$' not followed by a
							// group number is literal in .NET replacement text. Up to eight '#'
							// are numbered.
							s = s.Replace(")(", ",(");
							s = s.Replace("(", "#");
							s = s.Replace(")", "");
							Regex rx = new Regex("#");
							s = rx.Replace(s, "1-$", 1);
							s = rx.Replace(s, "2-$", 1);
							s = rx.Replace(s, "3-$", 1);
							s = rx.Replace(s, "4-$", 1);
							s = rx.Replace(s, "5-$", 1);
							s = rx.Replace(s, "6-$", 1);
							s = rx.Replace(s, "7-$", 1);
							s = rx.Replace(s, "8-$", 1);
							tr2 = new TableRow();
							tc = new TableCell();
							tc.Text = "<b>Prize:</b> " + s;
							tc.ForeColor = Color.DarkGreen;
							tc.ColumnSpan = 5;
							tc.Font.Size = FontUnit.Point(9);
							tr2.Cells.Add(tc);
							tblInfo.Rows.Add(tr2);
						}
					}
					m_uidheat = (UInt64)r.GetInt64(0);
					OdbcCommand s2 = new OdbcCommand("", scratch.Connection);
                    OdbcCommand scheck = new OdbcCommand("", scratch.Connection);

                    // Entry columns: 0 wcno, 1 leader name, 2 follower name ('' when the leader
                    // and follower are the same person), 3 fcheckin, 4 lidlead, 5 lidfollow, 6
                    // iPlace, 7 rotation heat, 8 rotation heat for the previous dance, 9 chType
                    // test, 10 and 11 school and location, then szNotes and wpc when requested.
                    s2.CommandText = "SELECT cast(wcno as char), concat(his.szfirst,' ',his.szlast), ";
                    s2.CommandText += "if(lidlead!=lidfollow,concat(her.szfirst, ' ',her.szlast),''), ";
                    s2.CommandText += "fcheckin, lidlead, lidfollow, iPlace ";
                    if (m_rotate > 0)
                    {
                        // lrotation packs two decimal digits per dance. For example,
                        // lrotation=30201 with dance 1 gives (30201/100)%100 truncated to 2 for
                        // this dance and 30201%100 = 1 for the previous one.
                        if (m_iCurDance > 0)
                            s2.CommandText += ", truncate((lrotation/" + (int)Math.Pow(100D, m_iCurDance) + ")%100,0) as rotate, cast(truncate((lrotation/" + (int)Math.Pow(100D, m_iCurDance - 1) + ")%100,0) as signed) ";
                        else
                            s2.CommandText += ", truncate((lrotation/" + (int)Math.Pow(100D, m_iCurDance) + ")%100,0) as rotate, 0 ";
                        // Reset for each heat so that its first rotation group gets a subheader.
                        m_iCurHeat = 0;
                    }
                    else
                        s2.CommandText += ", lrotation%100 as rotate, 0 ";
                    s2.CommandText += ", ((his.chType!=her.chType)&& her.chType='A'), ";
                    s2.CommandText += "concat(his.szschool,' - ',his.szCity,', ',his.szState,', ',his.szCountry), ";
                    s2.CommandText += "concat(her.szschool,' - ',her.szCity,', ',her.szState,', ',her.szCountry) ";
                    if (m_fShowAll)
                    {
                        s2.CommandText += ", dbentry.szNotes ";
                        if (fShowPrize)
                            s2.CommandText += ",dbentry.wpc ";
                    }

					s2.CommandText += "FROM dbentry, dbcomp AS his, dbcomp AS her ";
					s2.CommandText += "WHERE uidht=" + m_uidheat + " AND his.lidno = lidlead AND her.lidno=lidfollow ORDER BY ";
					// Finished heats in show-all mode list by iPlace descending; all others list
					// by rotation heat, then by number.
					if (m_fDone & m_fShowAll)
						s2.CommandText += "iPlace desc, ";
					else
						s2.CommandText += "rotate, ";
					s2.CommandText += "wcno";
					//
					//					
					OdbcDataReader r2 = s2.ExecuteReader();
					while (r2.Read()) {
						// cCps counts every couple and is reduced again for each scratched one.
						cStyleEntries++;
						cCps++;
						//
						if (!m_fFinal) {
							uint hidx = (uint)r2.GetInt64(7);
							if (!m_fDone && hidx != m_iCurHeat) {
								tr2 = new TableRow();
								tc = new TableCell();
								tc.ColumnSpan = 5;
								tc.HorizontalAlign = HorizontalAlign.Center;
								tc.Font.Bold = true;
								m_iCurHeat = hidx;
								//
								//
								// count of dancers not scratched
                                scheck.CommandText = "SELECT count(*) FROM dbentry WHERE uidht=" + m_uidheat + " AND truncate((lrotation/" + (int)Math.Pow(100D, m_iCurDance) + ")%100,0)=" + hidx + " AND 0=fcheckin&16";

								if (m_fShowAll)
									tc.Text = "<input type=checkbox id=chkd" + m_iCurHeat + " > === Heat " + m_iCurHeat + " (" + scheck.ExecuteScalar().ToString() + ") ===";
								else
									tc.Text = "=== Heat " + m_iCurHeat + " (" + scheck.ExecuteScalar().ToString() + ") ===";
								tr2.Cells.Add(tc);
								tblInfo.Rows.Add(tr2);
							}
						}
						//
						//
						bool fDroppedHis = ((m_fShowAll && r2.GetBoolean(9)) ? true : false);
						uint fcheck = (uint)r2.GetInt64(3);
						bool fScratched = (fcheck & 0x10) != 0;

						tr2 = new TableRow();

                        // With rotation on a later dance, heat 1 rows whose previous-dance heat
                        // equals m_heats get the tdGr class. For example, with m_heats=3, a couple
                        // moved from heat 3 to heat 1 is highlighted.
                        if (m_rotate > 0 && ((m_iCurDance > 0 && m_iCurHeat == 1 && r2.GetInt64(8) == m_heats)))
							tr2.CssClass = "tdGr";

						//
						tr2.Style.Add("color", "#000000");
						// Scratched rows are struck through and not counted. Otherwise, rows not
						// checked in are red, and rows checked in with bits 0 and 1 clear are
						// blue.
						if (fScratched) {
							tr2.Style.Add("text-decoration", "line-through");
							cCps--;
						} else if ((fcheck & 4) == 0) { // is checked in?
							tr2.Style.Add("color", "#FF0000");
						} else if ((fcheck & 3) == 0) { // not recalled
							tr2.Style.Add("color", "#0000FF");
						}
						//
						if (!m_fDone) {
							tc = new TableCell();
							// The tick appears only when the row is checked in and not scratched.
							if ((fcheck & 0x14) == 0x04)
								tc.Text = "&#10003;";
							if (!m_fListOnly & fuScratch)
								tc.Attributes.Add("onclick", "checkit('" + m_uidheat + " AND lidlead=" + r2.GetInt64(4) + "')");
							tr2.Cells.Add(tc);
						} else if (m_fShowAll) {
							tc = new TableCell();
							int idxprev = (int)r2.GetInt64(6);
							if (m_fFinal && !fScratched && idxprev == 0)
								btnRecalc.Visible = true;
							tc.HorizontalAlign = HorizontalAlign.Right;
                            // Heats whose id contains every bit of 0xB1B10000 show "--" instead of
                            // a placing.
                            if ((m_uidheat & 0xB1B10000) == 0xB1B10000)
                                tc.Text = "--)&nbsp;";
                            else
                                tc.Text = idxprev + ")&nbsp;";
                                
							tr2.Cells.Add(tc);
						} else {
							tc = new TableCell();
							tr2.Cells.Add(tc);
						}

						tc = new TableCell();
						String sn = r2.GetString(0);
                        // A number of "0" gets no ID, which keeps "Num" IDs tied to real numbers.
                        if (sn != "0")
                        {
                            tc.ID = "Num" + r2.GetString(0);
                            tc.Attributes.Add("name", tc.ID);
                        }
						tc.Text = sn + "] ";
						if (!m_fDone && !m_fListOnly & fuScratch)
							tc.Attributes.Add("onclick", "checkit('" + m_uidheat + " AND lidlead=" + r2.GetInt64(4) + "')");
						tr2.Cells.Add(tc);

						tc = new TableCell();
						if (fDroppedHis) {
							// The leader gets mask 5 and the follower mask 6, so SetIndicators
							// finds that person's bit with &3.
							SetIndicators(r2.GetInt64(5), fcheck & 6, tc);
							tc.Text = r2.GetString(2);
						} else {
							SetIndicators(r2.GetInt64(4), fcheck & 5, tc);
							tc.Text = r2.GetString(1);
						}
						if (!m_fDone && !m_fListOnly & fuScratch)
							tc.Attributes.Add("onclick", "checkit('" + m_uidheat + " AND lidlead=" + r2.GetInt64(4) + "')");
						tr2.Cells.Add(tc);

						tc = new TableCell();
						if (fDroppedHis) {
							SetIndicators(r2.GetInt64(4), fcheck & 5, tc);
							tc.Text = r2.GetString(1);
						} else {
							SetIndicators(r2.GetInt64(5), fcheck & 6, tc);
							tc.Text = r2.GetString(2);
						}
						if (!m_fDone && !m_fListOnly & fuScratch)
							tc.Attributes.Add("onclick", "checkit('" + m_uidheat + " AND lidlead=" + r2.GetInt64(4) + "')");
						tr2.Cells.Add(tc);

						tc = new TableCell();
						// Master mode shows Modify with JavaScript-encoded names, registrar mode
						// shows Drop, and other modes show Scratch unless the page is list-only.
						// Finished heats show no action outside master mode.
						if (!m_fDone || m_fMaster) {
							if (m_fMaster) {
                                tc.Attributes.Add("onclick", "Modify('" + m_uidheat + "' ,'" + r2.GetInt64(4) + "','" + r2.GetString(0) + "] " + HttpUtility.JavaScriptStringEncode(r2.GetString(1)) + ", " + HttpUtility.JavaScriptStringEncode(r2.GetString(2)) + "')");
								tc.Text = "Modify";
								tc.CssClass = "gbtn";
							} else if (m_fRegistrar) {
								tc.Attributes.Add("onclick", "dropcpl('" + m_uidheat + " AND lidlead=" + r2.GetInt64(4) + "','" + r2.GetString(0) + "]' )");
								tc.Text = "Drop";
								tc.CssClass = "gbtn";
							} else if (!m_fListOnly) {
								tc.Attributes.Add("onclick", "scratchit('" + m_uidheat + " AND lidlead=" + r2.GetInt64(4) + "','" + r2.GetString(0) + "]' )");
								tc.Text = "Scratch";
								tc.CssClass = "gbtn";
							}
						}
						tr2.Cells.Add(tc);
						tblInfo.Rows.Add(tr2);
						if (ChkFrom.Checked && !fScratched) {
							tr2 = new TableRow();
							tc = new TableCell();
							tc.ColumnSpan = 2;							
							tc.Text = "&nbsp";
							tr2.Cells.Add(tc);
							tc = new TableCell();
							tc.ColumnSpan = 3;
							tc.Font.Size = FontUnit.Point(9);
							if (fDroppedHis)
								tc.Text = "&nbsp;&nbsp;&nbsp;&nbsp;" + r2.GetString(11);
							else
								tc.Text = "&nbsp;&nbsp;&nbsp;&nbsp;" + r2.GetString(11);
							tr2.Cells.Add(tc);
							tblInfo.Rows.Add(tr2);
						}
						// In show-all mode, finished final heats add a notes row. The vote count
						// is red when it equals the heat's maximum.
						if (m_fShowAll && m_fDone && m_fFinal && !fScratched) {
							String s = r2.GetString(12);
							if (fShowPrize)
                            {
                                long peopleVoted = r2.GetInt64(13);
                                if (peopleVoted == maxPeopleVoted)
                                    s += "<br><span style='color:red'>The People Voted: " + peopleVoted + "</span>";
                                else
                                    s += "<br>The People Voted: " + peopleVoted;
                            }
							// The row is added when fExtraInfo holds or the notes text is longer
							// than two characters.
							if (fExtraInfo || s.Length > 2) {
								tr2 = new TableRow();
								tc = new TableCell();
								tc.ColumnSpan = 2;
								tc.Text = "&nbsp";
								tr2.Cells.Add(tc);
								tc = new TableCell();
								tc.ColumnSpan = 3;
								tc.Text = "&nbsp;&nbsp;&nbsp;" + s;
								tr2.Cells.Add(tc);
								tblInfo.Rows.Add(tr2);
							}
						}
					}
					r2.Close();
				}
				r.Close();
                // Appends the couple count to the last floor header, which the loop never closed.
                if (tcInfo != null)
                    tcInfo.Text += " " + cStyleEntries + " Couples";
            }
			//
			//
			if (m_fMaster)
				btnRecalc.Visible = true;
			else
				btnRecalc.Visible = false;

			// The client handlers are added only on the first request.
			if (!IsPostBack) {
				btnRecalc.Attributes.Add("onclick", "recalcit()");
				btnClearChk.Attributes.Add("onclick", "clearcheck()");
			}
			// The couple count is shown only when neither button is visible.
			if (!btnClearChk.Visible && !btnRecalc.Visible) {
				lblCCouples.Visible = true;
				lblCCouples.Text = "Couples: " + cCps;
			}
		}
	}
}
