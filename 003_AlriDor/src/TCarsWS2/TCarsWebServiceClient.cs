// The parts of the TCARS (EvidentCars) SOAP service reference that Reference.cs (the contract) and
// Prenosy/TCars/TCarsData.cs (the caller) use and no file holds: the vehicle and trip types, the
// request/response message contracts of the contract's operations and the client (ClientBase<T>, binding and
// endpoint handed in by TCarsData). Written from their users in the form of TCarsWSTypes.cs.
namespace TCarsWS2 {
    using System;
    using System.ServiceModel;
    using System.Xml.Serialization;
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.8.9037.0")]
    [System.SerializableAttribute()]
    [System.Xml.Serialization.SoapTypeAttribute(Namespace="http://webservice.t-cars.cz/soap/TCarsWebService")]
    public class tOsoba {
        [SoapElementAttribute(IsNullable=true)]
        public string osobaCislo { get; set; }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.8.9037.0")]
    [System.SerializableAttribute()]
    [System.Xml.Serialization.SoapTypeAttribute(Namespace="http://webservice.t-cars.cz/soap/TCarsWebService")]
    public class tPalivo {
        [SoapElementAttribute(IsNullable=true)]
        public string nazev { get; set; }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.8.9037.0")]
    [System.SerializableAttribute()]
    [System.Xml.Serialization.SoapTypeAttribute(Namespace="http://webservice.t-cars.cz/soap/TCarsWebService")]
    public class tSpotreba {
        [SoapElementAttribute(IsNullable=true)]
        public System.Nullable<double> spotrebaKombinovana { get; set; }
        [SoapElementAttribute(IsNullable=true)]
        public System.Nullable<double> spotrebaMesto { get; set; }
        [SoapElementAttribute(IsNullable=true)]
        public System.Nullable<double> spotrebaMimoMesto { get; set; }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.8.9037.0")]
    [System.SerializableAttribute()]
    [System.Xml.Serialization.SoapTypeAttribute(Namespace="http://webservice.t-cars.cz/soap/TCarsWebService")]
    public class tVozidlo {
        public int vozidloId { get; set; }
        public string vozidloRz { get; set; }
        [SoapElementAttribute(IsNullable=true)]
        public string vozidloModel { get; set; }
        [SoapElementAttribute(IsNullable=true)]
        public System.Nullable<bool> vozidloVyrazeno { get; set; }
        [SoapElementAttribute(IsNullable=true)]
        public System.Nullable<bool> vozidloProRezervace { get; set; }
        [SoapElementAttribute(IsNullable=true)]
        public System.Nullable<bool> vozidloProSoukromeUcely { get; set; }
        [SoapElementAttribute(IsNullable=true)]
        public string vozidloCisloPalubniJednotky { get; set; }
        [SoapElementAttribute(IsNullable=true)]
        public tOsoba vozidloOdpovedny { get; set; }
        [SoapElementAttribute(IsNullable=true)]
        public System.Nullable<System.DateTime> vozidloOdpovednyOd { get; set; }
        [SoapElementAttribute(IsNullable=true)]
        public tPalivo vozidloPalivo1 { get; set; }
        [SoapElementAttribute(IsNullable=true)]
        public tSpotreba vozidloSpotreba1 { get; set; }
        [SoapElementAttribute(IsNullable=true)]
        public tPalivo vozidloPalivo2 { get; set; }
        [SoapElementAttribute(IsNullable=true)]
        public tSpotreba vozidloSpotreba2 { get; set; }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.8.9037.0")]
    [System.SerializableAttribute()]
    [System.Xml.Serialization.SoapTypeAttribute(Namespace="http://webservice.t-cars.cz/soap/TCarsWebService")]
    public class tJizda {
        public System.DateTime jizdaOd { get; set; }
        public System.DateTime jizdaDo { get; set; }
        [SoapElementAttribute(IsNullable=true)]
        public string jizdaOdkud { get; set; }
        [SoapElementAttribute(IsNullable=true)]
        public string jizdaKam { get; set; }
        [SoapElementAttribute(IsNullable=true)]
        public string jizdaStat { get; set; }
        public double jizdaDelkaKm { get; set; }
        [SoapElementAttribute(IsNullable=true)]
        public System.Nullable<bool> jizdaSoukroma { get; set; }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.8.9037.0")]
    [System.SerializableAttribute()]
    [System.Xml.Serialization.SoapTypeAttribute(Namespace="http://webservice.t-cars.cz/soap/TCarsWebService")]
    public class tKnihaJizd {
        public tJizda[] jizdy { get; set; }
    }
    
