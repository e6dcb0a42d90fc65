/*
 * Reads and updates training events (akce_zahl) and each worker's registration and attendance on
 * them (akce_ucast), and returns the DataTables the web pages bind to. Recording attendance runs
 * in a chain: a chip card is resolved to a worker in prukazy, the worker is registered through
 * Prihlasit if not yet listed, prezence_kdy is set or cleared, and VyhodnoceniSkoliciAkce then
 * writes or deletes the training record in sko_sezn when the AutomatickéSplněníÚčastí parameter is
 * "a". Events with systyp_akce "T1" point to a parent through nadriz_p_cislo. Registering on such
 * an event also registers the worker on the parent, and a registration on any event under the same
 * parent counts as being registered. All SQL goes through SqlPrikaz, and the current user comes
 * from Globals.OsCislo.
 */
namespace AlriDor.Vzdelavani
{
    using AlriDor.Data;
    using AlriDor.Extensions;
    using AlriDor.Funkce;
    using AlriDor.Prava;
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Data;
    using System.Data.SqlClient;
    using System.Globalization;
    using System.IO;
    using System.Linq;
    using System.Text.RegularExpressions;
    using System.Web;
    using Infor = AlriDor.InfoBlob.InfoBlob;

    /// <summary>
    /// DataObject lets ObjectDataSource controls list this class, and the methods marked with
    /// DataObjectMethod, at design time. The instance methods need an instance, which
    /// ObjectDataSource creates itself.
    /// </summary>
    [DataObject]
    public class SkoliciAkce
    {
        /// <summary>
        /// Returns the event name from akce_zahl with its padding trimmed. A null from the scalar
        /// query, such as when the number is not found, is returned as is.
        /// </summary>
        public static string Nazev(int cislo)
        {
            string s = SqlPrikaz.ExecuteScalarString("select nazev from akce_zahl where p_cislo = " + cislo.ToString());
            if (s != null)
                s = s.Trim();
            return s;
        }

        /// <summary>
        /// Turns a lecturer number from lektori into a trimmed name, or null when nothing is
        /// returned. Planovane and the two-argument RetriveAkce call it once per row to fill their
        /// lektor column.
        /// </summary>
        public static string Lektor(int cislo)
        {
            string s = SqlPrikaz.ExecuteScalarString("select lektor from lektori where cislo_lek = " + cislo.ToString());
            if (s != null)
                s = s.Trim();
            return s;
        }

        /// <summary>
        /// Prihlasen na akci
        /// </summary>
        public static bool JePrihlasen(int pCislo, decimal osCislo)
        {
            // Counts every akce_ucast row for this event and worker, so duplicate rows still give
            // true. Only a direct registration on this exact event number counts; the sibling rule
            // lives in JePrihlasenNaAkci.
            if (SqlPrikaz.ExecuteScalarInt32("select count(*) from akce_ucast where p_cislo = " + pCislo.ToString() +
                                             " and os_cislo = " + osCislo.ToString()) > 0)
                return true;

            return false;
        }

        /// <summary>
        /// Kontroluje prihlasen na zminenou akci nebo na zakladni akci jestlize je to tridni vzdelavani. Kontroluje se na vsechny vez zdelavani.
        /// </summary>
        private static bool JePrihlasenNaAkci(int pCislo, decimal osCislo)
        {
            // string.Empty is passed as the fallback so that Trim has a string to work on when the
            // event has no type or does not exist.
            string systypAkce = SqlPrikaz.ExecuteScalarString("select systyp_akce from akce_zahl where p_cislo = " + pCislo.ToString(), string.Empty).Trim();

            // A T1 event counts as taken when the worker is registered on any event that shares
            // its parent. Every other type, including empty, only checks the event itself in the
            // else branch.
            if (systypAkce == "T1")   //trida
            {
                // The fallback is -1 when no parent number comes back. A T1 event without a parent
                // then skips both checks and the method returns false.
                int nadrizeneCIslo = SqlPrikaz.ExecuteScalarInt32("select nadriz_p_cislo from akce_zahl where p_cislo = " + pCislo.ToString(), -1);

                if (nadrizeneCIslo >= 0)   //nadrizene cislo nalezeno
                {
                    // The sibling list includes pCislo itself, because it has the same
                    // nadriz_p_cislo, so a direct registration is still found here.
                    using (IDataReader reader = SqlPrikaz.ExecuteReader("select p_cislo from akce_zahl where nadriz_p_cislo = " + nadrizeneCIslo.ToString(), null))
                    {
                        while (reader.Read())
                        {
                            // Rows whose p_cislo is null read as -1 and are skipped by the test
                            // below.
                            int svoloCislo = GetNullOrData.GetInt32(reader, "p_cislo", -1);
                            if (svoloCislo >= 0)
                            {
                                // Returning from inside the using block still disposes the reader,
                                // so the explicit Close further down only runs after a full pass
                                // with no match.
                                if (JePrihlasen(svoloCislo, osCislo))
                                    return true;
                            }
                        }
                        reader.Close();
                    }
                }
            }
            else if (JePrihlasen(pCislo, osCislo))
                return true;

            return false;
        }


        /// <summary>
        /// Vraci pocet prihlasenych ucastniku na akci
        /// </summary>
        [DataObjectMethod(DataObjectMethodType.Select)]
        public static int PocetPrihlasenych(int pCislo)
        {
            // count(os_cislo) counts only rows with a non-null worker number. Prihlasit compares
            // this value with max_pocet, and RetriveAkce(int, short?) stores it in the
            // prihlasenych column.
            return (int)SqlPrikaz.ExecuteScalarInt32("select count(os_cislo) from akce_ucast where p_cislo = " + pCislo.ToString());
        }

        /// <summary>
        /// Vrati seznam prihlasenych ucastniku na dane vzdelavaci akce/skolu
        /// </summary>
        [DataObjectMethod(DataObjectMethodType.Select)]
        public static DataTable PrihlaseniUcastnici(int pCislo)
        {
            // The implicit join keeps only registrations whose worker exists in pracovnici, so a
            // registration without a matching worker is not listed. Rows are ordered by surname.
            string sql = "SELECT a.os_cislo, z.jmeno, z.prijmeni, a.prezence_kdy " +
                         "FROM akce_ucast a, pracovnici z " +
                         " WHERE z.os_cislo = a.os_cislo AND a.p_cislo = " + pCislo.ToString() + " ORDER BY z.prijmeni";

            // The column order differs from the SELECT order. That does not matter because each
            // value below is assigned by column name.
            DataTable dt = new DataTable();
            dt.Columns.Add("os_cislo", typeof(decimal));
            dt.Columns.Add("prijmeni", typeof(string));
            dt.Columns.Add("jmeno", typeof(string));
            dt.Columns.Add("prezence_kdy", typeof(DateTime));
            dt.Columns.Add("prezence", typeof(bool));

            using (IDataReader reader = SqlPrikaz.ExecuteReader(sql, null))
            {
                while (reader.Read())
                {
                    DataRow dr = dt.NewRow();
                    dr["os_cislo"] = GetNullOrData.GetDbDecimal(reader, 0);
                    dr["jmeno"] = GetNullOrData.GetDbString(reader, 1);
                    dr["prijmeni"] = GetNullOrData.GetDbString(reader, 2);
                    // prezence_kdy is stored as a 19-character date-time string, the same form
                    // Zapsat_ucast writes with F_DateTime.DateTimeToString19. It is parsed back
                    // here, or DBNull when it is empty.
                    dr["prezence_kdy"] = GetNullOrData.GetDbDateTimeFromString19(reader, 3);
                    // prezence is true exactly when the stored string parses to a date-time, which
                    // means attendance has been recorded.
                    dr["prezence"] = (GetNullOrData.GetDateTimeFromString19(reader, 3) != null);
                    dt.Rows.Add(dr);
                }
                reader.Close();
            }
            return dt;
        }

        /// <summary>
        /// Zapise ucast na zadanou akci na zaklade ohonu citace skolici karty
        /// </summary>
        public static string Zapsat_ucast(int p_cislo, string card_code)
        {
            // The chip code is passed as a parameter. Only cards with system_pouziti = 1 are
            // matched.
            string sql = @"SELECT os_cislo FROM prukazy WHERE system_pouziti = 1 AND chip_code = @chip_code";
         
            ParametryPrikazu parametry = new ParametryPrikazu() {
                new VelmeZo("chip_code", DbType.String, card_code)
             };

            // The decimal? is null when no card row matches, which leads to the not-found message.
            var os_cislo = SqlPrikaz.ExecuteScalar<decimal?>(sql, ref parametry);
            if(os_cislo.HasValue)
            {
                // The inner overload returns -1 when the event is full, otherwise the number of
                // akce_ucast rows it updated. Only a positive count gives the success text. A
                // result of 0 also ends up with the capacity message, for example when Prihlasit
                // returned 0 because the worker is registered only on a sibling T1 event, so the
                // update hit no row.
                if (Zapsat_ucast(p_cislo, os_cislo.Value, true) > 0)
                    return AlriDor.Funkce.Pracovnik.CeleJmeno(os_cislo.Value) + " : Účast byla zaevidována.";
                else
                    return AlriDor.Funkce.Pracovnik.CeleJmeno(os_cislo.Value) + " : Překročeno maximální množství účastníků";
            }
            else
            {
                // Returned when no card with this code and system_pouziti = 1 exists. No database
                // write happens in that case.
                return "Tato karta nebyla nalezena v evidenci průkazů.";
            }
          
        }



