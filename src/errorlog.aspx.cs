/*
 * Lists every row of _pelvito.errorlog, newest first, as an HTML table written into the form, with
 * a Refresh button and a Clear Log submit button. Any postback deletes all rows before the listing
 * is read, so clearing shows an empty table.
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
    public class errorlog : System.Web.UI.Page
    {
        protected HtmlForm form1;

        protected void Page_Load(object sender, EventArgs e)
        {
            OdbcConnection odbC = Global.conEvent();
            OdbcCommand odbd = new OdbcCommand("", odbC);
            odbd.Connection.Open();
            odbd.Connection.ChangeDatabase("_pelvito");
            if (IsPostBack)
            {
                odbd.CommandText = "DELETE FROM  _pelvito.errorlog";
                odbd.ExecuteNonQuery();
            }
            // Times appear as two-digit year/month/day-hh:mm:ss.
            odbd.CommandText = "SELECT DATE_FORMAT(dstamp,'%y/%m/%d-%T'),szError FROM _pelvito.errorlog ORDER BY dstamp desc";
            OdbcDataReader odbR = odbd.ExecuteReader();
            form1.InnerHtml = "<table>";
            form1.InnerHtml += "<tr><td align=center width=200px><input type=button value='Refresh' onclick='window.location.reload()' /></td>" +
                "<td  align=left><input type=submit value='Clear Log' /></td></tr>";
            while (odbR.Read())
            {
                // Both columns are HTML-encoded because the markup is built as text in InnerHtml.
                form1.InnerHtml += "<tr><td>" + HttpUtility.HtmlEncode(odbR.GetString(0)) + "</td><td>" + HttpUtility.HtmlEncode(odbR.GetString(1)) + "</td></tr>";
            }
            odbR.Close();
            form1.InnerHtml += "</table>";
            odbC.Close();
        }
    }
}
