/*
 * Builds and sends a synchronisation of employee and picklist changes to GIRITON as a notification
 * task. Process turns four task parameters into flags and a change date, then _ExportDBArch
 * collects unprocessed change-log records, expands workplace renames into per-employment records,
 * and decides whether centres and employees need exporting. When something is to be sent, it saves
 * the notification, inserts a message, calls ExportItems.Export, and marks every collected record
 * as processed under AS_GIRITON. The raw query helpers skip records already marked '0' or '1' for
 * that name, so marking is what keeps a record from being exported again.
 */
namespace ASServer
    {
    using System;
    using System.Collections.Generic;
    using System.Linq;

    using ASClasses;
    using static ASServer.Objects;

    using AlriDor.Data;
    using AlriDor.DbChangeData;
    using AlriDor.Extensions;
    using AlriDor.Prenosy.Giriton;
    using AlriDor.Systemizace;
    using AlriDor.Zpravy;

    internal class N089_SynchronizaceDatDoGIRITON : Notification
    {
        /// <summary>
        /// The same name filters out already processed records and marks new ones, so the filter
        /// and the marking stay in step only while both use this constant.
        /// </summary>
        private const string _CExportName = "AS_GIRITON";


        public override ENotifikaceInfoKod KodInfo
        {
            get
            {
                return ENotifikaceInfoKod.N089SynchronizaceDatDoGIRITON;
            }
        }

        public override string NazevTypu
        {
            get
            {
                return "Synchronizace dat do GIRITON";
            }
        }

        /// <summary>
        /// The time window runs from construction to two minutes later, while the date range covers
        /// today only, even if the two minutes cross midnight.
        /// </summary>
        public N089_SynchronizaceDatDoGIRITON()
        {
            this.RozsireniAplikace = "GIRITON";
            this.Cas_od = DateTime.Now;
            this.Cas_do = this.Cas_od?.AddMinutes(2);
            this.Datum_od = this.Cas_od?.Date;
            this.Datum_do = this.Datum_od;
        }

        public override void Prepare()
        {
        }

        public override void Process()
        {
            // Only the exact string "1" enables a flag; any other value, including null, leaves it
            // false.
            var exportStred = this.DataInfo.TaskParameters.Specifikum01 == "1";
            var exportZam = this.DataInfo.TaskParameters.Specifikum02 == "1";
            var jenPoznamka = this.DataInfo.TaskParameters.Specifikum03 == "1";
            // When the parsed date has a value, it becomes the lower bound on datum_zmeny in both
            // change queries; otherwise no date bound is added.
            var zmenyOdStr = AlriDor.Funkce.F_DateTime.String19ToDateTime(this.DataInfo.TaskParameters.Specifikum04);

            this._ExportDBArch(exportStred, exportZam, jenPoznamka, zmenyOdStr);
        }

        /// <summary>
        /// Selects people whose employment is active today and whose EVIDENCE/DOCHÁZKA note reads
        /// GIRITON, then exports them without reading the change log.
        /// </summary>
        private void _ExportAll(bool aExportStred, bool aExportZam, bool aJenPoznamka)
        {
            var osCislaHelp = AlriDor.Data.SqlPrikaz.ExecuteScalarList<decimal>(
                    "SELECT ppv.os_cislo FROM prac_pom ppv WHERE ppv.datum_nastupu <= GETDATE() AND" +
                    "(ppv.datum_ukonc >= GETDATE() OR ppv.datum_ukonc IS NULL) AND ppv.os_cislo IN (" +
                    " SELECT p.os_cislo FROM poznam_id p WHERE p.prog_jmeno = 'EVIDENCE' AND p.hlavicka = 'DOCHÁZKA' AND " +
                    "p.id_pozn IN (SELECT pt.id_pozn FROM poznam_txt pt WHERE pt.poznamka = 'GIRITON') )", 0m);
            string osCislaGiriton = string.Empty;

            // Builds a comma list, e.g. 12 and 45 give "12,45", with no trailing comma.
            foreach (var item in osCislaHelp)
            {
                if (osCislaGiriton.Length > 0)
                {
                    osCislaGiriton += ",";
                }

                osCislaGiriton += item.ToString();
            }

            var datumOd = DateTime.Today;
            var datumDo = DateTime.Today;
            ExportItems.Export(aExportStred, aExportZam, false, datumOd, datumDo, aJenPoznamka, osCislaGiriton);
        }

        private void _ExportDBArch(bool aExportStred, bool aExportZam, bool aJenPoznamka, DateTime? aZmenyOd)
        {
            DateTime datumOd = DateTime.Today;
            DateTime datumDo = DateTime.Today;
            // Null means the employee query gets no os_cislo filter; it only becomes a list when
            // aJenPoznamka is set.
            string osCislaGiriton = null;
            string osCislaGirStr = string.Empty;
            // These local copies can be switched off below when there is nothing to send, while
            // the parameters still decide what is queried.
            bool exportZam = aExportZam;
            bool exportStred = aExportStred;
            List<ChangeData> dtZamestnanci = new List<ChangeData>();
            List<ChangeData> dtCiselniky = new List<ChangeData>();

            ASAudit.Write(this.Kod, string.Format("Nastavení exportu. Export středisek: {0}, Export zaměstnanců: {1}, Změny od data: {2}.", aExportStred, exportZam, aZmenyOd.ToString()));

            // Picklist changes are read even for an employee-only export, because workplace
            // renames are turned into employee changes below.
            dtCiselniky = this._GetChangeDataPicklists(aZmenyOd);


            if (aExportZam)
            {
                List<decimal> osCislaHelp = new List<decimal>();

                if (aJenPoznamka)
                {
                    osCislaGiriton = string.Empty;
                    // Same note-based selection as _ExportAll, but the employment must overlap
                    // datumOd..datumDo, which are both today here.
                    osCislaHelp = AlriDor.Data.SqlPrikaz.ExecuteScalarList<decimal>(
                        "SELECT ppv.os_cislo FROM prac_pom ppv WHERE ppv.datum_nastupu <= " + AlriDor.Data.SqlPrikaz.ValueToString(datumDo) + " AND" +
                        "(ppv.datum_ukonc >= " + AlriDor.Data.SqlPrikaz.ValueToString(datumOd) + " OR ppv.datum_ukonc IS NULL) AND ppv.os_cislo IN (" +
                        " SELECT p.os_cislo FROM poznam_id p WHERE p.prog_jmeno = 'EVIDENCE' AND p.hlavicka = 'DOCHÁZKA' AND " +
                        "p.id_pozn IN (SELECT pt.id_pozn FROM poznam_txt pt WHERE pt.poznamka = 'GIRITON') )", 0m);
                    foreach (var item in osCislaHelp)
                    {
                        if (osCislaGiriton.Length > 0)
                        {
                            osCislaGiriton += ",";
                        }

                        osCislaGiriton += item.ToString();
                    }
                }

                dtZamestnanci = this._GetChangeDataEmployees(osCislaGiriton, aZmenyOd);

                // A rename of a workplace (prac_mist.naz_pracmist update) is copied to every
                // employment at that workplace today, so those employees are re-sent with the new
                // name.
                foreach (var itemCiselniky in dtCiselniky)
                {
                    if (itemCiselniky.Tabulka == "prac_mist" && itemCiselniky.Sloupec == "naz_pracmist" && itemCiselniky.DruhZmeny == KindOfChange.Update)
                    {
                        // Podminka such as "id_pracmist=7" becomes "7" and parses to id 7;
                        // anything that does not parse is skipped.
                        var id_pracmist = itemCiselniky.Podminka?.Replace("id_pracmist=", "");
                        if (int.TryParse(id_pracmist, out var id) == true)
                        {
                            foreach (var pomer in AlriDor.Funkce.Prac_pom.GetPomeryPodleMista(id, DateTime.Today))
                            {
                                // In note mode only employees from the note query get the copy;
                                // otherwise every employment at the workplace does.
                                if (!aJenPoznamka || osCislaHelp.Contains(pomer.OsCislo))
                                {
                                    // Each clone gets its own OsCislo and CisloPom but keeps the
                                    // IdDbArch, so one archive record can be marked several times
                                    // after a successful run.
                                    var cloned = itemCiselniky.Clone();
                                    cloned.OsCislo = pomer.OsCislo;
                                    cloned.CisloPom = pomer.CisloPom;
                                    dtZamestnanci.Add(cloned);
                                }
                            }
                        }
                    }
                }

                // Records without OsCislo are dropped and duplicates removed, e.g. 12, 12, 45 give
                // "12,45"; this list, not osCislaGiriton, is what gets exported.
                var osCislaListDec = dtZamestnanci.FindAll(x => x.OsCislo.HasValue).Select(x => x.OsCislo).Distinct();
                osCislaGirStr = string.Join(",", osCislaListDec);

                // With no employee changes the employee export is skipped, even though it was
                // requested.
                if (string.IsNullOrEmpty(osCislaGirStr))
                {
                    exportZam = false;
                }
            }

            if (aExportStred)
            {
                // Centres are exported only if some change touched stred; workplace renames alone
                // do not enable it.
                if (dtCiselniky.FindAll(x => x.Tabulka == "stred").Count == 0)
                {
                    exportStred = false;
                }
            }

            // With nothing to send, no notification or message is created and no record is marked,
            // so later runs query the same records again.
            if (exportStred || exportZam)
            {
                string errStr = string.Empty;
                // Save must run first because the message below uses this.Id; failures come back
                // in errStr and are raised as ASException.
                this.Save(ref errStr);
                if (string.IsNullOrEmpty(errStr))
                {
                    ASAudit.Write(this, string.Format("Vytvoření notifikace. zpr_notif.id={0}.", this.Id));
                }
                else
                {
                    throw new ASException(this, errStr);
                }

                var idNotifika = (decimal)this.Id;
                var typZpravy = Zprava.TypZpravy.Smtp;
                var klic = "-1";

                int idZpravy = Zpravy.Insert(
                    idNotifika,
                    typZpravy,
                    klic,
                    0m,
                    this.Predmet,
                    null,
                    this.Datum_od,
                    this.Datum_do,
                    this.Cas_od?.ToString("HHmmss"),
                    this.Cas_do?.ToString("HHmmss"),
                    (short?)this.Priorita,
                    (short?)this.Grupa,
                    (short?)1,
                    "UTF8",
                    null,
                    null,
                    null,
                    null,
                    ref errStr);

                if (string.IsNullOrEmpty(errStr))
                {
                    ASAudit.Write(this, string.Format("Zápis zprávy do databáze. zpravy.id={0}.", idZpravy));
                }
                else
                {
                    throw new ASException(this, errStr);
                }

                // The stored message is reloaded by id so its outcome can be recorded through
                // ASZpravy.Verificate.
                Zprava zprava = ASZpravy.GetZprava(idZpravy);
                try
                {
                    ASAudit.Write(this, string.Format("Spuštění synchronizace do GIRITON. zpravy.id={0}.", zprava.Id));

                    if (exportStred)
                    {
                        ASAudit.Write(Kod, "Bude provedena synchronizace středisek.");
                    }

                    if (exportZam)
                    {
                        ASAudit.Write(Kod, "Bude provedena synchronizace zaměstnanců.");
                    }

                    // The export is always given today as both dates; the change-date filter
                    // affects only which records were collected.
                    ExportItems.Export(exportStred, exportZam, false, datumOd, datumDo, aJenPoznamka, osCislaGirStr);

                    zprava.Info = "Synchronizace proběhla úspěšně.";

                    ASZpravy.Verificate(Kod, zprava, string.Empty);
                    ASAudit.Write(this, zprava.Info ?? "");

                    // Marking happens only after a successful export and verification; on an
                    // exception nothing is marked, so the same records are picked up again later.
                    foreach (ChangeData data in dtZamestnanci)
                    {
                        DbChangeData.SaveIdToDbArchProcess(data.IdDbArch, "1", _CExportName);
                    }

                    foreach (ChangeData data in dtCiselniky)
                    {
                        DbChangeData.SaveIdToDbArchProcess(data.IdDbArch, "1", _CExportName);
                    }
                }
                catch (Exception e)
                {
                    // Long errors are shortened for the message, e.g. 300 characters become the
                    // first 230 plus a pointer to the log; up to 250 characters are kept whole.
                    errStr = e.Message;

                    if (!string.IsNullOrEmpty(errStr) && errStr.Length > 250)
                    {
                        errStr = errStr.Substring(0, Math.Min(230, errStr.Length)) + " ... Více v logu.";
                    }

                    ASZpravy.Verificate(Kod, zprava, errStr);
                }
            }
        }

        /// <summary>
        /// Queries inserts and updates ("I", "U") matching any one of three groups: listed
        /// pracovnici columns, listed prac_pom columns, or any timer_data column.
        /// </summary>
        private List<ChangeData> _GetRawChangeDataEmployees(string aZamestnanci, DateTime? aZmenyOd)
        {
            SearchCriteria search = new SearchCriteria();
            search.OrSearchCriteria = new List<SearchCriteria>();
            search.DruhZmeny = new string[] { "I", "U" };
            SearchCriteria andSearch = new SearchCriteria();
            andSearch.Tabulka = new string[] { "pracovnici" };
            andSearch.Sloupec = new string[] { "prijmeni", "jmeno", "rodne_cislo", "datum_nastupu", "datum_ukonc", "ulice_trv", "misto_trv", "psc_trv", "stat_adr" };
            search.OrSearchCriteria.Add(andSearch);
            andSearch = new SearchCriteria();
            andSearch.Tabulka = new string[] { "prac_pom" };
            andSearch.Sloupec = new string[] { "datum_nastupu", "datum_ukonc", "druh_pom_j", "typ_mzdy", "tarif", "prac_str", "id_pracmist" };
            search.OrSearchCriteria.Add(andSearch);
            andSearch = new SearchCriteria();
            andSearch.Tabulka = new string[] { "timer_data" };
            search.OrSearchCriteria.Add(andSearch);

            string newRow = Environment.NewLine;
            string zamestnanciWhere = "id > 0" + newRow;

            if (aZamestnanci != null)
            {
                // The comma list is split, with empty entries dropped, into objects for the IN
                // clause on os_cislo.
                var zam = Array.ConvertAll<string, object>(aZamestnanci.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries), p => p).ToList();
                zamestnanciWhere += " AND " + AlriDor.Data.SqlPrikaz.GetINclause("os_cislo", zam);
            }

            // Excludes archive ids already recorded for this export with state '0' or '1'.
            zamestnanciWhere += " AND id NOT IN (SELECT id_dbarch FROM dbarch_process WHERE (zpracovano = '0' OR zpracovano = '1') AND aplikace = " + AlriDor.Data.SqlPrikaz.ValueToString(_CExportName) + ")" + newRow;
            // Changes whose zdroj_zmeny is MU or BZ are never collected for employees; the
            // picklist query has no such filter.
            zamestnanciWhere += " AND zdroj_zmeny NOT IN ('MU', 'BZ')" + newRow;
            if (aZmenyOd.HasValue)
            {
                zamestnanciWhere += " AND datum_zmeny >= " + AlriDor.Data.SqlPrikaz.ValueToString(aZmenyOd);
            }

            search.VlastniPodminka = zamestnanciWhere;

            DbChangeData dbData = new DbChangeData();
            return dbData.GetData(search);
        }

        /// <summary>
        /// Passes pracovnici and prac_pom records through unchanged and splits each timer_data
        /// record into up to two records, one for prac_pom and one for pracovnici, restricted to
        /// the listed columns.
        /// </summary>
        private List<ChangeData> _GetChangeDataEmployees(string aZamestnanci, DateTime? aZmenyOd)
        {
            List<ChangeData> retValue = new List<ChangeData>();

            DbChangeData dbData = new DbChangeData();
            var dtAll = this._GetRawChangeDataEmployees(aZamestnanci, aZmenyOd);

            foreach (ChangeData data in dtAll)
            {
                if (data.Tabulka == "timer_data")
                {
                    var pomer = new TableAndColumns("prac_pom", new string[] { "typ_mzdy", "tarif", "prac_str", "id_pracmist" });
                    ChangeData pomerData = dbData.GetChangeDataFromTimerData(data, pomer);
                    // A null result means the timer_data record had nothing for that table, so
                    // nothing is added.
                    if (pomerData != null)
                    {
                        retValue.Add(pomerData);
                    }

                    var zam = new TableAndColumns("pracovnici", new string[] { "prijmeni", "jmeno", "rodne_cislo", "datum_nastupu", "datum_ukonc", "ulice_trv", "misto_trv", "psc_trv", "stat_adr" });
                    ChangeData zamData = dbData.GetChangeDataFromTimerData(data, zam);
                    if (zamData != null)
                    {
                        retValue.Add(zamData);
                    }
                }
                else
                {
                    retValue.Add(data);
                }
            }

            // Changes whose PlatnostOd is still in the future are held back; they stay unmarked
            // and are picked up by a run after they take effect.
            return retValue.FindAll(x => x.PlatnostOd <= DateTime.Now);
        }


        /// <summary>
        /// Picklist changes are limited to stred.nazev and prac_mist.naz_pracmist inserts and
        /// updates, with the same processed-record exclusion and optional date bound as employees.
        /// </summary>
        private List<ChangeData> _GetRawChangeDataPicklists(DateTime? aZmenyOd)
        {
            SearchCriteria search = new SearchCriteria();
            search.OrSearchCriteria = new List<SearchCriteria>();
            search.DruhZmeny = new string[] { "I", "U" };
            SearchCriteria andSearch = new SearchCriteria();
            andSearch.Tabulka = new string[] { "stred" };
            andSearch.Sloupec = new string[] { "nazev" };
            search.OrSearchCriteria.Add(andSearch);
            andSearch = new SearchCriteria();
            andSearch.Tabulka = new string[] { "prac_mist" };
            andSearch.Sloupec = new string[] { "naz_pracmist" };
            search.OrSearchCriteria.Add(andSearch);

            string newRow = Environment.NewLine;
            string zamestnanciWhere = "id > 0" + newRow;

            zamestnanciWhere += " AND id NOT IN (SELECT id_dbarch FROM dbarch_process WHERE (zpracovano = '0' OR zpracovano = '1') AND aplikace = " + AlriDor.Data.SqlPrikaz.ValueToString(_CExportName) + ")" + newRow;
            if (aZmenyOd.HasValue)
            {
                zamestnanciWhere += " AND datum_zmeny >= " + AlriDor.Data.SqlPrikaz.ValueToString(aZmenyOd);
            }

            search.VlastniPodminka = zamestnanciWhere;

            DbChangeData dbData = new DbChangeData();
            return dbData.GetData(search);
        }


        private List<ChangeData> _GetChangeDataPicklists(DateTime? aZmenyOd)
        {
            // Applies the same PlatnostOd cut-off as for employees, so future-dated renames wait
            // for a later run.
            List<ChangeData> retValue = this._GetRawChangeDataPicklists(aZmenyOd).FindAll(x => x.PlatnostOd <= DateTime.Now);

            return retValue;
        }
    }
}
