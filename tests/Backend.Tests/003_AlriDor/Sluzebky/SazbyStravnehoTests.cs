using System;
using System.Collections.Generic;
using AlriDor;
using AlriDor.Sluzebky;
using Microsoft.Practices.EnterpriseLibrary.Data;
using Xunit;

namespace Backend.Tests.Sluzebky
{
    /// <summary>
    /// AlriDor.Sluzebky.SazbyStravneho: the foreign meal allowance of a trip day. Loading the rates is behind the
    /// business-trip module (Zakaznik.HasModul), which stays closed: the test loads them past that check.
    /// </summary>
    [Collection("Database")]
    public class SazbyStravnehoTests
    {
        [Fact]
        public void GetSazbu_takes_the_companys_rate_in_force_and_cuts_it_by_the_hours_of_the_day()
        {
            string cs = TestDatabase.Fresh("mzdy_t003slc");
            Globals.Db = DatabaseFactory.CreateDatabase("mzdy", cs, "System.Data.Odbc");
            TestDatabase.Execute("mzdy_t003slc",
                "insert into slc_cis_strav_z (plati_od, zeme, sazbazak, sazba, mena, kapesne, id_podniku) values " +
                "('2025-01-01', 'D', 45, 45, 'EUR', null, 0), ('2026-01-01', 'D', 40, 40, 'EUR', null, 0)," +
                "('2026-01-01', 'D', 50, 50, 'EUR', null, 5), ('2026-01-01', 'D', 99, 99, 'EUR', null, 7)," +
                "('2026-01-01', 'A', 35, 35, 'EUR', null, 0);");

            var sazby = new SazbyStravneho(new DateTime(2026, 3, 1), new DateTime(2026, 3, 31), false,
                new SazbyStravenehoZahraniciParams { Zeme = new List<string> { "D" }, IdPodniku = 5 }, false);
            Assert.False(sazby.Modul_SLUZCESTY);
            sazby.LoadZahranicni();

            string mena;
            // 12-18 hours abroad: two thirds of company 5's rate 50, rounded down to cents.
            Assert.Equal(33.33m, sazby.GetSazbu(new DateTime(2026, 3, 10), "D", 14, out mena, false));
            Assert.Equal("EUR", mena);
            // Over 18 hours the full rate; under an hour nothing.
            Assert.Equal(50m, sazby.GetSazbu(new DateTime(2026, 3, 10), "D", 20, out mena, false));
            Assert.Equal(0m, sazby.GetSazbu(new DateTime(2026, 3, 10), "D", 0.5m, out mena, false));
            // 1-12 hours: a third, but on an extended trip (ab_naroknatuzstr) only past 5 hours.
            Assert.Equal(16.66m, sazby.GetSazbu(new DateTime(2026, 3, 10), "D", 3, out mena, false));
            Assert.Equal(0m, sazby.GetSazbu(new DateTime(2026, 3, 10), "D", 3, out mena, true));
            // A country that was not asked for has no rate.
            Assert.Equal(0m, sazby.GetSazbu(new DateTime(2026, 3, 10), "A", 20, out mena, false));
            Assert.Null(mena);
        }
    }
}
