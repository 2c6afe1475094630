<%@ Page Language="C#" AutoEventWireup="true" CodeBehind="regform2.aspx.cs" Inherits="Onsite_Server.Registration.regform2" %>
<!DOCTYPE html>
<html>
<head id="HEAD1" runat="server"><title>Account</title><asp:Literal ID="Csslink" runat="server" />
<script type="text/javascript">
function el(id) { return document.getElementById(id); }
function post(t) { __doPostBack(t, ''); }
function lstStudioSelected() { el('edStudio').value = el('lstStudio').value; }
function lstStudio0Selected() { el('edStudio0').value = el('lstStudio0').value; }
function emailChanged() { var b = el('btnNew'); if (b && b.value == 'Cancel') post('edEmail'); }
function hexByte(q) { var v = prompt(q, ''); if (v == null || !/^[0-9a-fA-F]{1,2}$/.test(v)) return null; return ('0' + v).slice(-2).toUpperCase(); }
function lstEntChgSel() {
  var op = el('lstEntryChg').value, v = '';
  el('txtEntryChg').value = ''; el('entryChgVal').value = '';
  if (op == 'Div' || op == 'Age' || op == 'Skl') {
    v = hexByte('New ' + op + ' (hex byte)'); if (v == null) { el('lstEntryChg').selectedIndex = 0; return; }
    el('entryChgVal').value = op == 'Div' ? '0x' + v : op == 'Age' ? '0x00' + v : '0x0000' + v;
  } else if (op == 'Flw' || op == 'Lea' || op == 'Move' || op == 'Due') {
    v = prompt(op == 'Flw' ? 'New follow number' : op == 'Lea' ? 'New lead number' : op == 'Move' ? 'Move to account' : 'New fee', '');
    if (v == null) { el('lstEntryChg').selectedIndex = 0; return; }
    el('txtEntryChg').value = v;
  } else if (op != 'Del' && op != 'Scr' && op != 'Swp') return;
  post('EntChange');
}
function lstTixChgSel() {
  var op = el('lstTixChg').value, v = '';
  if (op == 'Move' || op == 'Due' || op == 'Note') {
    v = prompt(op == 'Move' ? 'Move to account' : op == 'Due' ? 'New amount' : 'Note', '');
    if (v == null) { el('lstTixChg').selectedIndex = 0; return; }
  } else if (op != 'Paid' && op != 'Del') return;
  el('txtTixChg').value = v;
  post('PkgChange');
}
function lstPmtChgSel() {
  var op = el('lstPmtChg').value, v = '';
  if (op == 'Move' || op == 'Note') {
    v = prompt(op == 'Move' ? 'Move to account' : 'Note', '');
    if (v == null) { el('lstPmtChg').selectedIndex = 0; return; }
  } else if (op != 'Del') return;
  el('txtPmtChg').value = v;
  post('PmtChange');
}
function compNoChanged() { var v = prompt('Competition number', el('edCompNo').value); if (v == null) return false; el('edCompNo').value = v; return true; }
function membNoChanged() { var v = prompt('New number for competitor ' + el('membPrev').value, ''); if (v == null) return false; el('chgMembNo').value = v; return true; }
function cidNoChanged() { post('edCidNo'); }
function AcctSummary(lid) { window.open('acctreport.aspx?lidComp=' + lid, '_blank'); return false; }
function pageInit() { var m = el('returnErr'); if (m && m.value.length > 0) { alert(m.value); m.value = ''; } }
</script>
</head>
<body onload="pageInit()">
<form id="form1" runat="server">
<asp:Panel ID="primaryForm" runat="server">
<table>
<tr id="TitleBar" runat="server"><td><asp:Label ID="lblEvent" runat="server" /><asp:Image ID="imgHeader" runat="server" Visible="false" AlternateText="" /></td></tr>
<tr id="InfoRow" runat="server" visible="false"><td>Information</td></tr>
<tr id="AcctAddendRow" runat="server" visible="false"><td id="AcctAddendCell" runat="server"></td></tr>
<tr id="infoReqSch" runat="server" visible="false"><td>A studio (school) is required for this event.</td></tr>
</table>
<table>
<tr><td>Account <asp:Label ID="txAccountNo" runat="server" /> <asp:Button ID="btnShowAcct" runat="server" Text="Account Details" OnClick="btnShowAcct_Click" CausesValidation="false" /></td></tr>
</table>
<asp:PlaceHolder ID="ShowHideAcct" runat="server">
<table>
<tr><td>First</td><td><asp:TextBox ID="edFirstName" runat="server" /><asp:RegularExpressionValidator ID="ExprName1" runat="server" ControlToValidate="edFirstName" EnableClientScript="false" /><asp:RequiredFieldValidator ID="reqActFirst" runat="server" ControlToValidate="edFirstName" EnableClientScript="false" /></td></tr>
<tr><td>Last</td><td><asp:TextBox ID="edLastName" runat="server" /><asp:RegularExpressionValidator ID="ExprName2" runat="server" ControlToValidate="edLastName" EnableClientScript="false" /><asp:RequiredFieldValidator ID="reqActLast" runat="server" ControlToValidate="edLastName" EnableClientScript="false" /></td></tr>
<tr><td>E-mail</td><td><asp:TextBox ID="edEmail" runat="server" onchange="emailChanged()" /></td></tr>
<tr><td>Address</td><td><asp:TextBox ID="edAddress" runat="server" /><asp:RegularExpressionValidator ID="ExprTxt3" runat="server" ControlToValidate="edAddress" EnableClientScript="false" /></td></tr>
<tr><td><asp:Label ID="lblStudio" runat="server" Text="Studio" /></td><td><asp:TextBox ID="edStudio" runat="server" /><asp:RegularExpressionValidator ID="ExprTxt4" runat="server" ControlToValidate="edStudio" EnableClientScript="false" /> <asp:DropDownList ID="lstStudio" runat="server" /></td></tr>
<tr><td>City</td><td><asp:TextBox ID="edCity" runat="server" /><asp:RegularExpressionValidator ID="ExprTxt5" runat="server" ControlToValidate="edCity" EnableClientScript="false" /></td></tr>
<tr><td>State</td><td><asp:TextBox ID="edState" runat="server" /><asp:RegularExpressionValidator ID="ExprTxt6" runat="server" ControlToValidate="edState" EnableClientScript="false" /></td></tr>
<tr><td>Zip</td><td><asp:TextBox ID="edZip" runat="server" /><asp:RegularExpressionValidator ID="ExprTxt7" runat="server" ControlToValidate="edZip" EnableClientScript="false" /></td></tr>
<tr><td>Country</td><td><asp:TextBox ID="edCountry" runat="server" /><asp:RegularExpressionValidator ID="ExprTxt8" runat="server" ControlToValidate="edCountry" EnableClientScript="false" /></td></tr>
<tr><td>Phone</td><td><asp:TextBox ID="edPhone" runat="server" /><asp:RegularExpressionValidator ID="ExprPh1" runat="server" ControlToValidate="edPhone" EnableClientScript="false" /></td></tr>
<asp:PlaceHolder ID="rowNotes" runat="server"><tr><td>Notes</td><td><asp:TextBox ID="edNotes" runat="server" TextMode="MultiLine" /><asp:RegularExpressionValidator ID="ExprTxt9" runat="server" ControlToValidate="edNotes" EnableClientScript="false" /></td></tr></asp:PlaceHolder>
<asp:PlaceHolder ID="lblDisc" runat="server"><tr><td>Discount %</td><td><asp:TextBox ID="editDisc" runat="server" Text="0" /><asp:RegularExpressionValidator ID="ExprNum1" runat="server" ControlToValidate="editDisc" EnableClientScript="false" /></td></tr></asp:PlaceHolder>
<tr><td><asp:Label ID="lblPwd1" runat="server" Text="Password" /></td><td><asp:TextBox ID="edPwd1" runat="server" TextMode="Password" /></td></tr>
<tr><td><asp:Label ID="lblPwd2" runat="server" Text="Repeat" /></td><td><asp:TextBox ID="edPwd2" runat="server" TextMode="Password" /></td></tr>
<tr><td colspan="2"><asp:Button ID="btnSave" runat="server" Text="Save" OnClick="SaveAcctInfo" />
<asp:Button ID="btnNew" runat="server" Text="Create New Account" OnClick="CreateNewAcct" CausesValidation="false" />
<asp:Button ID="btnCheckin" runat="server" Text="Check In All" OnClick="CheckinAll" Visible="false" CausesValidation="false" />
<asp:Button ID="btnMultiFunc" runat="server" Text="Mark Account Reconciled" OnClick="ReconcileAcct" CausesValidation="false" /></td></tr>
</table>
<asp:Panel ID="AcctSupplement" runat="server">E-mail me about:
<asp:CheckBox ID="chkSpect" runat="server" Text="Spectator" /><asp:CheckBox ID="chkPro" runat="server" Text="Pro" /><asp:CheckBox ID="chkAmateur" runat="server" Text="Amateur" /><asp:CheckBox ID="chkProAm" runat="server" Text="Pro-Am" /><asp:CheckBox ID="chkNational" runat="server" Text="National" /><asp:CheckBox ID="chkCollege" runat="server" Text="College" />
<asp:CheckBox ID="chkNWR" runat="server" Text="NW regional" /><asp:CheckBox ID="chkNCR" runat="server" Text="NC regional" /><asp:CheckBox ID="chkNER" runat="server" Text="NE regional" /><asp:CheckBox ID="chkSWR" runat="server" Text="SW regional" /><asp:CheckBox ID="chkSCR" runat="server" Text="SC regional" /><asp:CheckBox ID="chkSER" runat="server" Text="SE regional" /><asp:CheckBox ID="chkWCR" runat="server" Text="WC regional" /><asp:CheckBox ID="chkECR" runat="server" Text="EC regional" />
<asp:CheckBox ID="chkNWN" runat="server" Text="NW national" /><asp:CheckBox ID="chkNCN" runat="server" Text="NC national" /><asp:CheckBox ID="chkNEN" runat="server" Text="NE national" /><asp:CheckBox ID="chkSWN" runat="server" Text="SW national" /><asp:CheckBox ID="chkSCN" runat="server" Text="SC national" /><asp:CheckBox ID="chkSEN" runat="server" Text="SE national" /><asp:CheckBox ID="chkWCN" runat="server" Text="WC national" /><asp:CheckBox ID="chkECN" runat="server" Text="EC national" />
<asp:Button ID="btnEmailOpt" runat="server" Text="Save E-mail Options" OnClick="SaveEmailOpt" CausesValidation="false" />
</asp:Panel>
<asp:PlaceHolder ID="acctMemb" runat="server" Visible="false">Remove member <asp:DropDownList ID="lstMembSel" runat="server" AutoPostBack="true" OnSelectedIndexChanged="RemoveMemb" /></asp:PlaceHolder>
</asp:PlaceHolder>
<asp:PlaceHolder ID="HideDuringAcctCreate" runat="server">
<asp:PlaceHolder ID="HideForTixOnly" runat="server">
<table>
<tr><td><asp:Button ID="btnNewComp" runat="server" Text="New" OnClick="NewDancer" CausesValidation="false" /></td></tr>
<tr><td><asp:Label ID="lblLead" runat="server" Text="Lead:" /> <asp:DropDownList ID="lstLComp" runat="server" AutoPostBack="true" OnSelectedIndexChanged="lstEntriesFill" /> <asp:Label ID="lblLNote" runat="server" />
<asp:Button ID="btnModLead" runat="server" Text="Modify" OnClick="ModLead" CausesValidation="false" /><asp:Button ID="btnDelLead" runat="server" Text="Delete" OnClick="DeleteLead" CausesValidation="false" /></td></tr>
<tr><td><asp:Label ID="lblFollow" runat="server" Text="Follow:" /> <asp:DropDownList ID="lstFComp" runat="server" AutoPostBack="true" OnSelectedIndexChanged="lstEntriesFill" /> <asp:Label ID="lblFNote" runat="server" />
<asp:Button ID="btnModFollow" runat="server" Text="Modify" OnClick="ModFollow" CausesValidation="false" /><asp:Button ID="btnDelFollow" runat="server" Text="Delete" OnClick="DeleteFollow" CausesValidation="false" /></td></tr>
</table>
<asp:PlaceHolder ID="EventEntryRows" runat="server">
<asp:Label ID="lblES" runat="server" />
<asp:PlaceHolder ID="ShowHideEventSelect" runat="server"><iframe id="entFrame" src="acctEntry.aspx"></iframe></asp:PlaceHolder>
<asp:PlaceHolder ID="EntryClosed" runat="server" Visible="false">Entries are closed.</asp:PlaceHolder>
<br /><asp:Label ID="lblEntries" runat="server" Text="Entries" /> (<asp:Label ID="lblEntcount" runat="server" />)
<asp:PlaceHolder ID="ShowHideEntries" runat="server">
<asp:DropDownList ID="lstEntryChg" runat="server"><asp:ListItem Value="0" Text="Change selected entries" /><asp:ListItem Value="Del" Text="Delete" /><asp:ListItem Value="Scr" Text="Scratch" /><asp:ListItem Value="Div" Text="Division" /><asp:ListItem Value="Age" Text="Age" /><asp:ListItem Value="Skl" Text="Skill" /><asp:ListItem Value="Flw" Text="Follow" /><asp:ListItem Value="Lea" Text="Lead" /><asp:ListItem Value="Move" Text="Move to account" /><asp:ListItem Value="Due" Text="Fee" /><asp:ListItem Value="Swp" Text="Swap lead/follow" /></asp:DropDownList>
<asp:Button ID="btnEntryChg" runat="server" Text="Delete Selected" OnClick="EntryChg" CausesValidation="false" />
<asp:DropDownList ID="lstSortEnt" runat="server" AutoPostBack="true" OnSelectedIndexChanged="lstEntriesFill"><asp:ListItem Value="0" Text="By name" /><asp:ListItem Value="1" Text="By session" /><asp:ListItem Value="2" Text="By skill" /><asp:ListItem Value="3" Text="By style" /></asp:DropDownList>
<asp:HiddenField ID="txtEntryChg" runat="server" />
<br /><asp:ListBox ID="lstEntries" runat="server" Rows="8" />
</asp:PlaceHolder>
</asp:PlaceHolder>
</asp:PlaceHolder>
<table><tr><td id="lblStep5" runat="server">Step 5</td><td><asp:Label ID="lblTix" runat="server" Text="Tickets" /></td></tr></table>
<asp:PlaceHolder ID="ShowHideTix" runat="server">
<asp:PlaceHolder ID="TicketsClosed" runat="server" Visible="false">Ticket sales are closed.</asp:PlaceHolder>
<asp:PlaceHolder ID="TicketOrderRow" runat="server"><iframe id="tixFrame" src="../accttix.aspx"></iframe></asp:PlaceHolder>
<br /><asp:DropDownList ID="lstTixChg" runat="server"><asp:ListItem Value="0" Text="Change selected tickets" /><asp:ListItem Value="Move" Text="Move to account" /><asp:ListItem Value="Due" Text="Amount" /><asp:ListItem Value="Note" Text="Note" /><asp:ListItem Value="Paid" Text="Paid" /><asp:ListItem Value="Del" Text="Delete" /></asp:DropDownList>
<asp:HiddenField ID="txtTixChg" runat="server" />
<asp:Button ID="btnTixChg" runat="server" Text="Delete Selected" OnClick="TicketsChg" CausesValidation="false" />
<br /><asp:ListBox ID="lstTickets" runat="server" Rows="5" />
</asp:PlaceHolder>
<table><tr><td id="lblStep6" runat="server">Step 6</td><td>Payments</td></tr></table>
<asp:PlaceHolder ID="pnlMasterPay" runat="server">Description <asp:TextBox ID="edPmtDesc" runat="server" /> Amount <asp:TextBox ID="edPmtAmt" runat="server" />
<asp:Button ID="btnPmtAdd" runat="server" Text="Add Payment" OnClick="SavePmtInfo" CausesValidation="false" /></asp:PlaceHolder>
<asp:PlaceHolder ID="ShowHidePayments" runat="server">
<br /><asp:DropDownList ID="lstPmtChg" runat="server"><asp:ListItem Value="0" Text="Change selected payment" /><asp:ListItem Value="Move" Text="Move to account" /><asp:ListItem Value="Note" Text="Note" /><asp:ListItem Value="Del" Text="Delete" /></asp:DropDownList>
<asp:HiddenField ID="txtPmtChg" runat="server" />
<br /><asp:ListBox ID="lstPayments" runat="server" Rows="4" />
</asp:PlaceHolder>
<br /><asp:Label ID="lblSummary" runat="server" />
<asp:PlaceHolder ID="ShowHSBtn" runat="server" Visible="false"></asp:PlaceHolder>
<asp:PlaceHolder ID="ShowHideSummary" runat="server">
<table>
<tr><td><asp:Label ID="lblSubTix" runat="server" /></td></tr>
<tr><td><asp:Label ID="lblSubRegFee" runat="server" /></td></tr>
<tr><td><asp:Label ID="lblSubEntry" runat="server" /></td></tr>
<tr><td><asp:Label ID="lblAcctTotal" runat="server" /></td></tr>
<tr><td><asp:Label ID="lblAcctDisc" runat="server" /></td></tr>
<tr><td><asp:Label ID="lblSubPmt" runat="server" /></td></tr>
<tr><td><asp:Label ID="totdue" runat="server" Text="Amount Due:" /> <asp:Label ID="lblPmtAmt" runat="server" /></td></tr>
<tr id="lrowConvFee" runat="server" visible="false"><td><asp:Label ID="lblConvFee" runat="server" /></td></tr>
<tr><td><asp:ImageButton ID="btnPayment" runat="server" OnClick="Payment_Click" CausesValidation="false" /></td></tr>
</table>
</asp:PlaceHolder>
</asp:PlaceHolder>
</asp:Panel>

