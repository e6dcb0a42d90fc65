/*
 * Finds candidates whose consent to keeping their personal data in the selection process ends
 * within a configured number of days, and queues one e-mail notification per candidate with a
 * renewal link. Start arms a one-shot timer for the first run. When it fires, Jednorazovy_Elapsed
 * runs GetUchazeciSUkoncenimSouhlasu and Proccess and may then start prepareTimer with the
 * configured cycle. GetUchazeciSUkoncenimSouhlasu reads matching candidates, skips those already
 * notified within the same window, collects e-mail, link and names, and passes the list to
 * ZprocesujN011, which turns each entry into a notification record. All steps read the same
 * notification settings by the N011 code, and Prepare runs the same two steps on demand.
 */
using AlriDor.AS.ASClasses;
using AlriDor.AS.Svc;
using AlriDor.Data;
using AlriDor.Zpravy;
using System;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics;
using System.Text;
using static ASServer.Objects;

namespace ASServer
{
    class N011_NoviUchazeciPresWeb : Notif_noviUchazeciPresWeb, INotifImplementedToAS
    {
        /// <summary>
        /// One-shot timer for the first run, created by Start; its handler stops it before doing
        /// any work, so each Start leads to a single first run.
        /// </summary>
        private System.Timers.Timer jednorazovy;
        /// <summary>
        /// Notification type that Proccess passes to Maker to get the ids of the messages due now.
        /// </summary>
        public ENotifikaceInfoKod kodTypu = Objects.ENotifikaceInfoKod.N011ProdlouzeniSouhlasuSeZpracOsUdaju;

        /// <summary>
        /// Both timers get their Elapsed handlers here; within this class only prepareTimer is
        /// started, and only in Jednorazovy_Elapsed after its interval is set.
        /// </summary>
        public N011_NoviUchazeciPresWeb()
        {
            this.prepareTimer = new System.Timers.Timer();
            this.coreTimer = new System.Timers.Timer();
            this.prepareTimer.Elapsed += PrepareTimer_Elapsed;
            this.coreTimer.Elapsed += CoreTimer_Elapsed;
        }

        private void CoreTimer_Elapsed(object sender, System.Timers.ElapsedEventArgs e)
        {

        }

        private void PrepareTimer_Elapsed(object sender, System.Timers.ElapsedEventArgs e)
        {

        }

        public void Start()
        {
            int priorita = Objects.GetPrioritaNotifikaceSKodem(Objects.ENotifikaceInfoKod.N011ProdlouzeniSouhlasuSeZpracOsUdaju);
            // Work is scheduled only when module 11 is enabled and the notification has a positive
            // priority.
            if (ASFunkce.MaUvolnene(11) && priorita > 0)
            {
                // With extended properties, the first-run delay in seconds comes from the service.
                // A null delay arms no timer, and values below -1 are replaced by 1 second; a
                // delay of 120, for example, gives a 120000 ms timer.
                if (Objects.GetNotifikaceSKodem(Objects.ENotifikaceInfoKod.N011ProdlouzeniSouhlasuSeZpracOsUdaju).ExtendedProperties == true)
                {
                    double? prvniSpustDouble = AsWinService.GetPrioritaPrvniSpusteni(ENotifikaceInfoKod.N011ProdlouzeniSouhlasuSeZpracOsUdaju);
                    if (prvniSpustDouble != null)
                    {
                        if (prvniSpustDouble < -1)
                        {
                            prvniSpustDouble = 1;
                        }
                        jednorazovy = new System.Timers.Timer(Convert.ToDouble(prvniSpustDouble) * 1000);
                        jednorazovy.Elapsed += Jednorazovy_Elapsed;
                        jednorazovy.Start();
                    }
                }
                else
                {
                    // The exception object is created but not thrown, so Start goes on to the next
                    // check.
                    AsServerException sve = new AsServerException("Nepodařilo se úspěšně načíst časový interval pro kod=19");
                }
            }
            // Same module and priority check as above; this step only subscribes the prepare
            // handler and does not start prepareTimer.
            if (ASFunkce.MaUvolnene(Convert.ToInt16(11)) && Objects.GetPrioritaNotifikaceSKodem(Objects.ENotifikaceInfoKod.N011ProdlouzeniSouhlasuSeZpracOsUdaju) > 0)
            {
                PrepareNoviUchazeciPresWeb();
            }
        }

        //+ per. AS infrastruktury   --- prepare()
        public void Prepare()
        {
            // Same order as the one-shot timer: first queue records for expiring consents, then
            // handle the messages due now.
            GetUchazeciSUkoncenimSouhlasu();
            Proccess();
        }

