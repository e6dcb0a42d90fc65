/*
 * Maps the eDNP answer for XmlSerializer. The root holds the employer and, in Item, one of two
 * answer forms: a single data block for a period, or one entry per decision number with its own
 * status. A data block lists documents by kind in flat arrays. Every document kind derives from
 * PodaniNahledType, while the two case kinds stand apart. Where the schema allows one of several
 * elements, an Item property takes it, and an ItemElementName enum records which element came
 * where types alone cannot tell. Warning 1591 is off for the undocumented public members and
 * restored at the end.
 */
#pragma warning disable 1591
// Schema types of the social security office's eDNP answer (VratDzNp: the sick-leave documents of a
// period or of decision numbers), written from their reader Cssz.UlozDznp, in the XML namespaces
// that the generated choice enums beside them (ItemChoiceType, ItemChoiceType1/2, AplikacniStatusKodType) carry.
using System;
using System.Xml.Serialization;

[Serializable]
[XmlType(Namespace = "http://schemas.cssz.cz/nem/DZNP/2025")]
[XmlRoot("DznpOdpoved", Namespace = "http://schemas.cssz.cz/nem/DZNP/2025", IsNullable = false)]
public partial class DznpOdpovedType {
    public ZamestnavatelType Zamestnavatel { get; set; }
    /// <summary>
    /// The serializer sets Item from the element name, so it holds an instance of one of the two
    /// classes below and the reader has to test its type. If neither element is present, it stays
    /// null.
    /// </summary>
    [XmlElement("VratDzNpZaObdobiOdpoved", typeof(DznpOdpovedTypeVratDzNpZaObdobiOdpoved))]
    [XmlElement("VratDzNpDleCislaRozhodnutiOdpoved", typeof(DznpOdpovedTypeVratDzNpDleCislaRozhodnutiOdpoved))]
    public object Item { get; set; }
}

[Serializable]
[XmlType(Namespace = "http://schemas.cssz.cz/nem/DZNP/2025")]
public partial class ZamestnavatelType {
    public string VS { get; set; }
}

[Serializable]
[XmlType(AnonymousType = true, Namespace = "http://schemas.cssz.cz/nem/DZNP/2025")]
public partial class DznpOdpovedTypeVratDzNpZaObdobiOdpoved {
    public IkreVratDzNpVystupDataType OdpovedData { get; set; }
}

[Serializable]
[XmlType(AnonymousType = true, Namespace = "http://schemas.cssz.cz/nem/DZNP/2025")]
public partial class DznpOdpovedTypeVratDzNpDleCislaRozhodnutiOdpoved {
    /// <summary>
    /// There is no wrapper element: each DzNpDleCislaRozhodnuti element directly under the answer
    /// becomes one array entry.
    /// </summary>
    [XmlElement("DzNpDleCislaRozhodnuti")]
    public DznpOdpovedTypeVratDzNpDleCislaRozhodnutiOdpovedDzNpDleCislaRozhodnuti[] DzNpDleCislaRozhodnuti { get; set; }
}

[Serializable]
[XmlType(AnonymousType = true, Namespace = "http://schemas.cssz.cz/nem/DZNP/2025")]
public partial class DznpOdpovedTypeVratDzNpDleCislaRozhodnutiOdpovedDzNpDleCislaRozhodnuti {
    /// <summary>
    /// Status sits in the IkrMessageTypes namespace, unlike its parent, and each entry has its own.
    /// </summary>
    public StatusType Status { get; set; }
    public IkreVratDzNpVystupDataType OdpovedData { get; set; }
}

[Serializable]
[XmlType(Namespace = "urn:cz:isvs:cssz:schemas:IkrMessageTypes:v1")]
public partial class StatusType {
    /// <summary>
    /// An enum, so a code with no matching member makes deserialization throw.
    /// </summary>
    public AplikacniStatusKodType Kod { get; set; }
    public string Popis { get; set; }
}

