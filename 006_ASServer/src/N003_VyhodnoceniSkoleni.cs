/*
 * Finds employees whose training action ended within a configurable number of days and who still
 * owe an evaluation, queues one e-mail per employee asking for it, and later sends the queued
 * messages. Prepare reads the day window from the task parameter and calls GetData to load
 * matching participants into a DataTable. It then groups the rows by action number. For each
 * action it creates a notification record on the first deliverable recipient, builds the body with
 * _GetSendMessage and inserts one message row per employee. Process later loads the messages due
 * now and hands each to the sender. The window field is shared state: Prepare must set it before
 * GetData reads it.
 */
using AlriDor.AS.ASClasses;
using AlriDor.Data;
using AlriDor.Funkce;
using AlriDor.Vzdelavani;
using AlriDor.Zpravy;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;

namespace ASServer
{
    class N003_VyhodnoceniSkoleni : Notification
    {
        #region Fields
        /// <summary>
        /// Reminder window in days after an action's end. Prepare overwrites it from the task
        /// parameter and GetData reads it, so the default of 1 only holds when GetData runs without
        /// Prepare.
        /// </summary>
        int pocetDniUpozornovat = 1;
        #endregion


        #region Constructors
        public N003_VyhodnoceniSkoleni()
        {

        }
        #endregion

        #region Properties
        public override Objects.ENotifikaceInfoKod KodInfo => Objects.ENotifikaceInfoKod.N003VyhodnoceniSkoleni;
        /// <summary>
        /// Jméno notifikace.
        /// </summary>
        public override string NazevTypu
        {
            get { return "Vyhodnocení školící akce"; }
        }
        #endregion


