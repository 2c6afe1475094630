<%@ Page Language="C#" AutoEventWireup="true" CodeBehind="Default.aspx.cs" Inherits="Onsite_Server.Default" %>
<!DOCTYPE html>
<html>
<head runat="server"><title>Onsite Login</title></head>
<body>
<form id="form1" runat="server">
<table>
  <tr><td id="LogoRow" runat="server"><asp:Image ID="Image1" runat="server" AlternateText="" /></td></tr>
  <tr><td id="versiontext" runat="server"></td></tr>
  <tr id="warningrow" runat="server"><td id="warningtext" runat="server"></td></tr>
  <asp:PlaceHolder ID="ReqEventId" runat="server" Visible="false">
  <tr><td>Event ID <asp:TextBox ID="edEventid" runat="server" /></td></tr>
  </asp:PlaceHolder>
  <tr><td>User name <asp:TextBox ID="edUsername" runat="server" /></td></tr>
  <tr><td>Password <asp:TextBox ID="edPwd1" runat="server" TextMode="Password" /></td></tr>
  <tr><td>Go to <asp:DropDownList ID="gotopage" runat="server" /></td></tr>
  <tr><td><asp:Button ID="Button1" runat="server" Text="Login" OnClick="OnLogin" /></td></tr>
  <asp:PlaceHolder ID="phNotice" runat="server"><tr><td>This site uses cookies.</td></tr></asp:PlaceHolder>
</table>
</form>
</body>
</html>
