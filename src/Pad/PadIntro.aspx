<%@ Page Language="C#" AutoEventWireup="true" CodeBehind="PadComm.cs" Inherits="Onsite_Server.Pad.PadIntro" %>
<!DOCTYPE html>
<html>
<head><title>Judge Pad</title>
<script type="text/javascript">
function PostCallBack(arg) {
  document.getElementById('EventArg').value = arg;
  document.getElementById('form1').submit();
}
</script>
</head>
<body>
<form id="form1" runat="server">
<div id="IntroDiv" runat="server">
<asp:Label ID="lblTop" runat="server" /><br />
<asp:Image ID="imgLogo" runat="server" AlternateText="" /><br />
<asp:Label ID="lblBtm" runat="server" />
</div>
<div id="SchedDiv" runat="server"></div>
<asp:HiddenField ID="EventArg" runat="server" />
</form>
</body>
</html>
