/*
 * Loads the insr_osoba table into a keyed DataTable, runs lists of SQL commands, and keeps the
 * processing state in the e_param item insr_last_id as one pipe-separated string of four fields:
 * ID | processing time | synchronization time | last process number. Each database step is wrapped
 * in timeMonitor.Start and Stop. Stop fires LogTimeDelay, which writes a timing record through
 * InsrAudit.WriteAuditTimeDB. That record is only written while InsrAudit.logging is true and the
 * LogSource setting contains TimeDB. InitParamInsr pads the stored value to four fields, so it
 * should run before index-based updates.
 */
using System;
using System.Data;
using AlriDor;
using AlriDor.Data;
using AlriDor.Funkce;
using System.Globalization;
using System.Collections.Generic;

namespace ServiceUtils.ServiceSource.Insolvence
{
    /// <summary>
    /// Obsahuje funkce pro praci s databazi.
    /// </summary>
    public class InsrDB
    {
        /// <summary>
        /// Casovac operaci 
        /// </summary>
        private TimeMonitor timeMonitor;
        /// <summary>
        /// Urcuje, zda se bude logovat operace nad DB.
        /// </summary>
        private bool log { get; set; }

        /// <summary>
        /// Urcuje, zda se bude logovat cas. narocnost
        /// </summary>
        private bool logProcessingTime { get; set; }

        /// <summary>
        /// Posledni zpracovane ID
        /// </summary>
        private long IDAkce { get; set; }

        /// <summary>
        /// Konstruktor
        /// </summary>
        public InsrDB()
        {
            log = false;
            logProcessingTime = false;
            // One monitor is reused for every operation, so Start and Stop must stay paired;
            // nested Starts would overwrite the Message that the Stop handler logs.
            timeMonitor = new TimeMonitor();
            IDAkce = -1;
            // Every Stop call now writes an audit record, and its text is the message given to the
            // matching Start.
            timeMonitor.OnStop += new StopHandler(LogTimeDelay);
        }

        /// <summary>
        /// Nacte z Databaze data o insolvencnich rizenich ve forme DataTable.
        /// Takto nactene udaje umozni efektivnejsi zpracovani zmen.
        /// </summary>
        public DataTable GetData_InsrOsoba()
        {
            // This message becomes the Text of the timing record written when Stop is called
            // below.
            timeMonitor.Start("Čtení údajů z databáze");
            // definovani sloupcu DataTable
            DataTable result = new DataTable("insr_osoba");
            result.Columns.Add("rc", typeof(string));
            result.Columns.Add("spis_znacka", typeof(string));
            result.Columns.Add("druh_osoby", typeof(string));
            result.Columns.Add("datum_zmeny", typeof(DateTime));
            result.Columns.Add("id_osoby", typeof(string));
            result.Columns.Add("operace", typeof(string));

            // Rows are keyed by the pair (spis_znacka, id_osoba). If two database rows share that
            // pair, Rows.Add throws. A null in either key column is also rejected by the
            // DataTable.
            result.PrimaryKey = new DataColumn[] { result.Columns["spis_znacka"],
                                                   result.Columns["id_osoby"] };

            string CommandText = "SELECT rc, spis_znacka, druh_osoby, datum_zmeny, id_osoby FROM insr_osoba";

            string rc;
            string spisZnacka;
            string druhOsoby;
            DateTime? datumZmeny;
            string idOsoby;
            // cteni DB
            using (IDataReader reader = SqlPrikaz.ExecuteReader(CommandText))
            {
                while (reader.Read())
                {
                    rc = GetNullOrData.GetString(reader, "rc");
                    spisZnacka = GetNullOrData.GetString(reader, "spis_znacka");
                    druhOsoby = GetNullOrData.GetString(reader, "druh_osoby");
                    datumZmeny = GetNullOrData.GetDateTime(reader, "datum_zmeny");
                    idOsoby = GetNullOrData.GetString(reader, "id_osoby");

                    DataRow row = result.NewRow();
                    // Values are trimmed so they compare equal to the trimmed search values that
                    // InsrDataTable uses; null values are passed through without trimming.
                    row["rc"] = rc == null ? rc : rc.Trim();
                    row["spis_znacka"] = spisZnacka == null ? spisZnacka : spisZnacka.Trim();
                    row["druh_osoby"] = druhOsoby == null ? druhOsoby : druhOsoby.Trim();
                    row["datum_zmeny"] = datumZmeny;
                    row["id_osoby"] = idOsoby.Trim();
                    // An empty operace means "unchanged". InsrDataTable later marks rows I, U or
                    // D, and only marked rows produce SQL.
                    row["operace"] = "";

                    result.Rows.Add(row);
                }
                if (reader != null)
                {
                    if (!reader.IsClosed)
                        reader.Close();
                    reader.Dispose();
                }
            }

            timeMonitor.Stop();

            return result;
        }

