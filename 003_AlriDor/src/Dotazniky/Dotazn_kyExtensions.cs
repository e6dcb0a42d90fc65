/*
 * Helpers for questionnaires and bulletins. They resolve addressees to personal numbers through
 * one SQL query over employees, employment relations and centres, and they record in
 * bulletin_stats when the current user displayed or read bulletins. They also turn stored
 * questionnaire answers into a flat DataTable of results. Answers are stored as JSON shaped like
 * Odpovedi, otazky and odpovedi, and JsonFixer replaces stray double quotes inside nazev values
 * before Newtonsoft.Json deserializes them. The result table lists only respondents found in the
 * cached list of employees the current user may see.
 */
using AlriDor.Data;
using AlriDor.Extensions;
using AlriDor.Funkce;
using RestSharp;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Telerik.Web.UI;

namespace AlriDor.Dotazniky
{
    public static class DotaznikExtensions
    {
        /// <summary>
        /// Personal-number addressees are parsed directly. Every other handled type adds one OR
        /// branch and one list parameter, and a single query collects the matching employees.
        /// Values that do not parse are skipped silently, and types the switch does not handle
        /// contribute nothing.
        /// </summary>
        public static List<decimal> GetOsCisla(this IEnumerable<Adresat> adresats)
        {
            string podminka = "";
            ParametryPrikazu pars = new ParametryPrikazu();

            List<decimal> ret = new List<decimal>();

            // Distinct relies on Adresat equality. Grouping by type adds each parameter name at
            // most once, so one IN list per type carries all of that type's values.
            adresats.Distinct().GroupBy(a => a.typ_org_j).Select(g => new { typ = g.Key, adreses = g.Select(x => x.org_j) }).ToList().ForEach(p =>
            {
                switch (p.typ)
                {
                    case Adresat.TypOrgJ.OsCislo:
                        p.adreses.ToList().ForEach(r => { if (decimal.TryParse(r, out decimal os)) ret.Add(os); });
                        break;

                    case Adresat.TypOrgJ.PracMisto:
                        podminka += "p.id_pracmist IN (@id_pracmist) OR ";
                        pars.Add(new VelmeZo("id_pracmist", DbType.Int32, p.adreses.ToInt()));
                        break;

                    case Adresat.TypOrgJ.Stredisko:
                        podminka += "z.kmen_str IN (@stred) OR p.prac_str IN (@stred) OR ";
                        // Centres are compared as strings, while the other organisational types
                        // are passed as Int32 lists built by ToInt.
                        pars.Add(new VelmeZo("stred", DbType.String, p.adreses.ToList()));
                        break;

                    case Adresat.TypOrgJ.Divize:
                        podminka += "ks.cis_divize IN (@cis_divize) OR ps.cis_divize IN (@cis_divize) OR ";
                        pars.Add(new VelmeZo("cis_divize", DbType.Int32, p.adreses.ToInt()));
                        break;
                    case Adresat.TypOrgJ.SkupStr:
                        podminka += "ks.skup_str IN (@skup_str) OR ps.skup_str IN (@skup_str) OR ";
                        pars.Add(new VelmeZo("skup_str", DbType.Int32, p.adreses.ToInt()));
                        break;

                    case Adresat.TypOrgJ.Pobocka:
                        podminka += "ks.pobocka IN (@pobocka) OR ps.pobocka IN (@pobocka) OR ";
                        pars.Add(new VelmeZo("pobocka", DbType.Int32, p.adreses.ToInt()));
                        break;
                    case Adresat.TypOrgJ.Podnik:
                        podminka += "z.id_podniku IN (@id_podniku) OR ";
                        pars.Add(new VelmeZo("id_podniku", DbType.Int32, p.adreses.ToInt()));
                        break;
                }
            });
            // With no organisational addressees, only the parsed personal numbers are returned,
            // without the final Distinct.
            if (string.IsNullOrEmpty(podminka)) return ret;
            // The trailing " OR " (4 characters) is cut off. Example: PracMisto plus Podnik gives
            // WHERE p.id_pracmist IN (@id_pracmist) OR z.id_podniku IN (@id_podniku). The left
            // joins keep employees that have no employment or centre rows.
            string sql = "SELECT DISTINCT z.os_cislo FROM pracovnici z" +
                                " LEFT OUTER JOIN prac_pom p ON p.os_cislo = z.os_cislo " +
                                " LEFT OUTER JOIN stred ks ON ks.str = z.kmen_str " +
                                " LEFT OUTER JOIN stred ps ON ps.str = p.prac_str " +
                                "WHERE " + podminka.Substring(0, podminka.Length - 4);
            ret.AddRange(SqlPrikaz.ExecuteScalarList<decimal>(sql, 0, ref pars));
            // Removes numbers that came both from direct addressees and from the query.
            return ret.Distinct().ToList();
        }

