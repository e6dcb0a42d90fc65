namespace VelreLia.VIV.Core.Service
{
    /// <summary>
    /// A Department.
    /// </summary>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "3.0.0.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.Serializable()]
    [System.Runtime.Serialization.DataContractAttribute(Name="Department", Namespace="http://www.services.example/dotnet/VIV/v1.0.0.1")]
    public class Department : object, System.Runtime.Serialization.IExtensibleDataObject, System.ComponentModel.INotifyPropertyChanged {
        
        [System.NonSerializedAttribute()]
        private System.Runtime.Serialization.ExtensionDataObject extensionDataField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private string CostCenterField;

        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private string DepartmentCodeField;

        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private string DepartmentGUIDField;

        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private int DepartmentIDField;

        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private string DepartmentNameField;

        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private string DepartmentNumberField;

        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private int DepartmentTypeIDField;

        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private string DepartmentTypeNameField;

        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private string HeadEmployeeFirstNameField;

        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private System.Nullable<int> HeadEmployeeIDField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private string HeadEmployeeLastNameField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private System.Nullable<int> HeadEmployeePersonalNumberField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private bool IsActiveField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private System.Nullable<int> SuperiorDepartmentIDField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private string SuperiorDepartmentNameField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private string SuperiorDepartmentNumberField;
        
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
        /// Gets or sets the CostCenter
        /// </summary>
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string CostCenter {
            get {
                return this.CostCenterField;
            }
            set {
                if ((object.ReferenceEquals(this.CostCenterField, value) != true)) {
                    this.CostCenterField = value;
                    this.RaisePropertyChanged("CostCenter");
                }
            }
        }
        
        /// <summary>
        /// Gets or sets the DepartmentCode
        /// </summary>
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string DepartmentCode {
            get {
                return this.DepartmentCodeField;
            }
            set {
                if ((object.ReferenceEquals(this.DepartmentCodeField, value) != true)) {
                    this.DepartmentCodeField = value;
                    this.RaisePropertyChanged("DepartmentCode");
                }
            }
        }
        
        /// <summary>
        /// Gets or sets the DepartmentGUID
        /// </summary>
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string DepartmentGUID {
            get {
                return this.DepartmentGUIDField;
            }
            set {
                if ((object.ReferenceEquals(this.DepartmentGUIDField, value) != true)) {
                    this.DepartmentGUIDField = value;
                    this.RaisePropertyChanged("DepartmentGUID");
                }
            }
        }
        
        /// <summary>
        /// Gets or sets the DepartmentID
        /// </summary>
        [System.Runtime.Serialization.DataMemberAttribute()]
        public int DepartmentID {
            get {
                return this.DepartmentIDField;
            }
            set {
                if ((DepartmentIDField.Equals(value) != true)) {
                    this.DepartmentIDField = value;
                    this.RaisePropertyChanged("DepartmentID");
                }
            }
        }
        
        /// <summary>
        /// Gets or sets the DepartmentName
        /// </summary>
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string DepartmentName {
            get {
                return this.DepartmentNameField;
            }
            set {
                if ((object.ReferenceEquals(this.DepartmentNameField, value) != true)) {
                    this.DepartmentNameField = value;
                    this.RaisePropertyChanged("DepartmentName");
                }
            }
        }
        
        /// <summary>
        /// Gets or sets the DepartmentNumber
        /// </summary>
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string DepartmentNumber {
            get {
                return this.DepartmentNumberField;
            }
            set {
                if ((object.ReferenceEquals(this.DepartmentNumberField, value) != true)) {
                    this.DepartmentNumberField = value;
                    this.RaisePropertyChanged("DepartmentNumber");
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
        /// Gets or sets the HeadEmployeeFirstName
        /// </summary>
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string HeadEmployeeFirstName {
            get {
                return this.HeadEmployeeFirstNameField;
            }
            set {
                if ((object.ReferenceEquals(this.HeadEmployeeFirstNameField, value) != true)) {
                    this.HeadEmployeeFirstNameField = value;
                    this.RaisePropertyChanged("HeadEmployeeFirstName");
                }
            }
        }
        
        /// <summary>
        /// Gets or sets the HeadEmployeeID
        /// </summary>
        [System.Runtime.Serialization.DataMemberAttribute()]
        public System.Nullable<int> HeadEmployeeID {
            get {
                return this.HeadEmployeeIDField;
            }
            set {
                if ((this.HeadEmployeeIDField.Equals(value) != true)) {
                    this.HeadEmployeeIDField = value;
                    this.RaisePropertyChanged("HeadEmployeeID");
                }
            }
        }
        
        /// <summary>
        /// Gets or sets the HeadEmployeeLastName
        /// </summary>
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string HeadEmployeeLastName {
            get {
                return this.HeadEmployeeLastNameField;
            }
            set {
                if ((object.ReferenceEquals(this.HeadEmployeeLastNameField, value) != true)) {
                    this.HeadEmployeeLastNameField = value;
                    this.RaisePropertyChanged("HeadEmployeeLastName");
                }
            }
        }
        
        /// <summary>
        /// Gets or sets the HeadEmployeePersonalNumber
        /// </summary>
        [System.Runtime.Serialization.DataMemberAttribute()]
        public System.Nullable<int> HeadEmployeePersonalNumber {
            get {
                return this.HeadEmployeePersonalNumberField;
            }
            set {
                if ((this.HeadEmployeePersonalNumberField.Equals(value) != true)) {
                    this.HeadEmployeePersonalNumberField = value;
                    this.RaisePropertyChanged("HeadEmployeePersonalNumber");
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
        
        /// <summary>
        /// Gets or sets the SuperiorDepartmentID
        /// </summary>
        [System.Runtime.Serialization.DataMemberAttribute()]
        public System.Nullable<int> SuperiorDepartmentID {
            get {
                return this.SuperiorDepartmentIDField;
            }
            set {
                if ((this.SuperiorDepartmentIDField.Equals(value) != true)) {
                    this.SuperiorDepartmentIDField = value;
                    this.RaisePropertyChanged("SuperiorDepartmentID");
                }
            }
        }
        
        /// <summary>
        /// Gets or sets the SuperiorDepartmentName
        /// </summary>
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string SuperiorDepartmentName {
            get {
                return this.SuperiorDepartmentNameField;
            }
            set {
                if ((object.ReferenceEquals(this.SuperiorDepartmentNameField, value) != true)) {
                    this.SuperiorDepartmentNameField = value;
                    this.RaisePropertyChanged("SuperiorDepartmentName");
                }
            }
        }
        
        /// <summary>
        /// Gets or sets the SuperiorDepartmentNumber
        /// </summary>
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string SuperiorDepartmentNumber {
            get {
                return this.SuperiorDepartmentNumberField;
            }
            set {
                if ((object.ReferenceEquals(this.SuperiorDepartmentNumberField, value) != true)) {
                    this.SuperiorDepartmentNumberField = value;
                    this.RaisePropertyChanged("SuperiorDepartmentNumber");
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
