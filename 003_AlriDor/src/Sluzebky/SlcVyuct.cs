/*
 * Builds the per-currency settlement of a business trip, identified by ev_cislo, as a
 * DataTableSlcVyuct. It either reads stored rows of sluz_cesty_vyuct or computes new ones from
 * advances in slc_zalohy and allowances in slc_nahrady. Select decides which source to use;
 * Generuj computes one row per currency and hands the table to OpravSoucty, which rounds running
 * totals into the payable amount on the last row of each run of rows with the same target
 * currency. Select then fills the display-only columns and puts the trip's cost and VAT sums on
 * the last row, which posl_radek marks. DataTableSlcVyuct fixes the column set that all these
 * methods write.
 */
using AlriDor.Ciselniky;
using AlriDor.Data;
using AlriDor.Funkce;
using AlriDor.Obecne;
using System;
using System.Collections.Generic;
using System.Data;

namespace AlriDor.Sluzebky
{
    /// <summary>
    /// The DataObject attributes let ASP.NET data source controls offer these static methods as
    /// select and delete methods in the designer.
    /// </summary>
    [System.ComponentModel.DataObject()]
    public class SlcVyuct
    {
        /// <summary>
        /// generuj controls regeneration: "A" always regenerates and skips reading stored rows, "a"
        /// regenerates only when no stored rows exist, and any other value only reads.
        /// predvolba_meny is passed on to Generuj. An ev_cislo of zero or less, or a customer
        /// without the trip module, yields an empty table.
        /// </summary>
        [System.ComponentModel.DataObjectMethod(System.ComponentModel.DataObjectMethodType.Select, false)]
        public static DataTableSlcVyuct Select(int ev_cislo, string generuj, string predvolba_meny)
        {
            DataTableSlcVyuct dataTable = new DataTableSlcVyuct();
            string nakl_str;
            string db_cmd;

            // For this one customer code, regeneration is switched off by forcing generuj to "n",
            // so Select only ever reads stored rows.
            if (Zakaznik.IsCurrent("VALRIVIK_GROUP"))  // automatické generování nechci
            {
                generuj = "n";
            }

            if (ev_cislo > 0 && Zakaznik.HasModul(AppModul.SluzebniCesty))
            {
                ParametryPrikazu prms;

                // The same ev_cislo parameter set is reused by the later header query and the
                // cost-sum query.
                prms =
                    new ParametryPrikazu
                            {
                                    new VelmeZo("ev_cislo",ev_cislo)
                            };

                if (generuj != "A")
                {
                    // Stored rows are joined with the trip header sluz_cesty, so each row also
                    // carries header fields such as the employee, cost centre and approval data;
                    // rows come ordered by radek.
                    db_cmd = "SELECT v.ev_cislo, v.radek, v.mena_z, v.zal_castka, v.zal_vraceno, v.nahrady," +
                                        " v.nahrady_zvys, v.nahrady_zvys_prep, v.rozdil, v.rozdil_prepoc, v.mena_na, v.kurz_typ, v.kurz_dne, v.kurz1, v.kurz2, " +
                                        " v.vyuct_castka, v.vyuct_zvys, v.zp_vypl, v.hp_dne, s.os_cislo, s.vyuct_dne, s.vyuct_obdobi, s.vyuct_provedl, s.vyuct_prov_osc, s.nakl_str, " +
                                        " s.zadovyuct_dne, s.vyuct_schval_osc, s.vyuct_schval_dne, s.vyuct_souhl_dne " +
                                        " FROM sluz_cesty_vyuct v, sluz_cesty s " +
                                        "WHERE ( v.ev_cislo = s.ev_cislo ) and " +
                                        "    ( ( v.ev_cislo = @ev_cislo ) ) " +
                                        "ORDER BY v.radek ASC";
                    using (IDataReader dr = SqlPrikaz.ExecuteReader(db_cmd, ref prms))
                    {
                        while (dr.Read())
                        {
                            DataRow drowData = dataTable.NewRow();
                            drowData["ev_cislo"] = GetNullOrData.GetDbInt32(dr, "ev_cislo");
                            drowData["radek"] = GetNullOrData.GetDbInt32(dr, "radek");
                            drowData["mena_z"] = GetNullOrData.GetDbString(dr, "mena_z", true);
                            drowData["zal_castka"] = GetNullOrData.GetDbDecimal(dr, "zal_castka");
                            drowData["zal_vraceno"] = GetNullOrData.GetDbDecimal(dr, "zal_vraceno");
                            drowData["nahrady"] = GetNullOrData.GetDbDecimal(dr, "nahrady");
                            drowData["nahrady_zvys"] = GetNullOrData.GetDbDecimal(dr, "nahrady_zvys");
                            drowData["nahrady_zvys_prep"] = GetNullOrData.GetDbDecimal(dr, "nahrady_zvys_prep");
                            drowData["rozdil"] = GetNullOrData.GetDbDecimal(dr, "rozdil");
                            drowData["rozdil_prepoc"] = GetNullOrData.GetDbDecimal(dr, "rozdil_prepoc");
                            drowData["mena_na"] = GetNullOrData.GetDbString(dr, "mena_na", true);
                            drowData["kurz_typ"] = GetNullOrData.GetDbString(dr, "kurz_typ", true);
                            drowData["kurz_dne"] = GetNullOrData.GetDbDateTime(dr, "kurz_dne");
                            drowData["kurz1"] = GetNullOrData.GetDbString(dr, "kurz1", true);
                            drowData["kurz2"] = GetNullOrData.GetDbString(dr, "kurz2", true);
                            drowData["vyuct_castka"] = GetNullOrData.GetDbDecimal(dr, "vyuct_castka");
                            drowData["vyuct_zvys"] = GetNullOrData.GetDbDecimal(dr, "vyuct_zvys");
                            drowData["zp_vypl"] = GetNullOrData.GetDbString(dr, "zp_vypl", true);
                            drowData["hp_dne"] = GetNullOrData.GetDbDateTime(dr, "hp_dne");

                            // The trip's employee number is not put into the table's os_cislo
                            // column; it is used below only to name the person on the vyuct_souhl
                            // line.
                            decimal os_cislo = GetNullOrData.GetDecimal(dr, "os_cislo", 0);

                            nakl_str = GetNullOrData.GetString(dr, "nakl_str", true);
                            drowData["nakl_str"] = nakl_str;

                            drowData["vyuct_dne"] = GetNullOrData.GetDbDateTime(dr, "vyuct_dne");
                            drowData["vyuct_obdobi"] = GetNullOrData.GetDbDateTime(dr, "vyuct_obdobi");
                            drowData["vyuct_provedl"] = GetNullOrData.GetDbString(dr, "vyuct_provedl", true);

                            drowData["vyuct_prov_osc"] = GetNullOrData.GetDbDecimal(dr, "vyuct_prov_osc");
                            // A positive vyuct_prov_osc replaces the stored vyuct_provedl text
                            // with that employee's name; zero or null keeps the text.
                            if ((!DBNull.Value.Equals(drowData["vyuct_prov_osc"])) && (((decimal)drowData["vyuct_prov_osc"]) > 0))
                            {
                                drowData["vyuct_provedl"] = Pracovnik.TitulPrijmeniJmeno((decimal)drowData["vyuct_prov_osc"]);
                            }

                            drowData["zadovyuct_dne"] = GetNullOrData.GetDbDateTime(dr, "zadovyuct_dne");
                            drowData["vyuct_schval_osc"] = GetNullOrData.GetDbDecimal(dr, "vyuct_schval_osc");
                            drowData["vyuct_schval_dne"] = GetNullOrData.GetDbDateTime(dr, "vyuct_schval_dne");
                            // vyuct_schval joins the approval date, formatted as dd.MM.yyyy, and
                            // the approver's name into one display string.
                            if (!DBNull.Value.Equals(drowData["vyuct_schval_osc"]))
                            {
                                drowData["vyuct_schval"] = string.Format("{0:dd.MM.yyyy}", (DateTime)drowData["vyuct_schval_dne"]) + ", " + Pracovnik.TitulPrijmeniJmeno((decimal)drowData["vyuct_schval_osc"]);
                            }
                            drowData["vyuct_souhl_dne"] = GetNullOrData.GetDbDateTime(dr, "vyuct_souhl_dne");
                            // The consent line pairs the consent date with the trip employee read
                            // above, not with a separate person column.
                            if (!DBNull.Value.Equals(drowData["vyuct_souhl_dne"]))
                            {
                                drowData["vyuct_souhl"] = string.Format("{0:dd.MM.yyyy}", (DateTime)drowData["vyuct_souhl_dne"]) + ", " + Pracovnik.TitulPrijmeniJmeno(os_cislo);
                            }
                            dataTable.Rows.Add(drowData);
                        }
                        dr.Close();
                    }
                }

                // Regeneration replaces whatever was read, because dataTable becomes Generuj's new
                // table. The empty meny is passed as Generuj's zp_vypl, so generated rows get an
                // empty payment-method code.
                if (generuj == "A" || (dataTable.Rows.Count == 0 && generuj == "a"))   // nebylo tam

                {
                    string meny = "";
                        dataTable = Generuj(ev_cislo, predvolba_meny, meny);
                    Nullable<DateTime> zauct_kurz_dne;
                    string out_error = string.Empty;
                    // The rate date comes from the trip header, or from SlcFunkce.of_kurz_ke_dni
                    // when the header has none, and SlcZauct.zauct_prepocti then recomputes the
                    // trip with that date.
                    zauct_kurz_dne = SqlPrikaz.ExecuteScalar<Nullable<DateTime>>("select zauct_kurz_dne from sluz_cesty where ev_cislo=@ev_cislo", ref prms);
                    if (!zauct_kurz_dne.HasValue)
                    {
                        zauct_kurz_dne = SlcFunkce.of_kurz_ke_dni(ev_cislo);
                    }
                    SlcZauct.zauct_prepocti(ev_cislo, zauct_kurz_dne, ref out_error);
                }

                // Display columns are derived on every path, for read rows and generated rows
                // alike.
                if (dataTable.Rows.Count > 0)
                {
                    foreach (DataRow drowData in dataTable.Rows)
                    {
                        if (!DBNull.Value.Equals(drowData["kurz_typ"]))
                        {
                            // Rate type "c" shows as the central bank label chosen by
                            // Zakaznik.IsSR; any other non-null type shows as the exchange-office
                            // text.
                            if (((string)(drowData["kurz_typ"])).Equals("c"))
                            {
                                drowData["kurz_typ_display"] = Zakaznik.IsSR() ? "ECB" : "ČNB";
                            }
                            else
                            {
                                drowData["kurz_typ_display"] = "dle směny";
                            }
                        }

                        // Payment codes h, m and u map to the cash, payroll and bank account
                        // texts; any other code leaves zp_vypl_display null.
                        if (!DBNull.Value.Equals(drowData["zp_vypl"]))
                        {
                            if (((string)drowData["zp_vypl"]).Equals("h")) { drowData["zp_vypl_display"] = "v hotovosti"; }
                            else
                            if (((string)drowData["zp_vypl"]).Equals("m")) { drowData["zp_vypl_display"] = "ve mzdě"; }
                            else
                            if (((string)drowData["zp_vypl"]).Equals("u")) { drowData["zp_vypl_display"] = "na účet"; }
                        }

                        if (!DBNull.Value.Equals(drowData["nakl_str"]))
                        {
                            drowData["nakl_str_display"] = CisStredisko.CelyNazev((string)drowData["nakl_str"]);
                        }
                    }
                    // Trip totals go on the last row only, and posl_radek = "A" marks it as that
                    // row.
                    dataTable.Rows[dataTable.Rows.Count - 1]["posl_radek"] = "A";

                    db_cmd = "select sum(nakl_tuz), sum(dph_tuz) from slc_nahrady where ev_cislo=@ev_cislo";
                    using (IDataReader dr = SqlPrikaz.ExecuteReader(db_cmd, ref prms))
                    {
                        if (dr.Read())
                        {
                            // dynamic lets each result, either a decimal or DBNull, be compared
                            // with DBNull and added as a decimal at run time without casts.
                            dynamic naklady, dph;
                            naklady = GetNullOrData.GetDbDecimal(dr, 0);
                            dph = GetNullOrData.GetDbDecimal(dr, 1);

                            dataTable.Rows[dataTable.Rows.Count - 1]["naklady"] = naklady;
                            dataTable.Rows[dataTable.Rows.Count - 1]["dph"] = dph;
                            // nakladysdph is the sum only when both sums exist; otherwise it takes
                            // naklady, which may itself be DBNull. For example, 1000 and 210 give
                            // 1210, while 1000 and null give 1000.
                            if ((!naklady.Equals(DBNull.Value)) && (!dph.Equals(DBNull.Value)))
                            {
                                dataTable.Rows[dataTable.Rows.Count - 1]["nakladysdph"] = naklady + dph;
                            }
                            else
                            {
                                dataTable.Rows[dataTable.Rows.Count - 1]["nakladysdph"] = naklady;
                            }
                        }
                        dr.Close();
                    }

                }
            }

            return dataTable;
        }

