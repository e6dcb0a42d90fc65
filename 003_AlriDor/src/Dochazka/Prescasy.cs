/*
 * Reads, writes and deletes rows of the prescasy table, where each row is keyed by os_cislo,
 * cislo_pom, its dates, prac_str and the numeric categories co and odkud. Reads by a day or by
 * dat_uplatneni go through the private Get overloads and _nactiTabulku, which fill a DataTable
 * shaped by _createTable, where hodiny becomes delka and datum_vzniku becomes datum. Deletes by
 * dat_uplatneni go through DbDelete, and the public wrappers only choose the co list ("1,2",
 * "4,5", "3" or "6"). DbInsert merges a record into an existing row when one matches, and
 * ZaokrouhliPrescasy rounds a column total in a caller's table.
 */
namespace AlriDor.Dochazka
{
    using System;
    using System.Collections.Generic;
    using System.Data;
    using System.Linq;
    using AlriDor.Data;
    using AlriDor.Extensions;
    using AlriDor.Funkce;

    /// <summary>
    ///    Sloužící k práci s tabulkou prescasy, kam se zaznamenávají přesčasy - t.j.plus čas, který zaměstnanec odpracoval
    /// </summary>
    public class Prescasy
    {
        /// <summary>
        /// Holds a list of prescas together with the date range and personal numbers it belongs to.
        /// </summary>
        public class cached_prescasy
        {
            public List<prescas> prescasy { get; set; }
            public DateTime data_od { get; set; }
            public DateTime data_do { get; set; }
            public List<decimal> os_cisla { get; set; }
        }

        /// <summary>
        /// Adds the record as a new row when no row has the same key, and otherwise adds its Hodiny
        /// to every row that matches, so repeated calls with the same key keep adding to one value.
        /// </summary>
        public static void DbInsert(ref StrPrescasy str)
        {
            _dbPreInsert(ref str);

            string sql;
            string where;

            // The where clause below compares nullable columns with "is null" when the value is
            // null, because "= @param" with a NULL value matches no row. Without that, the count
            // would be 0 and a duplicate row would be inserted.
            sql = "select count(*) from prescasy";

            where = " where os_cislo=@os_cislo and cislo_pom=@cislo_pom and datum_vzniku " +
                    "=@datum_vzniku" +
                    " and dat_uplatneni " +
                    (str.Dat_uplatneni == null ? " is null " : "=@datum_uplatneni") +
                    " and prev_do_obd " +
                    (str.Prev_do_obd == null ? " is null " : "=@prev_do_obd") +
                    " and prac_str " +
                    (str.Prac_str == null ? " is null " : "=@prac_str") +
                    " and co= @co and odkud=@odkud";

            // The same parameter list is reused by the update branch, which only appends hodiny.
            // Parameters for null values stay in the list even when the SQL text uses "is null"
            // for that column.
            var pars = new ParametryPrikazu
                           {
                               new VelmeZoOsCislo(str.Os_cislo),
                               new VelmeZoCisloPom(str.Cislo_pom),
                               new VelmeZo("datum_vzniku", DbType.Date, str.Datum_vzniku),
                               new VelmeZo("datum_uplatneni", DbType.Date, str.Dat_uplatneni),
                               new VelmeZo("prev_do_obd", DbType.Date, str.Prev_do_obd),
                               new VelmeZoPracStr(str.Prac_str),
                               new VelmeZo("co", DbType.Int32, str.Co),
                               new VelmeZo("odkud", DbType.Int32, str.Odkud)
                           };

            // A count of 0 means no row has this key yet, so a new row is inserted; any other
            // count leads to the update.
            if (SqlPrikaz.ExecuteScalar<short>(sql + where, 0, ref pars) == 0)
            {
                sql = "insert into prescasy (os_cislo, cislo_pom, prac_str, hodiny, datum_vzniku," +
                      "obd_vzniku, dat_uplatneni, prev_do_obd, co, odkud) " +
                      "values(@os_cislo, @cislo_pom, @prac_str, @hodiny, @datum_vzniku, @obd_vzniku, " +
                      "@dat_uplatneni, @prev_do_obd, @co, @odkud)";

                // The insert builds its own list because it also needs hodiny and obd_vzniku, and
                // it names the date parameter dat_uplatneni where the where clause uses
                // datum_uplatneni.
                pars = new ParametryPrikazu
                           {
                               new VelmeZoOsCislo(str.Os_cislo),
                               new VelmeZoCisloPom(str.Cislo_pom),
                               new VelmeZoPracStr(str.Prac_str),
                               new VelmeZoHodiny(str.Hodiny),
                               new VelmeZoDatum("datum_vzniku", str.Datum_vzniku),
                               new VelmeZoDatum("obd_vzniku", str.Obd_vzniku),
                               new VelmeZoDatum("dat_uplatneni", str.Dat_uplatneni),
                               new VelmeZoDatum("prev_do_obd", str.Prev_do_obd),
                               new VelmeZo("co", DbType.Int32, str.Co),
                               new VelmeZo("odkud", DbType.Int32, str.Odkud)
                           };

                SqlPrikaz.ExecuteNonQuery(sql, true, pars);
            }
            else
            {
                pars.Add(new VelmeZoHodiny(str.Hodiny));
                // Adds to the stored value instead of replacing it; for example, a stored 30 and
                // an incoming Hodiny of 15 leave 45.
                sql = " update prescasy set hodiny=hodiny+@hodiny";
                SqlPrikaz.ExecuteNonQuery(sql + where, true, pars);
            }
        }

