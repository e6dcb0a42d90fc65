/*
 * Base class for scheduled notification types built on NotifInfo. Start arms an ASTimer only for
 * released and enabled notifications. Each tick stops the timer, stamps TaskStartDate and
 * TaskStartTime, and runs the subclass's Prepare and then Process, which sends the messages due at
 * that moment. The timer is re-armed unless the run was a one-off. Other members create and render
 * HTML templates for the notification code, and GetNotification finds a concrete type by its code
 * through reflection.
 */
using System;
using System.Collections.Generic;
using System.Data;
using AlriDor.AS.ASClasses;
using AlriDor.AS.Svc;
using AlriDor.Data;
using AlriDor.Zpravy;
using AlriDor;
using RazorTo;

namespace ASServer
{
    public abstract class Notification : NotifInfo
    {
        /// <summary>
        /// Implemented by each notification type; on every tick it runs just before Process inside
        /// the same try block.
        /// </summary>
        public abstract void Prepare();

        /// <summary>
        /// Set in Start when PrvniSpusteni is null; such a notification runs once and its timer is
        /// not restarted.
        /// </summary>
        bool _isDisposable;

        bool _isExtendedProperties;

        /// <summary>
        /// Always false for system notifications whatever value was stored; Start uses it to choose
        /// the scheduling branch.
        /// </summary>
        public bool IsExtendedProperties
        {
            get
            {
                return IsSystemNotif ? false : _isExtendedProperties;
            }

            set
            {
                _isExtendedProperties = value;
            }
        }

        public bool OneTimeRunOnly { get; set; }

        /// <summary>
        /// Je povolené přidat šablonu
        /// </summary>
        bool _allowTemplate;
        public bool AllowTemplate { set => _allowTemplate = value; }

        /// <summary>
        /// Requires both the flag set through AllowTemplate and a passing release check.
        /// </summary>
        public bool AllowedTemplate => _allowTemplate && IsReleasedTemplateForNotification;

        /// <summary>
        /// True if any one of the three checks passes: the current customer, the RA setting, or the
        /// released Template application.
        /// </summary>
        public bool IsReleasedTemplateForNotification => Zakaznik.IsCurrent("BLANKYT_VZOR") || Globals.RAActive("AS_SABLONOVACISYSTEM") || ASFunkce.MaUvolnene(ERAzakAplikace.Template);

        /// <summary>
        /// Queries the database on every read; true when at least one zpr_sablony row has id_notif
        /// equal to Kod.
        /// </summary>
        public bool ExistTemplate => SqlPrikaz.ExecuteScalarInt16($"SELECT COUNT(id_notif) FROM zpr_sablony WHERE id_notif = {Kod}") > 0;

        bool _existTemplate;

        public string TemplateBody { get; set; }

        public string EmailFrom { get; set; }

        public bool IsSystemNotif { get; set; }

        public bool StartInDebugMode { get; set; }

        private KSAS_Template _templateData;
        /// <summary>
        /// Each read loads the template for Kod anew and stores it in _templateData before
        /// returning it.
        /// </summary>
        private KSAS_Template TemplateData
        {
            get
            {
                Template template = new Template();
                template.Load(Kod);
                _templateData = template.TemplateData;
                return _templateData;
            }

            set
            {
                _templateData = value;
            }
        }

        public DateTime TaskStartDate { get; set; }

        public string TaskStartTime { get; set; }

        ASTimer _timer;

        /// <summary>
        /// Defaults describe a notification due now with no period. Constructed on the 10th, it
        /// gets Datum_od the 10th, Datum_do the 11th, Cas_od the 10th 00:00:00 and Cas_do the 11th
        /// 23:59:59. Nazev falls back to NazevTypu and Predmet copies it; derived constructor
        /// bodies run after this one and can override these values.
        /// </summary>
        public Notification()
        {
            _isExtendedProperties = true;
            _timer = new ASTimer(this);
            Nazev = Nazev ?? NazevTypu;
            Spustit = DateTime.Now;
            Perioda_typ = new AlriDor.Zpravy.TypPeriody(0);
            Perioda = 0;
            Svatky = 0;
            DateTime n2 = DateTime.Now;
            DateTime n = DateTime.Now.AddDays(1);
            Datum_od = n2.Date;
            Datum_do = n.Date;
            Cas_od = new DateTime(n2.Year, n2.Month, n2.Day, 0, 0, 0);
            Cas_do = new DateTime(n.Year, n.Month, n.Day, 23, 59, 59);
            Predmet = Nazev;
            Grupa = 0;
            Priorita = -1;
            Storno = 0;
            Sql_prikaz = null;
            Telo = string.Empty;
            Aktivni = 1;
            IsSystemNotif = false;
            StartInDebugMode = true;
        }

