// Stand-in for iTextSharp 5 (no registry here serves it): iTextSharp.text.pdf.security, a detached (CMS) signature
// of the document, handed on to PDFsharp's signer, with the time stamp of the TSA given. PDFsharp's signer takes a
// TSA address only: a TSA that asks for a login is called without it. OCSP and CRL data are not embedded.
using System;
using System.Collections.Generic;
using System.Security.Cryptography.X509Certificates;
using PdfSharp.Drawing;
using PdfSharp.Fonts;
using PdfSharp.Pdf.Signatures;

namespace iTextSharp.text.pdf.security
{
    public enum CryptoStandard { CMS, CADES }

    public interface IExternalSignature
    {
        string GetHashAlgorithm();
        string GetEncryptionAlgorithm();
    }

    /// <summary>Signs with the private key of the certificate, by the named hash (SHA1, SHA256, SHA384, SHA512).</summary>
    public class X509Certificate2Signature : IExternalSignature
    {
        public X509Certificate2Signature(X509Certificate2 certificate, string hashAlgorithm)
        {
            Certificate = certificate;
            HashAlgorithm = hashAlgorithm;
        }

        public X509Certificate2 Certificate { get; }
        public string HashAlgorithm { get; }

        public string GetHashAlgorithm() => HashAlgorithm;
        public string GetEncryptionAlgorithm() => Certificate.PublicKey.Oid.FriendlyName;
    }

    public interface ITSAClient { }

    public class TSAClientBouncyCastle : ITSAClient
    {
        public TSAClientBouncyCastle(string url, string username, string password)
        {
            Url = url;
        }

        public string Url { get; }
    }

    public interface IOcspClient { }

    public class OcspClientBouncyCastle : IOcspClient { }

    public interface ICrlClient { }

    public class CrlClientOnline : ICrlClient
    {
        public CrlClientOnline(ICollection<Org.BouncyCastle.X509.X509Certificate> chain) { }
    }

    public static class MakeSignature
    {
        /// <summary>Signs the stamper's document where the appearance says and writes it to the stamper's output.</summary>
        public static void SignDetached(PdfSignatureAppearance sap, IExternalSignature externalSignature, ICollection<Org.BouncyCastle.X509.X509Certificate> chain,
            ICollection<ICrlClient> crlList, IOcspClient ocspClient, ITSAClient tsaClient, int estimatedSize, CryptoStandard sigtype)
        {
            X509Certificate2Signature signature = externalSignature as X509Certificate2Signature
                ?? throw new NotSupportedException("Only X509Certificate2Signature signs here.");
            PdfMessageDigestType digest;
            if (!Enum.TryParse(signature.HashAlgorithm, true, out digest))
                digest = PdfMessageDigestType.SHA256;
            string tsa = (tsaClient as TSAClientBouncyCastle)?.Url;
            var signer = new PdfSharpDefaultSigner(signature.Certificate, digest, string.IsNullOrEmpty(tsa) ? null : new Uri(tsa));

            // The appearance of the signature is written with the font PDFsharp ships.
            if (GlobalFontSettings.FontResolver == null)
                GlobalFontSettings.FontResolver = new ShippedFontResolver();
            else if (GlobalFontSettings.FallbackFontResolver == null)
                GlobalFontSettings.FallbackFontResolver = new ShippedFontResolver();
            var document = sap.Stamper.Reader.Document;
            XRect rect = new XRect();
            if (sap.Rect != null)
            {
                double pageHeight = document.Pages[sap.PageNumber - 1].MediaBox.Y2;
                rect = new XRect(sap.Rect.Left, pageHeight - sap.Rect.Top, sap.Rect.Width, sap.Rect.Height);
            }
            var options = new DigitalSignatureOptions
            {
                Reason = sap.Reason,
                Location = sap.Location,
                AppName = "AlriDor",
                PageIndex = sap.PageNumber - 1,
                Rectangle = rect,
            };
            DigitalSignatureHandler.ForDocument(document, signer, options);
            sap.Stamper.Write();
        }
    }

    internal sealed class ShippedFontResolver : IFontResolver
    {
        public FontResolverInfo ResolveTypeface(string familyName, bool isBold, bool isItalic)
        {
            return new FontResolverInfo("SegoeWP", isBold, isItalic);
        }

        public byte[] GetFont(string faceName)
        {
            return PdfSharp.WPFonts.FontDataHelper.SegoeWP;
        }
    }
}