        private static void _dbPreInsert(ref StrPrescasy str)
        {
        }

        /// <summary>
        ///    Zjišťuje, zda má již zaměstnanec v daný den nějáký přesčas
        /// </summary>
        public static DataTable Get(decimal os_cislo, short cislo_pom, DateTime datum)
        {
            // Returns rows of every co category whose datum_vzniku equals the given day, formatted
            // by SqlPrikaz.DateTimeToString. An empty table means the employee has no record for
            // that day.
            return _nactiTabulku("select os_cislo,cislo_pom, prac_str, hodiny, datum_vzniku, obd_vzniku, dat_uplatneni,prev_do_obd,co, odkud  " +
                                 " from prescasy  where os_cislo=" + os_cislo + " and cislo_pom=" + cislo_pom + " and datum_vzniku=" +
                                 SqlPrikaz.DateTimeToString(datum));
        }

        /// <summary>
        /// Selects by dat_uplatneni and not by datum_vzniku. The co text is placed into the SQL as
        /// it is, so callers pass literal comma-separated numbers such as "1,2".
        /// </summary>
        private static DataTable Get(DateTime obdobi, decimal os_cislo, short cislo_pom, string co)
        {
            return _nactiTabulku("select os_cislo, cislo_pom, prac_str, hodiny, datum_vzniku, obd_vzniku, dat_uplatneni,prev_do_obd,co, odkud  " +
                                 " from prescasy  where os_cislo=" + os_cislo + " and cislo_pom=" + cislo_pom + " and dat_uplatneni=" +
                                 SqlPrikaz.DateTimeToString(obdobi) + " and co in(" + co + ")");
        }

        /// <summary>
        /// Unlike the DataTable readers, this selects by datum_vzniku with both ends of the range
        /// included, and it returns only four fields per row; prac_str, the other dates, co and
        /// odkud are not mapped.
        /// </summary>
        public static List<prescas> GetPrescasyZaInterval(DateTime datum_od, DateTime datum_do, List<decimal> os_cislo, string co)
        {
            // A null or empty list returns an empty result without querying the database.
            if (os_cislo == null || os_cislo.Count() == 0)
            {
                return new List<prescas>();
            }

            var cmd =
  "SELECT os_cislo, cislo_pom, prac_str, hodiny, datum_vzniku, obd_vzniku, dat_uplatneni, prev_do_obd, co, odkud  " +
  "FROM prescasy  " +
  "WHERE " + SqlPrikaz.WhereInClausule("os_cislo IN ({0})", os_cislo) +
  " AND datum_vzniku >= @datum_od AND datum_vzniku <= @datum_do AND co IN (@co)";

            // co is split on commas and each part is parsed with short.Parse, so an empty string
            // or an empty part such as "1,,2" throws a FormatException before the query runs.
            var pars = new ParametryPrikazu{
            new VelmeZo("datum_od", DbType.DateTime, datum_od),
            new VelmeZo("datum_do", DbType.DateTime, datum_do),
            new VelmeZo("co", DbType.Int16, co.Split(',').ToList().Select(x => short.Parse(x)).ToArray())
            };

            return SqlPrikaz.ExecuteCommand(cmd, true, ref pars).AsEnumerable().Select(r => new prescas { 
            os_cislo = GetNullOrData.GetDecimal(r["os_cislo"]),
            cislo_pom = GetNullOrData.GetInt16(r["cislo_pom"]),
            hodiny = GetNullOrData.GetDecimal(r["hodiny"]),
            datum_vzniku = GetNullOrData.GetDateTime(r["datum_vzniku"])
            }).ToList();
        }

