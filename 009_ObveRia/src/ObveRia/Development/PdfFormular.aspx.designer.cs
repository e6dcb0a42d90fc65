namespace ObveRia.Development
{
    public partial class PdfFormular
    {
        protected global::Telerik.Web.UI.RadAsyncUpload RAU_soubor;
        protected global::System.Web.UI.WebControls.Button SaveButton;
        protected global::System.Web.UI.WebControls.Label seznamPoli;
    }
}
