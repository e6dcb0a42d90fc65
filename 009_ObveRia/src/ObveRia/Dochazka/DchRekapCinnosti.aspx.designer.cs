namespace ObveRia.Dochazka
{
    public partial class DochRekapCinnosti
    {
        protected global::Telerik.Web.UI.RadAjaxManagerProxy ajax_manager;
        protected global::AlriDor.WebControlsAlone.ObdobiText obdobi;
        protected global::AlriDor.WebControls.TLinkButton Button1;
        protected global::AlriDor.WebControls.TRadGrid RadGrid1;
        protected global::System.Web.UI.WebControls.ObjectDataSource dsSestava;
    }
}
