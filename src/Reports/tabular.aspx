<%@ Page Language="C#" AutoEventWireup="true" CodeBehind="tabular.aspx.cs" Inherits="Onsite_Server.Reports.tabular" %>
<!DOCTYPE html>
<html>
<head><title>Report</title>
<style type="text/css">.h1 {font-size:16pt; font-weight:bold} .h4 {font-size:12pt}</style>
</head>
<body>
<div id="form1" runat="server"></div>
</body>
</html>
