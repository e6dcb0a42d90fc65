/*
 * Treats two MzdovePolozky as equal when os_cislo, cislo_pom, kod and datum all match, so LINQ set
 * operations such as Union or Distinct drop such duplicates.
 */
using System.Collections.Generic;
using System.Web;

namespace AlriDor.Sestavy
{
    class MzdovePolozkyUnionComparer : IEqualityComparer<MzdovePolozky>
    {
        public bool Equals(MzdovePolozky x, MzdovePolozky y)
        {
            if (ReferenceEquals(x, y))
                return true;
            if (x == null || y == null)
                return false;
            if(x.os_cislo == y.os_cislo && x.cislo_pom == y.cislo_pom &&
                x.kod == y.kod && x.datum == y.datum)
                return true;
            return false;
        }

        public int GetHashCode(MzdovePolozky x)
        {
            if (x == null)
                return 0;
            // Joins the same four fields into one string. Two items whose datum differ only in
            // time of day get the same hash, but Equals still tells them apart.
            return (x.os_cislo + "_" + x.cislo_pom + "_" + (x.kod?.ToString() ?? "null") + "_" + x.datum?.ToShortDateString()).GetHashCode();
        }
    }
}
