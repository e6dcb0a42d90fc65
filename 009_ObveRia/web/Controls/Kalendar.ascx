<%@ Control Language="C#" AutoEventWireup="true" Inherits="ObveRia.Controls.KalendarControl" %>
<%@ Register TagPrefix="uc" TagName="UC_SumVacations" Src="~/Dochazka/UC_SumVacations.ascx" %>
<asp:HiddenField ID="HF_svatky" runat="server" />
<asp:HiddenField ID="HF_kalendareCheckedState" runat="server" />
<asp:HiddenField ID="HF_pozadavkyCheckedState" runat="server" />
<asp:HiddenField ID="HF_stavyPoz" runat="server" />
<asp:HiddenField ID="HF_sel_date" runat="server" />
<telerik:RadTabStrip ID="RadTabStrip1" runat="server" />
<telerik:RadMultiPage ID="RadMultiPage1" runat="server" />
<telerik:RadPageView ID="RPV_Sheduler" runat="server" />
<telerik:RadPageView ID="RPV_Grid" runat="server" />
<ks:TRadCalendar ID="RC_obdobi" runat="server" />
<telerik:RadPanelBar ID="RPB_typy_kal" runat="server" />
<asp:Repeater ID="R_kal" runat="server" />
<asp:Repeater ID="R_poz" runat="server" />
<telerik:RadSchedulerContextMenu ID="RSCM_TimeSlotMenu" runat="server" />
<telerik:RadSchedulerContextMenu ID="RSCM_AppointmentMenu" runat="server" />
<ks:TRadGrid ID="TRG_kalendar" runat="server" OnExportCellFormatting="TRG_kalendar_ExportCellFormatting" OnHTMLExporting="TRG_kalendar_HTMLExporting" OnInfrastructureExporting="TRG_kalendar_InfrastructureExporting" OnGridExporting="TRG_kalendar_GridExporting" OnItemDataBound="TRG_kalendar_ItemDataBound" />
<asp:Panel ID="P_export" runat="server" />
<asp:CheckBox ID="checkExportMailks" runat="server" OnCheckedChanged="checkExportMailks_CheckedChanged" />
<asp:CheckBox ID="checkExportICS" runat="server" />
<ks:TRadComboBox ID="TRCB_export_delka_obdobi" runat="server" />
<telerik:RadClientExportManager ID="RCEM_manager" runat="server" />
<uc:UC_SumVacations ID="S_Sumar" runat="server" />
<telerik:RadScheduler ID="RadScheduler1" runat="server" OnResourcesPopulating="RadScheduler1_ResourcesPopulating" OnDataBound="RadScheduler1_DataBound" />
<ks:TRadButton ID="TRB_export" runat="server" OnCommand="TRB_export_OnCommand" />
