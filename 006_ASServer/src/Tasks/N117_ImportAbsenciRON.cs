/*
 * Pushes employee absences from the local database to a remote absence web service as a scheduled
 * notification task. Process first stores the notification and its message, then works out a date
 * window from the last sent message of this type. It loads plain and workflow absences into one
 * DataTable tagged with contract numbers and fetches the remote absences for the same window. For
 * every local contract number the remote entries are deleted and all local rows reinserted, and
 * remote entries whose contract number has no local rows are deleted. Failures of single deletes
 * or inserts are counted, and that count decides whether the message ends as success or error.
 */
using AlriDor.Extensions;
using AlriDor.Zpravy;
using AlriDor.Data;
using AlriDor.Funkce;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Xml;

namespace ASServer.Tasks
{

    class N117_ImportAbsenciRON : Notification
    {
        /// <summary>
        /// Code that identifies this notification type; Process uses the related Kod value to find
        /// earlier messages of the same type.
        /// </summary>
        public override Objects.ENotifikaceInfoKod KodInfo
        {
            get { return Objects.ENotifikaceInfoKod.N117ImportAbsenciRON; }
        }

        /// <summary>
        /// Display name of the task type.
        /// </summary>
        public override string NazevTypu
        {
            get { return "Import absenci do RON"; }
        }

        /// <summary>
        /// Nothing is prepared here; all reading, comparing and sending happens in Process.
        /// </summary>
        public override void Prepare() { }

