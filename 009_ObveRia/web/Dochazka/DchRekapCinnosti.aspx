<%@ Page Language="C#" AutoEventWireup="true" Inherits="ObveRia.Dochazka.DochRekapCinnosti" %>
<%@ Register TagPrefix="ksa" Namespace="AlriDor.WebControlsAlone" Assembly="WebControls" %>
<!DOCTYPE html>
<html>
<head runat="server"><title></title></head>
<body>
    <form id="form1" runat="server">
        <telerik:RadAjaxManagerProxy ID="ajax_manager" runat="server" />
        <ksa:ObdobiText ID="obdobi" runat="server" />
        <ks:TLinkButton ID="Button1" runat="server" OnCommand="Button1_Command" />
        <ks:TRadGrid ID="RadGrid1" runat="server" OnNeedDataSource="RadGrid1_NeedDataSource" OnItemDataBound="RadGrid1_ItemDataBound" />
        <asp:ObjectDataSource ID="dsSestava" runat="server" />
    </form>
</body>
</html>
