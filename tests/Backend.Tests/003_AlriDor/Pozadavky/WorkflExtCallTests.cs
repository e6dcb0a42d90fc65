/*
 * Checks WorkflExtCall.ValidacePozadavku on a fresh database with one workflow 'dokument', one
 * phase and one state 'schvalen', whose validation rule requires poz.IdPoz < 700. Requests 601 and
 * 701 each get a step and a mailed link, 'h601' and 'h701', asking for that state on behalf of
 * approver 200. A known link whose rule passes returns the request id, the state and the approver.
 * An unknown hash and a failing rule both throw.
 */
using System;
using AlriDor;
using AlriDor.Pozadavky;
using Microsoft.Practices.EnterpriseLibrary.Data;
using Xunit;

namespace Backend.Tests.Pozadavky
{
    /// <summary>
    /// Approving a request from the link in its mail: the link names the request, the state to go to and the
    /// approver, and the state's validation rule of the workflow decides whether the step may run.
    /// </summary>
    [Collection("Database")]
    public class WorkflExtCallTests
    {
        [Fact]
        public void ValidacePozadavku_returns_the_step_of_a_known_link_and_refuses_an_unknown_link_or_a_failed_rule()
        {
            string cs = TestDatabase.Fresh("mzdy_tests_schvaleni");
            Globals.Db = DatabaseFactory.CreateDatabase("mzdy", cs, "System.Data.Odbc");
            string radky =
                "insert into workfl_master (id, typ, nazev) values (1, 'dokument', 'Dokument');" +
                "insert into workfl_faze (id_master, faze, popis) values (1, 1, 'Schvaleni');" +
                "insert into workfl_stavy (id, id_master, faze, stav, sys_stav, popis, validace) values " +
                "(1, 1, 1, 'schvalen', 's', 'Schvaleno', '[poz.IdPoz < 700|Pozadavek uz nelze schvalit]');";
            foreach (int id in new[] { 601, 701 })
            {
                radky += string.Format(
                    "insert into workfl_hl (id_poz, os_cislo, cislo_pom, typ, agenda, id_master, storno) values ({0}, 100, 1, 'dokument', 'dok', 1, 0);" +
                    "insert into workfl_proc (id, id_poz, poradi, stav, sys_stav, faze, faze_akt, zapsal, datum, cas) values ({0}, {0}, 1, 'zadan', 'n', 1, 1, 100, '2026-01-05', '101500');" +
                    "insert into workfl_ext_call (hash_code, proc_id, stav, adresat, zpracovano) values ('h{0}', {0}, 'schvalen', 200, 'i');", id);
            }
            TestDatabase.Execute("mzdy_tests_schvaleni", radky);
            var odkazy = new WorkflExtCall();

            // The approver comes back as the decimal 200m; 601 is both the step's and the
            // request's id here.
            Assert.Equal((601, "schvalen", 200m), odkazy.ValidacePozadavku("h601", null));
            // A hash with no workfl_ext_call row fails with a message containing "neexistuje".
            Assert.Contains("neexistuje", Assert.ThrowsAny<Exception>(() => odkazy.ValidacePozadavku("h999", null)).Message);
            // 701 is not below 700, so the rule fails and its text after "|" appears in the error.
            Assert.Contains("Pozadavek uz nelze schvalit", Assert.ThrowsAny<Exception>(() => odkazy.ValidacePozadavku("h701", null)).Message);
        }
    }
}
