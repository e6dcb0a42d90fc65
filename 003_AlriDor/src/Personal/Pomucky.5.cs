/*
 * Lists the stock records an employee is entitled to with their free quantities and next issue
 * dates, checks and records issues of items to employees, and splits a stock record in two.
 * GetPomuckyKVydeji and VydejZamestnanci both rely on VydaneMnozstviZaObdobi, which groups past
 * issues into entitlement periods. Stock is counted two ways. For items that JePolozkaVratna
 * reports as returnable, prij_mn stays as received and outstanding issues (dat_vrac null) are
 * subtracted when counting. For other items VydejZamestnanci lowers prij_mn at the time of issue
 * and logs a negative receipt, so prij_mn alone is the free quantity.
 */
using System;
using System.Data;
using System.Linq;
using AlriDor.Data;
using AlriDor.Extensions;
using AlriDor.Funkce;
using AlriDor.Obecne;
using static AlriDor.Data.SqlPrikaz;

namespace AlriDor.Personal
{
    public partial class Pomucky
    {


        /// <summary>
        /// Vrací tabulku s pomůckami k výdeji (AKTIVNÍ/ne aktivní)
        /// </summary>
        /// <param name="aOsCislo"></param>
        /// <param name="aSkladem"></param>
        /// <returns></returns>
        public static DataTable GetPomuckyKVydeji(decimal aOsCislo, bool aSkladem = false)
        {
            // Takes the employee's entitlement rows and joins the stock records of the same item,
            // matching on size unless the entitlement has no size. vydaneVse sums the outstanding,
            // non-cancelled issues of each stock record across all employees. vydaneZam sums this
            // employee's outstanding issues per entitlement and item and takes the latest issue
            // date. Only rows whose dat_znepl is null are kept.
            string cmd =
                @"
                SELECT os_cislo, cislo_pom, narok.id_pomucky id_pomucky, nazev, narok.mnozstvi mnozstvi, narok.perioda perioda,
                       na_sklade.id_na_sklade id_na_sklade, id_sklad, prij_mn, cena_poriz, cena_akt, pomu_pozn, narok.mnozstvi narok, narok.id_narok,
                       hodnota AS velikost, pohlavi, vydaneVse.mnozstvi vydaneVse, vydaneZam.mnozstvi vydaneZam, dat_vydeje datum_vydeje_posl
                FROM (SELECT * FROM pomucky_narok WHERE os_cislo = @os_cislo) narok
                JOIN pomucky_na_sklade na_sklade ON na_sklade.id_pomucky = narok.id_pomucky
                                                  AND (na_sklade.id_velikosti = narok.id_velikosti OR narok.id_velikosti IS NULL)
                LEFT JOIN pomucky pomu ON narok.id_pomucky = pomu.id_pomucky
                LEFT JOIN pomucky_cis_vel vel ON vel.id_velikosti = na_sklade.id_velikosti
                LEFT JOIN (SELECT id_na_sklade, SUM(mnozstvi) mnozstvi
                           FROM pomucky_vydej
                           WHERE dat_vrac IS NULL AND (stornovano = 'n' OR stornovano IS NULL)
                           GROUP BY id_na_sklade) vydaneVse ON vydaneVse.id_na_sklade = na_sklade.id_na_sklade
                LEFT JOIN (SELECT id_narok, id_pomucky, SUM(mnozstvi) mnozstvi, MAX(dat_vydeje) dat_vydeje
                           FROM pomucky_vydej vyd
                           LEFT JOIN pomucky_na_sklade pns ON pns.id_na_sklade = vyd.id_na_sklade
                           WHERE os_cislo = @os_cislo AND dat_vrac IS NULL AND (stornovano = 'n' OR stornovano IS NULL)
                           GROUP BY id_narok, id_pomucky) vydaneZam ON vydaneZam.id_pomucky = na_sklade.id_pomucky
                                                                    AND vydaneZam.id_narok = narok.id_narok
                WHERE dat_znepl IS NULL";

            ParametryPrikazu param = new();
            // The warehouses from GetSklady narrow the result to stock held in them, each bound as
            // its own numbered parameter.
            DataTable sklady = GetSklady();
            if (sklady.Rows.Count > 0)
            {
                cmd += " and (";
                int poradi = 0;
                foreach (DataRow row in sklady.Rows)
                {
                    string sklad = row["sklad"].ToString().Trim();
                    if (!string.IsNullOrEmpty(sklad))
                    {
                        // With warehouses A and B this builds " and ( id_sklad = @sklad0 or
                        // id_sklad = @sklad1 or". Warehouse names that are empty after trimming
                        // are skipped and do not use up a number.
                        cmd += " id_sklad = @sklad" + poradi + " or";
                        AddInParametr(param, "sklad" + poradi, DbType.String, sklad);
                        poradi++;
                    }
                }
                // Cuts the trailing "or" left by the last condition before the group is closed.
                cmd = cmd.Substring(0, cmd.Length - 2);
                cmd += ")";
            }
            else
            {
                // With no warehouses a fixed literal comparison is appended, so the query is never
                // left without a warehouse filter.
                cmd += " AND id_sklad = 'neexistuje'";
            }
            cmd += " order by id_pomucky, id_sklad";

            // os_cislo is bound once and used in both the entitlement subquery and the vydaneZam
            // subquery.
            AddInParametr(param, "os_cislo", DbType.Decimal, aOsCislo);

            DataTable dt = ExecuteCommand(cmd, ref param);

            // Columns computed below: the free quantity, the joined attribute text and the date of
            // the next allowed issue.
            dt.Columns.Add("skladem", typeof(int));
            dt.ChangeColumnDataType("datum_vydeje_posl", typeof(DateTime));
            dt.Columns.Add("atributy");
            dt.Columns.Add("datum_vydeje_nasl", typeof(DateTime));

            // Prvni se bere standardně z Parametr_cti
            string perioda = Parametr_cti.Get("pomucky_zpusper", Globals.AktObdobi);

            foreach (DataRow row in dt.Rows)
            {
                // The cast needs a non-null id_na_sklade, which the inner join with the stock
                // table supplies.
                int idNaSklade = (int)Data.GetNullOrData.GetInt32(row["id_na_sklade"]);
                row["skladem"] = GetMnozstviNaSklade(idNaSklade);

                // When only items in stock are wanted, rows with nothing free are marked deleted.
                // Delete on an unchanged row only marks it, so the enumeration keeps going, and
                // AcceptChanges at the end removes the marked rows.
                if (((int)row["skladem"] < 1) && aSkladem)
                {
                    row.Delete();
                    continue;
                }

                // Vypočítání zbývajícího množství - určené k výdeji
                short cislo_pom = Data.GetNullOrData.GetInt16(row["cislo_pom"], -1);
                string id_pomucky = Data.GetNullOrData.GetString(row["id_pomucky"], true);
                int? mnozstviNaSklade = Data.GetNullOrData.GetInt32(row["prij_mn"]);
                int? mnozstviDuplicity = Data.GetNullOrData.GetInt32(row["vydaneVse"]);

                mnozstviNaSklade = mnozstviNaSklade ?? 0;
                mnozstviDuplicity = mnozstviDuplicity ?? 0;

                // prij_mn is overwritten with received minus what is out with all employees. For
                // example 10 received and 3 outstanding gives 7. Missing values count as 0.
                row["prij_mn"] = mnozstviNaSklade.Value - mnozstviDuplicity.Value;

                decimal? os_cislo = aOsCislo;
                int? cislo_pom_u = cislo_pom;
                string id_pomucky_u = id_pomucky;
                int? id_na_sklade = null;
                int? id_narok = null;
                bool? stornovano = null;
                bool bezAktualnichVydaniAVraceni = true;
                int? id_delegace = null;

                // Loads this employee's issues of the item, which are then grouped into
                // entitlement periods.
                DataTable vydane =
                    GetVydane(os_cislo, cislo_pom_u, id_pomucky_u, null, id_na_sklade,
                              id_narok, stornovano, bezAktualnichVydaniAVraceni, id_delegace);

                // The entitlement period must be a number. An empty or null value makes
                // short.Parse throw.
                short perioda2 = short.Parse(row["perioda"].ToString().Trim());

                // With posledniVydani set, the result is the most recent period by end date, not
                // the period containing now.
                var (mnozstvi, konec, zacatek) = VydaneMnozstviZaObdobi(vydane, DateTime.Now, perioda2, true, perioda);

                // Once the latest period has ended, nothing counts as issued in the current
                // period. The SQL value of vydaneZam is replaced either way.
                if (konec != null && konec <= DateTime.Now)
                {
                    mnozstvi = 0;
                }
                row["vydaneZam"] = mnozstvi;

                // Vygenerování atributů
                string atributy = "";
                // Non-empty attribute values of the stock record are joined with ", ". For example
                // "M" and "blue" give "M, blue".
                foreach (var email in GetAtributyNaSklade(int.Parse(row["id_na_sklade"].ToString().Trim())))
                {
                    if (!string.IsNullOrEmpty(email.hodnota))
                    {
                        atributy += email.hodnota + ", ";
                    }
                }
                if (!string.IsNullOrEmpty(atributy))
                {
                    atributy = atributy.Substring(0, atributy.Length - 2);
                }
                row["atributy"] = atributy;

                int narok = int.Parse(row["narok"].ToString().Trim());
                var datum_vydeje_posl = Data.GetNullOrData.GetDateTime(row["datum_vydeje_posl"]); // posledni výdej

                // The next issue date is the end of the latest period. It is null when the
                // employee has no issues.
                if (konec != null)
                {
                    row["datum_vydeje_nasl"] = konec.Value;
                }
                else
                {
                    row["datum_vydeje_nasl"] = DBNull.Value;
                }
            }
            // Commits the computed values and physically removes the rows deleted above.
            dt.AcceptChanges();
            return dt;
        }


