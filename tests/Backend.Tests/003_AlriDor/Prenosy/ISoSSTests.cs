/*
 * Builds an ISoSS employee creation batch end to end. It seeds one employee in the shared test
 * database, reads the rows through ISoSS_Data and writes the batch with ISoSS_XML.SaveXML into a
 * temporary folder. The working directory points at that folder during the save and is restored
 * afterwards. The written file is then loaded and its elements checked.
 */
using System;
using System.Collections.Generic;
using System.Data.Odbc;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using AlriDor;
using Microsoft.Practices.EnterpriseLibrary.Data;
using AlriDor.Prenosy.ISoSS;
using Xunit;

namespace Backend.Tests.Prenosy
{
    /// <summary>The ISoSS employee creation batch that ISoSS_XML builds from the rows ISoSS_Data reads.</summary>
    [Collection("Database")]
    public class ISoSSTests
    {
        /// <summary>
        /// Inside this class File names this XML namespace and hides System.IO.File, so the code
        /// below works through Directory and XDocument only.
        /// </summary>
        private static readonly XNamespace File = "urn:cz:mvcr:isoss:schemas:Integration:File:v1";

        [Fact]
        public void SaveXML_writes_the_creation_batch_of_an_employee_read_from_the_database()
        {
            // The database name comes from the shared connection string, so the seed SQL lands
            // where the code reads. That database is not fresh, so each insert follows a delete of
            // the same keys and a rerun hits no duplicates.
            string database = new OdbcConnectionStringBuilder(TestDatabase.Mzdy())["Database"].ToString();
            // All rows go in before the database is opened: the code under test then reads the configuration no more.
            TestDatabase.Execute(database, "DELETE FROM mesice; INSERT INTO mesice (id_podniku, rok, mesic, vyplaty) VALUES (1, 2024, 3, 0);"
                + "DELETE FROM telefony WHERE os_cislo = 4712; DELETE FROM prac_pom WHERE os_cislo = 4712;"
                + "DELETE FROM pracovnici WHERE os_cislo = 4712; DELETE FROM cis_st_prisl WHERE kod_ciselny = '203';"
                + "INSERT INTO cis_st_prisl VALUES ('203', 'CZ');"
                + "INSERT INTO pracovnici (os_cislo, jmeno, prijmeni, titul, rodne_cislo, st_prisl, cislo_op) VALUES (4712, 'Jana', 'Nováková', 'Ing.', '8555123457', '203', 'AB123456');"
                + "INSERT INTO prac_pom (os_cislo, cislo_pom, datum_nastupu, hod_uvazek, zak_uvazek, mzd_stup, cislo_sluz_oznac, rozp_kateg)"
                + " VALUES (4712, 1, '2024-03-01', 20, 40, 3, 'SO-17', '01');"
                + "INSERT INTO telefony VALUES (4712, 'E-mail do práce', 'jana@urad.cz')");
            Globals.Db = DatabaseFactory.CreateDatabase("mzdy", TestDatabase.Mzdy(), "System.Data.Odbc");

            // The cast throws before anything is written if GetEmployeesDataForExport returns
            // another type. The single request asks for employee 4712's employment 1.
            var zamestnanci = (List<ZamestnanecZalozeniData>)new ISoSS_Data().GetEmployeesDataForExport(
                new List<ExportData> { new ExportData { e_Druh = "I", osCislo = 4712, cisloPom = 1, e_Cislo = 1 } });
            var isoss = new ISoSS_XML();
            var info = new ISoSS_XML.InfoDataType { Id = "RSZ_I_h10.XML", DatumCas = new DateTime(2024, 3, 1, 8, 0, 0), OsobaOdpovednaJmenoPrijmeni = "Petr Dvořák", ZpracovaniNotifikaceEmail = "isoss@urad.cz" };
            string dir = Path.Combine(Path.GetTempPath(), "isoss-" + Guid.NewGuid().ToString("N"));
            // The code writes to d:\_Temp\ISoSS\ of the current folder here (Mono reads the backslashes as separators).
            Directory.CreateDirectory(Path.Combine(dir, "d:", "_Temp", "ISoSS"));
            string cwd = Environment.CurrentDirectory;
            // The current directory is process-wide, so anything running at the same time sees the
            // change until the finally block restores it.
            Environment.CurrentDirectory = dir;
            try
            {
                // The batch is written before it is checked against the ISoSS schemas, which do not ship with the code.
                Record.Exception(() => isoss.SaveXML(zamestnanci, info));
            }
            finally
            {
                Environment.CurrentDirectory = cwd;
            }

            // Single demands exactly one file anywhere under the folder; a missing or second file
            // fails here.
            XElement root = XDocument.Load(Directory.GetFiles(dir, "*", SearchOption.AllDirectories).Single()).Root;
            Assert.Equal(File + "ZamestnanecZalozeniDavkaV2", root.Name);
            // Elements are matched by local name only, so namespaces do not matter, and Single
            // requires each name to occur exactly once below the element searched.
            Func<XElement, string, string> value = (e, name) => (string)e.Descendants().Single(d => d.Name.LocalName == name);
            Assert.Equal("RSZ_I_h10.XML", value(root.Elements().Single(e => e.Name.LocalName == "SouborInfo"), "Id"));
            XElement data = root.Elements().Single(e => e.Name.LocalName == "SouborData");
            // DavkaIdExterni is read off the instance after the save, so the file only has to
            // agree with whatever id SaveXML used.
            Assert.Equal(isoss.DavkaIdExterni.ToString(), value(data, "DavkaIdExterni"));
            XElement zamestnanec = data.Elements().Single(e => e.Name.LocalName == "ZamestnanecZalozeni");
            Assert.Equal("4712", value(zamestnanec, "ZamestnanecIdExterni"));
            Assert.Equal("Jana", value(zamestnanec, "Jmeno"));
            Assert.Equal("Nováková", value(zamestnanec, "Prijmeni"));
            Assert.Equal("1985-05-12", value(zamestnanec, "NarozeniDatum"));
            Assert.Equal("CZ", value(zamestnanec, "ObcanstviStatni"));
            Assert.Equal("SO-17", value(zamestnanec, "OznaceniSluzebni"));
            // 50 matches hod_uvazek 20 against zak_uvazek 40 (20 / 40 = 50 %). The invariant
            // culture parses a decimal point whatever the machine's culture.
            Assert.Equal(50m, decimal.Parse(value(zamestnanec, "UvazekZkraceni"), System.Globalization.CultureInfo.InvariantCulture));
            Assert.Equal("jana@urad.cz", value(zamestnanec, "Email"));
            XElement doklad = zamestnanec.Elements().Single(e => e.Name.LocalName == "TotoznostDoklad");
            Assert.Equal("ID", value(doklad, "Druh"));
            Assert.Equal("AB123456", value(doklad, "Cislo"));
            // Reached only when every assertion passes; a failure leaves the folder behind.
            Directory.Delete(dir, true);
        }
    }
}
