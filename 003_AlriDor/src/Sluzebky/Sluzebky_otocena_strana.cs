/*
 * Loads and saves the sluz_cesty fields shown beside an expense list, and the percentage splits of
 * each slc_nahrady expense held in slc_nahrady_rozp. SlcNahradyDalsiUdaje.Select reads one
 * sluz_cesty row into a one-row table. Where stored values are null, it fills fuel prices and the
 * per-km rate from lookups. SlcNahradyRozp's data-object methods feed a grid: Select pads the
 * result with blank rows whose id_rozp is 0, and Update later sends those rows to Insert and sends
 * rows with a cleared percentage to Delete. Insert4All copies one expense's split onto every other
 * expense of the same ev_cislo. SlcPodpisy builds approval text from the approver columns of
 * sluz_cesty.
 */
using System;
using System.Data;
using AlriDor.Data;
using AlriDor.Ciselniky;
using AlriDor.Funkce;
using AlriDor.Obecne;
using System.Net.Mail;
using System.ComponentModel;
using System.Net.Mime;
using System.Linq;

namespace AlriDor.Sluzebky
{
    [DataObject()]
    public class SlcNahradyDalsiUdaje
    {

        [DataObjectMethod(DataObjectMethodType.Select)]
        public static DataTable Select(int ev_cislo)
        {
            // The table is built by hand each call, so the column names here must match the keys
            // the row assignments below use; the *_display and *_zakon columns are computed and
            // never read from the database.
            DataTable dttDalsiUdaje = new DataTable();
            dttDalsiUdaje.Columns.Add("ev_cislo", typeof(int));
            dttDalsiUdaje.Columns.Add("zp_vypl", typeof(string));
            dttDalsiUdaje.Columns.Add("zp_vypl_display", typeof(string));
            dttDalsiUdaje.Columns.Add("nakl_str", typeof(string));
            dttDalsiUdaje.Columns.Add("nakl_str_display", typeof(string));
            dttDalsiUdaje.Columns.Add("sazba_zn", typeof(decimal));
            dttDalsiUdaje.Columns.Add("cena_1l_ph", typeof(decimal));
            dttDalsiUdaje.Columns.Add("cena_1l_ph_zakon", typeof(decimal));
            dttDalsiUdaje.Columns.Add("cena1lphz", typeof(decimal));
            dttDalsiUdaje.Columns.Add("cena1lphz_m", typeof(string));
            dttDalsiUdaje.Columns.Add("cena_ph2", typeof(decimal));
            dttDalsiUdaje.Columns.Add("cena_ph2_zakon", typeof(decimal));
            dttDalsiUdaje.Columns.Add("cena_ph2z", typeof(decimal));
            dttDalsiUdaje.Columns.Add("cena_ph2z_m", typeof(string));

            // Exactly one row is returned in every case; if the module is off or no record
            // matches, every column of that row, including ev_cislo, stays DBNull.
            DataRow drw = dttDalsiUdaje.NewRow();


            // Without the SluzebniCesty module the query is skipped entirely and the empty row is
            // returned.
            if (Zakaznik.HasModul(AppModul.SluzebniCesty))
            {

                string s_sql = "select os_cislo, typ, dat_od, zp_vypl, nakl_str, druh_dopr, spz, sazba_zn, pohonna_hmota, cena_1l_ph, cena1lphz, cena1lphz_m, ph2, cena_ph2, cena_ph2z, cena_ph2z_m from sluz_cesty where ev_cislo = @ev_cislo";
                ParametryPrikazu pp = new ParametryPrikazu{
                new VelmeZoInt32("ev_cislo", ev_cislo)
            };

                using (IDataReader rdr = SqlPrikaz.ExecuteReader(s_sql, ref pp))
                {
                    // Only the first matching record is used; ev_cislo is written only once a
                    // record is found.
                    if (rdr.Read())
                    {
                        drw["ev_cislo"] = ev_cislo;
                        // os_cislo falls back to zero and dat_od to today; dat_od is the date used
                        // for the fuel and rate lookups below.
                        decimal os_cislo = GetNullOrData.GetDecimal(rdr, "os_cislo", decimal.Zero);
                        string cesta_typ = GetNullOrData.GetString(rdr, "typ", "", true);
                        string spz = GetNullOrData.GetString(rdr, "spz", "", true);
                        DateTime dat_od = GetNullOrData.GetDateTime(rdr, "dat_od", DateTime.Today);

                        drw["zp_vypl"] = GetNullOrData.GetDbString(rdr, "zp_vypl", true);
                        // Only the codes h, m and u get a display text; any other code leaves
                        // zp_vypl_display null while zp_vypl keeps the raw code.
                        if (!DBNull.Value.Equals(drw["zp_vypl"]))
                        {
                            if ((drw["zp_vypl"] as string).Equals("h"))
                            {
                                drw["zp_vypl_display"] = "v hotovosti";
                            }
                            else if ((drw["zp_vypl"] as string).Equals("m"))
                            {
                                drw["zp_vypl_display"] = "ve mzdě";
                            }
                            else if ((drw["zp_vypl"] as string).Equals("u"))
                            {
                                drw["zp_vypl_display"] = "na účet";
                            }
                        }

                        drw["nakl_str"] = GetNullOrData.GetDbString(rdr, "nakl_str", true);
                        if (!DBNull.Value.Equals(drw["nakl_str"]))
                        {
                            // The display text comes from CisStredisko.CelyNazev and is set only
                            // when a nakl_str value exists.
                            drw["nakl_str_display"] = CisStredisko.CelyNazev(drw["nakl_str"] as string);
                        }

                        drw["sazba_zn"] = GetNullOrData.GetDbDecimal(rdr, "sazba_zn");

                        // The fuel code is kept as a local only, as the key for the SlcCisPhm.Cena
                        // lookup; the stored price columns are copied as read, nulls included.
                        string cena_1l_ph = GetNullOrData.GetString(rdr, "pohonna_hmota", true);
                        drw["cena_1l_ph"] = GetNullOrData.GetDbDecimal(rdr, "cena_1l_ph");
                        drw["cena1lphz"] = GetNullOrData.GetDbDecimal(rdr, "cena1lphz");
                        drw["cena1lphz_m"] = GetNullOrData.GetDbString(rdr, "cena1lphz_m", true);

                        // Same pattern as the first fuel for the second fuel code ph2 and its
                        // price columns.
                        string cena_ph2 = GetNullOrData.GetString(rdr, "ph2", true);
                        drw["cena_ph2"] = GetNullOrData.GetDbDecimal(rdr, "cena_ph2");
                        drw["cena_ph2z"] = GetNullOrData.GetDbDecimal(rdr, "cena_ph2z");
                        drw["cena_ph2z_m"] = GetNullOrData.GetDbString(rdr, "cena_ph2z_m", true);

                        string druh_dopr = GetNullOrData.GetString(rdr, "druh_dopr", string.Empty, true);
                        // Contains is used, so druh_dopr may hold several codes and both flags can
                        // be true; a value holding none of the six codes sets neither flag.
                        bool souk_vozidlo = druh_dopr.Contains("AUV") || druh_dopr.Contains("NAV") || druh_dopr.Contains("MOV");
                        bool sl_vozidlo = druh_dopr.Contains("AUS") || druh_dopr.Contains("NAS") || druh_dopr.Contains("MOS");

                        // Prices are looked up for a souk_vozidlo trip, or for a sl_vozidlo trip
                        // when parameter VuzSluzSoukPHM for the employee's company is "a" and
                        // SlcVozidla.SoukromyUzivatel for the spz returns this os_cislo.
                        // Short-circuiting means the parameter and vehicle lookups run only when
                        // souk_vozidlo is false.
                        if (souk_vozidlo || (sl_vozidlo && Funkce.Parametr_cti.Get("VuzSluzSoukPHM", DateTime.Today, ViceIco.GetIdPodnikuZamestnance(os_cislo)) == "a" && os_cislo == SlcVozidla.SoukromyUzivatel(spz, null)))
                        {
                            // With no fuel code, all three first-fuel price columns keep their
                            // stored values or stay null.
                            if (!string.IsNullOrEmpty(cena_1l_ph))
                            {
                                // The lookup always fills the _zakon column, while a stored
                                // cena_1l_ph wins over it. Example: stored price null, lookup
                                // 38.50, typ "z", cena1lphz null gives cena_1l_ph 38.50 and
                                // cena1lphz 38.50 in Globals.KodMeny.
                                drw["cena_1l_ph_zakon"] = SlcCisPhm.Cena(dat_od, cena_1l_ph);
                                if (DBNull.Value.Equals(drw["cena_1l_ph"]))
                                {
                                    drw["cena_1l_ph"] = drw["cena_1l_ph_zakon"];
                                }
                                if (DBNull.Value.Equals(drw["cena1lphz"])
                                   && cesta_typ == "z")
                                {
                                    // The copy takes cena_1l_ph after the fallback above, so a
                                    // stored price is preferred over the looked-up one.
                                    drw["cena1lphz"] = drw["cena_1l_ph"];
                                    drw["cena1lphz_m"] = Globals.KodMeny;
                                }
                            }
                            if (!string.IsNullOrEmpty(cena_ph2))
                            {
                                // Second fuel follows the same rules: stored cena_ph2 wins, the
                                // lookup fills cena_ph2_zakon, and cena_ph2z is filled only for
                                // typ "z".
                                drw["cena_ph2_zakon"] = SlcCisPhm.Cena(dat_od, cena_ph2);
                                if (DBNull.Value.Equals(drw["cena_ph2"]))
                                {
                                    drw["cena_ph2"] = drw["cena_ph2_zakon"];
                                }
                                if (DBNull.Value.Equals(drw["cena_ph2z"])
                                    && cesta_typ == "z")
                                {
                                    drw["cena_ph2z"] = drw["cena_ph2"];
                                    drw["cena_ph2z_m"] = Globals.KodMeny;
                                }
                            }
                        }

                        // A default rate is filled only for souk_vozidlo trips with no stored
                        // sazba_zn; a sl_vozidlo trip keeps a null rate.
                        if (souk_vozidlo && DBNull.Value.Equals(drw["sazba_zn"]))
                        {
                            // The code is the first of AUV, NAV, MOV found in druh_dopr, in that
                            // order; souk_vozidlo guarantees one of them matches.
                            string s_kv_kod = string.Empty;
                            if (druh_dopr.Contains("AUV"))
                            {
                                s_kv_kod = "AUV";
                            }
                            else if (druh_dopr.Contains("NAV"))
                            {
                                s_kv_kod = "NAV";
                            }
                            else if (druh_dopr.Contains("MOV"))
                            {
                                s_kv_kod = "MOV";
                            }
                            ParametryPrikazu pp1 = new ParametryPrikazu{
                                new VelmeZo("spz", spz)
                            };
                            // A rate stored on the vehicle in slc_vozidla, keyed by spz, takes
                            // precedence over the rate table.
                            decimal? sazba = SqlPrikaz.ExecuteScalar<decimal?>("select sazba_zn from slc_vozidla where spz=@spz", ref pp1);
                            
                            if (sazba.HasValue)
                            {
                                drw["sazba_zn"] = sazba;
                            }
                            else
                            {
                                // Fallback: SlcFunkce.of_zjistiSazbuZaklNahr picks the rate for
                                // dat_od and the vehicle code chosen above.
                                drw["sazba_zn"] = SlcFunkce.of_zjistiSazbuZaklNahr(dat_od, s_kv_kod);
                            }

                        }
                    }
                }

            }

            dttDalsiUdaje.Rows.Add(drw);

            return dttDalsiUdaje;
        }

