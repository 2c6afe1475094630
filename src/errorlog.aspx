<%@ Page Language="C#" AutoEventWireup="true" CodeBehind="errorlog.aspx.cs" Inherits="Onsite_Server.errorlog" %>
<!DOCTYPE html>
<html>
<head runat="server"><title>Error Log</title></head>
<body>
<form id="form1" runat="server"></form>
</body>
</html>
