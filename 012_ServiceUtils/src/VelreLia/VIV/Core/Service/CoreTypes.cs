/*
 * Data contracts that CoreClient sends to and receives from the Core service: entity records, the
 * list wrappers that Get calls return, the search criteria those calls take, and the fault detail.
 * Each class implements IExtensibleDataObject, so elements it does not declare are kept in
 * ExtensionData and written out again when the same object is serialized. Each search criteria
 * class pairs By... flags with value fields of the same name, plus IncludeDeleted. The Name and
 * Namespace in every DataContract attribute must match the service's contract exactly, or the
 * serializer will not match the members.
 */
namespace VelreLia.VIV.Core.Service
{
    /// <summary>
    /// Returned inside EmployeeList and passed whole to InsertEmployee and UpdateEmployee;
    /// DeleteEmployee takes only the EmployeeID.
    /// </summary>
    [System.Runtime.Serialization.DataContractAttribute(Name="Employee", Namespace="http://www.services.example/dotnet/VIV/v1.0.0.1")]
    public class Employee : object, System.Runtime.Serialization.IExtensibleDataObject
    {
        /// <summary>
        /// The serializer fills this with elements it cannot map. Send back the same instance you
        /// received so those elements are not lost on update.
        /// </summary>
        public System.Runtime.Serialization.ExtensionDataObject ExtensionData { get; set; }
        /// <summary>
        /// No DataMember sets IsRequired, so any element may be absent; strings then stay null.
        /// </summary>
        [System.Runtime.Serialization.DataMemberAttribute()] public string DegreeAfter { get; set; }
        [System.Runtime.Serialization.DataMemberAttribute()] public string DegreeBefore { get; set; }
        /// <summary>
        /// Plain int, so an absent element reads as 0; the same key is used by DeleteEmployee and
        /// EmployeeSearchCriteria.EmployeeID.
        /// </summary>
        [System.Runtime.Serialization.DataMemberAttribute()] public int EmployeeID { get; set; }
        [System.Runtime.Serialization.DataMemberAttribute()] public string FirstName { get; set; }
        /// <summary>
        /// Plain bool: an absent element reads as false, so "inactive" and "not sent" look the
        /// same.
        /// </summary>
        [System.Runtime.Serialization.DataMemberAttribute()] public bool IsActive { get; set; }
        [System.Runtime.Serialization.DataMemberAttribute()] public string LastName { get; set; }
        /// <summary>
        /// Held as a string, separate from the numeric PersonalNumber below.
        /// </summary>
        [System.Runtime.Serialization.DataMemberAttribute()] public string PersonalIdentificationNumber { get; set; }
        /// <summary>
        /// The value that EmployeeSearchCriteria.PersonalNumber is paired with through
        /// ByPersonalNumber.
        /// </summary>
        [System.Runtime.Serialization.DataMemberAttribute()] public int PersonalNumber { get; set; }
    }

    /// <summary>
    /// Employees stays null, not an empty array, when the message has no Employees element.
    /// </summary>
    [System.Runtime.Serialization.DataContractAttribute(Name="EmployeeList", Namespace="http://www.services.example/dotnet/VIV/v1.0.0.1")]
    public class EmployeeList : object, System.Runtime.Serialization.IExtensibleDataObject
    {
        public System.Runtime.Serialization.ExtensionDataObject ExtensionData { get; set; }
        [System.Runtime.Serialization.DataMemberAttribute()] public Employee[] Employees { get; set; }
    }

    /// <summary>
    /// Argument of GetEmployees. New instances have both By flags false and both ints 0.
    /// </summary>
    [System.Runtime.Serialization.DataContractAttribute(Name="EmployeeSearchCriteria", Namespace="http://www.services.example/dotnet/VIV/v1.0.0.1")]
    public class EmployeeSearchCriteria : object, System.Runtime.Serialization.IExtensibleDataObject
    {
        public System.Runtime.Serialization.ExtensionDataObject ExtensionData { get; set; }
        /// <summary>
        /// With no Order on any DataMember, the serializer writes members alphabetically, so
        /// ByEmployeeID goes out before EmployeeID whatever the declaration order.
        /// </summary>
        [System.Runtime.Serialization.DataMemberAttribute()] public bool ByEmployeeID { get; set; }
        [System.Runtime.Serialization.DataMemberAttribute()] public bool ByPersonalNumber { get; set; }
        [System.Runtime.Serialization.DataMemberAttribute()] public int EmployeeID { get; set; }
        /// <summary>
        /// Defaults to false when not set.
        /// </summary>
        [System.Runtime.Serialization.DataMemberAttribute()] public bool IncludeDeleted { get; set; }
        [System.Runtime.Serialization.DataMemberAttribute()] public int PersonalNumber { get; set; }
    }

