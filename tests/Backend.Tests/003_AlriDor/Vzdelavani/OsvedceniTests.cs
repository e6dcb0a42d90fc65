/*
 * Seeds certificates, a superior-certificate link, training events and a failed attendance for
 * employee 900. It then checks which rows Osvedceni.OsvedZamestnance returns for certificate SV1
 * on 2026-03-10: the failure, and SV2 standing in for SV1.
 */
using System;
using System.Data;
using System.Linq;
using AlriDor;
using AlriDor.Vzdelavani;
using Microsoft.Practices.EnterpriseLibrary.Data;
using Xunit;

namespace Backend.Tests.Vzdelavani
{
    /// <summary>AlriDor.Vzdelavani.Osvedceni: an employee's certificates valid on a day, superior ones standing in, and failed trainings.</summary>
    [Collection("Database")]
    public class OsvedceniTests
    {
        [Fact]
        public void OsvedZamestnance_counts_a_valid_superior_certificate_and_lists_failures_by_date()
        {
            string cs = TestDatabase.Fresh("mzdy_t003sko");
            Globals.Db = DatabaseFactory.CreateDatabase("mzdy", cs, "System.Data.Odbc");
            TestDatabase.Execute("mzdy_t003sko",
                "insert into sko_cisl (cislo, text_osve) values ('SV1', 'Svarec zakladni'), ('SV2', 'Svarec pokrocily'), ('BOZP', 'Skoleni BOZP');" +
                "insert into sko_nadraz_osve (cislo_osve, nadraz_osve) values ('SV1', 'SV2');" +
                "insert into akce_zahl (p_cislo, nazev, pro_co) values (1, 'Kurz SV1', 'SV1'), (2, 'Kurz SV2', 'SV2'), (3, 'Opakovani SV1', 'SV1');" +
                "insert into sko_sezn (p_cislo, os_cislo, cis_osve, datum, plati_do, naklady, lektor) values " +
                "(1, 900, 'SV1', '2020-01-01', '2025-12-31', 1000, null)," +  // expired before the day
                "(2, 900, 'SV2', '2025-06-01', '2027-06-01', 3000, 4)," +     // the superior one, valid
                "(null, 900, 'BOZP', '2026-01-05', null, null, null)," +      // another certificate
                "(2, 901, 'SV2', '2025-06-01', '2027-06-01', 3000, 4);" +     // another employee
                "insert into sko_nespl (p_cislo, os_cislo, datum, duvod) values (3, 900, '2026-02-01', 'O');");

            DataTable osvedceni = Osvedceni.OsvedZamestnance(null, "SV1", 900, new DateTime(2026, 3, 10), null, null, true);

            var rows = osvedceni.Rows.Cast<DataRow>().ToList();
            // Left out: SV1 that expired on 2025-12-31, the BOZP row of another certificate, and
            // employee 901's SV2.
            Assert.Equal(2, rows.Count);
            // The failure row takes its event name from akce_zahl through p_cislo 3, and its
            // stored reason code comes out as text.
            Assert.Equal(new object[] { "SV1", false, "omluvená abs.", "Opakovani SV1" },
                new[] { rows[0]["cis_osve"], rows[0]["ziskano"], rows[0]["duvod"], rows[0]["nazev_akce"] });
            // SV2 counts for SV1 through sko_nadraz_osve. Assert.Equal compares the boxed values
            // one by one, so the column types must match exactly: lektor has to come back as an
            // int 4 and plati_do as a DateTime.
            Assert.Equal(new object[] { "SV2", true, "splnil", new DateTime(2027, 6, 1), 4 },
                new[] { rows[1]["cis_osve"], rows[1]["ziskano"], rows[1]["duvod"], rows[1]["plati_do"], rows[1]["lektor"] });
        }
    }
}
