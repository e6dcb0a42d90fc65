<%@ Page Language="C#" AutoEventWireup="true" Inherits="Manazer_Pomucky_PomuckyInventura" %>
<!DOCTYPE html>
<html>
<head runat="server"><title></title></head>
<body>
    <form id="form1" runat="server">
        <telerik:RadAjaxManagerProxy ID="RadAjaxManagerProxy1" runat="server" />
        <telerik:RadCodeBlock ID="RadScriptBlock1" runat="server" />
        <asp:ObjectDataSource ID="ObjectDataSource1" runat="server" />
        <asp:ObjectDataSource ID="ObjectDataSource2" runat="server" />
        <asp:ObjectDataSource ID="ObjectDataSource3" runat="server" />
        <asp:Label ID="Label17" runat="server" />
        <ks:TDropDown ID="TDropDownSklad" runat="server" OnDataBound="TDropDownSklad_DataBound" />
        <ks:TDropDown ID="TDD_VyberPomucku" runat="server" />
        <ks:TRadButton ID="TRB_ZalozNovou" runat="server" OnClick="TRB_ZalozNovou_Click" />
        <asp:Label ID="Label1" runat="server" />
        <asp:Label ID="Label2" runat="server" />
        <asp:Label ID="Label3" runat="server" />
        <ks:TRadGrid ID="TRadGridSklad" runat="server" OnNeedDataSource="TRadGridSklad_NeedDataSource" OnItemCommand="TRadGridSklad_ItemCommand" />
        <telerik:RadWindow ID="RadWindow4" runat="server" />
        <ks:TRadGrid ID="TRG_Vydane" runat="server" OnNeedDataSource="TRG_Vydane_NeedDataSource" />
        <asp:HiddenField ID="HF_sklad" runat="server" />
        <asp:HiddenField ID="HF_pomucka" runat="server" />
        <div id="DIV_NaSklade" runat="server"></div>
        <asp:CheckBox ID="CHB_Zneplatnene" runat="server" OnCheckedChanged="CHB_Zneplatnene_CheckedChanged" />
        <ks:TRadGrid ID="TRadGridPomucka" runat="server" OnNeedDataSource="TRadGridPomucka_NeedDataSource" OnItemCommand="TRadGridPomucka_ItemCommand" OnRowDrop="TRadGridPomucka_RowDrop" />
        <asp:HiddenField ID="RadWindow1Field" runat="server" />
        <telerik:RadWindow ID="RadWindow1" runat="server" />
        <asp:Table ID="TableEdit" runat="server" />
        <asp:TableRow ID="TableRow1" runat="server" />
        <asp:TableCell ID="TableCell13" runat="server" />
        <asp:Label ID="Label10" runat="server" />
        <asp:TableCell ID="TableCell14" runat="server" />
        <telerik:RadTextBox ID="RTB_Id_na_sklade" runat="server" />
        <asp:TableRow ID="TableRow2" runat="server" />
        <asp:TableCell ID="TableCell3" runat="server" />
        <asp:Label ID="Label5" runat="server" />
        <asp:TableCell ID="TableCell4" runat="server" />
        <telerik:RadTextBox ID="RTB_Prijato" runat="server" />
        <asp:TableRow ID="TableRow3" runat="server" />
        <asp:TableCell ID="TableCell1" runat="server" />
        <asp:Label ID="Label4" runat="server" />
        <asp:TableCell ID="TableCell2" runat="server" />
        <telerik:RadTextBox ID="RTB_Vydano" runat="server" />
        <asp:TableRow ID="TableRow4" runat="server" />
        <asp:TableCell ID="TableCell5" runat="server" />
        <asp:Label ID="Label6" runat="server" />
        <asp:TableCell ID="TableCell6" runat="server" />
        <telerik:RadTextBox ID="RTB_CenaPoriz" runat="server" />
        <asp:TableRow ID="TableRow5" runat="server" />
        <asp:TableCell ID="TableCell7" runat="server" />
        <asp:Label ID="Label7" runat="server" />
        <asp:TableCell ID="TableCell8" runat="server" />
        <telerik:RadTextBox ID="RTB_CenaAkt" runat="server" />
        <asp:TableRow ID="TableRow6" runat="server" />
        <asp:TableCell ID="TableCell9" runat="server" />
        <asp:Label ID="Label8" runat="server" />
        <asp:TableCell ID="TableCell10" runat="server" />
        <ks:TDropDown ID="TDropDownVelikost" runat="server" />
        <asp:TableRow ID="TableRow7" runat="server" />
        <asp:TableCell ID="TableCell11" runat="server" />
        <asp:Label ID="Label9" runat="server" />
        <asp:TableCell ID="TableCell12" runat="server" />
        <telerik:RadTextBox ID="RTB_Poznamka" runat="server" />
        <asp:Label ID="ErrorZalozeni" runat="server" />
        <telerik:RadButton ID="TRB_UlozitZmeny" runat="server" OnClick="TRB_UlozitZmeny_Click" />
        <telerik:RadButton ID="TRB_UlozitNovou" runat="server" OnClick="TRB_UlozitNovou_Click" />
        <telerik:RadButton ID="RB_Zneplatnit" runat="server" OnClick="RB_Zneplatnit_Click" />
        <asp:HiddenField ID="HF_IdNaSklade" runat="server" />
        <telerik:RadWindow ID="RadWindow2" runat="server" />
        <asp:Label ID="Label13" runat="server" />
        <asp:Label ID="Label14" runat="server" />
        <telerik:RadButton ID="TRB_Spojit" runat="server" OnClick="TRB_Spojit_Click" />
        <telerik:RadButton ID="TRB_Nespojovat" runat="server" OnClick="TRB_Nespojovat_Click" />
        <asp:Label ID="Label15" runat="server" />
        <ks:TRadGrid ID="TRadGridPrevod" runat="server" OnItemCommand="TRadGridPrevod_ItemCommand" />
        <telerik:RadTextBox ID="RTB_PoznamkaPrevod" runat="server" />
        <asp:Label ID="Label16" runat="server" />
        <ks:TDropDown ID="TDropDown1" runat="server" />
        <ks:TRadButton ID="RB_Prevezt" runat="server" OnClick="RB_Prevezt_Click" />
        <ks:TRadGrid ID="TRadGridPrijem" runat="server" OnNeedDataSource="TRadGridPrijem_NeedDataSource" OnItemCommand="TRadGridPrijem_ItemCommand" />
        <asp:HiddenField ID="HF_VybranyPrevod" runat="server" />
        <telerik:RadWindow ID="RadWindow3" runat="server" />
        <ks:TRadGrid ID="TRadGridDetail" runat="server" OnNeedDataSource="TRadGridDetail_NeedDataSource" OnItemCommand="TRadGridDetail_ItemCommand" />
        <asp:Label ID="Label_poznamka" runat="server" />
        <telerik:RadTextBox ID="RTB_poznamka_detail" runat="server" />
        <telerik:RadButton ID="TRB_Prijmout" runat="server" OnClick="TRB_Prijmout_Click" />
        <telerik:RadButton ID="TRB_Vratit" runat="server" OnClick="TRB_Vratit_Click" />
        <telerik:RadButton ID="TRB_ZrusitPrevod" runat="server" OnClick="TRB_ZrusitPrevod_Click" />
        <ks:TRadGrid ID="TRadGridPrijemSklad" runat="server" OnNeedDataSource="TRadGridPrijemSklad_NeedDataSource" />
        <asp:Label ID="Label12" runat="server" />
        <asp:Label ID="FailureLabel" runat="server" />
        <telerik:RadAsyncUpload ID="RAU_ImportSklady" runat="server" />
        <ks:TRadButton ID="TRB_uploadFile" runat="server" OnClick="TRB_uploadFile_Click" />
        <telerik:RadTextBox ID="RTB_vystupniText" runat="server" />
    </form>
</body>
</html>