    [MessageContractAttribute(WrapperName="vozidlaSeznam", WrapperNamespace="http://webservice.t-cars.cz/soap/TCarsWebService", IsWrapped=true)]
    public class vozidlaSeznamRequest {
        [MessageBodyMemberAttribute(Namespace="", Order=0)]
        public tLoginData loginData;
        [MessageBodyMemberAttribute(Namespace="", Order=1)]
        public bool vcetneVyrazenych;
        [MessageBodyMemberAttribute(Namespace="", Order=2)]
        [SoapElementAttribute(IsNullable=true)]
        public System.Nullable<System.DateTime> zmenyOd;
    }
    
    [MessageContractAttribute(WrapperName="vozidlaSeznamResponse", WrapperNamespace="http://webservice.t-cars.cz/soap/TCarsWebService", IsWrapped=true)]
    public class vozidlaSeznamResponse {
        [MessageBodyMemberAttribute(Namespace="", Order=0)]
        public tVozidlo[] @return;
    }
    
    [MessageContractAttribute(WrapperName="knihaJizdVozidlo", WrapperNamespace="http://webservice.t-cars.cz/soap/TCarsWebService", IsWrapped=true)]
    public class knihaJizdVozidloRequest {
        [MessageBodyMemberAttribute(Namespace="", Order=0)]
        public tLoginData loginData;
        [MessageBodyMemberAttribute(Namespace="", Order=1)]
        public int vozidloId;
        [MessageBodyMemberAttribute(Namespace="", Order=2)]
        public System.DateTime datumOd;
        [MessageBodyMemberAttribute(Namespace="", Order=3)]
        public System.DateTime datumDo;
    }
    
    [MessageContractAttribute(WrapperName="knihaJizdVozidloResponse", WrapperNamespace="http://webservice.t-cars.cz/soap/TCarsWebService", IsWrapped=true)]
    public class knihaJizdVozidloResponse {
        [MessageBodyMemberAttribute(Namespace="", Order=0)]
        public tKnihaJizd @return;
    }
    
    [MessageContractAttribute(WrapperName="osobySeznam", WrapperNamespace="http://webservice.t-cars.cz/soap/TCarsWebService", IsWrapped=true)]
    public class osobySeznamRequest {
        [MessageBodyMemberAttribute(Namespace="", Order=0)]
        public tLoginData loginData;
    }
    
    [MessageContractAttribute(WrapperName="osobySeznamResponse", WrapperNamespace="http://webservice.t-cars.cz/soap/TCarsWebService", IsWrapped=true)]
    public class osobySeznamResponse {
        [MessageBodyMemberAttribute(Namespace="", Order=0)]
        public tOsoba[] @return;
    }
    
    [MessageContractAttribute(WrapperName="skupinySeznam", WrapperNamespace="http://webservice.t-cars.cz/soap/TCarsWebService", IsWrapped=true)]
    public class skupinySeznamRequest {
        [MessageBodyMemberAttribute(Namespace="", Order=0)]
        public tLoginData loginData;
    }
    
    [MessageContractAttribute(WrapperName="skupinySeznamResponse", WrapperNamespace="http://webservice.t-cars.cz/soap/TCarsWebService", IsWrapped=true)]
    public class skupinySeznamResponse {
    }
    
    [MessageContractAttribute(WrapperName="vozidlaOblasti", WrapperNamespace="http://webservice.t-cars.cz/soap/TCarsWebService", IsWrapped=true)]
    public class vozidlaOblastiRequest {
        [MessageBodyMemberAttribute(Namespace="", Order=0)]
        public tLoginData loginData;
    }
    
    [MessageContractAttribute(WrapperName="vozidlaOblastiResponse", WrapperNamespace="http://webservice.t-cars.cz/soap/TCarsWebService", IsWrapped=true)]
    public class vozidlaOblastiResponse {
        [MessageBodyMemberAttribute(Namespace="", Order=0)]
        public tVozidlaOblasti[] @return;
    }
    
    [MessageContractAttribute(WrapperName="vozidlaIdentifikace", WrapperNamespace="http://webservice.t-cars.cz/soap/TCarsWebService", IsWrapped=true)]
    public class vozidlaIdentifikaceRequest {
        [MessageBodyMemberAttribute(Namespace="", Order=0)]
        public tLoginData loginData;
    }
    
    [MessageContractAttribute(WrapperName="vozidlaIdentifikaceResponse", WrapperNamespace="http://webservice.t-cars.cz/soap/TCarsWebService", IsWrapped=true)]
    public class vozidlaIdentifikaceResponse {
        [MessageBodyMemberAttribute(Namespace="", Order=0)]
        public tIdentifikace[] @return;
    }
    
