// Stand-in for Syncfusion.Pdf.Graphics.PdfBrush and PdfBrushes: solid colours as PDFsharp brushes.
using PdfSharp.Drawing;

namespace Syncfusion.Pdf.Graphics
{
    public class PdfBrush
    {
        internal PdfBrush(XColor color)
        {
            XBrush = new XSolidBrush(color);
        }

        internal XBrush XBrush { get; }
    }

    public static class PdfBrushes
    {
        public static PdfBrush AliceBlue => new PdfBrush(XColors.AliceBlue);
        public static PdfBrush Black => new PdfBrush(XColors.Black);
    }
}
