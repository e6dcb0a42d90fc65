// Schema type of the CSSZ REGZEC 2027 submission (issue 6), written from the members its users set.
namespace RegZec27
{
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://schemas.cssz.cz/REGZEC/2027")]
    public partial class proofidType
    {
        public string type { get; set; }
        public string num { get; set; }
        public string foreigninst { get; set; }
        public string stat { get; set; }
    }
}
