/*
 * Runs the generic notifications whose codes are 1000 or higher. StartNew builds a TemplateTimers
 * pair per code, and when a code's CoreTimer fires, CoreTimer_Elapsed renders that code's
 * templates and then sends its pending messages. Rendering goes through a RazorToClass obtained
 * from Objects.BeginSwitchDomain: _VytvoreniSablon handles the old template system and
 * N099_Sablona the new one, and ZpracujSablonu stores each resulting body as a blob plus one
 * zpr_notif row and one zpravy row per recipient. ProcessZpravyGenericka then selects the unsent
 * zpravy rows for that code and date, sends them over SMTP and records each outcome. Template
 * settings live in instance fields that _GetNastaveniSablony fills and _VytvoreniSablon reads;
 * _oldTemplateSystem, set on every run, also controls how ProcessZpravyGenericka formats bodies.
 */
using RazorTo;
using System;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics;
using System.IO;
using System.Text;
using System.Timers;
using AlriDor.AS.ASClasses;
using AlriDor.AS.Svc;
using AlriDor.Data;
using AlriDor.Email;
using AlriDor.Funkce;
using AlriDor.Zpravy;
using EVztahyAdresatu = AlriDor.AS.ASClasses.NotificationsRecipients.EVztahyAdresatu;

namespace ASServer
{
    /// <summary>
    /// Implements INotifImplementedToAS, but Prepare and Proccess only throw NotSupportedException.
    /// All work starts from Start, which arms one timer pair per notification code, and continues
    /// in the timer callbacks.
    /// </summary>
    public class Notif099_Genericka : AlriDor.Zpravy.INotifImplementedToAS
    {
        #region Nested Types

        /// <summary>
        /// Holds two System.Timers.Timer objects for one notification code. PrepareTimer bridges
        /// long waits in one-day steps and only reschedules. CoreTimer triggers the actual
        /// rendering and sending run. The Elapsed handlers are attached in StartNew, and the
        /// intervals are set by SetTimer.
        /// </summary>
        public class TemplateTimers
        {
            #region Private Members

            private short _kod;

            #endregion

            #region Constructors

            /// <summary>
            /// Both timers are created stopped. The 60 s interval set here is replaced by SetTimer
            /// before either timer is started, so it never decides when a run happens.
            /// </summary>
            public TemplateTimers(short aKod)
            {
                _kod = aKod;
                PrepareTimer = new Timer();
                PrepareTimer.Interval = 1000 * 60; //60s = 1min
                PrepareTimer.Stop();
                CoreTimer = new Timer();
                CoreTimer.Interval = 1000 * 60; //60s = 1min
                CoreTimer.Stop();
            }

            #endregion

            #region Public Properties

            /// <summary>
            /// Started by SetTimer only when the wait is longer than two days. Its handler just
            /// recomputes the wait and calls SetTimer again.
            /// </summary>
            public Timer PrepareTimer { get; set; }

            /// <summary>
            /// Its Elapsed handler runs CoreTimer_Elapsed, which renders templates and sends
            /// messages for Kod.
            /// </summary>
            public Timer CoreTimer { get; set; }

            /// <summary>
            /// The cis_notifikaci.kod this pair serves. It is read-only after construction, and
            /// every handler and audit call for the pair uses it.
            /// </summary>
            public short Kod
            {
                get
                {
                    return _kod;
                }
            }
            #endregion
        }

        /// <summary>
        /// Chosen in _GetNastaveniSablony from prijemci_vztah. A value of 0 gives Sestava: one
        /// rendered body for the fixed recipients in zpr_sab_emaily. Any other value gives Detail:
        /// bodies keyed per person number, each sent to that person's address.
        /// </summary>
        private enum TypSablony
        {
            Sestava,
            Detail
        }

        #endregion

        #region Attributes

        /// <summary>
        /// Keyed by kod. It is filled only by MakeGenericsTimers, which replaces the whole
        /// dictionary on each call.
        /// </summary>
        private Dictionary<short, Timer> _timers_generics = new Dictionary<short, Timer>();
        private Dictionary<decimal, string> dictOfTemplates = new Dictionary<decimal, string>();

        /// <summary>
        /// Starts as true. _GetNastaveniSablony recomputes it from the SQL blob, and
        /// CoreTimer_Elapsed overwrites it on every run from ASTemplate.IsNewVersionTemplate.
        /// Because it is instance-wide, ProcessZpravyGenericka sees the value left by the most
        /// recent run of any code.
        /// </summary>
        private bool _oldTemplateSystem = true;
        /// <summary>
        /// _sablona, _sqlCommand and _varData hold the decoded blob texts of the last template
        /// loaded by _GetNastaveniSablony. _sablona is replaced by the body part once
        /// _SetSablonaHlavicka splits off a header.
        /// </summary>
        private string _sablona = string.Empty;
        private string _sqlCommand = string.Empty;
        private string _varData = string.Empty;
        /// <summary>
        /// Stays -1 unless zpr_sab_oscisla holds an os_cislo of -100 or below for the template. In
        /// that case it is set to -os_cislo - 100; for example, -104 gives 4.
        /// </summary>
        private short _modelIndexOsCis = -1;
        /// <summary>
        /// Header part split off a Detail template by _SetSablonaHlavicka. When it is not empty,
        /// _VytvoreniSablon prepends it, wrapped in its own html document, to each per-person body.
        /// </summary>
        private string _hlavicka = string.Empty;
        /// <summary>
        /// Set from zpr_sablony.id. _GetPrijemciEmail uses it to look up the fixed recipients in
        /// zpr_sab_emaily.
        /// </summary>
        private int _sablonaId;
        private short _notifId;
        private int _idPodniku;
        private string _name;
        private bool _formouEmailu;
        private bool _seskupovat;
        private int _prijemciVztah;
        private TypSablony _typSablony;
        /// <summary>
        /// A direct cast of prijemci_vztah. It tells RazorToClass how rendered rows relate to
        /// recipients.
        /// </summary>
        private EVztahyAdresatu _vztahyAdresatu;
        /// <summary>
        /// Rebuilt from cis_notifikaci by MakeTimers on every StartNew.
        /// </summary>
        private List<TemplateTimers> _timers;
        /// <summary>
        /// One day in milliseconds (86,400,000). SetTimer uses twice this value as the limit above
        /// which it waits in one-day steps.
        /// </summary>
        private double _interval_OneDay = 86400000; //24h v ms

        #endregion

        #region Public Properties

        public Timer prepareTimer { get; set; }

        public Timer coreTimer { get; set; }

        #endregion

        #region Nastavení šablon

        /// <summary>
        /// Loads the first zpr_sablony row for the code into the instance fields, then derives the
        /// model index and splits off the header. If no row exists, the fields keep their earlier
        /// values. A blob field is only overwritten when its blob id is positive.
        /// </summary>
        private void _GetNastaveniSablony(short aTemplateCode)
        {
            //Celé nastavení šablony
            string sqlCmdSablona = string.Format("SELECT id, id_notif, id_podniku, sablona, sql_data, var_data, popis, formou_emailu, prijemci_vztah FROM zpr_sablony WHERE id_notif = {0}", aTemplateCode);

            // Only the first row is read here. PrepareMessagesGenerikumNew, by contrast, loops
            // over every row for the code.
            using (IDataReader drNotif = AlriDor.Data.SqlPrikaz.ExecuteReader(sqlCmdSablona))
            {
                if (drNotif.Read())
                {
                    // The id is read as Int16 and widened into the int field. A missing value
                    // gives -1.
                    _sablonaId = AlriDor.Data.GetNullOrData.GetInt16(drNotif, "id", -1);
                    _notifId = aTemplateCode;
                    _idPodniku = AlriDor.Data.GetNullOrData.GetInt16(drNotif, "id_podniku", -1);

                    int idSablona = AlriDor.Data.GetNullOrData.GetInt32(drNotif, "sablona", -1);
                    int idSqlData = AlriDor.Data.GetNullOrData.GetInt32(drNotif, "sql_data", -1);
                    int idVarData = AlriDor.Data.GetNullOrData.GetInt32(drNotif, "var_data", -1);

                    _name = AlriDor.Data.GetNullOrData.GetString(drNotif, "popis");

                    // formou_emailu is compared as text, and "0" is assumed when the column is
                    // null. "1" maps to formouEmailu, and "2" or "3" map to seskupovat.
                    string sFormouEmailu = AlriDor.Data.GetNullOrData.GetString(drNotif, "formou_emailu", "0");
                    var formouEmailu = sFormouEmailu == "1";
                    var seskupovat = sFormouEmailu == "2" || sFormouEmailu == "3";

                    _prijemciVztah = AlriDor.Data.GetNullOrData.GetInt16(drNotif, "prijemci_vztah", -1);

                    //Blob

                    if (idSablona > 0)
                    {
                        // The id stored in the column is a blob id. ExecuteScalarBlobString loads
                        // that blob as a string.
                        _sablona = AlriDor.Data.SqlPrikaz.ExecuteScalarBlobString(idSablona);
                    }

                    if (idSqlData > 0)
                    {
                        _sqlCommand = AlriDor.Data.SqlPrikaz.ExecuteScalarBlobString(idSqlData);
                    }

                    if (idVarData > 0)
                    {
                        _varData = AlriDor.Data.SqlPrikaz.ExecuteScalarBlobString(idVarData);
                    }

                    //Co je znak starého systémů šablon?

                    if (!string.IsNullOrWhiteSpace(_sqlCommand))
                    {
                        // The presence of the <KSAS> marker in the SQL blob marks the new template
                        // system. An empty or whitespace-only SQL blob leaves the current value,
                        // which is true by default.
                        _oldTemplateSystem = !_sqlCommand.Contains("<KSAS>");
                    }

                    //Informace pro generické sestavování šablon
                    //Typ šablony
                    if (_prijemciVztah == 0)
                    {
                        //Na sestavu

                        _typSablony = TypSablony.Sestava;
                    }
                    else
                    {
                        //Na jeden záznam

                        _typSablony = TypSablony.Detail;
                    }

                    //Vztah
                    _vztahyAdresatu = (EVztahyAdresatu)_prijemciVztah;

                }
            }

            // Only os_cislo values of -100 or below are selected. Such rows carry a model index
            // rather than a person number.
            string sqlCmdModelMesic = string.Format("SELECT os_cislo FROM zpr_sab_oscisla WHERE id_sablony = {0} AND os_cislo <= -100", _sablonaId);

            // decimal.MinusOne is the fallback when the query yields no value, so -1 means "no
            // model index".
            decimal result = SqlPrikaz.ExecuteScalarDecimal(sqlCmdModelMesic, decimal.MinusOne);

            if (result != -1)
            {
                // Worked example: a stored -107 becomes 107 - 100 = 7. Convert.ToInt16 throws
                // OverflowException if the result falls outside the short range.
                result = -result - 100;
                _modelIndexOsCis = Convert.ToInt16(result);
            }

            //Set hlavicka a telo

            _SetSablonaHlavicka(_sablona, _typSablony, out _sablona, out _hlavicka);

        }

