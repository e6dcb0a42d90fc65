/*
 * Reads named parameter values that depend on a validity date and, when several companies are in
 * use, on a company. Get looks first in the cache, then in the e_param table, and last at the
 * defaults in an embedded XML resource. It stores whatever it ends with in the cache, under a key
 * that GetItemNameFromCache builds from the name, an optional company id and the year and month of
 * the date. The typed getters wrap Get and turn any unparsable value into 0. Set writes a value
 * that starts at Globals.AktObdobi, closes earlier open-ended rows and refreshes the cache keys it
 * affects.
 */
using AlriDor.Data;
using System;
using System.Linq;
using System.Web;
using System.Xml.Serialization;
using System.Xml.Linq;
using System.Text;
using AlriDor.Exceptions;
using System.Data;
using System.Data.SqlClient;
using System.Security.Principal;
using AlriDor.Diagnostics;
using AlriDor.Extensions;

namespace AlriDor.Funkce
{
    public class Parametr_cti
    {
        /// <summary>
        /// Resource name of the embedded XML whose dw_eparam_parametry_row elements give each
        /// parameter's default_hodnota when neither the cache nor the database has a value.
        /// </summary>
        private static readonly string _embeddedFilePath = "AlriDor.Resources.E_PARAM.XML";

        /// <summary>
        /// Start of every cache key built by GetItemNameFromCache.
        /// </summary>
        private const string CachePrefix = "e_param_hodnoty";

        /// <summary>
        /// Vrací hodnotu parametru k aktuálnímu datu
        /// </summary>
        /// <param name="polozka">název parametru</param>
        /// <returns>hodnota</returns>
        public static string Get(string polozka)
        {
            return Get(polozka, DateTime.Now);
        }

        /// <summary>
        /// A missing value and text that does not parse as Int32, such as "12.5" or "", both give
        /// 0, so the result cannot be told apart from a stored zero.
        /// </summary>
        public static int GetInt32(string polozka)
        {
            int result;
            if (Int32.TryParse(Get(polozka, DateTime.Now), out result))
            {
                return result;
            }

            return 0;
        }

        public static int GetInt32(string polozka, DateTime datum)
        {
            int result;
            if (Int32.TryParse(Get(polozka, datum), out result))
            {
                return result;
            }

            return 0;
        }

        /// <summary>
        /// Works like GetInt32 but within the Int16 range, so a stored "40000" fails to parse and
        /// gives 0.
        /// </summary>
        public static Int16 GetInt16(string polozka)
        {
            Int16 result;
            if (Int16.TryParse(Get(polozka, DateTime.Now), out result))
            {
                return result;
            }

            return 0;
        }

        public static Int16 GetInt16(string polozka, DateTime datum)
        {
            Int16 result;
            if (Int16.TryParse(Get(polozka, datum), out result))
            {
                return result;
            }

            return 0;
        }

