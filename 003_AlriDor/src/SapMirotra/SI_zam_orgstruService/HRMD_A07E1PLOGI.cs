// Type of the SAP SI_zam_orgstru service (issue 6): an HRMD_A07 IDoc part or message, written from the members its users set.
namespace SapMirotra.SI_zam_orgstruService
{
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="")]
    public partial class HRMD_A07E1PLOGI
    {
        [System.Xml.Serialization.XmlElementAttribute("E1PITYP")]
        public HRMD_A07E1PITYP[] E1PITYP { get; set; }
        public string OTYPE { get; set; }
        public string OBJID { get; set; }
        public string PLVAR { get; set; }
        public string OPERA { get; set; }
    }
}
