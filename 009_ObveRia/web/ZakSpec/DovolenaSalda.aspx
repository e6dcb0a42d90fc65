<%@ Page Language="C#" AutoEventWireup="true" Inherits="ObveRia.ZakSpec.DovolenaSalda" %>
<!DOCTYPE html>
<html>
<head runat="server"><title></title></head>
<body>
    <form id="form1" runat="server">
        <telerik:RadAjaxManagerProxy ID="RadAjaxManagerProxy1" runat="server" />
        <ks:TRadGrid ID="TRG_DovolenaSalda" runat="server" OnNeedDataSource="TRG_DovolenaSalda_NeedDataSource" />
    </form>
</body>
</html>
