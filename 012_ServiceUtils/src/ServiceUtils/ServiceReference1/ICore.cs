#pragma warning disable 1591

namespace ServiceUtils.ServiceReference1 {
    using VelreLia.VIV.Core.Service;
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ServiceModel.ServiceContractAttribute(ConfigurationName="ServiceReference1.ICore")]
    public interface ICore {
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IContract/GetContracts", ReplyAction="http://tempuri.org/IContract/GetContractsResponse")]
        [System.ServiceModel.FaultContractAttribute(typeof(ServiceUtils.ServiceReference1.ServiceFaultException), Action="http://tempuri.org/IContract/GetContractsServiceFaultExceptionFault", Name="ServiceFaultException", Namespace="http://schemas.datacontract.org/2004/07/WCFServiceMIVARIX")]
        ContractList GetContracts(ContractSearchCriteria criteria);

        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IContract/InsertContract", ReplyAction="http://tempuri.org/IContract/InsertContractResponse")]
        [System.ServiceModel.FaultContractAttribute(typeof(ServiceUtils.ServiceReference1.ServiceFaultException), Action="http://tempuri.org/IContract/InsertContractServiceFaultExceptionFault", Name="ServiceFaultException", Namespace="http://schemas.datacontract.org/2004/07/WCFServiceMIVARIX")]
        Contract InsertContract(Contract contract);

        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IContract/UpdateContract", ReplyAction="http://tempuri.org/IContract/UpdateContractResponse")]
        [System.ServiceModel.FaultContractAttribute(typeof(ServiceUtils.ServiceReference1.ServiceFaultException), Action="http://tempuri.org/IContract/UpdateContractServiceFaultExceptionFault", Name="ServiceFaultException", Namespace="http://schemas.datacontract.org/2004/07/WCFServiceMIVARIX")]
        Contract UpdateContract(Contract contract);

        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IContract/DeleteContract", ReplyAction="http://tempuri.org/IContract/DeleteContractResponse")]
        [System.ServiceModel.FaultContractAttribute(typeof(ServiceUtils.ServiceReference1.ServiceFaultException), Action="http://tempuri.org/IContract/DeleteContractServiceFaultExceptionFault", Name="ServiceFaultException", Namespace="http://schemas.datacontract.org/2004/07/WCFServiceMIVARIX")]
        void DeleteContract(int contractID);

        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IEmployee/GetEmployees", ReplyAction="http://tempuri.org/IEmployee/GetEmployeesResponse")]
        [System.ServiceModel.FaultContractAttribute(typeof(ServiceUtils.ServiceReference1.ServiceFaultException), Action="http://tempuri.org/IEmployee/GetEmployeesServiceFaultExceptionFault", Name="ServiceFaultException", Namespace="http://schemas.datacontract.org/2004/07/WCFServiceMIVARIX")]
        EmployeeList GetEmployees(EmployeeSearchCriteria criteria);

        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IEmployee/InsertEmployee", ReplyAction="http://tempuri.org/IEmployee/InsertEmployeeResponse")]
        [System.ServiceModel.FaultContractAttribute(typeof(ServiceUtils.ServiceReference1.ServiceFaultException), Action="http://tempuri.org/IEmployee/InsertEmployeeServiceFaultExceptionFault", Name="ServiceFaultException", Namespace="http://schemas.datacontract.org/2004/07/WCFServiceMIVARIX")]
        Employee InsertEmployee(Employee employee);

        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IEmployee/UpdateEmployee", ReplyAction="http://tempuri.org/IEmployee/UpdateEmployeeResponse")]
        [System.ServiceModel.FaultContractAttribute(typeof(ServiceUtils.ServiceReference1.ServiceFaultException), Action="http://tempuri.org/IEmployee/UpdateEmployeeServiceFaultExceptionFault", Name="ServiceFaultException", Namespace="http://schemas.datacontract.org/2004/07/WCFServiceMIVARIX")]
        Employee UpdateEmployee(Employee employee);

        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IEmployee/DeleteEmployee", ReplyAction="http://tempuri.org/IEmployee/DeleteEmployeeResponse")]
        [System.ServiceModel.FaultContractAttribute(typeof(ServiceUtils.ServiceReference1.ServiceFaultException), Action="http://tempuri.org/IEmployee/DeleteEmployeeServiceFaultExceptionFault", Name="ServiceFaultException", Namespace="http://schemas.datacontract.org/2004/07/WCFServiceMIVARIX")]
        void DeleteEmployee(int employeeID);

        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IDepartment/GetDepartments", ReplyAction="http://tempuri.org/IDepartment/GetDepartmentsResponse")]
        [System.ServiceModel.FaultContractAttribute(typeof(ServiceUtils.ServiceReference1.ServiceFaultException), Action="http://tempuri.org/IDepartment/GetDepartmentsServiceFaultExceptionFault", Name="ServiceFaultException", Namespace="http://schemas.datacontract.org/2004/07/WCFServiceMIVARIX")]
        DepartmentList GetDepartments(DepartmentSearchCriteria criteria);

        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IDepartment/InsertDepartment", ReplyAction="http://tempuri.org/IDepartment/InsertDepartmentResponse")]
        [System.ServiceModel.FaultContractAttribute(typeof(ServiceUtils.ServiceReference1.ServiceFaultException), Action="http://tempuri.org/IDepartment/InsertDepartmentServiceFaultExceptionFault", Name="ServiceFaultException", Namespace="http://schemas.datacontract.org/2004/07/WCFServiceMIVARIX")]
        Department InsertDepartment(Department department);

        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IDepartment/UpdateDepartment", ReplyAction="http://tempuri.org/IDepartment/UpdateDepartmentResponse")]
        [System.ServiceModel.FaultContractAttribute(typeof(ServiceUtils.ServiceReference1.ServiceFaultException), Action="http://tempuri.org/IDepartment/UpdateDepartmentServiceFaultExceptionFault", Name="ServiceFaultException", Namespace="http://schemas.datacontract.org/2004/07/WCFServiceMIVARIX")]
        Department UpdateDepartment(Department department);

        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IDepartment/DeleteDepartment", ReplyAction="http://tempuri.org/IDepartment/DeleteDepartmentResponse")]
        [System.ServiceModel.FaultContractAttribute(typeof(ServiceUtils.ServiceReference1.ServiceFaultException), Action="http://tempuri.org/IDepartment/DeleteDepartmentServiceFaultExceptionFault", Name="ServiceFaultException", Namespace="http://schemas.datacontract.org/2004/07/WCFServiceMIVARIX")]
        void DeleteDepartment(int departmentID);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IJobTitle/GetJobTitles", ReplyAction="http://tempuri.org/IJobTitle/GetJobTitlesResponse")]
        [System.ServiceModel.FaultContractAttribute(typeof(ServiceUtils.ServiceReference1.ServiceFaultException), Action="http://tempuri.org/IJobTitle/GetJobTitlesServiceFaultExceptionFault", Name="ServiceFaultException", Namespace="http://schemas.datacontract.org/2004/07/WCFServiceMIVARIX")]
        JobTitleList GetJobTitles(JobTitleSearchCriteria criteria);

        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IJobTitle/InsertJobTitle", ReplyAction="http://tempuri.org/IJobTitle/InsertJobTitleResponse")]
        [System.ServiceModel.FaultContractAttribute(typeof(ServiceUtils.ServiceReference1.ServiceFaultException), Action="http://tempuri.org/IJobTitle/InsertJobTitleServiceFaultExceptionFault", Name="ServiceFaultException", Namespace="http://schemas.datacontract.org/2004/07/WCFServiceMIVARIX")]
        JobTitle InsertJobTitle(JobTitle jobTitle);

        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IJobTitle/UpdateJobTitle", ReplyAction="http://tempuri.org/IJobTitle/UpdateJobTitleResponse")]
        [System.ServiceModel.FaultContractAttribute(typeof(ServiceUtils.ServiceReference1.ServiceFaultException), Action="http://tempuri.org/IJobTitle/UpdateJobTitleServiceFaultExceptionFault", Name="ServiceFaultException", Namespace="http://schemas.datacontract.org/2004/07/WCFServiceMIVARIX")]
        JobTitle UpdateJobTitle(JobTitle jobTitle);

        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IJobTitle/DeleteJobTitle", ReplyAction="http://tempuri.org/IJobTitle/DeleteJobTitleResponse")]
        [System.ServiceModel.FaultContractAttribute(typeof(ServiceUtils.ServiceReference1.ServiceFaultException), Action="http://tempuri.org/IJobTitle/DeleteJobTitleServiceFaultExceptionFault", Name="ServiceFaultException", Namespace="http://schemas.datacontract.org/2004/07/WCFServiceMIVARIX")]
        void DeleteJobTitle(int jobTitleID);

        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IContractType/GetContractTypes", ReplyAction="http://tempuri.org/IContractType/GetContractTypesResponse")]
        [System.ServiceModel.FaultContractAttribute(typeof(ServiceUtils.ServiceReference1.ServiceFaultException), Action="http://tempuri.org/IContractType/GetContractTypesServiceFaultExceptionFault", Name="ServiceFaultException", Namespace="http://schemas.datacontract.org/2004/07/WCFServiceMIVARIX")]
        ContractTypeList GetContractTypes(ContractTypeSearchCriteria criteria);

        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IContractType/InsertContractType", ReplyAction="http://tempuri.org/IContractType/InsertContractTypeResponse")]
        [System.ServiceModel.FaultContractAttribute(typeof(ServiceUtils.ServiceReference1.ServiceFaultException), Action="http://tempuri.org/IContractType/InsertContractTypeServiceFaultExceptionFault", Name="ServiceFaultException", Namespace="http://schemas.datacontract.org/2004/07/WCFServiceMIVARIX")]
        ContractType InsertContractType(ContractType contractType);

        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IContractType/UpdateContractType", ReplyAction="http://tempuri.org/IContractType/UpdateContractTypeResponse")]
        [System.ServiceModel.FaultContractAttribute(typeof(ServiceUtils.ServiceReference1.ServiceFaultException), Action="http://tempuri.org/IContractType/UpdateContractTypeServiceFaultExceptionFault", Name="ServiceFaultException", Namespace="http://schemas.datacontract.org/2004/07/WCFServiceMIVARIX")]
        ContractType UpdateContractType(ContractType contractType);

        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IContractType/DeleteContractType", ReplyAction="http://tempuri.org/IContractType/DeleteContractTypeResponse")]
        [System.ServiceModel.FaultContractAttribute(typeof(ServiceUtils.ServiceReference1.ServiceFaultException), Action="http://tempuri.org/IContractType/DeleteContractTypeServiceFaultExceptionFault", Name="ServiceFaultException", Namespace="http://schemas.datacontract.org/2004/07/WCFServiceMIVARIX")]
        void DeleteContractType(int contractTypeID);

        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IWorkLoadType/GetWorkLoadTypes", ReplyAction="http://tempuri.org/IWorkLoadType/GetWorkLoadTypesResponse")]
        [System.ServiceModel.FaultContractAttribute(typeof(ServiceUtils.ServiceReference1.ServiceFaultException), Action="http://tempuri.org/IWorkLoadType/GetWorkLoadTypesServiceFaultExceptionFault", Name="ServiceFaultException", Namespace="http://schemas.datacontract.org/2004/07/WCFServiceMIVARIX")]
        WorkLoadTypeList GetWorkLoadTypes(WorkLoadTypeSearchCriteria criteria);

        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IWorkLoadType/InsertWorkLoadType", ReplyAction="http://tempuri.org/IWorkLoadType/InsertWorkLoadTypeResponse")]
        [System.ServiceModel.FaultContractAttribute(typeof(ServiceUtils.ServiceReference1.ServiceFaultException), Action="http://tempuri.org/IWorkLoadType/InsertWorkLoadTypeServiceFaultExceptionFault", Name="ServiceFaultException", Namespace="http://schemas.datacontract.org/2004/07/WCFServiceMIVARIX")]
        WorkLoadType InsertWorkLoadType(WorkLoadType workLoad);

        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IWorkLoadType/UpdateWorkLoadType", ReplyAction="http://tempuri.org/IWorkLoadType/UpdateWorkLoadTypeResponse")]
        [System.ServiceModel.FaultContractAttribute(typeof(ServiceUtils.ServiceReference1.ServiceFaultException), Action="http://tempuri.org/IWorkLoadType/UpdateWorkLoadTypeServiceFaultExceptionFault", Name="ServiceFaultException", Namespace="http://schemas.datacontract.org/2004/07/WCFServiceMIVARIX")]
        WorkLoadType UpdateWorkLoadType(WorkLoadType workLoadType);

        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IWorkLoadType/DeleteWorkLoadType", ReplyAction="http://tempuri.org/IWorkLoadType/DeleteWorkLoadTypeResponse")]
        [System.ServiceModel.FaultContractAttribute(typeof(ServiceUtils.ServiceReference1.ServiceFaultException), Action="http://tempuri.org/IWorkLoadType/DeleteWorkLoadTypeServiceFaultExceptionFault", Name="ServiceFaultException", Namespace="http://schemas.datacontract.org/2004/07/WCFServiceMIVARIX")]
        void DeleteWorkLoadType(int workLoadTypeID);
    }
}

#pragma warning restore 1591
