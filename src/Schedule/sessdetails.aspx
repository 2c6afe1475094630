<%@ Page Language="C#" AutoEventWireup="true" CodeBehind="sessdetails.aspx.cs" Inherits="Onsite_Server.Schedule.SessionDetails" %>
<!DOCTYPE html>
<html>
<head runat="server"><title>Session Details</title></head>
<body>
<form id="form1" runat="server">
<asp:Table ID="detTable" runat="server">
<asp:TableRow><asp:TableCell>Name</asp:TableCell><asp:TableCell><asp:TextBox ID="txtNotes" runat="server" /></asp:TableCell></asp:TableRow>
<asp:TableRow><asp:TableCell>Start</asp:TableCell><asp:TableCell>
<asp:DropDownList ID="SelHour" runat="server">
<asp:ListItem Text="1" Value="3600" /><asp:ListItem Text="2" Value="7200" /><asp:ListItem Text="3" Value="10800" /><asp:ListItem Text="4" Value="14400" />
<asp:ListItem Text="5" Value="18000" /><asp:ListItem Text="6" Value="21600" /><asp:ListItem Text="7" Value="25200" /><asp:ListItem Text="8" Value="28800" />
<asp:ListItem Text="9" Value="32400" /><asp:ListItem Text="10" Value="36000" /><asp:ListItem Text="11" Value="39600" /><asp:ListItem Text="12" Value="0" />
</asp:DropDownList>
<asp:DropDownList ID="SelMin" runat="server">
<asp:ListItem Text="00" Value="0" /><asp:ListItem Text="15" Value="900" /><asp:ListItem Text="30" Value="1800" /><asp:ListItem Text="45" Value="2700" />
</asp:DropDownList>
<asp:DropDownList ID="SelAP" runat="server"><asp:ListItem Text="AM" Value="0" /><asp:ListItem Text="PM" Value="43200" /></asp:DropDownList>
</asp:TableCell></asp:TableRow>
<asp:TableRow><asp:TableCell ColumnSpan="2"><asp:Button ID="btnSave" runat="server" Text="Save" OnClick="SaveSession" /></asp:TableCell></asp:TableRow>
</asp:Table>
<asp:HiddenField ID="wCurSes" runat="server" />
</form>
</body>
</html>
