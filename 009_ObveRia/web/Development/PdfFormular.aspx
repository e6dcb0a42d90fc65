<%@ Page Language="C#" AutoEventWireup="true" Inherits="ObveRia.Development.PdfFormular" %>
<!DOCTYPE html>
<html>
<head runat="server"><title></title></head>
<body>
    <form id="form1" runat="server">
        <telerik:RadAsyncUpload ID="RAU_soubor" runat="server" />
        <asp:Button ID="SaveButton" runat="server" OnClick="SaveButton_Click" />
        <asp:Label ID="seznamPoli" runat="server" />
    </form>
</body>
</html>
