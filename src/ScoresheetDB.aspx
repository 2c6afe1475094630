<%@ Page Language="C#" AutoEventWireup="true" CodeBehind="ScoresheetDB.aspx.cs" Inherits="Onsite_Server.Scoresheet" EnableViewState="false" %>
<!DOCTYPE html>
<html>
<head runat="server"><title>Scoresheet</title></head>
<body>
<form id="formDisplay" runat="server">
<asp:HiddenField ID="uidheat" runat="server" />
<asp:Label ID="heatTitle" runat="server" />
<asp:TextBox ID="txtChair" runat="server" />
<asp:TextBox ID="txtScrut" runat="server" />
</form>
</body>
</html>
