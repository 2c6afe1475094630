<%@ Page Language="C#" AutoEventWireup="true" CodeBehind="accttix.aspx.cs" Inherits="Onsite_Server.Registration.accttix" %>
<!DOCTYPE html>
<html>
<head runat="server"><title>Tickets</title>
<script type="text/javascript">
function OnSelChg() { document.getElementById('SectId').value = document.getElementById('lstSection').selectedIndex; }
function pageInit() {
  var m = document.getElementById('szMsg').value;
  if (m.length > 0) alert(m);
  if (document.getElementById('fPostBack').value == '1' && window.parent != window && parent.__doPostBack) parent.__doPostBack('AcctTix', '');
}
</script>
</head>
<body onload="pageInit()">
<form id="TixSelForm" runat="server">
<table>
<tr><td>Package <asp:DropDownList ID="lstPackage" runat="server" AutoPostBack="true" OnSelectedIndexChanged="lstSeatingFill" /></td></tr>
<tr><td>Seating <asp:DropDownList ID="lstSeating" runat="server" AutoPostBack="true" OnSelectedIndexChanged="lstSessionFill" /></td></tr>
<tr><td>Session <asp:DropDownList ID="lstSession" runat="server" AutoPostBack="true" OnSelectedIndexChanged="lstSectionFill" /></td></tr>
<tr><td>Section <asp:DropDownList ID="lstSection" runat="server" AutoPostBack="true" OnSelectedIndexChanged="lstCountFill" /></td></tr>
<tr><td>Count <asp:DropDownList ID="lstCount" runat="server" AutoPostBack="true" OnSelectedIndexChanged="lstCountSelected" /></td></tr>
<tr><td><asp:Panel ID="pnlReqInfo" runat="server"><asp:Label ID="lblReqInfo" runat="server" /> <asp:TextBox ID="edReqInfo" runat="server" /><asp:RegularExpressionValidator ID="ExprTxt1" runat="server" ControlToValidate="edReqInfo" EnableClientScript="false" /></asp:Panel></td></tr>
<tr><td><asp:Panel ID="pnlHotelInfo" runat="server"><asp:Label ID="lblHotel" runat="server" /> <asp:DropDownList ID="lstStartDay" runat="server" /></asp:Panel></td></tr>
<tr><td><asp:Label ID="lblPriceEa" runat="server" /> <asp:Label ID="lblSubtotal" runat="server" /></td></tr>
<tr><td><asp:Button ID="btnAddTix" runat="server" Text="Add to Account" OnClick="AddTixInfo" /></td></tr>
</table>
<asp:HiddenField ID="fPostBack" runat="server" /><asp:HiddenField ID="SectId" runat="server" /><asp:HiddenField ID="szMsg" runat="server" />
</form>
</body>
</html>
