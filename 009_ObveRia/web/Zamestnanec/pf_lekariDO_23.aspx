<%@ Page Language="C#" AutoEventWireup="true" Inherits="ObveRia.Zamestnanec.LekFormProLekare23" %>
<!DOCTYPE html>
<html>
<head id="Head1" runat="server"><title></title></head>
<body>
    <form id="form1" runat="server">
        <telerik:RadScriptManager ID="RadScriptManager1" runat="server" />
        <ks:TImageButton ID="TIB_logo" runat="server" />
        <asp:Label ID="Label16" runat="server" />
        <asp:Label ID="L_Nadpis" runat="server" />
        <asp:Label ID="Label3" runat="server" />
        <asp:ObjectDataSource ID="odsHlavicka" runat="server">
            <SelectParameters>
                <asp:Parameter Name="aOsCislo" />
                <asp:Parameter Name="aCisloPom" />
                <asp:Parameter Name="aVzdTel" />
                <asp:Parameter Name="aVzdNec" />
                <asp:Parameter Name="aVybLek" />
                <asp:Parameter Name="aFlags" />
                <asp:Parameter Name="aReferencniDatum" />
            </SelectParameters>
        </asp:ObjectDataSource>
        <asp:ObjectDataSource ID="odsLekar" runat="server" />
        <asp:Repeater ID="rHlavicka" runat="server" OnItemDataBound="rHlavicka_ItemDataBound" />
        <ks:TRadGrid ID="TRadGrid1" runat="server" OnNeedDataSource="TRadGrid1_NeedDataSource" />
        <asp:Repeater ID="rPaticka" runat="server" />
    </form>
</body>
</html>