        //+ per. AS infrastruktury    --- process()
        public bool? Proccess()
        {
            // Objects.Init runs before the lookup of messages Maker lists for kodTypu at the
            // current time; the method returns null in every case.
            Objects.Init();
            {
                foreach (Zprava zprava in Notif.GetZpravy(Maker.GetZpravyIds(kodTypu, DateTime.Now)))
                {

                };
            };
            return null;
        }

        public System.Timers.Timer prepareTimer { get; set; }

        public System.Timers.Timer coreTimer { get; set; }

        private void Jednorazovy_Elapsed(object sender, System.Timers.ElapsedEventArgs e)
        {
            // Stopping first keeps the one-shot timer from firing again while the work runs.
            this.jednorazovy.Stop();
            Objects.NotifikaceInfo n = Objects.GetNotifikaceSKodem(Objects.ENotifikaceInfoKod.N011ProdlouzeniSouhlasuSeZpracOsUdaju);

            GetUchazeciSUkoncenimSouhlasu();
            Proccess();

            // The cycle is set up only when the settings carry a first-run value. The custom
            // priority is in seconds, so 300 gives a 300000 ms interval; zero or a negative value
            // leaves prepareTimer stopped.
            prepareTimer.Stop();
            if (n.PrvniSpusteni.HasValue)
            {
                double cycleTime = AsWinService.GetPrioritaCustom(Objects.ENotifikaceInfoKod.N011ProdlouzeniSouhlasuSeZpracOsUdaju) * 1000;
                if (cycleTime > 0)
                {
                    prepareTimer.Interval = cycleTime;
                    prepareTimer.Elapsed += PrepareTimer_Elapsed;
                    prepareTimer.Start();
                }
            }
        }

        private void PrepareNoviUchazeciPresWeb()
        {
            // Subscribes PrepareTimer_Elapsed to prepareTimer without setting an interval or
            // starting it.
            this.prepareTimer.Elapsed += PrepareTimer_Elapsed;
        }

