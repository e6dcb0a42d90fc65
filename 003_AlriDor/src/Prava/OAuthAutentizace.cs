/*
 * Runs an OAuth 2.0 / OpenID Connect authorization-code login and logout for an ASP.NET web
 * application, with every endpoint, client credential and option read from app settings.
 * RedirectToAuthorizationService sends the browser to the authorization endpoint and keeps the
 * optional state, nonce and PKCE code verifier in the session. On the callback, RequestHasResponse
 * detects the reply, and GetUserName runs ReadAuthorizationCode (error check and state check),
 * then GetAccesTokenFromTokenEndpoint, then GetUserNameFromUserInfoEndpoint. The callback must
 * arrive in the same session that started the redirect, because state and the verifier are read
 * from there and then removed. Failures surface as NoticeException with a Czech message, and
 * TempLogging optionally traces each step to a file.
 */
using System;
using System.Web;
using System.Collections.Generic;
using System.Text;
using RestSharp;
using Newtonsoft.Json;
using System.IO;
using System.Web.Configuration;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using AlriDor.Exceptions;
using Microsoft.CSharp.RuntimeBinder;
using Microsoft.IdentityModel.JsonWebTokens;
using Microsoft.IdentityModel.Tokens;
using Newtonsoft.Json.Linq;
using AlriDor.Funkce;

namespace AlriDor.Prava
{
   public class OAuthAutentizace
   {
      /// <summary>
      /// Session slot that carries the PKCE verifier from RedirectToAuthorizationService to
      /// AddCodeVerifier on the callback request.
      /// </summary>
      const string CodeVerifierSessionKey = "oauth_code_verifier";

      public static Boolean IsEnabled
      {
         get
         {
            // ExternalLogin must be exactly one of the two accepted values, compared
            // case-sensitively; a missing setting yields the empty default and disables the login.
            var en = AlriDor.Funkce.AppConfiguration.GetAppSetting<String>("ExternalLogin", string.Empty);
            bool b = en == "OAUTH2" || en == "Selrozo";
            // With no database connection the config check alone decides; with one, the rights
            // flag or one of the listed customers must also apply.
            if (b && Globals.IsDbConected)
            {
               b = Globals.RAActive("EXTERNI_PRIHLASOVANI") || Zakaznik.IsCurrent("JALREBEX_GROUP") || Zakaznik.IsCurrent("SELROZO") || Zakaznik.IsCurrent("SELROZO_SK") || Zakaznik.IsCurrent("BLANKYT") || Zakaznik.IsCurrent("ALRIDOR");
            }

            return b;
         }
      }

      public static Boolean isPostLogoutRequest(HttpRequest Request)
      {
         // Read before the null check, so a missing LogoutEndpoint setting fails here even when
         // there is no referrer.
         var endpoint = AlriDor.Funkce.AppConfiguration.GetRequiredAppSetting<String>("LogoutEndpoint").Trim();
         if (Request.UrlReferrer == null)
         {
            return false;
         }
         // The referrer only has to be a prefix of the configured endpoint, so a referrer "X"
         // matches an endpoint "X/logout", and an exact match is also true.
         if (endpoint.StartsWith(Request.UrlReferrer.OriginalString))
         {
            return true;
         }
         return false;
      }