[Serializable]
[XmlType(Namespace = "urn:cz:isvs:cssz:schemas:IkreVratDzNp:v1")]
public partial class IkreVratDzNpVystupDataType {
    /// <summary>
    /// Each kind is a repeated element read straight into its array, so one answer can mix several
    /// kinds and a reader has to walk all ten arrays.
    /// </summary>
    [XmlElement("PodaniHolNp")] public PodaniHolNpNahledType[] PodaniHolNp { get; set; }
    [XmlElement("PodaniPdp")] public PodaniPdpNahledType[] PodaniPdp { get; set; }
    [XmlElement("PodaniPhdzd")] public PodaniPhdzdNahledType[] PodaniPhdzd { get; set; }
    [XmlElement("PodaniPtNp")] public PodaniPtNpNahledType[] PodaniPtNp { get; set; }
    [XmlElement("PodaniRpdp1")] public PodaniRpdp1NahledType[] PodaniRpdp1 { get; set; }
    [XmlElement("PodaniRpdp2")] public PodaniRpdp2NahledType[] PodaniRpdp2 { get; set; }
    [XmlElement("PodaniRpop1")] public PodaniRpop1NahledType[] PodaniRpop1 { get; set; }
    [XmlElement("PodaniRpop2")] public PodaniRpop2NahledType[] PodaniRpop2 { get; set; }
    [XmlElement("PripadRpdp")] public PripadRpdpNahledType[] PripadRpdp { get; set; }
    [XmlElement("PripadRpop")] public PripadRpopNahledType[] PripadRpop { get; set; }
}

[Serializable]
[XmlType(Namespace = "urn:cz:isvs:cssz:schemas:IkreVratDzNp:v1")]
public partial class AdresaIcpeType {
    /// <summary>
    /// All address parts are strings, so numbers and postcodes keep their text as sent, leading
    /// zeros included.
    /// </summary>
    public string Ulice { get; set; }
    public string CisloPopisne { get; set; }
    public string CisloOrientacni { get; set; }
    public string NazevObce { get; set; }
    public string PostovniSmerovaciCislo { get; set; }
    public string KodStatu { get; set; }
}

[Serializable]
[XmlType(Namespace = "urn:cz:isvs:cssz:schemas:IkreVratDzNp:v1")]
public partial class LekarType {
    public string JmenoLekare { get; set; }
    public string NazevPzs { get; set; }
    public AdresaIcpeType AdresaIcpe { get; set; }
}

/// <summary>A person of a document: the insured, the child or the person cared for; Item is the
/// birth number (string) or, without one, the birth date (DateTime).</summary>
[Serializable]
[XmlType(Namespace = "urn:cz:isvs:cssz:schemas:IkreVratDzNp:v1")]
public partial class OsobaNpType {
    public string Jmeno { get; set; }
    public string Prijmeni { get; set; }
    /// <summary>
    /// The two choices differ in type, so a type test on Item tells which one came. DatumNarozeni
    /// is an xs:date and is read without a time.
    /// </summary>
    [XmlElement("RodneCislo", typeof(string))]
    [XmlElement("DatumNarozeni", typeof(DateTime), DataType = "date")]
    public object Item { get; set; }
}

[Serializable]
[XmlType(Namespace = "urn:cz:isvs:cssz:schemas:IkreVratDzNp:v1")]
public partial class StavZpracovaniType {
    public string StavPodani { get; set; }
    /// <summary>
    /// There is no DataType here, so CasZmeny is an xs:dateTime and keeps the time of day, unlike
    /// the date-only fields.
    /// </summary>
    public DateTime CasZmeny { get; set; }
    public string Poznamka { get; set; }
}

[Serializable]
[XmlType(Namespace = "urn:cz:isvs:cssz:schemas:IkreVratDzNp:v1")]
public partial class HospitalizaceType {
    /// <summary>
    /// Both ends are xs:date. An absent element leaves DateTime.MinValue, since the properties are
    /// not nullable.
    /// </summary>
    [XmlElement(DataType = "date")] public DateTime DatumOd { get; set; }
    [XmlElement(DataType = "date")] public DateTime DatumDo { get; set; }
}

[Serializable]
[XmlType(Namespace = "urn:cz:isvs:cssz:schemas:IkreVratDzNp:v1")]
public partial class PrevzetiDoPeceType {
    /// <summary>
    /// An absent flag reads as false, the same as an explicit false.
    /// </summary>
    public bool PrevzetiDoPece { get; set; }
    public bool LekarPredal { get; set; }
    [XmlElement(DataType = "date")] public DateTime DatumZmeny { get; set; }
}

