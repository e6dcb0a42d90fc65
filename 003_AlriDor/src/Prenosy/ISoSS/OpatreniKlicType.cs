// ISoSS schema type (issue 6), written from the members its users set.
namespace AlriDor.Prenosy.ISoSS
{
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="urn:cz:mvcr:isoss:schemas:Common:v1")]
    public partial class OpatreniKlicType
    {
        public OpatreniDruhType Druh { get; set; }
        public OpatreniDuvodType Duvod { get; set; }
        public DatumType1 UcinnostDatum { get; set; }
    }
}
