<%@ Page Language="C#" AutoEventWireup="true" CodeBehind="Music.aspx.cs" Inherits="Onsite_Server.Music.Default" %>
<!DOCTYPE html>
<html>
<head id="Head1" runat="server"><title>Music</title></head>
<body>
<form id="emceeForm" runat="server">
<asp:HiddenField ID="fOnDeck" runat="server" />
<iframe src="../Current.aspx" style="width:100%;height:45vh"></iframe>
<iframe src="../Upcoming.aspx" style="width:100%;height:45vh"></iframe>
<asp:PlaceHolder ID="idScripts" runat="server">
<script type="text/javascript">
if (window.EventSource) new EventSource('../EventStatInit.aspx?prefs=E').onmessage = function (e) {
  if (e.data.indexOf('E:') != 0) return;
  var id = e.data.substr(2).replace(/^0x/i, ''), f = document.getElementsByTagName('iframe');
  document.getElementById('fOnDeck').value = id;
  for (var i = 0; i < f.length; i++) f[i].src = f[i].src;
};
</script>
</asp:PlaceHolder>
<asp:PlaceHolder ID="msgScripts" runat="server"></asp:PlaceHolder>
</form>
</body>
</html>
