namespace AlriDor.Prenosy.ISoSS {
    using System.Xml.Serialization;

    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.8.3928.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="urn:cz:mvcr:isoss:schemas:Application:v2.1")]
    public partial class MistoSluzebniCinnostType {
        private SluzbaOborIdType sluzbaOborIdField;
        private MistoSluzebniCinnostKodType kodField;

        /// <remarks/>
        public SluzbaOborIdType SluzbaOborId {
            get {
                return this.sluzbaOborIdField;
            }
            set {
                this.sluzbaOborIdField = value;
            }
        }

        /// <remarks/>
        public MistoSluzebniCinnostKodType Kod {
            get {
                return this.kodField;
            }
            set {
                this.kodField = value;
            }
        }
    }

    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.8.3928.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThrough()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="urn:cz:mvcr:isoss:schemas:Types:v1")]
    public partial class MistoSluzebniCinnostKodType : IdentifikatorType {
    }

    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.8.3928.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThrough()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="urn:cz:mvcr:isoss:schemas:Application:v2.1")]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(MistoPracovniAtributyType))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(MistoSluzebniAtributyType))]
    public partial class MistoAtributyType {
        private ZkouskaJazykovaSkupinaType[] zkouskaJazykovaSkupinaField;
        private JazykCiziSkupinaType[] jazykCiziSkupinaField;
        private VzdelaniOborPozadovanyType[] vzdelaniOborPozadovanyField;
        private string idField;
        private string idExterniField;
        private System.DateTime platnostOdField;
        private bool platnostOdFieldSpecified;
        private System.DateTime platnostDoField;
        private bool platnostDoFieldSpecified;
        private string statField;
        private string regionField;
        private string obecField;
        private string obecZahraniciField;
        private string systemizaceVyjimkaField;
        private string kategorieField;
        private string tridaPlatovaField;
        private decimal uvazekField;
        private string utajeniStupenField;
        private decimal financovaniEUField;
        private bool financovaniEUFieldSpecified;
        private decimal financovaniOstatniField;
        private bool financovaniOstatniFieldSpecified;
        private decimal financovaniNNVField;
        private bool financovaniNNVFieldSpecified;
        private bool obcanstviCRField;
        private bool obcanstviCRFieldSpecified;
        private bool zakazKonkurenceField;
        private bool zakazKonkurenceFieldSpecified;
        private string vzdelaniStupenSnizeniField;
        private string oborPozadovanyField;
        private string oborPozadovanyISCEDField;
        private decimal praxePozadovanaField;
        private bool praxePozadovanaFieldSpecified;

        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("ZkouskaJazykovaSkupina")]
        public ZkouskaJazykovaSkupinaType[] ZkouskaJazykovaSkupina {
            get {
                return this.zkouskaJazykovaSkupinaField;
            }
            set {
                this.zkouskaJazykovaSkupinaField = value;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("JazykCiziSkupina")]
        public JazykCiziSkupinaType[] JazykCiziSkupina {
            get {
                return this.jazykCiziSkupinaField;
            }
            set {
                this.jazykCiziSkupinaField = value;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("VzdelaniOborPozadovany")]
        public VzdelaniOborPozadovanyType[] VzdelaniOborPozadovany {
            get {
                return this.vzdelaniOborPozadovanyField;
            }
            set {
                this.vzdelaniOborPozadovanyField = value;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string id {
            get {
                return this.idField;
            }
            set {
                this.idField = value;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string idExterni {
            get {
                return this.idExterniField;
            }
            set {
                this.idExterniField = value;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute(DataType="date")]
        public System.DateTime platnostOd {
            get {
                return this.platnostOdField;
            }
            set {
                this.platnostOdField = value;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool platnostOdSpecified {
            get {
                return this.platnostOdFieldSpecified;
            }
            set {
                this.platnostOdFieldSpecified = value;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute(DataType="date")]
        public System.DateTime platnostDo {
            get {
                return this.platnostDoField;
            }
            set {
                this.platnostDoField = value;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool platnostDoSpecified {
            get {
                return this.platnostDoFieldSpecified;
            }
            set {
                this.platnostDoFieldSpecified = value;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string stat {
            get {
                return this.statField;
            }
            set {
                this.statField = value;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string region {
            get {
                return this.regionField;
            }
            set {
                this.regionField = value;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string obec {
            get {
                return this.obecField;
            }
            set {
                this.obecField = value;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string obecZahranici {
            get {
                return this.obecZahraniciField;
            }
            set {
                this.obecZahraniciField = value;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string systemizaceVyjimka {
            get {
                return this.systemizaceVyjimkaField;
            }
            set {
                this.systemizaceVyjimkaField = value;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string kategorie {
            get {
                return this.kategorieField;
            }
            set {
                this.kategorieField = value;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string tridaPlatova {
            get {
                return this.tridaPlatovaField;
            }
            set {
                this.tridaPlatovaField = value;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public decimal uvazek {
            get {
                return this.uvazekField;
            }
            set {
                this.uvazekField = value;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string utajeniStupen {
            get {
                return this.utajeniStupenField;
            }
            set {
                this.utajeniStupenField = value;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public decimal financovaniEU {
            get {
                return this.financovaniEUField;
            }
            set {
                this.financovaniEUField = value;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool financovaniEUSpecified {
            get {
                return this.financovaniEUFieldSpecified;
            }
            set {
                this.financovaniEUFieldSpecified = value;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public decimal financovaniOstatni {
            get {
                return this.financovaniOstatniField;
            }
            set {
                this.financovaniOstatniField = value;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool financovaniOstatniSpecified {
            get {
                return this.financovaniOstatniFieldSpecified;
            }
            set {
                this.financovaniOstatniFieldSpecified = value;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public decimal financovaniNNV {
            get {
                return this.financovaniNNVField;
            }
            set {
                this.financovaniNNVField = value;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool financovaniNNVSpecified {
            get {
                return this.financovaniNNVFieldSpecified;
            }
            set {
                this.financovaniNNVFieldSpecified = value;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public bool obcanstviCR {
            get {
                return this.obcanstviCRField;
            }
            set {
                this.obcanstviCRField = value;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool obcanstviCRSpecified {
            get {
                return this.obcanstviCRFieldSpecified;
            }
            set {
                this.obcanstviCRFieldSpecified = value;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public bool zakazKonkurence {
            get {
                return this.zakazKonkurenceField;
            }
            set {
                this.zakazKonkurenceField = value;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool zakazKonkurenceSpecified {
            get {
                return this.zakazKonkurenceFieldSpecified;
            }
            set {
                this.zakazKonkurenceFieldSpecified = value;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string vzdelaniStupenSnizeni {
            get {
                return this.vzdelaniStupenSnizeniField;
            }
            set {
                this.vzdelaniStupenSnizeniField = value;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string oborPozadovany {
            get {
                return this.oborPozadovanyField;
            }
            set {
                this.oborPozadovanyField = value;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string oborPozadovanyISCED {
            get {
                return this.oborPozadovanyISCEDField;
            }
            set {
                this.oborPozadovanyISCEDField = value;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public decimal praxePozadovana {
            get {
                return this.praxePozadovanaField;
            }
            set {
                this.praxePozadovanaField = value;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool praxePozadovanaSpecified {
            get {
                return this.praxePozadovanaFieldSpecified;
            }
            set {
                this.praxePozadovanaFieldSpecified = value;
            }
        }
    }

    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.8.3928.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThrough()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="urn:cz:mvcr:isoss:schemas:Application:v2.1")]
    public partial class ZkouskaJazykovaSkupinaType {
        private SkupinaCisloType cisloField;
        private ZkouskaJazykovaType[] zkouskaJazykovaField;

        /// <remarks/>
        public SkupinaCisloType Cislo {
            get {
                return this.cisloField;
            }
            set {
                this.cisloField = value;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("ZkouskaJazykova")]
        public ZkouskaJazykovaType[] ZkouskaJazykova {
            get {
                return this.zkouskaJazykovaField;
            }
            set {
                this.zkouskaJazykovaField = value;
            }
        }
    }

    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.8.3928.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThrough()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="urn:cz:mvcr:isoss:schemas:Application:v2.1")]
    public partial class ZkouskaJazykovaType {
        private ZkouskaJazykovaIdType idField;
        private ZkouskaJazykovaUrovenType urovenField;

        /// <remarks/>
        public ZkouskaJazykovaIdType Id {
            get {
                return this.idField;
            }
            set {
                this.idField = value;
            }
        }

        /// <remarks/>
        public ZkouskaJazykovaUrovenType Uroven {
            get {
                return this.urovenField;
            }
            set {
                this.urovenField = value;
            }
        }
    }

    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.8.3928.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThrough()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="urn:cz:mvcr:isoss:schemas:Application:v2.1")]
    public partial class JazykCiziSkupinaType {
        private SkupinaCisloType cisloField;
        private JazykCiziType[] jazykCiziField;

        /// <remarks/>
        public SkupinaCisloType Cislo {
            get {
                return this.cisloField;
            }
            set {
                this.cisloField = value;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("JazykCizi")]
        public JazykCiziType[] JazykCizi {
            get {
                return this.jazykCiziField;
            }
            set {
                this.jazykCiziField = value;
            }
        }
    }

    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.8.3928.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThrough()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="urn:cz:mvcr:isoss:schemas:Application:v2.1")]
    public partial class JazykCiziType {
        private JazykCiziIdType idField;
        private JazykCizUrovenType urovenField;

        /// <remarks/>
        public JazykCiziIdType Id {
            get {
                return this.idField;
            }
            set {
                this.idField = value;
            }
        }

        /// <remarks/>
        public JazykCizUrovenType Uroven {
            get {
                return this.urovenField;
            }
            set {
                this.urovenField = value;
            }
        }
    }

    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.8.3928.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThrough()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="urn:cz:mvcr:isoss:schemas:Application:v2.1")]
    public partial class VzdelaniOborPozadovanyType {
        private TextType itemField;

        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("Obor", typeof(VzdelaniOborType))]
        [System.Xml.Serialization.XmlElementAttribute("OborISCED", typeof(VzdelaniOborISCEDType))]
        public TextType Item {
            get {
                return this.itemField;
            }
            set {
                this.itemField = value;
            }
        }
    }

    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.8.3928.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThrough()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="urn:cz:mvcr:isoss:schemas:Application:v2.1")]
    public partial class MistoPracovniAtributyType : MistoAtributyType {
        private string cinnostField;
        private string vedouciTypField;

        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string cinnost {
            get {
                return this.cinnostField;
            }
            set {
                this.cinnostField = value;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string vedouciTyp {
            get {
                return this.vedouciTypField;
            }
            set {
                this.vedouciTypField = value;
            }
        }
    }

    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.8.3928.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThrough()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="urn:cz:mvcr:isoss:schemas:Application:v2.1")]
    public partial class MistoSpecialniAtributyType {
        private VzdelaniOborPozadovanyType[] vzdelaniOborPozadovanyField;
        private string idField;
        private string idExterniField;
        private System.DateTime platnostOdField;
        private bool platnostOdFieldSpecified;
        private System.DateTime platnostDoField;
        private bool platnostDoFieldSpecified;
        private string statField;
        private string regionField;
        private string obecField;
        private string obecZahraniciField;
        private string kategorieField;
        private decimal uvazekField;
        private bool uvazekFieldSpecified;
        private string predstavenyTypField;
        private string vedouciTypField;
        private string cinnostField;
        private string vzdelaniStupenSnizeniField;
        private string oborPozadovanyField;
        private string oborPozadovanyISCEDField;
        private decimal praxePozadovanaField;
        private bool praxePozadovanaFieldSpecified;

        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("VzdelaniOborPozadovany")]
        public VzdelaniOborPozadovanyType[] VzdelaniOborPozadovany {
            get {
                return this.vzdelaniOborPozadovanyField;
            }
            set {
                this.vzdelaniOborPozadovanyField = value;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string id {
            get {
                return this.idField;
            }
            set {
                this.idField = value;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string idExterni {
            get {
                return this.idExterniField;
            }
            set {
                this.idExterniField = value;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute(DataType="date")]
        public System.DateTime platnostOd {
            get {
                return this.platnostOdField;
            }
            set {
                this.platnostOdField = value;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool platnostOdSpecified {
            get {
                return this.platnostOdFieldSpecified;
            }
            set {
                this.platnostOdFieldSpecified = value;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute(DataType="date")]
        public System.DateTime platnostDo {
            get {
                return this.platnostDoField;
            }
            set {
                this.platnostDoField = value;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool platnostDoSpecified {
            get {
                return this.platnostDoFieldSpecified;
            }
            set {
                this.platnostDoFieldSpecified = value;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string stat {
            get {
                return this.statField;
            }
            set {
                this.statField = value;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string region {
            get {
                return this.regionField;
            }
            set {
                this.regionField = value;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string obec {
            get {
                return this.obecField;
            }
            set {
                this.obecField = value;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string obecZahranici {
            get {
                return this.obecZahraniciField;
            }
            set {
                this.obecZahraniciField = value;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string kategorie {
            get {
                return this.kategorieField;
            }
            set {
                this.kategorieField = value;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public decimal uvazek {
            get {
                return this.uvazekField;
            }
            set {
                this.uvazekField = value;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool uvazekSpecified {
            get {
                return this.uvazekFieldSpecified;
            }
            set {
                this.uvazekFieldSpecified = value;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string predstavenyTyp {
            get {
                return this.predstavenyTypField;
            }
            set {
                this.predstavenyTypField = value;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string vedouciTyp {
            get {
                return this.vedouciTypField;
            }
            set {
                this.vedouciTypField = value;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string cinnost {
            get {
                return this.cinnostField;
            }
            set {
                this.cinnostField = value;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string vzdelaniStupenSnizeni {
            get {
                return this.vzdelaniStupenSnizeniField;
            }
            set {
                this.vzdelaniStupenSnizeniField = value;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string oborPozadovany {
            get {
                return this.oborPozadovanyField;
            }
            set {
                this.oborPozadovanyField = value;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string oborPozadovanyISCED {
            get {
                return this.oborPozadovanyISCEDField;
            }
            set {
                this.oborPozadovanyISCEDField = value;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public decimal praxePozadovana {
            get {
                return this.praxePozadovanaField;
            }
            set {
                this.praxePozadovanaField = value;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool praxePozadovanaSpecified {
            get {
                return this.praxePozadovanaFieldSpecified;
            }
            set {
                this.praxePozadovanaFieldSpecified = value;
            }
        }
    }

    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.8.3928.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThrough()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="urn:cz:mvcr:isoss:schemas:Application:v2.1")]
    [System.Xml.Serialization.XmlRootAttribute("StrukturaOrganizacni", Namespace="urn:cz:mvcr:isoss:schemas:Application:v2.1", IsNullable=false)]
    public partial class StrukturaOrganizacniType {
        private JednotkaOrganizacniHierarchieType jednotkaOrganizacniField;

        /// <remarks/>
        public JednotkaOrganizacniHierarchieType JednotkaOrganizacni {
            get {
                return this.jednotkaOrganizacniField;
            }
            set {
                this.jednotkaOrganizacniField = value;
            }
        }
    }

    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.8.3928.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThrough()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="urn:cz:mvcr:isoss:schemas:Application:v2.1")]
    public partial class JednotkaOrganizacniHierarchieType {
        private JednotkaOrganizacniHierarchieType[] jednotkaOrganizacniField;
        private MistoHierarchieType[] mistoField;
        private string idField;
        private string idExterniField;
        private System.DateTime zarazeniOdField;
        private bool zarazeniOdFieldSpecified;
        private System.DateTime zarazeniDoField;
        private bool zarazeniDoFieldSpecified;

        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("JednotkaOrganizacni")]
        public JednotkaOrganizacniHierarchieType[] JednotkaOrganizacni {
            get {
                return this.jednotkaOrganizacniField;
            }
            set {
                this.jednotkaOrganizacniField = value;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("Misto")]
        public MistoHierarchieType[] Misto {
            get {
                return this.mistoField;
            }
            set {
                this.mistoField = value;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string id {
            get {
                return this.idField;
            }
            set {
                this.idField = value;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string idExterni {
            get {
                return this.idExterniField;
            }
            set {
                this.idExterniField = value;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute(DataType="date")]
        public System.DateTime zarazeniOd {
            get {
                return this.zarazeniOdField;
            }
            set {
                this.zarazeniOdField = value;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool zarazeniOdSpecified {
            get {
                return this.zarazeniOdFieldSpecified;
            }
            set {
                this.zarazeniOdFieldSpecified = value;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute(DataType="date")]
        public System.DateTime zarazeniDo {
            get {
                return this.zarazeniDoField;
            }
            set {
                this.zarazeniDoField = value;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool zarazeniDoSpecified {
            get {
                return this.zarazeniDoFieldSpecified;
            }
            set {
                this.zarazeniDoFieldSpecified = value;
            }
        }
    }

    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.8.3928.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThrough()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="urn:cz:mvcr:isoss:schemas:Application:v2.1")]
    public partial class MistoHierarchieType {
        private string idField;
        private string idExterniField;
        private System.DateTime zarazeniOdField;
        private bool zarazeniOdFieldSpecified;
        private System.DateTime zarazeniDoField;
        private bool zarazeniDoFieldSpecified;

        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string id {
            get {
                return this.idField;
            }
            set {
                this.idField = value;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string idExterni {
            get {
                return this.idExterniField;
            }
            set {
                this.idExterniField = value;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute(DataType="date")]
        public System.DateTime zarazeniOd {
            get {
                return this.zarazeniOdField;
            }
            set {
                this.zarazeniOdField = value;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool zarazeniOdSpecified {
            get {
                return this.zarazeniOdFieldSpecified;
            }
            set {
                this.zarazeniOdFieldSpecified = value;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute(DataType="date")]
        public System.DateTime zarazeniDo {
            get {
                return this.zarazeniDoField;
            }
            set {
                this.zarazeniDoField = value;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool zarazeniDoSpecified {
            get {
                return this.zarazeniDoFieldSpecified;
            }
            set {
                this.zarazeniDoFieldSpecified = value;
            }
        }
    }

    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.8.3928.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThrough()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="urn:cz:mvcr:isoss:schemas:Application:v2.1")]
    public partial class SystemizaceOrganizaceExportType {
        private SystemizaceOrganizaceExportDataType systemizaceOrganizaceDataField;
        private string idField;

        /// <remarks/>
        public SystemizaceOrganizaceExportDataType SystemizaceOrganizaceData {
            get {
                return this.systemizaceOrganizaceDataField;
            }
            set {
                this.systemizaceOrganizaceDataField = value;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string ID {
            get {
                return this.idField;
            }
            set {
                this.idField = value;
            }
        }
    }

    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.8.3928.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThrough()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="urn:cz:mvcr:isoss:schemas:Integration:File:v1")]
    public partial class SystemizaceOrganizaceNavrhVysledekDataType {
        private IdTechnickeType davkaIdExterniField;
        private DavkaStatusType davkaStatusField;
        private SchvalovaniFazeType schvalovaniFazeField;
        private IdTechnickeType davkaIdZpracovaniField;
        private HlaseniType hlaseniField;
        private SystemizaceOrganizaceNavrhVysledekType systemizaceOrganizaceNavrhVysledekField;
        private string idField;

        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(Namespace="urn:cz:mvcr:isoss:schemas:Common:v1")]
        public IdTechnickeType DavkaIdExterni {
            get {
                return this.davkaIdExterniField;
            }
            set {
                this.davkaIdExterniField = value;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(Namespace="urn:cz:mvcr:isoss:schemas:Common:v1")]
        public DavkaStatusType DavkaStatus {
            get {
                return this.davkaStatusField;
            }
            set {
                this.davkaStatusField = value;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(Namespace="urn:cz:mvcr:isoss:schemas:Common:v1")]
        public SchvalovaniFazeType SchvalovaniFaze {
            get {
                return this.schvalovaniFazeField;
            }
            set {
                this.schvalovaniFazeField = value;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(Namespace="urn:cz:mvcr:isoss:schemas:Common:v1")]
        public IdTechnickeType DavkaIdZpracovani {
            get {
                return this.davkaIdZpracovaniField;
            }
            set {
                this.davkaIdZpracovaniField = value;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(Namespace="urn:cz:mvcr:isoss:schemas:Common:v1")]
        public HlaseniType Hlaseni {
            get {
                return this.hlaseniField;
            }
            set {
                this.hlaseniField = value;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(Namespace="urn:cz:mvcr:isoss:schemas:Application:v2")]
        public SystemizaceOrganizaceNavrhVysledekType SystemizaceOrganizaceNavrhVysledek {
            get {
                return this.systemizaceOrganizaceNavrhVysledekField;
            }
            set {
                this.systemizaceOrganizaceNavrhVysledekField = value;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string ID {
            get {
                return this.idField;
            }
            set {
                this.idField = value;
            }
        }
    }

    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.8.3928.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThrough()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="urn:cz:mvcr:isoss:schemas:Application:v2")]
    [System.Xml.Serialization.XmlRootAttribute("SystemizaceOrganizaceNavrhVysledek", Namespace="urn:cz:mvcr:isoss:schemas:Application:v2", IsNullable=false)]
    public partial class SystemizaceOrganizaceNavrhVysledekType {
        private HlaseniType hlaseniField;
        private JednotkaOrganizacniVysledekType[] jednotkaOrganizacniField;
        private MistoVysledekType[] mistoField;

        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(Namespace="urn:cz:mvcr:isoss:schemas:Common:v1")]
        public HlaseniType Hlaseni {
            get {
                return this.hlaseniField;
            }
            set {
                this.hlaseniField = value;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("JednotkaOrganizacni")]
        public JednotkaOrganizacniVysledekType[] JednotkaOrganizacni {
            get {
                return this.jednotkaOrganizacniField;
            }
            set {
                this.jednotkaOrganizacniField = value;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("Misto")]
        public MistoVysledekType[] Misto {
            get {
                return this.mistoField;
            }
            set {
                this.mistoField = value;
            }
        }
    }
}
