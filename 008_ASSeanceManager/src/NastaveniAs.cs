/*
 * Lets a user view and edit the timed tasks stored in an application server's database and start
 * or stop that server's Windows service. On load the form reads the server's folder and service
 * name from its own appSettings and opens that server's config file to find the connection string.
 * It then connects and builds the task grid from the AsConfig task list; Setting picks the current
 * task, and NastaveniVybraneUlohy fills the detail controls through DisplayNotifikace. _TempKod
 * keeps the selected task code across every rebind, and _TempUloha is looked up in _Ulohy by that
 * code, so the list must be rebound before a task is reselected. Saves and activation toggles
 * write to cis_notifikaci and rebind, while _IsLoad and _ZmenaVyberuUlohy stop the form's own
 * writes to controls from raising the unsaved-change warning. A checkbox also sends custom
 * commands to the service to switch database monitoring, then polls a global temp table until a
 * connected session appears.
 */
using ASClasses;
using ASServer;
using AlriDor;
using AlriDor.AS;
using AlriDor.AS.WCF;
using AlriDor.Data;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Configuration;
using System.Data;
using System.Drawing;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Windows.Forms;
using Telerik.WinControls;
using Telerik.WinControls.Data;
using Telerik.WinControls.UI;

namespace ASSeanceManager
{
    public sealed partial class NastaveniAs : Form
    {
        // Custom commands of the application server's service (AsWinService.OnCustomCommand).
        private const int _customCommandEnableDatabaseMonitoring = 200;
        /// <summary>
        /// Windows accepts custom service commands only in the range 128 to 255, so both values
        /// must stay inside it.
        /// </summary>
        private const int _customCommandDisableDatabaseMonitoring = 201;

        /// <summary>
        /// Tasks currently in the grid, excluding code 99; cleared and refilled by each
        /// RGV_Ulohy_DataBind.
        /// </summary>
        private readonly List<CisNotificationConfig> _Ulohy = new List<CisNotificationConfig>();
        /// <summary>
        /// Set once by InitializeInstance; every database call and service lookup in the form
        /// depends on it.
        /// </summary>
        private AsConfig _TempASConfig;
        /// <summary>
        /// The task shown in the detail controls; null when _TempKod matches no task in _Ulohy.
        /// Save, activate and template actions all read it.
        /// </summary>
        private CisNotificationConfig _TempUloha;
        /// <summary>
        /// Code of the selected task; 0 means none. It survives rebinds, so the same row is
        /// reselected after a save or refresh.
        /// </summary>
        private int _TempKod;
        /// <summary>
        /// True only while NastaveniAs_Load runs, so that control events fired during setup don't
        /// show the change warning.
        /// </summary>
        private bool _IsLoad;
        /// <summary>
        /// Set just before a task is shown and cleared at the end of NastaveniVybraneUlohy, so that
        /// filling the controls isn't reported as a user edit.
        /// </summary>
        private bool _ZmenaVyberuUlohy;
        private bool _newTemplate;
        /// <summary>
        /// Group text that btnSave_Click writes; kept in step with cbSkupina by its TextChanged
        /// handler and by DisplayNotifikace.
        /// </summary>
        private string _skupina;
        /// <summary>
        /// The monitoring state last requested through the checkbox;
        /// _JeMonitorovaniDbVNastavenemStavu only queries while it is true.
        /// </summary>
        private bool _isDatabaseMonitoringEnabled;
        /// <summary>
        /// Session name found in ##KS_Monitoring; empty means no connected session was found or
        /// monitoring was switched off.
        /// </summary>
        private string _sqlApplicationName = string.Empty;
        /// <summary>
        /// Grid column the user last sorted by through a header click; -1 until the first click.
        /// </summary>
        private int _UlohySortColumnIndex = -1;
        private ListSortDirection _UlohySortDirection = ListSortDirection.Ascending;

        // The task parameters (specifikum_1..10) that are shown encoded and so are never written back from the form.
        private static readonly Dictionary<int, int[]> _KodovaneSpecifikum = new Dictionary<int, int[]>
        {
            { 3, new[] { 64, 119 } }, { 4, new[] { 102, 103, 115, 116, 117, 120 } }, { 7, new[] { 92 } }, { 10, new[] { 102 } }
        };

        public NastaveniAs()
        {
            InitializeComponent();
        }

        /// <summary>
        /// The application server that is set: its folder (appSettings ASPath) and service name (ASName), and the
        /// connection string its ASServer.exe.config names.
        /// </summary>
        private void InitializeInstance()
        {
            // ASId is fixed at 1. Missing appSettings fall back to the service name "ASServer" and
            // an empty folder.
            _TempASConfig = new AsConfig
            {
                ASId = 1,
                ASName = ConfigurationManager.AppSettings["ASName"] ?? "ASServer",
                ASPath = ConfigurationManager.AppSettings["ASPath"] ?? string.Empty
            };
            // Backslashes are replaced with the platform separator, so the path AsConfig builds
            // also opens where the separator is '/'.
            var map = new ExeConfigurationFileMap { ExeConfigFilename = _TempASConfig.ASConfigPath.Replace('\\', System.IO.Path.DirectorySeparatorChar) };
            System.Configuration.Configuration asConfig = ConfigurationManager.OpenMappedExeConfiguration(map, ConfigurationUserLevel.None);
            // The server's config names its connection string in the appSettings key
            // "connectionString"; the actual string sits in connectionStrings under that name.
            _TempASConfig.ASConnectionStringName = asConfig.AppSettings.Settings["connectionString"]?.Value;
            // A missing name is looked up as an empty key, which finds no entry, so the next check
            // throws instead of a null reference appearing later.
            ConnectionStringSettings connection = asConfig.ConnectionStrings.ConnectionStrings[_TempASConfig.ASConnectionStringName ?? string.Empty];
            if (connection == null)
            {
                throw new ConfigurationErrorsException($"{map.ExeConfigFilename}: chybí připojovací řetězec '{_TempASConfig.ASConnectionStringName}'.");
            }
            _TempASConfig.ASConnectionString = connection.ConnectionString;
            _TempASConfig.ASProviderName = connection.ProviderName;
            // The load asks the customer (Zakaznik) before it shows the tasks, so the database is connected here.
            _TempASConfig.ToConnect();
        }

