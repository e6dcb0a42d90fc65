<%@ Page Language="C#" AutoEventWireup="true" Inherits="ObveRia.Zamestnanec.PracPomer" %>
<!DOCTYPE html>
<html>
<head runat="server"><title></title></head>
<body>
    <form id="form1" runat="server">
        <asp:Label ID="Label1" runat="server" />
        <asp:ObjectDataSource ID="ObjectDataSource1" runat="server" />
        <ks:TDataList ID="TDataList1" runat="server" OnItemCreated="TDataList1_ItemCreated" />
    </form>
</body>
</html>
