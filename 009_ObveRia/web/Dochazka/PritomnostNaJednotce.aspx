<%@ Page Language="C#" AutoEventWireup="true" Inherits="ObveRia.Dochazka.PritomnostNaJednotce" %>
<!DOCTYPE html>
<html>
<head runat="server"><title></title></head>
<body>
    <form id="form1" runat="server">
        <telerik:RadPersistenceManager ID="RadPersistenceManager1" runat="server" />
        <telerik:RadAjaxManagerProxy ID="ramp_pritomnost" runat="server" />
        <telerik:RadPersistenceManagerProxy ID="rpmp_pritomnost" runat="server" />
        <ks:TRadGrid ID="TRG_Pritomnost" runat="server" OnInit="TRG_Pritomnost_Init" OnNeedDataSource="TRG_Pritomnost_NeedDataSource" />
    </form>
</body>
</html>
