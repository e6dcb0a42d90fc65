/*
 * Supplies the name query for a code list backed by cis_kl_po_zam, matching kod against @cislo.
 */
namespace AlriDor.Ciselniky
{
    public class CisPostaveniVZam : CisBaseDb
    {
        public override string SelectNazev
        {
            get { return "select nazev from cis_kl_po_zam where kod = @cislo"; }
        }
    }
}
