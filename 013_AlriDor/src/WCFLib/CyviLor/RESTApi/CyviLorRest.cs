using System.ServiceModel;
using System.ServiceModel.Web;
using AlriDor.AS.WCF;

namespace WCFLib.CyviLor.RESTApi
{
    /// <summary>
    /// The web API over REST/JSON: the four operations of ICyviLor, each a POST of
    /// CyviLor_Parameters to its own name.
    /// </summary>
    [ServiceContract(Namespace = "http://AlriDor/KSAsServer/WebService")]
    public interface ICyviLorRest
    {
        [OperationContract]
        [WebInvoke(Method = "POST", UriTemplate = "GetData", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json)]
        CyviLor_Response GetData(CyviLor_Parameters aParam);

        [OperationContract]
        [WebInvoke(Method = "POST", UriTemplate = "InsertData", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json)]
        CyviLor_Response InsertData(CyviLor_Parameters aParam);

        [OperationContract]
        [WebInvoke(Method = "POST", UriTemplate = "UpdateData", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json)]
        CyviLor_Response UpdateData(CyviLor_Parameters aParam);

        [OperationContract]
        [WebInvoke(Method = "POST", UriTemplate = "DeleteData", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json)]
        CyviLor_Response DeleteData(CyviLor_Parameters aParam);
    }

    /// <summary>
    /// REST twin of the SOAP service CyviLor: the same requests, licence checks and answers.
    /// </summary>
    public class CyviLorRest : AlriDor.AS.WCF.CyviLor, ICyviLorRest
    {
    }
}
