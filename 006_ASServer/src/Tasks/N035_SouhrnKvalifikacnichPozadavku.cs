/*
 * Builds one HTML summary e-mail per supervisor, listing subordinates' required training
 * activities whose validity is ending, and stores each as a notification plus a queued message.
 * GetData loads today's qualification summary and keeps only rows whose splnil is "ano" or "ne".
 * It also adds a reference date (datum_ref) and a 0/1 mes flag to each row. Prepare narrows those
 * rows by a reference-date window from the task parameters and can drop rows with mes=1. It then
 * groups the remaining rows by supervisor through NotificationsRecipients and renders one table
 * per subordinate. Each supervisor gets a fresh N035 instance, so its Save and ASZpravy.Insert
 * calls tie the message to that instance's own notification id.
 */
using System;
using System.Data;
using System.Collections.Generic;
using System.Text;
using System.Linq;
using AlriDor.Vzdelavani;
using AlriDor.AS.ASClasses;
using AlriDor.Funkce;
using AlriDor.Data;
using AlriDor.Zpravy;

namespace ASServer.Tasks
{
    class N035_SouhrnKvalifikacnichPozadavku : Notification
    {
        public override Objects.ENotifikaceInfoKod KodInfo
        {
            get
            {
                return Objects.ENotifikaceInfoKod.N035SouhrnKvalifikacnichPozadavku;
            }
        }

        public override string NazevTypu
        {
            get
            {
                return "Končí platnost požadované vzdělávací aktivity";
            }
        }

        public N035_SouhrnKvalifikacnichPozadavku()
        {
            // Copies the inherited start date into the end date, so the notification window starts
            // and ends on the same value.
            Datum_do = Datum_od;
            RozsireniAplikace = "NOTIF_KONECPLATNOSTIPOZVZDELAKT";
        }

