// Stand-in for the remote VIV "Core" WCF service (contract ICore) that BelnoTro's cmsscore sync calls.
// It keeps the entities it receives in memory, gives new ones an ID and answers searches from them.
using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel;
using VelreLia.VIV.Core.Service;

namespace BelnoTro.Services
{
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.Single, ConcurrencyMode = ConcurrencyMode.Single, IncludeExceptionDetailInFaults = true)]
    public class CoreService : ICore
    {
        public readonly List<Employee> Employees = new List<Employee>();
        public readonly List<Contract> Contracts = new List<Contract>();
        public readonly List<Department> Departments = new List<Department>();
        public readonly List<ContractType> ContractTypes = new List<ContractType>();
        public readonly List<JobTitle> JobTitles = new List<JobTitle>();
        public readonly List<WorkLoadType> WorkLoadTypes = new List<WorkLoadType>();
        /// <summary>Every call as "Operation: key fields", in the order received.</summary>
        public readonly List<string> Calls = new List<string>();
        private int _nextId = 1;

        private T Insert<T>(List<T> list, T item, Action<T, int> setId, string what)
        {
            int id = _nextId++;
            setId(item, id);
            list.Add(item);
            Calls.Add("Insert" + what + ": " + id);
            return item;
        }

        private T Update<T>(List<T> list, T item, Func<T, int> id, string what)
        {
            int index = list.FindIndex(x => id(x) == id(item));
            if (index < 0)
                throw new FaultException<ServiceFaultException>(new ServiceFaultException { Source = "Core", Message = what + " " + id(item) + " not found" }, what + " not found");
            list[index] = item;
            Calls.Add("Update" + what + ": " + id(item));
            return item;
        }

        private void Delete<T>(List<T> list, int key, Func<T, int> id, Action<T> deactivate, string what)
        {
            T item = list.FirstOrDefault(x => id(x) == key);
            if (item == null)
                throw new FaultException<ServiceFaultException>(new ServiceFaultException { Source = "Core", Message = what + " " + key + " not found" }, what + " not found");
            deactivate(item);
            Calls.Add("Delete" + what + ": " + key);
        }

        public EmployeeList GetEmployees(EmployeeSearchCriteria c)
        {
            Calls.Add("GetEmployees: " + (c.ByPersonalNumber ? "PersonalNumber " + c.PersonalNumber : "EmployeeID " + c.EmployeeID));
            return new EmployeeList
            {
                Employees = Employees.Where(e => (c.IncludeDeleted || e.IsActive)
                    && (!c.ByPersonalNumber || e.PersonalNumber == c.PersonalNumber)
                    && (!c.ByEmployeeID || e.EmployeeID == c.EmployeeID)).ToArray()
            };
        }

        public Employee InsertEmployee(Employee e) { e.IsActive = true; return Insert(Employees, e, (x, i) => x.EmployeeID = i, "Employee"); }
        public Employee UpdateEmployee(Employee e) { return Update(Employees, e, x => x.EmployeeID, "Employee"); }
        public void DeleteEmployee(int id) { Delete(Employees, id, x => x.EmployeeID, x => x.IsActive = false, "Employee"); }

        public DepartmentList GetDepartments(DepartmentSearchCriteria c)
        {
            Calls.Add("GetDepartments: " + (c.ByDepartmentCode ? "DepartmentCode " + c.DepartmentCode : "DepartmentID " + c.DepartmentID));
            return new DepartmentList
            {
                Departments = Departments.Where(d => (c.IncludeDeleted || d.IsActive)
                    && (!c.ByDepartmentCode || d.DepartmentCode == c.DepartmentCode)
                    && (!c.ByDepartmentID || d.DepartmentID == c.DepartmentID)).ToArray()
            };
        }

        public Department InsertDepartment(Department d) { return Insert(Departments, d, (x, i) => x.DepartmentID = i, "Department"); }
        public Department UpdateDepartment(Department d) { return Update(Departments, d, x => x.DepartmentID, "Department"); }
        public void DeleteDepartment(int id) { Delete(Departments, id, x => x.DepartmentID, x => x.IsActive = false, "Department"); }

        public DepartmentTypeList GetDepartmentTypes(DepartmentTypeSearchCriteria c)
        {
            Calls.Add("GetDepartmentTypes");
            return new DepartmentTypeList { DepartmentTypes = new DepartmentType[0] };
        }

        public ContractList GetContracts(ContractSearchCriteria c)
        {
            Calls.Add("GetContracts: " + (c.ByEmployeeID ? "EmployeeID " + c.EmployeeID + " " : "") + (c.ByContractNumber ? "ContractNumber " + c.ContractNumber : "") + (c.ByJobTitleID ? "JobTitleID " + c.JobTitleID : ""));
            return new ContractList
            {
                Contracts = Contracts.Where(k => (c.IncludeDeleted || k.IsActive)
                    && (!c.ByEmployeeID || k.EmployeeID == c.EmployeeID)
                    && (!c.ByContractNumber || k.ContractNumber == c.ContractNumber)
                    && (!c.ByContractID || k.ContractID == c.ContractID)
                    && (!c.ByJobTitleID || k.JobTitleID == c.JobTitleID)).ToArray()
            };
        }

        public Contract InsertContract(Contract k) { return Insert(Contracts, k, (x, i) => x.ContractID = i, "Contract"); }
        public Contract UpdateContract(Contract k) { return Update(Contracts, k, x => x.ContractID, "Contract"); }
        public void DeleteContract(int id) { Delete(Contracts, id, x => x.ContractID, x => x.IsActive = false, "Contract"); }

        public ContractTypeList GetContractTypes(ContractTypeSearchCriteria c)
        {
            Calls.Add("GetContractTypes: " + (c.ByContractTypeExtCode ? "ExtCode " + c.ContractTypeExtCode : "ID " + c.ContractTypeID));
            return new ContractTypeList
            {
                ContractTypes = ContractTypes.Where(t => (!c.ByContractTypeExtCode || t.ContractTypeExtCode == c.ContractTypeExtCode)
                    && (!c.ByContractTypeID || t.ContractTypeID == c.ContractTypeID)).ToArray()
            };
        }

        public ContractType InsertContractType(ContractType t) { t.IsActive = true; return Insert(ContractTypes, t, (x, i) => x.ContractTypeID = i, "ContractType"); }
        public ContractType UpdateContractType(ContractType t) { return Update(ContractTypes, t, x => x.ContractTypeID, "ContractType"); }
        public void DeleteContractType(int id) { Delete(ContractTypes, id, x => x.ContractTypeID, x => x.IsActive = false, "ContractType"); }

        public JobTitleList GetJobTitles(JobTitleSearchCriteria c)
        {
            Calls.Add("GetJobTitles: " + (c.ByJobTitleExtCode ? "ExtCode " + c.JobTitleExtCode : "ID " + c.JobTitleID));
            return new JobTitleList
            {
                JobTitles = JobTitles.Where(j => (!c.ByJobTitleExtCode || j.JobTitleExtCode == c.JobTitleExtCode)
                    && (!c.ByJobTitleID || j.JobTitleID == c.JobTitleID)).ToArray()
            };
        }

        public JobTitle InsertJobTitle(JobTitle j) { return Insert(JobTitles, j, (x, i) => x.JobTitleID = i, "JobTitle"); }
        public JobTitle UpdateJobTitle(JobTitle j) { return Update(JobTitles, j, x => x.JobTitleID, "JobTitle"); }
        public void DeleteJobTitle(int id) { Delete(JobTitles, id, x => x.JobTitleID, x => x.IsActive = false, "JobTitle"); }

        public WorkLoadTypeList GetWorkLoadTypes(WorkLoadTypeSearchCriteria c)
        {
            Calls.Add("GetWorkLoadTypes: " + (c.ByWorkLoadTypeExtCode ? "ExtCode " + c.WorkLoadTypeExtCode : "ID " + c.WorkLoadTypeID));
            return new WorkLoadTypeList
            {
                WorkLoadTypes = WorkLoadTypes.Where(w => (!c.ByWorkLoadTypeExtCode || w.WorkLoadTypeExtCode == c.WorkLoadTypeExtCode)
                    && (!c.ByWorkLoadTypeID || w.WorkLoadTypeID == c.WorkLoadTypeID)).ToArray()
            };
        }

        public WorkLoadType InsertWorkLoadType(WorkLoadType w) { return Insert(WorkLoadTypes, w, (x, i) => x.WorkLoadTypeID = i, "WorkLoadType"); }
        public WorkLoadType UpdateWorkLoadType(WorkLoadType w) { return Update(WorkLoadTypes, w, x => x.WorkLoadTypeID, "WorkLoadType"); }
        public void DeleteWorkLoadType(int id) { Delete(WorkLoadTypes, id, x => x.WorkLoadTypeID, x => x.IsActive = false, "WorkLoadType"); }

        // Letter and loan titles are part of the contract; the sync never sends them.
        public LetterTitleList GetLetterTitles(LetterTitleSearchCriteria c) { throw new NotSupportedException("GetLetterTitles"); }
        public LetterTitle InsertLetterTitle(LetterTitle t) { throw new NotSupportedException("InsertLetterTitle"); }
        public LetterTitle UpdateLetterTitle(LetterTitle t) { throw new NotSupportedException("UpdateLetterTitle"); }
        public void DeleteLetterTitle(int id) { throw new NotSupportedException("DeleteLetterTitle"); }
        public LoanTitleList GetLoanTitles(LoanTitleSearchCriteria c) { throw new NotSupportedException("GetLoanTitles"); }
        public LoanTitle InsertLoanTitle(LoanTitle t) { throw new NotSupportedException("InsertLoanTitle"); }
        public LoanTitle UpdateLoanTitle(LoanTitle t) { throw new NotSupportedException("UpdateLoanTitle"); }
        public void DeleteLoanTitle(int id) { throw new NotSupportedException("DeleteLoanTitle"); }
    }
}
