namespace Timesheet.Bol.Reference.TypPliStr {
    using System.Xml.Serialization;
    
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.8.3928.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://schemas.cssz.cz/JMHZ/form/1.0")]
    public partial class vyseSlevaZamestnanceType {
        
        private string vyseSlevyField;

        public string vyseSlevy {
            get {
                return this.vyseSlevyField;
            }
            set {
                this.vyseSlevyField = value;
            }
        }
    }
}
