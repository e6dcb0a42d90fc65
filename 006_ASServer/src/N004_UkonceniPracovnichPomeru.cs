/*
 * Finds employment relationships that are ending and turns them into notifications. Two cases are
 * covered: a probation end date (zk_doba) within one month and a termination date (datum_ukonc)
 * within two months. Start runs only when feature 4 is enabled and the notification priority is
 * positive. The prepare timer calls Prepare, which calls GetUkonceniPracovnichPomeru. That method
 * loads payroll e-mails, picks candidates, drops those with a recent message in the same group,
 * resolves superiors and their e-mails, then fills in and checks each notification through
 * InsertUkonceniPracovnichPomeruDoNotifAZprav. The core timer calls Proccess, which sends the
 * messages due now for kodTypu.
 */
using AlriDor.AS.ASClasses;
using AlriDor.Data;
using AlriDor.Systemizace;
using AlriDor.Zpravy;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using static ASServer.Objects;

namespace ASServer {
    /// <summary>
    /// Adds timer-driven scheduling and message sending for one notification kind to its
    /// Notif_ukonceniPracovnichPomeru base.
    /// </summary>
    class N004_UkonceniPracovnichPomeru : Notif_ukonceniPracovnichPomeru, INotifImplementedToAS {
        /// <summary>
        /// Selects which stored messages Proccess picks up, so it must stay equal to the code
        /// checked in Start.
        /// </summary>
        public ENotifikaceInfoKod kodTypu = ENotifikaceInfoKod.N004UkonceniPracovnichPomeru;

        /// <summary>
        /// Creates both timers and attaches each handler once. Start attaches the same handlers
        /// again through PrepareUkonceniPracovnichPomeru and StartUkonceniPracovnichPomeru, so
        /// after Start each tick runs its handler once per subscription.
        /// </summary>
        public N004_UkonceniPracovnichPomeru() {
            prepareTimer = new System.Timers.Timer();
            coreTimer = new System.Timers.Timer();
            prepareTimer.Elapsed += new System.Timers.ElapsedEventHandler(PrepareTimer_Elapsed);
            coreTimer.Elapsed += new System.Timers.ElapsedEventHandler(CoreTimer_Elapsed);
        }

        private void CoreTimer_Elapsed(object sender, System.Timers.ElapsedEventArgs e) {
            Proccess();
        }

        /// <summary>
        /// System.Timers.Timer raises Elapsed on the thread pool even if an earlier handler is
        /// still running. Stopping the timer here keeps database passes from overlapping, and it is
        /// restarted once Prepare returns.
        /// </summary>
        private void PrepareTimer_Elapsed(object sender, System.Timers.ElapsedEventArgs e) {
            prepareTimer.Stop();
            Prepare();
            prepareTimer.Start();
        }

        public void Start() {
            // Both conditions must hold: feature 4 must be enabled and the priority stored for
            // N004 must be above zero. Otherwise no handlers are attached here.
            if (ASFunkce.MaUvolnene(4) && GetPrioritaNotifikaceSKodem(ENotifikaceInfoKod.N004UkonceniPracovnichPomeru) > 0) {
                PrepareUkonceniPracovnichPomeru();
                StartUkonceniPracovnichPomeru();
            }
        }

        public void Prepare() {
            GetUkonceniPracovnichPomeru();
        }

        /// <summary>
        /// Objects.Init runs first. Then the ids of messages for kodTypu that are due at the
        /// current time are resolved and each message is sent in turn. The result is always null.
        /// </summary>
        public bool? Proccess() {
            Objects.Init();
            foreach (Zprava _zprava in Notif.GetZpravy(Maker.GetZpravyIds(kodTypu, DateTime.Now, true))) {
                Maker.SendZpravy(_zprava);
            }
            return null;
        }

        public System.Timers.Timer prepareTimer { get; set; }

        public System.Timers.Timer coreTimer { get; set; }

