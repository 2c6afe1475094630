namespace Onsite_Server.Common
{
    using System;
    using System.Data;
    using System.Data.Odbc;
    using System.Web;
    using System.Web.UI;
    using System.Web.UI.HtmlControls;
    using System.Web.UI.WebControls;

    public class HeatDetails : Page
    {
        private OdbcConnection odbcCon;
        private uint m_NextBreak;
        private uint m_NextRound;
        protected Button btnDelEmpty;
        protected Button btnGenRound;
        protected Button btnSaveSettings;
        protected TextBox brkDesc;
        protected TableHeaderCell brkDelBtn;
        protected TextBox brkMin;
        protected TableHeaderCell brkModBtn;
        protected RadioButton brkPrivate;
        protected RadioButton brkPublic;
        protected RadioButton adjClear;
        protected RadioButton adjzero;
        protected RadioButton adjmins;
        protected RadioButton adjplus;
        protected CheckBox chk8Cpl;
        protected CheckBox chkHeader;
        protected CheckBox chkRepechage;
        protected CheckBox chkSecond;
        protected Table detTable;
        protected RadioButton genAllEvent;
        protected RadioButton genThisEvent;
        protected HtmlForm form1;
        protected TableHeaderCell lblHeat;
        protected HiddenField m_szDances;
        protected HiddenField m_wHeatNo;
        protected HiddenField m_iSesCur;
        protected HiddenField m_uidheat;
        protected RegularExpressionValidator RegularExpressionValidator1;
        protected PlaceHolder reloadSes;
        protected HiddenField szHeatId;
        protected HiddenField szMsg;
        protected TableCell TableHeaderCell1;
        protected TextBox txtCHeats;
        protected TextBox txtCRecall;
        protected TextBox txtDances;
        protected TextBox txtHeatNo;
        protected TextBox txtNotes;
        protected TextBox txtSch1;
        protected TextBox txtSch2;
        protected TextBox txtSch3;
        protected TextBox txtSch4;
        protected TextBox txtSch5;
        protected TextBox txtSch6;
        protected TextBox txtSch7;
        protected TextBox txtSch8;
        protected TextBox txtTimeAdj;

        private static string SqlNumber(string value)
        {
            long num;
            if (!long.TryParse(value, out num))
            {
                return "";
            }
            return num.ToString();
        }

        private static string SqlHex(string value)
        {
            if (value == null)
            {
                return "";
            }
            foreach (char ch in value)
            {
                if (!Uri.IsHexDigit(ch))
                {
                    return "";
                }
            }
            return value;
        }

        private static string SqlText(string value)
        {
            if (value == null)
            {
                return "";
            }
            return value.Replace("\\", "\\\\").Replace("'", "''");
        }

        private OdbcConnection GetOpenCon()
        {
            if ((this.odbcCon == null) || (this.odbcCon.State != ConnectionState.Open))
            {
                if (this.odbcCon != null)
                {
                    this.odbcCon.Close();
                }
                this.odbcCon = Global.conEvent();
                try
                {
                    this.odbcCon.Open();
                }
                catch
                {
                    base.Response.Redirect("../default.aspx");
                }
            }
            return this.odbcCon;
        }

        protected void Page_Unload(object sender, EventArgs e)
        {
            if (this.odbcCon != null)
            {
                this.odbcCon.Close();
            }
        }

        protected int CalcRounds(uint uidheat, int cEntries, int iAdjust, bool fRepechage)
        {
            int num5;
            int cRnds = 0;
            int num2 = 0;
            int num3 = 0;
            int num4 = 0;
            int wfees = 0;
            string str = "";
            string str3 = "";
            string str4 = "";
            string str5 = "";
            string str6 = "";
            OdbcCommand cmd = new OdbcCommand("", this.odbcCon);
            cmd.CommandText = "select fRun, wHeatNo, wcurses, wcurord, iround, szDances, uidheat, szjudges, uidBase, szPrizeVal, szNotes, IF(uidheat<" + 0xffffffU + ",hex(uidbase),hex(uidheat)) from  dbheat  WHERE uidheat=" + uidheat + " LIMIT 1";
            OdbcDataReader reader = cmd.ExecuteReader();
            if (reader.Read() && (2L != reader.GetInt64(0)))
            {
                wfees = (int) reader.GetInt64(1);
                num3 = (int) reader.GetInt64(2);
                num4 = (int) reader.GetInt64(3);
                num2 = (int) reader.GetInt64(4);
                str = reader.GetString(5);
                str3 = reader.GetString(7);
                reader.GetInt64(8);
                str4 = reader.GetString(9);
                str5 = reader.GetString(10);
                str6 = reader.GetString(11);
            }
            reader.Close();
            if ((cEntries > 0) && (iAdjust < 2))
            {
                cRnds = ((int) Math.Ceiling(Math.Log(Math.Ceiling(((double) cEntries) - Math.Floor((double) (((double) cEntries) / 6.0))) / 6.0, 2.0))) + iAdjust;
                if (fRepechage)
                {
                    cRnds++;
                }
            }
            bool flag = ((uidheat & 0xff) == 80L) || ((uidheat & 0xff) == 0x51L);
            if ((num2 != cRnds) || flag)
            {
                if (flag && this.adjClear.Checked)
                {
                    cmd.CommandText = "DELETE FROM dbheat WHERE uidheat>=" + 0xffU + " AND uidheat<" + 0xffffU + " AND uidBase=" + SqlNumber(this.m_uidheat.Value);
                    Global.ExecuteNonQuery(cmd);
                }
                if (cRnds < num2)
                {
                    if (cRnds >= 0)
                    {
                        int num7 = num2 - cRnds;
                        num2 = cRnds;
                        cmd.CommandText = "DELETE FROM dbheat WHERE uidheat>=" + 0xffU + " AND fRun<2 AND iround <" + num7 + " AND uidBase=" + uidheat;
                        Global.ExecuteNonQuery(cmd);
                        if (cRnds == 0)
                        {
                            cRnds = -1;
                        }
                        cmd.CommandText = "UPDATE dbheat set iround=iround-" + num7 + ", crounds=" + (cRnds + 1) + " where uidBase=" + uidheat;
                        Global.ExecuteNonQuery(cmd);
                    }
                }
                else if (!this.adjClear.Checked)
                {
                    string szDances = "INSERT INTO dbheat (szDances, szprizeval, wcurses, uidBase, fRun, wHeatNo, szjudges, uidheat, wcurord, iround, sznotes ) VALUES (";
                    szDances = szDances + "'" + SqlText(str) + "','" + SqlText(str4) + "', " + num3 + ", " + uidheat + ", 1, " + wfees + ", '" + SqlText(str3) + "', ";
                    string szNotes = "";
                    int num8 = 0;
                    if (flag)
                    {
                        szNotes = Global.GetEventDesc(str6, false, false);
                        szNotes = SqlText(szNotes.Substring(szNotes.IndexOf(']') + 1));
                        num5 = (num4 + (cRnds * 2)) + 1;
                    }
                    else
                    {
                        num5 = num4 + cRnds;
                        num8 = cRnds - num2;
                        cmd.CommandText = "UPDATE dbheat SET iround=iround+" + num8 + " WHERE uidBase=" + uidheat;
                        Global.ExecuteNonQuery(cmd);
                        num8 = num2;
                    }
                    cmd.CommandText = "UPDATE dbheat SET wcurOrd=wcurord+" + cRnds + " WHERE wcurord>" + num4 + " and wcurses=" + num3;
                    Global.ExecuteNonQuery(cmd);
                    while (num2 < cRnds)
                    {
                        if (flag)
                        {
                            cmd.CommandText = szDances + this.m_NextBreak + "," + num5 + ", " + num2 + ",'" + szNotes + " " + Global.GetSzRound(num2, cRnds, 0) + " Part 2')";
                            Global.ExecuteNonQuery(cmd);
                            this.m_NextBreak++;
                            num5--;
                        }
                        cmd.CommandText = szDances + this.m_NextRound + "," + num5 + ", " + (num2 - num8) + ",'" + SqlText(str5) + "')";
                        Global.ExecuteNonQuery(cmd);
                        num5--;
                        num2++;
                        this.m_NextRound++;
                    }
                    if (flag)
                    {
                        cmd.CommandText = szDances + this.m_NextBreak + "," + num5 + ", " + num2 + ",'" + szNotes + " " + Global.GetSzRound(num2, cRnds, 0) + " Part 2')";
                        Global.ExecuteNonQuery(cmd);
                        this.m_NextBreak++;
                    }
                }
                cmd.CommandText = "UPDATE dbheat SET iround=" + num2 + ", fflags=(fflags&" + 0xfffffcU + "), uidBase=" + uidheat + " WHERE uidheat =" + uidheat;
                Global.ExecuteNonQuery(cmd);
                cmd.CommandText = "UPDATE dbheat SET crounds=" + (cRnds + 1) + ", fflags=(fflags&" + 0xfffffcU + ") WHERE uidBase =" + uidheat;
                Global.ExecuteNonQuery(cmd);
                if (fRepechage)
                {
                    cmd.CommandText = "UPDATE dbheat SET fflags=(fflags|" + 1 + ") WHERE uidheat =" + uidheat;
                    Global.ExecuteNonQuery(cmd);
                    cmd.CommandText = "UPDATE dbheat SET fflags=(fflags|" + 2 + ") WHERE iround=" + (num2 - 1) + " AND uidBase =" + uidheat;
                    Global.ExecuteNonQuery(cmd);
                }
                if (flag)
                {
                    cmd.CommandText = "UPDATE dbheat SET crounds=1,iround=0,wheatno=" + wfees + ",szDances='" + SqlText(str) + "' WHERE uidheat <" + 0x1ffffUL + " AND uidBase=" + uidheat;
                    Global.ExecuteNonQuery(cmd);
                }
            }
            return cRnds;
        }

        protected void DeleteEmpty(object sender, EventArgs e)
        {
            OdbcCommand cmd = new OdbcCommand("", this.odbcCon);
            cmd.CommandText = "UPDATE dbheat SET frun=0 WHERE uidheat=0x" + SqlHex(this.szHeatId.Value);
            Global.ExecuteNonQuery(cmd);
            this.reloadSes.Visible = true;
        }

        protected void GenerateRounds(object sender, EventArgs e)
        {
            bool fRepechage = false;
            this.m_NextRound = (uint) 0x20000;
            this.m_NextBreak = (uint) 0x100;
            OdbcCommand cmd = new OdbcCommand("", this.odbcCon);
            OdbcCommand command2 = new OdbcCommand("", this.odbcCon);
            cmd.CommandText = "select max(uidheat) from dbheat where uidheat>=" + 0x1ffffUL + " AND uidheat < " + 0xffffffU;
            object obj2 = cmd.ExecuteScalar();
            if (obj2 != DBNull.Value)
            {
                this.m_NextRound = uint.Parse(obj2.ToString()) + 1;
            }
            cmd.CommandText = "select max(uidheat) from dbheat where uidheat>=" + 0xffU + " AND uidheat < " + 0xffffU;
            obj2 = cmd.ExecuteScalar();
            if (obj2 != DBNull.Value)
            {
                this.m_NextBreak = uint.Parse(obj2.ToString()) + 1;
            }
            if (this.chkSecond.Checked)
            {
                uint num6;
                uint num7;
                uint num8;
                uint num9;
                uint num = (uint) long.Parse(this.m_uidheat.Value);
                cmd.CommandText = "SELECT wcurord, wfees, wpkgdisc, wSegment FROM dbheat WHERE uidheat=" + num;
                uint num2 = 0;
                uint num3 = 0;
                uint num4 = 0;
                uint num5 = 0;
                OdbcDataReader reader2 = cmd.ExecuteReader();
                if (reader2.Read())
                {
                    num2 = (uint) reader2.GetInt64(0);
                    num3 = (uint) reader2.GetInt64(1);
                    num4 = (uint) reader2.GetInt64(2);
                    num5 = (uint) reader2.GetInt64(3);
                }
                reader2.Close();
                if ((num & 0x80000000L) != 0L)
                {
                    num7 = (num >> 0x18) & 0xff;
                    if (num7 > 0x86)
                    {
                        num7 = 0x1000000;
                    }
                    else if (num7 == 0x81)
                    {
                        num7 = 0x4000000;
                    }
                    else if (num7 == 0x85)
                    {
                        num7 = 0x2000000;
                    }
                    cmd.CommandText = "SELECT count(*) FROM dbentry WHERE uidht=" + num;
                    num8 = (uint) long.Parse(cmd.ExecuteScalar().ToString());
                    cmd.CommandText = "SELECT max(uidgroup+1) FROM dbheat";
                    num6 = (uint) long.Parse(cmd.ExecuteScalar().ToString());
                    num9 = num | num7;
                    cmd.CommandText = "INSERT IGNORE INTO dbheat (szDances, wcurses, wdefses, wcurord, uidheat, uidgroup, wfees, wSegment, wpkgdisc, fRun,  sznotes) VALUES (";
                    cmd.CommandText = cmd.CommandText + "'" + SqlText(this.m_szDances.Value) + "', " + SqlNumber(this.m_iSesCur.Value) + ", " + SqlNumber(this.m_iSesCur.Value) + ", " + num2 + ", " + num9 + ", " + num6 + ", " + num3 + ", " + num5 + ", " + num4 + ", 1, 'Split off for Event')";
                    this.szMsg.Value = cmd.CommandText;
                    cmd.ExecuteNonQuery();
                    cmd.CommandText = "UPDATE dbheat SET uidgroup=" + num6 + " WHERE uidheat=" + num;
                    cmd.ExecuteNonQuery();
                    cmd.CommandText = "UPDATE dbentry SET uidgp = " + num6 + " WHERE uidht=" + num;
                    cmd.ExecuteNonQuery();
                    cmd.CommandText = "UPDATE dbentry SET uidht=uidht|" + num7 + " WHERE uidht=" + num + " ORDER BY RAND() LIMIT " + (num8 / 2);
                    cmd.ExecuteNonQuery();
                }
                else
                {
                    uint num10 = (uint) long.Parse(this.m_wHeatNo.Value);
                    cmd.CommandText = "SELECT max(wHeatNo) FROM dbheat";
                    obj2 = cmd.ExecuteScalar();
                    num10 = (uint) (int.Parse(obj2.ToString()) + 1);
                    num6 = num + ((uint) 0x5000000);
                    cmd.CommandText = "INSERT IGNORE INTO dbheat (szDances, wcurses, uidheat, wHeatNo, wsegment, fRun,  sznotes) VALUES (";
                    cmd.CommandText = cmd.CommandText + "'" + SqlText(this.m_szDances.Value) + "', " + SqlNumber(this.m_iSesCur.Value) + ", " + num6 + ", " + num10 + ", " + num5 + ", 1, 'Second Chance for heat [" + SqlText(this.m_wHeatNo.Value) + "]')";
                    try
                    {
                        int cEntries = 0;
                        string szCnt = "INSERT IGNORE INTO dbentry (uidht, uidgp, fCheckin, wcno, lidlead, lidfollow) VALUES ";
                        Global.ExecuteNonQuery(cmd);
                        cmd.CommandText = "SELECT cast(concat('(" + num6 + "," + num6 + ",6,',wcno,',',lidlead,',',lidfollow,')') as char) FROM dbentry where uidht=" + SqlNumber(this.m_uidheat.Value) + " AND iplace !=0 ";
                        reader2 = cmd.ExecuteReader();
                        while (reader2.Read())
                        {
                            szCnt = szCnt + reader2.GetString(0) + ",";
                            cEntries++;
                        }
                        reader2.Close();
                        cmd.CommandText = szCnt.Substring(0, szCnt.Length - 1);
                        Global.ExecuteNonQuery(cmd);
                        this.CalcRounds(num6, cEntries, 0, fRepechage);
                        cmd.CommandText = "UPDATE dbheat as h1, dbheat as h2 SET h2.wcurOrd=h1.wcurOrd, h2.sznotes='Second Chance for heat [" + SqlText(this.m_wHeatNo.Value) + "]' where h1.uidBase=" + SqlNumber(this.m_uidheat.Value) + " AND h2.uidBase=" + num6 + " AND h2.iround = h1.iround";
                        Global.ExecuteNonQuery(cmd);
                    }
                    catch
                    {
                    }
                }
            }
            else if (this.genThisEvent.Checked)
            {
                int iAdjust = 0;
                if (this.adjplus.Checked)
                {
                    iAdjust = 1;
                }
                else if (this.adjmins.Checked)
                {
                    iAdjust = -1;
                }
                else if (this.adjClear.Checked)
                {
                    iAdjust = 99;
                }
                fRepechage = this.chkRepechage.Checked;
                cmd.CommandText = "select count(*) from  dbentry WHERE uidht=" + SqlNumber(this.m_uidheat.Value);
                if (Global.fLock())
                {
                    cmd.CommandText += " AND fcheckin!=0 && fCheckin<" + 8;
                }
                obj2 = cmd.ExecuteScalar();
                this.CalcRounds((uint) long.Parse(this.m_uidheat.Value), (int) long.Parse(obj2.ToString()), iAdjust, fRepechage);
            }
            else if (this.genAllEvent.Checked)
            {
                cmd.CommandText = "select distinct uidht, count(*) as cnt from  dbentry, dbheat where uidht=uidheat and wcurses=" + SqlNumber(this.m_iSesCur.Value) + " group by uidht order by cnt DESC";
                OdbcDataReader reader3 = cmd.ExecuteReader();
                while (reader3.Read())
                {
                    int cRnds = (int) reader3.GetInt64(1);
                    ulong uidheat = ulong.Parse(reader3.GetValue(0).ToString());
                    if (cRnds < (this.chk8Cpl.Checked ? 9 : 8))
                    {
                        command2.CommandText = "DELETE FROM dbheat WHERE uidBase= " + uidheat + " AND uidheat > " + 0x1ffffU + " AND uidheat < " + 0xffffffU;
                        Global.ExecuteNonQuery(command2);
                        command2.CommandText = "UPDATE dbheat set iround=0 WHERE uidheat=" + uidheat;
                        Global.ExecuteNonQuery(command2);
                    }
                    else
                    {
                        this.CalcRounds((uint) uidheat, cRnds, 0, false);
                    }
                }
                reader3.Close();
            }
            this.reloadSes.Visible = true;
        }

        protected void Page_Load(object sender, EventArgs e)
        {
            this.GetOpenCon();
            string str = base.Request.QueryString["hid"];
            if (str == "0")
            {
                this.lblHeat.Text = "Event Not Selected";
                if (base.Request.QueryString["close"] != null)
                {
                    this.lblHeat.Attributes.Add("onclick", "parent.ShowDetails()");
                    this.lblHeat.Style.Add("text-decoration", "underline overline");
                }
            }
            else
            {
                this.lblHeat.Text = HttpUtility.HtmlEncode(base.Request.QueryString["szTitle"]);
                this.lblHeat.Attributes.Add("onclick", "parent.ShowDetails()");
                if (base.Request.QueryString["close"] != null)
                {
                    this.lblHeat.Style.Add("text-decoration", "underline overline");
                }
            }
            this.szHeatId.Value = str;
            this.txtNotes.Attributes.Add("onKeyPress", "return(this.value.length<250);");
            this.txtSch1.Attributes.Add("onchange", "numcheck('txtSch1','Scholarship 1st')");
            this.txtSch2.Attributes.Add("onchange", "numcheck('txtSch2','Scholarship 2nd')");
            this.txtSch3.Attributes.Add("onchange", "numcheck('txtSch3','Scholarship 3rd')");
            this.txtSch4.Attributes.Add("onchange", "numcheck('txtSch4','Scholarship 4th')");
            this.txtSch5.Attributes.Add("onchange", "numcheck('txtSch5','Scholarship 5th')");
            this.txtSch6.Attributes.Add("onchange", "numcheck('txtSch6','Scholarship 6th')");
            this.txtSch7.Attributes.Add("onchange", "numcheck('txtSch7','Scholarship 7th')");
            this.txtSch8.Attributes.Add("onchange", "numcheck('txtSch8','Scholarship 8th')");
            this.txtHeatNo.Attributes.Add("onchange", "numcheck('txtHeatNo','heat number')");
            this.txtCHeats.Attributes.Add("onchange", "numcheck('txtCHeats','number of heats')");
            this.txtCRecall.Attributes.Add("onchange", "numcheck('txtCRecall','couples recalled')");
            if (Global.fLock())
            {
                this.genAllEvent.Visible = false;
            }
            if (!base.IsPostBack)
            {
                OdbcCommand cmd = new OdbcCommand("", this.odbcCon);
                cmd.CommandText = "SELECT szNotes, wHeatNo, szDances, TRUNCATE(wcsecAdj/60,0), wcflight, wcrecall, szPrizeVal, IF(uidheat<" + 0xffffffU + ",uidbase,uidheat), wcurses, cast(uidheat as signed), cast(uidbase as char), iround, crounds, wcsecadj, wccouples ";
                cmd.CommandText = cmd.CommandText + "FROM dbheat WHERE uidheat=0x" + SqlHex(this.szHeatId.Value);
                OdbcDataReader reader = cmd.ExecuteReader(CommandBehavior.SingleRow);
                if (reader.Read())
                {
                    this.txtNotes.Text = reader.GetString(0);
                    this.m_wHeatNo.Value = reader.GetInt64(1).ToString();
                    this.txtHeatNo.Text = reader.GetInt64(1).ToString();
                    this.txtDances.Text = reader.GetString(2);
                    this.m_szDances.Value = this.txtDances.Text;
                    this.txtTimeAdj.Text = reader.GetInt64(3).ToString();
                    this.txtCHeats.Text = reader.GetInt64(4).ToString();
                    this.txtCRecall.Text = reader.GetInt64(5).ToString();
                    this.m_uidheat.Value = reader.GetInt64(7).ToString();
                    this.m_iSesCur.Value = reader.GetInt64(8).ToString();
                    this.btnDelEmpty.Visible = (reader.GetInt64(14) == 0L) && ((reader.GetInt64(11) == 0L) && (reader.GetInt64(12) == 0L));
                    if ((((ulong) reader.GetInt64(9)) < 0x1ffffL) && (reader.GetString(10) == "0"))
                    {
                        this.brkDesc.Text = this.txtNotes.Text;
                        this.brkPublic.Checked = this.brkPrivate.Checked = false;
                        if (reader.GetInt64(11) != 0L)
                        {
                            this.brkPrivate.Checked = true;
                        }
                        else
                        {
                            this.brkPublic.Checked = true;
                        }
                        this.chkHeader.Checked = reader.GetInt64(12) != 0L;
                        this.brkMin.Text = (reader.GetInt32(13) / 60).ToString();
                    }
                    else
                    {
                        this.brkModBtn.Text = "";
                        this.brkDelBtn.Text = "";
                    }
                    string str5 = reader.GetString(6);
                    if (str5.Length > 1)
                    {
                        this.txtSch1.Text = str5.Substring(1, str5.IndexOf(')') - 1);
                        str5 = str5.Substring(str5.IndexOf(")") + 1);
                    }
                    if (str5.Length > 1)
                    {
                        this.txtSch2.Text = str5.Substring(1, str5.IndexOf(')') - 1);
                        str5 = str5.Substring(str5.IndexOf(")") + 1);
                    }
                    if (str5.Length > 1)
                    {
                        this.txtSch3.Text = str5.Substring(1, str5.IndexOf(')') - 1);
                        str5 = str5.Substring(str5.IndexOf(")") + 1);
                    }
                    if (str5.Length > 1)
                    {
                        this.txtSch4.Text = str5.Substring(1, str5.IndexOf(')') - 1);
                        str5 = str5.Substring(str5.IndexOf(")") + 1);
                    }
                    if (str5.Length > 1)
                    {
                        this.txtSch5.Text = str5.Substring(1, str5.IndexOf(')') - 1);
                        str5 = str5.Substring(str5.IndexOf(")") + 1);
                    }
                    if (str5.Length > 1)
                    {
                        this.txtSch6.Text = str5.Substring(1, str5.IndexOf(')') - 1);
                        str5 = str5.Substring(str5.IndexOf(")") + 1);
                    }
                    if (str5.Length > 1)
                    {
                        this.txtSch7.Text = str5.Substring(1, str5.IndexOf(')') - 1);
                        str5 = str5.Substring(str5.IndexOf(")") + 1);
                    }
                    if (str5.Length > 1)
                    {
                        this.txtSch8.Text = str5.Substring(1, str5.IndexOf(')') - 1);
                    }
                }
                reader.Close();
                cmd.CommandText = "SELECT wpkgDisc FROM dbheat WHERE uidheat=" + this.m_iSesCur.Value;
                this.genAllEvent.Attributes.Add("onchange", "SetRndOpts()");
                this.genThisEvent.Attributes.Add("onchange", "SetRndOpts()");
            }
        }

        protected void SaveSettings(object sender, EventArgs e)
        {
            OdbcCommand cmd = new OdbcCommand("", this.odbcCon);
            string str = "";
            string str2 = Global.szAsciiOnly(this.txtNotes.Text);
            if (str2.Length > 0xff)
            {
                str2 = str2.Substring(0, 0xff);
            }
            if (int.Parse("0" + this.txtSch1.Text) > 0)
            {
                str = str + "(" + this.txtSch1.Text + ")";
            }
            if (int.Parse("0" + this.txtSch2.Text) > 0)
            {
                str = str + "(" + this.txtSch2.Text + ")";
            }
            if (int.Parse("0" + this.txtSch3.Text) > 0)
            {
                str = str + "(" + this.txtSch3.Text + ")";
            }
            if (int.Parse("0" + this.txtSch4.Text) > 0)
            {
                str = str + "(" + this.txtSch4.Text + ")";
            }
            if (int.Parse("0" + this.txtSch5.Text) > 0)
            {
                str = str + "(" + this.txtSch5.Text + ")";
            }
            if (int.Parse("0" + this.txtSch6.Text) > 0)
            {
                str = str + "(" + this.txtSch6.Text + ")";
            }
            if (int.Parse("0" + this.txtSch7.Text) > 0)
            {
                str = str + "(" + this.txtSch7.Text + ")";
            }
            if (int.Parse("0" + this.txtSch8.Text) > 0)
            {
                str = str + "(" + this.txtSch8.Text + ")";
            }
            cmd.CommandText = "UPDATE dbheat SET ";
            cmd.CommandText = cmd.CommandText + "szNotes='" + SqlText(str2) + "', ";
            cmd.CommandText = cmd.CommandText + "wHeatNo=0" + SqlNumber(this.txtHeatNo.Text) + ", ";
            cmd.CommandText = cmd.CommandText + "szDances='" + SqlText(this.txtDances.Text.Replace("'", "`")) + "', ";
            cmd.CommandText = cmd.CommandText + "wcsecAdj=(0" + SqlNumber(this.txtTimeAdj.Text) + "*60), ";
            cmd.CommandText = cmd.CommandText + "wcflight=0" + SqlNumber(this.txtCHeats.Text) + ", ";
            cmd.CommandText = cmd.CommandText + "wcrecall=0" + SqlNumber(this.txtCRecall.Text) + ", ";
            cmd.CommandText = cmd.CommandText + "szprizeval='" + str + "' ";
            cmd.CommandText = cmd.CommandText + "WHERE uidheat=0x" + SqlHex(this.szHeatId.Value);
            Global.ExecuteNonQuery(cmd);
            cmd.CommandText = "UPDATE dbheat SET ";
            OdbcCommand command2 = cmd;
            command2.CommandText = command2.CommandText + "szNotes='" + SqlText(str2) + "' WHERE uidheat>" + 0x1ffffUL + " AND uidbase!=0 AND uidbase=0x" + SqlHex(this.szHeatId.Value);
            Global.ExecuteNonQuery(cmd);
        }
    }
}
