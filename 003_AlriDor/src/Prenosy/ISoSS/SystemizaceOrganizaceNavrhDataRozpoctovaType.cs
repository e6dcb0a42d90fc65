namespace AlriDor.Prenosy.ISoSS {
    using System.Xml.Serialization;
    
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.8.3928.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="urn:cz:mvcr:isoss:schemas:Application:v2.1")]
    [System.Xml.Serialization.XmlRootAttribute("DataRozpoctova", Namespace="urn:cz:mvcr:isoss:schemas:Application:v2.1", IsNullable=false)]
    public partial class SystemizaceOrganizaceNavrhDataRozpoctovaType {
        
        private DataRozpoctovaAplikaceHlavickaType[] aplikaceHlavickaField;
        
        [System.Xml.Serialization.XmlElementAttribute("AplikaceHlavicka")]
        public DataRozpoctovaAplikaceHlavickaType[] AplikaceHlavicka {
            get {
                return this.aplikaceHlavickaField;
            }
            set {
                this.aplikaceHlavickaField = value;
            }
        }
    }
}
