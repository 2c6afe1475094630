<%@ Page Language="C#" AutoEventWireup="true" CodeBehind="_default.aspx.cs" Inherits="Onsite_Server.Controler._default" %>
<!DOCTYPE html>
<html>
<head><title>Pad Control</title></head>
<body>
<form id="form1" runat="server">
<asp:HiddenField ID="EventTgt" runat="server" />
<asp:HiddenField ID="EventArg" runat="server" />
<asp:HiddenField ID="cPads" runat="server" />
<asp:HiddenField ID="cJdg" runat="server" />
<asp:HiddenField ID="altTop" runat="server" />
<asp:HiddenField ID="altLeft" runat="server" />
<asp:HiddenField ID="altHeight" runat="server" />
<asp:HiddenField ID="szHeatPrev" runat="server" />
<asp:HiddenField ID="szRecalcId" runat="server" />
<asp:HiddenField ID="ScrPosRef" runat="server" />
<asp:HiddenField ID="cLinesShow" runat="server" />
<asp:PlaceHolder ID="menOnsite" runat="server"><iframe src="padlist.aspx"></iframe></asp:PlaceHolder>
<asp:PlaceHolder ID="idDebug" runat="server" />
<asp:PlaceHolder ID="idScripts" runat="server" />
</form>
</body>
</html>