        /// <summary>
        /// Writes back only the editable columns; the computed display and _zakon columns are not
        /// stored, and the row is matched by ev_cislo alone.
        /// </summary>
        [DataObjectMethod(DataObjectMethodType.Update)]
        public static void Update(int ev_cislo, string zp_vypl, string nakl_str, decimal? cena_1l_ph, decimal? cena1lphz, string cena1lphz_m, decimal? cena_ph2, decimal? cena_ph2z, string cena_ph2z_m, decimal? sazba_zn)
        {
            ParametryPrikazu pp = new ParametryPrikazu{
                new VelmeZoInt32("ev_cislo", ev_cislo),
                new VelmeZoString("zp_vypl", zp_vypl),
                new VelmeZoString("nakl_str", nakl_str),
                new VelmeZoCastka("cena_1l_ph", cena_1l_ph),
                new VelmeZoCastka("cena1lphz", cena1lphz),
                new VelmeZoString("cena1lphz_m", cena1lphz_m),
                new VelmeZoCastka("cena_ph2", cena_ph2),
                new VelmeZoCastka("cena_ph2z", cena_ph2z),
                new VelmeZoString("cena_ph2z_m", cena_ph2z_m),
                new VelmeZoCastka("sazba_zn", sazba_zn)
            };

            string s_sql = "update sluz_cesty set zp_vypl=@zp_vypl, nakl_str=@nakl_str, cena_1l_ph=@cena_1l_ph, cena1lphz=@cena1lphz, cena1lphz_m=@cena1lphz_m, cena_ph2=@cena_ph2, cena_ph2z=@cena_ph2z, cena_ph2z_m=@cena_ph2z_m, sazba_zn=@sazba_zn where ev_cislo=@ev_cislo";

            SqlPrikaz.ExecuteNonQuery(s_sql, ref pp);
        }
    }

