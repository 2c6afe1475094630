<%@ Page Language="C#" AutoEventWireup="true" CodeBehind="SheetFinalRateStore.aspx.cs" Inherits="Onsite_Server.Pad.SheetFinalRateStore" %>
<!DOCTYPE html>
<html>
<head id="Head1" runat="server"><title>Store</title></head>
<body></body>
</html>
