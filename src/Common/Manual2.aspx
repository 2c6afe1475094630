<%@ Page Language="C#" AutoEventWireup="true" CodeBehind="Manual2.aspx.cs" Inherits="Onsite_Server.Common.Manual2" %>
<!DOCTYPE html>
<html>
<head runat="server"><title>Manual Marks</title></head>
<body>
<form id="form1" runat="server">
<asp:Table runat="server"><asp:TableHeaderRow runat="server"><asp:TableHeaderCell ID="lblHeat" runat="server" /></asp:TableHeaderRow></asp:Table>
<input type="button" value="Save All" onclick="SaveResults(0)" />
<asp:Label ID="szMsg" runat="server" />
<asp:HiddenField ID="cCouples" runat="server" />
<asp:HiddenField ID="iDance" runat="server" />
<asp:HiddenField ID="szHID" runat="server" />
<asp:HiddenField ID="results" runat="server" />
<script type="text/javascript">
function CellId(d, j, c) { return ('0' + d).slice(-2) + ('0' + j).slice(-2) + ('00' + c).slice(-3); }
function SaveResults(d) {
    var out = '', c, dd, j, cell;
    for (c = 0; document.getElementById(CellId(0, 0, c)); c++) {
        for (dd = 0; document.getElementById(CellId(dd, 0, c)); dd++)
            for (j = 0; (cell = document.getElementById(CellId(dd, j, c))); j++)
                out += (cell.innerText.trim() + '0').charAt(0);
        out += '\n';
    }
    document.getElementById('results').value = out;
    document.getElementById('iDance').value = d;
    document.forms[0].submit();
}
</script>
<asp:PlaceHolder ID="scriptFinal" runat="server">
<script type="text/javascript">
function SetFocus(id) { var c = document.getElementById(id), v = prompt('Place', c.innerText.trim()); if (v != null) c.innerText = v.trim(); }
</script>
</asp:PlaceHolder>
<asp:PlaceHolder ID="scriptRound" runat="server">
<script type="text/javascript">
function Toggle(id) { var c = document.getElementById(id); c.innerText = c.innerText.trim() == 'X' ? '-' : 'X'; }
</script>
</asp:PlaceHolder>
</form>
</body>
</html>
