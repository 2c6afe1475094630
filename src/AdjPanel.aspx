<%@ Page Language="C#" AutoEventWireup="true" CodeBehind="AdjPanel.aspx.cs" Inherits="Onsite_Server.AdjPanel" %>
<!DOCTYPE html>
<html>
<head runat="server"><title>Judging Panel</title></head>
<body>
<form id="form1" runat="server">
<asp:Label ID="lblTime" runat="server" />
<asp:DropDownList ID="lstCur" runat="server" />
<asp:Label ID="lblXch" runat="server" Text="Changes" />
<asp:DropDownList ID="lstXch" runat="server" />
<asp:HiddenField ID="mnAdj" runat="server" />
</form>
</body>
</html>
