<%@ Page Language="C#" AutoEventWireup="true" Inherits="Manazer_Pomucky_PomuckyVydej" %>
<!DOCTYPE html>
<html>
<head runat="server"><title></title></head>
<body>
    <form id="form1" runat="server">
        <telerik:RadCodeBlock ID="RadScriptBlock1" runat="server" />
        <telerik:RadAjaxManagerProxy ID="RadAjaxManagerProxy1" runat="server" />
        <asp:ObjectDataSource ID="ObjectDataSource1" runat="server" />
        <asp:ObjectDataSource ID="ObjectDataSource2" runat="server" />
        <asp:Label ID="Label17" runat="server" />
        <telerik:RadTabStrip ID="RadTabStrip1" runat="server" />
        <telerik:RadMultiPage ID="RadMultiPage1" runat="server" />
        <telerik:RadPageView ID="RPV_Zam" runat="server" />
        <ks:TRadGrid ID="TRG_VydejZam" runat="server" />
        <telerik:RadPageView ID="RPV_BezNaroku" runat="server" />
        <ks:TRadGrid ID="TRG_BezNaroku" runat="server" OnNeedDataSource="TRG_BezNaroku_NeedDataSource" />
        <telerik:RadPageView ID="RPV_PM" runat="server" />
        <ks:TRadGrid ID="TRG_HromadnyVydej" runat="server" OnNeedDataSource="TRG_HromadnyVydej_NeedDataSource" OnItemCommand="TRG_HromadnyVydej_ItemCommand" />
        <telerik:RadWindow ID="RadWindow1" runat="server" />
        <ks:TRadGrid ID="TRG_Vydej" runat="server" OnNeedDataSource="TRG_Vydej_NeedDataSource" OnItemCommand="TRG_Vydej_ItemCommand" />
        <telerik:RadTextBox ID="RTB_poznamka" runat="server" />
        <asp:Label ID="Label_datum" runat="server" />
        <ks:TRadDatePicker ID="DatePicker" runat="server" />
        <ks:TRadButton ID="TRB_Vydej2" runat="server" OnClick="TRB_Vydej2_Click" />
        <asp:Label ID="Label_Error" runat="server" />
        <telerik:RadWindow ID="RadWindow_EditAtrib" runat="server" />
        <asp:HiddenField ID="HF_SelectedID" runat="server" />
        <asp:HiddenField ID="HF_SelectedMn" runat="server" />
        <asp:Table ID="TableEdit" runat="server" />
        <asp:Label ID="ErrorZalozeni" runat="server" />
        <telerik:RadButton ID="TRB_UlozitZmeny" runat="server" OnClick="TRB_UlozitZmeny_Click" />
        <asp:Label ID="Label1" runat="server" />
        <ks:TRadGrid ID="TRG_Vydane" runat="server" OnNeedDataSource="TRG_Vydane_NeedDataSource" OnItemCommand="TRG_Vydane_ItemCommand" OnItemDataBound="TRG_Vydane_ItemDataBound" />
        <telerik:RadWindow ID="RadWindow2" runat="server" />
        <ks:TRadGrid ID="TRG_Vraceni" runat="server" OnNeedDataSource="TRG_Vraceni_NeedDataSource" OnItemCommand="TRG_Vraceni_ItemCommand" />
        <asp:Label ID="Label3" runat="server" />
        <asp:DropDownList ID="DDL_Sklady" runat="server" />
        <ks:TRadButton ID="TRB_Vratit2" runat="server" OnClick="TRB_Vratit2_Click" />
        <asp:Label ID="ErrorVraceni" runat="server" />
        <telerik:RadWindow ID="RadWindow3" runat="server" />
        <ks:TRadGrid ID="TRG_Prevod" runat="server" OnNeedDataSource="TRG_Prevod_NeedDataSource" />
        <asp:Label ID="Label4" runat="server" />
        <telerik:RadAutoCompleteBox ID="RadAutoCompleteBox1" runat="server" OnEntryAdded="RadAutoCompleteBox1_EntryAdded" />
        <ks:TRadButton ID="TRB_Prevod2" runat="server" OnClick="TRB_Prevod2_Click" />
        <asp:Label ID="ErrorPrevod" runat="server" />
        <telerik:RadWindow ID="RadWindow4" runat="server" />
        <asp:Label ID="Label_HromVydej" runat="server" />
        <asp:Label ID="Label2" runat="server" />
        <asp:DropDownList ID="DDL_Sklady2" runat="server" />
        <asp:Label ID="Label5" runat="server" />
        <ks:TRadDatePicker ID="TRDP_HromVydej" runat="server" />
        <ks:TRadButton ID="TRB_HromVydej" runat="server" OnClick="TRB_HromVydej_Click" />
        <asp:HiddenField ID="HF_pomucka" runat="server" />
        <asp:HiddenField ID="HF_misto" runat="server" />
    </form>
</body>
</html>
