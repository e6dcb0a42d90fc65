/*
 * Checks current and recently departed employees against the insolvency register web service and
 * stores the matching proceedings in the insr_osoba table. GetData is the public entry point. It
 * initialises the run parameters and may resume from a saved birth-number prefix.
 * CheckOutEmployees then reads the employees one by one: CheckOutPerson queries the service with
 * retries, MatchWithEmployee scores each returned record, and SaveFoundEmployee replaces that
 * person's stored rows. The instance holds state across the run: the processed-employee counter,
 * the synchronisation time reported by the service, and the last processed number, which is saved
 * when a run fails. The constructor must run first because it sets the shared database and may
 * empty insr_osoba.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Data;
using System.IO;
using System.Linq;
using System.Net;
using System.ServiceModel;
using System.Text;
using System.Threading;
using Funkce = AlriDor.Funkce;
using Data = AlriDor.Data;
using Globals = AlriDor.Globals;

namespace ServiceUtils.ServiceSource.Insolvence
{
    public class InsolvenceV2
    {
        /// <summary>
        /// Bit flags for the fields that matched. MatchWithEmployee adds these values into one int,
        /// and GetStringRelevanceResult turns that int back into text. For example, 2+4+8 = 14
        /// means surname, first name and birth date.
        /// </summary>
        private enum Kriteria
        {
            rc = 0x1,
            prijmeni = 0x2,
            jmeno = 0x4,
            datum_narozeni = 0x8,
            psc = 0x10,
            tr_cislo = 0x20,
            tr_misto = 0x40,
            tr_ulice = 0x80
        }

        private enum FinalState
        {
            success,
            error
        }

        /// <summary>
        /// One employee row as read by CheckOutEmployees. osCislo is not filled there, so it stays
        /// 0.
        /// </summary>
        private struct Employee
        {
            public decimal osCislo;
            public string jmeno;
            public string prijmeni;
            public string rc;
            public DateTime? datumNarozeni;
            public string tr_cislo;
            public string tr_misto;
            public string tr_ulice;
            public string tr_psc;
        }

        /// <summary>
        /// MatchWithEmployee fills only isirData and shodaSeZamestnancem. shodaSeZamestnancem holds
        /// the Kriteria bit sum, or 1 for a birth-number hit.
        /// </summary>
        private struct EmployeeFound
        {
            public wsr_Isir2.isirWsCuzkData isirData;
            public string isirStav;
            public int shodaSeZamestnancem;
            public decimal osCislo;
        }

        /// <summary>
        /// Per-employee limit for SQL1 service errors. CheckOutEmployees reads it from
        /// ISIR_CountSkipExceptionSQL1 (default 5), and CheckOutPerson compares its own local
        /// counter with it.
        /// </summary>
        private short _countSkipExceptionSQL1 = 0;

        /// <summary>
        /// Last synchronisation time reported by the web service. It is written into the run
        /// parameters at the end of CheckOutEmployees.
        /// </summary>
        private DateTime? _casSynchronizace = null;


        public short countSkipExceptionSQL1
        {
            get
            {
                return _countSkipExceptionSQL1;
            }
            set
            {
                _countSkipExceptionSQL1 = value;
            }
        }

        public bool aktualniRizeni
        {
            get
            {
                // True only when ISIR_CurrentProceedings is present and set to true. Text other
                // than true/false makes Convert.ToBoolean throw. The value is passed to every
                // GetIsirData call.
                return ConfigurationManager.AppSettings["ISIR_CurrentProceedings"] != null && Convert.ToBoolean(ConfigurationManager.AppSettings["ISIR_CurrentProceedings"]);
            }
        }

        public DateTime? casSynchronizace
        {
            get
            {
                return _casSynchronizace;
            }
            set
            {
                // Null assignments are ignored, so a service call that reports no time keeps the
                // previous value.
                if (value.HasValue)
                {
                    _casSynchronizace = value;
                }
            }
        }

        /// <summary>
        /// Set by the constructor when insr_osoba held more than 10000 rows and was emptied.
        /// </summary>
        public bool prechodNaCUZK { get; set; }

        /// <summary>
        /// Birth-number prefix of the employee being checked (see LastProcessNumber). GetData saves
        /// it as parameter 3 when the run fails, so that a resumed run can start there.
        /// </summary>
        public string lastProcessNumber { get; set; }

        private DateTime startTime { get; set; }
        private DateTime endTime { get; set; }
        private DateTime processTime { get; set; }
        private long countProcessEmployees { get; set; }

        private TimeMonitor timeMonitor;

        /// <summary>
        /// Points the global database at the "mzdy" parameter set before any query runs. It also
        /// hooks LogTimeDelay, so every timeMonitor Stop writes an audit entry. If insr_osoba holds
        /// more than 10000 rows, all of them are deleted and prechodNaCUZK is set. Any failure here
        /// is written to the audit file and rethrown, so no instance is created.
        /// </summary>
        public InsolvenceV2()
        {
            Globals.Db = Data.DatabasePodleParam.Create("mzdy");
            timeMonitor = new TimeMonitor();
            timeMonitor.OnStop += LogTimeDelay;
            countProcessEmployees = 0;
            try
            {
                int countInsrOsoba = (int)Data.SqlPrikaz.ExecuteScalarInt32("SELECT COUNT(*) FROM insr_osoba");
                prechodNaCUZK = false;
                if (countInsrOsoba > 10000)
                {
                    prechodNaCUZK = true;
                    Data.SqlPrikaz.ExecuteNonQuery("DELETE FROM insr_osoba", true);
                }
            }
            catch (Exception e)
            {
                string msg = e.Message + " " + e.StackTrace;
                if (e.InnerException != null)
                {
                    msg += " [InnerException]: " + e.InnerException.Message;
                }
                InsrAudit auditFile = new InsrAudit();
                auditFile.WriteAuditException(msg);
                throw;
            }
        }

        #region public methods

        /// <summary>
        /// Lists the matched criteria in a fixed order: rc, first name, surname, birth date, PSČ,
        /// city, street, house number. Zero gives an empty string. Example: 38 = 32+4+2 gives
        /// "jméno, příjmení, číslo popisné".
        /// </summary>
        private string GetStringRelevanceResult(int aR)
        {
            string result = "";
            if ((aR & (int)Kriteria.rc) == (int)Kriteria.rc)
            {
                result += "rodné číslo, ";
            }
            if ((aR & (int)Kriteria.jmeno) == (int)Kriteria.jmeno)
            {
                result += "jméno, ";
            }
            if ((aR & (int)Kriteria.prijmeni) == (int)Kriteria.prijmeni)
            {
                result += "příjmení, ";
            }
            if ((aR & (int)Kriteria.datum_narozeni) == (int)Kriteria.datum_narozeni)
            {
                result += "datum narození, ";
            }
            if ((aR & (int)Kriteria.psc) == (int)Kriteria.psc)
            {
                result += "PSČ, ";
            }
            if ((aR & (int)Kriteria.tr_misto) == (int)Kriteria.tr_misto)
            {
                result += "město, ";
            }
            if ((aR & (int)Kriteria.tr_ulice) == (int)Kriteria.tr_ulice)
            {
                result += "ulice, ";
            }
            if ((aR & (int)Kriteria.tr_cislo) == (int)Kriteria.tr_cislo)
            {
                result += "číslo popisné, ";
            }
            // Cuts the trailing ", " only when at least one criterion was added.
            if (result.Length > 2)
            {
                result = result.Substring(0, result.Length - 2);
            }
            return result;
        }

        /// <summary>
        /// Selects distinct employees whose exit date falls in or after the previous calendar year,
        /// or is missing. Agency workers whose vypl_str equals the nepoc_vypl_str parameter are
        /// excluded. The query adds the condition from GetData and sorts by birth number, so a
        /// resumed run can continue with &gt;=. Parameter 0 is set to -1 before the loop. After all
        /// rows it is replaced by the row count of insr_osoba, together with the end time and
        /// synchronisation time.
        /// </summary>
        private void CheckOutEmployees(string aCondition)
        {
            if (ConfigurationManager.AppSettings["ISIR_CurrentProceedings"] != null)
            {
                Convert.ToBoolean(ConfigurationManager.AppSettings["ISIR_CurrentProceedings"]);
            }
            countSkipExceptionSQL1 = (ConfigurationManager.AppSettings["ISIR_CountSkipExceptionSQL1"] == null) ? ((short)5) : Convert.ToInt16(ConfigurationManager.AppSettings["ISIR_CountSkipExceptionSQL1"]);
            InsrDB insrDB = new InsrDB();
            DateTime dat_od = new DateTime(DateTime.Now.Year - 1, 1, 1);
            insrDB.UpdateParamsInsr(0, -1);
            int nePoracPrac1Str = Funkce.Parametr_cti.GetInt32("nepoc_vypl_str");
            // aCondition is appended as-is, so it must be empty or begin with AND.
            string str = "SELECT DISTINCT rodne_cislo, jmeno, prijmeni, tr_cislo, misto_trv, tr_ulice, psc_trv FROM pracovnici WHERE (datum_vystupu >= " + Data.SqlPrikaz.DateTimeToString(dat_od) + " OR datum_vystupu IS NULL) AND NOT (id_agentury IS NOT NULL AND vypl_str = " + nePoracPrac1Str + ") " + aCondition + " ORDER BY rodne_cislo";
            InsrDataTableV2 idt = new InsrDataTableV2();
            idt.GetEmptyTable_InsrOsoba();
            wsr_Isir2.isirWsCuzkStatus isirStatus = new wsr_Isir2.isirWsCuzkStatus();
            IDataReader reader = null;
            try
            {
                reader = Data.SqlPrikaz.ExecuteReader(str);
                while (reader.Read())
                {
                    string rc = Data.GetNullOrData.GetString(reader, "rodne_cislo", "");
                    string jmeno = Data.GetNullOrData.GetString(reader, "jmeno");
                    string prijmeni = Data.GetNullOrData.GetString(reader, "prijmeni");
                    string cislo_popisne = Data.GetNullOrData.GetString(reader, "tr_cislo");
                    string mesto = Data.GetNullOrData.GetString(reader, "misto_trv");
                    string ulice = Data.GetNullOrData.GetString(reader, "tr_ulice");
                    string psc = Data.GetNullOrData.GetString(reader, "psc_trv");
                    // Recorded before the employee is checked, so after a failure it refers to the
                    // failing employee.
                    lastProcessNumber = LastProcessNumber(rc);
                    DateTime? datumNarozeni = null;
                    // The birth date is derived from the birth number. A number that cannot be
                    // parsed leaves it null, and a null date never scores in MatchWithEmployee.
                    if (!string.IsNullOrEmpty(rc))
                    {
                        try
                        {
                            datumNarozeni = Funkce.F_RodneCislo.DatumNarozeni(rc).Date;
                        }
                        catch
                        {
                        }
                    }

                    Employee employee = new Employee
                    {
                        rc = rc,
                        jmeno = jmeno,
                        prijmeni = prijmeni,
                        datumNarozeni = datumNarozeni,
                        tr_cislo = cislo_popisne,
                        tr_ulice = ulice,
                        tr_misto = mesto,
                        tr_psc = psc
                    };
                    // The running count is passed only for error and audit messages.
                    DataTable foundEmployee = CheckOutPerson(employee, countProcessEmployees);
                    SaveFoundEmployee(foundEmployee, rc);
                    // Incremented only after the employee has been checked and saved, so the count
                    // excludes the employee that failed.
                    countProcessEmployees++;
                }
            }
            finally
            {
                if (reader != null)
                {
                    if (!reader.IsClosed)
                    {
                        reader.Close();
                    }
                    reader.Dispose();
                }
            }
            int countInsrOsoba = (int)Data.SqlPrikaz.ExecuteScalarInt32("SELECT COUNT(*) FROM insr_osoba");
            insrDB.UpdateParamsInsr(countInsrOsoba, DateTime.Now, casSynchronizace, "");
        }

        /// <summary>
        /// Calls the web service for one employee until it succeeds or gives up. It returns an
        /// insr_osoba-shaped table with one row per matching proceeding, or a single "could not
        /// verify" row. An HTTP 502 wrapped in a ProtocolException is tried three times, then
        /// recorded as unverified. SQL1 status errors do not count toward the general limit; after
        /// this.countSkipExceptionSQL1 of them the employee is recorded as unverified. Other
        /// failures are retried until the fifth counted one, which is rethrown with the count and
        /// the employee's name.
        /// </summary>
        private DataTable CheckOutPerson(Employee aEmployee, long aEmployeesCount)
        {
            wsr_Isir2.isirWsCuzkStatus isirStatus = new wsr_Isir2.isirWsCuzkStatus();
            InsrDB insrDB = new InsrDB();
            InsrDataTableV2 idt = new InsrDataTableV2();
            DataTable resultData = idt.GetEmptyTable_InsrOsoba();
            string employee = aEmployee.jmeno + " " + aEmployee.prijmeni;
            if (aEmployee.datumNarozeni.HasValue)
            {
                employee = employee + " " + aEmployee.datumNarozeni.Value.ToString("d.M.yyyy");
            }
            // Taken only for the text of messages.
            long countProcessEmployees = aEmployeesCount;
            short chyby = 0;
            short chybyW4 = 0;
            // Shadows the property. It counts SQL1 failures for this employee only.
            short countSkipExceptionSQL1 = 0;
            bool end = true;
            while (end)
            {
                try
                {
                    InsrWS iws = new InsrWS();
                    wsr_Isir2.isirWsCuzkData[] isirData = iws.GetIsirData(aEmployee.rc, aEmployee.jmeno, aEmployee.prijmeni, aEmployee.datumNarozeni, aktualniRizeni, out isirStatus);
                    // The setter ignores null, so the last reported time is kept.
                    casSynchronizace = iws.casSynchronizace;
                    // Cleared before matching, so a failure while matching or building rows is not
                    // retried. The general catch throws it at once with context.
                    end = false;
                    EmployeeFound[] employeeFounds = MatchWithEmployee(aEmployee, isirData, isirStatus);
                    foreach (EmployeeFound employeeFound in employeeFounds)
                    {
                        InsrOsoba person = default(InsrOsoba);
                        person.rc = aEmployee.rc;
                        // Example: bcVec 12 and rocnik 34 give "INS 12/34".
                        person.spisZnacka = "INS " + employeeFound.isirData.bcVec.ToString() + "/" + employeeFound.isirData.rocnik.ToString();
                        person.stavKonkurzu = employeeFound.isirData.druhStavKonkursu.Trim();
                        // A birth-number hit has score 1 and is stored as "rodné číslo".
                        person.relevanceVysl = GetStringRelevanceResult(employeeFound.shodaSeZamestnancem);
                        DataRow drZaznam = idt.SetDataInsrOsoba(resultData, person);
                        resultData.Rows.Add(drZaznam);
                    }
                }
                catch (ProtocolException protocolException)
                {
                    if (protocolException.InnerException != null && protocolException.InnerException is WebException)
                    {
                        HttpWebResponse response = (HttpWebResponse)((WebException)protocolException.InnerException).Response;
                        if (response.StatusCode == HttpStatusCode.BadGateway)
                        {
                            chybyW4++;
                            // Failures 1 and 2 retry; the third ends the loop with the unverified
                            // row.
                            if (chybyW4 < 3 && end)
                            {
                                continue;
                            }
                            end = false;
                            // The unverified row has an empty file mark and state.
                            // SaveFoundEmployee recognises it by this exact relevance text.
                            DataRow drZaznam = idt.SetDataInsrOsoba(resultData, aEmployee.rc, "", "", "Zaměstnance se nepodařilo ověřit!!!");
                            resultData.Rows.Add(drZaznam);
                            InsrAudit auditFile = new InsrAudit();
                            auditFile.WriteAuditMessage("Počet zpracovaných zaměstnanců: " + countProcessEmployees.ToString() + ", poslední zpracovávaný zaměstnanec: " + employee + ". Byla odchycena výjimka, pro kterou nebylo přerušeno zpracování." + " Text výjímky: " + protocolException.Message);
                            // end is false here, so continue leaves the loop and the method
                            // returns the unverified row.
                            continue;
                        }
                        throw;
                    }
                }
                catch (Exception e)
                {
                    chyby++;
                    // A failure after the service call returned (end already false) is rethrown at
                    // once, without retrying.
                    if (chyby >= 5 || !end)
                    {
                        end = false;
                        throw new Exception("Počet zpracovaných zaměstnanců: " + countProcessEmployees.ToString() + ", poslední zpracovávaný zaměstnanec: " + employee + ".", e);
                    }
                    // A WS4 status adds a two-minute wait (120000 ms) before the next attempt.
                    if (isirStatus.kodChyby == wsr_Isir2.kodChybyType.WS4)
                    {
                        InsrAudit auditFile2 = new InsrAudit();
                        auditFile2.WriteAuditMessage("Čekání 2min po chybě W4!");
                        Thread.Sleep(120000);
                    }
                    if (isirStatus.kodChyby == wsr_Isir2.kodChybyType.SQL1)
                    {
                        countSkipExceptionSQL1++;
                        // Undoes the increment above, so SQL1 errors never reach the five-failure
                        // limit.
                        chyby--;
                        if (countSkipExceptionSQL1 >= this.countSkipExceptionSQL1)
                        {
                            // Start followed at once by Stop only writes the message to the audit
                            // through LogTimeDelay. The same pattern is used for the other log
                            // lines.
                            timeMonitor.Start("Zaměstnance se nepodařilo ověřit!!! (chyba SQL1) | <" + aEmployee.rc + ">");
                            timeMonitor.Stop();
                            end = false;
                            DataRow drZaznam2 = idt.SetDataInsrOsoba(resultData, aEmployee.rc, "", "", "Zaměstnance se nepodařilo ověřit!!!");
                            resultData.Rows.Add(drZaznam2);
                            InsrAudit auditFile3 = new InsrAudit();
                            auditFile3.WriteAuditMessage("Počet zpracovaných zaměstnanců: " + countProcessEmployees.ToString() + ", poslední zpracovávaný zaměstnanec: " + employee + ". Byla odchycena výjimka, pro kterou nebylo přerušeno zpracování." + " Text výjímky: " + e.Message);
                        }
                    }
                }
            }
            return resultData;
        }

        /// <summary>
        /// Replaces the stored rows for one birth number with the new result, made distinct on all
        /// five columns. With no hits, stored rows are removed only when the first of them is the
        /// unverified marker; otherwise earlier hits stay. An unverified result is written only
        /// when the first stored row is already the marker, and then it replaces it; with nothing
        /// stored, nothing is written. Real hits get their datum_zmeny from UpdateDateOfChange,
        /// then replace all stored rows for that rc.
        /// </summary>
        private void SaveFoundEmployee(DataTable aData, string aRC)
        {
            InsrDataTableV2 idt = new InsrDataTableV2();
            DataTable dtInsrOsoba = idt.GetData_InsrOsoba(" AND rc = '" + SqlText(aRC) + "'");
            DataView dvWork = new DataView(aData);
            // Duplicate proceedings returned by the service collapse into one row here.
            DataTable dtDistinct = dvWork.ToTable(distinct: true, "rc", "spis_znacka", "datum_zmeny", "stav_konkurzu", "relevance_vysl");
            if (dtDistinct.Rows.Count == 0)
            {
                if (dtInsrOsoba.Rows.Count > 0 && (string)dtInsrOsoba.Rows[0]["relevance_vysl"] == "Zaměstnance se nepodařilo ověřit!!!")
                {
                    Data.SqlPrikaz.ExecuteNonQuery("DELETE FROM insr_osoba WHERE rc = '" + SqlText(aRC) + "'");
                    SaveDataToDB(dtDistinct);
                }
            }
            else
            {
                string relevanceVysl = (string)dtDistinct.Rows[0]["relevance_vysl"];
                if (relevanceVysl == "Zaměstnance se nepodařilo ověřit!!!")
                {
                    if (dtInsrOsoba.Rows.Count > 0 && (string)dtInsrOsoba.Rows[0]["relevance_vysl"] == relevanceVysl)
                    {
                        Data.SqlPrikaz.ExecuteNonQuery("DELETE FROM insr_osoba WHERE rc = '" + SqlText(aRC) + "'");
                        SaveDataToDB(dtDistinct);
                    }
                    return;
                }
                // Must run before the DELETE, because it reads the existing rows to carry over
                // their dates.
                UpdateDateOfChange(dtDistinct, " AND rc = '" + SqlText(aRC) + "'");
                Data.SqlPrikaz.ExecuteNonQuery("DELETE FROM insr_osoba WHERE rc = '" + SqlText(aRC) + "'");
                SaveDataToDB(dtDistinct);
            }
        }

        private void ProcessISIR_New(string aPodminka)
        {
            CheckOutEmployees(aPodminka);
        }

        /// <summary>
        /// Fills datum_zmeny in each new row in place. It looks for a stored row with the same file
        /// mark, state and rc and a non-null change date. Exactly one match keeps that date, none
        /// gives today, and more than one throws. Example: a stored "INS 12/34" in state X keeps
        /// its old date while the state stays X; a new state Y gets today.
        /// </summary>
        private void UpdateDateOfChange(DataTable aData, string aCondition)
        {
            InsrDataTableV2 id = new InsrDataTableV2();
            DataTable dtOld = id.GetData_InsrOsoba(aCondition);
            string spisZnacka = "";
            object rc = null;
            object stavKonkurzu = null;
            object datumZmeny = null;
            foreach (DataRow dr in aData.Rows)
            {
                spisZnacka = (string)dr["spis_znacka"];
                rc = dr["rc"];
                stavKonkurzu = (string)dr["stav_konkurzu"];
                datumZmeny = DateTime.Now.Date;
                string expr = "spis_znacka = '" + spisZnacka + "' AND stav_konkurzu = '" + ((stavKonkurzu != null) ? stavKonkurzu.ToString() : null) + "' AND datum_zmeny IS NOT NULL";
                // A null rc has to be matched with IS NULL, because "= ''" would not find it.
                if (dr["rc"] == DBNull.Value)
                {
                    expr += " AND rc IS NULL";
                }
                else
                {
                    expr = expr + " AND rc = '" + ((rc != null) ? rc.ToString() : null) + "'";
                }
                DataRow[] oldDrs = dtOld.Select(expr);
                if (oldDrs.Count<DataRow>() == 1)
                {
                    datumZmeny = oldDrs[0]["datum_zmeny"];
                }
                else if (oldDrs.Count<DataRow>() > 1)
                {
                    throw new Exception("Chyba! V databázi bylo nalezeno víc záznamů pro podmínku: " + expr);
                }
                dr["datum_zmeny"] = datumZmeny;
            }
            dtOld.Clear();
            dtOld.Dispose();
        }

        /// <summary>
        /// Public entry point for one run. When ISIR_ContinueAfterException is true, only birth
        /// numbers &gt;= parameter 3 are checked; that parameter is the prefix saved by the
        /// previous failed run. Writes START and END audit lines. On failure it logs the exception,
        /// writes "END - err.", sets parameter 0 to -10, saves lastProcessNumber as parameter 3,
        /// and rethrows.
        /// </summary>
        public void GetData()
        {
            InsrDB insrDB = new InsrDB();
            InsrAudit auditFile = new InsrAudit();
            try
            {
                insrDB.InitParamInsr();
                string podminka = "";
                if (ConfigurationManager.AppSettings["ISIR_ContinueAfterException"] != null && Convert.ToBoolean(ConfigurationManager.AppSettings["ISIR_ContinueAfterException"]))
                {
                    string lastRC = insrDB.GetParamInsr(3);
                    // The saved prefix is padded with zeros, so >= starts at the first number
                    // sharing its first six digits.
                    podminka = " AND rodne_cislo >= '" + SqlText(lastRC) + "'";
                }
                auditFile.WriteAuditMessage(GetStartProcessText(podminka));
                startTime = DateTime.Now;
                ProcessISIR_New(podminka);
                auditFile.WriteAuditMessage(GetEndProcessText(FinalState.success, startTime, DateTime.Now));
            }
            catch (Exception e)
            {
                string msg = e.Message + " " + e.StackTrace;
                if (e.InnerException != null)
                {
                    msg += " [InnerException]: " + e.InnerException.Message;
                }
                auditFile.WriteAuditException(msg);
                auditFile.WriteAuditMessage(GetEndProcessText(FinalState.error, startTime, DateTime.Now));
                insrDB.UpdateParamsInsr(0, -10);
                insrDB.UpdateParamsInsr(3, lastProcessNumber);
                throw;
            }
        }

        /// <summary>
        /// Scores each service record against the employee. Equal birth numbers, including two
        /// empty ones, are a hit with score 1 at once. Two present but different birth numbers drop
        /// the record. Otherwise surname and first name must both match ignoring case, and at least
        /// one of birth date, PSČ or city must also match. House number and street only add to the
        /// score. Example: names, city and house number give 2+4+64+32 = 102, a hit; names and
        /// street only give 134, which is dropped.
        /// </summary>
        private EmployeeFound[] MatchWithEmployee(Employee aEmployeeData, wsr_Isir2.isirWsCuzkData[] aIsirData, wsr_Isir2.isirWsCuzkStatus aIsirStatus)
        {
            List<EmployeeFound> resultFounds = new List<EmployeeFound>();
            wsr_Isir2.isirWsCuzkData[] array = aIsirData;
            foreach (wsr_Isir2.isirWsCuzkData isirData in array)
            {
                int founded = 0;
                if (aEmployeeData.rc == isirData.rc)
                {
                    timeMonitor.Start("Je shoda: rodné číslo | <" + aEmployeeData.rc + ">");
                    timeMonitor.Stop();
                    EmployeeFound employeeFound = new EmployeeFound
                    {
                        isirData = isirData,
                        shodaSeZamestnancem = 1
                    };
                    resultFounds.Add(employeeFound);
                    continue;
                }
                if (!string.IsNullOrEmpty(aEmployeeData.rc) && !string.IsNullOrEmpty(isirData.rc))
                {
                    // founded is still 0 here, so the message lists no criteria.
                    timeMonitor.Start("Není shoda RČ s ISIR: " + GetStringRelevanceResult(founded) + " | <" + aEmployeeData.rc + ">");
                    timeMonitor.Stop();
                    continue;
                }
                if (ToLower(aEmployeeData.prijmeni) == ToLower(isirData.nazevOsoby))
                {
                    founded += 2;
                }
                if (ToLower(aEmployeeData.jmeno) == ToLower(isirData.jmeno))
                {
                    founded += 4;
                }
                // Both name bits are needed. A surname-only match (2) is logged and skipped.
                if ((founded & 4) != 4 || (founded & 2) != 2)
                {
                    string vJmeno = isirData.jmeno ?? "";
                    string vPrijmeni = isirData.nazevOsoby ?? "";
                    timeMonitor.Start("Není shoda: " + GetStringRelevanceResult(founded) + " | <" + aEmployeeData.jmeno + " " + aEmployeeData.prijmeni + " X " + vJmeno + " " + vPrijmeni + ">");
                    timeMonitor.Stop();
                    continue;
                }
                DateTime? datumNarozeni = aEmployeeData.datumNarozeni;
                // True only when the employee has a birth date equal to the date part of the
                // service's date. A null date never scores.
                if (datumNarozeni.HasValue ? datumNarozeni.HasValue ? datumNarozeni.GetValueOrDefault() == isirData.datumNarozeni.Date : true : false)
                {
                    founded += 8;
                }
                // PSČ is compared as-is, without lowercasing.
                if (aEmployeeData.tr_psc == isirData.psc)
                {
                    founded += 16;
                }
                if (ToLower(aEmployeeData.tr_misto) == ToLower(isirData.mesto))
                {
                    founded += 64;
                }
                // Requires a non-empty employee street, so two empty streets do not count. City
                // and house number have no such guard: two empty cities still add 64.
                if (ToLower(aEmployeeData.tr_ulice) == ToLower(isirData.ulice) && !string.IsNullOrEmpty(aEmployeeData.tr_ulice))
                {
                    founded += 128;
                }
                if (ToLower(aEmployeeData.tr_cislo) == ToLower(isirData.cisloPopisne))
                {
                    founded += 32;
                }
                // Only birth date, PSČ or city can turn a name match into a hit.
                if ((founded & 0x10) == 16 || (founded & 0x40) == 64 || (founded & 8) == 8)
                {
                    timeMonitor.Start("Je shoda: " + GetStringRelevanceResult(founded) + " | <" + aEmployeeData.rc + ">");
                    timeMonitor.Stop();
                    EmployeeFound employeeFound2 = new EmployeeFound
                    {
                        isirData = isirData,
                        shodaSeZamestnancem = founded
                    };
                    resultFounds.Add(employeeFound2);
                }
            }
            return resultFounds.ToArray();
        }

        /// <summary>
        /// Appends one comma-separated UTF-8 line per service record, combining employee identity,
        /// the service's result count and relevance, and the record's name and address fields. The
        /// file is opened and closed for each line.
        /// </summary>
        private void WriteIsirData(wsr_Isir2.isirWsCuzkData[] aIsirData, Employee aEmployee, wsr_Isir2.isirWsCuzkStatus aIsirStatus)
        {
            wsr_Isir2.isirWsCuzkData[] array = aIsirData;
            foreach (wsr_Isir2.isirWsCuzkData isirData in array)
            {
                string str = aEmployee.osCislo.ToString();
                str = str + "," + aEmployee.rc + "|" + aEmployee.jmeno + "|" + aEmployee.prijmeni;
                if (aEmployee.datumNarozeni.HasValue)
                {
                    str = str + "|" + aEmployee.datumNarozeni.Value.ToString("d.M.yyyy");
                }
                str = str + "," + aIsirStatus.pocetVysledku.ToString() + "," + aIsirStatus.relevanceVysledku.ToString();
                str = str + "," + isirData.rc + "," + isirData.jmeno + "," + isirData.nazevOsoby;
                str = str + "," + isirData.ulice + "," + isirData.cisloPopisne + "," + isirData.mesto + "," + isirData.psc;
                StreamWriter sw = new StreamWriter("d:\\ISIR_data.csv", append: true, Encoding.UTF8);
                sw.WriteLine(str);
                sw.Close();
            }
        }


        /// <summary>
        /// Inserts each row with its own INSERT and logs the row count first; an empty table is
        /// still logged. A null rc is stored as NULL and a missing datum_zmeny as today. Text
        /// values have their quotes doubled by SqlText.
        /// </summary>
        private void SaveDataToDB(DataTable dtMatchCount)
        {
            timeMonitor.Start("Počet nalezených dlužníků: " + dtMatchCount.Rows.Count.ToString());
            timeMonitor.Stop();
            string str = "";
            foreach (DataRow row in dtMatchCount.Rows)
            {
                string rc = ((row["rc"] == DBNull.Value) ? "NULL" : Data.SqlPrikaz.StringToDbString(row["rc"].ToString()));
                string znacka = SqlText(row["spis_znacka"].ToString());
                string stav = SqlText(row["stav_konkurzu"].ToString());
                string datum = ((row["datum_zmeny"] == DBNull.Value) ? Data.SqlPrikaz.DateTimeToString(DateTime.Now.Date) : Data.SqlPrikaz.DateTimeToString((DateTime)row["datum_zmeny"]));
                string relevance = SqlText(row["relevance_vysl"].ToString());
                str = "INSERT INTO insr_osoba(rc, spis_znacka, datum_zmeny, stav_konkurzu, relevance_vysl)";
                str = str + " VALUES (" + rc + ",'" + znacka + "'," + datum + ",'" + stav + "','" + relevance + "')";
                Data.SqlPrikaz.ExecuteNonQuery(str);
            }
        }

        #endregion public methods

        #region private methods

        /// <summary>
        /// Null becomes "", so null and empty values compare as equal in the matching.
        /// </summary>
        private string ToLower(string aStr)
        {
            if (aStr != null)
            {
                return aStr.ToLower();
            }
            return "";
        }

        /// <summary>
        /// Doubles single quotes for use inside an SQL literal. Null is returned unchanged.
        /// </summary>
        private string SqlText(string aStr)
        {
            if (aStr != null)
            {
                return aStr.Replace("'", "''");
            }
            return aStr;
        }

        /// <summary>
        /// Handler for timeMonitor.OnStop. It writes the monitor and its current message to the
        /// audit.
        /// </summary>
        private void LogTimeDelay()
        {
            InsrAudit auditFile = new InsrAudit();
            auditFile.WriteAuditTimeProcess(timeMonitor, timeMonitor.Message);
        }

        /// <summary>
        /// Keeps the first six characters and zero-fills the rest, so the length is unchanged.
        /// Example: "1234567890" gives "1234560000". Input shorter than six characters gives "".
        /// </summary>
        private string LastProcessNumber(string aRC)
        {
            string result = "";
            if (aRC.Length >= 6)
            {
                result = aRC.Substring(0, 6) + new string('0', aRC.Length - 6);
            }
            return result;
        }

        private TimeSpan GetProcessTime(DateTime aStartTime, DateTime aStopTime)
        {
            return aStopTime - aStartTime;
        }

        /// <summary>
        /// The duration is measured from the startTime property, which GetData also passes as
        /// aStartTime. Formatting through DateTime ticks shows only the part below a day; for
        /// example, 25 hours prints 01:00:00.
        /// </summary>
        private string GetEndProcessText(FinalState aState, DateTime aStartTime, DateTime aEndTime)
        {
            string result = "";
            if (aState == FinalState.success)
            {
                result = "END - ok.";
            }
            else if (aState == FinalState.error)
            {
                result = "END - err.";
            }

            // Doba delby zpracování celé akce
            result = result + " Doba zpracování: " + new DateTime(GetProcessTime(startTime, aEndTime).Ticks).ToString("HH:mm:ss") + ". Počet ověřených osob: " + countProcessEmployees.ToString() + ".";
            return result;
        }

        /// <summary>
        /// Adds the resume condition to the START line only when one is set.
        /// </summary>
        private string GetStartProcessText(string aPodminka)
        {
            new InsrDB();
            string result = "START.";
            if (!string.IsNullOrEmpty(aPodminka))
            {
                result = result + " Podminka: " + aPodminka + ".";
            }
            return result;
        }

        #endregion private methods
    }
}
