<%@ Page Language="C#" AutoEventWireup="true" CodeBehind="PanelStatus.aspx.cs" Inherits="Onsite_Server.Pad.PanelStatus" %>
<!DOCTYPE html>
<html>
<head id="Head1" runat="server"><title>Panel Status</title></head>
<body>
<form id="statform" runat="server">
<asp:HiddenField ID="GoSuccess" runat="server" />
</form>
</body>
</html>