        /// <summary>
        /// Získá pracovní poměry, kterým končí pracovní poměr
        /// </summary>
        /// <returns></returns>
        private List<Notif_ukonceniPracovnichPomeru> GetUkonceniPracovnichPomeru() {
            // 1. Načíst e-maily mzdových úředníků
            string _sql = "SELECT tel_cislo FROM telefony WHERE UPPER(tel_kam) LIKE 'E-MAIL MZDY%'";
            // Payroll e-mails are read once per pass, and this single list object is assigned to
            // every candidate built below. If the read fails, the exception object is only
            // constructed, not thrown, and processing continues with an empty list.
            List<string> _eMailyMzdovych = new List<string>();
            try {
                using (IDataReader _reader = SqlPrikaz.ExecuteReader(_sql)) {
                    while (_reader.Read()) {
                        string eMail = _reader.GetString("tel_cislo");
                        _eMailyMzdovych.Add(eMail);
                    }
                }
            } catch (Exception exRead) {
                new AsServerException(exRead);
            }

            // Collects candidates from both passes (probation and termination); superiors,
            // recipients and the insert step then work on this one list.
            List<Notif_ukonceniPracovnichPomeru> _removeList = new List<Notif_ukonceniPracovnichPomeru>();
            try {
                using (IDataReader _reader = SqlPrikaz.ExecuteReader("SELECT os_cislo, zk_doba, cislo_pom FROM prac_pom WHERE zk_doba IS NOT NULL")) {
                    while (_reader.Read()) {
                        try {
                            // Missing values fall back to -1 and DateTime.MaxValue. The os_cislo >
                            // 0 test drops rows without a personal number, and MaxValue minus one
                            // month never reaches the current time, so a missing date is never
                            // selected.
                            decimal os_cislo = _reader.GetDecimal("os_cislo", -1);
                            DateTime zkDoba = _reader.GetDateTime("zk_doba", DateTime.MaxValue);
                            short cislo_pom = _reader.GetInt16("cislo_pom", -1);
                            // A row qualifies once the current time is within one month of
                            // zk_doba, and also when zk_doba has already passed. Example: zk_doba
                            // 20 days ahead gives zk_doba minus one month in the past, so it is
                            // included; 40 days ahead gives a date still in the future, so it is
                            // not.
                            if (os_cislo > 0 && zkDoba.AddMonths(-1) <= DateTime.Now) {
                                Notif_ukonceniPracovnichPomeru _ukonceni = new Notif_ukonceniPracovnichPomeru();
                                _ukonceni.OsCislo = os_cislo;
                                _ukonceni.DatumPlanovanehoPropusteni = zkDoba;
                                _ukonceni.JeVeZkusebniDobe = true;
                                _ukonceni.CisloPomeru = cislo_pom;
                                _ukonceni.EMailyMzdovych = _eMailyMzdovych;

                                // Zjistit, zda nemá odeslanou šablonu
                                string _sqlCheck = string.Format("SELECT z.odeslano FROM zpravy z, zpr_notif n, zpr_notif_adr a WHERE n.id = z.notif_id AND n.typ = 4 AND a.not_id = n.id AND a.oj = @osc AND n.grupa = {0} ORDER BY z.odeslano DESC", (short)-1);
                                bool _pridat = true; // jestli se má do seznamu přidat
                                using (IDataReader _readerCheck = SqlPrikaz.ExecuteReader(_sqlCheck, new ParametryPrikazu() { new VelmeZo("osc", os_cislo) })) {
                                    while (_readerCheck.Read()) {
                                        // Rows with an empty send time are skipped. The loop stops
                                        // at the first real timestamp, which is the newest because
                                        // of the ORDER BY. The candidate is dropped only if that
                                        // message is less than one month old.
                                        DateTime? odeslano = _readerCheck.GetDateTimeFromString17(0, DateTime.MinValue);
                                        if (odeslano != DateTime.MinValue) {
                                            if (odeslano.Value.AddMonths(1) >= DateTime.Now) {
                                                _pridat = false;
                                            }
                                            break;
                                        }
                                    }
                                }

                                if (_pridat) {
                                    _removeList.Add(_ukonceni);
                                }
                            }
                        } catch (Exception exInner) {
                            // Each row has its own try, so a bad row is recorded and the loop
                            // continues with the next one.
                            new AsServerException(exInner);
                        }
                    }

                    // 2. Končící prac. poměr
                    using (IDataReader _reader2 = SqlPrikaz.ExecuteReader("SELECT os_cislo, datum_ukonc, cislo_pom FROM prac_pom WHERE datum_ukonc IS NOT NULL")) {
                        while (_reader2.Read()) {
                            try {
                                decimal os_cislo = _reader2.GetDecimal("os_cislo", -1);
                                DateTime datumUkonc = _reader2.GetDateTime("datum_ukonc", DateTime.MaxValue);
                                short cislo_pom = _reader2.GetInt16("cislo_pom", -1);
                                // Same test with a two-month lead. Example: datum_ukonc 50 days
                                // ahead is included, 70 days ahead is not.
                                if (os_cislo > 0 && datumUkonc.AddMonths(-2) <= DateTime.Now) {
                                    Notif_ukonceniPracovnichPomeru _ukonceni = new Notif_ukonceniPracovnichPomeru();
                                    _ukonceni.OsCislo = os_cislo;
                                    _ukonceni.DatumPlanovanehoPropusteni = datumUkonc;
                                    _ukonceni.JeVeZkusebniDobe = false;
                                    _ukonceni.CisloPomeru = cislo_pom;
                                    _ukonceni.EMailyMzdovych = _eMailyMzdovych;

                                    // Zjistit, zda nemá odeslanou šablonu
                                    string _sqlCheck2 = string.Format("SELECT z.odeslano FROM zpravy z, zpr_notif n, zpr_notif_adr a WHERE n.id = z.notif_id AND n.typ = 4 AND a.not_id = n.id AND a.oj = @osc AND n.grupa = {0} ORDER BY z.odeslano DESC", (short)-2);
                                    bool _pridat = true; // jestli se má do seznamu přidat
                                    using (IDataReader _readerCheck = SqlPrikaz.ExecuteReader(_sqlCheck2, new ParametryPrikazu() { new VelmeZo("osc", os_cislo) })) {
                                        while (_readerCheck.Read()) {
                                            DateTime? odeslano = _readerCheck.GetDateTimeFromString17(0, DateTime.MinValue);
                                            if (odeslano != DateTime.MinValue) {
                                                // A message in group -2 sent within the last two
                                                // months suppresses the candidate, matching the
                                                // two-month lead above.
                                                if (odeslano.Value.AddMonths(2) >= DateTime.Now) {
                                                    _pridat = false;
                                                }
                                                break;
                                            }
                                        }
                                    }

                                    if (_pridat) {
                                        _removeList.Add(_ukonceni);
                                    }
                                }
                            } catch (Exception exInner) {
                                new AsServerException(exInner);
                            }
                        }

                        // Načíst e-maily nadřízených
                        foreach (var item in _removeList) {
                            ArrayList _nadrizena = new ArrayList();
                            // Najít nadřízené MÍSTO
                            if (NajdiNadrizenaMista.Get(item.OsCislo, item.CisloPomeru, DateTime.Now, ref _nadrizena) > 0) {
                                foreach (int idMeNadrizena in _nadrizena) {
                                    if (idMeNadrizena > 0) {
                                        // Získat konkrétní pracovní poměry daného MÍSTA, které je nadřízené
                                        List<StrPracPom> _nadrizenePomery = AlriDor.Funkce.Prac_pom.GetPomeryPodleMista(idMeNadrizena, DateTime.Now);
                                        if (_nadrizenePomery != null && _nadrizenePomery.Count > 0) {
                                            foreach (var _poměr in _nadrizenePomery) {
                                                if (item.OsCislaNadrizenych == null) {
                                                    item.OsCislaNadrizenych = new List<decimal>();
                                                }
                                                if (!item.OsCislaNadrizenych.Contains(_poměr.OsCislo)) {
                                                    // Přidej osobní číslo nadřízeného pracovníka pro toto MÍSTO
                                                    item.OsCislaNadrizenych.Add(_poměr.OsCislo);
                                                }
                                            }

                                        }
                                    }
                                }
                            }

                            // Načíst e-maily nadřízených
                            if (item.OsCislaNadrizenych != null && item.OsCislaNadrizenych.Count > 0) {
                                foreach (decimal _osCisloNadrizeneho in item.OsCislaNadrizenych) {
                                    // Only contacts whose kind contains the work e-mail label are
                                    // used. Values are trimmed before deduplication, so the same
                                    // address with surrounding spaces counts once.
                                    string _sql2 = "SELECT tel_cislo FROM telefony WHERE os_cislo = @osc AND UPPER(tel_kam) LIKE '%E-MAIL DO PRÁCE%'";
                                    if (item.EMailyNadrizenych == null) {
                                        item.EMailyNadrizenych = new List<string>();
                                    }
                                    using (IDataReader _reader3 = SqlPrikaz.ExecuteReader(_sql2, new ParametryPrikazu() { new VelmeZo("osc", _osCisloNadrizeneho) })) {
                                        while (_reader3.Read()) {
                                            string _eMailNadrizeneho = _reader3.GetString("tel_cislo");
                                            if (_eMailNadrizeneho != null) {
                                                _eMailNadrizeneho = _eMailNadrizeneho.Trim();
                                                if (!item.EMailyNadrizenych.Contains(_eMailNadrizeneho)) {
                                                    item.EMailyNadrizenych.Add(_eMailNadrizeneho);
                                                }
                                            }
                                        }
                                    }
                                }
                            }

                            // Přidáme adresáty
                            foreach (Notif_ukonceniPracovnichPomeru _item in _removeList) {
                                _item.Adresati = new List<Adresat>();
                                var listEMailuNadrizenych = _item?.EMailyNadrizenych ?? new List<string>();
                                foreach (var eMailNadrizeneho in listEMailuNadrizenych) {
                                    // Nadřízený
                                    _item.Adresati.Add(new Adresat() {
                                        Oj_typ = new OrgJednTyp(1),
                                        Oj = _item.OsCislo.ToString(),
                                        Adres = eMailNadrizeneho,
                                    });
                                }
                            }
                        }

                        // Notifications are created before prepareTimer is re-enabled. If an
                        // exception escapes to the catch below, the list built so far is returned
                        // without this re-enable.
                        InsertUkonceniPracovnichPomeruDoNotifAZprav(_removeList);
                        prepareTimer.Enabled = true;
                        return _removeList;
                    }
                }
            } catch (Exception ex) {
                new AsServerException(ex);
                return _removeList;
            }
        }