        private void _SetSablonaHlavicka(string aSablonaZdroj, TypSablony aTypsablony, out string aSablona, out string aHlavicka)
        {
            aSablona = aSablonaZdroj;

            aHlavicka = string.Empty;
            if (aTypsablony == TypSablony.Detail)
            {
                int indexKsCis = aSablonaZdroj.IndexOf("@{");

                if (indexKsCis == -1)
                {
                    indexKsCis = aSablonaZdroj.IndexOf("@foreach");
                }

                // The check needs a position greater than 0. A marker at index 0 or no marker at
                // all leaves the whole text as the template and the header empty.
                if (indexKsCis > 0)
                {
                    aHlavicka = aSablonaZdroj.Substring(0, indexKsCis);
                    aSablona = aSablonaZdroj.Substring(indexKsCis);
                }
            }
        }

        /// <summary>
        /// Returns every e_mail value stored for _sablonaId, in reader order, without removing
        /// duplicates. The list is empty when no rows exist.
        /// </summary>
        private List<string> _GetPrijemciEmail()
        {
            List<string> emaily = new List<string>();

            using (System.Data.IDataReader dr = SqlPrikaz.ExecuteReader(string.Format("SELECT e_mail FROM zpr_sab_emaily WHERE id_sablony = {0}", _sablonaId)))
            {
                while (dr.Read())
                {
                    string email = GetNullOrData.GetString(dr, "e_mail");

                    emaily.Add(email);
                }
            }

            return emaily;

        }

        #endregion

        #region Nastavení šablon a generování

