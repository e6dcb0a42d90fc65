/*
 * Saves an e-mail message with one PDF attachment to a fresh database through Zprava.Save. It
 * reads the message back with the id constructor and checks the stored fields and the attachment
 * bytes.
 */
using System.Linq;
using System.Text;
using AlriDor;
using AlriDor.Zpravy;
using Microsoft.Practices.EnterpriseLibrary.Data;
using Xunit;

namespace Backend.Tests.Zpravy
{
    /// <summary>A message put in the queue: saved with its body and attachment, and read back by its id.</summary>
    [Collection("Database")]
    public class ZpravaTests
    {
        [Fact]
        public void Save_queues_the_message_with_body_and_attachment_and_it_reads_back_waiting()
        {
            string cs = TestDatabase.Fresh("mzdy_tests_zpravy");
            Globals.Db = DatabaseFactory.CreateDatabase("mzdy", cs, "System.Data.Odbc");
            var zprava = new Zprava(Zprava.TypZpravy.Email, "jana.mala@firma.cz", 700, "Výplatní lístek 01/2026", "Dobrý den, v příloze je výplatní lístek.");
            zprava.Prilohy.Add(new Priloha(Encoding.ASCII.GetBytes("%PDF-1.4 listek"), "listek.pdf"));
            string chyba = null;

            // Save returns the new id, and chyba stays null when saving succeeded.
            int id = zprava.Save(ref chyba);

            Assert.Null(chyba);
            var ulozena = new Zprava(id);
            Assert.True(id > 0);
            Assert.Equal(id, ulozena.Id);
            Assert.Equal(Zprava.TypZpravy.Email, ulozena.Typ);
            Assert.Equal("jana.mala@firma.cz", ulozena.Adresa);
            Assert.Equal("Výplatní lístek 01/2026", ulozena.Predmet);
            Assert.Equal("Dobrý den, v příloze je výplatní lístek.", ulozena.Telo_text);
            // Stav is a short, so the enum is cast before comparing.
            Assert.Equal((short)Zprava.StavZpravy.Ceka, ulozena.Stav);
            // A newly queued message is stored with 3 in Pokus.
            Assert.Equal(3, ulozena.Pokus);
            Priloha priloha = Assert.Single(ulozena.Prilohy);
            Assert.Equal("listek.pdf", priloha.Nazev);
            // The attachment's bytes are reached through its blob id; Value throws if Id_Blob is
            // null.
            Assert.Equal("%PDF-1.4 listek", Encoding.ASCII.GetString(AlriDor.Data.SqlPrikaz.LoadByteFromInfoBlob(priloha.Id_Blob.Value)));
        }
    }
}
