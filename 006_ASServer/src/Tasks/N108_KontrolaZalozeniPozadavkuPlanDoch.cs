/*
 * Warns superiors about planned attendance entries for which no request has been created yet.
 * GetData reads plans without a request up to a number of days ahead set by Specifikum01, dropping
 * plans that already have a zpr_notif record of this type for the same employee and plan id.
 * Prepare filters the rows by plan date and groups them by recipients related through the centre
 * or as administrator. It then queues one e-mail per recipient, with one block per related
 * employee.
 */
namespace ASServer.Tasks
{
    using AlriDor.AS.ASClasses;
    using AlriDor.Data;
    using AlriDor.Funkce;
    using AlriDor.Reminder;
    using System;
    using System.Collections.Generic;
    using System.Data;
    using System.Linq;
    using System.Text;
    using Atc = ASServer.Objects.ENotifikaceInfoKod;

    internal class N108_KontrolaZalozeniPozadavkuPlanDoch : Notification
    {
        public override Atc KodInfo => Atc.N108KontrolaZalPozPlanDoch;
        public override string NazevTypu => "Kontrola založení požadavku plánované docházky";

        public override void Prepare()
        {
            string druhDokumentu = DataInfo.TaskParameters.Specifikum01;
            string predmet = DataInfo.TaskParameters.Specifikum02;
            DataTable dt = GetData();
            ASAudit.Write(this, string.Format("Počet načtených záznamů: {0}.", dt.Rows.Count));
            // The reference-date filter runs on datum_plan with Specifikum01 and Specifikum02; no
            // reference date is passed here.
            int iNazevSlSkupiny = dt.Columns.IndexOf("datum_plan");
            dt = N099_Sablona.FilteringByReferenceDate(dt, iNazevSlSkupiny, druhDokumentu, predmet);
            ASAudit.Write(this, string.Format("Počet záznamů po filtraci dat dle parametrů: {0}.", dt.Rows.Count));

            int iOsCislo = dt.Columns.IndexOf("os_cislo");
            // Both relations are combined as flags. The result is iterated with the recipient's
            // personal number as the key and OSC_POMER entries as the value, based on the os_cislo
            // column of the filtered table.
            NotificationsRecipients.EVztahyAdresatu prijemceValue
                = AlriDor.AS.ASClasses.NotificationsRecipients.EVztahyAdresatu.Stredisko | AlriDor.AS.ASClasses.NotificationsRecipients.EVztahyAdresatu.JeSpravceSobNebo;
            var prijemci = NotificationsRecipients.GetPrijemci(Kod, prijemceValue, iOsCislo, null, dt);

            ASAudit.Write(this, string.Format("Počet příjemců: {0}.", prijemci.Count));

            foreach (var prijemce in prijemci)
            {
                // err and sb are created fresh for each recipient, so an error or text from one
                // recipient does not carry over to the next.
                string err = string.Empty;
                StringBuilder sb = new StringBuilder();
                decimal osobniCislo = prijemce.Key; //os.č.příjemce
                // Messages go to the recipient's work e-mail; an invalid address is recorded as an
                // error and the recipient is skipped.
                string emailPracovnika = Pracovnik.GetEmailDoPrace(osobniCislo);

                if (!AlriDor.Zpravy.Zpravy.IsEmailAdres(ref emailPracovnika))
                {
                    SaveErr(string.Format("E-mail příjemce '{0}' nemá spávný tvar. os_cislo={1}", emailPracovnika, osobniCislo), false);
                    continue;
                }

                // Each entry produces its own table with greeting and footer. A recipient with
                // several entries gets several such blocks in one body, and an entry without
                // matching rows still adds a block with no plan lines.
                foreach (OSC_POMER item in prijemce.Value)
                {
                    StringBuilder sbOne = new StringBuilder();

                    ASAudit.Write(Kod, "Příprava textové informace s os. číslem " + item.Os_cislo.ToString("F0") + ".");

                    //tabulka pouze pro toliko v notifikaci uvedeny zaznamy (nemusi byt vsechny)
                    foreach (DataRow r in dt.Select("os_cislo = " + item.Os_cislo.ToString("F0")))
                    {
                        decimal OsCislo = GetNullOrData.GetDecimal(r["os_cislo"], decimal.Zero);
                        short kod = GetNullOrData.GetInt16(r["kod"], 0);
                        string plan = GetNullOrData.GetString(r["nazev"]);
                        DateTime? date = GetNullOrData.GetDateTime(r["datum_plan"]);
                        string html = string.Format("<tr><td><b>{0} - {1}</b>, plánované datum: {2}</td></tr>", kod, plan, date.Value.ToString("dd.MM.yyyy"));

                        sbOne.Append(html);
                    }
                    //zahlavi notif zpravy
                    sb.Append("<table>");
                    sb.Append("<tr><td>Dobrý den,</br></br>dosud nebyl založen požadavek pro níže uvedené záznamy z plánovacího kalendáře:</br></br></td></tr>");
                    sb.Append(sbOne);
                    sb.Append("<tr><td></br></br>Automaticky vygenerováno. Neodpovídejte prosím na tento e-mail!</td></tr>");
                    sb.Append("</table>");
                }

                // sb is non-empty once the recipient has at least one entry, and only then are a
                // notification and its message saved.
                if (sb.Length > 0)
                {
                    N108_KontrolaZalozeniPozadavkuPlanDoch notif = new N108_KontrolaZalozeniPozadavkuPlanDoch();
                    notif.Os_Cislo = osobniCislo;
                    notif.Predmet = "Založení požadavku plánované docházky";

                    notif.Save(ref err);
                    ASAudit.Write(notif, string.Format("Vytvoření notifikace. os_cislo={0}, zpr_notif.id={1}.", notif.Os_Cislo.Value.ToString("F0"), notif.Id), false);

                    if (!string.IsNullOrEmpty(err))
                    {
                        ASAudit.Write(notif, $"Chyba při ukládání do tabulky 'zpr_notif'. {err}", true);
                        continue;
                    }

                    string body = sb.ToString();
                    ASAudit.Write(notif, string.Format("Vytvoření těla zprávy. os_cislo={0}, zpr_notif.id={1}.", notif.Os_Cislo.Value.ToString("F0"), notif.Id), false);
                    // The message takes the date and time window from the new notification.
                    int zpravyId = ASZpravy.Insert(notif.Id, AlriDor.Zpravy.Zprava.TypZpravy.EMail, emailPracovnika, notif.Predmet, body,
                                                    notif.Datum_od, notif.Datum_do, notif.Cas_od, notif.Cas_do, Priorita, Grupa, null, null, ref err);
                    ASAudit.Write(notif, string.Format("Zápis zprávy do databáze. os_cislo={0}, zpravy.id={1}.", notif.Os_Cislo.Value.ToString("F0"), zpravyId), false);

                    if (!string.IsNullOrEmpty(err))
                    {
                        ASAudit.Write(notif, $"Chyba při ukládání do tabulky 'zpravy'. {err}", true);
                        continue;
                    }
                }
            }
        }

