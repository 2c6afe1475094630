<%@ Page Language="C#" AutoEventWireup="true" CodeBehind="_default.aspx.cs" Inherits="Onsite_Server.Chair._default" %>
<!DOCTYPE html>
<html>
<head id="Head1" runat="server"><title>Chairman</title></head>
<body>
<form id="form1" runat="server">
<asp:PlaceHolder ID="menOnsite" runat="server"></asp:PlaceHolder>
<asp:HiddenField ID="fOnDeck" runat="server" />
<asp:HiddenField ID="cPads" runat="server" />
<asp:HiddenField ID="cJdg" runat="server" />
<asp:HiddenField ID="altHeight" runat="server" />
<asp:HiddenField ID="ScrPosRef" runat="server" />
<asp:HiddenField ID="cLinesShow" runat="server" />
<div>Judges: <span id="judgeCount"></span></div>
<script type="text/javascript">
document.getElementById('judgeCount').innerHTML = document.getElementById('cJdg').value;
</script>
<asp:PlaceHolder ID="scriptOnsite" runat="server"></asp:PlaceHolder>
</form>
</body>
</html>