        #region Methods
        public override void Prepare()
        {
          
            string err = String.Empty;

            // TryParse writes 0 into the field when parsing fails, so the fallback of 1 day must
            // be reassigned explicitly. A negative number parses and leaves GetData with an empty
            // window.
            if (!int.TryParse(DataInfo?.TaskParameters?.Specifikum01, out pocetDniUpozornovat))
            {
                pocetDniUpozornovat = 1;
            }

            DataTable data = GetData();
            // Each distinct action number gets its own notification instance, so all messages for
            // one action share one record whose source info is that action number.
            foreach (string akce in data.AsEnumerable().Select(row => row.Field<string>("cislo_akce")).Distinct())
            {
                N003_VyhodnoceniSkoleni N003 = new N003_VyhodnoceniSkoleni();
                N003.ZdrojInfo = akce;

                ASAudit.Write(this, "Zpracování dat pro odeslání. Číslo akce: " + akce + ".");

                List<AlriDor.Zpravy.Adresat> adresati = new List<AlriDor.Zpravy.Adresat>();

                IEnumerable<DataRow> rows = data.AsEnumerable().Where(r => r.Field<string>("cislo_akce") == akce);
                foreach (DataRow row in rows)
                {
                    // A missing personal number becomes 0 and is then looked up like any other.
                    decimal os_cis = GetNullOrData.GetDecimal(row["os_cislo"], 0);
                    string email = Pracovnik.GetEmailDoPrace(os_cis);

                    // An unusable address is logged as an error on the action's notification and
                    // only that employee is skipped; the other recipients are still processed.
                    if (string.IsNullOrEmpty(email))
                    {
                        N003.SaveErr(string.Format("E-mail do práce pro zaměstnance s os. č. {0} není vyplněn.", os_cis), false);
                        continue;
                    }
                    // The address is passed by ref, and the value it has after this call is the
                    // one used by the duplicate check and the insert.
                    if (!Zpravy.IsEmailAdres(ref email))
                    {
                        N003.SaveErr(string.Format("E-mail do práce pro zaměstnance s os. č. {0} nemá spávný tvar: {1}.", os_cis, email ?? ""), false);
                        continue;
                    }

                    //Odeslat pouze takové zprávy, které se nikdy neodeslaly
                    string sql = "SELECT COUNT(z.id) FROM zpravy z, zpr_notif n WHERE z.notif_id = n.id AND n.zdroj_info = @akce AND z.odeslano IS NOT NULL AND z.adresa = @adresa AND z.datum_od = @datum_od";
                    // Skips the employee if a message for this action number has already been sent
                    // to the same address with the same start date. Only rows with a send time
                    // count, so unsent rows do not block a new one.
                    ParametryPrikazu pp = new ParametryPrikazu() { new VelmeZo("akce", akce, DbType.String), new VelmeZo("adresa", email, DbType.String), new VelmeZo("datum_od", N003.Datum_od, DbType.Date) };
                    if (SqlPrikaz.ExecuteScalar<int>(sql, 0, ref pp) > 0)
                    {
                        ASAudit.Write(this, string.Format("Pro zaměstnance {0} byla již zpráva dne {1} odeslána.", os_cis, N003.Datum_od?.ToString("d.M.yyyy")));
                        continue;
                    }

                    ASAudit.Write(this, "Nastavení těla e-mailu.");
                    string emailText = _GetSendMessage(row);


                    // The notification record is saved lazily, on the first recipient that passes
                    // every check. An action with no deliverable recipient therefore leaves no
                    // record, and later recipients reuse the saved Id.
                    if (N003.Id == 0)
                    {
                        N003.Save(ref err);
                        ASAudit.Write(N003, string.Format("Vytvoření notifikace. zpr_notif.id={0}.",  N003.Id));
                        if (!string.IsNullOrEmpty(err))
                        {
                            ASAudit.Write(N003, "Chyba při ukládání do tabulky 'zpr_notif'. " + err, true);
                            // A failed save ends the whole Prepare, so the remaining recipients
                            // and all later actions are not queued in this run.
                            return;
                        }
                    }
                     
                    // Priority and group come from the running instance, while subject and
                    // validity window come from the per-action notification. An insert error is
                    // only logged, and the loop moves on to the next employee.
                    int id = ASZpravy.Insert(N003.Id, Zprava.TypZpravy.Email, email, N003.Predmet, emailText, N003.Datum_od, N003.Datum_do, 
                    N003.Cas_od, N003.Cas_do, this.Priorita, this.Grupa, null, null, ref err);
                    ASAudit.Write(N003, string.Format("Zápis zprávy do databáze. zpravy.id={0}.", id));
                    if (!string.IsNullOrEmpty(err))
                        ASAudit.Write(N003, "Chyba při ukládání do tabulky 'zpravy'. " + err, true);

                }

            }
        }

        /// <summary>
        /// Gathers the ids of messages due at the current time for this notification, loads the
        /// message objects and passes each one to the sender.
        /// </summary>
        public override void Process()
        {
          
            Objects.Init();
            List<int> candidateNotifPotentiallyToSend = ASZpravy.GetZpravyId(this, DateTime.Now, true);
            ASAudit.Write(this, string.Format("Počet záznamů k odeslání: {0}.", candidateNotifPotentiallyToSend.Count));
            List<AlriDor.Zpravy.Zprava> Zpravy = AlriDor.Zpravy.Notif.GetZpravy(candidateNotifPotentiallyToSend);
            ASAudit.Write(this, string.Format("Počet zpráv k odeslání: {0}.",  Zpravy.Count));
            foreach (AlriDor.Zpravy.Zprava zprava in Zpravy)
            {
                ASAudit.Write(this, string.Format("Odeslání zprávy pro adresáta: {0}. zpravy.id={1}.", zprava.Adresa, zprava.Id));
                Maker.SendZpravy(zprava,null, null);
            }

        }

