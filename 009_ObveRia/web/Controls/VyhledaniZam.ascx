<%@ Control Language="C#" AutoEventWireup="true" Inherits="ObveRia.Controls.VyhledaniZam" %>
<telerik:RadComboBox ID="RadComboBox_zam" runat="server" />
