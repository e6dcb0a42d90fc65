<%@ Control Language="C#" AutoEventWireup="true" Inherits="ObveRia.Controls.UzivPopup" %>
<%@ Register TagPrefix="ksa" Namespace="AlriDor.WebControlsAlone" Assembly="WebControls" %>
<telerik:RadCodeBlock ID="RadScriptBlock1" runat="server" />
<telerik:RadAjaxManagerProxy ID="RadAjaxManagerProxy1" runat="server" />
<asp:Image ID="Thumbnail" runat="server" />
<ks:TRadButton ID="TRB_EditFoto" runat="server" />
<div id="fotoPanel" runat="server"></div>
<telerik:RadAsyncUpload ID="telerikUpl" runat="server" OnLoad="telerikUpl_Load" />
<ks:TSaveButton ID="TRB_foto_save" runat="server" OnClick="TRB_foto_save_Click" />
<ks:TRadButton ID="rb_cancel" runat="server" OnClick="rb_cancel_Click" />
<ksa:TitledPanel ID="uziv_nastaveni" runat="server" />
<ksa:TitledPanel ID="tp_dochazka" runat="server" />
<ks:TRadButton ID="rb_zmena_hesla" runat="server" OnClick="rb_zmena_hesla_Click" />
<ks:TDataList ID="dl_role" runat="server" />
<div id="uzivProfil" runat="server"></div>
<ks:TRadGrid ID="TRadGrid_uziv_ucty" runat="server" />
<ks:TRadButton ID="Zvolit" runat="server" />
<ks:TRadButton ID="Nastavit" runat="server" />
<ks:TRadButton ID="Zrusit" runat="server" />
<asp:Label ID="FailureLabel2" runat="server" />
<asp:ObjectDataSource ID="RadSiteMapDataSource1" runat="server" />
<asp:ObjectDataSource ID="ZdrojDatUzivUcty" runat="server" />
