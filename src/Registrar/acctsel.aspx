<%@ Page Language="C#" AutoEventWireup="true" CodeBehind="acctsel.aspx.cs" Inherits="Onsite_Server.Registrar.acctsel" %>
<!DOCTYPE html>
<html>
<head runat="server"><title>Accounts</title>
<script type="text/javascript">
function el(id) { return document.getElementById(id); }
function lstCompInvert(n) { el('CurSel').value = n; __doPostBack('LstCompSel', n); }
function renumber() {
  var sp = el('lcspan_' + el('CurSel').value); if (!sp) return;
  var n = prompt('New number for ' + sp.innerHTML, sp.getAttribute('atr'));
  if (n) { el('lidFrom').value = sp.getAttribute('atr'); el('lidTo').value = n; __doPostBack('UpdateMemb', ''); }
}
function printSheets() {
  window.open('heatlist.aspx?acctno=' + el('lstAccount').value + '&fPlc=' + el('chkPlacements').checked + '&fMdl=' + el('chkMedal').checked);
}
function pageInit() {
  el('divComp').scrollTop = el('ScrPosRef').value;
  if (el('fUpdReg').value != '0' && window.parent != window && parent.frames['regform']) parent.frames['regform'].location = '../Registration/regform2.aspx';
}
</script>
</head>
<body onload="pageInit()">
<form id="form1" runat="server">
<asp:DropDownList ID="lstAccount" runat="server" AutoPostBack="true" OnSelectedIndexChanged="lstAcctSelected" />
<a id="lnkAcct" href="../Registration/regform2.aspx" target="regform">Open account</a>
Order <asp:DropDownList ID="lstOrderBy" runat="server" AutoPostBack="true" OnSelectedIndexChanged="lstAcctFill">
  <asp:ListItem Value="szlast, szfirst">Name</asp:ListItem>
  <asp:ListItem Value="lacctid">Account</asp:ListItem>
  <asp:ListItem Value="szStudioname, szlast, szfirst">Studio</asp:ListItem>
</asp:DropDownList><br />
<asp:CheckBox ID="chkBalDue" runat="server" Text="Balance due over" AutoPostBack="true" OnCheckedChanged="lstAcctFill" /><asp:TextBox ID="editBalDue" runat="server" Text="0" />
<asp:CheckBox ID="chkOnline" runat="server" Text="Online entries" AutoPostBack="true" OnCheckedChanged="lstAcctFill" /><br />
<asp:CheckBox ID="chkModAfter" runat="server" Text="Changed after" AutoPostBack="true" OnCheckedChanged="chkModChanged" />
<asp:TextBox ID="txtYear" runat="server" />/<asp:TextBox ID="txtMon" runat="server" />/<asp:TextBox ID="txtDay" runat="server" />
<asp:CheckBox ID="chkChgReview" runat="server" Text="Changed since reconcile" AutoPostBack="true" OnCheckedChanged="chkModChanged" />
<div id="divComp" runat="server" style="overflow:auto;"><asp:CheckBoxList ID="lstComp" runat="server" /></div>
<input type="button" value="Renumber" onclick="renumber()" />
<asp:PlaceHolder ID="SSheet" runat="server" Visible="false">
<asp:CheckBox ID="chkPlacements" runat="server" Text="Placements" /><asp:CheckBox ID="chkMedal" runat="server" Text="Medals" />
<input type="button" value="Heat sheets" onclick="printSheets()" />
</asp:PlaceHolder>
<asp:CheckBoxList ID="lstPart" runat="server" AutoPostBack="true" OnSelectedIndexChanged="lstPartSelected" />
<asp:HiddenField ID="ScrPosRef" runat="server" /><asp:HiddenField ID="CurSel" runat="server" /><asp:HiddenField ID="CurVal" runat="server" />
<asp:HiddenField ID="fUpdReg" runat="server" /><asp:HiddenField ID="lidLSel" runat="server" /><asp:HiddenField ID="lidFSel" runat="server" />
<asp:HiddenField ID="szSelName" runat="server" /><asp:HiddenField ID="lidFrom" runat="server" /><asp:HiddenField ID="lidTo" runat="server" />
<asp:HiddenField ID="testfld" runat="server" />
</form>
</body>
</html>
