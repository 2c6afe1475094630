/*
 * Runs a quick-add dialog that enters a couple into the heat named by "hid". Page_Load looks up a
 * lead by the typed competitor number and stores its id in view state. It then lists every partner
 * that lead has been entered with, plus a "New Partner" item with value 0. AddEntry writes the
 * dbentry row, first creating a placeholder follow when 0 is chosen. ForceAddEntry is offered only
 * when the number is not found and the fMaster query value is present. It creates placeholder lead
 * and follow rows and then the entry. Both handlers report through szWarning, which starts at "-1"
 * and collects failure text.
 */
using System;
using System.Data;
using System.Text.RegularExpressions;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Data.Odbc;

namespace Onsite_Server.Common
{
    public partial class KwikAdd : System.Web.UI.Page
    {
        /// <summary>
        /// Is set to true on any request whose query string carries fMaster. It decides whether the
        /// forced-add button is offered.
        /// </summary>
        private bool m_fMaster = false;
        private OdbcConnection odbcCon = null;
        /// <summary>
        /// Reuses the page connection while it is open and otherwise opens a new one. If the open
        /// fails, it redirects to the start page.
        /// </summary>
        private OdbcConnection GetOpenCon()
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
                catch
                {
                    Response.Redirect("../default.aspx");
                }
            }
            return odbcCon;
        }

        /// <summary>
        /// Makes a quoted SQL literal by doubling backslashes and single quotes. Null becomes ''.
        /// </summary>
        private static string SqlStr(string sz)
        {
            return "'" + (sz ?? "").Replace("\\", "\\\\").Replace("'", "''") + "'";
        }

        /// <summary>
        /// Removes every non-hex character so the result can follow a 0x prefix.
        /// </summary>
        private static string SqlHex(string sz)
        {
            return Regex.Replace(sz ?? "", "[^0-9A-Fa-f]", "");
        }

        protected void Page_Unload( object sender, EventArgs e )
        {
            if( odbcCon != null )
            {
                odbcCon.Close();
            }
        }


        protected void Page_Load(object sender, EventArgs e)
        {
            GetOpenCon();

            // The description is HTML-encoded before it is placed in the label.
            lblTitle.Text = HttpUtility.HtmlEncode(Request.QueryString["desc"]);
            szHeatId.Value = Request.QueryString["hid"];
            szWarning.Value = "";
            // set the master add flag no matter what, so that open-events in not created accidentall,y
            // if a master add has been requested for this event in the master event
            m_fMaster = m_fMaster || (Request.QueryString["fMaster"] != null);

            // clear the visibility of the additional controls so that they will need to show and involk this routine
            if (lstFollow.SelectedIndex > 0)
            {
                // Page_Load runs before button handlers on a postback. While a partner past the
                // first item is selected, the page only shows btnAdd and returns, so the list and
                // the stored lead stay as they were for the add.
                btnAdd.Visible = true;
                return;
            }
            else
                btnAdd.Visible = btnFAdd.Visible = false;

            int CompNo = 0;
            try
            {
                // An empty or non-numeric box ends the request with a warning.
                CompNo = int.Parse(editCompNo.Text);
            }
            catch
            {
                szWarning.Value = editCompNo.Text + " is not a valid competitor number";
                return;
            }

            // Zero or a negative number only returns focus to the box.
            if (CompNo > 0)
            {
                OdbcCommand oc = new OdbcCommand("SELECT lidno, concat(szfirst,' ',szlast) " +
                    "FROM dbcomp WHERE wcompno=" + int.Parse("0" + editCompNo.Text), odbcCon);
                OdbcDataReader oR = oc.ExecuteReader(CommandBehavior.SingleRow);
                lstFollow.Items.Clear();
                if (oR.Read())
                {
                    // Stores the lead id through the view-state property, so later postbacks can
                    // use it.
                    lidlead = oR.GetInt32(0);
                    lblLead.Text = oR.GetString(1);
                    lblLead.Visible = lblA.Visible = true;
                    oR.Close();
                    // Collects each distinct partner ever entered with this lead, shown by name
                    // with the follow id as the value.
                    oc.CommandText = "SELECT DISTINCT  concat(szfirst,' ',szlast), lidfollow FROM dbentry,dbcomp WHERE lidlead=" + lidlead + " AND lidfollow=lidno";
                    oR = oc.ExecuteReader();
                    while (oR.Read())
                    {
                        lstFollow.Items.Add(new ListItem(oR.GetString(0), oR.GetString(1)));
                    }
                    // Value "0" tells AddEntry to create a new follow.
                    lstFollow.Items.Add(new ListItem("New Partner for " + lblLead.Text, "0"));
                    lstFollow.Visible = lblB.Visible = btnAdd.Visible = true;
                }
                else
                {
                    szWarning.Value = "Competitor number " + editCompNo.Text + " not found";
                    // When the number is unknown, the forced add is offered only in master mode.
                    if (m_fMaster) btnFAdd.Visible = true;
                }
                oR.Close();
            }
            else
            {
                editCompNo.Focus();
            }
        }

        /// <summary>
        /// Adds the selected partner with the stored lead to the heat. The lead's lcown is copied
        /// to any new follow and to the entry's leown.
        /// </summary>
        protected void AddEntry( object sender, EventArgs e )
        {
            szWarning.Value = "-1";
            long lidFollow = int.Parse(lstFollow.SelectedValue);
            OdbcCommand cmd = new OdbcCommand("SELECT lcown FROM dbcomp WHERE lidno="+lidlead, odbcCon);
            int lcOwn = int.Parse(cmd.ExecuteScalar().ToString());
            if (lidFollow == 0)
            {
                try
                {
                    // Takes the next id in the 90000001–99999999 band. With no rows in the band,
                    // it starts at 90000001. For example, a maximum of 90000005 gives 90000006.
                    cmd.CommandText = "SELECT cast(MAX(lidno + 1) as char) FROM dbcomp WHERE lidno>90000000 and lidno<100000000";
                    lidFollow = 90000001;
                    OdbcDataReader dr = cmd.ExecuteReader();
                    if (dr.Read() && !dr.IsDBNull(0))
                    {
                        lidFollow = long.Parse(dr.GetString(0));
                    }
                    dr.Close();
                    // The placeholder follow takes the typed competitor number as its first name
                    // and 'zNew_Follow' as its last name.
                    cmd.CommandText = "INSERT INTO dbcomp (szfirst, szlast, lcown, lidno ) VALUES (" + SqlStr(editCompNo.Text) + ",'zNew_Follow'," + lcOwn + "," + lidFollow + ")";
                    Global.ExecuteNonQuery(cmd);
                }
                catch
                {
                    szWarning.Value += "Addition not accepted, Unable to create new Follow.\n\n";
                    return;
                }
            }
            // Returns "fee,group" as one string, using uidheat when uidgroup is 0. For example, a
            // fee of 25 and uidgroup 0 on heat 300 give "25,300". This string is appended as the
            // last two VALUES.
            cmd.CommandText = "SELECT cast(concat(wfees,',',IF(uidgroup=0,uidheat,uidgroup)) as char) FROM dbheat WHERE uidheat=0x" + SqlHex(szHeatId.Value);

            // INSERT IGNORE skips a row whose key already exists instead of raising a duplicate
            // error.
            string szCmd = "INSERT IGNORE INTO dbentry (fcheckin, uidht, wcno, leown, lidlead, lidfollow, weventFee, uidgp) ";
            szCmd += "VALUES (7,0x" + SqlHex(szHeatId.Value)+ "," + SqlStr(editCompNo.Text) + "," + lcOwn + "," + lidlead + "," + lidFollow + ",";
            szCmd += cmd.ExecuteScalar().ToString()+ ")";
            try
            {
                cmd.CommandText = szCmd;
                Global.ExecuteNonQuery(cmd);
            }
            catch
            {
                    szWarning.Value += "Addition not accepted, Perhaps one is already entered in the selected event.\n\n";
            }
        }

        // this is kept in view state so that as long as the form stays open,
        // you can keek on changeing Follows wothout changeing Leads
        int lidlead
        {
            // Returns 0 until a lead has been looked up in this form.
            get { object o = ViewState["lidlead"]; return o == null ? 0 : (int)o; }
            set { ViewState["lidlead"] = value; }
        }

        /// <summary>
        /// Creates a placeholder lead and a placeholder follow, then enters them into the heat.
        /// Both names use the typed number, and lcown stays 0 for the rows and the entry.
        /// </summary>
        protected void ForceAddEntry(object sender, EventArgs e)
        {
            szWarning.Value = "-1";
            int lidFollow = 0;

            OdbcCommand cmd = new OdbcCommand("", odbcCon);
            int lcown = 0;
            try
            {
                // Ids come from below 90000000, so they stay apart from the placeholder follows
                // made by AddEntry.
                cmd.CommandText = "SELECT cast(MAX(lidno + 1) as char) FROM dbcomp WHERE lidno<90000000";
                lidlead = 80000000; // we need atleast one initial entry in the dB to repond to the query
                OdbcDataReader dr = cmd.ExecuteReader();
                if (dr.Read() && !dr.IsDBNull(0))
                {
                    lidlead = int.Parse(dr.GetString(0));
                }
                dr.Close();
                // Only the lead row gets wcompno, so a later lookup of the typed number finds this
                // lead.
                cmd.CommandText = "INSERT INTO dbcomp (szfirst, szlast, lcown, lidno, wcompno ) VALUES (" + SqlStr(editCompNo.Text) + ",'zUnknown_Lead'," + lcown + "," + lidlead + "," + SqlStr(editCompNo.Text) + ")";
                Global.ExecuteNonQuery(cmd);
            }
            catch
            {
                szWarning.Value += "Addition not accepted, Unable to create new Lead.\n\n";
                return;
            }
            try
            {
                // The same query now sees the lead just inserted, so the follow gets the next id.
                // For example, a maximum of 1234 gives lead 1235 and follow 1236.
                cmd.CommandText = "SELECT cast(MAX(lidno + 1) as char) FROM dbcomp WHERE lidno<90000000";
                lidFollow = 80000000;
                OdbcDataReader dr = cmd.ExecuteReader();
                if (dr.Read() && !dr.IsDBNull(0))
                {
                    lidFollow = int.Parse(dr.GetString(0));
                }
                dr.Close();
                cmd.CommandText = "INSERT INTO dbcomp (szfirst, szlast, lcown, lidno ) VALUES (" + SqlStr(editCompNo.Text) + ",'zUnknown_Follow'," + lcown + "," + lidFollow + ")";
                Global.ExecuteNonQuery(cmd);
            }
            catch
            {
                szWarning.Value += "Addition not accepted, Unable to create new Follow.\n\n";
                return;
            }
            // Builds the same fee and group values as AddEntry.
            cmd.CommandText = "SELECT cast(concat(wfees,',',IF(uidgroup=0,uidheat,uidgroup)) as char) FROM dbheat WHERE uidheat=0x" + SqlHex(szHeatId.Value);

            string szCmd = "INSERT IGNORE INTO dbentry (fcheckin, uidht, wcno, leown, lidlead, lidfollow, weventFee, uidgp) ";
            szCmd += "VALUES (7,0x" + SqlHex(szHeatId.Value)+ "," + SqlStr(editCompNo.Text) + "," + lcown + "," + lidlead + "," + lidFollow + ",";
            szCmd += cmd.ExecuteScalar().ToString()+ ")";
            try
            {
                cmd.CommandText = szCmd;
                Global.ExecuteNonQuery(cmd);
            }
            catch
            {
                szWarning.Value += "Addition not accepted, Perhaps one is already entered in the selected event.\n\n";
            }
        }
    }
}