        /// <summary>
        /// Marks the given bulletins as displayed and/or read for the current user. Existing
        /// bulletin_stats rows get the missing timestamps, and bulletins with no row get a new
        /// Stat. Returns the sum of affected-row counts and Save results. Every bulletin must have
        /// an id, since id.Value is read for the IN list.
        /// </summary>
        public static int SaveSatas(this IEnumerable<Dotaznik> bulletins, bool zobrazeno, bool precteno)
        {
            int ret = 0;

            decimal os_cislo = Globals.OsCisloAktUser;

            ParametryPrikazu pars = new ParametryPrikazu
            {
                 new VelmeZo ( "id_bull", DbType.Int32, bulletins.Select ( x => x.id.Value).ToList () ) ,
                 new VelmeZo ( "os_cislo" , DbType.Decimal , os_cislo )
            };
            List<Stat> stats = SqlPrikaz.ExecuteCommand("SELECT * FROM bulletin_stats WHERE id_bull IN (@id_bull) AND os_cislo = @os_cislo", true, ref pars).ToList<Stat>();
            // Only rows that lack a requested timestamp are updated, and the IS NULL condition in
            // each UPDATE checks this again per field, so a timestamp that is already set is never
            // overwritten.
            List<Stat> upd = stats.FindAll(x => (zobrazeno && !x.zobrazeno.HasValue) || (precteno && !x.precteno.HasValue));
            if (upd.Count > 0)
            {
                List<string> flds = new List<string>();
                if (zobrazeno) flds.Add("zobrazeno");
                if (precteno) flds.Add("precteno");

                ParametryPrikazu pars2 = new ParametryPrikazu
                {
                    new VelmeZo ( "id", DbType.Int32 , upd.Select ( x => x.id.Value).ToList ()) ,
                    new VelmeZo ( "today", DbType.DateTime, DateTime.Now)
                };
                // One UPDATE runs per field. With both flags set, a row missing only precteno is
                // counted once, by the precteno statement.
                foreach (string fld in flds)
                {
                    // The field name comes only from the fixed list above, so the concatenation
                    // can insert only zobrazeno or precteno.
                    string sql = "UPDATE bulletin_stats SET " + fld + " = @today WHERE id IN (@id) AND " + fld + " IS NULL";
                    ret += SqlPrikaz.ExecuteNonQuery(sql, ref pars2);
                }
            }

            // Bulletins with no stats row for this user get a new Stat with the requested
            // timestamps and null for the others, and each Save result is added to ret.
            bulletins.ToList().FindAll(x => !stats.Exists(y => y.id_bull == x.id)).Select(z => new Stat { id_bull = z.id, os_cislo = os_cislo, zobrazeno = zobrazeno ? DateTime.Now : (DateTime?)null, precteno = precteno ? DateTime.Now : (DateTime?)null }).ToList().ForEach(w => ret += w.Save());
            return ret;
        }

        /// <summary>
        /// Parses each string as int and drops those that fail, so ["5", "x", "7"] becomes [5, 7].
        /// </summary>
        private static List<int> ToInt(this IEnumerable<string> list)
        {
            List<int> ret = new List<int>();
            list.ToList().ForEach(r => { if (int.TryParse(r, out int v)) ret.Add(v); });
            return ret;
        }

