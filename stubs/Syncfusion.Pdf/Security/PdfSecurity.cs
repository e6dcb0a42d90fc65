// Stand-in for Syncfusion.Pdf.Security.PdfSecurity: the passwords and encryption a document is saved with
// (applied through PDFsharp's security handler, see PdfDocumentBase.Prepare).
namespace Syncfusion.Pdf.Security
{
    public enum PdfEncryptionKeySize { Key40Bit, Key128Bit, Key256Bit }

    public enum PdfEncryptionAlgorithm { RC4, AES }

    public class PdfSecurity
    {
        public string UserPassword { get; set; }
        public string OwnerPassword { get; set; }
        public PdfEncryptionKeySize KeySize { get; set; } = PdfEncryptionKeySize.Key128Bit;
        public PdfEncryptionAlgorithm Algorithm { get; set; } = PdfEncryptionAlgorithm.RC4;
    }
}
