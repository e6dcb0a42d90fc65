public partial class Zamestnanec_PomuckyVelikosti
{
    protected global::AlriDor.WebControls.TDropDown TDropDown;

    protected global::System.Web.UI.WebControls.Label Label_locked;

    protected global::AlriDor.WebControls.TRadGrid TRadGrid_pomucky_narok;

    protected global::AlriDor.WebControls.TRadButton TRB_potvrzeniVelikosti;

    protected global::System.Web.UI.WebControls.ObjectDataSource ZdrojDatPomuckyNarok;
}