        /// <summary>
        /// Runs the whole transfer. If Save or Zpravy.Insert fails, the exception leaves this
        /// method before the message exists. Any later exception is caught at the end and written
        /// into the message through ASZpravy.Verificate.
        /// </summary>
        public override void Process()
        {
            // Vyprazdnit cache data.globals.
            AlriDor.Data.CacheInfo.RemoveItemFromCache("AktObdobi");

            // Datum aktuálního období.
            DateTime datumObdobi = AlriDor.Globals.AktObdobi.Date;

            // Uložit notifikaci do DB (zpr_notif).
            int chyba = 0;
            // Save and Zpravy.Insert report failure only by filling this string through ref, so
            // each call is followed by an emptiness check that turns a non-empty value into an
            // ASException.
            string error = string.Empty;

            // Must run before Zpravy.Insert, because Insert receives the Id that Save assigns to
            // the notification.
            Save(ref error);
            if (string.IsNullOrEmpty(error))
            {
                ASAudit.Write(this, string.Format("Vytvoření notifikace. zpr_notif.id={0}.", Id));
            }
            else
            {
                throw new ASException(this, error);
            }

            // Vytvořit zprávu a uložit do DB (zpravy).
            int zpr_id = Zpravy.Insert(Id, AlriDor.Zpravy.Zprava.TypZpravy.Normal, "-1", 0,
                                       Predmet, null, Datum_od, Datum_do, Cas_od?.ToString("HHmmss"), Cas_do?.ToString("HHmmss"),
                                       Priorita, Grupa, 1, "UTF8", null, null, null, null, ref error);
            if (string.IsNullOrEmpty(error))
            {
                ASAudit.Write(this, string.Format("Zápis zprávy do databáze. zpravy.id={0}.", zpr_id));
            }
            else
            {
                throw new ASException(this, error);
            }

            // Aplikační specifika.
            bool debug_mode = DataInfo.TaskParameters.Specifikum01 == "1";
            string endpoint = DataInfo.TaskParameters.Specifikum02;
            string username = DataInfo.TaskParameters.Specifikum03;
            string password = DataInfo.TaskParameters.Specifikum04;

            // Heslo musí být zašifrováno, na funkci CodePassword je limit na maximální délku řetězce (64 znaků).
            password = AlriDor.HashAndCrypto.CodePassword(password, 64);

            // Zpráva, kde se uloží info a chyby.
            Zprava zprava = ASZpravy.GetZprava(zpr_id);

            // Every exception from here on, including the ASException thrown when errors were
            // counted, goes to the catch at the end, which records its text on the message.
            try
            {
                // These counters feed only the audit summary; they count rows that were accepted,
                // not rows that were skipped.
                int pocetAbsenci = 0;
                int pocetWorkflow = 0;

                // Získat datum poslední notifikace (z DB).
                string result_string = SqlPrikaz.ExecuteScalarString("SELECT z.vlozeno FROM zpravy z, zpr_notif n WHERE z.notif_id = n.id" +
                                                                     $" AND n.typ = {this.Kod}" +
                                                                     " AND z.nedoruceno IS NULL AND z.odeslano IS NOT NULL ORDER BY z.id DESC", true);

                // With no earlier sent and delivered message of this type, the window is based on
                // today's date.
                DateTime notifDate = DateTime.Today;
                // The query sorts by message id descending, so the scalar result is the insert
                // time of the most recent qualifying message. Only its date part is kept.
                if (!string.IsNullOrEmpty(result_string)) notifDate = F_DateTime.String17ToDateTime(result_string).Date;

                // Datum od a do.
                DateTime date_from = notifDate.PrvniDen() < datumObdobi ? notifDate.PrvniDen() : datumObdobi;
                // date_from (set on the line above) is the earlier of the PrvniDen value of the
                // last notification date and the current period date, and the window always spans
                // exactly two years from it. Both the local queries and the remote getAbsences
                // request use this same window.
                DateTime date_to = date_from.AddYears(2);

                ASAudit.Write(this, "Zpracování absencí z PeltaTix. Rozmezí datumů " + date_from.ToString("dd.MM.yyyy") + " - " + date_to.ToString("dd.MM.yyyy") + ".");

                // Načíst absence pro odeslání.
                DataTable absence = new DataTable();
                // One table holds both sources. The dny, hodiny, hodiny_wf and pul_den columns are
                // filled only for workflow rows, and typ_absence marks the source ("a" or "w").
                absence.Columns.Add("os_cislo", typeof(decimal));
                absence.Columns.Add("cislo_pom", typeof(short));
                absence.Columns.Add("kod", typeof(short));
                absence.Columns.Add("dat_od", typeof(DateTime));
                absence.Columns.Add("dat_do", typeof(DateTime));
                absence.Columns.Add("dny", typeof(decimal));
                absence.Columns.Add("hodiny", typeof(decimal));
                absence.Columns.Add("typ_absence", typeof(string));
                absence.Columns.Add("contract_number", typeof(string));
                absence.Columns.Add("hodiny_wf", typeof(string));
                absence.Columns.Add("pul_den", typeof(string));

                // This parameter collection is built once and passed to both reader queries below.
                var parametry = new ParametryPrikazu() { new VelmeZo("dat_od", DbType.Date, date_from), new VelmeZo("dat_do", DbType.Date, date_to) };

                // Selects plain absences that overlap the window: they start on or before dat_do
                // and either end on or after dat_od or have no end. Rows with zpet_propl equal to
                // 's' are excluded, and each row is joined to its employment record to get the end
                // date.
                using (IDataReader rdr = SqlPrikaz.ExecuteReader("SELECT a.os_cislo, a.cislo_pom, a.kod, a.dat_od, a.dat_do, ppv.datum_ukonc FROM absence a, prac_pom ppv WHERE a.os_cislo = ppv.os_cislo AND a.cislo_pom = ppv.cislo_pom AND (a.zpet_propl <> 's' OR a.zpet_propl IS NULL) AND a.dat_od <= @dat_do AND (a.dat_do >= @dat_od OR a.dat_do IS NULL)", parametry))
                {
                    while (rdr.Read())
                    {
                        DataRow row = absence.NewRow();

                        // Defaults of zero and -1 stand in for null keys, and GetContractNumber
                        // receives these values as they are.
                        decimal osCislo = GetNullOrData.GetDecimal(rdr, "os_cislo", decimal.Zero);
                        short cisloPom = GetNullOrData.GetInt16(rdr, "cislo_pom", -1);
                        string contractNumnber = AlriDor.Prenosy.RON.WebServiceRON.GetContractNumber(osCislo, cisloPom);
                        DateTime datumOdAbs = GetNullOrData.GetDateTime(rdr, "dat_od", DateTime.MinValue);
                        DateTime? datumDoAbs = GetNullOrData.GetDateTime(rdr, "dat_do");
                        DateTime? datumUkonc = GetNullOrData.GetDateTime(rdr, "datum_ukonc");
                        short kod = GetNullOrData.GetInt16(rdr, "kod", 0);

                        // Pokud datum ukončení pracovního poměru předchází datu od absence, záznam se nepřenáší.
                        if (datumUkonc != null && datumUkonc < datumOdAbs)
                        {
                            // Rows whose employment ended before the absence starts are only
                            // audited; they never reach the table and so are never sent.
                            ASAudit.Write(this, $"Zaměstnanec má ukončen pracovní poměr, absence nebude přenesena. ContractNumber: {contractNumnber}, datum ukončení: {datumUkonc:dd.MM.yyyy}. Kód absence: {kod}, datum od: {datumOdAbs:dd.MM.yyyy}, datum do: {datumDoAbs?.ToString("dd.MM.yyy") ?? "NULL"}.");
                            continue;
                        }
                        row["os_cislo"] = osCislo;
                        row["cislo_pom"] = cisloPom;
                        row["contract_number"] = contractNumnber;
                        row["kod"] = kod;
                        // The DB-form getters keep a null end date as a database null, which the
                        // send loop later reads as an open-ended absence.
                        row["dat_od"] = GetNullOrData.GetDbDateTime(rdr, "dat_od");
                        row["dat_do"] = GetNullOrData.GetDbDateTime(rdr, "dat_do");
                        row["typ_absence"] = "a";
                        absence.Rows.Add(row);
                        pocetAbsenci++;
                    }
                }

                // Selects workflow absences that overlap the window. Only rows that are not
                // archived, have sys_stav 'o' and a header that is not cancelled qualify. The
                // detail table is left-joined, so pul_den and cislo_platby can be null.
                using (IDataReader rdr = SqlPrikaz.ExecuteReader("SELECT a.os_cislo, a.cislo_pom, a.mzd_kod as kod, a.dat_od, a.dat_do, a.dny, a.hodiny, b.pul_den, b.cislo_platby, ppv.datum_ukonc FROM workfl_absence a INNER JOIN workfl_hl h ON h.id_poz = a.id_poz AND (h.storno IS NULL OR h.storno = 0) INNER JOIN prac_pom ppv ON ppv.os_cislo = a.os_cislo AND ppv.cislo_pom = a.cislo_pom LEFT OUTER JOIN workfl_body b ON b.id_poz = a.id_poz AND (b.archiv IS NULL OR b.archiv = '') WHERE a.archiv IS NULL AND a.dat_od <= @dat_do AND (a.dat_do >= @dat_od OR a.dat_do IS NULL) AND a.sys_stav = 'o'", parametry))
                {
                    while (rdr.Read())
                    {
                        DataRow row = absence.NewRow();

                        decimal osCislo = GetNullOrData.GetDecimal(rdr, "os_cislo", decimal.Zero);
                        short cisloPom = GetNullOrData.GetInt16(rdr, "cislo_pom", -1);
                        string contractNumnber = AlriDor.Prenosy.RON.WebServiceRON.GetContractNumber(osCislo, cisloPom);
                        DateTime datumOdAbs = GetNullOrData.GetDateTime(rdr, "dat_od", DateTime.MinValue);
                        DateTime? datumDoAbs = GetNullOrData.GetDateTime(rdr, "dat_do");
                        DateTime? datumUkonc = GetNullOrData.GetDateTime(rdr, "datum_ukonc");
                        short kod = GetNullOrData.GetInt16(rdr, "kod", 0);

                        // Pokud datum ukončení pracovního poměru předchází datu od absence, záznam se nepřenáší.
                        if (datumUkonc != null && datumUkonc < datumOdAbs)
                        {
                            ASAudit.Write(this, $"Zaměstnanec má ukončen pracovní poměr, absence nebude přenesena. ContractNumber: {contractNumnber}, datum ukončení: {datumUkonc:dd.MM.yyyy}. Kód absence: {kod}, datum od: {datumOdAbs:dd.MM.yyyy}, datum do: {datumDoAbs?.ToString("dd.MM.yyy") ?? "NULL"}.");
                            continue;
                        }
                        row["os_cislo"] = osCislo;
                        row["cislo_pom"] = cisloPom;
                        row["contract_number"] = contractNumnber;
                        row["kod"] = kod;
                        row["dat_od"] = GetNullOrData.GetDbDateTime(rdr, "dat_od");
                        row["dat_do"] = GetNullOrData.GetDbDateTime(rdr, "dat_do");
                        row["dny"] = GetNullOrData.GetDecimal(rdr, "dny");
                        row["hodiny"] = GetNullOrData.GetDecimal(rdr, "hodiny");
                        // The cislo_platby text is stored as hodiny_wf; GetTime later parses it
                        // into the from and to times of the insert request.
                        row["hodiny_wf"] = GetNullOrData.GetString(rdr, "cislo_platby", true);
                        row["pul_den"] = GetNullOrData.GetString(rdr, "pul_den", true);
                        // The "w" marker makes GetLengthType look at pul_den and times instead of
                        // returning 0.
                        row["typ_absence"] = "w";
                        absence.Rows.Add(row);
                        pocetWorkflow++;
                    }
                }

                ASAudit.Write(this, $"Načtení absencí z PeltaTix. Rozmezí datumů {date_from.ToString("dd.MM.yyyy")} - {date_to.ToString("dd.MM.yyyy")}. Počet: {pocetAbsenci + pocetWorkflow} (absence: {pocetAbsenci}, workflow: {pocetWorkflow}).");

                // One client instance carries the endpoint and credentials for every later request
                // in this run.
                AlriDor.Prenosy.RON.WebServiceRON ws = new AlriDor.Prenosy.RON.WebServiceRON(endpoint, username, password);

                // Načtení (filtrovaných) absencí z RON.

                string request = ws.GetRONRequestGetAbsences(null, date_from, date_to, null);
                // The remote list is read once, before any change is made, so the deletes below
                // target only entries that existed before this run.
                ASAudit.Write(this, $"Načtení absencí z RON. Rozmezí datumů {date_from.ToString("dd.MM.yyyy")} - {date_to.ToString("dd.MM.yyyy")}.");

                if (debug_mode) ASAudit.Write(this, $"DEBUG MODE - Request pro načtení absencí z RON: {request}");

                string response;
                try
                {
                    // A failure here aborts the whole transfer: it is audited as an error and
                    // rethrown to the outer catch, because without the remote list no delete
                    // decisions can be made.
                    response = ws.GetRONResponse("getAbsences", request);
                    if (debug_mode) ASAudit.Write(this, $"DEBUG MODE - Response pro načtení absencí z RON: {response}");
                }
                catch (Exception ex)
                {
                    ASAudit.Write(this, "Chyba při načítaní absencí z RON: " + ex.Message, true);
                    throw;
                }

                XmlDocument doc = new XmlDocument();
                // The response is parsed as XML, so a non-XML response throws and is handled by
                // the outer catch.
                doc.LoadXml(response);

                XmlNamespaceManager nsmgr = new XmlNamespaceManager(doc.NameTable);
                nsmgr.AddNamespace("soapenv", "http://schemas.xmlsoap.org/soap/envelope/");
                nsmgr.AddNamespace("ns", "urn:RON_Time_And_AttendanceIntf");

                // Each TAbsence element is one remote absence; its Contract_Number, DateFrom and
                // Order children are what a delete request needs.
                XmlNodeList tabsence = doc.GetElementsByTagName("TAbsence");
                int absCount = tabsence.Count;
                ASAudit.Write(this, $"Počet načtených absencí z RON: {absCount}.");

                // Distinct contract numbers present remotely, used to decide which local contracts
                // need a delete first and which remote contracts have no local counterpart.
                var cnRON = tabsence.Cast<XmlNode>().Select(node => node["Contract_Number"].InnerText).Distinct().ToList();

                // Seznam Contract Numbers z PeltaTix.
                var cnKS = absence.AsEnumerable().Select(row => row.Field<string>("contract_number")).Distinct().ToList();

                // Odstranit existující absence a zařadit všechny absence z PeltaTix pro daný Contract Number.
                int update_records = 0;
                // For each local contract number the remote side is rebuilt: delete first, then
                // insert. The reverse order would delete the freshly inserted records, or leave
                // them alongside the old ones.
                foreach (string cn in cnKS)
                {
                    // Pokud seznam Contract Numbers z RON obsahuje ten ze seznamu PeltaTix, provede se smazání záznamů jednotlivě.
                    if (cnRON.Contains(cn))
                    {
                        ASAudit.Write(this, $"Smazání absencí z RON pro opětovný přenos z PeltaTix. Datum od: {date_from.ToString("dd.MM.yyyy")}, Datum do: {date_to.ToString("dd.MM.yyyy")}, ContractNumber: {cn}.");

                        // Every remote entry for this contract is deleted one request at a time. A
                        // failed delete only increments chyba and the loop continues.
                        foreach (var node in tabsence.Cast<XmlNode>().Where(node => node["Contract_Number"]?.InnerText == cn))
                        {
                            string ron_contract_number = node["Contract_Number"].InnerText;
                            string ron_datefrom = node["DateFrom"].InnerText;
                            string ron_order = node["Order"].InnerText;

                            ASAudit.Write(this, $"Vytvoření requestu pro smazání absence z RON. ContractNumber: {ron_contract_number}, DateFrom: {ron_datefrom}, Order: {ron_order}.");

                            // request is reused for each call, so the debug log always shows the
                            // request just built.
                            request = ws.GetRONRequestDeleteAbsence(ron_contract_number, ron_datefrom, ron_order);
                            if (debug_mode) ASAudit.Write(this, $"DEBUG MODE - Request pro smazání absence z RON: {request}");
                            try
                            {
                                response = ws.GetRONResponse("deleteAbsence", request);
                                if (debug_mode) ASAudit.Write(this, $"DEBUG MODE - Response pro smazání absence z RON: {response}");
                            }
                            catch (Exception ex)
                            {
                                chyba++;
                                ASAudit.Write(this, $"Chyba při mazání absence z RON. ContractNumber: {ron_contract_number}, DateFrom: {ron_datefrom}, Order: {ron_order}. Chyba: {ex.Message}", true);
                            }
                        }
                    }


                    ASAudit.Write(this, $"Vložení záznamů do RON. Datum od: {date_from.ToString("dd.MM.yyyy")}, Datum do: {date_to.ToString("dd.MM.yyyy")}, ContractNumber: {cn}.");

                    // All local rows for the contract are inserted, plain and workflow alike,
                    // whether or not the contract existed remotely before.
                    foreach (DataRow row in absence.Select($"contract_number = {cn}"))
                    {
                        string contractNumber = GetNullOrData.GetString(row["contract_number"]);
                        short kod = GetNullOrData.GetInt16(row["kod"], 0);
                        DateTime? datumOd = GetNullOrData.GetDateTime(row["dat_od"]);
                        DateTime? datumDo = GetNullOrData.GetDateTime(row["dat_do"]);
                        string hodinyWF = GetNullOrData.GetString(row["hodiny_wf"]);
                        string pulDen = GetNullOrData.GetString(row["pul_den"]);
                        string typAbsence = GetNullOrData.GetString(row["typ_absence"], true);

                        // For plain absences hodiny_wf is empty, so both times are expected to
                        // come back null.
                        GetTime(hodinyWF, out string timeFrom, out string timeTo);

                        // The local absence code is mapped to the remote event type through its
                        // text form.
                        string eventType = AlriDor.Prenosy.RON.WebServiceRON.ConvertToEventType(kod.ToString());
                        // The length type depends on the source and on the workflow fields. For
                        // example, a workflow row with an empty pul_den and only a from time gives
                        // 4.
                        int lengthType = GetLengthType(typAbsence, pulDen, timeFrom, timeTo);

                        // An absence without an end date is sent with the largest DateTime date,
                        // which makes it open-ended on the remote side.
                        datumDo = datumDo ?? DateTime.MaxValue.Date;

                        // No hour count is ever sent; for workflow rows the duration is carried by
                        // lengthType and the times.
                        int? hours = null;
                        ASAudit.Write(this, $"Vytvoření requestu pro vložení absence do RON. ContractNumber: {contractNumber}, EventType: {eventType}, DatumOd: {datumOd?.ToString("dd.MM.yyyy") ?? "NULL"}, DatumDo: {datumDo?.ToString("dd.MM.yyyy") ?? "NULL"}, CasOd: {timeFrom}, CasDo: {timeTo}, LengthType: {lengthType}.");

                        // datumOd is passed through .Value, so a row without a start date would
                        // throw here, outside the try.
                        request = ws.GetRONRequestInsertAbsence(contractNumber, eventType, datumOd.Value, datumDo, hours, lengthType, timeFrom, timeTo);
                        if (debug_mode) ASAudit.Write(this, $"DEBUG MODE - Request pro vložení absence do RON: {request}");
                        try
                        {
                            response = ws.GetRONResponse("insertAbsence", request);
                            if (debug_mode) ASAudit.Write(this, $"DEBUG MODE - Response pro vložení absence do RON: {response}");
                        }
                        catch (Exception ex)
                        {
                            chyba++;
                            ASAudit.Write(this, $"Chyba při vložení absence do RON. ContractNumber: {contractNumber}, EventType: {eventType}, DatumOd: {datumOd?.ToString("dd.MM.yyyy") ?? "NULL"}, DatumDo: {datumDo?.ToString("dd.MM.yyyy") ?? "NULL"}, CasOd: {timeFrom}, CasDo: {timeTo}, LengthType: {lengthType}. Chyba: {ex.Message}.", true);
                            continue;
                        }
                        // Only successful inserts are counted. Failures increment chyba and skip
                        // this line through continue.
                        update_records += 1;
                    }
                }
                ASAudit.Write(this, $"Počet aktualizovaných záznamů v RON: {update_records}.");

                // Ostatní (nezpracované) absence v RON, které nejsou v KS Mzdech, se z RON odstraní.
                ASAudit.Write(this, $"Smazání absencí z RON, které nejsou v PeltaTix. Datum od: {date_from.ToString("dd.MM.yyyy")}, Datum do: {date_to.ToString("dd.MM.yyyy")}.");

                // Remote contracts that have no local rows in the window have all their remote
                // entries deleted, so the remote side ends up holding only what the local data
                // holds for this window.
                foreach (string cn in cnRON.FindAll(x => !cnKS.Contains(x)))
                {
                    foreach (var node in tabsence.Cast<XmlNode>().Where(node => node["Contract_Number"]?.InnerText == cn))
                    {
                        string ron_contract_number = node["Contract_Number"].InnerText;
                        string ron_datefrom = node["DateFrom"].InnerText;
                        string ron_order = node["Order"].InnerText;

                        ASAudit.Write(this, $"Smazání absence z RON. ContractNumber: {ron_contract_number}, DateFrom: {ron_datefrom}, Order: {ron_order}.");
                        request = ws.GetRONRequestDeleteAbsence(ron_contract_number, ron_datefrom, ron_order);
                        if (debug_mode) ASAudit.Write(this, $"DEBUG MODE - Request pro smazání absence z RON: {request}.");
                        try
                        {
                            response = ws.GetRONResponse("deleteAbsence", request);
                            if (debug_mode) ASAudit.Write(this, $"DEBUG MODE - Response pro smazání absence z RON: {response}");
                        }
                        catch (Exception ex)
                        {
                            chyba++;
                            // A failed delete is counted and audited, and the loop goes on with
                            // the next entry.
                            ASAudit.Write(this, $"Chyba při mazání absence z RON. ContractNumber: {ron_contract_number}, DateFrom: {ron_datefrom}, Order: {ron_order}. Chyba: {ex.Message}");
                        }
                    }
                }

                // Kontrola chyb a do zpravy se dopíše info.
                if (chyba == 0)
                {
                    // Info is set only when every remote call succeeded. Any counted error throws
                    // instead, so the outer catch records it as an error message.
                    zprava.Info = "Přenos absencí do RON proběhl úspěšně.";
                }
                else
                {
                    // This exception is caught by the outer catch, so it does not leave Process;
                    // it becomes the error text passed to Verificate.
                    throw new ASException(this, $"Přenos absencí do RON proběhl s chybami. Počet záznamů které se nepodařilo zpracovat: {chyba}. Více informací v logu úlohy.");
                }
                // An empty error string marks the message as verified without error.
                ASZpravy.Verificate(this.Kod, zprava, "");
                ASAudit.Write(this, zprava.Info ?? "");
            }
            catch (Exception ex)
            {
                // The exception message becomes the message error; the exception itself is not
                // rethrown.
                error = ex.Message;
                ASZpravy.Verificate(this.Kod, zprava, error);
            }
        }