        /// <summary>
        /// Looks up in three stages, and each runs only if the previous one found nothing: the
        /// company-specific cache or database row, then the company-neutral cache or database row,
        /// then the embedded default. The result is "" when all three miss.
        /// </summary>
        public static string Get(string polozka, DateTime datum, int id_podniku = 0)
        {
            bool nalezen = false;
            string hodnota = "";
            // Cache keys use this trimmed name with its case kept, so "Abc" and "ABC" are cached
            // separately, even though the XML match ignores case and the query tries several
            // casings.
            polozka = polozka.Trim();
            string lower = polozka.ToLower();
            string nazevpol = string.Empty;
            string nazevpol2 = null;
            if (Globals.IsViceIco)
            {
                // A zero id means the current employee's company; if that id is not positive
                // either, the company stage is skipped.
                if (id_podniku == 0) id_podniku = Globals.ViceIcoInfo.IdPodnikuAktZamestnance;

                if (id_podniku > 0)
                {
                    // Kept in nazevpol2 so the later stages also store their result under the
                    // company key, which spares this company a repeat database query.
                    nazevpol2 = GetItemNameFromCache(polozka, datum, id_podniku);
                    object odpoved_cache = Data.CacheInfo.GetItemFromCache(nazevpol2);

                    if (odpoved_cache != null)
                    {
                        hodnota = Convert.ToString(odpoved_cache);
                        nalezen = true;
                    }
                    else if (readFromDB(polozka, id_podniku, datum, out hodnota))
                    {
                        nalezen = true;
                        Data.CacheInfo.AddItemToCache(nazevpol2, hodnota);
                    }
                }
            }
            // Falls back to rows with no company, which readFromDB selects with id_podniku IS
            // NULL.
            if (!nalezen)
            {
                nazevpol = GetItemNameFromCache(polozka, datum, 0);
                object odpoved = Data.CacheInfo.GetItemFromCache(nazevpol);

                if (odpoved != null)
                {
                    hodnota = Convert.ToString(odpoved);
                    nalezen = true;
                }
                else if (readFromDB(polozka, null, datum, out hodnota))
                {

                    nalezen = true;
                    Data.CacheInfo.AddItemToCache(nazevpol, hodnota);
                    if (nazevpol2 != null)
                    {
                        Data.CacheInfo.AddItemToCache(nazevpol2, hodnota);
                    }
                }
            }

            if (!nalezen)
            {
                // Compares the polozka element case-insensitively with the trimmed name; only the
                // first matching row is used.
                var rows = EmbeddedFile.GetXDocument(_embeddedFilePath).Root.Descendants("dw_eparam_parametry_row").Where(row => (row.Element("polozka").Value?.ToLower() == lower));

                if (rows != null && rows.Count() > 0)
                {
                    hodnota = rows.First().Element("default_hodnota").Value;
                }
                // The result is written to the cache even when it is "", so a name that is missing
                // everywhere is not queried again while that entry stays in the cache.
                Data.CacheInfo.AddItemToCache(nazevpol, hodnota);
                if (nazevpol2 != null)
                {
                    Data.CacheInfo.AddItemToCache(nazevpol2, hodnota);
                }
            }

            // Logs the name and the final value on every call, cache hits included.
            BraneVio.WriteLine($"Get('{polozka}')", "Parametr_cti", hodnota);
            return hodnota;
        }

        /// <summary>
        /// Načte hodnotu parametru z databáze
        /// </summary>
        /// <param name="polozka"></param>
        /// <param name="id_podniku"></param>
        /// <param name="datum"></param>
        /// <param name="hodnota"></param>
        /// <returns></returns>
        private static bool readFromDB(string polozka, int? id_podniku, DateTime datum, out string hodnota)
        {
            hodnota = "";
            bool nalezen = false;
            polozka = polozka.Trim();
            string pol = polozka.ToLower();
            string pol1 = polozka.ToUpper();
            // The query tries the name as given, in lower case, in upper case and with the first
            // letter raised; for "mzda" these are mzda, mzda, MZDA and Mzda. The name must not be
            // empty, because Substring(0, 1) throws on empty text.
            string pol2 = polozka.Substring(0, 1).ToUpper() + polozka.Substring(1);

            ParametryPrikazu p = new ParametryPrikazu();
            p.Add(new VelmeZo("p1", polozka));
            p.Add(new VelmeZo("p2", pol));
            p.Add(new VelmeZo("p3", pol1));
            p.Add(new VelmeZo("p4", pol2));

            if (null != id_podniku)
            {
                p.Add(new VelmeZo("podnik", id_podniku.Value));
            }

            string sql = "SELECT hodnota, plati_od " +
                         " FROM e_param " +
                         " WHERE (polozka = @p1 or polozka = @p2 or polozka = @p3 or polozka = @p4)";
            // Without a company id only company-neutral rows match, so a company-specific row
            // never appears in the fallback stage.
            if (null != id_podniku)
            {
                sql += " AND id_podniku = @podnik ";
            }
            else
            {
                sql += " AND id_podniku IS NULL ";
            }
            if (polozka == "MSSQLDATETIME") //pro MSSQLDATETIME bereme pouze datovy skalar, je tak odstranen problem s rozdilnymi casovymi pasmy na SQL a webovem serveru
            {
                // Here the date is written into the SQL text itself; only the exact upper-case,
                // trimmed name takes this branch.
                sql += @" AND (plati_od <= " + SqlPrikaz.DateTimeToString(datum) + @" OR plati_od IS NULL) AND (plati_do IS NULL OR plati_do >= " + SqlPrikaz.DateTimeToString(datum) + ") ";
            }
            else
            {
                p.Add(new VelmeZo("datum", datum));
                // A row is valid when datum lies between plati_od and plati_do, both ends
                // inclusive, and a missing bound counts as open.
                sql += @" AND (plati_od <= @datum OR plati_od IS NULL) AND (plati_do IS NULL OR plati_do >= @datum) ";
            }
            // Sorts by newest start first, so the single r.Read() takes the most recently started
            // valid row and ignores the rest.
            sql += " ORDER BY plati_od DESC";

            using (System.Data.IDataReader r = SqlPrikaz.ExecuteReader(sql, ref p))
            {
                if (r.Read())
                {
                    // A row counts as found whatever its hodnota holds, so a stored empty value
                    // hides the XML default.
                    hodnota = Data.GetNullOrData.GetString(r, "hodnota", string.Empty);
                    hodnota = hodnota.Trim();
                    nalezen = true;
                }
                r.Close();
            }
            return nalezen;
        }

