/*
 * Passes a message from the query string to the pad given by iTgt through the global sender, and
 * logs any failure instead of reporting it to the caller.
 */
using System;
using System.Web;
using System.Web.UI;
using System.Threading;

namespace Onsite_Server.Controler
{
    public partial class ComPad : System.Web.UI.Page
    {
        protected void Page_Load(object sender, EventArgs e)
        {
            //Hack to pause the server long enough for pad BT interface to wake up
            try
            {
                string szMsg = Request.QueryString["szMsg"];
                // A missing szMsg makes CompareTo throw, which is logged. Only the exact text "4"
                // waits 100 ms before sending.
                if (szMsg.CompareTo("4") == 0)
                {
                    System.Threading.Thread.Sleep(100);
                }
                // Int32.Parse throws when iTgt is missing or not numeric, so nothing is sent.
                Onsite_Server.Global.SendPadMessage(Int32.Parse(Request.QueryString["iTgt"]), szMsg);
            }
            catch(Exception ex)
            {
                Onsite_Server.Global.WriteSystemLog(ex);
            } 
        }
    }
}