    /// <summary>
    /// Links an employee to a department, job title, contract type and work load type through the
    /// ID fields below.
    /// </summary>
    [System.Runtime.Serialization.DataContractAttribute(Name="Contract", Namespace="http://www.services.example/dotnet/VIV/v1.0.0.1")]
    public class Contract : object, System.Runtime.Serialization.IExtensibleDataObject
    {
        public System.Runtime.Serialization.ExtensionDataObject ExtensionData { get; set; }
        /// <summary>
        /// The nullable dates and IDs let an omitted element stay null instead of becoming
        /// DateTime.MinValue or 0.
        /// </summary>
        [System.Runtime.Serialization.DataMemberAttribute()] public System.Nullable<System.DateTime> ContractDate { get; set; }
        [System.Runtime.Serialization.DataMemberAttribute()] public int ContractID { get; set; }
        /// <summary>
        /// A separate int from ContractID; nothing in this class ties the two together.
        /// </summary>
        [System.Runtime.Serialization.DataMemberAttribute()] public int ContractNumber { get; set; }
        /// <summary>
        /// Nullable, unlike the plain int ContractType.ContractTypeID it refers to, so a contract
        /// can be sent without a type.
        /// </summary>
        [System.Runtime.Serialization.DataMemberAttribute()] public System.Nullable<int> ContractTypeID { get; set; }
        /// <summary>
        /// Nullable here, while JobTitle.DepartmentID is a plain int.
        /// </summary>
        [System.Runtime.Serialization.DataMemberAttribute()] public System.Nullable<int> DepartmentID { get; set; }
        /// <summary>
        /// Independent of StartDate; null means no dismissal date was sent.
        /// </summary>
        [System.Runtime.Serialization.DataMemberAttribute()] public System.Nullable<System.DateTime> DismissDate { get; set; }
        /// <summary>
        /// Not nullable: every contract carries an employee key, which is 0 if the element is
        /// absent.
        /// </summary>
        [System.Runtime.Serialization.DataMemberAttribute()] public int EmployeeID { get; set; }
        [System.Runtime.Serialization.DataMemberAttribute()] public bool IsActive { get; set; }
        [System.Runtime.Serialization.DataMemberAttribute()] public System.Nullable<int> JobTitleID { get; set; }
        /// <summary>
        /// This date and PersonalRecordReturnDate are independent nullable values; nothing here
        /// checks how they relate to each other.
        /// </summary>
        [System.Runtime.Serialization.DataMemberAttribute()] public System.Nullable<System.DateTime> PersonalRecordRemovalDate { get; set; }
        [System.Runtime.Serialization.DataMemberAttribute()] public System.Nullable<System.DateTime> PersonalRecordReturnDate { get; set; }
        [System.Runtime.Serialization.DataMemberAttribute()] public System.Nullable<int> ProbationTerm { get; set; }
        [System.Runtime.Serialization.DataMemberAttribute()] public System.Nullable<System.DateTime> StartDate { get; set; }
        /// <summary>
        /// Refers to WorkLoadType.WorkLoadTypeID and may be null.
        /// </summary>
        [System.Runtime.Serialization.DataMemberAttribute()] public System.Nullable<int> WorkLoadTypeID { get; set; }
    }

    /// <summary>
    /// Lookup entry that Contract.ContractTypeID points to.
    /// </summary>
    [System.Runtime.Serialization.DataContractAttribute(Name="ContractType", Namespace="http://www.services.example/dotnet/VIV/v1.0.0.1")]
    public class ContractType : object, System.Runtime.Serialization.IExtensibleDataObject
    {
        public System.Runtime.Serialization.ExtensionDataObject ExtensionData { get; set; }
        /// <summary>
        /// The value that ContractTypeSearchCriteria matches through ByContractTypeExtCode.
        /// </summary>
        [System.Runtime.Serialization.DataMemberAttribute()] public string ContractTypeExtCode { get; set; }
        [System.Runtime.Serialization.DataMemberAttribute()] public int ContractTypeID { get; set; }
        [System.Runtime.Serialization.DataMemberAttribute()] public string ContractTypeName { get; set; }
        [System.Runtime.Serialization.DataMemberAttribute()] public bool IsActive { get; set; }
    }

