/*
 * Lets a user view and hand-enter judges' marks for one heat, chosen by the hex heat id in the hid
 * query string. On each load it reads the heat's judges, dances and entries from the event
 * database and builds one table per dance, with a column per judge and rows for places in a final,
 * recall slots in other rounds, or a single solo entry. It also fills hidden fields that the
 * client script reads and posts back. On postback it first writes the posted mark strings into
 * each entry's adjmarks (or a solo place and score), sets a bit in the heat's frun, then rebuilds
 * the tables from the stored data.
 */
using System;
using System.Data;
using System.Data.Odbc;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Drawing;

namespace Onsite_Server.Common
{
    public class Manual : System.Web.UI.Page
    {
        private OdbcConnection odbcCon;
        protected System.Web.UI.HtmlControls.HtmlForm form1;
        protected TableHeaderCell lblHeat;
        protected HiddenField results;
        protected HiddenField SoloAvg;
        protected HiddenField SoloPlc;
        protected HiddenField SoloClc;
        protected HiddenField lstNums;
        protected HiddenField lstOffSel;
        protected HiddenField cTblRows;
        protected HiddenField fFinalJS;
        protected HiddenField cDancesJS;
        protected HiddenField cJudgesJS;
        protected HiddenField iJudgeMaxJS;
        protected HiddenField iDance;
        protected HiddenField szMsg;
        protected HiddenField iDMarked;
        protected PlaceHolder scriptNums;
        protected PlaceHolder scriptSolo;

		/// <summary>
		/// Opens the shared connection on first use or after it has dropped, closing the stale one
		/// first; a failed open redirects to the site's default page.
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
		/// Closes the connection opened by GetOpenCon once the page has finished.
		/// </summary>
		protected void Page_Unload(object sender, EventArgs e)
		{
			if (odbcCon != null)
				odbcCon.Close();
		}

