<%@ Control Language="C#" AutoEventWireup="true" Inherits="ObveRia.Dochazka.UC_SumVacations" %>
<ks:TRadGrid ID="TRG_SumVac" runat="server" OnNeedDataSource="TRG_SumVac_NeedDataSource" OnItemDataBound="TRG_SumVac_ItemDataBound" />
<telerik:RadWindow ID="RW_Sumar" runat="server" />
