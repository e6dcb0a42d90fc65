/*
 * Supplies CisBaseDb with the query that reads vyznam from cis_rizik by cislo.
 */
namespace AlriDor.Ciselniky
{
    public class CisRizik : CisBaseDb
    {
        public override string SelectNazev
        {
            get { return "select vyznam from cis_rizik where cislo = @cislo"; }
        }
    }
}
