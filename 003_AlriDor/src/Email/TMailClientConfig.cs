/*
 * Gathers the SMTP transport settings used for sending mail into one object. Values come from a
 * static default set through TMailClientConfigRaw.SetAsDefault, from portal parameters or from AS
 * installation parameters. When UseCloud is true, an encoded cloud profile replaces host, port,
 * credentials and TLS. LoadSettings picks the source by application type, and the converting
 * constructor turns the raw class's plain strings and integers into encodings, enums and a
 * MailAddress. parseAddress validates each sender address and throws NoticeException when it is
 * invalid.
 */
using System;
using System.Net.Mail;
using System.Text;
using System.Security.Authentication;
using System.Web.Caching;
using Newtonsoft.Json.Linq;
using Telerik.Windows.Zip;
using AlriDor.Data;
using AlriDor.Exceptions; 
using AlriDor.Funkce;
using AlriDor.Obecne;
using AlriDor.Extensions;

namespace AlriDor.Email
{
    public class TMailClientConfig
    {
        /// <summary>
        /// Shared default filled by TMailClientConfigRaw.SetAsDefault; LoadSettings copies it only
        /// in the desktop application, and it stays null until that call.
        /// </summary>
        public static TMailClientConfig go_MailSettings;
        public static bool UseCloud
        {
            get
            {
                // Cached under "SMTP_V_CLOUDU"; only when that entry is missing are the parameter
                // and the RAActive check evaluated and the result stored again.
                var c = CacheInfo.GetItemFromCache("SMTP_V_CLOUDU");
                if (c == null)
                {
                    // True only when "SMTP_Cloud" is exactly "a" and the "EMAILY_V_CLOUDU" right
                    // is active; "A", for example, gives false because the comparison is
                    // case-sensitive.
                    c = Funkce.Parametr_cti.Get("SMTP_Cloud") == "a" && Globals.RAActive("EMAILY_V_CLOUDU");
                    CacheInfo.AddItemToCache("SMTP_V_CLOUDU", c, 1d, CacheItemPriority.Normal);
                }
                return (bool)c;
            }
        }
        internal static string cloudJson => "{smtp:\"\",port:,user:\"\",pass:\"\"}";
        internal static string cloudJsonCode => @"XQAAgAD//////////wBhrojig1rBXa/d0Ex8mf85VXAm3h3yFmpNQJSVRKVTPC17W7tT2JnYrC/YF5pi+Et32zJ+EkEKGMWIwf/aAWp4boVwycxwVZR1OdQQ/5B63zjmFtjFgbcWJHrzdxYIIIlWaor72RVXbw3Ssf/y0fgA";

        public TMailClientConfig()
        {
            // Without a database connection nothing is loaded, so every property keeps its default
            // and isConfigured returns false.
            if (Globals.IsDbConected)
            {
                LoadSettings();
            }
        }
        public TMailClientConfig(bool loadSettings)
        {
            if (loadSettings)
            {
                LoadSettings();
            }
        }
        /// <summary>
        /// Converts the plain values of a raw config; Encoding is assigned before ImplicitFrom
        /// because parseAddress uses it for the display name.
        /// </summary>
        public TMailClientConfig(TMailClientConfigRaw raw)
        {
            UseAS = raw.UseAS;
            Host = raw.Host;
            Port = raw.Port;
            User = raw.User;
            Password = raw.Password;
            Domain = raw.Domain;
            UseDefaultCredentials = raw.UseDefaultCredentials;
            UseSsl = raw.UseSsl;
            Encoding = TMailMessage.getEncoding(raw.Encoding);
            // An empty sender leaves ImplicitFrom null; an invalid one makes parseAddress throw
            // NoticeException, so the object is not built.
            if (!string.IsNullOrEmpty(raw.ImplicitFromEmail))
            {
                ImplicitFrom = parseAddress(raw.ImplicitFromEmail, raw.ImplicitFromName, Encoding);
            }
            Timeout = raw.Timeout;
            SslProtocols = AlriDor.Email.MailKitClient.ParseSslProtocols(raw.SslProtocols);
            // The integers are cast to the enums without range checks, so an undefined number is
            // kept as it is.
            SslOptions = (MailKit.Security.SecureSocketOptions)raw.SslOptions;
            OAuthMethod = (OAuth2Method)raw.OAuthMethod;
            OAuthClientId = raw.OAuthClientId;
            OAuthClientSecret = raw.OAuthClientSecret;
            OAuthTenantId = raw.OAuthTenantId;
            // Scopes are separated by semicolons, and a null string gives a null array.
            OAuthScopes = raw.OAuthScopes?.Split(';');
        }