        /// <summary>
        /// Sets the read time of bulletin id for the user in Globals.OsCislo. If the UPDATE touches
        /// no row, whether because none exists or because precteno is already set, an INSERT with
        /// both zobrazeno and precteno set to now is attempted. The {0} slot, the table name and
        /// the key column name are passed to InsertWithSerial.
        /// </summary>
        public static bool SaveReadStats(int id)
        {
            ParametryPrikazu pars = new ParametryPrikazu
            {
                new VelmeZo ( "id" , DbType.Int32, id),
                new VelmeZo ( "today" , DbType.DateTime, DateTime.Now),
                new VelmeZo ( "osCislo" , DbType.Decimal, Globals.OsCislo)
            };
            int ret = SqlPrikaz.ExecuteNonQuery("UPDATE bulletin_stats SET precteno= @today WHERE id_bull IN (@id) AND precteno IS NULL AND os_cislo=@osCislo", ref pars);
            if (ret > 0)
            {
                return true;
            }

            ret = SqlPrikaz.InsertWithSerial("INSERT INTO bulletin_stats(id, id_bull, os_cislo, zobrazeno, precteno) VALUES({0}, @id, @osCislo, @today, @today)", "bulletin_stats", "id", ref pars);
            if (ret > 0)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Caches the personal numbers of employees visible to the current or represented user
        /// under a key that includes the user and the flag, so the two flag values are cached
        /// separately. A null os_cislo becomes 0 via GetValueOrDefault.
        /// </summary>
        private static List<decimal> getPristZamci(bool prava)
        {
            string cacheKey = "DotaznikPristZamci_" + Globals.OsCisloAktUserNeboZastupovany.ToString() + "_" + prava.ToString();

            List<decimal> pristZamci = CacheInfo.GetItemFromCache(cacheKey) as List<decimal>;
            if (pristZamci == null)
            {
                pristZamci = Funkce.Pracovnici.SeznamZam(null, "all", prava, null, false).AsEnumerable().Select(x => GetNullOrData.GetDecimal(x["os_cislo"]).GetValueOrDefault()).Distinct().ToList();
                CacheInfo.AddItemToCache(cacheKey, pristZamci, 5, System.Web.Caching.CacheItemPriority.Normal);
            }

            return pristZamci;
        }

        /// <summary>
        /// Builds one result row per answer of each respondent. The list must hold at least one
        /// answer, because anonymity is read from the first one and decides which access rights are
        /// used for the visible-employee list.
        /// </summary>
        public static DataTable SeznamOsobVysledky(int id_ankety)
        {
            List<Stat> lstat = Stat.SeznamOdpovedi(id_ankety);
            bool anonymni = JsonFixer.DeserializeWithFix(lstat[0].json_odpovedi).anonymni.Trim() == "true";

            List<decimal> pristZamci = getPristZamci(!anonymni);

            DataTable dt = new DataTable("SeznamOsobDotaznikVysledky");
            dt.Columns.Add("os_cislo", typeof(decimal));
            dt.Columns.Add("jmeno", typeof(string));
            dt.Columns.Add("cislo_pom", typeof(short));
            dt.Columns.Add("druh_pom_j", typeof(string));
            dt.Columns.Add("prac_str", typeof(string));
            dt.Columns.Add("prac_kateg", typeof(string));
            dt.Columns.Add("prac_misto", typeof(string));
            dt.Columns.Add("otazka", typeof(int));
            dt.Columns.Add("otazka_text", typeof(string));
            dt.Columns.Add("odpoved", typeof(string));
            dt.Columns.Add("datum", typeof(DateTime));
            dt.Columns.Add("typ_odpovedi", typeof(string));

            foreach (Stat stat in lstat)
            {
                // -1 marks a respondent that could not be resolved; such a respondent is listed
                // only if -1 appears in pristZamci.
                decimal os = -1;

                if (stat.os_cislo.HasValue)
                    os = Convert.ToDecimal(stat.os_cislo);
                else
                {
                    // Anonymous answers store only a hash, so each visible employee is hashed with
                    // this questionnaire id and compared, and the first match wins.
                    foreach (decimal o in pristZamci)
                    {
                        decimal? oc = o;
                        if (stat.os_cis_hash == Dotaznik.hashOsCis(ref oc, id_ankety))
                        {
                            os = o;
                            break;
                        }
                    }
                }

                string prijmeni = Funkce.Pracovnik.PrijmeniJmeno(os).Trim();
                Odpovedi odpovedi = JsonFixer.DeserializeWithFix(stat.json_odpovedi.Trim());

                if (pristZamci.Contains(os))
                {
                    AlriDor.Personal.PracovniPomery pp = new AlriDor.Personal.PracovniPomery(os);
                    DataTable dtPomery = pp.Pomery(!anonymni);

                    // Overwritten for each listed respondent, so the session ends up holding the
                    // question count of the last one.
                    Obecne.SessionInfo.SetVariable("DotaznikPocetOtazek", odpovedi.otazky.Count());

                    // otazka holds the zero-based question index. Example: two questions with 3
                    // and 1 answers give 4 rows for this respondent.
                    for (int otaz = 0; otaz < odpovedi.otazky.Count(); otaz++)
                    {
                        otazky o = odpovedi.otazky[otaz];
                        for (int odp = 0; odp < o.odpovedi.Count(); odp++)
                        {
                            odpovedi r = o.odpovedi[odp];
                            // Only the first employment relation is used, because the row is added
                            // and the loop breaks. A respondent with no relation rows gets no rows
                            // at all.
                            foreach (DataRow row in dtPomery.Rows)
                            {
                                DataRow dr = dt.NewRow();
                                // The personal columns stay DBNull unless this answer's own
                                // anonymni is exactly "false" after trimming.
                                if (odpovedi.anonymni.Trim() == "false")
                                {
                                    dr["os_cislo"] = os;
                                    dr["jmeno"] = prijmeni;
                                    dr["cislo_pom"] = row["cislo_pom"];
                                    dr["druh_pom_j"] = row["druh_pom_j"];
                                    dr["prac_str"] = row["prac_str"];
                                    dr["prac_kateg"] = row["prac_kateg"];
                                    dr["prac_misto"] = row["prac_misto"];
                                    dr["datum"] = stat.precteno;
                                }
                                dr["otazka"] = otaz;
                                dr["otazka_text"] = o.nazev;
                                dr["odpoved"] = r.nazev;
                                dr["typ_odpovedi"] = r.typ;
                                dt.Rows.Add(dr);
                                break;
                            }
                        }
                    }
                }
            }
            return dt;
        }
    }

