using System.Diagnostics;
using System.Xml.Serialization;
using System.Xml.Schema;
using System.ComponentModel;

namespace ServiceUtils.wsr_Isir {
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    public class IsirPub001PortTypeClient : System.ServiceModel.ClientBase<IsirPub001PortType>, IsirPub001PortType {
        
        public IsirPub001PortTypeClient() {
        }
        
        public IsirPub001PortTypeClient(string endpointConfigurationName) : 
                base(endpointConfigurationName) {
        }
        
        public IsirPub001PortTypeClient(string endpointConfigurationName, string remoteAddress) : 
                base(endpointConfigurationName, remoteAddress) {
        }
        
        public IsirPub001PortTypeClient(string endpointConfigurationName, System.ServiceModel.EndpointAddress remoteAddress) : 
                base(endpointConfigurationName, remoteAddress) {
        }
        
        public IsirPub001PortTypeClient(System.ServiceModel.Channels.Binding binding, System.ServiceModel.EndpointAddress remoteAddress) : 
                base(binding, remoteAddress) {
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        getIsirPub0012Response IsirPub001PortType.getIsirPub0012(getIsirPub0012Request request) {
            return base.Channel.getIsirPub0012(request);
        }
        
        public IsirPub001Data[] getIsirPub0012(ServiceUtils.wsr_Isir.getIsirPub0012 getIsirPub00121) {
            getIsirPub0012Request inValue = new getIsirPub0012Request();
            inValue.getIsirPub0012 = getIsirPub00121;
            getIsirPub0012Response retVal = ((IsirPub001PortType)(this)).getIsirPub0012(inValue);
            return retVal.getIsirPub0012Response1;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        getIsirPub001Response IsirPub001PortType.getIsirPub001(getIsirPub001Request request) {
            return base.Channel.getIsirPub001(request);
        }
        
        public IsirPub001Data[] getIsirPub001(ServiceUtils.wsr_Isir.getIsirPub001 getIsirPub0011) {
            getIsirPub001Request inValue = new getIsirPub001Request();
            inValue.getIsirPub001 = getIsirPub0011;
            getIsirPub001Response retVal = ((IsirPub001PortType)(this)).getIsirPub001(inValue);
            return retVal.getIsirPub001Response1;
        }
    }
}
