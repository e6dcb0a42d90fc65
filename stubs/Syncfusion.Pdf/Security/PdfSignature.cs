// Stand-in for Syncfusion.Pdf.Security.PdfSignature: signs an existing signature field of a loaded PDF.
// When the document is saved, the field gets its appearance (drawn with PDFsharp) and a signature dictionary
// whose /Contents holds a detached CMS (CAdES: with the signing-certificate-v2 attribute) over the /ByteRange,
// made with System.Security.Cryptography.Pkcs; with a TimeStampServer the signature gets an RFC 3161 token,
// and with EnableLtv the document gets a /DSS with the certificate chain, which the CMS carries as well.
using System;
using System.Formats.Asn1;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Reflection;
using System.Security.Cryptography;
using System.Security.Cryptography.Pkcs;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using PdfSharp.Drawing;
using PdfSharp.Pdf;
using PdfSharp.Pdf.Advanced;
using Syncfusion.Pdf.Interactive;
using Syncfusion.Pdf.Parsing;

namespace Syncfusion.Pdf.Security
{
    using PdfDocument = PdfSharp.Pdf.PdfDocument;

    public class PdfSignature
    {
        private const int ContentsSize = 16384;
        private const string ByteRangePlaceholder = "[0 0000000000 0000000000 0000000000]";
        private static readonly string ContentsPlaceholder = "<" + new string('0', ContentsSize * 2) + ">";

        private readonly PdfLoadedDocument _document;
        private readonly PdfPageBase _page;
        private readonly PdfCertificate _certificate;
        private readonly string _signatureName;
        private PdfLoadedField _field;
        private readonly DateTime _signingTime;

        public PdfSignature(PdfDocumentBase document, PdfPageBase page, PdfCertificate certificate, string signatureName,
            PdfLoadedField loadedField, DateTime? signingTime)
        {
            _document = (PdfLoadedDocument)document;
            _page = page;
            _certificate = certificate;
            _signatureName = signatureName;
            _field = loadedField;
            _signingTime = signingTime ?? DateTime.Now;
            _document.Signature = this;
        }

        /// <summary>A signature without a given field: an invisible field on the page is made for it.</summary>
        public PdfSignature(PdfDocumentBase document, PdfPageBase page, PdfCertificate certificate, string signatureName,
            PdfLoadedField loadedField) : this(document, page, certificate, signatureName, loadedField, null)
        {
        }

        /// <summary>A document time stamp (RFC 3161) from the TimeStampServer, in a new invisible field.</summary>
        public PdfSignature(PdfPageBase page, string signatureName) : this(page.Owner, page, null, signatureName, null, null)
        {
        }

        private PdfSignature(PdfLoadedSignatureField signedField)
        {
            _field = signedField;
            EnableLtv = ((PdfLoadedDocument)signedField.Page?.Owner)?.Document.Internals.Catalog.Elements.ContainsKey("/DSS") == true;
            Reason = signedField.Dictionary.Elements.GetDictionary("/V")?.Elements.GetString("/Reason");
            LocationInfo = signedField.Dictionary.Elements.GetDictionary("/V")?.Elements.GetString("/Location");
        }

        /// <summary>The signature an already signed field holds (read only).</summary>
        internal static PdfSignature Existing(PdfLoadedSignatureField field) => new PdfSignature(field);

        public string Reason { get; set; }

        public string LocationInfo { get; set; }

        public System.Drawing.RectangleF Bounds { get; set; }

        /// <summary>
        /// Adding validation data to a signature that is already in the file needs an incremental update,
        /// which PDFsharp does not write (it would break the signature): nothing is changed, false.
        /// </summary>
        public bool CreateLongTermValidity(System.Collections.Generic.List<X509Certificate2> certificates, bool includePublicCertificates)
        {
            // Syncfusion's CreateLongTermValidity adds the validation data for the signature
            // already in the file. This stub never does: it ignores both arguments and returns
            // false.
            return false;
        }

        public PdfSignatureSettings Settings { get; } = new PdfSignatureSettings();

        public TimeStampServer TimeStampServer { get; set; }

        public bool EnableLtv { get; set; }

        public string SignedName { get; set; }

        public PdfAppearance Appearance { get; } = new PdfAppearance();

