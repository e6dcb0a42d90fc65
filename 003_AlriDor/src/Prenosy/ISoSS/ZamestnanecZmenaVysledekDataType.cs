// ISoSS schema type (issue 6), written from the members its users set.
namespace AlriDor.Prenosy.ISoSS
{
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="urn:cz:mvcr:isoss:schemas:Common:v1")]
    public partial class ZamestnanecZmenaVysledekDataType
    {
        public DavkaIdExterniType DavkaIdExterni { get; set; }
        public DavkaStatusType DavkaStatus { get; set; }
        public HlaseniType Hlaseni { get; set; }
        public ZamestnanecZmenaVysledekType1[] ZamestnanecZmenaVysledek { get; set; }
    }
}
