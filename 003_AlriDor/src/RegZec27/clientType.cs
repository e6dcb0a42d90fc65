// Schema type of the CSSZ REGZEC 2027 submission (issue 6), written from the members its users set.
namespace RegZec27
{
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://schemas.cssz.cz/REGZEC/2027")]
    public partial class clientType
    {
        public string bno { get; set; }
        public string ikmpsv { get; set; }
        public string vcp { get; set; }
        public nameType name { get; set; }
        public birthType birth { get; set; }
        public statType stat { get; set; }
        public intlAdrType adr { get; set; }
        public czAdrType fdr { get; set; }
        public intlAdrType cdr { get; set; }
        public taxidrezidType taxidrezid { get; set; }
        public rdrType rdr { get; set; }
        public proofidType proofid { get; set; }
    }
}
