// Stand-in for Syncfusion.Pdf.Security.PdfCertificate: the signer's certificate with its private key.
using System.Security.Cryptography.X509Certificates;

namespace Syncfusion.Pdf.Security
{
    public class PdfCertificate
    {
        public PdfCertificate(X509Certificate2 certificate)
        {
            Certificate = certificate;
        }

        internal X509Certificate2 Certificate { get; }
    }
}
