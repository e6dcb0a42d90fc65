<%@ Page Language="C#" AutoEventWireup="true" Inherits="ObveRia.ZakSpec.OdmenyJalritor.DuvodyPT" %>
<!DOCTYPE html>
<html>
<head runat="server"><title></title></head>
<body>
    <form id="form1" runat="server">
        <asp:Label ID="Label1" runat="server" />
        <telerik:RadFormDecorator ID="QsfFromDecorator" runat="server" />
        <ks:TRadGrid ID="grid_duvody" runat="server" OnItemDataBound="grid_duvody_ItemDataBound" />
        <asp:ObjectDataSource ID="ds_duvody" runat="server" />
        <asp:ObjectDataSource ID="ds_sablony" runat="server" />
    </form>
</body>
</html>
