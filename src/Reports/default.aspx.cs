/*
 * Turns an event database, reached over ODBC, into printable and downloadable outputs: an RTF
 * program listing, an RTF registrar list, competitor-number assignment, lists of broken entries
 * and unused competitors, and several points tallies written as zipped tab-separated text files.
 * Most handlers get their connection from GetOpenCon, which keeps one open connection in odbcCon
 * until Page_Unload closes it; AssignNumbers and ClearNumbers open their own through
 * Global.conEvent. Heat identifiers are packed integers whose low four bytes index the division,
 * age, skill and style label tables that InitCategories loads. The m_ fields hold the heat row
 * GenFullProg is writing, so the description helpers can read it without parameters. The points
 * handlers add scratch columns to dbcomp and dbentry, fill and read them, and rely on ClearCalc to
 * drop them at the start and, for the series reports, again at the end.
 */
using System;
using System.Data;
using System.Linq;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Data.Odbc;
using System.IO;
using System.Diagnostics;
using System.Web.UI.WebControls.Expressions;
using System.Text;

namespace Onsite_Server.Reports
{
    /// <summary>
    /// ASP.NET matches the protected control fields below to the page's controls by ID when it
    /// builds the page, so the handlers read check boxes, lists and hidden fields directly instead
    /// of receiving them as arguments.
    /// </summary>
    public class _default : System.Web.UI.Page
    {
        protected HtmlForm form1;
        protected ListBox selReport;
        protected PlaceHolder NoStandalone1;
        protected Button btnLbl;
        protected HyperLink btnRegLbl;
        protected CheckBox chkPtPA;
        protected CheckBox chkPtSS;
        protected CheckBox chkPtP;
        protected CheckBox chkPtA;
        protected CheckBox chkOnline;
        protected DropDownList lstPtSty;
        protected DropDownList lstPtSkl;
        protected SqlDataSource MyDataSource;
        protected GridView topTable;
        protected Button btnTopCalc;
        protected Button btnDSS;
        protected Button btnSSS;
        /// <summary>
        /// Start number for group A; Page_Load fills it from gdbevent.cnoA on first load, and
        /// AssignNumbers parses it and saves it back.
        /// </summary>
        protected TextBox txtGrpA;
        protected RadioButton rdoPro;
        protected RadioButton rdoYth;
        /// <summary>
        /// Start number for group B. When it equals group A, AssignNumbers numbers everyone as one
        /// list.
        /// </summary>
        protected TextBox txtGrpB;
        protected RadioButton rdoRand;
        protected RadioButton rdoAlph;
        protected RadioButton rdoScho;
        /// <summary>
        /// Comma-separated competitor numbers that AssignNumbers takes away and reissues; entries
        /// that do not parse as integers are ignored.
        /// </summary>
        protected TextBox txtExcl;
        protected HtmlTableCell btnNumAsign;
        protected Button genNum;
        protected Button clrNum;
        /// <summary>
        /// Session filter for the program. Position 0 is the ALL entry added in Page_Load, and
        /// GenFullProg uses the selected position as the wcurses value.
        /// </summary>
        protected DropDownList lstProgSes;
        protected CheckBox chkProgTime;
        protected CheckBox chkShowCountry;
        protected CheckBox chkCompress;
        protected CheckBox chkShowDiv;
        protected CheckBox chkShowSchool;
        protected CheckBox chkSimple;
        protected CheckBox chkShowCity;
        protected CheckBox chkHideNames;
        protected CheckBox chkOmitHeats;
        protected CheckBox chkShowState;
        protected CheckBox chkProgSupp;
        /// <summary>
        /// The six lists lstHL to lstFR pick the left, centre and right parts of the page header
        /// and footer; WriteHeadFoot passes each selected text through szConvert.
        /// </summary>
        protected DropDownList lstHL;
        protected DropDownList lstHC;
        protected DropDownList lstHR;
        protected DropDownList lstFL;
        protected DropDownList lstFC;
        protected DropDownList lstFR;
        protected Button GenProgram;
        protected HyperLink btnProg;
        protected PlaceHolder DBIntegrity;
        protected ListBox lstErrEnt;
        protected ListBox lstErrComp;
        /// <summary>
        /// Two-way hidden field: the series handlers read a junior option number from it and then
        /// overwrite it with the name of the zip they built.
        /// </summary>
        protected HiddenField JrInfo;
        protected HiddenField TopLbl;
        /// <summary>
        /// Messages for the browser accumulate here with \r\n separators; most handlers append, but
        /// GenFullProg replaces the text when it catches an exception.
        /// </summary>
        protected HiddenField szAlert;

        /// <summary>
        /// Connection shared by every command made through GetOpenCon during one request.
        /// </summary>
        OdbcConnection odbcCon;
        /////////////////////////////////////////////////////////////////////////////////////////
        private OdbcConnection GetOpenCon()
        {
            // A missing connection, or one whose State is not Open, is replaced by a new object
            // from Global.conEvent instead of being reopened. Commands created before a
            // replacement still hold the old connection. That is why code after InitCategories,
            // which closes the connection, must create its commands after the call.
            if (odbcCon == null || odbcCon.State != System.Data.ConnectionState.Open)
            {
                if (odbcCon != null)
                {
                    odbcCon.Close();
                }
                odbcCon = Global.conEvent();
                try
                {
                    odbcCon.Open();
                }
                catch
                {
                    // Response.Redirect with only a URL ends the current response, so a failed
                    // open sends the user to the site's start page instead of handing an unopened
                    // connection to the caller.
                    Response.Redirect("../default.aspx");
                }
            }
            return odbcCon;
        }
        /// <summary>
        /// Runs at the end of every request and closes the cached connection; readers still open on
        /// it are closed with it.
        /// </summary>
        protected void Page_Unload(object sender, EventArgs e)
        {
            if (odbcCon != null)
            {
                odbcCon.Close();
            }
        }
        protected void Page_Load(object sender, EventArgs e)
        {
            // Credentials are checked with the flag value 0x400 before any database work; what
            // happens on failure is decided inside Global.VerifyCreds.
            Global.VerifyCreds((long)0x400);
            // One command serves every query in Page_Load; its text is replaced before each use,
            // and its parameters are cleared after the only parameterised query.
            OdbcCommand cdb = new OdbcCommand("", GetOpenCon());
            // Both download links start hidden on every request; only GenFullProg or
            // RegistrarLabel make one visible, after writing its file.
            btnProg.Visible = btnRegLbl.Visible = false;
            // The grid's SqlDataSource gets the same connection string, so it reads the same event
            // database as the ODBC commands.
            MyDataSource.ConnectionString = cdb.Connection.ConnectionString;

            OdbcDataReader dr;
            // The lists and text boxes are filled only on the first request; on postbacks their
            // contents come back from view state, so user selections survive.
            if (!IsPostBack)
            {
                // Report catalogue from the shared schema, ordered by wid so that the list order
                // and the numbering below follow the table.
                cdb.CommandText = "SELECT cast(wid as char), szDesc, szQuery FROM _pelvito.gdbreport ORDER BY wid";
                dr = cdb.ExecuteReader();
                // Labels not starting with four dashes are numbered from 11 upward; dash rows act
                // as separators, keep their text and use no number. Example: 'Heat sheet', '----',
                // 'Scores' become '11) Heat sheet', '----', '12) Scores'. Every label needs at
                // least four characters for Substring(0, 4).
                int next = 11;
                string szCur = "";
                string url = "";
                while (dr.Read())
                {
                    szCur = dr.GetString(1);
                    if (szCur.Substring(0, 4) != "----")
                    {
                        szCur = next + ") " + szCur;
                        next++;
                    }
                    // A query starting with REQUEST adds extra request text to the item value: it
                    // is cut at the first ';' and its first eight characters are dropped. Example:
                    // 'REQUEST?x=1;SELECT ...' becomes 'REQUEST?x=1', then 'x=1', stored as '&x=1'
                    // after the wid, so the value reads '5&x=1'. Other queries add nothing. A
                    // REQUEST query needs a ';', or IndexOf returns -1 and Substring throws.
                    url = dr.GetString(2);
                    if (url.IndexOf("REQUEST") == 0)
                    {
                        url = url.Substring(0, url.IndexOf(';'));
                        url = "&" + url.Substring(8);
                    }
                    else
                    {
                        url = "";
                    }
                    selReport.Items.Add(new ListItem(szCur, dr.GetString(0) + url));
                }
                dr.Close();
                // The session list is rebuilt from scratch: ALL first, then the wcurses value of
                // every dbheat row whose uidheat is below 0xFF, the rows GenFullProg treats as
                // session headings.
                lstProgSes.Items.Clear();
                lstProgSes.Items.Add("ALL");
                cdb.CommandText = "SELECT wcurses FROM dbheat WHERE uidheat<0xFF";
                dr = cdb.ExecuteReader();
                while (dr.Read())
                {
                    lstProgSes.Items.Add("" + dr.GetInt64(0));
                }
                dr.Close();
                if (lstProgSes.Items.Count > 0)
                {
                    lstProgSes.SelectedIndex = 0;
                }
                DBIntegrity.Visible = false;
                // Counts heats whose identifier, masked with 0x8E000000, equals 0x84000000. With
                // none, btnDSS is also disabled.
                cdb.CommandText = "SELECT count(*) FROM dbheat WHERE uidheat&0x8E000000=0x84000000";
                if (cdb.ExecuteScalar().ToString().CompareTo("0") == 0)
                {
                    btnDSS.Visible = btnDSS.Enabled = false;
                }
                // On first load these four controls end hidden whatever the count above found; the
                // count only leaves btnDSS disabled when it is zero.
                this.btnDSS.Visible = this.btnSSS.Visible  = this.GenProgram.Visible = this.NoStandalone1.Visible = false;
                // ODBC parameters are positional, so the '?' takes the single added value and
                // '@szid' is only a label. Parameters.Clear afterwards keeps that value from being
                // sent with any later text on this reused command.
                cdb.CommandText = "SELECT cnoA, cnoB FROM _pelvito.gdbevent WHERE szid=?";
                cdb.Parameters.AddWithValue("@szid", Global.szEvt());
                dr = cdb.ExecuteReader();
                if (dr.Read())
                {
                    // Stored start numbers for the two number groups; only the first matching
                    // event row is read, and with none the boxes keep their markup values.
                    txtGrpA.Text = "" + dr.GetInt64(0);
                    txtGrpB.Text = "" + dr.GetInt64(1);
                }
                dr.Close();
                cdb.Parameters.Clear();
            }
            // Checked on every request, postbacks included: a locked schedule hides the Clear
            // Numbers button so that assigned numbers cannot be wiped.
            if (Global.fLock())
            {
                this.clrNum.Visible = false;
            }
        }

        /// <summary>
        /// Selection for a personal program. When fPersonalProg is set, GenFullProg lists heats of
        /// competitor lidComp if it is non-zero, otherwise of account lidAcct, and names the file
        /// after that id.
        /// </summary>
        public int lidAcct = 0;
        public int lidComp = 0;
        public bool fPersonalProg;
        /////////////////////////////////////////////////////////
        private string m_szNotes = "";
        /// <summary>
        /// Fields of the heat row GenFullProg is currently writing; GetEventDesc, GetSzRound,
        /// szTenDance and the Get* label helpers read them, so those helpers only give meaningful
        /// results inside that loop.
        /// </summary>
        private string m_szDances = "";
        private string m_szTime = "";
        /// <summary>
        /// Label tables indexed by one byte of a heat identifier; InitCategories sizes each to 256
        /// entries and fills them, and the Short variants hold the abbreviated labels used in group
        /// member lines.
        /// </summary>
        public string[] rgszDiv;
        public string[] rgszDivShort;
        public string[] rgszAge;
        public string[] rgszAgeShort;
        public string[] rgszSkl;
        public string[] rgszSty;
        /// <summary>
        /// Packed heat identifier: bits 24-31 index rgszDiv, 16-23 rgszAge, 8-15 rgszSkl and 0-7
        /// rgszSty. Values with no division byte make GetEventDesc and szTenDance fall back to
        /// m_uidBase.
        /// </summary>
        private ulong m_uidheat = 0;
        private uint m_heatNo = 0;
        /// <summary>
        /// Base heat identifier read from uidbase. Zero means no base; a non-zero value supplies
        /// the category bytes for rows whose own identifier has none, and it counts as a dance heat
        /// in GenFullProg's text-row test.
        /// </summary>
        private ulong m_uidBase = 0;
        private uint m_iRound = 0;
        /// <summary>
        /// Heat flags from fflags; the bit with value 2 makes GetSzRound report a repechage instead
        /// of a round number.
        /// </summary>
        private uint m_fEx = 0;
        /// <summary>
        /// Number of rounds from cRounds. Zero suppresses round labels in GetEventDesc and makes
        /// GetSzRound give no label for round 0.
        /// </summary>
        private uint m_cRound = 0;
        /// <summary>
        /// Group id from uidgroup; GenFullProg compares it with its local uidGroup to notice when a
        /// new group starts.
        /// </summary>
        private ulong m_uidGroup = 0;
        /// <summary>
        /// Tells WriteHeadFoot whether it has already written a header. Each call after the first
        /// opens a new RTF section first; GenFullProg sets it back to true at the start of each
        /// document.
        /// </summary>
        private bool fFirstHeader = true;
        /// <summary>
        /// RTF paragraph formatting for header lines: a centre tab at 5040 twips and a right tab at
        /// 10080 twips place the three parts that WriteHeadFoot separates with \tab, in bold
        /// 12-point font 27 (fs is in half-points).
        /// </summary>
        private string szsHeader = "\\s8\\ql \\li0\\ri0\\widctlpar\\tqc\\tx5040\\tqr\\tx10080\\aspalpha\\aspnum\\faauto\\adjustright\\rin0\\lin0\\itap0 \\b\\f27\\fs24";
        /// <summary>
        /// Footer formatting with the same tab stops, in 8-point font 0.
        /// </summary>
        private string szsFooter = "\\s9\\ql \\li0\\ri0\\widctlpar\\tqc\\tx5040\\tqr\\tx10080\\aspalpha\\aspnum\\faauto\\adjustright\\rin0\\lin0\\itap0 \\f0\\fs16";
        /// <summary>
        /// RTF PAGE field; a reader shows the current page number in place of the stored result
        /// '1'.
        /// </summary>
        private string szPageNo = "{\\field{\\*\\fldinst { PAGE }}{\\fldrslt {1}}}";
        /// <summary>
        /// Section break written before every header after the first, so each WriteHeadFoot call
        /// starts a section that carries its own header and footer.
        /// </summary>
        private string szSect = "{\\insrsid6976576 \\sect } \\sectd \\linex0\\sectdefaultcl\\sftnbj ";
        /// <summary>
        /// Event end date from gdbevent, loaded by writeRegList. checkAge(uint) subtracts birth
        /// years from m_endYear, so it has to be loaded before ages are computed.
        /// </summary>
        private int m_endMonth = 0;
        private int m_endYear = 0;
        ///////////////////////////////////////////////////////
        private string szH2 = ""; 
        /// <summary>
        /// Formatting fragments for the registrar list. RegistrarLabel assigns them and
        /// writeRegList only concatenates them, so writeRegList must be called after RegistrarLabel
        /// fills them. GenFullProg declares a local szTab that hides the field of the same name.
        /// </summary>
        private string szB1 = "";
        private string szHS = "";
        private string szBS = "";
        private string szTE = "";
        private string szTab = "";
        private string szS1 = "";
        private string szSS = "";
        private string szLE = "";
        private string szBB = "";
        private string szBE = "";
        private string szIB = "";
        private string szIE = "";
        //////////////////////////////////////////////////////
        private string szLink = "";
        /// <summary>
        /// Event title, read by GenFullProg from gdbevent and returned by szConvert for the 'Event
        /// Title' header option. szLink above holds the relative path of the program file, which
        /// serves both as the file name under Reports and as the download URL.
        /// </summary>
        private string szTitle = "";
        //////////////////////////////////////////////////////
        private int cMaxAge = 99;
        /// <summary>
        /// Per-event limits that writeRegList loads from gdbevent. Until then cMaxSkl is 99. sumErr
        /// checks only when cMaxSkl is positive, so a stored 0 turns the skill-level warning off.
        /// </summary>
        private int cMaxSkl = 99;
        private int cMaxTot = 9999;

        //////////////////////////////////////////////////////
        private void InitCategories()
        {
            // Loads the four category tables into 256-entry arrays indexed by bid; every bid must
            // be 0-255 or the assignment throws IndexOutOfRangeException. Entries missing from a
            // table stay empty, except styles 128-255, which read 'SOLO' unless the style table
            // names them. The connection is closed at the end.
            OdbcCommand cdb = new OdbcCommand("", GetOpenCon());

            rgszDiv = new string[256];
            rgszDivShort = new string[256];
            rgszAge = new string[256];
            rgszAgeShort = new string[256];
            rgszSkl = new string[256];
            rgszSty = new string[256];

            for (int i = 0; i < 256; i++)
            {
                rgszDiv[i] = "";
                rgszDivShort[i] = "";
                rgszAge[i] = "";
                rgszAgeShort[i] = "";
                rgszSkl[i] = "";
                rgszSty[i] = "";
                // Style values of 128 and above are the ones GetEventDesc treats as solos,
                // appending the heat notes to the label.
                if (i >= 128)
                {
                    rgszSty[i] = "SOLO";
                }
            }

            cdb.CommandText = "SELECT bid, szlabel, szShort FROM mpbid_div";
            OdbcDataReader dr = cdb.ExecuteReader();

            while (dr.Read())
            {
                rgszDiv[dr.GetInt32(0)] = dr.GetString(1);
                rgszDivShort[dr.GetInt32(0)] = dr.GetString(2);
            }
            dr.Close();
            ///////////////////
            cdb.CommandText = "SELECT bid, szlabel, szShort FROM mpbid_age";
            dr = cdb.ExecuteReader();

            while (dr.Read())
            {
                rgszAge[dr.GetInt32(0)] = dr.GetString(1);
                rgszAgeShort[dr.GetInt32(0)] = dr.GetString(2);
            }
            dr.Close();
            ////////////////////////
            cdb.CommandText = "SELECT bid, szlabel FROM mpbid_skl";
            dr = cdb.ExecuteReader();

            while (dr.Read())
            {
                rgszSkl[dr.GetInt32(0)] = dr.GetString(1);
            }
            dr.Close();
            //////////////////////
            cdb.CommandText = "SELECT bid, szlabel FROM mpbid_sty";
            dr = cdb.ExecuteReader();

            while (dr.Read())
            {
                rgszSty[dr.GetInt32(0)] = dr.GetString(1);
            }
            dr.Close();

            // Closes the shared connection itself, not just the command. The next GetOpenCon call
            // sees a closed State and makes a new connection, while commands built before this
            // call stay bound to the closed one.
            cdb.Connection.Close();
        }

