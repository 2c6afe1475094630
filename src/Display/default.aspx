<%@ Page Language="C#" AutoEventWireup="true" CodeBehind="default.aspx.cs" Inherits="Onsite_Server.Display._default" %>
<!DOCTYPE html>
<html>
<head id="Head1" runat="server"><title>Display</title></head>
<body>
<form id="form1" runat="server">
<asp:DropDownList ID="selDisplay" runat="server" AutoPostBack="true">
<asp:ListItem Value="../Current.aspx">Current heat</asp:ListItem>
<asp:ListItem Value="../Upcoming.aspx">Upcoming heats</asp:ListItem>
<asp:ListItem Value="Basic.aspx">Basic</asp:ListItem>
<asp:ListItem Value="Couples.aspx">Couples</asp:ListItem>
<asp:ListItem Value="Recalls.aspx">Recalls</asp:ListItem>
<asp:ListItem Value="HeatNo.aspx">Heat number</asp:ListItem>
<asp:ListItem Value="HeatNumber.aspx">Heat number, large</asp:ListItem>
<asp:ListItem Value="Single.aspx">Single</asp:ListItem>
<asp:ListItem Value="ThreeRight.aspx">Three right</asp:ListItem>
</asp:DropDownList>
<asp:HiddenField ID="szAlert" runat="server" />
<asp:PlaceHolder ID="msgScript" runat="server"></asp:PlaceHolder>
<asp:PlaceHolder ID="noMsgScript" runat="server"></asp:PlaceHolder>
<iframe id="display" style="width:100%;height:90vh"></iframe>
<asp:PlaceHolder ID="idScripts" runat="server">
<script type="text/javascript">
document.getElementById('display').src = document.getElementById('selDisplay').value;
</script>
</asp:PlaceHolder>
</form>
</body>
</html>