        /// <summary>
        /// Old-template run for one code: loads the settings into the fields, obtains a
        /// RazorToClass, renders, and queues the results through ZpracujSablonu. Detail templates
        /// produce one message per key of the rendered dictionary. Sestava templates produce one
        /// message for all fixed recipients. EndSwitchDomain is called at the end of the normal
        /// path.
        /// </summary>
        private void _VytvoreniSablon(short aKod)
        {
            #region Init/Reset

            // Stays false unless a render call succeeds. A false value means nothing is queued for
            // this run.
            bool vlozitZpravuDoDatabaze = false;
            string telo = string.Empty;

            #endregion

            #region nastaveni

            _GetNastaveniSablony(aKod);

            #endregion

            #region Vytvoření šablon

            Objects objects = new Objects();

            // BeginSwitchDomain returns the AppDomain that must later be passed to
            // EndSwitchDomain, and it may hand back a RazorToClass through the out parameter.
            AppDomain appDomain = objects.BeginSwitchDomain(out RazorToClass razorToClassOut);

            // With no instance from the switched domain, one is created locally. An existing
            // instance only gets the current connection string, provider and encoding.
            if (razorToClassOut == null)
            {
                razorToClassOut = new RazorToClass(AsWinService.g_connection_string, AsWinService.g_provider_name, Objects.sendEncoding);
            }
            else
            {
                razorToClassOut.connectString = AsWinService.g_connection_string;
                razorToClassOut.providerName = AsWinService.g_provider_name;
                razorToClassOut.encoding = Objects.sendEncoding;
            }

            if (_typSablony == TypSablony.Detail)
            {
                string tmp = String.Empty;

                Dictionary<decimal, List<string>> tmpDict = new Dictionary<decimal, List<string>>();

                Dictionary<decimal, decimal> tmpDictRoleZastupce = new Dictionary<decimal, decimal>();

                // The Detail branch renders only under the old system. Under the new system,
                // vlozitZpravuDoDatabaze stays false and this branch queues nothing.
                if (_oldTemplateSystem)
                {
                    vlozitZpravuDoDatabaze = razorToClassOut.GetHtmlWithDataDetail(ref tmp,
                                                                                   _sablona,
                                                                                   _sqlCommand,
                                                                                   _varData,
                                                                                   _modelIndexOsCis,
                                                                                   ref tmpDict,
                                                                                   _oldTemplateSystem,
                                                                                   _vztahyAdresatu);

                }

                if (vlozitZpravuDoDatabaze)
                {
                    // Each key is passed to GetEmailDoPrace as an os_cislo. The key's rendered
                    // strings become a single message to that address, even when the lookup
                    // returns null.
                    foreach (KeyValuePair<decimal, List<string>> keyValuePair in tmpDict)
                    {
                        decimal osCis = keyValuePair.Key;
                        string adresa = GetEmailDoPrace(osCis);

                        StringBuilder result = new StringBuilder();

                        if (!String.IsNullOrEmpty(_hlavicka))
                        {
                            // The header is wrapped in a complete html document with a UTF-8 meta
                            // tag and placed before the concatenated body strings.
                            string htmlCont = "<html><head><meta charset=\"UTF-8\"></head><body>" + _hlavicka + "</body></html>";
                            result.Append(htmlCont);
                        }

                        foreach (var s in keyValuePair.Value)
                        {
                            // CRLF pairs are removed from every fragment before the fragments are
                            // joined.
                            string sT = s.Replace("\r\n", "");
                            result = result.Append(sT);
                        }

                        // Goes through the 12-argument ZpracujSablonu overload, with an empty
                        // tSablona and a delivery window of 00:00:00 to 23:59:59.
                        ZpracujSablonu(result.ToString(), "", _notifId, _name, DateTime.Now, 0, 0, 0, 23, 59, 59, new List<string>() { adresa });
                    }
                }
            }

            if (_typSablony == TypSablony.Sestava)
            {
                //Bez seskupování
                if (_oldTemplateSystem)
                {
                    // In the Sestava branch, the whole template renders to one HTML string in
                    // telo, but only under the old system.
                    vlozitZpravuDoDatabaze = razorToClassOut.GetHtmlWithData(ref telo, _sablona, _sqlCommand, _varData);
                }

                if (vlozitZpravuDoDatabaze)
                {
                    //Najdu e-maily
                    List<string> prijemci = _GetPrijemciEmail();

                    // CRLF pairs are stripped from the rendered body, as in the Detail branch,
                    // before it is queued for the zpr_sab_emaily recipients.
                    telo = telo.Replace("\r\n", "");

                    ZpracujSablonu(telo, "", _notifId, _name, DateTime.Now, 0, 0, 0, 23, 59, 59, prijemci);
                }
            }

            // Releases the domain switched at the start of this method.
            objects.EndSwitchDomain(appDomain);

            #endregion
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Entry point of the interface. It simply runs StartNew.
        /// </summary>
        public void Start()
        {
            StartNew();
        }

        /// <summary>
        /// Does nothing unless ASFunkce.MaUvolnene(99) is true. Otherwise it deletes leftover
        /// RazorEngine temp folders, builds a fresh TemplateTimers pair for every code of 1000 or
        /// above, and arms each code whose priority is positive and whose interval comes out above
        /// zero. Codes without extended properties get no timer.
        /// </summary>
        public void StartNew()
        {
            if (ASFunkce.MaUvolnene(99))
            {
                //Úklid po minulých kolech
                CleanRazor();

                MakeTimers();

                foreach (TemplateTimers timers in _timers)
                {
                    short code = timers.Kod;

                    // A priority of 0 or less leaves the code's timers unarmed, with no audit
                    // entry.
                    if (Objects.GetPrioritaNotifikaceSKodem(code) > 0)
                    {
                        ASAudit.Write(code, "");

                        ASAudit.Write(code, "Verze aplikačního serveru: " + ASInfo.Version + ".");

                        ASAudit.Write(code, "Nastavení časovače.");

                        double? interval;

                        Objects.NotifikaceInfo nInfo = Objects.GetNotifikaceSKodem(code);

                        if (nInfo.ExtendedProperties)
                        {
                            // A null first-run time means a one-off run after 1 ms.
                            // CoreTimer_Elapsed does not reschedule when PrvniSpusteni is null, so
                            // the code then stays idle until the next StartNew.
                            if (nInfo.PrvniSpusteni == null)
                            {
                                //Okamžitá akce - velmi ojedinělá situace - možná jen při vývoji
                                interval = 1; //1ms

                                ASAudit.Write(code, "Jednorázové spuštění.");
                            }
                            else
                            {
                                string sAud;

                                sAud = "";
                                sAud = sAud + "Parametry časovače. První spuštění: " + (nInfo.PrvniSpusteni != null ? nInfo.PrvniSpusteni.Value.ToString("d.M.yyyy HH:mm:ss") : "NULL");
                                sAud = sAud + ", Typ periody: " + nInfo.JednotkaIntevalu;
                                sAud = sAud + ", Perioda: " + nInfo.PocetJednotek.ToString() + ".";

                                ASAudit.Write(code, sAud);

                                //Výpočet intervalu

                                interval = ASTimer.GetNextInterval(nInfo.Kod, nInfo.PrvniSpusteni, nInfo.JednotkaIntevalu, nInfo.PocetJednotek, nInfo.Priorita);

                                double conversionFactor = 1000; //v ms

                                // Converts seconds to milliseconds: 90 s becomes 90,000 ms. A null
                                // interval stays null through the lifted multiplication and fails
                                // the > 0 check below.
                                interval = interval * conversionFactor;
                            }

                            if (interval > 0)
                            {
                                // The lambdas capture this TemplateTimers instance, so the shared
                                // handler methods know which code fired. Handlers are attached
                                // only to timers that are actually armed.
                                timers.PrepareTimer.Elapsed += new ElapsedEventHandler((senderOther, eOther) => PrepareTimer_Elapsed(senderOther, eOther, timers));
                                timers.CoreTimer.Elapsed += new ElapsedEventHandler((senderOther, eOther) => CoreTimer_Elapsed(senderOther, eOther, timers));

                                // SetTimer decides whether PrepareTimer or CoreTimer receives the
                                // interval.
                                SetTimer(timers, (double)interval);

                                ASAudit.Write(code, "Spuštění časovače.");
                            }
                        }
                        else
                        {
                            new AsServerException(string.Format("Nepodařilo se úspěšně načíst časový interval pro kod = {0}.", code));
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Sends all pending zpravy rows for the code. For each one it loads the body blob, copies
        /// the attachments into arrays, adds a subject prefix on a test database, sends through
        /// TMailMessage.SendMessage and records the result with ASZpravy.Verificate. Rows with a
        /// blank address are recorded with an error text and not sent. The method returns true on
        /// every path.
        /// </summary>
        public bool ProcessZpravyGenericka(short aKod, string aEmailOdesilatele)
        {
            #region Init/Reset

            Objects.Init();

            #endregion

            #region Main

            string emailSender = aEmailOdesilatele;

            // Selects ids of unsent, active messages whose zpr_notif typ equals aKod and whose
            // date windows contain today.
            List<int> ids = GetGenerickeZpravyIds(aKod, DateTime.Now, true);

            bool rdrDidFinish = true;

            List<Zprava> zpravy = Notif.GetZpravy(ids);

            ASAudit.Write(aKod, string.Format("Notifikace k odeslání. Počet: {0}.", zpravy.Count));

            foreach (Zprava zprava in zpravy)
            {
                // The single-attachment argument of SendMessage always receives null here. Real
                // attachments go through the two arrays below.
                byte[] priloha = null;

                if (zprava.Telo_id != null)
                {
                    zprava.Telo_text = SqlPrikaz.ExecuteScalarBlobString((int)zprava.Telo_id);
                }

                //Připojení příloh ke zprávám

                byte[][] attachments = new byte[(int)zprava.Pocet_priloh][];
                // Both arrays are sized from Pocet_priloh. Prilohy must therefore hold at least
                // that many entries, or the indexer below fails.
                string[] attachmentsNames = new string[(int)zprava.Pocet_priloh];

                for (int k = 0; k < zprava.Pocet_priloh; k++)
                {
                    byte[] attachment = zprava.Prilohy[k].Obsah;
                    string name = zprava.Prilohy[k].Nazev;

                    attachments[k] = attachment;
                    attachmentsNames[k] = name;
                }

                string predmetPrefix = "";

                // When Globals.DbJeOstra is false, every subject is prefixed with a marker text so
                // mail from a non-production database can be told apart.
                if (!AlriDor.Globals.DbJeOstra)
                {
                    predmetPrefix = "Testovací databáze: ";
                }

                ASAudit.Write(aKod, string.Format("Odesílání zprávy. zprava.id={0}, e-mail={1}", zprava.Id, zprava.Adresa ?? ""));

                if (!string.IsNullOrWhiteSpace(zprava.Adresa))
                {
                    string teloEmailu = zprava.Telo_text;

                    // Under the old system, the stored body is text and is converted to HTML. A
                    // new-system body is sent as stored.
                    if (_oldTemplateSystem)
                    {
                        teloEmailu = Objects.TransformTextEmailToHtmlEmail(zprava.Telo_text);
                    }

                    if (string.IsNullOrEmpty(emailSender))
                    {
                        emailSender = Objects.sendFromAdr + "," + Objects.sendFromName;
                    }
                    else if (!emailSender.Contains(","))
                    {
                        emailSender = emailSender + "," + emailSender;
                    }

                    // Passes the SMTP settings, SSL and OAuth options from Objects with three as
                    // the retry-like count argument. The error text comes back in chyba.
                    TMailMessage.SendMessage(Objects.sendHost, (int)Objects.smtpPort, Objects.sendUser, Objects.sendPassword, "", Objects.sendSSL,
                        emailSender, zprava.Adresa, predmetPrefix + zprava.Predmet, teloEmailu, priloha, true, Objects.sendEncoding.WebName,
                        attachments, attachmentsNames, null, null, false, false, 3,
                        Objects.SslProtocols, Objects.SslOption, Objects.OauthMethod, Objects.ClientId, Objects.ClientSecret, Objects.TenantId, Objects.Scopes,
                        out string chyba);

                    // Verificate receives the message and the error text from SendMessage, so that
                    // the outcome of the send is recorded.
                    ASZpravy.Verificate(aKod, zprava, chyba);
                }
                else
                {
                    ASZpravy.Verificate(aKod, zprava, "Není uvedený příjemce.");
                }
            }

            #endregion

            return rdrDidFinish;
        }

        /// <summary>
        /// Deletes every directory matching RazorEngine_* under the system temp path. A directory
        /// that cannot be deleted produces an AsServerException created with Information level, and
        /// the loop moves on to the next one. A failure while listing produces one created with
        /// Warning level. Nothing is rethrown, so callers are never stopped by this step.
        /// </summary>
        public static void CleanRazor()
        {
            try
            {
                DirectoryInfo tempDir = new DirectoryInfo(Path.GetTempPath());

                foreach (DirectoryInfo razorDir in tempDir.GetDirectories("RazorEngine_*"))
                {
                    try
                    {
                        Directory.Delete(razorDir.FullName, true);
                    }
                    catch (Exception ex)
                    {
                        new AsServerException(ex, EventLogEntryType.Information);
                    }
                }
            }
            catch (Exception ex)
            {
                new AsServerException(ex, EventLogEntryType.Warning);
            }
        }

        /// <summary>
        /// Part of the interface contract only. Calling it always throws.
        /// </summary>
        public void Prepare()
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Part of the interface contract only. Calling it always throws.
        /// </summary>
        public bool? Proccess()
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Builds one SQL text by concatenating what nN036.X returns for each entry of the
        /// dictionary, then removes one trailing "UNION ". For example, "A UNION B UNION " becomes
        /// "A UNION B". An empty dictionary yields "". With onlyFewRecords, at most the first two
        /// entries are used.
        /// </summary>
        public static string GetN036ToSQL(bool onlyFewRecords = false)
        {
            // The static setPocetDnuPredem runs before the instance is created and queried.
            N036_KonciPlatnostLekarskeProhlidky.setPocetDnuPredem();

            N036_KonciPlatnostLekarskeProhlidky nN036 = new N036_KonciPlatnostLekarskeProhlidky();

            Dictionary<decimal, DataTable> dictOsCislaDatTab = nN036.PlanLekarskychProhlidekProPrimePodrizene(onlyFewRecords);

            string ret = "";
            int i = 0;

            foreach (var d in dictOsCislaDatTab)
            {
                i++;
                // i is incremented before the check, so the loop breaks on the third entry and
                // exactly two entries are used.
                if (onlyFewRecords && i > 2)
                    break;

                ret += nN036.X(d.Key, d.Value);
            }

            if (ret.EndsWith("UNION "))
                ret = ret.Substring(0, ret.Length - "UNION ".Length);

            return ret;
        }

        #endregion

        #region Timers

        /// <summary>
        /// Waits longer than two days (over 172,800,000 ms) arm PrepareTimer for exactly one day;
        /// shorter waits arm CoreTimer with the exact interval. For example, a 5-day wait passes
        /// through PrepareTimer three times: the remaining time goes to 4, then 3, then 2 days, and
        /// the last 2 days go to CoreTimer. This keeps the value far below the Int32.MaxValue
        /// millisecond limit of Timer.Interval. Errors are rethrown wrapped in AsServerException.
        /// </summary>
        private void SetTimer(TemplateTimers aTimers, double aInterval)
        {
            double interval = aInterval;

            try
            {
                //Ochrana proti přetečení intervalu časovače

                if (interval > _interval_OneDay * 2)
                {
                    aTimers.PrepareTimer.Interval = _interval_OneDay;
                    aTimers.PrepareTimer.Start();
                }
                else
                {
                    aTimers.CoreTimer.Interval = interval;
                    aTimers.CoreTimer.Start();
                }
            }
            catch (Exception ex)
            {
                throw new AsServerException(ex);
            }
        }

        /// <summary>
        /// Runs after a one-day hop. Both timers are stopped first, because System.Timers.Timer
        /// repeats by default. The remaining wait is then recomputed from the schedule and passed
        /// to SetTimer. If the notification info is gone or the interval is not positive, the pair
        /// stays stopped.
        /// </summary>
        private void PrepareTimer_Elapsed(object sender, ElapsedEventArgs e, TemplateTimers timers)
        {
            timers.PrepareTimer.Stop();

            timers.CoreTimer.Stop();

            Objects.NotifikaceInfo nInfo = Objects.GetNotifikaceSKodem(timers.Kod);

            if (nInfo != null)
            {
                double conversionFactor = 1000; //v ms

                double? interval = ASTimer.GetNextInterval(nInfo.Kod, nInfo.PrvniSpusteni, nInfo.JednotkaIntevalu, nInfo.PocetJednotek, nInfo.Priorita) * conversionFactor;

                if (interval > 0)
                {
                    SetTimer(timers, (double)interval);
                }
            }
        }

        /// <summary>
        /// Performs one run for the code. It stops both timers, loads the template, picks the old
        /// or new rendering path, sends the pending messages, and finally reschedules.
        /// </summary>
        private void CoreTimer_Elapsed(object sender, ElapsedEventArgs e, TemplateTimers timers)
        {
            timers.PrepareTimer.Stop();

            timers.CoreTimer.Stop();

            short code = timers.Kod;

            Template template = null;

            try
            {
                // Template is assigned before Load, so a failing Load can still record its error
                // through SaveErr in the catch block.
                template = new Template();
                template.Load(code);

                //Nová verze šablony - bez syntaxe KSAS
                _oldTemplateSystem = !ASTemplate.IsNewVersionTemplate(template.Data);

                string emailOdesilatele = null;

                if (_oldTemplateSystem)
                {
                    _VytvoreniSablon(code);
                }
                else
                {
                    N099_Sablona n099Sablona = new N099_Sablona(code);
                    n099Sablona.VytvoreniSablony();
                    // Only the new path supplies a sender address. The old path leaves null, which
                    // makes ProcessZpravyGenericka use the configured sender.
                    emailOdesilatele = n099Sablona.DataInfo.EmailOdesilatele;
                }

                // Runs after rendering, so the rows inserted moments ago by ZpracujSablonu are
                // picked up, together with any earlier unsent rows whose windows still cover
                // today.
                ProcessZpravyGenericka(code, emailOdesilatele);

                ASAudit.Write(code, "Zpracování notifikací dokončeno.");
            }
            catch (Exception exc)
            {
                // Records the error on the template when it was created. The exception is not
                // rethrown, so the rescheduling below still runs.
                template?.SaveErr(exc.Message);

                new ASException(code, exc);
            }

            Objects.NotifikaceInfo nInfo = Objects.GetNotifikaceSKodem(code);

            // Reschedules only codes with a first-run time and extended properties. A one-off code
            // (null PrvniSpusteni) stops after this run.
            if (nInfo.PrvniSpusteni != null && nInfo.ExtendedProperties)
            {
                double conversionFactor = 1000; //v ms

                double? interval = ASTimer.GetNextInterval(nInfo.Kod, nInfo.PrvniSpusteni, nInfo.JednotkaIntevalu, nInfo.PocetJednotek, nInfo.Priorita) * conversionFactor;

                if (interval > 0)
                {
                    SetTimer(timers, (double)interval);
                }
            }
        }

        /// <summary>
        /// Maps each code of 1000 or above to a new, unconfigured Timer and skips the -1 read for a
        /// null kod. Dictionary.Add throws ArgumentException if a code appears twice.
        /// </summary>
        private void MakeGenericsTimers()
        {
            _timers_generics = new Dictionary<short, Timer>();

            string sqlcmd = "select kod from cis_notifikaci where kod >= 1000 ";

            using (IDataReader dr = SqlPrikaz.ExecuteReader(sqlcmd))
            {
                while (dr.Read())
                {
                    var kod = GetNullOrData.GetInt16(dr, "kod", -1);

                    if (kod != -1)
                    {
                        _timers_generics.Add(kod, new Timer());
                    }
                }
            }
        }

        /// <summary>
        /// Replaces _timers with one TemplateTimers per code of 1000 or above. Unlike
        /// MakeGenericsTimers it does not filter -1, so a null kod still yields a pair with Kod -1.
        /// </summary>
        private void MakeTimers()
        {
            _timers = new List<TemplateTimers>();

            //SQL - Only notifications with kod>=1000
            string sqlCmd = "SELECT kod FROM cis_notifikaci WHERE kod >= 1000 ";

            using (IDataReader dr = SqlPrikaz.ExecuteReader(sqlCmd))
            {
                while (dr.Read())
                {
                    TemplateTimers timers = new TemplateTimers(GetNullOrData.GetInt16(dr, "kod", -1));
                    _timers.Add(timers);
                }
            }
        }

        #endregion

        #region Zprávy

        /// <summary>
        /// Returns the ids of zpravy rows that have no sent, undelivered or delivered mark, are not
        /// cancelled, have a non-zero stav, and whose own date window and whose zpr_notif window
        /// (with typ equal to the code) both contain the given day. On an exception it returns
        /// whatever ids were collected so far, possibly none.
        /// </summary>
        private static List<int> GetGenerickeZpravyIds(short kod, DateTime? dateNotifikace, bool onlyActive)
        {
            List<int> ids = new List<int>();

            try
            {
                //Podle stylu starých notifikací vyberu odesílané notifikace

                string datumString;

                // A null date falls back to the current time. Both are formatted with
                // F_DateTime.DateTimeToString10 and compared as text in the query.
                if (dateNotifikace != null)
                    datumString = F_DateTime.DateTimeToString10((DateTime)dateNotifikace);
                else
                    datumString = F_DateTime.DateTimeToString10(DateTime.Now);

                string sqlcmd = string.Format("SELECT id FROM zpravy WHERE notif_id IN (select id from zpr_notif where typ = {0} AND datum_od <= '{1}' AND '{2}' <= datum_do) AND (datum_od <= '{3}' AND '{4}' <= datum_do) AND (odeslano IS NULL AND nedoruceno IS NULL AND doruceno IS NULL) AND (stav <> 0 AND storno = 0)",
  kod, datumString, datumString, datumString, datumString);

                using (IDataReader dr = SqlPrikaz.ExecuteReader(sqlcmd))
                {
                    while (dr.Read())
                    {
                        ids.Add((int)GetNullOrData.GetInt32(dr, "id"));
                    }
                }

                return ids;
            }
            catch (Exception ex)
            {
                new AsServerException(ex);
                return ids;
            }
        }

        private void PrepareMessagesGenerikum(short kod)
        {
            PrepareMessagesGenerikumNew(kod);
        }

        /// <summary>
        /// Renders every zpr_sablony row for the code and queues the results through
        /// ZpracujSablonu. Person-specific bodies are sent one by one or concatenated, depending on
        /// formou_emailu. Without such bodies, the whole template is rendered once for the fixed
        /// recipients plus those derived from the listed person numbers.
        /// </summary>
        private void PrepareMessagesGenerikumNew(short kod)
        {
            #region Init

            Objects.NotifikaceInfo ki = Objects.GetNotifikaceSKodem(kod);

            // Specifikum1 is parsed but not used further in this method. Specifikum2 to
            // Specifikum7 give the daily window start and end, defaulting to 00:00:00 and 23:59:59
            // when a value does not parse. For example, "8" and "30" for the start hour and minute
            // give 08:30:00.
            if (!int.TryParse(ki.Specifikum1.Trim(), out int specifikum1))
            {
                specifikum1 = 0;
            }

            if (!int.TryParse(ki.Specifikum2.Trim(), out int odHod))
            {
                odHod = 0;
            }

            if (!int.TryParse(ki.Specifikum3.Trim(), out int odMin))
            {
                odMin = 0;
            }

            if (!int.TryParse(ki.Specifikum4.Trim(), out int odSec))
            {
                odSec = 0;
            }

            if (!int.TryParse(ki.Specifikum5.Trim(), out int doHod))
            {
                doHod = 23;
            }

            if (!int.TryParse(ki.Specifikum6.Trim(), out int doMin))
            {
                doMin = 59;
            }

            if (!int.TryParse(ki.Specifikum7.Trim(), out int doSec))
            {
                doSec = 59;
            }

            DateTime now = DateTime.Now;

            #endregion

            #region Načtení šablon k odeslání

            // Unlike _GetNastaveniSablony, this loop handles every template row for the code, and
            // all state used for one row is held in locals.
            using (IDataReader drNotif = SqlPrikaz.ExecuteReader("SELECT id, id_notif, id_podniku, sablona, sql_data, var_data, popis, formou_emailu, prijemci_vztah FROM zpr_sablony WHERE id_notif=" + kod.ToString()))
            {
                // Možnost vytvořit více šablon pro jednu notifikaci

                while (drNotif.Read())
                {
                    bool result = false;
                    string telo = null;
                    string tmp = null;

                    //Celé nastavení šablony

                    short idSablony = GetNullOrData.GetInt16(drNotif, "id", -1);
                    short tIdNotif = kod;
                    short tIdPodniku = GetNullOrData.GetInt16(drNotif, "id_podniku", -1);
                    int idKsSablona = GetNullOrData.GetInt32(drNotif, "sablona", -1);
                    int idKsSqlData = GetNullOrData.GetInt32(drNotif, "sql_data", -1);
                    int idKsVarData = GetNullOrData.GetInt32(drNotif, "var_data", -1);
                    string tPopis = GetNullOrData.GetString(drNotif, "popis");
                    string sFormouEmailu = GetNullOrData.GetString(drNotif, "formou_emailu", "0");
                    var formouEmailu = sFormouEmailu == "1";
                    // "2" or "3" makes seskupovat true. Each person's bodies are then concatenated
                    // into one message instead of being queued separately.
                    var seskupovat = sFormouEmailu == "2" || sFormouEmailu == "3";

                    int prijemciVztah = GetNullOrData.GetInt16(drNotif, "prijemci_vztah", -1);

                    //Blob

                    string tSablona = "";
                    string tSqlData = "";
                    string tVarData = "";

                    if (idKsSablona > 0)
                    {
                        tSablona = SqlPrikaz.ExecuteScalarBlobString(idKsSablona);
                    }

                    if (idKsSqlData > 0)
                    {
                        tSqlData = SqlPrikaz.ExecuteScalarBlobString(idKsSqlData);
                    }

                    if (idKsVarData > 0)
                    {
                        tVarData = SqlPrikaz.ExecuteScalarBlobString(idKsVarData);
                    }

                    //Co je znak starého systémů šablon?
                    bool tOldTemplateSystem = false;

                    // The default here is false, so a template without SQL counts as the new
                    // system. This differs from the field default of true.
                    if (!string.IsNullOrWhiteSpace(tSqlData))
                    {
                        tOldTemplateSystem = !tSqlData.Contains("<KSAS>");
                    }

                    // Maps each recipient os_cislo to the list of rendered body strings meant for
                    // that person.
                    Dictionary<decimal, List<string>> dictOfEmailBodies = new Dictionary<decimal, List<string>>();

                    //Vztah
                    if (!Enum.TryParse(prijemciVztah.ToString(), out EVztahyAdresatu vztahyAdresatu))
                    {
                        vztahyAdresatu = default(EVztahyAdresatu);
                    }

                    //Kdo je příjemce
                    List<string> prijemci = _GetPrijemciEmail();

                    #region List of emails

                    // sezOc collects ordinary person numbers listed for the template. dictOsCRows
                    // maps each recipient os_cislo to the row keys whose bodies belong to that
                    // person.
                    List<decimal> sezOc = new List<decimal>();

                    string sqlCmdR_OsCislo = "SELECT os_cislo FROM zpr_sab_oscisla WHERE id_sablony = " + idSablony.ToString();
                    Dictionary<decimal, List<decimal>> dictOsCRows = new Dictionary<decimal, List<decimal>>();

                    using (IDataReader drROsCislo = SqlPrikaz.ExecuteReader(sqlCmdR_OsCislo))
                    {
                        while (drROsCislo.Read())
                        {
                            // Null values come back as -1 and are skipped together with an actual
                            // -1.
                            decimal osCis = GetNullOrData.GetDecimal(drROsCislo, "os_cislo", decimal.MinusOne);

                            if (osCis != decimal.MinusOne)
                            {
                                // A value of -100 or below carries a model index, -os_cislo - 100.
                                // For example, -102 gives index 2. Such a row triggers rendering
                                // instead of naming a person. A fractional value such as -100.5
                                // gives "0.5", which fails int.TryParse and returns from the whole
                                // method, so later template rows are not processed.
                                if (osCis < -99)
                                {
                                    decimal pattern = -osCis - 100;

                                    if (!int.TryParse(pattern.ToString(), out int modelIndexOsCis))
                                    {
                                        return;
                                    }

                                    Objects objects = new Objects();
                                    AppDomain appDomain = objects.BeginSwitchDomain(out RazorToClass razorToClassOut);

                                    if (razorToClassOut == null)
                                    {
                                        razorToClassOut = new RazorToClass(AsWinService.g_connection_string, AsWinService.g_provider_name, Objects.sendEncoding);
                                    }
                                    else
                                    {
                                        razorToClassOut.connectString = AsWinService.g_connection_string;
                                        razorToClassOut.providerName = AsWinService.g_provider_name;
                                        razorToClassOut.encoding = Objects.sendEncoding;
                                    }

                                    Dictionary<decimal, List<string>> dictOfEmailBodies2 = new Dictionary<decimal, List<string>>();

                                    if (tSqlData?.Trim() == "/*Integrated:N036*/")
                                    {
                                        string tmpRetSql = GetN036ToSQL(false);
                                        result = razorToClassOut.GetHtmlWithDataDetail(ref tmp, tSablona, tmpRetSql, tVarData, modelIndexOsCis, ref dictOfEmailBodies2, true, vztahyAdresatu);
                                    }
                                    else if (tOldTemplateSystem)
                                    {
                                        result = razorToClassOut.GetHtmlWithDataDetail(ref tmp, tSablona, tSqlData, tVarData, modelIndexOsCis, ref dictOfEmailBodies2, tOldTemplateSystem, vztahyAdresatu);
                                    }
                                    else
                                    {
                                        // New system: the template and SQL blobs are each cut into
                                        // KSAS_HEAD, KSAS_BODY and KSAS_FOOT sections, and each
                                        // template section is rendered with its matching SQL
                                        // section.
                                        string tHlavicka = MyExtensions.Between(tSablona, "<KSAS_HEAD>", "</KSAS_HEAD>");
                                        string tTelo = MyExtensions.Between(tSablona, "<KSAS_BODY>", "</KSAS_BODY>");
                                        string tPata = MyExtensions.Between(tSablona, "<KSAS_FOOT>", "</KSAS_FOOT>");

                                        string sqlHead = MyExtensions.Between(tSqlData, "<KSAS_HEAD>", "</KSAS_HEAD>");
                                        string sqlBody = MyExtensions.Between(tSqlData, "<KSAS_BODY>", "</KSAS_BODY>");
                                        string sqlFoot = MyExtensions.Between(tSqlData, "<KSAS_FOOT>", "</KSAS_FOOT>");

                                        Dictionary<decimal, List<string>> dictOfEmailBodies2Head = new Dictionary<decimal, List<string>>();
                                        Dictionary<decimal, List<string>> dictOfEmailBodies2Body = new Dictionary<decimal, List<string>>();
                                        Dictionary<decimal, List<string>> dictOfEmailBodies2Foot = new Dictionary<decimal, List<string>>();

                                        string tmpHlavicka = null;
                                        string tmpTeloCast = null;
                                        string tmpPataCast = null;

                                        // A section without SQL renders once into a plain string
                                        // through GetHtmlWithData. Only sections with SQL fill the
                                        // per-key dictionaries that are merged below.
                                        if (string.IsNullOrWhiteSpace(sqlHead))
                                        {
                                            string tmpNullStr = null;

                                            result = razorToClassOut.GetHtmlWithData(ref tmpHlavicka, tHlavicka, tmpNullStr, tVarData);
                                        }
                                        else
                                        {
                                            result = razorToClassOut.GetHtmlWithDataDetail(ref tmp, tHlavicka, sqlHead, tVarData, modelIndexOsCis, ref dictOfEmailBodies2Head, tOldTemplateSystem,
                                                vztahyAdresatu);
                                        }

                                        if (string.IsNullOrWhiteSpace(sqlBody))
                                        {
                                            string tmpNullStr = null;

                                            // &= makes result true only when all three section
                                            // renders succeed. The merge below is skipped
                                            // otherwise.
                                            result &= razorToClassOut.GetHtmlWithData(ref tmpTeloCast, tTelo, tmpNullStr, tVarData);
                                        }
                                        else
                                        {
                                            result &= razorToClassOut.GetHtmlWithDataDetail(ref tmp, tTelo, sqlBody, tVarData, modelIndexOsCis, ref dictOfEmailBodies2Body, tOldTemplateSystem,
                                                vztahyAdresatu);
                                        }

                                        if (string.IsNullOrWhiteSpace(sqlFoot))
                                        {
                                            string tmpNullStr = null;

                                            result &= razorToClassOut.GetHtmlWithData(ref tmpPataCast, tPata, tmpNullStr, tVarData);
                                        }
                                        else
                                        {
                                            result &= razorToClassOut.GetHtmlWithDataDetail(ref tmp, tPata, sqlFoot, tVarData, modelIndexOsCis, ref dictOfEmailBodies2Foot, tOldTemplateSystem, vztahyAdresatu);
                                        }

                                        if (result)
                                        {
                                            // Merges head, then body, then foot entries by key, so
                                            // each key's list holds its head strings first. A key
                                            // that is new takes over the section's list object
                                            // itself, so later AddRange calls extend that same
                                            // list.
                                            foreach (KeyValuePair<decimal, List<string>> keyValuePair in dictOfEmailBodies2Head)
                                            {
                                                if (!dictOfEmailBodies2.ContainsKey(keyValuePair.Key))
                                                {
                                                    dictOfEmailBodies2.Add(keyValuePair.Key, keyValuePair.Value);
                                                }
                                                else
                                                {
                                                    dictOfEmailBodies2[keyValuePair.Key].AddRange(keyValuePair.Value);
                                                }
                                            }

                                            foreach (KeyValuePair<decimal, List<string>> keyValuePair in dictOfEmailBodies2Body)
                                            {
                                                if (!dictOfEmailBodies2.ContainsKey(keyValuePair.Key))
                                                {
                                                    dictOfEmailBodies2.Add(keyValuePair.Key, keyValuePair.Value);
                                                }
                                                else
                                                {
                                                    dictOfEmailBodies2[keyValuePair.Key].AddRange(keyValuePair.Value);
                                                }
                                            }

                                            foreach (KeyValuePair<decimal, List<string>> keyValuePair in dictOfEmailBodies2Foot)
                                            {
                                                if (!dictOfEmailBodies2.ContainsKey(keyValuePair.Key))
                                                {
                                                    dictOfEmailBodies2.Add(keyValuePair.Key, keyValuePair.Value);
                                                }
                                                else
                                                {
                                                    dictOfEmailBodies2[keyValuePair.Key].AddRange(keyValuePair.Value);
                                                }
                                            }
                                        }
                                    }

                                    // Closes the domain opened for this model-index row before the
                                    // results are distributed to recipients.
                                    objects.EndSwitchDomain(appDomain);

                                    #region foreach dictOfEmailBodies2
                                    foreach (KeyValuePair<decimal, List<string>> keyValuePair in dictOfEmailBodies2)
                                    {
                                        decimal kc = keyValuePair.Key;

                                        // SpolecnaCast.GetOsCislo turns a row key into the person
                                        // numbers that receive it, according to the recipient
                                        // relation. For example, key 500 mapped to [12, 34]
                                        // records row 500 under both 12 and 34 and appends its
                                        // bodies to both lists.
                                        List<decimal> seznamOsCisel = SpolecnaCast.GetOsCislo(vztahyAdresatu, kc);

                                        if (seznamOsCisel != null && seznamOsCisel.Count > 0)
                                        {
                                            foreach (decimal osCislo in seznamOsCisel)
                                            {
                                                if (!dictOsCRows.ContainsKey(osCislo))
                                                {
                                                    dictOsCRows.Add(osCislo, new List<decimal> { kc });
                                                }
                                                else if (!dictOsCRows[osCislo].Contains(kc))
                                                {
                                                    dictOsCRows[osCislo].Add(kc);
                                                }

                                                if (!dictOfEmailBodies.ContainsKey(osCislo))
                                                {
                                                    // The value list is stored by reference. A later
                                                    // AddRange for the same os_cislo also grows the list
                                                    // held in dictOfEmailBodies2 under this key.
                                                    dictOfEmailBodies.Add(osCislo, keyValuePair.Value);
                                                }
                                                else
                                                {
                                                    dictOfEmailBodies[osCislo].AddRange(keyValuePair.Value);
                                                }
                                            }
                                        }
                                    }
                                    #endregion

                                    // Model-index rows are never added to sezOc, which holds only
                                    // the ordinary person numbers.
                                    continue;
                                }

                                //Nalezeno osobní číslo
                                dictOfTemplates = null;
                                sezOc.Add(osCis);
                            }
                        }
                    }

                    #endregion

                    //Vytvoření a odeslání emailů

                    if (dictOfEmailBodies != null && dictOfEmailBodies.Count > 0)
                    {
                        // This branch runs when model-index rendering produced person-specific
                        // bodies. Each recipient os_cislo gets messages addressed to its
                        // GetEmailDoPrace address.
                        Objects objects = new Objects();

                        RazorToClass razorToClassOut2 = null;
                        AppDomain appDomain2 = objects.BeginSwitchDomain(out razorToClassOut2);

                        if (razorToClassOut2 == null)
                        {
                            razorToClassOut2 = new RazorToClass(AsWinService.g_connection_string, AsWinService.g_provider_name, Objects.sendEncoding);
                        }
                        else
                        {
                            razorToClassOut2.connectString = AsWinService.g_connection_string;
                            razorToClassOut2.providerName = AsWinService.g_provider_name;
                            razorToClassOut2.encoding = Objects.sendEncoding;
                        }

                        if (tVarData.ToUpper().Contains("!!!KSAS-ICS!!!"))
                        {
                            DataTable dt = new DataTable();
                            ProcessICS(tVarData);
                        }

                        Dictionary<decimal, List<string>> dictOfEmailBodies2Head = new Dictionary<decimal, List<string>>();
                        Dictionary<decimal, List<string>> dictOfEmailBodies2Body = new Dictionary<decimal, List<string>>();

                        if (tOldTemplateSystem == false)
                        {
                            objects.EndSwitchDomain(appDomain2);
                        }

                        #region foreach dictOfEmailBodies

                        foreach (KeyValuePair<decimal, List<string>> keyValuePair in dictOfEmailBodies)
                        {
                            decimal osCislo = keyValuePair.Key;
                            string adresa2 = GetEmailDoPrace(osCislo);

                            string hlavicka = null;
                            if (dictOfEmailBodies2Head != null
                                && dictOfEmailBodies2Head.ContainsKey(osCislo))
                            {
                                hlavicka = dictOfEmailBodies2Head?[osCislo]?[0];
                            }

                            string headTln = hlavicka;

                            if (!string.IsNullOrEmpty(hlavicka))
                            {
                                int tagPosition = hlavicka.ToLower().IndexOf("[[email]]");

                                if (tagPosition > -1)
                                {
                                    int endOfTag = tagPosition + "[[email]]".Length;

                                    // The text before the tag comes from the original header, not
                                    // the lower-cased copy, so its casing is kept. The text after
                                    // the tag is appended only when the tag does not end the
                                    // header.
                                    headTln = hlavicka.Substring(0, tagPosition) + adresa2;

                                    if (endOfTag < hlavicka.Length)
                                    {
                                        headTln += hlavicka.Substring(endOfTag);
                                    }
                                }
                            }

                            if (dictOsCRows != null && dictOsCRows.ContainsKey(osCislo))
                            {
                                // Without grouping, every stored body string becomes its own
                                // queued message, with the header passed as fileContent, so each
                                // message also gets a cal.ics attachment row.
                                if (!seskupovat)
                                {
                                    for (int i = 0; i < dictOsCRows[osCislo].Count; i++)
                                    {
                                        decimal refDecimal = dictOsCRows[osCislo][i];

                                        if (dictOfEmailBodies.ContainsKey(refDecimal))
                                        {
                                            for (int j = 0; j < dictOfEmailBodies[refDecimal].Count; j++)
                                            {
                                                ZpracujSablonu(dictOfEmailBodies[refDecimal][j], tSablona, tIdNotif, tPopis, now, odHod, odMin, odSec, doHod, doMin, doSec, new List<string> { adresa2 }, headTln);
                                            }
                                        }
                                    }
                                }
                                else
                                {
                                    // With grouping, the body strings of all rows recorded for
                                    // this person are concatenated in dictOsCRows order and queued
                                    // as one message.
                                    StringBuilder sb = new StringBuilder();

                                    foreach (decimal oc in dictOsCRows[osCislo])
                                    {
                                        for (int jj = 0; jj < dictOfEmailBodies2Body[oc].Count; jj++)
                                        {
                                            sb = sb.Append(dictOfEmailBodies2Body[oc][jj]);
                                        }
                                    }

                                    ZpracujSablonu(sb.ToString(), tSablona, tIdNotif, tPopis, now, odHod, odMin, odSec, doHod, doMin, doSec, new List<string> { adresa2 }, headTln);
                                }
                            }
                            else if (dictOfEmailBodies2Body != null && dictOfEmailBodies2Body.ContainsKey(osCislo))
                            {
                                if (!seskupovat)
                                {
                                    for (int j = 0; j < dictOfEmailBodies2Body[osCislo].Count; j++)
                                    {
                                        ZpracujSablonu(dictOfEmailBodies2Body[osCislo][j], tSablona, tIdNotif, tPopis, now, odHod, odMin, odSec, doHod, doMin, doSec, new List<string> { adresa2 }, headTln);
                                    }
                                }
                                else
                                {
                                    StringBuilder sb = new StringBuilder();

                                    foreach (string s in dictOfEmailBodies2Body[osCislo])
                                    {
                                        sb = sb.Append(s);
                                    }

                                    ZpracujSablonu(sb.ToString(), tSablona, tIdNotif, tPopis, now, odHod, odMin, odSec, doHod, doMin, doSec, new List<string> { adresa2 }, headTln);
                                }
                            }
                        }
                        #endregion
                    }
                    else
                    {
                        // Without person-specific bodies, the ordinary person numbers are expanded
                        // by relation through SpolecnaCast.GetOsCisla, and each non-null work
                        // address is appended to the fixed recipients.
                        foreach (decimal dec in SpolecnaCast.GetOsCisla(sezOc, vztahyAdresatu))
                        {
                            string email = GetEmailDoPrace(dec);

                            if (email != null)
                            {
                                prijemci.Add(email);
                            }
                        }

                        #region Send email & Set variables

                        Objects objects = new Objects();
                        AppDomain appDomain = objects.BeginSwitchDomain(out RazorToClass razorToClassOut);

                        if (razorToClassOut == null)
                        {
                            razorToClassOut = new RazorToClass(AsWinService.g_connection_string, AsWinService.g_provider_name, Objects.sendEncoding);
                        }
                        else
                        {
                            razorToClassOut.connectString = AsWinService.g_connection_string;
                            razorToClassOut.providerName = AsWinService.g_provider_name;
                            razorToClassOut.encoding = Objects.sendEncoding;
                        }

                        DataTable dtxx = null;

                        // The "!!!KSAS-ICS!!!" check ignores case and fills a one-row table of
                        // calendar fields from the variable data. That table reaches rendering
                        // only in the N036 path below.
                        if (tVarData.ToUpper().Contains("!!!KSAS-ICS!!!"))
                        {
                            dtxx = new DataTable();
                            dtxx = ProcessICS(tVarData);
                        }

                        // Replace is case-sensitive, so only upper-case markers are removed from
                        // the variable data passed to the N036 render.
                        string tSablonaTmp = tVarData.Replace("!!!KSAS-ICS!!!", "");
                        string tmpHlavi = "";
                        string tmpTelo = "";
                        string tmpPata = "";
                        string tmpIcs = null;

                        string tHlavicka = MyExtensions.Between(tSablona, "<KSAS_HEAD>", "</KSAS_HEAD>");
                        string tTelo = MyExtensions.Between(tSablona, "<KSAS_BODY>", "</KSAS_BODY>");
                        string tPata = MyExtensions.Between(tSablona, "<KSAS_FOOT>", "</KSAS_FOOT>");

                        string sqlHead = MyExtensions.Between(tSqlData, "<KSAS_HEAD>", "</KSAS_HEAD>");
                        string sqlBody = MyExtensions.Between(tSqlData, "<KSAS_BODY>", "</KSAS_BODY>");
                        string sqlFoot = MyExtensions.Between(tSqlData, "<KSAS_FOOT>", "</KSAS_FOOT>");

                        // The N036 path renders the whole template through the six-argument
                        // overload, which also returns ICS text in tmpIcs. Otherwise head, body
                        // and foot render separately, each with its own SQL section.
                        if (tSqlData?.Trim() == "/*Integrated:N036*/")
                        {
                            string tmpSql = GetN036ToSQL(false);

                            result = razorToClassOut.GetHtmlWithData(ref telo, ref tmpIcs, tSablona, tmpSql, tSablonaTmp, dtxx);
                        }
                        else
                        {
                            result = razorToClassOut.GetHtmlWithData(ref tmpHlavi, tHlavicka, sqlHead, tVarData);
                            result &= razorToClassOut.GetHtmlWithData(ref tmpTelo, tTelo, sqlBody, tVarData);
                            result &= razorToClassOut.GetHtmlWithData(ref tmpPata, tPata, sqlFoot, tVarData);
                        }

                        objects.EndSwitchDomain(appDomain);
                        #endregion

                        //Zprávy k odeslání emailem

                        if (result)
                        {
                            // The queued body is the concatenation of the head, body and foot
                            // render results, in that order.
                            telo = string.Concat(tmpHlavi, tmpTelo, tmpPata);

                            // Passing null as fileContent routes to the 12-argument overload, so
                            // no attachment is stored.
                            ZpracujSablonu(telo, tSablona, tIdNotif, tPopis, now, odHod, odMin, odSec, doHod, doMin, doSec, prijemci, null);
                        }
                        else
                        {
                            // On failure, nothing is queued for this template row, and an
                            // AsServerException is created from the current telo text.
                            new AsServerException(telo);
                        }
                    }
                }
            }
            #endregion
        }

        /// <summary>
        /// Doubles single quotes so the value can sit inside a quoted SQL literal: "O'Neil" becomes
        /// "O''Neil". Null stays null.
        /// </summary>
        private static string SqlText(string aValue)
        {
            return aValue?.Replace("'", "''");
        }

        /// <summary>
        /// Queues one message per recipient, each with an attachment. The body is stored once as a
        /// type-52 blob, one zpr_notif row points to that blob, and each address gets a zpravy row
        /// and a zpr_prilohy row named cal.ics. The attachment content is stored as a separate
        /// type-46 blob for every recipient. When fileContent is null, the call is forwarded to the
        /// 12-argument overload.
        /// </summary>
        private void ZpracujSablonu(string teloEmailu, string tSablona, int tIdNotif, string tPopis, DateTime now, int odHod, int odMin, int odSec, int doHod, int doMin, int doSec, List<string> prijemciList, string fileContent)
        {
            int idS = -1;

            // The default Razor page title is emptied so mail clients show no "Untitled" text. The
            // 12-argument overload does not do this when it is called directly.
            teloEmailu = teloEmailu?.Replace("<title>Untitled</title>", "<title></title>");

            if (fileContent == null)
            {
                ZpracujSablonu(teloEmailu, tSablona, tIdNotif, tPopis, now, odHod, odMin, odSec, doHod, doMin, doSec, prijemciList);
                return;
            }
            else
            {
                int? idSabVystupuText = null;

                //Tělo zprávy do blobu typu 52

                SqlPrikaz.SaveTextToInfoBlob(ref idSabVystupuText, idS, -1, 52, DateTime.Now, DateTime.MaxValue, teloEmailu, true, Objects.sendEncoding.CodePage, (short)1, null);

                // string.Format formats only the second string. The leading {0} is left as it is
                // and handed to InsertWithSerial together with the table and key column names. typ
                // receives the notification code, which is what GetGenerickeZpravyIds filters
                // zpr_notif on. The validity runs from now to now plus two hours.
                int idNotifZ = SqlPrikaz.InsertWithSerial("INSERT INTO zpr_notif (id, typ_podminky, perioda, perioda_typ, svatky, sql_prikaz_typ, typ, nazev, spustit, datum_od, datum_do, cas_od, cas_do, predmet, storno, telo, aktivni, os_cislo)  VALUES ({0}, "
                    + string.Format("0, 0, 0, 0, 0, {0}, '{1}', '{2}', {3}, {4}, '{5}{6}{7}', '{8}{9}{10}', '{11}', 0, {12}, 1, -1)",
                        tIdNotif,
                        SqlText(tPopis),
                        F_DateTime.DateTimeToString17(now),
                        SqlPrikaz.ValueToString(now),
                        SqlPrikaz.ValueToString(now.AddHours(2)),
                        odHod.ToString("D2"), odMin.ToString("D2"), odSec.ToString("D2"),
                        doHod.ToString("D2"), doMin.ToString("D2"), doSec.ToString("D2"),
                        SqlText(tPopis),
                        idSabVystupuText)
                    , "zpr_notif" //tableName
                    , "id"    //primaryKeyName
                    , false);
                // The loop variable holds a recipient address and is written to the adresa column.
                // Each row is inserted with stav 1 and storno 0, which matches the filters in
                // GetGenerickeZpravyIds.
                foreach (string mailSender in prijemciList)
                {
                    // cas_od and cas_do are six-digit texts built from zero-padded parts. For
                    // example, 8, 0, 0 and 23, 59, 59 give '080000' and '235959'.
                    int idSP = SqlPrikaz.InsertWithSerial("INSERT INTO zpravy (id, notif_id, typ, odesilatel, adresa, predmet, telo, datum_od, datum_do, cas_od, cas_do, stav, pokus, storno, vlozeno, crypto, kodovani)  VALUES({0},"
                        + string.Format("{0}, 1, 0, '{1}', '{2}', {3}, {4}, {5}, '{6}{7}{8}', '{9}{10}{11}', 1, 5, 0, '{12}', 0, '{13}')",
                            idNotifZ,
                            SqlText(mailSender),
                            SqlText(tPopis),
                            idSabVystupuText,
                            SqlPrikaz.ValueToString(now),
                            SqlPrikaz.ValueToString(now.AddHours(2)),
                            odHod.ToString("D2"), odMin.ToString("D2"), odSec.ToString("D2"),
                            doHod.ToString("D2"), doMin.ToString("D2"), doSec.ToString("D2"),
                            F_DateTime.DateTimeToString17(now),
                            Objects.sendEncoding.WebName)
                        , "zpravy" //tableName
                        , "id"    //primaryKeyName
                        , false);

                    //Save Attachment

                    int? idSabVystupuText2 = null;

                    //zpr_prilohy.id_blob nesmí být Null

                    SqlPrikaz.SaveTextToInfoBlob(ref idSabVystupuText2, idS, -1, 46, DateTime.Now, DateTime.MaxValue, fileContent, true, Objects.sendEncoding.CodePage, (short)1, null);

                    // The attachment row is written only when the blob was saved and an id came
                    // back.
                    if (idSabVystupuText2 != null)
                    {
                        SqlPrikaz.ExecuteNonQuery($"INSERT INTO zpr_prilohy (id_zpravy, poradi, id_blob, typ) VALUES ({idSP}, 1, {idSabVystupuText2.Value}, 'cal.ics')");
                    }
                }
            }
        }


        /// <summary>
        /// Reads calendar fields from variable data in which every value is wrapped in its own pair
        /// of markers, as in "!!!KSAS-ICS!!!subject=Kickoff!!!KSAS-ICS!!!". Each segment is
        /// trimmed, matched case-sensitively by its key prefix, and stored without the key text.
        /// Unknown keys are ignored, and fields that are not found stay DBNull in the single
        /// returned row.
        /// </summary>
        private DataTable ProcessICS(string tVarData)
        {
            string startIcsTag = "!!!KSAS-ICS!!!";

            DataTable dt = new DataTable();

            int ksAsPosition = -1;
            int lastEndTagPosition = -1;

            dt.Columns.Add("exact", typeof(bool));
            dt.Columns.Add("dateFrom", typeof(string));
            dt.Columns.Add("dateTo", typeof(string));
            dt.Columns.Add("toAddress", typeof(string));
            dt.Columns.Add("toName", typeof(string));
            dt.Columns.Add("fromAddress", typeof(string));
            dt.Columns.Add("subject", typeof(string));
            dt.Columns.Add("body", typeof(string));
            dt.Columns.Add("location", typeof(string));

            DataRow drr = dt.NewRow();

            do
            {
                // Searching from one position past the previous closing marker skips that marker.
                // Text between a closing marker and the next opening marker is therefore never
                // read as a value.
                ksAsPosition = tVarData.ToUpper().IndexOf(startIcsTag, lastEndTagPosition + 1);

                if (ksAsPosition == -1)
                {
                    break;
                }

                // After the marker length is added, the position is never -1. The loop only ends
                // through one of the break statements.
                ksAsPosition += startIcsTag.Length;

                if (ksAsPosition >= tVarData.Length)
                {
                    break;
                }

                lastEndTagPosition = tVarData.ToUpper().IndexOf(startIcsTag, ksAsPosition);

                if (lastEndTagPosition == -1 || lastEndTagPosition >= tVarData.Length)
                {
                    break;
                }

                string tagValue = tVarData.Substring(ksAsPosition, lastEndTagPosition - ksAsPosition);
                tagValue = tagValue.Trim();

                if (tagValue.StartsWith("exact="))
                {
                    // Replace removes every occurrence of the key text, not only the prefix. A
                    // value that itself contains "exact=" loses that text too.
                    string exact = tagValue.Replace("exact=", "");

                    bool.TryParse(exact, out bool val);

                    drr["exact"] = exact;
                }
                else if (tagValue.StartsWith("dateFrom="))
                {
                    string dateFrom = tagValue.Replace("dateFrom=", "");

                    drr["dateFrom"] = dateFrom;
                }
                else if (tagValue.StartsWith("dateTo="))
                {
                    string dateTo = tagValue.Replace("dateTo=", "");

                    drr["dateTo"] = dateTo;
                }
                else if (tagValue.StartsWith("toAddress="))
                {
                    string toAddress = tagValue.Replace("toAddress=", "");

                    drr["toAddress"] = toAddress;
                }
                else if (tagValue.StartsWith("toName="))
                {
                    string toName = tagValue.Replace("toName=", "");

                    drr["toName"] = toName;
                }
                else if (tagValue.StartsWith("fromAddress="))
                {
                    string fromAddress = tagValue.Replace("fromAddress=", "");

                    drr["fromAddress"] = fromAddress;
                }
                else if (tagValue.StartsWith("subject="))
                {
                    string subject = tagValue.Replace("subject=", "");

                    drr["subject"] = subject;
                }
                else if (tagValue.StartsWith("body="))
                {
                    string body = tagValue.Replace("body=", "");

                    drr["body"] = body;
                }
                else if (tagValue.StartsWith("location="))
                {
                    string location = tagValue.Replace("location=", "");

                    drr["location"] = location;
                }
            }
            while (ksAsPosition != -1);

            // The row is added even when no marker was found. The table then holds one row with
            // all fields DBNull.
            dt.Rows.Add(drr);

            return dt;
        }

        /// <summary>
        /// Queues one message for many recipients, without an attachment. The body is stored once
        /// as a type-999 blob, one zpr_notif row points to it, and each recipient address gets a
        /// zpravy row pointing to the same blob. The zpr_notif and zpravy values are the same as in
        /// the 13-argument overload, apart from the blob type.
        /// </summary>
        private void ZpracujSablonu(string teloEmailu, string tSablona, int tIdNotif, string tPopis, DateTime now, int odHod, int odMin, int odSec, int doHod, int doMin, int doSec, List<string> prijemciList)
        {
            int idS = -1;

            int? idSabVystupuText = null;

            //Tělo zprávy do blobu typu 999

            SqlPrikaz.SaveTextToInfoBlob(ref idSabVystupuText, idS, -1, 999, DateTime.Now, DateTime.MaxValue, teloEmailu, true, Objects.sendEncoding.CodePage, (short)1, null);

            int idNotifZ = SqlPrikaz.InsertWithSerial("INSERT INTO zpr_notif (id, typ_podminky, perioda, perioda_typ, svatky, sql_prikaz_typ, typ, nazev, spustit, datum_od, datum_do, cas_od, cas_do, predmet, storno, telo, aktivni, os_cislo)  VALUES ({0}, "
                + string.Format("0, 0, 0, 0, 0, {0}, '{1}', '{2}', {3}, {4}, '{5}{6}{7}', '{8}{9}{10}', '{11}', 0, {12}, 1, -1)",
                    tIdNotif,
                    SqlText(tPopis),
                    F_DateTime.DateTimeToString17(now),
                    SqlPrikaz.ValueToString(now),
                    SqlPrikaz.ValueToString(now.AddHours(2)),
                    odHod.ToString("D2"), odMin.ToString("D2"), odSec.ToString("D2"),
                    doHod.ToString("D2"), doMin.ToString("D2"), doSec.ToString("D2"),
                    SqlText(tPopis),
                    idSabVystupuText)
                , "zpr_notif" //tableName
                , "id"    //primaryKeyName
                , false);
            // An empty recipient list leaves a zpr_notif row and a body blob with no zpravy rows
            // under them.
            foreach (string mailSender in prijemciList)
            {
                SqlPrikaz.InsertWithSerial("INSERT INTO zpravy (id, notif_id, typ, odesilatel, adresa, predmet, telo, datum_od, datum_do, cas_od, cas_do, stav, pokus, storno, vlozeno, crypto, kodovani)  VALUES({0},"
                    + string.Format("{0}, 1, 0, '{1}', '{2}', {3}, {4}, {5}, '{6}{7}{8}', '{9}{10}{11}', 1, 5, 0, '{12}', 0, '{13}')",
                        idNotifZ,
                        SqlText(mailSender),
                        SqlText(tPopis),
                        idSabVystupuText,
                        SqlPrikaz.ValueToString(now),
                        SqlPrikaz.ValueToString(now.AddHours(2)),
                        odHod.ToString("D2"), odMin.ToString("D2"), odSec.ToString("D2"),
                        doHod.ToString("D2"), doMin.ToString("D2"), doSec.ToString("D2"),
                        F_DateTime.DateTimeToString17(now),
                        Objects.sendEncoding.WebName)
                    , "zpravy" //tableName
                    , "id"    //primaryKeyName
                    , false);
            }
        }

        /// <summary>
        /// Takes the first telefony row for the person whose upper-cased tel_kam starts with the
        /// given text and returns its trimmed tel_cislo. It returns null when there is no such row
        /// or the value is blank.
        /// </summary>
        private string GetEmailDoPrace(decimal oc)
        {
            string sqlCmdText = "SELECT tel_cislo FROM telefony WHERE os_cislo = " + oc + " AND UPPER(tel_kam) LIKE 'E-MAIL DO PRÁCE%'";
            string emailDoPrace = null;

            using (IDataReader dr = SqlPrikaz.ExecuteReader(sqlCmdText))
            {
                if (dr.Read())
                {
                    emailDoPrace = GetNullOrData.GetString(dr, "tel_cislo");
                }
            }

            if (!string.IsNullOrWhiteSpace(emailDoPrace) && emailDoPrace.Trim() != "")
            {
                return emailDoPrace.Trim();
            }

            return null;
        }

        #endregion
    }
}
