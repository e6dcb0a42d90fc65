// Type of the SAP SI_zam_orgstru service (issue 6): an HRMD_A07 IDoc part or message, written from the members its users set.
namespace SapMirotra.SI_zam_orgstruService
{
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="")]
    public partial class HRMD_A07E1P0000
    {
        public string PERNR { get; set; }
        public string BEGDA { get; set; }
        public string ENDDA { get; set; }
        public string INFTY { get; set; }
        public string AEDTM { get; set; }
        public string UNAME { get; set; }
        public string MASSN { get; set; }
        public string STAT2 { get; set; }
        public string STAT3 { get; set; }
    }
}
