// Schema type of the CSSZ REGZEC 2027 submission (issue 6), written from the members its users set.
namespace RegZec27
{
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://schemas.cssz.cz/REGZEC/2027")]
    public partial class statType
    {
        public string mal { get; set; }
        public string cnt { get; set; }
    }
}
