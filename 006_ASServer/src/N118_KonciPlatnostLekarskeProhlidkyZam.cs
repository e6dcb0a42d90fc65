/*
 * Finds employees whose required medical examinations fall due and groups their rows by the
 * recipients that NotificationsRecipients.GetPrijemci returns. For each recipient it stores one
 * notification record and one queued e-mail; Process later sends what GetZpravyId reports as
 * ready. Prepare reads a comparison and a reference date from Specifikum01 and Specifikum02 and
 * the exclusion flag from Specifikum03, then calls GetData. For the customer-specific branch,
 * GetData itself filters, sorts and reduces the rows and computes the days left. The other branch
 * is filtered in Prepare. Prepare has to run before Process, because Process only sends messages
 * that already exist.
 */
using ASClasses;
using AlriDor.Data;
using AlriDor.Funkce;
using AlriDor.LekarskaEvidence;
using AlriDor.Zpravy;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;

namespace ASServer
{
    public class N118_KonciPlatnostLekarskeProhlidkyZam : Notification
    {
        /// <summary>
        /// Zadaný parametr informuje o tom, zda se z notifikace vynechávají zaměstnanci v mimoevidenčním stavu.
        /// </summary>
        public bool excludeMimoEvidencniStav { get; set; }

        public static int dnuPredem { get; set; }

        public override Objects.ENotifikaceInfoKod KodInfo
        {
            get => Objects.ENotifikaceInfoKod.N118KonciPlatnostLekarskeProhlidkyZam;
        }
        public override string NazevTypu => "Končí platnost lékařských prohlídek (zaměstnanec)";
        
        public N118_KonciPlatnostLekarskeProhlidkyZam() : base()
        {
            AllowTemplate = true;

            // Nastavení defaultní šablony.
            if(AlriDor.Zakaznik.IsCurrent("BRIVONIA_GROUP"))
            {
                // The template placeholders must match column names in the table built by
                // _GetData_Brivonia.
                TemplateBody = @"Vážený/á @jmeno @prijmeni
dovolujeme si Vás upozornit, že platnost Vaší poslední pracovně-lékařské prohlídky končí za @pocet_dnu dní.
Proto je nezbytné, abyste si co nejdříve zařídil/a novou prohlídku. Přihlaste se prosím k termínu přes
KS portál (intranet.example)

Nezapomeňte si s sebou vzít výpis ze zdravotní dokumentace od obvodního lékaře a vzorek ranní moči.";
            }
            else
            {
                // The placeholders here correspond to the fields that _PrepareNotification writes
                // out. That method builds its HTML directly and does not use this template.
                TemplateBody =
                    @"Číslo poměru a zařazení: @cisloPom, @kmenStr, @pracMisto
Prohlídka: @prohlidka - @typ
Termín: @termin.Value.ToShortDateString()
Naposledy uskutečněná: @uskutecnena
Perioda: @perioda
Zdroj: @zdroj
Poznámka: @poznamka

";
            }
        }

        public override void Prepare()
        {
            string comparation = DataInfo.TaskParameters.Specifikum01;
            string s_sessiondate = DataInfo.TaskParameters.Specifikum02;
            string _excludeMimoEvidencniStav = DataInfo.TaskParameters.Specifikum03;

            // Only the exact string "1" turns the exclusion on. Null, empty or any other value
            // leaves it off. Both preparation methods test this field.
            excludeMimoEvidencniStav = (_excludeMimoEvidencniStav != null) && (_excludeMimoEvidencniStav == "1") ? true : false;

            // GetData returns tables of different shape per customer. The generic table carries
            // the detail columns that _PrepareNotification reads. The customer-specific table has
            // only the six columns built in _GetData_Brivonia.
            System.Data.DataTable data = GetData();

            ASAudit.Write(this, string.Format("Načteno záznamů lékařských prohlídek: {0}.", data.Rows.Count));

            // The BRIVONIA_GROUP branch has already applied the date filter inside GetData, so
            // only the other branch filters here. Filtering again in that branch would run the
            // date filter twice.
            if (AlriDor.Zakaznik.IsCurrent("BRIVONIA_GROUP"))
                _PrepareNotification_Brivonia(data, excludeMimoEvidencniStav);
            else
            {
                // The comparison and reference date come from task parameters, so which due dates
                // remain depends entirely on how the task is configured.
                int columnIndex = data.Columns.IndexOf("termin");
                data = N099_Sablona.FilteringByReferenceDate(data, columnIndex, comparation, s_sessiondate);
                ASAudit.Write(this, string.Format("Počet záznamů po filtraci dat dle parametrů určujících den odeslání: {0}.", data.Rows.Count));
                _PrepareNotification(data, excludeMimoEvidencniStav);
            }
        }

