using System;
using System.Net;
using System.ServiceModel;
using System.ServiceModel.Web;
using System.Text;
using AlriDor.AS.WCF;
using AlriDor.PriveNor;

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
        CyviLor_Response ICyviLorRest.GetData(CyviLor_Parameters aParam)
        {
            return _ProcessRequest(aParam, OperationType.Select, _User());
        }

        CyviLor_Response ICyviLorRest.InsertData(CyviLor_Parameters aParam)
        {
            return _ProcessRequest(aParam, OperationType.Insert, _User());
        }

        CyviLor_Response ICyviLorRest.UpdateData(CyviLor_Parameters aParam)
        {
            return _ProcessRequest(aParam, OperationType.Update, _User());
        }

        CyviLor_Response ICyviLorRest.DeleteData(CyviLor_Parameters aParam)
        {
            return _ProcessRequest(aParam, OperationType.Delete, _User());
        }

        /// <summary>
        /// The user of the request: the one the host authenticated, else the user of the HTTP Basic
        /// header, checked by PasswordValidator (a wrong password throws). Null when there is none.
        /// </summary>
        private static string _User()
        {
            string user = ServiceSecurityContext.Current?.PrimaryIdentity?.Name;
            if (!string.IsNullOrEmpty(user))
                return user;
            string header = WebOperationContext.Current?.IncomingRequest.Headers[HttpRequestHeader.Authorization];
            if (header == null || !header.StartsWith("Basic ", StringComparison.OrdinalIgnoreCase))
                return null;
            string[] pair = Encoding.UTF8.GetString(Convert.FromBase64String(header.Substring(6).Trim())).Split(new[] { ':' }, 2);
            new PasswordValidator().Validate(pair[0], pair.Length > 1 ? pair[1] : string.Empty);
            return pair[0];
        }
    }
}
