namespace VelreLia.VIV.Core.Service
{
    /// <summary>
    /// DepartmentTypeSearchCriteria
    /// </summary>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "3.0.0.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.Serializable()]
    [System.Runtime.Serialization.DataContractAttribute(Name="DepartmentTypeSearchCriteria", Namespace="http://www.services.example/dotnet/VIV/v1.0.0.1")]
    public class DepartmentTypeSearchCriteria : object, System.Runtime.Serialization.IExtensibleDataObject, System.ComponentModel.INotifyPropertyChanged {
        
        [System.NonSerializedAttribute()]
        private System.Runtime.Serialization.ExtensionDataObject extensionDataField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private bool ByDepartmentLevelField;

        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private bool ByDepartmentTypeIDField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private int DepartmentLevelField;

        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private int DepartmentTypeIDField;

        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private bool IncludeDeletedField;
        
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
        /// Gets or sets the ByDepartmentLevel
        /// </summary>
        [System.Runtime.Serialization.DataMemberAttribute()]
        public bool ByDepartmentLevel {
            get {
                return this.ByDepartmentLevelField;
            }
            set {
                if ((ByDepartmentLevelField.Equals(value) != true)) {
                    this.ByDepartmentLevelField = value;
                    this.RaisePropertyChanged("ByDepartmentLevel");
                }
            }
        }
        
        /// <summary>
        /// Gets or sets the ByDepartmentTypeID
        /// </summary>
        [System.Runtime.Serialization.DataMemberAttribute()]
        public bool ByDepartmentTypeID {
            get {
                return this.ByDepartmentTypeIDField;
            }
            set {
                if ((ByDepartmentTypeIDField.Equals(value) != true)) {
                    this.ByDepartmentTypeIDField = value;
                    this.RaisePropertyChanged("ByDepartmentTypeID");
                }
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
        /// Gets or sets the IncludeDeleted
        /// </summary>
        [System.Runtime.Serialization.DataMemberAttribute()]
        public bool IncludeDeleted {
            get {
                return this.IncludeDeletedField;
            }
            set {
                if ((IncludeDeletedField.Equals(value) != true)) {
                    this.IncludeDeletedField = value;
                    this.RaisePropertyChanged("IncludeDeleted");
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
