namespace ObveRia.ZakSpec.OdmenyJalritor
{
    public partial class ImportyPT
    {
        protected global::Telerik.Web.UI.RadAjaxManagerProxy RadAjaxManagerProxy1;

        protected global::Telerik.Web.UI.RadPersistenceManagerProxy RPMP;

        protected global::System.Web.UI.WebControls.Label Label1;

        protected global::AlriDor.WebControls.TRadGrid TRadGrid_sestava;
    }
}
