using System;
using System.Configuration;
using System.Data.Odbc;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Xunit;

namespace Backend.Tests.ASSeanceManager
{
    public class NastaveniAsTests
    {
        /// <summary>
        /// The settings form opens on the server whose ASServer.exe.config lies under the ASPath setting, lists the
        /// tasks of cis_notifikaci (68, the test of the server's run, is listed for every customer), and its Save button
        /// writes the period, its unit and the group of the selected task back to cis_notifikaci.
        /// </summary>
        [Fact(Skip = "NastaveniAs builds once 003_AlriDor (SqlPrikaz, Zakaznik, GetNullOrData), 006 (Objects, NotifInfo, ASTimer, WCFService) and 007 (ASClasses) compile")]
        public void Save_writes_the_settings_of_the_selected_task_to_cis_notifikaci()
        {
            string cs = TestDatabase.Fresh("mzdy_t008");
            TestDatabase.Execute("mzdy_t008", "INSERT INTO cis_notifikaci (kod, nazev, typ_periody, perioda, priorita) VALUES (68, 'Test běhu AS', 'MIN', 5, 10)");
            _ServerConfig(cs);
            Process xvfb = _Display();
            try
            {
                Type type = Type.GetType("ASSeanceManager.NastaveniAs, ASSeanceManager", true);
                using (var form = (Form)Activator.CreateInstance(type))
                {
                    form.Show();
                    Application.DoEvents();

                    var grid = _Field<Control>(form, "RGV_Ulohy");
                    var rows = (System.Collections.IEnumerable)grid.GetType().GetProperty("Rows").GetValue(grid);
                    Assert.Contains(rows.Cast<object>(), r => _Cell(r, "Kod").ToString() == "68");
                    Assert.Equal(68, _Field<int>(form, "_TempKod"));

                    _Field<TextBox>(form, "tbPerioda").Text = "2";
                    var unit = _Field<ComboBox>(form, "comPeriodaTyp");
                    unit.SelectedItem = unit.Items.Cast<object>().First(i => i.ToString() == "Hodina");
                    _Field<ComboBox>(form, "cbSkupina").Text = "Kontroly";
                    type.GetMethod("btnSave_Click", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(form, new object[] { null, EventArgs.Empty });
                }

                using (var connection = new OdbcConnection(cs))
                using (var command = new OdbcCommand("SELECT perioda, typ_periody, skupina, priorita FROM cis_notifikaci WHERE kod = 68", connection))
                {
                    connection.Open();
                    using (OdbcDataReader dr = command.ExecuteReader())
                    {
                        Assert.True(dr.Read());
                        Assert.Equal(2m, dr.GetDecimal(0));
                        Assert.Equal("H", dr.GetString(1).Trim());
                        Assert.Equal("Kontroly", dr.GetString(2).Trim());
                        Assert.Equal(10, dr.GetInt32(3));
                    }
                }
            }
            finally
            {
                xvfb?.Kill();
            }
        }

        private static T _Field<T>(object form, string name)
        {
            return (T)form.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(form);
        }

        private static object _Cell(object row, string name)
        {
            object cells = row.GetType().GetProperty("Cells").GetValue(row);
            object cell = cells.GetType().GetProperty("Item", new[] { typeof(string) }).GetValue(cells, new object[] { name });
            return cell.GetType().GetProperty("Value").GetValue(cell);
        }

        /// <summary>The server's config where the form looks for it: ASPath\ASServer\bin\Release\ASServer.exe.config.</summary>
        private static void _ServerConfig(string cs)
        {
            string dir = Path.Combine(ConfigurationManager.AppSettings["ASPath"], "ASServer", "bin", "Release");
            Directory.CreateDirectory(dir);
            File.WriteAllText(Path.Combine(dir, "ASServer.exe.config"),
                "<?xml version=\"1.0\" encoding=\"utf-8\"?>\n<configuration>\n  <connectionStrings>\n" +
                "    <add name=\"mzdy\" providerName=\"System.Data.Odbc\" connectionString=\"" + cs + "\" />\n  </connectionStrings>\n" +
                "  <appSettings>\n    <add key=\"connectionString\" value=\"mzdy\" />\n  </appSettings>\n</configuration>\n");
        }

        /// <summary>WinForms under Mono draws on an X display: a private Xvfb where none is set.</summary>
        private static Process _Display()
        {
            if (!string.IsNullOrEmpty(Environment.GetEnvironmentVariable("DISPLAY")))
            {
                return null;
            }
            string display = ":" + (90 + Process.GetCurrentProcess().Id % 100);
            Process xvfb = Process.Start(new ProcessStartInfo("Xvfb", display + " -nolisten tcp") { UseShellExecute = false });
            Environment.SetEnvironmentVariable("DISPLAY", display);
            Thread.Sleep(1000);
            return xvfb;
        }
    }
}
