<%@ Page Language="C#" AutoEventWireup="true" CodeBehind="FinalDefStore.aspx.cs" Inherits="Onsite_Server.Pad.FinalDefStore" %>
<!DOCTYPE html>
<html>
<head id="Head1" runat="server"><title>Store</title></head>
<body>
<form id="FormX" runat="server">
<asp:Label ID="chkSumVal" runat="server" />
</form>
</body>
</html>
