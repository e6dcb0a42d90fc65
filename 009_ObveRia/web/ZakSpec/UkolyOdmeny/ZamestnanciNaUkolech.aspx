<%@ Page Language="C#" AutoEventWireup="true" Inherits="ObveRia.ZakSpec.UkolyOdmeny.ZamestnanciNaUkolech" %>
<!DOCTYPE html>
<html>
<head runat="server"><title></title></head>
<body>
    <form id="form1" runat="server">
        <telerik:RadAjaxManagerProxy ID="RAMP" runat="server" />
        <asp:ObjectDataSource ID="ODS_ukoly" runat="server" />
        <ks:TRadComboBox ID="TRCB_ukoly" runat="server" OnSelectedIndexChanged="TRCB_ukoly_SelectedIndexChanged" OnDataBound="TRCB_ukoly_DataBound" />
        <asp:ObjectDataSource ID="ODS_ukol" runat="server" />
        <ks:TDataList ID="TDL_ukol" runat="server" OnItemCreated="TDL_ukol_ItemCreated" />
        <ks:TRadGrid ID="TRadGrid1" runat="server" OnNeedDataSource="TRadGrid1_NeedDataSource" OnItemDataBound="TRadGrid1_ItemDataBound" />
        <ks:TRadButton ID="TRadButton1" runat="server" OnLoad="TRadButton1_Load" OnClick="TRadButton1_Click" />
        <ks:TRadButton ID="TRadButton2" runat="server" OnClick="TRadButton2_Click" />
    </form>
</body>
</html>
