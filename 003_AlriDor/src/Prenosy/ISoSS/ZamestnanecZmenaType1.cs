// ISoSS schema type (issue 6), written from the members its users set.
namespace AlriDor.Prenosy.ISoSS
{
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="urn:cz:mvcr:isoss:schemas:Common:v1")]
    public partial class ZamestnanecZmenaType1
    {
        public ZamestnanecIdType ZamestnanecId { get; set; }
        public OpatreniType1[] Opatreni { get; set; }
    }
}
