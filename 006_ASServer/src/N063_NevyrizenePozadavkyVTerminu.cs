/*
 * Builds one reminder run for pending requests. Process saves the notification record and inserts
 * a single Internet-type message for it. It then runs ASPozadavky over requests in the
 * Rozpracovano task, within a window around the current period. The five event handlers write an
 * indented audit trail and share two counters with Process: _pocetOznameni grows for each request
 * reported as processed, and _pocetChyb grows for each request error. After poz.Process returns,
 * these counters decide whether the message is verified with a count summary or with an error
 * text. Prepare does nothing, so every record for the run is created in Process.
 */
using ASClasses;
using AlriDor;
using AlriDor.Data;
using AlriDor.Extensions;
using AlriDor.Funkce;
using AlriDor.Obecne;
using AlriDor.Pozadavky;
using AlriDor.Security;
using AlriDor.Systemizace;
using AlriDor.Zpravy;
using System;
using System.Collections.Generic;
using System.Diagnostics;

namespace ASServer
{
    /// <summary>
    /// Třída pro provedení odeslání připomínky nevyřízeného požadavku uživateli.
    /// </summary>
    class N063_NevyrizenePozadavkyVTerminu : Notification
    {
        /// <summary>
        /// Error count for the current run. It is reset in Process before any event can fire, and
        /// any nonzero value turns the whole run into a failure.
        /// </summary>
        private int _pocetChyb;
        /// <summary>
        /// Count of completions that reported Zpracovano. It goes into the summary text on both the
        /// success path and the failure path.
        /// </summary>
        private int _pocetOznameni;
        /// <summary>
        /// Four-space indent prefix. Handlers use one for per-request lines and two for nested
        /// lines, so the audit log reads as a tree under the start and end lines.
        /// </summary>
        private readonly string _tab = "    ";

        /// <summary>
        /// Inicializace instance třídy.
        /// </summary>
        public N063_NevyrizenePozadavkyVTerminu()
        {
            RozsireniAplikace = "notif_nevyrizenepozadavkyvterminu";
        }

        /// <summary>
        /// Kód informace o notifikaci.
        /// </summary>
        public override Objects.ENotifikaceInfoKod KodInfo
        {
            get
            {
                return Objects.ENotifikaceInfoKod.N063NevyrizeneWorkflowVTerminu;
            }
        }

        /// <summary>
        /// Typ notifikace slovně.
        /// </summary>
        public override string NazevTypu
        {
            get
            {
                return "Požadavky - výzva uživateli";
            }
        }

        /// <summary>
        /// Příprava dat pro odeslání - notifikace v daném Kodu.
        /// </summary>
        public override void Prepare()
        {
        }

        /// <summary>
        /// Metoda pro zpracování požadavků a vytvoření výzev uživatelům.
        /// </summary>
        public override void Process()
        {
            //Update cached DB period
            CacheInfo.RemoveItemFromCache("AktObdobi");
            // Read after the cache entry is dropped. The request window below is computed from
            // this value.
            DateTime aktObdobi = Globals.AktObdobi;

            // The counters live in fields, so they are zeroed on every call to keep counts from a
            // previous run out of this one.
            _pocetChyb = 0;
            _pocetOznameni = 0;
            string err = string.Empty;
            // Save reports failure only through err. A non-empty err aborts with ASException
            // before any message row exists.
            Save(ref err);
            if (string.IsNullOrEmpty(err))
                ASAudit.Write(this, string.Format("Vytvoření notifikace. zpr_notif.id={0}.", Id));
            else
                throw new ASException(this, err);

            // Inserts one message row tied to this notification's Id. Times are passed as HHmmss
            // text (07:30:00 becomes "073000"), or null when unset. The returned id is used to
            // load the Zprava that Verificate closes at the end.
            int zpravyId = Zpravy.Insert(Id, Zprava.TypZpravy.Internet, "-1", 0, Predmet, null, Datum_od, Datum_do, (Cas_od.HasValue) ? Cas_od.Value.ToString("HHmmss") : null, (Cas_do.HasValue) ? Cas_do.Value.ToString("HHmmss") : null, Priorita, Grupa, 1, "UTF8", null, null, null, null, ref err);
            if (string.IsNullOrEmpty(err))
                ASAudit.Write(this, string.Format("Zápis zprávy do databáze. zpravy.id={0}.", zpravyId));
            else
                throw new ASException(this, err);

            Zprava zprava = ASZpravy.GetZprava(zpravyId);

            {
                ASAudit.Write(this, "Spuštěna funkce pro vytvoření výzvy uživateli.");
                try
                {
                    List<ASPozadavkyUloha> ulohy = new List<ASPozadavkyUloha>();
                    ulohy.Add(ASPozadavkyUloha.Rozpracovano);

                    // ObdobiOd is PrvniDen of the period moved back three months, and ObdobiDo is
                    // PosledniDen of the period moved forward six months. For a period in June,
                    // the window therefore runs from March to December.
                    ASPozadavky poz = new ASPozadavky(new ASPozadavkyParam(ulohy)
                    {
                        ObdobiOd = aktObdobi.AddMonths(-3).PrvniDen()
                        , ObdobiDo = aktObdobi.AddMonths(6).PosledniDen()
                    })
                    { }
                    ;

                    // The handlers must be attached before poz.Process runs, because the counters
                    // change only through these events.
                    poz.ASPozadavkyProcessStartedEvent += new ASPozadavky.ASPozadavkyProcessStarted(Poz_ASPozadavkyProcessStartedEvent);
                    poz.ASPozadavkyProcessCompletedEvent += new ASPozadavky.ASPozadavkyProcessCompleted(Poz_ASPozadavkyProcessCompletedEvent);
                    poz.ASPozadavkyProcessOneStartedEvent += new ASPozadavky.ASPozadavkyProcessOneStarted(Poz_ASPozadavkyProcessOneStartedEvent);
                    poz.ASPozadavkyProcessOneCompletedEvent += new ASPozadavky.ASPozadavkyProcessOneCompleted(Poz_ASPozadavkyProcessOneCompletedEvent);
                    poz.ASPozadavkyProcessOneErrorEvent += new ASPozadavky.ASPozadavkyProcessOneError(Poz_ASPozadavkyProcessOneErrorEvent);

                    poz.Process();

                    // A single failed request makes the whole run fail. The thrown Exception is
                    // caught below, and its text, carrying both counts, becomes the error passed
                    // to Verificate.
                    if (_pocetChyb == 0)
                        zprava.Info = string.Format("Počet vytvořených oznámení: {0}.", _pocetOznameni);
                    else
                        throw new Exception(string.Format("Počet vytvořených oznámení: {0}. Počet chyb při vytváření oznámení: {1}.", _pocetOznameni, _pocetChyb));

                    ASZpravy.Verificate(Kod, zprava, "");
                    ASAudit.Write(this, zprava.Info ?? "");
                }
                catch (Exception ex)
                {
                    // Any exception in the block ends here, including the count check above. The
                    // message is then closed with the exception text as its error, nothing is
                    // rethrown, and the closing audit line follows.
                    err = ex.Message;
                    ASAudit.Write(Kod, ex);
                    ASZpravy.Verificate(Kod, zprava, err);
                }
                ASAudit.Write(this, "Funkce pro vytvoření výzvy uživateli dokončena.");
            }
        }

