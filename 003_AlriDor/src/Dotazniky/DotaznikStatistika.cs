/*
 * Describes who a record is addressed to: an organizational unit type plus a unit identifier,
 * joined into a text key of the form "type_unit". GetSQLCondicion looks up one employee's own
 * units and builds a WHERE fragment that matches rows addressed to that employee or to nobody in
 * particular. GetAllAdresats lists every unit valid today, for selection. Stat saves per-employee
 * view and read timestamps in bulletin_stats, writes JSON through an info blob, and loads stored
 * answers for one bulletin.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;
using AlriDor.Extensions;

#pragma warning disable 1591  // Suppress the "XML documentation not defined" warning

namespace AlriDor.Dotazniky
{
    [Serializable]
    public class Adresat
    {
        public Adresat()
        { }

        /// <summary>
        /// Parses a key made by the key property, e.g. "20_A_1" gives Stredisko with org_j "A_1",
        /// because the remaining parts are joined back with "_". A key with no "_" or a non-numeric
        /// first part leaves the defaults (OsCislo, null org_j).
        /// </summary>
        public Adresat(string key)
        {
            var keys = key.Split('_').ToList();
            if (keys.Count > 1 && short.TryParse(keys[0], out short typ))
            {
                // The cast does not check the enum, so "7_x" gives type 7, which nazev_typ reports
                // as "Jednotka".
                typ_org_j = (TypOrgJ)typ;
                keys.RemoveAt(0);
                org_j = string.Join("_", keys);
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
        /// Picks a resource text per type and passes it to ZmenaTextu; any value outside the enum
        /// falls to the fixed "Jednotka".
        /// </summary>
        public string nazev_typ
        {
            get
            {
                switch (typ_org_j)
                {
                    case TypOrgJ.OsCislo: return AlriDor.Obecne.ReadGlobalResource.ZmenaTextu("[%Zaměstnanec%]");
                    case TypOrgJ.PracMisto: return AlriDor.Obecne.ReadGlobalResource.ZmenaTextu("[%Pracovní místo%]");
                    case TypOrgJ.PracPoz: return AlriDor.Obecne.ReadGlobalResource.ZmenaTextu("[%Pracovní pozice%]");
                    case TypOrgJ.Stredisko: return AlriDor.Obecne.ReadGlobalResource.ZmenaTextu("[%Středisko%]");
                    case TypOrgJ.Divize: return AlriDor.Obecne.ReadGlobalResource.ZmenaTextu("[%Divize%]");
                    case TypOrgJ.SkupStr: return AlriDor.Obecne.ReadGlobalResource.ZmenaTextu("[%Skupina středisek%]");
                    case TypOrgJ.Pobocka: return AlriDor.Obecne.ReadGlobalResource.ZmenaTextu("[%Pobočka%]");
                    case TypOrgJ.Podnik: return AlriDor.Obecne.ReadGlobalResource.ZmenaTextu("[%Podnik%]");
                    default: return "Jednotka";
                }
            }
        }

        /// <summary>
        /// Inverse of the string constructor: type Stredisko and unit "A_1" give "20_A_1", which
        /// parses back to the same pair.
        /// </summary>
        public string key { get { return (short)typ_org_j + "_" + org_j; } }

        /// <summary>
        /// Starts with a clause for rows with no unit, then adds one clause per distinct (type,
        /// unit) pair of the employee. With no matching employee the result is just "( (t.typ_org_j
        /// IS NULL AND t.org_j IS NULL) )" after the trailing " OR " is cut.
        /// </summary>
        public static string GetSQLCondicion(decimal os_cislo, string table_name)
         {
            //výsledný SQL libovolného záznamu uživatele
            string ret = "(" + table_name + ".typ_org_j IS NULL AND " + table_name + ".org_j IS NULL) OR ";
            List<Tuple<short, string>> listOfQuerries = new List<Tuple<short, string>>();

            string select = "SELECT z.os_cislo, p.id_pracmist, z.kmen_str, ks.cis_divize AS ks_cis_divize, ks.skup_str AS ks_skup_str, ks.pobocka AS ks_pobocka," +
                            " p.prac_str, ps.cis_divize, ps.skup_str, ps.pobocka, z.id_podniku FROM pracovnici z" +
                            " LEFT OUTER JOIN prac_pom p ON p.os_cislo = z.os_cislo" +
                            " LEFT OUTER JOIN stred ks ON ks.str = z.kmen_str" +
                            " LEFT OUTER JOIN stred ps ON ps.str = p.prac_str" +
                            " WHERE z.os_cislo = @os_cislo";

            // The employee number goes in as a parameter; only table_name is spliced into the
            // text.
            var parametry = new Data.ParametryPrikazu() { { new Data.VelmeZo("os_cislo", DbType.Decimal, os_cislo) } };

            var vzor = new
            {
                os_cislo = 0M,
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
            };

            // The join to prac_pom can return several rows, one per employment, so pairs repeat;
            // the helper drops duplicates.
            foreach (var r in Data.SqlPrikaz.ExecuteCommand(select, true, ref parametry).ToList(vzor))
            {
                // The literal numbers here must match the TypOrgJ values, since the SQL stores the
                // numeric type.
                int typ = 0;  //OsCislo
                decimal cislo = r.os_cislo;
                _addToListOfQuerries(ref listOfQuerries, (short)typ, cislo.ToString());

                typ = 10;  //PracMisto
                // The same workplace id is added under both PracMisto and PracPoz, because
                // GetAllAdresats files prac_mist rows under either type by systemovy_typ.
                _addToListOfQuerries(ref listOfQuerries, (short)typ, r.id_pracmist?.ToString());

                typ = 11;  //PracPoz
                _addToListOfQuerries(ref listOfQuerries, (short)typ, r.id_pracmist?.ToString());

                typ = 20;  //Stredisko
                _addToListOfQuerries(ref listOfQuerries, (short)typ, r.kmen_str);

                typ = 30;  //Divize
                _addToListOfQuerries(ref listOfQuerries, (short)typ, r.ks_cis_divize?.ToString());

                typ = 40;  //SkupStr
                 _addToListOfQuerries(ref listOfQuerries, (short)typ, r.ks_skup_str?.ToString());

                typ = 50;  //Pobočka
                _addToListOfQuerries(ref listOfQuerries, (short)typ, r.ks_pobocka?.ToString());

                typ = 20;  //Stredisko
                _addToListOfQuerries(ref listOfQuerries, (short)typ, r.prac_str);

                typ = 30;  //Divize
                _addToListOfQuerries(ref listOfQuerries, (short)typ, r.cis_divize?.ToString());

                typ = 40;  //SkupStr
                _addToListOfQuerries(ref listOfQuerries, (short)typ, r.skup_str?.ToString());

                typ = 50;  //Pobočka
                _addToListOfQuerries(ref listOfQuerries, (short)typ, r.pobocka?.ToString());

                typ = 60;  //Podnik
                // id_podniku is not nullable, so the company clause is added for every row.
                _addToListOfQuerries(ref listOfQuerries, (short)typ, r.id_podniku.ToString());
            }
            // Each clause is bracketed and followed by " OR "; the last four characters are
            // removed next.
            listOfQuerries.ForEach(x => { ret += ("( " + _querryToString(x,table_name) + ") OR "); });

            ret = "( " + ret.Substring(0, ret.Length - 4) + " )";
            return ret;
        }


        //**Pomocné metody, které přidá do listOfQuerries text pro SQL dotaz který vrací ňákou jednotku pro zadaný typ a OS číslo.
        static void _addToListOfQuerries(ref List<Tuple<short, string>> list, short typ, string jednotka)
        {
            // Skips null units (missing joins) and pairs already present; the unit text is
            // compared case-sensitively.
            if (jednotka != null && !list.Exists(x => x.Item1.Equals(typ) && x.Item2.Equals(jednotka)))
            {
                list.Add(new Tuple<short, string>(typ, jednotka));
            }
        }

        static string _querryToString(Tuple<short, string> item, string table_name)
        {
            // The type goes in as a number and the unit as a literal with single quotes doubled;
            // table_name is inserted as given.
            return table_name + ".typ_org_j = " + item.Item1 + " AND "+ table_name +".org_j = " + "'" + item.Item2.Replace("'", "''") + "'";
        }

        public enum TypOrgJ : short
        { 
            OsCislo,
            PracMisto = 10,
            PracPoz = 11,
            Stredisko = 20,
            Divize = 30,
            SkupStr = 40,
            Pobocka = 50,
            Podnik = 60
        }

        /// <summary>
        /// Every query uses today's date (k_datu) to keep only employees, workplaces and centres
        /// valid now.
        /// </summary>
        public static List<Adresat> GetAllAdresats()
        {
            var parametry = new Data.ParametryPrikazu() { { new Data.VelmeZo("k_datu", DbType.DateTime, DateTime.Now.Date) } };

            var zam = Data.SqlPrikaz.ExecuteCommand("SELECT z.os_cislo, z.jmeno, z.prijmeni FROM pracovnici z" +
                                                    " WHERE (z.datum_nastupu <= @k_datu OR z.datum_nastupu IS NULL)" +
                                                    " AND (z.datum_vystupu >= @k_datu OR z.datum_vystupu IS NULL)", true, ref parametry)
                                .ToList(new { os_cislo = 0M, jmeno = "", prijmeni = "" }).
                                Select(z => new Adresat(Adresat.TypOrgJ.OsCislo, z.os_cislo.ToString()) { nazev = z.prijmeni + " " + z.jmeno });

            // NabidkaPracMist selects which systemovy_typ values of prac_mist are offered.
            string max_pracmist = Funkce.Parametr_cti.Get("NabidkaPracMist");

            string sql_pm = "SELECT m.id_pracmist AS id, m.cis_pracmist AS cislo, m.naz_pracmist AS nazev, m.systemovy_typ AS typ FROM prac_mist m" +
                            " WHERE (m.datum_od <= @k_datu OR m.datum_od IS NULL) AND (m.datum_do >= @k_datu OR m.datum_do IS NULL) ";

            /*dle hodnoty konstanty VB NabidkaPracMist omezíme získání v načítání pracovních pozic a míst do tabulky  */
            List<string> t = new List<string>();
            t.Add("1");
            t.Add("4");
            t.Add("5");
            // "1", "4" or "5" allows types 2 and 3, "2" allows only 3, and any other value, null
            // included, allows only 2.
            sql_pm += (t.Contains(max_pracmist) ? "AND (m.systemovy_typ = 2 OR m.systemovy_typ = 3) "
                                            : (max_pracmist == "2" ? "AND m.systemovy_typ = 3 "
                                                                : "AND m.systemovy_typ = 2 "));

            var pm = Data.SqlPrikaz.ExecuteCommand(sql_pm, true, ref parametry).
                                    ToList(new { id = 0, cislo = "", nazev = "", typ = 0 }).
                                    Select(m => new Adresat(m.typ == 2 ? Adresat.TypOrgJ.PracPoz : Adresat.TypOrgJ.PracMisto, m.id.ToString()) { nazev = m.cislo + " " + m.nazev });

            string sql = "SELECT s.str, s.nazev, d.cis_divize, d.naz_divize, ss.skup_str, ss.skup_nazev, p.pobocka, p.nazev AS p_nazev FROM stred s" +
                        " LEFT OUTER JOIN divize d ON d.cis_divize = s.cis_divize" +
                        " LEFT OUTER JOIN skup_stred ss ON ss.skup_str = s.skup_str" +
                        " LEFT OUTER JOIN pobocky p ON p.pobocka = s.pobocka" +
                        " WHERE (s.plati_od <= @k_datu OR s.plati_od IS NULL) AND (s.plati_do >= @k_datu OR s.plati_do IS NULL) ";

            var str = Data.SqlPrikaz.ExecuteCommand(sql, true, ref parametry).
                        ToList(new { str = "", nazev = "", cis_divize = (int?)null, naz_divize = "", skup_str = (int?)null, skup_nazev = "", pobocka = (int?)null, p_nazev = "" });

            // Each centre yields its own entry, while divisions, groups and branches are grouped
            // so each appears once.
            var str_s = str.Select(s => new Adresat(Adresat.TypOrgJ.Stredisko, s.str) { nazev = s.nazev });
            // The division name is taken from the first centre in the group; centres without a
            // division are left out.
            var str_d = str.Where(s => s.cis_divize.HasValue).GroupBy(s => s.cis_divize).Select(d => new Adresat(Adresat.TypOrgJ.Divize, d.Key.ToString()) { nazev = d.FirstOrDefault()?.naz_divize });
            var str_ss = str.Where(s => s.skup_str.HasValue).GroupBy(s => s.skup_str).Select(d => new Adresat(Adresat.TypOrgJ.SkupStr, d.Key.ToString()) { nazev = d.FirstOrDefault()?.skup_nazev });
            var str_p = str.Where(s => s.pobocka.HasValue).GroupBy(s => s.pobocka).Select(d => new Adresat(Adresat.TypOrgJ.Pobocka, d.Key.ToString()) { nazev = d.FirstOrDefault()?.p_nazev });

            // Lists companies linked to persons whose type is 'vl' or 'sh'; the date parameter is
            // passed but not referenced.
            var pods = Data.SqlPrikaz.ExecuteCommand("SELECT o.id_podniku, o.nazev FROM osoby_typ ot" +
                                                    " INNER JOIN osoby o ON o.id_osoby = ot.id_osoby" +
                                                    " WHERE ot.typ = 'vl' OR ot.typ = 'sh'", true, ref parametry)
                            .ToList(new { id_podniku = 0, nazev = "" }).Select(p => new Adresat(Adresat.TypOrgJ.Podnik, p.id_podniku.ToString()) { nazev = p.nazev });

            // Adresat keeps reference equality, so Union removes none of these newly built
            // objects. Sorting by type descending puts companies (60) first and employees (0)
            // last, each group by name.
            return zam.Union(pm).Union(str_s).Union(str_d).Union(str_ss).Union(str_p).Union(pods).OrderByDescending(x => (short)x.typ_org_j).ThenBy(x => x.nazev).ToList();
        }
    }

    /// <summary>
    /// One bulletin_stats row: when a bulletin was shown to and read by an employee, plus the
    /// answer link.
    /// </summary>
    public class Stat
    {
        public int? id { get; set; }
        public int? id_bull { get; set; }
        public decimal? os_cislo { get; set; }
        public string os_cis_hash { get; set; }
        public DateTime? zobrazeno { get; set; }
        public DateTime? precteno { get; set; }
        /// <summary>
        /// Only rows with this set are returned by SeznamOdpovedi.
        /// </summary>
        public int? id_odpovedi { get; set; }
        /// <summary>
        /// Not a column of the insert or update; filled by SeznamOdpovedi.
        /// </summary>
        public string json_odpovedi { get; set; }

        /// <summary>
        /// Inserts when id is empty and stores the generated id on the object, otherwise updates
        /// the timestamps of the existing row. Returns the id either way.
        /// </summary>
        public int Save()
        {
            var parametry = new Data.ParametryPrikazu() { { new Data.VelmeZo("id", DbType.Int32, id) }, 
                                                          { new Data.VelmeZo("bull", DbType.Int32, id_bull) },
                                                          { new Data.VelmeZo("os_cislo", DbType.Decimal, os_cislo) }, 
                                                          { new Data.VelmeZo("zobrazeno", DbType.DateTime, zobrazeno) }, 
                                                          { new Data.VelmeZo("precteno", DbType.DateTime, precteno) } };
            if (!id.HasValue)
            {
                // {0} marks where InsertWithSerial places the generated id value.
                string sql = "INSERT INTO bulletin_stats(id, id_bull, os_cislo, zobrazeno, precteno) VALUES({0}, @bull, @os_cislo, @zobrazeno, @precteno)";
                id = Data.SqlPrikaz.InsertWithSerial(sql, "bulletin_stats", "id", ref parametry);
            }
            else
            {
                // The row must also match bulletin and employee, so changing id_bull or os_cislo
                // on a loaded object makes the update affect no row.
                Data.SqlPrikaz.ExecuteNonQuery("UPDATE bulletin_stats SET zobrazeno = @zobrazeno, precteno = @precteno WHERE id = @id AND id_bull = @bull AND os_cislo = @os_cislo", ref parametry);
            }

            return (int)id;
        }

        public static void Update(string json, int? idBull)
        {
            // The JSON is stored as UTF-16 bytes (Encoding.Unicode) with that code page; null or
            // empty text stores null. The current user is taken from Globals.OsCislo, and idBull
            // is a local copy, so any id written back by ref does not reach the caller.
            Data.SqlPrikaz.SaveByteToInfoBlob(ref idBull, Globals.OsCislo, null, 86, null, null,
                                              string.IsNullOrEmpty(json) ? null : Encoding.Unicode.GetBytes(json),
                                              true, Encoding.Unicode.CodePage, 1, "json");
        }

        /// <summary>
        /// Deletes by id alone and returns the count of deleted rows.
        /// </summary>
        public int Delete()
        {
            var parametry = new Data.ParametryPrikazu() { { new Data.VelmeZo("id", DbType.Int32, id) } };
            return Data.SqlPrikaz.ExecuteNonQuery("DELETE FROM bulletin_stats WHERE id = @id", ref parametry);
        }

        /// <summary>
        /// The bulletin id is an int, so concatenating it yields only digits.
        /// </summary>
        public static List<Stat> SeznamOdpovedi(int id_ankety)
        {
            var stats = Data.SqlPrikaz.ExecuteCommand("SELECT * FROM bulletin_stats where id_odpovedi IS NOT NULL and id_bull=" + id_ankety).ToList<Stat>();
            foreach (var stat in stats)
            {
                // The cast holds because the query excludes null id_odpovedi; one LoadOdpovedi
                // call runs per row.
                stat.json_odpovedi = Dotaznik.LoadOdpovedi((int)stat.id_odpovedi);
            }
            return stats;
        }

    }
}