[Serializable]
[XmlType(Namespace = "urn:cz:isvs:cssz:schemas:IkreVratDzNp:v1")]
public partial class ZmenaHospitalizaceType {
    [XmlElement(DataType = "date")] public DateTime HospitalizaceOd { get; set; }
    [XmlElement(DataType = "date")] public DateTime HospitalizaceDo { get; set; }
}

[Serializable]
[XmlType(Namespace = "urn:cz:isvs:cssz:schemas:IkreNpMessages:v1")]
public partial class UdajeOsetrovaniPeceType {
    /// <summary>
    /// All three choices are bool, so Item alone cannot say which element came; ItemElementName
    /// (ItemChoiceType1) records it.
    /// </summary>
    [XmlElement("NarizenaKarantena", typeof(bool))]
    [XmlElement("NemuzePecovatODite", typeof(bool))]
    [XmlElement("Onemocnela", typeof(bool))]
    [XmlChoiceIdentifier("ItemElementName")]
    public object Item { get; set; }
    /// <summary>
    /// This is not an element of its own. The serializer fills it when reading and needs it set to
    /// match Item when writing.
    /// </summary>
    [XmlIgnore] public ItemChoiceType1 ItemElementName { get; set; }
}

/// <summary>What every document of the answer carries.</summary>
[Serializable]
[XmlType(Namespace = "urn:cz:isvs:cssz:schemas:IkreVratDzNp:v1")]
public partial class PodaniNahledType {
    /// <summary>
    /// The shared fields sit in this base, so code handling PodaniNahledType covers every document
    /// kind but not the case kinds.
    /// </summary>
    public string IdPodani { get; set; }
    public string CisloRozhodnuti { get; set; }
    /// <summary>
    /// DatumPrijeti and DatumVystaveni have no DataType and so are xs:dateTime, while the dates in
    /// the derived kinds are date-only.
    /// </summary>
    public DateTime DatumPrijeti { get; set; }
    public DateTime DatumVystaveni { get; set; }
    public bool OpravnePodani { get; set; }
    public LekarType LekarVystavil { get; set; }
    public StavZpracovaniType StavZpracovani { get; set; }
}

[Serializable]
[XmlType(Namespace = "urn:cz:isvs:cssz:schemas:IkreVratDzNp:v1")]
public partial class PodaniHolNpNahledType : PodaniNahledType {
    public OsobaNpType Pojistenec { get; set; }
    public PrevzetiDoPeceType PrevzetiDoPece { get; set; }
    public ZmenaHospitalizaceType ZmenaHospitalizace { get; set; }
}

[Serializable]
[XmlType(Namespace = "urn:cz:isvs:cssz:schemas:IkreVratDzNp:v1")]
public partial class PodaniPdpNahledType : PodaniNahledType {
    public OsobaNpType Pojistenka { get; set; }
    /// <summary>
    /// Expected and actual birth dates share the DateTime type, so ItemElementName
    /// (ItemChoiceType2) is the only way to tell them apart.
    /// </summary>
    [XmlElement("DatumOcekavanehoPorodu", DataType = "date")]
    [XmlElement("DatumPorodu", DataType = "date")]
    [XmlChoiceIdentifier("ItemElementName")]
    public DateTime Item { get; set; }
    [XmlIgnore] public ItemChoiceType2 ItemElementName { get; set; }
}

[Serializable]
[XmlType(Namespace = "urn:cz:isvs:cssz:schemas:IkreVratDzNp:v1")]
public partial class PodaniPhdzdNahledType : PodaniNahledType {
    public OsobaNpType Dite { get; set; }
    /// <summary>
    /// Repeated elements, one per hospital stay of the child, are read into the array without a
    /// wrapper.
    /// </summary>
    [XmlElement("HospitalizaceDitete")] public HospitalizaceType[] HospitalizaceDitete { get; set; }
}

[Serializable]
[XmlType(Namespace = "urn:cz:isvs:cssz:schemas:IkreVratDzNp:v1")]
public partial class PodaniPtNpNahledType : PodaniNahledType {
    public OsobaNpType OsetrovanaOsoba { get; set; }
    [XmlElement(DataType = "date")] public DateTime DatumKeDni { get; set; }
}