      public static void RedirectToAuthorizationService(System.Web.HttpResponse Response)
      {
         TempLogging("Url:" + HttpContext.Current.Request.Url.OriginalString);

         //***********************************************
         //Accepted values in web.config and their meaning
         //***********************************************
         // AuthenticationEndpoint: URL of the authorization endpoint that performs user authentication
         // TokenEndpoint: URL of the token endpoint that exchanges the authorization code for an access token
         // UserinfoEndpoint: URL of the userinfo endpoint that returns the user name
         // LogoutEndpoint: URL of the logout endpoint
         // ClientId: client ID of the registered application
         // ClientSecret: client secret of the registered application
         // RedirectUri: redirect URI registered for the application
         // Scope: scopes requested from the user. Scope names should be URL encoded (escaped)
         // ResponseType: Possible values: code,code id_token,code id_token token,id_token,id_token token
         // ResponseMode:fragment,form_post,query


         #region Bulid authorize request
         var authURI = AppConfiguration.GetRequiredAppSetting<string>("AuthenticationEndpoint").Trim();
         // Client ID and redirect URI are escaped below, but scope and response type have spaces
         // turned into '+' and are appended unescaped, so those settings must already be URL-safe.
         var authClientID = AppConfiguration.GetRequiredAppSetting<string>("ClientId").Trim();
         var authScope = AppConfiguration.GetRequiredAppSetting<string>("Scope").Trim().Replace(' ', '+');
         var authRedirectUri = AppConfiguration.GetRequiredAppSetting<string>("RedirectUri").Trim();
         var responseType = AppConfiguration.GetAppSetting<String>("ResponseType", "code")?.Trim().Replace(' ', '+');
         var responseMode = AppConfiguration.GetAppSetting<String>("ResponseMode", "query")?.Trim();

         //Bulid authorize request
         string authRequest = authURI + "?client_id=" + Uri.EscapeDataString(authClientID);

         // Catches a setting that exists but is blank, which the default value in GetAppSetting
         // does not cover.
         authRequest += "&response_type=" + (string.IsNullOrEmpty(responseType) ? "code" : responseType);
         authRequest += "&response_mode=" + (string.IsNullOrEmpty(responseMode) ? "query" : responseMode);
         authRequest += "&redirect_uri=" + Uri.EscapeDataString(authRedirectUri);
         authRequest += "&scope=" + authScope;


         #region State parameter - verification will be made in VerifyState

         var authState = AppConfiguration.GetAppSetting<string>("State", "");

         // State is only sent when the setting is exactly "1"; VerifyState reads the same setting,
         // so both sides agree on whether a state is expected.
         if (authState == "1")
         {
            //Generate state string and save in session variable
            authState = Guid.NewGuid().ToString().Replace("-", string.Empty).ToLower();
            authRequest += "&state=" + authState;
            HttpContext.Current.Session["oauth_state"] = authState;
            // The UTC creation time lets VerifyState reject callbacks older than ten minutes.
            HttpContext.Current.Session["oauth_state_created"] = DateTime.UtcNow;
         }
         #endregion

         #region Nonce parameter
         var authNonce = AppConfiguration.GetAppSetting<string>("Nonce", "");

         // The nonce is generated and stored like the state, under its own session keys.
         if (authNonce == "1")
         {
            //Generate nonce string and save in session variable
            authNonce = Guid.NewGuid().ToString().Replace("-", string.Empty).ToLower();
            authRequest += "&nonce=" + authNonce;
            HttpContext.Current.Session["oauth_nonce"] = authNonce;
            HttpContext.Current.Session["oauth_nonce_created"] = DateTime.UtcNow;
         }
         #endregion

         #region PKCE code challenge
         if (IsCodeChallengeEnabled())
         {
            // The verifier must be in the session before redirecting, because AddCodeVerifier
            // needs it to exchange the code on the callback.
            string codeVerifier = CreateCodeVerifier();
            string codeChallenge = CreateCodeChallenge(codeVerifier);

            HttpContext.Current.Session[CodeVerifierSessionKey] = codeVerifier;
            // The challenge is already base64url, so URL-encoding leaves it unchanged; S256 tells
            // the server to compare the SHA-256 of the later verifier with this value.
            authRequest += "&code_challenge=" + HttpUtility.UrlEncode(codeChallenge) + "&code_challenge_method=S256";
         }
         #endregion

         //Redirect to authorize service
         Response.Redirect(authRequest, false);

         //End initial response to client
         HttpContext.Current.ApplicationInstance.CompleteRequest();
         #endregion
      }

      public static Boolean RequestHasResponse(HttpRequest Request)
      {
         // The HttpRequest indexer looks in the query string and the form, so this works for both
         // query and form_post response modes.
         var returnedCode = Request["code"];
         var returnedError = Request["error"];

         bool rtnval = false;

         // Either a code or an error counts as a reply; an error is reported later by
         // ReadAuthorizationCode.
         if ((returnedCode != null) || (returnedError != null))
         {
            rtnval = true;
         }

         return rtnval;
      }

