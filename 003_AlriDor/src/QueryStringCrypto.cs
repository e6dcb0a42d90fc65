using System;
using System.Text;
using System.Collections.Specialized;
using System.Security.Cryptography;
using System.IO;
using System.Web;
using System.Linq;

namespace AlriDor
{
    /// <summary>
    /// Pro šifrování předávaných údajů včetně verifikace zdroje požadavku.
    /// </summary>
    public class QueryStringCrypto
    {
        private byte[] key;

        private byte[] IV = { 0x12, 0x34, 0x56, 0x78, 0x90, 0xAB, 0xCD, 0xEF };
        private const string _sEncriptionKey = "CHANGEME";
        private const string _urlParameterName = "encq";
        private bool _checkSession;
        public bool CheckSession
        {
            get { return _checkSession; }
            set { _checkSession = value; }
        }

        public QueryStringCrypto()
        {
            key = new byte[0];
        }

        /// <summary>
        /// Vytvoří řetězec se zdrojovými daty pro šifrování.
        /// </summary>
        /// <param name="collection"></param>
        /// <returns></returns>
        private string CreateQueryString(NameValueCollection collection)
        {
            string sTempResult = string.Empty;
            foreach (string aKey in collection.AllKeys)
            {
                if (aKey != null && collection[aKey] != null)
                {
                    if (sTempResult.Length > 0 && !(sTempResult.EndsWith("&")))
                    {
                        sTempResult += "&";
                    }
                    sTempResult += aKey + "=" + collection[aKey];
                }
            }

            return sTempResult;
        }

        private string Encrypt(string stringToEncrypt)
        {
            try
            {
                key = System.Text.Encoding.UTF8.GetBytes(_sEncriptionKey);

                DESCryptoServiceProvider des = new DESCryptoServiceProvider();
                byte[] inputByteArray = System.Text.Encoding.UTF8.GetBytes(stringToEncrypt);
                MemoryStream memorystream = new MemoryStream();
                CryptoStream cryptostream = new CryptoStream(memorystream, des.CreateEncryptor(key, IV), CryptoStreamMode.Write);
                cryptostream.Write(inputByteArray, 0, inputByteArray.Length);
                cryptostream.FlushFinalBlock();

                return Convert.ToBase64String(memorystream.ToArray());
            }
            catch (Exception e)
            {
                return e.Message;
            }
        }
        private string Decrypt(string stringToDecrypt)
        {
            byte[] inputByteArray = new byte[stringToDecrypt.Length + 1];

            try
            {
                key = System.Text.Encoding.UTF8.GetBytes(_sEncriptionKey);

                DESCryptoServiceProvider des = new DESCryptoServiceProvider();

                inputByteArray = Convert.FromBase64String(stringToDecrypt);
                MemoryStream memoryStream = new MemoryStream();
                CryptoStream cryptoStream = new CryptoStream(memoryStream, des.CreateDecryptor(key, IV), CryptoStreamMode.Write);
                cryptoStream.Write(inputByteArray, 0, inputByteArray.Length);
                cryptoStream.FlushFinalBlock();

                return System.Text.Encoding.UTF8.GetString(memoryStream.ToArray());
            }
            catch (Exception e)
            {
                return e.Message;
            }

        }

        /// <summary>
        /// Zašifruje data na serveru a připojí je jako šifrovaný řetězec (encq) k cílové URL
        /// </summary>
        /// <param name="targetUrl">Cílová URL</param>
        /// <param name="data">Proměnné a jejich hodnoty k zašifrování</param>
        /// <returns>Cílová URL včetně zašifrovaného předaného řetězce (query string)</returns>
        public string AddEncryptQuery(string targetUrl, NameValueCollection data)
        {
            if (data.Count > 0)
            {
                if (CheckSession)
                {
                    data.Add("sid", HttpContext.Current.Session.SessionID);     // Přidá identifikátor session, který pak lze kontrolovat při dekódování 
                }

                string qs = CreateQueryString(data);
                qs = Encrypt(qs);
                qs = HttpUtility.UrlEncode(qs);
                targetUrl += "?" + _urlParameterName + "=" + qs;
            }
            return targetUrl;
        }

        /// <summary>
        /// Zašifruje query string a připojí jej jako šifrovaný řetězec (encq)
        /// </summary>
        /// <param name="queryString">Query string</param>
        /// <returns>Zašifrovaný řetězec</returns>
        public static string EncryptQuery(string queryString)
        {
            QueryStringCrypto crypto = new QueryStringCrypto();
            NameValueCollection query = HttpUtility.ParseQueryString(queryString);
            if (crypto.CheckSession)
            {
                query.Add("sid", HttpContext.Current.Session.SessionID);     // Přidá identifikátor session, který pak lze kontrolovat při dekódování 
            }
            queryString = crypto.CreateQueryString(query);
            queryString = crypto.Encrypt(queryString);
            queryString = HttpUtility.UrlEncode(queryString);
            return "?encq=" + queryString;
        }

