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
                    <telerik:GridTemplateColumn UniqueName="typ_dokumentu" HeaderText="Typ">
                        <EditItemTemplate><ks:TRadComboBox ID="TRCB_item" runat="server" DataSourceID="ODS_typy" DataValueField="id" DataTextField="nazev" /></EditItemTemplate>
                    </telerik:GridTemplateColumn>
                    <telerik:GridBoundColumn UniqueName="vystavil" DataField="vystavil" HeaderText="Vystavil" />
                    <telerik:GridBoundColumn UniqueName="poznamka" DataField="poznamka" HeaderText="Poznámka" />
                    <telerik:GridTemplateColumn UniqueName="dokument" HeaderText="Soubor">
                        <EditItemTemplate><telerik:RadAsyncUpload ID="RAU_dokument" runat="server" /><asp:Button ID="BTN_vlozit" runat="server" CommandName="PerformInsert" Text="Uložit" /></EditItemTemplate>
                    </telerik:GridTemplateColumn>
                </Columns>
            </MasterTableView>
        </ks:TRadGrid>
        <asp:ObjectDataSource ID="ODS_typy" runat="server" TypeName="AlriDor.Personal.DokumentyPrijate" SelectMethod="TypyDokumentu" OnSelecting="ODS_typy_Selecting" />
        <telerik:RadWindow ID="RW_Dokument" runat="server" />
        <uc:PdfViewer ID="PV_viewer" runat="server" />
    </form>
</body>
</html>