        /// <summary>Shows the tasks of the server's database.</summary>
        private void Setting()
        {
            Text = $"Nastavení aplikačního serveru {_TempASConfig.ASName}";
            // Customer name followed by the connection string with its password hidden.
            L_AS.Text = _TempASConfig.NazevZakaznik + _TempASConfig.ASConnectionStringhiddenPassword;
            _NastaveniTypuEmailuPrijemcu();
            // The grid must be bound first: the group list, the default task code and
            // NastaveniVybraneUlohy all read _Ulohy.
            RGV_Ulohy_DataBind(_TempASConfig);
            cbSkupina.Items.Clear();
            // Groups are trimmed, blanks dropped, duplicates merged and sorted; for example " A",
            // "A " and null give the single entry "A".
            cbSkupina.Items.AddRange(_Ulohy.Select(x => x.Skupina?.Trim()).Where(x => !string.IsNullOrEmpty(x)).Distinct().OrderBy(x => x).Cast<object>().ToArray());
            btnStartOrStop.Text = _StavAS() == System.ServiceProcess.ServiceControllerStatus.Running ? "Zastavit AS" : "Spustit AS";
            // With no task selected yet, the lowest code is chosen. On a later refresh the
            // previous code is kept even if that task has gone, and then no task is shown.
            if (_TempKod <= 0 && _Ulohy.Count > 0)
            {
                _TempKod = _Ulohy.Min(x => x.CisKod);
            }
            // NastaveniVybraneUlohy clears this flag again, so the change events raised while the
            // controls are filled don't show the warning.
            _ZmenaVyberuUlohy = true;
            NastaveniVybraneUlohy();
            // A fresh load discards any pending-change warning.
            ZobrazitUpozorneniNaZmenu(false, ZmenaNastaveniAkce.UlozitZmeny);
        }

        /// <summary>Shows or hides the warning that the settings were changed and what is left to do.</summary>
        private void ZobrazitUpozorneniNaZmenu(bool aZobrazit, ZmenaNastaveniAkce aAkce)
        {
            // Values written by the form itself while it loads or shows a task are no change.
            if (aZobrazit && (_IsLoad || _ZmenaVyberuUlohy))
            {
                return;
            }
            // UlozitZmeny asks the user to save; any other action says the change takes effect
            // only after the server restarts.
            LBL_UpozorneniNaZmenu.Text = aAkce == ZmenaNastaveniAkce.UlozitZmeny
                ? "Nastavení úlohy bylo změněno. Změny uložte."
                : "Změna se projeví po restartu aplikačního serveru.";
            LBL_UpozorneniNaZmenu.Visible = aZobrazit;
        }

        private void Nastaveni_Changed(object sender, EventArgs e)
        {
            ZobrazitUpozorneniNaZmenu(true, ZmenaNastaveniAkce.UlozitZmeny);
        }

        private void DGV_Ulohy_CellValueChanged(object sender, DataGridViewCellEventArgs e)
        {
            ZobrazitUpozorneniNaZmenu(true, ZmenaNastaveniAkce.UlozitZmeny);
        }

        /// <summary>The web service settings belong to the KS webAPI (73); the other services have none here.</summary>
        private void _ShowControls_NastaveniWS(int aKod)
        {
            // Each of these controls is visible or enabled only for task 73.
            L_VerzeWebAPI.Visible = aKod == 73;
            btnSpravaUziv.Visible = aKod == 73;
            btnWebAPIPristup.Visible = aKod == 73;
            BTN_WebAPI_RowPermit.Enabled = aKod == 73;
        }

        /// <summary>Whether the newest message of the task ended in an error.</summary>
        private bool _IsChyba(int aKod)
        {
            try
            {
                // The parameter is sent as Int32 here, while other queries on cis_notifikaci pass
                // the code as Int16.
                var par = new ParametryPrikazu { new VelmeZo("kod", DbType.Int32, aKod) };
                // The newest message is the one with the highest id among the messages whose
                // notification has this task type.
                using (IDataReader dr = SqlPrikaz.ExecuteReader("SELECT z.chyba FROM zpravy z, zpr_notif n WHERE z.notif_id = n.id AND n.typ = @kod ORDER BY z.id DESC", par))
                {
                    // A task counts as failed only when a message exists and its chyba column is
                    // not blank; a task with no messages returns false.
                    return dr.Read() && !string.IsNullOrWhiteSpace(GetNullOrData.GetString(dr, "chyba", true));
                }
            }
            catch (Exception ex)
            {
                // A failed query is logged and treated as no error, so one broken task doesn't
                // stop the grid from loading.
                ASSMAudit.Write(ex);
                return false;
            }
        }

        private DateTime? GetPristiSpusteni(bool aSpusteno, CisNotificationConfig aUloha)
        {
            // Inactive tasks have no next run, and the grid shows an empty cell for them.
            if (!aSpusteno)
            {
                return null;
            }
#pragma warning disable CS0612
            return ASTimer.GetPristiSpusteni(aUloha.CisKod, aUloha.PrvniSpusteni, aUloha.TypPeriody, aUloha.Perioda, aUloha.CisPrioritaMs);
#pragma warning restore CS0612
        }

        /// <summary>Fills the controls with the settings of the task.</summary>
        private void DisplayNotifikace(CisNotificationConfig aUloha)
        {
            // With no selected task, the controls keep whatever they showed before.
            if (aUloha == null)
            {
                return;
            }
            tbPrioritaNotif.Text = aUloha.CisPrioritaMs.ToString();
            cbSkupina.Text = aUloha.Skupina?.Trim() ?? string.Empty;
            _skupina = cbSkupina.Text;
            // The period type is matched against the combo codes (S, MIN, H, …) ignoring case and
            // surrounding spaces; when nothing matches, FirstOrDefault gives null.
            comPeriodaTyp.SelectedItem = comPeriodaTyp.Items.Cast<ComboboxItem>().FirstOrDefault(x => string.Equals((string)x.Value, aUloha.TypPeriody?.Trim(), StringComparison.OrdinalIgnoreCase));
            tbPerioda.Text = aUloha.Perioda?.ToString() ?? string.Empty;
            dtpPrvniSpusteni.Checked = aUloha.PrvniSpusteni.HasValue;
            // When the task has no first run, the picker is unchecked and Now fills its value only
            // so that it shows a date.
            dtpPrvniSpusteni.Value = aUloha.PrvniSpusteni ?? DateTime.Now;

            // The recipient e-mail types come from the table itself rather than from AsConfig, so
            // the combos always show what is currently stored.
            string typy = SqlPrikaz.ExecuteScalarString("SELECT typ_email_prij FROM cis_notifikaci WHERE kod = @kod", new ParametryPrikazu { new VelmeZo("kod", DbType.Int16, aUloha.CisKod) }, string.Empty);
            // The stored list is comma-separated in priority order. For example "A,B" puts A in
            // the first combo, B in the second and the empty entry in the third; an empty value
            // splits into one empty string.
            string[] typEmailu = (typy ?? string.Empty).Split(',');
            ComboBox[] combos = { cbTypEmailuPrijemce1, cbTypEmailuPrijemce2, cbTypEmailuPrijemce3 };
            for (int i = 0; i < combos.Length; i++)
            {
                combos[i].SelectedItem = i < typEmailu.Length ? typEmailu[i].Trim() : string.Empty;
            }

            DataTable parametry = new DataTable("Parametry");
            parametry.Columns.Add("Cislo", typeof(int));
            parametry.Columns.Add("Vyznam", typeof(string));
            parametry.Columns.Add("Hodnota", typeof(string));
            for (int i = 1; i <= 10; i++)
            {
                // CisVyznam01 to CisVyznam10 are read by reflection. A parameter gets a row only
                // when it has a meaning, so the grid may show fewer than ten rows, and Cislo keeps
                // the real parameter number.
                string vyznam = (string)typeof(CisNotificationConfig).GetProperty($"CisVyznam{i:00}").GetValue(aUloha);
                if (!string.IsNullOrEmpty(vyznam))
                {
                    parametry.Rows.Add(i, vyznam, typeof(CisNotificationConfig).GetProperty($"CisSpecifikum{i:00}").GetValue(aUloha));
                }
            }
            // Accepting here marks the loaded values as unchanged, so that btnSave_Click's
            // GetChanges(Modified) returns only the rows the user edited.
            parametry.AcceptChanges();
            DGV_Ulohy.DataSource = parametry;
        }

