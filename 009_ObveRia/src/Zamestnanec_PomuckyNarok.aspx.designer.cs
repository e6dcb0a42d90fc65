public partial class Zamestnanec_PomuckyNarokZam
{
    protected global::AlriDor.WebControls.TRadGrid TRadGrid_pomucky_narok;

    protected global::AlriDor.WebControls.TRadGrid TRG_Vydane;
}
