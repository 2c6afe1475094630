<%@ Page Language="C#" AutoEventWireup="true" CodeBehind="Basic.aspx.cs" Inherits="Onsite_Server.Display.Basic" %>
<!DOCTYPE html>
<html>
<head id="Head1" runat="server"><title>Upcoming</title></head>
<body>
<form id="form1" runat="server">
<asp:Label ID="szNote" runat="server" />
<asp:Table ID="listTbl" runat="server" />
<asp:HiddenField ID="docWidth" runat="server" />
</form>
<script type="text/javascript">
var w = document.getElementById('docWidth'), h = document.getElementById('docHeight');
if (w.value == '') { w.value = window.innerWidth; if (h) h.value = window.innerHeight; document.forms[0].submit(); }
</script>
</body>
</html>
