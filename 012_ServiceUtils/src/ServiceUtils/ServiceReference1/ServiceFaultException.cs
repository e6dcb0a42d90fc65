/*
 * Fault detail holding the Message and Source texts; DataContractSerializer matches it to the
 * service's fault only through the Name and Namespace in its attribute, so those must not change.
 */
namespace ServiceUtils.ServiceReference1
{
    /// <summary>
    /// Fault detail of the older Core service contract (ServiceReference1.ICore).
    /// </summary>
    [System.Runtime.Serialization.DataContractAttribute(Name = "ServiceFaultException", Namespace = "http://schemas.datacontract.org/2004/07/WCFServiceMIVARIX")]
    public class ServiceFaultException : object, System.Runtime.Serialization.IExtensibleDataObject
    {
        /// <summary>
        /// Keeps any fault elements this class does not declare.
        /// </summary>
        public System.Runtime.Serialization.ExtensionDataObject ExtensionData { get; set; }
        [System.Runtime.Serialization.DataMemberAttribute()] public string Message { get; set; }
        [System.Runtime.Serialization.DataMemberAttribute()] public string Source { get; set; }
    }
}
