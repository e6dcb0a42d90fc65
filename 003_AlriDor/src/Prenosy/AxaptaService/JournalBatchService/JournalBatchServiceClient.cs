// The parts of the Axapta "JournalBatchService" service reference that WCFPrenosy_Prenos.cs (contract and enums)
// and Axapta_JournalBatchServiceWS (the caller) use and no file holds: the document types, the message contracts
// of the contract's operations, the AIF fault and the client (ClientBase<T>, binding and endpoint handed in by
// the caller from its configuration file). Written from their users, in the XML namespaces the siblings name.
using System.CodeDom.Compiler;
using System.ServiceModel;
using System.Xml.Serialization;

namespace AlriDor.Prenosy.AxaptaService.JournalBatchService
{
    [GeneratedCodeAttribute("svcutil", "4.6.81.0"), System.SerializableAttribute()]
    [XmlTypeAttribute(Namespace = "http://schemas.microsoft.com/dynamics/2008/01/documents/JournalBatch")]
    public class AxdType_DateTime
    {
        [XmlAttributeAttribute()]
        public AxdEnum_Timezone timezone { get; set; }

        [XmlTextAttribute()]
        public System.DateTime Value { get; set; }
    }

    [GeneratedCodeAttribute("svcutil", "4.6.81.0"), System.SerializableAttribute()]
    [XmlTypeAttribute(Namespace = "http://schemas.microsoft.com/dynamics/2008/01/documents/JournalBatch")]
    public class AxdJournalBatch
    {
        [XmlElementAttribute("AC_ImportJournalBatchHeader")]
        public AxdEntity_AC_ImportJournalBatchHeader[] AC_ImportJournalBatchHeader { get; set; }
    }

    [GeneratedCodeAttribute("svcutil", "4.6.81.0"), System.SerializableAttribute()]
    [XmlTypeAttribute(Namespace = "http://schemas.microsoft.com/dynamics/2008/01/documents/JournalBatch")]
    public class AxdEntity_AC_ImportJournalBatchHeader
    {
        public string ImportBatchName { get; set; }

        [XmlElementAttribute("AC_ImportJournalBatchTrans")]
        public AxdEntity_AC_ImportJournalBatchTrans[] AC_ImportJournalBatchTrans { get; set; }
    }

    [GeneratedCodeAttribute("svcutil", "4.6.81.0"), System.SerializableAttribute()]
    [XmlTypeAttribute(Namespace = "http://schemas.microsoft.com/dynamics/2008/01/documents/JournalBatch")]
    public class AxdEntity_AC_ImportJournalBatchTrans
    {
    }

    [MessageContractAttribute(WrapperName = "JournalBatchServiceReadRequest", WrapperNamespace = "http://schemas.microsoft.com/dynamics/2008/01/services", IsWrapped = true)]
    public class JournalBatchServiceReadRequest { }

    [MessageContractAttribute(WrapperName = "JournalBatchServiceReadResponse", WrapperNamespace = "http://schemas.microsoft.com/dynamics/2008/01/services", IsWrapped = true)]
    public class JournalBatchServiceReadResponse { }

    [MessageContractAttribute(WrapperName = "JournalBatchServiceFindKeysRequest", WrapperNamespace = "http://schemas.microsoft.com/dynamics/2008/01/services", IsWrapped = true)]
    public class JournalBatchServiceFindKeysRequest { }

    [MessageContractAttribute(WrapperName = "JournalBatchServiceFindKeysResponse", WrapperNamespace = "http://schemas.microsoft.com/dynamics/2008/01/services", IsWrapped = true)]
    public class JournalBatchServiceFindKeysResponse { }

    [MessageContractAttribute(WrapperName = "JournalBatchServiceFindRequest", WrapperNamespace = "http://schemas.microsoft.com/dynamics/2008/01/services", IsWrapped = true)]
    public class JournalBatchServiceFindRequest { }

