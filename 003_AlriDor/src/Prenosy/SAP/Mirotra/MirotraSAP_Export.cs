using System;
using System.Collections.Generic;
using System.Linq;
using AlriDor.Extensions;
using System.Xml.Serialization;
using AlriDor.Data;
using SapMirotra.SI_zam_orgstruService;
using System.ServiceModel;

namespace AlriDor.Prenosy.SAP.Mirotra
{
    /// <summary>
    /// Builds SAP HR records (organisational units, work positions, employees) and sends them one
    /// at a time through MirotraSAP_WS. SendData runs a full export first and then processes the
    /// change log.
    /// </summary>
    public class MirotraSAP_Export
    {
        private string _Endpoint;
        private string _UserName;
        private string _Password;

        /// <summary>
        /// Konstruktor objektu.
        /// </summary>
        /// <param name="aEndpoint">Url webové služby sap, do které se posílají data.</param>
        /// <param name="aUserName">Přihlašovací jméno do sap.</param>
        /// <param name="aPassword">Přihlašovací heslo do sap.</param>
        public MirotraSAP_Export(string aEndpoint, string aUserName, string aPassword)
        {
            _Endpoint = aEndpoint;
            _UserName = aUserName;
            _Password = aPassword;
        }

        #region Export

        /// <summary>
        /// Vytvoří objekt pro odeslání dat o zaměstnanci na webovou službu SAP.
        /// </summary>
        /// <param name="aData">Data zaměstnance.</param>
        /// <param name="aOperation">Typ operace (I=přidat, U=změnit, D=smazat).</param>
        /// <param name="aInfotype">Seznam identifikátorů informačních typů (viz SAP).</param>
        /// <param name="aDate">Datum pro yjištění platnosti informačních skupin.</param>
        /// <returns>Objekt pro odeslání dat na webovou službu SAP.</returns>
        private HRMD_A07E1PLOGI _GetEmployeeData(Employee aData, string aOperation, string[] aInfotype, DateTime aDate)
        {
            // A null employee yields a record whose E1PITYP stays null, and SAPImport skips such
            // records without sending or counting them.
            HRMD_A07E1PLOGI result = new HRMD_A07E1PLOGI();
            if (aData == null)
            {
                return result;
            }

            MirotraSAP_Data mirotraData = new MirotraSAP_Data();
            // Each requested infotype adds its own E1PITYP entries in the fixed order 0000, 0001,
            // 0002, 1001, whatever order aInfotype lists them in.
            bool infotype0000 = aInfotype.Contains("0000");
            bool infotype0001 = aInfotype.Contains("0001");
            bool infotype1001Boss = aInfotype.Contains("1001");
            bool infotype0002 = aInfotype.Contains("0002");

            List<HRMD_A07E1PITYP> listE1PITYP = new List<HRMD_A07E1PITYP>();
            result.OTYPE = ObjectType.Employee.GetEnumDescription();
            result.OBJID = MirotraSAP_Data.GetObjId(aData.personalData.osCislo);
            result.PLVAR = MirotraSAP_Data.GetPLVAR();
            result.OPERA = aOperation;

            // Infotyp 0000
            if (infotype0000)
            {
                HRMD_A07E1P0000 e1p0000 = mirotraData.GetData_Infotype0000(aData.personalData);
                HRMD_A07E1PITYP e1pityp = this._GetE1PITYP(e1p0000, "0000");
                e1pityp.E1P0000 = new HRMD_A07E1P0000[] { e1p0000 };
                listE1PITYP.Add(e1pityp);
            }

            // Infotyp 0001
            if (infotype0001)
            {
                // Each 0001 record gets its own E1PITYP wrapper, so an employee with several
                // assignments sends several 0001 entries.
                foreach (HRMD_A07E1P0001 e1p0001 in mirotraData.GetData_Infotype0001(aData, aDate))
                {
                    HRMD_A07E1PITYP e1pityp = this._GetE1PITYP(e1p0001, "0001");
                    e1pityp.E1P0001 = new HRMD_A07E1P0001[] { e1p0001 };
                    listE1PITYP.Add(e1pityp);
                }
            }

            // Infotyp 0002
            if (infotype0002)
            {
                HRMD_A07E1P0002 e1p0002 = mirotraData.GetData_Infotype0002(aData.personalData);
                HRMD_A07E1PITYP e1pityp = this._GetE1PITYP(e1p0002, "0002");
                e1pityp.E1P0002 = new HRMD_A07E1P0002[] { e1p0002 };
                listE1PITYP.Add(e1pityp);
            }

            // Vztah 008
            if (infotype1001Boss)
            {
                List<HRMD_A07E1P1001> listE1P1001 = mirotraData.GetRelationShip008(aData);
                // With no 008 relationships no 1001 entry is added. Otherwise all relationships
                // share one E1PITYP whose header (object, dates) is taken from the first record
                // only.
                if (listE1P1001.Count > 0)
                {
                    HRMD_A07E1PITYP e1Pityp = this._GetE1PITYP(listE1P1001[0], "1001");
                    e1Pityp.E1P1001 = listE1P1001.ToArray();
                    listE1PITYP.Add(e1Pityp);
                }
            }

            result.E1PITYP = listE1PITYP.ToArray();
            return result;
        }

