// Stand-in for Syncfusion.Pdf.Security.PdfSignatureSettings, its kinds, and TimeStampServer (an RFC 3161
// time-stamp authority, with the user name and password of its HTTP basic authentication).
using System;

namespace Syncfusion.Pdf.Security
{
    public enum CryptographicStandard { CMS, CADES }

    public enum DigestAlgorithm { SHA256 }

    public class PdfSignatureSettings
    {
        public CryptographicStandard CryptographicStandard { get; set; } = CryptographicStandard.CMS;
        public DigestAlgorithm DigestAlgorithm { get; set; } = DigestAlgorithm.SHA256;
    }

    public class TimeStampServer
    {
        public TimeStampServer(Uri serverUri, string userName, string password)
        {
            Server = serverUri;
            UserName = userName;
            Password = password;
        }

        internal Uri Server { get; }
        internal string UserName { get; }
        internal string Password { get; }
    }
}
