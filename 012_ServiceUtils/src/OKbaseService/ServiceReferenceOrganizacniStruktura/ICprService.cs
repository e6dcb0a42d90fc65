#pragma warning disable 1591

namespace OKbaseService.ServiceReferenceOrganizacniStruktura {
    
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ServiceModel.ServiceContractAttribute(Namespace="http://www.okbase.cz/XMLschema", ConfigurationName="OKbaseService.ServiceReferenceOrganizacniStruktura.OrganizacniStrukturaServic" +
        "e")]
    public interface OrganizacniStrukturaService {
        
        // CODEGEN: Message OrganizacniStrukturaImportRequest je jmenný prostor anotován XmlNamespaceDeclarationsAttribute.
        [System.ServiceModel.OperationContractAttribute(Action="", ReplyAction="*")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(NastaveniType))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(RecordType))]
        OKbaseService.ServiceReferenceOrganizacniStruktura.organizacniStrukturaImportResponse organizacniStrukturaImport(OKbaseService.ServiceReferenceOrganizacniStruktura.organizacniStrukturaImportRequest1 request);
    }
}

namespace OKbaseService.ServiceReferencePPV {
    using OKbaseService.ServiceReferenceOrganizacniStruktura;
    
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ServiceModel.ServiceContractAttribute(Namespace="http://www.okbase.cz/XMLschema", ConfigurationName="OKbaseService.ServiceReferencePPV.PpvService")]
    public interface PpvService {
        
        [System.ServiceModel.OperationContractAttribute(Action="", ReplyAction="*")]
        [System.ServiceModel.XmlSerializerFormatAttribute()]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(OrganizacniJednotkaType))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(RecordType))]
        OKbaseService.ServiceReferencePPV.ppvDeleteResponse ppvDelete(OKbaseService.ServiceReferencePPV.ppvDeleteRequest request);
        
        // CODEGEN: Message ppvImportRequest je jmenný prostor anotován XmlNamespaceDeclarationsAttribute.
        [System.ServiceModel.OperationContractAttribute(Action="", ReplyAction="*")]
        [System.ServiceModel.XmlSerializerFormatAttribute()]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(OrganizacniJednotkaType))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(RecordType))]
        OKbaseService.ServiceReferencePPV.ppvImportResponse ppvImport(OKbaseService.ServiceReferencePPV.ppvImportRequest1 request);
    }
}

namespace OKbaseService.ServiceReferenceZamestnanec {
    using OKbaseService.ServiceReferenceOrganizacniStruktura;
    using OKbaseService.ServiceReferencePPV;
    
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ServiceModel.ServiceContractAttribute(Namespace="http://www.okbase.cz/XMLschema", ConfigurationName="OKbaseService.ServiceReferenceZamestnanec.ZamestnanecService")]
    public interface ZamestnanecService {
        
        // CODEGEN: Message ZamestnanciImportRequest je jmenný prostor anotován XmlNamespaceDeclarationsAttribute.
        [System.ServiceModel.OperationContractAttribute(Action="", ReplyAction="*")]
        [System.ServiceModel.XmlSerializerFormatAttribute()]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(RecordType))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(OrganizacniJednotkaType))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(PpvDeleteType))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(OsobaType))]
        OKbaseService.ServiceReferenceZamestnanec.zamestnanciImportResponse zamestnanciImport(OKbaseService.ServiceReferenceZamestnanec.zamestnanciImportRequest1 request);
    }
}

#pragma warning restore 1591