      public static String ReadAuthorizationCode(HttpRequest Request)
      {
         //Get error parameter (if exists)
         var returnedError = Request["error"];

         //Get error description parameter (if exists)
         var returnedErrorDescription = Request["error_description"];

         // An error reply ends the login with an exception before state is checked or any code is
         // used.
         if (!string.IsNullOrEmpty(returnedError))
         {
            TempLogging("Response Error:" + returnedError + " - " + returnedErrorDescription);

            throw new NoticeException("Ověřovací server vrátil chybu: " + returnedError + " - " + returnedErrorDescription);
         }

         //Get authorization code
         var returnedCode = Request["code"];

         TempLogging("Response Code:" + returnedCode);

         //Validate state        
         VerifyState(Request);

         // Can return null when neither code nor error was present; GetUserName then skips the
         // token exchange.
         return returnedCode;
      }

      public static String GetUserName(HttpRequest Request)
      {
         TempLogging("Url:" + HttpContext.Current.Request.Url.OriginalString);

         String strRetVal = null;
         string authResponse_Code = null;

         //Read authorize parameter that has been set in web.config
         var returnedParameters = AppConfiguration.GetAppSetting<string>("ResponseType", "code").Replace(' ', '+').ToLower().Split('+');

         // Throws on an error reply or a failed state check, so nothing below runs in those cases.
         authResponse_Code = ReadAuthorizationCode(Request);

         // Without a code the method returns null instead of throwing, and the caller has to treat
         // that as a failed login.
         if (!string.IsNullOrEmpty(authResponse_Code))
         {
            //Exchange the authorization code for an access token and read the user name from the userinfo endpoint
            strRetVal = GetUserNameFromUserInfoEndpoint(GetAccesTokenFromTokenEndpoint(authResponse_Code));
         }

         return strRetVal;
      }

      public static void Logout(System.Web.HttpResponse Response)
      {
         //Read logout endpoint from web.config
         var logout_endpoint = AppConfiguration.GetRequiredAppSetting<String>("LogoutEndpoint").Trim();

         // Builds a logout URL with the client ID and, when configured, where the server should
         // send the user afterwards.
         if (!string.IsNullOrEmpty(logout_endpoint))
         {
            var clientId = AppConfiguration.GetRequiredAppSetting<string>("ClientId");
            var logoutRedirectUri = AppConfiguration.GetAppSetting<string>("LogoutRedirectUri", null)?.Trim();
            var logoutUrl = logout_endpoint + "?client_id=" + Uri.EscapeDataString(clientId);

            if (!string.IsNullOrEmpty(logoutRedirectUri))
            {
               logoutUrl += "&post_logout_redirect_uri=" + Uri.EscapeDataString(logoutRedirectUri);
            }

            //Redirect to logout endpoint
            Response.Redirect(logoutUrl);
         }
      }

      public static void TempLogging(String textChyby)
      {
         try
         {
            // Logging runs only when OAuthTempLog is exactly "a"; the file is appended to under
            // the Logs folder of the application base directory.
            if (AlriDor.Funkce.AppConfiguration.GetAppSetting<string>("OAuthTempLog", "") == "a")
            {
               string fileName = "OAUTHTraceLog.txt";
               string Vystupnisoubor = AppDomain.CurrentDomain.BaseDirectory + "Logs\\" + fileName;
               using (StreamWriter outputFile = new StreamWriter(Vystupnisoubor, true))
               {
                  outputFile.WriteLine(DateTime.Now.ToString() + ": " + textChyby);
                  outputFile.Flush();
               }
            }
         }
         catch
         {

         }


      }


      private static bool VerifyState(HttpRequest request)
      {
         #region State parameter verification

         var authState = AlriDor.Funkce.AppConfiguration.GetAppSetting<string>("State", "");

         // With state disabled nothing is checked and the method falls through to return true.
         if (authState == "1")
         {
            string strMessage = "Odeslaná a přijatá hodnota state se neshodují";
            //Retrieve state value from returned authorize response
            var authResponse_State = request["state"];

            //Retrieve state value from session variable
            var authSession_State = HttpContext.Current.Session["oauth_state"] as string;
            var authSession_StateCreated = HttpContext.Current.Session["oauth_state_created"] as DateTime?;

            TempLogging("Session state:" + authSession_State + " Returned state:" + authResponse_State);

            // A null session value is split into two messages: a brand-new session means the
            // browser did not send the session cookie back, otherwise the value is simply missing.
            if (authSession_State == null)
            {
               if (HttpContext.Current.Session.IsNewSession)
               {
                  throw new NoticeException(strMessage + " (browser nevrátil session cookie)");
               }

               throw new NoticeException(strMessage + " (session state je null)");
            }

            // The age check applies only when the timestamp is present; e.g. created at 10:00 UTC
            // and checked at 10:11 is eleven minutes, more than ten, so it throws.
            if (authSession_StateCreated.HasValue && DateTime.UtcNow - authSession_StateCreated.Value > TimeSpan.FromMinutes(10))
            {
               TempLogging("Session state vypršel");
               throw new NoticeException(strMessage + "(session state vypršel)");
            }

            //Compare state using OrdinalCase
            if (authResponse_State != authSession_State)
            {
               throw new NoticeException(strMessage);
            }

            // Removing both keys after a match makes a replayed callback fail with the null-state
            // message.
            HttpContext.Current.Session.Remove("oauth_state");
            HttpContext.Current.Session.Remove("oauth_state_created");
         }
         #endregion

         //Continue to exchange code for tokens
         return true;
      }