        /// <summary>
        /// Builds the body as plain text with CRLF breaks and converts it to HTML at the end. The
        /// greeting and closing depend on which customer is current, and the evaluation link is
        /// added only when the portal URL parameter is not blank.
        /// </summary>
        private string _GetSendMessage(DataRow aRow)
        {

            string url = Parametr_cti.Get("portal_url");
            string cislo_akce = aRow["cislo_akce"].ToString();

            StringBuilder sb = new StringBuilder();


            if (AlriDor.Zakaznik.IsCurrent("VELLAFEN"))
            {
                sb.Append("Dobrý den,\r\nprosíme o provedení hodnocení školící akce.\r\n\r\n");
            }
            else
            {
                sb.Append("Proveďte hodnocení školící akce.\r\n");
            }
            sb.Append("Vzdělávací akce: ").Append((string)aRow["nazev"]);
            sb.Append("\r\nOd: ").Append(GetNullOrData.GetDateTime(aRow["dat_od"])?.ToShortDateString());
            sb.Append("\r\nDo: ").Append(GetNullOrData.GetDateTime(aRow["dat_do"])?.ToShortDateString());

            if (!String.IsNullOrWhiteSpace(url))
            {
                // Ensures exactly one separator before the page path: a base of "x" and a base of
                // "x/" both give "x/Zamestnanec/SkolAkceHodn.aspx".
                if (!url.EndsWith("/"))
                {
                    url += "/";
                }

                StringBuilder linkBuilder = new StringBuilder(url).Append("Zamestnanec/SkolAkceHodn.aspx");

                sb.Append("\r\nHodnocení vzdělávací akce číslo " + cislo_akce + " proveďte v umístění: ");
                // The same address serves as the anchor target and as its visible text. The action
                // number appears only in the sentence before the link.
                sb.Append("<a href=\"").Append(linkBuilder).Append("\">");
                sb.Append(linkBuilder);
                sb.Append("</a>");
                
            }
            if (AlriDor.Zakaznik.IsCurrent("VELLAFEN"))
            {
                sb.Append("\r\n\r\nDěkujeme.");
            }
            return Objects.TransformTextEmailToHtmlEmail(sb.ToString());
        }


