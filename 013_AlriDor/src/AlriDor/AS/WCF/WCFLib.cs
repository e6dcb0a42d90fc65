/*
 * Serves data read and write requests over WCF and declares three data contracts whose string
 * setters turn null into an empty string. GetData, InsertData, UpdateData and DeleteData on
 * CyviLor each pass an OperationType to _ProcessRequest. That method resolves the caller, audits
 * the request and checks which extensions are active. Reads then go through _GetDataRequest and
 * come back as JSON, while writes go through BelvaRia.WriteData and return its JsonChangedData.
 * _ProcessException turns any failure into an error response, which is audited before it is
 * returned. InsertData.Insert is a separate, shorter insert path with its own error handling.
 */
using System;
using System.Data;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization;
using System.ServiceModel;
using System.ServiceModel.Activation;
using System.ServiceModel.Description;
using System.ServiceModel.Web;
using Newtonsoft.Json;
using AlriDor.PriveNor;
using AlriDor.AS.ASClasses;
using AlriDor.Data;


namespace AlriDor.AS.WCF {
  /// <summary>
  /// Data contract with string members, one DateTime and four decimal amounts. Each string setter
  /// stores an empty string instead of null. A member that is never assigned, for example one
  /// absent from the incoming message, still reads as null because its field keeps its default.
  /// </summary>
  [DataContract]
  public class NakladovaTransakceMezd {
    private string _doklad;
    private string _typUctu;
    private string _ucet;
    private string _mena;
    private string _d1;
    private string _d2;
    private string _d3;
    private string _d4;
    private string _d5;
    private string _profil;
    private string _typProtiuctu;
    private string _protiucet;
    private string _od1;
    private string _od2;
    private string _od3;
    private string _od4;
    private string _od5;
    private string _text;

    [DataMember]
    public string Doklad {
        get => _doklad;
        set {
            _doklad = value ?? "";
        }
    }
    [DataMember]
    public string TypUctu {
        get => _typUctu;
        set {
            _typUctu = value ?? "";
        }
    }
    [DataMember]
    public string Ucet {
        get => _ucet;
        set {
            _ucet = value ?? "";
        }
    }
    [DataMember]
    public DateTime Datum { get; set; }
    [DataMember]
    public decimal CastkaMdMena { get; set; }
    [DataMember]
    public decimal CastkaDalMena { get; set; }
    [DataMember]
    public string Mena {
        get => _mena;
        set {
            _mena = value ?? "";
        }
    }
    [DataMember]
    public decimal CastkaMdczk { get; set; }
    [DataMember]
    public decimal CastkaDalczk { get; set; }
    [DataMember]
    public string D1 {
        get => _d1;
        set {
            _d1 = value ?? "";
        }
    }
    [DataMember]
    public string D2 {
        get => _d2;
        set {
            _d2 = value ?? "";
        }
    }
    [DataMember]
    public string D3 {
        get => _d3;
        set {
            _d3 = value ?? "";
        }
    }
    [DataMember]
    public string D4 {
        get => _d4;
        set {
            _d4 = value ?? "";
        }
    }
    [DataMember]
    public string D5 {
        get => _d5;
        set {
            _d5 = value ?? "";
        }
    }
    [DataMember]
    public string Profil {
        get => _profil;
        set {
            _profil = value ?? "";
        }
    }
    [DataMember]
    public string TypProtiuctu {
        get => _typProtiuctu;
        set {
            _typProtiuctu = value ?? "";
        }
    }
    [DataMember]
    public string Protiucet {
        get => _protiucet;
        set {
            _protiucet = value ?? "";
        }
    }
    [DataMember]
    public string Od1 {
        get => _od1;
        set {
            _od1 = value ?? "";
        }
    }
    [DataMember]
    public string Od2 {
        get => _od2;
        set {
            _od2 = value ?? "";
        }
    }
    [DataMember]
    public string Od3 {
        get => _od3;
        set {
            _od3 = value ?? "";
        }
    }
    [DataMember]
    public string Od4 {
        get => _od4;
        set {
            _od4 = value ?? "";
        }
    }
    [DataMember]
    public string Od5 {
        get => _od5;
        set {
            _od5 = value ?? "";
        }
    }
    [DataMember]
    public string Text {
        get => _text;
        set {
            _text = value ?? "";
        }
    }
  }

