/*
 * Runs a document-signing flow against a BankID OpenID Connect provider. The constructor reads the
 * certificate settings and provider parameters, loads the certificate and fetches the provider's
 * discovery document, filling the shared `_configuration` with the endpoints every later call
 * uses. The method parameters chain together: `PrepareRequestObject` builds claims,
 * `EncryptRequestObjectIntoJWE` turns them and the provider's JWKS into a JWE, and
 * `RegisterRequestObject` posts that JWE and returns the request and upload URIs. `UploadFiles`
 * sends the PDFs and `GetAuthorizeRedirectUri` builds the browser redirect. After the redirect,
 * `ExchangeCodeForTokens` validates the id_token and `DownloadFile` fetches a result.
 * `DocumentDescriptor` reads each PDF's metadata and signature position into the values the claims
 * need.
 */
using DocumentFormat.OpenXml.VariantTypes;
using Itenso.TimePeriod;
using AlriDor.Data;
using AlriDor.Exceptions;
using AlriDor.Funkce;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Net.Http;
using System.Security.Cryptography.X509Certificates;
using System.Security.Cryptography;
using System.IO;
using Jose;
using System.Text;
using System.Net.Http.Headers;
using System.Web;
using AlriDor.Dokument;

namespace AlriDor.BankID
{
    public class SignService
    {
        /// <summary>
        /// Every HTTP call in the class gets its client from this factory under the name
        /// "MyClient".
        /// </summary>
        private readonly CustomHttpClientFactory _httpClientFactory;
        /// <summary>
        /// The EC key of this certificate signs the request object, and its public half is what
        /// GetJWKS publishes. The constructor throws rather than leave it null.
        /// </summary>
        private readonly X509Certificate2 _cert;
        /// <summary>
        /// Shared by all methods. The client ID, secret and all endpoint fields are filled only
        /// when the constructor finds a database.
        /// </summary>
        private Configuration _configuration = new Configuration();


