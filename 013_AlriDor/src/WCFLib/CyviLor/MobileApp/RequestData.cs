/*
 * Handles a generic mobile data request. The properties carry the token and the query pieces.
 * VerifyAndGetOsCislo turns the token into a verification string and a number, and Process
 * forwards the query fields as CyviLor_Parameters to the inherited GetDataRequest. Both results
 * and errors come back as JavaScriptSerializer JSON.
 */
using AlriDor.Extensions;
using AlriDor.PriveNor;
using Newtonsoft.Json;
using System;
using System.Data;
using System.Web.Script.Serialization;
using WCFLib.CyviLor.Token;

namespace WCFLib.CyviLor.MobileApp
{
    public class RequestData : AlriDor.AS.WCF.CyviLorMob
    {
        public string Token { get; set; }
        public string ItemGroup { get; set; }
        public string Items { get; set; }
        public string JsonOptions { get; set; }
        public string JsonSearchCriteria { get; set; }
        public decimal OsCislo { get; set; }

        /// <summary>
        /// Returns an empty string on success and a ready TokenExpired JSON otherwise, so callers
        /// must test IsNullOrEmpty first. On failure, aos_cislo stays null and OsCislo is left
        /// unchanged.
        /// </summary>
        public string VerifyAndGetOsCislo(out string averification, out decimal? aos_cislo)
        {
            aos_cislo = null;
            TokenManager wTokenManager = new TokenManager(this.Token);
            averification = wTokenManager.GetVerification();
            if (string.IsNullOrEmpty(averification))
            {
                return new Authentication.TokenExpired().JSON();
            }

            aos_cislo = wTokenManager.GetOsCislo().SafeDecimal(decimal.Zero);
            OsCislo = Convert.ToDecimal(aos_cislo);
            return string.Empty;
        }

        public string VerifyAndGetOsCislo(out decimal? aos_cislo)
        {
            string wVerification;
            return VerifyAndGetOsCislo(out wVerification, out aos_cislo);
        }

        public string Process()
        {
            decimal? wOsCislo;
            string wVerification;
            string wResult = VerifyAndGetOsCislo(out wVerification, out wOsCislo);
            if (!string.IsNullOrEmpty(wResult))
            {
                return wResult;
            }

            AlriDor.AS.WCF.CyviLor_Parameters param = new AlriDor.AS.WCF.CyviLor_Parameters();
            param.ItemGroup = ItemGroup;
            param.Items = Items;
            param.JsonSearchCriteria = JsonSearchCriteria;
            param.JsonOptions = JsonOptions;

            BelvaRia wBelvaRia = new BelvaRia(APIType.CyviLor, "");
            AlriDor.AS.WCF.CyviLor_Response response = new AlriDor.AS.WCF.CyviLor_Response();
            DataTable table = null;
            try
            {
                // Any exception from the data call is mapped by _ProcessException and returned as
                // JSON instead of reaching WCF.
                table = GetDataRequest(param, wVerification);
            }
            catch (Exception ex)
            {
                AlriDor.AS.WCF.CyviLor_Response errorResponse = _ProcessException(ex, wVerification);
                return new JavaScriptSerializer().Serialize(errorResponse);
            }

            // Data already holds JSON text, so serializing the response nests it as an escaped
            // string.
            response.Data = wBelvaRia.GetJson(table, DateFormatHandling.MicrosoftDateFormat);
            response.StatusCode = "200";
            return new JavaScriptSerializer().Serialize(response);
        }
    }
}