        /// <summary>
        /// Computes one settlement row per currency used in the trip's advances or allowances and
        /// does not read sluz_cesty_vyuct. zp_vypl is only copied by OpravSoucty onto the rows that
        /// carry totals.
        /// </summary>
        [System.ComponentModel.DataObjectMethod(System.ComponentModel.DataObjectMethodType.Select, false)]
        public static DataTableSlcVyuct Generuj(int ev_cislo, string predvolba_meny, string zp_vypl)
        {
            int i;
            decimal zaloha, vratka, naklady, naklady_zvy, rozdil;
            string mena, rada, koz, mena_zauc;
            Nullable<DateTime> kurz_dne;
            KurzMeny kurz1 = new KurzMeny();
            KurzMeny kurz2 = new KurzMeny();
            kurz_dne = null;

            DataTableSlcVyuct dataTable = new DataTableSlcVyuct();
            // Without the trip module, an empty table is returned and no query runs.
            if (!Zakaznik.HasModul(AppModul.SluzebniCesty))
            {
                return dataTable;
            }

            // Foreign amounts may be converted into this accounting currency, depending on
            // predvolba_meny.
            mena_zauc = Globals.KodMeny;

            List<string> seznam = new List<string>();
            ParametryPrikazu prms;
            prms =
                new ParametryPrikazu
                        {
                                new VelmeZo("ev_cislo",ev_cislo)
                        };
            // UNION already removes duplicates, and the list check keeps each code once as well;
            // the order of the codes is whatever the query returns.
            using (IDataReader dr = SqlPrikaz.ExecuteReader("Select distinct mena FROM slc_zalohy where ev_cislo=@ev_cislo UNION Select distinct nahrada_mena FROM slc_nahrady where ev_cislo=@ev_cislo", ref prms))
            {
                while (dr.Read())
                {
                    koz = dr.GetString(0);
                    if (!seznam.Contains(koz))
                    {
                        seznam.Add(koz);
                    }
                }
                dr.Close();
            }

            // With no advances and no allowances, one row in the accounting currency is still
            // produced, so the result always has at least one row.
            if (seznam.Count == 0)
            {
                seznam.Add(mena_zauc);
            }

            for (i = 0; i < seznam.Count; i++)
            {
                rada = "";
                mena = seznam[i];
                zaloha = 0;
                vratka = 0;
                naklady = 0;
                naklady_zvy = 0;

                // Each currency gets a fresh parameter set holding ev_cislo and mena.
                prms =
                    new ParametryPrikazu
                            {
                                    new VelmeZo("ev_cislo",ev_cislo),
                                    new VelmeZo("mena", mena)
                            };

                // Advances are summed from positive castka values and returns from negative ones.
                zaloha = SqlPrikaz.ExecuteScalar<decimal>("select sum(castka) from slc_zalohy where ev_cislo=@ev_cislo and mena=@mena and castka>0", 0, ref prms);
                vratka = SqlPrikaz.ExecuteScalar<decimal>("select sum(castka) from slc_zalohy where ev_cislo=@ev_cislo and mena=@mena and castka<0", 0, ref prms);
                string sql_cmd;
                sql_cmd = "select sum(nahrada),sum(nahrada_zvys ) from slc_nahrady where ev_cislo=@ev_cislo and nahrada_mena=@mena";
                using (IDataReader dr = SqlPrikaz.ExecuteReader(sql_cmd, ref prms))
                {
                    if (dr.Read())
                    {
                        naklady = GetNullOrData.GetDecimal(dr, 0, 0);
                        naklady_zvy = GetNullOrData.GetDecimal(dr, 1, 0);
                    }
                    dr.Close();
                }

                // The return sum is negated so that vratka is a positive amount.
                vratka = -1 * vratka;

                if (zaloha > 0)
                {
                    // When advances exist, any positive advance without a payout date, other than
                    // one with vypl_jak 'V', sets a warning in the row's error column.
                    if (SqlPrikaz.ExecuteScalar<int>("select count(*) from slc_zalohy where ev_cislo=@ev_cislo and castka>0 and vypl_dne is null and mena=@mena and (vypl_jak is null or vypl_jak<>'V')", 0, ref prms) > 0)
                    {
                        rada = "U zálohy není vyplněno datum vyplacení! Pokud záloha nebyla vyplacena smažte ji.";
                    }
                }

                DataRow drowData = dataTable.NewRow();
                drowData["ev_cislo"] = ev_cislo;
                // radek is a placeholder; OpravSoucty renumbers the rows from 1 in table order.
                drowData["radek"] = 0;
                drowData["mena_z"] = mena;
                drowData["zal_castka"] = zaloha;
                drowData["zal_vraceno"] = vratka;
                drowData["nahrady"] = naklady;                                                        // 1
                drowData["nahrady_zvys"] = naklady_zvy;
                // rozdil is what the employee is owed (positive) or owes (negative), matching the
                // vyuct_castka caption; for example, allowances of 1500, advances of 1000 and
                // returns of 200 give 1500 - 1000 + 200 = 700.
                rozdil = naklady - zaloha + vratka;
                drowData["rozdil"] = rozdil;
                // 2
                drowData["mena_na"] = mena;
                // Only foreign-currency rows may be converted: always with predvolba_meny "tuz",
                // and with "aut" only when rozdil is positive. Otherwise mena_na stays the row's
                // own currency and rozdil_prepoc equals rozdil.
                if (!mena.Equals(mena_zauc))
                {
                    if (predvolba_meny == "tuz" ||
                        (predvolba_meny == "aut" && rozdil > 0))
                    {
                        // The rate date is looked up once and shared by all currencies of the
                        // trip.
                        if (kurz_dne == null)
                        {
                            kurz_dne = SlcFunkce.of_kurz_ke_dni(ev_cislo);
                        }

                        drowData["mena_na"] = mena_zauc;
                        // Both rate objects are emptied before the rozdil conversion so they
                        // reflect only this currency; MenaPrevod fills them through ref.
                        kurz1.Empty();
                        kurz2.Empty();
                        // Converted amounts are rounded to 5 decimals here, and the final rounding
                        // happens in OpravSoucty.
                        rozdil = TCastka.Round(TCastka.MenaPrevod(rozdil, mena, mena_zauc, (DateTime)kurz_dne, ref kurz1, ref kurz2), 5);

                        // Only kurz1 is written to the row, with rate type "c"; kurz2 is used only
                        // for its error text.
                        if (!kurz1.IsEmpty())
                        {
                            drowData["kurz_typ"] = "c"; // 5
                            drowData["kurz_dne"] = kurz1.id_datum; // 5
                            drowData["kurz1"] = kurz1.ToString(); // 6
                        }

                        // A rate error replaces any unpaid-advance warning in rada, and a kurz2
                        // error takes precedence over a kurz1 error.
                        if (kurz1.is_error.Length > 0)
                        {
                            rada = kurz1.is_error;
                        }
                        if (kurz2.is_error.Length > 0)
                        {
                            rada = kurz2.is_error;
                        }
                        // naklady_zvy is converted with the same date and rate objects, so
                        // nahrady_zvys_prep is in the same currency as rozdil_prepoc.
                        naklady_zvy = TCastka.Round(TCastka.MenaPrevod(naklady_zvy, mena, mena_zauc, (DateTime)kurz_dne, ref kurz1, ref kurz2), 5);
                    }
                }
                drowData["rozdil_prepoc"] = rozdil;                                                // 3
                drowData["nahrady_zvys_prep"] = naklady_zvy;                                               // 3
                drowData["error"] = rada;                                                          // 4
                dataTable.Rows.Add(drowData);
            }

            OpravSoucty(dataTable, zp_vypl);

            return dataTable;
        }

