/*
 * Builds and sends an e-mail notification that lists upcoming medical examination terms of
 * employees to their superiors. Prepare loads the examination plan through GetData and narrows it
 * by the task's reference-date parameters. It groups the rows by recipient and, for each recipient
 * with a valid work e-mail and no notification of this type stored today, saves one zpr_notif
 * record and one e-mail message whose body is an HTML table per examination. Process runs
 * afterwards, collects the stored message ids due now and hands each message to the sender. The
 * methods marked Obsolete form a separate path that filters by the static dnuPredem window.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Text;
using AlriDor.AS;
using AlriDor.Zpravy;
using AlriDor.Data;
using AlriDor.PB.DataStore;
using AlriDor.Funkce;
using AlriDor.LekarskaEvidence;
using AlriDor.AS.ASClasses;
using System.Linq;


namespace ASServer
{
    [System.ComponentModel.DataObject()]
    public class N036_KonciPlatnostLekarskeProhlidky : Notification
    {
        /// <summary>
        /// Code that identifies this notification type; Prepare's duplicate check, the recipient
        /// lookup and the audit entries use Kod rather than this enum directly.
        /// </summary>
        public override Objects.ENotifikaceInfoKod KodInfo
        {
            get { return Objects.ENotifikaceInfoKod.N036KonciPlatnostLekarskeProhlidky; }
        }
        public override string NazevTypu
        {
            get { return "Končí platnost lékařských prohlídek podřízeným"; }
        }
        /// <summary>
        /// Set by Prepare from Specifikum01 and also read by
        /// PlanLekarskychProhlidekProPrimePodrizene; it stays false on an instance where Prepare
        /// has not run, so that method then keeps employees in the out-of-register state.
        /// </summary>
        public bool excludeMimoEvidencniStav { get; set; }
        /// <summary>
        /// Static, so one value is shared by every instance. It stays 0 until setPocetDnuPredem
        /// assigns it, and with 0 the Obsolete filters keep only terms that are already due.
        /// </summary>
        public static int dnuPredem { get; set; }

        /// <summary>
        /// Order inside the method: load, filter by date, resolve recipients, then per recipient
        /// check the address, check today's duplicate, build the body, save the notification and
        /// finally insert the message. Any failed step skips only that recipient.
        /// </summary>
        public override void Prepare()
        {
            string chyba = string.Empty;

            string specifikum1 = DataInfo.TaskParameters.Specifikum01;
            string specifikum2 = DataInfo.TaskParameters.Specifikum02;
            string specifikum5 = DataInfo.TaskParameters.Specifikum05;

            // Only the exact string "1" turns the exclusion on; null, empty or any other value
            // leaves it off.
            excludeMimoEvidencniStav = (specifikum1 != null && specifikum1 == "1");

            DataTable dataSource = GetData();
            ASAudit.Write(this, string.Format("Načteno záznamů lékařských prohlídek: {0}.", dataSource.Rows.Count));

            // IndexOf returns -1 when the plan has no termin column; that index is passed on
            // unchanged to the date filter.
            int column_termin = dataSource.Columns.IndexOf("termin");
            // The returned table replaces dataSource, so the recipient lookup and the later Select
            // calls see only rows that passed the reference-date filter driven by Specifikum02 and
            // Specifikum05.
            dataSource = N099_Sablona.FilteringByReferenceDate(
                dataSource,
                column_termin,
                specifikum2,
                specifikum5);

            ASAudit.Write(this, string.Format("Počet záznamů po filtraci dat dle parametrů určujících den " +
                "odeslání: {0}.", dataSource.Rows.Count));


            // Relation mode handed to GetPrijemci. Its result is read below with the key as the
            // recipient's personal number and the value as the employee and employment pairs whose
            // rows go into that recipient's message.
            NotificationsRecipients.EVztahyAdresatu mode = NotificationsRecipients.EVztahyAdresatu.NadrizenyA1PodrizenyA2;

            int column_os_cislo = dataSource.Columns.IndexOf("os_cislo");
            int column_cislo_pom = dataSource.Columns.IndexOf("cislo_pom");

            // Column indexes tell GetPrijemci where to read each row's personal number and
            // employment number in the filtered table.
            Dictionary<decimal, List<OSC_POMER>> recipients = NotificationsRecipients.GetPrijemci(
                Kod,
                mode,
                column_os_cislo,
                column_cislo_pom,
                dataSource);

            ASAudit.Write(this, string.Format("Počet nadřízených (příjemců): {0}.", recipients.Count));

            foreach (KeyValuePair<decimal, List<OSC_POMER>> item in recipients)
            {
                string emailDoPrace = string.Empty;
                decimal os_cislo = item.Key;

                // Work e-mail of the recipient. It is passed by ref to IsEmailAdres, so the value
                // checked, logged and later stored is whatever that call leaves in it.
                emailDoPrace = Pracovnik.GetEmailDoPrace(os_cislo);
                if (!Zpravy.IsEmailAdres(ref emailDoPrace))
                {
                    ASAudit.Write(this, $"E-mail příjemce '{emailDoPrace}' nemá spávný tvar." +
                        $" os_cislo={os_cislo:F0}.", true);
                    continue;
                }

                // Duplicate guard: counts notifications of this type for this recipient whose
                // datum_od equals today. A second run on the same day therefore skips a recipient
                // who already has one. Recipients that got no body earlier in the day are still
                // processed.
                int odeslanoVDatumDnes = (int)SqlPrikaz.ExecuteScalarInt16(
                    "SELECT COUNT(id) FROM zpr_notif" +
                    string.Format(" WHERE typ = {0}", Kod) +
                    string.Format(" AND os_cislo = {0}", os_cislo) +
                    " AND datum_od = " + SqlPrikaz.DateTimeToString(DateTime.Today), 0);

                if (odeslanoVDatumDnes > 0)
                {
                    ASAudit.Write(this, $"Tento den již byla notifikace pro os. číslo {os_cislo:F0} zaslána.");
                    continue;
                }

                StringBuilder body = new StringBuilder();

                foreach (OSC_POMER osc in item.Value)
                {
                    ASAudit.Write(Kod, $@"Příprava textové informace s os. číslem {osc.Os_cislo:F0}.");

                    // os_cislo is formatted with F0 so the decimal appears in the filter
                    // expression without fraction digits; for example 1234.00 becomes "1234". The
                    // filter yields every examination row of that employment, so one employment
                    // can add several tables.
                    DataRow[] rows = dataSource.Select(
                        string.Format("os_cislo = {0} AND cislo_pom = {1}", osc.Os_cislo.ToString("F0"), osc.Cislo_pom));

                    foreach (DataRow row in rows)
                    {
                        // Rows without a term are left out of the message entirely.
                        DateTime? termin = GetNullOrData.GetDateTime(row["termin"]);
                        if (termin == null) continue;

                        decimal pf_os_cislo = GetNullOrData.GetDecimal(row["os_cislo"], decimal.Zero);
                        // Fallbacks of zero and -1 keep the later exclusion check and the text
                        // from failing when the keys are null.
                        Int16 pf_cislo_pom = GetNullOrData.GetInt16(row["cislo_pom"], -1);

                        // Dny_Mimo.Get is asked about today only; a positive result drops this row
                        // when the exclusion switch from Specifikum01 is on.
                        if (excludeMimoEvidencniStav && Dny_Mimo.Get(pf_os_cislo, pf_cislo_pom, DateTime.Today, DateTime.Today) > 0)
                        {
                            ASAudit.Write(Kod, $"Zaměstnanec v mimoevidenčním stavu nebude zařazen. " +
                                $"Os. číslo = {pf_os_cislo:F0}, číslo pom. = {pf_cislo_pom}.");
                            continue;
                        }


                        string jmeno = GetNullOrData.GetString(row["jmeno"], true);
                        string prijmeni = GetNullOrData.GetString(row["prijmeni"], true);
                        string kmen = GetNullOrData.GetString(row["kmen_str"], true);
                        string pr_misto = GetNullOrData.GetString(row["pr_misto"], true);
                        string prohlidka = GetNullOrData.GetString(row["prohlidka"], true);
                        string typ = GetNullOrData.GetString(row["typ"], true);
                        DateTime? uskutecnena = GetNullOrData.GetDateTime(row["uskutecnena"]);
                        int? perioda = GetNullOrData.GetInt32(row["perioda"]);
                        string zdroj = GetNullOrData.GetString(row["zdroj"], true);
                        string pozn = GetNullOrData.GetString(row["poznamka"], true);


                        // Each row becomes its own HTML table with separators after it, appended
                        // to the single body shared by all of this recipient's subordinates.
                        body.Append(string.Format(@"<table><tr><td><strong>Os. číslo: {0} - {1} {2}<strong></td></tr>",
                            pf_os_cislo.ToString("F0"),
                            jmeno,
                            prijmeni));

                        body.Append(string.Format(@"<tr><td>Číslo poměru a zařazení: {0}, {1}, {2}</td></tr>",
                            pf_cislo_pom,
                            kmen,
                            pr_misto));

                        body.Append(string.Format(@"<tr><td><strong>Prohlídka: {0} - {1}</strong></td></tr>", prohlidka, typ));
                        body.Append(string.Format(@"<tr><td><strong>Termín: {0}</strong></td></tr>", termin.Value.ToShortDateString()));
                        // string.Format prints a null date or period as an empty string, so
                        // missing values leave the label with nothing after it.
                        body.Append(string.Format(@"<tr><td>Naposledy uskutečněná: {0}</td></tr>", uskutecnena));
                        body.Append(string.Format(@"<tr><td>Perioda: {0}</td></tr>", perioda));
                        body.Append(string.Format(@"<tr><td>Zdroj: {0}</td></tr>", zdroj));
                        body.Append(string.Format(@"<tr><td>Poznámka: {0}</td></tr>", pozn));
                        body.Append("</table>");
                        body.Append(@"</br></hr></br>");
                    }
                }

                // When every row was skipped nothing is saved, so no zpr_notif record marks this
                // recipient for today.
                if (body.Length < 1)
                    continue;

                // Uložení notifikace do tabulky Datab.zpr_notif
                N036_KonciPlatnostLekarskeProhlidky notif = new N036_KonciPlatnostLekarskeProhlidky();
                // A fresh instance per recipient, so each saved notification gets its own Id,
                // which the message insert below links to.
                notif.Os_Cislo = os_cislo;
                notif.Predmet = "Končí platnost lékařské prohlídky";
                notif.Save(ref chyba);
                string logMessage = $"Vytvoření notifikace. os_cislo={notif.Os_Cislo:F0}, " +
                                   $"zpr_notif.id={notif.Id}.";
                ASAudit.Write(notif, logMessage);
                // The Id is logged before the error check, so a failed save still leaves an audit
                // entry with whatever Id the instance holds.
                if (!string.IsNullOrEmpty(chyba))
                {
                    ASAudit.Write(notif, "Chyba při ukládání do tabulky 'zpr_notif'. " + chyba, true);
                    continue;
                }


                // Tělo e-mailové zprávy
                string message = body.ToString();


                // Uložení notifikace do tabulky Datab.zpravy
                logMessage = $"Vytvoření těla zprávy. os_cislo={notif.Os_Cislo:F0}, " +
                             $"zpr_notif.id={notif.Id}.";
                ASAudit.Write(notif, logMessage);
                // The message is tied to the saved notification by notif.Id and is valid from
                // Datum_od to Datum_do, with times 000000 and 235959 covering those whole days.
                // Process later selects it through that link.
                int idZpravy = Zpravy.Insert(
                    notif.Id,
                    Zprava.TypZpravy.Email,
                    emailDoPrace,
                    0,
                    notif.Predmet,
                    message,
                    notif.Datum_od,
                    notif.Datum_do,
                    "000000",
                    "235959",
                    Priorita,
                    Grupa,
                    (short)10,
                    "UTF8",
                    null,
                    null,
                    null,
                    null,
                    ref chyba);

                logMessage = $"Zápis zprávy do databáze. os_cislo={notif.Os_Cislo:F0}, zpravy.id={idZpravy}.";
                ASAudit.Write(notif, logMessage);

                // An insert error is only audited. The notification record saved above stays in
                // place, so today's duplicate check will skip this recipient on a rerun.
                if (!string.IsNullOrEmpty(chyba))
                {
                    logMessage = $"Chyba při ukládání do tabulky 'zpravy'. {chyba}";
                    ASAudit.Write(notif, logMessage, true);
                    continue;
                }
            }
        }

        /// <summary>
        /// Sends the messages that Prepare stored. Objects.Init runs first, then the ids of
        /// messages for this notification due at the current moment are read and loaded as Zprava
        /// objects. Both counts are audited because loading may return fewer messages than ids.
        /// </summary>
        public override void Process()
        {
            Objects.Init();
            List<int> zpravyId = ASZpravy.GetZpravyId(this, DateTime.Now, true);
            ASAudit.Write(this, string.Format("Počet záznamů k odeslání: {0}.", zpravyId.Count));

            List<Zprava> zpravy = Notif.GetZpravy(zpravyId);
            ASAudit.Write(this, string.Format("Počet zpráv k odeslání: {0}.", zpravy.Count));

            foreach (Zprava item in zpravy)
            {
                ASAudit.Write(this, string.Format("Odeslání zprávy. zpravy.id={0}, e-mail={1}.", item.Id, item.Adresa));
                // Each message is sent separately with the sender address from the task data; a
                // failure inside SendZpravy is not checked here.
                ASZpravy.SendZpravy(Kod, item, null, DataInfo.EmailOdesilatele);
            }
        }

        /// <summary>
        /// Returns a data table representing extended doctors examination records.
        /// </summary>
        public override DataTable GetData()
        {
            // Loads the whole required examination plan with today as the reference date. The
            // error text filled into chyba is not inspected, and the resulting columns (termin,
            // os_cislo, cislo_pom, jmeno and others) are the ones Prepare reads by name.
            PlanCelkLekProhl plan = new PlanCelkLekProhl();
            string chyba = string.Empty;

            DateTime referencniDatum = DateTime.Today;
            return plan.PozadovaneAll("", 0, null, "", ref chyba, true, "", referencniDatum);
        }

        [Obsolete("Pro tuto úlohu již nepoužívat.")]
        public static void setPocetDnuPredem()
        {
            // pocet dnu pred vyprsenim LP
            Objects.NotifikaceInfo notifInfo = Objects.GetNotifikaceSKodem(Objects.ENotifikaceInfoKod.N036KonciPlatnostLekarskeProhlidky);
            // Specifikum2 is parsed as a whole number: "7" gives 7 and "-3" gives -3, while a
            // missing, blank or non-numeric value such as "abc" falls back to 14.
            if (notifInfo != null && !string.IsNullOrWhiteSpace(notifInfo.Specifikum2))
            {
                int dnu = -1;
                if (int.TryParse(notifInfo.Specifikum2, out dnu))
                {
                    dnuPredem = dnu;
                }
                else
                {
                    dnuPredem = 14;
                }
            }
            else
            {
                // defaultne 14 dní
                dnuPredem = 14;
            }
        }

        [Obsolete("Pro tuto úlohu již nepoužívat.")]
        public void PrepareLPDataNotification()
        {
            // First step maps each superior to the plan rows of his direct subordinates that fall
            // inside the dnuPredem window. The next step turns each table into HTML text keyed by
            // the same superior.
            Dictionary<decimal, DataTable> nadrizeniAJehoPodrizeniKteriMajiLP = PlanLekarskychProhlidekProPrimePodrizene();

            Dictionary<decimal, string> nadrizeniAVypisPlanuLekarskychProhlidek = VypisyLekarskychProhlidekProPrimeNadrizene(nadrizeniAJehoPodrizeniKteriMajiLP);

            string chyba = "";
            foreach (KeyValuePair<decimal, string> item in nadrizeniAVypisPlanuLekarskychProhlidek)
            {
                decimal nadrizeny = item.Key;
                DateTime dne = DateTime.Now;
                // Unlike Prepare, this skips a superior when any type 36 notification has a
                // validity window that covers the current moment, not only one starting today.
                int pocet = AlriDor.Data.SqlPrikaz.ExecuteScalarInt32("SELECT COUNT (id) FROM zpr_notif " +
                                                        "WHERE os_cislo = " + nadrizeny +
                                                        " AND typ = 36" +
                                                        " AND datum_od <= " + SqlPrikaz.DateTimeToString(dne) +
                                                        " AND datum_do >= " + SqlPrikaz.DateTimeToString(dne), 0);
                if (pocet > 0)
                    continue;

                // Created before the e-mail check so the first audit entry can be written against
                // a notification instance.
                N036_KonciPlatnostLekarskeProhlidky notif = new N036_KonciPlatnostLekarskeProhlidky();
                ASAudit.Write(notif, "Zpracování notifikace pro zaměstnance. os_cislo=" + nadrizeny + ".");
                string emailDoPrace = Pracovnik.GetEmailDoPrace(nadrizeny);
                if (!Zpravy.IsEmailAdres(ref emailDoPrace))
                {
                    ASAudit.Write(this, string.Format("E-mail do práce u zaměstnance s os. č. {0} nemá spávný tvar.", nadrizeny), true);
                    continue;
                }

                // Uložení notifikace do tabulky Datab.zpr_notif
                notif.Os_Cislo = nadrizeny;
                notif.Predmet = "Končí platnost lékařské prohlídky";
                notif.Save(ref chyba);
                ASAudit.Write(notif, string.Format("Vytvoření notifikace. os_cislo={0}, zpr_notif.id={1}.", notif.Os_Cislo, notif.Id));
                if (!string.IsNullOrEmpty(chyba))
                {
                    ASAudit.Write(notif, "Chyba při ukládání do tabulky 'zpr_notif'. " + chyba, true);
                    continue;
                }

                // Tělo e-mailové zprávy
                string message = item.Value;

                // Uložení notifikace do tabulky Datab.zpravy
                ASAudit.Write(notif, string.Format("Vytvoření těla zprávy. os_cislo={0}, zpr_notif.id={1}.", notif.Os_Cislo, notif.Id));
                // Same insert as in Prepare: the message is linked by notif.Id and limited to
                // whole days between Datum_od and Datum_do.
                int idZpravy = Zpravy.Insert(notif.Id, Zprava.TypZpravy.Email, emailDoPrace, 0, notif.Predmet,
                    message,
                    notif.Datum_od, notif.Datum_do, "000000", "235959",
                    Priorita, Grupa, 10, "UTF8", null, null, null, null, ref chyba);

                ASAudit.Write(notif, string.Format("Zápis zprávy do databáze. os_cislo={0}, zpravy.id={1}.", notif.Os_Cislo, idZpravy));
                if (!string.IsNullOrEmpty(chyba))
                {
                    ASAudit.Write(notif, "Chyba při ukládání do tabulky 'zpravy'. " + chyba, true);
                    continue;
                }
            }
        }


        [Obsolete("Pro tuto úlohu již nepoužívat.")]
        internal Dictionary<decimal, string> VypisyLekarskychProhlidekProPrimeNadrizene(Dictionary<decimal, DataTable> nadrizeniAJehoPodrizeniKteriMajiLP)
        {
            // Produces one HTML string per superior, built from the rows of that superior's table
            // in their existing order.
            Dictionary<decimal, string> nadrizeniAVypis = new Dictionary<decimal, string>();
            foreach (var v in nadrizeniAJehoPodrizeniKteriMajiLP)
            {
                System.Text.StringBuilder sb = new System.Text.StringBuilder();

                decimal nadrizeny = v.Key;
                foreach (System.Data.DataRow r in v.Value.Rows)
                {
                    // Direct casts expect the columns to hold decimal, string, DateTime and int
                    // values; a column of another type throws InvalidCastException.
                    decimal? os_cislo = r["os_cislo"] != DBNull.Value ? (decimal?)r["os_cislo"] : null;
                    decimal? cislo_pom = r["cislo_pom"] != DBNull.Value ? (decimal?)r["cislo_pom"] : null;
                    string prijmeni = r["prijmeni"] != DBNull.Value ? (string)r["prijmeni"] : null;
                    string jmeno = r["jmeno"] != DBNull.Value ? (string)r["jmeno"] : null;
                    string kmenStr = r["kmen_str"] != DBNull.Value ? (string)r["kmen_str"] : null;
                    string prMisto = r["pr_misto"] != DBNull.Value ? (string)r["pr_misto"] : null;
                    string prohlidka = r["prohlidka"] != DBNull.Value ? (string)r["prohlidka"] : null;
                    string typ = r["typ"] != DBNull.Value ? (string)r["typ"] : null;
                    DateTime? uskutecnena = r["uskutecnena"] != DBNull.Value ? (DateTime?)r["uskutecnena"] : null;
                    int? perioda = r["perioda"] != DBNull.Value ? (int?)r["perioda"] : null;

                    // Rows without a term add nothing, but the superior still gets an entry,
                    // possibly with an empty string.
                    if (r["termin"] != DBNull.Value)
                    {
                        // Only the date part is printed, so the time of day in termin is dropped.
                        DateTime date = ((DateTime?)r["termin"]).Value.Date;
                        string zdroj = r["zdroj"] != DBNull.Value ? (string)r["zdroj"] : null;
                        string poznamka = r["poznamka"] != DBNull.Value ? (string)r["poznamka"] : null;

                        string osoba = "<table><tr><td><strong>Os. číslo: " + os_cislo + " - " + jmeno + " " + prijmeni + "</strong></td></tr>";
                        string kmen = "<tr><td>Číslo poměru a zařazení: " + cislo_pom + ", " + kmenStr + ", " + prMisto + "</td></tr>";
                         string lek = "<tr><td><strong>Prohlídka: " + prohlidka + " - " + typ + "</strong></td></tr>";
                        string term = "<tr><td><strong>Termín: " + date.ToShortDateString() + "</strong></td></tr>";
                        string usk = "<tr><td>Naposledy uskutečněná: " + uskutecnena + "</td></tr>";
                        string per = "<tr><td>Perioda: " + perioda + "</td></tr>";
                        string zdr = "<tr><td>Zdroj: " + zdroj + "</td></tr>";
                        string poz = "<tr><td>Poznámka: " + poznamka + "</td></tr>";
                        string end = "</table>";
                        sb = sb.Append(osoba).Append(kmen).Append(lek).Append(term).Append(usk).Append(per).Append(zdr).Append(poz).Append(end).Append("</br></hr></br>");
                    }

                }
                // Keys come from the input dictionary, so Add never meets a duplicate here.
                nadrizeniAVypis.Add(nadrizeny, sb.ToString());
                sb = null;
            }
            return nadrizeniAVypis;
        }

        /// <summary>
        /// Vytvoření SQL karty ze struktury DataTable
        /// </summary>
        [Obsolete("Pro tuto úlohu nepoužívat.")]
        public string X(decimal nadrizeny, System.Data.DataTable struktura)
        {
            // Builds SQL text with one SELECT per qualifying row, carrying the superior, the
            // employee and the examination values as literals. Every fragment ends with " UNION ",
            // including the last one, and the result is empty when no row qualifies.
            DateTime dne = DateTime.Now;
            string sql = "";
            foreach (System.Data.DataRow r in struktura.Rows)
            {
                decimal? os_cislo = r["os_cislo"] != DBNull.Value ? (decimal?)r["os_cislo"] : null;
                // Rows without a personal number are left out; missing text fields become empty
                // strings and missing numbers become empty text.
                if (os_cislo == null)
                    continue;
                string cislo_pom = r["cislo_pom"] != DBNull.Value ? string.Format("{0}", r["cislo_pom"]) : "";
                string prijmeni = r["prijmeni"] != DBNull.Value ? (string)r["prijmeni"] : "";
                string jmeno = r["jmeno"] != DBNull.Value ? (string)r["jmeno"] : "";
                string kmenStr = r["kmen_str"] != DBNull.Value ? (string)r["kmen_str"] : "";
                string prMisto = r["pr_misto"] != DBNull.Value ? (string)r["pr_misto"] : "";
                string prohlidka = r["prohlidka"] != DBNull.Value ? (string)r["prohlidka"] : "";
                string typ = r["typ"] != DBNull.Value ? (string)r["typ"] : "";
                DateTime? uskutecnena = r["uskutecnena"] != DBNull.Value ? (DateTime?)r["uskutecnena"] : null;
                int? perioda = r["perioda"] != DBNull.Value ? (int?)r["perioda"] : null;
                string sPerioda = "";
                if (perioda != null)
                    sPerioda = perioda.Value.ToString();

                if (r["termin"] != DBNull.Value)
                {
                    DateTime date = ((DateTime?)r["termin"]).Value.Date;

                    // dne keeps the current time of day, so with dnuPredem = 14 a term 14 days
                    // ahead at midnight passes, while one 15 days ahead does not.
                    if (date <= dne.AddDays(dnuPredem))
                    {
                        string zdroj = r["zdroj"] != DBNull.Value ? (string)r["zdroj"] : "";
                        string poznamka = r["poznamka"] != DBNull.Value ? (string)r["poznamka"] : "";


                        // Values are pasted into the text as is; dates are formatted with the
                        // current culture's default DateTime format.
                        sql += string.Format("SELECT {0}, {1}, {2},", nadrizeny, os_cislo, cislo_pom) + " '" + prijmeni + "', '" + jmeno + "', '" + kmenStr + "', '" + prMisto + "', '" + prohlidka + "', '" + typ + "'," +
                            string.Format(" '{0}', {1}, '{2}', '{3}', '{4}' UNION ", uskutecnena, sPerioda, date, zdroj, poznamka);
                    }
                }
            }
            return sql;
        }

        /// <summary>
        /// Přehled plánovaných lékařských prohlídek pro přímé podřízené
        /// </summary>
        [Obsolete("Pro tuto úlohu již nepoužívat.")]
        public Dictionary<decimal, System.Data.DataTable> PlanLekarskychProhlidekProPrimePodrizene(bool onlyFewRecords = false)
        {
            // One timestamp is used for every comparison, so all superiors are filtered against
            // the same window.
            DateTime dne = DateTime.Now;
            ASAudit.Write(36, "Načtení seznamu vedoucích a jejich podřízených.");
            // Maps each superior's personal number to the personal numbers of his direct
            // subordinates for this notification code.
            Dictionary<decimal, List<decimal>> nadrizeniAJehoPodrizeni = Maker.SeznamOsCiselMistruAJehoPrimychPodrizenych(Kod);
            ASAudit.Write(36, string.Format("Počet vedoucích: {0}.", nadrizeniAJehoPodrizeni.Count));

            int i = 0;
            Dictionary<decimal, System.Data.DataTable> nadrizeniAJehoPodrizeniKteriMajiLP =
                new Dictionary<decimal, System.Data.DataTable>();
            foreach (System.Collections.Generic.KeyValuePair<decimal, System.Collections.Generic.List<decimal>> item in nadrizeniAJehoPodrizeni)
            {
                i++;
                // With onlyFewRecords set, the loop stops after the second superior.
                if (onlyFewRecords && i > 2) break;

                decimal os_cislo = item.Key;
                List<decimal> podrizeni = item.Value;

                #region     Načtení plánu lékařských prohlídek pro zadaný seznam zaměstnanců
                PlanCelkLekProhl plan = new PlanCelkLekProhl();
                string chyba = string.Empty;
                // The full plan is loaded again for every superior; any error text from the load
                // stops the whole method with an ASException carrying code 36.
                DataTable dtLeky = plan.PozadovaneAll("", 0, null, "", ref chyba, true, "", dne);
                if (!string.IsNullOrEmpty(chyba))
                    throw new ASException(36, new Exception(chyba));
                // Clone copies only the columns, so the new table starts empty and accepts copies
                // of the rows that pass the filter.
                DataTable dtLekyPodrizenych = dtLeky.Clone();
                dtLekyPodrizenych.Clear();

                // Filatrace záznamů - ponecháváme jen zadané podřízené a s platností do dnuPredem dní
                foreach (DataRow r in dtLeky.Rows)
                {
                    decimal? os_cislo_podrizeneho = r["os_cislo"] != DBNull.Value ? (decimal?)r["os_cislo"] : null;
                    decimal? cislo_pom = r["cislo_pom"] != DBNull.Value ? (decimal?)r["cislo_pom"] : null;
                    string prijmeni = r["prijmeni"] != DBNull.Value ? (string)r["prijmeni"] : null;
                    string jmeno = r["jmeno"] != DBNull.Value ? (string)r["jmeno"] : null;
                    string kmenStr = r["kmen_str"] != DBNull.Value ? (string)r["kmen_str"] : null;
                    string prMisto = r["pr_misto"] != DBNull.Value ? (string)r["pr_misto"] : null;
                    string prohlidka = r["prohlidka"] != DBNull.Value ? (string)r["prohlidka"] : null;
                    string typ = r["typ"] != DBNull.Value ? (string)r["typ"] : null;
                    DateTime? uskutecnena = r["uskutecnena"] != DBNull.Value ? (DateTime?)r["uskutecnena"] : null;
                    int? perioda = r["perioda"] != DBNull.Value ? (int?)r["perioda"] : null;
                    DateTime? termin = r["termin"] != DBNull.Value ? (DateTime?)r["termin"] : null;

                    string zdroj = r["zdroj"] != DBNull.Value ? (string)r["zdroj"] : null;
                    string poznamka = r["poznamka"] != DBNull.Value ? (string)r["poznamka"] : null;

                    // The exclusion runs only when both keys are present. The employment number
                    // goes through ToString and int.Parse because Dny_Mimo.Get takes an int.
                    if (excludeMimoEvidencniStav && os_cislo_podrizeneho != null && cislo_pom != null)
                    {
                        if (Dny_Mimo.Get(os_cislo_podrizeneho.Value, int.Parse(cislo_pom.Value.ToString()), dne, dne) > 0)
                        {
                            continue;
                        }
                    }

                    // Keeps a row only if it belongs to one of this superior's listed subordinates
                    // and its term is at most dnuPredem days past the current moment; with
                    // dnuPredem = 0 only terms already reached are kept.
                    if (os_cislo_podrizeneho != null && podrizeni.Contains(os_cislo_podrizeneho.Value) &&
                        termin != null && dne.AddDays(dnuPredem) >= termin.Value)
                    {
                        dtLekyPodrizenych.Rows.Add(r.ItemArray);
                    }
                }
                // Superiors with no kept rows are left out of the result, so
                // PrepareLPDataNotification creates nothing for them.
                if (DataStore.RowCount(dtLekyPodrizenych) > 0)
                {
                    nadrizeniAJehoPodrizeniKteriMajiLP.Add(os_cislo, dtLekyPodrizenych);
                }
                #endregion
            }
            return nadrizeniAJehoPodrizeniKteriMajiLP;
        }
    }
}
