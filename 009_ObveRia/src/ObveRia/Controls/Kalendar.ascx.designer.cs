namespace ObveRia.Controls
{
    public partial class KalendarControl
    {
        protected global::System.Web.UI.WebControls.HiddenField HF_svatky;

        protected global::System.Web.UI.WebControls.HiddenField HF_kalendareCheckedState;

        protected global::System.Web.UI.WebControls.HiddenField HF_pozadavkyCheckedState;

        protected global::System.Web.UI.WebControls.HiddenField HF_stavyPoz;

        protected global::System.Web.UI.WebControls.HiddenField HF_sel_date;

        protected global::Telerik.Web.UI.RadTabStrip RadTabStrip1;

        protected global::Telerik.Web.UI.RadMultiPage RadMultiPage1;

        protected global::Telerik.Web.UI.RadPageView RPV_Sheduler;

        protected global::Telerik.Web.UI.RadPageView RPV_Grid;

        protected global::AlriDor.WebControls.TRadCalendar RC_obdobi;

        protected global::Telerik.Web.UI.RadPanelBar RPB_typy_kal;

        protected global::System.Web.UI.WebControls.Repeater R_kal;

        protected global::System.Web.UI.WebControls.Repeater R_poz;

        protected global::Telerik.Web.UI.RadSchedulerContextMenu RSCM_TimeSlotMenu;

        protected global::Telerik.Web.UI.RadSchedulerContextMenu RSCM_AppointmentMenu;

        protected global::AlriDor.WebControls.TRadGrid TRG_kalendar;

        protected global::System.Web.UI.WebControls.Panel P_export;

        protected global::System.Web.UI.WebControls.CheckBox checkExportMailks;

        protected global::System.Web.UI.WebControls.CheckBox checkExportICS;

        protected global::AlriDor.WebControls.TRadComboBox TRCB_export_delka_obdobi;

        protected global::Telerik.Web.UI.RadClientExportManager RCEM_manager;

        protected global::ObveRia.Dochazka.UC_SumVacations S_Sumar;
    }
}
