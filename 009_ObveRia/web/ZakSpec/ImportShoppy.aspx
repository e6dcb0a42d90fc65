<%@ Page Language="C#" AutoEventWireup="true" Inherits="ObveRia.ZakSpec.ImportShoppy" %>
<!DOCTYPE html>
<html>
<head runat="server"><title></title></head>
<body>
    <form id="form1" runat="server">
        <ks:TRadDatePicker ID="dat_od" runat="server" />
        <ks:TRadDatePicker ID="dat_do" runat="server" />
        <telerik:RadCheckBoxList ID="check_box_list" runat="server" />
        <ks:TRadButton ID="vytvorit" runat="server" OnClick="vytvorit_Click" />
    </form>
</body>
</html>
