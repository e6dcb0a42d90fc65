/*
 * Gives a service endpoint a fixed set of extra headers taken from configuration. The "headers"
 * attribute is held as one string, and CreateBehavior copies it onto the instance WCF applies.
 * ApplyDispatchBehavior then parses that string into a name-to-value dictionary and adds a
 * CustomHeaderMessageInspector built from it to the dispatcher. The client, binding and validation
 * hooks are left empty.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.ServiceModel.Channels;
using System.ServiceModel.Configuration;
using System.ServiceModel.Description;
using System.ServiceModel.Dispatcher;

namespace AlriDor.AS.WCF
{
    /// <summary>
    /// Endpoint behaviour that puts a CustomHeaderMessageInspector on the endpoint. Registered in
    /// ASServer.exe.config as a behaviour extension; its attribute headers lists the reply headers
    /// as "Name=value" pairs separated by ';'.
    /// </summary>
    public class CustomHeaderBehavior : BehaviorExtensionElement, IEndpointBehavior
    {
        [ConfigurationProperty("headers", DefaultValue = "")]
        public string Headers
        {
            get { return (string)this["headers"]; }
            set { this["headers"] = value; }
        }

        public override Type BehaviorType
        {
            get { return typeof(CustomHeaderBehavior); }
        }

        protected override object CreateBehavior()
        {
            // Headers must be copied across, or the returned behaviour would carry only the
            // default empty string.
            return new CustomHeaderBehavior { Headers = Headers };
        }

        public void ApplyDispatchBehavior(ServiceEndpoint endpoint, EndpointDispatcher endpointDispatcher)
        {
            var headers = new Dictionary<string, string>();
            // Example: "A=1; B = 2;;C" splits into "A=1", " B = 2" and "C". "C" has no '=' and is
            // skipped, which leaves A→"1" and B→"2".
            foreach (string pair in (Headers ?? string.Empty).Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries))
            {
                int eq = pair.IndexOf('=');
                // The name must be at least one character, so a pair starting with '=' is dropped.
                // A repeated name keeps its last value.
                if (eq > 0)
                {
                    headers[pair.Substring(0, eq).Trim()] = pair.Substring(eq + 1).Trim();
                }
            }
            endpointDispatcher.DispatchRuntime.MessageInspectors.Add(new CustomHeaderMessageInspector(headers));
        }

        public void AddBindingParameters(ServiceEndpoint endpoint, BindingParameterCollection bindingParameters)
        {
        }

        public void ApplyClientBehavior(ServiceEndpoint endpoint, ClientRuntime clientRuntime)
        {
        }

        public void Validate(ServiceEndpoint endpoint)
        {
        }
    }
}
