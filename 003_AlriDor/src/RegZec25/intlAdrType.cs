// Schema type of the CSSZ REGZEC 2025 submission (issue 6), written from the members its users set.
namespace RegZec25
{
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://schemas.cssz.cz/REGZEC/2025")]
    public partial class intlAdrType
    {
        public string str { get; set; }
        public string num { get; set; }
        public string onum { get; set; }
        public string pnu { get; set; }
        public string cit { get; set; }
        public string cnt { get; set; }
        public string ruianpoint { get; set; }
    }
}
