// Schema type of the CSSZ REGZEC 2025 submission (issue 6), written from the members its users set.
namespace RegZec25
{
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://schemas.cssz.cz/REGZEC/2025")]
    public partial class taxidrezidType
    {
        public string stat { get; set; }
        public string type { get; set; }
        public string num { get; set; }
        [System.Xml.Serialization.XmlElementAttribute(DataType="date")]
        public System.DateTime statchang { get; set; }
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool statchangSpecified { get; set; }
    }
}