    [MessageContractAttribute(WrapperName="reportPodkladProSilnicniDan", WrapperNamespace="http://webservice.t-cars.cz/soap/TCarsWebService", IsWrapped=true)]
    public class reportPodkladProSilnicniDanRequest {
        [MessageBodyMemberAttribute(Namespace="", Order=0)]
        public tLoginData loginData;
    }
    
    [MessageContractAttribute(WrapperName="reportPodkladProSilnicniDanResponse", WrapperNamespace="http://webservice.t-cars.cz/soap/TCarsWebService", IsWrapped=true)]
    public class reportPodkladProSilnicniDanResponse {
        [MessageBodyMemberAttribute(Namespace="", Order=0)]
        public tPodkladProSilnicniDan[] @return;
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    public class TCarsWebServicePortTypeClient : ClientBase<TCarsWebServicePortType>, TCarsWebServicePortType {
        
        public TCarsWebServicePortTypeClient(System.ServiceModel.Channels.Binding binding, EndpointAddress remoteAddress) : base(binding, remoteAddress) { }
        
        public vozidlaSeznamResponse vozidlaSeznam(vozidlaSeznamRequest request) { return base.Channel.vozidlaSeznam(request); }
        public System.Threading.Tasks.Task<vozidlaSeznamResponse> vozidlaSeznamAsync(vozidlaSeznamRequest request) { return base.Channel.vozidlaSeznamAsync(request); }
        public osobySeznamResponse osobySeznam(osobySeznamRequest request) { return base.Channel.osobySeznam(request); }
        public System.Threading.Tasks.Task<osobySeznamResponse> osobySeznamAsync(osobySeznamRequest request) { return base.Channel.osobySeznamAsync(request); }
        public skupinySeznamResponse skupinySeznam(skupinySeznamRequest request) { return base.Channel.skupinySeznam(request); }
        public System.Threading.Tasks.Task<skupinySeznamResponse> skupinySeznamAsync(skupinySeznamRequest request) { return base.Channel.skupinySeznamAsync(request); }
        public knihaJizdVozidloResponse knihaJizdVozidlo(knihaJizdVozidloRequest request) { return base.Channel.knihaJizdVozidlo(request); }
        public System.Threading.Tasks.Task<knihaJizdVozidloResponse> knihaJizdVozidloAsync(knihaJizdVozidloRequest request) { return base.Channel.knihaJizdVozidloAsync(request); }
        public vozidlaOblastiResponse vozidlaOblasti(vozidlaOblastiRequest request) { return base.Channel.vozidlaOblasti(request); }
        public System.Threading.Tasks.Task<vozidlaOblastiResponse> vozidlaOblastiAsync(vozidlaOblastiRequest request) { return base.Channel.vozidlaOblastiAsync(request); }
        public vozidlaIdentifikaceResponse vozidlaIdentifikace(vozidlaIdentifikaceRequest request) { return base.Channel.vozidlaIdentifikace(request); }
        public System.Threading.Tasks.Task<vozidlaIdentifikaceResponse> vozidlaIdentifikaceAsync(vozidlaIdentifikaceRequest request) { return base.Channel.vozidlaIdentifikaceAsync(request); }
        public reportPodkladProSilnicniDanResponse reportPodkladProSilnicniDan(reportPodkladProSilnicniDanRequest request) { return base.Channel.reportPodkladProSilnicniDan(request); }
        public System.Threading.Tasks.Task<reportPodkladProSilnicniDanResponse> reportPodkladProSilnicniDanAsync(reportPodkladProSilnicniDanRequest request) { return base.Channel.reportPodkladProSilnicniDanAsync(request); }
        
        public tVozidlo[] vozidlaSeznam(tLoginData loginData, bool vcetneVyrazenych, System.Nullable<System.DateTime> zmenyOd) {
            return vozidlaSeznam(new vozidlaSeznamRequest { loginData = loginData, vcetneVyrazenych = vcetneVyrazenych, zmenyOd = zmenyOd }).@return;
        }
        
        public tKnihaJizd knihaJizdVozidlo(tLoginData loginData, int vozidloId, System.DateTime datumOd, System.DateTime datumDo) {
            return knihaJizdVozidlo(new knihaJizdVozidloRequest { loginData = loginData, vozidloId = vozidloId, datumOd = datumOd, datumDo = datumDo }).@return;
        }
    }
}
