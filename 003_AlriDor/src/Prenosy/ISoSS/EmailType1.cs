// ISoSS schema type (issue 6), written from the members its users set.
namespace AlriDor.Prenosy.ISoSS
{
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="urn:cz:mvcr:isoss:schemas:Common:v1")]
    public partial class EmailType1 : EmailType
    {
        [System.Xml.Serialization.XmlTextAttribute()]
        public string Value { get; set; }
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public bool nepouzivatPriznak { get; set; }
    }
}
