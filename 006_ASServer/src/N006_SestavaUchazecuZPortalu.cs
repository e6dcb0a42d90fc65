/*
 * Builds an HTML table of job applicants whose state has system code 111 and whose evid_od is
 * today or earlier, then stores it as a notification addressed to the list in Specifikum8. Start
 * runs only when feature 6 is enabled, the priority is positive and the notification has extended
 * properties. It arms the one-shot jednorazovy timer with a delay in seconds. When that timer
 * fires, the report is built and due messages are sent. If PrvniSpusteni is set, prepareTimer is
 * then started with an interval from GetPrioritaCustom. Prepare builds and sends the same way on
 * direct call.
 */
using AlriDor.AS.ASClasses;
using AlriDor.AS.Extensions;
using AlriDor.AS.Svc;
using AlriDor.Data;
using AlriDor.Zpravy;
using System;
using System.Collections.Generic;
using System.Data;
using System.Text;
using static ASServer.Objects;

namespace ASServer {
    class N006_SestavaUchazecuZPortalu : Notif_noviUchazeciPresWeb, INotifImplementedToAS {
        public ENotifikaceInfoKod kodTypu = ENotifikaceInfoKod.N006SestavaUchazecuZPortalu;

        /// <summary>
        /// Replaced with a new timer in Start once the delay is known; the instance created here is
        /// only a placeholder until then.
        /// </summary>
        public System.Timers.Timer jednorazovy = new System.Timers.Timer();

        public N006_SestavaUchazecuZPortalu() {
            prepareTimer = new System.Timers.Timer();
            coreTimer = new System.Timers.Timer();
            prepareTimer.Elapsed += new System.Timers.ElapsedEventHandler(PrepareTimer_Elapsed);
            coreTimer.Elapsed += new System.Timers.ElapsedEventHandler(CoreTimer_Elapsed);
        }

        private void CoreTimer_Elapsed(object sender, System.Timers.ElapsedEventArgs e) {
        }

        private void PrepareTimer_Elapsed(object sender, System.Timers.ElapsedEventArgs e) {
        }

        public void Start() {
            // Read before the feature check so the same value is used in the condition.
            int priorita = GetPrioritaNotifikaceSKodem(ENotifikaceInfoKod.N006SestavaUchazecuZPortalu);
            if (ASFunkce.MaUvolnene(6) && priorita > 0) {
                // Without extended properties no delay is read and no timer is armed; only an
                // AsServerException is constructed with a message.
                if (GetNotifikaceSKodem(ENotifikaceInfoKod.N006SestavaUchazecuZPortalu).ExtendedProperties) {
                    double? prSpusteni = AsWinService.GetPrioritaPrvniSpusteni(ENotifikaceInfoKod.N006SestavaUchazecuZPortalu);
                    if (prSpusteni != null) {
                        // Values below -1 become one second. Example: -5 becomes 1, giving a 1000
                        // ms delay.
                        if (prSpusteni < -1) { // Je ve vteřinách
                            prSpusteni = 1;
                        }
                        // Converts seconds to milliseconds, so a setting of 30 gives a 30000 ms
                        // delay.
                        jednorazovy = new System.Timers.Timer(prSpusteni.Value * 1000);
                        jednorazovy.Elapsed += Jednorazovy_Elapsed;
                        jednorazovy.Start();
                    }
                } else {
                    new AsServerException("Nepodařilo se úspěšně načíst časový interval pro kod=19");
                }
            }
        }

        /// <summary>
        /// Builds the report and then sends due messages; the order matters because Proccess only
        /// sends messages that already exist.
        /// </summary>
        public void Prepare() {
            GetNoviUchazeciPresWebSestava();
            Proccess();
        }

        /// <summary>
        /// Objects.Init runs first, then each message for kodTypu due at the current time is sent.
        /// The result is always null.
        /// </summary>
        public bool? Proccess() {
            Objects.Init();
            foreach (Zprava _zprava in Notif.GetZpravy(Maker.GetZpravyIds(kodTypu, DateTime.Now, true))) {
                Maker.SendZpravy(_zprava);
            }
            return null;
        }

        private void Jednorazovy_Elapsed(object sender, System.Timers.ElapsedEventArgs e) {
            // AutoReset defaults to true, so stopping first keeps the one-shot timer from firing
            // again while the work below runs.
            jednorazovy.Stop();
            NotifikaceInfo _notifInfo = GetNotifikaceSKodem(ENotifikaceInfoKod.N006SestavaUchazecuZPortalu);
            GetNoviUchazeciPresWebSestava();
            Proccess();
            prepareTimer.Stop();
            if (_notifInfo.PrvniSpusteni != null) {
                // The custom setting is in seconds. prepareTimer is started only when the
                // resulting interval is above zero.
                double priorita = AsWinService.GetPrioritaCustom(ENotifikaceInfoKod.N006SestavaUchazecuZPortalu) * 1000;
                if(priorita > 0) {
                    prepareTimer.Interval = priorita;
                    prepareTimer.Elapsed += new System.Timers.ElapsedEventHandler(PrepareTimer_Elapsed);
                    prepareTimer.Start();
                }
            }
        }

