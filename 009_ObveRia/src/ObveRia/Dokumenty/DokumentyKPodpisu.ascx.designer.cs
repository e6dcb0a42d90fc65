namespace ObveRia.Dokumenty
{
    public partial class DokumentyKPodpisu
    {
        protected global::AlriDor.WebControls.TRadGrid TRG_dokumenty;
    }
}