        /// <summary>
        /// Vytvoří objekt pro odeslání dat o smlouvě zaměstnance na webovou službu SAP.
        /// </summary>
        /// <param name="aData">Data zaměstnance.</param>
        /// <param name="aOperation">Typ operace (I=přidat, U=změnit, D=smazat).</param>
        private HRMD_A07E1PLOGI _GetContractData(Contract aData, string aOperation, string aActionType)
        {
            HRMD_A07E1PLOGI result = new HRMD_A07E1PLOGI();
            if (aData == null)
            {
                return result;
            }

            MirotraSAP_Data mirotraData = new MirotraSAP_Data();
            List<HRMD_A07E1PITYP> listE1PITYP = new List<HRMD_A07E1PITYP>();
            result.OTYPE = ObjectType.Employee.GetEnumDescription();
            result.OBJID = MirotraSAP_Data.GetObjId(aData.osCislo);
            result.PLVAR = MirotraSAP_Data.GetPLVAR();
            result.OPERA = aOperation;

            HRMD_A07E1P0000 e1p0000 = mirotraData.GetData_Infotype0000(aData, aActionType);
            HRMD_A07E1PITYP e1pityp = this._GetE1PITYP(e1p0000, "0000");
            e1pityp.E1P0000 = new HRMD_A07E1P0000[] { e1p0000 };
            listE1PITYP.Add(e1pityp);

            result.E1PITYP = listE1PITYP.ToArray();
            return result;
        }

        /// <summary>
        /// Vytvoří objekt pro odeslání dat o organizační jednotce na webvou služnu SAP.
        /// </summary>
        /// <param name="aData">Data o organizační jednotce.</param>
        /// <param name="aOperation">Typ operace (I=přidat, U=změnit, D=smazat).</param>
        /// <param name="aInfotype">Seznam identifikátorů informačních typů (viz SAP).</param>
        /// <returns>Objekt pro odeslání dat na webvou službu SAP.</returns>
        private HRMD_A07E1PLOGI _GetDepartmentData(Department aData, string aOperation, string[] aInfotype)
        {
            // There is no null check here, unlike the employee and contract builders, so a null
            // department throws when cisOJ is read.
            HRMD_A07E1PLOGI result = new HRMD_A07E1PLOGI();
            MirotraSAP_Data mirotraData = new MirotraSAP_Data();
            bool infotype1000 = aInfotype.Contains("1000");
            bool infotype1001 = aInfotype.Contains("1001");

            result.PLVAR = MirotraSAP_Data.GetPLVAR();
            result.OTYPE = ObjectType.Department.GetEnumDescription();
            // Units use GetObjId on the unit number, while work positions use GetWorkPositionID,
            // so the two keys are built differently.
            result.OBJID = MirotraSAP_Data.GetObjId(aData.cisOJ);
            result.OPERA = aOperation;

            List<HRMD_A07E1PITYP> listE1PITYP = new List<HRMD_A07E1PITYP>();
            if (infotype1000)
            {
                HRMD_A07E1P1000 e1p1000 = mirotraData.GetData_Infotype1000(aData);
                HRMD_A07E1PITYP e1pityp = this._GetE1PITYP(e1p1000, "1000");
                e1pityp.E1P1000 = new HRMD_A07E1P1000[] { e1p1000 };
                listE1PITYP.Add(e1pityp);
            }

            if (infotype1001)
            {
                HRMD_A07E1P1001 e1p1001 = mirotraData.GetRelationship002(aData);
                HRMD_A07E1PITYP e1pityp = this._GetE1PITYP(e1p1001, "1001");
                e1pityp.E1P1001 = new HRMD_A07E1P1001[] { e1p1001 };
                listE1PITYP.Add(e1pityp);
            }

            result.E1PITYP = listE1PITYP.ToArray();
            return result;
        }

