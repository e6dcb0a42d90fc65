using System;
using AlriDor;
using AlriDor.Prava;
using Microsoft.Practices.EnterpriseLibrary.Data;
using Xunit;

namespace Backend.Tests.Prava
{
    /// <summary>AlriDor.Prava.RadkovePrava: whom a manager may see when the row rights follow the systemisation, employment by employment.</summary>
    [Collection("Database")]
    public class RadkovePravaTests
    {
        [Fact]
        public void Systemisation_rights_open_the_employments_below_the_managers_position_only()
        {
            string cs = TestDatabase.Fresh("mzdy_t003rp");
            Globals.Db = DatabaseFactory.CreateDatabase("mzdy", cs, "System.Data.Odbc");
            TestDatabase.Execute("mzdy_t003rp",
                "insert into systemiz_podnik (id_systemizace, navrh) values (9, 0);" +
                "insert into system_stromy (id_stromu, id_systemizace, zakladni) values (90, 9, 1);" +
                "insert into systemizace (id_systemizace, id_stromu, id_pracmist, id_nadrizeny, typ_polozky, poradi) values " +
                "(9, 90, 200, 0, 1, 1), (9, 90, 201, 200, 1, 2), (9, 90, 202, 201, 1, 3), (9, 90, 204, 0, 1, 4);" +
                "insert into prac_mist (id_pracmist, cis_pracmist, naz_pracmist) values (200, 'R200', 'Reditel'), (201, 'R201', 'Vedouci'), (202, 'R202', 'Referent'), (204, 'R204', 'Jinde');" +
                "insert into atributy (cis_atributu, naz_atributu, cis_skup_atr) values (1, 'Stredisko', 1);" +
                "insert into prac_mist_atrib (id, id_pracmist, cis_atributu, hodnota) values (1, 201, 1, 'S1'), (2, 202, 1, 'S2'), (3, 204, 1, 'S9');" +
                "insert into pracovnici (os_cislo, id_podniku, jmeno, prijmeni) values (2000, 1, 'A', 'Reditel'), (2001, 1, 'B', 'Vedouci'), (2002, 1, 'C', 'Referent');" +
                // 2002 holds one employment below the manager and a second one elsewhere.
                "insert into prac_pom (os_cislo, cislo_pom, druh_pom, datum_nastupu, id_pracmist) values " +
                "(2000, 1, '1', '2020-01-01', 200), (2001, 1, '1', '2020-01-01', 201), (2002, 1, '1', '2020-01-01', 202), (2002, 2, '1', '2022-01-01', 204);");

            // The portal's settings: rights by the systemisation, per employment (saved as the settings page does).
            Parametry.ParametrUloz("TypRadPrav", "2");
            Parametry.ParametrUloz("TypRadPravSystemiz", "0");
            Parametry.ParametrUloz("RadPravSystemizPomery", "a");

            try
            {
                var prava = new RadkovePrava(2000, new DateTime(2026, 7, 20));

                Assert.Equal(RadpravaTyp.SYSTEMIZACE, prava.TypPrav);
                Assert.True(prava.OsCislo(2001, (short?)1, false));
                Assert.True(prava.OsCislo(2002, (short?)1, false));
                Assert.False(prava.OsCislo(2002, (short?)2, false));
                // Only the direct subordinates when asked for them.
                Assert.True(prava.OsCislo(2001, (short?)1, true));
                Assert.False(prava.OsCislo(2002, (short?)1, true));
                // The cost centres of the positions below.
                Assert.True(prava.Stredisko("S2"));
                Assert.False(prava.Stredisko("S9"));
            }
            finally
            {
                // The settings are kept per database name in static memory: later tests read their own again.
                foreach (string nazev in new[] { "TypRadPrav", "TypRadPravSystemiz", "RadPravSystemizPomery" })
                    Globals.RemoveStaticVar(Parametry.getCachePrefix() + nazev);
            }
        }
    }
}
