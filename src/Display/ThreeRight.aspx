<%@ Page Language="C#" AutoEventWireup="true" CodeBehind="ThreeRight.aspx.cs" Inherits="Onsite_Server.Display.ThreeRight" %>
<!DOCTYPE html>
<html>
<head><title>Display</title></head>
<body>
<iframe src="../Current.aspx" style="width:60%;height:95vh;float:left"></iframe>
<iframe src="HeatNo.aspx" style="width:38%;height:15vh"></iframe>
<iframe src="../Upcoming.aspx" style="width:38%;height:40vh"></iframe>
<iframe src="Recalls.aspx" style="width:38%;height:40vh"></iframe>
</body>
</html>
