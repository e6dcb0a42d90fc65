/*
 * Turns issued PDF documents from the document register into e-mails to the employees they are
 * addressed to. GetData selects PDF documents of the configured kinds, issued this year or from a
 * configured date, that no notification of this type references yet. For each such row, Prepare
 * creates a zpr_notif record, a message and an attachment, and finally stores the document id in
 * zpr_notif.zdroj_info. Process sends the messages that are due. Because GetData excludes ids
 * found in zdroj_info, a row that stops before that final update is selected again on later runs,
 * as long as it is no older than one month.
 */
namespace ASServer.Tasks
{
    using AlriDor.Dokument;
    using AlriDor.Funkce;
    using AlriDor.Zpravy;
    using System;
    using System.Data;
    using System.Linq;
    using Objects = ASServer.Objects;
    using Data = AlriDor.Data;

    /// <summary>
    /// Odesílání dokumentů vystavených ze systému (CZ). Do odesílání jsou zařazeny dokumenty vystavené 
    /// v aktuálním roce za předpokladu, že zaměstnanec je ještě v PP (pokud není nastaven parametr Odesílat plošně) 
    /// a notifikace dosud nebyly vytvořeny.
    /// </summary>
    internal class N101_DokumentyVystaveneCZ : Notification
    {
        /// <summary>
        /// Číslo notifikace dle číselníku
        /// </summary>
        public override Objects.ENotifikaceInfoKod KodInfo => Objects.ENotifikaceInfoKod.N101DokumentyVysteveneCZ;
        /// <summary>
        /// Název notifikace
        /// </summary>
        public override string NazevTypu => "Odesílání dokumentů vystavených e-mailem (CZ)";

        public N101_DokumentyVystaveneCZ()
        {
            // The constructor only sets the application extension key and CilMazani, and every
            // notification created in Prepare goes through it as well.
            RozsireniAplikace = "notif_distribuce_dok_vyst_cz";
            CilMazani = 68;
        }

