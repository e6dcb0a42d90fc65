// Type of the SAP SI_zam_orgstru service (issue 6): an HRMD_A07 IDoc part or message, written from the members its users set.
namespace SapMirotra.SI_zam_orgstruService
{
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="")]
    public partial class HRMD_A07E1P1001
    {
        public string ENDDA { get; set; }
        public string SOBID { get; set; }
        public string OTYPE { get; set; }
        public string OBJID { get; set; }
        public string BEGDA { get; set; }
        public string PLVAR { get; set; }
        public string INFTY { get; set; }
        public string RSIGN { get; set; }
        public string RELAT { get; set; }
        public string AEDTM { get; set; }
        public string UNAME { get; set; }
        public string SCLAS { get; set; }
        public string ISTAT { get; set; }
    }
}
