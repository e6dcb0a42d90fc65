/*
 * Serves a mobile client over WCF with JSON answers about the employee who owns a token, that
 * employee's subordinates and the requests they file. Most read operations turn the token into a
 * verification string through TokenManager and return the TokenExpired JSON when that string is
 * empty. They then fill CyviLor_Parameters with an item group, columns, JSON search criteria and
 * options, and fetch DataTables through the inherited GetDataRequest. Tables gain text columns
 * from further lookups, are converted to JSON and are wrapped in a CyviLor_Response whose Data
 * holds that JSON as a string, so the answer is serialized twice. Write operations read the raw
 * body through GetJSONdata and send JsonChangeData to _ProcessRequest, and a failed fetch is
 * answered with the serialized _ProcessException result.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Net;
using System.Web;
using System.ServiceModel;
using System.ServiceModel.Web;
using System.ServiceModel.Channels;
namespace AlriDor.AS.WCF
{
    using System.IO;
    using System.Linq;
    using System.Web.Script.Serialization;
    using AlriDor.Ciselniky;
    using AlriDor.Extensions;
    using System.Data;
    using System.Collections.Generic;

    using WCFLib.CyviLor;
    using Authentication = WCFLib.CyviLor.MobileApp.Authentication;
    using TokenExpired = WCFLib.CyviLor.MobileApp.Authentication.TokenExpired;
    using Newtonsoft.Json;

    /// <summary>
    /// The class holds no instance fields, so operations share nothing between calls. Each
    /// operation builds its own TokenManager, parameters and BelvaRia converter. The only shared
    /// inputs are Globals.OsCislo, read in Login, and Globals.AktObdobi, the payroll period used by
    /// GetHomeData. Login issues the token that the other operations take as their token argument
    /// or find inside their request body.
    /// </summary>
    public class CyviLorMob : CyviLor, ICyviLorMob
    {
        #region MobileServices
        /// <summary>
        /// An empty or null verification from the token means the token can no longer be used, and
        /// the caller gets the TokenExpired JSON instead of a photo. Otherwise the verification
        /// string authorizes the data request made in _getPhoto.
        /// </summary>
        public string GetPhoto(string aToken, decimal aOs_cislo, int max_width, int max_height)
        {
            WCFLib.CyviLor.Token.TokenManager tokenManager = new WCFLib.CyviLor.Token.TokenManager(aToken);
            string strVerification = tokenManager.GetVerification();

            if (string.IsNullOrEmpty(strVerification))
            {
                TokenExpired result = new TokenExpired();

                return result.JSON();
            }
            else
            {
                return this._getPhoto(strVerification, aOs_cislo, max_width, max_height);
            }

        }

        /// <summary>
        /// Returns the Foto column of the row whose OsCislo matches, as a raw string, or an empty
        /// string when no row matches. A failed fetch returns the serialized _ProcessException
        /// result instead, so the same string return carries either the photo or an error object.
        /// </summary>
        private string _getPhoto(string verification, decimal os_cislo, int max_width, int max_height)
        {
            CyviLor_Parameters parameters = new CyviLor_Parameters();

            parameters = new CyviLor_Parameters();
            parameters.ItemGroup = "ZamestnanciFoto";
            parameters.Items = "Foto, OsCislo";
            // The criteria are a JSON array of condition objects, each with Item, Operator and
            // Value. This one matches a single personal number, written as a bare JSON number.
            parameters.JsonSearchCriteria = "[{ \"Item\": \"OsCislo\", \"Operator\": \"=\", \"Value\": " + os_cislo.ToString() + " }]";

            // Width and height are sent as JSON strings inside JsonOptions. The block runs only
            // when max_height is positive; otherwise no size option is sent and JsonOptions stays
            // unset.
            if (max_height > 0 && max_height > 0)
            {
                parameters.JsonOptions = "{ \"MaxWidth\": \"" + max_width.ToString() + "\" ,\"MaxHeight\": \"" + max_height.ToString() + "\"} ";
            }

            DataTable dt_photo = null;

            try
            {
                dt_photo = this.GetDataRequest(parameters, verification);
            }
            catch (Exception ex)
            {


                CyviLor_Response result1 = this._ProcessException(ex, verification);

                return new JavaScriptSerializer().Serialize(result1);
            }

            // The returned rows are filtered again here by comparing the decimal numbers as
            // strings, so only rows for exactly this personal number count, even if the service
            // returns more.
            var rows =
                from q in dt_photo.AsEnumerable()
                where q.Field<decimal>("OsCislo").ToString() == os_cislo.ToString()
                select q;

            string foto = "";

            // Single throws when more than one row matches, so the personal number has to identify
            // one photo row. With no match, foto keeps its empty default.
            if (rows.Count() > 0)
            {
                foto =
                (from q in dt_photo.AsEnumerable()
                 where q.Field<decimal>("OsCislo").ToString() == os_cislo.ToString()
                 select q.Field<string>("Foto")
                ).Single();
            }

            return foto;
        }
        /// <summary>
        /// Reads the raw body of the current WCF request as bytes and decodes it as UTF-8. The body
        /// is expected to be a JSON string literal that itself contains JSON. For example, the body
        /// "{\"a\":1}" becomes {"a":1}. Any failure yields "{}", including a body shorter than two
        /// characters, where Substring throws. Callers then deserialize that text into a dictionary
        /// or a model.
        /// </summary>
        private string GetJSONdata()
        {
            try
            {
                WebOperationContext webCtx = WebOperationContext.Current;
                IncomingWebRequestContext req = webCtx.IncomingRequest;

                byte[] msgbody = OperationContext.Current.RequestContext.RequestMessage.GetBody<byte[]>();
                string data = Encoding.UTF8.GetString(msgbody);

                // Removing every backslash turns the escaped inner quotes back into plain quotes.
                // A backslash that belongs to a value inside the JSON is removed as well.
                data = data.Replace("\\", "");

                // Cutting the first and last character drops the outer quotes of the string
                // literal.
                return data.Substring(1, data.Length - 2);
            }
            catch
            {
                return "{}";
            }
        }
        /// <summary>
        /// Health check returning fixed text. The payload uses single quotes and an unquoted key,
        /// so it is a JavaScript object literal rather than strict JSON.
        /// </summary>
        public string Test()
        {
            return "{ stav: 'Služba funguje.' }";
        }
        /// <summary>
        /// On success, Message holds the string returned by Authentication.Authenticate; Login
        /// later splits it on '/' and expects the user name as the first part. Any exception
        /// becomes StatusCode "500" with the exception text in ErrorMessage, and Message is left
        /// unset.
        /// </summary>
        public CyviLor_Response Authenticate(string aUserName, string aPassword)
        {
            CyviLor_Response result = new CyviLor_Response();

            try
            {
                Authentication auth = new Authentication();
                string verification = auth.Authenticate(aUserName, aPassword);
                result.Message = verification;

                result.StatusCode = "200";
            }
            catch (Exception ex)
            {
                result.ErrorMessage = ex.Message;
                result.StatusCode = "500";
            }

            return result;
        }
        /// <summary>
        /// Handles a login posted as a JSON body with the keys username, password and verification.
        /// A missing key makes the dictionary indexer throw KeyNotFoundException, which is not
        /// caught here. On success it returns the token, a fixed expires_in, a message, personal
        /// data JSON and work position JSON. On failure it returns only error and
        /// error_description.
        /// </summary>
        public string Login()
        {
            string data = this.GetJSONdata();

            Dictionary<string, string> value = new JavaScriptSerializer().Deserialize<Dictionary<string, string>>(data);
            Dictionary<string, string> dict_result = new Dictionary<string, string>();
            // Message is null when Authenticate failed, and the null-conditional operator then
            // leaves verification null, which leads to the error branch. A login counts only when
            // the first '/'-separated part equals the posted user name exactly, case included.
            string[] verification = this.Authenticate(value["username"], value["password"]).Message?.Split('/');

            if (verification != null && (value["username"] == verification[0]))
            {
                // The personal number comes from Globals.OsCislo, not from the request body, and
                // is stored in the token created below.
                string os_cislo = Globals.OsCislo.ToString();

                CyviLor_Parameters parameters = new CyviLor_Parameters();


                // The token is created and then decoded back into a JSON dictionary. The personal
                // number used in the following queries is read from its number entry, not from
                // os_cislo directly.
                WCFLib.CyviLor.Token.TokenManager oToken = new WCFLib.CyviLor.Token.TokenManager();
                string createdToken = new WCFLib.CyviLor.Token.TokenManager().Create(value["username"], value["password"], os_cislo, value["verification"]);
                string cryptToken = oToken.Decode(createdToken);

                Dictionary<string, string> dict_crypt_token = new JavaScriptSerializer().Deserialize<Dictionary<string, string>>(cryptToken);
                parameters.ItemGroup = "KmenoveUdaje";
                parameters.Items = "OsCislo, Jmeno, Prijmeni, Titul, TitulZa, RodneJmeno";
                parameters.JsonSearchCriteria = "[{ \"Item\": \"OsCislo\", \"Operator\": \"=\", \"Value\": " + dict_crypt_token["number"] + " }]";

                DataTable dt_personal = null;
                try
                {
                    // These queries authorize with the verification value sent in the body, not
                    // with the string returned by Authenticate.
                    dt_personal = this.GetDataRequest(parameters, value["verification"]);
                }
                catch (Exception ex)
                {
                    var result = this._ProcessException(ex, value["verification"].SafeTrim());
                    return new JavaScriptSerializer().Serialize(result);
                }

                // BelvaRia is used here only to convert DataTables to JSON text through GetJson.
                // One instance serves both the personal table and the work position table.
                AlriDor.PriveNor.BelvaRia _belvaRia = new AlriDor.PriveNor.BelvaRia(AlriDor.PriveNor.APIType.CyviLor, "");

                string dt_personal_json = _belvaRia.GetJson(dt_personal);

                parameters = new CyviLor_Parameters();
                parameters.ItemGroup = "PracovniPomery";
                parameters.Items = "PovFunkce";
                // VychoziPlatnyPomerDatum is today's date as yyyy-MM-dd followed by a literal
                // 000000, so the lookup targets employment relations valid today.
                parameters.JsonOptions = "{\"VychoziPlatnyPomerDatum\":\"" + DateTime.Now.Date.ToString("yyyy-MM-dd 000000") + "\"}";
                parameters.JsonSearchCriteria = "[{ \"Item\": \"OsCislo\", \"Operator\": \"=\", \"Value\": " + dict_crypt_token["number"] + " }]";

                DataTable dt_work = null;
                try
                {
                    dt_work = this.GetDataRequest(parameters, value["verification"]);
                }
                catch (Exception ex)
                {
                    var result = this._ProcessException(ex, value["verification"].SafeTrim());
                    return new JavaScriptSerializer().Serialize(result);
                }

                string zamestnanec_work;
                // The outer try covers the whole position lookup. If dt_work has no rows, Rows[0]
                // throws and the catch stores the fixed text "Více pozic" in place of position
                // JSON. A failed inner GetDataRequest is handled separately and ends the whole
                // login with the serialized _ProcessException result.
                try
                {
                    string povFunkce = "";
                    povFunkce = dt_work.Rows[0]["PovFunkce"].SafeString();

                    parameters = new CyviLor_Parameters();
                    parameters.ItemGroup = "PracovniMista";
                    parameters.Items = "IdPracmist, NazPracmist, CisPracmist";
                    // The PovFunkce text is spliced in without quotes, so it reaches the service
                    // as a bare JSON value.
                    parameters.JsonSearchCriteria = "[{ \"Item\": \"CisPracmist\", \"Operator\": \"=\", \"Value\": " + povFunkce + " }]";

                    DataTable dt_pracmist = null;
                    try
                    {
                        dt_pracmist = this.GetDataRequest(parameters, value["verification"]);

                    }
                    catch (Exception ex)
                    {
                        var result = this._ProcessException(ex, value["verification"]);
                        return new JavaScriptSerializer().Serialize(result);
                    }

                    zamestnanec_work = _belvaRia.GetJson(dt_pracmist);
                }
                catch
                {
                    zamestnanec_work = "Více pozic";
                }



                // The success answer uses OAuth-style keys (userName, access_token, expires_in).
                // expires_in is the fixed string "10000", not a value taken from the token.
                dict_result.Add("userName", value["username"]);
                dict_result.Add("access_token", createdToken);
                dict_result.Add("expires_in", "10000");
                dict_result.Add("msg", "Přihlášení proběhlo v pořádku.");

                // data and work hold JSON text produced by GetJson, or the fixed fallback text.
                // Serializing the dictionary therefore turns them into escaped strings that the
                // client must parse again.
                dict_result.Add("data", dt_personal_json);
                dict_result.Add("work", zamestnanec_work);

            }
            else
            {
                // Reached when authentication failed or when the name in the verification string
                // differs from the posted user name. The keys follow the OAuth error shape, with
                // invalid_grant as the error code.
                dict_result.Add("error", "invalid_grant");
                dict_result.Add("error_description", "Přihlašovací jméno nebo heslo není správné.");
            }
            return new JavaScriptSerializer().Serialize(dict_result);
        }

        /// <summary>
        /// Builds the home screen summary: net pay for the current payroll period (falling back to
        /// the previous month), the name of the main job position, and leave balances for the first
        /// valid employment relation. Each fetch failure ends the method with the serialized
        /// _ProcessException result. The summary is nested as a JSON string in
        /// CyviLor_Response.Data, so the client parses the answer twice.
        /// </summary>
        public string GetHomeData(string token)
        {
            WCFLib.CyviLor.Token.TokenManager tm = new WCFLib.CyviLor.Token.TokenManager(token);

            string ver = tm.GetVerification();

            if (string.IsNullOrEmpty(ver))
            { return new TokenExpired().JSON(); }

            // The token is decoded again to read its number entry, because GetVerification alone
            // does not give the personal number.
            string decryptToken = tm.Decode(token);

            Dictionary<string, string> dictToken = new JavaScriptSerializer().Deserialize<Dictionary<string, string>>(decryptToken);
            string oscislo = dictToken["number"];

            CyviLor_Parameters parameters = new CyviLor_Parameters();
            parameters.ItemGroup = "KumulacePoVyuctovani";
            parameters.Items = "Cista,Datum";
            // Matches this personal number, joined by "and" with Datum equal to Globals.AktObdobi,
            // which selects the accumulation row of the current period.
            parameters.JsonSearchCriteria = "[{ \"Item\": \"OsCislo\", \"Operator\": \"=\", \"Value\": " + oscislo + " },\"and\",{ \"Item\": \"Datum\", \"Operator\": \"=\", \"Value\": \"" + Globals.AktObdobi.ToString("yyyy-MM-dd") + "\" }]";

            DataTable dt_personal = null;

            try
            {
                dt_personal = this.GetDataRequest(parameters, ver);
            }
            catch (Exception ex)
            {
                var result = this._ProcessException(ex, ver);
                return new JavaScriptSerializer().Serialize(result);
            }


            // The fallback to the previous month runs when the current period has no row or when
            // any of its rows still has a null Cista. The first result is then discarded entirely,
            // even if some of its rows were usable.
            if (dt_personal.Select("Cista is null").Length > 0 || dt_personal.Rows.Count == 0)
            {
                {
                    parameters = new CyviLor_Parameters();
                    parameters.ItemGroup = "KumulacePoVyuctovani";
                    parameters.Items = "Cista,Datum";
                    // Same query as above except that the period is Globals.AktObdobi moved back
                    // one month with AddMonths(-1).
                    parameters.JsonSearchCriteria = "[{ \"Item\": \"OsCislo\", \"Operator\": \"=\", \"Value\": " + oscislo + " },\"and\",{ \"Item\": \"Datum\", \"Operator\": \"=\", \"Value\": \"" + Globals.AktObdobi.AddMonths(-1).ToString("yyyy-MM-dd") + "\" }]";
                    try
                    {
                        dt_personal = this.GetDataRequest(parameters, ver);
                    }
                    catch (Exception ex)
                    {
                        var result = this._ProcessException(ex, ver);
                        return new JavaScriptSerializer().Serialize(result);
                    }

                }
            }

            // cista stays 0 and datum stays null when neither period returns a row. A DBNull Cista
            // in the first row also becomes 0.
            decimal cista = new decimal();
            DateTime? datum = null;

            if (dt_personal.Rows.Count > 0)
            {
                cista = Convert.IsDBNull(dt_personal.Rows[0]["Cista"]) ? 0 : Convert.ToDecimal(dt_personal.Rows[0]["Cista"]);
                datum = Convert.ToDateTime(dt_personal.Rows[0]["Datum"]);
            }





            #region dovolena 


            parameters = new CyviLor_Parameters();
            parameters.ItemGroup = "PracovniPomery";
            parameters.Items = "CisloPom,PovFunkce";
            parameters.JsonOptions = "{\"VychoziPlatnyPomerDatum\":\"" + DateTime.Now.Date.ToString("yyyy-MM-dd 000000") + "\"}";
            // Selects this person's relations that started on or before the last day of the
            // current period (from PosledniDen) and that end on or after Globals.AktObdobi or have
            // no end date, written as the string "NULL". Nested arrays keep the or-condition
            // inside the and-conditions.
            parameters.JsonSearchCriteria = "[{ \"Item\": \"OsCislo\", \"Operator\": \"=\", \"Value\": " + oscislo + " },\"and\",[{ \"Item\": \"DatumNastupu\", \"Operator\": \"<=\", \"Value\": \"" + Globals.AktObdobi.PosledniDen().ToString("yyyy-MM-dd") + "\" },\"and\",[{ \"Item\": \"DatumUkonc\", \"Operator\": \">=\", \"Value\": \"" + Globals.AktObdobi.ToString("yyyy-MM-dd") + "\" },\"or\",{ \"Item\": \"DatumUkonc\", \"Operator\": \"=\", \"Value\": \"NULL\" }]]]";

            DataTable dt_personal_pomery = null;

            try
            {
                dt_personal_pomery = this.GetDataRequest(parameters, ver);
            }
            catch (Exception ex)
            {
                // The error result here is built from the token's verification entry, trimmed,
                // rather than from the ver value used for the request.
                var result = this._ProcessException(ex, dictToken["verification"].SafeTrim());
                return new JavaScriptSerializer().Serialize(result);
            }
            decimal dov_zustatek = new decimal();
            decimal dov_schvaleno = new decimal();
            decimal dov_zazadano = new decimal();
            string pracoviste = string.Empty;


            // When there is no valid relation, the leave values stay 0 and pracoviste stays an
            // empty string.
            if (dt_personal_pomery.Rows.Count > 0)
            {

                string povfunkce = Convert.ToString(dt_personal_pomery.Rows[0]["PovFunkce"]).SafeString().Trim();
                parameters = new CyviLor_Parameters();
                parameters.ItemGroup = "PracovniMista";
                parameters.Items = "CisPracmist,NazPracmist";
                // The criteria come from JsonSearchCriteriaBuilder, matching CisPracmist to the
                // trimmed PovFunkce of the first relation.
                parameters.JsonSearchCriteria = WCFLib.CyviLor.JsonSearchCriteriaBuilder.Get("CisPracmist", "=", povfunkce);


                DataTable dtPracMista = null;
                try
                {
                    dtPracMista = this.GetDataRequest(parameters, ver);
                }
                catch (Exception ex)
                {
                    var result = this._ProcessException(ex, dictToken["verification"].SafeTrim());
                    return new JavaScriptSerializer().Serialize(result);
                }
                // The name is taken from the first row whose CisPracmist equals the trimmed
                // PovFunkce exactly. FirstOrDefault yields null when nothing matches, which
                // replaces the empty default.
                pracoviste = dtPracMista.AsEnumerable().Where(aa => aa.Field<string>("CisPracmist") == povfunkce).Select(aa => aa.Field<string>("NazPracmist")).FirstOrDefault();


                // Only the first returned relation is used for leave; any further relations are
                // ignored.
                short cislo_pom = Convert.ToInt16(dt_personal_pomery.Rows[0]["CisloPom"]);

                parameters = new CyviLor_Parameters();
                parameters.ItemGroup = "Dovolena";
                parameters.Items = "Zustatek, PozZazadano, PozSchvaleno, PozZustatek";
                // CisloPom is spliced as a bare number, and Datum again pins the leave row to the
                // current period.
                parameters.JsonSearchCriteria = "[{ \"Item\": \"OsCislo\", \"Operator\": \"=\", \"Value\": " + oscislo + " },\"and\",{ \"Item\": \"CisloPom\", \"Operator\": \"=\", \"Value\": " + cislo_pom + " },\"and\",{ \"Item\": \"Datum\", \"Operator\": \"=\", \"Value\": \"" + Globals.AktObdobi.ToString("yyyy-MM-dd") + "\" }]";

                try
                {
                    // dt_personal is reused for the leave row. The pay values were already copied
                    // out above, so overwriting it loses nothing.
                    dt_personal = this.GetDataRequest(parameters, ver);
                }
                catch (Exception ex)
                {
                    var result = this._ProcessException(ex, dictToken["verification"].SafeTrim());
                    return new JavaScriptSerializer().Serialize(result);
                }
                if (dt_personal.Rows.Count > 0)
                {


                    // SafeDecimal with decimal.Zero gives 0 for missing values. Only the Poz
                    // columns are read; the Zustatek column is requested but not used.
                    dov_zustatek = dt_personal.Rows[0]["PozZustatek"].SafeDecimal(decimal.Zero);

                    dov_schvaleno = dt_personal.Rows[0]["PozSchvaleno"].SafeDecimal(decimal.Zero);

                    dov_zazadano = dt_personal.Rows[0]["PozZazadano"].SafeDecimal(decimal.Zero);

                }
            }

            #endregion

            // The property names of this anonymous object become the JSON keys the client reads,
            // so renaming one changes the API.
            var data = new
            {
                Pracoviste = pracoviste,
                MzdaMc = cista,
                MzdaDatum = datum,
                DovolenaZustatek = dov_zustatek,
                DovolenaZazadano = dov_zazadano,
                DovolenaSchvaleno = dov_schvaleno
            };

            var response = new CyviLor_Response();
            response.Data = new JavaScriptSerializer().Serialize(data);
            response.StatusCode = "200";
            return new JavaScriptSerializer().Serialize(response);
        }

        /// <summary>
        /// Returns master personal records with five added text columns filled per row: two address
        /// strings, the insurer label, the family status name and the Strediska name. Fetch errors
        /// are not caught here, so callers wrap the call in their own try. With adc_os_cislo null
        /// no search criteria are set, and jsonOptions alone decides which people come back, as in
        /// GetemployeesRequests.
        /// </summary>
        public DataTable GetKmenoveUdaje(string verification, decimal? adc_os_cislo, string jsonOptions)
        {
            CyviLor_Parameters parameters = new CyviLor_Parameters();
            parameters.ItemGroup = "KmenoveUdaje";
            parameters.JsonOptions = jsonOptions;
            parameters.Items = "OsCislo, Jmeno, Prijmeni, Titul, TitulZa, RodneJmeno, RodneCislo, MistoNarozeni, RodinStav, KmenStr, DatumNastupu, DatumVystupu, TrUlice, TrCislo, MistoTrv, PscTrv, PostaTrv, PrUlice, PrCislo, MistoPrech, PscPrech, PostaPrech, ZdravPoj";
            if (adc_os_cislo != null)
            {

                parameters.JsonSearchCriteria = WCFLib.CyviLor.JsonSearchCriteriaBuilder.Get("OsCislo", "=", adc_os_cislo.ToString());

            }
            DataTable dt_personal = this.GetDataRequest(parameters, verification);

            // The added columns stay empty until the loop fills them. GetemployeesRequests reads
            // them by these exact names.
            dt_personal.Columns.Add("TrvaleBydliste", typeof(string));
            dt_personal.Columns.Add("PrechodneBydliste", typeof(string));
            dt_personal.Columns.Add("ZP_text", typeof(string));
            dt_personal.Columns.Add("RodinStav_text", typeof(string));
            dt_personal.Columns.Add("KmenStr_text", typeof(string));

            for (int i = 0; i < dt_personal.Rows.Count; i++)
            {
                // The address is built as "{TrUlice} {TrCislo}, {MistoTrv}" from trimmed values.
                // For TrUlice "A", TrCislo "12" and MistoTrv "B" it reads "A 12, B"; with all
                // three empty it is " , ".
                var ulice = dt_personal.Rows[i]["TrUlice"].SafeString("").Trim();
                var mesto = dt_personal.Rows[i]["TrCislo"].SafeString("").Trim();
                var cp = dt_personal.Rows[i]["MistoTrv"].SafeString("").Trim();
                dt_personal.Rows[i]["TrvaleBydliste"] = $"{ulice} {mesto}, {cp}";

                // The second address is built the same way from PrUlice, PrCislo and MistoPrech.
                ulice = dt_personal.Rows[i]["PrUlice"].SafeString("").Trim();
                mesto = dt_personal.Rows[i]["PrCislo"].SafeString("").Trim();
                cp = dt_personal.Rows[i]["MistoPrech"].SafeString("").Trim();
                dt_personal.Rows[i]["PrechodneBydliste"] = $"{ulice} {mesto}, {cp}";

                // The insurer is looked up with one extra request for each row that has ZdravPoj.
                // ZP_text becomes "{number} {Nazev}", so number 5 with Nazev X gives "5 X". It
                // stays DBNull when no name is found.
                if (dt_personal.Rows[i]["ZdravPoj"] != DBNull.Value)
                {
                    int zp = Convert.ToInt32(dt_personal.Rows[i]["ZdravPoj"]);
                    parameters = new CyviLor_Parameters();
                    parameters.ItemGroup = "ZdravotniPojistovny";
                    parameters.Items = "Cislo,Nazev";
                    parameters.JsonSearchCriteria = WCFLib.CyviLor.JsonSearchCriteriaBuilder.Get("Cislo", "=", zp.ToString());
                    DataTable dt_zp_text = this.GetDataRequest(parameters, verification);

                    if (dt_zp_text.Rows.Count > 0 && dt_zp_text.Rows[0]["Nazev"] != DBNull.Value)
                    {
                        dt_personal.Rows[i]["ZP_text"] = string.Format("{0} {1}", zp, dt_zp_text.Rows[0]["Nazev"]);
                    }
                }

                // RodinStav is resolved locally through CisRodinnyStav.CelyNazev, with no request.
                if (dt_personal.Rows[i]["RodinStav"] != DBNull.Value)
                {
                    string kod = dt_personal.Rows[i]["RodinStav"].SafeString("");
                    dt_personal.Rows[i]["RodinStav_text"] = CisRodinnyStav.CelyNazev(kod);
                }

                // The Strediska lookup also runs once per row. When it finds nothing, the raw
                // KmenStr code is kept as the text, so a non-null code never leaves the column
                // empty.
                if (dt_personal.Rows[i]["KmenStr"] != DBNull.Value)
                {
                    string kod = dt_personal.Rows[i]["KmenStr"].SafeString("");

                    parameters = new CyviLor_Parameters();
                    parameters.ItemGroup = "Strediska";
                    parameters.Items = "Nazev";
                    parameters.JsonSearchCriteria = WCFLib.CyviLor.JsonSearchCriteriaBuilder.Get("Str", "=", kod);

                    var dt_stredisko = this.GetDataRequest(parameters, verification);

                    string value = kod;
                    if (dt_stredisko.Rows.Count > 0)
                    {
                        value = Convert.ToString(dt_stredisko.Rows[0]["Nazev"]);
                    }

                    dt_personal.Rows[i]["KmenStr_text"] = value;
                }
            }



            return dt_personal;
        }

        /// <summary>
        /// Assembles the personal file of the token owner: master data, contacts, education,
        /// language skills and notes. Each part is fetched separately, resolved against lookup
        /// tables and then spliced by hand into a single JSON object. Any fetch failure returns the
        /// serialized _ProcessException result at once.
        /// </summary>
        public string GetMyFileData(string token)
        {

            WCFLib.CyviLor.Token.TokenManager tm = new WCFLib.CyviLor.Token.TokenManager(token);

            string ver = tm.GetVerification();

            if (string.IsNullOrEmpty(ver))
            { return new TokenExpired().JSON(); }

            decimal os_cislo = (decimal)tm.GetOsCislo().SafeDecimal();

            AlriDor.PriveNor.BelvaRia _belvaRia = new AlriDor.PriveNor.BelvaRia(AlriDor.PriveNor.APIType.CyviLor, "");

            DataTable dt_personal = null;
            try
            {
                // GetKmenoveUdaje with the owner's number and empty options gives one enriched
                // master row, including the address and code text columns.
                dt_personal = this.GetKmenoveUdaje(ver, os_cislo, string.Empty);
            }
            catch (Exception ex)
            {


                var r1 = this._ProcessException(ex, ver);
                return new JavaScriptSerializer().Serialize(r1);
            }


            // One CyviLor_Parameters instance is reused for contacts and education by overwriting
            // ItemGroup, Items and JsonSearchCriteria. Any property that is not overwritten
            // carries over to the next request.
            CyviLor_Parameters ps_kontakty = new CyviLor_Parameters();
            ps_kontakty.ItemGroup = "Kontakty";
            ps_kontakty.Items = "OsCislo, Hodnota, Specifikace";

            ps_kontakty.JsonSearchCriteria = WCFLib.CyviLor.JsonSearchCriteriaBuilder.Get("OsCislo", "=", os_cislo);

            DataTable dt_kontakty = null;
            try
            {
                dt_kontakty = this.GetDataRequest(ps_kontakty, ver);
            }
            catch (Exception ex)
            {


                var r1 = this._ProcessException(ex, ver);
                return new JavaScriptSerializer().Serialize(r1);

            }

            ps_kontakty.ItemGroup = "Vzdelani";
            ps_kontakty.Items = "OsCislo, Stupen, RokUkonc,  Zamereni";

            ps_kontakty.JsonSearchCriteria = WCFLib.CyviLor.JsonSearchCriteriaBuilder.Get("OsCislo", "=", os_cislo);

            DataTable dt_vzdelani = null;
            try
            {
                dt_vzdelani = this.GetDataRequest(ps_kontakty, ver);
            }
            catch (Exception ex)
            {


                var r1 = this._ProcessException(ex, ver);
                return new JavaScriptSerializer().Serialize(r1);

            }


            dt_vzdelani.Columns.Add("Stupen_text", typeof(string));

            // A fresh instance is created before the lookup-table requests and is then reused
            // again for the language and note groups.
            ps_kontakty = new CyviLor_Parameters();
            ps_kontakty.ItemGroup = "CiselnikStupnuVzdelani";
            ps_kontakty.Items = "Stupen,Vyznam";
            // The Stupen values of all education rows go into one OR criteria, so a single request
            // returns every level meaning needed below.
            var iern = dt_vzdelani.AsEnumerable().Select(aa => aa.Field<string>("Stupen")).ToList();
            ps_kontakty.JsonSearchCriteria = WCFLib.CyviLor.JsonSearchCriteriaBuilder.Get(iern, "Stupen", "=", "or");




            DataTable dt_stupen_vyznam = null;
            try
            {
                dt_stupen_vyznam = this.GetDataRequest(ps_kontakty, ver);
            }
            catch (Exception ex)
            {


                var r1 = this._ProcessException(ex, ver);
                return new JavaScriptSerializer().Serialize(r1);

            }



            // Stupen_text becomes "{stupen} {Vyznam}", so level X with meaning Y gives "X Y". With
            // no match the meaning is null and the text is the level followed by a space.
            foreach (DataRow item in dt_vzdelani.Rows)
            {
                if (item["Stupen"] != DBNull.Value)
                {
                    string stupen = item["Stupen"].SafeString().Trim();

                    string value = dt_stupen_vyznam.AsEnumerable().Where(aa => aa.Field<string>("Stupen") == stupen).Select(aa => aa.Field<string>("Vyznam")).FirstOrDefault();

                    item["Stupen_text"] = $"{stupen} {value}";
                }
            }



            // Education and contacts are converted with ISO date format, like the other arrays
            // spliced into the result.
            string jsonVzdelani = _belvaRia.GetJson(dt_vzdelani, Newtonsoft.Json.DateFormatHandling.IsoDateFormat);

            string stringolos = _belvaRia.GetJson(dt_kontakty, Newtonsoft.Json.DateFormatHandling.IsoDateFormat);

            ps_kontakty.ItemGroup = "JazykoveZnalosti";
            ps_kontakty.Items = "OsCislo, Jazyk, Stupen, DruhZkousky";

            ps_kontakty.JsonSearchCriteria = WCFLib.CyviLor.JsonSearchCriteriaBuilder.Get("OsCislo", "=", os_cislo);

            DataTable dt_jazyk = null;
            try
            {
                dt_jazyk = this.GetDataRequest(ps_kontakty, ver);
            }
            catch (Exception ex)
            {


                var r1 = this._ProcessException(ex, ver);
                return new JavaScriptSerializer().Serialize(r1);

            }

            dt_jazyk.Columns.Add("Stupen_text", typeof(string));
            dt_jazyk.Columns.Add("Jazyk_text", typeof(string));

            // iern is reused for the language level codes, which are matched against Cislo in
            // StupneJazZnalosti, while education levels above were matched against Stupen.
            iern = dt_jazyk.AsEnumerable().Select(aa => aa.Field<string>("Stupen")).ToList();

            ps_kontakty.ItemGroup = "StupneJazZnalosti";
            ps_kontakty.Items = "Cislo,Vyznam";

            ps_kontakty.JsonSearchCriteria = WCFLib.CyviLor.JsonSearchCriteriaBuilder.Get(iern, "Cislo", "=", "or");
            try
            {
                dt_stupen_vyznam = this.GetDataRequest(ps_kontakty, ver);
            }
            catch (Exception ex)
            {


                var r1 = this._ProcessException(ex, ver);
                return new JavaScriptSerializer().Serialize(r1);

            }

            foreach (DataRow item in dt_jazyk.Rows)
            {
                if (item["Stupen"] != DBNull.Value)
                {
                    string stupen = item["Stupen"].SafeString().Trim();

                    // Here the lookup key Cislo is trimmed before comparison, and the text holds
                    // only the meaning, without the code that education texts carry.
                    string value = dt_stupen_vyznam.AsEnumerable().Where(aa => aa.Field<string>("Cislo").Trim() == stupen).Select(aa => aa.Field<string>("Vyznam")).FirstOrDefault();

                    item["Stupen_text"] = value;
                }
            }
            // Language codes are collected the same way and resolved in one OR request against
            // CiselnikJazyku.
            iern = dt_jazyk.AsEnumerable().Select(aa => aa.Field<string>("Jazyk")).ToList();

            ps_kontakty.ItemGroup = "CiselnikJazyku";
            ps_kontakty.Items = "Jazyk,Nazev";

            ps_kontakty.JsonSearchCriteria = WCFLib.CyviLor.JsonSearchCriteriaBuilder.Get(iern, "Jazyk", "=", "or");

            DataTable dt_jazyky_nazvy = null;
            try
            {
                dt_jazyky_nazvy = this.GetDataRequest(ps_kontakty, ver);
            }
            catch (Exception ex)
            {


                var r1 = this._ProcessException(ex, ver);
                return new JavaScriptSerializer().Serialize(r1);

            }
            foreach (DataRow item in dt_jazyk.Rows)
            {
                if (item["Jazyk"] != DBNull.Value)
                {
                    string jazyk = item["Jazyk"].SafeString().Trim();

                    string value = dt_jazyky_nazvy.AsEnumerable().Where(aa => aa.Field<string>("Jazyk").Trim() == jazyk).Select(aa => aa.Field<string>("Nazev")).FirstOrDefault();

                    item["Jazyk_text"] = value;
                }
            }

            string jsonJazyky = _belvaRia.GetJson(dt_jazyk, Newtonsoft.Json.DateFormatHandling.IsoDateFormat);


            ps_kontakty.ItemGroup = "Poznamky";
            ps_kontakty.Items = "Hlavicka,Obsah";
            // Notes are limited to this person and to ProgJmeno EVIDENCE or POMERY. The nested
            // arrays group the OR condition under the and.
            ps_kontakty.JsonSearchCriteria = "[[{ \"Item\": \"OsCislo\", \"Operator\": \"=\", \"Value\": " + os_cislo.ToString() + " }],\"and\",[ { \"Item\": \"ProgJmeno\", \"Operator\": \"=\", \"Value\": \"EVIDENCE\" }, \"OR\", { \"Item\": \"ProgJmeno\", \"Operator\": \"=\", \"Value\": \"POMERY\" }]]";

            DataTable dt_poznamky = null;
            try
            {
                dt_poznamky = this.GetDataRequest(ps_kontakty, ver);
            }
            catch (Exception ex)
            {


                var r1 = this._ProcessException(ex, ver);
                return new JavaScriptSerializer().Serialize(r1);

            }

            string jsonPoznamky = _belvaRia.GetJson(dt_poznamky, Newtonsoft.Json.DateFormatHandling.IsoDateFormat);

            // The first personal row is turned into a dictionary from column name to value.
            // Rows[0] requires the master data query to have returned at least one row.
            Dictionary<string, object> normalRow = dt_personal.Rows[0].Table.Columns.Cast<DataColumn>().ToDictionary(col => col.ColumnName, col => dt_personal.Rows[0][col.ColumnName]);

            string val = new JavaScriptSerializer().Serialize(normalRow);
            // Removing every brace turns the serialized object into a bare list of properties, so
            // more properties can be appended. A brace inside a string value is removed as well.
            val = val.Replace("{", "").Replace("}", "");

            // The result is one object: the personal properties followed by the keys Vzdelani,
            // Kontakty, Jazyky and Poznamky, each holding a GetJson result inserted as raw text.
            string val2 = "{" + val + ",\"Vzdelani\":" + jsonVzdelani + ",\"Kontakty\":" + stringolos + ",\"Jazyky\":" + jsonJazyky + ",\"Poznamky\":" + jsonPoznamky + "}";

            var r = new CyviLor_Response();
            r.Data = val2;
            r.StatusCode = "200";

            return new JavaScriptSerializer().Serialize(r);



        }

        /// <summary>
        /// Thin wrapper over GetPomery for the token owner. The table is converted with Microsoft
        /// date format, unlike the ISO format in GetMyFileData, so dates arrive as \/Date(...)\/
        /// strings.
        /// </summary>
        public string GetMyPomery(string token)
        {

            WCFLib.CyviLor.Token.TokenManager tm = new WCFLib.CyviLor.Token.TokenManager(token);

            string ver = tm.GetVerification();

            if (string.IsNullOrEmpty(ver))
            { return new TokenExpired().JSON(); }

            decimal os_cislo = (decimal)tm.GetOsCislo().SafeDecimal();

            AlriDor.PriveNor.BelvaRia _belvaRia = new AlriDor.PriveNor.BelvaRia(AlriDor.PriveNor.APIType.CyviLor, "");


            DataTable dt_pracpomery = null;
            try
            {
                dt_pracpomery = this.GetPomery(ver, os_cislo, string.Empty);

            }
            catch (Exception ex)
            {


                var r1 = this._ProcessException(ex, ver);
                return new JavaScriptSerializer().Serialize(r1);

            }

            string pracpomery = _belvaRia.GetJson(dt_pracpomery, Newtonsoft.Json.DateFormatHandling.MicrosoftDateFormat);

            var r = new CyviLor_Response();
            r.Data = pracpomery;
            r.StatusCode = "200";

            return new JavaScriptSerializer().Serialize(r);



        }

        /// <summary>
        /// Loads employment relations and resolves codes into six text columns. Four lookup groups
        /// are fetched once each, using an OR over the values found in the relations, and two codes
        /// are resolved locally through the Ciselniky classes. A non-null adc_os_cislo restricts
        /// the relations to that person; otherwise a non-empty searchOsCisla becomes JsonOptions,
        /// and with both empty no filter is set. Fetch errors propagate to the caller.
        /// </summary>
        public DataTable GetPomery(string verification, decimal? adc_os_cislo, string searchOsCisla)
        {

            CyviLor_Parameters parameters = null;

            AlriDor.PriveNor.BelvaRia _belvaRia = new AlriDor.PriveNor.BelvaRia(AlriDor.PriveNor.APIType.CyviLor, "");


            parameters = new CyviLor_Parameters();
            parameters.ItemGroup = "PracovniPomery";
            parameters.Items = "OsCislo, CisloPom, IdPracmist, PovFunkce, DruhPomJ, PracStr, TypKal, Smena, DatumNastupu, ZkDoba, DobaUvazku,  TypMzdy, Trida, MzdStup, Tarif, OsHodn, PremCast";

            if (adc_os_cislo != null)
            {
                parameters.JsonSearchCriteria = WCFLib.CyviLor.JsonSearchCriteriaBuilder.Get("OsCislo", "=", adc_os_cislo.ToString());
            }
            else if (string.IsNullOrEmpty(searchOsCisla) == false)
            {
                parameters.JsonOptions = searchOsCisla;
            }

            DataTable dt_pracpomery = this.GetDataRequest(parameters, verification);

            dt_pracpomery.Columns.Add("PovFunkce_text", typeof(string));
            dt_pracpomery.Columns.Add("DruhPom_text", typeof(string));
            dt_pracpomery.Columns.Add("PracStr_text", typeof(string));
            dt_pracpomery.Columns.Add("TypKal_text", typeof(string));
            dt_pracpomery.Columns.Add("DobaUvazku_text", typeof(string));
            dt_pracpomery.Columns.Add("TypMzdy_text", typeof(string));



            // Each lookup list holds one entry per relation, so repeated codes appear more than
            // once in the OR criteria.
            var value = dt_pracpomery.AsEnumerable().Select(p => p.Field<string>("PovFunkce")).ToList();


            parameters = new CyviLor_Parameters();
            parameters.ItemGroup = "PracovniMista";
            parameters.Items = "CisPracmist,NazPracmist";
            parameters.JsonSearchCriteria = WCFLib.CyviLor.JsonSearchCriteriaBuilder.Get(value, "CisPracmist", "=", "or");

            DataTable dt_pracmist = this.GetDataRequest(parameters, verification);

            value = dt_pracpomery.AsEnumerable().Select(p => p.Field<string>("DruhPomJ")).ToList();

            parameters = new CyviLor_Parameters();
            parameters.ItemGroup = "DruhyPracPom";
            parameters.Items = "UzivDruh,Vyznam";
            parameters.JsonSearchCriteria = WCFLib.CyviLor.JsonSearchCriteriaBuilder.Get(value, "UzivDruh", "=", "or");

            DataTable dt_druh_praceVypomery = this.GetDataRequest(parameters, verification);

            value = dt_pracpomery.AsEnumerable().Select(p => p.Field<string>("PracStr")).ToList();

            parameters = new CyviLor_Parameters();
            parameters.ItemGroup = "Strediska";
            parameters.Items = "Str,Nazev";
            parameters.JsonSearchCriteria = WCFLib.CyviLor.JsonSearchCriteriaBuilder.Get(value, "Str", "=", "or");

            DataTable dt_stredisko = this.GetDataRequest(parameters, verification);


            value = dt_pracpomery.AsEnumerable().Select(p => p.Field<string>("DobaUvazku")).ToList();

            parameters = new CyviLor_Parameters();
            parameters.ItemGroup = "DelkyUvazku";
            parameters.Items = "Cislo,Vyznam";

            parameters.JsonSearchCriteria = WCFLib.CyviLor.JsonSearchCriteriaBuilder.Get(value, "Cislo", "=", "or");


            DataTable dt_delky_uvazku = this.GetDataRequest(parameters, verification);


            foreach (DataRow item in dt_pracpomery.Rows)
            {
                // Each lookup takes the first fetched row whose key equals the code, trimmed as
                // written in each condition. When nothing matches, FirstOrDefault stores null in
                // the text column.
                if (item["PovFunkce"] != DBNull.Value && dt_pracmist.Rows.Count > 0)
                {
                    string pf = Convert.ToString(item["PovFunkce"]).Trim();

                    item["PovFunkce_text"] = dt_pracmist.AsEnumerable().Where(aa => aa.Field<string>("CisPracmist") == pf).Select(aa => aa.Field<string>("NazPracmist")).FirstOrDefault();
                }

                if (item["DruhPomJ"] != DBNull.Value)
                {
                    string druh_pom = Convert.ToString(item["DruhPomJ"]);
                    if (dt_druh_praceVypomery.Rows.Count > 0)
                    {
                        item["DruhPom_text"] = dt_druh_praceVypomery.AsEnumerable().Where(aa => aa.Field<string>("UzivDruh").Trim() == druh_pom.Trim()).Select(aa => aa.Field<string>("Vyznam")).FirstOrDefault();
                    }
                }

                if (item["PracStr"] != DBNull.Value && dt_stredisko.Rows.Count > 0)
                {
                    string ps = Convert.ToString(item["PracStr"]).Trim();
                    item["PracStr_text"] = dt_stredisko.AsEnumerable().Where(aa => aa.Field<string>("Str").Trim() == ps).Select(aa => aa.Field<string>("Nazev")).FirstOrDefault();
                }


                // TypKal and TypMzdy are converted to short before the local lookup, so a value
                // outside the short range throws OverflowException.
                if (item["TypKal"] != DBNull.Value)
                {
                    short cislo = Convert.ToInt16(item["TypKal"]);
                    item["TypKal_text"] = AlriDor.Ciselniky.CisTypKal.Nazev(cislo);
                }

                if (item["DobaUvazku"] != DBNull.Value && dt_delky_uvazku.Rows.Count > 0)
                {
                    string du = Convert.ToString(item["DobaUvazku"]).Trim();
                    item["DobaUvazku_text"] = dt_delky_uvazku.AsEnumerable().Where(aa => aa.Field<string>("Cislo").Trim() == du).Select(aa => aa.Field<string>("Vyznam")).FirstOrDefault();
                }

                if (item["TypMzdy"] != DBNull.Value)
                {

                    short cislo = Convert.ToInt16(item["TypMzdy"]);
                    item["TypMzdy_text"] = AlriDor.Ciselniky.CisTypMzdy.Nazev(cislo);
                }
            }


            return dt_pracpomery;

        }

        /// <summary>
        /// Produces, for each employment relation of the token owner, the Tarif, OsHodn and
        /// PremCast in force at the end of each year from four years back up to the current year.
        /// The values are returned as parallel lists indexed like the Year list.
        /// </summary>
        public string GetMyPracPostupy(string token)
        {

            WCFLib.CyviLor.Token.TokenManager tm = new WCFLib.CyviLor.Token.TokenManager(token);

            string ver = tm.GetVerification();

            if (string.IsNullOrEmpty(ver))
            { return new TokenExpired().JSON(); }

            decimal os_cislo = (decimal)tm.GetOsCislo().SafeDecimal();

            AlriDor.PriveNor.BelvaRia _belvaRia = new AlriDor.PriveNor.BelvaRia(AlriDor.PriveNor.APIType.CyviLor, "");



            DateTime aktDate = DateTime.Now;
            // ldt_konec_roku is 31 December of the current year, and rob_od starts as the same day
            // four years earlier.
            DateTime ldt_konec_roku = new DateTime(aktDate.Year, 12, 31);

            DateTime rok_od = ldt_konec_roku.AddYears(-4);

            DateTime ldt_konec_roku_od = rok_od.PosledniDen();

            List<int> years = new List<int>();
            // The loop walks year ends one year at a time, from PosledniDen of rok_od up to
            // ldt_konec_roku, collecting each year number.
            while (ldt_konec_roku_od <= ldt_konec_roku)
            {
                years.Add(ldt_konec_roku_od.Year);
                ldt_konec_roku_od = ldt_konec_roku_od.AddYears(1);
            }

            // rok_od is moved to 1 January of its year so the query covers whole years.
            rok_od = new DateTime(rok_od.Year, 1, 1);
            CyviLor_Parameters ps = new CyviLor_Parameters();
            ps.ItemGroup = "PracovniPostup";
            ps.Items = "OsCislo,CisloPom, Tarif, OsHodn, PremCast,PlatnostOd,PlatnostDo";
            // Rows are kept when their validity overlaps the range: PlatnostOd on or before the
            // end of the current year or null, and PlatnostDo on or after the start of the first
            // year or null.
            ps.JsonSearchCriteria = "[[{ \"Item\": \"OsCislo\", \"Operator\": \"=\", \"Value\": " + os_cislo.ToString() + " }]," +
                                       "\"and\",[ { \"Item\": \"PlatnostOd\", \"Operator\": \"<=\", \"Value\": \"" + ldt_konec_roku.ToString("yyyy-MM-dd") + "\" }, " +
                                               "\"OR\", { \"Item\": \"PlatnostOd\", \"Operator\": \"=\", \"Value\": \"null\" }]," +
                                        "\"and\",[ { \"Item\": \"PlatnostDo\", \"Operator\": \">=\", \"Value\": \"" + rok_od.ToString("yyyy-MM-dd") + "\" }, " +
                                                    "\"OR\", { \"Item\": \"PlatnostDo\", \"Operator\": \"=\", \"Value\": \"null\" }]" +
                                           "]";


            DataTable dtPracovniPurovstvo = null;
            try
            {
                dtPracovniPurovstvo = this.GetDataRequest(ps, ver);
            }
            catch (Exception ex)
            {


                var r1 = this._ProcessException(ex, ver);
                return new JavaScriptSerializer().Serialize(r1);

            }


            // CisloPom is read as short, and Distinct keeps one entry per relation in first-seen
            // order.
            var cisluPom = dtPracovniPurovstvo.AsEnumerable().Select(ff => ff.Field<short>("CisloPom")).Distinct().ToList();
            List<object> returnData = new List<object>();

            foreach (var cislo_pom in cisluPom)
            {
                List<decimal> tarifs = new List<decimal>();
                List<decimal> os_hodns = new List<decimal>();
                List<decimal> prem_casts = new List<decimal>();

                foreach (var year in years)
                {
                    DateTime year_ldt_konec_roku = new DateTime(year, 12, 31);
                    // For each year the chosen row is the one with the latest PlatnostOd not after
                    // 31 December of that year, i.e. the record in force at year end. For example,
                    // records starting in March of one year and June of the next give the March
                    // record for the first year and the June record for the second.
                    var daty = dtPracovniPurovstvo.AsEnumerable().Where(aa => aa.Field<short>("CisloPom") == cislo_pom && aa.Field<DateTime>("PlatnostOd") <= year_ldt_konec_roku).OrderByDescending(aa => aa.Field<DateTime>("PlatnostOd")).FirstOrDefault();

                    decimal tarif = new decimal();
                    decimal os_hodn = new decimal();
                    decimal prem_cast = new decimal();

                    // A year with no record, and any DBNull value, contributes 0, so every list
                    // keeps exactly one entry per year.
                    if (daty != null)
                    {
                        if (daty["Tarif"] != DBNull.Value)
                        {
                            tarif = Convert.ToDecimal(daty["Tarif"]);
                        }

                        if (daty["OsHodn"] != DBNull.Value)
                        {
                            os_hodn = Convert.ToDecimal(daty["OsHodn"]);
                        }

                        if (daty["PremCast"] != DBNull.Value)
                        {
                            prem_cast = Convert.ToDecimal(daty["PremCast"]);
                        }


                    }



                    tarifs.Add(tarif);
                    os_hodns.Add(os_hodn);
                    prem_casts.Add(prem_cast);
                }


                // Years are sent as strings, and the same year list is repeated in each relation's
                // object.
                var years_string = years.Select(i => Convert.ToString(i)).ToList();

                var tuple = new { CisloPom = cislo_pom, Year = years_string, Tarifs = tarifs, OsHodns = os_hodns, PremCasts = prem_casts };
                returnData.Add(tuple);

            }



            string data = new JavaScriptSerializer().Serialize(returnData);

            var r = new CyviLor_Response();
            r.Data = data;
            r.StatusCode = "200";

            return new JavaScriptSerializer().Serialize(r);



        }


        /// <summary>
        /// Lists birthdays and work anniversaries of the people selected by the PodrizZam options
        /// that fall between today and 21 days ahead, both ends included. Each person can produce
        /// up to two rows, one per reason, and the result is a flat list.
        /// </summary>
        public string GetAnniversaryRequests(string token)
        {

            WCFLib.CyviLor.Token.TokenManager tm = new WCFLib.CyviLor.Token.TokenManager(token);

            string ver = tm.GetVerification();

            if (string.IsNullOrEmpty(ver))
            { return new TokenExpired().JSON(); }

            decimal? os_cislo = tm.GetOsCislo();

            DateTime from = DateTime.Now.Date;

            // The window end "to" is today plus 21 days; both checks below compare against today
            // and this date.
            DateTime to = from.AddDays(21);

            CyviLor_Parameters parameters = new CyviLor_Parameters();
            parameters.ItemGroup = "KmenoveUdaje";
            // Which people are returned is decided only by JsonOptions, carrying PodrizZam and the
            // owner's number; no search criteria are set.
            parameters.JsonOptions = "{ 'PodrizZam': 1, 'OsCislo': " + os_cislo + "}".Replace("'", "\"");
            parameters.Items = "OsCislo, Jmeno, Prijmeni, Titul, RodneCislo, DatumNastupu, Datum1Nast";

            DataTable dt_kmenove = null;

            try
            {
                dt_kmenove = this.GetDataRequest(parameters, ver);
            }
            catch (Exception ex)
            {


                var r1 = this._ProcessException(ex, ver);
                return new JavaScriptSerializer().Serialize(r1);

            }

            DataTable dt_return = new DataTable();
            dt_return.Columns.Add("OsCislo", typeof(decimal));
            dt_return.Columns.Add("jmeno", typeof(string));
            dt_return.Columns.Add("duvod", typeof(string));
            dt_return.Columns.Add("jubileum_popis", typeof(string));
            dt_return.Columns.Add("datum", typeof(DateTime));

            foreach (DataRow item in dt_kmenove.Rows)
            {
                decimal os_cislo_narozeni = Convert.ToDecimal(item["OsCislo"]);
                string jmeno = item["Jmeno"].ToString().Trim();
                string prijmeni = item["Prijmeni"].ToString().Trim();
                string titul = item["Titul"].SafeString();
                string rodne_cislo = item["RodneCislo"].SafeString().Trim();

                DateTime datum_narozeni = new DateTime();
                DateTime datum_narozeniak = new DateTime();
                DateTime datum_narozeninack = new DateTime();
                // Without a RodneCislo no birthday row is produced, but the work anniversary check
                // below still runs.
                if (string.IsNullOrEmpty(rodne_cislo) == false)
                {

                    datum_narozeni = AlriDor.Funkce.F_RodneCislo.DatumNarozeni(rodne_cislo);
                    // The birth date from F_RodneCislo.DatumNarozeni is moved into the current
                    // year, and a row is added only when that date lies within today..to.
                    DateTime loc_dt_akt_narozeniny = new DateTime(DateTime.Now.Date.Year, datum_narozeni.Month, datum_narozeni.Day);
                    datum_narozeniak = loc_dt_akt_narozeniny;
                    datum_narozeninack = loc_dt_akt_narozeniny;

                    if (!(loc_dt_akt_narozeniny < DateTime.Now.Date || loc_dt_akt_narozeniny > to))
                    {
                        // The age is computed at the window end (to) through F_RodneCislo.Vek, not
                        // at the birthday itself.
                        int vek = AlriDor.Funkce.F_RodneCislo.Vek(rodne_cislo, to);

                        var rowOfData = dt_return.NewRow();
                        rowOfData["OsCislo"] = os_cislo_narozeni;
                        rowOfData["jmeno"] = $"{titul} {prijmeni} {jmeno}";
                        rowOfData["duvod"] = "narozeniny";
                        rowOfData["jubileum_popis"] = string.Format("{0} let", vek);
                        rowOfData["datum"] = datum_narozeninack;
                        dt_return.Rows.Add(rowOfData);
                    }
                }



                // Datum1Nast takes precedence over DatumNastupu when present.
                DateTime datum_nastupu = Convert.ToDateTime(item["DatumNastupu"]);

                if (item["Datum1Nast"] != DBNull.Value)
                {
                    datum_nastupu = Convert.ToDateTime(item["Datum1Nast"]);
                }


                // The start date is moved into the current year and checked against the same
                // window as the birthday.
                DateTime akt_datum_zac = new DateTime(DateTime.Now.Date.Year, datum_nastupu.Month, datum_nastupu.Day);

                DateTime akt_datum_konec = akt_datum_zac;


                if (!(akt_datum_konec < DateTime.Now.Date || akt_datum_konec > to))
                {
                    // Years of service are counted up to the window end through
                    // F_DateTime.YearsAfter.
                    int leta = AlriDor.Funkce.F_DateTime.YearsAfter(datum_nastupu, to);

                    var rowOfData = dt_return.NewRow();
                    rowOfData["OsCislo"] = os_cislo_narozeni;
                    rowOfData["jmeno"] = $"{titul} {prijmeni} {jmeno}";
                    rowOfData["duvod"] = "pracovní výročí";
                    rowOfData["jubileum_popis"] = string.Format("{0} let", leta);
                    rowOfData["datum"] = akt_datum_zac;
                    dt_return.Rows.Add(rowOfData);
                }

            }

            // Rows are projected to anonymous objects so JavaScriptSerializer writes plain
            // properties. It writes datum in its own \/Date(...)\/ form.
            var rows = dt_return.AsEnumerable().Select(aa => new { OsCislo = aa.Field<decimal>("OsCislo"), jmeno = aa.Field<string>("jmeno"), duvod = aa.Field<string>("duvod"), jubileum_popis = aa.Field<string>("jubileum_popis"), datum = aa.Field<DateTime>("datum") });

            var data = new JavaScriptSerializer().Serialize(rows);

            var result = new CyviLor_Response();
            result.Data = data;
            result.StatusCode = "200";
            return new JavaScriptSerializer().Serialize(result);

        }

        /// <summary>
        /// Delegates to Pozadavky.GetMyPozadavky, passing the inherited GetDataRequest as a
        /// delegate so the helper issues its requests through this class. A null number from the
        /// token yields Data "[]" with status 200 rather than an error.
        /// </summary>
        public string GetMyPozadavkyRequests(string token, DateTime datumod, DateTime datumdo)
        {
            WCFLib.CyviLor.Token.TokenManager tm = new WCFLib.CyviLor.Token.TokenManager(token);

            string ver = tm.GetVerification();


            if(string.IsNullOrEmpty(ver))
            { return new TokenExpired().JSON(); }

            decimal? os_cislo = tm.GetOsCislo();


            CyviLor_Response result = new CyviLor_Response();
            result.StatusCode = "200";

            result.Data = "[]";


            if (os_cislo != null)
            {
                try
                {
                    // The helper returns ready JSON text, which is stored in Data unchanged.
                    string data = WCFLib.CyviLor.MobileApp.Pozadavky.GetMyPozadavky(os_cislo.Value, datumod, datumdo, ver, GetDataRequest);
                               
                    result.Data = data;
                    result.StatusCode = "200";
                }
                catch (Exception ex)
                {


                    var r1 = this._ProcessException(ex, ver);
                    return new JavaScriptSerializer().Serialize(r1);

                }
            }




            return new JavaScriptSerializer().Serialize(result);
        }

        /// <summary>
        /// Same shape as GetMyPozadavkyRequests, calling Pozadavky.GetPozadavkyKReseni. StatusCode
        /// is set only inside the success branch, while Data starts as "[]".
        /// </summary>
        public string GetPozadavkyKReseniRequests(string token, DateTime datumod, DateTime datumdo)
        {

            WCFLib.CyviLor.Token.TokenManager tm = new WCFLib.CyviLor.Token.TokenManager(token);

            string ver = tm.GetVerification();
            if (string.IsNullOrEmpty(ver))
            { return new TokenExpired().JSON(); }
            decimal? os_cislo = tm.GetOsCislo();


            string message = string.Empty;

            CyviLor_Response result = new CyviLor_Response();
            result.Data = "[]";

            if (os_cislo != null)
            {


                try
                {
                    // The date range and the verification string are passed through unchanged; the
                    // helper builds its own criteria.
                    string data = WCFLib.CyviLor.MobileApp.Pozadavky.GetPozadavkyKReseni(os_cislo.Value, datumod, datumdo, ver, GetDataRequest);


                    result.Data = data;
                    result.StatusCode = "200";
                }
                catch (Exception ex)
                {


                    var r1 = this._ProcessException(ex, ver);
                    return new JavaScriptSerializer().Serialize(r1);

                }
            }




            return new JavaScriptSerializer().Serialize(result);
        }
        /// <summary>
        /// Same shape as GetMyPozadavkyRequests, calling Pozadavky.GetPozadavkyOstatnich with the
        /// owner's number and the date range.
        /// </summary>
        public string GetPozadavkyOstatnichRequests(string token, DateTime datumod, DateTime datumdo)
        {
            WCFLib.CyviLor.Token.TokenManager tm = new WCFLib.CyviLor.Token.TokenManager(token);

            string ver = tm.GetVerification();

            if (string.IsNullOrEmpty(ver))
            { return new TokenExpired().JSON(); }
            decimal? os_cislo = tm.GetOsCislo();

            string message = string.Empty;

            CyviLor_Response result = new CyviLor_Response();

            result.Data = "[]";

            if (os_cislo != null)
            {
                try
                {
                    string data = WCFLib.CyviLor.MobileApp.Pozadavky.GetPozadavkyOstatnich(os_cislo.Value, datumod, datumdo, ver, GetDataRequest);
                    result.Data = data;
                    result.StatusCode = "200";
                }
                catch (Exception ex)
                {


                    var r1 = this._ProcessException(ex, ver);
                    return new JavaScriptSerializer().Serialize(r1);

                }


            }
            return new JavaScriptSerializer().Serialize(result);
        }

        /// <summary>
        /// Creates a leave request from a JSON body carrying the token fields plus start, end,
        /// pulDen and duvod. The token is loaded from the body dictionary and must pass Verify. A
        /// missing personal number, or no valid relation at the start date, throws an exception
        /// instead of returning JSON.
        /// </summary>
        public string InsertVacation()
        {
            string data = this.GetJSONdata();
            Dictionary<string, string> value = new JavaScriptSerializer().Deserialize<Dictionary<string, string>>(data);

            WCFLib.CyviLor.Token.TokenManager tokenManager = new WCFLib.CyviLor.Token.TokenManager();

            tokenManager.LoadToken(value);

            // Verify replaces the empty-verification test used by the read operations; a failed
            // check returns the TokenExpired JSON.
            if (tokenManager.Verify() == false) { return new TokenExpired().JSON(); }

            decimal? os_cislo = tokenManager.GetOsCislo();
            if(os_cislo == null) throw new Exception("Nepředáno os. číslo");

            string ver = tokenManager.GetVerification();

            WebOperationContext webCtx = WebOperationContext.Current;
            IncomingWebRequestContext req = webCtx.IncomingRequest;
            WebHeaderCollection header = req.Headers;

            // The dates and the boolean are parsed with Convert, which uses the server's current
            // culture.
            DateTime start_str = Convert.ToDateTime(value["start"]);
            DateTime end_str = Convert.ToDateTime(value["end"]);
            bool pulDen = Convert.ToBoolean(value["pulDen"]);
            string duvod = value["duvod"];




            CyviLor_Parameters parameters = new CyviLor_Parameters();
            parameters.ItemGroup = "PracovniPomery";
            parameters.Items = "CisloPom";
            parameters.JsonSearchCriteria = "[{ \"Item\": \"OsCislo\", \"Operator\": \"=\", \"Value\": " + os_cislo + " }]";
            // Here the options are a JSON array wrapping the object, with the relation date set to
            // the leave start.
            parameters.JsonOptions = "[{\"VychoziPlatnyPomerDatum\": \"" + start_str.ToString("yyyy-MM-dd 000000") + "\" }]";



            DataTable dt_personal_pomery = null;
            try
            {
                dt_personal_pomery = this.GetDataRequest(parameters, ver);
            }
            catch (Exception ex)
            {


                var r1 = this._ProcessException(ex, ver);
                return new JavaScriptSerializer().Serialize(r1);

            }



            // -1 is only a placeholder. The else branch throws, so no request is sent with it.
            short cislo_pom = -1;
            if (dt_personal_pomery.Rows.Count > 0)
            {
                cislo_pom = Convert.ToInt16(dt_personal_pomery.Rows[0]["CisloPom"]);
            }
            else { throw new Exception("Zaměstnanec nemá platný poměr"); }


            parameters = new CyviLor_Parameters();



            parameters.ItemGroup = "PozadavkyDovolena";
            var jsonCD = new Dictionary<string, string>();
            jsonCD.Add("OsCislo",os_cislo.ToString());
            jsonCD.Add("CisloPom", cislo_pom.ToString());
            // PulDen is "a" for a half day and null otherwise, which serializes as JSON null.
            jsonCD.Add("PulDen",  pulDen == true ? "a" : null);
            // DateTime.ToString() without a format uses the culture's general date and time
            // pattern, so the text the service receives depends on the server culture.
            jsonCD.Add("DatumOd",  start_str.ToString());
            jsonCD.Add("DatumDo",  end_str.ToString());
            jsonCD.Add("Duvod",  duvod);
            // VyriditDo is set to the leave start.
            jsonCD.Add("VyriditDo",  start_str.ToString());
            
            
            

            

            var jsonChangeData = new JavaScriptSerializer().Serialize(jsonCD);
            parameters.JsonChangeData = jsonChangeData;

            // _ProcessRequest with OperationType.Insert performs the write, and its result object
            // is serialized as is.
            var result = this._ProcessRequest(parameters, AlriDor.PriveNor.OperationType.Insert, ver);

            return new JavaScriptSerializer().Serialize(result);
        }

        /// <summary>
        /// Creates an absence request from a JSON body with kod, start, end, optional casOd, casDo
        /// and doba, and duvod. It follows the same token, relation and insert steps as
        /// InsertVacation, but sends PozadavkyNepritomnost.
        /// </summary>
        public string InsertNepritomnost()
        {
            string data = this.GetJSONdata();
            Dictionary<string, string> value = new JavaScriptSerializer().Deserialize<Dictionary<string, string>>(data);

            WCFLib.CyviLor.Token.TokenManager tokenManager = new WCFLib.CyviLor.Token.TokenManager();

            tokenManager.LoadToken(value);

            if (tokenManager.Verify() == false) { return new TokenExpired().JSON(); }

            decimal? os_cislo = tokenManager.GetOsCislo();
            if (os_cislo == null) throw new Exception("Nepředáno os. číslo");

            string ver = tokenManager.GetVerification();

            WebOperationContext webCtx = WebOperationContext.Current;
            IncomingWebRequestContext req = webCtx.IncomingRequest;
            WebHeaderCollection header = req.Headers;

            // kod is converted with Convert.ToInt32, so a body value that is not an integer throws
            // before any request.
            int kod = Convert.ToInt32(value["kod"]);
            DateTime start_str = Convert.ToDateTime(value["start"]);
            DateTime end_str = Convert.ToDateTime(value["end"]);



            DateTime? casOd = null;
            DateTime? casDo = null;
            DateTime? doba = null;

            int? MinOd = null;
            int? MinDo = null;
            int? Doba = null;


            // Times are stored as minutes since midnight, so a casOd of 08:30 gives 8 * 60 + 30 =
            // 510. A JSON null leaves the value unset, but a missing key makes the indexer throw.
            if (value["casOd"] != null)
            {
                casOd = Convert.ToDateTime(value["casOd"]);
                MinOd = casOd.Value.Minute + casOd.Value.Hour * 60;
            }
            if (value["casDo"] != null)
            {
                casDo = Convert.ToDateTime(value["casDo"]);
                MinDo = casDo.Value.Minute + casDo.Value.Hour * 60;
            }



            // doba is also parsed as a time of day and turned into minutes, so a duration of 1:15
            // becomes 75.
            if (value["doba"] != null)
            {
                doba = Convert.ToDateTime(value["doba"]);
                Doba = doba.Value.Minute + doba.Value.Hour * 60;
            }



            string duvod = value["duvod"];




            CyviLor_Parameters parameters = new CyviLor_Parameters();
            parameters.ItemGroup = "PracovniPomery";
            parameters.Items = "CisloPom";
            parameters.JsonSearchCriteria = "[{ \"Item\": \"OsCislo\", \"Operator\": \"=\", \"Value\": " + os_cislo + " }]";
            parameters.JsonOptions = "[{\"VychoziPlatnyPomerDatum\": \"" + start_str.ToString("yyyy-MM-dd 000000") + "\" }]";



            DataTable dt_personal_pomery = null;
            try
            {
                dt_personal_pomery = this.GetDataRequest(parameters, ver);
            }
            catch (Exception ex)
            {


                var r1 = this._ProcessException(ex, ver);
                return new JavaScriptSerializer().Serialize(r1);

            }

            short cislo_pom = -1;
            if (dt_personal_pomery.Rows.Count > 0)
            {
                cislo_pom = Convert.ToInt16(dt_personal_pomery.Rows[0]["CisloPom"]);
            }
            else { throw new Exception("Zaměstnanec nemá platný poměr"); }


            parameters = new CyviLor_Parameters();
            parameters.ItemGroup = "PozadavkyNepritomnost";


            var jsonCD = new Dictionary<string, string>();
            jsonCD.Add("Kod", kod.ToString());
            jsonCD.Add("OsCislo",os_cislo.ToString());
            jsonCD.Add("CisloPom", cislo_pom.ToString());
            jsonCD.Add("DatumOd",  start_str.ToString());
            jsonCD.Add("DatumDo",  end_str.ToString());
            jsonCD.Add("MinOd",  MinOd.SafeString());
            jsonCD.Add("MinDo", MinDo.SafeString());
            jsonCD.Add("Doba",  Doba.SafeString());
            // Datumy is always sent as an empty string.
            jsonCD.Add("Datumy", "");
            jsonCD.Add("Duvod",  duvod);
            jsonCD.Add("VyriditDo",  start_str.ToString());

            var jsonChangeData = new JavaScriptSerializer().Serialize(jsonCD);

            parameters.JsonChangeData = jsonChangeData;

            var result = this._ProcessRequest(parameters, AlriDor.PriveNor.OperationType.Insert, ver);

            return new JavaScriptSerializer().Serialize(result);
        }


        /// <summary>
        /// Builds a staff directory for the people selected by the PodrizZam options: master data
        /// with resolved texts, selected contacts, relations, language skills, education and notes.
        /// The directory is grouped by the first letter of the surname. Each fetch is wrapped so
        /// that a failure returns the serialized _ProcessException result.
        /// </summary>
        public string GetemployeesRequests(string token)
        {

            WCFLib.CyviLor.Token.TokenManager tm = new WCFLib.CyviLor.Token.TokenManager(token);

            string ver = tm.GetVerification();

            if (string.IsNullOrEmpty(ver))
            { return new TokenExpired().JSON(); }

            decimal os_cislo = (decimal)tm.GetOsCislo().SafeDecimal();

            CyviLor_Parameters parameters = new CyviLor_Parameters();


            DataTable dt_personal = null;
            try
            {
                // GetKmenoveUdaje is called with no personal number, so the options decide the set
                // of people. The same options go to GetPomery below, so both tables describe the
                // same people.
                dt_personal = this.GetKmenoveUdaje(ver, null, "{ 'PodrizZam': 1, 'OsCislo': " + os_cislo + "}".Replace("'", "\""));
            }
            catch (Exception ex)
            {


                var r1 = this._ProcessException(ex, ver);
                return new JavaScriptSerializer().Serialize(r1);

            }




            var sb = new StringBuilder();
            sb.Append("[");

            // index is an OR criteria over every selected person's OsCislo. It is reused for the
            // language, education and note requests and combined with the kind filter for
            // contacts.
            string index = WCFLib.CyviLor.JsonSearchCriteriaBuilder.Get(dt_personal.AsEnumerable().Select(row => row.Field<decimal>("OsCislo")).ToList(), "OsCislo", "=", "or");

            // Only these four contact kinds are requested, and the contact values are later
            // matched by exact Specifikace text.
            string filterType = WCFLib.CyviLor.JsonSearchCriteriaBuilder.Get(new List<string> { "Telefon do práce", "Mobil do práce", "E-mail výpl.lístek", "Naléhavý případ" }, "Specifikace", "=", "or");


            parameters = new CyviLor_Parameters();

            parameters.ItemGroup = "Kontakty";
            parameters.Items = "OsCislo, Hodnota, Specifikace";

            // The overload taking a list of criteria and a joiner combines the two with and, so a
            // contact must belong to a listed person and be one of the listed kinds.
            parameters.JsonSearchCriteria = WCFLib.CyviLor.JsonSearchCriteriaBuilder.Get(new List<string>() { index, filterType }, "and");


            DataTable dt_kontakty = null;
            try
            {
                dt_kontakty = this.GetDataRequest(parameters, ver);


            }
            catch (Exception ex)
            {


                var r1 = this._ProcessException(ex, ver);
                return new JavaScriptSerializer().Serialize(r1);

            }

            DataTable dt_pomery = null;
            try
            {
                dt_pomery = this.GetPomery(ver, null, "{ 'PodrizZam': 1, 'OsCislo': " + os_cislo + "}".Replace("'", "\""));


            }
            catch (Exception ex)
            {


                var r1 = this._ProcessException(ex, ver);
                return new JavaScriptSerializer().Serialize(r1);

            }


            // Relations without IdPracmist are skipped, and each position id is requested once.
            var cisPrac = dt_pomery.AsEnumerable().Where(aa => aa.Field<int?>("IdPracmist") != null).Select(aa => aa.Field<int>("IdPracmist")).Distinct().ToList();


            parameters = new CyviLor_Parameters();


            parameters.ItemGroup = "PracovniMista";
            parameters.Items = "IdPracmist,NazPracmist";

            parameters.JsonSearchCriteria = WCFLib.CyviLor.JsonSearchCriteriaBuilder.Get(cisPrac, "IdPracmist", "=", "or");

            try
            {
                DataTable dt_pracmist = this.GetDataRequest(parameters, ver);

            }
            catch (Exception ex)
            {


                var r1 = this._ProcessException(ex, ver);
                return new JavaScriptSerializer().Serialize(r1);

            }

            //---- jazyk
            parameters = new CyviLor_Parameters();


            parameters.ItemGroup = "JazykoveZnalosti";
            parameters.Items = "OsCislo,Jazyk,Stupen,DruhZkousky";

            parameters.JsonSearchCriteria = index;

            DataTable dt_jazyk = null;
            try
            {
                dt_jazyk = this.GetDataRequest(parameters, ver);


            }
            catch (Exception ex)
            {


                var r1 = this._ProcessException(ex, ver);
                return new JavaScriptSerializer().Serialize(r1);

            }

            parameters = new CyviLor_Parameters();


            // StupneJazZnalosti is fetched without criteria, so the whole lookup table comes back.
            parameters.ItemGroup = "StupneJazZnalosti";
            parameters.Items = "Cislo,Vyznam";

            DataTable dt_jazyk_stupen = null;
            try
            {
                dt_jazyk_stupen = this.GetDataRequest(parameters, ver);
            }
            catch (Exception ex)
            {


                var r1 = this._ProcessException(ex, ver);
                return new JavaScriptSerializer().Serialize(r1);

            }

            dt_jazyk.Columns.Add("stupen_text", typeof(string));
            dt_jazyk.Columns.Add("jazyk_text", typeof(string));

            parameters = new CyviLor_Parameters();


            // CiselnikJazyku is likewise fetched whole, without criteria.
            parameters.ItemGroup = "CiselnikJazyku";
            parameters.Items = "Jazyk,Nazev";

            DataTable dt_jazyk_nazev = null;
            try
            {
                dt_jazyk_nazev = this.GetDataRequest(parameters, ver);

            }
            catch (Exception ex)
            {


                var r1 = this._ProcessException(ex, ver);
                return new JavaScriptSerializer().Serialize(r1);
            }

            foreach (DataRow item in dt_jazyk.Rows)
            {
                if (item["Jazyk"] != DBNull.Value)
                {
                    string value = item["Jazyk"].ToString().Trim();

                    // DefaultIfEmpty("") gives an empty string when no name matches, so the text
                    // column never holds null for a non-null code.
                    item["jazyk_text"] = dt_jazyk_nazev.AsEnumerable().Where(aa => aa.Field<string>("Jazyk").Trim() == value).Select(aa => aa.Field<string>("Nazev")).DefaultIfEmpty("").FirstOrDefault().ToString();
                }


                if (item["Stupen"] != DBNull.Value)
                {
                    string value = item["Stupen"].ToString().Trim();

                    item["stupen_text"] = dt_jazyk_stupen.AsEnumerable().Where(aa => aa.Field<string>("Cislo").Trim() == value).Select(aa => aa.Field<string>("Vyznam")).DefaultIfEmpty("").FirstOrDefault().ToString();
                }
            }

            //---- vzdělani
            parameters = new CyviLor_Parameters();


            parameters.ItemGroup = "Vzdelani";
            parameters.Items = "OsCislo,Stupen,Obor,RokUkonc,DruhZkousky";

            parameters.JsonSearchCriteria = index;

            DataTable dt_vzdelani = null;
            try
            {
                dt_vzdelani = this.GetDataRequest(parameters, ver);


            }
            catch (Exception ex)
            {


                var r1 = this._ProcessException(ex, ver);
                return new JavaScriptSerializer().Serialize(r1);

            }

            dt_vzdelani.Columns.Add("OborNazev", typeof(string));
            dt_vzdelani.Columns.Add("StupenNazev", typeof(string));


            // Distinct codes keep the OR criteria short when several people share a field or
            // level.
            var obor = dt_vzdelani.AsEnumerable().Select(aa => aa.Field<string>("Obor")).Distinct().ToList();
            var stupen = dt_vzdelani.AsEnumerable().Select(aa => aa.Field<string>("Stupen")).Distinct().ToList();


            parameters = new CyviLor_Parameters();

            parameters.ItemGroup = "CiselnikOboruVzdelani";
            parameters.Items = "Obor,Vyznam";

            parameters.JsonSearchCriteria = WCFLib.CyviLor.JsonSearchCriteriaBuilder.Get(obor, "Obor", "=", "or");

            DataTable dt_obor = null;

            try
            {
                dt_obor = this.GetDataRequest(parameters, ver);

            }
            catch (Exception ex)
            {


                var r1 = this._ProcessException(ex, ver);
                return new JavaScriptSerializer().Serialize(r1);

            }

            parameters = new CyviLor_Parameters();


            parameters.ItemGroup = "CiselnikStupnuVzdelani";
            parameters.Items = "Stupen,Vyznam";

            parameters.JsonSearchCriteria = WCFLib.CyviLor.JsonSearchCriteriaBuilder.Get(stupen, "Stupen", "=", "or");

            DataTable dt_stupen_vzd = null;
            try
            {
                dt_stupen_vzd = this.GetDataRequest(parameters, ver);
            }
            catch (Exception ex)
            {


                var r1 = this._ProcessException(ex, ver);
                return new JavaScriptSerializer().Serialize(r1);

            }

            foreach (DataRow item in dt_vzdelani.Rows)
            {
                if (item["Obor"] != DBNull.Value)
                {
                    string value = item["Obor"].ToString().Trim();

                    item["OborNazev"] = dt_obor.AsEnumerable().Where(aa => aa.Field<string>("Obor").Trim() == value).Select(aa => aa.Field<string>("Vyznam")).DefaultIfEmpty("").FirstOrDefault().ToString().Trim();
                }


                if (item["Stupen"] != DBNull.Value)
                {
                    string value = item["Stupen"].ToString().Trim();

                    // Education texts are trimmed after lookup and fall back to an empty string,
                    // like the language texts.
                    item["StupenNazev"] = dt_stupen_vzd.AsEnumerable().Where(aa => aa.Field<string>("Stupen").Trim() == value).Select(aa => aa.Field<string>("Vyznam")).DefaultIfEmpty("").FirstOrDefault().ToString().Trim();
                }

            }
            //---- poznámky


            parameters = new CyviLor_Parameters();


            parameters.ItemGroup = "Poznamky";
            parameters.Items = "OsCislo,Hlavicka,Obsah";

            parameters.JsonSearchCriteria = index;

            DataTable dt_poznamky = null;
            try
            {
                dt_poznamky = this.GetDataRequest(parameters, ver);
            }
            catch (Exception ex)
            {


                var r1 = this._ProcessException(ex, ver);
                return new JavaScriptSerializer().Serialize(r1);

            }




            // Employees are grouped by the upper-cased first letter of Prijmeni. Each group is
            // sorted by surname and the groups are sorted by letter. An empty surname makes
            // Substring throw.
            var employees =
                    from p in dt_personal.AsEnumerable()
                    group
                    new
                    {
                        OsCislo = p.Field<decimal>("OsCislo"),
                        Jmeno = p.Field<string>("Jmeno"),
                        Prijmeni = p.Field<string>("Prijmeni"),
                        DatumNastupu = p.Field<DateTime>("DatumNastupu"),
                        TrvaleBydliste = p.Field<string>("TrvaleBydliste"),
                        PrechodneBydliste = p.Field<string>("PrechodneBydliste"),

                        RodinStav_text = p.Field<string>("RodinStav_text"),
                        KmenStr_text = p.Field<string>("KmenStr_text"),
                        ZP_text = p.Field<string>("ZP_text")
                    }
                    by p.Field<string>("Prijmeni").Substring(0, 1).ToUpper()
                    into letter
                    select new
                    {
                        letter = letter.Key,
                        zamci =

                                        (from data2 in letter
                                         orderby data2.Prijmeni
                                         select data2).ToList()

                    } into Employees
                    orderby Employees.letter
                    select Employees;
            // The anonymous groups are copied into the MobileApp Employees and Employee types,
            // which shape the JSON keys the client reads.
            List<WCFLib.CyviLor.MobileApp.Employees> returnValues = new List<WCFLib.CyviLor.MobileApp.Employees>();
            foreach (var employeeGroup in employees)
            {
                WCFLib.CyviLor.MobileApp.Employees obj = new WCFLib.CyviLor.MobileApp.Employees();

                obj.letter = employeeGroup.letter;
                obj.zamci = new List<WCFLib.CyviLor.MobileApp.Employee>();

                foreach (var zam in employeeGroup.zamci)
                {
                    WCFLib.CyviLor.MobileApp.Employee zamestnanec = new WCFLib.CyviLor.MobileApp.Employee();

                    zamestnanec.OsCislo = zam.OsCislo;
                    zamestnanec.Prijmeni = zam.Prijmeni;
                    zamestnanec.Jmeno = zam.Jmeno;
                    zamestnanec.DatumNastupu = zam.DatumNastupu;

                    zamestnanec.TrvaleBydliste = zam.TrvaleBydliste;
                    zamestnanec.PrechodneBydliste = zam.PrechodneBydliste;

                    zamestnanec.RodinStav_text = zam.RodinStav_text;
                    zamestnanec.KmenStr_text = zam.KmenStr_text;
                    zamestnanec.ZP_text = zam.ZP_text;


                    // Each contact kind is taken from the person's first matching row, or from an
                    // empty string when there is none.
                    zamestnanec.EmailVyplListek = dt_kontakty.AsEnumerable().Where(aa => aa.Field<decimal>("OsCislo") == zamestnanec.OsCislo && aa.Field<string>("Specifikace") == "E-mail výpl.lístek").Select(a => a.Field<string>("Hodnota")).DefaultIfEmpty("").FirstOrDefault().ToString();

                    zamestnanec.EmailDoPrace = dt_kontakty.AsEnumerable().Where(aa => aa.Field<decimal>("OsCislo") == zamestnanec.OsCislo && aa.Field<string>("Specifikace") == "E-mail do práce").Select(a => a.Field<string>("Hodnota")).DefaultIfEmpty("").FirstOrDefault().ToString();

                    zamestnanec.MobilDoPrace = dt_kontakty.AsEnumerable().Where(aa => aa.Field<decimal>("OsCislo") == zamestnanec.OsCislo && aa.Field<string>("Specifikace") == "Mobil do práce").Select(a => a.Field<string>("Hodnota")).DefaultIfEmpty("").FirstOrDefault().ToString();
                    zamestnanec.NalehavyPripad = dt_kontakty.AsEnumerable().Where(aa => aa.Field<decimal>("OsCislo") == zamestnanec.OsCislo && aa.Field<string>("Specifikace") == "Naléhavý případ").Select(a => a.Field<string>("Hodnota")).DefaultIfEmpty("").FirstOrDefault().ToString();
                    zamestnanec.TelefonDoPrace = dt_kontakty.AsEnumerable().Where(aa => aa.Field<decimal>("OsCislo") == zamestnanec.OsCislo && aa.Field<string>("Specifikace") == "Telefon do práce").Select(a => a.Field<string>("Hodnota")).DefaultIfEmpty("").FirstOrDefault().ToString();


                    // Relations are matched by OsCislo. DatumNastupu and IdPracmist are read as
                    // non-nullable, Smena and ZkDoba as nullable.
                    var poms = dt_pomery.AsEnumerable().Where(aa => aa.Field<decimal>("OsCislo") == zamestnanec.OsCislo).Select(aa => new WCFLib.CyviLor.MobileApp.PracPom()
                    {
                        CisloPom = aa.Field<short>("CisloPom"),
                        DruhPom_text = aa.Field<string>("DruhPom_text"),
                        PovFunkce_text = aa.Field<string>("PovFunkce_text"),
                        PracStr_text = aa.Field<string>("PracStr_text"),
                        TypKal_text = aa.Field<string>("TypKal_text"),
                        Smena = aa.Field<short?>("Smena"),
                        DatumNastupu = aa.Field<DateTime>("DatumNastupu"),
                        ZkDoba = aa.Field<DateTime?>("ZkDoba"),
                        DobaUvazku_text = aa.Field<string>("DobaUvazku_text"),
                        IdPracmist = aa.Field<int>("IdPracmist")
                    });

                    if (poms != null) { zamestnanec.Pomery = new List<WCFLib.CyviLor.MobileApp.PracPom>(); zamestnanec.Pomery.AddRange(poms); }

                    // Language, education and note rows are matched to the person by OsCislo in
                    // the same way and copied into lists.
                    var jazyky = dt_jazyk.AsEnumerable().Where(aa => aa.Field<decimal>("OsCislo") == zamestnanec.OsCislo).Select(aa => new WCFLib.CyviLor.MobileApp.Jazyky()
                    {
                        Jazyk = aa.Field<string>("jazyk_text").SafeTrim(),
                        Stupen = aa.Field<string>("stupen_text").SafeTrim(),
                        DruhZkousky = aa.Field<string>("DruhZkousky").SafeTrim()
                    });

                    if (jazyky != null) { zamestnanec.Jazyky = jazyky.ToList<WCFLib.CyviLor.MobileApp.Jazyky>(); }

                    var vzdelani = dt_vzdelani.AsEnumerable().Where(aa => aa.Field<decimal>("OsCislo") == zamestnanec.OsCislo).Select(aa => new WCFLib.CyviLor.MobileApp.Vzdelani()
                    {
                        OborNazev = aa.Field<string>("OborNazev").SafeTrim(),
                        Obor = aa.Field<string>("Obor").SafeTrim(),
                        RokUkonc = aa.Field<short?>("RokUkonc"),
                        Stupen = aa.Field<string>("Stupen"),
                        StupenNazev = aa.Field<string>("StupenNazev")
                    });

                    if (vzdelani != null) { zamestnanec.Vzdelani = vzdelani.ToList<WCFLib.CyviLor.MobileApp.Vzdelani>(); }

                    var poznamky = dt_poznamky.AsEnumerable().Where(aa => aa.Field<decimal>("OsCislo") == zamestnanec.OsCislo).Select(aa => new WCFLib.CyviLor.MobileApp.Poznamky()
                    {
                        Hlavicka = aa.Field<string>("Hlavicka"),
                        Obsah = aa.Field<string>("Obsah")
                    });

                    if (poznamky != null) { zamestnanec.Poznamky = poznamky.ToList<WCFLib.CyviLor.MobileApp.Poznamky>(); }

                    obj.zamci.Add(zamestnanec);






                }

                returnValues.Add(obj);
            }





            var response = new CyviLor_Response();
            // The directory list is serialized into Data, and the response is serialized again
            // around it.
            response.Data = new JavaScriptSerializer().Serialize(returnValues);
            response.StatusCode = "200";

            return new JavaScriptSerializer().Serialize(response);
        }

        /// <summary>
        /// Lists the token owner's payslip periods of the last 24 months, grouped by year. Each
        /// period carries the gross and net amounts from the accumulation data.
        /// </summary>
        public string GetPayrollRequests(string token)
        {
            WCFLib.CyviLor.Token.TokenManager tm = new WCFLib.CyviLor.Token.TokenManager(token);

            string ver = tm.GetVerification();

            if (string.IsNullOrEmpty(ver))
            { return new TokenExpired().JSON(); }

            decimal ldc_os_cislo = (decimal)tm.GetOsCislo().SafeDecimal();

            CyviLor_Parameters parameters = new CyviLor_Parameters();
            parameters.ItemGroup = "VyplListky";
            parameters.Items = "OsCislo,Obdobi";

            DateTime ldt_do = DateTime.Now.Date;
            // ldt_od is 24 months before today, and both queries use it as the lower bound for
            // Obdobi and Datum.
            DateTime ldt_od = ldt_do.AddMonths(-24);

            parameters.JsonSearchCriteria = "[{ \"Item\": \"OsCislo\", \"Operator\": \"=\", \"Value\": " + ldc_os_cislo + " }," +
                                                    "\"and\", " +
                                                            "{\"Item\":\"Obdobi\", \"Operator\": \">=\", \"Value\": \"" + ldt_od.ToString("yyyy-MM-dd") + "\"} " +
                                            "]";

            DataTable dt_payroll = null;

            try
            {
                dt_payroll = this.GetDataRequest(parameters, ver);
            }
            catch (Exception ex)
            {


                var r1 = this._ProcessException(ex, ver);
                return new JavaScriptSerializer().Serialize(r1);

            }

            parameters = new CyviLor_Parameters();
            parameters.ItemGroup = "KumulacePoVyuctovani";
            parameters.Items = "OsCislo,Datum,Hruba,Cista";

            parameters.JsonSearchCriteria = "[{ \"Item\": \"OsCislo\", \"Operator\": \"=\", \"Value\": " + ldc_os_cislo + " }," +
                                                    "\"and\", " +
                                                            "{\"Item\":\"Datum\", \"Operator\": \">=\", \"Value\": \"" + ldt_od.ToString("yyyy-MM-dd") + "\"} " +
                                                    "]";

            DataTable dt_kumulace_po_vyuctovani = null;
            try
            {
                dt_kumulace_po_vyuctovani = this.GetDataRequest(parameters, ver);
            }
            catch (Exception ex)
            {


                var r1 = this._ProcessException(ex, ver);
                return new JavaScriptSerializer().Serialize(r1);

            }

            // Clone copies only the schema, so the Hruba and Cista column types can still be
            // changed to decimal before any row exists. ImportRow then converts each value to the
            // new type, which lets Field<decimal> read them below.
            DataTable dt_kumulace_po_vyuctovani_konverze = dt_kumulace_po_vyuctovani.Clone();
            dt_kumulace_po_vyuctovani_konverze.Columns["Hruba"].DataType = typeof(decimal);
            dt_kumulace_po_vyuctovani_konverze.Columns["Cista"].DataType = typeof(decimal);

            for (int i = 0; i < dt_kumulace_po_vyuctovani.Rows.Count; i++)
            {
                dt_kumulace_po_vyuctovani_konverze.ImportRow(dt_kumulace_po_vyuctovani.Rows[i]);
            }


            var pom =
                   from p in dt_payroll.AsEnumerable()
                   group
                       new {
                           // For each period, gross and net come from the accumulation row with
                           // the same OsCislo and a Datum equal to Obdobi, or are 0 when there is
                           // none. Mesic is the month name in the server culture.
                           Obdobi = p.Field<DateTime>("Obdobi"),
                           Rok = p.Field<DateTime>("Obdobi").Year,
                           Mesic = p.Field<DateTime>("Obdobi").ToString("MMMM"),
                           Hruba = dt_kumulace_po_vyuctovani_konverze.AsEnumerable().Where(aa => aa.Field<decimal>("OsCislo") == ldc_os_cislo && aa.Field<DateTime>("Datum") == p.Field<DateTime>("Obdobi")).Select(aa => aa.Field<decimal>("Hruba")).DefaultIfEmpty(0).FirstOrDefault(),
                           Cista = dt_kumulace_po_vyuctovani_konverze.AsEnumerable().Where(aa => aa.Field<decimal>("OsCislo") == ldc_os_cislo && aa.Field<DateTime>("Datum") == p.Field<DateTime>("Obdobi")).Select(aa => aa.Field<decimal>("Cista")).DefaultIfEmpty(0).FirstOrDefault()
                       }
                       by p.Field<DateTime>("Obdobi").Year into listky
                       select new
                       {
                           // Years are sorted newest first, and periods within a year newest
                           // first.
                           Rok = listky.Key,
                           Listky =
                            (from listky2 in listky
                             orderby listky2.Obdobi descending
                             select listky2).ToList()

                       } into returnData
                       orderby returnData.Rok descending
                       select returnData;

            var response = new CyviLor_Response();
            response.Data = new JavaScriptSerializer().Serialize(pom);
            response.StatusCode = "200";


            return new JavaScriptSerializer().Serialize(response);
        }

        /// <summary>
        /// Returns the shift schedule of one employment relation as calendar events for the given
        /// date range. Unlike the other reads, an expired token yields an empty string instead of
        /// the TokenExpired JSON.
        /// </summary>
        public string GetRozvrhySmenRequests(string token, decimal oscislo, short cislopom, DateTime datumod, DateTime datumdo)
        {
            WCFLib.CyviLor.Token.TokenManager tm = new WCFLib.CyviLor.Token.TokenManager(token);

            string ver = tm.GetVerification();

            if (string.IsNullOrEmpty(ver))
            { return ""; }

            CyviLor_Parameters parameters = new CyviLor_Parameters();
            parameters.ItemGroup = "RozvrhySmen";
            parameters.Items = "OsCislo,CisloPom, Datum, Delka, Svatek, Zacatek";
            // CisloPom is quoted here as a JSON string, while OsCislo is a bare number.
            parameters.JsonSearchCriteria = "[{ \"Item\": \"OsCislo\", \"Operator\": \"=\", \"Value\": " + oscislo + " }," +
                                                    "\"and\", " +
                                                            "{\"Item\":\"CisloPom\", \"Operator\": \"=\", \"Value\": \"" + cislopom + "\"} " +
                                            "]";
            // The date range travels in JsonOptions as DatumOd and DatumDo, each date followed by
            // a literal 000000.
            parameters.JsonOptions = "{ \"DatumOd\": \"" + datumod.ToString("yyyy-MM-dd 000000") + "\" ,\"DatumDo\": \"" + datumdo.ToString("yyyy-MM-dd 000000") + "\"} ";
            DataTable dt_sch = null;

            try
            {
                dt_sch = this.GetDataRequest(parameters, ver);
            }
            catch (Exception ex)
            {


                var r1 = this._ProcessException(ex, ver);
                return new JavaScriptSerializer().Serialize(r1);

            }

            StringBuilder sbfields = new StringBuilder();
            StringBuilder sb = new StringBuilder();

            for (int i = 0; i < dt_sch.Rows.Count; i++)
            {
                DataRow row = dt_sch.Rows[i];

                DateTime datum = Convert.ToDateTime(row["Datum"]);
                decimal delka = (decimal)row["Delka"].SafeDecimal();
                // isAllDay is always true and is written as the string "true", not as a JSON
                // boolean.
                bool isAllDay = true;

                sbfields = new StringBuilder();
                // Start and end are the same timestamp. The format uses hh, the 12-hour hour
                // field.
                string start = datum.ToString("yyyy-MM-ddThh:mm:ss");
                string end = datum.ToString("yyyy-MM-ddThh:mm:ss");
                // The id is the date in the culture's short date pattern, and the title is Delka
                // with two decimals, so 7.5 becomes "7.50" under a culture that uses a dot.
                sbfields.Append("\"id\":\"" + datum.ToString("d") + "\"");
                sbfields.Append(",\"title\":\"" + delka.ToString("N2") + "\"");
                sbfields.Append(",\"isAllDay\":\"" + isAllDay.ToString().ToLower() + "\"");
                sbfields.Append(",\"start\":\"" + start + "\"");
                sbfields.Append(",\"end\":\"" + end + "\"");
                sb.Append("{" + sbfields.ToString() + "}");

                // A comma goes between objects but not after the last one, so the text forms an
                // array; with no rows it is [].
                if (i + 1 < dt_sch.Rows.Count)
                {
                    sb.Append(",");
                }
            }

            string values = "[" + sb.ToString() + "]";

            var response = new CyviLor_Response();
            response.Data = values;
            response.StatusCode = "200";

            return new JavaScriptSerializer().Serialize(response);
        }

        /// <summary>
        /// True when the token yields a non-empty verification string, the same test the read
        /// operations use before running.
        /// </summary>
        public bool _isTokenVerified(string token)
        {

            WCFLib.CyviLor.Token.TokenManager tm = new WCFLib.CyviLor.Token.TokenManager(token);


            string ver = tm.GetVerification();


            return string.IsNullOrEmpty(ver) == false;

        }

        /// <summary>
        /// Returns the attendance codes offered for absence requests, selected by the
        /// KodyProPozadavekNepritomnost option set to "a".
        /// </summary>
        public string GetKodyAbsRequests(string token)
        {

            WCFLib.CyviLor.Token.TokenManager tm = new WCFLib.CyviLor.Token.TokenManager(token);

            string ver = tm.GetVerification();

            if (string.IsNullOrEmpty(ver))
            { return new TokenExpired().JSON(); }

            CyviLor_Parameters parameters = new CyviLor_Parameters();

            parameters.ItemGroup = "DochazkoveKody";
            parameters.Items = "VyrKod,Nazev,Zpusob";
            parameters.JsonOptions = "{ \"KodyProPozadavekNepritomnost\": \"a\"} ";

            DataTable dt_alcode = null;
            try
            {
                dt_alcode = this.GetDataRequest(parameters, ver);

            }
            catch (Exception ex)
            {


                var r1 = this._ProcessException(ex, ver);
                return new JavaScriptSerializer().Serialize(r1);

            }

            AlriDor.PriveNor.BelvaRia _belvaRia = new AlriDor.PriveNor.BelvaRia(AlriDor.PriveNor.APIType.CyviLor, "");

            var result = new CyviLor_Response();
            result.Data = _belvaRia.GetJson(dt_alcode);
            result.StatusCode = "200";

            return new JavaScriptSerializer().Serialize(result);
        }

        /// <summary>
        /// Returns the payslip row of one period for the token owner, with the whole table,
        /// including Listek, converted to JSON in Data.
        /// </summary>
        public string GetVyplListekRequests(string token, string obdobi)
        {
            WCFLib.CyviLor.Token.TokenManager tm = new WCFLib.CyviLor.Token.TokenManager(token);

            string ver = tm.GetVerification();

            if (string.IsNullOrEmpty(ver))
            { return new TokenExpired().JSON(); }




            AlriDor.PriveNor.BelvaRia _belvaRia = new AlriDor.PriveNor.BelvaRia(AlriDor.PriveNor.APIType.CyviLor, "");
            decimal os_cislo = (decimal)tm.GetOsCislo().SafeDecimal();

            // obdobi is split on '-'. The first part is taken as the month and the second as the
            // year, and the period is the first day of that month. Text without a '-' throws
            // IndexOutOfRangeException before any try.
            DateTime cas = new DateTime(Convert.ToInt32(obdobi.Split('-')[1]), Convert.ToInt32(obdobi.Split('-')[0]), 1);


            CyviLor_Parameters parameters = new CyviLor_Parameters();




            parameters = new CyviLor_Parameters();
            parameters.ItemGroup = "VyplListky";
            parameters.Items = "OsCislo,Obdobi,Listek";
            parameters.JsonSearchCriteria = "[{ \"Item\": \"OsCislo\", \"Operator\": \"=\", \"Value\": " + os_cislo + " }, \"and\", { \"Item\": \"Obdobi\", \"Operator\": \"=\", \"Value\": \"" + cas.ToString("yyyy-MM-dd") + "\" }]";



            DataTable dt_vyplatni = null;

            try
            {
                dt_vyplatni = this.GetDataRequest(parameters, ver);

            }
            catch (Exception ex)
            {


                var r1 = this._ProcessException(ex, ver);
                return new JavaScriptSerializer().Serialize(r1);

            }


            string listek = string.Empty;
            if (dt_vyplatni.Rows.Count > 0)
            {
                listek = dt_vyplatni.Rows[0]["Listek"].SafeString();
            }

            var result = new CyviLor_Response();
            result.Data = _belvaRia.GetJson(dt_vyplatni);
            result.StatusCode = "200";

            return new JavaScriptSerializer().Serialize(result);
        }

        /// <summary>
        /// Searches people by name through JsonOptions: HledaniJmenoPrijmeni carries the pattern
        /// (null becomes an empty string) and EvidStavZam is "1".
        /// </summary>
        public string ZamPodleVzoruRequests(string token, string pattern)
        {

            WCFLib.CyviLor.Token.TokenManager tm = new WCFLib.CyviLor.Token.TokenManager(token);

            string ver = tm.GetVerification();

            if (string.IsNullOrEmpty(ver))
            { return new TokenExpired().JSON(); }

            decimal os_cislo = (decimal)tm.GetOsCislo().SafeDecimal();

            CyviLor_Parameters parameters = new CyviLor_Parameters();
            parameters.ItemGroup = "KmenoveUdaje";
            // Building the options with JavaScriptSerializer escapes quotes and backslashes in the
            // pattern.
            parameters.JsonOptions = new JavaScriptSerializer().Serialize(new Dictionary<string, string>
            {
                { "HledaniJmenoPrijmeni", pattern ?? "" },
                { "EvidStavZam", "1" }
            });
            parameters.Items = "OsCislo, Jmeno, Prijmeni";

            DataTable dt_personal = null;
            try
            {
                dt_personal = this.GetDataRequest(parameters, ver);
            }
            catch (Exception ex)
            {


                var r1 = this._ProcessException(ex, ver);
                return new JavaScriptSerializer().Serialize(r1);

            }


            // CeleJmeno is an expression column that DataTable computes per row as Prijmeni, a
            // space, then Jmeno, so it is included when the table is converted.
            dt_personal.Columns.Add(new DataColumn("CeleJmeno", typeof(string), "Prijmeni + ' ' + Jmeno"));
            parameters.JsonSearchCriteria = "";

            AlriDor.PriveNor.BelvaRia _belvaRia = new AlriDor.PriveNor.BelvaRia(AlriDor.PriveNor.APIType.CyviLor, "");

            var result = new CyviLor_Response();
            result.Data = _belvaRia.GetJson(dt_personal);
            result.StatusCode = "200";

            return new JavaScriptSerializer().Serialize(result);
        }

        /// <summary>
        /// Returns the country lookup used for business trips. No criteria are set, so the whole
        /// list comes back.
        /// </summary>
        public string SlcCisZemiStravZahrRequests(string token)
        {
            WCFLib.CyviLor.Token.TokenManager tm = new WCFLib.CyviLor.Token.TokenManager(token);

            string ver = tm.GetVerification();

            if (string.IsNullOrEmpty(ver))
            { return new TokenExpired().JSON(); }
           
            decimal os_cislo = (decimal)tm.GetOsCislo().SafeDecimal();

            CyviLor_Parameters parameters = new CyviLor_Parameters();


            parameters.ItemGroup = "SluzCestyCiselnikStravovaniZahranicni";
            parameters.Items = "Zeme,ZemeDisplay";
          


            DataTable dt_country = null;

            try
            {
                dt_country = this.GetDataRequest(parameters, ver);
            }
            catch (Exception ex)
            {


                var r1 = this._ProcessException(ex, ver);
                return new JavaScriptSerializer().Serialize(r1);

            }

            var result = new CyviLor_Response();

            AlriDor.PriveNor.BelvaRia _belvaRia = new AlriDor.PriveNor.BelvaRia(AlriDor.PriveNor.APIType.CyviLor, "");
            result.Data = _belvaRia.GetJson(dt_country);
            result.StatusCode = "200";

            return new JavaScriptSerializer().Serialize(result);
        }

        /// <summary>
        /// Creates a business trip request from a JSON body deserialized into SluzCestaModel, whose
        /// Token member carries the token. Companions are written both as numbered SpoluN entries
        /// and as one summary string.
        /// </summary>
        public string InsertSluzebku()
        {
            string data = this.GetJSONdata();

            WCFLib.models.SluzCestaModel value = new JavaScriptSerializer().Deserialize<WCFLib.models.SluzCestaModel>(data);

            
            WCFLib.CyviLor.Token.TokenManager tokenManager = new WCFLib.CyviLor.Token.TokenManager();

            tokenManager.LoadToken( value.Token);

            if (tokenManager.Verify() == false) { return new TokenExpired().JSON(); }

            decimal? os_cislo = tokenManager.GetOsCislo();
            if (os_cislo == null) throw new Exception("Nepředáno os. číslo");

            string ver = tokenManager.GetVerification();

            WebOperationContext webCtx = WebOperationContext.Current;
            IncomingWebRequestContext req = webCtx.IncomingRequest;
            WebHeaderCollection header = req.Headers;

            CyviLor_Parameters parameters = new CyviLor_Parameters();

            parameters = new CyviLor_Parameters();
            parameters.ItemGroup = "SluzebniCestyNepovolene";

            Dictionary<string, string> jsonCD = new Dictionary<string, string>();
            jsonCD.Add("OsCislo", os_cislo.ToString());
            jsonCD.Add("Zdroj", value.Zdroj);
            jsonCD.Add("Typ", value.Typ);
            jsonCD.Add("DatOd", value.DatOd.ToString());
            jsonCD.Add("DatDo", value.DatDo.ToString());
            jsonCD.Add("PocMisto",  value.PocMisto.ToString());
            jsonCD.Add("KonMisto",  value.KonMisto.ToString());
            jsonCD.Add("Cil",  value.Cil);

            // CilZeme is added only when the model carries a country object; otherwise the key is
            // absent from the change data.
            if (value.CilZeme != null)
            {
                jsonCD.Add("CilZeme",  value.CilZeme.Zeme);
            }

            jsonCD.Add("Ucel",  value.Ucel);
            jsonCD.Add("DruhDopr",  value.DruhDopr);

            // Companions with Prijmeni Aaa, Jmeno Bbb and Prijmeni Ccc, Jmeno Ddd give the summary
            // "Aaa B.,Ccc D.", with Spolu1 and Spolu2 holding their numbers. With no list, the
            // summary is an empty string.
            int x_num = 0;
            var x_tag = string.Empty;
            if (value.Spolucestujici!= null)
            {
                foreach (var zams in value.Spolucestujici)
                {
                    x_num++;
                    x_tag += zams.Prijmeni + ' ' + zams.Jmeno.FirstCharToUpper().Substring(0, 1) + ".";
                    if (x_num < value.Spolucestujici.Count) x_tag += ",";
                    jsonCD.Add(string.Format("Spolu{0}", x_num), zams.OsCislo.ToString());
                }
            }
            jsonCD.Add("Spolucestujici", x_tag);
            // EvCislo is always sent as "0".
            jsonCD.Add("EvCislo", "0");

            

            var jsonChangeData = new JavaScriptSerializer().Serialize(jsonCD);
            parameters.JsonChangeData = jsonChangeData;

            var result = this._ProcessRequest(parameters, AlriDor.PriveNor.OperationType.Insert, ver);

            return new JavaScriptSerializer().Serialize(result);
        }

        /// <summary>
        /// Loads one leave request by IdPoz. JsonOptions repeats the id and adds the token owner's
        /// number as PozadavkyOsCisloZpr.
        /// </summary>
        public string GetPozadavekDovolenaDetailRequests(string token, int id_poz)
        {
            WCFLib.CyviLor.Token.TokenManager tm = new WCFLib.CyviLor.Token.TokenManager(token);

            string ver = tm.GetVerification();

            if (string.IsNullOrEmpty(ver))
            { return new TokenExpired().JSON(); }
            decimal os_cislo = (decimal)tm.GetOsCislo().SafeDecimal();

            CyviLor_Parameters parameters = new CyviLor_Parameters();

            parameters.ItemGroup = "PozadavkyDovolena";
            parameters.Items = "IdPoz, DatumOd, DatumDo, PulDen, Duvod, OsCislo, Prijmeni, Jmeno, Stav";

            parameters.JsonSearchCriteria = "[{ \"Item\": \"IdPoz\", \"Operator\": \"=\", \"Value\": " + id_poz + " }]";
            // Single quotes are swapped for double quotes after the whole text is built, so the
            // options become valid JSON.
            parameters.JsonOptions = ("{ 'IdPozadavku':'" + id_poz + "','PozadavkyOsCisloZpr':'" + os_cislo + "'}").Replace("'", "\"");
            AlriDor.PriveNor.BelvaRia _belvaRia = new AlriDor.PriveNor.BelvaRia(AlriDor.PriveNor.APIType.CyviLor, "");
            var result = new CyviLor_Response();

            DataTable dt = null;

            try
            {
                dt = this.GetDataRequest(parameters, ver);

            }
            catch (Exception ex)
            {


                var r1 = this._ProcessException(ex, ver);
                return new JavaScriptSerializer().Serialize(r1);

            }

            result.Data = _belvaRia.GetJson(dt);
            result.StatusCode = "200";

            return new JavaScriptSerializer().Serialize(result);
        }


        /// <summary>
        /// Loads one absence request and adds readable fields: the code's Nazev and Zpusob from
        /// DochazkoveKody, and the minute values converted to TimeSpan columns.
        /// </summary>
        public string GetPozadavekAbsenceDetailRequests(string token, int id_poz)
        {

            WCFLib.CyviLor.Token.TokenManager tm = new WCFLib.CyviLor.Token.TokenManager(token);

            string ver = tm.GetVerification();

            if (string.IsNullOrEmpty(ver))
            { return new TokenExpired().JSON(); }
            decimal os_cislo = (decimal)tm.GetOsCislo().SafeDecimal();

            CyviLor_Parameters parameters = new CyviLor_Parameters();
            parameters.ItemGroup = "PozadavkyNepritomnost";
            parameters.Items = "IdPoz, DatumOd, DatumDo,Kod, MinOd, MinDo, Doba, Duvod, OsCislo, Prijmeni, Jmeno, Stav";

            parameters.JsonSearchCriteria = "[{ \"Item\": \"IdPoz\", \"Operator\": \"=\", \"Value\": " + id_poz + " }]";
            parameters.JsonOptions = ("{ 'IdPozadavku':'" + id_poz + "','PozadavkyOsCisloZpr':'" + os_cislo + "'}").Replace("'", "\"");
            AlriDor.PriveNor.BelvaRia _belvaRia = new AlriDor.PriveNor.BelvaRia(AlriDor.PriveNor.APIType.CyviLor, "");
            var result = new CyviLor_Response();

            DataTable dt = null;
            try
            {
                dt = this.GetDataRequest(parameters, ver);

            }
            catch (Exception ex)
            {


                var r1 = this._ProcessException(ex, ver);
                return new JavaScriptSerializer().Serialize(r1);

            }

            // The five columns are added before the row check, so they exist in the output even
            // when no request is found.
            dt.Columns.Add(new DataColumn("KodText", typeof(string)));
            dt.Columns.Add(new DataColumn("KodZpusob", typeof(string)));
            dt.Columns.Add(new DataColumn("CasOd", typeof(TimeSpan)));
            dt.Columns.Add(new DataColumn("CasDo", typeof(TimeSpan)));
            dt.Columns.Add(new DataColumn("CasDoba", typeof(TimeSpan)));

            if (dt.Rows.Count > 0)
            {
                int kod = Convert.ToInt32(dt.Rows[0]["Kod"]);


                parameters = new CyviLor_Parameters();
                parameters.ItemGroup = "DochazkoveKody";
                parameters.Items = "Nazev,Zpusob";
                // The code lookup uses the same KodyProPozadavekNepritomnost option as
                // GetKodyAbsRequests, so only codes offered for absence requests are resolved.
                parameters.JsonSearchCriteria = "[{ \"Item\": \"VyrKod\", \"Operator\": \"=\", \"Value\": " + kod + " }]";
                parameters.JsonOptions = "{ \"KodyProPozadavekNepritomnost\": \"a\"} ";


                DataTable dt_kody = null;
                try
                {
                    dt_kody = this.GetDataRequest(parameters, ver);
                }
                catch (Exception ex)
                {


                    var r1 = this._ProcessException(ex, ver);
                    return new JavaScriptSerializer().Serialize(r1);

                }


                if (dt_kody.Rows.Count > 0)
                {
                    dt.Rows[0]["KodText"] = dt_kody.Rows[0]["Nazev"].SafeString();
                    dt.Rows[0]["KodZpusob"] = dt_kody.Rows[0]["Zpusob"].SafeString();
                }





                int? MinOd = null;
                int? MinDo = null;
                int? Doba = null;

                if (dt.Rows[0]["MinOd"] != DBNull.Value)
                {
                    MinOd = Convert.ToInt32(dt.Rows[0]["MinOd"]);
                    // Minutes become a TimeSpan, so 510 gives 08:30:00; null minutes leave the
                    // column DBNull.
                    dt.Rows[0]["CasOd"] = TimeSpan.FromMinutes(MinOd.Value);
                }

                if (dt.Rows[0]["MinDo"] != DBNull.Value)
                {
                    MinDo = Convert.ToInt32(dt.Rows[0]["MinDo"]);
                    dt.Rows[0]["CasDo"] = TimeSpan.FromMinutes(MinDo.Value);
                }


                if (dt.Rows[0]["Doba"] != DBNull.Value)
                {
                    Doba = Convert.ToInt32(dt.Rows[0]["Doba"]);
                    dt.Rows[0]["CasDoba"] = TimeSpan.FromMinutes(Doba.Value);
                }

            }

            result.Data = _belvaRia.GetJson(dt);
            result.StatusCode = "200";

            return new JavaScriptSerializer().Serialize(result);
        }

        /// <summary>
        /// Uses the RequestData helper. VerifyAndGetOsCislo returns a non-empty message when the
        /// token cannot be used, and that message is returned as the answer; otherwise Process runs
        /// the query built from the properties set below.
        /// </summary>
        public string GetPozadavekSluzcDetailRequests(string token, int id_poz)
        {
            decimal? os_cislo;
            WCFLib.CyviLor.MobileApp.RequestData result = new WCFLib.CyviLor.MobileApp.RequestData();
            result.Token = token;

            var message = result.VerifyAndGetOsCislo(out os_cislo);

            if (string.IsNullOrEmpty(message) == false)
            {
                return message;
            }

            result.JsonSearchCriteria = "[{ \"Item\": \"IdPoz\", \"Operator\": \"=\", \"Value\": " + id_poz + " }]";
            result.ItemGroup = "SluzebniCestyNepovolene";
            result.JsonOptions = ("{ 'IdPozadavku':'" + id_poz + "','PozadavkyOsCisloZpr':'" + os_cislo + "'}").Replace("'", "\"");
            result.Items = "IdPoz,Typ,CasOd, CasDo, DatOd, DatDo, PocMisto, Cil, CilZeme, Ucel, KonMisto, DruhDopr, Spolucestujici, OsCislo, Prijmeni, Jmeno";

            return result.Process();
        }

        /// <summary>
        /// Fetches the workflow UI settings for a request, selected only by JsonOptions. The
        /// options are built with JavaScriptSerializer, so typ is escaped and null becomes an empty
        /// string.
        /// </summary>
        public string GetWFNastaveniRequests(string token, int id_poz, string typ)
        {


            WCFLib.CyviLor.MobileApp.RequestData result = new WCFLib.CyviLor.MobileApp.RequestData();
            result.Token = token;

            result.ItemGroup = "WorkflowNastaveniUI";
            result.JsonOptions = new JavaScriptSerializer().Serialize(new Dictionary<string, string>
            {
                { "IdPozadavku", id_poz.ToString() },
                { "TypPozadavku", typ ?? "" }
            });
            result.Items = "Stranka,NazevKontrolky,Vlastnost,Hodnota";

            return result.Process();
        }

        /// <summary>
        /// Fetches the states offered for a workflow request, selected only by IdPozadavku in
        /// JsonOptions.
        /// </summary>
        public string GetWFVyberStavuRequests(string token, int id_poz)
        {

            WCFLib.CyviLor.MobileApp.RequestData result = new WCFLib.CyviLor.MobileApp.RequestData();
            result.Token = token;

            result.ItemGroup = "WorkflowVyberStavu";
            result.JsonOptions = ("{ 'IdPozadavku':'" + id_poz + "'}").Replace("'", "\"");
            result.Items = "Hodnota,Popis,SysStav";

            return result.Process();
        }



        /// <summary>
        /// Changes the workflow state of a request. The body is deserialized into ZmenaStavu, the
        /// token inside it is verified, and an update with Stav and Duvod is sent for the given
        /// IdPoz.
        /// </summary>
        public string ZmenaStavu()
        {
            string data = this.GetJSONdata();

            WCFLib.models.ZmenaStavu value = new JavaScriptSerializer().Deserialize<WCFLib.models.ZmenaStavu>(data);

            WCFLib.CyviLor.Token.TokenManager tokenManager = new WCFLib.CyviLor.Token.TokenManager();

            tokenManager.LoadToken(value.Token);

            if (tokenManager.Verify() == false) { return new TokenExpired().JSON(); }

            string ver = tokenManager.GetVerification();

            WebOperationContext webCtx = WebOperationContext.Current;
            IncomingWebRequestContext req = webCtx.IncomingRequest;
            WebHeaderCollection header = req.Headers;

            CyviLor_Parameters parameters = new CyviLor_Parameters();

            parameters.JsonSearchCriteria = "[{ \"Item\": \"IdPoz\", \"Operator\": \"=\", \"Value\": " + value.IdPoz + " }]";
            parameters.ItemGroup = "WorkflowProcess";

            Dictionary<string, string> jsonCD = new Dictionary<string, string>();
            jsonCD.Add("Stav", value.Stav);
            jsonCD.Add("Duvod", value.Duvod);



            var jsonChangeData = new JavaScriptSerializer().Serialize(jsonCD);
            parameters.JsonChangeData = jsonChangeData;



            // OperationType.Update applies the change data to the rows matched by the IdPoz
            // criteria.
            var result = this._ProcessRequest(parameters, AlriDor.PriveNor.OperationType.Update, ver);
            // After the update, the result's Data is replaced by the change data that was sent, so
            // the client sees the submitted Stav and Duvod echoed back.
            result.Data = parameters.JsonChangeData;

            return new JavaScriptSerializer().Serialize(result);
        }


        #endregion


    }
}
