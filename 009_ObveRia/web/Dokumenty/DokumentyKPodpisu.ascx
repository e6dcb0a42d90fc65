<%@ Control Language="C#" AutoEventWireup="true" Inherits="ObveRia.Dokumenty.DokumentyKPodpisu" %>
<ks:TRadGrid ID="TRG_dokumenty" runat="server" OnNeedDataSource="TRG_dokumenty_NeedDataSource" />
