<%@ Page Language="C#" AutoEventWireup="true" Inherits="Dochazka_d2a" %>
<!DOCTYPE html>
<html>
<head runat="server"><title></title></head>
<body>
    <form id="form1" runat="server">
        <asp:Panel ID="pan_podnik" runat="server">
            <telerik:RadComboBox ID="rcb_vyb_podniku" runat="server" OnDataBound="rcb_vyb_podniku_DataBound" />
        </asp:Panel>
        <asp:DetailsView ID="dv_parametry" runat="server">
            <Fields>
                <asp:TemplateField>
                    <ItemTemplate>
                        <telerik:RadButton ID="edit_button" runat="server" CommandName="Edit" />
                    </ItemTemplate>
                </asp:TemplateField>
            </Fields>
        </asp:DetailsView>
    </form>
</body>
</html>
