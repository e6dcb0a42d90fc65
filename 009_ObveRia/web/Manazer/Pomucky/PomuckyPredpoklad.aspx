<%@ Page Language="C#" AutoEventWireup="true" Inherits="Manazer_Pomucky_PomuckyPredpoklad" %>
<!DOCTYPE html>
<html>
<head runat="server"><title></title></head>
<body>
    <form id="form1" runat="server">
        <telerik:RadMultiSelect ID="RMS_Sklady" runat="server" />
        <ks:StrSkupDiv ID="str_skup_div" runat="server" />
        <ks:TRadGrid ID="TRadGridVydej" runat="server" OnNeedDataSource="TRadGridVydej_NeedDataSource" />
    </form>
</body>
</html>
