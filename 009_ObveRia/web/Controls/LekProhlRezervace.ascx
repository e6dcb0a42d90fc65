<%@ Control Language="C#" AutoEventWireup="true" Inherits="ObveRia.Controls.LekProhlRezervace" %>
<telerik:RadCodeBlock ID="RadCodeBlock2" runat="server" />
<telerik:RadAjaxManagerProxy ID="RadAjaxManagerProxy1" runat="server" />
<ks:TRadGrid ID="TRadGridNabidkaTerminu" runat="server" OnNeedDataSource="TRadGridNabidkaTerminu_NeedDataSource" OnItemCreated="TRadGridNabidkaTerminu_ItemCreated" OnItemCommand="TRadGridNabidkaTerminu_ItemCommand" OnDeleteCommand="TRadGridNabidkaTerminu_DeleteCommand" />
<asp:Label ID="Label_Error" runat="server" />
<asp:HiddenField ID="RadWindow1Field" runat="server" />
<telerik:RadWindow ID="RadWindow1" runat="server" />
<ks:TRadGrid ID="TRadGridPrihlaseni" runat="server" OnNeedDataSource="TRadGridPrihlaseni_NeedDataSource" />
<telerik:RadScriptBlock ID="RadScript" runat="server" />