        private HRMD_A07E1PLOGI _GetCostCenterData(CostCenter aData, string aOperation)
        {
            HRMD_A07E1PLOGI result = new HRMD_A07E1PLOGI();
            MirotraSAP_Data mirotraData = new MirotraSAP_Data();

            result.PLVAR = MirotraSAP_Data.GetPLVAR();
            result.OTYPE = ObjectType.CostCenter.GetEnumDescription();
            result.OBJID = MirotraSAP_Data.GetObjId(aData.cisNS);
            result.OPERA = aOperation;

            List<HRMD_A07E1PITYP> listE1PITYP = new List<HRMD_A07E1PITYP>();
            HRMD_A07E1P1000 e1p1000 = mirotraData.GetData_Infotype1000(aData);
            HRMD_A07E1PITYP e1pityp = this._GetE1PITYP(e1p1000, "1000");
            e1pityp.E1P1000 = new HRMD_A07E1P1000[] { e1p1000 };
            listE1PITYP.Add(e1pityp);

            result.E1PITYP = listE1PITYP.ToArray();
            return result;
        }

        /// <summary>
        /// Vytvoří objekt pro odeslání dat o praco. místě na webvou služnu SAP.
        /// </summary>
        /// <param name="aWPData">Data o pracovním místu.</param>
        /// <param name="aOperation">Typ operace (I=přidat, U=změnit, D=smazat).</param>
        /// <param name="aRelationship">Seznam identifikátorů vztahů (viz SAP).</param>
        /// <returns>Objekt pro odeslání dat na webvou službu SAP.</returns>
        private HRMD_A07E1PLOGI _GetWorkPositionData(WorkPosition aWPData, string aOperation, string[] aRelationship)
        {
            HRMD_A07E1PLOGI result = new HRMD_A07E1PLOGI();
            MirotraSAP_Data mirotraData = new MirotraSAP_Data();
            // The flags only decide whether each relationship block runs. The 1000 data of the
            // position is always included.
            bool Relationship003 = aRelationship.Contains("003"); // Vztah na o.j.
            bool Relationship011 = aRelationship.Contains("011"); // Vztah na p.m.

            result.PLVAR = MirotraSAP_Data.GetPLVAR();
            result.OTYPE = ObjectType.WorkPosition.GetEnumDescription();
            result.OBJID = MirotraSAP_Data.GetWorkPositionID(aWPData.idPracMist);
            result.OPERA = aOperation;

            List<HRMD_A07E1PITYP> listE1PITYP = new List<HRMD_A07E1PITYP>();
            // Data pracovního místa
            HRMD_A07E1P1000 e1p1000 = mirotraData.GetData_Infotype1000(aWPData);
            HRMD_A07E1PITYP e1pityp = this._GetE1PITYP(e1p1000, "1000");
            e1pityp.E1P1000 = new HRMD_A07E1P1000[] { e1p1000 };
            listE1PITYP.Add(e1pityp);

            // Relationship003 (Vztah na o.j.)
            HRMD_A07E1P1001 e1p1001;
            if (Relationship003)
            {
                // A leader position gets both a 003 and a 012 relationship, and any other position
                // only 003. A null result from the data layer adds nothing.
                if (mirotraData.IsWorkPositionLeader(aWPData.idPracMist))
                {
                    // Šéf organizační jednotky
                    e1p1001 = mirotraData.GetRelationship003(aWPData, DateTime.Today, "003");
                    if (e1p1001 != null)
                    {
                        e1pityp = this._GetE1PITYP(e1p1001, "1001");
                        e1pityp.E1P1001 = new HRMD_A07E1P1001[] { e1p1001 };
                        listE1PITYP.Add(e1pityp);
                    }

                    // Šéf organizační jednotky
                    e1p1001 = mirotraData.GetRelationship012(aWPData, DateTime.Today);
                    if (e1p1001 != null)
                    {
                        e1pityp = this._GetE1PITYP(e1p1001, "1001");
                        e1pityp.E1P1001 = new HRMD_A07E1P1001[] { e1p1001 };
                        listE1PITYP.Add(e1pityp);
                    }
                }
                else
                {
                    // Zaměstnanec OJ
                    e1p1001 = mirotraData.GetRelationship003(aWPData, DateTime.Today, "003");
                    if (e1p1001 != null)
                    {
                        e1pityp = this._GetE1PITYP(e1p1001, "1001");
                        e1pityp.E1P1001 = new HRMD_A07E1P1001[] { e1p1001 };
                        listE1PITYP.Add(e1pityp);
                    }
                }
            }

            // Relationship011 (Vztah na p.m.)
            if (Relationship011)
            {
                // Relationships are requested as valid today, so the export reflects the state on
                // the run date.
                e1p1001 = mirotraData.GetRelationship011(aWPData, DateTime.Today);
                if (e1p1001 != null)
                {
                    e1pityp = this._GetE1PITYP(e1p1001, "1001");
                    e1pityp.E1P1001 = new HRMD_A07E1P1001[] { e1p1001 };
                    listE1PITYP.Add(e1pityp);
                }
            }

            result.E1PITYP = listE1PITYP.ToArray();
            return result;
        }

