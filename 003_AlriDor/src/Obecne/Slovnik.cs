using System.Linq;
using AlriDor.Data;
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Threading;
using System.Web;
using AlriDor.Extensions;

namespace AlriDor.Obecne
{
    /// <summary>
    ///     Kódovací slovník.
    /// </summary>
    public class Slovnik
    {
        /// <summary>
        ///     Prefixová část klíče pro čtení jedné konkrétní hodnoty ze slovníku.
        /// </summary>
        public const string _cacheKeyPref = "_slovnik";

        /// <summary>
        ///     Výraz pro informaci, že se nemá hledat překlad, (chyba!)
        /// </summary>
        private static string _emptyPreklad = " ";

        /// <summary>
        ///     SlovnikAlaMilos.
        /// </summary>
        public static bool SlovnikAlaMilos = false;

        /// <summary>
        ///     Získání překladu slova nebo věty z kódovacího slovníku (do češtiny).
        /// </summary>
        /// <param name="vyraz">
        ///     Výraz pro překlad.
        /// </param>
        /// <param name="culture">
        ///     culture.
        /// </param>
        /// <returns>
        ///     Přeložený výraz.
        /// </returns>
        public static string GetPreklad(string vyraz, CultureInfo culture = null)
        {
            // Empty input, translation switched off, or a call outside the web app all return the
            // text unchanged.
            if (string.IsNullOrEmpty(vyraz))
            {
                return vyraz;
            }

            if (!Globals.PrekladDat)
            {
                return vyraz;
            }

            if (!Globals.IsWebApp())
            {
                return vyraz;
            }

            vyraz = vyraz.Trim();
            string uiCulture = string.Empty;

            if (culture == null)
            {
                uiCulture = Thread.CurrentThread.CurrentUICulture.Name;
            }
            else
            {
                uiCulture = culture.Name;
            }

            // Both an empty and an unknown culture reach the lookup; _uiCultureToJazyk maps them
            // to an empty code, Get returns no rows, and the text comes back untranslated.
            return GetPreklad(uiCulture, vyraz);
        }

        /// <summary>
        ///     Překlad
        /// </summary>
        /// <param name="obj">
        ///     Překládaný objekt
        /// </param>
        /// <returns>
        ///     Překlad.
        /// </returns>
        public static object GetDbPreklad(object obj)
        {
            if (obj == null)
            {
                return DBNull.Value;
            }

            // A null translation is turned into DBNull so the result can be written back into a
            // DataTable cell.
            string preklad = GetPreklad(Convert.ToString(obj));
            if (preklad == null)
            {
                return DBNull.Value;
            }

            return preklad;
        }

        /// <summary>
        ///     Překladač celého sloupce
        /// </summary>
        /// <param name="table">
        ///     Tabulka.
        /// </param>
        /// <param name="sloupec">
        ///     Sloupec.
        /// </param>
        public static void GetPreklad(ref DataTable table, string sloupec)
        {
            for (int a = 0; a < table.Rows.Count; a++)
            {
                // DBNull cells are skipped; a translation is written back only when it is not
                // empty.
                if (table.Rows[a][sloupec] != DBNull.Value)
                {
                    string val = table.Rows[a][sloupec].ToString();

                    val = GetPreklad(val);
                    if (!string.IsNullOrEmpty(val))
                    {
                        table.Rows[a][sloupec] = val;
                    }
                }
            }
        }

        /// <summary>
        ///     Získání překladu slova nebo věty z kódovacího slovníku (do češtiny).
        /// </summary>
        /// <param name="table">
        ///     Tabulka.
        /// </param>
        /// <param name="sloupce">
        ///     Sloupce.
        /// </param>
        public static void GetPreklad(ref DataTable table, string[] sloupce)
        {
            foreach (string str in sloupce)
            {
                GetPreklad(ref table, str);
            }
        }

