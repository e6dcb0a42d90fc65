using AlriDor.Pozadavky;
using MailKit;
using MailKit.Net.Smtp;
using MailKit.Security;
using MimeKit;
using MimeKit.Cryptography;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Net;
using System.Net.Security;
using System.Net.Sockets;
using System.Security.Cryptography.X509Certificates;
using System.Security.Authentication;
using System.Linq.Dynamic.Core.Exceptions;
using AlriDor.Exceptions;
using AlriDor.Extensions;
using QRCoder;

namespace AlriDor.Email 
{
	public class MailKitClient
	{
		#region Konfigurace
		private TMailClientConfig _cfg;
		#endregion

		#region Declarations
		private string lastCertificateValidationException = null;
		public List<Object> Messages { get; private set; }
		public List<MimeMessage> MimeMessages { get; private set; }

		public static bool Oauth2Enabled
		{
			get
			{
				return Globals.RAActive("SMTP_OAUTH2") || Globals.IsTestApp || AlriDor.Zakaznik.IsCurrent("BLANKYT") || AlriDor.Zakaznik.IsCurrent("ALRIDOR");
			}
		}

        /// <summary>
        /// Zda je validovaný config
        /// </summary>
        public Boolean Validated { get; private set; }
		/// <summary>
		/// Je spojení navázáno?
		/// </summary>
		public Boolean Connected { get; private set; }
		/// <summary>
		/// Je spojení ověřeno autentizací?
		/// </summary>
		public Boolean Authenticated { get; private set; }
		/// <summary>
		/// Byly zprávy přidáne do fronty vytvořeny?
		/// </summary>
		public Boolean MessagesCreated { get; private set; }
		/// <summary>
		/// Smtp Client
		/// </summary>
		public SmtpClient Client = new SmtpClient();
		#endregion

		#region Konstruktor
		public MailKitClient()
		{
			Messages = new List<Object>();
			MimeMessages = new List<MimeMessage>();
			if (Globals.IsDbConected)
				_cfg = new TMailClientConfig(true);
		}

		public MailKitClient(TMailClientConfig cfg)
		{
			Messages = new List<object>();
			MimeMessages = new List<MimeMessage>();

			_cfg = cfg;
		}
		#endregion

		#region Poštovní klient - Funkce
		/// <summary>
		/// Validace konfigurace před odesláním
		/// </summary>
		public void Validate()
		{
			_cfg.UseSsl = (!String.IsNullOrEmpty(_cfg.Password) || _cfg.OAuthMethod != OAuth2Method.Ne) && _cfg.UseSsl;

            _cfg.SslProtocols = _cfg.UseSsl ? _cfg.SslProtocols : null;
            _cfg.SslOptions = _cfg.UseSsl ? (_cfg.SslOptions == SecureSocketOptions.None ? SecureSocketOptions.Auto : _cfg.SslOptions) : SecureSocketOptions.None;

			Validated = true;
		}
		/// <summary>
		/// Poštovní připojení - Navazování spojení
		/// </summary>
		public void Connect()
		{
			if (_cfg.Timeout != 0) Client.Timeout = _cfg.Timeout;
			if (_cfg.SslProtocols != null) Client.SslProtocols = (SslProtocols)_cfg.SslProtocols;
			lastCertificateValidationException = null;
			Client.ServerCertificateValidationCallback = MyServerCertificateValidationCallback;
#if DEBUG
#else
try {
#endif
				Client.ConnectAsync(_cfg.Host, _cfg.Port, _cfg.SslOptions).GetAwaiter().GetResult();
#if DEBUG
#else
			} catch (Exception ex) {
				if (String.IsNullOrEmpty(lastCertificateValidationException)) {
					throw ex;
				} else {
					throw new NoticeException(lastCertificateValidationException, ex);
				}
			}
#endif
			Connected = true;
		}

