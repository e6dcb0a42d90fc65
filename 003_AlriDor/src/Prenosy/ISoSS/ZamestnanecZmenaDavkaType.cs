namespace AlriDor.Prenosy.ISoSS {
    using System.Xml.Serialization;
    
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.8.3928.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="urn:cz:mvcr:isoss:schemas:Integration:File:v1")]
    [System.Xml.Serialization.XmlRootAttribute("ZamestnanecZmenaDavka", Namespace="urn:cz:mvcr:isoss:schemas:Integration:File:v1", IsNullable=false)]
    public partial class ZamestnanecZmenaDavkaType {
        
        private InfoType souborInfoField;
        
        private ZamestnanecZmenaDavkaType1 souborDataField;
        
        private MetadataType souborMetadataField;
        
        public InfoType SouborInfo {
            get {
                return this.souborInfoField;
            }
            set {
                this.souborInfoField = value;
            }
        }
        
        public ZamestnanecZmenaDavkaType1 SouborData {
            get {
                return this.souborDataField;
            }
            set {
                this.souborDataField = value;
            }
        }
        
        public MetadataType SouborMetadata {
            get {
                return this.souborMetadataField;
            }
            set {
                this.souborMetadataField = value;
            }
        }
    }
}