  /// <summary>
  /// Follows the same null-to-empty rule for its strings and also carries two DateTime members and
  /// one decimal amount.
  /// </summary>
  [DataContract]
  public class PlatebniPrikazMzdovychTransakci {
    private string _cisloBanky;
    private string _cisloUctu;
    private string _konstSymb;
    private string _varSymb;
    private string _specSymb;
    private string _mena;
    private string _textTrans;
    private string _suAu;
    private string _d1;
    private string _d2;
    private string _d3;
    private string _d4;
    private string _d5;

    [DataMember]
    public DateTime Splatnost { get; set; }
    [DataMember]
    public string CisloBanky {
        get => _cisloBanky;
        set {
            _cisloBanky = value ?? "";
        }
    }
    [DataMember]
    public string CisloUctu {
        get => _cisloUctu;
        set {
            _cisloUctu = value ?? "";
        }
    }
    [DataMember]
    public string KonstSymb {
        get => _konstSymb;
        set {
            _konstSymb = value ?? "";
        }
    }
    [DataMember]
    public string VarSymb {
        get => _varSymb;
        set {
            _varSymb = value ?? "";
        }
    }
    [DataMember]
    public string SpecSymb {
        get => _specSymb;
        set {
            _specSymb = value ?? "";
        }
    }
    [DataMember]
    public decimal Castka { get; set; }
    [DataMember]
    public string Mena {
        get => _mena;
        set {
            _mena = value ?? "";
        }
    }
    [DataMember]
    public string TextTrans {
        get => _textTrans;
        set {
            _textTrans = value ?? "";
        }
    }
    [DataMember]
    public string SuAu {
        get => _suAu;
        set {
            _suAu = value ?? "";
        }
    }
    [DataMember]
    public string D1 {
        get => _d1;
        set {
            _d1 = value ?? "";
        }
    }
    [DataMember]
    public string D2 {
        get => _d2;
        set {
            _d2 = value ?? "";
        }
    }
    [DataMember]
    public string D3 {
        get => _d3;
        set {
            _d3 = value ?? "";
        }
    }
    [DataMember]
    public string D4 {
        get => _d4;
        set {
            _d4 = value ?? "";
        }
    }
    [DataMember]
    public string D5 {
        get => _d5;
        set {
            _d5 = value ?? "";
        }
    }
    [DataMember]
    public DateTime Obdobi { get; set; }
  }

  /// <summary>
  /// Follows the same null-to-empty rule. OsCislo is a decimal rather than a string, and
  /// PlatnyPomer is the only bool member.
  /// </summary>
  [DataContract]
  public class EvidencniUdajeZamestnancu {
    private string _titul;
    private string _jmeno;
    private string _rodneJmeno;
    private string _prijmeni;
    private string _titulZa;
    private string _ulice;
    private string _cisloDomu;
    private string _psc;
    private string _obec;
    private string _statniPrislusnost;
    private string _telefon;
    private string _mobil;
    private string _eMail;
    private string _kmenoveStredisko;
    private string _nazevPracMista;
    private string _typPracPomeru;

