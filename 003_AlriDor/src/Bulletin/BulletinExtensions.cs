/*
 * Turns a set of Adresat recipients into employee records taken from a cached ItemZamSestava list.
 * The cache is filtered by a date window and then by one filter per org-unit type, and the result
 * is collapsed to one record per os_cislo. GetOsCisla reduces that result to distinct os_cislo
 * values. SaveStats records viewed and read dates in bulletin_stats for one person. It first reads
 * that person's existing rows and fills in their null date columns, then inserts Stat rows for
 * bulletins that have none yet.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using AlriDor.Data;
using AlriDor.Extensions;
using AlriDor.Funkce;
using static AlriDor.Bulletin.Bulletin;

namespace AlriDor.Bulletin
{
    public static class BulletinExtensions
    {
        /// <summary>
        /// Collapses duplicate rows per os_cislo, taking every copied field from the group's first
        /// row. Fields not listed here, such as datum_ukonc, id_mista or the VP values, are not
        /// carried into the result.
        /// </summary>
        public static IEnumerable<ItemZamSestava> GetZamestnanci(this IEnumerable<ItemZamSestava> items)
        {
            return items.GroupBy(i => i.os_cislo).Select(g => new ItemZamSestava
            {
                os_cislo = g.Key,
                jmeno = g.First().jmeno,
                prijmeni = g.First().prijmeni,
                titul = g.First().titul,
                titul_za = g.First().titul_za,
                kmen_str = g.First().kmen_str,
                k_cis_divize = g.First().k_cis_divize,
                k_skup_str = g.First().k_skup_str,
                k_pobocka = g.First().k_pobocka,
                id_podniku = g.First().id_podniku,
                k_datum_nastupu = g.First().k_datum_nastupu,
                datum_vystupu = g.First().datum_vystupu,
                posledni_prihl = g.First().posledni_prihl,
            });
        }

        public static IEnumerable<ItemZamSestava>
            GetZamestnanci(this IEnumerable<Adresat> adresats, DateTime? platna_od, DateTime? platna_do,
                List<ItemZamSestava> cch = null)
        {
            // Returned unchanged when no recipient group reaches a counted case in the switch
            // below.
            IEnumerable<ItemZamSestava> retval = new List<ItemZamSestava>();
            cch = cch ?? getZamestanaciCache();
            IQueryable<ItemZamSestava> cache = cch.AsQueryable();

            // An empty recipient list falls back to all Adresat entries of type Pobocka.
            adresats = adresats.Count() != 0 ? adresats : Adresat.GetAllAdresats(Adresat.TypOrgJ.Pobocka);

            // When RolePoVystupu is configured, the start of the window is moved back by
            // PocetMesicuRolePoVystupu months (0 if unset), so people who left within that many
            // months still match. For example, with a setting of 3 the start moves back three
            // months, and it is clamped at minDatum.
            if (platna_od != null &&
                AppConfiguration.GetAppSetting("RolePoVystupu", "") != "")
            {
                var pocMesicu = AppConfiguration.GetAppSetting<int>("PocetMesicuRolePoVystupu", 0);

                platna_od = platna_od.Value.AddMonths(-pocMesicu);

                var minDatum = new DateTime(1900, 1, 1);
                if (platna_od < minDatum)
                    platna_od = minDatum;
            }

            if (platna_od != null)
            {
                // Keeps employees whose datum_vystupu and datum_ukonc are each either unset or on
                // or after the start of the window.
                cache = cache.Where(c => (!c.datum_vystupu.HasValue || c.datum_vystupu >= platna_od) 
                                         && (!c.datum_ukonc.HasValue || c.datum_ukonc >= platna_od));
            }

            if (platna_do != null)
            {
                // Keeps employees whose k_datum_nastupu and p_datum_nastupu are each either unset
                // or on or before the end of the window.
                cache = cache.Where(c => (!c.k_datum_nastupu.HasValue || c.k_datum_nastupu <= platna_do) 
                    && (!c.p_datum_nastupu.HasValue || c.p_datum_nastupu <= platna_do));
            }

            // Counts groups handled by the org-unit cases. The VP, Profese and Manager cases
            // filter without incrementing it, so recipients made up only of those types give an
            // empty result.
            var i = 0;
            // Recipients are grouped by typ_org_j, and each group's filter is chained onto cache.
            // An employee must therefore match every type present (AND across types), but only one
            // listed id within a type (OR within a type).
            adresats.Distinct()
                .GroupBy(a => a.typ_org_j)
                .Select(g => new
                {
                    PobChil = g.Key,
                    Adresats = g.Select(x => x.org_j)
                })
                .ToList()
                .ForEach(org_js =>
                {
                    // The setting name is "OnlyInnerOrg" followed by the enum name, for example
                    // OnlyInnerOrgPodnik. It chooses which branch the Podnik, Misto, Je, Str and
                    // StrPodniku filters use.
                    bool inner_only = AppConfiguration.GetAppSetting<bool>("OnlyInnerOrg" + org_js.PobChil);

                    switch (org_js.PobChil)
                    {
                        case Adresat.TypOrgJ.Divize:
                            // k_cis_divize is split on commas, trimmed and parsed. For example,
                            // "3, 7,x" gives 3 and 7, and the employee matches if either is among
                            // the group's parsed org_j values.
                            cache = cache.Where(c => c.k_cis_divize != null && c.k_cis_divize.ToInt().Any(k => org_js.Adresats.ToInt().Contains(k)));
                            i++;
                            break;
                        case Adresat.TypOrgJ.Skupina:
                            // Unlike the other cases, skupina ids are compared as raw strings
                            // without trimming or parsing.
                            cache = cache.Where(c => c.k_skup_str != null && c.k_skup_str.ToString().Split(',').Any(k => org_js.Adresats.Contains(k)));
                            i++;
                            break;
                        case Adresat.TypOrgJ.Kmen:
                            cache = cache.Where(c => c.kmen_str != null && c.kmen_str.ToInt().Any(k => org_js.Adresats.ToInt().Contains(k)));
                            i++;
                            break;
                        case Adresat.TypOrgJ.Podnik:
                            // An employee also matches when k_pobocka holds one of the listed ids,
                            // whatever inner_only says.
                            cache = cache.Where(c => (inner_only
                                ? c.id_podniku != null && c.id_podniku.ToInt().Any(k => org_js.Adresats.ToInt().Contains(k))
                                : c.id_podniku != null && c.id_podniku.ToInt().OfType<int?>().Any(k => k.HasValue && org_js.Adresats.ToInt().Contains(k.Value)))
                                || (c.k_pobocka != null && c.k_pobocka.ToInt().Any(k => org_js.Adresats.ToInt().Contains(k))));
                            i++;
                            break;
                        // Same pattern as Podnik, using id_mista, with k_pobocka as the
                        // alternative match.
                        case Adresat.TypOrgJ.Misto:
                            cache = cache.Where(c => (inner_only
                                ? c.id_mista != null && c.id_mista.ToInt().Any(k => org_js.Adresats.ToInt().Contains(k))
                                : c.id_mista != null && c.id_mista.OfType<int?>().Any(k => k.HasValue && org_js.Adresats.ToInt().Contains(k.Value)))
                                || (c.k_pobocka != null && c.k_pobocka.ToInt().Any(k => org_js.Adresats.ToInt().Contains(k))));
                            i++;
                            break;
                        case Adresat.TypOrgJ.Je:
                            cache = cache.Where(c => (inner_only
                                ? c.id_je != null && c.id_je.ToInt().Any(k => org_js.Adresats.ToInt().Contains(k))
                                : c.id_je != null && c.id_je.OfType<int?>().Any(k => k.HasValue && org_js.Adresats.ToInt().Contains(k.Value)))
                                || (c.k_pobocka != null && c.k_pobocka.ToInt().Any(k => org_js.Adresats.ToInt().Contains(k))));
                            i++;
                            break;
                        case Adresat.TypOrgJ.Str:
                            cache = cache.Where(c => (inner_only
                                ? c.id_str != null && c.id_str.ToInt().Any(k => org_js.Adresats.ToInt().Contains(k))
                                : c.id_str != null && c.id_str.OfType<int?>().Any(k => k.HasValue && org_js.Adresats.ToInt().Contains(k.Value)))
                                || (c.k_pobocka != null && c.k_pobocka.ToInt().Any(k => org_js.Adresats.ToInt().Contains(k))));
                            i++;
                            break;
                        case Adresat.TypOrgJ.StrPodniku:
                            cache = cache.Where(c => (inner_only
                                ? c.id_str_podniku != null && c.id_str_podniku.ToInt().Any(k => org_js.Adresats.ToInt().Contains(k))
                                : c.id_str_podniku != null && c.id_str_podniku.OfType<int?>().Any(k => k.HasValue && org_js.Adresats.ToInt().Contains(k.Value)))
                                || (c.k_pobocka != null && c.k_pobocka.ToInt().Any(k => org_js.Adresats.ToInt().Contains(k))));
                            i++;
                            break;
                        // Each VP case matches parsed ids but leaves i unchanged.
                        case Adresat.TypOrgJ.VPDivize:
                            cache = cache.Where(c => c.VPDivize != null && c.VPDivize.ToInt().Any(k => org_js.Adresats.ToInt().Contains(k)));
                            break;
                        case Adresat.TypOrgJ.VPSkupina:
                            cache = cache.Where(c => c.VPSkupina != null && c.VPSkupina.ToInt().Any(k => org_js.Adresats.ToInt().Contains(k)));
                            break;
                        case Adresat.TypOrgJ.VPUsek:
                            cache = cache.Where(c => c.VPUsek != null && c.VPUsek.ToInt().Any(k => org_js.Adresats.ToInt().Contains(k)));
                            break;
                        case Adresat.TypOrgJ.VPUtvar:
                            cache = cache.Where(c => c.VPUtvar != null && c.VPUtvar.ToInt().Any(k => org_js.Adresats.ToInt().Contains(k)));
                            break;
                        // org_j values are parsed as decimals and compared directly with os_cislo.
                        // Values that fail to parse are dropped.
                        case Adresat.TypOrgJ.Profese:
                        case Adresat.TypOrgJ.Manager:
                            cache = cache.Where(c => org_js.Adresats.ToDecimal().Contains(c.os_cislo));
                            break;

                        default:
                            break;
                    }

                });

            if (i == 0) return retval;

            // Query execution happens here, when the chained filters are enumerated inside the
            // grouping overload.
            return GetZamestnanci(cache);
        }
        /// <summary>
        /// Defaults to no date bounds and returns the distinct os_cislo values of the matched
        /// employees.
        /// </summary>
        public static List<decimal> GetOsCisla(this IEnumerable<Adresat> adresats, DateTime? platna_od = null, DateTime? platna_do = null)
        {
            return adresats.GetZamestnanci(platna_od, platna_do)?.Select(x => x.os_cislo)?.Distinct()?.ToList() ?? new List<decimal>();
        }

        /// <summary>
        /// Every bulletin must have an id, because id.Value is read for each one. The return value
        /// sums the results of the updates and of each Save call.
        /// </summary>
        public static int SaveStats(this IEnumerable<Bulletin> aBulletins,decimal aOsCislo, bool aZobrazeno, bool aPrecteno)
        {
            var ret = 0;

            var osCislo = aOsCislo;

            var param = new ParametryPrikazu()
            {
                new VelmeZo("id_bull", DbType.Int32, aBulletins.Select(x=>x.id.Value).ToList()),
                new VelmeZo("os_cislo", DbType.Decimal, osCislo),
            };

            // Loads this person's existing stats rows for all the given bulletins in one query.
            var stats = SqlPrikaz.ExecuteCommand("SELECT * FROM bulletin_stats WHERE id_bull IN (@id_bull) AND os_cislo = @os_cislo", true, ref param)
                .ToList<Stat>();

            // Selects only rows where a requested column is still null, so dates already recorded
            // are never overwritten.
            var updateAble = stats.FindAll(x => (aZobrazeno && x.zobrazeno == null) || (aPrecteno && x.precteno == null));
            if (updateAble.Count > 0)
            {
                var columns = new List<string>();

                // Column names come only from these two literals, which are then concatenated into
                // the UPDATE statement.
                if (aZobrazeno) columns.Add("zobrazeno");
                if (aPrecteno) columns.Add("precteno");

                var param2 = new ParametryPrikazu()
                    {
                        new VelmeZo("id", DbType.Int32, updateAble.Select(x=>x.id.Value).ToList()),
                        new VelmeZo("today", DbType.Date, DateTime.Now),
                    };

                // Runs one UPDATE per requested column. The IS NULL condition skips rows where
                // that column is already set, for example a row whose zobrazeno is filled when
                // only precteno was null.
                foreach (var col in columns)
                {
                    var stm = "UPDATE bulletin_stats SET " + col + " = @today WHERE id IN (@id) AND " + col + " IS NULL";
                    ret += SqlPrikaz.ExecuteNonQuery(stm, ref param2, true);
                }
            }

            // Bulletins with no existing row for this person get a new Stat carrying the current
            // time for each requested flag.
            aBulletins.ToList().FindAll(x => !stats.Exists(y => y.id_bull == x.id))
                .Select(z => new Stat()
                {
                    id_bull = z.id,
                    os_cislo = osCislo,
                    zobrazeno = aZobrazeno ? DateTime.Now : (DateTime?)null,
                    precteno = aPrecteno ? DateTime.Now : (DateTime?)null,
                })
                .ToList()
                .ForEach(w =>
                {
                    ret += w.Save();
                });

            return ret;
        }

        /// <summary>
        /// Uses Globals.OsCisloAktUser as the person.
        /// </summary>
        public static int SaveStats(this IEnumerable<Bulletin> aBulletins, bool aZobrazeno, bool aPrecteno)
        {
            var osCislo = Globals.OsCisloAktUser;
            return aBulletins.SaveStats(osCislo, aZobrazeno, aPrecteno);
        }

        /// <summary>
        /// Strings that fail int.TryParse are dropped silently. Order and duplicates are kept.
        /// </summary>
        private static List<int> ToInt(this IEnumerable<string> list)
        {
            var ret = new List<int>();
            list.ToList().ForEach(r =>
            {
                if (int.TryParse(r, out var value)) ret.Add(value);
            });
            return ret;
        }

        /// <summary>
        /// Drops nulls, so a null input value yields an empty list.
        /// </summary>
        private static List<int> ToInt(this IEnumerable<int?> list)
        {
            return list.Where(r => r.HasValue).Select(r => r.Value).ToList();
        }

        private static List<int> ToInt(this int? value)
        {
            return new List<int?> { value }.ToInt();
        }

        /// <summary>
        /// Splits on commas and trims each part before parsing. For example, "4, 9, ,a" gives 4 and
        /// 9.
        /// </summary>
        private static List<int> ToInt(this string list)
        {
            return list.Split(',').Select(r => r.Trim()).ToInt();
        }

        /// <summary>
        /// Uses decimal.TryParse with the current culture and drops values that fail to parse.
        /// </summary>
        private static List<decimal> ToDecimal(this IEnumerable<string> list)
        {
            var ret = new List<decimal>();
            list.ToList().ForEach(r =>
            {
                if (decimal.TryParse(r, out var value)) ret.Add(value);
            });
            return ret;
        }

        /// <summary>
        /// Marks the bulletin as read for the current user. Returns false when nothing was updated
        /// or saved, for example when it was already marked read.
        /// </summary>
        public static bool SaveReadStats(int id)
        {
            return new List<Bulletin>() { Bulletin.GetBulletin(id) }.SaveStats(false, true) > 0;
        }

        /// <summary>
        /// Checks the bulletin's loaded Stats for a row belonging to os_cis with precteno set.
        /// </summary>
        public static bool Precteno(decimal os_cis, int id)
        {
            return Bulletin.GetBulletin(id).Stats.Exists(s => s.os_cislo == os_cis && s.precteno != null);
        }
    }
}
