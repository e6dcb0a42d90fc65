namespace Timesheet.Bol.Reference.TypPliStr {
    using System.Xml.Serialization;
    
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.8.3928.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true, Namespace="http://schemas.cssz.cz/JMHZ/form/1.0")]
    public partial class eldpTypeEldp {
        
        private string kodField;
        
        private System.DateTime platnostOdField;
        
        private bool platnostOdFieldSpecified;
        
        private System.DateTime platnostDoField;
        
        private bool platnostDoFieldSpecified;
        
        private string pocetDnuField;
        
        private string vymerovaciZakladField;
        
        private vylouceneDnyType vylouceneDnyField;
        
        private odecitaneDnyType odecitaneDnyField;

        public string kod {
            get {
                return this.kodField;
            }
            set {
                this.kodField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(DataType="date")]
        public System.DateTime platnostOd {
            get {
                return this.platnostOdField;
            }
            set {
                this.platnostOdField = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool platnostOdSpecified {
            get {
                return this.platnostOdFieldSpecified;
            }
            set {
                this.platnostOdFieldSpecified = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(DataType="date")]
        public System.DateTime platnostDo {
            get {
                return this.platnostDoField;
            }
            set {
                this.platnostDoField = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool platnostDoSpecified {
            get {
                return this.platnostDoFieldSpecified;
            }
            set {
                this.platnostDoFieldSpecified = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(DataType="nonNegativeInteger")]
        public string pocetDnu {
            get {
                return this.pocetDnuField;
            }
            set {
                this.pocetDnuField = value;
            }
        }
        
        public string vymerovaciZaklad {
            get {
                return this.vymerovaciZakladField;
            }
            set {
                this.vymerovaciZakladField = value;
            }
        }
        
        public vylouceneDnyType vylouceneDny {
            get {
                return this.vylouceneDnyField;
            }
            set {
                this.vylouceneDnyField = value;
            }
        }
        
        public odecitaneDnyType odecitaneDny {
            get {
                return this.odecitaneDnyField;
            }
            set {
                this.odecitaneDnyField = value;
            }
        }
    }
}
