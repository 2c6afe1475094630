/*
 * Writes a printable HTML page of twelve vouchers filled from the top-scoring competitors. A fixed
 * template places each voucher's text at absolute positions. Numbered placeholder tokens in it are
 * replaced by names and schools read from dbcomp in descending point order, and slots with no
 * competitor are blanked. The whole page, head and styles included, is written straight to the
 * response.
 */
using System;
using System.Security.Cryptography;
using System.Web;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Newtonsoft.Json.Linq;
using RestSharp;
using System.Drawing;
using System.Drawing.Printing;
using System.Data.Odbc;

namespace Onsite_Server.Reports
{
    public class Voucher : System.Web.UI.Page
    {
        private OdbcConnection odbcCon;
        private OdbcConnection GetOpenCon()
        {
            if (odbcCon == null || odbcCon.State != System.Data.ConnectionState.Open)
            {
                if (odbcCon != null) odbcCon.Close();
                odbcCon = Global.conEvent();
                try
                {
                    odbcCon.Open();
                }
                catch
                {
                    Response.Redirect(@"../default.aspx");
                }
            }
            return odbcCon;
        }
        protected void Page_Unload(object sender, EventArgs e) { if (odbcCon != null) odbcCon.Close(); }
        protected void Page_Load(object sender, EventArgs e)
        {
            // The connection comes from GetOpenCon and is closed in Page_Unload.
            OdbcCommand cmd = new OdbcCommand("", GetOpenCon());

            Response.Write("<!DOCTYPE html>\n");
            Response.Write("<html>\n");
            Response.Write("<head >\n");
            Response.Write("    <title></title>\n");
            Response.Write("    <style type='text/css'>\n");
            // Letter-size page with zero margin, so a page margin does not shift the absolute
            // offsets below.
            Response.Write("        @page {size:8.5in 11in; margin: 0pt 0pt 0pt 0pt;}\n");
            Response.Write("        table {table-layout:fixed; padding:0px; border:none; empty-cells:show }\n");
            Response.Write("        td    {font-size: 11pt; font-family: serif, Times Roman; overflow:hidden; white-space:nowrap; border:none; padding:0px;}\n");
            Response.Write("    </style>\n");
            Response.Write("</head>\n");

            Response.Write("<body>\n");

            // Each slot i has three tokens: Student{i}a and Studio{i}a at left 76pt, 20pt apart,
            // and Student{i}b at left 390pt in a larger script font, 93pt higher. Slots sit 260 to
            // 267pt apart, and 11in is 792pt, so three fit on a page; page breaks come before
            // slots 4, 7 and 10. Tokens do not collide, because "Student1a" does not occur inside
            // "Student10a".
            String szOut = "<div style='position:absolute; top:153pt; left:76pt; font-size: 11pt; font-family: serif, Times Roman;'>Student1a</div><div style='position:absolute; top:173pt; left:76pt; font-size: 11pt; font-family: serif, Times Roman;'>Studio1a</div><div style='position:absolute; top:60pt;  left:390pt; font-size: 18pt; font-family: Brush Script MT,cursive;'>Student1b</div><div style='position:absolute; top:418pt; left:76pt; font-size: 11pt; font-family: serif, Times Roman;'>Student2a</div><div style='position:absolute; top:438pt; left:76pt; font-size: 11pt; font-family: serif, Times Roman;'>Studio2a</div><div style='position:absolute; top:325pt; left:390pt; font-size: 18pt; font-family: Brush Script MT,cursive;'>Student2b</div><div style='position:absolute; top:685pt; left:76pt; font-size: 11pt; font-family: serif, Times Roman;'>Student3a</div><div style='position:absolute; top:703pt; left:76pt; font-size: 11pt; font-family: serif, Times Roman;'>Studio3a</div><div style='position:absolute; top:590pt; left:390pt; font-size: 18pt; font-family: Brush Script MT,cursive;'>Student3b</div>" +
                          "<P style='page-break-before:always'></p><div style='position:absolute; top:945pt; left:76pt; font-size: 11pt; font-family: serif, Times Roman;'>Student4a</div><div style='position:absolute; top:965pt; left:76pt; font-size: 11pt; font-family: serif, Times Roman;'>Studio4a</div><div style='position:absolute; top:852pt; left:390pt; font-size: 18pt; font-family: Brush Script MT,cursive;'>Student4b</div><div style='position:absolute; top:1210pt; left:76pt; font-size: 11pt; font-family: serif, Times Roman;'>Student5a</div><div style='position:absolute; top:1230pt; left:76pt; font-size: 11pt; font-family: serif, Times Roman;'>Studio5a</div><div style='position:absolute; top:1117pt; left:390pt; font-size: 18pt; font-family: Brush Script MT,cursive;'>Student5b</div>" +
                          "<div style='position:absolute; top:1475pt; left:76pt; font-size: 11pt; font-family: serif, Times Roman;'>Student6a</div><div style='position:absolute; top:1495pt; left:76pt; font-size: 11pt; font-family: serif, Times Roman;'>Studio6a</div><div style='position:absolute; top:1382pt; left:390pt; font-size: 18pt; font-family: Brush Script MT,cursive;'>Student6b</div>" +
                          "<P style='page-break-before:always'></p><div style='position:absolute; top:1737pt; left:76pt; font-size: 11pt; font-family: serif, Times Roman;'>Student7a</div><div style='position:absolute; top:1757pt; left:76pt; font-size: 11pt; font-family: serif, Times Roman;'>Studio7a</div><div style='position:absolute; top:1644pt; left:390pt; font-size: 18pt; font-family: Brush Script MT,cursive;'>Student7b</div><div style='position:absolute; top:2002pt; left:76pt; font-size: 11pt; font-family: serif, Times Roman;'>Student8a</div><div style='position:absolute; top:2022pt; left:76pt; font-size: 11pt; font-family: serif, Times Roman;'>Studio8a</div><div style='position:absolute; top:1909pt; left:390pt; font-size: 18pt; font-family: Brush Script MT,cursive;'>Student8b</div>" +
                          "<div style='position:absolute; top:2267pt; left:76pt; font-size: 11pt; font-family: serif, Times Roman;'>Student9a</div><div style='position:absolute; top:2287pt; left:76pt; font-size: 11pt; font-family: serif, Times Roman;'>Studio9a</div><div style='position:absolute; top:2174pt; left:390pt; font-size: 18pt; font-family: Brush Script MT,cursive;'>Student9b</div>" +
                          "<P style='page-break-before:always'></p><div style='position:absolute; top:2529pt; left:76pt; font-size: 11pt; font-family: serif, Times Roman;'>Student10a</div><div style='position:absolute; top:2549pt; left:76pt; font-size: 11pt; font-family: serif, Times Roman;'>Studio10a</div><div style='position:absolute; top:2436pt; left:390pt; font-size: 18pt; font-family: Brush Script MT,cursive;'>Student10b</div><div style='position:absolute; top:2794pt; left:76pt; font-size: 11pt; font-family: serif, Times Roman;'>Student11a</div><div style='position:absolute; top:2814pt; left:76pt; font-size: 11pt; font-family: serif, Times Roman;'>Studio11a</div><div style='position:absolute; top:2701pt; left:390pt; font-size: 18pt; font-family: Brush Script MT,cursive;'>Student11b</div><div style='position:absolute; top:3059pt; left:76pt; font-size: 11pt; font-family: serif, Times Roman;'>Student12a</div><div style='position:absolute; top:3079pt; left:76pt; font-size: 11pt; font-family: serif, Times Roman;'>Studio12a</div><div style='position:absolute; top:2966pt; left:390pt; font-size: 18pt; font-family: Brush Script MT,cursive;'>Student12b</div>";

            // Takes only type 'A' competitors with a positive point total, highest first, at most
            // 12 to match the slots.
            cmd.CommandText = "SELECT concat(szfirst,' ', szlast), szschool, pointsum FROM dbcomp WHERE chtype='A' and pointsum>0 ORDER BY pointsum DESC limit 12";
            OdbcDataReader reader = cmd.ExecuteReader();
            int i = 1;
            if (reader.HasRows)
            {
                while (reader.Read())
                {
                    // Row i fills slot i: the name goes into both name tokens and the school into
                    // the Studio token, so the third row replaces Student3a, Studio3a and
                    // Student3b.
                    szOut = szOut.Replace("Student" + i + "a", reader.GetString(0)).Replace("Studio" + i + "a", reader.GetString(1)).Replace("Student" + i + "b", reader.GetString(0));
                    ++i;
                }
            }
            // Slots with no row are blanked so placeholder text does not print; with 7 rows i ends
            // at 8 and slots 8 to 12 are cleared, and with none all twelve are.
            while (i <= 12)
            {
                szOut = szOut.Replace("Student" + i + "a", "").Replace("Studio" + i + "a", "").Replace("Student" + i + "b", "");
                ++i;
            }
            reader.Close();

            // The filled template goes out between the body tags written above and below.
            Response.Write(szOut);

            Response.Write("</body>\n");
        
            Response.Write("</html>\n");
        }
    }
}
