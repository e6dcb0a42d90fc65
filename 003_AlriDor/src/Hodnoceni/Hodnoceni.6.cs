/*
 * Groups the evaluation-related database work of a partial class. It creates a workflow request
 * for an action once every visible evaluation is filled in. It links and unlinks workflow ids in
 * hz_h2wf, keeps pozadav_funk rows in step with an evaluation's target, deletes education rows,
 * and builds lookup tables for dropdowns. ZalozPozadavekProAkci drives one chain: load headers
 * through PrenosMzdy, filter by row rights, check completion, look for an existing workflow,
 * transfer data, insert the request, then write its id back through UpdateIdWorkflowInHZ_H2WF. Two
 * lookup builders keep their last table in instance fields and reuse it while its TableName
 * matches the key, which includes the current user's number.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using AlriDor.Data;
using System.Data;
using AlriDor.Security;
using AlriDor.Extensions;

namespace AlriDor.Hodnoceni
{
    public partial class Hodnoceni
    {
        /// <summary>
        /// Založí požadavek pro akci, pokud jsou všechna hodnocení vyplněna a pokud ještě není založen požadavek.
        /// Vrací True, pokud byl požadavek založen.
        /// </summary>
        /// <param name="id_akce"></param>
        /// <returns></returns>
        public static bool ZalozPozadavekProAkci(int id_akce, ref string errorText)
        {
            // result becomes true only after the request insert runs; every failure branch sets
            // errorText and leaves result false.
            Boolean result = false;
            // When ZobrazujeSeH2M is false nothing runs, false is returned and errorText is left
            // unchanged.
            if (ZobrazujeSeH2M)
            {
                // QUERY_PARAM_ZDROJ stays null for every customer except the one checked below, so
                // for them the method returns false without setting errorText.
                string QUERY_PARAM_ZDROJ = null;
                // The -1 is never read: CFG_OBLAST_NACIS.Value is used only inside the branch
                // where it has already been set to 2.
                short? CFG_OBLAST_NACIS = -1;

                DateTime dt_podklad = Globals.AktObdobi;
                // The issuer number is used twice: to look up an existing workflow and to select
                // the evaluations in which this person is the evaluator.
                decimal os_cislo_vydavatel = Pozadavky.PozadavekZpracovaniAbstract.VydavatelProNovyPoz();

                if (Zakaznik.IsCurrent("DORRERIO"))
                {
                    QUERY_PARAM_ZDROJ = "cile";
                    CFG_OBLAST_NACIS = 2;
                }

                if (!string.IsNullOrEmpty(QUERY_PARAM_ZDROJ))
                {
                    PrenosMzdy PM = new PrenosMzdy();
                    int pocetPrevedenych;

                    // InitBuffers is called before TabulkaHlavicekHodnoceni is read, and that
                    // header table is taken from the same PM instance.
                    PM.InitBuffers(id_akce, 0, dt_podklad);

                    var hodnoceniList = PM.TabulkaHlavicekHodnoceni.AsEnumerable().ToList();

                    // Keeps only headers the current user may see through row rights; a null
                    // os_cislo or cislo_pom is passed to the rights check as -1.
                    List<DataRow> lstHodnoceni = hodnoceniList.FindAll(
                        r => Globals.RadkovePrava.OsCislo(r["os_cislo"].GetDecimal() ?? -1, r["cislo_pom"].GetInt16() ?? -1)
                        );

                    // Collects visible evaluations that fail KontrolaVyplneniHodnoceni for the
                    // configured area. A fresh area list is built for each row because it is
                    // passed by ref, and a null id is checked as 0.
                    List<DataRow> lstHodnoceniToCheck = lstHodnoceni.FindAll(
                        delegate (DataRow h)
                        {
                            string errorTextNVyplneno = "";
                            List<short> oblastiPozadavku = new List<short> { CFG_OBLAST_NACIS.Value };
                            return !KontrolaVyplneniHodnoceni(h["id"].GetInt32().GetValueOrDefault(), 2, ref oblastiPozadavku, ref errorTextNVyplneno);
                        }
                        );

                    // A request is considered only when no visible evaluation failed the check;
                    // otherwise the else branch reports which personal numbers are incomplete.
                    if (lstHodnoceniToCheck.Count == 0)
                    {
                        // Finding an existing positive workflow id for this action and issuer
                        // stops a second request from being created.
                        var id_workflow = GetIdWorkwlowFromHZ_H2WF(id_akce, os_cislo_vydavatel);

                        if (!id_workflow.HasValue)
                        {
                            // Only rows whose evaluator equals the issuer are transferred; a null
                            // hodnotil never matches.
                            List<DataRow> lstHodnoceniWorkflow = lstHodnoceni.FindAll(h => h["hodnotil"].GetDecimal() == os_cislo_vydavatel);

                            if (lstHodnoceniWorkflow.AsEnumerable().Count() > 0)
                            {
                                // pocetPrevedenych sums the counts returned by PrenosAll across
                                // all selected evaluations, and the request is created only if the
                                // total is above zero.
                                pocetPrevedenych = 0;
                                lstHodnoceniWorkflow.ForEach(delegate (DataRow h)
                                {
                                    var id_hodnoceniToUploadToMzdy = h["id"].GetInt32();
                                    if (id_hodnoceniToUploadToMzdy.HasValue)
                                    {
                                        // The customer's group code is passed when it is set;
                                        // otherwise the customer code itself is passed.
                                        pocetPrevedenych += PM.PrenosAll(0, id_hodnoceniToUploadToMzdy.Value, QUERY_PARAM_ZDROJ, string.IsNullOrEmpty(Zakaznik.GetGroup()) ? Zakaznik.GetCustomer() : Zakaznik.GetGroup(), dt_podklad);
                                    }
                                });

                                if (pocetPrevedenych > 0)
                                {
                                    int id_poz = -1;
                                    Pozadavky.Pozadavekodmenysl1 PZ = new Pozadavky.Pozadavekodmenysl1();
                                    // id_poz starts at -1 and is read back from Insert through
                                    // ref. result is set to true either way, but evaluations are
                                    // linked only when id_poz changed.
                                    PZ.Insert(ref id_poz, null, "");
                                    result = true;

                                    if (id_poz != -1)
                                    {
                                        // Writing the new request id into each transferred
                                        // evaluation's hz_h2wf row is what
                                        // GetIdWorkwlowFromHZ_H2WF later finds to refuse a
                                        // duplicate request.
                                        lstHodnoceniWorkflow.ForEach(delegate (DataRow h)
                                        {
                                            var id_hodnoceniToUploadToMzdy = h["id"].GetInt32();
                                            if (id_hodnoceniToUploadToMzdy.HasValue)
                                            {
                                                UpdateIdWorkflowInHZ_H2WF(id_hodnoceniToUploadToMzdy.Value, id_poz);
                                            }
                                        });
                                    }
                                }
                                else
                                {
                                    // Reached when the issuer evaluates at least one row but
                                    // PrenosAll reported nothing transferred.
                                    errorText = Obecne.ReadGlobalResource.ZmenaTextu("[%Nebyla nalezena žádná vhodná data pro přenost do mezd. Hodnocení pro přenost musí být zamčeno a dosud nevyplaceno.%]");
                                }
                            }
                            else
                            {
                                errorText = Obecne.ReadGlobalResource.ZmenaTextu("[%V žádném hodnocení ve vybrané akci nefigurujete jako hodnotitel. Proto nebyl založen žádný nový požadavek pro tuto akci.%]");
                            }
                        }
                        else
                        {
                            errorText = Obecne.ReadGlobalResource.ZmenaTextu("[%Pro tuto akci již byl zadán požadavek, kde figurujete jako žadatel. Další nebude založen.%] [%Id požadavku%]: " + id_workflow.Value.ToString());
                        }
                    }
                    else
                    {

                        // Lists each distinct personal number of the incomplete evaluations in
                        // ascending order. For example, rows with numbers 12, 5 and 12 produce "5,
                        // 12".
                        string vsichni_nevyplnili = string.Join(", ", lstHodnoceniToCheck.AsEnumerable().Select(n => n["os_cislo"].GetDecimal()).Distinct().OrderBy(d => d).ToList());

                        errorText = Obecne.ReadGlobalResource.ZmenaTextu("[%Některá hodnocení nejsou vyplněna. Požadavek není možné založit, dokud nebudou všechna hodnocení vyplněna.%] [%Osobní čísla%]: " + vsichni_nevyplnili);
                    }
                }
            }
            return result;
        }

        public static int? GetIdWorkwlowFromHZ_H2WF(int id_akce, decimal resitel)
        {
            // The anonymous object only gives ToList the shape of the result row; its own null
            // value is never returned.
            var id_workflow = new { id_workflow = (int?)null };

            var param = new ParametryPrikazu
            {
                new VelmeZo("id_ha", DbType.Int32, id_akce),
                new VelmeZo("os_cislo_resitele", DbType.Decimal, resitel)                
            };

            // Only non-null, positive ids count. With no matching row the method returns null, and
            // with several distinct ids it returns whichever row comes first, since there is no
            // ORDER BY.
            return SqlPrikaz.ExecuteCommand("SELECT DISTINCT id_workflow FROM hz_h2wf WHERE id_ha = @id_ha AND os_cislo_resitele = @os_cislo_resitele AND id_workflow IS NOT NULL AND id_workflow > 0"
                    , ref param).ToList(id_workflow).FirstOrDefault()?.id_workflow;
        }

        /// <summary>
        /// Sets the workflow id on the single hz_h2wf row keyed by idh and returns whatever
        /// ExecuteNonQuery returns.
        /// </summary>
        public static int UpdateIdWorkflowInHZ_H2WF(int id_hla, int id_workflow)
        {
            var param = new ParametryPrikazu
            {
                new VelmeZo("idh", DbType.Int32, id_hla),                
                new VelmeZo("id_workflow", DbType.Int32, id_workflow)
            };

            string dbg_query = "UPDATE hz_h2wf SET id_workflow = @id_workflow WHERE idh = @idh";

            return SqlPrikaz.ExecuteNonQuery(dbg_query, ref param, true);
        }

        /// <summary>
        /// Clears the link on every hz_h2wf row carrying this workflow id, after which
        /// ZalozPozadavekProAkci no longer finds it and can create a new request for the same
        /// action and issuer.
        /// </summary>
        public static int DeleteIdWorkflowInHZ_H2WF(long id_workflow)
        {
            var param = new ParametryPrikazu
            {             
                new VelmeZo("id_workflow", DbType.Int64, id_workflow)
            };

            string dbg_query = "UPDATE hz_h2wf SET id_workflow = null WHERE id_workflow = @id_workflow";

            return SqlPrikaz.ExecuteNonQuery(dbg_query, ref param, true);
        }

        public static void SynchroPozadavky(int id, int idp, decimal os_cislo, string cil, DateTime? termin, short? schvaleno, string poznamka)
        {
            // Deleting first means that an unapproved rejection or an emptied target removes the
            // earlier row for this id instead of leaving it behind. Repeated calls with the same
            // data therefore leave exactly one row.
            deletePozadavek(id);
            // The validity dates are computed before the condition, so the lookup runs even when
            // nothing is inserted afterwards.
            getPlatnotPristiAkce(idp, out DateTime? dat_od, out DateTime? dat_od_nasl_akce);

            //pridame pozadavek pokud je schválen i cil vyplneny
            if ((!string.IsNullOrEmpty(cil)) && (schvaleno == 1))
            {
                // A row is written only when the target is non-empty and schvaleno equals 1; any
                // other value, including null, leaves the id with no row.
                insertPozadavek(cil, os_cislo, dat_od, dat_od_nasl_akce, termin, id, poznamka);
            }

        }
        private static int deletePozadavek(int id)
        {
            // Removes only rows of druh 9 linked through id_ext_vazby, the same druh that
            // insertPozadavek writes, so rows of other kinds with the same link stay.
            return SqlPrikaz.ExecuteNonQuery(
                "DELETE FROM pozadav_funk" +
                " WHERE ( id_ext_vazby = " + id.ToString() + " ) AND ( druh = 9 )",
                true);
        }

        private static int insertPozadavek(string c_skol, decimal os_cislo, DateTime? datum_od, DateTime? datum_do, DateTime? termin, int id_ext_vazby, string upresneni)
        {
            // A null or empty c_skol inserts nothing and returns 0.
            if (!string.IsNullOrEmpty(c_skol))
            {
                // Keeps at most the first 250 characters, so a 300-character note is stored as its
                // first 250; null stays null.
                upresneni = upresneni != null && upresneni.Length > 250 ? upresneni.Substring(0, 250) : upresneni;
                // druh is fixed to 9 and new_ref to 1, and each value is rendered into the
                // statement text through SqlPrikaz.ValueToString.
                return SqlPrikaz.ExecuteNonQuery(
                    "INSERT INTO pozadav_funk (" +
                    " c_skol" +
                    " ,os_cislo" +
                    " ,druh" +
                    " ,termin" +
                    " ,id_ext_vazby" +
                    ", datum_od" +
                    ", datum_do" +
                    ", new_ref" +
                    ", upresneni )" +
                    " VALUES( " +
                    SqlPrikaz.ValueToString(c_skol) +
                    ", " + SqlPrikaz.ValueToString(os_cislo) +
                    ", 9" +
                    ", " + SqlPrikaz.ValueToString(termin) +
                    ", " + SqlPrikaz.ValueToString(id_ext_vazby) +
                    ", " + SqlPrikaz.ValueToString(datum_od) +
                    ", " + SqlPrikaz.ValueToString(datum_do) +
                    ", 1" +
                    ", " + SqlPrikaz.ValueToString(upresneni) +
                    ")",
                    true);
            }
            return 0;
        }

        private static void getPlatnotPristiAkce(int idp, out DateTime? dat_od, out DateTime? dat_do)
        {
                  //pro zjisteni platnosti vzdelavani
            DataTable dt_period = SqlPrikaz.ExecuteCommand("SELECT p.obdobi_do, c.perioda" +
                    " FROM hz_hod_hla h        INNER JOIN hz_akce_plan p ON p.id = h.id_ha" +
                    " INNER JOIN hz_cis_akce c ON c.id = p.id_typ_akce" +
                    " WHERE h.id = " + SqlPrikaz.ValueToString(idp), true);
            // Defaults are today for dat_od and null for dat_do. They are kept when the evaluation
            // has no row or when either column is null.
            int? perioda = null;
            dat_do = null;
            dat_od = DateTime.Now.Date;
            if (dt_period.Rows.Count > 0)
            {
                perioda = dt_period.Rows[0]["perioda"].GetInt32();
                dat_do = dt_period.Rows[0]["obdobi_do"].GetDateTime();
            }
            if (perioda.HasValue && dat_do.HasValue)
            {
                // Validity starts the day after obdobi_do. For example, with obdobi_do on the last
                // day of month M and perioda 12, dat_od is the first of M+1, adding 12 months
                // gives the first of M+13, and subtracting one day gives the last day of M+12.
                dat_od = dat_do.Value.AddDays(1);
                if (perioda > 0)
                {
                    dat_do = dat_od.Value.AddMonths(perioda.Value).AddDays(-1);
                }
                else
                {
                    // A period of zero or less leaves the validity open-ended.
                    dat_do = null;
                }
            }
        }

        [System.ComponentModel.DataObjectMethod(System.ComponentModel.DataObjectMethodType.Delete)]
        public void Delete_Vzdelavani(int original_id, int original_idp,
            string original_cil, string original_poznamka, int original_id_blobu)
        {
            string error;
            // Calls the overload below and discards its error text, so a caller of this form
            // cannot see that a locked action blocked the deletion.
            Delete_Vzdelavani(original_id, original_idp, original_cil, original_poznamka, original_id_blobu, out error);
        }

        [System.ComponentModel.DataObjectMethod(System.ComponentModel.DataObjectMethodType.Delete)]
        public void Delete_Vzdelavani(int original_id, int original_idp,
        string original_cil, string original_poznamka, int original_id_blobu, out string error)
        {
            error = "";

            // Both texts go through InputChecker.Text, but neither value is used further in this
            // method.
            original_cil = InputChecker.Text(original_cil, "original Cíl");
            original_poznamka = InputChecker.Text(original_poznamka, "original Poznámka");

            // A blob id of 0 means no blob and is passed on as null.
            int? h_id_blobu = (original_id_blobu == 0) ? null : (int?)original_id_blobu;

            ParamsH h = new ParamsH();

            // When the action is locked nothing is saved or deleted; the method only appends the
            // localized message to error.
            if (!VzdelavaniAkceZamknuto(original_idp, "hz_hod_hla"))
            {
                AlriDor.Data.SqlPrikaz.SaveTextToInfoBlob(ref h_id_blobu, Globals.OsCislo, Globals.OsCisloPomer.CisloPom,
                    50, null, null, null, true, null, null, null, true);

                //smazání potomka
                AlriDor.Data.SqlPrikaz.ExecuteNonQuery(
                    "DELETE FROM hz_hod_roz WHERE id = " + SqlPrikaz.ValueToString(original_id),
                    true);

                // Linked pozadav_funk rows are removed only when the parameter rozv_do_vzdelavani
                // reads "0"; with any other value they remain after the child row is deleted.
                if (h["rozv_do_vzdelavani", (int?)null] == "0") // mazání požadavků k pozadavky
                {
                    deletePozadavek(original_id);
                }
            }
            else
            {
                error = error + Obecne.ReadGlobalResource.ZmenaTextu("[%Vzdělávací akce je zamknuta, nelze ji editovat%]");
            }
        }

        [System.ComponentModel.DataObjectMethod(System.ComponentModel.DataObjectMethodType.Select)]
        public DataTable Cisl_Komp(int Id)
        {
            // Reads the competences referenced by the items of evaluation Id whose sta_edt is 2,
            // sorted by meaning.
            string cmdComp = @"SELECT k.cislo, k.vyznam
							FROM hz_hod_pol p,  kompetence k
							WHERE p.pozadavek = k.cislo AND p.idp = " + Id.ToString() + @"AND p.sta_edt = 2
							ORDER BY k.vyznam";

            DataTable dtComp = new DataTable();
            dtComp.Columns.Add("cislo", Type.GetType("System.String"));
            dtComp.Columns.Add("vyznam", Type.GetType("System.String"));

            ParamsH h = new ParamsH();

            // The leading row with a null cislo is added unless rozv_kompetence_v is "2", so in
            // that configuration no all-competences choice is offered.
            if (h["rozv_kompetence_v", (int?)null] != "2")
            {
                DataRow dwComp = dtComp.NewRow();
                dwComp["cislo"] = DBNull.Value;
                dwComp["vyznam"] = "---Všechny kompetence---";
                dtComp.Rows.Add(dwComp);
            }
            // The finally block closes and disposes the reader even when reading throws, and it
            // checks for null in case ExecuteReader itself failed.
            IDataReader drComp = null;
            try
            {
                drComp = AlriDor.Data.SqlPrikaz.ExecuteReader(cmdComp);
                while (drComp.Read())
                {
                    DataRow dw = dtComp.NewRow();
                    dw["cislo"] = GetNullOrData.GetString(drComp, "cislo", String.Empty);
                    dw["vyznam"] = GetNullOrData.GetString(drComp, "vyznam", String.Empty);
                    dtComp.Rows.Add(dw);
                }
            }
            finally
            {
                if (drComp != null)
                {
                    if (!drComp.IsClosed)
                    {
                        drComp.Close();
                    }
                    drComp.Dispose();
                }
            }
            return dtComp;
        }

        public DataTable Cis_typ_skol()
        {
            // Including the current user's number in the key means a table cached for another user
            // is rebuilt rather than reused. zalCiselTypSkol holds only the most recent table.
            string sCacheIndex = "typ_skol_cisl" + Globals.OsCisloAktUser.ToString();
            if (zalCiselTypSkol != null && zalCiselTypSkol.TableName == sCacheIndex)
            {
                return zalCiselTypSkol;
            }

            const string cmdTypSkol = @"SELECT u.cislo, u.vyznam FROM univ_cisel u WHERE u.id = 31 ORDER BY u.vyznam";

            DataTable dtTypSkol = new DataTable(sCacheIndex);
            dtTypSkol.Columns.Add("cislo", Type.GetType("System.String"));
            dtTypSkol.Columns.Add("vyznam", Type.GetType("System.String"));

            // The null "all" row is added before any data and the table is never re-sorted, so it
            // stays first.
            DataRow dw = dtTypSkol.NewRow();
            dw["cislo"] = DBNull.Value;
            dw["vyznam"] = "--- Všechny ---";
            dtTypSkol.Rows.Add(dw);

            IDataReader dr = null;
            try
            {
                dr = AlriDor.Data.SqlPrikaz.ExecuteReader(cmdTypSkol);
                while (dr.Read())
                {
                    dw = dtTypSkol.NewRow();

                    dw["cislo"] = GetNullOrData.GetString(dr, "cislo", String.Empty);
                    // Only the meaning goes through GetStringPreklad; the code is copied as read.
                    dw["vyznam"] = GetNullOrData.GetStringPreklad(dr, "vyznam", String.Empty);

                    dtTypSkol.Rows.Add(dw);
                }
            }
            finally
            {
                if (dr != null)
                {
                    if (!dr.IsClosed)
                    {
                        dr.Close();
                    }
                    dr.Dispose();
                }
            }
            zalCiselTypSkol = dtTypSkol;
            return dtTypSkol;
        }

        [System.ComponentModel.DataObjectMethod(System.ComponentModel.DataObjectMethodType.Select)]
        public DataTable Cisl_Sko(string Kompetence, string TypAkce)
        {
            // Both filters are passed through InputChecker.Text before they are used in the cache
            // key or the query.
            Kompetence = InputChecker.Text(Kompetence, "Kompetence");
            TypAkce = InputChecker.Text(TypAkce, "Typ Akce");

            //Cache
            string sCacheIndex = "sko_cisl" + (Kompetence ?? "NULL") + (TypAkce ?? "NULL") + Globals.OsCisloAktUser.ToString();
            // The key joins both filters, with null written as "NULL", and the user number. For
            // example, Kompetence "K1", TypAkce null and user 100 give "sko_cislK1NULL100". Only
            // the last table is kept, so alternating filters rebuild it each time.
            if (zalCislSko != null && zalCislSko.TableName == sCacheIndex)
            {
                return zalCislSko;
            }

            string cmdSko;
            ParametryPrikazu param = new ParametryPrikazu();

            // One customer code gets a query that also returns typ, keeps only codes starting with
            // A or S in any case, and orders by typ first. Every other customer gets the generic
            // query.
            if (Zakaznik.GetCustomer() == "DRAVALIO")
            {
                cmdSko = @"SELECT DISTINCT s.cislo, s.text_osve, s.typ FROM sko_cisl s LEFT OUTER JOIN kompetence_osvedc k
                    ON s.cislo = k.cis_osve WHERE ( UPPER(s.cislo) LIKE 'A%' OR UPPER(s.cislo) LIKE 'S%' )
                        AND ( s.nenabizet = 2 OR s.nenabizet IS NULL )
                        AND ( s.nabid_dopor_vzd = 1 OR s.nabid_dopor_vzd IS NULL )";

                // Each filter is appended as a bound parameter only when it is not null, so a null
                // filter matches all rows.
                if (Kompetence != null)
                {
                    cmdSko = cmdSko + " AND k.cislo = @kompetence";
                    param.Add(new VelmeZo("kompetence", DbType.String, Kompetence));
                }
                if (TypAkce != null)
                {
                    cmdSko = cmdSko + " AND s.typ = @typ_akce";
                    param.Add(new VelmeZo("typ_akce", DbType.String, TypAkce));
                }
                cmdSko = cmdSko + " ORDER BY s.typ, s.text_osve";

            }
            else
            {
                cmdSko = @"SELECT DISTINCT s.cislo, s.text_osve FROM sko_cisl s LEFT OUTER JOIN kompetence_osvedc k
                    ON s.cislo = k.cis_osve WHERE ( s.nenabizet = 2 OR s.nenabizet IS NULL )
                        AND ( s.nabid_dopor_vzd = 1 OR s.nabid_dopor_vzd IS NULL )";

                if (Kompetence != null)
                {
                    cmdSko = cmdSko + " AND k.cislo = @kompetence";
                    param.Add(new VelmeZo("kompetence", DbType.String, Kompetence));
                }
                if (TypAkce != null)
                {
                    cmdSko = cmdSko + " AND s.typ = @typ_akce";
                    param.Add(new VelmeZo("typ_akce", DbType.String, TypAkce));
                }
                cmdSko = cmdSko + " ORDER BY s.text_osve";
            }

            DataTable dtSko = new DataTable(sCacheIndex);
            dtSko.Columns.Add("cislo", Type.GetType("System.String"));
            dtSko.Columns.Add("text_osve", Type.GetType("System.String"));

            IDataReader drSko = null;
            try
            {
                drSko = AlriDor.Data.SqlPrikaz.ExecuteReader(cmdSko, param);
                while (drSko.Read())
                {
                    // každý řádek se dá do instance tabulky dtSko
                    DataRow dw = dtSko.NewRow();

                    string id = GetNullOrData.GetString(drSko, "cislo", String.Empty);

                    dw["cislo"] = id;
                    dw["text_osve"] = GetNullOrData.GetStringPreklad(drSko, "text_osve", String.Empty);

                    // The placeholder row is inserted just before the first data row, so an empty
                    // result produces an empty table without it.
                    if (dtSko.Rows.Count == 0)
                    {
                        //vložení řádku Všechny
                        DataRow dwVsechny = dtSko.NewRow();
                        dwVsechny["cislo"] = DBNull.Value;
                        dwVsechny["text_osve"] = Obecne.ReadGlobalResource.ZmenaTextu("--- [%vzd. aktivita nevybrána%] ---");
                        dtSko.Rows.Add(dwVsechny);
                    }

                    dtSko.Rows.Add(dw); // a zde se to přidá
                }
            }
            finally
            {
                if (drSko != null)
                {
                    if (!drSko.IsClosed)
                    {
                        drSko.Close();
                    }
                    drSko.Dispose();
                }
            }
            // Re-sorting by text_osve ascending reorders every row, including the placeholder, and
            // replaces the typ-first ordering from the customer-specific query. The table returned
            // is a new copy taken from the view.
            dtSko.DefaultView.Sort = "text_osve ASC";
            dtSko = dtSko.DefaultView.ToTable();
            zalCislSko = dtSko;

            return dtSko;
        }

        public static short GetHodnotaStupneKompetenci(int id_stupne_komp)
        {
            // Returns the step order of the competence step, passing 0 as the second argument to
            // ExecuteScalarInt16.
            return SqlPrikaz.ExecuteScalarInt16("SELECT poradi_stupne FROM kompeten_stupne WHERE id_stupne_komp = " + id_stupne_komp.ToString(), 0);
        }

        public static string GetPopisStupneKompetenci(int id_stupne_komp)
        {
            // The localized description is trimmed before it is returned.
            return SqlPrikaz.ExecuteScalarStringPreklad("SELECT popis_stupne FROM kompeten_stupne WHERE id_stupne_komp = " + id_stupne_komp.ToString(), "").Trim();
        }

        public static short? GetHodnotaCileStupne(int? id_stupne_cile)
        {
            // A null id returns null without running a query.
            if (!id_stupne_cile.HasValue)
            {
                return null;
            }
            return SqlPrikaz.ExecuteScalarInt16("SELECT poradi_stupne FROM cile_stupne WHERE id_stupne_cile = " + id_stupne_cile.ToString());
        }

        public static string GetPopisStupneCilu(int? id_stupne_cile)
        {
            // A null id returns an empty string without running a query.
            if (!id_stupne_cile.HasValue)
            {
                return string.Empty;
            }
            return SqlPrikaz.ExecuteScalarString("SELECT popis_stupne FROM cile_stupne WHERE id_stupne_cile = " + id_stupne_cile.ToString(), true);
        }

        public bool GetZaznamKompetenStupne(int id_stupne_komp, ref short poradi_stupne, ref string popis_stupne)
        {
            bool result = false;
            // Both outputs are reset before the query, so callers get 0 and an empty string when
            // no row is found.
            poradi_stupne = 0;
            popis_stupne = String.Empty;

            const string cmdStr = @"SELECT poradi_stupne, popis_stupne FROM kompeten_stupne WHERE id_stupne_komp = @0";
            // The id is written into the text in place of @0 rather than bound as a parameter.
            string cmdC = cmdStr.Replace("@0", id_stupne_komp.ToString());

            IDataReader drData = null;

            try
            {
                drData = AlriDor.Data.SqlPrikaz.ExecuteReader(cmdC);
                // When several rows match, each overwrites the outputs and the last one wins;
                // result is true as soon as any row is read.
                while (drData.Read())
                {
                    poradi_stupne = GetNullOrData.GetInt16(drData, "poradi_stupne", (short)0);
                    popis_stupne = GetNullOrData.GetStringPreklad(drData, "popis_stupne", String.Empty);
                    result = true;
                }
            }
            finally
            {
                if (drData != null)
                {
                    if (!drData.IsClosed)
                    {
                        drData.Close();
                    }
                    drData.Dispose();
                }
            }
            return result;
        }
    }
}
