/************
	Chair Event Display
*/
using System;
using System.Data;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;
using System.Data.Odbc;

namespace Onsite_Server.Chair {
	public partial class _default : System.Web.UI.Page {
		private OdbcConnection odbcCon;
		/// <summary>
		/// Returns this page's connection, reopening it if it was never made or has stopped being
		/// open; if opening fails, the user is sent to the site's root page.
		/// </summary>
		private OdbcConnection GetOpenCon() {
			if( (odbcCon == null) || (odbcCon.State != System.Data.ConnectionState.Open) ) {
				if( odbcCon != null )
					odbcCon.Close();
				odbcCon		= Global.conEvent();
				try {
					odbcCon.Open();
				} catch {
					Response.Redirect( "../default.aspx" );
				}
			}
			return	odbcCon;
		}

		protected void Page_Unload( object sender, EventArgs e ) {
			if ( odbcCon != null )
				odbcCon.Close();
		}

		protected void Page_Load(object sender, EventArgs e) {
			Global.VerifyCreds( 128L );
			scriptOnsite.Visible	= false;
			if ( ! IsPostBack ) {
				OdbcCommand	cmd	= new OdbcCommand( "", this.GetOpenCon() );
				cmd.CommandText	= "SELECT count(*) FROM dbofficial WHERE wjid!=0";
				// The number of dbofficial rows with a nonzero wjid goes to the client in the
				// hidden field cJdg.
				cJdg.Value		= cmd.ExecuteScalar().ToString();
				int		cJ		= Int32.Parse( cJdg.Value );
			}
		}
	}
}
