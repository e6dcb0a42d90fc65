/*
 * Sends reminders to employees whose assigned vehicles lack recorded kilometres for the current
 * month. GetData finds vehicle assignments overlapping the month and asks SlcUjeteKm for each
 * employee's kilometre records. It emits one row for every record with neither private nor
 * business kilometres filled. Prepare passes those rows to NotificationsRecipients.GetPrijemci
 * and, per returned employee number, saves one notification and inserts one e-mail to the work
 * address. The e-mail lists each missing period, plate and vehicle name and can carry a portal
 * link. Process then sends the messages due now.
 */
using AlriDor.AS.ASClasses;
using AlriDor.Data;
using AlriDor.Extensions;
using AlriDor.Funkce;
using AlriDor.Zpravy;
using Objects = ASServer.Objects;
using System;
using System.Data;
using System.Linq;
using System.Text;
using AlriDor.Sluzebky;

namespace ASServer
{
    /// <summary>
    /// Not.79 – Služobné cesty – chýbajúce „Prejdené kilometre“ - zamestnanec
    /// </summary>
    class N079_SluzCestyKmZam : Notification
    {
        public override Objects.ENotifikaceInfoKod KodInfo => Objects.ENotifikaceInfoKod.N079SluzCestyKmZam;

        public override string NazevTypu => "Nevyplněny ujeté kilometry u služebních cest (zaměstnanec)";

        public override void Prepare()
        {
            
            string telo_chyby = string.Empty;
            var data = GetData();
            ASAudit.Write(this, $"Načteno záznamů: {data.Rows.Count}.");
            // The column index lets GetPrijemci read employee numbers from the data rows; the key
            // of each returned entry is the employee number.
            var osCisloSloupec = data.Columns.IndexOf("os_cislo");
            foreach (var x in NotificationsRecipients.GetPrijemci(Kod, 
                         NotificationsRecipients.EVztahyAdresatu.RadkyVRozsahu, 
                         osCisloSloupec, null, data))
            {
                decimal os_cislo = x.Key;
                N079_SluzCestyKmZam notif = new N079_SluzCestyKmZam();
                ASAudit.Write(notif, $"Zpracování notifikace pro zaměstnance. os_cislo={os_cislo:F0}.");

                //email
                string email = Pracovnik.GetEmailDoPrace(os_cislo);
                if (!Zpravy.IsEmailAdres(ref email))
                {
                    ASAudit.Write(this, $"E-mail do práce u zaměstnance s os. č. {os_cislo:F0} nemá spávný tvar.", true);
                    continue;
                }

                StringBuilder ujeteKm = new StringBuilder();
                // The F0 format drops decimals, e.g. 1234.00 becomes the filter "os_cislo = 1234",
                // selecting every missing entry of that employee.
                foreach (var row in data.Select($"os_cislo = {os_cislo:F0}"))
                {
                    
                    string spz = GetNullOrData.GetString(row["spz"]);
                    string aut = GetNullOrData.GetString(row["nazev"]) ?? string.Empty;
                    DateTime date = (DateTime)GetNullOrData.GetDateTime(row["datum"]);
                    // Month and year without padding, e.g. "3/2024". GetData puts the first day of
                    // the current month into every row, so all lines show the same period.
                    string period = $"{date.Month}/{date.Year}";
                    // One particular customer gets bilingual labels; all others get Czech only.
                    if (AlriDor.Zakaznik.IsCurrent("BRIVONIA_GROUP"))
                    {
                        ujeteKm.AppendLine($"Období / Period: {period}, SPZ: {spz}, Název: {aut}");
                    }
                    else
                    {
                        ujeteKm.AppendLine($"Období: {period}, SPZ: {spz}, Název: {aut}");
                    }
                }

                //Zápis záznamu do tabulky notifikací
                notif.Os_Cislo = os_cislo;
                notif.Predmet = "Vyplnění ujetých kilometrů";
                notif.Save(ref telo_chyby);
                ASAudit.Write(notif, $"Vytvoření notifikace. os_cislo={notif.Os_Cislo:F0}, zpr_notif.id={notif.Id}.");
                if (!string.IsNullOrEmpty(telo_chyby))
                {
                    ASAudit.Write(notif, "Chyba při ukládání do tabulky 'zpr_notif'. " + telo_chyby, true);
                    continue;
                }

                //Nastavení textu e-mailu
                ASAudit.Write(notif, $"Nastavení textu e-mailu.");
                StringBuilder text_emailu = new StringBuilder();
                // The same customer check selects a bilingual greeting and request; the list of
                // missing entries follows in either case.
                if (AlriDor.Zakaznik.IsCurrent("BRIVONIA_GROUP"))
                {
                    //Dvojjazyčný text pro konkrétního zákazníka
                    text_emailu.AppendLine("Dobrý den, Hello,");
                    text_emailu.AppendLine("");
                    text_emailu.AppendLine("Prosíme o doplnění stavu tachometru v VALSANO Portálu.");
                    text_emailu.AppendLine("Please, fullfill the final tachometer status in VALSANO Portal.");
                    text_emailu.AppendLine("");
                }
                else
                {
                    text_emailu.Append("Dobrý den,\r\n\r\n");
                    text_emailu.Append($"prosíme o doplnění ujetých kilometrů v VALSANO portálu.\r\n\r\n");
                }
                text_emailu.Append(ujeteKm);

                // Parametr s URL
                string portalUrl = Parametr_cti.Get("portal_url") ?? string.Empty;
                // A trailing slash is added when missing, so a base ending in "/portal" yields
                // ".../portal/Zamestnanec/UjeteKm.aspx".
                if (!string.IsNullOrWhiteSpace(portalUrl))
                {
                    if(!portalUrl.EndsWith("/"))
                        portalUrl += "/";
                    var url = new StringBuilder(portalUrl).Append("Zamestnanec/UjeteKm.aspx");
                    text_emailu.Append("\r\n");
                    // The anchor tag is inserted as raw markup into the plain text before the HTML
                    // conversion.
                    text_emailu.Append($"<a href=\"").Append(url).Append("\">");
                    text_emailu.Append(url);
                    text_emailu.Append("</a>");
                }
                
                string telo_emailu = text_emailu.ToString();
                // Converts the CRLF text into the HTML body that is stored with the message.
                telo_emailu = Objects.TransformTextEmailToHtmlEmail(telo_emailu);

                //Zápis klíčových informací do tabulky 'zpravy'
                ASAudit.Write(notif, $"Vytvoření těla zprávy. os_cislo={notif.Os_Cislo:F0}, zpr_notif.id={notif.Id}.");
                int zpravy_id = Zpravy.Insert(notif.Id, Zprava.TypZpravy.email, email, 0m, notif.Predmet, telo_emailu, notif.Datum_od, notif.Datum_do, "000000", "235959", Priorita, Grupa, 10, "UTF8", null, null, null, null, ref telo_chyby);
                ASAudit.Write(notif, $"Zápis zprávy do databáze. os_cislo={notif.Os_Cislo:F0}, zpravy.id={zpravy_id}.");
                // A failed insert is logged and the loop moves on to the next employee; the saved
                // notification record remains.
                if (!string.IsNullOrEmpty(telo_chyby))
                {
                    ASAudit.Write(notif, "Chyba při ukládání do tabulky 'zpravy'. " + telo_chyby, true);
                    continue;
                }
            }
        }

