<%@ Page Language="C#" AutoEventWireup="true" CodeBehind="Single.aspx.cs" Inherits="Onsite_Server.Display.Single" %>
<!DOCTYPE html>
<html>
<head><title>Display</title></head>
<body>
<iframe src="../Current.aspx" style="width:100%;height:95vh"></iframe>
</body>
</html>
