// Schema type of the CSSZ REGZEC 2025 submission (issue 6), written from the members its users set.
namespace RegZec25
{
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://schemas.cssz.cz/REGZEC/2025")]
    public partial class forinregType
    {
        public simpleLType juris { get; set; }
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool jurisSpecified { get; set; }
        public string state { get; set; }
    }
}
