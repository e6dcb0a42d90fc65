<%@ Page Language="C#" AutoEventWireup="true" Inherits="ObveRia.Dochazka.EditacePrimDat" %>
<!DOCTYPE html>
<html>
<head runat="server"><title></title></head>
<body>
    <form id="form1" runat="server">
        <ks:StrSkupDiv ID="StrSkupDiv" runat="server" />
        <telerik:RadAjaxManagerProxy ID="ajmp" runat="server" />
        <ks:TRadGrid ID="TRG" runat="server" OnNeedDataSource="TRG_NeedDataSource" />
    </form>
</body>
</html>
