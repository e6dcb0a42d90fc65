/*
 * Builds one e-mail listing upcoming birthdays of employees with an active employment relationship
 * and queues it for each valid address in the task parameters. GetData reads employees who have a
 * birth number and computes their birthday in the current year and their age on it. Prepare
 * narrows the rows with the shared reference-date filter and renders them as an HTML table through
 * _ConvertDataTableToHTML. A single zpr_notif record is saved per run, and one message is inserted
 * per valid address.
 */
namespace ASServer.Tasks
{
    using System;
    using System.Data;
    using System.Text;
    using AlriDor.Data;
    using Objects = ASServer.Objects;
    using AlriDor.Funkce;
    using AlriDor.Zpravy;

    /// <summary>
    /// Notifikace narozenin a výročí zaměstnanců
    /// </summary>
    internal class N105_NarozeninyZamestnancu : Notification
    {
        /// <summary>
        /// Číslo notifikace dle číselníku
        /// </summary>
        public override Objects.ENotifikaceInfoKod KodInfo => Objects.ENotifikaceInfoKod.N105NarozeninyZamestnancu;
        /// <summary>
        /// Název notifikace
        /// </summary>
        public override string NazevTypu => "Narozeniny zaměstnanců";

        public override void Prepare()
        {
            string err = string.Empty;
            // One notification object serves the whole run: it carries the info and error records
            // and is the parent of every message.
            N105_NarozeninyZamestnancu notifikace = new N105_NarozeninyZamestnancu();
            DataTable dt = GetData();
            //z důvodu možného neúmyslného velkého posílání zpráv musíme filtrovat výstupy dle notifikace
            string druhDokumentu = DataInfo.TaskParameters.Specifikum01;
            string predmet = DataInfo.TaskParameters.Specifikum02;
            int iDatum = dt.Columns.IndexOf("narozeniny");
            // The filter works on the narozeniny column, so it compares against this year's
            // birthday, not the birth date; Specifikum01 and Specifikum02 are passed in with today
            // as the reference.
            dt = N099_Sablona.FilteringByReferenceDate(dt, iDatum, druhDokumentu, predmet, DateTime.Today);
            ASAudit.Write(this, string.Format($"Počet záznamů po filtraci dat dle parametrů: {dt.Rows.Count}."));

            if (dt.Rows.Count == 0)
            {
                notifikace.SaveInfo("Nebyly nalezeny žádné data k odeslání.");
                return;
            }

            // Specifikum03 holds recipient addresses separated by commas, with empty entries
            // dropped. If none are left, the error is recorded but the run goes on, saving the
            // notification and queuing nothing.
            string[] emails = (DataInfo.TaskParameters.Specifikum03 ?? string.Empty).Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
            if (emails.Length == 0)
                notifikace.SaveErr("Není zadán parametr 'E-maily příjemců'.");

            ASAudit.Write(this, "Příprava pro odeslání notifikací na e-mail zadaný v parametrech úlohy.");

            // The body is built once, and the same text goes to every recipient.
            StringBuilder sb = new StringBuilder();
            sb.Append("<h2>Nadcházející narozeniny zaměstnanců</h2>");
            sb.Append(_ConvertDataTableToHTML(dt));
            sb.Append('\n').Append('\n');
            sb.Append("Automaticky vygenerováno. Prosím neodpovídejte na tento e-mail!");

            notifikace.Save(ref err);
            ASAudit.Write(notifikace, $"Vytvoření notifikace. zpr_notif.id={notifikace.Id}.");

            if (!string.IsNullOrEmpty(err))
            {
                ASAudit.Write(notifikace, $"Chyba při ukládání do tabulky 'zpr_notif'. {err}", true);
                return;
            }

            foreach (string email in emails)
            {
                // A foreach variable cannot be passed by ref, so the address is copied for
                // IsEmailAdres; the message itself is addressed with the original entry.
                string tmp = email;

                if (!Zpravy.IsEmailAdres(ref tmp))
                {
                    notifikace.SaveErr($"E-mail '{email}' zadaný v parametrech úlohy nemá spávný tvar.");
                    continue;
                }

                string body = sb.ToString();
                ASAudit.Write(notifikace, $"Vytvoření těla zprávy. zpr_notif.id={notifikace.Id}.");
                int zpravyId = ASZpravy.Insert(notifikace.Id, Zprava.TypZpravy.EMail, email, notifikace.Predmet, body,
                                                notifikace.Datum_od, notifikace.Datum_do, Cas_od, Cas_do, Priorita, Grupa, "UTF8", null, (short)10, ref err);
                ASAudit.Write(notifikace, $"Zápis zprávy do databáze. zpravy.id={zpravyId}.");
                
                // A failed insert is only logged, and the loop continues with the next address.
                if (!string.IsNullOrEmpty(err))
                {
                    ASAudit.Write(notifikace, $"Chyba při ukládání do tabulky 'zpravy'. {err}", true);
                }
            }
        }

