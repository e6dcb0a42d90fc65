/*
 * Declares the server's WCF service contracts and one shared enum. The interfaces hold no logic;
 * they only set which operations a host exposes and how calls bind to them. IWCFService is a
 * SOAP-style contract in which only members carrying OperationContract become callable operations,
 * and many of them take the AsCredential that LogIn returns. ICyviLor exchanges CyviLor_Parameters
 * for a CyviLor_Response in each of its four operations. ICyviLorMob is the REST contract for the
 * mobile app: each operation is mapped to a URI template, GET operations read the token and
 * filters from the query string, and every operation returns its payload as a string.
 */
using AlriDor.AS.ASClasses;
using AlriDor.PriveNor;
using System;
using System.Collections.Generic;
using System.ServiceModel;
using System.ServiceModel.Activation;
using WCFLib.CyviLor;
using AlriDor.Extensions;
using WCFLib.CyviLor.Token;
using WCFLib.CyviLor.MobileApp;

#region ContractAndDataClassy

namespace AlriDor.AS.WCF
{
    #region ContractOfWCFService

    /// <summary>
    /// Members without OperationContract remain ordinary interface methods. WCF leaves them out of
    /// the published contract, so implementations must still provide them, but remote clients
    /// cannot call them.
    /// </summary>
    [ServiceContractAttribute(Namespace = "http://AlriDor.AS.WCF")] // jmenný prostor v rámci kterého je WCF service vystavovaná - používeno v die WSDL souboru
    public interface IWCFService
    {

        /// <summary>
        /// Produces the AsCredential that Disconnect and the other credential-taking members
        /// accept.
        /// </summary>
        [OperationContract]
        AsCredential LogIn(string pMachineName, int pMachineProcId, string pUserName, string pDbConnectName, string pControllCheckFromUser, int pInstanceNumber);

        [OperationContract]
        bool Disconnect(AsCredential pAsCredential);

        /// <summary>
        /// None of the members from here through GetAktualniKurzy has OperationContract, so none of
        /// them is reachable through the service endpoint.
        /// </summary>
        OutputResult SynchronizedResult(SqlHelper pHelper, AsCredential pAsCredential);

        List<EParam> GetE_params(AsCredential pAsCredential);

        bool SendEmail(AsCredential pAsCredential);

        bool SendEncryptedEmail(AsCredential pAsCredential);

        bool PutNotificationToServer(AsCredential pAsCredential, NotificationWrapper pWrapper);

        ExitRunMaP RunMaPInConsole(string pParams, AsCredential pAsCredential);

        List<KurzovniListek> GetKurzy(AsCredential pAsCredential, DateTime pDateTime);

        List<KurzovniListek> GetAktualniKurzy(AsCredential pAsCredential);

        /// <summary>
        /// This operation and the next two take no AsCredential, so nothing in the contract ties
        /// them to a LogIn. They return arrays, which serialize as a sequence of the element type.
        /// </summary>
        [OperationContract]
        NakladovaTransakceMezd[] GetNakladoveTransakceMezd(int rok, int mesic);

        [OperationContract]
        PlatebniPrikazMzdovychTransakci[] GetPlatebniPrikazMzdovychTransakci(int rok, int mesic);

        [OperationContract]
        EvidencniUdajeZamestnancu[] GetEvidencniUdajeZamestnancu();


        #region Testy poslání Decimal 
        /// <summary>
        /// In this region only TestDecimal and TestDecimalToString are operations; TestZakaznik and
        /// IsEnabled are not exposed.
        /// </summary>
        [OperationContract]
        decimal TestDecimal();

        [OperationContract]
        string TestDecimalToString();

        string TestZakaznik();

        bool IsEnabled(string zak);
        #endregion

       
        /// <summary>
        /// Has no OperationContract, so it is not part of the exposed contract either.
        /// </summary>
        List<string> GetResources();
    }
    #endregion

