#pragma warning disable 1591

namespace eXmlForms {
    using System.Xml.Serialization;
    using Timesheet.Bol.Reference.TypPliStr;

    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.8.3928.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true, Namespace="http://schemas.cssz.cz/JMHZ/form/1.0")]
    public partial class docasnePrideleniTypeUzivatel {
        
        private object itemField;
        
        private ItemChoiceTypeII itemElementNameField;
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("ico", typeof(string))]
        [System.Xml.Serialization.XmlElementAttribute("rodneCislo", typeof(string))]
        [System.Xml.Serialization.XmlElementAttribute("zahranicniOsoba", typeof(docasnePrideleniTypeUzivatelZahranicniOsoba))]
        [System.Xml.Serialization.XmlChoiceIdentifierAttribute("ItemElementName")]
        public object Item {
            get {
                return this.itemField;
            }
            set {
                this.itemField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public ItemChoiceTypeII ItemElementName {
            get {
                return this.itemElementNameField;
            }
            set {
                this.itemElementNameField = value;
            }
        }
    }

    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.8.3928.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThrough()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true, Namespace="http://schemas.cssz.cz/JMHZ/form/1.0")]
    public partial class docasnePrideleniTypeUzivatelZahranicniOsoba {
        
        private string kodStatuField;
        
        private string identifikaceField;
        
        private string nazevField;
        
        /// <remarks/>
        public string kodStatu {
            get {
                return this.kodStatuField;
            }
            set {
                this.kodStatuField = value;
            }
        }
        
        /// <remarks/>
        public string identifikace {
            get {
                return this.identifikaceField;
            }
            set {
                this.identifikaceField = value;
            }
        }
        
        /// <remarks/>
        public string nazev {
            get {
                return this.nazevField;
            }
            set {
                this.nazevField = value;
            }
        }
    }

    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.8.3928.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://schemas.cssz.cz/JMHZ/form/1.0")]
    public partial class fondPracovniDobyType {
        
        private System.Nullable<decimal> stanovenyFondField;
        
        private System.Nullable<decimal> sjednanyFondField;
        
        private System.Nullable<decimal> stanovenaTydenniDobaField;
        
        /// <remarks/>
        public System.Nullable<decimal> stanovenyFond {
            get {
                return this.stanovenyFondField;
            }
            set {
                this.stanovenyFondField = value;
            }
        }
        
        /// <remarks/>
        public System.Nullable<decimal> sjednanyFond {
            get {
                return this.sjednanyFondField;
            }
            set {
                this.sjednanyFondField = value;
            }
        }
        
        /// <remarks/>
        public System.Nullable<decimal> stanovenaTydenniDoba {
            get {
                return this.stanovenaTydenniDobaField;
            }
            set {
                this.stanovenaTydenniDobaField = value;
            }
        }
    }

    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.8.3928.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://schemas.cssz.cz/JMHZ/form/1.0")]
    [System.Xml.Serialization.XmlRootAttribute("pestoun", Namespace="http://schemas.cssz.cz/JMHZ/form/1.0", IsNullable=false)]
    public partial class pestounType {
        
        private identifikaceType identifikaceField;
        
        private souhrnDataZecPestounType souhrnDataZecField;
        
        private pojisteniType pojisteniField;
        
        private prijemType prijemField;
        
        /// <remarks/>
        public identifikaceType identifikace {
            get {
                return this.identifikaceField;
            }
            set {
                this.identifikaceField = value;
            }
        }
        
        /// <remarks/>
        public souhrnDataZecPestounType souhrnDataZec {
            get {
                return this.souhrnDataZecField;
            }
            set {
                this.souhrnDataZecField = value;
            }
        }
        
        /// <remarks/>
        public pojisteniType pojisteni {
            get {
                return this.pojisteniField;
            }
            set {
                this.pojisteniField = value;
            }
        }
        
        /// <remarks/>
        public prijemType prijem {
            get {
                return this.prijemField;
            }
            set {
                this.prijemField = value;
            }
        }
    }

    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.8.3928.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://schemas.cssz.cz/JMHZ/form/1.0")]
    public partial class odmenyType {
        
        private string pohotovostField;
        
        /// <remarks/>
        public string pohotovost {
            get {
                return this.pohotovostField;
            }
            set {
                this.pohotovostField = value;
            }
        }
    }

    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.8.3928.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://schemas.cssz.cz/JMHZ/form/1.0")]
    public partial class nahradyType {
        
        private string mzdyZuctovaneField;
        
        private string dovolenaField;
        
        private string svatkyField;
        
        private string prekazkyZamestnavatelField;
        
        private string prekazkyZamestnanecField;
        
        private string docasnaNeschopnostField;
        
        /// <remarks/>
        public string mzdyZuctovane {
            get {
                return this.mzdyZuctovaneField;
            }
            set {
                this.mzdyZuctovaneField = value;
            }
        }
        
        /// <remarks/>
        public string dovolena {
            get {
                return this.dovolenaField;
            }
            set {
                this.dovolenaField = value;
            }
        }
        
        /// <remarks/>
        public string svatky {
            get {
                return this.svatkyField;
            }
            set {
                this.svatkyField = value;
            }
        }
        
        /// <remarks/>
        public string prekazkyZamestnavatel {
            get {
                return this.prekazkyZamestnavatelField;
            }
            set {
                this.prekazkyZamestnavatelField = value;
            }
        }
        
        /// <remarks/>
        public string prekazkyZamestnanec {
            get {
                return this.prekazkyZamestnanecField;
            }
            set {
                this.prekazkyZamestnanecField = value;
            }
        }
        
        /// <remarks/>
        public string docasnaNeschopnost {
            get {
                return this.docasnaNeschopnostField;
            }
            set {
                this.docasnaNeschopnostField = value;
            }
        }
    }

    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.8.3928.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://schemas.cssz.cz/JMHZ/form/1.0")]
    public partial class priplatkyType {
        
        private string celkemField;
        
        private string prescasField;
        
        private string nocniField;
        
        private string sobotaNedeleField;
        
        private string svatekField;
        
        /// <remarks/>
        public string celkem {
            get {
                return this.celkemField;
            }
            set {
                this.celkemField = value;
            }
        }
        
        /// <remarks/>
        public string prescas {
            get {
                return this.prescasField;
            }
            set {
                this.prescasField = value;
            }
        }
        
        /// <remarks/>
        public string nocni {
            get {
                return this.nocniField;
            }
            set {
                this.nocniField = value;
            }
        }
        
        /// <remarks/>
        public string sobotaNedele {
            get {
                return this.sobotaNedeleField;
            }
            set {
                this.sobotaNedeleField = value;
            }
        }
        
        /// <remarks/>
        public string svatek {
            get {
                return this.svatekField;
            }
            set {
                this.svatekField = value;
            }
        }
    }

    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.8.3928.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://schemas.cssz.cz/JMHZ/form/1.0")]
    public partial class mzdaRozpadType {
        
        private string tarifField;
        
        private string odmenyPravidelneField;
        
        private string odmenyNepravidelneField;
        
        private priplatkyType priplatkyField;
        
        /// <remarks/>
        public string tarif {
            get {
                return this.tarifField;
            }
            set {
                this.tarifField = value;
            }
        }
        
        /// <remarks/>
        public string odmenyPravidelne {
            get {
                return this.odmenyPravidelneField;
            }
            set {
                this.odmenyPravidelneField = value;
            }
        }
        
        /// <remarks/>
        public string odmenyNepravidelne {
            get {
                return this.odmenyNepravidelneField;
            }
            set {
                this.odmenyNepravidelneField = value;
            }
        }
        
        /// <remarks/>
        public priplatkyType priplatky {
            get {
                return this.priplatkyField;
            }
            set {
                this.priplatkyField = value;
            }
        }
    }

    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.8.3928.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://schemas.cssz.cz/JMHZ/form/1.0")]
    public partial class mzdaBezPriznakuType {
        
        private string mzdaZuctovanaField;
        
        private mzdaRozpadType mzdaRozpadField;
        
        private nahradyType nahradyField;
        
        private odmenyType odmenyField;
        
        private mzdaBezPriznakuTypeVydelek vydelekField;
        
        /// <remarks/>
        public string mzdaZuctovana {
            get {
                return this.mzdaZuctovanaField;
            }
            set {
                this.mzdaZuctovanaField = value;
            }
        }
        
        /// <remarks/>
        public mzdaRozpadType mzdaRozpad {
            get {
                return this.mzdaRozpadField;
            }
            set {
                this.mzdaRozpadField = value;
            }
        }
        
        /// <remarks/>
        public nahradyType nahrady {
            get {
                return this.nahradyField;
            }
            set {
                this.nahradyField = value;
            }
        }
        
        /// <remarks/>
        public odmenyType odmeny {
            get {
                return this.odmenyField;
            }
            set {
                this.odmenyField = value;
            }
        }
        
        /// <remarks/>
        public mzdaBezPriznakuTypeVydelek vydelek {
            get {
                return this.vydelekField;
            }
            set {
                this.vydelekField = value;
            }
        }
    }

    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.8.3928.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true, Namespace="http://schemas.cssz.cz/JMHZ/form/1.0")]
    public partial class mzdaBezPriznakuTypeVydelek {
        
        private System.Nullable<decimal> vydelekPrumernyHodField;
        
        /// <remarks/>
        public System.Nullable<decimal> vydelekPrumernyHod {
            get {
                return this.vydelekPrumernyHodField;
            }
            set {
                this.vydelekPrumernyHodField = value;
            }
        }
    }

    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.8.3928.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://schemas.cssz.cz/JMHZ/form/1.0")]
    public partial class prekazkyVPraciType {
        
        private System.Nullable<decimal> prekazkaZamestnanecField;
        
        private bool prekazkaZamestnanecFieldSpecified;
        
        private System.Nullable<decimal> prekazkaZamestnavatelField;
        
        private bool prekazkaZamestnavatelFieldSpecified;
        
        /// <remarks/>
        public System.Nullable<decimal> prekazkaZamestnanec {
            get {
                return this.prekazkaZamestnanecField;
            }
            set {
                this.prekazkaZamestnanecField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool prekazkaZamestnanecSpecified {
            get {
                return this.prekazkaZamestnanecFieldSpecified;
            }
            set {
                this.prekazkaZamestnanecFieldSpecified = value;
            }
        }
        
        /// <remarks/>
        public System.Nullable<decimal> prekazkaZamestnavatel {
            get {
                return this.prekazkaZamestnavatelField;
            }
            set {
                this.prekazkaZamestnavatelField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool prekazkaZamestnavatelSpecified {
            get {
                return this.prekazkaZamestnavatelFieldSpecified;
            }
            set {
                this.prekazkaZamestnavatelFieldSpecified = value;
            }
        }
    }

    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.8.3928.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://schemas.cssz.cz/JMHZ/form/1.0")]
    public partial class neodpracovaneHodinyType {
        
        private System.Nullable<decimal> hodinyNeodpracCelkemField;
        
        private System.Nullable<decimal> hodinyNeodpracNahradaField;
        
        private bool hodinyNeodpracNahradaFieldSpecified;
        
        private System.Nullable<decimal> hodinyNeodpracBezNahradyField;
        
        private bool hodinyNeodpracBezNahradyFieldSpecified;
        
        private System.Nullable<decimal> hodinyNeodpracNeschopField;
        
        private bool hodinyNeodpracNeschopFieldSpecified;
        
        private System.Nullable<decimal> hodinyNeodpracDovolField;
        
        private bool hodinyNeodpracDovolFieldSpecified;
        
        private System.Nullable<decimal> hodinyNeodpracOcrField;
        
        private bool hodinyNeodpracOcrFieldSpecified;
        
        /// <remarks/>
        public System.Nullable<decimal> hodinyNeodpracCelkem {
            get {
                return this.hodinyNeodpracCelkemField;
            }
            set {
                this.hodinyNeodpracCelkemField = value;
            }
        }
        
        /// <remarks/>
        public System.Nullable<decimal> hodinyNeodpracNahrada {
            get {
                return this.hodinyNeodpracNahradaField;
            }
            set {
                this.hodinyNeodpracNahradaField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool hodinyNeodpracNahradaSpecified {
            get {
                return this.hodinyNeodpracNahradaFieldSpecified;
            }
            set {
                this.hodinyNeodpracNahradaFieldSpecified = value;
            }
        }
        
        /// <remarks/>
        public System.Nullable<decimal> hodinyNeodpracBezNahrady {
            get {
                return this.hodinyNeodpracBezNahradyField;
            }
            set {
                this.hodinyNeodpracBezNahradyField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool hodinyNeodpracBezNahradySpecified {
            get {
                return this.hodinyNeodpracBezNahradyFieldSpecified;
            }
            set {
                this.hodinyNeodpracBezNahradyFieldSpecified = value;
            }
        }
        
        /// <remarks/>
        public System.Nullable<decimal> hodinyNeodpracNeschop {
            get {
                return this.hodinyNeodpracNeschopField;
            }
            set {
                this.hodinyNeodpracNeschopField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool hodinyNeodpracNeschopSpecified {
            get {
                return this.hodinyNeodpracNeschopFieldSpecified;
            }
            set {
                this.hodinyNeodpracNeschopFieldSpecified = value;
            }
        }
        
        /// <remarks/>
        public System.Nullable<decimal> hodinyNeodpracDovol {
            get {
                return this.hodinyNeodpracDovolField;
            }
            set {
                this.hodinyNeodpracDovolField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool hodinyNeodpracDovolSpecified {
            get {
                return this.hodinyNeodpracDovolFieldSpecified;
            }
            set {
                this.hodinyNeodpracDovolFieldSpecified = value;
            }
        }
        
        /// <remarks/>
        public System.Nullable<decimal> hodinyNeodpracOcr {
            get {
                return this.hodinyNeodpracOcrField;
            }
            set {
                this.hodinyNeodpracOcrField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool hodinyNeodpracOcrSpecified {
            get {
                return this.hodinyNeodpracOcrFieldSpecified;
            }
            set {
                this.hodinyNeodpracOcrFieldSpecified = value;
            }
        }
    }

    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.8.3928.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://schemas.cssz.cz/JMHZ/form/1.0")]
    public partial class odpracovaneDnyType {
        
        private string dnyEvidencniStavField;
        
        private string dnyOdpracovanePocetField;
        
        /// <remarks/>
        public string dnyEvidencniStav {
            get {
                return this.dnyEvidencniStavField;
            }
            set {
                this.dnyEvidencniStavField = value;
            }
        }
        
        /// <remarks/>
        public string dnyOdpracovanePocet {
            get {
                return this.dnyOdpracovanePocetField;
            }
            set {
                this.dnyOdpracovanePocetField = value;
            }
        }
    }

    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.8.3928.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://schemas.cssz.cz/JMHZ/form/1.0")]
    public partial class prubehZamestnaniBezPriznakuType {
        
        private odpracovaneDnyType odpracovaneDnyField;
        
        private odpracovaneHodinyType odpracovaneHodinyField;
        
        private neodpracovaneHodinyType neodpracovaneHodinyField;
        
        private prekazkyVPraciType prekazkyVPraciField;
        
        /// <remarks/>
        public odpracovaneDnyType odpracovaneDny {
            get {
                return this.odpracovaneDnyField;
            }
            set {
                this.odpracovaneDnyField = value;
            }
        }
        
        /// <remarks/>
        public odpracovaneHodinyType odpracovaneHodiny {
            get {
                return this.odpracovaneHodinyField;
            }
            set {
                this.odpracovaneHodinyField = value;
            }
        }
        
        /// <remarks/>
        public neodpracovaneHodinyType neodpracovaneHodiny {
            get {
                return this.neodpracovaneHodinyField;
            }
            set {
                this.neodpracovaneHodinyField = value;
            }
        }
        
        /// <remarks/>
        public prekazkyVPraciType prekazkyVPraci {
            get {
                return this.prekazkyVPraciField;
            }
            set {
                this.prekazkyVPraciField = value;
            }
        }
    }

    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.8.3928.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://schemas.cssz.cz/JMHZ/form/1.0")]
    public partial class pojisteniBezPriznakuType {
        
        private trvaniType trvaniField;
        
        private vymerovaciZakladType vymerovaciZakladField;
        
        private vymerovaciZakladParagraf5Type vymerovaciZakladParagraf5Field;
        
        private eldpTypeEldp[] eldpSeznamField;
        
        private pojisteniZamestnanecType pojisteniZamestnanecField;
        
        private pojisteniZamestnavatelType pojisteniZamestnavatelField;
        
        private slevaZamestnanceType slevaZamestnanceField;
        
        private slevaZamestnavateleType slevaZamestnavateleField;
        
        /// <remarks/>
        public trvaniType trvani {
            get {
                return this.trvaniField;
            }
            set {
                this.trvaniField = value;
            }
        }
        
        /// <remarks/>
        public vymerovaciZakladType vymerovaciZaklad {
            get {
                return this.vymerovaciZakladField;
            }
            set {
                this.vymerovaciZakladField = value;
            }
        }
        
        /// <remarks/>
        public vymerovaciZakladParagraf5Type vymerovaciZakladParagraf5 {
            get {
                return this.vymerovaciZakladParagraf5Field;
            }
            set {
                this.vymerovaciZakladParagraf5Field = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlArrayItemAttribute("eldp", IsNullable=false)]
        public eldpTypeEldp[] eldpSeznam {
            get {
                return this.eldpSeznamField;
            }
            set {
                this.eldpSeznamField = value;
            }
        }
        
        /// <remarks/>
        public pojisteniZamestnanecType pojisteniZamestnanec {
            get {
                return this.pojisteniZamestnanecField;
            }
            set {
                this.pojisteniZamestnanecField = value;
            }
        }
        
        /// <remarks/>
        public pojisteniZamestnavatelType pojisteniZamestnavatel {
            get {
                return this.pojisteniZamestnavatelField;
            }
            set {
                this.pojisteniZamestnavatelField = value;
            }
        }
        
        /// <remarks/>
        public slevaZamestnanceType slevaZamestnance {
            get {
                return this.slevaZamestnanceField;
            }
            set {
                this.slevaZamestnanceField = value;
            }
        }
        
        /// <remarks/>
        public slevaZamestnavateleType slevaZamestnavatele {
            get {
                return this.slevaZamestnavateleField;
            }
            set {
                this.slevaZamestnavateleField = value;
            }
        }
    }

    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.8.3928.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://schemas.cssz.cz/JMHZ/form/1.0")]
    public partial class souhrnDataZecBezPriznakuType {
        
        private prijmyBezPriznakuType prijmyField;
        
        private zalohaNaDanType zalohaNaDanField;
        
        private zvlastniSazbaDaneBezPriznakuType zvlastniSazbaDaneField;
        
        private bool prohlaseniPoplatnikaField;
        
        private prohlaseniPoplatnikaDaneType prohlaseniPoplatnikaDaneField;
        
        private rocniUhrnyType rocniUhrnyField;
        
        private mzdaCistaBezPriznakuType mzdaCistaField;
        
        private zdravPojZamestnavatelType zdravPojZamestnavatelField;
        
        private zdravPojZamestnanecType zdravPojZamestnanecField;
        
        /// <remarks/>
        public prijmyBezPriznakuType prijmy {
            get {
                return this.prijmyField;
            }
            set {
                this.prijmyField = value;
            }
        }
        
        /// <remarks/>
        public zalohaNaDanType zalohaNaDan {
            get {
                return this.zalohaNaDanField;
            }
            set {
                this.zalohaNaDanField = value;
            }
        }
        
        /// <remarks/>
        public zvlastniSazbaDaneBezPriznakuType zvlastniSazbaDane {
            get {
                return this.zvlastniSazbaDaneField;
            }
            set {
                this.zvlastniSazbaDaneField = value;
            }
        }
        
        /// <remarks/>
        public bool prohlaseniPoplatnika {
            get {
                return this.prohlaseniPoplatnikaField;
            }
            set {
                this.prohlaseniPoplatnikaField = value;
            }
        }
        
        /// <remarks/>
        public prohlaseniPoplatnikaDaneType prohlaseniPoplatnikaDane {
            get {
                return this.prohlaseniPoplatnikaDaneField;
            }
            set {
                this.prohlaseniPoplatnikaDaneField = value;
            }
        }
        
        /// <remarks/>
        public rocniUhrnyType rocniUhrny {
            get {
                return this.rocniUhrnyField;
            }
            set {
                this.rocniUhrnyField = value;
            }
        }
        
        /// <remarks/>
        public mzdaCistaBezPriznakuType mzdaCista {
            get {
                return this.mzdaCistaField;
            }
            set {
                this.mzdaCistaField = value;
            }
        }
        
        /// <remarks/>
        public zdravPojZamestnavatelType zdravPojZamestnavatel {
            get {
                return this.zdravPojZamestnavatelField;
            }
            set {
                this.zdravPojZamestnavatelField = value;
            }
        }
        
        /// <remarks/>
        public zdravPojZamestnanecType zdravPojZamestnanec {
            get {
                return this.zdravPojZamestnanecField;
            }
            set {
                this.zdravPojZamestnanecField = value;
            }
        }
    }

    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.8.3928.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://schemas.cssz.cz/JMHZ/form/1.0")]
    [System.Xml.Serialization.XmlRootAttribute("bezPriznaku", Namespace="http://schemas.cssz.cz/JMHZ/form/1.0", IsNullable=false)]
    public partial class bezPriznakuType {
        
        private identifikaceType identifikaceField;
        
        private souhrnDataZecBezPriznakuType souhrnDataZecField;
        
        private pojisteniBezPriznakuType pojisteniField;
        
        private vykonavanaPoziceType vykonavanaPoziceField;
        
        private prubehZamestnaniBezPriznakuType prubehZamestnaniField;
        
        private prijemType prijemField;
        
        private mzdaBezPriznakuType mzdaField;
        
        /// <remarks/>
        public identifikaceType identifikace {
            get {
                return this.identifikaceField;
            }
            set {
                this.identifikaceField = value;
            }
        }
        
        /// <remarks/>
        public souhrnDataZecBezPriznakuType souhrnDataZec {
            get {
                return this.souhrnDataZecField;
            }
            set {
                this.souhrnDataZecField = value;
            }
        }
        
        /// <remarks/>
        public pojisteniBezPriznakuType pojisteni {
            get {
                return this.pojisteniField;
            }
            set {
                this.pojisteniField = value;
            }
        }
        
        /// <remarks/>
        public vykonavanaPoziceType vykonavanaPozice {
            get {
                return this.vykonavanaPoziceField;
            }
            set {
                this.vykonavanaPoziceField = value;
            }
        }
        
        /// <remarks/>
        public prubehZamestnaniBezPriznakuType prubehZamestnani {
            get {
                return this.prubehZamestnaniField;
            }
            set {
                this.prubehZamestnaniField = value;
            }
        }
        
        /// <remarks/>
        public prijemType prijem {
            get {
                return this.prijemField;
            }
            set {
                this.prijemField = value;
            }
        }
        
        /// <remarks/>
        public mzdaBezPriznakuType mzda {
            get {
                return this.mzdaField;
            }
            set {
                this.mzdaField = value;
            }
        }
    }

    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.8.3928.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://schemas.cssz.cz/JMHZ/podani/1.0")]
    public partial class formularHlavickaType {
        
        private string idFormulareField;
        
        private typType typFormulareField;
        
        private bool primarniPpvField;
        
        private bool primarniPpvFieldSpecified;
        
        /// <remarks/>
        public string idFormulare {
            get {
                return this.idFormulareField;
            }
            set {
                this.idFormulareField = value;
            }
        }
        
        /// <remarks/>
        public typType typFormulare {
            get {
                return this.typFormulareField;
            }
            set {
                this.typFormulareField = value;
            }
        }
        
        /// <remarks/>
        public bool primarniPpv {
            get {
                return this.primarniPpvField;
            }
            set {
                this.primarniPpvField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool primarniPpvSpecified {
            get {
                return this.primarniPpvFieldSpecified;
            }
            set {
                this.primarniPpvFieldSpecified = value;
            }
        }
    }

    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.8.3928.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://schemas.cssz.cz/JMHZ/PVPOJ/1.0")]
    public partial class slevaType {
        
        private string pocetZamestnancuField;
        
        private string uhrnVymerovacichZakladuField;
        
        private string pojistneSlevaField;
        
        /// <remarks/>
        public string pocetZamestnancu {
            get {
                return this.pocetZamestnancuField;
            }
            set {
                this.pocetZamestnancuField = value;
            }
        }
        
        /// <remarks/>
        public string uhrnVymerovacichZakladu {
            get {
                return this.uhrnVymerovacichZakladuField;
            }
            set {
                this.uhrnVymerovacichZakladuField = value;
            }
        }
        
        /// <remarks/>
        public string pojistneSleva {
            get {
                return this.pojistneSlevaField;
            }
            set {
                this.pojistneSlevaField = value;
            }
        }
    }

    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.8.3928.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://schemas.cssz.cz/JMHZ/PVPOJ/1.0")]
    public partial class pojistneType {
        
        private string zakladZamestnavateleAField;
        
        private string pojistneZamestnavateleAField;
        
        private string zakladZamestnavateleBField;
        
        private string pojistneZamestnavateleBField;
        
        private string zakladZamestnavateleCField;
        
        private string pojistneZamestnavateleCField;
        
        private string pojistneZamestnavateleCelkemField;
        
        private string pojistneZamestnanceField;
        
        private string pojistneCelkemField;
        
        /// <remarks/>
        public string zakladZamestnavateleA {
            get {
                return this.zakladZamestnavateleAField;
            }
            set {
                this.zakladZamestnavateleAField = value;
            }
        }
        
        /// <remarks/>
        public string pojistneZamestnavateleA {
            get {
                return this.pojistneZamestnavateleAField;
            }
            set {
                this.pojistneZamestnavateleAField = value;
            }
        }
        
        /// <remarks/>
        public string zakladZamestnavateleB {
            get {
                return this.zakladZamestnavateleBField;
            }
            set {
                this.zakladZamestnavateleBField = value;
            }
        }
        
        /// <remarks/>
        public string pojistneZamestnavateleB {
            get {
                return this.pojistneZamestnavateleBField;
            }
            set {
                this.pojistneZamestnavateleBField = value;
            }
        }
        
        /// <remarks/>
        public string zakladZamestnavateleC {
            get {
                return this.zakladZamestnavateleCField;
            }
            set {
                this.zakladZamestnavateleCField = value;
            }
        }
        
        /// <remarks/>
        public string pojistneZamestnavateleC {
            get {
                return this.pojistneZamestnavateleCField;
            }
            set {
                this.pojistneZamestnavateleCField = value;
            }
        }
        
        /// <remarks/>
        public string pojistneZamestnavateleCelkem {
            get {
                return this.pojistneZamestnavateleCelkemField;
            }
            set {
                this.pojistneZamestnavateleCelkemField = value;
            }
        }
        
        /// <remarks/>
        public string pojistneZamestnance {
            get {
                return this.pojistneZamestnanceField;
            }
            set {
                this.pojistneZamestnanceField = value;
            }
        }
        
        /// <remarks/>
        public string pojistneCelkem {
            get {
                return this.pojistneCelkemField;
            }
            set {
                this.pojistneCelkemField = value;
            }
        }
    }

    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.8.3928.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://schemas.cssz.cz/JMHZ/PVPOJ/1.0")]
    [System.Xml.Serialization.XmlRootAttribute("PVPOJ", Namespace="http://schemas.cssz.cz/JMHZ/PVPOJ/1.0", IsNullable=false)]
    public partial class prehledType {
        
        private pojistneType pojistneField;
        
        private slevaType slevaZamestnavateleField;
        
        private slevaType slevyZamestnancuField;
        
        private slevaType slevyZamestnancuOvoZelField;
        
        private string pojistneUhradaField;
        
        /// <remarks/>
        public pojistneType pojistne {
            get {
                return this.pojistneField;
            }
            set {
                this.pojistneField = value;
            }
        }
        
        /// <remarks/>
        public slevaType slevaZamestnavatele {
            get {
                return this.slevaZamestnavateleField;
            }
            set {
                this.slevaZamestnavateleField = value;
            }
        }
        
        /// <remarks/>
        public slevaType slevyZamestnancu {
            get {
                return this.slevyZamestnancuField;
            }
            set {
                this.slevyZamestnancuField = value;
            }
        }
        
        /// <remarks/>
        public slevaType slevyZamestnancuOvoZel {
            get {
                return this.slevyZamestnancuOvoZelField;
            }
            set {
                this.slevyZamestnancuOvoZelField = value;
            }
        }
        
        /// <remarks/>
        public string pojistneUhrada {
            get {
                return this.pojistneUhradaField;
            }
            set {
                this.pojistneUhradaField = value;
            }
        }
    }
}
#pragma warning restore 1591
