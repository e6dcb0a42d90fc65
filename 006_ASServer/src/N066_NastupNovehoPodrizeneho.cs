/*
 * Builds e-mail notifications telling supervisors about new subordinates whose employment starts
 * today or later. Prepare loads start records through GetData, filters them by the reference-date
 * parameters, then asks NotificationsRecipients.GetPrijemci for recipients under the Nadrizeny
 * relation. For each recipient with a valid work address and no notification of this type dated
 * today, it writes one line per matching employment, saves a notification row and inserts an EMAIL
 * message addressed to that work address. All of this runs in Prepare.
 */
using System;
using System.Data;
using System.Linq;
using System.Text;
using AlriDor.AS.ASClasses;
using AlriDor.Data;
using AlriDor.Funkce;
using AlriDor.Zpravy;

namespace ASServer
{
    class N066_NastupNovehoPodrizeneho : Notification
    {
        public override Objects.ENotifikaceInfoKod KodInfo
        {
            get { return Objects.ENotifikaceInfoKod.N066NastupNovehoPodrizeneho; }
        }

        public override string NazevTypu
        {
            get { return "Nástup nového podřízeného zaměstnance"; }
        }

        public override void Prepare()
        {
            string error = string.Empty;
            string predRelaceDatumu = DataInfo.TaskParameters.Specifikum01;
            string offset = DataInfo.TaskParameters.Specifikum02;

            //Připrava podkladů
            System.Data.DataTable dtNacteno = GetData();
            ASAudit.Write(this, string.Format("Načteno zaměstnanců: {0}.", dtNacteno.Rows.Count));
            // Specifikum01 and Specifikum02 go to the filter unchanged as the date relation and
            // offset; the date column is passed by index.
            int colIndexDatumNastupu = dtNacteno.Columns.IndexOf("datum_nastupu");
            dtNacteno = N099_Sablona.FilteringByReferenceDate(dtNacteno, colIndexDatumNastupu, predRelaceDatumu, offset, null);
            ASAudit.Write(this, string.Format("Počet poměrů po filtraci dat dle parametrů: {0}.", dtNacteno.Rows.Count));
            // Indexes are read again from the filtered table, which has replaced dtNacteno.
            int colIndexOsCislo = dtNacteno.Columns.IndexOf("os_cislo");
            int colIndexCisloPom = dtNacteno.Columns.IndexOf("cislo_pom");

            // Each entry maps a recipient's personal number (Key) to the employment records
            // (Value) that led to it.
            var ntfRecipients = NotificationsRecipients.GetPrijemci(Kod,
                                                                    NotificationsRecipients.EVztahyAdresatu.Nadrizeny,
                                                                    colIndexOsCislo,
                                                                    colIndexCisloPom,
                                                                    dtNacteno,
                                                                    null);
            foreach (var recipient in ntfRecipients)
            {
                // A fresh instance per recipient, so each saved notification gets its own Id and
                // Os_Cislo.
                N066_NastupNovehoPodrizeneho notif = new N066_NastupNovehoPodrizeneho();
                var osCislo = recipient.Key;
                //3.21.3 Pokud email vedoucíhu do práce nemá správný tvar, pak se notifikace nevytvoří.
                string emailDoPrace = Pracovnik.GetEmailDoPrace(osCislo);
                // IsEmailAdres takes the address by ref, so the value it leaves is the one later
                // used as the message recipient.
                if (!AlriDor.Zpravy.Zpravy.IsEmailAdres(ref emailDoPrace))
                {
                    notif.SaveErr(
                        $"E-mail do práce pro zaměstnance s os. č. {osCislo} nemá spávný tvar.",
                        false
                        );
                    continue;
                }

                // Skips a recipient who already has a zpr_notif row of this type dated today, so
                // repeated runs on one day send one mail per recipient.
                if (SqlPrikaz.ExecuteScalarInt16(string.Format("SELECT COUNT(id) FROM zpr_notif WHERE typ = {0} AND datum_od = {1} AND os_cislo = {2}",
                        Kod, SqlPrikaz.ValueToString(DateTime.Today), osCislo), 0) > 0)
                {
                    ASAudit.Write(this, $"Tento den již byla notifikace pro os. číslo {osCislo.ToString("F0")} zaslána.");
                    continue;
                }

                var sb = new StringBuilder();
                foreach (var poměr in recipient.Value)
                {
                    // F0 turns the personal number into a plain integer literal for the DataTable
                    // filter; one entry can match several rows.
                    DataRow[] poměry = dtNacteno.Select(string.Format("os_cislo = {0} AND cislo_pom = {1}", poměr.Os_cislo.ToString("F0"), poměr.Cislo_pom));

                    foreach (var row in poměry)
                    {
                        var rowDatumNastupu = GetNullOrData.GetDateTime(row["datum_nastupu"], DateTime.MaxValue);
                        var rowTitul = GetNullOrData.GetString(row["titul"],"",true);
                        var rowJmeno = GetNullOrData.GetString(row["jmeno"],true);
                        var rowPrijmeni = GetNullOrData.GetString(row["prijmeni"],true);
                        var rowTitulZa = GetNullOrData.GetString(row["titul_za"],"",true);

                       // Empty titles leave edge spaces that Trim removes, so a person without
                       // titles shows just first name and surname.
                       var formatovaneJmeno = (rowTitul + " " + rowJmeno + " " + rowPrijmeni + " " + rowTitulZa).Trim();
                        sb.AppendLine($"Máte nového podřízeného: {formatovaneJmeno} s datem nástupu dne {rowDatumNastupu.ToShortDateString()}.");
                    }
                }

                // A recipient whose entries matched no filtered row gets no notification.
                if (sb.Length > 0)
                {
                    //uložit jednotlivou notifikaci s odesláním do zpravy
                    notif.Os_Cislo = osCislo;
                    notif.Save(ref error);
                    ASAudit.Write(notif, string.Format("Vytvoření notifikace. zpr_notif.id={0}, zpr_notif.os_cislo={1}.", notif.Id, notif.Os_Cislo));
                    // A save failure is audited and ends Prepare, so later recipients are not
                    // processed; the audit line above runs before this check.
                    if (!string.IsNullOrEmpty(error))
                    {
                        ASAudit.Write(notif, "Chyba při ukládání do tabulky 'zpr_notif'. " + error, true);
                        return;
                    }

                    string msg = sb.ToString();
                    msg = Objects.TransformTextEmailToHtmlEmail(msg);
                    ASAudit.Write(notif, string.Format("Vytvoření těla zprávy. zpr_notif.id={0}.", notif.Id));

                    // The message is valid over the notification's date range with a daily send
                    // window from 000000 to 235959, encoded as UTF8.
                    int zpravaId = AlriDor.Zpravy.Zpravy.Insert(
                          notif.Id
                        , AlriDor.Zpravy.Zprava.TypZpravy.EMAIL
                        , emailDoPrace
                        , 0
                        , notif.Predmet
                        , msg
                        , notif.Datum_od
                        , notif.Datum_do
                        , "000000"
                        , "235959"
                        , Priorita
                        , Grupa
                        , 10
                        , "UTF8"
                        , null
                        , null
                        , null
                        , null
                        , ref error
                        );
                    ASAudit.Write(notif, string.Format("Zápis zprávy do databáze. zpravy.notif_id={0}, zpravy.id={1}.", notif.Id, zpravaId));
                    // An insert failure is only audited and the loop continues with the next
                    // recipient.
                    if (!string.IsNullOrEmpty(error))
                    {
                        ASAudit.Write(notif, "Chyba při ukládání do tabulky 'zpravy'. " + error, true);
                    }
                }
            }
        }

