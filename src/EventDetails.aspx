<%@ Page Language="C#" AutoEventWireup="true" CodeBehind="EventDetails.aspx.cs" Inherits="Onsite_Server.EventDetails" %>
<!DOCTYPE html>
<html>
<head id="Head1" runat="server"><title>Event Details</title></head>
<body>
<form id="detForm" runat="server">
<asp:Label ID="lblTitle" runat="server" />
<asp:Table ID="tblInfo" runat="server">
<asp:TableRow ID="rowCouples" runat="server">
<asp:TableHeaderCell ID="lCplOnd" runat="server" Text="On deck" /><asp:TableCell ID="cCplOnd" runat="server" />
<asp:TableHeaderCell ID="lCplReg" runat="server" Text="Registered" /><asp:TableCell ID="cCplReg" runat="server" />
<asp:TableHeaderCell ID="lCplTot" runat="server" Text="Total" /><asp:TableCell ID="cCplTot" runat="server" />
<asp:TableHeaderCell ID="lcEvt" runat="server" Text="Heats" /><asp:TableCell ID="lblcEvent" runat="server" />
<asp:TableHeaderCell ID="cellScholarship" runat="server" /><asp:TableCell ID="judgeCell" runat="server" />
</asp:TableRow>
<asp:TableRow ID="rowRecall" runat="server"><asp:TableCell ColumnSpan="10">
Recall <asp:Label ID="lblRecall" runat="server" /> Heats <asp:Label ID="lblHeats" runat="server" /> <asp:Label ID="lblRotate" runat="server" Text="Rotate" />
</asp:TableCell></asp:TableRow>
</asp:Table>
<asp:HiddenField ID="heatId" runat="server" />
</form>
</body>
</html>
