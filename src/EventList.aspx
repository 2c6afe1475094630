<%@ Page Language="C#" AutoEventWireup="true" CodeBehind="EventList.aspx.cs" Inherits="Onsite_Server.EventList" %>
<!DOCTYPE html>
<html>
<head id="Head1" runat="server"><title>Event List</title>
<style type="text/css">[checked=true] { background: #8cf; }</style>
<script type="text/javascript">
var iMouseDown = -1;
function F(id) { return document.getElementById(id); }
function PostCallBack(arg, tgt) { F('EventArg').value = arg; F('EventTgt').value = tgt; document.forms[0].submit(); }
function ToTop() { window.scrollTo(0, 0); }
function ExpComp() { PostCallBack('ExpComp', '0'); }
function FloorAssign() { selSave(); F('szSelGrp').value = F('selFloor').value; PostCallBack('FloorAssign', '0'); }
function Row(r) { return document.querySelector('[onclick="cClk(' + r + ')"]'); }
var hiRow = null;
function cClk(r) { var row = Row(r); if (!row) return; if (hiRow) hiRow.style.outline = ''; hiRow = row; row.style.outline = '2px solid blue'; F('RowSel').value = row.getAttribute('HeatId'); }
function Tgt() { return F('RowSel').value ? '0x' + F('RowSel').value : ''; }
function eClk(id) { }
window.addEventListener('load', function () {
  var w = F('szWarning'); if (w.value != '') { alert(w.value); w.value = ''; }
  var r = F('RowSel').value; F('RowSel').value = ''; cClk(r);   // the server names the hilited row by its number
});
</script>
<asp:PlaceHolder ID="scrollonactive" runat="server"><script type="text/javascript">window.onload = function () { var a = document.querySelector('.active'); if (a) a.scrollIntoView(); };</script></asp:PlaceHolder>
<asp:PlaceHolder ID="selScripts" runat="server" Visible="false"><script type="text/javascript">
function sel(r, on) { var c = document.querySelector('[onmousedown="mDown(\'' + r + '\')"]'); if (c) c.setAttribute('checked', on ? 'true' : 'false'); }
function mDown(r) { iMouseDown = r; var c = document.querySelector('[onmousedown="mDown(\'' + r + '\')"]'); sel(r, c.getAttribute('checked') != 'true'); }
function mOver(r) { if (iMouseDown >= 0) sel(r, true); }
function mOut(r) { }
function mUp(r) { iMouseDown = -1; }
function selSave() {
  var h = '', g = '';
  document.querySelectorAll('[selId][checked=true]').forEach(function (c) { var s = c.getAttribute('selId'); if (s.indexOf('0x') == 0) h += s + ','; else g += s + ','; });
  F('szSelHeat').value = h; F('szSelGrp').value = g;
}
</script></asp:PlaceHolder>
<asp:PlaceHolder ID="NoSelScripts" runat="server"><script type="text/javascript">
function selSave() { }
function mDown(r) { } function mOver(r) { } function mOut(r) { } function mUp(r) { }
</script></asp:PlaceHolder>
<asp:PlaceHolder ID="officialScripts" runat="server" Visible="false"><script type="text/javascript">
var jDown = '';
function jMdn(j) { jDown = j; } function jMup(j) { jDown = ''; }
function jClk(r, c) { var cell = F('R' + r + 'J' + c); if (!cell) return; cell.innerHTML = cell.innerHTML == 'X' ? '' : 'X'; var a = F('R' + r + 'JA'); if (a) a.setAttribute('fdirty', '1'); }
function aClk(r) {
  var a = F('R' + r + 'JA'), row = a.parentNode, list = '';
  for (var c = 10; c < 100; c++) { var cell = F('R' + r + 'J' + c); if (!cell) break; if (cell.innerHTML == 'X') list += (list ? ',' : '') + c; }
  var x = new XMLHttpRequest(); x.open('GET', 'JudgeAssign.aspx?cEvt=1&hid1=' + row.getAttribute('HeatId') + '&list1=' + list, false); x.send(); a.setAttribute('fdirty', '0');
}
</script></asp:PlaceHolder>
</head>
<body>
<form id="EvtList" runat="server">
<asp:Table ID="lblonly" runat="server">
<asp:TableRow ID="headerwidth" runat="server" />
<asp:TableHeaderRow ID="HeaderRow" runat="server">
<asp:TableHeaderCell ID="thShowHide" runat="server"><asp:CheckBox ID="chkShowHidden" runat="server" OnCheckedChanged="HideFinished" /></asp:TableHeaderCell>
<asp:TableHeaderCell ID="btnActive" runat="server" Text="Active" />
<asp:TableHeaderCell><asp:CheckBox ID="chkShowEntry" runat="server" OnCheckedChanged="ShowEntry" Text="Entries" /></asp:TableHeaderCell>
<asp:TableHeaderCell><asp:DropDownList ID="lstSessions" runat="server" OnSelectedIndexChanged="ChangeSession" /></asp:TableHeaderCell>
<asp:TableHeaderCell><asp:DropDownList ID="cHeatShow" runat="server">
<asp:ListItem Text="All" Value="10000" /><asp:ListItem Text="10" Value="10" /><asp:ListItem Text="25" Value="25" /><asp:ListItem Text="50" Value="50" /><asp:ListItem Text="100" Value="100" />
</asp:DropDownList></asp:TableHeaderCell>
<asp:TableHeaderCell><asp:TextBox ID="StartNo" runat="server" /><input type="button" id="btnClc" runat="server" /></asp:TableHeaderCell>
</asp:TableHeaderRow>
<asp:TableHeaderRow ID="CutPasteGroup" runat="server" Visible="false">
<asp:TableHeaderCell ID="btnPost" runat="server" />
<asp:TableHeaderCell ID="cellMod" runat="server">
<input type="button" value="Move" onclick="selSave();PostCallBack('Move',Tgt())" />
<input type="button" value="Group" onclick="selSave();PostCallBack('Group',Tgt())" />
<input type="button" value="Ungroup" onclick="selSave();PostCallBack('UnGroup','')" />
<asp:PlaceHolder ID="ShowQABtn" runat="server" Visible="false"><input type="button" value="Quick group" onclick="selSave();PostCallBack('GroupQ',Tgt())" /></asp:PlaceHolder>
<asp:PlaceHolder ID="ShowDetBtn" runat="server" Visible="false"><input type="button" value="Panel" onclick="PostCallBack('PanelInsert','')" /></asp:PlaceHolder>
<asp:PlaceHolder ID="menOnsite" runat="server">
<input type="button" value="Split" onclick="PostCallBack('SplitEvent','')" />
<input type="button" value="Finish" onclick="selSave();PostCallBack('Finish','')" />
<input type="button" value="Active" onclick="selSave();PostCallBack('Active',Tgt())" />
<input type="button" value="Peoples" onclick="selSave();PostCallBack('Peoples',Tgt())" />
<input type="button" value="Open" onclick="selSave();PostCallBack('OpenMark',Tgt())" />
<input type="button" value="Combine" onclick="selSave();PostCallBack('CombineRes',Tgt())" />
<input type="button" value="Recalc" onclick="PostCallBack('Recalc','')" />
</asp:PlaceHolder>
<span id="ClrMrks" runat="server"><input type="button" value="Clear marks" onclick="selSave();PostCallBack('ClearMarks',Tgt())" /></span>
<asp:DropDownList ID="selFloor" runat="server" />
</asp:TableHeaderCell>
</asp:TableHeaderRow>
</asp:Table>
<asp:Table ID="tblList" runat="server" />
<asp:HiddenField ID="szSelHeat" runat="server" />
<asp:HiddenField ID="szSelGrp" runat="server" />
<asp:HiddenField ID="EventArg" runat="server" />
<asp:HiddenField ID="EventTgt" runat="server" />
<asp:HiddenField ID="szWarning" runat="server" />
<asp:HiddenField ID="Officials" runat="server" />
<asp:HiddenField ID="RowSel" runat="server" />
<asp:HiddenField ID="fShowEntDet" runat="server" Value="0" />
<asp:HiddenField ID="szSelCurEvt" runat="server" />
<asp:HiddenField ID="fSelCurEvt" runat="server" Value="0" />
<asp:HiddenField ID="ScrPosRef" runat="server" />
<asp:HiddenField ID="fSelUsed" runat="server" />
<asp:HiddenField ID="ccFinal" runat="server" />
<asp:HiddenField ID="ccHeat" runat="server" />
<asp:HiddenField ID="cSplitFl" runat="server" />
<asp:HiddenField ID="csSingle" runat="server" />
<asp:HiddenField ID="csMulti" runat="server" />
<asp:HiddenField ID="csSolo" runat="server" />
<asp:HiddenField ID="ListExp" runat="server" />
</form>
</body>
</html>
