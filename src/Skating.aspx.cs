/*
 * Computes results for one dance heat from the judges' marks stored in dbheat and dbentry. A
 * recall round counts the marks each couple received and splits the couples into those recalled
 * and those placed out. A final places each dance by a majority of judges and settles multi-dance
 * totals with RuleNine, RuleTen and RuleEleven. Every path first reads a heat row and calls
 * calcLoad, which fills the shared arrays of competitor numbers, judge slots and mark bytes;
 * calcRecall or calcFinal then leave results in rgCRecall/rgDPlace or m_rgFinalSum, which
 * PromoteCouples or PlaceCouples write back. Page_Load drives the interactive recall, CalcExtern
 * batch runs over a filter, and CalcDisplay computes without writing to the database.
 */
using System;
using System.Data;
using System.Linq;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;
using System.Data.Odbc;
using System.Xml.Serialization;

namespace Onsite_Server
{
    /// <summary>
    /// Holds the state of one heat at a time; the arrays below are refilled by calcLoad and mean
    /// nothing before it has run.
    /// </summary>
    public class Skating : System.Web.UI.Page
    {
        /// <summary>
        /// Shared connection opened by GetOpenCon and closed in Page_Unload; calcLoad(bool),
        /// PromoteCouples and the database steps of calcRecall use this field directly, so
        /// GetOpenCon must run first.
        /// </summary>
        private OdbcConnection odbcCon;
        /// <summary>
        /// Number of couples to recall, read from wcrecall; calcRecall overwrites it when a tie
        /// choice sets a new cut, and PromoteCouples stores it as the next heat's wccouples.
        /// </summary>
        int m_cRecall = 0;
        uint m_uidheatCur = 0;
        /// <summary>
        /// m_iRound 0 means a final and a positive value a recall round, and callers look for the
        /// next round's heat one number lower; m_cDance is the length of the dance string, m_cJudge
        /// the number of parsed judges and m_cCpl the number of loaded couples.
        /// </summary>
        public int m_cDance, m_cRounds, m_iRound, m_cCpl, m_cJudge;
        public string m_szDances;

        public ulong m_uidheat, m_uidheatPr;
        public struct HDesc {
            public uint uidheat;
            public string szLbl;
            public int cCouples;
            public Int16[] rgcNo;                                            // Compno in this round
        }
        HDesc[] rghDescA = new HDesc[10];

        public struct IMarks
        {
        public UInt32 uidheat;
        public Int16 compNo;
        public Int16 place;
        }
        /// <summary>
        /// Slot of each judge inside a mark buffer, the judge number minus 10; the mark of judge
        /// slot s for dance d sits at byte s * m_cDance + d.
        /// </summary>
        public byte[] rgiJudge;
        public string m_szJ = "";
        /// <summary>
        /// dcmFinal[dance][couple][k][0] counts the judges who placed the couple k+1 or better;
        /// index m_cCpl in the third dimension holds the place given in that dance (0 while
        /// unplaced), and [k][1] holds tie sums or a -1 keep flag.
        /// </summary>
        public float[][][][] dcmFinal;
        /// <summary>
        /// Competitor numbers by load row; calcLoad sets unused slots to int.MaxValue.
        /// </summary>
        public int [] rgCompNo = new int[600];
        public int []rgRecall;
        public int []m_szJudgePr = new int[90];
        /// <summary>
        /// fDisq value per couple row, decoded in calcFinal into per-dance place changes.
        /// </summary>
        public uint[] rgfDQ = new uint[600];

        /// <summary>
        /// Next free column pair in m_rgFinalSum for tie-rule results; starts at m_cDance + 2 and
        /// grows by 2 with each rule step.
        /// </summary>
        public int iOffsetRule;
        /// <summary>
        /// One row per couple plus a summary row at index m_cCpl: columns below m_cDance hold dance
        /// places, m_cDance the final place, m_cDance+1 the sum of places or rating score, and the
        /// pairs after that hold tie-rule counts and sums, with -1 when unused.
        /// </summary>
        public float[][] m_rgFinalSum;

        public ulong m_uidBase;
        public uint m_fHeat;
        /// <summary>
        /// Raw adjMarks bytes per couple row, 900 per row; a byte at or below '0' counts as no
        /// mark.
        /// </summary>
        public byte[][] rgrgbMarks = new byte[600][];
        char[] rgchClear = new char[900];
        char[][] rgrgchMarks = new char[600][];
        int[] rgMax = new int[600];
        byte[] rgbClear = new byte[900];
        string m_szDancePr;
        /// <summary>
        /// After calcRecall, per couple index: 0 when recalled, otherwise the place given to a
        /// couple that was not recalled.
        /// </summary>
        int[] rgCRecall;
        /// <summary>
        /// Judges needed for a majority: floor(judges / 2) + 1 per dance, raised to floor(judges *
        /// dances / 2) + 1 before RuleTen runs.
        /// </summary>
        int m_Majority;
        /// <summary>
        /// Scratch from FindTies per couple: 1 plus the number of dances placed at or better than
        /// the tied place, and 1 plus the sum of those places.
        /// </summary>
        int[] m_rgTotalTie;
        float[] m_rgSumTie;
        /// <summary>
        /// rgDPlace[dance][couple] first holds the per-dance mark total, then the per-dance place
        /// for couples not recalled and int.MaxValue for recalled ones.
        /// </summary>
        int[][] rgDPlace;                            // Marks
        int m_iCplc = -1;
        string szHeatID;
        bool fAutoCalc = false;
        /// <summary>
        /// Cut index chosen on postback: wRecallMin + 1 leaves the whole tied group out, wRecallMax
        /// takes it all in; calcRecall uses it as the new cut.
        /// </summary>
        int m_mid = 0;
        string m_szNotes = "";
        string m_szDate = "";

        protected HtmlForm formOption;
        protected Label evTitle;
        /// <summary>
        /// These controls show the recall count for each tie choice; Page_Load fills them on the
        /// first request and reads the selection on postback.
        /// </summary>
        protected RadioButton chkMin;
        protected RadioButton chkMax;
        protected Label rclFrom;
        protected CheckBox chkRound;
        protected Button recallOK;
        protected HiddenField ShowRecallOption;
               
        /// <summary>
        /// Reuses the connection while it is open; otherwise it closes any old one, opens a new one
        /// from Global.conEvent, and redirects to the start page if opening fails.
        /// </summary>
        private OdbcConnection GetOpenCon()
        {
            if (odbcCon == null || odbcCon.State != ConnectionState.Open)
            {
                if(odbcCon != null) odbcCon.Close();
                odbcCon = Global.conEvent();
                try
                {
                    odbcCon.Open();
                }
                catch
                {
                    Response.Redirect("../default.aspx");
                }
            }
            return odbcCon;
        }

        /// <summary>
        /// Accepts only non-empty strings made wholly of hex digits, the form the heat queries
        /// expect after their 0x prefix; callers return on any other id.
        /// </summary>
        internal static bool IsHexId(string szId)
        {
            if (string.IsNullOrEmpty(szId)) return false;
            foreach (char ch in szId)
            {
                if (!Uri.IsHexDigit(ch)) return false;
            }
            return true;
        }

        /// <summary>
        /// Doubles backslashes and single quotes so the text can be placed inside a single-quoted
        /// SQL literal.
        /// </summary>
        private static string SqlText(string sz)
        {
            return sz.Replace("\\", "\\\\").Replace("'", "''");
        }

