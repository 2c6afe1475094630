/*
 * Builds a menu table from the query string. The first value is the title, and each later
 * key/value pair becomes one row. A value of "Message:" gives a button next to a text box, a key
 * starting with "lbl" gives a centred text label, and any other pair gives a full-width button.
 * Each button calls MessageHandler on the parent frame, passing its key.
 */
using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;


namespace Onsite_Server.Controler
{
    public partial class PadMenu : System.Web.UI.Page
    {
        protected void Page_Load(object sender, EventArgs e)
        {
            // Last counts every query pair, the title included.
            int Last = Request.QueryString.Count;

            // Title is first in QueryString
            evTitle.Text = HttpUtility.HtmlEncode(Request.QueryString[0]);

            // Starts at 1 because index 0 holds the title.
            for (int i = 1; i < Last; i++)
            {
                Button b = new Button();
                b.Text = Request.QueryString[i];
                b.ID = Request.QueryString.Keys[i];
                b.CssClass = "btn";

                TableCell tc = new TableCell();
                TableRow tr = new TableRow();

                // The message row splits into a 90px button cell and a 210px text box cell. The
                // button reads TxtMsg when clicked, so the typed text is sent.
                if (b.Text.CompareTo("Message:") == 0)
                {
                    b.OnClientClick = "parent.MessageHandler('"+b.ID+"',document.getElementById('TxtMsg').value)";
                    b.Width = 80;
                    tc.Controls.Add(b);
                    tc.Width = 90;
                    tr.Cells.Add(tc);

                    // tc now points at the text box cell, which the shared line after the branches
                    // adds to the row.
                    tc = new TableCell();
                    TextBox tbox = new TextBox();
                    tbox.Width = 195;
                    tbox.ID = "TxtMsg";
                    tbox.CssClass = "txt";
                    tc.Width = 210;
                    tc.Controls.Add(tbox);
                }

                else if (b.ID.Substring(0, 3).CompareTo("lbl") == 0)
                {
                    // Label rows show the encoded value across both columns, with no button.
                    tc.ColumnSpan = 2;
                    tc.Text = HttpUtility.HtmlEncode(Request.QueryString[i]);
                    tc.HorizontalAlign = HorizontalAlign.Center;
                }

                else
                {
                    tc.ColumnSpan = 2;
                    b.Width = 290;
                    // Plain buttons send an empty message text.
                    b.OnClientClick = "parent.MessageHandler('" + b.ID + "','')";
                    tc.Controls.Add(b);
                }
                tr.Cells.Add(tc);
                TblMenu.Rows.Add(tr);
            }
        }
    }
}