<asp:Panel ID="NewComp" runat="server" Visible="false">
<table>
<tr><td>1) Member number (RIN) <asp:TextBox ID="edRIN" runat="server" /><asp:RegularExpressionValidator ID="ExprNum4" runat="server" ControlToValidate="edRIN" EnableClientScript="false" />
<asp:Button ID="btnVerify" runat="server" Text="Verify" OnClick="CheckRIN" CausesValidation="false" /></td></tr>
<tr><td>2) E-mail (or last name) <asp:TextBox ID="edNewEmail" runat="server" AutoPostBack="true" OnTextChanged="GetRINfromEmail" />
<asp:Label ID="lblTBAInfo" runat="server" Text="Members found for the e-mail are listed here." />
<asp:DropDownList ID="lstRIN" runat="server" AutoPostBack="true" OnSelectedIndexChanged="lstRIN_SelectedIndexChanged" Visible="false" /></td></tr>
<asp:PlaceHolder ID="Opt3Block" runat="server" Visible="false">
<tr><td>3) <asp:Label ID="lblWhatsNext" runat="server" /> First <asp:TextBox ID="txtFirstNew" runat="server" /> Last <asp:TextBox ID="txtLastNew" runat="server" />
<asp:Button ID="RINRequest" runat="server" Text="Request RIN" OnClick="RINRequest_Click" CausesValidation="false" /></td></tr>
</asp:PlaceHolder>
<tr><td>Or create one at <asp:HyperLink ID="compLnk" runat="server" Target="_blank" /></td></tr>
<tr><td><asp:Label ID="lblCompFirst" runat="server" /> <asp:Label ID="lblCompLast" runat="server" /> <asp:Label ID="lblCompCity" runat="server" /> <asp:Label ID="lblCompState" runat="server" /> <asp:Label ID="lblCompSchool" runat="server" />
<asp:DropDownList ID="lstAPT" runat="server"><asp:ListItem Value="A" Text="Amateur" /><asp:ListItem Value="P" Text="Professional" /></asp:DropDownList></td></tr>
<tr><td>Competitor e-mail <asp:TextBox ID="edCompEmail" runat="server" /></td></tr>
<tr><td><asp:Button ID="btnOverride" runat="server" Text="House Number" OnClick="CreateOverride" CausesValidation="false" />
<asp:Button ID="btnCancelNew" runat="server" Text="Cancel" OnClick="CancelNew" CausesValidation="false" />
<asp:Button ID="btnSaveNew" runat="server" Text="Save" OnClick="SaveNew" CausesValidation="false" /> <asp:Label ID="lblRINFound" runat="server" /></td></tr>
</table>
<asp:HiddenField ID="RINassoc" runat="server" /><asp:HiddenField ID="RINemail" runat="server" />
</asp:Panel>

