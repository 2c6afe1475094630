/*
 * Builds an entry-statistics page from an ODBC database: a year drop-down and three groups of
 * filter checkboxes become SQL WHERE fragments, and the resulting counts are written into labels.
 * Page_Load fills the year list on the first request and calls PageRefresh. On later requests the
 * checkbox handlers adjust one side of a group and call PageRefresh again. Every query goes
 * through GetOpenCon, which lazily opens one connection held in odbcCon and switches it to the
 * database named by EventID; Page_Unload closes that connection. EventID must be set in Page_Load
 * before GetOpenCon runs.
 */
using System;
using System.Data;
using System.Linq;
using System.Web;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using System.Data.Odbc;
using System.Text;

namespace Onsite_Server.Reports
{
    public partial class stats : System.Web.UI.Page
	{
        /// <summary>
        /// Shared by every query in one request; created on first use by GetOpenCon and closed in
        /// Page_Unload.
        /// </summary>
        OdbcConnection odbcCon = null;
        /// <summary>
        /// Reuses the connection while it is open, otherwise replaces it with a fresh one from
        /// Global.conBase and selects the event database. A failed Open redirects to the default
        /// page; Response.Redirect with one argument ends the response by default, so callers do
        /// not go on with an unopened connection.
        /// </summary>
        OdbcConnection GetOpenCon()
        {
            if (odbcCon == null || odbcCon.State != System.Data.ConnectionState.Open)
            {
                // A connection that exists but is not open is closed before it is replaced, so its
                // resources are released.
                if (odbcCon != null)
                    odbcCon.Close();
                odbcCon = Global.conBase();
                try
                {
                    odbcCon.Open();
                }
                catch
                {
                    Response.Redirect("../default.aspx");
                }
                // Only a three-character EventID is passed to ChangeDatabase as a database name;
                // anything else, including the empty initial value, redirects instead.
                if (EventID.Length == 3)
                    odbcCon.ChangeDatabase(EventID);
                else
                    Response.Redirect("../default.aspx");
            }
            return odbcCon;
        }
        /// <summary>
        /// Runs at the end of each request so the connection from GetOpenCon does not outlive the
        /// page.
        /// </summary>
        protected void Page_Unload(object sender, EventArgs e)
        {
            if (odbcCon != null)
                odbcCon.Close();
        }

        /// <summary>
        /// Unchecking chkDivision lets the individual division boxes take effect, because
        /// PageRefresh ignores them while chkDivision is checked; the skill and age handlers below
        /// do the same for their groups.
        /// </summary>
        protected void Page_LoadDiv(object sender, EventArgs e)
        {
            chkDivision.Checked = false;
            PageRefresh(sender, e);
        }
        protected void Page_LoadSkl(object sender, EventArgs e)
        {
            chkSkill.Checked = false;
            PageRefresh(sender, e);
        }
        protected void Page_LoadAge(object sender, EventArgs e)
        {
            chkAge.Checked = false;
            PageRefresh(sender, e);
        }

        /// <summary>
        /// Keeps each group's master box and its individual boxes exclusive. When a master box is
        /// checked, its individual boxes are cleared so the page matches PageRefresh, which skips
        /// them in that case. Example: checking chkAge clears Adult, Youth and Open, and the age
        /// filter adds nothing to the query.
        /// </summary>
        protected void Page_LoadCat(object sender, EventArgs e)
        {
            if (chkDivision.Checked)
            {
                chkPro.Checked = false;
                chkAmateur.Checked = false;
                chkTeams.Checked = false;
                chkProAm.Checked = false;
                chkDSS.Checked = false;
                chkGlobal.Checked = false;
                chkStudent.Checked = false;
                chkSolos.Checked = false;
                chkMixed.Checked = false;
            }
            if (chkSkill.Checked)
            {
                chkNewcomer.Checked = false;
                chkBronze.Checked = false;
                chkSilver.Checked = false;
                chkGold.Checked = false;
                chkNovice.Checked = false;
                chkPreChamp.Checked = false;
                chkChamp.Checked = false;
                chkOther.Checked = false;
                chkScholarship.Checked = false;
            }
            if (chkAge.Checked)
            {
                chkAdult.Checked = false;
                chkYouth.Checked = false;
                chkOpen.Checked = false;
            }
            PageRefresh(sender, e);
        }
        
