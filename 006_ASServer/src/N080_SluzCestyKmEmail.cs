/*
 * Sends an e-mail listing employees whose business trips lack driven kilometres, using the same
 * query as N079_SluzCestyKmZam. Prepare works out whether today is the configured send day. On
 * that day it stores one notification record and queues one e-mail message for each valid address
 * in the task parameters. Process later loads the queued messages that are due and hands each one
 * to ASZpravy.SendZpravy. The two methods share no state in memory; they are linked only through
 * the stored notification and its messages.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;
using AlriDor.Data;
using AlriDor.Dochazka;
using AlriDor.Extensions;
using AlriDor.Zpravy;

namespace ASServer
{
    public class N080_SluzCestyKmEmail : Notification
    {
        #region Notification

        public override Objects.ENotifikaceInfoKod KodInfo
        {
            get { return Objects.ENotifikaceInfoKod.N080SluzCestyKmEmail; }
        }

        public override string NazevTypu
        {
            get { return "Nevyplněny ujeté kilometry u služebních cest (e-mail)"; }
        }

        public override void Prepare()
        {
            string lError = string.Empty;
            string lMesic = string.Empty;
            string lEmailUpozorneni = DataInfo.TaskParameters.Specifikum08;
            string lDniProvedeniNotifikace = DataInfo.TaskParameters.Specifikum01;

            int lPocetDnuDoNotfikace = 0;
            // Specifikum01 holds the number of days before month end. An empty or non-numeric
            // value leaves it at 0, so the target day becomes the last day of the month.
            int.TryParse(lDniProvedeniNotifikace, out lPocetDnuDoNotfikace);

            DateTime lDatumNotifikace = DateTimeExtensions.PosledniDen(DateTime.Today).AddDays(-1 * lPocetDnuDoNotfikace);
            PlanovaciKalendar lKalendar = new PlanovaciKalendar(DateTimeExtensions.PrvniDen(DateTime.Today));

            // Steps back past non-working days while the calendar built for the current month
            // still covers the date. For example, with a 31-day month and a value of 2 the target
            // is the 29th; if that is not a working day, the 28th is tried, and so on.
            while (lKalendar.JeVKalendari(lDatumNotifikace) && !lKalendar.JePracovniDen(lDatumNotifikace))
            {
                lDatumNotifikace = lDatumNotifikace.AddDays(-1);
            }

            // On any other day Prepare returns before reading data, so rows are read and messages
            // queued only on the computed day.
            if (DateTime.Today != lDatumNotifikace)
            {
                return;
            }

            DataTable dt = GetData();

            ASAudit.Write(this, $"Načteno záznamů: {dt.Rows.Count}.", false);

            // A fresh instance, not this one, is saved as the notification record, so its Id,
            // subject and dates are the ones used for the queued messages.
            N080_SluzCestyKmEmail notif = new N080_SluzCestyKmEmail();

            ASAudit.Write(notif, "Zpracování notifikace.", false);

            StringBuilder sbZamestnanci = new StringBuilder();
            foreach (DataRow dr in dt.Rows)
            {
                decimal iOsCislo = (decimal)GetNullOrData.GetDecimal(dr["os_cislo"]);
                string sJmeno = GetNullOrData.GetString(dr["jmeno"]);
                string sPrijmeni = GetNullOrData.GetString(dr["prijmeni"]);
                string sTitul = GetNullOrData.GetString(dr["titul"]);
                string sTitulZa = GetNullOrData.GetString(dr["titul_za"]);
                string sSpz = GetNullOrData.GetString(dr["spz"]);
                string sNazevCesty = GetNullOrData.GetString(dr["nazev"]);
                DateTime lDatum = (DateTime)GetNullOrData.GetDateTime(dr["datum"]);

                // Overwritten on every row, so the period named in the e-mail is the month of the
                // last row read; it stays empty when no rows are returned.
                lMesic = $"{lDatum.Month}/{lDatum.Year}";
                string lZamestnanec = $"{sTitul} {sJmeno} {sPrijmeni} {sTitulZa}".Trim();

                sbZamestnanci.AppendLine($"Zaměstnanec: {iOsCislo}, {lZamestnanec}, SPZ: {sSpz}, Název: {sNazevCesty}");
            }

            notif.Predmet = "Nevyplnění ujetých kilometrů zaměstnanců";
            // The record is saved even when no rows were found. A save error is only logged, and
            // processing continues.
            notif.Save(ref lError);

            ASAudit.Write(notif, $"Vytvoření notifikace. zpr_notif.id={notif.Id}.", false);

            if (!string.IsNullOrEmpty(lError))
            { ASAudit.Write(notif, $"Chyba při ukládání do tabulky 'zpr_notif'. {lError}", true); }

            //zápis zpráv ...
            ASAudit.Write(notif, "Nastavení textu e-mailu.", false);

            StringBuilder sbSablona = new StringBuilder();

            sbSablona.Append("Dobrý den,\r\n\r\n");
            sbSablona.Append($"u níže uvedeného seznamu zaměstnanců nejsou vyplněny ujeté kilometry pro období {lMesic}.\r\n\r\n");
            sbSablona.Append(sbZamestnanci);

            // Messages are queued only when there is at least one employee line and Specifikum08
            // is filled. Specifikum08 is a comma-separated address list, and empty entries between
            // commas are dropped.
            if (!string.IsNullOrEmpty(lEmailUpozorneni) && sbZamestnanci.Length > 0)
            {
                foreach (string email in lEmailUpozorneni.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries).ToList())
                {
                    string mail = email;

                    // An address that fails the format check is logged as an error and skipped;
                    // the remaining addresses are still processed.
                    if (!Zpravy.IsEmailAdres(ref mail))
                    {
                        ASAudit.Write(this, $"E-mail '{email}' zadaný v parametrech úlohy nemá spávný tvar.", true);
                        continue;
                    }

                    string lText = sbSablona.ToString();

                    lText = Objects.TransformTextEmailToHtmlEmail(lText);

                    // Queued in the waiting state for the notification's date range, covering the
                    // whole day from 000000 to 235959.
                    Int32 id_zpravy = Zpravy.Insert(notif.Id, Zprava.TypZpravy.Email, email, null, notif.Predmet
                        , lText, notif.Datum_od, notif.Datum_do
                        , "000000", "235959", Priorita, Grupa, (short)(int)Zprava.StavZpravy.Ceka, "UTF8"
                        , null, null, null, null, ref lError);

                    ASAudit.Write(notif, $"Zápis zprávy do databáze. zpravy.id={id_zpravy}.", false);
                    if (!string.IsNullOrEmpty(lError))
                    { ASAudit.Write(notif, $"Chyba při ukládání do tabulky 'zpravy'. {lError}", true); }
                }
            }
        }

        /// <summary>
        /// Sends every message that is due now. It relies on Prepare having queued them and does
        /// not check the send day itself.
        /// </summary>
        public override void Process()
        {
            // inicializace
            Objects.Init();
            //
            // zanalezení a načtení notifikací
            List<int> iZpravy = ASZpravy.GetZpravyId(this,
                DateTime.Now, true);

            ASAudit.Write(this, $"Počet záznamů k odeslání: {iZpravy.Count}.", false);

            List<Zprava> notifikace = Notif.GetZpravy(iZpravy);

            ASAudit.Write(this, $"Počet zpráv k odeslání: {notifikace.Count}.", false);

            foreach (var notif in notifikace)
            {
                ASAudit.Write(this, $"Odeslání zprávy. zpravy.id={notif.Id}, e-mail={notif.Adresa}.", false);

                // odeslání zpráv
                ASZpravy.SendZpravy(Kod, notif, null, null);
            }
        }

        #endregion

        #region Privates

        /// <summary>
        /// Delegates to N079_SluzCestyKmZam.GetData, so both notifications select the same rows.
        /// Those rows must supply os_cislo, jmeno, prijmeni, titul, titul_za, spz, nazev and datum.
        /// </summary>
        public DataTable GetData()
        {
            N079_SluzCestyKmZam notif = new N079_SluzCestyKmZam();

            return notif.GetData();
        }

        #endregion
    }
}
