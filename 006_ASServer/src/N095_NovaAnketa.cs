/*
 * Announces new surveys (bulletin rows with typ 2) by e-mail to each of their recipients. GetData
 * picks surveys starting on or after a reference date that no notification of type Kod has yet
 * recorded in zdroj_info, and expands each survey into one row per recipient personal number.
 * Prepare turns each row into a saved notification and a stored e-mail message. The bulletin id
 * written into zpr_notif.zdroj_info after the save is what keeps that survey out of later GetData
 * runs. Every step leaves an audit entry.
 */
using System;
using System.Data;
using System.Text;
using ASClasses;
using AlriDor.Bulletin;
using AlriDor.Data;
using AlriDor.Zpravy;
using static ASServer.Objects;


namespace ASServer
{
    class N095_NovaAnketa : Notification
    {
        public override ENotifikaceInfoKod KodInfo => ENotifikaceInfoKod.N095NovaAnketa;

        public override string NazevTypu => "Nová anketa";

        public N095_NovaAnketa() : base()
        {
            RozsireniAplikace = "NOTIF_ANKETA_NOVA";
        }

        public override void Prepare()
        {
            string errorMessage = string.Empty;
            // Prepare calls GetData itself. Each row is one survey and recipient pair, so a survey
            // with three recipients yields three notifications and three messages.
            foreach (DataRow dr in GetData().Rows)
            {
                // A fresh instance holds each recipient's notification record, while this instance
                // only supplies Priorita, Grupa and the audit source for invalid addresses.
                N095_NovaAnketa notif = new N095_NovaAnketa();
                // The bulletin id falls back to 0 when null; it becomes the zdroj_info value that
                // links the notification to the survey.
                int bullInfoSpec = GetNullOrData.GetInt32(dr["id"], 0);
                decimal osCislo = GetNullOrData.GetDecimal(dr["os_cislo"], 0);
                string
                    email = ASClasses.Functions.GetEmail(osCislo, DataInfo.TypEmailuPrijemce),
                    nadpis = GetNullOrData.GetString(dr["nadpis"], true);
                DateTime
                    datumOd = GetNullOrData.GetDateTime(dr["datum_od"], DateTime.MinValue);
                ASAudit.Write(notif, $"Zpracování notifikace pro novou anketu. os_cislo={osCislo}.");
                // IsEmailAdres receives the address by ref. A recipient whose address fails the
                // check is skipped before any zpr_notif row is written for them.
                if (!Zpravy.IsEmailAdres(ref email))
                {
                    ASAudit.Write(this, $"E-mail zaměstnance s os. č. {osCislo} nemá spávný tvar. e-mail={email}.", true);
                    continue;
                }
                notif.Os_Cislo = osCislo;
                notif.Predmet = $"Anketa: {nadpis}";
                // The Id logged and used below comes from this save. The zdroj_info update further
                // down runs only when that Id is positive.
                notif.Save(ref errorMessage);
                ASAudit.Write(notif, $"Vytvoření notifikace. os_cislo={notif.Os_Cislo}, zpr_notif.id={notif.Id}.");
                if (!string.IsNullOrEmpty(errorMessage))
                {
                    ASAudit.Write(notif, $"Chyba při ukládání do tabulky 'zpr_notif'. {errorMessage}", true);
                    continue;
                }
                // GetData's NOT IN subquery compares bulletin ids against zdroj_info of this
                // notification type. If this update does not happen, the same survey can be
                // announced again on the next run.
                if (notif.Id > 0 && SqlPrikaz.ExecuteNonQuery($"UPDATE zpr_notif SET zdroj_info = {SqlPrikaz.ValueToString(bullInfoSpec)} WHERE id = {notif.Id}") == 0)
                {
                    ASAudit.Write(notif, $"Chyba při aktualizaci sloupce 'zpr_notif.zdroj_info'. {errorMessage}", true);
                }
                // The body is the same fixed text for every recipient; only the subject carries
                // the survey title.
                string
                    telo = "Dobrý den,\r\n\r\nv aplikaci KS portál byla přidána nová anketa, prosím o její vyplnění.";
                telo += "\r\n\r\n\r\nAutomaticky vygenerováno. Prosím neodpovídejte na tento e-mail!";
                telo = Objects.TransformTextEmailToHtmlEmail(telo);
                ASAudit.Write(notif, $"Vytvoření těla zprávy. os_cislo={notif.Os_Cislo}, zpr_notif.id={notif.Id}.");

                // The message is only stored here with the notification's Datum_od, Cas_od and
                // Cas_do; nothing in this method sends it. Priorita and Grupa are read from the
                // instance running Prepare, not from notif.
                Int32 zpravaIndex = ASZpravy.Insert(notif.Id, Zprava.TypZpravy.Email, email, notif.Predmet, telo, notif.Datum_od, notif.Datum_od, notif.Cas_od, notif.Cas_do,
                        Priorita, Grupa, "UTF8", null, ref errorMessage);
                ASAudit.Write(notif, $"Zápis zprávy do databáze. os_cislo={notif.Os_Cislo}, zpravy.id={zpravaIndex}.");

                // An insert error is only audited; the notification and its zdroj_info link are
                // kept.
                if (!string.IsNullOrEmpty(errorMessage))
                {
                    ASAudit.Write(notif, $"Chyba při ukládání do tabulky 'zpravy'. {errorMessage}", true);
                }
            }
        }

