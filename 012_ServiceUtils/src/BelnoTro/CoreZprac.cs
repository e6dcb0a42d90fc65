/*
 * Mirrors one change record from the source personnel database into the CORE web service.
 * ZpracujZaznam copies the record into static fields, AsignEntity maps its table name to an
 * Entity, and the Processing* methods choose insert, update or delete from the record's Stav. The
 * Insert, Update and Delete methods read source data through SqlPrikaz, ZdrojZprac and helper
 * classes, then call CoreWS. Every method reads the shared _data and _idZaznamu, so it acts on the
 * record from the latest ZpracujZaznam call and must run only after that call. Contract and
 * department changes cascade into employee activation and deletion, the department links of
 * contracts, and the head employee of each affected department.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using ServiceUtils;
using System.Data;
using AlriDor.Data;
using AlriDor;
using BelnoTro;
using VelreLia.VIV.Core.Service;

namespace BelnoTro
{
    public class CoreZprac
    {

        /// <summary>
        /// The record being processed; ZpracujZaznam overwrites its fields on each call. Podminka
        /// is SQL condition text: several methods paste it verbatim after WHERE, and others split
        /// it to pull a key out. Sloupec, Stare and Nove describe one changed column. OsCislo and
        /// Cislo_pom give the personal number and the contract number.
        /// </summary>
        private static ExportData _data;
        /// <summary>
        /// Identifier of the record being processed. It is set together with _data in ZpracujZaznam
        /// and passed on to every CoreWS call and to MiroRix.InnerAudit.
        /// </summary>
        private static Int64 _idZaznamu;

        #region Práce se zaměstnanci

        /// <summary>
        /// Reads the pracovnici row for _data.OsCislo and copies each non-null column into an
        /// Employee through Zamestnanec.SetData, using the lower-cased column name and the trimmed
        /// text value, then inserts the Employee into CORE. NULL columns are skipped, so the
        /// Employee keeps its default for them. The reader is closed and disposed in finally even
        /// when SetData or the insert throws.
        /// </summary>
        private static void InsertEmployee()
        {
            int os_cislo = _data.OsCislo.Value;
            Employee em = new Employee();
            Zamestnanec zz = new Zamestnanec();
            IDataReader ddr = null;
            try
            {
                // os_cislo is an int, so the condition is a plain number; for example, 1234 gives
                // WHERE os_cislo = 1234.
                ddr = SqlPrikaz.ExecuteReader("SELECT os_cislo, jmeno, prijmeni, titul, titul_za, rodne_cislo " +
                                              " FROM pracovnici WHERE os_cislo = " + os_cislo.ToString(), null);
                while (ddr.Read())
                {
                    for (int i = 0; i < ddr.FieldCount; i++)
                    {
                        string Sloupec = ddr.GetName(i).ToLower();
                        if (!ddr.IsDBNull(i))
                        {
                            string Data = ddr[Sloupec].ToString();
                            em = zz.SetData(Sloupec, Data.Trim(), em);
                        }
                    }
                    CoreWS.InsertEmployee(em, _idZaznamu);
                }
            }
            finally
            {
                if (ddr != null) { if (!ddr.IsClosed) { ddr.Close(); } ddr.Dispose(); }
            }
        }

        // update do tabulky pracovnici
        public static void UpdateEmployee()
        {
            // Applies only the one changed column. It fetches the current CORE record (deleted
            // ones included), sets _data.Sloupec to _data.Nove through Zamestnanec.SetData, and
            // sends the whole object back. It throws wcfException when CORE has no employee with
            // this personal number.
            int os_cislo = _data.OsCislo.Value;
            Zamestnanec zz = new Zamestnanec();
            Employee em = GetEmployeeByPersonalNumber(os_cislo);
            em = zz.SetData(_data.Sloupec, _data.Nove, em);//naplnim objekt aktualizovanym zaznamem
            CoreWS.UpdateEmployee(em, _idZaznamu);
        }

        /// <summary>
        /// Re-enables a CORE employee only when PracovniPomer.MaZamestnanecPracPom_i_budouci
        /// returns true for the personal number and the CORE record is currently inactive;
        /// otherwise nothing is sent.
        /// </summary>
        public static void ActivateEmployee(int aOsCislo)
        {
            PracovniPomer pp = new PracovniPomer();

            if (pp.MaZamestnanecPracPom_i_budouci(aOsCislo))
            {
                Employee lEmp = GetEmployeeByPersonalNumber(aOsCislo);
                if (!lEmp.IsActive)
                {   
                    lEmp.IsActive = true;
                    CoreWS.UpdateEmployee(lEmp, _idZaznamu);
                }
            }            
        }

        /// <summary>
        /// Deletes in CORE only while the employee is active, so repeating the delete for the same
        /// personal number sends nothing. The lookup includes deleted records, so it throws only
        /// when CORE has no record at all for _data.OsCislo.
        /// </summary>
        public static void DeleteEmployee()
        {
            Employee em = GetEmployeeByPersonalNumber(_data.OsCislo.Value);            
            if (em.IsActive)
            {
                CoreWS.DeleteEmployee(em.EmployeeID, _idZaznamu);
            }
        }

        /// <summary>
        /// Searches by personal number, deleted records included, and returns the first match. With
        /// no match it throws wcfException, and UpdateDepartmentIDForContracts recognizes that
        /// exception by the start of its message, so this text and the one there must stay in step.
        /// </summary>
        public static Employee GetEmployeeByPersonalNumber(int os_cislo)
        {
            EmployeeSearchCriteria sc = new EmployeeSearchCriteria();
            sc.ByPersonalNumber = true;
            sc.PersonalNumber = os_cislo;
            sc.IncludeDeleted = true;

            EmployeeList em = CoreWS.GetEmployees(sc, _idZaznamu);
            if (em.Employees.Length < 1)
            {
                throw new BelnoTro.wcfException("V CORE databázi nenalezen odpovídající záznam pro Employee.PersonalNumber = " + os_cislo.ToString());
            }
            return em.Employees[0];
        }

        /// <summary>
        /// Makes the same lookup and throws the same wcfException for a missing employee;
        /// GetContract and UpdateHeadEmployeeID let that exception propagate.
        /// </summary>
        public static int GetEmployeeID(int os_cislo)
        {
            Employee em = GetEmployeeByPersonalNumber(os_cislo);
            return em.EmployeeID;
        }

        #endregion

        #region Práce s pracovními poměry

        /// <summary>
        /// Inserts into CORE each prac_pom row that matches _data.Podminka. For each row it first
        /// activates the employee, then maps the non-null columns through PracovniPomer.SetData
        /// with three special cases: zk_doba is replaced by ZkusDobaMes, datum_ukonc decides
        /// whether the contract has already ended, and id_pracmist is kept for the head refresh.
        /// After the insert, an ended contract is passed to DeleteContract; otherwise the
        /// department heads are refreshed. The employee is deleted when lEmployeeIsActive is false.
        /// </summary>
        public static void InsertContract()
        {
            bool lEmployeeIsActive = true;
            bool lContractIsAbsence = false;
            int? lIntIDPracMist = null;
            VelreLia.VIV.Core.Service.Contract pp = new VelreLia.VIV.Core.Service.Contract();
            PracovniPomer p = new PracovniPomer();

            IDataReader ddr = null;
            try
            {
                ddr = SqlPrikaz.ExecuteReader(@"SELECT os_cislo,
                                         cislo_pom,
                                         datum_nastupu,
                                         datum_skut_nast,
                                         datum_ukonc,
                                         zk_doba,
                                         druh_pom,
                                         doba_uvazku,
                                         id_pracmist,
                                         prac_str
                                         FROM prac_pom WHERE " + _data.Podminka, null);
                while (ddr.Read())
                {
                    int iOsCislo = Convert.ToInt32(ddr["os_cislo"]);
                    short iCisClkPom = Convert.ToInt16(ddr["cislo_pom"]);
                    // Activation runs before the insert, even for a contract that turns out to
                    // have ended.
                    ActivateEmployee(iOsCislo);
                    for (int i = 0; i < ddr.FieldCount; i++)
                    {
                        string Sloupec = ddr.GetName(i).ToLower().Trim();
                        if (!ddr.IsDBNull(i))
                        {
                            string Data = ddr[Sloupec].ToString().Trim();
                            if (Sloupec == "zk_doba")
                            {
                                PracovniPomer ppxz = new PracovniPomer();
                                // The raw zk_doba value is discarded; SetData receives the
                                // ToString text of ZkusDobaMes computed from the personal number
                                // and the contract number.
                                Data = ppxz.ZkusDobaMes(iOsCislo, iCisClkPom).ToString();
                            }
                            if (Sloupec == "datum_ukonc")
                            {
                                DateTime? dtDum = p.DatumUkonceniPracPom(iOsCislo, iCisClkPom);
                                // A comparison with a null DateTime? is false, so a contract
                                // without an end date never counts as ended. For example, an end
                                // date of yesterday makes Today greater than dtDum, so the
                                // contract is inserted and then handed to DeleteContract.
                                if (DateTime.Today.Date > dtDum) { lContractIsAbsence = true; }
                                // Recomputed only when the datum_ukonc column is non-null; with a
                                // NULL column the flag keeps its earlier value.
                                lEmployeeIsActive = p.MaZamestnanecPracPom_i_budouci(iOsCislo);
                            }
                            if (Sloupec == "id_pracmist")
                            {
                                lIntIDPracMist = Convert.ToInt32(Data);
                            }

                            pp = p.SetData(Sloupec, Data, pp);
                        }
                    }
                    CoreWS.InsertContract(pp, _idZaznamu);
                    // The head refresh runs only for a contract that has not ended, and only when
                    // SetData gave the contract a DepartmentID and the row had an id_pracmist.
                    if (lContractIsAbsence)
                    {
                        DeleteContract();                        
                    }
                    else if (pp.DepartmentID != null && lIntIDPracMist != null)
                    {
                        UpdateHeadEmployeeID(lIntIDPracMist.Value);
                    }
                    // DeleteEmployee does nothing if the employee is already inactive in CORE, for
                    // example after DeleteContract removed it.
                    if (!lEmployeeIsActive)
                    {
                        DeleteEmployee();
                    }
                }
            }
            finally
            {
                if (ddr != null) { if (!ddr.IsClosed) { ddr.Close(); } ddr.Dispose(); }
            }
        }
                
        /// <summary>
        /// Applies an absence change or one changed prac_pom column to the CORE contract identified
        /// by _data.OsCislo and _data.Cislo_pom. A missing contract ends the method quietly,
        /// because GetContract has already written the audit entry. Absence records touch only
        /// contracts whose contract type ext code is "1". For prac_pom records, datum_ukonc also
        /// decides whether to delete or reactivate the contract, and a change of position refreshes
        /// the department heads.
        /// </summary>
        public static void UpdateContract()
        {
            string Sloupec = _data.Sloupec;
            string Nove = _data.Nove;
            int OsCislo = _data.OsCislo.Value;
            short Cislo_pom = _data.Cislo_pom.Value;
            DateTime? lPersonalRecordRemovalDate = null;
            DateTime? lPersonalRecordReturnDate = null;
            PracovniPomer p = new PracovniPomer();
            VelreLia.VIV.Core.Service.Contract pp;
            bool isToDalete = false;
            bool isToActivate = false;

            pp = GetContract(OsCislo, Cislo_pom);
            if (pp == null)
            {
                return;
            }
            if (_data.Tabulka == "absence")
            {
                if(pp.ContractTypeID != null)
                {
                    if(GetContractTypeExtCodeByContracTypeID(pp.ContractTypeID.Value) == "1")
                    {
                        // Unless the absence record is being deleted, MimoStav sets both dates
                        // from the condition through its ref parameters. On delete both stay null,
                        // so the two assignments below clear the dates in CORE.
                        if(_data.Stav != ExportItemStav.Smazat) { ZdrojZprac.MimoStav(_data.Podminka, ref lPersonalRecordRemovalDate, ref lPersonalRecordReturnDate); }
                        pp.PersonalRecordRemovalDate = lPersonalRecordRemovalDate;
                        pp.PersonalRecordReturnDate = lPersonalRecordReturnDate;
                        CoreWS.UpdateContract(pp, _idZaznamu);
                        // The position is read from prac_pom, and the heads are recomputed for
                        // each stredisko reached from that position and its subordinate positions.
                        UpdateHeadEmployeeID(Convert.ToInt32(ZdrojZprac.GetHodnotaFromPracPom(OsCislo, Cislo_pom, "id_pracmist")));
                    }
                }                
            }
            if (Sloupec == "zk_doba")
            {
                // zk_doba is recomputed from the source, as in InsertContract, whatever value the
                // record carries in Nove.
                Nove = p.ZkusDobaMes(OsCislo, Cislo_pom).ToString();
            }
            if (_data.Tabulka == "prac_pom")
            {


                #region Řízení výpovědí

                if (Sloupec == "datum_ukonc")
                {
                    // The end date comes from DatumUkonceniPracPom rather than from Nove. A past
                    // date on an active contract marks it for deletion, and today or a future date
                    // on an inactive contract reactivates it. For example, an inactive contract
                    // whose end date moves from last month to next month becomes active and
                    // triggers ActivateEmployee.
                    DateTime? dtDum = p.DatumUkonceniPracPom(OsCislo, Cislo_pom);
                    if (dtDum != null)
                    {
                        if (DateTime.Today.Date > dtDum && pp.IsActive)
                        {
                            isToDalete = true;
                        }
                        else if (DateTime.Today.Date <= dtDum && !pp.IsActive)
                        {
                            pp.IsActive = true;
                            isToActivate = true;
                        }
                    }
                    //Konec řízení výpovědí
                    else
                    {
                        // This else belongs to the dtDum != null test, so it runs when the
                        // contract has no end date, and it reactivates even a contract that is
                        // already active.
                        pp.IsActive = true;
                        isToActivate = true;
                    }
                }

                #endregion

                // The updated contract is stored before DeleteContract runs, because
                // DeleteContract reads the contract from CORE again by personal number and
                // contract number.
                pp = p.SetData(Sloupec, Nove, pp);
                CoreWS.UpdateContract(pp, _idZaznamu);

                // On a change of position, the heads are recomputed for the old position (Stare)
                // and, when it differs, for the new one (Nove). This is skipped when the contract
                // is about to be deleted, because DeleteContract does its own refresh through the
                // job title.
                if(Sloupec == "id_pracmist" && !isToDalete)
                {
                    UpdateHeadEmployeeID(Convert.ToInt32(_data.Stare));
                    if(_data.Stare != _data.Nove)
                    {
                        UpdateHeadEmployeeID(Convert.ToInt32(_data.Nove));
                    }
                }
                if (isToDalete)
                {
                    DeleteContract(); 
                }
                if (isToActivate)
                {
                    if(pp.DepartmentID != null)
                    {
                        if (pp.JobTitleID != null)
                        {
                            JobTitleList jtl = CoreWS.GetJobTitles(new JobTitleSearchCriteria() { JobTitleID = pp.JobTitleID.Value, ByJobTitleID = true }, _idZaznamu);
                            if(jtl.JobTitles.Length > 0)
                            {
                                // JobTitleExtCode holds the position id as text (see
                                // InsertJobTitle), so converting it back gives the id that the
                                // head refresh needs.
                                UpdateHeadEmployeeID(Convert.ToInt32(jtl.JobTitles[0].JobTitleExtCode));
                            }
                        }
                    } 
                    
                    ActivateEmployee(OsCislo);
                }
            }
        }

        /// <summary>
        /// Points each contract listed by ZdrojZprac.GetEmployee_TimerData for prac_str = aStred at
        /// the current CORE department of that stredisko. GetDepartmentID searches without
        /// IncludeDeleted, so after a deletion the id is null and the contracts lose their
        /// department. Only contracts whose DepartmentID actually differs are sent to CORE.
        /// </summary>
        public static void UpdateDepartmentIDForContracts(string aStred)
        {
            int? lIntDepartmentID = GetDepartmentID(aStred);
            DataTable ldt = ZdrojZprac.GetEmployee_TimerData("prac_str", aStred, true);
            foreach (DataRow drr in ldt.Rows)
            {
                decimal ldOsCislo = Convert.ToDecimal(drr["os_cislo"]);
                Int16 liCisKlPom = Convert.ToInt16(drr["cislo_pom"]);
                VelreLia.VIV.Core.Service.Contract pCont = null;
                try
                {
                    pCont = GetContract(Convert.ToInt32(ldOsCislo), liCisKlPom);
                }
                catch (Exception ex)
                {
                    string errorMsg1 = "V CORE databázi nenalezen odpovídající záznam pro Employee.PersonalNumber =";
                    if (ex.Message.Contains(errorMsg1))
                    {
                        MiroRix.InnerAudit(_idZaznamu, ex.Message);
                    }
                    else
                    {
                        throw new wcfException(ex.Message);
                    }
                }

                // pCont stays null both after an audited missing employee and when GetContract
                // finds no contract.
                if (pCont != null)
                {
                    if (pCont.DepartmentID != lIntDepartmentID)
                    {
                        pCont.DepartmentID = lIntDepartmentID;
                        CoreWS.UpdateContract(pCont, _idZaznamu);
                    }
                }
            }
        }

        /// <summary>
        /// Deletes the current record's contract in CORE if it is active, then deletes the employee
        /// too when MaZamestnanecPracPom_i_budouci returns false. The head refresh through the job
        /// title runs whether or not anything was deleted, as long as the contract has both a
        /// DepartmentID and a JobTitleID.
        /// </summary>
        public static void DeleteContract()
        {
            int os_cislo = _data.OsCislo.Value;
            VelreLia.VIV.Core.Service.Contract pp = GetContract(os_cislo, _data.Cislo_pom.Value);
            if (pp == null) { return; }
            if (pp.IsActive)
            {
                CoreWS.DeleteContract(pp.ContractID, _idZaznamu);
                PracovniPomer p = new PracovniPomer();
                if (!p.MaZamestnanecPracPom_i_budouci(os_cislo))
                {
                    DeleteEmployee();
                }
            }
            if (pp.DepartmentID != null)
            {
                if (pp.JobTitleID != null)
                {
                    JobTitleList jtl = CoreWS.GetJobTitles(new JobTitleSearchCriteria() { JobTitleID = pp.JobTitleID.Value, ByJobTitleID = true }, _idZaznamu);
                    if (jtl.JobTitles.Length > 0)
                    {
                        UpdateHeadEmployeeID(Convert.ToInt32(jtl.JobTitles[0].JobTitleExtCode));
                    }
                }
            }
        }

        /// <summary>
        /// Resolves the CORE EmployeeID first, which throws wcfException when the employee is
        /// missing. It then searches by employee and contract number, deleted contracts included. A
        /// missing contract is not an error here: it is audited and null is returned, so each
        /// caller checks for null.
        /// </summary>
        public static VelreLia.VIV.Core.Service.Contract GetContract(int os_cislo, short cislo_pom)
        {
            ContractSearchCriteria csc = new ContractSearchCriteria();
            int empId = GetEmployeeID(os_cislo);
            csc.EmployeeID = empId;
            csc.ContractNumber = cislo_pom;
            csc.ByEmployeeID = true;
            csc.ByContractNumber = true;
            csc.IncludeDeleted = true;
            ContractList pp = CoreWS.GetContracts(csc, _idZaznamu);
            if (pp.Contracts.Length < 1)
            {
                MiroRix.InnerAudit(_idZaznamu, "V CORE databázi nenalezen odpovídající záznam pro Contract.ContractNumber = " + cislo_pom.ToString() + " (os_cislo = " + os_cislo.ToString() + ")");
                return null;
            }
            return pp.Contracts[0];
        }

        /// <summary>
        /// Unlike GetContract, deleted contracts are not requested, and an empty result throws
        /// wcfException naming the EmployeeID.
        /// </summary>
        public static ContractList GetContractList(int os_cislo)
        {
            ContractSearchCriteria csc = new ContractSearchCriteria();
            int empId = GetEmployeeID(os_cislo);
            csc.EmployeeID = empId;
            csc.ByEmployeeID = true;
            ContractList cl = CoreWS.GetContracts(csc, _idZaznamu);
            if (cl.Contracts.Length < 1)
            {
                throw new BelnoTro.wcfException("V CORE databázi nenalezen odpovídající záznam pro Contract.EmployeeID = " + empId.ToString());
            }
            return cl;
        }

        /// <summary>
        /// Returns CORE's list unchanged; zero matches give an empty list, not an exception.
        /// </summary>
        public static ContractList GetContractListByJobTitleID(int aJobTitleID)
        {
            ContractSearchCriteria csc = new ContractSearchCriteria();
            csc.JobTitleID = aJobTitleID;
            csc.ByJobTitleID = true;
            return CoreWS.GetContracts(csc, _idZaznamu);
        }


        #endregion

        #region Práce s Druhem pracovního poměru

        /// <summary>
        /// Inserts one CORE contract type for each cis_druh_pom row that matches the condition,
        /// using trimmed uziv_druh as the ext code and trimmed vyznam as the name.
        /// </summary>
        private static void InsertContractType()
        {
            IDataReader ddr = null;
            try
            {
                ddr = SqlPrikaz.ExecuteReader("SELECT uziv_druh, vyznam FROM cis_druh_pom" +
                                              " WHERE " + _data.Podminka, null);
                while (ddr.Read())
                {
                    string sUzivDruh = AlriDor.Data.GetNullOrData.GetString(ddr, "uziv_druh");
                    string sVyznam = AlriDor.Data.GetNullOrData.GetString(ddr, "vyznam");
                    CoreWS.InsertContractType(new ContractType() 
                    { 
                        ContractTypeExtCode = sUzivDruh.Trim(),
                        ContractTypeName = sVyznam.Trim()
                    }, _idZaznamu); 
                }
            }
            finally
            {
                if (ddr != null) { if (!ddr.IsClosed) { ddr.Close(); } ddr.Dispose(); }
            }
        }

        // UpdateContractType
        private static void UpdateContractType()
        {
            // DruhPracPomeru.GetID takes the code from the condition. The type is fetched by that
            // code, and wcfException is thrown when it is absent. One column is then set from Nove
            // and the whole type is written back.
            DruhPracPomeru dpp = new DruhPracPomeru();
            VelreLia.VIV.Core.Service.ContractType cont = GetContractTypeByContractTypeExtCode(dpp.GetID(_data.Podminka));
            cont = dpp.SetData(_data.Sloupec, _data.Nove, cont);
            CoreWS.UpdateContractType(cont, _idZaznamu);
        }

        private static void DeleteContractType()
        {
            // Takes the text between the first two single quotes. For example, uziv_druh='A1'
            // splits into uziv_druh=, A1 and an empty tail, giving A1; a condition without a quote
            // makes index 1 out of range.
            string sPodminka = _data.Podminka.Split('\'')[1];
            CoreWS.DeleteContractType(GetContractTypeID(sPodminka), _idZaznamu);
        }

        /// <summary>
        /// Trims the code, searches without IncludeDeleted, and returns the first match; no match
        /// throws wcfException.
        /// </summary>
        public static ContractType GetContractTypeByContractTypeExtCode(string uzivDruh)
        {
            ContractTypeSearchCriteria ctsc = new ContractTypeSearchCriteria();
            ctsc.ByContractTypeExtCode = true;
            ctsc.ContractTypeExtCode = uzivDruh.Trim();
            ContractTypeList ct = CoreWS.GetContractTypes(ctsc, _idZaznamu);
            if (ct.ContractTypes.Length < 1)
            {
                throw new BelnoTro.wcfException("V CORE databázi nenalezen odpovídající záznam pro ContractType.ContractTypeExtCode = " + uzivDruh.Trim());
            }
            return ct.ContractTypes[0];
        }

        public static int GetContractTypeID(string uzivDruh)
        {
            ContractType ct = GetContractTypeByContractTypeExtCode(uzivDruh);
            return ct.ContractTypeID;
        }

        /// <summary>
        /// Returns the ext code trimmed, so UpdateContract can compare it with "1" directly.
        /// </summary>
        public static string GetContractTypeExtCodeByContracTypeID(int aContractTypeID)
        {
            ContractTypeSearchCriteria ctsc = new ContractTypeSearchCriteria();
            ctsc.ByContractTypeID = true;
            ctsc.ContractTypeID = aContractTypeID;
            ContractTypeList cList = CoreWS.GetContractTypes(ctsc, _idZaznamu);
            if (cList.ContractTypes.Length < 1)
            {
                throw new BelnoTro.wcfException("V CORE databázi nenalezen odpovídající záznam pro ContractType.ContractTypeID = " + aContractTypeID.ToString());
            }
            return cList.ContractTypes[0].ContractTypeExtCode.Trim();
        }
        #endregion

        #region Práce s Organizační jednotkou

        /// <summary>
        /// Creates or revives the CORE department for a stredisko. A blank stredisko throws
        /// wcfException naming the position's number. If CORE already has the code, deleted ones
        /// included, the first match is set active and its derived fields are recomputed through
        /// UpdateDepartment; otherwise a new department is built from the same sources and
        /// inserted. Contracts are repointed last in both branches, because
        /// UpdateDepartmentIDForContracts finds the department only once it is active or inserted.
        /// </summary>
        private static void InsertDepartment(string aStred, int aIdPracMist)
        {
            if (string.IsNullOrWhiteSpace(aStred))
            {
                AlriDor.PracovniMista.PracMisto pm = new AlriDor.PracovniMista.PracMisto(aIdPracMist);
                throw new wcfException( "Pracovnímu místu č. " + pm.Cislo + " není přiřazena vlastnost 'Středisko'!" );
            }
            Department lDept = new Department();
            DepartmentList lDL = GetDepartmentByCode(aStred, true);
            if (lDL.Departments.Length != 0)
            {
                lDept = lDL.Departments[0];      
                lDept.IsActive = true;
                UpdateDepartment(lDept, aIdPracMist);
                UpdateDepartmentIDForContracts(aStred);
            }
            else
            {
                Department d = new Department();
                Systemizace sys = new Systemizace();
                d.DepartmentCode = aStred;
                d.DepartmentNumber = ZdrojZprac.CisloOrgJednotky(aStred);
                d.DepartmentName = ZdrojZprac.DejNazevStrediska(aStred);
                d.DepartmentTypeID = sys.TypOrgJednotky(aStred);
                d.SuperiorDepartmentID = GetSuperiorDepartmentTypeID(aIdPracMist);
                d.HeadEmployeeID = GetHeadEmployeeID(aStred);
                d.CostCenter = ZdrojZprac.GetNakladoveStredisko(aStred);
                CoreWS.InsertDepartment(d, _idZaznamu);
                UpdateDepartmentIDForContracts(aStred);
            }
        }

        private static void UpdateDepartment(string aStred, int aIdPracMist)
        {
            // Does nothing when CORE has no department with this code, deleted ones included.
            DepartmentList lDL = GetDepartmentByCode(aStred, true);
            if(lDL.Departments.Length != 0)
            {
                UpdateDepartment(lDL.Departments[0], aIdPracMist);
            }
        }

        private static void UpdateDepartment(string aStred)
        {
            // The first position listed for the trimmed stredisko serves as the base for the
            // superior department; with no position, nothing is updated.
            List<int> lLIntIdPracMist = ZdrojZprac.ListPracMistFromSystemizace_Stredisko(aStred.Trim());
            if (lLIntIdPracMist.Count > 0)
            {
                UpdateDepartment(aStred, lLIntIdPracMist[0]);
            }
        }        

        private static void UpdateDepartment(VelreLia.VIV.Core.Service.Department aDepartment, int aIdPracMist)
        {
            // Overwrites the number, name, type, superior department, head and cost center from
            // the source data and sends the department to CORE. Other fields, such as the IsActive
            // set by InsertDepartment, keep whatever the passed object holds. GetHeadEmployeeID
            // throws wcfException if the head has no CORE employee.
            Systemizace sys = new Systemizace();
            Department d = aDepartment;
            string strDepCode = d.DepartmentCode;
            d.DepartmentNumber = ZdrojZprac.CisloOrgJednotky(strDepCode);
            d.DepartmentName = ZdrojZprac.DejNazevStrediska(strDepCode);
            d.DepartmentTypeID = sys.TypOrgJednotky(strDepCode);
            d.SuperiorDepartmentID = GetSuperiorDepartmentTypeID(aIdPracMist);
            d.HeadEmployeeID = GetHeadEmployeeID(strDepCode);
            d.CostCenter = ZdrojZprac.GetNakladoveStredisko(strDepCode);
            CoreWS.UpdateDepartment(d, _idZaznamu);
        }

        private static void ProcessingDepartmentFromSystemizace()
        {
            // Updates react only to datum_od or datum_do. A hit from IdPracMistFromSystemizace
            // with true inserts or revives the department of the position's stredisko. A miss
            // retries with false, then updates the department if the stredisko is still in
            // systemizace and deletes it otherwise. Additions go straight to InsertDepartment. In
            // each branch an empty stredisko ends the processing without any change.
            if (_data.Stav == ExportItemStav.Aktualizovat)
            {
                if (_data.Sloupec == "datum_od" || _data.Sloupec == "datum_do")
                {
                    int? lIntIdPracMist = ZdrojZprac.IdPracMistFromSystemizace(_data.Podminka, true);
                    if (lIntIdPracMist == null)
                    {
                        lIntIdPracMist = ZdrojZprac.IdPracMistFromSystemizace(_data.Podminka, false);
                        if (lIntIdPracMist == null) { return; }
                        string strStredisko = ZdrojZprac.StrediskoFromPracMistAtrib(lIntIdPracMist.Value);
                        if (strStredisko == "") { return; }
                        if (ZdrojZprac.IsStredInSystemizace(strStredisko))
                        {
                            UpdateDepartment(strStredisko, lIntIdPracMist.Value);
                        }
                        else
                        {
                            DeleteDepartment(strStredisko, true);
                        }
                    }
                    else
                    {                        
                        string strStredisko = ZdrojZprac.StrediskoFromPracMistAtrib(lIntIdPracMist.Value);
                        if (strStredisko == "") { return; }
                        InsertDepartment(strStredisko, lIntIdPracMist.Value);
                    }

                }
            }
            else if (_data.Stav == ExportItemStav.Pridat)
            {
                int? lIntIdPracMist = ZdrojZprac.IdPracMistFromSystemizace(_data.Podminka, true);
                if (lIntIdPracMist == null) { return; }
                string strStredisko = ZdrojZprac.StrediskoFromPracMistAtrib(lIntIdPracMist.Value);
                if (strStredisko == "") { return; }
                InsertDepartment(strStredisko, lIntIdPracMist.Value);
            }
            else if (_data.Stav == ExportItemStav.Smazat)
            {
                int lIntPracMist = 0;
                string lStrPracMist = string.Empty;
                int? lIntIdPracMist;
                // A condition without a parsable id_pracmist throws a plain Exception, which
                // ZpracujZaznam does not catch, so it reaches the caller of ZpracujZaznam.
                if (ZdrojZprac.GetValueFromDbarchCondition(_data.Podminka, "id_pracmist", out lStrPracMist) && int.TryParse(lStrPracMist, out lIntPracMist)) { lIntIdPracMist = lIntPracMist;}
                else { throw new Exception("Nenalezeno id_pracmist."); }
                
                string strStredisko = ZdrojZprac.StrediskoFromPracMistAtrib(lIntIdPracMist.Value);
                if (strStredisko == "") { return; }
                DeleteDepartment(strStredisko, true);
            }            
        }

        private static void ProcessingDepartmentFromPracMistAtrib()
        {
            //1 = vedouci pracoviste
            //60 = stredisko
            string strCisAtributu = ZdrojZprac.CisAtributuFromPracMistAtrib(_data.Podminka);

            int? iIdPracMist;
            // The position id is the second token after splitting on '=' and space. For example,
            // id_pracmist=15 followed by a space gives the tokens id_pracmist and 15; with a space
            // before '=', the second token is empty and Int32.Parse throws FormatException.
            string[] ID_PracMist = _data.Podminka.Split(new char[] { '=', ' ' });
            iIdPracMist = Int32.Parse(ID_PracMist[1]);

            string strStredisko = ZdrojZprac.StrediskoFromPracMistAtrib(iIdPracMist.Value);

            // Only a change to the hodnota column, or a record without a column, goes on past this
            // point.
            if (((_data.Sloupec != "hodnota") && (!string.IsNullOrEmpty(_data.Sloupec)))) { return; }

            if(strCisAtributu == "1")
            {
                if(_data.Stav == ExportItemStav.Pridat)
                {
                    iIdPracMist = ZdrojZprac.IdPracMistFromSystemizace(iIdPracMist.Value, true);
                    if (iIdPracMist == null) { return; }

                    // An existing department found without IncludeDeleted stops the addition, so a
                    // repeated addition inserts nothing.
                    if (GetDepartmentID(strStredisko) != null) { return; }
                    InsertDepartment(strStredisko, iIdPracMist.Value);
                }
                if (_data.Stav == ExportItemStav.Aktualizovat)
                {
                    iIdPracMist = ZdrojZprac.IdPracMistFromSystemizace(iIdPracMist.Value, true);
                    if (iIdPracMist == null) { return; }

                    if (!string.IsNullOrEmpty(_data.Nove))
                    {
                        // Here Nove is the new stredisko value, and it is inserted or revived
                        // before Stare is handled.
                        InsertDepartment(_data.Nove, iIdPracMist.Value);
                    }

                    if (!string.IsNullOrEmpty(_data.Stare))
                    {
                        //if something not changed
                        if (DeleteDepartment(_data.Stare, false) == false)
                        {
                            UpdateDepartment(_data.Stare);
                            if (GetDepartmentID(_data.Stare) != null)
                            {
                                //editace "vedoucí pracoviště" v atributech - vedoucí orgjednotky se musí přiřadit do nadřízené jednotky
                                if (ZdrojZprac.JeVedouciMisto(iIdPracMist.Value))
                                {
                                    int? lIntIdStredisko = GetDepartmentID(strStredisko);
                                    DepartmentList dl;

                                    dl = GetDepartmentByCode(_data.Stare, false);
                                    if (dl != null)
                                    {
                                        foreach (Department dd in dl.Departments)
                                        {
                                            Department d = dd;
                                            d.SuperiorDepartmentID = lIntIdStredisko;
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
                if (_data.Stav == ExportItemStav.Smazat)
                {
                    iIdPracMist = ZdrojZprac.IdPracMistFromSystemizace(iIdPracMist.Value, true);
                    if (iIdPracMist == null) { return; }

                    if (!ZdrojZprac.IsStredInSystemizace(strStredisko))
                    {
                        DeleteDepartment(strStredisko, true);
                    }
                }
            }
            else if (strCisAtributu == "60")
            {
                // Recomputes the heads of the position's stredisko and of the strediskos of its
                // subordinate positions.
                UpdateHeadEmployeeID(iIdPracMist.Value);
            }
        }

        private static void ProcessingDepartmentFromStred()
        {
            // The stredisko is the first single-quoted value in the condition. On update, a nazev
            // change copies Nove into DepartmentName and a skup_str change recomputes CostCenter;
            // the department is sent back for any column, but only if the lookup without deleted
            // ones finds it. On delete, DeleteDepartment removes it only once the stredisko has
            // also left systemizace.
            string strStredisko = _data.Podminka.Split('\'')[1];            
            string strNazev = _data.Sloupec;
            if (_data.Stav == ExportItemStav.Aktualizovat)
            {
                DepartmentList dl = GetDepartmentByCode(strStredisko, false );
                if (dl.Departments.Length != 0)
                {
                    Department d = dl.Departments[0];
                    
                    if(strNazev == "nazev")
                    {
                        d.DepartmentName = _data.Nove;
                    }
                    if (strNazev == "skup_str")
                    {
                        d.CostCenter = ZdrojZprac.GetNakladoveStredisko(strStredisko);
                    }

                    CoreWS.UpdateDepartment(d, _idZaznamu);
                }
            }
            else if(_data.Stav == ExportItemStav.Smazat)
            {
                DeleteDepartment(strStredisko, false);
            }
        }

        private static void ProcessingDepartmentFromSkupStred()
        {
            // Writes a cost center to the CORE department of each stred row that matches the
            // condition, deleted departments included. GetNakladoveStredisko is called only until
            // a row yields a non-empty value, and that value is then reused for all later rows.
            string lStrSql = @"SELECT str FROM stred WHERE " + _data.Podminka;
            string strSkupStred = "";
            IDataReader ddr = null;
            try
            {
                ddr = SqlPrikaz.ExecuteReader(lStrSql, null);
                while (ddr.Read())
                {
                    string strStredisko = AlriDor.Data.GetNullOrData.GetString(ddr, "str");
                    if (strSkupStred == "") { strSkupStred = ZdrojZprac.GetNakladoveStredisko(strStredisko); }
                    if(strStredisko != null)
                    {
                        DepartmentList dl = GetDepartmentByCode(strStredisko, true);
                        if (dl.Departments.Length != 0)
                        {
                            Department d = dl.Departments[0];
                            d.CostCenter = strSkupStred;
                            CoreWS.UpdateDepartment(d, _idZaznamu);
                        }
                    }                    
                }
            }
            finally
            {
                if (ddr != null) { if (!ddr.IsClosed) { ddr.Close(); } ddr.Dispose(); }
            }
        }

        private static void UpdateHeadEmployeeID(int aIDPracMist)
        {
            // Takes the given position plus those from GetSubordinatePMForUpdateHeadEmployee, maps
            // each to its stredisko, and recomputes the head of each distinct non-empty stredisko
            // once. For example, positions with strediskos A, A and empty lead to a single
            // refresh, of A.
            PracovniMisto pm = new PracovniMisto();
            List<int> ids = new List<int>();
            ids = pm.GetSubordinatePMForUpdateHeadEmployee(aIDPracMist);
            ids.Add(aIDPracMist);
            List<string> lLstrStredisko = new List<string>();
            foreach (double d in ids)
            {
                string strStred = ZdrojZprac.StrediskoFromPracMistAtrib((Int32)d);
                // Null and empty strediskos both become "", so they are counted once and never
                // refreshed.
                if (string.IsNullOrEmpty(strStred)) { strStred = ""; }
                if (!lLstrStredisko.Contains(strStred))
                {
                    lLstrStredisko.Add(strStred);
                    if (strStred != "")
                    {
                        UpdateHeadEmployeeID(strStred);
                    }
                }
            }

        }

        private static void UpdateHeadEmployeeID(string aStred)
        {
            // Syncs the department's HeadEmployeeID with the head personal number that
            // Systemizace.VedouciZamestnanec returns. The current head is turned back into a
            // personal number through an EmployeeID search, and the department is written only
            // when the two differ. The department is looked up without IncludeDeleted.
            if (string.IsNullOrEmpty(aStred)) { return; }
            Systemizace sys = new Systemizace();
            string strStred = aStred;
            decimal? dceProvedlaOs = sys.VedouciZamestnanec(strStred, null, null);
            int? lIntPersonalNumber = null;
            DepartmentList dl = GetDepartmentByCode(aStred, false);
            if (dl.Departments.Length != 0)
            {
                Department d = dl.Departments[0];
                int? lIntEmployeeID = d.HeadEmployeeID;
                if (lIntEmployeeID != null)
                {
                    EmployeeSearchCriteria esc = new EmployeeSearchCriteria();
                    esc.EmployeeID = d.HeadEmployeeID.Value;
                    esc.ByEmployeeID = true;
                    EmployeeList em = CoreWS.GetEmployees(esc, _idZaznamu);
                    // If the current head is not found by EmployeeID, the department is treated as
                    // having no head.
                    if(em.Employees.Length != 0)
                    {
                        Employee e = em.Employees[0];
                        lIntPersonalNumber = e.PersonalNumber;
                    }
                }

                // This is a lifted comparison of decimal? with int?, so two nulls count as equal
                // and nothing is written. For example, systemizace 1234 against a CORE head of
                // 1200 differ, so GetEmployeeID(1234) becomes the new HeadEmployeeID; a null from
                // systemizace clears the head.
                if (dceProvedlaOs != lIntPersonalNumber)
                {
                    // The variable now holds the CORE EmployeeID; GetEmployeeID throws
                    // wcfException if the personal number has no CORE employee.
                    if (dceProvedlaOs != null) { dceProvedlaOs = GetEmployeeID((int)dceProvedlaOs); }
                    d.HeadEmployeeID = (int?)dceProvedlaOs;
                    CoreWS.UpdateDepartment(d, _idZaznamu);                  
                }
            }
        }

        private static bool DeleteDepartment(string aStred, bool ab_UpdateDepartment)
        {
            // Returns true exactly when the stredisko no longer appears in systemizace, whether or
            // not CORE had a department to delete. In that case a department found without
            // IncludeDeleted is deleted and its contracts are repointed, which leaves them without
            // a department. Otherwise nothing is deleted, and the department is refreshed when
            // ab_UpdateDepartment is true.
            bool lb_return = false;
            Systemizace sys = new Systemizace();
            if (!ZdrojZprac.IsStredInSystemizace(aStred))
            {
                lb_return = true;
                int? lintDepartmentId = GetDepartmentID(aStred);
                if (lintDepartmentId != null)
                {
                    CoreWS.DeleteDepartment(lintDepartmentId.Value, _idZaznamu);
                    UpdateDepartmentIDForContracts(aStred);
                }
            }
            else
            {
                if (ab_UpdateDepartment == true)
                {
                    UpdateDepartment(aStred);
                }
            }
            return lb_return;
        }

        private static int? GetSuperiorDepartmentTypeID(int aIdPracmist)
        {
            // Returns the DepartmentID of the department whose code NadrizenaOrgJednotka puts into
            // the node for this position, or null when no department with that code is found
            // without IncludeDeleted.
            int? liRetInt = null;
            Systemizace sys = new Systemizace();
            ZdrojZprac.SystNode node = new ZdrojZprac.SystNode();
            node.Stredisko = "";
            node.IdPracMist = aIdPracmist;
            node = ZdrojZprac.NadrizenaOrgJednotka(node);
            DepartmentList dl = GetDepartmentByCode(node.Stredisko, false);
            if (dl.Departments.Length != 0)
            {
                Department d = dl.Departments[0];
                liRetInt = d.DepartmentID;
            }
            return liRetInt;
        }

        private static int? GetHeadEmployeeID(string aStredisko)
        {
            // Returns null for an empty code or when VedouciZamestnanec gives no head; otherwise
            // it resolves the head's personal number to the CORE EmployeeID, throwing wcfException
            // if there is none.
            int? liRetInt = null;
            if (string.IsNullOrEmpty(aStredisko)) { return liRetInt; }
            Systemizace sys = new Systemizace();
            decimal? dceProvedlaOs = sys.VedouciZamestnanec(aStredisko, null, null);
            if (dceProvedlaOs != null)
            {
                Employee e = GetEmployeeByPersonalNumber((Int32)dceProvedlaOs);
                liRetInt = e.EmployeeID;
            }
            return liRetInt;
        }        

        public static int? GetDepartmentID(string stredisko)
        {
            // Searches without IncludeDeleted and returns the first match's id, or null when none
            // is found; InsertDepartment, DeleteDepartment and the contract repointing depend on
            // that null.
            int? iRet = null;
            DepartmentSearchCriteria dsc = new DepartmentSearchCriteria();
            dsc.DepartmentCode = stredisko;
            dsc.ByDepartmentCode = true;
            DepartmentList dl = CoreWS.GetDepartments(dsc, _idZaznamu);
            if(dl.Departments.Length >= 1)
            {
                Department d = dl.Departments[0];
                iRet = d.DepartmentID;
            }
            return iRet;
        }

        public static DepartmentList GetDepartmentByCode(string aStred, bool aIncludeDeleted)
        {
            // Returns CORE's list as is, possibly empty; IncludeDeleted is set only on request,
            // and callers take Departments[0] as the match.
            DepartmentSearchCriteria dsc = new DepartmentSearchCriteria();
            
            dsc.DepartmentCode = aStred;
            dsc.ByDepartmentCode = true;
            if(aIncludeDeleted)
            {
                dsc.IncludeDeleted = true;
            }
            return CoreWS.GetDepartments(dsc, _idZaznamu);
        }


        #endregion

        #region Práce s pracovníma místama

        private static void InsertJobTitle()
        {
            // Inserts a CORE job title for each prac_mist row that matches the condition, storing
            // the position id as text in JobTitleExtCode. The first column is unboxed directly to
            // Int32. A row with systemovy_typ 0 returns from the method, so later rows are not
            // inserted, while a NULL systemovy_typ does not stop the loop.
            IDataReader ddr = null;
            try
            {
                ddr = SqlPrikaz.ExecuteReader(@"SELECT id_pracmist, 
                                                naz_pracmist,
                                                systemovy_typ
                                                FROM prac_mist WHERE " + _data.Podminka, null);
                while (ddr.Read())
                {
                    int iPracMist = (Int32)ddr[0];
                    string sNazev = AlriDor.Data.GetNullOrData.GetString(ddr, "naz_pracmist");
                    int? iSysTyp = AlriDor.Data.GetNullOrData.GetInt32(ddr, "systemovy_typ");
                    if(iSysTyp == 0) { return; }
                    CoreWS.InsertJobTitle(new JobTitle()
                    {
                        JobTitleExtCode = iPracMist.ToString(),
                        JobTitleName = sNazev.Trim()
                    }, _idZaznamu);                    
                }
            }
            finally
            {
                if(ddr != null) { if (!ddr.IsClosed) { ddr.Close(); } ddr.Dispose(); }
            }
        }
        
        private static void UpdateJobTitle()
        {
            // Removing the id_pracmist= prefix must leave a parsable int; for example,
            // id_pracmist=57 gives 57. A missing job title returns quietly after the audit entry
            // in GetJobTitleByJobTitleExtCode.
            JobTitle jt = GetJobTitleByJobTitleExtCode(Int32.Parse(_data.Podminka.Replace("id_pracmist=", "")));
            if (jt == null) { return; }
            PracovniMisto pm = new PracovniMisto();
            jt = pm.SetData(_data.Sloupec, _data.Nove, jt);
            CoreWS.UpdateJobTitle(jt, _idZaznamu);
        }

        private static void DeleteJobtitle()
        {
            // Uses the same parsing and the same quiet return as UpdateJobTitle.
            JobTitle jt = GetJobTitleByJobTitleExtCode(Int32.Parse(_data.Podminka.Replace("id_pracmist=", "")));
            if (jt == null) { return; }
            CoreWS.DeleteJobTitle(jt.JobTitleID, _idZaznamu);
        }

        public static JobTitle GetJobTitleByJobTitleExtCode(int id_pracmist)
        {
            // Searches by the id as text, matching how InsertJobTitle stores it; a miss is audited
            // and null is returned rather than thrown.
            JobTitleSearchCriteria jtsc = new JobTitleSearchCriteria();
            jtsc.ByJobTitleExtCode = true;
            jtsc.JobTitleExtCode = id_pracmist.ToString();
            JobTitleList jt = CoreWS.GetJobTitles(jtsc, _idZaznamu);
            if (jt.JobTitles.Length < 1)
            {
                MiroRix.InnerAudit(_idZaznamu, "V CORE databázi nenalezen odpovídající záznam pro JobTitle.JobTitleExtCode = " + id_pracmist.ToString());
                return null;
            }
            return jt.JobTitles[0];
        }

        #endregion

        #region Délka úvazku

        private static void InsertWorkLoadType()
        {
            // Inserts one CORE workload type for each univ_cisel row that matches the condition,
            // with trimmed cislo as the ext code and trimmed vyznam as the name.
            string sCislo = "";
            string sVyznam = "";
            IDataReader ddr = null;
            try
            {
                ddr = SqlPrikaz.ExecuteReader(@"SELECT cislo, vyznam FROM univ_cisel" +
                                               " WHERE " + _data.Podminka, null);
                while (ddr.Read())
                {
                    sCislo = AlriDor.Data.GetNullOrData.GetString(ddr, "cislo");
                    sVyznam = AlriDor.Data.GetNullOrData.GetString(ddr, "vyznam");
                    CoreWS.InsertWorkLoadType(new WorkLoadType() 
                    { 
                        WorkLoadTypeExtCode = sCislo.Trim(), 
                        WorkLoadTypeName = sVyznam.Trim() 
                    }, _idZaznamu);                    
                }
            }
            finally
            {
                if (ddr != null) { if (!ddr.IsClosed) { ddr.Close(); } ddr.Dispose(); }
            }
        }

        // UpdateWorkLoadType
        private static void UpdateWorkLoadType()
        {
            // DelkaUvazku.GetID takes the code from the condition, and the type is fetched, with
            // wcfException if it is missing. One column is then set from Nove and the type is
            // written back.
            DelkaUvazku du = new DelkaUvazku();
            WorkLoadType sys = GetWorkLoadTypeByWorkLoadTypeExtCode(du.GetID(_data.Podminka));
            sys = du.SetData(_data.Sloupec, _data.Nove, sys);
            CoreWS.UpdateWorkLoadType(sys, _idZaznamu);
        }

        private static void DeleteWorkLoadType()
        {
            // The code is the first single-quoted value in the condition, parsed as in
            // DeleteContractType.
            string sPodminka = _data.Podminka.Split('\'')[1];
            CoreWS.DeleteWorkLoadType(GetWorkLoadTypeID(sPodminka), _idZaznamu);
        }

        public static WorkLoadType GetWorkLoadTypeByWorkLoadTypeExtCode(string cislo)
        {
            // Trims the code and returns the first match; no match throws wcfException.
            WorkLoadTypeSearchCriteria wltsc = new WorkLoadTypeSearchCriteria();
            wltsc.ByWorkLoadTypeExtCode = true;
            wltsc.WorkLoadTypeExtCode = cislo.Trim();
            WorkLoadTypeList wlt = CoreWS.GetWorkLoadTypes(wltsc, _idZaznamu);
            if (wlt.WorkLoadTypes.Length < 1)
            {
                throw new BelnoTro.wcfException("V CORE databázi nenalezen odpovídající záznam pro WorkLoadType.WorkLoadTypeExtCode = " + cislo.Trim());
            }
            return wlt.WorkLoadTypes[0];
        }

        public static int GetWorkLoadTypeID(string cislo)
        {
            WorkLoadType wlt = GetWorkLoadTypeByWorkLoadTypeExtCode(cislo);
            return wlt.WorkLoadTypeID;
        }

        #endregion

        //P: přiřazuje strukturu a nastavuje rozcestník vstupu
        public static void AsignEntity()
        {
            // Several tables feed one entity: systemizace, prac_mist_atrib, stred and skup_stred
            // go to Department, and absence goes to Contract. ProcessingDepartment and
            // ProcessingContract then branch on Tabulka again. An unknown table gives Entity.None,
            // which ProcessingEntity skips, so the record ends as OK.
            Entity en = Entity.None;
            switch (_data.Tabulka)
            {
                case "pracovnici":
                    en = Entity.Employee;
                    break;
                case "prac_pom":
                    en = Entity.Contract;
                    break;
                case "prac_mist":
                    en = Entity.JobTitle;
                    break;
                case "cis_druh_pom":
                    en = Entity.ContractType;
                    break;
                case "univ_cisel":
                    en = Entity.WorkLoadType;
                    break;
                case "systemizace":
                    en = Entity.Department;
                    break;
                case "prac_mist_atrib":
                    en = Entity.Department;
                    break;
                case "absence":
                    en = Entity.Contract;
                    break;
                case "stred":
                    en = Entity.Department;
                    break;
                case "skup_stred":
                    en = Entity.Department;
                    break;
                default:
                    en = Entity.None;
                    break;
            }
            ProcessingEntity(en);
        }

        public static void ProcessingEntity(Entity entity)
        {
            switch (entity)
            {
                case Entity.Employee:
                    ProcessingEmployee();
                    break;
                case Entity.Contract:
                    ProcessingContract();
                    break;
                case Entity.ContractType:
                    ProcessingContractType();
                    break;
                case Entity.JobTitle:
                    ProcessingJobTitle();
                    break;
                case Entity.WorkLoadType:
                    ProcessingWorkLoadType();
                    break;
                case Entity.Department:
                    ProcessingDepartment();
                    break;
            }
        }

        #region Zpracování jednotlivých entit

        public static void ProcessingEmployee()
        {
            // A Stav without a case here does nothing.
            switch (_data.Stav)
            {
                case ExportItemStav.Pridat:
                    InsertEmployee();
                    break;
                case ExportItemStav.Aktualizovat:
                    UpdateEmployee();
                    break;
                case ExportItemStav.Smazat:
                    DeleteEmployee();
                    break;
            }
        }

        public static void ProcessingContract()
        {
            // Absence records always go to UpdateContract whatever their Stav, and UpdateContract
            // checks for Smazat itself. A prac_pom update without a column only refreshes heads
            // from the contract's prac_str value.
            if (_data.Tabulka == "absence")
            {
                UpdateContract();
            }
            else
            {
                if(_data.Sloupec == null && _data.Stav ==  ExportItemStav.Aktualizovat)
                {
                    UpdateHeadEmployeeID(ZdrojZprac.GetHodnotaFromPracPom(_data.OsCislo.Value, _data.Cislo_pom.Value, "prac_str"));
                    return;
                }
                switch (_data.Stav)
                {
                    case ExportItemStav.Pridat:
                        InsertContract();
                        break;
                    case ExportItemStav.Aktualizovat:
                        UpdateContract();
                        break;
                    case ExportItemStav.Smazat:
                        DeleteContract();
                        break;
                }
            }
        }

        public static void ProcessingContractType()
        {
            switch (_data.Stav)
            {
                case ExportItemStav.Pridat:
                    InsertContractType();
                    break;
                case ExportItemStav.Aktualizovat:
                    UpdateContractType();
                    break;
                case ExportItemStav.Smazat:
                    DeleteContractType();
                    break;
            }
        }

        public static void ProcessingJobTitle()
        {
            switch (_data.Stav)
            {
                case ExportItemStav.Pridat:
                    InsertJobTitle();
                    break;
                case ExportItemStav.Aktualizovat:
                    UpdateJobTitle();
                    break;
                case ExportItemStav.Smazat:
                    DeleteJobtitle();
                    break;
            }
        }

        public static void ProcessingWorkLoadType()
        {
            switch (_data.Stav)
            {
                case ExportItemStav.Pridat:
                    InsertWorkLoadType();
                    break;
                case ExportItemStav.Aktualizovat:
                    UpdateWorkLoadType();
                    break;
                case ExportItemStav.Smazat:
                    DeleteWorkLoadType();
                    break;
            }
        }

        public static void ProcessingDepartment()
        {
            // skup_stred records are processed only for updates; other tables and Stav values are
            // ignored.
            if(_data.Tabulka == "prac_mist_atrib")
            {
                ProcessingDepartmentFromPracMistAtrib();
            }
            else if(_data.Tabulka == "stred")
            {
                ProcessingDepartmentFromStred();
            }
            else if (_data.Tabulka == "systemizace")
            {
                ProcessingDepartmentFromSystemizace();
            }
            else if (_data.Tabulka == "skup_stred")
            {
                if(_data.Stav == ExportItemStav.Aktualizovat)
                {
                    ProcessingDepartmentFromSkupStred();
                }
            }
        }

        #endregion

        //E: Hlavni metoda pro pripravu dat na ulohu
        public static string ZpracujZaznam(ExportOsCislo data, Int64 aIdZaznamu)
        {
            // Copies the record into the shared _data, narrowing OsCislo to int?, and stores
            // aIdZaznamu before anything reads them. It returns OK, or the error text after
            // writing it to the audit through ArchivZprac.ZapisAudit for CORE faults and
            // wcfException. Timeout and communication failures are rethrown, and other exceptions
            // propagate as well.
            string localstr = "OK";
            _data.OsCislo = (Int32?)data.OsCislo;
            _data.Cislo_pom = data.Cislo_pom;
            _data.Tabulka = data.Tabulka;
            _data.Stav = data.Stav;
            _data.Sloupec = data.Polozky.Sloupec;
            _data.Stare = data.Polozky.Stare;
            _data.Nove = data.Polozky.Nove;
            _data.Podminka = data.Podminka;
            _idZaznamu = aIdZaznamu;
            try
            {
                AsignEntity();
            }   
            catch (System.ServiceModel.FaultException<VelreLia.VIV.Core.Service.ServiceFaultException> e)
            {
                // FaultException<T> is a CommunicationException, so only this earlier catch turns
                // CORE faults into a returned message; the later catch rethrows the remaining
                // communication failures.
                localstr = ("web service vrátil chybu: ");
                localstr = (localstr + ("Exception: Source> " + (e.Detail.Source + "\n")));
                localstr = (localstr + ("Exception: Message> " + e.Detail.Message));                
                ArchivZprac.ZapisAudit("ID: " + aIdZaznamu.ToString() + " | Exception | " + localstr + " | ");
            }
            catch (BelnoTro.wcfException ex)
            {
                ArchivZprac.ZapisAudit("ID: " + aIdZaznamu.ToString() + " | Exception | " + ex.Message + " | ");
                localstr = ex.Message;
            }
            catch (System.TimeoutException)
            {
                throw;
            }
            catch (System.ServiceModel.CommunicationException)
            {
                throw;                
            }
            return localstr;
        }
    }
}
