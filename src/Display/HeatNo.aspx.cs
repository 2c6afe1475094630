/*
 * Shows the number of the heat flagged with frun bit 0x1000 in dbheat, together with the current
 * time. It uses a connection opened per request by GetOpenCon and closed in Page_Unload.
 */
using System;
using System.Data;
using System.Web;
using System.Web.Profile;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls; 
using System.Web.UI.WebControls.WebParts;

using System.Data.SqlClient;
using System.Data.Odbc;

namespace Onsite_Server.Display
{
    public partial class HeatNo : System.Web.UI.Page
    {
        private OdbcConnection odbcCon;

        /// <summary>
        /// Reuses an open connection, otherwise takes a new one from Global.conEvent; if opening
        /// fails, the browser is sent to the default page.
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
            OdbcCommand odbcCmd = new OdbcCommand("SELECT wheatno FROM dbheat WHERE frun&0x1000 !=0", GetOpenCon());

            try
            {
                // With no flagged heat, ExecuteScalar returns null and ToString throws, so the
                // label shows "--".
                lblheatno.Text = odbcCmd.ExecuteScalar().ToString();
            }
            catch
            {
                lblheatno.Text = "--";
            }
            // Uses a 12-hour clock without an AM/PM marker.
            lblTime.Text = "Time: " + DateTime.Now.ToString("h:mm");
        }
    }
}
