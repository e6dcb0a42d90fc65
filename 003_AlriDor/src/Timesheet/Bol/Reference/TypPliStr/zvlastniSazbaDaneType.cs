namespace Timesheet.Bol.Reference.TypPliStr {
    using System.Xml.Serialization;
    
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.8.3928.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://schemas.cssz.cz/JMHZ/form/1.0")]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(zvlastniSazbaDaneOdlozenyPrijemType))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(zvlastniSazbaDaneCinnostKSType))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(zvlastniSazbaDaneBezPriznakuType))]
    public partial class zvlastniSazbaDaneType {
        
        private string zakladDaneField;
        
        private string srazenaDanField;

        public string zakladDane {
            get {
                return this.zakladDaneField;
            }
            set {
                this.zakladDaneField = value;
            }
        }
        
        public string srazenaDan {
            get {
                return this.srazenaDanField;
            }
            set {
                this.srazenaDanField = value;
            }
        }
    }
}