    [DataObject()]
    public class SlcNahradyRozp
    {
        /// <summary>
        /// Static field initializers run once, when the class is first initialized, so this flag
        /// reflects the customer and test-app state at that moment.
        /// </summary>
        public static bool isEnabled4ICO = Globals.IsTestApp || Zakaznik.IsCurrent("JALLEREX") || Zakaznik.IsCurrent("FENRALOR") || Zakaznik.IsCurrent("EVNODEX") || Zakaznik.IsCurrent("RALSAFEN") || Zakaznik.IsCurrent("LANROLIX") || Zakaznik.IsCurrent("TALTANEX") || Zakaznik.IsCurrent("DALRANIA") || Zakaznik.IsCurrent("NORRIZA") || Zakaznik.IsCurrent("SYLAVO_PRAHA") || Zakaznik.IsCurrent("SYLAVO_SLOVENSKO") || Zakaznik.IsCurrent("VALDERA") || Zakaznik.IsCurrent("RALROLIN");
        /// <summary>
        /// Also evaluated once at class initialization; it covers a subset of the customers listed
        /// in isEnabled4ICO.
        /// </summary>
        public static bool ColZakazka = Zakaznik.IsCurrent("JALLEREX") || Zakaznik.IsCurrent("RALSAFEN") || Zakaznik.IsCurrent("TALTANEX") || Zakaznik.IsCurrent("DALRANIA") || Zakaznik.IsCurrent("VALDERA");