        /// <summary>
        /// Vytvoří relationship003 pro pracovní místo (aby se podle něj v SAP mohlo přesunout).
        /// </summary>
        /// <param name="aWPData">Data o pracovním místě.</param>
        /// <param name="aDepartment">Cislo odd.</param>
        /// <param name="DateToRS"> Datum v minulosti.</param>
        /// <returns></returns>
        private HRMD_A07E1PLOGI _GetRelationshipDWp(WorkPosition aWPData, string aDepartment, DateTime DateToRS)
        {
            // Builds an update for a position whose unit changed. It takes the relationship valid
            // on DateToRS and ends it on that date against the old unit.
            HRMD_A07E1PLOGI result = new HRMD_A07E1PLOGI();
            MirotraSAP_Data mirotraData = new MirotraSAP_Data();

            result.PLVAR = MirotraSAP_Data.GetPLVAR();
            result.OTYPE = ObjectType.WorkPosition.GetEnumDescription();
            result.OBJID = MirotraSAP_Data.GetWorkPositionID(aWPData.idPracMist);
            result.OPERA = "U";

            List<HRMD_A07E1PITYP> listE1PITYP = new List<HRMD_A07E1PITYP>();
            // Leaders are linked to their unit by 012 and other positions by 003, so the
            // relationship ended must match the type that was sent for them.
            if (mirotraData.IsWorkPositionLeader(aWPData.idPracMist))
            {
                HRMD_A07E1P1001 relationshipWP = mirotraData.GetRelationship012(aWPData, DateToRS);
                if (relationshipWP != null)
                {
                    // ENDDA and SOBID are overwritten on the fetched record so that SAP ends the
                    // link to aDepartment (the old unit) rather than to the current one.
                    relationshipWP.ENDDA = MirotraSAP_Data.GetFormatDate(DateToRS);
                    relationshipWP.SOBID = MirotraSAP_Data.GetObjId(aDepartment);

                    HRMD_A07E1PITYP e1pityp = this._GetE1PITYP(relationshipWP, "1001");
                    e1pityp.E1P1001 = new HRMD_A07E1P1001[] { relationshipWP };
                    listE1PITYP.Add(e1pityp);
                }
            }
            else
            {
                HRMD_A07E1P1001 relationshipWP = mirotraData.GetRelationship003(aWPData, DateToRS, "003");
                if (relationshipWP != null)
                {
                    relationshipWP.ENDDA = MirotraSAP_Data.GetFormatDate(DateToRS);
                    relationshipWP.SOBID = MirotraSAP_Data.GetObjId(aDepartment);

                    HRMD_A07E1PITYP e1pityp = this._GetE1PITYP(relationshipWP, "1001");
                    e1pityp.E1P1001 = new HRMD_A07E1P1001[] { relationshipWP };
                    listE1PITYP.Add(e1pityp);
                }
            }

            // If no relationship is found, E1PITYP is an empty array, not null, so SAPImport still
            // sends and counts this record.
            result.E1PITYP = listE1PITYP.ToArray();
            return result;
        }

