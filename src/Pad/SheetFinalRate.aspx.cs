/*
 * Renders one judge's rating sheet for a heat and dance. It computes which character of adjmarks
 * holds this judge's mark, shows the heat description coloured by flag bits, and pre-checks the
 * radio button (1–9) that matches the stored mark of the first qualifying entry. The hidden fields
 * pass the heat id, the mark position and the 0-based dance to client script. GetOpenCon opens one
 * connection per page lazily, and Page_Unload closes it.
 */
using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;

namespace Onsite_Server.Pad
{  
    public class SheetFinalRate : Page
    {
        private System.Data.Odbc.OdbcConnection odbcCon;
        protected HtmlForm form1;
        protected Table TblFinal;
        protected Label compNo;
        protected Label heatName;
        protected TableRow srow;
        protected RadioButton v1;
        protected RadioButton v2;
        protected RadioButton v3;
        protected RadioButton v4;
        protected RadioButton v5;
        protected RadioButton v6;
        protected RadioButton v7;
        protected RadioButton v8;
        protected RadioButton v9;
        protected HiddenField szHeatId;
        protected HiddenField iMark;
        protected HiddenField iDance;
        protected HiddenField szMovePlc;
        protected HiddenField szLogging;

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
            // "0" means no heat, so the page renders empty with the hidden field left at "0".
            if (szHeatId.Value == "0") return;
            UInt32 fFlags = 0;
            string szHeatIdTemp = szHeatId.Value;
            if (!Skating.IsHexId(szHeatIdTemp)) return;
            // Judge numbers arrive offset by 10, so ijdg 12 becomes judge 2; ijdg 10 is judge 0.
            int iJudge = int.Parse(Request.QueryString["ijdg"])-10;
            // The dance is made 1-based for the mark arithmetic, and iDance keeps the 0-based
            // value.
            int iDanceNo = int.Parse(Request.QueryString["idnc"])+1;

            if (!IsPostBack)
            {
                iDance.Value = (iDanceNo - 1).ToString();

                // Each radio button calls the page script RdoClick with its own value. The
                // handlers are added only on the first load.
                v1.Attributes.Add("onclick", "RdoClick(1)");
                v2.Attributes.Add("onclick", "RdoClick(2)");
                v3.Attributes.Add("onclick", "RdoClick(3)");
                v4.Attributes.Add("onclick", "RdoClick(4)");
                v5.Attributes.Add("onclick", "RdoClick(5)");
                v6.Attributes.Add("onclick", "RdoClick(6)");
                v7.Attributes.Add("onclick", "RdoClick(7)");
                v8.Attributes.Add("onclick", "RdoClick(8)");
                v9.Attributes.Add("onclick", "RdoClick(9)");
            }

            // The mark position is judge × number of dances + 1-based dance. Judge 2 in a 3-dance
            // heat with idnc 1 gives 2×3+2 = 8.
            System.Data.Odbc.OdbcCommand odbcCommand = new System.Data.Odbc.OdbcCommand("SELECT ((" + iJudge + "*length(szDances))+" + iDanceNo + "), uidheat FROM dbheat WHERE uidheat=0x" + szHeatIdTemp, GetOpenCon());
            System.Data.Odbc.OdbcDataReader odbcDr;

            odbcDr = odbcCommand.ExecuteReader();
            if (odbcDr.Read())
            {
                iMark.Value = odbcDr.GetValue(0).ToString();
                // The second column is uidheat, read as 64 bits and cast to UInt32, and it is used
                // as the flag bits below.
                fFlags = (UInt32)odbcDr.GetInt64(1);
            }

            odbcDr.Close();
            // Values above 0xAF000000 are treated as having no flags.
            if (fFlags > 0xAF000000) fFlags = 0;
            // Bit 0x08000000 colours the heat name red; otherwise, bit 0x10000000 colours it blue.
            if ((fFlags & 0x08000000) != 0) heatName.Style.Add("color", "red"); 
            else if ((fFlags & 0x10000000) != 0) heatName.Style.Add("color", "blue"); 
            heatName.Text = Global.GetEventDesc(szHeatIdTemp, true, false);

            odbcCommand.CommandText = 
                    "SELECT cast(wcno as char), cast(SUBSTRING(adjmarks," + iMark.Value + ",1) as UNSIGNED) FROM dbentry " +
                    "WHERE uidht=0x" + szHeatIdTemp + " AND fCheckin&0x10=0 AND fCheckin&0x7!=0 ";
            odbcDr = odbcCommand.ExecuteReader();

            // These handlers stop text selection and dragging inside the table.
            TblFinal.Attributes.Add("onselectstart", "return(false)");
            TblFinal.Attributes.Add("ondragstart", "return(false)");
            if (odbcDr.Read())
            {
                compNo.Text = odbcDr.GetString(0);

                // The mark character is read as an unsigned number. 0 or any value outside 1–9
                // leaves every button unchecked.
                switch (odbcDr.GetInt32(1))
                {
                    case 1:
                        v1.Checked = true;
                        break;
                    case 2:
                        v2.Checked = true;
                        break;
                    case 3:
                        v3.Checked = true;
                        break;
                    case 4:
                        v4.Checked = true;
                        break;
                    case 5:
                        v5.Checked = true;
                        break;
                    case 6:
                        v6.Checked = true;
                        break;
                    case 7:
                        v7.Checked = true;
                        break;
                    case 8:
                        v8.Checked = true;
                        break;
                    case 9:
                        v9.Checked = true;
                        break;
                }
            }
            else
            {
                compNo.Text = "";
                // With no qualifying entry, the rating row is hidden.
                srow.Visible = false;
            }
        }
    }

}
