/*
 * Creates and sends a single test e-mail so that the server's message pipeline can be checked end
 * to end. Prepare saves a notification record valid for one minute. It then reads the recipient
 * from task parameter Specifikum01 and builds the body from a timestamp, or from a template when
 * one is allowed and exists. It inserts one e-mail row linked to the record. Process later picks
 * up the messages due now and sends each one.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using AlriDor.AS.ASClasses;
using AlriDor.Zpravy;
using Objects = ASServer.Objects;

namespace ASServer
{
    /// <summary>
    /// Test běhu ASEmailem.
    /// </summary>
    public class N077_TestBehuASEmailem : Notification
    {
        public override Objects.ENotifikaceInfoKod KodInfo => Objects.ENotifikaceInfoKod.N077TestBehuASEmailem;

        public override string NazevTypu => "Test běhu AS e-mailem";

        public N077_TestBehuASEmailem()
        {
            IsExtendedProperties = true;
            AllowTemplate = true;
            // Default template text that produces the same timestamped sentence as the fallback
            // body built in Prepare.
            TemplateBody = "@DateTime.Now." +
                           "ToString(\"dd.MM.yyyy HH:mm:ss\", System.Globalization.CultureInfo.InvariantCulture). " +
                           "Testovací e-mail VALSANO aplikačního serveru.";
            CilMazani = 33;
        }

        public override void Prepare()
        {
            //načtení dat
            Cas_od = DateTime.Now;
            // The validity window is one minute long, for example 10:00:00 to 10:01:00. Cas_od was
            // assigned just above, so the null-conditional never yields null here.
            Cas_do = Cas_od?.AddMinutes(1.0);
            Datum_od = Cas_od?.Date;
            Datum_do = Datum_od;

            //uložení
            string telo_chyby = string.Empty;
            // Save reports failure only through telo_chyby; an empty string means success and
            // makes Id available for the audit entry and the message link.
            Save(ref telo_chyby);
            if (string.IsNullOrEmpty(telo_chyby))
            {
                ASAudit.Write(this, $"Vytvoření notifikace. zpr_notif.id={Id}.");
            }
            else
            {
                // Throwing here stops Prepare, so no message is ever inserted without a saved
                // notification record.
                throw new ASException(this, telo_chyby);
            }

            //Parametry joba
            string email = DataInfo.TaskParameters.Specifikum01;

            // A missing recipient still leaves the saved record, marked with an error via SaveErr,
            // but no message.
            if (string.IsNullOrEmpty(email))
            {
                SaveErr("Není vyplněn parametr 'E-mail příjemce'.");
                return;
            }

            //vytvoření zpravy
            ASAudit.Write(this, $"Vytvoření testovací zprávy.");

            // Used when templates are not allowed or none exists; otherwise the template text
            // replaces it.
            string predmetTelo = DateTime.Now.ToString("dd.MM.yyyy HH:mm:ss", CultureInfo.InvariantCulture) +
                                 ". Testovací e-mail VALSANO aplikačního serveru.";
            if (AllowedTemplate && ExistTemplate)
            {
                predmetTelo = GetTextFromTemplate();
            }

            int iZpravyID = Zpravy.Insert(Id, Zprava.TypZpravy.email, email, 0m, Predmet, predmetTelo,
                Datum_od, Datum_do, "000000", "235959", Priorita,
                Grupa, 10, "UTF8", null, null, null, null, ref telo_chyby);
            ASAudit.Write(this, $"Zápis zprávy do databáze. zpravy.id={iZpravyID}.");
            // telo_chyby was empty after a successful Save, so any text here comes from
            // Zpravy.Insert.
            if (!string.IsNullOrEmpty(telo_chyby))
            {
                SaveErr("Chyba při ukládání do tabulky 'zpravy'. " + telo_chyby);
            }
        }

        public override void Process()
        {
            Objects.Init();

            List<int> zpravy_id = ASZpravy.GetZpravyId(this, DateTime.Now);
            ASAudit.Write(this, $"Počet záznamů k odeslání: {zpravy_id.Count}.");

            List<Zprava> zpravy = Notif.GetZpravy(zpravy_id);
            ASAudit.Write(this, $"Počet zpráv k odeslání: {zpravy.Count}.");

            foreach (Zprava zprava in zpravy)
            {
                ASAudit.Write(this, $"Odeslání zprávy. zpravy.id={zprava.Id}, e-mail={zprava.Adresa}.");

                ASZpravy.SendZpravy(Kod, zprava);
            }
        }
    }
}