        /// <summary>
        /// Builds the list of candidates to warn and hands it to ZprocesujN011. The
        /// delivered-message check and the e-mail lookup run once for each candidate row that falls
        /// inside the window.
        /// </summary>
        private void GetUchazeciSUkoncenimSouhlasu()
        {
            Objects.NotifikaceInfo n = Objects.GetNotifikaceSKodem(Objects.ENotifikaceInfoKod.N011ProdlouzeniSouhlasuSeZpracOsUdaju);
            List<AsWinService.N011Data> vygenerovanaPismaData = new List<AsWinService.N011Data>();

            int pocetDniPredVyprsenimPromuNaVarovani;
            // Specifikum1 holds the warning window in days. Text that is not an integer gives 0,
            // so that only consents that ended before today qualify.
            if (!int.TryParse(n.Specifikum1.Trim(), out pocetDniPredVyprsenimPromuNaVarovani))
                pocetDniPredVyprsenimPromuNaVarovani = 0;

            // Today's date at midnight serves both as the @now parameter of the evidence-period
            // filter and as the base of the window check.
            DateTime datumASCas = DateTime.Today;
            // Selects candidates in status rows with sys_kod 111 whose evidence period covers
            // today, with open ends allowed, and who have a consent date.
            string sqlTextNedoruceno = @"SELECT u.os_cislo, u.jmeno, u.prijmeni, u.titul, u.ulice_trv, u.misto_trv, u.evid_od, u.evid_do, u.dat_souhl101
                FROM uchazeci u, vybriz_stav_uch s
                WHERE s.sys_kod = 111
                AND s.id_stav = u.id_stat
                AND (evid_od IS NULL OR evid_od <= @now)
                AND (evid_do IS NULL OR evid_do >= @now)
                AND dat_souhl101 IS NOT NULL";

            ParametryPrikazu parametryNedoruceno = new ParametryPrikazu()
            {
                new VelmeZo("now", SqlPrikaz.DateTimeToString(datumASCas))
            };

            using (IDataReader readerNedoruceno = SqlPrikaz.ExecuteReader(sqlTextNedoruceno, parametryNedoruceno))
            while (readerNedoruceno.Read())
            {
                // Any error while handling one row, including a null personal number in the cast
                // below, is caught at the end of the loop, and reading moves on to the next
                // candidate.
                try
                {
                    decimal os_cislo = (decimal)GetNullOrData.GetDecimal(readerNedoruceno, 0);
                    string prijmeni = GetNullOrData.GetString(readerNedoruceno, 2, true);

                    string jmeno = GetNullOrData.GetString(readerNedoruceno, 1, true);
                    string titul = GetNullOrData.GetString(readerNedoruceno, 3, true);
                    string ulice = GetNullOrData.GetString(readerNedoruceno, 4, true);
                    string obec = GetNullOrData.GetString(readerNedoruceno, 5, true);
                    string evidOd = GetNullOrData.GetString(readerNedoruceno, 6, true);
                    // Missing evidence dates default to the widest range: MinValue for the start
                    // and MaxValue for the end.
                    DateTime evidOd_datumCas = DateTime.MinValue;
                    if(!String.IsNullOrEmpty(evidOd))
                        evidOd_datumCas = SqlPrikaz.StringToDateTime(evidOd);


                    string evidDo = GetNullOrData.GetString(readerNedoruceno, 7, true);
                    DateTime evidDo_datumCas = DateTime.MaxValue;
                    if (!String.IsNullOrEmpty(evidDo))
                        evidDo_datumCas = SqlPrikaz.StringToDateTime(evidDo);

                    string datSouhlasem = GetNullOrData.GetString(readerNedoruceno, 8, true);
                    // A missing consent date defaults to MaxValue, which makes the window check
                    // below false; the query already excludes such rows.
                    DateTime datSouhlasemDatum = DateTime.MaxValue;
                    if (!String.IsNullOrEmpty(datSouhlasem))
                        datSouhlasemDatum = SqlPrikaz.StringToDateTime(datSouhlasem);

                    // A consent qualifies when it ends before today plus the window. With
                    // Specifikum1 = 30, a consent ending 20 days from today qualifies, while one
                    // ending 40 days from today does not; a consent that has already ended also
                    // qualifies.
                    if (datumASCas.AddDays(pocetDniPredVyprsenimPromuNaVarovani) > datSouhlasemDatum)
                    {
                        bool dorucenoVPosledniLhute = false;
                        //Zjistím, kdy jsme mu zasílali poslední zprávu v databázi zpráv. Pokud to bylo před více než X dny, pošlu.
                        string sqlTextDoruceno = @"SELECT z.vlozeno
                        FROM zpr_notif_adr a, zpravy z
                        WHERE oj = @os_cislo
                        AND a.not_id IN (SELECT id FROM zpr_notif WHERE typ = 11)
                        AND a.not_id = z.notif_id
                        AND z.chyba IS NULL
                        AND stav = 0
                        ORDER BY z.id DESC";

                        ParametryPrikazu parametryDoruceno = new ParametryPrikazu()
                        {
                            new VelmeZo("os_cislo", os_cislo)
                        };

                        // Only the newest row is read: the latest error-free message with stav 0
                        // sent to this personal number under a notification of type 11.
                        using (IDataReader readerDoruceno = SqlPrikaz.ExecuteReader(sqlTextDoruceno, parametryDoruceno))
                        {
                            if (readerDoruceno.Read())
                            {
                                string vlozeno = GetNullOrData.GetString(readerDoruceno, 0, true);
                                if (!string.IsNullOrEmpty(vlozeno))
                                {
                                    DateTime vlozenoDate = AlriDor.Funkce.F_DateTime.String17ToDateTime(vlozeno);
                                    // The candidate counts as already notified when the last
                                    // message was inserted no more than the window ago. With a
                                    // 30-day window, a message from 10 days ago blocks a new one,
                                    // because 10 days ago plus 30 is still after today; one from
                                    // 40 days ago does not.
                                    if (vlozenoDate.Date.AddDays(pocetDniPredVyprsenimPromuNaVarovani) >= datumASCas.Date)
                                    {
                                        dorucenoVPosledniLhute = true;
                                    }
                                }
                            }
                        }
                        if (!dorucenoVPosledniLhute)
                        {       
                            string email = null;
                            string url = null;

                            //Načtu e-mail.
                            string sqlText = @"SELECT t.tel_cislo FROM u_telefony t WHERE t.os_cislo = @os_cislo AND UPPER(t.tel_kam) LIKE 'E-MAIL DOMŮ%'";

                            ParametryPrikazu parametry = new ParametryPrikazu()
                            {
                                new VelmeZo("os_cislo", os_cislo)
                            };

                            // Takes the first non-empty contact whose type, upper-cased, starts
                            // with 'E-MAIL DOMŮ'; the renewal link is fetched only once such an
                            // address is found.
                            using (IDataReader reader = SqlPrikaz.ExecuteReader(sqlText, parametry))
                            {
                                bool dataNactena = false;
                                while (reader.Read() && !dataNactena)
                                {
                                    email = GetNullOrData.GetString(reader, 0, true);
                                    if (!String.IsNullOrEmpty(email))
                                    {
                                        dataNactena = true;
                                        try
                                        {
                                            // A failure to build the link leaves url null, so this
                                            // candidate gets no notification; the exception is
                                            // wrapped with Warning level and not rethrown.
                                            url = AlriDor.Uchazeci.Uchazec.GetUrl_ProdlouzeniSouhlasuSEvidenci(os_cislo);
                                        }
                                        catch (Exception ex)
                                        {
                                            AsServerException sve = new AsServerException(ex, EventLogEntryType.Warning);
                                        }
                                    }
                                }
                            }

                            // Both an address and a link must be non-blank. Both are trimmed,
                            // while the names may stay null.
                            if (!string.IsNullOrWhiteSpace(email) && !string.IsNullOrWhiteSpace(url))
                            {
                                AsWinService.N011Data data = new AsWinService.N011Data();
                                data.Email = email.Trim();
                                data.Url = url.Trim();
                                data.Os_Cislo = os_cislo;
                                data.KonecSouhlasu = datSouhlasemDatum;
                                data.Jmeno = jmeno?.Trim();
                                data.Prijmeni = prijmeni?.Trim();
                                data.Titul = titul?.Trim();
                                vygenerovanaPismaData.Add(data);
                            }
                        }
                    }
                }
                catch (Exception)
                {
                }

            }

            // Runs once after the reader is closed; with an empty list nothing is queued.
            ZprocesujN011(vygenerovanaPismaData);
        }

