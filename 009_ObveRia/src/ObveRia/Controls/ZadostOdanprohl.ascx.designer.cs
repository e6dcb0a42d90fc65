namespace ObveRia.Controls
{
    public partial class ZadostOdanprohl
    {
        protected global::System.Web.UI.WebControls.PlaceHolder ph_subctrl;

        protected global::System.Web.UI.WebControls.CustomValidator val_podepsano;
    }
}
