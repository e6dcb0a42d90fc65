<%@ Page Language="C#" AutoEventWireup="true" Inherits="ObveRia.Dochazka.d4" %>
<!DOCTYPE html>
<html>
<head runat="server"><title></title></head>
<body>
    <form id="form1" runat="server">
        <ks:TImageButton ID="TIB_obdobi_prev" runat="server" />
        <ks:TRadMonthYearPicker ID="NabidkaObdobi" runat="server" />
        <ks:TImageButton ID="TIB_obdobi_next" runat="server" />
        <asp:Label ID="lab_ulozit2" runat="server" />
        <asp:Label ID="lab_zrusit2" runat="server" />
        <asp:Label ID="lab_k_propl" runat="server" />
        <asp:Label ID="lab_ulozit" runat="server" />
        <asp:Label ID="lab_zavrit" runat="server" />
        <asp:Label ID="lab_akt" runat="server" />
        <asp:Label ID="lab_zmena_stavu" runat="server" />
        <asp:Label ID="lab_prescas" runat="server" />
        <asp:Label ID="lab_celkem" runat="server" />
        <asp:Label ID="Label2" runat="server" />
        <asp:Label ID="lab_k_proplac" runat="server" />
        <asp:Label ID="Label1" runat="server" />
    </form>
</body>
</html>