        public override void Process()
        {
            Objects.Init();

            // Vytvoření seznamu ID zpráv, které jsou připraveny k odeslání.
            List<int> zpravy_id = ASZpravy.GetZpravyId(this, DateTime.Now, true);
            ASAudit.Write(this, string.Format("Počet záznamů k odeslání: {0}.", zpravy_id.Count));

            // Vytvoření seznamu zpráv...
            List<Zprava> zpravy = AlriDor.Zpravy.Notif.GetZpravy(zpravy_id);
            ASAudit.Write(this, string.Format("Počet zpráv k odeslání: {0}.", zpravy.Count));
            // ...a proces jejich odeslání.
            foreach (Zprava zprava in zpravy)
            {
                ASAudit.Write(this, string.Format("Odeslání zprávy. zpravy.id={0}, e-mail={1}.", zprava.Id, zprava.Adresa));
                // Each message is sent with this notification's Kod and the sender address from
                // DataInfo. There is no exception handling in this loop, so an exception thrown by
                // SendZpravy ends the loop before the remaining messages are sent.
                ASZpravy.SendZpravy(Kod, zprava, null, DataInfo.EmailOdesilatele);
            }
        }

        public override System.Data.DataTable GetData()
        {
            PlanCelkLekProhl prohlidky = new PlanCelkLekProhl();
            string cislopomstr = string.Empty;
            // Today's date is the reference date passed to PozadovaneAll.
            DateTime date = DateTime.Today;

            DataTable result = null;

            if (AlriDor.Zakaznik.IsCurrent("BRIVONIA_GROUP"))
            {
                result = _GetData_Brivonia();
            }
            else
            {
                // The arguments match those in _GetData_Brivonia, so both branches start from the
                // same set of required examinations as of today.
                result = prohlidky.PozadovaneAll("", 0, null, "", ref cislopomstr, true, "", date);
            }

            return result;
        }

