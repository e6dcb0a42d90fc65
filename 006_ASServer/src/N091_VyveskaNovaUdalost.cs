/*
 * Sends an e-mail notification for each bulletin-board entry to every addressee who has not read
 * it yet. GetData selects published entries whose date window covers today and that have no
 * error-free message already linked to them through zpr_notif.zdroj_info, then turns each entry
 * into one row per addressee personal number. Prepare goes through those rows and, for each one,
 * saves a new notification record, checks the recipient e-mail, writes the bulletin id into
 * zdroj_info and queues an HTML mail in zpravy. The zdroj_info value, together with that message
 * row, is what keeps the next GetData run from picking the same entry again.
 */
using AlriDor;

using ASClasses;
using static ASServer.Objects;
using System;
using System.Data;
using System.Linq;
using AlriDor.Bulletin;
using AlriDor.Data;
using AlriDor.Zpravy;

namespace ASServer
{
    /// <summary>
    /// Notifikace - Nová událost na vývěsce
    /// </summary>
    class N091_VyveskaNovaUdalost : Notification
    {
        public override ENotifikaceInfoKod KodInfo { get { return ENotifikaceInfoKod.N091VyveskaNovaUdalost; } }
        public override string NazevTypu { get { return "Nová událost na vývěsce"; } }

        public N091_VyveskaNovaUdalost()
        {
            // Set in the constructor, so the per-row instances created in Prepare carry it as
            // well.
            RozsireniAplikace = "NOTIF_VYVESKA_NOVA";
        }

        /// <summary>
        /// Akce provedení přípravy dat do generování notifikace.
        /// </summary>
        public override void Prepare()
        {
            string err = string.Empty;

            // Each row is one pair of bulletin entry and addressee personal number, as produced by
            // GetData below.
            foreach (DataRow dr in GetData().Rows)
            {
                #region Parametry získané na vstupu

                // A fresh instance per row gives each addressee its own zpr_notif record and Id;
                // the Predmet and Os_Cislo set below belong to this instance, not to this.
                N091_VyveskaNovaUdalost pN091 = new N091_VyveskaNovaUdalost();

                int idBulleti = GetNullOrData.GetInt32(dr["id"], 0);
                decimal os_cislo = GetNullOrData.GetDecimal(dr["os_cislo"], 0);
                string emailPrijemce = Functions.GetEmail(os_cislo, DataInfo.TypEmailuPrijemce);
                string nadpis = GetNullOrData.GetString(dr["nadpis"]);
                DateTime datumOd = GetNullOrData.GetDateTime(dr["datum_od"], DateTime.MinValue);
                // Any non-empty externi_druh marks an entry backed by a document agenda record.
                // This only changes the wording of the body: "dokument" instead of "příspěvek".
                bool jeExternKindDokument = !string.IsNullOrEmpty(GetNullOrData.GetString(dr["externi_druh"]));

                ASAudit.Write(pN091, $"Zpracování notifikace pro událost na vývěsce. os_cislo={os_cislo}.");

                #endregion

                pN091.Os_Cislo = os_cislo;
                pN091.Predmet = "Vývěska: " + nadpis;

                // The record is saved before the e-mail check, so a row with a bad address still
                // gets a zpr_notif record, which SaveErr then marks with the error.
                pN091.Save(ref err);

                ASAudit.Write(pN091, $"Vytvoření notifikace. os_cislo={pN091.Os_Cislo}, zpr_notif.id={pN091.Id}.");
                // If saving fails, no message is queued for this row and processing moves to the
                // next one.
                if (!string.IsNullOrEmpty(err))
                {
                    ASAudit.Write(pN091, $"Chyba při ukládání do tabulky 'zpr_notif'. {err}", true);
                    continue;
                }

                if (!Zpravy.IsEmailAdres(ref emailPrijemce)) // nemá tvar emailu, předat administrátorovi
                {
                    string text = $"E-mail zaměstnance s os. č. {os_cislo} nemá spávný tvar. e-mail={emailPrijemce}.";
                    // If the previous error for this notification code and personal number has the
                    // same text, it is only audited. The same bad address is then not stored again
                    // on every run.
                    if (IsLastError(Kod, os_cislo, text)) // poslední pokus byl s neplatným e-mailem
                    {
                        ASAudit.Write(pN091, $"Stejná chyba se již vyskytla dříve, nebude se znovu ukládat do databáze. {text}", true);
                        continue;
                    }

                    pN091.SaveErr(text, false);
                    continue;
                }
                // The invalid e-mail path continues before this point, so those entries get no
                // zdroj_info and no zpravy row. GetData will therefore offer them again on the
                // next run.
                if (pN091.Id > 0) // dořazení sloupce 'zdroj_info', používá se prioritně pro vazbu na objekt notifikace. Jedná se o PK ve specifické tabulce.
                    if (SqlPrikaz.ExecuteNonQuery($"UPDATE zpr_notif SET zdroj_info = {SqlPrikaz.ValueToString(idBulleti)} WHERE id = {pN091.Id}") == 0)
                        ASAudit.Write(pN091, $"Chyba při aktualizaci sloupce 'zpr_notif.zdroj_info'. {err}", true);

                #region text zprávy

                string telo = $"Dobrý den,\r\n\r\nna vývěsce v aplikaci KS portál máte vystaven nový {(jeExternKindDokument ? "dokument" : "příspěvek")} k seznámení.";
                telo += "\r\n\r\n\r\nAutomaticky vygenerováno. Prosím neodpovídejte na tento e-mail!";
                // The body is built with CRLF breaks and then converted, because the message is
                // inserted as an HTML mail.
                telo = TransformTextEmailToHtmlEmail(telo);

                #endregion

                ASAudit.Write(pN091, $"Vytvoření těla zprávy. os_cislo={pN091.Os_Cislo}, zpr_notif.id={pN091.Id}.");

                // The message is tied to the notification by its Id. GetData's subquery joins
                // zpravy on notif_id, so only a successful insert here marks the entry as done.
                int zprId = Zpravy.Insert(pN091.Id, Zprava.TypZpravy.Mail, emailPrijemce, 0, pN091.Predmet, telo, pN091.Datum_od, pN091.Datum_do, "000000", "235959", Priorita, Grupa, 10, "UTF8", null, null, null, null, ref err);

                ASAudit.Write(pN091, $"Zápis zprávy do databáze. os_cislo={pN091.Os_Cislo}, zpravy.id={zprId}.");
                // A failed insert is only audited. Without an error-free zpravy row, the subquery
                // no longer excludes this entry, so it is picked up again next time.
                if (!string.IsNullOrEmpty(err))
                    ASAudit.Write(pN091, $"Chyba při ukládání do tabulky 'zpravy'. {err}", true);
            }
        }

