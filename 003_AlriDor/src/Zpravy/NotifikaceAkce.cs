/*
 * Deletes notifications (zpr_notif) and their messages (zpravy) in batches, according to the
 * deletion mask stored for each type in cis_notifikaci.cil_mazani. DeleteNotifData builds a
 * platform-specific, row-limited SELECT that left-joins notifications to messages and counts the
 * matching rows for progress. It then reads one batch at a time inside a transaction and decides
 * for each row, from the CilMazani flags, whether to call _DeleteZpravy, _DeleteZprNotif or both.
 * Each batch resumes after the last message id read, and the loop ends when a batch returns no
 * rows.
 */
using Itenso.TimePeriod;
using AlriDor.Data;
using AlriDor.InfoBlob;
using System;
using System.Data;
using System.Text;
using System.Threading;
using System.Web;
using System.Web.Security;

namespace AlriDor.Zpravy
{
    public class NotifikaceAkce
    {
        private bool _logToDbArch;

        public NotifikaceAkce()
        {
            this.AbortDeletion = false;
        }
        public bool AbortDeletion { get; set; }
        /// <summary>
        /// aCode picks one notification type: null means all types and 100 means messages that
        /// belong to no notification. aDeleteScope must be All or ErrorsOnly, and aDeleteBatch caps
        /// the rows read per batch and per transaction. Cancellation is checked when the type
        /// changes and on every row of type 100; it rolls back the current batch and rethrows.
        /// </summary>
        public void DeleteNotifData(int? aCode, DateTime? aToDate, string aDeleteScope, CancellationToken aToken, IProgress<int> aProgress, int aDeleteBatch = 5000)
        {
            string selectStr = "SELECT";
            string endStr = string.Empty;
            Int16 cil = (short)CilMazani.Zpravy;

            // Row limiting differs by provider: TOP for SQL Server, FIRST for Informix, a trailing
            // LIMIT for PostgreSQL over ODBC and FETCH FIRST for Oracle. With a batch of 5000 on
            // SQL Server the query starts "SELECT TOP(5000)". Other platforms get a plain SELECT
            // with no limit.
            switch (Globals.DbPlatformaString.ToUpper())
            {
                case "SQLCLIENT":
                    selectStr = string.Format("SELECT TOP({0})", aDeleteBatch);
                    break;

                case "INFORMIX":
                    selectStr = string.Format("SELECT FIRST {0}", aDeleteBatch);
                    break;

                case "ODBC":
                    switch (DbPlatforma.GetPlatformaODBC())
                    {
                        case ODBC_PLATFORMA.POSTGRESQL:
                            endStr = string.Format("LIMIT {0}", aDeleteBatch);
                            break;

                        case ODBC_PLATFORMA.INFORMIX:
                            selectStr = string.Format("SELECT FIRST {0}", aDeleteBatch);
                            break;
                    }
                    break;

                case "ORACLECLIENT":
                    endStr = string.Format(" FETCH FIRST {0} ROWS ONLY", aDeleteBatch);
                    break;
            }

            string where = "WHERE 1 = 1";

            // Any value other than All or ErrorsOnly throws before the database is touched.
            if (aDeleteScope == "ErrorsOnly")
            {
                where += " AND z.chyba IS NOT NULL";
            }
            else if (aDeleteScope != "All")
            {
                throw new ArgumentException("Neplatná hodnota parametru aDeleteScope: " + aDeleteScope + ". Povolené hodnoty jsou: All, ErrorsOnly.");
            }

            if (aCode != null && aCode != 100)
            {
                where += " AND n.typ = @kod";
            }

            // For ordinary types a row qualifies if its message or its notification starts before
            // aToDate, or if z.datum_od is null, which includes a notification with no message at
            // all.
            if (aToDate != null)
            {
                if (aCode == 100)
                {
                    where += " AND z.datum_od < @to_date";
                }
                else
                {
                    where += " AND (z.datum_od < @to_date OR n.datum_od < @to_date OR z.datum_od IS NULL)";
                }
            }

            // z.id > @id_zpravy is the paging key. Notifications with no message match through
            // z.id IS NULL.
            string fromAndWhere = "FROM zpr_notif n LEFT OUTER JOIN zpravy z ON n.id = z.notif_id " + where + " AND (z.id > @id_zpravy OR z.id IS NULL)";
            string selectCommand = selectStr + " n.typ, n.id AS id_notif, z.id AS id_zpravy, n.datum_od AS n_datum_od, z.datum_od AS z_datum_od, n.zdroj_info, z.chyba, z.odeslano " + fromAndWhere + " ORDER BY n.typ, z.id, z.datum_od " + endStr;

            // Code 100 reads messages with no notif_id straight from zpravy and reports them as
            // typ 100 with empty notification columns.
            if (aCode == 100)
            {
                fromAndWhere = "FROM zpravy z " + where + " AND z.notif_id IS NULL AND z.id > @id_zpravy AND z.datum_od < @to_date";
                selectCommand = selectStr + " 100 AS typ, NULL AS id_notif, z.id AS id_zpravy, NULL AS n_datum_od, z.datum_od AS z_datum_od, NULL AS zdroj_info, z.chyba, z.odeslano " + fromAndWhere + " ORDER BY z.id, z.datum_od " + endStr;
            }

            // The total is counted once with @id_zpravy = 0 and serves only the percentage; for
            // example, 250 rows read out of 1000 reports 25.
            int count = SqlPrikaz.ExecuteScalarInt32("SELECT COUNT(*) " + fromAndWhere, new ParametryPrikazu { new VelmeZo("kod", aCode, DbType.Int32), new VelmeZo("to_date", aToDate, DbType.Date), new VelmeZo("id_zpravy", (object)0, DbType.Int32) }, 0);
            bool readMore = true;
            int minIdZpravy = 0;
            int iter = 0;

            // Each pass opens its own connection and transaction, so a failure rolls back only the
            // current batch while earlier batches stay committed.
            while (readMore)
            {
                ParametryPrikazu parameters = new ParametryPrikazu { new VelmeZo("kod", aCode, DbType.Int32), new VelmeZo("to_date", aToDate, DbType.Date), new VelmeZo("id_zpravy", minIdZpravy, DbType.Int32) };
                readMore = false;
                int lastTyp = 0;
                int idZpravyLastSuccRun = 0;

                using (SqlPrikaz.CreateConnectionWithTrans())
                {
                    try
                    {
                        using (IDataReader dr = SqlPrikaz.ExecuteReader(selectCommand, parameters))
                        {
                            while (dr.Read())
                            {
                                if (aProgress != null)
                                {
                                    iter++;
                                    int percentageCompleted = (iter * 100) / count;
                                    aProgress.Report(percentageCompleted);
                                }

                                readMore = true;
                                int typ = GetNullOrData.GetInt32(dr, "typ", 0);
                                int id = GetNullOrData.GetInt32(dr, "id_notif", 0);
                                // The last message id read becomes the starting point of the next
                                // batch.
                                minIdZpravy = GetNullOrData.GetInt32(dr, "id_zpravy", 0);
                                string zdroj_info = GetNullOrData.GetString(dr, "zdroj_info", true);
                                string chyba = GetNullOrData.GetString(dr, "chyba", true);
                                DateTime? datum_odeslano = GetNullOrData.GetDateTime(dr, "odeslano");

                                if (typ == 100)
                                {
                                    aToken.ThrowIfCancellationRequested();
                                }

                                // The mask is loaded when the type changes. lastTyp is reset at
                                // the start of every batch, so the first row of each batch reloads
                                // it.
                                if (typ != lastTyp)
                                {
                                    aToken.ThrowIfCancellationRequested();
                                    idZpravyLastSuccRun = 0;
                                    cil = SqlPrikaz.ExecuteScalarInt16(string.Format("SELECT cil_mazani FROM cis_notifikaci WHERE kod = {0}", typ), 0);

                                    if (IsCilMazani(cil, CilMazani.ZpravyWithoutLastSuccessful))
                                    {
                                        // The newest message of this type with stav 0, no error
                                        // and a sending time is the last successful one and is
                                        // kept. The value is 0 when there is none.
                                        idZpravyLastSuccRun = SqlPrikaz.ExecuteScalarInt32("SELECT z.id FROM zpr_notif n, zpravy z" +
                                            string.Format(" WHERE n.typ = {0}", typ) +
                                            " AND n.id = z.notif_id AND z.stav = 0 AND z.chyba IS NULL AND z.odeslano IS NOT NULL ORDER BY z.id DESC", 0);
                                    }
                                }

                                lastTyp = typ;

                                if (IsCilMazani(cil, CilMazani.Nic))
                                {
                                    continue; // nemazat nic!
                                }

                                // With ZpravyWithoutSuccessful only unsent messages are deleted. A
                                // sent one is skipped along with the notification checks for that
                                // row.
                                if (IsCilMazani(cil, CilMazani.ZpravyWithoutSuccessful))
                                {
                                    if (datum_odeslano != null)
                                    {
                                        continue;
                                    }

                                    _DeleteZpravy(minIdZpravy);
                                }

                                // ZpravyWithoutLastSuccessful is tested before Zpravy. The kept
                                // message also skips the notification checks below.
                                if (IsCilMazani(cil, CilMazani.ZpravyWithoutLastSuccessful))
                                {
                                    if (minIdZpravy == idZpravyLastSuccRun)
                                    {
                                        continue;
                                    }

                                    _DeleteZpravy(minIdZpravy);
                                }
                                else if (IsCilMazani(cil, CilMazani.Zpravy))
                                {
                                    _DeleteZpravy(minIdZpravy);
                                }

                                // The notification goes only when zdroj_info is empty or the
                                // message has an error. Because this flag is tested first, it wins
                                // over ZprNotif when both are set.
                                if (IsCilMazani(cil, CilMazani.ZprNotifWithoutZdrojInfo))
                                {
                                    if (string.IsNullOrEmpty(zdroj_info) || !string.IsNullOrEmpty(chyba))
                                    {
                                        _DeleteZprNotif(id);
                                    }
                                    
                                    continue;
                                }
                                else if (IsCilMazani(cil, CilMazani.ZprNotif))
                                {
                                    _DeleteZprNotif(id);
                                    continue;
                                }
                            }

                            // One commit per batch; any exception in the batch rolls back all of
                            // its deletes.
                            SqlPrikaz.Commit();
                        }
                    }
                    catch
                    {
                        SqlPrikaz.Rollback();
                        throw;
                    }
                }
            }
        }
        /// <summary>
        /// Deletes the body blob of the notification. It removes the address rows and then the
        /// notification only when no message still references it.
        /// </summary>
        private void _DeleteZprNotif(int aNotifId)
        {
            string selectCommand = "SELECT typ, telo FROM zpr_notif WHERE id = @id";
            ParametryPrikazu parameters = new ParametryPrikazu { new VelmeZo("id", aNotifId, DbType.Int32) };

            using (IDataReader dr = SqlPrikaz.ExecuteReader(selectCommand, parameters))
            {
                if (dr.Read())
                {
                    int? idBlob = GetNullOrData.GetInt32(dr, "telo");
                    int typ = GetNullOrData.GetInt16(dr, "typ", 0);

                    if (idBlob != null)
                    {
                        InfoBlob.InfoBlob.Delete(45, (int)idBlob);
                    }

                    // Messages deleted earlier in the same transaction are no longer counted, so
                    // the notification can go once its last message is gone.
                    int count = SqlPrikaz.ExecuteScalarInt32(string.Format("SELECT COUNT(id) FROM zpravy WHERE notif_id = {0}", aNotifId), 0);

                    if (count == 0)
                    {
                        SqlPrikaz.ExecuteNonQuery(string.Format("DELETE FROM zpr_notif_adr WHERE not_id = {0}", aNotifId), _logToDbArch);
                        SqlPrikaz.ExecuteNonQuery(string.Format("DELETE FROM zpr_notif WHERE id = {0}", aNotifId), _logToDbArch);
                    }
                }
            }
        }
        /// <summary>
        /// Removes the attachment blobs first, then the attachment rows, then the message itself,
        /// so no attachment row is left pointing to a deleted message.
        /// </summary>
        private void _DeleteZpravy(int aIdZpravy)
        {
            string selectCommand = "SELECT id_blob FROM zpr_prilohy WHERE id_zpravy = @id_zpravy";
            ParametryPrikazu parameters = new ParametryPrikazu { new VelmeZo("id_zpravy", aIdZpravy, DbType.Int32) };

            using (IDataReader dr = SqlPrikaz.ExecuteReader(selectCommand, parameters))
            {
                while (dr.Read())
                {
                    int? idBlob = GetNullOrData.GetInt32(dr, "id_blob");

                    if (idBlob != null)
                    {
                        InfoBlob.InfoBlob.Delete(45, (int)idBlob);
                    }
                }
            }

            SqlPrikaz.ExecuteNonQuery("DELETE FROM zpr_prilohy WHERE id_zpravy = @id_zpravy", _logToDbArch, parameters);
            SqlPrikaz.ExecuteNonQuery("DELETE FROM zpravy WHERE id = @id_zpravy", _logToDbArch, parameters);
        }

        /// <summary>
        /// For Nic only a stored 0 matches; for any other flag all of its bits must be set. For
        /// example, a stored 33 matches Zpravy (1) and ZprNotif (32) but not
        /// ZpravyWithoutSuccessful (4).
        /// </summary>
        protected bool IsCilMazani(short aCilMazaniData, CilMazani aCilMazani)
        {
            if (aCilMazani == 0)
            {
                if (aCilMazaniData == 0)
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }

            return ((aCilMazaniData & (short)aCilMazani) == (short)aCilMazani);
        }

        /// <summary>
        /// Bit flags combined in cis_notifikaci.cil_mazani. Vse is Zpravy plus ZprNotif (1 + 32).
        /// </summary>
        public enum CilMazani
        {
            Nic = 0,
            Zpravy = 1,
            ZpravyWithoutLastSuccessful = 2,
            ZpravyWithoutSuccessful = 4,
            ZprNotif = 32,
            ZprNotifWithoutZdrojInfo = 64,
            Vse = 33
        }
    }
}
