/*
 * Stores one judge's final placings for a heat, then rebuilds that judge's checksum log. Page_Load
 * reads the places Plc1 to Plc(cPlc-1) from the query string. For each non-empty place it writes
 * the place number into one character position (imrk) of adjmarks for the entry whose wcno equals
 * that value, and it adds each pair to a logging INSERT. The second phase splits szLogPrefix into
 * wheat number, judge id, dance and heat id. It then stores a SHA1 of the placings and derives a
 * four-digit summary checksum, which it shows in chkSumVal. Errors in the first phase are logged
 * and end the page; errors in the second are swallowed.
 */
using System;
using System.Web;
using System.Text.RegularExpressions;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;

namespace Onsite_Server.Pad
{

    public class FinalDefStore : System.Web.UI.Page
    {
        protected System.Web.UI.HtmlControls.HtmlHead Head1;
        protected System.Web.UI.HtmlControls.HtmlForm FormX;
        protected System.Web.UI.WebControls.Label chkSumVal;

        protected void Page_Load(object sender, EventArgs e)
        {
            System.Data.Odbc.OdbcCommand odbcCommand = new System.Data.Odbc.OdbcCommand("", Global.conEvent());
            odbcCommand.Connection.Open();
            // The loop below stops one short of this count, so cPlc=4 reads Plc1, Plc2 and Plc3.
            int iPlcCnt = int.Parse(Request.QueryString["cPlc"]);
            string szHeatId = Request.QueryString["hid"];
            string szLogSelect = Request.QueryString["szLogPrefix"];
            // The caller's four comma-separated values open the VALUES list, and a quoted szmarks
            // string is left open. The loop appends "place-entry, " pieces to it, and the string
            // is closed at the final INSERT.
            string szLogPrefix = "INSERT INTO logging (wheatno, jid, chdance, szheatid, szmarks,szChkSum) VALUES (" + szLogSelect + ",'";
            string szMarksCombined = "";
            string szQueryFirst, szQueryLast;
            try
            {
                // The heat id is appended after "0x" in the SQL text, so it must pass
                // Skating.IsHexId. Otherwise the FormatException goes to the catch below and the
                // page returns without writing.
                if (!Skating.IsHexId(szHeatId))
                    throw new FormatException();
                // MySQL INSERT(str,pos,len,newstr) replaces the single character at position imrk
                // with the place number that the loop supplies.
                szQueryFirst = "UPDATE dbentry SET adjmarks=INSERT(adjmarks," + int.Parse(Request.QueryString["imrk"]) + ",1,'";
                szQueryLast = "') where uidht=0x" + szHeatId + " AND wcno=";
                for (int i = 1; i < iPlcCnt; i++)
                {
                    string szEnc = Request.QueryString["Plc" + i.ToString()];
                    // Every value is concatenated in place order with no separator, empty ones
                    // included. For example, Plc1=12 and Plc2=7 give "127", which becomes the SHA1
                    // input for the log row.
                    szMarksCombined += szEnc;
                    // The "0" prefix makes an empty parameter parse as 0, so that place is
                    // skipped. "" becomes "0" (skipped), and "12" becomes "012", which is 12.
                    if (int.Parse("0" + szEnc) > 0)
                    {
                        odbcCommand.CommandText = szQueryFirst + i.ToString() + szQueryLast + szEnc;
                        Global.ExecuteNonQuery(odbcCommand);
                        szLogPrefix = szLogPrefix + i.ToString() + "-" + szEnc + ", ";
                    }
                }
            }
            catch (System.Exception ex)
            {
                // The connection is closed here because the return skips the Close at the end of
                // the method.
                odbcCommand.Connection.Close();
                Global.WriteSystemLog(ex);
                return;
            }
            try
            {
                // szLogSelect is expected as "wheatno,jid,chdance,heatid", and each step peels off
                // the first field. "5,12,'W',0xAB" gives 5, 12, 'W' and 0xAB. A missing comma
                // makes IndexOf return -1, Substring throws, and the empty catch ends the step.
                string szWheatNo = szLogSelect.Substring(0, szLogSelect.IndexOf(','));
                chkSumVal.Text = HttpUtility.HtmlEncode(szLogSelect.Substring(0, szLogSelect.IndexOf(','))) + ":";
                szLogSelect = szLogSelect.Substring(szLogSelect.IndexOf(',') + 1);
                string szJid = szLogSelect.Substring(0, szLogSelect.IndexOf(','));
                szLogSelect = szLogSelect.Substring(szLogSelect.IndexOf(',') + 1);
                string szChDance = szLogSelect.Substring(0, szLogSelect.IndexOf(','));
                string szHeatId2 = szLogSelect.Substring(szLogSelect.IndexOf(',') + 1);
                // All four fields are spliced into SQL text below, so each must match
                // IsSqlLiteral. Otherwise the FormatException is swallowed and no log rows change.
                if (!IsSqlLiteral(szWheatNo) || !IsSqlLiteral(szJid) || !IsSqlLiteral(szChDance) || !IsSqlLiteral(szHeatId2))
                    throw new FormatException();

                string szLogWhere = " jid = " + szJid + " AND szheatid=" + szHeatId2 + " AND chdance=";
                // Earlier rows for this judge, heat and dance have their checksum blanked, so only
                // the row inserted below counts for this dance. The old summary row ('chksum') is
                // then deleted.
                odbcCommand.CommandText = "UPDATE logging SET szChkSum='' WHERE" + szLogWhere + szChDance;
                odbcCommand.ExecuteNonQuery();
                odbcCommand.CommandText = "DELETE FROM logging WHERE " + szLogWhere + "'chksum'";
                odbcCommand.ExecuteNonQuery();

                // This closes the open szmarks string and stores MySQL's sha1 of the combined
                // entry numbers as szChkSum.
                odbcCommand.CommandText = szLogPrefix + "',sha1(" + szMarksCombined + "))";
                odbcCommand.ExecuteNonQuery();

                szLogWhere = "";
                // szLogWhere is reused to collect every non-empty per-dance checksum for this
                // judge and heat, in chdance order. The summary row was deleted above, so it is
                // not part of the collection.
                odbcCommand.CommandText = "SELECT szChkSum FROM logging WHERE jid=" +
                szJid + " AND szheatid=" + szHeatId2 + " AND szChkSum!='' ORDER BY chdance";
                System.Data.Odbc.OdbcDataReader odbcDr = odbcCommand.ExecuteReader();
                while (odbcDr.Read())
                {
                    szLogWhere += odbcDr.GetString(0);
                }
                odbcDr.Close();
                // The concatenated hex checksums become a 0x literal and are hashed again. The
                // last four hex digits are converted to decimal and reduced modulo 10000. For
                // example, "1a2f" gives 6703, and "ffff" (65535) gives 5535.
                odbcCommand.CommandText = "INSERT INTO logging (jid, szheatid, chdance, szMarks, wheatno, szchksum) VALUES (" +
                szJid + "," + szHeatId2 + ",'chksum',MOD(CONV(RIGHT(sha1(0x" + szLogWhere +
                 "),4),16,10),10000)," + szWheatNo + ",cast('szClrChkSum' as char))";
                odbcCommand.ExecuteNonQuery();

                odbcCommand.CommandText = "SELECT szmarks FROM logging WHERE jid=" + szJid +
                " AND szheatid=" + szHeatId2 + " AND chdance='chksum'";
                // The summary is appended after the "wheatno:" label set earlier, giving for
                // example "5:6703".
                chkSumVal.Text += odbcCommand.ExecuteScalar().ToString();
            }
            catch { }

            odbcCommand.Connection.Close();
        }

        /// <summary>
        /// Returns true only for one literal, optionally surrounded by whitespace. That literal can
        /// be a signed integer or decimal, a 0x hex number, or a single- or double-quoted string
        /// with no backslash or matching quote inside. "'W'" and "-3.5" match; "12,13" does not. \z
        /// anchors the absolute end of the string.
        /// </summary>
        internal static bool IsSqlLiteral(string sz)
        {
            return Regex.IsMatch(sz, @"^\s*(-?[0-9]+(\.[0-9]+)?|0x[0-9A-Fa-f]+|'[^'\\]*'|""[^""\\]*"")\s*\z");
        }
    }
}
