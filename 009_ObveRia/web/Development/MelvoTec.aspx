<%@ Page Language="C#" AutoEventWireup="true" Inherits="ObveRia.Development.MelvoTec" %>
<!DOCTYPE html>
<html>
<head runat="server"><title></title></head>
<body>
    <form id="form1" runat="server">
        <ks:TRadButton ID="testBtn" runat="server" />
        <ks:TEmailForm ID="mailtest" runat="server" />
    </form>
</body>
</html>
