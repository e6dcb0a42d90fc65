/*
 * Maps organisational-unit type codes to display labels and loads the matching unit lists from the
 * database. The lists are names of work centres (code 4) or centre groups (code 5), a centre
 * catalogue joined with division, group and branch, one employment's centre and group, and the
 * centres and groups of employees visible to the current user in a given month. Codes 4 and 5 are
 * the keys the query methods share. Every query runs through SqlPrikaz.ExecuteReader, and columns
 * are read with GetNullOrData, which supplies defaults for nulls.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Linq;
using AlriDor.Data;
using AlriDor.Obecne;

namespace AlriDor.Premie
{
    /// <summary>
    /// Keys are type codes and values are their labels; the static Select methods are marked for
    /// data-source binding.
    /// </summary>
    [DataObject]
    public class OrgJednTyp : Dictionary<short, string>
    {
        /// <summary>
        /// Selected type code, set only by the short-argument constructor; the parameterless
        /// constructor leaves it at 0.
        /// </summary>
        public short Hodnota;

        public OrgJednTyp()
        {
            // For the customer "GALTATIA" only code 5 is offered; otherwise codes 5 down to 1 are
            // added, with the labels for 5 and 4 passed through ZmenaTextu.
            if (Zakaznik.IsCurrent("GALTATIA"))
            {
                Add(5, ReadGlobalResource.ZmenaTextu("[%Skupina středisek%]"));
            }
            else
            {
                Add(5, ReadGlobalResource.ZmenaTextu("[%Skupina středisek%]"));
                Add(4, ReadGlobalResource.ZmenaTextu("[%Pracovní středisko%]"));
                Add(3, "Kmenové středisko");
                Add(2, "Pracovní místo");
                Add(1, "Osobní číslo");
            }
        }

        public OrgJednTyp(short oj) : this()
        {
            // An unknown code falls back to 5, the one key both constructor branches add; for
            // example, 3 under "GALTATIA" becomes 5.
            Hodnota = ContainsKey(oj) ? oj : (short) 5;
        }

        [DataObjectMethod(DataObjectMethodType.Select)]
        public static Dictionary<short, string> Ciselnik()
        {
            return new OrgJednTyp();
        }

        [DataObjectMethod(DataObjectMethodType.Select)]
        public static TDictionary<string, string> NazvyOrgJedn(short typ)
        {
            TDictionary<string, string> osn = new TDictionary<string, string>();
            // Only types 4 and 5 are queried; any other value returns the empty dictionary.
            switch (typ)
            {
                case 4:
                {
                    const string prikaz = "SELECT str, nazev FROM stred";
                    using (IDataReader rdr = SqlPrikaz.ExecuteReader(prikaz))
                    {
                        while (rdr.Read())
                        {
                            // A null centre code or name is read as an empty string.
                            string str = GetNullOrData.GetString(rdr, "str", "");
                            string nazev = GetNullOrData.GetString(rdr, "nazev", "");
                            osn.Add(str, nazev);
                        }
                    }
                    break;
                }
                case 5:
                {
                    const string prikaz = "SELECT skup_str, skup_nazev FROM skup_stred";
                    using (IDataReader rdr = SqlPrikaz.ExecuteReader(prikaz))
                    {
                        while (rdr.Read())
                        {
                            // Group numbers are turned into strings so both cases share string
                            // keys; a null group becomes "0".
                            string str = GetNullOrData.GetInt32(rdr, "skup_str", 0).ToString();
                            string nazev = GetNullOrData.GetString(rdr, "skup_nazev", "");
                            osn.Add(str, nazev);
                        }
                    }
                    break;
                }
            }
            return osn;
        }

        [DataObjectMethod(DataObjectMethodType.Select)]
        public static Dictionary<string, RadekStred> Stred()
        {
            Dictionary<string, RadekStred> vysl = new Dictionary<string, RadekStred>();
            // Left joins keep centres that have no division, group or branch; the names for those
            // are read as empty strings.
            const string prikaz = "SELECT s.str, s.nazev, d.cis_divize, d.naz_divize, ss.skup_str, ss.skup_nazev, p.pobocka, p.nazev AS p_nazev FROM stred s LEFT OUTER JOIN divize d ON s.cis_divize = d.cis_divize LEFT OUTER JOIN skup_stred ss ON s.skup_str = ss.skup_str LEFT OUTER JOIN pobocky p ON s.pobocka = p.pobocka";
            using (IDataReader rdr = SqlPrikaz.ExecuteReader(prikaz))
            {
                while (rdr.Read())
                {
                    RadekStred stred = new RadekStred();
                    stred.str = GetNullOrData.GetString(rdr, "str", "");
                    stred.nazev = GetNullOrData.GetString(rdr, "nazev", "");
                    stred.cis_divize = GetNullOrData.GetInt32(rdr, "cis_divize");
                    stred.naz_divize = GetNullOrData.GetString(rdr, "naz_divize", "");
                    stred.skup_str = GetNullOrData.GetInt32(rdr, "skup_str");
                    stred.skup_nazev = GetNullOrData.GetString(rdr, "skup_nazev", "");
                    stred.pobocka = GetNullOrData.GetInt32(rdr, "pobocka");
                    stred.pob_nazev = GetNullOrData.GetString(rdr, "p_nazev", "");

                    // The indexer is used, so a later row with the same centre code replaces the
                    // earlier one.
                    vysl[stred.str] = stred;
                }
            }
            return vysl;
        }

        public static Dictionary<short, string> OrgJednotkyZamce(decimal OsCislo, short CisloPom)
        {
            Dictionary<short, string> vysl = new Dictionary<short, string>();
            // Joins employee, employment and work centre, and filters on one personal number and
            // one employment number formatted by ValueToString.
            string prikaz = "SELECT z.kmen_str, p.prac_str, s.skup_str FROM pracovnici z, prac_pom p, stred s WHERE p.os_cislo = z.os_cislo AND s.str = p.prac_str AND z.os_cislo = " + AlriDor.Data.SqlPrikaz.ValueToString(OsCislo) + " AND p.cislo_pom = " + AlriDor.Data.SqlPrikaz.ValueToString(CisloPom);
            using (IDataReader rdr = AlriDor.Data.SqlPrikaz.ExecuteReader(prikaz))
            {
                // Only the first row is read; with no match the result stays empty. Key 4 gets the
                // work centre, possibly null, and key 5 gets the group number as a string, "0"
                // when null.
                if (rdr.Read()) 
                {
                    vysl.Add(4, GetNullOrData.GetString(rdr, "prac_str", null));
                    vysl.Add(5, GetNullOrData.GetInt32(rdr, "skup_str", 0).ToString());
                }
            }
            return vysl;
        }

        public static Dictionary<short, Dictionary<string, string>> OrgJednotkyPravoNaZamce(short pravo, DateTime? datum)
        {
            Dictionary<short, Dictionary<string, string>> osn = new Dictionary<short, Dictionary<string, string>>();
            // Both keys are added up front so that callers and the loop below can index osn[4] and
            // osn[5] even when no rows match.
            osn.Add(4, new Dictionary<string, string>());
            osn.Add(5, new Dictionary<string, string>());

            // A null date means today; it is then moved to the first of its month, so a date in
            // March gives zacObd 1 March and konObd 31 March.
            datum = datum ?? DateTime.Now.Date;
            datum = new DateTime(datum.Value.Year, datum.Value.Month, 1);
            DateTime zacObd = new DateTime(datum.Value.Year, datum.Value.Month, 1);
            DateTime konObd = zacObd.AddMonths(1).AddDays(-1);

            // Months at or after Globals.AktObdobi read the current tables; earlier months read
            // the archive tables limited to that month's snapshot by datum. Employee and
            // employment must overlap the month, and a NULL start or end date counts as open.
            string prikaz = "SELECT z.os_cislo, p.cislo_pom, z.kmen_str, p.prac_str, s.skup_str, s.nazev, ss.skup_nazev FROM " + (datum >= Globals.AktObdobi ? "pracovnici z " : "prac_zal z ") + "INNER JOIN " + (datum >= Globals.AktObdobi ? "prac_pom p ON p.os_cislo = z.os_cislo " : "pom_zal p ON p.os_cislo = z.os_cislo AND p.datum = " + SqlPrikaz.ValueToString(datum) + " ") + "INNER JOIN stred s ON s.str = p.prac_str LEFT OUTER JOIN skup_stred ss ON s.skup_str = ss.skup_str WHERE ( z.datum_nastupu <= " + SqlPrikaz.ValueToString(konObd) + " OR z.datum_nastupu IS NULL ) AND ( z.datum_vystupu >= " + SqlPrikaz.ValueToString(zacObd) + " OR z.datum_vystupu IS NULL ) AND ( p.datum_nastupu <= " + SqlPrikaz.ValueToString(konObd) + " OR p.datum_nastupu IS NULL ) AND ( p.datum_ukonc >= " + SqlPrikaz.ValueToString(zacObd) + " OR p.datum_ukonc IS NULL )" + (datum >= Globals.AktObdobi ? "" : " AND z.datum = " + SqlPrikaz.ValueToString(datum));
            using (IDataReader rdr = SqlPrikaz.ExecuteReader(prikaz))
            {
                while (rdr.Read())
                {
                    decimal os = (decimal)GetNullOrData.GetDecimal(rdr, "os_cislo");
                    short comcis = (short)GetNullOrData.GetInt16(rdr, "cislo_pom");
                    // A row counts when pravo is 0, or when row rights allow that employee and the
                    // user is either acting for themselves or the row is not their own.
                    if ((Globals.RadkovePrava.OsCislo(os, comcis) && (Globals.OsCisloAktUser == Globals.OsCisloAktUserNeboZastupovany || Globals.OsCisloAktUser != os)) || pravo == 0)
                    {
                        string prstr = GetNullOrData.GetString(rdr, "prac_str", null);
                        if (prstr != null)
                        {
                            string prstr_nazev = GetNullOrData.GetString(rdr, "nazev");
                            // The first name seen for each centre or group is kept; later rows for
                            // the same key are skipped.
                            if (!osn[4].ContainsKey(prstr))
                                osn[4][prstr] = prstr_nazev;
                        }
                        int? skupstr = GetNullOrData.GetInt32(rdr, "skup_str");
                        if (skupstr != null)
                        {
                            string skupstr_nazev = GetNullOrData.GetString(rdr, "skup_nazev");
                            if (!osn[5].ContainsKey(skupstr.ToString()))
                                osn[5][skupstr.ToString()] = skupstr_nazev;
                        }
                    }
                }
            }
            return osn;
        }
    }
}
