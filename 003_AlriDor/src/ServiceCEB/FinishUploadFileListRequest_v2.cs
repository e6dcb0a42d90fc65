// Schema type of the CEBBCWS service (issue 6), written from the members its users set.
namespace ServiceCEB
{
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://ceb-bc.dalnevio.cz/CEBBCWS/FinishUploadFileList_v2")]
    public partial class FinishUploadFileListRequest_v2
    {
        public string ClientAppGuid { get; set; }
        public long ContractNumber { get; set; }
        public FileId_v2[] FileList { get; set; }
    }
}
