// Schema type of the CEBBCWS service (issue 6), written from the members its users set.
namespace ServiceCEB
{
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://ceb-bc.dalnevio.cz/CEBBCWS")]
    public partial class ImportFileDetail_v2
    {
        public string Filename { get; set; }
        public string Format { get; set; }
        public long Size { get; set; }
        public string Hash { get; set; }
        public string Mode { get; set; }
    }
}