    #region ContractOfWebAPIService
    /// <summary>
    /// Shares its XML namespace with ICyviLorMob. Its parameter and response types are the same
    /// pair that RequestData builds and fills for mobile requests.
    /// </summary>
    [ServiceContract(Namespace = "http://AlriDor/KSAsServer/WebService")]
    public interface ICyviLor
    {
        [OperationContract]
        CyviLor_Response GetData(CyviLor_Parameters aParam);

        [OperationContract]
        CyviLor_Response InsertData(CyviLor_Parameters aParam);

        [OperationContract]
        CyviLor_Response UpdateData(CyviLor_Parameters aParam);

        [OperationContract]
        CyviLor_Response DeleteData(CyviLor_Parameters aParam);
    }

    /// <summary>
    /// WebGet marks GET operations and WebInvoke with Method POST marks the others. UriTemplate
    /// gives the relative path, and the Json response format means the returned string is itself
    /// serialized as a JSON value.
    /// </summary>
    [ServiceContract(Namespace = "http://AlriDor/KSAsServer/WebService")]
    public interface ICyviLorMob // MobileAppInterface
    {
        #region Test
        /// <summary>
        /// Parameterless GET that needs no token.
        /// </summary>
        [OperationContract]
        [System.ServiceModel.Web.WebGet(UriTemplate = "test", ResponseFormat = System.ServiceModel.Web.WebMessageFormat.Json)]
        string Test();
        #endregion

        #region login
        /// <summary>
        /// The POST operations declare no parameters, so the contract binds no part of the JSON
        /// request body to an argument.
        /// </summary>
        [OperationContract]
        [System.ServiceModel.Web.WebInvoke(Method = "POST", UriTemplate = "login", RequestFormat = System.ServiceModel.Web.WebMessageFormat.Json, ResponseFormat = System.ServiceModel.Web.WebMessageFormat.Json)]
        string Login();
        #endregion

        #region GetHomeData
        /// <summary>
        /// In GET templates, each {name} in the query string is bound to the method parameter of
        /// the same name. A value that cannot be converted to that parameter's type makes WCF
        /// reject the request before the operation runs.
        /// </summary>
        [OperationContract]
        [System.ServiceModel.Web.WebGet(UriTemplate = "homeData/?token={token}", ResponseFormat = System.ServiceModel.Web.WebMessageFormat.Json)]
        string GetHomeData(String token);
        #endregion

        #region My File Data
        [OperationContract]
        [System.ServiceModel.Web.WebGet(UriTemplate = "myFileData/?token={token}", ResponseFormat = System.ServiceModel.Web.WebMessageFormat.Json)]
        string GetMyFileData(String token);
        #endregion

        #region GetMyPomery
        [OperationContract]
        [System.ServiceModel.Web.WebGet(UriTemplate = "myPomery/?token={token}", ResponseFormat = System.ServiceModel.Web.WebMessageFormat.Json)]
        string GetMyPomery(String token);
        #endregion

        #region GetMyPracPostupy
        [OperationContract]
        [System.ServiceModel.Web.WebGet(UriTemplate = "myPracPostupy/?token={token}", ResponseFormat = System.ServiceModel.Web.WebMessageFormat.Json)]
        string GetMyPracPostupy(String token);
        #endregion

        #region  InsertVacation
        /// <summary>
        /// Each insert POST (insertVacation, insertNepritomnost, insertSluzebku) is paired with a
        /// detail GET that takes the token and an int id_poz.
        /// </summary>
        [OperationContract]
        [System.ServiceModel.Web.WebInvoke(Method = "POST", UriTemplate = "insertVacation", RequestFormat = System.ServiceModel.Web.WebMessageFormat.Json, ResponseFormat = System.ServiceModel.Web.WebMessageFormat.Json)]
        string InsertVacation();

        [OperationContract]
        [System.ServiceModel.Web.WebGet(UriTemplate = "pozadavekDovolenaDetailRequests/?token={token}&id_poz={id_poz}", ResponseFormat = System.ServiceModel.Web.WebMessageFormat.Json)]
        string GetPozadavekDovolenaDetailRequests(String token, int id_poz);
        #endregion

