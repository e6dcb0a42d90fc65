/*
 * Drives a BankID document-signing round trip through SignService. The Sign overloads wrap one or
 * several PodpisovyPozadavek requests into a SigningRequest, register an encrypted request object,
 * upload the files and return the URL the user is redirected to. After signing, DownloadFile
 * exchanges the returned code for tokens and fetches each signed document, optionally merging them
 * into one PDF. GenerateSelfSignedCertificate and GetJwks produce the key material whose public
 * JWKS BankID needs. Each call creates its own SignService, so calls share no state.
 */
using Jose;
using RestSharp;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.ServiceModel.Channels;
using System.Web;
using static AlriDor.BankID.BankID;

namespace AlriDor.BankID
{
    public class BankID 
    {
        /// <summary>
        /// Result for one signed document; file holds the downloaded bytes unless DownloadFile
        /// clears them, and document_title is set only in the single-document case.
        /// </summary>
        public class PodepsanySoubor
        {
            public string document_id { get; set; }
            public string document_uri { get; set; }
            public byte[] file { get; set; }
            public string document_title { get; set; }
        }

        /// <summary>
        /// Vrací URL pro přesměrování uživatele na BankID
        /// </summary>
        public static string Sign(PodpisovyPozadavek soubor, string originalUri)
        {
            SigningRequest x = new SigningRequest()
            {
                DocumentObject = new DocumentObject(new DocumentDescriptor(soubor))
            };
            
            Guid tid = Guid.NewGuid();
            SignService sign = new SignService();

            // The async preparation is blocked on synchronously, so the calling thread waits for
            // it. The steps after it run in a fixed order: the claims are encrypted with the
            // downloaded JWKS, then registered, and only then are the files uploaded against the
            // registration response.
            var requestObjectClaims = sign.PrepareRequestObject(tid, x).GetAwaiter().GetResult();
            var jwks = sign.DownloadJWKS();

            var requestObjectJwe = sign.EncryptRequestObjectIntoJWE(jwks, requestObjectClaims);

            RosResponse response = sign.RegisterRequestObject(requestObjectJwe);

            sign.UploadFiles(x, response);
            // The redirect combines the registered request URI with originalUri; DownloadFile
            // later passes its own originalUri to the token exchange.
            string uri = sign.GetAuthorizeRedirectUri(response.RequestUri, originalUri);

            return uri;
        }

        public static string Sign(List<PodpisovyPozadavek> soubory, string originalUri)
        {
            // Same flow as the single-file overload, but all requests go into one DocumentObjects
            // group titled Dokumenty.
            SigningRequest x = new SigningRequest() { DocumentObjects = new DocumentObjects(soubory.Select(p => new DocumentDescriptor(p)).ToArray(), "Dokumenty") };

            Guid tid = Guid.NewGuid();
            SignService sign = new SignService();

            var requestObjectClaims = sign.PrepareRequestObject(tid, x).GetAwaiter().GetResult();
            var jwks = sign.DownloadJWKS();

            var requestObjectJwe = sign.EncryptRequestObjectIntoJWE(jwks, requestObjectClaims);

            RosResponse response = sign.RegisterRequestObject(requestObjectJwe);

            sign.UploadFiles(x, response);
            string uri = sign.GetAuthorizeRedirectUri(response.RequestUri, originalUri);

            return uri;
        }

        /// <summary>
        /// Vrací certifikát v pkcs12 , pomocí kterého se vytvoří .well-known\jwks
        /// </summary>
        public static X509Certificate2 GenerateSelfSignedCertificate()
        {
            return SignService.GenerateCertificate();
        }

        /// <summary>
        /// Vrací JWKS z vygenerovaného certifikátu. V BankID je potřeba uložit na .well-known\jwks
        /// </summary>
        public static String GetJwks(X509Certificate2 cert = null)
        {
            // Without a certificate, the JWKS comes from SignService's own keys; otherwise only
            // the public signing key of cert is exported.
            if(cert == null)
            {
                SignService sign = new SignService();
                return sign.GetJWKS().ToJson();
            }
            return SignService.GetSigningJwkPublic(cert).ToJson();
        }

        /// <summary>
        /// Stáhne soubory z BankID, které prošli podpisem
        /// </summary>
        public static List<PodepsanySoubor> DownloadFile(string code, string originalUri, out byte[] merged, Action<PodepsanySoubor> handleFile, bool vrat_byty)
        {
            SignService sign = new SignService();
            var response = sign.ExchangeCodeForTokens(code, originalUri);

            // If the response has neither documentObject nor documentObjects, merged stays null
            // and the list stays empty.
            merged = null;
            var retVal = new List<PodepsanySoubor>();

            dynamic j = Newtonsoft.Json.Linq.JObject.Parse(response);

            if (j.structured_scope.documentObject != null)
            {
                // jen 1 soubor

                var vysledek = new PodepsanySoubor()
                {
                    document_id = j.structured_scope.documentObject.document_id.ToString(),
                    document_uri = j.structured_scope.documentObject.document_uri.ToString(),
                    document_title = j.structured_scope.documentObject.document_title.ToString()
                };

                retVal.Add(vysledek);
                vysledek.file = sign.DownloadFile(vysledek.document_uri);
                merged = vysledek.file;
                // The callback runs before the bytes may be cleared, so it sees the downloaded
                // file. merged keeps its own reference to the array, so it still holds the bytes
                // when vrat_byty is false.
                handleFile?.Invoke(vysledek);
                if (!vrat_byty)
                    vysledek.file = null;
            }

            else if (j.structured_scope.documentObjects != null)
            {
                List<AlriDor.Dokument.PDF> pdfbocs = new List<AlriDor.Dokument.PDF>();

                int x = 0;
                foreach (var i in j.structured_scope.documentObjects.documents)
                {
                    var vysledek = new PodepsanySoubor()
                    {
                        document_id = i.document_id.ToString(),
                        document_uri = i.document_uri.ToString()
                    };
                    retVal.Add(vysledek);
                    vysledek.file = sign.DownloadFile(vysledek.document_uri);
                    // Only the first five documents go into the merge; with seven signed files, x
                    // runs from 0 to 6, and files six and seven are returned but not merged.
                    if (x < 5)
                        pdfbocs.Add(new AlriDor.Dokument.PDF(vysledek.file));
                    x += 1;

                    handleFile?.Invoke(vysledek);
                   
                    if (!vrat_byty)
                        vysledek.file = null;
                }
                merged = AlriDor.Dokument.PDF.MergePdfDocuments(pdfbocs).Bytes;
            }
            return retVal;

        }
    }
}
