<%@ Page Language="C#" AutoEventWireup="true" Inherits="ObveRia.Dokumenty.SezDokuPodp" %>
<%@ Register TagPrefix="uc" TagName="DokumentyKPodpisu" Src="~/Dokumenty/DokumentyKPodpisu.ascx" %>
<!DOCTYPE html>
<html>
<head runat="server"><title></title></head>
<body>
    <form id="form1" runat="server">
        <telerik:RadPersistenceManager ID="RadPersistenceManager1" runat="server" />
        <uc:DokumentyKPodpisu ID="UC_DKP" runat="server" />
    </form>
</body>
</html>