        /// <summary>
        /// A transport counts as configured when a host is set or when sending goes through AS,
        /// even with no host.
        /// </summary>
        public bool isConfigured() 
        {
            if (!string.IsNullOrEmpty(Host)) return true;
            if (UseAS) return true;
            return false;
        }

        public bool UseAS { get; set; }
        public string Host { get; set; }
        public int Port { get; set; }
        public string User { get; set; }
        public string Password { get; set; }
        public string Domain { get; set; }
        public bool UseDefaultCredentials { get; set; }
        public MailAddress ImplicitFrom { get; set; }
        /// <summary>
        /// Falls back to the sender address when User is null, empty or whitespace, and is null if
        /// ImplicitFrom is also null.
        /// </summary>
        public string TechnicalMailbox => string.IsNullOrWhiteSpace(User) ? ImplicitFrom?.Address : User;
        public Encoding Encoding { get; set; }
        public int Timeout { get; set; }
        public bool UseSsl { get; set; }
        public SslProtocols? SslProtocols { get; set; }
        public MailKit.Security.SecureSocketOptions SslOptions { get; set; }
        public OAuth2Method OAuthMethod { get; set; }
        public string OAuthClientId { get; set; }
        public string OAuthClientSecret { get; set; }
        public string OAuthTenantId { get; set; }
        public string[] OAuthScopes { get; set; }
        public string SignCertificatePath { get; set; }
        public string SignCertificatePassword { get; set; }

        public void LoadSettings()
        {
            // In the desktop application the static default from SetAsDefault wins; portal
            // parameters are read only when that default is missing or sets neither a host nor AS.
            if (Globals.IsDesktopApp())
            {
                if (go_MailSettings != null)
                {
                    UseAS = go_MailSettings.UseAS;
                    Host = go_MailSettings.Host;
                    Port = go_MailSettings.Port;
                    User = go_MailSettings.User;
                    Password = go_MailSettings.Password;
                    Domain = go_MailSettings.Domain;
                    UseDefaultCredentials = go_MailSettings.UseDefaultCredentials;
                    UseSsl = go_MailSettings.UseSsl;
                    Encoding = go_MailSettings.Encoding;
                    ImplicitFrom = go_MailSettings.ImplicitFrom;
                    Timeout = go_MailSettings.Timeout;
                    SslProtocols = go_MailSettings.SslProtocols;
                    SslOptions = go_MailSettings.SslOptions;
                    OAuthMethod = go_MailSettings.OAuthMethod;
                    OAuthClientId = go_MailSettings.OAuthClientId;
                    OAuthClientSecret = go_MailSettings.OAuthClientSecret;
                    OAuthTenantId = go_MailSettings.OAuthTenantId;
                    OAuthScopes = go_MailSettings.OAuthScopes;
                }
                if (!isConfigured()) LoadPortalSettings();
            }
            else
            {
                // Outside the desktop application the source is chosen once, either AS
                // installation parameters or portal parameters, with no fallback between them.
                if (Globals.IsAS())
                {
                    LoadASSettings();
                }
                else
                {
                    LoadPortalSettings();
                }
            }
        }