        public System.Timers.Timer prepareTimer { get; set; }

        public System.Timers.Timer coreTimer { get; set; }

        private void GetNoviUchazeciPresWebSestava() {
            // Specifikum8 holds comma-separated addresses, and empty entries are dropped. Entries
            // are not trimmed, so "a, b" yields "a" and " b". If the value is blank, arrAdresati
            // stays null and no recipients are added.
            string strHodnota = GetNotifikaceSKodem(ENotifikaceInfoKod.N006SestavaUchazecuZPortalu).Specifikum8?.Trim();
            string[] arrAdresati = null;
            if (!string.IsNullOrWhiteSpace(strHodnota)) {
                arrAdresati = strHodnota.Split(new char[1] { ',' }, StringSplitOptions.RemoveEmptyEntries);
            }            

            // Column headers in output order; arrHodnot is sized from this array, so adding a
            // column needs a matching value below.
            string[] arrMeno = {
                "Evidenční číslo",
                "Oslovení",
                "Bydliště",
                "Telefon",
                "E-mail",
                "Datum odeslání formuláře",
            };

            // Odeslání dnes
            string _sql = string.Format(@"SELECT u.titul titul, u.jmeno jmeno, u.prijmeni prijmeni, u.titul_za titulZa, u.misto_trv misto, u.tr_ulice ulice, u.tr_cislo cislo, u.psc_trv psc, u.evid_od datumOdeslaniFormulare, u.os_cislo osCislo " +
   " FROM uchazeci u " +
   " INNER JOIN vybriz_stav_uch vr_s_u " +
   " ON u.id_stat = vr_s_u.id_stav AND vr_s_u.sys_kod = 111 " +
   "  AND evid_od <= {0}", SqlPrikaz.DateTimeToString(DateTime.Today));

            StringBuilder _sb = new StringBuilder();
            // HTML header plus the report title; the closing tags are appended only when at least
            // one row was written.
            string _style = "<html><head><title></title><meta content=\"text/html; charset= UTF-8\" http-equiv=\"Content-Type\"></head><body><p>&nbsp;</p><p><strong>Seznam uchazečů</strong></p><div>";
            _sb.Append(_style);
            _sb.Append("<table border=\"0\" style=\"border-collapse:collapse; border-width:0px; width:805px\"><tbody><tr>");
            foreach (string _m in arrMeno) {
                _sb.Append("<td><p>" + _m + "</p></td>");
            }

            _sb.Append("</tr>");
            DateTime dnes = DateTime.Now;
            DateTime zitra = dnes.AddDays(1);
            // Counts written rows; it decides later whether any notification is created.
            int countOdeslání = 0;
            
            try {
                // Applicants are joined to states with sys_kod 111, keeping those with evid_od up
                // to today's date as formatted by SqlPrikaz.DateTimeToString.
                using (IDataReader _reader = SqlPrikaz.ExecuteReader(_sql)) {
                    // One try covers the whole loop, so an exception in any row ends the report
                    // for this run and it is logged as a warning.
                    try {
                        while (_reader.Read()) {
                            string titul = _reader.GetString("titul", true);
                            string jmeno = _reader.GetString("jmeno", true);
                            string prijmeni = _reader.GetString("prijmeni", true);
                            string titulZa = _reader.GetString("titulZa", true);
                            
                            string misto = _reader.GetString("misto", true);
                            string ulice = _reader.GetString("ulice", true);
                            string cislo = _reader.GetString("cislo", true);
                            string psc = _reader.GetString("psc", true);                            
                            
                            DateTime? datumOdeslaniFormulare = _reader.GetDateTime("datumOdeslaniFormulare");

                            decimal? osCislo = _reader.GetDecimal("osCislo");                      
                            // Rows without a personal number are skipped entirely and not counted.
                            if (osCislo != null)
                                {
                                string telDomu = null, eMailTel = null;

                                // Takes the first home e-mail contact for the applicant;
                                // additional matches are ignored.
                                string _sqi = "SELECT tel_cislo FROM u_telefony WHERE os_cislo = @osc AND UPPER(tel_kam) LIKE 'E-MAIL DOMŮ%'";
                                using (IDataReader _readerr = SqlPrikaz.ExecuteReader(
                                    _sqi,
                                    new ParametryPrikazu() { new VelmeZo("osc", osCislo.Value) })) {
                                    if (_readerr.Read()) {
                                        eMailTel = _readerr.GetString(0, true);
                                    }
                                }

                                // Takes the first home phone contact the same way.
                                string _sqy = "SELECT tel_cislo FROM u_telefony WHERE os_cislo = @osc AND UPPER(tel_kam) LIKE 'TELEFON DOMŮ%'";
                                using (IDataReader _readerr = SqlPrikaz.ExecuteReader(
                                    _sqy,
                                    new ParametryPrikazu() { new VelmeZo("osc", osCislo.Value) })) {
                                    if (_readerr.Read()) {
                                        telDomu = _readerr.GetString(0, true);
                                    }
                                }

                                // A null title is left out, but an empty title still adds a space;
                                // Trim later removes spaces only at the edges.
                                string meno = (titul == null ? "" : titul + " ") + jmeno + " " + prijmeni + (titulZa == null ? "" : " " + titulZa);
                                string adresa = "";
                                // There are four cases: street only, place only, both ("street
                                // number, place"), or neither (number alone). The house number is
                                // appended without a separator, so street "Main" and number "5"
                                // give "Main5".
                                if (string.IsNullOrWhiteSpace(misto) && !string.IsNullOrWhiteSpace(ulice)) {
                                    adresa = ulice + (string.IsNullOrWhiteSpace(cislo) ? "" : cislo);
                                } else if (!string.IsNullOrWhiteSpace(misto) && string.IsNullOrWhiteSpace(ulice)) {
                                    adresa = misto + (string.IsNullOrWhiteSpace(cislo) ? "" : cislo);
                                } else if (!string.IsNullOrWhiteSpace(misto) && !string.IsNullOrWhiteSpace(ulice)) {
                                    adresa = ulice + (string.IsNullOrWhiteSpace(cislo) ? "" : cislo) + ", " + misto;
                                } else {
                                    adresa += cislo;
                                }
                                
                                // A postal code is appended after a comma, e.g. "Main5, Town,
                                // 12345".
                                adresa += ((string.IsNullOrWhiteSpace(psc)) ? "" : ", " + psc);

                                // A missing submission date leaves the cell empty; otherwise the
                                // ToShortCustomString extension formats it.
                                string datum = datumOdeslaniFormulare == null ? "" : datumOdeslaniFormulare.ToShortCustomString();
                                string[] arrHodnot = new string[arrMeno.Length];
                                arrHodnot[0] = osCislo.ToString();
                                arrHodnot[1] = meno.Trim();
                                arrHodnot[2] = adresa.Trim();
                                arrHodnot[3] = (telDomu != null) ? telDomu.Trim() : "";
                                arrHodnot[4] = (eMailTel != null) ? eMailTel.Trim() : "";
                                arrHodnot[5] = datum.Trim();
                                _sb = _sb.Append("<tr>");
                                foreach (string _data in arrHodnot) {
                                    // Values are HTML-encoded before insertion; headers are fixed
                                    // strings and are added unencoded.
                                    _sb = _sb.Append("<td><p>" + System.Net.WebUtility.HtmlEncode(_data) + "</p></td>");
                                }

                                _sb = _sb.Append("</tr>");
                                countOdeslání++;
                            }
                        }

                        // A notification is created only when at least one row was written, so no
                        // empty report is sent.
                        if (countOdeslání > 0) {
                            _sb = _sb.Append("</tbody></table></div></body></html>");
                            string _text = _sb.ToString();
                            // The assembled HTML passes through
                            // Objects.TransformTextEmailToHtmlEmail before becoming the body.
                            _text = Objects.TransformTextEmailToHtmlEmail(_text);

                            var notifikace = new Notif_sestavaSUchazeciZPortalu();
                            notifikace.Aktivni = 1;
                            List<Adresat> _odeslatKomu = new List<Adresat>();
                            if (arrAdresati != null) {
                                foreach (string _adresatTxt in arrAdresati) {
                                    // Nastavit odesílání v rámci implicitní grupy
                                    _odeslatKomu.Add(new Adresat() { Adres = _adresatTxt, Typ = 0, Oj = "0", Cil = new CilAdresy(1) });
                                }
                            }
                            notifikace.Adresati = _odeslatKomu;                            

                            // The window runs from midnight today to 23:59:59 tomorrow, so the
                            // report remains sendable over two calendar days.
                            notifikace.Spustit = dnes;
                            notifikace.Datum_od = dnes;
                            notifikace.Datum_do = zitra;
                            notifikace.Cas_od = new DateTime(dnes.Year, dnes.Month, dnes.Day, 0, 0, 0);
                            notifikace.Cas_do = new DateTime(zitra.Year, zitra.Month, zitra.Day, 23, 59, 59);

                            notifikace.Predmet = string.Format("Seznam uchazečů k výběrovým řízením");
                            notifikace.Telo = _text;

                            int validation = -1;
                            // Validation starts at -1 and is passed by reference. Its value after
                            // the call is not read here.
                            notifikace.Kontrola(ref validation);
                        }
                    } catch (Exception ex) {
                        // Row-level failures and failures opening the main query are both logged
                        // as warnings, not errors.
                        new AsServerException(ex, System.Diagnostics.EventLogEntryType.Warning);
                    }
                }
            } catch (Exception exBigg) {
                new AsServerException(exBigg, System.Diagnostics.EventLogEntryType.Warning);
            }            
        }

        /// <summary>
        /// Attaches PrepareTimer_Elapsed once more on top of the subscription made in the
        /// constructor.
        /// </summary>
        private void PrepareNoviUchazeciPresWebSestava() {
            // timer
            prepareTimer.Elapsed += new System.Timers.ElapsedEventHandler(PrepareTimer_Elapsed);
        }
    }
}
