// Schema type of the CSSZ REGZEC 2027 submission (issue 6), written from the members its users set.
namespace RegZec27
{
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://schemas.cssz.cz/REGZEC/2027")]
    public partial class unemplcompTypePensionperiod
    {
        [System.Xml.Serialization.XmlElementAttribute(DataType="date")]
        public System.DateTime fro { get; set; }
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool froSpecified { get; set; }
        [System.Xml.Serialization.XmlElementAttribute(DataType="date")]
        public System.DateTime to { get; set; }
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool toSpecified { get; set; }
    }
}
