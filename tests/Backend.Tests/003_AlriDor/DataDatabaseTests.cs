using System;
using AlriDor;
using AlriDor.Data;
using AlriDor.Exceptions;
using Microsoft.Practices.EnterpriseLibrary.Data;
using Xunit;

namespace Backend.Tests.Data
{
    /// <summary>Opening the payroll database over ODBC (PostgreSQL) and running SQL through SqlPrikaz.</summary>
    [Collection("Database")]
    public class DatabaseTests
    {
        [Fact]
        public void Create_opens_the_configured_database_and_passes_the_version_check()
        {
            TestDatabase.Mzdy();
            // Under Mono the test's config is no longer read once code has touched System.Web in this domain (another
            // test may have run first): opened in a domain of its own, with the same config file.
            AppDomain domain = AppDomain.CreateDomain("create", null, AppDomain.CurrentDomain.SetupInformation);
            try
            {
                var opener = (Opener)domain.CreateInstanceAndUnwrap(typeof(Opener).Assembly.FullName, typeof(Opener).FullName);
                Assert.Equal("mzdy ODBC", opener.Create());
            }
            finally
            {
                AppDomain.Unload(domain);
            }
        }

        public class Opener : MarshalByRefObject
        {
            public string Create()
            {
                Database db = DatabasePodleParam.Create("mzdy");
                Globals.Db = db;
                return db.Name + " " + Globals.DbPlatformaString;
            }
        }

        [Fact]
        public void SqlPrikaz_writes_and_reads_back_rows_with_named_parameters()
        {
            // Opened from the connection string itself: under Mono the test's config file is no longer read once
            // code under test has touched System.Web (another test may have run first).
            Globals.Db = DatabaseFactory.CreateDatabase("mzdy", TestDatabase.Mzdy(), "System.Data.Odbc");

            var zapis = new ParametryPrikazu
            {
                new VelmeZo("polozka", "sqlprikaz_test"),
                new VelmeZo("hodnota", "ano"),
                new VelmeZo("od", new DateTime(2024, 3, 1)),
            };
            SqlPrikaz.ExecuteNonQuery("insert into e_param (polozka, hodnota, plati_od) values (@polozka, @hodnota, @od)", ref zapis, false);

            var cteni = new ParametryPrikazu { new VelmeZo("polozka", "sqlprikaz_test"), new VelmeZo("den", new DateTime(2024, 3, 15)) };
            Assert.Equal("ano", SqlPrikaz.ExecuteScalarString("select hodnota from e_param where polozka = @polozka and plati_od <= @den", cteni));
        }

        [Fact]
        public void A_database_newer_than_the_program_is_refused()
        {
            string cs = TestDatabase.Fresh("mzdy_tests_newer");
            TestDatabase.Execute("mzdy_tests_newer", "update tabulky set verze = 'CS16.9001A', verze_zmena = 'CS16.9001A' where nazev = 'pracovnici'");
            Database db = DatabaseFactory.CreateDatabase("mzdy_newer", cs, "System.Data.Odbc");

            Assert.Throws<NoticeException>(() => DatabasePodleParam.CheckDbStructureAuto(db, "Tarsil portál", Globals.Verze));
        }
    }
}
