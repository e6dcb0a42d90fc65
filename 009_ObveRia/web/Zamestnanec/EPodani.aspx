<%@ Page Language="C#" AutoEventWireup="true" Inherits="ObveRia.Zamestnanec.EPodani" %>
<!DOCTYPE html>
<html>
<head runat="server"><title></title></head>
<body>
    <form id="form1" runat="server">
        <telerik:RadAjaxManagerProxy ID="RadAjaxManagerProxy1" runat="server" />
        <telerik:RadCodeBlock ID="RadScriptBlock1" runat="server" />
        <telerik:RadWindow ID="Window_xml" runat="server" />
        <asp:Panel ID="Panel_xml" runat="server" />
        <asp:Literal ID="Xml_text" runat="server" />
        <telerik:RadWindow ID="RadWindow1" runat="server" />
        <asp:Panel ID="Panel1" runat="server" />
        <ks:TRadButton ID="TRadButton2" runat="server" />
        <ks:TRadButton ID="TRadButton3" runat="server" OnClick="TRadButton3_Click" />
        <asp:Label ID="Label4" runat="server" />
        <div id="Div1" runat="server"></div>
        <table id="Table_cert" runat="server"></table>
        <asp:Label ID="Label2" runat="server" />
        <asp:TextBox ID="TB_cislo" runat="server" />
        <asp:Label ID="Label1" runat="server" />
        <ks:TRadButton ID="TRB_Nahrat" runat="server" OnClick="TRB_Nahrat_Click" />
        <ks:TRadButton ID="TRB_Zmenit" runat="server" OnClick="TRB_Zmenit_Click" />
        <asp:Label ID="Label3" runat="server" />
        <div id="Zaslani_cap" runat="server"></div>
        <table id="Table_zaslani" runat="server"></table>
        <telerik:RadAsyncUpload ID="ImportXML" runat="server" />
        <asp:Label ID="Label_etype" runat="server" />
        <asp:Label ID="Error1" runat="server" />
        <ks:TRadButton ID="TRB_poslat" runat="server" />
        <div id="Eneshopenka" runat="server"></div>
        <div id="Div2" runat="server"></div>
        <table id="Table_eneschopenka" runat="server"></table>
        <asp:Label ID="Label5" runat="server" />
        <ks:TRadDatePicker ID="TRDP_Od" runat="server" />
        <asp:Label ID="Label6" runat="server" />
        <ks:TRadDatePicker ID="TRDP_Do" runat="server" />
        <ks:TRadButton ID="TRadButton5" runat="server" />
        <telerik:RadButton ID="HiddenButtonXML" runat="server" />
        <asp:CheckBox ID="Testovaci" runat="server" OnCheckedChanged="Testovaci_CheckedChanged" />
        <asp:CheckBox ID="Neaktivni" runat="server" OnCheckedChanged="Neaktivni_CheckedChanged" />
        <ks:TRadGrid ID="TRadGrid1" runat="server" OnNeedDataSource="TRadGrid1_NeedDataSource" OnItemDataBound="TRadGrid1_ItemDataBound" OnItemCommand="TRadGrid1_ItemCommand" />
    </form>
</body>
</html>
