<%@ Page Language="C#" AutoEventWireup="true" CodeBehind="Skating.aspx.cs" Inherits="Onsite_Server.Skating" %>
<!DOCTYPE html>
<html>
<head runat="server"><title>Recall</title></head>
<body>
<form id="formOption" runat="server">
<asp:Label ID="evTitle" runat="server" />
<div id="divOption">
Recall <asp:RadioButton ID="chkMin" runat="server" GroupName="rcl" /> <asp:RadioButton ID="chkMax" runat="server" GroupName="rcl" />
 from <asp:Label ID="rclFrom" runat="server" /><br />
<asp:CheckBox ID="chkRound" runat="server" Text="Add a round" /><br />
<asp:Button ID="recallOK" runat="server" Text="OK" />
</div>
<asp:HiddenField ID="ShowRecallOption" runat="server" />
</form>
<script type="text/javascript">
if (document.getElementById('ShowRecallOption').value != 'Show') document.getElementById('divOption').style.display = 'none';
</script>
</body>
</html>
