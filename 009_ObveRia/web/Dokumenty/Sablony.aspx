<%@ Page Language="C#" AutoEventWireup="true" Inherits="ObveRia.Dokumenty.Sablony" %>
<!DOCTYPE html>
<html>
<head runat="server"><title></title></head>
<body>
    <form id="form1" runat="server">
        <telerik:RadAjaxManagerProxy ID="RAMP_sablony" runat="server" />
        <telerik:RadScriptBlock ID="Pril_RSB" runat="server" />
        <ks:TRadGrid ID="TRG_Sablony" runat="server" OnItemCommand="TRG_Sablony_ItemCommand" />
        <telerik:RadWindow ID="RW_upload" runat="server" />
        <telerik:RadAsyncUpload ID="RAU" runat="server" OnFileUploaded="RAU_FileUploaded" />
        <ks:TRadButton ID="TRB_uloz" runat="server" OnClick="TRB_uloz_Click" />
    </form>
</body>
</html>