        /// <summary>
        /// Throws when the stock record cannot cover the requested quantity. For a returnable item,
        /// outstanding issues are subtracted first: 10 received, 8 out and a request for 3 fails,
        /// because 2 &lt; 3. For other items prij_mn has already been lowered at each issue, so it
        /// is compared directly. If the record does not exist, Rows[0] throws.
        /// </summary>
        public static void KontrolaMnozstvi(int id_na_sklade, int mnozstvi)
        {
            DataRow naSklade = GetPomuckuNaSklade(id_na_sklade).Rows[0];
            int mnozstviNaSklade = int.Parse(naSklade["prij_mn"].ToString().Trim());
            if (JePolozkaVratna(naSklade["id_pomucky"].ToString().Trim()))
            {
                int dosudVydano = GetPocetVydanych(id_na_sklade);
                if ((mnozstviNaSklade - dosudVydano) < mnozstvi)
                {
                    throw new Exception(ReadGlobalResource.ZmenaTextu("[%Na skladě není dostatečné množství pomůcky%] " + naSklade["id_pomucky"].ToString().Trim()));
                }
            }
            else
            {
                if (mnozstviNaSklade < mnozstvi)
                {
                    throw new Exception(ReadGlobalResource.ZmenaTextu("[%Na skladě není dostatečné množství pomůcky%] " + naSklade["id_pomucky"].ToString().Trim()));
                }
            }

        }

