namespace Timesheet.Bol.Reference.TypPliStr {
    using System.Xml.Serialization;
    
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.8.3928.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://schemas.cssz.cz/JMHZ/form/1.0")]
    public partial class odecitaneDnyType {
        
        private string odecitaneDobyCelkemField;
        
        private string pracovniNeschopnostField;
        
        private string materstviField;
        
        private string osetrovaniSNarokemField;
        
        private string osetrovaniBezNarokuField;
        
        private string otcovskaField;
        
        private string neplaceneVolnoField;
        
        private string neomluveneAbsenceField;

        public string odecitaneDobyCelkem {
            get {
                return this.odecitaneDobyCelkemField;
            }
            set {
                this.odecitaneDobyCelkemField = value;
            }
        }
        
        public string pracovniNeschopnost {
            get {
                return this.pracovniNeschopnostField;
            }
            set {
                this.pracovniNeschopnostField = value;
            }
        }
        
        public string materstvi {
            get {
                return this.materstviField;
            }
            set {
                this.materstviField = value;
            }
        }
        
        public string osetrovaniSNarokem {
            get {
                return this.osetrovaniSNarokemField;
            }
            set {
                this.osetrovaniSNarokemField = value;
            }
        }
        
        public string osetrovaniBezNaroku {
            get {
                return this.osetrovaniBezNarokuField;
            }
            set {
                this.osetrovaniBezNarokuField = value;
            }
        }
        
        public string otcovska {
            get {
                return this.otcovskaField;
            }
            set {
                this.otcovskaField = value;
            }
        }
        
        public string neplaceneVolno {
            get {
                return this.neplaceneVolnoField;
            }
            set {
                this.neplaceneVolnoField = value;
            }
        }
        
        public string neomluveneAbsence {
            get {
                return this.neomluveneAbsenceField;
            }
            set {
                this.neomluveneAbsenceField = value;
            }
        }
    }
}
