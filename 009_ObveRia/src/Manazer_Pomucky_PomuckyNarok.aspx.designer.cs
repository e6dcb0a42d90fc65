public partial class Manazer_Pomucky_PomuckyNarok
{
    protected global::AlriDor.WebControls.TRadGrid TRadGridNarok;
}
