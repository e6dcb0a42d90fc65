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
public class RootAgendaRoleXWorkPosition
{
    private string agendaRoleIdField;
    private string workPositionIdField;
    private DateTime activeFromField;
    private bool activeFromFieldSpecified;
    private DateTime activeToField;
    private bool activeToFieldSpecified;
    private StateEnum stateField;
    private bool stateFieldSpecified;
    private string idField;

    public string AgendaRoleId
    {
        get { return this.agendaRoleIdField; }
        set { this.agendaRoleIdField = value; }
    }

    public string WorkPositionId
    {
        get { return this.workPositionIdField; }
        set { this.workPositionIdField = value; }
    }

    public DateTime ActiveFrom
    {
        get { return this.activeFromField; }
        set { this.activeFromField = value; }
    }

    [XmlIgnore]
    public bool ActiveFromSpecified
    {
        get { return this.activeFromFieldSpecified; }
        set { this.activeFromFieldSpecified = value; }
    }

    public DateTime ActiveTo
    {
        get { return this.activeToField; }
        set { this.activeToField = value; }
    }

    [XmlIgnore]
    public bool ActiveToSpecified
    {
        get { return this.activeToFieldSpecified; }
        set { this.activeToFieldSpecified = value; }
    }

    public StateEnum State
    {
        get { return this.stateField; }
        set { this.stateField = value; }
    }

    [XmlIgnore]
    public bool StateSpecified
    {
        get { return this.stateFieldSpecified; }
        set { this.stateFieldSpecified = value; }
    }

    [XmlAttribute]
    public string Id
    {
        get { return this.idField; }
        set { this.idField = value; }
    }
}
