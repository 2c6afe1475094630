<%@ Page Language="C#" AutoEventWireup="true" CodeBehind="Current.aspx.cs" Inherits="Onsite_Server.Display.Current" %>
<!DOCTYPE html>
<html>
<head id="Head1" runat="server"><title>Current</title></head>
<body>
<form id="form1" runat="server">
<asp:Table ID="tblLayout" runat="server">
<asp:TableRow runat="server"><asp:TableCell ID="cellHeatNo" runat="server"><span id="hnoText" runat="server"></span></asp:TableCell><asp:TableCell ID="cellTitle" runat="server"><span id="titleText" runat="server"></span></asp:TableCell></asp:TableRow>
<asp:TableRow runat="server"><asp:TableCell ID="cellML" runat="server" /><asp:TableCell ID="cellNames" runat="server"><asp:Table ID="tblNames" runat="server" /></asp:TableCell><asp:TableCell ID="cellMR" runat="server" /></asp:TableRow>
<asp:TableRow runat="server"><asp:TableCell ID="cellEvent" runat="server" /></asp:TableRow>
</asp:Table>
<asp:HiddenField ID="docHeight" runat="server" />
<asp:HiddenField ID="docWidth" runat="server" />
<asp:HiddenField ID="cCouples" runat="server" />
</form>
<script type="text/javascript">
var w = document.getElementById('docWidth'), h = document.getElementById('docHeight');
if (w.value == '') { w.value = window.innerWidth; if (h) h.value = window.innerHeight; document.forms[0].submit(); }
</script>
</body>
</html>
