<%@ Page Language="C#" AutoEventWireup="true" CodeBehind="Default.aspx.cs" Inherits="Onsite_Server.Setup.Default" %>
<!DOCTYPE html>
<html>
<head runat="server"><title>Initial Setup</title>
<asp:PlaceHolder ID="idScripts" runat="server"></asp:PlaceHolder>
<script type="text/javascript">
window.onload = function () { var m = document.getElementById('szMsg'); if (m && m.value != '') alert(m.value.replace(/<br>/g, '\n')); };
</script>
</head>
<body>
<form id="form1" runat="server">
<asp:HiddenField ID="szMsg" runat="server" />
<table>
  <tr><td>Title</td><td><asp:TextBox ID="eventTitle" runat="server" /></td></tr>
  <tr><td>Location</td><td><asp:TextBox ID="eventLoc" runat="server" /></td></tr>
  <tr><td>Contact e-mail</td><td><asp:TextBox ID="contactEmail" runat="server" /></td></tr>
  <tr><td>Web site</td><td><asp:TextBox ID="contactWeb" runat="server" /></td></tr>
  <tr><td>Start (mm/dd/yyyy)</td><td><asp:TextBox ID="dateStart" runat="server" /></td></tr>
  <tr><td>End (mm/dd/yyyy)</td><td><asp:TextBox ID="dateEnd" runat="server" /></td></tr>
  <tr><td>Web</td><td>
    <asp:CheckBox ID="chkPublish" runat="server" Text="Publish" />
    <asp:CheckBox ID="chkEntry" runat="server" Text="Entry form open" />
    <asp:CheckBox ID="chkAccount" runat="server" Text="Accounts open" />
    <asp:CheckBox ID="chkPayment" runat="server" Text="Payments open" />
    <asp:CheckBox ID="chkTicket" runat="server" Text="Tickets open" />
    <asp:CheckBox ID="chkHideOff" runat="server" Text="Hide officials" />
    <asp:CheckBox ID="chkSchool" runat="server" Text="School required" />
    <asp:CheckBox ID="chkRestrictAcct" runat="server" Text="Restrict accounts" />
    <asp:CheckBox ID="chkHidePrice" runat="server" Text="Hide prices" />
  </td></tr>
  <tr><td>Limits</td><td>Total <asp:TextBox ID="wTotal" runat="server" /> Age <asp:TextBox ID="wAge" runat="server" /> Skill <asp:TextBox ID="wSkill" runat="server" /></td></tr>
  <tr><td>Show</td><td>
    <asp:CheckBox ID="chkShowEntry" runat="server" Text="Entries" />
    <asp:CheckBox ID="chkShowTime" runat="server" Text="Times" />
    <asp:CheckBox ID="chkShowSchool" runat="server" Text="Schools" />
    <asp:CheckBox ID="chkShowCompetitor" runat="server" Text="Competitors" />
  </td></tr>
  <tr><td>Account text</td><td><asp:TextBox ID="AcctAdd" runat="server" TextMode="MultiLine" /></td></tr>
  <tr><td>Ticket text</td><td><asp:TextBox ID="TixAdd" runat="server" TextMode="MultiLine" /></td></tr>
  <tr><td>Other payment link</td><td><asp:TextBox ID="CCLinkAdd" runat="server" /></td></tr>
  <tr><td>Receipt header</td><td><asp:TextBox ID="RcptHdr" runat="server" TextMode="MultiLine" /></td></tr>
  <tr><td>Receipt footer</td><td><asp:TextBox ID="RcptFtr" runat="server" TextMode="MultiLine" /></td></tr>
  <tr><td>Header colour</td><td><asp:TextBox ID="txtHeader" runat="server" /></td></tr>
  <tr><td>Discounts A/B/C</td><td>
    <asp:TextBox ID="wPCDiscA" runat="server" /><asp:TextBox ID="wCEDiscA" runat="server" />
    <asp:TextBox ID="wPCDiscB" runat="server" /><asp:TextBox ID="wCEDiscB" runat="server" />
    <asp:TextBox ID="wPCDiscC" runat="server" /><asp:TextBox ID="wCEDiscC" runat="server" />
  </td></tr>
  <tr><td>Card fee</td><td><asp:TextBox ID="wCCConFee" runat="server" /></td></tr>
  <tr id="OSHide1" runat="server"><td></td></tr>
  <tr><td>Rates</td><td>
    <asp:RadioButton ID="rdoPlace" runat="server" GroupName="rate" Text="By place" />
    <asp:RadioButton ID="rdoRate" runat="server" GroupName="rate" Text="Single rate" />
    Base <asp:TextBox ID="txtBase" runat="server" /> Increment <asp:TextBox ID="txtInc" runat="server" />
  </td></tr>
  <tr><td></td><td><asp:CheckBox ID="chkSaveComp" runat="server" Text="Save competitor numbers" AutoPostBack="true" OnCheckedChanged="chkSaveComp_CheckedChanged" /></td></tr>
  <tr><td></td><td><asp:Button ID="SaveAll" runat="server" Text="Save All" OnClick="SaveAllClick" /></td></tr>
