namespace AlriDor.Prenosy.ISoSS {
	/// <remarks/>
	[System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.8.3928.0")]
	[System.SerializableAttribute()]
	[System.Diagnostics.DebuggerStepThroughAttribute()]
	[System.ComponentModel.DesignerCategoryAttribute("code")]
	[System.Xml.Serialization.XmlTypeAttribute(Namespace="urn:cz:mvcr:isoss:schemas:Common:v1")]
	public partial class IdType : IdentifikatorType {
	}
	
	/// <remarks/>
	[System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.8.3928.0")]
	[System.SerializableAttribute()]
	[System.Diagnostics.DebuggerStepThroughAttribute()]
	[System.ComponentModel.DesignerCategoryAttribute("code")]
	[System.Xml.Serialization.XmlTypeAttribute(Namespace="urn:cz:mvcr:isoss:schemas:Common:v1")]
	[System.Xml.Serialization.XmlRootAttribute("SouborInfo", Namespace="urn:cz:mvcr:isoss:schemas:Integration:File:v1", IsNullable=false)]
	public partial class InfoType {
		
		private IdType idField;
		
		private IdType referenceIdField;
		
		private DatumCasType datumCasField;
		
		private OvmInfoType ovmInfoField;
		
		private SekvenceType sekvenceField;
		
		private ZpracovaniNotifikaceType zpracovaniNotifikaceField;
		
		/// <remarks/>
		public IdType Id {
			get {
				return this.idField;
			}
			set {
				this.idField = value;
			}
		}
		
		/// <remarks/>
		public IdType ReferenceId {
			get {
				return this.referenceIdField;
			}
			set {
				this.referenceIdField = value;
			}
		}
		
		/// <remarks/>
		public DatumCasType DatumCas {
			get {
				return this.datumCasField;
			}
			set {
				this.datumCasField = value;
			}
		}
		
		/// <remarks/>
		public OvmInfoType OvmInfo {
			get {
				return this.ovmInfoField;
			}
			set {
				this.ovmInfoField = value;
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
		
		/// <remarks/>
		public ZpracovaniNotifikaceType ZpracovaniNotifikace {
			get {
				return this.zpracovaniNotifikaceField;
			}
			set {
				this.zpracovaniNotifikaceField = value;
			}
		}
	}
}
