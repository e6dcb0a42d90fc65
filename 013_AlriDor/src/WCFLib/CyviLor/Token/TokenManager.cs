using System;
using System.Collections.Generic;
using System.Security.Cryptography;
using System.Text;
using System.Web.Script.Serialization;

namespace WCFLib.CyviLor.Token
{
    /// <summary>
    /// Access tokens of the mobile application. A token is the JSON payload (user name, personal
    /// number, verification, expiry) in Base64, a dot, and the HMAC-SHA256 of that text under a key
    /// made when the server starts. A token is valid until it expires or the server restarts.
    /// </summary>
    public class TokenManager
    {
        /// <summary>Lifetime of a token in seconds, as Login reports it in "expires_in".</summary>
        public const int ExpiresIn = 10000;

        private static readonly byte[] _key = _NewKey();

        private string _token;

        public TokenManager()
        {
        }

        public TokenManager(string aToken)
        {
            _token = aToken;
        }

        public void LoadToken(string aToken)
        {
            _token = aToken;
        }

        public void LoadToken(Dictionary<string, string> aValues)
        {
            string token = null;
            aValues?.TryGetValue("token", out token);
            _token = token;
        }

        public string Create(string aUserName, string aPassword, string aOsCislo, string aVerification)
        {
            var payload = new Dictionary<string, string>
            {
                { "name", aUserName },
                { "number", aOsCislo },
                { "verification", aVerification },
                { "expires", DateTime.UtcNow.AddSeconds(ExpiresIn).Ticks.ToString() }
            };
            string body = Convert.ToBase64String(Encoding.UTF8.GetBytes(new JavaScriptSerializer().Serialize(payload)));
            _token = body + "." + _Sign(body);
            return _token;
        }

        /// <summary>
        /// Returns the JSON payload of a token whose signature holds, or null.
        /// </summary>
        public string Decode(string aToken)
        {
            if (string.IsNullOrEmpty(aToken))
                return null;
            int dot = aToken.IndexOf('.');
            if (dot <= 0 || aToken.Substring(dot + 1) != _Sign(aToken.Substring(0, dot)))
                return null;
            try
            {
                return Encoding.UTF8.GetString(Convert.FromBase64String(aToken.Substring(0, dot)));
            }
            catch (FormatException)
            {
                return null;
            }
        }

        /// <summary>
        /// True when the loaded token is signed by this server and has not expired.
        /// </summary>
        public bool Verify()
        {
            return _Payload() != null;
        }

        /// <summary>
        /// The verification of a valid token, or an empty string.
        /// </summary>
        public string GetVerification()
        {
            Dictionary<string, string> payload = _Payload();
            return payload != null && payload.TryGetValue("verification", out string verification) ? verification ?? string.Empty : string.Empty;
        }

        public decimal? GetOsCislo()
        {
            Dictionary<string, string> payload = _Payload();
            return payload != null && payload.TryGetValue("number", out string number) && decimal.TryParse(number, out decimal osCislo) ? osCislo : (decimal?)null;
        }

        private Dictionary<string, string> _Payload()
        {
            string json = Decode(_token);
            if (json == null)
                return null;
            Dictionary<string, string> payload = new JavaScriptSerializer().Deserialize<Dictionary<string, string>>(json);
            if (!payload.TryGetValue("expires", out string expires) || !long.TryParse(expires, out long ticks) || ticks < DateTime.UtcNow.Ticks)
                return null;
            return payload;
        }

        private static string _Sign(string aBody)
        {
            using (var hmac = new HMACSHA256(_key))
            {
                return Convert.ToBase64String(hmac.ComputeHash(Encoding.ASCII.GetBytes(aBody)));
            }
        }

        private static byte[] _NewKey()
        {
            byte[] key = new byte[32];
            using (var rng = RandomNumberGenerator.Create())
            {
                rng.GetBytes(key);
            }
            return key;
        }
    }
}
