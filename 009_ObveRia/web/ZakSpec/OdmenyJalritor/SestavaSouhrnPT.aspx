<%@ Page Language="C#" AutoEventWireup="true" Inherits="ObveRia.ZakSpec.OdmenyJalritor.SestavaSouhrnPT" %>
<!DOCTYPE html>
<html>
<head runat="server"><title></title></head>
<body>
    <form id="form1" runat="server">
        <telerik:RadScriptBlock ID="script" runat="server" />
        <telerik:RadAjaxManagerProxy ID="RadAjaxManagerProxy1" runat="server" />
        <asp:Label ID="Label1" runat="server" />
        <ks:TRadGrid ID="TRG_odmeny" runat="server" OnNeedDataSource="TRG_odmeny_NeedDataSource" OnItemDataBound="TRG_odmeny_ItemDataBound" OnPreRender="TRG_odmeny_PreRender" />
    </form>
</body>
</html>
