namespace PeldaTro.ServiceReference_AX {
    [System.Runtime.Serialization.DataContractAttribute(Name="RequestFullPagedList", Namespace="http://schemas.datacontract.org/2004/07/Dynamics.Ax.Application")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
    public class RequestFullPagedList : XppObjectBase {
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private AdresaPobytu AdresaPobytuField;

        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private string BankovniUcetField;

        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private string CisloPracovnihoPomeruVeSpolecnostiField;

        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private string CisloZamestnanceVeSpolecnostiField;

        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private string DalsiDrivejsiPrijmeniField;

        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private string DatumNarozeniField;

        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private string DatumPlanovanehoOdchoduField;

        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private string DelkaUvazkuKodField;

        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private string DelkaUvazkuNazevField;

        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private string DruhPracovnihoPomeruKodField;

        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private string DruhPracovnihoPomeruNazevField;

        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private string JmenoField;

        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private string JTField;

        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private string KmenoveStrediskoIDField;

        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private string NadrizenePracovniMistoCisloField;

        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private string NadrizenePracovniMistoJTField;

        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private string NadrizenePracovniMistoKodField;

        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private string NazevSpolecnostiField;

        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private string NazevStrediskaField;

        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private string OsobniDataPoznamkaField;

        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private DatumACasZmeny OsobniUdajePosledniZmenaField;

        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private string PracovniMistoCisloField;

        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private string PracovniMistoKodField;

        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private string PracovniMistoNazevField;

        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private DatumACasZmeny PracovniMistoPosledniZmenaField;

        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private DatumACasZmeny PracovniPomerPosledniZmenaField;

        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private string PracovniPomerPoznamkaField;

        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private string PracovniStrediskoIDField;

        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private string PrijmeniField;

        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private string RCField;

        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private string REQUEST_IDField;

        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private string RodnePrijmeniField;

        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private Vyneti[] SeznamVynetiField;

        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private string SpolecnostICOField;

        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private string SpolecnostIDField;

        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private string SpolecnostSidloStatKodField;

        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private string SpolecnostZdrojField;

        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private string TitulPredField;

        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private string TitulZaField;

        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private string UkonceniPracovnihoPomeruField;

        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private string ZahajeniPracovnihoPomeruField;

        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private string ZakonnyUvazekField;

        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private string ZamestnanecStatniPrislusnostKodField;

        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public AdresaPobytu AdresaPobytu {
            get {
                return this.AdresaPobytuField;
            }
            set {
                if ((object.ReferenceEquals(this.AdresaPobytuField, value) != true)) {
                    this.AdresaPobytuField = value;
                    this.RaisePropertyChanged("AdresaPobytu");
                }
            }
        }
        
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public string BankovniUcet {
            get {
                return this.BankovniUcetField;
            }
            set {
                if ((object.ReferenceEquals(this.BankovniUcetField, value) != true)) {
                    this.BankovniUcetField = value;
                    this.RaisePropertyChanged("BankovniUcet");
                }
            }
        }
        
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public string CisloPracovnihoPomeruVeSpolecnosti {
            get {
                return this.CisloPracovnihoPomeruVeSpolecnostiField;
            }
            set {
                if ((object.ReferenceEquals(this.CisloPracovnihoPomeruVeSpolecnostiField, value) != true)) {
                    this.CisloPracovnihoPomeruVeSpolecnostiField = value;
                    this.RaisePropertyChanged("CisloPracovnihoPomeruVeSpolecnosti");
                }
            }
        }
        
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public string CisloZamestnanceVeSpolecnosti {
            get {
                return this.CisloZamestnanceVeSpolecnostiField;
            }
            set {
                if ((object.ReferenceEquals(this.CisloZamestnanceVeSpolecnostiField, value) != true)) {
                    this.CisloZamestnanceVeSpolecnostiField = value;
                    this.RaisePropertyChanged("CisloZamestnanceVeSpolecnosti");
                }
            }
        }
        
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public string DalsiDrivejsiPrijmeni {
            get {
                return this.DalsiDrivejsiPrijmeniField;
            }
            set {
                if ((object.ReferenceEquals(this.DalsiDrivejsiPrijmeniField, value) != true)) {
                    this.DalsiDrivejsiPrijmeniField = value;
                    this.RaisePropertyChanged("DalsiDrivejsiPrijmeni");
                }
            }
        }
        
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public string DatumNarozeni {
            get {
                return this.DatumNarozeniField;
            }
            set {
                if ((object.ReferenceEquals(this.DatumNarozeniField, value) != true)) {
                    this.DatumNarozeniField = value;
                    this.RaisePropertyChanged("DatumNarozeni");
                }
            }
        }
        
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public string DatumPlanovanehoOdchodu {
            get {
                return this.DatumPlanovanehoOdchoduField;
            }
            set {
                if ((object.ReferenceEquals(this.DatumPlanovanehoOdchoduField, value) != true)) {
                    this.DatumPlanovanehoOdchoduField = value;
                    this.RaisePropertyChanged("DatumPlanovanehoOdchodu");
                }
            }
        }
        
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public string DelkaUvazkuKod {
            get {
                return this.DelkaUvazkuKodField;
            }
            set {
                if ((object.ReferenceEquals(this.DelkaUvazkuKodField, value) != true)) {
                    this.DelkaUvazkuKodField = value;
                    this.RaisePropertyChanged("DelkaUvazkuKod");
                }
            }
        }
        
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public string DelkaUvazkuNazev {
            get {
                return this.DelkaUvazkuNazevField;
            }
            set {
                if ((object.ReferenceEquals(this.DelkaUvazkuNazevField, value) != true)) {
                    this.DelkaUvazkuNazevField = value;
                    this.RaisePropertyChanged("DelkaUvazkuNazev");
                }
            }
        }
        
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public string DruhPracovnihoPomeruKod {
            get {
                return this.DruhPracovnihoPomeruKodField;
            }
            set {
                if ((object.ReferenceEquals(this.DruhPracovnihoPomeruKodField, value) != true)) {
                    this.DruhPracovnihoPomeruKodField = value;
                    this.RaisePropertyChanged("DruhPracovnihoPomeruKod");
                }
            }
        }
        
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public string DruhPracovnihoPomeruNazev {
            get {
                return this.DruhPracovnihoPomeruNazevField;
            }
            set {
                if ((object.ReferenceEquals(this.DruhPracovnihoPomeruNazevField, value) != true)) {
                    this.DruhPracovnihoPomeruNazevField = value;
                    this.RaisePropertyChanged("DruhPracovnihoPomeruNazev");
                }
            }
        }

        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public string Jmeno {
            get {
                return this.JmenoField;
            }
            set {
                if ((object.ReferenceEquals(this.JmenoField, value) != true)) {
                    this.JmenoField = value;
                    this.RaisePropertyChanged("Jmeno");
                }
            }
        }
        
        [global::System.Runtime.Serialization.DataMemberAttribute(Order=11)]
        public string JT {
            get {
                return this.JTField;
            }
            set {
                if ((object.ReferenceEquals(this.JTField, value) != true)) {
                    this.JTField = value;
                    this.RaisePropertyChanged("JT");
                }
            }
        }
        
        [global::System.Runtime.Serialization.DataMemberAttribute(Order=12)]
        public string KmenoveStrediskoID {
            get {
                return this.KmenoveStrediskoIDField;
            }
            set {
                if ((object.ReferenceEquals(this.KmenoveStrediskoIDField, value) != true)) {
                    this.KmenoveStrediskoIDField = value;
                    this.RaisePropertyChanged("KmenoveStrediskoID");
                }
            }
        }
        
        [global::System.Runtime.Serialization.DataMemberAttribute(Order=13)]
        public string NadrizenePracovniMistoCislo {
            get {
                return this.NadrizenePracovniMistoCisloField;
            }
            set {
                if ((object.ReferenceEquals(this.NadrizenePracovniMistoCisloField, value) != true)) {
                    this.NadrizenePracovniMistoCisloField = value;
                    this.RaisePropertyChanged("NadrizenePracovniMistoCislo");
                }
            }
        }
        
        [global::System.Runtime.Serialization.DataMemberAttribute(Order=14)]
        public string NadrizenePracovniMistoJT {
            get {
                return this.NadrizenePracovniMistoJTField;
            }
            set {
                if ((object.ReferenceEquals(this.NadrizenePracovniMistoJTField, value) != true)) {
                    this.NadrizenePracovniMistoJTField = value;
                    this.RaisePropertyChanged("NadrizenePracovniMistoJT");
                }
            }
        }
        
        [global::System.Runtime.Serialization.DataMemberAttribute(Order=15)]
        public string NadrizenePracovniMistoKod {
            get {
                return this.NadrizenePracovniMistoKodField;
            }
            set {
                if ((object.ReferenceEquals(this.NadrizenePracovniMistoKodField, value) != true)) {
                    this.NadrizenePracovniMistoKodField = value;
                    this.RaisePropertyChanged("NadrizenePracovniMistoKod");
                }
            }
        }
        
        [global::System.Runtime.Serialization.DataMemberAttribute(Order=16)]
        public string NazevSpolecnosti {
            get {
                return this.NazevSpolecnostiField;
            }
            set {
                if ((object.ReferenceEquals(this.NazevSpolecnostiField, value) != true)) {
                    this.NazevSpolecnostiField = value;
                    this.RaisePropertyChanged("NazevSpolecnosti");
                }
            }
        }
        
        [global::System.Runtime.Serialization.DataMemberAttribute(Order=17)]
        public string NazevStrediska {
            get {
                return this.NazevStrediskaField;
            }
            set {
                if ((object.ReferenceEquals(this.NazevStrediskaField, value) != true)) {
                    this.NazevStrediskaField = value;
                    this.RaisePropertyChanged("NazevStrediska");
                }
            }
        }
        
        [global::System.Runtime.Serialization.DataMemberAttribute(Order=18)]
        public string OsobniDataPoznamka {
            get {
                return this.OsobniDataPoznamkaField;
            }
            set {
                if ((object.ReferenceEquals(this.OsobniDataPoznamkaField, value) != true)) {
                    this.OsobniDataPoznamkaField = value;
                    this.RaisePropertyChanged("OsobniDataPoznamka");
                }
            }
        }
        
        [global::System.Runtime.Serialization.DataMemberAttribute(Order=19)]
        public DatumACasZmeny OsobniUdajePosledniZmena {
            get {
                return this.OsobniUdajePosledniZmenaField;
            }
            set {
                if ((object.ReferenceEquals(this.OsobniUdajePosledniZmenaField, value) != true)) {
                    this.OsobniUdajePosledniZmenaField = value;
                    this.RaisePropertyChanged("OsobniUdajePosledniZmena");
                }
            }
        }
        
        [global::System.Runtime.Serialization.DataMemberAttribute(Order=20)]
        public string PracovniMistoCislo {
            get {
                return this.PracovniMistoCisloField;
            }
            set {
                if ((object.ReferenceEquals(this.PracovniMistoCisloField, value) != true)) {
                    this.PracovniMistoCisloField = value;
                    this.RaisePropertyChanged("PracovniMistoCislo");
                }
            }
        }
        
        [global::System.Runtime.Serialization.DataMemberAttribute(Order=21)]
        public string PracovniMistoKod {
            get {
                return this.PracovniMistoKodField;
            }
            set {
                if ((object.ReferenceEquals(this.PracovniMistoKodField, value) != true)) {
                    this.PracovniMistoKodField = value;
                    this.RaisePropertyChanged("PracovniMistoKod");
                }
            }
        }
        
        [global::System.Runtime.Serialization.DataMemberAttribute(Order=22)]
        public string PracovniMistoNazev {
            get {
                return this.PracovniMistoNazevField;
            }
            set {
                if ((object.ReferenceEquals(this.PracovniMistoNazevField, value) != true)) {
                    this.PracovniMistoNazevField = value;
                    this.RaisePropertyChanged("PracovniMistoNazev");
                }
            }
        }
        
        [global::System.Runtime.Serialization.DataMemberAttribute(Order=23)]
        public DatumACasZmeny PracovniMistoPosledniZmena {
            get {
                return this.PracovniMistoPosledniZmenaField;
            }
            set {
                if ((object.ReferenceEquals(this.PracovniMistoPosledniZmenaField, value) != true)) {
                    this.PracovniMistoPosledniZmenaField = value;
                    this.RaisePropertyChanged("PracovniMistoPosledniZmena");
                }
            }
        }
        
        [global::System.Runtime.Serialization.DataMemberAttribute(Order=24)]
        public DatumACasZmeny PracovniPomerPosledniZmena {
            get {
                return this.PracovniPomerPosledniZmenaField;
            }
            set {
                if ((object.ReferenceEquals(this.PracovniPomerPosledniZmenaField, value) != true)) {
                    this.PracovniPomerPosledniZmenaField = value;
                    this.RaisePropertyChanged("PracovniPomerPosledniZmena");
                }
            }
        }
        
        [global::System.Runtime.Serialization.DataMemberAttribute(Order=25)]
        public string PracovniPomerPoznamka {
            get {
                return this.PracovniPomerPoznamkaField;
            }
            set {
                if ((object.ReferenceEquals(this.PracovniPomerPoznamkaField, value) != true)) {
                    this.PracovniPomerPoznamkaField = value;
                    this.RaisePropertyChanged("PracovniPomerPoznamka");
                }
            }
        }
        
        [global::System.Runtime.Serialization.DataMemberAttribute(Order=26)]
        public string PracovniStrediskoID {
            get {
                return this.PracovniStrediskoIDField;
            }
            set {
                if ((object.ReferenceEquals(this.PracovniStrediskoIDField, value) != true)) {
                    this.PracovniStrediskoIDField = value;
                    this.RaisePropertyChanged("PracovniStrediskoID");
                }
            }
        }
        
        [global::System.Runtime.Serialization.DataMemberAttribute(Order=27)]
        public string Prijmeni {
            get {
                return this.PrijmeniField;
            }
            set {
                if ((object.ReferenceEquals(this.PrijmeniField, value) != true)) {
                    this.PrijmeniField = value;
                    this.RaisePropertyChanged("Prijmeni");
                }
            }
        }
        
        [global::System.Runtime.Serialization.DataMemberAttribute(Order=28)]
        public string RC {
            get {
                return this.RCField;
            }
            set {
                if ((object.ReferenceEquals(this.RCField, value) != true)) {
                    this.RCField = value;
                    this.RaisePropertyChanged("RC");
                }
            }
        }
        
        [global::System.Runtime.Serialization.DataMemberAttribute(Order=29)]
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
        
        [global::System.Runtime.Serialization.DataMemberAttribute(Order=30)]
        public string RodnePrijmeni {
            get {
                return this.RodnePrijmeniField;
            }
            set {
                if ((object.ReferenceEquals(this.RodnePrijmeniField, value) != true)) {
                    this.RodnePrijmeniField = value;
                    this.RaisePropertyChanged("RodnePrijmeni");
                }
            }
        }
        
        [global::System.Runtime.Serialization.DataMemberAttribute(Order=31)]
        public Vyneti[] SeznamVyneti {
            get {
                return this.SeznamVynetiField;
            }
            set {
                if ((object.ReferenceEquals(this.SeznamVynetiField, value) != true)) {
                    this.SeznamVynetiField = value;
                    this.RaisePropertyChanged("SeznamVyneti");
                }
            }
        }
        
        [global::System.Runtime.Serialization.DataMemberAttribute(Order=32)]
        public string SpolecnostICO {
            get {
                return this.SpolecnostICOField;
            }
            set {
                if ((object.ReferenceEquals(this.SpolecnostICOField, value) != true)) {
                    this.SpolecnostICOField = value;
                    this.RaisePropertyChanged("SpolecnostICO");
                }
            }
        }
        
        [global::System.Runtime.Serialization.DataMemberAttribute(Order=33)]
        public string SpolecnostID {
            get {
                return this.SpolecnostIDField;
            }
            set {
                if ((object.ReferenceEquals(this.SpolecnostIDField, value) != true)) {
                    this.SpolecnostIDField = value;
                    this.RaisePropertyChanged("SpolecnostID");
                }
            }
        }
        
        [global::System.Runtime.Serialization.DataMemberAttribute(Order=34)]
        public string SpolecnostSidloStatKod {
            get {
                return this.SpolecnostSidloStatKodField;
            }
            set {
                if ((object.ReferenceEquals(this.SpolecnostSidloStatKodField, value) != true)) {
                    this.SpolecnostSidloStatKodField = value;
                    this.RaisePropertyChanged("SpolecnostSidloStatKod");
                }
            }
        }
        
        [global::System.Runtime.Serialization.DataMemberAttribute(Order=35)]
        public string SpolecnostZdroj {
            get {
                return this.SpolecnostZdrojField;
            }
            set {
                if ((object.ReferenceEquals(this.SpolecnostZdrojField, value) != true)) {
                    this.SpolecnostZdrojField = value;
                    this.RaisePropertyChanged("SpolecnostZdroj");
                }
            }
        }
        
        [global::System.Runtime.Serialization.DataMemberAttribute(Order=36)]
        public string TitulPred {
            get {
                return this.TitulPredField;
            }
            set {
                if ((object.ReferenceEquals(this.TitulPredField, value) != true)) {
                    this.TitulPredField = value;
                    this.RaisePropertyChanged("TitulPred");
                }
            }
        }
        
        [global::System.Runtime.Serialization.DataMemberAttribute(Order=37)]
        public string TitulZa {
            get {
                return this.TitulZaField;
            }
            set {
                if ((object.ReferenceEquals(this.TitulZaField, value) != true)) {
                    this.TitulZaField = value;
                    this.RaisePropertyChanged("TitulZa");
                }
            }
        }
        
        [global::System.Runtime.Serialization.DataMemberAttribute(Order=38)]
        public string UkonceniPracovnihoPomeru {
            get {
                return this.UkonceniPracovnihoPomeruField;
            }
            set {
                if ((object.ReferenceEquals(this.UkonceniPracovnihoPomeruField, value) != true)) {
                    this.UkonceniPracovnihoPomeruField = value;
                    this.RaisePropertyChanged("UkonceniPracovnihoPomeru");
                }
            }
        }
        
        [global::System.Runtime.Serialization.DataMemberAttribute(Order=39)]
        public string ZahajeniPracovnihoPomeru {
            get {
                return this.ZahajeniPracovnihoPomeruField;
            }
            set {
                if ((object.ReferenceEquals(this.ZahajeniPracovnihoPomeruField, value) != true)) {
                    this.ZahajeniPracovnihoPomeruField = value;
                    this.RaisePropertyChanged("ZahajeniPracovnihoPomeru");
                }
            }
        }
        
        [global::System.Runtime.Serialization.DataMemberAttribute(Order=40)]
        public string ZakonnyUvazek {
            get {
                return this.ZakonnyUvazekField;
            }
            set {
                if ((object.ReferenceEquals(this.ZakonnyUvazekField, value) != true)) {
                    this.ZakonnyUvazekField = value;
                    this.RaisePropertyChanged("ZakonnyUvazek");
                }
            }
        }
        
        [global::System.Runtime.Serialization.DataMemberAttribute(Order=41)]
        public string ZamestnanecStatniPrislusnostKod {
            get {
                return this.ZamestnanecStatniPrislusnostKodField;
            }
            set {
                if ((object.ReferenceEquals(this.ZamestnanecStatniPrislusnostKodField, value) != true)) {
                    this.ZamestnanecStatniPrislusnostKodField = value;
                    this.RaisePropertyChanged("ZamestnanecStatniPrislusnostKod");
                }
            }
        }
    }
}

namespace PeldaTro.ServiceReference_AX {
    
    
    [global::System.Runtime.Serialization.DataContractAttribute(Name="AifFault", Namespace="http://schemas.microsoft.com/dynamics/2008/01/documents/Fault")]
    [global::System.SerializableAttribute()]
    [global::System.Diagnostics.DebuggerStepThroughAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
    public class AifFault : object, global::System.Runtime.Serialization.IExtensibleDataObject, global::System.ComponentModel.INotifyPropertyChanged {
        [global::System.NonSerializedAttribute()]
        private global::System.Runtime.Serialization.ExtensionDataObject extensionDataField;
        
        [global::System.Runtime.Serialization.OptionalFieldAttribute()]
        private string CustomDetailXmlField;
        
        [global::System.Runtime.Serialization.OptionalFieldAttribute()]
        private global::PeldaTro.ServiceReference_AX.FaultMessageList[] FaultMessageListArrayField;
        
        [global::System.Runtime.Serialization.OptionalFieldAttribute()]
        private global::PeldaTro.ServiceReference_AX.InfologMessage[] InfologMessageListField;
        
        [global::System.Runtime.Serialization.OptionalFieldAttribute()]
        private string StackTraceField;
        
        [global::System.Runtime.Serialization.OptionalFieldAttribute()]
        private int XppExceptionTypeField;
        
        [global::System.ComponentModel.BrowsableAttribute(false)]
        public global::System.Runtime.Serialization.ExtensionDataObject ExtensionData {
            get {
                return this.extensionDataField;
            }
            set {
                this.extensionDataField = value;
            }
        }
        
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public string CustomDetailXml {
            get {
                return this.CustomDetailXmlField;
            }
            set {
                if ((object.ReferenceEquals(this.CustomDetailXmlField, value) != true)) {
                    this.CustomDetailXmlField = value;
                    this.RaisePropertyChanged("CustomDetailXml");
                }
            }
        }
        
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public global::PeldaTro.ServiceReference_AX.FaultMessageList[] FaultMessageListArray {
            get {
                return this.FaultMessageListArrayField;
            }
            set {
                if ((object.ReferenceEquals(this.FaultMessageListArrayField, value) != true)) {
                    this.FaultMessageListArrayField = value;
                    this.RaisePropertyChanged("FaultMessageListArray");
                }
            }
        }
        
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public global::PeldaTro.ServiceReference_AX.InfologMessage[] InfologMessageList {
            get {
                return this.InfologMessageListField;
            }
            set {
                if ((object.ReferenceEquals(this.InfologMessageListField, value) != true)) {
                    this.InfologMessageListField = value;
                    this.RaisePropertyChanged("InfologMessageList");
                }
            }
        }
        
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public string StackTrace {
            get {
                return this.StackTraceField;
            }
            set {
                if ((object.ReferenceEquals(this.StackTraceField, value) != true)) {
                    this.StackTraceField = value;
                    this.RaisePropertyChanged("StackTrace");
                }
            }
        }
        
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public int XppExceptionType {
            get {
                return this.XppExceptionTypeField;
            }
            set {
                if ((this.XppExceptionTypeField.Equals(value) != true)) {
                    this.XppExceptionTypeField = value;
                    this.RaisePropertyChanged("XppExceptionType");
                }
            }
        }
        
        public event global::System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
        
        protected void RaisePropertyChanged(string propertyName) {
            global::System.ComponentModel.PropertyChangedEventHandler propertyChanged = this.PropertyChanged;
            if ((propertyChanged != null)) {
                propertyChanged(this, new global::System.ComponentModel.PropertyChangedEventArgs(propertyName));
            }
        }
    }
}

namespace PeldaTro.ServiceReference_AX {
    
    
    [global::System.Runtime.Serialization.DataContractAttribute(Name="FaultMessageList", Namespace="http://schemas.microsoft.com/dynamics/2008/01/documents/Fault")]
    [global::System.SerializableAttribute()]
    [global::System.Diagnostics.DebuggerStepThroughAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
    public class FaultMessageList : object, global::System.Runtime.Serialization.IExtensibleDataObject, global::System.ComponentModel.INotifyPropertyChanged {
        [global::System.NonSerializedAttribute()]
        private global::System.Runtime.Serialization.ExtensionDataObject extensionDataField;
        
        [global::System.Runtime.Serialization.OptionalFieldAttribute()]
        private string DocumentField;
        
        [global::System.Runtime.Serialization.OptionalFieldAttribute()]
        private string DocumentOperationField;
        
        [global::System.Runtime.Serialization.OptionalFieldAttribute()]
        private global::PeldaTro.ServiceReference_AX.FaultMessage[] FaultMessageArrayField;
        
        [global::System.Runtime.Serialization.OptionalFieldAttribute()]
        private string FieldField;
        
        [global::System.Runtime.Serialization.OptionalFieldAttribute()]
        private string ServiceField;
        
        [global::System.Runtime.Serialization.OptionalFieldAttribute()]
        private string ServiceOperationField;
        
        [global::System.Runtime.Serialization.OptionalFieldAttribute()]
        private string ServiceOperationParameterField;
        
        [global::System.Runtime.Serialization.OptionalFieldAttribute()]
        private string XPathField;
        
        [global::System.Runtime.Serialization.OptionalFieldAttribute()]
        private string XmlLineField;
        
        [global::System.Runtime.Serialization.OptionalFieldAttribute()]
        private string XmlPositionField;
        
        [global::System.ComponentModel.BrowsableAttribute(false)]
        public global::System.Runtime.Serialization.ExtensionDataObject ExtensionData {
            get {
                return this.extensionDataField;
            }
            set {
                this.extensionDataField = value;
            }
        }
        
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public string Document {
            get {
                return this.DocumentField;
            }
            set {
                if ((object.ReferenceEquals(this.DocumentField, value) != true)) {
                    this.DocumentField = value;
                    this.RaisePropertyChanged("Document");
                }
            }
        }
        
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public string DocumentOperation {
            get {
                return this.DocumentOperationField;
            }
            set {
                if ((object.ReferenceEquals(this.DocumentOperationField, value) != true)) {
                    this.DocumentOperationField = value;
                    this.RaisePropertyChanged("DocumentOperation");
                }
            }
        }
        
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public global::PeldaTro.ServiceReference_AX.FaultMessage[] FaultMessageArray {
            get {
                return this.FaultMessageArrayField;
            }
            set {
                if ((object.ReferenceEquals(this.FaultMessageArrayField, value) != true)) {
                    this.FaultMessageArrayField = value;
                    this.RaisePropertyChanged("FaultMessageArray");
                }
            }
        }
        
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public string Field {
            get {
                return this.FieldField;
            }
            set {
                if ((object.ReferenceEquals(this.FieldField, value) != true)) {
                    this.FieldField = value;
                    this.RaisePropertyChanged("Field");
                }
            }
        }
        
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public string Service {
            get {
                return this.ServiceField;
            }
            set {
                if ((object.ReferenceEquals(this.ServiceField, value) != true)) {
                    this.ServiceField = value;
                    this.RaisePropertyChanged("Service");
                }
            }
        }
        
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public string ServiceOperation {
            get {
                return this.ServiceOperationField;
            }
            set {
                if ((object.ReferenceEquals(this.ServiceOperationField, value) != true)) {
                    this.ServiceOperationField = value;
                    this.RaisePropertyChanged("ServiceOperation");
                }
            }
        }
        
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public string ServiceOperationParameter {
            get {
                return this.ServiceOperationParameterField;
            }
            set {
                if ((object.ReferenceEquals(this.ServiceOperationParameterField, value) != true)) {
                    this.ServiceOperationParameterField = value;
                    this.RaisePropertyChanged("ServiceOperationParameter");
                }
            }
        }
        
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public string XPath {
            get {
                return this.XPathField;
            }
            set {
                if ((object.ReferenceEquals(this.XPathField, value) != true)) {
                    this.XPathField = value;
                    this.RaisePropertyChanged("XPath");
                }
            }
        }
        
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public string XmlLine {
            get {
                return this.XmlLineField;
            }
            set {
                if ((object.ReferenceEquals(this.XmlLineField, value) != true)) {
                    this.XmlLineField = value;
                    this.RaisePropertyChanged("XmlLine");
                }
            }
        }
        
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public string XmlPosition {
            get {
                return this.XmlPositionField;
            }
            set {
                if ((object.ReferenceEquals(this.XmlPositionField, value) != true)) {
                    this.XmlPositionField = value;
                    this.RaisePropertyChanged("XmlPosition");
                }
            }
        }
        
        public event global::System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
        
        protected void RaisePropertyChanged(string propertyName) {
            global::System.ComponentModel.PropertyChangedEventHandler propertyChanged = this.PropertyChanged;
            if ((propertyChanged != null)) {
                propertyChanged(this, new global::System.ComponentModel.PropertyChangedEventArgs(propertyName));
            }
        }
    }
}

namespace PeldaTro.ServiceReference_AX {
    
    
    [global::System.Runtime.Serialization.DataContractAttribute(Name="InfologMessage", Namespace="http://schemas.datacontract.org/2004/07/Microsoft.Dynamics.AX.Framework.Services")]
    [global::System.SerializableAttribute()]
    [global::System.Diagnostics.DebuggerStepThroughAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
    public class InfologMessage : object, global::System.Runtime.Serialization.IExtensibleDataObject, global::System.ComponentModel.INotifyPropertyChanged {
        [global::System.NonSerializedAttribute()]
        private global::System.Runtime.Serialization.ExtensionDataObject extensionDataField;
        
        [global::System.Runtime.Serialization.OptionalFieldAttribute()]
        private global::PeldaTro.ServiceReference_AX.InfologMessageType InfologMessageTypeField;
        
        [global::System.Runtime.Serialization.OptionalFieldAttribute()]
        private string MessageField;
        
        [global::System.ComponentModel.BrowsableAttribute(false)]
        public global::System.Runtime.Serialization.ExtensionDataObject ExtensionData {
            get {
                return this.extensionDataField;
            }
            set {
                this.extensionDataField = value;
            }
        }
        
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public global::PeldaTro.ServiceReference_AX.InfologMessageType InfologMessageType {
            get {
                return this.InfologMessageTypeField;
            }
            set {
                if ((this.InfologMessageTypeField.Equals(value) != true)) {
                    this.InfologMessageTypeField = value;
                    this.RaisePropertyChanged("InfologMessageType");
                }
            }
        }
        
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public string Message {
            get {
                return this.MessageField;
            }
            set {
                if ((object.ReferenceEquals(this.MessageField, value) != true)) {
                    this.MessageField = value;
                    this.RaisePropertyChanged("Message");
                }
            }
        }
        
        public event global::System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
        
        protected void RaisePropertyChanged(string propertyName) {
            global::System.ComponentModel.PropertyChangedEventHandler propertyChanged = this.PropertyChanged;
            if ((propertyChanged != null)) {
                propertyChanged(this, new global::System.ComponentModel.PropertyChangedEventArgs(propertyName));
            }
        }
    }
}
