<%@ Page Language="C#" AutoEventWireup="true" CodeBehind="OfficialsSched.aspx.cs" Inherits="Onsite_Server.Common.OfficialsSched" %>
<!DOCTYPE html>
<html>
<head runat="server"><title>Officials Schedule</title></head>
<body>
<form id="form1" runat="server"></form>
</body>
</html>
