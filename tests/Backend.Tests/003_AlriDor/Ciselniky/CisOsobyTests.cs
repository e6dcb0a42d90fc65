using System.Data;
using System.Linq;
using AlriDor;
using AlriDor.Ciselniky;
using Microsoft.Practices.EnterpriseLibrary.Data;
using Xunit;

namespace Backend.Tests.Ciselniky
{
    /// <summary>The code lists of persons by type (health insurers, banks): the list and the name of a number.</summary>
    [Collection("Database")]
    public class CisOsobyTests
    {
        [Fact]
        public void Seznam_lists_one_type_by_number_and_CelyNazev_names_a_number()
        {
            string cs = TestDatabase.Fresh("mzdy_tests_cis");
            Globals.Db = DatabaseFactory.CreateDatabase("mzdy", cs, "System.Data.Odbc");
            TestDatabase.Execute("mzdy_tests_cis",
                "insert into osoby (id_osoby, nazev, id_podniku) values (11, 'Vseobecna zdravotni pojistovna', 1), (12, 'ZP ministerstva vnitra', 2), (13, 'Komercni banka', 1);" +
                "insert into osoby_typ (id_osoby, typ, n_pole1, c_pole1) values (12, 'zp', 211, null), (11, 'zp', 111, null), (13, 'ba', null, '0100');");

            DataTable vse = CisOsoby.Seznam("zp", (int?)null);
            Assert.Equal(new[] { "111 - Vseobecna zdravotni pojistovna", "211 - ZP ministerstva vnitra" },
                vse.Rows.Cast<DataRow>().Select(r => (string)r["cely_nazev"]));
            DataRow podniku2 = Assert.Single(CisOsoby.Seznam("zp", (int?)2).Rows.Cast<DataRow>());
            Assert.Equal("211 - ZP ministerstva vnitra", podniku2["cely_nazev"]);

            var pojistovny = new CisOsoby("zp");
            Assert.Equal("111 - Vseobecna zdravotni pojistovna", pojistovny.CelyNazev(" 111 "));
            Assert.Equal("999", pojistovny.CelyNazev("999"));
        }
    }
}