        /// <summary>
        /// Closes the shared connection at the end of every request.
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
            try
            {
                // The connection is opened first because calcLoad(false), calcRecall and
                // PromoteCouples read the field without opening it.
                GetOpenCon();
                szHeatID = Request.QueryString["szHeatId"];
                ShowRecallOption.Value = "No";
                // A calc parameter switches to batch mode: the heat id is then a whole filter such
                // as uidgroup=42, and it must match the pattern before it becomes CalcExtern's
                // WHERE clause.
                if (Request.QueryString["calc"] != null)
                {
                    fAutoCalc = true;
                    if (szHeatID.Length > 4 && System.Text.RegularExpressions.Regex.IsMatch(szHeatID, @"^uid(heat|group)=(0x[0-9A-Fa-f]+|[0-9]+)\z"))
                    {
                        CalcExtern(szHeatID);
                    }
                }
                else
                {

                    // Here the id is a bare hex uidheat; the command only runs after IsHexId has
                    // passed below.
                    OdbcCommand cmdHeat = new OdbcCommand("SELECT  uidheat, iround, crounds, uidbase, szdances, fflags, wcrecall " +
                        " FROM dbheat WHERE uidheat=0x" + szHeatID, odbcCon);
                    evTitle.Text = Global.GetEventDesc(szHeatID, false, false);
                    if (!IsHexId(szHeatID))
                        return;

                    OdbcDataReader heatReader = cmdHeat.ExecuteReader();
                    if (heatReader.Read())
                    {
                        m_uidheat = (ulong)heatReader.GetInt64(0);
                        // Only positive recall rounds continue on this page; round 0 is a final,
                        // and finals are computed through CalcExtern.
                        if (m_uidheat < 65535ul) //Strike out round or heat
                            return;
                        m_iRound = (int)heatReader.GetInt64(1);
                        if (m_iRound <= 0) //Strike out round or heat
                            return;
                        // uidbase names the family's base heat; PromoteCouples falls back to it
                        // when the current id is a low one.
                        m_uidBase = m_uidheatPr = (ulong)heatReader.GetInt64(3);
                        m_szDances = heatReader.GetString(4);
                        m_fHeat = (uint)heatReader.GetInt64(5);
                        m_cRecall = (int)heatReader.GetInt64(6);
                        m_szDancePr = "";
                        m_mid = 0;
                        heatReader.Close();
                        // Loading in competitor-number order (false) lets calcRecall line
                        // rgCRecall up with rgCompNo again after sorting.
                        calcLoad(false);
                        // With -1, calcRecall writes nothing; it only sets Global.wRecallMax and
                        // wRecallMin and returns -1 when a tie crosses the cut.
                        calcRecall(-1); // the tie bounds of this heat
                        if (!IsPostBack)
                        {
                            // Recall count for each option, e.g. 12 couples with a tie over sorted
                            // rows 4..7: min gives 12 - 7 - 1 = 4 couples, max gives 12 - 4 = 8.
                            chkMin.Text = (m_cCpl - Global.wRecallMin - 1).ToString();
                            chkMax.Text = (m_cCpl - Global.wRecallMax).ToString();
                            rclFrom.Text = m_cCpl.ToString();
                            
                            // The smaller recall is preselected when it keeps at least half of the
                            // couples, rounded up (6 of 12); otherwise the larger one is, and an
                            // extra round is suggested when it exceeds 7 * 2^(round-1), e.g. more
                            // than 14 couples in round 2.
                            if (m_cCpl - Global.wRecallMin - 1 >= (m_cCpl + 1) / 2)
                            {
                                chkMin.Checked = true;
                            }
                            else
                            {
                                chkMax.Checked = true;
                                if (m_cCpl - Global.wRecallMax > 7 * Math.Pow(2, m_iRound-1))
                                {
                                    chkRound.Checked = true;
                                }
                            }
                            // The hidden field is reset to "No" at the start of every load, so the
                            // choice is shown only on this first request.
                            ShowRecallOption.Value = "Show";
                        }
                        else
                        {
                            // m_mid must be set before calcRecall, which takes it as the new cut
                            // index when the tie is found again.
                            if (chkMin.Checked)
                                m_mid = Global.wRecallMin + 1;
                            else
                                m_mid = Global.wRecallMax;
                            // With the round box checked, calcRecall(1) adds a round and returns
                            // the current round + 1, so PromoteCouples targets the current round
                            // number; otherwise couples go to the round one below.
                            int rNo = calcRecall((chkRound.Checked) ? 1 : 0);
                            PromoteCouples(rNo - 1);
                            Global.BroadcastRecallQuestion("H");
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Global.WriteSystemLog(ex);
            }
        }

        /// <summary>
        /// Computes results for the heat with hex id szHeatId against tables whose names start with
        /// szDate, without writing to the database: rounds leave rgCRecall and rgDPlace filled,
        /// finals m_rgFinalSum. Entries are loaded ordered by mark count or by stored place.
        /// </summary>
        public void CalcDisplay(string szHeatId, string szDate, OdbcConnection con)
        {
            try
            {
                if (!IsHexId(szHeatId))
                    return;
                m_szDate = szDate;
                OdbcCommand cmdHeat = new OdbcCommand("SELECT  uidheat, iround, crounds, uidbase, szdances, fflags, wcrecall " +
                    " FROM " + m_szDate + "dbheat WHERE uidheat=0x" + szHeatId, con);
                OdbcDataReader heatReader = cmdHeat.ExecuteReader();
                if (heatReader.Read())
                {
                    m_uidheat = (ulong)heatReader.GetInt64(0);
                    m_iRound = (int)heatReader.GetInt64(1);
                    m_uidheatPr = (ulong)heatReader.GetInt64(3);
                    m_uidBase = (ulong)heatReader.GetInt64(3);
                    m_szDances = heatReader.GetString(4);
                    m_fHeat = (uint)heatReader.GetInt64(5);
                    m_cRecall = (int)heatReader.GetInt64(6);
                    m_szDancePr = "";
                    calcLoad(true, con);
                    if (m_iRound > 0)
                    {
                        calcRecall(-1);
                    }
                    else
                    {
                        calcFinal();
                    }
                }
                heatReader.Close();
            }
            catch (Exception ex)
            {
                Global.WriteSystemLog(ex);
            }
        }

        /// <summary>
        /// Runs the full calculation for each heat matching the WHERE text szFilt: recall rounds
        /// are counted and their couples promoted, finals are placed and written back. Returns the
        /// hex id of the first recall heat whose cut falls in a tie and stops there; otherwise, and
        /// after a logged error, returns an empty string.
        /// </summary>
        public string CalcExtern(string szFilt)
        {
            try
            {
                // Column 8 is true when some dance bit of frun >> 2 is clear: for 3 dances the
                // mask is 7, so frun 0b11100 gives 7 == 7, which is false.
                OdbcCommand cmdHeat = new OdbcCommand("SELECT cast(uidheat as unsigned), iround, crounds, cast(uidbase as unsigned), " +
                    "szdances, fflags, wcrecall, cast(hex(uidheat) as char), ((1 << (length(szDances))) - 1)!=((frun>>2)&((1 << (length(szDances))) - 1)) " +
                    "FROM dbheat WHERE " + szFilt, GetOpenCon());
                OdbcDataReader heatReader = cmdHeat.ExecuteReader();
                while (heatReader.Read())
                {
                    // In auto mode a heat with any of those dance bits clear is skipped; direct
                    // calls compute every matching heat.
                    if (!fAutoCalc || !heatReader.GetBoolean(8))
                    {
                        m_uidheat = (ulong)heatReader.GetDecimal(0);
                        m_iRound = (int)heatReader.GetInt64(1);
                        m_uidBase = m_uidheatPr = (ulong)heatReader.GetDecimal(3);
                        m_szDances = heatReader.GetString(4);
                        m_fHeat = (uint)heatReader.GetInt64(5);
                        m_cRecall = (int)heatReader.GetInt64(6);
                        m_szDancePr = "";
                        // Hex form of uidheat, returned when this heat stops the batch on a tie.
                        szHeatID = heatReader.GetString(7);
                        // << binds tighter than &, so this tests whether all bits of 0xb2 << 24
                        // are set in the id; such heats get flag 0x20000, which sends calcFinal
                        // and PlaceCouples down the rating-score path.
                        if ((m_uidheat & 0xb2ul << 24) == 0xb2ul << 24)
                            m_fHeat |= 0x20000;
                        calcLoad(false);
                        if (m_iRound > 0)
                        {
                            // -1 means the cut falls inside a tie; the heat id goes back to the
                            // caller and the remaining rows of the reader are not processed.
                            int rNo = calcRecall(-1);
                            if (rNo < 0)
                            {
                                heatReader.Close();
                                return szHeatID;
                            }
                            // rNo equals the current round here, so couples move to the heat one
                            // round lower.
                            PromoteCouples(rNo - 1);
                        }
                        else
                        {
                            calcFinal();
                            PlaceCouples();
                        }
                    }
                }
                heatReader.Close();
            }
            catch (Exception ex)
            {
                Global.WriteSystemLog(ex.Message);
            }
            return "";
        }

        private void calcLoad(bool fByPlace)
        {
            calcLoad(fByPlace, odbcCon);
        }

        private void calcLoad(bool fByPlace, OdbcConnection con)
        {
            try
            {
                // Every buffer is reset so nothing from an earlier heat remains: mark rows are
                // zero-filled and competitor slots later set to int.MaxValue.
                rgiJudge = new byte[90];

                for (int i = 0; i < 900; i++)
                {
                    rgchClear[i] = '0';
                }
                for (int i = 0; i < 600; i++)
                {
                    rgMax[i] = int.MaxValue;
                    rgfDQ[i] = 0;
                    rgrgbMarks[i] = new byte[900];
                    rgrgchMarks[i] = new char[900];
                    rgbClear.CopyTo(rgrgbMarks[i], 0);
                }
                OdbcCommand qry = new OdbcCommand("SELECT szdances, szjudges FROM " + m_szDate + "dbheat WHERE uidheat=" +
                    m_uidheat, con);
                OdbcDataReader r = qry.ExecuteReader();
                if (r.Read())
                {
                    m_szDancePr = r.GetString(0).Trim();

                    int n;
                    string szT;
                    string szJ;

                    m_szJ = szJ = r.GetString(1);
                    m_cJudge = 0;
                    // Judges arrive as a comma list of numbers; "12, 15" gives slots 2 and 5, so
                    // with 2 dances judge 15's second-dance mark is byte 5 * 2 + 1 = 11. The
                    // arrays hold at most 90 judges.
                    while (szJ.Length > 0)
                    {
                        n = szJ.IndexOf(',');
                        if (n > 0)
                        {
                            szT = szJ.Substring(0, n);
                            m_szJudgePr[m_cJudge] = int.Parse(szT);
                            szJ = szJ.Substring(szJ.IndexOf(',') + 1).Trim();
                        }
                        else
                        {
                            szT = szJ;
                            m_szJudgePr[m_cJudge] = int.Parse(szT);
                            szJ = "";
                        }
                        rgiJudge[m_cJudge] = (byte)(m_szJudgePr[m_cJudge] - 10);
                        m_cJudge++;
                    }
                    // One character per dance, so the length of the trimmed dance string is the
                    // stride used in every mark buffer.
                    m_cDance = m_szDancePr.Length;
                }
                r.Close();

                // Only entries with some of fCheckin bits 0..2 set and bit 0x10 clear are loaded;
                // mrkcnt counts the characters of adjmarks that are not '0'.
                qry.CommandText = "SELECT wcno, adjMarks, iplace, length(adjmarks), fDisq, szNotes, length(replace(adjmarks,'0','')) as mrkcnt FROM " + m_szDate + "dbentry WHERE "+
                    "(fCheckin&7)!=0 " +
                    "AND (fCheckin&0x10)=0 AND uidht=" + m_uidheat + " ORDER BY ";
                // By-place loading orders rounds by mark count, most first, and finals by stored
                // place; wcno breaks remaining ties and is the only key otherwise.
                if (fByPlace)
                {
                    if (m_iRound > 0)
                        qry.CommandText += "mrkcnt desc, ";
                    else
                        qry.CommandText += "iPlace, ";
                }
                qry.CommandText += "wcno";
                r = qry.ExecuteReader();
                m_cCpl = 0;

                rgMax.CopyTo(rgCompNo, 0);
                rgRecall = new int[600];
                while (r.Read())
                {

                    // Each row is zeroed before GetBytes so a shorter adjMarks leaves no bytes
                    // from an earlier row in that slot.
                    rgbClear.CopyTo(rgrgbMarks[m_cCpl], 0);
                    r.GetBytes(1, 0, rgrgbMarks[m_cCpl], 0, 900);
                    rgCompNo[m_cCpl] = (Int32)r.GetInt64(0);
                    rgfDQ[m_cCpl] = (uint)r.GetInt64(4);
                    if (r.GetInt64(2) == 0)
                    {
                        rgRecall[m_cCpl] = 1;
                    }
                    // In a final, a row with empty adjMarks is not counted, so the next row
                    // overwrites its slot; m_szNotes ends up with the notes of the last row read.
                    if (m_iRound == 0)
                    {
                        if (Convert.ToInt64(r.GetValue(3)) > 0)
                            m_cCpl++;
                        m_szNotes = r.GetString(5);
                    }
                    else m_cCpl++;
                }
                r.Close();
            }
            catch (Exception ex)
            {
                Global.WriteSystemLog(ex);
            }
        }

        /// <summary>
        /// Moves recall results into the next round: rNo is the round number of the target heat in
        /// the same family, i.e. with uidheat or uidBase equal to uidlevel. Recalled couples are
        /// copied into that heat, iplace and per-dance notes are written for every couple when bit
        /// 0 of m_fHeat is clear, and the target's couple count is set. Needs calcRecall to have
        /// filled rgCRecall and rgDPlace.
        /// </summary>
        private void PromoteCouples(int rNo)
        {
            string foo = "";
            ulong uidheat = m_uidheat;
            ulong uidheat_v = 0,
                uidlevel = uidheat;
            bool RunOff = false,
                fDirect = false,
                fFinal = true;
            UInt32 fmask = 0;
            OdbcCommand needs = new OdbcCommand("", odbcCon);
            // Ids below 0x00FFFFFF fall back to m_uidBase, the value the family's heats share as
            // uidheat or uidBase.
            if (uidlevel < 0x00FFFFFF) uidlevel = m_uidBase;
            OdbcDataReader res;

            //
            //  For recall in a prelim heat, clear all entries from the no recall heat and the direct final json to
            //  reset the promotions in case the recall is changed.
            //
            ulong fjF = 0;
            // Bit 0 of the current heat's fflags marks a direct heat.
            if (uidheat > 0x00FFFFFF)
            {
                needs.CommandText = "SELECT fflags FROM dbheat WHERE uidheat=" + uidheat;
                res = needs.ExecuteReader();
                if (res.Read())
                {
                    fDirect = (res.GetInt64(0) & 1) > 0;
                }
                res.Close();
            }
            // For a direct heat the target drops by one: couples not recalled go to the heat at
            // round rNo and recalled ones to round rNo - 1. fRun above 1 in either heat marks a
            // runoff, which blocks the delete and inserts below.
            if (fDirect && rNo > 0)
            {
                needs.CommandText = "SELECT uidheat, fRun from dbheat WHERE uidheat >" + (0xFFFF).ToString() + " AND iround=" + (rNo) + " AND " +
                "(uidheat =" + uidlevel + " OR uidBase=" + uidlevel + ")";
                res = needs.ExecuteReader();
                if (res.Read())
                {
                    fjF = (UInt64)res.GetInt64(0);
                    RunOff = res.GetInt64(1) > 1;
                }
                res.Close();
                rNo--;
            }

            // Get recall heat
            string szJudges = "";
            // && binds before ||, so the dance filter applies to any id with an 'a' low byte, and
            // to a 'q' low byte only above 0x00FFFFFF.
            if (uidlevel > 0x00FFFFFF && (uidlevel & 0xff) == 'q' || (uidlevel & 0xff) == 'a')
                szJudges = " AND szdances='" + SqlText(m_szDances) + "' ";
            needs.CommandText = "SELECT uidheat, fRun from dbheat WHERE uidheat >" + (0x1FFFF).ToString() + szJudges + " AND iround=" + (rNo) + " AND " +
                "(uidheat =" + uidlevel + " OR uidBase=" + uidlevel + ")";
            res = needs.ExecuteReader();
            if (res.Read())
            {
                uidheat_v = (UInt64)res.GetInt64(0);
                RunOff = RunOff || res.GetInt64(1) > 1;
                if (RunOff) fFinal = false;
            }
            res.Close();

            // Only a target id within [0xFFFF, 0x00FFFFFF) is processed; with no matching heat
            // uidheat_v stays 0 and nothing is written.
            if (uidheat_v >= 0xFFFF && uidheat_v < 0x00FFFFFF)
            {
                if (rNo == 1) fmask = 7;
                else fmask = 7;
                //
                // Copy/refresh all entries from the normal redirect to the no markup paths
                //
                string copyCpl = "SELECT cast(concat(',',wcno,',',lidlead,',',lidfollow,',',leown,',',"+fmask+") as char) as cpl FROM dbentry WHERE "+
                        "uidht=" + uidheat + " AND wcno=";
                // The row text from copyCpl starts with a comma, so appending it and ")" completes
                // these VALUES lists, with uidht and uidgp both set to the target heat id.
                string copyOut = "INSERT IGNORE INTO dbentry (uidht, uidgp, wcno, lidlead, lidfollow, leown, fCheckin) VALUES ("+
                        fjF + "," + fjF;
                // For a direct heat, couples copied into uidheat_v also get bit 8 in fCheckin, the
                // bit that lets rows survive the delete below.
                if (fDirect) fmask |= 8;
                string fcopyCpl = "SELECT cast(concat(',',wcno,',',lidlead,',',lidfollow,',',leown,',',"+fmask+") as char) as cpl FROM dbentry WHERE "+
                        "uidht=" + uidheat + " AND wcno=";
                string fcopyOut = "INSERT IGNORE INTO dbentry (uidht, uidgp, wcno, lidlead, lidfollow, leown, fCheckin) VALUES ("+ // fCheckin
                        uidheat_v + "," + uidheat_v;

                string UPD_DE = "UPDATE dbentry SET fCheckin=fCheckin|" + 4 + ", iplace=";
                string UPD_WHERE = " WHERE uidht=" + uidheat + " AND wcno=";

                // INSERT IGNORE below skips rows that already exist, so rows kept by bit 8 are not
                // duplicated.
                needs.CommandText = "DELETE FROM dbentry WHERE (fCheckin&"+8+")=0 AND (uidht=" + uidheat_v + " OR uidht=" + (fjF) + ")";
                if (fFinal)
                    Global.ExecuteNonQuery(needs);

                for (int i = 0; i < m_cCpl; i++)
                {
                    // rgCRecall 0 means recalled; this relies on rgCRecall and rgCompNo sharing
                    // competitor-number order.
                    if (rgCRecall[i] == 0)
                    {
                        needs.CommandText = fcopyCpl + rgCompNo[i];
                        res = needs.ExecuteReader();
                        if (res.Read())
                        {
                            foo = res.GetString(0);
                        }
                        res.Close();
                        if (foo.Length > 0)
                        {
                            needs.CommandText = fcopyOut + foo + ")";
                            if (fFinal)
                                Global.ExecuteNonQuery(needs);
                        }
                    }
                    else if(fDirect && fjF < 0x00FFFFFF && fjF >= 0xFFFF)
                    {
                        needs.CommandText = copyCpl + rgCompNo[i];
                        res = needs.ExecuteReader();
                        if (res.Read())
                        {
                            foo = res.GetString(0);
                        }
                        res.Close();
                        if (foo.Length > 0)
                        {
                            needs.CommandText = copyOut + foo + ")";
                            if (fFinal)
                                Global.ExecuteNonQuery(needs);
                        }
                    }
                    // With bit 0 of m_fHeat clear, iplace becomes the rgCRecall value (0 when
                    // recalled) and szNotes the dance places joined by commas, e.g. 7,8,7 for
                    // three dances, or empty for recalled couples.
                    if ((m_fHeat&1) == 0)
                    {
                        string szNotes = ", szNotes='";
                        if (rgCRecall[i] > 0)
                        {
                            for (int j = 0; j < m_cDance; j++)
                            {
                                szNotes += rgDPlace[j][i] + ",";
                            }
                            szNotes = szNotes.TrimEnd(new char[] { ',' });
                        }
                        szNotes += "'";
                        needs.CommandText = UPD_DE + rgCRecall[i] + szNotes + UPD_WHERE + rgCompNo[i];
                        Global.ExecuteNonQuery(needs);
                    }
                }

                // The target heat's couple count becomes the number recalled.
                needs.CommandText = "UPDATE dbheat SET wccouples=" + m_cRecall + " WHERE uidheat=" + uidheat_v;
                Global.ExecuteNonQuery(needs);

                // Fills wcno in the target heat from dbcomp's wcompno, matched on the lead; errors
                // from this step are ignored.
                needs.CommandText = "UPDATE dbcomp, dbentry SET wcno=wcompno WHERE uidht=" + uidheat_v + " AND lidlead=lidno";
                try
                {
                    Global.ExecuteNonQuery(needs);
                }
                catch
                {
                }
            }
        }

        /// <summary>
        /// Ranks couples by total recall marks and recalls the top m_cRecall. When a tie crosses
        /// the cut, fFlag -1 stores its bounds in Global.wRecallMax/wRecallMin and returns -1,
        /// while 0 or 1 take m_mid as the cut and store the new count, 1 also adding a round. Then
        /// fills rgCRecall and rgDPlace and returns the current round, or one more if a round was
        /// added.
        /// </summary>
        private int calcRecall(int fFlag)
        {
            rgCRecall = new int[m_cCpl];
            bool fAddRo = fFlag == 1;
            //
            // Time to create marks grid for judges marks specific to dances.
            //
            rgDPlace = new int[m_cDance][];
            int firstRecall;
            for (int i = 0; i < m_cDance; i++)
            {
                rgDPlace[i] = new int[m_cCpl];
            }
            int[] rgCompNoSort = new int[m_cCpl];
            for (int i = 0; i < m_cCpl; i++)
            {
                rgCRecall[i] = 0;
                rgCompNoSort[i] = rgCompNo[i];
                for (int j = 0; j < m_cJudge; j++)
                {
                    for (int k = 0; k < m_cDance; k++)
                    {
                        // Each mark byte minus '0' adds to the couple's total and its dance total;
                        // bytes below '0', such as zero fill, add 0.
                        int score = rgrgbMarks[i][(rgiJudge[j] * m_cDance) + k] - '0';

                        if (score < 0)
                            score = 0;

                        rgDPlace[k][i] += score;
                        rgCRecall[i] += score;
                    }
                }
            }

            // Sorting by total keeps rgCompNoSort aligned and puts the highest totals at the top
            // indexes, so recalled couples are rows rPos and above, e.g. rPos 6 for 12 couples
            // recalling 6.
            Array.Sort(rgCRecall, rgCompNoSort);
            int rPos = m_cCpl - m_cRecall;
            if (rPos < 0) rPos = 0;
            int p = rPos, relg, elg, iRoundNext = m_iRound;
            // relg runs up and elg down over rows equal to the total at the cut: with rows 4..7
            // equal and rPos 6, relg is 7 and elg 4. The tie matters only if it reaches below
            // rPos.
            for (relg = p; relg + 1 < m_cCpl && rgCRecall[rPos] == rgCRecall[relg + 1]; relg++) ;
            for (elg = relg; elg > 0 && rgCRecall[rPos] == rgCRecall[elg - 1]; elg--) ;
            if ((relg != elg)&& elg < rPos) // a tie with a couple marked ok to recall
            {
                if (fFlag < 0)
                {
                    Global.wRecallMax = (int)elg;
                    Global.wRecallMin = (int)relg;
                    return -1;
                }
                // The new round's uidheat is one more than the largest id below 0x00FFFFFF.
                OdbcCommand qry = new OdbcCommand("SELECT max(uidheat) FROM dbheat WHERE uidheat<" + 0x00FFFFFF, odbcCon);
                if (fAddRo)
                {
                    ulong pr_uidheat = m_uidheat,
                        uidlevel = 0;
                    string szP = "";
                    OdbcDataReader res = qry.ExecuteReader();
                    if (res.Read()) uidlevel = (ulong)(res.GetInt64(0) + 1);
                    res.Close();

                    if (pr_uidheat < 0x00FFFFFFul) pr_uidheat = m_uidBase;

                    // The new heat copies its fields from the family's final (iRound 0), with fRun
                    // 1, wcurord + 4 and one more round.
                    qry.CommandText = "SELECT wheatno, wcurord, szdances, sznotes, szjudges, szprizeval, wcurses, crounds FROM dbheat WHERE iRound=0 and uidBase=" + pr_uidheat;
                    res = qry.ExecuteReader();
                    if (res.Read())
                    {
                        szP = "INSERT INTO dbheat (szdances, wcurses, uidBase, fRun, wheatno, wcurord, uidheat, sznotes, szjudges, szprizeval,crounds ) VALUES (";
                        szP += "'" + SqlText(res.GetString(2)) + "', " + res.GetInt64(6) + ", " + pr_uidheat + ", 1, " + res.GetInt64(0) + ", " +
                            (res.GetInt64(1) + 4) + ", " + uidlevel + ",'" + SqlText(res.GetString(3)) + "','" + SqlText(res.GetString(4)) + "','" + SqlText(res.GetString(5)) + "'," + (res.GetInt64(7) + 1) + ")";
                    }
                    res.Close();
                    // All heats of the family move up one round before the insert, so the new row
                    // is not shifted by this update.
                    qry.CommandText = "UPDATE dbheat SET cRounds=cRounds+1, iRound=iRound+1 WHERE uidheat=" + pr_uidheat + " OR uidBase=" + pr_uidheat;
                    Global.ExecuteNonQuery(qry);
                    if (szP.Length > 0)
                    {
                        qry.CommandText = szP;
                        Global.ExecuteNonQuery(qry);
                    }
                    iRoundNext++;
                }
                // The chosen cut replaces the count: m_mid 8 with 12 couples recalls 4.
                rPos = m_mid;
                m_cRecall = m_cCpl - rPos;
                qry.CommandText = "UPDATE dbheat SET wcrecall=" + m_cRecall + " WHERE uidheat=" + m_uidheat;
                Global.ExecuteNonQuery(qry);
            }
            Int32 oldCount = rgCRecall[0], total;
            total = m_cCpl;
            // With heat flag bit 2, places count from the number of entries in the base heat
            // instead of this heat's couples.
            if ((m_fHeat & 2) != 0)
            {
                firstRecall = Int32.Parse(new OdbcCommand("SELECT count(*) FROM dbentry WHERE uidht=" +
                    m_uidBase + " AND fcheckin&" + 0x10 + "=0", odbcCon).ExecuteScalar().ToString());
                total = firstRecall;
            }
            // Couples not recalled are placed from the top down, and tied totals share the best
            // place of their group: with total 12 and rPos 6, row 5 gets 7, and row 4 also gets 7
            // if its total equals row 5's, else 8.
            int rSpot = total - rPos + 1;
            for (int i = m_cCpl - 1; i >= 0; i--)
            {
                if (i >= rPos)
                {
                    rgCRecall[i] = 0;
                }
                else
                {
                    if (rgCRecall[i] != oldCount)
                        rSpot = total - i;
                    oldCount = rgCRecall[i];
                    rgCRecall[i] = rSpot;
                }
            }
            // Sorting by competitor number restores the order calcLoad(false) gave rgCompNo.
            Array.Sort(rgCompNoSort, rgCRecall);
            for (int i = 0; i < m_cCpl; i++)
            {
                // Recalled couples get int.MaxValue in every dance so they sort to the top and are
                // skipped in the per-dance placing.
                if (rgCRecall[i] == 0)
                {
                    for (int j = 0; j < m_cDance; j++)
                    {
                        rgDPlace[j][i] = Int32.MaxValue;
                    }
                }
            }
            // Each dance is ranked the same way as the totals, then put back into competitor order
            // so rgDPlace[dance][i] matches rgCompNo[i].
            for (int i = 0; i < m_cDance; i++)
            {
                Array.Sort(rgDPlace[i], rgCompNoSort);
                oldCount = rgDPlace[i][0];
                rSpot = total - rPos + 1;
                for (int j = m_cCpl - 1; j >= 0; j--)
                {
                    if (rgDPlace[i][j] < Int32.MaxValue)
                    {
                        if (rgDPlace[i][j] != oldCount)
                            rSpot = total - j;
                        oldCount = rgDPlace[i][j];
                        rgDPlace[i][j] = rSpot;
                    }
                }
                Array.Sort(rgCompNoSort, rgDPlace[i]);
            }
            return iRoundNext;
        }

        /// <summary>
        /// Writes each couple's final place and notes: iplace gets the final place, floored for a
        /// single dance so a shared 2.5 stores 2, and sznotes gets the dance places or rating score
        /// followed by the tie rules applied, e.g. "1, 2, 1, R10". Needs calcFinal first.
        /// </summary>
        private void PlaceCouples()
        {
            string UPD_DE = "UPDATE dbentry SET fCheckin=fCheckin|" + 4 + ", iplace=";
            string UPD_WHERE = " WHERE uidht=" + m_uidheat + " AND wcno=";
            for (int i = 0; i < m_cCpl; i++)
            {
                string sznotes = "";
                if ((m_fHeat & 0x20000) != 0)
                {
                    sznotes += " Score: " + m_rgFinalSum[i][m_cDance+1].ToString("##0.00") + ", ";
                }
                else
                {
                    for (int j = 0; j < m_cDance; j++)
                    {
                        sznotes += m_rgFinalSum[i][j] + ", ";
                    }
                }
                int j2;
                // Rule columns come in pairs from m_cDance + 2; a couple with a value there had
                // that step applied, shown with the summary row's rule number, and the next pair
                // is skipped when it holds the same rule number.
                for (j2 = m_cDance + 2; j2 < iOffsetRule; j2 += 2)
                {
                    if (m_rgFinalSum[i][j2] >= 0)
                    {
                        sznotes += "R" + m_rgFinalSum[m_cCpl][j2] + ", ";
                        if (m_rgFinalSum[m_cCpl][j2] == m_rgFinalSum[m_cCpl][j2 + 2])
                            j2 += 2;
                    }

                }
                // Drops the trailing ", ".
                sznotes = sznotes.Substring(0, sznotes.Length - 2);

                OdbcCommand qry = new OdbcCommand("", odbcCon);
                qry.CommandText = UPD_DE;
                if (m_cDance == 1)
                {
                    qry.CommandText += Math.Floor(m_rgFinalSum[i][m_cDance]);
                }
                else
                {
                    qry.CommandText += m_rgFinalSum[i][m_cDance];
                }
                qry.CommandText += ", sznotes='" + sznotes + "'" + UPD_WHERE + rgCompNo[i];
                Global.ExecuteNonQuery(qry);
            }
        }

        /// <summary>
        /// Finds the next place in one dance by scanning columns 1st, 1st-2nd, and so on: the
        /// unplaced couple with a majority at the lowest column wins, with more judges first and
        /// then the lower sum of those marks. Couples still equal at the last column share the
        /// average of their places. Returns the last place used, so the caller continues after it.
        /// </summary>
        private int DancePlacement(int iDance, int PosCur, byte[] rgfPlaced)
        {
            int cpl, i;
            int largest = m_iCplc = -1;
            byte[] rgfConsidered = new byte[m_cCpl];
            bool fTieBreak = false;
            // Possible first place couples are all those with the majority value...
            for (i = 0; i < m_cCpl; i++)
            {
                rgfConsidered[i] = 1;
            }
            for (i = 0; i < m_cCpl; i++) // Find the largest majority value
            {
                for (cpl = 0; cpl < m_cCpl; cpl++)
                {
                    if (rgfPlaced[cpl] != 1)
                    {
                        // Majority reached at column i by a couple not yet placed in this dance.
                        if (dcmFinal[iDance][cpl][i][0] >= m_Majority && dcmFinal[iDance][cpl][m_cCpl][0] == 0)
                        {
                            if (largest < 0 || dcmFinal[iDance][cpl][i][0] > dcmFinal[iDance][largest][i][0])
                            {
                                for (int cpl2 = 0; cpl2 < m_cCpl; cpl2++)
                                {
                                    if (dcmFinal[iDance][cpl2][i][0] < dcmFinal[iDance][cpl][i][0])
                                    {
                                        rgfConsidered[cpl2] = 1;
                                    }
                                }
                                largest = cpl;
                                fTieBreak = false;
                            }
                            else if (dcmFinal[iDance][cpl][i][0] == dcmFinal[iDance][largest][i][0])
                            {
                                // Equal counts are compared by the sum of marks up to place i+1,
                                // built from count differences, e.g. counts 1 and 3 at columns 0
                                // and 1 give 1 + 2 * 2 = 5.
                                float curca, curL, L1s = 0;
                                curL = dcmFinal[iDance][cpl][0][0];
                                curca = dcmFinal[iDance][largest][0][0];
                                for (int x = 1; x <= i; x++)
                                {
                                    L1s = dcmFinal[iDance][cpl][x][0] - dcmFinal[iDance][cpl][x - 1][0];
                                    curL += L1s * (x + 1);
                                    L1s = dcmFinal[iDance][largest][x][0] - dcmFinal[iDance][largest][x - 1][0];
                                    curca += L1s * (x + 1);
                                }
                                dcmFinal[iDance][cpl][i][1] = curL;
                                dcmFinal[iDance][largest][i][1] = curca;
                                if (curL < curca)
                                {
                                    largest = cpl;
                                    if (fTieBreak)
                                    {
                                        for (int reset = 0; reset < m_cCpl; reset++)
                                        {
                                            rgfConsidered[reset] = 1;
                                        }
                                        fTieBreak = false;
                                    }
                                }
                                if (curL == curca)
                                {
                                    // Still equal: both are held as tied, and their next column is
                                    // flagged -1 in slot 1 so it is not cleared later.
                                    rgfConsidered[cpl] = 0;
                                    rgfConsidered[largest] = 0;
                                    if (dcmFinal[iDance][cpl][i + 1][1] == 0)
                                        dcmFinal[iDance][cpl][i + 1][1] = -1;
                                    if (dcmFinal[iDance][largest][i + 1][1] == 0)
                                        dcmFinal[iDance][largest][i + 1][1] = -1;
                                    fTieBreak = true;
                                }
                            }
                        }
                    }
                }
                // A tie leaves the column open and the scan moves on to the next one; only at the
                // last column do the tied couples get the average place, e.g. PosCur 3 with 2 tied
                // gives (6 + 1) / 2 = 3.5, and PosCur moves past them.
                if (fTieBreak)
                {
                    rgfPlaced = rgfConsidered;
                    if (i + 1 == m_cCpl)
                    {
                        int tied = 0;
                        for (int j = 0; j < m_cCpl; j++)
                        {
                            if (rgfConsidered[j] == 0)
                            {
                                tied++;
                            }
                        }
                        float pos = (PosCur * 2 + tied - 1);
                        pos /= 2;
                        for (int j = 0; j < m_cCpl; j++)
                        {
                            if (rgfConsidered[j] == 0)
                            {
                                largest = j;
                                dcmFinal[iDance][largest][m_cCpl][0] = pos;

                                for (int k = i + 1; k < m_cCpl; k++)
                                {
                                    if (dcmFinal[iDance][largest][k][1] == 0)
                                    {
                                        dcmFinal[iDance][largest][k][0] = 0;
                                    }
                                }
                            }
                        }
                        PosCur += tied - 1;
                    }
                    largest = -1;
                    fTieBreak = false;
                }
                else
                {
                    // A single winner takes PosCur, its later column counts are cleared unless
                    // slot 1 flags them, and the scan stops.
                    if (largest >= 0)
                    {
                        dcmFinal[iDance][largest][m_cCpl][0] = PosCur;
                        rgfPlaced[largest] = 1;
                        for (int j = i + 1; j < m_cCpl; j++) // Remove mjv's lower than last value.
                        {
                            if (dcmFinal[iDance][largest][j][1] == 0)
                            {
                                dcmFinal[iDance][largest][j][0] = 0;
                            }
                        }
                        break;
                    }
                    else if (m_cCpl == 1)
                    {
                        dcmFinal[iDance][0][m_cCpl][0] = 2f;
                        rgfPlaced[0] = 1;
                        break;
                    }
                }
            }
            return PosCur;
        }

        /// <summary>
        /// Gives final places by sum of dance places: the lowest sum among couples still at place 0
        /// takes place i + 1, every couple with that sum shares it, and i moves past them, so sums
        /// 5, 7, 7, 11 give 1, 2, 2, 4. Returns true when any place is shared.
        /// </summary>
        private bool RuleNine()
        {
            bool ties = false;
            int h;
            for (int i = 0; i < m_cCpl; )
            {
                h = 0;
                int place = h + i + 1;

                float floorVal = 2147483647f;
                for (int j = 0; j < m_cCpl; j++)
                {
                    if (m_rgFinalSum[j][m_cDance] == 0)
                    {
                        if (m_rgFinalSum[j][m_cDance + 1] < floorVal)
                        {
                            floorVal = m_rgFinalSum[j][m_cDance + 1];
                        }
                    }
                }
                for (int j = 0; j < m_cCpl; j++)
                {
                    if (floorVal == m_rgFinalSum[j][m_cDance + 1])
                    {
                        m_rgFinalSum[j][m_cDance] = place;
                        h++;
                    }
                }
                if (h > 1)
                    ties = true;
                i += h;
            }
            return ties;
        }

        /// <summary>
        /// For couples at this final place, counts the dances placed at or better than it (a shared
        /// 2.5 counts for place 3 through the ceiling) and sums those places, both starting at 1.
        /// Returns the number of couples at the place minus one, so a value above 0 means a tie.
        /// </summary>
        private int FindTies(int place)
        {
            m_rgTotalTie = new int[m_cCpl];
            m_rgSumTie = new float[m_cCpl];
            int numTie = 0;
            for (int i = 0; i < m_cCpl; i++)
            {
                if (m_rgFinalSum[i][m_cDance] == place)
                {
                    numTie++;
                    m_rgTotalTie[i]++;
                    m_rgSumTie[i]++;
                    for (int j = 0; j < m_cDance; j++)
                    {
                        if ((int)Math.Ceiling(m_rgFinalSum[i][j]) <= place)
                        {
                            m_rgTotalTie[i]++;
                            m_rgSumTie[i] += m_rgFinalSum[i][j];
                        }
                    }
                }
            }
            return numTie - 1;
        }

        /// <summary>
        /// For each shared place, the couple with most dances at or better than the place wins,
        /// then the lowest sum of those places; e.g. at place 2, counts of 2 and 1 leave the first
        /// couple at 2 and move the other to 3. Losers move down by the number of winners, and
        /// later places are checked again in the same pass. Several equal winners go on to
        /// RuleEleven.
        /// </summary>
        private void RuleTen()
        {
            for (int i = 0; i < m_cCpl; i++)
            {
                int place = i + 1;
                if (FindTies(place) > 0)
                {
                    int sumTie = 0, numDo = 0, posTie = 0;
                    float minSumT = 10000f;
                    for (int j = 0; j < m_cCpl; j++)
                    {
                        if (m_rgFinalSum[j][m_cDance] == place)
                        {
                            if (m_rgTotalTie[j] > posTie)
                            {
                                posTie = m_rgTotalTie[j];
                                minSumT = m_rgSumTie[j];
                                sumTie = 0;
                            }
                            if (m_rgTotalTie[j] == posTie)
                            {
                                if (minSumT > m_rgSumTie[j])
                                {
                                    minSumT = m_rgSumTie[j];
                                    sumTie = 0;
                                }
                                if (minSumT == m_rgSumTie[j])
                                {
                                    sumTie++;
                                }
                            }
                        }
                    }

                    // The summary row records rule 10 in the current column pair; stored counts
                    // and sums drop the 1 that FindTies starts from.
                    m_rgFinalSum[m_cCpl][iOffsetRule] = 10;
                    for (int j = 0; j < m_cCpl; j++)
                    {
                        if (m_rgFinalSum[j][m_cDance] == place)
                        {
                            if (m_rgTotalTie[j] == posTie && m_rgSumTie[j] == minSumT)
                            {
                                m_rgFinalSum[j][iOffsetRule] = m_rgTotalTie[j] - 1;
                                if (m_rgFinalSum[j][iOffsetRule] > 0)
                                    m_rgFinalSum[j][iOffsetRule + 1] = m_rgSumTie[j] - 1;
                                m_rgFinalSum[j][m_cDance] = place;
                                numDo++;
                            }
                            else if (m_rgTotalTie[j] > 0)
                            {
                                m_rgFinalSum[j][iOffsetRule] = m_rgTotalTie[j] - 1;
                                if (m_rgFinalSum[j][iOffsetRule] > 0)
                                    m_rgFinalSum[j][iOffsetRule + 1] = m_rgSumTie[j] - 1;
                                m_rgFinalSum[j][m_cDance] = place + sumTie;
                            }
                        }
                    }
                    iOffsetRule += 2;
                    if (numDo > 1)
                    {
                        RuleEleven(place, numDo);
                    }
                }
            }
        }

        /// <summary>
        /// Breaks a remaining tie at place using marks over all dances: for column i, each tied
        /// couple's count of marks from 1 to i and their sum are stored. The first column where a
        /// best couple (most marks reaching m_Majority, then lowest sum) is not matched by all
        /// cUnbroken couples decides: winners keep the place and the rest get place + 1.
        /// </summary>
        private void RuleEleven(int place, int cUnbroken)
        {
            for (int i = place; i <= m_cCpl; i++)
            {
                int numBest = 0,
                    bestMaj = 0,
                    bestSum = int.MaxValue;
                bool fZero = false;
                m_rgFinalSum[m_cCpl][iOffsetRule] = 11;
                m_rgFinalSum[m_cCpl][iOffsetRule + 1] = i;
                for (int j = 0; j < m_cCpl; j++)
                {
                    if (m_rgFinalSum[j][m_cDance] == place)
                    {
                        int totM = 0,
                            totS = 0;
                        for (int judge = 0; judge < m_cDance; judge++)
                        {
                            for (int judge2 = 0; judge2 < m_cJudge; judge2++)
                            {
                                int score = rgrgbMarks[j][(rgiJudge[judge2] * m_cDance) + judge] - '0';
                                if (score > 0 && score <= i)
                                {
                                    totM++;
                                    totS += score;
                                }
                            }
                        }
                        m_rgFinalSum[j][iOffsetRule] = totM;
                        m_rgFinalSum[j][iOffsetRule + 1] = totS;
                        // With 5 judges and 2 dances the majority is 6; at i = 3 a couple with 6
                        // marks summing 14 beats one with 6 summing 15.
                        if (totM >= m_Majority)
                        {
                            if (totM > bestMaj)
                            {
                                bestMaj = totM;
                                bestSum = totS;
                                fZero = false;
                                numBest = 1;
                            }
                            else if (totM == bestMaj)
                            {
                                // fZero is set when couples with the best count differ in sum;
                                // without it the sum column of these couples is set to -1.
                                if (totS != bestSum)
                                    fZero = true;

                                if (totS < bestSum)
                                {
                                    bestSum = totS;
                                    numBest = 1;
                                }
                                else if (bestSum == totS)
                                    numBest++;
                            }
                        }
                    }
                }
                // No couple reached a majority, so the sums are cleared and the next column is
                // tried.
                if (bestMaj == 0)
                {
                    for (int j = 0; j < m_cCpl; j++)
                    {
                        m_rgFinalSum[j][iOffsetRule + 1] = -1;
                    }
                    iOffsetRule += 2;
                    continue;
                }
                else if (numBest == cUnbroken)
                {
                    for (int j = 0; j < m_cCpl; j++)
                    {
                        if (m_rgFinalSum[j][m_cDance] == place && m_rgFinalSum[j][iOffsetRule] == bestMaj)
                        {
                            m_rgFinalSum[j][m_cDance] = place;
                        }
                    }
                    iOffsetRule += 2;
                    continue;
                }
                for (int j = 0; j < m_cCpl; j++)
                {
                    if (m_rgFinalSum[j][m_cDance] == place)
                    {
                        if (m_rgFinalSum[j][iOffsetRule] == bestMaj &&
                           m_rgFinalSum[j][iOffsetRule + 1] == bestSum)
                        {
                            m_rgFinalSum[j][m_cDance] = place;
                        }
                        else
                        {
                            m_rgFinalSum[j][m_cDance] = place + 1;
                        }
                        if (!fZero)
                        {
                            m_rgFinalSum[j][iOffsetRule + 1] = -1;
                        }
                    }
                }
                iOffsetRule += 2;
                break;
            }
        }
        //
        // calcFinal - for heats that are not recalls
        //
        private void calcFinal()
        {
            // Ids above 0xffffff with a low byte of 0x80 or more are not computed.
            if (m_uidheatCur > 0xffffff && (m_uidheatCur & 0xff) >= 0x80)
                return;

            int finalSummIdx = 0;
            // Rows are indexed like rgCompNo, in load order.
            m_rgFinalSum = new float[m_cCpl + 1][];
            // add room for maj, sum and lvl on index m_cCpl 
            m_rgFinalSum[m_cCpl] = new float[50];
            // Rating path for flag 0x20000 fills only row 0: each dance's judge average maps to
            // wRateBase + (average - 1) * flRateInc, e.g. marks 3, 4, 5 give base + 3 * inc, and
            // the overall score uses the average over all dances and judges.
            if ((m_fHeat & 0x20000) != 0)
            {
                m_rgFinalSum[finalSummIdx] = new float[50];
                int totS = 0;
                for (int j = 0; j < m_cDance; j++)
                {
                    int sum = 0;
                    for (int i = 0; i < m_cJudge; i++)
                    {
                        sum += (int)(rgrgbMarks[finalSummIdx][(rgiJudge[i] * m_cDance) + j] - 48);
                    }
                    m_rgFinalSum[finalSummIdx][j] = Global.wRateBase + ((sum / (float)m_cJudge) - 1) * Global.flRateInc;
                    totS += sum;
                }
                m_rgFinalSum[finalSummIdx][m_cDance] = 1.0f;
                m_rgFinalSum[finalSummIdx][m_cDance + 1] = (float)Global.wRateBase + (((totS / (m_cJudge * (float)m_cDance)) - 1) * Global.flRateInc);
            }
            else
            {
                m_Majority = (int)Math.Floor(m_cJudge / 2.0f) + 1;//Determines majority of a tally wins.
                // dcmFinal is sized by dance, couple, m_cCpl columns plus the placed slot, and a
                // pair of values.
                dcmFinal = new float[m_cDance][][][];
                for (int i = 0; i < m_cDance; i++)
                {
                    dcmFinal[i] = new float[m_cCpl][][];
                    for (finalSummIdx = 0; finalSummIdx < m_cCpl; finalSummIdx++)
                    {
                        dcmFinal[i][finalSummIdx] = new float[m_cCpl + 1][];
                        for (int j = 0; j < m_cCpl + 1; j++)
                        {
                            dcmFinal[i][finalSummIdx][j] = new float[2];
                        }
                    }
                }

                for (int i = 0; i < m_cDance; i++)
                {
                    for (finalSummIdx = 0; finalSummIdx < m_cCpl; finalSummIdx++)
                    {
                        for (int j = 0; j < m_cJudge; j++)
                        {
                            // A mark '3' gives 2 and counts the judge in columns 2 and up, so
                            // marks 1, 2, 1 give counts 2, 3, 3 and so on; bytes below '1' add
                            // nothing.
                            int mark = rgrgbMarks[finalSummIdx][(rgiJudge[j] * m_cDance) + i] - '1';
                            if (mark >= 0)
                            {
                                for (int k = mark; k < m_cCpl; k++)
                                {
                                    dcmFinal[i][finalSummIdx][k][0]++;
                                }
                            }
                        }
                    }
                    byte[] rgfPlaced = new byte[m_cCpl];
                    // DancePlacement returns the last place it filled, and the loop's increment
                    // moves on to the next free place.
                    for (int j = 1; j <= m_cCpl; j++)
                    {
                        j = DancePlacement(i, j, rgfPlaced);
                        if (m_iCplc >= 0)
                        {
                            rgfPlaced[m_iCplc] = 1;
                        }
                    }
                }
                for (finalSummIdx = 0; finalSummIdx < m_cCpl; finalSummIdx++)
                {
                    // fDisq above 3 holds 2-bit codes from bit 2: a nonzero first code other than
                    // 3 is copied to every dance, and a zero first code means per-dance codes
                    // follow it. Code 1 adds 2 to that dance's place, code 2 sets it to m_cCpl +
                    // 1, and other codes change nothing; fDisq 8 gives code 2 in each dance.
                    if (rgfDQ[finalSummIdx] > 3)
                    {
                        uint z = rgfDQ[finalSummIdx] >> 2;
                        if ((z&3) != 0)
                        {
                            uint q = z & 3;
                            if (q != 3)
                                for (int w = 0; w < m_cDance; w++)
                                    z |= (q << (w * 2));
                        }
                        else
                            z >>= 2;
                        for (int q = 0; q < m_cDance; q++)
                        {
                            if ((z & 3) == 1)
                            {
                                dcmFinal[q][finalSummIdx][m_cCpl][0] += 2;
                            }
                            else if ((z&3) == 2)
                            {
                                dcmFinal[q][finalSummIdx][m_cCpl][0] = m_cCpl + 1;
                            }
                            z >>= 2;
                        }
                    }
                }
                // Rule columns start right after the final-place and sum columns.
                iOffsetRule = m_cDance + 2;

                for (finalSummIdx = 0; finalSummIdx < m_cCpl; finalSummIdx++)
                {
                    m_rgFinalSum[finalSummIdx] = new float[50];
                    // -1 marks a rule column that is not used.
                    for (int j = iOffsetRule; j < 50; j++)
                    {
                        m_rgFinalSum[finalSummIdx][j] = -1;
                    }
                    for (int i = 0; i < m_cDance; i++)
                    {
                        m_rgFinalSum[finalSummIdx][i] = dcmFinal[i][finalSummIdx][m_cCpl][0];
                        // A couple unplaced in a dance has its sum set to 100 at that point, and
                        // later dances still add to it.
                        if (dcmFinal[i][finalSummIdx][m_cCpl][0] == 0)
                        {
                            m_rgFinalSum[finalSummIdx][m_cDance + 1] = 100f;
                        }
                        else
                            m_rgFinalSum[finalSummIdx][m_cDance + 1] += dcmFinal[i][finalSummIdx][m_cCpl][0];
                    }
                }

                // Several dances are settled by sum in RuleNine and, when a place is shared, by
                // the tie rules with a majority over all marks, e.g. 5 judges times 3 dances need
                // 8.
                if (m_cDance > 1)
                {
                    if (RuleNine())
                    {
                        m_Majority = (int)Math.Floor((m_cJudge * m_cDance) / 2.0f) + 1;
                        RuleTen();
                    }
                }
                else
                {
                    // With one dance the dance place is the final place, including averaged ties
                    // such as 2.5.
                    for (int j = 0; j < m_cCpl; j++)
                    {
                        m_rgFinalSum[j][m_cDance] = dcmFinal[0][j][m_cCpl][0];
                    }
                }
            }
        }
    }
}
