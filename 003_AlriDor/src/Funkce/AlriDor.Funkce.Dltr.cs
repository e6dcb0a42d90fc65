/*
 * Supplies the current processing period as the first day of a month. Get looks up the company of
 * the employee in Globals.OsCisloAktUser and returns that company's period through ViceIco. Both
 * private methods carry Obsolete with error set to true, so calling them from non-obsolete code
 * fails to compile.
 */
using System;
using System.Data;
using AlriDor.Data;

using UglyToad.PdfPig;

namespace AlriDor.Funkce
{
    public class Akt_obdobi
    {
        /// <summary>Vrátí nejnižší neuzavřené období(měsíc) ze všech podniků!</summary>
        [Obsolete("XY 29.1.2015 Vrací špatné období ve víceičo s ukončenými podniky!", true)]
        private static DateTime SpolecneObdobi()
        {
           // Defaults give 1 January 1900 when no row has vyplaty = 0; ORDER BY rok, mesic makes
           // the single row read the earliest open month.
           int li_rok = 1900;
           int li_mesic = 1;
           using (IDataReader dr = SqlPrikaz.ExecuteReader(@"SELECT mesic, rok 
                                                               FROM mesice 
                                                              WHERE vyplaty = 0 
                                                              ORDER BY rok,mesic"))
           {
              if (dr.Read())
              {
                 li_mesic = Convert.ToInt32(dr["mesic"]);
                 li_rok = Convert.ToInt32(dr["rok"]);
              }
              dr.Close();
           }

            return new DateTime(li_rok, li_mesic, 1);
        }

        [Obsolete("XY 29.1.2015 Již se nepoužívá",true)]
        private static DateTime ObdobiPodnikuUzivatele()
        {
            DateTime ldt_out = new DateTime();
            int li_id_podniku = AlriDor.Obecne.ViceIco.GetIdPodnikuZamestnance(Globals.OsCisloAktUser);
            // A company id of zero or less falls back to the earliest open month across all rows
            // of mesice.
            if (li_id_podniku > 0)
                ldt_out = AlriDor.Obecne.ViceIco.ObdobiPodniku(li_id_podniku);
            else
                ldt_out = SpolecneObdobi();

            return ldt_out;
        }
        public static DateTime Get()
        {
            return AlriDor.Obecne.ViceIco.ObdobiPodniku(AlriDor.Obecne.ViceIco.GetIdPodnikuZamestnance(Globals.OsCisloAktUser));
        }

    }
}
