namespace ServiceCEB {
    using System.Xml.Serialization;
    using System;
    using System.Web.Services.Protocols;
    using System.ServiceModel;
    
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ServiceModel.ServiceContractAttribute(Namespace="http://ceb-bc.dalnevio.cz/CEBBCWS", ConfigurationName="ServiceReference1.CEBBCWSPortType")]
    public interface CEBBCWSPortType {
        
        [System.ServiceModel.OperationContractAttribute(Action="GetDownloadFileList_v2", ReplyAction="*")]
        [System.ServiceModel.FaultContractAttribute(typeof(CEBBCError_v2), Action="GetDownloadFileList_v2", Name="CEBBCError", Namespace="http://ceb-bc.dalnevio.cz/CEBBCWS/CEBBCError_v2")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        GetDownloadFileList_v2Response GetDownloadFileList_v2(GetDownloadFileList_v2Request request);
        
        [System.ServiceModel.OperationContractAttribute(Action="GetDownloadFileList_v2", ReplyAction="*")]
        System.Threading.Tasks.Task<GetDownloadFileList_v2Response> GetDownloadFileList_v2Async(GetDownloadFileList_v2Request request);
        
        [System.ServiceModel.OperationContractAttribute(Action="GetDownloadFileList_v3", ReplyAction="*")]
        [System.ServiceModel.FaultContractAttribute(typeof(CEBBCError_v2), Action="GetDownloadFileList_v3", Name="CEBBCError", Namespace="http://ceb-bc.dalnevio.cz/CEBBCWS/CEBBCError_v2")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        GetDownloadFileList_v3Response GetDownloadFileList_v3(GetDownloadFileList_v3Request request);
        
        [System.ServiceModel.OperationContractAttribute(Action="GetDownloadFileList_v3", ReplyAction="*")]
        System.Threading.Tasks.Task<GetDownloadFileList_v3Response> GetDownloadFileList_v3Async(GetDownloadFileList_v3Request request);
        
        [System.ServiceModel.OperationContractAttribute(Action="GetDownloadFileList_v4", ReplyAction="*")]
        [System.ServiceModel.FaultContractAttribute(typeof(CEBBCError_v2), Action="GetDownloadFileList_v4", Name="CEBBCError", Namespace="http://ceb-bc.dalnevio.cz/CEBBCWS/CEBBCError_v2")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        GetDownloadFileList_v4Response GetDownloadFileList_v4(GetDownloadFileList_v4Request request);
        
        [System.ServiceModel.OperationContractAttribute(Action="GetDownloadFileList_v4", ReplyAction="*")]
        System.Threading.Tasks.Task<GetDownloadFileList_v4Response> GetDownloadFileList_v4Async(GetDownloadFileList_v4Request request);
        
        [System.ServiceModel.OperationContractAttribute(Action="StartUploadFileList", ReplyAction="*")]
        [System.ServiceModel.FaultContractAttribute(typeof(CEBBCError_v2), Action="StartUploadFileList", Name="CEBBCError", Namespace="http://ceb-bc.dalnevio.cz/CEBBCWS/CEBBCError_v2")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        StartUploadFileList_v1Response StartUploadFileList_v1(StartUploadFileList_v1Request request);
        
        [System.ServiceModel.OperationContractAttribute(Action="StartUploadFileList", ReplyAction="*")]
        System.Threading.Tasks.Task<StartUploadFileList_v1Response> StartUploadFileList_v1Async(StartUploadFileList_v1Request request);
        
        [System.ServiceModel.OperationContractAttribute(Action="StartUploadFileList_v2", ReplyAction="*")]
        [System.ServiceModel.FaultContractAttribute(typeof(CEBBCError_v2), Action="StartUploadFileList_v2", Name="CEBBCError", Namespace="http://ceb-bc.dalnevio.cz/CEBBCWS/CEBBCError_v2")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        StartUploadFileList_v2Response StartUploadFileList_v2(StartUploadFileList_v2Request request);
        
        [System.ServiceModel.OperationContractAttribute(Action="StartUploadFileList_v2", ReplyAction="*")]
        System.Threading.Tasks.Task<StartUploadFileList_v2Response> StartUploadFileList_v2Async(StartUploadFileList_v2Request request);
        
        [System.ServiceModel.OperationContractAttribute(Action="StartUploadFileList_v3", ReplyAction="*")]
        [System.ServiceModel.FaultContractAttribute(typeof(CEBBCError_v2), Action="StartUploadFileList_v3", Name="CEBBCError", Namespace="http://ceb-bc.dalnevio.cz/CEBBCWS/CEBBCError_v2")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        StartUploadFileList_v3Response StartUploadFileList_v3(StartUploadFileList_v3Request request);
        
        [System.ServiceModel.OperationContractAttribute(Action="StartUploadFileList_v3", ReplyAction="*")]
        System.Threading.Tasks.Task<StartUploadFileList_v3Response> StartUploadFileList_v3Async(StartUploadFileList_v3Request request);
        
        [System.ServiceModel.OperationContractAttribute(Action="FinishUploadFileList", ReplyAction="*")]
        [System.ServiceModel.FaultContractAttribute(typeof(CEBBCError_v2), Action="FinishUploadFileList", Name="CEBBCError", Namespace="http://ceb-bc.dalnevio.cz/CEBBCWS/CEBBCError_v2")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        FinishUploadFileList_v1Response FinishUploadFileList_v1(FinishUploadFileList_v1Request request);
        
        [System.ServiceModel.OperationContractAttribute(Action="FinishUploadFileList", ReplyAction="*")]
        System.Threading.Tasks.Task<FinishUploadFileList_v1Response> FinishUploadFileList_v1Async(FinishUploadFileList_v1Request request);
        
        [System.ServiceModel.OperationContractAttribute(Action="FinishUploadFileList_v2", ReplyAction="*")]
        [System.ServiceModel.FaultContractAttribute(typeof(CEBBCError_v2), Action="FinishUploadFileList_v2", Name="CEBBCError", Namespace="http://ceb-bc.dalnevio.cz/CEBBCWS/CEBBCError_v2")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        FinishUploadFileList_v2Response FinishUploadFileList_v2(FinishUploadFileList_v2Request request);
        
        [System.ServiceModel.OperationContractAttribute(Action="FinishUploadFileList_v2", ReplyAction="*")]
        System.Threading.Tasks.Task<FinishUploadFileList_v2Response> FinishUploadFileList_v2Async(FinishUploadFileList_v2Request request);
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.8.9037.0")]
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true, Namespace="http://ceb-bc.dalnevio.cz/CEBBCWS/GetDownloadFileList_v2")]
    public enum FileDetail_v1Status {
        
        /// <remarks/>
        R,
        
        /// <remarks/>
        D,
        
        /// <remarks/>
        F,
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.8.9037.0")]
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true, Namespace="http://ceb-bc.dalnevio.cz/CEBBCWS/GetDownloadFileList_v3")]
    public enum FileDetail_v2Status {
        
        /// <remarks/>
        R,
        
        /// <remarks/>
        D,
        
        /// <remarks/>
        F,
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.8.9037.0")]
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true, Namespace="http://ceb-bc.dalnevio.cz/CEBBCWS/GetDownloadFileList_v4")]
    public enum FileDetail_v3Status {
        
        /// <remarks/>
        R,
        
        /// <remarks/>
        D,
        
        /// <remarks/>
        F,
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.8.9037.0")]
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true, Namespace="http://ceb-bc.dalnevio.cz/CEBBCWS/FinishUploadFileList_v1")]
    public enum FileStatus_v1Status {
        
        /// <remarks/>
        I,
        
        /// <remarks/>
        R,
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.8.9037.0")]
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true, Namespace="http://ceb-bc.dalnevio.cz/CEBBCWS/FinishUploadFileList_v2")]
    public enum FileStatus_v2Status {
        
        /// <remarks/>
        I,
        
        /// <remarks/>
        R,
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.8.9037.0")]
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true, Namespace="http://ceb-bc.dalnevio.cz/CEBBCWS/StartUploadFileList_v1")]
    public enum FileUrl_v1Status {
        
        /// <remarks/>
        U,
        
        /// <remarks/>
        R,
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.8.9037.0")]
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true, Namespace="http://ceb-bc.dalnevio.cz/CEBBCWS/StartUploadFileList_v2")]
    public enum FileUrl_v1Status1 {
        
        /// <remarks/>
        U,
        
        /// <remarks/>
        R,
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.8.9037.0")]
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true, Namespace="http://ceb-bc.dalnevio.cz/CEBBCWS/StartUploadFileList_v3")]
    public enum FileUrl_v2Status {
        
        /// <remarks/>
        U,
        
        /// <remarks/>
        R,
    }
}