        /// <summary>
        /// Zašifruje data na serveru a přesměruje klienta na in-app URL se zašifrovaným řetězcem (encq) a daty
        /// </summary>
        /// <param name="targetUrl">Cílová URL</param>
        /// <param name="data">Proměnné a jejich hodnoty k zašifrování</param>
        public void Redirect(string targetUrl, NameValueCollection data)
        {
            targetUrl = AddEncryptQuery(targetUrl, data);
            HttpContext.Current.Response.Redirect(targetUrl);
        }

        /// <summary>
        /// Zašifruje data na serveru a přesměruje klienta na in-app URL se zašifrovaným řetězcem (encq) a daty
        /// </summary>
        /// <param name="targetUrl">Cílová URL</param>
        /// <param name="queryString">Query String s daty (proměnnými a jejich hodnotami) k zašifrování</param>
        public void Redirect(string targetUrl, string queryString)
        {
            NameValueCollection data = HttpUtility.ParseQueryString(queryString);
            Redirect(targetUrl, data);
        }

        /// <summary>
        /// Dekóduje query string z aktuálního požadavku a vrací version NameValueCollection.
        /// Pokud v query stringu nebyla nalezena žádné data, vrací se prázdá instance.
        /// </summary>
        /// <returns></returns>
        public NameValueCollection DecryptRequestQuery()
        {
            return DecryptRequestQuery(HttpContext.Current.Request.Url);
        }

        /// <summary>
        /// Provede parsování query stringu URI pro dekódování zašifrovaných dat.
        /// Pokud je v query stringu proměnná returnurl, parsuje její hodnotu, jiank celý řetězec URI.
        /// </summary>
        /// <param name="uri"></param>
        /// <returns></returns>
        public NameValueCollection ParseForDecryptRequestQuery(Uri uri)
        {
            string returnUrl = HttpUtility.ParseQueryString(uri.Query).Get("returnurl");
            if (string.IsNullOrEmpty(returnUrl))
            {
                return DecryptRequestQuery();
            }
            else
            {
                return DecryptRequestQuery(new Uri(uri.Scheme + System.Uri.SchemeDelimiter + uri.Host + (!(uri.IsDefaultPort) ? (":" + uri.Port.ToString()) : "") + returnUrl));
            }
        }
        /// <summary>
        /// Dekóduje query string z předaného URl a vrací version NameValueCollection.
        /// Pokud v query stringu nebyla nalezena žádné data, vrací se prázdá instance.
        /// </summary>
        /// <param name="aUri">URI požadavku</param>
        /// <returns></returns>
        public NameValueCollection DecryptRequestQuery(Uri aUri)
        {
            NameValueCollection collection = new NameValueCollection();

            string sEncryptedQueryString = HttpUtility.ParseQueryString(aUri.Query)[_urlParameterName];
            if (sEncryptedQueryString == null)
            {
                return collection;
            }

            if (sEncryptedQueryString.Length > 0)
            {
                collection = HttpUtility.ParseQueryString(Decrypt(sEncryptedQueryString));
                // Pokud existuje ID session a neodpovídá session, přešlo se na jinou URL
                if (collection.AllKeys.Contains("sid") &&
                    collection["sid"] != HttpContext.Current.Session.SessionID)
                {
                    throw new System.Security.SecurityException("Neplatný požadavek.");
                }
            }
            return collection;
        }

        /// <summary>
        /// Dekóduje query string z předaného parametru a vrací version NameValueCollection.
        /// Pokud v query stringu nebyla nalezena žádné data, vrací se prázdá instance.
        /// </summary>
        /// <param name="crString">URI požadavku</param>
        /// <returns></returns>
        public NameValueCollection DecryptRequestQuery(string crString)
        {
            NameValueCollection collection = new NameValueCollection();
            string sEncryptedQueryString = HttpUtility.UrlDecode(crString.Substring(crString.IndexOf('=') + 1));
            if (sEncryptedQueryString == null)
            {
                return collection;
            }

            if (sEncryptedQueryString.Length > 0)
            {
                collection = HttpUtility.ParseQueryString(Decrypt(sEncryptedQueryString));
                // Pokud existuje ID session a neodpovídá session, přešlo se na jinou URL
                if (collection.AllKeys.Contains("sid") &&
                    collection["sid"] != HttpContext.Current.Session.SessionID)
                {
                    throw new System.Security.SecurityException("Neplatný požadavek.");
                }
            }
            return collection;
        }
    }
}
