using System;
using System.Linq;
using AlriDor;
using AlriDor.Funkce;
using Microsoft.Practices.EnterpriseLibrary.Data;
using Xunit;

namespace Backend.Tests.Funkce
{
    /// <summary>AlriDor.Funkce.PracdnySvatky: an employment's working days, holidays and their hours over several months.</summary>
    [Collection("Database")]
    public class PracdnySvatkyTests
    {
        [Fact]
        public void Get_counts_the_calendars_days_from_the_start_of_the_employment_at_its_daily_hours()
        {
            string cs = TestDatabase.Fresh("mzdy_t003kal");
            Globals.Db = DatabaseFactory.CreateDatabase("mzdy", cs, "System.Data.Odbc");
            TestDatabase.Execute("mzdy_t003kal",
                // Weekdays work, weekends and the holidays (Good Friday, Easter Monday, 1 and 8 May) do not.
                "insert into kalendar (datum, prac_den, svatek) select d, " +
                "case when extract(isodow from d) > 5 or d in ('2026-04-03', '2026-04-06', '2026-05-01', '2026-05-08') then 'n' else 'p' end, " +
                "case when d in ('2026-04-03', '2026-04-06', '2026-05-01', '2026-05-08') then 'a' else 'n' end " +
                "from generate_series(date '2026-03-20', date '2026-06-10', interval '1 day') as g(d);" +
                // Half-time: 4 hours a day of the full 8, from 15 April.
                "insert into prac_pom (os_cislo, cislo_pom, druh_pom, datum_nastupu, typ_kal, smena, hod_uvazek, zak_uvazek) values (600, 1, '1', '2026-04-15', 1, null, 4, 8);");

            StrPracdnySvatky fond = PracdnySvatky.Get(600, 1, new DateTime(2026, 4, 1), new DateTime(2026, 5, 31));

            // 15-30 April: 12 working days, the Easter holidays were before the start; May: 19 and two holidays.
            Assert.Equal((short?)31, fond.Prac);
            Assert.Equal((short?)2, fond.Svat);
            Assert.Equal(124m, fond.Prhod);
            Assert.Equal(8m, fond.Svhod);
            Assert.Equal(new DateTime(2026, 4, 15), fond.Ddny.Min(d => d.Datum));
            Assert.Equal(new[] { new DateTime(2026, 5, 1), new DateTime(2026, 5, 8) }, fond.Ddny.Where(d => d.Svatek).Select(d => d.Datum).ToArray());
        }
    }
}
