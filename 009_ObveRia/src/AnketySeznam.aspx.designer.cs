public partial class Dotazniky_AnketySeznam
{
    protected global::Dotazniky_AnketaList AnketaList;

    protected global::Dotazniky_AnketaZobrazeni AnketaZobrazeni;

    protected global::System.Web.UI.WebControls.HiddenField HF_opened;

    protected global::System.Web.UI.WebControls.HiddenField HF_idAnkety;

    protected global::Telerik.Web.UI.RadWindow Editor1;

    protected global::System.Web.UI.WebControls.Repeater R_odpovedi;

    protected global::AlriDor.WebControls.TRadGrid TRG_sezZamVysledky;

    protected global::Telerik.Web.UI.RadTabStrip RTS_odpovediVyhodnoceni;
}
