namespace PeldaTro.ServiceReference_AX
{
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.Runtime.Serialization.DataContractAttribute(Name="CallContext", Namespace="http://schemas.microsoft.com/dynamics/2010/01/datacontracts")]
    public class CallContext : object, System.Runtime.Serialization.IExtensibleDataObject, System.ComponentModel.INotifyPropertyChanged {
        
        [System.NonSerializedAttribute()]
        private System.Runtime.Serialization.ExtensionDataObject extensionDataField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private string CompanyField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private string LanguageField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private string LogonAsUserField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private string MessageIdField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private string PartitionKeyField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private System.Collections.Generic.Dictionary<string, string> PropertyBagField;
        
        [global::System.ComponentModel.BrowsableAttribute(false)]
        public System.Runtime.Serialization.ExtensionDataObject ExtensionData {
            get {
                return this.extensionDataField;
            }
            set {
                this.extensionDataField = value;
            }
        }

        [System.Runtime.Serialization.DataMemberAttribute()]
        public string Company {
            get {
                return this.CompanyField;
            }
            set {
                if ((object.ReferenceEquals(this.CompanyField, value) != true)) {
                    this.CompanyField = value;
                    this.RaisePropertyChanged("Company");
                }
            }
        }

        [System.Runtime.Serialization.DataMemberAttribute()]
        public string Language {
            get {
                return this.LanguageField;
            }
            set {
                if ((object.ReferenceEquals(this.LanguageField, value) != true)) {
                    this.LanguageField = value;
                    this.RaisePropertyChanged("Language");
                }
            }
        }

        [System.Runtime.Serialization.DataMemberAttribute()]
        public string LogonAsUser {
            get {
                return this.LogonAsUserField;
            }
            set {
                if ((object.ReferenceEquals(this.LogonAsUserField, value) != true)) {
                    this.LogonAsUserField = value;
                    this.RaisePropertyChanged("LogonAsUser");
                }
            }
        }

        [System.Runtime.Serialization.DataMemberAttribute()]
        public string MessageId {
            get {
                return this.MessageIdField;
            }
            set {
                if ((object.ReferenceEquals(this.MessageIdField, value) != true)) {
                    this.MessageIdField = value;
                    this.RaisePropertyChanged("MessageId");
                }
            }
        }

        [System.Runtime.Serialization.DataMemberAttribute()]
        public string PartitionKey {
            get {
                return this.PartitionKeyField;
            }
            set {
                if ((object.ReferenceEquals(this.PartitionKeyField, value) != true)) {
                    this.PartitionKeyField = value;
                    this.RaisePropertyChanged("PartitionKey");
                }
            }
        }

        [System.Runtime.Serialization.DataMemberAttribute()]
        public System.Collections.Generic.Dictionary<string, string> PropertyBag {
            get {
                return this.PropertyBagField;
            }
            set {
                if ((object.ReferenceEquals(this.PropertyBagField, value) != true)) {
                    this.PropertyBagField = value;
                    this.RaisePropertyChanged("PropertyBag");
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

    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.Runtime.Serialization.KnownTypeAttribute(typeof(AdresaPobytu))]
    [System.Runtime.Serialization.KnownTypeAttribute(typeof(DatumACasZmeny))]
    [System.Runtime.Serialization.KnownTypeAttribute(typeof(Vyneti))]
    [System.Runtime.Serialization.KnownTypeAttribute(typeof(ResponsePagedList))]
    [System.Runtime.Serialization.KnownTypeAttribute(typeof(Chyba))]
    [System.Runtime.Serialization.KnownTypeAttribute(typeof(RequestFullPagedList))]
    [System.Runtime.Serialization.DataContractAttribute(Name="XppObjectBase", Namespace="http://schemas.datacontract.org/2004/07/Microsoft.Dynamics.Ax.Xpp")]
    public class XppObjectBase : object, System.Runtime.Serialization.IExtensibleDataObject, System.ComponentModel.INotifyPropertyChanged {
        
        [System.NonSerializedAttribute()]
        private System.Runtime.Serialization.ExtensionDataObject extensionDataField;
        
        [global::System.ComponentModel.BrowsableAttribute(false)]
        public System.Runtime.Serialization.ExtensionDataObject ExtensionData {
            get {
                return this.extensionDataField;
            }
            set {
                this.extensionDataField = value;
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

    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.Runtime.Serialization.DataContractAttribute(Name="AdresaPobytu", Namespace="http://schemas.datacontract.org/2004/07/Dynamics.Ax.Application")]
    public class AdresaPobytu : XppObjectBase {
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private DatumACasZmeny AdresaPosledniZmenaField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private string MestoField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private string PSCField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private string StatKodField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private string UliceField;
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public DatumACasZmeny AdresaPosledniZmena {
            get {
                return this.AdresaPosledniZmenaField;
            }
            set {
                if ((object.ReferenceEquals(this.AdresaPosledniZmenaField, value) != true)) {
                    this.AdresaPosledniZmenaField = value;
                    this.RaisePropertyChanged("AdresaPosledniZmena");
                }
            }
        }

        [System.Runtime.Serialization.DataMemberAttribute()]
        public string Mesto {
            get {
                return this.MestoField;
            }
            set {
                if ((object.ReferenceEquals(this.MestoField, value) != true)) {
                    this.MestoField = value;
                    this.RaisePropertyChanged("Mesto");
                }
            }
        }

        [System.Runtime.Serialization.DataMemberAttribute()]
        public string PSC {
            get {
                return this.PSCField;
            }
            set {
                if ((object.ReferenceEquals(this.PSCField, value) != true)) {
                    this.PSCField = value;
                    this.RaisePropertyChanged("PSC");
                }
            }
        }

        [System.Runtime.Serialization.DataMemberAttribute()]
        public string StatKod {
            get {
                return this.StatKodField;
            }
            set {
                if ((object.ReferenceEquals(this.StatKodField, value) != true)) {
                    this.StatKodField = value;
                    this.RaisePropertyChanged("StatKod");
                }
            }
        }

        [System.Runtime.Serialization.DataMemberAttribute()]
        public string Ulice {
            get {
                return this.UliceField;
            }
            set {
                if ((object.ReferenceEquals(this.UliceField, value) != true)) {
                    this.UliceField = value;
                    this.RaisePropertyChanged("Ulice");
                }
            }
        }
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.Runtime.Serialization.DataContractAttribute(Name="DatumACasZmeny", Namespace="http://schemas.datacontract.org/2004/07/Dynamics.Ax.Application")]
    public class DatumACasZmeny : XppObjectBase {
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private string DatumACasZmenyMemberField;
        
        [System.Runtime.Serialization.DataMemberAttribute(Name="DatumACasZmeny")]
        public string DatumACasZmenyMember {
            get {
                return this.DatumACasZmenyMemberField;
            }
            set {
                if ((object.ReferenceEquals(this.DatumACasZmenyMemberField, value) != true)) {
                    this.DatumACasZmenyMemberField = value;
                    this.RaisePropertyChanged("DatumACasZmenyMember");
                }
            }
        }
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.Runtime.Serialization.DataContractAttribute(Name="Vyneti", Namespace="http://schemas.datacontract.org/2004/07/Dynamics.Ax.Application")]
    public class Vyneti : XppObjectBase {
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private string DuvodKodField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private string DuvodNazevField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private string PlatnostDoField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private string PlatnostOdField;
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string DuvodKod {
            get {
                return this.DuvodKodField;
            }
            set {
                if ((object.ReferenceEquals(this.DuvodKodField, value) != true)) {
                    this.DuvodKodField = value;
                    this.RaisePropertyChanged("DuvodKod");
                }
            }
        }

        [System.Runtime.Serialization.DataMemberAttribute()]
        public string DuvodNazev {
            get {
                return this.DuvodNazevField;
            }
            set {
                if ((object.ReferenceEquals(this.DuvodNazevField, value) != true)) {
                    this.DuvodNazevField = value;
                    this.RaisePropertyChanged("DuvodNazev");
                }
            }
        }

        [System.Runtime.Serialization.DataMemberAttribute()]
        public string PlatnostDo {
            get {
                return this.PlatnostDoField;
            }
            set {
                if ((object.ReferenceEquals(this.PlatnostDoField, value) != true)) {
                    this.PlatnostDoField = value;
                    this.RaisePropertyChanged("PlatnostDo");
                }
            }
        }

        [System.Runtime.Serialization.DataMemberAttribute()]
        public string PlatnostOd {
            get {
                return this.PlatnostOdField;
            }
            set {
                if ((object.ReferenceEquals(this.PlatnostOdField, value) != true)) {
                    this.PlatnostOdField = value;
                    this.RaisePropertyChanged("PlatnostOd");
                }
            }
        }
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.Runtime.Serialization.DataContractAttribute(Name="ResponsePagedList", Namespace="http://schemas.datacontract.org/2004/07/Dynamics.Ax.Application")]
    public class ResponsePagedList : XppObjectBase {
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private string REQUEST_IDField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private Chyba[] SeznamChybField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private string VysledekResponseField;
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string REQUEST_ID {
            get {
                return this.REQUEST_IDField;
            }
            set {
                if ((object.ReferenceEquals(this.REQUEST_IDField, value) != true)) {
                    this.REQUEST_IDField = value;
                    this.RaisePropertyChanged("REQUEST_ID");
                }
            }
        }

        [System.Runtime.Serialization.DataMemberAttribute()]
        public Chyba[] SeznamChyb {
            get {
                return this.SeznamChybField;
            }
            set {
                if ((object.ReferenceEquals(this.SeznamChybField, value) != true)) {
                    this.SeznamChybField = value;
                    this.RaisePropertyChanged("SeznamChyb");
                }
            }
        }

        [System.Runtime.Serialization.DataMemberAttribute()]
        public string VysledekResponse {
            get {
                return this.VysledekResponseField;
            }
            set {
                if ((object.ReferenceEquals(this.VysledekResponseField, value) != true)) {
                    this.VysledekResponseField = value;
                    this.RaisePropertyChanged("VysledekResponse");
                }
            }
        }
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.Runtime.Serialization.DataContractAttribute(Name="Chyba", Namespace="http://schemas.datacontract.org/2004/07/Dynamics.Ax.Application")]
    public class Chyba : XppObjectBase {
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private string ChybaKodField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private string ChybaPopisField;
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string ChybaKod {
            get {
                return this.ChybaKodField;
            }
            set {
                if ((object.ReferenceEquals(this.ChybaKodField, value) != true)) {
                    this.ChybaKodField = value;
                    this.RaisePropertyChanged("ChybaKod");
                }
            }
        }

        [System.Runtime.Serialization.DataMemberAttribute()]
        public string ChybaPopis {
            get {
                return this.ChybaPopisField;
            }
            set {
                if ((object.ReferenceEquals(this.ChybaPopisField, value) != true)) {
                    this.ChybaPopisField = value;
                    this.RaisePropertyChanged("ChybaPopis");
                }
            }
        }
    }
}