        private System.Data.DataTable _GetData_Brivonia()
        {
            // The result holds one row per os_cislo and cislo_pom pair, with name fields and days
            // left. Its column names are what _PrepareNotification_Brivonia and a template filled
            // from its rows read.
            DataTable temp = new DataTable("PozadovaneLekarskeProhlidky");
            temp.Columns.Add("os_cislo", typeof(decimal));
            temp.Columns.Add("cislo_pom", typeof(short));
            temp.Columns.Add("jmeno", typeof(string));
            temp.Columns.Add("prijmeni", typeof(string));
            temp.Columns.Add("pocet_dnu", typeof(int));
            temp.Columns.Add("termin", typeof(DateTime));


            string cislopomstr = string.Empty;
            DateTime date = DateTime.Today;

            PlanCelkLekProhl prohlidky = new PlanCelkLekProhl();
            DataTable data = prohlidky.PozadovaneAll("", 0, null, "", ref cislopomstr, true, "", date);

            string comparation = DataInfo.TaskParameters.Specifikum01;
            string s_sessiondate = DataInfo.TaskParameters.Specifikum02;

            ASAudit.Write(this, string.Format("Načteno záznamů lékařských prohlídek: {0}.", data.Rows.Count));

            int columnIndex = data.Columns.IndexOf("termin");
            // The date filter is applied here for this branch, before sorting and reduction. The
            // filtered rows are therefore the only candidates for the per-employee rows below.
            data = N099_Sablona.FilteringByReferenceDate(data, columnIndex, comparation, s_sessiondate);
            ASAudit.Write(this, string.Format("Počet záznamů po filtraci dat dle parametrů určujících den odeslání: {0}.", data.Rows.Count));

            // Sorting by termin ascending makes the first row kept for each employee and
            // employment pair the earliest due examination. CopyToDataTable throws on an empty
            // sequence, so Clone is used instead; it keeps the columns but has no rows.
            var ordered = data.AsEnumerable().OrderBy(x => x.Field<DateTime>("termin"));
            data = ordered.Any() ? ordered.CopyToDataTable() : data.Clone();

            foreach (DataRow row in data.Rows)
            {
                // A missing os_cislo defaults to 0, a missing cislo_pom to -1, and a missing
                // termin to today. A row without a date is therefore treated as due today and gets
                // 0 days.
                decimal osCislo = AlriDor.Data.GetNullOrData.GetDecimal(row["os_cislo"], 0);
                short cisloPom = AlriDor.Data.GetNullOrData.GetInt16(row["cislo_pom"], -1);
                DateTime termin = AlriDor.Data.GetNullOrData.GetDateTime(row["termin"], DateTime.Today);

                // Zaměstnanec s tímto os. číslem a číslem poměru už je zařazen.
                if (temp.AsEnumerable().Any(x => x.Field<decimal>("os_cislo") == osCislo &&
                                        x.Field<short>("cislo_pom") == cisloPom) == true)
                    continue;

                // Pokud termin Lékařské prohlídky končí např. dnes nebo dříve, nastavím zde 0.
                int pocetDni = 0;

                // Pokud Lékařské prohlídce zbývá např. až 10 dní, uvede se zde kladná hodnota.
                TimeSpan delta = termin - DateTime.Today;
                // Example: a termin ten days after today gives delta.Days = 10 and pocet_dnu = 10.
                // A termin of today or earlier gives 0 or a negative value, so pocet_dnu stays 0.
                // Any time of day in termin is truncated by Days.
                if (delta.Days > 0)
                    pocetDni = delta.Days;

                // Přidání řádku, který Zaměstnanec chce dostat v notifikaci.
                DataRow newRow = temp.NewRow();
                newRow["os_cislo"] = row["os_cislo"];
                newRow["cislo_pom"] = row["cislo_pom"];
                newRow["jmeno"] = row["jmeno"];
                newRow["prijmeni"] = row["prijmeni"];
                newRow["pocet_dnu"] = pocetDni;
                newRow["termin"] = row["termin"];
                temp.Rows.Add(newRow);
            }

            return temp;
        }