        /// <summary>
        /// zapsat true stamps the current time into prezence_kdy and false clears it, so one method
        /// both records and withdraws attendance. The worker is registered first if missing.
        /// Returns -1 when registration was refused because the event is full, otherwise the number
        /// of rows the UPDATE touched.
        /// </summary>
        public static int Zapsat_ucast(int p_cislo, decimal oscislo, bool zapsat)
        {
            // The current participant list decides whether registration is needed. Because &&
            // short-circuits, Prihlasit runs only for a worker who is not listed, and only its -1
            // (full) aborts. A 0 from Prihlasit (already registered through a sibling) falls
            // through to the UPDATE.
            var ucastnici = PrihlaseniUcastnici(p_cislo);
            //ulozi zapis ucasti bez kontroly prezence
            if (ucastnici.AsEnumerable().FirstOrDefault(x => GetNullOrData.GetDecimal(x["os_cislo"]) == oscislo) == null && Prihlasit(p_cislo, oscislo) == -1)
                return -1;
            // The timestamp is written as a quoted 19-character string, or SQL null when zapsat is
            // false. The returned count is what the card overload tests with > 0.
            int returnValue = SqlPrikaz.ExecuteNonQuery("UPDATE akce_ucast SET prezence_kdy = " + (zapsat ? "'" + F_DateTime.DateTimeToString19(DateTime.Now) + "'" : " null ") +
                                                        " WHERE p_cislo = " + SqlPrikaz.ValueToString(p_cislo) + " AND os_cislo = " + SqlPrikaz.ValueToString(oscislo));

            // The evaluation step runs only when this parameter reads exactly "a". Any other value
            // leaves vyhodnoc_ucast and sko_sezn untouched.
            string dalsiovergen = Parametry.ParametrCti("AutomatickéSplněníÚčastí");
            if (dalsiovergen == "a")
                VyhodnoceniSkoliciAkce(p_cislo, oscislo, zapsat);

            return returnValue;
        }

        /// <summary>
        /// Evaluates one worker on one event. It loads the event and its certificate period, stops
        /// unless systyp_akce is empty or T1, and then marks vyhodnoc_ucast on the event and its
        /// parent. With zapsat true it also inserts a sko_sezn record if none exists for this event
        /// number. With zapsat false it clears the marks and deletes the record.
        /// </summary>
        public static void VyhodnoceniSkoliciAkce(int p_cislo, decimal oscislo, bool zapsat)
        {
            string sql = "SELECT a.p_cislo, a.nazev, a.dat_od, a.dat_do, a.pro_co, c.perioda, a.lektor, a.typ, a.celkem_dnu, a.suma_hodin, " +
                         "a.systyp_akce, a.nadriz_p_cislo FROM akce_zahl a LEFT OUTER JOIN sko_cisl c ON c.cislo = a.pro_co WHERE p_cislo = @p_cislo";
            // os_cislo is added now even though the first query does not use it. The same list is
            // extended below and reused by the UPDATE and the COUNT, which do need it.
            ParametryPrikazu parametry = new ParametryPrikazu() {
                new VelmeZo("p_cislo", DbType.Int32, p_cislo),
                new VelmeZo("os_cislo", DbType.Decimal, oscislo)
            };

            // The anonymous object only gives ToList the shape and member types to map the row
            // into, and FirstOrDefault takes the single event. perioda comes from sko_cisl through
            // the left join, so it is null when pro_co has no code list row.
            var akce = SqlPrikaz.ExecuteCommand(sql, ref parametry)
                                .ToList(new
                                {
                                    p_cislo = 0,
                                    nazev = "",
                                    dat_od = (DateTime?)DateTime.Now,
                                    dat_do = (DateTime?)DateTime.Now,
                                    pro_co = "",
                                    perioda = (short?)0,
                                    lektor = (int?)0,
                                    typ = "",
                                    celkem_dnu = (decimal?)0M,
                                    suma_hodin = (decimal?)0M,
                                    systyp_akce = "",
                                    nadriz_p_cislo = (int?)0,
                                })
                                .FirstOrDefault();

            // Only events with an empty type or type T1 are evaluated. For example, an event of
            // type PP returns here with no change.
            if (!string.IsNullOrEmpty(akce.systyp_akce) && akce.systyp_akce != "T1")
                return;

            // The parent number may be null. It is only referenced in the SQL when the event has a
            // parent.
            parametry.Add(new VelmeZo("nadriz_p_cislo", DbType.Int32, akce.nadriz_p_cislo));
            // "A" is the code SkolAkceZam shows as splnil. A null clears the evaluation when
            // attendance is withdrawn.
            parametry.Add(new VelmeZo("vyhodnoc_ucast", DbType.String, zapsat ? "A" : null));
            parametry.Add(new VelmeZo("vyhodnoc_datum", DbType.DateTime, zapsat ? DateTime.Now.Date : (DateTime?)null));


            // With a parent the filter covers both rows. For example, event 12 with parent 10
            // gives WHERE (p_cislo = 12 OR p_cislo = 10) AND os_cislo = @os_cislo, so the parent's
            // registration is evaluated together with the child's.
            SqlPrikaz.ExecuteNonQuery($"UPDATE akce_ucast SET vyhodnoc_ucast = @vyhodnoc_ucast, vyhodnoc_datum = @vyhodnoc_datum WHERE (p_cislo = @p_cislo{(akce.nadriz_p_cislo == null ? "" : " OR p_cislo = @nadriz_p_cislo")}) AND os_cislo = @os_cislo", ref parametry);

            if (zapsat)
            {
                // The insert below only runs when sko_sezn holds no row for this worker under
                // @p_cislo from the shared list, which is the event's own number.
                if (SqlPrikaz.ExecuteScalar<int>("SELECT COUNT(*) FROM sko_sezn WHERE os_cislo = @os_cislo AND p_cislo = @p_cislo", ref parametry) == 0)
                {
                    // A single-day event with no end date uses its start date as the completion
                    // date.
                    var dat_do = akce.dat_do ?? akce.dat_od;
                    // A fresh list replaces the shared one. The record is filed under the parent
                    // number when there is one. plati_do is the completion date plus perioda
                    // months: a course completed on day D with perioda 24 is valid until D plus 24
                    // months. A null period or a null date leaves plati_do null.
                    parametry = new ParametryPrikazu()
                    {
                        new VelmeZo("os_cislo", DbType.Decimal, oscislo),
                        new VelmeZo("p_cislo", DbType.Int32, akce.nadriz_p_cislo ?? akce.p_cislo),
                        new VelmeZo("cis_osve", DbType.String, akce.pro_co),
                        new VelmeZo("datum", DbType.DateTime, dat_do),
                        new VelmeZo("plati_do", DbType.DateTime, akce.perioda == null || dat_do == null ? (DateTime?)null : ((DateTime)dat_do).AddMonths((int)akce.perioda)),
                        new VelmeZo("skoleni", DbType.String, akce.nazev),
                        new VelmeZo("lektor", DbType.Int32, akce.lektor),
                        new VelmeZo("typ", DbType.String, akce.typ),
                        new VelmeZo("celkem_dnu", DbType.Decimal, akce.celkem_dnu),
                        new VelmeZo("suma_hodin", DbType.Decimal, akce.suma_hodin)
                    };


                    // cis_osve takes pro_co, which links the record to the certificate type in
                    // sko_cisl, and skoleni keeps the event name.
                    SqlPrikaz.ExecuteNonQuery(@"INSERT INTO sko_sezn(os_cislo, p_cislo, cis_osve, datum, plati_do, skoleni, lektor, typ, celkem_dnu, suma_hodin) VALUES(@os_cislo, @p_cislo, @cis_osve, @datum, @plati_do, @skoleni, @lektor, @typ, @celkem_dnu, @suma_hodin)", ref parametry);
                }
            }
            else
            {
                // The delete uses the same key the insert uses, the parent number when present,
                // otherwise the event number.
                parametry = new ParametryPrikazu()
                {
                    new VelmeZo("p_cislo", DbType.Int32, akce.nadriz_p_cislo ?? akce.p_cislo),
                    new VelmeZo("os_cislo", DbType.Decimal, oscislo)
                };
                // All sko_sezn rows for this worker under that number are removed. The
                // vyhodnoc_ucast marks were already cleared by the UPDATE above.
                SqlPrikaz.ExecuteNonQuery(@"DELETE FROM sko_sezn WHERE os_cislo = @os_cislo AND p_cislo = @p_cislo", ref parametry);
            }

        }

