/*
 * Builds the data table for a period attendance report: one row per employee and employment
 * relation, with hours for each attendance code over the chosen months. The public Retrieve packs
 * its parameters into RetrieveArgs, and the overridden DataBind fills the inherited Table.
 * DataBind first loads lookup lists, workflow states and transferred overtime through the private
 * helpers. It then reads the employees of each month from either archived or current tables.
 * Values for the same employee across months are added into one row. After the loop, every row
 * gets flag strings that mark which of the 50 code columns hold any value, and the rows optionally
 * get overtime notes.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using AlriDor.Ciselniky;
using AlriDor.Data;
using AlriDor.Dochazka;
using AlriDor.Exceptions;
using AlriDor.Extensions;
using AlriDor.Funkce;
using AlriDor.Pozadavky;
using AlriDor.Sestavy;
using workfl_stavy = AlriDor.Pozadavky.workfl_stavy;

namespace AlriDor.Sestavy
{
    /// <summary>
    /// Report definition whose GetSloupce lists the output columns and whose DataBind writes rows
    /// using those same column names, so a rename must be made in both places.
    /// </summary>
    [System.ComponentModel.DataObject]
    [AuthorAttribute("XY", "2010-10-22")]
    public class DefSestavy_dch004 : SestavaParent
    {
        #region Constructors

        public DefSestavy_dch004()
        {
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Metoda slouží jako zdroj dat pro sestavu v HTML
        /// </summary>
        [System.ComponentModel.DataObjectMethod(System.ComponentModel.DataObjectMethodType.Select)]
        public DataTable Retrieve(System.DateTime datum,
            System.DateTime datum_do, string stred, bool check,
            string co)
        {
            // The parameter names map onto the generic argument slots: stred becomes the
            // comma-separated centre list, check enables the overtime total column, and co chooses
            // between filtering by work centre and by home centre.
            RetrieveArgs args = new RetrieveArgs
            {
                DatumOd = datum,
                DatumDo = datum_do,
                PracStr = stred,
                OAB1 = check,
                OAS0 = co
            };
            // Delegates to the inherited Retrieve overload with the packed arguments.
            return Retrieve(args);
        }

        #endregion

        #region Protected Methods

        /// <summary>
        /// Metoda načítá jednotlivé záznamy
        /// </summary>
        protected override DataTable DataBind(RetrieveArgs args)
        {
            // Scratch table that exists only to host rowClear; it is never returned.
            TDataTable tab = new TDataTable();
            // Creates 50 slots, matching the pr0..pr49 and cast0..cast49 report columns. A code
            // whose row index in dtcis is 50 or more falls into the shared "ostatni" column
            // instead.
            for (int index = 0; index < 50; index++)
            {
                tab.Columns.Add("pr" + index, typeof(bool));
                tab.Columns.Add("cast" + index, typeof(bool));
            }
            // Single flag for the "ostatni" overflow column.
            tab.Columns.Add("ost", typeof(bool));
            // rowClear is a flag row: a cell becomes true once any employee has a value in the
            // matching report column. All cells start as DBNull, and DBNull is read as false when
            // the flag strings are built at the end.
            var rowClear = tab.Rows.Add();
            // Attendance codes used in the period. The position of a code row in this table
            // decides which prN/castN column its hours go to, so the row order must stay stable
            // for the whole run.
            var dtcis = CisDchKody.KodZkratkaNazevPouzity(args.DatumOd, args.DatumDo);
            // Months before this boundary are read from the archived tables prac_zal/pom_zal, and
            // later months from the current tables.
            DateTime dtNova = Globals.AktObdobi;
            DateTime dt_od = args.DatumOd;
            DateTime dt_do = args.DatumDo;
            // This first value is overwritten at the start of each loop pass; it only gives the
            // variable a definite value.
            DateTime posldenMesice = DateTimeExtensions.PosledniDen(dt_od);

            string select = "";
            string sOAS0 = args.OAS0;
            var lsSeznamStavu = new List<Str_workfl_stavy>();
            // Workflow state list (group 3), used later to turn a state code into its description
            // for stav_text.
            lsSeznamStavu = workfl_stavy.NactiStavy(3);

            // Keeps the returned view ordered by employee number and relation, whatever order the
            // rows are added in across months.
            Table.DefaultView.Sort = "os_cislo,cislo_pom";
            ParametryDochazky pd = new ParametryDochazky();
            // Lookup lists and per-period dictionaries are loaded once, before the month loop, so
            // each employee row only does in-memory searches.
            var cisDruhPom = _nactiSeznam();
            var cisVyplMista = _nactiVyplMista();
            var stavPozadavku = _stavyPozadavku(dt_do);
            // Transferred overtime per "os_cislo-cislo_pom" key, summed over the whole period; it
            // is applied only once, in the last month.
            var prevedeno = _prevedeneHodiny(dt_od, dt_do);

            // With no centres selected there is nothing to filter on, so the empty table is
            // returned. The lookups above have already run by this point.
            if (string.IsNullOrEmpty(args.PracStr)) {
                return Table;
            }
            // Steps one calendar month at a time while keeping the day of dt_od. The final-month
            // checks compare datum with the first day of dt_do's month, so they only match when
            // dt_od is the first of a month.
            for (DateTime datum = dt_od; datum <= dt_do; datum = datum.AddMonths(1))
            {
                string from;
                // Month end used as @posl_den: employees who started by this day and had not left
                // before @start count for the month.
                posldenMesice = DateTimeExtensions.PosledniDen(datum);
                // Archived branch: the snapshot rows are matched on prac_zal.datum = @start, so an
                // archived month has to be stored under the date that datum has here.
                if (datum < dtNova)
                {
                    // PO_POMERECH decides whether the attendance-card flag doch_karta is tested on
                    // the relation table or on the person table.
                    if (ParametryDochazky.PO_POMERECH)
                        from = "pom_zal";
                    else
                        from = "prac_zal";
                    // Column order in the select matters: the reader below reads fields by
                    // position (0 os_cislo, 1 surname, 2 first name, 3 relation, 4 calendar type,
                    // 5 home centre, 6 work centre, 7 relation kind, 8 pay place).
                    select = "select prac_zal.os_cislo,prac_zal.prijmeni, prac_zal.jmeno, pom_zal.cislo_pom,"
                    + "pom_zal.typ_kal,kmen_str, pom_zal.prac_str, pom_zal.druh_pom_j, prac_zal.vypl_str "
                        + " from prac_zal,pom_zal "
                        + " where  prac_zal.datum=@start and prac_zal.datum_nastupu<=@posl_den "
                        + "and (prac_zal.datum_vystupu>=@start or prac_zal.datum_vystupu IS NULL)"
                        + DochazkaFunkce.Dch_vse_podminka(" and " + from + ".doch_karta='a'")
                        + " and (prac_zal.os_cislo=pom_zal.os_cislo)  "
                        + "and (prac_zal.datum=pom_zal.datum) and pom_zal.datum_nastupu<=@posl_den "
                        + "and (pom_zal.datum_ukonc>=@start or pom_zal.datum_ukonc is null)";
                    // co equal to "prac_str" filters by work centre; any other value, including
                    // null, filters by home centre.
                    if (sOAS0 == "prac_str")
                        select += " and pom_zal.prac_str in(@prac_str) ";
                    else
                        select += " and prac_zal.kmen_str in(@prac_str) ";
                    // The sort only affects reading order; row merging is done by lookup, not by
                    // order.
                    select += " order by prac_zal.os_cislo ";
                }
                else
                {

                    // Current-period branch; it builds the same column positions as the archived
                    // query so the reading code can be shared.
                    if (ParametryDochazky.PO_POMERECH)
                        from = "prac_pom";
                    else
                        from = "pracovnici";
                    //Aktuální období
                    select = "select pracovnici.os_cislo,pracovnici.prijmeni, pracovnici.jmeno, prac_pom.cislo_pom,"
                     + " typ_kal,kmen_str, prac_pom.prac_str, prac_pom.druh_pom_j, pracovnici.vypl_str "
                           + "  from pracovnici,prac_pom  where  pracovnici.datum_nastupu<=@posl_den "
                           + "and (pracovnici.datum_vystupu>=@start or pracovnici.datum_vystupu IS NULL)"
                           + DochazkaFunkce.Dch_vse_podminka(" and " + from + ".doch_karta='a'") + " and (pracovnici.os_cislo=prac_pom.os_cislo)  "
                           + "and prac_pom.datum_nastupu<=@posl_den and (prac_pom.datum_ukonc>=@start or prac_pom.datum_ukonc is null)";
                    // Same centre filter choice as in the archived branch, against the current
                    // tables.
                    if (sOAS0 == "prac_str")
                        select += " and prac_pom.prac_str in(@prac_str) ";
                    else
                        select += " and pracovnici.kmen_str in(@prac_str) ";
                    select += " order by pracovnici.os_cislo ";
                }
                // Declared outside try so the finally block can close the reader even when a row
                // throws.
                IDataReader dtr = null;
                try
                {
                    // The prac_str parameter receives the split list (for example "10,20" becomes
                    // ["10","20"]) so it can feed the IN clause.
                    var param = new AlriDor.Data.ParametryPrikazu
                    {
                        new VelmeZo("start", DbType.Date, datum),
                        new VelmeZo("posl_den", DbType.Date, posldenMesice),
                        new VelmeZo("prac_str", DbType.String,
                            args.PracStr.Split(new char[] { ',' }).ToList())
                    };
                    dtr = SqlPrikaz.ExecuteReader(select, param);
                    while (dtr.Read())
                    {
                        // Defaults are reset for each reader row; -2 for il_typ_kal marks a
                        // missing calendar type.
                        decimal os_cislo = 0;
                        short iCislo_pom = 0;
                        int il_typ_kal = -2;
                        string ls_kmen_str = "";
                        string ls_prac_str = "";
                        string ls_druh_pom_j = "";
                        int? li_vypl_str = null;
                        decimal fond = 0, hod_odprac1 = 0;
                        decimal hod_odprac2 = 0, hod_odprac3 = 0;
                        decimal hod_odprac4 = 0, absence = 0;

                        // Each field falls back to a default (0, "" or -2) when the column is
                        // NULL; the string fields are trimmed because they are compared and
                        // displayed later.
                        os_cislo = AlriDor.Data.GetNullOrData.GetDecimal(dtr, 0, 0);
                        iCislo_pom = AlriDor.Data.GetNullOrData.GetInt16(dtr, 3, 0);
                        il_typ_kal = AlriDor.Data.GetNullOrData.GetInt32(dtr, 4, -2);
                        ls_kmen_str = AlriDor.Data.GetNullOrData.GetString(dtr, 5, "").Trim();
                        ls_prac_str = AlriDor.Data.GetNullOrData.GetString(dtr, 6, "").Trim();
                        ls_druh_pom_j = AlriDor.Data.GetNullOrData.GetString(dtr, 7, "").Trim();
                        // Pay place stays null when missing, and _text_vypl_mista turns null into
                        // an empty string.
                        li_vypl_str = AlriDor.Data.GetNullOrData.GetInt32(dtr, 8);
                        // Rows without a calendar type, or rows the current user has no row-level
                        // right for, are skipped silently.
                        if (il_typ_kal != -2 && Globals.RadkovePrava.Pravo(os_cislo, iCislo_pom, ls_prac_str))
                        {

                            try
                            {
                                // Display texts combine code and meaning, for example "HPP-hlavní"
                                // or "3-Praha", or only the code when no meaning is found.
                                string ls_text_druh_pom_j = _text_druh_pom_j(ref cisDruhPom, ls_druh_pom_j);
                                string ls_text_vypl_mista = _text_vypl_mista(ref cisVyplMista, li_vypl_str);

                                DSFond dsfond = new DSFond();
                                Prac_pom ppdata = new Prac_pom();
                                // Fills the work fund, absence and the worked-hours buckets by ref
                                // for this employee and month; only fond and absence are used
                                // below.
                                dsfond.Retrieve(os_cislo, iCislo_pom, datum, ref hod_odprac1, ref hod_odprac2,
                                    ref fond, ref absence, ref hod_odprac3, ref hod_odprac4);

                                //načíst sumaci
                                SesumujMesic tSumaMes = new SesumujMesic();

                                // Month summary per code, with minutes in "delka" and optional
                                // amount in "castka".
                                DataTable dtSuma = tSumaMes.Retrieve(os_cislo, iCislo_pom, datum, "");
                                // The meal voucher row is not an attendance code: its day count is
                                // taken out and the row is deleted so the code grouping below does
                                // not include it.
                                var aradek = dtSuma.Select("nazev='Stravenky'");
                                short stravenky = 0;
                                if (aradek.Length > 0)
                                {
                                    stravenky = Convert.ToInt16(aradek[0]["dny"]);
                                    aradek[0].Delete();
                                }
                                // Groups the summary rows by code, so each code contributes once
                                // per month.
                                dtSuma = DetailSumace.SumaceKody_groupby_kod(dtSuma);
                                dtSuma.DefaultView.Sort = "kod";
                                bool novy = false;
                                DataRow nRow = null;
                                // Looks for a row this employee and relation already got in an
                                // earlier month; when one exists, this month's values are added to
                                // it instead of creating a duplicate.
                                DataRow[] drows = Table.Select("os_cislo=" + os_cislo + " and cislo_pom="
                                    + iCislo_pom);
                                if (drows.Length == 0)
                                {
                                    //nový záznam
                                    novy = true;
                                    nRow = Table.Rows.Add();
                                    nRow["os_cislo"] = os_cislo;

                                    nRow["cislo_pom"] = iCislo_pom;
                                    nRow["prijmeni"] = AlriDor.Data.GetNullOrData.GetDbString(dtr, 1);
                                    nRow["jmeno"] = AlriDor.Data.GetNullOrData.GetDbString(dtr, 2);
                                    nRow["prac_str"] = ls_prac_str;

                                    nRow["kmen_str"] = ls_kmen_str;
                                    nRow["vypl_str"] = AlriDor.Extensions.ObjectExtensions.StringOrDbNull(ls_text_vypl_mista);
                                    // The fund shown is the planned fund plus absence, for example
                                    // fond 152 and absence 8 gives 160.
                                    nRow["fond"] = fond + absence;

                                    // Starts at 0 rather than DBNull because the new-row branch
                                    // below adds to it with Convert.ToDecimal.
                                    nRow["ostatni"] = 0;
                                    nRow["pocet_strav"] = stravenky;
                                    if (!string.IsNullOrEmpty(ls_text_druh_pom_j))
                                        nRow["druh_pom_j"] = ls_text_druh_pom_j;
                                }
                                else
                                {
                                    //už je v tabulce jen update množství
                                    nRow = drows[0];
                                    // A DBNull fund counts as 0 before this month's fund and
                                    // absence are added.
                                    decimal fondcelk = 0;
                                    if (nRow["fond"] != DBNull.Value)
                                        fondcelk = Convert.ToDecimal(nRow["fond"]);
                                    nRow["fond"] = fond + absence + fondcelk;
                                    short pocetstrav = 0;
                                    if (nRow["pocet_strav"] != DBNull.Value)
                                        pocetstrav = Convert.ToInt16(nRow["pocet_strav"]);
                                    nRow["pocet_strav"] = pocetstrav + stravenky;
                                }
                                // Transferred overtime is a period total, so it is written only in
                                // the final month; writing it every month would repeat the same
                                // total.
                                if (datum == dt_do.PrvniDen())
                                {
                                    decimal prevedenoHod = 0;
                                    // A missing key means no transferred hours, which is stored as
                                    // 0.
                                    if (prevedeno.TryGetValue($"{os_cislo}-{iCislo_pom}", out var hodiny))
                                        prevedenoHod = hodiny;
                                    DataRow[] prevRows = Table.Select($"os_cislo={os_cislo} and cislo_pom={iCislo_pom}");
                                    if (prevRows.Length > 0)
                                        prevRows[0]["prevedeno"] = prevedenoHod;
                                }
                                // Hours that count toward the balance this month; iukD_isHours
                                // holds the dtcis row index of the code being processed.
                                decimal hod_sh = 0;
                                int iukD_isHours = -1;
                                for (int i = 0; i < dtSuma.Rows.Count; i++)
                                {
                                    // Searches dtcis linearly for the row whose vyr_kod equals the
                                    // summary code; the index found becomes the column slot.
                                    if (dtSuma.Rows[i]["delka"] != DBNull.Value)
                                    {
                                        iukD_isHours = -1;
                                        int ikod = Convert.ToInt32(dtSuma.Rows[i]["kod"]);
                                        for (int a = 0; a < dtcis.Rows.Count; a++)
                                        {
                                            if (dtcis.Rows[a]["vyr_kod"] != DBNull.Value)
                                            {
                                                if (Convert.ToInt32(dtcis.Rows[a]["vyr_kod"]) == ikod)
                                                {
                                                    iukD_isHours = a;//řáedk tabulkz
                                                    break;
                                                }
                                            }
                                        }
                                    }
                                    // A code with no match in dtcis is dropped from both the
                                    // columns and the balance.
                                    if (iukD_isHours > -1)
                                    {
                                        // Minutes are turned into hours, for example 90 minutes
                                        // gives 1.5.
                                        decimal hodnota = Convert.ToDecimal(Convert.ToInt32(dtSuma.Rows[i]["delka"]) / 60f);
                                        int kod_vykazu = Convert.ToInt32(dtcis.Rows[iukD_isHours]["vyr_kod"]);
                                        decimal? castka = null;
                                        if (dtSuma.Rows[i]["castka"] != DBNull.Value)
                                            castka = Convert.ToDecimal(dtSuma.Rows[i]["castka"]);
                                        // Codes that IsKodNV flags are left out of the balance;
                                        // other codes count when they are absence, work, overtime
                                        // or standby codes.
                                        if (!pd.IsKodNV(kod_vykazu))
                                        {
                                            if (pd.IsKodAbs(kod_vykazu) || pd.IsKodPrac(kod_vykazu)
                                                || pd.IsKodPrescasu(kod_vykazu) || pd.IsKodPohot(kod_vykazu))
                                            {
                                                //Nevy a zostatek se nemohou o stejném dni sejít ... aspoň zatím
                                                hod_sh += hodnota;
                                            }
                                        }


                                        // Indices 0..49 have their own column; any higher index is
                                        // added to "ostatni".
                                        if (iukD_isHours < 50)
                                        {
                                            if (novy)
                                            {
                                                // A new row can take the value directly. An existing
                                                // row adds it to the value from earlier months,
                                                // where DBNull counts as 0.
                                                nRow["pr" + iukD_isHours] = hodnota;
                                                if (castka is not null)
                                                {
                                                    nRow["cast" + iukD_isHours] = castka;
                                                    // Marks the amount column as used so its flag in
                                                    // uzite_cast becomes 1.
                                                    rowClear["cast" + iukD_isHours] = true;
                                                }
                                            }
                                            else
                                            {
                                                decimal ld1 = 0, ld1cast = 0;
                                                if (drows[0]["pr" + iukD_isHours] != DBNull.Value)
                                                    ld1 = Convert.ToDecimal(drows[0]["pr" + iukD_isHours]);
                                                drows[0]["pr" + iukD_isHours] = hodnota + ld1;
                                                if (castka is not null)
                                                {
                                                    if (drows[0]["cast" + iukD_isHours] != DBNull.Value)
                                                        ld1cast = Convert.ToDecimal(drows[0]["cast" + iukD_isHours]);
                                                    drows[0]["cast" + iukD_isHours] = castka + ld1cast;
                                                    rowClear["cast" + iukD_isHours] = true;
                                                }
                                            }
                                            // Marks the hours column as used, which sets the
                                            // matching character in uzite.
                                            rowClear["pr" + iukD_isHours] = true;

                                        }
                                        else
                                        {
                                            if (novy)
                                            {
                                                // "ostatni" was set to 0 when the row was created,
                                                // so adding to it is safe here.
                                                nRow["ostatni"] = Convert.ToDecimal(nRow["ostatni"]) + hodnota;
                                            }
                                            else
                                            {
                                                decimal ld1 = 0;
                                                if (drows[0]["ostatni"] != DBNull.Value)
                                                    ld1 = Convert.ToDecimal(drows[0]["ostatni"]);
                                                drows[0]["ostatni"] = hodnota + ld1;
                                            }
                                            // Any code that lands in the overflow column sets the
                                            // single uz_ost flag.
                                            rowClear["ost"] = true;
                                        }
                                    }
                                }//for
                                decimal rozdil = 0;
                                // Transferred hours are 0 except in the final month, because
                                // "prevedeno" is only written there.
                                decimal prevedenas = nRow["prevedeno"].SafeDecimal(decimal.Zero);
                                if (novy)
                                {
                                    // Balance = (counted hours + transferred) − (fund + absence).
                                    // For example, (160 + 4) − (152 + 8) gives 4.
                                    decimal rozd = (hod_sh + prevedenas)
                                         - (fond + absence);
                                    nRow["rozdil"] = rozd;
                                    rozdil = rozd;
                                }
                                else
                                {
                                    decimal ld1 = 0;
                                    if (nRow["rozdil"] != DBNull.Value)
                                        ld1 = Convert.ToDecimal(nRow["rozdil"]);
                                    // For an existing row, this month's balance is added to the
                                    // balance kept from earlier months.
                                    decimal rozd = ld1 + ((hod_sh + prevedenas) - (fond + absence));
                                    nRow["rozdil"] = rozd;
                                    rozdil = ((hod_sh + prevedenas) - (fond + absence));
                                }
                                // Workflow state and overtime total are per period, so they are
                                // filled only in the final month.
                                if (datum == new DateTime(dt_do.Year, dt_do.Month, 1))
                                {
                                    string stav = "";
                                    string key;


                                    key = $"{os_cislo}-{iCislo_pom}";
                                    // The key format "os_cislo-cislo_pom" must match the one built
                                    // in _stavyPozadavku.
                                    if (stavPozadavku.TryGetValue(key, out var v))
                                    {
                                        stav = v;
                                        // The entry is removed once used, so a later reader row
                                        // for the same key in this month does not write it again.
                                        stavPozadavku.Remove(key);
                                        nRow["stav"] = stav;
                                        // Falls back to an empty string when the matching
                                        // description is null.
                                        nRow["stav_text"] = lsSeznamStavu
                                            .FirstOrDefault(x => x.stav == stav).popis
                                            ?? string.Empty;
                                    }
                                    // Optional column: PrescasCelkem is turned from minutes into
                                    // hours by dividing by 60.
                                    if (args.OAB1)
                                    {

                                        PracList tTest = new PracList(os_cislo, iCislo_pom, dt_do);
                                        nRow["praclist"] = Convert.ToDecimal((decimal)tTest.PrescasCelkem / 60);
                                    }

                                }
                            }

                            catch (PracdnySvatkyException e)
                            {
                                //nemá smysl pokračovat nasta
                                throw new NoticeException(
                                    $"Při zprac. os. čísla: {os_cislo} a zjišťování plánovaného fondu nastala chyba: {e.Message}. Prosím opravit v pracovním poměru", e);
                            }
                            catch (NoticeException e)
                            {
                                // A NoticeException is rethrown with the employee number added,
                                // but without the inner exception.
                                throw new NoticeException(
                                    $"Při zprac. os. čísla: {os_cislo} a zjišťování plánovaného fondu nastala chyba: {e.Message}.");
                            }
                            catch (Exception e)
                            {
                                // Any other failure aborts the whole report and names the employee
                                // number being processed.
                                throw new NoticeException("Při zprac. os. čísla:" + os_cislo
                                    + " nastala chyba", e);
                            }
                        }//if pravo
                    }//for
                }
                finally
                {
                    // The reader is closed and disposed for every month, including when an
                    // exception ends the loop.
                    if (dtr is not null)
                    {
                        if (!dtr.IsClosed)
                            dtr.Close();
                        dtr.Dispose();
                    }
                }
            }
            //provedení korekce mazaných příznaků
            string prznv = "", przncast = "";
            // Builds two 50-character strings, one character per slot, for example "1100…0" when
            // only pr0 and pr1 were used by anyone.
            for (int i = 0; i < 50; i++)
            {
                if (rowClear["pr" + i] != DBNull.Value && Convert.ToBoolean(rowClear["pr" + i]))
                    prznv += "1";
                else
                    prznv += "0";
                if (rowClear["cast" + i] != DBNull.Value && Convert.ToBoolean(rowClear["cast" + i]))
                    przncast += "1";
                else
                    przncast += "0";
            }
            string prznost = "";
            // A DBNull or false flag gives "0", so "ostatni" is marked used only when some code
            // overflowed.
            if (rowClear["ost"] == DBNull.Value || !Convert.ToBoolean(rowClear["ost"]))
                prznost = "0";
            else
                prznost = "1";
            // Every row gets the same flag strings, so the report can hide unused columns the same
            // way for all rows.
            for (int i = 0; i < Table.Rows.Count; i++)
            {
                Table.Rows[i]["uzite"] = prznv;
                Table.Rows[i]["uzite_cast"] = przncast;
                Table.Rows[i]["uz_ost"] = prznost;
                // With a zero fund the balance is forced to 0. The fund is always set on row
                // creation, so the conversion does not meet DBNull.
                if (Convert.ToDecimal(Table.Rows[i]["fond"]) == 0M)
                    Table.Rows[i]["rozdil"] = 0;
            }
            // Optional overtime notes for the final month, stored as blobs with pouziti 85 and
            // keyed on the first day of dt_do's month.
            if (ParametryDochazky.ROZD_PRESC_POZNAMKA)
            {
                select = "select informace, os_cislo, cislo_pom from info_blob where pouziti=85 and datum_od=@datum";
                var param = new AlriDor.Data.ParametryPrikazu
                {
                           new VelmeZo("datum", System.Data.DbType.Date, dt_do.PrvniDen())
                };
                // The using declaration disposes the reader when DataBind returns.
                using var dtr = SqlPrikaz.ExecuteReader(select, param);
                while (dtr.Read())
                {
                    decimal os_cislo = AlriDor.Data.GetNullOrData.GetDecimal(dtr, 1, 0);
                    // A missing relation number reads as -1, which matches no row, so the note is
                    // skipped.
                    short cislo_pom = AlriDor.Data.GetNullOrData.GetInt16(dtr, 2, -1);

                    // Najdi odpovídající řádek v tabulce Table
                    DataRow[] drows = Table.Select($"os_cislo={os_cislo} and cislo_pom={cislo_pom}");
                    // Notes for employees not in the table are ignored.
                    if (drows.Length > 0)
                    {
                        // Načti text poznámky
                        drows[0]["prescasy_pozn"] = AlriDor.Data.GetNullOrData.GetBlobString(dtr, 0);
                    }
                }
            }

            return Table;
        }

        #region toolmetody

        /// <summary>
        /// Pro poválená období zjistimě celkem převedený přesčas
        /// </summary>
        /// <param name="prvni"></param>
        /// <param name="posledni"></param>
        /// <returns></returns>
        private Dictionary<string, decimal> _prevedeneHodiny(DateTime prvni, DateTime posledni)
        {
            // Sums transferred overtime (co = 1) in minutes for each employee and relation over
            // the months from the first day of prvni to the first day of posledni.
            var tSumHod = new Dictionary<string, decimal>();
            string select = "select sum(delka), os_cislo, cislo_pom  from prtl_prescasy "
                + DbPlatforma.NoLockUse + "  where obdobi between @dat_od and @dat_do and co=1  group by os_cislo, cislo_pom ";
            var param = new AlriDor.Data.ParametryPrikazu
            {
                new VelmeZoDatum("dat_od", prvni.PrvniDen()),
                new VelmeZoDatum("dat_do", posledni.PrvniDen())
            };
            // Each grouped row becomes an entry keyed "os_cislo-cislo_pom" with hours rounded to
            // two decimals, for example 150 minutes gives 2.5.
            using (var dtr = SqlPrikaz.ExecuteReader(select, param))
            {
                while (dtr.Read())
                {
                    // The GROUP BY makes each os_cislo/cislo_pom pair appear once, which
                    // Dictionary.Add needs, since it throws on a repeated key.
                    tSumHod.Add($"{AlriDor.Data.GetNullOrData.GetDecimal(dtr, 1, 0)}-{AlriDor.Data.GetNullOrData.GetInt16(dtr, 2, -1)}",
                        Math.Round(AlriDor.Data.GetNullOrData.GetInt32(dtr, 0, 0) / 60M, 2)
                    );
                }
            }
            return tSumHod;
        }

        /// <summary>
        /// Dictionary klíč os. číslo a pomer, hodnota txt stavu
        /// </summary>
        /// <param name="obdobi"></param>
        /// <returns></returns>
        private Dictionary<string, string> _stavyPozadavku(DateTime obdobi)
        {
            // Maps "os_cislo-cislo_pom" to the workflow state of a non-archived attendance request
            // for the month, leaving out requests in state 'diskuse'.
            var data = new Dictionary<string, string>();

            string select = "select C.stav, H.os_cislo, H.cislo_pom " +
                " from workfl_hl H, workfl_body B, workfl_proc C " +
                " where H.id_poz = B.id_poz " +
                " and H.id_poz = C.id_poz " +
                " and(B.archiv <> 'a' OR B.archiv IS NULL) " +
                " and(C.archiv <> 'a' OR C.archiv IS NULL) " +
                " and C.stav <> 'diskuse' " +
                " and obdobi = @datum " +
                " and H.typ = 'dochazka'";
            // The parameter value is the first day of the month, matching how obdobi is compared.
            var param = new AlriDor.Data.ParametryPrikazu
            {
                new VelmeZoDatum(obdobi.PrvniDen())
            };
            using var dtr = SqlPrikaz.ExecuteReader(select, param);
            while (dtr.Read())
            {
                var key = $"{AlriDor.Data.GetNullOrData.GetDecimal(dtr, 1, 0)}-{AlriDor.Data.GetNullOrData.GetInt16(dtr, 2, -1)}";
                // When several requests match one key, only the first row read is kept.
                if (!data.ContainsKey(key))
                {
                    data.Add(key, AlriDor.Data.GetNullOrData.GetString(dtr, 0, string.Empty).Trim());
                }
            }
            return data;
        }

        /// <summary>
        /// Returns "code-meaning" when the relation kind has a non-empty meaning in the list,
        /// otherwise the code alone; the comparison is exact on the trimmed code.
        /// </summary>
        private string _text_druh_pom_j(ref List<Tuple<string, string>> cis,
             string ls_druh_pom_j)
        {
            var nalez = cis.Find(aa => aa.Item1 == ls_druh_pom_j);
            if (nalez is not null && !string.IsNullOrEmpty(nalez.Item2))
                return $"{ls_druh_pom_j}-{nalez.Item2}";
            return ls_druh_pom_j;
          }

        /// <summary>
        /// A null pay place gives an empty string; a number without a meaning gives the number
        /// alone, for example "3".
        /// </summary>
        private string _text_vypl_mista(ref List<Tuple<int, string>> cis,
            int? li_cislo)
        {
            if (li_cislo is null)
                return string.Empty;
            var nalez = cis.Find(aa => aa.Item1 == li_cislo);
            if (nalez is not null && !string.IsNullOrEmpty(nalez.Item2))
                return $"{li_cislo}-{nalez.Item2}";
            return $"{li_cislo}";
        }

        /// <summary>
        /// Relation kind lookup (code, meaning); rows where either value is DBNull are skipped.
        /// </summary>
        private List<Tuple<string, string>> _nactiSeznam()
        {
            var seznam = new List<Tuple<string, string>>();
            CisDruhPom tcis = new CisDruhPom();
            foreach (DataRow drow in tcis.Seznam(false).Rows)
            {
                if (drow["uziv_druh"] != DBNull.Value && drow["vyznam"] != DBNull.Value)
                {
                    var polozka = Tuple.Create(drow["uziv_druh"].ToString().Trim(),
                        drow["vyznam"].ToString().Trim());
                    seznam.Add(polozka);
                }
            }
            return seznam;
        }

        /// <summary>
        /// Pay place lookup (number, meaning); rows whose "cislo" does not parse as an integer are
        /// skipped.
        /// </summary>
        private List<Tuple<int, string>> _nactiVyplMista()
        {
            var mesta = new List<Tuple<int, string>>();
            CisVyplMist tcis = new CisVyplMist();
            foreach (DataRow drow in tcis.Seznam(false).Rows)
            {
                if (int.TryParse(drow["cislo"].SafeString().SafeTrim(), out var kod))
                {
                    var polozka = Tuple.Create(kod, drow["vyznam"].ToString().Trim());
                    mesta.Add(polozka);
                }
            }
            return mesta;
        }
        #endregion
        #endregion

        /// <summary>
        /// Output column set. pr0..pr49 hold hours and cast0..cast49 hold amounts for the 50 code
        /// slots. uzite, uzite_cast and uz_ost are the flag strings, and praclist and prescasy_pozn
        /// are the optional final-month columns.
        /// </summary>
        public override SestavaSloupce GetSloupce() => new()
        {
            { "os_cislo", typeof(decimal) },          // 0
            { "cislo_pom", typeof(int) },             // 1

            { "jmeno", typeof(string) },              // 3
            { "prijmeni", typeof(string) },           // 2

            { "kmen_str", typeof(string) },           // 6
            { "prac_str", typeof(string) },           // 5
            { "druh_pom_j", typeof(string) },         // 7
            { "vypl_str", typeof(string) },           // 8

            { "fond", typeof(decimal) },              // 9

            { "pr0", typeof(decimal) },               // 10
            { "pr1", typeof(decimal) },               // 11
            { "pr2", typeof(decimal) },               // 12
            { "pr3", typeof(decimal) },               // 13
            { "pr4", typeof(decimal) },               // 14
            { "pr5", typeof(decimal) },               // 15
            { "pr6", typeof(decimal) },               // 16
            { "pr7", typeof(decimal) },               // 17
            { "pr8", typeof(decimal) },               // 18
            { "pr9", typeof(decimal) },               // 19

            { "pr10", typeof(decimal) },              // 20
            { "pr11", typeof(decimal) },              // 21
            { "pr12", typeof(decimal) },              // 22
            { "pr13", typeof(decimal) },              // 23
            { "pr14", typeof(decimal) },              // 24
            { "pr15", typeof(decimal) },              // 25
            { "pr16", typeof(decimal) },              // 26
            { "pr17", typeof(decimal) },              // 27
            { "pr18", typeof(decimal) },              // 28
            { "pr19", typeof(decimal) },              // 29

            { "pr20", typeof(decimal) },              // 30
            { "pr21", typeof(decimal) },              // 31
            { "pr22", typeof(decimal) },              // 32
            { "pr23", typeof(decimal) },              // 33
            { "pr24", typeof(decimal) },              // 34
            { "pr25", typeof(decimal) },              // 35
            { "pr26", typeof(decimal) },              // 36
            { "pr27", typeof(decimal) },              // 37
            { "pr28", typeof(decimal) },              // 38
            { "pr29", typeof(decimal) },              // 39

            { "pr30", typeof(decimal) },              // 40
            { "pr31", typeof(decimal) },              // 41
            { "pr32", typeof(decimal) },              // 42
            { "pr33", typeof(decimal) },              // 43
            { "pr34", typeof(decimal) },              // 44
            { "pr35", typeof(decimal) },              // 45
            { "pr36", typeof(decimal) },              // 46
            { "pr37", typeof(decimal) },              // 47
            { "pr38", typeof(decimal) },              // 48
            { "pr39", typeof(decimal) },              // 49

            { "pr40", typeof(decimal) },              // 50
            { "pr41", typeof(decimal) },              // 51
            { "pr42", typeof(decimal) },              // 52
            { "pr43", typeof(decimal) },              // 53
            { "pr44", typeof(decimal) },              // 54
            { "pr45", typeof(decimal) },              // 55
            { "pr46", typeof(decimal) },              // 56
            { "pr47", typeof(decimal) },              // 57
            { "pr48", typeof(decimal) },              // 58
            { "pr49", typeof(decimal) },              // 59
            { "ostatni", typeof(decimal) },           // 60
            { "prevedeno", typeof(decimal) },         // 61
            { "rozdil", typeof(decimal) },            // 62
            { "uzite", typeof(string) },              // 63
            { "uz_ost", typeof(string) },             // 64

            { "cast0", typeof(decimal) },             // 65
            { "cast1", typeof(decimal) },             // 66
            { "cast2", typeof(decimal) },             // 67
            { "cast3", typeof(decimal) },             // 68
            { "cast4", typeof(decimal) },             // 69
            { "cast5", typeof(decimal) },             // 70
            { "cast6", typeof(decimal) },             // 71
            { "cast7", typeof(decimal) },             // 72
            { "cast8", typeof(decimal) },             // 73
            { "cast9", typeof(decimal) },             // 74
            { "cast10", typeof(decimal) },            // 75
            { "cast11", typeof(decimal) },            // 76
            { "cast12", typeof(decimal) },            // 77
            { "cast13", typeof(decimal) },            // 78
            { "cast14", typeof(decimal) },            // 79
            { "cast15", typeof(decimal) },            // 80
            { "cast16", typeof(decimal) },            // 81
            { "cast17", typeof(decimal) },            // 82
            { "cast18", typeof(decimal) },            // 83
            { "cast19", typeof(decimal) },            // 84
            { "cast20", typeof(decimal) },            // 85
            { "cast21", typeof(decimal) },            // 86
            { "cast22", typeof(decimal) },            // 87
            { "cast23", typeof(decimal) },            // 88
            { "cast24", typeof(decimal) },            // 89
            { "cast25", typeof(decimal) },            // 90
            { "cast26", typeof(decimal) },            // 91
            { "cast27", typeof(decimal) },            // 92
            { "cast28", typeof(decimal) },            // 93
            { "cast29", typeof(decimal) },            // 94
            { "cast30", typeof(decimal) },            // 95
            { "cast31", typeof(decimal) },            // 96
            { "cast32", typeof(decimal) },            // 97
            { "cast33", typeof(decimal) },            // 98
            { "cast34", typeof(decimal) },            // 99
            { "cast35", typeof(decimal) },            // 100
            { "cast36", typeof(decimal) },            // 101
            { "cast37", typeof(decimal) },            // 102
            { "cast38", typeof(decimal) },            // 103
            { "cast39", typeof(decimal) },            // 104
            { "cast40", typeof(decimal) },            // 105
            { "cast41", typeof(decimal) },            // 106
            { "cast42", typeof(decimal) },            // 107
            { "cast43", typeof(decimal) },            // 108
            { "cast44", typeof(decimal) },            // 109
            { "cast45", typeof(decimal) },            // 110
            { "cast46", typeof(decimal) },            // 111
            { "cast47", typeof(decimal) },            // 112
            { "cast48", typeof(decimal) },            // 113

            { "cast49", typeof(decimal) },            // 114
            { "uzite_cast", typeof(string) },         // 115
            { "stav", typeof(string) },               // 116
            { "stav_text", typeof(string) },          // 117
            { "pocet_strav", typeof(int) },           // 118
            { "praclist", typeof(decimal) },          // 119
            { "prescasy_pozn", typeof(string) }       // 120
        };


    }
}