        /// <summary>
        /// Získání dat
        /// </summary>
        /// <returns></returns>
        public DataTable GetData()
        {
            DateTime dnes = System.DateTime.Today;
            DataTable dt = new DataTable();
            dt.Columns.Add("os_cislo", typeof(decimal));
            dt.Columns.Add("jmeno", typeof(string));
            dt.Columns.Add("prijmeni", typeof(string));
            dt.Columns.Add("narozeniny", typeof(DateTime));
            dt.Columns.Add("vek", typeof(int));
            dt.Columns.Add("str_cislo", typeof(string));
            dt.Columns.Add("str_nazev", typeof(string));

            // Employees qualify through an employment relationship of druh_pom 1 that ends from
            // now on or has no end. DISTINCT collapses identical rows, but an employee with
            // relationships in different centres appears once per centre. The LEFT JOIN keeps
            // centres without a name record.
            string tmpSQL = "SELECT DISTINCT z.os_cislo, z.jmeno, z.prijmeni, z.rodne_cislo, ppv.prac_str, s.nazev FROM pracovnici z"
                          + " INNER JOIN prac_pom ppv ON z.os_cislo = ppv.os_cislo AND ppv.druh_pom = 1 AND(ppv.datum_ukonc >= GETDATE() OR ppv.datum_ukonc IS NULL)"
                          + " LEFT OUTER JOIN stred s ON s.str = ppv.prac_str";

            using (IDataReader reader = SqlPrikaz.ExecuteReader(tmpSQL))
            {
                while (reader.Read())
                {
                    string rc = GetNullOrData.GetString(reader, "rodne_cislo", string.Empty);
                    // The birth date comes from the birth number, so employees without one are
                    // left out.
                    if (string.IsNullOrWhiteSpace(rc))
                        continue; //neevidované rodné číslo

                    DateTime? datumNarozeni = F_RodneCislo.DatumNarozeni(rc);
                    // The birthday is moved into the current year. Someone born on 15 March 44
                    // years ago gets rokPri 44 and narozPri on 15 March of this year, and the age
                    // is computed for that day.
                    int rokPri = dnes.Year - datumNarozeni.Value.Year;
                    
                    // A birth year after the current one gives a negative difference, and that row
                    // is skipped.
                    if (rokPri < 0)
                        continue;

                    DateTime narozPri = ((DateTime)datumNarozeni).AddYears(rokPri);
                    int? vekPri = F_RodneCislo.Vek(rc, narozPri);

                    DataRow dr = dt.NewRow();
                    dr["os_cislo"] = GetNullOrData.GetDecimal(reader, "os_cislo", 0);
                    dr["jmeno"] = GetNullOrData.GetString(reader, "jmeno", string.Empty);
                    dr["prijmeni"] = GetNullOrData.GetString(reader, "prijmeni", string.Empty);
                    dr["narozeniny"] = narozPri;
                    dr["vek"] = vekPri;
                    dr["str_cislo"] = GetNullOrData.GetString(reader, "prac_str", string.Empty);
                    dr["str_nazev"] = GetNullOrData.GetString(reader, "nazev", string.Empty);
                    dt.Rows.Add(dr);
                }
            }

            return dt;
        }

        /// <summary>
        /// Převod tabulky do HTML. Datum je třeba převést na formát CZ datumu (string)
        /// </summary>
        /// <param name="aDataTable"></param>
        /// <returns></returns>
        private string _ConvertDataTableToHTML(DataTable aDataTable)
        {
            // Headers are the DataTable column names as they stand, and every column, os_cislo
            // included, is rendered.
            if(aDataTable.Rows.Count == 0)
            {
                return "";
            }
            StringBuilder sb = new StringBuilder();

            //html tabulky
            sb.Append("<table border='1px' cellpadding='5' cellspacing='0' ");
            sb.Append("style='border: solid 1px Silver; font-size: 14px;'>");

            //header
            sb.Append("<tr align='left' valign='top'>");
            foreach (DataColumn c in aDataTable.Columns)
            {
                sb.Append("<td align='left' valign='top'><b>");
                sb.Append(c.ColumnName);
                sb.Append("</b></td>");
            }
            sb.Append("</tr>");

            //data
            foreach (DataRow r in aDataTable.Rows)
            {
                sb.Append("<tr align='left' valign='top'>");
                foreach (DataColumn c in aDataTable.Columns)
                {
                    sb.Append("<td align='left' valign='top'>");
                    string tmp = r[c.ColumnName].ToString();

                    //konkretne data format CZ
                    if (c.DataType == typeof(DateTime))
                    {
                        tmp = ((DateTime)r[c.ColumnName]).ToString("dd.MM.yyyy");
                    }
                    
                    sb.Append(tmp);
                    sb.Append("</td>");
                }
                sb.Append("</tr>");
            }

            sb.Append("</table>");
            return sb.ToString();
        }
    }
}
