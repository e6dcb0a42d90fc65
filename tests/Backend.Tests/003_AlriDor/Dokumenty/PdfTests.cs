/*
 * Tests the PDF helpers of AlriDor.Funkce.PDF on files made on the fly: blank PDFs of a chosen
 * page count from PdfSharp and a PNG QR code from QRCoder. Pdf returns the document's bytes, and
 * TempFile writes bytes to a uniquely named file in the temp folder so the merge can take paths.
 * One test encrypts with a password and reopens the result. The others merge PDFs and an image
 * into one file, and check that a file that is neither is refused.
 */
using System;
using System.IO;
using PdfSharp.Pdf;
using PdfSharp.Pdf.IO;
using QRCoder;
using Xunit;

namespace Backend.Tests.Dokumenty
{
    /// <summary>AlriDor.Funkce.PDF: protecting and merging PDF files.</summary>
    public class PdfTests
    {
        private static byte[] Pdf(int pages)
        {
            using (var document = new PdfDocument())
            using (var output = new MemoryStream())
            {
                for (int i = 0; i < pages; i++)
                    document.AddPage();
                // Passing false leaves the stream open after saving, so ToArray can still read it;
                // the using blocks dispose of both afterwards.
                document.Save(output, false);
                return output.ToArray();
            }
        }

        private static string TempFile(string extension, byte[] content)
        {
            // The "N" format gives 32 hex digits without dashes, so files of separate calls don't
            // collide.
            string path = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + extension);
            File.WriteAllBytes(path, content);
            return path;
        }

        [Fact]
        public void SetPassword_WritesPdfThatOpensOnlyWithThePassword()
        {
            byte[] protectedPdf = AlriDor.Funkce.PDF.SetPassword(Pdf(2), "tajne");

            // Opening without the password must fail; ThrowsAny accepts whatever exception type
            // PdfSharp throws for it.
            Assert.ThrowsAny<Exception>(() => PdfReader.Open(new MemoryStream(protectedPdf), PdfDocumentOpenMode.Import));
            // With the password the document opens and still has both pages.
            using (PdfDocument opened = PdfReader.Open(new MemoryStream(protectedPdf), "tajne", PdfDocumentOpenMode.Import))
                Assert.Equal(2, opened.PageCount);
        }

        [Fact]
        public void Merge_AppendsPdfPagesAndOnePagePerImage()
        {
            byte[] png;
            using (var generator = new QRCodeGenerator())
            using (QRCodeData data = generator.CreateQrCode("merge", QRCodeGenerator.ECCLevel.L))
                png = new PngByteQRCode(data).GetGraphic(4);
            // The second PDF has an upper-case ".PDF" extension, so the merge is expected to
            // recognise extensions regardless of case.
            string main = TempFile(".pdf", Pdf(1)), second = TempFile(".PDF", Pdf(2)), image = TempFile(".png", png);
            string output = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".pdf");

            // Expected 4 pages: 1 from the main file, 2 from the second PDF and 1 for the image.
            AlriDor.Funkce.PDF.Merge(main, output, new[] { second, image }, null);

            using (PdfDocument merged = PdfReader.Open(output, PdfDocumentOpenMode.Import))
                Assert.Equal(4, merged.PageCount);
        }

        [Fact]
        public void Merge_RefusesAFileThatIsNeitherPdfNorImage()
        {
            string main = TempFile(".pdf", Pdf(1)), text = TempFile(".txt", new byte[] { 65 });

            var error = Assert.Throws<Exception>(() => AlriDor.Funkce.PDF.Merge(main, main + ".out", new[] { text }, null));
            // The message is expected to name the refused extension in upper case, ".TXT" for a
            // ".txt" file.
            Assert.Contains(".TXT", error.Message);
        }
    }
}