        /// <summary>
        ///     Získání překladu slova nebo věty z kódovacího slovníku (překlad do jazyku dle UICulture).
        /// </summary>
        /// <param name="uiCulture">
        ///     Aktuální jazk uživatele.
        /// </param>
        /// <param name="vyraz">
        ///     Překládaný text;
        /// </param>
        /// <returns>
        ///     Přeložený výraz.
        /// </returns>
        public static string GetPreklad(string uiCulture, string vyraz)
        {
            if (string.IsNullOrEmpty(vyraz))
            {
                return vyraz;
            }

            if (!Globals.PrekladDat)
            {
                return vyraz;
            }

            string jazyk = _uiCultureToJazyk(uiCulture);
            if (Globals.PrekladGenerovaniSlovniku)
            {
                // When dictionary generation is on, every text asked for is first recorded for the
                // A, N and S languages, so missing translations can be filled in later.
                _doplnit(jazyk, vyraz);
            }

            if (!Globals.PrekladDat)
            {
                return vyraz;
            }

            Dictionary<string, string> slovnik = new Dictionary<string, string>();

            // The dictionary of each language is loaded once and cached under "_slovnik" plus the
            // language code; Delete, Insert and Update remove that entry so the next call reloads
            // it.
            object slovnikTemp = CacheInfo.GetItemFromCache(_cacheKeyPref + jazyk);

            if (slovnikTemp == null)
            {
                DataTable tab = Get(jazyk);

                for (int i = 0; i < tab.Rows.Count; i++)
                {
                    string key = tab.Rows[i]["s"].ToString().Trim();
                    string value = tab.Rows[i]["p"].ToString().Trim();

                    // Keys are trimmed, so two rows that differ only in surrounding spaces
                    // collide; the first one read wins.
                    if (!slovnik.Keys.Contains(key))
                    {
                        slovnik.Add(key, value);
                    }
                }

                CacheInfo.AddItemToCache(_cacheKeyPref + jazyk, slovnik);
            }
            else
            {
                slovnik = ((Dictionary<string, string>)slovnikTemp);
            }

            var prvek = slovnik.FirstOrDefault(aa => aa.Key == vyraz);

            // A single space marks an entry recorded by _doplnit that has no translation yet; it
            // counts as untranslated.
            if (!string.IsNullOrEmpty(prvek.Value) && prvek.Value != _emptyPreklad)
            {
                return prvek.Value;
            }

            if (SlovnikAlaMilos)
            {
                var dvojtecka = false;
                var vse_velke = false;
                var prvni_velke = false;
                // The second lookup uses a normalised, lower-cased key; the case and trailing
                // colon are put back on the translation afterwards.
                var vyraz_lower = _upravPredHledanim(vyraz, ref dvojtecka, ref vse_velke, ref prvni_velke);
                var prvek2 = slovnik.FirstOrDefault(aa => aa.Key == vyraz_lower);

                if (!string.IsNullOrEmpty(prvek2.Value) && prvek2.Value != _emptyPreklad)
                {
                    return _upravPoHledani(vyraz_lower, prvek2.Value, dvojtecka, vse_velke, prvni_velke, false);
                }

                return vyraz;
            }

            return vyraz;
        }

        /// <summary>
        ///     Úprava výrazu před hledáním
        /// </summary>
        /// <param name="as_slovo">
        ///     Překládaný výraz
        /// </param>
        /// <param name="dvojtecka">
        ///     Zda končí dvojtečkou
        /// </param>
        /// <param name="vse_velke">
        ///     Zda jsou veškerá písmena velká
        /// </param>
        /// <param name="prvni_velke">
        ///     Zda první písmeno je velké
        /// </param>
        /// <returns>
        ///     Upraveny výraz.
        /// </returns>
        private static string _upravPredHledanim(string as_slovo, ref bool dvojtecka, ref bool vse_velke, ref bool prvni_velke)
        {
            as_slovo = as_slovo.Trim();

            // Runs of spaces become single spaces, and line breaks become "|" so multi-line texts
            // are stored under one key.
            while (as_slovo.Contains("  "))
            {
                as_slovo = as_slovo.Replace("  ", " ");
            }

            as_slovo = as_slovo.Replace("~r~n", "|");

            as_slovo = as_slovo.Replace("~n~r", "|");

            as_slovo = as_slovo.Replace(Environment.NewLine, "|");

            dvojtecka = false;
            if (as_slovo.EndsWith(":"))
            {
                as_slovo = as_slovo.Left(as_slovo.Length - 1);
                dvojtecka = true;
            }

            int a = 0;
            vse_velke = false;
            prvni_velke = false;

            // Example: "DPH:" gives dvojtecka = true, prvni_velke = true and vse_velke = true,
            // because a capital follows the first letter.
            if (as_slovo.IsFirstLetterCapital())
            {
                prvni_velke = true;
                a = 1;
                while (a < as_slovo.Length)
                {
                    if (as_slovo.IsLetterCapital(a))
                    {
                        if (as_slovo.Length > a)
                        {
                            if (as_slovo.SafeSubstring(a + 1, 1) == "." || as_slovo.SafeSubstring(a + 1, 1) == " ")
                            {
                                a = a + 2;
                            }

                            vse_velke = as_slovo.IsLetterCapital(a + 1);
                        }
                        else
                        {
                            vse_velke = true;
                        }

                        break;
                    }

                    // Dots and spaces are skipped while scanning; the first lower-case letter ends
                    // the scan with vse_velke false.
                    if (as_slovo.Substring(a, 1) == "." || as_slovo.Substring(a, 1) == " ")
                    {
                        a++;
                    }
                    else
                    {
                        vse_velke = false;
                        break;
                    }
                }
            }

            as_slovo = as_slovo.ToLower();

            return as_slovo;
        }

