<%@ Page Language="C#" AutoEventWireup="true" Inherits="Manazer_BudgetyRozpocet" %>
<!DOCTYPE html>
<html>
<head runat="server"><title></title></head>
<body>
    <form id="form1" runat="server">
        <ks:TRadGrid ID="TRG_Zam" runat="server" OnNeedDataSource="TRG_Zam_NeedDataSource" />
    </form>
</body>
</html>
