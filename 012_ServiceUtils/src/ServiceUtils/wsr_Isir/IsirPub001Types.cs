// Types of the ISIR public event feed (urn:IsirPub001), in the form svcutil gives them to IsirPub001PortTypeClient.
namespace ServiceUtils.wsr_Isir
{
    [System.Xml.Serialization.XmlTypeAttribute(Namespace = "urn:IsirPub001/types")]
    public partial class IsirPub001Data
    {
        /// <summary>
        /// Nullable and marked IsNullable, so an element sent with xsi:nil gives null instead of
        /// failing to parse as a DateTime.
        /// </summary>
        [System.Xml.Serialization.XmlElementAttribute(IsNullable = true)] public System.Nullable<System.DateTime> cas { get; set; }
        public int id { get; set; }
        /// <summary>
        /// Arrives as plain text; turning it into a UdalostComplexType takes a second XmlSerializer
        /// pass over this string.
        /// </summary>
        public string poznamka { get; set; }
        public int poradiVOddilu { get; set; }
        public string spisZnacka { get; set; }
        public string typ { get; set; }
        public string typText { get; set; }
    }

    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType = true, Namespace = "urn:IsirPub001/types")]
    [System.Xml.Serialization.XmlRootAttribute(Namespace = "urn:IsirPub001/types", IsNullable = false)]
    public partial class getIsirPub001
    {
        /// <summary>
        /// The only request value, written as a child element of the getIsirPub001 root; the
        /// request carries nothing else.
        /// </summary>
        public long long_1 { get; set; }
    }

    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType = true, Namespace = "urn:IsirPub001/types")]
    [System.Xml.Serialization.XmlRootAttribute(Namespace = "urn:IsirPub001/types", IsNullable = false)]
    public partial class getIsirPub0012
    {
        /// <summary>
        /// Same shape as getIsirPub001. XmlRoot names no element, so the class name becomes the
        /// root element, and that name is the only difference between the two requests.
        /// </summary>
        public long long_1 { get; set; }
    }

    [System.ServiceModel.MessageContractAttribute(IsWrapped = false)]
    public partial class getIsirPub001Request
    {
        /// <summary>
        /// IsWrapped false puts the getIsirPub001 element straight into the SOAP body, with no
        /// extra wrapper around it.
        /// </summary>
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace = "urn:IsirPub001/types", Order = 0)] public getIsirPub001 getIsirPub001;
    }

    [System.ServiceModel.MessageContractAttribute(WrapperName = "getIsirPub001Response", WrapperNamespace = "urn:IsirPub001/types", IsWrapped = true)]
    public partial class getIsirPub001Response
    {
        /// <summary>
        /// XmlElement makes each array item a repeated result element inside the
        /// getIsirPub001Response wrapper, with no enclosing array element.
        /// </summary>
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace = "urn:IsirPub001/types", Order = 0)]
        [System.Xml.Serialization.XmlElementAttribute("result")] public IsirPub001Data[] getIsirPub001Response1;
    }

    [System.ServiceModel.MessageContractAttribute(IsWrapped = false)]
    public partial class getIsirPub0012Request
    {
        /// <summary>
        /// Same unwrapped layout as getIsirPub001Request, for the second operation.
        /// </summary>
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace = "urn:IsirPub001/types", Order = 0)] public getIsirPub0012 getIsirPub0012;
    }

    [System.ServiceModel.MessageContractAttribute(WrapperName = "getIsirPub0012Response", WrapperNamespace = "urn:IsirPub001/types", IsWrapped = true)]
    public partial class getIsirPub0012Response
    {
        /// <summary>
        /// Read like getIsirPub001Response1: repeated result elements inside this response's own
        /// wrapper element.
        /// </summary>
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace = "urn:IsirPub001/types", Order = 0)]
        [System.Xml.Serialization.XmlElementAttribute("result")] public IsirPub001Data[] getIsirPub0012Response1;
    }

    /// <summary>The event that IsirPub001Data.poznamka carries as XML.</summary>
    [System.Xml.Serialization.XmlRootAttribute("udalost")]
    public partial class UdalostComplexType
    {
        public string cis_udalost { get; set; }
        public string idOsobyPuvodce { get; set; }
        /// <summary>
        /// Left null when the udalost XML has no osoba element, and vec likewise, so check for null
        /// before reading their fields.
        /// </summary>
        public OsobaComplexType osoba { get; set; }
        public VecComplexType vec { get; set; }
    }

    public partial class OsobaComplexType
    {
        public string druhOsoby { get; set; }
        public string druhRoleVRizeni { get; set; }
        public string idOsoby { get; set; }
        public string rc { get; set; }
    }

    public partial class VecComplexType
    {
        /// <summary>
        /// Kept as the raw string from the XML; no enum limits its values.
        /// </summary>
        public string druhStavRizeni { get; set; }
    }
}
