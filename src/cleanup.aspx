<%@ Page Language="C#" AutoEventWireup="true" CodeBehind="cleanup.aspx.cs" Inherits="Onsite_Server.Registrar.cleanup" %>
<!DOCTYPE html>
<html>
<head runat="server"><title>Data Cleanup</title>
<script type="text/javascript">
function XferToField() {
    var l = document.getElementById('lstFrom');
    if (l.selectedIndex >= 0) document.getElementById('txtTo').value = l.options[l.selectedIndex].text;
}
</script>
</head>
<body>
<form id="form1" runat="server">
Field <asp:DropDownList ID="selField" runat="server" AutoPostBack="true" OnSelectedIndexChanged="FillFromList">
  <asp:ListItem Value="">Choose a field</asp:ListItem>
  <asp:ListItem Value="szstudioname">Studio / School</asp:ListItem>
  <asp:ListItem Value="szcity">City</asp:ListItem>
  <asp:ListItem Value="szstate">State</asp:ListItem>
  <asp:ListItem Value="szcountry">Country</asp:ListItem>
</asp:DropDownList><br />
<asp:ListBox ID="lstFrom" runat="server" Rows="15" /><br />
Change to <asp:TextBox ID="txtTo" runat="server" />
<asp:Button ID="btnConvert" runat="server" Text="Convert" OnClick="DoCleanup" />
</form>
</body>
</html>
