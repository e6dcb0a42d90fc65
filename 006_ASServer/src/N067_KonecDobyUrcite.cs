/*
 * Finds employment records whose end date falls within a configured number of days, and creates
 * and sends notifications of type 67 about them. Start arms a one-shot timer after the configured
 * first-run delay. Its handler prepares and sends once, then may start prepareTimer, whose ticks
 * call Prepare for the same prepare-then-send pair. PrepareMessagesKonecDobyUrcite reads the
 * notification settings, queries employment records, skips employees already recorded for today,
 * and builds either one message per employee or one summary for a fixed address list. Proccess
 * then fetches messages of this type through Maker and sends each with the customer name prefixed
 * to the subject.
 */
using AlriDor;
using AlriDor.Data;
using AlriDor.AS.Svc;
using static ASServer.Objects;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;
using System.Timers;
using AlriDor.AS.ASClasses;
using AlriDor.Zpravy;

namespace ASServer
{
    class N067_KonecDobyUrcite : Notif_ukonceniDobyUrcite, INotifImplementedToAS
    {
        /// <summary>
        /// One-shot timer for the first run. Start creates it and its own handler stops it, so the
        /// first run fires once.
        /// </summary>
        private Timer jednorazovy;

        /// <summary>
        /// Repeating timer for later runs. Jednorazovy_Elapsed sets its interval and starts it, and
        /// each tick calls Prepare.
        /// </summary>
        public Timer prepareTimer { get; set; }

        public Timer coreTimer { get; set; }

        /// <summary>
        /// Message type that Proccess passes to Maker.GetZpravyIds to pick which messages to send.
        /// </summary>
        public ENotifikaceInfoKod kodTypu = ENotifikaceInfoKod.N067KonecDobyUrcite;

        /// <summary>
        /// Only wires the handlers; no timer runs until Start is called.
        /// </summary>
        public N067_KonecDobyUrcite()
        {
            prepareTimer = new Timer();
            coreTimer = new Timer();
            prepareTimer.Elapsed += PrepareTimer_Elapsed;
            coreTimer.Elapsed += CoreTimer_Elapsed;
        }

        private void CoreTimer_Elapsed(object sender, ElapsedEventArgs e)
        {

        }

        private void PrepareTimer_Elapsed(object sender, ElapsedEventArgs e)
        {
            Prepare();
        }

        public void Start()
        {
            // Nothing is scheduled unless ASFunkce.MaUvolnene(67) returns true and the
            // notification's priority is positive.
            var priorita = Objects.GetPrioritaNotifikaceSKodem(ENotifikaceInfoKod.N067KonecDobyUrcite);
            if(ASFunkce.MaUvolnene(67) && priorita> 0)
            {
                if (Objects.GetNotifikaceSKodem(ENotifikaceInfoKod.N067KonecDobyUrcite).ExtendedProperties)
                {
                    // Delay before the first run, in seconds. A null value returns without
                    // creating any timer, so the notification never runs.
                    double? cas = AsWinService.GetPrioritaPrvniSpusteni(ENotifikaceInfoKod.N067KonecDobyUrcite);
                    if (cas != null)
                    {
                        // Delays under one second are raised to one. For example, 0.2 becomes 1
                        // and gives a 1000 ms timer.
                        if (cas < 1)
                            cas = 1;
                        jednorazovy = new Timer((cas.Value * 1000));
                        jednorazovy.Elapsed += Jednorazovy_Elapsed;
                        jednorazovy.Start();
                    }
                    else
                        return;
                }
                else
                    new AsServerException("Nepodařilo se úspěšně načíst časový interval pro kod=67");
            }
        }

