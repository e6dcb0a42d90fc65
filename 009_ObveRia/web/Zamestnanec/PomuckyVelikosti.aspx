<%@ Page Language="C#" AutoEventWireup="true" Inherits="Zamestnanec_PomuckyVelikosti" %>
<!DOCTYPE html>
<html>
<head runat="server"><title></title></head>
<body>
    <form id="form1" runat="server">
        <ks:TDropDown ID="TDropDown" runat="server" AutoPostBack="true" OnSelectedIndexChanged="DDL_CisloPomeru_SelectedIndexChanged" />
        <asp:Label ID="Label_locked" runat="server" />
        <ks:TRadGrid ID="TRadGrid_pomucky_narok" runat="server" OnItemCommand="TRadGrid_pomucky_narok_ItemCommand" OnDataBound="TRadGrid_pomucky_narok_DataBound" />
        <ks:TRadButton ID="TRB_potvrzeniVelikosti" runat="server" OnClick="TRB_potvrzeniVelikosti_Click" />
        <asp:ObjectDataSource ID="ZdrojDatPomuckyNarok" runat="server">
            <SelectParameters>
                <asp:Parameter Name="cisPom" />
            </SelectParameters>
        </asp:ObjectDataSource>
    </form>
</body>
</html>