        /// <summary>
        /// tahle metoda poslouzi pro smazani dne zakladniho narizeneho prescasu, ktery byl ulozen v tabulce prescasy, a to v pripade, ze dany den LZE, ale nemel by se mit v prescasech
        /// pri vymazani se musi zadat datum vzniku i s danou delkou, abychom smazali jen dany zaznam o delce 1 den
        /// takze volat :
        /// DbDeleteNarizenyPrescasVeDni(os_cislo, cislo_pom, datum)  - smaze dany den
        /// </summary>
        /// <param name="os_cislo"></param>
        /// <param name="cislo_pom"></param>
        /// <param name="datum"></param>
        public static void DbDeleteNarizenyPrescasVeDni(decimal os_cislo, short cislo_pom, DateTime datum)
        {
            // Deletes only rows of co 4 or 5 whose datum_vzniku is the given day and whose
            // obd_vzniku is the first day of that day's month. For the 17th of a month, a row
            // stored with obd_vzniku set to any other date stays in the table.
            var par = new ParametryPrikazu
                          {
                              new VelmeZoOsCislo(os_cislo),
                              new VelmeZoCisloPom(cislo_pom),
                              new VelmeZoDatum(datum),
                              new VelmeZoDatum("obdobi", datum.PrvniDen())
                          };

            SqlPrikaz.ExecuteNonQuery("delete from prescasy where os_cislo=@os_cislo and cislo_pom=@cislo_pom " +
                                      " and datum_vzniku=@datum and obd_vzniku=@obdobi " +
                                      " and co in(4,5)", true, par);
        }

        /// <summary>
        /// The fields are nullable, so NULL database values reach the caller as null.
        /// </summary>
        public struct prescas
        {
            public decimal? os_cislo;
            public short? cislo_pom;
            public decimal? hodiny;
            public DateTime? datum_vzniku;
        }

        /// <summary>
        /// Nacte prescasy
        /// </summary>
        /// <param name="obdobi"></param>
        /// <param name="os_cislo"></param>
        /// <param name="cislo_pom"></param>
        /// <returns></returns>
        public static DataTable GetPrescasy(DateTime obdobi, decimal os_cislo, short cislo_pom)
        {
            // Reads co 1 and 2 whose dat_uplatneni equals obdobi, so obdobi has to match the
            // stored date exactly.
            return Get(obdobi, os_cislo, cislo_pom, "1,2");
        }

        /// <summary>
        /// Nacte narizene prescasy
        /// </summary>
        /// <param name="obdobi"></param>
        /// <param name="os_cislo"></param>
        /// <param name="cislo_pom"></param>
        /// <returns></returns>
        public static DataTable GetPrescasyNarizene(DateTime obdobi, decimal os_cislo, short cislo_pom)
        {
            return Get(obdobi, os_cislo, cislo_pom, "4,5");
        }

