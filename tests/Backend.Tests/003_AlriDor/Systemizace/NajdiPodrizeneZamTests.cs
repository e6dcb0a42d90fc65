/*
 * Seeds a fresh database with a live systemisation tree and a draft that rearranges it. It then
 * asks NajdiPodrizeneZam.get for the employees below manager 1000's position on one day, first the
 * whole subtree with its cost centres, then the direct subordinates only. Positions link to people
 * through prac_pom.id_pracmist and to cost centres through the Stredisko attribute.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using AlriDor;
using AlriDor.Funkce;
using AlriDor.Systemizace;
using Microsoft.Practices.EnterpriseLibrary.Data;
using Xunit;

namespace Backend.Tests.Systemizace
{
    /// <summary>AlriDor.Systemizace.NajdiPodrizeneZam: the employees below a manager's position in the live systemisation, and their cost centres.</summary>
    [Collection("Database")]
    public class NajdiPodrizeneZamTests
    {
        [Fact]
        public void Get_finds_the_active_holders_of_the_positions_below_the_managers_one()
        {
            string cs = TestDatabase.Fresh("mzdy_t003sys");
            Globals.Db = DatabaseFactory.CreateDatabase("mzdy", cs, "System.Data.Odbc");
            TestDatabase.Execute("mzdy_t003sys",
                "insert into systemiz_podnik (id_systemizace, navrh) values (7, 0), (8, 1);" +
                "insert into system_stromy (id_stromu, id_systemizace, zakladni) values (50, 7, 1);" +
                // 100 leads 101 and 103; 102 is under 101; 104 stands beside 100. Draft 8 would put 104 under 100.
                "insert into systemizace (id_systemizace, id_stromu, id_pracmist, id_nadrizeny, typ_polozky, poradi) values " +
                "(7, 50, 100, 0, 1, 1), (7, 50, 101, 100, 1, 2), (7, 50, 102, 101, 1, 3), (7, 50, 103, 100, 1, 4), (7, 50, 104, 0, 1, 5)," +
                "(8, 50, 100, 0, 1, 1), (8, 50, 104, 100, 1, 2);" +
                "insert into prac_mist (id_pracmist, cis_pracmist, naz_pracmist) values (100, 'P100', 'Vedouci'), (101, 'P101', 'Mistr'), (102, 'P102', 'Delnik'), (103, 'P103', 'Skladnik'), (104, 'P104', 'Jiny');" +
                "insert into atributy (cis_atributu, naz_atributu, cis_skup_atr) values (1, 'Stredisko', 1);" +
                "insert into prac_mist_atrib (id, id_pracmist, cis_atributu, hodnota) values (1, 101, 1, 'S1'), (2, 102, 1, 'S2'), (3, 103, 1, 'S1');" +
                "insert into pracovnici (os_cislo, id_podniku, jmeno, prijmeni) values (1000, 1, 'A', 'Vedouci'), (1001, 1, 'B', 'Mistr'), (1002, 1, 'C', 'Delnik'), (1003, 1, 'D', 'Skladnik'), (1004, 1, 'E', 'Jiny');" +
                "insert into prac_pom (os_cislo, cislo_pom, druh_pom, datum_nastupu, datum_ukonc, id_pracmist) values " +
                "(1000, 1, '1', '2020-01-01', null, 100), (1001, 1, '1', '2020-01-01', null, 101), (1002, 2, '1', '2021-01-01', null, 102)," +
                "(1003, 1, '1', '2020-01-01', '2026-03-31', 103), (1004, 1, '1', '2020-01-01', null, 104);");
            // The day falls after 1003's employment ended on 2026-03-31, which drops that holder.
            var den = new DateTime(2026, 6, 15);

            var podrizeni = new List<StrPracPom>();
            var strediska = new List<string>();
            // The lists are passed by ref and filled by the call; the returned count is checked
            // against the employments put in the list.
            int pocet = NajdiPodrizeneZam.get(1000, den, ref podrizeni, true, ref strediska, false, false, 0);

            // 1003 has left; 1004 is not below 100 in the live systemisation.
            Assert.Equal(2, pocet);
            // 1002 comes back with employment 2, so the number is taken from prac_pom and not
            // assumed. Sorting makes the check independent of the order in which the tree is
            // walked.
            Assert.Equal(new[] { "1001/1", "1002/2" }, podrizeni.Select(p => p.OsCislo + "/" + p.CisloPom).OrderBy(s => s).ToArray());
            // S1 appears once although positions 101 and 103 both carry it.
            Assert.Equal(new[] { "S1", "S2" }, strediska.OrderBy(s => s).ToArray());

            // Only the direct subordinates.
            var primi = new List<StrPracPom>();
            // Only the fourth and seventh arguments differ from the first call; the strediska list
            // is passed again and not checked afterwards.
            NajdiPodrizeneZam.get(1000, den, ref primi, false, ref strediska, false, true, 0);
            // 103 is also directly below 100 but its holder has left, and 102 sits one level
            // lower, so only 1001 remains.
            Assert.Equal(new decimal[] { 1001 }, primi.Select(p => p.OsCislo).ToArray());
        }
    }
}
