/*
 * Sends a batch of import journal transactions to a SOAP journal batch service over WCF.
 * SendMessage(aData) opens an external configuration file and reads the first client endpoint, its
 * UPN identity, and the size and timeout limits of the first configured wsHttpBinding. It builds
 * the service client with the Windows credentials given to the constructor and stores the data. It
 * then calls the protected SendMessage, which opens an OperationContextScope so PrepareHeader can
 * add the MessageId, DestinationEndpoint and From headers before CallAifCustomerService_Create
 * wraps the data in one batch header and calls create. Progress text accumulates in Message.
 */
using AlriDor.Prenosy.Axapta.WelneTix;
using System;
using System.Configuration;
using System.Runtime.Serialization;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.ServiceModel.Configuration;
using System.Xml;

namespace AlriDor.Prenosy.Axapta
{
    /// <summary>
    /// Třída pro odesílání Import deníků pro jejich následné zpracování v Axapta
    /// </summary>
    public class Axapta_JournalBatchServiceWS
    {
        #region DEKLARACE PROMENNYCH
        /// <summary>
        /// Created anew on each SendMessage(aData) call, so the protected SendMessage and
        /// CallAifCustomerService_Create depend on that call having run first.
        /// </summary>
        private AlriDor.Prenosy.AxaptaService.JournalBatchService.JournalBatchServiceClient _JournalBatchServiceClient;

        /// <summary>
        /// Set by SendMessage(aData) just before sending; CallAifCustomerService_Create places the
        /// whole array under a single batch header.
        /// </summary>
        private AlriDor.Prenosy.AxaptaService.JournalBatchService.AxdEntity_AC_ImportJournalBatchTrans[] _Data;

        private string _ImportBatchName;
        /// <summary>
        /// Given to the constructor but replaced in SendMessage(aData) by the address of the first
        /// client endpoint in the configuration file.
        /// </summary>
        private string _Endpoint;
        /// <summary>
        /// Domain, user name and password become the Windows client credentials; the user name also
        /// forms the SourceEndpointUser header value.
        /// </summary>
        private string _Domain;
        private string _UserName;
        private string _Password;

        #region SEND MESSAGE (HEADER)
        /// <summary>
        /// Works as an append-only log: each set adds "- " + value + newline instead of replacing.
        /// After one successful send it holds "- MessageId = &lt;guid&gt;", "- CREATE", "- Dávka
        /// odeslána..." and "- CREATE" on separate lines.
        /// </summary>
        public string Message
        {
            get { return _Message; }
            set { _Message = _Message + "- " + value + "\n"; }
        }
        private string _Message = string.Empty;
        /// <summary>
        /// Stays empty with the five-argument constructor, and SendMessage(aData) then throws
        /// because it requires a configuration file path.
        /// </summary>
        private string _ConfigFile = "";
        /// <summary>
        /// Read from appSettings in SendMessage(aData); PrepareHeader parses it with new Uri, so it
        /// must hold an absolute URI.
        /// </summary>
        private string _SourceEndpointUser_UriEndpoint = "";
        /// <summary>
        /// Taken from the identity of the first client endpoint and used as the expected server
        /// UPN.
        /// </summary>
        private string _UserPrincipalName = "";
        #endregion

        #endregion

        #region KONSTRUKTOR
        public Axapta_JournalBatchServiceWS(string aImportBatchName, string aEndpoint, string aDomain, string aUserName, string aPassword)
        {
            _ImportBatchName = aImportBatchName;
            _Endpoint = aEndpoint;
            _Domain = aDomain;
            _UserName = aUserName;
            _Password = aPassword;
        }
        public Axapta_JournalBatchServiceWS(string aImportBatchName, string aEndpoint, string aDomain, string aUserName, string aPassword, string aConfigFile)
        {
            _ImportBatchName = aImportBatchName;
            _Endpoint = aEndpoint;
            _Domain = aDomain;
            _UserName = aUserName;
            _Password = aPassword;
            _ConfigFile = aConfigFile;
        }

