/*
 * Removes shift-plan records and rebuilds a month's plan from a work calendar or an individual
 * calendar, for a list of personal-number and employment pairs. Most entry points first reject any
 * request that reaches before the current period returned by _getAktObdobi, and they stop before
 * changing anything. Existing records are loaded through GetZaznamyDchPlan into a nested
 * Hashtable. Its outer key is "os_cislo_cislo_pom" and its inner key is the day's short date
 * string, each mapping to a list of dch_zaznam. Records are removed through Delete or a direct SQL
 * DELETE, new ones are written through Insert, and UpdateProcess records each change; errors and
 * summaries return through a ref string.
 */
using System;
using System.Data;
using System.Collections.Generic;
using System.Linq;
using System.Collections;
using AlriDor.Funkce;
using AlriDor.Data;
using AlriDor.Extensions;

namespace AlriDor.Dochazka
{
    public static partial class PlanovaniSmen
    {
        #region Delete
        #region DeleteDay
        /// <summary>
        /// Smazání konkrétní směny dané (režim plánování směn)
        /// </summary>
        /// <param name="zaznam">Konkrétní směna k odstranění</param>
        /// <param name="ErrorMessage">Vypisuje povšechné chyby při s mazáním, kdyby non null</param>
        /// <returns>Počet provedených záznamů</returns>
        public static int DeleteDay(dch_zaznam_full zaznam, List<os_c_key> os_cisla, ref string ErrorMessage)
        {
            // A null list becomes empty, so the shift's own person is still processed. When the
            // caller passes a list, the shift's own pair is appended to that same list if it is
            // not already there. Pairs are matched on both the personal number and the employment
            // number.
            os_cisla = os_cisla == null ? new List<os_c_key>() : os_cisla;
            var newos_c = new PlanovaniSmen.os_c_key(zaznam.os_cislo, zaznam.cislo_pom);
            if (!os_cisla.Exists(x => x.os_c == newos_c.os_c && x.c_p == newos_c.c_p))
                os_cisla.Add(newos_c);

            int ret = 0;
            // Each d_datumy entry is an int array in year, month, day order, for example {2024, 3,
            // 15}. An empty list makes Min below throw InvalidOperationException, because LINQ Min
            // has no value to return for an empty sequence.
            List<DateTime> dates = zaznam.d_datumy.Select(x => new DateTime(x[0], x[1], x[2])).ToList();

            //Nastavení filtru
            DateTime? minDate = dates.Min();
            // The upper bound is one day past the latest selected date. For dates 3rd to 5th, the
            // range passed runs from the 3rd to the 6th, so the query range extends past midnight
            // of the last selected day.
            DateTime maxDate = dates.Max().AddDays(1);
            // Both the existing-data lookup and the period check below use the extended os_cisla
            // list, including the pair added from zaznam.
            Hashtable existingData = GetZaznamyDchPlan(minDate, maxDate, os_cisla);

            // Every pair is checked against every date before anything is deleted. The first date
            // earlier than that person's current period appends a message and returns 0, so no
            // record of any pair is touched.
            foreach (var oscislo in os_cisla)
            {
                foreach (var date in dates)
                {
                    if (date < _getAktObdobi(oscislo.os_c))
                    {
                        ErrorMessage += AlriDor.Obecne.ReadGlobalResource.ZmenaTextu(
                            "[%Nelze upravovat Plán směn osobního čísla {0} v již uzavřeném období {1}. Aktuální období pro toto osobní číslo je {2}%]",
                            oscislo.os_c, date.ToShortDateString(),_getAktObdobi(oscislo.os_c).ToShortDateString());
                        return ret;
                    }
                }
            }

            foreach (var key in os_cisla)
            {
                // Only pairs that pass the row-rights check are deleted. Pairs that fail it are
                // skipped without any message, and their cache is not cleared.
                if (Globals.RadkovePrava.OsCislo(key.os_c, key.c_p, false))
                {
                    foreach (var date in dates)
                    {
                        // The outer key joins the two numbers with an underscore, for example
                        // "1024_1", and must match the format GetZaznamyDchPlan uses. A missing
                        // key yields null, so pairs without records are skipped.
                        object existingRecord = existingData[key.os_c.ToString() + "_" + key.c_p.ToString()];
                        if (existingRecord != null)
                        {
                            // The inner table is keyed by ToShortDateString, so the lookup depends
                            // on the current culture's date format matching the one used when the
                            // table was filled.
                            List<dch_zaznam> dayRecords = (List<dch_zaznam>)((Hashtable)existingRecord)[date.ToShortDateString()];
                            if (dayRecords != null)
                            {
                                foreach (var record in dayRecords)
                                {
                                    // Here rows are deleted with direct SQL instead of through
                                    // Delete, and ret adds the affected-row count from
                                    // ExecuteNonQuery rather than a count of records.
                                    string sql = "DELETE FROM dch_plan WHERE id = " + SqlPrikaz.ValueToString(record.id);
                                    ret += SqlPrikaz.ExecuteNonQuery(sql, true);

                                    // The process entry is keyed by the record's start passed
                                    // through PrvniDen. A record with pl equal to 1 is logged as
                                    // delete_week, and any other value is logged as delete_all.
                                    // hod_od must have a value here or .Value throws.
                                    UpdateProcess(record.hod_od.Value.PrvniDen(), key.os_c, key.c_p, record.pl == 1 ? DchPlanProces.delete_week : DchPlanProces.delete_all);
                                }
                            }
                        }
                    }

                    // The cache for the pair is cleared once after all its dates are processed,
                    // even when no record was found.
                    ClearOsCisloFromCache(key.os_c, key.c_p);
                }
            }
            return ret;
        }        
        #endregion
        #region DeleteRange
        /// <summary>
        /// Smazání Plánu směn v daném období a k daným osobním číslům a kódům docházky
        /// </summary>
        /// <param name="pd_od">Začátek období</param>
        /// <param name="pd_do">Konec období</param>
        /// <param name="p_os_c">Pole struktur (os.c.,cislo_pom) k smazání</param>
        /// <param name="p_dch_kody">Pole struktur k filtrování kódů k odstranění</param>
        /// <returns>Počet provedených záznamů</returns>
        public static int DeleteRange(DateTime pd_od, DateTime pd_do, List<os_c_key> p_os_c, List<dch_kod> p_dch_kody)
        {
            // Unlike the other entry points here, this method does no closed-period check before
            // deleting.
            int ret = 0;

            //Nastavení filtru
            Hashtable existingData = GetZaznamyDchPlan(pd_od, pd_do, p_os_c, p_dch_kody);

            // The existing-data query already receives the code filter, and the loop below applies
            // the filter to each record again.
            foreach (var key in p_os_c)
            {
                object existingRecord = existingData[key.os_c.ToString() + "_" + key.c_p.ToString()];
                if (existingRecord != null)
                {
                    foreach (var item in ((Hashtable)existingRecord).Keys)
                    {
                        foreach (var record in (List<dch_zaznam>)((Hashtable)existingRecord)[item])
                        {
                            // Each record is wrapped in its own dch_zaznam_full carrying only that
                            // record, so Delete handles one record per call.
                            var dataFullSmena = new dch_zaznam_full();

                            dataFullSmena.os_cislo = key.os_c;
                            dataFullSmena.cislo_pom = key.c_p;
                            dataFullSmena.zaznam = new List<dch_zaznam>() { record };

                            // A null code list deletes every record found in the range. Otherwise
                            // a record is deleted only when its kod appears in p_dch_kody. An
                            // empty, non-null list therefore deletes nothing.
                            if (p_dch_kody != null)
                            {
                                if (p_dch_kody.Exists(d => d.kod == record.kod))
                                {
                                    Delete(dataFullSmena);
                                    // ret counts Delete calls, one per record, not database rows
                                    // affected.
                                    ret++;
                                }
                            }
                            else
                            {
                                Delete(dataFullSmena);
                                ret++;
                            }
                        }
                    }
                }
            }
            // Returns 0 when no pair has records in the range.
            return ret;
        }                                                      
        #endregion  
        #region DeleteAll
        /// <summary>
        /// Smaže všechny záznamy plánu směn z daných osobních čísel pro dané období. V případě vyplnění kódu to smaže jen záznamy s tímto kódem docházky.
        /// </summary>
        /// <param name="obdobi">Libovolné datum z daného období</param>
        /// <param name="os_cisla">Osobní čísla a pracovní poměry, ze kterých se záznamy mají smazat</param>
        /// <param name="kod">Pokud je vyplněno, pouze záznamy s konkrétním kódem docházky budou smazány. Jinak budou mazány všechny.</param>
        /// <param name="Message">Chyby</param>
        /// <returns>Počet provedených záznamů</returns>
        public static int DeleteAll(DateTime obdobi, List<os_c_key> os_cisla, dch_kod kod, ref string Message)
        {
            // Every pair is checked before any deletion. On the first pair whose current period
            // starts after obdobi, Message is overwritten, not appended, and 0 is returned.
            int ret = 0;
            foreach (var oscislo in os_cisla)
            {
                if (obdobi < _getAktObdobi(oscislo.os_c))
                {
                    Message = AlriDor.Obecne.ReadGlobalResource.ZmenaTextu(
                        "[%Smazání neproběhlo. Do uzavřeného období '{0}' osobního čísla {1} již nelze zasahovat. Aktuální období pro toto osobní číslo je {2}%]",
                        obdobi.ToShortDateString(), oscislo.os_c, _getAktObdobi(oscislo.os_c).ToShortDateString());
                    return ret;
                }
            }

            //Nastavení filtru
            Hashtable existingData = GetZaznamyDchPlan(obdobi, os_cisla);
            //~Nastavení filtru

            foreach (var key in os_cisla)
            {
                // Existing records are loaded for the whole period containing obdobi, and the
                // lookup uses the same "os_cislo_cislo_pom" key as the other methods.
                object existingRecord = existingData[key.os_c.ToString() + "_" + key.c_p.ToString()];
                if (existingRecord != null)
                {
                    foreach (var item in ((Hashtable)existingRecord).Keys)
                    {
                        foreach (var record in (List<dch_zaznam>)((Hashtable)existingRecord)[item])
                        {
                            var dataFullSmena = new dch_zaznam_full();

                            dataFullSmena.os_cislo = key.os_c;
                            dataFullSmena.cislo_pom = key.c_p;
                            dataFullSmena.zaznam = new List<dch_zaznam>() { record };

                            // With a null kod, every record in the period is deleted. Otherwise
                            // only records whose kod equals kod.kod are deleted.
                            if (kod != null)
                            {
                                if (record.kod == kod.kod)
                                {
                                    Delete(dataFullSmena);
                                    ret++;
                                }
                            }
                            else
                            {
                                Delete(dataFullSmena);
                                ret++;
                            }
                        }
                    }
                }
            }
            // The result is the number of records passed to Delete.
            return ret;
        }        

