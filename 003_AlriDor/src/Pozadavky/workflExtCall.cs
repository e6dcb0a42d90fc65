/*
 * Stores, mails and consumes one-click workflow actions kept in the workfl_ext_call table, where
 * each row ties a workflow process to an addressee, a target state and a button text under a fresh
 * GUID hash. Saving assigns the hashes, can send each addressee one mail with a button per state
 * linking to ExtCallURL plus the hash, sets older open rows of the same request to 'z', and then
 * inserts the new rows as 'i'. When a link is used, StavAktualizace validates the hash, marks that
 * row 'p' and its sibling rows 'z', and runs the workflow step as the addressee. Static helpers
 * count or list an addressee's open rows and invalidate a single row that the addressee owns.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace AlriDor.Pozadavky
{
    public class workflChooseCase
    {
        public workflChooseCase() { }
    }

    /// <summary>
    /// Each instance mirrors one workfl_ext_call row. Save(), however, works on the object itself,
    /// while Save(List), CreateMail and CreateTable work on the items passed in, so the receiving
    /// object only carries the methods.
    /// </summary>
    public class WorkflExtCall
    {
        /// <summary>
        /// Hash kód požadavku
        /// </summary>
        public string HashCode { get; set; }

        /// <summary>
        /// ID procesu požadavku
        /// </summary>
        public int ProcId { get; set; }

        private string _stav;
        /// <summary>
        /// Stav požadavku ve WorkflStavy
        /// </summary>
        public string Stav
        {
            get { return _stav; }
            set
            {
                // The 20-character limit is checked before storing. Null is not accepted because
                // Length is read before any assignment.
                if (value.Length > 20)
                    throw new System.ArgumentException("Stav nesmí být delší než 20 znaků.");
                _stav = value;
            }
        }

        private string _stavText;
        /// <summary>
        /// Hodnota mailu, která je zobrazena na tlačítku (tlačítka)
        /// </summary>
        public string StavText
        {
            get { return _stavText; }
            set
            {
                // The 50-character limit is checked before storing. As with Stav, a null value
                // fails at the Length access.
                if (value.Length > 50)
                    throw new System.ArgumentException("StavText nesmí být delší než 50 znaků.");
                _stavText = value;
            }
        }

        /// <summary>
        /// Personal number of the addressee. Queries join it to pracovnici.os_cislo, and
        /// StavAktualizace makes it the current user while the workflow step runs.
        /// </summary>
        public decimal Adresat { get; set; }

        private string _emailAdresata;
        /// <summary>
        /// Email uživatele, kterému požadavek náleží
        /// </summary>
        public string EmailAdresata
        {
            get { return _emailAdresata; }
            set
            {
                // Null fails here, so every row built by Retrieve or CreateMail needs a non-null
                // email.
                if (value.Length > 50)
                    throw new System.ArgumentException("EmailAdresata nesmí být delší než 50 znaků.");
                _emailAdresata = value;
            }
        }
        
        private string _emailUzivatele;
        /// <summary>
        /// Email uživatele, který provedl akci
        /// </summary>
        public string EmailUzivatele
        {
            get { return _emailUzivatele; }
            set
            {
                // Unlike the other setters, null is allowed here, because Retrieve passes null
                // when email_uzivatele is DBNull for rows nobody has acted on yet.
                if (value != null && value.Length > 50)
                    throw new System.ArgumentException("EmailUzivatele nesmí být delší než 50 znaků.");
                _emailUzivatele = value;
            }
        }

        /// <summary>
        /// Indikace zpracování - nezpracován, v provedení, provedeno, zneplatněno
        /// </summary>
        public WorkflExtCallZpracovanoEnum Zpracovano { get; set; }

        /// <summary>
        /// Vrací sumář počtu požadavků nečekajících na vyřízení pro konkrétního adresáta.
        /// </summary>
        /// <param name="adresat">Adresát, pro kterého provádíme analýzu.</param>
        public static int GetPocetPozKVyriz(decimal adresat)
        {
            // Counts distinct processes, not rows. A process with three open buttons for the same
            // addressee counts once. Rows already set to 'z' and processes with a non-null archiv
            // are left out.
            string sql = $@"
                SELECT COUNT(DISTINCT wfe.proc_id)
                FROM workfl_ext_call wfe
                INNER JOIN workfl_proc wfp ON wfp.id = wfe.proc_id
                WHERE wfp.archiv IS NULL AND wfe.zpracovano <> 'z'
                  AND wfe.adresat = @adresat";

            // The addressee value is passed as a parameter rather than written into the SQL text.
            Data.ParametryPrikazu pars = new Data.ParametryPrikazu {
                new Data.VelmeZoDecimal("adresat", adresat) };

            return Data.SqlPrikaz.ExecuteScalarInt32(sql, pars, 0);
        }

        private const string PodminkaProDashboard = @"wfp.archiv IS NULL AND wfe.zpracovano <> 'z'";

        /// <summary>
        /// Vrací data obsahující nevyřízené požadavky čekající na vyřízení pro konkrétního adresáta.
        /// </summary>
        /// <param name="adresat">Adresát, pro kterého provádíme analýzu.</param>
        public static System.Data.DataTable GetNevyrizene(decimal adresat)
        {
            // Uses left joins, so a row with no workfl_hl or pracovnici match is still returned,
            // with DBNull in those columns. The ordering groups rows by addressee, then request,
            // then process.
            string sql = $@"
                SELECT wfe.hash_code, wfe.proc_id, wfe.adresat, wfe.zpracovano,
                       wfe.stav, wfe.stav_text, wfp.id_poz, wfp.archiv,
                       wfh.id_poz AS existujici_id_poz, wfh.typ,
                       o.prijmeni, o.jmeno
                FROM workfl_ext_call wfe
                INNER JOIN workfl_proc wfp ON wfp.id = wfe.proc_id
                LEFT OUTER JOIN workfl_hl wfh ON wfh.id_poz = wfp.id_poz
                LEFT OUTER JOIN pracovnici o ON o.os_cislo = wfe.adresat
                WHERE wfp.archiv IS NULL AND wfe.zpracovano <> 'z'
                  AND wfe.adresat = @adresat
                ORDER BY wfe.adresat, wfp.id_poz, wfe.proc_id, wfe.hash_code";

            Data.ParametryPrikazu pars = new Data.ParametryPrikazu {
                new Data.VelmeZoDecimal("adresat", adresat) };

            return Data.SqlPrikaz.ExecuteCommand(sql, ref pars);
        }

        /// <summary>
        /// Zneplatněnní externího volání podle hash kódu
        /// </summary>
        /// <param name="hashCode">Hashovací kód záznamu</param>
        /// <param name="adresat">Os. číslo adresáta pro kontrolu vlastnictví</param>
        public static int Zneplatnit(string hashCode, decimal adresat)
        {
            // A blank hash is rejected before any database access.
            if (string.IsNullOrWhiteSpace(hashCode))
                throw new System.ArgumentException("Chybí identifikátor záznamu.", nameof(hashCode));

            // Only a row that belongs to this adresat and is still 'i' changes. The returned count
            // is therefore 0 when the hash belongs to someone else or was already processed, and
            // the caller can treat that as an ownership or state failure.
            string sql = @"
                UPDATE workfl_ext_call
                SET zpracovano = 'z'
                WHERE adresat = @adresat
                  AND zpracovano = 'i'
                  AND hash_code = @hashCode";

            var pars = new Data.ParametryPrikazu {
                new Data.VelmeZo("adresat", System.Data.DbType.Decimal, adresat),
                new Data.VelmeZo("hashCode", System.Data.DbType.String, hashCode),
            };

            return Data.SqlPrikaz.ExecuteNonQuery(sql, ref pars);
        }

        /// <summary>
        /// Receives a request id (id_poz), not a process id, when called from CreateMail.
        /// </summary>
        public bool OdeslatPozadavekMailem(int aIdPozadavku)
        {
            // Tady bychom si mohli oproti dřívějším verzím zvolit, zda chceme ExtCall posílat mailem nebo ne
            // Ovládá se to parametrem - něco tam bude, když chceme posílat.
            string parametr = Parametry.ParametrCti("TypyPozadavkuExtCall") ?? "";
            // "*" enables mail for every request type without looking up the type.
            if (parametr.Equals("*"))
                return true;

            PozadavekTyp typPoz = Pozadavek.TypPodleIdPoz(aIdPozadavku);

            // Matching is by substring of the parameter text. For example, a value "stabs;xyz"
            // enables the type whose name is stabs.
            return parametr.Contains(typPoz.ToString());
        }

        /// <summary>
        /// Vložení informací do pomocné tabulky.
        /// </summary>
        public void Save()
        {
            // The GUID must be set before CreateMail, because CreateTable builds each button URL
            // from HashCode. The same hash is then stored by DbInsert, so the mailed link matches
            // the inserted row.
            HashCode = Guid.NewGuid().ToString();

            // Mail is attempted only when ExtCallURL is set, because GetURL throws when it is
            // empty.
            if (!string.IsNullOrEmpty(WorkflowProces.ExtCallURL))
                CreateMail(this);

            int idPoz = ProcId;
            // Passes ProcId, not a request id. Open rows of every process of the same request are
            // set to 'z' before the insert; done in the other order, the new 'i' row would be
            // invalidated too.
            KontrolaStavuPozadavku(idPoz);

            // A row without a state is not stored.
            if (!string.IsNullOrEmpty(Stav))
            {
                // Vložení jednoho záznamu
                DbInsert(this);
            }
        }

        /// <summary>
        /// Runs the same three phases as Save(), but each phase covers the whole list. All hashes
        /// exist before a single CreateMail call, so buttons for the same process and addressee
        /// land in one mail. All invalidations finish before any insert, so items of the same
        /// request cannot invalidate each other's new rows.
        /// </summary>
        public void Save (List<WorkflExtCall> aData)
        {
            //Aktualizace GUID
            foreach(var item in aData)
                item.HashCode = Guid.NewGuid().ToString();

            //Email
            if (!string.IsNullOrEmpty(WorkflowProces.ExtCallURL))
                 CreateMail(null, aData);

            //Stav pozadavku
            foreach(var item in aData)
                KontrolaStavuPozadavku(item.ProcId);

            // Vložení více záznamů
            foreach (var item in aData)
            {
                if (!string.IsNullOrEmpty(item.Stav))
                {
                    DbInsert(item);
                }
            }
        }

        public void KontrolaStavuPozadavku(int aProcId)
        {
            // The self-join returns every process id sharing id_poz with the given process,
            // including that process. For example, process 7 of a request that also has process 5
            // yields 5 and 7.
            string sql = @"
                SELECT wp.id
                FROM workfl_proc wp
                INNER JOIN workfl_proc wp2 ON wp.id_poz = wp2.id_poz
                WHERE wp2.id = @idProc";
            Data.ParametryPrikazu pars = new Data.ParametryPrikazu();
            Data.SqlPrikaz.AddInParametr(pars, "idProc", DbType.Int32, aProcId);

            // Najdi všechny procesy pro daný požadavek
            var procIds = new List<int>();
            using (var reader = Data.SqlPrikaz.ExecuteReader(sql, pars))
            {
                while (reader.Read())
                    procIds.Add(reader.GetInt32(0));
            }

            // Returning here avoids building an empty IN () list.
            if (procIds.Count == 0)
                return;

            // The ids are integers read from the database and joined into the SQL text. For
            // example, 5 and 7 give "5,7".
            string inList = string.Join(",", procIds);
            Data.SqlPrikaz.ExecuteCommand(
            $@"
                UPDATE workfl_ext_call
                SET zpracovano = 'z'
                WHERE proc_id IN ({inList})
                  AND zpracovano = 'i'"
            );
        }

        /// <summary>
        /// Builds the in-memory table that CreateMail groups into mails, adding id_poz, request
        /// type and button URL to each item. Each item triggers its own lookup query.
        /// </summary>
        public System.Data.DataTable CreateTable(List<WorkflExtCall> workflExtCallList)
        {
            try
            {
                System.Data.DataTable tab = new System.Data.DataTable();
                tab.Columns.Add("hash_code", typeof(string));
                tab.Columns.Add("proc_id", typeof(int));
                tab.Columns.Add("stav", typeof(string));
                tab.Columns.Add("stav_text", typeof(string));
                tab.Columns.Add("adresat", typeof(decimal));
                tab.Columns.Add("email_adresata", typeof(string));
                tab.Columns.Add("email_uzivatele", typeof(string));
                tab.Columns.Add("zpracovano", typeof(string));
                tab.Columns.Add("id_poz", typeof(int));
                tab.Columns.Add("typ", typeof(string));
                tab.Columns.Add("url", typeof(string));

                string sql = @"
                    SELECT wfp.id_poz, wfh.typ
                    FROM workfl_proc wfp
                    JOIN workfl_hl wfh ON wfp.id_poz = wfh.id_poz
                    WHERE wfp.id = @id_proc";

                foreach (WorkflExtCall e in workflExtCallList)
                {
                    Data.ParametryPrikazu pars = new Data.ParametryPrikazu();
                    Data.SqlPrikaz.AddInParametr(pars, "id_proc", DbType.Int32, e.ProcId);

                    // When the process has no matching workfl_hl row (inner join), idPoz stays 0
                    // and typ stays empty.
                    int idPoz = 0;
                    string typ = string.Empty;
                    using (System.Data.IDataReader reader = Data.SqlPrikaz.ExecuteReader(sql, pars))
                    {
                        if (reader.Read())
                        {
                            idPoz = reader.GetInt32(reader.GetOrdinal("id_poz"));
                            typ = reader.GetString(reader.GetOrdinal("typ")).Trim();
                        }
                    }

                    // Throws when ExtCallURL is empty; the catch below then wraps the exception.
                    string url = GetURL(e.HashCode);

                    // Values must follow the order of the Columns.Add calls above.
                    tab.Rows.Add(e.HashCode, e.ProcId, e.Stav, e.StavText, e.Adresat, e.EmailAdresata, e._emailUzivatele, e.Zpracovano, idPoz, typ, url);
                }

                // ToTable returns a new table in sorted order (proc_id ascending, adresat
                // descending). CreateMail's row indexes therefore refer to this sorted order.
                tab.DefaultView.Sort = "proc_id ASC, adresat DESC";
                return tab.DefaultView.ToTable();
            }
            catch (System.Exception ex)
            {
                throw new System.Exception("Při vytváření pomocné tabulky došlo k chybě: " + ex.Message);
            }
        }

        /// <summary>
        /// Loads the request's data structures and a type-specific request instance, then lets that
        /// instance render the state-change mail.
        /// </summary>
        public Email.TMailBody CreateEmailBody(int aIdPozadavku, string aTypPozadavku)
        {
            try
            {
                var strPoz = Pozadavek.NaplnStrukturyPozadavku(aIdPozadavku);
                var poz = PozadavekZpracovaniAbstract.GenerujInstanciPozadavkuPodleTypu(aTypPozadavku, aIdPozadavku);

                if (poz == null)
                {
                    throw new System.InvalidOperationException("Nepodařilo se vytvořit instanci požadavku pro typ: " + aTypPozadavku);
                }

                var varianta = VariantaMailu.InfoOzmeneStavu;
                // The title is built as "KS Portál: " plus the type plus the current system state.
                // It is passed by ref, so CreateMailBody may change it.
                string titulek = "KS Portál: " + aTypPozadavku + " " + poz.GetSysStav();
                return poz.CreateMailBody(ref titulek, strPoz, varianta);
            }
            catch (System.Exception ex)
            {
                throw new System.Exception("Při vytváření těla emailu došlo k chybě: " + ex.Message);
            }
        }

        /// <summary>
        /// Sends one mail per group of rows sharing proc_id, trimmed addressee email and adresat,
        /// with one button per row that has a state text. Failures are logged per row and not
        /// rethrown, so one failed mail does not stop the rest or the inserts in Save.
        /// </summary>
        public void CreateMail(WorkflExtCall workflExtCall = null, List<WorkflExtCall> workflExtCallList = null)
        {
            // Pokud je workflExtCall předáno, přidáme ho do workflExtCallList
            if (workflExtCall != null && workflExtCallList == null)
                workflExtCallList = new List<WorkflExtCall> { workflExtCall };

            // Either argument must yield at least one item. A single item given together with a
            // list is ignored, and the list is used.
            if (workflExtCallList == null || !workflExtCallList.Any())
                throw new System.Exception("WorkflExtCall je prázdný.");

            // Vytvoříme pomocnou tabulku a třídíme jí podle proc_id a adresat
            System.Data.DataTable tab = CreateTable(workflExtCallList);
            // Holds indexes of rows already sent as buttons. For example, if rows 0 and 1 share
            // process 5 and addressee 100, both become buttons while row 0 is handled, indexes 0
            // and 1 are recorded, and row 1 is skipped.
            var processedRows = new HashSet<int>();

            foreach (System.Data.DataRow row in tab.Rows)
            {
                // Declared per row, outside the try, so finally can restore the language even when
                // a later step fails.
                System.Globalization.CultureInfo outerCulture = null;
                try
                {
                    int idx = tab.Rows.IndexOf(row);
                    if (processedRows.Contains(idx))
                        continue;

                    int procId = (int)row["proc_id"];
                    int idPoz = (int)row["id_poz"];

                    //Zjištění, jestli se má požadavek posílat mailem
                    if (!OdeslatPozadavekMailem(idPoz))
                        continue;

                    string typ = AlriDor.Data.GetNullOrData.GetString(row["typ"]).Trim();

                    string emailAdresata = AlriDor.Data.GetNullOrData.GetString(row["email_adresata"]).Trim();
                    // A null adresat becomes 0, which is then used in the language switch and the
                    // group filter.
                    decimal adresat = AlriDor.Data.GetNullOrData.GetDecimal(row["adresat"]) ?? 0;
                    // Switches to the addressee's language before the body and button texts are
                    // built. Finally restores it, including when the empty-email check below skips
                    // the row.
                    WorkflowProces.SetProcessLanguage(adresat, out outerCulture);

                    if (emailAdresata == "")
                        continue;

                    // Each group gets a fresh body with its own button list, so buttons of one
                    // group never appear in another group's mail.
                    Email.TMailBody body = CreateEmailBody(idPoz, typ);
                    body.Tlacitka = new List<System.Tuple<string, string>>();

                    // Compares trimmed emails, the same way emailAdresata was trimmed above, so
                    // stored padding does not split a group.
                    var filteredRows = tab.AsEnumerable()
                        .Where(r =>
                            (int)r["proc_id"] == procId &&
                            r["email_adresata"].ToString().Trim() == emailAdresata &&
                            (decimal)r["adresat"] == adresat)
                        .ToList();

                    foreach (var relevantRow in filteredRows)
                    {
                        // Button captions go through GetStringPreklad. Rows whose text comes out
                        // empty get no button and are not marked as processed.
                        string stavText = AlriDor.Data.GetNullOrData.GetStringPreklad(relevantRow["stav_text"]);
                        if (!string.IsNullOrEmpty(stavText))
                        {
                            string url = relevantRow["url"].ToString().Trim();
                            body.Tlacitka.Add(new Tuple<string, string>(stavText, url));
                            // IndexOf works on the sorted table, matching the idx check at the top
                            // of the loop.
                            processedRows.Add(tab.Rows.IndexOf(relevantRow));
                        }
                    }

                    // A false result becomes an exception, which the catch below logs before
                    // moving on to the next row.
                    if (!body.CreateBody())
                    {
                        throw new System.Exception("Při vytváření těla emailu došlo k chybě.");
                    }

                    // The prefix is added to the title that CreateEmailBody already built.
                    string subject = "KS Portál: " + body.Titulek;

                    Email.TMailMessage m_Message = new Email.TMailMessage(emailAdresata, subject, VariantaMailu.InfoOzmeneStavu);
                    m_Message.SetBody(body);
                    m_Message.Send();
                }
                catch (Exception ex)
                {
                    // The error is logged, not rethrown, so the loop continues with the next row.
                    ExceptionUtility.LogProcess(ex);
                    WorkflowProces.ReverseProcessLanguage(outerCulture);
                }
                finally
                {
                    // Puts back the culture captured by SetProcessLanguage.
                    WorkflowProces.ReverseProcessLanguage(outerCulture);
                }
            }
        }

        /// <summary>
        /// Vrací URL adresu se zadaným hashem vloženým
        /// </summary>
        /// <param name="aHasCode">Kód externího volání</param>
        /// <returns>URL adresa požadavku</returns>
        public string GetURL(string aHasCode)
        {
            // Adresu taháme z parametru ExtCallURL.
            string aURL = WorkflowProces.ExtCallURL;
            // Throws rather than returning a link without a base address.
            if (string.IsNullOrEmpty(aURL))
            {
                throw new System.Exception("Není nastavena adresa URL pro externí volání.");
            }
            // Appends the hash as a query parameter. A GUID string holds only hex digits and
            // hyphens, so no escaping is applied.
            return aURL + "?hash=" + aHasCode;
        }

        /// <summary>
        /// Vloží nový záznam externího volání
        /// </summary>
        /// <param name="aItem"></param>
        /// <exception cref="System.Exception"></exception>
        public void DbInsert(WorkflExtCall aItem)
        {
            try
            {
                // New rows always start as 'i'. email_uzivatele is left out of the insert, and
                // DbUpdate fills it in later.
                string sql = @"
                INSERT INTO workfl_ext_call (hash_code, proc_id, stav, stav_text, adresat, email_adresata, zpracovano)
                VALUES (@hash_code, @proc_id, @stav, @stav_text, @adresat, @email_adresata, @zpracovano)";

                Data.ParametryPrikazu pars = new Data.ParametryPrikazu();
                Data.SqlPrikaz.AddInParametr(pars, "hash_code", System.Data.DbType.String, aItem.HashCode);
                Data.SqlPrikaz.AddInParametr(pars, "proc_id", System.Data.DbType.Int32, aItem.ProcId);
                Data.SqlPrikaz.AddInParametr(pars, "stav", System.Data.DbType.String, aItem.Stav);
                Data.SqlPrikaz.AddInParametr(pars, "stav_text", System.Data.DbType.String, aItem.StavText);
                Data.SqlPrikaz.AddInParametr(pars, "adresat", System.Data.DbType.Decimal, aItem.Adresat);
                Data.SqlPrikaz.AddInParametr(pars, "email_adresata", System.Data.DbType.String, aItem.EmailAdresata);
                Data.SqlPrikaz.AddInParametr(pars, "zpracovano", System.Data.DbType.String, "i");

                Data.SqlPrikaz.ExecuteNonQuery(sql, ref pars);
            }
            catch (System.Exception ex)
            {
                // Any database error is rethrown as a general exception that carries the original
                // message.
                throw new System.Exception("Při ukládání do tabulky workfl_ext_call došlo k chybě" + ex.Message);
            }
        }

        /// <summary>
        /// Aktualizuje jeden záznam v tabulce workfl_ext_call a zneplatní ostatní záznamy s aktualizovaným ProcId
        /// </summary>
        public int DbUpdate(string aHashCode, string aEmailUzivatele)
        {
            try
            {
                // The 'i' condition lets a hash be used only once: a second click updates no row.
                string sql = @"
                    UPDATE
                        workfl_ext_call
                    SET
                        zpracovano = @zpracovano,
                        email_uzivatele = @emailUzivatele
                    WHERE
                        hash_code = @hashCode
                    AND
                        zpracovano = 'i'";
                // The sibling rows of the same process are set to 'z' in any state, so the other
                // buttons of the same mail stop working.
                string sqlUpdateOstatni = @"
                    UPDATE
                        workfl_ext_call
                    SET
                        zpracovano = 'z'
                    WHERE
                        proc_id = (SELECT proc_id FROM workfl_ext_call WHERE hash_code = @hashCode)
                    AND
                        hash_code != @hashCode";

                Data.ParametryPrikazu pars = new Data.ParametryPrikazu();
                Data.SqlPrikaz.AddInParametr(pars, "hashCode", System.Data.DbType.String, aHashCode);
                Data.SqlPrikaz.AddInParametr(pars, "zpracovano", System.Data.DbType.String, "p");
                Data.SqlPrikaz.AddInParametr(pars, "emailUzivatele", System.Data.DbType.String, aEmailUzivatele);

                int updatedRows = Data.SqlPrikaz.ExecuteNonQuery(sql, ref pars, false);
                // The siblings are invalidated only after the chosen row has switched. The
                // returned number is the sum of both counts, for example 1 plus 2 siblings gives
                // 3.
                if (updatedRows > 0)
                {
                    updatedRows += Data.SqlPrikaz.ExecuteNonQuery(sqlUpdateOstatni, ref pars, false);
                }
                else
                {
                    // This exception is caught below and rethrown with a prefixed message, still
                    // as InvalidOperationException.
                    throw new System.InvalidOperationException("Požadavek nebyl aktualizován, protože stav byl již proveden nebo zneplatněn.");
                }

                return updatedRows;
            }
            catch (System.Exception ex)
            {
                throw new System.InvalidOperationException("Při aktualizaci došlo k chybě: " + ex.Message);
            }
        }

        /// <summary>
        /// Metoda pro načtení záznamu z tabulky workfl_ext_call podle hash code nebo proc_id
        /// </summary>
        /// <param name="aHashCode">Hash code pro načtení záznamu</param>
        /// <param name="aProcId">ID procesu pro načtení záznamu</param>
        /// <returns>Vrací WorkflExtCall objekt</returns>
        public List<WorkflExtCall> Retrieve(string aHashCode = null, int? aProcId = null)
        {
            // A hash takes precedence over a process id. With neither given, all rows are
            // returned.
            Data.ParametryPrikazu pars = new Data.ParametryPrikazu();
            string sql = @"
                SELECT *
                FROM workfl_ext_call";

            if (aHashCode != null)
            {
                sql += " WHERE hash_code = @hash_code";
                Data.SqlPrikaz.AddInParametr(pars, "hash_code", System.Data.DbType.String, aHashCode);
            }
            else if (aProcId.HasValue)
            {
                sql += " WHERE proc_id = @proc_id";
                Data.SqlPrikaz.AddInParametr(pars, "proc_id", System.Data.DbType.Int32, aProcId);
            }

            List<WorkflExtCall> items = new List<WorkflExtCall>();
            using (System.Data.IDataReader reader = Data.SqlPrikaz.ExecuteReader(sql, pars))
            {
                while (reader.Read())
                {
                    WorkflExtCall e = new WorkflExtCall
                    {
                        HashCode = reader["hash_code"].ToString().Trim(),
                        ProcId = reader.GetInt32(reader.GetOrdinal("proc_id")),
                        Stav = reader["stav"].ToString().Trim(),
                        StavText = reader["stav_text"].ToString().Trim(),
                        Adresat = reader.GetDecimal(reader.GetOrdinal("adresat")),
                        EmailAdresata = reader["email_adresata"].ToString().Trim(),
                        EmailUzivatele = (reader["email_uzivatele"] == System.DBNull.Value) ? null : reader["email_uzivatele"].ToString().Trim(),
                        Zpracovano = (WorkflExtCallZpracovanoEnum)char.Parse(reader["zpracovano"].ToString().Trim())
                    };
                    items.Add(e);
                }
            }
            return items;
        }

        public (int idPoz, string stavToExec, decimal adresat) ValidacePozadavku(string aHashCode, string aEmailUzivatele)
        {
            // The inner join on workfl_stavy needs the row's state to be defined for the request's
            // master, its current phase and the row's stav. A stale button therefore returns no
            // row and is reported as a missing hash.
            string sql = @"
                SELECT wp.id_poz, wec.stav, wec.adresat, ws.sys_stav
                FROM workfl_proc wp
                INNER JOIN workfl_ext_call wec ON wec.proc_id = wp.id
                INNER JOIN workfl_hl wh ON wh.id_poz = wp.id_poz
                INNER JOIN workfl_stavy ws ON ws.id_master = wh.id_master
                    AND ws.faze = wp.faze_akt
                    AND ws.stav = wec.stav
                WHERE wec.hash_code = @hashCode";
            Data.ParametryPrikazu pars = new Data.ParametryPrikazu();
            Data.SqlPrikaz.AddInParametr(pars, "hashCode", System.Data.DbType.String, aHashCode);

            int idPoz = 0; /* @wfp.id_poz */
            string stavToExec = string.Empty; /* @stav */
            decimal adresat = 0; /* @adresat */
            string sysStav = string.Empty;

            using (System.Data.IDataReader reader = Data.SqlPrikaz.ExecuteReader(sql, pars))
            {
                if (reader.Read())
                {
                    idPoz = reader.GetInt32(0);
                    stavToExec = reader.GetString(1).Trim();
                    adresat = reader.GetDecimal(2);
                    sysStav = Data.GetNullOrData.GetString(reader, "sys_stav");
                }
            }

            // An idPoz of 0 means no row was read.
            if (idPoz == 0)
            {
                throw new System.Exception("Požadavek s daným hash kódem neexistuje.");
            }

            // Expired requests are rejected before any state check.
            var poz = PozadavekZpracovaniAbstract.GenerujInstanciPozadavkuPodleTypu(idPoz);
            if (poz.Expirace.Expiroval)
                throw new Exception("Požadavek expiroval.");

            // KontrolaStavuPodrizenehoPozadavku returns nothing; it throws when the linked request
            // cannot be cancelled or has expired, which stops validation here.
            if (poz.Typ == PozadavekTyp.stabs &&
                sysStav == "o")
            {
                //Pokud je STABS v očekávání, že se jej má někdo ujmout (operátor), tak jeho stav není
                //aktualizovatelný z mailu - nelze získat ID podřízeného požadavku
                KontrolaStavuPodrizenehoPozadavku(idPoz);
            }

            // The request instance decides whether the target state is allowed, and all of its
            // errors are joined into one message.
            var validace = poz.Validate(stavToExec);
            if (!validace.IsValid)
            {
                var errMessages = validace.Errors;
                throw new Exception("Validace požadavku selhala. Chyby: " + string.Join(", ", errMessages));
            }
            return (idPoz, stavToExec, adresat);
        }

        /// <summary>
        /// Validation runs first, so a rejected request leaves the row at 'i'. DbUpdate runs before
        /// the workflow step, so a second use of the same hash fails on its 'i' condition.
        /// </summary>
        public int StavAktualizace(string aHashCode, string aEmailUzivatele)
        {
            var (idPoz, stavToExec, adresat) = ValidacePozadavku(aHashCode, aEmailUzivatele);
            int result = DbUpdate(aHashCode, aEmailUzivatele);

            // tohle mi mělo umožnit provést proces v kontextu toho uživatele, kterému požadavek skutečně patří
            decimal oldUser = Globals.OsCisloAktUserNeboZastupovany;
            Globals.OsCisloAktUser = adresat;

            // A teď provedeme akci nad procesem podle stavu, který jsme předali
            WorkflowProces.KrokProcesuTrans(idPoz, stavToExec, "", 0);
            Globals.OsCisloAktUser = oldUser;
            
            return result;
        }
        private void KontrolaStavuPodrizenehoPozadavku(int aIdPoz)
        {
            // Non-positive ids are rejected before querying.
            if (aIdPoz <= 0)
                throw new ArgumentException("Neplatné ID požadavku.");

           
            var pars = new Data.ParametryPrikazu();
            pars.Add(new Data.VelmeZo("idPoz", System.Data.DbType.Int32, aIdPoz));

            // Reads the linked request id from workfl_body. A result of 0 or less is treated as
            // not found.
            int idVazba = Data.SqlPrikaz.ExecuteScalarInt32(
                @"
                SELECT id_vazba 
                FROM workfl_body
                WHERE id_poz = @idPoz
                ", pars, 0);

            if (idVazba <= 0)
                throw new Exception("Nepodařilo se získat ID podřízeného požadavku.");

            // Získání instance požadavku podle jeho typu
            var poz = PozadavekZpracovaniAbstract.GenerujInstanciPozadavkuPodleTypu(idVazba);
            if (poz == null)
                throw new Exception("Nepodařilo se vytvořit instanci podřízeného požadavku.");

            // Ověření, zda je požadavek stornovatelný
            if (!poz.JeStornovatelny(aIdPoz))
                throw new Exception("Podřízený požadavek nelze stornovat.");

            // Ověření, zda nebyl požadavek expirován
            if (poz.Expirace.Expiroval)
                throw new Exception("Podřízený požadavek expiroval a nelze jej stornovat.");
        }
    }
}
