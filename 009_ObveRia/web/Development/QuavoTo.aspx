<%@ Page Language="C#" AutoEventWireup="true" Inherits="ObveRia.Development.QuavoTo" %>
<!DOCTYPE html>
<html>
<head runat="server"><title></title></head>
<body>
    <form id="form1" runat="server">
        <asp:Button ID="Button1" runat="server" OnClick="Button1_Click" />
        <asp:TextBox ID="textBox1" runat="server" />
    </form>
</body>
</html>
