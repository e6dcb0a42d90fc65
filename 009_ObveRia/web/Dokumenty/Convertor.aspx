<%@ Page Language="C#" AutoEventWireup="true" Inherits="ObveRia.Dokumenty.Convertor" %>
<!DOCTYPE html>
<html>
<head runat="server"><title></title></head>
<body>
    <form id="form1" runat="server">
        <telerik:RadAjaxManagerProxy ID="ramp" runat="server" />
        <telerik:RadAsyncUpload ID="RadAsyncUpload1" runat="server" OnFileUploaded="RadAsyncUpload1_FileUploaded" />
        <telerik:RadButton ID="clear" runat="server" OnClick="clear_Click" />
        <telerik:RadComboBox ID="combo" runat="server">
            <Items>
                <telerik:RadComboBoxItem Value="pdf" Text="PDF" />
                <telerik:RadComboBoxItem Value="pdf_fixed" Text="PDF (fixed)" />
                <telerik:RadComboBoxItem Value="docx" Text="Word" />
                <telerik:RadComboBoxItem Value="html" Text="HTML" />
                <telerik:RadComboBoxItem Value="txt" Text="Text" />
            </Items>
        </telerik:RadComboBox>
        <telerik:RadButton ID="ExportTo_button" runat="server" OnClick="button_Click" />
    </form>
</body>
</html>
