<%@ Page Language="C#" AutoEventWireup="true" CodeBehind="JudgeAssign.aspx.cs" Inherits="Onsite_Server.JudgeAssign" %>
<!DOCTYPE html>
<html>
<head id="Head1" runat="server"><title>Judge Assign</title></head>
<body></body>
</html>
