/*
 * After Global.VerifyCreds(32), lets the user replace one value with another in a chosen column of
 * both the account and competitor tables. FillFromList lists the distinct values of the selField
 * column from dbacct and dbcomp. DoCleanup rewrites the picked value to the text in txtTo in both
 * tables, then reloads the list. For dbcomp the column szstudioname is mapped to szschool.
 */
using System;
using System.Data;
using System.Linq;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Data.Odbc;

namespace Onsite_Server
{
    namespace Registrar
    {
        public partial class cleanup : System.Web.UI.Page
        {
            private OdbcConnection odbcCon;
            /// <summary>
            /// Reuses the open connection or opens a new one from Global.conEvent(), redirecting to
            /// ../default.aspx if opening throws.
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
                Global.VerifyCreds(32);
                // Double-clicking a value calls the page's XferToField script.
                if( !IsPostBack )
                    lstFrom.Attributes.Add("ondblclick", "XferToField()");
            }

            protected void DoCleanup(object sender, EventArgs e)
            {
                String szField = selField.SelectedValue;
                if( szField == "" || lstFrom.SelectedItem == null ) return;
                // The column name from selField goes directly into the SQL while the new and old
                // values are bound; every row holding the old value is changed.
                OdbcCommand cmd = new OdbcCommand("UPDATE dbacct SET "+ szField + "=? WHERE " + szField +"=?",  GetOpenCon());
                cmd.Parameters.AddWithValue("@to", txtTo.Text);
                cmd.Parameters.AddWithValue("@from", lstFrom.SelectedItem.Text);
                cmd.ExecuteNonQuery();
                // dbcomp keeps this data under szschool, so the name is swapped before the second
                // update, which reuses the same bound values.
                if( szField.CompareTo("szstudioname") == 0) szField = "szschool";
                cmd.CommandText = "UPDATE dbcomp SET "+ szField + "=? WHERE " + szField +"=?";
                cmd.ExecuteNonQuery();

                // Reloads so the old value drops out of the list and the new one appears.
                FillFromList(null, null);
            }

            protected void FillFromList(object sender, EventArgs e)
            {
                String szField = selField.SelectedValue;
                if( szField == "" ) return;
                OdbcCommand cmd = new OdbcCommand("", GetOpenCon());
                // UNION merges both tables' values without repeats, sorted by the shared alias
                // fld.
                cmd.CommandText = "(SELECT DISTINCT " + szField + " as fld FROM dbacct) UNION ";
                if( szField.CompareTo("szstudioname") == 0) szField = "szschool";
                cmd.CommandText += "(SELECT DISTINCT " + szField + " as fld FROM dbcomp) ORDER BY fld ";
                OdbcDataReader rs = cmd.ExecuteReader();
                lstFrom.Items.Clear();
                while( rs.Read() )
                {
                    lstFrom.Items.Add(rs.GetString(0));
                }
                rs.Close();
            }
        }
    } // namespace Registrar
}
