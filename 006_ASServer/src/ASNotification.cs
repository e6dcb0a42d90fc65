/*
 * Creates and sends three kinds of scheduled notification, each as a subclass of Notification that
 * overrides Prepare and Process. For birthday greetings and pension-record distribution, Prepare
 * queries the database, saves one notification per person and inserts an e-mail row for it into
 * zpravy; Process later loads the unsent rows and sends them. The birthday type also keeps image
 * paths in instance fields that Process turns into inline images, so both methods must run on the
 * same configured instance. The calendar type has no Prepare step; its Process runs the
 * synchronisation and records the outcome on the last message of its type.
 */
using AlriDor;
using AlriDor.Data;
using AlriDor.Dokument;
using AlriDor.Extensions;
using AlriDor.Funkce;
using AlriDor.Zpravy;
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Net.Mail;
using System.Text;
using System.Windows.Media.Imaging;

namespace ASServer
{
    #region Blahopřání k narozeninám

    /// <summary>
    /// Birthday greetings: Prepare finds employees whose birthday is today and queues an HTML
    /// e-mail for each, and Process sends the queued e-mails with inline images.
    /// </summary>
    public class N074_RozesilaniBlahoprani : Notification
    {
        public override Objects.ENotifikaceInfoKod KodInfo
        {
            get
            {
                return Objects.ENotifikaceInfoKod.N074BlahopraniNarozeniny;
            }
        }

        public override string NazevTypu
        {
            get
            {
                return "Blahopřání k narozeninám";
            }
        }

        #region Constructor

        public N074_RozesilaniBlahoprani()
            : base()
        {
            // Sets the end of the validity window to its start, so a birthday notification covers
            // a single day.
            this.Datum_do = this.Datum_od;
            this.RozsireniAplikace = "NOTIF_BLAHOPRANINAROZENINY";
        }

        #endregion

        /// <summary>
        /// Both paths are assigned only by Prepare; if Prepare has not run on this instance they
        /// stay empty and Process links no image.
        /// </summary>
        private string _fileHlavicka = string.Empty;
        private string _filePodpis = string.Empty;

        #region Public

        /// <summary>
        /// Unlike the pension-record type, this sends each message itself through ASMailMessage, so
        /// it can attach the inline images before sending.
        /// </summary>
        public override void Process()
        {
            //Init Notifikace
            Objects.Init();

            //Získání záznamů ke zpracování
            var listZprav = _GetZpravyId(this.Kod, DateTime.Now, true);
            // The ids come from the private query below, limited to messages of this type that are
            // valid now and not yet sent, delivered or marked undelivered.
            ASAudit.Write(this, String.Format("Seznam 'ID' zpravy. Počet: {0}.", listZprav.Count));
            var objZpravy = Notif.GetZpravy(listZprav);
            ASAudit.Write(this, String.Format("Seznam 'Zpravy'. Počet: {0}.", objZpravy.Count));

            // Each message has its own try block, so a failed send is recorded on that message and
            // the loop moves on to the next one.
            foreach (var objZprava in objZpravy)
            {
                try
                {
                    // A message with no recipient is recorded with an error text and skipped, and
                    // nothing is sent for it.
                    if (string.IsNullOrWhiteSpace(objZprava.Adresa))
                    {
                        ASZpravy.Verificate(this.Kod, objZprava, "Není vyplněný příjemce");
                        continue;
                    }

                    ASAudit.Write(this, String.Format("Odeslání zprávy. id={0}, e-mail={1}.", objZprava.Id, objZprava.Adresa));

                    //Preprace hlavicky a patickpy
                    AlternateView htmlView = AlternateView.CreateAlternateViewFromString(objZprava.Telo_text, null, "text/html");

                    // The content ids img_001 and img_002 must match the cid references written
                    // into the bodies by the helper methods below; otherwise the image is attached
                    // but not shown in the body.
                    if (!string.IsNullOrEmpty(_fileHlavicka))
                    {
                        LinkedResource inline = new LinkedResource(_fileHlavicka);
                        inline.ContentId = "img_001";
                        htmlView.LinkedResources.Add(inline);
                    }

                    // For one customer, Prepare clears the signature path, so img_002 is never
                    // attached for that customer.
                    if (!string.IsNullOrEmpty(_filePodpis))
                    {
                        LinkedResource inline = new LinkedResource(_filePodpis);
                        inline.ContentId = "img_002";
                        htmlView.LinkedResources.Add(inline);
                    }

                    //odeslani
                    string from;
                    // Only one customer code sets an explicit sender address; all others pass null
                    // to ASMailMessage.
                    if (Zakaznik.IsCurrent("PELRONO"))
                    {
                        from = "narozeniny@sender.example";
                    }
                    else
                    {
                        from = null;
                    }
                    
                    // The plain body is passed as an empty string; the HTML view added next
                    // carries the content.
                    var message = new ASMailMessage(from, objZprava.Adresa, objZprava.Predmet, "", true);
                    message.AddAlternateView(htmlView);

                    ASAudit.Write(this, "Zprava - odesílání.");
                    message.Send();
                    ASAudit.Write(this, "Zprava - odesláno.");

                    //zapis do tabulky o odeslani.
                    string error = null;
                    // After a successful send the message is recorded with a null error, while the
                    // catch block below passes the exception text instead.
                    ASZpravy.Verificate(this.Kod, objZprava, error);
                    ASAudit.Write(this, "Zprava - zpracováno.");
                }
                catch (Exception ex)
                {
                    // Marks the message as undelivered at the current time before recording the
                    // error, so the private query will not pick it up again.
                    objZprava.Nedoruceno = DateTime.Now;
                    ASZpravy.Verificate(this.Kod, objZprava, ex.Message);
                }
            }

        }