        /// <param name="aOsCislo"></param>
        /// <param name="aCisloPom"></param>
        /// <param name="aIdNaSklade"></param>
        /// <param name="aMnozstviVydavane"></param>
        /// <param name="aIdNarok"></param>
        /// <param name="aPoznamka"></param>
        /// <returns>Vrací ID vydané záznamu v pomucky_vydej</returns>
        /// <exception cref="Exception"></exception>
        public static int VydejZamestnanci(decimal aOsCislo, int? aCisloPom, int aIdNaSklade,
                                          int aMnozstviVydavane, DateTime aDatumVydejeVydavane,
                                          int? aIdNarok = null, string aPoznamka = null)
        {
            // Zero and negative quantities are rejected before any database access.
            if (aMnozstviVydavane <= 0)
            {
                throw new Exception(ReadGlobalResource.ZmenaTextu("[%Vydávané množství musí být větší než 0%]."));
            }

            DataRow naSklade = GetPomuckuNaSklade(aIdNaSklade).Rows[0];
            string id_pomucky = naSklade["id_pomucky"].ToString().Trim();

            // The stock check runs before the entitlement check and before any write.
            KontrolaMnozstvi(aIdNaSklade, aMnozstviVydavane);

            // Doplňuji info k výdeji o ID_Narok
            if (aIdNarok != null)
            {
                // The entitlement check runs only when an entitlement id is given. Without one,
                // the item is issued against stock alone.
                DataTable narok = GetNarokZamestnance(aOsCislo);
                bool nastaveno = false;

                DataTable vydane =
                    GetVydane(aOsCislo, aCisloPom, id_pomucky,
                              null, null, aIdNarok, null, true);

                string jpPomuckyZZjZaPer = Parametr_cti.Get("pomucky_zpusper", Globals.AktObdobi);

                DataRow[] rows = narok.Select($"id_narok = {aIdNarok.Value}");
                foreach (DataRow row in rows)
                {
                    nastaveno = true;
                    short perioda = short.Parse(row["perioda"].ToString().Trim());

                    // posledniVydani is false, so the period used is the one containing the
                    // requested issue date. Passing a null unit makes the callee read it from the
                    // pomucky_zpusper parameter.
                    var (zaObdobiMnozstvi, konec, zacatek) = VydaneMnozstviZaObdobi(vydane, aDatumVydejeVydavane, perioda, false, null);
                    int curMnozstvi = int.Parse(row["mnozstvi"].ToString().Trim());
                    // For example, an entitlement of 2 per period with 1 already issued in the
                    // period and 2 now requested gives 3 > 2, so the issue is refused.
                    int? zaObdobiMnozstvi2 = aMnozstviVydavane + zaObdobiMnozstvi;

                    if (curMnozstvi < zaObdobiMnozstvi2 && zaObdobiMnozstvi2 != null)
                    {
                        throw new Exception(ReadGlobalResource.ZmenaTextu("[%Zaměstnanec nemá na zadané množství nárok. Pomůcka: %]" + row["pomucka"].ToString().Trim()));
                    }

                    // Only when the stock record has a size and the entitlement has none is the
                    // entitlement updated to take the stock size. Both paths leave the loop after
                    // the first matching entitlement row.
                    if (GetNullOrData.GetInt32(naSklade["id_velikosti"]) == null ||
                         GetNullOrData.GetInt32(row["id_velikosti"]) != null)
                    {
                        break;
                    }
                    UpdateNarok(aIdNarok.Value, null,
                                GetNullOrData.GetInt32(row["perioda"]),
                                GetNullOrData.GetInt32(naSklade["id_velikosti"]));
                    break;
                }
                // The flag stays false only when no entitlement row has the given id.
                if (!nastaveno)
                {
                    throw new Exception(ReadGlobalResource.ZmenaTextu("[%Zaměstnanec nemá na vydávanou pomůcku nárok%]."));
                }
            }

            string cmd =
                @"
                SELECT *
                FROM pomucky
                WHERE id_pomucky=@id_pomucky";
            ParametryPrikazu param = new();
            AddInParametr(param, "id_pomucky", DbType.String, id_pomucky);
            DataRow pomucky = ExecuteCommand(cmd, true, ref param, null).Rows[0];

            // Proložení snížení od skladu pokud se vydává bez vracení
            if (pomucky["vracet"].ToString().Trim() == "n")
            {
                string cmdUpdate =
                    @"
                    UPDATE pomucky_na_sklade
                    SET prij_mn = prij_mn - @mnozstvi
                    WHERE id_na_sklade=@id_na_sklade";
                // The parameter collection is reused and still holds id_pomucky from the select
                // above.
                AddInParametr(param, "id_na_sklade", DbType.Int32, aIdNaSklade);
                AddInParametr(param, "mnozstvi", DbType.Int32, aMnozstviVydavane);
                ExecuteCommand(cmdUpdate, true, ref param, null);

                // Writes a receipt movement with the negative quantity so the stock history
                // matches the lowered prij_mn.
                ZalozPomuckyPrijem(aIdNaSklade, -aMnozstviVydavane, null, ReadGlobalResource.ZmenaTextu("[%Výdej bez vracení%]")); // 31.10.2022
            }

            // Zapsani o vydani
            return
                insertIntoVydane(aOsCislo, aCisloPom, aIdNaSklade,
                                 aMnozstviVydavane, aIdNarok, aDatumVydejeVydavane <= DateTime.Now,
                                 aDatumVydejeVydavane, null, null, false,
                                 aPoznamka, null, null);
        }
        /// <summary>
        /// Returns the issued quantity and the start and end of a period. Issues are walked in date
        /// order. Each issue that falls outside every period already built for the same item opens
        /// a new period, running from its date to DalsiVydej(date, aPeriodaNarok, unit). Later
        /// issues whose date falls inside that period add their quantity to it.
        /// </summary>
        public static (int? mnozstvi, DateTime? konec, DateTime? zacatek) VydaneMnozstviZaObdobi(
            DataTable aVydanePomucky,
            DateTime aDatumVydejeVydavane,
            short aPeriodaNarok,
            bool posledniVydani = false,
            string aJednotkaPeriody = null
            )
        {
            // With no issues the result is (0, null, null), which callers treat as no period.
            if (aVydanePomucky.Rows.Count == 0)
            {
                return (0, null, null);
            }

            // Každý řádek = období
            DataTable vydaneVCasovychObdobich = new();
            vydaneVCasovychObdobich.Columns.Add("zacatekObdobi", typeof(DateTime));
            vydaneVCasovychObdobich.Columns.Add("konecObdobi", typeof(DateTime));
            vydaneVCasovychObdobich.Columns.Add("id_na_sklade", typeof(int));
            vydaneVCasovychObdobich.Columns.Add("id_pomucky", typeof(string));
            vydaneVCasovychObdobich.Columns.Add("mnozstvi", typeof(int));
            vydaneVCasovychObdobich.Columns.Add("perioda", typeof(short));

            // Seřazení podle data výdeje
            aVydanePomucky.DefaultView.Sort = "dat_vydeje ASC";
            // Sorting matters because the first issue must open the period that later ones fall
            // into. ToTable returns a sorted copy, but the Sort is left set on the caller's view.
            aVydanePomucky = aVydanePomucky.DefaultView.ToTable();

            // An empty or null unit is read from the pomucky_zpusper parameter for the current
            // period.
            if (string.IsNullOrEmpty(aJednotkaPeriody))
            {
                // Prvni se bere standardně z Parametr_cti
                aJednotkaPeriody = Parametr_cti.Get("pomucky_zpusper", Globals.AktObdobi);
            }

            foreach (DataRow row in aVydanePomucky.Rows)
            {
                short periodaVydane = GetNullOrData.GetInt16(row["perioda"], 0);
                // Each issue row needs a date, quantity and stock id. A DBNull value converts to
                // an empty string, and Parse throws on it.
                DateTime datumVydejePomucky = DateTime.Parse(row["dat_vydeje"]?.ToString().Trim()); // původní výdej
                int mnozstvi = int.Parse(row["mnozstvi"]?.ToString().Trim());
                int idNaSklade = int.Parse(row["id_na_sklade"]?.ToString().Trim());
                string idPomucky = row["id_pomucky"]?.ToString().Trim();

                // Vypočteme datum, kdy pomůcka "nadchází" (další období výdeje dle aktuální perioda)
                var datumDalsihoVydeje = DalsiVydej(datumVydejePomucky, aPeriodaNarok, aJednotkaPeriody);

                DateTime zacatekObdobi = datumVydejePomucky;
                // DalsiVydej must return a value here, or .Value throws.
                DateTime konecObdobi = datumDalsihoVydeje.Value;

                // With unit "m" both ends are moved to day 1 of their month. An issue on the 31st
                // therefore opens its period on day 1 of the same month.
                if (aJednotkaPeriody == "m") // Do úvahy se berou jen měsíce, takže vydání 31.10. sečítáme do listopadu.
                {
                    zacatekObdobi = new DateTime(zacatekObdobi.Year, zacatekObdobi.Month, 1);
                    konecObdobi = new DateTime(konecObdobi.Year, konecObdobi.Month, 1);
                }

                // Zjistíme, zda už existuje záznam pro tento časový interval
                DataRow existingPeriod = vydaneVCasovychObdobich
                    .AsEnumerable()
                    .FirstOrDefault(row =>
                        (DateTime)row["zacatekObdobi"] <= zacatekObdobi &&
                        zacatekObdobi < (DateTime)row["konecObdobi"] &&
                        row["id_pomucky"].ToString() == idPomucky);

                // Matching uses the half-open interval [start, end) and the item id, not the stock
                // record. So issues from different stock records of the same item share a period.
                if (existingPeriod != null)
                {
                    existingPeriod["mnozstvi"] = (int)existingPeriod["mnozstvi"] + mnozstvi;
                }
                else
                {
                    // A new period keeps the stock id of the issue that opened it and stores the
                    // entitlement period, not the period of the issue row.
                    vydaneVCasovychObdobich.Rows.Add(
                        zacatekObdobi, konecObdobi, idNaSklade, idPomucky, mnozstvi, aPeriodaNarok);
                }
            }

            // The latest period is picked by end date whether or not it contains
            // aDatumVydejeVydavane.
            if (posledniVydani)
            {
                var novejsiVydani = vydaneVCasovychObdobich.AsEnumerable().OrderByDescending(row => row.Field<DateTime>("konecObdobi")).FirstOrDefault();

                if (novejsiVydani != null)
                {
                    DateTime konec = novejsiVydani.Field<DateTime>("konecObdobi");
                    DateTime zacatek = novejsiVydani.Field<DateTime>("zacatekObdobi");

                    return (novejsiVydani.Field<int>("mnozstvi"), konec, zacatek);
                }
            }

            // Podle vypočítaného obdobím a dnešního data je vydání možné provést a vypočítané množství odpočítáme z tohoto množství
            DataRow celkoveVydano =
                vydaneVCasovychObdobich.AsEnumerable().FirstOrDefault(row =>
                {
                    // Finds the first period, in chronological order, whose half-open interval
                    // contains the requested date. Items are not told apart here.
                    return (DateTime)row["zacatekObdobi"] <= aDatumVydejeVydavane && aDatumVydejeVydavane < (DateTime)row["konecObdobi"];
                });

            if (celkoveVydano != null)
            {
                var mnozstvi = (int)celkoveVydano["mnozstvi"];
                var konec = (DateTime)celkoveVydano["konecObdobi"];
                var zacatek = (DateTime)celkoveVydano["zacatekObdobi"];

                return (mnozstvi, konec, zacatek);
            }

            // Zjistím datum konce a to vrátím
            var dalsiVydej1 = DalsiVydej(aDatumVydejeVydavane, aPeriodaNarok, aJednotkaPeriody);
            // No period covers the date, so nothing counts as issued. The period runs from the
            // requested date to DalsiVydej of it, without the month rounding.
            return (0, dalsiVydej1, aDatumVydejeVydavane);
        }

