// Schema type of the CEBBCWS service (issue 6), written from the members its users set.
namespace ServiceCEB
{
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://ceb-bc.dalnevio.cz/CEBBCWS")]
    public partial class FileCriteria_v22
    {
        public string ClientAppGuid { get; set; }
        public string[] FileTypes { get; set; }
    }
}