        /// <summary>
        /// Runs up to seven queries on one command object: an unfiltered total, a grouped count
        /// with the filters, and, only for the current year, a sheet sum and four counts from
        /// dbcomp. Each of selq, selq2 and selq3 ends up either empty or a complete ' AND (...)'
        /// clause, so they can be appended after the base WHERE condition in any order.
        /// </summary>
        protected void PageRefresh(object sender, EventArgs e)
        {
            // Live table for the current year; replaced by a per-year table name when a past year
            // is picked.
            string db = "dbentry";
            OdbcCommand odbcCmd = new OdbcCommand("", GetOpenCon());
            OdbcDataReader odbcReader;

            string szYear = "", selq = "", selq2 = "", selq3 = "";
            int Single = 0, Double = 0, Triple = 0, Quad = 0, Quint = 0, Sext = 0, iEn = 0;

            // The 'Current' item has the value "", so db stays dbentry; a past-year value such as
            // 1013 gives db = r1013dbentry.
            szYear = lstSzYear.SelectedValue ?? "";
            if (szYear.Length > 0)
                db = "r" + szYear + "dbentry";
            // Compile the restrictions
            if (!chkDivision.Checked)
            {
                // Each checked division box appends one masked comparison on uidht, joined with
                // OR, so a row matching any checked box is kept. Example: with Pro and Teams
                // checked, selq = ' (uidht&0xE0000000)=0x20000000  OR
                // (uidht&0xE2000000)=0x42000000 '.
                if (chkPro.Checked)
                {
                    if (selq != "")
                        selq += " OR ";
                    selq += " (uidht&0xE0000000)=0x20000000 ";
                }
                if (chkAmateur.Checked)
                {
                    if (selq != "")
                        selq += " OR ";
                    selq += " (uidht&0xE2000000)=0x40000000 ";
                }
                if (chkTeams.Checked)
                {
                    if (selq != "")
                        selq += " OR ";
                    selq += " (uidht&0xE2000000)=0x42000000 ";
                }
                if (chkProAm.Checked)
                {
                    if (selq != "")
                        selq += " OR ";
                    selq += " (uidht&0xE6000000)=0x80000000 ";
                }
                if (chkDSS.Checked)
                {
                    if (selq != "")
                        selq += " OR ";
                    selq += " (uidht&0xE6000000)=0x84000000 ";
                }
                if (chkGlobal.Checked)
                {
                    if (selq != "")
                        selq += " OR ";
                    selq += " (uidht&0xE6000000)=0x86000000 ";
                }
                if (chkStudent.Checked)
                {
                    if (selq != "")
                        selq += " OR ";
                    selq += " (uidht&0xE0000000)=0xA0000000 ";
                }
                if (chkSolos.Checked)
                {
                    if (selq != "")
                        selq += " OR ";
                    // This term holds its own OR. It still combines correctly with the rest of the
                    // group because the whole group is wrapped in one pair of parentheses below.
                    selq += " (uidht&0xE0000000)=0xE0000000 OR (uidht&0xFF >0x80) ";
                }
                if (chkMixed.Checked)
                {
                    if (selq != "")
                        selq += " OR ";
                    selq += " (uidht&0x18000000)!=0 ";
                }
                // The parentheses keep the ORs from binding to the base condition uidht>0xffffff.
                // With no box checked the group adds nothing, and no division filter applies.
                if (selq != "")
                    selq = " AND (" + selq + ") ";

            }
            // Same OR-list pattern as the division group, built into selq2 and skipped while
            // chkSkill is checked.
            if (!chkSkill.Checked)
            {
                if (chkNewcomer.Checked)
                {
                    if (selq2 != "")
                        selq2 += " OR ";
                    selq2 += " (uidht&0xB800)=0x2000 ";
                }
                if (chkBronze.Checked)
                {
                    if (selq2 != "") selq2 += " OR ";
                    selq2 += " (uidht&0xB800)=0x2800 ";
                }
                if (chkSilver.Checked)
                {
                    if (selq2 != "")
                        selq2 += " OR ";
                    selq2 += " (uidht&0xB800)=0x3000 ";
                }
                if (chkGold.Checked)
                {
                    if (selq2 != "")
                        selq2 += " OR ";
                    selq2 += " (uidht&0xB800)=0x3800 ";
                }
                if (chkNovice.Checked)
                {
                    if (selq2 != "")
                        selq2 += " OR ";
                    selq2 += " (uidht&0xFE00)=0x8000 ";
                }
                if (chkPreChamp.Checked)
                {
                    if (selq2 != "")
                        selq2 += " OR ";
                    selq2 += " (uidht&0xBE00)=0x8200 ";
                }
                if (chkChamp.Checked)
                {
                    if (selq2 != "")
                        selq2 += " OR ";
                    selq2 += " (uidht&0xB400)=0x8400 ";
                }
                if (chkOther.Checked)
                {
                    if (selq2 != "")
                        selq2 += " OR ";
                    selq2 += " (uidht&0xB800)=0x8800 ";
                }
                if (chkScholarship.Checked)
                {
                    if (selq2 != "")
                        selq2 += " OR ";
                    selq2 += " (uidht&0x4000)!=0 ";
                }
                if (selq2 != "")
                    selq2 = " AND (" + selq2 + ") ";
            }
            // Adult and Youth each keep rows with their own bit set. Open keeps rows where both of
            // those bits, 0x400000 and 0x200000, are clear. Together these two bits make up
            // 0x600000.
            if (!chkAge.Checked)
            {
                if (chkAdult.Checked)
                {
                    if (selq3 != "")
                        selq3 += " OR ";
                    selq3 += " (uidht&0x400000)!=0 ";
                }
                if (chkYouth.Checked)
                {
                    if (selq3 != "")
                        selq3 += " OR ";
                    selq3 += " (uidht&0x200000)!=0 ";
                }
                if (chkOpen.Checked)
                {
                    if (selq3 != "")
                        selq3 += " OR ";
                    selq3 += " (uidht&0x600000)=0 ";
                }
                if (selq3 != "")
                    selq3 = " AND (" + selq3 + ") ";
            }
            //Get Total Count
            odbcCmd.CommandText = "SELECT count(uidht), count(distinct uidht), count(distinct lidlead)+ count(distinct lidfollow) FROM " + db + " WHERE uidht>" + 0xffffff + "" ?? "";

            // The totals ignore the filters and count entries, distinct uidht values, and distinct
            // leads plus distinct follows above 0xffffff. Because the two distinct counts are
            // added, leads {1,2} and follows {2,3} give 4 even though there are three people.
            odbcReader = odbcCmd.ExecuteReader(CommandBehavior.SingleRow);
            // The aggregate returns one row. If no row is read, the three labels are left
            // unchanged.
            if (odbcReader.Read())
            {
                lblcEntries.Text = "" + odbcReader.GetInt32(0);
                lblcEvent.Text = "" + odbcReader.GetInt32(1);
                lblcComp.Text = "" + odbcReader.GetInt32(2);
            }
            odbcReader.Close();
            // Now go find out stats
            odbcCmd.CommandText = "SELECT DISTINCT uidht, COUNT(uidht) FROM " + db + " WHERE uidht>" + 0xffffff + " " + selq + selq2 + selq3 + " GROUP BY uidht";
            odbcReader = odbcCmd.ExecuteReader();
            // Turns the per-uidht counts into cumulative buckets: each counter counts uidht values
            // with at least that many entries. Example: counts 1, 3 and 6 give Single=3, Double=2,
            // Triple=2, Quad=1, Quint=1, Sext=1 and iEn=10.
            while (odbcReader.Read())
            {
                int num = odbcReader.GetInt32(1);
                if (num > 5)
                    Sext++;
                if (num > 4)
                    Quint++;
                if (num > 3)
                    Quad++;
                if (num > 2)
                    Triple++;
                if (num > 1)
                    Double++;
                if (num > 0)
                    Single++;
                iEn += num;
            }
            odbcReader.Close();
            lblcTotal.Text = "" + iEn;
            lblcFirst.Text = "" + Single;
            lblcSecond.Text = "" + Double;
            lblcThird.Text = "" + Triple;
            lblcFourth.Text = "" + Quad;
            lblcFifth.Text = "" + Quint;
            lblcSixth.Text = "" + Sext;
            // The sheet and amateur figures read dbheat, dbentry and dbcomp with no year prefix,
            // so they are computed only for the current year; for past years those labels are left
            // unchanged.
            if (szYear.Length == 0)
            {
                int iAmS = 0;
                int iAmU = 0;
                // Sums floor((length(szjudges)+3)/5) * length(szdances) * (iround+1) over heats
                // with fRun>0 and uidheat above 0xffff. Example: a 9-character szjudges gives
                // floor(12/5)=2, and with a 3-character szdances and iround 1 that heat adds
                // 2*3*2=12.
                odbcCmd.CommandText = "SELECT sum(floor((length(szjudges)+3)/5)*(length(szdances)*(iround+1))) FROM dbheat where fRun>0 AND uidheat >"+0xffff+"";
                lblcSheet.Text = odbcCmd.ExecuteScalar().ToString();
                // iAmU adds distinct follows and distinct leads from chtype 'A' rows, with no page
                // filters. A person who appears as both lead and follow is counted twice.
                odbcCmd.CommandText = "Select count(distinct lidfollow) from dbentry, dbcomp WHERE lidno=lidfollow and chtype='A' AND uidht&0x80000000!=0 AND uidht<0xE0000000";
                odbcReader = odbcCmd.ExecuteReader(CommandBehavior.SingleRow);
                if (odbcReader.Read())
                {
                    iAmU = odbcReader.GetInt32(0);
                }
                odbcReader.Close();
                odbcCmd.CommandText = "Select count(distinct lidlead) from dbentry, dbcomp WHERE lidno=lidlead and chtype='A' AND uidht&0x80000000!=0 AND uidht<0xE0000000";
                odbcReader = odbcCmd.ExecuteReader(CommandBehavior.SingleRow);
                if (odbcReader.Read())
                {
                    iAmU += odbcReader.GetInt32(0);
                }
                odbcReader.Close();
                // iAmS repeats the count with the uidht>0xffffff base and the three filter
                // clauses, so it follows the checkbox selection while lblcAmTot does not.
                odbcCmd.CommandText = "SELECT count(distinct lidfollow) FROM dbentry, dbcomp WHERE  lidno=lidfollow and chtype='A' AND uidht>" + 0xffffff + "" + selq + selq2 + selq3 + "";
                odbcReader = odbcCmd.ExecuteReader(CommandBehavior.SingleRow);
                if (odbcReader.Read())
                {
                    iAmS = odbcReader.GetInt32(0);
                }
                odbcReader.Close();

                odbcCmd.CommandText = "SELECT count(distinct lidlead) FROM dbentry, dbcomp WHERE  lidno=lidlead and chtype='A' AND uidht>" + 0xffffff + "" + selq + selq2 + selq3 + "";
                odbcReader = odbcCmd.ExecuteReader(CommandBehavior.SingleRow);
                if (odbcReader.Read())
                {
                    iAmS += odbcReader.GetInt32(0);
                }
                odbcReader.Close();
                lblcAmTot.Text = "" + iAmU;
                lblcAmSel.Text = "" + iAmS;
            }
            odbcReader.Close();
        }

