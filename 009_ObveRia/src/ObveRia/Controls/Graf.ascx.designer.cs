namespace ObveRia.Controls
{
    public partial class Graf
    {
        protected global::Telerik.Web.UI.RadAjaxManagerProxy RAMP_uc_sa;
        protected global::Telerik.Web.UI.RadCodeBlock RadScriptBlock1;
        protected global::System.Web.UI.HtmlControls.HtmlGenericControl GrafWrapper;
        protected global::System.Web.UI.HtmlControls.HtmlTable GrafCommandTable;
        protected global::System.Web.UI.WebControls.DropDownList DDL_TypGrafu;
        protected global::System.Web.UI.WebControls.DropDownList DDL_OsaX;
        protected global::System.Web.UI.WebControls.DropDownList DDL_OsaY;
    }
}