        /// <summary>
        /// Odešle data všech zaměstnanců na WS SAP.
        /// </summary>
        private void _ExportCompleteSet()
        {
            MirotraSAP_Data mirotraData = new MirotraSAP_Data();

            MirotraSAP_WS sapWS = new MirotraSAP_WS(this._Endpoint, this._UserName, this._Password);

            // Všechny organizační jednotky
            List<Department> listDepartment = mirotraData.GetDepartmentList();

            // All units are inserted with 1000 data in a first pass. Only then are 1001 links
            // updated, so every unit exists before another unit's relationship refers to it.
            foreach (Department department in listDepartment)
            {
                // Exportuji pouze atributy v Infotypu 1000.
                HRMD_A07E1PLOGI data = this._GetDepartmentData(department, "I", new string[] { "1000" });
                sapWS.SAPImport(data);
            }

            foreach (Department department in listDepartment)
            {
                // Only units flagged as in systemisation get their 1001 relationship sent.
                if (department.jeVSystemizaci)
                {
                    // Exportuji pouze atributy v Infotypu 1001.
                    HRMD_A07E1PLOGI data = this._GetDepartmentData(department, "U", new string[] { "1001" });
                    sapWS.SAPImport(data);
                }
            }

            List<WorkPosition> listWorkPosition = mirotraData.GetWorkPositionList("");
            // Work positions are sent after units and before employees, so the relationships of
            // each level point to objects already sent.
            foreach (WorkPosition wokrPosition in listWorkPosition)
            {
                HRMD_A07E1PLOGI data = this._GetWorkPositionData(wokrPosition, "I", new string[] { "003", "011" });
                sapWS.SAPImport(data);
            }

            List<Employee> listEmployee = mirotraData.GetEmployeeData("");
            foreach (Employee employee in listEmployee)
            {
                // Assignment (0001) data is taken as of today for every employee.
                HRMD_A07E1PLOGI data = this._GetEmployeeData(employee, "I", new string[] { "0000", "0001", "0002", "1001" }, DateTime.Today);
                sapWS.SAPImport(data);
            }
        }

        /// <summary>
        /// Provede záznam o odeslání dat do SAP do tabul. dbarch_process.
        /// </summary>
        /// <param name="aIdDbArch">Id záznamu z logovací tabuli</param>
        private void _WriteRecordProcess(int aIdDbArch)
        {
            // The row marks the log entry as handled for this application (aplikace
            // 'SAP_Mirotra'), with zpracovano set to '1'.
            SqlPrikaz.ExecuteNonQuery("INSERT INTO dbarch_process(id_dbarch, zpracovano, aplikace) VALUES(" + aIdDbArch.ToString() + ",'1', 'SAP_Mirotra')");
        }

        /// <summary>
        /// Odešle data o změnách z logovací tabulky na WS SAP.
        /// </summary>
        private void _ExportChangeData()
        {
            MirotraSAP_Data mirotraData = new MirotraSAP_Data();
            List<DbArch> listDbArch = mirotraData.GetDbArchData();

            // Each entry is recorded only after its processing returns. If processing throws, that
            // entry is not recorded and the remaining entries are not reached in this run.
            foreach (DbArch dbArch in listDbArch)
            {
                this._DbArchProcessData(dbArch);
                this._WriteRecordProcess(dbArch.id);
            }
        }

