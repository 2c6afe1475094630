<%@ Page Language="C#" AutoEventWireup="true" CodeBehind="SheetFinalRate.aspx.cs" Inherits="Onsite_Server.Pad.SheetFinalRate" %>
<!DOCTYPE html>
<html>
<head><title>Rating</title>
<script type="text/javascript">
// a rating 1-9 for the couple goes to SheetFinalRateStore.aspx
function RdoClick(n) {
  var x = new XMLHttpRequest();
  x.open('GET', 'SheetFinalRateStore.aspx?mrk=' + document.getElementById('iMark').value + '&rnk=' + n
    + '&hid=' + document.getElementById('szHeatId').value + '&cpl=' + document.getElementById('compNo').innerText
    + '&szLogPrefix=' + encodeURIComponent(document.getElementById('szLogging').value));
  x.send();
}
</script>
</head>
<body>
<form id="form1" runat="server">
<asp:Label ID="heatName" runat="server" />
<asp:Table ID="TblFinal" runat="server">
  <asp:TableRow ID="srow" runat="server">
    <asp:TableCell><asp:Label ID="compNo" runat="server" /></asp:TableCell>
    <asp:TableCell><asp:RadioButton ID="v1" runat="server" GroupName="rate" Text="1" /></asp:TableCell>
    <asp:TableCell><asp:RadioButton ID="v2" runat="server" GroupName="rate" Text="2" /></asp:TableCell>
    <asp:TableCell><asp:RadioButton ID="v3" runat="server" GroupName="rate" Text="3" /></asp:TableCell>
    <asp:TableCell><asp:RadioButton ID="v4" runat="server" GroupName="rate" Text="4" /></asp:TableCell>
    <asp:TableCell><asp:RadioButton ID="v5" runat="server" GroupName="rate" Text="5" /></asp:TableCell>
    <asp:TableCell><asp:RadioButton ID="v6" runat="server" GroupName="rate" Text="6" /></asp:TableCell>
    <asp:TableCell><asp:RadioButton ID="v7" runat="server" GroupName="rate" Text="7" /></asp:TableCell>
    <asp:TableCell><asp:RadioButton ID="v8" runat="server" GroupName="rate" Text="8" /></asp:TableCell>
    <asp:TableCell><asp:RadioButton ID="v9" runat="server" GroupName="rate" Text="9" /></asp:TableCell>
  </asp:TableRow>
</asp:Table>
<asp:HiddenField ID="szHeatId" runat="server" />
<asp:HiddenField ID="iMark" runat="server" />
<asp:HiddenField ID="iDance" runat="server" />
<asp:HiddenField ID="szMovePlc" runat="server" />
<asp:HiddenField ID="szLogging" runat="server" />
</form>
</body>
</html>
