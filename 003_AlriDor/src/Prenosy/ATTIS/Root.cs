// Types of the ATTIS staff export schema, serialized by ATTIS_Xml (root element "Root"). Written from their
// users (ATTIS_Data, ATTIS_Xml) in the form of their generated siblings RootAgendaRoleXWorkPosition and
// DepartmentTypeEnum: elements for the data, the Id as attribute, *Specified flags for the optional values.
using System;
using System.CodeDom.Compiler;
using System.ComponentModel;
using System.Diagnostics;
using System.Xml.Serialization;

[Serializable]
[GeneratedCode("xsd", "2.0.50727.3038")]
[DebuggerStepThrough]
[DesignerCategory("code")]
[XmlType(AnonymousType = true)]
[XmlRoot(Namespace = "", IsNullable = false)]
public class Root
{
    [XmlArrayItem("Person", IsNullable = false)]
    public RootPerson[] PersonList { get; set; }

    [XmlArrayItem("WorkPosition", IsNullable = false)]
    public RootWorkPosition[] WorkPositionList { get; set; }

    [XmlArrayItem("Job", IsNullable = false)]
    public RootJob[] JobList { get; set; }

    [XmlArrayItem("JobType", IsNullable = false)]
    public RootJobType[] JobTypeList { get; set; }

    [XmlArrayItem("Department", IsNullable = false)]
    public RootDepartment[] DepartmentList { get; set; }

    [XmlArrayItem("OrgHierarchy", IsNullable = false)]
    public RootOrgHierarchy[] OrgHierarchyList { get; set; }

    [XmlAttribute]
    public DateTime CreatedAt { get; set; }

    [XmlAttribute]
    public string TransferIdentification { get; set; }

    [XmlAttribute]
    public string SyncKeyIdentification { get; set; }
}

[Serializable]
[GeneratedCode("xsd", "2.0.50727.3038")]
[DebuggerStepThrough]
[DesignerCategory("code")]
[XmlType(AnonymousType = true)]
public class RootPerson
{
    public string Code { get; set; }
    public string FirstName { get; set; }
    public string LastName { get; set; }
    public string Title { get; set; }
    public string TitleAfter { get; set; }
    public string Email { get; set; }
    public string PhoneNumber { get; set; }
    public DateTime ValidFrom { get; set; }
    [XmlIgnore]
    public bool ValidFromSpecified { get; set; }
    public DateTime ValidTo { get; set; }
    [XmlIgnore]
    public bool ValidToSpecified { get; set; }
    public StateEnum State { get; set; }
    [XmlAttribute]
    public string Id { get; set; }
}

[Serializable]
[GeneratedCode("xsd", "2.0.50727.3038")]
[DebuggerStepThrough]
[DesignerCategory("code")]
[XmlType(AnonymousType = true)]
public class RootWorkPosition
{
    public string Code { get; set; }
    public string Name { get; set; }
    public string JobId { get; set; }
    public string PersonId { get; set; }
    public bool IsPrimary { get; set; }
    [XmlIgnore]
    public bool IsPrimarySpecified { get; set; }
    public decimal TimeContract { get; set; }
    [XmlIgnore]
    public bool TimeContractSpecified { get; set; }
    public DateTime ValidFrom { get; set; }
    [XmlIgnore]
    public bool ValidFromSpecified { get; set; }
    public DateTime ValidTo { get; set; }
    [XmlIgnore]
    public bool ValidToSpecified { get; set; }
    [XmlAttribute]
    public string Id { get; set; }
}

[Serializable]
[GeneratedCode("xsd", "2.0.50727.3038")]
[DebuggerStepThrough]
[DesignerCategory("code")]
[XmlType(AnonymousType = true)]
public class RootJob
{
    public string Code { get; set; }
    public string Name { get; set; }
    public string JobTypeId { get; set; }
    [XmlAttribute]
    public string Id { get; set; }
}

[Serializable]
[GeneratedCode("xsd", "2.0.50727.3038")]
[DebuggerStepThrough]
[DesignerCategory("code")]
[XmlType(AnonymousType = true)]
public class RootJobType
{
    public string Name { get; set; }
    [XmlAttribute]
    public string Id { get; set; }
}

[Serializable]
[GeneratedCode("xsd", "2.0.50727.3038")]
[DebuggerStepThrough]
[DesignerCategory("code")]
[XmlType(AnonymousType = true)]
public class RootDepartment
{
    public string Code { get; set; }
    public string Name { get; set; }
    public DepartmentTypeEnum DepartmentType { get; set; }
    [XmlIgnore]
    public bool DepartmentTypeSpecified { get; set; }
    public string WorkPositionId_Leader { get; set; }
    public DateTime ValidFrom { get; set; }
    [XmlIgnore]
    public bool ValidFromSpecified { get; set; }
    public DateTime ValidTo { get; set; }
    [XmlIgnore]
    public bool ValidToSpecified { get; set; }
    [XmlAttribute]
    public string Id { get; set; }
}

[Serializable]
[GeneratedCode("xsd", "2.0.50727.3038")]
[DebuggerStepThrough]
[DesignerCategory("code")]
[XmlType(AnonymousType = true)]
public class RootOrgHierarchy
{
    public OrgHierarchyMemberTypeEnum ReferencedType { get; set; }
    public string ReferencedId { get; set; }
    public string ParentId { get; set; }
    public DateTime ValidFrom { get; set; }
    [XmlIgnore]
    public bool ValidFromSpecified { get; set; }
    public DateTime ValidTo { get; set; }
    [XmlIgnore]
    public bool ValidToSpecified { get; set; }
    [XmlAttribute]
    public string Id { get; set; }
}

/// <remarks/>
[GeneratedCode("xsd", "2.0.50727.3038")]
[Serializable]
public enum StateEnum
{
    /// <remarks/>
    Active,
}

/// <remarks/>
[GeneratedCode("xsd", "2.0.50727.3038")]
[Serializable]
public enum OrgHierarchyMemberTypeEnum
{
    /// <remarks/>
    Department,

    /// <remarks/>
    WorkPosition,
}