        /// <summary>
        /// Zpracuje data z logovací tabulky a udělá co je potřeba.
        /// </summary>
        /// <param name="aData">Data o změně.</param>
        private void _DbArchProcessData(DbArch aData)
        {
            MirotraSAP_Data mirotraData = new MirotraSAP_Data();
            MirotraSAP_WS sapWS = new MirotraSAP_WS(this._Endpoint, this._UserName, this._Password);

            // Jedná se o ukončení platnosti p.m.
            if (aData.druhZmeny == "U" &&
                aData.tabulka == "prac_mist_atrib" &&
                aData.podminka.Contains("cis_atributu=40 "))
            {
                this._EndDepartmentProcess(aData);
            }
        }

        private void _EndDepartmentProcess(DbArch aData)
        {
            MirotraSAP_Data mirotraData = new MirotraSAP_Data();
            MirotraSAP_WS sapWS = new MirotraSAP_WS(this._Endpoint, this._UserName, this._Password);
            // For this log entry the old value is the number of the unit the position was linked
            // to before the change.
            string cisloOjOld = aData.oldHodnota;

            // Splitting on '=' and ' ' takes the value after the first '='. For example,
            // "id_pracmist=123 AND cis_atributu=40 " gives 123. The position id must come first in
            // the condition, and int.Parse throws if it is not a number.
            int idPracMist = int.Parse(aData.podminka.Split(new char[] { '=', ' ' })[1]);
            List<WorkPosition> listWorkPosition = mirotraData.GetWorkPositionList(" AND pm.id_pracmist = " + idPracMist.ToString());
            // If the position is not found, nothing is sent, but the caller still records the log
            // entry as handled.
            if (listWorkPosition.Count == 0)
            {
                return;
            }

            WorkPosition workPosition = listWorkPosition[0];

            // Ukončení p.m.
            if (aData.tabulka == "prac_mist_atrib" && aData.druhZmeny == "U")
            {
                // Končím o jeden den dřív, protože logovací tabulka h spuštěvá trigger v ten samý čas,
                // takže datum konce vztahu by bylo stejné jako nově vzniklý vztah.
                DateTime cisloPrevOJDate = aData.datumZmeny.AddDays(-1);

                // Ukončuji předchozí vazbu na o.j.
                HRMD_A07E1PLOGI data = this._GetRelationshipDWp(workPosition, cisloOjOld, cisloPrevOJDate);
                sapWS.SAPImport(data);
            }

            // Přeřazení p.m.
            else if (aData.tabulka == "prac_mist_atrib" && aData.druhZmeny == "I")
            {
                // Získám platnost do pracoviště (bez ohledu na o.j.).
                DateTime? platnostDo = SqlPrikaz.ExecuteScalarDateTime("SELECT platnost_do FROM prac_mist_atrib WHERE " + aData.podminka);
                if (platnostDo == null)
                {
                    return;
                }

                // Pokud platnost skončila, pošle se do SAP vztah o.j. platný k tomuto datu.
                if (platnostDo <= DateTime.Today)
                {
                    Department department = mirotraData.GetDepartment(idPracMist, platnostDo.Value);
                    HRMD_A07E1PLOGI data = _GetDepartmentData(department, "U", new string[] { "1001" });
                    sapWS.SAPImport(data);
                }
            }
        }

