/*
 * Finds issued documents of the configured external types and queues one e-mail per document. Each
 * e-mail goes to the employee's payslip address and carries the stored file, protected by the
 * employee's payslip password unless parameter Specifikum01 is "1". GetData selects documents
 * issued since a start date whose id is not yet in zpr_notif.zdroj_info for this notification
 * type, and drops any issued over a month ago. Prepare turns each row into its own notification
 * record, stamps zdroj_info with the document id so the row is not picked again, and builds a
 * Slovak text converted to HTML. It then inserts the message and its attachment. Process runs
 * afterwards and sends the messages due now.
 */
using AlriDor.AS.ASClasses;
using AlriDor.Data;
using AlriDor.Dokument;
using AlriDor.Funkce;
using static AlriDor.HashAndCrypto;
using AlriDor.Zpravy;
using Objects = ASServer.Objects;
using System;
using System.Data;
using System.Linq;
using System.Text;

namespace ASServer
{
    /// <summary>
    /// Odesílání dokumentů vystavených (DOK_AGENDA) e-mailem
    /// </summary>
    class N078_DokumentyVystaveneSK : Notification
    {
        public override Objects.ENotifikaceInfoKod KodInfo => Objects.ENotifikaceInfoKod.N078DokumentyVysteveneSK;

        public override string NazevTypu => "Odesílání dokumentů vystavených e-mailem (SK)";

        public N078_DokumentyVystaveneSK()
        {
            RozsireniAplikace = "notif_distribuce_dok_vyst_sk";
        }


