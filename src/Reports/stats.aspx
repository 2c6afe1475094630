<%@ Page Language="C#" AutoEventWireup="true" CodeBehind="stats.aspx.cs" Inherits="Onsite_Server.Reports.stats" %>
<!DOCTYPE html>
<html>
<head id="Head1" runat="server"><title>Entry Statistics</title></head>
<body>
<form id="form1" runat="server">
<p>Year <asp:DropDownList ID="lstSzYear" runat="server" AutoPostBack="true" OnSelectedIndexChanged="PageRefresh" /></p>
<table>
<tr><td>Entries</td><td><asp:Label ID="lblcEntries" runat="server" /></td></tr>
<tr><td>Events</td><td><asp:Label ID="lblcEvent" runat="server" /></td></tr>
<tr><td>Competitors</td><td><asp:Label ID="lblcComp" runat="server" /></td></tr>
<tr><td>Judge sheets</td><td><asp:Label ID="lblcSheet" runat="server" /></td></tr>
</table>
<table>
<tr><td><asp:CheckBox ID="chkDivision" runat="server" Text="All divisions" AutoPostBack="true" OnCheckedChanged="Page_LoadCat" /></td><td><asp:CheckBox ID="chkSkill" runat="server" Text="All skills" AutoPostBack="true" OnCheckedChanged="Page_LoadCat" /></td><td><asp:CheckBox ID="chkAge" runat="server" Text="All ages" AutoPostBack="true" OnCheckedChanged="Page_LoadCat" /></td><td></td></tr>
<tr><td><asp:CheckBox ID="chkPro" runat="server" Text="Pro" AutoPostBack="true" OnCheckedChanged="Page_LoadDiv" /></td><td><asp:CheckBox ID="chkNewcomer" runat="server" Text="Newcomer" AutoPostBack="true" OnCheckedChanged="Page_LoadSkl" /></td><td><asp:CheckBox ID="chkAdult" runat="server" Text="Adult" AutoPostBack="true" OnCheckedChanged="Page_LoadAge" /></td><td>Events with 1+ couples <asp:Label ID="lblcFirst" runat="server" /></td></tr>
<tr><td><asp:CheckBox ID="chkAmateur" runat="server" Text="Amateur" AutoPostBack="true" OnCheckedChanged="Page_LoadDiv" /></td><td><asp:CheckBox ID="chkBronze" runat="server" Text="Bronze" AutoPostBack="true" OnCheckedChanged="Page_LoadSkl" /></td><td><asp:CheckBox ID="chkYouth" runat="server" Text="Youth" AutoPostBack="true" OnCheckedChanged="Page_LoadAge" /></td><td>2+ <asp:Label ID="lblcSecond" runat="server" /></td></tr>
<tr><td><asp:CheckBox ID="chkTeams" runat="server" Text="Teams" AutoPostBack="true" OnCheckedChanged="Page_LoadDiv" /></td><td><asp:CheckBox ID="chkSilver" runat="server" Text="Silver" AutoPostBack="true" OnCheckedChanged="Page_LoadSkl" /></td><td><asp:CheckBox ID="chkOpen" runat="server" Text="Open" AutoPostBack="true" OnCheckedChanged="Page_LoadAge" /></td><td>3+ <asp:Label ID="lblcThird" runat="server" /></td></tr>
<tr><td><asp:CheckBox ID="chkProAm" runat="server" Text="ProAm" AutoPostBack="true" OnCheckedChanged="Page_LoadDiv" /></td><td><asp:CheckBox ID="chkGold" runat="server" Text="Gold" AutoPostBack="true" OnCheckedChanged="Page_LoadSkl" /></td><td></td><td>4+ <asp:Label ID="lblcFourth" runat="server" /></td></tr>
<tr><td><asp:CheckBox ID="chkDSS" runat="server" Text="DSS" AutoPostBack="true" OnCheckedChanged="Page_LoadDiv" /></td><td><asp:CheckBox ID="chkNovice" runat="server" Text="Novice" AutoPostBack="true" OnCheckedChanged="Page_LoadSkl" /></td><td></td><td>5+ <asp:Label ID="lblcFifth" runat="server" /></td></tr>
<tr><td><asp:CheckBox ID="chkGlobal" runat="server" Text="Global" AutoPostBack="true" OnCheckedChanged="Page_LoadDiv" /></td><td><asp:CheckBox ID="chkPreChamp" runat="server" Text="PreChamp" AutoPostBack="true" OnCheckedChanged="Page_LoadSkl" /></td><td></td><td>6+ <asp:Label ID="lblcSixth" runat="server" /></td></tr>
<tr><td><asp:CheckBox ID="chkStudent" runat="server" Text="Student" AutoPostBack="true" OnCheckedChanged="Page_LoadDiv" /></td><td><asp:CheckBox ID="chkChamp" runat="server" Text="Champ" AutoPostBack="true" OnCheckedChanged="Page_LoadSkl" /></td><td></td><td>Total entries <asp:Label ID="lblcTotal" runat="server" /></td></tr>
<tr><td><asp:CheckBox ID="chkSolos" runat="server" Text="Solos" AutoPostBack="true" OnCheckedChanged="Page_LoadDiv" /></td><td><asp:CheckBox ID="chkOther" runat="server" Text="Other" AutoPostBack="true" OnCheckedChanged="Page_LoadSkl" /></td><td></td><td>Amateur students (selected) <asp:Label ID="lblcAmSel" runat="server" /></td></tr>
<tr><td><asp:CheckBox ID="chkMixed" runat="server" Text="Mixed" AutoPostBack="true" OnCheckedChanged="Page_LoadDiv" /></td><td><asp:CheckBox ID="chkScholarship" runat="server" Text="Scholarship" AutoPostBack="true" OnCheckedChanged="Page_LoadSkl" /></td><td></td><td>Amateur students (all) <asp:Label ID="lblcAmTot" runat="server" /></td></tr>
</table>
</form>
</body>
</html>