        #endregion

        #region PRIVATE METODY
        /// <summary>
        /// Looks up aKey in the appSettings of the mapped configuration. A missing key and an empty
        /// or whitespace value each raise their own exception, so callers never receive a blank
        /// string.
        /// </summary>
        private string _GetAppSettingValue(System.Configuration.Configuration aConfig, string aKey)
        {
            string rXmlKey = string.Empty;

            var configNode = aConfig.AppSettings.Settings[aKey];
            if (configNode == null)
            {
                throw new Exception("V konfiguračním souboru není zadán parametr '" + aKey + "'");
            }

            string value = configNode.Value;
            if (string.IsNullOrWhiteSpace(value))
            {
                throw new Exception("V konfiguračním souboru není zadána hodnota parametru '" + aKey + "'");
            }
            return value;
        }
        #endregion

        #region PUBLIC METODY
        /// <summary>
        /// Serializes aObj with DataContractSerializer into an in-memory XML string, then writes
        /// that string as UTF-8 followed by a line break. A null aObj fails at GetType before
        /// anything is written.
        /// </summary>
        public void SaveDataToFile(object aObj, string aFileName)
        {
            string xmlSerialized = "";
            System.Runtime.Serialization.DataContractSerializer dcs = new DataContractSerializer(aObj.GetType());
            var stringWriter = new System.Text.StringBuilder();
            var settings = new XmlWriterSettings();
            using (var xmlWriter = XmlWriter.Create(stringWriter))
            {
                dcs.WriteObject(xmlWriter, aObj);
            }
            xmlSerialized = stringWriter.ToString();
            // The suffix is appended straight to aFileName with no separator, so "C:\\out\\batch"
            // becomes "C:\\out\\batchPeltaTix.xml"; an existing file is overwritten.
            System.IO.StreamWriter file = new System.IO.StreamWriter(aFileName + "PeltaTix.xml", false, System.Text.Encoding.UTF8);
            file.WriteLine(xmlSerialized);
            file.Close();
        }
        /// <summary>
        /// Reads all connection settings from the configuration file on every call, so changes to
        /// the file take effect on the next send without creating a new instance.
        /// </summary>
        public void SendMessage(AlriDor.Prenosy.AxaptaService.JournalBatchService.AxdEntity_AC_ImportJournalBatchTrans[] aData)
        {
            #region Read config file

            // The APP_CONFIG_FILE value is set before the path is checked, so an empty path is
            // still stored in the app domain before the exception is thrown.
            AppDomain.CurrentDomain.SetData("APP_CONFIG_FILE", _ConfigFile);

            if (String.IsNullOrWhiteSpace(_ConfigFile))
            {
                throw new Exception("Není zadán konfigurační soubor!");
            }

            // The file map opens the given file as an exe configuration, separate from the
            // application's own config file.
            System.Configuration.ExeConfigurationFileMap fileMap = new ExeConfigurationFileMap();
            fileMap.ExeConfigFilename = _ConfigFile;
            Configuration config = ConfigurationManager.OpenMappedExeConfiguration(fileMap, ConfigurationUserLevel.None);

            //Načtení parametru pro sekci system.serviceModel.bindings
            _SourceEndpointUser_UriEndpoint = _GetAppSettingValue(config, "SourceEndpointUser_UriEndpoint");
            #endregion
            #region Set parameters for service call
            // Only the first client endpoint is read. Its address overrides the constructor
            // endpoint, and its identity must contain a userPrincipalName.
            var clientSection = config.GetSection("system.serviceModel/client") as ClientSection;
            ChannelEndpointElement ce = clientSection.Endpoints[0];
            _Endpoint = ce.Address.ToString();
            _UserPrincipalName = clientSection.Endpoints[0].Identity.UserPrincipalName.Value;
            //Získání WSHttpBindingElementu
            var bindingsSection = config.GetSection("system.serviceModel/bindings") as BindingsSection;
            // Only the first configured wsHttpBinding is read. When none exists, bindingElement
            // stays null and the block below is skipped, leaving the WSHttpBinding defaults.
            WSHttpBindingElement bindingElement = bindingsSection.WSHttpBinding != null && bindingsSection.WSHttpBinding.ConfiguredBindings.Count > 0
                ? (WSHttpBindingElement)bindingsSection.WSHttpBinding.ConfiguredBindings[0]
                : null;
            //Set values for binding
            System.ServiceModel.WSHttpBinding wsHttpBinding = new System.ServiceModel.WSHttpBinding();
            if (bindingsSection.WSHttpBinding != null
                && bindingsSection.WSHttpBinding.ConfiguredBindings.Count > 0)
            {
                wsHttpBinding.MaxReceivedMessageSize = bindingElement.MaxReceivedMessageSize;
                wsHttpBinding.MaxBufferPoolSize = bindingElement.MaxBufferPoolSize;
                wsHttpBinding.OpenTimeout = bindingElement.OpenTimeout;
                wsHttpBinding.CloseTimeout = bindingElement.CloseTimeout;
                wsHttpBinding.SendTimeout = bindingElement.SendTimeout;
                wsHttpBinding.ReceiveTimeout = bindingElement.ReceiveTimeout;
            }
            //Identita serveru
            var identity = EndpointIdentity.CreateUpnIdentity(_UserPrincipalName);
            //Endpoint
            EndpointAddress endpointAdress = new EndpointAddress(new Uri(_Endpoint), identity);
            // The client is built in code from a fresh binding. Only the six size and timeout
            // values are copied from the file, so other binding attributes there, security
            // included, keep their WSHttpBinding defaults.
            _JournalBatchServiceClient = new AlriDor.Prenosy.AxaptaService.JournalBatchService.JournalBatchServiceClient(wsHttpBinding, endpointAdress);

            // Windows credentials come from the constructor, not from the configuration file.
            _JournalBatchServiceClient.ClientCredentials.Windows.ClientCredential.Domain = _Domain;
            _JournalBatchServiceClient.ClientCredentials.Windows.ClientCredential.UserName = _UserName;
            _JournalBatchServiceClient.ClientCredentials.Windows.ClientCredential.Password = _Password;
            #endregion

            // Kept in a field because CallAifCustomerService_Create takes no parameters and reads
            // the data from here.
            _Data = aData;

            //Odeslání dávky
            this.SendMessage("CREATE");
        }