        public override void Process()
        {
            Objects.Init();

            //zprávy "new" v daném čase
            var zpravyId = ASZpravy.GetZpravyId(this, DateTime.Now);
            ASAudit.Write(this, $"Počet záznamů k odeslání: {zpravyId.Count}.");

            //načtení zpráv
            var zpravy = Notif.GetZpravy(zpravyId);
            ASAudit.Write(this, $"Počet zpráv k odeslání: {zpravy.Count}.");

            foreach (var zprava in zpravy)
            {
                ASAudit.Write(this, $"Odeslání zprávy. zpravy.id={zprava.Id}, e-mail={zprava.Adresa}.");

                ASZpravy.SendZpravy(Kod, zprava);
            }
        }

        /// <summary>
        /// Vrací tabulku s daty.
        /// </summary>
        public DataTable GetData()
        {
            //struktura
            var table = new DataTable();
            table.Columns.Add("os_cislo", typeof(decimal));
            table.Columns.Add("jmeno", typeof(string));
            table.Columns.Add("prijmeni", typeof(string));
            table.Columns.Add("titul", typeof(string));
            table.Columns.Add("titul_za", typeof(string));
            table.Columns.Add("spz", typeof(string));
            table.Columns.Add("nazev", typeof(string));
            table.Columns.Add("datum", typeof(DateTime));

            //Období končí posledním dnem aktuálního měsíce
            DateTime t_do = DateTime.Today.PosledniDen();
            //Období začíná prvním dnem téhož měsíce
            DateTime t_od = t_do.PrvniDen();
            
            // Selects assignments that overlap the month: starting on or before its last day and
            // not ending before its first day.
            string priv = "SELECT sc.os_cislo, sc.spz, z.jmeno, z.prijmeni, z.titul, z.titul_za "
                          + "FROM slc_voz_prid sc, pracovnici z "
                          + $"WHERE sc.os_cislo = z.os_cislo AND sc.dat_od <= {SqlPrikaz.ValueToString(t_do)} "
                          + $"AND (sc.dat_do IS NULL OR sc.dat_do >= {SqlPrikaz.ValueToString(t_od)})";
            
            var cls = new SlcUjeteKm();
            using (IDataReader dr = SqlPrikaz.ExecuteReader(priv))
            {
                while (dr.Read())
                {
                    decimal os_cislo = (decimal)GetNullOrData.GetDecimal(dr, "os_cislo");
                    string vozSpz = GetNullOrData.GetString(dr, "spz");

                    // Kilometre records are fetched for the employee and the month, once for each
                    // assignment row read.
                    var table2 = cls.UjeteKmVozidelPracovnika(os_cislo, t_od, t_do);

                    foreach (DataRow radek2 in table2.Rows)
                    {
                        decimal? km_cesty = GetNullOrData.GetDecimal(radek2["souk_km"]);
                        decimal? km_sluz = GetNullOrData.GetDecimal(radek2["sluz_km"]);

                        // Only a record with both values null counts as missing; an entered zero
                        // counts as filled.
                        if (!km_cesty.HasValue && !km_sluz.HasValue)
                        {
                            DataRow radek = table.NewRow();
                            radek["os_cislo"] = os_cislo;
                            radek["jmeno"] = GetNullOrData.GetString(dr, "jmeno");
                            radek["prijmeni"] = GetNullOrData.GetString(dr, "prijmeni");
                            radek["titul"] = GetNullOrData.GetString(dr, "titul");
                            radek["titul_za"] = GetNullOrData.GetString(dr, "titul_za");
                            // The plate comes from the assignment row, while the vehicle name
                            // comes from the kilometre record.
                            radek["spz"] = vozSpz;
                            radek["nazev"] = radek2["nazev"];
                            // Every row carries the first day of the month, which Prepare turns
                            // into the displayed period.
                            radek["datum"] = t_od;
                            table.Rows.Add(radek);
                        }
                    }
                }
                dr.Close();
            }
            return table;
        }
    }
}
