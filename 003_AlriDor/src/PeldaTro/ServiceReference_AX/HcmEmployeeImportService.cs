// The parts of the AX "HcmEmployeeImportService" service reference that Reference.cs / Reference.2.cs use and do not
// hold: the fault pieces FaultMessage and InfologMessageType, the service contract and its client (ClientBase<T>,
// binding and endpoint handed in by WelneTix_AX_WS from its configuration file). Written from their users.
namespace PeldaTro.ServiceReference_AX {
    
    
    /// <summary>
    /// Data contract for the fault body in the AX Fault namespace; through IExtensibleDataObject,
    /// any elements not mapped here are kept in ExtensionData instead of being lost, and are
    /// written back when the object is serialized again.
    /// </summary>
    [global::System.Runtime.Serialization.DataContractAttribute(Name="FaultMessage", Namespace="http://schemas.microsoft.com/dynamics/2008/01/documents/Fault")]
    [global::System.SerializableAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
    public class FaultMessage : object, global::System.Runtime.Serialization.IExtensibleDataObject {
        /// <summary>
        /// Hidden from property grids and designers; it is not a data member itself.
        /// </summary>
        [global::System.ComponentModel.BrowsableAttribute(false)]
        public global::System.Runtime.Serialization.ExtensionDataObject ExtensionData { get; set; }
        
        /// <summary>
        /// Without Name or Order, the elements are named Code and Message and are written in
        /// alphabetical order.
        /// </summary>
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public string Code { get; set; }
        
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public string Message { get; set; }
    }
    
    /// <summary>
    /// Members are serialized by name, so the numbers 0 to 2 matter only inside .NET.
    /// </summary>
    [global::System.Runtime.Serialization.DataContractAttribute(Name="InfologMessageType", Namespace="http://schemas.datacontract.org/2004/07/Microsoft.Dynamics.AX.Framework.Services")]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
    public enum InfologMessageType : int {
        
        [global::System.Runtime.Serialization.EnumMemberAttribute()]
        Info = 0,
        
        [global::System.Runtime.Serialization.EnumMemberAttribute()]
        Warning = 1,
        
        [global::System.Runtime.Serialization.EnumMemberAttribute()]
        Error = 2,
    }
    
    /// <summary>
    /// ConfigurationName would let a configured endpoint be matched, but the client below takes its
    /// binding and address in its constructor.
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [global::System.ServiceModel.ServiceContractAttribute(Namespace="http://tempuri.org", ConfigurationName="ServiceReference_AX.HcmEmployeeImportService")]
    public interface HcmEmployeeImportService {
        
        /// <summary>
        /// A fault the service declares as AifFault reaches the caller as a FaultException of
        /// AifFault rather than a plain FaultException.
        /// </summary>
        [global::System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/HcmEmployeeImportService/processService", ReplyAction="http://tempuri.org/HcmEmployeeImportService/processServiceResponse")]
        [global::System.ServiceModel.FaultContractAttribute(typeof(global::PeldaTro.ServiceReference_AX.AifFault), Action="http://tempuri.org/HcmEmployeeImportService/processServiceAifFaultFault", Name="AifFault", Namespace="http://schemas.microsoft.com/dynamics/2008/01/documents/Fault")]
        global::PeldaTro.ServiceReference_AX.HcmEmployeeImportServiceProcessServiceResponse processService(global::PeldaTro.ServiceReference_AX.HcmEmployeeImportServiceProcessServiceRequest request);
    }
    
    /// <summary>
    /// Wrapped message: the body member goes inside an element with the wrapper name in the tempuri
    /// namespace, while CallContext is sent as a SOAP header in the datacontracts namespace.
    /// </summary>
    [global::System.ServiceModel.MessageContractAttribute(WrapperName="HcmEmployeeImportServiceProcessServiceRequest", WrapperNamespace="http://tempuri.org", IsWrapped=true)]
    public class HcmEmployeeImportServiceProcessServiceRequest {
        
        [global::System.ServiceModel.MessageHeaderAttribute(Namespace="http://schemas.microsoft.com/dynamics/2010/01/datacontracts")]
        public global::PeldaTro.ServiceReference_AX.CallContext CallContext;
        
        /// <summary>
        /// The body element takes the field name, _request.
        /// </summary>
        [global::System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://tempuri.org", Order=0)]
        public global::PeldaTro.ServiceReference_AX.RequestFullPagedList _request;
        
        /// <summary>
        /// Leaves both members null; the other constructor fills them.
        /// </summary>
        public HcmEmployeeImportServiceProcessServiceRequest() {
        }
        
        public HcmEmployeeImportServiceProcessServiceRequest(global::PeldaTro.ServiceReference_AX.CallContext CallContext, global::PeldaTro.ServiceReference_AX.RequestFullPagedList _request) {
            this.CallContext = CallContext;
            this._request = _request;
        }
    }
    
    /// <summary>
    /// The response body carries one member, response, which the client's convenience method
    /// returns.
    /// </summary>
    [global::System.ServiceModel.MessageContractAttribute(WrapperName="HcmEmployeeImportServiceProcessServiceResponse", WrapperNamespace="http://tempuri.org", IsWrapped=true)]
    public class HcmEmployeeImportServiceProcessServiceResponse {
        
        [global::System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://tempuri.org", Order=0)]
        public global::PeldaTro.ServiceReference_AX.ResponsePagedList response;
    }
    
    /// <summary>
    /// The only constructor takes a binding and an address, so the client reads no endpoint
    /// configuration; ClientBase builds its channel from these two.
    /// </summary>
    public class HcmEmployeeImportServiceClient : global::System.ServiceModel.ClientBase<global::PeldaTro.ServiceReference_AX.HcmEmployeeImportService>, global::PeldaTro.ServiceReference_AX.HcmEmployeeImportService {
        
        public HcmEmployeeImportServiceClient(global::System.ServiceModel.Channels.Binding binding, global::System.ServiceModel.EndpointAddress remoteAddress) : 
                base(binding, remoteAddress) {
        }
        
        /// <summary>
        /// Explicit interface implementation, so from the client type only the two-argument
        /// overload is visible; this one forwards the request message to the WCF channel.
        /// </summary>
        global::PeldaTro.ServiceReference_AX.HcmEmployeeImportServiceProcessServiceResponse global::PeldaTro.ServiceReference_AX.HcmEmployeeImportService.processService(global::PeldaTro.ServiceReference_AX.HcmEmployeeImportServiceProcessServiceRequest request) {
            return base.Channel.processService(request);
        }
        
        /// <summary>
        /// Wraps the header and body into a request message, calls through the interface so that
        /// the explicit implementation above is used, and returns only the response member of the
        /// reply.
        /// </summary>
        public global::PeldaTro.ServiceReference_AX.ResponsePagedList processService(global::PeldaTro.ServiceReference_AX.CallContext CallContext, global::PeldaTro.ServiceReference_AX.RequestFullPagedList _request) {
            global::PeldaTro.ServiceReference_AX.HcmEmployeeImportServiceProcessServiceRequest inValue = new global::PeldaTro.ServiceReference_AX.HcmEmployeeImportServiceProcessServiceRequest(CallContext, _request);
            return ((global::PeldaTro.ServiceReference_AX.HcmEmployeeImportService)(this)).processService(inValue).response;
        }
    }
}
