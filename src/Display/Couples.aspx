<%@ Page Language="C#" AutoEventWireup="true" CodeBehind="Couples.aspx.cs" Inherits="Onsite_Server.Display.Couples" %>
<!DOCTYPE html>
<html>
<head id="Head1" runat="server"><title>Couples</title></head>
<body>
<form id="form1" runat="server">
<asp:Table ID="tblNames" runat="server" />
<asp:Table ID="tblNums" runat="server" />
<asp:HiddenField ID="docHeight" runat="server" />
<asp:HiddenField ID="docWidth" runat="server" />
<asp:HiddenField ID="cCouples" runat="server" Value="0" />
</form>
<script type="text/javascript">
var w = document.getElementById('docWidth'), h = document.getElementById('docHeight');
if (w.value == '') { w.value = window.innerWidth; if (h) h.value = window.innerHeight; document.forms[0].submit(); }
</script>
</body>
</html>