        /// <summary>
        /// Vytvoření dat
        /// </summary>
        public override void Prepare()
        {
            string err = string.Empty;          
            // Specifikum01 equal to "1" switches off password handling: the PDF is attached as
            // stored, and employees without a password are not skipped. This is a separate switch
            // from Specifikum02, which GetData uses for the leaving-date filter.
            string nastavPlosHesloVse =  DataInfo.TaskParameters.Specifikum01;  //odesílat plošně vše
            bool posilatPloseVse = nastavPlosHesloVse != null && nastavPlosHesloVse == "1";
            // The footer is optional; an empty value also leaves out the closing greeting.
            string nastavPatickaEmail = DataInfo.TaskParameters.Specifikum05 ?? string.Empty; //Paticka e-mailu
            DataTable data = GetData();

            foreach (DataRow row in data.Rows)
            {
                int id = Data.GetNullOrData.GetInt32(row["id"], 0);
                decimal os_cislo = Data.GetNullOrData.GetDecimal(row["os_cislo"], decimal.Zero);

                //ziskat email
                string email = Pracovnik.GetEmailVyplListek(os_cislo);

                // id_blob holds the document's vazba_blob, the stored file used for the
                // attachment, not the dok_agenda id.
                int id_agenda = Data.GetNullOrData.GetInt32(row["id_blob"], 0);
                string nazev_souboru = Data.GetNullOrData.GetString(row["nazev_souboru"], true);
                string poznamka = Data.GetNullOrData.GetString(row["poznamka"], string.Empty, true);
                string typ_dokumentu = Data.GetNullOrData.GetString(row["druh_dokumentu"], true);
                
                // One zpr_notif record is created per document row before the address and password
                // checks, so a failed check still leaves a record that carries the error.
                N101_DokumentyVystaveneCZ notifikace = new N101_DokumentyVystaveneCZ()
                {
                    Os_Cislo = os_cislo,
                    Predmet = $"Odeslání dokumentu vystaveného: {poznamka}"
                };

                notifikace.Save(ref err);
                ASAudit.Write(notifikace, $"Vytvoření notifikace. os_cislo={notifikace.Os_Cislo}, zpr_notif.id={notifikace.Id}.");

                // On a save error the row is skipped without the zdroj_info update, so it comes
                // back in the next GetData run.
                if (!string.IsNullOrEmpty(err))
                {
                    ASAudit.Write(notifikace, $"Chyba při ukládání do tabulky 'zpr_notif'. {err}", true);
                    continue;
                }

                ASAudit.Write(notifikace, $"Zpracování notifikace pro vystavený dokument. os_cislo={os_cislo}, dok_agenda.id={id}.");
              
                // IsEmailAdres takes the address by reference, so the recipient passed to Insert
                // is whatever value it leaves there.
                if (!Zpravy.IsEmailAdres(ref email))
                {
                    notifikace.SaveErr($"E-mail pro výplatní lístek u zaměstnance s os. č. {os_cislo} nemá spávný tvar nebo není evidován.");
                    continue;
                }

                // Without the blanket switch the stored password is required because it is used to
                // lock the PDF; with the switch an empty password is accepted.
                string heslo = AlriDor.HashAndCrypto.HesloGet(os_cislo, 90);
                if (!posilatPloseVse && string.IsNullOrEmpty(heslo))
                {
                    notifikace.SaveErr($"Zaměstnanec nemá nastaveno heslo pro výplatní lístek. E-mail nebude odeslán. os_cislo={os_cislo}.");
                    continue;
                }

                string typDok = poznamka;
                // The subject quotes poznamka, and the body quotes it again as the document type,
                // followed by the file name taken from externi_cesta.
                string body = $"Dobrý den,\r\n\r\nv příloze Vám zasíláme vystavený dokument \"{typDok}\":\r\n{nazev_souboru}.\r\n\r\n";

                if (!posilatPloseVse)
                    body += "Pro otevření prosím použijte heslo identické s heslem používaným k otevření Vašeho výplatního lístku.\r\n\r\n\r\n";

                if (!string.IsNullOrEmpty(nastavPatickaEmail))
                    body += "S pozdravem\r\n" + nastavPatickaEmail;

                // The plain text with CR LF breaks is built first and converted to HTML only after
                // all parts are appended.
                body = Objects.TransformTextEmailToHtmlEmail(body);

                ASAudit.Write(notifikace, $"Vytvoření zprávy. os_cislo={notifikace.Os_Cislo}, zpr_notif.id={notifikace.Id}.");
                // The message is valid over the notification's date range for the whole day, from
                // 00:00:00 to 23:59:59, and uses UTF8.
                int zpravyId = Zpravy.Insert(notifikace.Id, Zprava.TypZpravy.EMail, email, 0m, notifikace.Predmet, body,
                                                notifikace.Datum_od, notifikace.Datum_do, "000000", "235959", Priorita, Grupa, (short)10,
                                                "UTF8", null, null, null, null, ref err);
                ASAudit.Write(notifikace, $"Zápis zprávy do databáze. os_cislo={notifikace.Os_Cislo}, zpravy.id={zpravyId}.");

                if (!string.IsNullOrEmpty(err))
                {
                    ASAudit.Write(notifikace, $"Chyba při ukládání do tabulky 'zpravy'. {err}", true);
                    continue;
                }

                // With the blanket switch, the stored blob is linked to the message by its id.
                // Otherwise the PDF bytes are loaded, protected with the employee's password and
                // saved as a new attachment blob.
                if (posilatPloseVse)
                {
                    Zpravy.InsertPriloha(zpravyId, id_agenda, nazev_souboru, false, out _);
                    ASAudit.Write(notifikace, $"Vložení přílohy ke zprávě. zpravy.id={zpravyId}, id_blob={id_agenda}.");
                }
                else
                {
                    byte[] vstup = Data.SqlPrikaz.LoadByteFromInfoBlob(id_agenda);
                    ASAudit.Write(notifikace, $"Načtení přílohy. os_cislo={os_cislo}, id_blob={id_agenda}.");
                    // Only whether a password exists is written to the audit, not its value.
                    ASAudit.Write(notifikace, $"Vytvoření zaheslované přílohy. heslo={!string.IsNullOrEmpty(heslo)}.");
                    // SetPassword takes the file name by reference, so the attachment is stored
                    // under the name it leaves there.
                    byte[] vystup = AlriDor.Dokument.PDF.SetPassword(vstup, heslo, ref nazev_souboru);
                    int? idb = null;
                    Zpravy.InsertPriloha(zpravyId, vystup, nazev_souboru, out idb);
                    ASAudit.Write(notifikace, $"Vložení přílohy ke zprávě. zpravy.id={zpravyId}, id_blob={idb}.");
                }

                // Writing the dok_agenda id into zdroj_info marks the document as handled, because
                // GetData's NOT IN subquery excludes it from then on. The update runs only for a
                // record with a positive id, and zero affected rows is reported as an error.
                if (notifikace.Id > 0 && Data.SqlPrikaz.ExecuteNonQuery($"UPDATE zpr_notif SET zdroj_info = {Data.SqlPrikaz.ValueToString(id)}" +
                                                                        $" WHERE id = {notifikace.Id}") == 0)
                {
                    ASAudit.Write(notifikace, $"Chyba při aktualizaci sloupce 'zpr_notif.zdroj_info'. {err}", true);
                }
            }
        }

