// Schema type of the CEBBCWS service (issue 6), written from the members its users set.
namespace ServiceCEB
{
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://ceb-bc.dalnevio.cz/CEBBCWS/GetDownloadFileList_v4")]
    public partial class GetDownloadFileListRequest_v4
    {
        public long ContractNumber { get; set; }
        public System.DateTime PrevQueryTimestamp { get; set; }
        public FileCriteria_v22 Filter { get; set; }
    }
}