        #region CONSTRUCTOR
        /// <summary>
        /// Does blocking network I/O: the discovery document is fetched synchronously here. Throws
        /// NoticeException when the client ID, the secret or the certificate cannot be obtained.
        /// </summary>
        public SignService()
        {
            _httpClientFactory = new CustomHttpClientFactory();
            _configuration.Certificate = AppConfiguration.GetAppSetting<string>("BankIDCertOtisk", "");
            _configuration.CertificatePass = AppConfiguration.GetAppSetting<string>("BankIDCertKlic", "");
            _configuration.CertificatePath = AppConfiguration.GetAppSetting<string>("BankIDCertCesta", "");

            // A relative path is resolved against the application root through
            // HttpContext.Current, so this needs a live ASP.NET request when the configured path
            // is not rooted.
            if (!Path.IsPathRooted(_configuration.CertificatePath))
            {
                _configuration.CertificatePath = HttpContext.Current.Server.MapPath("~/" + _configuration.CertificatePath);
            }



            // Without a database, the client ID, secret and all endpoints stay null, and only the
            // certificate part below runs.
            if (Globals.Db != null)
            {
                _configuration.ClientID = Parametry.ParametrCti("BankIDClientID");
                // Only the exact value "Sandbox" selects the sandbox discovery document and
                // sandbox secret. Any other value, including an empty one, selects production.
                if (Parametry.ParametrCti("BankIDEnviroment") == "Sandbox")
                {
                    _configuration.WellKnown = "https://oidc.sandbox.bankid.cz/.well-known/openid-configuration";
                    _configuration.ClientSecret = Parametry.ParametrCti("BankIDSandboxSecret");
                }
                else
                {
                    _configuration.WellKnown = "https://oidc.bankid.cz/.well-known/openid-configuration";
                    _configuration.ClientSecret = Parametry.ParametrCti("BankIDClientSecret");
                }

                // Make GET request to well known -> get JwksUri, TokenEndpoint, RosEndpoint and AuthorizationEndpoint.
                dynamic metadataConfigs = JObject.Parse(_httpClientFactory.CreateClient("MyClient").GetStringAsync(_configuration.WellKnown).GetAwaiter().GetResult());
                // These four discovery values feed the rest of the class: JWKS download, token
                // exchange, request-object registration and the authorize redirect.
                _configuration.JwksUri = metadataConfigs.jwks_uri;
                _configuration.TokenEndpoint = metadataConfigs.token_endpoint;
                _configuration.RosEndpoint = metadataConfigs.ros_endpoint;
                _configuration.AauthorizeEndpoint = metadataConfigs.authorize_endpoint;

                // These checks run after the discovery request, so an unreachable provider fails
                // with an HTTP error before a missing parameter is reported.
                if (string.IsNullOrEmpty(_configuration.ClientID))
                {
                    throw new NoticeException("Není vyplněn parametr BankIDClientID");
                }
                if (string.IsNullOrEmpty(_configuration.ClientSecret))
                {
                    throw new NoticeException("Není vyplněn parametr BankIDClientSecret");
                }
            }

            // A value in Certificate takes precedence over the file path. If both are empty, the
            // constructor throws a NoticeException with setup instructions.
            if (!String.IsNullOrEmpty(_configuration.Certificate))
            {
                _cert = HashAndCrypto.GetCertificate(_configuration.Certificate);
            }
            else if (!String.IsNullOrEmpty(_configuration.CertificatePath))
            {
                // EphemeralKeySet keeps the private key in memory instead of persisting it to a
                // key container. Exportable allows the key to be read back out.
                _cert = HashAndCrypto.GetCertificate(_configuration.CertificatePath, _configuration.CertificatePass, X509KeyStorageFlags.MachineKeySet | X509KeyStorageFlags.Exportable | X509KeyStorageFlags.EphemeralKeySet);
            }
            else
            {
                throw new NoticeException(
                    "V konfiguračním souboru web.config není vypnněn BankIDCertOtisk ani BankIDCertCesta. Není možné načíst certifikát. " +
                    "Vygenerujte certifikát, uložte jej nebo nainstalujte a pak v souboru web.config vyplňte " +
                    "v části appSettings parametr BankIDCertCesta (pokud je certifikát uložen na disku) nebo BankIDCertOtisk (pokud je " +
                    "certifikát nainstalován ve Správa certifikátů počítačů mezi Osobními certifikáty)."
                );
            }

            // HashAndCrypto.GetCertificate can yield null when the settings do not lead to a
            // usable certificate, which is reported separately from missing settings.
            if (_cert == null)
            {
                throw new NoticeException(
                    "Pomocí údajů v konfiguračním souboru BankIDCertOtisk, BankIDCertCesta, BankIDCertKlic " +
                    "není možné načíst certifikát. Zkontrolujte zda je soubor na disku odblokován (pravý klik na " +
                    "soubor pfx => Vlastnosti => záložka Obecné => Odblokovat) nebo zda je nainstalovaný certifikát viditelný ve Správě certifikátů počítačů" +
                    " mezi Osobními certifikáty a zda má uživatel 'Authenticated Users' právo přístupu k privátnímu klíči. (Správa certifikátů počítačů => Osobní" +
                    " => pravý klik na certifikát => Všechny úkoly => Spravovat privátní klíče => Přidat: Authenticated Users)");
            }
        }
        #endregion

        #region HIGH LEVEL BUSINESS FUNCTIONS