</table>
<table>
  <tr><td><asp:HyperLink ID="lnkEntForm" runat="server" /></td></tr>
  <tr><td><asp:HyperLink ID="lnkSchedForm" runat="server" /></td></tr>
  <tr><td><asp:HyperLink ID="lnkEntList" runat="server" /></td></tr>
  <tr><td><asp:HyperLink ID="lnkOfficial" runat="server" /></td></tr>
  <tr><td><asp:HyperLink ID="lnkResults" runat="server" /></td></tr>
  <tr><td><asp:HyperLink ID="lnkStats" runat="server" /></td></tr>
</table>
<table>
  <tr><td>Card merchant</td><td><asp:DropDownList ID="lstMerch" runat="server">
    <asp:ListItem Value="">None</asp:ListItem>
    <asp:ListItem Value="PP">PayPal</asp:ListItem>
    <asp:ListItem Value="AN">Authorize.Net</asp:ListItem>
    <asp:ListItem Value="ST">Stripe</asp:ListItem>
  </asp:DropDownList></td></tr>
  <tr><td>Account</td><td><asp:TextBox ID="txtMerchID" runat="server" /></td></tr>
  <tr><td><asp:Label ID="lblMerchAlt" runat="server" Text="Key" /></td><td><asp:TextBox ID="txtMerchAlt" runat="server" /></td></tr>
  <tr><td></td><td><asp:Button ID="btnSaveMerch" runat="server" Text="Save Merchant" OnClick="SaveMerch" /></td></tr>
</table>
<asp:PlaceHolder ID="FeeSumm" runat="server"></asp:PlaceHolder>
<table id="tblPayment" runat="server">
  <tr><td><asp:ListBox ID="lstFees" runat="server" /><asp:Label ID="PaymentDesc" runat="server" /></td></tr>
</table>
<asp:HiddenField ID="ShowFees" runat="server" />
<asp:HiddenField ID="pmtInvoice" runat="server" />
<asp:HiddenField ID="pmtAmount" runat="server" />
<asp:HiddenField ID="pmtDesc" runat="server" />
<table>
  <tr><td>Login</td><td><asp:DropDownList ID="ExUser" runat="server" AutoPostBack="true" OnSelectedIndexChanged="UserSel" /></td></tr>
  <tr><td>Name</td><td><asp:TextBox ID="txtUName" runat="server" /></td></tr>
  <tr><td>Password</td><td><asp:TextBox ID="txtUPass" runat="server" /></td></tr>
  <tr><td>Access</td><td>
    <asp:CheckBox ID="chkSetup" runat="server" Text="Setup" />
    <asp:CheckBox ID="chkBuild" runat="server" Text="Build" />
    <asp:CheckBox ID="chkTix" runat="server" Text="Tickets" />
    <asp:CheckBox ID="chkFin" runat="server" Text="Finance" />
    <asp:CheckBox ID="chkReg" runat="server" Text="Registrar" />
    <asp:CheckBox ID="chkReport" runat="server" Text="Reports" />
    <asp:CheckBox ID="chkSched" runat="server" Text="Schedule" />
    <asp:CheckBox ID="chkEmail" runat="server" Text="E-mail" />
    <asp:CheckBox ID="chkChair" runat="server" Text="Chairman" />
    <asp:CheckBox ID="chkAlt1" runat="server" Text="Emcee" />
    <asp:CheckBox ID="chkAlt2" runat="server" Text="Music" />
    <asp:CheckBox ID="chkScrut" runat="server" Text="Scrutineer" />
  </td></tr>
  <tr><td></td><td>
    <asp:Button ID="btnAddUser" runat="server" Text="Add" OnClick="AddUser" />
    <asp:Button ID="btnUpdUser" runat="server" Text="Update" OnClick="UpdateUser" />
    <asp:Button ID="btnDelUser" runat="server" Text="Delete" OnClick="DeleteUser" />
  </td></tr>
</table>
<table>
  <tr><td>Panel</td><td>On record</td></tr>
  <tr><td><asp:ListBox ID="lstPanel" runat="server" Rows="10" /></td>
      <td><asp:ListBox ID="lstPELVITO" runat="server" Rows="10" AutoPostBack="true" OnSelectedIndexChanged="offSelect" /></td></tr>
  <tr><td>Role <asp:TextBox ID="offRole" runat="server" />
    <asp:PlaceHolder ID="btnEdOff" runat="server">
      <asp:Button ID="btnAddPanel" runat="server" Text="Add to panel" OnClick="AddToPanel" />
      <asp:Button ID="btnOffUp" runat="server" Text="Up" OnClick="offUp" />
      <asp:Button ID="btnOffDown" runat="server" Text="Down" OnClick="offDown" />
      <asp:Button ID="btnOffDel" runat="server" Text="Delete" OnClick="offDel" />
    </asp:PlaceHolder>
    <asp:Button ID="btnSeq" runat="server" Text="Renumber" OnClick="OffSeq" /></td>
  <td>First <asp:TextBox ID="offFirst" runat="server" /> Last <asp:TextBox ID="offLast" runat="server" />
    <asp:PlaceHolder ID="btnAddOff" runat="server"><asp:Button ID="btnOffCreate" runat="server" Text="Add to record" OnClick="offCreate" /></asp:PlaceHolder><br />
    E-mail <asp:TextBox ID="offEmail" runat="server" />
    <asp:PlaceHolder ID="btnUpdEmail" runat="server"><asp:Button ID="btnOffEmail" runat="server" Text="Update e-mail" OnClick="offUpdate" /></asp:PlaceHolder></td></tr>
</table>
</form>
</body>
</html>
