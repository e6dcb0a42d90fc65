<%@ Page Language="C#" AutoEventWireup="true" Inherits="AlriDor.TPage" %>
<!DOCTYPE html>
<html>
<head runat="server"><title>KS portál</title></head>
<body>
    <form id="form1" runat="server">
        <div id="uzivatel">Přihlášený uživatel: <%: AlriDor.Globals.User %></div>
    </form>
</body>
</html>
