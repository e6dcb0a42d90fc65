namespace AlriDor.Ciselniky
{
    /// <summary>
    /// Číselník: název položky podle jejího čísla (kódu).
    /// </summary>
    public abstract class CisBase
    {
        /// <summary>
        /// Název položky; prázdný text, když položka není.
        /// </summary>
        public abstract string Nazev(string cislo);

        /// <summary>
        /// Číslo a název položky ve tvaru "číslo - název"; bez názvu jen číslo.
        /// </summary>
        public virtual string CelyNazev(string cislo)
        {
            string nazev = Nazev(cislo);
            return string.IsNullOrEmpty(nazev) ? cislo : cislo + " - " + nazev;
        }
    }
}
