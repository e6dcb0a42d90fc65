using System;
using System.Data.Odbc;
using System.Diagnostics;
using System.IO;
using System.Threading;
using Xunit;

namespace Backend.Tests.ASServer
{
    [Collection("Database")]
    public class AsWinServiceTests
    {
        /// <summary>
        /// mono-service runs ASServer.exe the way the README starts it, against a fresh database: the
        /// service seeds the task catalogue and its sign-in record, starts the payslip task (1, released to
        /// every customer: its timer runs) and logs that the training evaluation (3) and the web API (73, whose WCF services stay closed) are held back by
        /// their licence, and ends on SIGTERM.
        /// </summary>
        [Fact]
        public void Mono_service_seeds_the_task_catalogue_starts_the_released_tasks_and_stops()
        {
            string cs = TestDatabase.Fresh("mzdy_t006");
            string dir = ServerCopy("mzdy_t006");
            string log = Path.Combine(dir, "log");
            Directory.CreateDirectory(log);
            string config = Path.Combine(dir, "ASServer.exe.config");
            File.WriteAllText(config, File.ReadAllText(config).Replace("key=\"LogPath\" value=\"\"", "key=\"LogPath\" value=\"" + log + "\""));
            var psi = new ProcessStartInfo("mono-service", "--no-daemon -l:" + Path.Combine(dir, "as.lock") + " -d:" + dir + " ASServer.exe")
            {
                WorkingDirectory = dir,
                UseShellExecute = false,
            };
            using (Process server = Process.Start(psi))
            try
            {
                try
                {
                    // the start goes through the old-style tasks, the new-style ones (task 3 among them), then the web services (73); task 1's
                    // timer fires every 7 seconds (its priority in the catalogue)
                    for (DateTime until = DateTime.Now.AddMinutes(4); (_Log(log, 3) == null || _Log(log, 73) == null || !(_Log(log, 1) ?? "").Contains("Zastavení časovače.")) && DateTime.Now < until && !server.HasExited; Thread.Sleep(500))
                    {
                    }
                    Thread.Sleep(2000);
                    Assert.False(server.HasExited, "the service ended by itself");
                    // the WCF services (web API 73, ...) stay closed without the customer's licence: nothing listens
                    Assert.Throws<System.Net.Sockets.SocketException>(() => new System.Net.Sockets.TcpClient().Connect("127.0.0.1", 8733));
                }
                finally
                {
                    Process.Start("kill", server.Id.ToString()).WaitForExit();
                }
                Assert.True(server.WaitForExit(30000), "the service did not stop on SIGTERM");
                Assert.Equal(79, _Count(cs, "SELECT COUNT(*) FROM cis_notifikaci WHERE kod BETWEEN 1 AND 78 OR kod = 99"));
                // every task class has its row too, e.g. the mobile application's web service (83)
                Assert.Equal(1, _Count(cs, "SELECT COUNT(*) FROM cis_notifikaci WHERE kod = 83"));
                Assert.Equal(1, _Count(cs, "SELECT COUNT(*) FROM logarch WHERE app_type = 'AS'"));
                Assert.Contains("Uvolnění úlohy: True. Aktivace úlohy: True.", _Log(log, 1));
                Assert.Contains("Zastavení časovače.", _Log(log, 1));
                Assert.Contains("Úloha se nespouští. Uvolnění úlohy: False.", _Log(log, 3));
                Assert.Contains("Uvolnění úlohy: False.", _Log(log, 73));
            }
            finally
            {
                // the copy is the size of the whole server with its libraries
                if (server.HasExited)
                {
                    Directory.Delete(dir, true);
                }
            }
        }

        /// <summary>The log of one task (GALVANOR__service_Nkod.log, in the code page the server writes), null while there is none.</summary>
        private static string _Log(string dir, int kod)
        {
            string[] files = Directory.GetFiles(dir, "*_N" + kod + ".log");
            return files.Length == 0 ? null : File.ReadAllText(files[0], System.Text.Encoding.GetEncoding(1250));
        }

        private static int _Count(string cs, string sql)
        {
            using (var connection = new OdbcConnection(cs))
            using (var command = new OdbcCommand(sql, connection))
            {
                connection.Open();
                return Convert.ToInt32(command.ExecuteScalar());
            }
        }

        /// <summary>The built server in a folder of its own, its config naming the test database.</summary>
        internal static string ServerCopy(string database)
        {
            string built = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "..", "..", "..", "..", "006_ASServer", "bin", "Debug"));
            string dir = Path.Combine(Path.GetTempPath(), "asserver_" + database + "_" + Process.GetCurrentProcess().Id);
            Directory.CreateDirectory(dir);
            foreach (string file in Directory.GetFiles(built))
            {
                File.Copy(file, Path.Combine(dir, Path.GetFileName(file)), true);
            }
            string config = Path.Combine(dir, "ASServer.exe.config");
            File.WriteAllText(config, File.ReadAllText(config).Replace("Database=mzdy;", "Database=" + database + ";"));
            return dir;
        }
    }
}