        /// <summary>
        /// Reads the configuration of this notification type, then checks every employee who
        /// matches the contact filter and creates a notification and an e-mail row for each one
        /// whose birthday is today.
        /// </summary>
        public override void Prepare()
        {
            string message = string.Empty;

            var notif = Objects.GetNotifikaceSKodem(Objects.ENotifikaceInfoKod.N074BlahopraniNarozeniny);
            // The first and second specific values are paths to image files, stored in the
            // instance fields for later use by the body helpers and by Process.
            _fileHlavicka = notif.Specifikum1?.Trim();
            _filePodpis = notif.Specifikum2?.Trim();
            // The third value names the kind of contact record that holds the address. It is
            // lowercased to match LOWER(t.tel_kam), and when it is empty a fixed default label is
            // used.
            var druhTel = notif.Specifikum3?.Trim().ToLower();
            if (string.IsNullOrEmpty(druhTel))
            {
                druhTel = "e-mail do práce";
            }
            // Doubles each single quote so the label can sit inside the quoted SQL literal below.
            druhTel = druhTel.Replace("'", "''");

            var datumVystaveni = DateTime.Today;
            // A birth date on or before this date is treated as unusable and the row is skipped.
            var minDatum = new DateTime(1900, 1, 1);

            // By default, selects employees with a contact of the chosen kind whose exit date is
            // after today or not set. The address is read from the tel_cislo column.
            var query = @"SELECT z.os_cislo, z.prijmeni, z.rodne_cislo, t.tel_cislo
                            FROM pracovnici z, telefony t
                            WHERE z.os_cislo = t.os_cislo
                                        AND LOWER(t.tel_kam) = '" + druhTel + "'" +
                            @" AND (z.datum_vystupu > " + datumVystaveni.ValueToString() + " OR datum_vystupu IS NULL)";

            // This customer also requires an employment relation of type 1 that is active today,
            // and it keeps employees whose exit date is today. DISTINCT stops one person with
            // several matching relations from appearing twice.
            if (Zakaznik.IsCurrent("PELRONO"))
            {
                _filePodpis = null;
                query = @"SELECT DISTINCT z.os_cislo, z.prijmeni, z.rodne_cislo, t.tel_cislo 
                        FROM pracovnici z, prac_pom ppv, telefony t
                        WHERE z.os_cislo = ppv.os_cislo
                        AND ppv.druh_pom = 1
                        AND ppv.datum_nastupu <= " + datumVystaveni.ValueToString() + " AND(ppv.datum_ukonc >= " + datumVystaveni.ValueToString() + " OR ppv.datum_ukonc IS NULL)" +
                        @" AND z.os_cislo = t.os_cislo
                        AND LOWER(t.tel_kam) = '" + druhTel + "'" +
                        @" AND (z.datum_vystupu >= " + datumVystaveni.ValueToString() + " OR datum_vystupu IS NULL)";
            }
            

            // This loop has no try block, so an exception from a body helper or from a query ends
            // Prepare for all remaining rows.
            using (var r = SqlPrikaz.ExecuteReader(query))
                while (r.Read())
                {
                    var os_cislo = GetNullOrData.GetDecimal(r, "os_cislo", 0);
                    string prijmeni = GetNullOrData.GetString(r, "prijmeni", string.Empty, true);
                    string rodneCislo = GetNullOrData.GetString(r, "rodne_cislo", string.Empty, true);
                    var tel = GetNullOrData.GetString(r, "tel_cislo", string.Empty, true);

                    // Rows with no personal identification number are skipped, since the birth
                    // date is derived from it.
                    if (!string.IsNullOrWhiteSpace(rodneCislo))
                    {
                        DateTime datumNarozeni = F_RodneCislo.DatumNarozeni(rodneCislo);
                        if (datumNarozeni <= minDatum)
                        {
                            continue;
                        }

                        // The birthday test adds the difference in years to the birth date and
                        // compares the result with today. Example: born 1990-03-15 and today
                        // 2024-03-15 gives 34, and 1990-03-15 plus 34 years equals today.
                        // DateTime.AddYears turns 29 February into 28 February in a common year,
                        // so a person born on 29 February matches on 28 February.
                        var roznik = datumVystaveni.Year - datumNarozeni.Year;
                        if (roznik >= 0 && datumNarozeni.AddYears(roznik) == datumVystaveni)
                        {
                            // Stops duplicates within one day. Only a notification of this type
                            // for this person dated today that has a message sent without error
                            // counts, so a message that is still unsent or has failed does not
                            // block a new one.
                            if (SqlPrikaz.ExecuteScalarInt32("SELECT COUNT(n.id) FROM zpr_notif n, zpravy z" +
                                    $" WHERE n.typ = {this.Kod}" +
                                    $" AND n.os_cislo = {os_cislo}" +
                                    $" AND n.datum_od = {datumVystaveni.ValueToString()}" +
                                    @" AND n.id = z.notif_id 
                                AND z.chyba IS NULL 
                                AND z.odeslano IS NOT NULL ") == 0)
                            {

                                // The greeting is stored as its own notification instance. Its
                                // body is built before Save, so a helper that throws leaves no
                                // saved notification behind.
                                var upozorneni = new N074_RozesilaniBlahoprani();
                                string telo = string.Empty;
                                // The body layout depends on the customer. The default and first
                                // variants need the header image path and throw when it is empty,
                                // while the second uses the signature path and works without it.
                                if(Zakaznik.IsCurrent("JALREBEX_GROUP"))
                                {
                                    telo = _BlahopraniEmbeded_JALREBEX(_fileHlavicka);
                                }
                                else if (Zakaznik.IsCurrent("JALVEVIA"))
                                {
                                    telo = _BlahopraniEmbeded_JALVEVIA(_filePodpis);
                                }
                                else
                                {
                                    telo = _BlahopraniEmbeded(_fileHlavicka);
                                }
                                
                                // The notification must be saved first, because its Id links the
                                // e-mail row inserted below.
                                upozorneni.Os_Cislo = os_cislo;
                                upozorneni.Save(ref message);
                                ASAudit.Write(upozorneni, String.Format("Vytvoření notifikace. os_cislo={0}, zpr_notif.id={1}.", upozorneni.Os_Cislo, upozorneni.Id));
                                if (!string.IsNullOrEmpty(message))
                                {
                                    ASAudit.Write(upozorneni, "Chyba při ukládání do tabulky 'zpr_notif'. " + message, true);
                                    continue;
                                }

                                ASAudit.Write(upozorneni, "Vytvoření HTML zprávy.");

                                //Vytvoření zprávy
                                var zprava_id = AlriDor.Zpravy.Zpravy.Insert(
                                    upozorneni.Id,
                                    Zprava.TypZpravy.Email,
                                    tel,
                                    null,
                                    this.Predmet,
                                    telo,
                                    upozorneni.Datum_od,
                                    upozorneni.Datum_do,
                                    "000000",
                                    "235959",
                                    this.Priorita,
                                    this.Grupa,
                                    (short)10,
                                    "UTF8",
                                    null,
                                    null,
                                    null,
                                    null,
                                    ref message);

                                ASAudit.Write(upozorneni, string.Format("Zápis zprávy do databáze. os_cislo ={0}, zpravy.id={1}.", upozorneni.Os_Cislo, zprava_id));

                                // Insert reports a failure only through message, so the check
                                // follows the call and the audit line above it.
                                if (!string.IsNullOrEmpty(message))
                                {
                                    ASAudit.Write(upozorneni, "Chyba při ukládání do tabulky 'zpravy'. " + message, true);
                                    continue;
                                }
                            }
                        }
                    }
                }
        }

        #endregion

        #region Private

        /// <summary>
        /// Returns zpravy ids of the given notification type whose notification and message are
        /// both valid now, that are not sent, delivered or marked undelivered, and whose stav is
        /// not 0 and storno is 0. Rows with no id are added as -1.
        /// </summary>
        private static List<int> _GetZpravyId(int aKod, DateTime? dateNotifikace, bool onlyActive)
        {
            List<int> lst = new List<int>();

            try
            {
                // The same timestamp is used for every date comparison, so both conditions test
                // the same moment.
                var now = SqlPrikaz.ValueToString(DateTime.Now);

                using (IDataReader r = SqlPrikaz.ExecuteReader("SELECT id FROM zpravy" +
                    String.Format(" WHERE notif_id IN (SELECT id FROM zpr_notif WHERE typ = {0} AND datum_od <= {1} AND datum_do >= {2})", aKod, now, now) +
                    " AND (datum_od <= " + now + " AND datum_do >= " + now + ") AND (odeslano IS NULL AND nedoruceno IS NULL AND doruceno IS NULL) AND (stav <> 0 AND storno = 0)"))
                {
                    while (r.Read())
                        lst.Add(r.GetInt32("id", -1));
                }
                return lst;
            }
            catch (Exception ex)
            {
                // On any error the method returns the ids read so far, which may be a partial or
                // empty list, so Process just sends fewer messages.
                new AlriDor.AS.ASClasses.AsServerException(ex);
                return lst;
            }
        }

        /// <summary>
        /// Builds an HTML body that shows the header image as cid img_001, linked in Process, and
        /// throws when no image path is given.
        /// </summary>
        private string _BlahopraniEmbeded(string aTeloImg)
        {
            if (string.IsNullOrEmpty(aTeloImg))
                throw new Exception("Není zadán obrázek s tělem e-mailu.");

            // The starting value is always overwritten by the decoded width; when the file cannot
            // be opened or decoded, the exception leaves the method.
            int i_width = 1024;
            //Šířka obrázku
            using (var stream = File.OpenRead(aTeloImg))
            {
                // Only the first frame's pixel width is read; IgnoreColorProfile skips
                // colour-profile handling, which is not needed to measure the width.
                var decoder = BitmapDecoder.Create(stream, BitmapCreateOptions.IgnoreColorProfile, BitmapCacheOption.Default);
                i_width = decoder.Frames[0].PixelWidth;
            }

            string id = "img_001";

            // The container's max-width equals the image's native width and the image fills 100 %
            // of it. Example: an 800 px image is shown at most 800 px wide and shrinks on narrower
            // screens.
            return @"<!DOCTYPE html><html><head><meta charset = ""utf-8""><style>body {    margin: 30px;}</style></head><body>" +
                String.Format("<div style = \"max-width:{0}px;\">", i_width) +
                "<img src=\"cid:" + id + "\" width=\"100%\"></div></body></html>";
        }

        /// <summary>
        /// Fixed greeting text with a 1200 px container above the header image img_001. It throws
        /// when no image path is given, like the default helper.
        /// </summary>
        private string _BlahopraniEmbeded_JALREBEX(string aTeloImg)
        {
            if (string.IsNullOrEmpty(aTeloImg))
                throw new Exception("Není zadán obrázek s tělem e-mailu.");

            string id = "img_001";
            return @"<!DOCTYPE html><html><head><meta charset = ""utf-8""><style>body {    margin: 40px;    padding: 0;    font-family: Segoe UI, sans-serif;}</style></head><body><div style = ""max-width:1200px;"">Dnes je Váš narozeninový den. Celý JALREBEX Vám přeje všechno nejlepší!<br/><br/><br/></div><img src='cid:"
                + id + "\' width=\"100%\"/></body></html>";
        }

        /// <summary>
        /// Fixed personal greeting text. The signature image img_002 is added only when a path is
        /// given, and the body stays valid without it.
        /// </summary>
        private string _BlahopraniEmbeded_JALVEVIA(string aPodpisImg)
        {
            string id = "img_002";
            string result = @"<!DOCTYPE html><html><head><meta charset = ""utf-8""><style>body {    padding: 0;    font-family: Segoe UI, sans-serif;}</style></head><body><div style = ""max-width:1200px;"">Dobrý den,<br/><br/><br/>rádi bychom Vám touto cestou popřáli za společnost Jalvevia, a.s. k Vašim narozeninám hodně štěstí, zdraví a spokojenosti.<br><br>A jako narozeninový dárek máme pro Vás drobné překvapení, které si prosím vyzvedněte u Jany Novákové.<br/><br/><br/><br/><br/>Užijte si svůj den!<br/><br/>Petra<br/><br/>";

            if (!string.IsNullOrEmpty(aPodpisImg))
            {
                result += "<img src='cid:" + id + "'/>";
            }

            result += "</div></body></html>";

            return result;
        }

        #endregion
    }

    #endregion

    #region Distribuce ELDP

    /// <summary>
    /// Očekává parametr specifikace 02, který říká, zda zasílat dokumenty vystavené pouze u aktuálních zaměstnanců.
    /// Specifikace 02:
    	///Odesílat dok. i zaměstnancům, kteří již nejsou v pracovním poměru (ano/ne):;ENUM[Ano,Ne]|1=Ano
    /// </summary>
    public class N075_DistribuceELDP : Notification
    {
        /// <summary>
        /// Pension-record distribution: Prepare queues one e-mail per issued document, with the PDF
        /// attached and password-protected unless that is turned off, and Process sends the queued
        /// e-mails.
        /// </summary>
        public override Objects.ENotifikaceInfoKod KodInfo
        {
            get
            {
                return Objects.ENotifikaceInfoKod.N075DistribuceELDP;
            }
        }

        public override string NazevTypu
        {
            get
            {
                return "Distribuce ELDP";
            }
        }

        public N075_DistribuceELDP()
            : base()
        {
            this.RozsireniAplikace = "notif_distribuce_eldp";
            this.AllowTemplate = true;
            this.CilMazani = 68;

            //Je nutné zachovat toto tělo e-mailu a TAGy kvůli kompatibilitě s ostatními nasazeními! (DOL D01 - ID 5249)
            this.TemplateBody = "Dobrý den, \r\n\r\n v příloze Vám zasíláme @poznamka:\r\n@nazev_souboru.\r\n\r\nPro otevření prosím použijte heslo identické s heslem používaným k otevření Vašeho výplatního lístku.";
        }

        /// <summary>
        /// Umísťuje upozornění zpráv, které někdo měl v plánu někdy poslat. Typicky se činnost netýká konkrétní
        /// zprávy, ale vypisuje se přes kurzor databázi
        /// </summary>
        override public void Prepare()
        {
            string message = string.Empty;

            var filter_dbg = DataInfo.TaskParameters.Specifikum01;
            // When the first specific value is "1", attachments go out unencrypted, no password is
            // needed and the body leaves out the password sentence.
            var nelzeOtevrit = filter_dbg != null && filter_dbg == "1";

            //SQL příkaz musí být této struktury a pořadí: id, os_cislo, cislo_pom, platnost_od, platnost_do, dat_vystaveni, poznamka, id_blob, nazev_souboru
            foreach (DataRow r in GetData().Rows)
            {
                // Each document row gets its own notification, and the try block turns any failure
                // for that row into an error saved on its notification.
                var zadost = new N075_DistribuceELDP();
                try
                {
                    var idAgendy = GetNullOrData.GetInt32(r["id"], 0);
                    var osCislo = GetNullOrData.GetDecimal(r["os_cislo"], 0);
                    var email = Pracovnik.GetEmailVyplListek(osCislo);
                    var idBlob = GetNullOrData.GetInt32(r["id_blob"], 0);
                    string nazevSouboru = GetNullOrData.GetString(r["nazev_souboru"], true);
                    // The subject comes from the document's note and falls back to "ELDP" when the
                    // note is empty.
                    var predmet = GetNullOrData.GetString(r["poznamka"], "ELDP", true);

                    ASAudit.Write(zadost, string.Format("Zpracování notifikace pro vystavený dokument. os_cislo={0}, dok_agenda.id={1}.", osCislo, idAgendy));
                    zadost.Os_Cislo = osCislo;
                    zadost.Predmet = predmet;
                    // The document id stored in ZdrojInfo is what GetData's outer join compares
                    // with, which stops a document from being queued again once its message has no
                    // error.
                    zadost.ZdrojInfo = idAgendy.ToString();

                    if (Zakaznik.IsCurrent("RENVENOR_KURIM"))
                    {
                        zadost.Predmet = "FENTEVIO - " + predmet;
                    }
                    else if (Zakaznik.IsCurrent("TELDANO"))
                    {
                        zadost.Predmet = "Měsíční/Roční ELDP - Lorrenia";
                    }

                    // The notification is saved before the address and password checks, so an
                    // employee with a bad address or no password still gets a saved notification,
                    // with the reason recorded by SaveErr.
                    zadost.Save(ref message);
                    ASAudit.Write(zadost, String.Format("Vytvoření notifikace. os_cislo={0}, zpr_notif.id={1}.", zadost.Os_Cislo, zadost.Id));
                    if (!string.IsNullOrEmpty(message))
                    {
                        ASAudit.Write(zadost, "Chyba při ukládání do tabulky 'zpr_notif'. " + message, true);
                        continue;
                    }

                    // IsEmailAdres takes the address by reference and may change it. An empty
                    // address and a malformed one give two different error texts.
                    if (!Zpravy.IsEmailAdres(ref email))
                    {
                        if (string.IsNullOrEmpty(email))
                            throw new Exception(string.Format("E-mail pro výplatní lístek u zaměstnance s os. č. {0} není vyplněn.", osCislo));

                        throw new Exception(string.Format("E-mail pro výplatní lístek u zaměstnance s os. č. {0} nemá spávný tvar '{1}'.", osCislo, email));
                    }

                    // Without a password, encryption cannot happen, so the row fails unless
                    // encryption is turned off.
                    var heslo = HashAndCrypto.HesloGet(osCislo, 90);
                    if (!nelzeOtevrit && string.IsNullOrEmpty(heslo))
                        throw new Exception(string.Format("Zaměstnanec s os. č. {0} nemá nastaveno heslo pro výplatní lístek. E-mail nebude odeslán.", osCislo));

                    // Builds the default plain-text body from the subject and file name; the
                    // customer blocks below may extend or replace it.
                    string telo = $"Dobrý den, \r\n\r\n v příloze Vám zasíláme {predmet}:\r\n{nazevSouboru}.\r\n\r\n";
                    if (!nelzeOtevrit)
                    {
                        telo += $"Pro otevření prosím použijte heslo identické s heslem používaným k otevření Vašeho výplatního lístku.\r\n\r\n";
                    }

                    // The ordering of these customer blocks matters. This one replaces the whole
                    // body, the following blocks append to it, and TELDANO's body replaces
                    // everything built before.
                    if (Zakaznik.IsCurrent("NORRENEX"))
                    {
                        //ID 215348
                        telo = "Dobrý den, zasíláme Vám Evidenční list důchodového pojištění.\r\n" +
                            "Norrenex jako zpracovatel mezd\r\n\r\n" +
                            "Please see enclosed your Annual pension insurance sheet." +
                            "\r\nNorrenex, External Payroll provider";
                    }

                    if (Zakaznik.IsCurrent("ALRATO"))
                    {
                        telo += "V případě dotazů se prosím obraťte na Vaše personální oddělení.\r\n";
                    }
                    else if (Zakaznik.IsCurrent("RENVENOR_KURIM"))
                    {
                        telo += "Děkujeme.\r\nFENTEVIO";
                    }

                    if (Zakaznik.IsCurrent("TELDANO"))
                    {
                        telo = _GetTelo_Teldano();
                    }

                    //Pokud explicitně zákazník nastaví požadavek na konverzi textu do HTML
                    telo = Objects.TransformTextEmailToHtmlEmail(telo);

                    //Pokud explicitně zákazník nastaví požadavek na využití šablony
                    if (base.AllowedTemplate && this.ExistTemplate)
                    {
                        // A stored template overrides every body built above, including the HTML
                        // conversion. The template gets the whole row; its @poznamka and
                        // @nazev_souboru tags match GetData's column names.
                        telo = base.GetTextFromTemplate(r);
                    }

                    ASAudit.Write(zadost, string.Format("Vytvoření těla zprávy. os_cislo={0}, zpr_notif.id={1}.", zadost.Os_Cislo, zadost.Id));

                    //Vytvoření zprávy
                    var zprava_id = AlriDor.Zpravy.Zpravy.Insert(
                        zadost.Id,
                        Zprava.TypZpravy.Email,
                        email,
                        null,
                        zadost.Predmet,
                        telo,
                        zadost.Datum_od,
                        zadost.Datum_do,
                        "000000",
                        "235959",
                        this.Priorita,
                        this.Grupa,
                        (short)10,
                        "UTF8",
                        null,
                        null,
                        null,
                        null,
                        ref message);

                    ASAudit.Write(zadost, string.Format("Zápis zprávy do databáze. os_cislo={0}, zpravy.id={1}.", zadost.Os_Cislo, zprava_id));

                    if (!string.IsNullOrEmpty(message))
                    {
                        ASAudit.Write(zadost, "Chyba při ukládání do tabulky 'zpravy'. " + message, true);
                        continue;
                    }

                    // The unencrypted path attaches the existing blob by its id without reading
                    // its bytes.
                    if (nelzeOtevrit)
                    {
                        //Dodatečné vložení nezašifrované PDF
                        Zpravy.InsertPriloha(zprava_id, idBlob, nazevSouboru, false, out var newIdBlob);
                        ASAudit.Write(zadost, string.Format("Vložení přílohy ke zprávě. zpravy.id={0}, id_blob={1}.", zprava_id, newIdBlob));
                    }
                    else
                    {
                        //Načítání a zašifrování
                        var pdfData = SqlPrikaz.LoadByteFromInfoBlob(idBlob);
                        // The encrypted path loads the PDF bytes, protects them with the
                        // employee's password and stores the result as a new blob.
                        ASAudit.Write(zadost, string.Format("Načtení přílohy. os_cislo={0}, id_blob={1}.", osCislo, idBlob));

                        ASAudit.Write(zadost, string.Format("Vytvoření zaheslované přílohy. heslo={0}.", !string.IsNullOrEmpty(heslo)));
                        // SetPassword takes the file name by reference, so the attachment name may
                        // differ from the document's stored name.
                        byte[] encrypted = AlriDor.Dokument.PDF.SetPassword(pdfData, heslo, ref nazevSouboru);

                        //Dodatečné vložení zašifrované PDF
                        Zpravy.InsertPriloha(zprava_id, encrypted, nazevSouboru, out var newIdBlob);
                        ASAudit.Write(zadost, string.Format("Vložení přílohy ke zprávě. zpravy.id={0}, id_blob={1}.", zprava_id, newIdBlob));
                    }
                }
                catch (Exception ex)
                {
                    // Any exception in the row, including the address and password checks, is
                    // saved as this row's error and the loop continues with the next row.
                    zadost.SaveErr(ex.Message);
                }
            }
        }

        /// <remarks>
        /// Metoda načítá zprávy, které ještě nebyly odeslány, není na ně ani chyba. Posílá je postupně.
        /// </remarks>
        override public void Process()
        {
            //Init Notifikace
            Objects.Init();

            //Získání záznamů ke zpracování
            var listZprav = ASZpravy.GetZpravyId(this, DateTime.Now, true);
            // The ids come from ASZpravy.GetZpravyId, not from the birthday type's private query.
            ASAudit.Write(this, String.Format("Počet záznamů k odeslání: {0}.", listZprav.Count));
            var objZpravy = Notif.GetZpravy(listZprav);
            ASAudit.Write(this, String.Format("Počet zpráv k odeslání: {0}.", objZpravy.Count));

            foreach (var objZprava in objZpravy)
            {
                ASAudit.Write(this, string.Format("Odeslání zprávy. zpravy.id={0}, e-mail={1}.", objZprava.Id, objZprava.Adresa));
                // Sending, and recording the result of each message, is left to
                // ASZpravy.SendZpravy.
                ASZpravy.SendZpravy(this.Kod, objZprava, null, null);
            }
        }

        //SQL příkaz musí být této struktury a pořadí: id, os_cislo, cislo_pom, platnost_od, platnost_do, dat_vystaveni, poznamka, stav, id_blob, nazev_souboru
        public override DataTable GetData()
        {
            // The column names are what Prepare and the template read by name, so renaming one
            // breaks both.
            var result = new DataTable("Distribuce_ELDP");
            result.Columns.Add("id", typeof(int));
            result.Columns.Add("os_cislo", typeof(decimal));
            result.Columns.Add("cislo_pom", typeof(int));
            result.Columns.Add("platnost_od", typeof(DateTime));
            result.Columns.Add("platnost_do", typeof(DateTime));
            result.Columns.Add("dat_vystaveni", typeof(DateTime));
            result.Columns.Add("poznamka", typeof(string));
            result.Columns.Add("stav", typeof(string));
            result.Columns.Add("id_blob", typeof(int));
            result.Columns.Add("nazev_souboru", typeof(string));

            //Od - načtené dokumenty, které se již vystavily
            DateTime dateFrom = new DateTime(DateTime.Today.Year, 1, 1);

            //Pokud jsou zaměstnanci propuštěni, ale i nadále by měli dostat svý dokumenty
            var isvychoziDruzstvi = this.DataInfo.TaskParameters.Specifikum02 == "1";
            // The third specific value is a comma-separated list of company ids. Example: "3, 7"
            // becomes [3, 7] and adds an IN clause on z.id_podniku. A non-numeric item makes
            // int.Parse throw; GetData is called outside Prepare's per-row try, so the whole run
            // fails.
            var podnik = this.DataInfo.TaskParameters.Specifikum03;
            List<object> idPodniku = new List<object>();
            if (!string.IsNullOrEmpty(podnik))
            {
                idPodniku = Array.ConvertAll(podnik.Split(','), x => (object)int.Parse(x.Trim())).ToList();
            }

            //Od kdy odesílat?
            var specif04 = this.DataInfo.TaskParameters.Specifikum04;
            if (!string.IsNullOrEmpty(specif04))
            {
                //2019-01-05 ID 15391 - zkrácení doby načítání ze dvou let na simulovaný od data.
                if (!DateTime.TryParse(specif04, out dateFrom))
                {
                    ASAudit.Write(this, "Chybná hodnota parametru 'Odesílat od data'.", true);
                    // An unparseable date returns the empty table, so Prepare queues nothing
                    // instead of falling back to the start of the year.
                    return result;
                }
            }

            // Selects issued documents of kind 'MK 110' with a blob and an issue date on or after
            // dateFrom, whose platnost is not 'S'. The outer join with type 75 notifications that
            // have an error-free message keeps only documents not yet delivered.
            var query = $@"SELECT
                     a.id, a.id_adresat, a.id_agenda, a.platnost_od, a.platnost_do, a.dat_system,
                     a.dat_vystaveni, a.vystavil, a.platnost, a.poznamka, a.stav, a.vazba_blob, a.externi_cesta
                     FROM pracovnici z
                     INNER JOIN dok_agenda a ON a.id_adresat = z.os_cislo AND a.id_agenda <> -1 AND (a.platnost <> 'S' OR a.platnost iS NULL) AND a.externi_druh = 'MK 110' AND a.vazba_blob IS NOT NULL AND a.dat_vystaveni IS NOT NULL AND a.dat_vystaveni >= { dateFrom.ValueToString() }
                     LEFT OUTER JOIN
                     (
                            SELECT n.zdroj_info FROM zpr_notif n INNER JOIN zpravy zp ON n.id = zp.notif_id AND zp.chyba IS NULL WHERE n.typ = 75 AND n.zdroj_info IS NOT NULL
                     ) i ON a.id = i.zdroj_info
                     WHERE i.zdroj_info IS NULL";


            // Unless the second specific value is "1", only employees whose exit date is today or
            // later, or not set, are included.
            if (!isvychoziDruzstvi)
            {
                query += " AND (z.datum_vystupu >= " + DateTime.Today.ValueToString() + " OR z.datum_vystupu IS NULL)";
            }

            if (idPodniku.Count > 0)
                query += $" AND {SqlPrikaz.GetINclause("z.id_podniku", idPodniku)}";

            using (var r = SqlPrikaz.ExecuteReader(query))
                while (r.Read())
                {
                    try
                    {
                        // A missing issue date is stored as DateTime.MinValue instead of failing
                        // the row.
                        var datumVystaveni = r.GetDateTime("dat_vystaveni", DateTime.MinValue);

                        DataRow dr = result.NewRow();
                        dr["id"] = r.GetInt32("id");
                        dr["os_cislo"] = r.GetDecimal("id_adresat", 0);
                        dr["cislo_pom"] = r.GetInt32("id_agenda", 0);
                        dr["platnost_od"] = r.GetDbDateTime("platnost_od");
                        dr["platnost_do"] = r.GetDbDateTime("platnost_do");
                        dr["dat_vystaveni"] = datumVystaveni;
                        dr["poznamka"] = r.GetString("poznamka", true);
                        dr["stav"] = r.GetString("stav", true);
                        dr["id_blob"] = r.GetInt32("vazba_blob");
                        dr["nazev_souboru"] = r.GetString("externi_cesta", true);
                        // The row is added last, so a read failure on any column leaves out the
                        // whole document; the failure is passed to ASException and the loop goes
                        // on.
                        result.Rows.Add(dr);
                    }
                    catch (Exception ex)
                    {
                        new ASException(this, ex);
                    }
                }

            return result;
        }

        /// <summary>
        /// Returns a fixed two-language plain-text body that mentions the password; it still goes
        /// through the HTML conversion and can be overridden by a template.
        /// </summary>
        private string _GetTelo_Teldano()
        {
            return @"Ahoj spoluhráči,

--English version below--


V příloze ti zasíláme Evidenční listy důchodového pojištění (ELDP).

Obsahují informace o tvé pracovní historii, odměňování a další užitečné údaje, které mohou být důležité pro tvé budoucí kariérní kroky.

Měj prosím na paměti, že tento soubor je určen pouze tobě, nikomu ho nepřeposílej ani nesdílej.

Děkujeme za tvou spolupráci během dosavadního působení v naší společnosti.

Pozor: Soubor je zaheslovaný. Pro otevření použij stejné heslo jako pro zobrazení výplatních pásek.

Pokud budeš mít jakékoli otázky, neváhej nás kontakovat na vyplaty@payroll.example.

S pozdravem

Tým Lorrenia (Teldano, s.r.o.)



--English version--

Hello teammate,

In the attachment we are sending you a personal records for pension insurance (Evidenční list důchodového pojištění).
It includes information about your job history, remuneration and other useful data that may be important for your future career steps.

Please note that this file is intended only for you, do not forward or share it with anyone.

Thank you for your job done in our company.

Attention: The file is password-protected. To open, use the same password as to view your payslips.
If you have any questions, please contact us by e-mail vyplaty@payroll.example

Best regards,
Team Lorrenia (Teldano, s.r.o.)";
        }
    }

    #endregion

    #region N076_SynchronizaceKalendare - Synchronizace kalendáře

    /// <summary>
    /// Calendar synchronisation runs as a system notification. Process runs the sync and records
    /// only changes in outcome as new info or error entries.
    /// </summary>
    public class N076_SynchronizaceKalendare : Notification
    {
        public N076_SynchronizaceKalendare()
            : base()
        {
            this.Priorita = 180;
            this.IsSystemNotif = true;
        }

        public override Objects.ENotifikaceInfoKod KodInfo
        {
            get
            {
                return Objects.ENotifikaceInfoKod.N076SynchronizaceKalendare;
            }
        }

        public override string NazevTypu
        {
            get
            {
                return "Synchronizace kalendáře";
            }
        }

        /// <summary>
        /// Empty: this type queues nothing and Process works directly on the last message of its
        /// type.
        /// </summary>
        public override void Prepare()
        {
            // není zapotřebí
        }

        /// <summary>
        /// When the outcome matches the last message, Process updates that message's timestamps and
        /// creates no new entry. After a success with no earlier error, odeslano is set and
        /// nedoruceno is null; after a repeated error it is the other way round.
        /// </summary>
        public override void Process()
        {
            Zprava poslednaZprava = null;
            var vlozeno = DateTime.Now;
            DateTime? nedoruceno = null;
            DateTime? odeslano = null;

            try
            {
                poslednaZprava = ASZpravy.GetLastZprava(this.Kod);
                var success = "Synchronizace kalendáře proběhla úspěšně.";

                // The portal parameter decides whether the sync runs; any value other than "a"
                // pauses it.
                var nastaveniSynchronizace = SqlPrikaz.ExecuteScalarString("SELECT hodnota FROM prtl_parametry WHERE nazev = 'KalendarASSync'", string.Empty, true);
                if (nastaveniSynchronizace == "a")
                {
                    ASAudit.Write(this, "Spuštěna funkce pro synchronizaci kalendáře.");
                    AlriDor.Reminder.ZamKalendar.SynchronizaceUdalosti();
                }
                else
                {
                    success = "Synchronizace pozastavena. Parametr KS portálu 'KalendarASSync' nastaven na hodnotu 'n'.";

                    ASAudit.Write(this, success);
                    // The paused case returns before any timestamp update, so the last message is
                    // left unchanged.
                    return;
                }
                ASAudit.Write(this, success);

                // A new info entry is written only when the previous message had an error or
                // different info text, so an unchanged success only refreshes timestamps.
                if (!string.IsNullOrEmpty(poslednaZprava.Chyba) || poslednaZprava.Info != success)
                {
                    SaveInfo(success);
                    return;
                }
                odeslano = DateTime.Now;
            }
            catch (Exception ex)
            {
                // Both error texts are cut to at most 230 characters before comparing them, so
                // texts that differ only after that point count as the same error. Example: two
                // timeouts with the same message lead to a single saved error, and later runs only
                // set nedoruceno.
                var chyba = poslednaZprava?.Chyba ?? string.Empty;
                chyba = chyba.Substring(0, Math.Min(230, chyba.Length));

                var chybaAktualne = ex.Message.Substring(0, Math.Min(230, ex.Message.Length));

                ASAudit.Write(this.Kod, ex);
                // A new error is saved only when it differs from the last message's error;
                // otherwise the timestamp update below marks that message as undelivered again.
                if (chyba != chybaAktualne)
                {
                    SaveErr(chybaAktualne);
                    return;
                }
                nedoruceno = DateTime.Now;
            }

            // aby se nastavila aktuální poslední zpráva jako info, pokud se nemá odeslat žádná chyba
            if (poslednaZprava != null)
                SqlPrikaz.ExecuteNonQuery("UPDATE zpravy SET vlozeno = " + vlozeno.ToString17().ValueToString() + ", nedoruceno = " + SqlPrikaz.ValueToString(nedoruceno?.ToString17()) + ", odeslano = " + SqlPrikaz.ValueToString(odeslano?.ToString17()) + $" WHERE id = {poslednaZprava.Id}");
        }
    }

    #endregion
}
