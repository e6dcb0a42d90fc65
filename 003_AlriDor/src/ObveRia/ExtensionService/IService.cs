using System.CodeDom.Compiler;
using System.ServiceModel;
using System.Threading.Tasks;

namespace ObveRia.ExtensionService
{
    /// <summary>
    /// Contract of the extension service that ServiceClient calls (data by key and item, a zip).
    /// </summary>
    [GeneratedCode("System.ServiceModel", "4.0.0.0")]
    [ServiceContract(ConfigurationName = "ExtensionService.IService")]
    public interface IService
    {
        [OperationContract(Action = "http://tempuri.org/IService/GetData", ReplyAction = "http://tempuri.org/IService/GetDataResponse")]
        string GetData(string key, string item, string apiKey);

        [OperationContract(Action = "http://tempuri.org/IService/GetData", ReplyAction = "http://tempuri.org/IService/GetDataResponse")]
        Task<string> GetDataAsync(string key, string item, string apiKey);

        [OperationContract(Action = "http://tempuri.org/IService/SetData", ReplyAction = "http://tempuri.org/IService/SetDataResponse")]
        string SetData(string key, string item, string apiKey);

        [OperationContract(Action = "http://tempuri.org/IService/SetData", ReplyAction = "http://tempuri.org/IService/SetDataResponse")]
        Task<string> SetDataAsync(string key, string item, string apiKey);

        [OperationContract(Action = "http://tempuri.org/IService/GetZip", ReplyAction = "http://tempuri.org/IService/GetZipResponse")]
        byte[] GetZip(string apiKey);

        [OperationContract(Action = "http://tempuri.org/IService/GetZip", ReplyAction = "http://tempuri.org/IService/GetZipResponse")]
        Task<byte[]> GetZipAsync(string apiKey);
    }
}