        /// <summary>
        /// Returns the saved split rows of one expense, then pads the table with blank rows up to
        /// pocetPrazdnychRadku for the grid.
        /// </summary>
        [DataObjectMethod(DataObjectMethodType.Select)]
        public static DataTableSlcNahradyRozp Select(int ev_cislo, int id_par, int pocetPrazdnychRadku)
        {
            DataTableSlcNahradyRozp dtt = new DataTableSlcNahradyRozp();

            // When the module is off the table is empty, without padding rows.
            if (!Zakaznik.HasModul(AppModul.SluzebniCesty))
            {
                return dtt;
            }

            // The subquery limits rows to an id_par that belongs to ev_cislo; a mismatched pair
            // returns no saved rows, only padding.
            string s_sql = "select id_rozp,procento,str,zakazka,reklamace,projekt from slc_nahrady_rozp where id_par=@id_par and id_par in (select id from slc_nahrady where ev_cislo=@ev_cislo)";
            ParametryPrikazu pp = new ParametryPrikazu{
                new VelmeZoInt32("ev_cislo", ev_cislo),
                new VelmeZoInt32("id_par", id_par)
            };
            using (IDataReader rdr = SqlPrikaz.ExecuteReader(s_sql, pp))
            {
                while (rdr.Read())
                {
                    DataRow drw = dtt.NewRow();
                    drw["id_rozp"] = GetNullOrData.GetDbInt32(rdr, "id_rozp");
                    drw["id_par"] = id_par;
                    drw["procento"] = GetNullOrData.GetDbDecimal(rdr, "procento");
                    drw["str"] = GetNullOrData.GetDbString(rdr, "str", true);
                    drw["zakazka"] = GetNullOrData.GetDbString(rdr, "zakazka", true);
                    drw["reklamace"] = GetNullOrData.GetDbString(rdr, "reklamace", true);
                    drw["projekt"] = GetNullOrData.GetDbString(rdr, "projekt", true);

                    // How projekt_display is built depends on the current customer: the bare code,
                    // code plus CisProjekty.Nazev, or the name alone; unlisted customers get the
                    // bare code.
                    if (!DBNull.Value.Equals(drw["projekt"]))
                    {
                        if (Zakaznik.IsCurrent("VALDERA"))
                        {
                            drw["projekt_display"] = drw["projekt"].ToString();
                        }
                        else if (Zakaznik.IsCurrent("EVNODEX") || Zakaznik.IsCurrent("FENRALOR"))
                        {
                            drw["projekt_display"] = drw["projekt"].ToString() + " - " + CisProjekty.Nazev(drw["projekt"].ToString());
                        }
                        else if (Zakaznik.IsCurrent("JALLEREX") || Zakaznik.IsCurrent("RALSAFEN") || Zakaznik.IsCurrent("LANROLIX") || Zakaznik.IsCurrent("TALTANEX") || Zakaznik.IsCurrent("DALRANIA") || Zakaznik.IsCurrent("NORRIZA") || Zakaznik.IsCurrent("SYLAVO_PRAHA") || Zakaznik.IsCurrent("SYLAVO_SLOVENSKO"))
                        {
                            drw["projekt_display"] = CisProjekty.Nazev(drw["projekt"].ToString());
                        }
                        else
                        {
                            drw["projekt_display"] = drw["projekt"].ToString();
                        }
                    }

                    dtt.Rows.Add(drw);
                }

                rdr.Close();
            }

            //předvyplním výpočet částky
            if (Zakaznik.IsCurrent("VALDERA") && dtt.Rows.Count > 0)
            {
                // pp still holds ev_cislo and id_par, so it is reused to read the parent expense
                // amount.
                decimal castka = SqlPrikaz.ExecuteScalar<decimal>("select vydaj from slc_nahrady where ev_cislo=@ev_cislo and id=@id_par", 0, ref pp);
                decimal soucet_castek;

                soucet_castek = 0;

                for (int i = 0; i < dtt.Rows.Count; i++)
                {
                    decimal procento = (decimal)dtt.Rows[i]["procento"];

                    //nastavení přepočtu tak, že různé zaokrouhlení se nastaví u posledního řádku
                    decimal castka_procento;
                    // Every row but the last gets its rounded share, and the last takes the
                    // remainder so the shares sum exactly to castka. Example: castka 10.00 at
                    // 33.33 % for each of three rows gives 3.33, 3.33 and 10.00 - 6.66 = 3.34.
                    if (i.Equals(dtt.Rows.Count - 1))
                    {
                        castka_procento = castka - soucet_castek;
                    }
                    else
                    {
                        castka_procento = TMath.Round(castka / 100 * procento, 2);
                    }

                    dtt.Rows[i]["castka"] = castka_procento;
                    soucet_castek += castka_procento;
                }             
            }

            // Padding tops the table up to the requested total. Example: 5 requested and 2 saved
            // rows gives 3 blank rows; 2 requested and 4 saved gives none.
            pocetPrazdnychRadku = pocetPrazdnychRadku - dtt.Rows.Count;

            while (pocetPrazdnychRadku > 0)
            {
                pocetPrazdnychRadku = pocetPrazdnychRadku - 1;

                DataRow drw = dtt.NewRow();
                // id_rozp 0 marks an unsaved row, which Update turns into an Insert once the grid
                // sends it back.
                drw["id_rozp"] = 0;
                drw["id_par"] = id_par;
                dtt.Rows.Add(drw);
            }

            return dtt;
        }