        /// <summary>
        /// vraci 1 pokud se provede pridani, 0 pokud je vybrany ucastnik prihlasen, -1 pokud uz nejsou volna mista
        /// </summary>
        public static int Prihlasit(int pCislo, decimal osCislo)
        {
            //Kontrola jestli uz neni prihlasen
            if (JePrihlasenNaAkci(pCislo, osCislo))
                return 0;

            // max_pocet falls back to short.MaxValue when there is no value, which in effect means
            // no limit. If the lifted short? is null, the >= test is false and registration goes
            // ahead.
            short? maxPocet = SqlPrikaz.ExecuteScalarInt16("select max_pocet from akce_zahl where p_cislo = " + pCislo.ToString(), short.MaxValue);

            // For example, max_pocet 20 with 20 registered returns -1. With 19 registered, the
            // worker becomes the twentieth.
            if (PocetPrihlasenych(pCislo) >= maxPocet)
                return -1;

            // The next order number is the highest so far plus one. The fallback 0 makes the first
            // registration number 1.
            short? poradovePrihlaseni = SqlPrikaz.ExecuteScalarInt16("select max(por_prihlaseni) from akce_ucast where p_cislo = " + pCislo.ToString(), 0);
            poradovePrihlaseni++;

            // The registration row records zdroj 'w', the order number and today's date. Values
            // are formatted into the SQL by SqlPrikaz.ValueToString.
            SqlPrikaz.ExecuteNonQuery("insert into akce_ucast (p_cislo, os_cislo, zdroj, por_prihlaseni, dat_prihlaseni) values(" +
                                      SqlPrikaz.ValueToString(pCislo) + "," +
                                      SqlPrikaz.ValueToString(osCislo) + "," +
                                      "'w'," +
                                      SqlPrikaz.ValueToString(poradovePrihlaseni) + "," +
                                      SqlPrikaz.ValueToString(DateTime.Today) + ")");

            // The type and parent are read again after the insert to decide whether the parent
            // needs a registration as well.
            ParametryPrikazu parametry = new ParametryPrikazu()
            {
                new VelmeZo("p_cislo", DbType.Int32, pCislo)
            };

            var akce = SqlPrikaz.ExecuteCommand("SELECT systyp_akce, nadriz_p_cislo FROM akce_zahl WHERE p_cislo = @p_cislo", ref parametry);

            // Only T1 events carry their registration up to the parent. The trim flag on GetString
            // lets padded values such as "T1  " still match.
            if (akce.Rows.Count > 0 && GetNullOrData.GetString(akce.Rows[0]["systyp_akce"], "", true) == "T1")
            {
                // A null parent means there is nothing to register on, so only the child row
                // exists.
                int? nadcislo = GetNullOrData.GetInt32(akce.Rows[0]["nadriz_p_cislo"]);
                if (nadcislo != null)
                {
                    parametry = new ParametryPrikazu()
                    {
                        new VelmeZo("p_cislo", DbType.Int32, nadcislo),
                        new VelmeZo("os_cislo", DbType.Decimal, osCislo)
                    };

                    // The parent row is inserted only when the worker has none yet, so registering
                    // on several sibling events leaves a single parent registration.
                    if (SqlPrikaz.ExecuteScalar<int>("SELECT COUNT(*) FROM akce_ucast WHERE p_cislo = @p_cislo AND os_cislo = @os_cislo", ref parametry) == 0)
                    {
                        // Same numbering rule as above, counted within the parent event. The
                        // fallback 0 gives 1 for the first registration. The parent's max_pocet is
                        // not consulted.
                        var poradi = SqlPrikaz.ExecuteScalar<Int16>("SELECT MAX(por_prihlaseni) FROM akce_ucast WHERE p_cislo = @p_cislo", 0, ref parametry);
                        poradi += 1;

                        parametry = new ParametryPrikazu()
                        {
                            new VelmeZo("p_cislo", DbType.Int32, nadcislo),
                            new VelmeZo("os_cislo", DbType.Decimal, osCislo),
                            new VelmeZo("poradi", DbType.Int16, poradi),
                            new VelmeZo("today", DbType.DateTime, DateTime.Today)
                        };

                        // The parent registration uses the same zdroj 'w' and today's date as the
                        // child row.
                        SqlPrikaz.ExecuteNonQuery("INSERT INTO akce_ucast (p_cislo, os_cislo, zdroj, por_prihlaseni, dat_prihlaseni) VALUES(@p_cislo, @os_cislo, 'w', @poradi, @today)", ref parametry);

                    }
                }
            }

            // 1 is returned once the event row is inserted, whether or not a parent row was added.
            return 1;
        }

        /// <summary>
        /// Removes only the direct registration on this event. Parent or sibling rows made through
        /// the T1 rule stay in place.
        /// </summary>
        public static void Odhlasit(int pCislo, decimal osCislo)
        {
            SqlPrikaz.ExecuteNonQuery("delete from akce_ucast where p_cislo = " + pCislo.ToString() + " and os_cislo = " + osCislo.ToString());
        }

        /// <summary>
        /// Only null, PP, T1 and VC are shown in the lists. An empty string is not null, so it
        /// returns false, and any other code such as XX is hidden.
        /// </summary>
        public static bool Zobrazovat(string sysTypAkce)
        {
            if (sysTypAkce == null || sysTypAkce == "PP" || sysTypAkce == "T1" || sysTypAkce == "VC")
                return true;
            return false;
        }

        /// <summary>
        /// Vrati datatable predplanovanych skol/vzdelavacich akci od dnesniho data
        /// </summary>
        [DataObjectMethod(DataObjectMethodType.Select)]
        public DataTable Planovane(int pCislo = 0)
        {
            // Calls the full overload with no dates and a pCislo of 0, so the argument given here
            // has no effect. The result is every public event starting today or later.
            return this.Planovane(null, null);
        }

