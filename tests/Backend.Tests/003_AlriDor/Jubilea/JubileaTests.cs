using System;
using System.Linq;
using AlriDor;
using Microsoft.Practices.EnterpriseLibrary.Data;
using Xunit;

namespace Backend.Tests.Jubilea
{
    /// <summary>AlriDor.Jubilea: the employees with a birthday or a work anniversary in the period, round ones first.</summary>
    [Collection("Database")]
    public class JubileaTests
    {
        [Fact]
        public void GetJubilea_lists_the_anniversaries_of_the_period_by_weight_from_the_main_employment()
        {
            string cs = TestDatabase.Fresh("mzdy_t003jub");
            Globals.Db = DatabaseFactory.CreateDatabase("mzdy", cs, "System.Data.Odbc");
            TestDatabase.Execute("mzdy_t003jub",
                "insert into pracovnici (os_cislo, id_podniku, jmeno, prijmeni, titul, titul_za, rodne_cislo, datum_vystupu) values " +
                "(801, 1, 'Petr', 'Zeman', 'Ing.', 'Ph.D.', '7603151234', null)," +   // 50 on 15 March 2026
                "(802, 1, 'Eva', 'Adamova', null, null, '8153101234', null)," +        // 45 on 10 March
                "(803, 1, 'Jan', 'Bily', null, null, '9006011234', null)," +           // June: not in the period
                "(804, 1, 'Ota', 'Cerny', null, null, '6603051234', '2025-12-31');" +  // 60, but gone before the period
                // 801's agreement (kind D) has the lower number; the employment of kind 1 from 2016 is the main one: 10 years.
                "insert into prac_pom (os_cislo, cislo_pom, druh_pom, datum_nastupu, datum_ukonc) values " +
                "(801, 1, 'D', '2024-01-01', null), (801, 2, '1', '2016-03-20', null)," +
                "(802, 1, '1', '2020-07-01', null), (803, 1, '1', '2019-01-01', null), (804, 1, '1', '1996-03-05', '2025-12-31');");

            var jubilea = AlriDor.Jubilea.GetJubilea(new DateTime(2026, 3, 1), new DateTime(2026, 3, 31), null, false);

            Assert.Equal(new decimal[] { 801, 802 }, jubilea.Select(j => j.os_cislo).ToArray());
            var zeman = jubilea[0];
            Assert.Equal((short?)50, zeman.vek);
            Assert.Equal((short?)10, zeman.roky_zam);
            Assert.Equal((short)20, zeman.jub_celk);
            Assert.Equal("Ing., Ph.D.", zeman.titul);
            Assert.Equal((short?)45, jubilea[1].vek);
            Assert.Equal((short)5, jubilea[1].jub_celk);
            Assert.False(jubilea[1].prac_v_intervalu);
        }
    }
}
