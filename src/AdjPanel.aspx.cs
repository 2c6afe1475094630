/*
 * Shows the judge panel of one heat and how it differs from the panel of the previous heat that
 * has run. The heat is chosen by a hex id in the query string, and its officials are listed in
 * lstCur. The code then finds the latest run heat ordered before it, leaving out heats of the same
 * nonzero group. If that heat's panel differs, lstXch gets OFF, ON and STAY sections. One ODBC
 * connection is opened lazily, one command object is reused with each reader closed before the
 * next query, and the connection is closed on unload.
 */
using System;
using System.Data;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Data.Odbc;
using System.Text.RegularExpressions;
using PELVITOLib;

namespace Onsite_Server
{
    public partial class AdjPanel : System.Web.UI.Page
    {
        private OdbcConnection odbcCon = null;
        /// <summary>
        /// Returns the shared connection and creates or reopens it when it is missing or not open.
        /// If opening fails, the browser is redirected to the default page.
        /// </summary>
        private OdbcConnection GetOpenCon()
        {
            if (odbcCon == null || odbcCon.State != ConnectionState.Open)
            {
                // A connection that exists but is not open is closed before being replaced.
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
            String szHID = Request.QueryString["hid"];
            // Only hex digits are accepted because the value is appended after 0x as a hex
            // literal, so "1A2f" gives uidheat=0x1A2f. Anything else falls back to 0.
            if (szHID == null || !Regex.IsMatch(szHID, "^[0-9A-Fa-f]+$"))
                szHID = "0";
            OdbcCommand odb = new OdbcCommand("SELECT szJudges, wcurord, uidgroup FROM dbheat WHERE uidheat=0x" + szHID, GetOpenCon());
            OdbcDataReader dr = odb.ExecuteReader();

            // Both lists are rebuilt on every load, and the change label and list stay hidden
            // unless a panel change is found below.
            lstXch.Items.Clear();
            lstCur.Items.Clear();
            lblXch.Visible = lblXch.Visible = false;
            lstXch.Visible = lstXch.Visible = false;

            if (dr.Read())
            {
                String szCur = dr.GetString(0);
                // Spaces are stripped so the list can go directly into IN (...) and be compared as
                // text with the previous heat's list.
                szCur = szCur.Replace(" ", "");

                if (szCur.Length > 0)
                {
                    UInt32 wOrd = (UInt32)dr.GetInt32(1);
                    UInt32 uidgrp = (UInt32)dr.GetInt32(2);
                    // The reader is closed before the same command runs its next query.
                    dr.Close();

                    lstCur.Items.Add(szCur);
                    odb.CommandText = "SELECT cast(concat(loc.wjid,') ',loc.szfirst,' ',loc.szlast,' - ',szFrom) as char) " +
                                        "FROM _pelvito.gdbofficial as glo, dbofficial as loc WHERE wjid IN (" + szCur + ") AND loc.wid=glo.wid " +
                                        "ORDER by loc.wjid";
                    dr = odb.ExecuteReader();

                    while (dr.Read())
                        lstCur.Items.Add(dr.GetString(0));
                    dr.Close();

                    // Takes the run heat with the highest wcurord below this heat's wOrd. When
                    // uidgrp is nonzero, heats in the same group are skipped.
                    odb.CommandText = "SELECT szJudges FROM dbheat WHERE frun>0 AND uidheat>" + 131071u + " AND wcurord<" + wOrd + " ";
                    if (uidgrp != 0)
                        odb.CommandText += "AND uidgroup!=" + uidgrp + " ";

                    odb.CommandText += "ORDER BY wcurord DESC LIMIT 1";
                    dr = odb.ExecuteReader();

                    if (dr.Read())
                    {
                        String szPrev = dr.GetString(0);
                        dr.Close();
                        szPrev = szPrev.Replace(" ", "");

                        // Nothing is shown when the previous panel is empty or textually equal.
                        // "1,2" versus "2,1" counts as a change even though every official would
                        // land under STAY.
                        if (szPrev.Length > 0 && szPrev.CompareTo(szCur) != 0)
                        {
                            lblXch.Visible = lblXch.Visible = true;
                            lstXch.Visible = lstXch.Visible = true;
                            lblXch.ForeColor = System.Drawing.Color.Red;
                            // OFF lists officials in the previous panel but not the current one,
                            // ON the reverse, and STAY those in both. Each header is added only if
                            // its query returned rows.
                            odb.CommandText = "SELECT cast(concat(wjid,') ',szfirst,' ',szlast) as char) FROM dbofficial " +
                                                "WHERE wjid IN (" + szPrev + ") AND wjid NOT IN (" + szCur + ") ORDER by wjid";
                            dr = odb.ExecuteReader();

                            if (dr.HasRows)
                                lstXch.Items.Add("---- OFF ----");

                            while (dr.Read())
                                lstXch.Items.Add(dr.GetString(0));
                            dr.Close();


                            odb.CommandText = "SELECT cast(concat(wjid,') ',szfirst,' ',szlast) as char) FROM dbofficial " +
                                                "WHERE wjid IN (" + szCur + ") AND wjid NOT IN (" + szPrev + ") ORDER by wjid";
                            dr = odb.ExecuteReader();

                            if (dr.HasRows)
                                lstXch.Items.Add("---- ON ----");

                            while (dr.Read())
                                lstXch.Items.Add(dr.GetString(0));
                            dr.Close();

                            odb.CommandText = "SELECT cast(concat(wjid,') ',szfirst,' ',szlast) as char) FROM dbofficial " +
                                                "WHERE wjid IN (" + szPrev + ") AND wjid IN (" + szCur + ") ORDER by wjid";
                            dr = odb.ExecuteReader();

                            if (dr.HasRows)
                                lstXch.Items.Add("---- STAY ----");

                            while (dr.Read())
                                lstXch.Items.Add(dr.GetString(0));
                            dr.Close();
                        }
                    }
                }
            }

            // Minutes since midnight on the server clock, so 14:05 gives 845.
            mnAdj.Value = "" + (DateTime.Now.Hour * 60 + DateTime.Now.Minute);
        }
    }
}
