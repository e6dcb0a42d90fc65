/*
 * Runs a check against the insolvency register web service once for each due message. Prepare
 * saves the notification with a two-minute window starting now and inserts one Internet-type
 * message for it. Process reads the config file path from Specifikum04, loads the due messages for
 * this type, and calls InsrData.GetData for each one. On success the response text becomes the
 * message Info. A missing response, a service error or a missing config file becomes the error
 * text handed to Verificate.
 */
using System;
using System.Collections.Generic;
using System.IO;
using ASClasses;
using AlriDor;
using AlriDor.Data;
using AlriDor.Funkce;
using AlriDor.Obecne;
using AlriDor.Prenosy;
using AlriDor.Prenosy.Insolvence.ISIR_CUZK_WS;
using AlriDor.Zpravy;

namespace ASServer
{
    /// <summary>
    /// Třída pro vytvoření notifikace "Výpis z insolvenčního rejstříku".
    /// </summary>
    class N069_VypisZInsolvencnihoRejstriku : Notification
    {
        /// <summary>
        /// Kód informace o notifikaci.
        /// </summary>
        public override Objects.ENotifikaceInfoKod KodInfo
        {
            get
            {
                return Objects.ENotifikaceInfoKod.N069VypisZInsolvencnihoRejstriku;
            }
        }

        /// <summary>
        /// Typ notifikace slovně.
        /// </summary>
        public override string NazevTypu
        {
            get
            {
                return "Výpis z insolvenčního rejstříku";
            }
        }
        /// <summary>
        /// Inicializace instance třídy.
        /// </summary>
        public N069_VypisZInsolvencnihoRejstriku():base()
        {
            CilMazani = 33;
        }

        /// <summary>
        /// Příprava dat pro odeslání - notifikace v daném Kodu.
        /// </summary>
        public override void Prepare()
        {
            // The window starts now and lasts two minutes, for example 14:05:09 to 14:07:09, which
            // is stored below as "140509" and "140709". Both date fields take the date part of the
            // start time.
            Cas_od = DateTime.Now;
            Cas_do = Cas_od.Value.AddMinutes(2);
            Datum_od = Cas_od.Value.Date;
            Datum_do = Datum_od;
            string err = string.Empty;
            // Any save or insert error stops Prepare with ASException, so a message is never
            // inserted without a saved notification.
            Save(ref err);
            if (string.IsNullOrEmpty(err))
                ASAudit.Write(this, string.Format("Vytvoření notifikace. zpr_notif.id={0}.", Id));
            else
                throw new ASException(this, err);

            int zpravyId = Zpravy.Insert(Id, Zprava.TypZpravy.Internet, "-1", 0, Predmet, null, Datum_od, Datum_do, (Cas_od.HasValue) ? Cas_od.Value.ToString("HHmmss") : null, (Cas_do.HasValue) ? Cas_do.Value.ToString("HHmmss") : null, Priorita, Grupa, 1, "UTF8", null, null, null, null, ref err);
            if (string.IsNullOrEmpty(err))
                ASAudit.Write(this, string.Format("Zápis zprávy do databáze. zpravy.id={0}.", zpravyId));
            else
                throw new ASException(this, err);
        }

        /// <summary>
        /// Metoda pro zpracování odchozích zpráv.
        /// </summary>
        public override void Process()
        {
            string error = string.Empty;

            // When the file is missing, error is set once, and every due message is closed with
            // that error without calling the service.
            string configFile = DataInfo.TaskParameters.Specifikum04;
            TransferParameters tp = new TransferParameters();
            if (File.Exists(configFile))
                tp.ConfigFile = configFile;
            else
                error = "Konfigurační soubor k N069 nebyl nalezen.";

            List<int> zpravyId = ASZpravy.GetZpravyId(this, System.DateTime.Now, true);
            ASAudit.Write(this, string.Format("Počet záznamů ke zpracování: {0}.", zpravyId.Count));
            List<Zprava> zpravy = Notif.GetZpravy(zpravyId);
            ASAudit.Write(this, string.Format("Počet zpráv k vyřízení: {0}.", zpravy.Count));

            foreach (Zprava zprava in zpravy)
            {
                // error is shared across iterations. Once a call has failed, every later message
                // takes this branch and is closed with the same text.
                if (error.Length > 0)
                    ASZpravy.Verificate(Kod, zprava, error);
                else
                {
                    ASAudit.Write(this, string.Format("Ověření dlužníků. zpravy.id={0}.", zprava.Id));

                    // Call webservice
                    Response response = null;
                    // A new InsrData is created for each message, using the same
                    // TransferParameters.
                    response = new AlriDor.Prenosy.Insolvence.ISIR_CUZK_WS.InsrData(tp).GetData();
                    if (response == null)
                    {
                        error = "Při volání webové služby metotou 'GetData' nebyla vrácena žádná odpověď.";
                        ASAudit.Write(this, error);
                    }
                    else
                        if (response.IsError)
                        {
                            // Prefers the inner exception's message. If Exception is null, the
                            // fallback on the next line throws, and the catch supplies a generic
                            // text instead.
                            try
                            {
                                error = response?.Exception?.InnerException?.Message;
                                if (string.IsNullOrEmpty(error))
                                    error = response.Exception.Message;
                                ASAudit.Write(Kod, response.Exception);
                            }
                            catch
                            {
                                if (response.Exception != null && response.Exception.Message != null)
                                    error = response.Exception.Message;
                                else
                                    error = "Nepodařilo se identifikovat chybu při volání webové služby metotou 'GetData'";
                            }
                        }
                        else
                        {
                            // Doruceno is stamped only on a successful response.
                            zprava.Doruceno = System.DateTime.Now;
                            zprava.Info = response.Message;
                            ASAudit.Write(this, zprava.Info);
                        }

                    //Zkracení chybových hlášek
                    if (!string.IsNullOrEmpty(error))
                        error = error.Substring(0, Math.Min(230, error.Length)) + " ... Více v logu.";

                    // Before this call, error is shortened to at most 230 characters plus the
                    // 17-character suffix. A 500-character text therefore ends up 247 characters
                    // long, and a short text also gets the suffix.
                    ASZpravy.Verificate(Kod, zprava, error);
                }
            }
        }
    }
}