        /// <summary>
        /// Builds the per-document claims. The hash is SHA-256 over the whole byte array, written
        /// as lowercase hex without dashes, so bytes AB 01 become "AB-01" and then "ab01". Priority
        /// is 0 for a single document and 1-based for envelope members.
        /// </summary>
        private async Task<IDictionary<string, object>> PrepareDocumentClaims(DocumentDescriptor document, int priority)
        {
            using (var sha256 = SHA256.Create())
            {
                using (var ms = new MemoryStream(document.Contents))
                {
                    var hash = sha256.ComputeHash(ms);
                    var creationTime = document.CreationTime;

                    // document_size is the byte length of Contents. The language and the
                    // read-by-end-user flag are the same for every document.
                    var docClaims = new Dictionary<string, object>
                    {
                        ["priority"] = priority,
                        ["document_id"] = document.Id,
                        ["document_hash"] = BitConverter.ToString(hash).Replace("-", "").ToLower(),
                        ["hash_alg"] = "2.16.840.1.101.3.4.2.1", //SHA256
                        ["document_title"] = document.Title,
                        ["document_subject"] = document.Subject,
                        ["document_language"] = "cs.CZ",
                        ["document_created"] = creationTime,
                        ["document_author"] = document.Author,
                        ["document_pages"] = document.Pages,
                        ["document_size"] = document.Contents.Length,
                        ["document_read_by_enduser"] = true
                    };
                    // sign_field is included only when _setUp found a form field matching the
                    // signature mark.
                    if (!string.IsNullOrEmpty(document.SignField))
                    {
                        docClaims.Add("sign_field", document.SignField);
                    }

                    // sign_area is included only when a page was resolved. Width maps to x-dist
                    // and height to y-dist.
                    if (document.SignPage.HasValue)
                    {
                        docClaims.Add("sign_area",
                            new Dictionary<string, object>
                            {
                                ["page"] = document.SignPage,
                                ["x-coordinate"] = document.SignX,
                                ["y-coordinate"] = document.SignY,
                                ["x-dist"] = document.SignWidth,
                                ["y-dist"] = document.SignHeight
                            });
                    }

                    return docClaims;
                }
            }
        }
        /// <summary>
        /// The same transaction GUID string is used as txn, nonce and state. signObject always
        /// carries an empty fields list. If the request sets both the single document and the
        /// envelope, both keys appear.
        /// </summary>
        public async Task<IDictionary<string, object>> PrepareRequestObject(Guid txId, SigningRequest request)
        {
            var structuredScopeClaims = new Dictionary<string, object>
            {
                ["signObject"] = new Dictionary<string, object>
                {
                    ["fields"] = new List<object>()
                }
            };
            if (request.DocumentObject != null)
            {
                structuredScopeClaims["documentObject"] = await PrepareDocumentClaims(request.DocumentObject.Document, 0);
            }
            if (request.DocumentObjects != null)
            {
                // Task.WhenAll keeps input order, and index i yields priority i + 1, so an
                // envelope of three documents gets priorities 1, 2 and 3.
                structuredScopeClaims["documentObjects"] = new Dictionary<string, object>
                {
                    ["envelope_name"] = request.DocumentObjects.EnvelopeName,
                    ["documents"] = await Task.WhenAll(request.DocumentObjects.Documents.Select(async (x, i) => await PrepareDocumentClaims(x, i + 1)).ToArray()
)
                };
            }

            // max_age is in seconds, so 3600 is one hour.
            var requestObjectClaims = new Dictionary<string, object>
            {
                ["txn"] = txId.ToString(),
                ["client_id"] = _configuration.ClientID,
                ["nonce"] = txId.ToString(),
                ["state"] = txId.ToString(),
                ["max_age"] = 3600,
                ["response_type"] = "code",
                ["scope"] = "openid",
                ["structured_scope"] = structuredScopeClaims
            };
            return requestObjectClaims;
        }

        #endregion

        #region DOWNLOAD JWKS FROM JWKS URI

        /// <summary>
        /// Downloads the provider's key set on every call, with no caching. JwksUri is null if the
        /// constructor skipped the discovery request.
        /// </summary>
        public JwkSet DownloadJWKS()
        {
            return JwkSet.FromJson(_httpClientFactory.CreateClient("MyClient").GetStringAsync(_configuration.JwksUri).GetAwaiter().GetResult(), null);
        }

        #endregion

        #region GENERATE JWKS

