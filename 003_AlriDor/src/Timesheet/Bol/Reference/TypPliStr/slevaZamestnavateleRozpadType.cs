namespace Timesheet.Bol.Reference.TypPliStr {
    using System.Xml.Serialization;
    
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.8.3928.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://schemas.cssz.cz/JMHZ/form/1.0")]
    public partial class slevaZamestnavateleRozpadType {
        
        private System.Nullable<decimal> pracovniDobaKratsiField;
        
        private bool pracovniDobaKratsiFieldSpecified;
        
        private string duvodUplatneniField;

        public System.Nullable<decimal> pracovniDobaKratsi {
            get {
                return this.pracovniDobaKratsiField;
            }
            set {
                this.pracovniDobaKratsiField = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool pracovniDobaKratsiSpecified {
            get {
                return this.pracovniDobaKratsiFieldSpecified;
            }
            set {
                this.pracovniDobaKratsiFieldSpecified = value;
            }
        }
        
        public string duvodUplatneni {
            get {
                return this.duvodUplatneniField;
            }
            set {
                this.duvodUplatneniField = value;
            }
        }
    }
}