        /// <summary>
        /// Optional reklamace and projekt default to null. The key value is left as the {0}
        /// placeholder, and the new id_rozp is what SqlPrikaz.InsertWithSerial returns for table
        /// slc_nahrady_rozp and column id_rozp.
        /// </summary>
        [DataObjectMethod(DataObjectMethodType.Insert)]
        public static void Insert(out int id_rozp, int? id_par, decimal? procento, string str, string zakazka, string reklamace = null, string projekt = null)
        {
            string insertSql = "INSERT INTO slc_nahrady_rozp("
                     + "id_rozp, id_par, procento, str, zakazka, reklamace, projekt)"
                     + "VALUES({0}, @id_par, @procento, @str, @zakazka, @reklamace, @projekt)";
            ParametryPrikazu pp = new ParametryPrikazu{
                new VelmeZo("id_par", System.Data.DbType.Int32, id_par),
                new VelmeZo("procento", System.Data.DbType.Decimal, procento),
                new VelmeZo("str", System.Data.DbType.String, str),
                new VelmeZo("zakazka", System.Data.DbType.String, zakazka),
                new VelmeZo("reklamace", System.Data.DbType.String, reklamace),
                new VelmeZo("projekt", System.Data.DbType.String, projekt)
            };

            id_rozp = SqlPrikaz.InsertWithSerial(insertSql, "slc_nahrady_rozp", "id_rozp", ref pp);
        }

