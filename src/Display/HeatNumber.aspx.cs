/*
 * Shows the heat number of the dbheat row whose frun has bit 0x1000 set, and sizes the number cell
 * from the browser height posted in the docHeight hidden field, leaving room for either an image
 * logo or a text title.
 */
using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Data.Odbc;

namespace Onsite_Server.Display
{
    public partial class HeatNumber : System.Web.UI.Page
    {
        OdbcConnection odbcCon;
        /// <summary>
        /// Reuses the page's connection while it is open; otherwise closes it, builds a new one and
        /// opens it, redirecting to ../default.aspx if opening fails.
        /// </summary>
        private OdbcConnection GetOpenCon()
        {
            if (odbcCon == null || odbcCon.State != System.Data.ConnectionState.Open)
            {
                if (odbcCon != null)
                    odbcCon.Close();

                odbcCon = Global.conEvent();
                try{ odbcCon.Open(); }
                catch {Response.Redirect("../default.aspx");}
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
            // The cell height is the posted height, raised to at least 600, minus the logo row.
            // For example, 800 gives 725 with the 50px text title or 625 with the 150px image.
            int nDocHt = int.Parse(docHeight.Value);

            if(nDocHt < 600)
                nDocHt =600;
            if(!System.IO.File.Exists(@"c:\inetpub\wwwroot\display\CurrentLogo.jpg"))
            {
                logo.Text = Global.szTitl();
                logo.Style.Add("Height", "50px");
                lblheatno.Height = Unit.Pixel(nDocHt - 75);

            }
            else
            {
                logo.Style.Add("Height", "150px");
                lblheatno.Height = Unit.Pixel(nDocHt - 175);

            }
            // ExecuteScalar returns null when no row matches, so ToString throws and the cell
            // shows "--".
            OdbcCommand cmd = new OdbcCommand("SELECT wheatno FROM dbheat WHERE frun&0x1000 !=0", GetOpenCon());
            try {  lblheatno.Text = cmd.ExecuteScalar().ToString(); }
            catch { lblheatno.Text = "--"; }
        }
    }
}