    /// <summary>
    /// ContractTypes is null when the element is missing from the response.
    /// </summary>
    [System.Runtime.Serialization.DataContractAttribute(Name="ContractTypeList", Namespace="http://www.services.example/dotnet/VIV/v1.0.0.1")]
    public class ContractTypeList : object, System.Runtime.Serialization.IExtensibleDataObject
    {
        public System.Runtime.Serialization.ExtensionDataObject ExtensionData { get; set; }
        [System.Runtime.Serialization.DataMemberAttribute()] public ContractType[] ContractTypes { get; set; }
    }

    /// <summary>
    /// Nothing here stops ByContractTypeExtCode and ByContractTypeID from both being true.
    /// </summary>
    [System.Runtime.Serialization.DataContractAttribute(Name="ContractTypeSearchCriteria", Namespace="http://www.services.example/dotnet/VIV/v1.0.0.1")]
    public class ContractTypeSearchCriteria : object, System.Runtime.Serialization.IExtensibleDataObject
    {
        public System.Runtime.Serialization.ExtensionDataObject ExtensionData { get; set; }
        [System.Runtime.Serialization.DataMemberAttribute()] public bool ByContractTypeExtCode { get; set; }
        [System.Runtime.Serialization.DataMemberAttribute()] public bool ByContractTypeID { get; set; }
        [System.Runtime.Serialization.DataMemberAttribute()] public string ContractTypeExtCode { get; set; }
        [System.Runtime.Serialization.DataMemberAttribute()] public int ContractTypeID { get; set; }
        [System.Runtime.Serialization.DataMemberAttribute()] public bool IncludeDeleted { get; set; }
    }

    /// <summary>
    /// Wraps the result of GetDepartments.
    /// </summary>
    [System.Runtime.Serialization.DataContractAttribute(Name="DepartmentList", Namespace="http://www.services.example/dotnet/VIV/v1.0.0.1")]
    public class DepartmentList : object, System.Runtime.Serialization.IExtensibleDataObject
    {
        public System.Runtime.Serialization.ExtensionDataObject ExtensionData { get; set; }
        [System.Runtime.Serialization.DataMemberAttribute()] public Department[] Departments { get; set; }
    }

    /// <summary>
    /// Uses DepartmentCode where the other criteria classes use an ExtCode field; otherwise the
    /// same pattern.
    /// </summary>
    [System.Runtime.Serialization.DataContractAttribute(Name="DepartmentSearchCriteria", Namespace="http://www.services.example/dotnet/VIV/v1.0.0.1")]
    public class DepartmentSearchCriteria : object, System.Runtime.Serialization.IExtensibleDataObject
    {
        public System.Runtime.Serialization.ExtensionDataObject ExtensionData { get; set; }
        [System.Runtime.Serialization.DataMemberAttribute()] public bool ByDepartmentCode { get; set; }
        [System.Runtime.Serialization.DataMemberAttribute()] public bool ByDepartmentID { get; set; }
        [System.Runtime.Serialization.DataMemberAttribute()] public string DepartmentCode { get; set; }
        [System.Runtime.Serialization.DataMemberAttribute()] public int DepartmentID { get; set; }
        [System.Runtime.Serialization.DataMemberAttribute()] public bool IncludeDeleted { get; set; }
    }

    /// <summary>
    /// Lookup entry that Contract.JobTitleID points to, tied to a department.
    /// </summary>
    [System.Runtime.Serialization.DataContractAttribute(Name="JobTitle", Namespace="http://www.services.example/dotnet/VIV/v1.0.0.1")]
    public class JobTitle : object, System.Runtime.Serialization.IExtensibleDataObject
    {
        public System.Runtime.Serialization.ExtensionDataObject ExtensionData { get; set; }
        /// <summary>
        /// Not nullable, unlike Contract.DepartmentID, so an absent element reads as 0 rather than
        /// null.
        /// </summary>
        [System.Runtime.Serialization.DataMemberAttribute()] public int DepartmentID { get; set; }
        [System.Runtime.Serialization.DataMemberAttribute()] public bool IsActive { get; set; }
        [System.Runtime.Serialization.DataMemberAttribute()] public string JobTitleExtCode { get; set; }
        [System.Runtime.Serialization.DataMemberAttribute()] public int JobTitleID { get; set; }
        [System.Runtime.Serialization.DataMemberAttribute()] public string JobTitleName { get; set; }
    }

