<%@ Page Language="C#" AutoEventWireup="true" Inherits="Dotazniky_AnketySeznam" %>
<!DOCTYPE html>
<html>
<head runat="server"><title></title></head>
<body>
    <form id="form1" runat="server">
    </form>
</body>
</html>
