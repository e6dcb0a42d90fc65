using System;
using System.Data;
using AlriDor.Data;
using AlriDor.Exceptions;
using AlriDor.Funkce;

namespace AlriDor
{
    /// <summary>
    /// Parametry portálu (tabulka prtl_parametry, název a hodnota). Přečtené hodnoty se drží ve
    /// statických proměnných s předponou getCachePrefix(); ParametrUloz je obnoví.
    /// </summary>
    public class Parametry
    {
        /// <summary>
        /// Předpona klíčů vyrovnávací paměti parametrů dané databáze.
        /// </summary>
        public static string getCachePrefix()
        {
            return "prtl_parametry_" + Globals.DBName + "_";
        }

        // Hodnota parametru, null když není definován.
        private static string _cti(string nazev)
        {
            string klic = getCachePrefix() + nazev;
            object hodnota = Globals.GetStaticVar(klic);
            if (hodnota == null)
            {
                ParametryPrikazu par = new ParametryPrikazu() { { "nazev", nazev, DbType.String } };
                using (IDataReader r = SqlPrikaz.ExecuteReader("SELECT hodnota FROM prtl_parametry WHERE nazev = @nazev", ref par))
                {
                    hodnota = r.Read() ? (r.IsDBNull(0) ? "" : Convert.ToString(r.GetValue(0))) : (object)DBNull.Value;
                }
                Globals.SetStaticVar(klic, hodnota);
            }
            return hodnota == DBNull.Value ? null : (string)hodnota;
        }

        /// <summary>
        /// Zda je parametr v tabulce definován.
        /// </summary>
        public static bool JeDefinovan(string nazev)
        {
            return _cti(nazev) != null;
        }

        /// <summary>
        /// Hodnota parametru; prázdný text, když není definován.
        /// </summary>
        public static string ParametrCti(string nazev)
        {
            return ParametrCti(nazev, "");
        }

        /// <summary>
        /// Hodnota parametru; vychozi, když není definován.
        /// </summary>
        public static string ParametrCti(string nazev, string vychozi)
        {
            return _cti(nazev) ?? vychozi;
        }

        /// <summary>
        /// Hodnota parametru převedená na T; výchozí hodnota T, když není definován nebo je prázdný.
        /// </summary>
        public static T ParametrCti<T>(string nazev)
        {
            string hodnota = _cti(nazev);
            return string.IsNullOrEmpty(hodnota) ? default(T) : _preved<T>(nazev, hodnota);
        }

        /// <summary>
        /// Hodnota parametru převedená na T; chybějící nebo prázdný parametr je chyba.
        /// </summary>
        public static T PovinnyParametrCti<T>(string nazev)
        {
            string hodnota = _cti(nazev);
            if (string.IsNullOrEmpty(hodnota))
                throw new NoticeException("Není nastaven povinný parametr " + nazev + ".");
            return _preved<T>(nazev, hodnota);
        }

        private static T _preved<T>(string nazev, string hodnota)
        {
            Type typ = Nullable.GetUnderlyingType(typeof(T)) ?? typeof(T);
            try
            {
                return (T)Convert.ChangeType(hodnota.Trim(), typ, System.Globalization.CultureInfo.InvariantCulture);
            }
            catch (FormatException ex)
            {
                throw new NoticeException("Parametr " + nazev + " nemá platnou hodnotu: " + hodnota, ex);
            }
        }

        /// <summary>
        /// Uloží hodnotu parametru (založí jej, když není).
        /// </summary>
        public static void ParametrUloz(string nazev, string hodnota, string popis = null)
        {
            ParametryPrikazu par = new ParametryPrikazu() { { "nazev", nazev, DbType.String }, { "hodnota", hodnota, DbType.String } };
            if (SqlPrikaz.ExecuteNonQuery("UPDATE prtl_parametry SET hodnota = @hodnota WHERE nazev = @nazev", ref par) == 0)
            {
                par = new ParametryPrikazu() { { "nazev", nazev, DbType.String }, { "hodnota", hodnota, DbType.String } };
                SqlPrikaz.ExecuteNonQuery("INSERT INTO prtl_parametry (nazev, hodnota) VALUES (@nazev, @hodnota)", ref par);
            }
            Globals.RemoveStaticVar(getCachePrefix() + nazev);
        }
    }
}
