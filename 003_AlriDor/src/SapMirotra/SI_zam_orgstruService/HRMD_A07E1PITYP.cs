// Type of the SAP SI_zam_orgstru service (issue 6): an HRMD_A07 IDoc part or message, written from the members its users set.
namespace SapMirotra.SI_zam_orgstruService
{
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="")]
    public partial class HRMD_A07E1PITYP
    {
        /// <summary>
        /// Each XmlElement array is written as repeated sibling elements with that name, with no
        /// element wrapping the array. A null array writes none. The serializer keeps declaration
        /// order, so E1P1001 is written before E1P1000.
        /// </summary>
        [System.Xml.Serialization.XmlElementAttribute("E1P0000")]
        public HRMD_A07E1P0000[] E1P0000 { get; set; }
        [System.Xml.Serialization.XmlElementAttribute("E1P0001")]
        public HRMD_A07E1P0001[] E1P0001 { get; set; }
        [System.Xml.Serialization.XmlElementAttribute("E1P0002")]
        public HRMD_A07E1P0002[] E1P0002 { get; set; }
        [System.Xml.Serialization.XmlElementAttribute("E1P1001")]
        public HRMD_A07E1P1001[] E1P1001 { get; set; }
        [System.Xml.Serialization.XmlElementAttribute("E1P1000")]
        public HRMD_A07E1P1000[] E1P1000 { get; set; }
        /// <summary>
        /// The plain string members come after the arrays as child elements, and a null one is left
        /// out.
        /// </summary>
        public string PLVAR { get; set; }
        public string OTYPE { get; set; }
        public string OBJID { get; set; }
        public string INFTY { get; set; }
        public string BEGDA { get; set; }
        public string ENDDA { get; set; }
    }
}
