// Schema type of the CSSZ REGZEC 2027 submission (issue 6), written from the members its users set.
namespace RegZec27
{
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://schemas.cssz.cz/REGZEC/2027")]
    public partial class nameType
    {
        public string sur { get; set; }
        public string ona { get; set; }
        public string fir { get; set; }
        public string tit { get; set; }
    }
}