        /// <summary>
        ///  Získá data z databáze pro příjem.
        /// </summary>
        /// <returns>Načtená data</returns>
        public override DataTable GetData()
        {
            // The column names and types match what Prepare reads through GetNullOrData.
            DataTable dt = new DataTable();

            dt.Columns.Add("id", typeof(int));
            dt.Columns.Add("os_cislo", typeof(decimal));
            dt.Columns.Add("datum_od", typeof(DateTime));
            dt.Columns.Add("datum_do", typeof(DateTime));
            dt.Columns.Add("nadpis", typeof(string));
            dt.Columns.Add("externi_druh", typeof(string));

            // The default lower bound for datum_od is 1 January of the current year. A valid
            // Specifikum07 replaces it through the TryParse out parameter.
            DateTime dat = new DateTime(DateTime.Today.Year, 1, 1);

            string s01 = DataInfo.TaskParameters.Specifikum01; // externí druh dokumentu
            // Trailing commas are dropped so that splitting does not produce an empty last value.
            // For example, " A, B, " becomes "A, B".
            s01 = s01?.Trim().TrimEnd(',');

            string s07 = DataInfo.TaskParameters.Specifikum07;
            // An unparsable date ends the query early: the empty table is returned, so Prepare
            // sends nothing.
            if (!string.IsNullOrEmpty(s07) && !DateTime.TryParse(s07, out dat))
            {
                ASAudit.Write(this, "Chybná hodnota parametru 'Odesílat od data'.", true);
                return dt;
            }

            // With a document-kind filter, entries without a dok_agenda record must drop out, so
            // an inner join is used. Without a filter, a left join keeps plain posts.
            bool potrebaJoinu = !string.IsNullOrEmpty(s01);

            // zdroj_info is compared as text, so the bulletin id is converted per platform: CAST
            // on SQL Server, TO_CHAR on Oracle, and left as is otherwise.
            string taserSql = "b.id";
            if (Globals.DbPlatformaString == "SQLCLIENT")
                taserSql = "CAST(b.id AS VARCHAR(24))";
            else if (Globals.DbPlatformaString == "ORACLECLIENT")
                taserSql = "TO_CHAR(b.id)";

            string sqlPrikaz =
                "SELECT b.id, b.nadpis, b.datum_od, b.datum_do, bs.precteno, d.externi_druh, d.id_adresat" +
                " FROM bulletin b";
            if (potrebaJoinu)
                sqlPrikaz += " INNER JOIN dok_agenda d ON d.id = b.id_dok_agenda";
            else
                sqlPrikaz += " LEFT OUTER JOIN dok_agenda d ON d.id = b.id_dok_agenda";
            // Read status is checked against the document's addressee (d.id_adresat). For plain
            // posts with no dok_agenda row, bs never matches, so precteno stays null. The subquery
            // counts only messages of this notification type that have no error, and it ignores
            // zdroj_info values starting with _DEL_. The remaining filters: b.typ is not 2, the
            // entry is published, and its datum_od..datum_do range covers today.
            sqlPrikaz += " LEFT OUTER JOIN bulletin_stats bs ON bs.id_bull = b.id AND bs.os_cislo = d.id_adresat" +
                         " LEFT OUTER JOIN (SELECT n.zdroj_info FROM zpr_notif n" +
                                          " INNER JOIN zpravy zp ON n.id = zp.notif_id" +
                                                               "  AND zp.chyba IS NULL" +
                                         $" WHERE n.typ = {Kod}" +
                                          " AND n.zdroj_info IS NOT NULL AND n.zdroj_info NOT LIKE '_DEL_%') i ON " + taserSql + " = i.zdroj_info" +
                    " WHERE i.zdroj_info IS NULL" +
                    " AND bs.precteno IS NULL" +
                    " AND (b.typ IS NULL OR b.typ <> 2)" +
                    " AND b.datum_od >= " + SqlPrikaz.ValueToString(dat) +
                    " AND b.publikovat = 1" +
                    " AND b.datum_od <= " + SqlPrikaz.ValueToString(DateTime.Today) +
                    " AND (b.datum_do >= " + SqlPrikaz.ValueToString(DateTime.Today) + " OR b.datum_do IS NULL)";

            // "ALL" in any letter case keeps every document kind; only the inner join then
            // filters.
            if (potrebaJoinu && s01.ToUpper() != "ALL")
            {
                // Each value is listed both as given and with spaces removed. For example, "A B,C"
                // becomes "A B,C,AB,C", which splits into "A B", "C", "AB", "C", so a kind matches
                // with or without inner spaces.
                s01 = s01 + ","+s01.Replace(" ", "");
                string perClause = SqlPrikaz.GetINclause("d.externi_druh", Array.ConvertAll(s01.Split(','), x => x.Trim()).ToList<object>(), true);
                sqlPrikaz += " AND " + perClause;
            }

            using (IDataReader dataReader = SqlPrikaz.ExecuteReader(sqlPrikaz))
            {
                while (dataReader.Read())
                {
                    try
                    {
                        #region Ulozeni parametru z prikazu
                        int id = GetNullOrData.GetInt32(dataReader, "id", 0);
                        object datumOd = GetNullOrData.GetDbDateTime(dataReader, "datum_od");
                        object datumDo = GetNullOrData.GetDbDateTime(dataReader, "datum_do");
                        #endregion

                        #region Ukladani dat do DataTable

                        // One bulletin entry fans out into one table row for each personal number
                        // that GetAdresats returns within the entry's date range.
                        foreach (var idAdresatUser in AlriDor.Bulletin.Bulletin.GetAdresats(id).GetOsCisla(GetNullOrData.GetDateTime(datumOd), GetNullOrData.GetDateTime(datumDo)))
                        {
                            DataRow dataRow = dt.NewRow();
                            dataRow["id"] = id;
                            dataRow["os_cislo"] = idAdresatUser;
                            dataRow["datum_od"] = datumOd;
                            dataRow["datum_do"] = datumDo;
                            dataRow["nadpis"] = GetNullOrData.GetString(dataReader, "nadpis");
                            dataRow["externi_druh"] = GetNullOrData.GetString(dataReader, "externi_druh");

                            dt.Rows.Add(dataRow);
                        }
                        #endregion
                    }
                    catch (Exception ex)
                    {
                        // A failure on one entry is reported through ASException, and reading
                        // continues with the next entry.
                        new ASException(this, ex);
                    }
                }

                dataReader.Close();
            }

            return dt;
        }

    }
}