        /// <summary>Writes the settings of the selected task to cis_notifikaci.</summary>
        private void btnSave_Click(object sender, EventArgs e)
        {
            try
            {
                // Nothing is saved when no task is selected.
                if (_TempUloha == null)
                {
                    return;
                }
                short kod = _TempUloha.CisKod;
                // A priority that isn't a whole number aborts the save before anything is written;
                // the catch below shows the message.
                if (!int.TryParse(tbPrioritaNotif.Text.Trim(), out int priorita))
                {
                    throw new FormatException("Priorita musí být celé číslo.");
                }
                // An empty period is stored as NULL; a non-numeric one aborts the save.
                decimal? perioda = null;
                if (tbPerioda.Text.Trim().Length > 0)
                {
                    if (!decimal.TryParse(tbPerioda.Text.Trim(), out decimal p))
                    {
                        throw new FormatException("Perioda musí být číslo.");
                    }
                    perioda = p;
                }
                // Blank combos keep their places except at the end. For example A, blank, blank
                // joins to "A,," and is trimmed to "A", while blank, B, blank gives ",B". An
                // all-blank result is stored as NULL.
                string typy = string.Join(",", new[] { cbTypEmailuPrijemce1, cbTypEmailuPrijemce2, cbTypEmailuPrijemce3 }.Select(x => x.SelectedItem as string ?? string.Empty)).TrimEnd(',');
                var par = new ParametryPrikazu
                {
                    new VelmeZo("priorita", DbType.Int32, priorita),
                    new VelmeZo("typ_periody", DbType.String, (comPeriodaTyp.SelectedItem as ComboboxItem)?.Value),
                    new VelmeZo("perioda", DbType.Decimal, perioda),
                    new VelmeZo("spustit", DbType.String, dtpPrvniSpusteni.Checked ? AlriDor.Funkce.F_DateTime.DateTimeToString17(dtpPrvniSpusteni.Value) : null),
                    new VelmeZo("skupina", DbType.String, string.IsNullOrWhiteSpace(_skupina) ? null : _skupina.Trim()),
                    new VelmeZo("typ_email_prij", DbType.String, typy.Length == 0 ? null : typy),
                    new VelmeZo("kod", DbType.Int16, kod)
                };
                // The main settings are written first; if this update fails, no parameter is
                // written either.
                SqlPrikaz.ExecuteNonQuery("UPDATE cis_notifikaci SET priorita = @priorita, typ_periody = @typ_periody, perioda = @perioda, spustit = @spustit, skupina = @skupina, typ_email_prij = @typ_email_prij WHERE kod = @kod", false, par);

                // A cell still being edited is committed to the DataTable first, otherwise its
                // change would be missing from GetChanges.
                DGV_Ulohy.EndEdit();
                if (DGV_Ulohy.DataSource != null)
                {
                    BindingContext[DGV_Ulohy.DataSource].EndCurrentEdit();
                }
                if (DGV_Ulohy.DataSource is DataTable parametry && parametry.GetChanges(DataRowState.Modified) is DataTable zmeny)
                {
                    foreach (DataRow row in zmeny.Rows)
                    {
                        int cislo = (int)row["Cislo"];
                        // Parameters listed in _KodovaneSpecifikum for this task code are skipped.
                        // For example an edited parameter 4 of task 102 is never written.
                        if (_KodovaneSpecifikum.TryGetValue(cislo, out int[] kody) && kody.Contains(kod))
                        {
                            continue;
                        }
                        string hodnota = row["Hodnota"] as string;
                        // Cislo only comes from the 1 to 10 loop in DisplayNotifikace, which is
                        // what makes it part of the column name; an empty cell is stored as NULL.
                        SqlPrikaz.ExecuteNonQuery($"UPDATE cis_notifikaci SET specifikum_{cislo} = @hodnota WHERE kod = @kod", false, new ParametryPrikazu
                        {
                            new VelmeZo("hodnota", DbType.String, string.IsNullOrEmpty(hodnota) ? null : hodnota),
                            new VelmeZo("kod", DbType.Int16, kod)
                        });
                    }
                }

                // Rebinding reloads the saved values; the flag then keeps the re-display from
                // raising the warning.
                RGV_Ulohy_DataBind(_TempASConfig);
                _ZmenaVyberuUlohy = true;
                NastaveniVybraneUlohy();
                // The restart warning is shown only while the service runs, since a stopped
                // service picks up the new settings when it next starts.
                ZobrazitUpozorneniNaZmenu(_StavAS() == System.ServiceProcess.ServiceControllerStatus.Running, ZmenaNastaveniAkce.RestartAS);
            }
            catch (Exception ex)
            {
                ASSMAudit.Write(ex);
                MessageBox.Show("Nastavení úlohy se nepodařilo uložit.\r\n\r\n" + ex.Message);
            }
        }

