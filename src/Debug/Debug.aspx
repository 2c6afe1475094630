<%@ Page Language="C#" AutoEventWireup="true" CodeBehind="Debug.aspx.cs" Inherits="Onsite_Server.Debug._default" %>
<!DOCTYPE html>
<html>
<head runat="server"><title>Debug</title></head>
<body>
<form id="form1" runat="server">
<asp:HiddenField ID="chType" runat="server" />
<asp:HiddenField ID="ipAddr" runat="server" />
<asp:PlaceHolder ID="idScripts" runat="server">
<script type="text/javascript">
window.onload = function () { document.getElementById('chType').value = ''; document.getElementById('ipAddr').value = ''; };
function Kill(type, i) {
    document.getElementById('chType').value = type;
    document.getElementById('ipAddr').value = i;
    document.getElementById('form1').submit();
}
</script>
</asp:PlaceHolder>
<asp:Table ID="tblListeners" runat="server">
  <asp:TableRow><asp:TableCell>Status</asp:TableCell><asp:TableCell>Pads</asp:TableCell><asp:TableCell>Controllers</asp:TableCell></asp:TableRow>
  <asp:TableRow><asp:TableCell ID="statusInfo" runat="server" /><asp:TableCell ID="padInfo" runat="server" /><asp:TableCell ID="ctrlInfo" runat="server" /></asp:TableRow>
</asp:Table>
<asp:Label ID="lblChgLogErr" runat="server" />
<asp:Button ID="btnQuickPick" runat="server" Text="Turn QuikPik ON" OnClick="btnQP" />
<br />
<asp:DropDownList ID="cSend" runat="server">
  <asp:ListItem Value="">Filter below</asp:ListItem>
  <asp:ListItem Value="ORDER BY dstamp DESC LIMIT 100">Last 100 marks</asp:ListItem>
  <asp:ListItem Value="WHERE chDance='chksum' ORDER BY wHeatNo DESC, jId">Checksums</asp:ListItem>
</asp:DropDownList>
Judge <asp:DropDownList ID="lJudge" runat="server" />
Heat <asp:TextBox ID="wHeatNo" runat="server" />
<asp:Button ID="btnShow" runat="server" Text="Show" />
<asp:Button ID="btnDelLog" runat="server" Text="Purge log older than 4 hours" OnClick="DelLog" />
<asp:Table ID="tblLog" runat="server" />
</form>
</body>
</html>