        /// <summary>
        /// Static and independent of the loaded certificate. It creates a self-signed P-256
        /// certificate signed with SHA-512. The validity starts one day back so the certificate is
        /// usable at once even with small clock differences, and it runs ten years ahead.
        /// </summary>
        public static X509Certificate2 GenerateCertificate()
        {
            // Algorithm nist-p-256 is mapped to System.Security.Cryptography.ECCurve.NamedCurves.nistP256 (1.2.840.10045.3.1.7 is OID form of nist-p-256).

            string curveOid = "1.2.840.10045.3.1.7";
            string subjectName = "KS-Self-Signed-Cert";
            var ecDsa = ECDsa.Create(ECCurve.CreateFromValue(curveOid));
            var req = new CertificateRequest("CN=" + subjectName, ecDsa, HashAlgorithmName.SHA512);
            req.CertificateExtensions.Add(new X509KeyUsageExtension(X509KeyUsageFlags.DataEncipherment, true));
            return req.CreateSelfSigned(DateTimeOffset.Now.AddDays(-1), DateTimeOffset.Now.AddYears(10));
        }



        /// <summary>
        /// Returns a set holding only the public key built by GetSigningJwkPublic.
        /// </summary>
        public JwkSet GetJWKS()
        {
            return new JwkSet(new Jwk[] { GetSigningJwkPublic() });
        }

        /// <summary>
        /// The dictionary form of the same set, ready to be serialized as JSON.
        /// </summary>
        public IDictionary<string, object> GetJwksDictionarry()
        {
            var jwks = GetJWKS();
            var jwksDictionary = jwks.ToDictionary();
            return jwksDictionary;
        }

        /// <summary>
        /// Builds the public JWK from the certificate. The key must be ECDsaCng, otherwise this
        /// throws. The curve gives alg, so P-256 becomes ES256 and P-521 becomes ES512. The CNG key
        /// usage gives use. kid is always "key1".
        /// </summary>
        internal Jwk GetSigningJwkPublic()
        {
            

            // Get the ECDsa public key
            var ecDsa = _cert.GetECDsaPublicKey();
            if (ecDsa == null)
            {
                throw new InvalidOperationException("Z certifáku nemůže být získán veřejný klíč.");
            }

            // Convert ECDsa to Jwk
            Jwk jwk = new Jwk(ecDsa, false);

            // Cast ECDsa to ECDsaCng to access the Key property
            if (ecDsa is ECDsaCng ecDsaCng)
            {
                // Determine the 'alg' value based on the curve
                CngAlgorithm cngAlgo = ecDsaCng.Key.Algorithm;
                string algValue;
                if (cngAlgo == CngAlgorithm.ECDsaP256)
                    algValue = "ES256"; // P-256 curve
                else if (cngAlgo == CngAlgorithm.ECDsaP384)
                    algValue = "ES384"; // P-384 curve
                else if (cngAlgo == CngAlgorithm.ECDsaP521)
                    algValue = "ES512"; // P-521 curve
                else
                    throw new InvalidOperationException($"Nepodporovaný CngAlgorithm: {cngAlgo}");

                // Determine the 'use' value based on the key usage
                CngKeyUsages keyUsage = ecDsaCng.Key.KeyUsage;
                string useValue;
                // Only these three usages are accepted. AllUsages is published as a signing key,
                // the same as Signing.
                switch (keyUsage)
                {
                    case CngKeyUsages.Signing:
                        useValue = "sig"; // Signature
                        break;
                    case CngKeyUsages.Decryption:
                        useValue = "enc"; // Encryption
                        break;
                    case CngKeyUsages.AllUsages:
                        useValue = "sig"; // Assuming signing as default for AllUsages
                        break;
                    default:
                        throw new InvalidOperationException($"Nepodporovaný CngKeyUsage: {keyUsage}");
                }

                // Assign additional JWT headers
                jwk.KeyId = "key1";
                jwk.Alg = algValue;   // Set the 'alg' value
                jwk.Use = useValue;   // Set the 'use' value
            }
            else
            {
                throw new InvalidOperationException("Veřejný klíč není typu ECDsaCng.");
            }

            // Return the Jwk
            return jwk;
        }

