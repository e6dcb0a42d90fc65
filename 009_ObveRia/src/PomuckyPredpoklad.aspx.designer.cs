public partial class Manazer_Pomucky_PomuckyPredpoklad
{
    protected global::Telerik.Web.UI.RadMultiSelect RMS_Sklady;

    protected global::AlriDor.WebControls.StrSkupDiv str_skup_div;

    protected global::AlriDor.WebControls.TRadGrid TRadGridVydej;
}