        public override DataTable GetData()
        {
            DataTable dt = new DataTable();
            dt.Columns.Add("id", typeof(string));
            dt.Columns.Add("os_cislo", typeof(decimal));
            dt.Columns.Add("kod", typeof(short));
            dt.Columns.Add("nazev", typeof(string));
            dt.Columns.Add("datum_plan", typeof(DateTime));

            string zadaneKody = DataInfo.TaskParameters.Specifikum01; //v parametrech 
            if (string.IsNullOrEmpty(zadaneKody)) { return dt; }

            List<int> listKodu = new List<int>();

            // Specifikum01 must list integers separated by commas; an entry that does not convert
            // stops the task with AsServerException.
            try { listKodu = zadaneKody.Split(',').Select(n => Convert.ToInt32(n)).ToList(); }
            catch (Exception ex) { throw new AsServerException(ex); }
            
            // Only the largest value sets the range. For "1,3,7", the dates passed to
            // GetNezazadanePlany are today and today plus seven days.
            int maxRoznice = listKodu.Max(); //maximalni delka hledani 

            DateTime maxDatum = DateTime.Today;
            DateTime minDatum = DateTime.Today.AddDays(maxRoznice);

            var dochPlany = ZamKalendar.GetNezazadanePlany(maxDatum, minDatum);

            //filtrovani dat, abychom omezili stranku plan. dochazky, pro ktere jsme jiz notifikaci posilali (vuci pozadavkum stejneho typu)
            foreach (var plan in dochPlany)
            {
                string id = plan.ID.ToString();
                decimal os_cislo = (decimal)plan.OsCislo;

                // A plan is left out when a zpr_notif record of this type already exists for the
                // same employee with zdroj_info equal to the plan id. Doubling apostrophes keeps
                // the id a valid SQL string literal.
                int pocetZaznamu = SqlPrikaz.ExecuteScalarInt16($"SELECT COUNT(zdroj_info) FROM zpr_notif" +
                                                           $" WHERE typ = {Kod}" +
                                                           $" AND os_cislo = {os_cislo}" +
                                                           $" AND zdroj_info = '{id.Replace("'", "''")}'", 0);                                                

                if (pocetZaznamu <= 0)
                {
                    DataRow dr = dt.NewRow();
                    DateTime tmpDate = plan.Start;
                    short tmpKod = plan.Kod.Value;
                    // The name comes from the first attendance code in the full list with the same
                    // kod.
                    string tmpNazev = AlriDor.Dochazka.PlanovaniSmen.GetDochKody("all").FirstOrDefault(x => x.kod == tmpKod).nazev;

                    dr["id"] = id;
                    dr["kod"] = tmpKod; //id plan. dochazky
                    dr["nazev"] = tmpNazev;
                    dr["os_cislo"] = os_cislo;
                    dr["datum_plan"] = tmpDate;
                    dt.Rows.Add(dr);
                }
            }
            
            return dt;
        }
    }
}