        /// <summary>
        /// Static variant for an arbitrary certificate. It sets kid "key1" but no alg or use, and
        /// wraps the single key in a set.
        /// </summary>
        public static JwkSet GetSigningJwkPublic(X509Certificate2 cert)
        {
            Jwk jwk = new Jwk(cert.GetECDsaPublicKey(), false);
            jwk.KeyId = "key1";
            var jwks = new JwkSet(new Jwk[] { jwk });
            return jwks;
        }

        /// <summary>
        /// Yields null when the certificate has no ECDSA private key.
        /// </summary>
        internal ECDsa GetSigningKeyPrivate()
        {
            return _cert.GetECDsaPrivateKey();
        }

        #endregion

        #region JWE - ENCRYPT & DECRYPT

        /// <summary>
        /// Produces two layers. The claims are first signed as a JWS with ES256 using the
        /// certificate's private key. That compact JWS is then encrypted into a compact JWE with
        /// RSA-OAEP-256 and A256GCM for the provider's encryption key. The kid header names the key
        /// used.
        /// </summary>
        public string EncryptRequestObjectIntoJWE(JwkSet jwks, IDictionary<string, object> requestObject)
        {
            var _signKey = GetSigningKeyPrivate();

            // Create instance of JsonMapper, otherwise it throws error
            // that default instance mapper is !=null
            var jwtInternalSettings = new JwtSettings
            {
                JsonMapper = new MyJsonMapper()
            };
            var requestObjectAsSignedJwt = JWT.Encode(requestObject, _signKey, JwsAlgorithm.ES256, null, jwtInternalSettings);

            // First picks the earliest key marked "enc" and throws InvalidOperationException when
            // the set has none.
            var encKey = jwks.Keys.First(x => x.Use == "enc");
            var jweBytes = JWT.EncodeBytes(
                Encoding.ASCII.GetBytes(requestObjectAsSignedJwt), 
                encKey, 
                JweAlgorithm.RSA_OAEP_256,
                JweEncryption.A256GCM,
                null, 
                new Dictionary<string, object>{ { "kid", encKey.KeyId } }
            );

            return jweBytes;
        }

        #endregion

        #region REGISTER, UPLOAD & EXCHANGE

        /// <summary>
        /// Posts the JWE as the request body with media type application/jwe. A success body
        /// becomes a RosResponse. Any other status throws an Exception that carries the status code
        /// and the response body.
        /// </summary>
        public RosResponse RegisterRequestObject(string jwe)
        {
            // Create and send POST request.

            string uri = _configuration.RosEndpoint;
            HttpClient httpClient = _httpClientFactory.CreateClient("MyClient");

            var jweContent = new StringContent(jwe, Encoding.Default, "application/jwe");
            var response = httpClient.PostAsync(uri, jweContent).GetAwaiter().GetResult();

            if (response.IsSuccessStatusCode)
            {
                var content = response.Content.ReadAsStringAsync();
                return JsonConvert.DeserializeObject<RosResponse>(content.GetAwaiter().GetResult());
            }
            else
            {
                var errorContent = response.Content.ReadAsStringAsync().GetAwaiter().GetResult();
                throw new Exception("StatusCode: " + response.StatusCode.ToString() + " Content:" + errorContent);
            }
        }

        /// <summary>
        /// Sends one multipart part named "file" with the fixed filename "doc.pdf" and type
        /// application/pdf. A non-success status throws with the status and body.
        /// </summary>
        public void UploadFile(Uri url, byte[] file)
        {
            HttpClient httpClient = _httpClientFactory.CreateClient("MyClient");

            MultipartFormDataContent form = new MultipartFormDataContent();
            HttpContent content = new ByteArrayContent(file);
            content.Headers.ContentType = new MediaTypeHeaderValue("application/pdf");

            form.Add(content, "file", "doc.pdf");

            var response = httpClient.PostAsync(url, form).GetAwaiter().GetResult();
            if (!response.IsSuccessStatusCode)
            {
                var errorContent = response.Content.ReadAsStringAsync().GetAwaiter().GetResult();
                throw new Exception("StatusCode: " + response.StatusCode.ToString() + " Content:" + errorContent);
            }
        }