        /// <summary>
        /// Grid save entry point. With id_par null or 0 nothing is written and id_rozp returns
        /// original_id_rozp. A row with id 0 is inserted whatever procento holds. A saved row whose
        /// procento was cleared is deleted. Any other row is updated in place.
        /// </summary>
        [DataObjectMethod(DataObjectMethodType.Update)]
        public static void Update(int original_id_rozp, out int id_rozp, int? id_par, decimal? procento, string str, string zakazka, string reklamace, string projekt)
        {
            id_rozp = original_id_rozp;
            if (id_par != null && id_par != 0)
            {
                if (original_id_rozp == 0 && id_par != null)
                {
                    Insert(out id_rozp, id_par, procento, str, zakazka, reklamace, projekt);
                }
                else if (original_id_rozp > 0 && procento == null)
                {
                    // After a delete, id_rozp still reports the removed key.
                    Delete(original_id_rozp);
                }
                else
                {
                    // id_par is not part of the SET list, so an update never moves a split row to
                    // another expense.
                    string updateSql = "UPDATE slc_nahrady_rozp SET "
                         + "procento = @procento , str = @str , zakazka = @zakazka , reklamace = @reklamace, projekt = @projekt "
                         + " WHERE id_rozp = @original_id_rozp ";

                    ParametryPrikazu pp = new ParametryPrikazu{
                        new VelmeZo("original_id_rozp", System.Data.DbType.Int32, original_id_rozp),
                        new VelmeZo("procento", System.Data.DbType.Decimal, procento),
                        new VelmeZo("str", System.Data.DbType.String, str),
                        new VelmeZo("zakazka", System.Data.DbType.String, zakazka),
                        new VelmeZo("reklamace", System.Data.DbType.String, reklamace),
                        new VelmeZo("projekt", System.Data.DbType.String, projekt)
                    };


                    SqlPrikaz.ExecuteNonQuery(updateSql, ref pp);
                }
            }

        }

        [DataObjectMethod(DataObjectMethodType.Delete)]
        public static void Delete(int original_id_rozp)
        {
            // Removes a single split row by key.
            string deleteSql = "DELETE FROM slc_nahrady_rozp WHERE id_rozp = @original_id_rozp ";

            ParametryPrikazu pp = new ParametryPrikazu{
                new VelmeZo("original_id_rozp", original_id_rozp)
            };

            SqlPrikaz.ExecuteNonQuery(deleteSql, ref pp);
        }

        /// <summary>
        /// Removes every split row of one expense; Insert4All calls it so the copied rows replace
        /// the old split.
        /// </summary>
        public static void DeleteWhereParentId(int id_par)
        {
            ParametryPrikazu pp = new ParametryPrikazu{
                new VelmeZo("id_par", id_par)
            };

            SqlPrikaz.ExecuteNonQuery("delete from slc_nahrady_rozp where id_par=@id_par", ref pp);
        }

