/*
 * Reads occupation names from katalog_povolani, which keeps several catalogue versions side by
 * side. Every lookup picks the version string from a date: a year before 2018 selects "2011" and
 * any later year selects "2018". The parameterless forms use today's date. When a lookup finds
 * nothing and the chosen version has no rows at all, a NoticeException with a localised message is
 * thrown instead of returning empty data.
 */
using System;
using System.Data;
using System.Linq;
using AlriDor.Data;
using AlriDor.Exceptions;
using AlriDor.Obecne;

namespace AlriDor.Ciselniky
{
    /// <summary>
    /// Povolání dle MPSV ČR
    /// </summary>
    /// <remarks></remarks>
    public class CisPovolani : CisBase
    {
        /// <summary>
        /// Overrides the base lookup to use the catalogue version valid today.
        /// </summary>
        public override string Nazev(string cislo)
        {
            return Nazev(cislo, DateTime.Now.Date);
        }

        /// <summary>
        /// Celý Nazev dle MPSV
        /// </summary>
        /// <param name="cislo">cislo</param>
        /// <param name="datum">dle verze dle datum</param>
        /// <returns>Celý nazev - cislo - nazev</returns>
        /// <remarks></remarks>
        public string CelyNazev(string cislo, DateTime datum)
        {
            // Starts from the bare code, so an empty name yields only the code, and a found name
            // gives, for example, "1234 - Name".
            string nazev = cislo;
            string db_nazev = Nazev(cislo, datum);
            if (db_nazev == null)
                return nazev;
            if (db_nazev.Length > 0)
                nazev = nazev + " - " + db_nazev;
            return nazev;
        }

        /// <summary>
        /// Nazev dle MPSV
        /// </summary>
        /// <param name="cislo">Cislo</param>
        /// <param name="datum">dle verze dle datum</param>
        /// <returns>Nazev</returns>
        /// <remarks></remarks>
        public string Nazev(string cislo, DateTime datum)
        {
            string str = @"SELECT nazev FROM katalog_povolani WHERE kod = @kod AND verze = @verze";

            // Example: a datum in 2017 selects version "2011", and a datum in 2019 selects "2018".
            ParametryPrikazu pm = new ParametryPrikazu
            {
                new VelmeZo("kod",cislo,DbType.String),
                new VelmeZo("verze",datum.Year<2018?"2011":"2018",DbType.String)
            };

            string nazev = SqlPrikaz.ExecuteScalar<string>(str, "",ref pm).Trim();
            // The COUNT query reuses pm for @verze and runs only when the name is empty. It tells
            // an unknown code, which returns empty, apart from an unfilled catalogue version,
            // which throws.
            if (string.IsNullOrEmpty(nazev) && SqlPrikaz.ExecuteScalar<int>(@"SELECT COUNT(*) FROM katalog_povolani WHERE verze = @verze", ref pm) == 0)
                throw new NoticeException(ReadGlobalResource.ZmenaTextu("[%Pravděpodobně nejsou naplněny číselníky „Povolání dle MPSV ČR“ a „Katalog prací dle MPSV ČR“. Číselníky naplníte v aplikaci PeltaTix (Pis/Popisy pracovních míst/Číselníky) v každém z číselníků tlačítkem „Naplnit data pro KS portál“.%]"));
            return nazev;
        }

        /// <summary>
        /// Kod a nazev z katalog_povolani
        /// </summary>
        /// <returns></returns>
        public static DataTable Ciselnik()
        {
            return Ciselnik(DateTime.Now.Date);
        }
        /// <summary>
        /// Kod a nazev z katalog_povolani
        /// </summary>
        /// <returns></returns>
        public static DataTable Ciselnik(DateTime datumVerze)
        {
            string strSQL = @"SELECT kod, nazev FROM katalog_povolani WHERE verze = @verze ORDER BY kod";

            ParametryPrikazu pm = new ParametryPrikazu
            {
                new VelmeZo("verze",datumVerze.Year<2018?"2011":"2018",DbType.String)
            };


            DataTable dt = SqlPrikaz.ExecuteCommand(strSQL, true, ref pm);

            // An empty table means the chosen version holds no rows at all, and this is reported
            // rather than returned.
            if (dt.Rows.Count == 0)
                throw new NoticeException(ReadGlobalResource.ZmenaTextu("[%Pravděpodobně nejsou naplněny číselníky „Povolání dle MPSV ČR“ a „Katalog prací dle MPSV ČR“. Číselníky naplníte v aplikaci PeltaTix (Pis/Popisy pracovních míst/Číselníky) v každém z číselníků tlačítkem „Naplnit data pro KS portál“.%]"));

            // Each row becomes hodnota = kod and text = "kod - nazev", so kod "1234" with nazev
            // "Name" gives the text "1234 - Name".
            return dt.AsEnumerable().Select(
                radek => new { hodnota = GetNullOrData.GetString(radek["kod"],true), text = GetNullOrData.GetString(radek["kod"],true) + " - " + GetNullOrData.GetString(radek["nazev"], true) })
                .ToDataTable();
        }
    }
}
