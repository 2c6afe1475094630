<%@ Page Language="C#" AutoEventWireup="true" CodeBehind="default.aspx.cs" Inherits="Onsite_Server.Schedule._default" %>
<!DOCTYPE html>
<html>
<head runat="server"><title>Schedule</title>
<script type="text/javascript">
function ShowAlert() { var a = document.getElementById('szAlert'); if (a.value != '') { alert(a.value); a.value = ''; } }
</script>
</head>
<body onload="ShowAlert()">
<form id="form1" runat="server">
<div id="timeset" runat="server">
Single <asp:TextBox ID="txtSingle" runat="server" AutoPostBack="true" OnTextChanged="SaveSettings" /><asp:RegularExpressionValidator ID="RegExS" runat="server" ControlToValidate="txtSingle" />
Multi <asp:TextBox ID="txtMulti" runat="server" AutoPostBack="true" OnTextChanged="SaveSettings" /><asp:RegularExpressionValidator ID="RegExM" runat="server" ControlToValidate="txtMulti" />
Solo <asp:TextBox ID="txtSolo" runat="server" AutoPostBack="true" OnTextChanged="SaveSettings" /><asp:RegularExpressionValidator ID="RegExO" runat="server" ControlToValidate="txtSolo" />
Heat <asp:TextBox ID="txtHeat" runat="server" AutoPostBack="true" OnTextChanged="SaveSettings" /><asp:RegularExpressionValidator ID="RegExH" runat="server" ControlToValidate="txtHeat" />
Couples/floor <asp:TextBox ID="txtGrp" runat="server" AutoPostBack="true" OnTextChanged="SaveSettings" />
Floors <asp:TextBox ID="txtCFloor" runat="server" AutoPostBack="true" OnTextChanged="SaveSettings" />
</div>
<div id="Scheduling" runat="server">
<asp:Button ID="btnBestGroup" runat="server" Text="Best Grouping" OnClick="BestGroup" />
<asp:Button ID="btnCompGroup" runat="server" Text="Competitor Grouping" OnClick="CompGroup" />
<asp:Button ID="btnRev" runat="server" Text="Revert" OnClick="Revert" />
</div>
<div id="LockBtnDiv" runat="server"><asp:Button ID="btnLock" runat="server" Text="Lock" OnClick="LockSched" /></div>
<div id="SSheetDiv" runat="server"></div>
<asp:HiddenField ID="heatIdCur" runat="server" Value="0" />
<asp:HiddenField ID="iCurSes" runat="server" />
<asp:HiddenField ID="iRowSel" runat="server" />
<asp:HiddenField ID="ScrollPos" runat="server" />
<asp:HiddenField ID="szSelHeat" runat="server" />
<asp:HiddenField ID="szAlert" runat="server" />
<asp:HiddenField ID="ScrPosRef" runat="server" />
<asp:HiddenField ID="cLinesShow" runat="server" />
<asp:HiddenField ID="szLogout" runat="server" />
</form>
</body>
</html>
