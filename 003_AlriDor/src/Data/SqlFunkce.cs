namespace AlriDor.Data
{
    /// <summary>
    /// Funkce SQL pro skládání příkazů v dialektu připojené databáze.
    /// </summary>
    public static class SqlFunkce
    {
        /// <summary>Převod výrazu na typ.</summary>
        public static string Convert(string vyraz, string typ)
        {
            return "CAST(" + vyraz + " AS " + typ + ")";
        }

        /// <summary>Výraz bez mezer na začátku a konci.</summary>
        public static string Trim(string vyraz)
        {
            return "LTRIM(RTRIM(" + vyraz + "))";
        }

        /// <summary>Prvních delka znaků výrazu.</summary>
        public static string Left(string vyraz, int delka)
        {
            return (DbPlatforma.GetPlatformaString() == "OracleClient" ? "SUBSTR(" : "SUBSTRING(") + vyraz + ", 1, " + delka + ")";
        }
    }
}
