namespace ObveRia.Controls
{
    public partial class LekProhlRezervace
    {
        protected global::Telerik.Web.UI.RadCodeBlock RadCodeBlock2;
        protected global::Telerik.Web.UI.RadAjaxManagerProxy RadAjaxManagerProxy1;
        protected global::AlriDor.WebControls.TRadGrid TRadGridNabidkaTerminu;
        protected global::System.Web.UI.WebControls.Label Label_Error;
        protected global::System.Web.UI.WebControls.HiddenField RadWindow1Field;
        protected global::Telerik.Web.UI.RadWindow RadWindow1;
        protected global::AlriDor.WebControls.TRadGrid TRadGridPrihlaseni;
        protected global::Telerik.Web.UI.RadScriptBlock RadScript;
    }
}
