/*
 * Builds an email as a System.Net.Mail.MailMessage and sends it in one of two ways: it stores it
 * for the application server, or it sends it directly through a MailKitClient created from the
 * mail configuration. Each constructor chain loads the configuration, creates the MailKit client
 * and tries to load a signing certificate before filling the message, with addresses parsed by
 * set_adres_collection and set_adres and checked by ValidateEmail. Send rewrites the subject,
 * picks the application-server or direct path, and records the outcome through Zpravy and DBArch.
 * The static SendMessage overloads fill defaults step by step and end in one that logs a masked
 * call description, builds an instance, adds views and attachments, and sends. That last overload
 * returns errors as JSON in the out parameter instead of throwing.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Mail;
using System.Net.Mime;
using System.Text;
using System.Security.Cryptography.X509Certificates;

using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;

using Newtonsoft.Json;

using AlriDor.Data;
using AlriDor.Diagnostics;
using AlriDor.SerializableMail;
using AlriDor.Funkce;
using AlriDor.Exceptions;
using AlriDor.Extensions;
using AlriDor.Obecne;
using AlriDor.Dokument;
using AlriDor.Pozadavky;

using Microsoft.Practices.EnterpriseLibrary.Common.Utility;
using Microsoft.Identity.Client;

namespace AlriDor.Email
{
    /// <summary>
    /// AllProperties and AllMethods are false, so the members meant for the proxy are marked
    /// individually with PBProxyMethod below.
    /// </summary>
    [PBProxyClass(DbConnectionNeeded = true, AutoInstantiate = false, AllProperties = false, AllMethods = false, ShowErrors = false)]
    public class TMailMessage : IDisposable
    {
        #region Konstruktory a destruktory

        /// <summary>
        /// Loads the configuration with TMailClientConfig(true) and binds a new MailKitClient to
        /// it. It does not create _msg, so it relies on a chained constructor or the Message setter
        /// to supply one before Send.
        /// </summary>
        public TMailMessage()
        {
            try
            {
                // The flag is ORed into the process-wide ServicePointManager setting, so protocols
                // already enabled stay on. The change affects every later connection in the
                // process, not only this message.
                if (Zakaznik.IsCurrent("DORBENOR_GROUP"))
                {
                    ServicePointManager.SecurityProtocol |= SecurityProtocolType.Tls12; // .NET 4.8 v defaultu nezapne TLS1.2
                }

                _variantaEmailu = VariantaMailu.Nespecifikovano;
                _cfg = new TMailClientConfig(true);
                mailKitClient = new MailKitClient(_cfg);

                // A certificate that cannot be loaded does not fail construction: the error text
                // goes into an out variable that is never read, and PodpisovyCertifikat stays
                // null.
                NactiPodpisovyCertifikat(_cfg.SignCertificatePath, _cfg.SignCertificatePassword, out string chyba);
            }
            catch (Exception ex)
            {
                // Every failure is rethrown as a plain Exception whose text starts with the
                // original type name and message, with the original kept as InnerException.
                throw new Exception("Při inicializaci Emailové zprávy došlo k chybě " + ex.GetType().Name + ":" + ex.Message, ex);
            }
        }

        /// <summary>
        /// Constructor przyjmujący konfigurację z obiektu TMailClientConfigRaw
        /// </summary>
        /// <param name="cfgRaw"></param>
        public TMailMessage(TMailClientConfigRaw cfgRaw)
        {
            // Same steps as the parameterless constructor, except the configuration is built from
            // cfgRaw instead of being loaded.
            try
            {
                if (Zakaznik.IsCurrent("DORBENOR_GROUP"))
                {
                    ServicePointManager.SecurityProtocol |= SecurityProtocolType.Tls12; // .NET 4.8 v defaultu nezapne TLS1.2
                }

                _variantaEmailu = VariantaMailu.Nespecifikovano;
                _cfg = new TMailClientConfig(cfgRaw);
                mailKitClient = new MailKitClient(_cfg);

                string jsonError;
                NactiPodpisovyCertifikat(_cfg.SignCertificatePath, _cfg.SignCertificatePassword, out jsonError);
            }
            catch (Exception ex)
            {
                throw new Exception("Při inicializaci Emailové zprávy došlo k chybě " + ex.GetType().Name + ":" + ex.Message, ex);
            }
        }

        /// <summary>
        /// Chains to the cfgRaw constructor first, so _cfg and mailKitClient already exist when the
        /// body below reads _cfg.ImplicitFrom and _cfg.Encoding.
        /// </summary>
        [PBProxyMethod]
        public TMailMessage([PBProxyType(typeof(PBProxyObject))] TMailClientConfigRaw cfgRaw, string adr_from, string adr_to, string predmet, string telo, bool jeTeloHtml, int variantaMailu)
            : this(cfgRaw)
        {
            try
            {
                _msg = new MailMessage();

                // A null or empty sender falls back to the configured implicit sender.
                if (string.IsNullOrEmpty(adr_from))
                {
                    _msg.From = _cfg.ImplicitFrom;
                }
                else
                {
                    MailAddress from = null;
                    // The encoding is passed by its WebName and turned back into an Encoding by
                    // getEncoding inside set_adres. An invalid address throws NoticeException,
                    // which is then wrapped by the catch below.
                    set_adres(adr_from, _cfg.Encoding.WebName, ref from);
                    _msg.From = from;
                }

                MailAddressCollection adr_to_ = null;
                set_adres_collection(adr_to, _cfg.Encoding.WebName, ref adr_to_);
                // adr_to_ stays null when no entry produced an address, which happens for entries
                // with two or more commas; the message then has no To recipients.
                if (adr_to_ != null) adr_to_.ForEach(x => _msg.To.Add(x));

                _msg.Subject = predmet;
                _msg.Body = telo;
                _msg.BodyEncoding = _cfg.Encoding;
                _msg.SubjectEncoding = _cfg.Encoding;
                _msg.HeadersEncoding = _cfg.Encoding;
                _msg.IsBodyHtml = jeTeloHtml;

                // The integer is cast without a range check. Send later builds the parameter name
                // from the enum's ToString, so an undefined value produces a name ending in that
                // number.
                _variantaEmailu = (VariantaMailu)variantaMailu;
            }
            catch (Exception ex)
            {
                throw new Exception("Při inicializaci Emailové zprávy došlo k chybě " + ex.GetType().Name + ":" + ex.Message, ex);
            }
        }

        /// <summary>
        /// Recipients are parsed before _msg exists, so an invalid address aborts construction
        /// before any message is built. The body is marked HTML by default.
        /// </summary>
        public TMailMessage(string to, string subject, VariantaMailu variantaMailu)
            : this()
        {
            try
            {
                MailAddressCollection addrs = null;
                set_adres_collection(to, _cfg.Encoding.WebName, ref addrs);

                _msg = new MailMessage();
                _msg.From = _cfg.ImplicitFrom;

                if (addrs != null) addrs.ForEach(x => _msg.To.Add(x));

                _msg.Subject = subject;
                _msg.BodyEncoding = _cfg.Encoding;
                _msg.SubjectEncoding = _cfg.Encoding;
                _msg.HeadersEncoding = _cfg.Encoding;
                _msg.IsBodyHtml = true;
                _variantaEmailu = variantaMailu;
            }
            catch (Exception ex)
            {
                throw new Exception("Při inicializaci Emailové zprávy došlo k chybě " + ex.GetType().Name + ":" + ex.Message, ex);
            }
        }

        /// <summary>
        /// Only sets the body after the chained constructor has built the message with HTML on.
        /// </summary>
        public TMailMessage(string to, string subject, string body, VariantaMailu variantaMailu)
        : this(to, subject, variantaMailu)
        {
            _msg.Body = body;
        }

        /// <summary>
        /// The single recipient comes from the explicit conversion of TMailAddress to MailAddress;
        /// the sender is the configured implicit sender.
        /// </summary>
        public TMailMessage(TMailAddress to, string subject, string body, VariantaMailu variantaMailu)
            : this()
        {
            try
            {
                _msg = new MailMessage(_cfg.ImplicitFrom, (MailAddress)to);
                _msg.Subject = subject;
                _msg.Body = body;
                _msg.BodyEncoding = _cfg.Encoding;
                _msg.SubjectEncoding = _cfg.Encoding;
                _msg.HeadersEncoding = _cfg.Encoding;
                _msg.IsBodyHtml = true;
                _variantaEmailu = variantaMailu;
            }
            catch (Exception ex)
            {
                throw new Exception("Při inicializaci Emailové zprávy došlo k chybě " + ex.GetType().Name + ":" + ex.Message, ex);
            }
        }

        /// <summary>
        /// Like the previous constructor, but the sender is also given explicitly through the
        /// TMailAddress conversion.
        /// </summary>
        public TMailMessage(TMailAddress from, TMailAddress to, string subject, string body, VariantaMailu variantaMailu)
            : this()
        {
            try
            {
                _msg = new MailMessage((MailAddress)from, (MailAddress)to);
                _msg.Subject = subject;
                _msg.Body = body;
                _msg.BodyEncoding = _cfg.Encoding;
                _msg.SubjectEncoding = _cfg.Encoding;
                _msg.HeadersEncoding = _cfg.Encoding;
                _msg.IsBodyHtml = true;
                _variantaEmailu = variantaMailu;
            }
            catch (Exception ex)
            {
                throw new Exception("Při inicializaci Emailové zprávy došlo k chybě " + ex.GetType().Name + ":" + ex.Message, ex);
            }
        }

        #endregion Konstruktory a destruktory


        /// <summary>
        /// Created in every constructor chain and set to null by Dispose, so Send on a disposed
        /// instance cannot reach a client.
        /// </summary>
        private MailKitClient mailKitClient
        {
            get;
            set;
        }

        /// <summary>
        /// Static, so it is shared by all instances. Only when it is false does Send sign the body
        /// through _Sign before handing the message to MailKit.
        /// </summary>
        private static bool UseMaiKit
            = true;

        #region PROPERTIES

        private MailMessage _msg;
        private TMailClientConfig _cfg;
        /// <summary>
        /// Read by Send as the key written to the archive records.
        /// </summary>
        private int _idPoz;
        private VariantaMailu _variantaEmailu;

        [PBProxyMethod]
        public int IdPoz
        {
            get { return _idPoz; }
            set { _idPoz = value; }
        }

        [PBProxyMethod]
        public bool? PouzijAS { get; set; }

        /// <summary>
        /// Replacing the message through the setter also changes what Dispose disposes.
        /// </summary>
        public MailMessage Message { get { return _msg; } set { _msg = value; } }

        public string Podpis_cesta { get { return _cfg.SignCertificatePath; } }
        public string Podpis_heslo { get { return _cfg.SignCertificatePassword; } }

        /// <summary>
        /// Set only when NactiPodpisovyCertifikat succeeds; a later failed load leaves the previous
        /// certificate in place.
        /// </summary>
        public X509Certificate2 PodpisovyCertifikat { get; set; }

        /// <summary>
        /// Written to the archive with each send. One specific value also makes Send reset IdPoz to
        /// zero.
        /// </summary>
        [PBProxyMethod]
        public string Upres_zdroje { get; set; }

        #endregion PROPERTIES

        /// <summary>
        /// Odešle email zadanou variantou komponenty
        /// </summary>
        [PBProxyMethod]
        public void Send()
        {
            // The original IdPoz is captured before the possible reset, so the archive records
            // still receive the value set by the caller.
            int idpoz = IdPoz;
            if (Upres_zdroje == "w_slc_tisk.wf_exportpdf")
            {
                IdPoz = 0;
            }

            // CVVH 71923 - chceme zvýraznit, že emaily odcházejí z testovací DB
            string prefix_testdb = "";
            // The test-database prefix is added only when connected to a non-production database.
            // The StartsWith check keeps a repeated Send on the same message from doubling it.
            if (Globals.IsDbConected && !Globals.DbJeOstra)
            {
                prefix_testdb = "Testovací databáze: ";
                if (string.IsNullOrEmpty(Message.Subject))
                    Message.Subject = prefix_testdb;
                else if (!Message.Subject.StartsWith(prefix_testdb))
                    Message.Subject = prefix_testdb + Message.Subject;
            }

            // přegenerování textů, které byly nastaveny před serializací
            Message.Subject = ReadGlobalResource.ZmenaTextu(Message.Subject);
            // Text substitution runs after the test prefix, so the prefix passes through
            // ReadGlobalResource.ZmenaTextu together with the subject.
            Message.Body = ReadGlobalResource.ZmenaTextu(Message.Body);

            // doplnit prefix předmětu
            if (_variantaEmailu != VariantaMailu.Nespecifikovano && Globals.IsDbConected)
            {
                // The parameter name is "Email_" plus the enum name, for example "Email_Info" for
                // VariantaMailu.Info. With the value "P" and subject "Testovací databáze: X", the
                // result is "P: Testovací databáze: X", and the Contains check stops a second "P:
                // " on a repeated send.
                string pref = Parametry.ParametrCti("Email_" + _variantaEmailu.ToString());
                if (!string.IsNullOrEmpty(pref) && !Message.Subject.Contains(pref + ": "))
                {
                    Message.Subject = pref + ": " + Message.Subject;
                }
            }

            bool pouzitAS = false;
            // The application-server path is possible only when the parameter AS_Instalovan is "a"
            // in any letter case. In that case an explicitly set PouzijAS wins; otherwise the
            // configured UseAS decides.
            if (Globals.IsDbConected && Parametr_cti.Get("AS_Instalovan").ToLower() == "a")
            {
                if (PouzijAS.HasValue)
                    pouzitAS = PouzijAS.Value;
                else
                    pouzitAS = _cfg.UseAS;
            }

            if (pouzitAS)
            {
                // Because && binds tighter than ||, this reads as (subject and body both
                // non-empty) or (at least one alternate view). On this path an empty message is
                // skipped silently, while the direct path throws.
                if (!string.IsNullOrEmpty(Message.Subject) && !string.IsNullOrEmpty(Message.Body) || Message.AlternateViews.Count > 0)
                {
                    string chyba = "";
                    // Passing false stores the message for the application server. Any error text
                    // comes back through the ref argument and stops processing before the archive
                    // write.
                    Zpravy.Zpravy.Insert(this, ref chyba, false);
                    if (!string.IsNullOrEmpty(chyba))
                    {
                        throw new NoticeException("Při zapisování emailu pro aplikační server došlo k chybě: " + chyba);
                    }

                    DBArch.Insert("EmailSaved", idpoz.ToString(), _msg.From.ToString(), _msg.To.ToString(), _msg.Subject, Upres_zdroje);
                }
            }
            else
            {
                string ide = "";
                List<int> poleIdeCasPoz = new List<int>();
                // Outside the application server, a status record is inserted before sending. Its
                // ids are updated in the finally block with the outcome; on the application server
                // the list stays empty and no update runs.
                if (!Globals.IsAS())
                {
                    poleIdeCasPoz = Zpravy.Zpravy.Insert(this, ref ide, true);
                }

                string chyba = "";
                bool byl_odeslan = false;

                try
                {
                    if (!UseMaiKit && PodpisovyCertifikat != null)
                    {
                        _Sign();
                    }

                    if (!String.IsNullOrEmpty(Message.Subject) && !string.IsNullOrEmpty(Message.Body) || Message.AlternateViews.Count > 0)
                    {
                        string cfgJson = "";
                        string msgJson = "";
                        try
                        {
                            try
                            {
                                // Both serializations feed only the trace line written in the
                                // finally block below. The custom contract resolver controls which
                                // members appear in it.
                                cfgJson = JsonConvert.SerializeObject(_cfg, Formatting.Indented, new JsonSerializerSettings { ContractResolver = new TMailMessageContractResolver() });
                                msgJson = JsonConvert.SerializeObject(_msg, Formatting.Indented, new JsonSerializerSettings { ContractResolver = new TMailMessageContractResolver() });
                            }
                            catch (Exception ex)
                            {
                                // Puts placeholder text into whichever JSON string failed, so the
                                // trace line still shows which of the two objects could not be
                                // serialized.
                                msgJson = string.IsNullOrEmpty(msgJson) ? (string.IsNullOrEmpty(cfgJson) ? "{Chyba při serializaci objektu Smtp}" : "{Chyba při serializaci objektu MailMessage}") : msgJson;
                                cfgJson = string.IsNullOrEmpty(cfgJson) ? "{Chyba při serializaci objektu Smtp}" : cfgJson;
                                BraneVio.WriteLine("Chyba při serializaci zprávy:" + ex.HtmlEncode());
                                throw new NoticeException("Chyba při serializaci zprávy:", ex);
                            }
                            finally
                            {
                                BraneVio.WriteLine("TMailMessage.Send(): " + cfgJson + ".Send(MailMessage" + msgJson + ")");
                                // The message is wrapped in a MailKitMessage built from this
                                // instance, queued on the shared client and sent. byl_odeslan
                                // becomes true only if Send returns without throwing.
                                mailKitClient.AddMessage(new MailKitMessage(this));
                                mailKitClient.Send(true);
                                byl_odeslan = true;
                                BraneVio.WriteLine("TMailMessage Odesláno bez chyby.");
                            }
                        }
                        catch (ArgumentNullException ex)
                        {
                            BraneVio.WriteLine("Chyba ArgumentNullException při odeslání:" + ex.HtmlEncode());
                            throw new NoticeException("Při odesílání emailu došlo k chybě: ", ex);
                        }
                        catch (InvalidOperationException ex)
                        {
                            BraneVio.WriteLine("Chyba InvalidOperationException při odeslání:" + ex.HtmlEncode());
                            throw new NoticeException("Při odesílání emailu došlo k chybě: ", ex);
                        }
                        catch (SmtpFailedRecipientException ex)
                        {
                            BraneVio.WriteLine("Chyba SmtpFailedRecipientException při odeslání:" + ex.HtmlEncode());
                            throw new NoticeException("Při odesílání emailu došlo k chybě SMTP serveru SmtpFailedRecipient: ", ex);
                        }
                        catch (SmtpException ex)
                        {
                            BraneVio.WriteLine("Chyba SmtpException při odeslání:" + ex.HtmlEncode());
                            throw new NoticeException("Při odesílání emailu došlo k chybě SMTP serveru.", ex);
                        }
                        catch (MsalServiceException ex) when (ex.ErrorCode == "invalid_grant" && ex.Message.Contains("AADSTS53003"))
                        {
                            throw new NoticeException(
                                "Vaše organizace blokuje vydání tokenu pro tuto aplikaci (AADSTS53003) kvůli Conditional Access policy. " +
                                "Je nutný zásah administrátora v tenantovi (Entra → Sign-in logs dle Correlation ID / času). " +
                                "Toto není chyba konfigurace scopes v aplikaci.\n\n" + ex.Message, ex);
                        }
                        catch (Exception ex)
                        {
                            BraneVio.WriteLine("Chyba při odeslání:" + ex.HtmlEncode());
                            throw new NoticeException("Při odesílání emailu došlo k chybě", ex);
                        }

                        // The EmailSended archive record is skipped when the VypnoutArchivaci
                        // application setting is true.
                        if (Globals.IsDbConected && !AppConfiguration.GetAppSetting<bool>("VypnoutArchivaci"))
                        {
                            DBArch.Insert("EmailSended", idpoz.ToString(), _msg.From.ToString(), _msg.To.ToString(), _msg.Subject, Upres_zdroje);
                        }
                    }
                    else
                    {
                        // On the direct path a message with no subject or no body and no alternate
                        // view is an error rather than a silent skip.
                        string hlaska = "Chyba při odeslání: Zpráva je prázdná. Vyplňte předmět i tělo zprávy";
                        BraneVio.WriteLine(hlaska);
                        throw new NoticeException("Při odesílání emailu došlo k chybě: " + hlaska);
                    }
                }
                catch (Exception ex)
                {
                    // Builds the status text. The outer message is left out when it is a
                    // NoticeException wrapping another exception, because the wrapper text is
                    // generic. For NoticeException wrapping SmtpException("Timeout"), chyba ends
                    // as "SmtpException: Timeout".
                    Exception e = ex;
                    if (!(ex is NoticeException && ex.InnerException != null))
                    {
                        chyba += e.Message;
                    }

                    while (e.InnerException != null)
                    {
                        // Adds "; " only once chyba already holds text; when it is empty,
                        // appending chyba adds nothing.
                        chyba += chyba.Length > 0 ? "; " : chyba;
                        chyba += e.InnerException.GetType().Name + ": " + e.InnerException.Message;
                        e = e.InnerException;
                    }

                    throw ex;
                }
                finally
                {
                    // Runs on success and failure alike, recording the sent flag and the collected
                    // error text against the ids inserted before sending.
                    if (!Globals.IsAS()) Zpravy.Zpravy.UpdateOdeslano(poleIdeCasPoz, byl_odeslan, chyba);
                }
            }
        }

        /// <summary>
        /// If the body has neither a view nor text, CreateBody(false, …) is called first to produce
        /// one. A view then takes precedence over plain text.
        /// </summary>
        public void SetBody(TMailBody body)
        {

            if (body.AlternateView == null && String.IsNullOrEmpty(body.Text))
                body.CreateBody(false, Message.BodyEncoding);

            if (body.AlternateView != null)
                AddAlternateView(body.AlternateView);
            else
                Message.Body = body.Text;
        }


        /// <summary>
        /// Stores the path and password in the configuration even when loading fails. On failure
        /// jsonError carries the error and PodpisovyCertifikat keeps its previous value.
        /// </summary>
        public void NactiPodpisovyCertifikat(string p_path_cert, string p_pass_cert, out string jsonError)
        {
            jsonError = null;

            _cfg.SignCertificatePath = p_path_cert;
            _cfg.SignCertificatePassword = p_pass_cert;

            // The key is loaded into the machine store, marked exportable and persisted.
            if (HashAndCrypto.TryGetCertificate(
            p_path_cert,
            out var cert,
            out jsonError,
            p_pass_cert,
            X509KeyStorageFlags.MachineKeySet |
            X509KeyStorageFlags.Exportable |
            X509KeyStorageFlags.PersistKeySet))
            {
                PodpisovyCertifikat = cert;
            }
        }

        [PBProxyMethod]
        public void AddAttachment(string as_file)
        {
            // The Attachment constructor opens the file at the given path, so a missing file
            // throws here rather than at send time.
            _msg.Attachments.Add(new System.Net.Mail.Attachment(as_file));
        }

        public void AddAttachment(byte[] file, string nazev, string pripona)
        {
            // The stream is not disposed here. It belongs to the attachment and is released when
            // Dispose disposes _msg. Example: "faktura" and "pdf" give the name "faktura.pdf".
            var memoryStream = new MemoryStream(file);
            System.Net.Mail.Attachment attachment = new System.Net.Mail.Attachment(memoryStream, nazev + "." + pripona);

            _msg.Attachments.Add(attachment);
        }

        public void AddAlternateView(AlternateView aItem)
        {
            _msg.AlternateViews.Add(aItem);
        }

        //VAROVÁNÍ: tato metoda přijímá jako přílohy pole stringů s přílohami v Base64
        public static bool SendMessage(string smtp, int port, string user, string pass, bool ssl, string adr_from, string adr_to, string predmet, string telo, byte[] serializedBody, string kodovani, string[] prilohy_Base64,
                string[] nazvy_priloh, string cesta_certifikatu, string heslo_certifikatu, int variantaMailu, out string error)
        {
            // Start of an overload chain taking Base64 attachments. Each step forwards with one
            // more default: null domain, HTML body, pouzijAS null, useDefaultCredentials false,
            // empty sslProtocols with sslOption 1 when ssl is on and 0 otherwise, then OAuth
            // method 0 with null credentials.
            return SendMessage(smtp, port, user, pass, null, ssl, adr_from, adr_to, predmet, telo, serializedBody, kodovani, prilohy_Base64, nazvy_priloh, cesta_certifikatu, heslo_certifikatu, variantaMailu, out error);
        }

        public static bool SendMessage(string smtp, int port, string user, string pass, string domena, bool ssl, string adr_from, string adr_to, string predmet, string telo, byte[] serializedBody, string kodovani, string[] prilohy_Base64,
                string[] nazvy_priloh, string cesta_certifikatu, string heslo_certifikatu, int variantaMailu, out string error)
        {
            return SendMessage(smtp, port, user, pass, domena, ssl, adr_from, adr_to, predmet, telo, serializedBody, true, kodovani, prilohy_Base64, nazvy_priloh, cesta_certifikatu, heslo_certifikatu, variantaMailu, out error);
        }

        public static bool SendMessage(string smtp, int port, string user, string pass, string domena, bool ssl, string adr_from, string adr_to, string predmet, string telo, byte[] serializedBody,  bool isBodyHtml, string kodovani, string[] prilohy_Base64,
                string[] nazvy_priloh, string cesta_certifikatu, string heslo_certifikatu, int variantaMailu, out string error)
        {
            return SendMessage(smtp, port, user, pass, domena, ssl, adr_from, adr_to, predmet, telo, serializedBody, isBodyHtml, kodovani, prilohy_Base64, nazvy_priloh, cesta_certifikatu, heslo_certifikatu, (bool?)null, variantaMailu, out error);
        }

        public static bool SendMessage(string smtp, int port, string user, string pass, string domena, bool ssl, string adr_from, string adr_to, string predmet, string telo, byte[] serializedBody,  bool isBodyHtml, string kodovani, string[] prilohy_Base64,
                string[] nazvy_priloh, string cesta_certifikatu, string heslo_certifikatu, bool? pouzijAS, int variantaMailu, out string error)
        {

            return SendMessage(smtp, port, user, pass, domena, ssl, adr_from, adr_to, predmet, telo, serializedBody, isBodyHtml, kodovani, prilohy_Base64, nazvy_priloh, cesta_certifikatu, heslo_certifikatu, pouzijAS, false, variantaMailu, out error);
        }

        public static bool SendMessage(string smtp, int port, string user, string pass, string domena, bool ssl, string adr_from, string adr_to, string predmet, string telo, byte[] serializedBody, bool isBodyHtml, string kodovani, string[] prilohy_Base64,
                string[] nazvy_priloh, string cesta_certifikatu, string heslo_certifikatu, bool? pouzijAS, bool useDefaultCredentials, int variantaMailu, out string error)
        {

            return SendMessage(smtp, port, user, pass, domena, ssl, adr_from, adr_to, predmet, telo, serializedBody, isBodyHtml, kodovani, prilohy_Base64, nazvy_priloh, cesta_certifikatu, heslo_certifikatu, pouzijAS, useDefaultCredentials, variantaMailu, "", ssl ? 1 : 0, out error);
        }

        public static bool SendMessage(string smtp, int port, string user, string pass, string domena, bool ssl, string adr_from, string adr_to, string predmet, string telo, byte[] serializedBody, bool isBodyHtml, string kodovani, string[] prilohy_Base64,
       string[] nazvy_priloh, string cesta_certifikatu, string heslo_certifikatu, bool? pouzijAS, bool useDefaultCredentials, int variantaMailu, string sslProtocols, int sslOption, out string error)
        {
            return SendMessage(smtp, port, user, pass, domena, ssl, adr_from, adr_to, predmet, telo, serializedBody, isBodyHtml, kodovani, prilohy_Base64, nazvy_priloh, cesta_certifikatu, heslo_certifikatu,
       pouzijAS, useDefaultCredentials, variantaMailu, sslProtocols, sslOption, 0, null, null, null, null, out error);
        }

        public static bool SendMessage(string smtp, int port, string user, string pass, string domena, bool ssl, string adr_from, string adr_to, string predmet, string telo, byte[] serializedBody, bool isBodyHtml, string kodovani, string[] prilohy_Base64,
       string[] nazvy_priloh, string cesta_certifikatu, string heslo_certifikatu, bool? pouzijAS, bool useDefaultCredentials, int variantaMailu, string sslProtocols, int sslOption, int oauthMethod, string clientId, string clientSecret, string tenantId, string scopes, out string error)
        {
            // A null or empty array leaves prilohy null. A string that is not valid Base64 throws
            // FormatException here, outside the try of the final overload, so it is not turned
            // into an error result.
            byte[][] prilohy = null;
            if (prilohy_Base64 != null && prilohy_Base64.Count() > 0)
            {
                prilohy = new byte[prilohy_Base64.Length][];
                for (int i = 0; prilohy_Base64.Length > i; i++)
                {
                    prilohy[i] = Convert.FromBase64String(prilohy_Base64[i]);
                }
            }

            return SendMessage(smtp, port, user, pass, domena, ssl, adr_from, adr_to, predmet, telo, serializedBody, isBodyHtml, kodovani, prilohy, nazvy_priloh, cesta_certifikatu, heslo_certifikatu, pouzijAS, useDefaultCredentials, variantaMailu, sslProtocols, sslOption, oauthMethod, clientId, clientSecret, tenantId, scopes, out error);
        }

        public static bool SendMessage(string smtp, int port, string user, string pass, string domena, bool ssl, string adr_from, string adr_to, string predmet, string telo, byte[] serializedBody, bool isBodyHtml, string kodovani, string[] prilohy_Base64,
                 string[] nazvy_priloh, string cesta_certifikatu, string heslo_certifikatu, bool? pouzijAS, bool useDefaultCredentials, int variantaMailu, string sslProtocols, int sslOption, int oauthMethod, string clientId, string clientSecret, string tenantId, string scopes, string hesloPDF, out string error)
        {
            byte[][] prilohy = null;
            if (prilohy_Base64 != null && prilohy_Base64.Count() > 0)
            {
                prilohy = new byte[prilohy_Base64.Length][];
                for (int i = 0; prilohy_Base64.Length > i; i++)
                {
                    prilohy[i] = Convert.FromBase64String(prilohy_Base64[i]);
                    // When hesloPDF is set, every non-empty attachment goes through
                    // PDF.SetPassword, which may change its name through the ref argument.
                    // nazvy_priloh must then have at least as many entries as there are
                    // attachments.
                    if (!string.IsNullOrEmpty(hesloPDF) && prilohy[i].Length != 0)
                    {
                        prilohy[i] = AlriDor.Dokument.PDF.SetPassword(prilohy[i], hesloPDF, ref nazvy_priloh[i]);
                    }
                }
            }

            return SendMessage(smtp, port, user, pass, domena, ssl, adr_from, adr_to, predmet, telo, serializedBody, isBodyHtml, kodovani, prilohy, nazvy_priloh, cesta_certifikatu, heslo_certifikatu, pouzijAS, useDefaultCredentials, variantaMailu, sslProtocols, sslOption, oauthMethod, clientId, clientSecret, tenantId, scopes, out error);
        }

        public static bool SendMessage(string smtp, int port, string user, string pass, string domena, bool ssl, string adr_from, string adr_to, string predmet, string telo, byte[] serializedBody, bool isBodyHtml, string kodovani, string[] prilohy_Base64,
                string[] nazvy_priloh, string cesta_certifikatu, string heslo_certifikatu, bool? pouzijAS, bool useDefaultCredentials, string variantaMailu, out string error)
        {
            // Only the three listed names are recognised, matched case-sensitively; any other
            // string, including null, maps to Nespecifikovano.
            VariantaMailu variantaVariantaMailu = VariantaMailu.Nespecifikovano;
            switch (variantaMailu)
            {
                case "Info": variantaVariantaMailu = VariantaMailu.Info; break;
                case "InfoOzmeneStavu": variantaVariantaMailu = VariantaMailu.InfoOzmeneStavu; break;
                case "VyzvaAdresatovi": variantaVariantaMailu = VariantaMailu.VyzvaAdresatovi; break;
                default: variantaVariantaMailu = VariantaMailu.Nespecifikovano; break;
            }

            return SendMessage(smtp, port, user, pass, domena, ssl, adr_from, adr_to, predmet, telo, serializedBody, isBodyHtml, kodovani, prilohy_Base64, nazvy_priloh, cesta_certifikatu, heslo_certifikatu, pouzijAS, useDefaultCredentials, (int)variantaVariantaMailu, out error);

        }


        public static bool SendMessage(string smtp, int port, string user, string pass, bool ssl, string adr_from, string adr_to, string predmet, string telo, byte[] serializedBody, string kodovani, byte[][] prilohy,
                string[] nazvy_priloh, string cesta_certifikatu, string heslo_certifikatu, int variantaMailu, out string error)
        {
            // Start of the byte-array chain. It uses the same defaults as the Base64 chain and
            // ends in the overload that builds a TMailClientConfigRaw.
            return SendMessage(smtp, port, user, pass, null, ssl, adr_from, adr_to, predmet, telo, serializedBody, kodovani, prilohy, nazvy_priloh, cesta_certifikatu, heslo_certifikatu, variantaMailu, out error);

        }

        public static bool SendMessage(string smtp, int port, string user, string pass, string domena, bool ssl, string adr_from, string adr_to, string predmet, string telo, byte[] serializedBody, string kodovani, byte[][] prilohy,
                string[] nazvy_priloh, string cesta_certifikatu, string heslo_certifikatu, int variantaMailu, out string error)
        {
            return SendMessage(smtp, port, user, pass, domena, ssl, adr_from, adr_to, predmet, telo, serializedBody, true, kodovani, prilohy, nazvy_priloh, cesta_certifikatu, heslo_certifikatu, variantaMailu, out error);
        }

        public static bool SendMessage(string smtp, int port, string user, string pass, string domena, bool ssl, string adr_from, string adr_to, string predmet, string telo, byte[] serializedBody, bool jeTeloHtml, string kodovani, byte[][] prilohy,
                string[] nazvy_priloh, string cesta_certifikatu, string heslo_certifikatu, int variantaMailu, out string error)
        {
            return SendMessage(smtp, port, user, pass, domena, ssl, adr_from, adr_to, predmet, telo, serializedBody, jeTeloHtml, kodovani, prilohy, nazvy_priloh, cesta_certifikatu, heslo_certifikatu, (bool?)null, variantaMailu, out error);
        }

        public static bool SendMessage(string smtp, int port, string user, string pass, string domena, bool ssl, string adr_from, string adr_to, string predmet, string telo, byte[] serializedBody, bool jeTeloHtml, string kodovani, byte[][] prilohy,
                string[] nazvy_priloh, string cesta_certifikatu, string heslo_certifikatu, bool? pouzijAS, int variantaMailu, out string error)
        {
            return SendMessage(smtp, port, user, pass, domena, ssl, adr_from, adr_to, predmet, telo, serializedBody, jeTeloHtml, kodovani, prilohy, nazvy_priloh, cesta_certifikatu, heslo_certifikatu, pouzijAS, false, variantaMailu, out error);
        }

        public static bool SendMessage(string smtp, int port, string user, string pass, string domena, bool ssl, string adr_from, string adr_to, string predmet, string telo, byte[] serializedBody, bool jeTeloHtml, string kodovani, byte[][] prilohy,
                string[] nazvy_priloh, string cesta_certifikatu, string heslo_certifikatu, bool? pouzijAS, bool useDefaultCredentials, int variantaMailu, out string error)
        {
            return SendMessage(smtp, port, user, pass, domena, ssl, adr_from, adr_to, predmet, telo, serializedBody, jeTeloHtml, kodovani, prilohy, nazvy_priloh, cesta_certifikatu, heslo_certifikatu, pouzijAS, useDefaultCredentials, variantaMailu, "", ssl ? 1 : 0, out error);
        }

        public static bool SendMessage(string smtp, int port, string user, string pass, string domena, bool ssl, string adr_from, string adr_to, string predmet, string telo, byte[] serializedBody, bool jeTeloHtml, string kodovani, byte[][] prilohy,
       string[] nazvy_priloh, string cesta_certifikatu, string heslo_certifikatu, bool? pouzijAS, bool useDefaultCredentials, int variantaMailu, string sslProtocols, int sslOption, out string error)
        {
            return SendMessage(smtp, port, user, pass, domena, ssl, adr_from, adr_to, predmet, telo, serializedBody, jeTeloHtml, kodovani, prilohy, nazvy_priloh, cesta_certifikatu, heslo_certifikatu,
                            pouzijAS, useDefaultCredentials, variantaMailu, sslProtocols, sslOption, 0, null, null, null, null, out error);
        }

        public static bool SendMessage(string smtp, int port, string user, string pass, string domena, bool ssl, string adr_from, string adr_to, string predmet, string telo, byte[] serializedBody, bool jeTeloHtml, string kodovani, byte[][] prilohy,
               string[] nazvy_priloh, string cesta_certifikatu, string heslo_certifikatu, bool? pouzijAS, bool useDefaultCredentials, int variantaMailu, string sslProtocols, int sslOption, int oauthMethod, string clientId, string clientSecret, string tenantId, string scopes, out string error)
        {
            // UseAS is true only for an explicit true, so null behaves as false. Because the final
            // overload copies cfg.UseAS into PouzijAS, Send then treats it as an explicit false.
            TMailClientConfigRaw cfg = new TMailClientConfigRaw
            {
                UseAS = pouzijAS == true,
                Host = smtp,
                Port = port,
                User = user,
                Domain = domena,
                Password = pass,
                UseDefaultCredentials = useDefaultCredentials,
                Encoding = kodovani,
                UseSsl = ssl,
                SslProtocols = sslProtocols,
                SslOptions = sslOption,
                OAuthMethod = oauthMethod,
                OAuthClientId = clientId,
                OAuthClientSecret = clientSecret,
                OAuthTenantId = tenantId,
                OAuthScopes = scopes,
                SignCertificatePath=cesta_certifikatu,
                SignCertificatePassword=heslo_certifikatu
            };

            // A non-numeric or missing SMTP_Timeout parameter falls back to 120000.
            if (int.TryParse(Parametr_cti.Get("SMTP_Timeout"), out var val))
            {
                cfg.Timeout = val;
            }
            else
            {
                cfg.Timeout = 120000;
            }


            return SendMessage(cfg, adr_from, adr_to, predmet, telo, serializedBody, jeTeloHtml, prilohy, nazvy_priloh, variantaMailu, out error);
        }

        public static bool SendMessage(TMailClientConfigRaw cfg, string adr_from, string adr_to, string predmet, string telo, byte[] serializedBody, bool jeTeloHtml, byte[][] prilohy,
                                string[] nazvy_priloh, int variantaMailu, out string error)
        {
            // Logs attachment sizes only. For two attachments of 10 and 0 bytes, the loop gives
            // "byte[10], byte[0], ", the Substring drops the trailing space, and the result is "{
            // byte[10], byte[0], }". A null attachment is logged as byte[0].
            string _priloh = "";
            if (prilohy != null)
            {
                foreach (byte[] pril in prilohy)
                {
                    _priloh = pril == null ? _priloh + "byte[0], " : _priloh + "byte[" + pril.Length.ToString() + "], ";
                }
                _priloh = "{ " + (_priloh.Length > 0 ? _priloh.Substring(0, _priloh.Length - 1) : "") + " }";
            }
            else
                _priloh = "null";

            // In cloud mode the connection details are logged as "Cloud". Passwords and the client
            // secret are always replaced by "...", and the body is cut to its first ten
            // characters.
            bool isCloud = TMailClientConfig.UseCloud;

            string json = "SendMessage(smtp=" + (isCloud ? "Cloud" : SqlPrikaz.ValueToString(cfg.Host))
                        + ", port=" + (isCloud ? "Cloud" : SqlPrikaz.ValueToString(cfg.Port))
                        + ", user=" + (isCloud ? "Cloud" : SqlPrikaz.ValueToString(cfg.User))
                        + ", pass=" + (isCloud ? "Cloud" : (!string.IsNullOrEmpty(cfg.Password) ? SqlPrikaz.ValueToString("...") : "''"))
                        + ", domena=" + (isCloud ? "Cloud" : SqlPrikaz.ValueToString(cfg.Domain))
                        + ", ssl=" + (isCloud ? "Cloud" : cfg.UseSsl.ToString())
                        + ", adr_from=" + SqlPrikaz.ValueToString(adr_from)
                        + ", adr_to=" + SqlPrikaz.ValueToString(adr_to)
                        + ", predmet=" + SqlPrikaz.ValueToString(predmet)
                        + ", telo=" + SqlPrikaz.ValueToString(telo?.Left(10))
                        + ", jeTeloHtml=" + jeTeloHtml.ToString()
                        + ", kodovani=" + SqlPrikaz.ValueToString(cfg.Encoding)
                        + ", prilohy=" + _priloh
                        + ", nazvy_priloh=" + JsonConvert.SerializeObject(nazvy_priloh)
                        + (string.IsNullOrEmpty(cfg.SignCertificatePath) ? "" : ", cesta_certifikatu=" + SqlPrikaz.ValueToString(cfg.SignCertificatePath))
                        + (string.IsNullOrEmpty(cfg.SignCertificatePassword) ? "" : ", heslo_certifikatu=" + SqlPrikaz.ValueToString("..."))
                        + ", pouzijAS=" + cfg.UseAS.ToString()
                        + ", useDefaultCredentials=" + (isCloud ? "Cloud" : cfg.UseDefaultCredentials.ToString())
                        + ", variantaMailu=" + variantaMailu
                        + ", sslProtocols=" + (!isCloud ? cfg.SslProtocols?.ToString() ?? "null" : "Cloud")
                        + ", sslOption=" + (!isCloud ? cfg.SslOptions.ToString() : "Cloud")
                        + ", oauthMethod=" + (!isCloud ? cfg.OAuthMethod.ToString() : "Cloud")
                        + (string.IsNullOrEmpty(cfg.OAuthClientId) ? "" : ", clientId=" + (isCloud ? "Cloud" : SqlPrikaz.ValueToString(cfg.OAuthClientId)))
                        + (string.IsNullOrEmpty(cfg.OAuthClientSecret) ? "" : (", clientSecret=" + (isCloud ? "Cloud" : SqlPrikaz.ValueToString("..."))))
                        + (string.IsNullOrEmpty(cfg.OAuthTenantId) ? "" : ", tenantId=" + (isCloud ? "Cloud" : SqlPrikaz.ValueToString(cfg.OAuthTenantId)))
                        + (cfg.OAuthScopes == null ? "" : ", scopes=" + (isCloud ? "Cloud" : cfg.OAuthScopes)) + "))";
            BraneVio.WriteLine(json);

            bool out_uspech = false;
            error = null;
            try
            {
                // The using block disposes the message, the client queue and the attachment
                // streams whether sending succeeds or throws.
                using (TMailMessage msg = new TMailMessage(cfg, adr_from, adr_to, predmet, telo, jeTeloHtml, variantaMailu))
                {
                    // Only the alternate views of the deserialized message are copied; its other
                    // content is ignored.
                    if (serializedBody != null && serializedBody.Length != 0)
                        ((SerializeableMailMessage)serializedBody.ToObject()).GetMailMessage().AlternateViews.ForEach(xx => msg.AddAlternateView(xx));

                    if (prilohy != null)
                    {
                        for (int i = 0; prilohy.Length > i; i++)
                        {
                            MemoryStream stream = new MemoryStream(prilohy[i]);
                            // Attachments without a matching name get an empty name. A null
                            // nazvy_priloh with attachments present throws, and the catch below
                            // turns that into an error result.
                            string nazev = i < nazvy_priloh.Length ? nazvy_priloh[i] : "";
                            stream.Position = 0;
                            msg.Message.Attachments.Add(new System.Net.Mail.Attachment(stream, nazev));
                        }
                    }

                    // Loads the certificate again from cfg. Unlike the constructor, this keeps the
                    // error text so it can be reported after sending.
                    msg.NactiPodpisovyCertifikat(cfg.SignCertificatePath, cfg.SignCertificatePassword, out string jsonError);
                    msg.PouzijAS = cfg.UseAS;
                    msg.Send();
                    // The send succeeded but unsigned: the method still returns true, and error
                    // holds a JSON list of the certificate errors plus a notice. Callers must
                    // check error even on success.
                    if (!string.IsNullOrEmpty(jsonError))
                    {
                        // k odeslání došlo, ale nepodepsaný mail
                        var errorList = jsonError.ExceptionListFromJson();
                        Exception nex = new NoticeException("Email byl odeslán nepodepsaný a při odesílání nedošlo k chybě.");
                        errorList.AddRange(nex.ToList());
                        error = errorList.ToJson();

                    }
                    out_uspech = true;
                }
            }
            catch (Exception ex)
            {
                out_uspech = false;

                // Any failure returns false with a JSON error that combines all exception messages
                // and the masked call description logged above.
                Exception ex2 = new Exception("Při volání funkce odesílající zprávu prostřenictvím SMTP došlo k chybě: " + string.Join(", ", ex.GetMessages()) + " Detailní výpis volání a chyby: " + json, ex);
                error = ex2.ToJson();
            }
            return out_uspech;
        }

        /// <summary>
        /// Null or empty input gives Encoding.Default. The listed names match in any case, for
        /// example "utf-8" gives UTF8. A numeric string such as "1252" is used as a code page, and
        /// any other name goes to Encoding.GetEncoding, which throws if the name is unknown.
        /// </summary>
        public static Encoding getEncoding(string Kodovani)
        {
            Encoding encoding = Encoding.Default;
            if (!string.IsNullOrEmpty(Kodovani))
            {
                string k = Kodovani.ToUpper();
                if (k == "ASCII" || k == "US-ASCII")
                    encoding = Encoding.ASCII;
                else if (k == "UNICODE" || k == "UTF-16")
                    encoding = Encoding.Unicode;
                else if (k == "UTF8" || k == "UTF-8")
                    encoding = Encoding.UTF8;
                else if (k == "1250" || k == "WINDOWS-1250")
                    encoding = Encoding.GetEncoding(1250);
                else
                {
                    int cislo;
                    if (int.TryParse(Kodovani, out cislo))
                        encoding = Encoding.GetEncoding(cislo);
                    else
                        encoding = Encoding.GetEncoding(Kodovani);
                }
            }
            return encoding;
        }

        #region Private functions

        /// <summary>
        /// Wraps the body in minimal MIME headers, encodes it with the body encoding and signs it
        /// with PodpisovyCertifikat. The signed bytes are attached as a PKCS#7 alternate view. Body
        /// is cleared first, so the signed view carries the content.
        /// </summary>
        void _Sign()
        {
            string Mime = "Content-Type: text/plain;charset=\"" + _msg.BodyEncoding.EncodingName + "\"\n" +
                        "Content-Transfer-Encoding: quoted-printable\n\n" +
                        _msg.Body;
            _msg.Body = null;

            byte[] Data = _msg.BodyEncoding.GetBytes(Mime);

            byte[] vysledek = null;
            HashAndCrypto.Podepis(Data, PodpisovyCertifikat, ref vysledek);

            AlternateView avCal = new AlternateView(new MemoryStream(vysledek), "application/pkcs7-mime; smime-type=signed-data;name=smime.p7m");

            _msg.AlternateViews.Add(avCal);
        }

        #endregion Private functions

        /// <summary>
        /// Only the first comma part is validated and used as the address; it is trimmed and
        /// stripped in place through the ref. One part gives a plain address and two parts add a
        /// display name in the given encoding. Three or more parts leave adresa unchanged without
        /// an error.
        /// </summary>
        private static void set_adres(string Email, string Kodovani, ref MailAddress adresa)
        {
            Encoding encoding = getEncoding(Kodovani);
            string[] array = Email.Split(new char[] { ',' });
            if (array.Length > 0)
            {
                if (ValidateEmail(ref array[0], true, out string neplatne))
                {
                    if (array.Length == 1)
                    {
                        adresa = new MailAddress(array[0]);
                    }
                    else if (array.Length == 2)
                    {
                        adresa = new MailAddress(array[0], array[1], encoding);
                    }
                }
                else
                {
                    // nemám adresu k dispozici
                    string em = ReadGlobalResource.ZmenaTextu("[%Zadaný řetězec '{0}' neobsahuje platnou emailovou adresu%].", new object[] { Email });
                    if (!string.IsNullOrEmpty(neplatne))
                    {
                        em += ReadGlobalResource.ZmenaTextu(" [%Neplatné znaky%]: {0}", new object[] { neplatne });
                    }
                    // The notice names the whole input string and, when found, the characters that
                    // made it invalid.
                    throw new NoticeException(em);
                }
            }
        }

        private static void set_adres_collection(string Email, string Kodovani, ref MailAddressCollection adresy)
        {
            // The collection is created lazily, so it stays null when no entry yields an address.
            // An existing collection passed in is appended to rather than replaced.
            string[] array = Email.Split(new char[] { '|' });
            foreach (string text in array)
            {
                MailAddress mailAddress = null;
                set_adres(text, Kodovani, ref mailAddress);
                if (mailAddress != null)
                {
                    adresy = (adresy ?? new MailAddressCollection());
                    adresy.Add(mailAddress);
                }
            }
        }

        /// <summary>
        /// Clears the client's queued messages and drops the client. Disposing _msg also releases
        /// attachment streams, and the configuration and certificate references are dropped without
        /// disposing the certificate.
        /// </summary>
        public void Dispose()
        {
            if (this == null)
                return;
            if (mailKitClient != null)
            {
                if (mailKitClient.Messages != null)
                {
                    mailKitClient.Messages.Clear();
                }
                if (mailKitClient.MimeMessages != null)
                {
                    mailKitClient.MimeMessages.Clear();
                }
            }
            mailKitClient = null;

            if (_msg != null)
            {
                _msg.Dispose();
                _msg = null;
            }
            if (_cfg != null)
            {
                _cfg = null;
            }
            PodpisovyCertifikat = null;
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Optionally trims the address, then removes Unicode \p{C} characters (control, format and
        /// similar). The caller's string is changed through ref, and the whole cleaned string must
        /// equal the regex match.
        /// </summary>
        public static bool ValidateEmail(ref string email, bool trim, out string neplatne)
        {
            neplatne = null;
            if (trim)
                email = email.Trim();

            email = System.Text.RegularExpressions.Regex.Replace(email, @"\p{C}+", String.Empty);
            // Local part of letters, digits, '_', '-' and '.'; the domain is either a bracketed
            // first three IPv4 octets or dotted labels, and it ends with two or more letters or
            // one to three digits.
            System.Text.RegularExpressions.Regex re = new System.Text.RegularExpressions.Regex(@"([a-zA-Z0-9_\-\.]+)@((\[[0-9]{1,3}\.[0-9]{1,3}\.[0-9]{1,3}\.)|(([a-zA-Z0-9\-]+\.)+))([a-zA-Z]{2,}|[0-9]{1,3})");
            if (re.IsMatch(email))
            {
                string valicek = re.Match(email).Value;
                if (email.Equals(valicek))
                    return true;
            }

            string[] neplatne_ = System.Text.RegularExpressions.Regex.Replace(email, @"[a-zA-Z0-9_\-\.@]", ".").Split(new char[] { '.' }, StringSplitOptions.RemoveEmptyEntries);
            if (neplatne_.Length > 0)
            {
                neplatne = "'" + string.Join("', '", neplatne_.ToList().Distinct()) + "'";
            }

            return false;
        }

        /// <summary>
        /// Builds an unspecified-variant message with an empty body through the TMailAddress
        /// constructor chain.
        /// </summary>
        public TMailMessage(TMailAddress to, string subject)
            : this(to, subject, string.Empty, VariantaMailu.Nespecifikovano)
        {
        }
    }
}