        /// <summary>
        /// Loads participants who still owe an evaluation into a table with fixed columns. The
        /// query keeps only participants marked A or N, actions with a start date whose type is
        /// null, T1 or VC, and certifications flagged for evaluation. It drops employees who
        /// already have a non-null evaluation for the action. Rows are then filtered in memory by
        /// the reminder window.
        /// </summary>
        public override DataTable GetData()
        {
            DataTable data = new DataTable();

            data.Columns.Add("os_cislo", typeof(Decimal));
            data.Columns.Add("nazev", typeof(String));
            data.Columns.Add("dat_od", typeof(DateTime));
            data.Columns.Add("dat_do", typeof(DateTime));
            data.Columns.Add("lektor", typeof(String));
            data.Columns.Add("osv_cislo", typeof(String));
            data.Columns.Add("osv_nazev", typeof(String));
            data.Columns.Add("celkem_dnu", typeof(Decimal));
            data.Columns.Add("suma_hodin", typeof(Decimal));
            data.Columns.Add("cislo_akce", typeof(String));
            data.Columns.Add("systyp_akce", typeof(String));
            data.Columns.Add("text_osve", typeof(String));
            data.Columns.Add("nazev_nezkraceny", typeof(String));
            data.Columns.Add("plneni", typeof(String));

            string sql = "SELECT u.os_cislo, a.nazev, a.dat_od, a.dat_do, a.lektor, a.pro_co, a.celkem_dnu, a.suma_hodin, a.cislo_akce, a.systyp_akce, s.text_osve, s.nazev_nezkraceny, u.vyhodnoc_ucast "
           + "FROM akce_zahl a INNER JOIN akce_ucast u ON a.p_cislo = u.p_cislo AND (u.vyhodnoc_ucast = 'A' OR u.vyhodnoc_ucast = 'N') "
           + "AND (a.systyp_akce IS NULL OR a.systyp_akce = 'T1' OR a.systyp_akce = 'VC') AND a.dat_od IS NOT NULL "
           + "INNER JOIN sko_cisl s ON a.pro_co = s.cislo AND s.vyzva_k_hodnoc = 1 "
           + "WHERE u.os_cislo NOT IN (SELECT os_cislo FROM sko_hodnoceni h WHERE a.p_cislo = h.p_cislo AND hodnoceni IS NOT NULL)";

            using (IDataReader dataread = SqlPrikaz.ExecuteReader(sql))
            {
                while (dataread.Read())
                {
                    try
                    {
                    DateTime? dat_od = GetNullOrData.GetDateTime(dataread, "dat_od");
                        string cislo_akce = GetNullOrData.GetString(dataread,"cislo_akce", true);

                        if (!dat_od.HasValue)
                            continue;                     

                        DataRow row = data.NewRow();

                        row["os_cislo"] = GetNullOrData.GetDecimal(dataread, "os_cislo");
                        row["nazev"] = GetNullOrData.GetString(dataread, "nazev",true);
                        row["dat_od"] = dat_od;

                        DateTime? dt = GetNullOrData.GetDateTime(dataread, "dat_do");
                        // An action without an end date is treated as ending on its start date.
                        dt = dt ?? dat_od;

                        row["dat_do"] = dt;

                        DateTime toDay = DateTime.Today;
                        DateTime start = dt.Value.Date;
                        // Keeps the row from the end date through pocetDniUpozornovat days after
                        // it, inclusive. With an end on the 10th and a window of 1, the row is
                        // kept on the 10th and 11th and dropped from the 12th.
                        if (!(start <= toDay && toDay <= start.AddDays(pocetDniUpozornovat).Date))
                            continue;

                        // The lecturer is stored as a number and resolved to a display value; when
                        // it is null the column stays DBNull.
                        int? l = GetNullOrData.GetInt32(dataread, "lektor");
                        if (l.HasValue)
                        {
                            row["lektor"] = SkoliciAkce.Lektor(l.Value);
                        }

                        string pro_co = GetNullOrData.GetString(dataread, "pro_co", true);
                        // The certification code is copied as is, and its name is looked up only
                        // when the code is non-empty.
                        row["osv_cislo"] = pro_co;
                        if (!String.IsNullOrEmpty(pro_co))
                        {
                            row["osv_nazev"] = Osvedceni.Nazev(pro_co);
                        }

                        row["celkem_dnu"] = GetNullOrData.GetDbDecimal(dataread, "celkem_dnu"); ;
                        row["suma_hodin"] = GetNullOrData.GetDbDecimal(dataread, "suma_hodin"); ;
                        row["cislo_akce"] = cislo_akce;
                        row["systyp_akce"] = GetNullOrData.GetString(dataread, "systyp_akce", true);
                        row["text_osve"] = GetNullOrData.GetString(dataread, "text_osve", true);
                        row["nazev_nezkraceny"] = GetNullOrData.GetString(dataread, "nazev_nezkraceny", true);

                        string vyhodnoc = GetNullOrData.GetString(dataread, "vyhodnoc_ucast");
                        string plneniText ="nevyhodnoceno";
                        // Maps the participation code to display text; any code not listed falls
                        // to "nevyhodnoceno".
                        switch (vyhodnoc)
                        {
                            case "A":
                                plneniText = "splnil";
                                break;
                            case "N":
                                plneniText = "nesplnil";
                                break;
                            case "O":
                                plneniText = "omluvená abs.";
                                break;
                            case "X":
                                plneniText = "neomluv. abs.";
                                break;
                            default:
                                plneniText = "nevyhodnoceno";
                                break;
                        }
                        row["plneni"] = plneniText;

                        data.Rows.Add(row);
                    }
                    catch (Exception ex)
                    {
                        // An error on one record is passed to AsServerException and that record is
                        // skipped, while reading continues with the next record.
                        new AsServerException(ex);
                    }
                }

                dataread.Close();
            }

            return data;

        }
        #endregion
    }

}