        /// <summary>
        /// Aktualizuje posledni zpracovane ID.
        /// </summary>
        /// <param name="aID"></param>
        /// <param name="aDatum"></param>
        public void UpdateLastID(long aID, DateTime? aDatum)
        {
            string hodnota;
            // Zjisteni zda je datum vyplneno, pokud ne, pokusi se ziskat posledni datum
            if (!aDatum.HasValue)
            {
                // Without a date, the stored date is reused. For example, aID 57 with a stored
                // second field gives "57|<that date>"; with no stored date it gives just "57".
                // Either way the whole value is replaced, so the third and fourth fields are
                // dropped.
                hodnota = aID.ToString();
                DateTime? lastDatum = GetLastDateTime();
                if (lastDatum.HasValue)
                {
                    hodnota = hodnota + "|" + lastDatum.Value.ToString("d.M.yyyy HH:mm:ss");
                }
            }
            else
            {
                hodnota = aID.ToString() + "|" + aDatum.Value.ToString("d.M.yyyy HH:mm:ss");
            }

            string CommandText = "UPDATE e_param SET hodnota = '" + hodnota + "' WHERE polozka = 'insr_last_id'";
            timeMonitor.Start(CommandText);
            SqlPrikaz.ExecuteNonQuery(CommandText);
            timeMonitor.Stop();
        }

        /// <summary>
        /// Ulozi do nastaveni udaje o zpracovani.
        /// </summary>
        /// <param name="aID"></param>
        /// <param name="aCasZpracovani"></param>
        /// <param name="aCasSynchronizace"></param>
        /// <param name="aLastProcessNumber"></param>
        public void UpdateParamsInsr(long aID, DateTime aCasZpracovani, DateTime? aCasSynchronizace, string aLastProcessNumber)
        {
            string hodnota;
            string sCasSynchronizace = "";
            // id|cas zpracovani|cas synchronizace|last process number
            hodnota = aID.ToString() + "|" + aCasZpracovani.ToString("d.M.yyyy HH:mm:ss");
            if (aCasSynchronizace.HasValue)
                sCasSynchronizace = aCasSynchronizace.Value.ToString("d.M.yyyy HH:mm:ss");
            hodnota = hodnota + "|" + sCasSynchronizace;
            hodnota = hodnota + "|" + aLastProcessNumber;

            // Doubling single quotes keeps the concatenated string a valid SQL literal.
            string CommandText = "UPDATE e_param SET hodnota = '" + hodnota.Replace("'", "''") + "' WHERE polozka = 'insr_last_id'";

            timeMonitor.Start(CommandText);
            SqlPrikaz.ExecuteNonQuery(CommandText);
            timeMonitor.Stop();
        }

        /// <summary>
        /// Zapise hodnotu do nastaveni. Hodnoty se rozdeli znakem |
        /// </summary>
        /// <param name="aIndex"></param>
        /// <param name="aValue"></param>
        public void UpdateParamsInsr(short aIndex, Object aValue)
         {
            // Reads the current stored value and changes only the field at aIndex, leaving the
            // other fields as they are.
            string hodnota = Parametr_cti.Get("insr_last_id");
            string[] arrHodnota = hodnota.Split(new char[] { '|' });
            string aHodnota = "";
            if (aValue != null)
            {
                // A DateTime is formatted with the same pattern that GetLastDateTime parses. A
                // null aValue clears the field to an empty string.
                if (aValue.GetType() == typeof(DateTime))
                    aHodnota = ((DateTime)aValue).ToString("d.M.yyyy HH:mm:ss");
                else
                    aHodnota = aValue.ToString();
            }
            // An index past the existing fields is silently ignored, which is why InitParamInsr
            // pads the value to four fields first.
            if (aIndex < arrHodnota.Length)
                arrHodnota[aIndex] = aHodnota;

            hodnota = string.Join("|", arrHodnota);

            string CommandText = "UPDATE e_param SET hodnota = '" + hodnota.Replace("'", "''") + "' WHERE polozka = 'insr_last_id'";

            timeMonitor.Start(CommandText);
            SqlPrikaz.ExecuteNonQuery(CommandText);
            timeMonitor.Stop();
        }

