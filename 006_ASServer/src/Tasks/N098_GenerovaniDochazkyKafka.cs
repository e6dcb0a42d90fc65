/*
 * Runs the DochWelnetix attendance generation for yesterday and records the outcome on a
 * notification message. Process first saves the notification and inserts its message row, throwing
 * if either step fails. It then subscribes handlers to the DochWelnetix events and calls its
 * Process. The handlers count outcomes in _pocetGenerovanych and _pocetChyb and write audit lines.
 * After the run, a zero error count stores the generated count as the message Info. Any error
 * count, or any exception, is passed to Verificate as error text instead.
 */
using System;
using Newtonsoft.Json;
using AlriDor.AS.ASClasses;
using AlriDor.Zpravy;
using AlriDor.ZakSpec;

namespace ASServer.Tasks
{
    class N098_GenerovaniDochazkyKafka : Notification
    {
        /// <summary>
        /// Both counters start at zero and change only inside the event handlers while obj.Process
        /// runs.
        /// </summary>
        int _pocetChyb;
        int _pocetGenerovanych;

        public override Objects.ENotifikaceInfoKod KodInfo
        {
            get
            {
                return Objects.ENotifikaceInfoKod.N098GenerovaniDochazkyKafka;
            }
        }

        public override string NazevTypu
        {
            get
            {
                return "Generování docházky Kafka";
            }
        }

        public override void Prepare()
        {

        }

        public override void Process()
        {
            // The generation always targets the previous calendar day.
            DateTime datum = DateTime.Today.AddDays(-1);

            string chybaUlozeni = string.Empty;

            // Save has to run before the insert, because the insert is keyed by the Id that Save
            // assigns.
            Save(ref chybaUlozeni);
            if (string.IsNullOrEmpty(chybaUlozeni))
                ASAudit.Write(this, string.Format("Vytvoření notifikace. zpr_notif.id={0}.", Id), false);
            else
                throw new ASException(this, chybaUlozeni);

            int idZpravy = ASZpravy.Insert(
                Id,
                Zprava.TypZpravy.Notifikace,
                null,
                null,
                null,
                Datum_od,
                Datum_do,
                Cas_od,
                Cas_do, Priorita, null, null, null, 1, ref chybaUlozeni);
            if (string.IsNullOrEmpty(chybaUlozeni))
                ASAudit.Write(this, string.Format("Zápis zprávy do databáze. zpravy.id={0}.", idZpravy), false);
            else
                throw new ASException(this, chybaUlozeni);

            // The message is reloaded so its Info can be set and then passed to Verificate.
            Zprava zprava = ASZpravy.GetZprava(idZpravy);

            try
            {
                DochWelnetix obj = new DochWelnetix(datum);
                obj.DochWelnetixProcessStartedEvent += this.Dchjat_DochWelnetixProcessStartedEvent;
                obj.DochWelnetixProcessOneStartedEvent += this.Dchjat_DochWelnetixProcessOneStartedEvent;
                obj.DochWelnetixProcessOneCompletedEvent += this.Dchjat_DochWelnetixProcessOneCompletedEvent;
                obj.DochWelnetixProcessCompletedEvent += this.Dchjat_DochWelnetixProcessCompletedEvent;
                obj.DochWelnetixProcessOneErrorEvent += this.Dchjat_DochWelnetixProcessOneErrorEvent;

                ASAudit.Write(this, "Spuštěno generování docházky.", false);
                obj.Process();
                ASAudit.Write(this, "Generování docházky dokončeno.", false);
                // Any error turns the summary into an exception handled by the catch below. For
                // example, 10 generated and 2 errors are stored as the error text of the message.
                if (_pocetChyb == 0)
                    zprava.Info = $"Počet vygenerovaných docházek: {_pocetGenerovanych}.";
                else
                    throw new Exception($"Počet vygenerovaných docházek: {_pocetGenerovanych}. Počet chyb při generování: {_pocetChyb}.");

                // An empty error text here marks the message as successful; the catch passes the
                // exception message instead.
                ASZpravy.Verificate(Kod, zprava, "");
                ASAudit.Write(this, zprava.Info ?? "", false);
            }
            catch (Exception ex)
            {
                chybaUlozeni = ex.Message;
                ASAudit.Write(Kod, ex);
                ASZpravy.Verificate(Kod, zprava, chybaUlozeni);
            }
        }

        private void Dchjat_DochWelnetixProcessOneErrorEvent(object sender, ref DochWelnetix.DochWelnetixProcessOneErrorArgs args)
        {
            _pocetChyb++;

            // The failing record's data is serialized to JSON so the audit entry shows which input
            // caused the error.
            ASAudit.Write(this, "Chyba dat: " + JsonConvert.SerializeObject(args.Data) + ".", true);
            ASAudit.Write(this, args.Exception);
        }

        private void Dchjat_DochWelnetixProcessOneCompletedEvent(object sender, DochWelnetix.DochWelnetixProcessOneArgs args)
        {
            // The count rises for every completed record, whatever its ZpusobZprac. Records
            // completed as a missing e-mail or as a notification are therefore counted as
            // generated too.
            _pocetGenerovanych++;

            if (args.ZpusobZprac == DochWelnetix.DochWelnetixZpusobZprac.GenerovanaDochazka)
            {
                ASAudit.Write(this, "Docházka vygenerována. " + JsonConvert.SerializeObject(new { os_cislo = args.Data.os_cislo, cislo_pom = args.Data.cislo_pom,
                podnik =args.Data.podnik, datum =args.Data.datum, prichod = args.Data.prichod, odchod = args.Data.odchod }) + ".", false);
            }
            else if (args.ZpusobZprac == DochWelnetix.DochWelnetixZpusobZprac.ChybejiciEmail)
            {
                ASAudit.Write(this, "Chybějící e-mail zaměstnance. " + JsonConvert.SerializeObject(new
                {
                    os_cislo = args.Data.os_cislo
                }) + ".", false);
            }
            else if (args.ZpusobZprac == DochWelnetix.DochWelnetixZpusobZprac.Notifikace)
            {
                ASAudit.Write(this, "Zaslání notifikace zaměstnanci s výzvou o vytvoření požadavku na absenci, služební cestu, apod. " + JsonConvert.SerializeObject(new
                {
                    os_cislo = args.Data.os_cislo
                }) + ".", false);
            }
        }

        private void Dchjat_DochWelnetixProcessCompletedEvent(object sender, DochWelnetix.DochWelnetixProcessCompletedArgs args)
        {
            // This logs the processor's own count, which can differ from _pocetGenerovanych
            // because failed records are counted only in _pocetChyb.
            ASAudit.Write(this, $"Počet zpracovaných docházek: {args.PocetZpracovanych}.", false);
        }

        private void Dchjat_DochWelnetixProcessOneStartedEvent(object sender, DochWelnetix.DochWelnetixProcessOneArgs args)
        {
        }

        private void Dchjat_DochWelnetixProcessStartedEvent(object sender, DochWelnetix.DochWelnetixProcessStartedArgs args)
        {
            
        }
    }
}
