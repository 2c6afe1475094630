/*
 * Stores a judge's recall choices for a heat. Entries listed in rec get '1' at adjmarks position
 * mrk, and every other entry in the heat gets '0'. The judge's checksum log is then rebuilt as in
 * FinalDefStore, except that the log fields come in the order wheatno, jid, heatid, chdance. The
 * recall list is hashed after a numeric sort, so the order of entries does not change the
 * checksum.
 */
using System;
using System.Text.RegularExpressions;
using System.Web;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;

namespace Onsite_Server.Pad
{

    public class SheetRecallStore : System.Web.UI.Page
    {
        protected System.Web.UI.HtmlControls.HtmlHead Head1;
        protected System.Web.UI.HtmlControls.HtmlForm FormX;
        protected System.Web.UI.WebControls.Label chkSumVal;

        protected void Page_Load(object sender, EventArgs e)
        {
            int iMark = int.Parse(Request.QueryString["mrk"]);
            string szHeatId = Request.QueryString["hid"];
            string szRecall = Request.QueryString["rec"];
            string szLogSelect = Request.QueryString["log"];
            string szLogPrefix = szLogSelect;
            // All four checks must pass, or nothing is written and chkSumVal keeps its default.
            // rec must be longer than two characters and contain only digits, commas and
            // whitespace.
            if (iMark >= 0 && szRecall.Length > 2 && Skating.IsHexId(szHeatId) && Regex.IsMatch(szRecall, @"^[0-9,\s]+$"))
            {

                System.Data.Odbc.OdbcCommand odbcCommand = new System.Data.Odbc.OdbcCommand("", Global.conEvent());
                odbcCommand.Connection.Open();
                // Outer commas are trimmed so the IN list is well formed; ",3,7,12," becomes
                // "3,7,12".
                szRecall = szRecall.Trim(new char[] { ',' });

                // Send 1 for marks used
                odbcCommand.CommandText = "UPDATE dbentry SET adjmarks=INSERT(adjmarks," + iMark + ",1,'1') where uidht=0x" + szHeatId +
                                        " AND wcno IN (" + szRecall + ")";
                Global.ExecuteNonQuery(odbcCommand);

                // Send 0 for marks not used
                odbcCommand.CommandText = "UPDATE dbentry SET adjmarks=INSERT(adjmarks," + iMark + ",1,'0') where uidht=0x" + szHeatId +
                                        " AND NOT(wcno IN (" + szRecall + "))";
                Global.ExecuteNonQuery(odbcCommand);

                try
                {
                    if (!Array.TrueForAll(szLogSelect.Split(','), FinalDefStore.IsSqlLiteral))
                        throw new FormatException();
                    // Unlike FinalDefStore, the third field here is the heat id and the fourth is
                    // the dance, so "5,12,0xAB,'W'" gives wheatno 5, jid 12, heat 0xAB and dance
                    // 'W'.
                    string szWheatNo = szLogSelect.Substring(0, szLogSelect.IndexOf(','));
                    szLogSelect = szLogSelect.Substring(szLogSelect.IndexOf(',') + 1);
                    string szJid = szLogSelect.Substring(0, szLogSelect.IndexOf(','));
                    szLogSelect = szLogSelect.Substring(szLogSelect.IndexOf(',') + 1);
                    string szHeatId2 = szLogSelect.Substring(0, szLogSelect.IndexOf(','));
                    string szChDance = szLogSelect.Substring(szLogSelect.IndexOf(',') + 1);

                    string szLogWhere = " jid = " + szJid + " AND szheatid=" + szHeatId2 + " AND chdance=";
                    odbcCommand.CommandText = "UPDATE logging SET szChkSum='' WHERE" + szLogWhere + szChDance;
                    odbcCommand.ExecuteNonQuery();
                    odbcCommand.CommandText = "DELETE FROM logging WHERE " + szLogWhere + "'chksum'";
                    odbcCommand.ExecuteNonQuery();

                    // szLogPrefix still holds the full, unsplit log string, because only
                    // szLogSelect was consumed.
                    if (szLogPrefix.Length > 0)
                    {
                        // szmarks keeps the list as sent. The checksum hashes the sorted form, so
                        // "12,3,7" and "3,7,12" both hash "3712".
                        odbcCommand.CommandText = "INSERT INTO logging (wheatno, jid, szheatid, chdance, szmarks, szChkSum) VALUES (" + szLogPrefix + ",'" + szRecall + "',cast(sha1(" + Sort_String(szRecall) + ") as char))";
                        odbcCommand.ExecuteNonQuery();
                    }
                    szLogWhere = "";
                    odbcCommand.CommandText = "SELECT szChkSum FROM logging WHERE jid=" + szJid +
                    " AND szheatid=" + szHeatId2 + " AND szChkSum!='' ORDER BY chdance";
                    System.Data.Odbc.OdbcDataReader odbcDr = odbcCommand.ExecuteReader();
                    while (odbcDr.Read())
                    {
                        szLogWhere += odbcDr.GetString(0);
                    }
                    odbcDr.Close();
                    // This is the same summary as in FinalDefStore: the last four hex digits of
                    // the combined hash, converted to decimal and reduced modulo 10000.
                    odbcCommand.CommandText = "INSERT INTO logging (jid, szheatid, chdance, szmarks, wheatno, szchksum) VALUES (" +
                    szJid + "," + szHeatId2 + ",'chksum', MOD(CONV(RIGHT(cast(sha1(0x" + szLogWhere +
                    ") as char),4),16,10),10000)," + szWheatNo + ",cast('szClrChkSum' as char))";
                    odbcCommand.ExecuteNonQuery();


                    odbcCommand.CommandText = "SELECT szmarks FROM logging WHERE jid=" + szJid +
                        " AND szheatid=" + szHeatId2 + " AND chdance='chksum'";
                    try
                    {
                        // This shows "wheatno:summary". A missing summary row makes ToString
                        // throw, and "N/A" is shown instead.
                        chkSumVal.Text = szWheatNo + ":" + odbcCommand.ExecuteScalar().ToString();
                    }
                    catch { chkSumVal.Text = "N/A"; }
                }
                catch { }

                odbcCommand.Connection.Close();
            }
        }


        // Sort a string of numbers separated by commas and join them without separators
        private string Sort_String(string initialString)
        {
            char[] delimiterCharacters = { ',' };
            string[] numbers = initialString.Split(delimiterCharacters);
            int[] numberSorted = new int[numbers.Length];
            for (int i = 0; i < numberSorted.Length; i++)
            {
                // An empty item, for example from ",,", makes Convert.ToInt32 throw; the caller's
                // outer catch then skips the logging.
                numberSorted[i] = Convert.ToInt32(numbers[i]);
            }
            // The sort is numeric, not by text, so "12,3,7" becomes 3, 7, 12 and the result is
            // "3712".
            Array.Sort(numberSorted);
            string sortedOutput = "";
            for (int i = 0; i < numberSorted.Length; i++)
            {
                sortedOutput += numberSorted[i];
            }
            return sortedOutput;

        }

    }
}
