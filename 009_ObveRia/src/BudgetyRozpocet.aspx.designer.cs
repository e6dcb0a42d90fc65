public partial class Manazer_BudgetyRozpocet
{
    protected global::AlriDor.WebControls.TRadGrid TRG_Zam;
}
