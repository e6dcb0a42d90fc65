namespace ObveRia.Dochazka
{
    public partial class DchUkolyKody
    {
        protected global::Telerik.Web.UI.RadCodeBlock code_block;
        protected global::System.Web.UI.WebControls.MultiView mv;
        protected global::System.Web.UI.WebControls.View v_CisPolozek;
        protected global::AlriDor.WebControls.TRadGrid tgv_CisPolozek;
        protected global::System.Web.UI.WebControls.View v_projekty;
        protected global::AlriDor.WebControls.TRadGrid tgv_projekty;
        protected global::System.Web.UI.WebControls.View v_ukoly;
        protected global::AlriDor.WebControls.TRadGrid tgv_ukoly;
    }
}
