/*
 * Sends payroll accounting entries to a REST service. AddData turns semicolon-separated lines into
 * entries. SendPayrollData first posts the app credentials to obtain an access token, then posts
 * all entries as one JSON array with a bearer header. Failures are stored as text in _LastError
 * rather than thrown. Nothing resets _LastError, so once it is set IsError stays true and later
 * AddData calls are ignored. Entries accumulate in _DataList and are never removed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Net;
using System.Data;
using Newtonsoft.Json;
using System.Globalization;

namespace AlriDor.Prenosy.TriviESO9
{
    public class TriviESO9Rest
    {
        List<Data> _DataList;
        public bool IsError
        {
            get
            {
                return (this._LastError.Length > 0);
            }
        }


        string _UrlToken = string.Empty;
        string _UrlPayroll = string.Empty;
        string _AppId = string.Empty;
        string _AppSecret = string.Empty;
        string _LastError = string.Empty;

        public TriviESO9Rest(string aUrlToken, string aUrlPayroll, string aAppId, string aAppSecret)
        {
            this._UrlToken = aUrlToken;
            this._UrlPayroll = aUrlPayroll;
            this._AppId = aAppId;
            this._AppSecret = aAppSecret;
            this._DataList = new List<Data>();
        }

        /// <summary>
        /// The token request has no bearer header. Exceptions, including the WebException raised
        /// for error statuses, are stored in _LastError and give an empty token. A non-OK status
        /// without an exception leaves the body empty, which also ends as an empty token. Otherwise
        /// the body is read as JSON and its AccessToken is returned.
        /// </summary>
        private string _GetToken(string aUrl, string aAppId, string aAppSecret)
        {
            string sToken = string.Empty;

            Authentication auth = new Authentication();
            auth.AppId = aAppId;
            auth.AppSecret = aAppSecret;

            TokenData oToken;

            try
            {
                Response oResponse = this._SendToRestApi(aUrl, null, auth);

                if (oResponse.StatusCode == HttpStatusCode.OK)
                {
                    sToken = oResponse.Text;
                }
            }
            catch (Exception e)
            {
                this._LastError = "Chyba při zjišťování tokenu. " + e.Message;
                return sToken;

            }

            oToken = JsonConvert.DeserializeObject<TokenData>(sToken);
            if (oToken != null)
            {
                sToken = oToken.AccessToken;
            }
            return sToken;
        }


        /// <summary>
        /// Serializes the payload with reference loops ignored and posts it as JSON. The
        /// Authorization header is added only for a non-empty token. Exceptions are not caught here
        /// and reach the caller.
        /// </summary>
        private Response _SendToRestApi(string aUrl, string aAuthorizationToken
            , object aDataObject)
        {

            Response oRespone = new Response();

            string sJsonData = JsonConvert.SerializeObject(aDataObject,
                Formatting.None,
                new JsonSerializerSettings { ReferenceLoopHandling = ReferenceLoopHandling.Ignore });

            HttpWebRequest oRequest = (HttpWebRequest)WebRequest.Create(aUrl);

            oRequest.Method = "POST";
            oRequest.ContentType = "application/json";

            if (!string.IsNullOrEmpty(aAuthorizationToken))
            {
                oRequest.Headers.Add("Authorization", "Bearer " + aAuthorizationToken);
            }

            using (var writer = new StreamWriter(oRequest.GetRequestStream()))
            {

                writer.Write(sJsonData);
                writer.Flush();
            }

            HttpWebResponse oResponse = (HttpWebResponse)oRequest.GetResponse();

            oRespone.StatusCode = oResponse.StatusCode;

            using (var reader = new StreamReader(oResponse.GetResponseStream()))
            {
                oRespone.Text = reader.ReadToEnd();
            }

            return oRespone;
        }

        /// <summary>
        /// Expects at least nine fields: date, debit account, credit account, description, debit
        /// project, debit branch, credit project, credit branch and amount. The single amount is
        /// used for both debit and credit. A conversion error sets _LastError, but this entry is
        /// still added: the amount becomes 0 and an account that failed stays unset. Only later
        /// calls are skipped. Empty project or branch fields are left unset.
        /// </summary>
        public void AddData(string aDataString)
        {
            if (this.IsError)
            {
                return;
            }

            var aStringDataWoHeaders = aDataString.Split(new char[] { ';' });

            Data oData = new Data();

            oData.date = aStringDataWoHeaders[0];
            oData.description = aStringDataWoHeaders[3];

            double iValue;
            string sValue = aStringDataWoHeaders[8];
            // The amount is tried in the current culture, then en-US, then invariant, so a dot
            // decimal such as "1500.00" is accepted even where the current culture uses a comma.
            if (!double.TryParse(sValue, NumberStyles.Any, CultureInfo.CurrentCulture, out iValue)
                && !double.TryParse(sValue, NumberStyles.Any, CultureInfo.GetCultureInfo("en-US"), out iValue))
            {
                if (!double.TryParse(sValue, NumberStyles.Any, CultureInfo.InvariantCulture, out iValue))
                {
                    this._LastError = "Chyba při konverzi částky: " + sValue;
                }
            }            

            long lValue;
            if (long.TryParse(aStringDataWoHeaders[1], out lValue))
            {
                oData.finAccountDebit = lValue;
            }
            else
            {
                this._LastError = "Chyba při konverzi čísla účtu 'finAccountDebit': " + aStringDataWoHeaders[1];
            }

            if (!string.IsNullOrEmpty(aStringDataWoHeaders[4]))
            {
                oData.projectCodeDebit = aStringDataWoHeaders[4];
            }

            if (!string.IsNullOrEmpty(aStringDataWoHeaders[5]))
            {
                oData.branchCodeDebit = aStringDataWoHeaders[5];
            }

            oData.amountDebit = iValue;

            if (long.TryParse(aStringDataWoHeaders[2], out lValue))
            {
                oData.finAccountCredit = lValue;
            }
            else
            {
                this._LastError = "Chyba při konverzi čísla účtu 'finAccountCredit': " + aStringDataWoHeaders[2];
            }

            if (!string.IsNullOrEmpty(aStringDataWoHeaders[6]))
            {
                oData.projectCodeCredit = aStringDataWoHeaders[6];
            }

            if (!string.IsNullOrEmpty(aStringDataWoHeaders[7]))
            {
                oData.branchCodeCredit = aStringDataWoHeaders[7];
            }

            oData.amountCredit = iValue;

            this._DataList.Add(oData);
            DataTable dt = new DataTable();
        }


        /// <summary>
        /// Returns "OK" only when the service answers 201 Created. An empty token returns an empty
        /// string at once. Any other outcome also returns empty, with _LastError set only when an
        /// exception occurred. Entries are sent even if AddData has already set an error.
        /// </summary>
        public string SendPayrollData()
        {
            string sResult = string.Empty;

            string sToken = this._GetToken(this._UrlToken, this._AppId, this._AppSecret);

            if (string.IsNullOrEmpty(sToken))
            {
                return sResult;
            }

            try
            {
                Response oResponse = this._SendToRestApi(this._UrlPayroll, sToken, this._DataList);

                if (oResponse.StatusCode == HttpStatusCode.Created)
                {
                    sResult = "OK";
                }
            }
            catch (Exception e)
            {
                this._LastError = "Chyba při odesílání dat. " + e.Message;
            }

            return sResult;
        }

        public string GetLastError()
        {
            return this._LastError;
        }

        /// <summary>
        /// Serializes the queued entries exactly as SendPayrollData would post them, without
        /// sending anything.
        /// </summary>
        public string GetJsonSendData()
        {
            return JsonConvert.SerializeObject(this._DataList, Formatting.None, new JsonSerializerSettings { ReferenceLoopHandling = ReferenceLoopHandling.Ignore });

        }

        /// <summary>
        /// Builds a sender from fixed endpoint and credential strings, queues two sample entries
        /// and posts them. The result and any error are discarded.
        /// </summary>
        public static void Test()
        {

            

            string sUrlToken = @"https://api.trivi.com/auth/token";
            string sUrlPayroll = @"https://api.trivi.com/v2/payrolls";
            string sAppId = @"YOUR_APP_ID";
            string sAppSecret = @"YOUR_APP_SECRET";

            TriviESO9Rest oPost = new TriviESO9Rest(sUrlToken, sUrlPayroll, sAppId, sAppSecret);

            oPost.AddData("2016-01-31;521301;331100;1 - 521301 331100 OON;;;;;60000.00");
            oPost.AddData("2016-01-31;331100;331130;1 - 331100 331130 Penzijní, Životní;;;;;1500.00");

            oPost.SendPayrollData();
        }


    }
}
