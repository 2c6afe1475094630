/*
 * Builds, on the first request only, a pipe-delimited list of heats related to the heat named in
 * the query string, and stores it in the szHeats hidden field with the page's own heat removed.
 * Without fOpen, it lists every heat in session szSes in which any lead or follow of this heat is
 * entered. With fOpen, it lists running heats in that session whose id ends in the same byte and
 * that share no dancer with this heat, giving grouped heats by group number, and szOpen is set to
 * 1. All queries run on one connection, which GetOpenCon opens and Page_Unload closes.
 */
using System;
using System.Data;
using System.Data.Odbc;
using System.Text.RegularExpressions;
using System.Web;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;

namespace Onsite_Server.Common
{
    public partial class EntryDup : System.Web.UI.Page
    {
        /// <summary>
        /// Shared by GetOpenCon, Page_Load and Page_Unload, and null until GetOpenCon first runs.
        /// </summary>
        OdbcConnection odbcCon;
        /// <summary>
        /// Returns the page's connection, replacing it with a fresh one from Global.conEvent when
        /// it is missing or not open. If opening fails, Response.Redirect to the start page ends
        /// the request, so callers only go on with an open connection.
        /// </summary>
        protected OdbcConnection GetOpenCon()
        {
            // If odbcCon is not open, close it and open a new one.
            if (odbcCon == null || odbcCon.State != ConnectionState.Open)
            {
                if (odbcCon != null) odbcCon.Close();
                odbcCon = Global.conEvent();
                try { odbcCon.Open(); }
                catch { Response.Redirect("../default.aspx"); }
            }
            return odbcCon;
        }

        /// <summary>
        /// Closes the connection at the end of every request, whether or not it is a postback.
        /// </summary>
        protected void Page_Unload(object sender, EventArgs e)
        {
            if (odbcCon != null) odbcCon.Close();
        }

