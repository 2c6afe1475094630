<%@ Page Language="C#" AutoEventWireup="true" CodeBehind="padmenu.aspx.cs" Inherits="Onsite_Server.Controler.PadMenu" %>
<!DOCTYPE html>
<html>
<head><title>Menu</title></head>
<body>
<form id="form1" runat="server" onsubmit="return false">
<asp:Label ID="evTitle" runat="server" />
<asp:Table ID="TblMenu" runat="server" />
</form>
</body>
</html>
