/*
 * Checks MzdoveUdaje.Zamestatnec on a fresh database with one employee, their health insurer and
 * three payment accounts. The insurer is linked by code 111 from pracovnici.zdrav_poj to
 * osoby_typ.n_pole1 of type 'zp', whose osoby row gives its name. The employee is chosen through
 * Globals.OsCislo, set before the call.
 */
using System;
using System.Data;
using System.Linq;
using AlriDor;
using AlriDor.Personal;
using Microsoft.Practices.EnterpriseLibrary.Data;
using Xunit;

namespace Backend.Tests.Personal
{
    /// <summary>The payroll data page of the employee: insurer by name, tax relief, consent, and the default account of the period.</summary>
    [Collection("Database")]
    public class MzdoveUdajeTests
    {
        [Fact]
        public void Zamestatnec_shows_the_insurer_by_name_and_the_default_account_valid_in_the_period()
        {
            string cs = TestDatabase.Fresh("mzdy_tests_mzdove");
            Globals.Db = DatabaseFactory.CreateDatabase("mzdy", cs, "System.Data.Odbc");
            // Of the three accounts, the old default ended in 2019 and only 333-hlavni of the two
            // current ones is flagged vychozi_ucet 'a'; the test expects that one, so neither an
            // expired default nor a current non-default account may win.
            TestDatabase.Execute("mzdy_tests_mzdove",
                "insert into osoby (id_osoby, nazev) values (11, 'Vseobecna zdravotni pojistovna');" +
                "insert into osoby_typ (id_osoby, typ, n_pole1) values (11, 'zp', 111);" +
                "insert into pracovnici (os_cislo, id_podniku, jmeno, prijmeni, zdrav_poj, dan_sleva, souhlas_cud_mzd, clen_roh) values (700, 1, 'Jana', 'Mala', 111, 'a', 'a', 'n');" +
                "insert into prac_pom (os_cislo, cislo_pom, datum_nastupu) values (700, 1, '2020-01-01');" +
                "insert into platby (os_cislo, dat_od, dat_do, vychozi_ucet, cislo_platby, cislo_banky) values " +
                "(700, '2018-01-01', '2019-12-31', 'a', '111-stary', '0300'), (700, '2020-01-01', null, 'n', '222-vedlejsi', '0800'), (700, '2020-01-01', null, 'a', '333-hlavni', '0100');");
            Globals.OsCislo = 700;

            DataTable udaje = new MzdoveUdaje().Zamestatnec();

            DataRow row = Assert.Single(udaje.Rows.Cast<DataRow>());
            // Code and name are joined with " - ".
            Assert.Equal("111 - Vseobecna zdravotni pojistovna", row["zdrav_poj"]);
            Assert.Equal("Ano", row["dan_sleva"]);
            // The consent flag 'a' comes back as the boolean true, while dan_sleva and clen_roh
            // come back as the texts "Ano" and "Ne".
            Assert.Equal(true, row["souhlas_cud"]);
            Assert.Equal("Ne", row["clen_roh"]);
            Assert.Equal("333-hlavni", row["cislo_platby"]);
            Assert.Equal("0100", row["cislo_banky"]);
        }
    }
}
