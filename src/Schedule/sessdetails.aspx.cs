/*
 * Shows and edits the notes and start time of the dbheat row given by the Ses query value. On
 * first load it reads the notes and ltime, then turns the stored seconds into 12-hour dropdown
 * choices. SaveSession writes them back and stores the sum of the three dropdown values as ltime.
 * The row id is kept between postbacks in the hidden wCurSes field. The connection is opened
 * lazily and closed at unload.
 */
using System;
using System.Data;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Data.Odbc;

namespace Onsite_Server.Schedule
{
    public partial class SessionDetails : System.Web.UI.Page
    {
        private OdbcConnection odbcCon;

        private OdbcConnection GetOpenCon()
        {
            if (odbcCon == null || (odbcCon.State != System.Data.ConnectionState.Open))
            {
                if( odbcCon != null ) odbcCon.Close();
                odbcCon = Onsite_Server.Global.conEvent();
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
            if (odbcCon != null) odbcCon.Close();
        }

        protected void Page_Load(object sender, EventArgs e)
        {
            // Filling the controls only on first load keeps the user's posted choices intact for
            // SaveSession.
            if (!IsPostBack)
            {
                wCurSes.Value = Request.QueryString["Ses"];
                OdbcCommand cmd = GetOpenCon().CreateCommand();
                cmd.CommandText = ("SELECT szNotes, "
                    + " HOUR(SEC_TO_TIME(ltime)), MINUTE(SEC_TO_TIME(ltime))"
                    + " FROM dbheat WHERE uidheat=?");
                cmd.Parameters.AddWithValue("uidheat", wCurSes.Value ?? "");
                OdbcDataReader rdr = cmd.ExecuteReader(CommandBehavior.SingleRow);
                if (rdr.Read())
                {
                    txtNotes.Text = rdr.GetString(0);
                    int hr = (int)rdr.GetInt64(1);
                    // Minutes become a quarter-hour index by integer division, so 47 gives 47/15 =
                    // 3. Floor has nothing left to round.
                    int ns = (int)Math.Floor((double)(rdr.GetInt64(2) / 15));
                    int ap = 0;
                    // Converts from 24-hour to 12-hour time. Hour 13 becomes 1 with PM (ap 1), and
                    // hour 0 becomes 12 with AM.
                    if (hr > 11)
                    {
                        hr -= 12;
                        ap = 1;
                    }
                    if (hr == 0)
                    {
                        hr = 12;
                    }
                    // Hours 1 to 12 map to indexes 0 to 11.
                    SelHour.SelectedIndex = hr - 1;
                    SelMin.SelectedIndex = ns;
                    SelAP.SelectedIndex = ap;
                }
                rdr.Close();
            }
        }

        protected void SaveSession(Object sender, EventArgs e)
        {
            OdbcCommand cmd = GetOpenCon().CreateCommand();
            cmd.CommandText = "UPDATE dbheat SET ";
            cmd.CommandText += "szNotes=?, ";
            // The sum of the three selected values is stored as ltime, which the load path reads
            // back as seconds.
            cmd.CommandText += "ltime=(" + SelHour.SelectedValue + "+" + SelMin.SelectedValue + "+" + SelAP.SelectedValue + ") ";
            cmd.CommandText += "WHERE uidheat=?";
            // Apostrophes are removed from the notes before they are stored.
            cmd.Parameters.AddWithValue("szNotes", txtNotes.Text.Replace("'",""));
            cmd.Parameters.AddWithValue("uidheat", wCurSes.Value ?? "");
 
            Onsite_Server.Global.ExecuteNonQuery(cmd);

            wCurSes.Value = "X";
       }
   }
}
