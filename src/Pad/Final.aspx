<%@ Page Language="C#" AutoEventWireup="true" CodeBehind="_Default.cs" Inherits="Onsite_Server.Pad.Final" %>
<!DOCTYPE html>
<html>
<head><title>Final</title></head>
<body>
<form id="div_scroll" runat="server">
<asp:HiddenField ID="FinalID0" runat="server" />
<asp:HiddenField ID="FinalID1" runat="server" />
<asp:HiddenField ID="FinalID2" runat="server" />
<asp:HiddenField ID="FinalID3" runat="server" />
<asp:HiddenField ID="FinalID4" runat="server" />
<asp:HiddenField ID="FinalID5" runat="server" />
<asp:HiddenField ID="FinalID6" runat="server" />
<asp:HiddenField ID="FinalID7" runat="server" />
<asp:HiddenField ID="FinalID8" runat="server" />
<asp:HiddenField ID="FSR0" runat="server" />
<asp:HiddenField ID="FSR1" runat="server" />
<asp:HiddenField ID="FSR2" runat="server" />
<asp:HiddenField ID="FSR3" runat="server" />
<asp:HiddenField ID="FSR4" runat="server" />
<asp:HiddenField ID="FSR5" runat="server" />
<asp:HiddenField ID="FSR6" runat="server" />
<asp:HiddenField ID="FSR7" runat="server" />
<asp:HiddenField ID="FSR8" runat="server" />
<asp:HiddenField ID="hcHeats" runat="server" />
<asp:HiddenField ID="hcCouples" runat="server" />
<asp:HiddenField ID="szEvent" runat="server" />
<asp:HiddenField ID="szDance" runat="server" />
<asp:HiddenField ID="szHeatId" runat="server" />
<asp:HiddenField ID="iDance" runat="server" />
<asp:HiddenField ID="iJudge" runat="server" />
<asp:HiddenField ID="pxHeight" runat="server" />
<asp:HiddenField ID="wHeatNo" runat="server" />
<asp:HiddenField ID="szLogging" runat="server" />
<div id="frames"></div>
</form>
<script type="text/javascript">
// one placement frame (or rating sheet) per heat of the final, each told what to log with its marks
(function () {
  var v = function (id) { return document.getElementById(id).value; };
  for (var i = 0; i < 9; i++) {
    var h = v('FinalID' + i);
    if (!h) continue;
    var f = document.createElement('iframe');
    f.setAttribute('data-h', h);
    f.src = (v('FSR' + i) == '1' ? 'SheetFinalRate.aspx' : 'FinalDef.aspx') + '?uidht=' + h + '&ijdg=' + v('iJudge') + '&idnc=' + v('iDance');
    f.onload = function () {
      var l = this.contentDocument.getElementById('szLogging');
      if (l) l.value = v('wHeatNo') + ',' + v('iJudge') + ",'" + v('iDance') + "','" + this.getAttribute('data-h') + "'";
    };
    document.getElementById('frames').appendChild(f);
  }
})();
</script>
</body>
</html>