        /// <summary>
        /// Zpracování notifikací
        /// </summary>
        public override void Process()
        {
            // Sends what Prepare queued: it asks for this notification's message ids due now,
            // loads those messages and hands each one to SendZpravy.
            Objects.Init();
            var zpravyId = ASServer.ASZpravy.GetZpravyId(this, DateTime.Now, true);
            ASAudit.Write(this, $"Počet záznamů k odeslání: {zpravyId.Count}.");
            var zpravy = Notif.GetZpravy(zpravyId);
            ASAudit.Write(this, $"Počet zpráv k odeslání: {zpravy.Count}.");

            foreach (Zprava zprava in zpravy)
            {
                ASAudit.Write(this, $"Odeslání zprávy. zpravy.id={zprava.Id}, e-mail={zprava.Adresa}.");
                ASZpravy.SendZpravy(Kod, zprava);
            }
        }

        /// <summary>
        /// Získání dat
        /// </summary>
        /// <returns></returns>
        public override DataTable GetData()
        {
            // The table uses the column names Prepare reads. id_adresat, id_agenda, vazba_blob,
            // externi_cesta and externi_druh become os_cislo, cislo_pom, id_blob, nazev_souboru
            // and druh_dokumentu.
            DataTable dt = new DataTable();
            dt.Columns.Add("id", typeof(int));
            dt.Columns.Add("os_cislo", typeof(decimal));
            dt.Columns.Add("cislo_pom", typeof(int));
            dt.Columns.Add("platnost_od", typeof(DateTime));
            dt.Columns.Add("platnost_do", typeof(DateTime));
            dt.Columns.Add("dat_vystaveni", typeof(DateTime));
            dt.Columns.Add("poznamka", typeof(string));
            dt.Columns.Add("stav", typeof(string));
            dt.Columns.Add("id_blob", typeof(int));
            dt.Columns.Add("nazev_souboru", typeof(string));
            dt.Columns.Add("druh_dokumentu", typeof(string));

            //datum, od ktereho se doklady odesilaji (zacatek roku). Notif. se pokusi odeslat po dobu jednoho mesice od vystaveni. 
            //Notifikace se pokusi o odeslani uz vystavenych dokladu od data 'Odesílat od data'.
            DateTime aktualniDatum = new DateTime(DateTime.Today.Year, 1, 1);
            // Specifikum02 equal to "1" drops the condition that the employee has not left yet.
            bool posilatPlosne = DataInfo.TaskParameters.Specifikum02 == "1";
            string druhDoklady = DataInfo.TaskParameters.Specifikum03;
            // Specifikum03 lists document kinds separated by commas; with no kinds nothing is
            // queried and an empty table is returned.
            if (string.IsNullOrEmpty(druhDoklady))
                return dt;
            string[] extDruh = Array.ConvertAll(druhDoklady.Split(','), x => x.Trim());
            string poleDoklady = Data.SqlPrikaz.GetINclause("a.externi_druh", extDruh.ToList<object>(), true);
            string odesilatDatumOd = DataInfo.TaskParameters.Specifikum04;

            // Specifikum04 replaces January 1 as the earliest issue date. An empty value keeps
            // January 1, while a value that does not parse is logged and yields an empty table.
            if (!string.IsNullOrEmpty(odesilatDatumOd) && !DateTime.TryParse(odesilatDatumOd, out aktualniDatum))
            {
                ASAudit.Write(this, "Chybná hodnota parametru 'Odesílat od data'.", true);
                return dt; 
            }

            // The query keeps PDF documents of the listed kinds that have a stored blob, an issue
            // date on or after the start date, an id_agenda other than -1, and an id not yet
            // present in zpr_notif.zdroj_info for this notification type.
            string sql = "SELECT  a.id, a.id_adresat, a.id_agenda, a.platnost_od, a.platnost_do, a.dat_system, a.dat_vystaveni, a.vystavil, a.platnost, a.poznamka, a.stav, a.vazba_blob, a.externi_druh, a.externi_cesta " +
                         "FROM dok_agenda a, pracovnici z " +
                       $"WHERE a.id_adresat = z.os_cislo AND a.typ_souboru = 'PDF' AND a.id_agenda <> -1 AND {poleDoklady} AND a.vazba_blob IS NOT NULL AND a.dat_vystaveni IS NOT NULL AND a.dat_vystaveni >= {Data.SqlPrikaz.ValueToString(aktualniDatum)}" +
                         $" AND a.id NOT IN (SELECT zdroj_info FROM zpr_notif WHERE typ = {Kod} AND zdroj_info IS NOT NULL)";
            // Without the switch, only employees whose leaving date is today or later, or who have
            // none, are kept.
            if (!posilatPlosne)
                sql += $" AND (z.datum_vystupu >= {Data.SqlPrikaz.ValueToString(DateTime.Today)} OR z.datum_vystupu IS NULL)";

            using (IDataReader reader = Data.SqlPrikaz.ExecuteReader(sql))
            {
                while (reader.Read())
                {
                    try
                    {
                        DateTime dat_vystaveni = Data.GetNullOrData.GetDateTime(reader, "dat_vystaveni", DateTime.MinValue);
                        // Documents issued more than a month ago are dropped even when they match
                        // the query. For example, a document issued on the 10th of a month is
                        // still taken on the 10th of the next month but not on the 11th.
                        if (dat_vystaveni.AddMonths(1) < DateTime.Today.Date)
                            continue; //doklad vystaven dříve jak před více jak jedním měsicem

                        DataRow row = dt.NewRow();

                        row["id"] = Data.GetNullOrData.GetInt32(reader, "id");
                        row["os_cislo"] = Data.GetNullOrData.GetDecimal(reader, "id_adresat");
                        row["cislo_pom"] = Data.GetNullOrData.GetInt32(reader, "id_agenda");
                        row["platnost_od"] = Data.GetNullOrData.GetDbDateTime(reader, "platnost_od");
                        row["platnost_do"] = Data.GetNullOrData.GetDbDateTime(reader, "platnost_do");
                        row["dat_vystaveni"] = dat_vystaveni;
                        row["poznamka"] = Data.GetNullOrData.GetString(reader, "poznamka");
                        row["stav"] = Data.GetNullOrData.GetString(reader, "stav");
                        row["id_blob"] = Data.GetNullOrData.GetInt32(reader, "vazba_blob");
                        row["nazev_souboru"] = Data.GetNullOrData.GetString(reader, "externi_cesta");
                        row["druh_dokumentu"] = Data.GetNullOrData.GetString(reader, "externi_druh");

                        dt.Rows.Add(row);
                    }
                    catch (Exception ex)
                    {
                        // A failing row is reported through ASException and skipped, and the rest
                        // of the reader is still processed.
                        new ASException(this, ex);
                    }
                }

                reader.Close();
            }

            return dt;
        }
    }
}
