// ISoSS schema type (issue 6), written from the members its users set.
namespace AlriDor.Prenosy.ISoSS
{
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="urn:cz:mvcr:isoss:schemas:Common:v1")]
    public partial class ZamestnanecZalozeniDavkaType2
    {
        public IdTechnickeType DavkaIdExterni { get; set; }
        [System.Xml.Serialization.XmlElementAttribute("ZamestnanecZalozeni")]
        public ZamestnanecZalozeniType1[] ZamestnanecZalozeni { get; set; }
    }
}