        /// <summary>
        /// For each recipient, builds an HTML block with one table per due examination found in the
        /// aData rows whose os_cislo equals the recipient's number. It then stores one notification
        /// and one e-mail message for that recipient.
        /// </summary>
        private void _PrepareNotification(System.Data.DataTable aData, bool aExcludeMES)
        {
            string ss = string.Empty;

            int iOs = aData.Columns.IndexOf("os_cislo");
            int iPom = aData.Columns.IndexOf("cislo_pom");
            AlriDor.AS.ASClasses.NotificationsRecipients.EVztahyAdresatu vztah = AlriDor.AS.ASClasses.NotificationsRecipients.EVztahyAdresatu.PrimyNadrizeny_Kmen_Alternat;

            /* Při požadavku na adresáty 3. typu je nutné určit, které sloupce obsahují osobní číslo a číslo poměru.
             * vPrijemce = Dictionary
             * - key: os. číslo příjemce
             * - value: List<OSC_POMER> - seznam os. čísel a čísel poměrů zaměstnanců, na které se vztahuje daný příjemce
             */
            Dictionary<decimal, List<AlriDor.Funkce.OSC_POMER>> vPrijemci = AlriDor.AS.ASClasses.NotificationsRecipients.GetPrijemci(Kod, vztah, iOs, iPom, aData);
            ASAudit.Write(this, string.Format("Počet příjemců: {0}.", vPrijemci.Count));
            foreach (var prijemce in vPrijemci)
            {
                // Načtení osobního čísla příjemce.
                decimal vOs = prijemce.Key;

                // An address rejected by IsEmailAdres is logged with the error flag. The recipient
                // is then skipped without creating any records.
                string email = AlriDor.Funkce.Pracovnik.GetEmailDoPrace(vOs);
                if (!AlriDor.Zpravy.Zpravy.IsEmailAdres(ref email))
                {
                    ASAudit.Write(this, "E-mail příjemce '" + email + "' nemá spávný tvar. os_cislo=" + vOs.ToString("F0") + ".", true);
                    continue;
                }

                // The count query prevents a second notification on the same day. A recipient is
                // skipped when a zpr_notif row of this type already has their os_cislo and a
                // datum_od equal to today.
                string sql = $@"SELECT COUNT(id) FROM zpr_notif" +
                    $@" WHERE typ = {Kod}" +
                    $@" AND os_cislo = {vOs}" +
                    $@" AND datum_od = " + SqlPrikaz.DateTimeToString(DateTime.Today);

                short number = SqlPrikaz.ExecuteScalarInt16(sql, 0);
                if (number > 0)
                {
                    ASAudit.Write(this, $@"Tento den již byla notifikace pro os. číslo {vOs.ToString("F0")} zaslána.");
                    continue;
                }

                StringBuilder textInformace = new StringBuilder();
                ASAudit.Write(Kod, "Příprava textové informace pro os. číslo " + vOs.ToString("F0") + ".");

                /* Pro příjemce z pole vPrijemci, kteří odpovídají os. číslu načteme data. */
                foreach (DataRow row in aData.Select("os_cislo = " + vOs.ToString("F0") + ""))
                {
                    // Rows are selected with the recipient's number formatted without decimals, so
                    // 1234 becomes the filter "os_cislo = 1234". Rows whose termin is null add
                    // nothing to the text.
                    DateTime? termin = AlriDor.Data.GetNullOrData.GetDateTime(row["termin"]);

                    if (termin.HasValue == true) // Zaměstnanec, co ma blizici se Termin lek. prohlidky.
                    {
                        decimal os_cislo = AlriDor.Data.GetNullOrData.GetDecimal(row["os_cislo"], 0);
                        short cisloPom = AlriDor.Data.GetNullOrData.GetInt16(row["cislo_pom"], -1);

                        // When the flag is set, an employee with a Dny_Mimo.Get result above 0 for
                        // today is left out. Other rows for the same recipient are still added.
                        if (excludeMimoEvidencniStav == true)
                        {
                            if (Dny_Mimo.Get(os_cislo, cisloPom, DateTime.Today, DateTime.Today) > 0)
                            {
                                ASAudit.Write(Kod, $@"Zaměstnanec v mimoevidenčním stavu nebude zařazen. Os. číslo = {os_cislo.ToString("F0")}, číslo pom. = {cisloPom}.");
                                continue;
                            }
                        }

                        string kmenStr = AlriDor.Data.GetNullOrData.GetString(row["kmen_str"], true);
                        string pracMisto = AlriDor.Data.GetNullOrData.GetString(row["pr_misto"], true);
                        string prohlidka = AlriDor.Data.GetNullOrData.GetString(row["prohlidka"], true);
                        string typ = AlriDor.Data.GetNullOrData.GetString(row["typ"], true);
                        DateTime? uskutecnena = AlriDor.Data.GetNullOrData.GetDateTime(row["uskutecnena"]);
                        int? perioda = AlriDor.Data.GetNullOrData.GetInt32(row["perioda"]);
                        string zdroj = AlriDor.Data.GetNullOrData.GetString(row["zdroj"], true);
                        string poznamka = AlriDor.Data.GetNullOrData.GetString(row["poznamka"], true);

                        // Each examination becomes its own HTML table followed by two line breaks.
                        // A null uskutecnena or perioda passed to String.Format prints as empty
                        // text.
                        textInformace.Append("<table>"); //Zaznam jednoho zamestnance
                        textInformace.Append(String.Format(@"<tr><td>Číslo poměru a zařazení: {0}, {1}, {2}</td></tr>", cisloPom, kmenStr, pracMisto));
                        textInformace.Append(String.Format(@"<tr><td><strong>Prohlídka: {0} - {1}</strong></td></tr>", prohlidka, typ));
                        textInformace.Append(String.Format(@"<tr><td><strong>Termín: " + termin.Value.ToShortDateString() + "</strong></td></tr>"));
                        textInformace.Append(String.Format(@"<tr><td>Naposledy uskutečněná: {0}</td></tr>", uskutecnena));
                        textInformace.Append(String.Format(@"<tr><td>Perioda: {0}</td></tr>", perioda));
                        textInformace.Append(String.Format(@"<tr><td>Zdroj: {0}</td></tr>", zdroj));
                        textInformace.Append(String.Format(@"<tr><td>Poznámka: " + poznamka + "</td></tr>"));

                        textInformace.Append("</table>");
                        textInformace.Append("<br><br>");
                    }
                }

                /* Když data nesedí - nic se nestaví. */
                if (textInformace.Length <= 0)
                    continue;

                // At this point at least one row has produced text. A new instance per recipient
                // gives each recipient its own zpr_notif record, and that record's Id is passed to
                // the message insert below.
                N118_KonciPlatnostLekarskeProhlidkyZam n118 = new N118_KonciPlatnostLekarskeProhlidkyZam();
                n118.Os_Cislo = vOs;
                n118.Predmet = "Končí platnost lékařské prohlídky";

                // Save reports errors through ss. The audit entry is written before ss is checked,
                // and on error the recipient is skipped without a message.
                n118.Save(ref ss);

                ASAudit.Write(n118, string.Format("Vytvoření notifikace. os_cislo={0}, zpr_notif.id={1}.", n118.Os_Cislo.Value.ToString("F0"), n118.Id));
                if (!string.IsNullOrEmpty(ss))
                {
                    ASAudit.Write(n118, "Chyba při ukládání do tabulky 'zpr_notif'. " + ss, true);
                    continue;
                }

                string Telo = textInformace.ToString();
                ASAudit.Write(n118, string.Format("Vytvoření těla zprávy. os_cislo={0}, zpr_notif.id={1}.", n118.Os_Cislo.Value.ToString("F0"), n118.Id));

                // The message body is the collected HTML. It is sent to the validated work address
                // with this instance's Priorita and Grupa and the fixed time bounds "000000" and
                // "235959".
                int id = Zpravy.Insert(n118.Id, Zprava.TypZpravy.email, email, 0, n118.Predmet, Telo, n118.Datum_od, n118.Datum_do, "000000", "235959", Priorita, Grupa, 10, "UTF8", null, null, null, null, ref ss);
                ASAudit.Write(n118, string.Format("Zápis zprávy do databáze. os_cislo={0}, zpravy.id={1}.", n118.Os_Cislo.Value.ToString("F0"), id));
                // ss is reused from the Save call above. If Save had reported an error, the
                // recipient would already have been skipped, so a non-empty ss here comes from the
                // insert.
                if (!string.IsNullOrEmpty(ss))
                {
                    ASAudit.Write(n118, "Chyba při ukládání do tabulky 'zpravy'. " + ss, true);
                    continue;
                }
            }
        }

