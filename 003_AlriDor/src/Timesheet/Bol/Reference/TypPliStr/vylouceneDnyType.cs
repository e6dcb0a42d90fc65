namespace Timesheet.Bol.Reference.TypPliStr {
    using System.Xml.Serialization;
    
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.8.3928.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://schemas.cssz.cz/JMHZ/form/1.0")]
    public partial class vylouceneDnyType {
        
        private string vylouceneDobyCelkemField;
        
        private string docasNeschopnostField;
        
        private string penezitaPomocMaterstviField;
        
        private string osetrovaniClenaRodinyField;
        
        private string otcovskaField;
        
        private string vyloucenePar16Field;
        
        private string vyloucenePar18Field;
        
        private string omluvenaNepritomnostField;
        
        private string pracovniNeschopnostField;
        
        private string vyplaceniDavekField;

        public string vylouceneDobyCelkem {
            get {
                return this.vylouceneDobyCelkemField;
            }
            set {
                this.vylouceneDobyCelkemField = value;
            }
        }
        
        public string docasNeschopnost {
            get {
                return this.docasNeschopnostField;
            }
            set {
                this.docasNeschopnostField = value;
            }
        }
        
        public string penezitaPomocMaterstvi {
            get {
                return this.penezitaPomocMaterstviField;
            }
            set {
                this.penezitaPomocMaterstviField = value;
            }
        }
        
        public string osetrovaniClenaRodiny {
            get {
                return this.osetrovaniClenaRodinyField;
            }
            set {
                this.osetrovaniClenaRodinyField = value;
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
        
        public string vyloucenePar16 {
            get {
                return this.vyloucenePar16Field;
            }
            set {
                this.vyloucenePar16Field = value;
            }
        }
        
        public string vyloucenePar18 {
            get {
                return this.vyloucenePar18Field;
            }
            set {
                this.vyloucenePar18Field = value;
            }
        }
        
        public string omluvenaNepritomnost {
            get {
                return this.omluvenaNepritomnostField;
            }
            set {
                this.omluvenaNepritomnostField = value;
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
        
        public string vyplaceniDavek {
            get {
                return this.vyplaceniDavekField;
            }
            set {
                this.vyplaceniDavekField = value;
            }
        }
    }
}