        /// <summary>
        /// A single document goes to upload_uri. Envelope documents go to upload_uris looked up by
        /// each document's Id, taken from its documentId PDF metadata. The dictionary indexer
        /// throws KeyNotFoundException for an absent Id, while the null check covers only an Id
        /// whose value is null.
        /// </summary>
        public void UploadFiles(SigningRequest request, RosResponse ros)
        {
            if (request.DocumentObject != null)
            {
                if (ros.UploadUri == null)
                {
                    throw new InvalidOperationException();
                }
                UploadFile(new Uri(ros.UploadUri), request.DocumentObject.Document.Contents);
            }
            if (request.DocumentObjects != null)
            {
                if (ros.UploadUris == null)
                {
                    throw new InvalidOperationException();
                }
                foreach (var document in request.DocumentObjects.Documents)
                {
                    var url = ros.UploadUris[document.Id];
                    if (url == null)
                    {
                        throw new InvalidOperationException();
                    }
                    UploadFile(new Uri(url), document.Contents);
                }
            }

        }

        /// <summary>
        /// Exchanges the authorization code at the token endpoint, sending client credentials in
        /// the form body. redirect_uri must equal the one used in the authorize redirect. The
        /// id_token's kid selects a key from a freshly downloaded JWKS, and JWT.Decode verifies the
        /// signature and returns the payload JSON. The access token is not used.
        /// </summary>
        public string ExchangeCodeForTokens(string code, string originalRedirectUri)
        {
            var httpClient = _httpClientFactory.CreateClient("MyClient");

            var tokenPostParameters = new Dictionary<string, string>
            {
                ["code"] = code,
                ["grant_type"] = "authorization_code",
                ["client_id"] = _configuration.ClientID,
                ["client_secret"] = _configuration.ClientSecret,
                ["redirect_uri"] = originalRedirectUri
            };
            var content = new FormUrlEncodedContent(tokenPostParameters.ToList());

            var tokenResponse = httpClient.PostAsync(_configuration.TokenEndpoint, content).GetAwaiter().GetResult();
            if (!tokenResponse.IsSuccessStatusCode)
            {
                var errorContent = tokenResponse.Content.ReadAsStringAsync().GetAwaiter().GetResult();
                throw new Exception("StatusCode: " + tokenResponse.StatusCode.ToString() + " Content:" + errorContent);
            }
            var tokens = JsonConvert.DeserializeObject<Tokens>(tokenResponse.Content.ReadAsStringAsync().GetAwaiter().GetResult());

            var headers = Jose.JWT.Headers(tokens.IdToken, null);

            var jwks = this.DownloadJWKS();
            // First throws InvalidOperationException when no provider key has the token's kid.
            var jwkKey = jwks.Keys.First(x => x.KeyId == headers["kid"].ToString());

            JwsAlgorithm alg;
            // The header alg must name a JwsAlgorithm member and suit the chosen key. "ES256" with
            // an EC key passes, while "HS256" or "none" parse but are rejected by
            // IsSignatureAlgorithmForKey.
            if (!Enum.TryParse(headers["alg"].ToString(), out alg) || !IsSignatureAlgorithmForKey(alg, jwkKey))
            {
                throw new Exception("Nepodporovaný algoritmus podpisu id_token: " + headers["alg"]);
            }

            // Create instance of JsonMapper, otherwise it throws error
            // that default instace mapper is !=null
            var jwtInternalSettings = new JwtSettings
            {
                JsonMapper = new MyJsonMapper()
            };

            var jwtSignatureValidation = JWT.Decode(tokens.IdToken, jwkKey, alg, jwtInternalSettings);
            return jwtSignatureValidation;
        }

