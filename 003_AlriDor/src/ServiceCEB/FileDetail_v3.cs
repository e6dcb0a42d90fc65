// Schema type of the CEBBCWS service (issue 6), written from the members its users set.
namespace ServiceCEB
{
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://ceb-bc.dalnevio.cz/CEBBCWS")]
    public partial class FileDetail_v3
    {
        public string Url { get; set; }
        public string Filename { get; set; }
        public string Type { get; set; }
    }
}
