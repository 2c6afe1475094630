<%@ Page Language="C#" AutoEventWireup="true" CodeBehind="_default.aspx.cs" Inherits="Onsite_Server.Registrar._default" %>
<!DOCTYPE html>
<html>
<head runat="server"><title>Registrar</title>
<script type="text/javascript">
function lstDBChgSel() { return confirm('Change the database?'); }
function lstToTxtMemb() { var l = document.getElementById('lstMembs'); document.getElementById('txtMemb').value = l.value; }
</script>
</head>
<body>
<form id="form1" runat="server">
<asp:CheckBox ID="chkPrice" runat="server" Text="Show prices" AutoPostBack="true" />
<asp:Button ID="btnReset" runat="server" Text="Reset all check-ins" OnClick="ClearCheckin" OnClientClick="return confirm('Reset all check-ins?');" />
<asp:DropDownList ID="ListDBClean" runat="server" AutoPostBack="true" OnSelectedIndexChanged="DataClean">
  <asp:ListItem Value="0">Database clean-up...</asp:ListItem>
  <asp:ListItem Value="1">Remove unreferenced accounts</asp:ListItem>
  <asp:ListItem Value="2">School, city and state clean-up</asp:ListItem>
</asp:DropDownList>
<asp:DropDownList ID="lstFeds" runat="server" AutoPostBack="true" OnSelectedIndexChanged="lstFeds_Changed">
  <asp:ListItem Value="">Membership repair...</asp:ListItem>
  <asp:ListItem Value="1">AAU</asp:ListItem>
  <asp:ListItem Value="2">USA Dance</asp:ListItem>
  <asp:ListItem Value="3">WDSF</asp:ListItem>
</asp:DropDownList>
<asp:PlaceHolder ID="Membership" runat="server" Visible="false">
<asp:DropDownList ID="lstInvalid" runat="server" AutoPostBack="true" OnSelectedIndexChanged="lstInvalid_Changed" />
<asp:PlaceHolder ID="btnPrintI" runat="server" Visible="false"><input type="button" value="Print" onclick="var w = window.open(''); w.document.write(document.getElementById('invList').innerHTML);" /><div id="invList" style="display:none"><%= GetHTML() %></div></asp:PlaceHolder>
<div id="instRIN" runat="server" visible="false"><asp:DropDownList ID="lstRINs" runat="server" /></div>
<div id="instMemb" runat="server" visible="false"><asp:DropDownList ID="lstMembs" runat="server" /><asp:TextBox ID="txtMemb" runat="server" /></div>
<asp:Button ID="btnUpdateMemb" runat="server" Text="Update" OnClick="btnUpdateMemb_Click" Visible="false" />
<asp:Label ID="lblNoUpdate" runat="server" Text="No update found" Visible="false" />
</asp:PlaceHolder>
<asp:HiddenField ID="szAlert" runat="server" /><asp:HiddenField ID="lstInval" runat="server" />
</form>
<iframe id="acctFrame" src="acctsel.aspx" style="width:32%;height:90vh"></iframe><iframe name="regform" src="../Registration/regform2.aspx" style="width:66%;height:90vh"></iframe>
</body>
</html>
