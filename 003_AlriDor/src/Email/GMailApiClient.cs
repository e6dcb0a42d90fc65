/*
 * Sends a MimeKit message through the Gmail API `users.messages.send` endpoint, acting as the
 * configured technical mailbox. `SendAsync` first checks that a mailbox is set, then calls
 * `AcquireAccessTokenAsync`. That method builds a new Google service-account credential on every
 * call, using the mailbox as the impersonated user, and returns a bearer token. The message is
 * written to bytes, base64url-encoded into the JSON field `raw`, and posted with that token. A
 * non-success HTTP status becomes an `InvalidOperationException` that carries the status code and
 * Google's response body.
 */
using System;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Google.Apis.Auth.OAuth2;
using MimeKit;
using Newtonsoft.Json;

namespace AlriDor.Email
{
    public sealed class GMailApiClient
    {
        /// <summary>
        /// Used whenever no client is injected, so every instance built without one shares a single
        /// `HttpClient` and its connection pool.
        /// </summary>
        private static readonly HttpClient SharedHttpClient = new HttpClient();

        private readonly TMailClientConfig _cfg;
        private readonly HttpClient _http;

        public GMailApiClient(TMailClientConfig cfg, HttpClient httpClient = null)
        {
            _cfg = cfg ?? throw new ArgumentNullException(nameof(cfg));
            _http = httpClient ?? SharedHttpClient;
        }

        public async Task SendAsync(MimeMessage mail, CancellationToken ct = default)
        {
            if (mail == null) throw new ArgumentNullException(nameof(mail));

            // The mailbox is needed twice: as the user id in the request URL and as the
            // impersonated `User` of the token, so it is checked before any token request is made.
            if (string.IsNullOrWhiteSpace(_cfg.TechnicalMailbox))
                throw new InvalidOperationException("Chybí technický Google Workspace účet (Email Uživatel / Email LanneZau).");

            string accessToken = await AcquireAccessTokenAsync(ct).ConfigureAwait(false);

            byte[] mime;
            // Writes the complete MIME message, headers and body, into memory so it can be encoded
            // as one byte array.
            using (var ms = new System.IO.MemoryStream())
            {
                mail.WriteTo(ms);
                mime = ms.ToArray();
            }

            // Gmail expects the whole raw message as base64url text in the `raw` property of the
            // JSON body.
            string body = JsonConvert.SerializeObject(new
            {
                raw = ToBase64Url(mime)
            });

            // The mailbox is percent-escaped so characters such as `@` stay valid inside the URL
            // path.
            string url = "https://gmail.googleapis.com/gmail/v1/users/" +
                         Uri.EscapeDataString(_cfg.TechnicalMailbox) + "/messages/send";

            using (var req = new HttpRequestMessage(HttpMethod.Post, url))
            {
                req.Headers.Authorization = new AuthenticationHeaderValue("Bearer", accessToken);
                req.Headers.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));
                req.Content = new StringContent(body, Encoding.UTF8, "application/json");

                using (var resp = await _http.SendAsync(req, ct).ConfigureAwait(false))
                {
                    // The body is read before the status check so that a failure message can
                    // include Google's JSON error details.
                    string respBody = await resp.Content.ReadAsStringAsync().ConfigureAwait(false);
                    if (!resp.IsSuccessStatusCode)
                        throw new InvalidOperationException(
                            $"Gmail API users.messages.send selhal: HTTP {(int)resp.StatusCode} {resp.ReasonPhrase}\n{respBody}");
                }
            }
        }

        private async Task<string> AcquireAccessTokenAsync(CancellationToken ct)
        {
            if (string.IsNullOrWhiteSpace(_cfg.OAuthClientId))
                throw new InvalidOperationException("Chybí service-account email v OAuthClientId.");

            if (string.IsNullOrWhiteSpace(_cfg.OAuthClientSecret))
                throw new InvalidOperationException("Chybí private key service accountu v OAuthClientSecret.");

            // Falls back to the single `gmail.send` scope when the configured list is null, empty
            // or all blank; otherwise blank entries are dropped. For example, `{ "", "a" }`
            // becomes `{ "a" }`.
            string[] scopes = _cfg.OAuthScopes == null ||
                              _cfg.OAuthScopes.Length == 0 ||
                              _cfg.OAuthScopes.All(string.IsNullOrWhiteSpace)
                ? new[] { "https://www.googleapis.com/auth/gmail.send" }
                : _cfg.OAuthScopes.Where(x => !string.IsNullOrWhiteSpace(x)).ToArray();

            // This is a process-wide setting that replaces any other protocol flags, and it is
            // reassigned on every token request.
            ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;

            // `OAuthClientId` holds the service-account email, and `User` makes the issued token
            // act for `TechnicalMailbox`.
            var initializer = new ServiceAccountCredential.Initializer(_cfg.OAuthClientId)
            {
                Scopes = scopes,
                User = _cfg.TechnicalMailbox
            };

            // `OAuthClientSecret` must hold the service account's PEM private key, not an OAuth
            // client secret.
            var credential = new ServiceAccountCredential(
                initializer.FromPrivateKey(NormalizePrivateKey(_cfg.OAuthClientSecret)));

            string token = await credential.GetAccessTokenForRequestAsync(null, ct).ConfigureAwait(false);
            return token;
        }

        private static string NormalizePrivateKey(string privateKey)
        {
            // Turns literal backslash-n pairs, as in a key pasted onto one line, into real
            // newlines so the PEM text can be parsed. A null key is returned as null.
            return privateKey?.Replace("\\n", "\n");
        }

        private static string ToBase64Url(byte[] data)
        {
            // Produces base64url: padding is removed, `+` becomes `-` and `/` becomes `_`. For
            // example, bytes 0xFB 0xFF give `+/8=` and then `-_8`.
            return Convert.ToBase64String(data)
                          .TrimEnd('=')
                          .Replace('+', '-')
                          .Replace('/', '_');
        }
    }
}