        public override void Prepare()
        {
            // The rows arriving here already carry datum_ref and mes and only have splnil "ano" or
            // "ne"; see GetData.
            DataTable dt = GetData();
            ASAudit.Write(this, string.Format("Načteno záznamů: {0}.", dt.Rows.Count), false);

            // Specifikum01 and Specifikum05 bound the window, and the datum_ref column index tells
            // the filter which column to compare.
            string parRefDatumZacatek = DataInfo.TaskParameters.Specifikum01;
            string parRefDatumKonec = DataInfo.TaskParameters.Specifikum05;
            int idxDatum = dt.Columns.IndexOf("datum_ref");
            dt = N099_Sablona.FilteringByReferenceDate(dt, idxDatum, parRefDatumZacatek, parRefDatumKonec);
            ASAudit.Write(this, string.Format("Počet záznamů po filtraci dat dle parametrů: {0}.", dt.Rows.Count), false);

            //vyloučení vzdělávacích aktivit MES
            string parVylucitMes = DataInfo.TaskParameters.Specifikum06;
            // Only the exact string "1" turns the exclusion on; any other value, null included,
            // keeps rows with mes=1.
            if (parVylucitMes == "1")
            {
                DataRow[] drs = dt.Select("mes=0");
                // CopyToDataTable throws on an empty array, so the empty case clears the table
                // instead. Clearing keeps the columns, and the later IndexOf and Select calls need
                // them.
                if (drs.Count() > 0)
                {
                    dt = drs.CopyToDataTable();
                }
                else
                {
                    dt.Clear();
                }
                ASAudit.Write(this, string.Format("Počet záznamů po vyloučení MES: {0}.", dt.Rows.Count), false);

            }

            int index = dt.Columns.IndexOf("os_cislo");
            // The os_cislo column index tells GetPrijemci where the employee number is; the result
            // maps each supervisor's number to the subordinate records under them.
            var recipients = AlriDor.AS.ASClasses.NotificationsRecipients.GetPrijemci(Kod, AlriDor.AS.ASClasses.NotificationsRecipients.EVztahyAdresatu.Nadrizeny, index, null, dt);
            ASAudit.Write(this, string.Format("Počet nadřízených (příjemců): {0}.", recipients.Count), false);
            foreach (KeyValuePair<decimal, List<OSC_POMER>> kv in recipients)
            {
                string chybaUlozeni = string.Empty;
                StringBuilder sbMailovaZprava = new StringBuilder();

                decimal os_cislo = kv.Key;
                string emailPrijemce = Pracovnik.GetEmailDoPrace(os_cislo);
                // IsEmailAdres receives the address by ref. If it rejects the address, the
                // supervisor is only logged as an error and skipped, so no notification is saved
                // for them.
                if (!Zpravy.IsEmailAdres(ref emailPrijemce))
                {
                    ASAudit.Write(this, "E-mail příjemce '" + emailPrijemce + "' nemá spávný tvar. os_cislo=" + os_cislo.ToString("F0"), true);
                    continue;
                }

                // Because this header goes in before any record, the Length > 0 check further down
                // holds for every supervisor that reaches it.
                sbMailovaZprava.Append("Končící platnost požadované vzdělávací aktivity podřízených zaměstnanců:<br/><br/>");

                foreach (var item in kv.Value)
                {
                    StringBuilder sbRecords = new StringBuilder();
                    // The title is overwritten on each matching row, so the table header shows the
                    // name from the last row. With no matching rows it stays empty and only the
                    // closing tags are appended.
                    string ucetPolozkaTitle = "";

                    ASAudit.Write(Kod, "Příprava textové informace s os. číslem " + item.Os_cislo.ToString("F0") + ".", false);

                    // The F0 format drops the decimal part, so an os_cislo of 1234m gives the
                    // filter "os_cislo = 1234".
                    foreach (DataRow dataRow in dt.Select("os_cislo = " + item.Os_cislo.ToString("F0")))
                    {
                        decimal os_cislo_temp = GetNullOrData.GetDecimal(dataRow["os_cislo"], 0);
                        string zamestnanec_jmeno = GetNullOrData.GetString(dataRow["jmeno"], true);
                        string zamestnanec_prijmeni = GetNullOrData.GetString(dataRow["prijmeni"], true);
                        string zamestnanec = $"{zamestnanec_jmeno} {zamestnanec_prijmeni}";

                        ucetPolozkaTitle = "<table><tr><td><strong><u>"
                            + "Os. číslo: " + item.Os_cislo.ToString("F0") + " - "
                            + zamestnanec
                            + "</u><strong></td></tr>";

                        string nazev = GetNullOrData.GetString(dataRow["osv"]);
                        string osvedceni = GetNullOrData.GetString(dataRow["osvedceni"]);
                        DateTime? datum_ukonceni = GetNullOrData.GetDateTime(dataRow["datum_ukonceni"]);
                        string sRowContent = "<tr><td>Vzdělávací aktivita: <b>" + nazev + " - " + osvedceni + "</b></td></tr>";
                        // A row without an end date shows only the activity line. This includes
                        // "ne" rows that GetData dated to today, because that date went into
                        // datum_ref, not datum_ukonceni.
                        if (datum_ukonceni.HasValue)
                            sRowContent += "<tr><td><i>Končí platnost: " + datum_ukonceni.Value.ToShortDateString() + "</i></td></tr>" +
                                  "<tr><td></td></tr>";
                        
                        sbRecords.Append(sRowContent);

                    }

                    sbMailovaZprava.Append(ucetPolozkaTitle);
                    sbMailovaZprava.Append(sbRecords);
                    sbMailovaZprava.Append("</table><br/><br/>");
                }

                // Uložení notifikace.
                if (sbMailovaZprava.Length > 0)
                {
                    // A new instance per supervisor gives each one its own Id after Save; that Id
                    // and the inherited window values are passed to the message insert.
                    N035_SouhrnKvalifikacnichPozadavku n035 = new N035_SouhrnKvalifikacnichPozadavku();
                    n035.Os_Cislo = os_cislo;
                    n035.Predmet = "Končící platnost požadované vzdělávací aktivity";

                    n035.Save(ref chybaUlozeni);
                    ASAudit.Write(n035, string.Format("Vytvoření notifikace. os_cislo={0}, zpr_notif.id={1}.", n035.Os_Cislo.Value.ToString("F0"), n035.Id), false);

                    // If saving fails, the error is logged and the supervisor is skipped, so no
                    // message row exists without its notification.
                    if (!string.IsNullOrEmpty(chybaUlozeni))
                    {
                        ASAudit.Write(n035, $"Chyba při ukládání do tabulky 'zpr_notif'. {chybaUlozeni}", true);
                        continue;
                    }
                    string telo = sbMailovaZprava.ToString();

                    ASAudit.Write(n035, string.Format("Vytvoření těla zprávy. os_cislo={0}, zpr_notif.id={1}.", n035.Os_Cislo.Value.ToString("F0"), n035.Id), false);

                    // Zapsání e-mailové zprávy.
                    int idZpravy = ASZpravy.Insert(
                        n035.Id,
                        Zprava.TypZpravy.Notifikace,
                        emailPrijemce,
                        n035.Predmet,
                        telo,
                        n035.Datum_od,
                        n035.Datum_do,
                        n035.Cas_od,
                        n035.Cas_do,
                        Priorita, Grupa, null, null, ref chybaUlozeni
                        );
                    // chybaUlozeni was empty after a successful Save, so any text it holds now
                    // comes from the Insert.
                    ASAudit.Write(n035, string.Format("Zápis zprávy do databáze. os_cislo={0}, zpravy.id={1}.", n035.Os_Cislo.Value.ToString("F0"), idZpravy), false);

                    if (!string.IsNullOrEmpty(chybaUlozeni))
                    {
                        ASAudit.Write(n035, $"Chyba při ukládání do tabulky 'zpravy'. {chybaUlozeni}", true);
                    }
                }

            }
        }

