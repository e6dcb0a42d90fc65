/*
 * Checks the change audit on a fresh database: rows are seeded through psql, then an update and a
 * delete run through SqlPrikaz, and the test reads both the changed data and the records those
 * writes left in dbarch. Globals.Db is pointed at the fresh database first, so that SqlPrikaz uses
 * it. Only dbarch rows of the two touched tables are read, ordered by id, so the update's record
 * comes before the delete's.
 */
using System.Data;
using System.Linq;
using AlriDor;
using AlriDor.Data;
using Microsoft.Practices.EnterpriseLibrary.Data;
using Xunit;

namespace Backend.Tests.Funkce
{
    /// <summary>The audit of changes: a write through SqlPrikaz runs and leaves its record in dbarch.</summary>
    [Collection("Database")]
    public class DBArchTests
    {
        [Fact]
        public void An_update_and_a_delete_run_and_record_the_old_and_new_value_and_the_employee()
        {
            string cs = TestDatabase.Fresh("mzdy_tests_dbarch");
            Globals.Db = DatabaseFactory.CreateDatabase("mzdy", cs, "System.Data.Odbc");
            // The seed goes through psql and not SqlPrikaz; the assertion of exactly two dbarch
            // records below relies on these inserts leaving none.
            TestDatabase.Execute("mzdy_tests_dbarch",
                "insert into pracovnici (os_cislo, jmeno, prijmeni) values (700, 'Jana', 'Mala');" +
                "insert into telefony (os_cislo, tel_kam, tel_cislo) values (700, 'mobil', '600100200'), (700, 'prace', '222333444');");

            SqlPrikaz.ExecuteNonQuery("update pracovnici set prijmeni = 'Velka' where os_cislo = 700");
            SqlPrikaz.ExecuteNonQuery("delete from telefony where os_cislo = 700");

            Assert.Equal("Velka", SqlPrikaz.ExecuteScalarString("select prijmeni from pracovnici where os_cislo = 700"));
            // count(*) is bigint in PostgreSQL, hence the cast to integer before reading an Int32.
            Assert.Equal(0, SqlPrikaz.ExecuteScalarInt32("select cast(count(*) as integer) from telefony", -1));
            DataRow[] zaznamy = SqlPrikaz.ExecuteCommand("select druh_zmeny, tabulka, sloupec, old_hodnota, new_hodnota, os_cislo from dbarch where tabulka in ('pracovnici', 'telefony') order by id").Rows.Cast<DataRow>().ToArray();
            Assert.Equal(2, zaznamy.Length);
            // The employee number comes back as the decimal 700m; the object arrays are compared
            // element by element.
            Assert.Equal(new object[] { "pracovnici", "prijmeni", "Mala", "Velka", 700m },
                new[] { zaznamy[0]["tabulka"], zaznamy[0]["sloupec"], zaznamy[0]["old_hodnota"], zaznamy[0]["new_hodnota"], zaznamy[0]["os_cislo"] });
            // A delete of several rows is marked with their count.
            Assert.Equal(new object[] { "D", "telefony", "*#2*", 700m },
                new[] { zaznamy[1]["druh_zmeny"], zaznamy[1]["tabulka"], zaznamy[1]["old_hodnota"], zaznamy[1]["os_cislo"] });
        }
    }
}
