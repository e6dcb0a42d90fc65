using System;
using System.CodeDom.Compiler;
using System.ServiceModel;
using System.Xml.Serialization;

namespace AlriDor.Prenosy.Insolvence.ISIR_CUZK_WS.IsirCuzkWS
{
    [GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [ServiceContractAttribute(Namespace="http://isirws.cca.cz/", ConfigurationName="wsr_Isir2.IsirWsCuzkPortType")]
    public interface IsirWsCuzkPortType {
        
        [OperationContractAttribute(Action="", ReplyAction="*")]
        [XmlSerializerFormatAttribute(SupportFaults=true)]
        getIsirWsCuzkDataResponse getIsirWsCuzkData(getIsirWsCuzkDataRequest request);
    }
    
    [GeneratedCodeAttribute("System.Xml", "4.0.30319.18408")]
    [SerializableAttribute()]
    [XmlTypeAttribute(Namespace="http://isirws.cca.cz/types/")]
    public enum kodChybyType {
        
        WS1,
        
        WS2,
        
        WS3,
        
        WS4,
        
        SQL1,
        
        SERVER1,
    }
    
    [GeneratedCodeAttribute("System.Xml", "4.0.30319.18408")]
    [SerializableAttribute()]
    [XmlTypeAttribute(Namespace="http://isirws.cca.cz/types/")]
    public enum filtrRazeniType {
        
        T,
        
        F,
    }
}