        #endregion      
        #endregion
        #region Import
        #region ImportFromKalendare
        /// <summary>
        /// Vygeneruje plán směn z kalendáře pracovních dní od prvního do posledního dne daného měsíce.
        /// </summary>
        /// <param name="obdobi">Libovolné datum daného měsíce</param>
        /// <param name="os_cisla">Osobní čísla a pracovní poměry</param> 
        /// <param name="kod">Kód docházky</param>
        /// <param name="Message">Chyby a výsledek importu</param>
        /// <returns>Počet vygenerovanýho plánu směn</returns>
        public static int ImportFromKalendare(DateTime obdobi, List<os_c_key> os_cisla, dch_kod kod, ref string Message)
        {
            // ret counts processed pairs, not generated days.
            int ret = 0;
            // This is the same all-or-nothing closed-period check as DeleteAll: Message is
            // replaced and nothing is deleted or imported.
            foreach (var oscislo in os_cisla)
            {
                if (obdobi < _getAktObdobi(oscislo.os_c))
                {
                    Message = AlriDor.Obecne.ReadGlobalResource.ZmenaTextu(
                        "[%Nelze upravovat Plán směn osobního čísla {0} v již uzavřeném období {1}. Aktuální období pro toto osobní číslo je {2}%]",
                        oscislo.os_c, obdobi.ToShortDateString(), _getAktObdobi(oscislo.os_c).ToShortDateString());
                    return ret;
                }
            }

            #region Docházkové kódy s částí dne
            // These are the break codes that cover part of a day. They are passed to
            // pridejPrestavkyDoZaznamu when breaks are generated.
            List<dch_kod> dch_kod_prest_part = GetDochKody("break", 1);
            #endregion
            #region Docházkové ks pro další filtrování pro nastavení přestávky
            // These are the work and planning codes used by pridejPrestavkyDoZaznamu to decide how
            // breaks are placed.
            List<dch_kod> dch_kody = GetDochKody("work&&plan", 1, 1);
            #endregion

            //Nastavení filtru
            Hashtable existingData = GetZaznamyDchPlan(obdobi, os_cisla);

            // Collects the pairs whose calendars were imported, for the closing summary message.
            List<os_c_key> importKalendar = new List<os_c_key>();

            foreach (var key in os_cisla)
            {
                //Smazání existujících
                object existingRecord = existingData[key.os_c.ToString() + "_" + key.c_p.ToString()];
                if (existingRecord != null)
                {
                    foreach (var item in ((Hashtable)existingRecord).Keys)
                    {
                        foreach (var record in (List<dch_zaznam>)((Hashtable)existingRecord)[item])
                        {
                            Delete(new dch_zaznam_full()
                            {
                                os_cislo = key.os_c,
                                cislo_pom = key.c_p,
                                zaznam = new List<dch_zaznam>() { record }
                            });
                        }
                    }
                }

                //Načtení pracovních a svátečních dní v daném omezení
                StrPracdnySvatky pracSvatky = PracdnySvatky.Get(key.os_c, key.c_p, obdobi.PrvniDen(), obdobi.PosledniDen());

                // The attendance model supplies the default shift start and end in minutes from
                // midnight. These are used when a calendar day gives no start time or no length.
                ParDoch model = _getModel(obdobi, key.os_c, key.c_p);

                #region Import
                // The pair is listed as imported even if its calendar has no working days and
                // nothing is inserted.
                importKalendar.Add(key);
                foreach (var item in pracSvatky.Ddny)
                {
                    DateTime date = item.Datum.Date;
                    // A start of null or -1 falls back to the model's Zac_smeny. For example, with
                    // no calendar start and Zac_smeny 360, the shift begins at 06:00.
                    short startTime = (item.Zacatek ?? -1) != -1 && item.Zacatek != null ? item.Zacatek.Value : model.Zac_smeny;
                    DateTime datetimeStart = date.AddMinutes(startTime);
                    // A non-zero Delka is multiplied by 60 and truncated by the cast to short, so
                    // 7.5 gives 450. Otherwise the length runs to the model's Kon_smeny on the
                    // same day: with a start of 360 and Kon_smeny 840, the length is 480 minutes.
                    double minDuration = item.Delka != null && item.Delka.Value != 0 ? (short)(item.Delka.Value * 60) : (date.AddMinutes(model.Kon_smeny) - datetimeStart).TotalMinutes;

                    var zaznam = new dch_zaznam(kod, datetimeStart, minDuration);

                    //Příprava pro přestávky
                    List<dch_zaznam> record = new List<dch_zaznam>() { zaznam };

                    DateTime dateOd;
                    // Breaks are generated only when the parameter plan_smen_gen_prest parses as a
                    // date and the shift's day is not earlier than it. An unparsable or empty
                    // parameter skips breaks entirely.
                    if (DateTime.TryParse(Parametry.ParametrCti("plan_smen_gen_prest"), out dateOd))
                    {
                        if (dateOd <= zaznam.hod_od.Value.Date)
                        {
                            pridejPrestavkyDoZaznamu(zaznam, ref record, model, key.os_c, key.c_p, dch_kody, dch_kod_prest_part, true);
                            // After breaks are added, the shift is replaced by the first list
                            // entry with the original code. When no such entry remains, zaznam
                            // becomes null and the day is not inserted. Only this one record is
                            // inserted, not the generated break records.
                            zaznam = record.FirstOrDefault(x => x.kod == zaznam.kod);
                        }
                    }
                    //~Příprava pro přestávky;

                    if (zaznam != null)
                    {
                        //Import pro konkrétní den
                        var data = new dch_zaznam_full();
                        data.os_cislo = key.os_c;
                        data.cislo_pom = key.c_p;
                        data.zaznam = new List<dch_zaznam>() { zaznam };
                        // d_datumy is rebuilt from the shift start as year, month, day, so Insert
                        // targets exactly this one day.
                        data.d_datumy = new List<int[]>() { new int[3] { zaznam.hod_od.Value.Year, zaznam.hod_od.Value.Month, zaznam.hod_od.Value.Day } };

                        // Insert errors accumulate in Message. A non-empty Message also suppresses
                        // the success summary at the end.
                        Insert(data, null, ref Message);
                    }
                }
                #endregion

                ret++;

                // The process entry is written once per pair after all its days, with the
                // import_kalendare state.
                UpdateProcess(obdobi, key.os_c, key.c_p, DchPlanProces.import_kalendare);
            }


            // The summary is produced only when no earlier step left text in Message.
            if (string.IsNullOrEmpty(Message))
            {
                string osCislaZmena = "";
                foreach (var insms in importKalendar)
                {
                    osCislaZmena += insms.os_c.ToString() + ", ";
                }
                // Removes the trailing ", " separator, so pairs 101 and 102 give "101, 102". An
                // empty list stays empty.
                osCislaZmena = osCislaZmena.Length > 0 ? osCislaZmena.Substring(0, osCislaZmena.Length - 2) : osCislaZmena;

                Message = AlriDor.Obecne.ReadGlobalResource.ZmenaTextu("[%Bylo importováno {0} kalendářů osobním číslům%]: {1}", ret, osCislaZmena);
            }

            return ret;

        }
        #endregion
        #region ImportFromIndPlan
        /// <summary>
        /// Vygeneruje plán směn ze záznamu Individuálního plánu daného měsíce.
        /// </summary>        
        /// <param name="obdobi">Libovolné datum daného měsíce</param>
        /// <param name="os_cisla">Osobní čísla a pracovní poměry</param> 
        /// <param name="kod">Kód docházky</param>
        /// <param name="Message">Chyby a výsledek importu</param>
        /// <returns>Počet vygenerovanýho plánu směn</returns>
        public static int ImportFromIndPlan(DateTime obdobi, List<os_c_key> os_cisla, dch_kod kod, ref string Message)
        {
            // ret counts pairs that have an individual schedule; pairs without one are not
            // counted.
            int ret = 0;

            // This is the same closed-period check as the calendar import: Message is replaced and
            // the method returns 0 before any change.
            foreach (var oscislo in os_cisla)
            {
                if (obdobi < _getAktObdobi(oscislo.os_c))
                {
                    Message = AlriDor.Obecne.ReadGlobalResource.ZmenaTextu(
                        "[%Nelze upravovat Plán směn osobního čísla {0} v již uzavřeném období {1}. Aktuální období pro toto osobní číslo je {2}%]",
                        oscislo.os_c, obdobi.ToShortDateString(), _getAktObdobi(oscislo.os_c).ToShortDateString());
                    return ret;
                }
            }

            #region Docházkové kódy s částí dne
            List<dch_kod> dch_kod_prest_part = GetDochKody("break", 1);
            // importData and noImportData split the pairs by whether an individual schedule was
            // found, for the final message.
            List<os_c_key> importData = new List<os_c_key>();
            List<os_c_key> noImportData = new List<os_c_key>();
            #endregion

            //Nastavení filtru
            Hashtable existingData = GetZaznamyDchPlan(obdobi, os_cisla);
            List<dch_kod> MsDchKol = GetDochKody("all");

            //pro přestávku
            List<dch_kod> dch_kody = GetDochKody("work&&plan", 1, 1);

            // InvariantCulture makes the "HHmm" parsing below independent of the current culture.
            System.Globalization.CultureInfo nfi = System.Globalization.CultureInfo.InvariantCulture;

            #region Vyplnění dat

            foreach (var key in os_cisla)
            {

                ParDoch model = _getModel(obdobi, key.os_c, key.c_p);
                short individualSchedule = 0;
                // The schedule number is read only when the employment's typ_kal is 9. Otherwise
                // individualSchedule stays 0 and the pair is reported as not imported.
                if (SqlPrikaz.ExecuteScalarInt16("SELECT typ_kal FROM prac_pom WHERE os_cislo = " + SqlPrikaz.ValueToString(key.os_c) + " AND cislo_pom = " + SqlPrikaz.ValueToString(key.c_p), 0) == 9)
                {
                    individualSchedule = SqlPrikaz.ExecuteScalarInt16("SELECT smena FROM prac_pom WHERE os_cislo = " + SqlPrikaz.ValueToString(key.os_c) + " AND cislo_pom = " + SqlPrikaz.ValueToString(key.c_p), 0);
                }


                // A zero schedule number, whether from another calendar type or a stored 0, also
                // sends the pair to noImportData. Its existing records are kept.
                if (individualSchedule != 0)
                {
                    ret++;
                    importData.Add(key);
                    //Smazání existujících
                    object existingRecord = existingData[key.os_c.ToString() + "_" + key.c_p.ToString()];
                    if (existingRecord != null)
                    {
                        foreach (var item in ((Hashtable)existingRecord).Keys)
                        {
                            foreach (var record in (List<dch_zaznam>)((Hashtable)existingRecord)[item])
                            {
                                Delete(new dch_zaznam_full()
                                {
                                    os_cislo = key.os_c,
                                    cislo_pom = key.c_p,
                                    zaznam = new List<dch_zaznam>() { record }
                                });
                            }
                        }
                    }


                    //Načtení pracovních a svátečních dní v daném omezení
                    var kalStart = obdobi.PrvniDen();
                    // kalEnd is the last day of the month that contains obdobi. The query below
                    // reads only that month's individual calendar days, in date order.
                    var kalEnd = kalStart.PosledniDen();

                    string strSQL =
                            @"SELECT kal_den, pocet_hodin, zac_sm" +
                                    " FROM indiv_kal_dny" +
                                    " WHERE cis_rozvrhu = " + SqlPrikaz.ValueToString(individualSchedule) +
                                    " AND kal_den >= " + SqlPrikaz.ValueToString(kalStart) +
                                    " AND kal_den <= " + SqlPrikaz.ValueToString(kalEnd) +
                                    " ORDER BY kal_den";

                    // A failure while reading or inserting ends processing of this pair's
                    // remaining days. The exception text is appended to Message, which also
                    // suppresses the success summary, and UpdateProcess still runs afterwards.
                    try
                    {
                        using (IDataReader reader = SqlPrikaz.ExecuteReader(strSQL))
                        {
                            while (reader.Read())
                            {
                                dch_zaznam zaznamInd = new dch_zaznam();
                                // Every generated record gets the code, method and abbreviation of
                                // the kod argument.
                                zaznamInd.kod = kod.kod;
                                zaznamInd.zp = kod.zpusob; zaznamInd.zk = kod.zkratka;

                                DateTime datum = (DateTime)AlriDor.Data.GetNullOrData.GetDateTime(reader, "kal_den");
                                decimal pr = (decimal)AlriDor.Data.GetNullOrData.GetDecimal(reader, "pocet_hodin");
                                // Despite its name, minutes holds the whole-hour part of
                                // pocet_hodin, and secs holds the fraction converted to minutes
                                // and rounded up. For example, 7.5 gives 7 and 30, and 7.26 gives
                                // 7 and 16.
                                short minutes = Convert.ToInt16(decimal.Truncate(pr));
                                short secs = Convert.ToInt16(Math.Ceiling((pr - minutes) * 60));

                                string start = AlriDor.Data.GetNullOrData.GetString(reader, "zac_sm");
                                // A missing zac_sm is built from the model's start in minutes from
                                // midnight. For example, 390 becomes "06" + "30" = "0630", which
                                // then parses with the "HHmm" pattern.
                                start = start == null ? ((model.Zac_smeny / 60).ToString("00") + (model.Zac_smeny % 60).ToString("00")) : start;
                                // Only Hour and Minute of the parsed value are used; its date part
                                // is ignored.
                                DateTime formatedStart = DateTime.ParseExact(start, "HHmm", nfi);

                                // Days with zero or negative hours are skipped and produce no
                                // record.
                                if (pr > 0)
                                {
                                    switch (zaznamInd.zp)
                                    {
                                        // Code method "h" stores the hours and minutes as amounts
                                        // on the day, without a time interval.
                                        case "h":
                                            zaznamInd.hod_od = datum;
                                            zaznamInd.hod = minutes;
                                            zaznamInd.min = secs;
                                            break;
                                        // Code method "i" builds an interval. For example, a start
                                        // of 0630 and 7.5 hours gives 06:30 to 14:00.
                                        case "i":
                                            zaznamInd.hod_od = datum.AddHours(formatedStart.Hour).AddMinutes(formatedStart.Minute);
                                            zaznamInd.hod_do = zaznamInd.hod_od.Value.AddHours(minutes).AddMinutes(secs);
                                            break;
                                        // Methods "c" and "p" keep only the date. Any other method
                                        // leaves hod_od unset.
                                        case "c":
                                        case "p":
                                            zaznamInd.hod_od = datum;
                                            break;
                                    }

                                    //Příprava pro přestávky
                                    List<dch_zaznam> record = new List<dch_zaznam>() { zaznamInd };

                                    DateTime dateOd;
                                    if (DateTime.TryParse(Parametry.ParametrCti("plan_smen_gen_prest"), out dateOd))
                                    {
                                        if (dateOd <= zaznamInd.hod_od.Value.Date)
                                        {
                                            pridejPrestavkyDoZaznamu(zaznamInd, ref record, model, key.os_c, key.c_p, dch_kody, dch_kod_prest_part, true);
                                            // The shift is replaced by the first record with the
                                            // original code, the same as in the calendar import.
                                            zaznamInd = record.FirstOrDefault(x => x.kod == zaznamInd.kod);
                                        }
                                    }
                                    //~Příprava pro přestávky;

                                    //Import pro konkrétní den
                                    var data = new dch_zaznam_full();
                                    data.os_cislo = key.os_c;
                                    data.cislo_pom = key.c_p;
                                    // Unlike the calendar import, the whole list is inserted, so
                                    // any break records generated above are stored together with
                                    // the shift.
                                    data.zaznam = record;
                                    data.d_datumy = new List<int[]>() { new int[3] { zaznamInd.hod_od.Value.Year, zaznamInd.hod_od.Value.Month, zaznamInd.hod_od.Value.Day } };

                                    Insert(data, null, ref Message);
                                }
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        Message += ex.Message + "<br />" + ex.InnerException?.ToString();
                    }
                    // Logged with the same import_kalendare state as the calendar import, even
                    // when reading failed partway.
                    UpdateProcess(obdobi, key.os_c, key.c_p, DchPlanProces.import_kalendare);
                }
                else
                {
                    // These pairs are listed in the second part of the summary message.
                    noImportData.Add(key);
                }
            }

            #endregion


            // Both lists are reported only when no error text was collected.
            if (string.IsNullOrEmpty(Message))
            {
                string osCislaZmena = "";
                foreach (var insms in importData)
                {
                    osCislaZmena += insms.os_c.ToString() + ", ";
                }
                osCislaZmena = osCislaZmena.Length > 0 ? osCislaZmena.Substring(0, osCislaZmena.Length - 2) : osCislaZmena;

                Message = AlriDor.Obecne.ReadGlobalResource.ZmenaTextu("[%Bylo importováno {0} individuálních kalendářů osobním číslům%]: {1}", ret, osCislaZmena);

                string noosCislaZmena = "";
                foreach (var insms in noImportData)
                {
                    noosCislaZmena += insms.os_c.ToString() + ", ";
                }
                noosCislaZmena = noosCislaZmena.Length > 0 ? noosCislaZmena.Substring(0, noosCislaZmena.Length - 2) : noosCislaZmena;

                // The second paragraph, listing pairs without an individual calendar type, is
                // appended only when at least one such pair exists.
                Message += noosCislaZmena.Length > 0 ? AlriDor.Obecne.ReadGlobalResource.ZmenaTextu(
                    "<br /><br />[%Osobním číslům {0} nemohly být importovány individuální kalendáře, protože u pracovního poměru nemají nastaven typ kalendéře na hodnotu \"Individuální kalendář\"%]",
                    noosCislaZmena) : "";
            }
            // The result counts pairs with an individual schedule, including pairs whose import
            // failed partway.
            return ret;
        }
        #endregion        
        #endregion
    }
}
