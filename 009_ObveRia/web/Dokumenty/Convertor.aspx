<%@ Page Language="C#" AutoEventWireup="true" Inherits="ObveRia.Dokumenty.Convertor" %>
<!DOCTYPE html>
<html>
<head runat="server"><title></title></head>
<body>
    <form id="form1" runat="server">
        <telerik:RadAjaxManagerProxy ID="ramp" runat="server" />
        <telerik:RadAsyncUpload ID="RadAsyncUpload1" runat="server" OnFileUploaded="RadAsyncUpload1_FileUploaded" />
        <telerik:RadButton ID="clear" runat="server" OnClick="clear_Click" />
        <telerik:RadComboBox ID="combo" runat="server" />
        <telerik:RadButton ID="ExportTo_button" runat="server" />
    </form>
</body>
</html>
