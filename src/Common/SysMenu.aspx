<%@ Page Language="C#" AutoEventWireup="true" CodeBehind="SysMenu.aspx.cs" Inherits="Onsite_Server.Common.SysMenu" %>
<!DOCTYPE html>
<html>
<head runat="server"><title>Menu</title>
<script type="text/javascript">
function GoToPage() {
    var s = document.getElementById('SelectPage'), v = s.value;
    s.selectedIndex = 0;
    if (v == '' || v == 'Help') return;
    if (v == 'LogOut') {
        document.cookie = 'Priv=; path=/; expires=Thu, 01 Jan 1970 00:00:00 GMT';
        v = '../Default.aspx';
    }
    window.location.href = v;
}
</script>
</head>
<body>
<form id="formOnsite" runat="server">
<asp:DropDownList ID="SelectPage" runat="server" />
</form>
</body>
</html>
