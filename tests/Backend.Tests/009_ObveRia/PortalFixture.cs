/*
 * Runs the portal for the "Portal" collection. It finds the repository root by walking up from the
 * test binaries until Backend.sln appears, copies 009_ObveRia/web into a random temp directory and
 * points web.config at a fresh per-process database. It then writes an nginx.conf that uses two
 * free ports, starts fastcgi-mono-server4 and nginx, and waits until a request no longer gets 502.
 * Dispose stops both processes, deletes the directory and drops the database.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Threading;

namespace Backend.Tests.ObveRia
{
    /// <summary>
    /// The portal as tools/portal.sh runs it (fastcgi-mono-server4 behind nginx), on a copy of
    /// 009_ObveRia/web whose connection string "mzdy" points at a fresh database (TestDatabase).
    /// </summary>
    public sealed class PortalFixture : IDisposable
    {
        public string Root { get; }
        public string Database { get; }
        public Uri BaseUri { get; }
        private readonly string _dir;
        private readonly Process _fastCgi;
        private readonly Process _nginx;

        public PortalFixture()
        {
            Root = AppDomain.CurrentDomain.BaseDirectory;
            // If Backend.sln is never found, GetDirectoryName eventually returns null and
            // Path.Combine throws.
            while (!File.Exists(Path.Combine(Root, "Backend.sln")))
                Root = Path.GetDirectoryName(Root);
            _dir = Path.Combine(Path.GetTempPath(), "obveria-" + Path.GetRandomFileName());
            string web = Path.Combine(_dir, "web");
            Copy(Path.Combine(Root, "009_ObveRia", "web"), web);

            // One database per test run: runs from other checkouts on the same server do not drop it under this one.
            Database = "obveria_test_" + Process.GetCurrentProcess().Id;
            string connection = TestDatabase.Fresh(Database);
            string config = Path.Combine(web, "web.config");
            // Every connectionString attribute in web.config is replaced, not only the one named
            // "mzdy".
            File.WriteAllText(config, System.Text.RegularExpressions.Regex.Replace(File.ReadAllText(config),
                "connectionString=\"[^\"]*\"", "connectionString=\"" + connection + "\""));

            int fastCgiPort = FreePort(), httpPort = FreePort();
            Directory.CreateDirectory(Path.Combine(_dir, "obj", "nginx"));
            string conf = Path.Combine(_dir, "nginx.conf");
            // The fixed ports in the checked-in conf are swapped for the free ones, so the fixture
            // does not need those ports to be unused.
            File.WriteAllText(conf, File.ReadAllText(Path.Combine(Root, "009_ObveRia", "nginx.conf"))
                .Replace("127.0.0.1:9009", "127.0.0.1:" + fastCgiPort).Replace("127.0.0.1:8009", "127.0.0.1:" + httpPort));
            _fastCgi = Process.Start(new ProcessStartInfo("fastcgi-mono-server4",
                "/applications=/:" + web + " /socket=tcp:127.0.0.1:" + fastCgiPort) { UseShellExecute = false });
            // The prefix is the temp directory, so relative paths in the conf resolve under it;
            // obj/nginx is created there beforehand.
            _nginx = Process.Start(new ProcessStartInfo("nginx", "-c " + conf + " -p " + _dir + "/") { UseShellExecute = false });
            BaseUri = new Uri("http://127.0.0.1:" + httpPort + "/");

            // The first request starts the application; wait until the ASP.NET host answers behind nginx.
            using (var client = new HttpClient(new HttpClientHandler { AllowAutoRedirect = false }) { Timeout = TimeSpan.FromSeconds(120) })
            {
                // A 502 means nginx answers but the ASP.NET host does not yet, and any other
                // status ends the wait. Request exceptions are ignored for the first 60 tries and
                // rethrown after that, and 502s beyond the 60th try throw TimeoutException.
                for (int i = 0; ; i++)
                {
                    try
                    {
                        if (client.GetAsync(BaseUri).Result.StatusCode != HttpStatusCode.BadGateway)
                            break;
                    }
                    catch (AggregateException) when (i < 60)
                    {
                    }
                    if (i >= 60)
                        throw new TimeoutException("The portal did not answer on " + BaseUri);
                    Thread.Sleep(1000);
                }
            }
        }

        /// <summary>Runs SQL in the portal's database.</summary>
        public void Sql(string sql)
        {
            TestDatabase.Execute(Database, sql);
        }

        private static int FreePort()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            // Port 0 lets the system pick an unused port; the listener is stopped so that fastcgi
            // or nginx can bind that port.
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        private static void Copy(string from, string to)
        {
            Directory.CreateDirectory(to);
            foreach (string file in Directory.GetFiles(from))
                File.Copy(file, Path.Combine(to, Path.GetFileName(file)));
            foreach (string dir in Directory.GetDirectories(from))
                Copy(dir, Path.Combine(to, Path.GetFileName(dir)));
        }

        public void Dispose()
        {
            // Only processes still running are killed, each awaited for up to ten seconds.
            foreach (Process p in new[] { _nginx, _fastCgi })
            {
                if (p != null && !p.HasExited)
                {
                    p.Kill();
                    p.WaitForExit(10000);
                }
            }
            // A directory that cannot be deleted is left in the temp folder.
            try { Directory.Delete(_dir, true); } catch (IOException) { }
            // The drop runs from the postgres database, and WITH (FORCE) ends the portal's
            // remaining connections to the database first.
            TestDatabase.Execute("postgres", "DROP DATABASE IF EXISTS " + Database + " WITH (FORCE)");
        }
    }

    /// <summary>One running portal (one database) for all the classes that ask it.</summary>
    [Xunit.CollectionDefinition("Portal")]
    public class PortalCollection : Xunit.ICollectionFixture<PortalFixture>
    {
    }
}
