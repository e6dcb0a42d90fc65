/*
 * Wraps each create, read, update and delete call of the Core WCF service for employees,
 * contracts, departments, contract types, job titles and work-load types, and writes an audit line
 * before forwarding each request. Every public method opens a fresh CoreClient on the shared
 * endpoint name, calls AuditRecord, makes its service call and closes the client. Any exception
 * aborts the client and is rethrown unchanged. Object arguments are audited by serializing them
 * with DataContractSerializer and flattening the root's child elements into name/value pairs,
 * while deletes log only a preformatted ID string. Both paths start with the prefix from
 * PrepareAuditRecord and end in ServiceUtils.ArchivZprac.ZapisAudit, and no state is kept apart
 * from the endpoint constant.
 */
using VelreLia.VIV.Core.Service;
using System.ServiceModel;

namespace BelnoTro
{
    public class CoreWS
    {
        /// <summary>
        /// Passed to every CoreClient constructor, so all operations in this class use one client
        /// endpoint configuration, and changing it redirects all of them at once.
        /// </summary>
        private const string _endpointConfigurationName = "WSHttpBinding_ICore";

        /// <summary>
        /// The audit runs before the query, so the criteria are logged as a Request even if the
        /// service call then fails. The proxy is created outside the try, so a failure in its
        /// constructor propagates with nothing to abort.
        /// </summary>
        public static EmployeeList GetEmployees(EmployeeSearchCriteria aCriteria, long aZaznamID)
        {
            CoreClient proxy = new CoreClient(_endpointConfigurationName);
            try
            {
                CoreWS.AuditRecord(aCriteria, aZaznamID, Action.Select, Entity.Employee, "");
                EmployeeList employees = proxy.GetEmployees(aCriteria);
                // Close is the graceful WCF shutdown and can itself throw. Because it sits inside
                // the try, such a failure also reaches the Abort below, and the fetched list is
                // then not returned.
                proxy.Close();
                return employees;
            }
            catch
            {
                // Abort tears the channel down without the close handshake and works even on a
                // faulted channel where Close would throw. The bare throw keeps the original
                // exception and stack trace.
                proxy.Abort();
                throw;
            }
        }

        /// <summary>
        /// Returns the object the service sends back, not aEmployee. A null aEmployee makes
        /// AuditRecord throw on GetType before the service is called, and the catch still aborts
        /// the proxy.
        /// </summary>
        public static Employee InsertEmployee(Employee aEmployee, long aZaznamID)
        {
            CoreClient proxy = new CoreClient(_endpointConfigurationName);
            try
            {
                CoreWS.AuditRecord(aEmployee, aZaznamID, Action.Insert, Entity.Employee, "");
                Employee employee = proxy.InsertEmployee(aEmployee);
                proxy.Close();
                return employee;
            }
            catch
            {
                proxy.Abort();
                throw;
            }
        }

        /// <summary>
        /// The whole submitted object is serialized for the audit, so the Update line carries every
        /// data-member value, not only the changed ones.
        /// </summary>
        public static Employee UpdateEmployee(Employee aEmployee, long aZaznamID)
        {
            CoreClient proxy = new CoreClient(_endpointConfigurationName);
            try
            {
                CoreWS.AuditRecord(aEmployee, aZaznamID, Action.Update, Entity.Employee, "");
                Employee employee = proxy.UpdateEmployee(aEmployee);
                proxy.Close();
                return employee;
            }
            catch
            {
                proxy.Abort();
                throw;
            }
        }

        /// <summary>
        /// strMessage is typed as string, so overload resolution picks the (string, long, Action,
        /// Entity) AuditRecord over the object form. No serialization and no direction label happen
        /// on this path.
        /// </summary>
        public static void DeleteEmployee(int aEmployeeID, long aZaznamID)
        {
            // For aEmployeeID 7 this gives "EmployeeID: 7 | ", which is appended after the
            // PrepareAuditRecord prefix.
            string strMessage = "EmployeeID: " + aEmployeeID.ToString() + " | ";
            CoreClient proxy = new CoreClient(_endpointConfigurationName);
            try
            {
                CoreWS.AuditRecord(strMessage, aZaznamID, Action.Delete, Entity.Employee);
                proxy.DeleteEmployee(aEmployeeID);
                proxy.Close();
            }
            catch
            {
                proxy.Abort();
                throw;
            }
        }

