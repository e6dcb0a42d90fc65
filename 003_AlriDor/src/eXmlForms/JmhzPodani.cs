/*
 * Declares the classes that XmlSerializer maps to a JMHZ submission. The root jmhz element in the
 * podani namespace holds vendor attributes, a submission header, a souhrn summary from its own
 * namespace, a PVPOJ overview and a list of per-person forms. Each form's body is one of two
 * elements from the form namespace. The Namespace on each XmlType decides how elements are
 * qualified, so moving a class to another namespace changes the XML produced. Warning 1591, a
 * missing XML doc comment on a public member, is switched off here and restored at the end.
 */
#pragma warning disable 1591
// JMHZ submission schema types (podani, souhrn and the form members the generated classes of
// XmlForms.cs name), written from their users: JmhzForm builds and serializes them.
namespace eXmlForms {
    using System;
    using System.Xml.Serialization;

    [Serializable]
    [XmlType(Namespace="http://schemas.cssz.cz/JMHZ/podani/1.0")]
    [XmlRoot("jmhz", Namespace="http://schemas.cssz.cz/JMHZ/podani/1.0", IsNullable=false)]
    public partial class jmhzType {
        /// <summary>
        /// Written as a VENDOR element whose productName and productVersion are attributes, not
        /// child elements. A null reference property like this one is left out of the output.
        /// </summary>
        public jmhzTypeVENDOR VENDOR { get; set; }
        public podaniHlavickaType hlavicka { get; set; }
        public souhrnType souhrn { get; set; }
        /// <summary>
        /// The element name comes from the property name, so renaming this property renames the
        /// PVPOJ element in the XML.
        /// </summary>
        public prehledType PVPOJ { get; set; }
        /// <summary>
        /// Produces a formulareOsob wrapper element with one formularOsoby child per array entry.
        /// </summary>
        [XmlArrayItem("formularOsoby", IsNullable=false)]
        public jmhzTypeFormularOsoby[] formulareOsob { get; set; }
    }

    [Serializable]
    [XmlType(AnonymousType=true, Namespace="http://schemas.cssz.cz/JMHZ/podani/1.0")]
    public partial class jmhzTypeVENDOR {
        [XmlAttribute]
        public string productName { get; set; }
        [XmlAttribute]
        public string productVersion { get; set; }
    }

    [Serializable]
    [XmlType(AnonymousType=true, Namespace="http://schemas.cssz.cz/JMHZ/podani/1.0")]
    public partial class jmhzTypeFormularOsoby {
        public formularHlavickaType hlavicka { get; set; }
        /// <summary>
        /// Item must hold a bezPriznakuType or a pestounType, and its runtime type picks which
        /// element is written. An object of any other type makes serialization throw.
        /// </summary>
        [XmlElement("bezPriznaku", typeof(bezPriznakuType), Namespace="http://schemas.cssz.cz/JMHZ/form/1.0")]
        [XmlElement("pestoun", typeof(pestounType), Namespace="http://schemas.cssz.cz/JMHZ/form/1.0")]
        public object Item { get; set; }
    }

    [Serializable]
    [XmlType(Namespace="http://schemas.cssz.cz/JMHZ/podani/1.0")]
    public partial class podaniHlavickaType {
        public string idPodani { get; set; }
        /// <summary>
        /// Enum values are written by name, so the element holds R, O or S.
        /// </summary>
        public typType typPodani { get; set; }
        public string variabilniSymbol { get; set; }
        public string mesic { get; set; }
        public string rok { get; set; }
        /// <summary>
        /// Without a DataType this is written as a full dateTime including the time part, unlike
        /// datum in souhrn, which is date only.
        /// </summary>
        public DateTime datumVyplneni { get; set; }
        /// <summary>
        /// Order and count values are strings, so the caller formats them and nothing here checks
        /// that they are numeric.
        /// </summary>
        public string balikPoradi { get; set; }
        public string balikyPocet { get; set; }
        public string formularePocetVBaliku { get; set; }
        public string formularePocetCelkem { get; set; }
    }

    [Serializable]
    [XmlType(Namespace="http://schemas.cssz.cz/JMHZ/podani/1.0")]
    public enum typType { R, O, S }

    [Serializable]
    [XmlType(Namespace="http://schemas.cssz.cz/JMHZ/souhrn/1.0")]
    [XmlRoot("souhrn", Namespace="http://schemas.cssz.cz/JMHZ/souhrn/1.0", IsNullable=false)]
    public partial class souhrnType {
        public souhrnTypeDanUdajeMesic danUdajeMesic { get; set; }
        public souhrnTypeDanUdajeRok danUdajeRok { get; set; }
        public souhrnTypeZamestnavatelUdajeRok zamestnavatelUdajeRok { get; set; }
        public souhrnTypeSpecifickaSkutecnost specifickaSkutecnost { get; set; }
    }

    [Serializable]
    [XmlType(AnonymousType=true, Namespace="http://schemas.cssz.cz/JMHZ/souhrn/1.0")]
    public partial class souhrnTypeDanUdajeMesic {
        public string danZalohaPoSleve { get; set; }
        public string danBonus { get; set; }
    }

    [Serializable]
    [XmlType(AnonymousType=true, Namespace="http://schemas.cssz.cz/JMHZ/souhrn/1.0")]
    public partial class souhrnTypeDanUdajeRok {
        public string danPreplatek { get; set; }
        public string danBonusDoplatek { get; set; }
    }