        /// <summary>
        /// Sums the outstanding issues (dat_vrac null) of one item over all its stock records in
        /// one warehouse. Cancelled issues are not filtered out.
        /// </summary>
        public static int GetPocetVydanychPomucekNaSkladu(string aIdPomucky, string aIdSklad)
        {
            string cmd = @"
                SELECT SUM(pv.mnozstvi) AS celkove_vydane_mnozstvi
                FROM pomucky_na_sklade pns
                JOIN pomucky_vydej pv ON pns.id_na_sklade = pv.id_na_sklade
                WHERE pns.id_pomucky = @aIdPomucky
                    AND pns.id_sklad = @aIdSklad
                    AND pv.dat_vrac IS NULL";

            ParametryPrikazu param = new();
            AddInParametr(param, "aIdPomucky", DbType.String, aIdPomucky);
            AddInParametr(param, "aIdSklad", DbType.String, aIdSklad);

            using IDataReader reader = ExecuteReader(cmd, param);
            if (reader.Read())
            {
                // SUM over no rows yields NULL, which is read as 0.
                return Data.GetNullOrData.GetInt32(reader, "celkove_vydane_mnozstvi", 0);
            }
            return 0;
        }
        /// <summary>
        /// Sums the outstanding issues of one stock record. KontrolaMnozstvi uses it for returnable
        /// items.
        /// </summary>
        public static int GetPocetVydanych(int idNaSklade)
        {
            string cmd = @"
                SELECT SUM(mnozstvi) suma 
                FROM pomucky_vydej 
                WHERE id_na_sklade=@id_na_sklade 
                    AND dat_vrac IS NULL 
                GROUP by id_na_sklade";

            ParametryPrikazu param = new();
            AddInParametr(param, "id_na_sklade", DbType.Int32, idNaSklade);

            DataTable dt = ExecuteCommand(cmd, ref param);

            // GROUP BY returns no row when nothing matches, which leaves the default of 0.
            int? mnoz = 0;
            if (dt.Rows.Count > 0)
            {
                mnoz = Data.GetNullOrData.GetInt32(dt.Rows[0][0]);
                if (mnoz == null) mnoz = 0;
            }

            return mnoz.Value;
        }
        /// <summary>
        /// Returns the free quantity of a stock record. For a returnable item this is prij_mn minus
        /// outstanding issues. For other items it is prij_mn, already lowered at issue. A missing
        /// record gives 0 received.
        /// </summary>
        public static int GetMnozstviNaSklade(int idNaSklade)
        {
            string cmd = @"
                SELECT id_pomucky, prij_mn
                FROM pomucky_na_sklade
                WHERE id_na_sklade = @idNaSklade";

            ParametryPrikazu param = new();
            AddInParametr(param, "idNaSklade", DbType.Int32, idNaSklade);

            string idPomucky = null;
            int prij_mn = 0;

            using (IDataReader reader = ExecuteReader(cmd, param))
            {
                if (reader.Read())
                {
                    idPomucky = GetNullOrData.GetString(reader, "id_pomucky", "");
                    prij_mn = GetNullOrData.GetInt32(reader, "prij_mn", 0);
                }
            }

            if (JePolozkaVratna(idPomucky))
            {
                // The same parameter collection is reused because the second query binds the same
                // @idNaSklade. COALESCE turns an empty sum into 0.
                cmd = @"
                    SELECT COALESCE(SUM(mnozstvi), 0)
                    FROM pomucky_vydej
                    WHERE id_na_sklade = @idNaSklade
                    AND dat_vrac IS NULL";

                int mnozstviVydane = 0;

                using (IDataReader reader = ExecuteReader(cmd, param))
                {
                    if (reader.Read())
                    {
                        mnozstviVydane = GetNullOrData.GetInt32(reader, 0, 0);
                    }
                }

                return prij_mn - mnozstviVydane;
            }

            return prij_mn;
        }

