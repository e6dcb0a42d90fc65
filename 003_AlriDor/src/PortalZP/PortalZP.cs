/*
 * Builds, signs and posts an XML submission to a portal gateway and stores the exchange.
 * SendRequestPortalZP is the entry point: it takes the uploaded XML and picks the purpose code
 * from its root element name. CreateRequestXml then wraps the file in a Komunikace document whose
 * Data element SignDataElement signs with a certificate found in the database or by company.
 * SendPortalZPRequest picks the endpoint from the numeric code or the test flag, and
 * SendHttpsPortalZpRequest posts the document as a form field. When the response reports error
 * code "0", the request and the decoded response file are saved as blobs and their ids are
 * returned through ref parameters.
 */
using System;
using System.Data;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Security.Authentication;
using System.Security.Cryptography;
using System.Security.Cryptography.Pkcs;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Threading.Tasks;
using System.Xml.Linq;
using CSSZ;
using AlriDor.Data;

namespace AlriDor.PortalZP
{
    public class PortalZP
    {

        /// <summary>
        /// Only the substrings "HOZ" and "PPPZ" in ucel are accepted, so an empty ucel from
        /// SendRequestPortalZP throws here before any certificate lookup.
        /// </summary>
        public static string CreateRequestXml(string ucel, int idCert, int id_podniku, string zp, string file, string nazevSouboru)
        {
            string RequestType = "";
            if (ucel.Contains("HOZ"))
                RequestType = "hromadné oznámení zaměstnavatele";
            else if (ucel.Contains("PPPZ"))
                RequestType = "přehled o platbě pojistného zaměstnavatele";
            else
                throw new Exception("Neznámý název služby");

            // Fields are not zero-padded and the year has at least three digits. The value is the
            // UnikatniInfo attribute that tells one login text from another.
            string timestamp = DateTime.Now.ToString("d.M.yyy H:m:s");
            string prihlaseni = "Tímto se přihlašuji k Portálu " + zp + ". V rámci tohoto přihlášení předávám podání " + RequestType +
            " v definovaném datovém rozhraní. Po předání tohoto podání a příjmu odpovědi Portálu " + zp + " se z Portálu " + zp + " odhlašuji.";


            //Cert Init
            string certInfo = "";
            X509Certificate2 signingCertificate = new X509Certificate2();
            string sqlCert = string.Format("SELECT otisk, store_name, store_location " +
                                    "FROM certifikaty " +
                                    "WHERE id_certifikatu = {0}", idCert);
            // A nonzero idCert wins over id_podniku. If the certificates table has no matching
            // row, the empty instance created above is the one passed on to signing.
            if (idCert != 0)
            {
                using (IDataReader drCerts = SqlPrikaz.ExecuteReader(sqlCert))
                {
                    if (drCerts.Read())
                    {
                        string certOtisk = GetNullOrData.GetString(drCerts, "otisk", true);
                        string certStoreName = GetNullOrData.GetString(drCerts, "store_name", true);
                        string certStoreLocat = GetNullOrData.GetString(drCerts, "store_location", true);
                        signingCertificate = Cssz.VyberCertifikat(certOtisk, certStoreName, certStoreLocat, ref certInfo);
                    }
                }
            }
            else if (idCert == 0 && id_podniku != 0)
            {
                signingCertificate = Cssz.SelectCert(id_podniku);
            }
            else
            {
                throw new Exception("Není možné vybrat certifikát. Nebyl nalezeno sériové číslo nebo kryptografický otisk.");

            }
            //Node Data

            XElement xeDataNode;
            xeDataNode = new XElement("Data",
                new XAttribute("Typ", "POZADAVEK"),
                new XAttribute("Ucel", ucel),
                new XElement("Prihlaseni", prihlaseni, new XAttribute("UnikatniInfo", timestamp ?? prihlaseni ?? "")));


            // The file is re-encoded as UTF-8 before Base64. In SendRequestPortalZP any leading
            // U+FEFF has already been removed, so the embedded bytes can differ from the uploaded
            // ones.
            if (file != null)
            {
                string s = System.Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes(file));
                xeDataNode.Add(new XElement("Soubor", s, new XAttribute("Jmeno", nazevSouboru), new XAttribute("Format", "BASE64")));
            }