        private void Jednorazovy_Elapsed(object sender, ElapsedEventArgs e)
        {
            // System.Timers.Timer repeats by default, so stopping it here keeps the first run from
            // firing again.
            jednorazovy.Stop();
            var n =  GetNotifikaceSKodem(ENotifikaceInfoKod.N067KonecDobyUrcite);
            PrepareMessagesKonecDobyUrcite();
            this.Proccess();
            // Stopped before any restart so the new interval takes effect. It also stays stopped
            // when no repeat is configured.
            prepareTimer.Stop();
            // A repeating schedule is set up only when PrvniSpusteni is set. Otherwise only this
            // single run happens.
            if (n.PrvniSpusteni != null)
            {
                var cas = AsWinService.GetPrioritaCustom(ENotifikaceInfoKod.N067KonecDobyUrcite) * 1000; //get intervalu z nastaveni priority daneho notifikacniho pravidla
                // The setting is converted from seconds to milliseconds, so 3600 gives 3,600,000
                // ms. A value of zero or less leaves prepareTimer stopped.
                if (cas > 0)
                {
                    prepareTimer.Interval = cas;
                    prepareTimer.Start();
                }
            }
        }

        //pripravovani probiha 1xza dan (15 a 1 den v mesici)
        public void Prepare()
        {
            // Only the day of the month is used here, for the customer check below.
            DateTime now = DateTime.Now;
            // For BRIVONIA_GROUP preparation runs only on the 1st and 15th of the month; for every
            // other customer it runs on each tick of prepareTimer.
            if (Zakaznik.IsCurrent("BRIVONIA_GROUP") == false || (now.Day == 1 || now.Day == 15))
            {
                PrepareMessagesKonecDobyUrcite();
                this.Proccess();
            }
                
        }

        /// <summary>
        /// Sends whatever Maker.GetZpravyIds returns for this type and the current time, so it can
        /// run after any preparation step. It always returns null.
        /// </summary>
        public bool? Proccess() //odesilani vcetne processu
        {
            // Objects.Init is called on every send before any messages are read.
            Objects.Init();
            var listNotifikaci = Notif.GetZpravy(Maker.GetZpravyIds(kodTypu, DateTime.Now, true));
            foreach (var notifikace in listNotifikaci)
            {
                // The subject becomes "<customer name> - <message subject>". For example, customer
                // "C" and subject "S" give "C - S".
                string predmetMessage = $"{Zakaznik.GetNazev()} - {notifikace.Predmet}";
                Maker.SendZpravy(notifikace, predmetMessage);
            }
            return null;
        }

