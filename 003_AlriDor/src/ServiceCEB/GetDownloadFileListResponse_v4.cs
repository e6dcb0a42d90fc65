// Schema type of the CEBBCWS service (issue 6), written from the members its users set.
namespace ServiceCEB
{
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://ceb-bc.dalnevio.cz/CEBBCWS/GetDownloadFileList_v4")]
    public partial class GetDownloadFileListResponse_v4
    {
        public FileDetail_v3[] FileList { get; set; }
    }
}
