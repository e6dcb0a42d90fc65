/*
 * WCF dispatch inspector that adds a fixed set of HTTP headers to every reply and does nothing
 * with incoming requests.
 */
using System.Collections.Generic;
using System.ServiceModel.Description;
using System.ServiceModel.Dispatcher;
using System.ServiceModel;
using System.ServiceModel.Channels;

namespace AlriDor.AS.WCF
{
    public class CustomHeaderMessageInspector : IDispatchMessageInspector
    {
        private Dictionary<string, string> requiredHeaders;

        public CustomHeaderMessageInspector(Dictionary<string, string> headers)
        {
            // Null means no headers, so BeforeSendReply can loop without a null check.
            requiredHeaders = headers ?? new Dictionary<string, string>();
        }

        public object AfterReceiveRequest(ref Message request, IClientChannel channel, InstanceContext instanceContext)
        {
            // Null is the correlation state that BeforeSendReply later receives; it does not read
            // it.
            return null;
        }

        public void BeforeSendReply(ref Message reply, object correlationState)
        {
            // The key "httpResponse" equals HttpResponseMessageProperty.Name, the key used when a
            // property is added below.
            HttpResponseMessageProperty httpHeader = reply.Properties["httpResponse"] as HttpResponseMessageProperty;
            if (httpHeader == null)
            {
                // A fault reply may come without one (Mono): the headers go on a new one.
                httpHeader = new HttpResponseMessageProperty { StatusCode = reply.IsFault ? System.Net.HttpStatusCode.InternalServerError : System.Net.HttpStatusCode.OK };
                reply.Properties.Add(HttpResponseMessageProperty.Name, httpHeader);
            }
            foreach (var item in requiredHeaders)
            {
                // Each header goes onto the reply's HTTP property, whether that property was found
                // or created above.
                httpHeader.Headers.Add(item.Key, item.Value);
            }
        }
    }
}
