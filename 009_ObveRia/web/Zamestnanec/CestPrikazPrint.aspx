<%@ Page Language="C#" AutoEventWireup="true" Inherits="ObveRia.Zamestnanec.CestPrikazPrint" %>
<%@ Register TagPrefix="uc" TagName="CestovniPrikaz" Src="~/Controls/CestovniPrikaz.ascx" %>
<!DOCTYPE html>
<html>
<head runat="server"><title></title></head>
<body>
    <form id="form1" runat="server">
        <uc:CestovniPrikaz ID="CP" runat="server" />
    </form>
</body>
</html>
