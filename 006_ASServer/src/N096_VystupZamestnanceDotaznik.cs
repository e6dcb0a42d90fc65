/*
 * Sends a leaving-employee questionnaire e-mail to each employee whose employment ends today or
 * later. Prepare first requires the survey named by Specifikum01 to be published and valid today
 * and takes its title. GetData then lists employees not yet notified for that employment end, and
 * N099_Sablona.FilteringByReferenceDate narrows them by the send-day parameter Specifikum02. Each
 * remaining employee gets a saved notification and an e-mail that is inserted and sent at once.
 * Only after a successful send are the employee added as an addressee of the survey and the key
 * (personal number, underscore, end date as yyyyMMdd) stored in zdroj_info. Because of that order,
 * employees whose send failed are listed again on the next run.
 */
using System;
using System.Data;
using System.Text;
using ASClasses;
using AlriDor.Data;
using AlriDor.Funkce;
using AlriDor.Zpravy;

namespace ASServer
{
    class N096_VystupZamestnanceDotaznik : Notification
    {
        public override Objects.ENotifikaceInfoKod KodInfo => Objects.ENotifikaceInfoKod.N096VystupZamestnanceDotaznik;

        public override string NazevTypu => "Výstup zaměstnance - dotazník";

        public N096_VystupZamestnanceDotaznik() : base()
        {

        }

        public override void Prepare()
        {
            var todayDate = DateTime.Today;

            // A missing or non-numeric survey id aborts the whole run with ASException before any
            // employee data is read.
            if (!int.TryParse(DataInfo.TaskParameters.Specifikum01, out int idBulletinu))
            {
                throw new ASException(this, "Chybná hodnota parametru 'ID ankety'.");
            }
            string refDate = DataInfo.TaskParameters.Specifikum02;

            // The survey must have publikovat = 1 and today must fall between datum_od and
            // datum_do, with a null datum_do meaning open-ended. An empty title is taken as no
            // valid survey and aborts the run.
            var nadpis = SqlPrikaz.ExecuteScalarString(@"SELECT nadpis FROM bulletin" +
                $" WHERE id = {idBulletinu}" +
                " AND publikovat = 1 AND datum_od <= " + SqlPrikaz.ValueToString(todayDate) +
                " AND (datum_do >= " + SqlPrikaz.ValueToString(todayDate) + " OR datum_do IS NULL)");
            if (string.IsNullOrEmpty(nadpis))
            {
                throw new ASException(this, "Nebyly zjištěny údaje platné ankety.");
            }

            DataTable dt = GetData();
            ASAudit.Write(this, $"Načteno záznamů: {dt.Rows.Count}.");
            if (dt.Rows.Count == 0)
                return;

            // In the table built by GetData, datum_ukonc is column 1 (after os_cislo at 0). That
            // index tells the filter which date column to compare with Specifikum02.
            int indexNotifRefDate = dt.Columns.IndexOf("datum_ukonc");
            dt = N099_Sablona.FilteringByReferenceDate(dt, indexNotifRefDate, refDate, "0");
            ASAudit.Write(this, $"Počet záznamů po filtraci dat dle parametrů určujících den odeslání: {dt.Rows.Count}.");

            foreach (DataRow row in dt.Rows)
            {
                // The error text is reset for each employee, so one employee's failure does not
                // carry over to the next.
                string errorMessage = string.Empty;
                N096_VystupZamestnanceDotaznik notif = new N096_VystupZamestnanceDotaznik();
                decimal osCislo = GetNullOrData.GetDecimal(row["os_cislo"], 0);
                ASAudit.Write(notif, $"Zpracování notifikace. os_cislo={osCislo}.");
                notif.Os_Cislo = osCislo;
                notif.Save(ref errorMessage);
                ASAudit.Write(notif, $"Vytvoření notifikace. os_cislo={notif.Os_Cislo}, zpr_notif.id={notif.Id}.");
                if (!string.IsNullOrEmpty(errorMessage))
                {
                    ASAudit.Write(notif, $"Chyba při ukládání do tabulky 'zpr_notif'. {errorMessage}", true);
                    continue;
                }

                // The portal_url parameter is appended after the sentence pointing to the portal.
                // A blank or whitespace value adds nothing.
                string domena = Parametr_cti.Get("portal_url");
                if (string.IsNullOrWhiteSpace(domena)) { domena = string.Empty; }
                string
                    telo = "Vážená kolegyně, vážený kolego,\r\n\r\nbudeme velmi rádi, když nám věnujete chvíli svého času vyplněním odchodového dotazníku. Vaše odpovědi nám budou velkou inspirací pro vytvoření" +
                    " lepších pracovních podmínek. Svým názorem přispějete ke zlepšení kvality práce svých kolegů, kteří zůstávají." +
                    $"\r\n\r\nDotazník máte dostupný na titulní stránce aplikace KS portál. {domena}" +
                    "\r\n\r\n\r\nVelice děkujeme a vážíme si Vaší upřímnosti.\r\n\r\nPersonální oddělení.";
                telo = Objects.TransformTextEmailToHtmlEmail(telo);
                string email = Functions.GetEmail(osCislo, DataInfo.TypEmailuPrijemce);
                // An invalid address does not skip the employee. The error text is set, the
                // message is still inserted, and it is then handed to Verificate instead of being
                // sent.
                if (!Zpravy.IsEmailAdres(ref email))
                    errorMessage = $"E-mail zaměstnance s os. č. {osCislo} nemá spávný tvar. e-mail={email}.";
                string predmet = "Anketa: " + nadpis;

                ASAudit.Write(notif, $"Vytvoření těla zprávy. os_cislo={notif.Os_Cislo}, zpr_notif.id={notif.Id}.");
                int zpravaIndex = ASZpravy.Insert(notif.Id, Zprava.TypZpravy.Email, email, predmet, telo, notif.Datum_od, notif.Datum_od, notif.Cas_od, notif.Cas_do,
                    Priorita, Grupa, "UTF8", null, ref errorMessage);

                // An index below 1 means no message was stored. The error is recorded on the
                // notification with SaveErr, and the employee is skipped.
                if (zpravaIndex < 1)
                {
                    notif.SaveErr(errorMessage, false);
                    continue;
                }
                ASAudit.Write(notif, $"Zápis zprávy do databáze. os_cislo={notif.Os_Cislo}, zpravy.id={zpravaIndex}.");
                Zprava zprava = ASZpravy.GetZprava(zpravaIndex);
                // Any pending error, whether the address check or Insert's own text, is recorded
                // against the stored message through Verificate, and the message is not sent.
                if (!string.IsNullOrEmpty(errorMessage))
                {
                    ASZpravy.Verificate(Kod, zprava, errorMessage);
                    continue;
                }
                // SendZpravy sends the message now. The addressee entry and the zdroj_info key are
                // written only when it returns true.
                if (ASZpravy.SendZpravy(Kod, zprava))
                {
                    // When the query counts zero matching rows for this employee and survey, a
                    // bulletin_adr row with typ_org_j 0 and org_j set to the personal number adds
                    // them as an addressee. The {0} placeholder is where InsertWithSerial puts the
                    // new value for the id column named in its later arguments.
                    if (SqlPrikaz.ExecuteScalarInt16(@"SELECT COUNT(b.id) FROM bulletin b INNER JOIN bulletin_adr ba ON b.id = ba.id_bull" +
                            $" AND ba.org_j = '{osCislo}'" +
                            " LEFT OUTER JOIN bulletin_stats bs ON b.id = bs.id_bull" +
                            $" WHERE b.id = {idBulletinu}" +
                            " AND bs.precteno IS NULL") == 0)
                    {
                        _ = SqlPrikaz.InsertWithSerial(@"INSERT INTO bulletin_adr (id, id_bull, typ_org_j, org_j) VALUES ({0}, " +
                            $"{idBulletinu}, 0, {osCislo})", "bulletin_adr", "id", true);
                    }

                    // This key is what GetData counts in zpr_notif, so writing it here marks this
                    // employment end as handled.
                    string infoSpec = GetNullOrData.GetString(row["info"], true);
                    if (SqlPrikaz.ExecuteNonQuery($"UPDATE zpr_notif SET zdroj_info = '{infoSpec}' WHERE id = {notif.Id}") == 0)
                    {
                        ASAudit.Write(notif, $"Chyba při aktualizaci sloupce 'zpr_notif.zdroj_info'. {errorMessage}", true);
                    }
                }
            }
        }

