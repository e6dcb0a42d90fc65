<%@ Page Language="C#" AutoEventWireup="true" Inherits="Manazer_Pomucky_PomuckySklady" %>
<!DOCTYPE html>
<html>
<head runat="server"><title></title></head>
<body>
    <form id="form1" runat="server">
        <ks:TRadGrid ID="TRadGridSklady" runat="server" OnItemCommand="TRadGridSklady_ItemCommand" />
    </form>
</body>
</html>