        /// <summary>
        /// A key that declares alg must match it exactly, and the key type must fit the family. A
        /// key with Alg "RS256" fails for ES256, and a key with no Alg and Kty "EC" passes for
        /// ES384. Every other algorithm, including HMAC ones, returns false.
        /// </summary>
        private static bool IsSignatureAlgorithmForKey(JwsAlgorithm alg, Jwk key)
        {
            if (!string.IsNullOrEmpty(key.Alg) && key.Alg != alg.ToString())
            {
                return false;
            }
            switch (alg)
            {
                case JwsAlgorithm.RS256:
                case JwsAlgorithm.RS384:
                case JwsAlgorithm.RS512:
                case JwsAlgorithm.PS256:
                case JwsAlgorithm.PS384:
                case JwsAlgorithm.PS512:
                    return key.Kty == "RSA";
                case JwsAlgorithm.ES256:
                case JwsAlgorithm.ES384:
                case JwsAlgorithm.ES512:
                    return key.Kty == "EC";
                default:
                    return false;
            }
        }

        #endregion

        #region DOWNLOAD FILE

        /// <summary>
        /// Blocking GET of the raw bytes. GetByteArrayAsync throws HttpRequestException on a
        /// non-success status.
        /// </summary>
        public byte[] DownloadFile(string downloadUri)
        {
            byte[] result = _httpClientFactory.CreateClient("MyClient").GetByteArrayAsync(downloadUri).GetAwaiter().GetResult();
            return result;
        }

        #endregion

        #region BUILD AUTORIZE URI

        /// <summary>
        /// Appends request_uri and redirect_uri to the authorize endpoint taken from discovery.
        /// callbackUri should be the same value later passed to ExchangeCodeForTokens.
        /// </summary>
        public string GetAuthorizeRedirectUri(string requestUri, string callbackUri)
        {
            var queryToAdd = new Dictionary<string, string>
            {
                ["request_uri"] = requestUri,
                ["redirect_uri"] = callbackUri
            };
            var redirectUri = AlriDor.BankID.QueryStringHelper.AddQueryString(_configuration.AauthorizeEndpoint, queryToAdd);
            return redirectUri;
        }

        #endregion
    }


    /// <summary>
    /// Plain settings bag. The constructor of SignService fills it, and no other code here writes
    /// it.
    /// </summary>
    public class Configuration
    {
        public string ClientID { get; set; }

        public string ClientSecret { get; set; }

        public string WellKnown { get; set; }

        public string JwksUri { get; set; }

        public string TokenEndpoint { get; set; }

        public string RosEndpoint { get; set; }

        public string AauthorizeEndpoint { get; set; }

        /// <summary>
        /// Certificate is passed alone to HashAndCrypto.GetCertificate, while CertificatePath is
        /// used together with CertificatePass.
        /// </summary>
        public string Certificate { get; set; }

        public string CertificatePath { get; set; }
        public string CertificatePass { get; set; }
    }

    /// <summary>
    /// Token endpoint response. Only IdToken is read.
    /// </summary>
    public class Tokens
    {
        [JsonProperty("id_token")]
        public string IdToken { get; set; }

        [JsonProperty("access_token")]
        public string AccessToken { get; set; }
    }

    /// <summary>
    /// Registration response. UploadUri serves a single document, UploadUris maps document Ids to
    /// upload addresses for an envelope, and RequestUri is the value for the authorize redirect's
    /// request_uri.
    /// </summary>
    public class RosResponse
    {
        [JsonProperty("request_uri")]
        public string RequestUri { get; set; }

        [JsonProperty("upload_uri")]
        public string UploadUri { get; set; }

        [JsonProperty("upload_uris")]
        public Dictionary<string, string> UploadUris { get; set; }

        [JsonProperty("exp")]
        public long? Exp { get; set; }
    }


