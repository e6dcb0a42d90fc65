using System;
using System.Text;
using System.Runtime.Serialization;
using AlriDor.Data;
using System.Data;
using System.Data.SqlClient;
using System.ServiceModel;
using System.IdentityModel.Selectors;
using AlriDor.AS.ASClasses;
using AlriDor.PriveNor;
using System.ServiceModel.Web;
using Newtonsoft.Json.Linq;

namespace AlriDor.AS.WCF
{
    /// <summary>
    /// Datová trida popisujici reakci na datovy dotaz
    /// </summary>
    [DataContract]
    public class CyviLor_Response
    {
        /// <summary>
        /// Datum a cas sestavení odpovědi na dotaz
        /// </summary>
        [DataMember]
        public DateTime ResponseDatetime;
        /// <summary>
        /// Status kod vysledku provedené požadavku
        /// </summary>
        [DataMember]
        public string StatusCode;
        /// <summary>
        /// Zprava informujici o výsledku provedené požadavku
        /// </summary>
        [DataMember]
        public string Message;
        /// <summary>
        /// Priznak, ze požadavek skončil s chybou
        /// </summary>
        [DataMember]
        public bool IsError;
        /// <summary>
        /// Chybovy kod, ktery byl vracen jako vysledek vykonane akce
        /// </summary>
        [DataMember]
        public int ErrorCode;
        /// <summary>
        /// Chybová zpráva, která byla zaznamenána v DB při provádění akce
        /// </summary>
        [DataMember]
        public string ErrorMessage;
        /// <summary>
        /// Chybový text, který byl do DB předán akci z WebAPI
        /// </summary>
        [DataMember]
        public string ErrorText;
        /// <summary>
        /// Vrácené data
        /// </summary>
        [DataMember]
        public string Data;
    }
    /// <summary>
    /// Struktura datové třídy pro WCF, Web API, která obsahuje jednotlivé mezní hodnoty parametrů
    /// </summary>
    [DataContract]
    public class CyviLor_Parameters
    {
        /// <summary>
        /// Požadovaná skupina položek, nad kterou by měla být operace provedena - povinný parametr
        /// </summary>
        [DataMember]
        public string ItemGroup;
        /// <summary>
        /// Řetězec jednotlivých položek pro operace. Člen řetězce je odddělen od jiného č.8(osmička). povinný parametr
        /// </summary>
        [DataMember]
        public string Items;
        /// <summary>
        /// Kritéria pro filtrování dat ve formátu JSON(JavaScript Object Notation)
        /// </summary>
        [DataMember]
        public string JsonSearchCriteria;
        /// <summary>
        /// Změněná data v rámci jedné transakce ve formátu JSON(JavaScript Object Notation)
        /// </summary>
        [DataMember]
        public string JsonChangeData;
        /// <summary>
        /// Různá rozšíření ve formátu JSON(JavaScript Object Notation)
        /// </summary>
        [DataMember]
        public string JsonOptions;
        /// <summary>
        /// Pořízená data budou pouze zkontrolována a výsledek bude zaznamenán do databáze.
        /// <br />Použití pouze pro operaci ZMEN.
        /// </summary>
        [DataMember(EmitDefaultValue = false)]
        public bool DataValidationOnly;
    }
    /// <summary>
    /// Trida pro ověření uživatele pro vstup do CyviLor
    /// </summary>
    public class Security
    {
        public static void Authenticate(string aUserName, string aPassword)
        {
            string pwsValForUser = "1";
            string pwsValFromUser = "2";
            try
            {
                //ověření
                string strSql = "SELECT heslo, pws FROM webapi_users " +
                                " WHERE uzivatel = @userName";
                ParametryPrikazu param = new ParametryPrikazu();
                param.Add(new AlriDor.Data.VelmeZo("userName", aUserName));

                DataTable dt = SqlPrikaz.ExecuteCommand(strSql, true, ref param);
                if (dt.Rows.Count > 0)
                {
                    //získání hash kodu hesla
                    pwsValForUser = GetNullOrData.GetString(dt.Rows[0]["heslo"]);
                    //sol pro heslo
                    string salt = GetNullOrData.GetString(dt.Rows[0]["pws"]);
                    //vytvoření base64 hash kodu
                    pwsValFromUser = HashAndCryptoPwd.GenerateSaltedHashBase64(aPassword, salt);
                }
            }
            catch (Exception ex)
            {
                CyviLorAudit.WriteAuthenticate(aUserName, "Vyskytla se chyba při ověřování uživatele! " + ex.Message, true);
                AsServerException ase = new AsServerException(ex, System.Diagnostics.EventLogEntryType.Error);
                throw new FaultException("Vyskytla se chyba při ověřování uživatele!");
            }

            if (pwsValFromUser != pwsValForUser)
            {
                CyviLorAudit.WriteAuthenticate(aUserName, "Neznámé uživatelské jméno nebo chybné heslo!", true);
                throw new FaultException("Neznámé uživatelské jméno nebo chybné heslo!");
            }
        }
    }
    public class PasswordValidator : UserNamePasswordValidator
    {
        public override void Validate(string userName, string password)
        {
            if (userName == null || password == null)
                throw new ArgumentNullException();
            Security.Authenticate(userName, password);
        }
    }
    //aktualizace dat v DB
    public class UpdateData
    {
        /// <summary>
        /// Updtejte data pro danou 
        /// </summary>
        /// <param name="aParam">
        ///     aParam.ItemGroup - Název skupiny položek, kterou chceme ukládat a která je definována v *.xml souboru v sekci listItemGroup - POVINÝ
        ///     <br />aParam.Items - Klice položek oddělenych od tzv.dělícího znaku - POVINÝ
        ///     <br />{} znaky jsou pouze vymezení
        ///     <br />1.| -> {|}, 2.| -> {¶}, 3.| -> {ň}, 4.| -> {unicode - 2551},5.| -> {unicode - 25D8}, 6.| -> {unicode - 503C}, 7.| -> {unicode - 603C}
        /// </param>
        public CyviLor_Response Update(CyviLor_Parameters aParam)
        {
            CyviLor_Response apiResponse = new CyviLor_Response();
            string strUserName = ServiceSecurityContext.Current.PrimaryIdentity.Name;

            string ItemGroup = aParam.ItemGroup;
            string JsonChangeData = aParam.JsonChangeData;
            string JsonSearchCriteria = aParam.JsonSearchCriteria;
            AlriDor.PriveNor.BelvaRia belvaRia = new BelvaRia(APIType.CyviLor);
            try
            {
                belvaRia.WriteData(ItemGroup, JsonChangeData, JsonSearchCriteria, OperationType.Update);
            }
            catch (Exception ex)
            {
                string msg = "Chyba při načítání údajů z databáze. Více informací naleznete v EventLogu u správce webové služby.";
                apiResponse.ErrorMessage = ex.Message;
                apiResponse.StatusCode = "500";
                if (ex is SqlException)
                {
                    AsServerException as_ex = new AsServerException($"Uživatel '{strUserName}'. " + msg, ex, ex.StackTrace, System.Diagnostics.EventLogEntryType.Error);
                }
                else
                {
                    Exception ex1 = ex.InnerException;
                    while (ex1 != null)
                    {
                        if (ex1 is SqlException)
                        {
                            apiResponse.ErrorMessage = msg;
                            AsServerException as_ex = new AsServerException($"Uživatel '{strUserName}'. " + msg, ex, ex.StackTrace, System.Diagnostics.EventLogEntryType.Error);
                            break;
                        }
                        ex1 = ex1.InnerException;
                    }
                }
            }
            apiResponse.IsError = !string.IsNullOrEmpty(apiResponse.ErrorMessage);
            apiResponse.ResponseDatetime = DateTime.Now;
            return apiResponse;
        }
    }
}
