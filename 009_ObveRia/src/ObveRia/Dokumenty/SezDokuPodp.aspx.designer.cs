namespace ObveRia.Dokumenty
{
    public partial class SezDokuPodp
    {
        protected DokumentyKPodpisu UC_DKP;
    }
}
