/*
 * Sets up one isolated run of the command and tears it down again. The constructor starts the core
 * service host and the SOAP services on free local ports, creates the named database, and copies
 * the test binaries into a new temporary directory. It writes the command's config there with the
 * database name and both ports substituted. Tests then seed and query with Sql and Scalar, run the
 * executable with Command, and may catch mail with StartSmtp. Dispose stops what was started and
 * removes the directory, so a run belongs in a using block.
 */
using System;
using System.Data.Odbc;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Collections.Generic;
using System.Net.Sockets;
using System.ServiceModel;
using System.Threading;
using BelnoTro.Services;

namespace Backend.Tests.BelnoTro
{
    /// <summary>
    /// One run of BelnoTroCommand.exe (under mono) against a fresh database made from db/schema.sql and the
    /// BelnoTro.Services stand-ins started in this process; its config is 011's App.config pointed at both.
    /// </summary>
    public sealed class BelnoTroRun : IDisposable
    {
        /// <summary>
        /// Records what the command sends to the core service; tests read it after Command has
        /// returned.
        /// </summary>
        public readonly CoreService Core = new CoreService();
        public readonly SoapServices Soap;
        public readonly string Database;
        public readonly string Dir;
        private readonly ServiceHost _coreHost;

        public BelnoTroRun(string database)
        {
            // Both ports are chosen before anything starts, so the same numbers can be written
            // into the config below.
            int corePort = FreePort(), soapPort = FreePort();
            _coreHost = Program.StartCore(Core, corePort);
            Soap = new SoapServices("http://127.0.0.1:" + soapPort + "/", null);
            Soap.Start();
            Database = database;
            TestDatabase.Fresh(database);

            // A GUID in the name keeps this run's files apart from any other run's.
            Dir = Path.Combine(Path.GetTempPath(), "belnotro-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Dir);
            string bin = AppDomain.CurrentDomain.BaseDirectory;
            // Copying every dll and exe lets the executable and its dependencies load from the
            // run's directory, next to its own config.
            foreach (string file in Directory.GetFiles(bin))
            {
                if (file.EndsWith(".dll") || file.EndsWith(".exe"))
                    System.IO.File.Copy(file, Path.Combine(Dir, Path.GetFileName(file)));
            }
            // The replacements match exact text in App.config: the database name mzdy and ports
            // 8731 and 8732. Any of these left unmatched keeps its original value.
            string config = System.IO.File.ReadAllText(Path.Combine(Root(), "011_BelnoTroCommand", "App.config"))
                .Replace("Database=mzdy;", "Database=" + database + ";")
                .Replace("127.0.0.1:8731", "127.0.0.1:" + corePort)
                .Replace("127.0.0.1:8732", "127.0.0.1:" + soapPort);
            // The file is named after the executable, so the runtime loads it as the application's
            // configuration.
            System.IO.File.WriteAllText(Path.Combine(Dir, "BelnoTroCommand.exe.config"), config);
        }

        /// <summary>Runs SQL in the run's database.</summary>
        public void Sql(string sql)
        {
            TestDatabase.Execute(Database, sql);
        }

        /// <summary>First column of the first row, or null.</summary>
        public object Scalar(string sql)
        {
            // Uses the same server settings as the base connection string, with only the database
            // switched to this run's.
            var cs = new OdbcConnectionStringBuilder(TestDatabase.MzdyConnectionString);
            cs["Database"] = Database;
            using (var con = new OdbcConnection(cs.ConnectionString))
            {
                con.Open();
                using (var cmd = new OdbcCommand(sql, con))
                    return cmd.ExecuteScalar();
            }
        }

        /// <summary>Runs BelnoTroCommand.exe with the arguments; returns its exit code, stdout and stderr.</summary>
        public string Command(out int exitCode, params string[] args)
        {
            // Arguments are joined by single spaces without quoting, so none of them may contain a
            // space.
            var psi = new ProcessStartInfo("mono", "BelnoTroCommand.exe " + string.Join(" ", args))
            {
                WorkingDirectory = Dir,
                UseShellExecute = false,
                RedirectStandardInput = true,
                RedirectStandardOutput = true,
                RedirectStandardError = true,
            };
            using (Process p = Process.Start(psi))
            {
                // Closing standard input makes any console read see end of input instead of
                // waiting.
                p.StandardInput.Close();
                // Standard error is drained asynchronously while standard output is read, so
                // neither pipe can fill up and block the process.
                var err = p.StandardError.ReadToEndAsync();
                string output = p.StandardOutput.ReadToEnd();
                // After 180000 ms, three minutes, the process is killed and the output read so far
                // goes into the exception.
                if (!p.WaitForExit(180000)) { p.Kill(); throw new TimeoutException(output); }
                exitCode = p.ExitCode;
                // Returns standard output followed by standard error, not interleaved.
                return output + err.Result;
            }
        }

        public string Command(params string[] args)
        {
            int exitCode;
            return Command(out exitCode, args);
        }

        public string PathOf(string name)
        {
            return Path.Combine(Dir, name);
        }

        private static int FreePort()
        {
            // Port 0 lets the system pick a free port, which is read back and released for the
            // caller.
            var l = new TcpListener(IPAddress.Loopback, 0);
            l.Start();
            int port = ((IPEndPoint)l.LocalEndpoint).Port;
            l.Stop();
            return port;
        }

        private static string Root()
        {
            string dir = AppDomain.CurrentDomain.BaseDirectory;
            // Walks up from the test binaries' directory to the one holding Backend.sln.
            while (!System.IO.File.Exists(Path.Combine(dir, "Backend.sln")))
                dir = Path.GetDirectoryName(dir.TrimEnd(Path.DirectorySeparatorChar));
            return dir;
        }

        public void Dispose()
        {
            Soap.Dispose();
            _coreHost.Close();
            if (_smtp != null) _smtp.Stop();
            // A directory that cannot be deleted is left in place rather than failing the test.
            try { Directory.Delete(Dir, true); } catch (IOException) { }
        }

        private TcpListener _smtp;

        /// <summary>
        /// Starts a mail sink on 127.0.0.1 that takes every message sent to it (the DATA of each, in order of arrival)
        /// and returns its port.
        /// </summary>
        public int StartSmtp(List<string> received)
        {
            _smtp = new TcpListener(IPAddress.Loopback, 0);
            _smtp.Start();
            // The sink runs on a background thread, so it does not keep the process alive, and it
            // serves one connection at a time.
            new Thread(() =>
            {
                try
                {
                    while (true)
                        using (TcpClient client = _smtp.AcceptTcpClient())
                        using (var stream = client.GetStream())
                        using (var reader = new StreamReader(stream))
                        using (var writer = new StreamWriter(stream) { NewLine = "\r\n", AutoFlush = true })
                        {
                            writer.WriteLine("220 sink");
                            string line;
                            while ((line = reader.ReadLine()) != null)
                            {
                                // Commands are matched by their first four characters,
                                // upper-cased; lines shorter than four characters are compared
                                // whole.
                                string verb = line.Length >= 4 ? line.Substring(0, 4).ToUpperInvariant() : line;
                                if (verb == "DATA")
                                {
                                    writer.WriteLine("354 go on");
                                    var data = new System.Text.StringBuilder();
                                    // Message lines are gathered until a line holding only a dot,
                                    // which ends the DATA section.
                                    while ((line = reader.ReadLine()) != null && line != ".")
                                        data.AppendLine(line);
                                    // The lock guards the list against a reader on another thread.
                                    lock (received) received.Add(data.ToString());
                                    writer.WriteLine("250 queued");
                                }
                                else if (verb == "QUIT") { writer.WriteLine("221 bye"); break; }
                                else writer.WriteLine("250 ok");
                            }
                        }
                }
                catch (SocketException) { }
                catch (ObjectDisposedException) { }
            }) { IsBackground = true }.Start();
            return ((IPEndPoint)_smtp.LocalEndpoint).Port;
        }
    }
}