        /// <summary>
        /// Counts the failure, then logs the request id, os_cislo and stav together with the
        /// exception message at the nested indent.
        /// </summary>
        private void Poz_ASPozadavkyProcessOneErrorEvent(object sender, ref ASPozadavkyProcessOneErrorArgs args)
        {
            _pocetChyb++;
            var data = args.Data;
            string aktualniPozadavek = string.Format("ID požadavku: {0}, Vydavatel: {1}, Aktální stav: {2}.", data.id_poz, data.os_cislo, data.stav);
            ASAudit.Write(this, _tab + _tab + "Chyba při zpracování požadavku. " + aktualniPozadavek + " Chyba: " + args.Exception.Message + ".");
        }

        /// <summary>
        /// Only completions with Zpracovano set count as created notifications. Every completion,
        /// processed or not, gets an end-of-read line.
        /// </summary>
        private void Poz_ASPozadavkyProcessOneCompletedEvent(object sender, ASPozadavkyProcessOneArgs args)
        {
            var data = args.Data;
            string aktualniPozadavek = string.Format("ID požadavku: {0}, Vydavatel: {1}, Aktální stav: {2}.", data.id_poz, data.os_cislo, data.stav);
            if (args.Zpracovano)
            {
                _pocetOznameni++;
                ASAudit.Write(this, _tab + _tab + "Odeslání notifikace. " + aktualniPozadavek);
            }
            ASAudit.Write(this, _tab + "Konec čtení požadavku. " + aktualniPozadavek);
        }

        private void Poz_ASPozadavkyProcessOneStartedEvent(object sender, ASPozadavkyProcessOneArgs args)
        {
            var data = args.Data;
            string aktualniPozadavek = string.Format("ID požadavku: {0}, Vydavatel: {1}, Aktální stav: {2}.", data.id_poz, data.os_cislo, data.stav);
            ASAudit.Write(this, _tab + "Čtení požadavku. " + aktualniPozadavek);
        }

        /// <summary>
        /// Logs the total that ASPozadavky reports as processed. This number is separate from
        /// _pocetOznameni.
        /// </summary>
        private void Poz_ASPozadavkyProcessCompletedEvent(object sender, ASPozadavkyProcessCompletedArgs args)
        {
            ASAudit.Write(this, string.Format("Dokončení zpracování. Počet zpracovaných požadavků: {0}.", args.PocetZpracovanych));
        }

        /// <summary>
        /// Logs how many requests ASPozadavky loaded before it starts the per-request events.
        /// </summary>
        private void Poz_ASPozadavkyProcessStartedEvent(object sender, ASPozadavkyProcessStartedArgs args)
        {
            ASAudit.Write(this, string.Format("Zahájení zpracování požadavků. Počet načtených požadavků: {0}.", args.PocetNactenychPozadavku));
        }

    }
}
