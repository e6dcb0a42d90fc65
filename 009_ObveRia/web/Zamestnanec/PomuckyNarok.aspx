<%@ Page Language="C#" AutoEventWireup="true" Inherits="Zamestnanec_PomuckyNarokZam" %>
<!DOCTYPE html>
<html>
<head runat="server"><title></title></head>
<body>
    <form id="form1" runat="server">
        <ks:TRadGrid ID="TRadGrid_pomucky_narok" runat="server" OnNeedDataSource="TRadGrid_pomucky_narok_NeedDataSource" OnItemCommand="TRadGrid_pomucky_narok_ItemCommand" />
        <ks:TRadGrid ID="TRG_Vydane" runat="server" OnNeedDataSource="TRG_Vydane_NeedDataSource" />
    </form>
</body>
</html>
