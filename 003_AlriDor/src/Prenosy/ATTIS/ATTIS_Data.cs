/*
 * Builds the data for an ATTIS transfer from the current day's state of the personnel and
 * systemization tables: persons, work positions, jobs, job types, departments and org-hierarchy
 * nodes. Each public Get method queries the database through SqlPrikaz or the domain classes and
 * maps the rows into Root objects. Two lazily filled caches are shared by all methods: the ids of
 * work positions in today's valid systemization tree, and one occupancy record per contract (or
 * per vacant position) built from them. Department leaders and superior departments are found by
 * walking superior work positions recursively, and hierarchy node ids are built as padded strings.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;
using AlriDor.Ciselniky;
using AlriDor.Data;
using AlriDor.Funkce;
using AlriDor.Personal;
using AlriDor.PracovniMista;
using AlriDor.Systemizace;

namespace AlriDor.Prenosy.ATTIS
{
    /// <summary>
    /// Caches are filled on first use and never reset, so one instance reflects the date of its
    /// first call; create a new instance for a later day.
    /// </summary>
    public class ATTIS_Data
    {

        /// <summary>
        /// Prefixes used inside hierarchy node ids: "2" marks a work position node and "1" marks a
        /// department and the superior part of a work position id.
        /// </summary>
        private const string RNDOD_Systemizace = "2";
        private const string RNDOD_Pracoviste = "1";
        /// <summary>
        /// Zero means not loaded yet; the getter re-queries on every access while the stored value
        /// stays below 1.
        /// </summary>
        private Int32 _idSyst;
        /// <summary>
        /// Occupancy cache, null until the first read of _WpOccupancyList.
        /// </summary>
        private List<WorkPositionOccupancy> _wpOccupancyList;
        /// <summary>
        /// Cached hierarchy position ids; the date passed on the first call to
        /// _GetWorkPositionListInOrgHierarchy fixes the list for the instance.
        /// </summary>
        private List<Int32> _wpIdList;

        public ATTIS_Data()
        {
            _idSyst = 0;
            _wpOccupancyList = null;
            _wpIdList = null;
        }

        /// <summary>
        /// The first access runs _GetWorkPositonOccupancy, which also fills _wpIdList if it is
        /// still empty.
        /// </summary>
        private List<WorkPositionOccupancy> _WpOccupancyList
        {
            get
            {
                if(_wpOccupancyList == null)
                {
                    _wpOccupancyList = _GetWorkPositonOccupancy();
                }

                return _wpOccupancyList;
            }
        }

        private Int32 _IdSyst
        {
            get
            {
                if (_idSyst < 1)
                {
                    DateTime date = DateTime.Today.Date;
                    // Picks a systemization that is not a proposal (navrh = 0) and whose range
                    // covers today, with a null start or end treated as open; 0 is passed as the
                    // fallback result.
                    string cmdText = "SELECT sp.id_systemizace FROM systemiz_podnik sp WHERE sp.navrh = 0 AND (sp.datum_od <= " + SqlPrikaz.DateTimeToString(date) + " OR sp.datum_od IS NULL) AND (sp.datum_do >= " + SqlPrikaz.DateTimeToString(date) + " OR sp.datum_do IS NULL)";
                    _idSyst = SqlPrikaz.ExecuteScalarInt32(cmdText, 0);
                }

                return _idSyst;
            }
        }

        /// <summary>
        /// Returns one RootPerson per personal number whose contract is valid today and whose work
        /// position for that contract is in the hierarchy list; e-mail, phone and state are fetched
        /// per person.
        /// </summary>
        public List<RootPerson> GetPersonList()
        {
            DateTime date = DateTime.Today;
            List<RootPerson> lPerson = new List<RootPerson>();
            // The date only matters if the position id cache is still empty.
            List<int> wpIdList = _GetWorkPositionListInOrgHierarchy(date);

            // A contract counts as valid when it started on or before today and has no end date or
            // ends today or later.
            string cmdText = "SELECT z.os_cislo, z.titul, z.titul_za, z.jmeno, z.prijmeni, z.datum_nastupu, " +
                "z.datum_vystupu, ppv.cislo_pom FROM pracovnici z, prac_pom ppv WHERE z.os_cislo = ppv.os_cislo " +
                "AND ppv.datum_nastupu <= " + SqlPrikaz.ValueToString(date) +
                " AND (ppv.datum_ukonc >= " + SqlPrikaz.ValueToString(date) + " OR ppv.datum_ukonc IS NULL)";

            using (IDataReader ir = SqlPrikaz.ExecuteReader(cmdText))
            {
                while (ir.Read())
                {
                    // os_cislo is expected to be non-null here, since Value on an empty nullable
                    // throws.
                    decimal personalNumber = GetNullOrData.GetDecimal(ir, "os_cislo").Value;
                    // -1 is the fallback when cislo_pom is null.
                    short contractNumber = GetNullOrData.GetInt16(ir, "cislo_pom", -1);
                    int wpOfPerson = Prac_pom.Get_id_mista_den(personalNumber, contractNumber, date);

                    // A person with several valid contracts on listed positions yields one record,
                    // from the first row read; e.g. contracts 1 and 2 of person 1234 both match,
                    // and only the row read first is kept.
                    if (wpIdList.Contains(wpOfPerson) && lPerson.FindAll(x => x.Code == personalNumber.ToString()).Count <= 0)
                    {
                        string firstName = GetNullOrData.GetString(ir, "jmeno", true);
                        string lastName = GetNullOrData.GetString(ir, "prijmeni", true);
                        string title = GetNullOrData.GetString(ir, "titul", true);
                        string titleAfter = GetNullOrData.GetString(ir, "titul_za", true);
                        DateTime? validFrom = GetNullOrData.GetDateTime(ir, "datum_nastupu");
                        DateTime? validTo = GetNullOrData.GetDateTime(ir, "datum_vystupu");

                        RootPerson person = new RootPerson();

                        person.Id = _GetPersonId(personalNumber);
                        person.Code = personalNumber.ToString();
                        person.FirstName = firstName;
                        person.LastName = lastName;
                        person.Title = title;
                        person.TitleAfter = titleAfter;
                        // datum_nastupu must be present, because Value is read without a check.
                        person.ValidFrom = validFrom.Value;
                        person.ValidFromSpecified = true;

                        // ValidTo and its Specified flag are set together and only when a leave
                        // date exists; otherwise both stay at their defaults.
                        if (validTo.HasValue)
                        {
                            person.ValidTo = validTo.Value;
                            person.ValidToSpecified = true;
                        }

                        // Each accepted person costs two extra queries, one for the work e-mail
                        // and one for the work phone.
                        person.Email = _GetPersonEmail(personalNumber);
                        person.PhoneNumber = _GetPersonPhoneNumber(personalNumber);
                        person.State = _GetPersonState(personalNumber);
                        lPerson.Add(person);
                    }
                }
            }

            return lPerson;
        }

        /// <summary>
        /// Reads every prac_mist row of systemovy_typ 3 in id order, skips ids outside the
        /// hierarchy list, and emits one RootWorkPosition per occupancy record of each kept id.
        /// </summary>
        public List<RootWorkPosition> GetWorkPositionList()
        {
            List<RootWorkPosition> lWorkPosition = new List<RootWorkPosition>();
            DateTime date = DateTime.Today;
            List<int> wpIdList = _GetWorkPositionListInOrgHierarchy(date);

            string cmdText = "SELECT pm.id_pracmist, pm.cis_pracmist, pm.naz_pracmist, " +
                "pm.id_predka, pm.datum_od, pm.datum_do FROM prac_mist pm " +
                "WHERE pm.systemovy_typ = 3 ORDER BY pm.id_pracmist";

            using (IDataReader ir = SqlPrikaz.ExecuteReader(cmdText))
            {
                while (ir.Read())
                {
                    // -1 is the fallback id and is not expected in the hierarchy list.
                    Int32 wpId = GetNullOrData.GetInt32(ir, "id_pracmist", -1);

                    if(!wpIdList.Contains(wpId))
                    {
                        continue;
                    }

                    string code = GetNullOrData.GetString(ir, "cis_pracmist", true);
                    string name = GetNullOrData.GetString(ir, "naz_pracmist", true);

                    // id_predka may point to a job row; it is checked below before being used as
                    // JobId.
                    Int32? jobId = GetNullOrData.GetInt32(ir, "id_predka");

                    DateTime? validFrom = GetNullOrData.GetDateTime(ir, "datum_od");
                    DateTime? validTo = GetNullOrData.GetDateTime(ir, "datum_do");

                    decimal? personal_number = null;
                    short? contract_number_in_the_order = null;
                    decimal? timeContract = null;

                    // _GetWorkPositonOccupancy adds at least one record for every listed id, so a
                    // vacant position still produces one record, with no person.
                    List<WorkPositionOccupancy> lWPOccupancy = _WpOccupancyList.FindAll(x => x.ID == wpId);

                    foreach (WorkPositionOccupancy wpOccupancy in lWPOccupancy)
                    {
                        personal_number = wpOccupancy.PersonalNumber;
                        contract_number_in_the_order = wpOccupancy.ContractNumber;
                        timeContract = wpOccupancy.TimeContract;

                        // vytvorim pracovni misto
                        RootWorkPosition workPosition = new RootWorkPosition();

                        // Id is the occupancy SyncKey: the plain id for the newest contract and
                        // "id-n" for the others, e.g. position 57 with three occupants gives "57",
                        // "57-1" and "57-2".
                        workPosition.Id = wpOccupancy.SyncKey;
                        workPosition.Code = code;
                        workPosition.Name = name;

                        // JobId is set only when the parent row has systemovy_typ 2; this runs one
                        // extra query per record, and GetJobList(List) later matches jobs on this
                        // value.
                        if (jobId.HasValue)
                        {
                            cmdText = "SELECT systemovy_typ FROM prac_mist WHERE id_pracmist = " + jobId.ToString();

                            if (SqlPrikaz.ExecuteScalarInt32(cmdText, 0) == 2)
                            {
                                workPosition.JobId = jobId.ToString();
                            }
                        }

                        if (validFrom.HasValue)
                        {
                            workPosition.ValidFrom = validFrom.Value;
                            workPosition.ValidFromSpecified = true;
                        }

                        if (validTo.HasValue)
                        {
                            workPosition.ValidTo = validTo.Value;
                            workPosition.ValidToSpecified = true;
                        }

                        // A record is primary when its contract number equals the contract that
                        // Platny_Pomer_Den returns through its out parameter for the person on the
                        // date; IsPrimary is only written when true.
                        bool isPrimary = false;

                        if (personal_number.HasValue)
                        {
                            new PracovniPomery();
                            short prim_contract = 0;

                            Prac_pom.Platny_Pomer_Den(personal_number.Value, date, out prim_contract);

                            isPrimary = contract_number_in_the_order == prim_contract;

                            if (isPrimary)
                            {
                                workPosition.IsPrimary = isPrimary;
                                workPosition.IsPrimarySpecified = true;
                            }

                            workPosition.PersonId = _GetPersonId(personal_number.Value);
                            // TimeContract is a non-nullable field, so Value always succeeds and
                            // gives 0 when hod_uvazek was empty.
                            workPosition.TimeContract = timeContract.Value;
                            workPosition.TimeContractSpecified = true;
                        }
                        else
                        {
                            // A vacant position gets an empty PersonId rather than null.
                            workPosition.PersonId = string.Empty;
                        }

                        lWorkPosition.Add(workPosition);
                    }
                }
            }

            return lWorkPosition;
        }

        /// <summary>
        /// Returns every prac_mist row of systemovy_typ 2 as a RootJob, with no filtering by
        /// hierarchy.
        /// </summary>
        public List<RootJob> GetJobList()
        {
            List<RootJob> lJob = new List<RootJob>();

            string cmdText = "SELECT id_pracmist, cis_pracmist, naz_pracmist FROM prac_mist WHERE systemovy_typ = 2";

            using (IDataReader ir = SqlPrikaz.ExecuteReader(cmdText))
            {
                while (ir.Read())
                {
                    // 0 is the fallback id when id_pracmist is null.
                    int id = GetNullOrData.GetInt32(ir, "id_pracmist", 0);
                    string code = GetNullOrData.GetString(ir, "cis_pracmist", true);
                    string name = GetNullOrData.GetString(ir, "naz_pracmist", true);

                    // vytvorim zamest_funkce
                    RootJob job = new RootJob();

                    job.Id = id.ToString();
                    job.Code = code;
                    job.Name = name;

                    PracMisto pracMisto = new PracMisto(id);
                    string jobType_Number = pracMisto.HodnotaAtributu(6); // 6 = kategorie pracnich mist - cislo ze ciselniku prac_kategorie
                    
                    // JobTypeId is left unset when attribute 6 is null, empty or whitespace, and
                    // is trimmed otherwise.
                    if(!string.IsNullOrWhiteSpace(jobType_Number))
                    {
                        job.JobTypeId = jobType_Number.Trim();
                    }

                    lJob.Add(job);
                }
            }

            return lJob;
        }

        /// <summary>
        /// Returns only the jobs whose id string appears as a JobId among the given work positions;
        /// positions without JobId add null, which never matches. E.g. JobIds "12", null and "12"
        /// give job 12 once, because each prac_mist row is read once.
        /// </summary>
        public List<RootJob> GetJobList(List<RootWorkPosition> aListWorkPosition)
        {
            List<RootJob> lJob = new List<RootJob>();

            List<String> jobIdList = aListWorkPosition.Select(x => x.JobId).ToList();

            string cmdText = "SELECT id_pracmist, cis_pracmist, naz_pracmist FROM prac_mist WHERE systemovy_typ = 2";

            using (IDataReader ir = SqlPrikaz.ExecuteReader(cmdText))
            {
                while (ir.Read())
                {
                    // -1 is the fallback id and is not expected among the JobId values.
                    int id = GetNullOrData.GetInt32(ir, "id_pracmist", -1);

                    if(!jobIdList.Contains(id.ToString()))
                    {
                        continue;
                    }

                    string code = GetNullOrData.GetString(ir, "cis_pracmist", true);
                    string name = GetNullOrData.GetString(ir, "naz_pracmist", true);

                    // vytvorim zamest_funkce
                    RootJob job = new RootJob();

                    job.Id = id.ToString();
                    job.Code = code;
                    job.Name = name;

                    PracMisto pracMisto = new PracMisto(id);
                    string jobType_Number = pracMisto.HodnotaAtributu(6); // 6 = kategorie pracnich mist - cislo ze ciselniku prac_kategorie

                    if (!string.IsNullOrWhiteSpace(jobType_Number))
                    {
                        job.JobTypeId = jobType_Number.Trim();
                    }

                    lJob.Add(job);
                }
            }

            return lJob;
        }

        /// <summary>
        /// Maps every row of the CisPracKateg list into a RootJobType, using cislo as Id and nazev
        /// as Name; a DBNull cell turns into an empty string through ToString.
        /// </summary>
        public List<RootJobType> GetJobTypeList()
        {
            DataTable dt = CisPracKateg.Seznam(false);

            List<RootJobType> jobType_list = (from x in dt.AsEnumerable()
                                              select new RootJobType { Id = x["cislo"].ToString(), Name = x["nazev"].ToString() }).ToList();

            return jobType_list;
        }

        /// <summary>
        /// Emits a RootDepartment only for org units whose number appears as attribute 40 on at
        /// least one hierarchy position today, and computes each one's leader position.
        /// </summary>
        public List<RootDepartment> GetDepartmentList()
        {
            DataTable dt = CisOrgUtvar.VsechnyOj();
            // Attribute 40 values for all hierarchy position ids, loaded once and matched below
            // against each unit's number.
            PracMistAtrib pracMistAtrib = new PracMistAtrib(_GetWorkPositionListInOrgHierarchy(DateTime.Today), new List<short> { 40 }, null, DateTime.Today);

            List<RootDepartment> lDepartment = new List<RootDepartment>();

            foreach (DataRow drOj in dt.Rows)
            {
                string dNumber = drOj["cislo"].ToString();
                string name = drOj["nazev"].ToString();
                // DBNull start and end dates become null, so the matching Specified flags stay
                // false.
                DateTime? validFrom = drOj["platnost_od"] != DBNull.Value ? Convert.ToDateTime(drOj["platnost_od"]) : default(DateTime?);
                DateTime? validTo = drOj["platnost_do"] != DBNull.Value ? Convert.ToDateTime(drOj["platnost_do"]) : default(DateTime?);
                int? wpLeader = default(int?);

                // The attribute value and the unit number are compared exactly, without trimming.
                List<int> wpIdList = pracMistAtrib.AtributyList.FindAll(x => x.Hodnota == dNumber).Select(y => y.IdPracmist).ToList();

                if (wpIdList.Count == 0)
                {
                    continue;
                }

                // The leader search starts from the first matching position, so the result can
                // depend on the order of AtributyList.
                int idOfWpLeader = _GetWorkPositionLeader(dNumber, wpIdList[0]);
                wpLeader = idOfWpLeader;

                RootDepartment department = new RootDepartment();

                department.Id = dNumber;
                department.Code = dNumber;
                department.Name = name;
                department.DepartmentType = DepartmentTypeEnum.OrganizationalUnit;
                department.DepartmentTypeSpecified = true;
                // wpLeader is always assigned just above, so this is the leader position id as a
                // decimal string.
                department.WorkPositionId_Leader = wpLeader.ToString();

                if (validFrom.HasValue)
                {
                    department.ValidFrom = validFrom.Value;
                    department.ValidFromSpecified = true;
                }

                if (validTo.HasValue)
                {
                    department.ValidTo = validTo.Value;
                    department.ValidToSpecified = true;
                }

                lDepartment.Add(department);
            }

            return lDepartment;
        }

        /// <summary>
        /// Createhierarchical structure for work positions / departments
        /// </summary>
        public List<RootOrgHierarchy> GetOrgHierarchyList()
        {
            // Department nodes and work-position nodes are collected in separate lists, merged at
            // the end and then sorted by Id.
            List<RootOrgHierarchy> lOrgNH = new List<RootOrgHierarchy>();
            List<RootOrgHierarchy> lOrgNHToWP = new List<RootOrgHierarchy>();

            DateTime date = DateTime.Today.Date;
            // Item type 1 rows of the systemization from _IdSyst whose range covers today; null
            // ends are treated as open.
            string cmdText = "SELECT s.id_pracmist, s.datum_od, s.datum_do FROM systemizace s " + 
                             "WHERE s.id_systemizace = " + _IdSyst.ToString() + " AND s.typ_polozky = 1 " +
                             "AND (s.datum_od <= " + SqlPrikaz.DateTimeToString(date) + " OR s.datum_od IS NULL) " +
                             "AND (s.datum_do >= " + SqlPrikaz.DateTimeToString(date) + " OR s.datum_do IS NULL)";

            using (IDataReader ir = SqlPrikaz.ExecuteReader(cmdText))
            {
                while (ir.Read())
                {
                    // A value-type scratch record; its SyncKey is overwritten for each occupancy
                    // of the same position.
                    WorkPosition wp = default(WorkPosition);

                    wp.ID = GetNullOrData.GetInt32(ir, "id_pracmist", 0);
                    wp.ValidFrom = GetNullOrData.GetDateTime(ir, "datum_od");
                    wp.ValidTo = GetNullOrData.GetDateTime(ir, "datum_do");

                    List<WorkPositionOccupancy> lWPO = _WpOccupancyList.FindAll(x => x.ID == wp.ID);

                    foreach (WorkPositionOccupancy wpOccupancy in lWPO)
                    {
                        wp.SyncKey = wpOccupancy.SyncKey;

                        // horizontal
                        RootOrgHierarchy orgHierarchy = new RootOrgHierarchy();

                        // For SyncKey "57" in department "120" this gives "2-20000057-10000120",
                        // followed by "-" and ValidFrom as yyyyMMdd when a start date exists.
                        orgHierarchy.Id = _GetOrgHierarchyNodeId(wp, OrgHierarchyMemberTypeEnum.WorkPosition);
                        orgHierarchy.ReferencedType = OrgHierarchyMemberTypeEnum.WorkPosition;
                        orgHierarchy.ReferencedId = wp.SyncKey;
                        // The parent is the department node, e.g. "1-120" for department 120.
                        orgHierarchy.ParentId = _GetOrgHierarchyNodeId(wp, OrgHierarchyMemberTypeEnum.Department); // departmentId

                        if (wp.ValidFrom.HasValue)
                        {
                            orgHierarchy.ValidFrom = wp.ValidFrom.Value;
                            orgHierarchy.ValidFromSpecified = true;
                        }

                        if (wp.ValidTo.HasValue)
                        {
                            orgHierarchy.ValidTo = wp.ValidTo.Value;
                            orgHierarchy.ValidToSpecified = true;
                        }

                        // A work-position node is added only if no node with the same Id, parent,
                        // referenced id and both dates is already listed.
                        if (!lOrgNHToWP.Any(x => x.Id == orgHierarchy.Id && x.ParentId == orgHierarchy.ParentId 
                                && x.ReferencedId == orgHierarchy.ReferencedId && x.ValidFrom == orgHierarchy.ValidFrom && x.ValidTo == orgHierarchy.ValidTo))
                        {
                            lOrgNHToWP.Add(orgHierarchy);
                        }

                        // horizontal-vertikal
                        orgHierarchy = new RootOrgHierarchy();

                        // Each department node is created once, so the first position met for a
                        // department decides its superior.
                        orgHierarchy.Id = _GetOrgHierarchyNodeId(wp, OrgHierarchyMemberTypeEnum.Department); // departmentId

                        if (!lOrgNH.Any(x => x.Id == orgHierarchy.Id))
                        {
                            string departmentNumber = _GetDepartmentNumber(wp.ID);
                            orgHierarchy.ReferencedType = OrgHierarchyMemberTypeEnum.Department;
                            orgHierarchy.ReferencedId = departmentNumber;
                            orgHierarchy.ParentId = string.Empty;

                            // An empty result means no superior department; _GetOrgHierarchyNodeId
                            // then skips the lookup for the empty string and returns an empty
                            // ParentId, which marks a root department.
                            string superiorDepartment = _GetDepartmentSuperior(departmentNumber, wp.ID);
                            orgHierarchy.ParentId = _GetOrgHierarchyNodeId(wp, OrgHierarchyMemberTypeEnum.Department, superiorDepartment); // departmentId

                            lOrgNH.Add(orgHierarchy);
                        }
                    }
                }
            }

            // Work-position nodes follow the department nodes before the sort.
            lOrgNH.AddRange(lOrgNHToWP);

            return lOrgNH.OrderBy(o => o.Id).ToList();                        
        }

        #region private _Get methods

        /// <summary>
        /// The id is the personal number's decimal text, e.g. 1234 gives "1234"; a value that
        /// carries a scale keeps its trailing zeros.
        /// </summary>
        private string _GetPersonId(decimal aPersonalNumber)
        {
            return (aPersonalNumber).ToString();
        }
        /// <summary>
        /// Get active state
        /// </summary>
        /// <returns>Active state</returns>
        private StateEnum _GetPersonState(decimal aPersonalNumber)
        {
            return StateEnum.Active; // v ATTIS nejsou data ani nepracuji s neaktivnimi jinam je to sychrnonizovat
        }

        /// <summary>
        /// Reads tel_cislo from the row labelled as the work e-mail for the person; the phone
        /// lookup below uses the same column with another label.
        /// </summary>
        private string _GetPersonEmail(decimal aPersonalNumber)
        {
            string cmdText = "SELECT tel_cislo FROM telefony WHERE tel_kam = 'E-mail do práce' AND os_cislo = " + aPersonalNumber.ToString();

            return SqlPrikaz.ExecuteScalarString(cmdText, true);
        }

        private string _GetPersonPhoneNumber(decimal aPersonalNumber)
        {
            string cmdText = "SELECT tel_cislo FROM telefony WHERE tel_kam = 'Telefon do práce' AND os_cislo = " + aPersonalNumber.ToString();

            return SqlPrikaz.ExecuteScalarString(cmdText, true);
        }

        /// <summary>
        /// Both ids are trimmed and must be at most 7 characters, otherwise an Exception is thrown
        /// naming the offending type and value; both arguments must be non-null, since Trim is
        /// called on them.
        /// </summary>
        private string _GetStringOrgHierarchyNodeId(string aIdObject, string aIdSuperior, DateTime? aDatFrom,
            OrgHierarchyMemberTypeEnum aType)
        {
            string idObject = aIdObject.Trim();
            string idSuperior = aIdSuperior.Trim();

            short numbersInString = 7;
            string errorText = $" překračuje povolenou délku řetězce ({numbersInString.ToString()} znaků).";

            if(idObject.Length > numbersInString)
            {
                throw new Exception($"{aType} = {idObject}{errorText}");
            }

            if(idSuperior.Length > numbersInString)
            {
                throw new Exception($"{OrgHierarchyMemberTypeEnum.Department} = {idSuperior}{errorText}");
            }

            string rnDodavatele = ATTIS_Data.RNDOD_Pracoviste;
            string type = "";

            // Department maps to prefix "1" and WorkPosition to "2"; any other value leaves the
            // prefix empty.
            if (aType == OrgHierarchyMemberTypeEnum.Department)
            {
                type = ATTIS_Data.RNDOD_Pracoviste.ToString();
            }
            else if (aType == OrgHierarchyMemberTypeEnum.WorkPosition)
            {
                type = ATTIS_Data.RNDOD_Systemizace;
            }

            // Trace: type "2", id "57", superior "120" gives "2-2" + "0000057" + "-1" + "0000120",
            // that is "2-20000057-10000120"; an id such as "57-1" pads to "00057-1".
            string ret = $"{type}-{type}{idObject.PadLeft(numbersInString, '0')}-{rnDodavatele}{idSuperior.PadLeft(numbersInString, '0')}"; // validity sorting

            if (aDatFrom.HasValue)
            {
                // With yyyyMMdd, ids that share a prefix sort in date order as plain strings.
                ret = $"{ret}-{aDatFrom.Value.ToString("yyyyMMdd")}"; // validity sorting
            }

            return ret;
        }

        /// <summary>
        /// When no department is given, the position's own department is looked up; an explicit
        /// empty string skips that lookup and yields an empty Department id.
        /// </summary>
        private string _GetOrgHierarchyNodeId(WorkPosition aWp, OrgHierarchyMemberTypeEnum aType, string aDepartment = null)
        {
            string department = aDepartment;

            if(aDepartment == null)
            {
                department = _GetDepartmentNumber(aWp.ID);
            }

            string ret = string.Empty;

            DateTime date = DateTime.Today;

            if (aType == OrgHierarchyMemberTypeEnum.WorkPosition)
            {
                ret = _GetStringOrgHierarchyNodeId(aWp.SyncKey, department, aWp.ValidFrom, aType);
            }
            else if (aType == OrgHierarchyMemberTypeEnum.Department)
            {
                // Department ids are "1-" plus the number, or empty when the number is blank.
                if (!string.IsNullOrWhiteSpace(department))
                {
                    ret = $"1-{department}";
                }
            }

            return ret;
        }

        /// <summary>
        /// Loads the position as of today and falls back to an undated load when that yields Id 0,
        /// then returns the first attribute 40 value, trimmed; it throws when the attribute is
        /// missing and can return null when the value itself is null.
        /// </summary>
        private string _GetDepartmentNumber(int aIdWp)
        {
            PracMisto pMisto = new PracMisto(aIdWp, DateTime.Today, true);

            if (pMisto.Id == 0)
            {
                pMisto = new PracMisto(aIdWp, true);
            }

            List<StrPracmistoVlastnost> lAtrValue = pMisto.VlastnostiAtributu(40);

            if (lAtrValue == null || lAtrValue.Count == 0)
            {
                throw new Exception("Pracovní místo ID = " + aIdWp.ToString() + " nemá přiřazenu organizační jednotku.");
            }

            return lAtrValue[0].Hodnota?.Trim();
        }

        /// <summary>
        /// Returns 0 when no superior position is found and the single superior id when exactly one
        /// is found; more than one throws an Exception listing all the ids. The list entry is
        /// unboxed as int.
        /// </summary>
        private int _GetIdSuperiorWorkPosition(int aIdWp)
        {
            int idSuperiorWp = 0;
            DateTime date = DateTime.Today.Date;
            ArrayList subjektList = new ArrayList();

            AlriDor.Systemizace.NajdiNadrizenaMista.Get(aIdWp, date, ref subjektList);

            if(subjektList.Count > 1)
            {
                throw new Exception("Pro pracovní místo ID = " + aIdWp.ToString() + " bylo nalezeno více nadřízených pracovních míst (ID pracmist [" + string.Join(", ", subjektList.ToArray()) + "])");
            }
            else if (subjektList.Count == 1)
            {
                idSuperiorWp = (int)subjektList[0];
            }

            return idSuperiorWp;
        }

        /// <summary>
        /// On the first call, takes the systemization valid on aDate, builds its tree without
        /// employees and collects the ids of all descendants of the first root node with
        /// typ_polozky 1; later calls return the cached list whatever the date.
        /// </summary>
        private List<Int32> _GetWorkPositionListInOrgHierarchy(DateTime aDate)
        {
            if(_wpIdList != null)
            {
                return _wpIdList;
            }

            _wpIdList = new List<int>();

            SystemizacePodniku sp = new SystemizacePodniku();
            Int32 idSyst = SystemizacePodniku.IdPlatneSystemizace(aDate);

            NVNodeList nodes = sp.SystemizaceStrom(idSyst, aDate, new StavStromu { Zamestnanci = false }).Nodes;

            if (nodes != null && nodes.Count > 0)
            {
                foreach (MistoVSystemizaci m in nodes[0].AllChildren.ToMista())
                {
                    // typ_polozky must be stored as a boxed short, because this cast is an
                    // unboxing.
                    if ((short)m.Data["typ_polozky"] == 1)
                    {
                        Int32 idMist = GetNullOrData.GetInt32(m.Data["id_pracmist"]).Value;
                        _wpIdList.Add(idMist);
                    }
                }
            }

            return _wpIdList;
        }

        private DateTime? _GetWorkPositionDateFrom(int aIdWp, int aIdSyst, DateTime aDate)
        {
            string cmdText = "SELECT datum_od FROM systemizace WHERE id_systemizace = " + aIdSyst.ToString() + " AND id_pracmist = " + aIdWp.ToString() + " " +
                             "AND(datum_od <= " + SqlPrikaz.DateTimeToString(aDate) + " OR datum_od IS NULL) " +
                             "AND(datum_do >= " + SqlPrikaz.DateTimeToString(aDate) + " OR datum_do IS NULL)";

            return SqlPrikaz.ExecuteScalarDateTime(cmdText);
        }

        /// <summary>
        /// Recursive leader search. An occupied position flagged as leader (attribute 60) is
        /// returned when it has no superior, or when its superior is in another department and at
        /// most one leader-flagged direct subordinate of that superior belongs to
        /// aDepartmentNumber. Otherwise the search moves to the superior with the superior's
        /// department. Trace: 57 (dept 120, not leader) goes to 40 (dept 120, occupied leader);
        /// 40's superior 10 is in dept 100, and if 40 is the only flagged subordinate of 10 in dept
        /// 120, the result is 40.
        /// </summary>
        private int _GetWorkPositionLeader(string aDepartmentNumber, int aIdWp)
        {
            bool isLeaderWp = _IsLeaderWorkPosition(aIdWp);
            bool isEmployee = _IsEmployee(aIdWp);

            if (isLeaderWp && isEmployee)
            {
                int idSuperiorWp = _GetIdSuperiorWorkPosition(aIdWp);

                if (idSuperiorWp == 0)
                {
                    return aIdWp;
                }

                string superiorDepartment = _GetDepartmentNumber(idSuperiorWp);

                if (aDepartmentNumber == superiorDepartment) // je to pracik ve stejne organizacni jednotce
                {
                    bool isLeaderSuperiorWp = _IsLeaderWorkPosition(idSuperiorWp);
                    return _GetWorkPositionLeader(superiorDepartment, idSuperiorWp);
                }
                else // je to pracik v jine organizacni jednotce
                {
                    DateTime currentDate = DateTime.Today.Date;
                    List<int> idWpList = NajdiPodrizeneMista.GetJenPrimePodrizene(idSuperiorWp, currentDate).ToList();

                    // Attribute 60 of the superior's direct subordinates is loaded with value type
                    // 3 and filtered below for the text "ano".
                    PracMistAtrib pmAtrZamesl = new PracMistAtrib(idWpList, new List<short> { 60 /*atribut zamestnanec ze stranky pracovni mista*/ }, null, DateTime.Today, 3 /* hodnota ze ciselniku pracovni misto hodnoty value_type */);
                    List <StrPracmistoVlastnost> lPMAZZ = pmAtrZamesl.AtributyList;
                    
                    PracMistAtrib pmAtrMisto = new PracMistAtrib(lPMAZZ.FindAll(x => x.Cislo == 60 && x.Hodnota.ToLower() == "ano")
                                .Select(y => y.IdPracmist).ToList(), new List<short> { 40 /*atribut organizacni jednotka ze stranky pracovni mista*/}, null, DateTime.Today);
                    // Keeps only the flagged subordinates whose attribute 40 equals the department
                    // being resolved, compared exactly.
                    List<StrPracmistoVlastnost> lPMAPM = pmAtrMisto.AtributyList.FindAll(x => x.Hodnota == aDepartmentNumber);

                    List<int> idWpListInAttrDepartment = lPMAPM.Select(x => x.IdPracmist).ToList();

                    if (idWpListInAttrDepartment.Count > 1) // existuje vice vedoucich ve stejne organizacni jednotce, takze podarim to o uroven vyse
                    {
                        return _GetWorkPositionLeader(superiorDepartment, idSuperiorWp);
                    }
                    else
                    {
                        return aIdWp;
                    }
                }
            }
            else // pracovni misto neni zaroven vedouci jako zamestnanec (aIdWp)
            {
                // A non-leader or vacant position hands the search to its superior.
                int idSuperiorWp = _GetIdSuperiorWorkPosition(aIdWp);
                string superiorDepartment = _GetDepartmentNumber(idSuperiorWp);

                return _GetWorkPositionLeader(superiorDepartment, idSuperiorWp);
            }
        }

        /// <summary>
        /// Walks up the superior positions until one lies in a different department and returns
        /// that department number; returns empty for position 0 or when no superior exists, and
        /// throws when a department number is blank. Trace: 57 (dept 120) to 40 (dept 120) to 10
        /// (dept 100) gives "100".
        /// </summary>
        private string _GetDepartmentSuperior(string aDepartmentNumber, int aIdWp)
        {
            string superiorDepartment = string.Empty;

            if(aIdWp == 0)
            {
                return superiorDepartment;
            }

            if (string.IsNullOrWhiteSpace(aDepartmentNumber))
            {
                throw new Exception("Pro pracovní místo ID = " + aIdWp.ToString() + " nebyla nalezena organizační jednotka!");
            }
            
            int idSuperiorWp = _GetIdSuperiorWorkPosition(aIdWp);

            if (idSuperiorWp != 0)
            {
                superiorDepartment = _GetDepartmentNumber(idSuperiorWp);

                if (string.IsNullOrWhiteSpace(superiorDepartment))
                {
                    throw new Exception("Pro pracovní místo ID = " + idSuperiorWp.ToString() + " nebyla nalezena organizační jednotka!");
                }

                if (aDepartmentNumber == superiorDepartment)
                {
                    return _GetDepartmentSuperior(aDepartmentNumber, idSuperiorWp);
                }
            }

            return superiorDepartment;
        }

        /// <summary>
        /// True when at least one contract is tied to the position today.
        /// </summary>
        private bool _IsEmployee(int aIdWp)
        {
            DateTime date = DateTime.Today.Date;
            List<StrPracPom> lPP = Prac_pom.GetPomeryPodleMista(aIdWp, date);

            return lPP.Count > 0;
        }

        /// <summary>
        /// Uses the same today-then-undated loading as _GetDepartmentNumber, and compares the first
        /// attribute 60 value, trimmed and in lower case, with "ano"; a missing attribute gives
        /// false.
        /// </summary>
        private bool _IsLeaderWorkPosition(int aIdWp)
        {
            bool lwp = false;

            PracMisto pMisto = new PracMisto(aIdWp, DateTime.Today, true);

            if (pMisto.Id == 0)
            {
                pMisto = new PracMisto(aIdWp, true);
            }

            List<StrPracmistoVlastnost> lAtrValue = pMisto.VlastnostiAtributu(60);

            if (lAtrValue != null && lAtrValue.Count > 0)
            {
                lwp = lAtrValue[0].Hodnota?.Trim().ToLower() == "ano";
            }

            return lwp;
        }

        /// <summary>
        /// Builds one occupancy per contract on each hierarchy position today, or one record with
        /// only ID and SyncKey for a vacant position. With several contracts, the newest by start
        /// date keeps the plain id as SyncKey and the rest get "id-i" in descending date order,
        /// e.g. "57", "57-1", "57-2".
        /// </summary>
        private List<WorkPositionOccupancy> _GetWorkPositonOccupancy()
        {
            DateTime date = DateTime.Today;
            List<WorkPositionOccupancy> lWPO = new List<WorkPositionOccupancy>();
            List<Int32> wpIdList = _GetWorkPositionListInOrgHierarchy(date);

            foreach (Int32 wpId in wpIdList)
            {
                List<StrPracPom> lPP = Prac_pom.GetPomeryPodleMista(wpId, DateTime.Today);
                List<WorkPositionOccupancy> lWpOc = new List<WorkPositionOccupancy>();

                if (lPP.Count > 0)
                {
                    foreach (StrPracPom pp in lPP)
                    {
                        // The values array follows the order of the requested column names: start,
                        // end and hours.
                        Prac_pom.GetPolozky(pp.OsCislo, pp.CisloPom, new string[] { "datum_nastupu", "datum_ukonc", "hod_uvazek" }, out object[] values);
                        WorkPositionOccupancy wpObc = default(WorkPositionOccupancy);

                        wpObc.PersonalNumber = pp.OsCislo;
                        wpObc.ContractNumber = pp.CisloPom;
                        wpObc.ID = wpId;
                        wpObc.SyncKey = wpId.ToString();
                        wpObc.ContractDate = Convert.ToDateTime(values[0]);
                        
                        if (values[1] != null && values[1] != DBNull.Value)
                        {
                            wpObc.DismissDate = Convert.ToDateTime(values[1]);
                        }

                        if (values[2] != null && values[2] != DBNull.Value)
                        {
                            // hod_uvazek must be stored as a boxed decimal, because this cast is
                            // an unboxing.
                            wpObc.TimeContract = (decimal)values[2];
                        }

                        lWpOc.Add(wpObc);
                    }
                }
                else
                {
                    WorkPositionOccupancy wpo = default(WorkPositionOccupancy);

                    wpo.ID = wpId;
                    wpo.SyncKey = wpId.ToString();
                    lWpOc.Add(wpo);
                }

                if (lWpOc.Count > 1)
                {
                    // OrderByDescending is stable, so contracts with equal start dates keep the
                    // order returned by GetPomeryPodleMista.
                    List<WorkPositionOccupancy> lWpOcSort = lWpOc.OrderByDescending(o => o.ContractDate).ToList();

                    lWPO.Add(lWpOcSort[0]);

                    for (Int32 i = 1; i < lWpOcSort.Count; i++)
                    {
                        WorkPositionOccupancy wpo = lWpOcSort[i];
                        // wpo is a copy of the struct, so the new key goes only into the record
                        // added below.
                        wpo.SyncKey = $"{wpo.ID.ToString()}-{ i.ToString()}";

                        lWPO.Add(wpo);
                    }
                }
                else
                {
                    lWPO.AddRange(lWpOc);
                }
            }

            return lWPO;
        }

        #endregion

        /// <summary>
        /// Scratch record for GetOrgHierarchyList, holding a position id, its current SyncKey and
        /// its validity dates from the systemization row.
        /// </summary>
        public struct WorkPosition
        {
            public int ID;
            public string SyncKey;
            public DateTime? ValidFrom;
            public DateTime? ValidTo;
        }

        /// <summary>
        /// For a vacant position PersonalNumber and ContractNumber stay null, ContractDate stays
        /// default(DateTime) and TimeContract stays 0.
        /// </summary>
        public struct WorkPositionOccupancy
        {
            public int ID;
            public string SyncKey;
            public decimal? PersonalNumber;
            public short? ContractNumber;
            public DateTime ContractDate;
            public DateTime? DismissDate;
            public decimal TimeContract;
        }
    }
}
