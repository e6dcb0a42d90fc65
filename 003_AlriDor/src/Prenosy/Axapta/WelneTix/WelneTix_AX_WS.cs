/*
 * Maps employees into HCM import requests for Axapta and sends them to its employee import web
 * service. GetAXData flattens one ZamestnanecType into one RequestFullPagedList per employment
 * relation, validates required string fields by reflection, and throws when any are empty.
 * SendData loads a WCF configuration file on each call, resolves binding and endpoint, attaches
 * the token as an HTTP Authorization header plus user credentials, and reports the outcome as a
 * Result. Credentials, token and config path are fixed at construction and shared by all calls.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.Globalization;
using ServiceReference_AX = PeldaTro.ServiceReference_AX;

namespace AlriDor.Prenosy.Axapta.WelneTix
{

    // data for export
    public class AXExportData
    {
        /// <summary>
        /// Groups a request, its change-tracking values and the service response for one exported
        /// item.
        /// </summary>
        public ServiceReference_AX.RequestFullPagedList RequestData { get; set; }
        public ChangeDataInfo ChangeDataInfo { get; set; }
        public ServiceReference_AX.ResponsePagedList Response { get; set; }

        public AXExportData()
        {
        }
    }

    /// <summary>
    /// Change-tracking values carried as plain strings next to an export.
    /// </summary>
    public class ChangeDataInfo
    {
        public string IdList { get; set; }

        public string ProcessState { get; set; }
    }

    // Operations on Axapta and external web service.
    public class WelneTix_AX_WS
    {
        private string _Endpoint = String.Empty;
        private string _UserName = String.Empty;
        private string _Password = String.Empty;
        private string _Token = String.Empty;
        private string _ConfigFile = String.Empty;

        // required items in AX
        private string[] _RequiredItems = new string[]
            {
                "JT",
                "DatumNarozeni",
                "Jmeno",
                "Prijmeni",
                "Mesto",
                "StatKod",
                "KmenoveStrediskoID",
                "CisloZamestnanceVeSpolecnosti",
                "SpolecnostICO",
                "SpolecnostSidloStatKod",
                "SpolecnostZdroj",
                "DuvodKod",
                "DuvodNazev",
                "PlatnostOd",
                "PlatnostDo",
                "CisloPracovnihoPomeruVeSpolecnosti",
                "ZahajeniPracovnihoPomeru",
                "PracovniMistoID",
                "PracovniMistoCislo",
                "PracovniMistoNazev"
            };

        /// <summary>
        /// Only credentials, token and config path are taken; the endpoint address comes from the
        /// config file on each SendData.
        /// </summary>
        public WelneTix_AX_WS(TransferParameters aTransferParameters)
        {
            _UserName = aTransferParameters.UserName;
            _Password = aTransferParameters.Password;
            _Token = aTransferParameters.Token;
            _ConfigFile = aTransferParameters.ConfigFile;
        }

        /// <summary>
        /// Formats the date part as yyyy-MM-dd with no time; null yields an empty string, which the
        /// required-field check later treats as missing.
        /// </summary>
        private string _GetDate(DateTime? aDate)
        {
            if (aDate.HasValue)
                return aDate?.ToString("yyyy-MM-dd");
            return String.Empty;
        }

        /// <summary>
        /// Writes the timestamp to whole seconds with no offset; fractions of a second are dropped.
        /// </summary>
        private ServiceReference_AX.DatumACasZmeny _GetDatumACasZmeny(DateTime aDateTime)
        {
            return new ServiceReference_AX.DatumACasZmeny()
            {
                DatumACasZmenyMember = aDateTime.ToString("yyyy-MM-ddTHH:mm:ss")
            };
        }

        /// <summary>
        /// Copies each absence into a service Vyneti, dates through _GetDate, so an open-ended
        /// PlatnostDo becomes an empty string.
        /// </summary>
        private ServiceReference_AX.Vyneti[] _GetSeznamVyneti(AbsenceType [] aAbsence)
        {
            if (aAbsence == null || aAbsence.Length == 0)
                return new ServiceReference_AX.Vyneti[0];

            List<ServiceReference_AX.Vyneti> list = new List<ServiceReference_AX.Vyneti>();
            foreach(AbsenceType item in aAbsence)
            {
                ServiceReference_AX.Vyneti vyn = new ServiceReference_AX.Vyneti();
                vyn.DuvodKod = item.DuvodKod;
                vyn.DuvodNazev = item.DuvodNazev;
                vyn.PlatnostOd = _GetDate(item.PlatnostOd);
                vyn.PlatnostDo = _GetDate(item.PlatnostDo);
                list.Add(vyn);
            }
            return list.ToArray();
        }

        // Check if not null
        private void _CheckNotNullValues(object aData, String aPersonalNumber, String aContractNumber, ref string aErrMessage)
        {
            // At the top level the employee and contract numbers come from the request itself;
            // recursive calls receive them as arguments. Both parameters are by value, so these
            // assignments stay inside this call.
            if (aData.GetType() == typeof(ServiceReference_AX.RequestFullPagedList))
            {
                ServiceReference_AX.RequestFullPagedList item =
                    (ServiceReference_AX.RequestFullPagedList)(aData);

                aPersonalNumber = item.CisloZamestnanceVeSpolecnosti;
                aContractNumber = item.CisloPracovnihoPomeruVeSpolecnosti;
            }

            // Null property values are skipped, so only strings that are present but empty count
            // as missing, and only when the name is in _RequiredItems and both numbers are known.
            foreach (PropertyInfo pInfo in aData.GetType().GetProperties())
            {
                object value = pInfo.GetValue(aData, null);
                if (value == null)
                    continue;

                if (value.GetType() == typeof(String))
                {
                    string propertyName = pInfo.Name;
                    if (String.IsNullOrEmpty(value.ToString()) &&
                        _RequiredItems.Contains(propertyName) &&
                        aPersonalNumber != null &&
                        aContractNumber != null)
                    {
                        // Messages for several missing fields are joined with single spaces into
                        // one text.
                        if (aErrMessage.Length > 0)
                            aErrMessage += " ";
                        aErrMessage += "U zaměstnance " + aPersonalNumber + "/" + aContractNumber + " není vyplněn povinný údaj '" + propertyName + "'!";
                    }
                }
                else if (value.GetType() == typeof(ServiceReference_AX.AdresaPobytu) ||
                         value.GetType() == typeof(ServiceReference_AX.Vyneti))
                {
                    // Nested address and absence objects are checked with the same numbers, so
                    // their gaps are reported under the owning employee and contract.
                    _CheckNotNullValues(value, aPersonalNumber, aContractNumber, ref aErrMessage); // search in deeper level
                }
            }
        }

        // get data which will be send to AX
        public List<ServiceReference_AX.RequestFullPagedList> GetAXData(ZamestnanecType aEmployee)
        {
            List<ServiceReference_AX.RequestFullPagedList> retData = new List<ServiceReference_AX.RequestFullPagedList>();

            string empty = string.Empty;
            // A null employee yields an empty list rather than an error.
            if (aEmployee == null)
                return retData;

            // Employee-level fields are repeated in every request; only relation, position and
            // superior fields differ between them, and each request gets a fresh GUID as
            // REQUEST_ID.
            foreach (PPVType ppv in aEmployee.PPV)
            {
                // item from source system
                ServiceReference_AX.RequestFullPagedList item = new ServiceReference_AX.RequestFullPagedList();

                item.REQUEST_ID = Guid.NewGuid().ToString();
                item.JT = aEmployee.EvidCislo ?? empty;
                item.DatumNarozeni = _GetDate(aEmployee.DatumNarozeni);
                item.RC = aEmployee.RodneCislo ?? empty;
                item.TitulPred = aEmployee.TitulPred ?? empty;
                item.TitulZa = aEmployee.TitulZa ?? empty;
                item.Jmeno = aEmployee.Jmeno ?? empty;
                item.Prijmeni = aEmployee.Prijmeni ?? empty;
                item.RodnePrijmeni = aEmployee.RodnePrijmeni ?? empty;
                item.DalsiDrivejsiPrijmeni = empty;
                item.OsobniDataPoznamka = empty;
                // Unlike most text fields, StPrisl, SpolecnostNazev and PracStrNazev get no
                // empty-string fallback, so null passes through.
                item.ZamestnanecStatniPrislusnostKod = aEmployee.StPrisl;
                // AdresaPobytu is read without a null check and must be set on the employee.
                ServiceReference_AX.AdresaPobytu adrPobytu = new ServiceReference_AX.AdresaPobytu();
                adrPobytu.Ulice = aEmployee.AdresaPobytu.Ulice ?? empty;
                adrPobytu.Mesto = aEmployee.AdresaPobytu.Mesto ?? empty;
                adrPobytu.PSC = aEmployee.AdresaPobytu.PSC ?? empty;
                adrPobytu.StatKod = aEmployee.AdresaPobytu.StatKod ?? empty;
                adrPobytu.AdresaPosledniZmena = _GetDatumACasZmeny(aEmployee.AdresaPobytu.AdresaPosledniZmena);
                item.AdresaPobytu = adrPobytu;
                item.BankovniUcet = aEmployee.BankovniUcet ?? empty;
                item.KmenoveStrediskoID = aEmployee.KmenStr ?? empty;
                item.OsobniUdajePosledniZmena = _GetDatumACasZmeny(aEmployee.OsobniUdajePosledniZmena);
                // Numeric identifiers are turned into strings with ToString using the current
                // culture.
                item.CisloZamestnanceVeSpolecnosti = aEmployee.OsCislo.ToString();
                item.SpolecnostICO = aEmployee.SpolecnostICO ?? empty;
                item.SpolecnostID = aEmployee.SpolecnostID.ToString();
                item.SpolecnostSidloStatKod = aEmployee.SpolecnostSidloStatKod ?? empty;
                item.SpolecnostZdroj = aEmployee.SpolecnostZdroj ?? empty;
                item.NazevSpolecnosti = aEmployee.SpolecnostNazev;
                item.SeznamVyneti = _GetSeznamVyneti(aEmployee.SeznamVyneti);
                item.CisloPracovnihoPomeruVeSpolecnosti = ppv.CisloPom.ToString();
                item.PracovniPomerPoznamka = ppv.PracovniPomerPoznamka ?? empty;
                item.PracovniStrediskoID = ppv.PracStr ?? empty;
                item.NazevStrediska = ppv.PracStrNazev;
                item.ZahajeniPracovnihoPomeru = _GetDate(ppv.ZahajeniPracovnihoPomeru);
                item.DruhPracovnihoPomeruKod = ppv.DruhPracovnihoPomeruKod ?? empty;
                item.DruhPracovnihoPomeruNazev = ppv.DruhPracovnihoPomeruNazev ?? empty;
                item.DelkaUvazkuKod = ppv.DelkaUvazkuKod ?? empty;
                item.DelkaUvazkuNazev = ppv.DelkaUvazkuNazev ?? empty;

                // A dot separator is forced so the workload does not depend on machine culture,
                // e.g. 37.5 stays "37.5" even where the culture would use a comma.
                NumberFormatInfo numberFormatInfo = new NumberFormatInfo();
                numberFormatInfo.NumberDecimalSeparator = ".";
                item.ZakonnyUvazek = (ppv.ZakonnyUvazek == -1) ? empty : ppv.ZakonnyUvazek.ToString(numberFormatInfo);
                item.PracovniMistoKod = ppv.PracovniMistoPrirazene.ID.ToString();
                item.PracovniMistoCislo = ppv.PracovniMistoPrirazene.Cislo ?? empty;
                item.PracovniMistoNazev = ppv.PracovniMistoPrirazene.Nazev ?? empty;
                item.PracovniMistoPosledniZmena = _GetDatumACasZmeny(ppv.PracovniMistoPrirazene.PracovniMistoPosledniZmena);
                item.NadrizenePracovniMistoKod = empty;
                item.NadrizenePracovniMistoCislo = empty;
                item.NadrizenePracovniMistoJT = empty;
                // Superior fields stay empty unless the superior position has a number and its
                // first current holder maps to a non-empty JT through WelneTix_AX_Data._GetJT;
                // then all three are filled together.
                if (ppv.PracovniMistoNadrizene != null)
                {
                    string supOSCislo = String.Empty;
                    // Each access to OsCisList reruns its query; only the first personal number is
                    // used.
                    if (ppv.PracovniMistoNadrizene.OsCisList.Count > 0)
                        supOSCislo = WelneTix_AX_Data._GetJT(ppv.PracovniMistoNadrizene.OsCisList[0]);
                    if (!String.IsNullOrEmpty(ppv.PracovniMistoNadrizene.Cislo) && !String.IsNullOrEmpty(supOSCislo))
                    {
                        item.NadrizenePracovniMistoKod = ppv.PracovniMistoNadrizene.ID.ToString();
                        item.NadrizenePracovniMistoCislo = ppv.PracovniMistoNadrizene.Cislo;
                        item.NadrizenePracovniMistoJT = supOSCislo;
                    }
                }
                item.DatumPlanovanehoOdchodu = _GetDate(ppv.DatumPlanovanehoOdchodu);
                item.UkonceniPracovnihoPomeru = _GetDate(ppv.UkonceniPracovnihoPomeru);
                item.PracovniPomerPosledniZmena = _GetDatumACasZmeny(ppv.PracovniPomerPosledniZmena);

                // The item is added before validation; if validation throws, the caller receives
                // no list at all.
                retData.Add(item);

                string errMessage = string.Empty;
                // Passing null numbers makes _CheckNotNullValues read them from the request.
                _CheckNotNullValues(item, null, null, ref errMessage); // required fields must have value
                if (errMessage.Length > 0)
                    throw new Exception(errMessage);
            }

            return retData;
        }

        // get response from AX (or errors)
        public Result SendData(ServiceReference_AX.RequestFullPagedList aData)
        {
            Result retVal = new Result();
            string endpointConfigName = "BasicHttpBinding_HcmEmployeeImportService";
            string uri = String.Empty;

            // The token is checked before the config file is read, so a missing token fails
            // without loading it.
            if (String.IsNullOrWhiteSpace(_Token))
                throw new Exception("Není zadán TOKEN.");

            // The config file is loaded anew on each call; binding and endpoint are both resolved
            // by the fixed name in endpointConfigName.
            WSAppConfigSetting config = GetAppConfig();
            System.ServiceModel.Channels.Binding binding = config.ResolveBinding(endpointConfigName);
            System.ServiceModel.Configuration.ChannelEndpointElement endpoint =
                config.ResolveEndpoint(endpointConfigName);
            if (endpoint == null)
                throw new Exception("Není zadán endpoint.");
            uri = endpoint.Address.ToString();

            // vytvoření hlavičky web serv.
            HttpRequestMessageProperty http = new HttpRequestMessageProperty();
            // The token is sent verbatim as the Authorization header value; no scheme prefix is
            // added here.
            http.Headers[System.Net.HttpRequestHeader.Authorization] = _Token;
            
            try
            {
                ServiceReference_AX.HcmEmployeeImportServiceClient service = new ServiceReference_AX.HcmEmployeeImportServiceClient(binding, new EndpointAddress(uri));

                service.ClientCredentials.UserName.UserName = _UserName;
                service.ClientCredentials.UserName.Password = _Password;

                // The header must be set inside an OperationContextScope on the client's channel
                // so it is attached to the outgoing processService message.
                using (OperationContextScope scope = new OperationContextScope(service.InnerChannel))
                {
                    OperationContext.Current.OutgoingMessageProperties[HttpRequestMessageProperty.Name] = http;
                    ServiceReference_AX.CallContext context =
                        new ServiceReference_AX.CallContext();
                    // Company, language and the empty MessageId and PartitionKey are fixed for
                    // every call; LogonAsUser repeats the credential user name.
                    context.LogonAsUser = _UserName;
                    context.Company = "dat";
                    context.Language = "cs";
                    context.MessageId = String.Empty;
                    context.PartitionKey = String.Empty;
                    ServiceReference_AX.ResponsePagedList valResponse = service.processService(context, aData);
                    retVal.Response = valResponse;

                    // Trimmed so surrounding whitespace in the status is ignored; the comparison
                    // stays case-sensitive. The response is stored for both outcomes.
                    if (valResponse.VysledekResponse.Trim() == "OK") // data was successfully sent to AX
                    {
                        retVal.Message = "OK";
                    }
                    else
                    {
                        // AX returns only status Err
                        retVal.Message = "Err";
                        retVal.Error = "Při přenosu nastala chyba.";
                    }
                
                }
            }
            catch (FaultException<ServiceReference_AX.AifFault>)
            {
                // ai fault = AX exception
                throw new Exception("V AX došlo k interní chybě, je potřeba kontaktovat správce AX.");
            }
            catch (Exception ex)
            {
                throw ex;
            }

            return retVal;
        }

        /// <summary>
        /// Builds a new WSAppConfigSetting from _ConfigFile each time; a blank path throws before
        /// anything is loaded.
        /// </summary>
        public WSAppConfigSetting GetAppConfig()
        {
            if (String.IsNullOrWhiteSpace(_ConfigFile))
                throw new Exception("Není zadána cesta ke konfiguračnímu souboru pro přenos do AX.");
            WSAppConfigSetting config = new WSAppConfigSetting(_ConfigFile);
            if (config == null)
                throw new Exception("Nepodařilo se načíst konfigurační soubor pro přenos do AX.");
            return config;
        }
    }


    /// <summary>
    /// SendData sets Message to "OK" or "Err". IsError is true only when Error holds non-whitespace
    /// text, which SendData sets only for a non-OK status.
    /// </summary>
    public class Result
    {
        public ServiceReference_AX.ResponsePagedList Response { get; set; }
        public string Message { get; set; }
        public string Error { get; set; }
        public bool IsError
        {
            get { return !String.IsNullOrWhiteSpace(Error); }
        }
    }
}