        /// <summary>
        /// Vrati datatable predplanovanych skol/vzdelavacich akci od dnesniho data
        /// </summary>
        [DataObjectMethod(DataObjectMethodType.Select)]
        public DataTable Planovane(DateTime? datum_od, DateTime? datum_do, int pCislo = 0)
        {
            // hodina and hodina_do hold times written with the culture's decimal separator. With a
            // comma as separator, a stored 8,30 is shown as 8:30.
            string separator = CultureInfo.CurrentCulture.NumberFormat.CurrencyDecimalSeparator;

            DataTable dt = new DataTable();
            dt.Columns.Add("p_cislo", typeof(int));
            dt.Columns.Add("cislo_akce", typeof(string));
            dt.Columns.Add("nazev", typeof(string));
            dt.Columns.Add("dat_od", typeof(DateTime));
            dt.Columns.Add("dat_do", typeof(DateTime));
            dt.Columns.Add("lektor", typeof(string));
            dt.Columns.Add("osv_cislo", typeof(string));
            dt.Columns.Add("osv_nazev", typeof(string));
            dt.Columns.Add("max_prihlasenych", typeof(Int16));
            dt.Columns.Add("prihlasenych", typeof(int));
            dt.Columns.Add("ucast", typeof(int));
            dt.Columns.Add("proc", typeof(int));
            dt.Columns.Add("cas_od", typeof(string));
            dt.Columns.Add("cas_do", typeof(string));
            dt.Columns.Add("ucebna", typeof(string));
            dt.Columns.Add("systyp_akce", typeof(string));
            dt.Columns.Add("nadriz_p_cislo", typeof(int));
            dt.Columns.Add("poznamka", typeof(string));
            dt.Columns.Add("verejna", typeof(Int16));
            // Two correlated subqueries count registrations and recorded attendances per event.
            // WHERE 1=1 lets each optional filter below start with AND.
            string sql = "SELECT a.p_cislo, a.cislo_akce, a.nazev, a.dat_od, a.dat_do, a.lektor, a.pro_co, a.max_pocet, a.hodina, " +
                         "a.hodina_do, a.ucebna, a.systyp_akce, a.nadriz_p_cislo, a.poznamka, a.verejna, (SELECT COUNT(u.os_cislo) " +
                         "FROM akce_ucast u WHERE u.p_cislo = a.p_cislo) AS prihlasenych, (SELECT COUNT(v.os_cislo) FROM akce_ucast v " +
                         "WHERE v.p_cislo = a.p_cislo AND v.prezence_kdy IS NOT NULL) AS ucast FROM akce_zahl a WHERE 1=1 ";

            // With both bounds the filter keeps events that overlap the range. A missing start or
            // end is replaced by the other date of the event.
            if (datum_od != null && datum_do != null)
            {
                sql += "AND ((a.dat_od IS NULL AND a.dat_do <= @datum_do) OR (a.dat_od IS NOT NULL AND a.dat_od <= @datum_do)) ";
                sql += "AND ((a.dat_do IS NULL AND a.dat_od >= @datum_od) OR (a.dat_do IS NOT NULL AND a.dat_do >= @datum_od)) ";
            }
            else
            {
                // With only a start bound, both the event's start and its end must be on or after
                // datum_od, again substituting one date when the other is null.
                if (datum_od != null)
                {
                    sql += "AND ((a.dat_od IS NULL AND a.dat_do >= @datum_od) OR (a.dat_od IS NOT NULL AND a.dat_od >= @datum_od)) ";
                    sql += "AND ((a.dat_do IS NULL AND a.dat_od >= @datum_od) OR (a.dat_do IS NOT NULL AND a.dat_do >= @datum_od)) ";
                }
                else if (datum_do != null)
                {
                    // With only an end bound, both dates must be on or before datum_do, so events
                    // still running after datum_do are left out.
                    sql += "AND ((a.dat_od IS NULL AND a.dat_do <= @datum_do) OR (a.dat_od IS NOT NULL AND a.dat_od <= @datum_do)) ";
                    sql += "AND ((a.dat_do IS NULL AND a.dat_od <= @datum_do) OR (a.dat_do IS NOT NULL AND a.dat_do <= @datum_do)) ";
                }
                else
                {
                    // Without dates only events starting today or later are listed. Events with a
                    // null dat_od fail this test.
                    sql += "AND a.dat_od >= @today ";
                }
            }
            // Events with a null verejna never appear. Both 0 and 1 pass here, and Prihlasovani
            // then tests the value itself.
            sql += "AND a.verejna IS NOT NULL ";
            sql += pCislo == 0 ? "" : " AND a.p_cislo = @p_cislo ";
            sql += "ORDER BY a.dat_od, a.hodina, a.nazev";

            // All four parameters are always sent, even those the chosen filter does not
            // reference. A null date goes as a null parameter.
            ParametryPrikazu parametry = new ParametryPrikazu()
            {
                new VelmeZo("datum_od", DbType.DateTime, datum_od),
                new VelmeZo("datum_do", DbType.DateTime, datum_do),
                new VelmeZo("today", DbType.DateTime, DateTime.Today),
                new VelmeZo("p_cislo", DbType.Int32, pCislo)
            };

            using (IDataReader reader = SqlPrikaz.ExecuteReader(sql, ref parametry))
            {
                while (reader.Read())
                {
                    // Type filtering happens per row in code rather than in the SQL, so hidden
                    // types still count toward the reader loop but not the table.
                    if (Zobrazovat(GetNullOrData.GetString(reader, "systyp_akce")) == false)
                        continue;

                    DataRow dr = dt.NewRow();

                    // p_cislo is read with GetInt32 directly, which expects a non-null integer
                    // key.
                    int cislo = reader.GetInt32(0);
                    dr["p_cislo"] = cislo;

                    dr["cislo_akce"] = GetNullOrData.GetDbString(reader, 1);
                    dr["nazev"] = GetNullOrData.GetDbString(reader, 2);
                    dr["dat_od"] = GetNullOrData.GetDbDateTime(reader, 3);
                    dr["dat_do"] = GetNullOrData.GetDbDateTime(reader, 4);

                    // The lecturer number is turned into a name with a separate query per row.
                    // With no lecturer the column stays DBNull.
                    int? lektor = GetNullOrData.GetInt32(reader, 5);
                    if (lektor != null)
                        dr["lektor"] = Lektor(lektor.Value);

                    string osvCislo = (GetNullOrData.GetString(reader, 6, string.Empty)).Trim();
                    dr["osv_cislo"] = osvCislo;

                    // The certificate name is looked up only when pro_co is not blank after
                    // trimming.
                    if (string.IsNullOrEmpty(osvCislo) == false)
                        dr["osv_nazev"] = Osvedceni.Nazev(osvCislo);

                    dr["max_prihlasenych"] = GetNullOrData.GetDbInt16(reader, 7);


                    int prihlasenych = GetNullOrData.GetInt32(reader, "prihlasenych", 0);
                    int ucasti = GetNullOrData.GetInt32(reader, "ucast", 0);
                    // Attendance rate in whole percent. For example, 8 registered and 6 attended
                    // gives 6/8*100 = 75, and 1 of 3 gives 33.33, rounded to 33 by
                    // Convert.ToInt32. Zero registrations gives 0 instead of a division by zero.
                    int procent = Convert.ToInt32(prihlasenych == 0 ? 0 : ((decimal)ucasti / prihlasenych) * 100);

                    dr["prihlasenych"] = prihlasenych;
                    dr["ucast"] = ucasti;
                    dr["proc"] = procent;

                    var cas = GetNullOrData.GetString(reader, 8);
                    if (cas != null)
                        dr["cas_od"] = cas.Trim().Replace(separator, ":");

                    cas = GetNullOrData.GetString(reader, 9);
                    if (cas != null)
                        dr["cas_do"] = cas.Trim().Replace(separator, ":");

                    dr["ucebna"] = GetNullOrData.GetDbString(reader, 10);
                    dr["systyp_akce"] = GetNullOrData.GetDbString(reader, "systyp_akce");
                    dr["nadriz_p_cislo"] = GetNullOrData.GetDbInt32(reader, "nadriz_p_cislo");
                    dr["poznamka"] = GetNullOrData.GetDbString(reader, "poznamka", true);
                    // A null verejna is stored as 0, because Prihlasovani casts this column
                    // straight to Int16.
                    dr["verejna"] = GetNullOrData.GetInt16(reader, "verejna", 0);

                    dt.Rows.Add(dr);
                }
                reader.Close();
            }

            return dt;
        }

        /// <summary>
        /// Vrati datatable planovanych skol/vzdelavacich akci od dnesniho data ke ktere mohu prihlasovat
        /// </summary>
        [DataObjectMethod(DataObjectMethodType.Select)]
        public DataTable Prihlasovani()
        {
            // AkcePrihlStop is the number of hours before dat_od when registration closes. If it
            // does not parse, the value stays 0 and no cutoff is applied.
            double verejneAkce;
            double.TryParse(Parametry.ParametrCti("AkcePrihlStop"), out verejneAkce);

            //nezobrazit v prihlasovaci tabulce neprihlaseny tride vzdelani
            DataTable dt = Planovane();
            // The loop runs backwards so that removing a row does not shift the rows still to be
            // visited.
            for (int i = dt.Rows.Count - 1; i >= 0; i--)
            {
                DataRow dr = dt.Rows[i];
                if (GetNullOrData.GetString(dr["systyp_akce"]) == "T1")
                {
                    // A T1 event is offered only to users registered on its parent. A T1 row
                    // without a parent reads -1 and stays.
                    int nadcislo = GetNullOrData.GetInt32(dr["nadriz_p_cislo"], -1);
                    if (nadcislo >= 0 && JePrihlasen(nadcislo, Globals.OsCislo) == false)
                        dt.Rows.Remove(dr);
                }
            }

            // The status columns are added after filtering, so they are only filled for rows that
            // will be shown.
            dt.Columns.Add("povoleno", typeof(bool));
            dt.Columns.Add("status", typeof(bool));
            dt.Columns.Add("status_text", typeof(string));
            foreach (DataRow dr in dt.Rows)
            {
                bool prihlasen = JePrihlasen((int)dr["p_cislo"], Globals.OsCislo);
                bool povoleno = false;

                // Events with verejna 0 never allow registration, even for users already
                // registered on them.
                if ((Int16)dr["verejna"] != 0)
                {
                    bool uzavreno = false;

                    if (verejneAkce > 0)  //pokud je datum omezeno jen nekolik hodin pred a kontroluju se verejne akce?
                    {
                        // A missing dat_od becomes DateTime.MaxValue, so the deadline is never
                        // reached. With AkcePrihlStop 24 and dat_od at midnight, registration
                        // closes at midnight a day earlier.
                        DateTime datum_od = GetNullOrData.GetValue<DateTime>(dr["dat_od"], DateTime.MaxValue);
                        DateTime lastHour = datum_od.AddHours(-verejneAkce);
                        uzavreno = DateTime.Now >= lastHour;
                    }

                    if (uzavreno == false)
                    {
                        // A registered user may always act on a public event before the deadline,
                        // so the button can be used to unregister even when the event is full.
                        if (prihlasen)  //jsem prihlasen budu moct se odhlasit
                            povoleno = true;
                        else
                        {
                            object o = dr["max_prihlasenych"];
                            if (o != DBNull.Value)
                            {
                                // Registration is open only while places remain. For example, a
                                // maximum of 15 with 15 registered gives false, and with no
                                // maximum set it is always open.
                                short maxPrihlasenych = (short)o;
                                int prihlasenych = (int)dr["prihlasenych"];
                                povoleno = maxPrihlasenych > prihlasenych;
                            }
                            else
                            {
                                povoleno = true;
                            }
                        }
                    }
                }

                // povoleno drives whether the user may act on the row, status says whether the
                // user is registered, and status_text is the matching label.
                dr["povoleno"] = povoleno;
                dr["status"] = prihlasen;
                dr["status_text"] = (prihlasen == true ? "Jste přihlášen(a)" : "Nejste přihlášen(a)");
            }

            return dt;
        }