        /// <summary>
        /// Metoda, která vrací typy událostí z RON.
        /// </summary>
        /// <param name="aEndpoint">Adresa webové služby RON.</param>
        /// <param name="aUsername">Uživatelské jméno.</param>
        /// <param name="aPassword">Heslo.</param>
        /// <returns>Tabulka s kódy a popisy typů událostí.</returns>
        private DataTable GetEventTypes(string aEndpoint, string aUsername, string aPassword)
        {
            // Builds a two-column table of event type codes and descriptions, filled from a single
            // getEventTypes call.
            DataTable result = new DataTable();
            result.Columns.Add("Code", typeof(string));
            result.Columns.Add("description", typeof(string));

            AlriDor.Prenosy.RON.WebServiceRON ws = new AlriDor.Prenosy.RON.WebServiceRON(aEndpoint, aUsername, aPassword);

            // Network or parse failures are not caught here and pass to the caller.
            var request = ws.GetRONRequestGetEventTypes(true, true);
            var response = ws.GetRONResponse("getEventTypes", request);

            var doc = new XmlDocument();
            doc.LoadXml(response);

            XmlNamespaceManager nsmgr = new XmlNamespaceManager(doc.NameTable);
            nsmgr.AddNamespace("soapenv", "http://schemas.xmlsoap.org/soap/envelope/");
            nsmgr.AddNamespace("ns", "urn:RON_Time_And_AttendanceIntf");

            // Each TEventType element adds one row; the Code and Descrition children are read
            // directly, so a missing child throws.
            XmlNodeList typeEvent = doc.GetElementsByTagName("TEventType");

            foreach (XmlNode evenType in typeEvent)
            {
                string code = evenType["Code"].InnerText;
                string description = evenType["Descrition"].InnerText;

                DataRow row = result.NewRow();
                row["Code"] = code;
                row["Description"] = description;

                result.Rows.Add(row);
            }

            // An empty response list gives an empty table that still has both columns.
            return result;
        }

