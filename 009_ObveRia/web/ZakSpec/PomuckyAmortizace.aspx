<%@ Page Language="C#" AutoEventWireup="true" Inherits="ZakSpec_PomuckyAmortizace" %>
<!DOCTYPE html>
<html>
<head runat="server"><title></title></head>
<body>
    <form id="form1" runat="server">
        <telerik:RadCodeBlock ID="RadScriptBlock1" runat="server" />
        <telerik:RadAjaxManagerProxy ID="RadAjaxManagerProxy1" runat="server" />
        <ks:TRadGrid ID="TRG_Amortizace" runat="server" OnNeedDataSource="TRG_Amortizace_NeedDataSource" />
    </form>
</body>
</html>