		private bool MyServerCertificateValidationCallback(System.Object sender, X509Certificate certificate, X509Chain chain, SslPolicyErrors sslPolicyErrors) {
			if (sslPolicyErrors == SslPolicyErrors.None) {
				return true;
			}
			JsonSerializerSettings jsonSettings = new JsonSerializerSettings {
				ReferenceLoopHandling = ReferenceLoopHandling.Ignore,
				Formatting = Formatting.Indented,
				Converters = new List<JsonConverter> {
					new StringEnumConverter()
				}
			};
			String errorCertDiv = getErrorCertDiv(certificate);
			String SEP = "";
			List<String> chainInfoList = chain?.ChainStatus?.ToList().Select(x => "\r\n" + x.Status.ToString() + "\r\n" + x.StatusInformation).Cast<String>().ToList() ?? new List<String> { "[%Podrobné informace o chybě nejsou k dispozici%]" };

			String chainInfoMessage = String.Join(SEP, chainInfoList) ?? "";
			chainInfoMessage = chainInfoMessage.CutFromRight(2);

			String sslErrorsAsJson = JsonConvert.SerializeObject(sslPolicyErrors, jsonSettings);

			lastCertificateValidationException = Obecne.ReadGlobalResource.ZmenaTextu(
				"[%Nepodařilo se ověřit důvěryhodnost certifikátu%] '{0}'\r\n\r\nSslPolicyErrors: {1} {2}\r\n\r\n[%Podrobné informace o ověřovaném certifikátu%]:\r\n{3}", 
				new object[] { Obecne.ReadGlobalResource.ZmenaTextu(certificate.Subject), 
				Obecne.ReadGlobalResource.ZmenaTextu(sslErrorsAsJson), 
				Obecne.ReadGlobalResource.ZmenaTextu(String.IsNullOrEmpty(chainInfoMessage) ? "" : "\r\n\r\n[%Podrobné informace%]:\r\n" + chainInfoMessage),
				errorCertDiv
			});
			
			return false;
		}

		public static String getErrorCertDiv(X509Certificate certificate) {
			String nazev = "\r" + "\n" + "[%Název%]: " + certificate.Subject + 
				"\r" + "\n" + "[%Vydavatel%]: " + certificate.Issuer +
				"\r" + "\n" + "[%Platnost od%]: " + certificate.GetEffectiveDateString() +
				"\r" + "\n" + "[%Platnost do%]: " + certificate.GetExpirationDateString() +
				"\r" + "\n" + "SerialNumber: " + certificate.GetSerialNumberString()
			;
			String podrobnosti = certificate.ToString(true);
			String errorCertDiv = Obecne.ReadGlobalResource.ZmenaTextu("{0}<div class=\"KScert\">{1}</div>", new object[] { Obecne.ReadGlobalResource.ZmenaTextu(nazev), Obecne.ReadGlobalResource.ZmenaTextu(podrobnosti) });
			return errorCertDiv;
		}

		/// 
		/// Poštovní připojení - autentizace
		///
		public void Authenticate()
		{
			if (_cfg.OAuthMethod == OAuth2Method.MS_SMTP)
			{
				AzureOAuth2AppAuthentication(Client);
			} else if (_cfg.OAuthMethod == OAuth2Method.GMail_SMTP)
			{
				GMailOAuth2AppAuthentication(Client);
			} else if (!String.IsNullOrEmpty(_cfg.Password))	
			{
				#if DEBUG
				#else
				try {
				#endif
					if (String.IsNullOrEmpty(_cfg.Domain))
					{
						Client.AuthenticateAsync(_cfg.TechnicalMailbox, _cfg.Password).GetAwaiter().GetResult();
					} else
					{
						Client.AuthenticateAsync(new NetworkCredential(_cfg.TechnicalMailbox, _cfg.Password, _cfg.Domain)).GetAwaiter().GetResult();
					}
				#if DEBUG
				#else
				} catch (Exception ex) {
					if (Client.IsConnected && !Client.Capabilities.HasFlag(SmtpCapabilities.Authentication)) {
						throw new NoticeException(Obecne.ReadGlobalResource.ZmenaTextu("[%Poštovní server pro navázané spojení nepodporuje autentizaci. Buď není autentizace potřeba, pak ponechte parametr Heslo prázdný, nebo není navázané spojení dostatečně bezpečné, pak nastavte SSL, nebo z jiného důvodu.%]"), ex);
					}
					throw ex;
				}
				#endif
			}
			Authenticated = true;
		}
		/// <summary>
		/// Přidání zprávy do fronty (podporované typy zpráv)
		/// </summary>
		/// <param name="message"></param>
		public void AddMessage(Object message)
		{
			if (message is MailKitMessage || message is MimeMessage || message is TMailMessage || message is System.Net.Mail.MailMessage)
			{
				Messages.Add(message);
			}
		}
		/// <summary>
		/// Vytvoření zpráv k odeslání
		/// </summary>
		public void CreateMimeMessages()
		{
			MimeMessages = new List<MimeMessage>();
			foreach (Object message in Messages) {
				MimeMessage mimeMessage = null;

				if (message is MailKitMessage) {
					((MailKitMessage)message).Create();
					((MailKitMessage)message).Sign();
					mimeMessage = ((MailKitMessage)message).MimeMessage;
				} else if (message is MimeMessage) {
					mimeMessage = (MimeMessage)message;
				} else if (message is TMailMessage) {
					MailKitMessage mkMessage = new MailKitMessage((TMailMessage)message);
					mkMessage.Sign();
					mimeMessage = mkMessage.MimeMessage;
				} else if (message is System.Net.Mail.MailMessage) {
					mimeMessage = MimeKit.MimeMessage.CreateFromMailMessage((System.Net.Mail.MailMessage)message);
				}
				if (mimeMessage != null) {
					mimeMessage.MessageId = MimeKit.Utils.MimeUtils.GenerateMessageId();
					mimeMessage.Headers.Add(MimeKit.HeaderId.XMailer, NazevAplikace());
					MimeMessages.Add(mimeMessage);
				}
			}
			MessagesCreated = true;
		}
		/// <summary>
		/// Funkce pro odeslání nastavených zpráv
		/// </summary>
		public void SendMimeMessages()
		{
			foreach (MimeMessage message in MimeMessages) {
				Client.SendAsync(message).GetAwaiter().GetResult();
			}
		}

