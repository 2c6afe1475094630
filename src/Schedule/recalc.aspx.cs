/*
 * Parses the ses query value and passes it, cast to uint, to the global schedule recalculation.
 * The page renders nothing of its own.
 */
using System;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Data.Odbc;

namespace Onsite_Server.Schedule
{
    public partial class Recalc : System.Web.UI.Page
    {
        protected void Page_Load(object sender, EventArgs e)
        {
            // Trigger a schedule recalc
            Onsite_Server.Global.SchedRecalc((uint)Int32.Parse(Request.QueryString["ses"]));
        }
    }
}
