<%@ Page Language="C#" AutoEventWireup="true" Inherits="ObveRia.ZakSpec.OdmenyJalritor.PrirazovaniSablon" %>
<!DOCTYPE html>
<html>
<head runat="server"><title></title></head>
<body>
    <form id="form1" runat="server">
        <telerik:RadAjaxManagerProxy ID="RadAjaxManagerProxy1" runat="server" />
        <telerik:RadScriptBlock ID="RadScriptBlock1" runat="server" />
        <asp:Label ID="Label1" runat="server" />
        <ks:TRadGrid ID="grid_vychozi" runat="server" OnNeedDataSource="grid_vychozi_NeedDataSource" />
        <asp:Label ID="lab_nadpis" runat="server" />
        <ks:TRadComboBox ID="rcm_filtr" runat="server" OnSelectedIndexChanged="rcm_filtr_SelectedIndexChanged" />
        <ks:TRadGrid ID="grid_prirazeni" runat="server" OnNeedDataSource="grid_prirazeni_NeedDataSource" OnItemDataBound="grid_prirazeni_ItemDataBound" />
        <telerik:RadWindowManager ID="rw_manager" runat="server" />
        <telerik:RadWindow ID="RW_sablony" runat="server" />
        <ks:TRadGrid ID="TRadGrid_sablony" runat="server" />
        <telerik:RadButton ID="cb_zrusit" runat="server" />
        <telerik:RadButton ID="cb_ok" runat="server" />
        <telerik:RadWindow ID="rw_polozky" runat="server" />
        <ks:TRadGrid ID="grid_detail" runat="server" OnInit="grid_detail_Init" />
        <telerik:RadWindow ID="rw_edit" runat="server" />
    </form>
</body>
</html>