        public void LoadPortalSettings()
        {
            // AS sending is selected when the parameter equals "as"; then no SMTP fields are read,
            // but timeout, encoding and sender still are.
            UseAS = Parametry.ParametrCti("EmailZpusobOdeslani") == "as";
            if (UseCloud)
            {
                setCloudSettings();
            }
            else 
            {
                if (!UseAS)
                {
                    // The parameter holds "host,port"; for example "mailhost,587" gives Host
                    // "mailhost" and Port 587, while a non-numeric port makes Convert.ToInt32
                    // throw FormatException.
                    string[] a = Parametry.ParametrCti<string>("Email SMTP").Split(',');
                    if (a.Length != 0) Host = a[0];
                    if (a.Length > 1) Port = Convert.ToInt32(a[1]);
                    User = Parametry.ParametrCti("Email Uživatel");
                    Password = Parametry.ParametrCti("Email Heslo");
                    UseSsl = Parametry.ParametrCti("Email EnableSSL") == "a";
                    // An option or OAuth name that fails to parse leaves the previous value, which
                    // is the enum default for a fresh object.
                    if (Enum.TryParse(Parametry.ParametrCti("Email SSL Options"), out MailKit.Security.SecureSocketOptions sslOptions))
                    {
                        SslOptions = sslOptions;
                    }
                    SslProtocols = AlriDor.Email.MailKitClient.ParseSslProtocols(Parametry.ParametrCti("Email SSL Protocols"));
                    if (AlriDor.Email.MailKitClient.Oauth2Enabled)
                    {
                        if (Enum.TryParse(Parametry.ParametrCti("Email OAuth"), out OAuth2Method oauthMethod))
                        {
                            OAuthMethod = oauthMethod;
                        }
                        OAuthClientId = Parametry.ParametrCti("Email OAuth ClientId");
                        OAuthClientSecret = Parametry.ParametrCti("Email OAuth ClientSecret");
                        OAuthTenantId = Parametry.ParametrCti("Email OAuth TenantId");
                        OAuthScopes = Parametry.ParametrCti("Email OAuth Scopes").Split(';');
                    }
                    else
                    {
                        // With OAuth2 disabled only the method is reset; the client fields keep
                        // whatever they held.
                        OAuthMethod = OAuth2Method.Ne;
                    }
                }
            }
            // A missing or non-integer "SMTP_Timeout" gives 120000; any integer is taken as it is,
            // with no range check.
            if (int.TryParse(Funkce.Parametr_cti.Get("SMTP_Timeout"), out int result))
            {
                Timeout = result;
            }
            else
            {
                Timeout = 120000;
            }
            string text = Parametry.ParametrCti("Email kódování");
            Encoding = TMailMessage.getEncoding(text);
            // The sender parameter is mandatory and may carry a name after a comma, which the
            // two-argument parseAddress splits off.
            string email = Parametry.PovinnyParametrCti<string>("Email KSPortálu");
            ImplicitFrom = parseAddress(email, Encoding);
            SignCertificatePath = Parametry.ParametrCti("Email Sign Cert");
            SignCertificatePassword = Parametry.ParametrCti("Email Sign Pass");
        }

        public void LoadASSettings()
        {
            // Compared after lowercasing, so both "A" and "a" select AS.
            UseAS = Funkce.Parametr_cti.Get("AS_Instalovan").ToLower() == "a";
            if (UseCloud)
            {
                setCloudSettings();
            }
            else 
            {
                Host = Funkce.Parametr_cti.Get("AS_SMTP");
                Port = Parametr_cti.GetInt32("AS_SMTP_Port");
                User = Parametr_cti.Get("AS_SMTP_User");

                string password = Funkce.Parametr_cti.Get("AS_SMTP_Pass");
                // The stored password goes through CodePassword only when it is non-empty; an
                // empty value leaves Password unchanged.
                if (password.Length > 0)
                {
                    Password = HashAndCrypto.CodePassword(password, 0);
                }

                UseSsl = Funkce.Parametr_cti.Get("AS_SMTP_SSL") == "a";

                if (Enum.TryParse(Parametr_cti.Get("AS_SMTP_SSL_OPS"), out MailKit.Security.SecureSocketOptions sslOptions))
                {
                    SslOptions = sslOptions;
                }
                SslProtocols = AlriDor.Email.MailKitClient.ParseSslProtocols(Parametr_cti.Get("AS_SMTP_SSL_PRS"));
                if (AlriDor.Email.MailKitClient.Oauth2Enabled)
                {
                    if (Enum.TryParse(Parametr_cti.Get("SMTP_OA"), out OAuth2Method oauthMethod))
                    {
                        OAuthMethod = oauthMethod;
                    }
                    OAuthClientId = Parametr_cti.Get("SMTP_OA_CLIENT");
                    OAuthClientSecret = Parametr_cti.Get("SMTP_OA_SECRET");
                    OAuthTenantId = Parametr_cti.Get("SMTP_OA_TENANT");
                    OAuthScopes = Parametr_cti.Get("SMTP_OA_SCOPES").Split(';');
                }
                else
                {
                    OAuthMethod = OAuth2Method.Ne;
                }
            }
            string text = Funkce.Parametr_cti.Get("AS_E_CharSet");
            // Maps the numeric charset code to the name passed to getEncoding: "1" becomes
            // iso-8859-2, "2" becomes 1250, and anything else, including empty, becomes UTF8.
            switch (text)
            {
                case "1":
                    text = "iso-8859-2";
                    break;
                case "2":
                    text = "1250";
                    break;
                default:
                    text = "UTF8";
                    break;
            }
            Encoding = TMailMessage.getEncoding(text);
            // Unlike the portal path, the sender address and name come from separate parameters.
            ImplicitFrom = parseAddress(Funkce.Parametr_cti.Get("AS_E_Odesilatel"), Funkce.Parametr_cti.Get("AS_E_Jmeno"), Encoding);
            if (int.TryParse(Parametr_cti.Get("SMTP_Timeout"), out int timeout))
            {
                Timeout = timeout;
            }
            else
            {
                Timeout = 120000;
            }
        }

