/*
 * Checks the planned medical checks of one employee on a fresh database. The employee's position
 * PM10 carries attribute 60 five times, once for each check kind 1, 2, 3, 4 and 6, and dr_proh
 * gives each kind its frequency in months, superior kind, exit flag, minimum age and risk
 * category. The history holds a periodic check 30 months before today, an entry check in 2019 and
 * a complex check (kind 5) two months ago. Dates are counted from DateTime.Today so the expected
 * delays hold on any run day. Globals.Db and Globals.OsCislo are both set before PlanovaneZam is
 * called.
 */
using System;
using System.Data;
using System.Linq;
using AlriDor;
using AlriDor.LekarskaEvidence;
using Microsoft.Practices.EnterpriseLibrary.Data;
using Xunit;

namespace Backend.Tests.LekarskaEvidence
{
    /// <summary>AlriDor.LekarskaEvidence.LekProhlidky: the medical checks the employee's position needs, and when each is due.</summary>
    [Collection("Database")]
    public class LekProhlidkyTests
    {
        private static string Den(DateTime d)
        {
            // Quotes a date as an SQL literal in year-month-day form, for example '2026-03-02'.
            return "'" + d.ToString("yyyy-MM-dd") + "'";
        }

        [Fact]
        public void PlanovaneZam_dates_the_next_check_from_the_last_one_or_a_superior_one_and_counts_the_delay()
        {
            DateTime dnes = DateTime.Today;
            // 30 months back against a 24-month frequency makes the periodic check 30 - 24 = 6
            // months overdue; 2 months back against kind 3's 12 months makes it due in 10.
            DateTime periodicka = dnes.AddMonths(-30), komplexni = dnes.AddMonths(-2);
            string cs = TestDatabase.Fresh("mzdy_t003lek");
            Globals.Db = DatabaseFactory.CreateDatabase("mzdy", cs, "System.Data.Odbc");
            TestDatabase.Execute("mzdy_t003lek",
                "insert into pracovnici (os_cislo, id_podniku, jmeno, prijmeni, rodne_cislo) values (950, 1, 'Karel', 'Novy', '8001011234');" +
                "insert into prac_mist (id_pracmist, cis_pracmist, naz_pracmist) values (10, 'PM10', 'Svarec');" +
                "insert into prac_pom (os_cislo, cislo_pom, druh_pom, datum_nastupu, id_pracmist) values (950, 1, '1', '2020-01-01', 10);" +
                "insert into atrib_skup (cis_skup_atr, naz_skup_atr, poradi) values (6, 'Lekarske prohlidky', 1);" +
                "insert into atributy (cis_atributu, naz_atributu, cis_skup_atr, opakovani) values (60, 'Prohlidka', 6, 1);" +
                "insert into prac_mist_atrib (id, id_pracmist, cis_atributu, hodnota) values (1, 10, 60, '1'), (2, 10, 60, '2'), (3, 10, 60, '3'), (4, 10, 60, '4'), (5, 10, 60, '6');" +
                "insert into dr_proh (cislo, nazev, cetnost, nadrizena, vstup, vek_od, riziko) values " +
                "(1, 'Periodicka', 24, null, null, null, '3'), (2, 'Vstupni', 0, null, null, null, null), (3, 'Rizikova', 12, 5, null, null, null)," +
                "(4, 'Vystupni', 0, null, 'V', null, null), (5, 'Komplexni', null, null, null, null, null), (6, 'Seniori', 12, null, null, 60, null);" +
                "insert into prohl (os_cislo, dr_proh, datum) values (950, 1, " + Den(periodicka) + "), (950, 2, '2019-12-15'), (950, 5, " + Den(komplexni) + ");");
            // The employee whose plan is read, set after the seed and before the call.
            Globals.OsCislo = 950;

            DataTable plan = new LekProhlidky().PlanovaneZam();

            // 2 was done once and needs no repeat, 4 waits for the end of the position, 6 is for the over-sixties.
            var rows = plan.Rows.Cast<DataRow>().OrderBy(r => (int)r["druh"]).ToList();
            // After ordering by druh, rows[0] is kind 1 and rows[1] kind 3.
            Assert.Equal(new[] { 1, 3 }, rows.Select(r => (int)r["druh"]).ToArray());
            // Every 24 months from the last one: six months overdue.
            Assert.Equal(periodicka, rows[0]["datum_posl"]);
            // The due date is the last check plus kind 1's cetnost of 24 months.
            Assert.Equal(periodicka.AddMonths(24), rows[0]["datum"]);
            // zpozdeni is counted in whole months.
            Assert.Equal(6, rows[0]["zpozdeni"]);
            // zdroj names the position that requires the check by its cis_pracmist, and
            // riziko_kategorie is kind 1's riziko from dr_proh.
            Assert.Equal("Pracovní místo č. PM10", rows[0]["zdroj"]);
            Assert.Equal("3", rows[0]["riziko_kategorie"]);
            // Never done itself, but the superior check 5 two months ago counts: due in ten months.
            Assert.Equal(komplexni, rows[1]["datum_posl"]);
            // Kind 3 has cetnost 12 and nadrizena 5, so its date runs from the complex check.
            Assert.Equal(komplexni.AddMonths(12), rows[1]["datum"]);
            // A check not yet overdue has no delay: DBNull, not zero or a negative count.
            Assert.Equal(DBNull.Value, rows[1]["zpozdeni"]);
        }
    }
}
