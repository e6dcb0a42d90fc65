// Schema type of the CSSZ REGZEC 2025 submission (issue 6), written from the members its users set.
namespace RegZec25
{
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://schemas.cssz.cz/REGZEC/2025")]
    [System.Xml.Serialization.XmlRootAttribute("regzec", Namespace="http://schemas.cssz.cz/REGZEC/2025", IsNullable=false)]
    public partial class regzecType
    {
        public regzecTypeVENDOR VENDOR { get; set; }
        [System.Xml.Serialization.XmlArrayItemAttribute("employee", IsNullable=false)]
        public employeeType[] employees { get; set; }
    }
}
