using System;
using System.Collections.Generic;
using System.Configuration;
using System.Data.Odbc;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Xunit;

namespace Backend.Tests.ASSeanceManager
{
    /// <summary>The settings tool of the application server (NastaveniAs, WinForms under Mono on the X display tools/test.sh gives).</summary>
    [Collection("Database")]
    public class NastaveniAsTests
    {
        /// <summary>
        /// The form opens on the server whose ASServer.exe.config lies under the ASPath setting, lists the released
        /// tasks of cis_notifikaci with the first one selected and its settings read from its row, and its Save button
        /// writes the period, its unit and the group of that task back to cis_notifikaci.
        /// </summary>
        [Fact]
        public void Save_writes_the_settings_of_the_selected_task_to_cis_notifikaci()
        {
            string cs = TestDatabase.Fresh("mzdy_t008");
            TestDatabase.Execute("mzdy_t008", "INSERT INTO cis_notifikaci (kod, nazev, aplikace, druh_odezvy, typ_periody, perioda, priorita) VALUES (1, 'Výplatní lístky', 'C', 'E', 'MIN', 5, 7)");

            // A domain of its own reads the tests' config afresh: under Mono it is lost here once System.Web was touched.
            AppDomain domain = AppDomain.CreateDomain("ASSeanceManager", null, new AppDomainSetup
            {
                ApplicationBase = AppDomain.CurrentDomain.BaseDirectory,
                ConfigurationFile = AppDomain.CurrentDomain.SetupInformation.ConfigurationFile
            });
            string[] shown;
            try
            {
                var form = (FormDriver)domain.CreateInstanceAndUnwrap(typeof(FormDriver).Assembly.FullName, typeof(FormDriver).FullName);
                shown = form.SaveFirstTask(cs, "2", "Hodina", "Kontroly");
            }
            finally
            {
                AppDomain.Unload(domain);
            }

            Assert.Equal(new[] { "messages: ", "tasks: 1,2,10,68", "selected: 1", "period: 5.00 Minuta" }, shown);
            using (var connection = new OdbcConnection(cs))
            using (var command = new OdbcCommand("SELECT perioda, typ_periody, skupina, priorita FROM cis_notifikaci WHERE kod = 1", connection))
            {
                connection.Open();
                using (OdbcDataReader dr = command.ExecuteReader())
                {
                    Assert.True(dr.Read());
                    Assert.Equal(2m, dr.GetDecimal(0));
                    Assert.Equal("H", dr.GetString(1).Trim());
                    Assert.Equal("Kontroly", dr.GetString(2).Trim());
                    Assert.Equal(7, dr.GetInt32(3));
                }
            }
        }

        /// <summary>Opens the form, sets the selected task's period, unit and group and clicks Save, as a user does.</summary>
        public class FormDriver : MarshalByRefObject
        {
            public string[] SaveFirstTask(string cs, string period, string unit, string group)
            {
                string dir = Path.Combine(ConfigurationManager.AppSettings["ASPath"], "ASServer", "bin", "Release");
                Directory.CreateDirectory(dir);
                File.WriteAllText(Path.Combine(dir, "ASServer.exe.config"),
                    "<?xml version=\"1.0\" encoding=\"utf-8\"?>\n<configuration>\n  <connectionStrings>\n" +
                    "    <add name=\"mzdy\" providerName=\"System.Data.Odbc\" connectionString=\"" + cs + "\" />\n  </connectionStrings>\n" +
                    "  <appSettings>\n    <add key=\"connectionString\" value=\"mzdy\" />\n  </appSettings>\n</configuration>\n");

                // A message box (an error while loading or saving) is noted and closed, so that the test does not wait on it.
                var messages = new List<string>();
                var timer = new Timer { Interval = 200 };
                timer.Tick += (s, e) =>
                {
                    foreach (Form box in Application.OpenForms.Cast<Form>().Where(f => f.GetType().Name.Contains("MessageBox")).ToList())
                    {
                        messages.Add(box.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance)?.GetValue(box) as string);
                        box.Close();
                    }
                };
                timer.Start();
                using (var form = new global::ASSeanceManager.NastaveniAs())
                {
                    form.Show();
                    Application.DoEvents();
                    var tasks = (System.Collections.IList)_Field(form, "_Ulohy");
                    var shown = new List<string>
                    {
                        "tasks: " + string.Join(",", tasks.Cast<global::ASSeanceManager.CisNotificationConfig>().Select(t => t.CisKod)),
                        "selected: " + _Field(form, "_TempKod"),
                        "period: " + ((TextBox)_Field(form, "tbPerioda")).Text + " " + ((ComboBox)_Field(form, "comPeriodaTyp")).Text,
                    };

                    ((TextBox)_Field(form, "tbPerioda")).Text = period;
                    var units = (ComboBox)_Field(form, "comPeriodaTyp");
                    units.SelectedItem = units.Items.Cast<object>().First(i => i.ToString() == unit);
                    ((ComboBox)_Field(form, "cbSkupina")).Text = group;
                    ((Button)_Field(form, "btnSave")).PerformClick();
                    timer.Stop();
                    shown.Insert(0, "messages: " + string.Join(" | ", messages));
                    return shown.ToArray();
                }
            }

            private static object _Field(object form, string name)
            {
                return form.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(form);
            }
        }
    }
}
