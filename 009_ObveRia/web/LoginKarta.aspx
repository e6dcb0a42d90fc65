<%@ Page Language="C#" MasterPageFile="~/PublicPage.Master" AutoEventWireup="true" Inherits="ObveRia.LoginKarta" Title="Přihlášení kartou" %>
<asp:Content ID="Content2" ContentPlaceHolderID="HlavniOblast" runat="server">
    <telerik:RadFormDecorator ID="RadFormDecorator1" runat="server" />
    <asp:Label ID="Label1" runat="server" Text="[%Přiložte kartu ke čtečce%]" />
    <asp:Label ID="ErrorLabel" runat="server" Visible="false" />
    <asp:Label ID="Label5" runat="server" Text="[%Číslo karty%]:" />
    <telerik:RadTextBox ID="TB_Karta" runat="server" AutoPostBack="true" OnTextChanged="TB_Karta_TextChanged" TextMode="Password" />
    <div id="LoginAnimace" runat="server"></div>
</asp:Content>
