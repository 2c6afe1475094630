<%@ Page Language="C#" AutoEventWireup="true" CodeBehind="Manual.aspx.cs" Inherits="Onsite_Server.Common.Manual" %>
<!DOCTYPE html>
<html>
<head runat="server"><title>Manual Marks</title></head>
<body>
<form id="form1" runat="server">
<asp:Table runat="server"><asp:TableHeaderRow runat="server"><asp:TableHeaderCell ID="lblHeat" runat="server" /></asp:TableHeaderRow></asp:Table>
<input type="button" value="Save All" onclick="SaveResults(0)" />
<asp:HiddenField ID="results" runat="server" />
<asp:HiddenField ID="SoloAvg" runat="server" />
<asp:HiddenField ID="SoloPlc" runat="server" />
<asp:HiddenField ID="SoloClc" runat="server" />
<asp:HiddenField ID="lstNums" runat="server" />
<asp:HiddenField ID="lstOffSel" runat="server" />
<asp:HiddenField ID="cTblRows" runat="server" />
<asp:HiddenField ID="fFinalJS" runat="server" />
<asp:HiddenField ID="cDancesJS" runat="server" />
<asp:HiddenField ID="cJudgesJS" runat="server" />
<asp:HiddenField ID="iJudgeMaxJS" runat="server" />
<asp:HiddenField ID="iDance" runat="server" />
<asp:HiddenField ID="szMsg" runat="server" />
<asp:HiddenField ID="iDMarked" runat="server" />
<script type="text/javascript">
function V(id) { return document.getElementById(id).value; }
function CellId(d, j, r) { return ('0' + d).slice(-2) + ('0' + j).slice(-2) + ('00' + r).slice(-3); }
function Cell(d, j, r) { var c = document.getElementById(CellId(d, j, r)); return c ? c.innerText.trim() : ''; }
function SetFocus(id) { var c = document.getElementById(id), v = prompt('Mark', c.innerText.trim()); if (v != null) c.innerText = v.trim(); }
function DoCopy(id) {
    var d = parseInt(id.substr(1, 2), 10), j = parseInt(id.substr(3, 2), 10), r;
    if (d == 0) return;
    for (r = 0; r < parseInt(V('cTblRows'), 10); r++) document.getElementById(CellId(d, j, r)).innerText = Cell(d - 1, j, r);
}
function Judges() { var rg = [], j; for (j = 0; j < parseInt(V('cJudgesJS'), 10); j++) rg.push(parseInt(document.getElementById('M00' + ('0' + j).slice(-2)).innerText, 10) - 10); return rg; }
if (document.getElementById('szMsg').value != '') alert(document.getElementById('szMsg').value);
</script>
<asp:PlaceHolder ID="scriptNums" runat="server" Visible="false">
<script type="text/javascript">
function SaveResults(d) {
    var cD = parseInt(V('cDancesJS'), 10), cR = parseInt(V('cTblRows'), 10), jdg = Judges(), fFinal = V('fFinalJS') == '1';
    var nums = V('lstNums').split(','), out = [], n, i, dd, j, r, rg;
    for (n = 0; n < nums.length; n++) {
        if (nums[n] == '0' || nums[n] == '') continue;
        rg = []; for (i = 0; i < (parseInt(V('iJudgeMaxJS'), 10) + 1) * cD; i++) rg.push('0');
        for (dd = 0; dd < cD; dd++)
            for (j = 0; j < jdg.length; j++)
                for (r = 0; r < cR; r++)
                    if (Cell(dd, j, r) == nums[n]) rg[jdg[j] * cD + dd] = fFinal ? '' + (r + 1) : '1';
        out.push(nums[n] + ',' + rg.join(''));
    }
    document.getElementById('results').value = out.join(':');
    document.getElementById('iDance').value = d;
    document.forms[0].submit();
}
</script>
</asp:PlaceHolder>
<asp:PlaceHolder ID="scriptSolo" runat="server" Visible="false">
<script type="text/javascript">
function SaveResults(d) {
    var jdg = Judges(), rg = [], sum = 0, plc = '', i, j, s;
    for (i = 0; i < (parseInt(V('iJudgeMaxJS'), 10) + 1) * 3; i++) rg.push('0');
    for (j = 0; j < jdg.length; j++) {
        s = ('00' + (parseInt(Cell(0, j, 0), 10) || 0)).slice(-3);
        for (i = 0; i < 3; i++) rg[jdg[j] * 3 + i] = s.charAt(i);
        sum += parseInt(s, 10); plc += '1';
    }
    document.getElementById('results').value = V('lstNums').split(',').slice(-2)[0] + ',' + rg.join('');
    document.getElementById('SoloAvg').value = (sum / jdg.length).toFixed(2);
    document.getElementById('SoloPlc').value = plc;
    document.getElementById('iDance').value = d;
    document.forms[0].submit();
}
</script>
</asp:PlaceHolder>
</form>
</body>
</html>
