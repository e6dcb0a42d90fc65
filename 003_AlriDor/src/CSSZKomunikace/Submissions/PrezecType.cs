// Schema types of the CSSZ PREZEC submission (acts 9 and 10 of a REGZEC form), written from the
// members JmhzForm.createPrezec sets, in the shape of their REGZEC siblings.
using System;
using System.Xml.Serialization;

[XmlType(Namespace = "http://schemas.cssz.cz/PREZEC/2025")]
[XmlRoot("prezec", Namespace = "http://schemas.cssz.cz/PREZEC/2025", IsNullable = false)]
public partial class prezecType
{
    /// <summary>
    /// The array is serialized as an "employees" element with one "employee" child per entry.
    /// </summary>
    [XmlArrayItem("employee", IsNullable = false)]
    public prezecEmployeeType[] employees { get; set; }
    public prezecTypeVENDOR VENDOR { get; set; }
}

[XmlType(AnonymousType = true, Namespace = "http://schemas.cssz.cz/PREZEC/2025")]
public partial class prezecTypeVENDOR
{
    public string productName { get; set; }
    public string productVersion { get; set; }
}

[XmlType(Namespace = "http://schemas.cssz.cz/PREZEC/2025")]
public partial class prezecEmployeeType
{
    /// <summary>
    /// sqnr is kept as a string, so its text is written exactly as it is set.
    /// </summary>
    public string sqnr { get; set; }
    public string act { get; set; }
    /// <summary>
    /// dat has no DataType, so it is written as a full xs:dateTime including the time, unlike
    /// predat.
    /// </summary>
    public DateTime dat { get; set; }
    public string idform { get; set; }
    public prezecClientType client { get; set; }
    public prezecCompType comp { get; set; }
    /// <summary>
    /// DataType "date" writes only the date part of predat, and its time is dropped.
    /// </summary>
    [XmlElement(DataType = "date")]
    public DateTime predat { get; set; }
    /// <summary>
    /// XmlSerializer writes predat only when this flag is true. XmlIgnore keeps the flag itself out
    /// of the XML.
    /// </summary>
    [XmlIgnore]
    public bool predatSpecified { get; set; }
}

[XmlType(Namespace = "http://schemas.cssz.cz/PREZEC/2025")]
public partial class prezecClientType
{
    public string bno { get; set; }
    /// <summary>
    /// The name, birth and stat elements are left out of the XML when they are null.
    /// </summary>
    public prezecNameType name { get; set; }
    public prezecBirthType birth { get; set; }
    public prezecStatType stat { get; set; }
}

[XmlType(Namespace = "http://schemas.cssz.cz/PREZEC/2025")]
public partial class prezecNameType
{
    public string sur { get; set; }
    public string fir { get; set; }
}

[XmlType(Namespace = "http://schemas.cssz.cz/PREZEC/2025")]
public partial class prezecBirthType
{
    public string nam { get; set; }
    public string cit { get; set; }
}

[XmlType(Namespace = "http://schemas.cssz.cz/PREZEC/2025")]
public partial class prezecStatType
{
    public string cnt { get; set; }
}

[XmlType(Namespace = "http://schemas.cssz.cz/PREZEC/2025")]
public partial class prezecCompType
{
    public string vs { get; set; }
}
