<%@ Page Language="C#" AutoEventWireup="true" CodeBehind="PrintHeat.aspx.cs" Inherits="Onsite_Server.Common.PrintHeat" %>
<!DOCTYPE html>
<html>
<head runat="server"><title>Print Tools</title></head>
<body>
<form id="form1" runat="server">
<asp:HiddenField ID="szhid" runat="server" />
<asp:HiddenField ID="szsel" runat="server" />
<asp:HiddenField ID="idnc" runat="server" />
<asp:Label ID="lblhead" runat="server" />
<asp:PlaceHolder ID="phbtnssel" runat="server" Visible="false">
<asp:Button ID="btnSch" runat="server" Text="Schedule" OnClick="SimpleSched" />
<asp:Button ID="btnSchEnt" runat="server" Text="Schedule with Entries" OnClick="SimpleSched" />
<asp:Button ID="btnPlaced" runat="server" Text="Placed Couples" OnClick="PlacedCouples" />
<asp:Button ID="btnJudgeSheets" runat="server" Text="Judges' Sheets" OnClick="JudgeSheets" />
<asp:Button ID="btnJudgeChkSum" runat="server" Text="Judges' Checksums" OnClick="JudgeCheckSum" />
</asp:PlaceHolder>
<asp:PlaceHolder ID="phbtnsheat" runat="server" Visible="false">
<asp:Button ID="btnEntries" runat="server" Text="Entries Only" OnClick="EntriesOnly" />
<asp:Button ID="btnMissing" runat="server" Text="Missing Couples" OnClick="MECouples" />
<asp:Button ID="btnResByComp" runat="server" Text="Results by Competitor" OnClick="ResByComp" />
<asp:Button ID="btnEvtChkSum" runat="server" Text="Event Checksum" OnClick="EventCheckSum" />
</asp:PlaceHolder>
<asp:PlaceHolder ID="phbtnsrot" runat="server" Visible="false">
<asp:Button ID="btnHeatsOnly" runat="server" Text="Heats by Rotation" OnClick="HeatsOnly" />
<asp:Button ID="btnHeatsByComp" runat="server" Text="Heats by Competitor" OnClick="HeatsByCompetitor" />
<asp:Button ID="btnJudgeSheetsX" runat="server" Text="Judges' Rotation Sheets" OnClick="JudgeSheetsX" />
</asp:PlaceHolder>
<asp:PlaceHolder ID="phbtnsoth" runat="server" Visible="false">
<input type="button" value="Close" onclick="window.close();" />
</asp:PlaceHolder>
<asp:PlaceHolder ID="phprint" runat="server">
<input type="button" value="Print" onclick="window.print();" />
</asp:PlaceHolder>
<asp:Table ID="tblFull" runat="server" Visible="false" />
<asp:Table ID="tblByHeat" runat="server" Visible="false" />
<asp:Table ID="tblByComp" runat="server" Visible="false" />
</form>
</body>
</html>
