<%@ Page Language="C#" AutoEventWireup="true" CodeBehind="_Default.cs" Inherits="Onsite_Server.Pad.FinalDef" %>
<!DOCTYPE html>
<html>
<head><title>Final Placement</title>
<script type="text/javascript">
// a couple cell, then a place cell: the couple takes that place (a place cell again gives it back)
var selCpl = null;
function cClk(id) {
  var c = document.getElementById(id);
  if (id.indexOf('Cpl') == 0) { selCpl = (c.innerText.trim() != '') ? c : null; return; }
  if (selCpl != null && c.getAttribute('abbr') == '0') {
    c.innerText = selCpl.innerText; c.setAttribute('abbr', selCpl.innerText);
    selCpl.innerText = ''; selCpl = null;
    var n = parseInt(document.getElementById('cRowsD').value);
    for (var i = 1; i <= n; i++) if (document.getElementById('Plc' + i).getAttribute('abbr') == '0') return;
    var x = new XMLHttpRequest(); x.open('GET', PlcQuery()); x.send();
  }
}
// the marks for FinalDefStore.aspx: Plc1..Plc<n> = the couple at each place
function PlcQuery() {
  var n = parseInt(document.getElementById('cRowsD').value), q = 'cPlc=' + (n + 1);
  for (var i = 1; i <= n; i++) q += '&Plc' + i + '=' + document.getElementById('Plc' + i).getAttribute('abbr');
  return 'FinalDefStore.aspx?hid=' + document.getElementById('szHeatId').value + '&imrk=' + document.getElementById('iMark').value
    + '&' + q + '&szLogPrefix=' + encodeURIComponent(document.getElementById('szLogging').value);
}
window.onload = function () {
  var m = document.getElementById('szMovePlc').value.split(',');
  for (var i = 0; i + 1 < m.length; i += 2) {
    var c = document.getElementById(m[i]);
    if (c) { c.innerText = m[i + 1]; c.setAttribute('abbr', m[i + 1]); }
  }
};
</script>
</head>
<body>
<form id="form1" runat="server">
<asp:Table ID="TblFinal" runat="server">
  <asp:TableRow><asp:TableCell ColumnSpan="5">Couples</asp:TableCell><asp:TableCell ColumnSpan="2">Places</asp:TableCell></asp:TableRow>
  <asp:TableRow><asp:TableCell ColumnSpan="5"><asp:Label ID="heatName" runat="server" /></asp:TableCell><asp:TableCell CssClass="plc">1: </asp:TableCell><asp:TableCell Width="80">&nbsp;</asp:TableCell></asp:TableRow>
</asp:Table>
<asp:HiddenField ID="cRowsD" runat="server" />
<asp:HiddenField ID="szHeatId" runat="server" />
<asp:HiddenField ID="iMark" runat="server" />
<asp:HiddenField ID="iDance" runat="server" />
<asp:HiddenField ID="szMovePlc" runat="server" />
<asp:HiddenField ID="szLogging" runat="server" />
</form>
</body>
</html>
