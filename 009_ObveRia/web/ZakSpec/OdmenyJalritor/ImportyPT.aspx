<%@ Page Language="C#" AutoEventWireup="true" Inherits="ObveRia.ZakSpec.OdmenyJalritor.ImportyPT" %>
<!DOCTYPE html>
<html>
<head runat="server"><title></title></head>
<body>
    <form id="form1" runat="server">
        <telerik:RadPersistenceManager ID="RadPersistenceManager1" runat="server" />
        <telerik:RadAjaxManagerProxy ID="RadAjaxManagerProxy1" runat="server" />
        <telerik:RadPersistenceManagerProxy ID="RPMP" runat="server" />
        <asp:Label ID="Label1" runat="server" />
        <ks:TRadGrid ID="TRadGrid_sestava" runat="server" OnNeedDataSource="TRadGrid_sestava_NeedDataSource" />
    </form>
</body>
</html>
