<%@ Page Language="C#" AutoEventWireup="true" CodeBehind="Default.aspx.cs" Inherits="Onsite_Server.WDSF.Default" %>
<!DOCTYPE html>
<html>
<head runat="server">
    <title>WDSF Tools</title>
    <script type="text/javascript">
        // the list's "NO NAME MATCH, ENTER MIN" item asks for the MIN that the page reads from the hidden field
        function AskMin(lst, fld) {
            var m = lst.selectedIndex == 1 ? prompt("Enter the WDSF MIN", "") : "";
            document.getElementById(fld).value = m ? m : "0";
        }
        function ShowAlert() {
            var a = document.getElementById("szAlert");
            if (a && a.value.length > 0) { alert(a.value); a.value = ""; }
        }
    </script>
</head>
<body onload="ShowAlert()">
    <form id="form1" runat="server">
        <asp:PlaceHolder ID="LoginForm" runat="server">
            WDSF user <asp:TextBox ID="WDSFUser" runat="server" />
            Password <asp:TextBox ID="WDSFPass" runat="server" TextMode="Password" />
            <asp:Button ID="btnLogin" runat="server" Text="Login" />
        </asp:PlaceHolder>
        <asp:PlaceHolder ID="Worksheet" runat="server">
            <asp:Button ID="btnInit" runat="server" Text="Link all from WDSF ids" OnClick="btnInitLinks" /><br />
            <asp:DropDownList ID="lstEvents" runat="server" AutoPostBack="true" OnSelectedIndexChanged="SelectWDSFEvent" />
            <asp:DropDownList ID="lstWDSFEvent" runat="server" />
            <asp:Button ID="cmdEventLink" runat="server" Text="Link competition" OnClick="btnEventLink" />
            Location <asp:TextBox ID="txtFilter" runat="server" />
            <asp:Button ID="cmdFilter" runat="server" Text="Filter" OnClick="FilterEvents" /><br />
            <asp:DropDownList ID="lstOfficials" runat="server" AutoPostBack="true" OnSelectedIndexChanged="btnOfficialSel" />
            <asp:DropDownList ID="lstWDSFoffic" runat="server" onchange="AskMin(this, 'OfcMinNumber')" />
            <asp:Button ID="cmdOfficialLink" runat="server" Text="Link official" OnClick="btnOfficialLink" /><br />
            <asp:DropDownList ID="lstCompetitor" runat="server" AutoPostBack="true" OnSelectedIndexChanged="btnCompetitorSel" />
            <asp:DropDownList ID="lstWDSFComp" runat="server" />
            <asp:Button ID="cmdCompetitorLink" runat="server" Text="Link couple" OnClick="btnCompetitorLink" />
            <table runat="server">
                <tr id="ShowSingles" runat="server">
                    <td>
                        <asp:DropDownList ID="lstSingleLead" runat="server" onchange="AskMin(this, 'HisMinNumber')" />
                        <asp:DropDownList ID="lstSingleFollow" runat="server" onchange="AskMin(this, 'HerMinNumber')" />
                        <asp:DropDownList ID="lstAge" runat="server">
                            <asp:ListItem>Juvenile I</asp:ListItem>
                            <asp:ListItem>Juvenile II</asp:ListItem>
                            <asp:ListItem>Junior I</asp:ListItem>
                            <asp:ListItem>Junior II</asp:ListItem>
                            <asp:ListItem>Youth</asp:ListItem>
                            <asp:ListItem>Under 21</asp:ListItem>
                            <asp:ListItem Selected="True">Adult</asp:ListItem>
                            <asp:ListItem>Senior I</asp:ListItem>
                            <asp:ListItem>Senior II</asp:ListItem>
                            <asp:ListItem>Senior III</asp:ListItem>
                            <asp:ListItem>Senior IV</asp:ListItem>
                        </asp:DropDownList>
                        <asp:Button ID="cmdCreateCpl" runat="server" Text="Create WDSF couple" OnClick="btnCreateCpl" />
                    </td>
                </tr>
            </table>
            <asp:ListBox ID="lstOfficReg" runat="server" />
            <asp:Button ID="btnLoadOfc" runat="server" Text="Send officials" OnClick="SendOfficials" Enabled="false" />
            <asp:ListBox ID="lstCompReg" runat="server" />
            <asp:Button ID="btnLoadCpl" runat="server" Text="Send couples" OnClick="SendCouples" Enabled="false" />
            <asp:Button ID="btnUpload" runat="server" Text="Upload results" OnClick="UploadResults" Enabled="false" />
            <asp:Button ID="btnClose" runat="server" Text="Close competition" OnClick="CloseComp" Enabled="false" />
        </asp:PlaceHolder>
        <asp:PlaceHolder ID="errBox" runat="server" Visible="false">
            <asp:Label ID="lblError" runat="server" />
        </asp:PlaceHolder>
        <asp:HiddenField ID="HisMinNumber" runat="server" Value="0" />
        <asp:HiddenField ID="HerMinNumber" runat="server" Value="0" />
        <asp:HiddenField ID="OfcMinNumber" runat="server" Value="0" />
        <asp:HiddenField ID="UserID" runat="server" />
        <asp:HiddenField ID="PassID" runat="server" />
        <asp:HiddenField ID="szAlert" runat="server" />
    </form>
</body>
</html>
