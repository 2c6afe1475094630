<%@ Page Language="C#" AutoEventWireup="true" CodeBehind="EventDetailsEx.aspx.cs" Inherits="Onsite_Server.EventDetailsEx" %>
<!DOCTYPE html>
<html>
<head runat="server"><title>Event Details</title>
<script type="text/javascript">
function markDance(i) { document.getElementById('finishDance').value = i; document.forms[0].submit(); }
</script>
</head>
<body>
<form id="detForm" runat="server">
<asp:Label ID="lblTitle" runat="server" />
<asp:Table ID="tblInfo" runat="server">
<asp:TableHeaderRow ID="rowlbl" runat="server">
<asp:TableHeaderCell ID="lCplOnd" runat="server" Text="On deck" />
<asp:TableHeaderCell ID="lCplReg" runat="server" Text="Registered" />
<asp:TableHeaderCell ID="lCplTot" runat="server" Text="Total" />
<asp:TableHeaderCell ID="lcEvt" runat="server" Text="Heats" />
</asp:TableHeaderRow>
<asp:TableRow ID="rowCouples" runat="server">
<asp:TableCell ID="cCplOnd" runat="server" /><asp:TableCell ID="cCplReg" runat="server" /><asp:TableCell ID="cCplTot" runat="server" />
<asp:TableCell ID="lblcEvent" runat="server" /><asp:TableCell ID="cellScholarship" runat="server" />
</asp:TableRow>
<asp:TableRow ID="rowDeleteEmpty" runat="server"><asp:TableCell ColumnSpan="5"><asp:Button ID="btnDelEmpty" runat="server" Text="Remove empty heat" OnClick="RemoveEmpty" /></asp:TableCell></asp:TableRow>
<asp:TableRow ID="rowRecall" runat="server"><asp:TableCell ColumnSpan="5">
Recall <asp:TextBox ID="editRecall" runat="server" /> Heats <asp:TextBox ID="editHeats" runat="server" /> <asp:CheckBox ID="chkRotate" runat="server" Text="Rotate" />
<asp:Button ID="btnRecall" runat="server" Text="Set" OnClick="btnSetRecall" />
<asp:Button ID="btnMkFinal" runat="server" Text="Make final" OnClick="MakeFinal" />
</asp:TableCell></asp:TableRow>
</asp:Table>
<asp:HiddenField ID="heatId" runat="server" />
<asp:HiddenField ID="finishDance" runat="server" Value="-1" />
<asp:HiddenField ID="RefreshList" runat="server" />
</form>
</body>
</html>
