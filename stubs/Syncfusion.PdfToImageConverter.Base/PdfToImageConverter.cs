// Stand-in for Syncfusion.PdfToImageConverter.PdfToImageConverter: rasterising PDF pages needs a PDF renderer,
// which is not rebuilt here; the page count is read, Convert refuses (NotSupportedException).
using System;
using System.IO;
using Syncfusion.Pdf.Parsing;

namespace Syncfusion.PdfToImageConverter
{
    public class PdfToImageConverter : IDisposable
    {
        public PdfToImageConverter(Stream pdf)
        {
            PageCount = new PdfLoadedDocument(pdf).Pages.Count;
        }

        public int PageCount { get; }

        public Stream Convert(int pageIndex, float dpiX, float dpiY, bool keepTransparency, bool isSkipAnnotations)
        {
            throw new NotSupportedException("Rendering PDF pages to images is not available (no PDF renderer).");
        }

        public void Dispose()
        {
        }
    }
}
