using System.Collections.Generic;
using System.Data;
using AlriDor.Extensions;

namespace AlriDor.Data
{
    public static class DataReaderExtensions
    {
        /// <summary>
        /// Řádky readeru jako seznam objektů T (sloupce na členy podle názvu); s prava jen řádky
        /// pracovníků, ke kterým má uživatel řádková práva (sloupec os_cislo).
        /// </summary>
        public static List<T> ToList<T>(this IDataReader reader, bool prava = false)
        {
            DataTable table = new DataTable();
            table.Load(reader);
            if (prava)
            {
                table = table.RadkovePrava();
            }
            return table.ToList<T>();
        }
    }
}
