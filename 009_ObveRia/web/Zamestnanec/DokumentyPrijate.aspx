<%@ Page Language="C#" AutoEventWireup="true" Inherits="Zamestnanec_DokumentyPrijate" %>
<%@ Register TagPrefix="uc" TagName="PdfViewer" Src="~/Dokumenty/PdfViewer.ascx" %>
<!DOCTYPE html>
<html>
<head runat="server"><title></title></head>
<body>
    <form id="form1" runat="server">
        <ks:TRadGrid ID="RadGrid2" runat="server" OnItemCommand="RadGrid2_ItemCommand" OnItemCreated="RadGrid2_ItemCreated" OnItemDataBound="RadGrid2_ItemDataBound" OnNeedDataSource="RadGrid2_NeedDataSource" OnInsertCommand="RadGrid2_InsertCommand">
            <MasterTableView DataKeyNames="nazev_souboru,id_blob,uloziste">
                <Columns>
                    <telerik:GridButtonColumn UniqueName="stahnout" CommandName="DownloadAttachment" ButtonType="PushButton" Text="Stáhnout" />
                </Columns>
            </MasterTableView>
        </ks:TRadGrid>
        <telerik:RadWindow ID="RW_Dokument" runat="server" />
        <uc:PdfViewer ID="PV_viewer" runat="server" />
    </form>
</body>
</html>