            //Node Podpis
            XElement xePodpisNode = new XElement("Podpis");
            // The empty Podpis element is placed in the tree now. Its value is filled in after
            // signing, and the final serialization picks it up because it is the same element
            // object.
            XDocument xDoc = new XDocument(
            new XDeclaration("1.0", "utf-8", null),
                    new XElement("Komunikace",
                        xeDataNode
                        , xePodpisNode)
            );

            // The signed text is Data serialized without formatting, the same mode used for the
            // whole document on return. This keeps the detached signature over the exact
            // characters the portal receives, so changing either SaveOptions breaks verification.
            string dataElementXml = xeDataNode.ToString(SaveOptions.DisableFormatting);

            string signature = SignDataElement(dataElementXml, signingCertificate);
            xePodpisNode.Value = signature;
            return xDoc.ToString(SaveOptions.DisableFormatting);
        }


        /// <summary>
        /// Each call creates and disposes its own client, limited to TLS 1.2. The console lines
        /// mark which step was reached before a failure.
        /// </summary>
        public static async Task<string> SendHttpsPortalZpRequest(string xml, string url)
        {
            if (string.IsNullOrWhiteSpace(url))
                throw new ArgumentException("url is empty", nameof(url));

            if (xml == null)
                throw new ArgumentNullException(nameof(xml));

            HttpClient httpClient = null;
            FormUrlEncodedContent httpContent = null;
            HttpResponseMessage httpResponse = null;

            try
            {
                Console.WriteLine("1) creating client");
                httpClient = new HttpClient(new HttpClientHandler
                {
                    SslProtocols = System.Security.Authentication.SslProtocols.Tls12
                });

                Console.WriteLine("2) creating form");
                var values = new[]
                {
                    new System.Collections.Generic.KeyValuePair<string,string>("request", xml)
                };
                // The XML is sent URL-encoded in a single form field named "request", not as a raw
                // XML body.
                httpContent = new FormUrlEncodedContent(values);

                Console.WriteLine("3) posting");
                httpResponse = await httpClient.PostAsync(url, httpContent).ConfigureAwait(false);

                Console.WriteLine("4) reading body");
                // The body is read before the status check, but on a non-success status
                // EnsureSuccessStatusCode throws and the body is dropped.
                string responseString = await httpResponse.Content.ReadAsStringAsync().ConfigureAwait(false);

                Console.WriteLine("5) ensure success");
                httpResponse.EnsureSuccessStatusCode();

                return responseString;
            }
            catch (Exception ex)
            {
                Console.WriteLine("FAILED: " + ex.GetType().FullName);
                Console.WriteLine("MSG: " + ex.Message);
                if (ex.InnerException != null)
                {
                    Console.WriteLine("INNER: " + ex.InnerException.GetType().FullName);
                    Console.WriteLine("INNER MSG: " + ex.InnerException.Message);
                }
                // A bare throw keeps the original exception and stack trace after logging the type
                // and message of the outer and inner exceptions.
                throw;
            }
            finally
            {
                httpResponse?.Dispose();
                httpContent?.Dispose();
                httpClient?.Dispose();
            }
        }