      private static String GetAccesTokenFromTokenEndpoint(string authorization_code)
      {
         //Declare string variable to store the tokens
         String strAccessToken = null;

         #region Read Token endpoint from web.config


         var tokenEndpoint = AlriDor.Funkce.AppConfiguration.GetRequiredAppSetting<string>("TokenEndpoint").Trim();

         //Read clientId from web.config        
         var clientId = AlriDor.Funkce.AppConfiguration.GetRequiredAppSetting<string>("ClientId").Trim();

         //Read client secret from web.config
         var clientSecret = AlriDor.Funkce.AppConfiguration.GetAppSetting<String>("ClientSecret", "")?.Trim();

         //Read redirect URI from web.config
         var redirectUri = AlriDor.Funkce.AppConfiguration.GetRequiredAppSetting<string>("RedirectUri").Trim();

         // Spaces are stripped, so a thumbprint pasted with spaces still counts as set for the
         // check below.
         var thumbprint = AlriDor.Funkce.AppConfiguration.GetAppSetting<String>("OauthCertThumbprint", "")?.Replace(" ", "");

         #endregion

         #region Compose Token request

         //Compose token request that will be sent to token endpoint
         string postString = "";


         // Form body built by hand; each value is escaped with Uri.EscapeDataString so '&' or '='
         // inside a value cannot split the body.
         postString += "grant_type=authorization_code" +

            "&client_id=" + Uri.EscapeDataString(clientId) +
            "&code=" + Uri.EscapeDataString(authorization_code);



         // The client secret is added whenever the setting differs from the empty string.
         if (clientSecret != "")
         {
            postString += "&client_secret=" + Uri.EscapeDataString(clientSecret);
         }
         // A certificate thumbprint switches on JWT-bearer client authentication, and this can be
         // sent together with a client secret.
         if (!string.IsNullOrEmpty(thumbprint))
         {
            postString += "&client_assertion_type=urn:ietf:params:oauth:client-assertion-type:jwt-bearer";
            string jwt = GetSignedClientAssertion();
            postString += "&client_assertion=" + Uri.EscapeDataString(jwt);
         }

         // Appends the PKCE verifier when CodeChallenge is "1" and removes it from the session, so
         // each verifier serves one exchange.
         AddCodeVerifier(ref postString);


         postString +=
            "&redirect_uri=" + Uri.EscapeDataString(redirectUri);




         #endregion

         #region Send Token request

         //Call to token endpoint and read access token or authorization code

         var tkClient = new RestClient(tokenEndpoint);
         var tkRequest = new RestRequest(Method.POST);
         tkRequest.AddHeader("content-type", "application/x-www-form-urlencoded");
         // The body goes out as the raw pre-encoded string, not as RestSharp parameters, so
         // RestSharp does not encode it again.
         tkRequest.AddParameter("application/x-www-form-urlencoded", postString, ParameterType.RequestBody);
         IRestResponse tkResponse = tkClient.Execute(tkRequest);

         // An empty body is rejected before the status code is looked at, so even an error status
         // with no body gives this message.
         if (string.IsNullOrEmpty(tkResponse.Content))
         {
            throw new NoticeException("Ověřovací server nevrátil žádná data.");
         }
         // Deserialized without a type, so a JSON object becomes a JObject and SelectToken below
         // is bound at run time.
         dynamic tokenResponse = JsonConvert.DeserializeObject(tkResponse.Content);
         TempLogging("Odpověď serveru:" + tkResponse.StatusCode);


         //Check token endpoint response
         if (tkResponse.StatusCode == HttpStatusCode.OK)
         {
            string access_token = "";

            try
            {
               //Read token response - only interested in access token
               access_token = tokenResponse.SelectToken("access_token").ToString();
            }
            catch (RuntimeBinderException)
            {
               throw new NoticeException("Ověřovací server nevrátil přístupový token.");
            }

            TempLogging("Přidán token");

            strAccessToken = access_token;
         }
         else
         {
            // Any non-200 status is treated as failure; error and error_description are added to
            // the message only when present.
            var error = tokenResponse.SelectToken("error");
            var error_description = tokenResponse.SelectToken("error_description");
            var strMessage = "Ověřovací server vrátil chybu ";
            if (error != null)
            {
               strMessage += error.ToString();
            }
            if (error_description != null)
            {
               strMessage += " - " + error_description.ToString();
            }
            throw new NoticeException(strMessage);
         }
         #endregion

         return strAccessToken;
      }

