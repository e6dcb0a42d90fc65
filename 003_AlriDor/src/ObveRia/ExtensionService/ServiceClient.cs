using System.CodeDom.Compiler;
using System.Diagnostics;
using System.ServiceModel;
using System.Threading.Tasks;

namespace ObveRia.ExtensionService
{
    [DebuggerStepThrough]
    [GeneratedCode("System.ServiceModel", "4.0.0.0")]
    public class ServiceClient : ClientBase<IService>, IService
    {
        public ServiceClient()
        {
        }

        public ServiceClient(string endpointConfigurationName) : base(endpointConfigurationName)
        {
        }

        public ServiceClient(string endpointConfigurationName, string remoteAddress) : base(endpointConfigurationName, remoteAddress)
        {
        }

        public ServiceClient(string endpointConfigurationName, EndpointAddress remoteAddress) : base(endpointConfigurationName, remoteAddress)
        {
        }

        public ServiceClient(System.ServiceModel.Channels.Binding binding, EndpointAddress remoteAddress) : base(binding, remoteAddress)
        {
        }

        public string GetData(string key, string item, string apiKey)
        {
            return base.Channel.GetData(key, item, apiKey);
        }

        public Task<string> GetDataAsync(string key, string item, string apiKey)
        {
            return base.Channel.GetDataAsync(key, item, apiKey);
        }

        public string SetData(string key, string item, string apiKey)
        {
            return base.Channel.SetData(key, item, apiKey);
        }

        public Task<string> SetDataAsync(string key, string item, string apiKey)
        {
            return base.Channel.SetDataAsync(key, item, apiKey);
        }

        public byte[] GetZip(string apiKey)
        {
            return base.Channel.GetZip(apiKey);
        }

        public Task<byte[]> GetZipAsync(string apiKey)
        {
            return base.Channel.GetZipAsync(apiKey);
        }
    }
}
