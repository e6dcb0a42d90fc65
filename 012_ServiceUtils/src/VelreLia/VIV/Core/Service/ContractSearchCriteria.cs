namespace VelreLia.VIV.Core.Service
{
    /// <summary>
    /// ContractSearchCriteria
    /// </summary>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "3.0.0.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.Serializable()]
    [System.Runtime.Serialization.DataContractAttribute(Name="ContractSearchCriteria", Namespace="http://www.services.example/dotnet/VIV/v1.0.0.1")]
    public class ContractSearchCriteria : object, System.Runtime.Serialization.IExtensibleDataObject, System.ComponentModel.INotifyPropertyChanged {
        
        [System.NonSerializedAttribute()]
        private System.Runtime.Serialization.ExtensionDataObject extensionDataField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private bool ByContractDateFromField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private bool ByContractDateToField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private bool ByContractIDField;

        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private bool ByContractNumberField;

        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private bool ByContractTypeIDField;

        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private bool ByDepartmentIDField;

        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private bool ByDismissDateFromField;

        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private bool ByDismissDateToField;

        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private bool ByEmployeeIDField;

        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private bool ByJobTitleIDField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private bool ByProbationTermField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private bool ByWorkLoadTypeIDField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private System.DateTime ContractDateFromField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private System.DateTime ContractDateToField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private int ContractIDField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private int ContractNumberField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private int ContractTypeIDField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private int DepartmentIDField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private System.DateTime DismissDateFromField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private System.DateTime DismissDateToField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private int EmployeeIDField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private bool IncludeDeletedField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private int JobTitleIDField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private System.Nullable<int> ProbationTermField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private int WorkLoadTypeIDField;
        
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
        /// Gets or sets the ByContractDateFrom
        /// </summary>
        [System.Runtime.Serialization.DataMemberAttribute()]
        public bool ByContractDateFrom {
            get {
                return this.ByContractDateFromField;
            }
            set {
                if ((ByContractDateFromField.Equals(value) != true)) {
                    this.ByContractDateFromField = value;
                    this.RaisePropertyChanged("ByContractDateFrom");
                }
            }
        }
        
        /// <summary>
        /// Gets or sets the ByContractDateTo
        /// </summary>
        [System.Runtime.Serialization.DataMemberAttribute()]
        public bool ByContractDateTo {
            get {
                return this.ByContractDateToField;
            }
            set {
                if ((ByContractDateToField.Equals(value) != true)) {
                    this.ByContractDateToField = value;
                    this.RaisePropertyChanged("ByContractDateTo");
                }
            }
        }
        
        /// <summary>
        /// Gets or sets the ByContractID
        /// </summary>
        [System.Runtime.Serialization.DataMemberAttribute()]
        public bool ByContractID {
            get {
                return this.ByContractIDField;
            }
            set {
                if ((ByContractIDField.Equals(value) != true)) {
                    this.ByContractIDField = value;
                    this.RaisePropertyChanged("ByContractID");
                }
            }
        }
        
        /// <summary>
        /// Gets or sets the ByContractNumber
        /// </summary>
        [System.Runtime.Serialization.DataMemberAttribute()]
        public bool ByContractNumber {
            get {
                return this.ByContractNumberField;
            }
            set {
                if ((ByContractNumberField.Equals(value) != true)) {
                    this.ByContractNumberField = value;
                    this.RaisePropertyChanged("ByContractNumber");
                }
            }
        }
        
        /// <summary>
        /// Gets or sets the ByContractTypeID
        /// </summary>
        [System.Runtime.Serialization.DataMemberAttribute()]
        public bool ByContractTypeID {
            get {
                return this.ByContractTypeIDField;
            }
            set {
                if ((ByContractTypeIDField.Equals(value) != true)) {
                    this.ByContractTypeIDField = value;
                    this.RaisePropertyChanged("ByContractTypeID");
                }
            }
        }
        
        /// <summary>
        /// Gets or sets the ByDepartmentID
        /// </summary>
        [System.Runtime.Serialization.DataMemberAttribute()]
        public bool ByDepartmentID {
            get {
                return this.ByDepartmentIDField;
            }
            set {
                if ((ByDepartmentIDField.Equals(value) != true)) {
                    this.ByDepartmentIDField = value;
                    this.RaisePropertyChanged("ByDepartmentID");
                }
            }
        }
        
        /// <summary>
        /// Gets or sets the ByDismissDateFrom
        /// </summary>
        [System.Runtime.Serialization.DataMemberAttribute()]
        public bool ByDismissDateFrom {
            get {
                return this.ByDismissDateFromField;
            }
            set {
                if ((ByDismissDateFromField.Equals(value) != true)) {
                    this.ByDismissDateFromField = value;
                    this.RaisePropertyChanged("ByDismissDateFrom");
                }
            }
        }
        
        /// <summary>
        /// Gets or sets the ByDismissDateTo
        /// </summary>
        [System.Runtime.Serialization.DataMemberAttribute()]
        public bool ByDismissDateTo {
            get {
                return this.ByDismissDateToField;
            }
            set {
                if ((ByDismissDateToField.Equals(value) != true)) {
                    this.ByDismissDateToField = value;
                    this.RaisePropertyChanged("ByDismissDateTo");
                }
            }
        }
        
        /// <summary>
        /// Gets or sets the ByEmployeeID
        /// </summary>
        [System.Runtime.Serialization.DataMemberAttribute()]
        public bool ByEmployeeID {
            get {
                return this.ByEmployeeIDField;
            }
            set {
                if ((ByEmployeeIDField.Equals(value) != true)) {
                    this.ByEmployeeIDField = value;
                    this.RaisePropertyChanged("ByEmployeeID");
                }
            }
        }
        
        /// <summary>
        /// Gets or sets the ByJobTitleID
        /// </summary>
        [System.Runtime.Serialization.DataMemberAttribute()]
        public bool ByJobTitleID {
            get {
                return this.ByJobTitleIDField;
            }
            set {
                if ((ByJobTitleIDField.Equals(value) != true)) {
                    this.ByJobTitleIDField = value;
                    this.RaisePropertyChanged("ByJobTitleID");
                }
            }
        }
        
        /// <summary>
        /// Gets or sets the ByProbationTerm
        /// </summary>
        [System.Runtime.Serialization.DataMemberAttribute()]
        public bool ByProbationTerm {
            get {
                return this.ByProbationTermField;
            }
            set {
                if ((ByProbationTermField.Equals(value) != true)) {
                    this.ByProbationTermField = value;
                    this.RaisePropertyChanged("ByProbationTerm");
                }
            }
        }
        
        /// <summary>
        /// Gets or sets the ByWorkLoadTypeID
        /// </summary>
        [System.Runtime.Serialization.DataMemberAttribute()]
        public bool ByWorkLoadTypeID {
            get {
                return this.ByWorkLoadTypeIDField;
            }
            set {
                if ((ByWorkLoadTypeIDField.Equals(value) != true)) {
                    this.ByWorkLoadTypeIDField = value;
                    this.RaisePropertyChanged("ByWorkLoadTypeID");
                }
            }
        }
        
        /// <summary>
        /// Gets or sets the ContractDateFrom
        /// </summary>
        [System.Runtime.Serialization.DataMemberAttribute()]
        public System.DateTime ContractDateFrom {
            get {
                return this.ContractDateFromField;
            }
            set {
                if ((ContractDateFromField.Equals(value) != true)) {
                    this.ContractDateFromField = value;
                    this.RaisePropertyChanged("ContractDateFrom");
                }
            }
        }
        
        /// <summary>
        /// Gets or sets the ContractDateTo
        /// </summary>
        [System.Runtime.Serialization.DataMemberAttribute()]
        public System.DateTime ContractDateTo {
            get {
                return this.ContractDateToField;
            }
            set {
                if ((ContractDateToField.Equals(value) != true)) {
                    this.ContractDateToField = value;
                    this.RaisePropertyChanged("ContractDateTo");
                }
            }
        }
        
        /// <summary>
        /// Gets or sets the ContractID
        /// </summary>
        [System.Runtime.Serialization.DataMemberAttribute()]
        public int ContractID {
            get {
                return this.ContractIDField;
            }
            set {
                if ((ContractIDField.Equals(value) != true)) {
                    this.ContractIDField = value;
                    this.RaisePropertyChanged("ContractID");
                }
            }
        }
        
        /// <summary>
        /// Gets or sets the ContractNumber
        /// </summary>
        [System.Runtime.Serialization.DataMemberAttribute()]
        public int ContractNumber {
            get {
                return this.ContractNumberField;
            }
            set {
                if ((ContractNumberField.Equals(value) != true)) {
                    this.ContractNumberField = value;
                    this.RaisePropertyChanged("ContractNumber");
                }
            }
        }
        
        /// <summary>
        /// Gets or sets the ContractTypeID
        /// </summary>
        [System.Runtime.Serialization.DataMemberAttribute()]
        public int ContractTypeID {
            get {
                return this.ContractTypeIDField;
            }
            set {
                if ((ContractTypeIDField.Equals(value) != true)) {
                    this.ContractTypeIDField = value;
                    this.RaisePropertyChanged("ContractTypeID");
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
        /// Gets or sets the DismissDateFrom
        /// </summary>
        [System.Runtime.Serialization.DataMemberAttribute()]
        public System.DateTime DismissDateFrom {
            get {
                return this.DismissDateFromField;
            }
            set {
                if ((DismissDateFromField.Equals(value) != true)) {
                    this.DismissDateFromField = value;
                    this.RaisePropertyChanged("DismissDateFrom");
                }
            }
        }
        
        /// <summary>
        /// Gets or sets the DismissDateTo
        /// </summary>
        [System.Runtime.Serialization.DataMemberAttribute()]
        public System.DateTime DismissDateTo {
            get {
                return this.DismissDateToField;
            }
            set {
                if ((DismissDateToField.Equals(value) != true)) {
                    this.DismissDateToField = value;
                    this.RaisePropertyChanged("DismissDateTo");
                }
            }
        }
        
        /// <summary>
        /// Gets or sets the EmployeeID
        /// </summary>
        [System.Runtime.Serialization.DataMemberAttribute()]
        public int EmployeeID {
            get {
                return this.EmployeeIDField;
            }
            set {
                if ((EmployeeIDField.Equals(value) != true)) {
                    this.EmployeeIDField = value;
                    this.RaisePropertyChanged("EmployeeID");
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
        
        /// <summary>
        /// Gets or sets the JobTitleID
        /// </summary>
        [System.Runtime.Serialization.DataMemberAttribute()]
        public int JobTitleID {
            get {
                return this.JobTitleIDField;
            }
            set {
                if ((JobTitleIDField.Equals(value) != true)) {
                    this.JobTitleIDField = value;
                    this.RaisePropertyChanged("JobTitleID");
                }
            }
        }
        
        /// <summary>
        /// Gets or sets the ProbationTerm
        /// </summary>
        [System.Runtime.Serialization.DataMemberAttribute()]
        public System.Nullable<int> ProbationTerm {
            get {
                return this.ProbationTermField;
            }
            set {
                if ((this.ProbationTermField.Equals(value) != true)) {
                    this.ProbationTermField = value;
                    this.RaisePropertyChanged("ProbationTerm");
                }
            }
        }
        
        /// <summary>
        /// Gets or sets the WorkLoadTypeID
        /// </summary>
        [System.Runtime.Serialization.DataMemberAttribute()]
        public int WorkLoadTypeID {
            get {
                return this.WorkLoadTypeIDField;
            }
            set {
                if ((WorkLoadTypeIDField.Equals(value) != true)) {
                    this.WorkLoadTypeIDField = value;
                    this.RaisePropertyChanged("WorkLoadTypeID");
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
