<%@ Page Language="C#" AutoEventWireup="true" CodeBehind="MemConv.aspx.cs" Inherits="Onsite_Server.Reports.MembConv" %>
<!DOCTYPE html>
<html>
<head><title>Member Conversion</title></head>
<body>
<form id="form1" runat="server"></form>
</body>
</html>
