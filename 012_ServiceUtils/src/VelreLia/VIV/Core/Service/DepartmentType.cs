namespace VelreLia.VIV.Core.Service
{
    /// <summary>
    /// A DepartmentType.
    /// </summary>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "3.0.0.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.Serializable()]
    [System.Runtime.Serialization.DataContractAttribute(Name="DepartmentType", Namespace="http://www.services.example/dotnet/VIV/v1.0.0.1")]
    public class DepartmentType : object, System.Runtime.Serialization.IExtensibleDataObject, System.ComponentModel.INotifyPropertyChanged {
        
        [System.NonSerializedAttribute()]
        private System.Runtime.Serialization.ExtensionDataObject extensionDataField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private int DepartmentLevelField;

        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private int DepartmentTypeIDField;

        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private string DepartmentTypeNameField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private bool IsActiveField;
        
        /// <summary>
        /// Gets or sets the extension data object
        /// </summary>
        public System.Runtime.Serialization.ExtensionDataObject ExtensionData {
            get {
                return this.extensionDataField;
            }
            set {
                this.extensionDataField = value;
            }
        }
        
        /// <summary>
        /// Gets or sets the DepartmentLevel
        /// </summary>
        [System.Runtime.Serialization.DataMemberAttribute()]
        public int DepartmentLevel {
            get {
                return this.DepartmentLevelField;
            }
            set {
                if ((DepartmentLevelField.Equals(value) != true)) {
                    this.DepartmentLevelField = value;
                    this.RaisePropertyChanged("DepartmentLevel");
                }
            }
        }
        
        /// <summary>
        /// Gets or sets the DepartmentTypeID
        /// </summary>
        [System.Runtime.Serialization.DataMemberAttribute()]
        public int DepartmentTypeID {
            get {
                return this.DepartmentTypeIDField;
            }
            set {
                if ((DepartmentTypeIDField.Equals(value) != true)) {
                    this.DepartmentTypeIDField = value;
                    this.RaisePropertyChanged("DepartmentTypeID");
                }
            }
        }
        
        /// <summary>
        /// Gets or sets the DepartmentTypeName
        /// </summary>
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string DepartmentTypeName {
            get {
                return this.DepartmentTypeNameField;
            }
            set {
                if ((object.ReferenceEquals(this.DepartmentTypeNameField, value) != true)) {
                    this.DepartmentTypeNameField = value;
                    this.RaisePropertyChanged("DepartmentTypeName");
                }
            }
        }
        
        /// <summary>
        /// Gets or sets the IsActive
        /// </summary>
        [System.Runtime.Serialization.DataMemberAttribute()]
        public bool IsActive {
            get {
                return this.IsActiveField;
            }
            set {
                if ((IsActiveField.Equals(value) != true)) {
                    this.IsActiveField = value;
                    this.RaisePropertyChanged("IsActive");
                }
            }
        }
        
        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

        protected void RaisePropertyChanged(string propertyName) {
            System.ComponentModel.PropertyChangedEventHandler propertyChanged = this.PropertyChanged;
            if ((propertyChanged != null)) {
                propertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
            }
        }
    }
}
