// Schema type of the CSSZ REGZEC 2025 submission (issue 6), written from the members its users set.
namespace RegZec25
{
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://schemas.cssz.cz/REGZEC/2025")]
    public partial class birthType
    {
        [System.Xml.Serialization.XmlElementAttribute(DataType="date")]
        public System.DateTime dat { get; set; }
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool datSpecified { get; set; }
        public string nam { get; set; }
        public string cit { get; set; }
        public string stat { get; set; }
    }
}
