<%@ Page Language="C#" AutoEventWireup="true" CodeBehind="Default.aspx.cs" Inherits="Onsite_Server.Elegibilty.Default" %>
<!DOCTYPE html>
<html>
<head runat="server"><title>Eligibility</title>
<script type="text/javascript">
function SetFields(lid, last, first) {
  document.getElementById('txtRIN').value = lid; document.getElementById('txtNatL').value = last; document.getElementById('txtFirst').value = first;
}
</script>
</head>
<body>
<form id="form1" runat="server">
<div id="divImport" runat="server">
Event <asp:TextBox ID="eventID" runat="server" /> Qualifying % <asp:TextBox ID="qperc" runat="server" />
<asp:Button ID="btnPreCheck" runat="server" Text="Pre-check" OnClick="PreCheck" />
<asp:Button ID="btnCollectAll" runat="server" Text="Collect all" OnClick="CollectAll" />
<asp:Button ID="btnDumpTier" runat="server" Text="Tiers" OnClick="DumpTier" />
<asp:Button ID="btnDumpUnqual" runat="server" Text="Unqualified" OnClick="DumpUnqual" />
</div>
Last name <asp:TextBox ID="txtNatL" runat="server" /> <asp:Button ID="btnNatL" runat="server" Text="Look up" OnClick="Natl_Lookup" />
<asp:DropDownList ID="lstNatL" runat="server" />
Id <asp:TextBox ID="txtRIN" runat="server" /> <asp:DropDownList ID="lstOptRIN" runat="server" />
<input type="checkbox" onclick="document.getElementById('fShift').value = this.checked ? 'yes' : '';" />Renumber
<asp:Button ID="btnConvert" runat="server" Text="Convert" OnClick="ConvertMemb" />
<asp:Label ID="Messages" runat="server" /><asp:Label ID="Treasures" runat="server" /><asp:Label ID="szError" runat="server" />
<asp:HiddenField ID="txtFirst" runat="server" /><asp:HiddenField ID="fShift" runat="server" />
</form>
</body>
</html>
