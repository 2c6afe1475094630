/*
 * Confirms a pending sign-up from a link: the em and ky query values select a row in the toconfirm
 * table, and that row's name and password are copied into a new gdbacct row with an empty
 * szidlist. The pending row is deleted only after that insert reports affected rows. One command
 * object is reused for all three statements, with its parameters cleared between them. If no row
 * matches or an exception is thrown, the success panel is hidden and the error panel is shown,
 * with the exception message when there is one.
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
    public class Confirm : System.Web.UI.Page
    {
        protected HtmlForm form1;
        protected PlaceHolder successPanel;
        protected PlaceHolder errorPanel;
        protected HtmlGenericControl txtError;

        protected void Page_Load(object sender, EventArgs e)
        {
            string sEmail = Request.QueryString["em"].ToString();
            string sRand = Request.QueryString["ky"].ToString();
            OdbcConnection con = new OdbcConnection(Global.szDbConnect() + "; DATABASE=_pelvito");
            OdbcCommand cd = new OdbcCommand("SELECT distinct szFirst, szLast, szPwd "
                + "FROM toconfirm WHERE szEmail=? and szValidate=? ", con);
            cd.Parameters.AddWithValue("em", sEmail);
            cd.Parameters.AddWithValue("ky", sRand);
            cd.Connection.Open();
            OdbcDataReader dAdr = null;
            try
            {
                dAdr = cd.ExecuteReader();
                if (dAdr.Read() == true)
                {
                    cd.CommandText = "INSERT into gdbacct (szFirst, szLast, szEmail, szPwd, szidlist) VALUES"
                        + " (?,?,?,?,'')";
                    // ODBC parameters bind by position to the ? markers, so the order of the four
                    // AddWithValue calls must match the column list; the names are ignored.
                    cd.Parameters.Clear();
                    cd.Parameters.AddWithValue("first", dAdr.GetString(0));
                    cd.Parameters.AddWithValue("last", dAdr.GetString(1));
                    cd.Parameters.AddWithValue("em", sEmail);
                    cd.Parameters.AddWithValue("pwd", dAdr.GetString(2));
                    // The values are already copied into parameters; the reader is closed because
                    // the connection cannot run the insert while it is open.
                    dAdr.Close();
                    if (cd.ExecuteNonQuery() > 0)
                    {
                        cd.CommandText = "DELETE FROM toconfirm WHERE szEmail=? AND szValidate=?";
                        cd.Parameters.Clear();
                        cd.Parameters.AddWithValue("em", sEmail);
                        cd.Parameters.AddWithValue("ky", sRand);
                        cd.ExecuteNonQuery();
                    }
                }
                else
                {
                    errorPanel.Visible = true;
                    successPanel.Visible = false;
                }
            }
            catch (Exception exp)
            {
                errorPanel.Visible = true;
                txtError.InnerText = exp.Message;
                successPanel.Visible = false;
            }
            finally
            {
                if (dAdr != null) dAdr.Close();
                con.Close();
            }
        }
    }
}
