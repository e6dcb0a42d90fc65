namespace Timesheet.Bol.Reference.TypPliStr {
    using System.Xml.Serialization;
    
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.8.3928.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://schemas.cssz.cz/JMHZ/form/1.0")]
    public partial class prijmyCinnostKSType : prijmyType {
        
        private string odmenyNerezidentField;
        
        private prispevekZamestnavateleType prispevekZamestnavateleField;

        public string odmenyNerezident {
            get {
                return this.odmenyNerezidentField;
            }
            set {
                this.odmenyNerezidentField = value;
            }
        }
        
        public prispevekZamestnavateleType prispevekZamestnavatele {
            get {
                return this.prispevekZamestnavateleField;
            }
            set {
                this.prispevekZamestnavateleField = value;
            }
        }
    }
}
