/*
 * Collects employees whose employment ends today or later, and for one customer also exits entered
 * today in the change log, into one text body that is mailed to the addresses in task parameter
 * Specifikum08. Prepare calls GetData, narrows its rows with
 * N099_Sablona.FilteringByReferenceDate, then appends change-log entries newer than the last
 * reported change-log id. When there is both a body and an address list, one zpr_notif record is
 * saved and one zpravy row per valid address is inserted. Process later sends the due messages.
 * Once a notification of this type is dated today, GetData returns an empty table, so repeated
 * runs on the same day add no planned exits.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using AlriDor;
using AlriDor.AS.ASClasses;
using AlriDor.Data;
using AlriDor.Zpravy;


namespace ASServer
{
    /// <summary>
    /// Výstupy zaměstnanců
    /// </summary>
    public class N018_VystupyZamestnancu : Notification
    {
        #region properties

        /// <summary>
        /// Typ notifikace (n018)
        /// </summary>
        public override Objects.ENotifikaceInfoKod KodInfo => Objects.ENotifikaceInfoKod.N018VystupZamestnancu;

        /// <summary>
        /// Text typu notifikace
        /// </summary>
        public override string NazevTypu => "Výstup zaměstnanců";

        #endregion

        #region Prepare


        /// <summary>
        /// Příprava e-mailů k odeslání
        /// </summary>
        public override void Prepare()
        {
            // ir receives error text from Save and ASZpravy.Insert; any non-empty value means the
            // write failed.
            string ir = string.Empty;
            System.Text.StringBuilder notifTelo = new System.Text.StringBuilder();

            // Id stays null unless the customer-specific branch below sets it, and it is passed to
            // every inserted message.
            string Id = null;

            string email = DataInfo.TaskParameters.Specifikum08;


            DataTable dt = GetData();
            ASAudit.Write(this, $"Načteno záznamů: {dt.Rows.Count}.", false);
            // Specifikum01 and Specifikum02 go to the shared filter together with the column index
            // of datum_vystupu, so only rows whose exit date fits those parameters remain.
            dt = N099_Sablona.FilteringByReferenceDate(dt, dt.Columns.IndexOf("datum_vystupu"), DataInfo.TaskParameters.Specifikum01, DataInfo.TaskParameters.Specifikum02);
            ASAudit.Write(this, $"Počet záznamů po filtraci dat dle parametrů: {dt.Rows.Count}.", false);

            foreach (DataRow row in dt.Rows)
            {
                decimal o_cislo = (decimal)GetNullOrData.GetDecimal(row["os_cislo"]);
                // GetData writes a non-null date into every row, using DateTime.MaxValue when the
                // database value is null, so datum_vystupu.Value below is filled for its rows.
                DateTime? datum_vystupu = GetNullOrData.GetDateTime(row["datum_vystupu"]);
                string titul = GetNullOrData.GetString(row["titul"]);
                string titul_za = GetNullOrData.GetString(row["titul_za"]);
                string prijmeni = GetNullOrData.GetString(row["prijmeni"]);
                string jmeno = GetNullOrData.GetString(row["jmeno"]);

                // Only the outer spaces are trimmed, so empty titles leave double spaces inside.
                // For example, empty titul and titul_za give "  Prijmeni Jmeno", which becomes
                // "Prijmeni Jmeno".
                string buf = $"{titul} {titul_za} {prijmeni} {jmeno}".Trim();

                notifTelo.AppendLine($"Dne {datum_vystupu.Value.ToShortDateString()} nastává výstup zaměstnance ze společnosti, {buf}, osobní číslo {o_cislo}.");
            }

            if (Zakaznik.IsCurrent("BRIVONIA_GROUP"))
            {
                // Reads info from the newest message created for notification type 18 and treats
                // it as the last change-log id already reported. The fallback "0" applies when no
                // such message exists, so the first run considers all of today's entries.
                Id = SqlPrikaz.ExecuteScalarString("SELECT info FROM zpravy WHERE notif_id IN (SELECT id FROM zpr_notif WHERE typ = 18) ORDER BY id DESC", "0");

                // Selects change-log rows written today that set prac_pom.datum_ukonc for an
                // employment of druh_pom 1, where the new value equals the employee's
                // datum_vystupu and the id is above the stored watermark. Ordering by id
                // descending puts the highest id first.
                using (IDataReader dr = SqlPrikaz.ExecuteReader("SELECT a.id, a.os_cislo, a.cas_zmeny, z.datum_vystupu, z.titul, z.jmeno, z.prijmeni, z.titul_za FROM dbarch a, pracovnici z, prac_pom ppv WHERE z.os_cislo = ppv.os_cislo AND ppv.druh_pom = 1 AND ppv.datum_ukonc = z.datum_vystupu AND z.datum_vystupu = a.new_hodnota AND a.datum_zmeny = " + SqlPrikaz.ValueToString(DateTime.Today) + " AND a.tabulka = 'prac_pom' AND a.sloupec = 'datum_ukonc' AND a.new_hodnota IS NOT null AND z.os_cislo = a.os_cislo AND a.id > " + Id + " ORDER BY id DESC"))
                {
                    // Two empty lines separate the planned-exit list from the change-log section
                    // when both exist.
                    if (notifTelo.Length > 0)
                    {
                        notifTelo.AppendLine();
                        notifTelo.AppendLine();
                    }

                    int rows = 0;

                    while (dr.Read())
                    {
                        // The first row carries the highest id, so Id becomes the new watermark
                        // handed to the messages. With no rows, Id keeps the value read above.
                        if (rows == 0)
                        {
                            Id = GetNullOrData.GetInt32(dr, "id", 0).ToString();
                        }

                        decimal o_cislo = (decimal)GetNullOrData.GetDecimal(dr, "os_cislo");
                        // A null exit date becomes DateTime.MaxValue instead of failing.
                        DateTime prac_pom_datum_vystupu = GetNullOrData.GetDateTime(dr, "datum_vystupu", DateTime.MaxValue);
                        string titul = GetNullOrData.GetString(dr, "titul");
                        string titul_za = GetNullOrData.GetString(dr, "titul_za");
                        string prijmeni = GetNullOrData.GetString(dr, "prijmeni");
                        string jmeno = GetNullOrData.GetString(dr, "jmeno");
                        string cas_zmeny = GetNullOrData.GetString(dr, "cas_zmeny");

                        string buf = $"{titul} {titul_za} {prijmeni} {jmeno}".Trim();

                        notifTelo.AppendLine($"Nově byl zadán výstup dne {SqlPrikaz.ValueToString(DateTime.Today)} v čase {cas_zmeny} zaměstnanci {buf} s osobním číslem {o_cislo} ke dni {SqlPrikaz.ValueToString(prac_pom_datum_vystupu)}.");

                        rows++;
                    }
                }
            }

            if (!string.IsNullOrEmpty(email) && notifTelo.Length > 0)
            {
                List<string> adresy = new List<string>();
                adresy = email.Split(',').Where(x => !string.IsNullOrEmpty(x)).ToList();
                // One notification record is created and shared by all recipients. If saving it
                // reports an error, no message is inserted.
                N018_VystupyZamestnancu notif = new N018_VystupyZamestnancu();
                notif.Save(ref ir);
                ASAudit.Write(notif, $"Vytvoření notifikace. zpr_notif.id={notif.Id}.", false);

                if (!string.IsNullOrEmpty(ir))
                {
                    ASAudit.Write(notif, $"Chyba při ukládání do tabulky 'zpr_notif'. {ir}", true);
                    return;
                }


                foreach (string adresat in adresy)
                {
                    string buf = adresat;
                    // IsEmailAdres takes buf by reference, but the insert below still uses the
                    // unchanged adresat string. Invalid addresses are logged and skipped.
                    if (!Zpravy.IsEmailAdres(ref buf))
                    {
                        ASAudit.Write(this, $"E-mail '{adresat}' zadaný v parametrech úlohy nemá spávný tvar.", true);
                        continue;
                    }


                    // The plain-text body is converted to HTML for each recipient before
                    // insertion.
                    string telo = notifTelo.ToString();
                    telo = Objects.TransformTextEmailToHtmlEmail(telo);

                    ASAudit.Write(notif, $"Vytvoření těla zprávy. zpr_notif.id={notif.Id}.", false);
                    int zpravyId = ASZpravy.Insert(notif.Id,
                                                Zprava.TypZpravy.eMail,
                                                adresat,
                                                notif.Predmet,
                                                telo,
                                                notif.Datum_od,
                                                notif.Datum_do,
                                                notif.Cas_od,
                                                notif.Cas_do,
                                                Priorita,
                                                Grupa,
                                                null,
                                                Id,
                                                ref ir);

                    ASAudit.Write(notif, $"Zápis zprávy do databáze. zpravy.id={zpravyId}.", false);
                    // An insert error is logged and the loop continues with the next address.
                    if (!string.IsNullOrEmpty(ir))
                    {
                        ASAudit.Write(notif, $"Chyba při ukládání do tabulky 'zpravy'. {ir}", true);
                    }
                }
            }
        }
        #endregion


        #region Process
        /// <summary>
        /// Odeslaní připravených dat
        /// </summary>
        public override void Process()
        {
            // Sends the messages Prepare stored: it takes the ids due at the current time, loads
            // them and sends each through ASZpravy with DataInfo.EmailOdesilatele as the sender.
            Objects.Init();

            List<int> IDekZpracovani = ASZpravy.GetZpravyId(this, DateTime.Now, true);
            ASAudit.Write(this, $"Počet záznamů k odeslání: {IDekZpracovani.Count}.", false);

            List<Zprava> zpravy = Notif.GetZpravy(IDekZpracovani);
            ASAudit.Write(this, $"Počet zpráv k odeslání: {zpravy.Count}.", false);

            foreach (Zprava zprava in zpravy)
            {
                ASAudit.Write(this, $"Odeslání zprávy. zpravy.id={zprava.Id}, e-mail={zprava.Adresa}.", false);
                ASZpravy.SendZpravy(this.Kod, zprava, null, DataInfo.EmailOdesilatele);
            }
        }
        #endregion


        #region Funkce
        /// <summary>
        /// Builds a six-column table of employees whose exit date is today or later, sorted by that
        /// date descending and then by name. The same layout is filled from two different queries.
        /// </summary>
        public DataTable GetData()
        {
            DataTable dt = new DataTable();
            dt.Columns.Add("os_cislo", typeof(decimal));
            dt.Columns.Add("datum_vystupu", typeof(DateTime));
            dt.Columns.Add("titul", typeof(string));
            dt.Columns.Add("jmeno", typeof(string));
            dt.Columns.Add("prijmeni", typeof(string));
            dt.Columns.Add("titul_za", typeof(string));

            // Dedup is per calendar day: any zpr_notif row of this type dated today makes GetData
            // return an empty table, and Prepare then sends nothing unless the BRIVONIA_GROUP
            // branch adds rows.
            if (SqlPrikaz.ExecuteScalarInt16($"SELECT COUNT(id) FROM zpr_notif WHERE typ = {Kod} AND datum_od = {SqlPrikaz.ValueToString(DateTime.Today)}") > 0)
            {
                ASAudit.Write(this, "Tento den již byla notifikace zaslána.", false);
                return dt;
            }

            string sqlcoll = string.Empty;


            if (Zakaznik.IsCurrent("BRIVONIA_GROUP"))
            {
                // This customer-specific query takes the end date from prac_pom.datum_ukonc of
                // druh_pom 1 employments instead of pracovnici.datum_vystupu.
                sqlcoll = "SELECT z.os_cislo, ppv.datum_ukonc, z.titul, z.jmeno, z.prijmeni, z.titul_za FROM pracovnici z, prac_pom ppv WHERE z.os_cislo = ppv.os_cislo AND ppv.druh_pom = 1 AND ppv.datum_ukonc >= " + SqlPrikaz.ValueToString(DateTime.Today) +
                           " ORDER BY ppv.datum_ukonc DESC, prijmeni, jmeno, titul_za, titul";
            }
            else
            {
                sqlcoll = "SELECT os_cislo, datum_vystupu, titul, jmeno, prijmeni, titul_za FROM pracovnici WHERE datum_vystupu >= " + SqlPrikaz.ValueToString(DateTime.Today) +
                           " ORDER BY datum_vystupu DESC, prijmeni, jmeno, titul_za, titul";
            }

            using (IDataReader dr = SqlPrikaz.ExecuteReader(sqlcoll))
            {
                while (dr.Read())
                {
                    decimal os_cislo = (decimal)GetNullOrData.GetDecimal(dr, "os_cislo");
                    // The date is read by position because its column is named datum_ukonc in one
                    // query and datum_vystupu in the other; null becomes DateTime.MaxValue.
                    DateTime datum_vystupu = GetNullOrData.GetDateTime(dr, 1, DateTime.MaxValue);
                    string titul = GetNullOrData.GetString(dr, "titul");
                    string titul_za = GetNullOrData.GetString(dr, "titul_za");
                    string prijmeni = GetNullOrData.GetString(dr, "prijmeni");
                    string jmeno = GetNullOrData.GetString(dr, "jmeno");

                    DataRow row = dt.NewRow();
                    row["os_cislo"] = os_cislo;
                    row["datum_vystupu"] = datum_vystupu;
                    row["titul"] = GetNullOrData.GetString(dr, "titul");
                    row["jmeno"] = GetNullOrData.GetString(dr, "jmeno");
                    row["prijmeni"] = GetNullOrData.GetString(dr, "prijmeni");
                    row["titul_za"] = GetNullOrData.GetString(dr, "titul_za");


                    dt.Rows.Add(row);
                }
            }
            return dt;
        }
        #endregion


    }
}