        /// <summary>
        /// Odeslání import deníků na server
        /// </summary>
        /// <param name="action"></param>
        protected void SendMessage(String action)
        {
            // The catch rethrows with throw;, so callers receive the original exception and stack
            // trace unchanged.
            try
            {
                // Headers added through OperationContext.Current apply only to calls made on this
                // channel while the scope is open. PrepareHeader and the create call must
                // therefore both run inside it.
                using (new OperationContextScope(_JournalBatchServiceClient.InnerChannel))
                {
                    PrepareHeader();

                    // Only "CREATE" sends anything; any other action prepares headers and returns.
                    // The action is logged before and after the call, so a failing create leaves
                    // only the first entry.
                    if (action == "CREATE")
                    {
                        this.Message = action;
                        this.CallAifCustomerService_Create();
                        this.Message = action;
                    }
                }
            }
            catch (Exception)
            {
                throw;
            }
        }
        /// <summary>
        /// Připraví data pro odeslání
        /// </summary>
        protected void PrepareHeader()
        {
            //Měl bych zaslat pokaždé nový MessageId
            //Nastavíme ho nově ne pokaždé při vytvoření konstruktoru
            Guid guidMessageId = Guid.NewGuid();
            // The GUID is logged in Message and then set as the MessageId header of this call.
            this.Message = "MessageId = " + guidMessageId.ToString();
            SetHeader_MessageId(guidMessageId);

            SetHeader_DestinationEndpoint("CZN");

            String _EndpointUser = "zendevik\\" + _UserName;
            Uri uri = new Uri(_SourceEndpointUser_UriEndpoint);
            SetHeader_SourceEndpointUser(uri, _EndpointUser);
        }
        /// <summary>
        /// Nastavení message id.
        /// Pomocí toho se řeší deduplikace zpráv - každá zpráva s jiným message id je jiná
        /// I pokud by opakovaně s mezičasem odešlu tu stejnou data, je to tím jiná dotace a musí být zpracována.
        /// </summary>
        /// <param name="_guidMessageId"></param>
        protected void SetHeader_MessageId(Guid _guidMessageId)
        {
            // UniqueId wraps the GUID in the type that the WCF MessageId header expects.
            UniqueId uniqueId = new UniqueId(_guidMessageId);
            OperationContext.Current.OutgoingMessageHeaders.MessageId = uniqueId;
        }
        /// <summary>
        /// Nastaví header endpointu odesílajícího aplikace s kterým jsou příchozí zprávy asociovány. 
        /// Identifikuje aplikaci, která odesílá zprávu.
        /// _uriEndpoint - URI endpointu
        /// _EndpointUser - EndpointUser
        /// </summary>
        protected void SetHeader_SourceEndpointUser(Uri _uriEndpoint, String _EndpointUser)
        {
            // The header content is the endpoint user string, qualified by the services namespace
            // that the receiving side reads.
            AddressHeader HeaderAddress = AddressHeader
                .CreateAddressHeader("SourceEndpointUser", @"http://schemas.microsoft.com/dynamics/2008/01/services", _EndpointUser);

            // The header travels inside an EndpointAddress built from the configured URI, and that
            // address becomes the From header.
            EndpointAddressBuilder endpointAddressBuilder = new EndpointAddressBuilder(new EndpointAddress(_uriEndpoint, HeaderAddress));
            EndpointAddress endpointAddress = endpointAddressBuilder.ToEndpointAddress();

            //Identifikuje, že appka, kterou odesílá zprávu vlastní
            OperationContext.Current.OutgoingMessageHeaders.From = endpointAddress;
        }
        /// <summary>
        /// Nastaví header endpointu aplikace kam má zpráva dorazit.
        /// _destinationEndpointName (titulek endpointu)
        /// </summary>
        protected void SetHeader_DestinationEndpoint(String _destinationEndpointName)
        {
            // The header is added to the outgoing list; each call opens a new scope, so it appears
            // once per message.
            MessageHeader headerDestination = MessageHeader
                .CreateHeader("DestinationEndpoint", @"http://schemas.microsoft.com/dynamics/2008/01/services", _destinationEndpointName);

            OperationContext.Current.OutgoingMessageHeaders.Add(headerDestination);
        }
        /// <summary>
        /// Volání servisy
        /// </summary>
        protected void CallAifCustomerService_Create()
        {
            // Builds the request as one batch with exactly one header element carrying the import
            // batch name and all transactions.
            var axdJournalBatch = new AxaptaService.JournalBatchService.AxdJournalBatch();

            var ac_ImportJournalBatchHeader = new AxaptaService.JournalBatchService.AxdEntity_AC_ImportJournalBatchHeader[1];
            ac_ImportJournalBatchHeader[0] = new AxaptaService.JournalBatchService.AxdEntity_AC_ImportJournalBatchHeader();
            ac_ImportJournalBatchHeader[0].ImportBatchName = _ImportBatchName;
            ac_ImportJournalBatchHeader[0].AC_ImportJournalBatchTrans = _Data;

            axdJournalBatch.AC_ImportJournalBatchHeader = ac_ImportJournalBatchHeader;

            // The call is synchronous and any service fault propagates out through SendMessage, so
            // the completion text is logged only after it returns.
            _JournalBatchServiceClient.create(axdJournalBatch);
            this.Message = "Dávka odeslána...";
        }
        #endregion

    }
}
