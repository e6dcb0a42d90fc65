// Data and message types of the ISIR CUZK web service (http://isirws.cca.cz/) that Reference.cs and
// IsirWsCuzkPortTypeClient.cs use and no file holds; written from their users (InsrData) in the form svcutil gives.
namespace AlriDor.Prenosy.Insolvence.ISIR_CUZK_WS.IsirCuzkWS
{
    [System.Xml.Serialization.XmlTypeAttribute(Namespace = "http://isirws.cca.cz/types/")]
    public partial class isirWsCuzkData
    {
        /// <summary>
        /// One record per hit returned by the service; rc and psc are normalized by InsrWS after
        /// they arrive.
        /// </summary>
        public string ic { get; set; }
        public string rc { get; set; }
        /// <summary>
        /// A non-nullable DateTime, so a record with no birth date element deserializes to default
        /// DateTime.
        /// </summary>
        public System.DateTime datumNarozeni { get; set; }
        public string nazevOsoby { get; set; }
        public string jmeno { get; set; }
        public string mesto { get; set; }
        public string ulice { get; set; }
        public string cisloPopisne { get; set; }
        public string psc { get; set; }
        /// <summary>
        /// bcVec and rocnik are plain ints and read as 0 when the element is absent.
        /// </summary>
        public int bcVec { get; set; }
        public int rocnik { get; set; }
        public string druhStavKonkursu { get; set; }
    }

    [System.Xml.Serialization.XmlTypeAttribute(Namespace = "http://isirws.cca.cz/types/")]
    public partial class isirWsCuzkStatus
    {
        /// <summary>
        /// pocetVysledku is checked by InsrWS together with kodChyby WS2 to recognize an empty
        /// result.
        /// </summary>
        public int pocetVysledku { get; set; }
        public int relevanceVysledku { get; set; }
        public kodChybyType kodChyby { get; set; }
        /// <summary>
        /// Following the XmlSerializer Specified convention, this flag is true only when a kodChyby
        /// element was present; InsrWS throws only when it is set.
        /// </summary>
        [System.Xml.Serialization.XmlIgnoreAttribute()] public bool kodChybySpecified { get; set; }
        public string textChyby { get; set; }
        public string popisChyby { get; set; }
        public System.DateTime casSynchronizace { get; set; }
        /// <summary>
        /// Same convention for casSynchronizace: InsrWS copies the synchronization time only when
        /// this flag is true.
        /// </summary>
        [System.Xml.Serialization.XmlIgnoreAttribute()] public bool casSynchronizaceSpecified { get; set; }
    }

    [System.ServiceModel.MessageContractAttribute(WrapperName = "getIsirWsCuzkDataRequest", WrapperNamespace = "http://isirws.cca.cz/types/", IsWrapped = true)]
    public partial class getIsirWsCuzkDataRequest
    {
        /// <summary>
        /// Order fixes the sequence of elements inside the request wrapper; InsrWS passes its
        /// arguments to getIsirWsCuzkData in this same order.
        /// </summary>
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace = "http://isirws.cca.cz/types/", Order = 0)] public string ic;
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace = "http://isirws.cca.cz/types/", Order = 1)] public string rc;
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace = "http://isirws.cca.cz/types/", Order = 2)] public string druhVec;
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace = "http://isirws.cca.cz/types/", Order = 3)] public int bcVec;
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace = "http://isirws.cca.cz/types/", Order = 4)] public int rocnik;
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace = "http://isirws.cca.cz/types/", Order = 5)] public string nazevOsoby;
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace = "http://isirws.cca.cz/types/", Order = 6)] public string jmeno;
        /// <summary>
        /// Non-nullable, so "no birth date" travels as a default DateTime value, which InsrWS sends
        /// when it has none.
        /// </summary>
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace = "http://isirws.cca.cz/types/", Order = 7)] public System.DateTime datumNarozeni;
        /// <summary>
        /// InsrWS always sends 200 here.
        /// </summary>
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace = "http://isirws.cca.cz/types/", Order = 8)] public int maxPocetVysledku;
        /// <summary>
        /// InsrWS sends T when only current proceedings are wanted and F otherwise.
        /// </summary>
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace = "http://isirws.cca.cz/types/", Order = 9)] public filtrRazeniType filtrAktualniRizeni;
    }

    [System.ServiceModel.MessageContractAttribute(WrapperName = "getIsirWsCuzkDataResponse", WrapperNamespace = "http://isirws.cca.cz/types/", IsWrapped = true)]
    public partial class getIsirWsCuzkDataResponse
    {
        /// <summary>
        /// XmlElement("data") makes each hit a repeated data element directly in the response
        /// wrapper rather than inside an array element.
        /// </summary>
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace = "http://isirws.cca.cz/types/", Order = 0)]
        [System.Xml.Serialization.XmlElementAttribute("data")] public isirWsCuzkData[] data;
        /// <summary>
        /// stav is the status object InsrWS inspects for error codes, result count and
        /// synchronization time.
        /// </summary>
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace = "http://isirws.cca.cz/types/", Order = 1)] public isirWsCuzkStatus stav;
    }
}