    [DataMember]
    public decimal OsCislo { get; set; }
    [DataMember]
    public string Titul {
        get => _titul;
        set {
            _titul = value ?? "";
        }
    }
    [DataMember]
    public string Jmeno {
        get => _jmeno;
        set {
            _jmeno = value ?? "";
        }
    }
    [DataMember]
    public string RodneJmeno {
        get => _rodneJmeno;
        set {
            _rodneJmeno = value ?? "";
        }
    }
    [DataMember]
    public string Prijmeni {
        get => _prijmeni;
        set {
            _prijmeni = value ?? "";
        }
    }
    [DataMember]
    public string TitulZa {
        get => _titulZa;
        set {
            _titulZa = value ?? "";
        }
    }
    [DataMember]
    public string Ulice {
        get => _ulice;
        set {
            _ulice = value ?? "";
        }
    }
    [DataMember]
    public string CisloDomu {
        get => _cisloDomu;
        set {
            _cisloDomu = value ?? "";
        }
    }
    [DataMember]
    public string Psc {
        get => _psc;
        set {
            _psc = value ?? "";
        }
    }
    [DataMember]
    public string Obec {
        get => _obec;
        set {
            _obec = value ?? "";
        }
    }
    [DataMember]
    public string StatniPrislusnost {
        get => _statniPrislusnost;
        set {
            _statniPrislusnost = value ?? "";
        }
    }
    [DataMember]
    public string Telefon {
        get => _telefon;
        set {
            _telefon = value ?? "";
        }
    }
    [DataMember]
    public string Mobil {
        get => _mobil;
        set {
            _mobil = value ?? "";
        }
    }
    [DataMember]
    public string EMail {
        get => _eMail;
        set {
            _eMail = value ?? "";
        }
    }
    [DataMember]
    public bool PlatnyPomer { get; set; }
    [DataMember]
    public string KmenoveStredisko {
        get => _kmenoveStredisko;
        set {
            _kmenoveStredisko = value ?? "";
        }
    }
    [DataMember]
    public string NazevPracMista {
        get => _nazevPracMista;
        set {
            _nazevPracMista = value ?? "";
        }
    }
    [DataMember]
    public string TypPracPomeru {
        get => _typPracPomeru;
        set {
            _typPracPomeru = value ?? "";
        }
    }
  }

  /// <summary>
  /// Holds a single insert path that does not go through CyviLor, its cached extension flags or its
  /// exception handler.
  /// </summary>
  public class InsertData {
    /// <summary>
    /// Inserts without checking the Writer licence and without auditing, unlike
    /// CyviLor.InsertData. StatusCode is never set on success.
    /// </summary>
    public CyviLor_Response Insert(CyviLor_Parameters aParam) {
      var lResponse = new CyviLor_Response();
      // The caller name comes straight from the current security context and is used only in the
      // text passed to AsServerException.
      string lUser = ServiceSecurityContext.Current.PrimaryIdentity.Name;
      string lItemGroup = aParam.ItemGroup;
      string lDataOperations = aParam.JsonChangeData;

      var lBelvaRia = new BelvaRia(APIType.CyviLor, "");
      try {
        // This WriteData overload receives no user and no options, only the item group, the JSON
        // change data, an empty search criteria string and Insert.
        lBelvaRia.WriteData(lItemGroup, lDataOperations, "", OperationType.Insert);
      } catch (Exception lException) {
        // Every failure yields StatusCode "500" and the raw exception message. The generic
        // database text below replaces that message only when a SqlException is found in the inner
        // chain. A top-level SqlException keeps its own message in the response.
        string lException40a = "Chyba při načítání údajů z databáze. Více informací naleznete v EventLogu u správce webové služby.";
        lResponse.ErrorMessage = lException.Message;
        lResponse.StatusCode = "500";
        if (lException is System.Data.SqlClient.SqlException) {
          new AsServerException("Uživatel '" + lUser + "'. " + lException40a, lException, lException.StackTrace);
        } else {
          // na 2 urovni je vyjimka typu 'SqlException'
          for (Exception lInner = lException.InnerException; lInner != null; lInner = lInner.InnerException) {
            if (lInner is System.Data.SqlClient.SqlException) {
              lResponse.ErrorMessage = lException40a;
              new AsServerException("Uživatel '" + lUser + "'. " + lException40a, lException, lException.StackTrace);
              break;
            }
          }
        }
      }
      // IsError is derived only from whether ErrorMessage is non-empty.
      lResponse.IsError = !string.IsNullOrEmpty(lResponse.ErrorMessage);
      lResponse.ResponseDatetime = DateTime.Now;

      return lResponse;
    }
  }

  public class CyviLor: ICyviLor {
    /// <summary>
    /// The three fields use -1 for not yet looked up, 1 for active and 0 for inactive. As a result,
    /// Globals.RAActive runs at most once per flag for each CyviLor instance.
    /// </summary>
    private int _IsWebAPIFree = -1;
    private int _IsWebAPIReader = -1;
    private int _IsWebAPIWriter = -1;