        /// <summary>
        /// Parameterless overload for the bound control. It lists the registrations of the user in
        /// Globals.OsCislo.
        /// </summary>
        [DataObjectMethod(DataObjectMethodType.Select)]
        public DataTable SkolAkceZam()
        {
            //kontroluji vse pro pro ucastniky na akci, ptam se na globalni OsCislo a toho testuji
            return SkolAkceZam(Globals.OsCislo);
        }

        /// <summary>
        /// Vraci prihlasene na akci vzdelavani ve vsech konstelacich
        /// </summary>
        [DataObjectMethod(DataObjectMethodType.Select)]
        public DataTable SkolAkceZam(decimal? os_cislo)
        {
            // The table has one row per registration, filled with event, cost, evaluation and
            // worker data.
            DataTable dt = new DataTable();
            dt.Columns.Add("p_cislo", typeof(int));
            dt.Columns.Add("nazev", typeof(string));
            dt.Columns.Add("dat_od", typeof(DateTime));
            dt.Columns.Add("dat_do", typeof(DateTime));
            dt.Columns.Add("probehla", typeof(bool));
            dt.Columns.Add("lektor", typeof(string));
            dt.Columns.Add("osv_cislo", typeof(string));
            dt.Columns.Add("osv_nazev", typeof(string));
            dt.Columns.Add("celkem_dnu", typeof(decimal));
            dt.Columns.Add("suma_hodin", typeof(decimal));
            dt.Columns.Add("cislo_akce", typeof(string));
            dt.Columns.Add("naklady", typeof(decimal));
            dt.Columns.Add("plneni", typeof(string));
            dt.Columns.Add("typ_akreditace", typeof(string));
            dt.Columns.Add("os_cislo", typeof(decimal));
            dt.Columns.Add("jmeno", typeof(string));
            dt.Columns.Add("prijmeni", typeof(string));
            dt.Columns.Add("str_nazev", typeof(string));

            // Joins each registration to its event, lecturer, certificate type, worker and home
            // department. Only events with a start date are included, sorted by surname and then
            // newest first. A null os_cislo drops the worker filter and returns every
            // registration.
            string sql = "SELECT a.p_cislo, a.nazev, a.dat_od, a.dat_do, l.lektor, a.pro_co, a.celkem_dnu, a.suma_hodin, a.cislo_akce, a.systyp_akce, " +
                         "u.naklady, u.naklady_ost, u.vyhodnoc_ucast, a.typ_akreditace, c.text_osve, " +
                         "u.os_cislo, z.jmeno, z.prijmeni, s.nazev AS str_nazev " +
                         "FROM akce_ucast u INNER JOIN akce_zahl a ON a.p_cislo = u.p_cislo LEFT OUTER JOIN lektori l ON l.cislo_lek = a.lektor " +
                         "LEFT OUTER JOIN sko_cisl c ON c.cislo = a.pro_co LEFT OUTER JOIN pracovnici z ON z.os_cislo = u.os_cislo " +
                         "LEFT OUTER JOIN stred s ON s.str = z.kmen_str WHERE a.dat_od IS NOT NULL" + (os_cislo == null ? "" : " AND u.os_cislo = @os_cislo") + " ORDER BY z.prijmeni, a.dat_od desc";

            // This constructor takes the value before the DbType. When os_cislo is null the
            // parameter is still sent but not referenced.
            ParametryPrikazu parametry = new ParametryPrikazu() { new VelmeZo("os_cislo", os_cislo, DbType.Decimal) };
            // Row permissions are checked per participant below, so rows the user may not see are
            // skipped rather than filtered in SQL.
            RadkovePrava rp = Globals.RadkovePrava;
            using (IDataReader reader = SqlPrikaz.ExecuteReader(sql, ref parametry))
            {
                while (reader.Read())
                {
                    // A null worker number reads as 0 before the permission check.
                    decimal ucastnikOsCislo = GetNullOrData.GetDecimal(reader, 15, 0);
                    if (rp.OsCislo(ucastnikOsCislo) == false)
                        continue;
                    if (Zobrazovat(GetNullOrData.GetString(reader, 9)) == false)
                        continue;

                    DataRow dr = dt.NewRow();
                    int cislo = reader.GetInt32(0);
                    dr["p_cislo"] = cislo;
                    dr["nazev"] = GetNullOrData.GetDbString(reader, 1);

                    // Rows are added only when dat_od is present. All other fields are filled
                    // inside this block.
                    DateTime? datod = GetNullOrData.GetDateTime(reader, 2);
                    if (datod != null)
                    {
                        dr["dat_od"] = datod;
                        dr["dat_do"] = GetNullOrData.GetDbDateTime(reader, 3);

                        // probehla is true only when the event started before today. An event
                        // starting today is not yet counted as past.
                        bool probehla = datod < DateTime.Today;
                        dr["probehla"] = probehla;

                        dr["lektor"] = GetNullOrData.GetDbString(reader, 4);
                        dr["osv_cislo"] = GetNullOrData.GetString(reader, 5, string.Empty, true);
                        dr["osv_nazev"] = GetNullOrData.GetDbString(reader, 14, true);
                        dr["celkem_dnu"] = GetNullOrData.GetDbDecimal(reader, 6);
                        dr["suma_hodin"] = GetNullOrData.GetDbDecimal(reader, 7);
                        dr["cislo_akce"] = GetNullOrData.GetString(reader, 8, string.Empty).Trim();
                        // Both cost fields read null as 0 and are shown as one sum. For example,
                        // 1200 plus 300 gives 1500.
                        decimal naklady = GetNullOrData.GetDecimal(reader, 10, 0);
                        decimal nakladyOst = GetNullOrData.GetDecimal(reader, 11, 0);
                        dr["naklady"] = naklady + nakladyOst;
                        // The evaluation codes map to display texts. Null or any unknown code
                        // shows as nevyhodnoceno.
                        switch (GetNullOrData.GetString(reader, 12))
                        {
                            case "A": dr["plneni"] = "splnil"; break;
                            case "N": dr["plneni"] = "nesplnil"; break;
                            case "O": dr["plneni"] = "omluvená abs."; break;
                            case "X": dr["plneni"] = "neomluv. abs."; break;
                            default: dr["plneni"] = "nevyhodnoceno"; break;
                        }
                        dr["typ_akreditace"] = GetNullOrData.GetDbString(reader, 13, true);
                        dr["os_cislo"] = ucastnikOsCislo;
                        dr["jmeno"] = GetNullOrData.GetDbString(reader, 16, true);
                        dr["prijmeni"] = GetNullOrData.GetDbString(reader, 17, true);
                        dr["str_nazev"] = GetNullOrData.GetDbString(reader, 18, true);

                        dt.Rows.Add(dr);
                    }
                }
                reader.Close();
            }
            return dt;
        }




        /// <summary>
        /// Vraci obsah skolici akce
        /// </summary>
        [DataObjectMethod(DataObjectMethodType.Select)]
        public DataTable ObsahAkce(int pCislo)
        {
            // Lists the numbered content items of one event. There is no ORDER BY, so the row
            // order is whatever the database returns.
            DataTable dt = new DataTable();
            dt.Columns.Add("cislo", typeof(Int16));
            dt.Columns.Add("nazev", typeof(string));
            using (IDataReader reader = SqlPrikaz.ExecuteReader("select bod_cislo, bod from akce_obsah where p_cislo = " + pCislo.ToString()))
            {
                while (reader.Read())
                {
                    DataRow dr = dt.NewRow();
                    dr["cislo"] = GetNullOrData.GetDbInt16(reader, 0);
                    dr["nazev"] = GetNullOrData.GetDbString(reader, 1);
                    dt.Rows.Add(dr);
                }
                reader.Close();
            }
            return dt;
        }

