namespace AlriDor.Prenosy.ISoSS {
    using System.Xml.Serialization;
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.8.3928.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="urn:cz:mvcr:isoss:schemas:Application:v2.1")]
    [System.Xml.Serialization.XmlRootAttribute("JednotkaOrganizacniSeznam", Namespace="urn:cz:mvcr:isoss:schemas:Application:v2.1", IsNullable=false)]
    public partial class JednotkaOrganizacniSeznamType {
        
        private JednotkaOrganizacniAtributyType[] jednotkaOrganizacniField;
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("JednotkaOrganizacni")]
        public JednotkaOrganizacniAtributyType[] JednotkaOrganizacni {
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
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="urn:cz:mvcr:isoss:schemas:Common:v1")]
    [System.Xml.Serialization.XmlRootAttribute("ExportInfo", Namespace="urn:cz:mvcr:isoss:schemas:Common:v1", IsNullable=false)]
    public partial class ExportInfoType {
        
        private ExportIdType exportIdField;
        
        private ZdrojDatType zdrojDatField;
        
        private ExportTypType exportTypField;
        
        private ExportPokynType exportPokynField;
        
        private DatumCasType1 exportDatumCasField;
        
        private DatumCasType1 pohledDatumCasField;
        
        private DatumCasType1 exportPredchoziDatumCasField;
        
        private DatumType1 intervalDatumOdField;
        
        private DatumType1 intervalDatumDoField;
        
        private PopisJazykKodType popisJazykKodField;
        
        private SekvenceType sekvenceField;
        
        /// <remarks/>
        public ExportIdType ExportId {
            get {
                return this.exportIdField;
            }
            set {
                this.exportIdField = value;
            }
        }

        /// <remarks/>
        public ZdrojDatType ZdrojDat {
            get {
                return this.zdrojDatField;
            }
            set {
                this.zdrojDatField = value;
            }
        }
        
        /// <remarks/>
        public ExportTypType ExportTyp {
            get {
                return this.exportTypField;
            }
            set {
                this.exportTypField = value;
            }
        }
        
        /// <remarks/>
        public ExportPokynType ExportPokyn {
            get {
                return this.exportPokynField;
            }
            set {
                this.exportPokynField = value;
            }
        }
        
        /// <remarks/>
        public DatumCasType1 ExportDatumCas {
            get {
                return this.exportDatumCasField;
            }
            set {
                this.exportDatumCasField = value;
            }
        }
        
        /// <remarks/>
        public DatumCasType1 PohledDatumCas {
            get {
                return this.pohledDatumCasField;
            }
            set {
                this.pohledDatumCasField = value;
            }
        }
        
        /// <remarks/>
        public DatumCasType1 ExportPredchoziDatumCas {
            get {
                return this.exportPredchoziDatumCasField;
            }
            set {
                this.exportPredchoziDatumCasField = value;
            }
        }
        
        /// <remarks/>
        public DatumType1 IntervalDatumOd {
            get {
                return this.intervalDatumOdField;
            }
            set {
                this.intervalDatumOdField = value;
            }
        }
        
        /// <remarks/>
        public DatumType1 IntervalDatumDo {
            get {
                return this.intervalDatumDoField;
            }
            set {
                this.intervalDatumDoField = value;
            }
        }
        
        /// <remarks/>
        public PopisJazykKodType PopisJazykKod {
            get {
                return this.popisJazykKodField;
            }
            set {
                this.popisJazykKodField = value;
            }
        }
        
        /// <remarks/>
        public SekvenceType Sekvence {
            get {
                return this.sekvenceField;
            }
            set {
                this.sekvenceField = value;
            }
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.8.3928.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="urn:cz:mvcr:isoss:schemas:Integration:Messaging:v1")]
    [System.Xml.Serialization.XmlRootAttribute("SystemizaceOrganizaceNavrhPozadavekV2", Namespace="urn:cz:mvcr:isoss:schemas:Integration:Messaging:v1", IsNullable=false)]
    public partial class SystemizaceOrganizaceNavrhPozadavekV2Type {
        
        private InfoType zpravaInfoField;
        
        private SystemizaceOrganizaceNavrhDavkaType zpravaDataField;
        
        private MetadataType zpravaMetadataField;

        /// <remarks/>
        public InfoType ZpravaInfo {
            get {
                return this.zpravaInfoField;
            }
            set {
                this.zpravaInfoField = value;
            }
        }
        
        /// <remarks/>
        public SystemizaceOrganizaceNavrhDavkaType ZpravaData {
            get {
                return this.zpravaDataField;
            }
            set {
                this.zpravaDataField = value;
            }
        }
        
        /// <remarks/>
        public MetadataType ZpravaMetadata {
            get {
                return this.zpravaMetadataField;
            }
            set {
                this.zpravaMetadataField = value;
            }
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.8.3928.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(TypeName="SystemizaceOrganizaceNavrhStatusType", Namespace="urn:cz:mvcr:isoss:schemas:Integration:Messaging:v1")]
    [System.Xml.Serialization.XmlRootAttribute("SystemizaceOrganizaceNavrhStatus", Namespace="urn:cz:mvcr:isoss:schemas:Integration:Messaging:v1", IsNullable=false)]
    public partial class SystemizaceOrganizaceNavrhStatusType1 {
        
        private InfoType zpravaInfoField;
        
        private SystemizaceOrganizaceNavrhStatusDataType1 zpravaDataField;
        
        private MetadataType zpravaMetadataField;
        
        /// <remarks/>
        public InfoType ZpravaInfo {
            get {
                return this.zpravaInfoField;
            }
            set {
                this.zpravaInfoField = value;
            }
        }
        
        /// <remarks/>
        public SystemizaceOrganizaceNavrhStatusDataType1 ZpravaData {
            get {
                return this.zpravaDataField;
            }
            set {
                this.zpravaDataField = value;
            }
        }
        
        /// <remarks/>
        public MetadataType ZpravaMetadata {
            get {
                return this.zpravaMetadataField;
            }
            set {
                this.zpravaMetadataField = value;
            }
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.8.3928.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(TypeName="SystemizaceOrganizaceNavrhStatusDataType", Namespace="urn:cz:mvcr:isoss:schemas:Integration:Messaging:v1")]
    public partial class SystemizaceOrganizaceNavrhStatusDataType1 {
        
        private DavkaStatusType davkaStatusField;
        
        private IdTechnickeType davkaIdZpracovaniField;
        
        private HlaseniType hlaseniField;
        
        private SystemizaceOrganizaceNavrhVysledekType systemizaceOrganizaceNavrhVysledekField;
        
        private string idField;
        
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
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="urn:cz:mvcr:isoss:schemas:Integration:Messaging:v1")]
    [System.Xml.Serialization.XmlRootAttribute("ZamestnanecZalozeniPozadavek", Namespace="urn:cz:mvcr:isoss:schemas:Integration:Messaging:v1", IsNullable=false)]
    public partial class ZamestnanecZalozeniPozadavekType {
        
        private InfoType zpravaInfoField;
        
        private ZamestnanecZalozeniDavkaType1 zpravaDataField;
        
        private MetadataType zpravaMetadataField;
        
        /// <remarks/>
        public InfoType ZpravaInfo {
            get {
                return this.zpravaInfoField;
            }
            set {
                this.zpravaInfoField = value;
            }
        }
        
        /// <remarks/>
        public ZamestnanecZalozeniDavkaType1 ZpravaData {
            get {
                return this.zpravaDataField;
            }
            set {
                this.zpravaDataField = value;
            }
        }
        
        /// <remarks/>
        public MetadataType ZpravaMetadata {
            get {
                return this.zpravaMetadataField;
            }
            set {
                this.zpravaMetadataField = value;
            }
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.8.3928.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="urn:cz:mvcr:isoss:schemas:Integration:Messaging:v1")]
    [System.Xml.Serialization.XmlRootAttribute("ZamestnanecZalozeniPozadavekV2", Namespace="urn:cz:mvcr:isoss:schemas:Integration:Messaging:v1", IsNullable=false)]
    public partial class ZamestnanecZalozeniPozadavekV2Type {
        
        private InfoType zpravaInfoField;
        
        private ZamestnanecZalozeniDavkaType2 zpravaDataField;
        
        private MetadataType zpravaMetadataField;
        
        /// <remarks/>
        public InfoType ZpravaInfo {
            get {
                return this.zpravaInfoField;
            }
            set {
                this.zpravaInfoField = value;
            }
        }
        
        /// <remarks/>
        public ZamestnanecZalozeniDavkaType2 ZpravaData {
            get {
                return this.zpravaDataField;
            }
            set {
                this.zpravaDataField = value;
            }
        }
        
        /// <remarks/>
        public MetadataType ZpravaMetadata {
            get {
                return this.zpravaMetadataField;
            }
            set {
                this.zpravaMetadataField = value;
            }
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.8.3928.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(TypeName="ZamestnanecZalozeniStatusType", Namespace="urn:cz:mvcr:isoss:schemas:Integration:Messaging:v1")]
    [System.Xml.Serialization.XmlRootAttribute("ZamestnanecZalozeniStatus", Namespace="urn:cz:mvcr:isoss:schemas:Integration:Messaging:v1", IsNullable=false)]
    public partial class ZamestnanecZalozeniStatusType1 {
        
        private InfoType zpravaInfoField;

        private ZamestnanecZalozeniStatusDataType1 zpravaDataField;

        private MetadataType zpravaMetadataField;

        /// <remarks/>
        public InfoType ZpravaInfo {
            get {
                return this.zpravaInfoField;
            }
            set {
                this.zpravaInfoField = value;
            }
        }

        /// <remarks/>
        public ZamestnanecZalozeniStatusDataType1 ZpravaData {
            get {
                return this.zpravaDataField;
            }
            set {
                this.zpravaDataField = value;
            }
        }

        /// <remarks/>
        public MetadataType ZpravaMetadata {
            get {
                return this.zpravaMetadataField;
            }
            set {
                this.zpravaMetadataField = value;
            }
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.8.3928.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(TypeName="ZamestnanecZalozeniStatusDataType", Namespace="urn:cz:mvcr:isoss:schemas:Integration:Messaging:v1")]
    public partial class ZamestnanecZalozeniStatusDataType1 {
        
        private DavkaStatusType davkaStatusField;
        
        private IdTechnickeType davkaIdZpracovaniField;
        
        private HlaseniType hlaseniField;
        
        private string idField;
        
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
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="urn:cz:mvcr:isoss:schemas:Integration:Messaging:v1")]
    [System.Xml.Serialization.XmlRootAttribute("ZamestnanecZmenaPozadavek", Namespace="urn:cz:mvcr:isoss:schemas:Integration:Messaging:v1", IsNullable=false)]
    public partial class ZamestnanecZmenaPozadavekType {
        
        private InfoType zpravaInfoField;
        
        private ZamestnanecZmenaDavkaType1 zpravaDataField;
        
        private MetadataType zpravaMetadataField;
        
        /// <remarks/>
        public InfoType ZpravaInfo {
            get {
                return this.zpravaInfoField;
            }
            set {
                this.zpravaInfoField = value;
            }
        }
        
        /// <remarks/>
        public ZamestnanecZmenaDavkaType1 ZpravaData {
            get {
                return this.zpravaDataField;
            }
            set {
                this.zpravaDataField = value;
            }
        }
        
        /// <remarks/>
        public MetadataType ZpravaMetadata {
            get {
                return this.zpravaMetadataField;
            }
            set {
                this.zpravaMetadataField = value;
            }
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.8.3928.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="urn:cz:mvcr:isoss:schemas:Integration:Messaging:v1")]
    [System.Xml.Serialization.XmlRootAttribute("ZamestnanecZmenaPozadavekV2", Namespace="urn:cz:mvcr:isoss:schemas:Integration:Messaging:v1", IsNullable=false)]
    public partial class ZamestnanecZmenaPozadavekV2Type {
        
        private InfoType zpravaInfoField;
        
        private ZamestnanecZmenaDavkaType2 zpravaDataField;
        
        private MetadataType zpravaMetadataField;
        
        /// <remarks/>
        public InfoType ZpravaInfo {
            get {
                return this.zpravaInfoField;
            }
            set {
                this.zpravaInfoField = value;
            }
        }
        
        /// <remarks/>
        public ZamestnanecZmenaDavkaType2 ZpravaData {
            get {
                return this.zpravaDataField;
            }
            set {
                this.zpravaDataField = value;
            }
        }
        
        /// <remarks/>
        public MetadataType ZpravaMetadata {
            get {
                return this.zpravaMetadataField;
            }
            set {
                this.zpravaMetadataField = value;
            }
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.8.3928.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(TypeName="ZamestnanecZmenaStatusType", Namespace="urn:cz:mvcr:isoss:schemas:Integration:Messaging:v1")]
    [System.Xml.Serialization.XmlRootAttribute("ZamestnanecZmenaStatus", Namespace="urn:cz:mvcr:isoss:schemas:Integration:Messaging:v1", IsNullable=false)]
    public partial class ZamestnanecZmenaStatusType1 {
        
        private InfoType zpravaInfoField;

        private ZamestnanecZmenaStatusDataType1 zpravaDataField;

        private MetadataType zpravaMetadataField;

        /// <remarks/>
        public InfoType ZpravaInfo {
            get {
                return this.zpravaInfoField;
            }
            set {
                this.zpravaInfoField = value;
            }
        }

        /// <remarks/>
        public ZamestnanecZmenaStatusDataType1 ZpravaData {
            get {
                return this.zpravaDataField;
            }
            set {
                this.zpravaDataField = value;
            }
        }

        /// <remarks/>
        public MetadataType ZpravaMetadata {
            get {
                return this.zpravaMetadataField;
            }
            set {
                this.zpravaMetadataField = value;
            }
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.8.3928.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(TypeName="ZamestnanecZmenaStatusDataType", Namespace="urn:cz:mvcr:isoss:schemas:Integration:Messaging:v1")]
    public partial class ZamestnanecZmenaStatusDataType1 {
        
        private DavkaStatusType davkaStatusField;
        
        private IdTechnickeType davkaIdZpracovaniField;
        
        private HlaseniType hlaseniField;
        
        private string idField;
        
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
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="urn:cz:mvcr:isoss:schemas:Integration:Messaging:v1")]
    [System.Xml.Serialization.XmlRootAttribute("ZamestnanecVymazPozadavek", Namespace="urn:cz:mvcr:isoss:schemas:Integration:Messaging:v1", IsNullable=false)]
    public partial class ZamestnanecVymazPozadavekType {
        
        private InfoType zpravaInfoField;
        
        private ZamestnanecVymazDavkaType1 zpravaDataField;
        
        private MetadataType zpravaMetadataField;
        
        /// <remarks/>
        public InfoType ZpravaInfo {
            get {
                return this.zpravaInfoField;
            }
            set {
                this.zpravaInfoField = value;
            }
        }
        
        /// <remarks/>
        public ZamestnanecVymazDavkaType1 ZpravaData {
            get {
                return this.zpravaDataField;
            }
            set {
                this.zpravaDataField = value;
            }
        }
        
        /// <remarks/>
        public MetadataType ZpravaMetadata {
            get {
                return this.zpravaMetadataField;
            }
            set {
                this.zpravaMetadataField = value;
            }
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.8.3928.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(TypeName="ZamestnanecVymazStatusType", Namespace="urn:cz:mvcr:isoss:schemas:Integration:Messaging:v1")]
    [System.Xml.Serialization.XmlRootAttribute("ZamestnanecVymazStatus", Namespace="urn:cz:mvcr:isoss:schemas:Integration:Messaging:v1", IsNullable=false)]
    public partial class ZamestnanecVymazStatusType1 {
        
        private InfoType zpravaInfoField;
        
        private ZamestnanecVymazStatusDataType1 zpravaDataField;
        
        private MetadataType zpravaMetadataField;
        
        /// <remarks/>
        public InfoType ZpravaInfo {
            get {
                return this.zpravaInfoField;
            }
            set {
                this.zpravaInfoField = value;
            }
        }
        
        /// <remarks/>
        public ZamestnanecVymazStatusDataType1 ZpravaData {
            get {
                return this.zpravaDataField;
            }
            set {
                this.zpravaDataField = value;
            }
        }
        
        /// <remarks/>
        public MetadataType ZpravaMetadata {
            get {
                return this.zpravaMetadataField;
            }
            set {
                this.zpravaMetadataField = value;
            }
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.8.3928.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(TypeName="ZamestnanecVymazStatusDataType", Namespace="urn:cz:mvcr:isoss:schemas:Integration:Messaging:v1")]
    public partial class ZamestnanecVymazStatusDataType1 {
        
        private DavkaStatusType davkaStatusField;
        
        private IdTechnickeType davkaIdZpracovaniField;
        
        private HlaseniType hlaseniField;
        
        private string idField;
        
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
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="urn:cz:mvcr:isoss:schemas:Integration:Messaging:v1")]
    [System.Xml.Serialization.XmlRootAttribute("PrukazSluzebniCisloPozadavek", Namespace="urn:cz:mvcr:isoss:schemas:Integration:Messaging:v1", IsNullable=false)]
    public partial class PrukazSluzebniCisloPozadavekType {
        
        private InfoType zpravaInfoField;
        
        private PrukazSluzebniCisloDavkaType1 zpravaDataField;
        
        private MetadataType zpravaMetadataField;
        
        /// <remarks/>
        public InfoType ZpravaInfo {
            get {
                return this.zpravaInfoField;
            }
            set {
                this.zpravaInfoField = value;
            }
        }
        
        /// <remarks/>
        public PrukazSluzebniCisloDavkaType1 ZpravaData {
            get {
                return this.zpravaDataField;
            }
            set {
                this.zpravaDataField = value;
            }
        }
        
        /// <remarks/>
        public MetadataType ZpravaMetadata {
            get {
                return this.zpravaMetadataField;
            }
            set {
                this.zpravaMetadataField = value;
            }
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.8.3928.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(TypeName="PrukazSluzebniCisloStatusType", Namespace="urn:cz:mvcr:isoss:schemas:Integration:Messaging:v1")]
    [System.Xml.Serialization.XmlRootAttribute("PrukazSluzebniCisloStatus", Namespace="urn:cz:mvcr:isoss:schemas:Integration:Messaging:v1", IsNullable=false)]
    public partial class PrukazSluzebniCisloStatusType1 {
        
        private InfoType zpravaInfoField;
        
        private PrukazSluzebniCisloStatusDataType1 zpravaDataField;
        
        private MetadataType zpravaMetadataField;

        /// <remarks/>
        public InfoType ZpravaInfo {
            get {
                return this.zpravaInfoField;
            }
            set {
                this.zpravaInfoField = value;
            }
        }

        /// <remarks/>
        public PrukazSluzebniCisloStatusDataType1 ZpravaData {
            get {
                return this.zpravaDataField;
            }
            set {
                this.zpravaDataField = value;
            }
        }

        /// <remarks/>
        public MetadataType ZpravaMetadata {
            get {
                return this.zpravaMetadataField;
            }
            set {
                this.zpravaMetadataField = value;
            }
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.8.3928.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(TypeName="PrukazSluzebniCisloStatusDataType", Namespace="urn:cz:mvcr:isoss:schemas:Integration:Messaging:v1")]
    public partial class PrukazSluzebniCisloStatusDataType1 {
        
        private DavkaStatusType davkaStatusField;
        
        private IdTechnickeType davkaIdZpracovaniField;
        
        private HlaseniType hlaseniField;
        
        private string idField;
        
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
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="urn:cz:mvcr:isoss:schemas:Integration:Messaging:v1")]
    [System.Xml.Serialization.XmlRootAttribute("ZamestnanecPomerPracovniZalozeniPozadavek", Namespace="urn:cz:mvcr:isoss:schemas:Integration:Messaging:v1", IsNullable=false)]
    public partial class ZamestnanecPomerPracovniZalozeniPozadavekType {
        
        private InfoType zpravaInfoField;
        
        private ZamestnanecPomerPracovniZalozeniDavkaType1 zpravaDataField;
        
        private MetadataType zpravaMetadataField;
        
        /// <remarks/>
        public InfoType ZpravaInfo {
            get {
                return this.zpravaInfoField;
            }
            set {
                this.zpravaInfoField = value;
            }
        }
        
        /// <remarks/>
        public ZamestnanecPomerPracovniZalozeniDavkaType1 ZpravaData {
            get {
                return this.zpravaDataField;
            }
            set {
                this.zpravaDataField = value;
            }
        }
        
        /// <remarks/>
        public MetadataType ZpravaMetadata {
            get {
                return this.zpravaMetadataField;
            }
            set {
                this.zpravaMetadataField = value;
            }
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.8.3928.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="urn:cz:mvcr:isoss:schemas:Integration:Messaging:v1")]
    [System.Xml.Serialization.XmlRootAttribute("ZamestnanecPomerPracovniZalozeniPozadavekV2", Namespace="urn:cz:mvcr:isoss:schemas:Integration:Messaging:v1", IsNullable=false)]
    public partial class ZamestnanecPomerPracovniZalozeniPozadavekV2Type {
        
        private InfoType zpravaInfoField;
        
        private ZamestnanecPomerPracovniZalozeniDavkaType2 zpravaDataField;
        
        private MetadataType zpravaMetadataField;
        
        /// <remarks/>
        public InfoType ZpravaInfo {
            get {
                return this.zpravaInfoField;
            }
            set {
                this.zpravaInfoField = value;
            }
        }
        
        /// <remarks/>
        public ZamestnanecPomerPracovniZalozeniDavkaType2 ZpravaData {
            get {
                return this.zpravaDataField;
            }
            set {
                this.zpravaDataField = value;
            }
        }
        
        /// <remarks/>
        public MetadataType ZpravaMetadata {
            get {
                return this.zpravaMetadataField;
            }
            set {
                this.zpravaMetadataField = value;
            }
        }
    }
}
