// Schema type of the CSSZ REGZEC 2027 submission (issue 6), written from the members its users set.
namespace RegZec27
{
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://schemas.cssz.cz/REGZEC/2027")]
    [System.Xml.Serialization.XmlRootAttribute("regzec", Namespace="http://schemas.cssz.cz/REGZEC/2027", IsNullable=false)]
    public partial class regzecType
    {
        [System.Xml.Serialization.XmlArrayItemAttribute("employee", IsNullable=false)]
        public employeeType[] employees { get; set; }
        public regzecTypeVENDOR VENDOR { get; set; }
    }
}