        /// <summary>
        /// Vraci seznam dokumentu k akci
        /// </summary>
        [DataObjectMethod(DataObjectMethodType.Select)]
        public DataTable Dokumenty(int pCislo)
        {
            // typ_t comes from the document type table through a left join, so it is DBNull when
            // the type is not found.
            DataTable dt = new DataTable();
            dt.Columns.Add("id", typeof(int));
            dt.Columns.Add("typ_t", typeof(string));
            dt.Columns.Add("poznamka", typeof(string));
            dt.Columns.Add("nazev", typeof(string));
            string sql = string.Format("SELECT d.id, c.nazev, d.nazev_soubor, d.poznamka FROM akce_dokumenty d" +
                                       " LEFT OUTER JOIN dok_druhy_prijat c ON c.id_druhu = d.typ_dokumentu WHERE p_cislo = {0}", pCislo);
            using (IDataReader reader = SqlPrikaz.ExecuteReader(sql))
            {
                while (reader.Read())
                {
                    DataRow dr = dt.NewRow();
                    dr["id"] = GetNullOrData.GetDbInt32(reader, "id");
                    dr["typ_t"] = GetNullOrData.GetDbString(reader, "nazev", true);
                    dr["poznamka"] = GetNullOrData.GetDbString(reader, "poznamka", true);
                    dr["nazev"] = GetNullOrData.GetDbString(reader, "nazev_soubor", true);
                    dt.Rows.Add(dr);
                }
                reader.Close();
            }
            return dt;
        }

        /// <summary>
        /// Vraci konkretni dokument akce
        /// </summary>
        [DataObjectMethod(DataObjectMethodType.Select)]
        public DataTable Dokument(int id, out string error, out string errortit)
        {
            // Returns at most one row with the document bytes. On a read failure the row is still
            // added with DBNull data, and the message and title are returned in the out
            // parameters. An unknown id gives an empty table and empty error strings.
            DataTable dt = new DataTable();
            dt.Columns.Add("id", typeof(int));
            dt.Columns.Add("binaryData", typeof(byte[]));
            error = "";
            errortit = "";
            using (IDataReader reader = SqlPrikaz.ExecuteReader("SELECT d.id, d.cesta_soubor, d.nazev_soubor, d.id_blob, d.sdilene_uloziste FROM akce_dokumenty" +
                                                                " d WHERE id = " + id.ToString()))
            {
                if (reader.Read())
                {
                    DataRow dr = dt.NewRow();
                    dr["id"] = GetNullOrData.GetDbInt32(reader, "id");
                    byte[] data = new byte[0];
                    dr["binaryData"] = DBNull.Value;
                    // The storage location is chosen in order: an info_blob id first, then the
                    // shared storage path, then cesta_soubor.
                    int? id_blob = GetNullOrData.GetInt32(reader, "id_blob");
                    string sdilenena_cesta = GetNullOrData.GetString(reader, "sdilene_uloziste", "", true);
                    try
                    {
                        if (id_blob != null)
                        {
                            data = SqlPrikaz.LoadByteFromInfoBlob((int)id_blob);
                            dr["binaryData"] = data;
                        }
                        else if (!string.IsNullOrEmpty(sdilenena_cesta))
                        {
                            data = System.IO.File.ReadAllBytes(sdilenena_cesta);
                            dr["binaryData"] = data;
                        }
                        else
                        {
                            data = System.IO.File.ReadAllBytes(GetNullOrData.GetString(reader, "cesta_soubor", true));
                            dr["binaryData"] = data;
                        }
                    }
                    catch (Exception ex)
                    {
                        // The exception is turned into HTML-encoded text, and the title comes back
                        // through errortit for the caller to show.
                        error = ex.HtmlEncode(out errortit);
                    }

                    dt.Rows.Add(dr);
                }
                reader.Close();
            }
            return dt;
        }

        /// <param name="verejna">null = bez omezeni, 0 = pouze neverejne, 1 =  jen verejne</param>
        [Author("PH", "16.7.2010")]
        public static DataTable RetriveAkce(int cislo, short? verejna)
        {
            // Returns the details of one event for the registration form. The lecturer name and
            // the registration count are looked up per row through Lektor and PocetPrihlasenych.
            string separator = CultureInfo.CurrentCulture.NumberFormat.CurrencyDecimalSeparator;
            DataTable dt = new DataTable();
            dt.Columns.Add("cislo", typeof(int));
            dt.Columns.Add("nazev", typeof(string));
            dt.Columns.Add("dat_od", typeof(DateTime));
            dt.Columns.Add("dat_do", typeof(DateTime));
            dt.Columns.Add("lektor", typeof(string));
            dt.Columns.Add("osv_cislo", typeof(string));
            dt.Columns.Add("osv_nazev", typeof(string));
            dt.Columns.Add("max_prihlasenych", typeof(Int16));
            dt.Columns.Add("prihlasenych", typeof(Int16));
            dt.Columns.Add("cas_od", typeof(string));
            dt.Columns.Add("cas_do", typeof(string));
            dt.Columns.Add("ucebna", typeof(string));
            string sql = "select p_cislo, nazev, dat_od, dat_do, lektor, pro_co, max_pocet, hodina, hodina_do, ucebna from akce_zahl where p_cislo = " + SqlPrikaz.ValueToString(cislo);

            // A null verejna means no filter. 0 or 1 are appended as a number, matching the doc
            // comment above.
            if (verejna != null)
                sql += " and verejna = " + verejna;

            using (IDataReader reader = SqlPrikaz.ExecuteReader(sql))
            {
                while (reader.Read())
                {
                    DataRow dr = dt.NewRow();
                    int p_cislo = reader.GetInt32(0);
                    dr["cislo"] = p_cislo;

                    dr["nazev"] = GetNullOrData.GetDbString(reader, 1);
                    dr["dat_od"] = GetNullOrData.GetDbDateTime(reader, 2);
                    dr["dat_do"] = GetNullOrData.GetDbDateTime(reader, 3);

                    int? lektor = GetNullOrData.GetInt32(reader, 4);
                    if (lektor != null)
                        dr["lektor"] = Lektor((int)lektor);

                    string osvCislo = (GetNullOrData.GetString(reader, 5)).Trim();
                    dr["osv_cislo"] = osvCislo;

                    if (string.IsNullOrEmpty(osvCislo) == false)
                        dr["osv_nazev"] = Osvedceni.Nazev(osvCislo);

                    dr["max_prihlasenych"] = GetNullOrData.GetDbInt16(reader, 6);
                    // The live count from PocetPrihlasenych is stored in an Int16 column.
                    dr["prihlasenych"] = PocetPrihlasenych(p_cislo);

                    // Times are trimmed and set only when not empty. Unlike Planovane, the decimal
                    // separator is left as stored.
                    string cas = GetNullOrData.GetString(reader, 7, string.Empty).Trim();
                    if (string.IsNullOrEmpty(cas) == false)
                        dr["cas_od"] = cas;

                    cas = GetNullOrData.GetString(reader, 8, string.Empty).Trim();
                    if (string.IsNullOrEmpty(cas) == false)
                        dr["cas_do"] = cas;

                    dr["ucebna"] = GetNullOrData.GetDbString(reader, 9);

                    dt.Rows.Add(dr);
                }
                reader.Close();
            }
            return dt;
        }

        /// <summary>
        /// Builds a short label from the event name followed by its start date in the current
        /// culture's short date format. It returns an empty string when the event is missing or has
        /// no name.
        /// </summary>
        public static string TextProPozadavky(int cislo)
        {
            string s = string.Empty;

            using (IDataReader r = SqlPrikaz.ExecuteReader("select nazev, dat_od  from akce_zahl where p_cislo = " + SqlPrikaz.ValueToString(cislo) + " and nazev is not null"))
            {
                if (r.Read())
                {
                    string nazev = GetNullOrData.GetString(r, 0, "").Trim();
                    // new DateTime() stands for no date here, so a null dat_od adds nothing to the
                    // label.
                    DateTime datOd = GetNullOrData.GetDateTime(r, 1, new DateTime());
                    s = nazev;
                    if (datOd != new DateTime())
                        s += " " + Convert.ToDateTime(datOd).ToString("d");
                }
            }
            return s;
        }

        /// <summary>
        /// Vraci udaje o verejnych aktivitach relevantnich k zapisu, parametrem je cislo akce
        /// </summary>
        public static DataTable RetriveAkce(int cislo)
        {
            // Shorthand for a single event restricted to public events (verejna 1).
            return RetriveAkce(cislo, 1);
        }

        /// <summary>
        /// Vraci udaje o aktivitach relevantnich k zapisu pro zadaneho pracovnika
        /// </summary>
        [Author("MK", "4.5.2011")]
        public static DataTable RetriveAkce(decimal OsCislo, string CisOsve, DateTime? DatOd, short? verejna)
        {
            // One worker's events from DatOd onward, with no end bound and no system type filter.
            return RetriveAkce(null, new List<decimal>() { OsCislo }, CisOsve, DatOd, null, verejna);
        }

