// ISoSS schema type (issue 6), written from the members its users set.
namespace AlriDor.Prenosy.ISoSS
{
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="urn:cz:mvcr:isoss:schemas:Common:v1")]
    public partial class PomerType1
    {
        public PomerVznikDatumType VznikDatum { get; set; }
        public PomerTypType Typ { get; set; }
        public TrvaniDoDatumType TrvaniDoDatum { get; set; }
    }
}