      private static String GetUserNameFromUserInfoEndpoint(String access_token)
      {

         String strRetVal = null;


         String userInfoEndpoint = AlriDor.Funkce.AppConfiguration.GetRequiredAppSetting<string>("UserinfoEndpoint");
         // OauthUsername is a JSON path passed to SelectToken, so a nested claim can be named with
         // dots, such as "a.b".
         String vlUserinfo = AlriDor.Funkce.AppConfiguration.GetRequiredAppSetting<string>("OauthUsername");

         // Spaces are removed from both settings, so neither the URL nor the path may contain
         // meaningful spaces.
         userInfoEndpoint = userInfoEndpoint.Replace(" ", "");
         vlUserinfo=  vlUserinfo.Replace(" ", "");
         //Call to user endpoint using Bearer access token in the authorization header          

         var uiClient = new RestClient(userInfoEndpoint);
         var uiRequest = new RestRequest(Method.GET);
         uiRequest.AddHeader("content-type", "application/json");
         // The access token from the token endpoint is sent as a Bearer credential; the status
         // code of the reply is not checked.
         uiRequest.AddHeader("authorization", "Bearer " + access_token);
         IRestResponse uiResponse = uiClient.Execute(uiRequest);
         dynamic userinfoResponse = null;
         try
         {
            userinfoResponse = JsonConvert.DeserializeObject(uiResponse.Content);

           
            // A null result, for example from an empty body, causes exactly one more identical
            // request, whose result is used as it is.
            if (userinfoResponse == null)
            {
               userinfoResponse = JsonConvert.DeserializeObject(uiClient.Execute(uiRequest).Content);
            }

            TempLogging("Odpověď po autorizaci: " + userinfoResponse);
         }
         catch
         {
            throw new NoticeException("Ověřovací server nevrátil odpověď.");
         }

         try
         {
            
            // A missing claim makes ToString run on null and throw; that is caught below, so the
            // caller gets null instead of an exception.
            strRetVal = userinfoResponse.SelectToken(vlUserinfo).ToString();

            TempLogging("Jmeno uživatele: " + strRetVal);
         }
         catch
         {
            strRetVal = null;
         }
         return strRetVal;



      }


      #region Signed client assertion


