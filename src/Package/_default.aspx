<%@ Page Language="C#" AutoEventWireup="true" CodeBehind="_default.aspx.cs" Inherits="Onsite_Server.Package._default" %>
<!DOCTYPE html>
<html>
<head runat="server"><title>Packages</title>
<script type="text/javascript">
window.onload = function () { var m = document.getElementById('szMsg'); if (m && m.value != '') alert(m.value); };
</script>
</head>
<body>
<form id="form1" runat="server">
<asp:HiddenField ID="szMsg" runat="server" />
<asp:HiddenField ID="SeatScrollPos" runat="server" />
<asp:HiddenField ID="PkgScrollPos" runat="server" />
<table>
  <tr><td>Youth</td><td>age under <asp:TextBox ID="txtYouthAge" runat="server" /> fee <asp:TextBox ID="txtYouthFee" runat="server" /> <asp:TextBox ID="txtYouthDesc" runat="server" /></td></tr>
  <tr><td>Adult</td><td>fee <asp:TextBox ID="txtAdultFee" runat="server" /> <asp:TextBox ID="txtAdultDesc" runat="server" /></td></tr>
  <tr><td>Pro</td><td>fee <asp:TextBox ID="txtProFee" runat="server" /> <asp:TextBox ID="txtProDesc" runat="server" /></td></tr>
  <tr><td></td><td><asp:Button ID="btnCompFee" runat="server" Text="Save Fees" OnClick="btnCompFee_Click1" /></td></tr>
</table>
Floor plan <asp:TextBox ID="txtFloorPlan" runat="server" />
<table id="tblSeating" runat="server">
  <tr><td>Sections <asp:TextBox ID="txtCSects" runat="server" /></td>
      <td>Label <asp:TextBox ID="txtSeatLbl" runat="server" /></td>
      <td>Seats each <asp:TextBox ID="txtCSeats" runat="server" /></td>
      <td>Session <asp:DropDownList ID="lstSeatSes" runat="server" /></td>
      <td><asp:Button ID="btnCreateSeat" runat="server" Text="Create Seating" OnClick="CreateSeating" /></td></tr>
</table>
<asp:Button ID="btnLockSeat" runat="server" Text="Lock Seating" OnClick="LockSeat" />
<asp:SqlDataSource ID="DSSeats" runat="server" ProviderName="System.Data.Odbc"
  SelectCommand="SELECT szSectId, wsectno, szsession, cseat, cavail FROM dbtix WHERE wsectno>0 ORDER BY szSectId, szsession, wsectno"
  UpdateCommand="SELECT 0" DeleteCommand="SELECT 0"
  OnUpdating="DSSeatsUpdating" OnDeleting="DSSeatsDeleting" />
<asp:GridView ID="DGSeats" runat="server" DataSourceID="DSSeats" AutoGenerateColumns="false"
  OnRowDataBound="DGSeatDataBound" OnRowUpdating="DGSeatsUpdating" OnRowDeleting="DGSeatsDeleting">
  <Columns>
    <asp:CommandField ShowEditButton="true" />
    <asp:BoundField DataField="szSectId" HeaderText="Section" />
    <asp:BoundField DataField="wsectno" HeaderText="No" ReadOnly="true" />
    <asp:BoundField DataField="szsession" HeaderText="Session" ReadOnly="true" />
    <asp:BoundField DataField="cseat" HeaderText="Seats" />
    <asp:BoundField DataField="cavail" HeaderText="Available" />
    <asp:TemplateField><ItemTemplate><asp:LinkButton ID="DelButton" runat="server" CommandName="Delete" Text="Delete" /></ItemTemplate></asp:TemplateField>
  </Columns>
</asp:GridView>
<div id="divPkg" runat="server">
<table id="tblPackage" runat="server">
  <tr><td>Package <asp:TextBox ID="txtPkgDesc" runat="server" /></td>
      <td>Seating <asp:DropDownList ID="lstPkgSeat" runat="server" /></td>
      <td>Sessions <asp:ListBox ID="lstPkgSes" runat="server" SelectionMode="Multiple" /></td></tr>
  <tr><td>Hotel nights <asp:TextBox ID="txtCHotel" runat="server" /> <asp:CheckBox ID="chkHotelDbl" runat="server" Text="Double" /></td>
      <td><asp:CheckBox ID="chkPkgSpec" runat="server" Text="Special" /> <asp:CheckBox ID="chkPkgAm" runat="server" Text="Am" /> <asp:CheckBox ID="chkPkgPro" runat="server" Text="Pro" /></td>
      <td>Requires <asp:TextBox ID="txtPkgRqd" runat="server" /> Price <asp:TextBox ID="txtPkgCost" runat="server" />
      <asp:Button ID="Button1" runat="server" Text="Create Package" OnClick="CreatePackage" /></td></tr>
</table>
</div>
<asp:Button ID="btnLockPkg" runat="server" Text="Lock Packages" OnClick="LockPkg" />
<asp:PlaceHolder ID="lblHelp" runat="server">Packages are locked: unlock them to change them.</asp:PlaceHolder>
<asp:SqlDataSource ID="DSPackage" runat="server" ProviderName="System.Data.Odbc"
  SelectCommand="SELECT szPackage, szsectid, szsession, croom, bdbl AS fDbl, wcost, cseat, cavail, bspecial AS special, bam AS Am, bpro AS Pro, wsort, szreq FROM dbtix WHERE wsectno=0 ORDER BY szPackage, szsectid, szsession"
  UpdateCommand="SELECT 0" DeleteCommand="SELECT 0"
  OnUpdating="DSPackageUpdating" OnDeleting="DSPackageDeleting" />
<asp:GridView ID="DGPackage" runat="server" DataSourceID="DSPackage" AutoGenerateColumns="false"
  OnRowDataBound="DGPkgDataBound" OnRowUpdating="DGPackageUpdating" OnRowDeleting="DGPackageDeleting">
  <Columns>
    <asp:CommandField ShowEditButton="true" />
    <asp:BoundField DataField="szPackage" HeaderText="Package" />
    <asp:BoundField DataField="szsectid" HeaderText="Seating" ReadOnly="true" />
    <asp:BoundField DataField="szsession" HeaderText="Sessions" ReadOnly="true" />
    <asp:BoundField DataField="croom" HeaderText="Nights" />
    <asp:CheckBoxField DataField="fDbl" HeaderText="Double" />
    <asp:BoundField DataField="wcost" HeaderText="Price" />
    <asp:BoundField DataField="cseat" HeaderText="Seats" />
    <asp:BoundField DataField="cavail" HeaderText="Available" />
    <asp:CheckBoxField DataField="special" HeaderText="Special" />
    <asp:CheckBoxField DataField="Am" HeaderText="Am" />
    <asp:CheckBoxField DataField="Pro" HeaderText="Pro" />
    <asp:BoundField DataField="wsort" HeaderText="Sort" />
    <asp:BoundField DataField="szreq" HeaderText="Requires" />
    <asp:TemplateField><ItemTemplate><asp:LinkButton ID="DelButton" runat="server" CommandName="Delete" Text="Delete" /></ItemTemplate></asp:TemplateField>
  </Columns>
</asp:GridView>
<asp:Button ID="btnClearAll" runat="server" Text="Clear All" OnClick="ClearAll" />
<asp:Button ID="btnClearPkg" runat="server" Text="Clear Packages" OnClick="ClearPkg" />
</form>
</body>
</html>
