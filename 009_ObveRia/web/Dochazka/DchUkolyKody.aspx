<%@ Page Language="C#" AutoEventWireup="true" Inherits="ObveRia.Dochazka.DchUkolyKody" %>
<!DOCTYPE html>
<html>
<head runat="server"><title></title></head>
<body>
    <form id="form1" runat="server">
        <telerik:RadCodeBlock ID="code_block" runat="server" />
        <asp:MultiView ID="mv" runat="server" />
        <asp:View ID="v_CisPolozek" runat="server" />
        <ks:TRadGrid ID="tgv_CisPolozek" runat="server" OnNeedDataSource="tgv_CisPolozek_NeedDataSource" />
        <asp:View ID="v_projekty" runat="server" />
        <ks:TRadGrid ID="tgv_projekty" runat="server" OnNeedDataSource="tgv_projekty_NeedDataSource" />
        <asp:View ID="v_ukoly" runat="server" />
        <ks:TRadGrid ID="tgv_ukoly" runat="server" OnNeedDataSource="tgv_ukoly_NeedDataSource" />
    </form>
</body>
</html>
