// Type of the SAP SI_zam_orgstru service (issue 6): an HRMD_A07 IDoc part or message, written from the members its users set.
namespace SapMirotra.SI_zam_orgstruService
{
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="")]
    public partial class HRMD_A07E1P0001
    {
        public string PERNR { get; set; }
        public string BEGDA { get; set; }
        public string ENDDA { get; set; }
        public string INFTY { get; set; }
        public string AEDTM { get; set; }
        public string UNAME { get; set; }
        public string WERKS { get; set; }
        public string PERSG { get; set; }
        public string PERSK { get; set; }
        public string ORGEH { get; set; }
        public string PLANS { get; set; }
        public string SNAME { get; set; }
        public string ENAME { get; set; }
        public string OTYPE { get; set; }
        public string BUKRS { get; set; }
        public string VDSK1 { get; set; }
        public string BTRTL { get; set; }
        public string ABKRS { get; set; }
    }
}
