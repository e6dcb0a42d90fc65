namespace ObveRia.ZakSpec.OdmenyJalritor
{
    public partial class SestavaSouhrnPT
    {
        protected global::Telerik.Web.UI.RadScriptBlock script;

        protected global::Telerik.Web.UI.RadAjaxManagerProxy RadAjaxManagerProxy1;

        protected global::System.Web.UI.WebControls.Label Label1;

        protected global::AlriDor.WebControls.TRadGrid TRG_odmeny;
    }
}
