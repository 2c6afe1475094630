/*
 * Hooks into the ASP.NET application lifecycle: startup runs OnsiteGlobalStartup, and shutdown
 * stops backup and the live sentinel before logging the end.
 */
using System;
using System.Web;
using System.Web.Security;
using System.Web.SessionState;

namespace Onsite_Server 
    {
    public partial class Global : System.Web.HttpApplication 
        {
        public static uint mcJudges;

        protected void Application_Start(object sender, EventArgs e) 
            {
            // The empty catch swallows any startup exception, so Application_Start returns
            // normally even when OnsiteGlobalStartup fails partway.
            try
                {
                // Additional event initiation after global one is called
                OnsiteGlobalStartup();
                }
            catch
                {
                }
            }

        protected void Application_End(object sender, EventArgs e) 
            {
            BackupStop();
            LiveSentinalStop();
            // Logged last, after both stops have returned.
            Global.WriteSystemLog("PELVITO Application End");
            }
        }        
    }
