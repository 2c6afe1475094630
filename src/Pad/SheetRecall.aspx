<%@ Page Language="C#" AutoEventWireup="true" CodeBehind="SheetRecall.aspx.cs" Inherits="Onsite_Server.Pad.SheetRecall" %>
<!DOCTYPE html>
<html>
<head><title>Recall</title>
<script type="text/javascript">
// a couple cell ticks or unticks the couple
function cClk(c) {
  c.setAttribute('abbr', c.getAttribute('abbr') == '1' ? '0' : '1');
  c.style.background = c.getAttribute('abbr') == '1' ? 'yellow' : '';
  Count();
}
function Count() {
  var n = 0, t = document.getElementById('TblRecall').getElementsByTagName('td');
  for (var i = 0; i < t.length; i++) if (t[i].getAttribute('abbr') == '1') { n++; t[i].style.background = 'yellow'; }
  document.getElementById('cTicked').innerText = n;
}
// the ticked couples go to SheetRecallStore.aspx, which shows the checksum
function Send() {
  var rec = '', t = document.getElementById('TblRecall').getElementsByTagName('td');
  for (var i = 0; i < t.length; i++) if (t[i].getAttribute('abbr') == '1') rec += t[i].innerText.trim() + ',';
  var x = new XMLHttpRequest();
  x.open('GET', 'SheetRecallStore.aspx?mrk=' + document.getElementById('iMark').value + '&hid=' + document.getElementById('szHeatId').value
    + '&rec=' + rec + '&log=' + encodeURIComponent(document.getElementById('szLogging').value));
  x.onload = function () {
    var m = /id="chkSumVal">([^<]*)</.exec(x.responseText);
    document.getElementById('chkSum').innerText = m ? m[1] : '';
  };
  x.send();
}
window.onload = Count;
</script>
</head>
<body>
<form id="form1" runat="server">
<asp:Label ID="heatName" runat="server" /> <asp:Label ID="danceName" runat="server" />
<div>Recall <asp:Label ID="cRecall" runat="server" />: <span id="cTicked"></span></div>
<asp:Table ID="TblRecall" runat="server" />
<input type="button" value="Send" onclick="Send()" /> <span id="chkSum"></span>
<asp:HiddenField ID="szHeatId" runat="server" />
<asp:HiddenField ID="iMark" runat="server" />
<asp:HiddenField ID="iDance" runat="server" />
<asp:HiddenField ID="szLogging" runat="server" />
</form>
</body>
</html>
