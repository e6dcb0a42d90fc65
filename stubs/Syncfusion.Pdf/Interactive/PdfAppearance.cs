// Stand-in for Syncfusion.Pdf.Interactive.PdfAppearance: the normal appearance of a signature field.
using Syncfusion.Pdf.Graphics;

namespace Syncfusion.Pdf.Interactive
{
    public class PdfAppearance
    {
        public PdfTemplate Normal { get; } = new PdfTemplate();
    }
}
