// Schema type of the CSSZ REGZEC 2025 submission (issue 6), written from the members its users set.
namespace RegZec25
{
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://schemas.cssz.cz/REGZEC/2025")]
    public partial class regzecTypeVENDOR
    {
        public string productName { get; set; }
        public string productVersion { get; set; }
    }
}
