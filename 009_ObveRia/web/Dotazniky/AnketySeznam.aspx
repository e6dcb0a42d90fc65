<%@ Page Language="C#" AutoEventWireup="true" Inherits="Dotazniky_AnketySeznam" %>
<%@ Register TagPrefix="uc" TagName="AnketaList" Src="~/Dotazniky/AnketaList.ascx" %>
<%@ Register TagPrefix="uc" TagName="AnketaZobrazeni" Src="~/Dotazniky/AnketaZobrazeni.ascx" %>
<!DOCTYPE html>
<html>
<head runat="server"><title></title></head>
<body>
    <form id="form1" runat="server">
<uc:AnketaList ID="AnketaList" runat="server" OnDotaznikSelected="KSBL_DotaznikSelected" OnDotaznikSelectedZobraz="KSBL_DotaznikSelectedZobraz" />
<uc:AnketaZobrazeni ID="AnketaZobrazeni" runat="server" />
<asp:HiddenField ID="HF_opened" runat="server" />
<asp:HiddenField ID="HF_idAnkety" runat="server" />
<telerik:RadWindow ID="Editor1" runat="server" OnUnload="Editor1_Unload" />
        <telerik:RadTabStrip ID="RTS_odpovediVyhodnoceni" runat="server">
            <Tabs>
        <telerik:RadTab Text="[%Grafy%]" />
        <telerik:RadTab Text="[%Odpovědi%]" />
            </Tabs>
        </telerik:RadTabStrip>
        <asp:Repeater ID="R_odpovedi" runat="server">
            <ItemTemplate>
        <%# Eval("otazka_text") %>
        <telerik:RadHtmlChart ID="PieChart1" runat="server" />
            </ItemTemplate>
        </asp:Repeater>
        <ks:TRadGrid ID="TRG_sezZamVysledky" runat="server" OnNeedDataSource="TRG_sezZamVysledky_NeedDataSource" />
    </form>
</body>
</html>