        internal void Sign(Stream output)
        {
            var document = _document.Document;
            if (_field == null)
            {
                var field = new PdfSignatureField(_page, _signatureName) { Bounds = Bounds };
                _document.Form.Fields.Add(field);
                _field = _document.Form.Fields.Last();
            }
            DrawAppearance(document);

            var signature = new PdfDictionary(document);
            document.Internals.AddObject(signature);
            signature.Elements.SetName("/Type", "/Sig");
            signature.Elements.SetName("/Filter", "/Adobe.PPKLite");
            signature.Elements.SetName("/SubFilter", _certificate == null ? "/ETSI.RFC3161"
                : Settings.CryptographicStandard == CryptographicStandard.CADES ? "/ETSI.CAdES.detached" : "/adbe.pkcs7.detached");
            if (_certificate == null)
                signature.Elements.SetName("/Type", "/DocTimeStamp");
            if (!string.IsNullOrEmpty(Reason))
                signature.Elements.SetString("/Reason", Reason);
            if (!string.IsNullOrEmpty(LocationInfo))
                signature.Elements.SetString("/Location", LocationInfo);
            signature.Elements["/ByteRange"] = new PdfLiteral(ByteRangePlaceholder);
            signature.Elements["/Contents"] = new PdfLiteral(ContentsPlaceholder);
            signature.Elements["/M"] = new PdfDate(_signingTime);
            if (!string.IsNullOrEmpty(SignedName))
                signature.Elements.SetString("/Name", SignedName);
            _field.Dictionary.Elements["/V"] = signature.Reference;
            if (string.IsNullOrEmpty(_field.Dictionary.Elements.GetString("/T")))
                _field.Dictionary.Elements.SetString("/T", _signatureName);
            document.Internals.Catalog.Elements.GetDictionary("/AcroForm").Elements.SetInteger("/SigFlags", 3);

            var chain = _certificate == null ? new X509Certificate2Collection() : GetChain();
            if (EnableLtv)
                AddDss(document, chain);

            byte[] pdf;
            using (var buffer = new MemoryStream())
            {
                document.Save(buffer, false);
                pdf = buffer.ToArray();
            }

            int contentsStart = IndexOf(pdf, ContentsPlaceholder);
            int contentsEnd = contentsStart + ContentsPlaceholder.Length;
            var byteRange = $"[0 {contentsStart} {contentsEnd} {pdf.Length - contentsEnd}]".PadRight(ByteRangePlaceholder.Length);
            Encoding.ASCII.GetBytes(byteRange, 0, byteRange.Length, pdf, IndexOf(pdf, ByteRangePlaceholder));

            var signed = new byte[contentsStart + pdf.Length - contentsEnd];
            Buffer.BlockCopy(pdf, 0, signed, 0, contentsStart);
            Buffer.BlockCopy(pdf, contentsEnd, signed, contentsStart, pdf.Length - contentsEnd);
            var cms = _certificate == null ? RequestToken(Hash(signed)) : ComputeCms(signed, chain);
            if (cms.Length > ContentsSize)
                throw new InvalidOperationException($"The signature takes {cms.Length} bytes, more than the {ContentsSize} bytes kept for it.");
            var hex = string.Concat(cms.Select(b => b.ToString("X2")));
            Encoding.ASCII.GetBytes(hex, 0, hex.Length, pdf, contentsStart + 1);

            output.Write(pdf, 0, pdf.Length);
        }