        /// <summary>
        /// Each label getter shifts m_uidheat so the wanted byte is lowest and masks it to 0-255.
        /// Example: 0x12345678 gives division index 0x12, age 0x34, skill 0x56 and style 0x78.
        /// </summary>
        private string GetDiv()
        {
            return rgszDiv[((m_uidheat >> 24) & 0xFF)];
        }
        private string GetShortDiv()
        {
            return rgszDivShort[((m_uidheat >> 24) & 0xFF)];
        }
        private string GetAge()
        {
            return rgszAge[((m_uidheat >> 16) & 0xFF)];
        }
        private string GetShortAge()
        {
            return rgszAgeShort[((m_uidheat >> 16) & 0xFF)];
        }
        private string GetSkill()
        {
            return rgszSkl[((m_uidheat >> 8) & 0xFF)];
        }
        private string GetStyle()
        {
            return rgszSty[((m_uidheat >> 0) & 0xFF)];
        }
        /// <summary>
        /// Builds the round suffix. The repechage flag wins. Rounds 0, 1 and 2 give Final (only
        /// when m_cRound is non-zero), Semi-Final and Quarter-Final. Higher rounds count up from
        /// the first round as m_cRound minus m_iRound. Example: m_cRound 5 with m_iRound 3 gives 2,
        /// ' Second Round'; m_iRound 4 gives 1, ' First Round'.
        /// </summary>
        public string GetSzRound()
        {
            string szRound = "";

            try
            {
                if ((m_fEx & 2) != 0)
                {
                    szRound = " Repechage";
                }
                else
                {
                    if (m_iRound < 3)
                    {
                        switch (m_iRound)
                        {
                            case 0:
                                if (m_cRound > 0)
                                {
                                    szRound = " Final";
                                }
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
                        // The subtraction is unsigned: when m_iRound exceeds m_cRound it wraps to
                        // a large value, matches no case and the label stays empty, as it does for
                        // any difference above 8.
                        switch (m_cRound - m_iRound)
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
            catch
            {;}

            return szRound;
        }
        /// <summary>
        /// Builds the category text for the current heat. The short form is 'DivShort AgeShort '
        /// with a trailing space. The long form is '[Div ]Age Skill Style' plus the round suffix
        /// when m_cRound is non-zero. A heat with neither a division byte nor a base returns its
        /// notes.
        /// </summary>
        private string GetEventDesc(bool fShort)
        {
            string szRet = "";

            try
            {
                ulong uidDesc = m_uidheat;

                // Rows whose own identifier has no division byte borrow the category bytes of
                // their base heat, if they have one.
                if(uidDesc < (ulong)0x00FFFFFF && m_uidBase > (ulong)0)
                {
                    uidDesc = m_uidBase;
                }

                if (uidDesc > (ulong)0x00FFFFFF)
                {
                    if (fShort)
                    {
                        // Short form: a shift by 16 leaves the age byte lowest, and a further
                        // shift by 8 reaches the division; each label is put in front, so the
                        // result reads division then age. Example: 0x12345678 gives
                        // rgszDivShort[0x12] + ' ' + rgszAgeShort[0x34] + ' '.
                        uidDesc = uidDesc >> 16;
                        szRet = rgszAgeShort[(uidDesc & 0xFF)] + " " + szRet;
                        uidDesc = uidDesc >> 8;
                        szRet = rgszDivShort[(uidDesc & 0xFF)] + " " + szRet;
                    }
                    else
                    {
                        // The long form is built from right to left: style first, then each shift
                        // by 8 moves to the next higher byte, whose label is put in front.
                        szRet = rgszSty[(uidDesc & 0xFF)];
                        // Solo styles carry the heat notes after a colon, so a solo reads as the
                        // style label, ': ' and m_szNotes.
                        if ((uidDesc & 0xFF) >= 128)
                        {
                            szRet += ": " + m_szNotes;
                        }
                        uidDesc = uidDesc >> 8;
                        szRet = rgszSkl[(uidDesc & 0xFF)] + " " + szRet;
                        uidDesc = uidDesc >> 8;
                        szRet = rgszAge[(uidDesc & 0xFF)] + " " + szRet;
                        uidDesc = uidDesc >> 8;
                        // The division label is included only while chkShowDiv is checked; the
                        // short form above always includes it.
                        if (chkShowDiv.Checked)
                        {
                            szRet = rgszDiv[(uidDesc & 0xFF)] + " " + szRet;
                        }
                        if (m_cRound > 0)
                        {
                            szRet += GetSzRound();
                        }
                    }
                }
                else
                {
                    // An identifier without a division byte and without a base heat is a text row,
                    // so its notes are the whole description.
                    szRet += m_szNotes;
                }
            }
            catch
            {;}

            return szRet;
        }
        /// <summary>
        /// Returns the dance letters that belong to this heat. For style 80 or 81 the full string
        /// is split: rows whose m_uidheat is below 0xFFFF get the latter part and all others the
        /// first part. Any other style returns m_szDances unchanged.
        /// </summary>
        public string szTenDance()
        {
            ulong uidTemp = m_uidheat;
            string szDanceSet = m_szDances;

            // Rows without a division byte take the style byte from their base heat.
            if(uidTemp < (ulong)0xFFFFFF)
            {
                uidTemp = m_uidBase;
            }
            uidTemp &= 0xFF;

            if (uidTemp == 80)     // 10-D Event
            {
                // A string too short to split is returned whole, and a message is appended to
                // szAlert. Example with ten letters 'ABCDEFGHIJ': a row below 0xFFFF gets 'FGHIJ',
                // any other row 'ABCDE'.
                if (szDanceSet.Length < 10)
                {
                    szAlert.Value += "Ten Dance event missing definition of all 10 dances/r/n";
                }
                else
                {
                    // 10 dance event 
                    if (m_uidheat < 0xFFFF)
                    {
                        szDanceSet = szDanceSet.Substring(5, 5);
                    }
                    else
                    {
                        szDanceSet = szDanceSet.Substring(0, 5);
                    }
                }
            }
            else if (uidTemp == 81)     // 9-D Event
            {
                // With nine letters, a leading 'W' gives a 4/5 split and any other first letter a
                // 5/4 split. Example: 'WXYZPQRST' gives 'WXYZ', or 'PQRST' below 0xFFFF;
                // 'ABCDEFGHI' gives 'ABCDE', or 'FGHI' below 0xFFFF.
                if (szDanceSet.Length < 9)
                {
                    szAlert.Value += "Nine Dance event missing definition of all 9 dances/r/n";
                }
                else if (szDanceSet[0] == 'W')
                {
                    // Waltz Division
                    if (m_uidheat < 0xFFFF)
                    {
                        szDanceSet = szDanceSet.Substring(4, 5);
                    }
                    else
                    {
                        szDanceSet = szDanceSet.Substring(0, 4);
                    }
                }
                else
                {
                    // Smooth Division
                    if (m_uidheat < 0xFFFF)
                    {
                        szDanceSet = szDanceSet.Substring(5, 4);
                    }
                    else
                    {
                        szDanceSet = szDanceSet.Substring(0, 5);
                    }
                }
            }

            return szDanceSet;
        }
        /// <summary>
        /// Maps a header or footer choice to RTF text: 'BLANK' becomes empty, 'Event Title' becomes
        /// szTitle, 'Section Title' becomes the title passed in, and 'Page Number' becomes the PAGE
        /// field. Any other choice is written as it stands, so list entries can carry literal text.
        /// </summary>
        private string szConvert(string szOpt, string szSectTitle)
        {
            if (szOpt.CompareTo("BLANK") == 0)
            {
                szOpt = "";
            }
            else
            {
                if (szOpt.CompareTo("Event Title") == 0)
                {
                    szOpt = szTitle;
                }
                else
                {
                    if (szOpt.CompareTo("Section Title") == 0)
                    {
                        szOpt = szSectTitle;
                    }
                    else
                    {
                        if (szOpt.CompareTo("Page Number") == 0)
                        {
                            szOpt = szPageNo;
                        }
                    }
                }
            }
            return szOpt;
        }
        /// <summary>
        /// Writes the header and footer groups for a section titled szSectTitle. All six header and
        /// footer lists must have a selection, because SelectedItem is read without a null check.
        /// </summary>
        private void WriteHeadFoot(string szSectTitle, StreamWriter fh)
        {
            string szHead = "";

            // The first header goes straight after the style sheet; later ones are preceded by
            // szSect, so the new title applies from a fresh section and earlier pages keep theirs.
            if (!fFirstHeader)
            {
                szHead = szSect;
            }
            else
            {
                fFirstHeader = false;
            }

            // Margins are repeated inside the group, and the three parts are separated by \tab so
            // that the centre and right tab stops in szsHeader place them.
            szHead += "{\\header \\margl1080\\margr1080\\pard\\plain " + szsHeader + " {" + szConvert(lstHL.SelectedItem.Text, szSectTitle) + " \\tab " + szConvert(lstHC.SelectedItem.Text, szSectTitle) + " \\tab " + szConvert(lstHR.SelectedItem.Text, szSectTitle) + "}}";
            fh.Write(szHead);
            string szFoot = "{\\footer \\margl1080\\margr1080\\pard\\plain " + szsFooter + " {" + szConvert(lstFL.SelectedItem.Text, szSectTitle) + " \\tab " + szConvert(lstFC.SelectedItem.Text, szSectTitle) + " \\tab " + szConvert(lstFR.SelectedItem.Text, szSectTitle) + "}}";
            fh.Write(szFoot);
        }
        /// <summary>
        /// Writes the program listing as an RTF file and shows a download link. It opens the file,
        /// writes the font table and style sheet, optionally writes the competitor, official and
        /// school sections, then reads the heats in schedule order and writes each heat with its
        /// couples. In compressed mode the couples are gathered in the temporary table qlist and
        /// written once per run of heats. Errors go to szAlert, and the link is shown unless the
        /// method returns early for a missing personal selection.
        /// </summary>
        public void GenFullProg(object sender, EventArgs e)
        {
            StreamWriter fh = null;
            uint heatNoStart = 0;
            uint heatNoEnd = 0;

            // An unlocked schedule still gets a listing; only the two warning lines are queued.
            if (!Global.fLock())
            {
                szAlert.Value += "Schedule is not locked. The database will soon be out of sync with this program listing.\r\n";
                szAlert.Value += "It is suggested that you Lock the schedule before generating Program for final printing.\r\n";
            }
            // Selected position in the session list: 0 means all sessions, and any other value is
            // used directly as the wcurses number in the heat query.
            int iSes = lstProgSes.SelectedIndex;
            try
            {
                // Personal programs are named after the competitor id, or the account id when no
                // competitor is set. The full program uses the event id and the session text.
                // Example: event 'abc' with ALL selected gives Docs\Program_abc_ALL.rtf.
                szLink = "Docs\\Program_";
                if (fPersonalProg)
                {
                    if (lidComp != 0)
                    {
                        szLink += lidComp;
                    }
                    else
                    {
                        szLink += lidAcct;
                    }
                }
                else
                {
                    szLink += Global.szEvt() + "_" + lstProgSes.SelectedItem.ToString();
                }
                szLink += ".rtf";
                // Opened to overwrite with ASCII encoding, so a rerun replaces the earlier file
                // and any character outside ASCII is written as '?'.
                fh = new StreamWriter(HttpContext.Current.Server.MapPath("~") + "Reports\\" + szLink, false, System.Text.Encoding.ASCII);
            }
            catch (Exception err)
            {
                szAlert.Value += "Create File: " + err.Message + "\r\n";
            }

            // Nothing is generated when the file could not be created; the else branch queues a
            // message instead.
            if (fh != null)
            {
                try
                {
                    // These locals hide the registrar fields of the same names. szEnd closes each
                    // paragraph group opened by the *B prefixes below.
                    string szTab = "\\tab ";
                    string szEnd = " \\par}";
                    OdbcDataReader dr;
                    /////////////////////////////////////////////////////////////////////////////////
                    InitCategories();
                    // InitCategories closes the shared connection, so every command in this method
                    // is created after it, when GetOpenCon opens a new one. fFirstHeader is reset
                    // so that the first section of this document has no leading section break.
                    fFirstHeader = true;
                    bool fDiv = chkShowDiv.Checked;
                    // Group id of the group whose heading was written last; 0 means the current
                    // heat is listed on its own rather than as a group member.
                    ulong uidGroup = 0;
                    /////////////////////////////////////////////////////////////////////////////////
                    OdbcCommand cdbName = new OdbcCommand("", GetOpenCon());
                    OdbcDataReader drg; // general use - don't expect it to stay around
                    // cdbName drives the outer heat loop, cdbName2 runs the couple queries and
                    // qlist setup, and cdbName3 reads and fills qlist; all three run on the same
                    // connection while the outer reader stays open.
                    OdbcCommand cdbName2 = new OdbcCommand("", GetOpenCon());
                    OdbcCommand cdbName3 = new OdbcCommand("", GetOpenCon());

                    cdbName.CommandText = "SELECT szTitle FROM _pelvito.gdbevent WHERE szid=?";
                    cdbName.Parameters.AddWithValue("@szid", Global.szEvt());
                    szTitle = cdbName.ExecuteScalar().ToString();
                    cdbName.Parameters.Clear();

                    string szGrpDances = "";
                    // Couple query prefix, completed by appending a heat id and ' ORDER BY wcno'.
                    // Columns: 0 number, 1 lead name, 2 follower name (empty when lead and
                    // follower are the same person), 3 lead state, 4 school, 5 lead city, 6 'G',
                    // 'L' or blank, 7 formation, 8 country, 9 follower state, 10 follower city, 11
                    // and 12 ids. Entries with fcheckin bit 16 set are left out.
                    string szRR = "SELECT wcno, concat(ma.szfirst,' ',ma.szlast), ";
                    szRR += "if(lidlead!=lidfollow,concat(fe.szfirst,' ', fe.szlast),''), ";
                    szRR += "ma.szstate, ma.szschool, ma.szcity, ";
                    // Column 6 is chosen by uidht masked with 0xBA000000 and, for three of the
                    // patterns, by the lead's chtype. 'L' makes the writers below put the
                    // follower's name first.
                    szRR += "CASE (uidht&0xBA000000) WHEN 0x80000000 THEN IF (ma.chtype='A','G','L') WHEN 0x82000000 THEN IF (ma.chtype='A','G','L') WHEN 0xB2000000 THEN IF (ma.chtype='A','G','L') WHEN 0x88000000 THEN 'L' WHEN 0x90000000 THEN 'G' ELSE ' ' END ";
                    szRR += ", szFormation, ma.szcountry, fe.szState, fe.szCity, ma.lidno, fe.lidno ";
                    szRR += "FROM dbcomp AS ma, dbcomp AS fe, dbentry ";
                    szRR += "WHERE ma.lidno=lidlead and fe.lidno=lidfollow and (fcheckin&" + 16 + "=0)and uidht=";

                    // Paragraph styles s1-s7: title, heat, skill, couple, couple with category,
                    // the same with space above, and text block. Each *B string opens a paragraph
                    // in one style, and szEnd closes it.
                    string szTitleSty = "\\s1\\ql \\li0\\ri0\\sb120\\sa120\\keepn\\widctlpar\\aspalpha\\aspnum\\faauto\\adjuszight\\rin0\\lin0\\itap0 \\b\\f0\\fs24";
                    string szHeatSty = "\\s2\\ql \\li0\\ri0\\sb120\\sa60\\keepn\\widctlparS\\tx360\\tlhyph\\tx2880\\aspalpha\\aspnum\\faauto\\adjuszight\\rin0\\lin0\\itap0 \\b\\f27\\fs20";
                    string szSkillSty = "\\s3\\ql \\li0\\ri0\\sb0\\sa0\\keepn\\widctlparS\\tx360\\tlhyph\\tx2880\\aspalpha\\aspnum\\faauto\\adjuszight\\rin0\\lin240\\itap0 \\b\\f27\\fs16";
                    string szCoupleSty = "\\s4\\ql \\li0\\ri0\\sb0\\sa0\\keepn\\widctlpar\\tx360\\tlul\\tx720\\tx800\\tx1350\\tx4320\\tx6480\\tx6840\\aspalpha\\aspnum\\faauto\\adjuszight\\rin0\\lin0\\itap0 \\f27\\fs18";
                    string szCoupleDASty = "\\s5\\ql \\li0\\ri0\\sb0\\sa0\\keepn\\widctlpar\\tx360\\tlul\\tx720\\tx800\\tx1530\\tx1980\\tx4320\\tx6480\\tx6840\\aspalpha\\aspnum\\faauto\\adjuszight\\rin0\\lin0\\itap0 \\f27\\fs18";
                    string szCoupleDASpaceSty = "\\s6\\ql \\li0\\ri0\\sb60\\sa0\\keepn\\widctlpar\\tx360\\tlul\\tx720\\tx800\\tx1530\\tx1980\\tx4320\\tx6480\\tx6840\\aspalpha\\aspnum\\faauto\\adjuszight\\rin0\\lin0\\itap0 \\f27\\fs18";
                    string szBlockSty = "\\s7\\ql \\li720\\ri0\\sb60\\sa0\\widctlpar\\tx1530\\tx4320\\tx5040\\aspalpha\\aspnum\\faauto\\adjuszight\\rin0\\lin0\\itap0 \\f27\\fs18";
                    string szHeatB = "\\pard\\plain" + szHeatSty + "{";
                    string szTitleB = "\\pard\\plain" + szTitleSty + "{";
                    string szSkillB = "\\pard\\plain" + szSkillSty + "{";
                    string szCoupleB = "\\pard\\plain" + szCoupleSty + "{";
                    string szCoupleDAB = "\\pard\\plain" + szCoupleDASty + "{";
                    string szCoupleDASpaceB = "\\pard\\plain" + szCoupleDASpaceSty + "{";
                    string szBlockB = "\\pard\\plain" + szBlockSty + "{";

                    // The rtf1 group opened here is closed by the single '}' written after the
                    // heat loop, so everything written in between must keep its braces balanced.
                    fh.Write("{\\rtf1\\ansi\\ansicpg1252\\uc1 \\deff0\\deflang1033\\deflangfe1033");
                    // The font table defines f0 and f27, the two font numbers that the style
                    // strings refer to.
                    fh.Write("{\\fonttbl{\\f27\\froman\\fcharset0\\fprq2{\\*\\panose 00000000000000000000}Helvetica;}{\\f0\\froman\\fcharset0\\fprq2{\\*\\panose 02020603050405020304}Times New Roman;}}");
                    fh.Write("{\\stylesheet");
                    fh.Write("{" + szTitleSty + " \\sbasedon0 \\snext0 ocmTitle;}");              // \\s1
                    fh.Write("{" + szHeatSty + " \\sbasedon0 \\snext0 ocmHeat;}");                // \\s2
                    fh.Write("{" + szSkillSty + " \\sbasedon0 \\snext0 ocmSkill;}");              // \\s3
                    fh.Write("{" + szCoupleSty + " \\sbasedon0 \\snext0 ocmCouple;}");            // \\s4
                    fh.Write("{" + szCoupleDASty + " \\sbasedon0 \\snext0 ocmCoupleDA;}");        // \\s5
                    fh.Write("{" + szCoupleDASpaceSty + " \\sbasedon0 \\snext0 ocmCoupleDASpace;}");  // \\s6
                    fh.Write("{" + szBlockSty + " \\sbasedon0 \\snext0 ocmBlock;}");              // \\s7
                    fh.Write("{" + szsHeader + " \\sbasedon0 \\snext0 ocmHeader;}");
                    // Closes the style sheet group and sets 1080-twip (0.75 inch) left and right
                    // page margins for the document.
                    fh.Write("{" + szsFooter + " \\sbasedon0 \\snext0 ocmFooter;}}\\margl1080\\margr1080 ");
                    ////////////////// Dump supp schedule info
                    if (chkProgSupp.Checked && !fPersonalProg)
                    {
                        // The supplementary sections are written only for the full program; each
                        // starts through WriteHeadFoot, so it gets a section of its own with the
                        // title in its header.
                        string szAllMem;
                        ////////// List comps first
                        WriteHeadFoot("Competitors", fh);

                        // Name expression for the competitor lists; each checked option appends an
                        // RTF tab and one column. The doubled backslash survives MySQL string
                        // escaping, so the value contains '\tab ' and the columns line up at the
                        // block style's tab stops. Example with city: 'Ann Lee\tab Springfield'.
                        szAllMem = "SELECT distinct cast(concat(szFirst, ' ', szLast";
                        if (chkShowCity.Checked)
                        {
                            szAllMem += ",'\\" + szTab + "',szCity";
                        }
                        if (chkShowState.Checked)
                        {
                            szAllMem += ",'\\" + szTab + "',szState";
                        }
                        if (chkShowSchool.Checked)
                        {
                            szAllMem += ",'\\" + szTab + "',szSchool";
                        }
                        if (chkShowCountry.Checked)
                        {
                            szAllMem += ",'\\" + szTab + "',szCountry";
                        }
                        // DISTINCT together with the join to dbentry lists each competitor once
                        // however many entries they have, and lists only people who appear on an
                        // entry in the matching role.
                        szAllMem += ") as char), wcompno FROM dbcomp, dbentry where ";

                        // professional gentlemen first
                        cdbName.CommandText = szAllMem + "lidlead=lidno and chtype='P' order by szlast, szfirst";
                        // Lead lists print the competitor number and ')' before the name; the
                        // follower lists that follow print the name only.
                        dr = cdbName.ExecuteReader();
                        fh.Write(szHeatB + "Professional Gentlemen" + szEnd);
                        while (dr.Read())
                        {
                            fh.Write(szBlockB + dr.GetString(1) + ")" + szTab + dr.GetString(0) + szEnd);
                        }
                        dr.Close();

                        // now professional ladies
                        cdbName.CommandText = szAllMem + "lidfollow=lidno and chtype='P' order by szlast, szfirst";
                        dr = cdbName.ExecuteReader();
                        fh.Write("\\pard\\plain{ \\par}" + szHeatB + "Professional Ladies" + szEnd);
                        while (dr.Read())
                        {
                            fh.Write(szBlockB + dr.GetString(0) + szEnd);
                        }
                        dr.Close();

                        // now amature gentlemen
                        cdbName.CommandText = szAllMem + "lidlead=lidno and chtype!='P' order by szlast, szfirst";
                        dr = cdbName.ExecuteReader();
                        fh.Write("\\pard\\plain{ \\par}" + szHeatB + "Amateur Gentlemen" + szEnd);
                        while (dr.Read())
                        {
                            fh.Write(szBlockB + dr.GetString(1) + ")" + szTab + dr.GetString(0) + szEnd);
                        }
                        dr.Close();

                        // now amature ladies
                        cdbName.CommandText = szAllMem + "lidfollow=lidno and chtype!='P' order by szlast, szfirst";
                        dr = cdbName.ExecuteReader();
                        fh.Write("\\pard\\plain{ \\par}" + szHeatB + "Amateur Ladies" + szEnd);
                        while (dr.Read())
                        {
                            fh.Write(szBlockB + dr.GetString(0) + szEnd);
                        }
                        dr.Close();
                        ////////// List officials now
                        WriteHeadFoot("Officials", fh);
                        // One heading per official: the name, the origin in brackets when present,
                        // the role, and the judge number when wjid is positive. The resume follows
                        // as a block paragraph, then an empty paragraph.
                        cdbName.CommandText = "SELECT cast(concat(l.szFirst, ' ', l.szLast,IF(szFrom!='',concat(' (',szFrom,')'),''),' - ', l.szRole ,' ', IF(wjid>0,wjid,'')) as char), szResume from dbofficial as l,_pelvito.gdbofficial as g WHERE l.wid=g.wid order by szRole, wjid";
                        dr = cdbName.ExecuteReader();
                        while (dr.Read())
                        {
                            fh.Write(szHeatB + dr.GetString(0) + szEnd + szBlockB + dr.GetString(1) + szEnd + "\\pard\\plain{ \\par}");
                        }
                        dr.Close();
                        ////////// List schools now
                        WriteHeadFoot("Participating Schools", fh);
                        // Non-empty school names, each once, in alphabetical order, in the plain
                        // couple style.
                        cdbName.CommandText = "SELECT  distinct szschool from dbcomp WHERE szschool!='' ORDER BY szschool";
                        dr = cdbName.ExecuteReader();
                        while (dr.Read())
                        {
                            fh.Write(szCoupleB + dr.GetString(0) + szEnd);
                        }
                        dr.Close();
                    }

                    string szLevels;
                    // Personal program: first collect the sessions in which the person dances,
                    // then select those sessions' heats that involve the person, plus the text
                    // rows that have rounds.
                    if (fPersonalProg)
                    {
                        // uidheat=uidht OR uidgroup=uidgp OR uidbase=uidht ties an entry to a heat
                        // directly, through the heat's group, or through its base heat.
                        cdbName.CommandText = "SELECT distinct wcurses FROM dbheat, dbentry WHERE frun=1 AND ";
                        if (lidComp != 0)
                        {
                            cdbName.CommandText += "((lidlead=" + lidComp + " OR lidfollow=" + lidComp + ")";
                        }
                        else
                        {
                            cdbName.CommandText += "((leown=" + lidAcct + ")";
                        }
                        cdbName.CommandText += " AND (uidheat=uidht OR uidgroup=uidgp OR uidbase=uidht)) ";
                        dr = cdbName.ExecuteReader();
                        // Session numbers are joined into an IN list, and the closing '0' keeps
                        // the list valid when nothing was found. Example: sessions 3 and 5 give
                        // '(3,5,0)'.
                        szLevels = "(";
                        while (dr.Read())
                        {
                            szLevels += dr.GetInt32(0) + ",";
                        }
                        dr.Close();
                        szLevels += "0)";
                        // DISTINCT, because the join with dbentry would otherwise return a heat
                        // once for every matching entry. The ten columns must stay in this order,
                        // since the loop reads them by position.
                        cdbName.CommandText = "SELECT distinct uidheat, dbheat.sznotes, szdances, wheatno, TIME_FORMAT(SEC_TO_TIME(mod(ltime,86400)),'%l:%i %p'), uidbase, iRound, fflags, cRounds, uidgroup ";
                        cdbName.CommandText += "FROM dbheat, dbentry WHERE frun=1 AND wcurses in " + szLevels + " ";
                        if (lidComp != 0)
                        {
                            // Text rows below 0xFFFF with a non-zero cRounds are included whoever
                            // dances in them, alongside the person's own heats.
                            cdbName.CommandText += "AND (((lidlead=" + lidComp + " OR lidfollow=" + lidComp + ") AND (uidheat=uidht OR uidgroup=uidgp OR uidbase=uidht)) OR (uidheat<0xFFFF && cRounds!=0)) ";
                        }
                        else if (lidAcct != 0)
                        {
                            cdbName.CommandText += "AND (((leown=" + lidAcct + ") AND (uidheat=uidht OR uidgroup=uidgp OR uidbase=uidht)) OR (uidheat<" + 0xFFFF + " && cRounds!=0)) ";
                        }
                        else
                        {
                            // Without either id the alert is replaced and the method returns here,
                            // before the download link is set.
                            this.szAlert.Value = "Need a Competitor or an Account selection";
                            return;
                        }
                    }
                    else
                    {
                        // Full program: run heats plus the session heading rows (uidheat below
                        // 0xFF), optionally limited to one session.
                        cdbName.CommandText = "SELECT uidheat, sznotes, szdances, wheatno, TIME_FORMAT(SEC_TO_TIME(mod(ltime,86400)),'%l:%i %p'), uidbase, iRound, fflags, cRounds, uidgroup ";
                        cdbName.CommandText += "FROM dbheat WHERE (frun=1 OR uidheat<0xFF) ";
                        if (iSes > 0)
                        {
                            cdbName.CommandText += " AND wcurses=" + iSes;
                        }

                        // A locked schedule also requires fRun below 2, which drops rows stored
                        // with 2 or more, including heading rows.
                        if (Global.fLock())
                        {
                            cdbName.CommandText += " AND fRun<2";
                        }
                    }
                    // qlist collects the couples of compressed heats. Its unique key on (szAm,
                    // szPr) together with INSERT IGNORE keeps each pair once per run. It is
                    // dropped first so that a copy left on this connection does not make CREATE
                    // fail.
                    if (chkCompress.Checked)
                    {
                        cdbName2.CommandText = "DROP TEMPORARY TABLE IF EXISTS qlist";
                        cdbName2.ExecuteNonQuery();
                        cdbName2.CommandText = "CREATE TEMPORARY TABLE qlist (wCoNo INTEGER UNSIGNED NOT NULL DEFAULT 0,";
                        cdbName2.CommandText += "szAm VARCHAR(100) NOT NULL DEFAULT '',szPr VARCHAR(100) NOT NULL DEFAULT '',";
                        cdbName2.CommandText += "szWhere VARCHAR(100) NOT NULL DEFAULT '', UNIQUE KEY uniquePr (szAm,szPr)) ENGINE MyISAM ";
                        cdbName2.ExecuteNonQuery();
                    }
                    // Schedule order. Session headings must come before their heats for the
                    // deferred section titles and the heat ranges below to work.
                    cdbName.CommandText += " order by wcurses, wcurord";
                    dr = cdbName.ExecuteReader();
                    string szPreSeqAm = "";
                    string szPreSeqPr = "";
                    string szGrp = "";
                    string szReq;
                    while (dr.Read())
                    {
                        string szWhole;
                        string szB = szWhole = "";

                        // Column order matches both SELECT texts above. GetInt64 and GetString
                        // throw if a column comes back NULL.
                        m_uidheat = (ulong)dr.GetInt64(0);
                        m_szNotes = dr.GetString(1);
                        m_szDances = dr.GetString(2);
                        m_heatNo = (uint)dr.GetInt64(3);
                        m_szTime = dr.GetString(4);
                        m_uidBase = (ulong)dr.GetInt64(5);
                        m_iRound = (uint)dr.GetInt64(6);
                        m_fEx = (uint)dr.GetInt64(7);
                        m_cRound = (uint)dr.GetInt64(8);
                        m_uidGroup = (ulong)dr.GetInt64(9);
                        // With chkProgTime checked, the scheduled time starts each heat line.
                        if (chkProgTime.Checked)
                        {
                            szWhole = m_szTime + " ";
                        }
                        // Text rows are identifiers below 0x01FFFF that have no base heat. Below
                        // 0xFF they are session headings; the others are headings inside the
                        // schedule.
                        if (m_uidheat < (ulong)0x01FFFF && m_uidBase == (ulong)0)
                        {
                            ////////////////////// Text heat description
                            if (m_uidheat < (ulong)0x00FF)
                            {
                                // A session heading is not written yet: its notes become the
                                // section title when the next heading or dance heat is written, so
                                // a session with nothing after it produces no section.
                                szGrp = m_szNotes;
                            }
                            else
                            {
                                // Only text rows with iRound 0 are written; text rows of later
                                // rounds are skipped entirely.
                                if (m_iRound == 0)
                                {
                                    // In compressed mode a heading ends the current run: the
                                    // couples gathered since the previous heading are written
                                    // under 'Heats X through Y', qlist is emptied and the range is
                                    // reset. Example: heats 12, 14 and 13 compressed give 'Heats
                                    // 12 through 14'.
                                    if (chkCompress.Checked)
                                    {
                                        cdbName3.CommandText = "SELECT wCoNo, szAm, szPr, szWhere FROM qlist ORDER BY szAm";
                                        drg = cdbName3.ExecuteReader();
                                        if (drg.HasRows)
                                        {
                                            fh.Write(szSkillB + szTab + "Heats " + heatNoStart + " through " + heatNoEnd + " - Participating Couples:" + szEnd);
                                            while (drg.Read())
                                            {
                                                // Each gathered couple is written on one line:
                                                // number, first name column, second name column and
                                                // location, already ordered by szAm and swapped for
                                                // reversed couples when they were stored.
                                                fh.Write(szCoupleB + szTab + szTab + szTab + drg.GetInt64(0) + szTab + drg.GetString(1) + szTab + drg.GetString(2) + szTab + drg.GetString(3) + szEnd);
                                            }
                                        }
                                        drg.Close();
                                        cdbName3.CommandText = "DELETE FROM qlist";
                                        cdbName3.ExecuteNonQuery();
                                        heatNoEnd = heatNoStart = 0;
                                    }
                                    if (szGrp.Length > 0)
                                    {
                                        WriteHeadFoot(szGrp, fh);
                                        szGrp = "";
                                    }
                                    // Rows with rounds use the title style, with the time always
                                    // shown; other headings use the heat style and show the time
                                    // only when chkProgTime is checked.
                                    if (m_cRound != 0)
                                    {
                                        fh.Write(szTitleB + m_szTime + szTab + m_szNotes + szEnd);
                                    }
                                    else
                                    {
                                        fh.Write(szHeatB + szWhole + m_szNotes + szEnd);
                                    }
                                }
                            }
                        }
                        else
                        {
                            ////////////////////// heat of normal dances - possibly multiple
                            if (szGrp.Length > 0)
                            {
                                // A dance heat also flushes a pending session title, so the
                                // section starts right before its first heat.
                                WriteHeadFoot(szGrp, fh);
                                szGrp = "";
                            }
                            string szD0 = m_szDances;      // what is 10-D style description
                            // Tracks the smallest and largest heat numbers since the last heading,
                            // for the compressed summary. 0 means unset, so a heat numbered 0
                            // never widens the range.
                            if (m_heatNo > 0)
                            {
                                if (heatNoStart == 0 || heatNoStart > m_heatNo)
                                {
                                    heatNoStart = m_heatNo;
                                }
                                if (heatNoEnd < m_heatNo)
                                {
                                    heatNoEnd = m_heatNo;
                                }
                            }
                            // fRr sends the heat's couples to qlist instead of listing them. With
                            // chkSimple, every heat is compressed when chkCompress is checked.
                            // Otherwise only heats whose style byte has one of the bits 0x8E set
                            // are compressed, taking the byte from the base heat for rows without
                            // a division byte.
                            bool fRr = false;
                            if (chkSimple.Checked)
                            {
                                fRr = chkCompress.Checked;
                            }
                            else if (m_uidheat < (ulong)0x00FFFFFF)
                            {
                                fRr = chkCompress.Checked && ((m_uidBase & 0x8E) != 0);
                            }
                            else
                            {
                                fRr = chkCompress.Checked && ((m_uidheat & 0x8E) != 0);
                            }
                            if (!fRr)
                            {
                                //////////////////// write out heat description
                                if (szD0.Length > 1)
                                {
                                    // Dance strings of two or more letters are reduced by
                                    // szTenDance and shown in brackets; a single letter shows
                                    // nothing. Example: 'ABC' gives ' (ABC)'.
                                    szD0 = szTenDance();
                                    szD0 = " (" + szD0 + ")";
                                }
                                else
                                {
                                    szD0 = "";
                                }

                                // An empty paragraph with a zero-size font separates rows without
                                // a division byte and each change of group, without adding visible
                                // height.
                                if (m_uidheat < (ulong)0xFFFFFF || m_uidGroup != uidGroup)
                                {
                                    fh.Write("\\pard\\plain\\sb0\\sa0\\f27\\fs0{\\par}");
                                }
                                // A new group (non-zero id that differs from the last one) resets
                                // the trackers for repeated skills and category prefixes, and
                                // writes a group heading with the heat number, style and dances.
                                // szGrpDances keeps the group's dance string so members with
                                // different dances can be marked.
                                if (m_uidheat > (ulong)0xFFFFFF && m_uidGroup > (ulong)0 && uidGroup != m_uidGroup && !chkSimple.Checked)
                                {
                                    uidGroup = m_uidGroup;

                                    szPreSeqAm = "";
                                    szPreSeqPr = "";

                                    if (uidGroup > (ulong)0)
                                    {
                                        string szGroup = "";
                                        szGrpDances = m_szDances;

                                        fh.Write("\\par");
                                        // szGroup is always empty here, so the heading reads
                                        // '[number] Group: ' followed by the style label, the
                                        // dances and a dashed tail; the leading \par adds one
                                        // blank line above it.
                                        fh.Write(szHeatB + szWhole + "[" + m_heatNo + "] Group: " + szGroup + GetStyle() + szD0 + " ------" + szEnd);      //One extra space above this line
                                    }
                                }

                                // Members of the current group get the short division and age text
                                // as szB, which prefixes their couple lines below. Any other row
                                // clears uidGroup, so it is listed as a heat of its own.
                                if (m_uidheat > (ulong)0xFFFFFF && uidGroup > (ulong)0 && uidGroup == m_uidGroup && !chkSimple.Checked)
                                {
                                    szB = GetEventDesc(true);
                                }
                                else
                                {
                                    szB = "";
                                    uidGroup = 0;
                                }

                                // Rows listed on their own carry the heat number in brackets.
                                if (uidGroup <= (ulong)0)
                                {
                                    /////////////////////// div, age, skill heat listing
                                    szWhole += "[" + m_heatNo + "] ";
                                }

                                if (m_uidheat < (ulong)0xFFFFFF)
                                {
                                    // single dance
                                    szWhole += GetEventDesc(false) + szD0;
                                }
                                else if (uidGroup <= (ulong)0)
                                {
                                    // standard heat
                                    szWhole += GetEventDesc(false);
                                    szWhole += szD0;
                                }
                                else if (szB.Length == 0)
                                {
                                    // standard member of group
                                    szWhole = "";
                                    // '&' on two bools evaluates both sides but gives the same
                                    // result as '&&': the division appears only when the row has
                                    // no dance text and chkShowDiv is checked.
                                    if (szD0.Length == 0 & fDiv)
                                    {
                                        szWhole = GetDiv() + " ";
                                    }
                                    szWhole += GetAge() + " " + GetSkill();
                                    // A member whose dance string differs from the group's gets
                                    // its own dances in brackets.
                                    if (szGrpDances.CompareTo(m_szDances) != 0)
                                    {
                                        // interesting case where one group has mixed category/style
                                        szWhole += " (" + dr.GetString(2) + ")";
                                    }
                                }
                                else
                                {
                                    // Group member with szB: a row with dance text shows division
                                    // and skill. Other rows show the skill only, and blank it when
                                    // it equals the previous member's, so each skill is printed
                                    // once per run.
                                    if (szD0.Length != 0)
                                    {
                                        // single dance
                                        szWhole = GetDiv() + " " + GetSkill();
                                        if (szGrpDances.CompareTo(dr.GetString(2)) != 0)
                                        {
                                            // interesting case where one group has mixed category/style
                                            szWhole += " (" + dr.GetString(2) + ")";
                                        }
                                    }
                                    else
                                    {
                                        szWhole = GetSkill();
                                        if (szWhole.CompareTo(szPreSeqAm) == 0)
                                        {
                                            szWhole = "";
                                        }
                                        else
                                        {
                                            szPreSeqAm = szWhole;
                                            szPreSeqPr = szB;
                                        }
                                    }
                                }

                                // Group content uses the skill style and rows on their own use the
                                // heat style; an empty text writes no paragraph at all.
                                if (szWhole.Length > 0)
                                {
                                    if (uidGroup > (ulong)0)
                                    {
                                        fh.Write(szSkillB + szWhole + szEnd);
                                    }
                                    else
                                    {
                                        fh.Write(szHeatB + szWhole + szEnd);
                                    }
                                }
                            }
                            if (fRr)
                            {
                                // Couples are gathered unless names are hidden and heats are not
                                // omitted. Either way, continue below skips the heat's own couple
                                // list.
                                if (!chkHideNames.Checked || chkOmitHeats.Checked)
                                {
                                    /////////////////// compress out duplicate dance descriptions to single line follow up
                                    szReq = m_uidheat + " ORDER BY wcno";
                                    // Column 6 is read as 'L' to spot a reversed couple; the
                                    // follower's name, city and state then take the places of the
                                    // lead's.
                                    cdbName2.CommandText = szRR + szReq;
                                    drg = cdbName2.ExecuteReader();
                                    while (drg.Read())
                                    {
                                        bool fInv = drg.GetString(6) == "L";     // a couple is reversed
                                        string szCit = drg.GetString(5);        // City if fInv then name of follower 
                                        string szSt = drg.GetString(3);         // State if fInv then city of follower
                                        string szWh = "";
                                        string szAm = drg.GetString(1);
                                        string szPr = drg.GetString(2);
                                        long cid = drg.GetInt64(0);
                                        // The location joins the checked parts with ', ', except
                                        // the school, which is appended with no separator.
                                        // Example: city and state checked gives 'Springfield, IL'.
                                        if (fInv)
                                        {
                                            szAm = drg.GetString(2);
                                            szPr = drg.GetString(1);
                                            szCit = drg.GetString(10);
                                            szSt = drg.GetString(9);
                                        }
                                        if (chkShowCity.Checked)
                                        {
                                            szWh += szCit;
                                        }
                                        if (chkShowState.Checked)
                                        {
                                            if (chkShowCity.Checked)
                                            {
                                                szWh += ", ";
                                            }
                                            szWh += szSt;
                                        }
                                        if (chkShowCountry.Checked)
                                        {
                                            if (chkShowCity.Checked || chkShowState.Checked)
                                            {
                                                szWh += ", ";
                                            }
                                            szWh += drg.GetString(8);
                                        }
                                        if (chkShowSchool.Checked)
                                        {
                                            szWh += drg.GetString(4);
                                        }
                                        cdbName3.Parameters.Clear();
                                        // Parameters are cleared before each insert because the
                                        // same command is reused for every couple. A repeated
                                        // (szAm, szPr) pair is dropped by INSERT IGNORE, so the
                                        // number and location from the first heat are kept.
                                        cdbName3.CommandText = "INSERT IGNORE INTO qlist (wCoNo,szAm,szPr,szWhere) VALUES (?,?,?,?)";
                                        cdbName3.Parameters.AddWithValue("@wCoNo", cid);
                                        cdbName3.Parameters.AddWithValue("@szAm", szAm);
                                        cdbName3.Parameters.AddWithValue("@szPr", szPr);
                                        cdbName3.Parameters.AddWithValue("@szWhere", szWh);
                                        cdbName3.ExecuteNonQuery();
                                    }
                                    drg.Close();
                                    cdbName3.Parameters.Clear();
                                }
                                continue;       // do not display explicit coupe lists for compressed heats
                            }
                            ////////////////////////////////// output all heat specific names
                            if (!chkSimple.Checked && !fRr)
                            {
                                /////////////// create appropriate heat statement and then list couples
                                szReq = m_uidheat + " ORDER BY wcno";
                                // Lists each couple of the heat, ordered by number, as long as the
                                // row is neither simple nor compressed.
                                cdbName2.CommandText = szRR + szReq;
                                drg = cdbName2.ExecuteReader();
                                while (drg.Read())
                                {
                                    bool fInv = drg.GetString(6) == "L";     // a couple is reversed
                                    if (szB.Length == 0)
                                    {
                                        // Rows without szB use the plain couple style. Group
                                        // members print szB before the number, with space above
                                        // only when szB differs from the previous couple's, so
                                        // each category run starts with a gap.
                                        fh.Write(szCoupleB + szTab + szTab + szTab + drg.GetInt64(0));
                                    }
                                    else
                                    {
                                        if (szPreSeqPr.CompareTo(szB) == 0)
                                        {
                                            fh.Write(szCoupleDAB + szTab + szTab + szTab + szB + szTab + drg.GetInt64(0));
                                        }
                                        else
                                        {
                                            fh.Write(szCoupleDASpaceB + szTab + szTab + szTab + szB + szTab + drg.GetInt64(0));
                                            szPreSeqPr = szB;
                                        }
                                    }
                                    // Names are written unless hidden; with chkCompress checked
                                    // they are written even when hidden, for heats that were not
                                    // compressed.
                                    if (!chkHideNames.Checked || chkCompress.Checked)
                                    {
                                        // ladies order
                                        if (fInv)
                                        {
                                            // leader is female
                                            fh.Write(szTab + drg.GetString(2));
                                        }
                                        // common at either option
                                        fh.Write(szTab + drg.GetString(1));
                                        if (!fInv)
                                        {
                                            fh.Write(szTab + drg.GetString(2));
                                        }
                                        /////////////// options to modify school city line
                                        if (chkShowCity.Checked)
                                        {
                                            // Location parts follow the names: the city gets a
                                            // tab, the state and country follow with ', ' when an
                                            // earlier part was written and with a tab otherwise,
                                            // and the school always gets its own tab. For reversed
                                            // couples the city and state come from the follower.
                                            if (fInv)
                                            {
                                                fh.Write(szTab + drg.GetString(10));
                                            }
                                            else
                                            {
                                                fh.Write(szTab + drg.GetString(5));
                                            }
                                        }
                                        if (chkShowState.Checked)
                                        {
                                            string csz = drg.GetString(3);
                                            if (fInv)
                                            {
                                                csz = drg.GetString(9);
                                            }
                                            if (chkShowCity.Checked)
                                            {
                                                fh.Write(", " + csz);           // if we got a city ship it with comma
                                            }
                                            else
                                            {
                                                fh.Write(szTab + csz);           // else State with tab
                                            }
                                        }
                                        if (chkShowCountry.Checked)
                                        {
                                            if (chkShowCity.Checked || chkShowState.Checked)
                                            {
                                                fh.Write(", " + drg.GetString(8));       // if we got a city ship it with comma
                                            }
                                            else
                                            {
                                                fh.Write(szTab + drg.GetString(8));       // else State with tab
                                            }
                                        }
                                        if (chkShowSchool.Checked)
                                        {
                                            fh.Write(szTab + drg.GetString(4));
                                        }
                                    }
                                    fh.Write(szEnd);
                                    /////////////////////////// style differences in heats
                                    ulong udt = (m_uidheat >> 24) & 0xFF;
                                    // Division bytes 34, 66 and 67 also print the formation
                                    // column, one indented line per comma-separated name. Example:
                                    // 'Ann,Bob,Cy' becomes three lines.
                                    if (udt == 34 || udt == 66 || udt == 67)
                                    {
                                        string szCpl = drg.GetString(7);
                                        szCpl = szCoupleB + szTab + szTab + szTab + szTab + szCpl.Replace(",", szEnd + szCoupleB + szTab + szTab + szTab + szTab);
                                        fh.Write(szCpl + szEnd);
                                    }
                                }
                                drg.Close();
                            }
                        }
                    }
                    // qlist is dropped only when names were shown; otherwise it stays until the
                    // connection closes, which removes MySQL temporary tables.
                    dr.Close();
                    if (chkCompress.Checked && !chkHideNames.Checked)
                    {
                        cdbName2.CommandText = "DROP TEMPORARY TABLE IF EXISTS qlist";
                        cdbName2.ExecuteNonQuery();
                    }
                    // Closes the rtf1 group opened at the start of the document, then flushes and
                    // closes the file.
                    fh.Write("}");
                    fh.Close();
                }
                catch (Exception ex)
                {
                    // On any exception the message replaces earlier alert text instead of being
                    // appended to it.
                    szAlert.Value = ex.Message;
                }
            }
            else
            {
                szAlert.Value += "Error Opening Program Listing File";
            }
            szAlert.Value += "\r\n\r\nClick the  DOWNLOAD PROGRAM link to get your .rtf document for program listing";
            // szLink is relative, so the link resolves under the Reports folder, where this page
            // and the Docs file are.
            btnProg.NavigateUrl = szLink;
            btnProg.Visible = true;
        }
        protected void AssignNumbers(object sender, EventArgs e)
        {
            int iGroupA;
            int iGroupB;

            try
            {
                // uint.Parse rejects negatives and non-numbers; any failure ends the handler
                // silently, with nothing changed.
                iGroupA = (int)uint.Parse(this.txtGrpA.Text);
                iGroupB = (int)uint.Parse(this.txtGrpB.Text);
            }
            catch
            {
                return;
            }

            OdbcCommand cdb = new OdbcCommand("", Global.conEvent());
            cdb.Connection.Open();

            string szEx = this.txtExcl.Text;
            StringBuilder sbEx = new StringBuilder();
            // Only entries that parse as integers are kept and joined again, so the list fits an
            // IN clause. Example: ' 5, x,12' becomes '5,12'.
            foreach (string szNum in szEx.Split(','))
            {
                int iNum;
                if (int.TryParse(szNum.Trim(), out iNum))
                {
                    if (sbEx.Length > 0)
                    {
                        sbEx.Append(',');
                    }
                    sbEx.Append(iNum);
                }
            }
            szEx = sbEx.ToString();
            // The chosen start numbers are saved to the event row first, so Page_Load shows them
            // the next time.
            cdb.CommandText = "UPDATE _pelvito.gdbevent SET cnoA=" + iGroupA + ", cnoB=" + iGroupB + " WHERE szid=?";
            cdb.Parameters.AddWithValue("@szid", Global.szEvt());
            cdb.ExecuteNonQuery();
            cdb.Parameters.Clear();

            // Random order is the default; alphabetical and school order replace it.
            string szOrder = " order by rand() ";
            bool fPro = this.rdoPro.Checked;

            if (this.rdoAlph.Checked)
            {
                szOrder = " order by szlast, szfirst ";
            }
            else if (this.rdoScho.Checked)
            {
                szOrder = " order by szschool,szlast, szfirst ";
            }

            // Mark all the amateurs as Y if we are partially assigned a group A/B assignments

            if (iGroupA != iGroupB && !fPro)
            {
                // With two different start numbers in amateur mode, non-professionals who lead an
                // entry whose uidht has bit 21 (value 2097152) set are marked 'Y' for group B;
                // they are set back to 'A' at the end.
                cdb.CommandText = "UPDATE dbcomp, dbentry SET chtype='Y' WHERE chtype !='P' AND lidNo=lidlead AND uidht&" + (1 << 21) + "!=0";
                cdb.ExecuteNonQuery();
            }
            int rows;
            int iPreSeq = 0;
            // Each pass starts from the numbers already in use, marks unnumbered leads and
            // excluded numbers with 9999, and renumbers every 9999 row. The loop ends after a pass
            // that renumbered nothing. Example: excluding 13, pass one gives 13 to someone, pass
            // two moves that person past the highest number, and pass three finds no 13 and stops.
            do
            {
                rows = 0;
                cdb.CommandText = "SELECT max(wcompno) FROM dbcomp WHERE wcompno>0";
                Object obj = cdb.ExecuteScalar();
                if (obj != System.DBNull.Value)
                {
                    iPreSeq = int.Parse(obj.ToString());
                }
                // Numbers in use push the start points past them. Equal starts both continue after
                // the maximum. With A below B, A continues after the highest number below B, and B
                // after the overall maximum. Example: A 100 and B 500 with numbers in use up to
                // 140 and 530 give 140 and 530, so the next numbers are 141 and 531.
                if (iPreSeq > 0)
                {
                    // has earlier assignments to couples
                    if (iGroupA == iGroupB)
                    {
                        iGroupA = iGroupB = iPreSeq;
                    }
                    else if (iGroupA < iGroupB)
                    {
                        cdb.CommandText = "SELECT max(wcompno) FROM dbcomp WHERE wcompno>0 and wcompno<" + iGroupB;
                        obj = cdb.ExecuteScalar();
                        if (obj != System.DBNull.Value)
                        {
                            iGroupA = int.Parse(obj.ToString());
                        }
                        iGroupB = iPreSeq;
                    }
                    else
                    {
                        cdb.CommandText = "SELECT max(wcompno) FROM dbcomp WHERE wcompno>0 and wcompno<" + iGroupA;
                        obj = cdb.ExecuteScalar();
                        if (obj != System.DBNull.Value)
                        {
                            iGroupB = int.Parse(obj.ToString());
                        }
                        iGroupA = iPreSeq;
                    }
                }
                else
                {
                    // Nothing is numbered yet, so both starts step back one, because the update
                    // increments @t1 before assigning. Example: start 100 sets @t1 to 99, and the
                    // first lead gets 100.
                    iGroupA--;
                    iGroupB--;
                }

                // unassign all so they go to the new range
                cdb.CommandText = "UPDATE  dbcomp, dbentry SET wcompno=9999 WHERE lidlead=lidno AND wcompno=0";
                // 9999 marks rows waiting for a number; the join limits this to competitors who
                // lead at least one entry.
                cdb.ExecuteNonQuery();

                if (szEx.Length > 0)
                {
                    cdb.CommandText = "UPDATE dbcomp SET wcompno=9999 WHERE wcompno IN (" + szEx + ")";
                    cdb.ExecuteNonQuery();
                }
                string szUpd;
                // @t1 is incremented and assigned row by row in ORDER BY order, which gives
                // consecutive numbers.
                szUpd = "UPDATE dbcomp SET wcompno=@t1:=(@t1+1) WHERE wcompno=9999 ";

                // do list B - pros in a professional event first then amateurs
                if (iGroupA != iGroupB)
                {
                    // Group B is numbered first, so group A's update, which has no type filter,
                    // only picks up the rows still at 9999.
                    cdb.CommandText = "SET @t1:=" + iGroupB + ";";
                    cdb.ExecuteNonQuery();
                    if (fPro)
                    {
                        cdb.CommandText = szUpd + " AND chtype='P'" + szOrder;
                        rows = cdb.ExecuteNonQuery();
                    }
                    else
                    {
                        cdb.CommandText = szUpd + " AND chtype='Y'" + szOrder;
                        rows = cdb.ExecuteNonQuery();
                    }
                }

                // now list A either following Pros or a single list of individuals

                cdb.CommandText = "SET @t1:=" + iGroupA + ";";
                // Group A restarts @t1 from its own start and numbers everything still marked,
                // including any excluded numbers.
                cdb.ExecuteNonQuery();
                cdb.CommandText = szUpd + szOrder;
                rows += cdb.ExecuteNonQuery();
            } while (rows > 0);

            // Copies each lead's number onto all of their entries, then turns the temporary 'Y'
            // back into 'A'.
            cdb.CommandText = "UPDATE dbentry, dbcomp SET wcno=wcompno WHERE lidlead=lidno";
            cdb.ExecuteNonQuery();

            cdb.CommandText = "UPDATE dbcomp SET chtype='A' WHERE chtype='Y'";
            cdb.ExecuteNonQuery();

            cdb.Connection.Close();
        }

        /// <summary>
        /// Resets every competitor and entry number to 0, so that the next AssignNumbers starts
        /// from the entered start values; Page_Load hides this button once the schedule is locked.
        /// </summary>
        protected void ClearNumbers(object sender, EventArgs e)
        {
            OdbcCommand cdb = new OdbcCommand("", Global.conEvent());
            cdb.Connection.Open();

            cdb.CommandText = "update dbcomp set wcompno=0";
            cdb.ExecuteNonQuery();
            cdb.CommandText = "update dbentry set wcno=0";
            cdb.ExecuteNonQuery();

            cdb.Connection.Close();
        }

        // Returns the age of an amateur competitor at the end of the event
        public int checkAge(uint idno)
        {
            // Only chType 'A' gets an age, computed from years alone as m_endYear minus the birth
            // year; any other type or a missing row gives 0. Results above 100 also become 0, and
            // checkAge(int,int,uint) ignores ages of 0 or below, as well as the negative values
            // that come from an unloaded m_endYear.
            OdbcDataReader dr;
            int compAge = 0;
            OdbcCommand cdb = new OdbcCommand("SELECT chType, YEAR(dbirthdate) FROM dbcomp WHERE lidno=" + idno, GetOpenCon());
            dr = cdb.ExecuteReader();
            if (dr.Read())
            {
                if (dr.GetString(0).CompareTo("A") == 0)
                {
                    compAge = m_endYear - dr.GetInt32(1);
                    if (compAge > 100)
                    {
                        compAge = 0;
                    }
                }
            }
            dr.Close();
            return (compAge);
        }
        // Checks both ages against the age range of the heat
        public string checkAge(int firstAge, int secondAge, uint hid)
        {
            // Looks up the limits of the heat's age byte (bits 16-23) in mpbid_age and flags the
            // entry when either known age (1 to 99) falls outside wmin..wmax. Example: limits
            // 19-35 with ages 40 and 30 give 'CHECK AGE REQ.'; ages 0 and 30 pass. An age byte
            // without a row returns an empty string.
            OdbcDataReader dr;
            string szAlert = "";
            OdbcCommand cdb = new OdbcCommand("SELECT wmin, wmax FROM mpbid_age WHERE bid=" + ((hid >> 16) & 0xFF), GetOpenCon());
            dr = cdb.ExecuteReader(CommandBehavior.SingleRow);
            if (dr.Read())
            {
                long min = dr.GetInt64(0);
                long max = dr.GetInt64(1);
                if ((firstAge > 0 && firstAge < 100 && (firstAge > max || firstAge < min)) ||
                    (secondAge > 0 && secondAge < 100 && (secondAge > max || secondAge < min)))
                {
                    szAlert = "CHECK AGE REQ.";
                }
            }
            dr.Close();
            return (szAlert);
        }
        // Checks the number of skill levels per age and style
        public string sumErr(uint lidNo)
        {
            // Counts, for one dancer, the distinct skill levels entered per age and style group:
            // rows are grouped by uidht & 0x00FF0070 (age byte plus bits 4-6 of the style byte),
            // and uidht & 0x00FFFF70 adds the skill byte to the count. Entries with fExcept bit
            // 0x200 are skipped. Example with cMaxSkl 2: three skill bytes in one group give
            // 'Exceeded 2 skill levels for: ' plus that group's labels.
            string szRet = "";
            if (cMaxSkl > 0)
            {
                OdbcCommand cdb = new OdbcCommand("", GetOpenCon());
                cdb.CommandText = "SELECT uidht&0x00FF0070, count(distinct(uidht&0x00FFFF70)), hex(uidht) ";
                cdb.CommandText += "FROM dbentry ";
                cdb.CommandText += "WHERE (fExcept&0x200 = 0) AND (lidlead=" + lidNo + " OR lidfollow=" + lidNo + ") ";
                cdb.CommandText += " GROUP BY uidht&0x00FF0070";
                OdbcDataReader dr = cdb.ExecuteReader();
                while (dr.Read())
                {
                    if (dr.GetInt64(1) > cMaxSkl)
                    {
                        if (szRet != "")
                        {
                            szRet += ", ";
                        }
                        else
                        {
                            szRet = "Exceeded " + cMaxSkl + " skill levels for: ";
                        }
                        // hex(uidht) from one row of the group; for an eight-digit value,
                        // characters 2 and 3 are the age byte passed to Global.GetAge.
                        string hashString = dr.GetString(2);
                        szRet += Global.GetAge(hashString.Substring(2, 2)) + " " + Global.GetStyle(hashString);
                    }
                }
                dr.Close();
            }
            return (szRet);
        }

        // Write the registrar list
        protected void writeRegList(StreamWriter fh)
        {
            // Writes one block per competitor who leads at least one entry with a division byte:
            // name line, skill-level warning, notes, then for each partner a 'Dancing With' line,
            // the partner's warning and notes, and one age warning per failing heat. Readers are
            // nested on the shared connection.
            OdbcCommand cdb = new OdbcCommand("", GetOpenCon());
            OdbcDataReader dr;
            OdbcCommand cdb2 = new OdbcCommand("", GetOpenCon());
            OdbcDataReader drl;
            OdbcDataReader drg;
            OdbcCommand cdb3 = new OdbcCommand("", GetOpenCon());
            OdbcCommand cdbName = new OdbcCommand("", GetOpenCon());
            // use cMaxAge, cMaxSkl, cMaxTot to check for range limits
            cdb.CommandText = "SELECT cMaxAge, cMaxSkl, cMaxTot, YEAR(dend), MONTH(dend) FROM  _pelvito.gdbevent WHERE szid=?";
            // Limits and end date are loaded first, because checkAge and sumErr read them for
            // every competitor below.
            cdb.Parameters.AddWithValue("@szid", Global.szEvt());
            dr = cdb.ExecuteReader();
            if (dr.Read())
            {
                cMaxAge = (int)dr.GetInt64(0);
                cMaxSkl = (int)dr.GetInt64(1);
                cMaxTot = (int)dr.GetInt64(2);
                m_endYear = (int)dr.GetInt64(3);
                m_endMonth = (int)dr.GetInt64(4);
            }
            dr.Close();
            cdb.Parameters.Clear();
            // Every competitor in last-name order; the heading shows number, state and whether
            // fees are paid.
            cdb.CommandText = "SELECT cast(concat(szLast,', ',szFirst,' (',wcompno,') - ',szstate,' Pass:',IF(fFees>0,' Paid ',' NOT PAID')) as char), lidno, sznotes FROM dbcomp ";
            cdb.CommandText += " ORDER BY szlast";
            // expected order in registrar list report - couple name (comp from), partner and list of hts that are incorrect
            dr = cdb.ExecuteReader();
            while (dr.Read())
            {
                uint lidF = (uint)dr.GetInt64(1);
                int myAge = checkAge(lidF);
                int ptnAge = 0;
                string szPre = "";
                // Distinct partners with this competitor as lead, counting only entries with a
                // division byte (uidht above 0xFFFFFF).
                cdb2.CommandText = "SELECT DISTINCT lidlead, lidfollow FROM dbentry where lidlead=" + lidF + szPre;
                cdb2.CommandText += " AND uidht>" + 0xFFFFFF + " ORDER BY lidfollow, uidht";
                drl = cdb2.ExecuteReader();
                // A competitor who never leads such an entry gets no block, even if they follow in
                // entries.
                if (drl.HasRows)
                {
                    string hashString = szBB + dr.GetString(0) + szBE; // Couple number
                    fh.Write(szBS + hashString + szLE);
                    string secondText = sumErr(lidF);
                    if (secondText != "")
                    {
                        fh.Write(szTab + szBB + secondText + szBE + szLE);
                    }
                    hashString = dr.GetString(2);
                    // With chkOmitHeats checked, the Notes line is written even when the notes are
                    // empty.
                    if (hashString.Length > 0 || chkOmitHeats.Checked)
                    {
                        fh.Write(szTab + szBB + "Notes: " + szBE + szIB + hashString + szIE + szLE);
                    }
                    hashString = "";
                    while (drl.Read())
                    {
                        ptnAge = checkAge((uint)drl.GetInt64(1));
                        cdb3.CommandText = "SELECT cast(concat(szlast, ', ',szfirst,' Pass:',IF(fFees>0,' Paid ',' NOT PAID')) as char), sznotes FROM dbcomp WHERE lidno=" + drl.GetInt64(1);
                        drg = cdb3.ExecuteReader(CommandBehavior.SingleRow);
                        if (drg.Read())
                        {
                            fh.Write(szTab + "Dancing With: " + drg.GetString(0) + szLE);
                            secondText = sumErr((uint)drl.GetInt64(1));
                            if (secondText != "")
                            {
                                fh.Write(szTab + szTab + szBB + secondText + szBE + szLE);
                            }
                            hashString = drg.GetString(1);
                        }
                        drg.Close();
                        // Heats of this pair in schedule order; each is checked against both ages
                        // computed above.
                        cdb3.CommandText = "SELECT uidht, hex(uidht) FROM dbentry, dbheat where uidht=uidheat AND lidlead=" + lidF + " AND lidfollow=" + drl.GetInt64(1) + " order by wcurord";
                        if (hashString.Length > 0 || chkOmitHeats.Checked)
                        {
                            fh.Write(szTab + szTab + szBB + "Notes: " + szBE + szIB + hashString + szIE + szLE);
                        }
                        hashString = "";
                        drg = cdb3.ExecuteReader();
                        while (drg.Read())
                        {
                            string error = checkAge(myAge, ptnAge, (uint)drg.GetInt64(0));

                            if (error.Length > 0)
                            {
                                error = szTab + szTab + szBB + error + szBE + szLE;          // Does not indicate which dance
                            }
                            if (error.Length > 0)
                            {
                                fh.Write(error);
                            }
                        }
                        drg.Close();
                        fh.Write(szLE);
                    }
                    // szTE closes the paragraph group opened by szBS at the top of the block.
                    fh.Write(szTE);
                }
                drl.Close();
            }
            dr.Close();
        }

        protected void RegistrarLabel(object sender, EventArgs e)
        {
            // Writes Docs\Registrar_<event>.rtf under Reports and shows its download link. The
            // formatting fields are first set to plain-text values and then overwritten with RTF
            // fragments before writeRegList runs, so only the RTF values reach the file.
            string szLinkRR = "";
            StreamWriter fh = null;

            try
            {
                szLinkRR = "Docs\\Registrar_" + Global.szEvt() + ".rtf";
                fh = new StreamWriter(HttpContext.Current.Server.MapPath("~") + "Reports\\" + szLinkRR, false, System.Text.Encoding.ASCII);
            }
            catch (Exception err)
            {
                szAlert.Value += "Create File: " + err.Message + "\r\n";
            }
            if (fh != null)
            {
                szH2 = "";
                szB1 = "";
                szHS = "";
                szBS = "";
                szTE = "\r\n";
                szTab = "\t";
                szS1 = "";
                szSS = "";
                szLE = "\r\n";
                szBB = "";
                szBE = "";
                szH2 = "\\s2\\ql \\li0\\ri0\\sb0\\sa0\\keepn\\widctlpar\\tx360\\tx720\\tqr\\tx8640\\aspnum\\faauto\\adjuszight\\rin0\\lin0\\itap0 \\b\\f27\\fs24";
                szB1 = "\\s3\\ql \\li0\\ri0\\sb0\\sa0\\keepn\\widctlpar\\tx360\\tx720\\tqr\\tx8640\\aspalpha\\aspnum\\faauto\\adjuszight\\rin0\\lin0\\itap0 \\f27\\fs20";
                szS1 = "\\s3\\ql \\li0\\ri0\\sb0\\sa0\\keepn\\widctlpar\\tx360\\tx720\\tqr\\tx8640\\aspalpha\\aspnum\\faauto\\adjuszight\\rin0\\lin0\\itap0 \\f27\\fs16";
                szHS = " \\pard\\plain " + szH2 + "{";
                szBS = " \\pard\\plain " + szB1 + "{";
                szSS = " \\pard\\plain " + szS1 + "{";
                szTE = " \\par}";
                szTab = "\\tab ";
                szLE = "\\line ";
                szBB = "{\\b ";
                szBE = " } ";
                szIB = "{\\i ";
                szIE = " } ";

                // The font table defines only f27, which both styles use; the rtf1 group is closed
                // once writeRegList returns.
                fh.Write("{\\rtf1\\ansi\\ansicpg1252\\uc1 \\deff0\\deflang1033\\deflangfe1033");
                fh.Write("{\\fonttbl{\\f27\\froman\\fcharset0\\fprq2{\\*\\panose 00000000000000000000}AGaramond;}}");
                fh.Write("{\\stylesheet");
                fh.Write("{" + szH2 + " \\sbasedon0 \\snext0 ocmHead2;}");             // \\s2
                fh.Write("{" + szB1 + " \\sbasedon0 \\snext0 ocmBody1;}}");               // \\s3
                writeRegList(fh);
                fh.Write("}");
                fh.Close();
                szAlert.Value += "\r\n\r\nClick the  DOWNLOAD LABELS link to get your .rtf document for packet labels";
                this.btnRegLbl.NavigateUrl = szLinkRR;
                this.btnRegLbl.Visible = true;
            }
        }

        public void ShowBadEntries(object sender, EventArgs e)
        {
            // Fills lstErrEnt with entries that point to no heat or to a missing dancer, using
            // dbentry.fCheckin and dbcomp.fcheck as scratch flags. Both end at 0 for every row,
            // which also clears the bit 16 that GenFullProg and the series handlers test.
            OdbcCommand cdb = new OdbcCommand("", GetOpenCon());
            this.lstErrEnt.Items.Clear();

            cdb.CommandText = "UPDATE dbentry SET fCheckin=0";
            cdb.ExecuteNonQuery();
            // Entries whose uidht matches a heat get 1. Those still at 0 with uidht above 0x1FFFF
            // are listed as 'No Event'.
            cdb.CommandText = "UPDATE dbentry, dbheat SET fcheckin=1 WHERE uidheat=uidht";
            cdb.ExecuteNonQuery();
            cdb.CommandText = "SELECT hex(uidht), cast(concat('acct:',leown,' - ', him.szlast, ' + ',her.szlast) as char), concat('uidht=',uidht,' AND lidlead=',lidlead) FROM dbentry, dbcomp as him, dbcomp as her WHERE uidht>" + 0x1FFFF + " AND fcheckin=0 AND him.lidno=lidlead AND her.lidno=lidfollow";
            OdbcDataReader dr = cdb.ExecuteReader();
            while (dr.Read())
            {
                string szT = ": " + Global.BuildEventDesc(dr.GetString(0));
                // The item value 'uidht=N AND lidlead=M' identifies the entry, and ClearBadEntries
                // parses it back.
                this.lstErrEnt.Items.Add(new ListItem("No Event: " + dr.GetString(1) + szT, dr.GetString(2)));
            }
            dr.Close();

            cdb.CommandText = "UPDATE dbentry SET fcheckin=0";
            cdb.ExecuteNonQuery();
            cdb.CommandText = "UPDATE dbcomp SET fcheck=0";
            cdb.ExecuteNonQuery();

            // Bit 1 is set when the lead exists in dbcomp and bit 2 when the follower does, so
            // fcheckin below 3 means one or both are missing. Example: 2 means only the follower
            // exists, and the entry is listed as 'No Lead'.
            cdb.CommandText = "UPDATE dbentry, dbcomp SET fCheckin=fCheckin|1, fcheck=1 WHERE lidno=lidlead";
            cdb.ExecuteNonQuery();
            cdb.CommandText = "UPDATE dbentry, dbcomp SET fCheckin=fCheckin|2, fcheck=1 WHERE lidno=lidfollow";
            cdb.ExecuteNonQuery();
            cdb.CommandText = "SELECT hex(uidht), cast(concat('acct:',leown,' lead:', lidlead,' follow:',lidfollow) as char), fcheckin, concat('uidht=',uidht,' AND lidlead=',lidlead) FROM dbentry WHERE uidht>" + 0x1FFFF + " AND fcheckin<3 ORDER BY leown, lidlead, lidfollow";
            dr = cdb.ExecuteReader();
            while (dr.Read())
            {
                string szT = " " + Global.BuildEventDesc(dr.GetString(0));
                long cur = dr.GetInt64(2);
                if ((cur & 3) == 0)
                {
                    this.lstErrEnt.Items.Add(new ListItem("No Dancer: " + dr.GetString(1) + szT, dr.GetString(3)));
                }
                else if ((cur & 1) == 0)
                {
                    this.lstErrEnt.Items.Add(new ListItem("No Lead:   " + dr.GetString(1) + szT, dr.GetString(3)));
                }
                else if ((cur & 2) == 0)
                {
                    this.lstErrEnt.Items.Add(new ListItem("No Follow: " + dr.GetString(1) + szT, dr.GetString(3)));
                }
            }
            dr.Close();

            cdb.CommandText = "UPDATE dbentry SET fcheckin=0";
            cdb.ExecuteNonQuery();
            cdb.CommandText = "UPDATE dbcomp SET fcheck=0";
            cdb.ExecuteNonQuery();
        }

        public void ShowDeadComps(object sender, EventArgs e)
        {
            // Lists competitors who are neither lead nor follower of any entry and are not named
            // in any sale's member list; fcheck is the scratch flag and ends at 0 for all rows.
            OdbcCommand cdb = new OdbcCommand("", GetOpenCon());
            this.lstErrComp.Items.Clear();

            cdb.CommandText = "UPDATE dbcomp SET fcheck=1";
            cdb.ExecuteNonQuery();
            cdb.CommandText = "UPDATE dbentry, dbcomp SET fcheck=0 WHERE lidno=lidlead";
            cdb.ExecuteNonQuery();
            cdb.CommandText = "UPDATE dbentry, dbcomp SET fcheck=0 WHERE lidno=lidfollow";
            cdb.ExecuteNonQuery();
            // szMembList is searched for the id with a space on each side, so an id is found in '
            // 12 45 ' only when the list has spaces around every id, at its ends too.
            cdb.CommandText = "UPDATE dbsale, dbcomp SET fcheck=0 WHERE INSTR(szMembList,concat(' ',lidno,' '))>0";
            cdb.ExecuteNonQuery();
            cdb.CommandText = "Select cast(concat(szlast,', ',szfirst,' - ',lidno)as char), lidno FROM dbcomp WHERE fcheck=1";

            OdbcDataReader dr = cdb.ExecuteReader();
            while (dr.Read())
            {
                // The value holds the lidno that ClearDeadComps parses.
                this.lstErrComp.Items.Add(new ListItem(dr.GetString(0), "" + dr.GetInt64(1)));
            }
            dr.Close();

            cdb.CommandText = "UPDATE dbcomp SET fcheck=0";
            cdb.ExecuteNonQuery();
        }

        public void ClearBadEntries(object sender, EventArgs e)
        {
            // Deletes the selected entries, reading uidht and lidlead back out of each item value;
            // values that do not fit the pattern are skipped. Example: 'uidht=33620225 AND
            // lidlead=57' has ' AND lidlead=' at index 14, giving 33620225 from characters 6-13
            // and 57 from index 27 on.
            OdbcCommand cdb = new OdbcCommand("", GetOpenCon());

            foreach (int i in this.lstErrEnt.GetSelectedIndices())
            {
                string szVal = this.lstErrEnt.Items[i].Value;
                int iLead = szVal.IndexOf(" AND lidlead=", StringComparison.Ordinal);
                ulong uidDel;
                long lidDel;
                if (szVal.StartsWith("uidht=", StringComparison.Ordinal) && iLead > 6
                    && ulong.TryParse(szVal.Substring(6, iLead - 6), out uidDel)
                    && long.TryParse(szVal.Substring(iLead + 13), out lidDel))
                {
                    cdb.CommandText = "DELETE FROM dbEntry WHERE uidht=" + uidDel + " AND lidlead=" + lidDel;
                    cdb.ExecuteNonQuery();
                }
            }
            // The list is built again, so deleted entries disappear and the flags are recomputed.
            this.ShowBadEntries(null, null);
        }

        public void ClearDeadComps(object sender, EventArgs e)
        {
            // Deletes each selected competitor by the numeric id in its item value, then builds
            // the list again.
            OdbcCommand cdb = new OdbcCommand("", GetOpenCon());

            foreach (int i in this.lstErrComp.GetSelectedIndices())
            {
                long lidDel;
                if (long.TryParse(this.lstErrComp.Items[i].Value, out lidDel))
                {
                    cdb.CommandText = "DELETE FROM dbComp WHERE lidno=" + lidDel;
                    cdb.ExecuteNonQuery();
                }
            }
            this.ShowDeadComps(null, null);
        }
        private void ClearCalc()
        {
            // Drops every scratch column that the points handlers add, with one DESCRIBE per
            // column: DESCRIBE with a column name returns a row only when the column exists. The
            // reader is closed before ALTER TABLE runs on the same command. Running this first
            // lets the later ADD COLUMN statements succeed on a rerun.
            OdbcCommand cdb = new OdbcCommand("DESCRIBE dbcomp pointsum", GetOpenCon());
            OdbcDataReader dr = cdb.ExecuteReader();
            if (dr.HasRows)
            {
                cdb.CommandText = "ALTER TABLE dbcomp DROP COLUMN pointsum";
                dr.Close();
                cdb.ExecuteNonQuery();
            }
            else
            {
                dr.Close();
            }
            cdb.CommandText = "DESCRIBE dbcomp DSSum";
            dr = cdb.ExecuteReader();
            if (dr.HasRows)
            {
                cdb.CommandText = "ALTER TABLE dbcomp DROP COLUMN DSSum";
                dr.Close();
                cdb.ExecuteNonQuery();
            }
            else
            {
                dr.Close();
            }
            cdb.CommandText = "DESCRIBE dbcomp DSbon";
            dr = cdb.ExecuteReader();
            if (dr.HasRows)
            {
                cdb.CommandText = "ALTER TABLE dbcomp DROP COLUMN DSbon";
                dr.Close();
                cdb.ExecuteNonQuery();
            }
            else
            {
                dr.Close();
            }
            cdb.CommandText = "DESCRIBE dbcomp Entbon";
            dr = cdb.ExecuteReader();
            if (dr.HasRows)
            {
                cdb.CommandText = "ALTER TABLE dbcomp DROP COLUMN Entbon";
                dr.Close();
                cdb.ExecuteNonQuery();
            }
            else
            {
                dr.Close();
            }
            cdb.CommandText = "DESCRIBE dbcomp DSSex";
            dr = cdb.ExecuteReader();
            if (dr.HasRows)
            {
                cdb.CommandText = "ALTER TABLE dbcomp DROP COLUMN DSSex";
                dr.Close();
                cdb.ExecuteNonQuery();
            }
            else
            {
                dr.Close();
            }
            cdb.CommandText = "DESCRIBE dbentry fUnc";
            dr = cdb.ExecuteReader();
            if (dr.HasRows)
            {
                cdb.CommandText = "ALTER TABLE dbentry DROP COLUMN fUnc";
                dr.Close();
                cdb.ExecuteNonQuery();
            }
            else
            {
                dr.Close();
            }
            cdb.CommandText = "DESCRIBE dbentry cDnc";
            dr = cdb.ExecuteReader();
            if (dr.HasRows)
            {
                cdb.CommandText = "ALTER TABLE dbentry DROP COLUMN cDnc";
                dr.Close();
                cdb.ExecuteNonQuery();
            }
            else
            {
                dr.Close();
            }
            cdb.CommandText = "DESCRIBE dbentry iGrp";
            dr = cdb.ExecuteReader();
            if (dr.HasRows)
            {
                cdb.CommandText = "ALTER TABLE dbentry DROP COLUMN iGrp";
                dr.Close();
                cdb.ExecuteNonQuery();
            }
            else
            {
                dr.Close();
            }
            cdb.CommandText = "DESCRIBE dbentry iRnd";
            dr = cdb.ExecuteReader();
            if (dr.HasRows)
            {
                cdb.CommandText = "ALTER TABLE dbentry DROP COLUMN iRnd";
                dr.Close();
                cdb.ExecuteNonQuery();
            }
            else
            {
                dr.Close();
            }
            cdb.CommandText = "DESCRIBE dbentry DSpt";
            dr = cdb.ExecuteReader();
            if (dr.HasRows)
            {
                cdb.CommandText = "ALTER TABLE dbentry DROP COLUMN DSpt";
                dr.Close();
                cdb.ExecuteNonQuery();
            }
            else
            {
                dr.Close();
            }
            cdb.CommandText = "DESCRIBE dbentry iBase";
            dr = cdb.ExecuteReader();
            if (dr.HasRows)
            {
                cdb.CommandText = "ALTER TABLE dbentry DROP COLUMN iBase";
                dr.Close();
                cdb.ExecuteNonQuery();
            }
            else
            {
                dr.Close();
            }
        }

        /// <summary>
        /// Computes a points total per competitor into dbcomp.PointSum, from final placings and
        /// round entries, using the points table in dbtoptbl.
        /// </summary>
        protected void btnCalcTop(object sender, EventArgs e)
        {
            // Drops scratch columns from earlier runs, PointSum included.
            ClearCalc();

            // determine search criteria
            string szPts = "";
            string szOnline = "";
            // Each checked box adds one or two division patterns, compared below with the top
            // three bits of the division byte. Example: chkPtP and chkPtSS give '0x20,0xA0,0xB0'
            // once the trailing comma is cut. With none checked the handler stops.
            if (chkPtP.Checked)
            {
                szPts += "0x20,";
            }
            if (chkPtA.Checked)
            {
                szPts += "0x40,";
            }
            if (chkPtPA.Checked)
            {
                szPts += "0x80,";
            }
            if (chkPtSS.Checked)
            {
                szPts += "0xA0,0xB0,";
            }
            if (chkOnline.Checked)
            {
                szOnline = " AND fWeb=1 ";
            }
            if (szPts.Length == 0)
            {
                return;
            }
            szPts = szPts.Substring(0, szPts.Length - 1);
            // TopLbl carries the chosen skill text, and the style text when one is chosen, back to
            // the page.
            TopLbl.Value = this.lstPtSkl.SelectedItem.Text;
            if (lstPtSty.SelectedIndex > 0)
            {
                TopLbl.Value += lstPtSty.SelectedItem.Text;
            }
            OdbcCommand cdb = new OdbcCommand("", GetOpenCon());
            OdbcDataReader dr;
            OdbcCommand cdb2 = new OdbcCommand("", GetOpenCon());
            // Rows of dbtoptbl in xkey order become rgPlc[0..5]: columns 0-7 hold points for
            // places 1-8, 8 a no-contest value, 9 per-entry and 10 per-round points. The row index
            // is the number of dances minus one, capped at 4, and row 5 is used for the 0x4000
            // bit, so the table needs six rows.
            cdb.CommandText = "SELECT p1,p2,p3,p4,p5,p6,p7,p8,NC,PE,PR FROM dbtoptbl ORDER BY xkey";
            dr = cdb.ExecuteReader();
            int idx = 0;
            int[][] rgPlc = new int[6][];
            while (dr.Read() && idx < 6)        // only uses the first 6 lines
            {
                rgPlc[idx] = new int[11];
                for (int i = 0; i < 11; i++)
                {
                    rgPlc[idx][i] = (int)dr.GetInt64(i);
                }
                dr.GetInt64(9);                 // Per entry bonus point
                dr.GetInt64(10);                // per repechage bonus point
                idx++;
            }
            dr.Close();
            // Adds PointSum; if that fails, for example because the column already exists, the
            // catch zeroes it instead.
            cdb.CommandText = "ALTER TABLE dbcomp ADD COLUMN PointSum INTEGER UNSIGNED NOT NULL DEFAULT 0 AFTER `dstamp`";
            try
            {
                cdb.ExecuteNonQuery();
            }
            catch
            {
                cdb.CommandText = "UPDATE dbcomp SET PointSum=0";           // clear when present
                cdb.ExecuteNonQuery();
            }
            // Counts entries per heat (uidht above 131071, which is 0x1FFFF) and stores them in
            // dbheat.wccouples; the scoring reads that count to find one-couple heats.
            cdb.CommandText = "CREATE TEMPORARY TABLE cnttbl (`hid` BIGINT(20) UNSIGNED NOT NULL DEFAULT 0,`cnt` INTEGER UNSIGNED NOT NULL DEFAULT 0,PRIMARY KEY(`hid`))";
            cdb.ExecuteNonQuery();
            cdb.CommandText = "INSERT INTO cnttbl (hid,cnt) SELECT distinct uidht, count(uidht) from dbentry where uidht>131071 group by uidht";
            cdb.ExecuteNonQuery();
            cdb.CommandText = "UPDATE dbheat, cnttbl set wccouples=cnt where hid=uidheat";
            cdb.ExecuteNonQuery();
            //////////////// setup dance, level and IPlace match criteria and loop on competitors
            string tSt = this.lstPtSty.SelectedValue;
            // lstPtSkl values are SQL fragments appended right after 'uidheat' and 'uidBase', so
            // each supplies its own comparison. lstPtSty values are compared with bits 4-6 of the
            // style byte. An empty value means no filter.
            string tSk = this.lstPtSkl.SelectedValue;

            string szSel = "SELECT length(szdances), iplace, uidheat, uidBase, wccouples ";
            szSel += "FROM dbentry , dbheat ";
            szSel += "WHERE uidheat=uidht " + szOnline;
            szSel += "AND ( ((uidheat>>24)&0xE0) IN (" + szPts + ") OR ((uidBase>>24)&0xE0) IN (" + szPts + ") ) ";


            szSubTitle = "";
            if (tSk.Length > 0)
            {
                szSel += " AND ((uidbase=0 AND uidheat" + tSk + ") OR uidBase" + tSk + " ) ";
                szSubTitle += this.lstPtSkl.SelectedItem.ToString() + " ";
            }
            if (tSt.Length > 0)
            {
                szSel += " AND ((uidbase=0 AND uidheat&0x70=" + tSt + ") OR uidBase&0x70=" + tSt + " ) ";
                szSubTitle += this.lstPtSty.SelectedItem.ToString();
                tSt = " AND (uidht&0x70)=" + tSt + "";
            }

            // Only final-round placings 1 to 8 score in this query.
            szSel += "AND iplace>0 AND iplace<9 AND iRound=0 ";

            // One pass per competitor; every matching heat they lead or follow in is scored.
            cdb.CommandText = "SELECT lidNo FROM  dbcomp ";
            dr = cdb.ExecuteReader();
            while (dr.Read())
            {
                long lNo = dr.GetInt64(0);
                cdb2.CommandText = szSel + "AND (lidfollow=" + lNo + " OR lidlead=" + lNo + ") ";
                long pts = 0;
                OdbcDataReader dr2 = cdb2.ExecuteReader();
                while (dr2.Read())
                {
                    // The dance count minus one picks the table row, clamped to 0-4. Example: a
                    // three-letter dance string uses row 2, and a single letter row 0.
                    long cDnc = dr2.GetInt64(0) - 1;
                    if (cDnc > 4)
                    {
                        cDnc = 4;
                    }
                    if (cDnc < 0)
                    {
                        cDnc = 0;
                    }
                    long uid = dr2.GetInt64(2);
                    if (uid < 0xFFFFFF)
                    {
                        uid = dr2.GetInt64(3);
                    }
                    if ((uid & 0x4000) != 0)
                    {
                        cDnc = 5;                           // Level 4 upgraded to worlds points
                    }

                    // A heat with one couple scores the no-contest value when that value is
                    // positive; otherwise the place column is used (iplace 1-8 maps to 0-7). Every
                    // scored heat also adds the per-entry points. Example: row 2, place 2 in a
                    // four-couple heat adds rgPlc[2][1] + rgPlc[2][9].
                    if (dr2.GetInt64(4) == 1 && rgPlc[cDnc][8] > 0)
                    {
                        // check to see if it is a NC entry
                        pts += rgPlc[cDnc][8];
                    }
                    else
                    {
                        pts += rgPlc[cDnc][dr2.GetInt64(1) - 1];
                    }
                    pts += rgPlc[cDnc][9];// entry
                }
                dr2.Close();

                //////////////////// now handle repechage
                cdb2.CommandText = "SELECT length(szDances) FROM dbentry, dbheat WHERE uidht=uidheat " + szOnline + " and iRound>0 and (lidfollow=" + lNo + " OR lidlead=" + lNo + ")";
                // Every entry in a heat with iRound above 0 adds the per-round points of its
                // dance-count row; only the online filter applies to this query.
                dr2 = cdb2.ExecuteReader();
                while (dr2.Read())
                {
                    long cDnc = dr2.GetInt64(0) - 1;
                    if (cDnc > 4)
                    {
                        cDnc = 4;
                    }
                    if (cDnc < 0)
                    {
                        cDnc = 0;
                    }
                    pts += rgPlc[cDnc][10];// repechage/round is extra
                }
                dr2.Close();

                // The competitor's total replaces PointSum.
                cdb2.CommandText = "UPDATE dbcomp SET PointSum=" + pts + " WHERE lidno=" + lNo;
                cdb2.ExecuteNonQuery();
            }
            dr.Close();
        }

        /// <summary>
        /// Computes series points per entry and per competitor, writes them as tab-separated text
        /// files to a folder under c:\Temp, zips that folder into the site's reports folder and
        /// returns the zip name in JrInfo. The scratch columns are added here and dropped by
        /// ClearCalc at both ends.
        /// </summary>
        protected void btnDSSeries(object sender, EventArgs e)
        {
            ClearCalc();

            string evS = Global.szEvt();

            OdbcCommand cdb = new OdbcCommand("DESCRIBE dbcomp DSSum", GetOpenCon());
            OdbcDataReader dr;

            // JrInfo brings in the junior option: 2 halves the points of entries whose iBase has
            // bit 21 set, 0 zeroes them, and any other value leaves them. It is reset straight
            // away so the same field can carry the zip name out. A non-numeric value makes
            // int.Parse throw before any column is added.
            int idxInv = int.Parse(JrInfo.Value);
            JrInfo.Value = "0";
            int cnt = 0;
            // These ADD COLUMN statements fail when a column exists, which ClearCalc above rules
            // out.
            cdb.CommandText = "ALTER TABLE dbentry ADD COLUMN DSpt FLOAT NOT NULL DEFAULT 0 ";
            cdb.ExecuteNonQuery();
            cdb.CommandText = "ALTER TABLE dbentry ADD COLUMN fUnc INTEGER UNSIGNED NOT NULL DEFAULT 0";
            cdb.ExecuteNonQuery();
            cdb.CommandText = "ALTER TABLE dbentry ADD COLUMN cDnc INTEGER UNSIGNED NOT NULL DEFAULT 0";
            cdb.ExecuteNonQuery();
            cdb.CommandText = "ALTER TABLE dbentry ADD COLUMN iRnd INTEGER UNSIGNED NOT NULL DEFAULT 0";
            cdb.ExecuteNonQuery();
            cdb.CommandText = "ALTER TABLE dbentry ADD COLUMN iBase INTEGER UNSIGNED NOT NULL DEFAULT 0";
            cdb.ExecuteNonQuery();

            string skl = "";
            if (this.lstPtSkl.SelectedValue != "")
            {
                skl = "_" + this.lstPtSkl.SelectedItem.Text;
            }
            // Have to figure out whether there is a particular division or level of ranked event we want to summarize
            cdb.CommandText = "UPDATE dbentry, dbheat  SET iBase=uidHeat, iRnd=iRound  WHERE uidht=uidheat ";
            // iBase becomes the heat itself, or its base heat when it has one; iRnd copies the
            // round and cDnc the number of dance letters.
            cdb.ExecuteNonQuery();
            cdb.CommandText = "UPDATE dbentry, dbheat  SET iBase=uidBase  WHERE uidht=uidheat AND uidBase!=0";
            cdb.ExecuteNonQuery();
            cdb.CommandText = "UPDATE dbentry, dbheat  SET cDnc=length(szdances) WHERE uidht=uidheat ";
            cdb.ExecuteNonQuery();
            // Entries whose base has any of the style bits 0x8E count as a single dance.
            cdb.CommandText = "UPDATE dbentry SET cDnc=1 where iBase>" + 0xFFFFFF + " AND iBase&" + (0x8E) + "!=0 ";
            cdb.ExecuteNonQuery();

            cdb.CommandText = "DROP TEMPORARY TABLE IF EXISTS cnttbl";
            cdb.ExecuteNonQuery();
            cdb.CommandText = "CREATE TEMPORARY TABLE cnttbl (`hid` BIGINT(20) UNSIGNED NOT NULL DEFAULT 0,`cnt` INTEGER UNSIGNED NOT NULL DEFAULT 0)";
            cdb.ExecuteNonQuery();
            cdb.CommandText = "INSERT INTO cnttbl (hid,cnt) SELECT distinct uidht, count(uidht) from dbentry where uidht>" + 0xFFFFFF + " group by uidht";
            cdb.ExecuteNonQuery();

            // Remove the single entries
            cdb.CommandText = "DELETE FROM cnttbl WHERE cnt>1";
            // cnttbl counts entries per heat. Deleting counts above 1 leaves heats with one entry,
            // whose entries get fUnc=1.
            cdb.ExecuteNonQuery();
            cdb.CommandText = "UPDATE  dbentry, cnttbl SET fUnc=1 WHERE hid=uidht";
            cdb.ExecuteNonQuery();
            // cDnc is then normalised: 0 gets no points, a two-dance non-solo heat (style below
            // 0x80) becomes 1, and anything above 1 becomes 2, leaving two scoring classes.
            cdb.CommandText = "UPDATE dbentry SET fUnc=0,iRnd=0 where cDnc=0";
            cdb.ExecuteNonQuery();
            cdb.CommandText = "UPDATE dbentry SET cDnc=1 WHERE cDnc=2 AND ((uidht&0xFF)<0x80)";
            cdb.ExecuteNonQuery();
            cdb.CommandText = "UPDATE dbentry SET cDnc=2 WHERE cDnc>1";
            cdb.ExecuteNonQuery();
            // Class 1 scores 9 minus the place, plus 4 when the entry's heat is not its own base.
            // Class 2 uses 20, 15, 10, 8, 6, 4, 2, 1 for places 1-8, plus 5 off-base. Uncontested
            // entries are then halved. Example: class 2, first place, off-base and alone in its
            // heat gives (20+5)/2 = 12.5, which the FLOAT column keeps.
            cdb.CommandText = "UPDATE dbentry SET DSpt=(9-iPlace) WHERE cDnc=1 AND iRnd=0 AND iPlace>0 and iPlace<9";  // for 1 two-step 
            cdb.ExecuteNonQuery();
            cdb.CommandText = "UPDATE dbentry SET DSpt=DSpt+4 WHERE cDnc=1 AND uidht!=iBase";   // bonus points if not the base of a group
            cdb.ExecuteNonQuery();
            cdb.CommandText = "UPDATE dbentry SET DSpt=20 WHERE cDnc=2 AND iRnd=0 AND iPlace=1";    // for 3 to 5 step base heat score is 20
            cdb.ExecuteNonQuery();
            cdb.CommandText = "UPDATE dbentry SET DSpt=15 WHERE cDnc=2 AND iRnd=0 AND iPlace=2";
            cdb.ExecuteNonQuery();
            cdb.CommandText = "UPDATE dbentry SET DSpt=10 WHERE cDnc=2 AND iRnd=0 AND iPlace=3";
            cdb.ExecuteNonQuery();
            cdb.CommandText = "UPDATE dbentry SET DSpt=8 WHERE cDnc=2 AND iRnd=0 AND iPlace=4";
            cdb.ExecuteNonQuery();
            cdb.CommandText = "UPDATE dbentry SET DSpt=6 WHERE cDnc=2 AND iRnd=0 AND iPlace=5";
            cdb.ExecuteNonQuery();
            cdb.CommandText = "UPDATE dbentry SET DSpt=4 WHERE cDnc=2 AND iRnd=0 AND iPlace=6";
            cdb.ExecuteNonQuery();
            cdb.CommandText = "UPDATE dbentry SET DSpt=2 WHERE cDnc=2 AND iRnd=0 AND iPlace=7";
            cdb.ExecuteNonQuery();
            cdb.CommandText = "UPDATE dbentry SET DSpt=1 WHERE cDnc=2 AND iRnd=0 AND iPlace=8";
            cdb.ExecuteNonQuery();
            cdb.CommandText = "UPDATE dbentry SET DSpt=DSpt+5 WHERE cDnc=2 AND uidht!=iBase";
            cdb.ExecuteNonQuery();
            cdb.CommandText = "UPDATE dbentry SET DSpt=DSpt/2 WHERE fUnc=1";                // Forgone conclusion deadens DSpts
            cdb.ExecuteNonQuery();
            // 10D score
            cdb.CommandText = "UPDATE dbentry SET DSpt=30 WHERE iBase>>24=0x84 AND iRnd=0 AND iPlace=1";
            cdb.ExecuteNonQuery();
            cdb.CommandText = "UPDATE dbentry SET DSpt=20 WHERE iBase>>24=0x84 AND iRnd=0 AND iPlace=2";
            cdb.ExecuteNonQuery();
            cdb.CommandText = "UPDATE dbentry SET DSpt=15 WHERE iBase>>24=0x84 AND iRnd=0 AND iPlace=3";
            cdb.ExecuteNonQuery();
            cdb.CommandText = "UPDATE dbentry SET DSpt=10 WHERE iBase>>24=0x84 AND iRnd=0 AND iPlace=4";
            cdb.ExecuteNonQuery();
            cdb.CommandText = "UPDATE dbentry SET DSpt=8 WHERE iBase>>24=0x84 AND iRnd=0 AND iPlace=5";
            cdb.ExecuteNonQuery();
            cdb.CommandText = "UPDATE dbentry SET DSpt=6 WHERE iBase>>24=0x84 AND iRnd=0 AND iPlace=6";
            cdb.ExecuteNonQuery();
            cdb.CommandText = "UPDATE dbentry SET DSpt=4 WHERE iBase>>24=0x84 AND iRnd=0 AND iPlace=7";
            cdb.ExecuteNonQuery();
            cdb.CommandText = "UPDATE dbentry SET DSpt=4 WHERE iBase>>24=0x84 AND iRnd=0 AND iPlace=8";
            cdb.ExecuteNonQuery();
            cdb.CommandText = "UPDATE dbentry SET DSpt=DSpt+6 WHERE iBase>>24=0x84 AND uidht!=iBase";
            cdb.ExecuteNonQuery();

            // Solo entries (style above 0x80) with a division byte score a flat 1, overriding
            // every value set above.
            cdb.CommandText = "UPDATE dbentry SET DSpt=1 WHERE uidht>" + 0xFFFFFF + " AND uidht&0xFF>0x80";   //points for solos
            cdb.ExecuteNonQuery();

            // Adjust for Jr categories
            if (idxInv == 2)
            {
                // Only one of these texts is set. With any other option the command text still
                // holds the solo statement, and the shared ExecuteNonQuery after the branch
                // repeats it, leaving the values as they were.
                cdb.CommandText = "UPDATE dbentry SET DSpt=DSpt/2 WHERE iBase&" + (1 << 21) + " !=0";
            }
            else if (idxInv == 0)
            {
                cdb.CommandText = "UPDATE dbentry SET DSpt=0 WHERE iBase&" + (1 << 21) + " !=0";
            }
            // else count both divisions as is - so don't modify
            cdb.ExecuteNonQuery();
            // Entries with fCheckin bit 16 set, and entries whose base has a top nibble of 2,
            // score nothing.
            cdb.CommandText = "UPDATE dbentry SET DSpt=0 WHERE fCheckin&" + 16 + "!=0 ";// Excluded a heat  semi-finals points based on final round
            cdb.ExecuteNonQuery();
            // Purge out 2 step or other entires which were included by first half of criteria
            cdb.CommandText = "UPDATE dbentry SET DSpt=0 WHERE iBase&0xF0000000=0x20000000";
            cdb.ExecuteNonQuery();

            // Per-competitor totals: DSSum for entry points, EntBon for the entry-count bonus,
            // DSbon for the multi-dance bonus, and DSSex, set to 1 for anyone who follows in at
            // least one entry.
            cdb.CommandText = "ALTER TABLE dbcomp ADD COLUMN DSSum FLOAT NOT NULL DEFAULT 0 ";
            cdb.ExecuteNonQuery();
            cdb.CommandText = "ALTER TABLE dbcomp ADD COLUMN EntBon INTEGER UNSIGNED NOT NULL DEFAULT 0 ";
            cdb.ExecuteNonQuery();
            cdb.CommandText = "ALTER TABLE dbcomp ADD COLUMN DSbon INTEGER UNSIGNED NOT NULL DEFAULT 0 ";
            cdb.ExecuteNonQuery();
            cdb.CommandText = "ALTER TABLE dbcomp ADD COLUMN DSSex INTEGER UNSIGNED NOT NULL DEFAULT 0 ";
            cdb.ExecuteNonQuery();

            cdb.CommandText = "UPDATE dbcomp, dbentry SET DSSex=1 WHERE lidNo=lidfollow";
            cdb.ExecuteNonQuery();
            cdb.CommandText = "DELETE FROM cnttbl ";
            cdb.ExecuteNonQuery();
            cdb.CommandText = "INSERT INTO cnttbl (hid,cnt) SELECT lidNo, count(lidlead) FROM dbcomp, dbentry WHERE lidNo=lidlead AND uidht>" + 0xFFFFFF + " GROUP by lidno ";
            cdb.ExecuteNonQuery();
            cdb.CommandText = "INSERT INTO cnttbl (hid,cnt) SELECT lidNo, count(lidfollow) FROM dbcomp, dbentry WHERE lidNo=lidfollow AND uidht>" + 0xFFFFFF + "  GROUP by lidno ";
            cdb.ExecuteNonQuery();
            // now sum scores for each competitor
            cdb.CommandText = "SELECT lidno, chtype FROM dbcomp ";
            dr = cdb.ExecuteReader();
            OdbcCommand cdb2 = new OdbcCommand("", GetOpenCon());
            OdbcDataReader dr2;
            while (dr.Read())
            {
                int id = (int)dr.GetInt64(0);
                string t = dr.GetString(1);
                // The server builds the UPDATE text itself. When the competitor has no counted
                // entries, sum() is NULL, the whole concat is NULL, and no update runs. The reader
                // is closed before the generated statement runs on the same command.
                cdb2.CommandText = "SELECT cast(concat('UPDATE dbcomp SET DSSum=',sum(DSpt),' WHERE lidNo=" + id + "') as char) FROM dbentry WHERE cDnc>0 AND (lidlead=" + id + " OR lidfollow=" + id + ")";
                dr2 = cdb2.ExecuteReader();
                if (dr2.Read() && !dr2.IsDBNull(0))
                {
                    string u = dr2.GetString(0);
                    dr2.Close();
                    cdb2.CommandText = u;
                    cdb2.ExecuteNonQuery();
                }
                else
                {
                    dr2.Close();
                }
                /////////////////////
                if (t.CompareTo("A") == 0)        // for students count may not have 1 for each - count heats 50 per heat
                {
                    // Amateurs: the number of base-heat entries that are not excluded, capped at
                    // 50, rounded down to a multiple of 10 and multiplied by 10. Example: 37 gives
                    // 300, 64 gives 500, 9 gives 0. The '0' prefix lets an empty result parse as
                    // 0.
                    cdb2.CommandText = "SELECT count(*) FROM dbentry WHERE fCheckin&" + 16 + "=0 AND uidht=iBase AND cDnc>0 AND (lidlead=" + id + " OR lidfollow=" + id + ")";
                    int iEh = int.Parse("0" + cdb2.ExecuteScalar().ToString());
                    if (iEh > 50)
                    {
                        iEh = 50;
                    }
                    iEh -= iEh % 10;
                    iEh *= 10;
                    cdb2.CommandText = "UPDATE dbcomp SET EntBon=" + iEh + " WHERE lidNo=" + id;
                    cdb2.ExecuteNonQuery();
                    /////// Handle 10D another heat = two claims
                    iEh = 0;
                    // Each entry in a 0x84 base division adds 50 to DSbon; with none, DSbon keeps
                    // its default of 0.
                    cdb2.CommandText = "SELECT count(*) FROM dbentry WHERE fCheckin&" + 16 + "=0 AND iBase>>24=0x84 AND (lidlead=" + id + " OR lidfollow=" + id + ")";
                    iEh += 50 * int.Parse("0" + cdb2.ExecuteScalar().ToString());
                    if (iEh > 0)
                    {
                        cdb2.CommandText = "UPDATE dbcomp SET DSBon=" + iEh + " WHERE lidNo=" + id;
                        cdb2.ExecuteNonQuery();
                    }
                }
                else
                {
                    // Others: the same cap and rounding is applied per partner, the results are
                    // summed, then multiplied by 10. Example: 23 entries with one partner and 15
                    // with another give 20 + 10 = 30, then 300.
                    int iEh = 0;
                    cdb2.CommandText = "SELECT lidfollow, count(uidht) FROM dbentry WHERE fCheckin&" + 16 + "=0 AND uidht=iBase AND cDnc>0 AND lidlead=" + id + " group by lidfollow";
                    dr2 = cdb2.ExecuteReader();
                    while (dr2.Read())                                              // others compete under two accounts
                    {
                        int cntPart = (int)dr2.GetInt64(1);
                        if (cntPart > 50)
                        {
                            cntPart = 50;
                        }
                        cntPart -= cntPart % 10;
                        iEh += cntPart;
                    }
                    dr2.Close();
                    cdb2.CommandText = "SELECT lidlead, count(uidht) FROM dbentry WHERE fCheckin&" + 16 + "=0 AND uidht=iBase and lidfollow=" + id + " group by lidlead";
                    dr2 = cdb2.ExecuteReader();
                    while (dr2.Read())
                    {
                        int cntPart = (int)dr2.GetInt64(1);
                        if (cntPart > 50)
                        {
                            cntPart = 50;
                        }
                        cntPart -= cntPart % 10;
                        iEh += cntPart;
                    }
                    dr2.Close();
                    iEh *= 10;
                    if (iEh > 0)
                    {
                        cdb2.CommandText = "UPDATE dbcomp SET EntBon=" + iEh + " WHERE lidNo=" + id;
                        cdb2.ExecuteNonQuery();
                    }
                    /////// Handle 10D another heat = two claims
                    iEh = 0;
                    cdb2.CommandText = "SELECT count(*) FROM dbentry WHERE fCheckin&" + 16 + "=0 AND iBase>>24=0x84 and lidfollow=" + id;
                    iEh += 50 * int.Parse("0" + cdb2.ExecuteScalar().ToString());
                    cdb2.CommandText = "SELECT count(*) FROM dbentry WHERE fCheckin&" + 16 + "=0 AND iBase>>24=0x84 and lidlead=" + id;
                    iEh += 50 * int.Parse("0" + cdb2.ExecuteScalar().ToString());
                    if (iEh > 0)
                    {
                        cdb2.CommandText = "UPDATE dbcomp SET DSBon=" + iEh + " WHERE lidNo=" + id;
                        cdb2.ExecuteNonQuery();
                    }
                }
            }
            dr.Close();
            // cDnc 3 marks entries whose base passes the 0x4A000000 mask test; the couple totals
            // below read only those.
            cdb.CommandText = "UPDATE dbentry SET cDnc=3 WHERE (iBase&0x4A000000)<0x42000000";
            cdb.ExecuteNonQuery();
            ////////////////////////////////////////////////////////////////////////// 
            // Build competitive results lists
            string tempLink = evS + System.DateTime.Now.Year;
            // Output folder c:\Temp\<event><year>; file names start with the upper-cased
            // '<folder>\<event><year>_SCORES_', and the same base name with .zip becomes the
            // archive.
            string szF = tempLink;
            string szFName = "c:\\Temp\\" + tempLink;
            StreamWriter fhA = null;
            if (!Directory.Exists(szFName))
            {
                Directory.CreateDirectory(szFName);
            }
            szFName += "\\";
            tempLink = szFName + tempLink + "_SCORES_";
            tempLink = tempLink.ToUpper();

            // Entries in 0x84 base divisions that placed or scored, ordered by style and then age,
            // so each base heat's rows come together; a new file starts whenever iBase changes.
            cdb.CommandText = "SELECT cast(concat(hm.szlast,'\t',hm.szfirst,'\t') as char),cast(concat(hr.szlast,'\t',hr.szfirst,'\t') as char), cast(concat(hm.szcity,'\t',hm.szstate,'\t',DSpt) as char), iBase, hm.chtype, hex(iBase) ";
            cdb.CommandText += "FROM dbentry as ev, dbcomp as hm, dbcomp as hr ";
            cdb.CommandText += "WHERE hm.lidno=lidlead and hr.lidno=lidfollow AND ibase>>24=0x84  AND ((iplace+DSpt) >0)";
            cdb.CommandText += "ORDER BY iBase&0xFF, iBase&0xFF0000, iRnd, iplace";
            dr = cdb.ExecuteReader();
            ulong last_iBase = 0;
            while (dr.Read())
            {
                // iBase is read as a decimal and cast to ulong, then compared with the previous
                // row's value to decide when to switch files.
                ulong cur_iBase = (ulong)dr.GetDecimal(3);
                if (cur_iBase != last_iBase)
                {
                    if (fhA != null)
                    {
                        fhA.Close();
                    }
                    last_iBase = cur_iBase;
                    string age = "";
                    // Bits 3-6 of the style byte choose the file's style tag: 0x10 sta, 0x20 lat,
                    // 0x30 smo, 0x40 rhy; any other value leaves it empty. The age part comes from
                    // Global.GetAge on the hex of iBase.
                    switch (cur_iBase & 0x78)
                    {
                        case 0x10:
                            age = "sta";
                            break;

                        case 0x20:
                            age = "lat";
                            break;

                        case 0x30:
                            age = "smo";
                            break;

                        case 0x40:
                            age = "rhy";
                            break;
                    }
                    age += "_" + Global.GetAge(dr.GetString(5)).ToLower();
                    fhA = new StreamWriter(tempLink + "team_" + age + ".txt", false, System.Text.Encoding.ASCII);
                }
                // A professional lead is written after the follower; otherwise the lead comes
                // first. Every line ends with a tab and 0.
                if (dr.GetString(4) == "P")
                {
                    fhA.WriteLine(dr.GetString(1) + dr.GetString(0) + dr.GetString(2) + "\t0");
                }
                else
                {
                    fhA.WriteLine(dr.GetString(0) + dr.GetString(1) + dr.GetString(2) + "\t0");
                }
            }
            dr.Close();
            if (fhA != null)
            {
                fhA.Close();
            }

            // 10 Dance style reporting
            string ss = "sta";
            // One file per style: d from 0 to 3 gives (d+1)<<4, that is 0x10 to 0x40, the same
            // tags as above. Gentlemen are amateur leads outside the 0x84 divisions.
            for (int d = 0; d < 4; d++)
            {
                switch (d)
                {
                    case 0:
                        ss = "sta";
                        break;
                    case 1:
                        ss = "lat";
                        break;
                    case 2:
                        ss = "smo";
                        break;
                    case 3:
                        ss = "rhy";
                        break;
                }
                fhA = new StreamWriter(tempLink + "multi_dance_" + ss + ".txt", false, System.Text.Encoding.ASCII);
                fhA.WriteLine("Gentleman\tCity\tState\tPoints");
                cdb.CommandText = "SELECT cast(concat(szlast,'\t',szfirst,'\t', szcity,'\t',szstate,'\t') as char), sum(DSPt) as sumt, chType ";
                cdb.CommandText += "FROM dbentry, dbcomp ";
                cdb.CommandText += "WHERE lidno=lidlead AND chType='A' AND ibase>>24!=0x84 AND ((iplace+DSpt) >0) AND ibase&0x78=" + ((d + 1) << 4) + " AND ibase&0xB0000000=0x80000000 ";
                cdb.CommandText += "GROUP BY lidno ORDER BY sumt desc ";
                dr = cdb.ExecuteReader();
                while (dr.Read())
                {
                    fhA.WriteLine(dr.GetString(0) + dr.GetValue(1).ToString() + "\t0");
                }
                dr.Close();
                fhA.WriteLine("Lady\tCity\tState\tPoints");
                // The lady list reuses the query with lidlead replaced by lidfollow, which works
                // because lidlead appears only in the join condition.
                cdb.CommandText = cdb.CommandText.Replace("lidlead", "lidfollow");
                dr = cdb.ExecuteReader();
                while (dr.Read())
                {
                    fhA.WriteLine(dr.GetString(0) + dr.GetValue(1).ToString() + "\t0");
                }
                dr.Close();
                fhA.Close();
            }
            // Bonus list for professionals; rows are ordered by DSSex, so the 'Lady' heading is
            // written once, before the first row with DSSex 1.
            fhA = new StreamWriter(tempLink + "dss_bonus_teach.txt", false, System.Text.Encoding.ASCII);
            fhA.WriteLine("Gentleman\tCity\tState\tPoints");
            cdb.CommandText = "SELECT cast(concat(szlast,'\t',szfirst,'\t',szcity,'\t',szstate,'\t',DSbon,'\t0') as char), DSSex FROM dbcomp WHERE DSbon>0 AND chtype='P' order by DSSex, DSbon desc";
            dr = cdb.ExecuteReader();
            cnt = 0;
            while (dr.Read())
            {
                if (dr.GetInt64(1) > cnt)
                {
                    fhA.WriteLine("Lady\tCity\tState\tPoints");
                    cnt++;
                }
                fhA.WriteLine(dr.GetString(0));
            }
            dr.Close();
            fhA.Close();
            fhA = new StreamWriter(tempLink + "dss_bonus_stud.txt", false, System.Text.Encoding.ASCII);
            fhA.WriteLine("Gentleman\tCity\tState\tPoints");
            cdb.CommandText = "SELECT cast(concat(szlast,'\t',szfirst,'\t',szcity,'\t',szstate,'\t', DSbon,'\t0') as char), DSSex FROM dbcomp WHERE DSbon>0 AND chtype='A' order by DSSex, DSbon desc";
            dr = cdb.ExecuteReader();
            cnt = 0;
            while (dr.Read())
            {
                if (dr.GetInt64(1) > cnt)
                {
                    fhA.WriteLine("Lady\tCity\tState\tPoints");
                    cnt++;
                }
                fhA.WriteLine(dr.GetString(0));
            }
            dr.Close();
            fhA.Close();
            // teach.txt holds DSSum and EntBon for professionals, ordered within each sex by DSSum
            // plus DSbon.
            fhA = new StreamWriter(tempLink + "teach.txt", false, System.Text.Encoding.ASCII);
            fhA.WriteLine("Gentleman\tCity\tState\tPoints");
            cdb.CommandText = "SELECT cast(concat(szlast,'\t',szfirst,'\t',szcity,'\t',szstate,'\t',DSSum,'\t',Entbon,'\t0') as char), DSSex FROM dbcomp WHERE (DSSum+DSbon)>0 AND chtype='P' order by DSSex, (DSSum+DSbon) desc";
            dr = cdb.ExecuteReader();
            cnt = 0;
            while (dr.Read())
            {
                if (dr.GetInt64(1) > cnt)
                {
                    fhA.WriteLine("Lady\tCity\tState\tPoints");
                    cnt++;
                }
                fhA.WriteLine(dr.GetString(0));
            }
            dr.Close();
            fhA.Close();

            // build summary scores
            // build summary competition totals
            // school
            cdb.CommandText = "CREATE TEMPORARY TABLE stutbl (`szNam` VARCHAR(200) NOT NULL DEFAULT '' ,`sum` INTEGER UNSIGNED NOT NULL DEFAULT 0)";
            // studio.txt sums DSSum per school over competitors with DSSex 0; rows with an empty
            // school name are removed before writing.
            cdb.ExecuteNonQuery();
            cdb.CommandText = "INSERT INTO stutbl (sznam, sum) SELECT distinct szschool, sum(DSSum) FROM dbcomp WHERE DSsex=0 group by szschool";
            cdb.ExecuteNonQuery();
            cdb.CommandText = "DELETE FROM stutbl WHERE sznam=''";
            cdb.ExecuteNonQuery();
            cdb.CommandText = "SELECT cast(concat(sznam,'\t',sum,'\t0') as char) FROM stutbl ORDER BY sum desc";
            fhA = new StreamWriter(tempLink + "studio.txt", false, System.Text.Encoding.ASCII);
            dr = cdb.ExecuteReader();
            while (dr.Read())
            {
                fhA.WriteLine(dr.GetString(0));
            }
            dr.Close();
            fhA.Close();

            cdb.CommandText = "DELETE FROM stutbl";
            cdb.ExecuteNonQuery();
            // Couple totals for amateur couples over cDnc 3 entries: first overall, then for the
            // values 0x2800, 0x3000 and 0x3800 of bits 11-14 of iBase in the _bz, _sl and _gd
            // files. stutbl is emptied between lists.
            cdb.CommandText = "INSERT INTO stutbl (sznam,sum) SELECT distinct cast(concat(hm.szlast,'\t',hm.szfirst,'\t',hr.szlast,'\t',hr.szfirst,'\t',hm.szcity,'\t',hm.szstate,'\t') as char),sum(DSpt) FROM dbentry, dbcomp as hm, dbcomp as hr WHERE cDnc=3 AND DSpt>0 AND hm.lidNo=lidlead AND hr.lidNo=lidfollow AND hr.chType='A' and hm.chtype='A' group by lidlead, lidfollow";
            cdb.ExecuteNonQuery();
            cdb.CommandText = "SELECT sznam,sum FROM stutbl ORDER BY sum desc";
            fhA = new StreamWriter(tempLink + "stud_stud.txt", false, System.Text.Encoding.ASCII);
            dr = cdb.ExecuteReader();
            while (dr.Read())
            {
                fhA.WriteLine(dr.GetString(0) + dr.GetInt64(1) + "\t0");
            }
            dr.Close();
            fhA.Close();
            cdb.CommandText = "DELETE FROM stutbl";
            cdb.ExecuteNonQuery();
            cdb.CommandText = "INSERT INTO stutbl (sznam,sum) SELECT distinct cast(concat(hm.szlast,'\t',hm.szfirst,'\t',hr.szlast,'\t',hr.szfirst,'\t',hm.szcity,'\t',hm.szstate,'\t') as char),sum(DSpt) ";
            cdb.CommandText += "FROM dbentry, dbcomp as hm, dbcomp as hr ";
            cdb.CommandText += "WHERE cDnc=3 AND ibase&0x7800=0x2800 AND DSpt>0 AND hm.lidNo=lidlead AND hr.lidNo=lidfollow AND hr.chType='A' and hm.chtype='A' group by lidlead, lidfollow";
            cdb.ExecuteNonQuery();
            cdb.CommandText = "SELECT sznam,sum FROM stutbl ORDER BY sum desc";
            fhA = new StreamWriter(tempLink + "stud_stud_bz.txt", false, System.Text.Encoding.ASCII);
            dr = cdb.ExecuteReader();
            while (dr.Read())
            {
                fhA.WriteLine(dr.GetString(0) + dr.GetInt64(1) + "\t0");
            }
            dr.Close();
            fhA.Close();
            cdb.CommandText = "DELETE FROM stutbl";
            cdb.ExecuteNonQuery();
            cdb.CommandText = "INSERT INTO stutbl (sznam,sum) SELECT distinct cast(concat(hm.szlast,'\t',hm.szfirst,'\t',hr.szlast,'\t',hr.szfirst,'\t',hm.szcity,'\t',hm.szstate,'\t') as char),sum(DSpt) ";
            cdb.CommandText += "FROM dbentry, dbcomp as hm, dbcomp as hr ";
            cdb.CommandText += "WHERE cDnc=3 AND ibase&0x7800=0x3000 AND DSpt>0 AND hm.lidNo=lidlead AND hr.lidNo=lidfollow AND hr.chType='A' and hm.chtype='A' group by lidlead, lidfollow";
            cdb.ExecuteNonQuery();
            cdb.CommandText = "SELECT sznam,sum FROM stutbl ORDER BY sum desc";
            fhA = new StreamWriter(tempLink + "stud_stud_sl.txt", false, System.Text.Encoding.ASCII);
            dr = cdb.ExecuteReader();
            while (dr.Read())
            {
                fhA.WriteLine(dr.GetString(0) + dr.GetInt64(1) + "\t0");
            }
            dr.Close();
            fhA.Close();
            cdb.CommandText = "DELETE FROM stutbl";
            cdb.ExecuteNonQuery();
            cdb.CommandText = "INSERT INTO stutbl (sznam,sum) SELECT distinct cast(concat(hm.szlast,'\t',hm.szfirst,'\t',hr.szlast,'\t',hr.szfirst,'\t',hm.szcity,'\t',hm.szstate,'\t') as char),sum(DSpt) ";
            cdb.CommandText += "FROM dbentry, dbcomp as hm, dbcomp as hr ";
            cdb.CommandText += "WHERE cDnc=3 AND ibase&0x7800=0x3800 AND DSpt>0 AND hm.lidNo=lidlead AND hr.lidNo=lidfollow AND hr.chType='A' and hm.chtype='A' group by lidlead, lidfollow";
            cdb.ExecuteNonQuery();
            cdb.CommandText = "SELECT sznam,sum FROM stutbl ORDER BY sum desc";
            fhA = new StreamWriter(tempLink + "stud_stud_gd.txt", false, System.Text.Encoding.ASCII);
            dr = cdb.ExecuteReader();
            while (dr.Read())
            {
                fhA.WriteLine(dr.GetString(0) + dr.GetInt64(1) + "\t0");
            }
            dr.Close();
            fhA.Close();
            cdb.CommandText = "DROP TEMPORARY TABLE IF EXISTS stutbl";
            cdb.ExecuteNonQuery();

            fhA = new StreamWriter(tempLink + "stud.txt", false, System.Text.Encoding.ASCII);
            fhA.WriteLine("Gentleman\tCity\tState\tPoints");
            // stud.txt lists amateurs with DSSum and EntBon. Then DSSum is zeroed and recomputed
            // for each of the three iBase skill values in turn, each written to its own file.
            cdb.CommandText = "SELECT cast(concat(szlast,'\t',szfirst,'\t',szcity,'\t',szstate,'\t',DSSum,'\t', Entbon,'\t0') as char), DSSex FROM dbcomp WHERE DSSum>0 AND chtype='A' order by DSSex, (DSSum+DSbon) desc";
            dr = cdb.ExecuteReader();
            cnt = 0;
            while (dr.Read())
            {
                if (dr.GetInt64(1) > cnt)
                {
                    fhA.WriteLine("Lady\tCity\tState\tPoints");
                    cnt++;
                }
                fhA.WriteLine(dr.GetString(0));
            }
            dr.Close();
            fhA.Close();
            cdb.CommandText = "UPDATE dbcomp SET DSSum=0";
            // Zeroing first matters: competitors without matching entries get no update, and the
            // DSSum>0 filter then leaves them out of the next file.
            cdb.ExecuteNonQuery();
            cdb.CommandText = "SELECT lidno FROM dbcomp where chtype='A' ";
            dr = cdb.ExecuteReader();
            while (dr.Read())
            {
                int id = (int)dr.GetInt64(0);
                cdb2.CommandText = "SELECT cast(concat('UPDATE dbcomp SET DSSum=',sum(DSpt),' WHERE lidNo=" + id + "') as char) FROM dbentry WHERE cDnc>0 AND ibase&0x7800=0x2800 AND (lidlead=" + id + " OR lidfollow=" + id + ")";
                dr2 = cdb2.ExecuteReader();
                if (dr2.Read() && !dr2.IsDBNull(0))
                {
                    cdb2.CommandText = dr2.GetString(0);
                    dr2.Close();
                    cdb2.ExecuteNonQuery();
                }
                else
                {
                    dr2.Close();
                }
            }
            dr.Close();

            fhA = new StreamWriter(tempLink + "stud_bz.txt", false, System.Text.Encoding.ASCII);
            fhA.WriteLine("Gentleman\tCity\tState\tPoints");
            cdb.CommandText = "SELECT cast(concat(szlast,'\t',szfirst,'\t',szcity,'\t',szstate,'\t',DSSum,'\t0') as char), DSSex FROM dbcomp WHERE DSSum>0 AND chtype='A' order by DSSex, (DSSum) desc";
            dr = cdb.ExecuteReader();
            cnt = 0;
            while (dr.Read())
            {
                if (dr.GetInt64(1) > cnt)
                {
                    fhA.WriteLine("Lady\tCity\tState\tPoints");
                    cnt++;
                }
                fhA.WriteLine(dr.GetString(0));
            }
            dr.Close();
            fhA.Close();

            cdb.CommandText = "UPDATE dbcomp SET DSSum=0";
            cdb.ExecuteNonQuery();
            cdb.CommandText = "SELECT lidno FROM dbcomp where chtype='A' ";
            dr = cdb.ExecuteReader();
            while (dr.Read())
            {
                int id = (int)dr.GetInt64(0);
                cdb2.CommandText = "SELECT cast(concat('UPDATE dbcomp SET DSSum=',sum(DSpt),' WHERE lidNo=" + id + "') as char) FROM dbentry WHERE cDnc>0 AND ibase&0x7800=0x3000 AND (lidlead=" + id + " OR lidfollow=" + id + ")";
                dr2 = cdb2.ExecuteReader();
                if (dr2.Read() && !dr2.IsDBNull(0))
                {
                    cdb2.CommandText = dr2.GetString(0);
                    dr2.Close();
                    cdb2.ExecuteNonQuery();
                }
                else
                {
                    dr2.Close();
                }
            }
            dr.Close();

            fhA = new StreamWriter(tempLink + "stud_sl.txt", false, System.Text.Encoding.ASCII);
            fhA.WriteLine("Gentleman\tCity\tState\tPoints");
            cdb.CommandText = "SELECT cast(concat(szlast,'\t',szfirst,'\t',szcity,'\t',szstate,'\t',DSSum,'\t0') as char), DSSex FROM dbcomp WHERE DSSum>0 AND chtype='A' order by DSSex, (DSSum) desc";
            dr = cdb.ExecuteReader();
            cnt = 0;
            while (dr.Read())
            {
                if (dr.GetInt64(1) > cnt)
                {
                    fhA.WriteLine("Lady\tCity\tState\tPoints");
                    cnt++;
                }
                fhA.WriteLine(dr.GetString(0));
            }
            dr.Close();
            fhA.Close();

            cdb.CommandText = "UPDATE dbcomp SET DSSum=0";
            cdb.ExecuteNonQuery();
            cdb.CommandText = "SELECT lidno FROM dbcomp where chtype='A' ";
            dr = cdb.ExecuteReader();
            while (dr.Read())
            {
                int id = (int)dr.GetInt64(0);
                cdb2.CommandText = "SELECT cast(concat('UPDATE dbcomp SET DSSum=',sum(DSpt),' WHERE lidNo=" + id + "') as char) FROM dbentry WHERE cDnc>0 AND ibase&0x7800=0x3800 AND (lidlead=" + id + " OR lidfollow=" + id + ")";
                dr2 = cdb2.ExecuteReader();
                if (dr2.Read() && !dr2.IsDBNull(0))
                {
                    cdb2.CommandText = dr2.GetString(0);
                    dr2.Close();
                    cdb2.ExecuteNonQuery();
                }
                else
                {
                    dr2.Close();
                }
            }
            dr.Close();

            fhA = new StreamWriter(tempLink + "stud_gd.txt", false, System.Text.Encoding.ASCII);
            fhA.WriteLine("Gentleman\tCity\tState\tPoints");
            cdb.CommandText = "SELECT cast(concat(szlast,'\t',szfirst,'\t',szcity,'\t',szstate,'\t',DSSum,'\t0') as char), DSSex FROM dbcomp WHERE DSSum>0 AND chtype='A' order by DSSex, (DSSum) desc";
            dr = cdb.ExecuteReader();
            cnt = 0;
            while (dr.Read())
            {
                if (dr.GetInt64(1) > cnt)
                {
                    fhA.WriteLine("Lady\tCity\tState\tPoints");
                    cnt++;
                }
                fhA.WriteLine(dr.GetString(0));
            }
            dr.Close();
            fhA.Close();

            // Every .zip already in the reports folder is deleted before the new one is made.
            string[] fspath = Directory.GetFiles(@"C:\inetpub\wwwroot\reports", "*.zip");
            foreach (string file in fspath)
            {
                File.Delete(file);
            }

            // The archiver at the fixed path adds every .txt in the temp folder to
            // <event><year>.zip in the reports folder; WaitForExit holds the handler until the
            // archive is finished, so deleting the temp folder afterwards cannot remove files
            // still being read.
            Process p = new Process();
            p.StartInfo.UseShellExecute = true;
            p.StartInfo.RedirectStandardOutput = false;
            p.StartInfo.RedirectStandardInput = false;
            p.StartInfo.FileName = @"c:\program files\7-zip\7z.exe";
            p.StartInfo.Arguments = @"a -tzip c:\inetpub\wwwroot\reports\" + szF + ".zip  c:\\Temp\\" + szF + "\\*.txt";
            p.Start();
            p.WaitForExit();
            Directory.Delete(@"c:\Temp\" + szF, true);

            // The zip name goes back through JrInfo, and ClearCalc then removes the scratch
            // columns.
            JrInfo.Value = szF + ".zip";

            ClearCalc();
        }

        /// <summary>
        /// Same scoring as btnDSSeries, without the 0x84 rescoring, DSbon and the team and
        /// multi-dance files. Rows here start with the first name, carry the school and 'M' or 'F'
        /// instead of city and state, and have no heading lines and no trailing '\t0'.
        /// </summary>
        protected void btnGenericSeries(object sender, EventArgs e)
        {
            ClearCalc();
            string evS = Global.szEvt();
            OdbcCommand cdb = new OdbcCommand("DESCRIBE dbcomp DSSum", GetOpenCon());
            OdbcDataReader dr;
            // Reads the junior option from JrInfo and resets it, as btnDSSeries does.
            int idxInv = int.Parse(JrInfo.Value);
            JrInfo.Value = "0";

            cdb.CommandText = "ALTER TABLE dbentry ADD COLUMN DSpt FLOAT NOT NULL DEFAULT 0 ";
            cdb.ExecuteNonQuery();
            cdb.CommandText = "ALTER TABLE dbentry ADD COLUMN fUnc INTEGER UNSIGNED NOT NULL DEFAULT 0";
            cdb.ExecuteNonQuery();
            cdb.CommandText = "ALTER TABLE dbentry ADD COLUMN cDnc INTEGER UNSIGNED NOT NULL DEFAULT 0";
            cdb.ExecuteNonQuery();
            cdb.CommandText = "ALTER TABLE dbentry ADD COLUMN iRnd INTEGER UNSIGNED NOT NULL DEFAULT 0";
            cdb.ExecuteNonQuery();
            cdb.CommandText = "ALTER TABLE dbentry ADD COLUMN iBase INTEGER UNSIGNED NOT NULL DEFAULT 0";
            cdb.ExecuteNonQuery();

            string skl = "";
            if (this.lstPtSkl.SelectedValue != "")
            {
                skl = "_" + this.lstPtSkl.SelectedItem.Text;
            }
            // Have to figure out whether there is a particular division or level of ranked event we want to summarize
            cdb.CommandText = "UPDATE dbentry, dbheat  SET iBase=uidHeat, iRnd=iRound  WHERE uidht=uidheat ";
            cdb.ExecuteNonQuery();
            cdb.CommandText = "UPDATE dbentry, dbheat  SET iBase=uidBase  WHERE uidht=uidheat AND uidBase!=0";
            cdb.ExecuteNonQuery();
            cdb.CommandText = "UPDATE dbentry, dbheat  SET cDnc=length(szdances) WHERE uidht=uidheat ";
            cdb.ExecuteNonQuery();
            cdb.CommandText = "UPDATE dbentry SET cDnc=1 where iBase>" + 0xFFFFFF + " AND iBase&" + (0x8E) + "!=0 ";
            cdb.ExecuteNonQuery();

            cdb.CommandText = "DROP TEMPORARY TABLE IF EXISTS cnttbl";
            cdb.ExecuteNonQuery();
            cdb.CommandText = "CREATE TEMPORARY TABLE cnttbl (`hid` BIGINT(20) UNSIGNED NOT NULL DEFAULT 0,`cnt` INTEGER UNSIGNED NOT NULL DEFAULT 0)";
            cdb.ExecuteNonQuery();
            cdb.CommandText = "INSERT INTO cnttbl (hid,cnt) SELECT distinct uidht, count(uidht) from dbentry where uidht>" + 0xFFFFFF + " group by uidht";
            cdb.ExecuteNonQuery();

            // Remove the single entries
            cdb.CommandText = "DELETE FROM cnttbl WHERE cnt>1";
            cdb.ExecuteNonQuery();
            cdb.CommandText = "UPDATE  dbentry, cnttbl SET fUnc=1 WHERE hid=uidht";
            cdb.ExecuteNonQuery();
            cdb.CommandText = "UPDATE dbentry SET fUnc=0,iRnd=0 where cDnc=0";
            cdb.ExecuteNonQuery();
            cdb.CommandText = "UPDATE dbentry SET cDnc=1 WHERE cDnc=2 AND ((uidht&0xFF)<0x80)";
            cdb.ExecuteNonQuery();
            cdb.CommandText = "UPDATE dbentry SET cDnc=2 WHERE cDnc>1";
            cdb.ExecuteNonQuery();
            cdb.CommandText = "UPDATE dbentry SET DSpt=(9-iPlace) WHERE cDnc=1 AND iRnd=0 AND iPlace>0 and iPlace<9";  // for 1 two-step 
            cdb.ExecuteNonQuery();
            cdb.CommandText = "UPDATE dbentry SET DSpt=DSpt+4 WHERE cDnc=1 AND uidht!=iBase";   // bonus points if not the base of a group
            cdb.ExecuteNonQuery();
            cdb.CommandText = "UPDATE dbentry SET DSpt=20 WHERE cDnc=2 AND iRnd=0 AND iPlace=1";    // for 3 to 5 step base heat score is 20
            cdb.ExecuteNonQuery();
            cdb.CommandText = "UPDATE dbentry SET DSpt=15 WHERE cDnc=2 AND iRnd=0 AND iPlace=2";
            cdb.ExecuteNonQuery();
            cdb.CommandText = "UPDATE dbentry SET DSpt=10 WHERE cDnc=2 AND iRnd=0 AND iPlace=3";
            cdb.ExecuteNonQuery();
            cdb.CommandText = "UPDATE dbentry SET DSpt=8 WHERE cDnc=2 AND iRnd=0 AND iPlace=4";
            cdb.ExecuteNonQuery();
            cdb.CommandText = "UPDATE dbentry SET DSpt=6 WHERE cDnc=2 AND iRnd=0 AND iPlace=5";
            cdb.ExecuteNonQuery();
            cdb.CommandText = "UPDATE dbentry SET DSpt=4 WHERE cDnc=2 AND iRnd=0 AND iPlace=6";
            cdb.ExecuteNonQuery();
            cdb.CommandText = "UPDATE dbentry SET DSpt=2 WHERE cDnc=2 AND iRnd=0 AND iPlace=7";
            cdb.ExecuteNonQuery();
            cdb.CommandText = "UPDATE dbentry SET DSpt=1 WHERE cDnc=2 AND iRnd=0 AND iPlace=8";
            cdb.ExecuteNonQuery();
            cdb.CommandText = "UPDATE dbentry SET DSpt=DSpt+5 WHERE cDnc=2 AND uidht!=iBase";
            cdb.ExecuteNonQuery();
            cdb.CommandText = "UPDATE dbentry SET DSpt=DSpt/2 WHERE fUnc=1";                // Forgone conclusion deadens DSpts
            cdb.ExecuteNonQuery();
            // Solo entries with a division byte score 1; since this runs before the junior
            // adjustment, that adjustment applies to solos too.
            cdb.CommandText = "UPDATE dbentry SET DSpt=1 WHERE uidht>" + 0xFFFFFF + " AND uidht&0xFF>0x80";   //points for solos
            cdb.ExecuteNonQuery();

            // Adjust for Jr categories
            if (idxInv == 2)
            {
                cdb.CommandText = "UPDATE dbentry SET DSpt=DSpt/2 WHERE iBase&" + (1 << 21) + " !=0";
            }
            else if (idxInv == 0)
            {
                cdb.CommandText = "UPDATE dbentry SET DSpt=0 WHERE iBase&" + (1 << 21) + " !=0";
            }
            // else count both divisions as is - so don't modify
            cdb.ExecuteNonQuery();
            cdb.CommandText = "UPDATE dbentry SET DSpt=0 WHERE fCheckin&" + 16 + "!=0 ";// Excluded a heat  semi-finals points based on final round
            cdb.ExecuteNonQuery();
            // Purge out 2 step or other entires which were included by first half of criteria
            cdb.CommandText = "UPDATE dbentry SET DSpt=0 WHERE iBase&0xF0000000=0x20000000";
            cdb.ExecuteNonQuery();

            cdb.CommandText = "ALTER TABLE dbcomp ADD COLUMN DSSum FLOAT NOT NULL DEFAULT 0 ";
            cdb.ExecuteNonQuery();
            cdb.CommandText = "ALTER TABLE dbcomp ADD COLUMN EntBon INTEGER UNSIGNED NOT NULL DEFAULT 0 ";
            cdb.ExecuteNonQuery();
            cdb.CommandText = "ALTER TABLE dbcomp ADD COLUMN DSSex INTEGER UNSIGNED NOT NULL DEFAULT 0 ";
            cdb.ExecuteNonQuery();

            cdb.CommandText = "UPDATE dbcomp, dbentry SET DSSex=1 WHERE lidNo=lidfollow";
            cdb.ExecuteNonQuery();
            cdb.CommandText = "DELETE FROM cnttbl ";
            cdb.ExecuteNonQuery();
            cdb.CommandText = "INSERT INTO cnttbl (hid,cnt) SELECT lidNo, count(lidlead) FROM dbcomp, dbentry WHERE lidNo=lidlead AND uidht>" + 0xFFFFFF + " GROUP by lidno ";
            cdb.ExecuteNonQuery();
            cdb.CommandText = "INSERT INTO cnttbl (hid,cnt) SELECT lidNo, count(lidfollow) FROM dbcomp, dbentry WHERE lidNo=lidfollow AND uidht>" + 0xFFFFFF + "  GROUP by lidno ";
            cdb.ExecuteNonQuery();
            // now sum scores for each competitor
            cdb.CommandText = "SELECT lidno, chtype FROM dbcomp ";
            dr = cdb.ExecuteReader();
            OdbcCommand cdb2 = new OdbcCommand("", GetOpenCon());
            OdbcDataReader dr2;
            while (dr.Read())
            {
                int id = (int)dr.GetInt64(0);
                string t = dr.GetString(1);
                cdb2.CommandText = "SELECT cast(concat('UPDATE dbcomp SET DSSum=',sum(DSpt),' WHERE lidNo=" + id + "') as char) FROM dbentry WHERE cDnc>0 AND (lidlead=" + id + " OR lidfollow=" + id + ")";
                dr2 = cdb2.ExecuteReader();
                if (dr2.Read() && !dr2.IsDBNull(0))
                {
                    string u = dr2.GetString(0);
                    dr2.Close();
                    cdb2.CommandText = u;
                    cdb2.ExecuteNonQuery();
                }
                else
                {
                    dr2.Close();
                }
                /////////////////////
                if (t.CompareTo("A") == 0)        // for students count may not have 1 for each - count heats 50 per heat
                {
                    // Amateur entry bonus, computed as in btnDSSeries: capped at 50, rounded down
                    // to a multiple of 10, times 10.
                    cdb2.CommandText = "SELECT count(*) FROM dbentry WHERE fCheckin&" + 16 + "=0 AND uidht=iBase AND cDnc>0 AND (lidlead=" + id + " OR lidfollow=" + id + ")";                    
                    int iEh = int.Parse("0" + cdb2.ExecuteScalar().ToString());
                    if (iEh > 50)
                    {
                        iEh = 50;
                    }
                    iEh -= iEh % 10;
                    iEh *= 10;
                    cdb2.CommandText = "UPDATE dbcomp SET EntBon=" + iEh + " WHERE lidNo=" + id;
                    cdb2.ExecuteNonQuery();
                }
                else
                {
                    int iEh = 0;
                    cdb2.CommandText = "SELECT lidfollow, count(uidht) FROM dbentry WHERE fCheckin&" + 16 + "=0 AND uidht=iBase AND cDnc>0 AND lidlead=" + id + " group by lidfollow";
                    dr2 = cdb2.ExecuteReader();
                    while (dr2.Read())
                    {
                        int cnt = (int)dr2.GetInt64(1);
                        if (cnt > 50)
                        {
                            cnt = 50;
                        }
                        cnt -= cnt % 10;
                        iEh += cnt;
                    }
                    dr2.Close();

                    cdb2.CommandText = "SELECT lidlead, count(uidht) FROM dbentry WHERE fCheckin&" + 16 + "=0 AND uidht=iBase and lidfollow=" + id + " group by lidlead";
                    dr2 = cdb2.ExecuteReader();
                    while (dr2.Read())
                    {
                        int cnt = (int)dr2.GetInt64(1);
                        if (cnt > 50)
                        {
                            cnt = 50;
                        }
                        cnt -= cnt % 10;
                        iEh += cnt;
                    }
                    dr2.Close();
                    iEh *= 10;
                    if (iEh > 0)
                    {
                        cdb2.CommandText = "UPDATE dbcomp SET EntBon=" + iEh + " WHERE lidNo=" + id;
                        cdb2.ExecuteNonQuery();
                    }
                }
            }
            dr.Close();
            // Marks with cDnc 3 the entries that the couple totals below read, using the same mask
            // test as btnDSSeries.
            cdb.CommandText = "UPDATE dbentry SET cDnc=3 WHERE (iBase&0x4A000000)<0x42000000";
            cdb.ExecuteNonQuery();
            ////////////////////////////////////////////////////////////////////////// 
            string tempLink = evS + System.DateTime.Now.Year;
            string szF = tempLink;
            string szFName = "c:\\Temp\\" + tempLink;
            StreamWriter fhA = null;
            if (!Directory.Exists(szFName))
            {
                Directory.CreateDirectory(szFName);
            }
            szFName += "\\";
            tempLink = szFName + tempLink + "_SCORES_";
            tempLink = tempLink.ToUpper();


            fhA = new StreamWriter(tempLink + "teach.txt", false, System.Text.Encoding.ASCII);
            // Professionals with any points, men first (DSSex 0), then by DSSum plus EntBon in
            // descending order.
            cdb.CommandText = "SELECT cast(concat(szfirst,'\t',szLast,'\t',szSchool,'\t',DSSum,'\t',Entbon,'\t',if(DSSex=0,'M','F')) as char)  FROM dbcomp WHERE (DSSum+Entbon)>0 AND chtype='P' order by DSSex, (DSSum+Entbon) desc";
            dr = cdb.ExecuteReader();
            while (dr.Read())
            {
                fhA.WriteLine(dr.GetString(0));
            }
            dr.Close();
            fhA.Close();

            // build summary scores
            // build summary competition totals
            // school
            cdb.CommandText = "CREATE TEMPORARY TABLE stutbl (`szNam` VARCHAR(200) NOT NULL DEFAULT '' ,`sum` INTEGER UNSIGNED NOT NULL DEFAULT 0)";
            cdb.ExecuteNonQuery();
            cdb.CommandText = "INSERT INTO stutbl (sznam, sum) SELECT distinct szschool, sum(DSSum) FROM dbcomp WHERE DSsex=0 group by szschool";
            cdb.ExecuteNonQuery();
            cdb.CommandText = "DELETE FROM stutbl WHERE sznam=''";
            cdb.ExecuteNonQuery();
            // Studio lines carry only the name and the total, without the trailing 0 column.
            cdb.CommandText = "SELECT cast(concat(sznam,'\t',sum) as char) FROM stutbl ORDER BY sum desc";
            fhA = new StreamWriter(tempLink + "studio.txt", false, System.Text.Encoding.ASCII);
            dr = cdb.ExecuteReader();
            while (dr.Read())
            {
                fhA.WriteLine(dr.GetString(0));
            }
            dr.Close();
            fhA.Close();

            cdb.CommandText = "DELETE FROM stutbl";
            cdb.ExecuteNonQuery();
            // Couple lines list first names before last names and use the lead's school in place
            // of city and state.
            cdb.CommandText = "INSERT INTO stutbl (sznam,sum) SELECT distinct cast(concat(hm.szfirst,'\t',hm.szlast,'\t',hr.szfirst,'\t',hr.szlast,'\t',hm.szschool,'\t') as char),sum(DSpt) FROM dbentry, dbcomp as hm, dbcomp as hr WHERE cDnc=3 AND DSpt>0 AND hm.lidNo=lidlead AND hr.lidNo=lidfollow AND hr.chType='A' and hm.chtype='A' group by lidlead, lidfollow";
            cdb.ExecuteNonQuery();
            cdb.CommandText = "SELECT sznam,sum FROM stutbl ORDER BY sum desc";
            fhA = new StreamWriter(tempLink + "stud_stud.txt", false, System.Text.Encoding.ASCII);
            dr = cdb.ExecuteReader();
            while (dr.Read())
            {
                fhA.WriteLine(dr.GetString(0) + dr.GetInt64(1));
            }
            dr.Close();
            fhA.Close();
            cdb.CommandText = "DELETE FROM stutbl";
            cdb.ExecuteNonQuery();
            cdb.CommandText = "INSERT INTO stutbl (sznam,sum) SELECT distinct cast(concat(hm.szfirst,'\t',hm.szlast,'\t',hr.szfirst,'\t',hr.szlast,'\t',hm.szschool,'\t') as char),sum(DSpt) ";
            cdb.CommandText += "FROM dbentry, dbcomp as hm, dbcomp as hr ";
            cdb.CommandText += "WHERE cDnc=3 AND ibase&0x7800=0x2800 AND DSpt>0 AND hm.lidNo=lidlead AND hr.lidNo=lidfollow AND hr.chType='A' and hm.chtype='A' group by lidlead, lidfollow";
            cdb.ExecuteNonQuery();
            cdb.CommandText = "SELECT sznam,sum FROM stutbl ORDER BY sum desc";
            fhA = new StreamWriter(tempLink + "stud_stud_bz.txt", false, System.Text.Encoding.ASCII);
            dr = cdb.ExecuteReader();
            while (dr.Read())
            {
                fhA.WriteLine(dr.GetString(0) + dr.GetInt64(1));
            }
            dr.Close();
            fhA.Close();
            cdb.CommandText = "DELETE FROM stutbl";
            cdb.ExecuteNonQuery();
            cdb.CommandText = "INSERT INTO stutbl (sznam,sum) SELECT distinct cast(concat(hm.szfirst,'\t',hm.szlast,'\t',hr.szfirst,'\t',hr.szlast,'\t',hm.szschool,'\t') as char),sum(DSpt) ";
            cdb.CommandText += "FROM dbentry, dbcomp as hm, dbcomp as hr ";
            cdb.CommandText += "WHERE cDnc=3 AND ibase&0x7800=0x3000 AND DSpt>0 AND hm.lidNo=lidlead AND hr.lidNo=lidfollow AND hr.chType='A' and hm.chtype='A' group by lidlead, lidfollow";
            cdb.ExecuteNonQuery();
            cdb.CommandText = "SELECT sznam,sum FROM stutbl ORDER BY sum desc";
            fhA = new StreamWriter(tempLink + "stud_stud_sl.txt", false, System.Text.Encoding.ASCII);
            dr = cdb.ExecuteReader();
            while (dr.Read())
            {
                fhA.WriteLine(dr.GetString(0) + dr.GetInt64(1));
            }
            dr.Close();
            fhA.Close();
            cdb.CommandText = "DELETE FROM stutbl";
            cdb.ExecuteNonQuery();
            cdb.CommandText = "INSERT INTO stutbl (sznam,sum) SELECT distinct cast(concat(hm.szfirst,'\t',hm.szlast,'\t',hr.szfirst,'\t',hr.szlast,'\t',hm.szschool,'\t') as char),sum(DSpt) ";
            cdb.CommandText += "FROM dbentry, dbcomp as hm, dbcomp as hr ";
            cdb.CommandText += "WHERE cDnc=3 AND ibase&0x7800=0x3800 AND DSpt>0 AND hm.lidNo=lidlead AND hr.lidNo=lidfollow AND hr.chType='A' and hm.chtype='A' group by lidlead, lidfollow";
            cdb.ExecuteNonQuery();
            cdb.CommandText = "SELECT sznam,sum FROM stutbl ORDER BY sum desc";
            fhA = new StreamWriter(tempLink + "stud_stud_gd.txt", false, System.Text.Encoding.ASCII);
            dr = cdb.ExecuteReader();
            while (dr.Read())
            {
                fhA.WriteLine(dr.GetString(0) + dr.GetInt64(1));
            }
            dr.Close();
            fhA.Close();
            cdb.CommandText = "DROP TEMPORARY TABLE IF EXISTS stutbl";
            cdb.ExecuteNonQuery();

            fhA = new StreamWriter(tempLink + "stud.txt", false, System.Text.Encoding.ASCII);
            // Amateurs ordered by DSSum alone; the last column shows sex, so men and women are
            // mixed in one list.
            cdb.CommandText = "SELECT cast(concat(szfirst,'\t',szlast,'\t',szschool,'\t',DSSum,'\t', Entbon,'\t',if(DSSex=0,'M','F')) as char) FROM dbcomp WHERE DSSum>0 AND chtype='A' order by (DSSum) desc";
            dr = cdb.ExecuteReader();
            while (dr.Read())
            {
                fhA.WriteLine(dr.GetString(0));
            }
            dr.Close();
            fhA.Close();
            // Each recompute below starts from zero, so only competitors with entries at the
            // chosen skill value reach the following file.
            cdb.CommandText = "UPDATE dbcomp SET DSSum=0";
            cdb.ExecuteNonQuery();
            cdb.CommandText = "SELECT lidno FROM dbcomp where chtype='A' ";
            dr = cdb.ExecuteReader();
            while (dr.Read())
            {
                int id = (int)dr.GetInt64(0);
                cdb2.CommandText = "SELECT cast(concat('UPDATE dbcomp SET DSSum=',sum(DSpt),' WHERE lidNo=" + id + "') as char) FROM dbentry WHERE cDnc>0 AND ibase&0x7800=0x2800 AND (lidlead=" + id + " OR lidfollow=" + id + ")";
                dr2 = cdb2.ExecuteReader();
                if (dr2.Read() && !dr2.IsDBNull(0))
                {
                    cdb2.CommandText = dr2.GetString(0);
                    dr2.Close();
                    cdb2.ExecuteNonQuery();
                }
                else
                {
                    dr2.Close();
                }
            }
            dr.Close();

            fhA = new StreamWriter(tempLink + "stud_bz.txt", false, System.Text.Encoding.ASCII);
            cdb.CommandText = "SELECT cast(concat(szfirst,'\t',szlast,'\t',szschool,'\t',DSSum,'\t',if(DSSex=0,'M','F')) as char) FROM dbcomp WHERE DSSum>0 AND chtype='A' order by (DSSum) desc";
            dr = cdb.ExecuteReader();
            while (dr.Read())
            {
                fhA.WriteLine(dr.GetString(0));
            }
            dr.Close();
            fhA.Close();

            cdb.CommandText = "UPDATE dbcomp SET DSSum=0";
            cdb.ExecuteNonQuery();
            cdb.CommandText = "SELECT lidno FROM dbcomp where chtype='A' ";
            dr = cdb.ExecuteReader();
            while (dr.Read())
            {
                int id = (int)dr.GetInt64(0);
                cdb2.CommandText = "SELECT cast(concat('UPDATE dbcomp SET DSSum=',sum(DSpt),' WHERE lidNo=" + id + "') as char) FROM dbentry WHERE cDnc>0 AND ibase&0x7800=0x3000 AND (lidlead=" + id + " OR lidfollow=" + id + ")";
                dr2 = cdb2.ExecuteReader();
                if (dr2.Read() && !dr2.IsDBNull(0))
                {
                    cdb2.CommandText = dr2.GetString(0);
                    dr2.Close();
                    cdb2.ExecuteNonQuery();
                }
                else
                {
                    dr2.Close();
                }
            }
            dr.Close();

            fhA = new StreamWriter(tempLink + "stud_sl.txt", false, System.Text.Encoding.ASCII);
            cdb.CommandText = "SELECT cast(concat(szfirst,'\t',szlast,'\t',szschool,'\t',DSSum,'\t',if(DSSex=0,'M','F')) as char) FROM dbcomp WHERE DSSum>0 AND chtype='A' order by (DSSum) desc";
            dr = cdb.ExecuteReader();
            while (dr.Read())
            {
                fhA.WriteLine(dr.GetString(0));
            }
            dr.Close();
            fhA.Close();

            cdb.CommandText = "UPDATE dbcomp SET DSSum=0";
            cdb.ExecuteNonQuery();
            cdb.CommandText = "SELECT lidno FROM dbcomp where chtype='A' ";
            dr = cdb.ExecuteReader();
            while (dr.Read())
            {
                int id = (int)dr.GetInt64(0);
                cdb2.CommandText = "SELECT cast(concat('UPDATE dbcomp SET DSSum=',sum(DSpt),' WHERE lidNo=" + id + "') as char) FROM dbentry WHERE cDnc>0 AND ibase&0x7800=0x3800 AND (lidlead=" + id + " OR lidfollow=" + id + ")";
                dr2 = cdb2.ExecuteReader();
                if (dr2.Read() && !dr2.IsDBNull(0))
                {
                    cdb2.CommandText = dr2.GetString(0);
                    dr2.Close();
                    cdb2.ExecuteNonQuery();
                }
                else
                {
                    dr2.Close();
                }
            }
            dr.Close();

            fhA = new StreamWriter(tempLink + "stud_gd.txt", false, System.Text.Encoding.ASCII);
            cdb.CommandText = "SELECT cast(concat(szfirst,'\t',szlast,'\t',szschool,'\t',DSSum,'\t',if(DSSex=0,'M','F')) as char) FROM dbcomp WHERE DSSum>0 AND chtype='A' order by (DSSum) desc";
            dr = cdb.ExecuteReader();
            while (dr.Read())
            {
                fhA.WriteLine(dr.GetString(0));
            }
            dr.Close();
            fhA.Close();

            // Clears old archives and builds the zip as btnDSSeries does, then returns its name in
            // JrInfo and drops the scratch columns.
            string[] fspath = Directory.GetFiles(@"C:\inetpub\wwwroot\reports", "*.zip");
            foreach (string file in fspath)
            {
                File.Delete(file);
            }

            Process p = new Process();
            p.StartInfo.UseShellExecute = true;
            p.StartInfo.RedirectStandardOutput = false;
            p.StartInfo.RedirectStandardInput = false;
            p.StartInfo.FileName = @"c:\program files\7-zip\7z.exe";
            p.StartInfo.Arguments = @"a -tzip c:\inetpub\wwwroot\reports\" + szF + ".zip  c:\\Temp\\" + szF + "\\*.txt";
            p.Start();
            p.WaitForExit();
            Directory.Delete(@"c:\Temp\" + szF, true);

            JrInfo.Value = szF + ".zip";

            ClearCalc();
        }
        /// <summary>
        /// Subtitle text that btnCalcTop builds from the chosen skill and style.
        /// </summary>
        private string szSubTitle = "";
    }

}