    /// <summary>
    /// Wraps the result of GetJobTitles.
    /// </summary>
    [System.Runtime.Serialization.DataContractAttribute(Name="JobTitleList", Namespace="http://www.services.example/dotnet/VIV/v1.0.0.1")]
    public class JobTitleList : object, System.Runtime.Serialization.IExtensibleDataObject
    {
        public System.Runtime.Serialization.ExtensionDataObject ExtensionData { get; set; }
        [System.Runtime.Serialization.DataMemberAttribute()] public JobTitle[] JobTitles { get; set; }
    }

    /// <summary>
    /// Members are declared in the same alphabetical order in which the serializer writes them.
    /// </summary>
    [System.Runtime.Serialization.DataContractAttribute(Name="JobTitleSearchCriteria", Namespace="http://www.services.example/dotnet/VIV/v1.0.0.1")]
    public class JobTitleSearchCriteria : object, System.Runtime.Serialization.IExtensibleDataObject
    {
        public System.Runtime.Serialization.ExtensionDataObject ExtensionData { get; set; }
        [System.Runtime.Serialization.DataMemberAttribute()] public bool ByJobTitleExtCode { get; set; }
        [System.Runtime.Serialization.DataMemberAttribute()] public bool ByJobTitleID { get; set; }
        [System.Runtime.Serialization.DataMemberAttribute()] public bool IncludeDeleted { get; set; }
        [System.Runtime.Serialization.DataMemberAttribute()] public string JobTitleExtCode { get; set; }
        [System.Runtime.Serialization.DataMemberAttribute()] public int JobTitleID { get; set; }
    }

    /// <summary>
    /// Lookup entry that Contract.WorkLoadTypeID points to.
    /// </summary>
    [System.Runtime.Serialization.DataContractAttribute(Name="WorkLoadType", Namespace="http://www.services.example/dotnet/VIV/v1.0.0.1")]
    public class WorkLoadType : object, System.Runtime.Serialization.IExtensibleDataObject
    {
        public System.Runtime.Serialization.ExtensionDataObject ExtensionData { get; set; }
        [System.Runtime.Serialization.DataMemberAttribute()] public bool IsActive { get; set; }
        [System.Runtime.Serialization.DataMemberAttribute()] public string WorkLoadTypeExtCode { get; set; }
        [System.Runtime.Serialization.DataMemberAttribute()] public int WorkLoadTypeID { get; set; }
        [System.Runtime.Serialization.DataMemberAttribute()] public string WorkLoadTypeName { get; set; }
    }

    /// <summary>
    /// Wraps the result of GetWorkLoadTypes.
    /// </summary>
    [System.Runtime.Serialization.DataContractAttribute(Name="WorkLoadTypeList", Namespace="http://www.services.example/dotnet/VIV/v1.0.0.1")]
    public class WorkLoadTypeList : object, System.Runtime.Serialization.IExtensibleDataObject
    {
        public System.Runtime.Serialization.ExtensionDataObject ExtensionData { get; set; }
        [System.Runtime.Serialization.DataMemberAttribute()] public WorkLoadType[] WorkLoadTypes { get; set; }
    }

    /// <summary>
    /// Argument of GetWorkLoadTypes, following the same By-flag pattern.
    /// </summary>
    [System.Runtime.Serialization.DataContractAttribute(Name="WorkLoadTypeSearchCriteria", Namespace="http://www.services.example/dotnet/VIV/v1.0.0.1")]
    public class WorkLoadTypeSearchCriteria : object, System.Runtime.Serialization.IExtensibleDataObject
    {
        public System.Runtime.Serialization.ExtensionDataObject ExtensionData { get; set; }
        [System.Runtime.Serialization.DataMemberAttribute()] public bool ByWorkLoadTypeExtCode { get; set; }
        [System.Runtime.Serialization.DataMemberAttribute()] public bool ByWorkLoadTypeID { get; set; }
        [System.Runtime.Serialization.DataMemberAttribute()] public bool IncludeDeleted { get; set; }
        [System.Runtime.Serialization.DataMemberAttribute()] public string WorkLoadTypeExtCode { get; set; }
        [System.Runtime.Serialization.DataMemberAttribute()] public int WorkLoadTypeID { get; set; }
    }

