<%@ Page Language="C#" AutoEventWireup="true" CodeBehind="HeatNo.aspx.cs" Inherits="Onsite_Server.Display.HeatNo" %>
<!DOCTYPE html>
<html>
<head><title>Heat</title></head>
<body>
<form id="form1" runat="server">
<asp:Label ID="lblheatno" runat="server" />
<asp:Label ID="lblTime" runat="server" />
</form>
</body>
</html>