        #region InsertNepritomnost
        [OperationContract]
        [System.ServiceModel.Web.WebInvoke(Method = "POST", UriTemplate = "insertNepritomnost", RequestFormat = System.ServiceModel.Web.WebMessageFormat.Json, ResponseFormat = System.ServiceModel.Web.WebMessageFormat.Json)]
        string InsertNepritomnost();

        [OperationContract]
        [System.ServiceModel.Web.WebGet(UriTemplate = "pozadavekAbsenceDetailRequests/?token={token}&id_poz={id_poz}", ResponseFormat = System.ServiceModel.Web.WebMessageFormat.Json)]
        string GetPozadavekAbsenceDetailRequests(String token, int id_poz);
        #endregion

        #region Pozadavky
        /// <summary>
        /// These three list operations share one query shape: token plus datumod and datumdo, which
        /// must parse as DateTime. The Pozadavky helpers take the same datumod/datumdo pair.
        /// </summary>
        [OperationContract]
        [System.ServiceModel.Web.WebGet(UriTemplate = "myPozadavkyRequests/?token={token}&datumod={datumod}&datumdo={datumdo}", ResponseFormat = System.ServiceModel.Web.WebMessageFormat.Json)]
        string GetMyPozadavkyRequests(String token, DateTime datumod, DateTime datumdo);

        [OperationContract]
        [System.ServiceModel.Web.WebGet(UriTemplate = "pozadavkyKReseniRequests/?token={token}&datumod={datumod}&datumdo={datumdo}", ResponseFormat = System.ServiceModel.Web.WebMessageFormat.Json)]
        string GetPozadavkyKReseniRequests(String token, DateTime datumod, DateTime datumdo);

        [OperationContract]
        [System.ServiceModel.Web.WebGet(UriTemplate = "pozadavkyOstatnichRequests/?token={token}&datumod={datumod}&datumdo={datumdo}", ResponseFormat = System.ServiceModel.Web.WebMessageFormat.Json)]
        string GetPozadavkyOstatnichRequests(String token, DateTime datumod, DateTime datumdo);
        #endregion

        #region ZamPodleVzoru
        [OperationContract]
        [System.ServiceModel.Web.WebGet(UriTemplate = "employeesRequests/?token={token}", ResponseFormat = System.ServiceModel.Web.WebMessageFormat.Json)]
        string GetemployeesRequests(String token);
        #endregion

        #region PayrollRequests
        [OperationContract]
        [System.ServiceModel.Web.WebGet(UriTemplate = "payrollRequests/?token={token}", ResponseFormat = System.ServiceModel.Web.WebMessageFormat.Json)]
        string GetPayrollRequests(String token);
        #endregion

        #region RozvrhySmen
        /// <summary>
        /// oscislo binds as decimal and cislopom as short. A cislopom outside -32768..32767, or a
        /// non-numeric one, therefore fails conversion.
        /// </summary>
        [OperationContract]
        [System.ServiceModel.Web.WebGet(UriTemplate = "rozvrhysmenRequests/?token={token}&oscislo={oscislo}&cislopom={cislopom}&datumod={datumod}&datumdo={datumdo}", ResponseFormat = System.ServiceModel.Web.WebMessageFormat.Json)]
        string GetRozvrhySmenRequests(
            string token,
            decimal oscislo,
            short cislopom,
            DateTime datumod,
            DateTime datumdo);
        #endregion

        #region AnniversaryRequests
        [OperationContract]
        [System.ServiceModel.Web.WebGet(UriTemplate = "anniversaryRequests/?token={token}", ResponseFormat = System.ServiceModel.Web.WebMessageFormat.Json)]
        string GetAnniversaryRequests(String token);
        #endregion

        #region KodyAbsRequests
        [OperationContract]
        [System.ServiceModel.Web.WebGet(UriTemplate = "kodyAbsRequests/?token={token}", ResponseFormat = System.ServiceModel.Web.WebMessageFormat.Json)]
        string GetKodyAbsRequests(String token);
        #endregion

        #region VyplListekRequests
        /// <summary>
        /// obdobi stays a string, so the contract does not check its format.
        /// </summary>
        [OperationContract]
        [System.ServiceModel.Web.WebGet(UriTemplate = "vyplListekRequests/?token={token}&obdobi={obdobi}", ResponseFormat = System.ServiceModel.Web.WebMessageFormat.Json)]
        string GetVyplListekRequests(String token, String obdobi);
        #endregion

