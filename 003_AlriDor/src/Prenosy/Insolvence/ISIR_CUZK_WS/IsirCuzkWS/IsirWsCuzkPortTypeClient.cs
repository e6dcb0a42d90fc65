namespace AlriDor.Prenosy.Insolvence.ISIR_CUZK_WS.IsirCuzkWS {
    
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    public class IsirWsCuzkPortTypeClient : System.ServiceModel.ClientBase<IsirWsCuzkPortType>, IsirWsCuzkPortType {

        public IsirWsCuzkPortTypeClient() {
        }

        public IsirWsCuzkPortTypeClient(string endpointConfigurationName) : 
                base(endpointConfigurationName) {
        }

        public IsirWsCuzkPortTypeClient(string endpointConfigurationName, string remoteAddress) : 
                base(endpointConfigurationName, remoteAddress) {
        }

        public IsirWsCuzkPortTypeClient(string endpointConfigurationName, System.ServiceModel.EndpointAddress remoteAddress) : 
                base(endpointConfigurationName, remoteAddress) {
        }

        public IsirWsCuzkPortTypeClient(System.ServiceModel.Channels.Binding binding, System.ServiceModel.EndpointAddress remoteAddress) : 
                base(binding, remoteAddress) {
        }

        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        AlriDor.Prenosy.Insolvence.ISIR_CUZK_WS.IsirCuzkWS.getIsirWsCuzkDataResponse AlriDor.Prenosy.Insolvence.ISIR_CUZK_WS.IsirCuzkWS.IsirWsCuzkPortType.getIsirWsCuzkData(AlriDor.Prenosy.Insolvence.ISIR_CUZK_WS.IsirCuzkWS.getIsirWsCuzkDataRequest request) {
            return base.Channel.getIsirWsCuzkData(request);
        }

        public AlriDor.Prenosy.Insolvence.ISIR_CUZK_WS.IsirCuzkWS.isirWsCuzkData[] getIsirWsCuzkData(string ic, string rc, string druhVec, int bcVec, int rocnik, string nazevOsoby, string jmeno, System.DateTime datumNarozeni, int maxPocetVysledku, AlriDor.Prenosy.Insolvence.ISIR_CUZK_WS.IsirCuzkWS.filtrRazeniType filtrAktualniRizeni, out AlriDor.Prenosy.Insolvence.ISIR_CUZK_WS.IsirCuzkWS.isirWsCuzkStatus stav) {
            AlriDor.Prenosy.Insolvence.ISIR_CUZK_WS.IsirCuzkWS.getIsirWsCuzkDataRequest inValue = new AlriDor.Prenosy.Insolvence.ISIR_CUZK_WS.IsirCuzkWS.getIsirWsCuzkDataRequest();
            inValue.ic = ic;
            inValue.rc = rc;
            inValue.druhVec = druhVec;
            inValue.bcVec = bcVec;
            inValue.rocnik = rocnik;
            inValue.nazevOsoby = nazevOsoby;
            inValue.jmeno = jmeno;
            inValue.datumNarozeni = datumNarozeni;
            inValue.maxPocetVysledku = maxPocetVysledku;
            inValue.filtrAktualniRizeni = filtrAktualniRizeni;
            AlriDor.Prenosy.Insolvence.ISIR_CUZK_WS.IsirCuzkWS.getIsirWsCuzkDataResponse retVal = ((AlriDor.Prenosy.Insolvence.ISIR_CUZK_WS.IsirCuzkWS.IsirWsCuzkPortType)(this)).getIsirWsCuzkData(inValue);
            stav = retVal.stav;
            return retVal.data;
        }
    }
}
