/*
 * Holds one row of text and nullable int fields; the int? fields stay null when unset rather than
 * reading as zero.
 */
namespace AlriDor.Premie
{
    public struct RadekStred
    {
        public string str;              //cislo
        public string nazev;            // nazev;
        public int? cis_divize;         // cis_divize
        public string naz_divize;       // naz_divize
        public int? skup_str;           // skup_str
        public string skup_nazev;       // skup_nazev
        public int? pobocka;            // pobocka
        public string pob_nazev;        // pob_nazev   
    }
}
