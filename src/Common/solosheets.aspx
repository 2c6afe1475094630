<%@ Page Language="C#" AutoEventWireup="true" CodeBehind="solosheets.aspx.cs" Inherits="Onsite_Server.Common.solosheets" %>
<!DOCTYPE html>
<html>
<head><title>Solo Sheets</title></head>
<body>
<form id="form1" runat="server"></form>
</body>
</html>
