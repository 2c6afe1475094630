<%@ Page Language="C#" AutoEventWireup="true" CodeBehind="default.aspx.cs" Inherits="Onsite_Server.Register.Default" %>
<!DOCTYPE html>
<html>
<head id="Head1" runat="server"><title>Account Login</title></head>
<body>
<form id="form1" runat="server">
<table>
  <tr><td><asp:Image ID="Image1" runat="server" AlternateText="" /></td></tr>
  <tr id="TitleBar" runat="server"><td><asp:Label ID="szTitle" runat="server" /><asp:Image ID="imgHeader" runat="server" Visible="false" AlternateText="" /></td></tr>
  <tr id="warningrow" runat="server"><td id="warningtext" runat="server"></td></tr>
  <tr><td>E-mail <asp:TextBox ID="edUsername" runat="server" /></td></tr>
  <tr><td>Password <asp:TextBox ID="edPwd1" runat="server" TextMode="Password" /> (leave empty to have it mailed)</td></tr>
  <tr><td><asp:Button ID="btnLogin" runat="server" Text="Login" OnClick="OnLogin" /></td></tr>
  <tr><td><asp:HyperLink ID="OrgEmail" runat="server" Text="Contact the organiser" /></td></tr>
  <asp:Literal ID="NewSpot" runat="server"><tr><td><b>New account</b></td></tr></asp:Literal>
  <tr><td>First <asp:TextBox ID="edFirst" runat="server" /> Last <asp:TextBox ID="edLast" runat="server" /></td></tr>
  <tr><td>E-mail <asp:TextBox ID="NewEmail" runat="server" /></td></tr>
  <tr><td>Password <asp:TextBox ID="NewPwd1" runat="server" TextMode="Password" /> Again <asp:TextBox ID="NewPwd2" runat="server" TextMode="Password" /></td></tr>
  <tr><td><asp:Button ID="btnNew" runat="server" Text="Create Account" OnClick="NewAccount" /></td></tr>
</table>
<asp:HiddenField ID="edEventid" runat="server" />
</form>
</body>
</html>
