<%@ Page Language="C#" AutoEventWireup="true" Inherits="Manazer_Pomucky_PomuckyNarok" %>
<!DOCTYPE html>
<html>
<head runat="server"><title></title></head>
<body>
    <form id="form1" runat="server">
        <ks:TRadGrid ID="TRadGridNarok" runat="server" OnNeedDataSource="TRadGridNarok_NeedDataSource" OnItemCommand="TRadGridNarok_ItemCommand" OnItemDataBound="TRadGridNarok_ItemDataBound" />
    </form>
</body>
</html>
