namespace ObveRia.Dokumenty
{
    public partial class PdfViewer
    {
        protected global::System.Web.UI.WebControls.Panel P_PdfViewer;

        protected global::System.Web.UI.WebControls.HiddenField HF_pdfcontext;

        protected global::System.Web.UI.WebControls.HiddenField HF_pdfalign;

        protected global::System.Web.UI.WebControls.HiddenField HF_autoAppend;

        protected global::System.Web.UI.WebControls.Label L_lokalizace;

        protected global::Telerik.Web.UI.RadScriptBlock RSB_mt2;
    }
}
