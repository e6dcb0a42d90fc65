public partial class ZakSpec_SpravaKaret
{
    protected global::AlriDor.WebControls.TRadGrid TRadGrid_karty;

    protected global::Telerik.Web.UI.RadWindow RW_NahratKartu;

    protected global::System.Web.UI.WebControls.Label Label_zam;

    protected global::Telerik.Web.UI.RadTextBox TB_Karta;

    protected global::Telerik.Web.UI.RadWindow RW_HromadnyImport;

    protected global::Telerik.Web.UI.RadAsyncUpload RAU_Import;
}
