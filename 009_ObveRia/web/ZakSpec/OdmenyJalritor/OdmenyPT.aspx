<%@ Page Language="C#" AutoEventWireup="true" Inherits="ObveRia.ZakSpec.OdmenyJalritor.OdmenyPT" %>
<!DOCTYPE html>
<html>
<head runat="server"><title></title></head>
<body>
    <form id="form1" runat="server">
        <telerik:RadPersistenceManager ID="RadPersistenceManager1" runat="server" />
        <telerik:RadCodeBlock ID="rcb" runat="server" />
        <telerik:RadAjaxManagerProxy ID="RadAjaxManagerProxy1" runat="server" />
        <ks:TRadMonthYearPicker ID="rmyp_obdobi" runat="server" OnSelectedDateChanged="rmyp_obdobi_SelectedDateChanged" />
        <ks:TRadComboBox ID="rcb_sablony" runat="server" OnSelectedIndexChanged="rcb_sablony_SelectedIndexChanged" />
        <ks:TRadButton ID="rb_nacist" runat="server" OnClick="rb_nacist_Click" />
        <ks:TRadButton ID="TRB_filtrace" runat="server" OnClick="TRB_filtrace_Click" />
        <ks:TRadButton ID="TRB_export" runat="server" OnClick="TRB_export_Click" />
        <telerik:RadLabel ID="lab_hrom_zmena" runat="server" />
        <ks:TRadButton ID="button_zmena_stavu" runat="server" />
        <ks:TRadComboBox ID="combo_zmena_stavu" runat="server" />
        <telerik:RadTextBox ID="txt_poznamka" runat="server" />
        <ks:TRadButton ID="butt_provest" runat="server" />
        <ks:TRadGrid ID="TRG_odmeny" runat="server" OnInit="TRG_odmeny_Init" OnNeedDataSource="TRG_odmeny_NeedDataSource" OnItemDataBound="TRG_odmeny_ItemDataBound" OnItemCommand="TRG_odmeny_ItemCommand" />
        <telerik:RadAjaxLoadingPanel ID="RALP_TRadGrid" runat="server" />
        <asp:HiddenField ID="hf_sablona" runat="server" />
        <asp:HiddenField ID="hf_grid" runat="server" />
    </form>
</body>
</html>
