/*
 * Holds the numeric limits and flag constants the pages share with the database: id ceilings, grid
 * row counts, login privilege bits, heat and entry flag words, device state characters, style
 * number ranges, web option bits, membership masks and e-mail preference bits. Most values are
 * single bits or bit fields, combined with | and tested with &, so a flag's meaning depends on the
 * stored word it is applied to. EventDetails, for example, tests fheat.fActive against a heat's
 * frun column and fEntry.fScr against an entry's fCheckin column.
 */
using System.Data.Odbc;
using System.Web.Hosting;
using System;
using System.Web;
using System.Collections.Generic;

namespace Onsite_Server
{
    /// <summary>
    /// Each ceiling is a power of two minus one: 255 fills 8 bits, 65535 16 bits, 131071 17 bits
    /// and 16777215 24 bits.
    /// </summary>
    public class idRange // generated from osyslimit
    {
        public const uint Sessions = 255;
        public const uint Breaks = 65535;
        public const uint Segments = 131071;
        public const uint Rounds = 16777215;
    }
    /// <summary>
    /// The products give 90 judges, 900 marks and 600 couples.
    /// </summary>
    public class cLimit // for application gridview row count,
    {
        public const int judges = 15 * 6;
        public const int marks = 15 * 6 * 10;
        public const int couples = 10 * 60;
    }
    /// <summary>
    /// Each privilege is one bit, and a login's privileges are combined into a single int; 0x0800
    /// has no name here.
    /// </summary>
    public class loginPriv
    {
         public const int fOrg = 0x0001;       /* setup event param */
         public const int fSetup = 0x0002;      /* setup event param */
         public const int fBuild = 0x0004;      /* build heats */
         public const int fTicket = 0x0008;     /* register */
         public const int fOfficials = 0x0010;  /* register official */
         public const int fReg = 0x0020;        /* register */
         public const int fSched = 0x0040;      /* Off+On-Site MC */
         public const int fChair = 0x0080;      /* Chair, SA, SO */
         public const int fEmCee = 0x0100;      /* MC */
         public const int fScrut = 0x0200;      /* scrutineer */
         public const int fReports = 0x0400;    /* preview results, check in */
         public const int fEmail = 0x1000;      /* email in sync */
         public const int fChecks = 0x2000;     /* all check reports */
         public const int fMusic = 0x4000;      /* music */
         public const int fFinance = 0x8000;    /* finance */
    }
    /// <summary>
    /// Several fields share one 32-bit word and are separated by masks; divmask 0xF8000000 covers
    /// exactly the five division bits proam, am, pro, gent and lady.
    /// </summary>
    public class fheat
    {
        public const uint pro = 0x20000000;
        public const uint am = 0x40000000;
        public const uint proam = 0x80000000;

        public const uint gent = 0x10000000;
        public const uint lady = 0x08000000;

        public const uint pag = (uint)0x00000090;
        public const uint pal = (uint)0x00000088;
        public const uint prof = (uint)0xB2000000;

        public const uint divmask = (uint)0xF8000000;

        /// <summary>
        /// combmask is 0x18000000, the gent and lady bits together.
        /// </summary>
        public const uint combmask = (gent + lady);

        public const uint mixedG = (am + gent);
        public const uint mixedL = (am + lady);

        /// <summary>
        /// StuStu sets proam, pro and gent, which is 0xB0000000.
        /// </summary>
        public const uint StuStu = (uint)(proam + pro + gent);
        public const uint IsAm = (uint)am; //Am couple, non-Pro
        public const uint youth = (uint)0x00200000;
        public const uint adult = (uint)0x00400000;
        public const uint notam = (uint)0x00800000;

