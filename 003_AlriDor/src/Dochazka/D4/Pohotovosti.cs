/*
 * Reads and maintains standby records in dch_pohotovosti, one record per interval with no
 * aggregation. The three public GetPohotovosti overloads all route to one query builder. That
 * builder appends optional filters for employee, employment number and period, joins the person
 * and workplace to build display text, and computes hours and days per row. GetPohotovost,
 * InsertPohotovost, UpdatePohotovost and DeletePohotovost act on single rows by id. Times are
 * written and read as text through DateTimeToString17 and GetDateTimeFromString17, and insert and
 * update reject an end not after the start before touching the database.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Text;
using AlriDor.Ciselniky;
using AlriDor.Data;
using AlriDor.Funkce;
using AlriDor.Extensions;

namespace AlriDor.Dochazka.D4
{
    /// <summary>
    /// Manažer pohotovostí – vrací jednotlivé intervaly (ne agregované řádky).
    /// </summary>
    public class Pohotovosti
    {
        /// <summary>
        /// Načte všechny pohotovosti (bez filtrování podle pracovníka)
        /// </summary>
        public static List<Pohotovost> GetPohotovosti()
        {
            // Passing null for every filter returns every row in the table.
            return GetPohotovostiInternal(null, null, null, null);
        }

        /// <summary>
        /// Načte pohotovosti v daném období (bez filtrování podle pracovníka)
        /// </summary>
        public static List<Pohotovost> GetPohotovosti(DateTime od, DateTime do_)
        {
            return GetPohotovostiInternal(null, null, od, do_);
        }

        /// <summary>
        /// Načte pohotovosti konkrétního pracovníka v daném období
        /// </summary>
        public static List<Pohotovost> GetPohotovosti(decimal osCislo, short cisloPom, DateTime od, DateTime do_)
        {
            return GetPohotovostiInternal(osCislo, cisloPom, od, do_);
        }

        /// <summary>
        /// Interní metoda pro načtení pohotovostí
        /// </summary>
        private static List<Pohotovost> GetPohotovostiInternal(decimal? osCislo, 
            short? cisloPom, DateTime? od, DateTime? do_)
        {
            // The LEFT JOINs keep a standby even when no matching person, employment or workplace
            // row exists, and those columns then come back null; WHERE 1 = 1 lets every optional
            // filter below start with AND.
            StringBuilder sb = new StringBuilder(@"
                SELECT
                    ph.id, ph.os_cislo, ph.cislo_pom, ph.cas_od, ph.cas_do, ph.druh_pohotovosti, ph.poznamka,
                    prac.prijmeni, prac.jmeno AS krestni_jmeno, prac.titul,
                    pm.id_pracmist, pm.naz_pracmist
                FROM dch_pohotovosti ph
                LEFT JOIN pracovnici prac ON ph.os_cislo = prac.os_cislo
                LEFT JOIN prac_pom pp ON ph.os_cislo = pp.os_cislo AND ph.cislo_pom = pp.cislo_pom
                LEFT JOIN prac_mist pm ON pp.id_pracmist = pm.id_pracmist
                WHERE 1 = 1");
            ParametryPrikazu param = new ParametryPrikazu();
            
            if (osCislo.HasValue)
            {
                sb.Append(" AND ph.os_cislo = @os_cislo");
                SqlPrikaz.AddInParametr(param, "os_cislo", DbType.Decimal, osCislo.Value);
            }
            
            // cisloPom is filtered independently of osCislo, although the public overloads only
            // pass it together with an employee.
            if (cisloPom.HasValue)
            {
                sb.Append(" AND ph.cislo_pom = @cislo_pom");
                SqlPrikaz.AddInParametr(param, "cislo_pom", DbType.Int16, cisloPom.Value);
            }
            
            if (od.HasValue)
            {
                // The period filter is an overlap test, not containment: with od on 1 March and
                // do_ on 31 March, a standby from 28 February 20:00 to 1 March 08:00 is included
                // because its end is not before od.
                sb.Append(" AND ph.cas_do >= @od");
                // Bounds are sent as strings in the same DateTimeToString17 form used for the
                // stored columns, so the comparison in SQL is done on text.
                SqlPrikaz.AddInParametr(param, "od", DbType.String, od.Value.DateTimeToString17());
            }
            
            if (do_.HasValue)
            {
                sb.Append(" AND ph.cas_od <= @do");
                SqlPrikaz.AddInParametr(param, "do", DbType.String, do_.Value.DateTimeToString17());
            }
            
            // Standbys with the latest start come first.
            sb.Append(" ORDER BY ph.cas_od DESC");

            List<Pohotovost> result = new List<Pohotovost>();
            
            using (IDataReader dr = SqlPrikaz.ExecuteReader(sb.ToString(), ref param))
            {
                while (dr.Read())
                {
                    // A null time column is read as DateTime.MinValue, which the Hodiny and Dny
                    // calculations below treat as missing.
                    DateTime casOd = GetNullOrData.GetDateTimeFromString17(dr, "cas_od", DateTime.MinValue);
                    DateTime casDo = GetNullOrData.GetDateTimeFromString17(dr, "cas_do", DateTime.MinValue);
                    short druhPoh = (short)GetNullOrData.GetInt16(dr, "druh_pohotovosti");
                    
                    // Složení jména s titulem
                    string prijmeni = GetNullOrData.GetString(dr, "prijmeni", "");
                    string jmeno = GetNullOrData.GetString(dr, "krestni_jmeno", "");
                    string titul = GetNullOrData.GetString(dr, "titul", "");
                    // Builds "surname firstname" trimmed, then appends ", title" only when a title
                    // exists; with no person row the name is empty.
                    string celeJmeno = (prijmeni + " " + jmeno).Trim();
                    if (!string.IsNullOrEmpty(titul))
                    {
                        celeJmeno += ", " + titul;
                    }
                    
                    // Hodiny is the exact length rounded to two decimals, and Dny counts the
                    // calendar days touched, inclusive: 16:00 on one day to 07:30 the next gives
                    // 15.5 hours and 2 days. Both are 0 if either time is missing. DruhPohotovosti
                    // is looked up from the code via CisDchKody.
                    result.Add(new Pohotovost
                    {
                        Id = (int)GetNullOrData.GetInt32(dr, "id"),
                        OsCislo = (decimal)GetNullOrData.GetDecimal(dr, "os_cislo"),
                        Jmeno = celeJmeno,
                        CisloPom = (short)GetNullOrData.GetInt16(dr, "cislo_pom"),
                        NazPracMist = string.Format("{0} - {1}", 
                            GetNullOrData.GetInt32(dr, "id_pracmist"),
                            GetNullOrData.GetString(dr, "naz_pracmist", "")),
                        CasOd = casOd,
                        CasDo = casDo,
                        Kod = druhPoh,
                        DruhPohotovosti = CisDchKody.GetNazevZkratku(druhPoh),
                        Hodiny = casOd != DateTime.MinValue && casDo != DateTime.MinValue 
                            ? Math.Round((casDo - casOd).TotalHours, 2) : 0,
                        Dny = casOd != DateTime.MinValue && casDo != DateTime.MinValue 
                            ? (casDo.Date - casOd.Date).Days + 1 : 0,
                        Poznamka = GetNullOrData.GetString(dr, "poznamka")
                    });
                }
            }

            return result;
        }

        /// <summary>
        /// Třída reprezentující pohotovost - jeden řádek z tabulky dch_pohotovosti
        /// </summary>
        public class Pohotovost
        {
            public int Id { get; set; }
            public decimal OsCislo { get; set; }
            public string Jmeno { get; set; }
            public short CisloPom { get; set; }
            public string NazPracMist { get; set; }
            public DateTime CasOd { get; set; }
            public DateTime CasDo { get; set; }
            /// <summary>
            /// Holds druh_pohotovosti; GetPohotovostiInternal fills it, while GetPohotovost leaves
            /// it null.
            /// </summary>
            public int? Kod { get; set; }
            public string DruhPohotovosti { get; set; }
            public double Hodiny { get; set; }
            public int Dny { get; set; }
            public string Poznamka { get; set; }
        }

        /// <summary>
        /// Načte jednu pohotovost podle ID
        /// </summary>
        public static Pohotovost GetPohotovost(int id)
        {
            // Only key, employee, employment and times are selected, so the returned object has no
            // name, workplace, kind, note, hours or days; null is returned when no row has this
            // id.
            string sql = @"
                SELECT id, os_cislo, cislo_pom, cas_od, cas_do
                FROM dch_pohotovosti
                WHERE id = @id";
            ParametryPrikazu param = new ParametryPrikazu();
            SqlPrikaz.AddInParametr(param, "id", DbType.Int32, id);

            using (IDataReader dr = SqlPrikaz.ExecuteReader(sql, ref param))
            {
                if (dr.Read())
                {
                    return new Pohotovost
                    {
                        Id = (int)GetNullOrData.GetInt32(dr, "id"),
                        OsCislo = (decimal)GetNullOrData.GetDecimal(dr, "os_cislo"),
                        CisloPom = (short)GetNullOrData.GetInt16(dr, "cislo_pom"),
                        CasOd = GetNullOrData.GetDateTimeFromString17(dr, "cas_od", DateTime.MinValue),
                        CasDo = GetNullOrData.GetDateTimeFromString17(dr, "cas_do", DateTime.MinValue)
                    };
                }
            }

            return null;
        }

        /// <summary>
        /// Vloží novou pohotovost
        /// </summary>
        public static int InsertPohotovost(decimal osCislo, short cisloPom, int kod, 
            DateTime casOd, DateTime casDo, string poznamka)
        {
            // The end must be strictly after the start, so equal times are rejected too, and the
            // check runs before any SQL is built.
            if (casDo <= casOd)
            {
                throw new ArgumentException("Čas konce pohotovosti musí být později než čas začátku.", "casDo");
            }

            // The {0} slot in VALUES is left for InsertWithSerial, which also receives the table
            // and key column names; its integer result is what this method returns.
            string sql = @"
                INSERT INTO dch_pohotovosti
                    (id, os_cislo, cislo_pom, cas_od, cas_do, druh_pohotovosti, poznamka)
                VALUES
                    ({0}, @os_cislo, @cislo_pom, @cas_od, @cas_do, @druh_pohotovosti, @poznamka)";
            ParametryPrikazu param = new ParametryPrikazu();
            SqlPrikaz.AddInParametr(param, "os_cislo", DbType.Decimal, osCislo);
            SqlPrikaz.AddInParametr(param, "cislo_pom", DbType.Int16, cisloPom);
            SqlPrikaz.AddInParametr(param, "cas_od", DbType.String, casOd.DateTimeToString17());
            SqlPrikaz.AddInParametr(param, "cas_do", DbType.String, casDo.DateTimeToString17());
            // The kind code is sent as text in druh_pohotovosti.
            SqlPrikaz.AddInParametr(param, "druh_pohotovosti", DbType.String, kod.ToString());
            SqlPrikaz.AddInParametr(param, "poznamka", DbType.String, poznamka);

            return SqlPrikaz.InsertWithSerial(sql, "dch_pohotovosti", "id", true, param);
        }

        /// <summary>
        /// Aktualizuje existující pohotovost
        /// </summary>
        public static void UpdatePohotovost(int id, int kod, 
            DateTime casOd, DateTime casDo, string poznamka)
        {
            if (casDo <= casOd)
            {
                throw new ArgumentException("Čas konce pohotovosti musí být později než čas začátku.", "casDo");
            }

            // Only times, kind and note can change; employee and employment number stay as
            // inserted.
            string sql = @"
                UPDATE dch_pohotovosti
                SET cas_od = @cas_od, cas_do = @cas_do, druh_pohotovosti = @druh_pohotovosti, poznamka = @poznamka
                WHERE id = @id";
            ParametryPrikazu param = new ParametryPrikazu();
            SqlPrikaz.AddInParametr(param, "id", DbType.Int32, id);
            SqlPrikaz.AddInParametr(param, "cas_od", DbType.String, casOd.DateTimeToString17());
            SqlPrikaz.AddInParametr(param, "cas_do", DbType.String, casDo.DateTimeToString17());
            SqlPrikaz.AddInParametr(param, "druh_pohotovosti", DbType.String, kod.ToString());
            SqlPrikaz.AddInParametr(param, "poznamka", DbType.String, poznamka);

            SqlPrikaz.ExecuteCommand(sql, ref param);
        }

        /// <summary>
        /// Smaže pohotovost (fyzické smazání podle Id)
        /// </summary>
        public static int DeletePohotovost(int id)
        {
            // Rows are removed physically, and the value returned is that of ExecuteNonQuery for
            // this statement.
            string sql = @"
                DELETE
                FROM dch_pohotovosti
                WHERE id = @id";
            ParametryPrikazu param = new ParametryPrikazu();
            SqlPrikaz.AddInParametr(param, "id", DbType.Int32, id);

            return SqlPrikaz.ExecuteNonQuery(sql, ref param, true);
        }
    }
}
