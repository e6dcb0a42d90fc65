/*
 * Models a bulletin recipient as an organisational unit, a type code plus a unit identifier, and
 * turns it to and from a string key such as "20_ABC". GetSQLCondicion reads one employee's
 * position, cost centre, division, centre group, branch and company from the database and turns
 * them into an SQL WHERE fragment. That fragment matches rows addressed to nobody in particular or
 * to any of those units. GetAllAdresats lists the units valid today, optionally limited to one
 * type, for choosing recipients.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

using AlriDor.Data;
using AlriDor.Extensions;

namespace AlriDor.Bulletin
{
    /// <summary>
    /// Holds the unit type and identifier, plus a display name that only GetAllAdresats fills in.
    /// </summary>
    [Serializable]
    public class Adresat
    {
        public Adresat() { }

        /// <summary>
        /// Parses the format produced by the key property, for example "20_A_B", which gives type
        /// 20 and unit "A_B". If the key has no underscore or its first part is not a short, both
        /// properties keep their defaults: type 0 (OsCislo) and a null unit.
        /// </summary>
        public Adresat(string key)
        {
            var list = key.Split('_').ToList();
            if (list.Count > 1 && short.TryParse(list[0], out short typ))
            {
                typ_org_j = (TypOrgJ)typ;
                // Only the first part is the type, so the remaining parts are joined back with
                // underscores; unit identifiers that contain "_" survive the round trip.
                list.RemoveAt(0);
                org_j = string.Join("_", list);
            }
        }
        public Adresat(TypOrgJ typ, string jednotka)
        {
            typ_org_j = typ;
            org_j = jednotka;
        }

        public TypOrgJ typ_org_j { get; set; }
        public string org_j { get; set; }

        public string nazev { get; set; }

        /// <summary>
        /// Localised label for the unit type. Enum members not listed here, such as Je or Profese,
        /// get the fixed text "Jednotka". Aliases such as Kmen share a listed value and so get that
        /// value's label.
        /// </summary>
        public string nazev_typ
        {
            get
            {
                switch (typ_org_j)
                {
                    case TypOrgJ.OsCislo:
                        return Obecne.ReadGlobalResource.ZmenaTextu("[%Zaměstnanec%]");
                    case TypOrgJ.PracMisto:
                        return Obecne.ReadGlobalResource.ZmenaTextu("[%Pracovní místo%]");
                    case TypOrgJ.PracPoz:
                        return Obecne.ReadGlobalResource.ZmenaTextu("[%Pracovní pozice%]");
                    case TypOrgJ.Stredisko:
                        return Obecne.ReadGlobalResource.ZmenaTextu("[%Středisko%]");
                    case TypOrgJ.Divize:
                        return Obecne.ReadGlobalResource.ZmenaTextu("[%Divize%]");
                    case TypOrgJ.SkupStr:
                        return Obecne.ReadGlobalResource.ZmenaTextu("[%Skupina středisek%]");
                    case TypOrgJ.Pobocka:
                        return Obecne.ReadGlobalResource.ZmenaTextu("[%Pobočka%]");
                    case TypOrgJ.Podnik:
                        return Obecne.ReadGlobalResource.ZmenaTextu("[%Podnik%]");
                    default:
                        return "Jednotka";
                }
            }
        }
        /// <summary>
        /// Inverse of the string constructor: the numeric type value, an underscore, then org_j.
        /// For example, PracPoz with unit "42" gives "11_42".
        /// </summary>
        public string key
        {
            get
            {
                return ((short)typ_org_j).ToString() + "_" + org_j;
            }
        }

        /// <summary>
        /// Builds a parenthesised OR of conditions on table_name.typ_org_j and table_name.org_j
        /// covering every unit the employee belongs to. The first condition always matches rows
        /// where both columns are NULL.
        /// </summary>
        public static string GetSQLCondicion(decimal os_cislo, string table_name)
        {
            // Because this first term always ends in " OR ", the final trim of four characters
            // always has something to remove, even when the employee is not found.
            string ret = "(" + table_name + ".typ_org_j IS NULL AND " + table_name + ".org_j IS NULL) OR ";

            List<Tuple<short, string>> list = new List<Tuple<short, string>>();
            const string qr = "SELECT z.os_cislo, p.id_pracmist, z.kmen_str, " +
                                       "ks.cis_divize AS ks_cis_divize, ks.skup_str AS ks_skup_str, ks.pobocka AS ks_pobocka, " +
                                       "p.prac_str, " +
                                       "ps.cis_divize, ps.skup_str, ps.pobocka, " +
                                       "z.id_podniku " +
                              "FROM pracovnici z " +
                              "LEFT OUTER JOIN prac_pom p ON p.os_cislo = z.os_cislo " +
                              "LEFT OUTER JOIN stred ks ON ks.str = z.kmen_str " +
                              "LEFT OUTER JOIN stred ps ON ps.str = p.prac_str " +
                              "WHERE z.os_cislo = @os_cislo";
            var param = new ParametryPrikazu
            {
                new VelmeZo("os_cislo", DbType.Decimal, os_cislo)
            };
            // The anonymous object only gives the row shape and column types for mapping. One row
            // comes back per prac_prom record, so several rows can occur for one employee.
            var zam = SqlPrikaz.ExecuteCommand(qr, true, ref param).ToList(new {
                                                                                   os_cislo = decimal.Zero,
                                                                                   id_pracmist = (int?)0,
                                                                                   kmen_str = "",
                                                                                   ks_cis_divize = (int?)0,
                                                                                   ks_skup_str = (int?)0,
                                                                                   ks_pobocka = (int?)0,
                                                                                   prac_str = "",
                                                                                   cis_divize = (int?)0,
                                                                                   skup_str = (int?)0,
                                                                                   pobocka = (int?)0,
                                                                                   id_podniku = 0
                                                                               });
            foreach (var z in zam)
            {
                // The employee can match at several levels at once. Duplicate pairs from several
                // rows are dropped by _addToListOfQuerries, and null values are skipped.
                _addToListOfQuerries(ref list, (short)TypOrgJ.OsCislo, z.os_cislo.ToString());
                _addToListOfQuerries(ref list, (short)TypOrgJ.PracMisto, z.id_pracmist?.ToString());
                // Both PracMisto and PracPoz are matched against the same id_pracmist, since both
                // kinds come from one prac_mist table (see GetAllAdresats).
                _addToListOfQuerries(ref list, (short)TypOrgJ.PracPoz, z.id_pracmist?.ToString());

                // Cost centre data is added twice: first from the home centre kmen_str with its
                // division, group and branch, then from the work centre prac_str. When both are
                // equal, the deduplication keeps one copy.
                _addToListOfQuerries(ref list, (short)TypOrgJ.Stredisko, z.kmen_str);
                _addToListOfQuerries(ref list, (short)TypOrgJ.Divize, z.ks_cis_divize?.ToString());
                _addToListOfQuerries(ref list, (short)TypOrgJ.SkupStr, z.ks_skup_str?.ToString());
                _addToListOfQuerries(ref list, (short)TypOrgJ.Pobocka, z.ks_pobocka?.ToString());

                _addToListOfQuerries(ref list, (short)TypOrgJ.Stredisko, z.prac_str);
                _addToListOfQuerries(ref list, (short)TypOrgJ.Divize, z.cis_divize?.ToString());
                _addToListOfQuerries(ref list, (short)TypOrgJ.SkupStr, z.skup_str?.ToString());
                _addToListOfQuerries(ref list, (short)TypOrgJ.Pobocka, z.pobocka?.ToString());

                _addToListOfQuerries(ref list, (short)TypOrgJ.Podnik, z.id_podniku.ToString());
            }

            list.ForEach(x => ret += "( " + _querryToString(x, table_name) + ") OR ");
            // Removes the trailing " OR ". For example, an employee 5 with no other units gives "(
            // (t.typ_org_j IS NULL AND t.org_j IS NULL) OR ( t.typ_org_j = 0 AND t.org_j = '5')
            // )".
            ret = "( " + ret.Substring(0, ret.Length - 4) + " )";
            return ret;
        }
        /// <summary>
        /// Adds the (type, unit) pair only if the unit is not null and the exact pair is not in the
        /// list yet, which keeps the generated condition free of repeats.
        /// </summary>
        private static void _addToListOfQuerries(ref List<Tuple<short, string>> list, short typ, string jednotka)
        {
            if (jednotka != null && !list.Exists(x => x.Item1 == typ && x.Item2 == jednotka))
                list.Add(new Tuple<short, string>(typ, jednotka));
        }
        /// <summary>
        /// Single quotes in the unit value are doubled so it stays inside its SQL string literal.
        /// The type is written as a plain number.
        /// </summary>
        private static string _querryToString(Tuple<short, string> item, string table_name)
        {
            return (table_name + ".typ_org_j = " + item.Item1.ToString() + " AND " + table_name + ".org_j = " + "'" + item.Item2.Replace("'", "''") + "'");
        }

        public static List<Adresat> GetAllAdresats(TypOrgJ? typ = null)
        {
            var param = new ParametryPrikazu
            {
                new
                    VelmeZo("k_datu", DbType.Date, DateTime.Now.Date)
            };

            IEnumerable<Adresat> adrs = new List<Adresat>().AsEnumerable();

            // Type 0 is OsCislo. Employees count as active when today falls between the start and
            // leave dates, and a null date counts as open-ended.
            if (!typ.HasValue || (short)typ.Value == 0)
            {
                var qr = "SELECT z.os_cislo, z.jmeno, z.prijmeni FROM pracovnici z WHERE " +
                         "(z.datum_nastupu <= @k_datu OR z.datum_nastupu IS NULL) AND (z.datum_vystupu >= @k_datu OR z.datum_vystupu IS NULL)";
                adrs = adrs.Union(
                                  SqlPrikaz.ExecuteCommand(qr, true, ref param).ToList(new
                                                                                {
                                                                                    os_cislo = decimal.Zero,
                                                                                    jmeno = "",
                                                                                    prijmeni = ""
                                                                                })
                                            .Select(z => new
                                                        Adresat(TypOrgJ.OsCislo, z.os_cislo.ToString())
                                                        {
                                                            nazev = z.prijmeni + " " + z.jmeno + " (" +
                                                                    z.os_cislo +
                                                                    ")"
                                                        }));
            }

            if (!typ.HasValue || typ.Value == TypOrgJ.PracPoz || typ.Value == TypOrgJ.PracMisto)
            {
                // The NabidkaPracMist setting chooses the systemovy_typ values: "1", "4" or "5"
                // give types 2 and 3, "2" gives type 3 only, and any other value gives type 2
                // only.
                string nab_prac_m = Funkce.Parametr_cti.Get("NabidkaPracMist");
                var qr = "SELECT m.id_pracmist AS id, m.cis_pracmist AS cislo, m.naz_pracmist AS nazev, m.systemovy_typ AS typ " +
                         "FROM prac_mist m WHERE " +
                         "(m.datum_od <= @k_datu OR m.datum_od IS NULL) AND (m.datum_do >= @k_datu OR m.datum_do IS NULL) " +
                         (new List<string> { "1", "4", "5" }.Contains(nab_prac_m) ? "AND (m.systemovy_typ = 2 OR m.systemovy_typ = 3) " :
                          nab_prac_m == "2" ? "AND m.systemovy_typ = 3 " :
                                              "AND m.systemovy_typ = 2 ");
                // Rows with systemovy_typ 2 become PracPoz and every other row becomes PracMisto.
                // So a filter for either type can still return both, depending on the setting.
                adrs = adrs.Union(
                                  SqlPrikaz.ExecuteCommand(qr, true, ref param).ToList(new { id = 0, cislo = "", nazev = "", typ = 0 })
                                            .Select(m => new
                        Adresat(m.typ == 2 ? TypOrgJ.PracPoz : TypOrgJ.PracMisto, m.id.ToString())
                        { nazev = m.nazev + " (" + m.cislo + ")" }));
            }

            if (!typ.HasValue ||
                typ.Value == TypOrgJ.Stredisko ||
                typ.Value == TypOrgJ.Divize    ||
                typ.Value == TypOrgJ.SkupStr   ||
                typ.Value == TypOrgJ.Pobocka)
            {
                var qr = "SELECT s.str, s.nazev, d.cis_divize, d.naz_divize, ss.skup_str, ss.skup_nazev, p.pobocka, p.nazev AS p_nazev " +
                         "FROM stred s " +
                         "LEFT OUTER JOIN divize       d  ON d.cis_divize  = s.cis_divize " +
                         "LEFT OUTER JOIN skup_stred   ss ON ss.skup_str   = s.skup_str " +
                         "LEFT OUTER JOIN pobocky      p  ON p.pobocka     = s.pobocka " +
                         "WHERE (s.plati_od <= @k_datu OR s.plati_od IS NULL) AND (s.plati_do >= @k_datu OR s.plati_do IS NULL) ";
                // One cost centre query feeds four kinds of unit. Division, group and branch are
                // derived from the centres valid today, so a division with no valid centre does
                // not appear.
                var adrs2 = SqlPrikaz.ExecuteCommand(qr, true, ref param)
                                     .ToList(new
                                             {
                                                 str = "",
                                                 nazev = "",
                                                 cis_divize = (int?)null,
                                                 naz_divize = "",
                                                 skup_str = (int?)null,
                                                 skup_nazev = "",
                                                 pobocka = (int?)null,
                                                 p_nazev = ""
                                             });

                if (!typ.HasValue || typ.Value == TypOrgJ.Stredisko)
                {
                    adrs = adrs.Union(adrs2.Select(s => new
                        Adresat(TypOrgJ.Stredisko, s.str) {nazev = s.nazev + " (" + s.str + ")"}));
                }

                if (!typ.HasValue || typ.Value == TypOrgJ.Divize)
                {
                    // Centres are grouped by division number, and the name shown is the one on the
                    // first centre row of each group. Centres without a division are skipped.
                    adrs = adrs.Union(adrs2.Where(s => s.cis_divize.HasValue).GroupBy(s => s.cis_divize)
                                           .Select(d => new
                                                        Adresat(TypOrgJ.Divize, d.Key.ToString())
                                                        {
                                                            nazev = d.FirstOrDefault()?.naz_divize + " ("
                                                                  + d.FirstOrDefault()?.cis_divize + ")"
                                                        }));
                }

                if (!typ.HasValue || typ.Value == TypOrgJ.SkupStr)
                {
                    adrs = adrs.Union(adrs2.Where(s => s.skup_str.HasValue).GroupBy(s => s.skup_str)
                                           .Select(d => new
                                                        Adresat(TypOrgJ.SkupStr, d.Key.ToString())
                                                        {
                                                            nazev = d.FirstOrDefault()?.skup_nazev + " ("
                                                                  + d.FirstOrDefault()?.skup_str + ")"
                                                        }));
                }

                if (!typ.HasValue || typ.Value == TypOrgJ.Pobocka)
                {
                    adrs = adrs.Union(adrs2.Where(s => s.pobocka.HasValue).GroupBy(s => s.pobocka)
                                           .Select(d => new
                                                        Adresat(TypOrgJ.Pobocka, d.Key.ToString())
                                                        {
                                                            nazev = d.FirstOrDefault()?.p_nazev + " ("
                                                                  + d.FirstOrDefault()?.pobocka + ")"
                                                        }));
                }
            }

            // This query does not use @k_datu; it lists companies whose osoby_typ is 'vl' or 'sh',
            // without any date filter.
            if (!typ.HasValue || typ.Value == TypOrgJ.Podnik)
            {
                var qr = "SELECT o.id_podniku, o.nazev FROM osoby_typ ot " +
                         "INNER JOIN osoby o ON o.id_osoby = ot.id_osoby " +
                         "WHERE ot.typ = 'vl' OR ot.typ = 'sh'";
                adrs = adrs.Union(
                                  SqlPrikaz.ExecuteCommand(qr, true, ref param).ToList(new { id_podniku = 0, nazev = "" })
                                            .Select(p => new
                        Adresat(TypOrgJ.Podnik, p.id_podniku.ToString())
                        {
                            nazev = p.nazev + " (" + p.id_podniku + ")"
                        }));
            }

            // Sorts by descending type value, so companies (60) come first and employees (0) last,
            // then by display name within each type.
            return adrs.OrderByDescending(x => (short)x.typ_org_j).ThenBy(x => x.nazev).ToList();
        }

        /// <summary>
        /// Numeric codes stored in typ_org_j and used in key. Kmen, Skupina and Misto are aliases
        /// with the same values as Stredisko, SkupStr and PracMisto, so they produce the same keys
        /// and conditions.
        /// </summary>
        public enum TypOrgJ : short
        {
            OsCislo = 0,

            PracMisto = 10,
            PracPoz = 11,

            Stredisko = 20,
            Divize = 30,
            SkupStr = 40,
            Pobocka = 50,
            Podnik = 60,
            Kmen = Stredisko, Skupina = SkupStr, Misto = PracMisto, Je = 70, Str = 80, StrPodniku = 90, VPDivize = 100, VPSkupina = 101, VPUsek = 102, VPUtvar = 103, Profese = 110, Manager = 120,
        }
    }
}
