namespace ObveRia.ZakSpec
{
    public partial class ImportShoppy
    {
        protected global::AlriDor.WebControls.TRadDatePicker dat_od;

        protected global::AlriDor.WebControls.TRadDatePicker dat_do;

        protected global::Telerik.Web.UI.RadCheckBoxList check_box_list;

        protected global::AlriDor.WebControls.TRadButton vytvorit;
    }
}
