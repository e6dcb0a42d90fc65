/*
 * Holds the fields picked from one employment list item together with the item itself, all
 * read-only after construction. Each generic parameter lets the caller keep the item's own field
 * types.
 */
namespace AlriDor
{
    /// <summary>
    /// Údaje pracovního poměru vybrané z položky seznamu (JubileaExtensions.GetHlavniPomer) spolu s položkou samotnou
    /// </summary>
    internal class ip<TCisloPom, TDatumNastupu, TDatumUkonc, TDruhPom, TVychoziPomer, T>
    {
        /// <summary>
        /// Stores each argument as given, with no checks, so nulls are kept.
        /// </summary>
        public ip(TCisloPom cislo_pom, TDatumNastupu datum_nastupu, TDatumUkonc datum_ukonc, TDruhPom druh_pom, TVychoziPomer vychozi_pomer, T item)
        {
            this.cislo_pom = cislo_pom;
            this.datum_nastupu = datum_nastupu;
            this.datum_ukonc = datum_ukonc;
            this.druh_pom = druh_pom;
            this.vychozi_pomer = vychozi_pomer;
            this.item = item;
        }

        public TCisloPom cislo_pom { get; private set; }
        public TDatumNastupu datum_nastupu { get; private set; }
        public TDatumUkonc datum_ukonc { get; private set; }
        public TDruhPom druh_pom { get; private set; }
        public TVychoziPomer vychozi_pomer { get; private set; }
        public T item { get; private set; }
    }
}
