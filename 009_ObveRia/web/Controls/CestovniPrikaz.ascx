<%@ Control Language="C#" AutoEventWireup="true" Inherits="ObveRia.Controls.CestovniPrikaz" %>
<h2>Cestovní příkaz</h2>
<asp:DetailsView ID="DV_prikaz" runat="server" AutoGenerateRows="false" GridLines="Both">
    <Fields>
        <asp:BoundField DataField="cislo" HeaderText="Číslo cesty" />
        <asp:BoundField DataField="zamestnanec" HeaderText="Zaměstnanec" />
        <asp:BoundField DataField="bydliste" HeaderText="Bydliště" />
        <asp:BoundField DataField="kmen_str_nazev" HeaderText="Středisko" />
        <asp:BoundField DataField="typ_vyznam" HeaderText="Typ cesty" />
        <asp:BoundField DataField="poc_misto" HeaderText="Počátek cesty - místo" />
        <asp:BoundField DataField="dat_od" HeaderText="Počátek cesty - datum" DataFormatString="{0:d}" />
        <asp:BoundField DataField="cas_od" HeaderText="Počátek cesty - čas" />
        <asp:BoundField DataField="cil" HeaderText="Místo jednání" />
        <asp:BoundField DataField="cil_zeme_display" HeaderText="Země" />
        <asp:BoundField DataField="ucel" HeaderText="Účel cesty" />
        <asp:BoundField DataField="kon_misto" HeaderText="Konec cesty - místo" />
        <asp:BoundField DataField="dat_do" HeaderText="Konec cesty - datum" DataFormatString="{0:d}" />
        <asp:BoundField DataField="cas_do" HeaderText="Konec cesty - čas" />
        <asp:BoundField DataField="spolucestujici" HeaderText="Spolucestující" />
        <asp:BoundField DataField="druh_dopr_display" HeaderText="Určený dopravní prostředek" />
        <asp:BoundField DataField="spz" HeaderText="SPZ" />
        <asp:BoundField DataField="predp_nakl" HeaderText="Předpokládané náklady" />
        <asp:BoundField DataField="pzn" HeaderText="Poznámka" />
        <asp:BoundField DataField="povolil" HeaderText="Povolil" />
    </Fields>
</asp:DetailsView>