        /// <summary>
        /// Loads every employment starting today or later with the person's name fields into a
        /// typed table whose column names Prepare relies on, ordered by newest start first, then
        /// surname, first name and titles.
        /// </summary>
        public override System.Data.DataTable GetData()
        {
            DataTable data = new DataTable();
            data.Columns.Add("os_cislo", typeof(decimal));
            data.Columns.Add("cislo_pom", typeof(int));
            data.Columns.Add("datum_nastupu", typeof(DateTime));
            data.Columns.Add("titul", typeof(string));
            data.Columns.Add("jmeno", typeof(string));
            data.Columns.Add("prijmeni", typeof(string));
            data.Columns.Add("titul_za", typeof(string));

            // Today's date is inlined into the SQL through ValueToString and compared inclusively,
            // so employment starting today is included.
            using (IDataReader dr = SqlPrikaz.ExecuteReader
                ("SELECT ppv.os_cislo, ppv.cislo_pom, ppv.datum_nastupu,"
                + " z.titul, z.jmeno, z.prijmeni, z.titul_za"
                + " FROM pracovnici z, prac_pom ppv "
                + " WHERE z.os_cislo = ppv.os_cislo AND ppv.datum_nastupu >= "
                + SqlPrikaz.ValueToString(DateTime.Today)
                + " ORDER BY ppv.datum_nastupu DESC, z.prijmeni, z.jmeno, z.titul_za, z.titul", null))
            {
                while (dr.Read())
                {
                    var newRow = data.NewRow();
                    newRow["os_cislo"] = GetNullOrData.GetDecimal(dr, "os_cislo");
                    // cislo_pom is read as Int16 and stored in an int column.
                    newRow["cislo_pom"] = GetNullOrData.GetInt16(dr, "cislo_pom");
                    newRow["datum_nastupu"] = GetNullOrData.GetDbDateTime(dr, "datum_nastupu");
                    newRow["titul"] = GetNullOrData.GetString(dr, "titul", true);
                    newRow["jmeno"] = GetNullOrData.GetString(dr, "jmeno", true);
                    newRow["prijmeni"] = GetNullOrData.GetString(dr, "prijmeni", true);
                    newRow["titul_za"] = GetNullOrData.GetString(dr, "titul_za", true);

                    data.Rows.Add(newRow);
                }
            }

            return data;
        }
    }
}