        /// <summary>
        /// Walks the rows in order, adding rozdil_prepoc and nahrady_zvys_prep to running totals. A
        /// run ends where the next row's mena_na differs or the table ends. That row receives the
        /// rounded totals in vyuct_castka and vyuct_zvys and the totals restart, while the earlier
        /// rows of the run get DBNull. Runs are formed only by adjacent rows, so two rows with the
        /// same mena_na separated by another currency are settled separately.
        /// </summary>
        private static void OpravSoucty(DataTable table, string zp_vypl)
        {
            int i, j, k;
            bool bolo;
            Nullable<decimal> prepocet, rozdil, naklady, naklady_zvy;
            string koz, koz2, zaok, koz3;
            decimal zero = 0;

            string[] pole;
            rozdil = new Nullable<decimal>(zero);
            naklady_zvy = new Nullable<decimal>(zero);
            // slc_zaok_vyuct is a comma-separated list of rounding rules. Each rule is a
            // three-letter currency code or a leading "*", then '=', one digit of precision and a
            // mode code.
            zaok = Parametr_cti.Get("slc_zaok_vyuct");
            for (k = 0; k < table.Rows.Count; k++)
            {
                table.Rows[k]["radek"] = k + 1;
                koz = (string)table.Rows[k]["mena_na"];
                if (k + 1 < table.Rows.Count)
                {
                    koz2 = (string)table.Rows[k + 1]["mena_na"];
                }
                else
                {
                    // An empty code never equals a currency, so the last row always ends a run.
                    koz2 = "";
                }

                // Generuj sets both columns on every row it creates, so these casts hold for the
                // tables it passes in.
                prepocet = (decimal?)table.Rows[k]["rozdil_prepoc"];
                rozdil = new Nullable<decimal>((decimal)rozdil + (decimal)prepocet);
                naklady = (decimal?)table.Rows[k]["nahrady_zvys_prep"];
                naklady_zvy = new Nullable<decimal>((decimal)naklady_zvy + (decimal)naklady);
                if (koz != koz2)
                {
                    bolo = false;

                    if (zaok.Length > 0)
                    {
                        pole = zaok.Split(',');
                        for (j = 0; j < pole.Length; j++)
                        {
                            // An entry shorter than four characters, or one with an unknown mode
                            // code, throws and stops the whole settlement.
                            if (pole[j].Length < 4)
                            {
                                throw (new Exception("Chybně nastaven rozšiřující parametr slc_zaok_vyuct! " + zaok));
                            }

                            // The first entry that matches the currency or starts with "*" wins,
                            // and later entries are not checked. For example, in "EUR=2ns" the '='
                            // is at index 3, index 4 gives i = 2, and the remaining "ns" selects
                            // TCastka.NahoruSym with 2 places.
                            if (pole[j].Substring(0, 3) == koz || (pole[j].Substring(0, 1) == "*"))
                            {
                                int pom = pole[j].IndexOf('=');
                                // If the character after '=' is not a digit, TryParse sets i to 0.
                                int.TryParse(pole[j].Substring(pom + 1, 1), out i);
                                koz3 = pole[j].Substring(pom + 2);
                                // Modes ns, nm, ds and dm map to TCastka.NahoruSym, Nahoru,
                                // DoluSym and Dolu, and m maps to TCastka.Round; each is applied
                                // to both totals.
                                if (koz3 == "ns")
                                {
                                    rozdil = TCastka.NahoruSym((decimal)rozdil, i);
                                    naklady_zvy = TCastka.NahoruSym((decimal)naklady_zvy, i);
                                    bolo = true;
                                    break;
                                }
                                else
                                if (koz3 == "nm")
                                {
                                    rozdil = TCastka.Nahoru((decimal)rozdil, i);
                                    naklady_zvy = TCastka.Nahoru((decimal)naklady_zvy, i);
                                    bolo = true;
                                    break;
                                }
                                else
                                if (koz3 == "ds")
                                {
                                    rozdil = TCastka.DoluSym((decimal)rozdil, i);
                                    naklady_zvy = TCastka.DoluSym((decimal)naklady_zvy, i);
                                    bolo = true;
                                    break;
                                }
                                else
                                if (koz3 == "dm")
                                {
                                    rozdil = TCastka.Dolu((decimal)rozdil, i);
                                    naklady_zvy = TCastka.Dolu((decimal)naklady_zvy, i);
                                    bolo = true;
                                    break;
                                }
                                else
                                if (koz3 == "m")
                                {
                                    rozdil = TCastka.Round((decimal)rozdil, i);
                                    naklady_zvy = TCastka.Round((decimal)naklady_zvy, i);
                                    bolo = true;
                                    break;
                                }
                                else
                                {
                                    throw (new Exception("Chybně nastaven rozšiřující parametr slc_zaok_vyuct! " + zaok));
                                }
                            }
                        }
                    }

                    // Without a matching rule, customers for which Zakaznik.IsSR is true use
                    // TCastka.Nahoru, CZK uses TCastka.NahoruSym with its default places, and any
                    // other currency uses NahoruSym to 2 places.
                    if (!bolo)
                    {
                        if (Zakaznik.IsSR())
                        {
                            rozdil = TCastka.Nahoru((decimal)rozdil);
                            naklady_zvy = TCastka.Nahoru((decimal)naklady_zvy);
                        }
                        else
                        if (koz == "CZK")
                        {
                            rozdil = TCastka.NahoruSym((decimal)rozdil);
                            naklady_zvy = TCastka.NahoruSym((decimal)naklady_zvy);
                        }
                        else
                        {
                            i = 2;
                            rozdil = TCastka.NahoruSym((decimal)rozdil, i);
                            naklady_zvy = TCastka.NahoruSym((decimal)naklady_zvy, i);
                        }
                    }

                    // Truncating to 2 places after rounding keeps at most two decimals in the
                    // written amounts, whatever precision the rule used.
                    rozdil = TCastka.Truncate((decimal)rozdil, 2);
                    naklady_zvy = TCastka.Truncate((decimal)naklady_zvy, 2);
                    table.Rows[k]["vyuct_castka"] = rozdil;
                    // The totals are reset only after they have been written, so the next run
                    // starts from zero.
                    zero = 0;
                    rozdil = new Nullable<decimal>(zero);
                    table.Rows[k]["vyuct_zvys"] = naklady_zvy;
                    zero = 0;
                    naklady_zvy = new Nullable<decimal>(zero);
                    // Only run-closing rows are stamped as made by the system and given the
                    // payment method.
                    table.Rows[k]["vyuct_provedl"] = "SYSTÉM";
                    table.Rows[k]["zp_vypl"] = zp_vypl;
                }
                else
                {
                    // Rows inside a run carry no payable amount; their share is included in the
                    // run's last row.
                    table.Rows[k]["vyuct_castka"] = DBNull.Value;
                    table.Rows[k]["vyuct_zvys"] = DBNull.Value;
                }
            }
        }