    /// <summary>
    /// Declares no data members, so whatever it carries between GetLetterTitles, InsertLetterTitle
    /// and UpdateLetterTitle exists only in ExtensionData.
    /// </summary>
    [System.Runtime.Serialization.DataContractAttribute(Name="LetterTitle", Namespace="http://www.services.example/dotnet/VIV/v1.0.0.1")]
    public class LetterTitle : object, System.Runtime.Serialization.IExtensibleDataObject
    {
        public System.Runtime.Serialization.ExtensionDataObject ExtensionData { get; set; }
    }

    /// <summary>
    /// No array member is declared, so any items in a GetLetterTitles result end up in
    /// ExtensionData.
    /// </summary>
    [System.Runtime.Serialization.DataContractAttribute(Name="LetterTitleList", Namespace="http://www.services.example/dotnet/VIV/v1.0.0.1")]
    public class LetterTitleList : object, System.Runtime.Serialization.IExtensibleDataObject
    {
        public System.Runtime.Serialization.ExtensionDataObject ExtensionData { get; set; }
    }

    /// <summary>
    /// Sent with nothing set except what ExtensionData holds.
    /// </summary>
    [System.Runtime.Serialization.DataContractAttribute(Name="LetterTitleSearchCriteria", Namespace="http://www.services.example/dotnet/VIV/v1.0.0.1")]
    public class LetterTitleSearchCriteria : object, System.Runtime.Serialization.IExtensibleDataObject
    {
        public System.Runtime.Serialization.ExtensionDataObject ExtensionData { get; set; }
    }

    /// <summary>
    /// Like LetterTitle, it has no declared members; its data lives only in ExtensionData.
    /// </summary>
    [System.Runtime.Serialization.DataContractAttribute(Name="LoanTitle", Namespace="http://www.services.example/dotnet/VIV/v1.0.0.1")]
    public class LoanTitle : object, System.Runtime.Serialization.IExtensibleDataObject
    {
        public System.Runtime.Serialization.ExtensionDataObject ExtensionData { get; set; }
    }

    /// <summary>
    /// Any items returned by GetLoanTitles are kept only in ExtensionData.
    /// </summary>
    [System.Runtime.Serialization.DataContractAttribute(Name="LoanTitleList", Namespace="http://www.services.example/dotnet/VIV/v1.0.0.1")]
    public class LoanTitleList : object, System.Runtime.Serialization.IExtensibleDataObject
    {
        public System.Runtime.Serialization.ExtensionDataObject ExtensionData { get; set; }
    }

    /// <summary>
    /// Has no fields to fill before calling GetLoanTitles.
    /// </summary>
    [System.Runtime.Serialization.DataContractAttribute(Name="LoanTitleSearchCriteria", Namespace="http://www.services.example/dotnet/VIV/v1.0.0.1")]
    public class LoanTitleSearchCriteria : object, System.Runtime.Serialization.IExtensibleDataObject
    {
        public System.Runtime.Serialization.ExtensionDataObject ExtensionData { get; set; }
    }

    /// <summary>
    /// Same members as ServiceUtils.ServiceReference1.ServiceFaultException, but its contract
    /// namespace differs, so the serializer treats the two as separate types.
    /// </summary>
    [System.Runtime.Serialization.DataContractAttribute(Name="ServiceFaultException", Namespace="http://www.services.example/dotnet/VIV/v1.0.0.1")]
    public class ServiceFaultException : object, System.Runtime.Serialization.IExtensibleDataObject
    {
        /// <summary>
        /// Keeps any fault elements beyond Message and Source.
        /// </summary>
        public System.Runtime.Serialization.ExtensionDataObject ExtensionData { get; set; }
        /// <summary>
        /// Null if the fault detail has no Message element.
        /// </summary>
        [System.Runtime.Serialization.DataMemberAttribute()] public string Message { get; set; }
        [System.Runtime.Serialization.DataMemberAttribute()] public string Source { get; set; }
    }
}
