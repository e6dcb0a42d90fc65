<%@ Page Language="C#" AutoEventWireup="true" Inherits="ZakSpec_SpravaKaret" %>
<!DOCTYPE html>
<html>
<head runat="server"><title></title></head>
<body>
    <form id="form1" runat="server">
        <ks:TRadGrid ID="TRadGrid_karty" runat="server" OnNeedDataSource="TRadGrid_karty_NeedDataSource" OnItemCommand="TRadGrid_karty_ItemCommand" />
        <telerik:RadWindow ID="RW_NahratKartu" runat="server" />
        <asp:Label ID="Label_zam" runat="server" />
        <telerik:RadTextBox ID="TB_Karta" runat="server" OnTextChanged="TB_Karta_TextChanged" />
        <telerik:RadWindow ID="RW_HromadnyImport" runat="server" />
        <telerik:RadAsyncUpload ID="RAU_Import" runat="server" />
    </form>
</body>
</html>
