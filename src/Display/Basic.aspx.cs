/*
 * Builds an upcoming-events board once the browser posts back its width. It picks the session of
 * the first pending heat, then lists that session's pending heats in running order, each as a
 * header row followed by rows of checked-in entry numbers, with the column count set to the width
 * divided by 60 pixels. Heats of one group share a header and add a floor cell when the floor
 * changes plus a short age and level label from SzSkill.
 */
using System;
using System.Text;
using System.Drawing;

using System.Data;
using System.Data.Odbc;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web;

namespace Onsite_Server.Display
{
	public class Basic : System.Web.UI.Page
	{
		private OdbcConnection odbcCon;
		protected System.Web.UI.HtmlControls.HtmlHead Head1;
		protected System.Web.UI.HtmlControls.HtmlForm form1;
		protected Label szNote;
		protected Table listTbl;
		protected HiddenField docWidth;

		/// <summary>
		/// Reuses an open connection or replaces it, redirecting to the site's default page if it
		/// cannot be opened.
		/// </summary>
		private OdbcConnection GetOpenCon()
		{
			if (odbcCon == null || odbcCon.State != ConnectionState.Open)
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

		protected void Page_Unload(object sender, EventArgs e)
		{
			if (odbcCon != null)
				odbcCon.Close();
		}

		protected void Page_Load(object sender, EventArgs e)
		{
			// Nothing is built on the first request; the posted docWidth sets the columns, e.g.
			// 1280 pixels gives 21. An error while building keeps the rows already added.
			if (IsPostBack)
			{
				GetOpenCon();
				int width = int.Parse(docWidth.Value);
				try
				{
					Numbers(width / 60);
				}
				catch
				{
				}
			}
		}

		protected void Numbers(int cCols)
		{
  			OdbcCommand odbcCmd = new OdbcCommand("", GetOpenCon());
			TableRow tblRow = null;

			OdbcDataReader odbcRdr  ;

			long group, plc, hexuidbase, uidht, uidbase, floorNo;
			string szWc, szNotes, hexuidht, hexbase;
      		int ignore, cRounds;
            int iMaxTime = 0;

			szNote.Text = "Upcoming Events";
			// figure out max time for the first pending events...
			odbcCmd.CommandText = "SELECT wcurses, szNotes FROM dbheat WHERE (frun&0x1000 !=0) OR frun=1 ORDER BY frun desc, wcurses ";
			// Rows with frun bit 0x1000 sort ahead of frun=1 rows, so the first row's wcurses is
			// the session to show; with no such heat the table stays empty.
			odbcRdr = odbcCmd.ExecuteReader(System.Data.CommandBehavior.SingleRow);
			if (odbcRdr.Read())
			{
				iMaxTime = (int)odbcRdr.GetInt64(0);
				szNotes = odbcRdr.GetInt64(0) + " - " + odbcRdr.GetString(1);
			}
			else
			{
				return;
			}
			odbcRdr.Close();

			Global.SetCCouples(iMaxTime + "");

			long curgroup = -1;
			long curidht = -1;
			long curFloor = 0;
			string selC;

			TableCell tblCell;
			TableHeaderCell tblHdCell;

			// Three unioned queries for that session: checked-in entries with fcheckin bit 16
			// clear, carrying the follower's initials; note heats with ids from 0x100 up to
			// 131071, whose text is wrapped in a span of class N plus iround and crounds; and heat
			// ids from 131071 to 16777215 with no couples. Heat rows have an empty wc and wcno 0,
			// so they sort before their heat's entries.
			odbcCmd.CommandText =
      "(SELECT cast(wcno as char) as wc, wheatno, uidgroup, hex(uidbase), hex(uidheat), uidheat, cast(UPPER(concat(substring(szfirst,1,1),substring(szlast,1,1))) as char), wcurord,  wcno, frun, crounds, szDances, uidbase, (fflags>>20)&0xF "
      + "FROM dbentry, dbheat, dbcomp WHERE uidht=uidheat AND lidfollow=lidno AND wcurses=" + iMaxTime + " AND frun=1 AND fcheckin>0 AND fcheckin&" + 16 + "=0 ) ";

        odbcCmd.CommandText +=
          "UNION (SELECT cast('' as char) as wc, wheatno, uidgroup, hex(uidbase), hex(uidheat), uidheat, cast(concat('<span class=N',iround,crounds,'>',szNotes,'</span>') as char), wcurord, 0 as wcno, frun, crounds, '', uidbase, (fflags>>20)&0xF "
          + "FROM dbheat WHERE uidheat<" + 131071 + " AND uidheat>0xFF AND wcurses=" + iMaxTime + " AND frun=1  LIMIT 50)";
			odbcCmd.CommandText +=
	      "UNION (SELECT cast('' as char) as wc, wheatno, uidgroup, hex(uidbase), hex(uidheat), uidheat, '', wcurord, 0 as wcno, frun, crounds, szDances, uidbase, (fflags>>20)&0xF "
  	    + "FROM dbheat WHERE uidheat<" + 16777215 + " AND uidheat>" + 131071 + " AND wcurses=" + iMaxTime + " AND frun=1  and wccouples=0 LIMIT 50) "
  	    + "order by wcurord, wcno";

			odbcRdr  = odbcCmd.ExecuteReader();
			while (odbcRdr.Read())
			{
				uidht = odbcRdr.GetInt64(5);
				uidbase = odbcRdr.GetInt64(12);
				floorNo = odbcRdr.GetInt64(13);
                // Floor 1 is 'A', floor 2 is 'B', and so on.
                char floor = (char)('A' + (byte)(floorNo - 1));
				szWc = odbcRdr.GetString(0);
				group = odbcRdr.GetInt64(1);
				// hexuidbase holds column 2, uidgroup, and hexbase the hex text of uidbase; a
				// nonzero uidgroup marks a grouped heat.
				hexuidbase = odbcRdr.GetInt64(2);
				hexuidht = odbcRdr.GetString(4);
				szNotes = "<b style='font-size: 8pt; color:blue'>" + odbcRdr.GetValue(6).ToString() + "</b>";
				// Any of the 0x8E bits lets initials be appended to entry cells; heat ids below
				// 16777215 take these bits from uidbase instead.
				ignore = (int)(uidht & 142);
				plc = odbcRdr.GetInt64(9) & 0x1000;
				cRounds = (int)odbcRdr.GetInt64(10);
				selC = " (" + odbcRdr.GetString(11) + ")";
				hexbase = odbcRdr.GetString(3);
				// ' ()' and a one-dance ' (X)' are under 5 characters, so dances are listed only
				// when there are at least two.
				if (selC.Length < 5)
					selC = "";

				if (uidht < 16777215)
					ignore = int.Parse(hexbase, System.Globalization.NumberStyles.HexNumber) & 142;

				// Next heat of the same group: no new header, just a floor cell if the floor
				// changed (starting a new row for floors above 1) and a level cell in the current
				// row.
				if ((hexuidbase != 0) && (hexuidbase == curgroup) && (uidht != curidht))
				{
					tblCell = new TableCell();
					if (curFloor != floorNo)
					{
						tblCell.Text = " Flr: " + floor.ToString();
						tblCell.BackColor = rgFloorColor[floorNo];
						tblCell.ForeColor = Color.White;
						tblCell.HorizontalAlign = HorizontalAlign.Center;
						curFloor = floorNo;
						if (curFloor  > 1)
						{
							listTbl.Rows.Add(tblRow);
							tblRow = new TableRow();
						}
						tblRow.Cells.Add(tblCell);
						tblCell = new TableCell();
					}

                    if (uidht > 16777215)
						tblCell.Text = SzSkill( (int)(uidht >> 8) & 0xFFFF);
					else
						tblCell.Text = SzSkill((int)(uidbase >> 8) & 0xFFFF);

					tblRow.Cells.Add(tblCell);
				}
				else if (uidht != curidht)
				{
					if (tblRow != null)
						listTbl.Rows.Add(tblRow);
					tblRow = new TableRow();

					tblHdCell = new TableHeaderCell();
					tblHdCell.ColumnSpan = cCols;
					if (plc != 0)
						tblHdCell.ForeColor = Color.Red;

					if (uidht < 131071)
					{
						tblHdCell.Text = odbcRdr.GetString(6);
						// Notes whose span class starts with N1, or longer than 80 characters, are
						// skipped; continue drops this header and leaves curidht unchanged.
						if (tblHdCell.Text.IndexOf("class=N1") > 0)
							continue;
						if (tblHdCell.Text.Length > 80)
							continue;
					}
					else 
					{
						if (hexuidbase != 0)
						{
							tblHdCell.Text = "[" + group + "] ";
							if (uidht > 16777215)
								tblHdCell.Text += "GROUP: " + Global.GetStyle(hexuidht) + selC;
							else
								tblHdCell.Text += "GROUP: " + Global.GetStyle(hexbase) + selC;
						}
						else
							tblHdCell.Text = tblHdCell.Text + Global.GetEventDesc(hexuidht, false, false) + selC;
					}

					tblRow.Cells.Add(tblHdCell);
					listTbl.Rows.Add(tblRow);
					tblRow = new TableRow();
					if ((curFloor != floorNo) && (floorNo > 0))
					{
						tblCell = new TableCell();
						tblCell.Text = " Flr: " + floor.ToString() ;
						tblCell.BackColor = rgFloorColor[floorNo];
						tblCell.ForeColor = Color.White;
						tblCell.HorizontalAlign = HorizontalAlign.Center;
						curFloor = floorNo;
						tblRow.Cells.Add(tblCell);
						tblCell = new TableCell();
						if (uidht > 16777215)
							tblCell.Text = SzSkill((int)(uidht >> 8) & 0xFFFF);
						else
							tblCell.Text = SzSkill((int)(uidbase >> 8) & 0xFFFF);
						tblRow.Cells.Add(tblCell);
					}

					// Heat-only rows stop here; entry rows go on to add their number.
					if (szWc == "")
						continue;
				}
				// Remembered so the next row can tell whether it continues this group or heat.
				curgroup = hexuidbase;
				curidht = uidht;

				// A full row of cCols cells is flushed; each new row starts with a level cell for
				// grouped heats above 16777215, or a blank cell.
				if (tblRow.Cells.Count == cCols)
				{
					listTbl.Rows.Add(tblRow);
					tblRow = new TableRow();
				}

				if (( tblRow.Cells.Count == 0 ) )
				{
					tblCell = new TableCell();

					if (hexuidbase != 0 && uidht > 16777215)
						tblCell.Text = SzSkill(0xFFFF & (int)(uidht >> 8));
					else
						tblCell.Text = "&nbsp;";
					tblRow.Cells.Add(tblCell);
				}

				tblCell = new TableCell();
				tblCell.Text = szWc ?? "";

				// Initials are appended only when a 0x8E bit is set and the heat has fewer than 2
				// rounds.
				if (ignore != 0 && cRounds < 2)
					tblCell.Text += szNotes;

				tblRow.Cells.Add(tblCell);
			}
			// A row holding only its leading cell is dropped.
			if (tblRow.Cells.Count > 1)
				listTbl.Rows.Add(tblRow);

			odbcRdr.Close();
		}

		/// <summary>
		/// Formats a 16-bit value as a green bold label: the high byte goes through
		/// Global.GetShortAge and the low byte picks one level letter, e.g. 0x1234 gives the age
		/// for 0x12 then 'S'. An unlisted low byte discards the age and opening tag, returning just
		/// '&lt;/b&gt;'.
		/// </summary>
		private string SzSkill(int hid)
		{
			string szRet = "";

			szRet += Global.GetShortAge(hid >> 8);
			if (szRet.Length > 0)
				szRet += " ";

			szRet = "<b style='font-size: 8pt; color:green;'>" + szRet;
			switch (hid & 0xFF)
			{
				case 0x20:
				case 0x21:
					szRet += "N";
					break;
				case 0x28:
				case 0x29:
				case 0x2A:
				case 0x2B:
				case 0x2C:
				case 0x2D:
					szRet += "B";
					break;
				case 0x30:
				case 0x31:
				case 0x32:
				case 0x33:
				case 0x34:
				case 0x35:
					szRet += "S";
					break;
				case 0x38:
				case 0x39:
				case 0x3A:
				case 0x3B:
				case 0x3C:
				case 0x3D:
					szRet += "G";
					break;
				case 0x3E:
				case 0x3F:
					szRet += "O";
					break;
				case 0x68:
					szRet += "B";
					break;
				case 0x70:
				case 0x71:
					szRet += "S";
					break;
				case 0x78:
				case 0x79:
					szRet += "G";
					break;
				case 0x80:
				case 0x81:
					szRet += "N";
					break;
				case 0x82:
				case 0x83:
					szRet += "P";
					break;
				case 0x84:
					szRet += "R";
					break;
				case 0x85:
					szRet += "O";
					break;
				case 0x86:
				case 0x87:
					szRet += "C";
					break;
				case 0xC0:
					szRet += "O";
					break;
				default:
					szRet = "";
					break;
			}
			szRet += "</b>";

			return (szRet);
		}

        /// <summary>
        /// Floor cell background colours indexed by floor number, with 8 entries for indexes 0 to
        /// 7.
        /// </summary>
        private Color[] rgFloorColor = new Color[] { Color.Black, Color.DarkViolet, Color.DarkSeaGreen, Color.DarkRed, Color.DeepPink, Color.DarkBlue, Color.DarkKhaki, Color.DarkGray };

	}
}
