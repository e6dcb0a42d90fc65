// Types and client of the OKbase SOAP services (namespace http://www.okbase.cz/XMLschema), in the form svcutil gives them.

namespace OKbaseService
{
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.okbase.cz/XMLschema")]
    public partial class RecordType
    {
    }
}

namespace OKbaseService.ServiceReferenceZamestnanec
{
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.okbase.cz/XMLschema")]
    public partial class OsobaType : RecordType
    {
        [System.Xml.Serialization.XmlElementAttribute()] public string osobniCislo { get; set; }
        [System.Xml.Serialization.XmlElementAttribute()] public string titulPred { get; set; }
        [System.Xml.Serialization.XmlElementAttribute()] public string jmeno { get; set; }
        [System.Xml.Serialization.XmlElementAttribute()] public string prijmeni { get; set; }
        [System.Xml.Serialization.XmlElementAttribute()] public string titulZa { get; set; }
    }

    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.okbase.cz/XMLschema")]
    public partial class ZamestnanecType : OsobaType
    {
        [System.Xml.Serialization.XmlElementAttribute("ppv")] public PpvType[] ppv { get; set; }
    }

    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.okbase.cz/XMLschema")]
    public partial class PpvType
    {
        [System.Xml.Serialization.XmlElementAttribute()] public string cisloPpv { get; set; }
        [System.Xml.Serialization.XmlElementAttribute()] public string druhPpv { get; set; }
        [System.Xml.Serialization.XmlElementAttribute()] public string datumVznikuPpv { get; set; }
        [System.Xml.Serialization.XmlElementAttribute()] public string datumUkonceniPpv { get; set; }
        [System.Xml.Serialization.XmlElementAttribute("uvazek")] public UvazekType[] uvazek { get; set; }
        [System.Xml.Serialization.XmlElementAttribute()] public ZarazeniNaMistoType zarazeniNaMisto { get; set; }
        [System.Xml.Serialization.XmlElementAttribute("evidencniStav")] public EvidencniStavType[] evidencniStav { get; set; }
        [System.Xml.Serialization.XmlElementAttribute("narokNaDovolenou")] public NarokNaDovolenouType[] narokNaDovolenou { get; set; }
    }

    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.okbase.cz/XMLschema")]
    public partial class UvazekType
    {
        [System.Xml.Serialization.XmlElementAttribute()] public string skutecnaPracovniDoba { get; set; }
        [System.Xml.Serialization.XmlElementAttribute()] public string zacatekPlatnostiUvazku { get; set; }
        [System.Xml.Serialization.XmlElementAttribute()] public string konecPlatnostiUvazku { get; set; }
    }

    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.okbase.cz/XMLschema")]
    public partial class ZarazeniNaMistoType
    {
        [System.Xml.Serialization.XmlElementAttribute()] public string pracovniMistoKod { get; set; }
        [System.Xml.Serialization.XmlElementAttribute()] public string zacatekPlatnostiZarazeni { get; set; }
        [System.Xml.Serialization.XmlElementAttribute()] public string konecPlatnostiZarazeni { get; set; }
    }

    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.okbase.cz/XMLschema")]
    public partial class EvidencniStavType
    {
        [System.Xml.Serialization.XmlElementAttribute()] public string evidencniStav { get; set; }
        [System.Xml.Serialization.XmlElementAttribute()] public string zacatekEvidencnihoStavu { get; set; }
        [System.Xml.Serialization.XmlElementAttribute()] public string konecEvidencnihoStavu { get; set; }
    }

    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.okbase.cz/XMLschema")]
    public partial class NarokNaDovolenouType
    {
        [System.Xml.Serialization.XmlElementAttribute()] public long rok { get; set; }
        [System.Xml.Serialization.XmlElementAttribute()] public double vymera { get; set; }
        [System.Xml.Serialization.XmlElementAttribute()] public double lonskaDovolena { get; set; }
        [System.Xml.Serialization.XmlElementAttribute()] public string narok { get; set; }
    }

    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.okbase.cz/XMLschema")]
    public partial class ImportResultType
    {
        [System.Xml.Serialization.XmlElementAttribute("error")] public ErrorType[] error { get; set; }
    }

    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.okbase.cz/XMLschema")]
    public partial class ErrorType
    {
        [System.Xml.Serialization.XmlElementAttribute()] public string name { get; set; }
        [System.Xml.Serialization.XmlElementAttribute()] public string message { get; set; }
    }

    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true, Namespace="http://www.okbase.cz/XMLschema")]
    [System.Xml.Serialization.XmlRootAttribute(Namespace="http://www.okbase.cz/XMLschema", IsNullable=false)]
    public partial class zamestnanciImportRequest
    {
        [System.Xml.Serialization.XmlElementAttribute("zamestnanec")] public ZamestnanecType[] zamestnanci { get; set; }
    }

    [System.ServiceModel.MessageContractAttribute(IsWrapped=false)]
    public partial class zamestnanciImportRequest1
    {
        [System.ServiceModel.MessageBodyMemberAttribute(Name="zamestnanciImportRequest", Namespace="http://www.okbase.cz/XMLschema", Order=0)] public zamestnanciImportRequest zamestnanciImportRequest;
        public zamestnanciImportRequest1() { }
        public zamestnanciImportRequest1(zamestnanciImportRequest zamestnanciImportRequest) { this.zamestnanciImportRequest = zamestnanciImportRequest; }
    }

    [System.ServiceModel.MessageContractAttribute(IsWrapped=false)]
    public partial class zamestnanciImportResponse
    {
        [System.ServiceModel.MessageBodyMemberAttribute(Name="zamestnanciImportResponse", Namespace="http://www.okbase.cz/XMLschema", Order=0)] public ImportResultType zamestnanciImportResponse1;
    }

    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    public partial class ZamestnanecServiceClient : System.ServiceModel.ClientBase<ZamestnanecService>, ZamestnanecService
    {
        public ZamestnanecServiceClient(string endpointConfigurationName) : base(endpointConfigurationName) { }

        zamestnanciImportResponse ZamestnanecService.zamestnanciImport(zamestnanciImportRequest1 request) { return base.Channel.zamestnanciImport(request); }

        public ImportResultType zamestnanciImport(zamestnanciImportRequest zamestnanciImportRequest)
        {
            zamestnanciImportRequest1 inValue = new zamestnanciImportRequest1(zamestnanciImportRequest);
            return ((ZamestnanecService)(this)).zamestnanciImport(inValue).zamestnanciImportResponse1;
        }
    }
}