        /// <summary>
        /// Vložení záznamů do fronty notifikací. Volá se jako první.
        /// </summary>
        public override void Prepare()
        {
            string telo_chyby = string.Empty;

            string param1 = DataInfo.TaskParameters.Specifikum01;
            // Only the exact value "1" switches passwords off; null or any other value keeps them
            // on.
            bool bez_hesla = param1 != null && param1 == "1";
            // Optional signature text; when empty the closing greeting is left out of the e-mail.
            string param5 = DataInfo.TaskParameters.Specifikum05 ?? string.Empty;

            foreach (DataRow radek in GetData().Rows)
            {
                // A fresh instance per document gives each one its own zpr_notif row and Id, while
                // this instance keeps supplying Priorita and Grupa.
                N078_DokumentyVystaveneSK notif = new N078_DokumentyVystaveneSK();

                int dok_agenda_id = (int)GetNullOrData.GetInt32(radek["id"]);
                decimal os_cislo = (decimal)GetNullOrData.GetDecimal(radek["os_cislo"]);
                string email = Pracovnik.GetEmailVyplListek(os_cislo);
                int id_blob = (int)GetNullOrData.GetInt32(radek["id_blob"]);
                string nazev_souboru = GetNullOrData.GetString(radek["nazev_souboru"]);
                string poznamka = GetNullOrData.GetString(radek["poznamka"]);
                string druh_dokumentu = GetNullOrData.GetString(radek["druh_dokumentu"]);
                // Prepare requires this password unless passwords are switched off.
                string heslo = HesloGet(os_cislo, 90);

                //Není nastaveno heslo
                if (!bez_hesla && string.IsNullOrEmpty(heslo))
                {
                    ASAudit.Write(notif, $"Zaměstnanec nemá nastaveno heslo pro výplatní lístek. E-mail nebude odeslán. dok_agenda.id={dok_agenda_id}, os_cislo={os_cislo}.", true);
                    continue;
                }

                ASAudit.Write(notif, $"Zpracování notifikace pro vystavený dokument. os_cislo={os_cislo}, dok_agenda.id={dok_agenda_id}.");

                //Špatný tvar e-mailové adresy
                if (!Zpravy.IsEmailAdres(ref email))
                {
                    ASAudit.Write(this, $"E-mail pro výplatní lístek u zaměstnance s os. č. {os_cislo} nemá spávný tvar.", true);
                    continue;
                }

				// Five document type codes get fixed Slovak titles for the e-mail text; any other
				// code falls back to the document note.
				string txt_druh_dokumentu = poznamka;
                if (druh_dokumentu == "MK 006")
                {
                    txt_druh_dokumentu = "Ročné zúčtovanie preddavkov na daň";
                }
                else if (druh_dokumentu == "MK 116")
                {
                    txt_druh_dokumentu = "Potvrdenie o zdan. príjmoch FO";
                }
                else if (druh_dokumentu == "MK 117")
                {
                    txt_druh_dokumentu = "Potvrdenie o zaplatení dane na účely poukázanie 2% dane";
                }
                else if (druh_dokumentu == "MK 118")
                {
                    txt_druh_dokumentu = "Vyhlásenie o poukázaní podielu zaplatenej dane z príjmov fyzickej osoby";
                }
                else if (druh_dokumentu == "SI 116")
                {
                    txt_druh_dokumentu = "Potvrdenie o zamestnaní";
                }

                //Zápis záznamu do tabulky notifikací
                notif.Os_Cislo = os_cislo;
                // The subject uses the raw note, not the mapped title.
                notif.Predmet = $"Odeslání dokumentu vystaveného: {poznamka}";
                notif.Save(ref telo_chyby);
                ASAudit.Write(notif, $"Vytvoření notifikace. os_cislo={notif.Os_Cislo}, zpr_notif.id={notif.Id}.");
                if (!string.IsNullOrEmpty(telo_chyby))
                {
                    ASAudit.Write(notif, "Chyba při ukládání do tabulky 'zpr_notif'. " + telo_chyby, true);
                    continue;
                }

                //Nastavení identifikátoru v notifikaci
                if (notif.Id > 0 && SqlPrikaz.ExecuteNonQuery($"UPDATE zpr_notif SET zdroj_info = {SqlPrikaz.ValueToString(dok_agenda_id)} WHERE id = {notif.Id}", true) == 0)
                {
                    ASAudit.Write(notif, "Chyba při aktualizaci sloupce 'zpr_notif.zdroj_info'. " + telo_chyby, true);
                }

                //Nastavení textu e-mailu
                ASAudit.Write(notif, $"Nastavení textu e-mailu.");
                // Built as plain text with CRLF line breaks, then converted to HTML below.
                StringBuilder text_emailu = new StringBuilder();
                text_emailu.Append("Dobrý deň,\r\n\r\n");
                text_emailu.Append($"v prílohe Vám zasielame vystavený dokument \"{txt_druh_dokumentu}\":\r\n");
                text_emailu.Append($"{nazev_souboru}");
                text_emailu.Append(".\r\n\r\n");
                // The password hint appears only when the attachment is actually protected.
                if (!bez_hesla)
                {
                    text_emailu.Append("Pre otvorenie prosím použite heslo identické s heslom používaným k otvoreniu Vašej výplatnej pásky.\r\n\r\n\r\n");
                }
                if (!string.IsNullOrEmpty(param5))
                {
                    text_emailu.Append("S pozdravom\r\n");
                    text_emailu.Append($"{param5}");
                }

                string telo_emailu = text_emailu.ToString();
                telo_emailu = Objects.TransformTextEmailToHtmlEmail(telo_emailu);

                //Zápis klíčových informací do tabulky 'zpravy'
                ASAudit.Write(notif, $"Vytvoření těla zprávy. os_cislo={notif.Os_Cislo}, zpr_notif.id={notif.Id}.");
                int zpravy_id = Zpravy.Insert(notif.Id, Zprava.TypZpravy.email, email, 0m, notif.Predmet, telo_emailu, notif.Datum_od, notif.Datum_do, "000000", "235959", Priorita, Grupa, 10, "UTF8", null, null, null, null, ref telo_chyby);
                ASAudit.Write(notif, $"Zápis zprávy do databáze. os_cislo={notif.Os_Cislo}, zpravy.id={zpravy_id}.");
                if (!string.IsNullOrEmpty(telo_chyby))
                {
                    ASAudit.Write(notif, "Chyba při ukládání do tabulky 'zpravy'. " + telo_chyby, true);
                    continue;
                }

                // Without a password the existing blob is attached by its id. Otherwise the stored
                // bytes are loaded and protected, then stored as a new attachment whose blob id is
                // returned.
                if (bez_hesla)
                {
                    Zpravy.InsertPriloha(zpravy_id, id_blob, nazev_souboru, false, out _);
                    ASAudit.Write(notif, $"Vložení přílohy ke zprávě. zpravy.id={zpravy_id}, id_blob={id_blob}.");
                }
                else
                {
                    //Načtení dokumentu
                    byte[] pdf_obsah = SqlPrikaz.LoadByteFromInfoBlob(id_blob);
                    ASAudit.Write(notif, $"Načtení přílohy. os_cislo={os_cislo}, id_blob={id_blob}.");

                    ASAudit.Write(notif, $"Vytvoření zaheslované přílohy. heslo={!string.IsNullOrEmpty(heslo)}.");

                    // nazev_souboru is passed by ref, so the attachment is stored under whatever
                    // name SetPassword leaves in it.
                    byte[] pdf_obsah_heslo = AlriDor.Dokument.PDF.SetPassword(pdf_obsah, heslo, ref nazev_souboru);
                    int? id_blob_prilohy = null;
                    Zpravy.InsertPriloha(zpravy_id, pdf_obsah_heslo, nazev_souboru, out id_blob_prilohy);
                    ASAudit.Write(notif, $"Vložení přílohy ke zprávě. zpravy.id={zpravy_id}, id_blob={id_blob_prilohy}.");
                }
            } //foreach
        }

