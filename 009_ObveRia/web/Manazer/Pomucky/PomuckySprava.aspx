<%@ Page Language="C#" AutoEventWireup="true" Inherits="Manazer_Pomucky_PomuckySprava" %>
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
        <asp:ObjectDataSource ID="ObjectDataSource4" runat="server" />
        <asp:ObjectDataSource ID="ObjectDataSource5" runat="server" />
        <asp:ObjectDataSource ID="ObjectDataSource6" runat="server" />
        <ks:TRadGrid ID="TRadGrid_pomucky" runat="server" OnItemCommand="TRadGrid_pomucky_ItemCommand" />
        <asp:HiddenField ID="RadWindow1Field" runat="server" />
        <telerik:RadWindow ID="RadWindow1" runat="server" />
        <asp:Table ID="TableRow1" runat="server" />
        <asp:TableRow ID="ZalozPomuckuTR1" runat="server" />
        <asp:TableCell ID="TableCell1" runat="server" />
        <asp:Label ID="Label3" runat="server" />
        <asp:TableCell ID="TableCell2" runat="server" />
        <telerik:RadTextBox ID="RTB_ZalozID" runat="server" />
        <asp:TableRow ID="TableRow2" runat="server" />
        <asp:TableCell ID="TableCell3" runat="server" />
        <asp:Label ID="Label1" runat="server" />
        <asp:TableCell ID="TableCell4" runat="server" />
        <telerik:RadTextBox ID="RTB_ZalozNazev" runat="server" />
        <asp:TableRow ID="TableRow3" runat="server" />
        <asp:TableCell ID="TableCell5" runat="server" />
        <asp:Label ID="Label2" runat="server" />
        <asp:TableCell ID="TableCell6" runat="server" />
        <ks:TDropDown ID="TDropDown" runat="server" />
        <asp:TableRow ID="TableRow4" runat="server" />
        <asp:TableCell ID="TableCell7" runat="server" />
        <asp:Label ID="Label4" runat="server" />
        <asp:TableCell ID="TableCell8" runat="server" />
        <telerik:RadTextBox ID="RadTextBox1" runat="server" />
        <asp:TableRow ID="TableRow5" runat="server" />
        <asp:TableCell ID="TableCell10" runat="server" />
        <asp:Label ID="Label6" runat="server" />
        <asp:TableCell ID="TableCell11" runat="server" />
        <telerik:RadRadioButtonList ID="RBL1" runat="server" />
        <asp:TableRow ID="TableRow6" runat="server" />
        <asp:TableCell ID="TableCell12" runat="server" />
        <asp:Label ID="Label7" runat="server" />
        <asp:TableCell ID="TableCell13" runat="server" />
        <telerik:RadTextBox ID="RadTextBox2" runat="server" />
        <asp:TableRow ID="TableRow7" runat="server" />
        <asp:TableCell ID="TableCell9" runat="server" />
        <asp:Label ID="Label5" runat="server" />
        <asp:TableCell ID="TableCell14" runat="server" />
        <ks:TDropDown ID="TDropDown2" runat="server" />
        <asp:TableRow ID="TableRow8" runat="server" />
        <asp:TableCell ID="TableCell15" runat="server" />
        <asp:Label ID="Label8" runat="server" />
        <asp:TableCell ID="TableCell16" runat="server" />
        <ks:TDropDown ID="TDropDown1" runat="server" />
        <asp:TableRow ID="TableRow9" runat="server" />
        <asp:TableCell ID="TableCell17" runat="server" />
        <asp:Label ID="Label9" runat="server" />
        <asp:TableCell ID="TableCell18" runat="server" />
        <ks:TDropDown ID="TDropDownAmortizace" runat="server" OnDataBound="TDropDownAmortizace_DataBound" />
        <asp:TableRow ID="TableRow10" runat="server" />
        <asp:TableCell ID="TableCell19" runat="server" />
        <asp:Label ID="LabelAtr" runat="server" />
        <asp:TableCell ID="TableCell20" runat="server" />
        <telerik:RadAutoCompleteBox ID="RadAutoCompleteBox1" runat="server" OnDataBound="RadAutoCompleteBox1_DataBound" OnEntryAdded="RadAutoCompleteBox1_EntryAdded" OnEntryRemoved="RadAutoCompleteBox1_EntryRemoved" />
        <asp:Label ID="ErrorZalozeni" runat="server" />
        <telerik:RadButton ID="TRB_Zalozit" runat="server" OnClick="TRB_Zalozit_Click" />
        <asp:Label ID="Label10" runat="server" />
        <asp:Label ID="Label11" runat="server" />
        <ks:TDropDown ID="TDropDown3" runat="server" OnSelectedIndexChanged="TDropDown3_SelectedIndexChanged" />
        <telerik:RadTextBox ID="RadTextBox3" runat="server" />
        <telerik:RadButton ID="TRB_PridatTyp" runat="server" OnClick="TRB_PridatTyp_Click" />
        <ks:TRadGrid ID="TRadGridVelikosti" runat="server" OnNeedDataSource="TRadGridVelikosti_NeedDataSource" OnItemCommand="TRadGridVelikosti_ItemCommand" />
        <ks:TRadGrid ID="TRadGridJednotky" runat="server" OnItemCommand="TRadGridJednotky_ItemCommand" />
        <ks:TRadGrid ID="TRadGridRizika" runat="server" OnItemCommand="TRadGridRizika_ItemCommand" />
    </form>
</body>
</html>