        public override DataTable GetData()
        {
            DataTable dt = new DataTable();
            dt.Columns.Add("id", typeof(int));
            dt.Columns.Add("os_cislo", typeof(decimal));
            dt.Columns.Add("datum_od", typeof(DateTime));
            dt.Columns.Add("datum_do", typeof(DateTime));
            dt.Columns.Add("nadpis", typeof(string));

            // The reference date defaults to 1 January of the current year. A non-empty
            // Specifikum07 replaces it, and an unparsable value returns the empty table, so
            // nothing is announced.
            DateTime refDate = new DateTime(DateTime.Today.Year, 1, 1);
            string refDateParameter = DataInfo.TaskParameters.Specifikum07;
            if (!string.IsNullOrEmpty(refDateParameter) && !DateTime.TryParse(refDateParameter, out refDate))
            {
                ASAudit.Write(this, $"Chybná hodnota parametru 'Odesílat od data'.", true);
                return dt;
            }

            string sqlPrikaz =
                 "SELECT b.id, b.nadpis, b.datum_od, b.datum_do FROM bulletin b" +
                " LEFT OUTER JOIN bulletin_stats bs ON bs.id_bull = b.id AND bs.precteno IS NULL" +
                " WHERE b.typ = 2 AND b.datum_od >= " + SqlPrikaz.ValueToString(refDate) +
                $" AND b.id NOT IN (SELECT zdroj_info FROM zpr_notif WHERE typ = {Kod} AND zdroj_info IS NOT NULL)";

            using (IDataReader reader = SqlPrikaz.ExecuteReader(sqlPrikaz))
            {
                while (reader.Read())
                {
                    // Each bulletin is handled in its own try block. If resolving its recipients
                    // throws, the exception is reported through ASException and the loop moves on
                    // to the next bulletin; rows already added for that bulletin stay in the
                    // table.
                    try
                    {
                        int idBulletinu = GetNullOrData.GetInt32(reader, "id", 0);
                        // The dates are kept as objects so they can be stored in the row as read.
                        // They are converted only for the GetOsCisla call, which limits the
                        // recipients to the survey's date range.
                        object datumOd = GetNullOrData.GetDbDateTime(reader, "datum_od");
                        object datumDo = GetNullOrData.GetDbDateTime(reader, "datum_do");

                        foreach (decimal osCislo in Bulletin.GetAdresats(idBulletinu).GetOsCisla(GetNullOrData.GetDateTime(datumOd), GetNullOrData.GetDateTime(datumDo)))
                        {
                            DataRow row = dt.NewRow();
                            row["id"] = idBulletinu;
                            row["os_cislo"] = osCislo;
                            row["datum_od"] = datumOd;
                            row["datum_do"] = datumDo;
                            row["nadpis"] = GetNullOrData.GetString(reader, "nadpis", true);
                            dt.Rows.Add(row);
                        }
                    }
                    catch (Exception ex)
                    {
                        _ = new ASException(this, ex);
                    }
                }
                reader.Close();
            }
            return dt;
        }
    }
}
