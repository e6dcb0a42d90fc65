/*
 * Sends notices about employment relationships that end today or later. Prepare loads those
 * relationships, narrows them by the reference-date parameters and queues email messages by one of
 * two routes. When parameter 08 holds addresses, one shared HTML table listing every relationship
 * is queued for each valid address under a single notification record. Otherwise each supervisor
 * found by NotificationsRecipients gets their own notification record and a table of only the
 * relationships assigned to them. Process runs separately and sends whatever messages ASZpravy
 * selects for this notification at the current time. GetData's column names are what the
 * filtering, the Select expressions and the row readers rely on.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;

using AlriDor.AS.ASClasses;
using AlriDor.Data;
using AlriDor.Funkce;
using AlriDor.Zpravy;

namespace ASServer
{
    public class N085_UkonceniPPV : Notification
    {
        /// <summary>
        /// Kód info depeše dané notifikace
        /// </summary>
        public override Objects.ENotifikaceInfoKod KodInfo { get { return Objects.ENotifikaceInfoKod.N085UkonceniPPV; } }

        /// <summary>
        /// Název typu notifikace
        /// </summary>
        public override string NazevTypu { get { return "Ukončení pracovních poměrů"; } }

        /// <summary>
        /// Implicitní konstruktor.
        /// </summary>
        public N085_UkonceniPPV()
        {
            // Every instance carries this application extension value, including the ones Prepare
            // creates for each recipient.
            RozsireniAplikace = "NOTIF_UKONCENIPPV";
        }

        /// <summary>
        /// Vytvoří notifikaci a nastaví ji jako aktuální.
        /// </summary>
        public override void Prepare()
        {
            string err = string.Empty;
            StringBuilder sbBodyTxt = new StringBuilder();

            // Parameter 08 decides the route. The two flags are always opposite, so exactly one of
            // the two branches below runs.
            string prijemciPodleVztahuK = DataInfo.TaskParameters.Specifikum08;
            bool prijemciPodleVztahuK_neprazdne = !string.IsNullOrEmpty(prijemciPodleVztahuK);
            bool prijemciRizeniProcesu = !prijemciPodleVztahuK_neprazdne;

            // The data is loaded before the route matters, so both branches work from the same
            // filtered table.
            DataTable dt = GetData();

            ASAudit.Write(this, $"Načteno poměrů: {dt.Rows.Count}.");

            string referencedate_type = DataInfo.TaskParameters.Specifikum01;
            string referencedate_dat_od = DataInfo.TaskParameters.Specifikum02;

            int idxUkonceni = dt.Columns.IndexOf("datum_ukonc");
            // The end-date column is found by name, and the table is replaced with the filtered
            // result. Parameter 01 supplies the reference-date type and parameter 02 the start
            // date, both passed as they stand.
            dt = N099_Sablona.FilteringByReferenceDate(
                dt, 
                idxUkonceni,
                referencedate_type,
                referencedate_dat_od);

            ASAudit.Write(this, $"Počet poměrů po filtraci dat dle parametrů: {dt.Rows.Count}.");

            // Nothing has been saved yet at this point, so an empty result leaves no notification
            // or message behind.
            if (dt.Rows.Count == 0)
            {
                // Když není nic k odeslání pak končim, není co odesílat.
                return;
            }

            if (prijemciPodleVztahuK_neprazdne)
            {
                // Adresáti na základě parametru.

                ASAudit.Write(this, $"Příprava pro odeslání notifikací na e-mail zadaný v parametrech úlohy.");

                // Sestavíme tělo notifikace, které budou všichni příjemci mít stejné.
                sbBodyTxt.Append("<table>");

                // The body is built once, before the addresses are handled. Every recipient on
                // this route gets the same list, in the order GetData returned it: latest end date
                // first, then by name.
                foreach (DataRow row in dt.Rows)
                {
                    // Missing values fall back to 0 for the personal number, -1 for the
                    // relationship number, the latest possible date for the end date and the
                    // earliest possible date for the probation date.
                    decimal os_cislo = AlriDor.Data.GetNullOrData.GetDecimal(row["os_cislo"], 0);
                    short cislo_pom = AlriDor.Data.GetNullOrData.GetInt16(row["cislo_pom"], -1);
                    DateTime datum_ukonc = AlriDor.Data.GetNullOrData.GetDateTime(row["datum_ukonc"], DateTime.MaxValue);
                    DateTime zk_doba = AlriDor.Data.GetNullOrData.GetDateTime(row["zk_doba"], DateTime.MinValue);
                    string titul = AlriDor.Data.GetNullOrData.GetString(row["titul"], "", true);
                    string jmeno = AlriDor.Data.GetNullOrData.GetString(row["jmeno"], true);
                    string prijmeni = AlriDor.Data.GetNullOrData.GetString(row["prijmeni"], true);
                    string titul_za = AlriDor.Data.GetNullOrData.GetString(row["titul_za"], "", true);

                    // Trim removes the spaces left by empty titles: with both titles empty, first
                    // name X and surname Y give "X Y".
                    string fullName = $"{titul} {jmeno} {prijmeni} {titul_za}".Trim();

                    sbBodyTxt.Append("<tr><td>");
                    sbBodyTxt.Append($"Dne <b>{datum_ukonc.ToString("dd.MM.yyyy")}</b> končí pracovní poměr zaměstnanci <b>{fullName}</b> s osobním číslem <b>{os_cislo}</b> a číslem poměru <b>{cislo_pom}</b>.");

                    // The probation sentence is added when probation lasts until or past the end
                    // date. With no probation date, the MinValue default keeps it off.
                    if (zk_doba >= datum_ukonc)
                    {
                        sbBodyTxt.Append(" Tento zaměstnanec je ve zkušební době.");
                    }

                    sbBodyTxt.Append("</td></tr>");
                }

                sbBodyTxt.Append("</table>");

                // Načtu data na základě parametrů notifikace.

                List<string> emails = new List<string>();
                // Empty pieces are dropped, so a doubled or trailing comma adds no recipient.
                emails = prijemciPodleVztahuK.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries).ToList();

                /* E-maily z parametrů */
                N085_UkonceniPPV notifemail = new N085_UkonceniPPV();
                // One notification record serves all parameter addresses. If saving it fails, the
                // whole route stops and nothing is queued.
                notifemail.Save(ref err);
                // This line is written before the error check, so it also appears for a failed
                // save.
                ASAudit.Write(notifemail, $"Vytvoření notifikace. zpr_notif.id={notifemail.Id}.");

                if (!string.IsNullOrEmpty(err))
                {
                    ASAudit.Write(notifemail, $"Chyba při ukládání do tabulky 'zpr_notif'. {err}", aIsErr: true);
                    return; // Když má nadejít chyba při ukládání záznamu do tabulky záznamů notifikací končím.
                }

                foreach (string email in emails)
                {
                    // IsEmailAdres takes its argument by reference, so it checks a copy. The
                    // message is still stored with the entry exactly as split. Entries that fail
                    // the check are audited and skipped.
                    string emailToCheck = email;
                    if (!AlriDor.Zpravy.Zpravy.IsEmailAdres(ref emailToCheck))
                    {
                        ASAudit.Write(this, $"E-mail '{email}' zadaný v parametrech úlohy nemá spávný tvar.", true);
                        continue;
                    }

                    string msgBody = sbBodyTxt.ToString();

                    ASAudit.Write(notifemail, $"Vytvoření těla zprávy. zpr_notif.id={notifemail.Id}.");

                    // Each valid address gets its own message row with state 10 and personal
                    // number 0, all pointing at the shared notification id. An insert error is
                    // audited, and the loop continues with the next address.
                    int resultEmail = AlriDor.Zpravy.Zpravy.Insert(
                                                    id_notif: notifemail.Id,
                                                    typ: AlriDor.Zpravy.Zprava.TypZpravy.Email,
                                                    adresa: email,
                                                    os_cislo: 0,
                                                    predmet: notifemail.Predmet,
                                                    text_zpravy: msgBody,
                                                    datum_od: notifemail.Datum_od,
                                                    datum_do: notifemail.Datum_do,
                                                    cas_od: Cas_od?.ToString("HHmmss"),
                                                    cas_do: Cas_do?.ToString("HHmmss"),
                                                    priorita: Priorita,
                                                    grupa: Grupa,
                                                    stav: 10,
                                                    nazev_kod: "UTF8",
                                                    rozsireni_aplikace: null,
                                                    rozsireni_komponenta: null,
                                                    rozsireni_uzivatel: null,
                                                    rozsireni_zapis: null,
                                                    err_msg: ref err);

                    ASAudit.Write(notifemail, $"Zápis zprávy do databáze. zpravy.id={resultEmail}.");
                    if (!string.IsNullOrEmpty(err))
                        ASAudit.Write(notifemail, $"Chyba při ukládání do tabulky 'zpravy'. {err}", aIsErr: true);
                }
            }

            if (prijemciRizeniProcesu)
            {
                // Adresáti podle příslušnosti k organizaci.
                ASAudit.Write(this, $"Příprava pro odeslání notifikací na e-mail nadřízených zaměstnanců.");

                int idxOsCislo = dt.Columns.IndexOf("os_cislo");
                // GetPrijemci receives the table and the index of its personal-number column. It
                // returns, keyed by supervisor personal number, the employee and relationship
                // pairs that supervisor should be told about.
                Dictionary<decimal, List<OSC_POMER>> accepted = NotificationsRecipients.GetPrijemci(Kod,
                        NotificationsRecipients.EVztahyAdresatu.Nadrizeny,
                        idxOsCislo,
                        null,
                        dt);

                ASAudit.Write(this, $"Počet nalezených příjemců: {accepted.Count}.");

                // The body builder is reused, so it is cleared at the start of each recipient.
                foreach (KeyValuePair<decimal, List<OSC_POMER>> items in accepted)
                {
                    /* body */
                    sbBodyTxt.Clear();

                    decimal os_cislo_adresata = items.Key;
                    // The recipient's work email is looked up by personal number. If it fails the
                    // format check, which may adjust it through the reference, the recipient is
                    // skipped and nothing is saved for them.
                    string emailAdresata = Pracovnik.GetEmailDoPrace(os_cislo_adresata);

                    if (!AlriDor.Zpravy.Zpravy.IsEmailAdres(ref emailAdresata))
                    {
                        ASAudit.Write(this, $"E-mail příjemce '{emailAdresata}' nemá spávný tvar.", true);
                        continue;
                    }

                    foreach (OSC_POMER item in items.Value)
                    {
                        // Najdu všechny notifikace k dané kombinaci cislo_pom, os_cislo (stranou odeslané notifikace) a sestavím výslednou zprávu.
                        ASAudit.Write(Kod, $"Příprava textové informace s os. číslem {item.Os_cislo.ToString("F0")}.");
                        // Rows are picked by personal number and relationship number. F0 writes
                        // the decimal without decimal places (12345.0 becomes "12345"), so the
                        // filter compares whole numbers.
                        foreach (DataRow row in dt.Select($"os_cislo = {item.Os_cislo.ToString("F0")} AND cislo_pom = {item.Cislo_pom}"))
                        {
                            decimal os_cislo = AlriDor.Data.GetNullOrData.GetDecimal(row["os_cislo"], 0);
                            short cislo_pom = AlriDor.Data.GetNullOrData.GetInt16(row["cislo_pom"], -1);
                            DateTime datum_ukonc = AlriDor.Data.GetNullOrData.GetDateTime(row["datum_ukonc"], DateTime.MaxValue);
                            DateTime zk_doba = AlriDor.Data.GetNullOrData.GetDateTime(row["zk_doba"], DateTime.MinValue);
                            string titul = AlriDor.Data.GetNullOrData.GetString(row["titul"], "", true);
                            string jmeno = AlriDor.Data.GetNullOrData.GetString(row["jmeno"], true);
                            string prijmeni = AlriDor.Data.GetNullOrData.GetString(row["prijmeni"], true);
                            string titul_za = AlriDor.Data.GetNullOrData.GetString(row["titul_za"], "", true);

                            string fullName = $"{titul} {jmeno} {prijmeni} {titul_za}".Trim();

                            sbBodyTxt.Append("<tr><td>");
                            // The sentence matches the parameter route word for word, so both
                            // routes produce identical rows for the same relationship.
                            sbBodyTxt.Append($"Dne <b>" + datum_ukonc.ToString("dd.MM.yyyy") + $"</b> končí pracovní poměr zaměstnanci <b>{fullName}</b> s osobním číslem <b>{os_cislo}</b> a číslem poměru <b>{cislo_pom}</b>.");

                            if (zk_doba >= datum_ukonc)
                            {
                                sbBodyTxt.Append(" Tento zaměstnanec je ve zkušební době.");
                            }

                            sbBodyTxt.Append("</td></tr>");
                        }
                    }

                    // A recipient whose pairs match no rows ends with an empty builder and gets no
                    // notification or message.
                    if (sbBodyTxt.Length > 0)
                    {
                        // The opening tag is inserted at position 0 only once rows exist, because
                        // whether any row would match is not known until the loops have run.
                        sbBodyTxt.Insert(0, "<table>");
                        sbBodyTxt.Append("</table>");

                        // Zapíšu záznam o dané notifikaci
                        N085_UkonceniPPV notif = new N085_UkonceniPPV()
                        {
                            Os_Cislo = os_cislo_adresata
                        };
                        // Each recipient gets a separate notification record carrying their
                        // personal number. A save error skips only that recipient, whereas the
                        // parameter route stops entirely.
                        notif.Save(ref err);
                        ASAudit.Write(notif, $"Vytvoření notifikace. os_cislo={notif.Os_Cislo.Value.ToString("F0")}, zpr_notif.id={notif.Id}.");

                        if (!string.IsNullOrEmpty(err))
                        {
                            ASAudit.Write(notif, $"Chyba při ukládání do tabulky 'zpr_notif'. {err}", aIsErr: true);
                            continue; // Když má nadejít chyba při ukládání záznamu do tabulky záznamů notifikací končím.
                        }

                        // Pomocí INSERT INTO uloží se jeden záznam pro pracovníka na kterého zpráva parametrů, která obsahuje všechna info hlášení k notifikaci ukončení pracovního poměru.

                        string msgBody = sbBodyTxt.ToString();

                        ASAudit.Write(notif, $"Vytvoření těla zprávy. os_cislo={notif.Os_Cislo.Value.ToString("F0")}, zpr_notif.id={notif.Id}.");

                        // The message itself is stored with personal number 0. The recipient's
                        // number lives only on the notification record.
                        int result = AlriDor.Zpravy.Zpravy.Insert(
                                                        id_notif: notif.Id,
                                                        typ: AlriDor.Zpravy.Zprava.TypZpravy.Email,
                                                        adresa: emailAdresata,
                                                        os_cislo: 0,
                                                        predmet: notif.Predmet,              // předmět
                                                        text_zpravy: msgBody,                // text zprávy
                                                        datum_od: notif.Datum_od,            // datum od
                                                        datum_do: notif.Datum_do,            // datum do
                                                        cas_od: Cas_od?.ToString("HHmmss"),  // čas od
                                                        cas_do: Cas_do?.ToString("HHmmss"),  // čas do
                                                        priorita: Priorita,                  // priorita
                                                        grupa: Grupa,                        // skupina
                                                        stav: 10,                            // stav
                                                        nazev_kod: "UTF8",                   // název kódování
                                                        rozsireni_aplikace: null,            // přiřazení zprávy do rozšíření aplikace (napr. PERP) - procesů
                                                        rozsireni_komponenta: null,          // přiřazení zprávy do rozšíření komponenty (napr. OKN_VYB_UDALOST) - končí na hlášení aplikace, do databáze se zápis neprovádí
                                                        rozsireni_uzivatel: null,            // přiřazení zprávy konkrétnímu přihlášenému uživateli (např. ASWEB_MOJE)
                                                        rozsireni_zapis: null,               // přiřazení zprávy ke konkrétnímu záznamu (napr. doklad)
                                                        err_msg: ref err);                   // chyba

                        ASAudit.Write(notif, $"Zápis zprávy do databáze. os_cislo={notif.Os_Cislo.Value.ToString("F0")}, zpravy.id={result}.");

                        if (!string.IsNullOrEmpty(err))
                            ASAudit.Write(notif, $"Chyba při ukládání do tabulky 'zpravy'. {err}", aIsErr: true);
                    }
                }
            }
        }

        /// <summary>
        /// Provede náhled na data, která se vypustí do procesu.
        /// </summary>
        public override void Process()
        {
            // Process uses nothing Prepare left on this object. It reads the stored messages back
            // through GetZpravyId and Notif.GetZpravy, then sends each one with the configured
            // sender address.
            Objects.Init();

            List<int> accepted = ASZpravy.GetZpravyId(this, DateTime.Now, true);
            ASAudit.Write(this, $"Počet záznamů k odeslání: {accepted.Count}.");

            List<Zprava> zpravy = Notif.GetZpravy(accepted);
            ASAudit.Write(this, $"Počet zpráv k odeslání: {zpravy.Count}.");

            foreach (Zprava z in zpravy)
            {
                ASAudit.Write(this, $"Odeslání zprávy. zpravy.id={z.Id}, e-mail={z.Adresa}.");
                ASZpravy.SendZpravy(Kod, z, null, DataInfo.EmailOdesilatele);
            }
        }

        /// <summary>
        /// Načte data k notifikaci.
        /// </summary>
        /// <returns></returns>
        public override DataTable GetData()
        {
            // The columns are declared explicitly so the row readers, the date filter and Select
            // find the names they use. cislo_pom is an int column, although the value put into it
            // is read as Int16.
            DataTable dt = new DataTable();
            dt.Columns.Add("os_cislo", typeof(decimal));
            dt.Columns.Add("cislo_pom", typeof(int));
            dt.Columns.Add("datum_ukonc", typeof(DateTime));
            dt.Columns.Add("zk_doba", typeof(DateTime));
            dt.Columns.Add("titul", typeof(string));
            dt.Columns.Add("jmeno", typeof(string));
            dt.Columns.Add("prijmeni", typeof(string));
            dt.Columns.Add("titul_za", typeof(string));

            // Loads only relationships ending today or later, joined to their employee by personal
            // number. The date is embedded through SqlPrikaz.ValueToString, and rows are ordered
            // by latest end date first, then surname, first name and titles.
            using (IDataReader rd = SqlPrikaz.ExecuteReader(
                    $"SELECT ppv.os_cislo, ppv.cislo_pom, ppv.datum_ukonc, ppv.zk_doba, z.titul, z.jmeno, z.prijmeni, z.titul_za FROM prac_pom ppv, pracovnici z WHERE ppv.os_cislo = z.os_cislo AND datum_ukonc >= {SqlPrikaz.ValueToString(DateTime.Today)}" +
                    "ORDER BY ppv.datum_ukonc DESC, z.prijmeni, z.jmeno, z.titul_za, z.titul", null))
            {
                while (rd.Read())
                {
                    // Uses the same defaults as Prepare: 0 for a missing personal number and -1
                    // for a missing relationship number.
                    decimal os_cislo = GetNullOrData.GetDecimal(rd, "os_cislo", 0);
                    short cislo_pom = GetNullOrData.GetInt16(rd, "cislo_pom", -1);

                    var item = dt.NewRow();
                    item["os_cislo"] = os_cislo;
                    item["cislo_pom"] = cislo_pom;
                    // Dates are stored exactly as GetDbDateTime returns them. The readers in
                    // Prepare then apply their own MaxValue and MinValue defaults when a cell
                    // holds no date.
                    item["datum_ukonc"] = GetNullOrData.GetDbDateTime(rd, "datum_ukonc");
                    item["zk_doba"] = GetNullOrData.GetDbDateTime(rd, "zk_doba");
                    item["titul"] = GetNullOrData.GetString(rd, "titul", true);
                    item["jmeno"] = GetNullOrData.GetString(rd, "jmeno", true);
                    item["prijmeni"] = GetNullOrData.GetString(rd, "prijmeni", true);
                    item["titul_za"] = GetNullOrData.GetString(rd, "titul_za", true);

                    dt.Rows.Add(item);
                }
            }

            return dt;
        }
    }
}
