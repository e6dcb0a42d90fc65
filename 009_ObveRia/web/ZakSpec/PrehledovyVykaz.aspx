<%@ Page Language="C#" AutoEventWireup="true" Inherits="ObveRia.ZakSpec.PrehledovyVykaz" %>
<!DOCTYPE html>
<html>
<head runat="server"><title></title></head>
<body>
    <form id="form1" runat="server">
        <telerik:RadAjaxManagerProxy ID="RadAjaxManagerProxy1" runat="server" />
        <ks:StrSkupDiv ID="str_skup_div" runat="server" />
        <ks:TRadGrid ID="TRG_PrehledovyVykaz" runat="server" OnNeedDataSource="TRG_PrehledovyVykaz_NeedDataSource" OnItemCommand="TRG_PrehledovyVykaz_ItemCommand" />
        <telerik:RadWindow ID="RW_Sumace" runat="server" />
    </form>
</body>
</html>
