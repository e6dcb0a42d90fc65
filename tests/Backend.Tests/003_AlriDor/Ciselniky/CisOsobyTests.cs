using System.Data;
using System.Data.Odbc;
using System.Linq;
using AlriDor;
using AlriDor.Ciselniky;
using Microsoft.Practices.EnterpriseLibrary.Data;
using Xunit;

namespace Backend.Tests.Ciselniky
{
    /// <summary>The code lists of persons by type (health insurers, banks): the list of a company and the name of a number.</summary>
    [Collection("Database")]
    public class CisOsobyTests
    {
        [Fact]
        public void Seznam_lists_one_type_of_the_company_by_number_and_CelyNazev_names_a_number()
        {
            string cs = TestDatabase.Mzdy();
            Globals.Db = DatabaseFactory.CreateDatabase("mzdy", cs, "System.Data.Odbc");
            // The shared test database: the rows are of companies of their own, and a second run leaves the list as it was.
            TestDatabase.Execute(new OdbcConnectionStringBuilder(cs)["Database"].ToString(),
                "insert into osoby (id_osoby, nazev, id_podniku) values (9011, 'Vseobecna zdravotni pojistovna', 9001), " +
                "(9012, 'ZP ministerstva vnitra', 9001), (9013, 'Komercni banka', 9001), (9014, 'Oborova ZP', 9002) on conflict do nothing;" +
                "insert into osoby_typ (id_osoby, typ, n_pole1, c_pole1) values (9012, 'zp', 211, null), (9011, 'zp', 111, null), " +
                "(9013, 'ba', null, '0100'), (9014, 'zp', 207, null);");

            DataTable podniku = CisOsoby.Seznam("zp", (int?)9001);
            Assert.Equal(new[] { "111 - Vseobecna zdravotni pojistovna", "211 - ZP ministerstva vnitra" },
                podniku.Rows.Cast<DataRow>().Select(r => (string)r["cely_nazev"]));

            var pojistovny = new CisOsoby("zp");
            Assert.Equal("207 - Oborova ZP", pojistovny.CelyNazev(" 207 "));
            Assert.Equal("9999", pojistovny.CelyNazev("9999"));
        }
    }
}
