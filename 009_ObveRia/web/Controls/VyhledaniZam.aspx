<%@ Page Language="C#" AutoEventWireup="true" Inherits="ObveRia.Controls.VyhledaniZam_pom" %>
<!DOCTYPE html>
<html>
<head runat="server"><title></title></head>
<body>
    <form id="form1" runat="server">
        <telerik:RadComboBox ID="RadComboBox_zam" runat="server" />
    </form>
</body>
</html>
