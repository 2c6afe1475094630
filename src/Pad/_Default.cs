/*
 * Three pad pages shape scoring data from the event database into hidden fields and tables for
 * client script. _default finds the calling pad by the last part of its client address and fills
 * hidden fields with its current judge, heat, dance, mark index and round state from jpadlist.
 * Final reads heat id, dance and judge from the query string and fills the event label, dance
 * name, up to nine heat ids with flags, and heat and couple counts. FinalDef builds the clickable
 * placement grid for one judge and dance, listing couples already placed in szMovePlc. Each page
 * opens a connection lazily in GetOpenCon and closes it in Page_Unload.
 */
using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using System.Data;
using System.Data.Odbc;
using System.Text;
using System.Security.Cryptography;
using System.Runtime.Serialization.Json;
using System.Xml.Serialization;
using System.IO.Compression;

namespace Onsite_Server.Pad
{
    public class _default : System.Web.UI.Page
    {
        /// <summary>
        /// One connection per page instance, shared by every query of the request and closed in
        /// Page_Unload.
        /// </summary>
        OdbcConnection odbcCon;

        protected HtmlHead Head1;
        protected PlaceHolder idScripts1;
        protected HtmlForm form1;
        protected Label lblChkSum;
        protected HiddenField szMyIP;
        protected HiddenField szCurJudge;
        protected HiddenField iCurMark;
        protected HiddenField szCurHeatId;
        protected HiddenField iCurDance;
        protected HiddenField iCurJudge;
        protected HiddenField szNextHeat;
        protected HiddenField fRunFinal;
        protected HiddenField WkspHeight;
        protected PlaceHolder idScripts2;

