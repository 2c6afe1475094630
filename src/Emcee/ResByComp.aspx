<%@ Page Language="C#" AutoEventWireup="true" CodeBehind="ResByComp.aspx.cs" Inherits="Onsite_Server.Emcee.ResByComp" %>
<!DOCTYPE html>
<html>
<head><title>Results by competitor</title></head>
<body>
<form id="form1" runat="server"></form>
</body>
</html>
