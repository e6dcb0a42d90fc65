namespace ObveRia.Dokumenty
{
    public partial class SezDokuHromadny
    {
        protected DokumentyKPodpisu UC_DKP;
    }
}
