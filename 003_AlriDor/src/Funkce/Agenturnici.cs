/*
 * Returns the nazev of the osoby row whose id_osoby equals aIdAgentury, passing an empty string as
 * the fallback.
 */
using AlriDor.Data;
using AlriDor.Obecne;

namespace AlriDor.Funkce
{
    [Author("AB", "2015-10-21")]
    public class Agenturnici
    {
        public static string GetAgentura(int aIdAgentury)
        {
            string sql = "SELECT nazev FROM osoby WHERE id_osoby = " + aIdAgentury.ToString();
            return SqlPrikaz.ExecuteScalarString(sql, "", true);
        }
    }
}