    [MessageContractAttribute(WrapperName = "JournalBatchServiceFindResponse", WrapperNamespace = "http://schemas.microsoft.com/dynamics/2008/01/services", IsWrapped = true)]
    public class JournalBatchServiceFindResponse { }

    [MessageContractAttribute(WrapperName = "JournalBatchServiceDeleteRequest", WrapperNamespace = "http://schemas.microsoft.com/dynamics/2008/01/services", IsWrapped = true)]
    public class JournalBatchServiceDeleteRequest { }

    [MessageContractAttribute(WrapperName = "JournalBatchServiceDeleteResponse", WrapperNamespace = "http://schemas.microsoft.com/dynamics/2008/01/services", IsWrapped = true)]
    public class deleteResponse { }

    [MessageContractAttribute(WrapperName = "JournalBatchServiceCreateRequest", WrapperNamespace = "http://schemas.microsoft.com/dynamics/2008/01/services", IsWrapped = true)]
    public class JournalBatchServiceCreateRequest
    {
        [MessageBodyMemberAttribute(Namespace = "http://schemas.microsoft.com/dynamics/2008/01/documents/JournalBatch", Order = 0)]
        public AxdJournalBatch JournalBatch;
    }

    [MessageContractAttribute(WrapperName = "JournalBatchServiceCreateResponse", WrapperNamespace = "http://schemas.microsoft.com/dynamics/2008/01/services", IsWrapped = true)]
    public class JournalBatchServiceCreateResponse { }

    public class JournalBatchServiceClient : ClientBase<JournalBatchService>, JournalBatchService
    {
        public JournalBatchServiceClient(System.ServiceModel.Channels.Binding binding, EndpointAddress remoteAddress) : base(binding, remoteAddress) { }

        public JournalBatchServiceReadResponse read(JournalBatchServiceReadRequest request) { return base.Channel.read(request); }
        public System.Threading.Tasks.Task<JournalBatchServiceReadResponse> readAsync(JournalBatchServiceReadRequest request) { return base.Channel.readAsync(request); }
        public JournalBatchServiceFindKeysResponse findKeys(JournalBatchServiceFindKeysRequest request) { return base.Channel.findKeys(request); }
        public System.Threading.Tasks.Task<JournalBatchServiceFindKeysResponse> findKeysAsync(JournalBatchServiceFindKeysRequest request) { return base.Channel.findKeysAsync(request); }
        public JournalBatchServiceFindResponse find(JournalBatchServiceFindRequest request) { return base.Channel.find(request); }
        public System.Threading.Tasks.Task<JournalBatchServiceFindResponse> findAsync(JournalBatchServiceFindRequest request) { return base.Channel.findAsync(request); }
        public deleteResponse delete(JournalBatchServiceDeleteRequest request) { return base.Channel.delete(request); }
        public System.Threading.Tasks.Task<deleteResponse> deleteAsync(JournalBatchServiceDeleteRequest request) { return base.Channel.deleteAsync(request); }
        public JournalBatchServiceCreateResponse create(JournalBatchServiceCreateRequest request) { return base.Channel.create(request); }
        public System.Threading.Tasks.Task<JournalBatchServiceCreateResponse> createAsync(JournalBatchServiceCreateRequest request) { return base.Channel.createAsync(request); }

        public JournalBatchServiceCreateResponse create(AxdJournalBatch JournalBatch)
        {
            return create(new JournalBatchServiceCreateRequest { JournalBatch = JournalBatch });
        }
    }
}

namespace AlriDor.Prenosy.AxaptaService.JournalBatchService.schemas.microsoft.com.dynamics._2008._01.documents.Fault
{
    [GeneratedCodeAttribute("svcutil", "4.6.81.0"), System.SerializableAttribute()]
    [XmlTypeAttribute(Namespace = "http://schemas.microsoft.com/dynamics/2008/01/documents/Fault")]
    public class AifFault
    {
        public string StackTrace { get; set; }
    }
}
