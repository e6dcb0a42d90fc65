public partial class Dotazniky_AnketaZobrazeni
{
    protected global::System.Web.UI.WebControls.HiddenField HF_opened1;

    protected global::Telerik.Web.UI.RadWindow RW_anketa;

    protected global::System.Web.UI.WebControls.Label L_nadpis;

    protected global::System.Web.UI.WebControls.Repeater R_otazky;

    protected global::System.Web.UI.WebControls.Button B_odeslat;
}