        private void setCloudSettings()
        {
            // Expands the LZMA-compressed Base64 payload, passes it through HashAndCrypto.Code and
            // parses the result as JSON; its smtp, port, user and pass fields become the
            // transport.
            dynamic dns = JObject.Parse(HashAndCrypto.Code(cloudJsonCode.UnZipFromBase64(CompressionMethod.Lzma), false, 0));
            Host = dns.smtp;
            Port = dns.port;
            User = dns.user;
            Password = dns.pass;
            // Fields the cloud profile does not use are cleared so that values from an earlier
            // load cannot mix in; Timeout, Encoding and ImplicitFrom are left for the caller to
            // set.
            Domain = null;
            UseSsl = true;
            SslOptions = MailKit.Security.SecureSocketOptions.StartTls;
            SslProtocols = null;
            OAuthMethod = OAuth2Method.Ne;
            OAuthClientId = null;
            OAuthClientSecret = null;
            OAuthTenantId = null;
            OAuthScopes = null;
        }

        public static MailAddress parseAddress(string email, string name, Encoding enc)
        {
            MailAddress mailAddress = null;
            string invalidChars;
            // ValidateEmail takes the address by ref, so the value used below is whatever it
            // leaves there; it also reports offending characters for the error text.
            if (TMailMessage.ValidateEmail(ref email, true, out invalidChars))
            {
                // Without a name the address gets no display name, and enc is not used.
                if (string.IsNullOrEmpty(name))
                {
                    mailAddress = new MailAddress(email);
                }
                else
                {
                    mailAddress = new MailAddress(email, name, enc);
                }
            }
            else
            {
                // The message text goes through ZmenaTextu, and the invalid characters are
                // appended only when ValidateEmail reported some.
                string msg = AlriDor.Obecne.ReadGlobalResource.ZmenaTextu("[%Zadaný řetězec '{0}' neobsahuje platnou emailovou adresu%].", new object[] { email });
                if (!string.IsNullOrEmpty(invalidChars))
                {
                    msg += AlriDor.Obecne.ReadGlobalResource.ZmenaTextu(" [%Neplatné znaky%]: {0}", new object[] { invalidChars });
                }
                throw new NoticeException(msg);
            }
            return mailAddress;
        }

        public static MailAddress parseAddress(string email, Encoding enc)
        {
            // Exactly two comma-separated parts give the address and the name; any other count
            // uses only the first part, so "addr,Name,Extra" keeps "addr" with no name.
            string[] a = email.Split(',');
            if (a.Length == 2)
            {
                return parseAddress(a[0], a[1], enc);
            }
            return parseAddress(a[0], null, enc);
        }
    }

    /// <summary>
    /// Plain data holder exposed through PBProxyClass, with strings and integers in place of enums
    /// and MailAddress; the converting TMailClientConfig constructor interprets them.
    /// </summary>
    [PBProxyClass(DbConnectionNeeded = false, AutoInstantiate = false, AllProperties = true, AllMethods = false, ShowErrors = false)]
    public class TMailClientConfigRaw
    {
        public bool UseAS { get; set; }
        public string Host { get; set; }
        public int Port { get; set; }
        public string User { get; set; }
        public string Password { get; set; }
        public string Domain { get; set; }
        public bool UseDefaultCredentials { get; set; }
        public string ImplicitFromEmail { get; set; }
        public string ImplicitFromName { get; set; }
        public string Encoding { get; set; }
        public int Timeout { get; set; }
        public bool UseSsl { get; set; }
        public string SslProtocols { get; set; }
        /// <summary>
        /// Holds numeric SecureSocketOptions values, and OAuthMethod below likewise holds
        /// OAuth2Method values.
        /// </summary>
        public int SslOptions { get; set; }
        public int OAuthMethod { get; set; }
        public string OAuthClientId { get; set; }
        public string OAuthClientSecret { get; set; }
        public string OAuthTenantId { get; set; }
        public string OAuthScopes { get; set; }
        public string SignCertificatePath { get; set; }
        public string SignCertificatePassword { get; set; }
        [PBProxyMethod]
        public TMailClientConfigRaw()
        {
        }

        /// <summary>
        /// Builds a converted config and stores it as the shared default that LoadSettings uses on
        /// the desktop; if the conversion throws, the earlier default stays in place.
        /// </summary>
        [PBProxyMethod]
        public void SetAsDefault()
        {
            TMailClientConfig.go_MailSettings = new TMailClientConfig(this);
        }
    }
}
