/*
 * Runs BelnoTroCommand.exe end to end, one action per test, each inside its own BelnoTroRun with a
 * freshly created database. A test seeds rows from the SQL constants below and starts the command
 * with its /z and /c switches, plus /f where given. It then checks what the process produced:
 * records taken by the in-process services, files written into the run's directory, mail caught by
 * the SMTP sink, or rows the command changed. The constants are plain SQL batches that are
 * concatenated, so a test adds systemisation or a waiting request to the employee as its action
 * needs.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Xunit;

namespace Backend.Tests.BelnoTro
{
    /// <summary>
    /// BelnoTroCommand's actions, each run as the README starts it (mono BelnoTroCommand.exe /z.. /c..) on
    /// rows put in a fresh database, against the BelnoTro.Services stand-ins.
    /// </summary>
    public class BelnoTroCommandTests
    {
        /// <summary>
        /// One employee, personal number 7, with contract 1, whose contract kind '1' has its lookup
        /// row. The tests below rely on numbers 7 and 1 and on this contract's start date.
        /// </summary>
        private const string Employee =
            "INSERT INTO pracovnici (os_cislo, jmeno, prijmeni, titul, rodne_cislo, datum_narozeni) VALUES (7, 'Jana', 'Nováková', 'Ing.', '8055121234', '1980-05-12');" +
            "INSERT INTO prac_pom (os_cislo, cislo_pom, druh_pom, datum_nastupu, prac_str, zak_uvazek, hod_uvazek, id_pracmist, typ_mzdy, duvod_nast) VALUES (7, 1, '1', '2020-01-01', '100', 1, 8, 1, 0, '1');" +
            "INSERT INTO cis_druh_pom (uziv_druh, vyznam) VALUES ('1', 'Hlavní pracovní poměr');";

        /// <summary>The valid systemisation: job position 1 in centre 100.</summary>
        private const string Systemisation =
            "INSERT INTO systemiz_podnik (id_systemizace, navrh, datum_od) VALUES (1, 0, '2020-01-01');" +
            "INSERT INTO system_stromy (id_stromu, id_systemizace, zakladni) VALUES (1, 1, 1);" +
            "INSERT INTO prac_mist (id_pracmist, cis_pracmist, naz_pracmist) VALUES (1, 'PM1', 'Mzdová účetní');" +
            "INSERT INTO systemizace (id_systemizace, id_pracmist, id_stromu, typ_polozky, datum_od) VALUES (1, 1, 1, 1, '2020-01-01');" +
            "INSERT INTO prac_mist_atrib (id_pracmist, cis_atributu, hodnota) VALUES (1, 1, '100');" +
            "INSERT INTO stred (str, nazev) VALUES ('100', 'Ředitelství');";

        /// <summary>Jana's leave request waits for approval; its state reminds the addressee [oc=7] every 24 hours.</summary>
        private const string WaitingRequest =
            "INSERT INTO telefony (os_cislo, tel_kam, tel_cislo) VALUES (7, 'E-mail do práce', 'jana@example.test');" +
            "INSERT INTO workfl_master (id, typ, nazev) VALUES (1, 'dovol', 'Dovolená');" +
            "INSERT INTO workfl_stavy (id, id_master, stav, popis, faze, sys_stav, oznam) VALUES (1, 1, 'schvaleni', 'Ke schválení', 1, 'r', '[oc=7]');" +
            "INSERT INTO workfl_hl (id_poz, os_cislo, cislo_pom, typ, agenda, id_master) VALUES (1, 7, 1, 'dovol', 'dovol', 1);" +
            "INSERT INTO workfl_body (id, id_poz, verze, datum_od, datum_do, obdobi) VALUES (1, 1, 1, '2026-01-12', '2026-01-14', '2026-01-01');" +
            "INSERT INTO workfl_proc (id, id_poz, poradi, stav, sys_stav, faze, faze_akt, zapsal, datum, cas, resitel, oznam, vlastnosti_stavu) " +
            "VALUES (1, 1, 1, 'schvaleni', 'r', 1, 1, 7, '2026-01-05', '080000', 7, '[oc=7]', '[NotifInterval=24]');";

        [Fact]
        public void Help_prints_the_usage()
        {
            using (var run = new BelnoTroRun("belnotro_help"))
                Assert.Contains("Parametry:", run.Command("help"));
        }

        [Fact]
        public void A_switch_without_z_or_c_is_refused()
        {
            using (var run = new BelnoTroRun("belnotro_switch"))
            {
                int exit;
                // The first switch starts with /x, so the command must refuse it with a non-zero
                // exit code and its message.
                string output = run.Command(out exit, "/xcmsscore", "/cwebservice");
                Assert.NotEqual(0, exit);
                Assert.Contains("Parametr musí začínat /z nebo /c", output);
            }
        }

        [Fact]
        public void Cmsscore_sends_a_new_employee_to_core_and_marks_the_change()
        {
            using (var run = new BelnoTroRun("belnotro_core"))
            {
                // The dbarch row records an unprocessed insert into pracovnici for employee 7. The
                // run is expected to send that employee and mark the row as processed.
                run.Sql(Employee + "INSERT INTO dbarch (id, druh_zmeny, tabulka, podminka, os_cislo, datum_zmeny, zapis) VALUES (1, 'I', 'pracovnici', 'os_cislo=7 ', 7, CURRENT_DATE, 0);");
                run.Command("/zcmsscore", "/cwebservice");
                // Single also proves that no other employee was sent.
                var sent = run.Core.Employees.Single();
                Assert.Equal(7, sent.PersonalNumber);
                Assert.Equal("Nováková", sent.LastName);
                Assert.Equal("1", run.Scalar("SELECT zpracovano FROM dbarch WHERE id = 1"));
            }
        }

        [Fact]
        public void Cmsscore_to_a_file_exports_the_employees()
        {
            using (var run = new BelnoTroRun("belnotro_corexml"))
            {
                run.Sql(Employee);
                // A bare file name after /c resolves against the working directory, which is the
                // run's directory, hence PathOf.
                run.Command("/zcmsscore", "/ccore.xml");
                var doc = XDocument.Load(run.PathOf("core.xml"));
                Assert.Equal("7", doc.Descendants("Zamestnanec").Single().Element("OsobniCislo").Value);
            }
        }

        [Fact]
        public void Cmsssap_says_the_export_is_retired()
        {
            using (var run = new BelnoTroRun("belnotro_sap_old"))
                Assert.Contains("Daný export již není dostupný!", run.Command("/zcmsssap", "/csap.xml"));
        }

        [Fact]
        public void Cmsssap_activecontracts_exports_the_contracts_to_a_file()
        {
            using (var run = new BelnoTroRun("belnotro_sap"))
            {
                run.Sql(Employee + Systemisation);
                // Here the target is an absolute path inside the run's directory.
                run.Command("/zcmsssap_activecontracts", "/c" + run.PathOf("sap.xml"));
                XElement employee = XDocument.Load(run.PathOf("sap.xml")).Descendants("Zamestnanec").Single();
                Assert.Equal("7", employee.Element("OsobniCislo").Value);
                // The position is written as its code and its name joined by one space.
                Assert.Equal("PM1 Mzdová účetní", employee.Element("PracMist").Value);
                Assert.Equal("01", employee.Element("Persk").Value);
            }
        }

        [Fact]
        public void Clarity_writes_the_changed_contract_as_a_resource()
        {
            using (var run = new BelnoTroRun("belnotro_clarity"))
            {
                // The change row points at contract 1 of employee 7 through its condition and its
                // os_cislo and cislo_pom columns.
                run.Sql(Employee + "INSERT INTO dbarch (id, druh_zmeny, tabulka, podminka, os_cislo, cislo_pom, datum_zmeny, zapis) VALUES (1, 'I', 'prac_pom', 'os_cislo=7 AND cislo_pom=1', 7, 1, CURRENT_DATE, 0);");
                run.Command("/zdravalio_clarity", "/cwebservice", "/fautoclose");
                var resource = run.Soap.ClarityResources.Single();
                // The resource id joins personal number and contract number with a hyphen: 7 and 1
                // give 7-1.
                Assert.Equal("7-1", (string)resource.Attribute("resourceId"));
                Assert.Equal("2020-01-01", (string)resource.Attribute("hireDate"));
                // The single login the command used towards the service is recorded by the SOAP
                // services.
                Assert.Equal("belnotro", run.Soap.ClarityLogins.Single());
            }
        }

        [Fact]
        public void Clarity_allcontracts_sends_every_contract()
        {
            using (var run = new BelnoTroRun("belnotro_clarity_all"))
            {
                // The second contract has no change row, so /fallcontracts must send it anyway.
                // The ids are sorted because the send order is not asserted.
                run.Sql(Employee + "INSERT INTO prac_pom (os_cislo, cislo_pom, druh_pom, datum_nastupu) VALUES (7, 2, '1', '2021-01-01');");
                run.Command("/zdravalio_clarity", "/cwebservice", "/fallcontracts");
                Assert.Equal(new[] { "7-1", "7-2" }, run.Soap.ClarityResources.Select(r => (string)r.Attribute("resourceId")).OrderBy(x => x));
            }
        }

        [Fact]
        public void OKbase_to_a_directory_writes_the_three_csv_files()
        {
            using (var run = new BelnoTroRun("belnotro_okcsv"))
            {
                run.Sql(Employee + Systemisation);
                // The directory is created before the run and passed with a trailing slash.
                Directory.CreateDirectory(run.PathOf("ok"));
                run.Command("/zmivarixOKbase", "/c" + run.PathOf("ok") + "/", "/fautoclose");
                // The files are semicolon-separated, and each check matches a fragment of one row.
                // The position's start date appears as day.month.year without leading zeros.
                Assert.Contains("7;Nováková;Jana;Ing.;", File.ReadAllText(run.PathOf("ok/zamestnanci.csv")));
                Assert.Contains("Mzdová účetní;1;1.1.2020;;100;", File.ReadAllText(run.PathOf("ok/pracovni_mista.csv")));
                Assert.Contains("Ředitelství;100;", File.ReadAllText(run.PathOf("ok/organizacni_jednotky.csv")));
            }
        }

        [Fact]
        public void WorfklService_mails_the_reminder_of_a_waiting_request()
        {
            using (var run = new BelnoTroRun("belnotro_workflow"))
            {
                var mails = new List<string>();
                int port = run.StartSmtp(mails);
                // The sink's port is stored in the Email SMTP parameter as host and port separated
                // by a comma.
                run.Sql(Employee + WaitingRequest + "INSERT INTO prtl_parametry (nazev, hodnota) VALUES ('Email SMTP', '127.0.0.1," + port + "'), ('Email KSPortálu', 'portal@example.test');");
                run.Command("/zWorfklService", "/cx");
                // Single means exactly one reminder was sent, and it goes to the work e-mail
                // stored in telefony for employee 7.
                Assert.Contains("jana@example.test", mails.Single());
                // Trimmed before comparing, since the stored address may be padded.
                Assert.Equal("jana@example.test", ((string)run.Scalar("SELECT adresa FROM zpravy")).Trim());
                // A non-null last_notif shows the request was marked as notified.
                Assert.NotEqual(DBNull.Value, run.Scalar("SELECT last_notif FROM workfl_hl WHERE id_poz = 1"));
            }
        }

        [Fact]
        public void Insolvence_asks_the_register_and_stores_a_found_proceeding()
        {
            using (var run = new BelnoTroRun("belnotro_isir"))
            {
                run.Sql(Employee);
                // The register is preloaded with a proceeding whose birth number and names match
                // the seeded employee.
                run.Soap.IsirRegister.Add(XElement.Parse("<data xmlns='http://isirws.cca.cz/types/'><rc>8055121234</rc><datumNarozeni>1980-05-12</datumNarozeni>" +
                    "<nazevOsoby>NOVÁKOVÁ</nazevOsoby><jmeno>JANA</jmeno><bcVec>12</bcVec><rocnik>2024</rocnik><druhStavKonkursu>KONKURS</druhStavKonkursu></data>"));
                run.Command("/zInsolvence", "/cwebservice", "/fautoclose");
                // One query the register received must carry the employee's birth number in an rc
                // element, matched by local name so the namespace does not matter.
                Assert.Contains(run.Soap.IsirQueries, q => q.Descendants().Any(e => e.Name.LocalName == "rc" && e.Value == "8055121234"));
                // The stored file mark is built from the record's bcVec and rocnik: 12 and 2024
                // give INS 12/2024.
                Assert.Equal("INS 12/2024", ((string)run.Scalar("SELECT spis_znacka FROM insr_osoba WHERE rc = '8055121234'")).Trim());
            }
        }
    }
}