        public static ContractList GetContracts(ContractSearchCriteria aCriteria, long aZaznamID)
        {
            CoreClient proxy = new CoreClient(_endpointConfigurationName);
            try
            {
                CoreWS.AuditRecord(aCriteria, aZaznamID, Action.Select, Entity.Contract, "");
                ContractList contracts = proxy.GetContracts(aCriteria);
                // Each returned contract is serialized and logged separately with direction
                // Response, so a list of n contracts writes n + 1 audit lines, the first holding
                // the request criteria. The loop runs before Close, so an exception here, such as
                // from a null Contracts collection, aborts the channel and the list is not
                // returned.
                foreach (Contract cont in contracts.Contracts)
                {
                    CoreWS.AuditRecord(cont, aZaznamID, Action.Select, Entity.Contract, "Response");
                }

                proxy.Close();
                return contracts;
            }
            catch
            {
                proxy.Abort();
                throw;
            }
        }

        /// <summary>
        /// Unlike GetContracts, inserts and updates audit only the request, not the object the
        /// service returns.
        /// </summary>
        public static Contract InsertContract(Contract aContract, long aZaznamID)
        {
            CoreClient proxy = new CoreClient(_endpointConfigurationName);
            try
            {
                CoreWS.AuditRecord(aContract, aZaznamID, Action.Insert, Entity.Contract, "");
                Contract contract = proxy.InsertContract(aContract);
                proxy.Close();
                return contract;
            }
            catch
            {
                proxy.Abort();
                throw;
            }
        }

        public static Contract UpdateContract(Contract aContract, long aZaznamID)
        {
            CoreClient proxy = new CoreClient(_endpointConfigurationName);
            try
            {
                CoreWS.AuditRecord(aContract, aZaznamID, Action.Update, Entity.Contract, "");
                Contract contract = proxy.UpdateContract(aContract);
                proxy.Close();
                return contract;
            }
            catch
            {
                proxy.Abort();
                throw;
            }
        }

        /// <summary>
        /// For aContractID 12 the audit line reads "ID: &lt;aZaznamID&gt; | VIV.Core | Delete |
        /// Ent: Contract | ContractID: 12 | ".
        /// </summary>
        public static void DeleteContract(int aContractID, long aZaznamID)
        {
            string strMessage = "ContractID: " + aContractID.ToString() + " | ";
            CoreClient proxy = new CoreClient(_endpointConfigurationName);
            try
            {
                CoreWS.AuditRecord(strMessage, aZaznamID, Action.Delete, Entity.Contract);
                proxy.DeleteContract(aContractID);
                proxy.Close();
            }
            catch
            {
                proxy.Abort();
                throw;
            }
        }

        /// <summary>
        /// As in the other Get methods except GetContracts, only the criteria are audited, and the
        /// returned DepartmentList is not logged.
        /// </summary>
        public static DepartmentList GetDepartments(DepartmentSearchCriteria aCriteria, long aZaznamID)
        {
            CoreClient proxy = new CoreClient(_endpointConfigurationName);
            try
            {
                CoreWS.AuditRecord(aCriteria, aZaznamID, Action.Select, Entity.Department, "");
                DepartmentList departments = proxy.GetDepartments(aCriteria);
                proxy.Close();
                return departments;
            }
            catch
            {
                proxy.Abort();
                throw;
            }
        }

        public static Department InsertDepartment(Department aDepartment, long aZaznamID)
        {
            CoreClient proxy = new CoreClient(_endpointConfigurationName);
            try
            {
                CoreWS.AuditRecord(aDepartment, aZaznamID, Action.Insert, Entity.Department, "");
                Department department = proxy.InsertDepartment(aDepartment);
                proxy.Close();
                return department;
            }
            catch
            {
                proxy.Abort();
                throw;
            }
        }