        /// <summary>
        /// Initialises Objects, collects ids of messages due at the current time for this
        /// notification, loads them and sends each with the sender from DataInfo.EmailOdesilatele.
        /// Both counts are written to the audit.
        /// </summary>
        public virtual void Process()
        {
            Objects.Init();

            List<int> izIds = ASZpravy.GetZpravyId(this, DateTime.Now);

            ASAudit.Write(this, $"Počet záznamů k odeslání: {izIds.Count}.");
            List<Zprava> zpravy = Notif.GetZpravy(izIds);
            ASAudit.Write(this, $"Počet zpráv k odeslání: {zpravy.Count}.");
            foreach (Zprava z in zpravy)
            {
                ASAudit.Write(this, $"Odeslání zprávy. zpravy.id={z.Id}, e-mail={z.Adresa}.");
                ASZpravy.SendZpravy(Kod, z, null, DataInfo.EmailOdesilatele);
            }
        }

        public void Start()
        {
            // Nothing is scheduled unless the notification is both released and enabled.
            if (IsReleased && IsEnabled)
            {
                _isDisposable = DataInfo.PrvniSpusteni == null;

                ASAudit.Write(this, "");
                ASAudit.Write(this, $"Verze aplikačního serveru: {ASInfo.Version}.");
                ASAudit.Write(this, "Nastavení časovače.");
                if (IsExtendedProperties)
                {
                    double? aInterval;
                    // A one-off run gets interval 1, which becomes 1000 after the multiplication
                    // below; periodic runs take the value from ASTimer.GetNextInterval.
                    if (_isDisposable)
                    {
                        aInterval = 1;

                        ASAudit.Write(this, "Jednorázové spuštění.");
                    }
                    else
                    {
                        string param = string.Empty;
                        param += $"Parametry časovače. První spuštění: {(this.DataInfo.PrvniSpusteni != null ? this.DataInfo.PrvniSpusteni.Value.ToString("d.M.yyyy HH:mm:ss") : "NULL")}";
                        param += $", Typ periody: {this.DataInfo.TypPeriody}";
                        param += $", Perioda: {DataInfo.Perioda.ToString()}.";
                        ASAudit.Write(this, param);

                        aInterval = ASTimer.GetNextInterval(this);
                    }

                    // A null or non-positive interval leaves the timer stopped without an error
                    // record.
                    if (aInterval != null && aInterval > 0)
                    {
                        ASAudit.Write(this, "Spuštění časovače.");
                        _timer.Interval = aInterval.Value * 1000;
                        _timer.Elapsed += _timer_Elapsed;
                        _timer.Start();
                    }
                }
                else if (IsSystemNotif)
                {
                    string param = string.Empty;
                    param += $"Parametry časovače. První spuštění: {(this.DataInfo.PrvniSpusteni != null ? this.DataInfo.PrvniSpusteni.Value.ToString("d.M.yyyy HH:mm:ss") : "NULL")}";
                    param += $", Priorita: {this.Priorita.ToString()}";
                    ASAudit.Write(this, param);

                    double? aInterval = ASTimer.GetNextInterval(this);

                    if (aInterval != null && aInterval > 0)
                    {
                        ASAudit.Write(this, "Spuštění časovače.");
                        _timer.Interval = aInterval.Value * 1000;
                        _timer.Elapsed += _timer_Elapsed;
                        _timer.Start();
                    }
                }
                else
                {
                    // Only non-system notifications with extended properties turned off end up
                    // here; they are reported through ASException and not scheduled.
                    new ASException(this, "Nepodařilo se úspěšně načíst časový interval.");
                }
            }
        }