namespace OKbaseService.ServiceReferenceOrganizacniStruktura
{
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.okbase.cz/XMLschema")]
    public partial class OrganizacniJednotkaType : RecordType
    {
        [System.Xml.Serialization.XmlElementAttribute()] public string kodJednotky { get; set; }
        [System.Xml.Serialization.XmlElementAttribute()] public string nazevJednotky { get; set; }
        [System.Xml.Serialization.XmlElementAttribute()] public string kodNadrizeneJednotky { get; set; }
        [System.Xml.Serialization.XmlElementAttribute()] public bool korenovaJednotka { get; set; }
        [System.Xml.Serialization.XmlElementAttribute("pracovniMisto")] public PracovniMistoType[] pracovniMisto { get; set; }
        [System.Xml.Serialization.XmlIgnoreAttribute()] public bool korenovaJednotkaSpecified { get; set; }
    }

    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.okbase.cz/XMLschema")]
    public partial class PracovniMistoType : RecordType
    {
        [System.Xml.Serialization.XmlElementAttribute()] public string kodMista { get; set; }
        [System.Xml.Serialization.XmlElementAttribute()] public string nazevMista { get; set; }
        [System.Xml.Serialization.XmlElementAttribute()] public string jednotkaKod { get; set; }
        [System.Xml.Serialization.XmlElementAttribute()] public string kodVedeneJednotky { get; set; }
        [System.Xml.Serialization.XmlElementAttribute()] public string datumVznikuMista { get; set; }
        [System.Xml.Serialization.XmlElementAttribute()] public string datumZanikuMista { get; set; }
    }

    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.okbase.cz/XMLschema")]
    public partial class NastaveniType
    {
    }

    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.okbase.cz/XMLschema")]
    public partial class ImportResultType
    {
        [System.Xml.Serialization.XmlElementAttribute("error")] public ErrorType[] error { get; set; }
    }

    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.okbase.cz/XMLschema")]
    public partial class ErrorType
    {
        [System.Xml.Serialization.XmlElementAttribute()] public string name { get; set; }
        [System.Xml.Serialization.XmlElementAttribute()] public string message { get; set; }
    }

    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true, Namespace="http://www.okbase.cz/XMLschema")]
    [System.Xml.Serialization.XmlRootAttribute(Namespace="http://www.okbase.cz/XMLschema", IsNullable=false)]
    public partial class organizacniStrukturaImportRequest
    {
        [System.Xml.Serialization.XmlElementAttribute("organizacniJednotka")] public OrganizacniJednotkaType[] organizacniJednotka { get; set; }
        [System.Xml.Serialization.XmlElementAttribute("pracovniMisto")] public PracovniMistoType[] pracovniMisto { get; set; }
    }

    [System.ServiceModel.MessageContractAttribute(IsWrapped=false)]
    public partial class organizacniStrukturaImportRequest1
    {
        [System.ServiceModel.MessageBodyMemberAttribute(Name="organizacniStrukturaImportRequest", Namespace="http://www.okbase.cz/XMLschema", Order=0)] public organizacniStrukturaImportRequest organizacniStrukturaImportRequest;
        public organizacniStrukturaImportRequest1() { }
        public organizacniStrukturaImportRequest1(organizacniStrukturaImportRequest organizacniStrukturaImportRequest) { this.organizacniStrukturaImportRequest = organizacniStrukturaImportRequest; }
    }

    [System.ServiceModel.MessageContractAttribute(IsWrapped=false)]
    public partial class organizacniStrukturaImportResponse
    {
        [System.ServiceModel.MessageBodyMemberAttribute(Name="organizacniStrukturaImportResponse", Namespace="http://www.okbase.cz/XMLschema", Order=0)] public ImportResultType organizacniStrukturaImportResponse1;
    }

    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    public partial class OrganizacniStrukturaServiceClient : System.ServiceModel.ClientBase<OrganizacniStrukturaService>, OrganizacniStrukturaService
    {
        public OrganizacniStrukturaServiceClient(string endpointConfigurationName) : base(endpointConfigurationName) { }

        organizacniStrukturaImportResponse OrganizacniStrukturaService.organizacniStrukturaImport(organizacniStrukturaImportRequest1 request) { return base.Channel.organizacniStrukturaImport(request); }

        public ImportResultType organizacniStrukturaImport(organizacniStrukturaImportRequest organizacniStrukturaImportRequest)
        {
            organizacniStrukturaImportRequest1 inValue = new organizacniStrukturaImportRequest1(organizacniStrukturaImportRequest);
            return ((OrganizacniStrukturaService)(this)).organizacniStrukturaImport(inValue).organizacniStrukturaImportResponse1;
        }
    }
}

