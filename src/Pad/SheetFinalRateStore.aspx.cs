/*
 * Saves one rating mark. The parameterized update replaces the character at position mrk of entry
 * cpl's adjmarks with rnk. It then sets bit 0x00020000 in the heat's fflags and appends a logging
 * row built from szLogPrefix plus "cpl-rnk". Any error is logged and ends the request.
 */
using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;

namespace Onsite_Server.Pad
{
    public class SheetFinalRateStore : System.Web.UI.Page
    {
        protected System.Web.UI.HtmlControls.HtmlHead Head1;

        protected void Page_Load(object sender, EventArgs e)
        {
            try
            {
                System.Data.Odbc.OdbcCommand odbcCommand = new System.Data.Odbc.OdbcCommand("", Global.conEvent());
                odbcCommand.Connection.Open();
                if (!Skating.IsHexId(Request.QueryString["hid"]))
                    throw new ArgumentException("hid");
                odbcCommand.CommandText = "UPDATE dbentry SET adjmarks=INSERT(adjmarks,?,1,?) " +
                 "where uidht=0x" + Request.QueryString["hid"] + " AND wcno=?";
                // ODBC binds "?" markers by the order parameters are added, not by name, so the
                // order must be mark, rank, entry.
                odbcCommand.Parameters.AddWithValue("@mrk", Request.QueryString["mrk"]);
                odbcCommand.Parameters.AddWithValue("@rnk", Request.QueryString["rnk"]);
                odbcCommand.Parameters.AddWithValue("@cpl", Request.QueryString["cpl"]);
                Global.ExecuteNonQuery(odbcCommand);
                // The parameters are cleared because the next statement has no markers.
                odbcCommand.Parameters.Clear();

                odbcCommand.CommandText = "UPDATE dbheat SET fflags=fflags|" + 0x00020000 + " WHERE uidheat=0x" + Request.QueryString["hid"];
                Global.ExecuteNonQuery(odbcCommand);

                // Every comma-separated field must match IsSqlLiteral, because the whole string
                // goes into the VALUES list. The adjmarks and fflags updates above have already
                // run when this check fails.
                if (!Array.TrueForAll(Request.QueryString["szLogPrefix"].Split(','), FinalDefStore.IsSqlLiteral))
                    throw new FormatException();
                odbcCommand.CommandText = "INSERT INTO logging (wheatno, jid, chdance, szheatid, szmarks) VALUES (" +
                    Request.QueryString["szLogPrefix"] + ",?)";
                odbcCommand.Parameters.AddWithValue("@szmarks", Request.QueryString["cpl"] + "-" + Request.QueryString["rnk"]);
                odbcCommand.ExecuteNonQuery();

                odbcCommand.Connection.Close();
            }
            catch (System.Exception ex)
            {
                Global.WriteSystemLog(ex);
            }
        }
    }
}
