<%@ Page Language="C#" AutoEventWireup="true" CodeBehind="judgeselect.aspx.cs" Inherits="Onsite_Server.Controler.JudgeSelect" %>
<!DOCTYPE html>
<html>
<head><title>Judges</title>
<script type="text/javascript">
function mover(id) { document.getElementById(id).style.backgroundColor = '#ddd'; }
function mout(id) { document.getElementById(id).style.backgroundColor = ''; }
</script>
</head>
<body>
<form id="divScroll" runat="server">
Pad <asp:Label ID="padId" runat="server" />
<asp:Table ID="ListJudges" runat="server" />
</form>
</body>
</html>