        /// <summary>
        ///     Úprava po hledání
        /// </summary>
        /// <param name="as_slovo">
        ///     Překládaný výraz
        /// </param>
        /// <param name="preklad">
        ///     Přeložený výraz
        /// </param>
        /// <param name="dvojtecka">
        ///     Zda končí dvojtečkou
        /// </param>
        /// <param name="vse_velke">
        ///     Zda jsou veškerá písmena velká
        /// </param>
        /// <param name="prvni_velke">
        ///     Zda první písmeno je velké
        /// </param>
        /// <param name="neprekladat">
        ///     Zda se má překlad provést.
        /// </param>
        /// <returns>
        ///     Upravený výraz po vyhledání.
        /// </returns>
        private static string _upravPoHledani(string as_slovo, string preklad, bool dvojtecka, bool vse_velke, bool prvni_velke, bool neprekladat)
        {
            if (dvojtecka)
            {
                // The colon removed before the lookup is put back, then the case is restored and
                // "|" becomes a line break again.
                preklad += ":";
            }

            if (vse_velke)
            {
                preklad = preklad.ToUpper();
            }
            else if (prvni_velke)
            {
                preklad = preklad.FirstCharToUpper();
            }

            if (!neprekladat)
            {
                preklad = preklad.Replace("|", Environment.NewLine);
                return preklad;
            }

            return as_slovo;
        }

        /// <summary>
        ///     Doplní do slovníku nově zadané slovo nebo větu.
        /// </summary>
        /// <param name="jazyk">
        ///     Jazyk v němž se slovo nachází.
        /// </param>
        /// <param name="vyraz">
        ///     Slovo.
        /// </param>
        private static void _doplnit(string jazyk, string vyraz)
        {
            if (string.IsNullOrEmpty(jazyk) || string.IsNullOrEmpty(vyraz))
            {
                return;
            }

            // Only the A, N and S dictionaries receive placeholders; Czech ("C") and an empty code
            // are never added.
            if (jazyk == "A" || jazyk == "N" || jazyk == "S")
            {
                ParametryPrikazu param = new ParametryPrikazu();
                param.Add(new VelmeZo("jazyk", DbType.String, jazyk));
                param.Add(new VelmeZo("vyraz", DbType.String, vyraz));

                // The count check keeps one placeholder row per language and text.
                if (SqlPrikaz.ExecuteScalar<int>("select count(*) from slovnik where jazyk=@jazyk and vyraz=@vyraz", 0, ref param) == 0)
                {
                    param.Add(new VelmeZo("preklad", DbType.String, _emptyPreklad));
                    SqlPrikaz.ExecuteNonQuery(" insert into slovnik(vyraz, jazyk, neprekl, preklad) values(@vyraz, @jazyk, 0, @preklad)", ref param, true);
                }
            }
        }

        /// <summary>
        ///     Smaže záznam ve slovníku.
        /// </summary>
        /// <param name="jazyk">
        ///     Jazyk .
        /// </param>
        /// <param name="vyraz">
        ///     Výraz.
        /// </param>
        public static void Delete(string jazyk, string vyraz)
        {
            if (string.IsNullOrEmpty(jazyk) || string.IsNullOrEmpty(vyraz))
            {
                throw new ArgumentException();
            }

            string sql = "delete from slovnik where jazyk=@jazyk and vyraz=@vyraz";
            ParametryPrikazu param = new ParametryPrikazu();

            param.Add(new VelmeZo("jazyk", DbType.String, jazyk));
            param.Add(new VelmeZo("vyraz", DbType.String, vyraz));

            SqlPrikaz.ExecuteNonQuery(sql, true, param);

            _removeFromCache(jazyk);
        }

        /// <summary>
        ///     Získá data ze slovníku pro daný jazyk.
        /// </summary>
        /// <param name="uiCulture">
        ///     Aktuální jazk uživatele.
        /// </param>
        /// <returns>
        ///     Tabulka se sloupci "s", "p", "delka".
        /// </returns>
        public static DataTable GetPodleUICulture(string uiCulture)
        {
            return Get(_uiCultureToJazyk(uiCulture));
        }

        /// <summary>
        /// Only the first two letters count: "en-GB" maps to "A", "de" to "N", "sk" to "S", "cs" to
        /// "C", anything else to an empty code.
        /// </summary>
        private static string _uiCultureToJazyk(string uiCulture)
        {
            string pomJazyk = string.Empty;
            string jazyk = string.Empty;

            if (!string.IsNullOrEmpty(uiCulture) && uiCulture.Length >= 2)
            {
                jazyk = uiCulture.Substring(0, 2);
            }

            if (jazyk == "en")
            {
                pomJazyk = "A";
            }
            else if (jazyk == "de")
            {
                pomJazyk = "N";
            }
            else if (jazyk == "sk")
            {
                pomJazyk = "S";
            }
            else if (jazyk == "cs")
            {
                pomJazyk = "C";
            }

            return pomJazyk;
        }