    public bool IsWebAPIFree { // cachuje funkci AlriDor.AS.ASClasses.Globals.RAActive - zamezeni pribytku volani funkce
      get {
        if (_IsWebAPIFree == -1) {
          _IsWebAPIFree = Globals.RAActive("WEBAPI") ? 1 : 0;
        }
        return _IsWebAPIFree == 1;
      }
    }
    public bool IsWebAPIReader { // cachuje funkci AlriDor.AS.ASClasses.Globals.RAActive - zamezeni pribytku volani funkce
      get {
        if (_IsWebAPIReader == -1) {
          _IsWebAPIReader = Globals.RAActive("WEBAPI_READER") ? 1 : 0;
        }
        return _IsWebAPIReader == 1;
      }
    }
    public bool IsWebAPIWriter { // cachuje funkci AlriDor.AS.ASClasses.Globals.RAActive - zamezeni pribytku volani funkce
      get {
        if (_IsWebAPIWriter == -1) {
          _IsWebAPIWriter = Globals.RAActive("WEBAPI_WRITER") ? 1 : 0;
        }
        return _IsWebAPIWriter == 1;
      }
    }
    /// <summary>Whether a connector is activated for this installation (Connectors.IsActivated).</summary>
    public bool IsConnector => new Connectors().IsActivated;

    /// <summary>
    /// The four public operations differ only in the OperationType they pass. None of them supplies
    /// aUser, so the user always comes from the security context.
    /// </summary>
    public CyviLor_Response GetData(CyviLor_Parameters aParam) {
      return _ProcessRequest(aParam, OperationType.Select);
    }

    public CyviLor_Response InsertData(CyviLor_Parameters aParam) {
      return _ProcessRequest(aParam, OperationType.Insert);
    }

    public CyviLor_Response UpdateData(CyviLor_Parameters aParam) {
      return _ProcessRequest(aParam, OperationType.Update);
    }

    public CyviLor_Response DeleteData(CyviLor_Parameters aParam) {
      return _ProcessRequest(aParam, OperationType.Delete);
    }