    /// <summary>
    /// Root of the stored answer JSON; anonymni is kept as text and compared against "true" and
    /// "false".
    /// </summary>
    public class Odpovedi
    {
        public String Nazev { get; set; }

        public String anonymni { get; set; }

        public List<otazky> otazky { get; set; }
    }

    /// <summary>
    /// One question in the answer JSON, with the answers given to it in odpovedi.
    /// </summary>
    public class otazky
    {
        public String nazev { get; set; }
        public String typ { get; set; }
        public String povinny { get; set; }

        public List<odpovedi> odpovedi { get; set; }

        public DateTime datum { get; set; }
    }

    public class odpovedi
    {
        public String nazev { get; set; }

        public String typ { get; set; }
    }

    /// <summary>
    /// Custom Event Args
    /// </summary>
    public class DotaznikEventArgs : EventArgs
    {
        /// <summary>
        /// ID záznamu
        /// </summary>
        public int? SelectedId { get; set; }

        public RadListViewDataItem Item { get; set; }
    }
    public static class JsonFixer
    {
        public static Odpovedi DeserializeWithFix(string jsonText)
        {
            return Newtonsoft.Json.JsonConvert.DeserializeObject<Odpovedi>(FixJsonQuotes(jsonText));
        }

        /// <summary>
        /// Replaces double quotes inside every "nazev" string value with single quotes so the JSON
        /// parses. Example: {"nazev":"A "b" c","typ":"x"} splits into a prefix and A "b"
        /// c","typ":"x"}. The first "," is at index 7, so A "b" c becomes A 'b' c, and the join
        /// restores the key.
        /// </summary>
        public static string FixJsonQuotes(string jsonText)
        {
            if (string.IsNullOrEmpty(jsonText)) return jsonText;

            // Najdeme všechny pozice "nazev":"
            var parts = jsonText.Split(new[] { "\"nazev\":\"" }, StringSplitOptions.None);

            // parts[0] is the text before the first key and is left untouched; a part with neither
            // terminator is also kept as it is.
            for (int i = 1; i < parts.Length; i++)
            {
                // Najdeme konec hodnoty - hledáme pattern "," nebo "},
                var endPos = parts[i].IndexOf("\",\"");
                var endPos2 = parts[i].IndexOf("\"}");

                // Vezmeme nejkratší match (nejbližší konec)
                int actualEndPos = -1;
                if (endPos != -1 && (endPos2 == -1 || endPos < endPos2))
                {
                    actualEndPos = endPos;
                }
                else if (endPos2 != -1)
                {
                    actualEndPos = endPos2;
                }

                if (actualEndPos != -1)
                {
                    var valueWithQuotes = parts[i].Substring(0, actualEndPos);
                    var fixedValue = valueWithQuotes.Replace("\"", "'");

                    // Spojíme se zbytkem (včetně uzavíracích uvozovek)
                    parts[i] = fixedValue + parts[i].Substring(actualEndPos);
                }
            }

            // Joining with the same separator puts back the keys that the split removed, so only
            // quotes inside values change.
            return string.Join("\"nazev\":\"", parts);
        }
    }
}
