<%@ Page Language="C#" AutoEventWireup="true" CodeBehind="default.aspx.cs" Inherits="Onsite_Server.Emcee._default" %>
<!DOCTYPE html>
<html>
<head><title>Emcee</title></head>
<body>
<form id="emceeForm" runat="server">
<asp:HiddenField ID="fOnDeck" runat="server" />
<asp:HiddenField ID="HiliteCur" runat="server" />
<iframe src="../Current.aspx" style="width:100%;height:45vh"></iframe>
<iframe src="../Upcoming.aspx" style="width:100%;height:45vh"></iframe>
<iframe id="res" style="width:100%;height:45vh"></iframe>
<asp:PlaceHolder ID="idScripts" runat="server">
<script type="text/javascript">
if (window.EventSource) new EventSource('../EventStatInit.aspx?prefs=E').onmessage = function (e) {
  if (e.data.indexOf('E:') != 0) return;
  var id = e.data.substr(2).replace(/^0x/i, ''), f = document.getElementsByTagName('iframe');
  document.getElementById('fOnDeck').value = id;
  for (var i = 0; i < f.length; i++) f[i].src = f[i].src;
  document.getElementById('HiliteCur').value = id;
  document.getElementById('res').src = 'ResByComp.aspx?szHeatId=' + id;
};
</script>
</asp:PlaceHolder>
<asp:PlaceHolder ID="msgScripts" runat="server"></asp:PlaceHolder>
</form>
</body>
</html>