        public static Department UpdateDepartment(Department aDepartment, long aZaznamID)
        {
            CoreClient proxy = new CoreClient(_endpointConfigurationName);
            try
            {
                CoreWS.AuditRecord(aDepartment, aZaznamID, Action.Update, Entity.Department, "");
                Department department = proxy.UpdateDepartment(aDepartment);
                proxy.Close();
                return department;
            }
            catch
            {
                proxy.Abort();
                throw;
            }
        }

        /// <summary>
        /// The audit comes before the delete call, so a delete the service rejects still leaves a
        /// Delete audit record.
        /// </summary>
        public static void DeleteDepartment(int aDepartmentID, long aZaznamID)
        {
            string strMessage = "DepartmentID: " + aDepartmentID.ToString() + " | ";
            CoreClient proxy = new CoreClient(_endpointConfigurationName);
            try
            {
                CoreWS.AuditRecord(strMessage, aZaznamID, Action.Delete, Entity.Department);
                proxy.DeleteDepartment(aDepartmentID);
                proxy.Close();
            }
            catch
            {
                proxy.Abort();
                throw;
            }
        }

        /// <summary>
        /// The criteria are serialized with their runtime type, so a derived criteria type is
        /// logged with its own data members.
        /// </summary>
        public static ContractTypeList GetContractTypes(ContractTypeSearchCriteria aCriteria, long aZaznamID)
        {
            CoreClient proxy = new CoreClient(_endpointConfigurationName);
            try
            {
                CoreWS.AuditRecord(aCriteria, aZaznamID, Action.Select, Entity.ContractType, "");
                ContractTypeList contractTypes = proxy.GetContractTypes(aCriteria);
                proxy.Close();
                return contractTypes;
            }
            catch
            {
                proxy.Abort();
                throw;
            }
        }

        public static ContractType InsertContractType(ContractType aContractType, long aZaznamID)
        {
            CoreClient proxy = new CoreClient(_endpointConfigurationName);
            try
            {
                CoreWS.AuditRecord(aContractType, aZaznamID, Action.Insert, Entity.ContractType, "");
                ContractType contractType = proxy.InsertContractType(aContractType);
                proxy.Close();
                return contractType;
            }
            catch
            {
                proxy.Abort();
                throw;
            }
        }

        public static ContractType UpdateContractType(ContractType aContractType, long aZaznamID)
        {
            CoreClient proxy = new CoreClient(_endpointConfigurationName);
            try
            {
                CoreWS.AuditRecord(aContractType, aZaznamID, Action.Update, Entity.ContractType, "");
                ContractType contractType = proxy.UpdateContractType(aContractType);
                proxy.Close();
                return contractType;
            }
            catch
            {
                proxy.Abort();
                throw;
            }
        }

        public static void DeleteContractType(int aContractTypeID, long aZaznamID)
        {
            string strMessage = "ContractTypeID: " + aContractTypeID.ToString() + " | ";
            CoreClient proxy = new CoreClient(_endpointConfigurationName);
            try
            {
                CoreWS.AuditRecord(strMessage, aZaznamID, Action.Delete, Entity.ContractType);
                proxy.DeleteContractType(aContractTypeID);
                proxy.Close();
            }
            catch
            {
                proxy.Abort();
                throw;
            }
        }

        /// <summary>
        /// aZaznamID is never sent to the service. It appears only as the ID field of the audit
        /// prefix.
        /// </summary>
        public static JobTitleList GetJobTitles(JobTitleSearchCriteria aCriteria, long aZaznamID)
        {
            CoreClient proxy = new CoreClient(_endpointConfigurationName);
            try
            {
                CoreWS.AuditRecord(aCriteria, aZaznamID, Action.Select, Entity.JobTitle, "");
                JobTitleList jobTitles = proxy.GetJobTitles(aCriteria);
                proxy.Close();
                return jobTitles;
            }
            catch
            {
                proxy.Abort();
                throw;
            }
        }

