<%@ Page Language="C#" AutoEventWireup="true" CodeBehind="HeatDetails.aspx.cs" Inherits="Onsite_Server.Common.HeatDetails" %>
<!DOCTYPE html>
<html>
<head runat="server"><title>Heat Details</title>
<script type="text/javascript">
function numcheck(id, label) { var t = document.getElementById(id); if (isNaN(t.value)) { alert(label + ' must be a number'); t.value = ''; } }
function SetRndOpts() { document.getElementById('chk8Cpl').disabled = !document.getElementById('genAllEvent').checked; }
function BreakAct(opt) {
  var u = 'BreakAct.aspx?opt=' + opt + '&hid=' + document.getElementById('szHeatId').value + '&txt=' + encodeURIComponent(document.getElementById('brkDesc').value)
    + '&tim=' + document.getElementById('brkMin').value + '&pub=' + (document.getElementById('brkPrivate').checked ? 1 : 0) + '&hdr=' + (document.getElementById('chkHeader').checked ? 1 : 0);
  var x = new XMLHttpRequest(); x.open('GET', u, false); x.send(); if (parent.ShowDetails) parent.ShowDetails();
}
</script>
</head>
<body>
<form id="form1" runat="server">
<asp:Table ID="detTable" runat="server">
<asp:TableRow><asp:TableHeaderCell ID="lblHeat" runat="server" ColumnSpan="2" /><asp:TableCell ID="TableHeaderCell1" runat="server" /></asp:TableRow>
<asp:TableRow><asp:TableCell>Notes</asp:TableCell><asp:TableCell><asp:TextBox ID="txtNotes" runat="server" /></asp:TableCell></asp:TableRow>
<asp:TableRow><asp:TableCell>Heat</asp:TableCell><asp:TableCell><asp:TextBox ID="txtHeatNo" runat="server" /></asp:TableCell></asp:TableRow>
<asp:TableRow><asp:TableCell>Dances</asp:TableCell><asp:TableCell><asp:TextBox ID="txtDances" runat="server" /></asp:TableCell></asp:TableRow>
<asp:TableRow><asp:TableCell>Time adjustment</asp:TableCell><asp:TableCell><asp:TextBox ID="txtTimeAdj" runat="server" /><asp:RegularExpressionValidator ID="RegularExpressionValidator1" runat="server" ControlToValidate="txtTimeAdj" ValidationExpression="-?[0-9]*" /></asp:TableCell></asp:TableRow>
<asp:TableRow><asp:TableCell>Heats</asp:TableCell><asp:TableCell><asp:TextBox ID="txtCHeats" runat="server" /></asp:TableCell></asp:TableRow>
<asp:TableRow><asp:TableCell>Recall</asp:TableCell><asp:TableCell><asp:TextBox ID="txtCRecall" runat="server" /></asp:TableCell></asp:TableRow>
<asp:TableRow><asp:TableCell>Prizes</asp:TableCell><asp:TableCell>
<asp:TextBox ID="txtSch1" runat="server" /><asp:TextBox ID="txtSch2" runat="server" /><asp:TextBox ID="txtSch3" runat="server" /><asp:TextBox ID="txtSch4" runat="server" />
<asp:TextBox ID="txtSch5" runat="server" /><asp:TextBox ID="txtSch6" runat="server" /><asp:TextBox ID="txtSch7" runat="server" /><asp:TextBox ID="txtSch8" runat="server" />
</asp:TableCell></asp:TableRow>
<asp:TableRow><asp:TableCell ColumnSpan="2"><asp:Button ID="btnSaveSettings" runat="server" Text="Save" OnClick="SaveSettings" /></asp:TableCell></asp:TableRow>
<asp:TableRow><asp:TableCell ColumnSpan="2">
<asp:RadioButton ID="genThisEvent" runat="server" GroupName="gen" Checked="true" Text="This event" /><asp:RadioButton ID="genAllEvent" runat="server" GroupName="gen" Text="All events" />
<asp:RadioButton ID="adjzero" runat="server" GroupName="adj" Checked="true" Text="0" /><asp:RadioButton ID="adjplus" runat="server" GroupName="adj" Text="+1" />
<asp:RadioButton ID="adjmins" runat="server" GroupName="adj" Text="-1" /><asp:RadioButton ID="adjClear" runat="server" GroupName="adj" Text="Clear" />
<asp:CheckBox ID="chkRepechage" runat="server" Text="Repechage" /><asp:CheckBox ID="chkSecond" runat="server" Text="Second" /><asp:CheckBox ID="chk8Cpl" runat="server" Text="8 couples" />
<asp:Button ID="btnGenRound" runat="server" Text="Generate rounds" OnClick="GenerateRounds" />
<asp:Button ID="btnDelEmpty" runat="server" Text="Remove empty" OnClick="DeleteEmpty" />
</asp:TableCell></asp:TableRow>
<asp:TableRow><asp:TableCell ColumnSpan="2">
<asp:TextBox ID="brkDesc" runat="server" /><asp:TextBox ID="brkMin" runat="server" />
<asp:RadioButton ID="brkPublic" runat="server" GroupName="brk" Text="Public" /><asp:RadioButton ID="brkPrivate" runat="server" GroupName="brk" Text="Private" />
<asp:CheckBox ID="chkHeader" runat="server" Text="Header" />
</asp:TableCell></asp:TableRow>
<asp:TableRow><asp:TableHeaderCell ID="brkModBtn" runat="server" onclick="BreakAct('C')" Text="Change" /><asp:TableHeaderCell ID="brkDelBtn" runat="server" onclick="BreakAct('D')" Text="Delete" /></asp:TableRow>
</asp:Table>
<asp:PlaceHolder ID="reloadSes" runat="server" Visible="false"><script type="text/javascript">if (parent.ShowSession) parent.ShowSession();</script></asp:PlaceHolder>
<asp:HiddenField ID="szHeatId" runat="server" />
<asp:HiddenField ID="szMsg" runat="server" />
<asp:HiddenField ID="m_szDances" runat="server" />
<asp:HiddenField ID="m_wHeatNo" runat="server" />
<asp:HiddenField ID="m_iSesCur" runat="server" />
<asp:HiddenField ID="m_uidheat" runat="server" />
</form>
</body>
</html>
