<%@ Page Language="C#" AutoEventWireup="true" CodeBehind="Default.aspx.cs" Inherits="Onsite_Server.CheckReg.Default" %>
<!DOCTYPE html>
<html>
<head id="Head1" runat="server"><title>Check Register</title>
<script type="text/javascript">
function onLoadPage() {
    var m = document.getElementById('szMsg');
    if (m.value != '') { alert(m.value); m.value = ''; }
    var who = document.getElementById('szWhoRet').value;
    if (who != '') {
        window.open('PrintCheck.aspx?szWho=' + encodeURIComponent(who)
            + '&szFor=' + encodeURIComponent(document.getElementById('szForRet').value)
            + '&szAmt=' + encodeURIComponent(document.getElementById('szAmtRet').value)
            + '&szDate=' + encodeURIComponent(document.getElementById('szDateRet').value), '_blank');
    }
    var p = document.getElementById('SeatScrollPos');
    if (p.value != '') window.scrollTo(0, parseInt(p.value));
}
function keepScroll() { document.getElementById('SeatScrollPos').value = window.pageYOffset || document.documentElement.scrollTop; }
</script>
</head>
<body onload="onLoadPage()" onscroll="keepScroll()">
<form id="form1" runat="server">
<asp:HiddenField ID="szMsg" runat="server" />
<asp:HiddenField ID="SeatScrollPos" runat="server" />
<asp:HiddenField ID="szWhoRet" runat="server" />
<asp:HiddenField ID="szForRet" runat="server" />
<asp:HiddenField ID="szAmtRet" runat="server" />
<asp:HiddenField ID="szDateRet" runat="server" />
<table>
<tr><td>Check No.</td><td><asp:TextBox ID="ChkNo" runat="server" /></td></tr>
<tr><td>Date</td><td><asp:TextBox ID="ChkDate" runat="server" /></td></tr>
<tr><td>Pay to / From</td><td><asp:TextBox ID="ChkTo" runat="server" /></td></tr>
<tr><td>For</td><td><asp:TextBox ID="ChkFor" runat="server" /></td></tr>
<tr><td>Amount</td><td><asp:TextBox ID="ChkAmt" runat="server" /></td></tr>
</table>
<asp:Button ID="Button1" runat="server" Text="Record Payment" OnClick="RecordPayment" />
<asp:Button ID="Button2" runat="server" Text="Record Expense" OnClick="RecordExpense" />
<asp:Button ID="Button3" runat="server" Text="Print Check" OnClick="PrintCheck" />
<asp:Button ID="Button4" runat="server" Text="Summary" OnClick="Summary" />
<asp:SqlDataSource ID="DSChecks" runat="server" ProviderName="System.Data.Odbc"
    SelectCommand="SELECT wpaymentid, wamount, DATE_FORMAT(drecieved,'%Y-%m-%d') AS drecieved, szdesc, szCategory, damount FROM dbpayment WHERE lpown IN (1,2,3) ORDER BY drecieved, wpaymentid"
    DeleteCommand="DELETE FROM dbpayment WHERE wpaymentid=?"
    UpdateCommand="SELECT ?, ?, ?, ?, ?, ?" />
<asp:GridView ID="DGChecks" runat="server" DataSourceID="DSChecks" DataKeyNames="wpaymentid" AutoGenerateColumns="false"
    OnRowUpdating="OnDGUpdating" OnRowDataBound="OnRowDataBound">
<Columns>
<asp:CommandField ShowEditButton="true" />
<asp:BoundField DataField="wamount" HeaderText="Check No." />
<asp:BoundField DataField="drecieved" HeaderText="Date" />
<asp:BoundField DataField="szdesc" HeaderText="To / From" />
<asp:BoundField DataField="szCategory" HeaderText="For" />
<asp:BoundField DataField="damount" HeaderText="Amount" />
<asp:TemplateField><ItemTemplate><asp:LinkButton ID="DelButton" runat="server" CommandName="Delete" Text="Delete" /></ItemTemplate></asp:TemplateField>
</Columns>
</asp:GridView>
</form>
</body>
</html>
