namespace ObveRia.Dochazka
{
    public partial class d4
    {
        protected global::AlriDor.WebControls.TImageButton TIB_obdobi_prev;
        protected global::AlriDor.WebControls.TRadMonthYearPicker NabidkaObdobi;
        protected global::AlriDor.WebControls.TImageButton TIB_obdobi_next;
        protected global::System.Web.UI.WebControls.Label lab_ulozit2;
        protected global::System.Web.UI.WebControls.Label lab_zrusit2;
        protected global::System.Web.UI.WebControls.Label lab_k_propl;
        protected global::System.Web.UI.WebControls.Label lab_ulozit;
        protected global::System.Web.UI.WebControls.Label lab_zavrit;
        protected global::System.Web.UI.WebControls.Label lab_akt;
        protected global::System.Web.UI.WebControls.Label lab_zmena_stavu;
        protected global::System.Web.UI.WebControls.Label lab_prescas;
        protected global::System.Web.UI.WebControls.Label lab_celkem;
        protected global::System.Web.UI.WebControls.Label Label2;
        protected global::System.Web.UI.WebControls.Label lab_k_proplac;
        protected global::System.Web.UI.WebControls.Label Label1;
    }
}