namespace OKbaseService.ServiceReferencePPV
{
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.okbase.cz/XMLschema")]
    public partial class PpvDeleteType : RecordType
    {
        [System.Xml.Serialization.XmlElementAttribute()] public string osobniCislo { get; set; }
        [System.Xml.Serialization.XmlElementAttribute()] public string cisloPpv { get; set; }
    }

    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.okbase.cz/XMLschema")]
    public partial class ImportResultType
    {
        [System.Xml.Serialization.XmlElementAttribute("error")] public ErrorType[] error { get; set; }
    }

    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.okbase.cz/XMLschema")]
    public partial class ErrorType
    {
        [System.Xml.Serialization.XmlElementAttribute()] public string name { get; set; }
        [System.Xml.Serialization.XmlElementAttribute()] public string message { get; set; }
    }

    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true, Namespace="http://www.okbase.cz/XMLschema")]
    [System.Xml.Serialization.XmlRootAttribute(Namespace="http://www.okbase.cz/XMLschema", IsNullable=false)]
    public partial class ppvImportRequest
    {
        [System.Xml.Serialization.XmlElementAttribute("ppv")] public OKbaseService.ServiceReferenceZamestnanec.PpvType[] ppv { get; set; }
    }

    [System.ServiceModel.MessageContractAttribute(IsWrapped=false)]
    public partial class ppvImportRequest1
    {
        [System.ServiceModel.MessageBodyMemberAttribute(Name="ppvImportRequest", Namespace="http://www.okbase.cz/XMLschema", Order=0)] public ppvImportRequest ppvImportRequest;
        public ppvImportRequest1() { }
        public ppvImportRequest1(ppvImportRequest ppvImportRequest) { this.ppvImportRequest = ppvImportRequest; }
    }

    [System.ServiceModel.MessageContractAttribute(IsWrapped=false)]
    public partial class ppvImportResponse
    {
        [System.ServiceModel.MessageBodyMemberAttribute(Name="ppvImportResponse", Namespace="http://www.okbase.cz/XMLschema", Order=0)] public ImportResultType ppvImportResponse1;
    }

    [System.ServiceModel.MessageContractAttribute(IsWrapped=false)]
    public partial class ppvDeleteRequest
    {
        [System.ServiceModel.MessageBodyMemberAttribute(Name="ppvDeleteRequest", Namespace="http://www.okbase.cz/XMLschema", Order=0)]
        [System.Xml.Serialization.XmlArrayItemAttribute("ppv", IsNullable=false)] public PpvDeleteType[] ppvDeleteRequest1;
        public ppvDeleteRequest() { }
        public ppvDeleteRequest(PpvDeleteType[] ppvDeleteRequest1) { this.ppvDeleteRequest1 = ppvDeleteRequest1; }
    }

    [System.ServiceModel.MessageContractAttribute(IsWrapped=false)]
    public partial class ppvDeleteResponse
    {
        [System.ServiceModel.MessageBodyMemberAttribute(Name="ppvDeleteResponse", Namespace="http://www.okbase.cz/XMLschema", Order=0)] public ImportResultType ppvDeleteResponse1;
    }

    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    public partial class PpvServiceClient : System.ServiceModel.ClientBase<PpvService>, PpvService
    {
        public PpvServiceClient(string endpointConfigurationName) : base(endpointConfigurationName) { }

        ppvDeleteResponse PpvService.ppvDelete(ppvDeleteRequest request) { return base.Channel.ppvDelete(request); }

        public ImportResultType ppvDelete(PpvDeleteType[] ppvDeleteRequest1)
        {
            return ((PpvService)(this)).ppvDelete(new ppvDeleteRequest(ppvDeleteRequest1)).ppvDeleteResponse1;
        }

        ppvImportResponse PpvService.ppvImport(ppvImportRequest1 request) { return base.Channel.ppvImport(request); }
    }
}
