<%@ Control Language="C#" AutoEventWireup="true" Inherits="ObveRia.Controls.ZadostOpujcvuz" %>
<telerik:RadScriptBlock ID="pujcvuz_rsb" runat="server" />
<asp:ObjectDataSource ID="ObjectDataSource1" runat="server" OnInserted="ObjectDataSource1_Inserted">
    <SelectParameters>
        <asp:Parameter Name="id_pozadavku" />
    </SelectParameters>
    <InsertParameters>
        <asp:Parameter Name="adresat" />
        <asp:Parameter Name="novy_stav" />
        <asp:Parameter Name="duvod" />
    </InsertParameters>
</asp:ObjectDataSource>
<asp:FormView ID="FormView1" runat="server" OnItemInserted="FormView1_ItemInserted" OnItemUpdated="FormView1_ItemUpdated" OnDataBound="FormView1_DataBound" />
<asp:CustomValidator ID="Validator" runat="server" OnServerValidate="Validator_ServerValidate" />