        /// <summary>
        /// Vraci udaje o aktivitach relevantnich k zapisu, 
        /// </summary>
        /// <returns>Datatable s udaji o aktivitach</returns>
        [Author("MK", "4.5.2011")]
        public static DataTable RetriveAkce(int? p_cislo, List<decimal> OsCislo, string CisOsve, DateTime? Od, DateTime? Do, short? verejna)
        {
            // Passes no system type filter, so every systyp_akce is returned.
            return RetriveAkce(p_cislo, OsCislo, CisOsve, Od, Do, verejna, null);
        }



        /// <summary>
        /// Vraci udaje o aktivitach relevantnich k zapisu, 
        /// </summary>
        /// whereInSysTyp = vracej jen akce jejichz SysTyp bude v tomto stringu (Napr: "'PP', 'OR', 'VR', null, null, 'XX'")
        /// <returns>Datatable s udaji o aktivitach</returns>
        [Author("MK", "4.5.2011")]
        public static DataTable RetriveAkce(int? p_cislo, List<decimal> OsCislo, string CisOsve, DateTime? Od, DateTime? Do, short? verejna, string whereInSysTyp)
        {
            // The date bounds lose their time of day for the SQL comparison. The full Od and Do
            // are kept for the exact time check on each row below.
            DateTime? od = Od == null ? null : (DateTime?)new DateTime(Od.Value.Year, Od.Value.Month, Od.Value.Day);
            DateTime? dod = Do == null ? null : (DateTime?)new DateTime(Do.Value.Year, Do.Value.Month, Do.Value.Day);

            DataTable dt = new DataTable();
            dt.Columns.Add("cislo", typeof(int));
            dt.Columns.Add("nazev", typeof(string));
            dt.Columns.Add("dat_od", typeof(DateTime));
            dt.Columns.Add("dat_do", typeof(DateTime));
            dt.Columns.Add("lektor", typeof(string));
            dt.Columns.Add("osv_cislo", typeof(string));
            dt.Columns.Add("osv_nazev", typeof(string));
            dt.Columns.Add("max_prihlasenych", typeof(Int16));
            dt.Columns.Add("prihlasenych", typeof(Int16));
            dt.Columns.Add("cas_od", typeof(string));
            dt.Columns.Add("cas_do", typeof(string));
            dt.Columns.Add("ucebna", typeof(string));
            dt.Columns.Add("os_cislo", typeof(decimal));
            dt.Columns.Add("jmeno", typeof(string));
            dt.Columns.Add("prijmeni", typeof(string));
            dt.Columns.Add("datetime_od", typeof(DateTime));
            dt.Columns.Add("datetime_do", typeof(DateTime));

            // The inner join gives one row per registration, so an event with three participants
            // appears three times. prihlasenych is the total count for the event from a subquery.
            string sql = "SELECT a.p_cislo, a.nazev, a.dat_od, a.dat_do, l.lektor, a.pro_co, a.max_pocet, a.hodina, a.hodina_do, a.ucebna, c.text_osve," +
                         " (SELECT COUNT(os_cislo) FROM akce_ucast uc WHERE uc.p_cislo = a.p_cislo) AS prihlasenych, u.os_cislo, p.jmeno, p.prijmeni" +
                         " FROM akce_zahl a INNER JOIN akce_ucast u ON u.p_cislo = a.p_cislo LEFT OUTER JOIN lektori l ON l.cislo_lek = a.lektor" +
                         " LEFT OUTER JOIN sko_cisl c ON c.cislo = a.pro_co LEFT OUTER JOIN pracovnici p ON p.os_cislo = u.os_cislo WHERE 1 = 1";


            if (p_cislo != null)
                sql += " AND p_cislo = " + SqlPrikaz.ValueToString(p_cislo);

            // A null list means all workers. An empty list falls back to the current user from
            // Globals.OsCislo.
            if (OsCislo != null)
                sql += " AND u.os_cislo IN ( " + (OsCislo.Count == 0 ? Globals.OsCislo.ToString() : string.Join(",", OsCislo)) + " )";

            if (CisOsve != null)
                sql += " AND a.pro_co = " + SqlPrikaz.ValueToString(CisOsve);

            // An event passes the from bound when its end is on or after it, or, with no end date,
            // when its start is.
            if (od != null)
                sql += " AND ( ( a.dat_do >= " + SqlPrikaz.ValueToString(od) + " AND a.dat_do IS NOT NULL ) OR ( a.dat_od >= "
                    + SqlPrikaz.ValueToString(od) + " AND a.dat_do IS NULL ) )";

            // The to bound only tests the start date, so an event starting before the bound passes
            // even if it ends later.
            if (dod != null)
                sql += " AND ( a.dat_od <= " + SqlPrikaz.ValueToString(dod) + " )";

            if (verejna != null)
                sql += " AND a.verejna = " + verejna;

            string whereInSysTypId = "";

            // Each comma-separated item becomes one OR condition. An item containing NULL in any
            // case becomes an IS NULL test, blank items are skipped, and others are trimmed and
            // formatted by ValueToString. For example, "PP, null" gives a.systyp_akce = PP OR
            // a.systyp_akce IS NULL, with PP formatted by ValueToString.
            if (!string.IsNullOrEmpty(whereInSysTyp))
            {
                string[] akceSys = whereInSysTyp.Split(',');
                foreach (var akce in akceSys)
                {
                    if (akce.ToUpper().Contains("NULL"))
                    {
                        whereInSysTypId += "a.systyp_akce IS NULL OR ";
                    }
                    else if (akce.Trim().Length > 0)
                        whereInSysTypId += "a.systyp_akce = " + SqlPrikaz.ValueToString(akce.Trim()) + " OR ";
                }
                // When every item was blank no condition is built and no type filter is applied.
                // Otherwise Substring drops the four-character trailing " OR ".
                if (string.IsNullOrEmpty(whereInSysTypId))
                    whereInSysTypId = "";
                else whereInSysTypId = whereInSysTypId.Substring(0, whereInSysTypId.Length - 4);
            }

            // The OR list is wrapped in parentheses so it combines with the other AND filters as a
            // single condition.
            sql += string.IsNullOrEmpty(whereInSysTypId) ? "" : " AND ( " + whereInSysTypId + " )";

            using (IDataReader reader = SqlPrikaz.ExecuteReader(sql))
            {
                while (reader.Read())
                {
                    DataRow dr = dt.NewRow();
                    int cislo = reader.GetInt32(0);

                    dr["cislo"] = cislo;
                    dr["nazev"] = GetNullOrData.GetDbString(reader, 1);
                    dr["dat_od"] = GetNullOrData.GetDbDateTime(reader, 2);
                    dr["dat_do"] = GetNullOrData.GetDbDateTime(reader, 3);
                    dr["lektor"] = GetNullOrData.GetDbString(reader, 4, true);
                    dr["osv_cislo"] = GetNullOrData.GetDbString(reader, 5, true);
                    dr["osv_nazev"] = GetNullOrData.GetDbString(reader, 10, true);
                    dr["max_prihlasenych"] = GetNullOrData.GetDbInt16(reader, 6);
                    dr["prihlasenych"] = GetNullOrData.GetDbInt16(reader, 11);

                    string cas = GetNullOrData.GetString(reader, 7, string.Empty).Trim();
                    if (string.IsNullOrEmpty(cas) == false)
                        dr["cas_od"] = cas;

                    cas = GetNullOrData.GetString(reader, 8, string.Empty).Trim();
                    if (string.IsNullOrEmpty(cas) == false)
                        dr["cas_do"] = cas;

                    dr["ucebna"] = GetNullOrData.GetDbString(reader, 9, true);
                    dr["os_cislo"] = GetNullOrData.GetDbDecimal(reader, 12);
                    dr["jmeno"] = GetNullOrData.GetDbString(reader, 13, true);
                    dr["prijmeni"] = GetNullOrData.GetDbString(reader, 14, true);


                    // Přidána možnost nastavit v učebně pro jednotlivého pracovníka časovou rezervaci místnosti (od-do). 

                    DateTime? datetime_od = GetNullOrData.GetDateTime(dr["dat_od"]);
                    // A null dat_do takes dat_od, so a single-day event gets start and end on the
                    // same day.
                    DateTime? datetime_do = GetNullOrData.GetDateTime(dr["dat_do"]);
                    string cas_od = GetNullOrData.GetString(dr["cas_od"]);
                    string cas_do = GetNullOrData.GetString(dr["cas_do"]);

                    cas_od = cas_od == null ? "" : cas_od;
                    cas_do = cas_do == null ? "" : cas_do;

                    datetime_do = datetime_do != null ? datetime_do : datetime_od;


                    // REGEX pro vytahnuti včech čísel ve stringu
                    Regex r = new Regex(@"\d+");
                    // The time strings are split into digit groups, so 8:30, 8.30 and 8,30 all
                    // give 8 hours 30 minutes. A bare 9 gives 9:00, and text without digits leaves
                    // midnight.
                    MatchCollection odcas_separace = r.Matches(cas_od);
                    datetime_od = datetime_od == null ? null : (odcas_separace.Count < 1) ? datetime_od :
                        (datetime_od.Value.AddHours(int.Parse(odcas_separace[0].Value))).AddMinutes(odcas_separace.Count < 2 ? 0 : int.Parse(odcas_separace[1].Value));

                    MatchCollection docas_separace = r.Matches(cas_do);
                    datetime_do = datetime_do == null ? null : (docas_separace.Count < 1) ? datetime_do :
                        (datetime_do.Value.AddHours(int.Parse(docas_separace[0].Value))).AddMinutes(docas_separace.Count < 2 ? 0 : int.Parse(docas_separace[1].Value));


                    // pokud není hodina nastavena tak je implicitně nastavena na 0:0

                    dr["datetime_od"] = datetime_od == null ? (object)DBNull.Value : datetime_od.Value;
                    // Unlike the SQL filter, datetime_od and datetime_do keep the time of day, so
                    // a room booked until 10:00 can be told apart from one booked until 14:00.
                    dr["datetime_do"] = datetime_do == null ? (object)DBNull.Value : datetime_do.Value;

                    // pokud chci test pokuď je alespoň část akce obsazena (test na datum/čas) tak se mužu spolehnout pouze na date_od a dat_do
                    bool ok = true;
                    // With Od set, a row needs a combined end at or after Od. With Do set, ok is
                    // recomputed from the combined start being at or before Do.
                    if (Od != null)
                        ok = datetime_do != null && datetime_do >= Od ? true : false;
                    if (Do != null)
                        ok = datetime_od != null && datetime_od <= Do ? true : false;

                    // Rows that pass keep their date-only columns as well, for callers that do not
                    // use the combined values.
                    if (ok)
                    {
                        //zanedbavam datetime pro ostatni funkce
                        dt.Rows.Add(dr);
                    }



                }
                reader.Close();
            }
            return dt;
        }