        /// <summary>
        /// With test set, the numeric code is ignored and the pilot endpoint is used. Otherwise
        /// only the five listed codes map to a URL and any other code throws.
        /// </summary>
        public static async Task<string> SendPortalZPRequest(string xml, int kodPojistovny, bool test)
        {
            string url = "";
            if (test)
            {
                url = "https://pilot-pzp.asseco.cz/kom_brana.phtml";
            }
            else
            {
                if (kodPojistovny == 201)//VOZP
                {
                    url = "https://portal.vozp.cz/kom_brana.phtml";
                }
                else if (kodPojistovny == 205)//CPZP
                {
                    url = "https://portal.cpzp.cz/kom_brana.phtml";
                }
                else if (kodPojistovny == 207)//OZP
                {
                    url = "https://portal.ozp.cz/kom_brana.phtml";
                }
                else if (kodPojistovny == 209)//ZPS
                {
                    url = "https://portal.zpskoda.cz/kom_brana.phtm";
                }
                else if (kodPojistovny == 213) //RBP
                {
                    url = "https://portal.rbp-zp.cz/kom_brana.phtml";
                }
                else
                {
                    throw new Exception("Nenašel se kód pojišťovny");
                }
            }

            return await SendHttpsPortalZpRequest(xml, url).ConfigureAwait(false);


        }

        /// <summary>
        /// idBlob and idBlobOdpovedi are changed only when the response error code is "0";
        /// otherwise the caller's values stay as they were. The request and the response are also
        /// written to fixed file names in the temp folder, and each call overwrites them.
        /// </summary>
        public static byte[] SendRequestPortalZP(int idCert, int id_podniku, int kodPojistovny, bool test, byte[] file, string nazevSouboru, ref int idBlob, ref int idBlobOdpovedi)
        {
            string zp = "";
            string ucel = "";
            int? idBlobNew = -1;
            int? idBlobOdpovediNew = -1;
            string content = Encoding.UTF8.GetString(file);
            string temp = Path.GetTempPath();
            // A byte order mark decoded into the text appears as U+FEFF. It is removed before
            // parsing, and the stripped text is also what gets embedded in the request.
            if (!string.IsNullOrEmpty(content) && content[0] == '\uFEFF')
            {
                content = content.Substring(1);
            }
            XDocument xDoc = XDocument.Parse(content);
            string ucelDokumentu = xDoc.Root.Name.LocalName;
            // The match is a lowercase substring test on the root element's local name. A root
            // matching neither name leaves ucel empty, and CreateRequestXml then throws.
            if (ucelDokumentu.ToLower().Contains("hromadneoznamenizamestnavatele"))
            {
                ucel = "HOZ.v2";
            }
            else if (ucelDokumentu.ToLower().Contains("prehledplatbyzamestnavatele"))
            {
                ucel = "PPPZ.v2";
            }
            // An unlisted code leaves zp empty. The request is still built, signed and written to
            // temp, and SendPortalZPRequest throws only afterwards.
            if (test == false)
            {
                if (kodPojistovny == 201)//VOZP
                {
                    zp = "VOZP";
                }
                else if (kodPojistovny == 205)//CPZP
                {

                    zp = "CPZP";
                }
                else if (kodPojistovny == 207)//OZP
                {
                    zp = "OZP";
                }
                else if (kodPojistovny == 209)//ZPS
                {
                    zp = "ZPS";
                }
                else if (kodPojistovny == 213) //RBP
                {
                    zp = "RBP";
                }
            }
            else
            {
                zp = "PILOT";
            }


            var xml = CreateRequestXml(ucel, idCert, id_podniku, zp, content, nazevSouboru);
            File.WriteAllBytes(temp + "requestPortalZP.xml", Encoding.UTF8.GetBytes(xml));

            // Task.Run plus GetResult blocks this synchronous method until the async send
            // finishes, and the send's exceptions reach the caller directly.
            string responseXml =
                Task.Run(() => SendPortalZPRequest(xml, kodPojistovny, test)).GetAwaiter().GetResult();

            File.WriteAllBytes(temp + "responsePortalZP.xml", Encoding.UTF8.GetBytes(responseXml));

            XDocument odpovedXDoc = new XDocument();
            try
            {
                odpovedXDoc = XDocument.Parse(responseXml);
            }
            catch (Exception e)
            {
                // A response that is not XML is raised with the raw response text as the exception
                // message.
                throw new Exception(responseXml);
            }
            // aby nehodilo parse exception, když tam nebude žádný obsah
            string errorCode = odpovedXDoc.Root?.Element("Data")?.Attribute("PZP_Chyba")?.Value;
            if (errorCode == "0")
            {
                SqlPrikaz.SaveTextToInfoBlob(ref idBlobNew, null, null, 118, null, null, xml, true, null, null, "xml", true);
                // The saver reports through idBlobNew. -1 (the starting value), 0 and null are all
                // treated as not stored and returned as 0.
                if (idBlobNew.HasValue && idBlobNew != -1 && idBlobNew != 0)
                {
                    idBlob = idBlobNew.Value;
                }
                else
                {
                    idBlob = 0;
                }

            }

            // When Soubor is missing, the fallback text is not valid Base64 because of the '.', so
            // decoding fails and the caller gets "Obsah nenalezen." as the exception message.
            string fileData =
                XDocument.Parse(responseXml).Root?.Element("Data")?.Element("Soubor")?.Value ?? "Obsah nenalezen.";
            byte[] fileByte = null;
            try
            {
                fileByte = System.Convert.FromBase64String(fileData);
            }
            catch (Exception e)
            {
                throw new Exception(fileData);
            }

            // The decoded file is stored with the "htm" extension, but only on error code "0". On
            // other codes it is still returned without being saved.
            if (errorCode == "0")
            {
                SqlPrikaz.SaveByteToInfoBlob(ref idBlobOdpovediNew, null, null, 119, null, null, fileByte, true, null, null, "htm", true);
                if (idBlobOdpovediNew.HasValue && idBlobOdpovediNew != -1 && idBlobOdpovediNew != 0)
                {
                    idBlobOdpovedi = idBlobOdpovediNew.Value;
                }
                else
                {
                    idBlobOdpovedi = 0;
                }

            }
            return fileByte;

        }

       

