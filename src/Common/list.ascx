<%@ Control Language="C#" AutoEventWireup="true" CodeBehind="list.ascx.cs" Inherits="Onsite_Server.common.SimpleList" %>
<script type="text/javascript">
function <%= ClientID %>Clk(row) {
  var f = document.getElementById('<%= fSingleSel.ClientID %>'), c = document.getElementById('<%= lstChk.ClientID %>');
  if (f.value == 'true') { __doPostBack('<%= ClientID %>', '' + row); return; }
  var s = ',' + c.value, k = ',' + row + ',';
  c.value = (s.indexOf(k) >= 0 ? s.replace(k, ',') : s + row + ',').substring(1);
}
</script>
<asp:Panel ID="slPanel" runat="server" style="resize:both; overflow:auto"><asp:Table ID="ListTable" runat="server" /></asp:Panel>
<asp:HiddenField ID="lstChk" runat="server" />
<asp:HiddenField ID="fSingleSel" runat="server" />
<asp:HiddenField ID="ScrollPos" runat="server" />
