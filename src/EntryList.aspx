<%@ Page Language="C#" AutoEventWireup="true" CodeBehind="EntryList.aspx.cs" Inherits="Onsite_Server.EntryList" %>
<!DOCTYPE html>
<html>
<head runat="server"><title>Entry List</title>
<script type="text/javascript">
function Act(tgt, arg) { document.getElementById('EventTgt').value = tgt; document.getElementById('EventArg').value = arg; document.forms[0].submit(); }
function checkit(f) { Act('check', f); }
function scratchit(f, d) { if (confirm('Scratch ' + d + '?')) Act('scratch', f); }
function dropcpl(f, d) { if (confirm('Drop ' + d + '?')) Act('dropcpl', f); }
function Ungroup(hid, desc) { if (confirm('Ungroup ' + desc + '?')) Act('ungroup', hid); }
function recalcit() { Act('recalc', ''); }
function clearcheck() { Act('clearcheck', document.getElementById('szFiltSave').value); }
function KwikAdd(hid, desc, master) { window.open('Common/KwikAdd.aspx?hid=' + hid + '&desc=' + encodeURIComponent(desc) + (master ? '&fMaster=1' : '')); }
function Modify(uidht, lidlead, label) { window.open('Common/ModCpl.aspx?hid=' + uidht + '&lidno=' + lidlead + '&desc=' + encodeURIComponent(label)); }
</script>
</head>
<body>
<form id="evtCpl" runat="server">
<asp:PlaceHolder ID="shortStyle" runat="server" />
<table><tr>
<td id="ExpCont" runat="server"><asp:Label ID="lblEventNum" runat="server" /> <asp:Label ID="lblCCouples" runat="server" Visible="false" /> <asp:CheckBox ID="ChkFrom" runat="server" Text="From" /></td>
<td><asp:PlaceHolder ID="ShowAll" runat="server"><asp:Button ID="btnRecalc" runat="server" Text="Recalc" UseSubmitBehavior="false" /></asp:PlaceHolder>
<asp:PlaceHolder ID="ShowClear" runat="server"><asp:Button ID="btnClearChk" runat="server" Text="Clear check-in" UseSubmitBehavior="false" /></asp:PlaceHolder></td>
</tr></table>
<asp:Label ID="lblNotes" runat="server" />
<asp:PlaceHolder ID="showNP" runat="server" />
<asp:Table ID="tblInfo" runat="server">
<asp:TableHeaderRow ID="DanceRow" runat="server" Visible="false"><asp:TableHeaderCell ID="DanceSel" runat="server">
<asp:RadioButton ID="dance0" runat="server" GroupName="dance" Visible="false" /><asp:RadioButton ID="dance1" runat="server" GroupName="dance" Visible="false" />
<asp:RadioButton ID="dance2" runat="server" GroupName="dance" Visible="false" /><asp:RadioButton ID="dance3" runat="server" GroupName="dance" Visible="false" />
<asp:RadioButton ID="dance4" runat="server" GroupName="dance" Visible="false" /><asp:RadioButton ID="dance5" runat="server" GroupName="dance" Visible="false" />
<asp:RadioButton ID="dance6" runat="server" GroupName="dance" Visible="false" /><asp:RadioButton ID="dance7" runat="server" GroupName="dance" Visible="false" />
<asp:RadioButton ID="dance8" runat="server" GroupName="dance" Visible="false" /><asp:RadioButton ID="dance9" runat="server" GroupName="dance" Visible="false" />
</asp:TableHeaderCell></asp:TableHeaderRow>
<asp:TableRow ID="TableRow1" runat="server" />
</asp:Table>
<asp:HiddenField ID="EventTgt" runat="server" />
<asp:HiddenField ID="EventArg" runat="server" />
<asp:HiddenField ID="szIdRetry" runat="server" />
<asp:HiddenField ID="szFiltSave" runat="server" />
<asp:HiddenField ID="orgTop" runat="server" />
<asp:HiddenField ID="orgLeft" runat="server" />
<asp:HiddenField ID="orgHeight" runat="server" />
<asp:HiddenField ID="ScrollPos" runat="server" />
<asp:HiddenField ID="szMsg" runat="server" />
<asp:HiddenField ID="szRecall" runat="server" />
</form>
</body>
</html>
