public partial class Zamestnanec_DokumentyPrijate
{
    protected global::AlriDor.WebControls.TRadGrid RadGrid2;

    protected global::Telerik.Web.UI.RadWindow RW_Dokument;

    protected global::ObveRia.Dokumenty.PdfViewer PV_viewer;
}
