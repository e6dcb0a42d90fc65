// Stand-in for Syncfusion.Pdf.PdfPageBase: a page of a loaded document (a PDFsharp page).
using PdfSharp.Pdf;

namespace Syncfusion.Pdf
{
    public class PdfPageBase
    {
        internal PdfPageBase(PdfPage page)
        {
            Page = page;
        }

        internal PdfPage Page { get; }
    }
}
