<%@ Control Language="C#" AutoEventWireup="true" Inherits="ObveRia.Controls.ZadostOdanprohl" %>
<asp:PlaceHolder ID="ph_subctrl" runat="server" />
<asp:CustomValidator ID="val_podepsano" runat="server" />
