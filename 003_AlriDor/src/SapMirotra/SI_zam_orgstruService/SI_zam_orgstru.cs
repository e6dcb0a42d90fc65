#pragma warning disable 1591

namespace SapMirotra.SI_zam_orgstruService {
    using System.Xml.Serialization;
    using System;
    using System.Web.Services.Protocols;
    using System.ServiceModel;
    
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ServiceModel.ServiceContractAttribute(Namespace="http://mirotra.cz/ksprofi/mzdy", ConfigurationName="SI_zam_orgstruService.SI_zam_orgstru")]
    public interface SI_zam_orgstru {
        
        // CODEGEN: Generating message contract since the wrapper name (SI_zam_orgstru1) of message SI_zam_orgstru does not match the default value (SI_zam_orgstru)
        [System.ServiceModel.OperationContractAttribute(IsOneWay=true, Action="http://sap.com/xi/WebService/soap1.1")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        void SI_zam_orgstru(SI_zam_orgstru1 request);
        
        // CODEGEN: Generating message contract since the wrapper name (SI_zam_orgstru1) of message SI_zam_orgstru does not match the default value (SI_zam_orgstru)
        [System.ServiceModel.OperationContractAttribute(IsOneWay=true, Action="http://sap.com/xi/WebService/soap1.1")]
        System.Threading.Tasks.Task SI_zam_orgstruAsync(SI_zam_orgstru1 request);
    }
}

#pragma warning restore 1591
