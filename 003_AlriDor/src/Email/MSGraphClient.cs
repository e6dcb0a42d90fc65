/*
 * Sends an already built MIME message through Microsoft Graph's sendMail endpoint as the
 * configured technical mailbox, using an app-only token. SendAsync checks the message and mailbox,
 * gets a client-credentials token from AcquireGraphAppOnlyTokenAsync, Base64-encodes the whole
 * serialized message and posts it with a bearer header. Instances share one static HttpClient
 * unless the caller passes their own. Missing settings and non-success HTTP statuses both surface
 * as InvalidOperationException.
 */
using System;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Identity.Client;
using MimeKit;

namespace AlriDor.Email {
	public sealed class MSGraphClient {
		/// <summary>
		/// Shared by every instance so repeated sends reuse one client; a client passed to the
		/// constructor replaces it for that instance.
		/// </summary>
		private static readonly HttpClient SharedHttpClient = new HttpClient();

		private readonly TMailClientConfig _cfg;

		private readonly HttpClient _http;

		public MSGraphClient(TMailClientConfig cfg, HttpClient httpClient = null) {
			_cfg = cfg ?? throw new ArgumentNullException(nameof(cfg));
			_http = httpClient ?? SharedHttpClient;
		}

		public async Task SendAsync(MimeMessage mail, CancellationToken ct = default(CancellationToken)) {
			if (mail == null) {
				throw new ArgumentNullException("mail");
			}
			string mailbox = _cfg.TechnicalMailbox;
			if (String.IsNullOrWhiteSpace(mailbox)) {
				throw new InvalidOperationException("Chybí technický mailbox (Email Uživatel / Email KSPortálu).");
			}
			string accessToken = await AcquireGraphAppOnlyTokenAsync(ct).ConfigureAwait(continueOnCapturedContext: false);
			// The mailbox is escaped because it becomes a path segment; for example, "@" becomes
			// "%40".
			string url = "https://graph.microsoft.com/v1.0/users/" + Uri.EscapeDataString(mailbox) + "/sendMail";
			string mimeBase64;
			// The whole message, headers included, is written to memory and then Base64-encoded.
			// The request body then carries only ASCII text.
			using (MemoryStream ms = new MemoryStream()) {
				mail.WriteTo(ms, default(CancellationToken));
				mimeBase64 = System.Convert.ToBase64String(ms.ToArray());
			}
			using (HttpRequestMessage req = new HttpRequestMessage(HttpMethod.Post, url)) {
				req.Headers.Authorization = new AuthenticationHeaderValue("Bearer", accessToken);
				req.Headers.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));
				req.Content = new StringContent(mimeBase64, Encoding.ASCII, "text/plain");
				using (HttpResponseMessage resp = await _http.SendAsync(req, ct).ConfigureAwait(continueOnCapturedContext: false)) {
					// The body is read before the status check so that a failure message can
					// include the server's explanation.
					string body = await resp.Content.ReadAsStringAsync().ConfigureAwait(continueOnCapturedContext: false);
					if (!resp.IsSuccessStatusCode) {
						throw new InvalidOperationException($"MS Graph sendMail selhal: HTTP {(int)resp.StatusCode} {resp.ReasonPhrase}\n{body}");
					}
				}
			}
		}

		private async Task<string> AcquireGraphAppOnlyTokenAsync(CancellationToken ct) {
			if (String.IsNullOrWhiteSpace(_cfg.OAuthClientId)) {
				throw new InvalidOperationException("Chybí OAuthClientId v konfiguraci.");
			}
			if (String.IsNullOrWhiteSpace(_cfg.OAuthTenantId)) {
				throw new InvalidOperationException("Chybí OAuthTenantId v konfiguraci.");
			}
			if (String.IsNullOrWhiteSpace(_cfg.OAuthClientSecret)) {
				throw new InvalidOperationException("Chybí OAuthClientSecret v konfiguraci (pro app-only je potřeba).");
			}
			string[] scopes = _cfg.OAuthScopes;
			// Falls back to the default Graph scope only when the list is null, empty or entirely
			// blank. A list such as { "", "x" } is passed on unchanged, blank entry included.
			if (scopes == null || scopes.Length == 0 || scopes.All(string.IsNullOrWhiteSpace)) {
				scopes = new string[1] { "https://graph.microsoft.com/.default" };
			}
			// This assignment is process-wide, so it also limits every other connection made
			// through ServicePointManager to TLS 1.2.
			System.Net.ServicePointManager.SecurityProtocol = System.Net.SecurityProtocolType.Tls12;
			// A new application object is built on every call, so each send goes through its own
			// token request.
			var app = ConfidentialClientApplicationBuilder.Create(_cfg.OAuthClientId).WithClientSecret(_cfg.OAuthClientSecret).WithTenantId(_cfg.OAuthTenantId).Build();
			var result = await app.AcquireTokenForClient(scopes).ExecuteAsync(ct).ConfigureAwait(continueOnCapturedContext: false);
			return result.AccessToken;
		}
	}
}