        /// <summary>
        ///    Nacte souhrny narizeneho prescasu za zadane obdobi.
        /// </summary>
        /// <param name="datumOd">Datum Od</param>
        /// <param name="datumDo">Datum Do</param>
        /// <param name="osCisla">Osobni cisla zamestnancu.</param>
        /// <returns>Vraci slovnik kde klicem je Os_cislo a Cislo_pom a hodnota je summa narizeneho prescasu zadaneho zamestnance.</returns>
        public static Dictionary<(decimal Os_cislo, short Cislo_pom), int> GetSumyNarizenychPrescasu(DateTime datumOd, DateTime datumDo, decimal[] osCisla)
        {
            // osCisla is sent in batches of 1000 per query; for example, 2500 numbers give three
            // queries of 1000, 1000 and 500. An empty array runs no query and returns an empty
            // dictionary.
            var hodnoty = new Dictionary<(decimal, short), int>();

            for (var i = 0; i < osCisla.Length; i += 1000)
            {
                var pars = new ParametryPrikazu();
                SqlPrikaz.AddInParametr(pars, "os_cisla", DbType.Decimal, osCisla.Skip(i).Take(1000).ToArray());
                SqlPrikaz.AddInParametr(pars, "datum_od", DbType.DateTime, datumOd);
                SqlPrikaz.AddInParametr(pars, "datum_do", DbType.DateTime, datumDo);
                // Only rows whose dat_uplatneni is the first day of datumOd's month are summed,
                // even when datumDo falls in a later month.
                SqlPrikaz.AddInParametr(pars, "obdobi", DbType.DateTime, datumOd.PrvniDen());

                var systemTable = SqlPrikaz.ExecuteCommand(@"SELECT os_cislo, cislo_pom, SUM(hodiny) AS minuty
                               FROM prescasy
                               WHERE os_cislo IN (@os_cisla)
                                 AND dat_uplatneni = @obdobi
                                 AND datum_vzniku BETWEEN @datum_od AND @datum_do
                                 AND co IN (4,5)
                               GROUP BY os_cislo, cislo_pom", true, ref pars);

                // Dictionary.Add throws an ArgumentException if a key repeats. That can happen
                // when the same personal number appears in two different batches of osCisla.
                foreach (DataRow row in systemTable.Rows) hodnoty.Add((GetNullOrData.GetDecimal(row["os_cislo"]).Value, GetNullOrData.GetInt16(row["cislo_pom"]).Value), GetNullOrData.GetInt32(row["minuty"]).Value);
            }

            return hodnoty;
        }

        /// <summary>
        /// Nacte prescasy, ktere jsou mimorazene odmeny
        /// </summary>
        /// <param name="obdobi"></param>
        /// <param name="os_cislo"></param>
        /// <param name="cislo_pom"></param>
        /// <returns></returns>
        public static DataTable GetMimorOdmena(DateTime obdobi, decimal os_cislo, short cislo_pom)
        {
            return Get(obdobi, os_cislo, cislo_pom, "6");
        }

        /// <summary>
        /// Nacte ty prescasy,ktere se nachazi v obdobi a jsou o svatku.
        /// </summary>
        /// <param name="obdobi"></param>
        /// <param name="os_cislo"></param>
        /// <param name="cislo_pom"></param>
        /// <returns></returns>
        public static DataTable GetPrescasyVeSvatek(DateTime obdobi, decimal os_cislo, short cislo_pom)
        {
            // Loads co 1 and 2 and then removes each row whose datum is neither a holiday nor a
            // weekend holiday, according to a PlanovaciKalendar built for that row's date.
            var table = Get(obdobi, os_cislo, cislo_pom, "1,2");
            for (var i = 0; i < table.Rows.Count; i++)
            {
                var datum = Convert.ToDateTime(table.Rows[i]["datum"]);
                var kalendar = new PlanovaciKalendar(datum);

                if (!kalendar.JeSvatekVcetneVikendoveho(datum))
                {
                    // The rows were added with Rows.Add and never accepted, so Delete removes them
                    // from the collection at once. The next row then moves to index i, which is
                    // why i is decreased.
                    table.Rows[i].Delete();
                    i -= 1;
                }
            }

            return table;
        }

        /// <summary>
        /// Nacte prescasy, ktere jsou o Svatku
        /// </summary>
        /// <param name="obdobi"></param>
        /// <param name="os_cislo"></param>
        /// <param name="cislo_pom"></param>
        /// <returns></returns>
        public static DataTable GetProplSvatek(DateTime obdobi, decimal os_cislo, short cislo_pom)
        {
            return Get(obdobi, os_cislo, cislo_pom, "3");
        }

        /// <summary>
        /// Shared by the public delete wrappers. The co text is split with empty entries dropped,
        /// converted to Int16 values and bound as one list parameter for the IN clause.
        /// </summary>
        private static void DbDelete(decimal os_cislo, short cislo_pom, DateTime obdobi, string co)
        {
            var par = new ParametryPrikazu
                          {
                              new VelmeZoOsCislo(os_cislo),
                              new VelmeZoCisloPom(cislo_pom),
                              new VelmeZoDatum("obdobi", obdobi),
                              new VelmeZo("co", DbType.Int16, co.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries).Select(aa => Convert.ToInt16(aa)).ToList())
                          };

            SqlPrikaz.ExecuteNonQuery("delete from prescasy where os_cislo=@os_cislo and cislo_pom=@cislo_pom " +
                                      " and dat_uplatneni=@obdobi and co in(@co)", true, par);
        }

        /// <summary>
        ///    Sloužící ke smazání přescasu u svátků
        /// </summary>
        public static void DbDeleteProplSvatek(decimal os_cislo, short cislo_pom, DateTime obdobi)
        {
            DbDelete(os_cislo, cislo_pom, obdobi, "3");
        }

