<%@ Control Language="C#" AutoEventWireup="true" Inherits="Dotazniky_AnketaZobrazeni" %>
<asp:HiddenField ID="HF_opened1" runat="server" />
<telerik:RadWindow ID="RW_anketa" runat="server" />
<asp:Label ID="L_nadpis" runat="server" />
<asp:Repeater ID="R_otazky" runat="server" OnItemDataBound="R_otazky_ItemDataBound">
    <ItemTemplate>
        <asp:Label ID="L_otazka" runat="server" />
        <asp:RadioButtonList ID="RBL_odpovedi" runat="server" />
    </ItemTemplate>
</asp:Repeater>
<asp:Button ID="B_odeslat" runat="server" Text="[%Odeslat%]" OnClick="B_odeslat_Click" />
