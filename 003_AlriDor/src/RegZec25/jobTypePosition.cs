// Schema type of the CSSZ REGZEC 2025 submission (issue 6), written from the members its users set.
namespace RegZec25
{
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://schemas.cssz.cz/REGZEC/2025")]
    public partial class jobTypePosition
    {
        public string name { get; set; }
        public simpleLType lead { get; set; }
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool leadSpecified { get; set; }
    }
}