		private void SendMimeMessagesByGraph()
		{
			MSGraphClient mSGraphClient = new MSGraphClient(_cfg);
			foreach (MimeMessage message in MimeMessages)
			{
				mSGraphClient.SendAsync(message).GetAwaiter().GetResult();
			}
		}

		private void SendMimeMessagesByGMailApi()
		{
			GMailApiClient gMailApiClient = new GMailApiClient(_cfg);
			foreach (MimeMessage message in MimeMessages)
			{
				gMailApiClient.SendAsync(message).GetAwaiter().GetResult();
			}
		}

		/// <summary>
		/// Odeslání vytvořených zpráv
		/// </summary>
		/// <param name="disconect"></param>
		public void Send(Boolean disconect = true)
		{
			if (!MessagesCreated) CreateMimeMessages();
			if (_cfg.OAuthMethod == OAuth2Method.MS_Graph_API)
			{
				SendMimeMessagesByGraph();
				return;
			}
			if (_cfg.OAuthMethod == OAuth2Method.GMail_API)
			{
				SendMimeMessagesByGMailApi();
				return;
			}
			if (!Validated) Validate();
			if (!Connected) Connect();
			if (!Authenticated) Authenticate();
			SendMimeMessages();
			if (disconect && Connected) Disconect();
		}
		/// <summary>
		/// Odpojení poštovního klienta
		/// </summary>
		public void Disconect()
		{
			Client.DisconnectAsync(true).GetAwaiter().GetResult();
			Connected = false;
			Authenticated = false;
		}
		#endregion


		#region Další funkce
		/// <summary>
		/// Vrací hodnotu SecureSocketOptions enumu
		/// </summary>
		/// <param name="option"></param>
		/// <returns></returns>
		public static int GetSSLOptionValue(string option)
		{
			return (int)Enum.Parse(typeof(SecureSocketOptions), option);
		}
		/// <summary>
		/// Generuje seznam hodnot SecureSocketOptions enumu
		/// </summary>
		/// <returns></returns>
		public List<Tuple<int, string>> GetSSLOptions()
		{
			List<Tuple<int, string>> options = new List<Tuple<int, string>>();
			foreach (SecureSocketOptions option in Enum.GetValues(typeof(SecureSocketOptions)))
			{
				options.Add(new Tuple<int, string>((int)option, option.ToString()));
			}
			return options;
		}
		/// <summary>
		/// Vrací seznam podporovaných SSL protokolů (hesel) 
		/// </summary>
		/// <returns></returns>
		public List<Tuple<int, string>> GetSSLProtocols()
		{
			List<Tuple<int, string>> options = new List<Tuple<int, string>>();
			foreach (SslProtocols option in Enum.GetValues(typeof(SslProtocols)))
			{
				options.Add(new Tuple<int, string>((int)option, option.ToString()));
			}
			return options;
		}

		public static SslProtocols? ParseSslProtocols(string sslProtocols)
		{
			SslProtocols? result = null;
			if (!String.IsNullOrEmpty(sslProtocols)) {
				SslProtocols temp;
				Enum.TryParse(String.Join<SslProtocols>(",", sslProtocols.SplitToListEnum<SslProtocols>(new char[] { ',' })), out temp);
				result = temp;
			}
			return result;
		}

		public static String GetDefaultProtocols()
		{
			MailKit.Net.Smtp.SmtpClient Client = new MailKit.Net.Smtp.SmtpClient();
			String sslProtocols = String.Join(",", Enum.GetValues(typeof(SslProtocols)).Cast<SslProtocols>().Where(x => Client.SslProtocols.HasFlag(x)).Select(x => (Int32)(x)));
			return sslProtocols;
		}

