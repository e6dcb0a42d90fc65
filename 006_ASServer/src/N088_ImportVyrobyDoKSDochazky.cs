/*
 * Imports production files into the KS attendance system as a notification task. The constructor
 * sets a two-minute validity window starting now. Process saves that window with the notification
 * and the new message record, and throws ASException if either write fails. It then validates the
 * directory and attendance-code parameters, runs ImportDochazka, and records either success or the
 * shortened error text on the message through ASZpravy.Verificate.
 */
using System;

using AlriDor.Zpravy;

namespace ASServer
{
    internal class N088_ImportVyrobyDoKSDochazky : Notification
    {
        public override Objects.ENotifikaceInfoKod KodInfo
        {
            get { return Objects.ENotifikaceInfoKod.N088ImportVyrobyDoKSDochazky; }
        }

        public override string NazevTypu { get { return "Import souborů z výroby do KS docházky"; } }

        /// <summary>
        /// Cas_od is the creation time and Cas_do is two minutes later, while both dates take the
        /// day of Cas_od. For example, at 23:59 Cas_do is 00:01 of the next day, but Datum_do stays
        /// on the same day as Datum_od.
        /// </summary>
        public N088_ImportVyrobyDoKSDochazky()
        {
            this.Cas_od = DateTime.Now;
            this.Cas_do = this.Cas_od?.AddMinutes(2);
            this.Datum_od = this.Cas_od?.Date;
            this.Datum_do = this.Datum_od;
        }

        public override void Prepare() { }


        public override void Process()
        {
            string errMessage = string.Empty;

            this.Save(ref errMessage);

            if (string.IsNullOrEmpty(errMessage))
                ASAudit.Write(this, $"Vytvoření notifikace. zpr_notif.id={this.Id}.");
            else
                throw new ASException(this, errMessage);

            // Times are passed as HHmmss strings, or null when unset. The returned id is used to
            // reload the message below.
            int spravciZpravId =
                Zpravy.Insert(
                    this.Id,
                    Zprava.TypZpravy.Normalni,
                    "-1",
                    0,
                    this.Predmet,
                    null,
                    this.Datum_od,
                    this.Datum_do,
                    this.Cas_od.HasValue ? this.Cas_od.Value.ToString("HHmmss") : null,
                    this.Cas_do.HasValue ? this.Cas_do.Value.ToString("HHmmss") : null,
                    this.Priorita,
                    this.Grupa,
                    1,
                    "UTF8",
                    null,
                    null,
                    null,
                    null,
                    ref errMessage
                );

            if (string.IsNullOrEmpty(errMessage))
                ASAudit.Write(this, $"Zápis zprávy do databáze. zpravy.id={spravciZpravId}.");
            else
                throw new ASException(this, errMessage);

            string specifikum01 = DataInfo.TaskParameters.Specifikum01;
            string specifikum02 = DataInfo.TaskParameters.Specifikum02;
            string specifikum03 = DataInfo.TaskParameters.Specifikum03;
            string specifikum04 = DataInfo.TaskParameters.Specifikum04;
            string specifikum05 = DataInfo.TaskParameters.Specifikum05;
            // TryParse leaves 0 for empty or non-numeric text, so both a missing parameter and a
            // value such as "abc" fail the "not filled in" checks below. Zero therefore cannot
            // serve as a real attendance code.
            int spec01, spec02, spec03;
            spec01 = 0; spec02 = 0; spec03 = 0;
            int.TryParse(specifikum03, out spec01);
            int.TryParse(specifikum04, out spec02);
            int.TryParse(specifikum05, out spec03);
            Zprava zp = ASZpravy.GetZprava(spravciZpravId);

            try
            {
                // The checks run inside the try block, so a missing parameter is recorded on the
                // message instead of being thrown to the caller.
                if (string.IsNullOrEmpty(specifikum01))
                    throw new Exception("Parametr pro vstupní adresář není vyplněn.");

                if (string.IsNullOrEmpty(specifikum02))
                    throw new Exception("Parametr pro výstupní adresář není vyplněn.");

                if (spec01 == 0)
                    throw new Exception("Parametr pro docházkový kód přímého času není vyplněn.");

                if (spec02 == 0)
                    throw new Exception("Parametr pro docházkový kód nepřímého času není vyplněn.");

                if (spec03 == 0)
                    throw new Exception("Parametr pro docházkový kód odchodu není vyplněn.");

                ASAudit.Write(this, $"Zpracování vstupního souboru. zpravy.id={zp.Id}.");
                // Per the messages above, spec01, spec02 and spec03 are the codes for direct time,
                // indirect time and departure, in that order.
                var imp = new ImportDochazka(specifikum01, specifikum02, spec01, spec02, spec03);
                imp.Process();

                // The fixed success text is set once ImportDochazka.Process returns without
                // throwing.
                zp.Info = "Import proběhl úspěšně.";

                ASZpravy.Verificate(Kod, zp, "");
                ASAudit.Write(this, zp.Info ?? "");
            }
            catch (Exception ex)
            {
                errMessage = ex.Message;

                // Text over 250 characters is cut to 230 plus a pointer to the log. No exception
                // leaves Process after a failed import, and no e-mail is sent.
                if (!string.IsNullOrEmpty(errMessage) && errMessage.Length > 250) errMessage = errMessage.Substring(0, Math.Min(230, errMessage.Length)) + " ... Více v logu.";
                ASZpravy.Verificate(Kod, zp, errMessage);
            }
        }
    }
}
