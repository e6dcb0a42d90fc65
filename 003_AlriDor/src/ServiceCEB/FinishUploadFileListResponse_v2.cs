// Schema type of the CEBBCWS service (issue 6), written from the members its users set.
namespace ServiceCEB
{
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://ceb-bc.dalnevio.cz/CEBBCWS/FinishUploadFileList_v2")]
    public partial class FinishUploadFileListResponse_v2
    {
        public FileStatus_v2[] FileList { get; set; }
        public string TicketId { get; set; }
    }
}
