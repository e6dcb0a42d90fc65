/*
 * Checks that JmhzForm.CreateRegzec turns the saved items of one form into a REGZEC XML batch. The
 * test deletes and then seeds form 9101 with its numbered items, so a rerun starts from the same
 * rows. It then points Globals.Db at the database and reads each value back from its element in
 * the result. Items map to elements by number: 10004 to dep, 10051 to client/ikmpsv, 10221 and
 * 10120 to comp/vs and comp/nam, and 10228 and 10226 to job/oid and job/notstart. The form's
 * typ_akce_regzec of '8' becomes act.
 */
using System.Data.Odbc;
using System.Linq;
using System.Xml.Linq;
using AlriDor;
using AlriDor.CSSZKomunikace.Submissions;
using Microsoft.Practices.EnterpriseLibrary.Data;
using Xunit;

namespace Backend.Tests.CSSZKomunikace
{
    /// <summary>The employee registration batch (REGZEC) that JmhzForm builds from the saved form items.</summary>
    [Collection("Database")]
    public class RegZecTests
    {
        private static readonly XNamespace Ns = "http://schemas.cssz.cz/REGZEC/2025";

        [Fact]
        public void CreateRegzec_builds_the_2025_batch_from_the_form_items_in_the_database()
        {
            // The database name is read from the ODBC connection string, so the rows can be seeded
            // through TestDatabase.Execute before the code under test opens the database.
            string database = new OdbcConnectionStringBuilder(TestDatabase.Mzdy())["Database"].ToString();
            // All rows go in before the database is opened: the code under test then reads the configuration no more.
            TestDatabase.Execute(database, "DELETE FROM mesice; INSERT INTO mesice (id_podniku, rok, mesic, vyplaty) VALUES (1, 2024, 3, 0);"
                + "DELETE FROM jmhz_udaje WHERE id_formulare = 9101; DELETE FROM jmhz_formulare WHERE id_formulare = 9101;"
                + "INSERT INTO jmhz_formulare (id_formulare, os_cislo, datovy_scenar, typ_akce_regzec) VALUES (9101, 4711, 'A8-OST', '8');"
                + "INSERT INTO jmhz_udaje (id_formulare, cis_polozky, hodnota) VALUES (9101, '10004', '110'), (9101, '10051', '1234567890'),"
                + " (9101, '10221', '4455667788'), (9101, '10120', 'Stavby s.r.o.'), (9101, '10228', 'PP-17'), (9101, '10226', 'A')");
            Globals.Db = DatabaseFactory.CreateDatabase("mzdy", TestDatabase.Mzdy(), "System.Data.Odbc");

            string err;
            string xml = new JmhzForm().CreateRegzec(new[] { 9101 }, out err);

            Assert.Equal("", err);
            XElement root = XDocument.Parse(xml).Root;
            Assert.Equal(Ns + "regzec", root.Name);
            Assert.Equal("AlriDor", (string)root.Element(Ns + "VENDOR").Element(Ns + "productName"));
            XElement employee = root.Element(Ns + "employees").Elements(Ns + "employee").Single();
            // With one form in the batch there is exactly one employee element, and its sequence
            // number is 1.
            Assert.Equal("1", (string)employee.Element(Ns + "sqnr"));
            Assert.Equal("8", (string)employee.Element(Ns + "act"));
            Assert.Equal("110", (string)employee.Element(Ns + "dep"));
            Assert.Equal("1234567890", (string)employee.Element(Ns + "client").Element(Ns + "ikmpsv"));
            Assert.Equal("4455667788", (string)employee.Element(Ns + "comp").Element(Ns + "vs"));
            Assert.Equal("Stavby s.r.o.", (string)employee.Element(Ns + "comp").Element(Ns + "nam"));
            Assert.Equal("PP-17", (string)employee.Element(Ns + "job").Element(Ns + "oid"));
            Assert.Equal("A", (string)employee.Element(Ns + "job").Element(Ns + "notstart"));
        }
    }
}
