// ISoSS schema type (issue 6), written from the members its users set.
namespace AlriDor.Prenosy.ISoSS
{
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="urn:cz:mvcr:isoss:schemas:Common:v1")]
    public partial class ZamestnanecZmenaDavkaType2
    {
        public IdTechnickeType DavkaIdExterni { get; set; }
        [System.Xml.Serialization.XmlElementAttribute("ZamestnanecZmena")]
        public ZamestnanecZmenaType1[] ZamestnanecZmena { get; set; }
    }
}
