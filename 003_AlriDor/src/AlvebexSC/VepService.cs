namespace AlriDor.AlvebexSC
{
    using System;
    using System.Web.Services;
    using System.Web.Services.Protocols;
    using System.Xml.Serialization;
    using System.ComponentModel;

    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "4.0.30319.18408")]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Web.Services.WebServiceBindingAttribute(Name="ProvideBinding", Namespace="urn:VepService")]
    public class VepService : System.Web.Services.Protocols.SoapHttpClientProtocol {
        
        private System.Threading.SendOrPostCallback registerCelkoveNakladyOperationCompleted;
        
        private System.Threading.SendOrPostCallback registerPrubehCestyOperationCompleted;
        
        private System.Threading.SendOrPostCallback whoamiOperationCompleted;
        
        private bool useDefaultCredentialsSetExplicitly;
        
        /// <remarks/>
        public VepService() {
            string url;
            string username;
            string password;

            if (Globals.IsWebApp())
            {
                url = Funkce.AppConfiguration.GetAppSetting("AlvebexSC_VepService_Url", "");
                username = Funkce.AppConfiguration.GetAppSetting("AlvebexSC_VepService_User", "");
                password = Funkce.AppConfiguration.GetAppSetting("AlvebexSC_VepService_Pwd", "");
            } else
            {
                url = Funkce.Parametr_cti.Get("VepService_Url");
                username = Funkce.Parametr_cti.Get("VepService_User");
                password = Funkce.Parametr_cti.Get("VepService_Pwd");

                if (url.Length == 0) throw new Exception("Není nastaven rozšiřující parametr VepService_Url");

                if (username.Length == 0)
                    Diagnostics.BraneVio.WriteLine("Není nastaven rozšiřující parametr", "VepService_User");

                if (password.Length == 0)
                    Diagnostics.BraneVio.WriteLine("Není nastaven rozšiřující parametr", "VepService_Pwd");
            }

            this.Url = url;            

            this.UseDefaultCredentials = false;
            if (!string.IsNullOrEmpty(username))
                this.Credentials = new System.Net.NetworkCredential(username, password);
        }
        
        /// <remarks/>
        public new string Url {
            get {
                return base.Url;
            }
            set {
                if ((((this.IsLocalFileSystemWebService(base.Url) == true) 
                            && (this.useDefaultCredentialsSetExplicitly == false)) 
                            && (this.IsLocalFileSystemWebService(value) == false))) {
                    base.UseDefaultCredentials = false;
                }
                base.Url = value;
            }
        }
        
        /// <remarks/>
        public new bool UseDefaultCredentials {
            get {
                return base.UseDefaultCredentials;
            }
            set {
                base.UseDefaultCredentials = value;
                this.useDefaultCredentialsSetExplicitly = true;
            }
        }
        
        /// <remarks/>
        public event registerCelkoveNakladyCompletedEventHandler registerCelkoveNakladyCompleted;
        
        /// <remarks/>
        public event registerPrubehCestyCompletedEventHandler registerPrubehCestyCompleted;
        
        /// <remarks/>
        public event whoamiCompletedEventHandler whoamiCompleted;
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("urn:ProvideAction", RequestNamespace="urn:VepService", ResponseNamespace="urn:VepService")]
        [return: System.Xml.Serialization.SoapElementAttribute("errorMessage", DataType="token")]
        public string registerCelkoveNaklady([System.Xml.Serialization.SoapElementAttribute(DataType="token")] string cisloSC, [System.Xml.Serialization.SoapElementAttribute(DataType="token")] string osobniCislo, [System.Xml.Serialization.SoapElementAttribute(DataType="token")] string prijmeni, [System.Xml.Serialization.SoapElementAttribute(DataType="token")] string jmeno, decimal totalAmount, [System.Xml.Serialization.SoapElementAttribute(DataType="token")] string totalCurrency, bool typPlatbyPrevod, bool typPlatbyHotovost, [System.Xml.Serialization.SoapElementAttribute(DataType="token")] string securityToken) {
            object[] results = this.Invoke("registerCelkoveNaklady", new object[] {
                        cisloSC,
                        osobniCislo,
                        prijmeni,
                        jmeno,
                        totalAmount,
                        totalCurrency,
                        typPlatbyPrevod,
                        typPlatbyHotovost,
                        securityToken});
            return ((string)(results[0]));
        }
        
        /// <remarks/>
        public void registerCelkoveNakladyAsync(string cisloSC, string osobniCislo, string prijmeni, string jmeno, decimal totalAmount, string totalCurrency, bool typPlatbyPrevod, bool typPlatbyHotovost, string securityToken) {
            this.registerCelkoveNakladyAsync(cisloSC, osobniCislo, prijmeni, jmeno, totalAmount, totalCurrency, typPlatbyPrevod, typPlatbyHotovost, securityToken, null);
        }
        
        /// <remarks/>
        public void registerCelkoveNakladyAsync(string cisloSC, string osobniCislo, string prijmeni, string jmeno, decimal totalAmount, string totalCurrency, bool typPlatbyPrevod, bool typPlatbyHotovost, string securityToken, object userState) {
            if ((this.registerCelkoveNakladyOperationCompleted == null)) {
                this.registerCelkoveNakladyOperationCompleted = new System.Threading.SendOrPostCallback(this.OnregisterCelkoveNakladyOperationCompleted);
            }
            this.InvokeAsync("registerCelkoveNaklady", new object[] {
                        cisloSC,
                        osobniCislo,
                        prijmeni,
                        jmeno,
                        totalAmount,
                        totalCurrency,
                        typPlatbyPrevod,
                        typPlatbyHotovost,
                        securityToken}, this.registerCelkoveNakladyOperationCompleted, userState);
        }
        
        private void OnregisterCelkoveNakladyOperationCompleted(object arg) {
            if ((this.registerCelkoveNakladyCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.registerCelkoveNakladyCompleted(this, new registerCelkoveNakladyCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("urn:ProvideAction", RequestNamespace="urn:VepService", ResponseNamespace="urn:VepService")]
        [return: System.Xml.Serialization.SoapElementAttribute("errorMessage", DataType="token")]
        public string registerPrubehCesty([System.Xml.Serialization.SoapElementAttribute(DataType="token")] string cisloSC, [System.Xml.Serialization.SoapElementAttribute(DataType="token")] string osobniCislo, [System.Xml.Serialization.SoapElementAttribute(DataType="token")] string prijmeni, [System.Xml.Serialization.SoapElementAttribute(DataType="token")] string jmeno, string prubehCesty, [System.Xml.Serialization.SoapElementAttribute(DataType="token")] string securityToken) {
            object[] results = this.Invoke("registerPrubehCesty", new object[] {
                        cisloSC,
                        osobniCislo,
                        prijmeni,
                        jmeno,
                        prubehCesty,
                        securityToken});
            return ((string)(results[0]));
        }
        
        /// <remarks/>
        public void registerPrubehCestyAsync(string cisloSC, string osobniCislo, string prijmeni, string jmeno, string prubehCesty, string securityToken) {
            this.registerPrubehCestyAsync(cisloSC, osobniCislo, prijmeni, jmeno, prubehCesty, securityToken, null);
        }
        
        /// <remarks/>
        public void registerPrubehCestyAsync(string cisloSC, string osobniCislo, string prijmeni, string jmeno, string prubehCesty, string securityToken, object userState) {
            if ((this.registerPrubehCestyOperationCompleted == null)) {
                this.registerPrubehCestyOperationCompleted = new System.Threading.SendOrPostCallback(this.OnregisterPrubehCestyOperationCompleted);
            }
            this.InvokeAsync("registerPrubehCesty", new object[] {
                        cisloSC,
                        osobniCislo,
                        prijmeni,
                        jmeno,
                        prubehCesty,
                        securityToken}, this.registerPrubehCestyOperationCompleted, userState);
        }
        
        private void OnregisterPrubehCestyOperationCompleted(object arg) {
            if ((this.registerPrubehCestyCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.registerPrubehCestyCompleted(this, new registerPrubehCestyCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("urn:ProvideAction", RequestNamespace="urn:VepService", ResponseNamespace="urn:VepService")]
        [return: System.Xml.Serialization.SoapElementAttribute("whoamiReturn")]
        public string whoami() {
            object[] results = this.Invoke("whoami", new object[0]);
            return ((string)(results[0]));
        }
        
        /// <remarks/>
        public void whoamiAsync() {
            this.whoamiAsync(null);
        }
        
        /// <remarks/>
        public void whoamiAsync(object userState) {
            if ((this.whoamiOperationCompleted == null)) {
                this.whoamiOperationCompleted = new System.Threading.SendOrPostCallback(this.OnwhoamiOperationCompleted);
            }
            this.InvokeAsync("whoami", new object[0], this.whoamiOperationCompleted, userState);
        }
        
        private void OnwhoamiOperationCompleted(object arg) {
            if ((this.whoamiCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.whoamiCompleted(this, new whoamiCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <remarks/>
        public new void CancelAsync(object userState) {
            base.CancelAsync(userState);
        }
        
        private bool IsLocalFileSystemWebService(string url) {
            if (((url == null) 
                        || (url == string.Empty))) {
                return false;
            }
            System.Uri wsUri = new System.Uri(url);
            if (((wsUri.Port >= 1024) 
                        && (string.Compare(wsUri.Host, "localHost", System.StringComparison.OrdinalIgnoreCase) == 0))) {
                return true;
            }
            return false;
        }
    }
}