        /// <summary>
        /// Records hodnota as valid from Globals.AktObdobi onward. It skips all writes when the
        /// cached value for that period is non-empty and equal to hodnota. Its statements filter by
        /// polozka only, not by id_podniku.
        /// </summary>
        public static void Set(string polozka, string hodnota, int skupina)
        {
            string nazevpol = GetItemNameFromCache(polozka, Globals.AktObdobi);
            object zcache = Data.CacheInfo.GetItemFromCache(nazevpol);
            string prochazena = (zcache == null || zcache == DBNull.Value) ? "" : zcache.ToString();
            if (prochazena == "" || prochazena != hodnota)
            {
                ParametryPrikazu pUpdate = new ParametryPrikazu();
                pUpdate.Add(new VelmeZo("polozka", polozka));
                // Ends every open-ended row that started before the period on the day before the
                // period, so the old value stays valid right up to the start of the new one.
                SqlPrikaz.ExecuteNonQuery("update e_param set plati_do=" + SqlPrikaz.ValueToString(Globals.AktObdobi.AddDays(-1)) +
                        " where polozka=@polozka and plati_do is null and plati_od<" + SqlPrikaz.ValueToString(Globals.AktObdobi), true, pUpdate);

                ParametryPrikazu pDelete = new ParametryPrikazu();
                pDelete.Add(new VelmeZo("polozka", polozka));
                // Removes any row that already starts exactly at the period, so the insert leaves
                // one row for that start.
                SqlPrikaz.ExecuteNonQuery("delete from e_param where polozka=@polozka and plati_od=" + SqlPrikaz.ValueToString(Globals.AktObdobi), true, pDelete);

                // datum stores today as the write date; every value is embedded as a literal
                // through ValueToString.
                SqlPrikaz.ExecuteNonQuery("insert into e_param (polozka, hodnota, plati_od, datum, skupina) values(" +
                                            Data.SqlPrikaz.ValueToString(polozka) + "," +
                                            Data.SqlPrikaz.ValueToString(hodnota) + "," +
                                            Data.SqlPrikaz.ValueToString(Globals.AktObdobi) + "," +
                                            Data.SqlPrikaz.ValueToString(DateTime.Today) + "," +
                                            skupina.ToString() + ")");

                // Updates the period's cache entry directly, so the next Get for that month sees
                // the new value without a query.
                Data.CacheInfo.AddItemToCache(nazevpol, hodnota);
                // When the current month differs from the edited period, the key that Get builds
                // for today is dropped to force a reread; company-specific keys are left as they
                // are.
                if (DateTime.Today.PrvniDen() != Globals.AktObdobi)
                {
                    nazevpol = Funkce.Parametr_cti.GetItemNameFromCache(polozka, DateTime.Today);
                    Data.CacheInfo.RemoveItemFromCache(nazevpol);
                }
            }
        }

        /// <summary>
        /// The key is the prefix, the company id when it is positive, the name and the year and
        /// month. For example, id 5 and name Mzda give e_param_hodnoty_5_Mzda_ followed by six
        /// yyyyMM digits, so every date in one month shares a key.
        /// </summary>
        public static string GetItemNameFromCache(string aPolozka, DateTime aDatum, int aIdPodniku = 0)
        {
            string nazevpol = string.Empty;
            DateTime dtPrvniDenObdobi = aDatum.PrvniDen();
            if (aIdPodniku > 0)
            {
                nazevpol = CachePrefix + "_" + aIdPodniku + "_" + aPolozka + "_" + dtPrvniDenObdobi.ToString("yyyyMM");
            }
            else
            {
                nazevpol = CachePrefix + "_" + aPolozka + "_" + dtPrvniDenObdobi.ToString("yyyyMM");
            }

            return nazevpol;
        }
        /// <summary>
        /// Key for the current month, with no company.
        /// </summary>
        public static string GetItemNameFromCache(string aPolozka)
        {
            return GetItemNameFromCache(aPolozka, DateTime.Today);
        }
    }
}
