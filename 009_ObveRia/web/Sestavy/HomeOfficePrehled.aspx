<%@ Page Language="C#" AutoEventWireup="true" Inherits="Sestavy_HomeOfficePrehled" %>
<!DOCTYPE html>
<html>
<head runat="server"><title></title></head>
<body>
    <form id="form1" runat="server">
        <ks:TRadGrid ID="TRG_HomeOffice" runat="server" OnNeedDataSource="TRG_HomeOffice_NeedDataSource" />
    </form>
</body>
</html>
