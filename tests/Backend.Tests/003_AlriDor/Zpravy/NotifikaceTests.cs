/*
 * Checks the notification catalogue in two ways. TypyNotifikaci lists the Notif_ classes by code.
 * Notifikace.NotifList reads zpr_notif rows of a fresh database into those classes, with
 * recipients and owners from zpr_notif_adr.
 */
using System;
using System.Collections.Generic;
using System.Data.Odbc;
using System.Linq;
using AlriDor;
using AlriDor.Zpravy;
using Microsoft.Practices.EnterpriseLibrary.Data;
using Xunit;

namespace Backend.Tests.Zpravy
{
    /// <summary>
    /// The notification catalogue: the Notif_ classes found in the assembly "Zdroje", and the notifications of
    /// zpr_notif made into those classes by their typ, with their recipients and owners.
    /// </summary>
    [Collection("Database")]
    public class NotifikaceTests
    {
        [Fact]
        public void TypyNotifikaci_lists_the_Notif_classes_by_code_and_an_unknown_code_falls_back_to_0()
        {
            var typy = new TypyNotifikaci(48);

            Assert.Equal("Jubilea", typy[48]);
            Assert.Equal("Ukončení doby určité", typy[67]);
            // The expected count is taken from the assembly itself, so adding a Notif_ class does
            // not break this check.
            Assert.Equal(typeof(Notif).Assembly.GetTypes().Count(t => t.Name.StartsWith("Notif_")), typy.Count);
            Assert.Equal(48, typy.Hodnota);
            Assert.Equal(0, new TypyNotifikaci(999).Hodnota);
        }

        [Fact]
        public void NotifList_makes_each_row_its_typs_class_with_its_recipients_and_owners()
        {
            string cs = TestDatabase.Fresh("mzdy_tests_notif");
            Globals.Db = DatabaseFactory.CreateDatabase("mzdy", cs, "System.Data.Odbc");
            TestDatabase.Execute("mzdy_tests_notif",
                "insert into zpr_notif (id, typ, predmet, spustit, storno, aktivni) values " +
                "(1, 48, 'Jubilea', '2026-01-05 080000', 0, 1), (2, 67, 'Doba urcita', null, 0, 1), (3, 1500, 'interni', null, 0, 1);" +
                "insert into zpr_notif_adr (not_id, typ, oj_typ, adresa) values " +
                "(1, 0, 1, 'personalni@firma.cz'), (1, 1, 1, 'vedouci@firma.cz'), (1, 0, 1, 'mzdy@firma.cz'), (2, 0, 1, 'hr@firma.cz');");

            // All filters are null, and the rows are sorted by Id so the checks do not rely on the
            // order the database returns them.
            List<Notif> list = Notifikace.NotifList(null, null, null, null, null, null, null, null, null, false, true).OrderBy(n => n.Id).ToList();

            // Types of 1000 and above are never listed.
            Assert.Equal(new[] { 1, 2 }, list.Select(n => n.Id));
            Assert.IsType<Notif_jubilea>(list[0]);
            // The spustit text '2026-01-05 080000' is read as a date and time.
            Assert.Equal(new DateTime(2026, 1, 5, 8, 0, 0), list[0].Spustit);
            // Address rows with typ 0 become Adresati and those with typ 1 Vlastnici; the
            // descending sort only fixes the order for the comparison.
            Assert.Equal(new[] { "personalni@firma.cz", "mzdy@firma.cz" }, list[0].Adresati.Select(a => a.Adres).OrderByDescending(a => a));
            Assert.Equal("vedouci@firma.cz", Assert.Single(list[0].Vlastnici).Adres);
            Assert.IsType<Notif_ukonceniDobyUrcite>(list[1]);
            Assert.Equal("hr@firma.cz", Assert.Single(list[1].Adresati).Adres);
            // A null spustit comes back as 2000-01-01.
            Assert.Equal(new DateTime(2000, 1, 1), list[1].Spustit);

            // A row whose typ no Notif_ class reports stops the load.
            TestDatabase.Execute("mzdy_tests_notif", "insert into zpr_notif (id, typ, storno, aktivni) values (4, 999, 0, 1)");
            // The first argument narrows the load to id 4, and the error message has to name the
            // unknown typ.
            Assert.Contains("999", Assert.ThrowsAny<Exception>(() => Notifikace.NotifList(4, null, null, null, null, null, null, null, null, false, false)).Message);
        }
    }
}