        /// <summary>
        /// Turns each collected candidate into a one-off notification record. cas is read once, so
        /// every record in one call shares the same start time and window.
        /// </summary>
        private void ZprocesujN011(List<AsWinService.N011Data> listVyhovujicich)
        {
            DateTime cas = DateTime.Now;
            DateTime zejtra = cas.AddDays(1);

            foreach (var dataTridy in listVyhovujicich)
            {
                try
                {
                    Notif_noviUchazeciPresWeb obj = new Notif_noviUchazeciPresWeb();
                    obj.Nazev = obj.NazevTypu;
                    obj.Spustit = cas;
                    // No repetition: period type 0 and period 0. The record is valid from now
                    // until the same time tomorrow, and its time window runs from midnight today
                    // to 23:59:59 tomorrow.
                    obj.Perioda_typ = new TypPeriody(0);
                    obj.Perioda = 0;
                    obj.Svatky = 0;
                    obj.Datum_od = cas;
                    obj.Datum_do = zejtra;
                    obj.Cas_od = new DateTime(cas.Year, cas.Month, cas.Day, 0, 0, 0);
                    obj.Cas_do = new DateTime(zejtra.Year, zejtra.Month, zejtra.Day, 23, 59, 59);
                    obj.Predmet = obj.NazevTypu;
                    obj.Grupa = 0;
                    obj.Priorita = -1;
                    obj.Storno = 0;
                    obj.Sql_prikaz = null;
                    // The HTML body holds the consent end date in the current culture's short date
                    // format and the renewal link as both target and text.
                    obj.Telo = "Dne " + dataTridy.KonecSouhlasu.ToShortDateString() + " Vám končí souhlas s evidencí osobních údajů u výběrového řízení. Znovu obnovte tento souhlas na odkaze <a href=\"" + dataTridy.Url + "\">" + dataTridy.Url + "</a>";
                    obj.Aktivni = 1;
                    obj.Os_Cislo = dataTridy.Os_Cislo;

                    List<Adresat> ad = new List<Adresat>();
                    // One recipient per record: the candidate's e-mail, with Oj set to the
                    // personal number as text.
                    ad.Add(new Adresat() {
                        Adres = dataTridy.Email, 
                        Typ = 0, 
                        Oj = dataTridy.Os_Cislo.ToString(),
                        Cil = new CilAdresy(1)
                    });

                    obj.Adresati = ad;
                    int s = -1;
                    // Kontrola receives s = -1 by reference. An exception from any record is
                    // wrapped with Warning level, and the loop goes on with the next candidate.
                    obj.Kontrola(ref s);
                }
                catch (Exception ex)
                {
                    AsServerException sve = new AsServerException(ex, EventLogEntryType.Warning);
                }
            }
        }
    }
}