        /// <summary>
        /// sklmask 0xB800 covers bits 11 to 13, which hold the levels newc 0x2000, brnz 0x2800,
        /// silv 0x3000 and gold 0x3800, plus bit 15 for open 0x8000.
        /// </summary>
        public const uint sklmask = (uint)0x0000B800;
        public const uint newc = (uint)8 * 1024;
        public const uint brnz = (uint)10 * 1024;
        public const uint silv = (uint)12 * 1024;
        public const uint gold = (uint)14 * 1024;

        public const uint open = (uint)16 * 1024 * 2;
        public const uint scho = (uint)16 * 1024;

        //Syllabus styles
        public const uint stymask = (uint)0x00000070;

        /// <summary>
        /// Styles are 3-bit values in bits 4 to 6 under stymask 0x70; solo 0x80 sits just above
        /// that field, and fSingle is 0x8E.
        /// </summary>
        public const uint standard = (uint)0x00000010;
        public const uint latin = (uint)0x00000020;
        public const uint smooth = (uint)0x00000030;
        public const uint rhythm = (uint)0x00000040;
        public const uint alt = (uint)0x00000050;
        public const uint club = (uint)0x00000060;
        public const uint country = (uint)0x00000070;
        public const uint solo = (uint)0x00000080;     //  0x00Rr rrrr  r:round per dance

        public const uint fSingle = (uint)(solo + 14);

        public const uint nil = (uint)0;
        /// <summary>
        /// From here to fOpenMark, each value is a separate single-bit flag; fSplit, 12, is both
        /// floor bits together.
        /// </summary>
        public const uint frepechage = (uint)1;
        public const uint fredance = (uint)2;
        public const uint fFloorA = (uint)4;
        public const uint fFloorB = (uint)8;
        public const uint fSplit = (uint)(fFloorA + fFloorB);

        public const uint fAutoPop = (uint)16;
        public const uint fBookMark = (uint)32;
        public const uint fInfrCalc = (uint)64;
        public const uint fJudgePanel = (uint)128;
        public const uint fAgeExc = (uint)256;
        public const uint fSklExc = (uint)512;
        public const uint fMaxExc = (uint)1024;

        public const uint fSchChk = (uint)65536;
        public const uint fRateSingle = (uint)131072;
        public const uint fPeoples = (uint)262144;
        public const uint fOpenMark = (uint)524288;

        public const uint idFloor = (uint)0x00F00000;

        /// <summary>
        /// fActive 0x1000 is the bit EventDetails tests in frun before asking for the current
        /// dance. fHidden and fReady reuse the values 2 and 1 of fredance and frepechage, so a test
        /// must know which stored word it applies to.
        /// </summary>
        public const uint fActive = (uint)0x1000;
        public const uint fHidden = (uint)2;
        public const uint fReady = (uint)1;
    }
    /// <summary>
    /// EventDetails uses fScr 0x10 to leave an entry out of its checked-in and
    /// fCheckin-of-at-least-4 counts.
    /// </summary>
    public class fEntry
    {
        public const uint fnil = 0;
        public const uint fHim = 0x1;
        public const uint fHer = 0x2;
        public const uint fAll = 0x4;
        public const uint fBye = 0x8;
        public const uint fScr = 0x10;
        public const uint fRem = 0x20;
        public const uint fLef = 0x40;
        public const uint fRit = 0x80;
    }
    /// <summary>
    /// States are stored as single characters, not numbers.
    /// </summary>
    public class PadState
    {
        public const char good ='1'; //online
        public const char busy ='2'; //publishing
        public const char part ='3'; //partial synch
        public const char wait ='4'; //standby
        public const char err = '9'; //error
    }
    public class StatType
    {
        public const uint fnil = 0;
        public const uint fJudge = 1;
        public const uint fSched = 2;
    }
    /// <summary>
    /// Each style owns a block of 16 numbers whose start equals its fheat style value: StdMin 16
    /// equals standard 0x10, CntryMin 112 equals country 0x70, and NCMin 96 equals club 0x60 as
    /// well as IntlMulti.
    /// </summary>
    public class iStyles
    {
        public const int StdMin = 16;
        public const int StdMax = StdMin + 15;
        public const int LtnMin = 32;
        public const int LtnMax = LtnMin + 15;
        public const int SmtMin = 48;
        public const int SmtMax = SmtMin + 15;
        public const int RhyMin = 64;
        public const int RhyMax = RhyMin + 15;

