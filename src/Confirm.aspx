<%@ Page Language="C#" AutoEventWireup="true" CodeBehind="Confirm.aspx.cs" Inherits="Onsite_Server.Confirm" %>
<!DOCTYPE html>
<html>
<head runat="server"><title>Confirm Account</title></head>
<body>
<form id="form1" runat="server">
<asp:PlaceHolder ID="successPanel" runat="server"><p>Your account is confirmed. You can now log in.</p></asp:PlaceHolder>
<asp:PlaceHolder ID="errorPanel" runat="server" Visible="false"><p>This confirmation link is not valid or has already been used.</p><span id="txtError" runat="server"></span></asp:PlaceHolder>
</form>
</body>
</html>