    /// <summary>
    /// Holds the PDF bytes and the metadata sent as document claims. Construction opens the PDF and
    /// throws InvalidOperationException when the documentId custom metadata is missing or empty.
    /// </summary>
    public class DocumentDescriptor
    {
        public DocumentDescriptor(PodpisovyPozadavek pozadavek)
        {
            this.Contents = pozadavek.File;
            AlriDor.Dokument.PDF dokument = new AlriDor.Dokument.PDF(this.Contents);

            _setUp(dokument,pozadavek);
        }
        public byte[] Contents { get; private set; }

        public string Id { get; private set; }

        public string Title { get; private set; }

        public string Subject { get; private set; }

        public string Author { get; private set; }

        public int Pages { get; private set; }

        public DateTime CreationTime { get; private set; }
        public string SignField { get; private set; }
        public int? SignPage { get; private set; }
        public float SignX { get; private set; }
        public float SignY { get; private set; }
        public float SignHeight { get; private set; }
        public float SignWidth { get; private set; }

        /// <summary>
        /// Reads the required documentId, then title, subject, author, page count and creation
        /// time, and finally the signature placement. A signature mark takes precedence over an
        /// explicit page and position.
        /// </summary>
        private void _setUp(AlriDor.Dokument.PDF pdf, PodpisovyPozadavek pozadavek)
        {
            //Načti metadata
            Syncfusion.Pdf.CustomMetadata cm = pdf.Dokument.DocumentInformation.CustomMetadata;
            if (cm.ContainsKey("documentId"))
            {
                this.Id = cm["documentId"];
                if (string.IsNullOrEmpty(this.Id))
                {
                    throw new InvalidOperationException("Unable to read documentId metadata from pdf");
                }
            }
            else
            {
                throw new InvalidOperationException("Metadata neobsahují documentId");
            }

            //Načti properties
            this.Title = pdf.Dokument.DocumentInformation.Title;
            this.Subject = pdf.Dokument.DocumentInformation.Subject;
            this.Author = pdf.Dokument.DocumentInformation.Author;

            this.Pages = pdf.GetPageCount();
            this.CreationTime = pdf.GetCreationTime();

            // When a mark is given, the explicit Page and Position are ignored even if the mark is
            // not found in the PDF.
            if (!string.IsNullOrEmpty(pozadavek.SignMark))
            {
                // Braces are stripped only for the field-name prefix match, so "{S1}" matches a
                // field starting with "S1". GetPozicePodpisu still receives the mark unchanged.
                var signField = pdf.FieldKeys.FirstOrDefault(x => x.StartsWith(pozadavek.SignMark.Replace("{", "").Replace("}", "")));
                if (!(string.IsNullOrEmpty(signField)))
                {
                    this.SignField = signField;
                }

                var sign = pdf.GetPozicePodpisu(pozadavek.SignMark);

                if (sign != null)
                {

                    this.SignPage = sign.Strana;
                    this.SignX = sign.Pozice.X;
                    this.SignY = sign.Pozice.Y;
                    this.SignWidth = sign.Pozice.Width;
                    this.SignHeight = sign.Pozice.Height;
                }
            }
            else if (pozadavek.Page != null)
            {
                if (pozadavek.Position != null)
                {


                    this.SignPage = pozadavek.Page;
                    this.SignX = pozadavek.Position.Value.X;
                    this.SignY = pozadavek.Position.Value.Y;
                    this.SignWidth = pozadavek.Position.Value.Width;
                    this.SignHeight = pozadavek.Position.Value.Height;
                }
            }
        }
    }

    /// <summary>
    /// An envelope of documents. Array order decides each document's priority in
    /// PrepareRequestObject, and the Ids must match the keys of RosResponse.UploadUris.
    /// </summary>
    public class DocumentObjects
    {
        public DocumentDescriptor[] Documents { get; private set; }
        public string EnvelopeName { get; private set; }

        public DocumentObjects(DocumentDescriptor[] documents, string envelopeName)
        {
            this.Documents = documents;
            this.EnvelopeName = envelopeName;
        }
    }
}
