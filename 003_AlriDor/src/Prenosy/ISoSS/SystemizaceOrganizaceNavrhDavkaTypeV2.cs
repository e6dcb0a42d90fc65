namespace AlriDor.Prenosy.ISoSS {
	/// <remarks/>
	[System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.8.3928.0")]
	[System.SerializableAttribute()]
	[System.Diagnostics.DebuggerStepThroughAttribute()]
	[System.ComponentModel.DesignerCategoryAttribute("code")]
	[System.Xml.Serialization.XmlTypeAttribute(Namespace="urn:cz:mvcr:isoss:schemas:Integration:File:v1")]
	[System.Xml.Serialization.XmlRootAttribute("SystemizaceOrganizaceNavrhDavkaV2", Namespace="urn:cz:mvcr:isoss:schemas:Integration:File:v1", IsNullable=false)]
	public partial class SystemizaceOrganizaceNavrhDavkaTypeV2 {
		
		private InfoType souborInfoField;
		
		private SystemizaceOrganizaceNavrhDavkaType souborDataField;
		
		private MetadataType souborMetadataField;
		
		/// <remarks/>
		public InfoType SouborInfo {
			get {
				return this.souborInfoField;
			}
			set {
				this.souborInfoField = value;
			}
		}
		
		/// <remarks/>
		public SystemizaceOrganizaceNavrhDavkaType SouborData {
			get {
				return this.souborDataField;
			}
			set {
				this.souborDataField = value;
			}
		}
		
		/// <remarks/>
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