        private void DrawAppearance(PdfDocument document)
        {
            var rect = _field.Widget.Elements.GetRectangle("/Rect");
            if (rect.Width <= 0 || rect.Height <= 0)
                return;
            var form = new XForm(document, new XRect(0, 0, rect.Width, rect.Height));
            using (var gfx = XGraphics.FromForm(form))
                Appearance.Normal.Graphics.Draw(gfx);
            // PDFsharp keeps the form XObject of an XForm internal; 6.2.4's own signature field reads it the same way.
            var pdfForm = (PdfFormXObject)typeof(XForm).GetProperty("PdfForm", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(form);
            if (pdfForm.Reference == null)
                document.Internals.AddObject(pdfForm);
            var appearance = new PdfDictionary(document);
            appearance.Elements["/N"] = pdfForm.Reference;
            _field.Widget.Elements["/AP"] = appearance;
        }

        private X509Certificate2Collection GetChain()
        {
            var certificates = new X509Certificate2Collection(_certificate.Certificate);
            if (!EnableLtv)
                return certificates;
            using (var chain = new X509Chain())
            {
                chain.ChainPolicy.RevocationMode = X509RevocationMode.NoCheck;
                chain.Build(_certificate.Certificate);
                foreach (var element in chain.ChainElements.Cast<X509ChainElement>().Skip(1))
                    certificates.Add(element.Certificate);
            }
            return certificates;
        }

        private static void AddDss(PdfDocument document, X509Certificate2Collection chain)
        {
            var certs = new PdfArray(document);
            foreach (var certificate in chain)
            {
                var stream = new PdfDictionary(document);
                stream.CreateStream(certificate.RawData);
                document.Internals.AddObject(stream);
                certs.Elements.Add(stream.Reference);
            }
            var dss = new PdfDictionary(document);
            dss.Elements["/Certs"] = certs;
            document.Internals.Catalog.Elements["/DSS"] = dss;
        }

        private byte[] ComputeCms(byte[] content, X509Certificate2Collection chain)
        {
            var cms = new SignedCms(new ContentInfo(content), detached: true);
            var signer = new CmsSigner(SubjectIdentifierType.IssuerAndSerialNumber, _certificate.Certificate)
            {
                DigestAlgorithm = new Oid("2.16.840.1.101.3.4.2.1"),
                IncludeOption = X509IncludeOption.EndCertOnly
            };
            signer.Certificates.AddRange(new X509Certificate2Collection(chain.Cast<X509Certificate2>().Skip(1).ToArray()));
            if (Settings.CryptographicStandard == CryptographicStandard.CADES)
                signer.SignedAttributes.Add(SigningCertificateV2(_certificate.Certificate));
            cms.ComputeSignature(signer);
            if (TimeStampServer != null)
                AddTimeStamp(cms.SignerInfos[0]);
            return cms.Encode();
        }

        // ESS signing-certificate-v2 (RFC 5035) with the SHA-256 hash of the signer's certificate.
        private static AsnEncodedData SigningCertificateV2(X509Certificate2 certificate)
        {
            byte[] hash;
            using (var sha = SHA256.Create())
                hash = sha.ComputeHash(certificate.RawData);
            var writer = new AsnWriter(AsnEncodingRules.DER);
            using (writer.PushSequence())
            using (writer.PushSequence())
            using (writer.PushSequence())
                writer.WriteOctetString(hash);
            return new AsnEncodedData(new Oid("1.2.840.113549.1.9.16.2.47"), writer.Encode());
        }

        // RFC 3161: asks the time-stamp authority for a token over the hash of the signature value and adds it
        // to the signer as the signature-time-stamp attribute.
        private void AddTimeStamp(SignerInfo signerInfo)
        {
            var token = RequestToken(Hash(signerInfo.GetSignature()));
            signerInfo.AddUnsignedAttribute(new AsnEncodedData(new Oid("1.2.840.113549.1.9.16.2.14"), token));
        }

        private static byte[] Hash(byte[] data)
        {
            using (var sha = SHA256.Create())
                return sha.ComputeHash(data);
        }

        // The time-stamp token (a CMS) the authority gives for the SHA-256 imprint.
        private byte[] RequestToken(byte[] imprint)
        {
            var nonce = new byte[8];
            using (var random = RandomNumberGenerator.Create())
                random.GetBytes(nonce);
            nonce[0] &= 0x7F;
            var request = new AsnWriter(AsnEncodingRules.DER);
            using (request.PushSequence())
            {
                request.WriteInteger(1);
                using (request.PushSequence())
                {
                    using (request.PushSequence())
                    {
                        request.WriteObjectIdentifier("2.16.840.1.101.3.4.2.1");
                        request.WriteNull();
                    }
                    request.WriteOctetString(imprint);
                }
                request.WriteInteger(nonce);
                request.WriteBoolean(true);
            }

            byte[] reply;
            using (var http = new HttpClient())
            using (var body = new ByteArrayContent(request.Encode()))
            {
                body.Headers.ContentType = new MediaTypeHeaderValue("application/timestamp-query");
                if (!string.IsNullOrEmpty(TimeStampServer.UserName))
                    http.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Basic",
                        Convert.ToBase64String(Encoding.UTF8.GetBytes(TimeStampServer.UserName + ":" + TimeStampServer.Password)));
                var response = http.PostAsync(TimeStampServer.Server, body).GetAwaiter().GetResult();
                response.EnsureSuccessStatusCode();
                reply = response.Content.ReadAsByteArrayAsync().GetAwaiter().GetResult();
            }

            var resp = new AsnReader(reply, AsnEncodingRules.BER).ReadSequence();
            var status = resp.ReadSequence();
            if (!status.TryReadInt32(out int granted) || granted > 1 || !resp.HasData)
                throw new CryptographicException($"The time-stamp authority refused the request (status {granted}).");
            var token = resp.ReadEncodedValue().ToArray();
            var tokenCms = new SignedCms();
            tokenCms.Decode(token);
            tokenCms.CheckSignature(true);
            return token;
        }

        private static int IndexOf(byte[] data, string text)
        {
            var pattern = Encoding.ASCII.GetBytes(text);
            for (int i = 0; i <= data.Length - pattern.Length; i++)
            {
                int j = 0;
                while (j < pattern.Length && data[i + j] == pattern[j])
                    j++;
                if (j == pattern.Length)
                    return i;
            }
            throw new InvalidOperationException("The signature placeholder was not found in the saved PDF.");
        }
    }
}