[Serializable]
[XmlType(Namespace = "urn:cz:isvs:cssz:schemas:IkreVratDzNp:v1")]
public partial class PodaniRpdp1NahledType : PodaniNahledType {
    public OsobaNpType OsetrovanaOsoba { get; set; }
    /// <summary>
    /// One of three elements fills Item, as a bool, a string or a HospitalizaceType;
    /// ItemElementName (ItemChoiceType) names which.
    /// </summary>
    [XmlElement("InkurabilniStav", typeof(bool))]
    [XmlElement("NavazujiciRozhodnuti", typeof(string))]
    [XmlElement("Hospitalizace", typeof(HospitalizaceType))]
    [XmlChoiceIdentifier("ItemElementName")]
    public object Item { get; set; }
    [XmlIgnore] public ItemChoiceType ItemElementName { get; set; }
    [XmlElement(DataType = "date")] public DateTime DatumOd { get; set; }
}

[Serializable]
[XmlType(Namespace = "urn:cz:isvs:cssz:schemas:IkreVratDzNp:v1")]
public partial class PodaniRpdp2NahledType : PodaniNahledType {
    public OsobaNpType OsetrovanaOsoba { get; set; }
    [XmlElement(DataType = "date")] public DateTime DatumDo { get; set; }
}

[Serializable]
[XmlType(Namespace = "urn:cz:isvs:cssz:schemas:IkreVratDzNp:v1")]
public partial class PodaniRpop1NahledType : PodaniNahledType {
    public OsobaNpType OsetrovanaOsoba { get; set; }
    [XmlElement(DataType = "date")] public DateTime DatumOd { get; set; }
    public UdajeOsetrovaniPeceType UdajeOsetrovaniPece { get; set; }
}

[Serializable]
[XmlType(Namespace = "urn:cz:isvs:cssz:schemas:IkreVratDzNp:v1")]
public partial class PodaniRpop2NahledType : PodaniNahledType {
    public OsobaNpType OsetrovanaOsoba { get; set; }
    /// <summary>
    /// Unlike Rpop1, this kind carries both a start date and an end date.
    /// </summary>
    [XmlElement(DataType = "date")] public DateTime DatumOd { get; set; }
    [XmlElement(DataType = "date")] public DateTime DatumDo { get; set; }
    public UdajeOsetrovaniPeceType UdajeOsetrovaniPece { get; set; }
}

/// <summary>A case (paper filing) of care: it has no document id of the office.</summary>
[Serializable]
[XmlType(Namespace = "urn:cz:isvs:cssz:schemas:IkreVratDzNp:v1")]
public partial class PripadRpdpNahledType {
    /// <summary>
    /// This class does not derive from PodaniNahledType and has no IdPodani, so the base's document
    /// fields and paths do not apply to cases.
    /// </summary>
    public string CisloRozhodnuti { get; set; }
    public DateTime DatumPapirovehoPodani { get; set; }
    public LekarType LekarVystavil { get; set; }
    public string StavPripadu { get; set; }
    [XmlElement(DataType = "date")] public DateTime DatumOd { get; set; }
    [XmlElement(DataType = "date")] public DateTime DatumDo { get; set; }
    public OsobaNpType OsetrovanaOsoba { get; set; }
    [XmlElement("Hospitalizace")] public HospitalizaceType[] Hospitalizace { get; set; }
    /// <summary>
    /// TrvaniKeDni and DatumStorna are non-nullable dates. When the element is absent they stay
    /// DateTime.MinValue, which a reader has to treat as no value.
    /// </summary>
    [XmlElement(DataType = "date")] public DateTime TrvaniKeDni { get; set; }
    [XmlElement(DataType = "date")] public DateTime DatumStorna { get; set; }
}

[Serializable]
[XmlType(Namespace = "urn:cz:isvs:cssz:schemas:IkreVratDzNp:v1")]
public partial class PripadRpopNahledType : PripadRpdpNahledType {
    /// <summary>
    /// This class derives from PripadRpdpNahledType, so a type test for that class also matches
    /// these. Test for PripadRpopNahledType first wherever the two must be told apart.
    /// </summary>
    public UdajeOsetrovaniPeceType UdajeOsetrovaniPece { get; set; }
}
#pragma warning restore 1591
