<%@ Control Language="C#" AutoEventWireup="true" Inherits="ObveRia.Controls.Graf" %>
<telerik:RadAjaxManagerProxy ID="RAMP_uc_sa" runat="server" />
<telerik:RadCodeBlock ID="RadScriptBlock1" runat="server" />
<div id="GrafWrapper" runat="server"></div>
<table id="GrafCommandTable" runat="server"></table>
<asp:DropDownList ID="DDL_TypGrafu" runat="server" />
<asp:DropDownList ID="DDL_OsaX" runat="server" />
<asp:DropDownList ID="DDL_OsaY" runat="server" />