        /// <summary>
        /// The signature is detached, so the returned value holds no copy of the Data text. The
        /// signer is identified by issuer and serial number, no certificates are embedded, and the
        /// digest is SHA-256. With silent set, a key that needs a user prompt makes
        /// ComputeSignature fail instead of showing a dialog.
        /// </summary>
        public static string SignDataElement(string dataElementXml, X509Certificate2 signingCertificate)
        {
            if (string.IsNullOrEmpty(dataElementXml))
                throw new ArgumentException("Podepisovaný element Data nesmí být prázdný.", nameof(dataElementXml));
            if (signingCertificate == null)
                throw new ArgumentNullException(nameof(signingCertificate));
            if (!signingCertificate.HasPrivateKey)
                throw new ArgumentException("Vybraný certifikát neobsahuje privátní klíč.", nameof(signingCertificate));

            // The encoder writes no BOM and throws on invalid characters such as unpaired
            // surrogates, so the signed bytes are exactly the UTF-8 of the given text.
            byte[] dataBytes = new UTF8Encoding(false, true).GetBytes(dataElementXml);
            var contentInfo = new ContentInfo(dataBytes);
            var signedCms = new SignedCms(contentInfo, detached: true);

            var signer = new CmsSigner(SubjectIdentifierType.IssuerAndSerialNumber, signingCertificate)
            {
                IncludeOption = X509IncludeOption.None,
                DigestAlgorithm = new Oid("2.16.840.1.101.3.4.2.1")
            };
            signedCms.ComputeSignature(signer, silent: true);
            // The DER-encoded CMS structure goes through HashAndCrypto.ConvertDerToPem, and that
            // text becomes the Podpis value.
            return HashAndCrypto.ConvertDerToPem(signedCms.Encode());
        }

        public static string CreateSignatureElement(string dataElementXml, X509Certificate2 signingCertificate)
        {
            string pemPayload = SignDataElement(dataElementXml, signingCertificate);
            // The signature text is wrapped in Podpis tags with a newline on each side, built as a
            // string rather than through XElement.
            return "<Podpis>\n" + pemPayload + "\n</Podpis>";
        }
    }
}