        /// <summary>
        /// Inserts one issue row with the current user as the one who issued it. The booleans are
        /// stored as "a" or "n".
        /// </summary>
        private static int insertIntoVydane(decimal os_cislo, int? cislo_pom, int id_na_sklade,
                                      int mnozstvi, int? id_narok, bool vydano, DateTime dat_vydeje,
                                      DateTime? dat_vrac, int? id_duvodu, bool stornovano,
                                      string poznamka, int? prevedeno, int? vraceno_na)
        {
            // id_vydeje is written as {0}. The text goes to InsertWithSerial unformatted, together
            // with the table and key column names, and the int it returns is the method's result.
            string cmd1 =
                @"
                INSERT INTO pomucky_vydej(
                    id_vydeje, os_cislo, cislo_pom, id_na_sklade, mnozstvi, vydal, id_narok, vydano, dat_vydeje, dat_vrac, id_duvodu, stornovano, poznamka, prevedeno, vraceno_na
                ) VALUES (
                    {0}, @os_cislo, @cislo_pom, @id_na_sklade, @mnozstvi, @vydal, @id_narok, @vydano, @dat_vydeje, @dat_vrac, @id_duvodu, @stornovano, @poznamka, @prevedeno, @vraceno_na
                )";
            string vydal = Globals.User;
            string vydanoStr = vydano ? "a" : "n";
            string stornovanoStr = stornovano ? "a" : "n";
            if (!string.IsNullOrEmpty(poznamka))
            {
                // Notes longer than 100 characters are cut to the first 100. Null and empty notes
                // are passed on unchanged.
                if (poznamka.Length > 100)
                {
                    poznamka = poznamka.Substring(0, 100);
                }
                if (poznamka.Length < 1)
                {
                    poznamka = null;
                }
            }

            ParametryPrikazu param = new();
            AddInParametr(param, "os_cislo", DbType.Decimal, os_cislo);
            AddInParametr(param, "cislo_pom", DbType.Int16, cislo_pom);
            AddInParametr(param, "id_na_sklade", DbType.Int32, id_na_sklade);
            AddInParametr(param, "mnozstvi", DbType.Int32, mnozstvi);
            AddInParametr(param, "vydal", DbType.String, vydal);
            AddInParametr(param, "id_narok", DbType.Int32, id_narok);
            AddInParametr(param, "vydano", DbType.String, vydanoStr);
            AddInParametr(param, "dat_vydeje", DbType.DateTime, dat_vydeje);
            AddInParametr(param, "dat_vrac", DbType.DateTime, dat_vrac);
            AddInParametr(param, "id_duvodu", DbType.Int32, id_duvodu);
            AddInParametr(param, "stornovano", DbType.String, stornovanoStr);
            AddInParametr(param, "poznamka", DbType.String, poznamka);
            AddInParametr(param, "prevedeno", DbType.Int32, prevedeno);
            AddInParametr(param, "vraceno_na", DbType.Int32, vraceno_na);

            int id = InsertWithSerial(cmd1, "pomucky_vydej", "id_vydeje", true, param);

            return id;
        }

