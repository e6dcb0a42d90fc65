<%@ Page Language="C#" AutoEventWireup="true" Inherits="ObveRia.ZakSpec.HrPruchody" %>
<!DOCTYPE html>
<html>
<head runat="server"><title></title></head>
<body>
    <form id="form1" runat="server">
        <telerik:RadAjaxManagerProxy ID="RadAjaxManagerProxy1" runat="server" />
        <asp:Label ID="Label_nadpis" runat="server" />
        <ks:TRadGrid ID="grid" runat="server" OnNeedDataSource="grid_NeedDataSource" />
    </form>
</body>
</html>
