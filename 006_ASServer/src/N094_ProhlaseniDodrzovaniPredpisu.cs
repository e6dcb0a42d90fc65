/*
 * Generates compliance declaration requests as a job notification. It registers a notification and
 * a tracking message, then runs ASPozadavkyGeneruj with the key "predpisy" and a start date taken
 * from Specifikum01. The event handlers count created and failed items in two instance fields.
 * With no failures, the created count goes to the message Info. A bad date or any failure is
 * thrown into the catch, where the message text is recorded on the tracking message.
 */
using AlriDor;

using ASClasses;
using static ASServer.Objects;
using System;
using AlriDor.Pozadavky;
using AlriDor.Zpravy;

namespace ASServer
{
    class N094_ProhlaseniDodrzovaniPredpisu : Notification
    {
        public override ENotifikaceInfoKod KodInfo { get { return ENotifikaceInfoKod.N094ProhlaseniDodrzovaniPredpisu; } }
        public override string NazevTypu { get { return "Prohlášení o dodržování předpisů a norem"; } }

        /// <summary>
        /// Akce provedení přípravy dat do generování notifikace.
        /// </summary>
        public override void Prepare()
        {
            
        }

        /// <summary>
        /// Only the handlers below change these counters, and only while poz.Process() runs.
        /// </summary>
        private int _pocetChyb = 0;
        private int _pocetVytvorenych = 0;

        /// <summary>
        /// Akce provedení procesu.
        /// </summary>
        public override void Process()
        {
            // Reset on every run, because the same instance may run Process more than once.
            _pocetChyb = 0;
            _pocetVytvorenych = 0;

            string err = string.Empty;

            // registrace notifikace do databáze
            Save(ref err);

            if (string.IsNullOrEmpty(err))
                ASAudit.Write(this, $"Vytvoření notifikace. zpr_notif.id={Id}.");
            else
                throw new ASException(this, err);

            int zprId = Zpravy.Insert(Id, Zprava.TypZpravy.Other, "-1", 0, Predmet, null, Datum_od, Datum_do, Cas_od?.ToString("HHmmss"), Cas_do?.ToString("HHmmss"), Priorita, Grupa, 1, "UTF8", null, null, null, null, ref err);

            if (string.IsNullOrEmpty(err))
                ASAudit.Write(this, $"Zápis zprávy do databáze. zpravy.id={zprId}.");
            else
                throw new ASException(this, err);

            var zprSeznam = ASZpravy.GetZprava(zprId);

            ASAudit.Write(this, $"Spuštěna funkce pro vytvoření požadavků.");

            try
            {
                // An empty or unparsable parameter throws inside the try block, so it ends up as
                // the tracking message's error, not as an unhandled exception.
                if (!DateTime.TryParse(DataInfo.TaskParameters.Specifikum01, out var datum))
                {
                    throw new ASException(this,"Chybně vyplněný parametr úlohy 'Generovat pro nástupy od data'.");
                }
                // Whatever format the parameter was entered in, the generator receives the date in
                // the fixed yyyy-MM-dd form.
                string datumStr = datum.ToString("yyyy-MM-dd");
                ASAudit.Write(this, $"Parametr 'Generovat pro nástupy od data': {datumStr}.");


                var poz = new ASPozadavkyGeneruj("predpisy", datumStr,"");

                poz.ASPozadavkyProcessStartedEvent += Poz_ASPozadavkyProcessStartedEvent;
                poz.ASPozadavkyProcessCompletedEvent += Poz_ASPozadavkyProcessCompletedEvent;
                poz.ASPozadavkyProcessOneStartedEvent += Poz_ASPozadavkyProcessOneStartedEvent;
                poz.ASPozadavkyProcessOneCompletedEvent += Poz_ASPozadavkyProcessOneCompletedEvent;
                poz.ASPozadavkyProcessOneErrorEvent += Poz_ASPozadavkyProcessOneErrorEvent;
                poz.Process();

                // Any single error marks the run as failed, with both counts in the error text.
                if (_pocetChyb == 0)
                    zprSeznam.Info = $"Počet vytvořených požadavků: {_pocetVytvorenych}.";
                else
                    throw new Exception($"Počet vytvořených požadavků: {_pocetVytvorenych}. Počet chyb při vytváření: {_pocetChyb}.");

                ASZpravy.Verificate(Kod, zprSeznam, "");

                ASAudit.Write(this, zprSeznam.Info);
            }
            catch (Exception ex)
            {
                // Unlike the request-closing job, the exception is not audited here; only its
                // message is stored on the tracking message.
                err = ex.Message;
                ASZpravy.Verificate(Kod, zprSeznam, err);
            }

            ASAudit.Write(this, $"Funkce pro vytváření požadavků dokončena.");
        }

        #region Funkce pro uzavírání/vytváření

        /// <summary>
        /// Errors are reported per employee, so the text carries only the personal number.
        /// </summary>
        private void Poz_ASPozadavkyProcessOneErrorEvent(object sender, ref ASPozadavkyGenerujProcessOneErrorArgs args)
        {
            _pocetChyb++;

            var text = $"Os. číslo: {args.OsCislo}.";
            ASAudit.Write(this, $"Chyba při vytváření požadavků. {text} Chyba: {args.Exception.Message}.");
        }

        /// <summary>
        /// Each completion raised by the generator counts as one created request.
        /// </summary>
        private void Poz_ASPozadavkyProcessOneCompletedEvent(object sender, ASPozadavkyProcessOneArgs args)
        {
            _pocetVytvorenych++;
            PozadavekSeznam.Pozad item = args.Data;

            var text = $"ID požadavku: {item.id_poz}, Vydavatel: {item.os_cislo}, Aktální stav: {item.stav}.";
            ASAudit.Write(this, $"Dokončeno vytváření požadavku. {text}");

        }

        private void Poz_ASPozadavkyProcessOneStartedEvent(object sender, ASPozadavkyGenerujProcessOneArgs args)
        {
            var text = $"Os. číslo: {args.OsCislo}, Zpracováno: {args.Zpracovano}.";
            ASAudit.Write(this, $"Zahájeno vytváření požadavku. {text}");
        }

        private void Poz_ASPozadavkyProcessCompletedEvent(object sender, ASPozadavkyProcessCompletedArgs args)
        {
            ASAudit.Write(this, $"Dokončení vytváření požadavků. Počet vytvořených: {args.PocetZpracovanych}.");
        }

        private void Poz_ASPozadavkyProcessStartedEvent(object sender, ASPozadavkyProcessStartedArgs args)
        {
            // The count reported in PocetNactenychPozadavku is audited as the number of employees.
            ASAudit.Write(this, $"Zahájení vytváření požadavků. Počet zaměstnanců: {args.PocetNactenychPozadavku}.");
        }

        #endregion
    }
}
