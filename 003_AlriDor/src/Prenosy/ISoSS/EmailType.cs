// ISoSS schema type (issue 6), written from the members its users set.
namespace AlriDor.Prenosy.ISoSS
{
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="urn:cz:mvcr:isoss:schemas:Common:v1")]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(EmailType1))]
    public partial class EmailType
    {
    }
}