		/// <summary>
		/// Vrací hodnotu OAuth2Method enumu
		/// </summary>
		/// <param name="method"></param>
		/// <returns></returns>
		public static int GetOAuthMethodValue(string method)
		{
			try
			{
				return (int)Enum.Parse(typeof(OAuth2Method), method);
			} catch
			{
				return (int)OAuth2Method.Ne;
			}
		}
		/// <summary>
		/// Vrací seznam podporovaných oauth metod
		/// </summary>
		/// <returns></returns>
		public List<Tuple<int, string>> GetOAuthMethods()
		{
			List<Tuple<int, string>> options = new List<Tuple<int, string>>();
			foreach (OAuth2Method option in Enum.GetValues(typeof(OAuth2Method)))
			{
				if (option == OAuth2Method.Ne || option == OAuth2Method.MS_Graph_API) options.Add(new Tuple<int, string>((int)option, option.ToString())); else options.Add(new Tuple<int, string>((int)option, option.ToString() + " (beta)"));
			}
			return options;
		}
		#endregion

		private void AzureOAuth2AppAuthentication(MailKit.Net.Smtp.SmtpClient client)
		{
			if (String.IsNullOrWhiteSpace(_cfg.TechnicalMailbox))
				throw new InvalidOperationException("Chybí technický Microsoft 365 mailbox (Email Uživatel / Email KSPortálu).");

			var token = GetAzureSmtpAccessToken();
			var oauth2 = new SaslMechanismOAuth2(_cfg.TechnicalMailbox, token);
			client.Authenticate(oauth2);
		}

		private string GetAzureSmtpAccessToken()
		{
			ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;

			var app = Microsoft.Identity.Client.ConfidentialClientApplicationBuilder
				.Create(_cfg.OAuthClientId)
				.WithClientSecret(_cfg.OAuthClientSecret)
				.WithAuthority("https://login.microsoftonline.com/" + _cfg.OAuthTenantId, true)
				.Build();

			var result = app.AcquireTokenForClient(new[] { "https://outlook.office365.com/.default" })
				.ExecuteAsync()
				.GetAwaiter()
				.GetResult();

			return result.AccessToken;
		}

		private void GMailOAuth2AppAuthentication(MailKit.Net.Smtp.SmtpClient client)
		{
			var token = GetGMailSmtpAccessToken();
			var oauth2 = new SaslMechanismOAuth2(_cfg.TechnicalMailbox, token);
			client.Authenticate(oauth2);
		}

		private string GetGMailSmtpAccessToken()
		{
			if (String.IsNullOrWhiteSpace(_cfg.TechnicalMailbox))
				throw new InvalidOperationException("Chybí technický Google Workspace účet (Email Uživatel / Email KSPortálu).");
			if (String.IsNullOrWhiteSpace(_cfg.OAuthClientId))
				throw new InvalidOperationException("Chybí service-account email v OAuthClientId.");
			if (String.IsNullOrWhiteSpace(_cfg.OAuthClientSecret))
				throw new InvalidOperationException("Chybí private key service accountu v OAuthClientSecret.");

			var scopes = _cfg.OAuthScopes == null || _cfg.OAuthScopes.Length == 0 || _cfg.OAuthScopes.All(string.IsNullOrWhiteSpace)
				? new[] { "https://mail.google.com/" }
				: _cfg.OAuthScopes.Where(x => !string.IsNullOrWhiteSpace(x)).ToArray();

			ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
			
			var credential = new Google.Apis.Auth.OAuth2.ServiceAccountCredential(
				new Google.Apis.Auth.OAuth2.ServiceAccountCredential.Initializer(_cfg.OAuthClientId)
				{
					Scopes = scopes,
					User = _cfg.TechnicalMailbox
				}.FromPrivateKey(NormalizeGooglePrivateKey(_cfg.OAuthClientSecret)));

			return credential.GetAccessTokenForRequestAsync(null).GetAwaiter().GetResult();
		}

		internal static string NormalizeGooglePrivateKey(string privateKey)
		{
			return privateKey?.Replace("\\n", "\n");
		}

		private SaslMechanism getSaslMechanism(string user, string token)
		{
			if (Client.AuthenticationMechanisms.Contains("OAUTHBEARER"))
			{
				return new SaslMechanismOAuthBearer(user, token);
			} else
			{
				return new SaslMechanismOAuth2(user, token);
			}
		}

		private static String NazevAplikace()
		{
			String result = String.Empty;
			try
			{

				if (Globals.IsWebApp())
				{
					result = "KS Portal";
				} else if (Globals.IsDesktopApp())
				{
					result = "PeltaTix";
				} else if (Globals.IsAS())
				{
					result = "KS AS";
				} else
				{
					FileVersionInfo fi = Process.GetCurrentProcess().MainModule.FileVersionInfo;
					if (fi != null)
					{
						if (!string.IsNullOrWhiteSpace(fi.ProductName))
						{
							result = fi.ProductName;
						}
					}
				}
				result += " " + Globals.Verze;
			} catch (Exception)
			{
			}
			return result;
		}
	}
}
