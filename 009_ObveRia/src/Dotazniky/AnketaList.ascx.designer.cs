public partial class Dotazniky_AnketaList
{
    protected global::System.Web.UI.WebControls.Repeater R_ankety;
}