        /// <summary>
        /// Kontrola zda nastaveni obsahuje vsechny udaje, pokud ne, doplni chybejici znaky |
        /// </summary>
        public void InitParamInsr()
        {
            // definice poctu udaju oddelenych |
            short pocetUdaju = 4; 
            string hodnota = Parametr_cti.Get("insr_last_id");
            string[] arrHodnota = hodnota.Split(new char[] { '|' });
            // doplneni znaku |
            if (arrHodnota.Length < pocetUdaju)
            {
                // Example: "57|t" splits into 2 fields, so two pipes are appended, giving
                // "57|t||". An empty value splits into 1 field and becomes "|||".
                hodnota = hodnota + new string('|', pocetUdaju - arrHodnota.Length);
                string CommandText = "UPDATE e_param SET hodnota = '" + hodnota.Replace("'", "''") + "' WHERE polozka = 'insr_last_id'";
                timeMonitor.Start(CommandText);
                SqlPrikaz.ExecuteNonQuery(CommandText);
                timeMonitor.Stop();
            }
        }

        /// <summary>
        /// Vraci ID posledniho zpracovaneho zaznamu
        /// </summary>
        public long GetLastID()
        {
            long result = -1;
            string id = Parametr_cti.Get("insr_last_id");

            // Returns -1 only when the whole value is null or empty. Otherwise the first field
            // must be numeric; an empty first field such as in "|||" makes Convert.ToInt64 throw
            // FormatException.
            if (!string.IsNullOrEmpty(id))
            {
                id = id.Split(new char[] { '|' })[0];
                result = Convert.ToInt64(id);
            }

            return result;
        }

        public DateTime? GetLastDateTime()
        {
            DateTime? result = null;
            string date = Parametr_cti.Get("insr_last_id");

            if (!string.IsNullOrEmpty(date))
            {
                string[] ar = date.Split(new char[] { '|' });
                // A value without a second field gives null. A present second field must match
                // "d.M.yyyy HH:mm:ss" exactly, so an empty field left by padding makes ParseExact
                // throw.
                if (ar.Length > 1)
                {
                    string datum = ar[1];
                    result = DateTime.ParseExact(datum, "d.M.yyyy HH:mm:ss", CultureInfo.InvariantCulture);
                }
            }

            return result;
        }

        /// <summary>
        /// Vraci pozadovanou polozku.
        /// </summary>
        /// <param name="aIndex"></param>
        public string GetParamInsr(short aIndex)
        {
            string result = "";
            string id = Parametr_cti.Get("insr_last_id");

            if (!string.IsNullOrEmpty(id))
            {
                string[] arr = id.Split(new char[] { '|' });
                // A missing field and an empty field both give "", so callers cannot tell them
                // apart.
                if (arr.Length > aIndex)
                {
                    result = arr[aIndex];
                }
            }

            return result;
        }

        /// <summary>
        /// Zapise do XML LOGu casovou narocnost provedene operace.
        /// </summary>
        public void LogTimeDelay()
        {
            // The audit is created without an ID, so the timing records carry no ID attribute.
            InsrAudit audit = new InsrAudit();
            audit.WriteAuditTimeDB(timeMonitor, timeMonitor.Message);
        }

        /// <summary>
        /// Provede Commandy v databazi
        /// </summary>
        /// <param name="aCommands">List&lt;string&gt; obsahujici SQL Commandy pro provedeni v DB</param>
        public void ExecuteCommands(List<string> aCommands)
        {
            int count = aCommands.Count;
            timeMonitor.Start("Ukládání údajů do databáze (počet záznamů: " + count.ToString() + ")");
            // Each command runs in its own connection and transaction. A failure rolls back only
            // that command and rethrows; earlier commands stay committed, and Stop is not reached,
            // so no timing record is written.
            for (int i = 0; i < count; i++)
            {
                using (SqlPrikaz.CreateConnectionWithTrans())
                {
                    try
                    {
                        SqlPrikaz.ExecuteNonQuery(aCommands[i]);
                        SqlPrikaz.Commit();
                    }
                    catch
                    {
                        SqlPrikaz.Rollback();
                        throw;
                    }

                }
            }
            timeMonitor.Stop();
        }

    }
}