        /// <summary>
        ///    Sloužící smazání normálního přescasu
        /// </summary>
        public static void DbDeletePrescasy(decimal os_cislo, short cislo_pom, DateTime obdobi)
        {
            DbDelete(os_cislo, cislo_pom, obdobi, "1,2");
        }

        /// <summary>
        /// Ma za ukol smazat narizene prescasy v databazi.
        /// </summary>
        /// <param name="os_cislo"></param>
        /// <param name="cislo_pom"></param>
        /// <param name="obdobi"></param>
        public static void DbDeletePrescasyNarizeneRozs(decimal os_cislo, short cislo_pom, DateTime obdobi)
        {
            DbDelete(os_cislo, cislo_pom, obdobi, "4,5");
        }

        /// <summary>
        ///    Načte tabulku podle sql
        /// </summary>
        private static DataTable _nactiTabulku(string sql)
        {
            // The reader is read by ordinal, so every select passed here must list its columns in
            // the order os_cislo, cislo_pom, prac_str, hodiny, datum_vzniku, obd_vzniku,
            // dat_uplatneni, prev_do_obd, co, odkud.
            var ret = _createTable();
            using (var re = SqlPrikaz.ExecuteReader(sql))
            {
                while (re.Read())
                {
                    var newRow = ret.Rows.Add();

                    newRow["os_cislo"] = GetNullOrData.GetDecimal(re, 0);
                    newRow["cislo_pom"] = GetNullOrData.GetDecimal(re, 1);
                    newRow["prac_str"] = GetNullOrData.GetDbString(re, 2);
                    // hodiny is read as Int32 into the column named delka.
                    newRow["delka"] = GetNullOrData.GetInt32(re, 3);
                    newRow["datum"] = GetNullOrData.GetDbDateTime(re, 4);
                    newRow["obd_vzniku"] = GetNullOrData.GetDbDateTime(re, 5);
                    newRow["dat_uplatneni"] = GetNullOrData.GetDbDateTime(re, 6);
                    newRow["prev_do_obd"] = GetNullOrData.GetDbDateTime(re, 7);
                    newRow["co"] = GetNullOrData.GetInt16(re, 8);
                    newRow["odkud"] = GetNullOrData.GetInt16(re, 9);
                }
            }

            return ret;
        }

        /// <summary>
        /// Vytvori datovou tabulku pro prescasy
        /// </summary>
        private static DataTable _createTable()
        {
            // Two column names differ from the table: delka holds hodiny and datum holds
            // datum_vzniku. GetPrescasyVeSvatek reads the datum name.
            var ret = new DataTable
                          {
                              Columns =
                                  {
                                      { "os_cislo", typeof(decimal) },
                                      { "cislo_pom", typeof(short) },
                                      { "prac_str", typeof(string) },
                                      { "delka", typeof(int) },
                                      { "datum", typeof(DateTime) },
                                      { "obd_vzniku", typeof(DateTime) },
                                      { "dat_uplatneni", typeof(DateTime) },
                                      { "prev_do_obd", typeof(DateTime) },
                                      { "co", typeof(short) },
                                      { "odkud", typeof(short) }
                                  }
                          };

            return ret;
        }

        /// <summary>
        ///    Odstrani prescasy v zadanem obdobi zamestnanci
        /// </summary>
        public static void OdstranPrescasy(decimal os_cislo, short? cislo_pom, DateTime obdobi)
        {
            // When no cislo_pom is given, the employment valid in obdobi from
            // Prac_pom.Platny_Pomer is used.
            if (cislo_pom == null)
                cislo_pom = Funkce.Prac_pom.Platny_Pomer(os_cislo, obdobi);

            DbDeletePrescasy(os_cislo, cislo_pom.Value, obdobi);

            // The note that goes with the overtime split is deleted only when the
            // ROZD_PRESC_POZNAMKA parameter is set.
            if (ParametryDochazky.ROZD_PRESC_POZNAMKA)
                RozdeleniPrescasu.SmazatPoznamkuKPrescasu(os_cislo, cislo_pom.Value, obdobi);
        }

