// Schema type of the CEBBCWS service (issue 6), written from the members its users set.
namespace ServiceCEB
{
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://ceb-bc.dalnevio.cz/CEBBCWS/StartUploadFileList_v3")]
    public partial class StartUploadFileListResponse_v3
    {
        public FileUrl_v2[] FileList { get; set; }
        public string TicketId { get; set; }
    }
}
