<%@ Control Language="C#" AutoEventWireup="true" Inherits="ObveRia.Dokumenty.PdfViewer" %>
<asp:Panel ID="P_PdfViewer" runat="server" />
<asp:HiddenField ID="HF_pdfcontext" runat="server" />
<asp:HiddenField ID="HF_pdfalign" runat="server" />
<asp:HiddenField ID="HF_autoAppend" runat="server" />
<asp:Label ID="L_lokalizace" runat="server" />
<telerik:RadScriptBlock ID="RSB_mt2" runat="server" />
