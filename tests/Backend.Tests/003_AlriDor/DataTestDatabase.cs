using System;
using System.Data.Odbc;
using System.Diagnostics;
using System.IO;
using System.Linq;

namespace Backend.Tests
{
    /// <summary>
    /// Fresh PostgreSQL databases made from db/schema.sql with psql, on the server that the "mzdy"
    /// connection string of App.config names (tools/db.sh starts it).
    /// </summary>
    public static class TestDatabase
    {
        private static readonly Lazy<string> MzdyDatabase = new Lazy<string>(() =>
            Fresh(new OdbcConnectionStringBuilder(MzdyConnectionString)["Database"].ToString()));

        // Read from the test's config file itself: under Mono ConfigurationManager no longer sees it once the code under
        // test has touched System.Web's.
        private static readonly Lazy<string> Configured = new Lazy<string>(() => System.Xml.Linq.XDocument
            .Load(AppDomain.CurrentDomain.SetupInformation.ConfigurationFile).Descendants("connectionStrings").First().Elements("add")
            .First(a => (string)a.Attribute("name") == "mzdy").Attribute("connectionString").Value);

        public static string MzdyConnectionString
        {
            get { return Configured.Value; }
        }

        /// <summary>Makes the database of the "mzdy" connection string afresh, once per test run.</summary>
        public static string Mzdy()
        {
            return MzdyDatabase.Value;
        }

        private static readonly object Creating = new object();

        /// <summary>Drops and makes the database from the schema file; returns its ODBC connection string.</summary>
        public static string Fresh(string name)
        {
            var cs = new OdbcConnectionStringBuilder(MzdyConnectionString);
            // PostgreSQL refuses a CREATE DATABASE while another one copies the template: one at a time.
            // An autovacuum worker on the old database makes the forced drop fail now and then: try again.
            lock (Creating)
            {
                for (int pokus = 1; ; pokus++)
                {
                    try
                    {
                        Psql(cs, "postgres", "-c", "DROP DATABASE IF EXISTS " + name + " WITH (FORCE)", "-c", "CREATE DATABASE " + name);
                        break;
                    }
                    catch (InvalidOperationException) when (pokus < 5)
                    {
                        System.Threading.Thread.Sleep(1000);
                    }
                }
            }
            Psql(cs, name, "-f", Path.Combine(RepositoryRoot(), "db", "schema.sql"));
            cs["Database"] = name;
            return cs.ConnectionString;
        }

        /// <summary>Runs SQL in the database as the connection string's user.</summary>
        public static void Execute(string database, string sql)
        {
            Psql(new OdbcConnectionStringBuilder(MzdyConnectionString), database, "-c", sql);
        }

        private static void Psql(OdbcConnectionStringBuilder cs, string database, params string[] args)
        {
            var psi = new ProcessStartInfo("psql")
            {
                UseShellExecute = false,
                RedirectStandardOutput = true,
                RedirectStandardError = true,
            };
            psi.EnvironmentVariables["PGPASSWORD"] = cs["Pwd"].ToString();
            string arguments = "-X -q -v ON_ERROR_STOP=1 -h " + cs["Server"] + " -p " + cs["Port"] + " -U " + cs["Uid"] + " -d " + database;
            foreach (string arg in args)
            {
                arguments += " \"" + arg.Replace("\"", "\\\"") + "\"";
            }
            psi.Arguments = arguments;

            using (Process p = Process.Start(psi))
            {
                string output = p.StandardOutput.ReadToEnd() + p.StandardError.ReadToEnd();
                p.WaitForExit();
                if (p.ExitCode != 0)
                {
                    throw new InvalidOperationException("psql " + arguments + ": " + output);
                }
            }
        }

        private static string RepositoryRoot()
        {
            string dir = AppDomain.CurrentDomain.BaseDirectory;
            while (!File.Exists(Path.Combine(dir, "db", "schema.sql")))
            {
                dir = Path.GetDirectoryName(dir.TrimEnd(Path.DirectorySeparatorChar));
            }
            return dir;
        }
    }
}
