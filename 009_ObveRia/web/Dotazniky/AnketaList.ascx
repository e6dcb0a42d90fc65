<%@ Control Language="C#" AutoEventWireup="true" Inherits="Dotazniky_AnketaList" %>
<asp:Repeater ID="R_ankety" runat="server" OnItemCommand="R_ankety_ItemCommand">
    <ItemTemplate>
        <div class="anketa">
            <%# Eval("nadpis") %>
            <asp:LinkButton ID="LB_vyplnit" runat="server" CommandName="Vyplnit" CommandArgument='<%# Eval("id") %>' Text="[%Vyplnit%]" />
            <asp:LinkButton ID="LB_vysledky" runat="server" CommandName="Vysledky" CommandArgument='<%# Eval("id") %>' Text="[%Výsledky%]" Visible='<%# Editacni %>' />
        </div>
    </ItemTemplate>
</asp:Repeater>