        public override void Process()
        {
            Objects.Init();

            //zprávy "new" v daném čase
            var zpravyId = ASZpravy.GetZpravyId(this, DateTime.Now);
            ASAudit.Write(this, $"Počet záznamů k odeslání: {zpravyId.Count}.");

            //načtení zpráv
            var zpravy = Notif.GetZpravy(zpravyId);
            ASAudit.Write(this, $"Počet zpráv k odeslání: {zpravy.Count}.");

            foreach (var zprava in zpravy)
            {
                ASAudit.Write(this, $"Odeslání zprávy. zpravy.id={zprava.Id}, e-mail={zprava.Adresa}.");

                ASZpravy.SendZpravy(Kod, zprava);
            }
        }

        /// <summary>
        /// Vrací tabulku s daty.
        /// </summary>
        public DataTable GetData()
        {
            // Prepare reads only id, os_cislo, id_blob, nazev_souboru, poznamka and
            // druh_dokumentu; the remaining columns are filled but unused there.
            DataTable result = new DataTable();
            result.Columns.Add("id", typeof(int));
            result.Columns.Add("os_cislo", typeof(decimal));
            result.Columns.Add("cislo_pom", typeof(int));
            result.Columns.Add("platnost_od", typeof(DateTime));
            result.Columns.Add("platnost_do", typeof(DateTime));
            result.Columns.Add("dat_vystaveni", typeof(DateTime));
            result.Columns.Add("poznamka", typeof(string));
            result.Columns.Add("stav", typeof(string));
            result.Columns.Add("id_blob", typeof(int));
            result.Columns.Add("nazev_souboru", typeof(string));
            result.Columns.Add("druh_dokumentu", typeof(string));

            //počáteční datum, od kterého se započítává dat_vystaveni
            DateTime datumDo = new DateTime(DateTime.Today.Year, 1, 1);
            bool uzivatel_vystoupil = DataInfo.TaskParameters.Specifikum02 == "1";
            string typy = DataInfo.TaskParameters.Specifikum03;
            // With no document types configured the table stays empty and nothing is queued.
            if (string.IsNullOrEmpty(typy))
                return result;
            // Specifikum03 is a comma-separated list, e.g. "MK 006, MK 116" becomes the two
            // trimmed values "MK 006" and "MK 116" in an IN clause on a.externi_druh.
            string t1 = SqlPrikaz.GetINclause("a.externi_druh", typy.Split(',').Select(x => x.Trim()).Cast<System.Object>().ToList(), true);
            string datum_od_param = DataInfo.TaskParameters.Specifikum04;
			// DateTime.TryParse uses the current culture. An unparseable start date logs an error
			// and returns the empty table rather than falling back to 1 January.
			if (!string.IsNullOrEmpty(datum_od_param) && !DateTime.TryParse(datum_od_param, out datumDo))
			{
                ASAudit.Write(this, $"Chybná hodnota parametru 'Odesílat od data'.", true);
                return result;
			}

            // Joins documents to employees through id_adresat = os_cislo and keeps only types from
            // the configured list.
            string priv = $"SELECT  a.id, " +
                $"a.id_adresat, a.id_agenda, a.platnost_od, a.platnost_do, a.dat_system, a.dat_vystaveni, a.vystavil, a.platnost, a.poznamka, a.stav, " +
                $"a.vazba_blob, a.externi_druh, a.externi_cesta " +
                "FROM dok_agenda a, pracovnici z " +
                "WHERE a.id_adresat = z.os_cislo " +
                $"AND a.id_agenda <> -1 " +
                $"AND {t1} ";

            priv += $"AND a.vazba_blob IS NOT NULL ";
            priv += $"AND a.dat_vystaveni IS NOT NULL ";
            priv += $"AND a.dat_vystaveni >= {SqlPrikaz.ValueToString(datumDo)} ";

            //Kontrola jestli nemají být ošetřeni i uživatelé uvolnění z práce
            if (!uzivatel_vystoupil)
            {
                // Unless Specifikum02 is "1", employees whose leaving date is before today are
                // excluded.
                priv += $" AND (z.datum_vystupu >= {SqlPrikaz.ValueToString(DateTime.Today)} OR z.datum_vystupu IS NULL) ";
            }

            //Záznam není v seznamu již zpracovaných (notif.zdroj_info=a.id)
            priv += $" AND a.id NOT IN (SELECT zdroj_info FROM zpr_notif WHERE typ = {Kod} AND zdroj_info IS NOT NULL)";

            using (IDataReader dr = SqlPrikaz.ExecuteReader(priv))
            {
                while (dr.Read())
                {
                    // A row that fails to convert is skipped while the remaining rows are still
                    // read.
                    try
                    {
                        //Dokument vystavený před více než měsícem se neposílá
                        DateTime dat_vystaveni = (DateTime)GetNullOrData.GetDateTime(dr, "dat_vystaveni");
                        // With the start-date bound this keeps only documents issued within the
                        // last month. Issued 10 January and today 11 February: 10 February < 11
                        // February, so the document is skipped; today 10 February keeps it.
                        if (dat_vystaveni.AddMonths(1) < DateTime.Today.Date)
                            continue;

                        DataRow radek = result.NewRow();
                        radek["id"] = GetNullOrData.GetInt32(dr, "id");
                        radek["os_cislo"] = GetNullOrData.GetDecimal(dr, "id_adresat");
                        radek["cislo_pom"] = GetNullOrData.GetInt32(dr, "id_agenda");
                        radek["platnost_od"] = GetNullOrData.GetDbDateTime(dr, "platnost_od");
                        radek["platnost_do"] = GetNullOrData.GetDbDateTime(dr, "platnost_do");
                        radek["dat_vystaveni"] = dat_vystaveni;
                        radek["poznamka"] = GetNullOrData.GetString(dr, "poznamka");
                        radek["stav"] = GetNullOrData.GetString(dr, "stav");
                        radek["id_blob"] = GetNullOrData.GetInt32(dr, "vazba_blob");
                        radek["nazev_souboru"] = GetNullOrData.GetString(dr, "externi_cesta");
                        radek["druh_dokumentu"] = GetNullOrData.GetString(dr, "externi_druh");

                        result.Rows.Add(radek);
                    }
                    catch (Exception ex)
                    {
                        new ASException(this, ex);
                    }
                }
                dr.Close();
            }//using

            return result;
        }
    }
}