        /// <summary>
        /// Metoda pro stanovení délky absence.
        /// </summary>
        /// <param name="aTypAbsence">Typ absence (a = Absence, w = Workflow).</param>
        /// <param name="aPulDen">Informace, zda se jedná o půl den nebo celý den.</param>
        /// <param name="aTimeFrom">Čas od.</param>
        /// <param name="aTimeTo">Čas do.</param>
        /// <returns>Typ délky absence.</returns>
        private int GetLengthType(string aTypAbsence, string aPulDen, string aTimeFrom, string aTimeTo)
        {
            // The mapping is 0 for plain absences, 1 when pul_den is "a", 2 when it is "d", 3 when
            // both times are set and 4 when only the from time is set. A workflow row matching
            // none of these keeps 0, the same as a plain absence.
            int lengthType = 0;
            if (aTypAbsence == "a")
            {// Absence
                lengthType = 0;
            }
            else
            {// Workflow
                // pul_den is checked before the times, so a row with "a" or "d" gets 1 or 2 even
                // if times are present.
                if (aPulDen == "a")
                {// Celý den
                    lengthType = 1;
                }
                else if (aPulDen == "d")
                {// Půl den
                    lengthType = 2;
                }
                else if (string.IsNullOrEmpty(aTimeFrom) == false)
                {// Od do

                    if (string.IsNullOrEmpty(aTimeTo) == false)
                    {
                        lengthType = 3;
                    }
                    else
                    {
                        lengthType = 4;
                    }
                }
            }
            return lengthType;
        }