    /// <summary>
    /// Exceptions inside the try are not rethrown. The whole response is replaced by the one from
    /// _ProcessException, so any Data already set is dropped, and WriteResponse still runs. The
    /// missing-user exception is thrown before the try, so it reaches the caller and neither audit
    /// call happens.
    /// </summary>
    protected CyviLor_Response _ProcessRequest(CyviLor_Parameters aParam, OperationType aOperationType, string aUser = "") {
      CyviLor_Response lResponse = new CyviLor_Response();
      string lReturnDataInfo = string.Empty;
      string lUser = string.Empty;

      if (string.IsNullOrEmpty(aUser)) {
        // Null-conditional access yields null when there is no security context or identity, and
        // that null then falls into the check below.
        lUser = ServiceSecurityContext.Current?.PrimaryIdentity?.Name;
      } else {
        lUser = aUser;
      }
      // An unknown user is tolerated only for the customer checked by Zakaznik.IsCurrent. In that
      // case lUser stays null or empty and is passed on as it is to the audit and to BelvaRia.
      if (string.IsNullOrEmpty(lUser) && !Zakaznik.IsCurrent("ALRATO")) {
        throw new Exception("Nebyl zjištěn uživatel!");
      }
      string lItemGroup = aParam.ItemGroup;
      string lSearchCriteria = aParam.JsonSearchCriteria;
      string lOptions = aParam.JsonOptions;

      // This instance serves GetJson on reads and WriteData on writes. The read itself uses a
      // separate instance created in _GetDataRequest, which is not given DataValidationOnly.
      var lBelvaRia = new BelvaRia(APIType.CyviLor, "");
      lBelvaRia.DataValidationOnly = aParam.DataValidationOnly;
      try {
        // The request is audited before any extension check, so rejected requests are recorded
        // too.
        CyviLorAudit.WriteRequest(lUser, lItemGroup, aOperationType, aParam);
        if (aOperationType == OperationType.Select) {
          // A read needs at least one of the three extensions to be active.
          if (!IsWebAPIFree && !IsWebAPIReader && !IsWebAPIWriter) {
            throw new Exception("Požadovaná metoda není k dispozici. Není aktivováno některé z rozšíření aplikace: 'KS webAPI Free', 'KS webAPI Reader', 'KS webAPI Writer'.");
          }
          // When only the free extension is active, a read is allowed for an empty item group or
          // for "KmenoveUdaje". For example, with Free on, Reader and Writer off and ItemGroup
          // "Mzdy", the request throws, while ItemGroup "" passes.
          if (IsWebAPIFree && !IsWebAPIReader & !IsWebAPIWriter && !string.IsNullOrEmpty(lItemGroup) && lItemGroup != "KmenoveUdaje") {
            throw new Exception("Pro rozšíření 'KS webAPI Free' je povoleno čtení pouze pro skupinu údajů 'KmenoveUdaje'.");
          }
          DataTable lDataTable = _GetDataRequest(aParam, lUser);
          // With zero rows, Data is left untouched and lReturnDataInfo stays empty. With 3 rows
          // and a 250-character JSON, the audit suffix becomes " | ReturnDataRowsCount: 3 |
          // ReturnDataLength: 250".
          if (lDataTable.Rows.Count > 0) {
            string lReturnData = lBelvaRia.GetJson(lDataTable);
            lResponse.Data = lReturnData;
            lReturnDataInfo += string.Format(" | ReturnDataRowsCount: {0} | ReturnDataLength: {1}", lDataTable.Rows.Count, lReturnData.Length);
          }
        } else {
          // Insert, update and delete all require the writer extension, whatever the state of the
          // other two.
          if (!IsWebAPIWriter) {
            throw new Exception("Požadovaná metoda není k dispozici. Není aktivováno rozšíření aplikace 'KS webAPI Writer'.");
          }
          string lDataOperations = aParam.JsonChangeData;
          // Unlike InsertData.Insert, this overload passes on the resolved user, the search
          // criteria and the options.
          lBelvaRia.WriteData(lUser, lItemGroup, lDataOperations, lSearchCriteria, aOperationType, lOptions);
          lResponse.Data = lBelvaRia.JsonChangedData;
        }
        // StatusCode "200" is set only when the chosen branch finishes without throwing.
        lResponse.StatusCode = "200";
      } catch (Exception lException) {
        lResponse = _ProcessException(lException, lUser); 
      }
      lResponse.IsError = !string.IsNullOrEmpty(lResponse.ErrorMessage);
      lResponse.ResponseDatetime = DateTime.Now;
      CyviLorAudit.WriteResponse(lUser, lItemGroup, aOperationType, lResponse, lReturnDataInfo);
      return lResponse;
    }

