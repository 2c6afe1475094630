/*
 * Holds the onsite server's application-wide state and shared routines: the current event's id and
 * flags, read once from the event table at start-up, and the arrays of open server-sent-event
 * responses. OnsiteGlobalStartup fills that state, builds the category label tables, starts the
 * keep-alive thread and, when live posting is on, starts the sentinel thread that replays queued
 * SQL on the online database. ExecuteNonQuery is the write path that queues each statement for
 * that replay, and SchedRecalc and CalcPkgDisc send their updates through it. Cookies that grant
 * rights are signed when they leave and checked when they return, and VerifyCreds then tests page
 * bits against the Priv cookie. Many helpers open a connection from conEvent on each call and
 * write failures to the error log instead of throwing.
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

namespace Onsite_Server
    {
    public partial class Global : System.Web.HttpApplication
        {
        //  globals
        //
        // regular expressions for validation
        public static string szTextExpr  = @"^[\sa-zA-Z0-9/;:,._\t\n\#\- ]*$";      // regular text
        /// <summary>
        /// Accepts letters, digits, whitespace, dot, backtick, apostrophe and hyphen; because of
        /// the *, an empty string matches.
        /// </summary>
        public static string szNameExpr  = @"^[\sa-zA-Z0-9.`'\- ]*$";               // names
        /// <summary>
        /// Needs one @, a dotted domain and a final label of 2 to 4 letters. IsValidEmail below
        /// uses its own pattern, which allows 2 to 24 characters there.
        /// </summary>
        public static string szMailExpr  = @"^[a-zA-Z0-9._\-\+]+@[a-zA-Z0-9.-]+\.[a-zA-Z]{2,4}$";      // email addresses
        /// <summary>
        /// Accepts digits, whitespace, dot, hyphen, plus and parentheses in any order; empty input
        /// matches.
        /// </summary>
        public static string szPhoneExpr = @"^[\s0-9.\-\+\(\)]*$";                   // phone numbers
        /// <summary>
        /// Any run of one or more digits matches, including "0" and leading zeros; an empty string
        /// does not.
        /// </summary>
        public static string szIntExpr   = @"^\d+$";       // positive integers
        public static string szRINExpr = @"^[0-9]{8,9}$";       // 8 or 9 digit USA dance number

        public static int   wRecallMin = 0;
        public static int   wRecallMax = 0;
        /// <summary>
        /// Set from the event row in OnsiteGlobalStartup, together with wRateBase and flRateInc.
        /// </summary>
        public static bool  fRateSingle = false;
        public static uint  wRateBase = 0;
        public static float flRateInc = 0.0F;

        public static bool m_fDisp_City = false;
        public static bool m_fDisp_State = true;
        public static bool m_fDisp_Country = false;

        public static bool m_fDisp_School = false;

        public static bool  fQuickPick = false;        // flag for using quickpick or not to add to lesson blocks

        /// <summary>
        /// Must end with a directory separator, because BackupEvent appends the event id straight
        /// onto it before combining it with each file name.
        /// </summary>
        public static string szBackup = ""; // path of local backup directory
        //  globals
        //

        #region declarations
        private static bool mfLocked = false;
        /// <summary>
        /// Stays empty until start-up finds an active event. conEvent builds every event connection
        /// from it, and start-up loads an event only while it is still empty.
        /// </summary>
        private static string mszEvent = "";        // current event ID
        private static string mszTitle="";          // Event Title

        /// <summary>
        /// When set, ExecuteNonQuery queues each statement in changelog, and start-up starts the
        /// live sentinel.
        /// </summary>
        private static bool mfLive=false;           // To be live posting
        private static bool mfAuto1D = false;       // 1Dancer at a time recording
        private static bool mfLiveStat = false;     // Live status on screens
        private static bool mfLiveHeat = false;     // Live heat numbers
        /// <summary>
        /// Start-up does not load it from the event row; it is read and changed through the
        /// fLiveOpen accessors.
        /// </summary>
        private static bool mfLiveOpen = false;     // Wait for schedule open to be declared online
        /// <summary>
        /// Gates DCUpdate; start-up does not set it from the event row.
        /// </summary>
        private static bool mfDanceComp = false;    // Connect to to DanceCompIO

        /// <summary>
        /// The Start methods treat a null field as "not running"; the Stop methods abort the thread
        /// and reset the field to null.
        /// </summary>
        private static System.Threading.Thread threadBackup = null;
        private static System.Threading.Thread threadLive = null;
        private static System.Threading.Thread threadPing = null;

        // SSE info
        public static System.Web.HttpResponse[] m_rgResponsePad = new System.Web.HttpResponse[256];
        /// <summary>
        /// SendPings and SendPadMessage(999) walk only pad slots iPadMin through iPadMax; lower
        /// slots are never pinged.
        /// </summary>
        public static int iPadMin = 10;
        public static int iPadMax = 255;
        public static int[] m_rgiPadCtrl = new int[256];
        /// <summary>
        /// Status streams use slots 1 to 255. m_rgszStatPref holds each slot's letter codes, and a
        /// slot whose codes contain 'R' receives recall questions.
        /// </summary>
        public static System.Web.HttpResponse[] m_rgResponseStat = new System.Web.HttpResponse[256];
        public static string[] m_rgszStatPref = new string[256];
        #endregion

        /// <summary>
        /// Label tables indexed by the one-byte codes packed into heat ids. InitCategories fills
        /// them, so they are null until it runs.
        /// </summary>
        public static string[] rgszDiv  = null;
        public static string[] rgszDivShort = null;
        public static string[] rgszAge = null; 
        public static string[] rgszAgeShort = null; 
        public static string[] rgszSkl = null; 
        public static string[] rgszSty = null;

        /// <summary>
        /// The order matters. The error log table is created first so later failures can be written
        /// to it, and the event fields are loaded before anything uses conEvent for event data. If
        /// an event id is already set, only the table check and the ping thread start take place.
        /// </summary>
        public static void OnsiteGlobalStartup() 
            {
            OdbcCommand mydb = new OdbcCommand("", conEvent());
            mydb.Connection.Open();

            mydb.CommandText = @"CREATE TABLE IF NOT EXISTS _pelvito.errorlog (`szError` MEDIUMTEXT NOT NULL,`dstamp` timestamp NOT NULL DEFAULT CURRENT_TIMESTAMP ON UPDATE CURRENT_TIMESTAMP)ENGINE = MyISAM";
            mydb.ExecuteNonQuery();

            // The ping thread starts whether or not an event is loaded.
            PingStart();    

            if (mszEvent == "")
                {
                try
                    {
                    // Reads the first row whose top flag byte is nonzero; in MySQL & binds tighter
                    // than !=. Each flag column tests one bit of fflags and comes back as 0 or 1,
                    // which GetBoolean reads. With no matching row, the fields keep their
                    // defaults.
                    mydb.CommandText = "SELECT szid, ((fflags&0x40)!=0), szTitle, (fflags&0x00100000)!=0, (fflags&0x00200000)!=0, (fflags&0x00400000)!=0, (fflags&0x00800000)!=0, (fflags&0x1000)!=0, wRateBase, flRateInc "
                        + " FROM _pelvito.gdbevent WHERE fflags&0xFF000000!=0";
                    OdbcDataReader myrd = mydb.ExecuteReader();
                    if (myrd.Read())
                        {
                        mszEvent = myrd.GetString(0);
                        mfLocked = myrd.GetBoolean(1);
                        mszTitle = myrd.GetString(2);
                        mfLive = myrd.GetBoolean(3);
                        mfAuto1D = myrd.GetBoolean(4);
                        mfLiveStat = myrd.GetBoolean(5);
                        mfLiveHeat = myrd.GetBoolean(6);
                        fRateSingle = myrd.GetBoolean(7);
                        wRateBase = (uint)myrd.GetInt32(8);
                        flRateInc = myrd.GetFloat(9);
                        }
                    myrd.Close();


                    // Clears every SSE slot so that no response or preference from an earlier run
                    // is reused.
                    for (int i=0; i< 256; i++)
                        {
                        Global.m_rgiPadCtrl[i] = 0;
                        Global.m_rgszStatPref[i] = "";
                        Global.m_rgResponsePad[i] = null;
                        Global.m_rgResponseStat[i] = null;
                        }

                    // InitCategories opens its own connection through conEvent, so it has to run
                    // after mszEvent is set above.
                    InitCategories();

                    // COALESCE gives 10 when the event has no officials, and any value above 9
                    // then drops by 9. A maximum wjid of 14 gives 5, the default 10 gives 1, and 7
                    // stays 7.
                    mydb.CommandText = "SELECT COALESCE(max(wjid),10) FROM " + szEvt() + ".dbofficial";
                    mcJudges = UInt32.Parse(mydb.ExecuteScalar().ToString());
                    if (mcJudges > 9)
                        mcJudges -= 9;

                    mydb.Connection.Close();

                    // The changelog table lives in the event database, because conEvent adds the
                    // event as DATABASE. It must exist before ExecuteNonQuery queues into it and
                    // before the sentinel reads from it.
                    if (fLive())
                        {
                        mydb.Connection = conEvent();
                        mydb.CommandText = @"CREATE TABLE IF NOT EXISTS changelog (`id` INTEGER UNSIGNED NOT NULL AUTO_INCREMENT,`szQuery` MEDIUMTEXT NOT NULL,PRIMARY KEY (`id`))ENGINE = MyISAM";
                        mydb.Connection.Open();
                        mydb.ExecuteNonQuery();
                        mydb.Connection.Close();
                        LiveSentinalStart();
                        }
                    }
                catch (Exception ex)
                    {
                    // Any failure during the event load is logged with the "Startup" suffix, and
                    // start-up then ends without rethrowing.
                    WriteSystemLog(ex, "Startup");
                    }
                }
            }

        #region Error Logging
        /// <summary>
        /// Writes two rows: the message, then the stack trace with CRLF turned into &lt;br&gt;. An
        /// exception that was never thrown has a null StackTrace, so the second step fails inside
        /// the try and only the message row is written. Database errors inside the try are
        /// swallowed.
        /// </summary>
        public static void WriteSystemLog(Exception ex)
            {
            OdbcCommand mydb = new OdbcCommand("INSERT INTO _pelvito.errorlog (szError) VALUES (?)", conEvent());
            mydb.Parameters.AddWithValue("@szError", ex.Message);
            try
                {
                mydb.Connection.Open();
                mydb.ExecuteNonQuery();
                mydb.Parameters[0].Value = ex.StackTrace.Replace("\r\n","<br>");
                mydb.ExecuteNonQuery();
                }
            catch { }
            mydb.Connection.Close();
            }

        /// <summary>
        /// Writes one row: the message with ", " and the caller's context appended, e.g. "Timeout,
        /// Startup".
        /// </summary>
        public static void WriteSystemLog(Exception ex, string szPlus)
            {
            OdbcCommand mydb = new OdbcCommand("INSERT INTO _pelvito.errorlog (szError) VALUES (?)", conEvent());
            mydb.Parameters.AddWithValue("@szError", ex.Message+", "+szPlus);
            try
                {
                mydb.Connection.Open();
                mydb.ExecuteNonQuery();
                }
            catch { }
            mydb.Connection.Close();
            }

        /// <summary>
        /// Appending "" turns a null argument into an empty string, so AddWithValue always receives
        /// a string.
        /// </summary>
        public static void WriteSystemLog(string szPlus)
            {
            OdbcCommand mydb = new OdbcCommand("INSERT INTO _pelvito.errorlog (szError) VALUES (?)", conEvent());
            mydb.Parameters.AddWithValue("@szError", szPlus + "");
            try
                {
                mydb.Connection.Open();
                mydb.ExecuteNonQuery();
                }
            catch { }
            mydb.Connection.Close();
            }

        /// <summary>
        /// Reads the first 2048 bytes of the calling assembly's file and takes the link timestamp
        /// from its PE header.
        /// </summary>
        public static DateTime RetrieveLinkerTimestamp()      // this gets the compile time of this program
            {                                                 // good for seeing what library version we have
            string filePath = System.Reflection.Assembly.GetCallingAssembly().Location;
            byte[] b = new byte[2048];
            System.IO.Stream s = null;

            try
                {
                s = new System.IO.FileStream(filePath, System.IO.FileMode.Open, System.IO.FileAccess.Read);
                s.Read(b, 0, 2048);
                }
            finally
                {
                if (s != null)
                    {
                    s.Close();
                    }
                }
            // Offset 60 of the DOS header holds the offset of the PE signature. The COFF
            // TimeDateStamp sits 8 bytes past it (a 4-byte signature plus two 2-byte fields) and
            // counts seconds since the Unix epoch.
            int i = System.BitConverter.ToInt32(b, 60);
            int secondsSince1970 = System.BitConverter.ToInt32(b, i + 8);
            System.DateTime dt = new DateTime(1970, 1, 1, 0, 0, 0);
            dt = dt.AddSeconds(secondsSince1970);
            // Only the whole-hour part of the local UTC offset is added, so a zone at UTC+5:30
            // shifts the result by 5 hours.
            dt = dt.AddHours(TimeZone.CurrentTimeZone.GetUtcOffset(dt).Hours);
            return dt;
            }
        #endregion


        #region Validation - Common text processing
        public static bool IsValidEmail(string strIn)
            {
            // Return true if strIn is in valid e-mail format.
            if (String.IsNullOrEmpty(strIn))
                return false;

            try
                {
                // A conditional group picks the form of the local part: either a quoted string, or
                // characters with no two dots in a row that end in a letter or digit before the @.
                // A second conditional picks the form of the domain: either a bracketed dotted
                // quad, or dotted labels ending in a label of 2 to 24 characters. Matching ignores
                // case, and any regex exception gives false.
                return System.Text.RegularExpressions.Regex.IsMatch(strIn, @"^(?("")(""[^""]+?""@)|(([0-9a-z]((\.(?!\.))|[-!#\$%&'\*\+/=\?\^`\{\}\|~\w])*)(?<=[0-9a-z])@))" + @"(?(\[)(\[(\d{1,3}\.){3}\d{1,3}\])|(([0-9a-z][-\w]*[0-9a-z]*\.)+[a-z0-9]{2,24}))$", System.Text.RegularExpressions.RegexOptions.IgnoreCase);
                }
            catch
                {
                return false;
                }
            }
        #endregion

        #region 
        /// <summary>
        /// Looks up the subscriber's stored last name by szRIN and asks the membership service to
        /// confirm that szIdNo belongs to that name. On confirmation it records the id, an expiry
        /// date and extra bits in fmembval. It returns false for an empty szIdNo, for a missing
        /// subscriber (ToString on the null scalar throws inside the try) and for any other
        /// failure.
        /// </summary>
        public static bool AAU_Update(string szRIN, string szIdNo) 
            {
            OdbcCommand mydb = new OdbcCommand("SELECT szLast FROM _pelvito.subscribers WHERE widno=?", Global.conEvent());
            mydb.Parameters.AddWithValue("@widno", szRIN);
            mydb.Connection.Open();
            try
                {
                string szLast = mydb.ExecuteScalar().ToString().ToLower();

                MembershipLookupServiceClient _Client = new MembershipLookupServiceClient();

                //Verify the last name registered to the member file
                if (szIdNo.Length>0)
                    {
                    string strRes = _Client.Membership_Verify_LastName("<AAU_API_KEY>", "<AAU_ACCOUNT_ID>", szIdNo, szLast);

                    _Client.Close();
                    // Only the exact reply text "true" counts as verified; any other reply gives
                    // false.
                    if (strRes == "true")
                        {
                        // The expiry is September 15 of the current year, or of the next year from
                        // October on. A check made in October of year N gives N+1-09-15; a check
                        // in September of year N gives N-09-15.
                        string szExpr = "-09-15";
                        DateTime dt = DateTime.Now;
                        if (dt.Month>9)
                            dt = dt.AddYears(1);
                        szExpr = dt.Year + szExpr;
                        mydb.Parameters.Clear();
                        // This update runs as a plain command rather than through
                        // Global.ExecuteNonQuery, so it is not queued for live posting. The same
                        // holds for the WDSF and USA Dance updates below.
                        mydb.CommandText = "UPDATE _pelvito.subscribers SET idAAU=?, deAAU=?, fmembval=fmembval|0x30000000 WHERE wIdNo=?";
                        mydb.Parameters.AddWithValue("@idAAU", szIdNo);
                        mydb.Parameters.AddWithValue("@deAAU", szExpr);
                        mydb.Parameters.AddWithValue("@wIdNo", szRIN);
                        mydb.ExecuteNonQuery();
                        return true;
                        }
                    }
                }
            catch { }
            return false;
            }

        /// <summary>
        /// Fetches the person by numeric id; a non-numeric szIdNo throws inside the try and gives
        /// false. The person is accepted when their surname, lowered and passed through
        /// szAsciiOnly, equals the stored last name lowered.
        /// </summary>
        public static bool WDSF_Update(string szRIN, string szIdNo) 
            {
            OdbcCommand mydb = new OdbcCommand("SELECT szLast FROM _pelvito.subscribers WHERE widno=?", Global.conEvent());
            mydb.Parameters.AddWithValue("@widno", szRIN);
            mydb.Connection.Open();
            try
                {
                string szLast = mydb.ExecuteScalar().ToString().ToLower();

                if (szIdNo.Length>0)
                    {
                    Wdsf.Api.Client.Models.PersonDetail myWDSF = PELVITOLib.PELVITOLogin.WDSFClient().GetPerson(Int32.Parse(szIdNo));
                    if (szAsciiOnly(myWDSF.Surname.ToLower()) == szLast)
                        {
                        // Starts from a floor value and keeps the greatest ExpiresOn by string
                        // comparison, which follows date order for year-first text of equal
                        // length. A person with no licences is stored with the floor value.
                        string szExpr = "1900-01-01";
                        foreach (Wdsf.Api.Client.Models.License license in myWDSF.Licenses)
                            {
                            if (license.ExpiresOn.CompareTo(szExpr)>0)
                                szExpr = license.ExpiresOn;
                            }
                        mydb.Parameters.Clear();
                        mydb.CommandText = "UPDATE _pelvito.subscribers SET idWDSF=?, deWDSF=?, fMembVal = fMembVal|0x300 WHERE wIdNo=?";
                        mydb.Parameters.AddWithValue("@idWDSF", szIdNo);
                        mydb.Parameters.AddWithValue("@deWDSF", szExpr);
                        mydb.Parameters.AddWithValue("@wIdNo", szRIN);
                        mydb.ExecuteNonQuery();
                        return true;
                        }
                    }
                }
            catch { }
            return false;
            }


        /// <summary>
        /// Fetches the member record as XML from the registry by membership number. When the first
        /// member element's lastname matches the stored last name, it stores the number, the
        /// expdate text, the country and the low bits of fMembVal.
        /// </summary>
        public static bool USAD_Update(string szRIN, string szIdNo)
            {
            OdbcCommand mydb = new OdbcCommand("SELECT szLast FROM _pelvito.subscribers WHERE widno=?", Global.conEvent());
            mydb.Parameters.AddWithValue("@widno", szRIN);
            mydb.Connection.Open();
            try
                {
                string szLast = mydb.ExecuteScalar().ToString().ToLower();

                if (szIdNo.Length>0)
                    {
                    System.Xml.XmlDocument objXML = new System.Xml.XmlDocument();
                    // With no resolver and DTDs ignored, the document loads without fetching
                    // external entities or definitions.
                    objXML.XmlResolver = null;
                    System.Xml.XmlReaderSettings xmlSettings = new System.Xml.XmlReaderSettings();
                    xmlSettings.DtdProcessing = System.Xml.DtdProcessing.Ignore;
                    using (System.Xml.XmlReader xmlReader = System.Xml.XmlReader.Create("http://members.registry.example/?membnum=" + szIdNo + "&privatekey=<MEMBERSHIP_PRIVATE_KEY>", xmlSettings))
                        objXML.Load(xmlReader);
                    System.Xml.XmlNodeList nodeList = objXML.GetElementsByTagName("member");
                    // A missing member list fails the Count test. A member without a lastname
                    // element throws inside the try, which gives false.
                    if ((nodeList.Count>0) && (szAsciiOnly(nodeList[0]["lastname"].InnerText).ToLower()==szLast))
                        {
                        mydb.Parameters.Clear();
                        mydb.CommandText = "UPDATE _pelvito.subscribers SET idUSADance=?, deUSADance=?"
                                         + ", szCountry='United States', fMembVal=fMembVal|3 WHERE wIdNo=?";
                        mydb.Parameters.AddWithValue("@idUSADance", szIdNo);
                        mydb.Parameters.AddWithValue("@deUSADance", nodeList[0]["expdate"].InnerText);
                        mydb.Parameters.AddWithValue("@wIdNo", szRIN);
                        mydb.ExecuteNonQuery();
                        return true;
                        }
                    }
                }
            catch  
                {
                }
            return false;
            }
        #endregion

        /// <summary>
        /// Runs the command and, when live posting is on, queues a literal copy of it for the
        /// sentinel to replay online. The copy is inserted on the same connection and transaction
        /// as the change, so it commits or rolls back with it. A failure while queuing is logged
        /// and does not change the returned row count; a failure of the command itself propagates
        /// to the caller.
        /// </summary>
        public static int ExecuteNonQuery(OdbcCommand cmdIn)
            {
            int iRes = cmdIn.ExecuteNonQuery();

            if (fLive())
                {   // add to AR update queue: the statement as it ran, each ? replaced by its parameter's value
                try
                    {
                    System.Text.StringBuilder szQuery = new System.Text.StringBuilder();
                    int iPar = 0;
                    bool fQuote = false;
                    // Walks the text once and replaces each ? outside single quotes with the next
                    // parameter in order. A doubled quote toggles the state twice, so escaped
                    // quotes keep it right. Example: "UPDATE t SET a=? WHERE b='?'" with one
                    // parameter 5 becomes "UPDATE t SET a=5 WHERE b='?'". Any ? beyond the
                    // parameter count stays as it is.
                    foreach (char ch in cmdIn.CommandText)
                        {
                        if (ch == '\'')
                            fQuote = !fQuote;
                        if (ch != '?' || fQuote || iPar >= cmdIn.Parameters.Count)
                            szQuery.Append(ch);
                        else
                            szQuery.Append(SqlLiteral(cmdIn.Parameters[iPar++].Value));
                        }
                    OdbcCommand cmdLog = new OdbcCommand("INSERT INTO changelog (szQuery) VALUES (?)", cmdIn.Connection, cmdIn.Transaction);
                    cmdLog.Parameters.AddWithValue("@szQuery", szQuery.ToString());
                    cmdLog.ExecuteNonQuery();
                    }
                catch (Exception ex)
                    {
                    Global.WriteSystemLog(ex);
                    }
                }
            return iRes;
            }

        /// <summary>
        /// Turns a parameter value into MySQL literal text. Null or DBNull becomes NULL, a DateTime
        /// a quoted timestamp to the second, a bool 1 or 0, and anything else goes through the
        /// invariant culture so that 1.5 never becomes "1,5".
        /// </summary>
        static string SqlLiteral(object oValue)
            {
            if (oValue == null || oValue == DBNull.Value)
                return "NULL";
            if (oValue is DateTime)
                return "'" + ((DateTime)oValue).ToString("yyyy-MM-dd HH:mm:ss") + "'";
            // Backslash is doubled because MySQL's default mode treats it as an escape inside
            // string literals. A quote is doubled, so O'Neil becomes 'O''Neil'.
            if (oValue is string)
                return "'" + ((string)oValue).Replace("\\", "\\\\").Replace("'", "''") + "'";
            if (oValue is bool)
                return (bool)oValue ? "1" : "0";
            return Convert.ToString(oValue, System.Globalization.CultureInfo.InvariantCulture);
            }

        /// <summary>
        /// Posts the event code, an option word and an id to the listener, but only while
        /// mfDanceComp is set. ExecuteAsync returns at once and the callback ignores the response,
        /// so the caller never waits and never learns of failures. Exceptions raised while building
        /// the request are swallowed. SchedRecalc sends "heats" with the session id, and the
        /// sentinel sends "post" with "0".
        /// </summary>
        public static void DCUpdate(string szOpt, string szAlt) 
            {
            if (mfDanceComp)
                {
                try
                    {
                    RestSharp.RestClient client = new RestSharp.RestClient("http://dancecomp.io/api/danceos/listener");
                    RestSharp.RestRequest request = new RestSharp.RestRequest("/", RestSharp.Method.POST);
                    request.AddParameter("eventCode", Global.mszEvent);
                    request.AddParameter("opt", szOpt);
                    request.AddParameter("hid", szAlt);
                    request.AddHeader("content-type", "application/json");

                    client.ExecuteAsync(request, (response, handle) => 
                        {
                        // nothing to do here
                        }
                        );
                    }
                catch { }
                }
            }

        /// <summary>
        /// Maps a dance letter to its name, using the low byte of hid as the style code. Letters
        /// are decoded only when the style's low nibble is below 2, and unknown letters then become
        /// "Other". Otherwise only '#' and '@' are named, and every other case falls back to the
        /// style's label in mpbid_sty.
        /// </summary>
        public static string chDanceToStr(char ch, uint hid)
            {
            uint uchSty = (hid & 0xFF);
            string szSty = "";

            try
                {
                if ((uchSty & 0x0F) < 2)
                    {
                    switch (ch)
                        {
                        case 'W':
                            szSty = "Waltz";
                            break;

                        case 'T':
                            szSty = "Tango";
                            break;

                        case 'V':
                            szSty = "Viennese Waltz";
                            break;

                        case 'F':
                            szSty = "Foxtrot";
                            break;

                        case 'Q':
                            szSty = "Quickstep";
                            break;

                        case 'C':
                            szSty = "Cha Cha";
                            break;

                        case 'R':
                            szSty = "Rumba";
                            break;

                        case 'J':
                            szSty = "Jive";
                            break;

                        case 'B':
                            szSty = "Bolero";
                            break;

                        case 'H':
                            szSty = "Hustle";
                            break;

                        // Style byte 0x60 gives Merengue; every other style that reaches here
                        // gives Mambo.
                        case 'M':
                            if (uchSty == 0x60)
                                szSty = "Merengue";
                            else
                                szSty = "Mambo";
                            break;

                        case 'N':
                            szSty = "NC 2-Step";
                            break;

                        // The checks run in order, so 0x71, which also has bit 0x20 set, gives
                        // Swing rather than Samba. 0x21 gives Samba, and 0x01 gives Swing.
                        case 'S':
                            if (uchSty == 0x60)
                                szSty = "Salsa";
                            else if (uchSty == 0x71)
                                szSty = "Swing";
                            else if ((uchSty & 0x20) > 0 || uchSty == 0x50)
                                szSty = "Samba";
                            else
                                szSty = "Swing";
                            break;

                        // Uses the same Samba test as 'S': bit 0x20 or style 0x50 gives Paso Doble
                        // (e.g. 0x21), while 0x01 gives Peabody.
                        case 'P':
                            if ((uchSty & 0x20) > 0 || uchSty == 0x50)
                                szSty = "Paso Doble";
                            else
                                szSty = "Peabody";
                            break;

                        default:
                            szSty = "Other";
                            break;
                        }
                    }
                else
                    if (ch == '#')
                    szSty = "Solo";
                else if (ch == '@')
                    szSty = "Theatre Arts";

                // The name is still empty here only when the low nibble is 2 or more and the
                // letter is neither '#' nor '@'. If no label row exists, ExecuteScalar returns
                // null, ToString throws, and the error is logged while "" is returned.
                if (szSty == "")
                    {
                    OdbcCommand mydb = new OdbcCommand("SELECT szlabel FROM mpbid_sty WHERE bid=" + uchSty, conEvent());
                    mydb.Connection.Open();
                    szSty = mydb.ExecuteScalar().ToString();
                    mydb.Connection.Close();
                    }

                }
            catch (Exception ex)
                {
                WriteSystemLog(ex);
                }

            return szSty;
            }


        /// <summary>
        /// Builds a round suffix with a leading space, so callers can append it straight to an
        /// event name. Rounds 0 to 2 count back from the final by name; later rounds count forward
        /// from the first. With cRounds 5, iRound 4 gives " First Round" and iRound 3 gives "
        /// Second Round".
        /// </summary>
        public static string GetSzRound(int iRound, int cRounds, uint fEx) 
            {
            if (cRounds < 1) return "";
            string szRound = "";

            // Only the low byte of fEx is kept. Its bit 2 marks a repechage, which overrides the
            // round name.
            fEx &= 0xFF;

            try
                {
                if ((fEx & 2) != 0) // repechage here
                    szRound = " Repechage";
                else
                    {
                    if (iRound < 3)     // handle cases 'words' are used instead of numbers
                        {
                        switch (iRound)
                            {
                            case 0:
                                if (cRounds == 0) break;
                                szRound = " Final";
                                break;
                            case 1:
                                szRound = " Semi-Final";
                                break;
                            case 2:
                                szRound = " Quarter-Final";
                                break;
                            }
                        }
                    else
                        {
                        // A difference outside 1 to 8, including an iRound at or past cRounds,
                        // leaves the suffix empty.
                        switch (cRounds - iRound)
                            {
                            case 1:
                                szRound = " First Round";
                                break;
                            case 2:
                                szRound = " Second Round";
                                break;
                            case 3:
                                szRound = " Third Round";
                                break;
                            case 4:
                                szRound = " Fourth Round";
                                break;
                            case 5:
                                szRound = " Fifth Round";
                                break;
                            case 6:
                                szRound = " Sixth Round";
                                break;
                            case 7:
                                szRound = " Seventh Round";
                                break;
                            case 8:
                                szRound = " Eighth Round";
                                break;
                            }
                        }
                    }
                }
            catch (Exception ex)
                {
                WriteSystemLog(ex);
                }
            return szRound;
            }

        /// <summary>
        /// Recounts couples per heat from dbentry into dbheat.wccouples, for one session when
        /// curses is non-empty and for all heats otherwise. Unless the event is locked, it then
        /// makes a heat id above 0xFFFFFF run exactly when that heat has couples. These statements
        /// run as plain commands, so none is queued for live posting. A non-numeric curses throws
        /// from UInt32.Parse, and the error is logged.
        /// </summary>
        public static void SetCCouples(string curses)
            {
            try
                {
                OdbcCommand mydb = new OdbcCommand("", conEvent());
                mydb.Connection.Open();

                 // The count table is temporary and so belongs to this connection. It is dropped
                 // first so that a leftover copy on the same session cannot make CREATE fail.
                 mydb.CommandText = "DROP TABLE IF EXISTS heatcount";
                 mydb.ExecuteNonQuery();
                 mydb.CommandText = "CREATE Temporary TABLE heatcount ( `hid` BIGINT(20) UNSIGNED NOT NULL DEFAULT 0, `ccpl` INTEGER UNSIGNED NOT NULL DEFAULT 0)";
                 mydb.ExecuteNonQuery();

                 // Counts entries per heat id by joining entries to heats. Heats without entries
                 // get no row.
                 mydb.CommandText = "INSERT INTO heatcount SELECT uidht, COUNT(uidht) FROM dbentry, dbheat WHERE uidheat=uidht ";
                 if (curses.Length>0)
                     mydb.CommandText += " AND wcurses=" + UInt32.Parse(curses);
                 mydb.CommandText += " GROUP BY uidht";
                 mydb.ExecuteNonQuery();
                 // Zeroing first is needed because heats that lost all their entries have no row
                 // in heatcount, and the join update below would otherwise leave their old count
                 // in place.
                 mydb.CommandText = "UPDATE dbheat SET wccouples=0 ";
                 if (curses.Length>0)
                     mydb.CommandText += "WHERE wcurses=" + UInt32.Parse(curses);
                 mydb.ExecuteNonQuery();
                 mydb.CommandText = "UPDATE dbheat, heatcount SET wccouples=ccpl WHERE uidheat=hid";
                 mydb.ExecuteNonQuery();
                 mydb.CommandText = "DROP TABLE IF EXISTS heatcount";
                 mydb.ExecuteNonQuery();

                 if (!fLock())
                     {
                     // All heats are switched off first, and then those with couples are switched
                     // back on. The second statement is not limited by uidheat, so any row with
                     // couples gets fRun=1.
                     mydb.CommandText = "UPDATE dbheat SET fRun=0 WHERE uidheat>" + 0xFFFFFF;
                     mydb.ExecuteNonQuery();
                     mydb.CommandText = "UPDATE dbheat SET fRun=1 WHERE wccouples>0";
                     mydb.ExecuteNonQuery();
                     }

                mydb.Connection.Close();
                }
            catch (Exception ex)
                {
                WriteSystemLog(ex);
                }
            }

        /// <summary>
        /// Recomputes start times and heat numbers for the running heats of session wCurSes in
        /// wcurord order, then renumbers wcurord. The session's own dbheat row, where uidheat
        /// equals wCurSes, supplies the start time, the per-flight, per-dance and break durations,
        /// and the round count used to split flights. When the event is locked, stored numbers and
        /// stored start times are kept; otherwise numbering continues from earlier sessions. The
        /// per-heat updates go through Global.ExecuteNonQuery, so they reach live posting.
        /// </summary>
        public static void SchedRecalc(uint wCurSes)
            {
            OdbcCommand mydb = new OdbcCommand("", conEvent());
            mydb.Connection.Open();

            // A second command on the same open connection issues the per-row updates while mydb's
            // reader walks the heats.
            OdbcCommand mydbup = new OdbcCommand("", mydb.Connection);

            try
                {
                mydb.CommandText = "SELECT ltime, stime, etime, wcsecadj, crounds, wcurord FROM dbheat WHERE uidheat=" + wCurSes;
                OdbcDataReader myrd = mydb.ExecuteReader();

                if (!myrd.Read())
                    return;

                long curord = 0;
                long ltime = myrd.GetInt64(0);
                long ltime0 = ltime;
                long ltimePlus = myrd.GetInt64(1);
                long ltimeET = myrd.GetInt64(2);
                long lSchedAdj = myrd.GetInt64(3);
                long cRounds = myrd.GetInt64(4);

                long wBackOut = 0xFFFFFF;
                myrd.Close();

                // Refreshes couple counts and, unless the event is locked, run flags before any
                // heat is read.
                SetCCouples(wCurSes.ToString());

                if (!fLock())
                 {
                 // retrieve current counter value
                  SetCCouples(wCurSes.ToString());

                  mydb.CommandText = "UPDATE dbheat SET wHeatNo=0 WHERE frun=0";
                  mydb.ExecuteNonQuery();

                  // Numbering resumes after the highest heat number among running heats of earlier
                  // sessions; with none, the NULL leaves curord at 0. The value comes back as text
                  // through cast(... as char) and is read with Int32.Parse.
                  mydb.CommandText = "SELECT cast(max(wheatno) as char) FROM dbheat WHERE frun>0 AND uidheat>" + 0xFFFFFF + " AND wcurses<" + wCurSes;
                  myrd = mydb.ExecuteReader();
                  curord = 0;
                  if (myrd.Read())
                      if (!myrd.IsDBNull(0))
                          curord = Int32.Parse(myrd.GetString(0));
                  myrd.Close();
                  }

                 // Only running rows with ids above 0xFF are read, in their current order.
                 mydb.CommandText = "SELECT uidgroup, uidheat, uidbase, wcsecadj, length(szDances), wcflight, wccouples, iround, wheatno, stime, szDances FROM dbheat WHERE wcurses=" + wCurSes
                                 + " AND uidheat>0xFF AND frun>0 ORDER BY wcurord";
                 myrd = mydb.ExecuteReader();
                 while (myrd.Read())
                     {
                     long heatGroup = myrd.GetInt64(0);
                     long heatId = myrd.GetInt64(1);
                     long heatBase = myrd.GetInt64(2);
                     long cSecAdj = myrd.GetInt64(3);
                     long nLenDances = myrd.GetInt64(4);
                     long cFlight = myrd.GetInt64(5);
                     long cCouples = myrd.GetInt64(6);
                     long iRound = myrd.GetInt64(7);
                     string szDances = myrd.GetString(10);

                     try
                         {
                         // wBackOut holds the group of the last processed row. A row that repeats
                         // the previous row's nonzero group is skipped by continue and gets no
                         // update of its own, because the update from the group's first row covers
                         // the whole group.
                         if ((heatGroup == 0) || (heatGroup != wBackOut))
                             {
                             // A locked event keeps the stored wheatno. Otherwise only real heats,
                             // with ids above 0xFFFFFF, take the next number, and groups and
                             // breaks reuse the last one.
                             if (fLock())
                                 curord = myrd.GetInt64(8);
                             else if (heatId > 0xFFFFFF)
                                 curord++;


                             wBackOut = heatGroup;
                             // When there is no flight count, a missing couple count is first
                             // estimated as 6 × 2^iRound, which gives 12 for iRound 1. That count
                             // is then split over cRounds from the session row and rounded up, so
                             // 12 couples over 5 gives 3 flights.
                             if (cFlight == 0)
                                 {
                                 if (cCouples == 0)
                                     cCouples = (uint)6 * (uint)Math.Pow(2, iRound);

                                 cFlight = (uint)Math.Ceiling((double)cCouples / (double)cRounds);
                                 }

                             // Ids below 0xFFFFFF are groups or breaks, so their behaviour comes
                             // from the base heat's low byte.
                             long heatSty = (heatId & 0xFF);
                             if (heatId < 0xFFFFFF)     // if its a heat, pick up the heat behavior
                                 heatSty = (heatBase & 0xFF);

                             if ((heatSty & 0x0E) != 0)      // we have R's, T's, and F's in there
                                 nLenDances = 1;             // use 1 as the dance count to avoid multiplying by the number of dances

                             // The time units are dances × flights, or flights alone for styles
                             // with any of bits 0x0E set. For example, 3 dances in 2 flights gives
                             // 6.
                             nLenDances = (int)(nLenDances * cFlight);


                             // calculate ltime0 to use at the end to determine whether we should update the
                             // pointer on the display, or not, because we are waiting for the result form the
                             // floor manager

                             // if this is a break, then just add the time to the end of the schedule
                             // this is checked first because the break could contain a flight for legacy reasons
                             if (((heatSty & 0xFF) > 0x80))
                                 {
                                 // Style bytes above 0x80 are breaks. Only the fixed break length
                                 // is added to the row's own wcsecadj, with no dance time, even
                                 // when a flight count is present.
                                 cSecAdj += (int)lSchedAdj;
                                 }
                             else // Do they have to go out more than once, so just add in the extra flight time
                             if ((heatSty & 0x0E) != 0)     // check for R's, T's, and F's
                                 {
                                 // Flight-based styles add the per-flight time once for each
                                 // flight.
                                 cSecAdj += (int)(ltimePlus * nLenDances);
                                 }
                             else if (nLenDances == 0)      // manual stepping, do not add anything
                                 {
                                 nLenDances = 0;
                                 }
                             else if (szDances[0]=='#')
                                 {   // solo competition
                                 // Solos replace the row's adjustment with break length × couples
                                 // instead of adding to it; 8 couples at 120 seconds give 960.
                                 cSecAdj = (int)(cCouples * lSchedAdj);
                                 }
                             else if (szDances[0]=='@')
                                 {   // Theatre Arts
                                 cSecAdj += (int)lSchedAdj;
                                 }
                             else if ((heatSty==0x50) || (heatSty == 0x51))  // Brazil competitions
                                 {   // calculate using the schedule time (in seconds) to calculate final
                                 // These styles use half the per-dance time, so 6 units at 90
                                 // seconds add 270.
                                 cSecAdj += (int)(ltimeET * nLenDances / 2);
                                 }
                             // else take the heat time and add in the dance count
                             else
                                 cSecAdj += (int)(ltimeET * nLenDances);


                             // ltime0 keeps this heat's start, which is written below as its
                             // ltime; ltime moves on to the next heat's start.
                             ltime0 = ltime;


                             ltime += (int)cSecAdj;
                            

                             // On a locked event, a heat with a stored start time keeps that time,
                             // and the next heat is timed from it, so manual times anchor the rest
                             // of the session.
                             if (fLock())
                                 {
                                 long lSchedTime = (int)myrd.GetInt64(9);
                                 if (lSchedTime != 0)
                                     {
                                     ltime0 = lSchedTime;
                                     ltime = lSchedTime + cSecAdj;
                                     }
                                 }
                             }
                         else
                             continue;
                         }
                     catch (Exception ex)
                         {
                         Global.WriteSystemLog(ex);
                         }

                     // Real heats and group rows get their start time and number, and for a group
                     // the update covers every row that shares uidgroup. An ungrouped heat with a
                     // nonzero round also passes its number to the rows whose uidbase is this
                     // heat.
                     if ((heatId > 0xFFFFFF) || ((heatGroup != 0) && (heatId > 255)))     // this is a heat or a group        >0xFFFFFF
                         {
                         mydbup.CommandText = "UPDATE dbheat SET ltime=" + ltime0 + ", wheatno=" + curord + " WHERE ";
                         if (heatGroup != 0)
                             mydbup.CommandText += " uidgroup=" + heatGroup;
                         else
                             {
                             mydbup.CommandText += " uidheat=" + heatId;
                             // The heat's own time update runs here so that the command text can
                             // be reused for the uidbase update, which the shared call after the
                             // if then runs.
                             if (iRound != 0)
                                 {
                                 ExecuteNonQuery(mydbup);
                                 mydbup.CommandText = "UPDATE dbheat SET wheatno=" + curord + " WHERE  uidbase=" + heatId;
                                 }
                             }
                         }
                     else                                               // this is a break    ==0xFF
                         {
                         // Breaks get only a start time and keep their heat number.
                         mydbup.CommandText = "UPDATE dbheat SET ltime=" + ltime0 + " WHERE uidheat=" + heatId;
                         }
                     ExecuteNonQuery(mydbup);
                     }
                myrd.Close();

                // zero out all values in non-running heats
                mydb.CommandText = "UPDATE dbheat SET wcurord=0 WHERE frun=0";
                ExecuteNonQuery(mydb);
                // @t1 is a connection variable, so the reset and the numbering must run on the
                // same open connection, as they do here.
                mydb.CommandText = "SET @t1:=0;";
                ExecuteNonQuery(mydb);
                mydb.CommandText = "UPDATE dbheat SET wcurord=(wcurses*0xFFFF)+(@t1:=(@t1+1)) WHERE wcurses=" + wCurSes + " and frun>0  AND uidheat> " + 0xFF + " ORDER BY wcurord";
                ExecuteNonQuery(mydb);

                mydb.Connection.Close();

                // Runs only after the reader and the connection are closed, so it announces the
                // finished schedule.
                DCUpdate("heats", wCurSes.ToString());
                }
            catch (Exception ex)
                {
                WriteSystemLog(ex);
                }
            }
        #region Page protection & Credentials

        // the cookies through which the server grants rights, each sent with a keyed signature of its value
        // (the key is made at each start); one that comes back without it counts as "0", a Priv as none
        static readonly string[] rgszSigned = { "Priv", "Manage", "AcctID" };
        /// <summary>
        /// A fresh 32-byte random key is made each time the class loads. Signatures issued before a
        /// restart then no longer match, and those cookies are treated as unsigned.
        /// </summary>
        static readonly byte[] rgbCookieKey = NewCookieKey();

        static byte[] NewCookieKey()
            {
            byte[] rgb = new byte[32];
            new System.Security.Cryptography.RNGCryptoServiceProvider().GetBytes(rgb);
            return rgb;
            }

        /// <summary>
        /// Computes HMAC-SHA256 of "name=value" with the key and returns it as upper-case hex
        /// without dashes. Because the name is included, a signed value of one cookie cannot pass
        /// as another cookie.
        /// </summary>
        static string SzCookieSig(string szName, string szValue)
            {
            using (System.Security.Cryptography.HMACSHA256 hmac = new System.Security.Cryptography.HMACSHA256(rgbCookieKey))
                return BitConverter.ToString(hmac.ComputeHash(System.Text.Encoding.UTF8.GetBytes(szName + "=" + szValue))).Replace("-", "");
            }

        /// <summary>
        /// Runs before each request's handlers. A rights cookie whose "&lt;name&gt;Sig" companion
        /// is missing or does not match is downgraded: Priv is removed, so VerifyCreds redirects
        /// and IsMaster returns false, and Manage or AcctID is set to "0". Cookies that are absent
        /// stay absent.
        /// </summary>
        protected void Application_BeginRequest(object sender, EventArgs e)
            {
            foreach (string szName in rgszSigned)
                {
                HttpCookie cookie = Request.Cookies[szName], sig = Request.Cookies[szName + "Sig"];
                if (cookie == null || (sig != null && sig.Value == SzCookieSig(szName, cookie.Value ?? "")))
                    continue;
                if (szName == "Priv")
                    Request.Cookies.Remove(szName);
                else
                    cookie.Value = "0";
                }
            }

        /// <summary>
        /// After the handlers run, every rights cookie set on the response gets a fresh signature
        /// cookie with the same expiry and path, so the pair travels and expires together. Cookies
        /// set through SetCookie are signed here as well.
        /// </summary>
        protected void Application_EndRequest(object sender, EventArgs e)
            {
            foreach (string szName in rgszSigned)
                if (Array.IndexOf(Response.Cookies.AllKeys, szName) >= 0)
                    {
                    HttpCookie cookie = Response.Cookies[szName], sig = Response.Cookies[szName + "Sig"];
                    sig.Value = SzCookieSig(szName, cookie.Value ?? "");
                    sig.Expires = cookie.Expires;
                    sig.Path = cookie.Path;
                    }
            }

        /// <summary>
        /// Reads the privilege mask as hex from the sixth character of Priv onward and redirects to
        /// the start page with Warn=&lt;page bits&gt; unless the page's bit is in the mask. For
        /// example, a mask part "1F" allows page 0x04 but not page 0x20. A missing or short cookie,
        /// non-hex text, or more than eight hex digits all end in the same redirect.
        /// </summary>
        public static void VerifyCreds(long wPage)
            {
            long wPriv = 0;
            try
                {
                string szCreds = HttpContext.Current.Request.Cookies["Priv"].Value;
                wPriv = Int32.Parse(szCreds.Substring(5), System.Globalization.NumberStyles.HexNumber);
                string szDiv = szCreds.Substring(0, 3);

                if ((wPage & wPriv) == 0)
                    HttpContext.Current.Response.Redirect("../default.aspx?Warn=" + wPage);
                }
            catch
                {
                HttpContext.Current.Response.Redirect("../default.aspx?Warn=" + wPage);
                }
            }

        // sets a cookie in the response and in this request, as .NET does when a response cookie is set
        // (Mono keeps the two collections apart)
        public static void SetCookie(string szName, string szValue)
            {
            HttpContext.Current.Response.Cookies[szName].Value = szValue;
            if (HttpContext.Current.Request.Cookies[szName] == null)
                HttpContext.Current.Request.Cookies.Add(new HttpCookie(szName, szValue));
            else
                HttpContext.Current.Request.Cookies[szName].Value = szValue;
            }

        /// <summary>
        /// Returns true when bit 1 of the Priv mask is set. The mask is read as in VerifyCreds but
        /// unsigned, and any failure gives false.
        /// </summary>
        public static bool IsMaster()
            {
            try
                {
                string szCreds = HttpContext.Current.Request.Cookies["Priv"].Value;
                uint wPriv = UInt32.Parse(szCreds.Substring(5), System.Globalization.NumberStyles.HexNumber);
                return ((1 & wPriv) != 0);
                }
            catch
                {
                return false;
                }
            }
        #endregion

        #region Common counting code
        /// <summary>
        /// Works out the package credit for an account's entries, or for one person when lidIndiv
        /// is nonzero. It writes each entry's credited amount into dbentry.wfeedue and returns
        /// their sum. Every entry's wfeedue in the table is cleared first, so the result reflects
        /// only the ticket rows found by this call. It runs on the caller's open connection and
        /// returns 0 when no qualifying ticket exists.
        /// </summary>
        public static int CalcPkgDisc(int lidIndiv, uint wAcctId, OdbcConnection connect)
            {
            int iDisc = 0;
            string szLeads = "";

            OdbcCommand mydb = new OdbcCommand("", connect);
            mydb.CommandText = "Update dbentry SET wfeedue=0";
            ExecuteNonQuery(mydb);

            // Joins the account's pass tickets with seats to their sale rows and keeps those whose
            // space-padded member list names a person on an entry.
            mydb.CommandText = "SELECT DISTINCT cSeat, cAvail, szmembList, fPass FROM dbtix as tx, dbsale as sl, dbentry WHERE leown=" + wAcctId + " AND fPass>0 AND cSeat>0 AND tx.szsectid=sl.szsectid AND tx.szpackage=sl.szpackage AND tx.szsession=sl.szsession";
            if (lidIndiv != 0)
                mydb.CommandText += " AND INSTR(szmemblist,' " + lidIndiv + " ') >0 ";
            else
                mydb.CommandText += " AND (INSTR(szmemblist,cast(CONCAT(' ',lidlead,' ') as char)) >0 OR  INSTR(szmemblist,cast(CONCAT(' ',lidfollow,' ')as char)))";

            OdbcDataReader myrd = mydb.ExecuteReader();
            if (myrd.HasRows)
                {
                OdbcCommand mydb2 = new OdbcCommand("", connect);
                while (myrd.Read())
                    {
                    if (myrd.GetString(2).Length > 0) // andit has a partner
                        {
                        uint uiSeat = (uint)myrd.GetInt64(0);
                        uint uiAvail = (uint)myrd.GetInt64(1);

                        if ((uiSeat != 0) || (uiAvail != 0))
                            {
                            // " 12 34 " becomes "12,34" for the IN lists below. When lidIndiv is
                            // set, the single person's id replaces the list.
                            string szMember = myrd.GetString(2).Trim().Replace(' ', ',');
                            if (lidIndiv != 0)
                                szMember = lidIndiv.ToString();

                            string szfilter = " leown=" + wAcctId;
                            szfilter += " AND (lidlead IN (" + szMember + ") OR lidfollow IN (" + szMember + "))";
                            // A pass type above 7 in the low nibble of fPass covers heats with
                            // uidht below 0x30000000; lower types cover entries above 0x30000000.
                            if ((myrd.GetInt64(3) & 0x0F) > 7)
                                szfilter += " AND uidheat>0xFFFFFF AND uidht<0x30000000";
                            else
                                szfilter += " AND uidht>0x30000000";

                            // Paired credit: entries not yet credited take their heat's wpkgdisc.
                            // This applies first to direct heats, then to entries whose heat id
                            // has a low byte above 0x80 and whose heat row is that id with its low
                            // seven bits cleared. Because only rows still at 0 are touched, a
                            // later ticket cannot raise an entry that is already credited.
                            if (uiSeat == 1)  // this is a paired credit
                                {
                                mydb2.CommandText = "UPDATE dbentry, dbheat SET wfeedue=Greatest(wfeedue,wpkgdisc)"
                                                  + " WHERE wfeedue=0 AND uidheat=uidht AND " + szfilter;
                                ExecuteNonQuery(mydb2);

                                mydb2.CommandText = "UPDATE dbentry, dbheat SET wfeedue=Greatest(wfeedue,wpkgdisc)"
                                                  + " WHERE wfeedue=0 AND (uidht&0xFF>0x80 AND uidheat=(uidht&0xFFFFFF80))" + " AND " + szfilter;
                                ExecuteNonQuery(mydb2);
                                }
                            else if (uiAvail == 0)    // this is a straight ballroom seat credit
                                {
                                // Seat credit: each matching entry gets at least its event fee /
                                // 100 × seats, and GREATEST keeps a larger credit from an earlier
                                // ticket.
                                mydb2.CommandText = "Update dbentry, dbheat SET wfeedue=Greatest(wfeedue, (weventFee/100)*" + uiSeat + ") WHERE " + szfilter;
                                ExecuteNonQuery(mydb2);
                                }
                            else                        // this is a solo competition / independent comp ticket
                                {
                                // @t1 is a running balance on the connection, and each updated row
                                // takes cSeat while the balance stays non-negative. With cAvail
                                // 100 and cSeat 30, three rows get 30 and the fourth gets 0. Only
                                // entries whose fee is at least cSeat qualify, and rows are taken
                                // in whatever order MySQL updates them.
                                mydb2.CommandText = "SET @t1:=" + uiAvail + ";";
                                mydb2.ExecuteNonQuery();
                                mydb2.CommandText = "Update dbentry, dbheat SET wfeedue=Greatest(wfeedue, if((@t1:=(@t1-" + uiSeat + "))>=0," + uiSeat + ",0))"
                                                  + " WHERE  " + szfilter + " AND weventfee>=" + uiSeat;
                                ExecuteNonQuery(mydb2);
                                }
                            szLeads += szMember + ",";
                            }
                        }
                    }
                myrd.Close();

                if (szLeads.Length > 0)
                    {
                    szLeads = szLeads.Substring(0, szLeads.Length - 1);

                    // Sums the credits for everyone covered, or for the single person. A NULL sum
                    // leaves the result at 0, and the decimal is truncated to int.
                    mydb.CommandText = "SELECT sum(wfeedue)  FROM dbentry WHERE";
                    if (lidIndiv != 0)
                        mydb.CommandText += " lidlead =" + lidIndiv + " OR lidfollow =" + lidIndiv + " ";
                    else
                        mydb.CommandText += " lidlead in(" + szLeads + ") or lidfollow in (" + szLeads + ")";

                    myrd = mydb.ExecuteReader();
                    if (myrd.Read())
                        if (!myrd.IsDBNull(0))
                            {
                            iDisc = (int)myrd.GetDecimal(0);
                            }
                    }
                }
            myrd.Close();           

            return iDisc;
            }

        /// <summary>
        /// Returns an account discount in the same units as the fees it sums. A positive wdiscount
        /// percentage applies to everything the account owes; otherwise a tiered early-entry
        /// discount applies to the account's web entries. Each scalar is parsed as "0" + value, so
        /// a NULL or missing result counts as 0.
        /// </summary>
        public static int CalcAcctDisc(uint acctId, OdbcConnection connect) 
            {
            OdbcCommand mydb = new OdbcCommand("", connect);

            mydb.CommandText = "SELECT wdiscount FROM dbacct WHERE lacctid=" + acctId;
            int ipercent = Int32.Parse("0" + mydb.ExecuteScalar());
            int idisc = 0;

            if (ipercent > 0)
                {
                mydb.CommandText = "SELECT SUM(wsubtotal) FROM dbsale WHERE lsown="+acctId;
                int Amt = Int32.Parse("0"+mydb.ExecuteScalar());

                mydb.CommandText = "SELECT SUM(weventfee) FROM dbentry WHERE leown=" + acctId;
                Amt += Int32.Parse("0" + mydb.ExecuteScalar());

                mydb.CommandText = "SELECT SUM(wRegFee) FROM dbcomp WHERE lcown=" + acctId;
                Amt += Int32.Parse("0" + mydb.ExecuteScalar());

                // Integer division truncates, so 12345 at 10 percent gives 1234.
                idisc = (Amt * ipercent) / 100;
                }
            else
                {
                // Calculate current early entry discounts.

                // we are going to figure out what discount to give, then multiply that by
                // the number of discount-eligible entries in the account
                int cEntries = 0, iEntryDiscTarget = 0;
                // Counts and totals the account's web-entered entries that have the high bit of
                // uidht set. SIGNED makes the sum come back as integer text that Int32.Parse
                // accepts.
                mydb.CommandText = "SELECT COUNT(*),CAST(SUM(weventfee) AS SIGNED) FROM dbentry WHERE leown=" + acctId + " AND uidht&0x80000000 !=0 AND fweb!=0";
                OdbcDataReader myrd = mydb.ExecuteReader();
                if (myrd.Read())
                    {
                    cEntries = (int)myrd.GetInt64(0);
                    iEntryDiscTarget = Int32.Parse("0" + myrd.GetValue(1).ToString());
                    }
                myrd.Close();

                if ((cEntries>0) && (iEntryDiscTarget>0))
                    {
                    mydb.CommandText = "SELECT wCEDiscA, wCEDiscB, wCEDiscC, wPCDiscA, wPCDiscB, wPCDiscC FROM _pelvito.gdbevent WHERE szid='" + Global.szEvt()  + "'";
                    myrd = mydb.ExecuteReader();
                    if (myrd.Read())
                        {
                        // Tiers are checked from highest to lowest and need strictly more entries
                        // than the threshold. With thresholds 5, 10 and 20, twelve entries get the
                        // middle percentage and five entries get none.
                        if (cEntries > myrd.GetInt64(2))
                            idisc = (iEntryDiscTarget * (int)myrd.GetInt64(5)) / 100;
                        else if (cEntries > myrd.GetInt64(1))
                            idisc = (iEntryDiscTarget * (int)myrd.GetInt64(4)) / 100;
                        else if (cEntries > myrd.GetInt64(0))
                            idisc = (iEntryDiscTarget * (int)myrd.GetInt64(3)) / 100;
                        }
                    myrd.Close();
                    }
                }
            return idisc;
            }

        #endregion
        // Remove non-Ascii chars 
        public static string szAsciiOnly(string szIn) 
            {
            // Round-trips the text through code page 1251 and the ASCII decoder, so any byte above
            // 127 comes out as '?'. It then trims the result and turns both kinds of quote mark
            // into backticks.
            return System.Text.Encoding.ASCII.GetString((System.Text.Encoding.GetEncoding(1251)).GetBytes(szIn)).Trim().Replace('"', '`').Replace("'","`");
            }

        /// <summary>
        /// Recomputes the entry-based licence fee for event szEv on the online database and returns
        /// the total of all the event's billing rows. The command is created on conEvent, but its
        /// connection is replaced by the online one before it is opened. Events starting on or
        /// before the cutoff leave their billing rows untouched.
        /// </summary>
        public static long wCalcFees(string szEv)
            {
            DateTime dEvent = new DateTime(0);
            OdbcCommand command = new OdbcCommand("SELECT dstart FROM _pelvito.gdbevent  WHERE szid=?", conEvent());
            command.Parameters.AddWithValue("@szid", szEv);
            command.Connection = PELVITOLib.PELVITOLogin.conOnline();
            command.Connection.Open();
            dEvent = (DateTime)command.ExecuteScalar();
            command.Parameters.Clear();
            // Backticks are stripped so the id can sit inside backtick quoting as the database
            // name.
            string szDb = "`" + szEv.Replace("`", "") + "`";
            
            if (dEvent>new DateTime(2016,5,15))
                {
                // New pricing scheme counts paid people NOT paired
                command.CommandText = "SELECT cast(count(*) as unsigned) FROM " + szDb + ".dbentry WHERE uidht>0xFFFFFF";
                UInt32 dEnum = UInt32.Parse("0"+command.ExecuteScalar());


                command.CommandText = "SELECT cast(count(*) as unsigned) FROM " + szDb + ".dbentry WHERE (uidht & 0xFF000000) IN (0x40000000,0x41000000,0x45000000,0x46000000) AND weventfee=0 ";
                // Free entries with the listed id prefixes count only beyond the first 2000, so
                // 2100 free entries remove 100 from the paid count.
                int iFree = int.Parse("0" + command.ExecuteScalar()) - 2000;
                if (iFree>0)
                    dEnum -= (UInt32)iFree; // remove free couples and instructors beyond the first 2000 from the count

                // $.30/paid entry
                dEnum = (uint)(dEnum * 0.30);
                
                // remove the current entry, if any.
                command.CommandText = "DELETE FROM _pelvito.gdbilling WHERE szEventId=? AND szDesc='Entry Based License Fee'";
                command.Parameters.AddWithValue("@szEventId", szEv);
                command.ExecuteNonQuery();
                if (dEnum>0)
                    {
                    // Worked through: 2400 counted entries give 720, which is above 600, so the
                    // fee is 670; 1900 give 570, which is capped at 550. Because the old row was
                    // deleted above, a repeated call replaces the fee rather than adding to it.
                    if (dEnum > 600)
                        dEnum -= 50;
                    else if (dEnum>550)
                        dEnum = 550;
                    command.CommandText = "INSERT INTO _pelvito.gdbilling (szEventId, szDesc, wAmount) VALUES  (?"
                        + ",'Entry Based License Fee'," + dEnum + ")";
                    command.ExecuteNonQuery();
                    }
                command.Parameters.Clear();
                }
            // The total covers every billing row of the event, not only the fee written above.
            command.CommandText = "SELECT coalesce(sum(wamount),0) FROM _pelvito.gdbilling where szeventid=?";
            command.Parameters.AddWithValue("@szeventid", szEv);
            long lRes = Int64.Parse(command.ExecuteScalar().ToString());
            command.Connection.Close();
            return lRes;
            }

        /// <summary>
        /// Turns a hex heat id into "&lt;short division&gt; &lt;short age&gt; &lt;skill&gt;
        /// &lt;style&gt;" by looking up each byte in the mpbid tables; "01020304" reads division 1,
        /// age 2, skill 3 and style 4. Text that is not hex, or an id with a byte missing from its
        /// table, comes back as the input with "0x" in front.
        /// </summary>
        public static string BuildEventDesc(string szHeatId)
            {
            szHeatId = "0x" + szHeatId;

            ulong uHeat;
            if (!UInt64.TryParse(szHeatId.Substring(2), System.Globalization.NumberStyles.HexNumber, null, out uHeat))
                return szHeatId;
            string szHeat = uHeat.ToString();

            // now, put together the Event Description
            string szEventSQLCmd = "SELECT cast(concat(iv.szshort,' ',ie.szshort, ' ',il.szlabel,' ',iy.szlabel) as char) as event ";

            szEventSQLCmd += "FROM mpbid_div as iv, mpbid_age as ie, mpbid_skl as il, mpbid_sty as iy ";

            // The id goes into the SQL as a decimal number parsed above, so only digits reach the
            // query text.
            szEventSQLCmd += "WHERE ("+szHeat+">>24)&0xFF = iv.bid and ("+szHeat+">>16)&0xFF = ie.bid and ("+szHeat+">>8)&0xFF = il.bid and "+szHeat+"&0xFF = iy.bid ";

            OdbcCommand mydb = new OdbcCommand(szEventSQLCmd, conEvent());
            mydb.Connection.Open();

            string szRet = szHeatId;
            try
                {
                szRet = mydb.ExecuteScalar().ToString();
                }
            catch { };
            mydb.Connection.Close();
            return szRet;
            }

        #region Globals
        /// <summary>
        /// Queries the title from the event table on every call, unlike szTitl, which returns the
        /// value cached at start-up.
        /// </summary>
        public static string szEvtTitle() 
            {
            OdbcCommand mydb = new OdbcCommand("SELECT szTitle  FROM _pelvito.gdbevent WHERE szid='" + szEvt() + "'", conEvent());
            mydb.Connection.Open();
            string szTitle = mydb.ExecuteScalar().ToString();
            mydb.Connection.Close();
            return szTitle;
            }

        /// <summary>
        /// Reports the locked flag, which makes SetCCouples and SchedRecalc keep stored run flags,
        /// heat numbers and start times.
        /// </summary>
        public static bool fLock()
            {
            return mfLocked;
            }

        public static void fLock(bool fSet)
            {
            mfLocked = fSet;
            }

        public static string szEvt()
            {
            return mszEvent;
            }

        public static void szEvt(string szIn)
            {
            mszEvent = szIn;
            }

        public static string szTitl()
            {
            return mszTitle;
            }

        public static void szTitl(string szIn)
            {
            mszTitle = szIn;
            }

        public static bool fLive()
            {
            return mfLive;
            }

        /// <summary>
        /// Returns the value just stored, so a caller can set and test it in one expression.
        /// ExecuteNonQuery sees the change at once, but starting or stopping the sentinel is left
        /// to the caller.
        /// </summary>
        public static bool fLive(bool fIn)
            {
            return (mfLive = fIn);
            }

        public static bool fAuto1D()
            {
            return mfAuto1D;
            }
        public static bool fAuto1D(bool fIn)
            {
            return (Global.mfAuto1D = fIn);
            }

        public static bool fLiveStat()
            {
            return mfLiveStat;
            }

        public static bool fLiveStat(bool fIn)
            {
            return (mfLiveStat = fIn);
            }

        public static bool fLiveHeat()
            {
            return mfLiveHeat;
            }

        public static bool fLiveHeat(bool fIn)
            {
            return (mfLiveHeat = fIn);
            }

        public static bool fLiveOpen()
            {
            return mfLiveOpen;
            }

        public static bool fLiveOpen(bool fIn)
            {
            return (mfLiveOpen = fIn);
            }

        public static bool fDanceComp()
            {
            return mfDanceComp;
            }

        public static bool fDanceComp(bool fIn)
            {
            return (mfDanceComp = fIn);
            }

        /// <summary>
        /// The count is computed from dbofficial at start-up and again in InitCategories.
        /// </summary>
        public static uint cJudges()
            {
            return mcJudges;
            }

        #endregion

        #region Backup / Sentinal Threads
        /// <summary>
        /// Starts at most one backup thread; a call while the field is set does nothing.
        /// </summary>
        public static void BackupStart()
            {
            if (threadBackup == null)
                {
                threadBackup = new System.Threading.Thread(new System.Threading.ThreadStart(BackupEvent));
                threadBackup.Start();
                }
            }

        public static void BackupStop()
            {
            if (threadBackup != null)
                {
                threadBackup.Abort();
                threadBackup = null;
                }
            }

        /// <summary>
        /// Lists the event's MySQL data directory once, then every ten minutes copies those files
        /// into szBackup plus the event id, overwriting earlier copies. Files created after the
        /// listing are not picked up until the thread restarts. If the listing fails, the thread
        /// logs the failure and ends.
        /// </summary>
        public static void BackupEvent()
            {
            System.IO.FileInfo[] files = null;
            try
                {
                System.IO.DirectoryInfo dinfo = new System.IO.DirectoryInfo(@"C:\ProgramData\MySQL\MySQL Server 5.1\data\" + mszEvent);
                files = dinfo.GetFiles();
                }
            catch
                {
                WriteSystemLog("Backup Failed");
                return;
                }

            while(true)
                {
                try
                    {
                    // A file that fails to copy ends the current pass for the remaining files, and
                    // the loop then waits another ten minutes.
                    foreach (System.IO.FileInfo finfo in files)
                        finfo.CopyTo(System.IO.Path.Combine(szBackup + mszEvent, finfo.Name), true);
                    System.Threading.Thread.Sleep(600000);
                    }
                catch (Exception ex)
                    {
                    WriteSystemLog(ex);
                    System.Threading.Thread.Sleep(600000);
                    }
                }
            }


        // restarts the application, so that start-up reads the event's flags again
        public static void DoRecycle()
            {
            HttpRuntime.UnloadAppDomain();
            }


        /// <summary>
        /// Interrupts the sentinel's sleep so that it posts queued changes now instead of waiting
        /// out the 2.5 minutes.
        /// </summary>
        public static void LiveSentinalProcess()
            {
            if (threadLive != null)
                threadLive.Interrupt();
            }


        /// <summary>
        /// Starts at most one sentinel thread. If creation fails, the field is cleared so a later
        /// call can try again.
        /// </summary>
        public static void LiveSentinalStart()
            {
            try
                {
                if (threadLive == null)
                    {
                    threadLive = new System.Threading.Thread(new System.Threading.ThreadStart(LiveSentinal));
                    threadLive.Start();
                    }
                }
            catch(Exception ex)
                {
                threadLive = null;
                WriteSystemLog(ex);
                }
            }


        public static void LiveSentinalStop()
            {
            if (threadLive != null)
                {
                threadLive.Abort();
                threadLive = null;
                }
            }


        /// <summary>
        /// Loops without end: it sleeps, checks the network and that the results host resolves,
        /// then replays the queued changelog statements on the online copy of the event database
        /// and deletes them locally. A failed network or name check ends the loop. threadLive is
        /// left set, so LiveSentinalStart will not start another thread until LiveSentinalStop
        /// clears it.
        /// </summary>
        public static void LiveSentinal()
            {
            OdbcCommand mydblocal = new OdbcCommand("", Global.conEvent());
            OdbcCommand mydbremote = new OdbcCommand("", PELVITOLib.PELVITOLogin.conOnline());
            OdbcDataReader myrd = null;

            while (true)
                {
                try
                    {
                    System.Threading.Thread.Sleep(150000);     // sleep for 2.5 minutes
                    }
                catch
                    {
                    // An interrupt while threadLive is still set means LiveSentinalProcess asked
                    // for an early post, so the loop carries on. Once LiveSentinalStop has cleared
                    // the field, the loop ends.
                    if (threadLive == null)
                        break;
                    }

                try
                    {
                    if (!System.Net.NetworkInformation.NetworkInterface.GetIsNetworkAvailable())
                        {
                        WriteSystemLog("Live Post Failed - no network");
                        break;
                        }
                    }
                catch (Exception ex)
                    {
                    WriteSystemLog(ex, "Live Post Failed");
                    break;
                    }

                try
                    {
                    System.Net.Dns.GetHostEntry("www.results.example");
                    }
                catch
                    {
                    WriteSystemLog("Live Post Failed - can't find www.results.example");
                    break;
                    }

                // at this point we have a good ODBC connection and a live website, so go ahead to post any 
                // accumulated data to the internet

                try
                    {
                    string szRows = "";
                    // Statements replay in id order, which is the order they were queued, so later
                    // changes land after earlier ones.
                    mydblocal.CommandText = "SELECT id, szQuery FROM changelog ORDER BY id";
                    mydblocal.Connection.Open();
                    myrd = mydblocal.ExecuteReader();
                    if (myrd.HasRows)
                        {
                        // A five-second connect limit keeps one pass from hanging on an
                        // unreachable online server.
                        mydbremote.Connection.ConnectionTimeout = 5;
                        mydbremote.Connection.Open();
                        mydbremote.Connection.ChangeDatabase(mszEvent);
                        while (myrd.Read())
                            {
                            // Ids are collected as ",4,5,7", and the leading comma is cut off for
                            // the IN list. Only rows replayed in this pass are deleted, so rows
                            // queued in the meantime stay for the next pass. If any replay fails,
                            // nothing is deleted, and the whole batch, including statements
                            // already applied, is sent again next time.
                            szRows += "," + myrd.GetInt32(0);
                            mydbremote.CommandText = myrd.GetString(1);
                            mydbremote.ExecuteNonQuery();
                            }
                        myrd.Close();
                        mydbremote.Connection.Close();

                        mydblocal.CommandText = "DELETE FROM changelog WHERE id IN (" + szRows.Substring(1) + ")";
                        mydblocal.ExecuteNonQuery();

                        DCUpdate("post","0");
                        }
                    mydblocal.Connection.Close();
                    }
                catch
                    {
                    // After a stop request, the loop exits without cleanup. Otherwise it closes
                    // the reader and both connections so the next pass can reopen them.
                    if (threadLive == null)
                        break;

                    if (myrd != null)
                        myrd.Close();

                    mydblocal.Connection.Close();
                    mydbremote.Connection.Close();
                    WriteSystemLog("Live Post Failed - ODBC Issue");
                    }
                }
            }

        /// <summary>
        /// Starts at most one keep-alive thread. If creation fails, the field is cleared.
        /// </summary>
        public static void PingStart()
            {
            try
                {
                if (threadPing == null)
                    {
                    threadPing = new System.Threading.Thread(new System.Threading.ThreadStart(SendPings));
                    threadPing.Start();
                    }
                }
            catch(Exception ex)
                {
                threadPing = null;
                WriteSystemLog(ex);
                }
            }
        public static void PingStop()
            {
            if (threadPing != null)
                {
                threadPing.Abort();
                threadPing = null;
                }
            }


        /// <summary>
        /// Every three minutes, writes "data: :" to each connected pad and status stream. This is a
        /// server-sent-events frame ended by a blank line, so each idle stream still sees traffic.
        /// </summary>
        public static void SendPings()
            {
            while(true)
                {
                try
                    {
                    System.Threading.Thread.Sleep(180000);     // sleep for 3 minutes
                    }
                catch
                    {
                    if (threadPing == null)
                        break;
                    }

                try
                    {
                    for (int i=iPadMin; i<=iPadMax; i++)
                        {
                        if (m_rgResponsePad[i] != null)
                            {
                            if (m_rgResponsePad[i].IsClientConnected)
                                {
                                m_rgResponsePad[i].Write("data: :\n\n");
                                m_rgResponsePad[i].Flush();
                                }
                            }
                        }
                    for (int i = 1; i < 256; i++)
                        {
                        if (m_rgResponseStat[i] != null)
                            {
                            if (m_rgResponseStat[i].IsClientConnected)
                                {
                                m_rgResponseStat[i].Write("data: :\n\n");
                                m_rgResponseStat[i].Flush();
                                }
                            }
                        }
                    }
                catch (Exception ex)
                    {
                    // Any write failure ends the current pass, clears threadPing and is logged;
                    // the loop itself keeps running.
                    threadPing = null;
                    WriteSystemLog(ex);
                    }
                }
            }
        #endregion 

        // these functions should not be used in new programming, where-ever possible, just
        // create the connection there and close it
        public static OdbcConnection conEvent()
            {
            try
                {
                // Appends the current event as the database. The connection is returned unopened
                // and callers open and close it; each call makes a new connection object.
                return new OdbcConnection(szDbConnect() + "; DATABASE=" + mszEvent);
                }
            catch (Exception ex)
                {
                WriteSystemLog(ex);
                }
            return null;
            }

        // the database server's connection, from web.config's DatabaseConnection (no database chosen)
        public static string szDbConnect()
            {
            return System.Configuration.ConfigurationManager.AppSettings["DatabaseConnection"];
            }

        /// <summary>
        /// Connects to the same server without choosing a database, for queries that name their
        /// schema themselves.
        /// </summary>
        public static OdbcConnection conBase()
            {
            try
                {
                return new OdbcConnection(szDbConnect());
                }
            catch (Exception ex)
                {
                WriteSystemLog(ex);
                }
            return null;
            }

   
        #region SSE helper methods
        /// <summary>
        /// Sends "R:&lt;heat id&gt;" to every connected status stream whose preference string
        /// contains 'R'. A failure on one slot is logged, and the remaining slots still receive the
        /// message.
        /// </summary>
        public static void BroadcastRecallQuestion(string szHeatId)
            {
            for (int i = 1; i < 256; i++)
                {
                try
                    {
                    if (m_rgszStatPref[i] != null && m_rgszStatPref[i].IndexOf('R') >= 0 &&
                        m_rgResponseStat[i] != null && m_rgResponseStat[i].IsClientConnected)
                        {
                        m_rgResponseStat[i].Write("data: R:" + szHeatId + "\n\n");
                        m_rgResponseStat[i].Flush();
                        }
                    }
                catch (Exception ex)
                    {
                    WriteSystemLog(ex);
                    }
                }
            }

        public static void BroadcastScheduleChange(int iSrc)
            {
            }

        public static void PadSSEConnection(int iPad, bool fGood)
            {
            }

        public static void SendPadMessage(int iPad, string szMsg)
            {
            // iPad 999 addresses every pad from iPadMin to iPadMax; any other value sends to that
            // slot alone. An index outside 0 to 255 throws inside the try and is logged.
            for (int i = (iPad == 999) ? iPadMin : iPad; i <= ((iPad == 999) ? iPadMax : iPad); i++)
                {
                try
                    {
                    if (m_rgResponsePad[i] != null && m_rgResponsePad[i].IsClientConnected)
                        {
                        m_rgResponsePad[i].Write("data: " + szMsg + "\n\n");
                        m_rgResponsePad[i].Flush();
                        }
                    }
                catch (Exception ex)
                    {
                    WriteSystemLog(ex);
                    }
                }
            }
        #endregion

        /// <summary>
        /// Reloads the label arrays from the mpbid tables of the current event database and
        /// recomputes the judge count. The arrays hold 512 entries, but only indexes 0 to 255 are
        /// set to text before loading, so higher indexes stay null unless a table row fills them.
        /// </summary>
        public static void InitCategories()
            {
            OdbcCommand mydb = new OdbcCommand("", conEvent());
            mydb.Connection.Open();
            Global.rgszDiv = new string[512];
            Global.rgszDivShort = new string[512];
            Global.rgszAge = new string[512];
            Global.rgszAgeShort = new string[512];
            Global.rgszSkl = new string[512];
            Global.rgszSty = new string[512];

            for(int i = 0; i < 256; i++)
                {
                Global.rgszDiv[i] = "";
                Global.rgszDivShort[i] = "";
                Global.rgszAge[i] = "";
                Global.rgszAgeShort[i] = "";
                Global.rgszSkl[i] = "";
                Global.rgszSty[i] = "";
                // Style codes from 128 upward default to "SOLO", so a solo style missing from
                // mpbid_sty still gets a label; table rows override it.
                if (i >= 128)
                    Global.rgszSty[i] = "SOLO";
                }
            mydb.CommandText = "SELECT bid, szlabel, szShort FROM mpbid_div";
            OdbcDataReader myrd = mydb.ExecuteReader();
            while (myrd.Read())
                {
                // Each bid is used directly as an array index, so a bid outside 0 to 511 throws
                // out of this method.
                Global.rgszDiv[myrd.GetInt32(0)] = myrd.GetString(1);
                Global.rgszDivShort[myrd.GetInt32(0)] = myrd.GetString(2);
                }
            myrd.Close();

            mydb.CommandText = "SELECT bid, szlabel, szShort FROM mpbid_age";
            myrd = mydb.ExecuteReader();
            while (myrd.Read())
                {
                Global.rgszAge[myrd.GetInt32(0)] = myrd.GetString(1);
                Global.rgszAgeShort[myrd.GetInt32(0)] = myrd.GetString(2);
                }
            myrd.Close();

            mydb.CommandText = "SELECT bid, szlabel FROM mpbid_skl";
            myrd = mydb.ExecuteReader();
            while (myrd.Read())
                {
                Global.rgszSkl[myrd.GetInt32(0)] = myrd.GetString(1);
                }
            myrd.Close();

            mydb.CommandText = "SELECT bid, szlabel FROM mpbid_sty";
            myrd = mydb.ExecuteReader();
            while (myrd.Read())
                {
                Global.rgszSty[myrd.GetInt32(0)] = myrd.GetString(1);
                }
            myrd.Close();

            mydb.CommandText = "SELECT COALESCE(max(wjid),10) FROM " + mszEvent + ".dbofficial";
            mcJudges = UInt32.Parse(mydb.ExecuteScalar().ToString());
            if (mcJudges > 9)
                mcJudges -= 9;

            mydb.Connection.Close();
            }
        #region Categories - Solo & Group versions

        /// <summary>
        /// Returns "" and logs the error when the index is out of range or the tables are not
        /// loaded yet.
        /// </summary>
        public static string GetShortAge(int iAge)
            {
            string szAge = "";
            try
                {
                szAge = Global.rgszAgeShort[iAge];
                }
            catch(Exception ex)
                {
                WriteSystemLog(ex);
                }
            return szAge;
            }

        /// <summary>
        /// Parses the division code as hex and looks it up. Unlike GetStyle, it does not mask, so
        /// it expects the single byte, e.g. "0A" for 10.
        /// </summary>
        public static string GetDiv(string bid_div)
            {
            string szDiv="";
            try
                {
                int iDiv = Int32.Parse(bid_div, System.Globalization.NumberStyles.HexNumber);
                szDiv = Global.rgszDiv[iDiv];
                }
            catch(Exception ex)
                {
                WriteSystemLog(ex);
                }
            return szDiv;
            }

        public static string GetAge(string szBid_age)
            {
            string szAge="";
            try
                {
                int iAge = Int32.Parse(szBid_age, System.Globalization.NumberStyles.HexNumber);
                szAge = Global.rgszAge[iAge];
                }
            catch (Exception ex)
                {
                WriteSystemLog(ex);
                }
            return szAge;
            }

        /// <summary>
        /// Works like GetDiv, but the value is parsed as a long; a code above 511 throws and gives
        /// "".
        /// </summary>
        public static string GetSkill(string szBid_skl)
            {
            string szSkill="";
            try
                {
                Int64 lSkl = Int64.Parse(szBid_skl, System.Globalization.NumberStyles.HexNumber);
                szSkill = Global.rgszSkl[lSkl];
                }
            catch (Exception ex)
                {
                WriteSystemLog(ex);
                }
            return szSkill;
            }

        /// <summary>
        /// Takes a whole hex heat id and keeps only its low byte, so "01020384" gives style 0x84.
        /// </summary>
        public static string GetStyle(string szHeatId)
            {
            string szStyle="";
            try
                {
                Int64 lSty = Int64.Parse(szHeatId, System.Globalization.NumberStyles.HexNumber);
                szStyle = Global.rgszSty[lSty & 0xFF];
                }
            catch (Exception ex)
                {
                WriteSystemLog(ex);
                }
            return szStyle;
            }

        public static string GetStyle(UInt64 uidbase)
            {
            string szStyle="";
            try
                {
                szStyle = Global.rgszSty[uidbase & 0xFF];
                }
            catch (Exception ex)
                {
                WriteSystemLog(ex);
                }
            return szStyle;
            }

        /// <summary>
        /// Builds a readable heat name from the bytes of the heat id, low to high: style, skill,
        /// age, division. Example: id 01020304, neither short nor group, heat number 12, round 0 of
        /// 2 gives "[12] &lt;division&gt; &lt;age&gt; &lt;skill&gt; &lt;style&gt; Final". Group
        /// names keep only division and style, with no number or round. Short names use the short
        /// division and age labels and drop the number.
        /// </summary>
        public static string GetEventDesc(string szHeatId, bool fShort, bool fGroup, int iRnd, int cRnd, int fFlg, string szNotes, uint uidbs, int wheatno)        // For groups
            {
            string szEvent ="";

            try
                {
                UInt64 lHeat = UInt64.Parse(szHeatId, System.Globalization.NumberStyles.HexNumber);
                // A group break has a small id, so its base heat's id is decoded instead.
                if ((lHeat < 0xFFFFFF) && (uidbs > 0))
                    lHeat = uidbs;  // This is a group break, use the base instead

                //      First break apart the Heat ID into it's component parts
                if (lHeat > 0xFFFFFF)       // This is a heat
                    {
                    szEvent = rgszSty[lHeat & 0xFF];
                    // Style codes of 128 and up get the heat's notes appended after ": ".
                    if ((lHeat & 0xFF) >= 128)
                        szEvent += ": " + szNotes;
                    lHeat = lHeat >> 8;

                    if (!fGroup)
                        szEvent = rgszSkl[lHeat & 0xFF] + " " + szEvent;       // add Level to event string
                    lHeat = lHeat >> 8;

                    if (!fGroup)
                        szEvent = (fShort ? rgszAgeShort[lHeat & 0xFF] : rgszAge[lHeat & 0xFF]) + " " + szEvent;  // add Age to event string
                    lHeat = lHeat >> 8;

                    szEvent = (fShort ? rgszDivShort[lHeat & 0xFF] : rgszDiv[lHeat & 0xFF]) + " " + szEvent;    // add Div to event string
                    // Only full-length names of single heats carry the bracketed heat number.
                    if (!fGroup && !fShort)
                        {   
                        szEvent = "[" + wheatno + "] " + szEvent;
                        }

                    // Round text is added only for single heats that have a round count.
                    if (!fGroup && cRnd > 0)
                        szEvent += GetSzRound(iRnd, cRnd, (uint)fFlg); // add round info to identify semis and finals
                    }
                else // This is a comp break, or other unknown heat type (competition or otherwise)
                    szEvent += szNotes;
                }
            catch (Exception ex)
                {
                WriteSystemLog(ex);
                }
            return szEvent;
            }

        /// <summary>
        /// Reads the round, round count, flags, notes, base and heat number for the heat and passes
        /// them to the full overload. An unparsable id becomes 0, and an unknown heat gives "".
        /// </summary>
        public static string GetEventDesc(string szHeatId, bool fShort, bool fGroup)        // For groups
            {
            ulong uHeat;
            UInt64.TryParse(szHeatId, System.Globalization.NumberStyles.HexNumber, null, out uHeat);
            OdbcCommand mydb = new OdbcCommand("SELECT iRound, cRounds, fFlags, szNotes, uidbase, wheatno FROM dbheat WHERE uidheat=" + uHeat, conEvent());
            mydb.Connection.Open();
            OdbcDataReader myrd = mydb.ExecuteReader();

            string szEvent = "";

            try
                {
                if (myrd.Read())
                    {
                    szEvent = GetEventDesc(szHeatId, fShort, fGroup, 
                        myrd.GetInt32(0), myrd.GetInt32(1), myrd.GetInt32(2), myrd.GetString(3),
                        (uint)myrd.GetInt64(4), myrd.GetInt32(5));
                    }
                else
                    szEvent = "";
                }
            catch (Exception ex)
                {
                WriteSystemLog(ex);
                }

            mydb.Connection.Close();
            return szEvent;
            }
        #endregion
        }
    }
