/*
 * Sends stored e-mail messages that have no notification id. Process loads every zpravy row with
 * notif_id null, stav 1 and typ 1 as full Zprava objects and cancels those without a usable body.
 * It then assembles the attachments and either an HTML-converted text body or a template byte
 * body, and sends each message through TMailMessage.SendMessage with the sendHost, OAuth and
 * related settings available after Objects.Init. The send result is passed back to the message
 * through Verificate. Prepare is empty, so all the work happens in Process.
 */
using System;
using System.Collections.Generic;
using System.Data;
using AlriDor.Data;
using AlriDor.Zpravy;
using ASClasses;

using static ASServer.Objects;
using AlriDor.Funkce;
using AlriDor.Email;

namespace ASServer
{
    class N100_ObecnaNotifikace : Notification
    {

        public N100_ObecnaNotifikace() : base()
        {
            IsSystemNotif = true;
            Priorita = 20;
            StartInDebugMode = false;
            CilMazani = 1;
        }

        public override ENotifikaceInfoKod KodInfo => ENotifikaceInfoKod.N100ObecnaNotifikace;

        public override string NazevTypu => "Obecná notifikace";

        public override void Prepare()
        {
        }

        public override void Process()
        {
            Objects.Init();
            List<Zprava> lsZpravy = _GetZpravyNullNotifId();
            string pridejPredmet = "";
            // When the database is not the production one, every subject gets the test-database
            // prefix, so test mails can be told apart.
            if (!AlriDor.Globals.DbJeOstra) pridejPredmet = "Testovací databáze: ";
            ASAudit.Write(this, $"Počet uložených notifikací: {lsZpravy.Count}.");
            for (int i = 0; i < lsZpravy.Count; i++)
            {
                Zprava item = lsZpravy[i];
                // An empty text body with a blob id means the blob was not found. The message is
                // cancelled with Storno, Info explains why, Nedoruceno is set to today, the
                // message is saved, and it is not sent.
                if (string.IsNullOrEmpty(item.Telo_text) && item.Telo_id != null)
                {
                    ASAudit.Write(this, $"IdZpravy={item.Id}. Pro tělo zprávy nebyl nalezen odpovídající BLOB (IdBlobu={item.Telo_id}). Zpráva nebude odeslána.");
                    string odpoved = string.Empty;
                    item.Storno = true;
                    item.Info = $"Pro tělo zprávy nebyl nalezen odpovídající BLOB (IdBlobu={item.Telo_id}).";
                    item.Nedoruceno = DateTime.Today;
                    item.Save(ref odpoved);
                    continue;
                }
                // No text, no blob id and no attachments is cancelled the same way. A message with
                // only attachments passes this check.
                if (string.IsNullOrEmpty(item.Telo_text) && item.Telo_id == null && item.Pocet_priloh == 0)
                {
                    ASAudit.Write(this, $"IdZpravy={item.Id}. Nebylo nalezeno tělo zprávy (IdBlobu, Blob) ani příloha. Zpráva nebude odeslána.");
                    string odpoved = string.Empty;
                    item.Storno = true;
                    item.Info = $"Nebylo nalezeno tělo zprávy (IdBlobu, Blob) ani příloha.";
                    item.Nedoruceno = DateTime.Today;
                    item.Save(ref odpoved);
                    continue;
                }

                // kompletace příloh pro odesílání
                short iCount = item.Pocet_priloh;
                // Both arrays are sized by Pocet_priloh and filled by index from Prilohy, which
                // must hold at least that many items.
                byte[][] PrilohaTelo = new byte[iCount][];
                string[] PrilohaNazvy = new string[iCount];
                for (short idx = 0; idx < iCount; idx++)
                {
                    byte[] obsah = item.Prilohy[idx].Obsah;
                    string nazev = item.Prilohy[idx].Nazev;
                    PrilohaTelo[idx] = obsah;
                    PrilohaNazvy[idx] = nazev;
                }

                // kompletace těla zprávy pro odesílání
                byte[] bTelo = null;
                string sTelo = string.Empty;
                // Text is converted to HTML only when EmailSablona is false. A template message
                // sends its Telo bytes as they are. Anything else, including an attachment-only
                // message, is sent with an empty body after an audit entry.
                if (!string.IsNullOrEmpty(item.Telo_text) && item.EmailSablona == false)
                {
                    sTelo = TransformTextEmailToHtmlEmail(item.Telo_text);
                }
                else if (item.EmailSablona == true && item != null && item.Telo?.Length > 0)
                {
                    bTelo = item.Telo;
                }
                else
                {
                    ASAudit.Write(this, $"IdZpravy={item.Id}. Nebylo nalezeno tělo zprávy (IdBlobu, Blob). Zpráva bude odeslána s prázdným tělem.");
                }

                bool odesli = TMailMessage.SendMessage(sendHost, smtpPort, sendUser, sendPassword, "", sendSSL,
                    $"{sendFromAdr},{sendFromName}", item.Adresa, $"{pridejPredmet}{item.Predmet}", sTelo,
                    bTelo, true, sendEncoding.WebName, PrilohaTelo, PrilohaNazvy, null, null, false, bitUseDefaultCredential, 3, SslProtocols, SslOption, OauthMethod,
                    ClientId, ClientSecret, TenantId, Scopes,
                    out string message2);
                // A failed send that returns no message text is given the text "Chyba", so the
                // failure always carries some text into Verificate. A successful send may leave
                // message2 null.
                if (odesli == false & message2 == null)
                {
                    message2 = "Chyba";
                }
                ASAudit.Write(this, $"Příprava na odeslání zprávy. IdZpravy={item.Id}.");
                item.Verificate(message2);
                ASAudit.Write(this, $"Odeslání zprávy. IdZpravy={item.Id}. {message2 ?? ""}");
            }
        }

        /// <summary>
        /// Vrátí seznam zpráv, který má notifikační kód = null
        /// </summary>
        /// <returns></returns>
        private List<Zprava> _GetZpravyNullNotifId()
        {
            List<Zprava> lsZpravy = new List<Zprava>();
            try
            {
                // The ids are collected first and the reader is disposed before ZpravyList loads
                // each message, so no reader stays open during those loads.
                List<int> lsIds = new List<int>();
                using (IDataReader dr = SqlPrikaz.ExecuteReader("SELECT id FROM zpravy" +
                    " WHERE notif_id IS NULL AND stav = 1 AND typ = 1"))
                {
                    while (dr.Read())
                    {
                        int? iId = GetNullOrData.GetInt32(dr, "id");
                        if (iId != null)
                        {
                            lsIds.Add(iId.Value);
                        }
                    }

                }
                foreach (int iId in lsIds)
                {
                    List<Zprava> myZprava = Zpravy.ZpravyList(iId, null, null, null, null, null, 0, null, null, true, true, null);
                    lsZpravy.AddRange(myZprava);
                }

                return lsZpravy;
            }
            catch (Exception e)
            {
                // On any exception the error is reported and the messages loaded so far are
                // returned, which can be a partial list.
                _ = new ASException(e);
                return lsZpravy;
            }

        }
    }
}
