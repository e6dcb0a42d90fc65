// ISoSS schema type (issue 6), written from the members its users set.
namespace AlriDor.Prenosy.ISoSS
{
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="urn:cz:mvcr:isoss:schemas:Common:v1")]
    public partial class ZamestnanecZalozeniVysledekType1
    {
        public CisloType Cislo { get; set; }
        public ZamestnanecIdType ZamestnanecId { get; set; }
        public ZamestnanecIdExterniType ZamestnanecIdExterni { get; set; }
        public JmenoType Jmeno { get; set; }
        public PrijmeniType Prijmeni { get; set; }
        public HlaseniType Hlaseni { get; set; }
    }
}