        /// <summary>
        /// Removes every stored settlement row of the trip; without the trip module nothing is
        /// deleted.
        /// </summary>
        [System.ComponentModel.DataObjectMethod(System.ComponentModel.DataObjectMethodType.Delete, false)]
        public static void DeleteAll(int ev_cislo)
        {
            string db_cmd;
            if (Zakaznik.HasModul(AppModul.SluzebniCesty))
            {
                db_cmd = SqlPrikaz.AddInParametr("DELETE FROM sluz_cesty_vyuct WHERE ev_cislo = @ev_cislo ", "ev_cislo", System.Data.DbType.Int32, ev_cislo);
                SqlPrikaz.ExecuteNonQuery(db_cmd, true);
            }
        }
    }

    /// <summary>
    /// Column set shared by reading and generation. Besides the stored fields, it holds
    /// display-only columns (the *_display texts, vyuct_schval and vyuct_souhl), the last-row
    /// marker and totals (posl_radek, naklady, dph and nakladysdph), and the generation warning in
    /// error.
    /// </summary>
    [Serializable()]
    [System.ComponentModel.DesignerCategory("Code")]
    public class DataTableSlcVyuct : System.Data.DataTable
    {
        public DataTableSlcVyuct()
        {
            Columns.Add("ev_cislo", typeof(System.Int32)).Caption = "ev_cislo";
            Columns.Add("radek", typeof(System.Int32)).Caption = "radek";
            Columns.Add("mena_z", typeof(System.String)).Caption = "Měna";
            Columns.Add("zal_castka", typeof(System.Decimal)).Caption = "Záloha";
            Columns.Add("zal_vraceno", typeof(System.Decimal)).Caption = "Vratka";
            Columns.Add("nahrady", typeof(System.Decimal)).Caption = "Náhrady";
            Columns.Add("nahrady_zvys", typeof(System.Decimal)).Caption = "Nadlimit";
            Columns.Add("nahrady_zvys_prep", typeof(System.Decimal)).Caption = "nahrady_zvys_prep";
            Columns.Add("rozdil", typeof(System.Decimal)).Caption = "Rozdíl";
            Columns.Add("rozdil_prepoc", typeof(System.Decimal)).Caption = "rozdil_prepoc";
            Columns.Add("mena_na", typeof(System.String)).Caption = "Přepočet na";
            Columns.Add("kurz_typ", typeof(System.String)).Caption = "Kurz";
            Columns.Add("kurz_typ_display", typeof(System.String)).Caption = "Kurz";
            Columns.Add("kurz_dne", typeof(System.DateTime)).Caption = "ze dne";
            Columns.Add("kurz1", typeof(System.String)).Caption = "kurz1";
            Columns.Add("kurz2", typeof(System.String)).Caption = "kurz2";
            Columns.Add("vyuct_castka", typeof(System.Decimal)).Caption = "K výplatě (+) / k inkasu (-)";
            Columns.Add("vyuct_zvys", typeof(System.Decimal)).Caption = "vyuct_zvys";
            Columns.Add("zp_vypl", typeof(System.String)).Caption = "Způsob  proplacení";
            Columns.Add("zp_vypl_display", typeof(System.String)).Caption = "Způsob  proplacení";
            Columns.Add("hp_dne", typeof(System.DateTime)).Caption = "HP dne";
            Columns.Add("os_cislo", typeof(System.Decimal)).Caption = "os_cislo";
            Columns.Add("vyuct_dne", typeof(System.DateTime)).Caption = "vyuct_dne";
            Columns.Add("vyuct_obdobi", typeof(System.DateTime)).Caption = "vyuct_obdobi";
            Columns.Add("vyuct_provedl", typeof(System.String)).Caption = "vyuct_provedl";
            Columns.Add("vyuct_prov_osc", typeof(System.Decimal)).Caption = "vyuct_prov_osc";
            Columns.Add("nakl_str", typeof(System.String)).Caption = "nakl_str";
            Columns.Add("nakl_str_display", typeof(System.String)).Caption = "název nakl_str";
            Columns.Add("naklady", typeof(System.Decimal)).Caption = "Náklady";
            Columns.Add("dph", typeof(System.Decimal)).Caption = "DPH";
            Columns.Add("nakladysdph", typeof(System.Decimal)).Caption = "Náklady s DPH";
            Columns.Add("zadovyuct_dne", typeof(System.DateTime)).Caption = "zadovyuct_dne";
            Columns.Add("vyuct_schval_osc", typeof(System.Decimal)).Caption = "vyuct_schval_osc";
            Columns.Add("vyuct_schval_dne", typeof(System.DateTime)).Caption = "vyuct_schval_dne";
            Columns.Add("vyuct_schval", typeof(System.String)).Caption = "vyuct_schval";
            Columns.Add("vyuct_souhl_dne", typeof(System.DateTime)).Caption = "vyuct_souhl_dne";
            Columns.Add("vyuct_souhl", typeof(System.String)).Caption = "vyuct_souhl";
            Columns.Add("posl_radek", typeof(System.String)).Caption = "posl.řádek";
            Columns.Add("error", typeof(System.String)).Caption = "Chyba";
        }

        /// <summary>
        /// Deserialization constructor: DataTable restores its columns and rows through the base
        /// constructor, so none are added here.
        /// </summary>
        protected DataTableSlcVyuct(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context)
            : base(info, context)
        {
        }
    }
}
