namespace TCarsWS2 {
    using System.Xml.Serialization;
    using System;
    using System.Web.Services.Protocols;
    using System.ServiceModel;
    
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ServiceModel.ServiceContractAttribute(Namespace="http://webservice.t-cars.cz/soap/TCarsWebService", ConfigurationName="TCarsWebService.TCarsWebServicePortType")]
    public interface TCarsWebServicePortType {
        
        [System.ServiceModel.OperationContractAttribute(Action="https://webservice.t-cars.cz/v2/index.php/vozidlaSeznam", ReplyAction="*")]
        [System.ServiceModel.XmlSerializerFormatAttribute(Style=System.ServiceModel.OperationFormatStyle.Rpc, SupportFaults=true, Use=System.ServiceModel.OperationFormatUse.Encoded)]
        vozidlaSeznamResponse vozidlaSeznam(vozidlaSeznamRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="https://webservice.t-cars.cz/v2/index.php/vozidlaSeznam", ReplyAction="*")]
        System.Threading.Tasks.Task<vozidlaSeznamResponse> vozidlaSeznamAsync(vozidlaSeznamRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="https://webservice.t-cars.cz/v2/index.php/osobySeznam", ReplyAction="*")]
        [System.ServiceModel.XmlSerializerFormatAttribute(Style=System.ServiceModel.OperationFormatStyle.Rpc, SupportFaults=true, Use=System.ServiceModel.OperationFormatUse.Encoded)]
        osobySeznamResponse osobySeznam(osobySeznamRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="https://webservice.t-cars.cz/v2/index.php/osobySeznam", ReplyAction="*")]
        System.Threading.Tasks.Task<osobySeznamResponse> osobySeznamAsync(osobySeznamRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="https://webservice.t-cars.cz/v2/index.php/skupinySeznam", ReplyAction="*")]
        [System.ServiceModel.XmlSerializerFormatAttribute(Style=System.ServiceModel.OperationFormatStyle.Rpc, SupportFaults=true, Use=System.ServiceModel.OperationFormatUse.Encoded)]
        skupinySeznamResponse skupinySeznam(skupinySeznamRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="https://webservice.t-cars.cz/v2/index.php/skupinySeznam", ReplyAction="*")]
        System.Threading.Tasks.Task<skupinySeznamResponse> skupinySeznamAsync(skupinySeznamRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="https://webservice.t-cars.cz/v2/index.php/knihaJizdVozidlo", ReplyAction="*")]
        [System.ServiceModel.XmlSerializerFormatAttribute(Style=System.ServiceModel.OperationFormatStyle.Rpc, SupportFaults=true, Use=System.ServiceModel.OperationFormatUse.Encoded)]
        [System.ServiceModel.ServiceKnownType(typeof(tJizda))]
        knihaJizdVozidloResponse knihaJizdVozidlo(knihaJizdVozidloRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="https://webservice.t-cars.cz/v2/index.php/knihaJizdVozidlo", ReplyAction="*")]
        System.Threading.Tasks.Task<knihaJizdVozidloResponse> knihaJizdVozidloAsync(knihaJizdVozidloRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="https://webservice.t-cars.cz/v2/index.php/vozidlaOblasti", ReplyAction="*")]
        [System.ServiceModel.XmlSerializerFormatAttribute(Style=System.ServiceModel.OperationFormatStyle.Rpc, SupportFaults=true, Use=System.ServiceModel.OperationFormatUse.Encoded)]
        [System.ServiceModel.ServiceKnownType(typeof(tVozidlaOblasti))]
        vozidlaOblastiResponse vozidlaOblasti(vozidlaOblastiRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="https://webservice.t-cars.cz/v2/index.php/vozidlaOblasti", ReplyAction="*")]
        System.Threading.Tasks.Task<vozidlaOblastiResponse> vozidlaOblastiAsync(vozidlaOblastiRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="https://webservice.t-cars.cz/v2/index.php/vozidlaIdentifikace", ReplyAction="*")]
        [System.ServiceModel.XmlSerializerFormatAttribute(Style=System.ServiceModel.OperationFormatStyle.Rpc, SupportFaults=true, Use=System.ServiceModel.OperationFormatUse.Encoded)]
        [System.ServiceModel.ServiceKnownType(typeof(tIdentifikace))]
        vozidlaIdentifikaceResponse vozidlaIdentifikace(vozidlaIdentifikaceRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="https://webservice.t-cars.cz/v2/index.php/vozidlaIdentifikace", ReplyAction="*")]
        System.Threading.Tasks.Task<vozidlaIdentifikaceResponse> vozidlaIdentifikaceAsync(vozidlaIdentifikaceRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="https://webservice.t-cars.cz/v2/index.php/reportPodkladProSilnicniDan", ReplyAction="*")]
        [System.ServiceModel.XmlSerializerFormatAttribute(Style=System.ServiceModel.OperationFormatStyle.Rpc, SupportFaults=true, Use=System.ServiceModel.OperationFormatUse.Encoded)]
        [System.ServiceModel.ServiceKnownType(typeof(tPodkladProSilnicniDan))]
        reportPodkladProSilnicniDanResponse reportPodkladProSilnicniDan(reportPodkladProSilnicniDanRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="https://webservice.t-cars.cz/v2/index.php/reportPodkladProSilnicniDan", ReplyAction="*")]
        System.Threading.Tasks.Task<reportPodkladProSilnicniDanResponse> reportPodkladProSilnicniDanAsync(reportPodkladProSilnicniDanRequest request);
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.8.9037.0")]
    [System.SerializableAttribute()]
    [System.Xml.Serialization.SoapTypeAttribute(Namespace="http://webservice.t-cars.cz/soap/TCarsWebService")]
    public enum tAkce {
        
        /// <remarks/>
        Vjezd,
        
        /// <remarks/>
        Výjezd,
    }
}