        /// <summary>
        /// Applies the same recipient, address and same-day checks as _PrepareNotification. Each
        /// matching row becomes a personal greeting, taken either from the template or from the
        /// built-in HTML text below.
        /// </summary>
        private void _PrepareNotification_Brivonia(System.Data.DataTable aData, bool aExcludeMES)
        {
            string ss = string.Empty;

            int iOs = aData.Columns.IndexOf("os_cislo");
            int iPom = aData.Columns.IndexOf("cislo_pom");
            AlriDor.AS.ASClasses.NotificationsRecipients.EVztahyAdresatu vztah = AlriDor.AS.ASClasses.NotificationsRecipients.EVztahyAdresatu.PrimyNadrizeny_Kmen_Alternat;

            /* Při požadavku na adresáty 3. typu je nutné určit, které sloupce obsahují osobní číslo a číslo poměru.
             * vPrijemce = Dictionary
             * - key: os. číslo příjemce
             * - value: List<OSC_POMER> - seznam os. čísel a čísel poměrů zaměstnanců, na které se vztahuje daný příjemce
             */
            Dictionary<decimal, List<AlriDor.Funkce.OSC_POMER>> vPrijemci = AlriDor.AS.ASClasses.NotificationsRecipients.GetPrijemci(Kod, vztah, iOs, iPom, aData);
            ASAudit.Write(this, string.Format("Počet příjemců: {0}.", vPrijemci.Count));
            foreach (var prijemce in vPrijemci)
            {
                // Načtení osobního čísla příjemce.
                decimal vOs = prijemce.Key;

                string email = AlriDor.Funkce.Pracovnik.GetEmailDoPrace(vOs);
                if (!AlriDor.Zpravy.Zpravy.IsEmailAdres(ref email))
                {
                    ASAudit.Write(this, "E-mail příjemce '" + email + "' nemá spávný tvar. os_cislo=" + vOs.ToString("F0") + ".", true);
                    continue;
                }

                string sql = $@"SELECT COUNT(id) FROM zpr_notif" +
                    $@" WHERE typ = {Kod}" +
                    $@" AND os_cislo = {vOs}" +
                    $@" AND datum_od = " + SqlPrikaz.DateTimeToString(DateTime.Today);

                short number = SqlPrikaz.ExecuteScalarInt16(sql, 0);
                if (number > 0)
                {
                    ASAudit.Write(this, $@"Tento den již byla notifikace pro os. číslo {vOs.ToString("F0")} zaslána.");
                    continue;
                }

                StringBuilder textInformace = new StringBuilder();
                ASAudit.Write(Kod, "Příprava textové informace pro os. číslo " + vOs.ToString("F0") + ".");

                /* Pro příjemce z pole vPrijemci, kteří odpovídají os. číslu načteme data. */
                foreach (DataRow row in aData.Select("os_cislo = " + vOs.ToString("F0") + ""))
                {
                    DateTime? termin = AlriDor.Data.GetNullOrData.GetDateTime(row["termin"]);

                    if (termin.HasValue == true) // Zaměstnanec, co ma blizici se Termin lek. prohlidky.
                    {
                        decimal os_cislo = AlriDor.Data.GetNullOrData.GetDecimal(row["os_cislo"], 0);
                        // These defaults match those used in _GetData_Brivonia, so the exclusion
                        // check uses the same os_cislo and cislo_pom pair that the reduction step
                        // keyed on.
                        short cisloPom = AlriDor.Data.GetNullOrData.GetInt16(row["cislo_pom"], - 1);
                        string jmeno = AlriDor.Data.GetNullOrData.GetString(row["jmeno"], true);
                        string prijmeni = AlriDor.Data.GetNullOrData.GetString(row["prijmeni"], true);

                        // The default 0 matches the clamping in _GetData_Brivonia.
                        int pocetDni = AlriDor.Data.GetNullOrData.GetInt32(row["pocet_dnu"], 0);

                        if (excludeMimoEvidencniStav == true)
                        {
                            if (Dny_Mimo.Get(os_cislo, cisloPom, DateTime.Today, DateTime.Today) > 0)
                            {
                                ASAudit.Write(Kod, $@"Zaměstnanec v mimoevidenčním stavu nebude zařazen. Os. číslo = {os_cislo.ToString("F0")}, číslo pom. = {cisloPom}.");
                                continue;
                            }
                        }

                        string hodnota = string.Empty;

                        // ExistTemplate decides the source of the text. With a template, the text
                        // is filled from this row. Without one, the built-in greeting inserts
                        // pocetDni; a value of 10 yields "končí za 10 dní".
                        if (ExistTemplate == true)
                            hodnota = GetTextFromTemplate(row);
                        else
                        {
                            hodnota = $@"Vážený/á <b>" + jmeno + " " + prijmeni + "</b><br>" 
                                + string.Format("dovolujeme si Vás upozornit, že platnost Vaší poslední pracovně-lékařské prohlídky končí za {0} dní.<br>", pocetDni)
                                + "Proto je nezbytné, abyste si co nejdříve zařídil/a novou prohlídku. Přihlaste se prosím k termínu přes<br>"
                                + @"<a href=""https://intranet.example/ksprtl/Zamestnanec/LekProhlRezZam.aspx"">KS portál (intranet.example)</a>"
                                + "<br><br>"
                                + "Nezapomeňte si s sebou vzít výpis ze zdravotní dokumentace od obvodního lékaře a vzorek ranní moči.";
                        }

                        // Texts of several rows for one recipient are appended without a
                        // separator. Rows are unique per os_cislo and cislo_pom, so a recipient
                        // with two employments gets two greetings in one message.
                        textInformace.Append(hodnota);
                    }
                }

                /* Když data nesedí - nic se nestaví. */
                if (textInformace.Length <= 0)
                    continue;

                // As in _PrepareNotification, one notification record and one message are stored
                // per recipient, with the same subject, time bounds and error handling.
                N118_KonciPlatnostLekarskeProhlidkyZam n118dog = new N118_KonciPlatnostLekarskeProhlidkyZam();
                n118dog.Os_Cislo = vOs;
                n118dog.Predmet = "Končí platnost lékařské prohlídky";

                n118dog.Save(ref ss);

                ASAudit.Write(n118dog, string.Format("Vytvoření notifikace. os_cislo={0}, zpr_notif.id={1}.", n118dog.Os_Cislo.Value.ToString("F0"), n118dog.Id));
                if (!string.IsNullOrEmpty(ss))
                {
                    ASAudit.Write(n118dog, "Chyba při ukládání do tabulky 'zpr_notif'. " + ss, true);
                    continue;
                }

                string Telo = textInformace.ToString();
                ASAudit.Write(n118dog, string.Format("Vytvoření těla zprávy. os_cislo={0}, zpr_notif.id={1}.", n118dog.Os_Cislo.Value.ToString("F0"), n118dog.Id));

                int id = Zpravy.Insert(n118dog.Id, Zprava.TypZpravy.email, email, 0, n118dog.Predmet, Telo, n118dog.Datum_od, n118dog.Datum_do, "000000", "235959", Priorita, Grupa, 10, "UTF8", null, null, null, null, ref ss);
                ASAudit.Write(n118dog, string.Format("Zápis zprávy do databáze. os_cislo={0}, zpravy.id={1}.", n118dog.Os_Cislo.Value.ToString("F0"), id));
                if (!string.IsNullOrEmpty(ss))
                {
                    ASAudit.Write(n118dog, "Chyba při ukládání do tabulky 'zpravy'. " + ss, true);
                    continue;
                }

            }
        }
    }
}
