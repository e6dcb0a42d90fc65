namespace ObveRia.Controls
{
    public partial class CestovniPrikaz
    {
        protected global::System.Web.UI.WebControls.DetailsView DV_prikaz;
    }
}