        public override DataTable GetData()
        {
            DateTime datum = DateTime.Today;
            // Both date bounds are today, so the summary is requested for a single day.
            DataTable dt = PlanVzdelavani.SouhrnKvalifPozadavku(datum, datum, "");

            // These two columns are filled per row in the loop below; mes holds 0 or 1.
            dt.Columns.Add("datum_ref", typeof(DateTime));
            dt.Columns.Add("mes", typeof(Int16));


            DataTable dtOut = new DataTable();
            // Clone copies only the schema, including the two new columns; rows are added one by
            // one with ImportRow.
            dtOut = dt.Clone();

            foreach (DataRow dr in dt.Rows)
            {
                var splnil = GetNullOrData.GetString(dr["splnil"])?.ToLower();
                var datumUkonceni = GetNullOrData.GetDateTime(dr["datum_ukonceni"]);
                // The text is lowercased before the comparison, so "ANO" and "Ano" also match. A
                // "ne" row takes datum_ukonceni, or today when that is empty. An "ano" row takes
                // datum_ukonceni, or keeps datum_ref as DBNull. Any other value, null included,
                // skips the row entirely.
                if (splnil == "ne")
                {
                    if (datumUkonceni.HasValue)
                    {
                        dr["datum_ref"] = datumUkonceni;
                    }
                    else
                    {
                        dr["datum_ref"] = DateTime.Today;
                    }
                }
                else if (splnil == "ano")
                {
                    if (datumUkonceni.HasValue)
                    {
                        dr["datum_ref"] = datumUkonceni;
                    }
                }
                else
                {
                    continue;
                }

                // Dny_Mimo.Get is asked about this employee for today only; any positive result
                // becomes 1, so 3 gives 1 and 0 gives 0.
                int mes = Dny_Mimo.Get(GetNullOrData.GetDecimal(dr["os_cislo"], 0), datum, datum);
                dr["mes"] = mes > 0 ? 1 : 0;

                // ImportRow copies the row with its datum_ref and mes values into the output
                // table, which has the same schema.
                dtOut.ImportRow(dr);
            }

            return dtOut;
        }
    }
}
