<%@ Page Language="C#" AutoEventWireup="true" CodeBehind="_Default.cs" Inherits="Onsite_Server.Pad._default" %>
<!DOCTYPE html>
<html>
<head id="Head1" runat="server"><title>Judge Pad</title></head>
<body>
<form id="form1" runat="server">
<asp:PlaceHolder ID="idScripts1" runat="server">
<script type="text/javascript">
// the pad's event stream: "1" = new judge or heat, "3" = back to the intro screen
function PadListen() {
  var pad = document.getElementById('szMyIP').value;
  if (!window.EventSource || isNaN(parseInt(pad))) return;
  var es = new EventSource('ComPadInit.aspx?CallerIP=' + pad);
  es.onmessage = function (e) {
    if (e.data == '1' || e.data == '3') window.location.reload();
  };
}
</script>
</asp:PlaceHolder>
<asp:HiddenField ID="szMyIP" runat="server" />
<asp:HiddenField ID="szCurJudge" runat="server" />
<asp:HiddenField ID="iCurMark" runat="server" />
<asp:HiddenField ID="szCurHeatId" runat="server" />
<asp:HiddenField ID="iCurDance" runat="server" />
<asp:HiddenField ID="iCurJudge" runat="server" />
<asp:HiddenField ID="szNextHeat" runat="server" />
<asp:HiddenField ID="fRunFinal" runat="server" />
<asp:HiddenField ID="WkspHeight" runat="server" />
<div id="padInfo"></div>
<iframe id="padWork"></iframe>
<asp:Label ID="lblChkSum" runat="server" />
<asp:PlaceHolder ID="idScripts2" runat="server">
<script type="text/javascript">
(function () {
  var v = function (id) { return document.getElementById(id).value; };
  document.getElementById('padInfo').innerText = 'Pad ' + v('szMyIP') + ': ' + v('szCurJudge') + ' ' + v('szNextHeat');
  // the intro screen, or the final's placement frame (or the recall sheet) for the current heat and dance
  var f = document.getElementById('padWork');
  if (v('fRunFinal') == 'true')
    f.src = 'Final.aspx?uidht=' + v('szCurHeatId') + '&idnc=' + v('iCurDance') + '&ijdg=' + v('iCurJudge');
  else if (v('fRunFinal') == 'false')
    f.src = 'SheetRecall.aspx?uidht=' + v('szCurHeatId') + '&ijdg=' + v('iCurJudge') + '&idnc=' + v('iCurDance');
  else if (v('fRunFinal') == 'intro')
    f.src = 'PadIntro.aspx?szTop=' + encodeURIComponent(v('szCurJudge')) + '&szBtm=' + encodeURIComponent(v('szNextHeat'))
      + (v('iCurJudge') ? '&jId=' + v('iCurJudge') : '');
  PadListen();
})();
</script>
</asp:PlaceHolder>
</form>
</body>
</html>