      /// <summary>
      /// Create signed client assertion as a JWT 
      /// </summary>
      /// <returns>Returns JWT as a string and find X509 certificate based on thumbprint from certificate stores</returns>
      protected static string GetSignedClientAssertion()
      {
         //Find certificate based on thumbprint
         X509Certificate2 certificate = null;

         //Find certificate from local machine certificate store 
         X509Store imstore = new X509Store(StoreName.My, StoreLocation.LocalMachine);
         // The store is opened read-only; only the LocalMachine personal store is searched.
         imstore.Open(OpenFlags.ReadOnly);

         var thumbprint = AlriDor.Funkce.AppConfiguration.GetAppSetting<string>("OauthCertThumbprint", "");
         // Certificate thumbprints in the store are upper-case hex, so upper-casing the setting
         // makes it case-insensitive; spaces are not removed here.
         thumbprint = thumbprint.ToUpper();
         foreach (X509Certificate2 c in imstore.Certificates)
         {
            if (c.Thumbprint == thumbprint)
            {
               certificate = c;
               break;
            }
         }

         var oauthCert = AlriDor.Funkce.AppConfiguration.GetAppSetting<string>("OauthCert", "");
         var oauthCertPass = AlriDor.Funkce.AppConfiguration.GetAppSetting<string>("OauthCertKey", "");

         // A certificate file path, opened with the OauthCertKey password, replaces any
         // certificate found in the store.
         if (!string.IsNullOrEmpty(oauthCert))
         {

            certificate = new X509Certificate2(oauthCert, oauthCertPass);
         }

         //Create JWT 
         string tenant = AlriDor.Funkce.AppConfiguration.GetRequiredAppSetting<string>("TenantId");
         // The audience is the v2.0 authority of the tenant named by TenantId, so this assertion
         // is built for that identity platform.
         string aud = $"https://login.microsoftonline.com/{tenant}/v2.0";

         string iss = AlriDor.Funkce.AppConfiguration.GetRequiredAppSetting<string>("ClientId");

         // Issuer and subject are both the client ID, and a fresh GUID in jti makes each assertion
         // unique.
         var claims = new Dictionary<string, object>()
         {
            { "aud", aud },
            { "iss", iss },
            { "jti", Guid.NewGuid().ToString() },
            { "sub", iss }
         };


         var handler = new JsonWebTokenHandler();
         var descriptor = new SecurityTokenDescriptor()
         {
            Claims = claims,
            SigningCredentials = new X509SigningCredentials(certificate)
         };

         // The handler signs the claims with the certificate's private key and returns the compact
         // JWT string.
         return handler.CreateToken(descriptor);



      }
      #endregion

      private static bool IsCodeChallengeEnabled()
      {
         var enabled = AlriDor.Funkce.AppConfiguration.GetAppSetting<string>("CodeChallenge", "0");
         // Only "1" turns PKCE on; the default "0" or any other value leaves it off, both when
         // redirecting and when exchanging the code.
         return enabled == "1";
      }

      private static string CreateCodeVerifier()
      {
         // 32 random bytes give 44 Base64 characters with one '=' of padding; trimming it leaves
         // 43, the minimum length PKCE allows for a verifier.
         byte[] bytes = new byte[32];
         using (var rng = RandomNumberGenerator.Create())
         {
            rng.GetBytes(bytes);
         }

         return Base64UrlEncode(bytes);
      }

      private static string CreateCodeChallenge(string verifier)
      {
         using (var sha256 = SHA256.Create())
         {
            // The verifier is pure base64url text, so ASCII encoding keeps it byte for byte; the
            // 32-byte SHA-256 result also encodes to 43 characters.
            var challengeBytes = sha256.ComputeHash(Encoding.ASCII.GetBytes(verifier));
            return Base64UrlEncode(challengeBytes);
         }
      }

      private static string Base64UrlEncode(byte[] value)
      {
         // Base64url without padding: e.g. bytes FB FF give "+/8=", which becomes "-_8".
         return Convert.ToBase64String(value)
                      .TrimEnd('=')
                      .Replace('+', '-')
                      .Replace('/', '_');
      }

      private static void AddCodeVerifier(ref string parameters)
      {
         var codeVerifier = string.Empty;

         if (IsCodeChallengeEnabled())
         {
            codeVerifier = HttpContext.Current.Session[CodeVerifierSessionKey] as string;

            // A brand-new session with no verifier means the session cookie did not come back,
            // which gets its own message.
            if (HttpContext.Current.Session.IsNewSession && codeVerifier == null)
            {
               throw new NoticeException("Browser nevrátil session cookie");
            }

            if (string.IsNullOrEmpty(codeVerifier))
            {
               throw new NoticeException("V session chybí PKCE code_verifier pro výměnu autorizačního kódu.");
            }

            // Removed before it is appended, so a second exchange in the same session finds no
            // verifier and fails.
            HttpContext.Current.Session.Remove(CodeVerifierSessionKey);
            parameters += "&code_verifier=" + Uri.EscapeDataString(codeVerifier);

         }
      }

      #region Helper functions

      private static void VerifyNonce(string returnedNonce)
      {
      }

      private static void ReadAccessTokenFromAuthorizeResponse(HttpRequest request)
      {
      }

      private static void GetUserNameFromIdToken(HttpRequest Request)
      {
      }

      private static void ValidateIdToken(string jwt)
      {
      }

      private static void LoadRsaPublicKeyFromPemKey(string pemPublicKey)
      {

      }

      private static void LoadRsaPublicKeyFromPemCert(string pemCert)
      {

      }
      #endregion


   }
}
