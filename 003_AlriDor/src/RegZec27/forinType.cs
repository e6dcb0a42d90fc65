// Schema type of the CSSZ REGZEC 2027 submission (issue 6), written from the members its users set.
namespace RegZec27
{
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://schemas.cssz.cz/REGZEC/2027")]
    public partial class forinType
    {
        public string cur { get; set; }
        public string nam { get; set; }
        public string str { get; set; }
        public string num { get; set; }
        public string onum { get; set; }
        public string pnu { get; set; }
        public string cit { get; set; }
        public string cnt { get; set; }
        public string id { get; set; }
        public string sec { get; set; }
    }
}
