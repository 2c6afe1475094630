<%@ Page Language="C#" AutoEventWireup="true" CodeBehind="HeatNumber.aspx.cs" Inherits="Onsite_Server.Display.HeatNumber" %>
<!DOCTYPE html>
<html>
<head><title>Heat</title></head>
<body>
<form id="form1" runat="server">
<asp:Table runat="server">
<asp:TableRow runat="server"><asp:TableCell ID="logo" runat="server" /></asp:TableRow>
<asp:TableRow runat="server"><asp:TableCell ID="lblheatno" runat="server" /></asp:TableRow>
</asp:Table>
<asp:HiddenField ID="docHeight" runat="server" Value="0" />
</form>
<script type="text/javascript">
var h = document.getElementById('docHeight');
if (h.value == '0') { h.value = window.innerHeight; document.forms[0].submit(); }
</script>
</body>
</html>