<asp:Panel ID="CompForm" runat="server" Visible="false">
<table>
<tr><td>Number (<asp:Label ID="lblCompType" runat="server" Text="competitor" />)</td><td><asp:TextBox ID="edCidNo" runat="server" OnTextChanged="CheckExisting" /><asp:RegularExpressionValidator ID="ExprNum2" runat="server" ControlToValidate="edCidNo" EnableClientScript="false" />
<asp:Button ID="btnUpdateMemb" runat="server" Text="Renumber" OnClick="UpdateMemb" OnClientClick="return membNoChanged();" CausesValidation="false" /></td></tr>
<tr><td>Registration fee</td><td><asp:TextBox ID="edRegFee" runat="server" Enabled="false" /><asp:RegularExpressionValidator ID="ExprNum3" runat="server" ControlToValidate="edRegFee" EnableClientScript="false" /></td></tr>
<tr><td>Birth</td><td><asp:Label ID="lblBirth" runat="server" /></td></tr>
<tr><td>Competition number</td><td><asp:Button ID="btnCompNo" runat="server" Text="0" OnClick="CheckCompNo" OnClientClick="return compNoChanged();" CausesValidation="false" /></td></tr>
<tr><td><asp:Label ID="lblCFirst" runat="server" Text="First:" /></td><td><asp:TextBox ID="edCFirst" runat="server" /><asp:RegularExpressionValidator ID="ExprName3" runat="server" ControlToValidate="edCFirst" EnableClientScript="false" /></td></tr>
<tr><td><asp:Label ID="lblCLast" runat="server" Text="Last:" /></td><td><asp:TextBox ID="edCLast" runat="server" /><asp:RegularExpressionValidator ID="ExprName4" runat="server" ControlToValidate="edCLast" EnableClientScript="false" /></td></tr>
<tr><td>Type</td><td><asp:DropDownList ID="CPA" runat="server"><asp:ListItem Value="A" Text="Amateur" /><asp:ListItem Value="P" Text="Professional" /></asp:DropDownList></td></tr>
<tr><td>City</td><td><asp:TextBox ID="edCCity" runat="server" /><asp:RegularExpressionValidator ID="ExprTxt11" runat="server" ControlToValidate="edCCity" EnableClientScript="false" /></td></tr>
<tr><td><asp:Label ID="lblState" runat="server" /></td><td><asp:TextBox ID="edCState" runat="server" /><asp:RegularExpressionValidator ID="ExprTxt12" runat="server" ControlToValidate="edCState" EnableClientScript="false" /></td></tr>
<tr><td><asp:Label ID="lblZip" runat="server" /></td><td><asp:TextBox ID="edCZip" runat="server" /><asp:RegularExpressionValidator ID="ExprTxt13" runat="server" ControlToValidate="edCZip" EnableClientScript="false" /></td></tr>
<asp:PlaceHolder ID="rowCountry" runat="server"><tr><td>Country</td><td><asp:TextBox ID="edCCountry" runat="server" /><asp:RegularExpressionValidator ID="ExprTxt14" runat="server" ControlToValidate="edCCountry" EnableClientScript="false" /></td></tr></asp:PlaceHolder>
<tr><td>Studio</td><td><asp:TextBox ID="edStudio0" runat="server" /><asp:RegularExpressionValidator ID="ExprTxt15" runat="server" ControlToValidate="edStudio0" EnableClientScript="false" /> <asp:DropDownList ID="lstStudio0" runat="server" /></td></tr>
<tr><td colspan="2"><div id="divMoveComp" runat="server">Move to account <asp:TextBox ID="edMoveComp" runat="server" OnTextChanged="MoveCompAcct" /><asp:RegularExpressionValidator ID="ExprNum5" runat="server" ControlToValidate="edMoveComp" EnableClientScript="false" /></div></td></tr>
<tr><td>E-mail</td><td><asp:TextBox ID="edCEmail" runat="server" /></td></tr>
<tr><td>Nickname</td><td><asp:TextBox ID="edCNick" runat="server" /><asp:RegularExpressionValidator ID="ExprTxt17" runat="server" ControlToValidate="edCNick" EnableClientScript="false" /></td></tr>
<tr><td>Notes</td><td><asp:TextBox ID="edCNotes" runat="server" /><asp:RegularExpressionValidator ID="ExprTxt18" runat="server" ControlToValidate="edCNotes" EnableClientScript="false" /></td></tr>
<asp:PlaceHolder ID="RowUpdateMemb" runat="server"><tr><td><asp:DropDownList ID="lstMembType" runat="server"><asp:ListItem Value="1" Text="USA Dance" /><asp:ListItem Value="2" Text="WDSF" /><asp:ListItem Value="3" Text="AAU" /></asp:DropDownList></td>
<td><asp:TextBox ID="txtMembNo" runat="server" /><asp:Button ID="btnUpdMemb" runat="server" Text="Set Membership" OnClick="btnUpdMemb_Click" CausesValidation="false" /></td></tr></asp:PlaceHolder>
<tr><td colspan="2"><asp:Button ID="btnCancelComp" runat="server" Text="Cancel" OnClick="CancelComp" CausesValidation="false" />
<asp:Button ID="btnSaveComp" runat="server" Text="Save" OnClick="SaveComp" /> <asp:Label ID="lblCompFound" runat="server" /></td></tr>
</table>
</asp:Panel>
<asp:HiddenField ID="entryChgVal" runat="server" /><asp:HiddenField ID="returnErr" runat="server" /><asp:HiddenField ID="membPrev" runat="server" />
<asp:HiddenField ID="szCompSel" runat="server" Value="x" /><asp:HiddenField ID="updParent" runat="server" /><asp:HiddenField ID="edCompNo" runat="server" />
<asp:HiddenField ID="chgMembNo" runat="server" /><asp:HiddenField ID="szTotDue" runat="server" /><asp:HiddenField ID="fCheckedExist" runat="server" Value="0" />
<asp:HiddenField ID="divEntHt" runat="server" /><asp:HiddenField ID="CreateFromMembership" runat="server" Value="0" />
<asp:HiddenField ID="fShowHLP" runat="server" /><asp:HiddenField ID="fShowPmt" runat="server" />
</form>
</body>
</html>