        public const int NCMin = 96;
        public const int NCMax = NCMin + 15;
        public const int CntryMin = 112;
        public const int CntryMax = CntryMin + 15;

        public const int TenDance = 80;
        public const int NineDance = 81;

        public const int IntlMulti = 96;
        public const int AmMulti = 97;

        /// <summary>
        /// fSolo 128 equals fheat.solo 0x80, and solo numbers run from 129 to 248.
        /// </summary>
        public const int fSolo = 128; //  0x00Rr rrrr  r:round per dance
        public const int SoloStart = 129; //6-dance
        public const int SoloEnd = 248;   //actual can be multi-dance
    }
    /// <summary>
    /// Each web option is one bit; 0x0080 and 0x20000 have no name here.
    /// </summary>
    public class fWebState
    {
        public const uint nil = 0;
        public const uint fForms=0x0001; //paper, specify 0 for web forms
        public const uint fAcct =0x0002; //acct
        public const uint fPay =0x0004;  //email accesible ==> payPal
        public const uint fList =0x0008; //Display listing
        public const uint fTimes =0x0010;//Estimated times
        public const uint fSchool = 0x0020;//Display scholarship configuring
        public const uint fLock = 0x0040;  //LOCK the database
        public const uint fReqSch = 0x0100; //Submit scholarship configuration
        public const uint fListIndiv = 0x0200; //List individual
        public const uint fHidePrice = 0x0400; //Hide individual
        public const uint fRestAcct = 0x0800;
        public const uint fRateSingle = 0x1000;
        public const uint fNDCAExp = 0x2000; //WorldDance
        public const uint fUSAExp = 0x4000; //USADancing
        public const uint fPublish = 0x8000; //print results
        public const uint fHideOffc = 0x10000; //hide official from participants website
        public const uint fSaveComp = 0x40000; //save competition number
    }
    /// <summary>
    /// Each body gets two adjacent bits, four bits apart from the next, from USA 0x3 up to AAU
    /// 0x3000000; fHide uses the top bit of the 64-bit word.
    /// </summary>
    public class membMask
    {
         public const UInt64 USA  = (UInt64)(0x0001 + 0x0002);
         public const UInt64 CDS  = (UInt64)(0x0010 + 0x0020);
         public const UInt64 WDSF = (UInt64)(0x0100 + 0x0200);
         public const UInt64 NDCA = (UInt64)(0x1000 + 0x2000);
         public const UInt64 CDF  = (UInt64)(0x10000 + 0x20000);
         public const UInt64 WDC  = (UInt64)(0x100000 + 0x200000);
         public const UInt64 AAU  = (UInt64)(0x1000000 + 0x2000000);
         public const UInt64 fHide = (UInt64)0x8000000000000000;
    }
    /// <summary>
    /// E-mail preference bits of a central account (_pelvito.gdbacct.fEmailOpt): one bit each.
    /// </summary>
    public class USArel
    {
        /// <summary>
        /// The 22 values use bits 0 to 21, so any combination fits in the uint base type.
        /// </summary>
        public enum Email : uint
        {
            Spect = 0x1, Pro = 0x2, Amateur = 0x4, ProAm = 0x8, National = 0x10, College = 0x20,
            NWR = 0x40, NCR = 0x80, NER = 0x100, SWR = 0x200, SCR = 0x400, SER = 0x800, WCR = 0x1000, ECR = 0x2000,
            NWN = 0x4000, NCN = 0x8000, NEN = 0x10000, SWN = 0x20000, SCN = 0x40000, SEN = 0x80000, WCN = 0x100000, ECN = 0x200000
        }
    }
}