        public struct sMarks
        {
            public int wcno;
            public string szMarks;
        }
        protected void Page_Load(object sender, EventArgs e)
        {
	        // Anything other than hex digits is blanked, because hid is pasted after 0x into every
	        // SQL statement below.
	        string hid = Request.QueryString["hid"];
            if (hid != null && !System.Text.RegularExpressions.Regex.IsMatch(hid, "^[0-9A-Fa-f]+$"))
                hid = "";
            int ik;

		OdbcCommand odbcCmd = new OdbcCommand("", GetOpenCon());
		OdbcDataReader odbcRdr;
            string szJudges, szDances;
            uint uidbase;
            bool fIsCBS, fIsSolo;
            int cRecall, cDances, cJudges, cCompetitors;
            // Indexed [dance, judge column, slot]: slots hold entry numbers, and in a recall round
            // slot 1000 counts how many entries that judge marked in that dance.
            int [,,] marks = new int[20,90,1001];
            	// For each judge column, the judge number minus 10, used as that judge's block
            	// position inside an entry's mark string.
            	int[] iJudges = new int[90];
          int ic, j, i, Marked, cMax;
            Table tbl;
            string[] all, rg;
            
            string szRet = "";

            if (IsPostBack)
            {
                // iDance is the 1-based dance being saved, or 0 to overwrite the whole string;
                // cDancesJS is the dance count written by the previous render and is the length of
                // each judge's block.
                ic = int.Parse(iDance.Value);
                ik = int.Parse(cDancesJS.Value);
                try
                {
                    all = results.Value.Split(':');

                    // SoloClc is 1 only after a solo heat was rendered, and then the first posted
                    // record is the solo entry as 'wcno,marks'.
                    if (SoloClc.Value == "1" )
                    {
                        rg = all[0].Split(',');
                        string soloPlc = SoloPlc.Value;        // can be multiple competitiors with same plc  
                        int plc = 0;
                        // SoloPlc holds one place digit per tied competitor, and their integer
                        // average becomes the place, e.g. "23" gives (2+3)/2 = 2.
                        for (int l = 0; l < soloPlc.Length; l++)
                            plc += int.Parse(soloPlc[l] + "");
                        plc /= soloPlc.Length;

                        // The average score is cut to five characters and stored times 100, e.g.
                        // "87.456" becomes 87.45, saved as 8745 and noted as 'Score: 87.45'.
                        szRet = SoloAvg.Value;
                        if (szRet.Length > 5)
                            szRet = szRet.Substring(0, 5);

                        odbcCmd.CommandText = "UPDATE dbentry SET iPlace=" + plc + ", szNotes=?, lrotation=" + decimal.Parse(szRet) * 100 + ", " ;
                        odbcCmd.CommandText += "adjmarks='" + rg[1].Replace("\\", "\\\\").Replace("'", "''") + "' WHERE wcno=" + int.Parse(rg[0]) + " and uidht=0x" + hid;
                        odbcCmd.Parameters.Clear();
                        odbcCmd.Parameters.AddWithValue("@szNotes", "Score: " + szRet);
                        try
                        {
                            Global.ExecuteNonQuery(odbcCmd);
                        }
                        finally
                        {
                            odbcCmd.Parameters.Clear();
                        }
                        // Bit 0x4 marks the solo heat as scored; the non-solo branch sets the same
                        // bit when dance 1 is saved.
                        odbcCmd.CommandText = "UPDATE dbheat SET frun=frun|0x4 WHERE uidheat=0x"+hid;
                        Global.ExecuteNonQuery(odbcCmd);
                    }
                    else
                    {
                        // Each posted record is 'wcno,marks'; records of one character or less,
                        // such as an empty piece from a trailing colon, are skipped.
                        foreach (string s in all)
                        {
                            if (s.Length > 1)
                            {
                                rg = s.Split(',');
                                string EntryWhere = " WHERE wcno=" + int.Parse(rg[0]) + " and uidht=0x" + hid;
                                
                                string sNval = rg[1];
                                int lMark = sNval.Length;
                                
                                // Saving one dance merges into the stored string so other dances'
                                // marks survive: each judge owns a block of ik characters and
                                // dance ic sits at offset ic-1 in it. E.g. with 3 dances and ic=2,
                                // only positions 1, 4, 7, ... are taken from the posted string.
                                if ( ic > 0)
                                {
                                    char[] Markt = new char[] { '0' };
                                    odbcCmd.CommandText = "SELECT adjmarks FROM dbentry " + EntryWhere;
                                    string OldMark = odbcCmd.ExecuteScalar().ToString();
                                    if (OldMark.Length == 0)
                                    {
                                        Markt = sNval.ToCharArray();
                                    }
                                    else
                                    {
                                        Markt = OldMark.ToCharArray();
                                        // The stored string grows to the posted length, taking the
                                        // new tail as posted.
                                        if (sNval.Length > OldMark.Length)
                                        {
                                            Array.Resize<Char>(ref Markt, sNval.Length);
                                            for (int iz = OldMark.Length; iz < sNval.Length; iz++)
                                            {
                                                Markt[iz] = sNval[iz];
                                            }
                                        }
                                        // An index past the end ends the merge quietly, keeping
                                        // the positions copied so far.
                                        try
                                        {
                                            for (int iz = 0; iz < lMark; iz += ik)
                                            {
                                                Markt[iz + (ic - 1)] = sNval[iz + (ic - 1)];
                                            }
                                        }
                                        catch
                                        { }
                                    }
                                    sNval = new String(Markt);
                                }
                                // Quotes and backslashes are doubled because the mark string is
                                // spliced into the SQL text rather than passed as a parameter.
                                odbcCmd.CommandText = "UPDATE dbentry SET adjmarks='" + sNval.Replace("\\", "\\\\").Replace("'", "''") + "' " + EntryWhere; 
                                Global.ExecuteNonQuery(odbcCmd) ;
                            }
                        }
                        // Saving dance n sets frun bit 1 << (n+1): dance 1 gives 0x4, dance 2
                        // gives 0x8.
                        if (ic > 0)
                        {
                            int ic1 = 1 << (ic + 1);
                            odbcCmd.CommandText = "UPDATE dbheat SET frun=frun|" + ic1 + " WHERE uidheat=0x" + hid;
                            Global.ExecuteNonQuery(odbcCmd);
                        }
                    }

                }
                catch (Exception exp)
                {
                    // A failure while saving is reported through szMsg, and the page still renders
                    // from what is stored.
                    szMsg.Value = exp.ToString();
                }
            }

            lblHeat.Text = Global.GetEventDesc(hid, false, false);
            // The third column is uidbase for heat ids below 16777215 and the heat id itself
            // otherwise; its low byte decides whether the heat is a solo.
            odbcCmd.CommandText = "SELECT szJudges, szDances, if(uidheat<" + 16777215 +",uidbase, uidheat), iround, wcrecall, wcurord, wcurses FROM dbheat WHERE uidheat=0x" + hid;
			odbcRdr = odbcCmd.ExecuteReader();

            if (!odbcRdr.Read())
                return;

            // Judges are two-digit numbers separated by commas; after dropping spaces and adding a
            // trailing comma each takes exactly 3 characters, e.g. '11, 12,15' becomes '11,12,15,'
            // and gives 3 judges.
            szJudges = odbcRdr.GetString(0).Replace(" ","") + ",";
            szDances = odbcRdr.GetString(1);
            uidbase = (uint)odbcRdr.GetInt64(2);
            // A low byte above 0x80 means a solo with one three-digit score per judge; otherwise
            // round 0 is handled as a final with placement digits, and any other round as recall
            // marks.
            fIsSolo = (uidbase & 0xFF) > 0x80;
            fIsCBS = !fIsSolo && (odbcRdr.GetInt64(3) == 0);

            cRecall = (int)odbcRdr.GetInt64(4);
            cDances = fIsSolo ? 1 : szDances.Length;
            cJudges = szJudges.Length / 3;
            int curord = (int)odbcRdr.GetInt64(5);
            int curses = (int)odbcRdr.GetInt64(6);
            odbcRdr.Close();

            // With no judges on this heat, the list is copied from the nearest earlier heat in the
            // same session and saved here before counting again.
            if (cJudges == 0)
            {
                odbcCmd.CommandText = "SELECT szJudges FROM dbheat WHERE wcurses=" + curses + " and wcurord<" + curord + " ORDER BY wcurord DESC LIMIT 1";
                odbcRdr = odbcCmd.ExecuteReader();
                if (odbcRdr.Read())
                {
                    szJudges = odbcRdr.GetString(0);
                    odbcRdr.Close();
                    odbcCmd.CommandText = "UPDATE dbheat SET szjudges=? WHERE uidheat=0x" + hid;
                    odbcCmd.Parameters.Clear();
                    odbcCmd.Parameters.AddWithValue("@szjudges", szJudges);
                    try
                    {
                        odbcCmd.ExecuteNonQuery();
                    }
                    finally
                    {
                        odbcCmd.Parameters.Clear();
                    }
                    szJudges = szJudges.Replace(" ", "") + ",";
                    cJudges = szJudges.Length / 3;
                }

               if (cJudges == 0)
                {
                    lblHeat.Text = "<b>Judges Not Assigned</b>";
                    return;
                }
            }

            // Judge 11 maps to block 1, judge 12 to block 2, and so on; each number must be two
            // digits.
            for (ic = 0; ic < cJudges; ic++)
                iJudges[ic] = int.Parse(szJudges.Substring(ic * 3, 2)) - 10;

            cCompetitors = 0;

            odbcCmd.CommandText = "SELECT count(wcno) FROM dbentry WHERE uidht=0x"+hid;

            // A failed count is treated the same as no entries.
            try
            {
                cCompetitors = int.Parse(odbcCmd.ExecuteScalar().ToString());
            }
            catch
            {
            }

            if (cCompetitors == 0)
            {
                lblHeat.Text = "<b>Couples not checked in</b>";
                return;
            }

            cMax = 0;
            if (fIsSolo)
            {
                scriptSolo.Visible = true;
                SoloClc.Value = "1";
                cMax = 1;
            }
            else
            {
                // Recall rounds get one row per recall slot; finals get one row per place, at
                // least 2, with cMax fixed at the entry count.
                if (!fIsCBS)
                    cCompetitors = cRecall;
                else
                {
                    if (cCompetitors == 1)
                        cCompetitors = 2;
                    cMax = cCompetitors;
                }
                scriptNums.Visible = true;
            }

            lstNums.Value = "";
            odbcCmd.CommandText = "Select wcno, adjmarks FROM dbentry WHERE uidht=0x" + hid + " ORDER BY wcno";
            odbcRdr = odbcCmd.ExecuteReader();
            Marked = 0;
            int i1=0;
            // lstNums collects every entry number in ascending order; stored mark strings of 3
            // characters or less count as unmarked.
            while (odbcRdr.Read())
            {
                i1 = odbcRdr.GetInt32(0);
                lstNums.Value += "," + i1;
                string m = odbcRdr.IsDBNull(1) ? "" : odbcRdr.GetString(1);
                if (m.Length > 3)
                {
                    for (ic = 0; ic < cJudges; ic++)
                    {
                        for (j = 0; j < cDances; j++)
                        {
                            // Solo: judge block k holds a 3-digit score at offset 3*k; every entry
                            // writes slot 0, so the last entry read is the one shown.
                            if (fIsSolo)
                                marks[0, ic, 0] = int.Parse(m.Substring(iJudges[ic] * 3, 3));
                            else if (fIsCBS)
                            {
                                // Final: the digit is the place this judge gave the entry, so
                                // place p puts the entry number in row p-1; a non-digit or short
                                // string is ignored.
                                char  ful;
                                try
                                {
                                    ful = m[(cDances) * iJudges[ic] + j];
                                    i = int.Parse(ful.ToString() + "");
                                    if (i > 0)
                                        marks[j, ic, i - 1] = i1;
                                }
                                catch
                                {
                                }
                            }
                            else
                            {
                                // Recall: any nonzero digit appends the entry number in the next
                                // free slot, counted in slot 1000, and cMax keeps the longest
                                // list.
                                char  ful = m[(cDances) * iJudges[ic] + j];
                                if (int.Parse(ful.ToString() + "") > 0)
                                    marks[j, ic, marks[j, ic, 1000]++] = (int)i1;
                                if (marks[j, ic, 1000] > cMax)
                                    cMax = marks[j, ic, 1000];
                            }
                        }
                    }
                }
                Marked++;
            }
            odbcRdr.Close();

            // Extra rows appear when a judge marked more entries than the recall count.
            if (!fIsCBS && (cMax > cCompetitors))
                cCompetitors = cMax;

            for (j = 0; j < cDances; j++)
            {
                tbl = new Table();
                TableRow tr = new TableRow();
                TableHeaderCell tc = new TableHeaderCell();

                if (fIsSolo)
                    tc.Text = "SOLO";
                else
                    tc.Text = Global.chDanceToStr(szDances[j], uidbase);
				
				// Clicking the header passes the 1-based dance number to the client-side
				// SaveResults function.
				tc.Attributes.Add("onclick", "SaveResults(" + (j+1) + ")");
                tc.BorderColor = Color.DarkGray;
                tc.BorderStyle = BorderStyle.Outset;
                tc.BorderWidth = Unit.Pixel(4);
                tc.BackColor = Color.LightGray;
                tbl.ID = "Dance_" + j;
                tc.Font.Bold = true;
                tc.ColumnSpan = cJudges + 1;
                tc.Font.Size = FontUnit.Point(12);
                tr.Cells.Add(tc);
                tbl.Rows.Add(tr);

                tr = new TableRow();

                tc = new TableHeaderCell();
                tc.Width = Unit.Pixel(40);
                tr.Cells.Add(tc);

                for (ic = 0; ic < cJudges; ic++)
                {
                    tc = new TableHeaderCell();
                    tc.Text = (iJudges[ic] + 10) + "";
                    if ( fIsSolo)
                        tc.Width = Unit.Pixel(120);
                     else
                        tc.Width = Unit.Pixel(35);

                    string szLbFor = ic + "";
                    szLbFor = j + szLbFor.PadLeft(2, '0');

                    // Judge header IDs are M, the dance index and the two-digit judge column,
                    // padded to 4, e.g. dance 1, judge column 3 gives 'M0103'.
                    tc.ID = "M" + szLbFor.PadLeft(4,'0');
                    tc.Attributes.Add("ondblclick", "DoCopy('" + tc.ID + "')");
                    tc.Font.Bold = true;
                    tr.Cells.Add(tc);
                }
                tbl.Rows.Add(tr);

                for (i = 0; i < cCompetitors; i++)
                {
                    tr = new TableRow();

                    tc = new TableHeaderCell();
                    tc.Text = (i + 1) + "";
                    // A solo row is labelled with the last entry number read.
                    if (fIsSolo)
                        tc.Text = i1 + "";
                    tc.Font.Bold = true;
                    tc.HorizontalAlign = HorizontalAlign.Left;
                    tr.ID = "D" + j + "C" + tc.Text;
                    tr.Cells.Add(tc);

                    for (ic = 0; ic < cJudges; ic++)
                    {
                        TableCell oc = new TableCell();
                        // Cell IDs are the dance index, the two-digit judge column and the
                        // three-digit row, padded to 7, e.g. dance 1, judge column 2, row 5 gives
                        // '0102005'; SetFocus receives the same ID.
                        string szLbFor = i + "";
                        szLbFor = szLbFor.PadLeft(3, '0');
                        szLbFor = ic + szLbFor;
                        szLbFor = szLbFor.PadLeft(5, '0');
                        szLbFor = j + szLbFor;
                        szLbFor = szLbFor.PadLeft(7, '0');
                        oc.ID = szLbFor;
                        if (marks[j, ic, i] != 0)
                            oc.Text = marks[j, ic, i] + "";
                        oc.Attributes.Add("onclick", "SetFocus('" + szLbFor + "')");
                        tr.Cells.Add(oc);
                    }
                    tbl.Rows.Add(tr);
                }

    			// Dance tables are inserted after the form's first three controls, in dance order.
    			form1.Controls.AddAt(3+j,tbl);
            }

            cTblRows.Value = cCompetitors + "";
            cDancesJS.Value = cDances + "";
            cJudgesJS.Value = cJudges + "";
            // Reports the block number of the last judge in the list.
            iJudgeMaxJS.Value = iJudges[cJudges-1] + "";
            // Entry numbers are wrapped with 0 at both ends, e.g. entries 5 and 12 give
            // '0,5,12,0'.
            lstNums.Value = "0" + lstNums.Value + ",0";
            lstOffSel.Value = lstNums.Value;

            // fFinalJS is 1 only for round-0 placement heats.
            fFinalJS.Value = fIsCBS ? "1" : "0";

  			// Cleared on every render, so the place digits read on the next solo postback come
  			// only from that request.
  			SoloPlc.Value = "";
 
        }
  }
}