        public static JobTitle InsertJobTitle(JobTitle aJobTitle, long aZaznamID)
        {
            CoreClient proxy = new CoreClient(_endpointConfigurationName);
            try
            {
                CoreWS.AuditRecord(aJobTitle, aZaznamID, Action.Insert, Entity.JobTitle, "");
                JobTitle jobTitle = proxy.InsertJobTitle(aJobTitle);
                proxy.Close();
                return jobTitle;
            }
            catch
            {
                proxy.Abort();
                throw;
            }
        }

        public static JobTitle UpdateJobTitle(JobTitle aJobTitle, long aZaznamID)
        {
            CoreClient proxy = new CoreClient(_endpointConfigurationName);
            try
            {
                CoreWS.AuditRecord(aJobTitle, aZaznamID, Action.Update, Entity.JobTitle, "");
                JobTitle jobTitle = proxy.UpdateJobTitle(aJobTitle);
                proxy.Close();
                return jobTitle;
            }
            catch
            {
                proxy.Abort();
                throw;
            }
        }

        public static void DeleteJobTitle(int aJobTitleID, long aZaznamID)
        {
            string strMessage = "JobTitleID: " + aJobTitleID.ToString() + " | ";
            CoreClient proxy = new CoreClient(_endpointConfigurationName);
            try
            {
                CoreWS.AuditRecord(strMessage, aZaznamID, Action.Delete, Entity.JobTitle);
                proxy.DeleteJobTitle(aJobTitleID);
                proxy.Close();
            }
            catch
            {
                proxy.Abort();
                throw;
            }
        }

        /// <summary>
        /// The Entity value is the only part of the prefix that names what was touched, so it must
        /// match the wrapped service call.
        /// </summary>
        public static WorkLoadTypeList GetWorkLoadTypes(WorkLoadTypeSearchCriteria aCriteria, long aZaznamID)
        {
            CoreClient proxy = new CoreClient(_endpointConfigurationName);
            try
            {
                CoreWS.AuditRecord(aCriteria, aZaznamID, Action.Select, Entity.WorkLoadType, "");
                WorkLoadTypeList workLoadTypes = proxy.GetWorkLoadTypes(aCriteria);
                proxy.Close();
                return workLoadTypes;
            }
            catch
            {
                proxy.Abort();
                throw;
            }
        }

        public static WorkLoadType InsertWorkLoadType(WorkLoadType aWorkLoadType, long aZaznamID)
        {
            CoreClient proxy = new CoreClient(_endpointConfigurationName);
            try
            {
                CoreWS.AuditRecord(aWorkLoadType, aZaznamID, Action.Insert, Entity.WorkLoadType, "");
                WorkLoadType workLoadType = proxy.InsertWorkLoadType(aWorkLoadType);
                proxy.Close();
                return workLoadType;
            }
            catch
            {
                proxy.Abort();
                throw;
            }
        }

        public static WorkLoadType UpdateWorkLoadType(WorkLoadType aWorkLoadType, long aZaznamID)
        {
            CoreClient proxy = new CoreClient(_endpointConfigurationName);
            try
            {
                CoreWS.AuditRecord(aWorkLoadType, aZaznamID, Action.Update, Entity.WorkLoadType, "");
                WorkLoadType workLoadType = proxy.UpdateWorkLoadType(aWorkLoadType);
                proxy.Close();
                return workLoadType;
            }
            catch
            {
                proxy.Abort();
                throw;
            }
        }

        public static void DeleteWorkLoadType(int aWorkLoadTypeID, long aZaznamID)
        {
            string strMessage = "WorkLoadTypeID: " + aWorkLoadTypeID.ToString() + " | ";
            CoreClient proxy = new CoreClient(_endpointConfigurationName);
            try
            {
                CoreWS.AuditRecord(strMessage, aZaznamID, Action.Delete, Entity.WorkLoadType);
                proxy.DeleteWorkLoadType(aWorkLoadTypeID);
                proxy.Close();
            }
            catch
            {
                proxy.Abort();
                throw;
            }
        }