        /// <summary>
        /// Načtení všech notifikací díky Notifikace
        /// </summary>
        /// <returns></returns>
        public List<Notif> GetListNotif(bool aOnlyActive = true)
        {
            // Lists notifications of this KodInfo type filtered by the date and time stamped on
            // the last tick. aOnlyActive passes 1, otherwise null.
            return new Notifikace(null, ((int)KodInfo).ToString(), null, TaskStartDate, TaskStartTime, null,
                null, null, aOnlyActive ? (short)1 : (short?)null, false, false).ListNotifikaci;
        }

        /// <summary>
        /// Zjištění, zda poslední zpráva notifikace skončila stejnou chybou
        /// </summary>
        /// <param name="aKod"></param>
        /// <param name="aOsCislo"></param>
        /// <param name="aErr"></param>
        /// <returns></returns>
        public bool IsLastError(int aKod, decimal? aOsCislo, string aErr)
        {
            // Builds a query for the error text of the newest zpravy row whose notification has
            // type aKod and the given personal number, or a null os_cislo when none is given.
            // TOP(1) is added only for the SQLCLIENT platform; ORDER BY z.id DESC puts the newest
            // row first in every case.
            string vyraz = "SELECT";
            if (Globals.DbPlatformaString.ToUpper() == "SQLCLIENT")
            {
                vyraz += " TOP(1)";
            }
            vyraz += " z.chyba FROM zpravy z, zpr_notif n WHERE z.notif_id = n.id AND n.typ = @kod";
            if (aOsCislo != null)
            {
                vyraz += " AND n.os_cislo = @os_cislo";
            }
            else
            {
                vyraz += " AND n.os_cislo IS NULL";
            }

            vyraz += " ORDER BY z.id DESC";

            ParametryPrikazu p = new ParametryPrikazu
            {
                new VelmeZo("os_cislo", System.Data.DbType.Decimal, aOsCislo),
                new VelmeZo("kod", System.Data.DbType.Int32, aKod)
            };

            // The stored error is trimmed and compared exactly; a null result matches only a null
            // aErr.
            string chyba = SqlPrikaz.ExecuteScalarString(vyraz, p)?.Trim();

            return chyba == aErr;
        }

        /// <summary>
        /// Získání Dat pro Notifikáci (pokud není notifikace podporovaná šablonou NEVRATEJ NIC!!!)
        /// </summary>
        /// <returns>Data pro notifikáci</returns>
        public virtual DataTable GetData()
        {
            // Returning null makes CreateTaskTemplate build a template with no data source.
            return null;
        }

        public virtual void GetTemlateText()
        {

        }

        /// <summary>
        /// Vytvoření šablony notifikace z textu těla šablony
        /// </summary>
        public void CreateTaskTemplate()//Lokálně využije GetData
        {
            // Throws before anything else when no body text is set. The source type is DataTable
            // only when GetData returns a table, and Source records this object's runtime type
            // name. Header and footer are empty documents, and the result is saved through a new
            // Template keyed by Kod and Nazev.
            if (string.IsNullOrEmpty(TemplateBody))
                throw new Exception("Není nastaven text pro tělo šablony.");
            DataTable data = GetData();
            var templateType = KSAS_Template.EDataSourceType.NoSource;
            if (data != null)
                templateType = KSAS_Template.EDataSourceType.DataTable;
            KSAS_Template template = new KSAS_Template
            {
                Code = Kod,
                Name = Nazev,
                DataSource = new KSAS_Template.DataSourceType
                {
                    Type = templateType,
                    Source = GetType().FullName
                },
                Data = data,
                Body = Template.ExportDocument(ASTemplate.SimpleTextToRadDocument(TemplateBody)),
                Header = Template.ExportDocument(ASTemplate.SimpleTextToRadDocument("")),
                Footer = Template.ExportDocument(ASTemplate.SimpleTextToRadDocument("")),
                TemplateType = KSAS_Template.ETemplateType.Mail
            };
            new Template
            {
                Kod = Kod,
                Nazev = Nazev
            }
            .Save(template);
        }

