<%@ Page Language="C#" AutoEventWireup="true" CodeBehind="ModCpl.aspx.cs" Inherits="Onsite_Server.Common.ModCpl" %>
<!DOCTYPE html>
<html>
<head runat="server"><title>Modify Couple</title>
<script type="text/javascript">
function Comm(c) { document.getElementById('szComm').value = c; document.forms[0].submit(); }
function PenTypeChg() { document.getElementById('PenTgt').disabled = (document.getElementById('PenType').value == '2'); }
</script>
</head>
<body>
<form id="form1" runat="server">
<asp:Label ID="lblDesc" runat="server" />
<input type="button" value="Scratch" onclick="Comm('Scratch')" />
<asp:PlaceHolder ID="showDrop" runat="server"><input type="button" value="Drop" onclick="Comm('Drop')" /></asp:PlaceHolder>
<asp:PlaceHolder ID="showBye" runat="server"><input type="button" value="Bye" onclick="Comm('Bye')" /></asp:PlaceHolder>
Number <asp:TextBox ID="editCompNo" runat="server" /><input type="button" value="Set" onclick="Comm('Number')" />
Follow <asp:TextBox ID="editLady" runat="server" /><asp:RegularExpressionValidator ID="ExprRINL" runat="server" ControlToValidate="editLady" /><input type="button" value="Set" onclick="Comm('Lady')" />
<asp:PlaceHolder ID="showPlace" runat="server">Place <asp:TextBox ID="editPlace" runat="server" /><asp:RegularExpressionValidator ID="RegularExpressionValidator1" runat="server" ControlToValidate="editPlace" ValidationExpression="[0-9]*" /><input type="button" value="Set" onclick="Comm('Place')" /></asp:PlaceHolder>
Note <asp:TextBox ID="editNote" runat="server" /><input type="button" value="Set" onclick="Comm('Note')" />
Penalty <asp:DropDownList ID="PenType" runat="server"><asp:ListItem Text="Clear" Value="0" /><asp:ListItem Text="Round" Value="1" /><asp:ListItem Text="Final" Value="2" /></asp:DropDownList>
<asp:DropDownList ID="PenAmt" runat="server"><asp:ListItem Text="Disqualify" Value="0" /><asp:ListItem Text="1" Value="1" /><asp:ListItem Text="2" Value="2" /></asp:DropDownList>
<asp:DropDownList ID="PenTgt" runat="server" />
<input type="button" value="Set" onclick="Comm('Penalty')" />
<asp:HiddenField ID="szComm" runat="server" />
<asp:HiddenField ID="iRound" runat="server" />
</form>
</body>
</html>
