/*
 * Checks whether the lead and follow ids from the lidLead and lidFollow cookies may be added to
 * the heat named by the szItem query string. Page_Load reads that heat's row and, when
 * Global.fLock() returns true, rejects heats that are unscheduled, under way or full. It then
 * looks for either person already entered in the heat or its group. GetOpenCon opens the shared
 * connection on demand and Page_Unload closes it, while lblErr and divWarn show the result.
 */
using System;
using System.Data;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Data.Odbc;

namespace Onsite_Server
{
    namespace Registration
    {
        public partial class EntryCheck : System.Web.UI.Page
        {
            private OdbcConnection odbcCon;
            /// <summary>
            /// Reuses the page's connection while it is open; otherwise closes any stale one,
            /// builds a new one from Global.conEvent() and opens it, redirecting to ../default.aspx
            /// if opening throws.
            /// </summary>
            protected OdbcConnection GetOpenCon()
            {
                if( odbcCon == null || odbcCon.State != System.Data.ConnectionState.Open )
                {
                    if( odbcCon != null ) odbcCon.Close();
                    odbcCon = Global.conEvent();       // DB connect on the fly
                    try {
                        odbcCon.Open();
                    } catch
                    {
                        Response.Redirect("../default.aspx");
                    }
                }
                return odbcCon;
            }
            protected void Page_Unload( object sender, EventArgs e )
            {
                if( odbcCon != null ) odbcCon.Close();
            }
            protected void Page_Load(object sender, EventArgs e)
            {
                // Reset on every request, so an unknown heat leaves hid empty and missing cookies
                // leave both ids at "0".
                hid.Value = "";
                lidl.Value = "0"; lidf.Value = "0";
                lblErr.Text = "";
                if( Request.Cookies["lidLead"] != null )
                    lidl.Value = Request.Cookies["lidLead"].Value;
                if( Request.Cookies["lidFollow"] != null )
                    lidf.Value = Request.Cookies["lidFollow"].Value;
                Response.Cookies["PELVITOStyleSel"].Value = null;
                Global.SetCCouples("");              // default keep qualifing going

                OdbcCommand cmd = new OdbcCommand("", GetOpenCon());
                cmd.CommandText = "SELECT frun, iround, wccouples, uidgroup FROM dbheat WHERE uidheat=?";
                cmd.Parameters.AddWithValue("@heat", Request.QueryString["szItem"]);
                OdbcDataReader rs = cmd.ExecuteReader(CommandBehavior.SingleRow);  // rowbyrow if oops
                if( rs.Read() )
                {
                    hid.Value = Request.QueryString["szItem"];
                    int nRun = rs.GetInt32(0);
                    int iround = rs.GetInt32(1);
                    int nEntries = rs.GetInt32(2);
                    int uidGrp = rs.GetInt32(3);
                    // A grouped heat widens the duplicate search to every heat sharing its
                    // uidgroup, with the id written into the SQL so no parameter is bound; an
                    // ungrouped heat binds its id to the ? instead.
                    String szWhere = uidGrp > 0 ? "uidht IN (SELECT uidheat FROM dbheat WHERE uidgroup=" + uidGrp + ")" : "uidht=?";
                    String szWhereArg = uidGrp > 0 ? null : hid.Value;
                    rs.Close();
                    cmd.Parameters.Clear();
                    // The status and capacity checks run only when Global.fLock() returns true;
                    // the duplicate check below runs either way.
                    if( Global.fLock() )
                    {
                        if( nRun == 0 )
                        {
                            lblErr.Text = "Event is not scheduled  - check with Chairman before Adding";
                        }
                        else if( nRun > 1 )
                        {
                            lblErr.Text = "*Event is finished or in progress - DO NOT ADD.";
                        }
                        else if( nEntries >= 7 * (int) Math.Pow(2.0, iround) )
                        {
                            // Capacity is 7 × 2^iround: with iround 2 the limit is 28, so 27
                            // existing entries pass and 28 trigger this message.
                            lblErr.Text = "First round FULL ("+ nEntries + ") - check with Chairman before Adding";
                        }
                        else if( uidGrp > 0 )
                        {
                            cmd.CommandText = "SELECT count(*) FROM dbentry WHERE uidgp=" + uidGrp;
                            nEntries = Int32.Parse(cmd.ExecuteScalar().ToString());
                            cmd.CommandText = "SELECT count(*) FROM dbheat WHERE uidgroup=" + uidGrp;
                            int Heats = Int32.Parse(cmd.ExecuteScalar().ToString());
                            // Each entry counts twice and each heat once: 8 entries in 6 heats
                            // give 22 and are reported full, while 8 in 5 give 21 and pass.
                            if( nEntries*2 + Heats >= 22 )
                                lblErr.Text = "Grouped Heats Full ("+nEntries+" in "+Heats+")- check with Chairman before Adding";
                            // The duplicate search then matches the entries' own group column;
                            // this runs even after a full message, but the search is skipped in
                            // that case.
                            szWhere = "uidgp=" + uidGrp;
                            szWhereArg = null;
                        }
                    }
                    if( lblErr.Text.Length == 0 )
                    {  // see if competitors are already entered in a heat or group
                        // Both placeholders take the same id, so a person is found whether entered
                        // as lead or follow; the follow is checked only if the lead is clear.
                        cmd.CommandText = "SELECT count(*) FROM dbentry WHERE " + szWhere + " AND (lidlead=? OR lidfollow=?)";
                        cmd.Parameters.Clear();
                        if( szWhereArg != null ) cmd.Parameters.AddWithValue("@ht", szWhereArg);
                        cmd.Parameters.AddWithValue("@lid1", lidl.Value);
                        cmd.Parameters.AddWithValue("@lid2", lidl.Value);
                        if( Int32.Parse(cmd.ExecuteScalar().ToString()) != 0 )
                        {
                            lblErr.Text = "*Lead is already entered in heat or group";
                        }
                        else
                        {
                            cmd.CommandText = "SELECT count(*) FROM dbentry WHERE " + szWhere + " AND (lidlead=? OR lidfollow=?)";
                            cmd.Parameters.Clear();
                            if( szWhereArg != null ) cmd.Parameters.AddWithValue("@ht", szWhereArg);
                            cmd.Parameters.AddWithValue("@lid1", lidf.Value);
                            cmd.Parameters.AddWithValue("@lid2", lidf.Value);
                            if( Int32.Parse(cmd.ExecuteScalar().ToString()) != 0 )
                            {
                                lblErr.Text = "*Follow is already entered in heat or group";
                            }
                        }
                    }
                    if( lblErr.Text.Length == 0 )
                    {
                        divWarn.Visible = false;
                    }
                    else
                    {
                        // The two ids are appended to any message; divWarn stays hidden only when
                        // no message was set.
                        lblErr.Text += " " + lidl.Value + " " + lidf.Value;
                    }
                }
            }
        }
    }
}