        #region ZamPodleVzoruRequests
        /// <summary>
        /// The path comes from UriTemplate, not the method name, so dropping the Get prefix here
        /// does not change the route.
        /// </summary>
        [OperationContract]
        [System.ServiceModel.Web.WebGet(UriTemplate = "zamPodleVzoruRequests/?token={token}&pattern={pattern}", ResponseFormat = System.ServiceModel.Web.WebMessageFormat.Json)]
        string ZamPodleVzoruRequests(String token, String pattern);
        #endregion

        #region SlcCisZemiStravZahrRequests
        [OperationContract]
        [System.ServiceModel.Web.WebGet(UriTemplate = "slcCisZemiStravZahrRequests/?token={token}", ResponseFormat = System.ServiceModel.Web.WebMessageFormat.Json)]
        string SlcCisZemiStravZahrRequests(String token);
        #endregion

        #region PozadavekSluzebkyDetailRequests
        [OperationContract]
        [System.ServiceModel.Web.WebGet(UriTemplate = "pozadavekSluzcDetailRequests/?token={token}&id_poz={id_poz}", ResponseFormat = System.ServiceModel.Web.WebMessageFormat.Json)]
        string GetPozadavekSluzcDetailRequests(String token, int id_poz);

        [OperationContract]
        [System.ServiceModel.Web.WebInvoke(Method = "POST", UriTemplate = "insertSluzebku", RequestFormat = System.ServiceModel.Web.WebMessageFormat.Json, ResponseFormat = System.ServiceModel.Web.WebMessageFormat.Json)]
        string InsertSluzebku();
        #endregion

        #region GetPhoto
        /// <summary>
        /// Each query value is converted separately: a fractional os_cislo parses as decimal, but a
        /// fractional max_width or max_height fails int conversion.
        /// </summary>
        [OperationContract]
        [System.ServiceModel.Web.WebGet(UriTemplate = "fotoRequests/?token={token}&os_cislo={os_cislo}&max_width={max_width}&max_height={max_height}", ResponseFormat = System.ServiceModel.Web.WebMessageFormat.Json)]
        string GetPhoto(string token,decimal os_cislo, int max_width, int max_height);
        #endregion

        #region  GetWFNastaveniRequests
        [OperationContract]
        [System.ServiceModel.Web.WebGet(UriTemplate = "WFNastaveniRequests/?token={token}&id_poz={id_poz}&typ={typ}", ResponseFormat = System.ServiceModel.Web.WebMessageFormat.Json)]
        string GetWFNastaveniRequests(string token, int id_poz, string typ);
        #endregion

        #region  GetWFVyberStavuRequests
        [OperationContract]
        [System.ServiceModel.Web.WebGet(UriTemplate = "WFVyberStavuRequests/?token={token}&id_poz={id_poz}", ResponseFormat = System.ServiceModel.Web.WebMessageFormat.Json)]
        string GetWFVyberStavuRequests(string token, int id_poz);

        #endregion

        #region Změna stavu

        /// <summary>
        /// As with the other POST operations, the state change receives its input only through the
        /// unbound request body.
        /// </summary>
        [OperationContract]
        [System.ServiceModel.Web.WebInvoke(Method = "POST", UriTemplate = "zmenaStavuRequests", RequestFormat = System.ServiceModel.Web.WebMessageFormat.Json, ResponseFormat = System.ServiceModel.Web.WebMessageFormat.Json)]
        string ZmenaStavu();

        #endregion
    }

    #endregion ContractOfWebAPIService

    #region helperclassy classy
    #region notificationWrapper

    /// <summary>
    /// No explicit values are given, so Create is 0 through Delete 3, and default(EScAction) is
    /// Create.
    /// </summary>
    public enum EScAction
    {
        Create,
        Start,
        Stop,
        Delete
    }

    #endregion
    #endregion

}

#endregion ContractAndDataClassy
