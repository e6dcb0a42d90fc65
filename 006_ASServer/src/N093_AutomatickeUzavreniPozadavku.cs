/*
 * Runs the automatic state change of requests as a job notification. It registers a notification
 * and a tracking message, then ASPozadavky processes the requests within a period window around
 * the current period. The event handlers count completed and failed items in two instance fields.
 * Process resets those fields at its start and reads them after poz.Process() returns. With no
 * failures, the count goes to the message Info; otherwise, the counts are thrown into the catch
 * and stored as the message error.
 */
using AlriDor;

using ASClasses; 
using static ASServer.Objects;
using System; 
using AlriDor.Extensions;
using AlriDor.Pozadavky;
using AlriDor.Zpravy;

namespace ASServer
{
    /// <summary>
    /// Notifikace -Automatické uzavírání žádostí - upomínky.
    /// </summary>
    class N093_AutomatickeUzavreniPozadavku : Notification
    {
        public override ENotifikaceInfoKod KodInfo { get { return ENotifikaceInfoKod.N093AutomatickeUzavreniPozadavku; } }
        public override string NazevTypu { get { return "Požadavky - automatická změna stavu"; } }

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
        private int _pocetUzavrenych = 0;

        /// <summary>
        /// Akce provedení procesu.
        /// </summary>
        public override void Process()
        {
            #region "Znovu naplním cache"
            // Removing the "AktObdobi" cache entry keeps the following read of Globals.AktObdobi
            // from being served by that entry.
            AlriDor.Data.CacheInfo.RemoveItemFromCache("AktObdobi");
            DateTime aktObdobi = Globals.AktObdobi;
            #endregion

            // Reset on every run, because the same instance may run Process more than once.
            _pocetChyb = 0;
            _pocetUzavrenych = 0;

            string err = string.Empty;

            // registrace notifikace do databáze
            Save(ref err);

            if (string.IsNullOrEmpty(err))
                ASAudit.Write(this, $"Vytvoření notifikace. zpr_notif.id={Id}.");
            else
                throw new ASException(this, err);

            // A tracking record with recipient "-1", as in the other job notifications; its Info
            // and error state are set through Verificate.
            int zprId = Zpravy.Insert(Id, Zprava.TypZpravy.Other, "-1", 0, Predmet, null, Datum_od, Datum_do, Cas_od?.ToString("HHmmss"), Cas_do?.ToString("HHmmss"), Priorita, Grupa, 1, "UTF8", null, null, null, null, ref err);

            if (string.IsNullOrEmpty(err))
                ASAudit.Write(this, $"Zápis zprávy do databáze. zpravy.id={zprId}.");
            else
                throw new ASException(this, err);

            var zprSeznam = ASZpravy.GetZprava(zprId);

            ASAudit.Write(this, $"Spuštěna funkce pro uzavření požadavků.");

            try
            {
                // The window reaches three months back and six months ahead of the current period,
                // extended with PrvniDen and PosledniDen.
                var poz = new ASPozadavky(new ASPozadavkyParam()
                                                        {
                                                            ObdobiOd = aktObdobi.AddMonths(-3).PrvniDen(),
                                                            ObdobiDo = aktObdobi.AddMonths(6).PosledniDen()
                                                        });
                poz.ASPozadavkyProcessStartedEvent += Poz_ASPozadavkyProcessStartedEvent;
                poz.ASPozadavkyProcessCompletedEvent += Poz_ASPozadavkyProcessCompletedEvent;
                poz.ASPozadavkyProcessOneStartedEvent += Poz_ASPozadavkyProcessOneStartedEvent;
                poz.ASPozadavkyProcessOneCompletedEvent += Poz_ASPozadavkyProcessOneCompletedEvent;
                poz.ASPozadavkyProcessOneErrorEvent += Poz_ASPozadavkyProcessOneErrorEvent;

                poz.Process();

                // A single failed request marks the whole run as failed, and both counts go into
                // the error text.
                if (_pocetChyb == 0)
                    zprSeznam.Info = $"Počet uzavřených požadavků: {_pocetUzavrenych}.";
                else
                    throw new Exception($"Počet uzavřených požadavků: {_pocetUzavrenych}. Počet chyb při uzavírání: {_pocetChyb}.");

                ASZpravy.Verificate(Kod, zprSeznam, "");

                ASAudit.Write(this, zprSeznam.Info);
            }
            catch (Exception ex)
            {
                err = ex.Message;
                // The exception is audited in full, and its message is recorded on the tracking
                // message.
                ASAudit.Write(Kod, ex);

                ASZpravy.Verificate(Kod, zprSeznam, err);
            }

            ASAudit.Write(this, $"Funkce pro uzavření požadavků dokončena.");
        }

        #region Funkce pro uzavírání/vytváření

        /// <summary>
        /// Called once per failed request; the data and exception come from args, which is passed
        /// by reference.
        /// </summary>
        private void Poz_ASPozadavkyProcessOneErrorEvent(object sender, ref ASPozadavkyProcessOneErrorArgs args)
        {
            _pocetChyb++;
            var item = args.Data;

            var text = $"ID požadavku: {item.id_poz}, Vydavatel: {item.os_cislo}, Aktální stav: {item.stav}.";
            ASAudit.Write(this, $"Chyba při uzavírání požadavku. {text} Chyba: {args.Exception.Message}.");
        }

        /// <summary>
        /// Each completion raised by ASPozadavky counts as one closed request in the summary.
        /// </summary>
        private void Poz_ASPozadavkyProcessOneCompletedEvent(object sender, ASPozadavkyProcessOneArgs args)
        {
            _pocetUzavrenych++;
            var item = args.Data;

            var text = $"ID požadavku: {item.id_poz}, Vydavatel: {item.os_cislo}, Aktální stav: {item.stav}.";
            ASAudit.Write(this, $"Dokončeno uzavření požadavku. {text}");

        }

        private void Poz_ASPozadavkyProcessOneStartedEvent(object sender, ASPozadavkyProcessOneArgs args)
        {
            PozadavekSeznam.Pozad item = args.Data;
            var text = $"ID požadavku: {item.id_poz}, Vydavatel: {item.os_cislo}, Aktální stav: {item.stav}.";
            ASAudit.Write(this, $"Zahájeno uzavření požadavku. {text}");
        }

        /// <summary>
        /// These two handlers only audit the totals that ASPozadavky reports; they do not change
        /// the counters.
        /// </summary>
        private void Poz_ASPozadavkyProcessCompletedEvent(object sender, ASPozadavkyProcessCompletedArgs args)
        {
            ASAudit.Write(this, $"Dokončení zpracování. Počet zpracovaných požadavků: {args.PocetZpracovanych}.");
        }

        private void Poz_ASPozadavkyProcessStartedEvent(object sender, ASPozadavkyProcessStartedArgs args)
        {
            ASAudit.Write(this, $"Zahájení zpracování požadavků. Počet načtených požadavků: {args.PocetNactenychPozadavku}.");
        }

        #endregion
    }


}
