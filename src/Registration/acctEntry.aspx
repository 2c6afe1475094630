<%@ Page Language="C#" AutoEventWireup="true" CodeBehind="acctEntry.aspx.cs" Inherits="Onsite_Server.Registration.acctEntry" EnableEventValidation="false" %>
<!DOCTYPE html>
<html>
<head runat="server"><title>Entries</title>
<script type="text/javascript">
function cookie(n) { var m = document.cookie.match(new RegExp('(^|; )' + n + '=([^;]*)')); return m ? m[2] : '0'; }
function SetTeamLabels() { }
function setButtonState() {
  var l = document.getElementById('lstStyle'), f = document.getElementById('chkFrame');
  if (f && l && l.selectedIndex >= 0) f.src = '../EntryCheck.aspx?szItem=' + parseInt(l.options[l.selectedIndex].value.substring(2), 16);
}
function addEntry() { __doPostBack('btnAddEntry', cookie('lidLead') + ',' + cookie('lidFollow')); return false; }
function pageInit() {
  var m = document.getElementById('szMsg').value;
  if (m.length > 0) alert(m);
  if (document.getElementById('fPostBack').value == '1' && window.parent != window && parent.__doPostBack) parent.__doPostBack('AcctEntry', '');
}
</script>
</head>
<body onload="pageInit()">
<form id="entform" runat="server">
<table>
<tr><td>Division <asp:DropDownList ID="lstDiv" runat="server" AutoPostBack="true" OnSelectedIndexChanged="NewDivSel" />
 Age <asp:DropDownList ID="lstAge" runat="server" AutoPostBack="true" OnSelectedIndexChanged="lstSklFill" />
 Skill <asp:DropDownList ID="lstSkill" runat="server" AutoPostBack="true" OnSelectedIndexChanged="lstStyFill" /></td></tr>