        /// <summary>
        /// Zpracování šablon pro daný typ notifikace a daný sloupce z datové sady.
        /// </summary>
        /// <returns>Text ve formátu HTML pro notifikaci ze šablony.</returns>
        public string GetTextFromTemplate(DataRow[] aRows)
        {
            string htmlString = string.Empty;
            ASAudit.Write(Kod, "Vytvoření těla zprávy ze šablony.");

            // The template for Kod is loaded on every call, then rendered in a switched AppDomain
            // with the service's connection string, provider and send encoding.
            Template template = new Template();
            template.Load(Kod);
            KSAS_Template ts = template.TemplateSetting;
            Objects re = new Objects();
            System.AppDomain domain = re.BeginSwitchDomain(out var razorClass3);

            if (razorClass3 == null)
            {
                razorClass3 = new RazorToClass(AsWinService.g_connection_string, AsWinService.g_provider_name, Objects.sendEncoding);
            }
            else
            {
                razorClass3.connectString = AsWinService.g_connection_string;
                razorClass3.providerName = AsWinService.g_provider_name;
                razorClass3.encoding = Objects.sendEncoding;
            }

            try
            {
                System.Data.DataTable data = null;
                if (aRows != null)
                {
                    // CopyToDataTable throws for an empty array; like any rendering error it is
                    // caught below, and the method then returns an empty string. A null array
                    // renders without data.
                    data = aRows.CopyToDataTable();
                }

                htmlString = razorClass3.GetHtmlDetail(ts, data);
            }
            catch (Exception e2)
            {
                new ASException(Kod, e2);
            }

            // Runs after the catch, so the domain is ended whether or not rendering failed.
            re.EndSwitchDomain(domain);

            return htmlString;
        }

        /// <summary>
        /// Zpracování šablon pro daný typ notifikace bez sloupců.
        /// </summary>
        /// <returns>Text ve formátu HTML pro notifikaci ze šablony.</returns>
        public string GetTextFromTemplate()
        {
            // The cast selects the array overload; a bare null would be ambiguous between the
            // DataRow and DataRow[] overloads.
            return GetTextFromTemplate((DataRow[])null);
        }

        /// <summary>
        /// Zpracování šablon pro daný typ notifikace a daný sloupec z datové sady.
        /// </summary>
        /// <returns>Text ve formátu HTML pro notifikaci ze šablony.</returns>
        public string GetTextFromTemplate(DataRow row)
        {
            // Wraps the single row so rendering receives a one-row table.
            DataRow[] idRow = new DataRow[1] { row };
            return GetTextFromTemplate(idRow);
        }

        private void _timer_Elapsed(NotifInfo notifInfo)
        {
            // The timer stays stopped while Prepare and Process run and is restarted only
            // afterwards with a fresh interval.
            _timer.Stop();
            ASAudit.Write(this, "");
            ASAudit.Write(this, "Zastavení časovače.");
            try
            {
                DateTime nowDateTime = DateTime.Now;

                // The stamped date and HHmmss time are what GetListNotif filters by during this
                // run.
                TaskStartDate = nowDateTime.Date;
                TaskStartTime = nowDateTime.ToString("HHmmss");

                ASAudit.Write(this, "Příprava notifikace.");
                Prepare();
                ASAudit.Write(this, "Zpracování notifikace.");
                Process();
            }
            catch (Exception e)
            {
                // A failure in Prepare or Process is saved with SaveErr and passed to ASException
                // without being rethrown, so rescheduling below still happens.
                SaveErr(e.Message, false);
                new ASException(this, e);
            }

            // One-off notifications stop here. Periodic ones restart with the next interval
            // multiplied by 1000, and the Elapsed handler attached in Start stays attached.
            if (!_isDisposable)
            {
                double aInterval = ASTimer.GetNextInterval(this);

                if (aInterval > 0)
                {
                    ASAudit.Write(this, "Spuštění časovače.");
                    aInterval *= 1000;
                    _timer.Interval = aInterval;
                    _timer.Start();
                }
            }
        }

        /// <summary>
        /// Creates an instance of each implemented Notification type in turn, running its
        /// constructor, until one reports the requested Kod; returns null when none matches.
        /// Activator.CreateInstance needs a public parameterless constructor on each type.
        /// </summary>
        public static Notification GetNotification(int aKod)
        {
            Notification result = null;
            foreach (Type item in NotifInfoData.FindImplementedNotif<Notification>())
            {
                Notification result2 = (Notification)Activator.CreateInstance(item);
                if (result2.Kod == aKod)
                {
                    return result2;
                }
            }

            return result;
        }
    }
}
