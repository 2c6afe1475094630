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
<div id="SSheetDiv" runat="server"><iframe id="SSheet" style="width:100%;height:80vh"></iframe></div>
<asp:HiddenField ID="heatIdCur" runat="server" Value="0" />
<asp:HiddenField ID="iCurSes" runat="server" />
<asp:HiddenField ID="iRowSel" runat="server" />
<asp:HiddenField ID="ScrollPos" runat="server" />
<asp:HiddenField ID="szSelHeat" runat="server" />
<asp:HiddenField ID="szAlert" runat="server" />
<asp:HiddenField ID="ScrPosRef" runat="server" />
<asp:HiddenField ID="cLinesShow" runat="server" />
<asp:HiddenField ID="szLogout" runat="server" />
<script type="text/javascript">
function F(id) { return document.getElementById(id); }
function Sheet() { return F('SSheet').contentWindow; }
// the running order shows the chosen session (this page's, once it has one); its session and timings fill the boxes
var fFirst = true;
F('SSheet').onload = function () {
  var d = Sheet().document, ses = d.getElementById('lstSessions'), cur = F('iCurSes').value;
  if (!ses) return;
  if (fFirst && cur && ses.value != cur && ses.querySelector('option[value="' + cur + '"]')) { fFirst = false; ses.value = cur; ses.onchange(); return; }
  fFirst = false;
  F('iCurSes').value = ses.value;
  var box = { txtSingle: 'csSingle', txtMulti: 'csMulti', txtSolo: 'csSolo', txtHeat: 'ccHeat', txtGrp: 'ccFinal', txtCFloor: 'cSplitFl' };
  for (var t in box) F(t).value = d.getElementById(box[t]).value;
};
F('SSheet').src = '../EventList.aspx?fSchedule=1';
// what this page posts: the heats selected in the running order and its hilited row
theForm.onsubmit = function () {
  var w = Sheet(), d = w.document;
  if (!d.getElementById('szSelHeat')) return true;
  w.selSave();
  F('szSelHeat').value = d.getElementById('szSelHeat').value;
  F('heatIdCur').value = d.getElementById('RowSel').value || '0';
  return true;
};
</script>
</form>
</body>
</html>
