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
            return _User(out string user) ? _ProcessRequest(aParam, OperationType.Select, user) : null;
        }

        CyviLor_Response ICyviLorRest.InsertData(CyviLor_Parameters aParam)
        {
            return _User(out string user) ? _ProcessRequest(aParam, OperationType.Insert, user) : null;
        }

        CyviLor_Response ICyviLorRest.UpdateData(CyviLor_Parameters aParam)
        {
            return _User(out string user) ? _ProcessRequest(aParam, OperationType.Update, user) : null;
        }

        CyviLor_Response ICyviLorRest.DeleteData(CyviLor_Parameters aParam)
        {
            return _User(out string user) ? _ProcessRequest(aParam, OperationType.Delete, user) : null;
        }

        /// <summary>
        /// The user of the request: the one the host authenticated, else the user of the HTTP Basic
        /// header, checked by PasswordValidator. A wrong password is answered 401 with no body, as
        /// the host answers it where it runs the validator itself (false). No header: no user (null).
        /// </summary>
        private static bool _User(out string aUser)
        {
            aUser = ServiceSecurityContext.Current?.PrimaryIdentity?.Name;
            if (!string.IsNullOrEmpty(aUser))
                return true;
            string header = WebOperationContext.Current?.IncomingRequest.Headers[HttpRequestHeader.Authorization];
            if (header == null || !header.StartsWith("Basic ", StringComparison.OrdinalIgnoreCase))
                return true;
            string[] pair = Encoding.UTF8.GetString(Convert.FromBase64String(header.Substring(6).Trim())).Split(new[] { ':' }, 2);
            try
            {
                new PasswordValidator().Validate(pair[0], pair.Length > 1 ? pair[1] : string.Empty);
            }
            catch (FaultException)
            {
                WebOperationContext.Current.OutgoingResponse.StatusCode = HttpStatusCode.Unauthorized;
                return false;
            }
            aUser = pair[0];
            return true;
        }
    }
}
