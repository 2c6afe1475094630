/*
 * Keeps a server-sent event stream open. The response and its prefs query value are stored in
 * shared Global arrays indexed by the last octet of the client's address, and the thread then
 * sleeps until the client disconnects.
 */
using System;
using System.Threading;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;

using PELVITOLib;

namespace Onsite_Server
{
    public class EventStatInit : System.Web.UI.Page
    {
        protected void Page_Load(object sender, EventArgs e)
        {
            try
            {
                string szAddr = Request.ServerVariables["REMOTE_ADDR"];
                int lastOctet = int.Parse(szAddr.Substring(szAddr.LastIndexOf('.') + 1));

                Global.m_rgResponseStat[lastOctet] = Response;
                Global.m_rgszStatPref[lastOctet] = Request.QueryString["prefs"];

                Global.m_rgResponseStat[lastOctet].ContentType = "text/event-stream";
                Global.m_rgResponseStat[lastOctet].CacheControl = "no-cache";
                // Unbuffered, so anything written is sent at once.
                Global.m_rgResponseStat[lastOctet].Buffer = false;

                while (Response.IsClientConnected)
                {
                    Thread.Sleep(94000);
                }
            }
            catch
            {

            }
        }
    }
}