        /// <summary>
        ///    Ma za ukol zaokrouhlit prescasy podle nadefinovacich pravidel v UPRAVA_HODIN.
        /// </summary>
        public static void ZaokrouhliPrescasy(PrescasyZdrojVolani zdroj, ref DataTable table, decimal os_cislo, short cislo_pom, DateTime obdobi, string sloupec)
        {
            // With no rounding rule found for the employee, the table is left unchanged.
            var dataRow = DochazkaFunkce.NajdiZaokrouhleniProDruhPom(os_cislo, cislo_pom, obdobi);

            if (dataRow != null)
            {
                int zaokrouhleni_skazani = 0;

                // The step comes from prescas_mzdy for Zpracovani and from prescas_prevod for
                // Uzaverka. Any other zdroj, or a null value, gives 0, and the table stays
                // unchanged.
                if (zdroj == PrescasyZdrojVolani.Zpracovani)
                    zaokrouhleni_skazani = (dataRow.prescas_mzdy == null ? 0 : dataRow.prescas_mzdy.Value);
                else if (zdroj == PrescasyZdrojVolani.Uzaverka)
                    zaokrouhleni_skazani = (dataRow.prescas_prevod == null ? 0 : dataRow.prescas_prevod.Value);

                if (zaokrouhleni_skazani == 0)
                    return;

                // The total is taken as an absolute value, so a negative total is rounded by its
                // size and the sign is handled per row below.
                var soucetPrescasu_koWizaokrouhlit = Convert.ToInt32(Math.Abs(Convert.ToInt32(table.AsEnumerable().Sum(row => row.Field<Int64>(sloupec)))));
                // Math.Round on decimal rounds halves to the even number. With a step of 30, a
                // total of 95 gives 3.17, then 3, then 90; a total of 75 gives 2.5, then 2, then
                // 60; a total of 105 gives 3.5, then 4, then 120.
                var soucetPrescasu_PozaokrouhleniVMinutach = Convert.ToInt32(Math.Round((decimal)soucetPrescasu_koWizaokrouhlit / (decimal)zaokrouhleni_skazani, 0)) * zaokrouhleni_skazani;
                // The difference is positive when the total was rounded down (95 becomes 90, so 5)
                // and negative when it was rounded up (105 becomes 120, so -15).
                var rozdilMinutZaokrouhleni = soucetPrescasu_koWizaokrouhlit - soucetPrescasu_PozaokrouhleniVMinutach;

                // The difference is taken from the rows in order until it reaches 0. With rows 3
                // and 92 and a difference of 5, the first row drops to 0, leaving 2, and the
                // second row becomes 90.
                for (int i = 0; i < table.Rows.Count; i++)
                {
                    if (rozdilMinutZaokrouhleni == 0)
                        break;

                    // Rows with a NULL value in the column are skipped and keep their NULL.
                    if (table.Rows[i][sloupec] != DBNull.Value)
                    {
                        var hodnota_zaznam = Convert.ToInt32(table.Rows[i][sloupec]);

                        if (hodnota_zaznam < 0)
                        {
                            // A negative row moves toward zero by the difference; for example, -20
                            // with a difference of 5 becomes -15. A negative difference makes it
                            // more negative instead, so -105 with a difference of -15 becomes
                            // -120.
                            if (Math.Abs(hodnota_zaznam) >= rozdilMinutZaokrouhleni)
                            {
                                hodnota_zaznam = hodnota_zaznam + rozdilMinutZaokrouhleni;
                                rozdilMinutZaokrouhleni = 0;
                                table.Rows[i][sloupec] = hodnota_zaznam;
                            }
                            else
                            {
                                rozdilMinutZaokrouhleni = rozdilMinutZaokrouhleni + hodnota_zaznam;
                                hodnota_zaznam = 0;
                                table.Rows[i][sloupec] = hodnota_zaznam;
                            }
                        }
                        else
                        {
                            // A non-negative row always absorbs a negative difference whole; for
                            // example, 105 with a difference of -15 becomes 120.
                            if (hodnota_zaznam >= rozdilMinutZaokrouhleni)
                            {
                                hodnota_zaznam = hodnota_zaznam - rozdilMinutZaokrouhleni;
                                rozdilMinutZaokrouhleni = 0;
                                table.Rows[i][sloupec] = hodnota_zaznam;
                            }
                            else
                            {
                                rozdilMinutZaokrouhleni = rozdilMinutZaokrouhleni - hodnota_zaznam;
                                hodnota_zaznam = 0;
                                table.Rows[i][sloupec] = hodnota_zaznam;
                            }
                        }
                    }
                }
            }
        }

        internal static void DbDeleteMimoradnaOdmenaMistoPrescasu(decimal osCislo, short cisloPom, DateTime obdobi)
        {
            // Deletes the co 6 rows that GetMimorOdmena reads.
            DbDelete(osCislo, cisloPom, obdobi, "6");
        }
    }
}