        /// <summary>
        ///     Získá data ze slovníku pro daný jazyk.
        /// </summary>
        /// <param name="jazyk">
        ///     Jazyk.
        /// </param>
        /// <returns>
        ///     Tabulka se sloupci "s", "p", "delka".
        /// </returns>
        public static DataTable Get(string jazyk)
        {
            DataTable retVal = new DataTable();
            retVal.Columns.Add("s", typeof(string));
            retVal.Columns.Add("p", typeof(string));
            retVal.Columns.Add("delka", typeof(int));

            // An empty language code gives an empty table with the right columns, not an error.
            if (string.IsNullOrEmpty(jazyk))
            {
                return retVal;
            }

            string sql = "select vyraz, preklad from slovnik where jazyk=@jazyk and preklad is not null ";

            ParametryPrikazu param = new ParametryPrikazu();
            param.Add(new VelmeZo("jazyk", DbType.String, jazyk));

            using (IDataReader reader = SqlPrikaz.ExecuteReader(sql, param))
            {
                while (reader.Read())
                {
                    DataRow dr = retVal.Rows.Add();
                    // The key is trimmed here, but the translation is kept exactly as stored.
                    string vyraz = reader.GetString(0, true).Trim();

                    dr["s"] = vyraz;
                    dr["p"] = reader.GetString(1, true);
                    dr["delka"] = vyraz.Length;
                }
            }

            return retVal;
        }

        /// <summary>
        ///     Vloží do slovníku nově zadané slovo nebo větu.
        /// </summary>
        /// <param name="jazyk">
        ///     Jazyk v němž se slovo nachází.
        /// </param>
        /// <param name="vyraz">
        ///     Slovo.
        /// </param>
        /// <param name="preklad">
        ///     Překlad slova.
        /// </param>
        public static void Insert(string jazyk, string vyraz, string preklad)
        {
            if (string.IsNullOrEmpty(jazyk) || string.IsNullOrEmpty(vyraz) || string.IsNullOrEmpty(preklad))
            {
                throw new ArgumentException();
            }

            string sql = "insert into slovnik (vyraz, jazyk, neprekl, preklad) values( @vyraz, @jazyk, 0, @preklad)";
            ParametryPrikazu param = new ParametryPrikazu();
            param.Add(new VelmeZo("vyraz", DbType.String, vyraz));
            param.Add(new VelmeZo("jazyk", DbType.String, jazyk));
            param.Add(new VelmeZo("preklad", DbType.String, preklad));

            SqlPrikaz.ExecuteNonQuery(sql, true, param);

            _removeFromCache(jazyk);
        }

        /// <summary>
        ///     Změní ve slovníku nově zadané slovo nebo větu.
        /// </summary>
        /// <param name="jazyk">
        ///     Jazyk v němž se slovo nachází.
        /// </param>
        /// <param name="puv_vyraz">
        ///     Původní výraz.
        /// </param>
        /// <param name="vyraz">
        ///     Slovo.
        /// </param>
        /// <param name="preklad">
        ///     Překlad slova.
        /// </param>
        public static void Update(string jazyk, string puv_vyraz, string vyraz, string preklad)
        {
            if (string.IsNullOrEmpty(jazyk) || string.IsNullOrEmpty(vyraz) || string.IsNullOrEmpty(preklad))
            {
                throw new ArgumentException();
            }

            // In the SlovnikAlaMilos mode keys are stored lower-case to match the lower-cased
            // lookup key.
            if (SlovnikAlaMilos)
            {
                vyraz = vyraz.ToLower();
            }

            ParametryPrikazu param = new ParametryPrikazu();
            param.Add(new VelmeZo("vyraz", DbType.String, vyraz));
            param.Add(new VelmeZo("jazyk", DbType.String, jazyk));
            param.Add(new VelmeZo("preklad", DbType.String, preklad));
            param.Add(new VelmeZo("puvyraz", DbType.String, puv_vyraz));

            SqlPrikaz.ExecuteNonQuery("UPDATE slovnik set vyraz=@vyraz, preklad=@preklad  where jazyk=@jazyk and vyraz=@puvyraz", true, param);
            _removeFromCache(jazyk);
        }

        /// <summary>
        ///     Odstraní zadaný slovník z cache.
        /// </summary>
        /// <param name="jazyk">
        ///     Jazyk.
        /// </param>
        private static void _removeFromCache(string jazyk)
        {
            CacheInfo.RemoveItemFromCache(_cacheKeyPref + jazyk);
        }
    }
}
