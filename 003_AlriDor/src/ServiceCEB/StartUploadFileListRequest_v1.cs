// Schema type of the CEBBCWS service (issue 6), written from the members its users set.
namespace ServiceCEB
{
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://ceb-bc.dalnevio.cz/CEBBCWS/StartUploadFileList_v1")]
    public partial class StartUploadFileListRequest_v1
    {
    }
}
