// Schema type of the CSSZ REGZEC 2025 submission (issue 6), written from the members its users set.
namespace RegZec25
{
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://schemas.cssz.cz/REGZEC/2025")]
    public partial class factType
    {
        public simpleLType ztp { get; set; }
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool ztpSpecified { get; set; }
        public factTypeHealtrest healtrest { get; set; }
        public string highedu { get; set; }
    }
}