        /// <summary>
        /// Builds the name, schedule window, group and body for each candidate, then calls
        /// Kontrola. A failure for one item is recorded and the rest continue.
        /// </summary>
        private void InsertUkonceniPracovnichPomeruDoNotifAZprav(List<Notif_ukonceniPracovnichPomeru> listUkonceni) {
            foreach (var _pracPomer in listUkonceni) {
                try {
                    Notif_ukonceniPracovnichPomeru _item = _pracPomer;
                    // Načíst jméno zaměstnance
                    string titul = "", jmeno = "", prijmeni = "", titulZa = "";
                    string sql = @"SELECT titul, jmeno, prijmeni, titul_za FROM z_pracovnici WHERE os_cislo = @osc";
                    // Reads only the first matching row. If none is found, the four name parts
                    // stay empty strings.
                    using (IDataReader reader = SqlPrikaz.ExecuteReader(sql, new ParametryPrikazu() { new VelmeZo("osc", _pracPomer.OsCislo) })) {
                        if (reader.Read()) {
                            titul = reader.GetString("titul", "", true);
                            jmeno = reader.GetString("jmeno", "", true);
                            prijmeni = reader.GetString("prijmeni", "", true);
                            titulZa = reader.GetString("titul_za", "", true);
                        }
                    }
                    _item.Nazev = _item.NazevTypu;
                    _item.Spustit = DateTime.Now;
                    // A period type of 0 and a period of 0 describe a notification that is not
                    // repeated.
                    _item.Perioda_typ = new TypPeriody(0);
                    _item.Perioda = 0;
                    _item.Svatky = 0;
                    // The window starts 1 month (probation) or 2 months (termination) before the
                    // end date, the same leads used for selection. Example: a termination date D
                    // gives Datum_od = D minus two months, Cas_od at midnight of that day and
                    // Cas_do at 23:59:59 on D.
                    int kontrola = _item.JeVeZkusebniDobe ? 1 : 2;
                    DateTime datumOd = _item.DatumPlanovanehoPropusteni.AddMonths(-kontrola);
                    DateTime datumDo = _item.DatumPlanovanehoPropusteni;
                    _item.Datum_od = datumOd;
                    _item.Datum_do = datumDo;
                    _item.Cas_od = new DateTime(datumOd.Year, datumOd.Month, datumOd.Day, 0, 0, 0);
                    _item.Cas_do = new DateTime(datumDo.Year, datumDo.Month, datumDo.Day, 23, 59, 59);
                    _item.Predmet = _item.NazevTypu;
                    // Groups -1 and -2 are what the duplicate checks in
                    // GetUkonceniPracovnichPomeru look for, so changing them there or here breaks
                    // suppression.
                    _item.Grupa = _item.JeVeZkusebniDobe ? (short) -1 : (short) -2;
                    _item.Priorita = -1;
                    _item.Storno = 0;
                    _item.Sql_prikaz = null;
                    // Titles get a leading space only when non-empty, which avoids double spaces.
                    // The date follows the current culture's short format, and the probation
                    // sentence is added only for probation items.
                    _item.Telo = string.Format("Zaměstnanci{0} {1} {2}{3} s osobním číslem {4}, končí pracovní smlouva dne {5}.{6}", titul == "" ? "" : " " + titul, jmeno, prijmeni, titulZa == "" ? "" : " " + titulZa, _item.OsCislo, _item.DatumPlanovanehoPropusteni.ToShortDateString(), _item.JeVeZkusebniDobe ? " Tento zaměstnanec je ve zkušební době." : "");
                    _item.Aktivni = 1;
                    List<Adresat> _cc = new List<Adresat>();
                    try {
                        // Writes the recipient count to the Windows event log under the
                        // application server source. If that write throws, the same text and the
                        // exception go to OLENotifikace.PutToLog instead.
                        System.Diagnostics.EventLog.WriteEntry("AlriDor: Aplikační server (AS)", "Objekty Adresát jsou nastaveny v počtu " + _cc.Count.ToString(), System.Diagnostics.EventLogEntryType.Information);
                    } catch (Exception textException) {
                        OLENotifikace.PutToLog("Objekty Adresát jsou nastaveny v počtu " + _cc.Count.ToString());
                        OLENotifikace.PutToLog(textException, false);
                    }

                    // Adresati is set to _cc, which is empty at this point, so the superior
                    // recipients built in GetUkonceniPracovnichPomeru are not kept on the item.
                    _item.Adresati = _cc;
                    int validation = -1;
                    // Validation starts at -1 and is passed by reference. Its value after the call
                    // is not read here.
                    _item.Kontrola(ref validation);
                } catch (Exception ex) {
                    new AsServerException(ex);
                }
            }
        }

        /// <summary>
        /// Attaches PrepareTimer_Elapsed once more on top of the subscription made in the
        /// constructor.
        /// </summary>
        private void PrepareUkonceniPracovnichPomeru() {
            // timer
            prepareTimer.Elapsed += new System.Timers.ElapsedEventHandler(PrepareTimer_Elapsed);
        }

        /// <summary>
        /// Attaches CoreTimer_Elapsed once more on top of the subscription made in the constructor.
        /// </summary>
        private void StartUkonceniPracovnichPomeru() {
            // timer
            coreTimer.Elapsed += new System.Timers.ElapsedEventHandler(CoreTimer_Elapsed);
        }
    }
}
