/*
 * Builds e-mails to superiors listing the required training activities of their employees whose
 * validity ends. Prepare takes the qualification data of N035_SouhrnKvalifikacnichPozadavku and
 * narrows it by reference-date parameters and, optionally, by the MES flag. It then groups
 * employees under the superior valid on each row's reference date. For every superior with a valid
 * work e-mail it builds one HTML body, saves a new notification instance for that superior and
 * inserts an e-mail message linked to it. Save and insert errors are audited and skip only that
 * superior.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;

using AlriDor.Data;
using AlriDor.Funkce;
using AlriDor.AS.ASClasses;
using AlriDor.Extensions;

using static ASServer.Objects;
using AlriDor.Zpravy;

namespace ASServer.Tasks
{
    class N106_SournKvalifikacnichPozadavkuZam : Notification
    {
        public override ENotifikaceInfoKod KodInfo
        {
            get { return ENotifikaceInfoKod.N106SouhrnKvalifikacnichPozadavkuZam; }
        }
        public override string NazevTypu
        {
            get { return "Končí platnost požadované vzdělávací aktivity (zaměstnanec)"; }
        }

        /// <summary>
        /// Makes the notification span a single day by copying Datum_od into Datum_do.
        /// </summary>
        public N106_SournKvalifikacnichPozadavkuZam()
        {
            this.Datum_do = this.Datum_od;
            this.RozsireniAplikace = "NOTIF_KONECPLATNOSTIPOZVZDELAKTZAM";
        }

        public override void Prepare()
        {
            DataTable dtNot = this.GetData();
            ASAudit.Write(this, $"Načteno záznamů: {dtNot.Rows.Count}.", false);

            string lParKvalifikaceDatumOd = DataInfo.TaskParameters.Specifikum01;
            string lParKvalifikaceVztah = DataInfo.TaskParameters.Specifikum05;
            int lNumDatumRef = dtNot.Columns.IndexOf("datum_ref");
            // Specifikum01 and Specifikum05 drive the reference-date filter on the datum_ref
            // column.
            dtNot = N099_Sablona.FilteringByReferenceDate(dtNot, lNumDatumRef, lParKvalifikaceDatumOd, lParKvalifikaceVztah, null);
            ASAudit.Write(this, $"Počet záznamů po filtraci dat dle parametrů: {dtNot.Rows.Count}.", false);

            string par06 = DataInfo.TaskParameters.Specifikum06;
            // With Specifikum06 set to "1", only rows where mes is 0 are kept.
            if (par06 == "1")
            {
                DataRow[] rows = dtNot.Select("mes=0");
                // CopyToDataTable throws on an empty row set. When nothing matches, the table is
                // cleared instead, which keeps its columns for the lookups below.
                if (rows.Count() > 0)
                    dtNot = rows.CopyToDataTable();
                else
                    dtNot.Clear();
                ASAudit.Write(this, $"Počet záznamů po vyloučení MES: {dtNot.Rows.Count}.", false);
            }

            int numOsCislo = dtNot.Columns.IndexOf("os_cislo");
            NotificationsRecipients.EVztahyAdresatu lENotif = NotificationsRecipients.EVztahyAdresatu.nadrizeny_zamestnance_v_datu_ref;
            // Keys are the superiors' personal numbers; each value lists the employees whose rows
            // go into that superior's mail.
            Dictionary<decimal, List<OSC_POMER>> lCollPrijem = NotificationsRecipients.GetPrijemci(Kod, lENotif, numOsCislo, null, dtNot);
            ASAudit.Write(this, $"Počet příjemců: {lCollPrijem.Count}.", false);

            foreach (KeyValuePair<decimal, List<OSC_POMER>> osOsla in lCollPrijem)
            {
                StringBuilder sbTelo = new StringBuilder();

                decimal lOsCisloOslovy = osOsla.Key;
                string lEmailOsOslovy = Pracovnik.GetEmailDoPrace(lOsCisloOslovy);

                // IsEmailAdres takes the address by ref and may adjust it. An invalid address is
                // recorded as an error and that superior gets no mail.
                if (!AlriDor.Zpravy.Zpravy.IsEmailAdres(ref lEmailOsOslovy))
                {
                    SaveErr($"E-mail příjemce '{lEmailOsOslovy}' nemá spávný tvar. os_cislo={lOsCisloOslovy}", false);
                    continue;
                }
                foreach (OSC_POMER osNotif in osOsla.Value)
                {
                    StringBuilder sbRadky = new StringBuilder();
                    ASAudit.Write(Kod, $"Příprava textové informace s os. číslem {osNotif.Os_cislo:F0}.", false);
                    // Formatting with F0 turns a personal number such as 1234.00 into the filter
                    // "os_cislo = 1234".
                    foreach (DataRow lDr in dtNot.Select($"os_cislo = {osNotif.Os_cislo:F0}"))
                    {
                        decimal lOsCislo = GetNullOrData.GetDecimal(lDr["os_cislo"], 0M);
                        string lZamJmeno = GetNullOrData.GetString(lDr["jmeno"], true);
                        string lZamPrijmeni = GetNullOrData.GetString(lDr["prijmeni"], true);
                        string lOsvCislo = GetNullOrData.GetString(lDr["osv"]);
                        string lOsvNazev = GetNullOrData.GetString(lDr["osvedceni"]);
                        DateTime? lOsvDatUkon = GetNullOrData.GetDateTime(lDr["datum_ukonceni"]);

                        string txt1 = $"<tr><td>Vzdělávací aktivita: <b>{lOsvCislo} - {lOsvNazev}</b></td></tr>";
                        if (lOsvDatUkon != null)
                            txt1 += $"<tr><td><i>Končí platnost: {((DateTime)lOsvDatUkon).ToShortDateString()}</i></td></tr><tr><td></td></tr>";

                        sbRadky.Append(txt1);
                    }

                    // Each employee adds a complete table with greeting and footer. A superior
                    // with three employees therefore receives three tables in one body, even when
                    // an employee has no matching rows.
                    sbTelo.Append("<table>");
                    sbTelo.Append("<tr><td>Dobrý den,</br></br>níže je uveden seznam Vašich požadovanývh vzdělávacích aktivit, kterým končí platnost.</br></br></br></td></tr>");
                    sbTelo.Append(sbRadky);
                    sbTelo.Append("<tr><td></br></br>Automaticky vygenerováno. Neodpovídejte prosím na tento e-mail!</td></tr>");
                    sbTelo.Append("</table>");
                }

                // The body is empty only when the superior's employee list is empty.
                if (sbTelo.Length > 0)
                {
                    string msg1 = String.Empty;
                    // A new instance per superior gets its own zpr_notif row, so each e-mail
                    // message links to a notification carrying that superior's personal number.
                    N106_SournKvalifikacnichPozadavkuZam npl = new N106_SournKvalifikacnichPozadavkuZam() { Os_Cislo = lOsCisloOslovy, Predmet = "Končící platnost požadované vzdělávací aktivity" };
                    npl.Save(ref msg1);
                    ASAudit.Write(npl, $"Vytvoření notifikace. os_cislo={npl.Os_Cislo.Value.ToString("F0")}, zpr_notif.id={npl.Id}.", false);
                    // A failed save skips the message insert for this superior only; the loop
                    // moves on to the next one.
                    if (!string.IsNullOrEmpty(msg1))
                    {
                        ASAudit.Write(npl, $"Chyba při ukládání do tabulky 'zpr_notif'. {msg1}", true);
                    }
                    else
                    {
                        string lTelo = sbTelo.ToString();

                        ASAudit.Write(npl, $"Vytvoření těla zprávy. os_cislo={npl.Os_Cislo.Value.ToString("F0")}, zpr_notif.id={npl.Id}.", false);
                        int idZpravy = ASZpravy.Insert(npl.Id, Zprava.TypZpravy.Email, lEmailOsOslovy, npl.Predmet, lTelo, npl.Datum_od,
                                                            npl.Datum_do, npl.Cas_od, npl.Cas_do, Priorita, Grupa, null, null, ref msg1);
                        ASAudit.Write(npl, $"Zápis zprávy do databáze. os_cislo={npl.Os_Cislo.Value.ToString("F0")}, zpravy.id={idZpravy}.", false);
                        if (!string.IsNullOrEmpty(msg1))
                        {
                            ASAudit.Write(npl, $"Chyba při ukládání do tabulky 'zpravy'. {msg1}", true);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Delegates loading to N035_SouhrnKvalifikacnichPozadavku, so both notifications work on
        /// the same data.
        /// </summary>
        public override DataTable GetData()
        {
            N035_SouhrnKvalifikacnichPozadavku lNotif = new N035_SouhrnKvalifikacnichPozadavku();
            return lNotif.GetData();
        }
    }
}