        public DataTable GetData()
        {
            DataTable dt = new DataTable();
            dt.Columns.Add("os_cislo", typeof(decimal));
            dt.Columns.Add("datum_ukonc", typeof(DateTime));
            dt.Columns.Add("titul", typeof(string));
            dt.Columns.Add("jmeno", typeof(string));
            dt.Columns.Add("prijmeni", typeof(string));
            dt.Columns.Add("titul_za", typeof(string));
            dt.Columns.Add("info", typeof(string));

            // Only employment relations with a set end date of today or later are read, newest end
            // date first, then by name.
            string sqlPrikaz = "SELECT z.os_cislo, z.titul, z.jmeno, z.prijmeni, z.titul_za, ppv.datum_ukonc FROM pracovnici z, prac_pom ppv" +
                " WHERE z.os_cislo = ppv.os_cislo AND ppv.datum_ukonc IS NOT NULL" +
                " AND ppv.datum_ukonc >= " + SqlPrikaz.ValueToString(DateTime.Today) +
                " ORDER BY ppv.datum_ukonc DESC, z.prijmeni, z.jmeno, z.titul_za, z.titul";

            using (IDataReader reader = SqlPrikaz.ExecuteReader(sqlPrikaz))
            {
                while (reader.Read())
                {
                    decimal osCislo = GetNullOrData.GetDecimal(reader, "os_cislo", 0);
                    // The query excludes null end dates, so the MaxValue default is only a
                    // fallback.
                    DateTime datumUkonc = GetNullOrData.GetDateTime(reader, "datum_ukonc", DateTime.MaxValue);
                    string infoSpec = osCislo.ToString() + "_" + datumUkonc.ToString("yyyyMMdd");

                    // An existing zpr_notif row of this type with the same personal number and key
                    // means the employee was already notified for this end date, so the employee
                    // is left out.
                    int pocetZaznamu = (int)SqlPrikaz.ExecuteScalarInt16("SELECT COUNT(zdroj_info) FROM zpr_notif" + // i uzavřené a v chybě jsou-li součástí 
                        $" WHERE typ = {Kod}" +
                        $" AND os_cislo = {osCislo} AND zdroj_info = '{infoSpec}'");
                    if (pocetZaznamu > 0)
                    {
                        continue;
                    }

                    DataRow row = dt.NewRow();
                    row["os_cislo"] = osCislo;
                    row["datum_ukonc"] = datumUkonc;
                    row["titul"] = GetNullOrData.GetString(reader, "titul", true);
                    row["jmeno"] = GetNullOrData.GetString(reader, "jmeno", true);
                    row["prijmeni"] = GetNullOrData.GetString(reader, "prijmeni", true);
                    row["titul_za"] = GetNullOrData.GetString(reader, "titul_za", true);
                    row["info"] = infoSpec;
                    dt.Rows.Add(row);
                }
            }
            return dt;
        }
    }
}