        /// <summary>
        /// Passes an empty direction, which the five-argument overload turns into Request. An
        /// argument typed as string binds to the string overload below instead, so this one only
        /// takes non-string static types.
        /// </summary>
        private static void AuditRecord(object aObj, long aZaznamID, Action aAkce, Entity aEntita)
        {
            CoreWS.AuditRecord(aObj, aZaznamID, aAkce, aEntita, "");
        }

        /// <summary>
        /// Builds one audit line from a data-contract object: the prefix, the direction, then one
        /// "Name: Value | " pair per child element of the serialized root. For example, a root with
        /// children A holding 1 and B holding x gives "... | Request | A: 1 | B: x | ".
        /// XElement.Value concatenates all nested text, so a child that is itself an object or
        /// collection is flattened into one run of text with no separators.
        /// </summary>
        private static void AuditRecord(object aObj, long aZaznamID, Action aAkce, Entity aEntita, string aSmer)
        {
            // A null or empty aSmer means Request. The only other value passed in this class is
            // Response, from GetContracts.
            string strDirection = "Request";
            if (!string.IsNullOrEmpty(aSmer))
            {
                strDirection = aSmer;
            }

            string strLogMess = "";
            // The serializer is built for the runtime type of aObj, so a null aObj throws here
            // before anything is logged.
            System.Runtime.Serialization.DataContractSerializer serializer = new System.Runtime.Serialization.DataContractSerializer(aObj.GetType());
            System.Text.StringBuilder stringBuilder = new System.Text.StringBuilder();
            // Disposing the writer at the end of the using block flushes it. Reading stringBuilder
            // before that point could give incomplete XML.
            using (System.Xml.XmlWriter xmlWriter = System.Xml.XmlWriter.Create(stringBuilder))
            {
                serializer.WriteObject(xmlWriter, aObj);
            }

            string strCriteria = stringBuilder.ToString();
            strLogMess = CoreWS.PrepareAuditRecord(aZaznamID, aAkce, aEntita);
            strLogMess = strLogMess + strDirection + " | ";
            // Only direct children of the root are visited. The root element's own name and all
            // attributes are left out of the line.
            foreach (System.Xml.Linq.XElement xEl in System.Xml.Linq.XElement.Parse(strCriteria).Elements())
            {
                // LocalName drops any namespace, so entries show the bare element names.
                string strRadek = xEl.Name.LocalName.ToString();
                strLogMess = strLogMess + strRadek + ": ";
                strRadek = xEl.Value.ToString();
                strLogMess = strLogMess + strRadek + " | ";
            }

            // Each AuditRecord call makes exactly one ZapisAudit call, so each request or response
            // object becomes one audit line.
            ServiceUtils.ArchivZprac.ZapisAudit(strLogMess);
        }

        /// <summary>
        /// Delete path with no serialization and no direction segment. aLogMess is appended
        /// verbatim after the prefix, so it needs its own trailing separator, as the Delete
        /// methods' messages have.
        /// </summary>
        private static void AuditRecord(string aLogMess, long aZaznamID, Action aAkce, Entity aEntita)
        {
            ServiceUtils.ArchivZprac.ZapisAudit(CoreWS.PrepareAuditRecord(aZaznamID, aAkce, aEntita) + aLogMess);
        }

        /// <summary>
        /// Common prefix for every audit line. For aZaznamID 42, Action.Insert and Entity.Employee
        /// it returns "ID: 42 | VIV.Core | Insert | Ent: Employee | ". Enum ToString yields the
        /// member name, or the number if the value has no named member.
        /// </summary>
        private static string PrepareAuditRecord(long aZaznamID, Action aAkce, Entity aEntita)
        {
            string strLogMess = "ID: " + aZaznamID.ToString() + " | VIV.Core | ";
            strLogMess = strLogMess + aAkce.ToString() + " | Ent: " + aEntita.ToString() + " | ";
            return strLogMess;
        }        
    }
}