        private void PrepareMessagesKonecDobyUrcite()
        {
            // Stays -1 and becomes Os_Cislo of the summary message, which is not tied to a single
            // employee.
            int os_cislo = -1;
            var notifData = Objects.GetNotifikaceSKodem(ENotifikaceInfoKod.N067KonecDobyUrcite);

            // Specifikum1 is the look-ahead horizon n in days; text that does not parse gives 0.
            // Specifikum2 to 4 are the start time of the send window, defaulting to 00:00:00.
            // Specifikum5 to 7 are the end time, defaulting to 23:59:59. Each is trimmed before
            // parsing. Values outside valid clock ranges make the DateTime constructors below
            // throw.
            if (!int.TryParse(notifData.Specifikum1.Trim(), out int n))
                n = 0;
            if (!int.TryParse(notifData.Specifikum2.Trim(), out int h))
                h = 0;
            if (!int.TryParse(notifData.Specifikum3.Trim(), out int m))
                m = 0;
            if (!int.TryParse(notifData.Specifikum4.Trim(), out int s))
                s = 0;
            if (!int.TryParse(notifData.Specifikum5.Trim(), out int hdo))
                hdo = 23;
            if (!int.TryParse(notifData.Specifikum6.Trim(), out int mdo))
                mdo = 59;
            if (!int.TryParse(notifData.Specifikum7.Trim(), out int sdo))
                sdo = 59;
            // Specifikum8 picks the mode. When it is empty, each employee gets a message at their
            // own address. Otherwise it is a comma-separated list of recipients for one summary
            // message. Entries are not trimmed, so "a, b" gives "a" and " b".
            string specifikum8 = notifData.Specifikum8?.Trim();
            string[] emailsSpecifikum8 = null;
            bool odeslatSpecifikum8 = false;
            if (string.IsNullOrWhiteSpace(specifikum8)) //v případě, že nastavení nemá vyplněno 
                odeslatSpecifikum8 = true;
            else
            {
                odeslatSpecifikum8 = false;
                emailsSpecifikum8 = specifikum8.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
            }
            DateTime den = DateTime.Now;
            // Collects matching rows while the reader is open. Messages are built from it only
            // after the reader's using block ends.
            List<Data> listPomery = new List<Data>();

            Notif_ukonceniDobyUrcite notKon = new Notif_ukonceniDobyUrcite();

            var now = DateTime.Now;
            //datumDo - pro časové období
            var datumDo = now.AddDays(1);
                                          
            string sql;
            if (odeslatSpecifikum8)
            {
                // Left join keeps employees without a work e-mail; their message gets a null
                // address. The BRIVONIA_GROUP variant uses an inner join with druh_pom = 1, so
                // only those rows with a work e-mail are read.
                sql = $"SELECT p.os_cislo, cislo_pom, datum_ukonc, tel_cislo FROM prac_pom p LEFT JOIN telefony t ON p.os_cislo = t.os_cislo AND UPPER(tel_kam) LIKE 'E-MAIL DO PRÁCE%' ORDER BY datum_ukonc DESC";
                if(Zakaznik.IsCurrent("BRIVONIA_GROUP"))
                    sql = $"SELECT p.os_cislo, cislo_pom, datum_ukonc, tel_cislo FROM prac_pom p, telefony t where p.os_cislo = t.os_cislo and p.druh_pom = 1 and UPPER(tel_kam) LIKE 'E-MAIL DO PRÁCE%' ORDER BY datum_ukonc DESC";

                using (IDataReader resultSet = SqlPrikaz.ExecuteReader(sql))
                {
                    while (resultSet.Read())
                    {
                        decimal? os_cislo_ = resultSet.GetDecimal(0);
                        Int16? cislo_pom = resultSet.GetInt16("cislo_pom");
                        // A missing end date is read as DateTime.MaxValue, and the check below
                        // then excludes that row.
                        DateTime datum_ukonc = resultSet.GetDateTime("datum_ukonc", DateTime.MaxValue);
                        string email = resultSet.GetString("tel_cislo", true);

                        // Keeps end dates from today through n days ahead. With n = 7, an end date
                        // 7 days away at midnight passes, because shifting it back 7 days reaches
                        // today's midnight, which is not later than now. An end date 8 days away
                        // fails. An end date earlier than today fails the second test.
                        if (datum_ukonc != DateTime.MaxValue && datum_ukonc.AddDays(-n) <= den && datum_ukonc.Date >= den.Date && os_cislo_ != null)
                        {
                            // Today's date as a four-digit year, then two-digit month and day,
                            // joined by hyphens, matching the datum_od text in the query below.
                            string datum = now.Year.ToString("D4") + "-" + now.Month.ToString("D2") + "-" + now.Day.ToString("D2");

                            // An employee who already has a type-67 row in zpr_notif dated today
                            // is skipped, so runs later the same day add nothing for them.
                            if (SqlPrikaz.ExecuteScalarInt32($"SELECT COUNT(id) FROM zpr_notif WHERE typ = 67 AND os_cislo = {os_cislo_.Value} AND datum_od = '{datum}'", 0) == 0)
                            {
                                listPomery.Add(new Data() { Os_Cislo = os_cislo_.Value, Cislo_Pom = cislo_pom, Email = email, KonecZkDoby = datum_ukonc });
                            }
                        }
                    }
                }
                foreach (Data dataEmail in listPomery)
                {
                    Notif_ukonceniDobyUrcite zkDoba = new Notif_ukonceniDobyUrcite()
                    {
                        Spustit = now,
                        Perioda_typ = new AlriDor.Zpravy.TypPeriody(0),
                        Perioda = 0,
                        Svatky = 0,
                        Datum_od = now,
                        Datum_do = datumDo,
                        Cas_od = new DateTime(now.Year, now.Month, now.Day, h, m, s),
                        Cas_do = new DateTime(datumDo.Year, datumDo.Month, datumDo.Day, hdo, mdo, sdo),
                        Grupa = 0,
                        Priorita = -1,
                        Storno = 0,
                        Sql_prikaz = null,
                        Telo = $"Dne {dataEmail.KonecZkDoby.ToShortDateString()} Vám končí doba určitá"
                    };
                    // Set after construction because an object initializer cannot read a property
                    // of the object it is building.
                    zkDoba.Nazev = zkDoba.NazevTypu;
                    zkDoba.Predmet = zkDoba.NazevTypu;
                    // For BRIVONIA_GROUP the employment number is never printed, even when
                    // present.
                    if (dataEmail.Cislo_Pom != null && Zakaznik.IsCurrent("BRIVONIA_GROUP") == false)
                        zkDoba.Telo += $" na pracovním poměru číslo {dataEmail.Cislo_Pom.Value}.";
                    else
                        zkDoba.Telo += ".";
                    zkDoba.Aktivni = 1;
                    zkDoba.Os_Cislo = dataEmail.Os_Cislo;


                    var adresati = new List<Adresat>();
                    // Exactly one addressee per message: the employee's address from the query,
                    // with the employee number as Oj.
                    adresati.Add(new Adresat() { Adres = dataEmail.Email, Typ = 0, Oj = dataEmail.Os_Cislo.ToString(), Cil = new AlriDor.Zpravy.CilAdresy(1) });
                    zkDoba.Adresati = adresati;
                    // Kontrola gets the message with kodNot passed by reference; the value it
                    // holds afterwards is not read here.
                    var kodNot = -1;
                    zkDoba.Kontrola(ref kodNot);
                }
            }
            else
            {
                string sql2;

                if (Zakaznik.IsCurrent("BRIVONIA_GROUP"))
                {
                    // This variant also requires no exit date (datum_vystupu IS NULL) and druh_pom
                    // = 1. The other customers get every employment record joined to its employee.
                    sql2 = $"SELECT pp.os_cislo, pp.cislo_pom, pp.datum_ukonc, p.titul, p.jmeno, p.prijmeni, p.titul_za FROM prac_pom pp, pracovnici p WHERE pp.os_cislo = p.os_cislo and p.datum_vystupu IS NULL AND pp.druh_pom = 1 ORDER BY pp.datum_ukonc DESC, p.prijmeni, p.jmeno, p.titul_za, p.titul";
                }
                else
                    sql2 = $"SELECT pp.os_cislo, pp.cislo_pom, pp.datum_ukonc, p.titul, p.jmeno, p.prijmeni, p.titul_za FROM prac_pom pp, pracovnici p WHERE pp.os_cislo = p.os_cislo ORDER BY pp.datum_ukonc DESC, p.prijmeni, p.jmeno, p.titul_za, p.titul";

                using (IDataReader resultSet = SqlPrikaz.ExecuteReader(sql2))
                {
                    while (resultSet.Read())
                    {
                        decimal? os_cislo_ = resultSet.GetDecimal(0);
                        Int16? cislo_pom = resultSet.GetInt16(1);
                        DateTime datum_ukonc = resultSet.GetDateTime(2, DateTime.MaxValue);
                        string titul = resultSet.GetString(3, true);
                        string jmeno = resultSet.GetString(4, true);
                        string prijmeni = resultSet.GetString(5, true);
                        string titul_za = resultSet.GetString(6, true);

                        // Same date window and same-day check as the per-employee branch, but the
                        // name columns are kept for the summary text.
                        if (datum_ukonc != DateTime.MaxValue && datum_ukonc.AddDays(-n) <= den && datum_ukonc.Date >= den.Date && os_cislo_ != null)
                        {
                            string datum = now.Year.ToString("D4") + "-" + now.Month.ToString("D2") + "-" + now.Day.ToString("D2");
                            if (SqlPrikaz.ExecuteScalarInt32($"SELECT COUNT(id) FROM zpr_notif WHERE typ = 67 AND os_cislo = {os_cislo_.Value} AND datum_od = '{datum}'", 0) == 0)
                            {
                                listPomery.Add(new Data() { Os_Cislo = os_cislo_.Value, Cislo_Pom = cislo_pom, KonecZkDoby = datum_ukonc, Titul = titul, Jmeno = jmeno, Prijmeni = prijmeni, TitulZa = titul_za });
                            }
                        }
                    }
                }
                var sb = new StringBuilder();
                // When no employee matches, the run ends without any message if the notification's
                // Kod is in AsWinService.doNotSendDefault. Otherwise a single message states that
                // nobody's term ends within n days.
                if (listPomery == null || listPomery.Count == 0)
                {
                    bool preskocitOdeslani = AsWinService.doNotSendDefault.Contains(notifData.Kod);  //pokud se v listu povolenych nuluju naleze
                    if (preskocitOdeslani)
                        return; //rovnou return odesilani se preskakuji
                    sb = new StringBuilder($"V horizontu {n} dnů nekončí doba určitá žádnému ze zaměstnanců.");
                }
                else
                {
                    foreach (Data data in listPomery)
                    {
                        // Null name parts interpolate as empty strings, and Trim removes only the
                        // outer spaces. For example, a null Titul and TitulZa with name parts "A"
                        // and "B" give "A B".
                        string celejmeno = $"{data.Titul} {data.Jmeno} {data.Prijmeni} {data.TitulZa}".Trim();
                        sb = sb.Append($"Dne {data.KonecZkDoby.ToShortDateString()} končí doba určitá zaměstnanci {celejmeno} s osobním číslem {data.Os_Cislo}");
                        // Each employee takes one line. The employment number is added except for
                        // BRIVONIA_GROUP, the same rule as in the per-employee branch.
                        if (data.Cislo_Pom != null && Zakaznik.IsCurrent("BRIVONIA_GROUP") == false)
                            sb = sb.AppendLine($" na pracovním poměru číslo {data.Cislo_Pom.Value}.");
                        else
                            sb = sb.AppendLine(".");
                    }
                }
                

                // The plain-text lines are passed through TransformTextEmailToHtmlEmail before
                // becoming the message body.
                string email2 = Objects.TransformTextEmailToHtmlEmail(sb.ToString());

                var notKon2 = new Notif_ukonceniDobyUrcite()
                {
                    Spustit = now,
                    Perioda_typ = new AlriDor.Zpravy.TypPeriody(0),
                    Perioda = 0,
                    Svatky = 0,
                    Datum_od = now,
                    Datum_do = datumDo,
                    Cas_od = new DateTime(now.Year, now.Month, now.Day, h, m, s),
                    Cas_do = new DateTime(datumDo.Year, datumDo.Month, datumDo.Day, hdo, mdo, sdo),
                    Grupa = 0,
                    Priorita = -1,
                    Storno = 0,
                    Sql_prikaz = null,
                    Telo = email2,
                    Aktivni = 1,
                    Os_Cislo = os_cislo
                };
                notKon2.Nazev = notKon2.NazevTypu;
                notKon2.Predmet = notKon2.NazevTypu;
                var adresati = new List<Adresat>();
                // emailsSpecifikum8 is set in this branch, because it is reached only when
                // Specifikum8 was not empty.
                foreach (var email in emailsSpecifikum8)
                {
                    adresati.Add(new Adresat() { Adres = email, Oj = "0", Typ = 0, Cil = new AlriDor.Zpravy.CilAdresy(1) }); //cil = to
                }
                notKon2.Adresati = adresati;
                var kodNot = -1;
                // The single summary message goes to Kontrola the same way as each per-employee
                // message.
                notKon2.Kontrola(ref kodNot);
            }
        }

        private void StartKonciDobaUrcita()
        {
            coreTimer.Elapsed += CoreTimer_Elapsed;
        }
        /// <summary>
        /// One matching employment row. Email is filled only in per-employee mode, and the name
        /// fields only in summary mode.
        /// </summary>
        public class Data
        {
            public decimal Os_Cislo { get; set; }
            public Int16? Cislo_Pom { get; set; }
            public string Email { get; set; }
            public DateTime KonecZkDoby { get; set; }
            public string Titul { get; set; }
            public string Jmeno { get; set; }
            public string Prijmeni { get; set; }
            public string TitulZa { get; set; }
            public Data() { }
        }
    }
}