        /// <summary>
        /// Reuses the connection while open, otherwise replaces it; if opening fails the browser
        /// goes to the site default page and Response.Redirect(url) ends the request.
        /// </summary>
        OdbcConnection GetOpenCon()
        {
            if (odbcCon == null || odbcCon.State != ConnectionState.Open)
            {
                if (odbcCon != null) odbcCon.Close();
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

        protected void Page_Unload(object sender, EventArgs e)
        {
            if (odbcCon != null) odbcCon.Close();
        }

        protected void Page_Load(object sender, EventArgs e)
        {
            try
            {
                if (!IsPostBack)
                {
                    String szIP = Request.ServerVariables["REMOTE_ADDR"];
                    // The pad id is the text after the last dot, so an address ending ".37" gives
                    // "37"; with no dot the whole string is kept.
                    szIP = szIP.Substring(szIP.LastIndexOf('.') + 1);

		    szCurJudge.Value="";
		    szCurHeatId.Value="";
		    szNextHeat.Value="";

                    Int32 wJudge = 0;
                    Int32 wCurJ = 0;
                    Int32 wDance = 0;

                    OdbcCommand sqDem = new OdbcCommand("", GetOpenCon());
                    // On the demo host the pad is fixed to id 255 and judge 10, jpadlist is reset
                    // to one demo row and adjmarks cleared on four heats, so each first load
                    // starts from the same state.
                    if (System.Web.HttpContext.Current.Request.Url.Host == "demo.pelvito.com")
                    {
                        szIP = "255";
                        wJudge = 10;

                        sqDem.CommandText = "DELETE FROM dem.jpadlist";
                        sqDem.ExecuteNonQuery();
                        sqDem.CommandText = "Insert into dem.jPadList VALUES (255,0,10,'10) Name','',0,'C','[183] PA A Open Scholarship Latin',0,'',10,'10) Name','86D1C020',0,'C','[183] PA A Open Scholarship Latin')";
                        sqDem.ExecuteNonQuery();
                        sqDem.CommandText = "UPDATE dem.dbentry SET adjmarks='' WHERE uidht = 0x86D1C020";
                        sqDem.ExecuteNonQuery();
                        sqDem.CommandText = "UPDATE dem.dbentry SET adjmarks='' WHERE uidht = 0x45C58820";
                        sqDem.ExecuteNonQuery();
                        sqDem.CommandText = "UPDATE dem.dbentry SET adjmarks='' WHERE uidht = 0x86D2C040";
                        sqDem.ExecuteNonQuery();
                        sqDem.CommandText = "UPDATE dem.dbentry SET adjmarks='' WHERE uidht = 0x86D2C020";
                        sqDem.ExecuteNonQuery();
                    }

                    szMyIP.Value = szIP;
                    // ODBC parameters are positional, so "@pad" only labels the value bound to the
                    // single ?.
                    sqDem.CommandText = "SELECT iCurJudge, szCurHeatId, iCurDance, szNextHeatLbl, iNextJudge "
                            + "FROM jpadlist WHERE szPadId=?";
                    sqDem.Parameters.AddWithValue("@pad", szMyIP.Value);
                    OdbcDataReader sqPad = sqDem.ExecuteReader(CommandBehavior.SingleResult);
                    if (sqPad.Read())
                    {
                        // An iCurJudge of 0 means no current judge: iNextJudge is shown instead
                        // and wCurJ becomes -1, so no mark index is computed below.
                        wJudge = wCurJ = (int)sqPad.GetInt64(0);
                        if (wJudge == 0)
                        {
                            wJudge = (int)sqPad.GetInt64(4);
                            wCurJ = -1;
                        }
                        iCurJudge.Value = "" + wJudge;
                        szCurHeatId.Value = sqPad.GetString(1);
                        wDance = sqPad.GetInt32(2);
                        iCurDance.Value = "" + wDance;

                        // Heat ids shorter than 4 characters carry the next heat's label into
                        // szNextHeat.
                        if (sqPad.GetString(1).Length < 4)
                        {
                            szNextHeat.Value = sqPad.GetString(3);
                        }
                    }
                    else
                    {
                        szMyIP.Value = "Not Registered: " + szIP;
                    }
                    sqPad.Close();
                    sqDem.Parameters.Clear();

                    // Unregistered pads keep wJudge at 0 (10 on the demo host); otherwise the name
                    // is read as "wjid) szfirst szlast" from dbofficial in the schema named by
                    // Global.szEvt().
                    if (wJudge == 0)
                    {
                        szCurJudge.Value = "";
			szNextHeat.Value="";
                    }
                    else {
	                    sqDem.CommandText = "SELECT cast(concat(wjid,') ',szfirst,' ',szlast) as char) FROM "
	                            + Global.szEvt() + ".dbofficial WHERE wjid=" + wJudge;
	                    sqPad = sqDem.ExecuteReader(CommandBehavior.SingleResult);
	                    if (sqPad.Read())
	                    {
	                        szCurJudge.Value = sqPad.GetString(0);
	                    }
	                    sqPad.Close();
		    }

                    // fRunFinal stays "intro" unless the heat id parses as hex and exceeds
                    // 0x1FFFF; an empty or non-hex id throws here and is ignored.
                    fRunFinal.Value="intro";
                    try {
                        if(long.Parse(szCurHeatId.Value,System.Globalization.NumberStyles.HexNumber)>0x1FFFF) {
                            sqDem.CommandText = "SELECT if(iRound=0,'true','false'),length(szDances) FROM "
                                    + Global.szEvt() + ".dbheat WHERE uidheat=0x" + szCurHeatId.Value;
                            sqPad = sqDem.ExecuteReader(CommandBehavior.SingleResult);
                            if (sqPad.Read())
                            {
                                fRunFinal.Value = sqPad.GetString(0);
                                // Only judges numbered 10 or more get a mark index: (judge - 10) *
                                // dance count + dance, made 1-based. Judge 12 on a four-dance heat
                                // at dance 1 gives 2*4+1 = 9, so iCurMark is "10", the same
                                // position FinalDef computes from ijdg and idnc.
                                if(wCurJ>9) {
                                    wCurJ=(wCurJ-10)*sqPad.GetInt32(1)+wDance;
                                    iCurMark.Value=""+(wCurJ+1);
                                }
                            }
                        }
                    }
                    catch{}
                }
            }
            catch (Exception eTrap)
            {
                // Failures are logged and the page renders with whatever fields were already set.
                Global.WriteSystemLog(eTrap);
            }
        }
    }


    /// <summary>
    /// Feeds hidden fields for scoring one dance of a heat or heat group; query values arrive only
    /// on the first request and postbacks reuse the posted fields.
    /// </summary>
    public class Final : System.Web.UI.Page
    {
        OdbcConnection odbcCon;

        protected HtmlForm div_scroll;
        /// <summary>
        /// FinalIDn and FSRn pair up by n: a hex heat id and its '1' or '0' flag.
        /// </summary>
        protected HiddenField FinalID0;
        protected HiddenField FinalID1;
        protected HiddenField FinalID2;
        protected HiddenField FinalID3;
        protected HiddenField FinalID4;
        protected HiddenField FinalID5;
        protected HiddenField FinalID6;
        protected HiddenField FinalID7;
        protected HiddenField FinalID8;
        protected HiddenField FSR0;
        protected HiddenField FSR1;
        protected HiddenField FSR2;
        protected HiddenField FSR3;
        protected HiddenField FSR4;
        protected HiddenField FSR5;
        protected HiddenField FSR6;
        protected HiddenField FSR7;
        protected HiddenField FSR8;
        protected HiddenField hcHeats;
        protected HiddenField hcCouples;
        protected HiddenField szEvent;
        protected HiddenField szDance;
        protected HiddenField szHeatId;
        protected HiddenField iDance;
        protected HiddenField iJudge;
        protected HiddenField pxHeight;
        protected HiddenField wHeatNo;
        protected HiddenField szLogging;

        OdbcConnection GetOpenCon()
        {
            if (odbcCon == null || odbcCon.State != ConnectionState.Open)
            {
                if (odbcCon != null) odbcCon.Close();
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

        protected void Page_Unload(object sender, EventArgs e)
        {
            if (odbcCon != null) odbcCon.Close();
        }

        protected void Page_Load(object sender, EventArgs e)
        {
            try
            {
                if (!IsPostBack)
                {
                    szHeatId.Value = Request.QueryString["uidht"];
                    iDance.Value = Request.QueryString["idnc"];
                    iJudge.Value = Request.QueryString["ijdg"];
            
                }

                OdbcCommand sqCom = new OdbcCommand("", GetOpenCon());

                String szUid = szHeatId.Value;
                // The result is unused; a non-hex id throws here, so the handler logs it before
                // any query is built.
                UInt64.Parse(szUid, System.Globalization.NumberStyles.AllowHexSpecifier);
                int iDnc = Int32.Parse(iDance.Value);
                Int32 cRows = 0;

                // For ids below 0xFFFFFF the lookups use uidbase; its bytes from high to low are
                // matched to the bid of mpbid_div, mpbid_age, mpbid_skl and mpbid_sty. The label
                // is sznotes for ids below 0x1FFFF, else "[wHeatNo]" and the four labels with the
                // skl label cut to 8 characters.
                sqCom.CommandText = "SELECT szDances, if(uidheat<" + 0xFFFFFF
                        + ",uidbase,uidheat), iy.szlabel, ";

                sqCom.CommandText += "if(uidheat<" + 0x1FFFF
                        + ",sznotes,cast(concat('[',cast(wHeatNo as char),'] ',iv.szlabel,' ',ie.szlabel,' ',LEFT(il.szlabel,8),' ',iy.szlabel) as char)), uidgroup, cast(wHeatNo as char) ";

                sqCom.CommandText += "FROM dbheat as ht, mpbid_div as iv, mpbid_age as ie, mpbid_skl as il, mpbid_sty as iy ";
                sqCom.CommandText += "WHERE uidheat=0x" + szUid + " ";
                sqCom.CommandText += "and (if (uidheat<0xFFFFFF,uidbase,uidheat)>>24)&0xFF = iv.bid ";
                sqCom.CommandText += "and (if (uidheat<0xFFFFFF,uidbase,uidheat)>>16)&0xFF = ie.bid ";
                sqCom.CommandText += "and (if (uidheat<0xFFFFFF,uidbase,uidheat)>>8)&0xFF = il.bid ";
                sqCom.CommandText += "and (if (uidheat<0xFFFFFF,uidbase,uidheat))&0xFF = iy.bid ";

                OdbcDataReader sqRet = sqCom.ExecuteReader();
                if (sqRet.Read())
                {
                    String szDances = sqRet.GetString(0);
                    char cDance = ' ';
                    // A dance index past the end of szDances is passed to chDanceToStr as a space.
                    if(iDnc>=szDances.Length) cDance=' ';
                    else cDance = (szDances)[iDnc];
                    szDance.Value = Global.chDanceToStr(cDance, (UInt32)sqRet.GetInt64(1));
                    // cRows holds uidgroup, not a row count: 0 means a standalone heat, anything
                    // else the group number used below.
                    cRows = sqRet.GetInt32(4);
                    wHeatNo.Value = sqRet.GetString(5);
                    if (cRows == 0)       // not group - just one heat
                    {
                        szEvent.Value = sqRet.GetString(3);
                    }
                    else {
                            szEvent.Value = "[" + wHeatNo.Value + "] Multiple Events";
                    }
                }
                sqRet.Close();


                // Counts entries with some check-in bit of 0x7 and none of 0x18; column 2 is '1'
                // when the heat id has every bit of 0xB2000000.
                if (cRows == 0)
                {
		    // Single Heat
                    FinalID0.Value = szUid;
                    sqCom.CommandText = "SELECT count(*), "
                        + "if(((uidht&" + 0xB2000000
                            + ")=" + 0xB2000000 
                            +"),'1','0') FROM dbentry WHERE uidht=0x" + szUid + " AND (fCheckin&" + "0x7"
                            + ")!=0 && (fCheckin&" + "0x18" + ")=0";
		    hcHeats.Value="1";
                }
                else
                {
		    // Group
                    Int32 iPlc=0;
                    // One row per heat of group cRows whose szJudges contains the judge text,
                    // joined to entries without check-in bit 0x10. The flag is '1' when the id has
                    // all bits of 0xB2000000 or, with Global.fRateSingle, the heat has one
                    // lidlead; longer dance lists sort first, then more couples, then wcurord.
                    sqCom.CommandText = "SELECT cast(hex(uidheat) as char), length(szDances), if(";
		    if(Global.fRateSingle)		// rating the single heats
		        sqCom.CommandText+=" (count(lidlead)=1)  OR ";
                    sqCom.CommandText += "((uidheat&" + 0xB2000000
                        + ")=" + 0xB2000000 
                        +"),'1','0'), szDances FROM dbheat, dbentry ";
                    sqCom.CommandText += "WHERE uidgroup=" + cRows + " AND INSTR(szJudges,?) ";
                    sqCom.Parameters.AddWithValue("@jdg", iJudge.Value);
                    sqCom.CommandText += "AND uidht=uidheat AND fcheckin&" + 0x10 + "=0 ";
		    if(Global.fRateSingle)              // Only heats explicitly checked in
		        sqCom.CommandText += "AND fcheckin&"+"0x7"+"!=0 ";
                    sqCom.CommandText += "GROUP BY uidheat ORDER BY length(szDances) desc, wccouples desc, wcurord";
                    try
                    {
                        sqRet = sqCom.ExecuteReader();
                    }
                    catch (Exception eTrap)
                    {                        
                        Global.WriteSystemLog(eTrap);
                    }

                    while (sqRet.Read())
                    {
			// A heat fills a slot only if it has the current dance and that letter is not '_';
			// iPlc still advances for skipped heats, so slots follow query order and some stay
			// empty. Heats past the ninth get no slot but hcHeats counts them all.
			if(iDnc<sqRet.GetInt64(1) && sqRet.GetString(3)[iDnc]!='_') {
             		    switch (iPlc)
                    		{
                    		    case 0:
		                    FinalID0.Value = sqRet.GetString(0);
                		    FSR0.Value = sqRet.GetString(2);
                		    break;
		                case 1:
		                    FinalID1.Value = sqRet.GetString(0);
                		    FSR1.Value = sqRet.GetString(2);
                		    break;
		                case 2:
		                    FinalID2.Value = sqRet.GetString(0);
                		    FSR2.Value = sqRet.GetString(2);
                		    break;
		                case 3:
		                    FinalID3.Value = sqRet.GetString(0);
                		    FSR3.Value = sqRet.GetString(2);
                		    break;
		                case 4:
		                    FinalID4.Value = sqRet.GetString(0);
                		    FSR4.Value = sqRet.GetString(2);
                		    break;
		                case 5:
		                    FinalID5.Value = sqRet.GetString(0);
                		    FSR5.Value = sqRet.GetString(2);
                		    break;
		                case 6:
		                    FinalID6.Value = sqRet.GetString(0);
                		    FSR6.Value = sqRet.GetString(2);
                		    break;
		                case 7:
		                    FinalID7.Value = sqRet.GetString(0);
                		    FSR7.Value = sqRet.GetString(2);
                		    break;
		                case 8:
		                    FinalID8.Value = sqRet.GetString(0);
                		    FSR8.Value = sqRet.GetString(2);
                		    break;
				default:
				    break;
				}
			}
			iPlc++;
                    }
                    sqRet.Close();
                    sqCom.Parameters.Clear();
                    hcHeats.Value="" + iPlc;
                    // Group couples are counted over uidgp with the single-heat check-in rule;
                    // column 2 is a fixed 0.
                    sqCom.CommandText = "SELECT count(*), 0 FROM dbentry WHERE uidgp=" + cRows
                         + " AND (fCheckin&" + "0x7" + ")!=0 && (fCheckin&" + "0x18" + ")=0";
                }

                // Runs whichever count query the branch above prepared.
                sqRet = sqCom.ExecuteReader(CommandBehavior.SingleResult);
                if (sqRet.Read())
                {
                    hcCouples.Value = "" + sqRet.GetInt64(0);
		    // A single heat with exactly one couple gets FSR0 "1" when fRateSingle is on or its id
		    // matched 0xB2000000.
		    if((cRows==0)&&(hcCouples.Value=="1")) 	// Single Heat and Single Entry
		    {
			if(Global.fRateSingle || sqRet.GetInt64(1)==1)
			{
                            FSR0.Value = "1";
			}
		    }
                }
            }
            catch (Exception eTrap)
            {                
                Global.WriteSystemLog(eTrap);
            }
        }
    }

    /// <summary>
    /// Builds the grid for one judge, dance and heat: couples in Cpl cells two per row, place cells
    /// Plc1..n beside them, one per couple, and cClk on each clickable cell.
    /// </summary>
    public class FinalDef : System.Web.UI.Page
    {
        OdbcConnection odbcCon;

        protected HtmlForm form1;
        protected Table TblFinal;
        protected Label heatName;
        protected HiddenField cRowsD;
        protected HiddenField szHeatId;
        protected HiddenField iMark;
        protected HiddenField iDance;
        protected HiddenField szMovePlc;
        protected HiddenField szLogging;

        OdbcConnection GetOpenCon()
        {
            if (odbcCon == null || odbcCon.State != ConnectionState.Open)
            {
                if (odbcCon != null) odbcCon.Close();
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

        protected void Page_Unload(object sender, EventArgs e)
        {
            if (odbcCon != null) odbcCon.Close();
        }

        protected void Page_Load(object sender, EventArgs e)
        {
            try
            {
                if (!IsPostBack)
                {
                    szHeatId.Value = Request.QueryString["uidht"];

                    // A heat id of "0" leaves the table as declared.
                    if (szHeatId.Value == "0")
                    {
                        return;
                    }

                    String szUid = szHeatId.Value;
                    UInt64.Parse(szUid, System.Globalization.NumberStyles.AllowHexSpecifier);
                    UInt32 jRnd = 0;
                    // ijdg loses 10 and idnc becomes 1-based so the SELECT yields iMark = judge *
                    // length(szDances) + dance, a 1-based adjmarks position; ijdg 12, idnc 1 and
                    // four dances give 2*4+2 = 10.
                    Int32 iJudge = Int32.Parse(Request.QueryString["ijdg"])-10;
                    Int32 iDnc = Int32.Parse(Request.QueryString["idnc"])+1;

                    iDance.Value=""+(iDnc-1);
                    OdbcCommand sqCom = new OdbcCommand(
                        "SELECT ((" + iJudge + "*length(szDances))+" + iDnc + "), if(uidheat<0xFFFFFF, uidbase,uidheat) "
                        + "FROM dbheat WHERE uidheat=0x" + szUid, GetOpenCon());
                    OdbcDataReader sqRet = sqCom.ExecuteReader();
                    if (sqRet.Read())
                    {
                        iMark.Value = sqRet.GetValue(0).ToString();
                        jRnd = (UInt32)sqRet.GetInt64(1);
                    }
                    sqRet.Close();

                    // Values above 0xAF000000 are cleared so neither color bit applies.
                    if (jRnd > 0xAF000000)
                    {
                        jRnd = 0;
                    }



                    // Bit 0x08000000 makes the heading red, else bit 0x10000000 blue; with both
                    // set red wins.
                    if ((jRnd & 0x08000000) != 0)
                    {
                        heatName.Style.Add("color", "red");
                    }
                    else if ((jRnd & 0x10000000) != 0)
                    {
                        heatName.Style.Add("color", "blue");
                    }

                    heatName.Text = Global.GetEventDesc(szUid,true,false);

                    // Per entry: couple number and the adjmarks character at iMark as a number,
                    // for entries without check-in bit 0x10 and with one of 0x7, by couple number.
                    sqCom.CommandText = "SELECT cast(wcno as char)"
                                      + ", cast(SUBSTRING(adjmarks," + iMark.Value + ",1) as UNSIGNED) FROM dbentry "
                                      + "WHERE uidht=0x" + szUid + " AND fCheckin&" + "0x10" + "=0 AND fCheckin&" + "0x7"
                                      + "!=0 ORDER BY wcno";
                    sqRet = sqCom.ExecuteReader();

                    // Set for double clicks for empty places
                    TblFinal.Attributes.Add("onselectstart", "return(false)"); 
                    TblFinal.Attributes.Add("ondragstart", "return(false)"); 

                    // With entries, cell 2 of the table's existing second row becomes place 1
                    // (Plc1); without entries it shows "N/A".
                    if(sqRet.HasRows) {
                        TblFinal.Rows[1].Cells[2].HorizontalAlign = HorizontalAlign.Center;
                        TblFinal.Rows[1].Cells[2].BorderStyle = BorderStyle.Outset;
                        TblFinal.Rows[1].Cells[2].BorderWidth = 1;
                        TblFinal.Rows[1].Cells[2].Style.Add("cursor", "pointer");
                        TblFinal.Rows[1].Cells[2].ID = "Plc1";
                        TblFinal.Rows[1].Cells[2].Attributes.Add("onclick", "cClk('Plc1')");
                        TblFinal.Rows[1].Cells[2].Attributes.Add("abbr", "0");
                    } else {
                        TblFinal.Rows[1].Cells[1].Text="";
                        TblFinal.Rows[1].Cells[2].Text="N/A";
                    }

                    TblFinal.Rows[1].Cells[0].Style.Add("vertical-align", "top");     
                    TblFinal.Rows[1].Cells[0].Style.Add("text-align", "left");           

                    // iPlc is the next place to add (1 is wired above) and iCpl the next couple
                    // cell number.
                    int iPlc = 2;
                    int iCpl = 1;
                    int iMov = 0;
                    szMovePlc.Value = "";
                    // Each pass takes up to two entries into a row of spacer, couple, spacer,
                    // couple, spacer, place label and place cell. A place is added only while iPlc
                    // < iCpl, so three couples give rows (Cpl1, Cpl2, place 2) and (Cpl3, place
                    // 3).
                    while (sqRet.Read())
                    {
                        TableRow sqRow = new TableRow();
                        TableCell sqCell = new TableCell();
                        sqCell.Text = "&nbsp;";
                        sqRow.Cells.Add(sqCell);

                        iMov = sqRet.GetInt32(1);
                        sqCell = new TableCell();
                        sqCell.BorderStyle = BorderStyle.Solid;
                        sqCell.BorderWidth = 1;
                        sqCell.Width = 80;
                        sqCell.Style.Add("cursor", "pointer");
                        // A nonzero mark means this judge already placed the couple: the cell is
                        // blanked and "Plc<mark>,<number>," goes to szMovePlc for client script.
                        if(iMov==0) {
                            sqCell.Text = sqRet.GetString(0);
                        } else {
                            sqCell.Text = "&nbsp;";
                            szMovePlc.Value+="Plc"+iMov+","+sqRet.GetString(0)+",";
                        }
                        sqCell.ID = "Cpl" + iCpl;
                        sqCell.Attributes.Add("onclick", "cClk('" + sqCell.ID + "')");
                        sqCell.Attributes.Add("abbr", "0");
                        sqRow.Cells.Add(sqCell);
                        iCpl++;
                        sqCell = new TableCell();
                        sqCell.Text = "&nbsp;";
                        sqRow.Cells.Add(sqCell);

                        sqCell = new TableCell();
                        sqCell.HorizontalAlign = HorizontalAlign.Center;
                        sqCell.Width = 80;
                        // With no entry left the second couple cell stays empty, unbordered and
                        // without an id.
                        if (sqRet.Read())
                        {
                            iMov = sqRet.GetInt32(1);
                            if(iMov==0) {
                            sqCell.Text = sqRet.GetString(0);
                            } else {
                                sqCell.Text = "&nbsp;";
                                szMovePlc.Value+="Plc"+iMov+","+sqRet.GetString(0)+",";
                            }
                            sqCell.BorderStyle = BorderStyle.Solid;
                            sqCell.BorderWidth = 1;
                            sqCell.Style.Add("cursor", "pointer");
                            sqCell.ID = "Cpl" + iCpl;
                            sqCell.Attributes.Add("onclick", "cClk('" + sqCell.ID + "')");
                            sqCell.Attributes.Add("abbr", "0");
                            iCpl++;
                        }
                        sqRow.Cells.Add(sqCell);

                        sqCell = new TableCell();
                        sqCell.Text = "&nbsp;";
                        sqRow.Cells.Add(sqCell);

                        if (iPlc < iCpl)
                        {
                            sqCell = new TableCell();
                            sqCell.Text = iPlc + ": ";
                            sqCell.CssClass = "plc";
                            sqCell.HorizontalAlign = HorizontalAlign.Right;
                            sqRow.Cells.Add(sqCell);

                            sqCell = new TableCell();
                            sqCell.HorizontalAlign = HorizontalAlign.Center;
                            sqCell.BorderStyle = BorderStyle.Solid;
                            sqCell.BorderWidth = 1;
                            sqCell.Width = 80;
                            sqCell.Style.Add("cursor", "pointer");
                            sqCell.ID = "Plc" + iPlc;
                            sqCell.Attributes.Add("onclick", "cClk('" + sqCell.ID + "')");
                            sqCell.Attributes.Add("abbr", "0");
                            sqCell.Text = "&nbsp;";
                            sqRow.Cells.Add(sqCell);
                            iPlc++;
                        }

                        TblFinal.Rows.Add(sqRow);
                    }
                    sqRet.Close();

                    // Adds place-only rows until each couple has a place; five couples leave the
                    // loop above with places 1-4 and get place 5 here.
                    while (iPlc < iCpl)
                    {
                        TableRow sqRow = new TableRow();
                        TableCell sqCell = new TableCell();
                        sqCell.Text = "&nbsp;";
                        sqRow.Cells.Add(sqCell);

                        sqCell = new TableCell();
                        sqCell.Text = "&nbsp;";
                        sqRow.Cells.Add(sqCell);

                        sqCell = new TableCell();
                        sqCell.Text = "&nbsp;";
                        sqRow.Cells.Add(sqCell);

                        sqCell = new TableCell();
                        sqCell.Text = "&nbsp;";
                        sqRow.Cells.Add(sqCell);

                        sqCell = new TableCell();
                        sqCell.Text = "&nbsp;";
                        sqRow.Cells.Add(sqCell);

                        sqCell = new TableCell();
                        sqCell.Text = iPlc + ": ";
                        sqCell.CssClass = "plc";
                        sqCell.HorizontalAlign = HorizontalAlign.Right;
                        sqRow.Cells.Add(sqCell);

                        sqCell = new TableCell();
                        sqCell.HorizontalAlign = HorizontalAlign.Center;
                        sqCell.BorderStyle = BorderStyle.Outset;
                        sqCell.BorderWidth = 1;
                        sqCell.Style.Add("cursor", "pointer");
                        sqCell.ID = "Plc" + iPlc;
                        sqCell.Width = 80;
                        sqCell.Attributes.Add("onclick", "cClk('" + sqCell.ID + "')");
                        sqCell.Attributes.Add("abbr", "0");
                        sqCell.Text = "&nbsp;";
                        sqRow.Cells.Add(sqCell);
                        iPlc++;

                        TblFinal.Rows.Add(sqRow);
                    }
                    // cRowsD is the highest place number: the couple count, or 1 with no entries.
                    cRowsD.Value = "" + (iPlc - 1);
                }
            }
            catch (Exception eTrap)
            {
                
                // Failures, including a non-numeric ijdg or idnc, are logged and the page renders
                // as far as it was built.
                Global.WriteSystemLog(eTrap);
            }
        }
    }
}
