/*
 * Holds a single TypDokumentu string, which stays null unless a caller sets it.
 */
namespace AlriDor.Pozadavky
{
    public class DokumentPar
    {
        public string TypDokumentu { get; set; }
    }
}