        /// <summary>
        /// Vrati seznam katalogu skolicich akci
        /// </summary>		
        [DataObjectMethod(DataObjectMethodType.Select)]
        public static DataTable KatalogVzdAktivit()
        {
            //definice radku
            Int16 delkaPopisu = 60;   //delkaPopisu, jak velky vypis si spolecnost preje v GUI
            // Lists the catalogue entries from sko_cisl that have vkatalogu = 1, with the type
            // text, a shortened and a full description, the price, the duration and an image URL.
            string popis = "";
            DataTable dt = new DataTable();
            dt.Columns.Add("Kod", typeof(string));			//Kod
            dt.Columns.Add("Nazev", typeof(string));		//Nazev
            dt.Columns.Add("Popis", typeof(string));	// Popis
            dt.Columns.Add("PopisLong", typeof(string));    //long popis
            dt.Columns.Add("Typ", typeof(string));		//Typ kod
            dt.Columns.Add("TypText", typeof(string));	//Typ text short
            dt.Columns.Add("TypFull", typeof(string));	//Typ short long
            dt.Columns.Add("Rozsah", typeof(string));		//Rozsah int
            dt.Columns.Add("Cena", typeof(string));	        // Cena decimal
            dt.Columns.Add("Poznamka", typeof(string));		// Poznamka
            dt.Columns.Add("Ikona", typeof(string));		// Ikona

            // Each catalogue entry is joined to its type text in univ_cisel, using the code list
            // id fixed in the join.
            string sql = "SELECT s.cislo,s.text_osve,s.typ,u.vyznam,s.nazev_nezkraceny,s.id_blob_popis,s.id_blob_obraz,s.typ_obraz,s.cena,s.dny_trvani" +
                         " FROM sko_cisl s LEFT OUTER JOIN univ_cisel u ON s.typ = u.cislo and u.id = 31 WHERE s.vkatalogu = 1";

            using (IDataReader reader = SqlPrikaz.ExecuteReader(sql))
            {
                while (reader.Read())
                {
                    DataRow dr = dt.NewRow();

                    // Null columns read as defaults: the code as "0", texts as empty, numbers and
                    // blob ids as 0.
                    string cislo = GetNullOrData.GetString(reader, "cislo", "0");
                    string text = GetNullOrData.GetString(reader, "text_osve", "");
                    string typCislo = GetNullOrData.GetString(reader, "typ", "");
                    string typText = GetNullOrData.GetString(reader, "vyznam", "");
                    string nazev = GetNullOrData.GetString(reader, "nazev_nezkraceny", "");
                    decimal cena = GetNullOrData.GetDecimal(reader, "cena", 0);
                    int dny_trvani = GetNullOrData.GetInt32(reader, "dny_trvani", 0);
                    int id_popis = GetNullOrData.GetInt32(reader, "id_blob_popis", 0);
                    int id_obraz = GetNullOrData.GetInt32(reader, "id_blob_obraz", 0);

                    dr["Kod"] = cislo;
                    dr["Nazev"] = text;
                    // The description text is read from info_blob. A missing blob, including id 0,
                    // gives "..." instead.
                    popis = GetPopisVzdAkce(id_popis);
                    dr["PopisLong"] = popis;
                    // Long descriptions are cut for the grid. A 100-character text becomes its
                    // first 60 characters plus " ...", while PopisLong keeps the full text.
                    if (popis.Length > delkaPopisu)
                        popis = popis.Substring(0, delkaPopisu) + " ...";
                    dr["Popis"] = popis;

                    dr["Typ"] = typCislo.Trim();
                    dr["TypText"] = typText.Trim();
                    dr["TypFull"] = typCislo.Trim() + " - " + typText.Trim();
                    dr["Rozsah"] = dny_trvani.ToString();
                    dr["Cena"] = cena.ToString();

                    // The icon column holds an HTML URL built by InfoBlob from the image blob id,
                    // not the image bytes.
                    dr["Ikona"] = Infor.GetBlobHtmlUrl(new Infor.BlobResourceParameters()
                    {
                        id = id_obraz,
                        typ = Infor.BlobResourceType.Image
                    });

                    dt.Rows.Add(dr);
                }
                reader.Close();
            }
            return dt;
        }

        /// <summary>
        /// Returns the image stored in info_blob. A missing blob gives user.png, and a blob that is
        /// not JPG, BMP or PNG gives noImage.png, both read from the ImagesN folder under the
        /// application root.
        /// </summary>
        private static byte[] GetBlobVzdAkce(int parIdBlobu)
        {
            byte[] vrat = SqlPrikaz.ExecuteScalarBlob("select informace from info_blob where id = " + parIdBlobu.ToString());
            if (vrat == null)
                return File.ReadAllBytes(HttpRuntime.AppDomainAppPath + @"ImagesN\user.png");

            string typSouboru = F_Drawing.GetImageType(vrat);
            if (typSouboru != "JPG" && typSouboru != "BMP" && typSouboru != "PNG")
                return File.ReadAllBytes(HttpRuntime.AppDomainAppPath + @"ImagesN\noImage.png");

            return vrat;
        }

        /// <summary>
        /// Same lookup and fallbacks as GetBlobVzdAkce: user.png for a missing blob and noImage.png
        /// for an unsupported image type.
        /// </summary>
        private static byte[] GetObrazVzdAkce(int parIdBlobu)
        {
            byte[] vrat = SqlPrikaz.ExecuteScalarBlob("select informace from info_blob where id = " + parIdBlobu.ToString());
            if (vrat == null)
                return File.ReadAllBytes(HttpRuntime.AppDomainAppPath + @"ImagesN\user.png");

            string typSouboru = F_Drawing.GetImageType(vrat);
            if (typSouboru != "JPG" && typSouboru != "BMP" && typSouboru != "PNG")
                return File.ReadAllBytes(HttpRuntime.AppDomainAppPath + @"ImagesN\noImage.png");

            return vrat;
        }

        //vraci retezec z parIdBLobu
        private static string GetPopisVzdAkce(int parIdBlobu)
        {
            // Reads the blob as a string. A null result becomes "...", so KatalogVzdAktivit can
            // call Length and Substring without a null check.
            string vrat = SqlPrikaz.ExecuteScalarBlobString("select informace from info_blob where id = " + parIdBlobu.ToString());
            if (vrat == null)
                return "...";
            return vrat;
        }
        
    }
}
