namespace VelreLia.VIV.Core.Service
{
    /// <summary>Client of the Core service (ICore); the endpoint comes from the application configuration.</summary>
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "3.0.0.0")]
    public partial class CoreClient : System.ServiceModel.ClientBase<VelreLia.VIV.Core.Service.ICore>, VelreLia.VIV.Core.Service.ICore
    {
        public CoreClient(string endpointConfigurationName) : base(endpointConfigurationName) { }
        public EmployeeList GetEmployees(EmployeeSearchCriteria criteria) { return base.Channel.GetEmployees(criteria); }
        public Employee InsertEmployee(Employee employee) { return base.Channel.InsertEmployee(employee); }
        public Employee UpdateEmployee(Employee employee) { return base.Channel.UpdateEmployee(employee); }
        public void DeleteEmployee(int employeeID) { base.Channel.DeleteEmployee(employeeID); }
        public DepartmentList GetDepartments(DepartmentSearchCriteria criteria) { return base.Channel.GetDepartments(criteria); }
        public Department InsertDepartment(Department department) { return base.Channel.InsertDepartment(department); }
        public Department UpdateDepartment(Department department) { return base.Channel.UpdateDepartment(department); }
        public void DeleteDepartment(int departmentID) { base.Channel.DeleteDepartment(departmentID); }
        public DepartmentTypeList GetDepartmentTypes(DepartmentTypeSearchCriteria criteria) { return base.Channel.GetDepartmentTypes(criteria); }
        public ContractList GetContracts(ContractSearchCriteria criteria) { return base.Channel.GetContracts(criteria); }
        public Contract InsertContract(Contract contract) { return base.Channel.InsertContract(contract); }
        public Contract UpdateContract(Contract contract) { return base.Channel.UpdateContract(contract); }
        public void DeleteContract(int contractID) { base.Channel.DeleteContract(contractID); }
        public ContractTypeList GetContractTypes(ContractTypeSearchCriteria criteria) { return base.Channel.GetContractTypes(criteria); }
        public ContractType InsertContractType(ContractType contractType) { return base.Channel.InsertContractType(contractType); }
        public ContractType UpdateContractType(ContractType contractType) { return base.Channel.UpdateContractType(contractType); }
        public void DeleteContractType(int contractTypeID) { base.Channel.DeleteContractType(contractTypeID); }
        public JobTitleList GetJobTitles(JobTitleSearchCriteria criteria) { return base.Channel.GetJobTitles(criteria); }
        public JobTitle InsertJobTitle(JobTitle jobTitle) { return base.Channel.InsertJobTitle(jobTitle); }
        public JobTitle UpdateJobTitle(JobTitle jobTitle) { return base.Channel.UpdateJobTitle(jobTitle); }
        public void DeleteJobTitle(int jobTitleID) { base.Channel.DeleteJobTitle(jobTitleID); }
        public LetterTitleList GetLetterTitles(LetterTitleSearchCriteria criteria) { return base.Channel.GetLetterTitles(criteria); }
        public LetterTitle InsertLetterTitle(LetterTitle letterTitle) { return base.Channel.InsertLetterTitle(letterTitle); }
        public LetterTitle UpdateLetterTitle(LetterTitle letterTitle) { return base.Channel.UpdateLetterTitle(letterTitle); }
        public void DeleteLetterTitle(int letterTitleID) { base.Channel.DeleteLetterTitle(letterTitleID); }
        public WorkLoadTypeList GetWorkLoadTypes(WorkLoadTypeSearchCriteria criteria) { return base.Channel.GetWorkLoadTypes(criteria); }
        public WorkLoadType InsertWorkLoadType(WorkLoadType workLoadType) { return base.Channel.InsertWorkLoadType(workLoadType); }
        public WorkLoadType UpdateWorkLoadType(WorkLoadType workLoadType) { return base.Channel.UpdateWorkLoadType(workLoadType); }
        public void DeleteWorkLoadType(int workLoadTypeID) { base.Channel.DeleteWorkLoadType(workLoadTypeID); }
        public LoanTitleList GetLoanTitles(LoanTitleSearchCriteria criteria) { return base.Channel.GetLoanTitles(criteria); }
        public LoanTitle InsertLoanTitle(LoanTitle LoanTitle) { return base.Channel.InsertLoanTitle(LoanTitle); }
        public LoanTitle UpdateLoanTitle(LoanTitle LoanTitle) { return base.Channel.UpdateLoanTitle(LoanTitle); }
        public void DeleteLoanTitle(int LoanTitleID) { base.Channel.DeleteLoanTitle(LoanTitleID); }
    }
}