        /// <summary>
        /// The template split is read without padding (0). For each other expense of ev_cislo
        /// listed by SlcNahrady.Select, the old split is deleted and the template rows are inserted
        /// with the new parent id. The template expense is left as is, and an empty template leaves
        /// the other expenses with no split rows at all.
        /// </summary>
        public static void Insert4All(int ev_cislo, int id_vzor_vydaje)
        {
            DataTableSlcNahradyRozp d = SlcNahradyRozp.Select(ev_cislo, id_vzor_vydaje, 0);
            DataTable d2 = SlcNahrady.Select(ev_cislo, 0);
            foreach (DataRow row in d2.Rows)
            {
                int id_vydaje = (int)row["id"];
                if (id_vydaje != id_vzor_vydaje)
                {
                    DeleteWhereParentId(id_vydaje);

                    foreach (DataRow row2 in d.Rows)
                    {
                        // Only the split fields are copied; each copy gets a new id_rozp from
                        // Insert, and castka and projekt_display are not stored.
                        decimal? procento = (decimal?)row2["procento"];
                        string str = GetNullOrData.GetString(row2["str"]);
                        string zakazka = GetNullOrData.GetString(row2["zakazka"]);
                        string reklamace = GetNullOrData.GetString(row2["reklamace"]);
                        string projekt = GetNullOrData.GetString(row2["projekt"]);
                        int id_rozp;
                        Insert(out id_rozp, id_vydaje, procento, str, zakazka, reklamace, projekt);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Serializable together with the protected (info, context) constructor lets the standard
    /// DataTable serialization recreate this subclass with its columns.
    /// </summary>
    [Serializable()]
    [DesignerCategory("Code")]
    public class DataTableSlcNahradyRozp : DataTable
    {
        /// <summary>
        /// The column captions here serve as the grid headers; castka is only filled for VALDERA.
        /// </summary>
        public DataTableSlcNahradyRozp()
        {
            // projekt_display and castka exist only in memory and are filled by
            // SlcNahradyRozp.Select; the other seven match slc_nahrady_rozp columns.
            this.Columns.Add("id_rozp", typeof(int)).Caption = "id_rozp";
            this.Columns.Add("id_par", typeof(int)).Caption = "id_par";
            this.Columns.Add("procento", typeof(decimal)).Caption = "Podíl [%]";
            this.Columns.Add("str", typeof(string)).Caption = "Středisko";
            this.Columns.Add("zakazka", typeof(string)).Caption = "Zakázka";
            this.Columns.Add("reklamace", typeof(string)).Caption = "Reklamace";
            this.Columns.Add("projekt", typeof(string)).Caption = "Projekt";
            this.Columns.Add("projekt_display", typeof(string)).Caption = "Projekt Název";
            this.Columns.Add("castka", typeof(decimal)).Caption = "Poměrná částka";
        }

        /// <summary>
        /// Deserialization path: the columns come from the serialized data, not from the public
        /// constructor.
        /// </summary>
        protected DataTableSlcNahradyRozp(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context)
            : base(info, context)
        {
        }
    }

    /// <summary>
    /// Builds approval lines for printing; each method reads a different pair of approver columns
    /// with the same logic.
    /// </summary>
    public class SlcPodpisy
    {

        /// <summary>
        /// Returns an empty string when ev_cislo is not positive, no record exists, or the approver
        /// number is null or zero.
        /// </summary>
        public static string VydajeSchvalil(int ev_cislo)
        {
            string schvalil = "";
            if (ev_cislo > 0)
            {
                string s = "select vdj_schval_osc, vdj_schval_dne from sluz_cesty where ev_cislo=@ev_cislo";
                using (IDataReader rdr = SqlPrikaz.ExecuteReader(SqlPrikaz.AddInParametr(s, "ev_cislo", DbType.Int32, ev_cislo)))
                {
                    if (rdr.Read())
                    {
                        // Columns are read by position, so the order in the select list must stay
                        // approver first, date second.
                        decimal osc = GetNullOrData.GetDecimal(rdr, 0, decimal.Zero);
                        // If an approver is set but the date is null, today's date is printed
                        // instead.
                        DateTime dat = GetNullOrData.GetDateTime(rdr, 1, DateTime.Today);
                        if (osc > decimal.Zero)
                        {
                            // The text is the [%Schválil%] marker, the date as dd.MM.yyyy, a comma
                            // and the name from Funkce.Pracovnik.TitulPrijmeniJmeno.
                            schvalil =  "[%Schválil%]:" + string.Format("{0:dd.MM.yyyy}", dat) + ", " + Funkce.Pracovnik.TitulPrijmeniJmeno(osc);
                        }
                    }
                    rdr.Close();
                }
            }

            return schvalil;
        }

        /// <summary>
        /// Same rules and output format as VydajeSchvalil, but over prub_schval_osc and
        /// prub_schval_dne.
        /// </summary>
        public static string PrubehSchvalil(int ev_cislo)
        {
            string schvalil = "";
            if (ev_cislo > 0)
            {
                string s = "select prub_schval_osc, prub_schval_dne from sluz_cesty where ev_cislo=@ev_cislo";
                using (IDataReader rdr = SqlPrikaz.ExecuteReader(SqlPrikaz.AddInParametr(s, "ev_cislo", DbType.Int32, ev_cislo)))
                {
                    if (rdr.Read())
                    {
                        decimal osc = GetNullOrData.GetDecimal(rdr, 0, decimal.Zero);
                        DateTime dat = GetNullOrData.GetDateTime(rdr, 1, DateTime.Today);
                        if (osc > decimal.Zero)
                        {
                            schvalil =  "[%Schválil%]:" + string.Format("{0:dd.MM.yyyy}", dat) + ", " + Funkce.Pracovnik.TitulPrijmeniJmeno(osc);
                        }
                    }
                    rdr.Close();
                }
            }

            return schvalil;
        }
    }
}
