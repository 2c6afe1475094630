<%@ Page Language="C#" AutoEventWireup="true" CodeBehind="EntryDup.aspx.cs" Inherits="Onsite_Server.Common.EntryDup" %>
<!DOCTYPE html>
<html>
<head runat="server"><title>Duplicate Entries</title></head>
<body>
<form id="form1" runat="server">
<asp:HiddenField ID="szHeats" runat="server" />
<asp:HiddenField ID="szOpen" runat="server" />
</form>
</body>
</html>
