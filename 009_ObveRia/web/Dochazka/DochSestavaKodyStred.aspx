<%@ Page Language="C#" AutoEventWireup="true" Inherits="ObveRia.Dochazka.DochSestavaKodyStred" %>
<!DOCTYPE html>
<html>
<head runat="server"><title></title></head>
<body>
    <form id="form1" runat="server">
        <telerik:RadAjaxManagerProxy ID="RadAjaxManagerProxy1" runat="server" />
        <ks:StrSkupDiv ID="StrSkupDiv" runat="server" />
        <ks:TRadGrid ID="TRadGrid_sestava" runat="server" OnNeedDataSource="TRadGrid_sestava_NeedDataSource" />
    </form>
</body>
</html>
