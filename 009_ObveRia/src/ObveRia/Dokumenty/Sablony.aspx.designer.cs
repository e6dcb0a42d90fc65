namespace ObveRia.Dokumenty
{
    public partial class Sablony
    {
        protected global::Telerik.Web.UI.RadAjaxManagerProxy RAMP_sablony;

        protected global::Telerik.Web.UI.RadScriptBlock Pril_RSB;

        protected global::AlriDor.WebControls.TRadGrid TRG_Sablony;

        protected global::Telerik.Web.UI.RadWindow RW_upload;

        protected global::Telerik.Web.UI.RadAsyncUpload RAU;

        protected global::AlriDor.WebControls.TRadButton TRB_uloz;
    }
}
