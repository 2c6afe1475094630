<%@ Page Language="C#" AutoEventWireup="true" CodeBehind="padlist.aspx.cs" Inherits="Onsite_Server.Controler.Padlist" %>
<!DOCTYPE html>
<html>
<head><title>Pads</title>
<script type="text/javascript">
var curPad = 0;
function Cmd(tgt, arg) {
  document.getElementById('EventTgt').value = tgt;
  document.getElementById('EventArg').value = arg;
  document.getElementById('padForm').submit();
}
function Frame(url) { var f = document.getElementById('menuFrame'); f.src = url; f.style.display = ''; }
function ComPad(tgt, msg) { var x = new XMLHttpRequest(); x.open('GET', 'compad.aspx?iTgt=' + tgt + '&szMsg=' + encodeURIComponent(msg)); x.send(); }
function AddPad(pad) { Cmd('AddPad', pad); }
function ClearNextEvent(pad) { Cmd('PadNextEvent', pad + ',0,0'); }
function PadNextEvent(pad) { var h = prompt('Next heat id (hex) for pad ' + pad); if (h) Cmd('PadNextEvent', pad + ',' + h + ',-1'); }
function AssignPadJudge(pad) { Frame('judgeselect.aspx?iPad=' + pad); }
function PadAssigned(id, name, pad) {
  Cmd('AssignPadJudge', "iNextJudge=" + id + ", szNextJudge='" + name.replace(/'/g, "''") + "' WHERE szPadID='" + pad + "'");
}
function PadCheck(pad) { ComPad(parseInt(pad, 10), '4'); }
function menuShowPad(pad, row) {
  curPad = pad;
  Frame('padmenu.aspx?t=Pad+' + pad + '&PadLive=Next+live&DefaultAssign=Default+judge&ClearPadAssn=Back+to+intro&ChangeFloor=Clear+floor'
    + '&RemovePad=Remove+pad&SendMsg=Message:');
}
function menuShow(menu) {
  curPad = 999;
  if (menu == 'menuCurrent') Frame('padmenu.aspx?t=All+pads&AllPadsToIntro=All+pads+to+intro&SendMsg=Message:');
  else if (menu == 'menuJudges') Frame('padmenu.aspx?t=Judges&ClearPadList=Clear+judges&DefSave=Save+as+default'
    + '&DefClear=Clear+defaults&DefRestore=Restore+defaults&DefAuto=Auto-assign');
  else Frame('padmenu.aspx?t=Next+event&SetNextEvent=Set+next+event&ClearEventList=Clear+events');
}
function MessageHandler(id, msg) {
  var def = { DefSave: 'S', DefClear: 'C', DefRestore: 'R', DefAuto: 'A' };
  document.getElementById('menuFrame').style.display = 'none';
  if (def[id]) Cmd('AssignDefPad', def[id]);
  else if (id == 'SendMsg') ComPad(curPad, msg);
  else if (id == 'PadLive') Cmd('AssignPadJudge', "iCurJudge=iNextJudge, szCurJudge=szNextJudge, szCurHeatId=szNextHeatId, szCurHeatLbl=szNextHeatLbl, "
    + "szCurDances=szNextDances, iCurDance=iNextDance WHERE szPadID='" + curPad + "'");
  else if (id == 'SetNextEvent') { var h = prompt('Heat id (hex)'); if (h) Cmd('SetNextEvent', h + ',-1'); }
  else if (curPad != 999) Cmd(id, curPad);
  else Cmd(id, '');
}
</script>
</head>
<body>
<form id="padForm" runat="server">
<asp:Table ID="tblPadList" runat="server" EnableViewState="false" />
<asp:HiddenField ID="curHeat" runat="server" />
<asp:HiddenField ID="curDance" runat="server" />
<asp:HiddenField ID="EventTgt" runat="server" />
<asp:HiddenField ID="EventArg" runat="server" />
<asp:HiddenField ID="szAlert" runat="server" />
<iframe id="menuFrame" style="display:none"></iframe>
</form>
</body>
</html>