    [Serializable]
    [XmlType(AnonymousType=true, Namespace="http://schemas.cssz.cz/JMHZ/souhrn/1.0")]
    public partial class souhrnTypeZamestnavatelUdajeRok {
        public string formaVlastnictvi { get; set; }
        public souhrnTypeZamestnavatelUdajeRokZamestnavaniOzp zamestnavaniOzp { get; set; }
        [XmlArrayItem("kolektivniSmlouva", IsNullable=false)]
        public souhrnTypeZamestnavatelUdajeRokKolektivniSmlouva[] kolektivniSmlouvy { get; set; }
    }

    [Serializable]
    [XmlType(AnonymousType=true, Namespace="http://schemas.cssz.cz/JMHZ/souhrn/1.0")]
    public partial class souhrnTypeZamestnavatelUdajeRokZamestnavaniOzp {
        /// <summary>
        /// Decimals are value types with no Specified flag, so these are always written, as 0 when
        /// never set.
        /// </summary>
        public decimal zecPocetPrepRok { get; set; }
        public decimal zecPocetPrepOzpRok { get; set; }
        public decimal podilZamZtp { get; set; }
    }

    [Serializable]
    [XmlType(AnonymousType=true, Namespace="http://schemas.cssz.cz/JMHZ/souhrn/1.0")]
    public partial class souhrnTypeZamestnavatelUdajeRokKolektivniSmlouva {
        public string typKolektSmlouvy { get; set; }
    }

    [Serializable]
    [XmlType(AnonymousType=true, Namespace="http://schemas.cssz.cz/JMHZ/souhrn/1.0")]
    public partial class souhrnTypeSpecifickaSkutecnost {
        /// <summary>
        /// Backs datum so that its setter can also raise datumSpecified.
        /// </summary>
        private DateTime datumField;
        public string typ { get; set; }
        /// <summary>
        /// Setting datum sets datumSpecified, which XmlSerializer reads to decide whether to write
        /// the element. An instance whose datum was never set omits it, and DataType date writes
        /// only the date part. Setting datumSpecified back to false drops the element again.
        /// </summary>
        [XmlElement(DataType="date")]
        public DateTime datum { get { return datumField; } set { datumField = value; datumSpecified = true; } }
        /// <summary>
        /// XmlIgnore keeps the flag itself out of the XML.
        /// </summary>
        [XmlIgnore]
        public bool datumSpecified { get; set; }
    }

    // Form members that the classes of XmlForms.cs name; no caller fills them in.
    [Serializable]
    [XmlType(Namespace="http://schemas.cssz.cz/JMHZ/form/1.0")]
    public partial class identifikaceType {
        /// <summary>
        /// Items and ItemsElementName are parallel arrays: entry i of ItemsElementName names the
        /// element written for Items[i]. Both must have the same length, and each value's type must
        /// match its element: DateTime for datumNarozeni and datumNastupu, string for the rest.
        /// </summary>
        [XmlElement("datumNarozeni", typeof(DateTime), DataType="date")]
        [XmlElement("datumNastupu", typeof(DateTime), DataType="date")]
        [XmlElement("druhCinnosti", typeof(string))]
        [XmlElement("idPpv", typeof(string))]
        [XmlElement("ikMpsv", typeof(string))]
        [XmlElement("jmeno", typeof(string))]
        [XmlElement("prijmeni", typeof(string))]
        [XmlChoiceIdentifier("ItemsElementName")]
        public object[] Items { get; set; }
        /// <summary>
        /// Supplies the element names for Items, and XmlIgnore keeps this array out of the XML.
        /// </summary>
        [XmlElement("ItemsElementName")]
        [XmlIgnore]
        public ItemsChoiceTypeIdentifikace[] ItemsElementName { get; set; }
    }

    [Serializable]
    [XmlType(Namespace="http://schemas.cssz.cz/JMHZ/form/1.0")]
    public partial class vykonavanaPoziceType { }

    [Serializable]
    [XmlType(Namespace="http://schemas.cssz.cz/JMHZ/form/1.0")]
    public partial class prijemType { }

    [Serializable]
    [XmlType(Namespace="http://schemas.cssz.cz/JMHZ/form/1.0")]
    public partial class trvaniType { }

    [Serializable]
    [XmlType(Namespace="http://schemas.cssz.cz/JMHZ/form/1.0")]
    public partial class pojisteniType { }

    [Serializable]
    [XmlType(Namespace="http://schemas.cssz.cz/JMHZ/form/1.0")]
    public partial class odpracovaneHodinyType { }

    [Serializable]
    [XmlType(Namespace="http://schemas.cssz.cz/JMHZ/form/1.0")]
    public partial class mzdaCistaBezPriznakuType { }

    [Serializable]
    [XmlType(Namespace="http://schemas.cssz.cz/JMHZ/form/1.0")]
    public partial class vymerovaciZakladType { }

    [Serializable]
    [XmlType(Namespace="http://schemas.cssz.cz/JMHZ/form/1.0")]
    public partial class vymerovaciZakladParagraf5Type { }

    [Serializable]
    [XmlType(Namespace="http://schemas.cssz.cz/JMHZ/form/1.0")]
    public partial class souhrnDataZecPestounType { }
}
#pragma warning restore 1591
