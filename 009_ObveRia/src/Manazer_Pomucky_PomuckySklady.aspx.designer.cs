public partial class Manazer_Pomucky_PomuckySklady
{
    protected global::AlriDor.WebControls.TRadGrid TRadGridSklady;
}
