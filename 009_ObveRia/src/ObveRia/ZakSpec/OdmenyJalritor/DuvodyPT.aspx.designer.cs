namespace ObveRia.ZakSpec.OdmenyJalritor
{
    public partial class DuvodyPT
    {
        protected global::System.Web.UI.WebControls.Label Label1;

        protected global::Telerik.Web.UI.RadFormDecorator QsfFromDecorator;

        protected global::AlriDor.WebControls.TRadGrid grid_duvody;

        protected global::System.Web.UI.WebControls.ObjectDataSource ds_duvody;

        protected global::System.Web.UI.WebControls.ObjectDataSource ds_sablony;
    }
}