    /// <summary>
    /// Builds a fresh response from the exception. The defaults are StatusCode "500", ErrorCode
    /// 500, and the exception message as both ErrorMessage and ErrorText; the cases below then
    /// override them. StatusCode stays "500" in every case.
    /// </summary>
    protected CyviLor_Response _ProcessException(Exception aException, string aUser) {
      var lResponse = new CyviLor_Response();

      lResponse.ErrorMessage = aException.Message;
      lResponse.StatusCode = "500";
      lResponse.ErrorCode = 500;
      lResponse.ErrorText = aException.Message;

      // DataAPIException supplies its own Code and Text but keeps the raw message as ErrorMessage.
      // No AsServerException is created for it unless a SqlException is nested inside it.
      if (aException is DataAPIException) {
        DataAPIException lDataAPIException = (DataAPIException)aException;
        lResponse.ErrorCode = (int)lDataAPIException.Code;
        lResponse.ErrorText = lDataAPIException.Text;
      }

      bool lIsSqlException = false;
      string lException40b = "Vyskytla se databázová chyba. Více informací naleznete v EventLogu u správce webové služby.";
      // A SqlException at the top or anywhere in the inner chain has the same effect. It replaces
      // the message and text with the generic database text and sets ErrorCode 512, overriding any
      // DataAPIException code set above. The loop stops at the first match.
      if (aException is System.Data.SqlClient.SqlException) {
        lIsSqlException = true;

        lResponse.ErrorMessage = lException40b;
        lResponse.ErrorText = lException40b;
        lResponse.ErrorCode = 512;

        new AsServerException("Uživatel '" + aUser + "'. " + lException40b, aException, aException.StackTrace);
      } else {
        // na 2 urovni je vyjimka typu 'SqlException'
        for (Exception lInner = aException.InnerException; lInner != null; lInner = lInner.InnerException) {
          if (lInner is System.Data.SqlClient.SqlException) {
            lIsSqlException = true;

            lResponse.ErrorMessage = lException40b;
            lResponse.ErrorText = lException40b;
            lResponse.ErrorCode = 512;

            new AsServerException("Uživatel '" + aUser + "'. " + lException40b, aException, aException.StackTrace);
            break;
          }
        }
      }

      // For a ReflectionTypeLoadException, each loader message is joined with a trailing space, so
      // messages "A" and "B" give "LoaderExceptions [A B ]". If LoaderExceptions is null or the
      // joined text is empty, the response keeps its defaults and no AsServerException is created.
      if (!lIsSqlException) {
        if (aException is ReflectionTypeLoadException) {
          Exception[] lLoaderExceptions = (aException as ReflectionTypeLoadException).LoaderExceptions;
          if (lLoaderExceptions != null) {
            string lException40b01 = string.Empty;
            foreach (var lLoaderException in lLoaderExceptions) {
              lException40b01 += lLoaderException.Message + " ";
            }
            if (!string.IsNullOrEmpty(lException40b01)) {
              lException40b01 = "LoaderExceptions [" + lException40b01 + "]";
              lResponse.ErrorMessage = aException.Message + ". Více informací je uvedeno v EventLogu u správce webové služby.";
              new AsServerException("Uživatel '" + aUser + "'. " + lException40b01, aException, aException.StackTrace);
            }
          }
        } else if (!(aException is DataAPIException)) {
          new AsServerException("Chyba při volání KS WebAPI. Uživatel '" + aUser + "'.", aException, aException.StackTrace);
        }
      }

      return lResponse;
    }

    /// <summary>
    /// Protected read entry that accepts any one of the three extensions and goes straight to
    /// _GetDataRequest. It skips the free-extension item group limit and both audit calls that
    /// _ProcessRequest applies.
    /// </summary>
    protected DataTable GetDataRequest(CyviLor_Parameters aParam, string aUser = "") {
      if (!IsWebAPIFree && !IsWebAPIReader && !IsWebAPIWriter) {
        throw new Exception("Požadovaná metoda není k dispozici. Není aktivováno některé z rozšíření aplikace: 'WEBAPI', 'WEBAPI_READER', 'WEBAPI_WRITER'.");
      }
      return _GetDataRequest(aParam, aUser);
    }

    /// <summary>
    /// Items is a required comma-separated list. Each entry is trimmed and empty entries are kept,
    /// so " Id, Nazev ,,Kod" becomes "Id", "Nazev", "" and "Kod". Null, empty or whitespace-only
    /// Items throws before BelvaRia.GetData is called.
    /// </summary>
    private DataTable _GetDataRequest(CyviLor_Parameters aParam, string aUser = "") {
      var lDataTable = new DataTable();
      var lBelvaRia = new BelvaRia(APIType.CyviLor, "");
      string lItemGroup = aParam.ItemGroup;
      string lSearchCriteria = aParam.JsonSearchCriteria;
      string lOptions = aParam.JsonOptions;
      if (string.IsNullOrWhiteSpace(aParam.Items)) {
        throw new Exception("Není zadán seznam položek, které mají být vráceny.");
      }
      string[] lItems = Array.ConvertAll<string, string>(aParam.Items.Split(','), delegate (string aItem) { return aItem.Trim(); });
      return lBelvaRia.GetData(aUser, lItemGroup, lItems, lSearchCriteria, lOptions);
    }

    /// <summary>
    /// Clears CacheInfo only. The three cached extension flag fields are not reset by this.
    /// </summary>
    private void _ClearCache() {
      CacheInfo.Clear();
    }

  } // CyviLor

} // AlriDor.AS.WCF
