// Stand-in for Syncfusion.Pdf.Graphics.PdfStringFormat and its alignment and wrapping kinds.
namespace Syncfusion.Pdf.Graphics
{
    public enum PdfTextAlignment { Left, Center, Right }

    public enum PdfVerticalAlignment { Top, Middle, Bottom }

    public enum PdfWordWrapType { None, Word }

    public class PdfStringFormat
    {
        public PdfStringFormat()
        {
        }

        public PdfStringFormat(PdfTextAlignment alignment, PdfVerticalAlignment lineAlignment)
        {
            Alignment = alignment;
            LineAlignment = lineAlignment;
        }

        public PdfTextAlignment Alignment { get; set; }
        public PdfVerticalAlignment LineAlignment { get; set; }
        public PdfWordWrapType WordWrap { get; set; }

        /// <summary>Points added to (or, when negative, taken from) the height of each line.</summary>
        public float LineSpacing { get; set; }
    }
}
