<%@ Page Language="C#" AutoEventWireup="true" Inherits="ObveRia.Default" %>
<%@ Register TagPrefix="uc" TagName="Controls_SchvaleneNeprit" Src="~/Controls/SchvaleneNeprit.ascx" %>
<!DOCTYPE html>
<html>
<head runat="server"><title></title></head>
<body>
    <form id="form1" runat="server">
        <asp:ObjectDataSource ID="ODS_Oznameni" runat="server" />
        <ks:TDataList ID="TDataListOznameni" runat="server" />
        <asp:ObjectDataSource ID="ODS_Odkazy" runat="server" />
        <ks:TDataList ID="TDataListOdkazy" runat="server" />
        <table><tr><td id="td_schvalene" runat="server"></td></tr></table>
        <uc:Controls_SchvaleneNeprit ID="schvalene" runat="server" />
        <asp:ObjectDataSource ID="ODS_VolnePozice" runat="server" />
        <ks:TDataList ID="TDataListVolnePozice" runat="server" />
    </form>
</body>
</html>
