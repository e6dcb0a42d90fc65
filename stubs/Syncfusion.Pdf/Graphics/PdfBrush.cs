// Stand-in for Syncfusion.Pdf.Graphics.PdfBrush, PdfSolidBrush, PdfColor and PdfBrushes: solid colours as
// PDFsharp brushes.
using PdfSharp.Drawing;

namespace Syncfusion.Pdf.Graphics
{
    public struct PdfColor
    {
        public PdfColor(System.Drawing.Color color)
        {
            R = color.R;
            G = color.G;
            B = color.B;
        }

        public PdfColor(byte red, byte green, byte blue)
        {
            R = red;
            G = green;
            B = blue;
        }

        public byte R { get; }
        public byte G { get; }
        public byte B { get; }

        internal XColor XColor => XColor.FromArgb(R, G, B);
    }

    public class PdfBrush
    {
        internal PdfBrush(XColor color)
        {
            XBrush = new XSolidBrush(color);
        }

        internal XBrush XBrush { get; }
    }

    public class PdfSolidBrush : PdfBrush
    {
        public PdfSolidBrush(PdfColor color) : base(color.XColor)
        {
        }
    }

    /// <summary>
    /// Only three named brushes exist in this stub, whereas Syncfusion's PdfBrushes has one for
    /// each known colour.
    /// </summary>
    public static class PdfBrushes
    {
        public static PdfBrush AliceBlue => new PdfBrush(XColors.AliceBlue);
        public static PdfBrush Black => new PdfBrush(XColors.Black);
        public static PdfBrush White => new PdfBrush(XColors.White);
    }
}