        /// <summary>
        /// Metoda pro parsování času ze stringu.
        /// </summary>
        /// <param name="aRetezec">Zadaný retezec (v Punchi záznamech je řetězec "CASOD-CASDO", např. "1630-1705")</param>
        /// <param name="aCasOd">Extrahovaný čas "od", pokud není vrací null</param>
        /// <param name="aCasDo">Extrahovaný čas "do", pokud není vrací null</param>
        private void GetTime(string aRetezec, out string aCasOd, out string aCasDo)
        {
            // GetHodMin splits the text into nullable hour and minute parts for the start and the
            // end.
            AlriDor.Pozadavky.Pozadavekabsence.GetHodMin(aRetezec, out int? hodOd, out int? minOd, out int? hodDo, out int? minDo);

            aCasOd = null;
            if (hodOd != null || minOd != null)
            {
                // A part that is missing becomes 0 while the other exists. For example, hour 7 and
                // minute 5 give "07:05:00", and a missing hour with minute 30 gives "00:30:00".
                aCasOd = hodOd.GetValueOrDefault().ToString().PadLeft(2, '0') + ":" + minOd.GetValueOrDefault().ToString().PadLeft(2, '0') + ":00";
            }

            // The end time is built the same way and stays null only when both end parts are null.
            // GetLengthType then treats that as a from-only range.
            aCasDo = null;
            if (hodDo != null || minDo != null)
            {
                aCasDo = hodDo.GetValueOrDefault().ToString().PadLeft(2, '0') + ":" + minDo.GetValueOrDefault().ToString().PadLeft(2, '0') + ":00";
            }
        }
    }
}