        protected void Page_Load(object sender, EventArgs e)
        {
            GetOpenCon();
            if (IsPostBack == false)
            {
                OdbcCommand odbcRounds = new OdbcCommand("", odbcCon);
                OdbcDataReader rdr;
                // Seeded with 0 so the IN lists built below are never empty, even when the heat
                // has no entries.
                string szCheck = "0";
                string szHeatId = this.Request.QueryString["szHid"];
                // Both query values are placed directly into the SQL text below, so anything other
                // than hex digits for szHid or decimal digits for szSes stops the page with
                // nothing filled in.
                if (szHeatId == null || !Regex.IsMatch(szHeatId, "^[0-9A-Fa-f]+$")
                    || !Regex.IsMatch(Request.QueryString["szSes"] ?? "", "^[0-9]+$")) return;
                
                if (Request.QueryString["fOpen"] != null)
                {
                    // Each entry adds its lead and follow ids, so entries (5,6) and (7,8) make
                    // szCheck 0,5,6,7,8.
                    odbcRounds.CommandText = "SELECT concat(lidlead,',',lidfollow) FROM dbentry WHERE uidht=0x" + szHeatId;
                    rdr = odbcRounds.ExecuteReader();
                    while (rdr.Read())
                    {
                        szCheck += "," + rdr.GetString(0);
                    }
                    rdr.Close();
                    // Drops any bldtbl already on this connection so the CREATE below does not
                    // fail.
                    odbcRounds.CommandText = "DROP TABLE IF EXISTS bldtbl";
                    odbcRounds.ExecuteNonQuery();
                    odbcRounds.CommandText = "CREATE TEMPORARY TABLE bldtbl (`szId`  VARCHAR(10) NOT NULL DEFAULT '', idgp INTEGER(10) UNSIGNED NOT NULL DEFAULT 0)";
                    odbcRounds.ExecuteNonQuery();
                    odbcRounds.CommandText = "INSERT INTO bldtbl ";
                    // Candidates are running heats (fRun=1) in the session whose id is above
                    // 16777215 and whose low byte equals szHeatId from its seventh hex digit on;
                    // for example, szHid 0A0B0C12 is compared against 0x12.
                    odbcRounds.CommandText += "SELECT cast(hex(uidheat) as char), uidgroup FROM dbheat WHERE wcurses=" + Request.QueryString["szSes"]
                        + " AND uidheat>16777215 AND fRun=1 AND uidheat&0xFF=0x" + szHeatId.Substring(6);
                    odbcRounds.ExecuteNonQuery();
                    // Blanks candidates that share a lead or follow with this heat. A blanked row
                    // has a one-character szId and idgp 0, so the final SELECT drops it.
                    odbcRounds.CommandText = "UPDATE bldtbl, dbentry SET szId='0', idgp=0 WHERE szId=cast(hex(uidht) as char) AND (lidlead IN (" + szCheck + ") OR lidfollow IN (" + szCheck + "))";
                    odbcRounds.ExecuteNonQuery();
                    // Also blanks every candidate in a group (matched to dbentry.uidgp) where some
                    // entry shares a dancer, so a conflicting group is excluded as a whole.
                    odbcRounds.CommandText = "UPDATE bldtbl, dbentry SET szId='0', idgp=0 WHERE idgp=uidgp AND (lidlead IN (" + szCheck + ") OR lidfollow IN (" + szCheck + "))";
                    odbcRounds.ExecuteNonQuery();
                    // Grouped rows that remain keep only their group number, so DISTINCT below
                    // yields one row per group.
                    odbcRounds.CommandText = "UPDATE bldtbl SET szId='0' WHERE idgp>0";
                    odbcRounds.ExecuteNonQuery();
                    odbcRounds.CommandText = "SELECT distinct(idgp),szId FROM bldtbl WHERE LENGTH(szId)>7 OR idgp>0 order by idgp, szId";
                    rdr = odbcRounds.ExecuteReader();
                    // Output starts and ends with | so each item, including the page's own heat,
                    // can be matched as |item|.
                    szCheck = "|";
                    while (rdr.Read())
                    {
                        // Ungrouped heats are reported by hex id and grouped ones by group number;
                        // rows (0,'0A0B0C12') and (3,'0') give |0A0B0C12|3|.
                        if (rdr.GetInt32(0) == 0)
                            szCheck += rdr.GetString(1) + "|";
                        else szCheck += "" + rdr.GetInt32(0) + "|";
                    }
                    rdr.Close();
                    odbcRounds.CommandText = "DROP TABLE IF EXISTS bldtbl";
                    odbcRounds.ExecuteNonQuery();
                    szOpen.Value = "1";
                }
                else
                {
                    // 1. Get all entries for this heat
                    // 2. Get all heats all dudes are in, in this session.
                    odbcRounds.CommandText = "SELECT concat(lidlead,',',lidfollow) FROM dbentry WHERE uidht=0x" + szHeatId;
                    rdr = odbcRounds.ExecuteReader();
                    while (rdr.Read())
                    {
                        szCheck += "," + rdr.GetString(0); 
                    }
                    rdr.Close();
                    // Lists, as hex text, each heat id in the session where any lead or follow of
                    // this heat appears. This includes the heat itself, which is removed below.
                    odbcRounds.CommandText = "SELECT distinct(cast(hex(uidht) as char)) FROM dbentry, dbheat WHERE wcurses=" + Request.QueryString["szSes"]
                        + " AND uidht=uidheat AND (lidlead IN (" + szCheck + ") OR lidfollow IN (" + szCheck
                        + "))";
                    rdr = odbcRounds.ExecuteReader();
                    szCheck = "|";
                    while (rdr.Read())
                    {
                      szCheck += rdr.GetString(0) + "|";
                    }
                    rdr.Close();
                }
                szHeats.Value = szCheck.Replace("|" + szHeatId + "|", "|"); // Don't duplicate your own Heat. That would be silly.
            }
        }
    }
}
