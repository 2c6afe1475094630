<%@ Page Language="C#" AutoEventWireup="true" CodeBehind="finsum.aspx.cs" Inherits="Onsite_Server.Reports.finsum" %>
<!DOCTYPE html>
<html>
<head><title>Account Financial Summary</title>
<style type="text/css">.t1b {font-size:14pt; font-weight:bold} .t2n {font-size:10pt} .t2b {font-size:10pt; font-weight:bold}</style>
</head>
<body>
<form id="form2" runat="server">
<asp:HiddenField ID="szAlert" runat="server" />
<div id="msg" runat="server"></div>
<div id="form1" runat="server"></div>
</form>
</body>
</html>
