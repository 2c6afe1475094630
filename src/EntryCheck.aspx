<%@ Page Language="C#" AutoEventWireup="true" CodeBehind="EntryCheck.aspx.cs" Inherits="Onsite_Server.Registration.EntryCheck" %>
<!DOCTYPE html>
<html>
<head runat="server"><title>Entry check</title></head>
<body>
<form id="form1" runat="server">
<div id="divWarn" runat="server"><asp:Label ID="lblErr" runat="server" /></div>
<asp:HiddenField ID="hid" runat="server" /><asp:HiddenField ID="lidl" runat="server" /><asp:HiddenField ID="lidf" runat="server" />
</form>
</body>
</html>
