namespace TCarsWS2 {
    using System;
    using System.Diagnostics;
    using System.Xml.Serialization;
    using System.Xml.Schema;
    using System.ComponentModel;
    
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.8.9037.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.SoapTypeAttribute(Namespace="http://webservice.t-cars.cz/soap/TCarsWebService")]
    public class tLoginData : object, System.ComponentModel.INotifyPropertyChanged {
        private string cisloSmlouvyField;
        private string jmenoField;
        private string hesloField;
        public string cisloSmlouvy {
            get {
                return this.cisloSmlouvyField;
            }
            set {
                this.cisloSmlouvyField = value;
                this.RaisePropertyChanged("cisloSmlouvy");
            }
        }
        public string jmeno {
            get {
                return this.jmenoField;
            }
            set {
                this.jmenoField = value;
                this.RaisePropertyChanged("jmeno");
            }
        }
        public string heslo {
            get {
                return this.hesloField;
            }
            set {
                this.hesloField = value;
                this.RaisePropertyChanged("heslo");
            }
        }
        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
        protected void RaisePropertyChanged(string propertyName) {
              System.ComponentModel.PropertyChangedEventHandler propertyChanged = this.PropertyChanged;
              if ((propertyChanged != null)) {
                  propertyChanged(this, new PropertyChangedEventArgs(propertyName));
              }
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.8.9037.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.SoapTypeAttribute(Namespace="http://webservice.t-cars.cz/soap/TCarsWebService")]
    public class tIdentifikace : object, System.ComponentModel.INotifyPropertyChanged {
        private System.DateTime datumField;
        private int vozidloIdField;
        private string vozidloModelField;
        private string vozidloRzField;
        private string vozidloEvidCisField;
        private int ridicIdField;
        private string ridicJmenoField;
        private string ridicOsCisField;
        private string mistoField;
        private string cipCisloField;
        private string kartaCisloField;
        public System.DateTime datum {
            get {
                return this.datumField;
            }
            set {
                this.datumField = value;
                this.RaisePropertyChanged("datum");
            }
        }
        public int vozidloId {
            get {
                return this.vozidloIdField;
            }
            set {
                this.vozidloIdField = value;
                this.RaisePropertyChanged("vozidloId");
            }
        }
        public string vozidloModel {
            get {
                return this.vozidloModelField;
            }
            set {
                this.vozidloModelField = value;
                this.RaisePropertyChanged("vozidloModel");
            }
        }
        public string vozidloRz {
            get {
                return this.vozidloRzField;
            }
            set {
                this.vozidloRzField = value;
                this.RaisePropertyChanged("vozidloRz");
            }
        }
        [System.Xml.Serialization.SoapElementAttribute(IsNullable=true)]
        public string vozidloEvidCis {
            get {
                return this.vozidloEvidCisField;
            }
            set {
                this.vozidloEvidCisField = value;
                this.RaisePropertyChanged("vozidloEvidCis");
            }
        }
        public int ridicId {
            get {
                return this.ridicIdField;
            }
            set {
                this.ridicIdField = value;
                this.RaisePropertyChanged("ridicId");
            }
        }
        public string ridicJmeno {
            get {
                return this.ridicJmenoField;
            }
            set {
                this.ridicJmenoField = value;
                this.RaisePropertyChanged("ridicJmeno");
            }
        }
        [System.Xml.Serialization.SoapElementAttribute(IsNullable=true)]
        public string ridicOsCis {
            get {
                return this.ridicOsCisField;
            }
            set {
                this.ridicOsCisField = value;
                this.RaisePropertyChanged("ridicOsCis");
            }
        }
        [System.Xml.Serialization.SoapElementAttribute(IsNullable=true)]
        public string misto {
            get {
                return this.mistoField;
            }
            set {
                this.mistoField = value;
                this.RaisePropertyChanged("misto");
            }
        }
        [System.Xml.Serialization.SoapElementAttribute(IsNullable=true)]
        public string cipCislo {
            get {
                return this.cipCisloField;
            }
            set {
                this.cipCisloField = value;
                this.RaisePropertyChanged("cipCislo");
            }
        }
        [System.Xml.Serialization.SoapElementAttribute(IsNullable=true)]
        public string kartaCislo {
            get {
                return this.kartaCisloField;
            }
            set {
                this.kartaCisloField = value;
                this.RaisePropertyChanged("kartaCislo");
            }
        }
        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
        protected void RaisePropertyChanged(string propertyName) {
              System.ComponentModel.PropertyChangedEventHandler propertyChanged = this.PropertyChanged;
              if ((propertyChanged != null)) {
                  propertyChanged(this, new PropertyChangedEventArgs(propertyName));
              }
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.8.9037.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.SoapTypeAttribute(Namespace="http://webservice.t-cars.cz/soap/TCarsWebService")]
    public class tPodkladProSilnicniDan : object, System.ComponentModel.INotifyPropertyChanged {
        private int vozidloIdField;
        private string vozidloRzField;
        private System.DateTime vozidloDatumRegistraceField;
        private System.Nullable<double> cm3Field;
        private string vozidloPocetNapravField;
        private System.Nullable<double> rocniSazbaField;
        private string oSVField;
        private System.Nullable<double> m1Field;
        private System.Nullable<double> m2Field;
        private System.Nullable<double> m3Field;
        private System.Nullable<double> m4Field;
        private System.Nullable<double> m5Field;
        private System.Nullable<double> m6Field;
        private System.Nullable<double> m7Field;
        private System.Nullable<double> m8Field;
        private System.Nullable<double> m9Field;
        private System.Nullable<double> m10Field;
        private System.Nullable<double> m11Field;
        private System.Nullable<double> m12Field;
        private System.Nullable<double> q1Field;
        private System.Nullable<double> q2Field;
        private System.Nullable<double> q3Field;
        private System.Nullable<double> q4Field;
        private System.Nullable<double> celkemField;
        public int vozidloId {
            get {
                return this.vozidloIdField;
            }
            set {
                this.vozidloIdField = value;
                this.RaisePropertyChanged("vozidloId");
            }
        }
        public string vozidloRz {
            get {
                return this.vozidloRzField;
            }
            set {
                this.vozidloRzField = value;
                this.RaisePropertyChanged("vozidloRz");
            }
        }
        [System.Xml.Serialization.SoapElementAttribute()]
        public System.DateTime vozidloDatumRegistrace {
            get {
                return this.vozidloDatumRegistraceField;
            }
            set {
                this.vozidloDatumRegistraceField = value;
                this.RaisePropertyChanged("vozidloDatumRegistrace");
            }
        }
        [System.Xml.Serialization.SoapElementAttribute(IsNullable=true)]
        public System.Nullable<double> cm3 {
            get {
                return this.cm3Field;
            }
            set {
                this.cm3Field = value;
                this.RaisePropertyChanged("cm3");
            }
        }
        [System.Xml.Serialization.SoapElementAttribute(DataType="integer", IsNullable=true)]
        public string vozidloPocetNaprav {
            get {
                return this.vozidloPocetNapravField;
            }
            set {
                this.vozidloPocetNapravField = value;
                this.RaisePropertyChanged("vozidloPocetNaprav");
            }
        }
        [System.Xml.Serialization.SoapElementAttribute(IsNullable=true)]
        public System.Nullable<double> rocniSazba {
            get {
                return this.rocniSazbaField;
            }
            set {
                this.rocniSazbaField = value;
                this.RaisePropertyChanged("rocniSazba");
            }
        }
        [System.Xml.Serialization.SoapElementAttribute(DataType="integer", IsNullable=true)]
        public string OSV {
            get {
                return this.oSVField;
            }
            set {
                this.oSVField = value;
                this.RaisePropertyChanged("OSV");
            }
        }
        [System.Xml.Serialization.SoapElementAttribute(IsNullable=true)]
        public System.Nullable<double> M1 {
            get {
                return this.m1Field;
            }
            set {
                this.m1Field = value;
                this.RaisePropertyChanged("M1");
            }
        }
        [System.Xml.Serialization.SoapElementAttribute(IsNullable=true)]
        public System.Nullable<double> M2 {
            get {
                return this.m2Field;
            }
            set {
                this.m2Field = value;
                this.RaisePropertyChanged("M2");
            }
        }
        [System.Xml.Serialization.SoapElementAttribute(IsNullable=true)]
        public System.Nullable<double> M3 {
            get {
                return this.m3Field;
            }
            set {
                this.m3Field = value;
                this.RaisePropertyChanged("M3");
            }
        }
        [System.Xml.Serialization.SoapElementAttribute(IsNullable=true)]
        public System.Nullable<double> M4 {
            get {
                return this.m4Field;
            }
            set {
                this.m4Field = value;
                this.RaisePropertyChanged("M4");
            }
        }
        [System.Xml.Serialization.SoapElementAttribute(IsNullable=true)]
        public System.Nullable<double> M5 {
            get {
                return this.m5Field;
            }
            set {
                this.m5Field = value;
                this.RaisePropertyChanged("M5");
            }
        }
        [System.Xml.Serialization.SoapElementAttribute(IsNullable=true)]
        public System.Nullable<double> M6 {
            get {
                return this.m6Field;
            }
            set {
                this.m6Field = value;
                this.RaisePropertyChanged("M6");
            }
        }
        [System.Xml.Serialization.SoapElementAttribute(IsNullable=true)]
        public System.Nullable<double> M7 {
            get {
                return this.m7Field;
            }
            set {
                this.m7Field = value;
                this.RaisePropertyChanged("M7");
            }
        }
        [System.Xml.Serialization.SoapElementAttribute(IsNullable=true)]
        public System.Nullable<double> M8 {
            get {
                return this.m8Field;
            }
            set {
                this.m8Field = value;
                this.RaisePropertyChanged("M8");
            }
        }
        [System.Xml.Serialization.SoapElementAttribute(IsNullable=true)]
        public System.Nullable<double> M9 {
            get {
                return this.m9Field;
            }
            set {
                this.m9Field = value;
                this.RaisePropertyChanged("M9");
            }
        }
        [System.Xml.Serialization.SoapElementAttribute(IsNullable=true)]
        public System.Nullable<double> M10 {
            get {
                return this.m10Field;
            }
            set {
                this.m10Field = value;
                this.RaisePropertyChanged("M10");
            }
        }
        [System.Xml.Serialization.SoapElementAttribute(IsNullable=true)]
        public System.Nullable<double> M11 {
            get {
                return this.m11Field;
            }
            set {
                this.m11Field = value;
                this.RaisePropertyChanged("M11");
            }
        }
        [System.Xml.Serialization.SoapElementAttribute(IsNullable=true)]
        public System.Nullable<double> M12 {
            get {
                return this.m12Field;
            }
            set {
                this.m12Field = value;
                this.RaisePropertyChanged("M12");
            }
        }
        [System.Xml.Serialization.SoapElementAttribute(IsNullable=true)]
        public System.Nullable<double> Q1 {
            get {
                return this.q1Field;
            }
            set {
                this.q1Field = value;
                this.RaisePropertyChanged("Q1");
            }
        }
        [System.Xml.Serialization.SoapElementAttribute(IsNullable=true)]
        public System.Nullable<double> Q2 {
            get {
                return this.q2Field;
            }
            set {
                this.q2Field = value;
                this.RaisePropertyChanged("Q2");
            }
        }
        [System.Xml.Serialization.SoapElementAttribute(IsNullable=true)]
        public System.Nullable<double> Q3 {
            get {
                return this.q3Field;
            }
            set {
                this.q3Field = value;
                this.RaisePropertyChanged("Q3");
            }
        }
        [System.Xml.Serialization.SoapElementAttribute(IsNullable=true)]
        public System.Nullable<double> Q4 {
            get {
                return this.q4Field;
            }
            set {
                this.q4Field = value;
                this.RaisePropertyChanged("Q4");
            }
        }
        [System.Xml.Serialization.SoapElementAttribute(IsNullable=true)]
        public System.Nullable<double> celkem {
            get {
                return this.celkemField;
            }
            set {
                this.celkemField = value;
                this.RaisePropertyChanged("celkem");
            }
        }
        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
        protected void RaisePropertyChanged(string propertyName) {
              System.ComponentModel.PropertyChangedEventHandler propertyChanged = this.PropertyChanged;
              if ((propertyChanged != null)) {
                  propertyChanged(this, new PropertyChangedEventArgs(propertyName));
              }
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.8.9037.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.SoapTypeAttribute(Namespace="http://webservice.t-cars.cz/soap/TCarsWebService")]
    public class tVozidlaOblasti : object, System.ComponentModel.INotifyPropertyChanged {
        private System.DateTime datumField;
        private int vozidloIdField;
        private string vozidloModelField;
        private string vozidloRzField;
        private string vozidloEvidCisField;
        private string oblastField;
        private string adresaField;
        private string mestoField;
        private string pscField;
        private tAkce akceField;
        private string mistoField;
        private double longitudeField;
        private double latitudeField;
        private System.Nullable<int> rychlostField;
        public System.DateTime datum {
            get {
                return this.datumField;
            }
            set {
                this.datumField = value;
                this.RaisePropertyChanged("datum");
            }
        }
        public int vozidloId {
            get {
                return this.vozidloIdField;
            }
            set {
                this.vozidloIdField = value;
                this.RaisePropertyChanged("vozidloId");
            }
        }
        public string vozidloModel {
            get {
                return this.vozidloModelField;
            }
            set {
                this.vozidloModelField = value;
                this.RaisePropertyChanged("vozidloModel");
            }
        }
        public string vozidloRz {
            get {
                return this.vozidloRzField;
            }
            set {
                this.vozidloRzField = value;
                this.RaisePropertyChanged("vozidloRz");
            }
        }
        [System.Xml.Serialization.SoapElementAttribute(IsNullable=true)]
        public string vozidloEvidCis {
            get {
                return this.vozidloEvidCisField;
            }
            set {
                this.vozidloEvidCisField = value;
                this.RaisePropertyChanged("vozidloEvidCis");
            }
        }
        public string oblast {
            get {
                return this.oblastField;
            }
            set {
                this.oblastField = value;
                this.RaisePropertyChanged("oblast");
            }
        }
        [System.Xml.Serialization.SoapElementAttribute(IsNullable=true)]
        public string adresa {
            get {
                return this.adresaField;
            }
            set {
                this.adresaField = value;
                this.RaisePropertyChanged("adresa");
            }
        }
        [System.Xml.Serialization.SoapElementAttribute(IsNullable=true)]
        public string mesto {
            get {
                return this.mestoField;
            }
            set {
                this.mestoField = value;
                this.RaisePropertyChanged("mesto");
            }
        }
        [System.Xml.Serialization.SoapElementAttribute(IsNullable=true)]
        public string psc {
            get {
                return this.pscField;
            }
            set {
                this.pscField = value;
                this.RaisePropertyChanged("psc");
            }
        }
        public tAkce akce {
            get {
                return this.akceField;
            }
            set {
                this.akceField = value;
                this.RaisePropertyChanged("akce");
            }
        }
        [System.Xml.Serialization.SoapElementAttribute(IsNullable=true)]
        public string misto {
            get {
                return this.mistoField;
            }
            set {
                this.mistoField = value;
                this.RaisePropertyChanged("misto");
            }
        }
        public double longitude {
            get {
                return this.longitudeField;
            }
            set {
                this.longitudeField = value;
                this.RaisePropertyChanged("longitude");
            }
        }
        public double latitude {
            get {
                return this.latitudeField;
            }
            set {
                this.latitudeField = value;
                this.RaisePropertyChanged("latitude");
            }
        }
        [System.Xml.Serialization.SoapElementAttribute(IsNullable=true)]
        public System.Nullable<int> rychlost {
            get {
                return this.rychlostField;
            }
            set {
                this.rychlostField = value;
                this.RaisePropertyChanged("rychlost");
            }
        }
        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
        protected void RaisePropertyChanged(string propertyName) {
              System.ComponentModel.PropertyChangedEventHandler propertyChanged = this.PropertyChanged;
              if ((propertyChanged != null)) {
                  propertyChanged(this, new PropertyChangedEventArgs(propertyName));
              }
        }
    }
}
