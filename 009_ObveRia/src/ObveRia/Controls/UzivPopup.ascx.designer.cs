namespace ObveRia.Controls
{
    public partial class UzivPopup
    {
        protected global::Telerik.Web.UI.RadCodeBlock RadScriptBlock1;
        protected global::Telerik.Web.UI.RadAjaxManagerProxy RadAjaxManagerProxy1;
        protected global::System.Web.UI.WebControls.Image Thumbnail;
        protected global::AlriDor.WebControls.TRadButton TRB_EditFoto;
        protected global::System.Web.UI.HtmlControls.HtmlGenericControl fotoPanel;
        protected global::Telerik.Web.UI.RadAsyncUpload telerikUpl;
        protected global::AlriDor.WebControls.TSaveButton TRB_foto_save;
        protected global::AlriDor.WebControls.TRadButton rb_cancel;
        protected global::AlriDor.WebControlsAlone.TitledPanel uziv_nastaveni;
        protected global::AlriDor.WebControlsAlone.TitledPanel tp_dochazka;
        protected global::AlriDor.WebControls.TRadButton rb_zmena_hesla;
        protected global::AlriDor.WebControls.TDataList dl_role;
        protected global::System.Web.UI.HtmlControls.HtmlGenericControl uzivProfil;
        protected global::AlriDor.WebControls.TRadGrid TRadGrid_uziv_ucty;
        protected global::AlriDor.WebControls.TRadButton Zvolit;
        protected global::AlriDor.WebControls.TRadButton Nastavit;
        protected global::AlriDor.WebControls.TRadButton Zrusit;
        protected global::System.Web.UI.WebControls.Label FailureLabel2;
        protected global::System.Web.UI.WebControls.ObjectDataSource RadSiteMapDataSource1;
        protected global::System.Web.UI.WebControls.ObjectDataSource ZdrojDatUzivUcty;
    }
}
