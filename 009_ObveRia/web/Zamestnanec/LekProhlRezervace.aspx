<%@ Page Language="C#" AutoEventWireup="true" Inherits="ObveRia.Zamestnanec.LekProhlRezZam" %>
<%@ Register TagPrefix="uc" TagName="LekProhlRezervace" Src="~/Controls/LekProhlRezervace.ascx" %>
<!DOCTYPE html>
<html>
<head runat="server"><title></title></head>
<body>
    <form id="form1" runat="server">
        <uc:LekProhlRezervace ID="LekProhlRez1" runat="server" />
    </form>
</body>
</html>