        /// <summary>
        /// Vytvoří objekt HRMD_A07E1PITYP.
        /// </summary>
        private HRMD_A07E1PITYP _GetE1PITYP(object aObject, string aInfotype)
        {
            // The E1PITYP header is copied from the segment. Employee segments use PERNR as OBJID,
            // and 1000/1001 segments keep their own OTYPE and OBJID. For any other type only PLVAR
            // is filled.
            HRMD_A07E1PITYP result = new HRMD_A07E1PITYP();
            result.PLVAR = MirotraSAP_Data.GetPLVAR();

            if (aObject is HRMD_A07E1P0000)
            {
                HRMD_A07E1P0000 aData = (HRMD_A07E1P0000)aObject;
                result.OTYPE = ObjectType.Employee.GetEnumDescription();
                result.OBJID = aData.PERNR;
                result.INFTY = aInfotype;
                result.BEGDA = aData.BEGDA;
                result.ENDDA = aData.ENDDA;
            }
            else if (aObject is HRMD_A07E1P0002)
            {
                HRMD_A07E1P0002 aData = (HRMD_A07E1P0002)aObject;
                result.OTYPE = ObjectType.Employee.GetEnumDescription();
                result.OBJID = aData.PERNR;
                result.INFTY = aInfotype;
                result.BEGDA = aData.BEGDA;
                result.ENDDA = aData.ENDDA;
            }
            else if (aObject is HRMD_A07E1P0001)
            {
                HRMD_A07E1P0001 aData = (HRMD_A07E1P0001)aObject;
                result.OTYPE = ObjectType.Employee.GetEnumDescription();
                result.OBJID = aData.PERNR;
                result.INFTY = aInfotype;
                result.BEGDA = aData.BEGDA;
                result.ENDDA = aData.ENDDA;
            }
            else if (aObject is HRMD_A07E1P1000)
            {
                HRMD_A07E1P1000 aData = (HRMD_A07E1P1000)aObject;
                result.OTYPE = aData.OTYPE;
                result.OBJID = aData.OBJID;
                result.INFTY = aInfotype;
                result.BEGDA = aData.BEGDA;
                result.ENDDA = aData.ENDDA;
            }
            else if (aObject is HRMD_A07E1P1001)
            {
                HRMD_A07E1P1001 aData = (HRMD_A07E1P1001)aObject;
                result.OTYPE = aData.OTYPE;
                result.OBJID = aData.OBJID;
                result.INFTY = aInfotype;
                result.BEGDA = aData.BEGDA;
                result.ENDDA = aData.ENDDA;
            }

            return result;
        }

        /// <summary>
        /// Vytvoří objekt HRMD_A07E1PLOGI.
        /// </summary>
        private HRMD_A07E1PLOGI _GetE1PLOGI(HRMD_A07E1PITYP aE1PITYP, string aOperation, HRMD_A07E1PITYP[] aData)
        {
            return new HRMD_A07E1PLOGI()
            {
                PLVAR = MirotraSAP_Data.GetPLVAR(),
                OTYPE = aE1PITYP.OTYPE,
                OBJID = aE1PITYP.OBJID,
                OPERA = aOperation,
                E1PITYP = aData
            };
        }
        #endregion

        /// <summary>
        /// Pouze pro potřeby testování (zkoušky).
        /// </summary>
        public void Test()
        {
            MirotraSAP_Data mirotraData = new MirotraSAP_Data();
            MirotraSAP_WS sapWS = new MirotraSAP_WS(this._Endpoint, this._UserName, this._Password);

            List<Employee> listEmployee = mirotraData.GetEmployeeData("");
            if (listEmployee.Count > 0)
            {
                Employee employee = listEmployee[0];
                HRMD_A07E1PLOGI data = this._GetEmployeeData(employee, "I", new string[] { "0000", "0002" }, DateTime.Today);
                sapWS.SAPImport(data);
            }
        }

        /// <summary>
        /// The sent-record count is static and shared by all instances, so concurrent runs in one
        /// process would mix their counts.
        /// </summary>
        public string SendData()
        {
            // resetuj počet odeslaných dat na WS SAP.
            MirotraSAP_WS.ResetSendDataCount();

            // The full set is always sent before the change log, so relationship end dates from
            // the log are applied after the current state has been inserted.
            this._ExportCompleteSet();

            this._ExportChangeData();

            // získej počet odeslaných dat na WS SAP.
            Int64 sendDataCount = MirotraSAP_WS.GetSendDataCount();

            return "Počet odeslaných záznamů do webové služby SAP: " + sendDataCount.ToString() + ".";
        }
    }
}
