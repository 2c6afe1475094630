<%@ Page Language="C#" AutoEventWireup="true" CodeBehind="KwikAdd.aspx.cs" Inherits="Onsite_Server.Common.KwikAdd" %>
<!DOCTYPE html>
<html>
<head runat="server"><title>Quick Add</title>
<script type="text/javascript">
function ShowWarning() { var w = document.getElementById('szWarning').value; if (w != '' && w != '-1') alert(w); }
</script>
</head>
<body onload="ShowWarning()">
<form id="form1" runat="server">
<asp:Label ID="lblTitle" runat="server" />
<asp:Label ID="lblx" runat="server" Text="Competitor number" />
<asp:TextBox ID="editCompNo" runat="server" />
<asp:Button ID="btnOK" runat="server" Text="OK" />
<asp:Label ID="lblA" runat="server" Text="Lead" Visible="false" />
<asp:Label ID="lblLead" runat="server" Visible="false" />
<asp:Label ID="lblB" runat="server" Text="Follow" Visible="false" />
<asp:DropDownList ID="lstFollow" runat="server" Visible="false" />
<asp:Button ID="btnAdd" runat="server" Text="Add" OnClick="AddEntry" />
<asp:Button ID="btnFAdd" runat="server" Text="Force add" OnClick="ForceAddEntry" />
<asp:HiddenField ID="szWarning" runat="server" />
<asp:HiddenField ID="szHeatId" runat="server" />
</form>
</body>
</html>
