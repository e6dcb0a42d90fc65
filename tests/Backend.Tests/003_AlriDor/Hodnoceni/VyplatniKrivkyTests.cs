using AlriDor;
using AlriDor.Hodnoceni;
using Microsoft.Practices.EnterpriseLibrary.Data;
using Xunit;

namespace Backend.Tests.Hodnoceni
{
    /// <summary>AlriDor.Hodnoceni.VyplatniKrivky: an evaluation's fulfilment turned into the payout by a piecewise linear curve.</summary>
    [Collection("Database")]
    public class VyplatniKrivkyTests
    {
        [Fact]
        public void PrepocetKrivkou_interpolates_between_the_points_and_is_flat_past_the_last_one()
        {
            string cs = TestDatabase.Fresh("mzdy_t003hod");
            Globals.Db = DatabaseFactory.CreateDatabase("mzdy", cs, "System.Data.Odbc");
            TestDatabase.Execute("mzdy_t003hod",
                "insert into hz_cis_krivek (id, cislo, nazev, typ) values (3, 'K3', 'Odmena', 1), (4, 'K4', 'Pevna smernice', 1);" +
                // Nothing below 80 %, then up to 100 % payout at 100 %, 120 at 120 % and no more beyond.
                "insert into hz_def_krivek (idp, sx, sy, smernice) values (3, 80, 50, null), (3, 100, 100, null), (3, 120, 120, null)," +
                // A slope set on a point wins over the one to the next point.
                "(4, 0, 10, 2), (4, 50, 60, null);");

            var krivky = new VyplatniKrivky();

            Assert.Equal(0m, krivky.PrepocetKrivkou(3, 70));
            Assert.Equal(50m, krivky.PrepocetKrivkou(3, 80));
            Assert.Equal(75m, krivky.PrepocetKrivkou(3, 90));
            Assert.Equal(110m, krivky.PrepocetKrivkou(3, 110));
            Assert.Equal(120m, krivky.PrepocetKrivkou(3, 150));
            Assert.Equal(50m, krivky.PrepocetKrivkou(4, 20));
        }
    }
}