        private void btnRefresh_Click(object sender, EventArgs e)
        {
            try
            {
                // Setting reloads everything from the database and discards unsaved edits in the
                // detail controls.
                Setting();
            }
            catch (Exception ex)
            {
                ASSMAudit.Write(ex);
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>A task runs while its priority (the period of its timer in seconds) is above zero.</summary>
        private void btnActionStartStopNotif_Click(object sender, EventArgs e)
        {
            if (_TempUloha == null)
            {
                return;
            }
            // A running task (priority above zero) is deactivated by writing 0. An inactive task
            // gets the number typed in the priority box, or 60 when that isn't a positive integer.
            // For example an inactive task with "15" gets 15, and one with "abc" or "0" gets 60.
            int priorita = 0;
            if (_TempUloha.CisPrioritaMs <= 0 && (!int.TryParse(tbPrioritaNotif.Text.Trim(), out priorita) || priorita <= 0))
            {
                priorita = 60;
            }
            SqlPrikaz.ExecuteNonQuery("UPDATE cis_notifikaci SET priorita = @priorita WHERE kod = @kod", false, new ParametryPrikazu
            {
                new VelmeZo("priorita", DbType.Int32, priorita),
                new VelmeZo("kod", DbType.Int16, _TempUloha.CisKod)
            });
            // Rebinding refreshes the status icon and the activate/deactivate caption for the
            // selected task.
            RGV_Ulohy_DataBind(_TempASConfig);
            _ZmenaVyberuUlohy = true;
            NastaveniVybraneUlohy();
            ZobrazitUpozorneniNaZmenu(_StavAS() == System.ServiceProcess.ServiceControllerStatus.Running, ZmenaNastaveniAkce.RestartAS);
        }

        private void btnStartOrStop_Click(object sender, EventArgs e)
        {
            try
            {
                using (var service = new System.ServiceProcess.ServiceController(_TempASConfig.ASName))
                {
                    if (service.Status == System.ServiceProcess.ServiceControllerStatus.Running)
                    {
                        service.Stop();
                        // Each wait stops after 60 seconds and throws if the service hasn't
                        // reached the state, which ends in the catch below.
                        service.WaitForStatus(System.ServiceProcess.ServiceControllerStatus.Stopped, TimeSpan.FromSeconds(60));
                    }
                    else
                    {
                        service.Start();
                        service.WaitForStatus(System.ServiceProcess.ServiceControllerStatus.Running, TimeSpan.FromSeconds(60));
                    }
                }
                // The caption is read back from the service instead of assumed, because the start
                // or stop may not have taken effect.
                btnStartOrStop.Text = _StavAS() == System.ServiceProcess.ServiceControllerStatus.Running ? "Zastavit AS" : "Spustit AS";
                // Starting or stopping the service makes any pending restart warning obsolete.
                ZobrazitUpozorneniNaZmenu(false, ZmenaNastaveniAkce.RestartAS);
            }
            catch (Exception ex)
            {
                ASSMAudit.Write(ex);
                MessageBox.Show("Službu aplikačního serveru se nepodařilo spustit ani zastavit.\r\n\r\n" + ex.Message);
            }
        }

        /// <summary>The state of the server's service; stopped where no service manager knows it.</summary>
        private System.ServiceProcess.ServiceControllerStatus _StavAS()
        {
            try
            {
                using (var service = new System.ServiceProcess.ServiceController(_TempASConfig.ASName))
                {
                    return service.Status;
                }
            }
            catch (Exception)
            {
                // Any failure to read the status, such as an unknown service name, is reported as
                // Stopped, so the caption offers to start it.
                return System.ServiceProcess.ServiceControllerStatus.Stopped;
            }
        }

        private void NastaveniAs_Load(object sender, EventArgs e)
        {
            try
            {
                int x = ConfigurationManager.AppSettings.Count;
                DGV_Ulohy.AutoGenerateColumns = false;

                // Stays true until Setting has run, so that the initial filling of controls shows
                // no warning.
                _IsLoad = true;

                RGV_Ulohy.TableElement.RowHeight = 23;
                RGV_Ulohy.TableElement.TableHeaderHeight = 23;

                RGV_Ulohy.EnableFiltering = true;
                ((GridViewTemplate)RGV_Ulohy.MasterTemplate).ShowHeaderCellButtons = true;
                ((GridViewTemplate)RGV_Ulohy.MasterTemplate).ShowFilteringRow = false;

                // initialize the new grid column
                GridViewImageColumn imageColumnChyba = new GridViewImageColumn
                {
                    Name = "StavImg",
                    FieldName = "StavImg",
                    HeaderText = "Stav",
                    ImageLayout = ImageLayout.None,
                    Width = 70,
                    AllowResize = false,
                    AllowSort = false,
                    AllowFiltering = false
                };

                // add it to the grid view columns so it takes effect
                ((GridViewTemplate)RGV_Ulohy.MasterTemplate).Columns.Insert(1, imageColumnChyba);

                // Must run before Setting and before any query, because it sets up the connection
                // that they use.
                InitializeInstance();
                CBX_PeriodaTyp_Setting();
                // The web-service box takes the place of the start box; NastaveniVybraneUlohy
                // shows exactly one of the two.
                GB_NastaveniWS.Location = GB_Spusteni.Location;

                dateTimePicker1.Visible = false;
                rbIhned.Visible = false;
                rbVCase.Visible = false;

                P_PeriodaSpousteni.Location = new Point(0, P_PeriodaSpousteni.Location.Y);

                // These buttons appear only for particular customers, which Zakaznik can tell once
                // InitializeInstance has connected.
                CBX_NewTemplate.Visible = Zakaznik.IsCurrent("JALLEREX");
                BTN_WebAPI_RowPermit.Visible = Zakaznik.IsCurrent("LANVIVEL") || Zakaznik.IsCurrent("MELRETIA_VZOR");
                Setting();

                ActiveControl = DGV_Ulohy;
                // Cleared only if no step threw; after an exception the flag stays set and no
                // change warning appears until the form is reopened.
                _IsLoad = false;

                ToolTip tt = new ToolTip
                {
                    AutoPopDelay = 5000,
                    InitialDelay = 1000,
                    ReshowDelay = 500,
                    ShowAlways = true
                };

                tt.SetToolTip(cbTypEmailuPrijemce1, "Výchozí typ e-mailu příjemce");
                tt.SetToolTip(cbTypEmailuPrijemce2, "1. náhradní typ");
                tt.SetToolTip(cbTypEmailuPrijemce3, "2. náhradní typ");
            }
            catch (Exception ex)
            {
                // The message includes the whole inner exception, not only its message, so
                // connection or config errors show their detail.
                string message = "Chyba pří načítání dat!\r\n\r\n" + ex.Message;
                if (ex.InnerException != null)
                {
                    message = $"{message} {ex.InnerException}";
                }
                MessageBox.Show(message);
            }
        }

        /// <summary>
        /// Nastavení spouštění vybrané úlohy
        /// </summary>
        private void NastaveniVybraneUlohy()
        {
            try
            {
                int _kodUlohy = _TempKod;
                // The code is copied before the lookup; when no task has it, _TempUloha becomes
                // null and the detail controls keep their old values.
                _TempUloha = _Ulohy.FirstOrDefault(x => x.CisKod == _kodUlohy);

                // For one customer, tasks 19 and 67 have a fixed period that can't be edited here.
                if (Zakaznik.IsCurrent("BRIVONIA_GROUP") && (_kodUlohy == 19 || _kodUlohy == 67))
                {
                    comPeriodaTyp.Enabled = false;
                    tbPerioda.ReadOnly = true;
                    tbPerioda.Enabled = false;
                }
                else
                {
                    comPeriodaTyp.Enabled = true;
                    tbPerioda.ReadOnly = false;
                    tbPerioda.Enabled = true;
                }

                // For tasks 10, 68, 76 and 100 the priority can't be changed, so these tasks can't
                // be activated or deactivated from this form.
                if (_kodUlohy == 10 || _kodUlohy == 68 || _kodUlohy == 76 || _kodUlohy == 100)
                {
                    btnActionStartStopNotif.Enabled = false;
                    tbPrioritaNotif.Enabled = false;
                }
                else
                {
                    btnActionStartStopNotif.Enabled = true;
                    tbPrioritaNotif.Enabled = true;
                }

                if (_kodUlohy == 73)
                {
                    string verzeWebAPI = string.Empty;
                    CyviLor cyviLor = new CyviLor();

                    if (cyviLor.IsWebAPIWriter)
                    {
                        verzeWebAPI = "KS webAPI Writer";
                    }
                    else if (cyviLor.IsWebAPIReader)
                    {
                        verzeWebAPI = "KS webAPI Reader";
                    }
                    else if (cyviLor.IsWebAPIFree)
                    {
                        verzeWebAPI = "KS webAPI Free";
                    }

                    // The connector flag is appended to the version text; for example the writer
                    // and connector flags together give the writer text, a comma and the connector
                    // text.
                    if (cyviLor.IsConnector)
                    {
                        if (verzeWebAPI.Length > 0)
                        {
                            verzeWebAPI += ", ";
                        }
                        verzeWebAPI += "Konektor";
                    }

                    L_VerzeWebAPI.Text = verzeWebAPI;
                }

                // Tasks 7, 8, 9, 73 and 83 show the web-service box in place of the scheduling
                // box.
                GB_NastaveniWS.Visible = _kodUlohy == 7 || _kodUlohy == 8 || _kodUlohy == 9 || _kodUlohy == 73 || _kodUlohy == 83;
                GB_Spusteni.Visible = !GB_NastaveniWS.Visible;

                _ShowControls_NastaveniWS(_kodUlohy);

                var t = _TempUloha;

                // A priority above zero means the task is active, which matches the Spusteno
                // column of the grid.
                if (t != null && t.CisPrioritaMs > 0)
                {
                    btnActionStartStopNotif.Text = "Deaktivovat vybranou úlohu";
                    L_StavUlohy.Text = "Aktivní";
                    L_StavUlohy.ForeColor = Color.LimeGreen;
                }
                else if (t != null)
                {
                    btnActionStartStopNotif.Text = "Aktivovat vybranou úlohu";
                    L_StavUlohy.Text = "Neaktivní";
                    L_StavUlohy.ForeColor = Color.Gray;
                }

                DisplayNotifikace(t);

                _ZmenaVyberuUlohy = false;
            }
            catch (Exception ex)
            {
                ASSMAudit.Write(ex);
                MessageBox.Show(ex.Message);
            }
        }

        private void _NastaveniTypuEmailuPrijemcu()
        {
            // The three combos share one list, so that any type can be the default or either
            // fallback.
            cbTypEmailuPrijemce1.Items.Clear();
            cbTypEmailuPrijemce2.Items.Clear();
            cbTypEmailuPrijemce3.Items.Clear();

            List<string> typyEm = new List<string>();
            // vychozi zakladni typy emailu
            typyEm.Add(string.Empty);
            typyEm.Add("E-mail do práce");
            typyEm.Add("E-mail domů");
            typyEm.Add("E-mail výpl.lístek");

            // typy emailu z telefonu
            using (IDataReader dr = SqlPrikaz.ExecuteReader("SELECT DISTINCT tel_kam FROM telefony WHERE tel_kam LIKE '%-mail%' ORDER BY 1"))
            {
                while (dr.Read())
                {
                    string typEmailu = GetNullOrData.GetString(dr, "tel_kam", true);
                    if (!typyEm.Contains(typEmailu))
                    {
                        typyEm.Add(typEmailu);
                    }
                }
            }

            foreach (string item in typyEm)
            {
                cbTypEmailuPrijemce1.Items.Add(item);
                cbTypEmailuPrijemce2.Items.Add(item);
                cbTypEmailuPrijemce3.Items.Add(item);
            }
        }

        private void CBX_PeriodaTyp_Setting()
        {
            // The Value codes are stored in typ_periody; DisplayNotifikace matches them back
            // ignoring case.
            ComboboxItem cS = new ComboboxItem
            {
                Text = "Vteřina",
                Value = "S"
            };

            ComboboxItem cMIN = new ComboboxItem
            {
                Text = "Minuta",
                Value = "MIN"
            };

            ComboboxItem cH = new ComboboxItem
            {
                Text = "Hodina",
                Value = "H"
            };

            ComboboxItem cD = new ComboboxItem
            {
                Text = "Den",
                Value = "D"
            };

            ComboboxItem cT = new ComboboxItem
            {
                Text = "Týden",
                Value = "T"
            };

            ComboboxItem cM = new ComboboxItem
            {
                Text = "Měsíc",
                Value = "M"
            };

            ComboboxItem cC = new ComboboxItem
            {
                Text = "Čtvrtletí",
                Value = "C"
            };

            ComboboxItem cP = new ComboboxItem
            {
                Text = "Pololetí",
                Value = "P"
            };

            ComboboxItem cR = new ComboboxItem
            {
                Text = "Rok",
                Value = "R"
            };
            comPeriodaTyp.Items.Clear();
            // The items appear in order from the shortest period to the longest.
            comPeriodaTyp.Items.AddRange(new object[] {  cS,cMIN, cH, cD, cT, cM, cC, cP, cR});

        }

        private void dateTimePicker1_ValueChanged(object sender, EventArgs e)
        {
            ZobrazitUpozorneniNaZmenu(true, ZmenaNastaveniAkce.UlozitZmeny);
        }

        private void LBL_UpozorneniNaZmenu_VisibleChanged(object sender, EventArgs e)
        {
        }

        private void btnSave_MouseUp(object sender, MouseEventArgs e)
        {
            // Focus ends on the task grid, whose SelectionChanged handler acts only while it has
            // focus.
            DGV_Ulohy.Focus();
            RGV_Ulohy.Focus();
        }

        private void btnRefresh_MouseUp(object sender, MouseEventArgs e)
        {
            DGV_Ulohy.Focus();
            RGV_Ulohy.Focus();
        }

        private void btnStartOrStop_MouseUp(object sender, MouseEventArgs e)
        {
            DGV_Ulohy.Focus();
            RGV_Ulohy.Focus();
        }

        private void btnActionStartStopNotif_MouseUp(object sender, MouseEventArgs e)
        {
            DGV_Ulohy.Focus();
            RGV_Ulohy.Focus();
        }

        private void DGV_Ulohy_SetFocus(object sender, MouseEventArgs e)
        {
            DGV_Ulohy.Focus();
            RGV_Ulohy.Focus();
        }

        private void btnSpravaUziv_Click(object sender, EventArgs e)
        {
            DGV_Ulohy.Focus();
            RGV_Ulohy.Focus();
            SpravaUzivateluWS spravaUzivatelu = new SpravaUzivateluWS();
            spravaUzivatelu.ShowDialog();
        }

        private void btnWebAPIPristup_Click(object sender, EventArgs e)
        {
            DGV_Ulohy.Focus();
            RGV_Ulohy.Focus();
            CyviLor_Permissions CyviLor_Permissions = new CyviLor_Permissions();
            CyviLor_Permissions.ShowDialog();
        }

        private void BTN_WebAPI_RowPermit_Click(object sender, EventArgs e)
        {
            DGV_Ulohy.Focus();
            RGV_Ulohy.Focus();
            CyviLor_RowPermission CyviLor_RowPermission = new CyviLor_RowPermission();
            CyviLor_RowPermission.ShowDialog();
        }

        private void CBX_NewTemplate_CheckedChanged(object sender, EventArgs e)
        {
            // Only stores the checkbox state in _newTemplate.
            _newTemplate = ((CheckBox)sender).Checked;
        }

        private void RGV_Ulohy_DataBind(AsConfig aASConfig)
        {
            _Ulohy.Clear();
            // Reloads the task list from the database before the grid is rebuilt.
            aASConfig.SetCisNotificationConfig(false);
            var cisNotificationConfig = aASConfig.CisNotificationConfig.OrderBy(x => x.CisKod).ToList();

            DataTable dt = new DataTable("SeznamUloh");
            dt.Columns.Add("Kod", typeof(System.Int16));
            dt.Columns.Add("Nazev", typeof(string));
            dt.Columns.Add("Spusteno", typeof(bool));
            dt.Columns.Add("PristiSpusteni", typeof(DateTime));
            dt.Columns.Add("Chyba", typeof(bool));
            dt.Columns.Add("StavImg", typeof(Image));
            dt.Columns.Add("StavValue", typeof(System.Int16));
            dt.Columns.Add("Skupina", typeof(string));

            foreach (CisNotificationConfig item in cisNotificationConfig)
            {
                // Null entries and task 99 are never listed, so they can't be selected.
                if (item != null && item.CisKod != 99)
                {
                    _Ulohy.Add(item);
                    // Each listed task is assigned in turn, so afterwards this holds the last
                    // task; NastaveniVybraneUlohy resets it from _TempKod.
                    _TempUloha = item;

                    short stav = 0;
                    var spusteno = item.CisPrioritaMs > 0;
                    // One query per task; a query error counts as no error.
                    var chyba = _IsChyba(item.CisKod);
                    DateTime? pristiSpusteni = GetPristiSpusteni(spusteno, item);

                    // An inactive task gets a blank 16×16 image and StavValue 0. Active tasks get
                    // -1 with the red icon when their last message failed, otherwise 1 with the
                    // green icon; RGV_Ulohy_Sort orders by this value.
                    Image img = new Bitmap(16, 16);

                    if (spusteno)
                    {
                        if (chyba)
                        {
                            img = ASSeanceManager.Properties.Resources.Attention_red;
                            stav = -1;
                        }
                        else
                        {
                            img = ASSeanceManager.Properties.Resources.Ok_green;
                            stav = 1;
                        }
                    }

                    dt.Rows.Add((Int16)item.CisKod, item.CisNazev.Trim(), spusteno, pristiSpusteni, chyba, img, stav, item.Skupina);
                }
            }

            RGV_Ulohy.DataSource = dt;

            // The previously selected task is reselected by comparing its code as text; when that
            // task has gone, the current row stays where the grid put it.
            int kod = _TempKod;
            if (kod > 0)
            {
                GridViewRowInfo row = RGV_Ulohy.Rows.FirstOrDefault(x => x.Cells["Kod"].Value.ToString().Equals(kod.ToString()));
                if (row != null)
                {
                    RGV_Ulohy.CurrentRow = row;
                }                
            }
        }

        private void RGV_Ulohy_CellFormatting(object sender, CellFormattingEventArgs e)
        {
            int row = e.RowIndex;
            // Active tasks are bold and black, inactive ones regular and dim gray; the current row
            // is white in both cases.
            if ((bool)RGV_Ulohy.Rows[row].Cells["Spusteno"].Value)
            {
                e.CellElement.Font = new Font(FontFamily.GenericSansSerif, 9, FontStyle.Bold);
                if (e.CellElement.RowElement.IsCurrent)
                {
                    e.CellElement.ForeColor = Color.White;
                }
                else
                {
                    e.CellElement.ForeColor = Color.Black;
                }
            }
            else
            {
                e.CellElement.Font = new Font(FontFamily.GenericSansSerif, 9, FontStyle.Regular);
                if (e.CellElement.RowElement.IsCurrent)
                {
                    e.CellElement.ForeColor = Color.White;
                }
                else
                {
                    e.CellElement.ForeColor = Color.DimGray;
                }
            }
        }

        private void RGV_Ulohy_RowFormatting(object sender, RowFormattingEventArgs e)
        {
            // Sets the row text to red; RGV_Ulohy_CellFormatting then sets the colour of each
            // cell.
            e.RowElement.ForeColor = Color.Red;
        }

        private void RGV_Ulohy_SelectionChanged(object sender, EventArgs e)
        {
            try
            {
                // Only user selections count; rows made current by code while the grid doesn't
                // have focus leave the selected task unchanged.
                if (RGV_Ulohy.Focused)
                {
                    GridViewRowInfo row = null;
                    GridViewSelectedRowsCollection selectedRows = RGV_Ulohy.SelectedRows;
                    if (selectedRows.Count > 0)
                    {
                        row = selectedRows[0];
                    }

                    if (row == null)
                    {
                        return;
                    }

                    if (row.Index < 0)
                    {
                        return;
                    }

                    if (_TempASConfig == null)
                    {
                        return;
                    }

                    if (RGV_Ulohy.Rows.Count == 0)
                    {
                        return;
                    }

                    _ZmenaVyberuUlohy = true;

                    // A code that won't parse gives 0, which matches no task, so the details
                    // aren't refreshed.
                    int.TryParse(row.Cells["Kod"].Value.ToString(), out int _kod);
                    _TempKod = _kod;
                    NastaveniVybraneUlohy();

                    // Picking another task discards the warning for the previous one; its unsaved
                    // edits are lost.
                    ZobrazitUpozorneniNaZmenu(false, ZmenaNastaveniAkce.UlozitZmeny);
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        private void RGV_Ulohy_CellClick(object sender, GridViewCellEventArgs e)
        {
            if (e.Row == RGV_Ulohy.MasterView.TableHeaderRow)
            {
                if (e.ColumnIndex > -1)
                {
                    // Clicking the same header again flips the direction; a new header starts
                    // ascending. For example StavImg, StavImg, Kod gives descending, ascending,
                    // then ascending.
                    if (e.ColumnIndex == _UlohySortColumnIndex)
                    {
                        if (_UlohySortDirection == ListSortDirection.Descending)
                        {
                            _UlohySortDirection = ListSortDirection.Ascending;
                        }
                        else
                        {
                            _UlohySortDirection = ListSortDirection.Descending;
                        }
                    }
                    else
                    {
                        _UlohySortColumnIndex = e.ColumnIndex;
                        _UlohySortDirection = ListSortDirection.Ascending;
                    }
                    RGV_Ulohy_Sort(e.ColumnIndex, _UlohySortDirection);
                }
            }
        }

        /// <summary>
        /// Setridedi sloupce dle kolekce SortDescriptors
        /// </summary>
        /// <param name="aColumnIndex"></param>
        /// <param name="aSortDirection"></param>
        private void RGV_Ulohy_Sort(int aColumnIndex, ListSortDirection aSortDirection)
        {
            string columnName = RGV_Ulohy.Columns[aColumnIndex].Name;
            // Only the status column is sorted here; for any other column this method does
            // nothing.
            if (columnName == "StavImg")
            {
                // Active tasks always come first. Within them StavValue follows the chosen
                // direction, so ascending puts errors (-1) before OK (1), and code breaks ties.
                SortDescriptor _sortDescriptorSpusteno = new SortDescriptor
                {
                    PropertyName = "Spusteno",
                    Direction = ListSortDirection.Descending
                };
                SortDescriptor _sortDescriptorStav = new SortDescriptor
                {
                    PropertyName = "StavValue",
                    Direction = aSortDirection
                };
                SortDescriptor _sortDescriptorKod = new SortDescriptor
                {
                    PropertyName = "Kod",
                    Direction = ListSortDirection.Ascending
                };


                ((GridViewTemplate)RGV_Ulohy.MasterTemplate).SortDescriptors.Clear();
                ((GridViewTemplate)RGV_Ulohy.MasterTemplate).SortDescriptors.Add(_sortDescriptorSpusteno);
                ((GridViewTemplate)RGV_Ulohy.MasterTemplate).SortDescriptors.Add(_sortDescriptorStav);
                ((GridViewTemplate)RGV_Ulohy.MasterTemplate).SortDescriptors.Add(_sortDescriptorKod);
            }
        }

        private void button1_Click(object sender, EventArgs e)
        {
            // Selects task 69 directly and shows its details; the row is looked up by comparing
            // codes as text.
            _TempKod = 69;
            GridViewRowInfo row = RGV_Ulohy.Rows.FirstOrDefault(x => x.Cells["Kod"].Value.ToString().Equals(_TempKod.ToString()));
            RGV_Ulohy.CurrentRow = row;
            NastaveniVybraneUlohy();

        }

        private void cbSkupina_TextChanged(object sender, EventArgs e)
        {
            var cb = (System.Windows.Forms.ComboBox)sender;
            var _value = cb.Text;
            _skupina = _value;
            // Only a visible combo raises the warning; a change made while DisplayNotifikace fills
            // it is suppressed by _ZmenaVyberuUlohy.
            if (cb.Visible)
            {
                ZobrazitUpozorneniNaZmenu(true, ZmenaNastaveniAkce.UlozitZmeny);
            }
        }

        private void cbSkupina_TabIndexChanged(object sender, EventArgs e)
        {
            // Stores the text and raises the warning in the same way as the TextChanged handler.
            var cb = (System.Windows.Forms.ComboBox)sender;
            var _value = cb.Text;
            _skupina = _value;
            if (cb.Visible)
            {
                ZobrazitUpozorneniNaZmenu(true, ZmenaNastaveniAkce.UlozitZmeny);
            }
        }

        private void RGV_Ulohy_ViewCellFormatting(object sender, CellFormattingEventArgs e)
        {
            if (e.CellElement is GridHeaderCellElement header)
            {
                // Index 1 is where NastaveniAs_Load inserted StavImg. When the grid is sorted by
                // it, the Kod header hides its arrow, since Kod only breaks ties.
                if (_UlohySortColumnIndex == 1)
                {
                    if (e.CellElement.ColumnInfo.Name == "StavImg")
                    {
                        header.Arrow.Visibility = ElementVisibility.Visible;
                        if (_UlohySortDirection == ListSortDirection.Ascending)
                        {
                            header.Arrow.Direction = ArrowDirection.Up;
                        }

                        if (_UlohySortDirection == ListSortDirection.Descending)
                        {
                            header.Arrow.Direction = ArrowDirection.Down;
                        }
                    }

                    if (e.CellElement.ColumnInfo.Name == "Kod")
                    {
                        header.Arrow.Visibility = ElementVisibility.Hidden;
                    }
                }
                else
                {
                    if (e.CellElement.ColumnInfo.Name == "StavImg")
                    {
                        header.Arrow.Visibility = ElementVisibility.Hidden;
                    }
                }
            }
        }

        private void btnCtreateTaskTemplate_Click(object sender, EventArgs e)
        {
            try
            {
                Cursor.Current = Cursors.WaitCursor;
                DGV_Ulohy.Focus();
                RGV_Ulohy.Focus();
                // The editor gets the decrypted connection string and the provider name so that it
                // can open the server's database itself.
                string _asUncryptedConnectionString = _TempASConfig.ASUncryptedConnectionString;

                // Requires a selected task; with none, the null reference ends in the catch below.
                var _notif = ASServer.Notification.GetNotification(_TempUloha.CisKod);
                _notif.CreateTaskTemplate();

                SablonovaciSystemV2.SablonyFormV2 sablonaForm = new SablonovaciSystemV2.SablonyFormV2(_TempUloha.CisKod, _asUncryptedConnectionString, _TempASConfig.ASProviderName);
                sablonaForm.Show();
                // The refresh runs Setting, so the grid and details show the new template.
                btnRefresh.PerformClick();
                this.btnCtreateTaskTemplate.Visible = false;
                Cursor.Current = Cursors.Default;
            }
            catch (Exception ex)
            {
                MessageBox.Show("Chyba při vytváření šablony úlohy. " + ex.Message + " " + ex.InnerException?.Message);
            }
        }

        private void button1_Click_1(object sender, EventArgs e)
        {
            // The type's full name plus ".GetData" is split on dots; the method runs only when
            // exactly two parts result, that is for a type name with no namespace.
            var fullName = ASServer.Notification.GetNotification(_TempUloha.CisKod).GetType().FullName + ".GetData";
            try
            {
                string[] callee = fullName.Split('.');
                if (callee.Length == 2)
                {
                    string className = callee[0];
                    string methodName = callee[1];

                    Type t = System.Reflection.Assembly.Load("ASServer").GetType(className);
                    System.Reflection.MethodInfo method = t.GetMethod(methodName);
                    // GetData is invoked with no arguments on a new instance made through the
                    // parameterless constructor; any exception is ignored.
                    var instance = Activator.CreateInstance(t);

                    method.Invoke(instance, null);
                }
            }
            catch (Exception)
            {
            }
        }

        private async void cbxMonitorovaniDb_CheckedChanged(object sender, EventArgs e)
        {
            // The requested state is saved before the service check so that
            // _JeMonitorovaniDbVNastavenemStavu knows what to look for.
            _isDatabaseMonitoringEnabled = cbxMonitorovaniDb.Checked;
            cbxMonitorovaniDb.Text = "Krokování databáze";

            var _serviceController = new System.ServiceProcess.ServiceController(_TempASConfig.ASName);

            if (_serviceController.Status != System.ServiceProcess.ServiceControllerStatus.Running)
            {
                MessageBox.Show("Služba není spuštěna. Nelze změnit stav monitorování databáze.");
                // The handler is detached while the box is reset, otherwise resetting it would run
                // this method again and show the message twice.
                cbxMonitorovaniDb.CheckedChanged -= cbxMonitorovaniDb_CheckedChanged;
                cbxMonitorovaniDb.Checked = !cbxMonitorovaniDb.Checked;
                cbxMonitorovaniDb.CheckedChanged += cbxMonitorovaniDb_CheckedChanged;
                return;
            }

            try
            {
                cbxMonitorovaniDb.Enabled = false;
                Cursor.Current = Cursors.WaitCursor;

                // Sends the custom command; if the service has stopped in the meantime, this
                // throws into the catch below.
                _SetDatabaseMonitoring(cbxMonitorovaniDb.Checked);

                if (!_isDatabaseMonitoringEnabled)
                {
                    MessageBox.Show("Monitorování databáze bylo ukončeno. Pro opětovné zpřístupnění monitorování je potřeba opětovně povolit funkcionalitu v monitorovací konzoli aplikace PeltaTix (menu: Sytém > Diagnostika > Krokování na úrovni DB serveru).");
                    cbxMonitorovaniDb.Enabled = true;
                    // Switching monitoring off also hides the box, so it can't be switched back on
                    // from this form.
                    cbxMonitorovaniDb.Visible = false;
                    return;
                }

                // Waits up to 10 seconds without blocking the UI thread for the service to report
                // a connected session.
                bool zmenaPotvrzena = await _PockejNaZmenuMonitorovaniDbAsync(10000);

                cbxMonitorovaniDb.Enabled = true;

                Cursor.Current = Cursors.Default;

                if (!zmenaPotvrzena)
                {
                    MessageBox.Show("Změna monitorování databáze nebyla potvrzena v časovém limitu.");
                    return;
                }

                // The session name found by the poll is shown beside the caption.
                cbxMonitorovaniDb.Text += $" {_sqlApplicationName}";
            }
            catch (Exception ex)
            {
                cbxMonitorovaniDb.Enabled = true;
                Cursor.Current = Cursors.Default;
                MessageBox.Show($"Nepodařilo se změnit stav monitorování databáze.\r\n\r\n{ex.Message}");
            }
        }

        private async Task<bool> _PockejNaZmenuMonitorovaniDbAsync(int timeoutMs)
        {
            DateTime konec = DateTime.Now.AddMilliseconds(timeoutMs);
            // Checks every 500 ms until the deadline. With 10000 ms that is about 20 checks, fewer
            // if the queries themselves are slow, and it returns at the first success.
            while (DateTime.Now < konec)
            {
                if (_JeMonitorovaniDbVNastavenemStavu())
                {
                    return true;
                }
                await Task.Delay(500);
            }
            return false;
        }

        private bool _JeMonitorovaniDbVNastavenemStavu()
        {
            // Cleared first so that a failed or skipped query reads as no session.
            _sqlApplicationName = string.Empty;

            if (_isDatabaseMonitoringEnabled)
            {
                // The ## prefix makes ##KS_Monitoring a SQL Server global temporary table, which
                // other sessions on the server can see.
                var sqlScript = @"SELECT session_name
                           FROM ##KS_Monitoring
                           WHERE session_status = 'CONNECTED'";
                try
                {
                    // A query error is ignored and leaves the name empty, so the poll keeps
                    // waiting.
                    _sqlApplicationName = SqlPrikaz.ExecuteScalarString(sqlScript, string.Empty);
                }
                catch { }
                // Pokud je true, monitorování by mělo být aktivní
            }
            // Pokud není název relace přítomen, monitorování je vypnuté
            return !string.IsNullOrEmpty(_sqlApplicationName);
        }

        private void _SetDatabaseMonitoring(bool enabled)
        {
            if (!enabled)
            {
                _sqlApplicationName = string.Empty;
            }
            var _serviceController = new System.ServiceProcess.ServiceController(_TempASConfig.ASName);

            // Checked again here because the service may have stopped since the caller's check;
            // the exception reaches the caller's catch.
            if (_serviceController.Status != System.ServiceProcess.ServiceControllerStatus.Running)
            {
                throw new InvalidOperationException("Služba není spuštěna.");
            }

            // 200 switches monitoring on and 201 off, as declared by the constants at the top of
            // the class.
            _serviceController.ExecuteCommand(enabled ? _customCommandEnableDatabaseMonitoring : _customCommandDisableDatabaseMonitoring);
        }

        private (bool enabled, bool changed) _EnabledMSSQLSeance()
        {
            // Without a known session name, the general check in SqlPrikaz decides.
            if (string.IsNullOrEmpty(_sqlApplicationName))
            {
                return SqlPrikaz.EnabledMSSQLSeance();
            }

            // Quotes in the session name are doubled so that it stays inside the SQL string
            // literal.
            var _sql = $@"SELECT COUNT(session_name)
                               FROM ##KS_Monitoring WHERE session_name = '{_sqlApplicationName.Replace("'", "''")}'";

            var porov = SqlPrikaz.ExecuteScalarInt16(_sql, (short)0);

            // Both parts of the result are true when at least one row has the session name, and
            // both are false otherwise.
            if (porov > 0)
            {
                return (true, true);
            }
            else
            {
                return (false, false);
            }
        }

        protected override void Dispose(bool disposing)
        {
            // components holds the designer-created components of the form; they are disposed only
            // on an explicit dispose, not on finalisation.
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }
    }
}