<tr><td id="pnlStyle" runat="server">Dances<br /><asp:ListBox ID="lstStyle" runat="server" SelectionMode="Multiple" Rows="10" ondblclick="__doPostBack('lstStyle', this.selectedIndex)" /></td>
<td id="EntryListCell" runat="server"><iframe id="chkFrame" src="about:blank"></iframe></td></tr>
<tr><td><asp:Panel ID="MultiInstr" runat="server"><asp:Label ID="lblInstr" runat="server" /></asp:Panel>
<asp:Panel ID="SoloDesc" runat="server">Solo description <asp:TextBox ID="edSoloText" runat="server" /><asp:RegularExpressionValidator ID="ExprTxt1" runat="server" ControlToValidate="edSoloText" EnableClientScript="false" /></asp:Panel>
<asp:Button ID="btnAddEntry" runat="server" Text="Add Entry" OnClick="AddEntry" OnClientClick="return addEntry();" /></td></tr>
</table>
<div id="divFixMemb" runat="server" visible="false">
Lead: <asp:Label ID="lblLead" runat="server" /> <asp:Label ID="lblLLast" runat="server" />
Follow: <asp:Label ID="lblFollow" runat="server" /> <asp:Label ID="lblFLast" runat="server" />
<asp:Table ID="tblMemb" runat="server">
<asp:TableRow ID="trUSA" runat="server"><asp:TableCell>USA</asp:TableCell><asp:TableCell ID="tdUSAL" runat="server"><asp:TextBox ID="txtUSAL" runat="server" /><asp:Button ID="btnUSAL" runat="server" Text="Fix" OnClick="btnFix_Click" /><asp:RegularExpressionValidator ID="ExprNum1" runat="server" ControlToValidate="txtUSAL" EnableClientScript="false" /></asp:TableCell><asp:TableCell ID="tdUSAF" runat="server"><asp:TextBox ID="txtUSAF" runat="server" /><asp:Button ID="btnUSAF" runat="server" Text="Fix" OnClick="btnFix_Click" /><asp:RegularExpressionValidator ID="ExprNum2" runat="server" ControlToValidate="txtUSAF" EnableClientScript="false" /></asp:TableCell></asp:TableRow>
<asp:TableRow ID="trCDS" runat="server"><asp:TableCell>CDS</asp:TableCell><asp:TableCell ID="tdCDSL" runat="server" /><asp:TableCell ID="tdCDSF" runat="server" /></asp:TableRow>
<asp:TableRow ID="trWDSF" runat="server"><asp:TableCell>WDSF</asp:TableCell><asp:TableCell ID="tdWDSFL" runat="server"><asp:TextBox ID="txtWDSFL" runat="server" /><asp:Button ID="btnWDSFL" runat="server" Text="Fix" OnClick="btnFix_Click" /><asp:RegularExpressionValidator ID="ExprNum3" runat="server" ControlToValidate="txtWDSFL" EnableClientScript="false" /></asp:TableCell><asp:TableCell ID="tdWDSFF" runat="server"><asp:TextBox ID="txtWDSFF" runat="server" /><asp:Button ID="btnWDSFF" runat="server" Text="Fix" OnClick="btnFix_Click" /><asp:RegularExpressionValidator ID="ExprNum4" runat="server" ControlToValidate="txtWDSFF" EnableClientScript="false" /></asp:TableCell></asp:TableRow>
<asp:TableRow ID="trNDCA" runat="server"><asp:TableCell>NDCA</asp:TableCell><asp:TableCell ID="tdNDCAL" runat="server"><asp:TextBox ID="txtNDCAL" runat="server" /><asp:Button ID="btnNDCAL" runat="server" Text="Fix" OnClick="btnFix_Click" /><asp:RegularExpressionValidator ID="ExprNum7" runat="server" ControlToValidate="txtNDCAL" EnableClientScript="false" /></asp:TableCell><asp:TableCell ID="tdNDCAF" runat="server"><asp:TextBox ID="txtNDCAF" runat="server" /><asp:Button ID="btnNDCAF" runat="server" Text="Fix" OnClick="btnFix_Click" /><asp:RegularExpressionValidator ID="ExprNum8" runat="server" ControlToValidate="txtNDCAF" EnableClientScript="false" /></asp:TableCell></asp:TableRow>
<asp:TableRow ID="trCDF" runat="server"><asp:TableCell>CDF</asp:TableCell><asp:TableCell ID="tdCDFL" runat="server"><asp:TextBox ID="txtCDFL" runat="server" /><asp:Button ID="btnCDFL" runat="server" Text="Fix" OnClick="btnFix_Click" /><asp:RegularExpressionValidator ID="ExprNum9" runat="server" ControlToValidate="txtCDFL" EnableClientScript="false" /></asp:TableCell><asp:TableCell ID="tdCDFF" runat="server"><asp:TextBox ID="txtCDFF" runat="server" /><asp:Button ID="btnCDFF" runat="server" Text="Fix" OnClick="btnFix_Click" /><asp:RegularExpressionValidator ID="ExprNum10" runat="server" ControlToValidate="txtCDFF" EnableClientScript="false" /></asp:TableCell></asp:TableRow>
<asp:TableRow ID="trWDC" runat="server"><asp:TableCell>WDC</asp:TableCell><asp:TableCell ID="tdWDCL" runat="server"><asp:TextBox ID="txtWDCL" runat="server" /><asp:Button ID="btnWDCL" runat="server" Text="Fix" OnClick="btnFix_Click" /><asp:RegularExpressionValidator ID="ExprNum5" runat="server" ControlToValidate="txtWDCL" EnableClientScript="false" /></asp:TableCell><asp:TableCell ID="tdWDCF" runat="server"><asp:TextBox ID="txtWDCF" runat="server" /><asp:Button ID="btnWDCF" runat="server" Text="Fix" OnClick="btnFix_Click" /><asp:RegularExpressionValidator ID="ExprNum6" runat="server" ControlToValidate="txtWDCF" EnableClientScript="false" /></asp:TableCell></asp:TableRow>
<asp:TableRow ID="trAAU" runat="server"><asp:TableCell>AAU</asp:TableCell><asp:TableCell ID="tdAAUL" runat="server"><asp:TextBox ID="txtAAUL" runat="server" /><asp:Button ID="btnAAU" runat="server" Text="Fix" OnClick="btnFix_Click" /><asp:RegularExpressionValidator ID="ExprTxt2" runat="server" ControlToValidate="txtAAUL" EnableClientScript="false" /></asp:TableCell><asp:TableCell ID="tdAAUF" runat="server"><asp:TextBox ID="txtAAUF" runat="server" /><asp:Button ID="btnAAUF" runat="server" Text="Fix" OnClick="btnFix_Click" /><asp:RegularExpressionValidator ID="ExprTxt3" runat="server" ControlToValidate="txtAAUF" EnableClientScript="false" /></asp:TableCell></asp:TableRow>
</asp:Table>
<asp:Button ID="btnCloseMemb" runat="server" Text="Close" OnClick="btnCloseMemb_Click" CausesValidation="false" />
</div>
<asp:HiddenField ID="rinLead" runat="server" /><asp:HiddenField ID="rinFollow" runat="server" /><asp:HiddenField ID="bidCheck" runat="server" />
<asp:HiddenField ID="fPostBack" runat="server" /><asp:HiddenField ID="szErrorFld" runat="server" /><asp:HiddenField ID="szMsg" runat="server" />
<asp:HiddenField ID="LstStySel" runat="server" /><asp:HiddenField ID="StyleSelected" runat="server" />
</form>
</body>
</html>