        /// <summary>
        /// Moves aMnozstvi from a stock record into a new record of the same item and warehouse,
        /// and returns what PridejNaSklad returns. For example, splitting 2 from a record of 5
        /// leaves 3 and creates one with 2. Splitting all 5 leaves 0 and invalidates the original.
        /// </summary>
        public static int RozdelPomucku(int aIdNaSklade, int aMnozstvi, decimal? aCenaPoriz, decimal? aCenaAkt, int? aIdVelikosti, string aPoznamka)
        {
            if (aMnozstvi < 0)
            {
                throw new Exception(ReadGlobalResource.ZmenaTextu("[%Množství musí být větší než 0%]."));
            }

            ParametryPrikazu param = new();
            AddInParametr(param, "id_na_sklade", DbType.Int32, aIdNaSklade);
            AddInParametr(param, "mnozstvi", DbType.Int32, aMnozstvi);
            // The prij_mn >= @mnozstvi condition stops the update from taking more than is on
            // record. In that case no row is affected.
            int endRowsAffected = ExecuteNonQuery(
                @"
                UPDATE pomucky_na_sklade
                SET prij_mn = prij_mn - @mnozstvi
                WHERE
                    prij_mn >= @mnozstvi
                    AND
                    id_na_sklade = @id_na_sklade", ref param);

            ZalozPomuckyPrijem(aIdNaSklade, -aMnozstvi, null, ReadGlobalResource.ZmenaTextu("[%Rozdělení pomůcky na 2 záznamy%]"));

            if (endRowsAffected == 0)
            {
                throw new Exception(ReadGlobalResource.ZmenaTextu("[%Nepodařilo se updatovat množství staré pomůcky%]."));
            }

            // Reloads the record after the update, so prij_mn already holds the reduced quantity.
            DataRow pomucka =
                ExecuteCommand(
                     @"
                SELECT *
                FROM pomucky_na_sklade
                WHERE id_na_sklade = @id_na_sklade", ref param).Rows[0];

            string id_pomucky = pomucka["id_pomucky"].ToString().Trim();
            string id_sklad = pomucka["id_sklad"].ToString().Trim();
            // Price, size and note not supplied are copied from the original record.
            if (aCenaPoriz == null) aCenaPoriz = GetNullOrData.GetDecimal(pomucka["cena_poriz"]);
            if (aCenaAkt == null) aCenaAkt = GetNullOrData.GetDecimal(pomucka["cena_akt"]);
            if (aIdVelikosti == null) aIdVelikosti = GetNullOrData.GetInt32(pomucka["id_velikosti"]);
            if (string.IsNullOrEmpty(aPoznamka)) aPoznamka = GetNullOrData.GetString(pomucka["pomu_pozn"]);

            // The original's attributes are carried over to the new record.
            var atributy = GetAtributyNaSklade(aIdNaSklade);

            // A record emptied by the split is invalidated.
            if (int.Parse(pomucka["prij_mn"].ToString().Trim()) == 0)
            {
                ZneplatnitNaSklade(aIdNaSklade);
            }

            return PridejNaSklad(id_pomucky, id_sklad, aMnozstvi, aCenaPoriz, aCenaAkt, aPoznamka, aIdVelikosti, atributy, $"Rozdělení z ID {aIdNaSklade.ToString()}");
        }


        /// <summary>
        /// Returns the employee's issues filtered as given, with no filter on cancellation. Each
        /// row gets the attribute values of its stock record joined with ", ", the same way
        /// GetPomuckyKVydeji builds them.
        /// </summary>
        public static DataTable GetVydaneSAtributy(decimal? os_cislo = null, int? cislo_pom = null, string id_pomucky = null, int? id_na_sklade = null, int? id_narok = null, bool iBudouci = false)
        {
            DataTable vydane = GetVydane(os_cislo, cislo_pom, id_pomucky, null, id_na_sklade, id_narok, null, iBudouci);

            vydane.Columns.Add("atributy");
            foreach (DataRow row in vydane.Rows)
            {
                string atributy = "";
                foreach (var email in GetAtributyNaSklade(int.Parse(row["id_na_sklade"].ToString().Trim())))
                {
                    if (!string.IsNullOrEmpty(email.hodnota))
                    {
                        atributy += email.hodnota + ", ";
                    }
                }
                if (!string.IsNullOrEmpty(atributy))
                {
                    atributy = atributy.Substring(0, atributy.Length - 2);
                }
                row["atributy"] = atributy;
            }

            return vydane;
        }
    }
}