        /// <summary>
        /// Empty until Page_Load runs. While it is empty, GetOpenCon redirects instead of choosing
        /// a database.
        /// </summary>
        String EventID = "";
        protected void Page_Load(object sender, EventArgs e)
        {
            EventID = Global.szEvt();

            // The year list and the first refresh happen only on the first request. On postbacks
            // the handlers above each call PageRefresh themselves.
            if (!this.Page.IsPostBack)
            {
                lstSzYear.Items.Clear();
                lstSzYear.Items.Add("Current");
                // The empty value marks the live tables for PageRefresh.
                lstSzYear.Items[0].Value = "";

                OdbcCommand odbcCmd = new OdbcCommand("", GetOpenCon());

                // Lists archived dates recorded for this event with version above 2. ODBC binds ?
                // parameters by position, so the @dbbase name only labels the value.
                odbcCmd.CommandText = "SELECT iddate FROM _results._dinfo WHERE dbbase=? and version>2";
                odbcCmd.Parameters.AddWithValue("@dbbase", EventID);

                // With no archived rows, or if the query fails, only 'Current' is selected and the
                // page shows the live tables.
                try
                {
                    OdbcDataReader odbcReader = odbcCmd.ExecuteReader();
                    if (odbcReader.HasRows)
                    {
                        while (odbcReader.Read())
                        {
                            // The displayed text gets a period after two characters and a '20'
                            // prefix, while the item value stays the raw iddate. Example: 1013
                            // shows as 2010.13 with value 1013.
                            String year = odbcReader.GetString(0); //add the period in: 1013 -> 10.13
                            if (year.Length > 2)
                                year = year.Insert(2, ".");

                            // The index is taken before Add so the value can be set on the new
                            // item.
                            int itm = lstSzYear.Items.Count;
                            lstSzYear.Items.Add("20" + year);
                            lstSzYear.Items[itm].Value = odbcReader.GetString(0);
                        }
                    }
                    else
                        lstSzYear.Items[0].Selected = true;
                    odbcReader.Close();
                }
                catch
                {
                    lstSzYear.Items[0].Selected = true;
                }

                // Fills every label on the first request.
                PageRefresh(sender, e);
            }

        }
	}
}
