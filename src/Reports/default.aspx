<%@ Page Language="C#" AutoEventWireup="true" CodeBehind="default.aspx.cs" Inherits="Onsite_Server.Reports._default" %>
<!DOCTYPE html>
<html>
<head runat="server"><title>Reports</title>
<script type="text/javascript">
function openReport() {
    var lst = document.getElementById('selReport');
    if (lst.selectedIndex < 0) return false;
    var v = lst.options[lst.selectedIndex].value;
    var i = v.indexOf('&');
    var url = 'tabular.aspx?repno=' + (i < 0 ? v : v.substring(0, i));
    if (i >= 0) {
        var txt = prompt(v.substring(i + 1), '');
        if (txt == null) return false;
        url += '&repText=' + encodeURIComponent(txt);
    }
    window.open(url, '_blank');
    return false;
}
function setJr(v) { document.getElementById('JrInfo').value = v; return true; }
function showAlert() {
    var a = document.getElementById('szAlert');
    if (a.value != '') { alert(a.value); a.value = ''; }
    var z = document.getElementById('JrInfo').value;
    if (z.indexOf('.zip') > 0) window.open('../reports/' + z, '_blank');
    var t = document.getElementById('TopLbl');
    var g = document.getElementById('topTable');
    if (t.value != '' && g && g.caption) g.caption.innerHTML = 'Top Awards - ' + t.value;
    t.value = '';
}
</script>
</head>
<body onload="showAlert()">
<form id="form1" runat="server">
<asp:HiddenField ID="JrInfo" runat="server" Value="0" />
<asp:HiddenField ID="TopLbl" runat="server" />
<asp:HiddenField ID="szAlert" runat="server" />
<h3>Reports</h3>
<asp:ListBox ID="selReport" runat="server" Rows="15" ondblclick="return openReport();" />
<br /><input type="button" value="Open Report" onclick="openReport();" />
<asp:PlaceHolder ID="NoStandalone1" runat="server"></asp:PlaceHolder>
<h3>Competitor Numbers</h3>
<table><tr><td id="btnNumAsign" runat="server">
Group A starts at <asp:TextBox ID="txtGrpA" runat="server" />
Group B starts at <asp:TextBox ID="txtGrpB" runat="server" />
<asp:RadioButton ID="rdoPro" runat="server" GroupName="grpB" Text="Pros in group B" Checked="True" />
<asp:RadioButton ID="rdoYth" runat="server" GroupName="grpB" Text="Youth in group B" />
<br />Skip numbers <asp:TextBox ID="txtExcl" runat="server" />
<asp:RadioButton ID="rdoRand" runat="server" GroupName="ord" Text="Random" Checked="True" />
<asp:RadioButton ID="rdoAlph" runat="server" GroupName="ord" Text="Alphabetical" />
<asp:RadioButton ID="rdoScho" runat="server" GroupName="ord" Text="By school" />
<br /><asp:Button ID="genNum" runat="server" Text="Assign Numbers" OnClick="AssignNumbers" />
<asp:Button ID="clrNum" runat="server" Text="Clear Numbers" OnClick="ClearNumbers" OnClientClick="return confirm('Clear all competitor numbers?');" />
</td></tr></table>
<h3>Program Listing</h3>
Session <asp:DropDownList ID="lstProgSes" runat="server" />
<asp:CheckBox ID="chkProgTime" runat="server" Text="ProgTime" />
<asp:CheckBox ID="chkShowCountry" runat="server" Text="ShowCountry" />
<asp:CheckBox ID="chkCompress" runat="server" Text="Compress" />
<asp:CheckBox ID="chkShowDiv" runat="server" Text="ShowDiv" />
<asp:CheckBox ID="chkShowSchool" runat="server" Text="ShowSchool" />
<asp:CheckBox ID="chkSimple" runat="server" Text="Simple" />
<asp:CheckBox ID="chkShowCity" runat="server" Text="ShowCity" />
<asp:CheckBox ID="chkHideNames" runat="server" Text="HideNames" />
<asp:CheckBox ID="chkShowState" runat="server" Text="ShowState" />
<asp:CheckBox ID="chkProgSupp" runat="server" Text="ProgSupp" />
<br />Header <asp:DropDownList ID="lstHL" runat="server"><asp:ListItem>BLANK</asp:ListItem><asp:ListItem Selected="True">Event Title</asp:ListItem><asp:ListItem>Section Title</asp:ListItem><asp:ListItem>Page Number</asp:ListItem></asp:DropDownList><asp:DropDownList ID="lstHC" runat="server"><asp:ListItem Selected="True">BLANK</asp:ListItem><asp:ListItem>Event Title</asp:ListItem><asp:ListItem>Section Title</asp:ListItem><asp:ListItem>Page Number</asp:ListItem></asp:DropDownList><asp:DropDownList ID="lstHR" runat="server"><asp:ListItem>BLANK</asp:ListItem><asp:ListItem>Event Title</asp:ListItem><asp:ListItem Selected="True">Section Title</asp:ListItem><asp:ListItem>Page Number</asp:ListItem></asp:DropDownList>
<br />Footer <asp:DropDownList ID="lstFL" runat="server"><asp:ListItem Selected="True">BLANK</asp:ListItem><asp:ListItem>Event Title</asp:ListItem><asp:ListItem>Section Title</asp:ListItem><asp:ListItem>Page Number</asp:ListItem></asp:DropDownList><asp:DropDownList ID="lstFC" runat="server"><asp:ListItem>BLANK</asp:ListItem><asp:ListItem>Event Title</asp:ListItem><asp:ListItem>Section Title</asp:ListItem><asp:ListItem Selected="True">Page Number</asp:ListItem></asp:DropDownList><asp:DropDownList ID="lstFR" runat="server"><asp:ListItem Selected="True">BLANK</asp:ListItem><asp:ListItem>Event Title</asp:ListItem><asp:ListItem>Section Title</asp:ListItem><asp:ListItem>Page Number</asp:ListItem></asp:DropDownList>
<br /><asp:Button ID="GenProgram" runat="server" Text="Generate Program" OnClick="GenFullProg" />
<asp:HyperLink ID="btnProg" runat="server" Text="DOWNLOAD PROGRAM" Target="_blank" />
<h3>Registrar</h3>
<asp:CheckBox ID="chkOmitHeats" runat="server" Text="Print empty notes" />
<asp:Button ID="btnLbl" runat="server" Text="Registrar List" OnClick="RegistrarLabel" />
<asp:HyperLink ID="btnRegLbl" runat="server" Text="DOWNLOAD LABELS" Target="_blank" />
<asp:PlaceHolder ID="DBIntegrity" runat="server">
<h3>Database Integrity</h3>
<asp:ListBox ID="lstErrEnt" runat="server" SelectionMode="Multiple" Rows="8" />
<asp:Button ID="btnShowBadEnt" runat="server" Text="Show Bad Entries" OnClick="ShowBadEntries" />
<asp:Button ID="btnClrBadEnt" runat="server" Text="Delete Selected Entries" OnClick="ClearBadEntries" />
<asp:ListBox ID="lstErrComp" runat="server" SelectionMode="Multiple" Rows="8" />
<asp:Button ID="btnShowDead" runat="server" Text="Show Unused Competitors" OnClick="ShowDeadComps" />
<asp:Button ID="btnClrDead" runat="server" Text="Delete Selected Competitors" OnClick="ClearDeadComps" />
</asp:PlaceHolder>
<h3>Top Awards</h3>
<asp:CheckBox ID="chkPtP" runat="server" Text="Professional" />
<asp:CheckBox ID="chkPtA" runat="server" Text="Amateur" />
<asp:CheckBox ID="chkPtPA" runat="server" Text="Pro-Am" Checked="True" />
<asp:CheckBox ID="chkPtSS" runat="server" Text="Student-Student" />
<asp:CheckBox ID="chkOnline" runat="server" Text="Online entries only" />
<asp:DropDownList ID="lstPtSty" runat="server">
<asp:ListItem Value="">All Styles</asp:ListItem>
<asp:ListItem Value="0x10">Standard</asp:ListItem>
<asp:ListItem Value="0x20">Latin</asp:ListItem>
<asp:ListItem Value="0x30">Smooth</asp:ListItem>
<asp:ListItem Value="0x40">Rhythm</asp:ListItem>
</asp:DropDownList>
<asp:DropDownList ID="lstPtSkl" runat="server">
<asp:ListItem Value="">All Levels</asp:ListItem>
<asp:ListItem Value="&amp;0xB800=0x2000">Newcomer</asp:ListItem>
<asp:ListItem Value="&amp;0xB800=0x2800">Bronze</asp:ListItem>
<asp:ListItem Value="&amp;0xB800=0x3000">Silver</asp:ListItem>
<asp:ListItem Value="&amp;0xB800=0x3800">Gold</asp:ListItem>
<asp:ListItem Value="&amp;0x8000=0x8000">Open</asp:ListItem>
</asp:DropDownList>
<asp:Button ID="btnTopCalc" runat="server" Text="Calculate Top Awards" OnClick="btnCalcTop" />
<asp:Button ID="btnDSS" runat="server" Text="DSS Series" OnClick="btnDSSeries" OnClientClick="return setJr(prompt('Junior points: 0 = none, 2 = half, 1 = full', '1'));" />
<asp:Button ID="btnSSS" runat="server" Text="Generic Series" OnClick="btnGenericSeries" OnClientClick="return setJr(prompt('Junior points: 0 = none, 2 = half, 1 = full', '1'));" />
<asp:SqlDataSource ID="MyDataSource" runat="server" ProviderName="System.Data.Odbc" CancelSelectOnNullParameter="true"
    SelectCommand="SELECT wcompno AS Number, szFirst AS First, szLast AS Last, szSchool AS School, PointSum AS Points FROM dbcomp WHERE PointSum&gt;0 AND ?&lt;&gt;'' ORDER BY PointSum DESC, szLast, szFirst">
<SelectParameters><asp:ControlParameter Name="TopLbl" ControlID="TopLbl" PropertyName="Value" /></SelectParameters>
</asp:SqlDataSource>
<asp:GridView ID="topTable" runat="server" DataSourceID="MyDataSource" Caption="Top Awards" EnableViewState="false" />
</form>
</body>
</html>
