/*
 * Implements the service-provider side of a SAML 2.0 login. AuthRequest builds one AuthnRequest
 * with a fresh ID, deflates and base64-encodes it, and appends it to the identity provider's
 * endpoint for the HTTP-Redirect binding, asking for the answer by HTTP-POST to the consumer URL.
 * Response decodes the posted SAMLResponse, loads the provider's certificate and answers queries
 * by XPath over the SAML namespaces: the status, signature and time validity as a numeric code
 * with a matching Czech message, the subject NameID and named attributes. These queries are
 * independent: IsValid ignores the status, and the getters do not require validation first.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Security.Cryptography.X509Certificates;
using System.Security.Cryptography.Xml;
using System.Text;
using System.Web;
using System.Xml;

namespace AlriDor.Prava
{
    /// <summary>
    /// SAML2 AuthnRequest poskytovatele sluzby (portalu) pro prihlaseni pres IdP (HTTP-Redirect binding).
    /// </summary>
    public class AuthRequest
    {
        /// <summary>
        /// The leading underscore keeps the ID a valid XML name, since the GUID's hex form may
        /// start with a digit; the ID is fixed per instance, so repeated GetRequest calls reuse it.
        /// </summary>
        private readonly string _id = "_" + Guid.NewGuid().ToString("N");
        private readonly string _issuer;
        private readonly string _assertionConsumerServiceUrl;

        public AuthRequest(string issuer, string assertionConsumerServiceUrl)
        {
            _issuer = issuer;
            _assertionConsumerServiceUrl = assertionConsumerServiceUrl;
        }

        /// <summary>Pozadavek jako XML, zkomprimovany (deflate) a v base64.</summary>
        public string GetRequest()
        {
            // The request is assembled as text, so only the issuer and consumer URL are escaped;
            // the ID and timestamp contain no special characters. IssueInstant is UTC to the
            // second.
            string xml = "<samlp:AuthnRequest xmlns:samlp=\"urn:oasis:names:tc:SAML:2.0:protocol\" xmlns:saml=\"urn:oasis:names:tc:SAML:2.0:assertion\""
                + " ID=\"" + _id + "\" Version=\"2.0\" IssueInstant=\"" + DateTime.UtcNow.ToString("yyyy-MM-ddTHH:mm:ssZ") + "\""
                + " ProtocolBinding=\"urn:oasis:names:tc:SAML:2.0:bindings:HTTP-POST\""
                + " AssertionConsumerServiceURL=\"" + SecurityElement(_assertionConsumerServiceUrl) + "\">"
                + "<saml:Issuer>" + SecurityElement(_issuer) + "</saml:Issuer>"
                + "<samlp:NameIDPolicy Format=\"urn:oasis:names:tc:SAML:1.1:nameid-format:unspecified\" AllowCreate=\"true\"/>"
                + "</samlp:AuthnRequest>";
            using (var output = new MemoryStream())
            {
                // DeflateStream writes raw DEFLATE, the form the Redirect binding expects.
                // leaveOpen keeps output usable after the inner using block disposes the
                // compressor, and that disposal flushes the last block so ToArray sees the whole
                // stream.
                using (var deflate = new DeflateStream(output, CompressionMode.Compress, true))
                {
                    byte[] data = Encoding.UTF8.GetBytes(xml);
                    deflate.Write(data, 0, data.Length);
                }
                return Convert.ToBase64String(output.ToArray());
            }
        }

        /// <summary>Adresa prihlasovaci stranky IdP s pozadavkem (a RelayState, je-li zadan).</summary>
        public string GetRedirectUrl(string samlEndpoint, string relayState)
        {
            // The separator depends on whether the endpoint already has a query string; the base64
            // text is URL-encoded because '+', '/' and '=' have meaning in URLs.
            string url = samlEndpoint + (samlEndpoint.Contains("?") ? "&" : "?") + "SAMLRequest=" + HttpUtility.UrlEncode(GetRequest());
            if (!string.IsNullOrEmpty(relayState))
            {
                url += "&RelayState=" + HttpUtility.UrlEncode(relayState);
            }
            return url;
        }

        /// <summary>
        /// Null becomes an empty string; ampersands, angle brackets, quotes and apostrophes become
        /// entities.
        /// </summary>
        private static string SecurityElement(string text) => System.Security.SecurityElement.Escape(text ?? "");
    }

    /// <summary>
    /// SAML2 odpoved IdP (SAMLResponse z HTTP-POST, base64) overovana certifikatem IdP.
    /// </summary>
    public class Response
    {
        private const string Success = "urn:oasis:names:tc:SAML:2.0:status:Success";
        /// <summary>
        /// Whitespace is preserved because the signature digests cover the exact text, and a null
        /// resolver keeps the document from fetching external resources.
        /// </summary>
        private readonly XmlDocument _xml = new XmlDocument { PreserveWhitespace = true, XmlResolver = null };
        private readonly XmlNamespaceManager _ns;
        private readonly X509Certificate2 _certificate;

        /// <param name="certificate">certifikat IdP (base64 DER nebo PEM)</param>
        /// <param name="responseString">hodnota SAMLResponse (base64)</param>
        public Response(string certificate, string responseString)
        {
            // The PEM markers are removed so that either PEM or bare base64 DER decodes;
            // FromBase64String tolerates the line breaks left between them.
            string der = certificate.Replace("-----BEGIN CERTIFICATE-----", "").Replace("-----END CERTIFICATE-----", "").Trim();
            _certificate = new X509Certificate2(Convert.FromBase64String(der));
            _xml.LoadXml(Encoding.UTF8.GetString(Convert.FromBase64String(responseString)));
            _ns = new XmlNamespaceManager(_xml.NameTable);
            _ns.AddNamespace("samlp", "urn:oasis:names:tc:SAML:2.0:protocol");
            _ns.AddNamespace("saml", "urn:oasis:names:tc:SAML:2.0:assertion");
            _ns.AddNamespace("ds", SignedXml.XmlDsigNamespaceUrl);
        }

        /// <summary>
        /// Null when Status, StatusCode or its Value attribute is absent.
        /// </summary>
        public string GetStatusCode() => _xml.SelectSingleNode("/samlp:Response/samlp:Status/samlp:StatusCode", _ns)?.Attributes["Value"]?.Value;

        public bool IsSuccessful() => GetStatusCode() == Success;

        /// <summary>Text stavu z odpovedi, jinak kod stavu.</summary>
        public string GetStatusMessage(string statusCode)
        {
            string zprava = _xml.SelectSingleNode("/samlp:Response/samlp:Status/samlp:StatusMessage", _ns)?.InnerText;
            // Falls back to the code passed in, not to one read here.
            return string.IsNullOrEmpty(zprava) ? "SAML: " + statusCode : zprava;
        }

        /// <summary>
        /// 0 = platna; 1 = bez podpisu; 2 = podpis neodpovida certifikatu IdP; 3 = vyprsela platnost
        /// (NotOnOrAfter); 4 = jeste neplatna (NotBefore).
        /// </summary>
        public int IsValid()
        {
            // Every ds:Signature anywhere in the document must verify against its parent element
            // with the certificate's key, and the first failure returns 2. Passing true checks
            // only the signature value, not the certificate's chain or usage.
            XmlNodeList podpisy = _xml.SelectNodes("//ds:Signature", _ns);
            if (podpisy.Count == 0)
            {
                return 1;
            }
            foreach (XmlElement podpis in podpisy)
            {
                var signedXml = new SignedXml((XmlElement)podpis.ParentNode);
                signedXml.LoadXml(podpis);
                if (!signedXml.CheckSignature(_certificate, true))
                {
                    return 2;
                }
            }
            // Times come from the first Assertion's Conditions; a missing attribute or element
            // skips that check.
            XmlNode podminky = _xml.SelectSingleNode("//saml:Assertion/saml:Conditions", _ns);
            DateTime ted = DateTime.UtcNow;
            string doKdy = podminky?.Attributes["NotOnOrAfter"]?.Value;
            // NotOnOrAfter is exclusive: at 10:00:00, a response ending at 10:00:00 returns 3.
            if (!string.IsNullOrEmpty(doKdy) && ted >= XmlConvert.ToDateTime(doKdy, XmlDateTimeSerializationMode.Utc))
            {
                return 3;
            }
            string odKdy = podminky?.Attributes["NotBefore"]?.Value;
            // NotBefore allows five minutes of clock skew: a NotBefore of 10:00 is accepted from
            // 09:55 on.
            if (!string.IsNullOrEmpty(odKdy) && ted < XmlConvert.ToDateTime(odKdy, XmlDateTimeSerializationMode.Utc).AddMinutes(-5))
            {
                return 4;
            }
            return 0;
        }

        public string GetValidMessage(int isValid)
        {
            switch (isValid)
            {
                case 0: return "SAML odpověď je platná.";
                case 1: return "SAML odpověď není podepsána.";
                case 2: return "Podpis SAML odpovědi neodpovídá certifikátu poskytovatele identity.";
                case 3: return "Platnost SAML odpovědi vypršela.";
                case 4: return "SAML odpověď ještě není platná.";
                // Codes outside 0 to 4 get a generic message that includes the number.
                default: return "Neplatná SAML odpověď (" + isValid + ").";
            }
        }

        /// <summary>
        /// Text of the first assertion's Subject NameID, or null if there is none.
        /// </summary>
        public string GetNameID() => _xml.SelectSingleNode("//saml:Assertion/saml:Subject/saml:NameID", _ns)?.InnerText;

        /// <summary>Prvni hodnota atributu tvrzeni s danym jmenem, null kdyz neni.</summary>
        public string GetCustomAttribute(string attr)
        {
            // The name sits inside an apostrophe-quoted XPath literal, so apostrophes are removed
            // to keep the expression well formed; only the first AttributeValue is returned.
            return _xml.SelectSingleNode("//saml:Assertion/saml:AttributeStatement/saml:Attribute[@Name='" + attr.Replace("'", "") + "']/saml:AttributeValue", _ns)?.InnerText;
        }
    }
}
