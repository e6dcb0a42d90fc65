#pragma warning disable 1591

namespace VelreLia.VIV.Core.Service {
    
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "3.0.0.0")]
    [System.ServiceModel.ServiceContractAttribute(Namespace="http://www.mivarix.cz/dotnet/VIV/v1.0.0.1", ConfigurationName="VelreLia.VIV.Core.Service.ICore")]
    public interface ICore {
        
        [System.ServiceModel.OperationContractAttribute(Action="http://www.mivarix.cz/dotnet/VIV/v1.0.0.1/IEmployee/GetEmployees", ReplyAction="http://www.mivarix.cz/dotnet/VIV/v1.0.0.1/IEmployee/GetEmployeesResponse")]
        [System.ServiceModel.FaultContractAttribute(typeof(ServiceFaultException), Action="http://www.mivarix.cz/dotnet/VIV/v1.0.0.1/IEmployee/GetEmployeesServiceFaultExceptionFault" +
            "", Name="ServiceFaultException")]
        VelreLia.VIV.Core.Service.EmployeeList GetEmployees(VelreLia.VIV.Core.Service.EmployeeSearchCriteria criteria);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://www.mivarix.cz/dotnet/VIV/v1.0.0.1/IEmployee/InsertEmployee", ReplyAction="http://www.mivarix.cz/dotnet/VIV/v1.0.0.1/IEmployee/InsertEmployeeResponse")]
        [System.ServiceModel.FaultContractAttribute(typeof(ServiceFaultException), Action="http://www.mivarix.cz/dotnet/VIV/v1.0.0.1/IEmployee/InsertEmployeeServiceFaultExceptionF" +
            "ault", Name="ServiceFaultException")]
        VelreLia.VIV.Core.Service.Employee InsertEmployee(VelreLia.VIV.Core.Service.Employee employee);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://www.mivarix.cz/dotnet/VIV/v1.0.0.1/IEmployee/UpdateEmployee", ReplyAction="http://www.mivarix.cz/dotnet/VIV/v1.0.0.1/IEmployee/UpdateEmployeeResponse")]
        [System.ServiceModel.FaultContractAttribute(typeof(ServiceFaultException), Action="http://www.mivarix.cz/dotnet/VIV/v1.0.0.1/IEmployee/UpdateEmployeeServiceFaultExceptionF" +
            "ault", Name="ServiceFaultException")]
        VelreLia.VIV.Core.Service.Employee UpdateEmployee(VelreLia.VIV.Core.Service.Employee employee);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://www.mivarix.cz/dotnet/VIV/v1.0.0.1/IEmployee/DeleteEmployee", ReplyAction="http://www.mivarix.cz/dotnet/VIV/v1.0.0.1/IEmployee/DeleteEmployeeResponse")]
        [System.ServiceModel.FaultContractAttribute(typeof(ServiceFaultException), Action="http://www.mivarix.cz/dotnet/VIV/v1.0.0.1/IEmployee/DeleteEmployeeServiceFaultExceptionF" +
            "ault", Name="ServiceFaultException")]
        void DeleteEmployee(int employeeID);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://www.mivarix.cz/dotnet/VIV/v1.0.0.1/IDepartment/GetDepartments", ReplyAction="http://www.mivarix.cz/dotnet/VIV/v1.0.0.1/IDepartment/GetDepartmentsResponse")]
        [System.ServiceModel.FaultContractAttribute(typeof(ServiceFaultException), Action="http://www.mivarix.cz/dotnet/VIV/v1.0.0.1/IDepartment/GetDepartmentsServiceFaultException" +
            "Fault", Name="ServiceFaultException")]
        VelreLia.VIV.Core.Service.DepartmentList GetDepartments(VelreLia.VIV.Core.Service.DepartmentSearchCriteria criteria);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://www.mivarix.cz/dotnet/VIV/v1.0.0.1/IDepartment/InsertDepartment", ReplyAction="http://www.mivarix.cz/dotnet/VIV/v1.0.0.1/IDepartment/InsertDepartmentResponse")]
        [System.ServiceModel.FaultContractAttribute(typeof(ServiceFaultException), Action="http://www.mivarix.cz/dotnet/VIV/v1.0.0.1/IDepartment/InsertDepartmentServiceFaultException" +
            "Fault", Name="ServiceFaultException")]
        VelreLia.VIV.Core.Service.Department InsertDepartment(VelreLia.VIV.Core.Service.Department department);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://www.mivarix.cz/dotnet/VIV/v1.0.0.1/IDepartment/UpdateDepartment", ReplyAction="http://www.mivarix.cz/dotnet/VIV/v1.0.0.1/IDepartment/UpdateDepartmentResponse")]
        [System.ServiceModel.FaultContractAttribute(typeof(ServiceFaultException), Action="http://www.mivarix.cz/dotnet/VIV/v1.0.0.1/IDepartment/UpdateDepartmentServiceFaultException" +
            "Fault", Name="ServiceFaultException")]
        VelreLia.VIV.Core.Service.Department UpdateDepartment(VelreLia.VIV.Core.Service.Department department);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://www.mivarix.cz/dotnet/VIV/v1.0.0.1/IDepartment/DeleteDepartment", ReplyAction="http://www.mivarix.cz/dotnet/VIV/v1.0.0.1/IDepartment/DeleteDepartmentResponse")]
        [System.ServiceModel.FaultContractAttribute(typeof(ServiceFaultException), Action="http://www.mivarix.cz/dotnet/VIV/v1.0.0.1/IDepartment/DeleteDepartmentServiceFaultExcep" +
            "tionFault", Name="ServiceFaultException")]
        void DeleteDepartment(int departmentID);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://www.mivarix.cz/dotnet/VIV/v1.0.0.1/IDepartmentType/GetDepartmentTypes", ReplyAction="http://www.mivarix.cz/dotnet/VIV/v1.0.0.1/IDepartmentType/GetDepartmentTypesResponse")]
        [System.ServiceModel.FaultContractAttribute(typeof(ServiceFaultException), Action="http://www.mivarix.cz/dotnet/VIV/v1.0.0.1/IDepartmentType/GetDepartmentTypesServiceFaul" +
            "tExceptionFault", Name="ServiceFaultException")]
        VelreLia.VIV.Core.Service.DepartmentTypeList GetDepartmentTypes(VelreLia.VIV.Core.Service.DepartmentTypeSearchCriteria criteria);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://www.mivarix.cz/dotnet/VIV/v1.0.0.1/IContract/GetContracts", ReplyAction="http://www.mivarix.cz/dotnet/VIV/v1.0.0.1/IContract/GetContractsResponse")]
        [System.ServiceModel.FaultContractAttribute(typeof(ServiceFaultException), Action="http://www.mivarix.cz/dotnet/VIV/v1.0.0.1/IContract/GetContractsServiceFaultExceptionF" +
            "ault", Name="ServiceFaultException")]
        VelreLia.VIV.Core.Service.ContractList GetContracts(VelreLia.VIV.Core.Service.ContractSearchCriteria criteria);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://www.mivarix.cz/dotnet/VIV/v1.0.0.1/IContract/InsertContract", ReplyAction="http://www.mivarix.cz/dotnet/VIV/v1.0.0.1/IContract/InsertContractResponse")]
        [System.ServiceModel.FaultContractAttribute(typeof(ServiceFaultException), Action="http://www.mivarix.cz/dotnet/VIV/v1.0.0.1/IContract/InsertContractServiceFaultExceptionFa" +
            "ult", Name="ServiceFaultException")]
        VelreLia.VIV.Core.Service.Contract InsertContract(VelreLia.VIV.Core.Service.Contract contract);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://www.mivarix.cz/dotnet/VIV/v1.0.0.1/IContract/UpdateContract", ReplyAction="http://www.mivarix.cz/dotnet/VIV/v1.0.0.1/IContract/UpdateContractResponse")]
        [System.ServiceModel.FaultContractAttribute(typeof(ServiceFaultException), Action="http://www.mivarix.cz/dotnet/VIV/v1.0.0.1/IContract/UpdateContractServiceFaultExceptionF" +
            "ault", Name="ServiceFaultException")]
        VelreLia.VIV.Core.Service.Contract UpdateContract(VelreLia.VIV.Core.Service.Contract contract);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://www.mivarix.cz/dotnet/VIV/v1.0.0.1/IContract/DeleteContract", ReplyAction="http://www.mivarix.cz/dotnet/VIV/v1.0.0.1/IContract/DeleteContractResponse")]
        [System.ServiceModel.FaultContractAttribute(typeof(ServiceFaultException), Action="http://www.mivarix.cz/dotnet/VIV/v1.0.0.1/IContract/DeleteContractServiceFaultExceptio" +
            "nFault", Name="ServiceFaultException")]
        void DeleteContract(int contractID);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://www.mivarix.cz/dotnet/VIV/v1.0.0.1/IContractType/GetContractTypes", ReplyAction="http://www.mivarix.cz/dotnet/VIV/v1.0.0.1/IContractType/GetContractTypesResponse")]
        [System.ServiceModel.FaultContractAttribute(typeof(ServiceFaultException), Action="http://www.mivarix.cz/dotnet/VIV/v1.0.0.1/IContractType/GetContractTypesServiceFault" +
            "ExceptionFault", Name="ServiceFaultException")]
        VelreLia.VIV.Core.Service.ContractTypeList GetContractTypes(VelreLia.VIV.Core.Service.ContractTypeSearchCriteria criteria);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://www.mivarix.cz/dotnet/VIV/v1.0.0.1/IContractType/InsertContractType", ReplyAction="http://www.mivarix.cz/dotnet/VIV/v1.0.0.1/IContractType/InsertContractTypeResponse")]
        [System.ServiceModel.FaultContractAttribute(typeof(ServiceFaultException), Action="http://www.mivarix.cz/dotnet/VIV/v1.0.0.1/IContractType/InsertContractTypeServiceFaul" +
            "tExceptionFault", Name="ServiceFaultException")]
        VelreLia.VIV.Core.Service.ContractType InsertContractType(VelreLia.VIV.Core.Service.ContractType contractType);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://www.mivarix.cz/dotnet/VIV/v1.0.0.1/IContractType/UpdateContractType", ReplyAction="http://www.mivarix.cz/dotnet/VIV/v1.0.0.1/IContractType/UpdateContractTypeResponse")]
        [System.ServiceModel.FaultContractAttribute(typeof(ServiceFaultException), Action="http://www.mivarix.cz/dotnet/VIV/v1.0.0.1/IContractType/UpdateContractTypeServiceFaul" +
            "tExceptionFault", Name="ServiceFaultException")]
        VelreLia.VIV.Core.Service.ContractType UpdateContractType(VelreLia.VIV.Core.Service.ContractType contractType);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://www.mivarix.cz/dotnet/VIV/v1.0.0.1/IContractType/DeleteContractType", ReplyAction="http://www.mivarix.cz/dotnet/VIV/v1.0.0.1/IContractType/DeleteContractTypeResponse")]
        [System.ServiceModel.FaultContractAttribute(typeof(ServiceFaultException), Action="http://www.mivarix.cz/dotnet/VIV/v1.0.0.1/IContractType/DeleteContractTypeServiceFa" +
            "ultExceptionFault", Name="ServiceFaultException")]
        void DeleteContractType(int contractTypeID);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://www.mivarix.cz/dotnet/VIV/v1.0.0.1/IJobTitle/GetJobTitles", ReplyAction="http://www.mivarix.cz/dotnet/VIV/v1.0.0.1/IJobTitle/GetJobTitlesResponse")]
        [System.ServiceModel.FaultContractAttribute(typeof(ServiceFaultException), Action="http://www.mivarix.cz/dotnet/VIV/v1.0.0.1/IJobTitle/GetJobTitlesServiceFaultExcept" +
            "ionFault", Name="ServiceFaultException")]
        VelreLia.VIV.Core.Service.JobTitleList GetJobTitles(VelreLia.VIV.Core.Service.JobTitleSearchCriteria criteria);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://www.mivarix.cz/dotnet/VIV/v1.0.0.1/IJobTitle/InsertJobTitle", ReplyAction="http://www.mivarix.cz/dotnet/VIV/v1.0.0.1/IJobTitle/InsertJobTitleResponse")]
        [System.ServiceModel.FaultContractAttribute(typeof(ServiceFaultException), Action="http://www.mivarix.cz/dotnet/VIV/v1.0.0.1/IJobTitle/InsertJobTitleServiceFaultExcep" +
            "tionFault", Name="ServiceFaultException")]
        VelreLia.VIV.Core.Service.JobTitle InsertJobTitle(VelreLia.VIV.Core.Service.JobTitle jobTitle);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://www.mivarix.cz/dotnet/VIV/v1.0.0.1/IJobTitle/UpdateJobTitle", ReplyAction="http://www.mivarix.cz/dotnet/VIV/v1.0.0.1/IJobTitle/UpdateJobTitleResponse")]
        [System.ServiceModel.FaultContractAttribute(typeof(ServiceFaultException), Action="http://www.mivarix.cz/dotnet/VIV/v1.0.0.1/IJobTitle/UpdateJobTitleServiceFaultExcep" +
            "tionFault", Name="ServiceFaultException")]
        VelreLia.VIV.Core.Service.JobTitle UpdateJobTitle(VelreLia.VIV.Core.Service.JobTitle jobTitle);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://www.mivarix.cz/dotnet/VIV/v1.0.0.1/IJobTitle/DeleteJobTitle", ReplyAction="http://www.mivarix.cz/dotnet/VIV/v1.0.0.1/IJobTitle/DeleteJobTitleResponse")]
        [System.ServiceModel.FaultContractAttribute(typeof(ServiceFaultException), Action="http://www.mivarix.cz/dotnet/VIV/v1.0.0.1/IJobTitle/DeleteJobTitleServiceFaultExce" +
            "ptionFault", Name="ServiceFaultException")]
        void DeleteJobTitle(int jobTitleID);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://www.mivarix.cz/dotnet/VIV/v1.0.0.1/ILetterTitle/GetLetterTitles", ReplyAction="http://www.mivarix.cz/dotnet/VIV/v1.0.0.1/ILetterTitle/GetLetterTitlesResponse")]
        [System.ServiceModel.FaultContractAttribute(typeof(ServiceFaultException), Action="http://www.mivarix.cz/dotnet/VIV/v1.0.0.1/ILetterTitle/GetLetterTitlesServiceFault" +
            "ExceptionFault", Name="ServiceFaultException")]
        VelreLia.VIV.Core.Service.LetterTitleList GetLetterTitles(VelreLia.VIV.Core.Service.LetterTitleSearchCriteria criteria);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://www.mivarix.cz/dotnet/VIV/v1.0.0.1/ILetterTitle/InsertLetterTitle", ReplyAction="http://www.mivarix.cz/dotnet/VIV/v1.0.0.1/ILetterTitle/InsertLetterTitleResponse")]
        [System.ServiceModel.FaultContractAttribute(typeof(ServiceFaultException), Action="http://www.mivarix.cz/dotnet/VIV/v1.0.0.1/ILetterTitle/InsertLetterTitleServiceFau" +
            "ltExceptionFault", Name="ServiceFaultException")]
        VelreLia.VIV.Core.Service.LetterTitle InsertLetterTitle(VelreLia.VIV.Core.Service.LetterTitle letterTitle);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://www.mivarix.cz/dotnet/VIV/v1.0.0.1/ILetterTitle/UpdateLetterTitle", ReplyAction="http://www.mivarix.cz/dotnet/VIV/v1.0.0.1/ILetterTitle/UpdateLetterTitleResponse")]
        [System.ServiceModel.FaultContractAttribute(typeof(ServiceFaultException), Action="http://www.mivarix.cz/dotnet/VIV/v1.0.0.1/ILetterTitle/UpdateLetterTitleServiceFau" +
            "ltExceptionFault", Name="ServiceFaultException")]
        VelreLia.VIV.Core.Service.LetterTitle UpdateLetterTitle(VelreLia.VIV.Core.Service.LetterTitle letterTitle);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://www.mivarix.cz/dotnet/VIV/v1.0.0.1/ILetterTitle/DeleteLetterTitle", ReplyAction="http://www.mivarix.cz/dotnet/VIV/v1.0.0.1/ILetterTitle/DeleteLetterTitleResponse")]
        [System.ServiceModel.FaultContractAttribute(typeof(ServiceFaultException), Action="http://www.mivarix.cz/dotnet/VIV/v1.0.0.1/ILetterTitle/DeleteLetterTitleServiceFaul" +
            "tExceptionFault", Name="ServiceFaultException")]
        void DeleteLetterTitle(int letterTitleID);

        [System.ServiceModel.OperationContractAttribute(Action="http://www.mivarix.cz/dotnet/VIV/v1.0.0.1/IWorkLoadType/GetWorkLoadTypes", ReplyAction="http://www.mivarix.cz/dotnet/VIV/v1.0.0.1/IWorkLoadType/GetWorkLoadTypesResponse")]
        [System.ServiceModel.FaultContractAttribute(typeof(ServiceFaultException), Action="http://www.mivarix.cz/dotnet/VIV/v1.0.0.1/IWorkLoadType/GetWorkLoadTypesServiceFa" +
            "ultExceptionFault", Name="ServiceFaultException")]
        VelreLia.VIV.Core.Service.WorkLoadTypeList GetWorkLoadTypes(VelreLia.VIV.Core.Service.WorkLoadTypeSearchCriteria criteria);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://www.mivarix.cz/dotnet/VIV/v1.0.0.1/IWorkLoadType/InsertWorkLoadType", ReplyAction="http://www.mivarix.cz/dotnet/VIV/v1.0.0.1/IWorkLoadType/InsertWorkLoadTypeResponse")]
        [System.ServiceModel.FaultContractAttribute(typeof(ServiceFaultException), Action="http://www.mivarix.cz/dotnet/VIV/v1.0.0.1/IWorkLoadType/InsertWorkLoadTypeService" +
            "FaultExceptionFault", Name="ServiceFaultException")]
        VelreLia.VIV.Core.Service.WorkLoadType InsertWorkLoadType(VelreLia.VIV.Core.Service.WorkLoadType workLoadType);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://www.mivarix.cz/dotnet/VIV/v1.0.0.1/IWorkLoadType/UpdateWorkLoadType", ReplyAction="http://www.mivarix.cz/dotnet/VIV/v1.0.0.1/IWorkLoadType/UpdateWorkLoadTypeResponse")]
        [System.ServiceModel.FaultContractAttribute(typeof(ServiceFaultException), Action="http://www.mivarix.cz/dotnet/VIV/v1.0.0.1/IWorkLoadType/UpdateWorkLoadTypeService" +
            "FaultExceptionFault", Name="ServiceFaultException")]
        VelreLia.VIV.Core.Service.WorkLoadType UpdateWorkLoadType(VelreLia.VIV.Core.Service.WorkLoadType workLoadType);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://www.mivarix.cz/dotnet/VIV/v1.0.0.1/IWorkLoadType/DeleteWorkLoadType", ReplyAction="http://www.mivarix.cz/dotnet/VIV/v1.0.0.1/IWorkLoadType/DeleteWorkLoadTypeResponse")]
        [System.ServiceModel.FaultContractAttribute(typeof(ServiceFaultException), Action="http://www.mivarix.cz/dotnet/VIV/v1.0.0.1/IWorkLoadType/DeleteWorkLoadTypeServiceFa" +
            "ultExceptionFault", Name="ServiceFaultException")]
        void DeleteWorkLoadType(int workLoadTypeID);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://www.mivarix.cz/dotnet/VIV/v1.0.0.1/ILoanTitle/GetLoanTitles", ReplyAction="http://www.mivarix.cz/dotnet/VIV/v1.0.0.1/ILoanTitle/GetLoanTitlesResponse")]
        [System.ServiceModel.FaultContractAttribute(typeof(ServiceFaultException), Action="http://www.mivarix.cz/dotnet/VIV/v1.0.0.1/ILoanTitle/GetLoanTitlesServiceFaultExce" +
            "ptionFault", Name="ServiceFaultException")]
        VelreLia.VIV.Core.Service.LoanTitleList GetLoanTitles(VelreLia.VIV.Core.Service.LoanTitleSearchCriteria criteria);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://www.mivarix.cz/dotnet/VIV/v1.0.0.1/ILoanTitle/InsertLoanTitle", ReplyAction="http://www.mivarix.cz/dotnet/VIV/v1.0.0.1/ILoanTitle/InsertLoanTitleResponse")]
        [System.ServiceModel.FaultContractAttribute(typeof(ServiceFaultException), Action="http://www.mivarix.cz/dotnet/VIV/v1.0.0.1/ILoanTitle/InsertLoanTitleServiceFault" +
            "ExceptionFault", Name="ServiceFaultException")]
        VelreLia.VIV.Core.Service.LoanTitle InsertLoanTitle(VelreLia.VIV.Core.Service.LoanTitle LoanTitle);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://www.mivarix.cz/dotnet/VIV/v1.0.0.1/ILoanTitle/UpdateLoanTitle", ReplyAction="http://www.mivarix.cz/dotnet/VIV/v1.0.0.1/ILoanTitle/UpdateLoanTitleResponse")]
        [System.ServiceModel.FaultContractAttribute(typeof(ServiceFaultException), Action="http://www.mivarix.cz/dotnet/VIV/v1.0.0.1/ILoanTitle/UpdateLoanTitleServiceFault" +
            "ExceptionFault", Name="ServiceFaultException")]
        VelreLia.VIV.Core.Service.LoanTitle UpdateLoanTitle(VelreLia.VIV.Core.Service.LoanTitle LoanTitle);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://www.mivarix.cz/dotnet/VIV/v1.0.0.1/ILoanTitle/DeleteLoanTitle", ReplyAction="http://www.mivarix.cz/dotnet/VIV/v1.0.0.1/ILoanTitle/DeleteLoanTitleResponse")]
        [System.ServiceModel.FaultContractAttribute(typeof(ServiceFaultException), Action="http://www.mivarix.cz/dotnet/VIV/v1.0.0.1/ILoanTitle/DeleteLoanTitleServiceFaultE" +
            "xceptionFault", Name="ServiceFaultException")]
        void DeleteLoanTitle(int LoanTitleID);
    }    
}

#pragma warning restore 1591
