/*
 * Checks PozadavekSeznam.Delete on a fresh database with two identical requests, 501 and 502, each
 * with rows in every related table. After 501 is deleted, rows are counted per table, expecting
 * none of 501 left and those of 502 untouched. Tabulky lists the tables keyed by id_poz.
 * workfl_ext_call and prilohy are checked apart because they point at the request another way.
 */
using AlriDor;
using AlriDor.Data;
using AlriDor.Pozadavky;
using Microsoft.Practices.EnterpriseLibrary.Data;
using Xunit;

namespace Backend.Tests.Pozadavky
{
    /// <summary>
    /// Deleting a request from the request list: its class is made by the header's typ from the assembly
    /// "Zdroje", and the request leaves with its body, steps, mailed links, records, addressees, values,
    /// absences and attachments, while another request stays.
    /// </summary>
    [Collection("Database")]
    public class PozadavekSeznamTests
    {
        /// <summary>
        /// Every table here has an id_poz column; each must lose the deleted request's rows and
        /// keep the other request's.
        /// </summary>
        private static readonly string[] Tabulky =
        {
            "workfl_hl", "workfl_body", "workfl_proc", "workfl_zazn", "workfl_adresati", "workfl_hodnoty", "workfl_absence",
        };

        [Fact]
        public void Delete_removes_every_row_of_the_request_and_only_of_it()
        {
            string cs = TestDatabase.Fresh("mzdy_tests_pozadavky");
            Globals.Db = DatabaseFactory.CreateDatabase("mzdy", cs, "System.Data.Odbc");
            string radky = "";
            foreach (int id in new[] { 501, 502 })
            {
                // string.Format puts the request id in each {0}: "{0}1" and "{0}2" make body ids
                // such as 5011 and 5012, and the step id equals the request id, so a mailed link's
                // proc_id is 501 or 502 as well.
                radky += string.Format(
                    "insert into workfl_hl (id_poz, os_cislo, cislo_pom, typ, agenda, id_master, storno) values ({0}, 100, 1, 'dokument', 'dok', 1, 0);" +
                    "insert into workfl_body (id, id_poz, verze, datum_od, datum_do, pul_den, doba, titul) values ({0}1, {0}, 1, '2026-01-01', '2026-01-31', 'n', 480, 'Potvrzeni');" +
                    "insert into workfl_body (id, id_poz, verze) values ({0}2, {0}, 2);" +
                    "insert into workfl_proc (id, id_poz, poradi, stav, faze, zapsal, datum, cas) values ({0}, {0}, 1, 'zadan', 1, 100, '2026-01-05', '101500');" +
                    "insert into workfl_ext_call (hash_code, proc_id, stav, adresat, zpracovano) values ('h{0}', {0}, 'schvalen', 200, 'i');" +
                    "insert into workfl_zazn (id_poz, text) values ({0}, 'zadan');" +
                    "insert into workfl_adresati (id_poz, os_cislo) values ({0}, 200);" +
                    "insert into workfl_hodnoty (id_poz, klic, hodnota) values ({0}, 'koho_osc', '100');" +
                    "insert into workfl_absence (os_cislo, cislo_pom, dat_od, id_poz) values (100, 1, '2026-01-05', {0});" +
                    "insert into prilohy (id, vlastnik, vazba_vlastnik, id_info_blob, nazev) values ({0}, 'workfl_hl', 'id_poz={0}', 0, 'potvrzeni.pdf');", id);
            }
            // All inserts of both requests run in one psql call.
            TestDatabase.Execute("mzdy_tests_pozadavky", radky);

            PozadavekSeznam.Delete(501, 501, "");

            foreach (string tabulka in Tabulky)
            {
                // The message names the table whose count failed.
                Assert.True(Pocet(tabulka, "id_poz = 501") == 0, tabulka + " keeps rows of the deleted request");
                Assert.True(Pocet(tabulka, "id_poz = 502") > 0, tabulka + " lost the other request");
            }
            // Mailed links hang on the step through proc_id, the workfl_proc id, equal to the
            // request id here.
            Assert.Equal(0, Pocet("workfl_ext_call", "proc_id = 501"));
            Assert.Equal(1, Pocet("workfl_ext_call", "proc_id = 502"));
            // Attachments are tied to the request only by the text 'id_poz=501' in vazba_vlastnik,
            // with vlastnik 'workfl_hl'.
            Assert.Equal(0, Pocet("prilohy", "vazba_vlastnik = 'id_poz=501'"));
            Assert.Equal(1, Pocet("prilohy", "vazba_vlastnik = 'id_poz=502'"));
        }

        /// <summary>
        /// Counts a table's rows matching the condition through SqlPrikaz, so through Globals.Db;
        /// count(*) is cast because PostgreSQL returns it as bigint.
        /// </summary>
        private static int Pocet(string tabulka, string podminka)
        {
            return SqlPrikaz.ExecuteScalarInt32("select cast(count(*) as integer) from " + tabulka + " where " + podminka, -1);
        }
    }
}
