/*
 * Builds one judge's recall sheet for one dance of a heat. Page_Load reads the heat, judge and
 * dance from the query string and looks up the heat's dance list and recall count. It then lists
 * the heat's entries as a one-column table, one clickable cell per couple. Both queries share the
 * connection that GetOpenCon opens lazily and Page_Unload closes. Hidden fields carry the mark
 * position, dance index and log prefix in the page's form.
 */
using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;

namespace Onsite_Server.Pad
{
    public class SheetRecall : Page
    {
        private System.Data.Odbc.OdbcConnection odbcCon;
        protected HtmlForm form1;
        protected Table TblRecall;
        protected Label heatName;
        protected Label danceName;
        protected Label cRecall;
        protected HiddenField szHeatId;
        protected HiddenField iMark;
        protected HiddenField iDance;
        protected HiddenField szLogging;

        /// <summary>
        /// Reuses the open connection in the field; otherwise closes any stale one and opens a
        /// fresh one. If opening fails, Response.Redirect ends the request, so no query runs.
        /// </summary>
        private System.Data.Odbc.OdbcConnection GetOpenCon()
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
                catch (Exception)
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

        protected void Page_Load(object sender, EventArgs e)
        {
            szHeatId.Value = Request.QueryString["uidht"];
            // A heat id of "0" returns at once, leaving the labels and the table empty.
            if (szHeatId.Value == "0") return;
            string szHeatIdTemp = szHeatId.Value;
            // The result is discarded; input that is not hex digits throws here.
            UInt64.Parse(szHeatIdTemp, System.Globalization.NumberStyles.AllowHexSpecifier);
            // Worked example: ijdg=12 gives judge slot 2, and idnc=0 gives dance 1. With szDances
            // "WTF" (length 3), the mark position is 2*3+1=7, the seventh character of adjmarks.
            int iJudge = int.Parse(Request.QueryString["ijdg"])-10;
            int iDanceNo = int.Parse(Request.QueryString["idnc"])+1;
            iDance.Value = (iDanceNo - 1).ToString();

            // Mark position (judge slot times dance count plus the 1-based dance), dance name,
            // recalls asked for, and the log prefix SheetRecallStore takes: wheatno,jid,'heat','dance'
            System.Data.Odbc.OdbcCommand odbcCommand = new System.Data.Odbc.OdbcCommand("SELECT ((" + iJudge + "*length(szDances))+" + iDanceNo + "), szDances, if(uidheat<0xFFFFFF,uidbase,uidheat), cast(wcRecall as char), cast(wHeatNo as char) FROM dbheat WHERE uidheat=0x" + szHeatIdTemp, GetOpenCon());
            System.Data.Odbc.OdbcDataReader odbcDr;

            odbcDr = odbcCommand.ExecuteReader();
            if (odbcDr.Read())
            {
                iMark.Value = odbcDr.GetValue(0).ToString();
                string szDances = odbcDr.GetString(1);
                // A dance index past the heat's dance list leaves the dance name blank.
                if (iDanceNo <= szDances.Length) danceName.Text = Global.chDanceToStr(szDances[iDanceNo - 1], (UInt32)odbcDr.GetInt64(2));
                cRecall.Text = odbcDr.GetString(3);
                szLogging.Value = odbcDr.GetString(4) + "," + (iJudge + 10) + ",'" + szHeatIdTemp + "','" + iDance.Value + "'";
            }
            odbcDr.Close();
            heatName.Text = Global.GetEventDesc(szHeatIdTemp, true, false);

            // Checked-in couples, ticked when this judge already recalled them in this dance
            odbcCommand.CommandText =
                    "SELECT cast(wcno as char), SUBSTRING(adjmarks," + iMark.Value + ",1)='1' FROM dbentry " +
                    "WHERE uidht=0x" + szHeatIdTemp + " AND fCheckin&0x10=0 AND fCheckin&0x7!=0 ORDER BY wcno";
            odbcDr = odbcCommand.ExecuteReader();

            // Stops the browser selecting text while cells are clicked.
            TblRecall.Attributes.Add("onselectstart", "return(false)");
            while (odbcDr.Read())
            {
                TableRow row = new TableRow();
                TableCell cell = new TableCell();
                cell.ID = "Cpl" + odbcDr.GetString(0);
                cell.Text = odbcDr.GetString(0);
                // The SQL comparison comes back as 1 or 0, and abbr keeps it as the cell's
                // starting state.
                cell.Attributes.Add("abbr", odbcDr.GetInt32(1) == 1 ? "1" : "0");
                cell.Attributes.Add("onclick", "cClk(this)");
                row.Cells.Add(cell);
                TblRecall.Rows.Add(row);
            }
            odbcDr.Close();
        }
    }

}
